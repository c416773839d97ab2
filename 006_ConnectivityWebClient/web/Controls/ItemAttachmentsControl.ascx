<%@ Control Language="C#" Inherits="Connectivity.WebClient.Application.ItemAttachmentsControl" %>
<h3><asp:Label ID="titleLabel" runat="server" /></h3>
<gridex:GridEX ID="m_associatedGrid" runat="server" OnPageIndexChanged="m_associatedGrid_PageIndexChanged" OnFormattingRow="m_grid_FormattingRow" />
