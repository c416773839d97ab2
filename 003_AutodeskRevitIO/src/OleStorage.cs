using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.InteropServices.ComTypes;

namespace Autodesk.Revit.IO
{
  /// <summary>
  /// Wraps a COM IStorage and caches the child storages and streams it opens, so each child is
  /// opened once and released together with this storage.
  /// </summary>
  internal class OleStorage : IDisposable
  {
    #region Member Variables
    /// <summary>
    /// A Storage interface should keep until all inner member are free
    /// </summary>
    private IStorage mCOMStorage = null;
    /// <summary>
    /// Assigning a new storage first disposes the current one, including every cached child, so no
    /// child outlives the parent it came from.
    /// </summary>
    protected IStorage COMStorage { get => mCOMStorage; set
      { Dispose(true); // dispose the old one
        mCOMStorage = value;
      }}
    /// <summary>
    /// A storage Name for childer (that can use for exception)
    /// </summary>
    protected string mStorageName = String.Empty;
    /// <summary>
    /// Stream List for Dispose
    /// </summary>
    private List<OleStream> mStreams = new List<OleStream>();
    /// <summary>
    /// Storage List for Dispose
    /// </summary>
    private List<OleStorage> mStorage = new List<OleStorage>();

    #endregion

    #region Constructor and Destructor

    /// <summary>
    /// Constructor
    /// </summary>
    public OleStorage()
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="storage">native object</param>
    /// <param name="name">storage name</param>
    protected OleStorage(IStorage storage, String name)
    {
      // Takes ownership of the native storage without AddRef; Dispose releases it exactly once.
      mStorageName = name;
      mCOMStorage = storage;
    }

    /// <summary>
    /// Open a child storage from this storage
    /// </summary>
    /// <param name="storageName">child storage name</param>
    /// <param name="grfMode">mode</param>
    /// <returns>child storage</returns>
    public OleStorage OpenStorage(String storageName, StorageMode grfMode)
    {
      // check cache
      OleStorage tmp = FindStorage(storageName);
      // A cached child is returned as is; the mode passed on this call is ignored for it.
      if (tmp != null)
         return tmp;

      // create a new one
      IStorage newObj;

      try
      {
        // Throws NullReferenceException rather than OleCOMException if this storage was never
        // opened or is already disposed.
        mCOMStorage.OpenStorage(storageName, null, (uint)grfMode, IntPtr.Zero, 0, out newObj);
      }
      catch (COMException ex)
      {
        // The child name travels with the exception so callers can tell which child failed to
        // open.
        throw new OleCOMException(storageName, "Failed to open storage.", ex);
      }
      
      // Cached only after a successful open, so a failed name is retried on the next call.
      tmp = new OleStorage(newObj, storageName);
      mStorage.Add(tmp);

      return tmp;
    }

    /// <summary>
    /// Find an opened child storage from this
    /// </summary>
    /// <param name="storageName">child storage name</param>
    /// <returns>child if contained or not</returns>
    private OleStorage FindStorage(String storageName)
    {
      foreach (OleStorage iter in mStorage)
      {
        if (iter.mStorageName == storageName)
          return iter;
      }

      return null; // not found
    }

    /// <summary>
    /// Open a child stream which is an data object
    /// </summary>
    /// <param name="streamName">stream name</param>
    /// <param name="grfMode">mode</param>
    /// <returns>stream object</returns>
    public OleStream OpenStream(string streamName, StorageMode grfMode)
    {
      //a child object must create from the parent object
      //see more on http://msdn.microsoft.com/en-us/library/ms692589(VS.85).aspx

      // check cache
      OleStream tmp = FindStream(streamName);
      if (tmp != null)
        return tmp;

      // create a new one
      IStream newObj;

      try
      {
        mCOMStorage.OpenStream(streamName, IntPtr.Zero, (uint)grfMode, 0, out newObj);
      }
      catch (COMException ex)
      {
        throw new OleCOMException(streamName, "Failed to open stream.", ex);
      }

      // If the storage is gone by this point the stream is not cached and null is returned.
      if (COMStorage == null)
      {  // storage is null so delete this stream
          newObj = null;
      }
      else
      {
      tmp = new OleStream(newObj, streamName);
        mStreams.Add(tmp);
      }

      return tmp;
    }

