// Stand-in for the vault server: its document, property and file-store services over the
// folders, files and file contents of the vault the session is signed in to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using VaultServer;

namespace Autodesk.Connectivity.WebServices
{
    public partial class DocumentService : WebServiceBase<DocumentSvc.SecurityHeader>
    {
        public DocumentService() : base("DocumentService.asmx") { }

        public Folder GetFolderRoot()
        {
            return (Folder)Invoke("GetFolderRoot", new object[0], () => Call((data, session) =>
                new object[] { ToFolder(data, data.Folders.First(f => f.Id == DocumentStore.VaultOf(data, session).RootFolderId)) }))[0];
        }

        public Folder GetFolderById(long folderId)
        {
            return (Folder)Invoke("GetFolderById", new object[] { folderId }, () => Call((data, session) =>
                new object[] { ToFolder(data, FolderOf(data, session, folderId)) }))[0];
        }

        public Folder[] GetFoldersByParentId(long parentFolderId, bool recurse)
        {
            return (Folder[])Invoke("GetFoldersByParentId", new object[] { parentFolderId, recurse }, () => Call((data, session) =>
            {
                FolderOf(data, session, parentFolderId);
                var found = new List<Folder>();
                var parents = new Queue<long>(new[] { parentFolderId });
                while (parents.Count > 0)
                {
                    long parent = parents.Dequeue();
                    foreach (FolderRecord child in data.Folders.Where(f => f.ParentId == parent).OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
                    {
                        found.Add(ToFolder(data, child));
                        if (recurse)
                            parents.Enqueue(child.Id);
                    }
                }
                return new object[] { found.ToArray() };
            }))[0];
        }

        /// <summary>The folders at the full paths given ("$/Designs"); null for a path that is not there.</summary>
        public Folder[] GetFoldersByPaths(string[] folderPaths)
        {
            return (Folder[])Invoke("GetFoldersByPaths", new object[] { folderPaths }, () => Call((data, session) =>
            {
                long vaultId = DocumentStore.VaultOf(data, session).Id;
                return new object[] { folderPaths.Select(path => data.Folders.Where(f => f.VaultId == vaultId)
                    .Where(f => string.Equals(DocumentStore.FolderPath(data, f), path, StringComparison.OrdinalIgnoreCase))
                    .Select(f => ToFolder(data, f)).FirstOrDefault()).ToArray() };
            }))[0];
        }

        public File[] GetLatestFilesByFolderId(long folderId, bool includeHidden)
        {
            return (File[])Invoke("GetLatestFilesByFolderId", new object[] { folderId, includeHidden }, () => Call((data, session) =>
            {
                FolderOf(data, session, folderId);
                return new object[] { data.FileMasters.Where(m => m.FolderId == folderId && (includeHidden || !m.Hidden))
                    .Select(m => ToFile(data, DocumentStore.Latest(data, m.Id))).OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase).ToArray() };
            }))[0];
        }

        public File GetFileById(long fileId)
        {
            return (File)Invoke("GetFileById", new object[] { fileId }, () => Call((data, session) =>
                new object[] { ToFile(data, VersionOf(data, session, fileId)) }))[0];
        }

        /// <summary>Every version of the file, the first version first.</summary>
        public File[] GetFilesByMasterId(long fileMasterId)
        {
            return (File[])Invoke("GetFilesByMasterId", new object[] { fileMasterId }, () => Call((data, session) =>
            {
                MasterOf(data, session, fileMasterId);
                return new object[] { data.FileVersions.Where(v => v.MasterId == fileMasterId).OrderBy(v => v.VersionNumber).Select(v => ToFile(data, v)).ToArray() };
            }))[0];
        }

        public File GetLatestFileByMasterId(long fileMasterId)
        {
            return (File)Invoke("GetLatestFileByMasterId", new object[] { fileMasterId }, () => Call((data, session) =>
            {
                MasterOf(data, session, fileMasterId);
                return new object[] { ToFile(data, DocumentStore.Latest(data, fileMasterId)) };
            }))[0];
        }

