using System;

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