    /// <summary>
    /// Find an opened stream
    /// </summary>
    /// <param name="streamName">stream name</param>
    /// <returns>stream if contained or not</returns>
    private OleStream FindStream(String streamName)
    {
      foreach (OleStream iter in mStreams)
      {
        if (iter.StreamName == streamName)
          return iter;
      }

      return null; // not found
    }
    #endregion

    #region Other Methods

    /// <summary>
    /// Commit all data to storage
    /// </summary>
    public void Commit()
    {
      if (mCOMStorage != null)
      {
        try
        {
          //need to commit all child storage objects first
          foreach (OleStorage s in mStorage)
          {
            s.Commit();
          }
          // Children are committed before the parent, because a transacted parent would otherwise
          // persist stale child data. ONLYIFCURRENT makes the commit fail if another writer
          // committed since this one opened.
          mCOMStorage.Commit((uint)STGC.STGC_ONLYIFCURRENT);
          //see http://msdn.microsoft.com/en-us/library/aa380015(VS.85).aspx
        }
        catch (COMException ex)
        {
          throw new OleCOMException(mStorageName, "Failed to Commit storage.", ex);
        }
        catch (Exception)
        {
          throw;
        }
      }
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Dispose all free all resources
    /// </summary>
    public void Dispose()
    {
      // Releases the whole tree of child storages depth first.
      Dispose(true); // force to release

      foreach (OleStorage s in mStorage)
      {
        GC.SuppressFinalize(s);
      }
      GC.SuppressFinalize(this); // indicate we free all by yourself
    }

    /// <summary>
    /// Virtual Dispose
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
      // Children are released before this storage so no child handle refers to a released parent.
      foreach (OleStorage s in mStorage)
      {
        s.Dispose(disposing);
      }

      foreach (OleStream s in mStreams)
      {
        s.Dispose();
      }

      if (mCOMStorage != null)
      {
        //release is to find out whether this object is referenced by others
        Marshal.ReleaseComObject(mCOMStorage);
        mCOMStorage = null;
      }

      // Cached streams are released through their own Dispose above and dropped from the list
      // here.
      if (disposing)
      {
        //release all handles of child objects
        mStreams.Clear();
        mStorage.Clear();
      }
    }

    #endregion
  }

  /// <summary>
  /// The top-level storage opened from a file path; Open and Close can be called repeatedly on one
  /// instance.
  /// </summary>
  internal class OleRootStorage : OleStorage
  {
    /// <summary>
    /// IStorage Guid
    /// </summary>
    public static readonly Guid IID_IStorage = new Guid("0000000B-0000-0000-C000-000000000046");

    /// <summary>
    /// file path 
    /// </summary>
    private String mStoragePath = String.Empty;

    /// <summary>
    /// Constructor
    /// </summary>
    public OleRootStorage()
    {
    }

    /// <summary>
    /// Open is to open file by specific mode (StorageMode)
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="grfMode"></param>
    /// <returns>true is success</returns>
    public bool Open(String filePath, int grfMode)
    {
      // Reopening releases any file and children held from an earlier Open.
      Dispose(true); // dispose the old one

      mStoragePath = filePath;

      object obj;

      // A fresh local copy of the GUID is passed by ref so the shared static value is never handed
      // to native code.
      Guid IID_IStorage_uid = new Guid(IID_IStorage.ToByteArray());   
      //don't pass in IID_IStorage directly in StgOpenStorageEx, otherwise, you may weirdly get an E_NOINTERFACE error for no reason.
      uint hr = Win32APIs.StgOpenStorageEx(mStoragePath, grfMode, (int)STGFMT.STGFMT_DOCFILE, 0,
        IntPtr.Zero, IntPtr.Zero, ref IID_IStorage_uid, out obj);

      // Any nonzero HRESULT, including success codes such as S_FALSE, is treated as failure.
      if (hr != 0)
      {
        throw new OleCOMException(filePath, new COMException("Failed to open ole file.", (int)hr));
      }

      if (obj == null)
      {
        mStoragePath = String.Empty;
        return false;
      }

      // The COMStorage setter runs Dispose again, which is harmless because everything is already
      // released.
      COMStorage = obj as IStorage;
      if (COMStorage == null)
      {
        //release the obj that's created
        Marshal.ReleaseComObject(obj);
        mStoragePath = String.Empty;
        return false;
      }

      mStorageName = filePath;

      return true;
    }

