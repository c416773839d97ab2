using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Connectivity.Common
{
    /// <summary>
    /// A modal progress window that runs its DoWork handlers on a worker thread once it is shown,
    /// and closes when the work is done.
    /// </summary>
    public class CommonProgressDlg : Form, ICommonProgressReporter
    {
        private readonly BackgroundWorker m_worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        private readonly Label m_message1 = new Label { Dock = DockStyle.Top, Height = 20 };
        private readonly Label m_message2 = new Label { Dock = DockStyle.Top, Height = 20, AutoEllipsis = true };
        private readonly Label m_message3 = new Label { Dock = DockStyle.Top, Height = 20 };
        private readonly ProgressBar m_progress = new ProgressBar { Dock = DockStyle.Top, Height = 20 };
        private readonly Button m_cancel = new Button { Text = "Cancel", Anchor = AnchorStyles.Bottom | AnchorStyles.Right };

        public CommonProgressDlg(string title, string message)
        {
            Text = title;
            m_message1.Text = message;
            ClientSize = new Size(420, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ControlBox = false;
            ShowInTaskbar = false;
            Padding = new Padding(10);

            m_cancel.Location = new Point(ClientSize.Width - m_cancel.Width - 10, ClientSize.Height - m_cancel.Height - 10);
            m_cancel.Click += (sender, e) => m_worker.CancelAsync();
            Controls.Add(m_cancel);
            Controls.Add(m_message3);
            Controls.Add(m_progress);
            Controls.Add(m_message2);
            Controls.Add(m_message1);

            m_worker.DoWork += (sender, e) => { if (DoWork != null) DoWork(this, e); };
            m_worker.ProgressChanged += OnProgressChanged;
            m_worker.RunWorkerCompleted += (sender, e) =>
            {
                if (RunWorkerCompleted != null)
                    RunWorkerCompleted(this, e);
                Close();
            };
            Shown += (sender, e) => m_worker.RunWorkerAsync(Argument);
        }

        /// <summary>A progress window with three lines of text; with marquee its bar runs without telling how far the work is.</summary>
        public CommonProgressDlg(string title, string message1, string message2, string message3, bool marquee)
            : this(title, message1)
        {
            m_message2.Text = message2;
            m_message3.Text = message3;
            if (marquee)
                m_progress.Style = ProgressBarStyle.Marquee;
        }

        /// <summary>The argument the DoWork handlers get.</summary>
        public object Argument { get; set; }

        /// <summary>Runs on the worker thread.</summary>
        public event DoWorkEventHandler DoWork;

        /// <summary>Runs on the window's thread when the work is done, before the window closes.</summary>
        public event RunWorkerCompletedEventHandler RunWorkerCompleted;

        public bool AllowCancel
        {
            get { return m_cancel.Visible; }
            set { m_cancel.Visible = value; }
        }

        public bool CancellationPending
        {
            get { return m_worker.CancellationPending; }
        }

        /// <summary>Called from the worker: the percentage done and the texts to show.</summary>
        public void ReportProgress(int percent, string title, string message1, string message2, string message3)
        {
            m_worker.ReportProgress(Math.Max(0, Math.Min(100, percent)), new[] { title, message1, message2, message3 });
        }

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            m_progress.Value = e.ProgressPercentage;
            var texts = (string[])e.UserState;
            Text = texts[0];
            m_message1.Text = texts[1];
            m_message2.Text = texts[2];
            m_message3.Text = texts[3];
        }
    }

    /// <summary>What reports a worker's progress: the progress window it runs in.</summary>
    public interface ICommonProgressReporter
    {
    }
}
