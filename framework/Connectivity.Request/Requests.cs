using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Connectivity.Common;
using Connectivity.Services.Document;
using WS = Autodesk.Connectivity.WebServices;

namespace Connectivity.Request.Document.Currency
{

    /// <summary>Whether a version's property values follow the property policies.</summary>
    /// <remarks>The clients spell some states in several ways; each spelling is the same value.</remarks>
    public enum ComplianceEnum
    {
        None = 0,
        Compliant = None,
        NonCompliantFormat = 1,
        NonCompliant = NonCompliantFormat,
        NonCompliantWriteBack = 2,
        NonCompliantWriteBackAndFormat = 3,
        Pending = 4,
        CompliancePending = Pending,
        Error = 5,
        ComplianceError = Error,
        NotCalculated = 6,
        CompliancyNotCalculated = NotCalculated,
        ComplianceNotCalculated = NotCalculated,
        ComplianceSkipped = 7,
        ComplianceWarning = 8,
        ComplianceInfo = 9
    }

    public static class PropertyValues
    {
        /// <summary>The texts of the compliance states.</summary>
        public static class ComplianceStrings
        {
            public const string Compliant = "Compliant";
            public const string NonCompliantFormat = "The value has the wrong format";
            public const string NonCompliantWriteBack = "The value is not written back to the file";
            public const string NonCompliantWriteBackAndFormat = "The value has the wrong format and is not written back to the file";
            public const string CompliancePending = "Compliance is being checked";
            public const string ComplianceError = "Compliance could not be checked";
            public const string NotCalculated = "Compliance is not calculated";
        }
    }
}

namespace Connectivity.Request.Foundation.Currency
{
    /// <summary>Where a version is in its lifecycle, as far as using it goes.</summary>
    public interface ILifecycleInfo
    {
        bool IsConsumable { get; }
    }

    /// <summary>A property definition, as the requests sort and search by it.</summary>
    public class PropertyDefinition
    {
        /// <summary>The type of a property's values; the clients spell some types in several ways.</summary>
        public enum EDataType
        {
            Text,
            Numeric,
            DataType_DateTime,
            DateTime = DataType_DateTime,
            Date = DataType_DateTime,
            Timestamp = DataType_DateTime,
            Bool,
            Boolean = Bool,
            YesNo = Bool,
            Image
        }

        public PropertyDefinition(long id, object entityClass, string name, string displayName, EDataType dataType)
        {
            Id = id;
            EntityClass = entityClass;
            Name = name;
            DisplayName = displayName;
            DataType = dataType;
            Active = true;
            Constraints = new PropertyConstraints();
        }

        /// <summary>A definition the client makes for a column of its own, with text values.</summary>
        public PropertyDefinition(long id, object entityClass, string name, string displayName)
            : this(id, entityClass, name, displayName, EDataType.Text)
        {
        }

        public long Id { get; private set; }
        public object EntityClass { get; private set; }

        /// <summary>The system name.</summary>
        public string Name { get; private set; }

        public string SystemName
        {
            get { return Name; }
        }

        public string DisplayName { get; private set; }
        public EDataType DataType { get; private set; }
        public bool Active { get; internal set; }

        /// <summary>Whether the server defines the property; the others are user-defined.</summary>
        public bool IsSystem { get; internal set; }

        public PropertyConstraints Constraints { get; private set; }
    }

    /// <summary>A property to sort search results by, and the direction.</summary>
    public class PropertySortDefinition
    {
        public PropertySortDefinition(PropertyDefinition property, bool ascending)
        {
            Property = property;
            Ascending = ascending;
        }

        public PropertyDefinition Property { get; private set; }
        public bool Ascending { get; private set; }
    }
}

namespace Connectivity.Request.Vault.Request.Information
{
    /// <summary>Whether a server's host name can be resolved.</summary>
    public class DoesHostExist : RuntimeRequest
    {
        private readonly string m_server;

        public DoesHostExist(string server)
        {
            m_server = server;
        }

        public bool Result { get; private set; }

        protected internal override void Run()
        {
            string host = m_server ?? string.Empty;
            if (host.Contains("://"))
                host = new Uri(host).Host;
            else if (host.Contains(":") && !host.Contains("["))
                host = host.Substring(0, host.IndexOf(':'));
            try
            {
                Result = host.Length > 0 && Dns.GetHostAddresses(host).Length > 0;
            }
            catch (Exception)
            {
                Result = false;
            }
        }
    }
}