    /// <summary>
    /// Close and sava bool
    /// </summary>
    /// <param name="isSave"></param>
    public void Close(bool isSave)
    {
      // Pass false for read-only sessions; committing a storage opened only for reading would
      // fail.
      if (isSave)
        Commit();

      mStoragePath = String.Empty;

      Dispose(true);
    }
  }

  /// <summary>
  /// Wraps a COM IStream and owns its reference.
  /// </summary>
  internal class OleStream : IDisposable
  {
    private const int BlockSize = 4096;

    #region Member Variables
    private IStream mCOMStream = null;

    public string StreamName { get => mStreamName; }
    protected string mStreamName = String.Empty;
    #endregion

    #region Constructor and Destructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="comStream"></param>
    public OleStream(IStream comStream, String streamName)
    {
      mCOMStream = comStream;
      mStreamName = streamName;
    }

    #endregion

    #region Other Methods
    /// <summary>
    /// Read all data in a stream and write it to a memory stream
    /// </summary>
    /// <param name="memStream">target memory stream</param>
    public unsafe bool Export(MemoryStream memStream)
    {
      if (mCOMStream == null)
      {
        return false;
      }

      try
      {
        System.Runtime.InteropServices.ComTypes.STATSTG stat;
        mCOMStream.Stat(out stat, 0);
        int cbRead = 0;
        // Read writes the actual byte count into cbRead through this pointer, so the local must
        // remain on the stack while the loop runs.
        IntPtr ps = new IntPtr(&cbRead);
        long totalRead = stat.cbSize;

        byte[] data = new byte[BlockSize];

        // The stream size from Stat limits the loop. A short read continues, and a zero-byte read
        // stops it early.
        while (totalRead > 0)
        {
          mCOMStream.Read(data, BlockSize, ps);

          //End of stream has been reached
          if (cbRead == 0)
            break;

          memStream.Write(data, 0, cbRead);

          totalRead -= cbRead;
        }
      }
      catch (Exception)
      {
        // Any read failure is reported as false, and memStream may then hold partial data.
        return false;
      }

      // Rewound so the caller can parse from the first byte.
      memStream.Seek(0, SeekOrigin.Begin);
      return true;
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Dispose all free all resources
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }


    /// <summary>
    /// Virtual Dispose
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
      if (mCOMStream != null)
      {
        //release is to find out whether this object is referenced by others
        Marshal.ReleaseComObject(mCOMStream);
        mCOMStream = null;
      }

      if (disposing)
      {
        mStreamName = String.Empty;
      }
    }

    #endregion
  }

  #region Exceptions

  /// <summary>
  /// Capture all COM Exceptions
  /// <remarks>COMException has no name, so store in OleCOMException</remarks>
  /// </summary>
  public class OleCOMException : COMException
  {
    /// <summary>
    /// Name is the storge or stream name
    /// </summary>
    public string Name = String.Empty;

    public OleCOMException(string name, COMException comException)
        : base(comException.Message, comException)
    {
      Name = name;
    }

    public OleCOMException(string name, string message, COMException comException)
        : base(message + " : " + comException.Message, comException)
    {
      Name = name;
    }

    /// <summary>
    /// Add additional information
    /// </summary>
    public override string Message
    {
      get
      {
        // The name and error code are included in the message, and the caller searches this text
        // for error names.
        return String.Format("{0} ; Name : {1}; Error Code : {2}", base.Message, Name, ErrorCode);
      }
    }

    /// <summary>
    /// Get hide property from base class
    /// </summary>
    public override int ErrorCode
    {
      get
      {
        // Reports the HRESULT of the wrapped COMException rather than the one held by this
        // wrapper.
        return ((COMException)InnerException).ErrorCode;
      }
    }
  }

  #endregion
}
