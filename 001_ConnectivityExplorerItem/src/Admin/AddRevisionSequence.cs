/*
 * Dialog that collects a name, a value file and a one-character delimiter for a new revision
 * sequence. Browse and OK both read the file through ProcessTextFile into m_valuesList. The list
 * is cleared before each read because parsing only appends to it. CheckInvalidDelimiter then tests
 * the delimiter against those values. OK also requires the name to be unique, ignoring case, among
 * the schemes passed to the constructor, and sets DialogResult.OK only when every check passes,
 * after which callers read ListValues, SequenceName and Delimiter.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using System.IO;
using Connectivity.Common;
using Connectivity.Explorer.Framework; 
using Connectivity.Request.Foundation.Currency;

namespace Connectivity.Explorer.Item.Admin
{
	public class AddRevisionSequence : ExplorerDialog
	{
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox m_nameText;
        private System.Windows.Forms.TextBox m_fileNameText;
        private System.Windows.Forms.Button m_browseButton;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.Button m_helpButton;
        /// <summary>
        /// Existing schemes, kept by reference and used only to test the new name for uniqueness.
        /// </summary>
        private System.Collections.Generic.List<RevisionScheme> m_revSchemes;
        private System.Collections.ArrayList m_valuesList;
        /// <summary>
        /// Set by Browse only after the file parsed and the delimiter passed; OK parses the file
        /// once more when it is still false.
        /// </summary>
        private bool m_bAlreadyProcessed;
		private System.ComponentModel.Container components;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox m_changeLimiterText;

        public AddRevisionSequence(System.Collections.Generic.List<RevisionScheme> revSchemes)
		{
			InitializeComponent();
            m_valuesList = new System.Collections.ArrayList();
            m_revSchemes = revSchemes;
            m_bAlreadyProcessed = false;
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddRevisionSequence));
            this.m_nameText = new System.Windows.Forms.TextBox();
            this.m_fileNameText = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_browseButton = new System.Windows.Forms.Button();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_helpButton = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.m_changeLimiterText = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_nameText
            // 
            resources.ApplyResources(this.m_nameText, "m_nameText");
            this.m_nameText.Name = "m_nameText";
            this.m_helpProviderDialog.SetShowHelp(this.m_nameText, ((bool)(resources.GetObject("m_nameText.ShowHelp"))));
            // 
            // m_fileNameText
            // 
            resources.ApplyResources(this.m_fileNameText, "m_fileNameText");
            this.m_fileNameText.Name = "m_fileNameText";
            this.m_helpProviderDialog.SetShowHelp(this.m_fileNameText, ((bool)(resources.GetObject("m_fileNameText.ShowHelp"))));
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.m_helpProviderDialog.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this.m_helpProviderDialog.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
            // 
            // m_browseButton
            // 
            resources.ApplyResources(this.m_browseButton, "m_browseButton");
            this.m_browseButton.Name = "m_browseButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_browseButton, ((bool)(resources.GetObject("m_browseButton.ShowHelp"))));
            this.m_browseButton.Click += new System.EventHandler(this.m_browseButton_Click);
            // 
            // m_okButton
            // 
            resources.ApplyResources(this.m_okButton, "m_okButton");
            this.m_okButton.Name = "m_okButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_okButton, ((bool)(resources.GetObject("m_okButton.ShowHelp"))));
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_cancelButton, ((bool)(resources.GetObject("m_cancelButton.ShowHelp"))));
            // 
            // m_helpButton
            // 
            resources.ApplyResources(this.m_helpButton, "m_helpButton");
            this.m_helpButton.Name = "m_helpButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_helpButton, ((bool)(resources.GetObject("m_helpButton.ShowHelp"))));
            this.m_helpButton.Click += new System.EventHandler(this.m_helpButton_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            this.m_helpProviderDialog.SetShowHelp(this.label4, ((bool)(resources.GetObject("label4.ShowHelp"))));
            // 
            // m_changeLimiterText
            // 
            resources.ApplyResources(this.m_changeLimiterText, "m_changeLimiterText");
            this.m_changeLimiterText.Name = "m_changeLimiterText";
            this.m_helpProviderDialog.SetShowHelp(this.m_changeLimiterText, ((bool)(resources.GetObject("m_changeLimiterText.ShowHelp"))));
            // 
            // AddRevisionSequence
            // 
            this.AcceptButton = this.m_okButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.m_changeLimiterText);
            this.Controls.Add(this.m_fileNameText);
            this.Controls.Add(this.m_nameText);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.m_helpButton);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_browseButton);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.m_helpProviderDialog.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.HelpKeyword = "ID_addRevisionScheme.htm";
            this.m_helpProviderDialog.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "AddRevisionSequence";
            this.m_helpProviderDialog.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Load += new System.EventHandler(this.AddRevisionSequence_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        /// <summary>
        /// Nothing changes if the user cancels the picker. The path is shown only after the file
        /// parsed, and the flag is set only if the current delimiter, '.' by default, also fits the
        /// values; after a failed parse the list may still hold the lines read before the error.
        /// </summary>
        private void m_browseButton_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.Multiselect = false;
            openFileDlg.Filter = Resource.IDS_REVISIONSEQ_FILTER;
            openFileDlg.FilterIndex = 0;
            DialogResult result = openFileDlg.ShowDialog();
            if( result == DialogResult.OK )
            {
                m_valuesList.Clear();
                if (!ProcessTextFile(openFileDlg.FileName))
                    return;
                else
                {
                    m_fileNameText.Text = openFileDlg.FileName;
                    if (CheckInvalidDelimiter(false))
                        return;
                    m_bAlreadyProcessed = true;
                }
            }
        }

        /// <summary>
        /// Appends each nonblank line, trimmed of spaces, to m_valuesList and returns false at the
        /// first bad line. For example, lines 'A', ' B ', '' and 'A' add 'A' and 'B', skip the
        /// blank line, then fail on the repeated 'A'.
        /// </summary>
        private bool ProcessTextFile(string fullFileName)
        {
            // Read the values from a file
            System.IO.StreamReader reader = null;

            try
            {
                reader = new System.IO.StreamReader(fullFileName, Encoding.Default);
                string line = string.Empty;
                while((line = reader.ReadLine()) != null)
                {
                    // skip empty lines
                    char[] acWhiteSpaces = {' '};
                    // Only space characters are trimmed, so a line holding just a tab is kept as a
                    // value.
                    line = line.TrimStart(acWhiteSpaces);
                    line = line.TrimEnd(acWhiteSpaces);
                    int iLineLen = line.Length;
                    if (iLineLen > 0)
                    {
                        char[] charText = line.ToCharArray();
                        foreach (char charOne in charText)
                        {
                            // '1-A' passes because '-' is punctuation, while '+' is a math symbol
                            // rather than punctuation, so a line holding it fails.
                            if (!char.IsLetterOrDigit(charOne) && !char.IsWhiteSpace(charOne) && !char.IsPunctuation(charOne) && !char.IsSeparator(charOne))
                            {
                                CommonMessageBox.Show(Resource.IDS_ERROR_PARSINGFILE, Resource.IDS_REVSEQ_ERROR);
                                return false;
                            }
                        }
                        // ArrayList.Contains compares strings with Equals, so the duplicate test
                        // is case-sensitive and 'a' and 'A' are both kept.
                        if (m_valuesList.Contains(line))
                        {
                            CommonMessageBox.Show(Resource.IDS_REVISION_SEQ_DUPLICATE, Resource.IDS_REVSEQ_ERROR);
                            return false;
                        }
                        else
                            m_valuesList.Add(line);
                    }
                }
                // A file with only blank lines yields no values and is rejected.
                if (m_valuesList.Count == 0)
                {
                    CommonMessageBox.Show(Resource.IDS_ERROR_PARSINGFILE, Resource.IDS_REVSEQ_ERROR);
                    return false;
                }

            }
            catch(Exception)
            {
                // Read errors, such as a missing or locked file, return false with no message.
                return false;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            return true;
        }

        /// <summary>
        /// Checks run in this order: name, file existence, delimiter text, a fresh parse with a
        /// delimiter test, then name uniqueness. Any failure returns and leaves the dialog open.
        /// </summary>
        private void m_okButton_Click(object sender, System.EventArgs e)
        {
            if (m_nameText.Text.Trim().Length == 0)
            {
                CommonMessageBox.Show(Resource.IDS_REVISIONSCHEME_NAME_EMPTY, Resource.IDS_REVSEQ_ERROR);
                return;
            }
            if (!ValidateFile(m_fileNameText.Text))
            {
                CommonMessageBox.Show(Resource.IDS_REV_SEQ_INVALID_FILENAME, Resource.IDS_REVSEQ_ERROR);
                return;
            }
            if (m_changeLimiterText.Text.Trim().Length == 0)
            {
                CommonMessageBox.Show(Resource.IDS_REV_SEQ_NULL_DELIMITER, Resource.IDS_REVSEQ_ERROR);
                return;
            }
            m_valuesList.Clear();
            if (!ProcessTextFile(m_fileNameText.Text))
                return;
            if (CheckInvalidDelimiter(false))
                return;

            //Ensure that the unique constraint on the name field of the RevisionScheme

            var rev = (from revSchemeNames in m_revSchemes
                           where revSchemeNames.Name.ToLower().Equals(m_nameText.Text.Trim().ToLower())
                           select revSchemeNames).ToList<RevisionScheme>();

            // The new name is trimmed and both names are lowered, so ' rev a ' clashes with an
            // existing 'Rev A'.
            if (rev.Count > 0)
            {
                CommonMessageBox.Show(Resource.IDS_REVISIONSCHEME_ALREADY_PRESENT, Resource.IDS_REVSEQ_ERROR);
                return;
            }

            if (!m_bAlreadyProcessed)
            {
                m_valuesList.Clear();
                if (!ProcessTextFile(m_fileNameText.Text))
                    return;
            }

            // Setting DialogResult on a modal form closes it, with the list holding the parsed
            // values for ListValues.
            DialogResult = DialogResult.OK;
        }



        private void AddRevisionSequence_Load(object sender, System.EventArgs e)
        {
            // Default delimiter; it still has to pass CheckInvalidDelimiter against the file's
            // values.
            m_changeLimiterText.Text = ".";
        }

        /// <summary>
        /// True only for a nonempty path that names an existing file; a path that FileInfo cannot
        /// accept also gives false.
        /// </summary>
        private bool ValidateFile(string fileName)
        {
            if (fileName.Length == 0) return false;
            try
            {
                FileInfo fileInfo = new FileInfo(fileName);
                return(fileInfo.Exists);
            } 
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when the delimiter is unusable and, unless silent is set, shows a message
        /// for a digit or a clash with a value.
        /// </summary>
        private bool CheckInvalidDelimiter(bool silent)
        {
            string[] digits = {"0", "1", "2", "3", "4", "5", "6", "7", "8", "9"};
            ArrayList numbers = new ArrayList(digits);
            bool invalidDelimieter = false;
            // A delimiter of any length other than one returns true here, before the message step.
            if (m_changeLimiterText.Text.Length !=1)
                return true;//Cant have no delimiter and multi-char delimiter

            // A digit delimiter such as '5' is rejected outright.
            if (numbers.Contains(m_changeLimiterText.Text))
                invalidDelimieter = true;
            if (!invalidDelimieter)
            {
                if (m_valuesList.Count > 0)
                {
                    foreach (string line in m_valuesList)
                    {
                        // Delimiter '.' with a value '1.0' is rejected, because that value
                        // contains the delimiter.
                        if (line.IndexOf(m_changeLimiterText.Text) != -1)
                        {
                            invalidDelimieter = true;
                            break;
                        }
                    }
                }
            }

            if (invalidDelimieter && !silent)
            {
                CommonMessageBox.Show(Resource.IDS_INVALID_DELIMITER, Resource.IDS_INVALID_DELIMITER_ERROR);
            }
            return invalidDelimieter;
        }

        private void m_helpButton_Click(object sender, System.EventArgs e)
        {
            this.ShowHelp();
        }

        /// <summary>
        /// Returns the dialog's own list, which a later Browse or OK click clears and refills.
        /// </summary>
        public System.Collections.ArrayList ListValues
        {
            get
            {
                return m_valuesList;
            }
        }

        public string SequenceName
        {
            get
            {
                return m_nameText.Text.Trim();
            }
        }

        /// <summary>
        /// Untrimmed text; after a successful OK it is exactly one non-digit character that appears
        /// in no value.
        /// </summary>
        public string Delimiter
        {
            get
            {
                return m_changeLimiterText.Text;
            }
        }
	}
}
