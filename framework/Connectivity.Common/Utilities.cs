using System;
using System.IO;

namespace Connectivity.Common
{
    public static class Utilities
    {
        /// <summary>Whether a file name is of a visualization file (DWF or DWFx), which a viewer shows.</summary>
        public static bool CheckForVisualizationFileExtension(string fileName)
        {
            string extension = Path.GetExtension(fileName ?? string.Empty);
            return string.Equals(extension, ".dwf", StringComparison.OrdinalIgnoreCase) || string.Equals(extension, ".dwfx", StringComparison.OrdinalIgnoreCase);
        }
    }
}
