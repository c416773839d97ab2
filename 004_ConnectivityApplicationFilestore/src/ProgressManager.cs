using System;
using System.Windows.Forms;
using System.Drawing;

using Connectivity.Common;
using Connectivity.ClientShared.VaultManager;

namespace Connectivity.Application.FilestoreConsole
{
    #region ProgressManager Class
    /// <summary>
    /// This class provides a singleton instance to manage progress bar for all threads.
    /// </summary>
    public class ProgressManager
    {
        #region Fields
        CommonProgressDlg m_progressBar;

        static ProgressManager m_instance = null;

        string m_progressBarTitle;
        string m_progressBarMsg1 = string.Empty;
        /// <summary>
        /// Message fields start empty and hold trimmed text, never null, so they can be formatted
        /// without null checks.
        /// </summary>
        string m_progressBarMsg2 = string.Empty;
        string m_progressBarMsg3 = string.Empty;
        string m_headerLine = "==================================================================";
        #endregion

        #region Construction
        //Managed code use this private ctor internally to prevent instance being created outside the class.
        ProgressManager() { }
        #endregion

        #region Properties

		//Gives access to the actual progress form and its controls.
		internal CommonProgressDlg ProgressDlg
		{
			// Null until InitProgressBar is called and again after DestroyProgressBar;
			// ProgressCommand.Execute needs it to be set.
			get { return m_progressBar; }
		}

        #region Getter: Instance
        public static ProgressManager Instance
        {
            get
            {
                // Lazy creation without a lock; the first access must happen on one thread before
                // workers share the instance.
                if (null == m_instance)
                {
                    m_instance = new ProgressManager();
                }
                return m_instance;
            }
        }
        #endregion

        #region ProgressBarTitle Getter/Setter
        public string ProgressBarTitle
        {
            get
            {
                return GetFormatedString(m_progressBarTitle);
            }
            set
            {
                // Stored trimmed and read back trimmed, so setting null reads back as an empty
                // string.
                m_progressBarTitle = GetFormatedString(value);
            }
        }
        #endregion


        #region ProressBarMsg1 Getter/Setter
        public string ProgressBarMsg1
        {
            get
            {
                return GetFormatedString(m_progressBarMsg1);
            }
            set
            {
                m_progressBarMsg1 = GetFormatedString(value);
            }
        }
        #endregion

        #region ProgressBarMsg2 Getter/Setter
        public string ProgressBarMsg2
        {
            get
            {
                return GetFormatedString(m_progressBarMsg2);
            }
            set
            {
                m_progressBarMsg2 = GetFormatedString(value);
            }
        }
        #endregion

        #region ProgressBarMsg3 Getter/Setter
        public string ProgressBarMsg3
        {
            get
            {
                return GetFormatedString(m_progressBarMsg3);
            }
            set
            {
                m_progressBarMsg3 = GetFormatedString(value);
            }
        }
        #endregion

        //Get the managed application instance
        private Form MainForm
        {
            get { return CommonApp.Instance.MainForm; }
        }

        #endregion

        #region Methods

        #region Public Methods

        #region InitProgressBar
        /// <summary>
        /// Initialize the shared progress stuff.
        /// </summary>
        /// <param name="title">The Title of the progress bar</param>
        /// <param name="message">The Message of the progress bar</param>
        /// <remarks>
        /// You should call DestroyProgressBar() when progress bar is hidden.
        /// </remarks>
        public void InitProgressBar(string title, string message)
        {
            ProgressBarTitle = title;
            ProgressBarMsg1 = message;

            // The header is logged on every call, even when a dialog already exists; in that case
            // the existing dialog keeps its old title and message.
            LogHeader();

            //Initialize the progress window 
            if ( null == m_progressBar)
            {
                m_progressBar = new CommonProgressDlg(ProgressBarTitle, 
                    ProgressBarMsg1);
                m_progressBar.AllowCancel = false;
                if (m_progressBar.Owner == null)
                {
                    if (this.MainForm != null)
                    {
                        m_progressBar.Owner = this.MainForm;
                    }
                    else // No main form, show progress bar at the center of the screen
                    {
                        m_progressBar.TopMost = true;
                        Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
                        Point location = workingArea.Location;
                        // Moves to the centre of the working area and then back by half the dialog
                        // size, so the dialog is centred, e.g. 1920x1040 with 400x150 gives
                        // (760,445).
                        location.Offset(workingArea.Width / 2, workingArea.Height / 2);
                        location.Offset(-m_progressBar.Width / 2, -m_progressBar.Height / 2);
                        // Manual start position is needed, or the form ignores Location when it is
                        // shown.
                        m_progressBar.StartPosition = FormStartPosition.Manual;
                        m_progressBar.Location = location;
                    }
                }
            }
        }
        #endregion

        #region DestroyProgressBar
        /// <summary>
        /// Destroy the progress bar
        /// </summary>
        public void DestroyProgressBar()
        {
            if(null == m_progressBar)
            {
                return;
            }

            // Close progress bar
            m_progressBar.Close();

            // Release managed resource
            m_progressBar = null;
        }
        #endregion
        #endregion

        #region Private Methods

        #region GetFormatedString
        /// <summary>
        /// Return a trimmed string, or an empty string for null
        /// </summary>
        /// <param name="value">The value to format</param>
        /// <returns>A formated string</returns>
        private string GetFormatedString(string value)
        {
            if (value != null)
            {
                return value.Trim();
            }
            return string.Empty;
        }
        #endregion


        #region LogHeader
        private void LogHeader()
        {
            LogMessage(m_headerLine);
            LogMessage(String.Format("{0}: {1}", ProgressBarTitle.ToUpper(), ProgressBarMsg1));
            LogMessage(m_headerLine);
        }
        #endregion

        #region LogMessage
        public void LogMessage(string logMsg)
        {
            if ( logMsg == null || logMsg.Length == 0 )
            {
                return;
            }

            // Locks on the ManagerMessageBox type so that log writes from the worker and UI
            // threads do not interleave; failures while logging are ignored.
            lock (typeof(ManagerMessageBox))
            {
                try
                {
                    ManagerMessageBox.WriteLine(logMsg);
                }
                catch
                {
                }
            }
        }
        #endregion

        #endregion
        #endregion
    }
    #endregion
}
