<%@ Control Language="C#" Inherits="Connectivity.WebClient.Application.ItemGeneralControl" %>
<script type="text/javascript">
  // shows the revision picked: its iteration replaces {revid} in the address given
  function OnRevisionChange(list, url, selectedIndex) {
    if (list.selectedIndex == selectedIndex) return;
    window.location.href = url.replace("{revid}", list.options[list.selectedIndex].value);
  }
</script>
<h3><asp:Label ID="titleLabel" runat="server" /></h3>
<table>
  <tr>
    <td valign="top"><asp:Table ID="idProps" runat="server" /></td>
    <td valign="top"><asp:Image ID="idThumbnail" runat="server" Visible="false" AlternateText="" /></td>
  </tr>
</table>
