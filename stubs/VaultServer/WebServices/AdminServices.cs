// Stand-in for the vault server: its administration and vault services.
using System.Linq;

namespace Autodesk.Connectivity.WebServices
{
    public class AdminServiceBase : WebServiceBase<AdminSvc.SecurityHeader>
    {
        public AdminServiceBase() : base("AdminService.asmx") { }

        public UserInfo[] GetUserInfosByUserIds(long[] userIds)
        {
            return (UserInfo[])Invoke("GetUserInfosByUserIds", new object[] { userIds }, () => Call((data, session) =>
                new object[] { userIds.Select(id => data.User(id)).Where(u => u != null)
                    .Select(u => new UserInfo { User = new User { Id = u.Id, Name = u.Name } }).ToArray() }))[0];
        }
    }

    public class AdminService : AdminServiceBase
    {
        public Permission[] GetPermissionsByUserId(long userId)
        {
            return (Permission[])Invoke("GetPermissionsByUserId", new object[] { userId }, () => Call((data, session) =>
            {
                var user = data.User(userId);
                return new object[] { user == null ? new Permission[0] : user.Permissions.Select(p => new Permission { Id = p }).ToArray() };
            }))[0];
        }
    }

    public class FilestoreVaultService : WebServiceBase<FilestoreVaultSvc.SecurityHeader>
    {
        public FilestoreVaultService() : base("FilestoreVaultService.svc") { }

        /// <summary>Open to anonymous callers, so that a sign-in dialog can list the vaults.</summary>
        public KnowledgeVault[] GetAllKnowledgeVaults()
        {
            return (KnowledgeVault[])Invoke("GetAllKnowledgeVaults", new object[0], () => VaultServer.VaultStore.Run(false, data =>
                new object[] { data.Vaults.Select(v => new KnowledgeVault { Id = v.Id, Name = v.Name }).ToArray() }))[0];
        }
    }

    public class KnowledgeVaultService : WebServiceBase<KnowledgeVaultSvc.SecurityHeader> { public KnowledgeVaultService() : base("KnowledgeVaultService.asmx") { } }
    public class DocumentServiceExtensions : WebServiceBase<DocumentExSvc.SecurityHeader> { public DocumentServiceExtensions() : base("DocumentServiceExtensions.asmx") { } }
    public class BehaviorService : WebServiceBase<BehaviorSvc.SecurityHeader> { public BehaviorService() : base("BehaviorService.asmx") { } }
    public class CategoryService : WebServiceBase<CategorySvc.SecurityHeader> { public CategoryService() : base("CategoryService.asmx") { } }
    public class ChangeOrderService : WebServiceBase<ChangeOrderSvc.SecurityHeader> { public ChangeOrderService() : base("ChangeOrderService.asmx") { } }
    public class ForumService : WebServiceBase<ForumSvc.SecurityHeader> { public ForumService() : base("ForumService.asmx") { } }
    public class ItemService : WebServiceBase<ItemSvc.SecurityHeader> { public ItemService() : base("ItemService.asmx") { } }
    public class JobService : WebServiceBase<JobSvc.SecurityHeader> { public JobService() : base("JobService.asmx") { } }
    public class PackageService : WebServiceBase<PackageSvc.SecurityHeader> { public PackageService() : base("PackageService.asmx") { } }
    public class ReplicationService : WebServiceBase<ReplicationSvc.SecurityHeader> { public ReplicationService() : base("ReplicationService.asmx") { } }
    public class RevisionService : WebServiceBase<RevisionSvc.SecurityHeader> { public RevisionService() : base("RevisionService.asmx") { } }
}
