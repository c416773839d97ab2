<%@ Control Language="C#" Inherits="Connectivity.WebClient.Application.ItemFilterControl" %>
<div id="itemfilterGroup" runat="server" class="itemfilter">
  <span id="viewFilterDiv" runat="server">
    <asp:Label ID="lableTimeframe" runat="server" /> <asp:DropDownList ID="timeframeListView" runat="server" />
    <asp:Label ID="lableType" runat="server" /> <asp:DropDownList ID="typeListView" runat="server" />
  </span>
  <span id="filter" runat="server">
    <asp:Label ID="labelLifeCycle" runat="server" /> <asp:DropDownList ID="dropDownListFilter" runat="server" />
  </span>
  <asp:Button ID="btnGo" runat="server" OnClick="btnGo_Click" />
</div>
