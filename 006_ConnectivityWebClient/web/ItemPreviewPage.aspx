<%@ Page Language="C#" MasterPageFile="~/Master.master" Inherits="Connectivity.WebClient.Application.ItemPreviewPage" %>
<%@ Register TagPrefix="uc" TagName="ContentServer" Src="~/Controls/ContentServer.ascx" %>
<asp:Content ContentPlaceHolderID="idContent" runat="server">
  <uc:ContentServer ID="idContentServer" runat="server" />
</asp:Content>
