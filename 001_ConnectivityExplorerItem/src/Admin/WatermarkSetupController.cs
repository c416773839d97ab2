using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Autodesk.Connectivity.WebServices;
using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item.Admin
{
    /// <summary>The server's DWF watermarking: whether it is on, and the watermark of each lifecycle state.</summary>
    public class WatermarkSetupController
    {
        private bool m_enabled;

        public WatermarkSetupController()
        {
            m_enabled = ItemServices.Instance.GetWatermarkingEnabled();
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set
            {
                // The server is set first; if that call throws, Enabled keeps its old value.
                ItemServices.Instance.SetWatermarkingEnabled(value);
                m_enabled = value;
            }
        }

        public DWFWatermarkList GetDWFWatermarkDefinitions()
        {
            return ItemServiceGateway.GetAllDWFWatermarkDefinitions();
        }

        public void UpdateDWFWatermarkDefinitions(DWFWatermarkList definitions)
        {
            // Only each definition's WatermarkingParameter is sent.
            ItemServices.Instance.UpdateDWFWatermarkDefinitions(definitions.Select(d => d.WatermarkingParameter).ToList());
        }
    }

    /// <summary>
    /// The watermark definitions: per lifecycle state, the text and how it is drawn (font, size,
    /// colour, position). OK keeps them in WaterMarkList; the caller stores them.
    /// </summary>
    public class CustomizeWatermarkDialog : ExplorerDialog
    {
        /// <summary>
        /// Enforced twice: by the grid while typing and again in Keep for any value that bypasses
        /// the grid's limit.
        /// </summary>
        private const int MaxTextLength = 50;
        private readonly DataGridView m_grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = true, RowHeadersVisible = true, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        /// <summary>
        /// The states are read once, when the dialog is built; a row refers to a state by its name.
        /// </summary>
        private readonly List<LifeCycleDefinition> m_states = ItemServices.Instance.GetLifeCycleDefinitions();

        private static readonly string[] s_fonts =
        {
            Resource.IDS_CUSTOMIZEWATERMARKDIALOG_FONT_ARIAL, Resource.IDS_CUSTOMIZEWATERMARKDIALOG_FONT_COURIERNEW, Resource.IDS_CUSTOMIZEWATERMARKDIALOG_FONT_TAHOMA,
            Resource.IDS_CUSTOMIZEWATERMARKDIALOG_FONT_TIMESNEWROMAN, Resource.IDS_CUSTOMIZEWATERMARKDIALOG_FONT_MSSANSSERIF
        };

        /// <summary>
        /// s_sizes and s_positions match the captions of columns 3 and 5 by position, so each pair
        /// must stay in the same order.
        /// </summary>
        private static readonly string[] s_sizes = { "Small", "Medium", "Large" };
        private static readonly string[] s_positions = { "Horizontal", "Diagonal", "Border" };
        /// <summary>
        /// These are colour names for Color.FromName; a colour is stored as its ARGB value.
        /// </summary>
        private static readonly string[] s_colors = { "Red", "Black", "Blue", "Green", "Gray" };

        public CustomizeWatermarkDialog(DWFWatermarkList waterMarkList)
        {
            Text = "DWF Watermarks";
            Size = new Size(720, 320);
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            // Column order is 0 state, 1 text, 2 font, 3 size, 4 colour, 5 position. Shown, Stored
            // and Keep use these numbers.
            m_grid.Columns.Add(Combo(Resource.IDS_CUSTOMIZEWATERMARKDIALOG_STATE_GRIDCOLUMN_CAPTION, m_states.Select(s => s.Name)));
            m_grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = Resource.IDS_CUSTOMIZEWATERMARKDIALOG_TEXT_GRIDCOLUMN_CAPTION, MaxInputLength = MaxTextLength });
            m_grid.Columns.Add(Combo(Resource.IDS_CUSTOMIZEWATERMARKDIALOG_FONTNAME_GRIDCOLUMN_CAPTION, s_fonts));
            m_grid.Columns.Add(Combo(Resource.IDS_CUSTOMIZEWATERMARKDIALOG_SIZE_GRIDCOLUMN_CAPTION, new[] { Resource.IDS_CUSTOMIZEWATERMARKDIALOG_SIZE_SMALL, Resource.IDS_CUSTOMIZEWATERMARKDIALOG_SIZE_MEDIUM, Resource.IDS_CUSTOMIZEWATERMARKDIALOG_SIZE_LARGE }));
            m_grid.Columns.Add(Combo(Resource.IDS_CUSTOMIZEWATERMARKDIALOG_COLOR_GRIDCOLUMN_CAPTION, s_colors));
            m_grid.Columns.Add(Combo(Resource.IDS_CUSTOMIZEWATERMARKDIALOG_POSITION_GRIDCOLUMN_CAPTION, new[] { Resource.IDS_CUSTOMIZEWATERMARKDIALOG_POSITION_HORIZONTAL, Resource.IDS_CUSTOMIZEWATERMARKDIALOG_POSITION_DIAGONAL, Resource.IDS_CUSTOMIZEWATERMARKDIALOG_POSITION_BORDER }));
            foreach (WatermarkingParameterExplorerObject definition in waterMarkList)
            {
                WatermarkingParameter p = definition.WatermarkingParameter;
                LifeCycleDefinition state = m_states.FirstOrDefault(s => s.Id == p.LfCycStateId);
                // An unknown font becomes the first font, and an unmatched colour becomes Red. A
                // state that no longer exists leaves the state cell empty.
                m_grid.Rows.Add(state != null ? state.Name : null, p.Text, s_fonts.Contains(p.FontName) ? p.FontName : s_fonts[0],
                    Shown(s_sizes, p.FontSize, 3), s_colors.FirstOrDefault(c => Color.FromName(c).ToArgb() == p.Color) ?? s_colors[0],
                    Shown(s_positions, p.Position, 5));
            }
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.Click += (sender, e) => Keep();
            buttons.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(ok);
            Controls.Add(m_grid);
            Controls.Add(new Label { Dock = DockStyle.Top, Height = 24, Padding = new Padding(6), Text = Resource.IDS_CUSTOMIZEWATERMARKDIALOG_ERROR_NOTE });
            Controls.Add(buttons);
            // The list starts as the one given, so after Cancel the caller gets its own list back.
            WaterMarkList = waterMarkList;
        }

        /// <summary>The definitions as OK left them.</summary>
        public DWFWatermarkList WaterMarkList { get; private set; }

        private static DataGridViewComboBoxColumn Combo(string caption, IEnumerable<string> values)
        {
            var column = new DataGridViewComboBoxColumn { HeaderText = caption, FlatStyle = FlatStyle.Flat };
            column.Items.AddRange(values.Cast<object>().ToArray());
            return column;
        }

        /// <summary>The displayed text of a stored value (by its place among the stored values), in the column given.</summary>
        private string Shown(string[] stored, string value, int column)
        {
            int index = Array.IndexOf(stored, value);
            // An unknown stored value shows the first caption. A size of "Huge" shows the caption
            // for "Small".
            return (string)((DataGridViewComboBoxColumn)m_grid.Columns[column]).Items[index < 0 ? 0 : index];
        }

        private string Stored(string[] stored, object text, int column)
        {
            int index = ((DataGridViewComboBoxColumn)m_grid.Columns[column]).Items.IndexOf(text);
            // A caption not found, such as an empty cell, stores the first value.
            return stored[index < 0 ? 0 : index];
        }

        /// <summary>Keeps the rows as the definitions; a row without a state or a text keeps the dialog open.</summary>
        private void Keep()
        {
            // EndEdit commits the cell still being edited, so its value is read below.
            m_grid.EndEdit();
            var list = new DWFWatermarkList();
            foreach (DataGridViewRow row in m_grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow))
            {
                string text = Convert.ToString(row.Cells[1].Value).Trim();
                LifeCycleDefinition state = m_states.FirstOrDefault(s => s.Name == Convert.ToString(row.Cells[0].Value));
                // The state is matched by name; if two states share a name, the first one is used.
                if (state == null || text.Length == 0 || text.Length > MaxTextLength || text.Any(char.IsControl))
                {
                    CommonMessageBox.Show(text.Length > MaxTextLength ? Resource.IDS_CUSTOMIZEWATERMARKDIALOG_ERROR_TEXTMAXLEN
                        : text.Length == 0 || state == null ? Resource.IDS_CUSTOMIZEWATERMARKDIALOG_ERROR_TEXTLIMIT : Resource.IDS_CUSTOMIZEWATERMARKDIALOG_ERROR_TEXTCHA, Text);
                    // None keeps the dialog open, and WaterMarkList keeps its earlier value.
                    DialogResult = DialogResult.None;
                    return;
                }
                list.Add(new WatermarkingParameterExplorerObject(new WatermarkingParameter
                {
                    LfCycStateId = state.Id, Text = text, FontName = Convert.ToString(row.Cells[2].Value ?? s_fonts[0]),
                    FontSize = Stored(s_sizes, row.Cells[3].Value, 3), Color = Color.FromName(Convert.ToString(row.Cells[4].Value ?? "Red")).ToArgb(),
                    Position = Stored(s_positions, row.Cells[5].Value, 5)
                }));
            }
            WaterMarkList = list;
        }
    }
}
