<%@ Page Language="C#" MasterPageFile="~/Master.master" Inherits="Connectivity.WebClient.Application.DisplaySettingsConfig" %>
<asp:Content ContentPlaceHolderID="idContent" runat="server">
  <script type="text/javascript">
    function Box(id) { return document.getElementById(id); }
    // keeps the boxes' states in the hidden fields that are saved; items and files cannot both be hidden
    function KeepDisplay() {
      var items = Box("<%= showItemCheckBox.ClientID %>"), files = Box("<%= showFileCheckBox.ClientID %>");
      var pairs = [["<%= showItemCheckBox.ClientID %>", "<%= ItemsChecked.ClientID %>"], ["<%= showReleaseCheckBox.ClientID %>", "<%= RelChecked.ClientID %>"],
        ["<%= showEffRevCheckBox.ClientID %>", "<%= EffChecked.ClientID %>"], ["<%= showFileCheckBox.ClientID %>", "<%= FilesChecked.ClientID %>"],
        ["<%= showReleaseFileCheckBox.ClientID %>", "<%= RelFileChecked.ClientID %>"]];
      for (var i = 0; i < pairs.length; i++)
        if (Box(pairs[i][0])) Box(pairs[i][1]).value = Box(pairs[i][0]).checked ? "True" : "False";
      if (items) {
        items.disabled = !files.checked;
        files.disabled = Box("<%= showEffRevCheckBox.ClientID %>").disabled = Box("<%= showReleaseCheckBox.ClientID %>").disabled = !items.checked;
      }
      Box("<%= showReleaseFileCheckBox.ClientID %>").disabled = !files.checked;
    }
  </script>
  <h3><asp:Label ID="displayLabel" runat="server" /></h3>
  <div id="itemDisplaySettingDiv" runat="server">
    <label><input type="checkbox" id="showItemCheckBox" runat="server" onclick="KeepDisplay()" /> <%= GetLocalizedString("IDS_CONFIG_ITEMCHECKBOX_TEXT") %></label><br />
    <label><input type="checkbox" id="showReleaseCheckBox" runat="server" onclick="KeepDisplay()" /> <%= GetLocalizedString("IDS_CONFIG_RELEASECHECKBOX_TEXT") %></label><br />
    <label><input type="checkbox" id="showEffRevCheckBox" runat="server" onclick="KeepDisplay()" /> <%= GetLocalizedString("IDS_CONFIG_EFFREVCHECKBOX_TEXT") %></label>
  </div>
  <label><input type="checkbox" id="showFileCheckBox" runat="server" onclick="KeepDisplay()" /> <%= GetLocalizedString("IDS_CONFIG_SHOWFILECHECKBOX_TEXT") %></label><br />
  <label><input type="checkbox" id="showReleaseFileCheckBox" runat="server" onclick="KeepDisplay()" /> <%= GetLocalizedString("IDS_CONFIG_RELEASEFILECHECKBOX_TEXT") %></label>
  <input type="hidden" id="ItemsChecked" runat="server" />
  <input type="hidden" id="RelChecked" runat="server" />
  <input type="hidden" id="EffChecked" runat="server" />
  <input type="hidden" id="FilesChecked" runat="server" />
  <input type="hidden" id="RelFileChecked" runat="server" />
  <p><asp:Button ID="doneBtn" runat="server" OnClick="doneBtn_Click" />
    <asp:Button ID="cancelBtn" runat="server" OnClick="cancelBtn_Click" /></p>
</asp:Content>
