namespace Connectivity.Application.FilestoreConsole
{
    partial class SetFilestorePathForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetFilestorePathForm));
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_filestoreTextBox = new System.Windows.Forms.TextBox();
            this.m_folderBrowseButton = new System.Windows.Forms.Button();
            this.m_defaultFilestoreRadioButton = new System.Windows.Forms.RadioButton();
            this.m_selectFilestoreRadioButton = new System.Windows.Forms.RadioButton();
            this.m_defaultFileStoreLabel = new System.Windows.Forms.Label();
            this.m_helpButton = new System.Windows.Forms.Button();
            this.m_errorProvider = new Connectivity.Common.ExtendedErrorProvider();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_cancelButton, ((bool)(resources.GetObject("m_cancelButton.ShowHelp"))));
            // 
            // m_okButton
            // 
            resources.ApplyResources(this.m_okButton, "m_okButton");
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Name = "m_okButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_okButton, ((bool)(resources.GetObject("m_okButton.ShowHelp"))));
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_filestoreTextBox
            // 
            resources.ApplyResources(this.m_filestoreTextBox, "m_filestoreTextBox");
            this.m_filestoreTextBox.Name = "m_filestoreTextBox";
            this.m_helpProviderDialog.SetShowHelp(this.m_filestoreTextBox, ((bool)(resources.GetObject("m_filestoreTextBox.ShowHelp"))));
            // 
            // m_folderBrowseButton
            // 
            resources.ApplyResources(this.m_folderBrowseButton, "m_folderBrowseButton");
            this.m_folderBrowseButton.Name = "m_folderBrowseButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_folderBrowseButton, ((bool)(resources.GetObject("m_folderBrowseButton.ShowHelp"))));
            this.m_folderBrowseButton.Click += new System.EventHandler(this.m_folderBrowseButton_Click);
            // 
            // m_defaultFilestoreRadioButton
            // 
            resources.ApplyResources(this.m_defaultFilestoreRadioButton, "m_defaultFilestoreRadioButton");
            this.m_defaultFilestoreRadioButton.Name = "m_defaultFilestoreRadioButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_defaultFilestoreRadioButton, ((bool)(resources.GetObject("m_defaultFilestoreRadioButton.ShowHelp"))));
            // 
            // m_selectFilestoreRadioButton
            // 
            resources.ApplyResources(this.m_selectFilestoreRadioButton, "m_selectFilestoreRadioButton");
            this.m_selectFilestoreRadioButton.Name = "m_selectFilestoreRadioButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_selectFilestoreRadioButton, ((bool)(resources.GetObject("m_selectFilestoreRadioButton.ShowHelp"))));
            this.m_selectFilestoreRadioButton.CheckedChanged += new System.EventHandler(this.m_selectFilestoreRadioButton_CheckedChanged);
            // 
            // m_defaultFileStoreLabel
            // 
            resources.ApplyResources(this.m_defaultFileStoreLabel, "m_defaultFileStoreLabel");
            this.m_defaultFileStoreLabel.Name = "m_defaultFileStoreLabel";
            this.m_helpProviderDialog.SetShowHelp(this.m_defaultFileStoreLabel, ((bool)(resources.GetObject("m_defaultFileStoreLabel.ShowHelp"))));
            this.m_defaultFileStoreLabel.UseMnemonic = false;
            // 
            // m_helpButton
            // 
            resources.ApplyResources(this.m_helpButton, "m_helpButton");
            this.m_helpProviderDialog.SetHelpKeyword(this.m_helpButton, resources.GetString("m_helpButton.HelpKeyword"));
            this.m_helpProviderDialog.SetHelpNavigator(this.m_helpButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("m_helpButton.HelpNavigator"))));
            this.m_helpButton.Name = "m_helpButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_helpButton, ((bool)(resources.GetObject("m_helpButton.ShowHelp"))));
            this.m_helpButton.Click += new System.EventHandler(this.m_helpButton_Click);
            // 
            // m_errorProvider
            // 
            this.m_errorProvider.ContainerControl = this;
            // 
            // SetFilestorePathForm
            // 
            this.AcceptButton = this.m_okButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.m_helpButton);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_defaultFileStoreLabel);
            this.Controls.Add(this.m_selectFilestoreRadioButton);
            this.Controls.Add(this.m_defaultFilestoreRadioButton);
            this.Controls.Add(this.m_folderBrowseButton);
            this.Controls.Add(this.m_filestoreTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.HelpKeyword = "ID_createvault.htm";
            this.m_helpProviderDialog.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.m_helpProviderDialog.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "SetFilestorePathForm";
            this.PersistLocation = true;
            this.m_helpProviderDialog.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.TextBox m_filestoreTextBox;
        private System.Windows.Forms.Button m_folderBrowseButton;
        private System.Windows.Forms.RadioButton m_defaultFilestoreRadioButton;
        private System.Windows.Forms.Label m_defaultFileStoreLabel;
        private System.Windows.Forms.RadioButton m_selectFilestoreRadioButton;
        private System.Windows.Forms.Button m_helpButton;
        #region fields
        private string m_defaultFileStore;
        private Connectivity.Common.ExtendedErrorProvider m_errorProvider;
        private string m_dbName;
        #endregion fields
        #region properties

        public string FilestoreLocation
        {
            get
            {
                //return the default path.
                if (this.m_defaultFilestoreRadioButton.Checked)
                {
                    return this.m_defaultFileStore;
                }
                //return the specified path
                return this.m_filestoreTextBox.Text;
            }
        }
        #endregion properties
    }
}
