/*
 * Builds the DataTable rows and grid column definitions for a file grid, on top of
 * GridDataTableGenerator. For a flat list, GenerateBindData receives each object's property items
 * keyed by row id and turns them into one row apiece, filling the cell text plus the image-link,
 * hyperlink and tooltip side fields. For a dependency tree, GenerateTreeBindData walks the
 * dependencies of one file version through AddRows, which gives every visited node a sequential
 * row id and records its parent in m_bomStruct; it then fetches properties for all distinct
 * versions in one call and hands the rows to GenerateBindData, which reads m_bomStruct to fill
 * "PID". GetGridDataColumn, GetImageLinkColumn and GetTooltipColumn decide which properties get
 * icon columns and side fields, and GetColumnImage and GetColumnTooltip pick the icon path and
 * text for each cell.
 */
using System;
using System.Data;
using System.Web;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Web.UI;
using System.Collections.Generic;
using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// Several paths cast m_provider to WebFileObjectType, so a provider of another type makes
    /// those casts throw InvalidCastException.
    /// </summary>
    public class FileDataGenerator : GridDataTableGenerator
    {
        /// <summary>
        /// Category glyph cell value that GenerateBindData treats as "no category": a glyph cell
        /// holding it gets the localized none-category tooltip instead of the category name.
        /// </summary>
        const string NoCategoryImageIndex = "0";
        /// <summary>
        /// Placed as is into the "referrer" query parameter of every preview link; it stays empty
        /// unless a constructor or ReferrerUrl sets it.
        /// </summary>
        string m_referrerUrl = string.Empty;

		/// <summary>
		/// Gets the new ID column created by this generator.
		/// </summary>
		/// <value>The ID column</value>
		public override DataColumn IdColumn
		{
			get
			{
                // Each read builds a new column instance, so two reads give distinct objects with
                // the same name "ID" and Int64 type.
                return new DataColumn("ID", Type.GetType("System.Int64"));
			}
		}

        /// <summary>
        /// When false, or when GenericUtil.IsPrintView() is true, ClientFileName falls through to
        /// the base column and gets no image-link field, so no preview link can be written for it.
        /// </summary>
        bool m_showFileNameAsLink = true;
        public bool ShowFileNameAsLink
        {
            set { m_showFileNameAsLink = value; }
        }

        /// <summary>
        /// One GUID per generator instance, sent as "bc" in every preview link, so all links built
        /// by one grid carry the same value.
        /// </summary>
        string m_guidBreadCrumb = System.Guid.NewGuid().ToString();

        /// <summary>
        /// Read once when the instance is created; every icon path in this class is combined with
        /// it.
        /// </summary>
        string m_imagePath = WebClient.Framework.GenericUtil.GetImagePath();

        public string ReferrerUrl
        {
            set { m_referrerUrl = value; }
        }

        /// <summary>
        /// Read only as the "folderid" query value of preview links; it is 1 unless FolderId is
        /// set.
        /// </summary>
        long m_folderId = 1;
        public long FolderId
        {
            set { m_folderId = value; }
        }

        public FileDataGenerator()
        {
        }

        /// <summary>
        /// Flat-list constructor that passes an explicit property id list to the base; referrer
        /// stays empty.
        /// </summary>
        public FileDataGenerator(ArrayList objList, List<long> propertyIdList, IWebPropertyProvider provider)
            : base(objList, propertyIdList, provider)
        {
        }

        /// <summary>
        /// Flat-list constructor with a persistent object; m_referrerUrl stays empty.
        /// </summary>
        public FileDataGenerator(ArrayList objList, IWebPropertyProvider provider, IPersistentObject persistObject)
            : base(objList, provider, persistObject)
        {
        }

        public FileDataGenerator(string referrerUrl, ArrayList objList, IWebPropertyProvider provider,
            IPersistentObject persistObject)
            : base(objList, provider, persistObject)
        {
            m_referrerUrl = referrerUrl;
        }

        /// <summary>
        /// Root file version of the dependency tree; only the tree constructor sets it, the others
        /// leave it at 0.
        /// </summary>
        long m_iterationId;
        /// <summary>
        /// TreeType.WhereUsed selects the parent-keyed walk in GenerateTreeBindData; any other
        /// value selects the child-keyed walk.
        /// </summary>
        TreeType m_fileTreeType;
        /// <summary>
        /// Tree constructor: passes a null object list to the base and stores the root version, the
        /// walk direction and the referrer that GenerateTreeBindData and its links use.
        /// </summary>
        public FileDataGenerator(string referrerUrl, long iterationId, IWebPropertyProvider provider,
            IPersistentObject persistObject, TreeType fileTreeType)
            : base(null, provider, persistObject)
        {
            m_iterationId = iterationId;
            m_fileTreeType = fileTreeType;
            m_referrerUrl = referrerUrl;
        }

        /// <summary>
        /// Turns each entry of objectRowTable into one new row of bindTable, in dictionary
        /// enumeration order, and sets bindData.BindDataTable to the filled table. Which side
        /// fields get written depends on the columns present in bindData. The method clears
        /// objectRowTable before returning, so the caller's dictionary is empty afterwards.
        /// </summary>
        protected override GridBindData GenerateBindData(Dictionary<long, List<WebPropertyItem>> objectRowTable, DataTable bindTable, GridBindData bindData)
        {
            // Column field names are property ids as text, so this list lets the loop test whether
            // a property is shown by comparing the id's ToString() form.
            List<string> propertyIdStringList = new List<string>();
            for (int i = 0; i < bindData.Columns.Count; i++)
            {
                propertyIdStringList.Add(bindData.Columns[i].FieldName);
            }

            // Localized yes/no text is loaded once for all rows and used for the four boolean
            // properties handled below.
            string strYes = ResourceUtil.ResourceUtility.GetString("IDS_GENERAL_YES");
            string strNo = ResourceUtil.ResourceUtility.GetString("IDS_GENERAL_NO");
            foreach (KeyValuePair<long, List<WebPropertyItem>> objectRow in objectRowTable)
            {
                List<WebPropertyItem> row = objectRow.Value;
                DataRow dataRow = bindTable.NewRow();

                // Each shown icon column gets empty.gif as its link first, so a row with no item
                // for that property, or with a null value, still shows a blank image instead of an
                // empty cell; items read later overwrite it.
                if (propertyIdStringList.Contains(FileGateway.FileStatus.ToString())) dataRow[bindData.Columns[FileGateway.FileStatus.ToString()].ImageLinkFieldName] = System.IO.Path.Combine(m_imagePath, "empty.gif");
                if (propertyIdStringList.Contains(FileGateway.ItemLinked.ToString())) dataRow[bindData.Columns[FileGateway.ItemLinked.ToString()].ImageLinkFieldName] = System.IO.Path.Combine(m_imagePath, "empty.gif");
                if (propertyIdStringList.Contains(FileGateway.CategoryGlyph.ToString())) dataRow[bindData.Columns[FileGateway.CategoryGlyph.ToString()].ImageLinkFieldName] = System.IO.Path.Combine(m_imagePath, "empty.gif");
                if (propertyIdStringList.Contains(FileGateway.CategoryGlyphVer.ToString())) dataRow[bindData.Columns[FileGateway.CategoryGlyphVer.ToString()].ImageLinkFieldName] = System.IO.Path.Combine(m_imagePath, "empty.gif");
                if (propertyIdStringList.Contains(FileGateway.PropertyComplianceId.ToString())) dataRow[bindData.Columns[FileGateway.PropertyComplianceId.ToString()].ImageLinkFieldName] = System.IO.Path.Combine(m_imagePath, "empty.gif");
                if (propertyIdStringList.Contains(FileGateway.PropertyComplianceVerId.ToString())) dataRow[bindData.Columns[FileGateway.PropertyComplianceVerId.ToString()].ImageLinkFieldName] = System.IO.Path.Combine(m_imagePath, "empty.gif");
                if (propertyIdStringList.Contains(FileGateway.ControlledByChangeOrder.ToString())) dataRow[bindData.Columns[FileGateway.ControlledByChangeOrder.ToString()].ImageLinkFieldName] = System.IO.Path.Combine(m_imagePath, "empty.gif");
                
                // The key goes into the id column only when the grid names one; in tree style this
                // key is the sequential row id assigned by AddRows.
                if (bindData.IdColumnMember != string.Empty)
                {
                    dataRow[bindData.IdColumnMember] = objectRow.Key;
					//**Add parent row id if is TreeStyle
					if (bindData.GridDataStyle == GridDataStyle.TreeStyle)
					{
						// m_bomStruct maps row id to parent row id; the root was stored with
						// parent 0, and a key missing from the map also yields 0 because
						// TryGetValue leaves the out value at its default.
						long parentRowId = 0;
						m_bomStruct.TryGetValue(objectRow.Key, out parentRowId);
						dataRow["PID"] = parentRowId;
					}
                }

                // Holds the current item's property id as text; after the loop it still holds the
                // last item's id, which the thumbnail check below reads.
                string value = string.Empty;
                // Text of unavailable entries; AddUnavailableProperty writes it as the file name
                // of cloaked rows, and here it blocks the preview link and the thumbnail.
                string strUnavailable = ResourceUtil.ResourceUtility.GetString("UNAVAILABLE_ENTITY_TEXT");
                // Collected during the loop so the category glyph tooltips can be set after all
                // items are read, whatever order the items come in.
                string categoryName = string.Empty, categoryVerName = string.Empty;
                // Each row must carry at least one item: the first item's ObjectId is taken as the
                // file id for the release check and the tree-style thumbnail.
                long fileId = objectRow.Value[0].ObjectId;
                foreach (WebPropertyItem item in row)
                {
                    value = item.PropertyDefinitionId.ToString();

                    // Items with a null value are skipped entirely, leaving the pre-filled icon
                    // link and an unset cell and tooltip.
                    if (item.Value != null)
                    {
                        if (value == FileGateway.FileHidden.ToString() ||
                            value == FileGateway.LatestReleasedRevision.ToString() ||
                            value == FileGateway.RevisionConsumable.ToString() ||
                            value == FileGateway.LatestVersion.ToString())
                        {
                            // Boolean properties are shown as localized text, for example a value
                            // of true becomes the IDS_GENERAL_YES string and false the
                            // IDS_GENERAL_NO string.
                            dataRow[bindData.Columns[value.ToString()].FieldName] = (Convert.ToBoolean(item.Value) == true) ? strYes : strNo;
                        }
                        else
                        {
                            // The category names are captured for the glyph tooltips even when
                            // their own column is not shown; in that case continue skips the cell,
                            // image, link and tooltip steps for this item.
                            if ((value == FileGateway.CategoryName.ToString()))
                            {
                                categoryName = item.Value.ToString();
                                if (!propertyIdStringList.Contains(FileGateway.CategoryName.ToString()))
                                    continue;
                            }
                            else if ((value == FileGateway.CategoryNameVer.ToString()))
                            {
                                categoryVerName = item.Value.ToString();
                                if (!propertyIdStringList.Contains(FileGateway.CategoryNameVer.ToString()))
                                    continue;
                            }

                            // The encoded text is stored first; if the column cannot accept that
                            // string, the raw value is stored instead, so typed columns still
                            // receive a value.
                            try
                            {
                                dataRow[value] = GenericUtil.EncodeNoAutoWrapString(item.Value.ToString());
                            }
                            catch
                            {
                                dataRow[value] = item.Value;
                            }
                        }

                        // Image columns take their icon path from GetColumnImage, which replaces
                        // the empty.gif pre-fill, including with an empty string when the value is
                        // not recognised.
                        if (bindData.Columns[value].ColumnType == GridDataColumnType.Image)
                        {
                            if (bindData.Columns[value].ImageLinkFieldName != string.Empty)
                                dataRow[bindData.Columns[value].ImageLinkFieldName] = GetColumnImage(item, dataRow[value]);
                        }
                        else if (bindData.Columns[value].ColumnType == GridDataColumnType.Hyperlink && bindData.Columns[value].ImageLinkFieldName != string.Empty && item.Value.ToString() != strUnavailable)
                        {
                            // Hyperlink columns get a preview link only when the value is not the
                            // unavailable text and, if the provider is limited to released files,
                            // only when fileId is a released revision; of the items here, only
                            // FileGateway.FileName gets a link.
                            if (!((WebFileObjectType)m_provider).IsReleasedFileOnly || ((WebFileObjectType)m_provider).IsReleasedRevision(fileId) == true)
                            {
                                if (item.PropertyDefinitionId == FileGateway.FileName)
                                {
                                    // item.ObjectId becomes iterationId, so the link targets the
                                    // version the item belongs to; for example folder 1 and
                                    // ObjectId 42 give
                                    // FilePreviewPage.aspx?folderid=1&iterationId=42&referrer=...&bc=<guid>.
                                    dataRow[bindData.Columns[value].ImageLinkFieldName] = String.Format("FilePreviewPage.aspx?folderid={0}&iterationId={1}&referrer={2}&bc={3}", m_folderId, item.ObjectId, m_referrerUrl, m_guidBreadCrumb);
                                }
                            }
                        }
                        // Any non-null item whose column declares a tooltip field gets one;
                        // GetColumnTooltip returns an empty string for properties it does not
                        // handle.
                        if (bindData.Columns[value].TooltipFieldName != string.Empty)
                        {
                            dataRow[bindData.Columns[value].TooltipFieldName] = GetColumnTooltip(item, dataRow[value]);
                        }
                    }
                }

                // The glyph tooltip is set after the loop from the collected categoryName; a glyph
                // cell holding "0" gets the Category_NoneCategory text, any other value gets the
                // name, which is empty if the row had no CategoryName item.
                if (propertyIdStringList.Contains(FileGateway.CategoryGlyph.ToString()) &&
                    bindData.Columns[FileGateway.CategoryGlyph.ToString()].TooltipFieldName != string.Empty)
                {
                    if (dataRow[FileGateway.CategoryGlyph.ToString()].ToString() == NoCategoryImageIndex)
                        dataRow[bindData.Columns[FileGateway.CategoryGlyph.ToString()].TooltipFieldName] = ResourceUtil.ResourceUtility.GetString("Category_NoneCategory");
                    else
                        dataRow[bindData.Columns[FileGateway.CategoryGlyph.ToString()].TooltipFieldName] = categoryName;
                }

                // Same rule for the version-level glyph, using categoryVerName.
                if (propertyIdStringList.Contains(FileGateway.CategoryGlyphVer.ToString()) &&
                    bindData.Columns[FileGateway.CategoryGlyphVer.ToString()].TooltipFieldName != string.Empty)
                {
                    if (dataRow[FileGateway.CategoryGlyphVer.ToString()].ToString() == NoCategoryImageIndex)
                        dataRow[bindData.Columns[FileGateway.CategoryGlyphVer.ToString()].TooltipFieldName] = ResourceUtil.ResourceUtility.GetString("Category_NoneCategory");
                    else
                        dataRow[bindData.Columns[FileGateway.CategoryGlyphVer.ToString()].TooltipFieldName] = categoryVerName;
                }

                // The thumbnail link is written when that property was requested and has a column,
                // unless the last item's column exists and holds the unavailable text, as in
                // cloaked rows whose only item is the file name with that text.
                if (m_propertyIdList.Contains(FileGateway.DocThumbnailPropId) &&
                    bindData.Columns[FileGateway.DocThumbnailPropId.ToString()] != null &&
                    (!bindTable.Columns.Contains(value) || dataRow[value].ToString() != strUnavailable))
                {
                    // Tree rows are keyed by sequential row ids rather than object ids, so tree
                    // style builds the thumbnail from fileId and prefixes "../", while flat style
                    // uses the row key.
                    if (bindData.GridDataStyle == GridDataStyle.TreeStyle)
                    {
                        dataRow[bindData.Columns[FileGateway.DocThumbnailPropId.ToString()].ImageLinkFieldName] = "../" + FileUtil.GetThumbnailImage(fileId, "Blank.gif");
                    }
                    else
                    {
                        dataRow[bindData.Columns[FileGateway.DocThumbnailPropId.ToString()].ImageLinkFieldName] = FileUtil.GetThumbnailImage(objectRow.Key, "Blank.gif");
                    }
                }

                bindTable.Rows.Add(dataRow);
            }

            // Clear empties the caller's dictionary as well, since it is the same object; setting
            // the parameter to null only drops this local reference.
            objectRowTable.Clear();
            objectRowTable = null;

            bindData.BindDataTable = bindTable;
            return bindData;
        }

        /// <summary>
        /// Builds a dependency tree grid rooted at m_iterationId: it fetches the relations in the
        /// direction set by m_fileTreeType, lays out rows depth first through AddRows, fetches
        /// properties once for every distinct version, maps them onto rows, replaces cloaked rows
        /// with a placeholder, and fills treeTable through GenerateBindData with the file name as
        /// the expand column.
        /// </summary>
        protected override GridBindData GenerateTreeBindData(DataTable treeTable, GridBindData gridBindData)
        {
            // Row id to File; read only by AddUnavailableProperty to test whether a row is
            // cloaked.
            Dictionary<long, Connectivity.Services.Document.File> rowIdFileDict = new Dictionary<long, Connectivity.Services.Document.File>();
            // Row id to property items; its Count also supplies the next row id in AddRows.
            Dictionary<long, List<WebPropertyItem>> rowPropertyItemsDict = new Dictionary<long, List<WebPropertyItem>>();
            // The root File looked up from the version id; it becomes row 0's file.
            Connectivity.Services.Document.File file = ((WebFileObjectType)m_provider).GetFileByVersionId(m_iterationId);

            // Distinct versions in the tree, so the property fetch asks for each version once even
            // when it occurs on several rows.
            List<long> fileVersionIdList = new List<long>();

            // Row id to version id, which lets rows repeating the same version share the fetched
            // items.
            Dictionary<long, long> rowIdfileVersionIdDict = new Dictionary<long, long>();
            // WhereUsed asks for Primary relations indexed by parent version and follows each
            // dependency's Child; the other branch asks for Secondary relations indexed by child
            // version and follows each Parent. Only the first inner list is used, and a null
            // result adds no rows at all, not even the root.
            if (m_fileTreeType == TreeType.WhereUsed)
            {
                List<List<Connectivity.Services.Document.FileVersion.Dependency>> dependencyList = ((WebFileObjectType)m_provider).GetFileDependencyAssociations(m_iterationId, Connectivity.Services.Document.FileVersion.DependencyRelationEnum.Primary);
                if (dependencyList != null)
                {
                    Dictionary<long, List<Connectivity.Services.Document.FileVersion.Dependency>> dependencyDict = GetDependencyDictionary(dependencyList[0], true);
                    // The root starts with parent id 0 and an empty path.
                    AddRows(dependencyDict, m_iterationId, 0, file, new List<long>(), ref fileVersionIdList, ref rowIdfileVersionIdDict, ref rowPropertyItemsDict, ref rowIdFileDict, true);
                }
            }
            else
            {
                List<List<Connectivity.Services.Document.FileVersion.Dependency>> dependencyList = ((WebFileObjectType)m_provider).GetFileDependencyAssociations(m_iterationId, Connectivity.Services.Document.FileVersion.DependencyRelationEnum.Secondary);
                if (dependencyList != null)
                {
                    Dictionary<long, List<Connectivity.Services.Document.FileVersion.Dependency>> dependencyDict = GetDependencyDictionary(dependencyList[0], false);
                    AddRows(dependencyDict, m_iterationId, 0, file, new List<long>(), ref fileVersionIdList, ref rowIdfileVersionIdDict, ref rowPropertyItemsDict, ref rowIdFileDict, false);
                }
            }

            // Copied so the additions below do not change PropertyIds.
            List<long> propertyIdList = new List<long>();
            propertyIdList.AddRange(PropertyIds);

            // If we need the property with id FileGateway.CategoryGlyph, then we need also the CategoryName
            if (propertyIdList.Contains(FileGateway.CategoryGlyph) && !propertyIdList.Contains(FileGateway.CategoryName))
            {
                // GenerateBindData reads the name item to build the glyph tooltip, and skips
                // writing it when its own column is not shown.
                propertyIdList.Add(FileGateway.CategoryName);
            }

            // If we need the property with id FileGateway.CategoryGlyphVer, then we need also the CategoryNameVer
            if (propertyIdList.Contains(FileGateway.CategoryGlyphVer) && !propertyIdList.Contains(FileGateway.CategoryNameVer))
            {
                propertyIdList.Add(FileGateway.CategoryNameVer);
            }

            // One batched fetch for all versions in the tree, keyed by version id.
            Dictionary<long, List<WebPropertyItem>> propertyItemDict = ((WebFileObjectType)m_provider).GetPropertyItemsDictionary(fileVersionIdList, propertyIdList);
            // AddUnavailableProperty runs after this step so its clear-and-replace acts on the row
            // lists filled here.
            GetPropertyItemMap(rowIdfileVersionIdDict, propertyItemDict, ref rowPropertyItemsDict);
            AddUnavailableProperty(ref rowPropertyItemsDict, rowIdFileDict);
                

            // Fills treeTable in place and clears rowPropertyItemsDict; it also reads m_bomStruct
            // for "PID", so AddRows must run first.
            GenerateBindData(rowPropertyItemsDict, treeTable, gridBindData);

            gridBindData.ExpandMember = FileGateway.FileName.ToString();
            gridBindData.BindDataTable = treeTable;

            return gridBindData;
        }

        /// <summary>
        /// Row id to parent row id, filled by AddRows and read by GenerateBindData for the "PID"
        /// column of tree rows.
        /// </summary>
        Dictionary<long, long> m_bomStruct = new Dictionary<long, long>();
        /// <summary>
        /// Adds a row for fileVersionId under parentId, then recurses depth first into every
        /// dependency listed for that version. Row ids come from rowPropertyItemsDict.Count, so
        /// they run 0, 1, 2 in visit order and the root is row 0. A version reached along several
        /// branches gets a row on each, while fileVersionIdList keeps it once. Example: root A with
        /// B and C, and B with C, gives rows 0=A (parent 0), 1=B (0), 2=C (1), 3=C (0).
        /// </summary>
        private void AddRows(Dictionary<long, List<Connectivity.Services.Document.FileVersion.Dependency>> dependencyDict, long fileVersionId,
            long parentId, Connectivity.Services.Document.File file, List<long> treePath, ref List<long> fileVersionIdList, ref Dictionary<long, long> rowIdfileVersionIdDict,
            ref Dictionary<long, List<WebPropertyItem>> rowPropertyItemsDict, ref Dictionary<long, Connectivity.Services.Document.File> rowIdFileDict, bool parentAsRoot)
        {
            // Ids stay unique because each call adds exactly one entry to rowPropertyItemsDict
            // before recursing.
            int id = rowPropertyItemsDict.Count;

            rowPropertyItemsDict.Add(id, new List<WebPropertyItem>());
            m_bomStruct.Add(id, parentId);

            if (!fileVersionIdList.Contains(fileVersionId))
            {
                fileVersionIdList.Add(fileVersionId);
            }

            rowIdfileVersionIdDict.Add(id, fileVersionId);
            rowIdFileDict.Add(id, file);


            // Each call passes its own copy of the path down, so siblings do not see each other's
            // versions and only ancestors count as a repeat.
            List<long> treePathCopy = new List<long>(treePath);
            // A version already on the path from the root still gets its row above, but no
            // children, which stops recursion on cyclic dependencies; for example A to B to A
            // gives rows A, B, A with the second A a leaf.
            if (treePath.Contains(fileVersionId))
            {
                //There is a recursive dependency
                return;
            }

            treePathCopy.Add(fileVersionId);
            List<Connectivity.Services.Document.FileVersion.Dependency> dependencyList = null;

            // Versions with no entry in the dictionary become leaves.
            dependencyDict.TryGetValue(fileVersionId, out dependencyList);

            if (dependencyList != null)
                foreach (Connectivity.Services.Document.FileVersion.Dependency dependency in dependencyList)
                {
                    // parentAsRoot must match the keyIsParentId used in GetDependencyDictionary,
                    // so the next version followed is the key the dictionary is indexed by.
                    if (parentAsRoot)
                    {
                        AddRows(dependencyDict, dependency.Child.VersionId, id, dependency.Child.File, treePathCopy, ref fileVersionIdList,
                            ref rowIdfileVersionIdDict, ref rowPropertyItemsDict, ref rowIdFileDict, parentAsRoot);
                    }
                    else
                    {
                        AddRows(dependencyDict, dependency.Parent.VersionId, id, dependency.Parent.File, treePathCopy, ref fileVersionIdList,
                            ref rowIdfileVersionIdDict, ref rowPropertyItemsDict, ref rowIdFileDict, parentAsRoot);
                    }
                }

        }

        /// <summary>
        /// Groups the dependencies by parent version id or by child version id, as keyIsParentId
        /// says, so AddRows finds the next tree level with a single lookup.
        /// </summary>
        private Dictionary<long, List<Connectivity.Services.Document.FileVersion.Dependency>> GetDependencyDictionary(
            List<Connectivity.Services.Document.FileVersion.Dependency> dependencyList, bool keyIsParentId)
        {
            Dictionary<long, List<Connectivity.Services.Document.FileVersion.Dependency>> dependencyDict = new Dictionary<long, List<Connectivity.Services.Document.FileVersion.Dependency>>();

            foreach (Connectivity.Services.Document.FileVersion.Dependency dependency in dependencyList)
            {
                List<Connectivity.Services.Document.FileVersion.Dependency> list = null;
                if (keyIsParentId)
                {
                    dependencyDict.TryGetValue(dependency.Parent.VersionId, out list);
                    if (list == null)
                    {
                        list = new List<Connectivity.Services.Document.FileVersion.Dependency>();
                        dependencyDict.Add(dependency.Parent.VersionId, list);
                    }
                }
                else
                {
                    dependencyDict.TryGetValue(dependency.Child.VersionId, out list);
                    if (list == null)
                    {
                        list = new List<Connectivity.Services.Document.FileVersion.Dependency>();
                        dependencyDict.Add(dependency.Child.VersionId, list);
                    }
                }

                // List.Contains uses the Dependency type's equality, so an entry equal to one
                // already under the same key is added once.
                if (!list.Contains(dependency))
                    list.Add(dependency);
            }

            return dependencyDict;
        }

        /// <summary>
        /// For each cloaked row, replaces all of its items with a single FileName item holding the
        /// unavailable text, so the grid shows only that text and GenerateBindData writes no
        /// preview link or thumbnail for it. Every row id here has a file in rowIdFileDict because
        /// AddRows adds both entries together.
        /// </summary>
        private void AddUnavailableProperty(ref Dictionary<long, List<WebPropertyItem>> propertyItemDict, Dictionary<long, Connectivity.Services.Document.File> rowIdFileDict)
        {
            foreach(KeyValuePair<long, List<WebPropertyItem>> kvp in propertyItemDict)
            {
                Connectivity.Services.Document.File file = null;
                rowIdFileDict.TryGetValue(kvp.Key, out file);

                if (file.Cloaked)
                {
                    // Clearing and adding to the list in place is allowed while enumerating,
                    // because the dictionary itself is not changed.
                    kvp.Value.Clear();
                    // The placeholder's object id is the file's own version id, which
                    // GenerateBindData then reads as fileId for that row.
                    kvp.Value.Add(new WebPropertyItem(file.FileVersion.VersionId, FileGateway.FileName,
                        ResourceUtil.ResourceUtility.GetString(@"UNAVAILABLE_ENTITY_TEXT")));
                }
            }
        }

        /// <summary>
        /// Icon properties get a narrow column with a blank header text, a header image, width 25
        /// and a header tooltip, which is either the display name or a localized string; the
        /// thumbnail gets a 96 by 96 image column; ClientFileName becomes a hyperlink unless links
        /// are off or the page is a print view. Everything else, including ClientFileName when not
        /// linked, comes from the base class.
        /// </summary>
        protected override GridDataColumn GetGridDataColumn(WebPropertyDefinition pd)
        {
           

            // The culture comes from the request's Accept-Language header and is used for the two
            // localized header tooltips; reading it needs a current HTTP request.
            string lang = System.Web.HttpContext.Current.Request.ServerVariables["HTTP_ACCEPT_LANGUAGE"];
			CultureInfo local = LocaleUtil.GetCultureInfo(lang);
            GridDataColumn column = null;
            // For the thumbnail the link field is the column itself, so GenerateBindData writes
            // the thumbnail path into the thumbnail cell.
            if (pd.Id == FileGateway.DocThumbnailPropId)
            {
                column = new GridDataColumn(FileGateway.DocThumbnailPropId.ToString(), pd.DisplayName);
                column.ColumnType = GridDataColumnType.Image;
                column.CellStyle = new GridDataColumnCellStyle(96, 96);
                column.ImageLinkFieldName = column.FieldName;
                return column;
            }
            // Checks by property id run before the name switch, so these properties never reach
            // the cases below.
            if (pd.Id == FileGateway.PropertyComplianceId || pd.Id == FileGateway.PropertyComplianceVerId)
            {
                column = new GridDataColumn(pd.Id.ToString(), " ");
                column.ColumnType = GridDataColumnType.Image;
                column.HeaderImage = System.IO.Path.Combine(m_imagePath, "PropertyInUse_16.png");
                column.Width = 25;
                column.HeaderToolTip = pd.DisplayName;
                return column;
            }

            if (pd.Id == FileGateway.CategoryGlyph)
            {
                column = new GridDataColumn(pd.Id.ToString(), " ");
                column.ColumnType = GridDataColumnType.Image;
                column.HeaderImage = System.IO.Path.Combine(m_imagePath, "NoneCategory_16.png");
                column.Width = 25;
                column.HeaderToolTip = pd.DisplayName;
                return column;
            }

            if(pd.Id == FileGateway.CategoryGlyphVer)
            {
                column = new GridDataColumn(pd.Id.ToString(), " ");
                column.ColumnType = GridDataColumnType.Image;
                column.HeaderImage = System.IO.Path.Combine(m_imagePath, "NoneCategory_16.png");
                column.Width = 25;
                column.HeaderToolTip = pd.DisplayName;
                return column;
            }


			// The remaining icon columns are matched by property name rather than id.
			switch(pd.Name)
            {
                case "ClientFileName":
                    // GetImageLinkColumn applies the same two conditions, so the hyperlink column
                    // and its "_ImageLink" field are created or skipped together.
                    if (m_showFileNameAsLink)
                    {
                        if (!WebClient.Framework.GenericUtil.IsPrintView())
                        {
                            column = new GridDataColumn(pd.Id.ToString(), pd.DisplayName);
                            column.ColumnType = GridDataColumnType.Hyperlink;
                            return column;
                        }
                    }
                    break;

                case "NumManualAttachments":
                    column = new GridDataColumn(pd.Id.ToString(), " ");
                    column.ColumnType = GridDataColumnType.Image;
                    column.HeaderImage = System.IO.Path.Combine(m_imagePath, "Attachments_16.png");
                    column.Width = 25;
                    column.HeaderToolTip = pd.DisplayName;
                    return column;
                case "ItemLinked":
                    column = new GridDataColumn(pd.Id.ToString(), " ");
                    column.ColumnType = GridDataColumnType.Image;
                    column.HeaderImage = System.IO.Path.Combine(m_imagePath, "Item_16.png");
                    column.Width = 25;
					// This header tooltip uses a localized resource in the request culture rather
					// than the display name.
					column.HeaderToolTip = ResourceUtil.ResourceUtility.GetString("IDS_ITEM_ALT_TEXT", local);
                    return column;
                case "Status":
                    column = new GridDataColumn(pd.Id.ToString(), " ");
                    column.ColumnType = GridDataColumnType.Image;
                    column.HeaderImage = System.IO.Path.Combine(m_imagePath, "Prop_FileStatus_NeedsUpdating_16.png");
                    column.Width = 25;
                    column.HeaderToolTip = pd.DisplayName;
                    return column;
                case "FileReplicated" :
                    column = new GridDataColumn(pd.Id.ToString(), " ");
                    column.ColumnType = GridDataColumnType.Image;
					column.HeaderImage = System.IO.Path.Combine(m_imagePath, "Servers_16.png");
                    column.Width = 25;
                    column.HeaderToolTip = pd.DisplayName;
                    return column;
                case "File!VaultStatus":
                    column = new GridDataColumn(pd.Id.ToString(), " ");
                    column.ColumnType = GridDataColumnType.Image;
                    column.HeaderImage = System.IO.Path.Combine(m_imagePath, "VaultStatusNotCheckedOutCurrent_16.png");
                    column.Width = 25;
                    column.HeaderToolTip = pd.DisplayName;
                    return column;
                case "ControlledByChangeOrder":
                    column = new GridDataColumn(pd.Id.ToString(), " ");
                    column.ColumnType = GridDataColumnType.Image;
					column.HeaderImage = System.IO.Path.Combine( m_imagePath, "ChangeOrder_16.png" );
                    column.Width = 25;
					// This header tooltip also uses a localized resource rather than the display
					// name.
					column.HeaderToolTip = ResourceUtil.ResourceUtility.GetString( "IDS_CO_ALT_TEXT", local );
                    return column;
                case "VisualizationCompliance":
                    column = new GridDataColumn(pd.Id.ToString(), " ");
                    column.ColumnType = GridDataColumnType.Image;
					column.HeaderImage = System.IO.Path.Combine( m_imagePath, "VisualizationCompliantNone_16.png" );
                    column.Width = 25;
                    column.HeaderToolTip = pd.DisplayName;
					return column;
				default:
                    break;
            }

            return base.GetGridDataColumn(pd);
        }

        /// <summary>
        /// Returns an extra column named "&lt;id&gt;_ImageLink" for properties that render an icon
        /// or link, and null for all others; for example property id 12 gives "12_ImageLink". Its
        /// cases match the icon and link columns of GetGridDataColumn, whose ImageLinkFieldName
        /// GenerateBindData writes.
        /// </summary>
        protected override DataColumn GetImageLinkColumn(WebPropertyDefinition pd)
        {
            DataColumn imageLinkColumn = null;
            if ((pd.Id == FileGateway.DocThumbnailPropId) ||
                (pd.Id == FileGateway.PropertyComplianceId) ||
                (pd.Id == FileGateway.PropertyComplianceVerId) ||
                (pd.Id == FileGateway.CategoryGlyph) ||
                (pd.Id == FileGateway.CategoryGlyphVer))                
            {
                imageLinkColumn = new DataColumn(pd.Id.ToString() + "_ImageLink");
            }
            else
            {
                switch(pd.Name)
                {
                    case "ClientFileName":
                     if (m_showFileNameAsLink)
                     {
                         if (!WebClient.Framework.GenericUtil.IsPrintView())
                         {
                             imageLinkColumn = new DataColumn(pd.Id.ToString() + "_ImageLink");
                         }
                     }
                    break;


                    case "NumManualAttachments":
                    case "ItemLinked":
                    case "Status":
                    case "FileReplicated":
                    case "File!VaultStatus":
                    case "ControlledByChangeOrder":
                    case "VisualizationCompliance":
                     imageLinkColumn = new DataColumn(pd.Id.ToString() + "_ImageLink");
                     break;


                    default:
                     imageLinkColumn = null;
                     break;
                }   
            }   
            return imageLinkColumn;
        }

        /// <summary>
        /// Returns an extra column named "&lt;id&gt;_Tooltip" for the icon properties, leaving out
        /// the thumbnail and ClientFileName; GetColumnTooltip fills these, and the category glyph
        /// ones are set after the row loop.
        /// </summary>
        protected override DataColumn GetTooltipColumn(WebPropertyDefinition pd)
        {
            DataColumn imageLinkColumn = null;
            if ((pd.Id == FileGateway.PropertyComplianceId) ||
                (pd.Id == FileGateway.PropertyComplianceVerId) ||
                (pd.Id == FileGateway.CategoryGlyph) ||
                (pd.Id == FileGateway.CategoryGlyphVer))
            {
                imageLinkColumn = new DataColumn(pd.Id.ToString() + "_Tooltip");
            }
            else
            {
                switch (pd.Name)
                {
                    case "NumManualAttachments":
                    case "ItemLinked":
                    case "Status":
                    case "FileReplicated":
                    case "File!VaultStatus":
                    case "ControlledByChangeOrder":
                    case "VisualizationCompliance":
                     imageLinkColumn = new DataColumn(pd.Id.ToString() + "_Tooltip");
                     break;
                    default:
                     imageLinkColumn = null;
                     break;
                }
            }
            return imageLinkColumn;
        }

        /// <summary>
        /// Maps a property value to an icon path under m_imagePath; a value that matches no case
        /// returns an empty string, which replaces the empty.gif pre-fill in that cell.
        /// </summary>
        protected override string GetColumnImage(WebPropertyItem item, object imageValue)
        {
            string strImage = string.Empty;
            if ((item.PropertyDefinitionId == FileGateway.PropertyComplianceId) ||
                (item.PropertyDefinitionId == FileGateway.PropertyComplianceVerId) )
            {
                // The value goes through Convert.ToInt32 into ComplianceEnum; the three
                // non-compliant kinds share one icon, and any value outside the listed members
                // leaves the result empty.
                Connectivity.Request.Document.Currency.ComplianceEnum compliance = (Connectivity.Request.Document.Currency.ComplianceEnum)(Convert.ToInt32(item.Value));
                switch(compliance)
                {
                        case Connectivity.Request.Document.Currency.ComplianceEnum.None:
                            strImage = System.IO.Path.Combine(m_imagePath, "empty.gif");
                            break;
                        case Connectivity.Request.Document.Currency.ComplianceEnum.NonCompliantFormat:
                        case Connectivity.Request.Document.Currency.ComplianceEnum.NonCompliantWriteBack:
                        case Connectivity.Request.Document.Currency.ComplianceEnum.NonCompliantWriteBackAndFormat:
                            strImage = System.IO.Path.Combine(m_imagePath, "PropertyNonCompliantFormat_16.png");
                            break;
                        case Connectivity.Request.Document.Currency.ComplianceEnum.Pending:
                            strImage = System.IO.Path.Combine(m_imagePath, "PropertyCompliantPending_16.png");
                            break;
                        case Connectivity.Request.Document.Currency.ComplianceEnum.Error:
                            strImage = System.IO.Path.Combine(m_imagePath, "PropertyComplianceError_16.png");
                            break;
                        case Connectivity.Request.Document.Currency.ComplianceEnum.NotCalculated:
                            strImage = System.IO.Path.Combine(m_imagePath, "PropertyComplianceNotCalculated_16.png");
                            break;
                        default:
                            break;
                }
            }
            else if (item.PropertyDefinitionId == FileGateway.CategoryGlyph ||
                     item.PropertyDefinitionId == FileGateway.CategoryGlyphVer)
            {
                // The glyph value is passed to GenericUtil as a color index, which picks the
                // category image.
                strImage = GenericUtil.GetCategoryImageByColorIndex(item.Value.ToString());
            }
            else if (item.PropertyDefinitionId == FileGateway.NumAttachments)
            {
                strImage = GenericUtil.GetCellImageByIntVal(item.Value, "Attachments_16.png");
            }
            else if (item.PropertyDefinitionId == FileGateway.ItemLinked)
            {
                strImage = GenericUtil.GetCellImageByBoolVal(item.Value, "Item_16.png");
            }
            else if (item.PropertyDefinitionId == FileGateway.FileStatus)
            {
                // Starts at empty.gif and compares in lower case, so "Unknown" and "UNKNOWN" both
                // match; any other status keeps empty.gif.
                strImage = System.IO.Path.Combine(m_imagePath, "empty.gif");
                if (item.Value.ToString().ToLower() == "unknown")
                {
                    strImage = System.IO.Path.Combine(m_imagePath, "Prop_FileStatus_Unknown_16.png");
                }
                if (item.Value.ToString().ToLower() == "needsupdating")
                {
                    strImage = System.IO.Path.Combine(m_imagePath, "Prop_FileStatus_NeedsUpdating_16.png");
                }
            }
            else if (item.PropertyDefinitionId == FileGateway.FileReplicated)
            {
                strImage = GenericUtil.GetCellImageByBoolVal(item.Value, "Servers_16.png");
            }
            else if (item.PropertyDefinitionId == FileGateway.VaultStatus)
            {
                // Only the four listed codes get an icon; any other code returns an empty string.
                switch (item.Value.ToString())
                {
                    case "MX":
                        strImage = System.IO.Path.Combine(m_imagePath, "VaultStatusMyCheckOutMissing_16.png");
                        break;
                    case "OX":
                        strImage = System.IO.Path.Combine(m_imagePath, "VaultStatusCheckedOutMissing_16.png");
                        break;
                    case "NX":
                        strImage = System.IO.Path.Combine(m_imagePath, "VaultStatusNotCheckedOutMissing_16.png");
                        break;
                    case "LX":
                        strImage = System.IO.Path.Combine(m_imagePath, "VaultStatusLockedMissing_16.png");
                        break;
                }
            }
            else if (item.PropertyDefinitionId == FileGateway.ControlledByChangeOrder)
            {
                strImage = GenericUtil.GetCellImageByBoolVal(item.Value, "ChangeOrder_16.png");
            }
            else if (item.PropertyDefinitionId == FileGateway.VisualizationCompliance)
            {
                // Values "0" through "4" each select one icon; anything else returns an empty
                // string.
                switch( item.Value.ToString() )
                {
                    case "0":
					            strImage = System.IO.Path.Combine( m_imagePath, "VisualizationCompliantNone_16.png" );
					            break;
                    case "1":
					            strImage = System.IO.Path.Combine( m_imagePath, "VisualizationCompliantUpToDate_16.png" );
					            break;
                    case "2":
					            strImage = System.IO.Path.Combine( m_imagePath, "VisualizationCompliantOutOfDate_16.png" );
					            break;
                    case "3":
					            strImage = System.IO.Path.Combine( m_imagePath, "VisualizationCompliantUserVerified_16.png" );
					            break;
                    case "4":
					            strImage = System.IO.Path.Combine( m_imagePath, "VisualizationCompliantLegacy_16.png" );
					            break;
                    default:
                                break;
                }
            }
            return strImage;
        }

        /// <summary>
        /// Loads the localized strings on every call, once per tooltip cell, whether or not the
        /// property needs them, then maps the value to text; properties not handled here return an
        /// empty string.
        /// </summary>
        protected override string GetColumnTooltip(WebPropertyItem item, object imageValue)
        {
            string tooltipValue = string.Empty;
            //Localize string
            
			string lang = System.Web.HttpContext.Current.Request.ServerVariables["HTTP_ACCEPT_LANGUAGE"];
			CultureInfo local = LocaleUtil.GetCultureInfo(lang);
			
			string strAssignToItem = ResourceUtil.ResourceUtility.GetString("IDS_ITEM_ALT_TEXT", local);
			string strNotAssignTOItem = ResourceUtil.ResourceUtility.GetString("IDS_NOTASSIGNTOITEM_ALT_TEXT", local);
			string strFileUnknown = ResourceUtil.ResourceUtility.GetString("IDS_FILEUNKNOWN_ALT_TEXT", local);
			string strFileNeedsUpdating = ResourceUtil.ResourceUtility.GetString("IDS_FILENEEDSUPDATING_ALT_TEXT", local);
			string strFileUpToDate = ResourceUtil.ResourceUtility.GetString("IDS_FILEUPTODATE_ALT_TEXT", local);
			string strLocked = ResourceUtil.ResourceUtility.GetString("IDS_LOCKED_ALT_TEXT", local);
			string strUnlocked = ResourceUtil.ResourceUtility.GetString("IDS_UNLOCKED_ALT_TEXT", local);
			string strReplicated = ResourceUtil.ResourceUtility.GetString("IDS_PROP_FILEREPLICATED_NOTLOCAL_TEXT", local);
			string strNotReplicated = ResourceUtil.ResourceUtility.GetString("IDS_PROP_FILEREPLICATED_LOCAL_TEXT", local);
			string strVisComplianceNotApplicable = ResourceUtil.ResourceUtility.GetString("IDS_PROP_VISUALIZATIONCOMPLIANCE_NONE_ALT_TEXT", local);
			string strVisComplianceSynced = ResourceUtil.ResourceUtility.GetString("IDS_PROP_VISUALIZATIONCOMPLIANCE_SYNC_ALT_TEXT", local);
			string strVisComplianceOutOfSync = ResourceUtil.ResourceUtility.GetString("IDS_PROP_VISUALIZATIONCOMPLIANCE_NOTSYNC_ALT_TEXT", local);
			string strVisComplianceVerified = ResourceUtil.ResourceUtility.GetString("IDS_PROP_VISUALIZATIONCOMPLIANCE_VERIFIED_ALT_TEXT", local);
			string strVisComplianceLegacy = ResourceUtil.ResourceUtility.GetString("IDS_PROP_VISUALIZATIONCOMPLIANCE_LEGACY_ALT_TEXT", local);
			string strCOAssoc = ResourceUtil.ResourceUtility.GetString("IDS_CO_ALT_TEXT", local);
            
            if ((item.PropertyDefinitionId == FileGateway.PropertyComplianceId) ||
                (item.PropertyDefinitionId == FileGateway.PropertyComplianceVerId))
            {
                // Compliance tooltips come from ComplianceStrings instead of resources; None maps
                // to the compliant text and unlisted values leave it empty.
                Connectivity.Request.Document.Currency.ComplianceEnum compliance = (Connectivity.Request.Document.Currency.ComplianceEnum)(Convert.ToInt32(item.Value));
                switch (compliance)
                {
                    case Connectivity.Request.Document.Currency.ComplianceEnum.None:
                        tooltipValue = Connectivity.Request.Document.Currency.PropertyValues.ComplianceStrings.Compliant;
                        break;
                    case Connectivity.Request.Document.Currency.ComplianceEnum.NonCompliantFormat:
                        tooltipValue = Connectivity.Request.Document.Currency.PropertyValues.ComplianceStrings.NonCompliantFormat;
                        break;
                    case Connectivity.Request.Document.Currency.ComplianceEnum.NonCompliantWriteBack:
                        tooltipValue = Connectivity.Request.Document.Currency.PropertyValues.ComplianceStrings.NonCompliantWriteBack;
                        break;
                    case Connectivity.Request.Document.Currency.ComplianceEnum.NonCompliantWriteBackAndFormat:
                        tooltipValue = Connectivity.Request.Document.Currency.PropertyValues.ComplianceStrings.NonCompliantWriteBackAndFormat;
                        break;
                    case Connectivity.Request.Document.Currency.ComplianceEnum.Pending:
                        tooltipValue = Connectivity.Request.Document.Currency.PropertyValues.ComplianceStrings.CompliancePending;
                        break;
                    case Connectivity.Request.Document.Currency.ComplianceEnum.Error:
                        tooltipValue = Connectivity.Request.Document.Currency.PropertyValues.ComplianceStrings.ComplianceError;
                        break;
                    case Connectivity.Request.Document.Currency.ComplianceEnum.NotCalculated:
                        tooltipValue = Connectivity.Request.Document.Currency.PropertyValues.ComplianceStrings.NotCalculated;
                        break;
                    default:
                        break;
                }
            }
            else if (item.PropertyDefinitionId == FileGateway.NumAttachments)
            {
                // The attachment count is shown as its plain text.
                tooltipValue = (item.Value).ToString();
            }
            else if (item.PropertyDefinitionId == FileGateway.ItemLinked)
            {
                if (Convert.ToBoolean(item.Value) == true)
                {
                    tooltipValue = strAssignToItem;
                }
                else
                {
                    tooltipValue = strNotAssignTOItem;
                }
            }
            else if (item.PropertyDefinitionId == FileGateway.FileStatus)
            {
                // Matching is by lower-case substring, unlike the exact match used for the icon;
                // for example "NeedsUpdating" gives the needs-updating text, and a value
                // containing neither substring, including "Unknown", gets the unknown text.
                if (item.Value.ToString().ToLower().IndexOf("uptodate") != -1)
                {
                    tooltipValue = strFileUpToDate;
                }
                else if ((item.Value.ToString().ToLower().IndexOf("needsupdating") != -1))
                {
                    tooltipValue = strFileNeedsUpdating;
                }
                else
                {
                    tooltipValue = strFileUnknown;
                }
            }
            else if (item.PropertyDefinitionId == FileGateway.FileReplicated)
            {
                // A true value selects strReplicated, any false value selects strNotReplicated.
                if(item != null && Convert.ToBoolean(item.Value))
                {
                    tooltipValue = strReplicated;
                }
                else
                {
                    tooltipValue = strNotReplicated;
                }
            }
            else if (item.PropertyDefinitionId == FileGateway.VaultStatus)
            {
                // Each listed code has its own resource key; any other code leaves the tooltip
                // empty.
                switch (item.Value.ToString())
                {
                    case "MX":
                        tooltipValue = ResourceUtil.ResourceUtility.GetString("VaultStatus_MX_Description");
                        break;
                    case "OX":
                        tooltipValue = ResourceUtil.ResourceUtility.GetString("VaultStatus_OX_Description");
                        break;
                    case "NX":
                        tooltipValue = ResourceUtil.ResourceUtility.GetString("VaultStatus_NX_Description");
                        break;
                    case "LX":
                        tooltipValue = ResourceUtil.ResourceUtility.GetString("VaultStatus_LX_Description");
                        break;

                }
            }
            else if (item.PropertyDefinitionId == FileGateway.ControlledByChangeOrder)
            {

                // Only a true value gets the change order text; false leaves the tooltip empty.
                if (Convert.ToBoolean(item.Value) == true)
                {
                    tooltipValue = strCOAssoc;
                }

            }
            else if (item.PropertyDefinitionId == FileGateway.VisualizationCompliance)
            {
                if (item != null)
                {
                    // Same "0" through "4" values as the icon, each with its own localized text;
                    // other values leave it empty.
                    switch (item.Value.ToString())
                    {
                        case "0":
                            tooltipValue = strVisComplianceNotApplicable;
                            break;
                        case "1":
                            tooltipValue = strVisComplianceSynced;
                            break;
                        case "2":
                            tooltipValue = strVisComplianceOutOfSync;
                            break;
                        case "3":
                            tooltipValue = strVisComplianceVerified;
                            break;
                        case "4":
                            tooltipValue = strVisComplianceLegacy;
                            break;
                        default:
                            break;
                    }
                }
            }
            return tooltipValue;
        }        
    }
}
