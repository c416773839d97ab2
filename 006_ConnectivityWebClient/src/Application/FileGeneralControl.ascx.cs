/*
 * Shows the general page for one file version: its title, a table of its properties, a thumbnail
 * and buttons for version control and view updates. Page_Load runs on every request and parses the
 * iteration id from the query string. It loads the file into m_file, builds the property table in
 * a fixed order and gives each value to PopulateCell for formatting. The file-name cell adds
 * check-out, check-in, undo and download buttons, and their handlers use m_file, m_inputFile and
 * m_strQueryString from that same load. After a successful vault change, each handler redirects to
 * the preview page for the latest version.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using Connectivity.WebClient.Framework;
using Connectivity.Services.Job;
using Connectivity.Request.Document.Currency;
using System.Drawing;
using Connectivity.Common;

namespace Connectivity.WebClient.Application
{
    public partial class FileGeneralControl : BaseUserControl
    {
        // Parameter for url
        private string m_strQueryString = string.Empty;
        /// <summary>
        /// Version id taken from the required iterationId query value; long.Parse throws on a
        /// missing or non-numeric value, and the outer catch then shows the error.
        /// </summary>
        private long m_fileIterationId;
        /// <summary>
        /// Set only when an itemid query value is present; otherwise it stays 0 and is left out of
        /// m_strQueryString.
        /// </summary>
        private long m_itemIterationId;        
        /// <summary>
        /// One instance per request, added to the file-name cell only when the current user holds
        /// the check-out; checkInBtn_Click reads the posted file from it.
        /// </summary>
        private HtmlInputFile m_inputFile = new HtmlInputFile();        
        /// <summary>
        /// Loaded in Page_Load, then read by the cell builders and every click handler; the
        /// handlers rely on Page_Load having run first in the same request.
        /// </summary>
        private Connectivity.Services.Document.File m_file;

        // Controls
        protected System.Web.UI.WebControls.Label titleLabel;
        protected System.Web.UI.WebControls.LinkButton updateViewBtn;
        protected System.Web.UI.WebControls.Image idThumbnail;		
		protected System.Web.UI.WebControls.Table idProps;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                // m_strQueryString builds up here, e.g. iterationId=42 and itemid=7 give
                // "fileid=42&itemid=7", plus an encoded warning if there is one; the DWF view link
                // and the update-view popup both reuse it.
                m_fileIterationId = long.Parse(this.Request.QueryString["iterationId"]);
                m_strQueryString = "fileid=" + m_fileIterationId;
                if (this.Request.QueryString["itemid"] != null)
                {
                    m_itemIterationId = long.Parse(this.Request.QueryString["itemid"]);
                    m_strQueryString += "&itemid=" + m_itemIterationId;
                }
                m_file = this.BasePage.FileGateway.GetFileByVersionId(m_fileIterationId);

                // Add DWF out of date warning if applicable
                string dwfWarning = FileUtil.GetDWFWarningMessage(this.BasePage.VDFConnection, m_file);
                // The warning is added to the query only when it is non-empty; the update-view
                // check further down only needs it to be non-null.
                if (dwfWarning != null && dwfWarning.Length > 0)
                {
                    m_strQueryString += "&warning=" + Server.UrlEncode(dwfWarning);
                }

                // Set the title
                String strTitle = String.Format(this.BasePage.GetLocalizedString("IDS_FILEGENERAL_LBLTITLE_TEXT"), HttpUtility.HtmlEncode(m_file.Name));
                titleLabel.Text = strTitle;
                this.Page.Title = strTitle;


                // The column ids come from the saved "FileList" layout, so the table shows the
                // same properties, in the same order, as the file list.
                WebFilePersistentObject persist = new WebFilePersistentObject("FileList");
                List<long> colId = persist.LoadProperties();
                IWebPropertyProvider propProvider = new WebFileObjectType(this.BasePage.VDFConnection);
                Dictionary<long, WebPropertyDefinition> dicProperty = propProvider.LoadPropertyList();

                // Move category on top
                int indexGlyph = colId.IndexOf(FileGateway.CategoryGlyph);
                if (indexGlyph > -1)
                {
                    colId.RemoveAt(indexGlyph);
                    if (!colId.Contains(FileGateway.CategoryName))
                    {
                        colId.Insert(indexGlyph, FileGateway.CategoryName);
                    }
                }
                // The same swap for the version-level category glyph and name.
                int indexGlyphVer = colId.IndexOf(FileGateway.CategoryGlyphVer);
                if (indexGlyphVer > -1)
                {
                    colId.RemoveAt(indexGlyphVer);
                    if (!colId.Contains(FileGateway.CategoryNameVer))
                    {
                        colId.Insert(indexGlyphVer, FileGateway.CategoryNameVer);
                    }
                }

                // move name to top
                int indexName = colId.IndexOf(FileGateway.FileName);               
                // The name is always moved to row 0: if absent (-1) it is inserted; if at index 1
                // in [A, Name, B] it is removed and reinserted, giving [Name, A, B]; if already
                // first, nothing changes.
                if (indexName != 0)
                {
                    if (indexName > 0)
                    {
                        colId.RemoveAt(indexName);
                    }
                    colId.Insert(0, FileGateway.FileName);
                }

                Dictionary<long, WebPropertyItem> pcDic = new Dictionary<long, WebPropertyItem>();

                ArrayList arrObj = new ArrayList();
                arrObj.Add(m_file);

                // Only ids that have a known definition are requested, and they keep the layout
                // order.
                List<WebPropertyDefinition> pds = new List<WebPropertyDefinition>();
                foreach (long propId in colId)
                {
                    if (dicProperty.ContainsKey(propId))
                    {
                        pds.Add(dicProperty[propId]);
                    }
                }

                List<WebPropertyItem> pis = propProvider.GetExplorerObjectProperties(arrObj, pds);
                foreach (WebPropertyItem pi in pis)
                {
                    // If several items share a definition id, the first one is kept and later ones
                    // are ignored.
                    if (!pcDic.ContainsKey(pi.PropertyDefinitionId))
                    {
                        pcDic.Add(pi.PropertyDefinitionId, pi);
                    }
                }

                // The rows follow colId order, not the order of the returned values. Thumbnail is
                // left out here because it is shown as the image below.
                foreach (long pid in colId)
                {
                    if (dicProperty.ContainsKey(pid))
                    {
                        WebPropertyDefinition pd = dicProperty[pid];
                        if (pd != null && "Thumbnail" != pd.Key)
                        {
                            WebPropertyItem pi = null;
                            if (pcDic.ContainsKey(pid))
                            {
                                pi = pcDic[pid];
                            }

                            TableCell labelCell = new TableCell();
                            labelCell.CssClass = "label_normal_bold";
                            // The display name is encoded, then non-breaking spaces are added as
                            // raw markup to keep a gap before the value.
                            labelCell.Text = HttpUtility.HtmlEncode(pd.DisplayName) + ":&nbsp;&nbsp;&nbsp;";

                            TableCell valueCell = new TableCell();
                            // A definition with no returned value still gets a row, with an empty
                            // value cell.
                            if (pi != null)
                            {
                                PopulateCell(valueCell, pd, pi);
                            }

                            TableRow row = new TableRow();
                            row.Height = new Unit(25);
                            row.Cells.Add(labelCell);
                            row.Cells.Add(valueCell);

                            idProps.Rows.Add(row);
                        }
                    }
                }
                pcDic.Clear();
                pcDic = null;
                dicProperty.Clear();
                dicProperty = null;
                pis.Clear();
                pis = null;

                // Add thumbnail
                idThumbnail.ImageUrl = "../" + FileUtil.GetThumbnailImage(m_fileIterationId);
                idThumbnail.Visible = true;

                // Visualization service invocation
                if (!Framework.GenericUtil.IsPrintView())
                {
                    // Stays false if the job-queue query throws, so the update button stays
                    // hidden.
                    bool bUVWebService = false;
                    // If job processor is NOT enabled, then user cannot do update view even if the file is out of date
                    try
                    {
                        bUVWebService = JobQueueServices.Instance.GetJobQueueEnabled(this.BasePage.VDFConnection);
                    }
                    catch
                    {
                        // this could be due to an AJP version conflict - don't break
                        // just ignore and set the flag to false (the default)
                    }
                    // The update button appears only when the job queue is on, a warning string
                    // exists and this iteration is the latest version of the file. The click
                    // handler is attached in Page_Load so it is in place before the postback event
                    // fires.
                    if (bUVWebService && dwfWarning != null && this.BasePage.FileGateway.GetLatestFileVersionByIterationId(m_fileIterationId).Id == m_fileIterationId)
                    {
                        updateViewBtn.Visible = true;
                        updateViewBtn.Text = this.BasePage.GetLocalizedString("IDS_FILEGENERAL_UPDATEBTN_TEXT");
                        updateViewBtn.Click += new EventHandler(this.updateViewBtn_Click);
                    }
                }
            }
            catch (Exception ex)
            {
                // An ExplorerException is sent to the desktop page when the message is shown; any
                // other exception is shown as it is.
                if (ex is Connectivity.WebClient.Framework.ExplorerException)
                {
                    ExplorerException exception = ex as ExplorerException;
                    exception.RedirectToPage = ExplorerException.RedirectIndex.Desktop;
                    ExplorerMessageBox.Show(exception);
                }
                else
                {
                    ExplorerMessageBox.Show(ex);
                }
            }
        }

        /// <summary>
        /// Builds the name cell: a link to DwfFileView.aspx with m_strQueryString, then actions
        /// that depend on check-out state. These controls are created again on each load, so their
        /// click events can fire on postback.
        /// </summary>
        private void PopulateFileNameCell(TableCell cell, WebPropertyDefinition pd, WebPropertyItem pi)
        {
            string strName = HttpUtility.HtmlEncode(pi.Value.ToString());
            string href = GenericUtil.HyperlinkString(strName, "Forms/DwfFileView.aspx?" + m_strQueryString, true);         

            // Read-only users get only the link, written straight as cell text.
            if (this.BasePage.VDFConnection.IsReadOnly)
            {
                // read only user
                cell.Text = href;
                return;
            }

            Label lbFile = new Label();
            lbFile.Text = href;
            cell.Controls.Add(lbFile);

            Label lbTab = new Label();
            lbTab.Text = "&nbsp&nbsp";
            cell.Controls.Add(lbTab);

            // A file nobody holds gets only a check-out action. A file checked out by another user
            // gets the link and spacing with no actions.
            if (!m_file.CheckedOut)
            {
                LinkButton lbBtnCheckout = new LinkButton();
                lbBtnCheckout.Click += new EventHandler(this.checkOutBtn_Click);
                lbBtnCheckout.Text = this.BasePage.GetLocalizedString("IDS_CHECK_OUT");
                cell.Controls.Add(lbBtnCheckout);

            }
            else if (m_file.CheckedOutUserId == this.BasePage.VDFConnection.UserID)
            {
                // The shared m_inputFile goes into the form here, so checkInBtn_Click can read the
                // chosen file on the next postback.
                cell.Controls.Add(m_inputFile);

                lbTab = new Label();
                lbTab.Text = "&nbsp&nbsp";
                cell.Controls.Add(lbTab);

                LinkButton lbBtnCheckin = new LinkButton();
                lbBtnCheckin.Click += new EventHandler(this.checkInBtn_Click);
                lbBtnCheckin.Text = this.BasePage.GetLocalizedString("IDS_CHECK_IN");
                cell.Controls.Add(lbBtnCheckin);

                lbTab = new Label();
                lbTab.Text = "&nbsp&nbsp";
                cell.Controls.Add(lbTab);

                LinkButton lbBtnUndoCheckout = new LinkButton();
                lbBtnUndoCheckout.Click += new EventHandler(this.undoCheckOutBtn_Click);
                lbBtnUndoCheckout.Text = this.BasePage.GetLocalizedString("IDS_UNDO_CHECK_OUT");
                cell.Controls.Add(lbBtnUndoCheckout);

                lbTab = new Label();
                lbTab.Text = "&nbsp&nbsp";
                cell.Controls.Add(lbTab);

                LinkButton lbBtnDownload = new LinkButton();
                lbBtnDownload.Click += new EventHandler(this.downloadBtn_Click);
                lbBtnDownload.Text = this.BasePage.GetLocalizedString("IDS_DOWNLOAD");
                cell.Controls.Add(lbBtnDownload);
            }
        }        

        protected void PopulateCell(TableCell cell, WebPropertyDefinition pd, WebPropertyItem pi)
        {
            // Chooses a format by definition name, then id, then data type. In print view the file
            // name skips the action cell and falls through to the later branches.
            if (pd.Name == "ClientFileName" && !Framework.GenericUtil.IsPrintView())
            {
                PopulateFileNameCell(cell, pd, pi);
            }
            else if (pd.Name == "Compliance" || pd.Name == "Compliance(Ver)")
            {
                // The stored number is cast to ComplianceEnum. Skipped, warning, info and any
                // unmatched value leave the cell empty.
                ComplianceEnum lCompliance = (ComplianceEnum)Convert.ToInt32(pi.Value);
                switch (lCompliance)
                {
                    case ComplianceEnum.Compliant:
                        cell.Text = PropertyValues.ComplianceStrings.Compliant;
                        break;
                    case ComplianceEnum.NonCompliantFormat:
                        cell.Text = PropertyValues.ComplianceStrings.NonCompliantFormat;
                        break;
                    case ComplianceEnum.NonCompliantWriteBack:
                        cell.Text = PropertyValues.ComplianceStrings.NonCompliantWriteBack;
                        break;
                    case ComplianceEnum.NonCompliantWriteBackAndFormat:
                        cell.Text = PropertyValues.ComplianceStrings.NonCompliantWriteBackAndFormat;
                        break;
                    case ComplianceEnum.CompliancePending:
                        cell.Text = PropertyValues.ComplianceStrings.CompliancePending;
                        break;
                    case ComplianceEnum.ComplianceSkipped:
                    case ComplianceEnum.ComplianceWarning:
                    case ComplianceEnum.ComplianceInfo:
                        break;
                    case ComplianceEnum.ComplianceError:
                        cell.Text = PropertyValues.ComplianceStrings.ComplianceError;
                        break;
                    case ComplianceEnum.CompliancyNotCalculated:
                        cell.Text = PropertyValues.ComplianceStrings.NotCalculated;
                        break;
                }
            }
            else if (pd.Name == "File!VaultStatus")
            {
                // Vault status codes map to localized descriptions; any other code leaves the cell
                // empty.
                switch (pi.Value.ToString())
                {
                    case "MX":
                        cell.Text = this.BasePage.GetLocalizedString("VaultStatus_MX_Description");
                        break;
                    case "OX":
                        cell.Text = this.BasePage.GetLocalizedString("VaultStatus_OX_Description");
                        break;
                    case "NX":
                        cell.Text = this.BasePage.GetLocalizedString("VaultStatus_NX_Description");
                        break;
                    case "LX":
                        cell.Text = this.BasePage.GetLocalizedString("VaultStatus_LX_Description");
                        break;
                }
            }
            else if (pd.Id == FileGateway.VisualizationCompliance)
            {
                // Visualization compliance is matched by definition id, and its value text "0" to
                // "4" picks a localized string; other values leave the cell empty.
                switch (pi.Value.ToString())
                {
                    case "0":
                        cell.Text = this.BasePage.GetLocalizedString("IDS_PROP_VISUALIZATIONCOMPLIANCE_NONE_ALT_TEXT");
                        break;
                    case "1":
                        cell.Text = this.BasePage.GetLocalizedString("IDS_PROP_VISUALIZATIONCOMPLIANCE_SYNC_ALT_TEXT");
                        break;
                    case "2":
                        cell.Text = this.BasePage.GetLocalizedString("IDS_PROP_VISUALIZATIONCOMPLIANCE_NOTSYNC_ALT_TEXT");
                        break;
                    case "3":
                        cell.Text = this.BasePage.GetLocalizedString("IDS_PROP_VISUALIZATIONCOMPLIANCE_VERIFIED_ALT_TEXT");
                        break;
                    case "4":
                        cell.Text = this.BasePage.GetLocalizedString("IDS_PROP_VISUALIZATIONCOMPLIANCE_LEGACY_ALT_TEXT");
                        break;
                }
            }
            else if (pd.DataType == Connectivity.Request.Foundation.Currency.PropertyDefinition.EDataType.Boolean)
            {
                // Booleans are shown as the localized yes or no instead of True/False.
                cell.Text = Convert.ToBoolean(pi.Value) ? this.BasePage.GetLocalizedString("IDS_GENERAL_YES") : this.BasePage.GetLocalizedString("IDS_GENERAL_NO");
            }
            else
            {
                // Any other value is shown as HTML-encoded text, or empty when null.
                cell.Text = pi.Value != null ? HttpUtility.HtmlEncode(pi.Value.ToString()) : string.Empty;
            }
        }
        #region CommandEvents

        // Event handler for update view button.
        private void updateViewBtn_Click(Object sender, EventArgs e)
        {
            // The handler writes a script straight into the response. The script opens Prompt.aspx
            // with the same query, centred at 450x200 (a 1920-wide screen gives
            // left=(1920-450)/2=735), then goes back in history.
            StringBuilder sb = new StringBuilder("<script language=\"JavaScript\">");
            sb.Append("var height = 200; var width=450;");
            sb.Append("var left=(window.screen.width-width)/2; var top=(window.screen.height-height)/2;");
            sb.Append("window.open(\"").Append(Page.Request.ApplicationPath);
            sb.Append("/Forms/Prompt.aspx?").Append(m_strQueryString);
            sb.Append("\", \"\", \"height=\"+height+\",width=\"+width+\",left=\"+left+\",top=\"+top );");
            sb.Append("history.back();");
            sb.Append("</script>");
            Page.Response.Write(sb);
            // Buffering is turned off and no-store is set, so the script output is sent at once
            // and not cached.
            Page.Response.Buffer = false;
            Page.Response.Cache.SetNoStore();
        }

        private void checkOutBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // The default local path is the Personal folder of the account running the server
                // process plus the file name. A required working folder, if there is one, replaces
                // it.
                string myPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string localPath = Path.Combine(myPath, m_file.Name);
                string workingPath = Connectivity.Services.Document.KnowledgeVaultServices.Instance.GetRequiredWorkingFolderLocation(this.BasePage.VDFConnection);
                if (workingPath != null)
                {
                    localPath = Path.Combine(workingPath, m_file.Name);
                }

                // The client host name is resolved by DNS and cut to its first label, e.g.
                // "ws7.corp.lan" becomes "ws7". If the lookup fails, the raw UserHostName is kept.
                string computerName = System.Web.HttpContext.Current.Request.UserHostName;
                try
                {
                    System.Net.IPHostEntry host = System.Net.Dns.GetHostEntry(computerName);
                    if (host != null)
                        computerName = host.HostName.Split(new char[] { '.' })[0];
                }
                catch { }

                // The check-out uses the first parent folder of the file and the current version
                // id.
                this.BasePage.FileGateway.CheckOut(m_file.ParentFolders(this.BasePage.VDFConnection)[0].Id, m_file.FileVersion.VersionId, computerName, localPath, this.BasePage.GetLocalizedString("IDS_CHECK_OUT_COMMENT"));
                RefreshToDisplayLatestFileInfo();
            }
            catch (Exception eAll)
            {
                ExplorerMessageBox.Show(eAll);
            }
        }
        private void downloadBtn_Click(object sender, EventArgs e)
        {
            try
            {
                DownloadFileAsResponse(m_file.Name, m_file.FileVersion, true);
            }
            catch (Exception eAll)
            {
                ExplorerMessageBox.Show(eAll);
            }
        }
        private void checkInBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // Check-in needs a posted file whose extension matches the vault file's, compared
                // with String.Equals, which is ordinal and case-sensitive. Otherwise a dialog is
                // shown and nothing changes.
                string fileName = m_inputFile.PostedFile.FileName;
                string warningString;
                if (String.IsNullOrEmpty(fileName))
                {
                    warningString = this.BasePage.GetLocalizedString("IDS_BROWSE_FOR_FILE_FIRST");
                    ExplorerMessageBox.ShowDialog(warningString, true);
                    return;
                }
                else if (!String.Equals(FileUtil.GetFileExtension(fileName), FileUtil.GetFileExtension(m_file.Name)))
                {
                    warningString = this.BasePage.GetLocalizedString("IDS_BROWSE_FOR_SAME_EXTENSION");
                    ExplorerMessageBox.ShowDialog(warningString, true);
                    return;
                }

                // The upload is saved under a new GUID name with the vault file's extension, so
                // two uploads of the same name cannot overwrite each other.
                Guid uniqueName = Guid.NewGuid();
                string strFile = uniqueName.ToString();

                DirectoryInfo sharedFolder = GenericUtil.GetUploadStorageDirectoryInfo(this.BasePage.ConfigMgrCommon, this.BasePage.BasePSSecurityContext);
                string fileFullPath = Path.Combine(sharedFolder.FullName, strFile);
                fileFullPath = Path.ChangeExtension(fileFullPath, Path.GetExtension(m_file.Name));
                m_inputFile.PostedFile.SaveAs(fileFullPath);

                // The check-in includes the child dependencies of the current version, taken from
                // its check-in source attribute.
                this.BasePage.FileGateway.CheckinFileWithDependencies(m_file, this.BasePage.GetLocalizedString("IDS_CHECK_IN_COMMENT"), false, fileFullPath, 
                    RequestWrapper.GetChildDependenciesRequestWrapper(this.BasePage.VDFConnection, m_file.FileVersion, Connectivity.Services.Document.File.Attributes.CheckInSource).ToArray(), null, false, false, true);

                // The temporary copy is deleted after check-in, and the page then moves to the new
                // latest version.
                FileSystemRequest.DeleteLocalFile(fileFullPath);
                RefreshToDisplayLatestFileInfo();
            }
            catch (Exception eAll)
            {
                ExplorerMessageBox.Show(eAll);
            }
        }
        private void undoCheckOutBtn_Click(object sender, EventArgs e)
        {
            try
            {
                this.BasePage.FileGateway.UndoCheckOut(m_file.MasterId);
                RefreshToDisplayLatestFileInfo();
            }
            catch (Exception eAll)
            {
                ExplorerMessageBox.Show(eAll);
            }
        }

        /// <summary>
        /// Redirects to FilePreviewPage.aspx for the latest version id and carries the current "bc"
        /// query value over. ToString() throws if "bc" is missing.
        /// </summary>
        private void RefreshToDisplayLatestFileInfo()
        {
            Connectivity.Services.Document.FileVersion version = RequestWrapper.GetLatestFileVersion(this.BasePage.VDFConnection, m_file, false);
            Response.Redirect("FilePreviewPage.aspx?iterationId=" + version.Id + "&referrer=fl&bc=" + this.Request.QueryString["bc"].ToString());
        }

        #endregion
    }
}
