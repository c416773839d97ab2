<%@ Control Language="C#" Inherits="Connectivity.WebClient.Application.Header" %>
<%@ Register TagPrefix="uc" TagName="NavigationButton" Src="~/Controls/NavigationButton.ascx" %>
<div id="m_headTable" runat="server" class="header">
  <asp:Image ID="leftImage" runat="server" CssClass="banner" />
  <uc:NavigationButton ID="NavigationButton1" runat="server" ButtonType="Header" Title="IDS_WEBCLIENT_TITLE_TEXT" />
  <span class="headerbuttons">
    <asp:Label ID="idServerInfo" runat="server" CssClass="serverinfo" />
    <% if (HasLocalHelp() || IsNetConnection()) { %>
    <uc:NavigationButton ID="btnHelp" runat="server" Title="IDS_LOGIN_HELPBTN_TEXT" Alt="IDS_LOGIN_HELPBTN_TT" Url="help/index.html" Target="_blank" />
    <% } %>
    <uc:NavigationButton ID="btnLogOff" runat="server" Title="IDS_LOGOUTBTN_TEXT" Alt="IDS_LOGOUTBTN_TT" Url="login.aspx?Logoff=true" />
  </span>
</div>
