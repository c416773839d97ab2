using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using File = Connectivity.Services.Document.File;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Application.VaultBase;
using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Document;
using Connectivity.Services.Item;
using WS = Autodesk.Connectivity.WebServices;

namespace Connectivity.Explorer.Document
{
    /// <summary>A file of the vault, as the explorer shows it (through its latest version).</summary>
    public class FileExplorerObject : IExplorerObject
    {
        public FileExplorerObject(File file)
        {
            File = file;
        }

        public File File { get; private set; }

        public string Name
        {
            get { return File.Name; }
        }

        public object ContainedObject
        {
            get { return File; }
        }

        public void RefreshState()
        {
        }

        public ImageInfo GetImage()
        {
            return FrameworkImages.GetImageInfo(FrameworkImages.ImageIds16.genericFile_16x16);
        }

        public override bool Equals(object obj)
        {
            var other = obj as FileExplorerObject;
            return other != null && other.File.MasterId == File.MasterId;
        }

        public override int GetHashCode()
        {
            return File.MasterId.GetHashCode();
        }
    }

    /// <summary>One version of a file, as the explorer shows it.</summary>
    public class FileVersionExplorerObject : IExplorerObject
    {
        public FileVersionExplorerObject(FileVersion fileVersion)
        {
            FileVersion = fileVersion;
        }

        public FileVersion FileVersion { get; private set; }

        public string Name
        {
            get { return FileVersion.Name; }
        }

        public object ContainedObject
        {
            get { return FileVersion; }
        }

        public void RefreshState()
        {
        }

        public ImageInfo GetImage()
        {
            return FrameworkImages.GetImageInfo(FrameworkImages.ImageIds16.genericFile_16x16);
        }

        public override bool Equals(object obj)
        {
            var other = obj as FileVersionExplorerObject;
            return other != null && other.FileVersion.VersionId == FileVersion.VersionId;
        }

        public override int GetHashCode()
        {
            return FileVersion.VersionId.GetHashCode();
        }
    }

    /// <summary>
    /// Shows the selected file's contents in a window of its own: the version is downloaded to a
    /// folder of the user's and opened with the desktop's program for its kind of file. With
    /// itemPrimaryFile, a selected item revision shows its primary file.
    /// </summary>
    public class ViewInWindowCommand : ExplorerCommand
    {
        private readonly bool m_allowMultiple;
        private readonly bool m_itemPrimaryFile;

        public ViewInWindowCommand(bool allowMultiple, bool itemPrimaryFile)
        {
            m_allowMultiple = allowMultiple;
            m_itemPrimaryFile = itemPrimaryFile;
        }

        public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
        {
            commandState.Visible = true;
            IList<IExplorerObject> objects = context.CurrentSelectionSet != null ? context.CurrentSelectionSet.Objects : new List<IExplorerObject>();
            commandState.Enabled = objects.Count == 1 || (m_allowMultiple && objects.Count > 1);
            commandState.Enabled &= objects.All(o => o is FileExplorerObject || o is FileVersionExplorerObject || (m_itemPrimaryFile && o.ContainedObject is ItemRevision));
        }

        public override void OnExecute(ExplorerCommandContext context)
        {
            try
            {
                foreach (IExplorerObject obj in context.CurrentSelectionSet.Objects)
                {
                    long versionId = VersionOf(obj);
                    if (versionId == 0)
                    {
                        CommonMessageBox.Show(obj.Name + " has no primary file to view.", ExplorerApp.Instance.Title);
                        continue;
                    }
                    Open(DocServices.Instance.DownloadFileVersion(versionId));
                }
            }
            catch (Exception ex)
            {
                CommonMessageBox.Show(ex);
            }
        }

        private static long VersionOf(IExplorerObject obj)
        {
            if (obj is FileVersionExplorerObject)
                return ((FileVersionExplorerObject)obj).FileVersion.VersionId;
            if (obj is FileExplorerObject)
                return ((FileExplorerObject)obj).File.FileVersion.VersionId;
            FileAssociation primary = ((ItemRevision)obj.ContainedObject).GetFileAssociations(FileAssociation.AssociationType.Primary).FirstOrDefault();
            return primary != null ? primary.FileIterationID : 0;
        }

        private static void Open(string path)
        {
            try
            {
                CommonApp.OpenWithDesktop(path);
            }
            catch (Win32Exception)
            {
                CommonMessageBox.Show("No program on this machine opens '" + path + "'.", ExplorerApp.Instance.Title);
            }
        }
    }

    /// <summary>The document requests, as the explorer modules use them.</summary>
    public static class RequestWrapper
    {
        /// <summary>The DWF attached to the version (its visualization file); null if it has none.</summary>
        public static FileVersion GetAssociatedDWFFileVersionRequestWrapper(FileVersion fileVersion)
        {
            var connection = ConnectionManager.Instance.Connection;
            WS.FileAssoc dwf = connection.WebServiceManager.DocumentService.GetFileAssociationsByIds(new[] { fileVersion.VersionId }, false, false)
                .FirstOrDefault(a => a.Typ == "Attachment" && Utilities.CheckForVisualizationFileExtension(a.CldFile.Name));
            return dwf == null ? null : File.FromWebService(connection, dwf.CldFile).VersionOf(dwf.CldFile);
        }

        /// <summary>The content source that reads the properties of the file version: the one of its file type (its extension).</summary>
        public static ContentSourceProvider GetContentSourceProviderRequestWrapper(long fileIterationId)
        {
            WS.File version = ConnectionManager.Instance.Connection.WebServiceManager.DocumentService.GetFileById(fileIterationId);
            return new ContentSourceProvider(Path.GetExtension(version.Name).TrimStart('.').ToUpperInvariant());
        }
    }

