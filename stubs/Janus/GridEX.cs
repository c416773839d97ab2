// Stand-in for the Janus GridEX web grid: a WebControl that renders its data source as a plain
// HTML table, with sortable column headers that post back; its columns and rows are kept in the
// view state across postbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Janus.Web.GridEX
{
    public enum SortOrder
    {
        None,
        Ascending,
        Descending,
        NoSort
    }

    public enum ColumnType
    {
        Text,
        HyperLink,
        Image
    }

    public enum OperationMode
    {
        Flat,
        Synchronous
    }

    public enum GridEXBuiltInText
    {
        EmptyText,
        GroupByBoxInfo
    }

    public enum Appearance
    {
        Flat,
        Custom
    }

    /// <summary>The style of a column's header or cells: CSS attributes and border widths.</summary>
    public class GridEXColumnStyle
    {
        private readonly Dictionary<string, string> m_attributes = new Dictionary<string, string>();

        public Appearance Appearance { get; set; }
        public Unit BorderLeftWidth { get; set; }
        public Unit BorderRightWidth { get; set; }
        public Unit BorderTopWidth { get; set; }

        public void SetStyleAttribute(string name, string value)
        {
            m_attributes[name] = value;
        }

        /// <summary>The style as the grid's view state keeps it.</summary>
        internal object[] SaveState()
        {
            return new object[] { Appearance, BorderLeftWidth, BorderRightWidth, BorderTopWidth, m_attributes.Keys.ToArray(), m_attributes.Values.ToArray() };
        }

        internal void LoadState(object[] state)
        {
            Appearance = (Appearance)state[0];
            BorderLeftWidth = (Unit)state[1];
            BorderRightWidth = (Unit)state[2];
            BorderTopWidth = (Unit)state[3];
            for (int i = 0; i < ((string[])state[4]).Length; i++)
                m_attributes[((string[])state[4])[i]] = ((string[])state[5])[i];
        }

        internal string Css()
        {
            string css = string.Concat(m_attributes.Select(a => a.Key + ":" + a.Value + ";"));
            if (!BorderLeftWidth.IsEmpty)
                css += "border-left-width:" + BorderLeftWidth + ";";
            if (!BorderRightWidth.IsEmpty)
                css += "border-right-width:" + BorderRightWidth + ";";
            if (!BorderTopWidth.IsEmpty)
                css += "border-top-width:" + BorderTopWidth + ";";
            return css;
        }
    }

    /// <summary>Colours of rows.</summary>
    public class GridEXFormatStyle
    {
        public Color ForeColor { get; set; }
        public Color BackColor { get; set; }

        internal string Css()
        {
            string css = string.Empty;
            if (!ForeColor.IsEmpty)
                css += "color:" + ColorTranslator.ToHtml(ForeColor) + ";";
            if (!BackColor.IsEmpty)
                css += "background-color:" + ColorTranslator.ToHtml(BackColor) + ";";
            return css;
        }
    }

    /// <summary>Names of the script functions the grid calls on the client.</summary>
    public class GridEXClientEvents
    {
        public string GridEXLoad { get; set; }
    }

    public class GridEXColumn
    {
        public GridEXColumn()
        {
            AllowSort = true;
            SortOrder = SortOrder.None;
            HeaderStyle = new GridEXColumnStyle();
            CellStyle = new GridEXColumnStyle();
        }

        public GridEXColumnStyle HeaderStyle { get; private set; }
        public GridEXColumnStyle CellStyle { get; private set; }

        public string Key { get; set; }
        public string Caption { get; set; }
        public string DataMember { get; set; }
        public ColumnType ColumnType { get; set; }

        /// <summary>For a hyperlink column, the field with the address; for an image column, the field with the image's.</summary>
        public string UrlMember { get; set; }

        /// <summary>The field with the cell's tool tip.</summary>
        public string ToolTipMember { get; set; }

        /// <summary>The header's image and tool tip, for a column of images.</summary>
        public string HeaderImage { get; set; }
        public string HeaderToolTip { get; set; }
        public int Width { get; set; }
        public bool AllowSort { get; set; }
        public SortOrder SortOrder { get; set; }

        /// <summary>The column as the grid's view state keeps it.</summary>
        internal object[] SaveState()
        {
            return new object[] { Key, Caption, DataMember, ColumnType, UrlMember, ToolTipMember, HeaderImage, HeaderToolTip, Width, AllowSort, SortOrder, HeaderStyle.SaveState(), CellStyle.SaveState() };
        }

        internal static GridEXColumn FromState(object[] state)
        {
            var column = new GridEXColumn
            {
                Key = (string)state[0],
                Caption = (string)state[1],
                DataMember = (string)state[2],
                ColumnType = (ColumnType)state[3],
                UrlMember = (string)state[4],
                ToolTipMember = (string)state[5],
                HeaderImage = (string)state[6],
                HeaderToolTip = (string)state[7],
                Width = (int)state[8],
                AllowSort = (bool)state[9],
                SortOrder = (SortOrder)state[10]
            };
            column.HeaderStyle.LoadState((object[])state[11]);
            column.CellStyle.LoadState((object[])state[12]);
            return column;
        }
    }

    public class GridEXColumnCollection : IEnumerable<GridEXColumn>
    {
        private readonly List<GridEXColumn> m_columns = new List<GridEXColumn>();

        public void Add(GridEXColumn column)
        {
            m_columns.Add(column);
        }

        public void Clear()
        {
            m_columns.Clear();
        }

        public bool Contains(string key)
        {
            return m_columns.Any(c => c.Key == key);
        }

        public GridEXColumn this[string key]
        {
            get { return m_columns.FirstOrDefault(c => c.Key == key); }
        }

        public int Count
        {
            get { return m_columns.Count; }
        }

        public IEnumerator<GridEXColumn> GetEnumerator()
        {
            return m_columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class GridEXSortKey
    {
        public GridEXSortKey(GridEXColumn column, SortOrder sortOrder)
        {
            Column = column;
            SortOrder = sortOrder;
        }

        public GridEXColumn Column { get; private set; }
        public SortOrder SortOrder { get; private set; }
    }

    public class GridEXSortKeyCollection : List<GridEXSortKey>
    {
    }

    /// <summary>The columns and sort of a grid's rows; ParentMember/ChildMember make it a tree.</summary>
    public class GridEXTable
    {
        public GridEXTable()
        {
            Columns = new GridEXColumnCollection();
            SortKeys = new GridEXSortKeyCollection();
        }

        public GridEXColumnCollection Columns { get; private set; }
        public GridEXSortKeyCollection SortKeys { get; private set; }

        /// <summary>For a tree: the field of a row's own key and the field of its parent's key.</summary>
        public string KeyMember { get; set; }
        public string ParentMember { get; set; }
    }

    /// <summary>A row as the grid shows it.</summary>
    public class GridEXRow
    {
        private readonly List<GridEXRow> m_children = new List<GridEXRow>();

        internal GridEXRow(DataRow dataRow, int level)
        {
            DataRow = dataRow;
            Level = level;
            RowStyle = new GridEXFormatStyle();
        }

        internal DataRow DataRow { get; private set; }
        internal int Level { get; private set; }
        internal List<GridEXRow> Children
        {
            get { return m_children; }
        }

        public bool Expanded { get; set; }
        public GridEXFormatStyle RowStyle { get; private set; }

        public GridEXRow[] GetChildRows()
        {
            return m_children.ToArray();
        }
    }

    public class ColumnActionEventArgs : EventArgs
    {
        public ColumnActionEventArgs(GridEXColumn column)
        {
            Column = column;
        }

        public GridEXColumn Column { get; private set; }
    }

    public delegate void ColumnActionEventHandler(object sender, ColumnActionEventArgs e);

    public class PageChangedEventArgs : EventArgs
    {
        public PageChangedEventArgs(int newPageIndex)
        {
            NewPageIndex = newPageIndex;
        }

        public int NewPageIndex { get; private set; }
    }

    public delegate void PageChangedEventHandler(object sender, PageChangedEventArgs e);

    /// <summary>A row about to be shown, to format it.</summary>
    public class RowLoadEventArgs : EventArgs
    {
        public RowLoadEventArgs(GridEXRow row)
        {
            Row = row;
        }

        public GridEXRow Row { get; private set; }
    }

    public delegate void RowLoadEventHandler(object sender, RowLoadEventArgs e);

    public class GridEX : WebControl, IPostBackEventHandler
    {
        private readonly Dictionary<GridEXBuiltInText, string> m_texts = new Dictionary<GridEXBuiltInText, string>();
        private readonly List<GridEXRow> m_rows = new List<GridEXRow>();

        /// <summary>The sort keys the rows were put in order by.</summary>
        private string m_sortedBy;

        /// <summary>The table the rows were bound to, kept in the view state with the columns.</summary>
        private DataTable m_table;

        public GridEX()
            : base(HtmlTextWriterTag.Table)
        {
            RootTable = new GridEXTable();
            RowFormatStyle = new GridEXFormatStyle();
            AlternatingRowFormatStyle = new GridEXFormatStyle();
            ClientEvents = new GridEXClientEvents();
            AutomaticSort = true;
            m_texts[GridEXBuiltInText.EmptyText] = string.Empty;
        }

        public GridEXTable RootTable { get; set; }
        public object DataSource { get; set; }
        public bool Hierarchical { get; set; }
        public bool AutomaticSort { get; set; }
        public bool AllowUserInteraction { get; set; }
        public bool KeepSelectionOnSort { get; set; }
        public OperationMode OperationMode { get; set; }
        public GridEXFormatStyle RowFormatStyle { get; private set; }
        public GridEXFormatStyle AlternatingRowFormatStyle { get; private set; }
        public GridEXClientEvents ClientEvents { get; private set; }

        /// <summary>The texts the grid shows itself, such as the one of an empty grid.</summary>
        public IDictionary<GridEXBuiltInText, string> BuiltInTexts
        {
            get { return m_texts; }
        }

        /// <summary>The rows on the top level.</summary>
        public GridEXRow[] GetRows()
        {
            EnsureSorted();
            return m_rows.ToArray();
        }

        /// <summary>The rows on every level.</summary>
        public int RowCount
        {
            get
            {
                EnsureSorted();
                return Flatten(m_rows).Count();
            }
        }

        public int CurrentPageIndex { get; private set; }

        public void GoToPage(int pageIndex)
        {
            CurrentPageIndex = pageIndex;
        }

        public event ColumnActionEventHandler ColumnHeaderClick;

        /// <summary>The grid shows every row on one page, so its page never changes.</summary>
        public event PageChangedEventHandler PageIndexChanged;

        /// <summary>Raised for each row before it is shown.</summary>
        public event RowLoadEventHandler FormattingRow;

        /// <summary>Builds the rows from the data source, sorted by the sort keys and nested by the table's members.</summary>
        public override void DataBind()
        {
            base.DataBind();
            var set = DataSource as DataSet;
            Bind(set != null && set.Tables.Count > 0 ? set.Tables[0] : DataSource as DataTable);
        }

        private void Bind(DataTable table)
        {
            m_rows.Clear();
            m_table = table;
            if (table == null)
                return;
            List<DataRow> ordered = Order(table.Rows.Cast<DataRow>(), r => r).ToList();
            m_sortedBy = SortedBy();
            if (Hierarchical && RootTable.KeyMember != null && RootTable.ParentMember != null)
            {
                var byKey = new Dictionary<object, GridEXRow>();
                foreach (DataRow row in ordered)
                    byKey[row[RootTable.KeyMember]] = new GridEXRow(row, 0);
                foreach (GridEXRow row in byKey.Values)
                {
                    GridEXRow parent;
                    object parentKey = row.DataRow[RootTable.ParentMember];
                    if (byKey.TryGetValue(parentKey, out parent) && parent != row && !Equals(parentKey, row.DataRow[RootTable.KeyMember]))
                        parent.Children.Add(row);
                    else
                        m_rows.Add(row);
                }
            }
            else
                m_rows.AddRange(ordered.Select(r => new GridEXRow(r, 0)));
        }

        /// <summary>Rows in the order of the sort keys, the first key first.</summary>
        private IEnumerable<T> Order<T>(IEnumerable<T> rows, Func<T, DataRow> data)
        {
            foreach (GridEXSortKey key in Enumerable.Reverse(RootTable.SortKeys))
            {
                string member = key.Column.DataMember;
                Func<T, IComparable> value = r => Shown(data(r).Table.Columns.Contains(member) ? data(r)[member] : null);
                rows = key.SortOrder == SortOrder.Descending
                    ? rows.OrderByDescending(value, Comparer<IComparable>.Create(Compare))
                    : rows.OrderBy(value, Comparer<IComparable>.Create(Compare));
            }
            return rows;
        }

        /// <summary>A cell's value as it is sorted: a text (HTML) by what it shows, without its tags.</summary>
        private static IComparable Shown(object value)
        {
            var text = value as string;
            return text != null ? HttpUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)) : value as IComparable;
        }

        private string SortedBy()
        {
            return string.Join(",", RootTable.SortKeys.Select(k => k.Column.DataMember + ":" + k.SortOrder));
        }

        /// <summary>Puts the rows (each level among itself) in the order of sort keys set after they were bound.</summary>
        private void EnsureSorted()
        {
            if (m_sortedBy == null || m_sortedBy == SortedBy())
                return;
            m_sortedBy = SortedBy();
            Action<List<GridEXRow>> reorder = null;
            reorder = rows =>
            {
                List<GridEXRow> ordered = Order(rows, r => r.DataRow).ToList();
                rows.Clear();
                rows.AddRange(ordered);
                rows.ForEach(r => reorder(r.Children));
            };
            reorder(m_rows);
        }

        private static int Compare(IComparable x, IComparable y)
        {
            if (x == null || x is DBNull)
                return y == null || y is DBNull ? 0 : -1;
            if (y == null || y is DBNull)
                return 1;
            return x.GetType() == y.GetType() ? x.CompareTo(y) : string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        private static IEnumerable<GridEXRow> Flatten(IEnumerable<GridEXRow> rows)
        {
            foreach (GridEXRow row in rows)
            {
                yield return row;
                foreach (GridEXRow child in Flatten(row.Children))
                    yield return child;
            }
        }

        /// <summary>
        /// The grid's columns, rows and look, kept across postbacks in the page's view state as
        /// plain values (the table as its columns' names and types and its rows' values).
        /// </summary>
        protected override object SaveViewState()
        {
            return new object[]
            {
                base.SaveViewState(), Hierarchical, RootTable.KeyMember, RootTable.ParentMember,
                RootTable.Columns.Select(c => (object)c.SaveState()).ToArray(),
                RootTable.SortKeys.Select(k => (object)new Pair(k.Column.Key, k.SortOrder)).ToArray(),
                m_table == null ? null : m_table.Columns.Cast<DataColumn>().Select(c => (object)new Pair(c.ColumnName, c.DataType)).ToArray(),
                m_table == null ? null : m_table.Rows.Cast<DataRow>().Select(r => (object)r.ItemArray.Select(v => v is DBNull ? null : v).ToArray()).ToArray(),
                m_texts.Select(t => (object)new Pair(t.Key, t.Value)).ToArray(),
                RowFormatStyle.ForeColor, RowFormatStyle.BackColor, AlternatingRowFormatStyle.ForeColor, AlternatingRowFormatStyle.BackColor, ClientEvents.GridEXLoad
            };
        }

        protected override void LoadViewState(object savedState)
        {
            var state = (object[])savedState;
            base.LoadViewState(state[0]);
            Hierarchical = (bool)state[1];
            RootTable = new GridEXTable { KeyMember = (string)state[2], ParentMember = (string)state[3] };
            foreach (object[] column in (object[])state[4])
                RootTable.Columns.Add(GridEXColumn.FromState(column));
            foreach (Pair key in (object[])state[5])
                RootTable.SortKeys.Add(new GridEXSortKey(RootTable.Columns[(string)key.First], (SortOrder)key.Second));
            DataTable table = null;
            if (state[6] != null)
            {
                table = new DataTable();
                foreach (Pair column in (object[])state[6])
                    table.Columns.Add((string)column.First, (Type)column.Second);
                foreach (object[] row in (object[])state[7])
                    table.Rows.Add(row);
            }
            foreach (Pair text in (object[])state[8])
                m_texts[(GridEXBuiltInText)text.First] = (string)text.Second;
            RowFormatStyle.ForeColor = (Color)state[9];
            RowFormatStyle.BackColor = (Color)state[10];
            AlternatingRowFormatStyle.ForeColor = (Color)state[11];
            AlternatingRowFormatStyle.BackColor = (Color)state[12];
            ClientEvents.GridEXLoad = (string)state[13];
            Bind(table);
        }

        /// <summary>
        /// A click on a column's header: "sort:key". With AutomaticSort the grid then sorts its rows
        /// by the column, ascending, or descending when they already were.
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            if (eventArgument == null || !eventArgument.StartsWith("sort:", StringComparison.Ordinal))
                return;
            GridEXColumn column = RootTable.Columns[eventArgument.Substring(5)];
            if (column == null)
                return;
            if (ColumnHeaderClick != null)
                ColumnHeaderClick(this, new ColumnActionEventArgs(column));
            if (!AutomaticSort)
                return;
            SortOrder order = column.SortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            foreach (GridEXColumn other in RootTable.Columns)
                other.SortOrder = SortOrder.None;
            column.SortOrder = order;
            RootTable.SortKeys.Clear();
            RootTable.SortKeys.Add(new GridEXSortKey(column, order));
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "gridex");
            if (!string.IsNullOrEmpty(ClientEvents.GridEXLoad))
                writer.AddAttribute("data-onload", ClientEvents.GridEXLoad);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            List<GridEXColumn> columns = RootTable.Columns.ToList();
            writer.Write("<tr class=\"gridex_header\">");
            foreach (GridEXColumn column in columns)
            {
                writer.Write("<th style=\"" + (column.Width > 0 ? "width:" + column.Width + "px;" : string.Empty) + column.HeaderStyle.Css() + "\"");
                if (!string.IsNullOrEmpty(column.HeaderToolTip))
                    writer.Write(" title=\"" + HttpUtility.HtmlAttributeEncode(column.HeaderToolTip) + "\"");
                writer.Write(">");
                string caption = string.IsNullOrEmpty(column.HeaderImage)
                    ? HttpUtility.HtmlEncode(column.Caption)
                    : "<img src=\"" + HttpUtility.HtmlAttributeEncode(column.HeaderImage) + "\" alt=\"\" />";
                if (column.AllowSort && Page != null)
                    writer.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(Page.ClientScript.GetPostBackClientHyperlink(this, "sort:" + column.Key)) + "\">" + caption + "</a>");
                else
                    writer.Write(caption);
                writer.Write("</th>");
            }
            writer.Write("</tr>");

            EnsureSorted();
            List<GridEXRow> rows = Hierarchical ? Flatten(m_rows).ToList() : m_rows;
            if (rows.Count == 0)
            {
                writer.Write("<tr><td class=\"gridex_empty\" colspan=\"" + Math.Max(1, columns.Count) + "\">" + HttpUtility.HtmlEncode(m_texts[GridEXBuiltInText.EmptyText]) + "</td></tr>");
                return;
            }
            for (int i = 0; i < rows.Count; i++)
            {
                if (FormattingRow != null)
                    FormattingRow(this, new RowLoadEventArgs(rows[i]));
                string css = rows[i].RowStyle.Css();
                if (css.Length == 0)
                    css = (i % 2 == 0 ? RowFormatStyle : AlternatingRowFormatStyle).Css();
                writer.Write("<tr style=\"" + css + "\">");
                foreach (GridEXColumn column in columns)
                    RenderCell(writer, rows[i], column, column == columns[0] ? DepthOf(rows[i]) : 0);
                writer.Write("</tr>");
            }
        }

        private int DepthOf(GridEXRow row)
        {
            int depth = 0;
            foreach (GridEXRow top in m_rows)
                if (Contains(top, row, 0, ref depth))
                    return depth;
            return 0;
        }

        private static bool Contains(GridEXRow parent, GridEXRow row, int level, ref int depth)
        {
            if (parent == row)
            {
                depth = level;
                return true;
            }
            foreach (GridEXRow child in parent.Children)
                if (Contains(child, row, level + 1, ref depth))
                    return true;
            return false;
        }

        private static void RenderCell(HtmlTextWriter writer, GridEXRow row, GridEXColumn column, int indent)
        {
            DataRow data = row.DataRow;
            string text = Field(data, column.DataMember);
            string url = Field(data, column.UrlMember);
            string tip = Field(data, column.ToolTipMember);
            writer.Write("<td style=\"" + column.CellStyle.Css() + "\"" + (tip.Length > 0 ? " title=\"" + HttpUtility.HtmlAttributeEncode(tip) + "\">" : ">"));
            if (indent > 0)
                writer.Write("<span style=\"padding-left:" + (indent * 16) + "px\"></span>");
            if (column.ColumnType == ColumnType.Image)
                writer.Write(url.Length > 0 ? "<img src=\"" + HttpUtility.HtmlAttributeEncode(url) + "\" alt=\"\" />" : string.Empty);
            else if (column.ColumnType == ColumnType.HyperLink && url.Length > 0)
                writer.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\">" + text + "</a>");
            else
                writer.Write(text);
            writer.Write("</td>");
        }

        /// <summary>A field's value as the data source holds it (already HTML text).</summary>
        private static string Field(DataRow row, string member)
        {
            if (string.IsNullOrEmpty(member) || !row.Table.Columns.Contains(member) || row[member] is DBNull)
                return string.Empty;
            return Convert.ToString(row[member]);
        }
    }
}
