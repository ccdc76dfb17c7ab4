<%@ Page Language="C#" CodeFile="Default.aspx.cs" Inherits="BRALAVEL.Solutions.Pages.Site.DefaultPage" %>
<!DOCTYPE html>
<html>
<head><title>Default</title></head>
<body>
  <form id="MainForm" runat="server">
    <asp:TextBox ID="t1" runat="server" />
    <asp:Button ID="b1" runat="server" Text="Send" />
    <asp:Label ID="Echo" runat="server" />
  </form>
</body>
</html>
