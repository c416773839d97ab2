using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Autodesk.Connectivity.WebServices;
using Connectivity.Explorer.Framework;
using Connectivity.Proxies.Replication;
using Connectivity.Proxies.Utils;

namespace Connectivity.ClientShared.Doc.Presentation.API.Dialogs
{
    /// <summary>An entity as the ownership dialog lists it: its name and image, its owner and lease, and whether it may be assigned.</summary>
    public class EntityOwnershipDataModel
    {
        public EntityOwnershipDataModel(long id, string name, Image image, string imageTooltip, string currentOwner, string leasedUntil, bool canAssignOwnership)
        {
            Id = id;
            Name = name;
            Image = image;
            ImageTooltip = imageTooltip;
            CurrentOwner = currentOwner;
            LeasedUntil = leasedUntil;
            CanAssignOwnership = canAssignOwnership;
        }

        /// <summary>The entity's master id.</summary>
        public long Id { get; private set; }
        public string Name { get; private set; }
        public Image Image { get; private set; }
        public string ImageTooltip { get; private set; }
        public string CurrentOwner { get; set; }
        public string LeasedUntil { get; set; }

        /// <summary>Whether this site may hand the entity to a workgroup.</summary>
        public bool CanAssignOwnership { get; set; }
    }

    /// <summary>A workgroup as lists show it: by its name.</summary>
    public class WorkgroupObject
    {
        public WorkgroupObject(Wkgrp workgroup)
        {
            Workgroup = workgroup;
        }

        public Wkgrp Workgroup { get; private set; }

        public override string ToString()
        {
            return Workgroup.Name;
        }
    }

    /// <summary>
    /// Hands entities to a workgroup: the user ticks the entities (those this site may assign), picks
    /// the workgroup and the lease's length, and whether the items' linked files, and the drawings
    /// of those, go with them.
    /// </summary>
    public class ManageOwnershipForm : ExplorerDialog
    {
        private readonly ListView m_entities = new ListView { Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable, ShowItemToolTips = true };
        private readonly ComboBox m_workgroups = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        /// <summary>
        /// The lease runs from 1 minute to 525600 minutes (365 × 24 × 60, one year) and starts at
        /// 60.
        /// </summary>
        private readonly NumericUpDown m_minutes = new NumericUpDown { Minimum = 1, Maximum = 525600, Value = 60, Width = 90 };
        private readonly CheckBox m_pairItemsAndFiles = new CheckBox { Text = "Pair items with their linked files", AutoSize = true };
        /// <summary>
        /// It stays disabled until pairing is ticked.
        /// </summary>
        private readonly CheckBox m_includeDocumentation = new CheckBox { Text = "Include the drawings of the linked files", AutoSize = true, Enabled = false };
        /// <summary>
        /// It stays disabled until a workgroup is picked. None is picked at the start.
        /// </summary>
        private readonly Button m_okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = false };
        private readonly Button m_cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        private readonly Button m_helpButton = new Button { Text = "Help" };

