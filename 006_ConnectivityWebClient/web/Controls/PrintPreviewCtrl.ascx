<%@ Control Language="C#" Inherits="Connectivity.WebClient.Framework.PrintPreviewCtrl" %>
<a href="javascript:PrintPreview()" class="printpreview"><%= HttpUtility.HtmlEncode(BasePage.GetLocalizedString("IDS_PRINT_PREVIEW")) %></a>
<script type="text/javascript">
function PrintPreview() {
    var f = document.createElement("form");
    f.method = "post";
    f.target = "_blank";
    f.action = "<%= HttpUtility.JavaScriptStringEncode(GetAction()) %>";
<%-- the form data are HTML text, as a page would write them into its form --%>
<% foreach (Connectivity.WebClient.Framework.FormData d in GetFormData()) { if (d == null) continue; %>
    AddField(f, "<%= HttpUtility.JavaScriptStringEncode(d.Name) %>", "<%= HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlDecode(d.Value)) %>");
<% } %>
    document.body.appendChild(f);
    f.submit();
    document.body.removeChild(f);
}
function AddField(f, name, value) {
    var i = document.createElement("input");
    i.type = "hidden"; i.name = name; i.value = value;
    f.appendChild(i);
}
</script>
