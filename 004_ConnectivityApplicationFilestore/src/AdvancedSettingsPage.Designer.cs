using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Connectivity.Common;

namespace Connectivity.Application.FilestoreConsole
{
    public partial class AdvancedSettingsPage
    {
        private System.ComponentModel.IContainer components;
        private HeaderLabelControl m_settingsHeaderLabelControl;
        private PictureBox m_settingsPictureBox;
        private Button m_connectionSettingsButton;
        private Label m_labelBasicSettings;
        private TableLayoutPanel tableLayoutPanel1;
        private HeaderLabelControl m_emailHeaderLabelControl;
        private Label m_labelAdvancedSettings;
        private Button m_advancedSettingButton;
        private PictureBox m_settingsPictureBoxex;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedSettingsPage));
            this.m_settingsHeaderLabelControl = new Connectivity.Common.HeaderLabelControl();
            this.m_settingsPictureBox = new System.Windows.Forms.PictureBox();
            this.m_connectionSettingsButton = new System.Windows.Forms.Button();
            this.m_labelBasicSettings = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_emailHeaderLabelControl = new Connectivity.Common.HeaderLabelControl();
            this.m_labelAdvancedSettings = new System.Windows.Forms.Label();
            this.m_advancedSettingButton = new System.Windows.Forms.Button();
            this.m_settingsPictureBoxex = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_settingsPictureBox)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_settingsPictureBoxex)).BeginInit();
            this.SuspendLayout();
            // 
            // m_settingsHeaderLabelControl
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.m_settingsHeaderLabelControl, 3);
            resources.ApplyResources(this.m_settingsHeaderLabelControl, "m_settingsHeaderLabelControl");
            this.m_settingsHeaderLabelControl.Name = "m_settingsHeaderLabelControl";
            this.m_settingsHeaderLabelControl.TabStop = false;
            // 
            // m_settingsPictureBox
            // 
            resources.ApplyResources(this.m_settingsPictureBox, "m_settingsPictureBox");
            this.m_settingsPictureBox.Name = "m_settingsPictureBox";
            this.m_settingsPictureBox.TabStop = false;
            // 
            // m_connectionSettingsButton
            // 
            this.m_connectionSettingsButton.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.m_connectionSettingsButton, "m_connectionSettingsButton");
            this.m_connectionSettingsButton.Name = "m_connectionSettingsButton";
            this.m_connectionSettingsButton.UseVisualStyleBackColor = true;
            this.m_connectionSettingsButton.Click += new System.EventHandler(this.m_basicSettingsButton_Click);
            // 
            // m_labelBasicSettings
            // 
            resources.ApplyResources(this.m_labelBasicSettings, "m_labelBasicSettings");
            this.m_labelBasicSettings.Name = "m_labelBasicSettings";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_settingsHeaderLabelControl, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_settingsPictureBox, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_labelBasicSettings, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_connectionSettingsButton, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_emailHeaderLabelControl, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_labelAdvancedSettings, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.m_advancedSettingButton, 2, 3);
            this.tableLayoutPanel1.Controls.Add(this.m_settingsPictureBoxex, 0, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_emailHeaderLabelControl
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.m_emailHeaderLabelControl, 3);
            resources.ApplyResources(this.m_emailHeaderLabelControl, "m_emailHeaderLabelControl");
            this.m_emailHeaderLabelControl.Name = "m_emailHeaderLabelControl";
            this.m_emailHeaderLabelControl.TabStop = false;
            // 
            // m_labelAdvancedSettings
            // 
            resources.ApplyResources(this.m_labelAdvancedSettings, "m_labelAdvancedSettings");
            this.m_labelAdvancedSettings.Name = "m_labelAdvancedSettings";
            // 
            // m_advancedSettingButton
            // 
            this.m_advancedSettingButton.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.m_advancedSettingButton, "m_advancedSettingButton");
            this.m_advancedSettingButton.Name = "m_advancedSettingButton";
            this.m_advancedSettingButton.UseVisualStyleBackColor = true;
            this.m_advancedSettingButton.Click += new System.EventHandler(this.m_advancedSettingsButton_Click);
            // 
            // m_settingsPictureBoxex
            // 
            resources.ApplyResources(this.m_settingsPictureBoxex, "m_settingsPictureBoxex");
            this.m_settingsPictureBoxex.Name = "m_settingsPictureBoxex";
            this.m_settingsPictureBoxex.TabStop = false;
            // 
            // AdvancedSettingsPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "AdvancedSettingsPage";
            ((System.ComponentModel.ISupportInitialize)(this.m_settingsPictureBox)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_settingsPictureBoxex)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