    /// <summary>What reads the properties of a type of file into the vault.</summary>
    public class ContentSourceProvider
    {
        public ContentSourceProvider(string systemName)
        {
            SystemName = systemName;
        }

        public string SystemName { get; private set; }
    }

    public static class DeleteUtil
    {
        /// <summary>Whether the user has the permission given.</summary>
        public static bool IsUserAllowed(long userId, long permissionId)
        {
            return ConnectionManager.Instance.Connection.WebServiceManager.AdminService.GetPermissionsByUserId(userId).Any(p => p.Id == permissionId);
        }
    }
}

namespace Connectivity.Explorer.Foundation
{
    using Connectivity.Request.Foundation.Currency;
    using Connectivity.Request.Foundation.Requests;

    /// <summary>The foundation's requests, as the explorer modules use them.</summary>
    public static class FoundationRequestWrapper
    {
        /// <summary>
        /// The address of an object of a vault that other programs hand to the explorer:
        /// vault://server/vault?Name=object's name, followed by the parameters given.
        /// </summary>
        public static string GenerateUrl(string objectName, string vaultName, string server, string parameters)
        {
            return "vault://" + server + "/" + Uri.EscapeDataString(vaultName) + "?Name=" + objectName + parameters;
        }

        /// <summary>The item or file category of the id; null if there is none.</summary>
        public static EntityCategory GetCategoryFromId(long categoryId)
        {
            foreach (string entityClass in new[] { "ITEM", "FILE" })
            {
                var request = new GetAvailableCategories(entityClass);
                RequestRuntimeManager.Instance.RequestExecutor.Execute(request);
                EntityCategory category = request.Result.FirstOrDefault(c => c.ID == categoryId);
                if (category != null)
                    return category;
            }
            return null;
        }

        /// <summary>The ids of the properties whose values break their policies in the item's iteration.</summary>
        public static object GetPropertyComplianceFailures(ItemRevision itemRevision)
        {
            return ItemServices.Instance.GetPropConstraintFailuresByMasterIds(new List<long> { itemRevision.MasterID })
                .Where(f => f.ItemIterationId == itemRevision.IterationID).Select(f => f.PropertyDefinitionId).ToList();
        }

        /// <summary>The property definition of the entity class with the id; null if there is none.</summary>
        public static PropertyDefinition GetPropertyDefinitionFromId(string entityClassId, long propertyDefinitionId)
        {
            var request = new GetPropertyDefinitions(entityClassId);
            RequestRuntimeManager.Instance.RequestExecutor.Execute(request);
            PropertyDefinition definition;
            return request.Result.TryGetValue(propertyDefinitionId, out definition) ? definition : null;
        }
    }
}

namespace Connectivity.Services.Document
{
    /// <summary>A file and its path in the vault.</summary>
    public class FilePath
    {
        public FilePath(File file, string path)
        {
            File = file;
            Path = path;
        }

        public File File { get; private set; }
        public string Path { get; private set; }
    }

    /// <summary>A document operation refused for restrictions: RestrictionsDialog.RestrictionReasonPair entries.</summary>
    public class DocumentException : Exception
    {
        public DocumentException(string message, System.Collections.ArrayList restrictionList)
            : base(message)
        {
            RestrictionList = restrictionList;
        }

        public System.Collections.ArrayList RestrictionList { get; private set; }
    }

    /// <summary>The document services of the vault the application is signed in to.</summary>
    public class DocServices
    {
        private static readonly DocServices s_instance = new DocServices();

        public static DocServices Instance
        {
            get { return s_instance; }
        }

        /// <summary>A file, seen through the version given (rather than its latest).</summary>
        public File GetFileByVersionId(long fileVersionId)
        {
            return File.OfVersion(ConnectionManager.Instance.Connection.WebServiceManager.DocumentService.GetFileById(fileVersionId));
        }

        /// <summary>The versions' files (each seen through the version given) with their paths in the vault.</summary>
        public List<FilePath> GetFilePathsByFileIds(long[] fileVersionIds)
        {
            var service = ConnectionManager.Instance.Connection.WebServiceManager.DocumentService;
            return fileVersionIds.Select(id =>
            {
                WS.File version = service.GetFileById(id);
                return new FilePath(File.OfVersion(version), service.GetFolderById(version.FolderId).FullName + "/" + version.Name);
            }).ToList();
        }

        /// <summary>Downloads the version's contents under the user's temporary folder; the path of the copy.</summary>
        public string DownloadFileVersion(long versionId)
        {
            var manager = ConnectionManager.Instance.Connection.WebServiceManager;
            WS.File version = manager.DocumentService.GetFileById(versionId);
            WS.ByteArray ticket = manager.DocumentService.GetDownloadTicketsByFileIds(new[] { versionId })[0];
            string folder = Path.Combine(Path.GetTempPath(), "VaultView", versionId.ToString());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, version.Name);
            FileSystemRequest.DeleteLocalFile(path);
            using (FileStream file = System.IO.File.Create(path))
            {
                const long partSize = 1024 * 1024;
                for (long first = 0; first < version.FileSize; first += partSize)
                {
                    byte[] part = manager.FilestoreService.DownloadFilePart(ticket.Bytes, first, Math.Min(first + partSize, version.FileSize) - 1, true);
                    file.Write(part, 0, part.Length);
                }
            }
            return path;
        }

        public List<FileVersion> GetFileVersionsByIDs(long[] fileVersionIds)
        {
            var connection = ConnectionManager.Instance.Connection;
            return fileVersionIds.Select(id =>
            {
                WS.File version = connection.WebServiceManager.DocumentService.GetFileById(id);
                return File.FromWebService(connection, version).VersionOf(version);
            }).ToList();
        }
    }
}
