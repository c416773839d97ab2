<%@ Page Language="C#" MasterPageFile="~/Master.master" Inherits="Connectivity.WebClient.Application.AdvancedSearchForm" ValidateRequest="false" %>
<%-- the print preview posts the search conditions as XML --%>
<%@ Register TagPrefix="uc" TagName="ItemFilterControl" Src="~/Controls/ItemFilterControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ItemGridControl" Src="~/Controls/ItemGridControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="FileGridControl" Src="~/Controls/FileGridControl.ascx" %>
<%@ Register TagPrefix="calendar" Namespace="Janus.Web.GridEX.EditControls.CalendarCombo" Assembly="Janus.Web.GridEX.Stand-in" %>
<%@ Register TagPrefix="cwc" Namespace="Connectivity.Web.UI.Controls" Assembly="Connectivity.Framework" %>
<asp:Content ContentPlaceHolderID="idContent" runat="server">
  <script type="text/javascript">
    // the search type of the choice of the list, for the post-back the list makes
    function SearchWithin(list) {
      document.getElementById("<%= searchType.ClientID %>").value = list.selectedIndex == 0 ? "items" : "files";
    }
  </script>
  <input type="hidden" id="searchType" runat="server" />
  <h3><asp:Label ID="labelTitle" runat="server" /></h3>
  <div id="advSearchDiv" runat="server" class="advsearch">
    <p><asp:Label ID="m_descriptionLabel" runat="server" /></p>
    <div id="searchTypeRow" runat="server" visible="false">
      <asp:Label ID="m_searchWithinLabel" runat="server" />
      <asp:DropDownList ID="m_typeDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="m_typeDropDownList_SelectedIndexChanged"
        DataSource='<%# new[] { ItemsOptionText, FilesOptionText } %>' SelectedIndex='<%# SearchType == SearchTypes.ItemSearch ? 0 : 1 %>'
        onchange="SearchWithin(this);" />
    </div>
    <table class="advsearch">
      <tr>
        <td><asp:Label ID="m_propertyLabel" runat="server" /></td>
        <td><asp:Label ID="m_conditionLabel" runat="server" /></td>
        <td><asp:Label ID="m_valueLabel" runat="server" /></td>
        <td></td>
      </tr>
      <tr>
        <td><asp:DropDownList ID="m_propertyDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="m_propertyDropDownList_SelectedIndexChanged" /></td>
        <td><asp:DropDownList ID="m_conditionDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="m_conditionDropDownList_SelectedIndexChanged" /></td>
        <td>
          <asp:TextBox ID="m_valueTextBox" runat="server" />
          <asp:DropDownList ID="valueDropDownList" runat="server" Visible="false" />
          <cwc:NumericEditBox ID="numericEditBox" runat="server" Visible="false" />
          <div id="calendarComboDiv" runat="server" visible="false"><calendar:CalendarCombo ID="calendarCombo" runat="server" /></div>
        </td>
        <td>
          <asp:Button ID="m_addButton" runat="server" Enabled="false" OnClick="m_addButton_Click" />
          <asp:Button ID="m_replaceButton" runat="server" Enabled="false" OnClick="m_replaceButton_Click" />
        </td>
      </tr>
      <tr>
        <td colspan="3"><asp:ListBox ID="m_conditionsListBox" runat="server" Rows="6" Width="100%" AutoPostBack="true" OnSelectedIndexChanged="m_conditionsListBox_SelectedIndexChanged" /></td>
        <td valign="top"><asp:Button ID="m_removeButton" runat="server" Enabled="false" OnClick="m_removeButton_Click" /></td>
      </tr>
      <tr>
        <td colspan="4">
          <asp:Button ID="m_searchButton" runat="server" Enabled="false" OnClick="m_searchButton_Click" />
          <asp:Button ID="m_newSearchButton" runat="server" OnClick="m_newSearchButton_Click" />
        </td>
      </tr>
    </table>
  </div>
  <div id="infoDiv" runat="server" visible="false" class="message"><asp:Label ID="infoLabel" runat="server" /></div>
  <div id="itemDiv" runat="server" style="visibility: hidden; height: 0">
    <uc:ItemFilterControl ID="m_itemFilterControl" runat="server" />
    <uc:ItemGridControl ID="m_itemGridControl" runat="server" />
  </div>
  <div id="fileDiv" runat="server" style="visibility: hidden; height: 0">
    <uc:FileGridControl ID="m_fileGridControl" runat="server" />
  </div>
</asp:Content>
