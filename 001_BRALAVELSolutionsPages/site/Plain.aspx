<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Plain</title></head>
<body>
  <form id="MainForm" runat="server">
    <p>Plain page</p>
  </form>
</body>
</html>
