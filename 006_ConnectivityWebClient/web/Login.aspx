<%@ Page Language="C#" Inherits="Connectivity.WebClient.Application.Login" %>
<%@ Register TagPrefix="uc" TagName="Header" Src="~/Controls/Header.ascx" %>
<!DOCTYPE html>
<html>
<head>
  <title><%= HttpUtility.HtmlEncode(m_pageTitle) %></title>
  <link rel="stylesheet" type="text/css" href="site.css" />
  <script type="text/javascript">
    function ValidateLogin() {
        if (document.getElementById("m_svrTextBox").value.replace(/\s/g, "") == "") { alert("<%= HttpUtility.JavaScriptStringEncode(m_serverNameAlert) %>"); return false; }
        if (document.getElementById("m_vaultTextBox").value.replace(/\s/g, "") == "") { alert("<%= HttpUtility.JavaScriptStringEncode(m_vaultNameAlert) %>"); return false; }
        var user = document.getElementById("m_userTextBox");
        if (!user.disabled && user.value.replace(/\s/g, "") == "") { alert("<%= HttpUtility.JavaScriptStringEncode(m_userNameAlert) %>"); return false; }
        return true;
    }
    function BrowseVaults() {
        var server = document.getElementById("m_svrTextBox").value.replace(/\s/g, "");
        if (server == "") { alert("<%= HttpUtility.JavaScriptStringEncode(m_serverNameAlert) %>"); return; }
        window.open("KnowledgeBaseListForm.aspx?server=" + encodeURIComponent(server), "vaults", "width=360,height=220");
    }
  </script>
</head>
<body>
  <form id="Form1" runat="server">
    <uc:Header ID="m_headerControl" runat="server" />
    <asp:ValidationSummary ID="ValidationSummary1" runat="server" />
    <table class="login">
      <tr><td><asp:Label ID="Label2" runat="server" AssociatedControlID="m_userTextBox" /></td><td><asp:TextBox ID="m_userTextBox" runat="server" /></td></tr>
      <tr><td><asp:Label ID="Label3" runat="server" AssociatedControlID="m_pwdTextBox" /></td><td><asp:TextBox ID="m_pwdTextBox" runat="server" TextMode="Password" /></td></tr>
      <tr><td><asp:Label ID="Label1" runat="server" AssociatedControlID="m_svrTextBox" /></td><td><asp:TextBox ID="m_svrTextBox" runat="server" /></td></tr>
      <tr><td><asp:Label ID="Label4" runat="server" AssociatedControlID="m_vaultTextBox" /></td><td><asp:TextBox ID="m_vaultTextBox" runat="server" />
        <input type="button" value="<%= HttpUtility.HtmlAttributeEncode(GetLocalizedString("IDS_LOGIN_BROWSE_TEXT")) %>" onclick="BrowseVaults()" /></td></tr>
      <tr><td colspan="2"><asp:CheckBox ID="checkboxWinAuth" runat="server" AutoPostBack="true" OnCheckedChanged="checkboxWinAuth_CheckedChanged" /></td></tr>
      <tr><td colspan="2"><asp:CheckBox ID="checkboxReadOnlyAccess" runat="server" /></td></tr>
      <tr><td colspan="2"><asp:Label ID="Label5" runat="server" Visible="false" /></td></tr>
      <tr><td colspan="2"><asp:Button ID="loginBtn" runat="server" OnClick="loginBtn_Click" OnClientClick="return ValidateLogin();" /></td></tr>
    </table>
  </form>
</body>
</html>
