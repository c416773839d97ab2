using System.Collections.Generic;

using Autodesk.Connectivity.WebServices;
using Connectivity.Application.VaultBase;
using Connectivity.Explorer.Framework;

namespace Connectivity.Explorer.Item
{
    /// <summary>A DWF watermark definition, as the explorer lists it.</summary>
    public class WatermarkingParameterExplorerObject : IExplorerObject
    {
        public WatermarkingParameterExplorerObject(WatermarkingParameter parameter)
        {
            WatermarkingParameter = parameter;
        }

        /// <summary>
        /// The definition as given is kept; Name and ContainedObject both read from it.
        /// </summary>
        public WatermarkingParameter WatermarkingParameter { get; private set; }

        public string Name
        {
            // The list shows the definition's Text as its name.
            get { return WatermarkingParameter.Text; }
        }

        public object ContainedObject
        {
            get { return WatermarkingParameter; }
        }

        public void RefreshState()
        {
        }

        public ImageInfo GetImage()
        {
            // No image is given for these rows.
            return null;
        }
    }

    /// <summary>The DWF watermark definitions of the vault.</summary>
    public class DWFWatermarkList : List<WatermarkingParameterExplorerObject>
    {
    }
}
