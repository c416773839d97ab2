<%@ Control Language="C#" Inherits="Connectivity.WebClient.Application.FileHistoryControl" %>
<%@ Register TagPrefix="uc" TagName="FileGridControl" Src="~/Controls/FileGridControl.ascx" %>
<h3><asp:Label ID="titleLabel" runat="server" /></h3>
<asp:CheckBox ID="showAllVersion" runat="server" />
<uc:FileGridControl ID="m_fileGridControl" runat="server" />
