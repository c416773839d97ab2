using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Web;
using System.Web.UI;

using Autodesk.Connectivity.WebServicesTools;

namespace Connectivity.WebClient.Framework
{
    public enum IconType
    {
        Error,
        Information
    }

    public enum SecurityExCode
    {
        ENOUSERCREDENTIALS = 304,
        NoAdminRights = 20001,
        // the administration pages refuse other users under these names too: one refusal, one message
        ADMIN_ROLE_REQUIRED = NoAdminRights,
        NoConfigurePermission = NoAdminRights,
        AdministratorOnly = 20004,
        UserNoItemPermission,
        NoWebFilesPermission,
        ErrHasNoPermissionView,
        ErrItemViewNoSupport,
        ErrReleaseRevisionNotExist,
        UserNoFilePermission,
        AccessDeniedOnlyReleaseFile,
        ERR_ITEM_DISABLED,
        ERR_FILE_DISABLED
    }

    public enum ItemExCode
    {
        Search = 13001,
        Error_Operation_Missing_Param = 21001,
        EX_InvalidItemIterationId,
        EX_InvalidItemIdentity,
        ITEM_FILEATTACHMENT_INVALIDFILEITERATIONID,
        ParameterNotSpecified,
        BoMRowHasNoAttachment
    }

    public enum FileExCode
    {
        EX_InvalidFileIdentity = 22001,
        FILE_INVALIDFILEID,
        IterationIdRequired,
        FileOperationFail_RecycleBinNotEnabled
    }

    /// <summary>An error of the web client, identified by its code.</summary>
    public class ExplorerException : Exception
    {
        /// <summary>The page the user is offered to go to after the message.</summary>
        public enum RedirectIndex
        {
            Back,
            ItemDetails,
            History,
            MasterPage,
            AdvancedSearch,
            EntityList,
            Desktop
        }

        public ExplorerException(int code)
            : this(code, false)
        {
        }

        /// <summary>fromLogin: the error happened on the way from the logon page.</summary>
        public ExplorerException(int code, bool fromLogin)
            : base(ExplorerExceptionParser.GetMessage(code))
        {
            Code = code;
            FromLogin = fromLogin;
            RedirectToPage = RedirectIndex.Back;
        }

        public int Code { get; private set; }
        public bool FromLogin { get; private set; }
        public RedirectIndex RedirectToPage { get; set; }
    }

    /// <summary>The messages of error codes and exceptions.</summary>
    public static class ExplorerExceptionParser
    {
        /// <summary>The texts of the codes that the resources (ERRMESSAGE_code) have none for.</summary>
        private static readonly Dictionary<int, string> s_messages = new Dictionary<int, string>
        {
            { (int)SecurityExCode.NoAdminRights, "Only an administrator can do this." },
            { (int)SecurityExCode.AdministratorOnly, "This page is for administrators only." },
            { (int)SecurityExCode.UserNoItemPermission, "You have no permission to see items." },
            { (int)SecurityExCode.NoWebFilesPermission, "Files are not shown in the web client of this vault." },
            { (int)SecurityExCode.ErrHasNoPermissionView, "You have no permission to see this." },
            { (int)SecurityExCode.ErrItemViewNoSupport, "Items are not supported by this server." },
            { (int)SecurityExCode.ErrReleaseRevisionNotExist, "There is no released revision." },
            { (int)SecurityExCode.UserNoFilePermission, "You have no permission to see files." },
            { (int)SecurityExCode.AccessDeniedOnlyReleaseFile, "Only released files may be shown." },
            { (int)SecurityExCode.ERR_ITEM_DISABLED, "Items are turned off for this vault." },
            { (int)SecurityExCode.ERR_FILE_DISABLED, "Files are turned off for this vault." },
            { (int)ItemExCode.Error_Operation_Missing_Param, "A parameter of the operation is missing." },
            { (int)ItemExCode.EX_InvalidItemIterationId, "The item revision is not valid." },
            { (int)ItemExCode.EX_InvalidItemIdentity, "The item is not valid." },
            { (int)ItemExCode.ITEM_FILEATTACHMENT_INVALIDFILEITERATIONID, "The attached file is not valid." },
            { (int)ItemExCode.ParameterNotSpecified, "A parameter is not specified." },
            { (int)ItemExCode.BoMRowHasNoAttachment, "This bill of materials row has no attachment." },
            { (int)FileExCode.EX_InvalidFileIdentity, "The file is not valid." },
            { (int)FileExCode.FILE_INVALIDFILEID, "The file id is not valid." },
            { (int)FileExCode.IterationIdRequired, "A file version must be given." },
            { (int)FileExCode.FileOperationFail_RecycleBinNotEnabled, "The recycle bin is not enabled." }
        };

