// Stand-in for the vault server: the entities of its document services.
using System;

namespace Autodesk.Connectivity.WebServices
{
    public class Folder
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        /// <summary>The parent folder's id; -1 for the root.</summary>
        public long ParId { get; set; }
        public bool Cloaked { get; set; }
    }

    public class Cat
    {
        public long CatId { get; set; }
        public string CatName { get; set; }
        public string EntClassId { get; set; }
        /// <summary>Whether new entities of the class get this category.</summary>
        public bool IsDefault { get; set; }
    }

    public class FileLfCyc
    {
        public long LfCycStateId { get; set; }
        public string LfCycStateName { get; set; }
        /// <summary>Whether other files may consume (use) this version: released.</summary>
        public bool Consume { get; set; }
    }

    public class FileRev
    {
        public string Label { get; set; }
        public float Order { get; set; }
    }

    /// <summary>A version of a file.</summary>
    public class File
    {
        public long Id { get; set; }
        public long MasterId { get; set; }
        public long FolderId { get; set; }
        public string Name { get; set; }
        public int VerNum { get; set; }
        public int MaxCkInVerNum { get; set; }
        public long FileSize { get; set; }
        public string Comm { get; set; }
        public DateTime CkInDate { get; set; }
        public long CreateUserId { get; set; }
        public string CreateUserName { get; set; }
        public bool CheckedOut { get; set; }
        public long CkOutUserId { get; set; }
        public bool Cloaked { get; set; }
        public bool Locked { get; set; }
        public bool Hidden { get; set; }
        public Cat Cat { get; set; }
        public FileLfCyc FileLfCyc { get; set; }
        public FileRev FileRev { get; set; }
    }

    /// <summary>A dependency between two file versions: the parent uses the child.</summary>
    public class FileAssoc
    {
        public File ParFile { get; set; }
        public File CldFile { get; set; }

        /// <summary>"Dependency" when the parent uses the child, "Attachment" when the child is attached to it.</summary>
        public string Typ { get; set; }
    }

    public enum DataType
    {
        String,
        Numeric,
        DateTime,
        Bool,
        Image
    }

    public class PropDef
    {
        public long Id { get; set; }
        public string SysName { get; set; }
        public string DispName { get; set; }
        public DataType Typ { get; set; }
        /// <summary>Whether the server defines the property; the others are user-defined.</summary>
        public bool IsSys { get; set; }
    }

    /// <summary>The value of a property of an entity.</summary>
    public class PropInst
    {
        public long EntityId { get; set; }
        public long PropDefId { get; set; }
        public object Val { get; set; }
    }

    public class ByteArray
    {
        public byte[] Bytes { get; set; }
    }
}