        /// <summary>
        /// The dependencies of the file versions given: what they use (children) or what uses them
        /// (parents), one level or all the way down or up.
        /// </summary>
        public FileAssoc[] GetFileAssociationsByIds(long[] fileIds, bool parents, bool recurse)
        {
            return (FileAssoc[])Invoke("GetFileAssociationsByIds", new object[] { fileIds, parents, recurse }, () => Call((data, session) =>
            {
                var found = new List<FileAssoc>();
                var seen = new HashSet<long>();
                var pending = new Queue<long>(fileIds.Select(id => VersionOf(data, session, id).Id));
                while (pending.Count > 0)
                {
                    long id = pending.Dequeue();
                    if (!seen.Add(id))
                        continue;
                    IEnumerable<FileVersionRecord[]> links = parents
                        ? data.FileVersions.Where(v => v.Dependencies.Contains(id)).Select(p => new[] { p, data.FileVersions.First(v => v.Id == id) })
                        : data.FileVersions.First(v => v.Id == id).Dependencies.Select(c => new[] { data.FileVersions.First(v => v.Id == id), data.FileVersions.First(v => v.Id == c) });
                    foreach (FileVersionRecord[] link in links.ToList())
                    {
                        found.Add(new FileAssoc { ParFile = ToFile(data, link[0]), CldFile = ToFile(data, link[1]), Typ = "Dependency" });
                        if (recurse)
                            pending.Enqueue(parents ? link[0].Id : link[1].Id);
                    }
                    // the attachments of the versions asked for, one level
                    if (!parents && fileIds.Contains(id))
                    {
                        FileVersionRecord parent = data.FileVersions.First(v => v.Id == id);
                        found.AddRange(parent.Attachments.Select(a => new FileAssoc { ParFile = ToFile(data, parent), CldFile = ToFile(data, data.FileVersions.First(v => v.Id == a)), Typ = "Attachment" }));
                    }
                }
                return new object[] { found.ToArray() };
            }))[0];
        }

        /// <summary>Tickets for downloading the versions' contents from the file store.</summary>
        public ByteArray[] GetDownloadTicketsByFileIds(long[] fileIds)
        {
            return (ByteArray[])Invoke("GetDownloadTicketsByFileIds", new object[] { fileIds }, () => Call((data, session) =>
                new object[] { fileIds.Select(id => new ByteArray { Bytes = Encoding.UTF8.GetBytes(session.VaultId + ":" + VersionOf(data, session, id).Id) }).ToArray() }))[0];
        }

        /// <summary>
        /// Adds a file to a folder from contents uploaded to the file store; it starts as version
        /// 1 of revision A, in the first lifecycle state.
        /// </summary>
        public File AddUploadedFile(long folderId, string fileName, string comment, ByteArray uploadTicket)
        {
            return (File)Invoke("AddUploadedFile", new object[] { folderId, fileName, comment, uploadTicket }, () => Call((data, session) =>
            {
                FolderRecord folder = FolderOf(data, session, folderId);
                VaultRecord vault = DocumentStore.VaultOf(data, session);
                if (data.FileMasters.Any(m => m.FolderId == folder.Id && string.Equals(DocumentStore.Latest(data, m.Id).Name, fileName, StringComparison.OrdinalIgnoreCase)))
                    throw ServerFault.Create(ServerFault.FileExists, "The folder already has a file named " + fileName + ".");
                string upload = FilestoreService.UploadPath(vault, session, uploadTicket.Bytes);
                var master = new FileMasterRecord { Id = data.NewId(), FolderId = folder.Id, CategoryId = data.Categories[0].Id };
                var version = new FileVersionRecord
                {
                    Id = data.NewId(), MasterId = master.Id, VersionNumber = 1, Name = fileName, Comment = comment, CreateUserId = session.UserId,
                    CheckInDate = DateTime.Now, LifeCycleStateId = data.LifeCycleStates[0].Id, Revision = "A", Size = new FileInfo(upload).Length
                };
                DocumentStore.StoreContent(vault, version, upload);
                data.FileMasters.Add(master);
                data.FileVersions.Add(version);
                return new object[] { ToFile(data, version) };
            }))[0];
        }

