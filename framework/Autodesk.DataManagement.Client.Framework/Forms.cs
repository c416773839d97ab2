using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

using Autodesk.DataManagement.Client.Framework.Forms.Interfaces;
using Autodesk.DataManagement.Client.Framework.Forms.Services;

namespace Autodesk.DataManagement.Client.Framework.Forms.Currency
{
    /// <summary>The buttons of a message.</summary>
    public enum ButtonConfiguration
    {
        OK,
        YesNo
    }
}

namespace Autodesk.DataManagement.Client.Framework.Forms.Services
{
    /// <summary>The user's preferences of an application, by category and key.</summary>
    public interface IApplicationPreferencesService
    {
        T Get<T>(string category, string key, T defaultValue);
        void Set<T>(string category, string key, T value);
        void Clear();
    }
}

namespace Autodesk.DataManagement.Client.Framework.Forms.Interfaces
{
    /// <summary>Shows the help of the library's own dialogs for an application.</summary>
    public interface ICustomHelpProvider
    {
        bool CanShowHelp(string helpId, object helpContext);
        void ShowHelp(string helpId, object helpContext);
    }
}

namespace Autodesk.DataManagement.Client.Framework.Forms
{
    /// <summary>The forms library's services for the running application.</summary>
    public static class Library
    {
        /// <summary>
        /// One store serves the whole process.
        /// </summary>
        private static readonly IApplicationPreferencesService s_preferences = new PreferencesFile();

        public static IApplicationPreferencesService ApplicationPreferences
        {
            get { return s_preferences; }
        }

        public static class ApplicationConfiguration
        {
            /// <summary>Shows the help of the library's dialogs; null leaves them without help.</summary>
            public static ICustomHelpProvider CustomHelpProvider { get; set; }
        }

        /// <summary>The help ids of the library's dialogs.</summary>
        public static class HelpIds
        {
            public const string ChangeVaultPasswordDialog = "ChangeVaultPasswordDialog";
        }

        /// <summary>Preferences kept in an XML file of the user's application data, per program.</summary>
        private class PreferencesFile : IApplicationPreferencesService
        {
            private readonly object m_lock = new object();

            private static string FilePath
            {
                get
                {
                    // The entry assembly is null when the code is hosted from unmanaged code. The
                    // library's own name is used then.
                    Assembly program = Assembly.GetEntryAssembly() ?? typeof(Library).Assembly;
                    // A program named Foo keeps its file in the DataManagementClient\Foo folder of
                    // the local application data.
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DataManagementClient", program.GetName().Name);
                    // This does nothing if the folder exists. It runs on every read of FilePath.
                    Directory.CreateDirectory(folder);
                    return Path.Combine(folder, "Preferences.xml");
                }
            }

            public T Get<T>(string category, string key, T defaultValue)
            {
                // The lock serializes reads and writes within this process only.
                lock (m_lock)
                {
                    XElement entry = Find(Load(), category, key);
                    if (entry == null)
                        return defaultValue;
                    try
                    {
                        // The invariant culture is used both ways, so 1.5 is stored as "1.5"
                        // whatever the locale. A value that does not convert yields the default.
                        return (T)Convert.ChangeType(entry.Value, typeof(T), CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        return defaultValue;
                    }
                }
            }

            public void Set<T>(string category, string key, T value)
            {
                lock (m_lock)
                {
                    XElement root = Load();
                    XElement entry = Find(root, category, key);
                    // The first Set of a category and key appends an entry. Later calls overwrite
                    // its value.
                    if (entry == null)
                        root.Add(entry = new XElement("Preference", new XAttribute("category", category), new XAttribute("key", key)));
                    // A null value is stored as an empty string.
                    entry.Value = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
                    // The whole file is written again on each Set.
                    root.Save(FilePath);
                }
            }

            public void Clear()
            {
                // Clear leaves an empty file rather than deleting it.
                lock (m_lock)
                    new XElement("Preferences").Save(FilePath);
            }

            private static XElement Load()
            {
                try
                {
                    if (File.Exists(FilePath))
                        return XElement.Load(FilePath);
                }
                catch (Exception)
                {
                    // a damaged file is started anew
                }
                return new XElement("Preferences");
            }

            private static XElement Find(XElement root, string category, string key)
            {
                // The first match wins. An entry without the attribute compares as null.
                foreach (XElement entry in root.Elements("Preference"))
                    if ((string)entry.Attribute("category") == category && (string)entry.Attribute("key") == key)
                        return entry;
                return null;
            }
        }
    }
}
