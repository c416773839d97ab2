using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Janus.Web.GridEX;

namespace Connectivity.WebClient.Framework
{
    /// <summary>What supplies the rows of a grid (a page or control).</summary>
    public interface IGridProvider
    {
    }

    public interface IGridProviderFactory
    {
        IGridProvider GetGridProvider();
    }

    /// <summary>A kind of object the web client shows (file or item versions).</summary>
    public abstract class IWebExplorerObjectType
    {
        public abstract Type Type { get; }
    }

    /// <summary>An object the web client shows.</summary>
    public interface IWebExplorerObject
    {
    }

    /// <summary>The properties of a kind of object and their values.</summary>
    public interface IWebPropertyProvider
    {
        Dictionary<long, WebPropertyDefinition> LoadPropertyList();
        List<WebPropertyItem> GetExplorerObjectProperties(ArrayList explorerObjects, List<WebPropertyDefinition> properties);
    }

    /// <summary>The columns a grid shows, kept in the settings under its service name.</summary>
    public interface IPersistentObject
    {
        string ServiceName { get; set; }
        List<long> LoadProperties();
        List<long> LoadProperties(string serviceName);
    }

    /// <summary>How a column shows its cells: text, an image or icon (from the image field), or a link (to the link field).</summary>
    public enum GridDataColumnType
    {
        Text,
        Image,
        Hyperlink,
        DownloadIcon,
        DetailsLink
    }

    public enum GridDataStyle
    {
        Ungrouped,
        Grouped,
        TreeStyle
    }

