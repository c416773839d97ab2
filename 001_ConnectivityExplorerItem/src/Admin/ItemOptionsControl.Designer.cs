namespace Connectivity.Explorer.Item.Admin
{
  partial class ItemOptionsControl
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ItemOptionsControl));
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.m_restrictAssignDesignFilesCheckbox = new System.Windows.Forms.CheckBox();
      this.m_headerLabelControl = new Connectivity.Common.HeaderLabelControl();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // pictureBox1
      // 
      resources.ApplyResources(this.pictureBox1, "pictureBox1");
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.TabStop = false;
      // 
      // m_restrictAssignDesignFilesCheckbox
      // 
      resources.ApplyResources(this.m_restrictAssignDesignFilesCheckbox, "m_restrictAssignDesignFilesCheckbox");
      this.m_restrictAssignDesignFilesCheckbox.Name = "m_restrictAssignDesignFilesCheckbox";
      this.m_restrictAssignDesignFilesCheckbox.UseVisualStyleBackColor = true;
      this.m_restrictAssignDesignFilesCheckbox.CheckedChanged += new System.EventHandler(this.m_restrictAssignDesignFilesCheckbox_CheckedChanged);
      // 
      // m_headerLabelControl
      // 
      resources.ApplyResources(this.m_headerLabelControl, "m_headerLabelControl");
      this.m_headerLabelControl.Name = "m_headerLabelControl";
      this.m_headerLabelControl.TabStop = false;
      // 
      // ItemOptionsControl
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.m_restrictAssignDesignFilesCheckbox);
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.m_headerLabelControl);
      this.Name = "ItemOptionsControl";
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private Connectivity.Common.HeaderLabelControl m_headerLabelControl;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.CheckBox m_restrictAssignDesignFilesCheckbox;
  }
}
