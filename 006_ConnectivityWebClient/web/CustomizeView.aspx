<%@ Page Language="C#" MasterPageFile="~/Master.master" Inherits="Connectivity.WebClient.Application.CustomizeView" %>
<asp:Content ContentPlaceHolderID="idContent" runat="server">
  <script type="text/javascript">
    function List(id) { return document.getElementById(id); }
    // moves the selected columns from one list to the end of the other: shown (1) or not (-1)
    function MoveColumns(direction) {
      var all = List("<%= m_allFieldsListBox.ClientID %>"), shown = List("<%= m_selFieldsListBox.ClientID %>");
      var from = direction > 0 ? all : shown, to = direction > 0 ? shown : all;
      for (var i = 0; i < from.options.length; )
        if (from.options[i].selected) to.appendChild(from.options[i]); else i++;
    }
    // moves the selected displayed column one place up (-1) or down (1)
    function ShiftColumn(step) {
      var list = List("<%= m_selFieldsListBox.ClientID %>"), i = list.selectedIndex, j = i + step;
      if (i < 0 || j < 0 || j >= list.options.length) return;
      list.insertBefore(list.options[step < 0 ? i : j], list.options[step < 0 ? j : i]);
    }
    // keeps the displayed columns' ids, in their order, in the hidden field that is saved
    function KeepColumns() {
      var list = List("<%= m_selFieldsListBox.ClientID %>"), ids = [];
      for (var i = 0; i < list.options.length; i++) ids.push(list.options[i].value);
      List("<%= m_hiddenSelectedList.ClientID %>").value = ids.join(",");
      list.selectedIndex = -1;
      List("<%= m_allFieldsListBox.ClientID %>").selectedIndex = -1;
    }
  </script>
  <h3><asp:Label ID="labelTitle" runat="server" /></h3>
  <p><asp:Label ID="discriptionlabel1" runat="server" /><br /><asp:Label ID="discriptionlabel2" runat="server" /></p>
  <table class="customize">
    <tr>
      <td><asp:Label ID="Label1" runat="server" /><br />
        <select id="m_allFieldsListBox" runat="server" multiple="true" size="12"></select></td>
      <td valign="middle">
        <input type="button" id="m_addButton" runat="server" onclick="MoveColumns(1)" /><br />
        <input type="button" id="m_removeButton" runat="server" onclick="MoveColumns(-1)" />
      </td>
      <td><asp:Label ID="Label2" runat="server" /><br />
        <select id="m_selFieldsListBox" runat="server" multiple="true" size="12"></select></td>
      <td valign="middle">
        <input type="button" id="m_moveUpButton" runat="server" onclick="ShiftColumn(-1)" /><br />
        <input type="button" id="m_moveDownButton" runat="server" onclick="ShiftColumn(1)" />
      </td>
    </tr>
  </table>
  <input type="hidden" id="m_hiddenSelectedList" runat="server" />
  <asp:Button ID="doneBtn" runat="server" OnClick="doneBtn_Click" OnClientClick="KeepColumns();" />
  <asp:Button ID="cancelBtn" runat="server" OnClick="cancelBtn_Click" />
</asp:Content>
