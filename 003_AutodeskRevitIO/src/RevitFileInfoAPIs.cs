using System.Runtime.InteropServices.ComTypes;
using System.Security;

namespace Autodesk.Revit.IO
{
  /// <summary>
  /// OpenMode which describe how to open a file
  /// </summary>
  enum STGFMT
  {
    STGFMT_STORAGE = 0,
    STGFMT_FILE = 3,
    STGFMT_ANY = 4,
    /// <summary>
    /// STGFMT_DOCFILE requests the compound document format for StgOpenStorageEx.
    /// </summary>
    STGFMT_DOCFILE = 5
  }

  enum STGC
  {
    STGC_DEFAULT = 0,
    STGC_OVERWRITE = 0x1,
    STGC_ONLYIFCURRENT = 0x2,
    STGC_DANGEROUSLYCOMMITMERELYTODISKCACHE = 0x4,
    STGC_CONSOLIDATE = 0x8
  }
}
