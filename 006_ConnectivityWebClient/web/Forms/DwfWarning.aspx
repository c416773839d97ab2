<%@ Page Language="C#" Inherits="Connectivity.WebClient.Application.DwfWarning" %>
<!DOCTYPE html>
<html>
<head><title></title><link rel="stylesheet" type="text/css" href="../site.css" /></head>
<body>
  <form id="form1" runat="server">
    <div class="message"><%= WarningMessage %></div>
  </form>
</body>
</html>