        /// <summary>Adds a folder under the parent folder given.</summary>
        public Folder AddFolder(string name, long parentFolderId, bool isLibrary)
        {
            return (Folder)Invoke("AddFolder", new object[] { name, parentFolderId, isLibrary }, () => Call((data, session) =>
            {
                FolderRecord parent = FolderOf(data, session, parentFolderId);
                if (data.Folders.Any(f => f.ParentId == parent.Id && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)))
                    throw ServerFault.Create(ServerFault.FileExists, "The folder already has a folder named " + name + ".");
                var folder = new FolderRecord { Id = data.NewId(), VaultId = parent.VaultId, ParentId = parent.Id, Name = name };
                data.Folders.Add(folder);
                return new object[] { ToFolder(data, folder) };
            }))[0];
        }

        /// <summary>Makes a version use other versions (its children) and have attachments, as a design application's check-in would.</summary>
        public void SetFileAssociations(long fileId, long[] childFileIds, long[] attachmentFileIds)
        {
            Invoke("SetFileAssociations", new object[] { fileId, childFileIds, attachmentFileIds }, () => Call((data, session) =>
            {
                FileVersionRecord version = VersionOf(data, session, fileId);
                version.Dependencies = (childFileIds ?? new long[0]).Select(id => VersionOf(data, session, id).Id).ToList();
                version.Attachments = (attachmentFileIds ?? new long[0]).Select(id => VersionOf(data, session, id).Id).ToList();
                return new object[] { null };
            }));
        }

        /// <summary>Checks the file's latest version out to the session's user, for the machine and local path given.</summary>
        public File CheckoutFile(long folderId, long fileId, string machine, string localPath, string comment)
        {
            return (File)Invoke("CheckoutFile", new object[] { folderId, fileId, machine, localPath, comment }, () => Call((data, session) =>
            {
                FileVersionRecord version = VersionOf(data, session, fileId);
                FileMasterRecord master = MasterOf(data, session, version.MasterId);
                if (master.FolderId != folderId)
                    throw ServerFault.Create(ServerFault.NotFound, "The file is not in folder " + folderId + ".");
                if (master.CheckedOutUserId != 0)
                    throw ServerFault.Create(ServerFault.CheckedOutByOther, "The file is already checked out.");
                if (session.ReadOnly)
                    throw ServerFault.Create(ServerFault.ReadOnlySession, "A read-only session cannot check files out.");
                master.CheckedOutUserId = session.UserId;
                master.CheckedOutPath = machine + ":" + localPath;
                return new object[] { ToFile(data, DocumentStore.Latest(data, master.Id)) };
            }))[0];
        }

        /// <summary>Gives back a file checked out to the session's user, unchanged.</summary>
        public File UndoCheckoutFile(long fileMasterId)
        {
            return (File)Invoke("UndoCheckoutFile", new object[] { fileMasterId }, () => Call((data, session) =>
            {
                FileMasterRecord master = CheckedOutTo(data, session, fileMasterId);
                master.CheckedOutUserId = 0;
                master.CheckedOutPath = null;
                return new object[] { ToFile(data, DocumentStore.Latest(data, master.Id)) };
            }))[0];
        }

        /// <summary>
        /// Checks in a file checked out to the session's user as a new version with the uploaded
        /// contents and the dependencies given; the attachments of the version before stay.
        /// </summary>
        public File CheckinUploadedFile(long fileMasterId, string comment, bool keepCheckedOut, long[] dependencyFileIds, ByteArray uploadTicket)
        {
            return (File)Invoke("CheckinUploadedFile", new object[] { fileMasterId, comment, keepCheckedOut, dependencyFileIds, uploadTicket }, () => Call((data, session) =>
            {
                FileMasterRecord master = CheckedOutTo(data, session, fileMasterId);
                VaultRecord vault = DocumentStore.VaultOf(data, session);
                string upload = FilestoreService.UploadPath(vault, session, uploadTicket.Bytes);
                FileVersionRecord previous = DocumentStore.Latest(data, master.Id);
                var version = new FileVersionRecord
                {
                    Id = data.NewId(), MasterId = master.Id, VersionNumber = previous.VersionNumber + 1, Name = previous.Name, Comment = comment,
                    CreateUserId = session.UserId, CheckInDate = DateTime.Now, LifeCycleStateId = previous.LifeCycleStateId, Revision = previous.Revision,
                    Size = new FileInfo(upload).Length,
                    Dependencies = (dependencyFileIds ?? new long[0]).Select(id => VersionOf(data, session, id).Id).ToList(),
                    Attachments = new List<long>(previous.Attachments)
                };
                DocumentStore.StoreContent(vault, version, upload);
                data.FileVersions.Add(version);
                if (!keepCheckedOut)
                {
                    master.CheckedOutUserId = 0;
                    master.CheckedOutPath = null;
                }
                return new object[] { ToFile(data, version) };
            }))[0];
        }

