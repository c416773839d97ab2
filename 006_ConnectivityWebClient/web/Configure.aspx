<%@ Page Language="C#" MasterPageFile="~/Master.master" Inherits="Connectivity.WebClient.Application.Configure" %>
<%@ Import Namespace="System.Drawing" %>
<asp:Content ContentPlaceHolderID="idContent" runat="server">
  <script type="text/javascript">
    // keeps the colour picked, as hex digits without "#", in the hidden field given, and shows it
    function PickColor(picker, hiddenId, swatchId) {
      document.getElementById(hiddenId).value = picker.value.substring(1).toUpperCase();
      document.getElementById(swatchId).style.backgroundColor = picker.value;
    }
  </script>
  <h3><asp:Label ID="labelTitle" runat="server" /></h3>
  <table class="configure">
    <tr><th colspan="3"><asp:Label ID="backgroundLabel" runat="server" /></th></tr>
    <tr>
      <td><asp:Label ID="graphicLabel" runat="server" /></td>
      <td></td>
      <td><asp:Button ID="changeGraphicBtn" runat="server" OnClick="changeGraphicBtn_Click" />
        <asp:Button ID="defaultHeaderBtn" runat="server" OnClick="defaultHeaderBtn_Click" /></td>
    </tr>
    <tr>
      <td><asp:Label ID="colorLabel" runat="server" /></td>
      <td><asp:Label ID="sampleLabel" runat="server" CssClass="swatch" BackColor='<%# Color.FromName("#" + m_bgColor) %>' />
        <input type="color" value="#<%= m_bgColor %>" onchange="PickColor(this, '<%= hiddenText.ClientID %>', '<%= sampleLabel.ClientID %>')" />
        <input type="hidden" id="hiddenText" runat="server" /></td>
      <td><asp:Button ID="changeColorBtn" runat="server" OnClick="color_Click" />
        <asp:Button ID="defaultColorBtn" runat="server" OnClick="defaultColorBtn_Click" /></td>
    </tr>
    <tr>
      <td><asp:Label ID="textColorLabel" runat="server" /></td>
      <td><asp:Label ID="textColorSwatchLabel" runat="server" CssClass="swatch" />
        <input type="color" value="#<%= textColorHidden.Value %>" onchange="PickColor(this, '<%= textColorHidden.ClientID %>', '<%= textColorSwatchLabel.ClientID %>')" />
        <input type="hidden" id="textColorHidden" runat="server" /></td>
      <td><asp:Button ID="textColorBtn" runat="server" OnClick="color_Click" />
        <asp:Button ID="defaultTextColorBtn" runat="server" OnClick="defaultTextColorBtn_Click" /></td>
    </tr>
    <tr><th colspan="3"><asp:Label ID="searchAttributesLabel" runat="server" /></th></tr>
    <tr>
      <td><asp:Label ID="contentSearchLabel" runat="server" /></td>
      <td><asp:Label ID="contentSearchConfig" runat="server" /></td>
      <td><asp:Button ID="changeContentSearchBtn" runat="server" OnClick="changeContentSearchBtn_Click" />
        <asp:Button ID="defaultContentSearchBtn" runat="server" OnClick="defaultContentSearchBtn_Click" /></td>
    </tr>
  </table>
  <div id="itemAttributesDiv" runat="server">
    <table class="configure">
      <tr><th colspan="3"><asp:Label ID="itemListAttributesLabel" runat="server" /></th></tr>
      <tr><td><asp:Label ID="itemLable" runat="server" /></td><td><asp:Label ID="itemColumnsLabel" runat="server" /></td>
        <td><asp:Button ID="changeItemBtn" runat="server" OnClick="changeItemBtn_Click" /></td></tr>
      <tr><td><asp:Label ID="bomLabel" runat="server" /></td><td><asp:Label ID="bomColumnsLabel" runat="server" /></td>
        <td><asp:Button ID="changeBomBtn" runat="server" OnClick="changeBomBtn_Click" /></td></tr>
      <tr><td><asp:Label ID="itemWhereUsedLabel" runat="server" /></td><td><asp:Label ID="itemWhereUsedColumnsLabel" runat="server" /></td>
        <td><asp:Button ID="changeItemWhereUsedBtn" runat="server" OnClick="changeItemWhereUsedBtn_Click" /></td></tr>
    </table>
  </div>
  <div id="fileAttributesDiv" runat="server">
    <table class="configure">
      <tr><th colspan="3"><asp:Label ID="fileListAttributesLabel" runat="server" /></th></tr>
      <tr><td><asp:Label ID="fileLabel" runat="server" /></td><td><asp:Label ID="fileColumnsLabel" runat="server" /></td>
        <td><asp:Button ID="changeFileBtn" runat="server" OnClick="changeFileBtn_Click" /></td></tr>
      <tr><td><asp:Label ID="usesLabel" runat="server" /></td><td><asp:Label ID="usesColumnsLabel" runat="server" /></td>
        <td><asp:Button ID="changeUsesBtn" runat="server" OnClick="changeUsesBtn_Click" /></td></tr>
      <tr><td><asp:Label ID="historyLabel" runat="server" /></td><td><asp:Label ID="historyColumnsLabel" runat="server" /></td>
        <td><asp:Button ID="changeHistoryBtn" runat="server" OnClick="changeHistoryBtn_Click" /></td></tr>
      <tr><td><asp:Label ID="fileWhereUsedLabel" runat="server" /></td><td><asp:Label ID="fileWhereUsedColumnsLabel" runat="server" /></td>
        <td><asp:Button ID="changeFileWhereUsedBtn" runat="server" OnClick="changeFileWhereUsedBtn_Click" /></td></tr>
    </table>
  </div>
  <table class="configure">
    <tr><th colspan="2"><asp:Label ID="displayLabel" runat="server" /></th></tr>
    <tr>
      <td>
        <div id="itemDisplaySettingDiv" runat="server">
          <label><input type="checkbox" id="showItemCheckBox" runat="server" disabled="disabled" /> <%= GetLocalizedString("IDS_CONFIG_ITEMCHECKBOX_TEXT") %></label><br />
          <label><input type="checkbox" id="showReleaseCheckBox" runat="server" disabled="disabled" /> <%= GetLocalizedString("IDS_CONFIG_RELEASECHECKBOX_TEXT") %></label><br />
          <label><input type="checkbox" id="showEffRevCheckBox" runat="server" disabled="disabled" /> <%= GetLocalizedString("IDS_CONFIG_EFFREVCHECKBOX_TEXT") %></label>
        </div>
        <label><input type="checkbox" id="ShowFileCheckBox" runat="server" disabled="disabled" /> <%= GetLocalizedString("IDS_CONFIG_SHOWFILECHECKBOX_TEXT") %></label><br />
        <label><input type="checkbox" id="showReleaseFileCheckBox" runat="server" disabled="disabled" /> <%= GetLocalizedString("IDS_CONFIG_RELEASEFILECHECKBOX_TEXT") %></label>
      </td>
      <td><asp:Button ID="changeDisplayBtn" runat="server" OnClick="changeDisplayBtn_Click" /></td>
    </tr>
  </table>
</asp:Content>
