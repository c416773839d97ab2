<%@ Control Language="C#" Inherits="Connectivity.WebClient.Application.ItemTreeListGridControl" %>
<gridex:GridEX ID="m_treeGrid" runat="server" />
