using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Connectivity.Common
{
    /// <summary>
    /// The string resources of one assembly.
    /// </summary>
    public class ResourceUtil
    {
        private readonly ResourceManager m_resourceManager;

        public ResourceUtil(string baseName, Assembly assembly)
        {
            m_resourceManager = new ResourceManager(baseName, assembly);
        }

        /// <summary>The text of the key; the key itself when the resources have no such text.</summary>
        public string GetString(string key)
        {
            return GetString(key, false);
        }

        /// <summary>The text of the key; when there is none, null or the key as nullIfMissing says.</summary>
        public string GetString(string key, bool nullIfMissing)
        {
            string text = m_resourceManager.GetString(key, CultureInfo.CurrentUICulture);
            return text ?? (nullIfMissing ? null : key);
        }

        /// <summary>The text of the key with the arguments put in.</summary>
        public string Format(string key, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, GetString(key), args);
        }
    }

    public static class StringUtils
    {
        public static bool IsNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
