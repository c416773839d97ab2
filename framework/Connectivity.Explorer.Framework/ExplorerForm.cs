using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

using Connectivity.ClientShared.VaultManager;

namespace Connectivity.Explorer.Framework
{
    /// <summary>
    /// The shell's main window: menus and toolbars from the command configuration, the navigation
    /// pane on the left, the view of the selected object on the right and the status bar.
    /// </summary>
    public class ExplorerForm : Form
    {
        public enum FrameworkBar
        {
            CommandBarLocation,
            ViewBarLocation
        }

        /// <summary>What the shell keeps of its window between runs.</summary>
        public class WindowLayout
        {
            public Rectangle Bounds;
            public bool Maximized;
            public int NavigationWidth;
        }

        private readonly ApplicationClass m_application;
        private readonly CommandManager m_commandManager = new CommandManager();
        private readonly MenuStrip m_menu = new MenuStrip();
        private readonly ToolStrip m_commandBar = new ToolStrip();
        private readonly ToolStrip m_viewBar = new ToolStrip();
        private readonly SplitContainer m_split = new SplitContainer();
        private readonly Panel m_viewHost = new Panel();
        private readonly TitleBar m_titleBar = new TitleBar();
        private readonly ExplorerNavPanel m_navPanel;
        private readonly NavigationControl m_navigationControl;
        private readonly ExplorerStatusBar m_statusBar = new ExplorerStatusBar();
        private readonly ExplorerPreviewPanel m_previewPanel = new ExplorerPreviewPanel();
        private readonly PropertyPane m_propertyPane = new PropertyPane { Dock = DockStyle.Right, Width = 290 };
        private ExplorerSelectionSet m_navSelection = new ExplorerSelectionSet();
        private IExplorerControl m_activeView;
        private int m_navigationWidth = 300;

        public ExplorerForm(ApplicationClass application)
        {
            m_application = application;
            Size = new Size(1000, 700);
            StartPosition = FormStartPosition.CenterScreen;

            m_split.Dock = DockStyle.Fill;
            m_navPanel = new ExplorerNavPanel(m_split.Panel1);
            m_navigationControl = new NavigationControl(this);

            m_titleBar.Dock = DockStyle.Top;
            m_viewHost.Dock = DockStyle.Fill;
            m_previewPanel.Control.Dock = DockStyle.Bottom;
            m_previewPanel.Control.Height = 150;
            m_split.Panel2.Controls.Add(m_viewHost);
            // the property pane, for an application that registers property-grid providers
            if (application.Services.Contains<IVerticalGridProvider>())
            {
                m_split.Panel2.Controls.Add(new Splitter { Dock = DockStyle.Right });
                m_split.Panel2.Controls.Add(m_propertyPane);
            }
            m_split.Panel2.Controls.Add(m_previewPanel.Control);
            m_split.Panel2.Controls.Add(m_titleBar);

            m_commandManager.BuildMenu(m_menu, application.CommandConfiguration, "MainMenu");
            m_commandManager.BuildToolbar(m_commandBar, application.CommandConfiguration, "CommandBar");
            m_commandManager.BuildToolbar(m_viewBar, application.CommandConfiguration, "ViewBar");
            foreach (ToolStripItem item in m_menu.Items)
            {
                var menuItem = item as ToolStripMenuItem;
                if (menuItem != null)
                    menuItem.DropDownOpening += (sender, e) => m_commandManager.UpdateItems();
            }

            Controls.Add(m_split);
            Controls.Add(m_viewBar);
            Controls.Add(m_commandBar);
            Controls.Add(m_menu);
            Controls.Add(m_statusBar.Strip);
            MainMenuStrip = m_menu;

            RestoreLayout();
            // the split can take its width only once the window has its size
            Load += (sender, e) => m_split.SplitterDistance = Math.Min(m_navigationWidth, Math.Max(50, m_split.Width - 100));
            FormClosing += (sender, e) => SaveLayout();
        }

        public CommandManager CommandManager
        {
            get { return m_commandManager; }
        }

        public NavigationControl NavigationControl
        {
            get { return m_navigationControl; }
        }

        public ExplorerNavPanel ExplorerNavPanel
        {
            get { return m_navPanel; }
        }

        public ExplorerStatusBar ExplorerStatusBar
        {
            get { return m_statusBar; }
        }

        public ExplorerPreviewPanel ExplorerPreviewPanel
        {
            get { return m_previewPanel; }
        }

        public Control GetFrameworkBar(FrameworkBar bar)
        {
            return bar == FrameworkBar.CommandBarLocation ? m_commandBar : m_viewBar;
        }

        public static string GetPersistentWindowLayoutName(ApplicationClass application)
        {
            return Path.Combine(application.SettingsFolder, "WindowLayout.xml");
        }

        public static string GetPersistentMenuName(ApplicationClass application)
        {
            return Path.Combine(application.SettingsFolder, "Menus.xml");
        }

        /// <summary>The view of the object selected in the navigation pane; null when it has none.</summary>
        public IExplorerControl ViewControl
        {
            get { return m_activeView; }
        }

