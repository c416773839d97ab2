<%@ Page Language="C#" MasterPageFile="~/Master.master" Inherits="_default" %>
<asp:Content ContentPlaceHolderID="idContent" runat="server" />
