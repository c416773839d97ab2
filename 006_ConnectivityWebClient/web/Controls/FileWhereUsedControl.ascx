<%@ Control Language="C#" Inherits="Connectivity.WebClient.Application.FileWhereUsedControl" %>
<%@ Register TagPrefix="uc" TagName="FileTreeListGridControl" Src="~/Controls/FileTreeListGridControl.ascx" %>
<h3><asp:Label ID="titleLabel" runat="server" /></h3>
<uc:FileTreeListGridControl ID="m_fileTreeListGridControl" runat="server" />
