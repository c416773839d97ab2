// Namespaces that the module's files import but that hold none of the types this build has.
namespace Connectivity.ClientShared.Doc.API { }
namespace Connectivity.ClientShared.Doc.Presentation.API { }
namespace Connectivity.Explorer.Document.Objects { }
namespace Connectivity.Explorer.ChangeOrderObjects.Objects { }
namespace Connectivity.Request.Runtime { }
namespace Connectivity.Request.Item.Exceptions { }
namespace Connectivity.Explorer.ChangeOrderObjects.Forms { }
namespace Connectivity.Application.Explorer { }
namespace DevExpress.Data.Filtering { }
namespace DevExpress.XtraBars { }
namespace DevExpress.XtraGrid.Views.Layout { }
namespace DevExpress.XtraPrinting { }
namespace Connectivity.ClientShared.Doc.Presentation.API.Utils.Constants { }
