/*
 * Base user control that gives pages typed access to the hosting BasePage, theme colors with
 * print-view fallbacks, and a file download. The download streams either a local FileStream or a
 * server-side file version into the HTTP response. Both public DownloadFileAsResponse overloads
 * feed one private method. That method sets the content type, length and disposition headers, then
 * writes the body in chunks and flushes after each one.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using Connectivity.Services.Document;
using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
public class BaseUserControl : System.Web.UI.UserControl
{
    public BaseUserControl()
    {
    
    }

    #region Testing Code
    public void Test()
    {
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Null when the control sits on a page that is not a BasePage; the members below dereference
    /// it without checking.
    /// </summary>
    public BasePage BasePage
    {
        get
        {
            BasePage p = this.Page as BasePage;
            return p;
        }
    }

    public string TextColor
    {
        get
        {
            // Print view always uses black text regardless of theme; a missing TextColor theme
            // node also falls back to 000000.
            if (Framework.GenericUtil.IsPrintView())
            {
                return "000000";
            }
            string backForeColor = this.BasePage.ConfigMgrCommon.GetConfigNodeStringByNodeName("TextColor", ConfigType.Theme);
            if (backForeColor == null)
            {
                backForeColor = "000000";
            }
            return backForeColor;
        }
    }

    public string BackgroundColor
    {
        get
        {
            // Print view forces a white background; a missing BackgroundColor theme node also
            // yields FFFFFF.
            if (Framework.GenericUtil.IsPrintView())
            {
                return "FFFFFF";
            }
            string backColor = this.BasePage.ConfigMgrCommon.GetConfigNodeStringByNodeName("BackgroundColor", ConfigType.Theme);
            if (backColor == null)
            {
                backColor = "FFFFFF";
            }
            return backColor;
        }
    }

    #endregion Public Properties

    #region File Download Methods
    private string GetContentDisposition(string contentType)
    {
        // Any browser whose reported name contains safari gets an attachment, whatever the content
        // type.
        string userAgent = this.Request.Browser.Browser.ToLower();
        if (userAgent.Contains("safari"))
        {
            return "attachment"; //bug in safari, byte length is not right for pdf ane dwf and can not prompt a page to open
        }
        // Only the DWF and PDF content types are shown inline; every other type is sent as an
        // attachment.
        switch (contentType)
        {
            case "drawing/x-dwf":
            case "application/pdf":
                return "inline"; //whether browser can read thsi file or not
            default:
                return "attachment";
        }
    }

    /// <summary>
    /// Download a file as a response
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="stream"></param>
    public void DownloadFileAsResponse(string fileName, FileStream stream)
    {
        // The null FileVersion makes the private overload take both the length and the bytes from
        // the stream.
        DownloadFileAsResponse(fileName, stream, null, false);
    }

    /// <summary>
    /// Download a file as a response
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="fileToView"></param>
    /// <param name="forceDownload"></param>
    public void DownloadFileAsResponse(string fileName, FileVersion fileToView, bool forceDownload)
    {
        // The null stream makes the private overload fetch a download ticket and read the file
        // from the file store in parts.
        DownloadFileAsResponse(fileName, null, fileToView, forceDownload);
    }
    
    /// <summary>
    /// Downloads file as a response.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="stream">The stream.</param>
    private void DownloadFileAsResponse(string fileName, FileStream stream, FileVersion fileToView, bool forceDownload)
    {
        // The length comes from the stream or from the version's recorded size, narrowed to int,
        // and drives both the Content-Length header and the loop below.
        int iFileSize;
        if (stream != null)
        {
            iFileSize = (int)stream.Length;
        }
        else
        {
            iFileSize = (int)fileToView.FileSize;

        }

        // Clearing first discards anything already buffered, so only the file bytes reach the
        // client.
        Response.Clear();
        try
        {
            string sContentType = FileUtil.GetContentType(fileName);
            Response.BufferOutput = true;
            Response.ContentType = sContentType;
            Response.AddHeader("Content-Length", iFileSize.ToString());


            string sContentDisposition = "attachment";

            if (!forceDownload)
            {
                sContentDisposition = GetContentDisposition(sContentType);
                if (sContentDisposition == "inline")
                {
                    // Inline responses also carry a filename* parameter holding the name
                    // percent-encoded as UTF-8, so a space becomes %20 there.
                    sContentDisposition = sContentDisposition + ";filename*=UTF-8''" + Uri.EscapeDataString(fileName);
                }
            }

            // The plain filename parameter is always appended with backslashes and double quotes
            // escaped, e.g. my"file.pdf becomes filename="my\"file.pdf".
            sContentDisposition = sContentDisposition + ";filename=\"" + fileName.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" ;
            Response.AddHeader("Content-Disposition", sContentDisposition);

            int iByteUsed = 0;
            byte[] byteBuffer = null;

            // A zero size skips the download ticket and sends headers only.
            if (iFileSize > 0)
            {
                Autodesk.Connectivity.WebServices.ByteArray downloadTicket = null;
                if(stream == null)
                {
                        // One ticket is requested for the single version id and reused for every
                        // part below.
                        downloadTicket = this.BasePage.VDFConnection.WebServiceManager.DocumentService.GetDownloadTicketsByFileIds(new long[] { fileToView.VersionId })[0];
                }

                while (iFileSize > 0)
                {
                    // At most 10485760 bytes are read per pass, so a 25000000-byte file goes out
                    // as 10485760, 10485760 and 4028480 bytes.
                    int iPartSize = iFileSize > 10485760 ? 10485760 : iFileSize;
                    byteBuffer = new byte[iPartSize];
                    if (stream != null)
                    {
                        stream.Read(byteBuffer, 0, iPartSize);
                    }
                    else
                    {
                        // The requested range is inclusive: the first 10485760-byte part asks for
                        // bytes 0 through 10485759, then iByteUsed advances to the next start.
                        byteBuffer = this.BasePage.VDFConnection.WebServiceManager.FilestoreService.DownloadFilePart(downloadTicket.Bytes, iByteUsed, iByteUsed + iPartSize - 1, true);
                        iByteUsed += iPartSize;
                    }
                    Response.OutputStream.Write(byteBuffer, 0, byteBuffer.Length);
                    // Flushing after each part sends it before the next part is fetched.
                    Response.Flush();

                    iFileSize -= iPartSize;
                }
            }
            else
            {
                Response.Flush();
            }
        }
        catch (Exception ex)
        {
            // Headers and buffered content set above are dropped before the exception goes back to
            // the caller.
            Response.Clear();
            Response.ClearContent();
            Response.ClearHeaders();
            throw ex;
        }
    }
    #endregion File Download Methods
}
}
