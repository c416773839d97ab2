// Stand-in for the Janus GridEX web grid: a WebControl that renders its data source as a plain
// HTML table, with sortable column headers that post back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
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
            m_rows.Clear();
            var set = DataSource as DataSet;
            var table = set != null && set.Tables.Count > 0 ? set.Tables[0] : DataSource as DataTable;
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
                Func<T, IComparable> value = r => data(r).Table.Columns.Contains(member) ? data(r)[member] as IComparable : null;
                rows = key.SortOrder == SortOrder.Descending
                    ? rows.OrderByDescending(value, Comparer<IComparable>.Create(Compare))
                    : rows.OrderBy(value, Comparer<IComparable>.Create(Compare));
            }
            return rows;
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

        /// <summary>A click on a column's header: "sort:key".</summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            if (eventArgument == null || !eventArgument.StartsWith("sort:", StringComparison.Ordinal))
                return;
            GridEXColumn column = RootTable.Columns[eventArgument.Substring(5)];
            if (column != null && ColumnHeaderClick != null)
                ColumnHeaderClick(this, new ColumnActionEventArgs(column));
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
