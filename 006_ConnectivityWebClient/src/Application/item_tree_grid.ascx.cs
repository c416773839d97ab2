/*
 * Grid control that shows an item tree in a Janus grid. The parent sets ItemIterationId,
 * ItemTreeType and PersistentObject before this control's Load event, which ASP.NET raises after
 * the parent's Load. Page_Load does nothing without a connection or a persistent object. Otherwise
 * it takes a referrer tag from the parent's type name. ShowCustomizedGrid then feeds a data
 * generator into a JanusGridDriver, sorts by the "-199991" column when it exists, and applies the
 * control's colors.
 */
using System;

using Connectivity.Services.Item;
using Connectivity.Common;
using Connectivity.WebClient.Framework;
using Janus.Web.GridEX;
using Janus.Web.Data;
using Connectivity.Services.Document;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// Summary description for ItemTreeListGridControl.
    /// </summary>
    public class ItemTreeListGridControl : BaseUserControl
    {
        private string m_referrerUrl = string.Empty;

        private long m_itemIterationId;
        private TreeType m_itemTreeType;
        private IPersistentObject m_persistObject;
        private string[] m_key;
        protected GridEX m_treeGrid;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Returns early when the parent has not supplied a persistent object, so a parent that
            // skips setup leaves the grid empty.
            if (this.BasePage.VDFConnection == null || m_persistObject == null)
            {
                return;
            }

            IGridProviderFactory factory = null;
            // Only a parent implementing IGridProviderFactory produces a referrer tag. Otherwise
            // m_referrerUrl stays empty.
            if (this.Parent is IGridProviderFactory)
            {
                factory = (IGridProviderFactory)this.Parent;
            }

            if (factory != null)
            {
                // Without an override, ToString gives the runtime type name. DistinguishReferrer
                // matches that name against the generated ASP type names.
                m_referrerUrl = DistinguishReferrer(factory.ToString());
            }

            ShowCustomizedGrid();
        }

        #region Web Form 设计器生成的代码
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        ///		设计器支持所需的方法 - 不要使用代码编辑器修改
        ///		此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
        
        }
        #endregion

        public long ItemIterationId
        {
            set
            {
                m_itemIterationId = value;
            }
            get
            {
                return m_itemIterationId;
            }
        }


        public TreeType ItemTreeType
        {
            set
            {
                m_itemTreeType = value;
            }
        }


        public IPersistentObject PersistentObject
        {
            set
            {
                m_persistObject = value;
            }
        }

        /// <summary>
        /// Customized Grid, which use datatable instead of ADO.net. [Performance Optimized]
        /// </summary>
        private void ShowCustomizedGrid()
        {			
            GenericUtil.SetJanusGridEmptyText(m_treeGrid, BasePage.BaseCulture);

            WebItemObjectType propertyProvider = new WebItemObjectType(BasePage.VDFConnection, m_itemTreeType);

            // The cast requires the persistent object to be a WebItemPersistentObject, which is
            // what ItemBOMControl passes, so that its BOM options can be read.
            ItemDataGenerator generator = new ItemDataGenerator(m_referrerUrl,m_itemIterationId, (IWebPropertyProvider)propertyProvider, m_persistObject, ((WebItemPersistentObject)m_persistObject).BOMViewEditOptions);
            
            JanusGridDriver driver = new JanusGridDriver(m_treeGrid);
            driver.SetContext(generator);
            driver.ShowTreeListGrid();
            // Runs after the driver has built the columns, because it looks the sort column up by
            // key.
            SortDetailId();
			GenericUtil.FormatGrid(m_treeGrid, this.BackgroundColor, this.TextColor);
        }
        
        ///// <summary>
        ///// If the ItemTreeGrid is third table, the deaulte sorted column should be the detailId column
        ///// </summary>
        private void SortDetailId()
        {
            // Checks for a column keyed by the string "-199991". If it exists, its descending sort
            // replaces every existing sort key.
            if (m_treeGrid.RootTable.Columns.Contains((-199991).ToString()))
            {
                GridEXColumnCollection columns=m_treeGrid.RootTable.Columns;
                long val=-199991;
                GridEXColumn column=columns[val.ToString()];
                GridEXSortKey key=new GridEXSortKey(column,SortOrder.Descending);
                m_treeGrid.RootTable.SortKeys.Clear();
                m_treeGrid.RootTable.SortKeys.Add(key);
            }
        }

        /// <summary>
        /// Maps the BOM and item where-used control type names to "bom" and "wu". Any other name
        /// gives an empty string.
        /// </summary>
        private string DistinguishReferrer(string factory)
        {
            switch(factory)
            {
                case "ASP.controls_itembomcontrol_ascx":
                    return "bom";
                case "ASP.controls_itemwhereusedcontrol_ascx":
                return "wu";
                default:
                    return string.Empty;
            }
        }

        #region Hide ASP.NET properties
        protected System.Web.Profile.DefaultProfile Profile
        {
            get  {return (System.Web.Profile.DefaultProfile)Context.Profile; }
        }
        protected ASP.global_asax ApplicationInstance
        {
            get  {return (ASP.global_asax)Context.ApplicationInstance; }
        }
        #endregion
    }
}
