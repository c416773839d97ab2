/*
 * Draws a header strip with an icon, a title and a subheader line. Each property reads and writes
 * the picture box or a label directly, so a new value shows at once.
 */
namespace Connectivity.Application.FilestoreConsole
{
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class ViewReportHeader : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.PictureBox m_pictureBox;
		private System.Windows.Forms.Label m_labelHeaderName;
		private System.Windows.Forms.Label m_labelLocation;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Mnemonics are off on both labels, so an ampersand in a name displays literally.
		/// </summary>
		public string HeaderName
		{
			get { return m_labelHeaderName.Text; }
			set { m_labelHeaderName.Text = value; }
		}

		public string SubHeader
		{
			get { return m_labelLocation.Text; }
			set { m_labelLocation.Text = value; }
		}

		public Image Image
		{
			get { return m_pictureBox.Image; }
			set { m_pictureBox.Image = value; }
		}

		/// <summary>
		/// Calls the default constructor first, because the labels and picture box exist only after
		/// InitializeComponent runs.
		/// </summary>
		public ViewReportHeader(string headerName, Image image) : this()
		{
			m_labelHeaderName.Text = headerName;
			m_pictureBox.Image = image;
		}

		public ViewReportHeader()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewReportHeader));
			this.m_pictureBox = new System.Windows.Forms.PictureBox();
			this.m_labelHeaderName = new System.Windows.Forms.Label();
			this.m_labelLocation = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// m_pictureBox
			// 
			resources.ApplyResources(this.m_pictureBox, "m_pictureBox");
			this.m_pictureBox.Name = "m_pictureBox";
			this.m_pictureBox.TabStop = false;
			// 
			// m_labelHeaderName
			// 
			resources.ApplyResources(this.m_labelHeaderName, "m_labelHeaderName");
			this.m_labelHeaderName.Name = "m_labelHeaderName";
			this.m_labelHeaderName.UseMnemonic = false;
			// 
			// m_labelLocation
			// 
			resources.ApplyResources(this.m_labelLocation, "m_labelLocation");
			this.m_labelLocation.Name = "m_labelLocation";
			this.m_labelLocation.UseMnemonic = false;
			// 
			// ViewReportHeader
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.m_labelHeaderName);
			this.Controls.Add(this.m_labelLocation);
			this.Controls.Add(this.m_pictureBox);
			this.Name = "ViewReportHeader";
			((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
