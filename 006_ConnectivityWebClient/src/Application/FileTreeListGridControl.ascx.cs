/*
 * Shows a tree-list grid of files linked to one file iteration, using the Janus grid. The host
 * sets IterationId, FileTreeType and PersistentObject. Page_Load does nothing until the connection
 * and the persistent object exist. It then takes a referrer code from the parent control, and
 * ShowCustomizedGrid builds a FileDataGenerator from this state and the optional FolderId query
 * value.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Connectivity.WebClient.Framework;
using Janus.Web.GridEX;
using Connectivity.Services.Document;

namespace Connectivity.WebClient.Application
{
    public partial class FileTreeListGridControl : BaseUserControl
    {
        // Prameters from url
        private long m_iterationId;
        private TreeType m_fileTreeType;
        private string m_referrerUrl = string.Empty;
        private string m_guidBreadCrumb = System.Guid.NewGuid().ToString();
        private IPersistentObject m_persistObject;
        /// <summary>
        /// Created lazily the first time a non-null PersistentObject is set, then reused; each
        /// later set only refreshes its PropertyIds.
        /// </summary>
        private FileDataGenerator fileDataGenerator;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (this.BasePage.VDFConnection == null || m_persistObject == null)
            {
                return;
            }

            IGridProviderFactory factory = null;
            if (this.Parent is IGridProviderFactory)
            {
                factory = (IGridProviderFactory)this.Parent;
            }

            if (factory != null)
            {
                // The referrer code is found only when the parent implements IGridProviderFactory;
                // otherwise it stays empty.
                m_referrerUrl = DistinguishReferrer(factory.ToString());
            }
            ShowCustomizedGrid();
        }

        #region Web Form Designer generated code
        override protected void OnInit(System.EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        ///    Required method for Designer support - do not modify
        ///    the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
        #endregion

        #region Properties
        public long IterationId
        {
            get
            {
                return m_iterationId;
            }
            set
            {
                m_iterationId = value;
            }
        }
        public TreeType FileTreeType
        {
            get
            {
                return m_fileTreeType;
            }
            set
            {
                m_fileTreeType = value;
            }
        }

        public IPersistentObject PersistentObject
        {
            get
            {
                return m_persistObject;
            }
            set
            {
                // Setting null keeps the generator's earlier PropertyIds; a non-null object
                // reloads them at once.
                m_persistObject = value;
                if (m_persistObject != null)
                {
                    if (fileDataGenerator == null)
                    {
                        fileDataGenerator = new FileDataGenerator();
                    }
                    fileDataGenerator.PropertyIds = m_persistObject.LoadProperties();
                }
            }
        }
        #endregion

        private void ShowCustomizedGrid()
        {
            GenericUtil.SetJanusGridEmptyText(m_treeGrid, this.BasePage.BaseCulture);

            IWebPropertyProvider webPropProvider = new WebFileObjectType(this.BasePage.VDFConnection);

            FileDataGenerator dataGenerator1 = new FileDataGenerator(m_referrerUrl, m_iterationId, webPropProvider, m_persistObject, m_fileTreeType);
            string fid = this.Request.QueryString["FolderId"];
            // FolderId is optional; a value that is present but not numeric makes long.Parse
            // throw.
            if (fid != null && fid != string.Empty)
            {
                dataGenerator1.FolderId = long.Parse(fid);
            }

            JanusGridDriver jGrid1 = new JanusGridDriver(m_treeGrid);
            jGrid1.SetContext(dataGenerator1);
            jGrid1.ShowTreeListGrid();

            GenericUtil.FormatGrid(m_treeGrid, this.BackgroundColor, this.TextColor);
        }

        /// <summary>
        /// Compares the ToString() text of the parent, e.g. "ASP.controls_fileusescontrol_ascx"
        /// gives "us" and the where-used control gives "wu"; any other parent gives an empty
        /// string.
        /// </summary>
        private string DistinguishReferrer(string factory)
        {
            switch (factory)
            {
                case "ASP.controls_fileusescontrol_ascx":
                    return "us";
                case "ASP.controls_filewhereusedcontrol_ascx":
                    return "wu";
            }
            return string.Empty;
        }
    }
}
