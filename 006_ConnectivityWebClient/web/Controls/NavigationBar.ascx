<%@ Control Language="C#" Inherits="Connectivity.WebClient.Framework.NavigationBar" %>
<%@ Register TagPrefix="uc" TagName="NavigationButton" Src="~/Controls/NavigationButton.ascx" %>
<div class="navbar">
  <uc:NavigationButton ID="idItemsBtn" runat="server" UniqueIdx="idItemsBtn" Title="IDS_NAVIGATION_ITEMS" Alt="IDS_NAVIGATION_ITEMS_TT" Url="itemslist.aspx" />
  <uc:NavigationButton ID="idFilesBtn" runat="server" UniqueIdx="idFilesBtn" Title="IDS_NAVIGATION_FILES" Alt="IDS_NAVIGATION_FILES_TT" Url="fileslist.aspx" />
  <uc:NavigationButton ID="idPlotMgrBtn" runat="server" UniqueIdx="idPlotMgrBtn" Title="IDS_NAVIGATION_PLOTMGR" Alt="IDS_NAVIGATION_PLOTMGR_TT" Visible="false" />
  <uc:NavigationButton ID="idConfigBtn" runat="server" UniqueIdx="idConfigBtn" Title="IDS_NAVIGATION_CONFIG" Alt="IDS_NAVIGATION_CONFIG_TT" Url="Configure.aspx" />
</div>
