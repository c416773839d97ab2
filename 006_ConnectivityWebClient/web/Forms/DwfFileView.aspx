<%@ Page Language="C#" Inherits="Connectivity.WebClient.Application.DwfFileView" %>
<!DOCTYPE html>
<html>
<head><title></title></head>
<frameset id="frameSet" runat="server" rows="100%">
  <frame id="warningFrame" runat="server" />
  <frame id="fileViewerFrame" runat="server" />
</frameset>
</html>
