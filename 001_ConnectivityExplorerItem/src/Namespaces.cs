// Namespaces that the module's files import but that hold none of the types this build has.
namespace Connectivity.ClientShared.Doc.API { }
namespace Connectivity.ClientShared.Doc.Presentation.API { }
namespace Connectivity.Explorer.Document.Objects { }
namespace Connectivity.Explorer.ChangeOrderObjects.Objects { }
namespace Connectivity.Request.Runtime { }
namespace Connectivity.Request.Item.Exceptions { }
namespace Connectivity.Explorer.ChangeOrderObjects.Forms { }
namespace Connectivity.Application.Explorer { }
namespace Connectivity.Explorer.ChangeOrderObjects.Services { }
namespace Connectivity.Explorer.ChangeOrderObjects.ServicesOld { }
namespace Connectivity.Explorer.ChangeOrderObjects.Currencies { }
namespace Connectivity.Explorer.Pdm { }
namespace Connectivity.Explorer.Item.UI { }
namespace Connectivity.Explorer.Item.Forms { }
namespace Connectivity.ClientShared.Doc.Util { }
namespace Connectivity.Common.Util { }
namespace Autodesk.Connectivity.WebServices.Properties { }
