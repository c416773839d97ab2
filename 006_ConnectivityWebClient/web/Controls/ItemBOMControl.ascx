<%@ Control Language="C#" Inherits="Connectivity.WebClient.Application.ItemBOMControl" %>
<%@ Register TagPrefix="uc" TagName="ItemTreeListGridControl" Src="~/Controls/item_tree_grid.ascx" %>
<%@ Register TagPrefix="janus" Namespace="Janus.Web.GridEX.EditControls" Assembly="Janus.Web.GridEX.Stand-in" %>
<h3><asp:Label ID="titleLabel" runat="server" /></h3>
<div class="bomoptions">
  <janus:ComboBox ID="viewDropDownList" runat="server" data-reload="vsid" />
  <span id="showRefDesSpan" runat="server"><input type="checkbox" id="showRefDesignCheckBox" runat="server" data-reload="refd" />
    <label for="<%= showRefDesignCheckBox.ClientID %>"><%= HttpUtility.HtmlEncode(BasePage.GetLocalizedString("IDS_ITEMBOM_CHECKBOXSHOWREFDESIGN_TEXT")) %></label></span>
  <input type="button" id="btnGo" runat="server" />
</div>
<uc:ItemTreeListGridControl ID="m_bomGrid" runat="server" />
