<%@ Page Language="C#" MasterPageFile="~/Master.master" Inherits="Connectivity.WebClient.Application.FilesList" %>
<%@ Register TagPrefix="uc" TagName="FileGridControl" Src="~/Controls/FileGridControl.ascx" %>
<asp:Content ContentPlaceHolderID="idContent" runat="server">
  <table class="fileslist">
    <tr>
      <td class="leftnav" valign="top">
        <asp:HyperLink ID="linkTop" runat="server" Text='<%# GetLocalizedString("IDS_FILELIST_TOP") %>' />
        <asp:HyperLink ID="linkUp" runat="server" Text='<%# GetLocalizedString("IDS_FILELIST_UP") %>' />
        <asp:TreeView ID="treeViewFolder" runat="server" />
      </td>
      <td valign="top">
        <asp:Panel ID="BreadcrumbCell" runat="server" CssClass="breadcrumbs" />
        <h3><asp:Label ID="labelTitle" runat="server" /></h3>
        <asp:LinkButton ID="addFileButton" runat="server" OnClick="addFileButton_Click" />
        <div id="addFileDiv" runat="server" visible="false">
          <input type="file" id="fileUpload" runat="server" />
          <asp:LinkButton ID="checkInLinkButton" runat="server" OnClick="checkInLinkButton_Click" />
        </div>
        <div id="fileGridDiv" runat="server">
          <uc:FileGridControl ID="m_fileGridControl" runat="server" />
        </div>
      </td>
    </tr>
  </table>
</asp:Content>
