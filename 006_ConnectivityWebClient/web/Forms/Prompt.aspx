<%@ Page Language="C#" Inherits="Forms_Prompt" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title><link rel="stylesheet" type="text/css" href="../site.css" /></head>
<body>
  <form id="form1" runat="server">
    <div id="logInDiv" runat="server">
      <table class="login">
        <tr><td><asp:Label ID="Label2" runat="server" /></td><td><asp:TextBox ID="m_userTextBox" runat="server" /></td></tr>
        <tr><td><asp:Label ID="Label3" runat="server" /></td><td><asp:TextBox ID="m_passwordInput" runat="server" TextMode="Password" /></td></tr>
        <tr><td colspan="2">
          <asp:Button ID="loginBtn" runat="server" OnClick="loginBtn_Click" />
          <input type="button" id="cancelButton" runat="server" onclick="window.close()" />
        </td></tr>
      </table>
    </div>
    <div id="messageDiv" runat="server" visible="false">
      <p><asp:Label ID="msgLable" runat="server" /></p>
      <asp:Button ID="m_closeButton" runat="server" OnClientClick="window.close(); return false;" />
    </div>
  </form>
</body>
</html>
