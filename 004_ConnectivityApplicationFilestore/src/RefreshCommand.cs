/*
 * Refreshes the navigation tree and views, first rebuilding sign-in state when needed.
 */
using Connectivity.Application.VaultBase;
using Connectivity.Common.Vault;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
    public class RefreshCommand : ExplorerCommand
    {
        /// <summary>
        /// With no stored admin login or no signed-in session, nothing happens if the user
        /// cancelled the login prompt. Execution also stops when InitializeAllState returns true.
        /// Otherwise the tree and views are refreshed.
        /// </summary>
        public override void OnExecute(ExplorerCommandContext context)
        {
            if (context == null)
                return;

            if (ConfigUtil.Instance.VaultAdminLogin == null || !SecurityService.IsSignedIn)
            {
                if (ConfigUtil.Instance.UserCancelledADMSLogin)
                    return;

                bool initializationFailed = ConfigUtil.Instance.InitializeAllState();
                if (initializationFailed)
                    return;
            }

            CommandUtil.CommonUtil.RefreshNavigationTreeAndViews();            
        }

        /// <summary>
        /// Always visible and enabled, as long as both a context and a state are passed in.
        /// </summary>
        public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
        {
            if (context == null || commandState == null)
                return;

            commandState.Visible = true;
            commandState.Enabled = true;
        }        
    }
}