        /// <summary>Moves the file's latest version to the lifecycle state named, such as "Released".</summary>
        public File UpdateFileLifeCycleState(long fileMasterId, string stateName, string comment)
        {
            return (File)Invoke("UpdateFileLifeCycleState", new object[] { fileMasterId, stateName, comment }, () => Call((data, session) =>
            {
                FileMasterRecord master = MasterOf(data, session, fileMasterId);
                LifeCycleStateRecord state = data.LifeCycleStates.FirstOrDefault(s => string.Equals(s.Name, stateName, StringComparison.OrdinalIgnoreCase));
                if (state == null)
                    throw ServerFault.Create(ServerFault.NotFound, "There is no lifecycle state " + stateName + ".");
                FileVersionRecord latest = DocumentStore.Latest(data, master.Id);
                latest.LifeCycleStateId = state.Id;
                return new object[] { ToFile(data, latest) };
            }))[0];
        }

        private static FileMasterRecord CheckedOutTo(VaultData data, SessionRecord session, long fileMasterId)
        {
            FileMasterRecord master = MasterOf(data, session, fileMasterId);
            if (master.CheckedOutUserId != session.UserId)
                throw ServerFault.Create(ServerFault.NotCheckedOut, "The file is not checked out to you.");
            return master;
        }

        internal static Folder ToFolder(VaultData data, FolderRecord folder)
        {
            return new Folder { Id = folder.Id, Name = folder.Name, FullName = DocumentStore.FolderPath(data, folder), ParId = folder.ParentId == 0 ? -1 : folder.ParentId };
        }

        internal static File ToFile(VaultData data, FileVersionRecord version)
        {
            FileMasterRecord master = data.FileMasters.First(m => m.Id == version.MasterId);
            FileVersionRecord latest = DocumentStore.Latest(data, master.Id);
            CategoryRecord category = data.Categories.FirstOrDefault(c => c.Id == master.CategoryId);
            LifeCycleStateRecord state = data.LifeCycleStates.FirstOrDefault(s => s.Id == version.LifeCycleStateId);
            UserRecord creator = data.User(version.CreateUserId);
            return new File
            {
                Id = version.Id,
                MasterId = master.Id,
                FolderId = master.FolderId,
                Name = version.Name,
                VerNum = version.VersionNumber,
                MaxCkInVerNum = latest.VersionNumber,
                FileSize = version.Size,
                Comm = version.Comment,
                CkInDate = version.CheckInDate,
                CreateUserId = version.CreateUserId,
                CreateUserName = creator != null ? creator.Name : string.Empty,
                CheckedOut = master.CheckedOutUserId != 0,
                CkOutUserId = master.CheckedOutUserId,
                Hidden = master.Hidden,
                Cat = category == null ? null : new Cat { CatId = category.Id, CatName = category.Name },
                FileLfCyc = state == null ? null : new FileLfCyc { LfCycStateId = state.Id, LfCycStateName = state.Name, Consume = state.Released },
                FileRev = new FileRev { Label = version.Revision ?? string.Empty, Order = string.IsNullOrEmpty(version.Revision) ? 0 : version.Revision[0] }
            };
        }

