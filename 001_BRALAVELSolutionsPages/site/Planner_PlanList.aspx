<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Plan list</title></head>
<body>
  <form id="MainForm" runat="server">
    <p>Plan list</p>
  </form>
</body>
</html>
