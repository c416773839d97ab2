<%@ Control Language="C#" Inherits="Connectivity.WebClient.Application.ItemGridControl" %>
<gridex:GridEX ID="m_gridEx" runat="server" />
