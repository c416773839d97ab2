using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Connectivity.Request.Foundation.Currency;
using WS = Autodesk.Connectivity.WebServices;

namespace Connectivity.Services.Document
{
    /// <summary>A folder of the vault.</summary>
    public class Folder
    {
        internal Folder(WS.Folder folder)
        {
            Id = folder.Id;
            Name = folder.Name;
            FullName = folder.FullName;
            ParentId = folder.ParId;
            Cloaked = folder.Cloaked;
        }

        public long Id { get; private set; }
        public string Name { get; private set; }

        /// <summary>The folder's path from the vault's root, such as "$/Designs".</summary>
        public string FullName { get; private set; }

        /// <summary>The parent folder's id; -1 for the vault's root.</summary>
        public long ParentId { get; private set; }
        public bool Cloaked { get; private set; }

        public bool IsVaultRoot
        {
            get { return ParentId == -1; }
        }

        public static Folder FromWebService(WS.Folder folder)
        {
            return folder == null ? null : new Folder(folder);
        }
    }

    /// <summary>A file of the vault, seen through its latest version.</summary>
    public class File
    {
        public enum Attributes
        {
            None = 0,
            CheckInSource = 1
        }

        /// <summary>A search for files by one property's value, or by any property's (and the contents).</summary>
        public class SearchCondition
        {
            public enum PropertySearchType
            {
                SingleProperty,
                AllProperties,
                AllPropertiesAndContent
            }

            public long PropertyDefinitionID { get; set; }
            public PropertySearchType PropSearchType { get; set; }
            public Connectivity.Request.Foundation.Currency.PropertyDefinition.EDataType ValueType { get; set; }
            public long SearchOperator { get; set; }
            public string SearchText { get; set; }
        }

        private File(WS.File latest, long folderId)
        {
            MasterId = latest.MasterId;
            Name = latest.Name;
            CheckedOut = latest.CheckedOut;
            CheckedOutUserId = latest.CkOutUserId;
            Locked = latest.Locked;
            Cloaked = latest.Cloaked;
            FolderId = folderId;
            FileVersion = new FileVersion(this, latest);
        }

        public long MasterId { get; private set; }

        /// <summary>The file's id: its master's.</summary>
        public long Id
        {
            get { return MasterId; }
        }

        public string Name { get; private set; }
        public bool Cloaked { get; private set; }
        public bool CheckedOut { get; private set; }
        public long CheckedOutUserId { get; private set; }
        public bool Locked { get; private set; }
        public long FolderId { get; private set; }

        /// <summary>The latest version.</summary>
        public FileVersion FileVersion { get; private set; }

        public LifecycleInfo LifecycleInfo
        {
            get { return FileVersion.LifecycleInfo; }
        }

        /// <summary>The folders holding the file.</summary>
        public List<Folder> ParentFolders(Connection connection)
        {
            return new List<Folder> { Folder.FromWebService(connection.WebServiceManager.DocumentService.GetFolderById(FolderId)) };
        }

        /// <summary>A file from a version the server returned, with the file's latest version read when it is another.</summary>
        public static File FromWebService(Connection connection, WS.File version)
        {
            if (version == null)
                return null;
            WS.File latest = version.VerNum == version.MaxCkInVerNum ? version : connection.WebServiceManager.DocumentService.GetLatestFileByMasterId(version.MasterId);
            return new File(latest, version.FolderId);
        }

        /// <summary>A file seen through the version given, whether or not it is the latest.</summary>
        public static File OfVersion(WS.File version)
        {
            return new File(version, version.FolderId);
        }

        /// <summary>The version of this file the server returned.</summary>
        public FileVersion VersionOf(WS.File version)
        {
            return version.Id == FileVersion.VersionId ? FileVersion : new FileVersion(this, version);
        }
    }

    /// <summary>One version of a file.</summary>
    public class FileVersion : IComparable<FileVersion>, IEntity
    {
        public enum DependencyRelationEnum
        {
            /// <summary>The files the version uses directly.</summary>
            FirstLevel,
            /// <summary>Everything that uses the version, all the way up (where it is used).</summary>
            Primary,
            /// <summary>Everything the version uses, all the way down.</summary>
            Secondary
        }

