<%@ Control Language="C#" Inherits="Connectivity.WebClient.Framework.QuickSearchControl" %>
<%@ Import Namespace="Connectivity.WebClient.Framework" %>
<div class="quicksearch">
  <input type="text" id="SearchText" value="<%= HttpUtility.HtmlAttributeEncode(SearchTerm) %>" onkeydown="if (event.keyCode == 13) { QuickSearch(); return false; }" />
  <% if (IsSearchOptionsVisible) { %>
  <select id="searchtype">
    <option value="items"<%= IsActiveSearchField(SearchField.Items) ? " selected" : "" %>><%= HttpUtility.HtmlEncode(ItemsOptionText) %></option>
    <option value="files"<%= IsActiveSearchField(SearchField.Items) ? "" : " selected" %>><%= HttpUtility.HtmlEncode(FilesOptionText) %></option>
  </select>
  <% } else { %>
  <input type="hidden" id="searchtype" value="<%= SearchType %>" />
  <% } %>
  <input type="hidden" id="folderid" value="<%= HttpUtility.HtmlAttributeEncode(SearchFolder) %>" />
  <input type="button" value="<%= HttpUtility.HtmlAttributeEncode(BasePage.GetLocalizedString("IDS_ITEMSEARCH_BTNFIND_TEXT")) %>" onclick="QuickSearch()" />
  <a href="AdvancedSearchForm.aspx?searchtype=<%= SearchType %>" class="advancedsearch"><%= HttpUtility.HtmlEncode(AdvancedSearchText) %></a>
</div>
<script type="text/javascript">
function QuickSearch() {
    var q = "SearchText=" + encodeURIComponent(document.getElementById("SearchText").value)
        + "&searchtype=" + encodeURIComponent(document.getElementById("searchtype").value)
        + "&folderid=" + encodeURIComponent(document.getElementById("folderid").value);
    window.location.href = "AdvancedSearchForm.aspx?" + q;
}
</script>
