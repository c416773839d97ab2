using System;
using System.Windows.Forms;

using Connectivity.Common;

namespace Connectivity.Explorer.Framework
{
    /// <summary>
    /// The base of the shell's dialogs: help on F1 or the help button, and the dialog's location
    /// kept between runs when PersistLocation is set.
    /// </summary>
    public class ExplorerDialog : Form
    {
        protected HelpProvider m_helpProviderDialog = new HelpProvider();

        public ExplorerDialog()
        {
            HelpProductName = CommonApp.Instance != null ? CommonApp.Instance.HelpProductName : null;
            Load += CommonDialog_Load;
            Load += (sender, e) =>
            {
                HoldButtonResults(this);
                m_resultSetByHandler = false;
            };
            FormClosed += (sender, e) =>
            {
                if (PersistLocation)
                    DialogLocationSettings._DialogLocationSettings.Save(Name, Location);
            };
            HelpRequested += (sender, e) =>
            {
                ShowHelp();
                e.Handled = true;
            };
        }

        /// <summary>The help topic of the dialog.</summary>
        public string HelpKeyword { get; set; }

        public string HelpProductName { get; set; }

        /// <summary>Whether the dialog opens where it was last closed.</summary>
        public bool PersistLocation { get; set; }

        public void ShowHelp()
        {
            if (CommonApp.Instance != null && CommonApp.Instance.HelpRequested_New != null)
                CommonApp.Instance.HelpRequested_New(HelpProductName, HelpKeyword);
        }

        /// <summary>
        /// The dialog's result. A button's Click handler may set it to None to keep the dialog
        /// open, as the .NET Framework allows; see HoldButtonResults.
        /// </summary>
        public new DialogResult DialogResult
        {
            get { return base.DialogResult; }
            set
            {
                m_resultSetByHandler = true;
                base.DialogResult = value;
            }
        }

        private bool m_resultSetByHandler;

        /// <summary>
        /// Mono closes a modal dialog as soon as a button with a DialogResult is clicked, before
        /// the button's Click handlers run; the .NET Framework closes it after them, unless one of
        /// them set DialogResult. The buttons' results are applied here after their handlers.
        /// </summary>
        private void HoldButtonResults(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                var button = control as Button;
                if (button != null && button.DialogResult != DialogResult.None)
                {
                    DialogResult result = button.DialogResult;
                    button.DialogResult = DialogResult.None;
                    button.Click += (sender, e) =>
                    {
                        if (!m_resultSetByHandler)
                            base.DialogResult = result;
                        m_resultSetByHandler = false;
                    };
                }
                HoldButtonResults(control);
            }
        }

        protected virtual void CommonDialog_Load(object sender, EventArgs e)
        {
            System.Drawing.Point location;
            if (PersistLocation && DialogLocationSettings._DialogLocationSettings.TryGet(Name, out location)
                && Screen.FromPoint(location).WorkingArea.Contains(location))
            {
                StartPosition = FormStartPosition.Manual;
                Location = location;
            }
        }
    }
}
