// Namespaces that the site's files import but that hold none of the types this build has.
namespace Autodesk.DataManagement.Client.Framework.Vault.Currency.Properties { }
namespace Connectivity.Request.Foundation.Admin.TypeSystem { }
namespace Connectivity.Services.CommonUtil { }
namespace Connectivity.Services.Foundation { }
namespace Connectivity.Services.Vaults { }
namespace Connectivity.Common.ServiceObjects { }
namespace Janus.Web.Data { }
