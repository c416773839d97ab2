/*
 * Supplies property-grid content for file associations: Register adds a provider instance under
 * the FileAssociationExplorerObject type, and GetBoundObject turns such an object into a grid
 * object for its file version by asking FileAssociationManager for that version by iteration ID.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Connectivity.Services.Document;
using Connectivity.Services.Item;
using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Explorer.Document;

namespace Connectivity.Explorer.Item
{
    public class ItemAssociatedFileVerticalGridProvider : FileVerticalGridProvider
    {
        public static void Register()
        {
            ItemAssociatedFileVerticalGridProvider verticalGridProvider = new ItemAssociatedFileVerticalGridProvider();
            CommonApp.Instance.Services.Add<IVerticalGridProvider, Type>(verticalGridProvider, typeof(FileAssociationExplorerObject));
        }

        public override VerticalGridBoundObject GetBoundObject(object explorerObject)
        {
            if (explorerObject is FileAssociationExplorerObject)
            {
                FileAssociationExplorerObject fileAssocExplorerObject = explorerObject as FileAssociationExplorerObject;

                // construct list of FileVersion objects to query
                List<long> fileIterationIDs = new List<long>();

                // The manager's lookup takes a list, so a single iteration ID is wrapped in one.
                fileIterationIDs.Add(fileAssocExplorerObject.FileAssociation.FileIterationID);
                List<FileVersion> fileVersions = FileAssociationManager.Instance.GetFileVersionsByIDs(fileIterationIDs);

                // Only the first returned version is shown.
                return new FileVerticalGridBoundObject(new FileVersionExplorerObject((FileVersion)fileVersions[0]));
            }
            // Any other object type gets no grid content.
            return null;
        }
    }
}
