using System;

using Connectivity.Core.Util;

namespace Connectivity.Application.FilestoreConsole
{
    #region ProgressCommand Class
    /// <summary>
    /// This abstract base class provides *Template* that can display progress when 
    /// *Doing* somthing, like install, partial install etc.
    /// </summary>
    public abstract class ProgressCommand
    {
        #region Fields
        private OnProgressDelegate m_onProgressDelegate;
        System.Exception m_exception;
        ProgressManager m_prMgr = ProgressManager.Instance;
        #endregion

        #region Construction
        /// <summary>
        /// Setting the shared Msg2 at construction overwrites whatever the previous command left
        /// there.
        /// </summary>
        protected ProgressCommand(string msg)
        {
            //Basic information for progress bar.
            m_prMgr.ProgressBarMsg2 = msg;

            //Set delegate of progress event
            m_onProgressDelegate = new OnProgressDelegate(UpdateProgress);
        }
        #endregion

        #region Properties

        public OnProgressDelegate PBarUpdateDelegate
        {
            get
            {
                return m_onProgressDelegate;
            }
        }

        #endregion

        #region Methods

        #region Execute:
        /// <summary>
        /// Do the *Template*
        /// </summary>
        public void Execute()
        {
            m_exception = null;

            // Handlers are attached for each run and removed in finally, so a reused dialog never
            // runs an earlier command's work.
            m_prMgr.ProgressDlg.DoWork += new System.ComponentModel.DoWorkEventHandler(OnSafeExecute);
            m_prMgr.ProgressDlg.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(OnComplete);

            try
            {
                // Run progress bar as modal dialog
                m_prMgr.ProgressDlg.ShowDialog();
            }
            finally
            {
                m_prMgr.ProgressDlg.DoWork -= new System.ComponentModel.DoWorkEventHandler(OnSafeExecute);
                m_prMgr.ProgressDlg.RunWorkerCompleted -= new System.ComponentModel.RunWorkerCompletedEventHandler(OnComplete);
            }

            // Throw exception to caller.
            if (m_exception != null)
            {
                // Rethrowing here loses the worker's original stack trace.
                throw m_exception;
            }
        }
        #endregion

        #region OnSafeExecute
        /// <summary>
        /// This method will be called by Background Worker of the progress bar.
        /// All exceptions will be trapped in this method.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">DoWorkEventArgs Object</param>
        private void OnSafeExecute(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            //The task that runs in a separated thread is created by CommonProgressDlg internally.
            try
            {
                OnExecute();
            }
            catch (System.Exception exception)
            {
                // Exceptions are captured instead of thrown, so the worker ends normally and the
                // error is raised again on the caller's thread by Execute.
                m_exception = exception;
            }
        }
        #endregion

        #region OnComplete
        private void OnComplete(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // Errors seen by the worker itself are already captured in OnSafeExecute; this
                // keeps any error the worker reports on its own.
                m_exception = e.Error;
            }
        }
        #endregion

        #region OnExecute
        /// <summary>
        /// Should be override by Derived classes, so that it can do something.
        /// </summary>
        protected abstract void OnExecute();
        #endregion

        #region UpdateProgress
        public void UpdateProgress(Connectivity.Core.Util.Progress progress)
        {
            if (progress == null)
            {
                return;
            }

            // Bad input, ignore...
            if (progress.Total <= 0)
            {
                return;
            }

            //If this is a Progress Message, udpate progress bar message too.
            if (progress is ProgressStateWithMsg)
            {
                m_prMgr.ProgressBarMsg2 = ((ProgressStateWithMsg)progress).ProgressMsg;
            }

            m_prMgr.ProgressBarMsg3 = string.Format("{0}/{1}",
                progress.Current.ToString(), progress.Total.ToString());

            LogMessage(m_prMgr);

            // Percentage is computed in integers, e.g. 7 of 9 gives 77; Current times 100 can
            // overflow if Current is above int.MaxValue/100.
            m_prMgr.ProgressDlg.ReportProgress(((progress.Current) * 100) / progress.Total,
                m_prMgr.ProgressBarTitle, m_prMgr.ProgressBarMsg1,
                m_prMgr.ProgressBarMsg2, m_prMgr.ProgressBarMsg3);
        }


        /// <summary>
        /// Override to change or suppress the line logged for each progress update.
        /// </summary>
        protected virtual void LogMessage(ProgressManager progressManager)
        {
            progressManager.LogMessage(
                String.Format("{0} {1}", progressManager.ProgressBarMsg2, progressManager.ProgressBarMsg3));
        }
        #endregion
        #endregion
    }
    #endregion
}
