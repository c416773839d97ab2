using System;
using System.Collections;
using System.Configuration;

using Connectivity.Application.VaultBase;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Explorer.Framework;
using Connectivity.Explorer.Framework.ShortcutMgr;
using Connectivity.Explorer.Item;

namespace ItemExplorerHost
{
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
    /// to the vault of its settings and shows the vault with its item master in the navigation
    /// pane.
    /// </summary>
    public class ItemExplorerApplication : VaultExplorerAppBase
    {
        public ItemExplorerApplication()
            : base("Item Explorer")
        {
            ExplorerTypeManager.Register(this, new VaultNodeType());
        }

        public override void Initialize()
        {
            base.Initialize();
            ItemModule.Register(this);
            ShellWindowLoaded += OnShellWindowLoaded;
            ManagerMessageBox.MessageTitle = Title;
            try
            {
                SignIn(ConfigurationManager.AppSettings["Server"], ConfigurationManager.AppSettings["Vault"],
                    ConfigurationManager.AppSettings["UserName"], ConfigurationManager.AppSettings["Password"]);
            }
            catch (Exception ex)
            {
                ManagerMessageBox.Show(ex);
                Environment.Exit(1);
            }
        }

        /// <summary>The vault's tree in the navigation pane, its item master selected once the window shows.</summary>
        private void OnShellWindowLoaded(object sender, EventArgs e)
        {
            var group = ExplorerForm.NavigationControl.AddGroup("VaultGroup", string.Empty, null);
            var tree = new ExplorerTreeView((ITreenodeProvider)ExplorerTypeManager[typeof(VaultNode)]);
            group.AddPanel("VaultTreePanel", tree, string.Empty, 0, 100);
            tree.Activate(null);
            ExplorerForm.ExplorerNavPanel.SetExplorerControl(ExplorerForm.NavigationControl, null);
            ExplorerForm.ExplorerStatusBar.Panels.User.Text = ConfigurationManager.AppSettings["UserName"];
            ExplorerForm.Shown += (s, args) => new Shortcut(new ItemMaster(), null).Select(null);
        }

        protected override void OnApplicationExit(EventArgs e)
        {
            SignOut();
        }
    }

    /// <summary>The root of the navigation tree: the vault signed in to; its child is the item master.</summary>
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
            return new ArrayList { new ItemMaster() };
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