        /// <summary>A link between two versions: see GetDependencyAssociations for which side is which.</summary>
        public class Dependency
        {
            public Dependency(FileVersion parent, FileVersion child)
            {
                Parent = parent;
                Child = child;
            }

            public FileVersion Parent { get; private set; }
            public FileVersion Child { get; private set; }

            /// <summary>Whether the user added the dependency by hand rather than the design application.</summary>
            public bool IsManulAdd { get; set; }
        }

        public class Category
        {
            public string CategoryName { get; internal set; }
        }

        public class Revision
        {
            public string RevisionLabel { get; internal set; }
            public float Order { get; internal set; }

            /// <summary>Whether this is the latest version of its revision.</summary>
            public bool IsTipVersionOfCurrentRevision { get; internal set; }
        }

        internal FileVersion(File file, WS.File version)
        {
            File = file;
            VersionId = version.Id;
            MasterId = version.MasterId;
            Name = version.Name;
            VersionNumber = version.VerNum;
            Comment = version.Comm;
            CreateUserName = version.CreateUserName;
            FileSize = version.FileSize;
            CheckInDate = version.CkInDate;
            OnSite = true;
            CategoryInfo = new Category { CategoryName = version.Cat != null ? version.Cat.CatName : string.Empty };
            LifecycleInfo = new LifecycleInfo(version.FileLfCyc);
            RevisionInfo = new Revision
            {
                RevisionLabel = version.FileRev != null ? version.FileRev.Label : string.Empty,
                Order = version.FileRev != null ? version.FileRev.Order : 0,
                IsTipVersionOfCurrentRevision = version.VerNum == version.MaxCkInVerNum
            };
        }

        public File File { get; private set; }
        public long VersionId { get; private set; }

        public long Id
        {
            get { return VersionId; }
        }

        public long MasterId { get; private set; }

        public long EntityMasterId
        {
            get { return MasterId; }
        }

        public string Name { get; private set; }
        public int VersionNumber { get; private set; }
        public string Comment { get; private set; }
        public string CreateUserName { get; private set; }
        public long FileSize { get; private set; }
        public DateTime CheckInDate { get; private set; }

        /// <summary>Whether the contents are in this site's file store.</summary>
        public bool OnSite { get; private set; }
        public Category CategoryInfo { get; private set; }
        public LifecycleInfo LifecycleInfo { get; private set; }
        public Revision RevisionInfo { get; private set; }

        /// <summary>Versions sort by version number.</summary>
        public int CompareTo(FileVersion other)
        {
            return VersionNumber.CompareTo(other.VersionNumber);
        }

        public override bool Equals(object obj)
        {
            var other = obj as FileVersion;
            return other != null && other.VersionId == VersionId;
        }

        public override int GetHashCode()
        {
            return VersionId.GetHashCode();
        }
    }

    /// <summary>Where a version is in its lifecycle.</summary>
    public class LifecycleInfo : ILifecycleInfo
    {
        internal LifecycleInfo(WS.FileLfCyc lifecycle)
        {
            StateName = lifecycle != null ? lifecycle.LfCycStateName : string.Empty;
            IsConsumable = lifecycle != null && lifecycle.Consume;
        }

        public string StateName { get; private set; }

        /// <summary>Whether other files may use the version: it is released.</summary>
        public bool IsConsumable { get; private set; }
    }

    public class KnowledgeVaultServices
    {
        private static readonly KnowledgeVaultServices s_instance = new KnowledgeVaultServices();

        public static KnowledgeVaultServices Instance
        {
            get { return s_instance; }
        }

        /// <summary>The local folder that mirrors the vault's root for the connection's user.</summary>
        public string GetRequiredWorkingFolderLocation(Connection connection)
        {
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "VaultWorkingFolder", connection.Vault);
        }
    }
}
