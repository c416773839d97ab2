<%@ Control Language="C#" Inherits="Connectivity.WebClient.Application.FileTreeListGridControl" %>
<gridex:GridEX ID="m_treeGrid" runat="server" />
