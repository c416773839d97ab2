/*
 * Hosts a user control, created at run time from a given type, inside a tab page and keeps it
 * sized to fill the page, while selection changes are forwarded to a dispatcher together with this
 * tab's id and its control.
 */
using System;
using System.Windows.Forms;

using Connectivity.Explorer.Framework;

namespace Connectivity.Explorer.Document
{
	public class CommandExtensionItemTabPageControl : TabPageControl
	{
		string mId;
		string mLabel;
		ICommandExtensionTabEventDispatcher mEventDispatcher;

		UserControl mUserControlInstance;

		public CommandExtensionItemTabPageControl(string id, string label,
			Type userControlType,
			ICommandExtensionTabEventDispatcher dispatcher)
		{
			this.mId = id;
			this.mEventDispatcher = dispatcher;

			mLabel = label;

			// Any failure while creating or adding the control is swallowed, so the tab still
			// exists and mUserControlInstance may stay null.
			try
			{
				this.Resize += new EventHandler(FileDetailTabHost_Resize);

				// A type that is not a UserControl leaves the instance null through the cast.
				mUserControlInstance = Activator.CreateInstance(userControlType) as UserControl;

				this.Controls.Add(mUserControlInstance);

				this.SuspendLayout();
				this.Dock = DockStyle.Fill;

				this.mUserControlInstance.Size = this.Size;

				this.ResumeLayout();
			}
			catch
			{
			}
		}

		void FileDetailTabHost_Resize(object sender, EventArgs e)
		{
			// The null check covers a failed creation in the constructor.
			if (mUserControlInstance != null)
				mUserControlInstance.Size = Size;
		}

		public void Populate(Connectivity.Explorer.Item.ItemRevisionExplorerObject selectedObject)
		{
			mEventDispatcher.SendSelectionChanged(this.mId, mUserControlInstance, selectedObject);
		}

		public override string Label
		{
			get
			{
				return this.mLabel;
			}
		}

		public override string HelpContext
		{
			get { return "Item Master"; }
		}
	}
}