        internal static FolderRecord FolderOf(VaultData data, SessionRecord session, long folderId)
        {
            long vaultId = DocumentStore.VaultOf(data, session).Id;
            FolderRecord folder = data.Folders.FirstOrDefault(f => f.Id == folderId && f.VaultId == vaultId);
            if (folder == null)
                throw ServerFault.Create(ServerFault.NotFound, "There is no folder " + folderId + " in this vault.");
            return folder;
        }

        internal static FileMasterRecord MasterOf(VaultData data, SessionRecord session, long masterId)
        {
            FileMasterRecord master = data.FileMasters.FirstOrDefault(m => m.Id == masterId);
            if (master == null)
                throw ServerFault.Create(ServerFault.NotFound, "There is no file " + masterId + " in this vault.");
            FolderOf(data, session, master.FolderId);
            return master;
        }

        internal static FileVersionRecord VersionOf(VaultData data, SessionRecord session, long versionId)
        {
            FileVersionRecord version = data.FileVersions.FirstOrDefault(v => v.Id == versionId);
            if (version == null)
                throw ServerFault.Create(ServerFault.NotFound, "There is no file version " + versionId + " in this vault.");
            MasterOf(data, session, version.MasterId);
            return version;
        }
    }

    public partial class PropertyService : WebServiceBase<PropertySvc.SecurityHeader>
    {
        public PropertyService() : base("PropertyService.asmx") { }

        public PropDef[] GetPropertyDefinitionsByEntityClassId(string entityClassId)
        {
            return (PropDef[])Invoke("GetPropertyDefinitionsByEntityClassId", new object[] { entityClassId }, () => Call((data, session) =>
                new object[] { data.PropertyDefinitions.Where(p => p.EntityClass == entityClassId)
                    .Select(p => new PropDef { Id = p.Id, SysName = p.SysName, DispName = p.DispName, Typ = (DataType)Enum.Parse(typeof(DataType), p.DataType), IsSys = p.IsSystem }).ToArray() }))[0];
        }

        /// <summary>The values of the properties given of the file versions or item iterations given.</summary>
        public PropInst[] GetProperties(string entityClassId, long[] entityIds, long[] propertyDefIds)
        {
            return (PropInst[])Invoke("GetProperties", new object[] { entityClassId, entityIds, propertyDefIds }, () => Call((data, session) =>
            {
                var values = new List<PropInst>();
                foreach (long id in entityIds)
                {
                    FileVersionRecord version = entityClassId == ItemStore.ItemClass ? null : DocumentService.VersionOf(data, session, id);
                    ItemRecord item = entityClassId == ItemStore.ItemClass ? ItemStore.Iteration(data, session, id) : null;
                    foreach (PropertyDefRecord def in data.PropertyDefinitions.Where(p => p.EntityClass == entityClassId && propertyDefIds.Contains(p.Id)))
                        values.Add(new PropInst { EntityId = id, PropDefId = def.Id, Val = item != null ? ItemStore.Value(data, item, def) : Value(data, version, def.SysName) });
                }
                return new object[] { values.ToArray() };
            }))[0];
        }

        public PropConstr[] GetPropertyConstraintsByEntityClassId(string entityClassId)
        {
            return (PropConstr[])Invoke("GetPropertyConstraintsByEntityClassId", new object[] { entityClassId }, () => Call((data, session) =>
                new object[] { data.PropConstraints.Where(c => data.PropertyDefinitions.Any(p => p.Id == c.PropDefId && p.EntityClass == entityClassId))
                    .Select(ToConstr).ToArray() }))[0];
        }

        /// <summary>The constraints of the property, for the category given, that the value breaks.</summary>
        public PropConstr[] TestPropertyConstraints(long propDefId, long categoryId, object value)
        {
            return (PropConstr[])Invoke("TestPropertyConstraints", new object[] { propDefId, categoryId, value }, () => Call((data, session) =>
                new object[] { data.PropConstraints.Where(c => c.PropDefId == propDefId && (c.CategoryId == 0 || c.CategoryId == categoryId) && !Satisfies(c, value))
                    .Select(ToConstr).ToArray() }))[0];
        }

        private static PropConstr ToConstr(PropConstraintRecord constraint)
        {
            return new PropConstr { Id = constraint.Id, PropDefId = constraint.PropDefId, CatId = constraint.CategoryId, Typ = constraint.Type, Val = constraint.Value };
        }

        /// <summary>Whether a value keeps a constraint; an empty value keeps every constraint but ValueRequired.</summary>
        internal static bool Satisfies(PropConstraintRecord constraint, object value)
        {
            string text = value == null ? string.Empty : System.Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture);
            if (constraint.Type == "ValueRequired")
                return text.Length > 0;
            if (text.Length == 0)
                return true;
            var invariant = System.Globalization.CultureInfo.InvariantCulture;
            switch (constraint.Type)
            {
                case "StringMinLength": return text.Length >= int.Parse(constraint.Value, invariant);
                case "StringMaxLength": return text.Length <= int.Parse(constraint.Value, invariant);
                case "MinValue": return System.Convert.ToDouble(value, invariant) >= double.Parse(constraint.Value, invariant);
                case "MaxValue": return System.Convert.ToDouble(value, invariant) <= double.Parse(constraint.Value, invariant);
                case "MinDateTime": return System.Convert.ToDateTime(value, invariant) >= DateTime.Parse(constraint.Value, invariant);
                case "MaxDateTime": return System.Convert.ToDateTime(value, invariant) <= DateTime.Parse(constraint.Value, invariant);
                case "StringListOfValues": return constraint.Value.Split(';').Contains(text);
                case "StringCaseSensitivity":
                    switch (constraint.Value.ToUpperInvariant())
                    {
                        case "FORCEUPPERCASE": return text == text.ToUpper();
                        case "FORCELOWERCASE": return text == text.ToLower();
                        case "FORCESENTENCECASE": return text == char.ToUpper(text[0]) + text.Substring(1).ToLower();
                        case "FORCENAMECASE": return text == invariant.TextInfo.ToTitleCase(text.ToLower());
                    }
                    return true;
                default: return true;
            }
        }

        internal static object Value(VaultData data, FileVersionRecord version, string sysName)
        {
            FileMasterRecord master = data.FileMasters.First(m => m.Id == version.MasterId);
            FileVersionRecord latest = DocumentStore.Latest(data, master.Id);
            LifeCycleStateRecord state = data.LifeCycleStates.FirstOrDefault(s => s.Id == version.LifeCycleStateId);
            LifeCycleStateRecord latestState = data.LifeCycleStates.FirstOrDefault(s => s.Id == latest.LifeCycleStateId);
            CategoryRecord category = data.Categories.FirstOrDefault(c => c.Id == master.CategoryId);
            UserRecord checkedOutBy = master.CheckedOutUserId != 0 ? data.User(master.CheckedOutUserId) : null;
            UserRecord creator = data.User(version.CreateUserId);
            switch (sysName)
            {
                case "ClientFileName": return version.Name;
                case "VersionNumber": return version.VersionNumber;
                case "Revision": return version.Revision;
                case "State": return latestState != null ? latestState.Name : null;
                case "State(Ver)": return state != null ? state.Name : null;
                case "CreateUserName": return creator != null ? creator.Name : null;
                case "CheckInDate": return version.CheckInDate;
                case "CheckoutUserName": return checkedOutBy != null ? checkedOutBy.Name : null;
                case "Comment": return version.Comment;
                case "CategoryName":
                case "CategoryName(Ver)": return category != null ? category.Name : null;
                case "CategoryGlyph":
                case "CategoryGlyph(Ver)": return category != null ? category.ColorIndex : 0;
                case "Hidden": return master.Hidden;
                // This stub always gives false here. The Vault server reports whether the file is
                // replicated.
                case "FileReplicated": return false;
                case "LatestVersion": return version.Id == latest.Id;
                case "LatestReleasedRevision":
                    return state != null && state.Released && !data.FileVersions.Any(v => v.MasterId == master.Id && v.VersionNumber > version.VersionNumber
                        && data.LifeCycleStates.Any(s => s.Id == v.LifeCycleStateId && s.Released));
                case "RevisionConsumable": return state != null && state.Released;
                case "ItemLinked": return data.Items.Any(i => i.Committed && i.FileLinks.Any(l => data.FileVersions.Any(v => v.Id == l.FileVersionId && v.MasterId == master.Id)));
                // This stub always gives false here. The Vault server reports whether a change
                // order controls the file.
                case "ControlledByChangeOrder": return false;
                // This stub always gives zero here. The Vault server counts the file's manual
                // attachments.
                case "NumManualAttachments": return 0;
                case "FileSize": return version.Size;
                default: return null;
            }
        }
    }
}

