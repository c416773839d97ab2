using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Connectivity.Application.VaultBase;
using Connectivity.Common;
using Connectivity.Request.Foundation;
using Connectivity.Services.Document;
using WS = Autodesk.Connectivity.WebServices;
using File = Connectivity.Services.Document.File;

namespace Connectivity.ClientShared.Doc.Presentation.API.Utils
{
    /// <summary>The files whose ownership goes with a file's: its visualization files and its documentation.</summary>
    public static class OwnershipUtils
    {
        /// <summary>The kinds of file that document a design: drawings.</summary>
        private static readonly string[] s_documentationExtensions = { ".idw", ".dwg" };

        /// <summary>
        /// For each file, by its master id, the visualization files (DWF) attached to the version
        /// it is seen through; an empty list for a file that has none.
        /// </summary>
        public static Dictionary<long, List<FileVersion>> GetRelatedDesignVisualizationFiles(List<File> files)
        {
            var connection = ConnectionManager.Instance.Connection;
            var related = files.ToDictionary(f => f.MasterId, f => new List<FileVersion>());
            if (files.Count == 0)
                return related;
            WS.FileAssoc[] links = connection.WebServiceManager.DocumentService.GetFileAssociationsByIds(files.Select(f => f.FileVersion.VersionId).ToArray(), false, false) ?? new WS.FileAssoc[0];
            foreach (WS.FileAssoc link in links.Where(l => l.Typ == "Attachment" && Utilities.CheckForVisualizationFileExtension(l.CldFile.Name)))
                related[link.ParFile.MasterId].Add(File.FromWebService(connection, link.CldFile).VersionOf(link.CldFile));
            return related;
        }

        /// <summary>For each file version, its links to the drawings that use it (each drawing the parent).</summary>
        public static IEnumerable<List<EntityRelationship>> GetRelatedDocumentationFiles(List<FileVersion> fileVersions)
        {
            var connection = ConnectionManager.Instance.Connection;
            foreach (FileVersion version in fileVersions)
            {
                WS.FileAssoc[] users = connection.WebServiceManager.DocumentService.GetFileAssociationsByIds(new[] { version.VersionId }, true, false) ?? new WS.FileAssoc[0];
                yield return users.Where(u => s_documentationExtensions.Contains(Path.GetExtension(u.ParFile.Name), StringComparer.OrdinalIgnoreCase))
                    .Select(u => new EntityRelationship(File.FromWebService(connection, u.ParFile).VersionOf(u.ParFile), version)).ToList();
            }
        }
    }
}
