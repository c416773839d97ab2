using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Connectivity.Explorer.Framework
{
    /// <summary>
    /// A page of a WizardDialog. The wizard makes it when it is first shown, hands it the wizard's
    /// data model and asks it whether it applies and whether the user may go on or back.
    /// </summary>
    public class WizardStep : UserControl
    {
        /// <summary>The data model the wizard's pages share.</summary>
        public object DataModel { get; internal set; }

        /// <summary>Whether the wizard passes over the page, as what was chosen before makes it of no use.</summary>
        public virtual bool Skip
        {
            get { return false; }
        }

        /// <summary>Whether the user may go on (or finish) from the page now.</summary>
        public virtual bool CanGoNext
        {
            get { return true; }
        }

        /// <summary>Whether the user may go back from the page.</summary>
        public virtual bool CanGoBack
        {
            get { return true; }
        }

        /// <summary>Called each time the page is shown.</summary>
        public virtual void OnEnter()
        {
        }

        /// <summary>Called when the user goes on from the page; false keeps the page.</summary>
        public virtual bool OnNext()
        {
            return true;
        }

        /// <summary>Tells the wizard that CanGoNext or CanGoBack may answer otherwise now.</summary>
        protected void OnStateChanged()
        {
            if (StateChanged != null)
                StateChanged(this, EventArgs.Empty);
        }

        internal event EventHandler StateChanged;
    }

    /// <summary>
    /// A dialog that walks its pages in the order they were added, with Back, Next (Finish on the
    /// last page), Cancel and Help; the list on its left names the pages and marks the one shown.
    /// </summary>
    public class WizardDialog : ExplorerDialog
    {
        private readonly List<KeyValuePair<string, Type>> m_pageTypes = new List<KeyValuePair<string, Type>>();
        private readonly Dictionary<int, WizardStep> m_pages = new Dictionary<int, WizardStep>();
        private readonly ListBox m_pageList = new ListBox { Dock = DockStyle.Left, Width = 150, IntegralHeight = false, SelectionMode = SelectionMode.None, BorderStyle = BorderStyle.None, BackColor = SystemColors.Control };
        private readonly Label m_pageTitle = new Label { Dock = DockStyle.Top, Height = 34, Padding = new Padding(8), Font = new Font(Control.DefaultFont.FontFamily, 10f, FontStyle.Bold) };
        private readonly Panel m_pageHost = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8) };
        private readonly Button m_backButton = new Button { Text = "< Back" };
        private readonly Button m_nextButton = new Button { Text = "Next >" };
        private readonly Button m_cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        private readonly Button m_helpButton = new Button { Text = "Help" };
        private int m_current = -1;

        public WizardDialog()
        {
            Size = new Size(860, 500);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            buttons.Controls.Add(m_helpButton);
            buttons.Controls.Add(m_cancelButton);
            buttons.Controls.Add(m_nextButton);
            buttons.Controls.Add(m_backButton);
            m_backButton.Click += (sender, e) => Go(-1);
            m_nextButton.Click += (sender, e) => GoNext();
            m_helpButton.Click += (sender, e) => ShowHelp();
            m_pageList.DrawMode = DrawMode.OwnerDrawFixed;
            m_pageList.DrawItem += DrawPageName;
            CancelButton = m_cancelButton;

            Controls.Add(m_pageHost);
            Controls.Add(m_pageTitle);
            Controls.Add(m_pageList);
            Controls.Add(buttons);
            Load += (sender, e) => Go(1);
        }

        /// <summary>The data model the pages share.</summary>
        public object DataModel { get; set; }

        /// <summary>The wizard's name, its window's title.</summary>
        public string WizardName
        {
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>The wizard's help topic.</summary>
        public string HelpKey
        {
            get { return HelpKeyword; }
            set { HelpKeyword = value; }
        }

        /// <summary>Adds a page of the type given (a WizardStep), shown under the title given.</summary>
        public void AddPage(string title, Type stepType)
        {
            m_pageTypes.Add(new KeyValuePair<string, Type>(title, stepType));
            m_pageList.Items.Add(title);
        }

        /// <summary>The page shown.</summary>
        public WizardStep CurrentStep
        {
            get { return m_current >= 0 ? m_pages[m_current] : null; }
        }

        private WizardStep Page(int index)
        {
            WizardStep page;
            if (!m_pages.TryGetValue(index, out page))
            {
                page = (WizardStep)Activator.CreateInstance(m_pageTypes[index].Value);
                page.DataModel = DataModel;
                page.Dock = DockStyle.Fill;
                page.StateChanged += (sender, e) => UpdateButtons();
                m_pages[index] = page;
            }
            return page;
        }

        private void GoNext()
        {
            if (!CurrentStep.OnNext())
                return;
            if (NextIndex(1) < 0)
            {
                DialogResult = DialogResult.OK;
                return;
            }
            Go(1);
        }

        /// <summary>The next page that applies in the direction given; -1 when there is none.</summary>
        private int NextIndex(int direction)
        {
            for (int index = m_current + direction; index >= 0 && index < m_pageTypes.Count; index += direction)
                if (!Page(index).Skip)
                    return index;
            return -1;
        }

        private void Go(int direction)
        {
            int index = NextIndex(direction);
            if (index < 0)
                return;
            m_pageHost.Controls.Clear();
            m_current = index;
            m_pageTitle.Text = m_pageTypes[index].Key;
            m_pageHost.Controls.Add(CurrentStep);
            m_pageList.Invalidate();
            CurrentStep.OnEnter();
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            m_backButton.Enabled = CurrentStep.CanGoBack && NextIndex(-1) >= 0;
            m_nextButton.Enabled = CurrentStep.CanGoNext;
            m_nextButton.Text = NextIndex(1) < 0 ? "Finish" : "Next >";
        }

        private void DrawPageName(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
                return;
            e.DrawBackground();
            using (var font = new Font(e.Font, e.Index == m_current ? FontStyle.Bold : FontStyle.Regular))
                TextRenderer.DrawText(e.Graphics, (string)m_pageList.Items[e.Index], font, e.Bounds, e.Index == m_current ? SystemColors.ControlText : SystemColors.GrayText, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
        }
    }
}
