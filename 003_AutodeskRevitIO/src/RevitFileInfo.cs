using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace Autodesk.Revit.IO
{
  /// <summary>
  /// Store language enum.Right now they are same with revit save as dialog.
  /// </summary>
  public enum Language
  {
    /// <summary>
    /// Returned when the stored locale code matches none of the codes below.
    /// </summary>
    Unknown = -1,// should not be matching anything known to the system
    English_USA,
    German,
    Spanish,
    French,
    Italian,
    Dutch,
    Chinese_Simplified,
    Chinese_Traditional,
    Japanese,
    Korean,
    Russian,
    Czech,
    Polish,
    Hungarian,
    Brazilian_Portuguese
  }

  /// <summary>
  /// Worksharing states
  /// </summary>
  internal enum WorksharingState
  {
    /// <summary>
    /// A central model in a worksharing relationship.
    /// </summary>
    WS_Central,
    /// <summary>
    /// A local model in a worksharing relationship.
    /// </summary>
    WS_Local,
    /// <summary>
    /// A model that is not a local model and has been created with the intention
    /// to turn worksharing on (call BasicFileInfo::MakeVersionedAsCentral)
    /// </summary>
    WS_InProgress,
    /// <summary>
    /// A local model created from a central model without going through the
    /// step of creating a central model.
    /// </summary>
    WS_CreatedLocal,
    /// <summary>
    /// Count sentinel; any byte at or above it is rejected as a corrupt state.
    /// </summary>
    WS_MAX
  }

  /// <summary>
  /// Versions of the basic file info stream
  /// </summary>
  internal enum BasicFileInfoStreamVersion
  {
    /// <summary>
    /// Each stream version adds fields in this order, and the reader checks the version before each
    /// optional field.
    /// </summary>
    BFISV_Orig = 0,
    BFISV_LastSavePath = 1,
    BFISV_DetailedBuildVersion = 2,
    BFISV_OpenWorksetDefault = 3,
    BFISV_IsLT = 4,
    BFISV_CentralModelIdentity = 5,
    BFISV_LocaleWhenSaved = 6,
    BFISV_AllLocalChangesSavedToCentral = 7,
    BFISV_LatestCentralVersionAndEpisode = 8,
    BFISV_UniqueDocumentVersionIdentifier = 9,
    BFISV_ModelIdentity = 10,
    BFISV_IsSingleUserCloudModel = 11,
    BFISV_Format = 12,
    BFISV_Author = 13,
    BFISV_ClientAppName = 14,
    /// <summary>
    /// Upper bound; any version at or above it is rejected as unreadable.
    /// </summary>
    BFISV_Max = 15
  }

  /// <summary>
  /// File extract to read Revit RVT, RFA file information
  /// </summary>
  public class RevitFileInfo
  {
    #region Constants
    /// <summary>
    /// Both cloud prefixes are rewritten to CLOUDMODELSPATH_PREFIX so callers see a single form.
    /// </summary>
    private const string OLD_BIM_360_CLOUDPATH_PREFIX = "BIM 360://";
    private const string BIM_360_CLOUDPATH_PREFIX = "Autodesk Docs://";
    private const string CLOUDMODELSPATH_PREFIX = "Cloud Models://";
    #endregion

    #region Properties
    /// <summary>
    /// Files extension (in this case "rvt" or "rfa")
    /// </summary>
    public String LastSavedFileExtension
    {
      get
      {
        // Returns null or an empty string unchanged, according to the value of LastSavedPath.
        if (String.IsNullOrEmpty(LastSavedPath)) { return LastSavedPath; }

        int index = LastSavedPath.LastIndexOf(".");
        if (index == -1)
        {
          return String.Empty;
        }

        // Keeps the leading dot, for example "C:\a\b.rvt" gives ".rvt". Any dot in a folder name
        // counts too when the file name has none.
        return LastSavedPath.Substring(index, LastSavedPath.Length - index);
      }
    }

    /// <summary>
    /// Files last saved path
    /// </summary>
    public String LastSavedPath
    { get; private set; }

    /// <summary>
    /// Files central path, that holds server file path.  Meaning if a user started work on a central model, but saved this file local,
    /// We can find out where the central model is saved on the server.
    /// </summary>
    public String CentralPath
    { get; private set; }

    /// <summary>
    /// Files worksharing state
    /// </summary>
    public Boolean IsCentral
    {
      // WorksharingState only counts for workshared or single-user cloud models; otherwise all
      // four Is* properties are false.
      get { return (IsWorkshared || IsSingleUserCloudModel) && WorksharingState == WorksharingState.WS_Central;}
    }

    /// <summary>
    /// Files worksharing state
    /// </summary>
    public Boolean IsCreatedLocal
    {
      get { return (IsWorkshared || IsSingleUserCloudModel) && WorksharingState == WorksharingState.WS_CreatedLocal; }
    }

    /// <summary>
    /// Files worksharing state
    /// </summary>
    public Boolean IsInProgress
    {
      get { return (IsWorkshared || IsSingleUserCloudModel) && WorksharingState == WorksharingState.WS_InProgress; }
    }

    /// <summary>
    /// Files worksharing state
    /// </summary>
    public Boolean IsLocal
    {
      get { return (IsWorkshared || IsSingleUserCloudModel) && WorksharingState == WorksharingState.WS_Local; }
    }

    /// <summary>
    /// Files workshared state
    /// </summary>
    public Boolean IsWorkshared
    { get; private set; }

    /// <summary>
    /// Files cloud workshared state
    /// </summary>
    private Boolean IsSingleUserCloudModel
    { get; set; }

    /// <summary>
    /// Files align language version
    /// </summary>
    public Language LanguageWhenSaved
    { get; private set; }

    /// <summary>
    /// Files save release name and year
    /// </summary>
    public String Format
    { get; private set; }

    /// <summary>
    /// Files align user name
    /// </summary>
    public String Username
    { get; private set; }

    /// <summary>
    /// WorksharingStates enum holder
    /// </summary>
    private WorksharingState WorksharingState
    { get; set; }

    #endregion

    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public RevitFileInfo()
    {
      LanguageWhenSaved = Language.Unknown;
    }

    /// <summary>
    /// Acquire basic file information from a revit file.
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns>file information</returns>
    public static RevitFileInfo Extract(string filePath)
    {
      return ReadFromRVTFile(filePath);
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Returns null when the file cannot be opened or parsed, and throws only for the format errors
    /// it recognises.
    /// </summary>
    private static RevitFileInfo ReadFromRVTFile(string rvtFilePath)
    {
      if (String.IsNullOrEmpty(rvtFilePath))
        throw new ArgumentNullException(rvtFilePath);

      if (!System.IO.File.Exists(rvtFilePath))
        throw new System.IO.FileNotFoundException("File does not exist.", rvtFilePath);

      //ole file check must before documents open, otherwise it'll throw an exception
      uint hr = Win32APIs.StgIsStorageFile(rvtFilePath);
      // StgIsStorageFile returns S_OK (0) only for compound files, so S_FALSE and errors are both
      // rejected here.
      if (hr != 0)
      {
        throw new System.NotSupportedException("File is not Revit format.");
      }

      StorageMode mode = StorageMode.ShareExclusive;

      OleRootStorage rootStorage = new OleRootStorage();
      RevitFileInfo fileInfo = null;
      MemoryStream memStream = new MemoryStream(8192); 

      try
      {
        if (!rootStorage.Open(rvtFilePath, (int)mode))
        {
          return null;
        }

        // Global and ElemTable are opened only to prove the file is a project or family; their
        // contents are never read.
        OleStorage storage = rootStorage.OpenStorage("Global", mode);

        OleStream stm = storage.OpenStream("ElemTable", mode);

        OleStream bfiStm = rootStorage.OpenStream("BasicFileInfo", mode);

        if (!bfiStm.Export(memStream))
        {
          return null;
        }

        fileInfo = ReadFromStreamFile(memStream);
      }
      catch (OleCOMException oleEx)
      {
        // Reads the error name out of the message text, which includes the HRESULT description.
        if (oleEx.Name.Equals("Global") ||
          oleEx.Name.Equals("ElemTable"))
        {
          if (oleEx.Message.Contains("STG_E_FILENOTFOUND"))
          {
            throw new System.NotSupportedException("File is not revit format.");
          }
        }
        else if (oleEx.Name.Equals("BasicFileInfo"))
        {
          if (oleEx.Message.Contains("STG_E_FILENOTFOUND"))
          {
            //File is obsolete, without BasicFileInfo
            //For example old 8.0, even 8.1 projects
            throw new System.InvalidOperationException("File is saved in very old version of Revit without basic file data.");
          }
        }
        return null;
      }
      catch (Exception)
      {
        return null;
      }
      finally
      {
        // Closes without saving on every path, including early returns and exceptions.
        rootStorage.Close(false);
      }

      return fileInfo;
    }

    /// <summary>
    /// Read filedata from memory
    /// </summary>
    /// <param name="memStream"></param>
    /// <returns></returns>
    private static RevitFileInfo ReadFromStreamFile(MemoryStream memStream)
    {
      RevitFileInfo fileInfo = new RevitFileInfo();

      using (BinaryReader reader = new BinaryReader(memStream, Encoding.Unicode))
      {
        try
        {
          // The first Int32 is the stream version; it decides which optional fields follow.
          Int32 version = reader.ReadInt32();

          //corrupt files shouldn't be opened
          if (version < 0 || version >= (int)BasicFileInfoStreamVersion.BFISV_Max)
          {
            return null;
          }

          // Field order must match the stream exactly, because each read moves the reader
          // position.
          BasicFileInfoStreamVersion ver = (BasicFileInfoStreamVersion)version;

          //regardless of the read result this should always succeed if either of the streams exist
          fileInfo.IsWorkshared = reader.ReadBoolean();


          //corrupt files shouldn't be opened
          //m_wsModelStatus should have one of the following 4 values
          byte workshareState = reader.ReadByte();
          if (workshareState >= (int)WorksharingState.WS_MAX)
          {
            return null;
          }
          fileInfo.WorksharingState = (WorksharingState)workshareState;

          fileInfo.Username = ReadString(reader);

          fileInfo.CentralPath = ReadString(reader);

          if (!string.IsNullOrWhiteSpace(fileInfo.CentralPath))
          {
            fileInfo.CentralPath = fileInfo.CentralPath.Replace(OLD_BIM_360_CLOUDPATH_PREFIX, CLOUDMODELSPATH_PREFIX);
            fileInfo.CentralPath = fileInfo.CentralPath.Replace(BIM_360_CLOUDPATH_PREFIX, CLOUDMODELSPATH_PREFIX);
          }

          // Before BFISV_Format, a single text such as "2008 (1122)" holds the release and is
          // reduced to its year. From that version on, the format and a version text are stored
          // separately.
          if (ver < BasicFileInfoStreamVersion.BFISV_Format)
          {
            string productReleaseName;
            productReleaseName = FindReleaseName(ReadString(reader));
            fileInfo.Format = extractYearFromProductReleaseName(productReleaseName);
          }
          else
          {
            fileInfo.Format = ReadString(reader);
            string revitProductVersionAsText = ReadString(reader);
          }

          // Before this version the last saved path is absent and stays null.
          if (ver >= BasicFileInfoStreamVersion.BFISV_LastSavePath)
            fileInfo.LastSavedPath = ReadString(reader);

          if (!string.IsNullOrWhiteSpace(fileInfo.LastSavedPath))
          {
            fileInfo.LastSavedPath = fileInfo.LastSavedPath.Replace(OLD_BIM_360_CLOUDPATH_PREFIX, CLOUDMODELSPATH_PREFIX);
            fileInfo.LastSavedPath = fileInfo.LastSavedPath.Replace(BIM_360_CLOUDPATH_PREFIX, CLOUDMODELSPATH_PREFIX);
          }

          // Fields that are not kept are still read so that later fields start at the right
          // offset.
          if (ver >= BasicFileInfoStreamVersion.BFISV_OpenWorksetDefault)
          {
            Int32 mDetailedBuildVersion = reader.ReadInt32();
          }

          if (ver >= BasicFileInfoStreamVersion.BFISV_IsLT)
          {
            bool mOpenWorksetDefault = reader.ReadBoolean();
          }

          if (ver >= BasicFileInfoStreamVersion.BFISV_CentralModelIdentity)
          {
            string mCentralModelIdentityGuid = ReadString(reader);
            // Throws on a text that is not a GUID, and the catch below turns that into a null
            // result.
            Guid mCentralModelIdentity = new Guid(mCentralModelIdentityGuid);
          }

          if (ver >= BasicFileInfoStreamVersion.BFISV_LocaleWhenSaved)
          {
            string language = ReadString(reader);

            fileInfo.LanguageWhenSaved = ConvertLanguageToType(language);
          }

          if (ver >= BasicFileInfoStreamVersion.BFISV_IsSingleUserCloudModel)
            fileInfo.IsSingleUserCloudModel = reader.ReadBoolean();
        }
        catch (Exception)
        {
          return null;
        }
        finally
        {
          // Both streams are closed on every path, so the caller's memStream cannot be reused
          // afterwards.
          reader.Close();
          memStream.Close();
        }
      }

      return fileInfo;
    }

    /// <summary>
    /// Read framed string value from binary object stream. 
    /// </summary>
    /// <param name="reader">binary reader</param>
    /// <returns>a string value</returns>
    private static string ReadString(BinaryReader reader)
    {
      // The length counts UTF-16 characters, so each character takes two bytes; for example 4
      // gives 8 bytes. A zero or negative length gives an empty string.
      Int32 length = reader.ReadInt32();

      if (length > 0)
      {
        byte[] data = reader.ReadBytes(2 * length);
        char[] chars = Encoding.Unicode.GetChars(data);
        return new string(chars);
      }
      else
      {
        return String.Empty;
      }
    }

    /// <summary>
    /// Parse customer release name
    /// </summary>
    /// <param name="savedInVersion"></param>
    /// <returns>product release name without detail build info</returns>
    private static string FindReleaseName(String savedInVersion)
    {
      string searchString = "(";

      //i.e "2008 (1122)"
      //sometimes "2008 Build 20061122_0915"
      if (savedInVersion.Contains(searchString))
      {
        // "2008 (1122)" has "(" at index 5, so the length is 4 and the result is "2008". A "(" at
        // index 0 would make the length -1 and throw.
        int firstBracket = savedInVersion.IndexOf(searchString) - 1; //minus one sneaks in the final trailing space "2008 (1122)" -> "2008"
        return savedInVersion.Substring(0, firstBracket);
      }

      return savedInVersion;
    }

    /// <summary>
    /// Parse customer release name
    /// </summary>
    /// <param name="productReleaseName">combined string with product release string and detail build info</param>
    /// <returns>year string in release name</returns>
    private static string extractYearFromProductReleaseName(string productReleaseName)
    {
      string searchString = "20"; // assume we don't release revit in the year 2099

      //i.e "2008 (1122)"
      //sometimes "2008 Build 20061122_0915" -> this makes year search easy to make a mistake
      if (productReleaseName.Contains(searchString))
      {
        // Takes the first "20" and the next four characters; for example "Build 2008" gives
        // "2008". Fewer than four characters after it throws.
        int firstBracket = productReleaseName.IndexOf(searchString);
        return productReleaseName.Substring(firstBracket, 4); //2009 ignored due to assuming it's only a couple less years
      }

      // The fallback when no "20" is found.
      return "2009"; //2009 was the first public beta for revit
    }

    /// <summary>
    /// Convert language string to typename
    /// </summary>
    private static Language ConvertLanguageToType(string language)
    {
      // Three-letter locale codes are compared without regard to case.
      if (String.Compare(language,"CHS",true) == 0) // chinese simplified
        return Language.Chinese_Simplified;
      
      if (String.Compare(language, "CHT", true) == 0) // chinese traditional
        return Language.Chinese_Traditional;

      if (String.Compare(language, "CSY", true) == 0) // czech
        return Language.Czech;

      if (String.Compare(language, "DEU", true) == 0) // german
        return Language.German;

      if (String.Compare(language, "ENU", true) == 0) // english
        return Language.English_USA;

      if (String.Compare(language, "ESP", true) == 0) // spanish
        return Language.Spanish;

      if (String.Compare(language, "FRA", true) == 0) // french
        return Language.French;

      if (String.Compare(language, "HUN", true) == 0) // hungarian
        return Language.Hungarian;

      if (String.Compare(language, "ITA", true) == 0) // italian
        return Language.Italian;

      if (String.Compare(language, "JPN", true) == 0) // japanese
        return Language.Japanese;

      if (String.Compare(language, "KOR", true) == 0) // korean
        return Language.Korean;

      if (String.Compare(language, "PLK", true) == 0) // polish
        return Language.Polish;

      if (String.Compare(language, "PTB", true) == 0) // portuguese-brazilian
        return Language.Brazilian_Portuguese;

      if (String.Compare(language, "RUS", true) == 0) // russian
        return Language.Russian;

      if (String.Compare(language, "NLD", true) == 0) // dutch
        return Language.Dutch;

      return Language.Unknown;
    }


    #endregion
  }

}
