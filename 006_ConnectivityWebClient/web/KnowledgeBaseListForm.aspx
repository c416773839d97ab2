<%@ Page Language="C#" Inherits="Connectivity.WebClient.Application.KnowledgeBaseListForm" %>
<!DOCTYPE html>
<html>
<head>
  <title><%= HttpUtility.HtmlEncode(m_dialogTitle) %></title>
  <link rel="stylesheet" type="text/css" href="site.css" />
  <script type="text/javascript">
    function SelectVault() {
        var list = document.getElementById("m_knowledgeBaseList");
        if (list.selectedIndex < 0) { alert("<%= HttpUtility.JavaScriptStringEncode(m_vaultMessage) %>"); return; }
        if (window.opener && window.opener.document.getElementById("m_vaultTextBox"))
            window.opener.document.getElementById("m_vaultTextBox").value = list.options[list.selectedIndex].text;
        window.close();
    }
  </script>
</head>
<body>
  <form id="Form1" runat="server">
    <table class="login">
      <tr><td><asp:Label ID="m_lblDatabases" runat="server" /></td></tr>
      <tr><td><select id="m_knowledgeBaseList" runat="server" size="5" style="width: 300px"></select></td></tr>
      <tr><td><input type="button" id="m_button_ok" runat="server" onclick="SelectVault()" />
        <input type="button" id="m_button_cancel" runat="server" onclick="window.close()" /></td></tr>
    </table>
  </form>
</body>
</html>
