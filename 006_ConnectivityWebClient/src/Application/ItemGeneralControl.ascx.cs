using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using Connectivity.Request.Document.Currency;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Services.Item;
using Connectivity.Services.LifeCyclesAndRevisions;
using Connectivity.WebClient.Framework;
using ComplianceStrings = Connectivity.Request.Document.Currency.PropertyValues.ComplianceStrings;

namespace Connectivity.WebClient.Application
  {
  /// <summary>
  /// Shows the properties of one item revision, taken from the "iterationId" query string, as
  /// label/value rows.
  /// </summary>
  public class ItemGeneralControl : BaseUserControl
    {
    /// <summary>
    /// Revisions whose lifecycle id equals this value count as released when the revision list is
    /// built.
    /// </summary>
    private const long ReleasedLifecycleId = 2;

    protected Label titleLabel;
    protected Image idThumbnail;
    protected Table idProps;

    protected long m_itemIterationId = 0;
    protected ItemRevision m_itemRevision;

    #region Private Methods
    protected new System.Web.Profile.DefaultProfile Profile
      {
      get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
      }

    protected new ASP.global_asax ApplicationInstance
      {
      get { return (ASP.global_asax)this.Context.ApplicationInstance; }
      }

    protected void Page_Load(object sender, System.EventArgs e)
      {
	try
	{
      // A missing or non-numeric iterationId throws here, and the catch below reports it.
      m_itemIterationId = long.Parse(Request.QueryString["iterationId"]);
      m_itemRevision = BasePage.ItemGateway.GetItemRevisionByItemIterationId(m_itemIterationId);

      string titleStr = string.Format(BasePage.GetLocalizedString("IDS_ITEMGENERAL_LBLTITLE_TEXT"), m_itemRevision.ItemNumber);
      titleLabel.Text = titleStr;
      Page.Title = titleStr;

      IPersistentObject persistentObj = new WebItemPersistentObject("ItemList");
      List<long> propList = persistentObj.LoadProperties();

      IWebPropertyProvider propProvider = new WebItemObjectType(BasePage.VDFConnection);
      Dictionary<long, WebPropertyDefinition> definitionMap = propProvider.LoadPropertyList();

      // Replace any categories with their names rather than glyph
      // This ensures that the item hasn't been set to always display categories as a glyph
      int categoryIndex = propList.IndexOf(ItemGateway.CategoryGlyph);
      if (categoryIndex > -1)
        {
        propList.RemoveAt(categoryIndex);
        // The glyph entry is always removed. Its name takes the same position only if the name is
        // not already listed, so it never appears twice.
        if (!propList.Contains(ItemGateway.CategoryName))
          propList.Insert(categoryIndex, ItemGateway.CategoryName);
        }

      // Replace any latest version category with its name
      int latestCategoryIndex = propList.IndexOf(ItemGateway.CategoryGlyphVer);
      if (latestCategoryIndex > -1)
        {
        propList.RemoveAt(latestCategoryIndex);
        if (!propList.Contains(ItemGateway.CategoryNameVer))
          propList.Insert(latestCategoryIndex, ItemGateway.CategoryNameVer);
        }

      // Make sure item number and revision are included
      int itemNumberIndex = propList.IndexOf(ItemGateway.ItemNumber);
      // Forces the item number to index 0. It is moved if found elsewhere and inserted if absent.
      if (itemNumberIndex != 0)
        {
        if (itemNumberIndex > 0)
          {
          propList.RemoveAt(itemNumberIndex);
          }
        propList.Insert(0, ItemGateway.ItemNumber);
        }
      int revIndex = propList.IndexOf(ItemGateway.RevNumber);
      // Forces the revision to index 1, right after the item number. For example, [A, Rev,
      // ItemNumber] becomes [ItemNumber, A, Rev] and then [ItemNumber, Rev, A].
      if (revIndex < 0 || revIndex > 1)
        {
        if (revIndex > 1)
          {
          propList.RemoveAt(revIndex);
          }
        propList.Insert(1, ItemGateway.RevNumber);
        }

      Dictionary<long, WebPropertyItem> propsMap = new Dictionary<long, WebPropertyItem>();

      ArrayList items = new ArrayList();
      items.Add(m_itemRevision);

      List<WebPropertyDefinition> pdList = new List<WebPropertyDefinition>();

      // Ids without a definition are skipped here and again when rows are built.
      foreach (long id in propList)
        {
        if (definitionMap.ContainsKey(id))
          pdList.Add(definitionMap[id]);
        }

      List<WebPropertyItem> propList2 = propProvider.GetExplorerObjectProperties(items, pdList);

      foreach (WebPropertyItem pi in propList2)
        {
        // Only the first value returned for each definition is kept.
        if (!propsMap.ContainsKey(pi.PropertyDefinitionId))
          propsMap.Add(pi.PropertyDefinitionId, pi);
        }

      foreach (long id in propList)
        {
        if (!definitionMap.ContainsKey(id))
          continue;

        WebPropertyDefinition pd = definitionMap[id];
        // The thumbnail is shown through idThumbnail below rather than as a table row.
        if (pd != null && "Thumbnail" != pd.Key)
          {
          WebPropertyItem pi = null;
          if (propsMap.ContainsKey(id))
            pi = propsMap[id];

          //add the property label
          TableCell tableCell1 = new TableCell();
          tableCell1.CssClass = "label_normal_bold";
          tableCell1.Text = pd.DisplayName + ":&nbsp;&nbsp;&nbsp;";

          //add the property value
          TableCell tableCell2 = new TableCell();

          // A property with no value still gets a row, with an empty value cell.
          if (pi != null)
            PopulateCell(tableCell2, pd, pi);

          TableRow tableRow = new TableRow();
          tableRow.Height = new Unit(25);
          tableRow.Cells.Add(tableCell1);
          tableRow.Cells.Add(tableCell2);

          idProps.Rows.Add(tableRow);
          }
        }

      // Clean up the dictionaries
      propsMap.Clear();
      propsMap = null;

      definitionMap.Clear();
      definitionMap = null;

      propList2.Clear();
      propList2 = null;


      idThumbnail.ImageUrl = "../" + ItemUtil.GetThumbnailImage(m_itemIterationId);
      idThumbnail.Visible = true;
	}
		catch (Exception ex)
		{
		// Explorer exceptions are set to navigate back before the message is shown.
		if (ex is ExplorerException)
			{
			ExplorerException ee = ex as ExplorerException;
			ee.RedirectToPage = ExplorerException.RedirectIndex.Back;

			ExplorerMessageBox.Show(ee);
			}
		else
			{
			ExplorerMessageBox.Show(ex);
			}
		}
	}

    /// <summary>
    /// Fills the value cell. Compliance and boolean values become display strings, Revision may
    /// become a drop-down, and anything else is HTML-encoded text.
    /// </summary>
    protected void PopulateCell(TableCell cell, WebPropertyDefinition pd, WebPropertyItem pi)
      {
      if (pd.Name == "Compliance" || pd.Name == "Compliance(Ver)")
        {
        // A value matching no case below leaves the cell empty.
        ComplianceEnum nValue = (ComplianceEnum)Convert.ToInt32(pi.Value);

        switch (nValue)
          {
          case ComplianceEnum.Compliant: cell.Text = ComplianceStrings.Compliant; break;
          case ComplianceEnum.NonCompliantFormat: cell.Text = ComplianceStrings.NonCompliantFormat; break;
          case ComplianceEnum.NonCompliantWriteBack: cell.Text = ComplianceStrings.NonCompliantWriteBack; break;
          case ComplianceEnum.NonCompliantWriteBackAndFormat: cell.Text = ComplianceStrings.NonCompliantWriteBackAndFormat; break;
          case ComplianceEnum.CompliancePending: cell.Text = ComplianceStrings.CompliancePending; break;
          case ComplianceEnum.ComplianceError: cell.Text = ComplianceStrings.ComplianceError; break;
          case ComplianceEnum.ComplianceNotCalculated: cell.Text = ComplianceStrings.NotCalculated; break;
          }
        }
      else if (pd.DataType == PropertyDefinition.EDataType.Bool)
        {
        cell.Text = Convert.ToBoolean(pi.Value) ? BasePage.GetLocalizedString("IDS_GENERAL_YES") : BasePage.GetLocalizedString("IDS_GENERAL_NO");
        }
      else if (pd.Name == "Revision")
        {
        // With both filters on, only the current revision's text is shown and no drop-down is
        // built.
        if (BasePage.IsEffectiveOnly && BasePage.IsReleasedOnly)
          {
          cell.Text = m_itemRevision.Revision;
          return;
          }

        //get all the revision items
        List<ItemRevision> revisions = BasePage.ItemGateway.GetItemRevisionHistory(m_itemRevision);

        //reverse items
        revisions.Reverse();

        //Create dropDown for revisions
        System.Web.UI.WebControls.DropDownList revDropDown = new System.Web.UI.WebControls.DropDownList();
        revDropDown.ID = "idRevisionDropDown";
        System.Web.UI.WebControls.ListItem dropDownItem = null;

        string displayVal = string.Empty;

        foreach (ItemRevision revision in revisions)
          {
          bool isReleased = (revision.LifecycleID == ReleasedLifecycleId);
          LifeCycleControlledEffectivity effectivity = BasePage.ItemGateway.GetItemEffectivityByItemId(revision.IterationID);
          bool isEffective = (LifeCycleControlledEffectivity.Effective == effectivity);

          //check whether we are supposed to show this revision in either included in effective or show unreleased only condition
          if (BasePage.IsReleasedOnly && isReleased || (!BasePage.IsReleasedOnly))
            {
            if (BasePage.IsEffectiveOnly && isEffective || (!BasePage.IsEffectiveOnly || !isReleased))
              {
              if (isReleased)
                displayVal = string.Format("{0} ({1}, {2})", revision.Revision, ItemUtil.GetLifeCycleStateNameById(BasePage.ItemGateway, revision.LifecycleID), BasePage.ItemGateway.GetEffectivityName(effectivity));
              else
                displayVal = string.Format("{0} ({1})", revision.Revision, ItemUtil.GetLifeCycleStateNameById(BasePage.ItemGateway, revision.LifecycleID));

              dropDownItem = new System.Web.UI.WebControls.ListItem(displayVal, revision.IterationID.ToString());
              // The current revision is matched by its revision label, not by its iteration id.
              if (revision.Revision == m_itemRevision.Revision)
                dropDownItem.Selected = true;

              revDropDown.Items.Add(dropDownItem);
              }
            }
          }

        // If the filters removed every revision, the cell stays empty.
        if (revDropDown.Items.Count > 0)
          {
          QueryString qs = new QueryString(Request.Url.Query);
          // The iterationId parameter carries a "{revid}" placeholder. The script receives this
          // URL and the index that was selected at render time.
          qs.Add("iterationId", "{revid}");
          string query = Request.Url.AbsolutePath + qs.ToString();
          revDropDown.Attributes.Add("onchange", string.Format("OnRevisionChange(this, '{0}', '{1}');", query, revDropDown.SelectedIndex.ToString()));
          cell.Controls.Add(revDropDown);
          }
        }
      else
        cell.Text = pi.Value != null ? HttpUtility.HtmlEncode(pi.Value.ToString()) : string.Empty;
      }

    #endregion
    }
  }
