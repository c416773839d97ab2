<%@ Control Language="C#" Inherits="Connectivity.WebClient.Framework.BackToCtrl" %>
<% if (Id != Guid.Empty) { %>
<a class="backto" href="BreadCrumbMgr.aspx?bc=<%= Id %>&amp;gb=<%= History %>" title="<%= HttpUtility.HtmlAttributeEncode(TitleAlt) %>"><%= HttpUtility.HtmlEncode(Title) %></a>
<% } %>
