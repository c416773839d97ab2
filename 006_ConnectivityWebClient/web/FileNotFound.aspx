<%@ Page Language="C#" Inherits="FileNotFound" %>
<!DOCTYPE html>
<html>
<head><title></title><link rel="stylesheet" type="text/css" href="site.css" /></head>
<body><p class="login"><%= GetLocalizedString("IDS_FILENOTFOUND_TEXT") %></p></body>
</html>
