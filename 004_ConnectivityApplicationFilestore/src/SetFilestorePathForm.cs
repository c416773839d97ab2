/*
 * Dialog for choosing between a vault's default filestore and a custom folder; the default is
 * built from the configured root plus the trimmed vault name. The radio buttons turn the text box
 * and browse button on and off, and FilestoreLocation returns either the default path or the box
 * text to match. The text box is validated live while typing and again on OK. If the custom path
 * fails on OK, DialogResult is set back to None so the dialog stays open.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.ServiceModel;
using System.Text;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
    /// <summary>
    /// Dialog for choosing the file store location of a vault.
    /// </summary>
    public partial class SetFilestorePathForm : ExplorerDialog
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetFilestorePathForm"/> class.
        /// </summary>
        /// <param name="vaultName">Name of the vault.</param>
        /// <param name="rootPath">The root path.</param>
        public SetFilestorePathForm( string vaultName, string rootPath)
        {
            this.InitializeComponent();
            // A null, empty or all-whitespace vault name is rejected before any default path is
            // built from it.
            if (vaultName == null || string.Empty == vaultName.Trim())
            {
                throw new ArgumentNullException("dbName");

            }
            this.m_dbName = vaultName.Trim();
            // A null rootPath means the vault uses the default store, so the custom-path controls
            // start disabled; any other value, even an empty string, selects custom mode with that
            // text.
            if (rootPath == null)
            {
                //if path is null, than its default file store 
                this.m_defaultFilestoreRadioButton.Checked = true;
                // readonly
                this.m_filestoreTextBox.Enabled = false;
                this.m_folderBrowseButton.Enabled = false;
            }
            else
            {
                this.m_defaultFilestoreRadioButton.Checked = false;
                this.m_filestoreTextBox.Enabled = true;
                this.m_folderBrowseButton.Enabled = true;
                //else its specific path
                this.m_selectFilestoreRadioButton.Checked = true;
                this.m_filestoreTextBox.Text = rootPath;
            }

            // Example: root D:\Stores and vault name Sales give D:\Stores\Sales, which is shown in
            // the label and returned by FilestoreLocation in default mode.
            this.m_defaultFileStore = Path.Combine(
                ConfigUtil.Instance.GetDefaultFileStoreRoot(), this.m_dbName);
            if (this.m_defaultFileStore == null)
            {
                this.DialogResult = DialogResult.Abort;
                return;
            }
            this.m_defaultFileStoreLabel.Text = this.m_defaultFileStore;
            // The handler is attached last so that filling the box with rootPath above does not
            // trigger live validation during construction.
            this.m_filestoreTextBox.TextChanged += new EventHandler(this.m_filestoreTextBox_TextChanged);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region event handlers

        private void m_folderBrowseButton_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog browseDialog = new FolderBrowserDialog();
            browseDialog.Description = Resource.ResourceUtil.GetString("filestoreBrowseMsg");

            try
            {
                string filePath = string.Empty;
                // Custom text takes priority over the default label; if both are empty, filePath
                // stays empty, DirectoryInfo throws, and the catch below opens the picker with
                // nothing selected.
                if (this.m_filestoreTextBox.Text != null && this.m_filestoreTextBox.Text.Length > 0)
                {
                    filePath = this.m_filestoreTextBox.Text;
                }
                else if (this.m_defaultFileStoreLabel.Text != null && this.m_defaultFileStoreLabel.Text.Length > 0)
                {
                    filePath = this.m_defaultFileStoreLabel.Text;
                }

                DirectoryInfo dirInfo = new DirectoryInfo(filePath);
                if (dirInfo != null && dirInfo.Exists)
                {
                    browseDialog.SelectedPath = dirInfo.FullName;
                }
            }
            catch
            {
                browseDialog.SelectedPath = string.Empty;
            }
            DialogResult result = browseDialog.ShowDialog();
            //If not cancelled
            if (result == DialogResult.OK)
            {
                this.m_filestoreTextBox.Text = browseDialog.SelectedPath;
            }
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            // The designer gives this button DialogResult OK, which WinForms applies to the form
            // before Click runs, so resetting it to None is what keeps the dialog open on a bad
            // path.
            if (!this.IsDatabaseCustomFileStoreOK())
            {
                this.DialogResult = DialogResult.None;
                return;
            }
        }

        private void m_selectFilestoreRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Only this radio button has a handler; because the pair toggles together, it also
            // runs when the default option is picked and then disables the custom controls.
            this.m_filestoreTextBox.Enabled = this.m_selectFilestoreRadioButton.Checked;
            this.m_folderBrowseButton.Enabled = this.m_selectFilestoreRadioButton.Checked;
            if (this.m_defaultFileStore != null && this.m_defaultFileStore.Length > 0 && this.m_selectFilestoreRadioButton.Checked)
            {
                this.m_defaultFileStoreLabel.Text = this.m_defaultFileStore;
            }
        }

        private void m_helpButton_Click(object sender, EventArgs e)
        {
            this.ShowHelp();
        }
        #endregion
        #region private method
        /// <summary>
        /// Determines whether [is database custom file store ok].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is database custom file store ok]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsDatabaseCustomFileStoreOK()
        {
            this.m_errorProvider.SetError(this.m_filestoreTextBox, string.Empty);
            // Default mode needs no check, since FilestoreLocation then ignores the text box.
            if (!this.m_selectFilestoreRadioButton.Checked)
            {
                return true;
            }
            string filestorePath = this.m_filestoreTextBox.Text.Trim();
            try
            {
                if (filestorePath == null || filestorePath.Length == 0 || !Path.IsPathRooted(filestorePath))
                {
                    this.m_errorProvider.SetError(this.m_filestoreTextBox, Resource.ResourceUtil.GetString("provideValidFileStoreMsg"));
                    return false;
                }
                // When the util rejects a rooted path, Path.GetFullPath expands it (for example
                // \store against drive C becomes C:\store), and the result is offered back for the
                // user to confirm with another OK.
                if (!PermissionsUtil.IsPathRootedAndValid(filestorePath))
                {
                    string resolvedPath = Path.GetFullPath(filestorePath);
                    this.m_errorProvider.SetError(this.m_filestoreTextBox,
                        Resource.ResourceUtil.Format("provideFullyQualifiedPathMsg", new object[] { resolvedPath }));
                    // The handler is detached while the text is replaced because it clears the
                    // error first and the resolved path is rooted, so the message just set would
                    // otherwise vanish.
                    this.m_filestoreTextBox.TextChanged -= this.m_filestoreTextBox_TextChanged;
                    this.m_filestoreTextBox.Text = resolvedPath;
                    this.m_filestoreTextBox.TextChanged += this.m_filestoreTextBox_TextChanged;
                    return false;
                }
                // On success the box takes the util's resolved form, so FilestoreLocation returns
                // that rather than the typed text.
                this.m_filestoreTextBox.Text = PermissionsUtil.GetResolvedPath(filestorePath);
            }
            catch (Exception ex)
            {
                this.m_errorProvider.SetError(this.m_filestoreTextBox, ex.Message);
                return false;
            }
            return true;
        }

        private void m_filestoreTextBox_TextChanged(object sender, EventArgs e)
        {
            // Runs on every keystroke and flags only empty or non-rooted text; the fuller checks
            // wait for OK. Any exception from the path check is shown as the error text instead of
            // escaping the event.
            try
            {
                this.m_errorProvider.SetError(this.m_filestoreTextBox, string.Empty);
                string filestorePath = this.m_filestoreTextBox.Text.Trim();
                if (filestorePath == null || filestorePath.Length == 0 || !Path.IsPathRooted(filestorePath))
                {
                    this.m_errorProvider.SetError(this.m_filestoreTextBox, Resource.ResourceUtil.GetString("provideValidFileStoreMsg"));
                }
            }
            catch (Exception ex)
            {
                this.m_errorProvider.SetError(this.m_filestoreTextBox, ex.Message);
            }
        }

        #endregion
    }
}
