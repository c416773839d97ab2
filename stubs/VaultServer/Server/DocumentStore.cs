// Stand-in for the vault server: the vault's documents in its store (folders, files and their
// versions, property definitions, categories and lifecycle states); the file contents live in
// the vault's file-store folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace VaultServer
{
    public class PropertyDefRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public string EntityClass;
        [XmlAttribute] public string SysName;
        [XmlAttribute] public string DispName;
        [XmlAttribute] public string DataType;
        /// <summary>Whether the server defines the property; the others are user-defined.</summary>
        [XmlAttribute] public bool IsSystem;
    }

    public class CategoryRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public string EntityClass;
        [XmlAttribute] public string Name;
        /// <summary>The index of the category's colour; 0 for none.</summary>
        [XmlAttribute] public int ColorIndex;
        /// <summary>Whether new entities of the class get this category.</summary>
        [XmlAttribute] public bool IsDefault;
    }

    public class LifeCycleStateRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public string Name;
        [XmlAttribute] public bool Released;
    }

    public class FileMasterRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public long FolderId;
        [XmlAttribute] public long CategoryId;
        [XmlAttribute] public long CheckedOutUserId;
        [XmlAttribute] public string CheckedOutPath;
        [XmlAttribute] public bool Hidden;
        /// <summary>The users who may not see the file (it is cloaked for them).</summary>
        public List<long> CloakedFor = new List<long>();
    }

    public class FileVersionRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public long MasterId;
        [XmlAttribute] public int VersionNumber;
        [XmlAttribute] public string Name;
        [XmlAttribute] public long Size;
        [XmlAttribute] public string Comment;
        [XmlAttribute] public long CreateUserId;
        [XmlAttribute] public DateTime CheckInDate;
        [XmlAttribute] public long LifeCycleStateId;
        [XmlAttribute] public string Revision;
        /// <summary>The versions this version depends on (its children).</summary>
        public List<long> Dependencies = new List<long>();

        /// <summary>The file versions attached to this version.</summary>
        public List<long> Attachments = new List<long>();
    }

    internal static class DocumentStore
    {
        public const string FileClass = "FILE";

        /// <summary>The property definitions of a fresh server: (system name, display name, type).</summary>
        private static readonly string[][] s_fileProperties =
        {
            new[] { "ClientFileName", "File Name", "String" },
            new[] { "VersionNumber", "Version", "Numeric" },
            new[] { "Revision", "Revision", "String" },
            new[] { "State", "State", "String" },
            new[] { "State(Ver)", "State (Historical)", "String" },
            new[] { "CreateUserName", "Created By", "String" },
            new[] { "CheckInDate", "Checked In", "DateTime" },
            new[] { "CheckoutUserName", "Checked Out By", "String" },
            new[] { "Comment", "Comment", "String" },
            new[] { "CategoryName", "Category Name", "String" },
            new[] { "CategoryName(Ver)", "Category Name (Historical)", "String" },
            new[] { "CategoryGlyph", "Category Glyph", "Image" },
            new[] { "CategoryGlyph(Ver)", "Category Glyph (Historical)", "Image" },
            new[] { "Thumbnail", "Thumbnail", "Image" },
            new[] { "Hidden", "Hidden", "Bool" },
            new[] { "FileReplicated", "Replicated", "Bool" },
            new[] { "Status", "File Status", "String" },
            new[] { "ItemLinked", "Item Linked", "Bool" },
            new[] { "LatestReleasedRevision", "Latest Released Revision", "Bool" },
            new[] { "LatestVersion", "Latest Version", "Bool" },
            new[] { "NumManualAttachments", "Attachments", "Numeric" },
            new[] { "PropertyCompliance", "Property Compliance", "String" },
            new[] { "PropertyCompliance(Ver)", "Property Compliance (Historical)", "String" },
            new[] { "RevisionConsumable", "Consumable", "Bool" },
            new[] { "File!VaultStatus", "Vault Status", "String" },
            new[] { "ControlledByChangeOrder", "Controlled by Change Order", "Bool" },
            new[] { "VisualizationCompliance", "Visualization Compliance", "String" },
            new[] { "FileSize", "File Size", "Numeric" },
        };

        /// <summary>Gives a store the definitions a fresh server has, if it lacks them; true if it did.</summary>
        public static bool EnsureBaseDefinitions(VaultData data)
        {
            if (data.PropertyDefinitions.Count > 0 && data.Categories.Count > 0 && data.LifeCycleStates.Count > 0)
                return false;
            if (data.PropertyDefinitions.Count == 0)
                AddDefinitions(data, FileClass, s_fileProperties, true);
            if (data.Categories.Count == 0)
                data.Categories.Add(new CategoryRecord { Id = data.NewId(), EntityClass = FileClass, Name = "Base", IsDefault = true });
            if (data.LifeCycleStates.Count == 0)
            {
                data.LifeCycleStates.Add(new LifeCycleStateRecord { Id = data.NewId(), Name = "Work in Progress" });
                data.LifeCycleStates.Add(new LifeCycleStateRecord { Id = data.NewId(), Name = "Released", Released = true });
                data.LifeCycleStates.Add(new LifeCycleStateRecord { Id = data.NewId(), Name = "Obsolete" });
            }
            return true;
        }

        /// <summary>Adds property definitions of an entity class: (system name, display name, type) each.</summary>
        public static void AddDefinitions(VaultData data, string entityClass, string[][] properties, bool isSystem)
        {
            foreach (string[] p in properties)
                data.PropertyDefinitions.Add(new PropertyDefRecord { Id = data.NewId(), EntityClass = entityClass, SysName = p[0], DispName = p[1], DataType = p[2], IsSystem = isSystem });
        }

        public static VaultRecord VaultOf(VaultData data, SessionRecord session)
        {
            VaultRecord vault = data.Vaults.FirstOrDefault(v => v.Id == session.VaultId);
            if (vault == null)
                throw ServerFault.Create(ServerFault.NoVaultSession, "The session is not signed in to a vault.");
            return vault;
        }

        public static string ContentPath(VaultRecord vault, FileVersionRecord version)
        {
            return Path.Combine(vault.FileStorePath, version.MasterId.ToString(), version.Id + ".bin");
        }

        /// <summary>Moves an uploaded file into the file store as the version's contents.</summary>
        public static void StoreContent(VaultRecord vault, FileVersionRecord version, string upload)
        {
            string content = ContentPath(vault, version);
            Directory.CreateDirectory(Path.GetDirectoryName(content));
            File.Move(upload, content);
        }

        public static FileVersionRecord Latest(VaultData data, long masterId)
        {
            return data.FileVersions.Where(v => v.MasterId == masterId).OrderByDescending(v => v.VersionNumber).FirstOrDefault();
        }

        public static string FolderPath(VaultData data, FolderRecord folder)
        {
            var names = new List<string>();
            for (FolderRecord f = folder; f != null; f = data.Folders.FirstOrDefault(p => p.Id == f.ParentId))
                names.Insert(0, f.Name);
            return string.Join("/", names);
        }
    }
}
