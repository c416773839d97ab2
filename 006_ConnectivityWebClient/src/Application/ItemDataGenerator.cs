/*
 * Turns item revisions into grid bind data, either as a flat list of items or as a
 * bill-of-materials (or where-used) tree rooted at one item iteration. For trees,
 * GenerateTreeBindData fetches the BOM links and calls GetDataStructure. GetDataStructure numbers
 * the rows depth-first through the recursive AddRows, which records each row's parent row in
 * m_bomStruct and its item iteration in m_rowIdIterationDict. It then attaches per-item properties
 * and BOM-based properties (quantity, detail id, file name/version, order) to each row.
 * GenerateBindData then writes those lists into DataTable rows, filling the extra image-link and
 * tooltip columns that GetImageLinkColumn and GetTooltipColumn declare.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using Connectivity.WebClient.Framework;
using static Connectivity.WebClient.Application.ResourceUtil;
using Connectivity.Request.Document.Currency;
using Connectivity.Services.Item;
using System.Globalization;

namespace Connectivity.WebClient.Application
{
    public class ItemDataGenerator : GridDataTableGenerator
    {
        #region const

        /// <summary>
        /// Text shown in the quantity column of the root row, which has no BOM dependency and so no
        /// usage value.
        /// </summary>
        private const string ROOT_ITEM_QTY = "-";

        /// <summary>
        /// Detail id placed on row 0 when the root is shown, since the root has no occurrence to
        /// take a detail id from.
        /// </summary>
        private const string ROOT_ITEM_DETAILID = "-";

        protected const string COLUMNID = "ID";

        /// <summary>
        /// Category glyph cell text that GenerateBindData treats as "no category" when choosing the
        /// glyph tooltip.
        /// </summary>
        private const string NoCategoryImageIndex = "0";

        /// <summary>
        /// Property ids at or near -199990 are handled as BOM-based properties: PropertiesFilter
        /// routes them into the ref-des list, and GetACEPropertyItems builds their values per row
        /// instead of reading them from the item.
        /// </summary>
        private const long NO_SYS_PROPERTY_MATCHED = -199991;

        private const long ITEM_BOM_QUANTITY_PROPERTY = -199998;

        private const long ITEM_REF_DES_FILE_NAME = -199997;

        private const long ITEM_REF_DES_FILE_VERSION = -199996;

        private const long ITEM_BOM_ORDER_PROPERTY = -199993;

        #endregion

        #region member

        /// <summary>
        /// Iteration id of the item the tree is built from; only set by the tree constructor, and
        /// used as the starting point for AddRows.
        /// </summary>
        private long m_iterationId;

        /// <summary>
        /// Decides in GenerateTreeBindData whether the root row is shown (All) and is passed on to
        /// the provider when BOM links are fetched.
        /// </summary>
        private BOMLinkAndRevisions.BOMViewEditOptions m_bomViewEditOptions;

        /// <summary>
        /// Resolved once per instance and combined with icon file names for header images and cell
        /// images.
        /// </summary>
        private string m_imagePath = Framework.GenericUtil.GetImagePath();

        /// <summary>
        /// Row id to parent row id, filled by AddRows and read as the PID cell in ungrouped grids.
        /// It is never reset, so AddRows' Dictionary.Add calls would throw on a second tree build
        /// that reuses row ids in the same instance.
        /// </summary>
        private Dictionary<long, long> m_bomStruct = new Dictionary<long, long>();

        /// <summary>
        /// Row id to item iteration id. It stays null until GetDataStructure creates it, which lets
        /// GenerateBindData tell a tree build (row keys) from a flat list (iteration keys) when it
        /// looks up thumbnails.
        /// </summary>
        private Dictionary<long, long> m_rowIdIterationDict;

        /// <summary>
        /// Inserted unescaped into each item number link as the referrer query value; empty unless
        /// set through a constructor or ReferrerUrl.
        /// </summary>
        private string m_referrerUrl = string.Empty;

        #endregion

        #region Constructors

        public ItemDataGenerator() { }

        /// <summary>
        /// The typed list is copied into an ArrayList because the base generator takes a
        /// non-generic collection.
        /// </summary>
        public ItemDataGenerator(List<ItemRevision> objList, List<long> propertyIdList, IWebPropertyProvider provider)
            : base(new ArrayList(objList), propertyIdList, provider)
        {

        }

        public ItemDataGenerator(List<ItemRevision> objList, IWebPropertyProvider provider, IPersistentObject persistObject)
            : base(new ArrayList(objList), provider, persistObject)
        {

        }

        public ItemDataGenerator(string referrerUrl, List<ItemRevision> objList, IWebPropertyProvider provider, IPersistentObject persistObject)
            : base(new ArrayList(objList), provider, persistObject)
        {
            m_referrerUrl = referrerUrl;
        }

        /// <summary>
        /// Tree constructor: no object list is passed, because the rows come from the BOM links
        /// that GenerateTreeBindData fetches for iterationId.
        /// </summary>
        public ItemDataGenerator(string referrerUrl, long iterationId, IWebPropertyProvider provider, IPersistentObject persistObject, BOMLinkAndRevisions.BOMViewEditOptions bomViewEditOptions)
            : base(null, provider, persistObject)
        {
            this.m_iterationId = iterationId;
            this.m_bomViewEditOptions = bomViewEditOptions;
            m_referrerUrl = referrerUrl;
        }


        #endregion

        #region overload

        public override DataColumn IdColumn
        {
            get
            {
                // A new Int64 column is built on each get, so callers can add it to a table
                // without clashing with a column already owned by another table.
                return new DataColumn(ColumnId, Type.GetType("System.Int64"));
            }
        }

        public static string ColumnId
        {
            get
            {
                return COLUMNID;
            }
        }

        public string ReferrerUrl
        {
            set
            {
                m_referrerUrl = value;
            }
        }

        /// <summary>
        /// Builds one DataRow per objectRowTable entry, keyed by row id in tree mode or by item id
        /// in list mode. Only properties with a non-null value are written. Icon, link and tooltip
        /// cells go into the companion columns named by the bind data's ImageLinkFieldName and
        /// TooltipFieldName. The filled table is set on bindData and the same instance is returned.
        /// </summary>
        protected override GridBindData GenerateBindData(Dictionary<long, List<WebPropertyItem>> objectRowTable, DataTable bindTable, GridBindData bindData)
        {
            // Field names of the grid's columns; later checks use it to skip work for columns that
            // are not displayed.
            List<string> persistList = new List<string>();
            for (int i = 0; i < bindData.Columns.Count; i++)
            {
                persistList.Add(bindData.Columns[i].FieldName);
            }

            // Use the Keyset
            foreach (KeyValuePair<long, List<WebPropertyItem>> item in objectRowTable)
            {
                List<WebPropertyItem> wpiList = item.Value;
                DataRow newRow = null;
                newRow = bindTable.NewRow();

                string key = string.Empty;

                if (persistList.Contains(ItemGateway.ControlledByChangeOrder.ToString()))
                {
                    // Icon columns start with a blank image, so a row whose property has no value
                    // (or a null one) still shows a placeholder instead of a broken image link.
                    newRow[bindData.Columns[ItemGateway.ControlledByChangeOrder.ToString()].ImageLinkFieldName] = Path.Combine(m_imagePath, "empty.gif");
                }
                if (persistList.Contains(ItemGateway.PropertyCompliance.ToString()))
                {
                    newRow[bindData.Columns[ItemGateway.PropertyCompliance.ToString()].ImageLinkFieldName] = Path.Combine(m_imagePath, "empty.gif");
                }
                if (persistList.Contains(ItemGateway.PropertyComplianceVer.ToString()))
                {
                    newRow[bindData.Columns[ItemGateway.PropertyComplianceVer.ToString()].ImageLinkFieldName] = Path.Combine(m_imagePath, "empty.gif");
                }
                if (persistList.Contains(ItemGateway.CategoryGlyph.ToString()))
                {
                    newRow[bindData.Columns[ItemGateway.CategoryGlyph.ToString()].ImageLinkFieldName] = Path.Combine(m_imagePath, "empty.gif");
                }
                if (persistList.Contains(ItemGateway.CategoryGlyphVer.ToString()))
                {
                    newRow[bindData.Columns[ItemGateway.CategoryGlyphVer.ToString()].ImageLinkFieldName] = Path.Combine(m_imagePath, "empty.gif");
                }
                if (persistList.Contains(ItemGateway.Equivalence.ToString()))
                {
                    newRow[bindData.Columns[ItemGateway.Equivalence.ToString()].ImageLinkFieldName] = Path.Combine(m_imagePath, "empty.gif");
                }
                // bind the item id.
                if (bindData.IdColumnMember != string.Empty)
                {
                    // The row key becomes the id. In tree mode it is the row number from AddRows,
                    // not an item id.
                    newRow[bindData.IdColumnMember] = item.Key;
                    if (bindData.GridDataStyle == GridDataStyle.Ungrouped)
                    {
                        long pid = 0;
                        // Missing keys leave pid at 0. In a flat list m_bomStruct is empty, so
                        // every row reports parent 0.
                        m_bomStruct.TryGetValue(item.Key, out pid);
                        newRow["PID"] = pid;
                    }
                }

                string categoryName = string.Empty;
                string categoryNameVer = string.Empty;
                foreach (WebPropertyItem wpi in wpiList)
                {
                    if (wpi.Value != null)
                    {
                        if (wpi.PropertyDefinitionId == ItemGateway.CategoryName)
                        {
                            // The category name is kept for the glyph tooltip below even when its
                            // own column is not displayed; the continue then skips writing a cell
                            // for a column that does not exist.
                            categoryName = wpi.Value.ToString();
                            if (!persistList.Contains(ItemGateway.CategoryName.ToString())) continue;
                        }
                        else if (wpi.PropertyDefinitionId == ItemGateway.CategoryNameVer)
                        {
                            categoryNameVer = wpi.Value.ToString();
                            if (!persistList.Contains(ItemGateway.CategoryNameVer.ToString())) continue;
                        }
                        key = wpi.PropertyDefinitionId.ToString();

                        try
                        {
                            // Values are stored HTML-encoded for display. If storing the encoded
                            // string throws, the raw value is stored instead.
                            newRow[key] = GenericUtil.EncodeNoAutoWrapString(wpi.Value.ToString());
                        }
                        catch
                        {
                            newRow[key] = wpi.Value;
                        }

                        if (bindData.Columns[key].ColumnType == GridDataColumnType.DownloadIcon && bindData.Columns[key].ImageLinkFieldName != string.Empty)
                        {
                            // Download-icon columns get an image path chosen from the value
                            // already written to the row, for example an attachment icon when the
                            // count is non-zero.
                            newRow[bindData.Columns[key].ImageLinkFieldName] = GetColumnImage(wpi, newRow[key]);
                        }
                        else if (bindData.Columns[key].ColumnType == GridDataColumnType.DetailsLink &&
                            bindData.Columns[key].ImageLinkFieldName != string.Empty
                            && wpi.PropertyDefinitionId == ItemGateway.ItemNumber)
                        {
                            // Only the item number column becomes a preview link, using the
                            // property's ObjectId as the iteration id and the stored referrer URL
                            // as the return address.
                            newRow[bindData.Columns[key].ImageLinkFieldName] =
                                $"ItemPreviewPage.aspx?iterationId={wpi.ObjectId}&referrer={m_referrerUrl}";
                        }

                        if (bindData.Columns[key].TooltipFieldName != string.Empty)
                        {
                            // Tooltip cells are only written for columns that GetTooltipColumn
                            // gave a tooltip field, so the lookup is skipped otherwise.
                            newRow[bindData.Columns[key].TooltipFieldName] = GetColumnTooltip(wpi, newRow[key]);
                        }
                    }
                }

                if (persistList.Contains(ItemGateway.CategoryGlyph.ToString())
                    && bindData.Columns[ItemGateway.CategoryGlyph.ToString()].TooltipFieldName != string.Empty)
                {
                    // The glyph cell holds the text written above. "0" means no category, so a
                    // localized "none" string is shown; any other value shows the category name
                    // captured in the loop.
                    if (newRow[ItemGateway.CategoryGlyph.ToString()].ToString() == NoCategoryImageIndex)
                    {
                        newRow[bindData.Columns[ItemGateway.CategoryGlyph.ToString()].TooltipFieldName] = ResourceUtility.GetString("Category_NoneCategory");
                    }
                    else
                    {
                        //If it is not None Category, return Category name 
                        newRow[bindData.Columns[ItemGateway.CategoryGlyph.ToString()].TooltipFieldName] = categoryName;
                    }
                }
                // Same rule as the glyph above, applied to the version-level glyph and the
                // version-level category name.
                if (persistList.Contains(ItemGateway.CategoryGlyphVer.ToString())
                    && bindData.Columns[ItemGateway.CategoryGlyphVer.ToString()].TooltipFieldName != string.Empty)
                {
                    if (newRow[ItemGateway.CategoryGlyphVer.ToString()].ToString() == NoCategoryImageIndex)
                    {
                        newRow[bindData.Columns[ItemGateway.CategoryGlyphVer.ToString()].TooltipFieldName] = ResourceUtility.GetString("Category_NoneCategory");
                    }
                    else
                    {
                        //If it is not None Category, return Category name 
                        newRow[bindData.Columns[ItemGateway.CategoryGlyphVer.ToString()].TooltipFieldName] = categoryNameVer;
                    }
                }
                // For thumbnail preview compare view.
                if (m_propertyIdList.Contains(ItemGateway.ItemThumbnail))
                {
                    // After a tree build the row key is a row number, so the iteration id is
                    // looked up first; rows not in the map fall back to 0. The "../" prefix is
                    // added only on this path.
                    if (m_rowIdIterationDict != null && m_rowIdIterationDict.Count != 0)
                    {
                        long itemIterationId = 0;
                        m_rowIdIterationDict.TryGetValue(item.Key, out itemIterationId);
                        newRow[bindData.Columns[ItemGateway.ItemThumbnail.ToString()].ImageLinkFieldName] = "../" + ItemUtil.GetThumbnailImage(itemIterationId, "Blank.gif");
                    }
                    else
                    {
                        // In a flat list the row key is the item id itself, so it is passed
                        // straight to the thumbnail lookup.
                        newRow[bindData.Columns[ItemGateway.ItemThumbnail.ToString()].ImageLinkFieldName] = ItemUtil.GetThumbnailImage(item.Key, "Blank.gif");
                    }
                }

                bindTable.Rows.Add(newRow);
            } // end of foreach
            bindData.BindDataTable = bindTable;
            return bindData;
        }

        /// <summary>
        /// Builds the tree grid for m_iterationId and returns null when the provider returns no BOM
        /// links. The shape of the tree and the grid style depend on the view options and the tree
        /// type, and GenerateBindData then fills treeTable from the row structure.
        /// </summary>
        protected override GridBindData GenerateTreeBindData(DataTable treeTable, GridBindData gridBindData)
        {
            // Get the BOM rows of the item; (both editable view and non-editable view for preview page)

            WebItemObjectType itemProvider = (WebItemObjectType)m_provider; 

            // Both the editable and non-editable BOM are fetched through the same call; the view
            // options decide which rows the provider includes.
            BOMLinkAndRevisions bomLinks = itemProvider.GetAllBomLinkAndRevisions(m_iterationId, m_bomViewEditOptions);


            if (bomLinks == null) return null;

            TreeType treeType = itemProvider.ItemTreeType;

            Dictionary<long, List<WebPropertyItem>> objectRowTable = null;


            // With All options or a where-used tree, the root row is shown and the grid is
            // ungrouped, so parent links come from the PID column built from m_bomStruct.
            if (m_bomViewEditOptions == BOMLinkAndRevisions.BOMViewEditOptions.All
                || treeType == TreeType.WhereUsed
            )
            {

                objectRowTable = GetDataStructure(true, bomLinks, treeType);

                gridBindData.GridDataStyle = GridDataStyle.Ungrouped;
            }
            else
            {
                // Otherwise the root is hidden and only its descendants become rows. If that gives
                // no rows at all, the tree is rebuilt with the root shown so the grid is not
                // empty.
                objectRowTable = GetDataStructure(false, bomLinks, treeType);
                if (objectRowTable.Count == 0) // This would happen if it is the tree view and not the root item.
                {
                    objectRowTable = GetDataStructure(true, bomLinks, treeType);
                }
                gridBindData.GridDataStyle = GridDataStyle.Grouped;
            }

            GenerateBindData(objectRowTable, treeTable, gridBindData);

            // Rows expand on the item number column.
            gridBindData.ExpandMember = ItemGateway.ItemNumber.ToString();

            gridBindData.BindDataTable = treeTable;
            return gridBindData;
        }


        /// <summary>
        /// Customizes column definitions by property name. Item number becomes a details link
        /// (plain text in print view), thumbnails get a 96 by 96 image cell, and flag or status
        /// properties become 25-pixel icon columns whose header shows an image and a tooltip
        /// instead of text. Other names use the base definition.
        /// </summary>
        protected override GridDataColumn GetGridDataColumn(WebPropertyDefinition pd)
        {
            // The culture comes from the request's Accept-Language header and only affects the
            // change-order header tooltip, which is a resource string rather than the property's
            // display name.
            string strLanguge = HttpContext.Current.Request.ServerVariables["HTTP_ACCEPT_LANGUAGE"];
            CultureInfo culture = LocaleUtil.GetCultureInfo(strLanguge);

            GridDataColumn newColumn = null;
            switch (pd.Name)
            {
                case "Number":
                    if (Framework.GenericUtil.IsPrintView())
                    {
                        return base.GetGridDataColumn(pd);
                    }
                    else
                    {
                        newColumn = new GridDataColumn(pd.Id.ToString(), pd.DisplayName);
                        newColumn.ColumnType = GridDataColumnType.DetailsLink;
                        return newColumn;
                    }
                case "NumManualAttachments":
                    newColumn = new GridDataColumn(pd.Id.ToString(), " ");
                    newColumn.ColumnType = GridDataColumnType.DownloadIcon;
                    newColumn.HeaderImage = Path.Combine(m_imagePath, "Attachments_16.png");
                    newColumn.Width = 25;
                    newColumn.HeaderToolTip = pd.DisplayName;
                    return newColumn;
                case "Thumbnail":
                    newColumn = new GridDataColumn(pd.Id.ToString(), pd.DisplayName);
                    newColumn.ColumnType = GridDataColumnType.DownloadIcon;
                    newColumn.CellStyle = new GridDataColumnCellStyle(96, 96);
                    // The thumbnail image link points at the column's own field, so the image path
                    // is the cell content.
                    newColumn.ImageLinkFieldName = newColumn.FieldName;
                    return newColumn;
                case "ControlledByChangeOrder":
                    newColumn = new GridDataColumn(pd.Id.ToString(), " ");
                    newColumn.ColumnType = GridDataColumnType.DownloadIcon;
                    newColumn.HeaderImage = Path.Combine(m_imagePath, "ChangeOrder_16.png");
                    newColumn.Width = 25;
                    newColumn.HeaderToolTip = ResourceUtility.GetString("IDS_CO_ALT_TEXT", culture);
                    return newColumn;
                case "Equivalence":
                    newColumn = new GridDataColumn(pd.Id.ToString(), " ");
                    newColumn.ColumnType = GridDataColumnType.DownloadIcon;
                    newColumn.HeaderImage = Path.Combine(m_imagePath, "144_Equivalence_16.png");
                    newColumn.Width = 25;
                    newColumn.HeaderToolTip = pd.DisplayName;
                    return newColumn;
                case "Compliance":
                case "Compliance(Ver)":
                    newColumn = new GridDataColumn(pd.Id.ToString(), " ");
                    newColumn.ColumnType = GridDataColumnType.DownloadIcon;
                    newColumn.HeaderImage = Path.Combine(m_imagePath, "PropertyInUse_16.png");
                    newColumn.Width = 25;
                    newColumn.HeaderToolTip = pd.DisplayName;
                    return newColumn;
                case "CategoryGlyph":
                    newColumn = new GridDataColumn(pd.Id.ToString(), " ");
                    newColumn.ColumnType = GridDataColumnType.DownloadIcon;
                    newColumn.HeaderImage = Path.Combine(m_imagePath, "NoneCategory_16.png");
                    newColumn.Width = 25;
                    newColumn.HeaderToolTip = pd.DisplayName;
                    return newColumn;
                case "CategoryGlyph(Ver)":
                    newColumn = new GridDataColumn(pd.Id.ToString(), " ");
                    newColumn.ColumnType = GridDataColumnType.DownloadIcon;
                    newColumn.HeaderImage = Path.Combine(m_imagePath, "NoneCategory_16.png");
                    newColumn.Width = 25;
                    newColumn.HeaderToolTip = pd.DisplayName;
                    return newColumn;
                default:
                    return base.GetGridDataColumn(pd); // For overrides
            }
        }

        /// <summary>
        /// Declares the extra "&lt;id&gt;_ImageLink" column that GenerateBindData writes image
        /// paths or links into. The names listed here must match those that GetGridDataColumn turns
        /// into icon or link columns. Print view returns null for Number because that column is
        /// then a plain base column with no link.
        /// </summary>
        protected override DataColumn GetImageLinkColumn(WebPropertyDefinition pd)
        {
            DataColumn column = null;
            switch (pd.Name)
            {
                case "Number":
                    if (Framework.GenericUtil.IsPrintView())
                    {
                        return null;
                    }
                    else
                    {
                        column = new DataColumn(pd.Id.ToString() + "_ImageLink");
                        break;
                    }
                case "NumManualAttachments":
                case "Thumbnail":
                case "ControlledByChangeOrder":
                case "Equivalence":
                case "Compliance":
                case "Compliance(Ver)":
                case "CategoryGlyph":
                case "CategoryGlyph(Ver)":
                    column = new DataColumn(pd.Id.ToString() + "_ImageLink");
                    break;
                default:
                    column = null;
                    break;
            }
            return column;
        }

        /// <summary>
        /// Declares the "&lt;id&gt;_Tooltip" column for icon columns only; item number links get no
        /// tooltip column.
        /// </summary>
        protected override DataColumn GetTooltipColumn(WebPropertyDefinition pd)
        {
            DataColumn column = null;
            switch (pd.Name)
            {
                case "NumManualAttachments":
                case "Thumbnail":
                case "ControlledByChangeOrder":
                case "Equivalence":
                case "Compliance":
                case "Compliance(Ver)":
                case "CategoryGlyph":
                case "CategoryGlyph(Ver)":
                    column = new DataColumn(pd.Id.ToString() + "_Tooltip");
                    break;
                default:
                    column = null;
                    break;
            }
            return column;
        }

        /// <summary>
        /// Picks the cell image for one property value and returns an empty string for properties
        /// it does not handle. The three non-compliant states share one icon, Compliant shows the
        /// blank image, and an unlisted compliance value leaves the result empty.
        /// </summary>
        protected override string GetColumnImage(WebPropertyItem item, object imageValue)
        {
            string fileName = string.Empty;
            if (item.PropertyDefinitionId == ItemGateway.NumManualAttachments)
            {
                fileName = GenericUtil.GetCellImageByIntVal(imageValue, "Attachments_16.png");
            }
            else if (item.PropertyDefinitionId == ItemGateway.ControlledByChangeOrder)
            {
                // Note: Third party CAD dll saves "False" value by default, will handle this as "False"
                fileName = GenericUtil.GetCellImageByBoolVal(item.Value, "ChangeOrder_16.png");
            }
            else if (item.PropertyDefinitionId == ItemGateway.Equivalence)
            {
                fileName = GenericUtil.GetCellImageByBoolVal(item.Value, "144_Equivalence_16.png");
            }
            else if (item.PropertyDefinitionId == ItemGateway.PropertyCompliance
                || item.PropertyDefinitionId == ItemGateway.PropertyComplianceVer)
            {
                // The value is converted to an int before casting, so a stored number or numeric
                // string both map onto the enum; a non-numeric value makes Convert throw.
                ComplianceEnum val = (ComplianceEnum)Convert.ToInt32(item.Value);
                switch (val)
                {
                    case ComplianceEnum.NotCalculated:
                        fileName = Path.Combine(m_imagePath, "PropertyComplianceNotCalculated_16.png");
                        break;
                    case ComplianceEnum.Compliant:
                        fileName = Path.Combine(m_imagePath, "empty.gif");
                        break;
                    case ComplianceEnum.Pending:
                        fileName = Path.Combine(m_imagePath, "PropertyCompliantPending_16.png");
                        break;
                    case ComplianceEnum.ComplianceError:
                        fileName = Path.Combine(m_imagePath, "PropertyComplianceError_16.png");
                        break;
                    case ComplianceEnum.NonCompliant:
                        fileName = Path.Combine(m_imagePath, "PropertyNonCompliantFormat_16.png");
                        break;
                    case ComplianceEnum.NonCompliantWriteBack:
                        fileName = Path.Combine(m_imagePath, "PropertyNonCompliantFormat_16.png");
                        break;
                    case ComplianceEnum.NonCompliantWriteBackAndFormat:
                        fileName = Path.Combine(m_imagePath, "PropertyNonCompliantFormat_16.png");
                        break;
                    default:
                        break;
                }
            }
            else if (item.PropertyDefinitionId == ItemGateway.CategoryGlyph
                || item.PropertyDefinitionId == ItemGateway.CategoryGlyphVer)
            {
                // Category glyph values are color indexes, and the helper maps the index text to
                // an image.
                fileName = GenericUtil.GetCategoryImageByColorIndex(item.Value.ToString());
            }
            return fileName;

        }

        /// <summary>
        /// Builds the tooltip text for icon columns; GenerateBindData only calls it for non-null
        /// values. Change-order and equivalence tooltips appear only when the flag is true,
        /// attachments show their count, and compliance states map to their fixed strings. Anything
        /// else gives an empty tooltip.
        /// </summary>
        protected override string GetColumnTooltip(WebPropertyItem item, object imageValue)
        {

            string tooltip = string.Empty;
            string strLanguge = HttpContext.Current.Request.ServerVariables["HTTP_ACCEPT_LANGUAGE"];
            CultureInfo culture = LocaleUtil.GetCultureInfo(strLanguge);

            // All four localized strings are read on every call, whichever property is being
            // handled.
            string COToolTip = ResourceUtility.GetString("IDS_CO_ALT_TEXT", culture);
            string noncompliantToolTip =
                ResourceUtility.GetString("IDS_NONCOMPLIANCE_ALT_TEXT", culture);
            string equivalenceToolTip =
                ResourceUtility.GetString("IDS_EQUIVALENCE_ALT_TEXT", culture);
            string complianceToolTip = ResourceUtility.GetString("IDS_COMPLIANCE_ALT_TEXT", culture);

            if (item.PropertyDefinitionId == ItemGateway.NumManualAttachments)
            {
                tooltip = item.Value.ToString();
            }
            else if (item.PropertyDefinitionId == ItemGateway.ControlledByChangeOrder)
            {
                if (Convert.ToBoolean(item.Value))
                    tooltip = COToolTip;
            }
            else if (item.PropertyDefinitionId == ItemGateway.Equivalence)
            {
                if (Convert.ToBoolean(item.Value))
                    tooltip = equivalenceToolTip;
            }
            else if (item.PropertyDefinitionId == ItemGateway.PropertyCompliance
                || item.PropertyDefinitionId == ItemGateway.PropertyComplianceVer)
            {
                ComplianceEnum val = (ComplianceEnum)Convert.ToInt32(item.Value);
                switch (val)
                {
                    case ComplianceEnum.NotCalculated:
                        tooltip = PropertyValues.ComplianceStrings.NotCalculated;
                        break;
                    case ComplianceEnum.Compliant:
                        tooltip = PropertyValues.ComplianceStrings.Compliant;
                        break;
                    case ComplianceEnum.Pending:
                        tooltip = PropertyValues.ComplianceStrings.CompliancePending;
                        break;
                    case ComplianceEnum.ComplianceError:
                        tooltip = PropertyValues.ComplianceStrings.ComplianceError;
                        break;
                    case ComplianceEnum.NonCompliant:
                        tooltip = PropertyValues.ComplianceStrings.NonCompliantFormat;
                        break;
                    case ComplianceEnum.NonCompliantWriteBack:
                        tooltip = PropertyValues.ComplianceStrings.NonCompliantWriteBack;
                        break;
                    case ComplianceEnum.NonCompliantWriteBackAndFormat:
                        tooltip = PropertyValues.ComplianceStrings.NonCompliantWriteBackAndFormat;
                        break;
                    default:
                        break;
                }
            }
            return tooltip;
        }

        #endregion

        #region private method

        /// <summary>
        /// A tree data structure is contructed by Dictionary, the value of which is a generic
        /// property item list.
        /// </summary>
        private Dictionary<long, List<WebPropertyItem>> GetDataStructure(
            bool showRoot,
            BOMLinkAndRevisions bomLinks,
            TreeType treeType
            )
        {
            // Get item Id collection
            List<long> itemIterationIds = new List<long>();
            // Every revision in the BOM is collected so its item properties can be fetched in one
            // provider call.
            List<ItemRevision> itemRevisions = bomLinks.GetItemRevisions();


            foreach (ItemRevision revision in itemRevisions)
            {
                itemIterationIds.Add(revision.IterationID);
            }

            // Construct bom dictionary
            List<ItemIterationDependency> itemIterationDependencies = bomLinks.GetItemIterationDependencies();
            Dictionary<long, ItemIterationDependency> depenIdDict = new Dictionary<long, ItemIterationDependency>();
            Dictionary<long, List<WebPropertyItem>> dataStructure = new Dictionary<long, List<WebPropertyItem>>();

            // A fresh row-to-iteration map is created for each build, before AddRows fills it.
            m_rowIdIterationDict = new Dictionary<long, long>();

            if (TreeType.BOM == treeType)
            {
                // A BOM tree walks downward, so dependencies are grouped by parent iteration.
                Dictionary<long, List<ItemIterationDependency>> dependencyDict = GetDependencyDictionary(itemIterationDependencies, true);

                if (showRoot == false) // when the root item is on the middle level 
                {
                    // Parent id -1 makes AddRows skip the root's own row, and the root's iteration
                    // is dropped from the property fetch since no row shows it.
                    AddRows(dependencyDict, m_iterationId, -1, null, ref dataStructure, ref depenIdDict, true);
                    itemIterationIds.Remove(m_iterationId);
                }
                else
                {
                    AddRows(dependencyDict, m_iterationId, 0, null, ref dataStructure, ref depenIdDict, true);
                }
            }
            else
            {
                // Where-used trees walk upward: dependencies are grouped by child iteration and
                // AddRows follows parent ids instead.
                Dictionary<long, List<ItemIterationDependency>> dependencyDict = GetDependencyDictionary(itemIterationDependencies, false);

                AddRows(dependencyDict, m_iterationId, 0, null, ref dataStructure, ref depenIdDict, false);
            }

            // For the WebItemObjectType:
            // Separate all the property ids into the associated or the usage property id list.
            // properties based on the item-revision and properties based on the BOM.
            //
            List<long> nonRefDesPdList = new List<long>();
            List<long> refDesPdList = new List<long>();
            // Splits the requested columns into those read from the item revision and those built
            // from BOM dependencies and occurrences.
            PropertiesFilter(ref nonRefDesPdList, ref refDesPdList);

            // Add "Category Name" port, if  Category Glyph column added.
            if (nonRefDesPdList.Contains(ItemGateway.CategoryGlyph) && (!nonRefDesPdList.Contains(ItemGateway.CategoryName)))
                nonRefDesPdList.Add(ItemGateway.CategoryName);
            // The glyph tooltip in GenerateBindData needs the category name, so it is fetched
            // whenever a glyph column is requested, even if the name column itself is not.
            if (nonRefDesPdList.Contains(ItemGateway.CategoryGlyphVer) && (!nonRefDesPdList.Contains(ItemGateway.CategoryNameVer)))
                nonRefDesPdList.Add(ItemGateway.CategoryNameVer);

            // Returns property lists keyed by iteration id. GetPropertyItemMap is passed the
            // row-to-iteration map so each row can receive its item's properties.
            Dictionary<long, List<WebPropertyItem>> itemProDict = ((WebItemObjectType)m_provider).GetPropertyItemsDictionary(itemIterationIds, nonRefDesPdList);

            // Get Non Ref Des map
            GetPropertyItemMap(m_rowIdIterationDict, itemProDict, ref dataStructure);


            // Get ACE property items: 
            if (refDesPdList != null && refDesPdList.Count != 0)
            {

                List<BOMOccurrence> bomOccurrences = bomLinks.GetOccurrences();
                // Row id to the detail id of the matching BOM occurrence. It may be null when
                // there are no occurrences.
                Dictionary<long, string> rowIdDetailIdDict = GetDetailIDDictionary(itemRevisions, bomOccurrences, depenIdDict);

                if (showRoot)
                {
                    // The root row (row 0) has no dependency, so it gets the "-" detail id and a
                    // null dependency entry. That puts it in the loop below, where it gets root
                    // placeholders such as quantity "-".
                    if (rowIdDetailIdDict == null) rowIdDetailIdDict = new Dictionary<long, string>();
                    rowIdDetailIdDict.Add(0, ROOT_ITEM_DETAILID);
                    depenIdDict.Add(0, null);
                }


                // Add for the compare view: Reference Designator values are in the Ref Des bom occurrences;
                // (In other places, only have the not Ref Des bom occurrences, where you add the file names) 
                // so it is different from the non Ref-Designator bom occurrences

                List<long> refDreferenceIds = new List<long>();
                Dictionary<long, long> rowIdRefPosDict = new Dictionary<long, long>();
                // Fill in ACE data;

                foreach (KeyValuePair<long, ItemIterationDependency> item in depenIdDict)
                {
                    string detailID = string.Empty;
                    if (rowIdDetailIdDict != null)
                    {
                        rowIdDetailIdDict.TryGetValue(item.Key, out detailID);
                    }

                    long childIterationId = 0;
                    m_rowIdIterationDict.TryGetValue(item.Key, out childIterationId);
                    // Only rows whose dependency carries a reference designator iteration are
                    // collected for the later ref-des property fetch.
                    if (item.Value != null)
                    {
                        if (item.Value.RefDesIterationID != 0)
                        {
                            rowIdRefPosDict.Add(item.Key, item.Value.RefDesIterationID);
                            refDreferenceIds.Add(item.Value.RefDesIterationID);
                        }
                    }

                    List<WebPropertyItem> wpiList = null;
                    dataStructure.TryGetValue(item.Key, out wpiList);
                    // The BOM-based values are appended to the row's existing item properties, so
                    // both end up in the same grid row.
                    List<WebPropertyItem> aceWpiList = GetACEPropertyItems(item.Key, childIterationId, detailID, item.Value, refDesPdList);
                    wpiList.AddRange(aceWpiList);

                }

                if (refDreferenceIds.Count > 0)
                {
                    // Get file names, Ref Des positions
                    Dictionary<long, List<WebPropertyItem>> refDesPropertyItemMap = ((WebItemObjectType)m_provider).GetRefDesPropertyItems(refDreferenceIds, m_propertyIdList);
                    // If there are Ref Des position Items:
                    if (refDesPropertyItemMap != null && refDesPropertyItemMap.Count != 0)
                    {
                        // Ref-des results are keyed by ref-des iteration, and rowIdRefPosDict maps
                        // each row to that id so the values land on the right row.
                        GetPropertyItemMap(rowIdRefPosDict, refDesPropertyItemMap, ref dataStructure);
                    }
                }

            }

            return dataStructure;
        }

        /// <summary>
        /// Get the row and its detail id relationship
        /// </summary>
        /// <param name="dependencyDict">
        /// Key: row id (always > 0), Value: dependency. If the child item is not the parent item's child 
        /// part, the dependency is null
        /// </param>
        private Dictionary<long, string> GetDetailIDDictionary(
            List<ItemRevision> itemRevisionList,
            List<BOMOccurrence> bomOccurrenceList, Dictionary<long, ItemIterationDependency> dependencyDict
        )
        {
            // Stays null when no occurrences are supplied; callers must check for null.
            Dictionary<long, string> rowIdDetailIdDict = null;
            if (bomOccurrenceList != null && bomOccurrenceList.Count != 0)
            {
                Dictionary<long, long> revisionDict = new Dictionary<long, long>(); // key: master ID; value: iteration ID;
                Dictionary<long, long> iterationId2MasterDict = new Dictionary<long, long>();
                // find master id
                foreach (ItemRevision revision in itemRevisionList)
                {
                    // Both maps use Dictionary.Add, so a master or iteration id appearing twice in
                    // the revision list throws.
                    revisionDict.Add(revision.MasterID, revision.IterationID);
                    iterationId2MasterDict.Add(revision.IterationID, revision.MasterID);
                }

                rowIdDetailIdDict = new Dictionary<long, string>();

                // Bom occurrenct dictionary construction, key: parent occurrence id;
                Dictionary<long, BOMOccurrence> occurrenceIdDict = new Dictionary<long, BOMOccurrence>();
                Dictionary<long, List<BOMOccurrence>> bomOccurrenceDictionary = GetBomOccurenceDictionaries(bomOccurrenceList, ref occurrenceIdDict);

                foreach (KeyValuePair<long, ItemIterationDependency> item in dependencyDict)
                {
                    ItemIterationDependency itemIterationDependency = item.Value;
                    long childMasterID = 0;

                    //key: master id; value: iteration id;
                    iterationId2MasterDict.TryGetValue(itemIterationDependency.ChildItemIterationID, out childMasterID);

                    // Dictionary: key: child master id;  values: bom occurrenct list;
                    List<BOMOccurrence> occurrenceList = null;
                    bomOccurrenceDictionary.TryGetValue(childMasterID, out occurrenceList);

                    if (occurrenceList != null && occurrenceList.Count != 0)
                    {
                        // compare occurence parent master id with the dependency parent item iteration id: 
                        BOMOccurrence occurrence = null;
                        // Among the child's occurrences, the first one whose parent occurrence
                        // resolves to the dependency's parent iteration is chosen. If none
                        // matches, the loop ends holding the last occurrence in the list, and that
                        // detail id is used.
                        foreach (BOMOccurrence occurence in occurrenceList)
                        {
                            occurrence = occurence;
                            BOMOccurrence pOccurence = null;
                            occurrenceIdDict.TryGetValue(occurence.ParentOccurrenceId, out pOccurence);
                            if (pOccurence != null)
                            {
                                long parentOccurenceMasterID = 0;
                                // The parent occurrence's child master is mapped through
                                // revisionDict, so this variable ends up holding an iteration id,
                                // which is compared against the dependency's parent iteration.
                                revisionDict.TryGetValue(pOccurence.ChildMasterID, out parentOccurenceMasterID);
                                if (parentOccurenceMasterID == itemIterationDependency.ParentItemIterationID)
                                {
                                    break;
                                }
                            }
                        }
                        rowIdDetailIdDict.Add(item.Key, occurrence.DetailId);
                    }
                }

            }
            return rowIdDetailIdDict;
        }

        /// <summary>
        /// rowid--dependency
        /// If the child item is not the parent item's child 
        /// part, the dependency is null
        /// </summary>
        private Dictionary<long, List<ItemIterationDependency>> GetDependencyDictionary(
            List<ItemIterationDependency> itemIterDependenceList,
            bool keyIsParentId
            )
        {
            // Groups dependencies under one iteration id: the parent when keyIsParentId is true
            // (BOM), otherwise the child (where-used). For example, links P→A and P→B with parent
            // keys give {P: [P→A, P→B]}. Input order is kept within each list, and that order
            // becomes row order in AddRows.
            Dictionary<long, List<ItemIterationDependency>> dependencyDict
                = new Dictionary<long, List<ItemIterationDependency>>();

            foreach (ItemIterationDependency itemIterDependence in itemIterDependenceList)
            {
                List<ItemIterationDependency> itemIterDependenceValueList = null;

                if (keyIsParentId)
                {
                    dependencyDict.TryGetValue(itemIterDependence.ParentItemIterationID, out itemIterDependenceValueList);

                    if (itemIterDependenceValueList == null)
                    {
                        itemIterDependenceValueList = new List<ItemIterationDependency>();
                        dependencyDict.Add(itemIterDependence.ParentItemIterationID, itemIterDependenceValueList);
                    }
                }
                else
                {
                    dependencyDict.TryGetValue(itemIterDependence.ChildItemIterationID, out itemIterDependenceValueList);

                    if (itemIterDependenceValueList == null)
                    {
                        itemIterDependenceValueList = new List<ItemIterationDependency>();
                        dependencyDict.Add(itemIterDependence.ChildItemIterationID, itemIterDependenceValueList);
                    }
                }

                itemIterDependenceValueList.Add(itemIterDependence);
            }

            return dependencyDict;
        }


        /// <summary>
        /// Recursive method to add rows
        /// 1. Fill in the bomstructure 
        /// 2. iteration id--row id relationship table.
        /// ** accumulate the row id and update the dictionaries for bom struct and row iteration id
        /// relationship.
        /// rowIdIterationDicthe row id is not -1. the value is row id
        /// bomStructure: key is row id;
        /// </summary>
        private void AddRows(
            Dictionary<long, List<ItemIterationDependency>> dependencyDict,
            long iterationId, long parentId, ItemIterationDependency dependency,
            ref Dictionary<long, List<WebPropertyItem>> rowPropertyItemsDict,
            ref Dictionary<long, ItemIterationDependency> rowIdDepenDict,
            bool parentAsRoot)
        {
            // Row ids are the count of rows already added, so they stay dense and follow
            // depth-first preorder. With the root shown, root R with children A and B, where A has
            // child C, gives R=0 (parent 0), A=1 (parent 0), C=2 (parent 1), B=3 (parent 0).
            int curId = rowPropertyItemsDict.Count;

            // Parent -1 marks the hidden root: no row, parent link or iteration mapping is
            // recorded for it. Its children still get parent id 0, which is also the id of the
            // first child row.
            if (parentId != -1)
            {

                rowPropertyItemsDict.Add(curId, new List<WebPropertyItem>());
                m_bomStruct.Add(curId, parentId);
                m_rowIdIterationDict.Add(curId, iterationId);
                // The root call has no dependency, so only descendant rows enter the dependency
                // map used for BOM-based values.
                if (dependency != null) rowIdDepenDict.Add(curId, dependency);
            }


            List<ItemIterationDependency> itemIterationDependencyList = null;
            dependencyDict.TryGetValue(iterationId, out itemIterationDependencyList);

            if (itemIterationDependencyList != null)
            {
                foreach (ItemIterationDependency itemIterationDependency in itemIterationDependencyList)
                {
                    // In BOM mode the recursion descends to each child iteration. In where-used
                    // mode it climbs to each parent, so the same item can appear on several rows.
                    if (parentAsRoot)
                    {
                        AddRows(dependencyDict, itemIterationDependency.ChildItemIterationID, curId, itemIterationDependency,
                            ref rowPropertyItemsDict, ref rowIdDepenDict, parentAsRoot);
                    }
                    else
                    {
                        AddRows(dependencyDict, itemIterationDependency.ParentItemIterationID, curId, itemIterationDependency,
                            ref rowPropertyItemsDict, ref rowIdDepenDict, parentAsRoot);
                    }
                }
            }

        }


        /// <summary>
        /// Requested property ids keep their order. The listed ids, which include the quantity,
        /// detail, file, order, tag, location and installation ids, go to refDesPdList and are
        /// built per row; every other id goes to nonRefDesPdList and is read from the item
        /// revision.
        /// </summary>
        private void PropertiesFilter(ref List<long> nonRefDesPdList, ref List<long> refDesPdList)
        {
            for (int i = 0; i < m_propertyIdList.Count; i++)
            {
                if (m_propertyIdList[i] != NO_SYS_PROPERTY_MATCHED
                    && m_propertyIdList[i] != ITEM_BOM_QUANTITY_PROPERTY
                    && m_propertyIdList[i] != ITEM_REF_DES_FILE_NAME
                    && m_propertyIdList[i] != ITEM_REF_DES_FILE_VERSION
                    && m_propertyIdList[i] != ITEM_BOM_ORDER_PROPERTY
                    && m_propertyIdList[i] != ItemGateway.ITEM_TAG_PROPERTY
                    && m_propertyIdList[i] != ItemGateway.ITEM_LOCATION_PROPERTY
                    && m_propertyIdList[i] != ItemGateway.ITEM_INSTALLATION_PROPERTY)
                {
                    nonRefDesPdList.Add(m_propertyIdList[i]);
                }
                else
                {
                    refDesPdList.Add(m_propertyIdList[i]);
                }
            }

        }

        /// <summary>
        /// Groups occurrences by child master for matching against dependencies and fills
        /// bomOccIdDict with occurrence id to occurrence so parent occurrences can be looked up. A
        /// repeated occurrence id makes Add throw.
        /// </summary>
        private Dictionary<long, List<BOMOccurrence>> GetBomOccurenceDictionaries(List<BOMOccurrence> bomOccurrenceList, ref Dictionary<long, BOMOccurrence> bomOccIdDict)
        {
            Dictionary<long, List<BOMOccurrence>> bomOccurrenceDict = new Dictionary<long, List<BOMOccurrence>>();

            foreach (BOMOccurrence occurrence in bomOccurrenceList)
            {
                List<BOMOccurrence> occurrenceList = null;
                if (!bomOccurrenceDict.ContainsKey(occurrence.ChildMasterID))
                {
                    occurrenceList = new List<BOMOccurrence>();
                    bomOccurrenceDict.Add(occurrence.ChildMasterID, occurrenceList);
                }
                else

                {
                    bomOccurrenceDict.TryGetValue(occurrence.ChildMasterID, out occurrenceList);
                }
                occurrenceList.Add(occurrence);

                bomOccIdDict.Add(occurrence.OccurrenceId, occurrence);
            }

            return bomOccurrenceDict;

        }

        /// <summary>
        /// Builds the BOM-based property values for one row, tagging each with the row id so
        /// GenerateBindData writes them into that row. Rows without a dependency (the root) get "-"
        /// for quantity, the detail id passed in, and no BOM order.
        /// </summary>
        private List<WebPropertyItem> GetACEPropertyItems(
            long objectId,
            long itemIterationId,
            string detailID,
            ItemIterationDependency itemDependency,
            List<long> refDesPdList)
        {
            // As being ACE properties are always column properties, at least a column will be added:
            List<WebPropertyItem> webPropertyItemList = new List<WebPropertyItem>();

            WebPropertyItem item = null;
            // Usage
            if (refDesPdList.Contains(ITEM_BOM_QUANTITY_PROPERTY))
            {
                // QTY for the root item: "-"
                string value = ROOT_ITEM_QTY;
                if (itemDependency != null)
                {
                    value = itemDependency.Usage.ToString();
                }

                item = new WebPropertyItem(objectId, ITEM_BOM_QUANTITY_PROPERTY, value);
                webPropertyItemList.Add(item);
            }

            // Detail ID;
            if (refDesPdList.Contains(NO_SYS_PROPERTY_MATCHED))
            {
                // Root item: "-"
                item = new WebPropertyItem(objectId, NO_SYS_PROPERTY_MATCHED, detailID);
                webPropertyItemList.Add(item);
            }

            if (refDesPdList.Contains(ITEM_REF_DES_FILE_NAME)
                || refDesPdList.Contains(ITEM_REF_DES_FILE_VERSION)
                )
            {
                // Only the first primary file link is used; if there is none, no file name or
                // version item is added and those cells stay empty.
                List<ItemFileLink> itemFileLinks = ((WebItemObjectType)m_provider).GetItemFileLinks(itemIterationId);
                foreach (ItemFileLink itemFileLink in itemFileLinks)
                {
                    if (itemFileLink.Type == ItemFileLinkType.Primary)
                    {
                        if (refDesPdList.Contains(ITEM_REF_DES_FILE_NAME))
                        {
                            item =
                                new WebPropertyItem(objectId, ITEM_REF_DES_FILE_NAME, itemFileLink.FileName);
                            webPropertyItemList.Add(item);
                        }

                        if (refDesPdList.Contains(ITEM_REF_DES_FILE_VERSION))
                        {
                            item = new WebPropertyItem(objectId, ITEM_REF_DES_FILE_VERSION,
                                itemFileLink.FileVersion);
                            webPropertyItemList.Add(item);

                        }

                        break;
                    }
                }
            }

            if (refDesPdList.Contains(ITEM_BOM_ORDER_PROPERTY))
            {
                // The root row has no dependency, so it gets no order value at all rather than a
                // placeholder.
                if (itemDependency != null)
                {
                    item = new WebPropertyItem(objectId, ITEM_BOM_ORDER_PROPERTY,
                        itemDependency.BOMOrder);
                    webPropertyItemList.Add(item);
                }
            }
            return webPropertyItemList;
        }
        #endregion
    }
}