        /// <param name="canPairItemsAndFiles">Whether the user may have the linked files go with the entities.</param>
        /// <param name="pairItemsAndFiles">Whether they go with them unless the user says otherwise.</param>
        public ManageOwnershipForm(List<EntityOwnershipDataModel> entities, bool canPairItemsAndFiles, bool pairItemsAndFiles)
        {
            Text = "Manage Ownership";
            Size = new Size(640, 440);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;

            var images = new ImageList();
            m_entities.SmallImageList = images;
            m_entities.Columns.Add("Name", 200);
            m_entities.Columns.Add("Owner", 140);
            m_entities.Columns.Add("Leased Until", 160);
            foreach (EntityOwnershipDataModel entity in entities)
            {
                // Only entities with an image add one, so the index is the last one added. With
                // images on the 1st and 3rd entity, their indexes are 0 and 1; -1 shows none.
                if (entity.Image != null)
                    images.Images.Add(entity.Image);
                var row = new ListViewItem(new[] { entity.Name, entity.CurrentOwner, entity.LeasedUntil })
                {
                    // The initial ticks follow CanAssignOwnership. The ItemCheck handler is
                    // attached only after the loop.
                    Tag = entity, Checked = entity.CanAssignOwnership, ToolTipText = entity.ImageTooltip,
                    ImageIndex = entity.Image != null ? images.Images.Count - 1 : -1,
                    ForeColor = entity.CanAssignOwnership ? SystemColors.WindowText : SystemColors.GrayText
                };
                m_entities.Items.Add(row);
            }
            // an entity this site may not assign stays unticked
            m_entities.ItemCheck += (sender, e) =>
            {
                if (!((EntityOwnershipDataModel)m_entities.Items[e.Index].Tag).CanAssignOwnership)
                    e.NewValue = CheckState.Unchecked;
            };

            // The workgroups are fetched from the server when the dialog is built.
            foreach (Wkgrp workgroup in ReplicationServiceMethods.GetAllWorkgroups(CommonProxyInfo.Instance.SecurityContext))
                m_workgroups.Items.Add(new WorkgroupObject(workgroup));
            m_workgroups.SelectedIndexChanged += (sender, e) => m_okButton.Enabled = m_workgroups.SelectedItem != null;

            m_pairItemsAndFiles.Visible = canPairItemsAndFiles;
            m_includeDocumentation.Visible = canPairItemsAndFiles;
            // Unticking pairing also unticks the drawings, so IncludeDocumentation is never true
            // without PairItemsAndFiles.
            m_pairItemsAndFiles.CheckedChanged += (sender, e) =>
            {
                m_includeDocumentation.Enabled = m_pairItemsAndFiles.Checked;
                if (!m_pairItemsAndFiles.Checked)
                    m_includeDocumentation.Checked = false;
            };
            // The handler is attached first, so ticking here enables the drawings box. If this
            // stays false, no event fires and the box stays disabled.
            m_pairItemsAndFiles.Checked = canPairItemsAndFiles && pairItemsAndFiles;

            var options = new TableLayoutPanel { Dock = DockStyle.Bottom, ColumnCount = 2, AutoSize = true, Padding = new Padding(6) };
            options.Controls.Add(new Label { Text = "Assign to workgroup:", AutoSize = true, Anchor = AnchorStyles.Left });
            options.Controls.Add(m_workgroups);
            options.Controls.Add(new Label { Text = "Lease (minutes):", AutoSize = true, Anchor = AnchorStyles.Left });
            options.Controls.Add(m_minutes);
            options.Controls.Add(m_pairItemsAndFiles);
            options.SetColumnSpan(m_pairItemsAndFiles, 2);
            options.Controls.Add(m_includeDocumentation);
            options.SetColumnSpan(m_includeDocumentation, 2);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            buttons.Controls.Add(m_helpButton);
            buttons.Controls.Add(m_cancelButton);
            buttons.Controls.Add(m_okButton);
            m_helpButton.Click += (sender, e) => ShowHelp();
            AcceptButton = m_okButton;
            CancelButton = m_cancelButton;

            // Controls added later dock first. So the buttons take the bottom edge, the options
            // sit above them, the label sits at the top, and the list fills what is left.
            Controls.Add(m_entities);
            Controls.Add(new Label { Text = "Tick what to hand to a workgroup. What another workgroup leases can be assigned once its lease has expired.", Dock = DockStyle.Top, Height = 44, Padding = new Padding(6) });
            Controls.Add(options);
            Controls.Add(buttons);
        }

        public void SetHelpKeyword(string helpKeyword)
        {
            HelpKeyword = helpKeyword;
        }

        /// <summary>The master ids of the entities ticked.</summary>
        public List<long> SelectedEntityIds
        {
            // The ids come in list order. The list is empty when nothing is ticked.
            get { return m_entities.CheckedItems.Cast<ListViewItem>().Select(i => ((EntityOwnershipDataModel)i.Tag).Id).ToList(); }
        }

        /// <summary>The workgroup the entities go to.</summary>
        public Wkgrp AssignedWorkgroup
        {
            // This is null until a workgroup is picked.
            get { return m_workgroups.SelectedItem != null ? ((WorkgroupObject)m_workgroups.SelectedItem).Workgroup : null; }
        }

        /// <summary>How long the workgroup leases them.</summary>
        public int Minutes
        {
            // The control's range keeps this within 1 to 525600, so the cast never overflows.
            get { return (int)m_minutes.Value; }
        }

        public bool PairItemsAndFiles
        {
            get { return m_pairItemsAndFiles.Checked; }
        }

        public bool IncludeDocumentation
        {
            get { return m_includeDocumentation.Checked; }
        }
    }
}
