namespace Connectivity.Application.FilestoreConsole
{
    using System.ComponentModel;
    using System.Windows.Forms;
    using DevExpress.XtraEditors;
    
    using Common;
    using Explorer.Framework;

    partial class LogFileFindControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogFileFindControl));
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_labelPanel = new System.Windows.Forms.Panel();
            this.m_label = new System.Windows.Forms.Label();
            this.m_textPanel = new System.Windows.Forms.Panel();
            this.m_textEdit = new DevExpress.XtraEditors.TextEdit();
            this.m_nextPanel = new System.Windows.Forms.Panel();
            this.m_nextButton = new DevExpress.XtraEditors.SimpleButton();
            this.m_previousPanel = new System.Windows.Forms.Panel();
            this.m_previousButton = new DevExpress.XtraEditors.SimpleButton();
            this.m_checkBoxPanel = new System.Windows.Forms.Panel();
            this.m_matchCaseCheckBox = new System.Windows.Forms.CheckBox();
            this.m_tableLayoutPanel.SuspendLayout();
            this.m_labelPanel.SuspendLayout();
            this.m_textPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_textEdit.Properties)).BeginInit();
            this.m_nextPanel.SuspendLayout();
            this.m_previousPanel.SuspendLayout();
            this.m_checkBoxPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tableLayoutPanel
            // 
            resources.ApplyResources(this.m_tableLayoutPanel, "m_tableLayoutPanel");
            this.m_tableLayoutPanel.Controls.Add(this.m_labelPanel, 0, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_textPanel, 1, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_nextPanel, 2, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_previousPanel, 3, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_checkBoxPanel, 4, 0);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            // 
            // m_labelPanel
            // 
            this.m_labelPanel.Controls.Add(this.m_label);
            resources.ApplyResources(this.m_labelPanel, "m_labelPanel");
            this.m_labelPanel.Name = "m_labelPanel";
            // 
            // m_label
            // 
            resources.ApplyResources(this.m_label, "m_label");
            this.m_label.Name = "m_label";
            // 
            // m_textPanel
            // 
            this.m_textPanel.Controls.Add(this.m_textEdit);
            resources.ApplyResources(this.m_textPanel, "m_textPanel");
            this.m_textPanel.Name = "m_textPanel";
            // 
            // m_textEdit
            // 
            resources.ApplyResources(this.m_textEdit, "m_textEdit");
            this.m_textEdit.Name = "m_textEdit";
            this.m_textEdit.EditValueChanged += new System.EventHandler(this.m_textEdit_EditValueChanged);
            this.m_textEdit.Leave += new System.EventHandler(this.m_textEdit_Leave);
            this.m_textEdit.Enter += new System.EventHandler(this.m_textEdit_Enter);
            // 
            // m_nextPanel
            // 
            this.m_nextPanel.Controls.Add(this.m_nextButton);
            resources.ApplyResources(this.m_nextPanel, "m_nextPanel");
            this.m_nextPanel.Name = "m_nextPanel";
            // 
            // m_nextButton
            // 
            this.m_nextButton.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.m_nextButton.Appearance.Options.UseBackColor = true;
            this.m_nextButton.Appearance.Options.UseTextOptions = true;
            this.m_nextButton.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            this.m_nextButton.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.UltraFlat;
            resources.ApplyResources(this.m_nextButton, "m_nextButton");
            this.m_nextButton.Image = ((System.Drawing.Image)(resources.GetObject("m_nextButton.Image")));
            this.m_nextButton.Name = "m_nextButton";
            this.m_nextButton.Click += new System.EventHandler(this.m_nextButton_Click);
            // 
            // m_previousPanel
            // 
            this.m_previousPanel.Controls.Add(this.m_previousButton);
            resources.ApplyResources(this.m_previousPanel, "m_previousPanel");
            this.m_previousPanel.Name = "m_previousPanel";
            // 
            // m_previousButton
            // 
            this.m_previousButton.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.m_previousButton.Appearance.Options.UseBackColor = true;
            this.m_previousButton.Appearance.Options.UseTextOptions = true;
            this.m_previousButton.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            this.m_previousButton.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.UltraFlat;
            resources.ApplyResources(this.m_previousButton, "m_previousButton");
            this.m_previousButton.Image = ((System.Drawing.Image)(resources.GetObject("m_previousButton.Image")));
            this.m_previousButton.Name = "m_previousButton";
            this.m_previousButton.Click += new System.EventHandler(this.m_previousButton_Click);
            // 
            // m_checkBoxPanel
            // 
            this.m_checkBoxPanel.Controls.Add(this.m_matchCaseCheckBox);
            resources.ApplyResources(this.m_checkBoxPanel, "m_checkBoxPanel");
            this.m_checkBoxPanel.Name = "m_checkBoxPanel";
            // 
            // m_matchCaseCheckBox
            // 
            resources.ApplyResources(this.m_matchCaseCheckBox, "m_matchCaseCheckBox");
            this.m_matchCaseCheckBox.Name = "m_matchCaseCheckBox";
            this.m_matchCaseCheckBox.UseVisualStyleBackColor = true;
            // 
            // LogFileFindControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tableLayoutPanel);
            this.Name = "LogFileFindControl";
            this.m_tableLayoutPanel.ResumeLayout(false);
            this.m_labelPanel.ResumeLayout(false);
            this.m_textPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_textEdit.Properties)).EndInit();
            this.m_nextPanel.ResumeLayout(false);
            this.m_previousPanel.ResumeLayout(false);
            this.m_checkBoxPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private TableLayoutPanel m_tableLayoutPanel;
        private Panel m_labelPanel;
        private Label m_label;
        private Panel m_textPanel;
        private TextEdit m_textEdit;
        private Panel m_nextPanel;
        private SimpleButton m_nextButton;
        private Panel m_previousPanel;
        private SimpleButton m_previousButton;
        private Panel m_checkBoxPanel;
        private CheckBox m_matchCaseCheckBox;
    }
}