        /// <summary>
        /// The window the user works in: the active one or, where the system does not tell which
        /// window is active, the modal dialog open last; null when there is none.
        /// </summary>
        public static Form ActiveWindow
        {
            get { return Form.ActiveForm ?? System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal); }
        }

        /// <summary>
        /// The current selection is the view's while it has the focus, and the tree's otherwise;
        /// the active control is the focused control of the active window (this one or a dialog;
        /// where the system does not tell which window is active, the modal dialog open last). A
        /// control around the focus that provides the commands' context gives its own.
        /// </summary>
        internal ExplorerCommandContext CreateCommandContext()
        {
            bool inView = m_activeView != null && m_activeView.Control.ContainsFocus;
            Control active = ActiveWindow ?? (Control)this;
            for (var container = active as ContainerControl; container != null && container.ActiveControl != null; container = container.ActiveControl as ContainerControl)
                active = container.ActiveControl;
            for (Control around = active; around != null; around = around.Parent)
            {
                var provider = around as ICommandContextProvider;
                if (provider != null)
                    return new ExplorerCommandContext(m_navSelection, provider.SelectionSet ?? (inView ? m_activeView.SelectionSet : m_navSelection)) { ActiveControl = provider.GetActiveControl(active) ?? active };
            }
            return new ExplorerCommandContext(m_navSelection, inView ? m_activeView.SelectionSet : m_navSelection) { ActiveControl = active };
        }

        /// <summary>
        /// Called by a view when its selection changes, and by a control in a window that provides
        /// the commands' context (the rows or files selected in an item form): the commands and the
        /// property pane follow the selection the commands work on, or else the view's.
        /// </summary>
        public void ViewSelectionChanged()
        {
            m_commandManager.UpdateItems();
            ExplorerSelectionSet selection = CreateCommandContext().CurrentSelectionSet;
            if (selection == m_navSelection)
                selection = m_activeView != null ? m_activeView.SelectionSet : null;
            m_propertyPane.ShowObjects(selection != null ? selection.Objects : new List<IExplorerObject>());
        }

        /// <summary>Tells the shell, if it runs, that a selection changed (see ViewSelectionChanged).</summary>
        public static void SelectionChanged()
        {
            if (ExplorerApp.Application != null && ExplorerApp.Application.ExplorerForm != null)
                ExplorerApp.Application.ExplorerForm.ViewSelectionChanged();
        }

        /// <summary>Shows what a command changed: the view reads its objects again and selects an object added.</summary>
        internal void ApplyChanges(ChangeList changes)
        {
            if (m_activeView == null || (changes.Additions.Count == 0 && changes.Updates.Count == 0))
                return;
            m_activeView.Refresh();
            if (changes.Additions.Count == 1)
                m_activeView.SetSelection(changes.Additions.Cast<IExplorerObject>().First(), null);
            ViewSelectionChanged();
        }

        /// <summary>Selects the object in the navigation pane, which shows its view; false if the pane does not show it.</summary>
        internal bool SelectNavigation(IExplorerObject selection)
        {
            bool found = false;
            m_navigationControl.SetSelection(selection, s => found = true);
            return found;
        }

        /// <summary>Called by the navigation tree when its selection changes.</summary>
        internal void OnNavigationSelection(IExplorerObject selection)
        {
            m_navSelection = new ExplorerSelectionSet(selection);
            ShowView(selection);
            m_commandManager.UpdateItems();
        }

        /// <summary>
        /// Reads the tree again from its objects and shows the selected object's view anew, which
        /// reads its objects again.
        /// </summary>
        public void RefreshNavigationTreeAndViews()
        {
            m_navigationControl.RefreshControl();
            ShowView(m_navSelection.GetSingleSelection());
            if (m_activeView != null)
                m_activeView.Refresh();
            m_commandManager.UpdateItems();
        }

        /// <summary>Shows the view of the object's type, activated with the object.</summary>
        private void ShowView(IExplorerObject selection)
        {
            IViewProvider provider = null;
            if (selection != null)
            {
                IExplorerObjectType type = m_application.ExplorerTypeManager[selection.GetType()];
                provider = type != null ? type.ContentViewProvider(selection) : null;
            }
            IExplorerControl view = provider != null ? provider.Control : null;

            if (m_activeView != null)
            {
                m_activeView.Deactivate();
                if (m_activeView != view)
                    m_viewHost.Controls.Remove(m_activeView.Control);
            }
            m_activeView = view;
            m_propertyPane.ShowObjects(new List<IExplorerObject>());
            if (view != null)
            {
                if (view.Control.Parent != m_viewHost)
                {
                    view.Control.Dock = DockStyle.Fill;
                    m_viewHost.Controls.Add(view.Control);
                }
                try
                {
                    view.Activate(selection);
                }
                catch (Exception ex)
                {
                    ManagerMessageBox.Show(ex);
                }
            }

            m_titleBar.Title = selection is IExplorerTreenode ? ((IExplorerTreenode)selection).DisplayName : selection != null ? selection.Name : string.Empty;
            ImageInfo image = selection != null ? selection.GetImage() : null;
            m_titleBar.ImageFunc = image != null ? (Func<Image>)(() => image.Image) : null;
            m_previewPanel.Control.Visible = provider != null && provider.ShowsPreview;
        }

