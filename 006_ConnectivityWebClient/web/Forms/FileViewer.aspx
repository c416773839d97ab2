<%@ Page Language="C#" Inherits="Connectivity.WebClient.Application.FileViewer" %>
<!DOCTYPE html>
<html>
<head><title></title><link rel="stylesheet" type="text/css" href="../site.css" /></head>
<body onload="document.getElementById('idViewForm').submit()">
  <%-- posts the page back once: the file is sent in the answer to the post --%>
  <form id="idViewForm" runat="server">
    <asp:PlaceHolder ID="m_viewerPlaceHolder" runat="server" />
    <asp:LinkButton ID="LinkButton1" runat="server" Visible="false" />
  </form>
</body>
</html>
