<%@ Page Language="C#" Inherits="Welbeza.Solutions.Pages.ALAjaxPage" %>
<%@ Import Namespace="Welbeza.Solutions" %>
<script runat="server">
    // Builds the WHERE-clause fragment of a report filter given in the query (Field, Operator, Value, Datatype);
    // a filter that can't be built is logged and the user is sent to the error page.
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            ReportCommon Report = new ReportCommon(Request.QueryString["SessionID"], Request.QueryString["UserID"], Request.QueryString["TenantName"], Request.QueryString["Language"]);
            Result.Text = Server.HtmlEncode(Report.GetFilterValue("a", Request.QueryString["Field"], Request.QueryString["Operator"], Request.QueryString["Value"], Request.QueryString["Datatype"], false));
        }
        catch (Exception ex)
        {
            ALSolutionCommonExtension.DumpExceptionAndRedirectToErrorPage(ex, "Operator=" + Request.QueryString["Operator"], "The report filter could not be built.", true, null, "&Item=" + Request.QueryString["Field"], Request.RawUrl);
        }
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Report filter</title></head>
<body>
  <form id="MainForm" runat="server">
    <asp:Label ID="Result" runat="server" />
  </form>
</body>
</html>
