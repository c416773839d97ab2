namespace Connectivity.Application.FilestoreConsole
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using Common;
    using Explorer.Framework;

    /// <summary>
    /// This class is the LogFileFindControl class.
    /// </summary>
    public partial class LogFileFindControl : UserControl
    {
        /// <summary>
        /// Stays null until SetFindableControl is given a control; until then both find buttons do
        /// nothing.
        /// </summary>
        private IFindableControl m_control;
        private bool m_lockTextChanged;
        private string m_searchText = String.Empty;
        /// <summary>
        /// Must stay in step with the 9pt size the text box is laid out for.
        /// </summary>
        private const int FontSize = 9; // need to hard code font size because 9f is hard coded for text box

        /// <summary>
        /// Initializes a new instance of the LogFileFindControl class.
        /// </summary>
        public LogFileFindControl()
        {
            InitializeComponent();

            // Images
            m_previousButton.Image = FrameworkImages.GetImage(FrameworkImages.ImageIds16.FindPrevious);
            m_nextButton.Image = FrameworkImages.GetImage(FrameworkImages.ImageIds16.FindNext);

            // Fonts
            SetFont();

            // Runs the leave logic once at startup so the empty box shows the grey placeholder and
            // both find buttons start disabled.
            m_textEdit_Leave(this, EventArgs.Empty);

            // Register event handlers
            m_textEdit.KeyUp += m_textEdit_KeyUp;
        }

        /// <summary>
        /// SetFindableControl
        /// </summary>
        /// <param name="control"></param>
        public void SetFindableControl(IFindableControl control)
        {
            // A null control is ignored and leaves the previous findable control in place.
            if (control != null)
                m_control = control;
        }

        #region private methods

        private void SetFont()
        {
            // calculate icon title font for height calc
            var iconTitleFont = SystemFonts.IconTitleFont;

            // set the font to font family and style of the icon title font,
            // but use the fixed size 9f since the control has a fixed size anyway.
            m_textEdit.Font = new System.Drawing.Font(iconTitleFont.FontFamily, FontSize, iconTitleFont.Style);
        }

        /// <summary>
        /// Return acts as a click on Next only when Next is enabled, so empty text never starts a
        /// search.
        /// </summary>
        private void m_textEdit_KeyUp(object sender, KeyEventArgs e)
        {
            // treat key event as if it were clicks
            if (e.KeyCode == Keys.Return && m_nextButton.Enabled)
                m_nextButton_Click(sender, e);
        }

        private void m_previousButton_Click(object sender, EventArgs e)
        {
            // messages
            if (m_control != null)
                m_control.Find(m_searchText, m_matchCaseCheckBox.Checked, false);
        }

        private void m_nextButton_Click(object sender, EventArgs e)
        {
            // messages
            if (m_control != null)
                m_control.Find(m_searchText, m_matchCaseCheckBox.Checked, true);
        }

        private void m_textEdit_Enter(object sender, EventArgs e)
        {     
            m_textEdit.ForeColor = System.Drawing.SystemColors.WindowText;

            // Clears the placeholder on focus only while no real search text exists; typed text is
            // kept.
            if (String.IsNullOrEmpty(m_searchText))
                m_textEdit.Text = String.Empty;
        }

        private void m_textEdit_Leave(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(m_searchText))
            {
                m_textEdit.ForeColor = System.Drawing.SystemColors.GrayText;
                // Suppresses EditValueChanged while the placeholder is written, so the hint text
                // never becomes the search text and the buttons stay disabled.
                m_lockTextChanged = true;
                m_textEdit.Text = Strings.findToolBarEmptyText;
                m_lockTextChanged = false;
            }
            else
            {
                m_textEdit.ForeColor = System.Drawing.SystemColors.WindowText;
            }

            SetButtonStates();
        }

        private void m_textEdit_EditValueChanged(object sender, EventArgs e)
        {
            if (m_lockTextChanged)
                return;

            // EditValue may not be a string, in which case the search text becomes null and the
            // buttons are disabled as if empty.
            m_searchText = m_textEdit.EditValue as String;

            // trim search text start and end blanks
            if (!String.IsNullOrEmpty(m_searchText))
                m_searchText = m_searchText.Trim();

            SetButtonStates();
        }

        private void SetButtonStates()
        {
            // A search text of only blanks trims to empty here, so it disables both buttons too.
            if (String.IsNullOrEmpty(m_searchText))
            {
                m_nextButton.Enabled = false;
                m_previousButton.Enabled = false;
            }
            else
            {
                m_nextButton.Enabled = true;
                m_previousButton.Enabled = true;
            }

        }
        #endregion
    }
}
