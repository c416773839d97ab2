using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Drawing;

using Janus.Web.GridEX;

using Connectivity.Common;
using Connectivity.WebClient.Framework;

using Autodesk.Connectivity.WebServices;

namespace Connectivity.WebClient.Application
{
	/// <summary>
	/// Generic Utility class that provides generic methods.
	/// </summary>
	public class GenericUtil
	{
		// Methods

		// Helper function to Read values from web.config
		public static string ReadConfigString(string csKey)
		{
            // The indexer returns null for a missing key, so "null" is returned only if that read
            // throws, and then it is rethrown before the return.
            string csValue = "null";
            try
            {
                csValue = ConfigurationManager.AppSettings[csKey];
            }
            catch(Exception error)
            {
                throw error;
            }
			return csValue;
		}

        public static string HyperlinkString(string inputString, string url, bool newWindow)
        {
            // The href is not quoted or encoded, so a url with spaces or markup breaks the tag;
            // inputString goes in unencoded too.
            return string.Format("<a href={0}{1}>{2}</a>", url, (newWindow?" target=_blank": string.Empty), inputString);
        }


        /// <summary>
        /// Set the jansus grid empty text.
        /// </summary>
        public static void SetJanusGridEmptyText(object gridExObj, CultureInfo cultureInfo)
        {
            string emptyText = ResourceUtil.ResourceUtility.GetString("IDS_JANUS_GRIDEX_EMPTY_TEXT", cultureInfo);

            if (gridExObj is Janus.Web.GridEX.GridEX)
                (gridExObj as Janus.Web.GridEX.GridEX).BuiltInTexts[Janus.Web.GridEX.GridEXBuiltInText.EmptyText] = emptyText;

        }

        /// <summary>
        /// Set the jansus grid empty text to some text.
        /// </summary>
        public static void SetJanusGridEmptyText(object gridExObj, CultureInfo cultureInfo, string text)
        {
            // A null text falls back to the localized default empty-grid text, so callers can pass
            // null to mean "default".
            if (text != null)
            {
                if (gridExObj is Janus.Web.GridEX.GridEX)
                    (gridExObj as Janus.Web.GridEX.GridEX).BuiltInTexts[Janus.Web.GridEX.GridEXBuiltInText.EmptyText] = text;
            }
            else
                SetJanusGridEmptyText(gridExObj, cultureInfo);
        }


        /// <summary>
        /// Return the upload storage folder for the current server and vault.
        /// </summary>
        /// <param name="configMgr">configuration manager</param>
        /// <param name="secContext">security context</param>
        /// <returns>drectory info</returns>
        public static DirectoryInfo GetUploadStorageDirectoryInfo(ConfigMgr configMgr, PSSecurityContext secContext)
        {
            // Builds <config path>\<host name>\<vault>, creating each level if missing; creating
            // an existing folder is avoided with the Exists checks.
            string dirPath = Path.Combine(Connectivity.WebClient.Framework.GenericUtil.GetConfigPath(), configMgr.GetHostName(secContext.Server));
            DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
            if (!dirInfo.Exists)
            {
                dirInfo.Create();
            }

            dirPath = Path.Combine(dirPath, secContext.Vault);
            dirInfo = new DirectoryInfo(dirPath);
            if (!dirInfo.Exists)
            {
                dirInfo.Create();
            }

            return dirInfo;
        }

        public static string GetTemporaryDwfPath()
        {
            string tempFolderName = GenericUtil.ReadConfigString("TemporaryDwfPath");
            // Plain concatenation, so the config value must carry its own leading separator after
            // the storage root.
            string dirPath = Connectivity.WebClient.Framework.GenericUtil.GetCommonStorageRoot() + tempFolderName;
            return dirPath;
        }

