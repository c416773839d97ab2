using System;
using System.IO;
using System.Xml.Serialization;

using Connectivity.Explorer.Framework;
using Connectivity.Explorer.Item;

namespace Connectivity.Explorer.Document
{
    /// <summary>
    /// What the client last learnt of the server's item and change-order switches; kept in the
    /// application's settings folder when asked, so that it holds before the next sign-in.
    /// </summary>
    public class ItemCOUIEnablementCache
    {
        private static ItemCOUIEnablementCache s_instance;
        private ItemCOUIEnablement m_enablement;

        private ItemCOUIEnablementCache()
        {
            // With no file, or a file that cannot be read as XML, items and change orders both
            // count as enabled.
            m_enablement = Load() ?? new ItemCOUIEnablement { ItemEnabled = true, COEnabled = true };
        }

        public static ItemCOUIEnablementCache Instance
        {
            get
            {
                // Built on first use, which reads the file.
                if (s_instance == null)
                    s_instance = new ItemCOUIEnablementCache();
                return s_instance;
            }
        }

        public bool ItemEnabled
        {
            get { return m_enablement.ItemEnabled; }
        }

        public bool COEnabled
        {
            get { return m_enablement.COEnabled; }
        }

        public void UpdateCache(ItemCOUIEnablement enablement, bool persistState)
        {
            m_enablement = enablement;
            // Without an application there is no settings folder, so the state is kept in memory
            // only.
            if (persistState && ExplorerApp.Application != null)
            {
                // File.Create replaces any earlier file.
                using (FileStream file = File.Create(FileName))
                    new XmlSerializer(typeof(ItemCOUIEnablement)).Serialize(file, enablement);
            }
        }

        private static ItemCOUIEnablement Load()
        {
            try
            {
                // Only InvalidOperationException is caught, so an I/O error reading the file
                // passes out of the constructor.
                if (ExplorerApp.Application == null || !File.Exists(FileName))
                    return null;
                using (FileStream file = File.OpenRead(FileName))
                    return (ItemCOUIEnablement)new XmlSerializer(typeof(ItemCOUIEnablement)).Deserialize(file);
            }
            catch (InvalidOperationException)
            {
                // a damaged file: the server's state is read again at sign-in
                return null;
            }
        }

        private static string FileName
        {
            get { return Path.Combine(ExplorerApp.Application.SettingsFolder, "ItemCOUIEnablement.xml"); }
        }
    }
}
