<%@ Page Language="C#" MasterPageFile="~/Master.master" Inherits="Connectivity.WebClient.Application.ItemsList" %>
<%@ Register TagPrefix="uc" TagName="ItemFilterControl" Src="~/Controls/ItemFilterControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ItemGridControl" Src="~/Controls/ItemGridControl.ascx" %>
<asp:Content ContentPlaceHolderID="idContent" runat="server">
  <h3><asp:Label ID="labelTitle" runat="server" /></h3>
  <uc:ItemFilterControl ID="m_itemfilterControl" runat="server" />
  <uc:ItemGridControl ID="m_itemGridControl" runat="server" />
</asp:Content>