        /// <summary>
        /// Gets the cell image by int val.
        /// </summary>
        /// <param name="val">The val.</param>
        /// <param name="imgName">Name of the img.</param>
        /// <returns>returns image representation URL</returns>
        public static string GetCellImageByIntVal(object val, string imgName)
        {
            string imgPath = Connectivity.WebClient.Framework.GenericUtil.GetImagePath();
            string imgUrl = Path.Combine(imgPath, "empty.gif");

            // Throws FormatException when val is not an integer string and NullReferenceException
            // when val is null; zero or negative shows empty.gif.
            int iVal = int.Parse(val.ToString());
            if (iVal > 0)
            {
                imgUrl = Path.Combine(imgPath, imgName);
            }

            return imgUrl;
        }

        public static string GetCellImageByBoolVal(object val, string imgName)
        {
            string imgPath = Connectivity.WebClient.Framework.GenericUtil.GetImagePath();
            string imgUrl = Path.Combine(imgPath, "empty.gif");

            if ((bool)val)
            {
                imgUrl = Path.Combine(imgPath, imgName);
            }
            return imgUrl;
        }


        /// <summary>
        /// Gets the cell image by bool val.
        /// </summary>
        /// <param name="val">The val.</param>
        /// <param name="trueImgName">Name of the true img.</param>
        /// <param name="falseImgName">Name of the false img.</param>
        /// <returns></returns>
        public static string GetCellImageByBoolVal(object val, string trueImgName, string falseImgName)
        {
            string imgPath = Connectivity.WebClient.Framework.GenericUtil.GetImagePath();
            string imgUrl = Path.Combine(imgPath, falseImgName);

            if ((bool)val)
            {
                imgUrl = Path.Combine(imgPath, trueImgName);
            }
            return imgUrl;
        }


        /// <summary>
        /// Checks if server exists.
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        /// <returns></returns>
        public static bool CheckIfServerExists(string serverName)
        {
            RequestRuntimeManager rtMgr = RequestRuntimeManager.Instance;

            Connectivity.Request.Vault.Request.Information.DoesHostExist request =
                new Connectivity.Request.Vault.Request.Information.DoesHostExist(serverName);

            rtMgr.RequestExecutor.Execute(request);

            bool isFound = request.Result;

            // Host lookup failure or an empty server name both throw 11007; the method never
            // returns false.
            if (!isFound || serverName == String.Empty)
            {
                throw new ExplorerException(11007);
            }

            // Check compatible version            
            try
            {
                //Check Compatible version by call Discover uri.
                InformationService infoSvc = new InformationService();

                Connectivity.Proxies.Utils.ServiceExtension.InitializeService(infoSvc, serverName);
                infoSvc.Discover();
            }
            catch
            {
                isFound = false;
                throw new ExplorerException(11012);
            }

            return isFound;
        }


        /// <summary>
        /// Sorts list alphabetically and case insensitive
        /// </summary>
        /// <param name="listBox">dropdown control to be sorted</param>
        public static void SortList(HtmlSelect listBox)
        {
            IEnumerator currencyTypeEnumerator = listBox.Items.GetEnumerator();
            ListItem[] tmpList = SortEnumerator(currencyTypeEnumerator);
            listBox.Items.Clear();
            listBox.Items.AddRange(tmpList);
        }

        /// <summary>
        /// Sorts list alphabetically and case insensitive
        /// </summary>
        /// <param name="dropDownList">dropdown control to be sorted</param>
        public static void SortList(System.Web.UI.WebControls.DropDownList dropDownList)
        {
            IEnumerator currencyTypeEnumerator = dropDownList.Items.GetEnumerator();
            ListItem[] tmpList = SortEnumerator(currencyTypeEnumerator);
            dropDownList.Items.Clear();
            dropDownList.Items.AddRange(tmpList);
        }


