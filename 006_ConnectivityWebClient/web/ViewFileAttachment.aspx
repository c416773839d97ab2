<%@ Page Language="C#" Inherits="Connectivity.WebClient.Application.ViewFileAttachment" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
  <form id="Form1" runat="server"></form>
</body>
</html>
