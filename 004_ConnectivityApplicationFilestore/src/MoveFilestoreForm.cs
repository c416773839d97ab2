/*
 * Dialog that asks for a new filestore folder and shows the current one read-only. The browse
 * button opens a folder picker preset to whichever field holds a usable path. OK validates and
 * normalises the typed path, then closes with OK, and callers read the result from NewFilestore.
 * Validation errors appear on the text box through the error provider and are cleared whenever the
 * text changes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
    public partial class MoveFilestoreForm : ExplorerDialog
    {
        public MoveFilestoreForm(string currentFilestore)
        {
            this.InitializeComponent();
            // Only the read-only box is filled here; the new-path box starts empty, so OK reports
            // an error until the user supplies a path.
            this.m_currentFilestoreLabel.Text = currentFilestore;
        }

        private void m_folderBrowseButton_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog browseDialog = new FolderBrowserDialog();
            browseDialog.Description = Resource.ResourceUtil.GetString("filestoreBrowseMsg");

            try
            {
                // The typed new path takes priority over the current one; if it is non-empty but
                // missing on disk, the picker opens with nothing preselected rather than falling
                // back to the current path.
                if (this.m_newFilestoreTextBox.Text != null && this.m_newFilestoreTextBox.Text.Length > 0)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(this.m_newFilestoreTextBox.Text);
                    if (dirInfo != null && dirInfo.Exists)
                    {
                        browseDialog.SelectedPath = dirInfo.FullName;
                    }
                }
                else if (this.m_currentFilestoreLabel.Text != null && this.m_currentFilestoreLabel.Text.Length > 0)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(this.m_currentFilestoreLabel.Text);
                    if (dirInfo != null && dirInfo.Exists)
                    {
                        browseDialog.SelectedPath = dirInfo.FullName;
                    }
                }
            }
            catch
            {
                // A path the DirectoryInfo constructor rejects, such as one with illegal
                // characters, lands here, and the picker simply opens with no folder preselected.
                browseDialog.SelectedPath = string.Empty;
            }
            DialogResult result = browseDialog.ShowDialog();
            //If not cancelled
            if (result == DialogResult.OK)
            {
                this.m_newFilestoreTextBox.Text = browseDialog.SelectedPath;
            }
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            // The OK button has no DialogResult of its own, so the dialog stays open on every
            // early return below and closes only at the end.
            this.m_errorProvider.SetError(this.m_newFilestoreTextBox, string.Empty);
            string filestorePath = this.m_newFilestoreTextBox.Text.Trim();
            if (filestorePath == null || filestorePath.Length == 0)
            {
                this.m_errorProvider.SetError(this.m_newFilestoreTextBox, Resource.ResourceUtil.GetString("emptyFieldsError"));
                return;
            }
            try
            {
                if (!Path.IsPathRooted(filestorePath))
                {
                    this.m_errorProvider.SetError(this.m_newFilestoreTextBox, Resource.ResourceUtil.GetString("provideValidFileStoreMsg"));
                    return;
                }
                if (!PermissionsUtil.IsPathRootedAndValid(filestorePath))
                {
                    string resolvedPath = Path.GetFullPath(filestorePath);
                    // The text is replaced before the error is set because the TextChanged handler
                    // clears the error; in the other order the new message would be wiped at once.
                    this.m_newFilestoreTextBox.Text = resolvedPath;
                    this.m_errorProvider.SetError(this.m_newFilestoreTextBox, Resource.ResourceUtil.Format("provideFullyQualifiedPathMsg", new object[] { resolvedPath }));
                    return;
                }
                // On success the box holds the util's resolved form, which is what NewFilestore
                // hands back to the caller.
                this.m_newFilestoreTextBox.Text = PermissionsUtil.GetResolvedPath(filestorePath);
            }
            catch (Exception ex)
            {
                this.m_errorProvider.SetError(this.m_newFilestoreTextBox, ex.Message);
                return;
            }

            this.DialogResult = DialogResult.OK;
        }

        private void m_cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void m_helpButton_Click(object sender, EventArgs e)
        {
            this.ShowHelp();
        }

        private void m_newFilestoreTextBox_TextChanged(object sender, EventArgs e)
        {
            this.m_errorProvider.SetError(this.m_newFilestoreTextBox, string.Empty);
        }
    }
}
