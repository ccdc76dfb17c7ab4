<%@ Page Language="C#" Inherits="Welbeza.Solutions.Pages.ALAjaxPage" %>
<%@ Import Namespace="Welbeza.Solutions" %>
<script runat="server">
    // Tells whether auditing is enabled for the tenant of the request (cached in the session).
    protected void Page_Load(object sender, EventArgs e)
    {
        bool AuditingEnabled = ALSolutionCommonExtension.IsAuditingEnabled(this, Request.QueryString["SessionID"], Request.QueryString["UserID"], Request.QueryString["TenantName"], Request.QueryString["Language"]);
        Result.Text = "AUDITSENABLED=" + AuditingEnabled + ";SESSION=" + Session["AUDITSENABLED"];
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Auditing</title></head>
<body>
  <form id="MainForm" runat="server">
    <asp:Label ID="Result" runat="server" />
  </form>
</body>
</html>