namespace Connectivity.Request.Vault.Request.Authentication
{
    /// <summary>Chooses the certificate store that client certificates for the web services come from.</summary>
    public class SetCertificatesStoreLocation : RuntimeRequest
    {
        private readonly StoreLocation m_location;

        public SetCertificatesStoreLocation(StoreLocation location)
        {
            m_location = location;
        }

        /// <summary>The store chosen last.</summary>
        public static StoreLocation CurrentLocation { get; private set; }

        protected internal override void Run()
        {
            CurrentLocation = m_location;
        }
    }
}

namespace Connectivity.Request.Document.Request.File
{
    using File = Connectivity.Services.Document.File;

    /// <summary>The latest version of a file.</summary>
    public class GetLatestVersion : RuntimeRequest
    {
        private readonly Connection m_connection;
        private readonly File m_file;
        private readonly bool m_skipCheckedOutVersions;

        public GetLatestVersion(Connection connection, File file, bool skipCheckedOutVersions)
        {
            m_connection = connection;
            m_file = file;
            m_skipCheckedOutVersions = skipCheckedOutVersions;
        }

        public FileVersion Result { get; private set; }

        /// <summary>
        /// Every version the server keeps is checked in, so the latest one is the result whether
        /// checked-out versions are skipped or not.
        /// </summary>
        protected internal override void Run()
        {
            WS.File latest = m_connection.WebServiceManager.DocumentService.GetLatestFileByMasterId(m_file.MasterId);
            Result = m_file.VersionOf(latest);
        }
    }

    /// <summary>The dependencies of versions: what they use or what uses them.</summary>
    public class GetDependencyAssociations : RuntimeRequest
    {
        private readonly Connection m_connection;
        private readonly FileVersion[] m_versions;
        private readonly FileVersion.DependencyRelationEnum m_relation;
        private readonly bool m_includeHidden;
        private readonly bool m_includeAttachments;

        public GetDependencyAssociations(Connection connection, FileVersion[] versions, FileVersion.DependencyRelationEnum relation,
            bool includeHidden, bool includeLibraryFiles, File.Attributes attributes, bool includeAttachments)
        {
            m_connection = connection;
            m_versions = versions;
            m_relation = relation;
            m_includeHidden = includeHidden;
            m_includeAttachments = includeAttachments;
        }

        /// <summary>One list of dependencies for each version, in the order given.</summary>
        public List<List<FileVersion.Dependency>> Result { get; private set; }

        protected internal override void Run()
        {
            bool parents = m_relation == FileVersion.DependencyRelationEnum.Primary;
            bool recurse = m_relation != FileVersion.DependencyRelationEnum.FirstLevel;
            var files = new Dictionary<long, File>();
            Result = new List<List<FileVersion.Dependency>>();
            foreach (FileVersion version in m_versions)
            {
                var list = new List<FileVersion.Dependency>();
                foreach (WS.FileAssoc link in m_connection.WebServiceManager.DocumentService.GetFileAssociationsByIds(new[] { version.VersionId }, parents, recurse))
                {
                    bool attachment = link.Typ == "Attachment";
                    if ((!m_includeHidden && (link.ParFile.Hidden || link.CldFile.Hidden)) || (attachment && !m_includeAttachments))
                        continue;
                    // Along the trees of uses and of where-used, Parent is the version used and
                    // Child the one that uses it; a first level lists the version's own links.
                    list.Add(recurse
                        ? new FileVersion.Dependency(VersionOf(files, link.CldFile), VersionOf(files, link.ParFile))
                        : new FileVersion.Dependency(VersionOf(files, link.ParFile), VersionOf(files, link.CldFile)) { IsManulAdd = attachment });
                }
                Result.Add(list);
            }
        }

        private FileVersion VersionOf(Dictionary<long, File> files, WS.File version)
        {
            File file;
            if (!files.TryGetValue(version.MasterId, out file))
                files[version.MasterId] = file = File.FromWebService(m_connection, version);
            return file.VersionOf(version);
        }
    }
}
