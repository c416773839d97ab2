using System.Collections.Generic;
using System.Windows.Forms;

using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
    /// <summary>The files linked to an item revision, with how each is linked; one of them may be selected.</summary>
    public class ItemAssocFilesControl : UserControl
    {
        private readonly ListView m_list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };

        public ItemAssocFilesControl()
        {
            Height = 110;
            m_list.Columns.Add(Resource.IDS_FILE_COLUMN_CAPTION, 260);
            m_list.Columns.Add(Resource.AssocFileLinkTypeFieldName, 160);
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
            var links = new List<FileAssociation>(itemRevision.GetFileAssociations(FileAssociation.AssociationType.DESIGN));
            links.AddRange(itemRevision.GetFileAssociations(FileAssociation.AssociationType.Attachment));
            m_list.Items.Clear();
            foreach (FileAssociation link in links)
                m_list.Items.Add(new ListViewItem(new[] { link.FileName, LinkTypeText(link.FileLinkType) }) { Tag = link });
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
    }
}
