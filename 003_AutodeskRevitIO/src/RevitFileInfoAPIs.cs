/*
 * Declares the ole32 structured-storage interop that the OLE wrappers call: StgIsStorageFile
 * screens a path, StgOpenStorageEx opens it as a compound file, and the returned object is cast to
 * the IStorage interface below. The enums supply the raw flag values that the wrappers pass
 * through as integers.
 */
using System;
using System.Runtime.InteropServices;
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
    /// OleRootStorage.Open passes this value, so only compound document files are opened.
    /// </summary>
    STGFMT_DOCFILE = 5
  }

  enum STGC
  {
    STGC_DEFAULT = 0,
    STGC_OVERWRITE = 0x1,
    /// <summary>
    /// Commit passes this flag so the commit fails rather than overwrite changes that another
    /// opener made after this storage was opened.
    /// </summary>
    STGC_ONLYIFCURRENT = 0x2,
    STGC_DANGEROUSLYCOMMITMERELYTODISKCACHE = 0x4,
    STGC_CONSOLIDATE = 0x8
  }

  /// <summary>
  /// STGM flags: how a storage or stream is opened
  /// </summary>
  [Flags]
  enum StorageMode
  {
    Read = 0x0,
    /// <summary>
    /// Read is 0, so ShareExclusive alone means read-only access that denies all other openers,
    /// which child storages and streams require.
    /// </summary>
    ShareExclusive = 0x10
  }

  /// <summary>
  /// The structured-storage entry points of ole32
  /// </summary>
  [SuppressUnmanagedCodeSecurity]
  static class Win32APIs
  {
    /// <summary>
    /// The result is an HRESULT held as uint; the caller treats any nonzero value as not a storage
    /// file.
    /// </summary>
    [DllImport("ole32.dll")]
    public static extern uint StgIsStorageFile([MarshalAs(UnmanagedType.LPWStr)] string pwcsName);

    [DllImport("ole32.dll")]
    public static extern uint StgOpenStorageEx([MarshalAs(UnmanagedType.LPWStr)] string pwcsName,
      int grfMode, int stgfmt, int grfAttrs, IntPtr pStgOptions, IntPtr reserved2,
      ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppObjectOpen);
  }

  /// <summary>
  /// The COM IStorage interface, its methods in vtable order
  /// </summary>
  [ComImport]
  [Guid("0000000B-0000-0000-C000-000000000046")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  interface IStorage
  {
    /// <summary>
    /// Methods are bound by vtable slot, so this order must not change and unused entries must
    /// stay; otherwise OpenStream, OpenStorage and Commit would call the wrong native method.
    /// </summary>
    void CreateStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, uint grfMode, uint reserved1,
      uint reserved2, out IStream ppstm);
    void OpenStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr reserved1, uint grfMode,
      uint reserved2, out IStream ppstm);
    void CreateStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, uint grfMode, uint reserved1,
      uint reserved2, out IStorage ppstg);
    void OpenStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgPriority, uint grfMode,
      IntPtr snbExclude, uint reserved, out IStorage ppstg);
    void CopyTo(uint ciidExclude, [MarshalAs(UnmanagedType.LPArray)] Guid[] rgiidExclude, IntPtr snbExclude,
      IStorage pstgDest);
    void MoveElementTo([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgDest,
      [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, uint grfFlags);
    void Commit(uint grfCommitFlags);
    void Revert();
    void EnumElements(uint reserved1, IntPtr reserved2, uint reserved3, out IntPtr ppenum);
    void DestroyElement([MarshalAs(UnmanagedType.LPWStr)] string pwcsName);
    void RenameElement([MarshalAs(UnmanagedType.LPWStr)] string pwcsOldName,
      [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName);
    void SetElementTimes([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, ref System.Runtime.InteropServices.ComTypes.FILETIME pctime,
      ref System.Runtime.InteropServices.ComTypes.FILETIME patime, ref System.Runtime.InteropServices.ComTypes.FILETIME pmtime);
    void SetClass(ref Guid clsid);
    void SetStateBits(uint grfStateBits, uint grfMask);
    void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, uint grfStatFlag);
  }
}
