/*
 * Admin-tool panel that turns DWF watermarking on or off and opens a dialog to edit the watermark
 * definitions, all through a WatermarkSetupController. Initialize creates the controller, and
 * assigning it copies the controller's Enabled flag into the checkbox and the Configure button.
 * After that, the checkbox handler writes each change back to the controller and keeps the
 * button's enabled state in step with the checkbox. The button reads the definitions, shows them
 * in a dialog and saves them only when the dialog returns OK.
 */
using System.Windows.Forms;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;
using Connectivity.Explorer.Admin;
using Connectivity.Common;

namespace Connectivity.Explorer.Item.Admin
{
    /// <summary>
    /// DWF water mark control
    /// UserControl that gets embedded into admin tool
    /// </summary>
    public class DwfWaterMarkControl : UserControl, IAdminInitializer
    {
        /// <summary>
        /// Set just before the handler reverts the checkbox after a failed write, so the
        /// CheckedChanged event raised by that revert returns early instead of writing to the
        /// controller again; the flag clears itself on that event.
        /// </summary>
        private bool m_ignoreCheckChanged;

        /// <summary>
        /// Null until Initialize succeeds; the button and checkbox handlers dereference it without
        /// a null check.
        /// </summary>
        private WatermarkSetupController m_watermarkSetupController;

        private System.ComponentModel.IContainer components;
        private HeaderLabelControl m_dwfWaterMarkHeaderLabel;
        private CheckBox m_enableWaterMarkCheckBox;
        private Button m_configureButton;
        private PictureBox m_pictureBox;

        public WatermarkSetupController WatermarkSetupController
        {
            set
            {
                m_watermarkSetupController = value;
                // Setting Checked raises CheckedChanged; the handler then finds the controller
                // already equal to the checkbox and writes nothing back.
                m_enableWaterMarkCheckBox.Checked = m_watermarkSetupController.Enabled;
                m_configureButton.Enabled = m_enableWaterMarkCheckBox.Checked;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DwfWaterMarkControl()
        {
            InitializeComponent();
            m_enableWaterMarkCheckBox.CheckedChanged += new System.EventHandler(m_enableWaterMarkCheckBox_CheckedChanged);
        }

        private void m_configureButton_Click(object sender, System.EventArgs e)
        {
            // The wait cursor covers the calls that read and save definitions; the finally block
            // restores it even when either call throws.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                DWFWatermarkList waterMarkList = m_watermarkSetupController.GetDWFWatermarkDefinitions();
                CustomizeWatermarkDialog dialog = new CustomizeWatermarkDialog(waterMarkList);
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Definitions are saved only on OK, so a cancelled dialog discards its edits.
                    m_watermarkSetupController.UpdateDWFWatermarkDefinitions(dialog.WaterMarkList);
                }
            }
            catch (System.Exception exception)
            {
                CommonMessageBox.Show(exception);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void m_enableWaterMarkCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (m_ignoreCheckChanged)
            {
                m_ignoreCheckChanged = false;
                return;
            }
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                try
                {
                    // Comparing first avoids writing to the controller when the change came from
                    // syncing the checkbox to it, as the WatermarkSetupController setter does.
                    if (m_watermarkSetupController.Enabled != m_enableWaterMarkCheckBox.Checked)
                    {
                        m_watermarkSetupController.Enabled = m_enableWaterMarkCheckBox.Checked;
                    }
                    if (m_configureButton.Enabled != m_enableWaterMarkCheckBox.Checked)
                    {
                        m_configureButton.Enabled = m_enableWaterMarkCheckBox.Checked;
                    }
                }
                catch (System.Exception exception)
                {
                    CommonMessageBox.Show(exception);
                    // If setting Enabled failed, the checkbox is put back to the controller's
                    // current value, and the flag makes the CheckedChanged event from that revert
                    // return early.
                    m_ignoreCheckChanged = true;
                    checkBox.Checked = m_watermarkSetupController.Enabled;
                }
            }
        }

        #region IAdminInitializer Members

        public bool Initialize(AdminToolRightsTypeEnum rightsType)
        {
            try
            {
                // Assigning through the property setter rather than the field is what copies the
                // controller's Enabled state into the checkbox and button.
                this.WatermarkSetupController = new WatermarkSetupController();
            }
            catch (System.Exception exception)
            {
                // On failure the panel shows watermarking as off with the Configure button
                // unusable, and the false result reports to the admin tool that initialization did
                // not succeed.
                m_configureButton.Enabled = false;
                m_enableWaterMarkCheckBox.Checked = false;
                CommonMessageBox.Show(exception);
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DwfWaterMarkControl));
            this.m_dwfWaterMarkHeaderLabel = new HeaderLabelControl();
            this.m_enableWaterMarkCheckBox = new CheckBox();
            this.m_configureButton = new Button();
            this.m_pictureBox = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_dwfWaterMarkHeaderLabel
            // 
            resources.ApplyResources(this.m_dwfWaterMarkHeaderLabel, "m_dwfWaterMarkHeaderLabel");
            this.m_dwfWaterMarkHeaderLabel.Name = "m_dwfWaterMarkHeaderLabel";
            this.m_dwfWaterMarkHeaderLabel.TabStop = false;
            // 
            // m_enableWaterMarkCheckBox
            // 
            resources.ApplyResources(this.m_enableWaterMarkCheckBox, "m_enableWaterMarkCheckBox");
            this.m_enableWaterMarkCheckBox.Name = "m_enableWaterMarkCheckBox";
            this.m_enableWaterMarkCheckBox.UseVisualStyleBackColor = true;
            this.m_enableWaterMarkCheckBox.CheckedChanged += new System.EventHandler(this.m_enableWaterMarkCheckBox_CheckedChanged);
            // 
            // m_configureButton
            // 
            resources.ApplyResources(this.m_configureButton, "m_configureButton");
            this.m_configureButton.Name = "m_configureButton";
            this.m_configureButton.UseVisualStyleBackColor = true;
            this.m_configureButton.Click += new System.EventHandler(this.m_configureButton_Click);
            // 
            // m_pictureBox
            // 
            resources.ApplyResources(this.m_pictureBox, "m_pictureBox");
            this.m_pictureBox.Name = "m_pictureBox";
            this.m_pictureBox.TabStop = false;
            // 
            // DwfWaterMarkControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_pictureBox);
            this.Controls.Add(this.m_configureButton);
            this.Controls.Add(this.m_enableWaterMarkCheckBox);
            this.Controls.Add(this.m_dwfWaterMarkHeaderLabel);
            this.Name = "DwfWaterMarkControl";
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
