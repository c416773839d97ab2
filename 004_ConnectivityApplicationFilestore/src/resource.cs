using System.Reflection;
using Connectivity.Common;

namespace Connectivity.Application.FilestoreConsole
{
    /// <summary>
    /// This class provides methods to get the string resources and dialogs.
    /// </summary>
    public sealed class Resource
    {
        /// <summary>
        /// Publishes a ResourceUtil instance for this assembly.
        /// </summary>
        public static ResourceUtil ResourceUtil
        {
            get { return m_resourceUtil; }
        }

        private Resource()
        { }

        // Resource Util instance available in all non-UI classes.
        private static ResourceUtil m_resourceUtil = new ResourceUtil("Connectivity.Application.FilestoreConsole.Strings", Assembly.GetExecutingAssembly());
    }
}
