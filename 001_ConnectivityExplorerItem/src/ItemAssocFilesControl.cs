using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Explorer.Document;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// The files linked to an item revision, with how each is linked; one of them may be selected.
    /// The commands chosen in it (its context menu holds the file-link commands) have it as their
    /// active control; in a form that edits the item they remove a link or change its type, which
    /// is stored with the edited iteration at once.
    /// </summary>
    public class ItemAssocFilesControl : UserControl, ICommandContextProvider
    {
        private readonly ListView m_list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private ItemRevision m_itemRevision;

        public ItemAssocFilesControl()
        {
            Height = 110;
            m_list.Columns.Add(Resource.IDS_FILE_COLUMN_CAPTION, 260);
            m_list.Columns.Add(Resource.AssocFileLinkTypeFieldName, 160);
            m_list.MouseUp += OnListMouseUp;
            m_list.SelectedIndexChanged += (sender, e) => ExplorerForm.SelectionChanged();
            Controls.Add(m_list);
        }

        public ComponentMode Mode { get; set; }

        /// <summary>The link selected; null when none is.</summary>
        public FileAssociation SelectedFileLink
        {
            get { return m_list.SelectedItems.Count > 0 ? (FileAssociation)m_list.SelectedItems[0].Tag : null; }
        }

        /// <summary>Shows the design links and the attachments of the revision.</summary>
        public void SetFileLinks(ItemRevision itemRevision)
        {
            m_itemRevision = itemRevision;
            m_list.Items.Clear();
            foreach (FileAssociation link in Links())
                m_list.Items.Add(new ListViewItem(new[] { link.FileName, LinkTypeText(link.FileLinkType) }) { Tag = link });
        }

        /// <summary>Removes the link (not the file) from the edited iteration.</summary>
        public void DeleteFileLink(FileAssociation fileAssociation)
        {
            Store(Links().Where(l => !Same(l, fileAssociation)).ToList(), null);
        }

        /// <summary>Gives the link to the same file version the type of the one given, and selects it.</summary>
        public void SetFileLinkType(FileAssociation fileAssociation)
        {
            Store(Links().Select(l => l.FileIterationID == fileAssociation.FileIterationID && l.Type != FileAssociation.AssociationType.Attachment ? fileAssociation : l).ToList(), fileAssociation);
        }

        /// <summary>Every link the revision has: the design links, then the attachments.</summary>
        private List<FileAssociation> Links()
        {
            var links = m_itemRevision.GetFileAssociations(FileAssociation.AssociationType.DESIGN);
            links.AddRange(m_itemRevision.GetFileAssociations(FileAssociation.AssociationType.Attachment));
            return links;
        }

        private static bool Same(FileAssociation a, FileAssociation b)
        {
            return a.FileIterationID == b.FileIterationID && a.FileLinkType == b.FileLinkType;
        }

        /// <summary>Stores the links with the iteration, shows them and selects the one given.</summary>
        private void Store(List<FileAssociation> links, FileAssociation select)
        {
            ItemServices.Instance.SetFileAssociations(m_itemRevision, links);
            SetFileLinks(m_itemRevision);
            foreach (ListViewItem item in m_list.Items)
                item.Selected = select != null && Same((FileAssociation)item.Tag, select);
        }

        private static string LinkTypeText(ItemFileLinkType type)
        {
            switch (type)
            {
                case ItemFileLinkType.Primary: return Resource.AssocFileLinkTypePrimary;
                case ItemFileLinkType.PrimarySub: return Resource.AssocFileLinkTypePrimarySubcomponent;
                case ItemFileLinkType.SECONDARY: return Resource.AssocFileLinkTypeSecondary;
                case ItemFileLinkType.SECONDARY_SUBCOMP: return Resource.AssocFileLinkTypeSecondarySubcomponent;
                case ItemFileLinkType.STANDARD_COMPONENT: return Resource.AssocFileLinkTypeStandard;
                case ItemFileLinkType.Attachment:
                case ItemFileLinkType.SpecialAttachment: return Resource.AssocFileTypeAttachment;
                default: return Resource.AssocFileLinkTypeBlank;
            }
        }

        /// <summary>A right click on a link selects it and opens the file links' context menu.</summary>
        private void OnListMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            ListViewItem item = m_list.GetItemAt(e.X, e.Y);
            if (item == null)
                return;
            item.Selected = true;
            m_list.Focus();
            CommonApp.Instance.ContextManager.ShowContextMenu(typeof(FileAssociation), m_list, e.Location);
        }

        #region ICommandContextProvider Members

        /// <summary>The commands chosen in the list work on this control.</summary>
        public object GetActiveControl(Control focused)
        {
            return this;
        }

        /// <summary>The link selected, which the shell's property pane shows; null (the shell's) when none is.</summary>
        public ExplorerSelectionSet SelectionSet
        {
            get { return SelectedFileLink != null ? new ExplorerSelectionSet(new FileAssociationExplorerObject(SelectedFileLink)) : null; }
        }

        #endregion
    }
}