        private void RestoreLayout()
        {
            try
            {
                string file = GetPersistentWindowLayoutName(m_application);
                if (!File.Exists(file))
                    return;
                WindowLayout layout;
                using (var stream = File.OpenRead(file))
                    layout = (WindowLayout)new XmlSerializer(typeof(WindowLayout)).Deserialize(stream);
                StartPosition = FormStartPosition.Manual;
                Bounds = layout.Bounds;
                if (layout.Maximized)
                    WindowState = FormWindowState.Maximized;
                if (layout.NavigationWidth > 0)
                    m_navigationWidth = layout.NavigationWidth;
            }
            catch
            {
                // a damaged layout file leaves the default layout
            }
        }

        private void SaveLayout()
        {
            try
            {
                var layout = new WindowLayout
                {
                    Bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds,
                    Maximized = WindowState == FormWindowState.Maximized,
                    NavigationWidth = m_split.SplitterDistance
                };
                using (var stream = File.Create(GetPersistentWindowLayoutName(m_application)))
                    new XmlSerializer(typeof(WindowLayout)).Serialize(stream, layout);
            }
            catch
            {
                // the layout is a convenience; failing to keep it does not stop the exit
            }
        }
    }

    /// <summary>The left pane of the shell; it hosts one explorer control.</summary>
    public class ExplorerNavPanel
    {
        private readonly Control m_host;
        private IExplorerControl m_control;

        internal ExplorerNavPanel(Control host)
        {
            m_host = host;
        }

        /// <summary>Hosts the control given (none for null), activated with the object given.</summary>
        public void SetExplorerControl(IExplorerControl control, object activator)
        {
            if (m_control != null)
            {
                m_control.Deactivate();
                m_host.Controls.Remove(m_control.Control);
            }
            m_control = control;
            if (control == null)
                return;
            control.Control.Dock = DockStyle.Fill;
            m_host.Controls.Add(control.Control);
            control.Activate(activator as IExplorerObject);
        }
    }

    /// <summary>The pane under the view that previews the selected object.</summary>
    public class ExplorerPreviewPanel
    {
        private readonly Panel m_panel = new Panel { BorderStyle = BorderStyle.FixedSingle, Visible = false };

        public Control Control
        {
            get { return m_panel; }
        }
    }

    /// <summary>The status bar of the shell.</summary>
    public class ExplorerStatusBar
    {
        public class StatusPanels
        {
            internal StatusPanels(StatusStrip strip)
            {
                User = new TextPanel();
                strip.Items.Add(new ToolStripStatusLabel { Spring = true });
                strip.Items.Add(User.Label);
            }

            /// <summary>Shows the signed-in user.</summary>
            public TextPanel User { get; private set; }
        }

        internal ExplorerStatusBar()
        {
            Strip = new StatusStrip();
            Panels = new StatusPanels(Strip);
        }

        internal StatusStrip Strip { get; private set; }

        public StatusPanels Panels { get; private set; }
    }

    /// <summary>A text with a picture in the status bar.</summary>
    public class TextPanel
    {
        internal readonly ToolStripStatusLabel Label = new ToolStripStatusLabel { ImageAlign = ContentAlignment.MiddleLeft };

        public string Text
        {
            get { return Label.Text; }
            set { Label.Text = value; }
        }

        public Image Glyph
        {
            get { return Label.Image; }
            set { Label.Image = value; }
        }
    }

    /// <summary>The heading of a pane: a picture and a title.</summary>
    public class TitleBar : UserControl
    {
        private readonly PictureBox m_picture = new PictureBox { Dock = DockStyle.Left, Width = 24, SizeMode = PictureBoxSizeMode.CenterImage };
        private readonly Label m_title = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
        private readonly ToolTip m_toolTip = new ToolTip();
        private Func<Image> m_imageFunc;
        private bool m_active;

        public TitleBar()
        {
            Height = 24;
            Dock = DockStyle.Top;
            m_title.Font = new Font(Font, FontStyle.Bold);
            Controls.Add(m_title);
            Controls.Add(m_picture);
            Active = false;
        }

        /// <summary>An active title bar is drawn in the highlight colour.</summary>
        public bool Active
        {
            get { return m_active; }
            set
            {
                m_active = value;
                BackColor = value ? SystemColors.ActiveCaption : SystemColors.Control;
                m_title.ForeColor = value ? SystemColors.ActiveCaptionText : SystemColors.ControlText;
            }
        }

        /// <summary>Supplies the picture; null shows none.</summary>
        public Func<Image> ImageFunc
        {
            get { return m_imageFunc; }
            set
            {
                m_imageFunc = value;
                m_picture.Image = value != null ? value() : null;
            }
        }

        public string Title
        {
            get { return m_title.Text; }
            set { m_title.Text = value; }
        }

        public string ToolTip
        {
            get { return m_toolTip.GetToolTip(m_title); }
            set { m_toolTip.SetToolTip(m_title, value); }
        }
    }
}
