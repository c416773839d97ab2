<%@ Control Language="C#" Inherits="Connectivity.WebClient.Application.FileGeneralControl" %>
<h3><asp:Label ID="titleLabel" runat="server" /></h3>
<asp:LinkButton ID="updateViewBtn" runat="server" Visible="false" />
<table>
  <tr>
    <td valign="top"><asp:Table ID="idProps" runat="server" /></td>
    <td valign="top"><asp:Image ID="idThumbnail" runat="server" Visible="false" AlternateText="" /></td>
  </tr>
</table>
