using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Connectivity.Explorer.Framework;

namespace Connectivity.Common
{
    public delegate void HelpRequestedHandler(object sender, Point location, string helpNamespace, string topic);

    public delegate void HelpRequestedNewHandler(string productName, string topic);

    /// <summary>
    /// What every client application of the suite has: its main window, its help and the context
    /// menus bound to its object types. There is one per process.
    /// </summary>
    public abstract class CommonApp
    {
        private readonly ContextManager m_contextManager = new ContextManager();
        private readonly ServiceRegistry m_services = new ServiceRegistry();

        protected CommonApp()
        {
            Instance = this;
            HelpRequested_New = ShowHelpTopic;
        }

        public static CommonApp Instance { get; private set; }

        public Form MainForm { get; protected set; }

        /// <summary>The product whose help the topics belong to.</summary>
        public string HelpProductName { get; set; }

        public string DialogHelpNamespace
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", HelpProductName ?? string.Empty); }
        }

        public ContextManager ContextManager
        {
            get { return m_contextManager; }
        }

        /// <summary>The services the modules registered.</summary>
        public ServiceRegistry Services
        {
            get { return m_services; }
        }

        /// <summary>Shows a help topic of a help namespace at a point of the screen.</summary>
        public HelpRequestedHandler HelpRequested;

        /// <summary>Shows a help topic of a product.</summary>
        public HelpRequestedNewHandler HelpRequested_New;

        /// <summary>
        /// Opens a web address as it is, and a topic from the product's help folder beside the
        /// program.
        /// </summary>
        private void ShowHelpTopic(string productName, string topic)
        {
            if (string.IsNullOrEmpty(topic))
                return;

            string target = topic;
            if (!Uri.IsWellFormedUriString(topic, UriKind.Absolute))
            {
                target = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", productName ?? string.Empty, topic);
                if (!File.Exists(target))
                {
                    MessageBox.Show(MainForm, "The help topic '" + topic + "' is not installed.", productName);
                    return;
                }
            }

            try
            {
                OpenWithDesktop(target);
            }
            catch (Win32Exception)
            {
                MessageBox.Show(MainForm, "No program on this machine opens '" + target + "'.", productName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(MainForm, ex.Message, productName);
            }
        }

        /// <summary>
        /// Opens a document or web address with the desktop's program for it; a Win32Exception
        /// tells that no program opens it.
        /// </summary>
        public static void OpenWithDesktop(string target)
        {
            // Mono does not hand documents and addresses to the desktop's opener: off Windows
            // that is xdg-open.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                Process.Start(target);
            else
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + target + "\"") { UseShellExecute = false });
        }
    }

    /// <summary>
    /// The context menus shown for each kind of explorer object.
    /// </summary>
    public class ContextManager
    {
        private readonly Dictionary<Type, ExplorerContextMenu[]> m_menus = new Dictionary<Type, ExplorerContextMenu[]>();

        public void CreateDefaultConfiguration(Type objectType, ExplorerContextMenu[] menus)
        {
            m_menus[objectType] = menus;
        }

        /// <summary>The menus bound to the object's class, or to the nearest base class.</summary>
        public ExplorerContextMenu[] GetContextMenus(Type objectType)
        {
            for (Type type = objectType; type != null; type = type.BaseType)
            {
                ExplorerContextMenu[] menus;
                if (m_menus.TryGetValue(type, out menus))
                    return menus;
            }
            return new ExplorerContextMenu[0];
        }

        /// <summary>Opens the context menu bound to the kind of object (the first, if it has more) at the point of the control.</summary>
        public void ShowContextMenu(Type objectType, Control control, Point location)
        {
            foreach (ExplorerContextMenu menu in GetContextMenus(objectType))
            {
                menu.Menu.Show(control, location);
                return;
            }
        }
    }
}
