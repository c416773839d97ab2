using System;
using System.Collections;
using System.Configuration;

using System.Linq;
using System.Windows.Forms;

using Connectivity.Application.VaultBase;
using Connectivity.Common;
using Connectivity.Explorer.Document;
using Connectivity.Services.Document;
using WS = Autodesk.Connectivity.WebServices;
using File = Connectivity.Services.Document.File;
using Shortcut = Connectivity.Explorer.Framework.ShortcutMgr.Shortcut;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Explorer.Framework;
using Connectivity.Explorer.Item;

namespace ItemExplorerHost
{

    /// <summary>
    /// Windows Forms needs the single-threaded apartment that STAThread gives the main thread.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            new ItemExplorerApplication().Run();
        }
    }

    /// <summary>
    /// The vault explorer, as far as the item module needs it: it registers the module, signs in
    /// to the vault of its settings and shows the vault with its item master and its folders in
    /// the navigation pane; its Tools menu opens the administration dialog.
    /// </summary>
    public class ItemExplorerApplication : VaultExplorerAppBase
    {
        public ItemExplorerApplication()
            : base("Item Explorer")
        {
            // VaultNodeType must be registered before the shell window loads, since
            // OnShellWindowLoaded looks it up by typeof(VaultNode) to build the tree.
            ExplorerTypeManager.Register(this, new VaultNodeType());
            ExplorerTypeManager.Register(this, new FolderNodeType());
            // The details grid of a FileExplorerObject comes from FileVerticalGridProvider, keyed
            // by that type.
            Services.Add<IVerticalGridProvider, Type>(new FileVerticalGridProvider(), typeof(FileExplorerObject));
            // an add-in's tab on the details of items, as the explorer loads it from an add-in
            CommandExtensionTabManager.Instance.AddTab("Item", "ItemExplorerHost.SelectionTab", "Add-in", typeof(SelectionTab),
                (sender, e) => ((SelectionTab)e.UserControl).Show((ICommandExtensionSelectionIdProvider)e.SelectedObject));
        }

        public override void Initialize()
        {
            base.Initialize();
            // The resource name must match the embedded resource's full name, namespace folders
            // included.
            CommandConfiguration.LoadResourceConfiguration(typeof(ItemExplorerApplication).Assembly, "ItemExplorerHost.Configurations.CommandConfiguration.xml");
            ItemModule.Register(this);
            ShellWindowLoaded += OnShellWindowLoaded;
            // Set before signing in, so a sign-in error already carries the application's title.
            ManagerMessageBox.MessageTitle = Title;
            try
            {
                // VaultNode reads its name from the connection, so the tree relies on this
                // sign-in.
                SignIn(ConfigurationManager.AppSettings["Server"], ConfigurationManager.AppSettings["Vault"],
                    ConfigurationManager.AppSettings["UserName"], ConfigurationManager.AppSettings["Password"]);
            }
            catch (Exception ex)
            {
                ManagerMessageBox.Show(ex);
                // Without a vault the explorer does not start: after the message the process ends
                // with exit code 1.
                Environment.Exit(1);
            }
        }

        /// <summary>The vault's tree in the navigation pane, its item master selected once the window shows.</summary>
        private void OnShellWindowLoaded(object sender, EventArgs e)
        {
            var group = ExplorerForm.NavigationControl.AddGroup("VaultGroup", string.Empty, null);
            // The cast holds because VaultNodeType implements ITreenodeProvider; its root node is
            // a new VaultNode.
            var tree = new ExplorerTreeView((ITreenodeProvider)ExplorerTypeManager[typeof(VaultNode)]);
            group.AddPanel("VaultTreePanel", tree, string.Empty, 0, 100);
            tree.Activate(null);
            ExplorerForm.ExplorerNavPanel.SetExplorerControl(ExplorerForm.NavigationControl, null);
            // This is the user name from the settings, not a name the server reports.
            ExplorerForm.ExplorerStatusBar.Panels.User.Text = ConfigurationManager.AppSettings["UserName"];
            // The item master is selected only once the form is on screen, after the tree has been
            // activated.
            ExplorerForm.Shown += (s, args) => new Shortcut(new ItemMaster(), null).Select(null);
        }

        protected override void OnApplicationExit(EventArgs e)
        {
            SignOut();
        }
    }

    /// <summary>The control of the example add-in's tab: what the add-in is told of the item shown.</summary>
    public class SelectionTab : UserControl
    {
        private readonly Label m_text = new Label { Dock = DockStyle.Fill, Padding = new Padding(8) };

        public SelectionTab()
        {
            Controls.Add(m_text);
        }

        public void Show(ICommandExtensionSelectionIdProvider selection)
        {
            // Each call replaces the text with the selection given.
            m_text.Text = string.Format("Selected {0}: {1} (id {2})", selection.TypeName, selection.Label, selection.Id);
        }
    }

    /// <summary>The root of the navigation tree: the vault signed in to; its children are the item master and the vault's root folder.</summary>
    internal class VaultNode : IExplorerTreenode
    {
        public string Name
        {
            get { return VaultExplorerAppBase.Instance.VaultManager.Connection.VaultName; }
        }

        public string DisplayName
        {
            get { return Name; }
        }

        public string HelpContext
        {
            get { return null; }
        }

        public object ContainedObject
        {
            get { return null; }
        }

        public bool DragSource
        {
            get { return false; }
        }

        public IExplorerDropHandler DropHandler
        {
            get { return null; }
        }

        public bool HasChildren
        {
            get { return true; }
        }

        /// <summary>
        /// The tree keeps the order of GetChildren: the item master first, then the root folder.
        /// </summary>
        public bool SortChildren
        {
            get { return false; }
        }

        public IExplorerTreenode GetParent()
        {
            return null;
        }

        public ArrayList GetChildHierarchy()
        {
            return GetChildren();
        }

        public ArrayList GetChildren()
        {
            // Each call asks the server for the root folder again and builds new nodes.
            return new ArrayList { new ItemMaster(), new FolderNode(Folder.FromWebService(ConnectionManager.Instance.Connection.WebServiceManager.DocumentService.GetFolderRoot())) };
        }

        public ArrayList GetContainedObjects()
        {
            return new ArrayList();
        }

        public void RefreshState()
        {
        }

        public ImageInfo GetImage()
        {
            return FrameworkImages.GetImageInfo(FrameworkImages.ImageIds16.VaultIconRegular);
        }
    }

    /// <summary>A folder of the vault in the navigation tree; its view lists its files.</summary>
    internal class FolderNode : IExplorerTreenode
    {
        public FolderNode(Folder folder)
        {
            Folder = folder;
        }

        public Folder Folder { get; private set; }

        public string Name
        {
            get { return Folder.Name; }
        }

        public string DisplayName
        {
            get { return Folder.Name; }
        }

        public string HelpContext
        {
            get { return null; }
        }

        public object ContainedObject
        {
            get { return Folder; }
        }

        public bool DragSource
        {
            get { return false; }
        }

        public IExplorerDropHandler DropHandler
        {
            get { return null; }
        }

        public bool HasChildren
        {
            get { return true; }
        }

        /// <summary>
        /// Subfolders are sorted by the tree, unlike the vault's children.
        /// </summary>
        public bool SortChildren
        {
            get { return true; }
        }

        public IExplorerTreenode GetParent()
        {
            return null;
        }

        public ArrayList GetChildHierarchy()
        {
            return GetChildren();
        }

        public ArrayList GetChildren()
        {
            // A null answer from the service means no subfolders and becomes an empty list.
            return new ArrayList((ConnectionManager.Instance.Connection.WebServiceManager.DocumentService.GetFoldersByParentId(Folder.Id, false) ?? new WS.Folder[0])
                .Select(f => new FolderNode(Folder.FromWebService(f))).ToList());
        }

        /// <summary>The latest versions of the folder's files.</summary>
        public ArrayList GetContainedObjects()
        {
            // As with subfolders, a null answer means no files. Each call asks the server again.
            return new ArrayList((ConnectionManager.Instance.Connection.WebServiceManager.DocumentService.GetLatestFilesByFolderId(Folder.Id, false) ?? new WS.File[0])
                .Select(f => new FileExplorerObject(File.FromWebService(ConnectionManager.Instance.Connection, f))).ToList());
        }

        public void RefreshState()
        {
        }

        public ImageInfo GetImage()
        {
            return null;
        }

        /// <summary>
        /// Folders compare by id, so nodes built anew on each GetChildren call are equal when they
        /// show the same folder. GetHashCode agrees with this.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as FolderNode;
            return other != null && other.Folder.Id == Folder.Id;
        }

        public override int GetHashCode()
        {
            return Folder.Id.GetHashCode();
        }
    }

    /// <summary>The explorer type of folders: their view lists their files.</summary>
    internal class FolderNodeType : IExplorerObjectType
    {
        private FileListView m_view;

        public override Type Type
        {
            get { return typeof(FolderNode); }
        }

        public override IViewProvider ContentViewProvider(IExplorerObject instance)
        {
            // One view serves every folder. It is built again only when none exists yet or the
            // last one was disposed.
            if (m_view == null || m_view.IsDisposed)
                m_view = new FileListView();
            return new ViewProvider(m_view, false);
        }
    }

    /// <summary>The files of a folder; a row's context menu holds the commands on files.</summary>
    internal class FileListView : UserControl, IExplorerControl
    {
        private readonly ListView m_list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };

        public FileListView()
        {
            m_list.Columns.Add("Name", 260);
            m_list.Columns.Add("Version", 70);
            m_list.Columns.Add("State", 140);
            // The shell reads SelectionSet again on each change of the selected rows.
            m_list.SelectedIndexChanged += (sender, e) => ExplorerApp.Application.ExplorerForm.ViewSelectionChanged();
            m_list.MouseUp += (sender, e) =>
            {
                // The context menu opens only on a right click, and only when at least one row is
                // selected.
                if (e.Button != MouseButtons.Right || m_list.SelectedItems.Count == 0)
                    return;
                // the selection is the shell's while the list has the focus
                m_list.Focus();
                // The menu holds the commands registered for FileExplorerObject and opens at the
                // point clicked.
                CommonApp.Instance.ContextManager.ShowContextMenu(typeof(FileExplorerObject), m_list, e.Location);
            };
            Controls.Add(m_list);
        }

        public void Activate(IExplorerObject activator)
        {
            m_list.Items.Clear();
            // The activator must be a FolderNode, or the cast throws. The rows are rebuilt from
            // the server on each activation.
            foreach (FileExplorerObject file in ((FolderNode)activator).GetContainedObjects())
                m_list.Items.Add(new ListViewItem(new[] { file.Name, file.File.FileVersion.VersionNumber.ToString(), file.File.LifecycleInfo.StateName }) { Tag = file });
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
            get { return this; }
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
            // Each row's Tag holds its FileExplorerObject. With no row selected the set is empty.
            get { return new ExplorerSelectionSet(m_list.SelectedItems.Cast<ListViewItem>().Select(i => (IExplorerObject)i.Tag).ToArray()); }
        }

        public void SetSelection(IExplorerObject selection, SetSelectionCallback callback)
        {
        }
    }

    /// <summary>
    /// The explorer type of the tree's root: the shell builds the navigation tree from it.
    /// </summary>
    internal class VaultNodeType : IExplorerObjectType, ITreenodeProvider
    {
        public override Type Type
        {
            get { return typeof(VaultNode); }
        }

        public IExplorerTreenode GetRootnode()
        {
            return new VaultNode();
        }

        public IExplorerTreenode GetSearchFolder()
        {
            return null;
        }

        public IExplorerTreenode GetTrashBinNode()
        {
            return null;
        }

        public IExplorerObjectType GetContainedType()
        {
            return null;
        }
    }
}
