/*
 * A dialog for editing the access control list of item life cycle states and choosing whether that
 * list is enforced. The constructor loads the current ACL into the security control. Load then
 * reads the enforcement flag and enables the control to match it, and the checkbox handler keeps
 * the two in step afterwards. OK sends the flag and the edited ACL together in one update call.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Connectivity.Common;
using Connectivity.Application.VaultBase;
using Connectivity.Services.Item;
using Connectivity.Explorer.Document;
using Connectivity.Explorer.Framework;
using Connectivity.Request.Foundation;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Request.Runtime;

namespace Connectivity.Explorer.Item.Admin
{
    public class ConfigureLifeCycleSecurity : ExplorerDialog
    {
        private System.ComponentModel.IContainer components;
        private SecurityControl m_securityControl;
        private Button m_okBtn;
        private Button m_cancelBtn;
        private Button m_helpButton;
        private CheckBox m_enforceLockingCheckBox;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureLifeCycleSecurity));
            this.m_okBtn = new System.Windows.Forms.Button();
            this.m_cancelBtn = new System.Windows.Forms.Button();
            this.m_helpButton = new System.Windows.Forms.Button();
            this.m_enforceLockingCheckBox = new System.Windows.Forms.CheckBox();
            this.m_securityControl = new Connectivity.Explorer.Document.SecurityControl();
            this.SuspendLayout();
            resources.ApplyResources(this.m_okBtn, "m_okBtn");
            this.m_okBtn.Name = "m_okBtn";
            this.m_helpProviderDialog.SetShowHelp(this.m_okBtn, ((bool)(resources.GetObject("m_okBtn.ShowHelp"))));
            this.m_okBtn.UseVisualStyleBackColor = true;
            this.m_okBtn.Click += new System.EventHandler(this.m_okBtn_Click);
            resources.ApplyResources(this.m_cancelBtn, "m_cancelBtn");
            this.m_cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelBtn.Name = "m_cancelBtn";
            this.m_helpProviderDialog.SetShowHelp(this.m_cancelBtn, ((bool)(resources.GetObject("m_cancelBtn.ShowHelp"))));
            this.m_cancelBtn.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.m_helpButton, "m_helpButton");
            this.m_helpButton.Name = "m_helpButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_helpButton, ((bool)(resources.GetObject("m_helpButton.ShowHelp"))));
            this.m_helpButton.UseVisualStyleBackColor = true;
            this.m_helpButton.Click += new System.EventHandler(this.m_helpButton_Click);
            resources.ApplyResources(this.m_enforceLockingCheckBox, "m_enforceLockingCheckBox");
            this.m_enforceLockingCheckBox.Name = "m_enforceLockingCheckBox";
            this.m_helpProviderDialog.SetShowHelp(this.m_enforceLockingCheckBox, ((bool)(resources.GetObject("m_enforceLockingCheckBox.ShowHelp"))));
            resources.ApplyResources(this.m_securityControl, "m_securityControl");
            this.m_securityControl.Name = "m_securityControl";
            this.m_helpProviderDialog.SetShowHelp(this.m_securityControl, ((bool)(resources.GetObject("m_securityControl.ShowHelp"))));
            this.AcceptButton = this.m_okBtn;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelBtn;
            this.Controls.Add(this.m_enforceLockingCheckBox);
            this.Controls.Add(this.m_helpButton);
            this.Controls.Add(this.m_cancelBtn);
            this.Controls.Add(this.m_okBtn);
            this.Controls.Add(this.m_securityControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.HelpKeyword = "ID_ItemLifecycleSecurity.htm";
            this.m_helpProviderDialog.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.m_helpProviderDialog.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.m_helpProviderDialog.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "ConfigureLifeCycleSecurity";
            this.PersistLocation = true;
            this.m_helpProviderDialog.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Load += new System.EventHandler(this.ConfigureLifeCycleSecurity_Load);
            this.ResumeLayout(false);
        }
        public ConfigureLifeCycleSecurity()
        {
            InitializeComponent();
            // The ACL is loaded here, before Load reads the flag, with no try block, so a failure
            // throws out of the constructor.
            m_securityControl.Initialize(LifeCycleServices.Instance.GetItemLifeCycleStatesACL());
        }
        private void m_helpButton_Click(object sender, EventArgs e)
        {
            ShowHelp();
        }
        private void ConfigureLifeCycleSecurity_Load(object sender, EventArgs e)
        {
            // The handler is attached before Checked is set, so setting it to true also fires the
            // handler. The two lines after the assignment cover the case where the value stays
            // false and no change event fires.
            m_enforceLockingCheckBox.CheckedChanged += new EventHandler(m_enforceLockingCheckBox_CheckedChanged);
            try
            {
                m_enforceLockingCheckBox.Checked = ItemServices.Instance.GetUseACLForItemLifeCycleStates();
                m_securityControl.Enabled = m_enforceLockingCheckBox.Checked;
                m_securityControl.SetACLControlEnable(m_enforceLockingCheckBox.Checked);
            }
            catch (Exception ex)
            {
                CommonMessageBox.Show(ex);
                DialogResult = DialogResult.Cancel;
                this.Dispose();
            }
        }
        private void m_enforceLockingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            m_securityControl.Enabled = m_enforceLockingCheckBox.Checked;
            m_securityControl.SetACLControlEnable(m_enforceLockingCheckBox.Checked);
        }
        private void m_okBtn_Click(object sender, EventArgs e)
        {
            // The ACL is read even when enforcement is unchecked, so edits made while it was
            // enabled are still sent.
            Acl lifeCycleStatesACL = m_securityControl.GetUpdatedAcl();
            try
            {
                LifeCycleServices.Instance.UpdateItemLifeCycleStatesACLAndSecurity(m_enforceLockingCheckBox.Checked, lifeCycleStatesACL);
                DialogResult = DialogResult.OK;
            }
            catch (Exception exc)
            {
                CommonMessageBox.Show(exc);
                // None keeps the dialog open after a failed save, and the next click re-reads the
                // ACL.
                DialogResult = DialogResult.None;
            }
        }
    }
}
