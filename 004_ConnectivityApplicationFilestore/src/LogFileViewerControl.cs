/*
 * Shows a log file in an embedded web browser as an explorer pane. The framework passes an object
 * to Activate. Only a LogFile is accepted: it is kept in m_logFile and loaded by navigating the
 * browser to its path, and Refresh reloads it the same way. When loading completes, the page
 * scrolls to the bottom so the newest entries show, unless the file is big. Context menu items
 * carry command objects in their Tag, and Find and SelectedText work on the loaded browser
 * document.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

using Connectivity.Explorer.Framework;
using Autodesk.Connectivity.WebServices;

using Connectivity.ClientShared.VaultManager;

namespace Connectivity.Application.FilestoreConsole
{
    /// <summary>
    /// One shared instance is used; the constructor is private, so callers go through Instance.
    /// </summary>
    public class LogFileViewerControl : UserControl, IExplorerControl
    {
        static LogFileViewerControl m_instance = null;
        /// <summary>
        /// Threshold in whole megabytes above which IsBig skips the auto-scroll.
        /// </summary>
        private const int BigSize = 10;  //MB
        private const long KB = 1024;
        private const long MB = 1024 * 1024;

        /// <summary>
        /// The file currently shown. It is null before the first Activate and after Deactivate, and
        /// while null, Find and Refresh do nothing.
        /// </summary>
        LogFile m_logFile = null;

        #region Constructor
        private LogFileViewerControl()
        {
            InitializeComponent();
        }
        #endregion
        #region Public static functions and properties

        /// <summary>
        /// Created on first access and reused afterwards, so every caller shares one control and
        /// one loaded file.
        /// </summary>
        static public LogFileViewerControl Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new LogFileViewerControl();
                }
                return m_instance;
            }
        }
        #endregion

        internal LogFile LogFile
        {
            get
            {
                return m_logFile;
            }
        }

        public string SelectedText
        {
            get
            {
                return GetSelectedText();
            }
        }

        /// <summary>
        /// Opens the browser's own find dialog by sending Ctrl+F as keystrokes. Focus must be set
        /// first so the keys reach the browser rather than another control.
        /// </summary>
        public void Find()
        {
            if (m_logFile != null && m_webBrowser.Document != null)
            {
                m_webBrowser.Focus();
                System.Windows.Forms.SendKeys.Send("^f");
            }
        }

        #region IExplorerControl Members

        Control IExplorerControl.Control
        {
            get { return this; }
        }

        /// <summary>
        /// Objects that are not a LogFile are ignored and leave the previous file in place.
        /// </summary>
        public void Activate(IExplorerObject activatedObject)
        {

            LogFile logFile = activatedObject as LogFile;

            if (logFile == null)
                return;

            m_logFile = logFile;

            m_titleBar.Title = m_logFile.FileName;
            // Stopping first cancels any load still in progress. The new load's completion then
            // triggers the scroll in m_webBrowser_DocumentCompleted.
            m_webBrowser.Stop();
            m_webBrowser.Navigate(m_logFile.FullPath, false);
        }

        public void Deactivate()
        {
            m_logFile = null;
        }

        /// <summary>
        /// This view offers no selection, selection provider, customizer or command providers, so
        /// these members return null and SetSelection does nothing.
        /// </summary>
        public ExplorerSelectionSet SelectionSet
        {
            get { return null; }
        }

        public ISelectionProvider SelectionProvider
        {
            get { return null; }
        }

        public void SetSelection(IExplorerObject selection, SetSelectionCallback callback)
        {
        }

        public ICustomizer Customizer
        {
            get { return null; }
        }

        public CommandProviderSet CommandProviders
        {
            get { return null; }
        }

        /// <summary>
        /// Reloads the current file so newly written entries appear; failures are shown in a
        /// message box instead of propagating.
        /// </summary>
        public override void Refresh()
        {
            try
            {
                if (m_logFile == null)
                    return;

                m_webBrowser.Stop();
                m_webBrowser.Navigate(m_logFile.FullPath, false);
            }
            catch (Exception ex)
            {
                ManagerMessageBox.Show(ex);
            }
        }

        #endregion

        #region UI Thingies

        /// <summary>
        /// Pairs each menu item with its command through Tag. All items share MenuItem_Click, which
        /// runs the command the clicked item carries.
        /// </summary>
        private void LogFileViewerControl_Load(object sender, EventArgs e)
        {
            m_exportMenuItem.Tag = new ExportLogFileCommand();
            m_copyMenuItem.Tag = new CopyLogFileTextCommand();
            m_goToFolderMenuItem.Tag = new GoToFolderCommand();
            m_findMenuItem.Tag = new LogFileFindCommand();

            m_exportMenuItem.Click += new EventHandler(MenuItem_Click);
            m_copyMenuItem.Click += new EventHandler(MenuItem_Click);
            m_goToFolderMenuItem.Click += new EventHandler(MenuItem_Click);
            m_findMenuItem.Click += new EventHandler(MenuItem_Click);
        }

        private void MenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            ExplorerCommand explorerCommand = menuItem.Tag as ExplorerCommand;

            if (explorerCommand != null)
                explorerCommand.Execute();
        }

        /// <summary>
        /// Reads the selection through late-bound calls on the DOM document: the selection
        /// property, then createRange, then the range's text. A null at any step, or any exception,
        /// yields an empty string.
        /// </summary>
        private string GetSelectedText()
        {
            try
            {
                if (m_webBrowser.Document == null || m_webBrowser.Document.DomDocument == null)
                    return string.Empty;                
                object document = m_webBrowser.Document.DomDocument;
                Type type = document.GetType();
                object selection = type.InvokeMember("selection", BindingFlags.GetProperty, null, document, null);
                if (selection == null)
                    return string.Empty;
                object range = selection.GetType().InvokeMember("createRange", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, selection, null);
                if (range != null)
                {
                    object retVal = range.GetType().InvokeMember("text", BindingFlags.GetProperty, null, range, null);
                    return retVal != null ? retVal.ToString() : string.Empty;
                }
                else
                    return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        private void m_webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            MoveToLatestLogPosition();
        }

        /// <summary>
        /// Scrolls to the bottom of the page, using the larger of the body element's scrollHeight
        /// and its scroll rectangle height. Errors are swallowed, so a failed scroll leaves the
        /// view where it was.
        /// </summary>
        private void MoveToLatestLogPosition()
        {
            try
            {
                if (IsBig())
                    return;
            
                if (m_webBrowser.Document == null || m_webBrowser.Document.Body == null)
                    return;
                
                Rectangle bodyRect = m_webBrowser.Document.Body.ScrollRectangle;
                object body = m_webBrowser.Document.Body.DomElement;
                object doc = m_webBrowser.Document.DomDocument;
                object html = doc.GetType().InvokeMember("documentElement", BindingFlags.GetProperty, null, doc, null);
                int childScrollHeight = (int)body.GetType().InvokeMember("scrollHeight", BindingFlags.GetProperty, null, body, null);
                int currentHeight = Math.Max(childScrollHeight, bodyRect.Height);
                currentHeight = Math.Max(childScrollHeight, currentHeight);
                m_webBrowser.Document.Window.ScrollTo(0, currentHeight);
            }
            catch{}
        }

        /// <summary>
        /// Integer division rounds the size down to whole megabytes, so a file counts as big only
        /// from 11 MB. For example, 10.5 MB gives 10, which is not above BigSize, so that file
        /// still scrolls.
        /// </summary>
        bool IsBig()
        {
            if (m_logFile.FileSize < MB)
                return false;
            return ((m_logFile.FileSize / MB) > BigSize);
        }

        /// <summary>
        /// Before the menu shows, each command fills a CommandState through the ref parameter, and
        /// the item's visibility and enabled flag are copied from it.
        /// </summary>
        private void m_contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            foreach (ToolStripMenuItem menuItem in m_contextMenuStrip.Items)
            {
                ExplorerCommand explorerCommand = menuItem.Tag as ExplorerCommand;

                if (explorerCommand == null)
                    menuItem.Visible = false;

                ExplorerCommand.CommandState state = new ExplorerCommand.CommandState();
                explorerCommand.Update(ref state, true);

                menuItem.Visible = state.Visible;
                menuItem.Enabled = state.Enabled;
            }
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Clean up resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// InitializeComponent()
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogFileViewerControl));
            this.m_contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_exportMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_goToFolderMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_copyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_titleBar = new Connectivity.Explorer.Framework.TitleBar();
            this.m_webBrowser = new System.Windows.Forms.WebBrowser();
            this.m_findMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_contextMenuStrip
            // 
            this.m_contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_exportMenuItem,
            this.m_goToFolderMenuItem,
            this.m_copyMenuItem,
            this.m_findMenuItem});
            this.m_contextMenuStrip.Name = "m_contextMenuStrip";
            resources.ApplyResources(this.m_contextMenuStrip, "m_contextMenuStrip");
            this.m_contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.m_contextMenuStrip_Opening);
            // 
            // m_exportMenuItem
            // 
            this.m_exportMenuItem.Name = "m_exportMenuItem";
            resources.ApplyResources(this.m_exportMenuItem, "m_exportMenuItem");
            // 
            // m_goToFolderMenuItem
            // 
            this.m_goToFolderMenuItem.Name = "m_goToFolderMenuItem";
            resources.ApplyResources(this.m_goToFolderMenuItem, "m_goToFolderMenuItem");
            // 
            // m_copyMenuItem
            // 
            this.m_copyMenuItem.Name = "m_copyMenuItem";
            resources.ApplyResources(this.m_copyMenuItem, "m_copyMenuItem");
            // 
            // m_titleBar
            // 
            this.m_titleBar.Active = false;
            resources.ApplyResources(this.m_titleBar, "m_titleBar");
            this.m_titleBar.ImageFunc = null;
            this.m_titleBar.Name = "m_titleBar";
            this.m_titleBar.Title = "";
            this.m_titleBar.ToolTip = "";
            // 
            // m_webBrowser
            // 
            this.m_webBrowser.AllowWebBrowserDrop = false;
            this.m_webBrowser.ContextMenuStrip = this.m_contextMenuStrip;
            resources.ApplyResources(this.m_webBrowser, "m_webBrowser");
            this.m_webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.m_webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.m_webBrowser.Name = "m_webBrowser";
            this.m_webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.m_webBrowser_DocumentCompleted);
            // 
            // m_findMenuItem
            // 
            this.m_findMenuItem.Name = "m_findMenuItem";
            resources.ApplyResources(this.m_findMenuItem, "m_findMenuItem");
            // 
            // LogFileViewerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.m_webBrowser);
            this.Controls.Add(this.m_titleBar);
            this.Name = "LogFileViewerControl";
            this.Load += new System.EventHandler(this.LogFileViewerControl_Load);
            this.m_contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private ContextMenuStrip m_contextMenuStrip;

        private System.ComponentModel.IContainer components;
        private ToolStripMenuItem m_exportMenuItem;
        private ToolStripMenuItem m_goToFolderMenuItem;
        private Connectivity.Explorer.Framework.TitleBar m_titleBar;
        private ToolStripMenuItem m_copyMenuItem;
        /// <summary>
        /// Its built-in context menu is turned off in InitializeComponent and replaced by
        /// m_contextMenuStrip, so right-click shows only the command items.
        /// </summary>
        private WebBrowser m_webBrowser;
        private ToolStripMenuItem m_findMenuItem;
        #endregion
    }
}