    /// <summary>The size of a column's cells.</summary>
    public class GridDataColumnCellStyle
    {
        public GridDataColumnCellStyle(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    /// <summary>A column of a grid: its field, caption, kind and helper fields.</summary>
    public class GridDataColumn
    {
        public GridDataColumn(string fieldName, string caption)
        {
            FieldName = fieldName;
            Caption = caption;
            ImageLinkFieldName = string.Empty;
            TooltipFieldName = string.Empty;
        }

        public string FieldName { get; private set; }
        public string Caption { get; private set; }
        public GridDataColumnType ColumnType { get; set; }

        /// <summary>The field with the address of the cell's image or link.</summary>
        public string ImageLinkFieldName { get; set; }
        public string TooltipFieldName { get; set; }
        public string HeaderImage { get; set; }
        public string HeaderToolTip { get; set; }
        public int Width { get; set; }
        public GridDataColumnCellStyle CellStyle { get; set; }
    }

    public class GridDataColumnCollection : IEnumerable<GridDataColumn>
    {
        private readonly List<GridDataColumn> m_columns = new List<GridDataColumn>();

        public void Add(GridDataColumn column)
        {
            m_columns.Add(column);
        }

        public int Count
        {
            get { return m_columns.Count; }
        }

        public GridDataColumn this[int index]
        {
            get { return m_columns[index]; }
        }

        /// <summary>The column of the field; null when there is none.</summary>
        public GridDataColumn this[string fieldName]
        {
            get { return m_columns.FirstOrDefault(c => c.FieldName == fieldName); }
        }

        public IEnumerator<GridDataColumn> GetEnumerator()
        {
            return m_columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>What a grid binds to: its table and its columns.</summary>
    public class GridBindData
    {
        public GridBindData()
        {
            Columns = new GridDataColumnCollection();
            IdColumnMember = string.Empty;
            ExpandMember = string.Empty;
        }

        public DataTable BindDataTable { get; set; }
        public GridDataColumnCollection Columns { get; private set; }
        public string IdColumnMember { get; set; }

        /// <summary>For a tree: the column that shows the tree's levels.</summary>
        public string ExpandMember { get; set; }
        public GridDataStyle GridDataStyle { get; set; }
    }

    /// <summary>
    /// Makes the table of a grid from objects and their properties: a column for each property
    /// the settings name, a row for each object (or, for a tree, for each place in the tree). The
    /// subclasses decide how each property shows.
    /// </summary>
    public abstract class GridDataTableGenerator
    {
        protected IWebPropertyProvider m_provider;
        protected List<long> m_propertyIdList = new List<long>();
        private readonly ArrayList m_objects;

        protected GridDataTableGenerator()
        {
            Ascending = true;
        }

        protected GridDataTableGenerator(ArrayList objects, List<long> propertyIds, IWebPropertyProvider provider)
            : this()
        {
            m_objects = objects;
            m_propertyIdList = propertyIds;
            m_provider = provider;
        }

        protected GridDataTableGenerator(ArrayList objects, IWebPropertyProvider provider, IPersistentObject persistentObject)
            : this(objects, persistentObject.LoadProperties(), provider)
        {
        }

        public List<long> PropertyIds
        {
            get { return m_propertyIdList; }
            set { m_propertyIdList = value; }
        }

        /// <summary>The direction the rows are first sorted in.</summary>
        public bool Ascending { get; set; }

        /// <summary>The column of the rows' ids; null for none.</summary>
        public virtual DataColumn IdColumn
        {
            get { return null; }
        }

        /// <summary>Makes the columns and the rows.</summary>
        public GridBindData GenerateBindData(GridDataStyle style)
        {
            Dictionary<long, WebPropertyDefinition> definitions = m_provider.LoadPropertyList();
            List<WebPropertyDefinition> properties = m_propertyIdList.Where(definitions.ContainsKey).Select(id => definitions[id]).ToList();
            var bindData = new GridBindData { GridDataStyle = style };
            var table = new DataTable();
            DataColumn idColumn = IdColumn;
            if (idColumn != null)
            {
                table.Columns.Add(idColumn);
                bindData.IdColumnMember = idColumn.ColumnName;
            }
            // the row's parent in a tree: 0 for a row at the top; a flat grid leaves it so
            table.Columns.Add("PID", typeof(long));
            foreach (WebPropertyDefinition property in properties)
            {
                GridDataColumn column = GetGridDataColumn(property);
                bindData.Columns.Add(column);
                if (!table.Columns.Contains(column.FieldName))
                    table.Columns.Add(column.FieldName, typeof(object));
                DataColumn imageLink = GetImageLinkColumn(property);
                if (imageLink != null)
                {
                    table.Columns.Add(imageLink);
                    column.ImageLinkFieldName = imageLink.ColumnName;
                }
                DataColumn tooltip = GetTooltipColumn(property);
                if (tooltip != null)
                {
                    table.Columns.Add(tooltip);
                    column.TooltipFieldName = tooltip.ColumnName;
                }
            }
            if (style == GridDataStyle.TreeStyle)
                return GenerateTreeBindData(table, bindData);

            var rows = new Dictionary<long, List<WebPropertyItem>>();
            if (m_objects != null && m_objects.Count > 0)
            {
                foreach (WebPropertyItem item in m_provider.GetExplorerObjectProperties(m_objects, properties))
                {
                    List<WebPropertyItem> row;
                    if (!rows.TryGetValue(item.ObjectId, out row))
                        rows[item.ObjectId] = row = new List<WebPropertyItem>();
                    row.Add(item);
                }
            }
            return GenerateBindData(rows, table, bindData);
        }

        /// <summary>Fills the table with a row for each object.</summary>
        protected virtual GridBindData GenerateBindData(Dictionary<long, List<WebPropertyItem>> objectRowTable, DataTable bindTable, GridBindData bindData)
        {
            foreach (KeyValuePair<long, List<WebPropertyItem>> row in objectRowTable)
            {
                DataRow dataRow = bindTable.NewRow();
                if (bindData.IdColumnMember != string.Empty)
                    dataRow[bindData.IdColumnMember] = row.Key;
                foreach (WebPropertyItem item in row.Value)
                {
                    GridDataColumn column = bindData.Columns[item.PropertyDefinitionId.ToString()];
                    if (column == null || item.Value == null)
                        continue;
                    dataRow[column.FieldName] = item.Value;
                    if (column.ImageLinkFieldName != string.Empty)
                        dataRow[column.ImageLinkFieldName] = GetColumnImage(item, item.Value);
                    if (column.TooltipFieldName != string.Empty)
                        dataRow[column.TooltipFieldName] = GetColumnTooltip(item, item.Value);
                }
                bindTable.Rows.Add(dataRow);
            }
            bindData.BindDataTable = bindTable;
            return bindData;
        }

        /// <summary>Fills the table of a tree; the subclasses that show trees make its rows.</summary>
        protected virtual GridBindData GenerateTreeBindData(DataTable treeTable, GridBindData gridBindData)
        {
            gridBindData.BindDataTable = treeTable;
            return gridBindData;
        }

        /// <summary>A text column with the property's name as caption.</summary>
        protected virtual GridDataColumn GetGridDataColumn(WebPropertyDefinition pd)
        {
            return new GridDataColumn(pd.Id.ToString(), pd.DisplayName) { ColumnType = GridDataColumnType.Text };
        }

        protected virtual DataColumn GetImageLinkColumn(WebPropertyDefinition pd)
        {
            return null;
        }

        protected virtual DataColumn GetTooltipColumn(WebPropertyDefinition pd)
        {
            return null;
        }

        protected virtual string GetColumnImage(WebPropertyItem item, object imageValue)
        {
            return string.Empty;
        }

        protected virtual string GetColumnTooltip(WebPropertyItem item, object imageValue)
        {
            return string.Empty;
        }

        /// <summary>Gives each row of a tree the property values of the object it shows.</summary>
        protected void GetPropertyItemMap(Dictionary<long, long> rowIdToObjectId, Dictionary<long, List<WebPropertyItem>> objectItems,
            ref Dictionary<long, List<WebPropertyItem>> rowItems)
        {
            foreach (KeyValuePair<long, long> row in rowIdToObjectId)
            {
                List<WebPropertyItem> items;
                if (!objectItems.TryGetValue(row.Value, out items))
                    continue;
                List<WebPropertyItem> target;
                if (!rowItems.TryGetValue(row.Key, out target))
                    rowItems[row.Key] = target = new List<WebPropertyItem>();
                target.AddRange(items.Select(i => new WebPropertyItem(i.ObjectId, i.PropertyDefinitionId, i.Value)));
            }
        }
    }

    /// <summary>The state of a grid kept in cookies: page, sort column and item filters.</summary>
    public class GridState
    {
        public enum ItemFilter
        {
            Timeframe,
            Type,
            Lifecycle
        }

        public delegate int GetFilterIndexDelegate(ItemFilter filter);

        public delegate void SetFilterIndexDelegate(ItemFilter filter, int index);

        private readonly string m_name;
        private readonly GenericUtil m_cookies = new GenericUtil();

        public GridState(string name)
        {
            m_name = name;
        }

        private string Cookie(string what)
        {
            return "PSExplorer#" + m_name + "#" + what;
        }

        public int GetFilterIndex(ItemFilter filter)
        {
            int index;
            return int.TryParse(m_cookies.GetCookie(Cookie(filter.ToString())), out index) ? index : 0;
        }

        public void SetFilterIndex(ItemFilter filter, int index)
        {
            m_cookies.SetCookie(Cookie(filter.ToString()), index.ToString());
        }

        public int GetPageIndex()
        {
            int index;
            return int.TryParse(m_cookies.GetCookie(Cookie("Page")), out index) ? index : 0;
        }

        public void SetPageIndex(int index)
        {
            m_cookies.SetCookie(Cookie("Page"), index.ToString());
        }

        /// <summary>The sort as "columnKey|Ascending" or "columnKey|Descending"; empty for none.</summary>
        public string GetSortColumn()
        {
            return m_cookies.GetCookie(Cookie("Sort"));
        }

        public void SetSortColumn(string sortColumn)
        {
            m_cookies.SetCookie(Cookie("Sort"), sortColumn);
        }
    }

    /// <summary>Shows a generator's table in a Janus grid, with the page and sort its delegates keep.</summary>
    public class JanusGridDriver
    {
        private readonly GridEX m_grid;
        private GridDataTableGenerator m_generator;
        private string m_sortColumn = string.Empty;

        public JanusGridDriver()
        {
        }

        public JanusGridDriver(GridEX grid)
        {
            m_grid = grid;
            GetPageIndex = () => 0;
            SetPageIndex = index => { };
            GetSortColumn = () => m_sortColumn;
            SetSortColumn = sort => m_sortColumn = sort;
        }

        public Func<int> GetPageIndex { get; set; }
        public Action<int> SetPageIndex { get; set; }
        public Func<string> GetSortColumn { get; set; }
        public Action<string> SetSortColumn { get; set; }

        public void SetContext(GridDataTableGenerator generator)
        {
            m_generator = generator;
        }

        public void ShowGrid()
        {
            Show(m_generator.GenerateBindData(GridDataStyle.Ungrouped), false);
        }

        /// <summary>
        /// Shows a tree: its rows nest under their parents (PID), unless the generator grouped
        /// them (the rows of one level, without their root), which shows them as a list.
        /// </summary>
        public void ShowTreeListGrid()
        {
            Show(m_generator.GenerateBindData(GridDataStyle.TreeStyle), true);
        }

        private void Show(GridBindData bindData, bool asTree)
        {
            bool tree = asTree && bindData.GridDataStyle != GridDataStyle.Grouped;
            var table = new GridEXTable();
            foreach (GridDataColumn column in bindData.Columns)
            {
                table.Columns.Add(new GridEXColumn
                {
                    Key = column.FieldName,
                    DataMember = column.FieldName,
                    Caption = column.Caption,
                    ColumnType = column.ColumnType == GridDataColumnType.Image || column.ColumnType == GridDataColumnType.DownloadIcon ? ColumnType.Image
                        : column.ColumnType == GridDataColumnType.Text ? ColumnType.Text : ColumnType.HyperLink,
                    UrlMember = column.ImageLinkFieldName,
                    ToolTipMember = column.TooltipFieldName,
                    HeaderImage = column.HeaderImage,
                    HeaderToolTip = column.HeaderToolTip,
                    Width = column.Width
                });
            }
            if (tree)
            {
                table.KeyMember = bindData.IdColumnMember;
                table.ParentMember = "PID";
            }
            string sort = GetSortColumn != null ? GetSortColumn() : string.Empty;
            if (!string.IsNullOrEmpty(sort))
            {
                string[] parts = sort.Split('|');
                GridEXColumn column = table.Columns[parts[0]];
                if (column != null)
                {
                    column.SortOrder = parts.Length > 1 && parts[1] == SortOrder.Descending.ToString() ? SortOrder.Descending : SortOrder.Ascending;
                    table.SortKeys.Add(new GridEXSortKey(column, column.SortOrder));
                }
            }
            else if (m_generator != null && !m_generator.Ascending && table.Columns.Count > 0)
                table.SortKeys.Add(new GridEXSortKey(table.Columns.First(), SortOrder.Descending));

            m_grid.Hierarchical = tree;
            m_grid.RootTable = table;
            m_grid.DataSource = bindData.BindDataTable;
            m_grid.DataBind();
            m_grid.GoToPage(GetPageIndex != null ? GetPageIndex() : 0);
        }
    }
}
