// Stand-in for the vault server: the per-service security headers of its proxies.
namespace Autodesk.Connectivity.WebServices
{
    public abstract class SecurityHeaderBase : ISecurityHeader
    {
        public string Ticket { get; set; }
        public long UserId { get; set; }
    }
}

namespace Autodesk.Connectivity.WebServices.SecuritySvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.WinAuthSvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.AuthSvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.InformationSvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.AdminSvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.DocumentSvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.DocumentExSvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.KnowledgeVaultSvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.BehaviorSvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.CategorySvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.ChangeOrderSvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.ForumSvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.ItemSvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.JobSvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.PackageSvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.PropertySvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.ReplicationSvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.RevisionSvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.FilestoreSvc { public class SecurityHeader : SecurityHeaderBase { } }
namespace Autodesk.Connectivity.WebServices.FilestoreVaultSvc { public class SecurityHeader : SecurityHeaderBase { } }