namespace Autodesk.Connectivity.WebServices.FilestoreSvc
{
    /// <summary>The file store's transfer operations.</summary>
    public interface _FilestoreService
    {
        byte[] DownloadFilePart(byte[] downloadTicket, long firstByte, long lastByte, bool allowSync);
    }
}

namespace Autodesk.Connectivity.WebServices
{
    public class FilestoreService : WebServiceBase<FilestoreSvc.SecurityHeader>, FilestoreSvc._FilestoreService
    {
        public FilestoreService() : base("FilestoreService.svc") { }

        /// <summary>
        /// Adds a part to an upload (a new one for a null ticket) and returns the upload's ticket,
        /// for AddUploadedFile once every part is there.
        /// </summary>
        public byte[] UploadFilePart(byte[] uploadTicket, byte[] filePart)
        {
            return (byte[])Invoke("UploadFilePart", new object[] { uploadTicket, filePart }, () => Call((data, session) =>
            {
                VaultRecord vault = DocumentStore.VaultOf(data, session);
                byte[] ticket = uploadTicket ?? Encoding.UTF8.GetBytes(session.VaultId + ":upload:" + Guid.NewGuid().ToString("N"));
                string path = UploadPath(vault, session, ticket);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream part = new FileStream(path, FileMode.Append))
                    part.Write(filePart, 0, filePart.Length);
                return new object[] { ticket };
            }))[0];
        }

