using System;
using System.IO;
using System.Linq;
using System.Security.Principal;

using Connectivity.Core.Util;
using Connectivity.Server.Common.Admin;
using Connectivity.Server.Common.Currency;

namespace Connectivity.Application.FilestoreConsole
{
    #region MoveFileStoreProgressCommand Class
    /// <summary>
    /// Moves every file of a vault's file store into a new folder, on the progress dialog, and
    /// points the vault at the new folder.
    /// </summary>
    public class MoveFileStoreProgressCommand : ProgressCommand
    {
        #region Fields
        private ResourceStore m_store;
        private string m_newFilestore;
        #endregion

        #region Construction
        public MoveFileStoreProgressCommand(ResourceStore store, string newFilestore)
            : base(Resource.ResourceUtil.GetString("progressValidating"))
        {
            m_store = store;
            m_newFilestore = newFilestore;
        }
        #endregion

        #region OnExecute
        protected override void OnExecute()
        {
            // The new folder must not overlap any vault's store, this vault's own included.
            ResourceStore[] stores = SiteService.GetResourceStores(false);
            FilestoreValidation.Validate(m_newFilestore, FilestoreValidation.FilestoreChecks.SpaceAvailable
                | FilestoreValidation.FilestoreChecks.NotOtherVault, () => stores.Cast<IResourceStore>());

            PBarUpdateDelegate(new ProgressStateWithMsg(0, 1, Resource.ResourceUtil.GetString("progressSettingPermissions")));
            SecurityUtil.EnsureFilestorePermissions(m_newFilestore,
                SecurityUtil.EnsureOptions.AccessRights | SecurityUtil.EnsureOptions.SetOwnership,
                new WindowsAccessCredentials(WindowsIdentity.GetCurrent()));
            FilestoreValidation.ValidateSentinal(m_newFilestore, m_store.VaultGuid);

            string source = Path.GetFullPath(m_store.NTFSRoot);
            string[] files = Directory.Exists(source) ? Directory.GetFiles(source, "*", SearchOption.AllDirectories) : new string[0];
            string message = Resource.ResourceUtil.GetString("progressMoveFileStore");
            for (int i = 0; i < files.Length; i++)
            {
                string target = Path.Combine(m_newFilestore, files[i].Substring(source.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // only this vault's own sentinel can be there already
                if (File.Exists(target))
                    File.Delete(target);
                File.Move(files[i], target);
                PBarUpdateDelegate(new ProgressStateWithMsg(i + 1, files.Length, message));
            }

            // The server writes the stores as the impersonation account, if one is set.
            SecurityUtil.GivePermissionsToImpersonator(ConfigService.GetImpersonatingUser(),
                new IResourceStore[0], new[] { m_newFilestore });
            SiteService.EnableVault(m_store.VaultGuid, m_newFilestore, SiteValidation.ValidatePath, null);

            // Only the emptied folders are left of the old store.
            if (Directory.Exists(source))
                Directory.Delete(source, true);
        }
        #endregion
    }
    #endregion
}
