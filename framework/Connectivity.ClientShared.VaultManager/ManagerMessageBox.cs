using System;
using System.Collections;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using Autodesk.Connectivity.WebServicesTools;
using Autodesk.DataManagement.Client.Framework.Forms.Currency;
using Connectivity.Common;
using Connectivity.Core.Exceptions;

namespace Connectivity.ClientShared.VaultManager
{
    /// <summary>
    /// The message boxes of the vault management applications, and their log: every message and
    /// error shown is also written to the log that the section connectivity.server.common/logging
    /// of the program's configuration names.
    /// </summary>
    public static class ManagerMessageBox
    {
        private const string LogSection = "connectivity.server.common/logging";

        public static string MessageTitle { get; set; }

        public static void Show(Exception ex)
        {
            WriteLine(ex.ToString());
            MessageBox.Show(Owner, ParseErrorMessage(ex), MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void Show(string message)
        {
            Show(message, ButtonConfiguration.OK, false);
        }

        /// <summary>Shows the message with the buttons given, as an error when isError is set.</summary>
        public static DialogResult Show(string message, ButtonConfiguration buttons, bool isError = false)
        {
            WriteLine(message);
            return MessageBox.Show(Owner, message, MessageTitle,
                buttons == ButtonConfiguration.YesNo ? MessageBoxButtons.YesNo : MessageBoxButtons.OK,
                isError ? MessageBoxIcon.Error : buttons == ButtonConfiguration.YesNo ? MessageBoxIcon.Question : MessageBoxIcon.Information);
        }

        /// <summary>
        /// The error code an exception carries: the server's, from a SOAP fault, or an encoded
        /// error's, looking through the inner exceptions; -1 when there is none.
        /// </summary>
        public static int ParseErrorCode(Exception ex)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                var info = new WebServiceErrorInfo(e);
                if (info.IsWebServiceError)
                    return info.ErrorCode;
                var encodable = e as EncodableException;
                if (encodable != null)
                    return Convert.ToInt32(encodable.Code, CultureInfo.InvariantCulture);
            }
            return -1;
        }

        /// <summary>
        /// The message to show for an exception: that of the server's error or encoded error it
        /// carries, otherwise its own.
        /// </summary>
        public static string ParseErrorMessage(Exception ex)
        {
            if (ex == null)
                return string.Empty;
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (new WebServiceErrorInfo(e).IsWebServiceError || e is EncodableException)
                    return e.Message;
            }
            return ex.Message;
        }

        /// <summary>Adds a line to today's log file.</summary>
        public static void WriteLine(string line)
        {
            try
            {
                var settings = ConfigurationManager.GetSection(LogSection) as IDictionary;
                if (settings == null)
                    return;
                string file = (string)settings["basefilename"]
                    + DateTime.Now.ToString((string)settings["dateformat"], DateTimeFormatInfo.InvariantInfo)
                    + (string)settings["logfileextension"];
                string folder = Path.GetDirectoryName(Path.GetFullPath(file));
                Directory.CreateDirectory(folder);
                File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + line + Environment.NewLine);
            }
            catch (Exception)
            {
                // the log must never stop what is being logged
            }
        }

        internal static IWin32Window Owner
        {
            get
            {
                Form main = CommonApp.Instance != null ? CommonApp.Instance.MainForm : null;
                return main != null && main.Visible ? main : null;
            }
        }
    }

    /// <summary>The vault connections of a vault management application.</summary>
    public class VaultConnectionManager
    {
    }
}
