namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// Provides access to the application's string resources.
    /// </summary>
    public class ResourceUtil
    {
        /// <summary>
        /// One shared instance for the whole application, made once when the type is first used.
        /// </summary>
        private static Connectivity.WebClient.Framework.ResourceUtil m_resourceUtil = new Connectivity.WebClient.Framework.ResourceUtil("Resource");

        public static Connectivity.WebClient.Framework.ResourceUtil ResourceUtility
        {
            get { return m_resourceUtil; }
        }
    }
}
