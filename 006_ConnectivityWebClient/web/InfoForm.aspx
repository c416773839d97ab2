<%@ Page Language="C#" Inherits="Connectivity.WebClient.Application.InfoForm" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title><link rel="stylesheet" type="text/css" href="site.css" /></head>
<body>
  <form id="Form1" runat="server">
    <table class="login">
      <tr>
        <td><asp:Image ID="m_errIcon" runat="server" Width="32" Height="32" /></td>
        <td><asp:Label ID="m_errMsgLable" runat="server" CssClass="message" /></td>
      </tr>
      <tr>
        <td colspan="2"><input type="button" id="m_closeButton" runat="server" onclick="history.back()" /></td>
      </tr>
    </table>
  </form>
</body>
</html>
