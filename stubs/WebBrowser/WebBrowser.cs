// Stand-in for the browser engine that Mono's System.Windows.Forms.WebBrowser loads by the name
// "mono-webkit" when MONO_BROWSER_ENGINE=webkit: it shows the text of a local file (or of the HTML it
// is given, unrendered) in a read-only text box with a Ctrl+F find bar, and raises the load events
// from which the WebBrowser raises Navigating, Navigated and DocumentCompleted. No HTML rendering,
// scripts, history or DOM: those members return null or do nothing.
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        Control host;
        TextBox text, findText;
        Panel findBar;
        readonly Page page;
        /// <summary>What is shown: its address, the file it was read from (null when the text was
        /// given) and the text.</summary>
        string uri = "about:blank", path, shown = "";
        /// <summary>Counts loads and stops; a posted load runs only while it is still the last.</summary>
        int generation;
        bool offline;
        LoadStartedEventHandler loadStarted;
        LoadCommitedEventHandler loadCommited;
        ProgressChangedEventHandler progressChanged;
        LoadFinishedEventHandler loadFinished;

        public WebBrowser() { page = new Page(this); }

        /// <summary>The text box fills the host (docked, so it follows the host's size) and takes
        /// over its context menu and focus. Its size is 10 points because at 9 Mono's TextBox finds
        /// the monospace font's whole-line widths unequal to the sums of its characters' and then
        /// measures every line prefix, ten times slower (tabs do the same at any size).</summary>
        bool IWebBrowser.Load(IntPtr handle, int width, int height)
        {
            host = Control.FromHandle(handle);
            if (host == null) return false;
            text = new TextBox { Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both, HideSelection = false, MaxLength = int.MaxValue, Dock = DockStyle.Fill, BackColor = SystemColors.Window, Font = new Font(FontFamily.GenericMonospace, 10f) };
            text.KeyDown += (s, e) => { if (e.KeyData == (Keys.Control | Keys.F)) ShowFind(); else if (e.KeyData == Keys.Escape && findBar.Visible) HideFind(); else return; e.Handled = e.SuppressKeyPress = true; };
            findText = new TextBox { Dock = DockStyle.Fill };
            findText.PreviewKeyDown += (s, e) => { if (e.KeyData == Keys.Enter || e.KeyData == Keys.Escape) e.IsInputKey = true; };
            findText.KeyDown += (s, e) => { if (e.KeyData == Keys.Enter) FindNext(); else if (e.KeyData == Keys.Escape) HideFind(); else return; e.Handled = e.SuppressKeyPress = true; };
            Button next = new Button { Text = "Find Next", Dock = DockStyle.Right, AutoSize = true };
            next.Click += (s, e) => FindNext();
            findBar = new Panel { Dock = DockStyle.Bottom, Height = findText.Height + 6, Padding = new Padding(2), Visible = false };
            findBar.Controls.Add(findText);
            findBar.Controls.Add(next);
            host.Controls.Add(text);
            host.Controls.Add(findBar);
            UseHostMenu();
            host.ContextMenuStripChanged += (s, e) => UseHostMenu();
            host.GotFocus += (s, e) => text.Focus();
            return true;
        }

        /// <summary>Mono's TextBox shows its own Copy/Select All menu before any ContextMenuStrip, so
        /// that menu goes while the host has one.</summary>
        void UseHostMenu() { text.ContextMenuStrip = host.ContextMenuStrip; if (host.ContextMenuStrip != null) text.ContextMenu = null; }

        void ShowFind() { findBar.Visible = true; findText.SelectAll(); findText.Focus(); }
        void HideFind() { findBar.Visible = false; text.Focus(); }

        /// <summary>Selects the next occurrence after the selection, ignoring case, going on from
        /// the top after the last one.</summary>
        void FindNext()
        {
            string what = findText.Text;
            if (what.Length == 0) return;
            int from = Math.Min(text.SelectionStart + text.SelectionLength, shown.Length);
            int i = shown.IndexOf(what, from, StringComparison.OrdinalIgnoreCase);
            if (i < 0) i = shown.IndexOf(what, StringComparison.OrdinalIgnoreCase);
            if (i < 0) return;
            text.Select(i, what.Length);
            text.ScrollToCaret();
        }

        /// <summary>Shows the page after the host's pending messages, as a browser loads after
        /// Navigate returns; Stop or a later load drops it.</summary>
        void Start(string address, string file, string given)
        {
            int load = ++generation;
            if (host == null) return;
            MethodInvoker run = () => Run(load, address, file, given);
            if (host.IsHandleCreated) host.BeginInvoke(run); else run();
        }

        void Run(int load, string address, string file, string given)
        {
            if (load != generation || host.IsDisposed) return;
            LoadStartedEventArgs starting = new LoadStartedEventArgs(address, "");
            loadStarted?.Invoke(this, starting);
            if (starting.Cancel || load != generation) return;
            uri = address; path = file;
            Show(given ?? (file != null ? Read(file) : address == "about:blank" ? "" : "This viewer shows local files only: " + address));
            loadCommited?.Invoke(this, new LoadCommitedEventArgs(address));
            progressChanged?.Invoke(this, new ProgressChangedEventArgs(1, 1));
            loadFinished?.Invoke(this, new LoadFinishedEventArgs(address));
        }

        /// <summary>Mono's TextBox takes time growing with the square of the text given at once, so
        /// the text goes in by pieces of whole lines.</summary>
        void Show(string value)
        {
            shown = value ?? "";
            text.Text = "";
            for (int start = 0, end; start < shown.Length; start = end)
            {
                end = shown.IndexOf('\n', Math.Min(start + 65536, shown.Length - 1)) + 1;
                if (end == 0) end = shown.Length;
                text.AppendText(shown.Substring(start, end - start));
            }
            text.Select(0, 0);
            text.ScrollToCaret();
        }

        /// <summary>Shared read: the file may be open for writing, as a log being written is.</summary>
        static string Read(string file)
        {
            try { using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) return Decode(stream); }
            catch (System.Exception e) { return "Cannot open " + file + ": " + e.Message; }
        }

        static string Decode(Stream stream) { using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true)) return reader.ReadToEnd(); }

        /// <summary>WebBrowser makes a Uri of every address the events carry, so each one must parse.</summary>
        static string Address(string url) => Uri.TryCreate(url, UriKind.Absolute, out Uri parsed) ? parsed.AbsoluteUri : "about:blank";

        /// <summary>A file path (also relative, when the file exists) or a file: URL gives the file;
        /// anything else is only an address.</summary>
        void INavigation.Go(string url)
        {
            string file = null;
            try
            {
                if (!string.IsNullOrEmpty(url) && !url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) && (Path.IsPathRooted(url) || File.Exists(url))) file = Path.GetFullPath(url);
                else if (Uri.TryCreate(url, UriKind.Absolute, out Uri parsed) && parsed.IsFile) file = parsed.LocalPath;
            }
            catch (System.Exception) { }
            Start(Address(file ?? url), file, null);
        }
        void INavigation.Go(string url, LoadFlags flags) => ((INavigation)this).Go(url);
        void INavigation.Reload() => Start(uri, path, path == null ? shown : null);
        void INavigation.Reload(ReloadOption option) => ((INavigation)this).Reload();
        void INavigation.Stop() => generation++;
        bool INavigation.CanGoBack => false;
        bool INavigation.CanGoForward => false;
        bool INavigation.Back() => false;
        bool INavigation.Forward() => false;
        void INavigation.Home() { }
        void INavigation.Go(int index) { }
        void INavigation.Go(int index, bool relative) { }
        int INavigation.HistoryCount => 0;

        void IWebBrowser.Render(string html) => Start("about:blank", null, html ?? "");
        void IWebBrowser.Render(string html, string uri, string contentType) => Start(Address(uri), null, html ?? "");
        /// <summary>WebBrowser calls it from its LoadFinished handler with DocumentStream's bytes,
        /// so it only shows them and raises no events.</summary>
        void IWebBrowser.Render(byte[] data) { if (text != null) Show(Decode(new MemoryStream(data ?? new byte[0]))); }
        void IWebBrowser.Shutdown() => generation++;
        void IWebBrowser.FocusIn(FocusOption focus) => text?.Focus();
        void IWebBrowser.FocusOut() { }
        void IWebBrowser.Activate() { }
        void IWebBrowser.Deactivate() { }
        void IWebBrowser.Resize(int width, int height) { }
        void IWebBrowser.ExecuteScript(string script) { }
        bool IWebBrowser.Initialized => true;
        IWindow IWebBrowser.Window => null;
        IDocument IWebBrowser.Document => page;
        bool IWebBrowser.Offline { get => offline; set => offline = value; }
        INavigation IWebBrowser.Navigation => this;

        event LoadStartedEventHandler IWebBrowser.LoadStarted { add => loadStarted += value; remove => loadStarted -= value; }
        event LoadCommitedEventHandler IWebBrowser.LoadCommited { add => loadCommited += value; remove => loadCommited -= value; }
        event ProgressChangedEventHandler IWebBrowser.ProgressChanged { add => progressChanged += value; remove => progressChanged -= value; }
        event LoadFinishedEventHandler IWebBrowser.LoadFinished { add => loadFinished += value; remove => loadFinished -= value; }
        event NodeEventHandler IWebBrowser.KeyDown { add { } remove { } }
        event NodeEventHandler IWebBrowser.KeyPress { add { } remove { } }
        event NodeEventHandler IWebBrowser.KeyUp { add { } remove { } }
        event NodeEventHandler IWebBrowser.MouseClick { add { } remove { } }
        event NodeEventHandler IWebBrowser.MouseDoubleClick { add { } remove { } }
        event NodeEventHandler IWebBrowser.MouseDown { add { } remove { } }
        event NodeEventHandler IWebBrowser.MouseEnter { add { } remove { } }
        event NodeEventHandler IWebBrowser.MouseLeave { add { } remove { } }
        event NodeEventHandler IWebBrowser.MouseMove { add { } remove { } }
        event NodeEventHandler IWebBrowser.MouseUp { add { } remove { } }
        event EventHandler IWebBrowser.Focus { add { } remove { } }
        event CreateNewWindowEventHandler IWebBrowser.CreateNewWindow { add { } remove { } }
        event AlertEventHandler IWebBrowser.Alert { add { } remove { } }
        event StatusChangedEventHandler IWebBrowser.StatusChanged { add { } remove { } }
        event SecurityChangedEventHandler IWebBrowser.SecurityChanged { add { } remove { } }
        event ContextMenuEventHandler IWebBrowser.ContextMenuShown { add { } remove { } }
        event NavigationRequestedEventHandler IWebBrowser.NavigationRequested { add { } remove { } }

        /// <summary>The document, also standing for its root element. Mono's WebBrowser reads Url
        /// (its Url property after loading) and DocumentElement.OuterHTML (DocumentText, whose setter
        /// shows the given text); everything else is empty.</summary>
        sealed class Page : IDocument, IElement
        {
            readonly WebBrowser owner;
            public Page(WebBrowser owner) { this.owner = owner; }

            string IDocument.Url => owner.uri;
            IElement IDocument.DocumentElement => this;
            string IElement.OuterHTML { get => owner.shown; set => ((IWebBrowser)owner).Render(value); }

            IAttribute IDocument.CreateAttribute(string name) => null;
            IElement IDocument.CreateElement(string tagName) => null;
            IElement IDocument.GetElementById(string id) => null;
            IElement IDocument.GetElement(int x, int y) => null;
            IElementCollection IDocument.GetElementsByTagName(string id) => null;
            void IDocument.Write(string text) { }
            string IDocument.InvokeScript(string script) => null;
            IElement IDocument.Active => null;
            string IDocument.ActiveLinkColor { get => null; set { } }
            IElementCollection IDocument.Anchors => null;
            IElementCollection IDocument.Applets => null;
            string IDocument.Background { get => null; set { } }
            string IDocument.BackColor { get => null; set { } }
            IElement IDocument.Body => null;
            string IDocument.Charset { get => null; set { } }
            string IDocument.Cookie { get => null; set { } }
            IDocumentType IDocument.DocType => null;
            string IDocument.Domain => null;
            string IDocument.ForeColor { get => null; set { } }
            IElementCollection IDocument.Forms => null;
            IElementCollection IDocument.Images => null;
            IDOMImplementation IDocument.Implementation => null;
            string IDocument.LinkColor { get => null; set { } }
            IElementCollection IDocument.Links => null;
            IStylesheetList IDocument.Stylesheets => null;
            string IDocument.Title { get => null; set { } }
            string IDocument.VisitedLinkColor { get => null; set { } }
            IWindow IDocument.Window => null;
            event EventHandler IDocument.LoadStopped { add { } remove { } }

            IElement IElement.AppendChild(IElement child) => null;
            void IElement.Blur() { }
            void IElement.Focus() { }
            bool IElement.HasAttribute(string name) => false;
            string IElement.GetAttribute(string name) => null;
            IElementCollection IElement.GetElementsByTagName(string id) => null;
            void IElement.ScrollIntoView(bool alignWithTop) { }
            void IElement.SetAttribute(string name, string value) { }
            IElementCollection IElement.All => null;
            IElementCollection IElement.Children => null;
            int IElement.ClientWidth => 0;
            int IElement.ClientHeight => 0;
            int IElement.ScrollHeight => 0;
            int IElement.ScrollWidth => 0;
            int IElement.ScrollLeft { get => 0; set { } }
            int IElement.ScrollTop { get => 0; set { } }
            int IElement.OffsetHeight => 0;
            int IElement.OffsetWidth => 0;
            int IElement.OffsetLeft => 0;
            int IElement.OffsetTop => 0;
            IElement IElement.OffsetParent => null;
            string IElement.InnerText { get => null; set { } }
            string IElement.InnerHTML { get => null; set { } }
            string IElement.OuterText { get => null; set { } }
            string IElement.Style { get => null; set { } }
            int IElement.TabIndex { get => 0; set { } }
            string IElement.TagName => null;
            bool IElement.Disabled { get => false; set { } }
            Stream IElement.ContentStream => null;

            INode INode.InsertBefore(INode newChild, INode refChild) => null;
            INode INode.ReplaceChild(INode newChild, INode oldChild) => null;
            INode INode.RemoveChild(INode child) => null;
            INode INode.AppendChild(INode child) => null;
            void INode.FireEvent(string eventName) { }
            void INode.AttachEventHandler(string eventName, EventHandler handler) { }
            void INode.DetachEventHandler(string eventName, EventHandler handler) { }
            void INode.AttachEventHandler(string eventName, Delegate handler) { }
            void INode.DetachEventHandler(string eventName, Delegate handler) { }
            IAttributeCollection INode.Attributes => null;
            INodeList INode.ChildNodes => null;
            INode INode.FirstChild => null;
            INode INode.LastChild => null;
            string INode.LocalName => null;
            INode INode.Next => null;
            IDocument INode.Owner => null;
            INode INode.Parent => null;
            INode INode.Previous => null;
            NodeType INode.Type => NodeType.Document;
            string INode.Value { get => null; set { } }
            IntPtr INode.AccessibleObject => IntPtr.Zero;
            event NodeEventHandler INode.Click { add { } remove { } }
            event NodeEventHandler INode.DoubleClick { add { } remove { } }
            event NodeEventHandler INode.KeyDown { add { } remove { } }
            event NodeEventHandler INode.KeyPress { add { } remove { } }
            event NodeEventHandler INode.KeyUp { add { } remove { } }
            event NodeEventHandler INode.MouseDown { add { } remove { } }
            event NodeEventHandler INode.MouseEnter { add { } remove { } }
            event NodeEventHandler INode.MouseLeave { add { } remove { } }
            event NodeEventHandler INode.MouseMove { add { } remove { } }
            event NodeEventHandler INode.MouseOver { add { } remove { } }
            event NodeEventHandler INode.MouseUp { add { } remove { } }
            event NodeEventHandler INode.OnFocus { add { } remove { } }
            event NodeEventHandler INode.OnBlur { add { } remove { } }
        }
    }
}
