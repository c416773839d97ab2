<%@ Page Language="C#" Inherits="BreadCrumbMgr" %>
<!DOCTYPE html>
<html>
<head><title></title></head>
<body>
  <script type="text/javascript">history.go(<%= GoBackCount %>);</script>
</body>
</html>
