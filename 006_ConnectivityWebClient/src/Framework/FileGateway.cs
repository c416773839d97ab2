using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Connectivity.Request.Document.Request.File;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Services.Document;
using EDataType = Connectivity.Request.Foundation.Currency.PropertyDefinition.EDataType;
using WS = Autodesk.Connectivity.WebServices;

namespace Connectivity.WebClient.Framework
{
    /// <summary>A property a grid can show, and how.</summary>
    [Serializable]
    public class WebPropertyDefinition
    {
        private readonly List<WebEnumeratedValue> m_valueList = new List<WebEnumeratedValue>();

        public WebPropertyDefinition()
        {
            FormatString = string.Empty;
        }

        public long Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Key { get; set; }
        public EDataType DataType { get; set; }

        /// <summary>The property whose value this one shows differently; 0 for none.</summary>
        public long DependencyId { get; set; }
        public string FormatString { get; set; }

        /// <summary>Whether the client works the value out from the object instead of asking the server.</summary>
        public bool Internal { get; set; }
        public bool Searchable { get; set; }

        /// <summary>The values the property may take, when it has a list.</summary>
        public List<WebEnumeratedValue> ValueList
        {
            get { return m_valueList; }
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    [Serializable]
    public class WebEnumeratedValue
    {
        public string Display { get; set; }
        public object Value { get; set; }
    }

    /// <summary>The value of a property of an object (a file or item version).</summary>
    public class WebPropertyItem
    {
        public WebPropertyItem(long objectId, long propertyDefinitionId, object value)
        {
            ObjectId = objectId;
            PropertyDefinitionId = propertyDefinitionId;
            Value = value;
        }

        public long ObjectId { get; private set; }
        public long PropertyDefinitionId { get; private set; }
        public object Value { get; set; }

        /// <summary>The values by object: each object given, with its values (none when the values have none of it).</summary>
        public static Dictionary<long, List<WebPropertyItem>> ByObject(List<long> objectIds, List<WebPropertyItem> items)
        {
            var values = objectIds.Distinct().ToDictionary(id => id, id => new List<WebPropertyItem>());
            foreach (WebPropertyItem item in items)
                values[item.ObjectId].Add(item);
            return values;
        }
    }

    /// <summary>Property definitions by id.</summary>
    public class PropertyDefinitionList : Dictionary<long, WebPropertyDefinition>
    {
        /// <summary>The definitions by display name.</summary>
        public List<WebPropertyDefinition> SortProperties()
        {
            return Values.OrderBy(p => p.DisplayName, StringComparer.CurrentCultureIgnoreCase).ToList();
        }
    }

    /// <summary>The web client's way to the vault's files and folders.</summary>
    public class FileGateway
    {
        private const string FileClass = "FILE";

        /// <summary>The properties whose values the client works out from the file version itself.</summary>
        private static readonly string[] s_internal =
            { "ClientFileName", "VersionNumber", "CreateUserName", "Comment", "FileReplicated", "File!VaultStatus", "Revision", "State", "CategoryName(Ver)" };

        public static long CategoryGlyph, CategoryGlyphVer, CategoryName, CategoryNameVer, CheckInDate, CheckOutUserName, Comment,
            ControlledByChangeOrder, CreatedByUserName, DocThumbnailPropId, FileHidden, FileName, FileReplicated, FileStatus, ItemLinked,
            LatestReleasedRevision, LatestVersion, LifeCycleState, LifeCycleStateVer, NumAttachments, PropertyComplianceId,
            PropertyComplianceVerId, RevisionConsumable, RevisionNumberVersion, VaultStatus, Version, VisualizationCompliance;

        private readonly Connection m_connection;
        private PropertyDefinitionList m_definitions;

        /// <summary>Reads the server's file property definitions, which give the property ids.</summary>
        public FileGateway(Connection connection)
        {
            m_connection = connection;
            if (connection != null)
                LoadDefinitions();
        }

        private WS.DocumentService Documents
        {
            get { return m_connection.WebServiceManager.DocumentService; }
        }

        private void LoadDefinitions()
        {
            var ids = new Dictionary<string, long>();
            m_definitions = Definitions(m_connection, FileClass, ids);
            foreach (WebPropertyDefinition definition in m_definitions.Values)
                definition.Internal = s_internal.Contains(definition.Name);
            Func<string, long> id = name => ids.ContainsKey(name) ? ids[name] : 0;
            FileName = id("ClientFileName"); Version = id("VersionNumber"); RevisionNumberVersion = id("Revision");
            LifeCycleState = id("State"); LifeCycleStateVer = id("State(Ver)"); CreatedByUserName = id("CreateUserName");
            CheckInDate = id("CheckInDate"); CheckOutUserName = id("CheckoutUserName"); Comment = id("Comment");
            CategoryName = id("CategoryName"); CategoryNameVer = id("CategoryName(Ver)"); CategoryGlyph = id("CategoryGlyph");
            CategoryGlyphVer = id("CategoryGlyph(Ver)"); DocThumbnailPropId = id("Thumbnail"); FileHidden = id("Hidden");
            FileReplicated = id("FileReplicated"); FileStatus = id("Status"); ItemLinked = id("ItemLinked");
            LatestReleasedRevision = id("LatestReleasedRevision"); LatestVersion = id("LatestVersion");
            NumAttachments = id("NumManualAttachments"); PropertyComplianceId = id("PropertyCompliance");
            PropertyComplianceVerId = id("PropertyCompliance(Ver)"); RevisionConsumable = id("RevisionConsumable");
            VaultStatus = id("File!VaultStatus"); ControlledByChangeOrder = id("ControlledByChangeOrder");
            VisualizationCompliance = id("VisualizationCompliance");
        }

        /// <summary>The server's property definitions of an entity class; their ids by system name go to ids.</summary>
        internal static PropertyDefinitionList Definitions(Connection connection, string entityClass, Dictionary<string, long> ids)
        {
            var definitions = new PropertyDefinitionList();
            foreach (WS.PropDef def in connection.WebServiceManager.PropertyService.GetPropertyDefinitionsByEntityClassId(entityClass))
            {
                ids[def.SysName] = def.Id;
                definitions[def.Id] = new WebPropertyDefinition
                {
                    Id = def.Id, Name = def.SysName, Key = def.SysName, DisplayName = def.DispName, DataType = DataTypeOf(def.Typ),
                    FormatString = def.Typ == WS.DataType.DateTime ? "g" : string.Empty, Searchable = def.Typ != WS.DataType.Image
                };
            }
            return definitions;
        }

        private static EDataType DataTypeOf(WS.DataType type)
        {
            switch (type)
            {
                case WS.DataType.Numeric: return EDataType.Numeric;
                case WS.DataType.DateTime: return EDataType.DataType_DateTime;
                case WS.DataType.Bool: return EDataType.Bool;
                case WS.DataType.Image: return EDataType.Image;
                default: return EDataType.Text;
            }
        }

        public PropertyDefinitionList GetAllFilePropertyDefinitions()
        {
            return m_definitions;
        }

        /// <summary>
        /// The properties of a file version: the file's, with the historical ones ("State(Ver)")
        /// in place of their twins that show the latest version ("State").
        /// </summary>
        public PropertyDefinitionList GetAllFileVersionPropertyDefinitions()
        {
            var definitions = new PropertyDefinitionList();
            foreach (WebPropertyDefinition definition in m_definitions.Values)
                if (!m_definitions.Values.Any(d => d.Name == definition.Name + "(Ver)"))
                    definitions[definition.Id] = definition;
            return definitions;
        }

        public Folder GetRootFolder()
        {
            return Folder.FromWebService(Documents.GetFolderRoot());
        }

        public Folder GetFolder(long folderId)
        {
            return Folder.FromWebService(Documents.GetFolderById(folderId));
        }

        /// <summary>The folders directly in the folder given.</summary>
        public List<Folder> GetFolders(Folder parent)
        {
            return Documents.GetFoldersByParentId(parent.Id, false).Select(Folder.FromWebService).ToList();
        }

        /// <summary>The folders at the paths given, skipping paths that are not there.</summary>
        public List<Folder> GetFoldersByPaths(string[] paths)
        {
            return Documents.GetFoldersByPaths(paths).Where(f => f != null).Select(Folder.FromWebService).ToList();
        }

        /// <summary>The files in a folder, each with its latest version.</summary>
        internal List<File> GetFilesByFolderId(long folderId)
        {
            return Documents.GetLatestFilesByFolderId(folderId, false).Select(f => File.FromWebService(m_connection, f)).ToList();
        }

        /// <summary>Adds a local file to a folder as a new file of the vault.</summary>
        public void AddFile(long folderId, string localPath, string comment)
        {
            Documents.AddUploadedFile(folderId, System.IO.Path.GetFileName(localPath), comment, new WS.ByteArray { Bytes = Upload(localPath) });
        }

        /// <summary>Sends a local file to the file store in parts; the ticket of the upload.</summary>
        private byte[] Upload(string localPath)
        {
            byte[] ticket = null;
            using (System.IO.FileStream content = System.IO.File.OpenRead(localPath))
            {
                var buffer = new byte[m_connection.PartSizeInBytes];
                do
                {
                    int read = content.Read(buffer, 0, buffer.Length);
                    var part = new byte[read];
                    Array.Copy(buffer, part, read);
                    ticket = m_connection.WebServiceManager.FilestoreService.UploadFilePart(ticket, part);
                }
                while (content.Position < content.Length);
            }
            return ticket;
        }

        /// <summary>Checks the file version out to the connection's user, for the client's machine and local path.</summary>
        public void CheckOut(long folderId, long versionId, string host, string localPath, string comment)
        {
            Documents.CheckoutFile(folderId, versionId, host, localPath, comment);
        }

        /// <summary>
        /// Checks a local file in as the new version of a file checked out to the connection's
        /// user, using the dependencies given; kept checked out when keepCheckedOut is set.
        /// </summary>
        public void CheckinFileWithDependencies(File file, string comment, bool keepCheckedOut, string localPath, FileVersion.Dependency[] dependencies,
            object progress, bool hidden, bool isLibrary, bool copyLocal)
        {
            long[] children = dependencies.Where(d => !d.IsManulAdd).Select(d => d.Child.VersionId).ToArray();
            Documents.CheckinUploadedFile(file.MasterId, comment, keepCheckedOut, children, new WS.ByteArray { Bytes = Upload(localPath) });
        }

        /// <summary>Gives back a file checked out to the connection's user, unchanged.</summary>
        public void UndoCheckOut(long masterId)
        {
            Documents.UndoCheckoutFile(masterId);
        }

        /// <summary>The attachments and first-level dependencies of a version; attachments are the ones added by hand.</summary>
        public ArrayList GetFileAttachmentsByIterationId(long versionId)
        {
            return new ArrayList(GetDependencies(versionId, FileVersion.DependencyRelationEnum.FirstLevel, true)[0]);
        }

        /// <summary>The latest version of the file of a version.</summary>
        public FileVersion GetLatestFileVersionByIterationId(long versionId)
        {
            return File.FromWebService(m_connection, Documents.GetFileById(versionId)).FileVersion;
        }

        /// <summary>Every version of the file of a version, the first one first.</summary>
        public List<FileVersion> GetFileVersionsByIterationId(long versionId)
        {
            return GetFileVersions(GetFileByVersionId(versionId));
        }

        /// <summary>The file seen through the version given, so its FileVersion and LifecycleInfo are that version's.</summary>
        public File GetFileByVersionId(long versionId)
        {
            return File.OfVersion(Documents.GetFileById(versionId));
        }

        /// <summary>Every version of the file, the first one first.</summary>
        public List<FileVersion> GetFileVersions(File file)
        {
            return Documents.GetFilesByMasterId(file.MasterId).Select(file.VersionOf).ToList();
        }

        /// <summary>The dependencies of a version, in one list.</summary>
        public List<List<FileVersion.Dependency>> GetFileDependencyAssociations(long versionId, FileVersion.DependencyRelationEnum relation)
        {
            return GetDependencies(versionId, relation, false);
        }

        /// <summary>The dependencies of a version, with its attachments when asked for.</summary>
        private List<List<FileVersion.Dependency>> GetDependencies(long versionId, FileVersion.DependencyRelationEnum relation, bool includeAttachments)
        {
            var request = new GetDependencyAssociations(m_connection, new[] { GetFileByVersionId(versionId).FileVersion }, relation, false, false, File.Attributes.None, includeAttachments);
            Connectivity.Common.RequestRuntimeManager.Instance.RequestExecutor.Execute(request);
            return request.Result;
        }

        /// <summary>
        /// The files under a folder, in its subfolders too, whose versions meet every condition:
        /// the latest version of each file (as File), or with latestOnly false every version (as
        /// FileVersion); in the order of the sorts given. Without a folder (0) or from the
        /// product's root folder id (1) the whole vault is searched.
        /// </summary>
        public ArrayList GetFileVersionsByPropertySearchConditions(long rootFolderId, File.SearchCondition[] conditions, bool latestOnly, List<PropertySortDefinition> sorts)
        {
            long folderId = rootFolderId > 1 ? rootFolderId : GetRootFolder().Id;
            WS.SrchCond[] search = conditions.Select(c => new WS.SrchCond
            {
                PropDefId = c.PropertyDefinitionID, SrchOper = c.SearchOperator, SrchTxt = c.SearchText, PropTyp = c.PropSearchType.ToString()
            }).ToArray();
            WS.SrchSort[] order = (sorts ?? new List<PropertySortDefinition>()).Select(s => new WS.SrchSort { PropDefId = s.Property.Id, SortAsc = s.Ascending }).ToArray();
            WS.File[] found = Documents.FindFilesBySearchConditions(folderId, search, order, latestOnly);
            return new ArrayList(latestOnly ? found.Select(f => (object)File.FromWebService(m_connection, f)).ToList()
                : found.Select(f => (object)File.FromWebService(m_connection, f).VersionOf(f)).ToList());
        }

        /// <summary>The file versions with the ids given.</summary>
        public List<FileVersion> GetFilesByVersionIds(long[] versionIds)
        {
            return versionIds.Select(id => Documents.GetFileById(id)).Select(v => File.FromWebService(m_connection, v).VersionOf(v)).ToList();
        }

        /// <summary>The server's values of the properties given of the file versions given.</summary>
        public List<WebPropertyItem> GetPropertyItems(List<long> versionIds, List<long> propertyDefinitionIds)
        {
            if (versionIds.Count == 0 || propertyDefinitionIds.Count == 0)
                return new List<WebPropertyItem>();
            return m_connection.WebServiceManager.PropertyService.GetProperties(FileClass, versionIds.ToArray(), propertyDefinitionIds.ToArray())
                .Select(p => new WebPropertyItem(p.EntityId, p.PropDefId, p.Val)).ToList();
        }

        /// <summary>The same values, by file version.</summary>
        public Dictionary<long, List<WebPropertyItem>> GetPropertyItemsDictionary(List<long> versionIds, List<long> propertyDefinitionIds)
        {
            return WebPropertyItem.ByObject(versionIds, GetPropertyItems(versionIds, propertyDefinitionIds));
        }
    }

    public static class FileUtil
    {
        /// <summary>The files in a folder, each with its latest version.</summary>
        public static List<File> GetFilesByParentFolderId(FileGateway gateway, long folderId)
        {
            return gateway.GetFilesByFolderId(folderId);
        }

        /// <summary>The condition that a file version is released: its revision may be used by others.</summary>
        public static File.SearchCondition CreateReleasedCondition()
        {
            return new File.SearchCondition
            {
                PropertyDefinitionID = FileGateway.RevisionConsumable, PropSearchType = File.SearchCondition.PropertySearchType.SingleProperty,
                ValueType = EDataType.Bool, SearchOperator = (long)SearchConditionType.IsTrue
            };
        }

        /// <summary>
        /// The latest versions of the files under a folder with the text in any property, or in
        /// their contents when the site's content search is on (isContentSearch then says so); with
        /// releasedOnly the latest released version of each file.
        /// </summary>
        public static ArrayList GetLatestFileVersionsByQuickSearch(FileGateway gateway, long rootFolderId, string searchText, List<PropertySortDefinition> sorts,
            bool releasedOnly, ref bool isContentSearch)
        {
            isContentSearch = new ConfigMgr().NodeValueIsTrue("ContentSearch");
            var conditions = new List<File.SearchCondition>
            {
                new File.SearchCondition
                {
                    PropSearchType = isContentSearch ? File.SearchCondition.PropertySearchType.AllPropertiesAndContent : File.SearchCondition.PropertySearchType.AllProperties,
                    SearchOperator = (long)SearchConditionType.Contains, SearchText = searchText
                }
            };
            if (!releasedOnly)
                return gateway.GetFileVersionsByPropertySearchConditions(rootFolderId, conditions.ToArray(), true, sorts);
            conditions.Add(CreateReleasedCondition());
            var released = gateway.GetFileVersionsByPropertySearchConditions(rootFolderId, conditions.ToArray(), false, sorts).Cast<FileVersion>().ToList();
            return new ArrayList(released.Where(v => !released.Any(o => o.MasterId == v.MasterId && o.VersionNumber > v.VersionNumber)).ToList());
        }

        /// <summary>The MIME type of a file, from its extension; a DWF's is the one the viewer shows inline.</summary>
        public static string GetContentType(string fileName)
        {
            if (GetFileExtension(fileName) == ".dwf")
                return "drawing/x-dwf";
            return System.Web.MimeMapping.GetMimeMapping(fileName);
        }

        /// <summary>The address of a file version's thumbnail, the image given when it has none.</summary>
        public static string GetThumbnailImage(long versionId, string defaultImage)
        {
            return "GetImage.ashx?fileid=" + versionId + "&DefaultImg=" + defaultImage;
        }

        /// <summary>The address of a file version's thumbnail; the server keeps none, so it is the blank image.</summary>
        public static string GetThumbnailImage(long versionId)
        {
            return GetThumbnailImage(versionId, "empty.gif");
        }

        /// <summary>A file name's extension, in lower case, with its dot.</summary>
        public static string GetFileExtension(string fileName)
        {
            return System.IO.Path.GetExtension(fileName).ToLowerInvariant();
        }

        /// <summary>The DWF attached to a version that is not a DWF itself; null when it has none.</summary>
        public static FileVersion GetAssociatedDWFFileVersion(FileGateway gateway, FileVersion version)
        {
            if (Connectivity.Common.Utilities.CheckForVisualizationFileExtension(version.Name))
                return null;
            return gateway.GetFileAttachmentsByIterationId(version.VersionId).Cast<FileVersion.Dependency>()
                .Where(d => d.IsManulAdd && Connectivity.Common.Utilities.CheckForVisualizationFileExtension(d.Child.Name))
                .Select(d => d.Child).FirstOrDefault();
        }

        /// <summary>
        /// The warning that the DWF of the version the file is seen through is older than that
        /// version, so it does not show it; null when it has no DWF or an up-to-date one.
        /// </summary>
        public static string GetDWFWarningMessage(Connection connection, File file)
        {
            FileVersion dwf = GetAssociatedDWFFileVersion(new FileGateway(connection), file.FileVersion);
            if (dwf == null || dwf.CheckInDate >= file.FileVersion.CheckInDate)
                return null;
            return "The DWF of " + file.Name + " was made from an earlier version and is out of date.";
        }
    }
}
