/*
 * Shows the files of one vault folder, chosen by the FolderId query-string value or defaulting to
 * the root folder, with a tree of its child folders, a breadcrumb of its ancestors and a file
 * grid. The grid's GridState is created in the PreLoad handler so it exists before Page_Load.
 * Page_Load rebuilds the navigators on every request and records the folder id in ViewState on the
 * first load. The grid calls back through GetGridProvider and GetFiles, which read that id to
 * fetch the folder's files, filtered either by cloaked status or to the latest released versions.
 * The add-file and check-in handlers swap the grid for an upload panel, save the upload on the
 * server, add it to the folder and refresh the grid.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using Connectivity.Services.Document;
using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// Summary description for FilesList.
    /// </summary>
    public class FilesList : BasePage, IFileGridProvider, IGridProviderFactory, IPrintPreviewConsumer

    {

        private const string cm_page = "page";
        /// <summary>
        /// Used both as the query-string key and as the ViewState key for the current folder's id.
        /// </summary>
        private const string cm_folderId = "FolderId";

        protected HyperLink linkTop;
        protected HyperLink linkUp;
        protected TreeView treeViewFolder;
        protected Panel BreadcrumbCell;
        protected Label labelTitle;
        protected LinkButton addFileButton;
        protected HtmlInputFile fileUpload;
        protected LinkButton checkInLinkButton;
        protected HtmlGenericControl addFileDiv;
        protected FileGridControl m_fileGridControl;
        protected HtmlGenericControl fileGridDiv;
        private GridState m_gridState;

        // *****************************************************************
        protected DefaultProfile Profile
        {
            get { return Context.Profile as DefaultProfile; }
        }
        #region Master Accessor Methods

        /// Typesafe access to Master page and controls

        protected ASP.global_asax ApplicationInstance { get { return this.Context.ApplicationInstance as ASP.global_asax; } }
        public new Master Master
        {
            get { return base.Master as Master; }
        }

        #endregion

        public FilesList()
        {
            // Hooked in the constructor so FilesList_PreLoad runs on every request, before
            // Page_Load.
            this.PreLoad += new EventHandler(FilesList_PreLoad);
        }
 
        private void FilesList_PreLoad(object sender, EventArgs e)
        {
            // A fresh GridState named "Files" is built on each request and handed to the grid
            // control before Page_Load runs.
            m_gridState = new GridState("Files");
            m_fileGridControl.GridState = m_gridState;
        }
    
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Blocks the page only when file display is off on a Productstream server. The
                // second argument is passed only for a login referral by a user with item
                // permission, and the catch below turns the exception into a message box.
                if (!IsFilesVisible && IsProductstreamServer)
                {
                    if (IsReferFromLogin && UserHasItemPermission)
                        throw new ExplorerException(Convert.ToInt32(SecurityExCode.NoWebFilesPermission),true);
                    else
                        throw new ExplorerException(Convert.ToInt32(SecurityExCode.NoWebFilesPermission));
                }

                Master.BreadCrumbProvider.Activate(BreadCrumbLabels.FileList.Level, BreadCrumbLabels.FileList.Id, GetLocalizedString("IDS_BC_FILESLIST"), Request.Url.AbsoluteUri, -1);

                // Outside print view the current URL is passed along with the button id; in print
                // view only the id is passed.
                if (!Framework.GenericUtil.IsPrintView())
                {
                    Master.NavigationBar.SetActiveButton(NavigationButtonIds.FilesButtonId, Request.Url.AbsoluteUri);
                }
                else
                {
                    Master.NavigationBar.SetActiveButton(NavigationButtonIds.FilesButtonId);
                }

                Master.QuickSearch.SetActiveSearchField(SearchField.File);

                checkInLinkButton.Text = GetLocalizedString("IDS_CHECK_IN");
                addFileButton.Text = GetLocalizedString("IDS_ADD_FILE");

                Folder folder = null;

                string strFolderId = Request.QueryString[cm_folderId];
                // long.Parse throws on a non-numeric or out-of-range id, and the catch at the end
                // of Page_Load shows that error in a message box.
                if (strFolderId != null && strFolderId != string.Empty)
                {
                    // Get folder by id
                    folder = this.FileGateway.GetFolder(long.Parse(strFolderId));
                    PopulateNavigators(folder);
                }
                else
                {
                    folder = this.FileGateway.GetRootFolder();
                    // With no root folder the page stops here, so the folder id is never stored
                    // and GetFiles returns an empty list.
                    if (folder == null) return;
                    // A cloaked root gets only its name label and title, with no tree or
                    // breadcrumb links.
                    if (folder.Cloaked)
                    {
                        InitRootFolderLabelAndTitle(folder);
                    }
                    else
                    {
                        PopulateNavigators(folder);
                    }
                }

                // The code above runs on every request because the breadcrumb controls are created
                // in code and must be added again each time; the settings below are set once and
                // carried by ViewState.
                if (!IsPostBack)
                {
                    if (this.VDFConnection.IsReadOnly)
                    {
                        addFileButton.Visible = false;
                    }

                    m_fileGridControl.FileGridType = FileGridType.FileList;
                    m_fileGridControl.GridEmptyText = GetLocalizedString("IDS_JANUS_GRIDEX_EMPTY_FILESLIST_TEXT");
                    
                    // Stored only on first load; on postback, GetFiles and checkInLinkButton_Click
                    // take the folder from here rather than from the query string.
                    ViewState[cm_folderId] = folder.Id;

                    DataBind();
                }
               
            }
            catch (Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
        }

        #region handle tree and breadcrumb controls
        private void PopulateNavigators(Folder current)
        {
            // Both containers are cleared first so repeated calls do not append duplicate nodes or
            // links.
            treeViewFolder.Nodes.Clear();
            BreadcrumbCell.Controls.Clear();

            PopulateTree(current);
            PopulateBreadcrumb(current);
        }
        private void PopulateTree(Folder current)
        {
            // The root, or a folder whose parent id is -1, gets disabled Top and Up links.
            if (current.IsVaultRoot || current.ParentId == -1)
            {
                linkTop.Enabled = false;
                linkUp.Enabled = false;
            }
            else
            {
                // The folder is fetched again by the FolderId query-string value, so this branch
                // needs that value present; long.Parse throws if it is missing.
                current = this.FileGateway.GetFolder(long.Parse(Request.QueryString[cm_folderId]));

                linkTop.NavigateUrl = "javascript:location.replace('FilesList.aspx')";
                linkTop.CssClass = "leftnav_hyperlink";
                
                if (!current.Cloaked)
                {
                    linkUp.NavigateUrl = string.Format("javascript:location.replace('FilesList.aspx?FolderId={0}')", current.ParentId.ToString());
                    linkUp.CssClass = "leftnav_hyperlink";
                }
                else
                {
                    linkUp.Enabled = false;
                }
            }

            // Only the direct children returned by the gateway become nodes, and each node's link
            // reloads this page with that child's id.
            List<Folder> children = this.FileGateway.GetFolders(current);

            string navigateUrl = string.Empty;
            foreach (Folder folder in children)
            {
                navigateUrl = "javascript:location.replace('FilesList.aspx?FolderId={0}')";
                long folderid = folder.Id;
                navigateUrl = string.Format(navigateUrl, folderid.ToString());

                TreeNode node = new TreeNode();
                // Names of 17 or more characters are cut to 15 characters plus "..." with the full
                // name as tooltip, while a 16-character name shows whole. For example,
                // "ElectricalSchematics" (20 characters) shows as "ElectricalSchem...".
                if (folder.Name.Length < 17)
                    node = new TreeNode(folder.Name, null, null, navigateUrl, null);
                else
                {
                    node = new TreeNode(folder.Name.Substring(0, 15) + "...", null, null, navigateUrl, null);
                    node.ToolTip = folder.Name;
                }

                treeViewFolder.Nodes.Add(node);

            }
        }
        private void PopulateBreadcrumb(Folder current)
        {
            // The vault root shows only its label, and its title is set by
            // InitRootFolderLabelAndTitle.
            if (current.IsVaultRoot)
            {
                InitRootFolderLabelAndTitle(current);
                return;
            }
            
            // Ancestor links are built only for a folder that is not cloaked; a cloaked folder
            // still gets its own name label and title below.
            if (!current.Cloaked)
            {
                List<Folder> parents = FindParentFolders(current);

                foreach (Folder parent in parents)
                {
                    HyperLink link = new HyperLink();
                    // Control ids derive from folder ids, so each ancestor yields a link
                    // "link<id>" followed by a separator "label<id>".
                    link.ID = "link" + parent.Id;
                    if (parent.IsVaultRoot)
                    {
                        link.Text = BasePSSecurityContext.Vault + "(" + parent.Name + ")";
                    }
                    else
                    {
                        link.Text = parent.Name;
                    }

                    link.NavigateUrl = "javascript:location.replace('FilesList.aspx?FolderId={0}')";
                    long parentid = parent.Id;
                    link.NavigateUrl = string.Format(link.NavigateUrl, parentid.ToString());

                    link.CssClass = "breadcrumb";
                    BreadcrumbCell.Controls.Add(link);

                    Label breadcrumbLabel = new Label();
                    breadcrumbLabel.ID = "label" + parent.Id;
                    breadcrumbLabel.Text = " > ";
                    breadcrumbLabel.CssClass = "breadcrumb";

                    BreadcrumbCell.Controls.Add(breadcrumbLabel);
                }
                parents.Clear();
                parents = null;
            }

            // The current folder ends the trail as a plain label, not a link.
            Label link1 = new Label();
            link1.ID = "label" + current.Id;
            link1.Text = current.Name;
            link1.CssClass = "breadcrumb";

            BreadcrumbCell.Controls.Add(link1);

            // Set page title
            labelTitle.Text = GetLocalizedString("IDS_FILESLIST_LBTITLE_TEXT") + " - " + current.Name;
            Page.Title = labelTitle.Text;
        }
        private List<Folder> FindParentFolders(Folder current)
        {
            List<Folder> parents = new List<Folder>();

            // The vault root has no ancestors, so an empty list is returned for it.
            if (!current.IsVaultRoot)
            {
                List<string> paths = new List<string>();
                string[] pieces = current.FullName.Split('/');
                // compose paths
                string path = string.Empty;
                // Builds each ancestor's cumulative path from the slash-separated full name,
                // skipping the last piece, which is the folder itself. For "A/B/C", the pieces
                // give the paths "A" and "A/B".
                for (int i = 0; i < pieces.Length - 1; i++)
                {
                    if (path.Length > 0) path += "/";
                    path += pieces[i];
                    paths.Add(path);
                }

                // The gateway resolves all paths in one call, and the breadcrumb follows the order
                // it returns.
                parents = this.FileGateway.GetFoldersByPaths(paths.ToArray());

            }

            return parents;
        }
        private void InitRootFolderLabelAndTitle(Folder rootFolder)
        {   
            Label link1 = new Label();
            link1.ID = "label" + rootFolder.Id;

            link1.Text = BasePSSecurityContext.Vault + "(" + rootFolder.Name + ")";
            link1.CssClass = "breadcrumb";

            BreadcrumbCell.Controls.Add(link1);

            // Set page title
            labelTitle.Text = GetLocalizedString("IDS_FILESLIST_LBTITLE_TEXT") + " - " + BasePSSecurityContext.Vault + "(" + rootFolder.Name + ")";
            // Unlike labelTitle, the page title uses a generic localized text without the vault or
            // folder name.
            Page.Title = GetLocalizedString("IDS_TITLE_FILESLIST");
        }
        #endregion
        public ArrayList GetFiles()
        {
            // Called by the grid through the provider interfaces; without a stored folder id it
            // returns an empty list.
            if (ViewState[cm_folderId] != null)
            {
                ArrayList fileList = new ArrayList();
                List<Connectivity.Services.Document.File> files = FileUtil.GetFilesByParentFolderId(this.FileGateway, Convert.ToInt64(ViewState[cm_folderId]));
                // Normally only uncloaked File objects are returned. In released-only mode the
                // list holds FileVersion objects instead, so the grid receives different element
                // types depending on the setting.
                if (!IsReleasedFileOnly)
                {
                    foreach (Connectivity.Services.Document.File file in files)
                    {
                        if (!file.Cloaked)
                            fileList.Add(file);
                    }

                }
                else
                {
                     FileRevisionFilter oFilter = new FileRevisionFilter(this.FileGateway);

                     // Versions are first narrowed by released lifecycle, then reduced to one per
                     // file.
                     List<FileVersion> filter = oFilter.FilterRevisionByReleasedLifeCycle(files);
                     
                     // filter to only show current files
                     List<FileVersion> filtered = FilterOnlyLatestFiles(filter);
                    

                     fileList = new ArrayList(filtered);
                }
                return fileList;
            }
            else return new ArrayList();
        }

        /// <summary>
        /// Method filters the list of files to show only the latest version
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        private List<FileVersion> FilterOnlyLatestFiles(List<FileVersion> files)
        {
            // Keyed by MasterId, keeping the version with the highest VersionId seen. For versions
            // of master 7 with VersionIds 10, 14 and 12, the entry ends as 14.
            Dictionary<long, FileVersion> filteredFiles = new Dictionary<long, FileVersion>();
            
            foreach(FileVersion file in files)
            {
                // check if this file masterID already exist in the list
                if (filteredFiles.ContainsKey(file.MasterId))
                {
                    // get the file version and check if its latest
                    FileVersion latestFile = filteredFiles[file.MasterId];
                    if (latestFile.VersionId < file.VersionId)
                    {
                        filteredFiles[file.MasterId] = file;
                    }
                }
                else
                {
                    filteredFiles.Add(file.MasterId, file);
                }
            }

            // Output follows the dictionary's value order and is not sorted by name or version.
            return new List<FileVersion>(filteredFiles.Values);
        }

        public IGridProvider GetGridProvider()
        {
            // The page itself supplies the grid's data through GetFiles.
            return this;
        }

        bool IPrintPreviewConsumer.Enabled
        {
            get
            {           
                // Print preview is offered only while the grid is showing, not while the upload
                // panel replaces it.
                return fileGridDiv.Visible;           
            }
        }

        // ************************* event implementations *************************
        protected void addFileButton_Click(object sender, EventArgs e)
        {
            // Swaps the grid for the upload panel; checkInLinkButton_Click swaps them back after a
            // successful check-in.
            addFileDiv.Visible = true;
            fileGridDiv.Visible = false;
        }

        protected void checkInLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                string strFileName = fileUpload.PostedFile.FileName;
                // With no file chosen, a dialog asks the user to browse first and nothing is
                // uploaded.
                if (string.IsNullOrEmpty(strFileName))
                {
                    string dlgMsg;
                    dlgMsg = GetLocalizedString("IDS_BROWSE_FOR_FILE_FIRST");
                    ExplorerMessageBox.ShowDialog(dlgMsg, true);
                    return;
                }

                // Path.GetFileName keeps only the file name, dropping any client-side directory
                // the browser sent, before it is combined with the server upload directory.
                string strShortFile = Path.GetFileName(strFileName);

                DirectoryInfo directory = GenericUtil.GetUploadStorageDirectoryInfo(this.ConfigMgrCommon, BasePSSecurityContext);
                string strDestinationFile = Path.Combine(directory.FullName, strShortFile);
                fileUpload.PostedFile.SaveAs(strDestinationFile);

                // The saved copy is added to the stored folder with a localized check-in comment,
                // and then the server copy is deleted.
                this.FileGateway.AddFile(Convert.ToInt64(ViewState[cm_folderId]), strDestinationFile, GetLocalizedString("IDS_CHECK_IN_COMMENT"));
                Common.FileSystemRequest.DeleteLocalFile(strDestinationFile);

                // Reloads the grid so the new file appears; the panels swap only after every step
                // above has succeeded.
                m_fileGridControl.RefreshData();

                addFileDiv.Visible = false;
                fileGridDiv.Visible = true;
            }
            catch (Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
        }
    }
}
