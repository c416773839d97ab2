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
