using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Explorer.Document;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Document;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// Chooses the earlier released revision to restore an item to and whether only its files
    /// are restored (offered when the item has file links).
    /// </summary>
    public class RestoreItemForm : ExplorerDialog
    {
        private readonly ListView m_revisions = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private readonly CheckBox m_filesOnly = new CheckBox { Dock = DockStyle.Bottom, Text = "Restore the linked files only", Height = 26, Padding = new Padding(6, 0, 0, 0) };
        private readonly Button m_okButton = new Button { Text = "Restore", DialogResult = DialogResult.OK, Enabled = false };

        public RestoreItemForm()
        {
            Size = new Size(480, 320);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            FileLinks = true;
            m_revisions.Columns.Add(Resource.IDS_REVISION, 80);
            m_revisions.Columns.Add("Title", 220);
            m_revisions.Columns.Add("Last Updated", 140);
            m_revisions.SelectedIndexChanged += (sender, e) => m_okButton.Enabled = m_revisions.SelectedItems.Count == 1;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            buttons.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(m_okButton);
            Controls.Add(m_revisions);
            Controls.Add(m_filesOnly);
            Controls.Add(buttons);
            AcceptButton = m_okButton;
        }

        /// <summary>The released revisions the item can be restored to.</summary>
        public List<ItemRevision> ReleasedRevisions { get; set; }

        /// <summary>Whether the item has file links, so that its files alone may be restored.</summary>
        public bool FileLinks { get; set; }

        /// <summary>Fills the form from ReleasedRevisions and FileLinks; the latest revision comes first and is chosen.</summary>
        public void InitializeForm(string title)
        {
            Text = title;
            m_revisions.Items.Clear();
            foreach (ItemRevision revision in ReleasedRevisions.OrderByDescending(r => r.IterationID))
                m_revisions.Items.Add(new ListViewItem(new[] { revision.Revision, revision.Title, revision.LastModifiedDate.ToString("g") }) { Tag = revision });
            if (m_revisions.Items.Count > 0)
                m_revisions.Items[0].Selected = true;
            m_filesOnly.Enabled = FileLinks;
        }

        public ItemRevision ItemRevisionSelected
        {
            get { return m_revisions.SelectedItems.Count == 1 ? (ItemRevision)m_revisions.SelectedItems[0].Tag : null; }
        }

        public bool RestoreFileOnly
        {
            get { return m_filesOnly.Enabled && m_filesOnly.Checked; }
        }
    }

    /// <summary>
    /// Makes earlier file versions the files' latest again: each that is not the latest is checked
    /// out and checked in with the earlier version's contents. A file checked out to someone else
    /// refuses the restore.
    /// </summary>
    public class RestoreItemUtil
    {
        /// <summary>The versions that hold the restored contents now: a new version per file restored, the version itself where it was the latest.</summary>
        public List<FileVersion> Restore(List<FilePath> filePaths, string comment, long userId)
        {
            var service = Connectivity.Application.VaultBase.ConnectionManager.Instance.Connection.WebServiceManager;
            var latest = filePaths.Select(p => service.DocumentService.GetLatestFileByMasterId(p.File.MasterId)).ToList();
            var restrictions = new System.Collections.ArrayList();
            for (int n = 0; n < filePaths.Count; n++)
            {
                if (latest[n].Id != filePaths[n].File.FileVersion.VersionId && latest[n].CheckedOut && latest[n].CkOutUserId != userId)
                    restrictions.Add(new RestrictionsDialog.RestrictionReasonPair(filePaths[n].Path, Resource.IDS_PR_CHECKED_OUT));
            }
            if (restrictions.Count > 0)
                throw new DocumentException(Resource.IDS_ITEM_RESTORE_RESTRICTION_CAPTION, restrictions);

            var restored = new List<FileVersion>();
            for (int n = 0; n < filePaths.Count; n++)
            {
                FileVersion version = filePaths[n].File.FileVersion;
                if (latest[n].Id == version.VersionId)
                {
                    restored.Add(version);
                    continue;
                }
                string copy = DocServices.Instance.DownloadFileVersion(version.VersionId);
                byte[] ticket = service.FilestoreService.UploadFilePart(null, System.IO.File.ReadAllBytes(copy));
                if (!latest[n].CheckedOut)
                    service.DocumentService.CheckoutFile(latest[n].FolderId, latest[n].Id, Environment.MachineName, copy, comment);
                var checkedIn = service.DocumentService.CheckinUploadedFile(latest[n].MasterId, comment, false, new long[0], new Autodesk.Connectivity.WebServices.ByteArray { Bytes = ticket });
                restored.Add(File.FromWebService(Connectivity.Application.VaultBase.ConnectionManager.Instance.Connection, checkedIn).FileVersion);
            }
            return restored;
        }
    }
}
