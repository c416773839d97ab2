<%@ Control Language="C#" Inherits="Connectivity.WebClient.Application.ItemWhereUsedControl" %>
<%@ Register TagPrefix="uc" TagName="ItemTreeListGridControl" Src="~/Controls/item_tree_grid.ascx" %>
<h3><asp:Label ID="titleLabel" runat="server" /></h3>
<uc:ItemTreeListGridControl ID="m_whereUsed" runat="server" />
