<%@ Control Language="C#" Inherits="Connectivity.WebClient.Application.FileGridControl" %>
<gridex:GridEX ID="m_gridEx" runat="server" />
