using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Connectivity.Explorer.Framework.ShortcutMgr
{
    /// <summary>Where an object is: the object a shortcut selects in the navigation pane or in the view.</summary>
    public class LocationContext
    {
        public LocationContext(IExplorerObject obj)
        {
            Object = obj;
        }

        public IExplorerObject Object { get; private set; }
    }

    /// <summary>
    /// A way back to an object: the navigation node that shows it and, when it is shown in that
    /// node's view rather than in the tree, the object in the view.
    /// </summary>
    public class Shortcut
    {
        public Shortcut()
        {
        }

        public Shortcut(IExplorerTreenode navigationNode, IExplorerObject viewObject)
        {
            NavigationContext = new LocationContext(navigationNode);
            ViewContext = viewObject != null ? new LocationContext(viewObject) : null;
        }

        public LocationContext NavigationContext { get; set; }
        public LocationContext ViewContext { get; set; }

        /// <summary>The name the shortcut shows: its object's.</summary>
        public string Name
        {
            get { return (ViewContext != null ? ViewContext.Object : NavigationContext.Object).Name; }
        }

        /// <summary>
        /// Selects the navigation node, which shows its view, then the object in the view; the
        /// callback gets the object once it is selected.
        /// </summary>
        public void Select(SetSelectionCallback callback)
        {
            ExplorerForm form = ExplorerApp.Application.ExplorerForm;
            if (!form.SelectNavigation(NavigationContext.Object))
                throw new InvalidOperationException("The navigation pane does not show " + NavigationContext.Object.Name + ".");
            if (ViewContext == null)
            {
                if (callback != null)
                    callback(NavigationContext.Object);
                return;
            }
            if (form.ViewControl == null)
                throw new InvalidOperationException(NavigationContext.Object.Name + " has no view to show " + ViewContext.Object.Name + " in.");
            form.ViewControl.SetSelection(ViewContext.Object, callback);
        }
    }
}

namespace Connectivity.Explorer.Framework
{
    using Connectivity.ClientShared.VaultManager;
    using Connectivity.Explorer.Framework.ShortcutMgr;

    /// <summary>
    /// The user's shortcuts of this session: a panel of the navigation pane lists them, and a
    /// double click on one goes to its object.
    /// </summary>
    public class ExplorerShortcutMgr
    {
        private readonly List<Shortcut> m_shortcuts = new List<Shortcut>();
        private ShortcutsView m_view;

        public IList<Shortcut> Shortcuts
        {
            get { return m_shortcuts.AsReadOnly(); }
        }

        /// <summary>Adds the shortcut to the list, which the navigation pane shows from the first one on.</summary>
        public void AddShortcutNode(Shortcut shortcut)
        {
            m_shortcuts.Add(shortcut);
            ExplorerForm form = ExplorerApp.Application.ExplorerForm;
            if (m_view == null || m_view.List.IsDisposed)
            {
                m_view = new ShortcutsView();
                form.NavigationControl.AddGroup("ShortcutsGroup", "Shortcuts", null).AddPanel("ShortcutsPanel", m_view, "Shortcuts", -1, 25);
            }
            m_view.List.Items.Add(shortcut);
        }

        /// <summary>The list of the shortcuts.</summary>
        private class ShortcutsView : IExplorerControl
        {
            public readonly ListBox List = new ListBox { DisplayMember = "Name", IntegralHeight = false };

            public ShortcutsView()
            {
                List.DoubleClick += (sender, e) =>
                {
                    var shortcut = List.SelectedItem as Shortcut;
                    if (shortcut == null)
                        return;
                    try
                    {
                        shortcut.Select(null);
                    }
                    catch (Exception ex)
                    {
                        ManagerMessageBox.Show(ex);
                    }
                };
            }

            public void Activate(IExplorerObject activator)
            {
            }

            public void Deactivate()
            {
            }

            public CommandProviderSet CommandProviders
            {
                get { return null; }
            }

            public Control Control
            {
                get { return List; }
            }

            public ICustomizer Customizer
            {
                get { return null; }
            }

            public ISelectionProvider SelectionProvider
            {
                get { return null; }
            }

            public ExplorerSelectionSet SelectionSet
            {
                get { return new ExplorerSelectionSet(); }
            }

            public void SetSelection(IExplorerObject selection, SetSelectionCallback callback)
            {
            }

            public void Refresh()
            {
                List.Refresh();
            }
        }
    }
}
