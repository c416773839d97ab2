using System;

using Connectivity.Application.VaultBase;
using Connectivity.Common;
using Connectivity.Explorer.Admin;
using Connectivity.Explorer.Document;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// The item module's registration with the vault explorer: its explorer types, its commands
    /// and menus, its pages of the administration dialog, and what it does when the explorer
    /// signs in. The host calls Register once,
    /// before it runs the shell.
    /// </summary>
    public static class ItemModule
    {
        public const string CommandConfigurationResource = "Connectivity.Explorer.Item.Configurations.CommandConfiguration.xml";

        public static void Register(VaultExplorerAppBase application)
        {
            ExplorerTypeManager.Register(application, new ItemObjectType());
            ExplorerTypeManager.Register(application, new ItemMasterType());
            // the columns of BOM rows: the item properties, then the BOM's own
            ExplorerTypeManager.Register(application, new ItemPropertyObjectType());
            ExplorerTypeManager.Register(application, new BOMObjectType());
            application.CommandConfiguration.LoadResourceConfiguration(typeof(ItemModule).Assembly, CommandConfigurationResource);
            ItemVerticalGridProvider.Register();
            ItemAssociatedFileVerticalGridProvider.Register();
            CommonApp.Instance.Services.Add<IEditPropertiesProvider, Type>(new ItemEditPropertyProvider(), typeof(ItemRevisionExplorerObject));
            AdminToolTabControl.TabManager.RegisterAdminTab(typeof(Admin.ItemsAdminPage));
            AdminToolTabControl.TabManager.RegisterAdminTab(typeof(Admin.ItemOptionsControl));
            AdminToolTabControl.TabManager.RegisterAdminTab(typeof(Admin.DwfWaterMarkControl));
            application.AppSignin += OnSignin;
            application.ShellWindowLoaded += OnShellWindowLoaded;
        }

        /// <summary>The module reads the server's item switches and forgets the items of a vault signed in before.</summary>
        private static void OnSignin(object sender, EventArgs e)
        {
            ItemServiceGateway.VaultSignin();
            ItemCOUIEnablementUtils.GetServerState(true);
            ItemDataMgr.Instance.Refresh();
        }

        /// <summary>The context menus of the item master node, of items, of files, of the rows of BOMs and of the file links in the item form.</summary>
        private static void OnShellWindowLoaded(object sender, EventArgs e)
        {
            var application = (ApplicationClass)sender;
            CommonApp.Instance.ContextManager.CreateDefaultConfiguration(typeof(ItemMaster),
                new[] { CommandManager.CreateContextMenu(application.ExplorerForm, application.CommandConfiguration, "ItemMaster.ContextMenu") });
            CommonApp.Instance.ContextManager.CreateDefaultConfiguration(typeof(ItemRevisionExplorerObject),
                new[] { CommandManager.CreateContextMenu(application.ExplorerForm, application.CommandConfiguration, "Item.ContextMenu") });
            ExplorerContextMenu files = CommandManager.CreateContextMenu(application.ExplorerForm, application.CommandConfiguration, "File.ContextMenu");
            CommonApp.Instance.ContextManager.CreateDefaultConfiguration(typeof(FileExplorerObject), new[] { files });
            CommonApp.Instance.ContextManager.CreateDefaultConfiguration(typeof(FileVersionExplorerObject), new[] { files });
            CommonApp.Instance.ContextManager.CreateDefaultConfiguration(typeof(ItemUIObject),
                new[] { CommandManager.CreateContextMenu(application.ExplorerForm, application.CommandConfiguration, "BOM.ContextMenu") });
            CommonApp.Instance.ContextManager.CreateDefaultConfiguration(typeof(FileAssociation),
                new[] { CommandManager.CreateContextMenu(application.ExplorerForm, application.CommandConfiguration, "ItemFileLink.ContextMenu") });
        }
    }
}
