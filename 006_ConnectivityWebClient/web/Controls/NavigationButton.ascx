<%@ Control Language="C#" Inherits="Connectivity.WebClient.Framework.NavigationButton" %>
<% if (ButtonType == NavigationButtonType.Header) { %>
<span class="navheader"><%= HttpUtility.HtmlEncode(Title) %></span>
<% } else { %>
<a class="navbutton nav<%= ButtonType.ToString().ToLowerInvariant() %>" href="javascript:void(0)" title="<%= HttpUtility.HtmlAttributeEncode(Alt) %>" onclick="<%= HttpUtility.HtmlAttributeEncode(Action) %>"><%= HttpUtility.HtmlEncode(Title) %></a>
<% } %>
