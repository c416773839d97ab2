using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Connectivity.Explorer.Framework
{
    /// <summary>A page of a details pane: its tab's label and its help topic.</summary>
    public class TabPageControl : UserControl
    {
        public virtual string Label
        {
            get { return Text; }
        }

        public virtual string HelpContext
        {
            get { return null; }
        }
    }

    /// <summary>Tells the add-in that owns a details tab which object its control is to show.</summary>
    public interface ICommandExtensionTabEventDispatcher
    {
        void SendSelectionChanged(string tabId, UserControl userControl, object selectedObject);
    }

    /// <summary>What an add-in's details tab is told when the object it shows changes.</summary>
    public class CommandExtensionTabEventArgs : EventArgs
    {
        public CommandExtensionTabEventArgs(UserControl userControl, object selectedObject)
        {
            UserControl = userControl;
            SelectedObject = selectedObject;
        }

        /// <summary>The tab's control, made from the add-in's control type.</summary>
        public UserControl UserControl { get; private set; }

        /// <summary>The object shown; an ICommandExtensionSelectionIdProvider names it.</summary>
        public object SelectedObject { get; private set; }
    }

    /// <summary>
    /// The details tabs that add-ins (command extensions) add to the details of a kind of object
    /// (by its selection type name, such as "Item"), and the dispatcher that passes each tab the
    /// object it is to show.
    /// </summary>
    public class CommandExtensionTabManager : ICommandExtensionTabEventDispatcher
    {
        /// <summary>A tab an add-in added: its id, label, control type and handler.</summary>
        public class Tab
        {
            internal Tab(string selectionTypeName, string id, string label, Type controlType, EventHandler<CommandExtensionTabEventArgs> selectionChanged)
            {
                SelectionTypeName = selectionTypeName;
                Id = id;
                Label = label;
                ControlType = controlType;
                SelectionChanged = selectionChanged;
            }

            public string SelectionTypeName { get; private set; }
            public string Id { get; private set; }
            public string Label { get; private set; }
            public Type ControlType { get; private set; }
            internal EventHandler<CommandExtensionTabEventArgs> SelectionChanged { get; private set; }
        }

        private static readonly CommandExtensionTabManager s_instance = new CommandExtensionTabManager();
        private readonly List<Tab> m_tabs = new List<Tab>();

        public static CommandExtensionTabManager Instance
        {
            get { return s_instance; }
        }

        /// <summary>Adds a tab to the details of the objects of the selection type; selectionChanged runs whenever its object changes.</summary>
        public void AddTab(string selectionTypeName, string id, string label, Type controlType, EventHandler<CommandExtensionTabEventArgs> selectionChanged)
        {
            m_tabs.RemoveAll(t => t.Id == id);
            m_tabs.Add(new Tab(selectionTypeName, id, label, controlType, selectionChanged));
        }

        /// <summary>The tabs added for the selection type, in the order they were added.</summary>
        public List<Tab> GetTabs(string selectionTypeName)
        {
            return m_tabs.Where(t => t.SelectionTypeName == selectionTypeName).ToList();
        }

        public void SendSelectionChanged(string tabId, UserControl userControl, object selectedObject)
        {
            Tab tab = m_tabs.FirstOrDefault(t => t.Id == tabId);
            if (tab != null && tab.SelectionChanged != null)
                tab.SelectionChanged(this, new CommandExtensionTabEventArgs(userControl, selectedObject));
        }
    }
}
