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

        /// <summary>The server's object that the explorer object shows.</summary>
        object ContainedObject { get; }
        void RefreshState();
        ImageInfo GetImage();
    }

    /// <summary>
    /// A node of the navigation tree.
    /// </summary>
    public interface IExplorerTreenode : IExplorerObject
    {
        string DisplayName { get; }
        string HelpContext { get; }
        bool DragSource { get; }
        IExplorerDropHandler DropHandler { get; }
        IExplorerTreenode GetParent();
        bool HasChildren { get; }
        bool SortChildren { get; }
        ArrayList GetChildHierarchy();
        ArrayList GetChildren();
        ArrayList GetContainedObjects();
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

        /// <summary>Reads what the control shows again.</summary>
        void Refresh();
    }

    /// <summary>A view that keeps a data model of a kind, such as the items it lists.</summary>
    public interface IExplorerDataProvider
    {
        IExplorerDataModel DataModel(Type modelType);
    }

    /// <summary>The data a view keeps for the objects it shows.</summary>
    public interface IExplorerDataModel { }

    /// <summary>An object that makes its own shortcuts.</summary>
    public interface IExplorerShortcut
    {
        bool CanCreateShortcut(IExplorerTreenode source, IExplorerObject explorerObject);
        ShortcutMgr.Shortcut CreateShortcut(IExplorerTreenode source, IExplorerObject explorerObject);
    }

    /// <summary>An object with an address that other programs can open.</summary>
    public interface IUrlGenerator
    {
        bool IsUrlAvailable(object tagData);
        Uri GenerateUrl(object tagData);
    }

    /// <summary>What an add-in's command learns of the selected object: its kind, id and label.</summary>
    public interface ICommandExtensionSelectionIdProvider
    {
        string TypeName { get; }
        long Id { get; }
        string Label { get; }
    }

    /// <summary>Binds a command to the kind of object it works on; a command may carry several.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class AssociatedObjectTypeAttribute : Attribute
    {
        public Type Type { get; set; }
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
