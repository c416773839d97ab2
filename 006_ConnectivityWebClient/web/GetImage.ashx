<%@ WebHandler Language="C#" Class="GetImage" %>
using System;
using System.IO;
using System.Web;

/// <summary>
/// Images of the pages: the banner, and the thumbnails and category glyphs, which are the named
/// default image (DefaultImg, from the images folder) since the server keeps none of them.
/// </summary>
public class GetImage : IHttpHandler
{
    public bool IsReusable
    {
        get { return true; }
    }

    public void ProcessRequest(HttpContext context)
    {
        string name = Path.GetFileName(context.Request.QueryString["DefaultImg"] ?? string.Empty);
        string path = context.Server.MapPath("~/images/" + name);
        if (name.Length == 0 || !File.Exists(path))
        {
            context.Response.StatusCode = 404;
            return;
        }
        context.Response.ContentType = MimeMapping.GetMimeMapping(path);
        context.Response.Cache.SetCacheability(HttpCacheability.Public);
        context.Response.TransmitFile(path);
    }
}
