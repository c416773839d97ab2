using System;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Web;

namespace Connectivity.WebClient.Framework
{
    /// <summary>The web client's helpers for paths, cookies, print views and grids.</summary>
    public class GenericUtil
    {
        /// <summary>Whether the page is shown as a print preview (query preview=true).</summary>
        public static bool IsPrintView()
        {
            HttpContext context = HttpContext.Current;
            bool preview;
            return context != null && bool.TryParse(context.Request.QueryString["preview"], out preview) && preview;
        }

        /// <summary>The site's folder of images, as a URL path ending in "/".</summary>
        public static string GetImagePath()
        {
            return VirtualPathUtility.ToAbsolute("~/images/");
        }

        /// <summary>The folder the site keeps its data in (App_Data), ending in a separator.</summary>
        public static string GetCommonStorageRoot()
        {
            return Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data") + Path.DirectorySeparatorChar;
        }

        /// <summary>The folder of the web client's configuration files.</summary>
        public static string GetConfigPath()
        {
            return Path.Combine(GetCommonStorageRoot(), "Config");
        }

        /// <summary>The grid shows no panel of grouped columns above its rows.</summary>
        public static void GlobGridTopPanelText(Janus.Web.GridEX.GridEX grid)
        {
            grid.BuiltInTexts[Janus.Web.GridEX.GridEXBuiltInText.GroupByBoxInfo] = string.Empty;
        }

        /// <summary>Formats a grid's row before it is shown: without colours in a print view.</summary>
        public static void OnFormattingRow(object sender, Janus.Web.GridEX.RowLoadEventArgs e)
        {
            if (IsPrintView())
                e.Row.RowStyle.BackColor = System.Drawing.Color.White;
        }

        /// <summary>The value of a cookie of the client; defaultValue when there is none.</summary>
        public string GetCookie(string name, string defaultValue)
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies[name];
            return cookie != null ? HttpUtility.UrlDecode(cookie.Value) : defaultValue;
        }

        public string GetCookie(string name)
        {
            return GetCookie(name, string.Empty);
        }

        /// <summary>Keeps a value in a cookie of the client for this and later requests.</summary>
        public void SetCookie(string name, string value)
        {
            var cookie = new HttpCookie(name, HttpUtility.UrlEncode(value ?? string.Empty)) { Expires = DateTime.Now.AddYears(1) };
            HttpContext.Current.Response.Cookies.Set(cookie);
            HttpContext.Current.Request.Cookies.Set(cookie);
        }
    }

    /// <summary>
    /// The site's texts: the resources "Resources.classKey" built into this assembly (the class
    /// Resources.Resource of Resource.resx).
    /// </summary>
    public class ResourceUtil
    {
        private readonly ResourceManager m_resources;

        public ResourceUtil(string classKey)
        {
            m_resources = new ResourceManager("Resources." + classKey, typeof(ResourceUtil).Assembly);
        }

        public string GetString(string key)
        {
            return GetString(key, CultureInfo.CurrentUICulture);
        }

        /// <summary>The text of the key in the culture given; null when there is none.</summary>
        public string GetString(string key, CultureInfo culture)
        {
            return m_resources.GetString(key, culture);
        }
    }

    public static class LocaleUtil
    {
        /// <summary>
        /// The culture of the first language of an Accept-Language header ("de-DE,de;q=0.9");
        /// the invariant culture's English when there is none or it is unknown.
        /// </summary>
        public static CultureInfo GetCultureInfo(string acceptLanguage)
        {
            if (!string.IsNullOrEmpty(acceptLanguage))
            {
                string first = acceptLanguage.Split(',')[0].Split(';')[0].Trim();
                try
                {
                    return CultureInfo.CreateSpecificCulture(first);
                }
                catch (ArgumentException)
                {
                }
            }
            return CultureInfo.GetCultureInfo("en-US");
        }
    }

    /// <summary>A page that offers a print preview, and the form fields it posts to it.</summary>
    public interface IPrintPreviewConsumer
    {
        bool Enabled { get; }
        FormData[] GetFormData();
    }

    /// <summary>A form field that the print preview posts.</summary>
    public class FormData
    {
        public FormData(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }
}
