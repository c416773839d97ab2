<%@ Page Language="C#" MasterPageFile="~/Master.master" Inherits="Connectivity.WebClient.Application.GraphicUpload" %>
<asp:Content ContentPlaceHolderID="idContent" runat="server">
  <% if (m_graphicAlert.Length > 0) { %>
  <script type="text/javascript">alert("<%= HttpUtility.JavaScriptStringEncode(m_graphicAlert) %>");</script>
  <% } %>
  <h3><asp:Label ID="displayLabel" runat="server" /></h3>
  <p><asp:Label ID="nameLabel" runat="server" /></p>
  <input type="file" id="m_uploadFileField" runat="server" />
  <p><asp:Label ID="imageSizeLabel" runat="server" /></p>
  <asp:Button ID="doneBtn" runat="server" OnClick="doneBtn_Click" />
  <asp:Button ID="cancelBtn" runat="server" OnClick="cancelBtn_Click" />
</asp:Content>
