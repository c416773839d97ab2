using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Connectivity.Explorer.Framework
{
    /// <summary>
    /// An object the explorer shows: in the navigation tree, in a view or in a selection.
    /// </summary>
    public interface IExplorerObject
    {
        string Name { get; }
        string DisplayName { get; }
        string HelpContext { get; }
        bool DragSource { get; }
        IExplorerDropHandler DropHandler { get; }
        void RefreshState();
        ImageInfo GetImage();
    }

    /// <summary>
    /// A node of the navigation tree.
    /// </summary>
    public interface IExplorerTreenode : IExplorerObject
    {
        IExplorerTreenode GetParent();
        bool HasChildren { get; }
        bool SortChildren { get; }
        ArrayList GetChildHierarchy();
        ArrayList GetChildren();
        ArrayList GetContainedObjects();
        object ContainedObject { get; }
    }

    /// <summary>
    /// Supplies the root of a navigation tree and the special nodes beside it.
    /// </summary>
    public interface ITreenodeProvider
    {
        IExplorerTreenode GetRootnode();
        IExplorerTreenode GetSearchFolder();
        IExplorerTreenode GetTrashBinNode();
        IExplorerObjectType GetContainedType();
    }

    /// <summary>
    /// Describes one kind of explorer object: its tree, its search and the view that shows it.
    /// Registered with the ExplorerTypeManager under the object's class.
    /// </summary>
    public abstract class IExplorerObjectType
    {
        public abstract Type Type { get; }

        public virtual ISearchProvider SearchProvider
        {
            get { return null; }
        }

        /// <summary>A type that provides tree nodes itself is its own provider.</summary>
        public virtual ITreenodeProvider TreenodeProvider
        {
            get { return this as ITreenodeProvider; }
        }

        /// <summary>The view that shows the object given; null shows nothing.</summary>
        public virtual IViewProvider ContentViewProvider(IExplorerObject instance)
        {
            return null;
        }
    }

    /// <summary>
    /// A control the shell hosts in a pane and activates with the object it shows.
    /// </summary>
    public interface IExplorerControl
    {
        void Activate(IExplorerObject activator);
        void Deactivate();
        CommandProviderSet CommandProviders { get; }
        Control Control { get; }
        ICustomizer Customizer { get; }
        ISelectionProvider SelectionProvider { get; }
        ExplorerSelectionSet SelectionSet { get; }
        void SetSelection(IExplorerObject selection, SetSelectionCallback callback);
    }

    public interface IViewProvider
    {
        IExplorerControl Control { get; }
        bool ShowsPreview { get; }
    }

    public class ViewProvider : IViewProvider
    {
        public ViewProvider(IExplorerControl control, bool showsPreview)
        {
            Control = control;
            ShowsPreview = showsPreview;
        }

        public IExplorerControl Control { get; private set; }

        /// <summary>Whether the preview pane is shown under this view.</summary>
        public bool ShowsPreview { get; private set; }
    }

    public interface ISearchProvider { }

    public interface ICustomizer { }

    public interface ISelectionProvider { }

    public interface IExplorerDropHandler { }

    /// <summary>The commands a view adds to the shell's while it is active.</summary>
    public class CommandProviderSet { }

    public delegate void SetSelectionCallback(IExplorerObject selection);

    /// <summary>The picture of an explorer object.</summary>
    public class ImageInfo
    {
        public ImageInfo(string key, Image image)
        {
            Key = key;
            Image = image;
        }

        public string Key { get; private set; }
        public Image Image { get; private set; }
    }

    /// <summary>The objects selected in the navigation tree or in a view.</summary>
    public class ExplorerSelectionSet
    {
        private readonly List<IExplorerObject> m_objects = new List<IExplorerObject>();

        public ExplorerSelectionSet(params IExplorerObject[] objects)
        {
            foreach (IExplorerObject obj in objects)
                if (obj != null)
                    m_objects.Add(obj);
        }

        public IList<IExplorerObject> Objects
        {
            get { return m_objects; }
        }

        /// <summary>The selected object when exactly one is selected, otherwise null.</summary>
        public IExplorerObject GetSingleSelection()
        {
            return m_objects.Count == 1 ? m_objects[0] : null;
        }

        /// <summary>The single selected object when it is of the type given, otherwise null.</summary>
        public IExplorerObject GetSingleSelection(Type type)
        {
            IExplorerObject single = GetSingleSelection();
            return single != null && type.IsInstanceOfType(single) ? single : null;
        }
    }
}
