using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item.Admin
{
    /// <summary>
    /// The units of measure, all or one family (a base unit and the units based on it): they are
    /// added, changed and deleted here through the metric manager.
    /// </summary>
    public class ManageUnitsDialog : ExplorerDialog
    {
        private readonly MetricMgr m_metrics;
        private readonly ComboBox m_family = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ListView m_units = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };

        public ManageUnitsDialog(MetricMgr metrics)
        {
            m_metrics = metrics;
            Text = Resource.IDS_MANAGEUINTSDIALOG_FORM_TITLE;
            Size = new Size(560, 360);
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            m_units.Columns.Add(Resource.IDS_MANAGEUNITSDIALOG_NAME_GRIDCOLUMN_CAPTION, 150);
            m_units.Columns.Add(Resource.IDS_MANAGEUNITSDIALOG_SYMBOL_GRIDCOLUMN_CAPTION, 80);
            m_units.Columns.Add(Resource.IDS_MANAGEUINTSDIALOG_BASEUOFMID_GRIDCOLUMN_CAPTION, 110);
            m_units.Columns.Add(Resource.IDS_MANAGEUINTSDIALOG_FACTOR_GRIDCOLUMN_CAPTION, 100);
            // Hooked before ShowFamilies runs, so that selecting the first entry there fills the
            // list.
            m_family.SelectedIndexChanged += (sender, e) => ShowUnits();

            var side = new FlowLayoutPanel { Dock = DockStyle.Right, FlowDirection = FlowDirection.TopDown, Width = 100, Padding = new Padding(6) };
            AddButton(side, "Add...", () => EditUnit(null));
            // Modify does nothing unless exactly one unit is selected.
            AddButton(side, "Modify...", () => { if (Selected != null) EditUnit(Selected); });
            AddButton(side, "Delete", DeleteUnit);
            var close = new Button { Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // Docking is laid out from the last control added to the first, so the Fill list,
            // added first, gets the space the others leave.
            Controls.Add(m_units);
            Controls.Add(m_family);
            Controls.Add(side);
            Controls.Add(close);
            ShowFamilies();
        }

        private UnitOfMeasure Selected
        {
            // Null unless exactly one row is selected; each row's Tag holds its unit.
            get { return m_units.SelectedItems.Count == 1 ? (UnitOfMeasure)m_units.SelectedItems[0].Tag : null; }
        }

        private static void AddButton(Control parent, string text, Action action)
        {
            var button = new Button { Text = text, Width = 86 };
            button.Click += (sender, e) =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    CommonMessageBox.Show(ex);
                }
            };
            parent.Controls.Add(button);
        }

        /// <summary>All units, then each base unit's family.</summary>
        private void ShowFamilies()
        {
            m_family.Items.Clear();
            m_family.Items.Add(Resource.IDS_MANAGEUINTSDIALOG_STRING_ALLUNITS);
            m_family.Items.AddRange(m_metrics.GetBaseUnitsOfMeasure().Cast<object>().ToArray());
            m_family.DisplayMember = "Name";
            // After Clear the index is -1, so setting 0 always raises SelectedIndexChanged and
            // lists all units.
            m_family.SelectedIndex = 0;
        }

        private void ShowUnits()
        {
            var family = m_family.SelectedItem as UnitOfMeasure;
            // The "all units" entry is a string, not a UnitOfMeasure, so choosing it lists every
            // unit.
            List<UnitOfMeasure> units = family != null ? m_metrics.GetUnitOfMeasureFamily(family.Id) : m_metrics.GetAllUnitsOfMeasure();
            m_units.Items.Clear();
            foreach (UnitOfMeasure unit in units.OrderBy(u => u.Name))
                m_units.Items.Add(new ListViewItem(new[] { unit.Name, unit.Abbreviation, unit.BaseUofMSymbol, unit.ConversionFactor.ToString(CultureInfo.CurrentCulture) }) { Tag = unit });
        }

        private void DeleteUnit()
        {
            UnitOfMeasure unit = Selected;
            if (unit == null || CommonMessageBox.Show(string.Format(Resource.IDS_MANAGEUINTSDIALOG_DELETEUNIT_MESSAGE, unit.Name), Resource.IDS_MANAGEUINTSDIALOG_DELETEUNIT_MESSAGE_TITLE, ButtonType.YES_NO) != DialogResult.Yes)
                return;
            m_metrics.DeleteUnitOfMeasure(unit.Id);
            // Rebuilding the families also resets the filter to all units.
            ShowFamilies();
        }

        /// <summary>A new unit (null) or the unit given, in a small form: name, symbol, base unit (none for a base unit) and factor.</summary>
        private void EditUnit(UnitOfMeasure unit)
        {
            using (var form = new Form { Text = unit == null ? Resource.IDS_ADDUNITDIALOG_FORM_ADDTITLE : Resource.IDS_ADDUNITDIALOG_FORM_MODIFYTITLE, Size = new Size(340, 230), StartPosition = FormStartPosition.CenterScreen, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            {
                var name = new TextBox { Location = new Point(110, 12), Width = 200, Text = unit != null ? unit.Name : string.Empty };
                var symbol = new TextBox { Location = new Point(110, 42), Width = 200, Text = unit != null ? unit.Abbreviation : string.Empty };
                var baseUnit = new ComboBox { Location = new Point(110, 72), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
                var factor = new TextBox { Location = new Point(110, 102), Width = 200, Text = (unit != null ? unit.ConversionFactor : 1).ToString(CultureInfo.CurrentCulture) };
                baseUnit.Items.Add("(base unit)");
                // The unit being edited is left out, so it cannot be made its own base.
                baseUnit.Items.AddRange(m_metrics.GetBaseUnitsOfMeasure().Where(u => unit == null || u.Id != unit.Id).Cast<object>().ToArray());
                // If the unit's base is not among the base units, nothing is selected, and OK then
                // saves the unit as a base unit.
                baseUnit.SelectedItem = unit == null || unit.IsBaseUnit ? baseUnit.Items[0] : baseUnit.Items.Cast<object>().OfType<UnitOfMeasure>().FirstOrDefault(u => u.Id == unit.BaseUnitOfMeasureId);
                foreach (var row in new[] { Tuple.Create("Name:", 14), Tuple.Create("Symbol:", 44), Tuple.Create("Base unit:", 74), Tuple.Create("Factor:", 104) })
                    form.Controls.Add(new Label { Text = row.Item1, Location = new Point(12, row.Item2), AutoSize = true });
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(154, 150) };
                form.Controls.AddRange(new Control[] { name, symbol, baseUnit, factor, ok, new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 150) } });
                // The form is shown again after a bad factor or a failed save. Cancel leaves the
                // loop.
                while (form.ShowDialog(this) == DialogResult.OK)
                {
                    double value;
                    // The factor must be a number above zero in the current culture, so "0" and
                    // "-2" are refused. This holds even for a base unit, whose factor is then set
                    // to 1.
                    if (!double.TryParse(factor.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) || value <= 0)
                    {
                        CommonMessageBox.Show(Resource.IDS_ADDUNITDIALOG_FORMATERR_TIP_INFO, form.Text);
                        continue;
                    }
                    // The unit given is changed in place, so after a failed save it already holds
                    // the typed values.
                    UnitOfMeasure edited = unit ?? new UnitOfMeasure();
                    edited.Name = name.Text.Trim();
                    edited.Abbreviation = symbol.Text.Trim();
                    var chosenBase = baseUnit.SelectedItem as UnitOfMeasure;
                    // A base unit keeps its own id as its base; a new base unit sends 0.
                    edited.BaseUnitOfMeasureId = chosenBase != null ? chosenBase.Id : unit != null ? unit.Id : 0;
                    edited.ConversionFactor = chosenBase != null ? value : 1;
                    try
                    {
                        if (unit == null)
                            m_metrics.CreateUnitOfMeasure(edited);
                        else
                        {
                            m_metrics.EditUnitOfMeasure(edited);
                            // The manager is cleared only after an edit, never after a create.
                            m_metrics.Clear();
                        }
                        break;
                    }
                    catch (Exception ex)
                    {
                        CommonMessageBox.Show(ex);
                    }
                }
            }
            // Runs after Cancel as well, so the lists are always read again.
            ShowFamilies();
        }
    }
}
