<%@ Control Language="C#" Inherits="Connectivity.WebClient.Framework.ContentServer" %>
<asp:Table ID="idContentTable" runat="server" CssClass="contenttable">
  <asp:TableRow ID="idNavRow" runat="server">
    <asp:TableCell ID="idNavCell" runat="server" CssClass="contentnav" />
  </asp:TableRow>
  <asp:TableRow runat="server">
    <asp:TableCell ID="idContentCell" runat="server" CssClass="contentcell">
      <asp:PlaceHolder ID="idContentPlaceHolder" runat="server" />
    </asp:TableCell>
  </asp:TableRow>
</asp:Table>