        public static string GetMessage(int code)
        {
            string text = Application.ResourceUtil.ResourceUtility.GetString("ERRMESSAGE_" + code.ToString(CultureInfo.InvariantCulture));
            if (!string.IsNullOrEmpty(text))
                return text;
            return s_messages.TryGetValue(code, out text) ? text : "Error " + code + ".";
        }

        /// <summary>
        /// The message of an exception: that of the web client's error or the server's error it
        /// carries, looking through the inner exceptions, otherwise its own.
        /// </summary>
        public static string GetMessage(Exception ex)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is ExplorerException || new WebServiceErrorInfo(e).IsWebServiceError)
                    return e.Message;
            }
            return ex.Message;
        }
    }

    /// <summary>Shows messages: as a message page, or as an alert on the current page.</summary>
    public static class ExplorerMessageBox
    {
        private static string IconKey(IconType icon)
        {
            return icon == IconType.Error ? "ICON_NAME_ERROR" : "ICON_NAME_INFO";
        }

        /// <summary>Shows the message page for the exception.</summary>
        public static void Show(Exception ex)
        {
            Show(ex, string.Empty, IconType.Error);
        }

        /// <summary>Shows the message page for the exception, with more text after its message.</summary>
        public static void Show(Exception ex, string additionalText, IconType icon)
        {
            if (ex is ThreadAbortException)
                return;
            string message = ExplorerExceptionParser.GetMessage(ex);
            if (!string.IsNullOrEmpty(additionalText))
                message += " " + additionalText;
            ShowPage(message, icon);
        }

        /// <summary>Shows the message page without a way back.</summary>
        public static void ShowWithoutBack(Exception ex)
        {
            if (ex is ThreadAbortException)
                return;
            HttpContext.Current.Response.Redirect("~/FileNotFound.aspx?error=" + HttpUtility.UrlEncode(ExplorerExceptionParser.GetMessage(ex)));
        }

        /// <summary>Goes to the message page with the message and icon given, encoded twice: the page decodes its value once more.</summary>
        public static void ShowPage(string message, IconType icon)
        {
            HttpContext.Current.Response.Redirect("~/InfoForm.aspx?msg=" + HttpUtility.UrlEncode(HttpUtility.UrlEncode(message)) + "&icon=" + IconKey(icon));
        }

        /// <summary>Shows the message as an alert on the current page, then closes its window if asked.</summary>
        public static void ShowDialog(string message, bool closeWindow)
        {
            var page = HttpContext.Current.Handler as Page;
            if (page == null)
                return;
            string script = "alert(" + HttpUtility.JavaScriptStringEncode(message, true) + ");" + (closeWindow ? "window.close();" : string.Empty);
            page.ClientScript.RegisterStartupScript(typeof(ExplorerMessageBox), "message", script, true);
        }

        /// <summary>The message of an exception, with its details in additionalInformation.</summary>
        public static string GetErrorMessage(Exception ex, ref string additionalInformation)
        {
            additionalInformation = ex.GetType().FullName;
            return ExplorerExceptionParser.GetMessage(ex);
        }
    }
}