        /// <summary>
        /// Sorts the enumberator
        /// </summary>
        /// <param name="dataListEnumerator">The data list enumerator.</param>
        /// <returns></returns>
        private static ListItem[] SortEnumerator(IEnumerator dataListEnumerator)
        {
            ArrayList currTypes = new ArrayList();

            while (dataListEnumerator.MoveNext())
            {
                currTypes.Add(dataListEnumerator.Current);
            }
            // Uses the current culture's case-sensitive String.Compare, so the ordering is not
            // case insensitive despite the summary.
            currTypes.Sort(new ListBoxFieldsComparer());

            ListItem[] tmpList = new ListItem[currTypes.Count];
            currTypes.CopyTo(tmpList);

            return tmpList;
        }
        
        /// <summary>
        /// Convert input datetime to universal time and format it with the invariant culture.
        /// And return the generated string. 
        /// The result is language independent.
        /// </summary>
        /// <param name="date">input datetime.</param>
        /// <returns>generated string</returns>
        public static string ConvertToServerDate(DateTime date)
        {
            // Converts to UTC first so the server gets the same instant whatever the web server's
            // time zone; the invariant format keeps the text independent of language.
            return date.ToUniversalTime().ToString(DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Encodes the passed no auto wrapping text
        /// </summary>
        /// <param name="inputString">The input string.</param>
        /// <returns></returns>
        public static string EncodeNoAutoWrapString(string inputString)
        {
            inputString = HttpContext.Current.Server.HtmlEncode(inputString);
            // Replaces after HTML-encoding so the inserted entities are not encoded again;
            // non-breaking spaces and hyphen entities stop the browser from wrapping the text.
            return inputString.Replace(" ", "&nbsp;").Replace("-", "&#45;");
        }

        /// <summary>
        /// Formats the specified grid ex.
        /// </summary>
        /// <param name="gridEX">The grid ex.</param>
        /// <param name="backgroundColor">Color of the background.</param>
        /// <param name="textColor">Color of the text.</param>
        public static void FormatGrid(GridEX gridEX, string backgroundColor, string textColor)
        {
            // Flat grids get the alternating colour through AlternatingRowFormatStyle;
            // hierarchical grids colour each row separately in display order.
            if (!gridEX.Hierarchical)
            {
                // if it is for print view, set to auto height
                if (Connectivity.WebClient.Framework.GenericUtil.IsPrintView())
                {
                    gridEX.Height = Unit.Empty;
                    gridEX.ClientEvents.GridEXLoad = "OnGridExLoadForPrintView";
                    gridEX.AllowUserInteraction = true;
                }
                else
                    gridEX.ClientEvents.GridEXLoad = "OnGridExLoad";
                
                // Colour strings are hex without '#', e.g. "FFFFFF" becomes "#FFFFFF".
                gridEX.RowFormatStyle.ForeColor = System.Drawing.ColorTranslator.FromHtml("#" + textColor);              
                gridEX.RowFormatStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#" + backgroundColor);     
                gridEX.AlternatingRowFormatStyle.ForeColor = System.Drawing.ColorTranslator.FromHtml("#" + textColor);
                gridEX.AlternatingRowFormatStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#F2F2F2");
            }
            else
            {
                // Nodes are expanded before colouring, so the shading follows the rows as shown
                // with every level open.
                ExpandAllNodes(gridEX);
                AlternateRowFormatting(gridEX, backgroundColor);

                // if it is for print view, set to auto height
                if (Connectivity.WebClient.Framework.GenericUtil.IsPrintView())
                {
                    gridEX.Height = Unit.Empty;
                    gridEX.ClientEvents.GridEXLoad = "OnGridExLoadForPrintView";
                }
                else
                    gridEX.ClientEvents.GridEXLoad = "OnGridExLoad";

                gridEX.RowFormatStyle.ForeColor = System.Drawing.ColorTranslator.FromHtml("#" + textColor);
                gridEX.AlternatingRowFormatStyle.ForeColor = System.Drawing.ColorTranslator.FromHtml("#" + textColor);
            }           
        }

        /// <summary>
        /// Alternates the row formatting.
        /// </summary>
        /// <param name="gridEX">The grid ex.</param>
        /// <param name="backgroundColor">The background color.</param>
        private static void AlternateRowFormatting(GridEX gridEX, string backgroundColor)
        {
            GridEXRow[] gridExRows = gridEX.GetRows();
            ArrayList allChildRows = new ArrayList();

            // Flattens the tree depth-first (parent, then its children) so that index i is the
            // i-th displayed row for the even/odd shading.
            foreach (GridEXRow row  in gridExRows)
            {
                allChildRows.Add(row);
                RecursivelyGetAllChildRows(row, allChildRows);                
            }
            // Assumes gridEX.RowCount equals the number of flattened rows; a larger count would
            // index past the list.
            for (int i = 0; i < gridEX.RowCount; i++)
            {
                GridEXRow thisRow = allChildRows[i] as GridEXRow;
                // Even rows use the caller's colour and odd rows light grey, e.g. rows 0 and 2
                // caller colour, row 1 grey.
                if (i % 2 == 0)
                {
                    thisRow.RowStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#" + backgroundColor);
                }
                else
                {
                    thisRow.RowStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#F2F2F2");
                }
            }
        }

        /// <summary>
        /// Recursively gets all child rows.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="allChildRows">All child rows.</param>
        private static void RecursivelyGetAllChildRows(GridEXRow row, ArrayList allChildRows)
        {
            GridEXRow[] childRows = row.GetChildRows();
            if (childRows.Length > 0)
            {
                foreach (GridEXRow childRow in childRows)
                {
                    allChildRows.Add(childRow);
                    RecursivelyGetAllChildRows(childRow, allChildRows);
                }
            }
        }

        /// <summary>
        /// Expands all nodes.
        /// </summary>
        /// <param name="gridEX">The grid ex.</param>
        private static void ExpandAllNodes(GridEX gridEX)
        {
            GridEXRow[] gridExRows = gridEX.GetRows();
            if (gridExRows != null)
            {
                for (int i = 0; i < gridExRows.Length; i++)
                {
                    ExpandRow(gridExRows[i]);
                }
            }
        }

        /// <summary>
        /// Expands the row.
        /// </summary>
        /// <param name="row">The row.</param>
        private static void ExpandRow(GridEXRow row)
        {
            row.Expanded = true;
            GridEXRow[] childRows = row.GetChildRows();
            
            foreach (GridEXRow childRow in childRows)
            {
                ExpandRow(childRow);
            }
        }

        public static string GetCategoryImageByColorIndex(string colorIndex)
        {
            // Null, empty or "0" gives the static no-category image; other values must be integer
            // strings or int.Parse throws.
            if (string.IsNullOrEmpty(colorIndex) || int.Parse(colorIndex) == 0)
            {
                return Path.Combine(Connectivity.WebClient.Framework.GenericUtil.GetImagePath(), "NoneCategory_16.png");
            }
            else
            {
                // Other indexes are drawn by the GetImage handler, which is also given the
                // no-category image as its default.
                return Path.Combine(HttpContext.Current.Request.ApplicationPath,
                    "GetImage.ashx?colorindex=" + colorIndex + "&DefaultImg=NoneCategory_16.png" );
            }
        }


        /// <summary>
        /// ListBox Fields Comparer is a temporary ListBox Comparer method sorts alphabetical order.
        /// </summary>
        private class ListBoxFieldsComparer : IComparer
        {
            /// <summary>
            /// Compare two list box items.
            /// </summary>
            /// <param name="x">Lish box item x</param>
            /// <param name="y">List bix item y</param>
            /// <returns>Returns sorted comparative value</returns>
            public int Compare(object x, object y)
            {
                ListItem itemX = x as ListItem;
                ListItem itemY = y as ListItem;

                return String.Compare(itemX.Text, itemY.Text);
            }
        }
    }
}