        /// <summary>Where the contents of an upload are gathered.</summary>
        internal static string UploadPath(VaultRecord vault, SessionRecord session, byte[] uploadTicket)
        {
            string[] parts = Encoding.UTF8.GetString(uploadTicket ?? new byte[0]).Split(':');
            Guid id;
            if (parts.Length != 3 || parts[0] != session.VaultId.ToString() || parts[1] != "upload" || !Guid.TryParseExact(parts[2], "N", out id))
                throw ServerFault.Create(ServerFault.NotFound, "The upload ticket is not valid.");
            return Path.Combine(vault.FileStorePath, "Uploads", parts[2] + ".part");
        }

        /// <summary>Bytes firstByte..lastByte (inclusive) of the content the ticket names.</summary>
        public byte[] DownloadFilePart(byte[] downloadTicket, long firstByte, long lastByte, bool allowSync)
        {
            return (byte[])Invoke("DownloadFilePart", new object[] { downloadTicket, firstByte, lastByte, allowSync }, () => Call((data, session) =>
            {
                string[] parts = Encoding.UTF8.GetString(downloadTicket).Split(':');
                long vaultId, versionId;
                if (parts.Length != 2 || !long.TryParse(parts[0], out vaultId) || !long.TryParse(parts[1], out versionId) || vaultId != session.VaultId)
                    throw ServerFault.Create(ServerFault.NotFound, "The download ticket is not valid.");
                FileVersionRecord version = DocumentService.VersionOf(data, session, versionId);
                using (FileStream content = System.IO.File.OpenRead(DocumentStore.ContentPath(DocumentStore.VaultOf(data, session), version)))
                {
                    long end = Math.Min(lastByte, content.Length - 1);
                    var bytes = new byte[Math.Max(0, end - firstByte + 1)];
                    content.Seek(firstByte, SeekOrigin.Begin);
                    int read = 0;
                    while (read < bytes.Length)
                    {
                        int n = content.Read(bytes, read, bytes.Length - read);
                        if (n == 0)
                            break;
                        read += n;
                    }
                    return new object[] { bytes };
                }
            }))[0];
        }
    }
}
