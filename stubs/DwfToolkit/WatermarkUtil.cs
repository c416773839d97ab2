// Stand-in for the DWF toolkit that the web client's WatermarkUtil wraps to stamp a watermark on a
// DWF. The toolkit is not available here, so no watermark can be drawn: WatermarkDWFFile says so
// by returning false, and the callers then send the DWF as it is.
namespace Connectivity.WebClient.Framework
{
    public static class WatermarkUtil
    {
        /// <summary>The watermark an item's lifecycle state asks for.</summary>
        public class WMParameters
        {
            public string Text { get; set; }
        }

        /// <summary>A DWF to stamp and the watermark to stamp on it.</summary>
        public class DWFInputFile
        {
            public DWFInputFile()
            {
            }

            public DWFInputFile(string path, WMParameters parameters)
            {
                Path = path;
                Parameters = parameters;
            }

            public string Path { get; private set; }
            public WMParameters Parameters { get; private set; }
        }

        /// <summary>Writes the watermarked DWF to outputPath; false when it could not.</summary>
        public static bool WatermarkDWFFile(DWFInputFile input, string outputPath)
        {
            return false;
        }
    }
}
