namespace Connectivity.Application.FilestoreConsole
{
    partial class MoveFilestoreForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MoveFilestoreForm));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_newFilestoreTextBox = new System.Windows.Forms.TextBox();
            this.m_folderBrowseButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_currentFilestoreLabel = new System.Windows.Forms.TextBox();
            this.m_helpButton = new System.Windows.Forms.Button();
            this.m_errorProvider = new Connectivity.Common.ExtendedErrorProvider();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.m_helpProviderDialog.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.m_helpProviderDialog.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // m_newFilestoreTextBox
            // 
            resources.ApplyResources(this.m_newFilestoreTextBox, "m_newFilestoreTextBox");
            this.m_newFilestoreTextBox.Name = "m_newFilestoreTextBox";
            this.m_helpProviderDialog.SetShowHelp(this.m_newFilestoreTextBox, ((bool)(resources.GetObject("m_newFilestoreTextBox.ShowHelp"))));
            this.m_newFilestoreTextBox.TextChanged += new System.EventHandler(this.m_newFilestoreTextBox_TextChanged);
            // 
            // m_folderBrowseButton
            // 
            resources.ApplyResources(this.m_folderBrowseButton, "m_folderBrowseButton");
            this.m_folderBrowseButton.Name = "m_folderBrowseButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_folderBrowseButton, ((bool)(resources.GetObject("m_folderBrowseButton.ShowHelp"))));
            this.m_folderBrowseButton.Click += new System.EventHandler(this.m_folderBrowseButton_Click);
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_cancelButton, ((bool)(resources.GetObject("m_cancelButton.ShowHelp"))));
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // m_okButton
            // 
            resources.ApplyResources(this.m_okButton, "m_okButton");
            this.m_okButton.Name = "m_okButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_okButton, ((bool)(resources.GetObject("m_okButton.ShowHelp"))));
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_currentFilestoreLabel
            // 
            resources.ApplyResources(this.m_currentFilestoreLabel, "m_currentFilestoreLabel");
            this.m_currentFilestoreLabel.Name = "m_currentFilestoreLabel";
            this.m_currentFilestoreLabel.ReadOnly = true;
            this.m_helpProviderDialog.SetShowHelp(this.m_currentFilestoreLabel, ((bool)(resources.GetObject("m_currentFilestoreLabel.ShowHelp"))));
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
            // MoveFilestoreForm
            // 
            this.AcceptButton = this.m_okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.m_helpButton);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_currentFilestoreLabel);
            this.Controls.Add(this.m_newFilestoreTextBox);
            this.Controls.Add(this.m_folderBrowseButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.HelpKeyword = "ID_movefilestore.htm";
            this.m_helpProviderDialog.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.m_helpProviderDialog.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "MoveFilestoreForm";
            this.PersistLocation = true;
            this.m_helpProviderDialog.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox m_newFilestoreTextBox;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.Button m_folderBrowseButton;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.TextBox m_currentFilestoreLabel;
        private System.Windows.Forms.Button m_helpButton;
        private Connectivity.Common.ExtendedErrorProvider m_errorProvider;

        public string NewFilestore
        {
            get
            {
                return this.m_newFilestoreTextBox.Text;
            }
        }
    }
}
