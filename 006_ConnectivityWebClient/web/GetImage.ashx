<%@ WebHandler Language="C#" Class="GetImage" %>
using System;
using System.IO;
using System.Web;

using Connectivity.WebClient.Framework;

/// <summary>
/// Images of the pages: the header's banner (asked for without a file, item or colour), which is
/// the header graphic the administrator chose for the signed-in vault, if any; and the thumbnails
/// and category glyphs. Otherwise the named default image (DefaultImg, from the images folder),
/// as the server keeps no thumbnails or glyphs.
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
        bool banner = context.Request.QueryString["fileid"] == null && context.Request.QueryString["itemid"] == null
            && context.Request.QueryString["colorindex"] == null;
        string graphic = banner ? new ConfigMgr().GetConfigNodeStringByNodeName("HeaderGraphic", ConfigType.ConfigModule) : null;
        if (graphic != null && File.Exists(graphic))
            path = graphic;
        context.Response.ContentType = MimeMapping.GetMimeMapping(path);
        context.Response.Cache.SetCacheability(banner ? HttpCacheability.NoCache : HttpCacheability.Public);
        context.Response.TransmitFile(path);
    }
}
