using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Application.VaultBase;
using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;
using WS = Autodesk.Connectivity.WebServices;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// The files attached to an uncommitted item iteration: files of the vault are attached and
    /// detached here, and OK stores the attachments with the iteration (its design links stay).
    /// </summary>
    public class ItemAttachmentForm : ExplorerDialog
    {
        /// <summary>
        /// The uncommitted iteration whose attachments are edited; its design links are read again
        /// on save.
        /// </summary>
        private readonly ItemRevision m_itemRevision;
        private readonly ListView m_attachments = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
        private readonly Button m_attach = new Button { Text = "Attach...", AutoSize = true };
        private readonly Button m_detach = new Button { Text = "Detach", AutoSize = true };

        public ItemAttachmentForm(ItemRevision itemRevision, ItemDataMgr itemDataMgr, ComponentMode mode, ExplorerCommandContext context)
        {
            m_itemRevision = itemRevision;
            Text = Resource.IDS_ATTACHFILESDIALOGTITLE + " - " + itemRevision.ItemNumber;
            Size = new Size(520, 340);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            m_attachments.Columns.Add(Resource.IDS_FILE_COLUMN_CAPTION, 460);
            // Each row's Tag is the file iteration id as a long; Attach and Save both cast it
            // back, so every row must carry one.
            foreach (FileAssociation attachment in itemRevision.GetFileAssociations(FileAssociation.AssociationType.Attachment))
                m_attachments.Items.Add(new ListViewItem(attachment.FileName) { Tag = attachment.FileIterationID });

            // In READ_MODE, Attach, Detach and OK are disabled, so only Cancel can close the form.
            bool editable = mode != ComponentMode.READ_MODE;
            m_attach.Enabled = m_detach.Enabled = editable;
            m_attach.Click += (sender, e) => Attach();
            m_detach.Click += (sender, e) =>
            {
                // The selection is copied first because removing rows changes SelectedItems while
                // it is being enumerated.
                foreach (ListViewItem item in m_attachments.SelectedItems.Cast<ListViewItem>().ToList())
                    m_attachments.Items.Remove(item);
            };

            var side = new FlowLayoutPanel { Dock = DockStyle.Right, FlowDirection = FlowDirection.TopDown, Width = 100, Padding = new Padding(6) };
            side.Controls.Add(m_attach);
            side.Controls.Add(m_detach);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = editable };
            // OK also has a DialogResult, so the form closes after Save unless Save resets it.
            ok.Click += (sender, e) => Save();
            buttons.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(ok);
            Controls.Add(m_attachments);
            Controls.Add(side);
            Controls.Add(buttons);
        }

        /// <summary>The vault's files, for the user to attach some.</summary>
        private void Attach()
        {
            var manager = ConnectionManager.Instance.Connection.WebServiceManager;
            WS.Folder root = manager.DocumentService.GetFolderRoot();
            var folders = new List<WS.Folder> { root };
            // Null results are treated as empty lists, so a vault with no folders under the root
            // still lists the root's files.
            folders.AddRange(manager.DocumentService.GetFoldersByParentId(root.Id, true) ?? new WS.Folder[0]);
            // Each entry pairs a file id with a path of the form folder FullName + "/" + file
            // name. The row added later shows only the text after the last '/', e.g.
            // "$/Parts/a.ipt" becomes "a.ipt".
            var files = folders.SelectMany(f => (manager.DocumentService.GetLatestFilesByFolderId(f.Id, false) ?? new WS.File[0]).Select(v => new KeyValuePair<long, string>(v.Id, f.FullName + "/" + v.Name))).ToList();

            using (var dialog = new Form { Text = Resource.IDS_ATTACHFILESDIALOGTITLE, Size = new Size(460, 360), StartPosition = FormStartPosition.CenterScreen, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            {
                var list = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.MultiExtended, DisplayMember = "Value" };
                list.Items.AddRange(files.Cast<object>().ToArray());
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
                buttons.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
                buttons.Controls.Add(new Button { Text = "Attach", DialogResult = DialogResult.OK });
                dialog.Controls.Add(list);
                dialog.Controls.Add(buttons);
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                foreach (KeyValuePair<long, string> file in list.SelectedItems)
                {
                    // A file already in the list, matched by id, is not added again, so picking it
                    // twice gives one row.
                    if (!m_attachments.Items.Cast<ListViewItem>().Any(i => (long)i.Tag == file.Key))
                        m_attachments.Items.Add(new ListViewItem(file.Value.Substring(file.Value.LastIndexOf('/') + 1)) { Tag = file.Key });
                }
            }
        }

        /// <summary>Stores the attachments with the iteration, keeping its design links.</summary>
        private void Save()
        {
            try
            {
                // The design links are sent back unchanged together with every row now in the
                // list. A row removed with Detach is therefore dropped from the iteration, not
                // kept.
                var links = m_itemRevision.GetFileAssociations(FileAssociation.AssociationType.DESIGN);
                links.AddRange(m_attachments.Items.Cast<ListViewItem>().Select(i =>
                    new FileAssociation((long)i.Tag, i.Text, string.Empty, FileAssociation.AssociationType.Attachment, false, ItemFileLinkType.Attachment, false)));
                ItemServices.Instance.SetFileAssociations(m_itemRevision, links);
            }
            catch (Exception ex)
            {
                CommonMessageBox.Show(ex);
                // On failure the error is shown and the form stays open with the user's edits.
                DialogResult = DialogResult.None;
            }
        }
    }
}
