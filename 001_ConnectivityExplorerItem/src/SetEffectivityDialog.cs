using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;
using Connectivity.Services.LifeCyclesAndRevisions;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// A column of the effectivity grid, named by its caption: the revision's number (read only),
    /// its effective date or its expire date. An expire date that is not set shows empty.
    /// </summary>
    internal class LCControlledPropertyDescriptor : PropertyDescriptor
    {
        public LCControlledPropertyDescriptor(string name)
            : base(name, null)
        {
        }

        public override Type ComponentType
        {
            get { return typeof(ILifeCycleControlled); }
        }

        public override bool IsReadOnly
        {
            // Only the item number column is read only; the two date columns are editable.
            get { return Name == SetEffectivityGridColumns.ItemNumber_ColumnCaption; }
        }

        public override Type PropertyType
        {
            get { return IsReadOnly ? typeof(string) : typeof(DateTime?); }
        }

        public override object GetValue(object component)
        {
            var controlled = (ILifeCycleControlled)component;
            if (IsReadOnly)
                return controlled.Number;
            DateTime date = Name == SetEffectivityGridColumns.EffectiveDate_ColumnCaption ? controlled.EffectiveDate : controlled.ExpireDate;
            // MinValue and MaxValue both mean the date is not set, and they show as an empty cell.
            return date == DateTime.MinValue || date == DateTime.MaxValue ? (DateTime?)null : date;
        }

        public override void SetValue(object component, object value)
        {
            var controlled = (ILifeCycleControlled)component;
            // A cleared cell stores MinValue, which counts as not set.
            DateTime date = value == null || value == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(value);
            if (Name == SetEffectivityGridColumns.EffectiveDate_ColumnCaption)
                controlled.EffectiveDate = date;
            else
                controlled.ExpireDate = date;
            // This raises the change notification for the new value.
            OnValueChanged(component, EventArgs.Empty);
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }

    /// <summary>The revisions whose effectivity the dialog sets.</summary>
    public class SetEffectivityController
    {
        private readonly LifeCycleControlledCollection m_revisions = new LifeCycleControlledCollection();

        public SetEffectivityController(List<ItemRevision> itemRevisions)
        {
            // The collection holds the same revision objects as ItemRevisions.
            foreach (ItemRevision itemRevision in itemRevisions)
                m_revisions.Add(itemRevision);
            ItemRevisions = itemRevisions;
        }

        public List<ItemRevision> ItemRevisions { get; private set; }

        internal LifeCycleControlledCollection Revisions
        {
            get { return m_revisions; }
        }

        /// <summary>Why the dates cannot be kept; null when they can: every revision needs a start, and an end after it.</summary>
        public string Validate()
        {
            // Only the first revision without a start is reported, and the check stops there.
            ItemRevision missing = ItemRevisions.FirstOrDefault(r => r.EffectStartDate == DateTime.MinValue);
            if (missing != null)
                return missing.ItemNumber + ": the effective date is required.";
            // An end of MinValue or MaxValue counts as open and is not checked. An end equal to
            // the start passes; only an end earlier than the start fails.
            ItemRevision reversed = ItemRevisions.FirstOrDefault(r => r.EffectEndDate != DateTime.MinValue && r.EffectEndDate != DateTime.MaxValue && r.EffectEndDate < r.EffectStartDate);
            return reversed != null ? reversed.ItemNumber + ": the expire date is before the effective date." : null;
        }
    }

    /// <summary>The effectivity of released revisions: when each comes into effect and when it expires.</summary>
    public class SetEffectivityDialog : ExplorerDialog
    {
        private readonly SetEffectivityController m_controller;
        private readonly DataGridView m_grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };

        public SetEffectivityDialog(SetEffectivityController controller)
        {
            m_controller = controller;
            Text = "Set Effectivity";
            Size = new Size(520, 300);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            m_grid.DataSource = new BindingSource(controller.Revisions, null);
            m_grid.DataError += (sender, e) =>
            {
                CommonMessageBox.Show("'" + m_grid.EditingControl?.Text + "' is not a date.", Text, ButtonType.OKonly, MessageBoxIcon.Warning);
                // Text that is not a date is reported without the grid throwing.
                e.ThrowException = false;
            };

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.Click += (sender, e) =>
            {
                // This commits the cell still being edited, so Validate sees its value.
                m_grid.EndEdit();
                string problem = m_controller.Validate();
                if (problem == null)
                    return;
                CommonMessageBox.Show(problem, Text, ButtonType.OKonly, MessageBoxIcon.Warning);
                // None keeps the dialog open so the dates can be corrected.
                DialogResult = DialogResult.None;
            };
            buttons.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(ok);
            Controls.Add(m_grid);
            Controls.Add(buttons);
        }
    }
}
