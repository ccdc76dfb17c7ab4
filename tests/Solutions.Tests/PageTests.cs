/*
 * Exercises page helpers through real HTTP requests to the hosted test site. Send wraps
 * HostProcess.Send, and each CookieContainer stands for one browser session. SetAuditing rewrites
 * the tenant settings file on disk between requests, so a test can tell whether a page reread the
 * file or used its session copy. Each auditing test resets the setting to FALSE in finally, so
 * later tests in the collection start from the same state.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Welbeza;
using Welbeza.Solutions;
using Welbeza.Tests.Shared;
using Xunit;

namespace Solutions.Tests
{
    /// <summary>010's page helpers in pages of 010's site (session state on), served by the IIS stand-in.</summary>
    [Collection("Solutions")]
    public class PageTests
    {
        private const string Query = "SessionID=11&UserID=22&TenantName=T1&Language=en";
        private readonly SolutionsFixture fixture;

        public PageTests(SolutionsFixture fixture)
        {
            this.fixture = fixture;
        }

        private sealed class Answer
        {
            public int Status;
            public string Location;
            public string Body;
        }

        /// <summary>
        /// Reusing a CookieContainer keeps the session cookie; a new container starts a new
        /// session. The X-MicrosoftAjax header marks an ASP.NET AJAX partial postback, which is
        /// answered in delta format.
        /// </summary>
        private Answer Send(CookieContainer session, string path, string form = null, bool asyncPostBack = false)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(fixture.Site.BaseUrl + path);
            request.CookieContainer = session;
            if (asyncPostBack)
                request.Headers["X-MicrosoftAjax"] = "Delta=true";
            WebHeaderCollection headers;
            Answer answer = new Answer();
            // A non-null form turns the request into a POST.
            answer.Status = HostProcess.Send(request, form, "application/x-www-form-urlencoded", out headers, out answer.Body);
            answer.Location = headers["Location"];
            return answer;
        }

        private void SetAuditing(string tenantName, string value)
        {
            string path = fixture.FullPath(tenantName + @"\Configuration\XML\TenantSettings.xml");
            string settings = File.ReadAllText(path);
            // Replaces only the text between the first AUDITSENABLED opening and closing tags,
            // leaving the rest of the file as it was.
            int start = settings.IndexOf("<AUDITSENABLED>") + "<AUDITSENABLED>".Length;
            File.WriteAllText(path, settings.Substring(0, start) + value + settings.Substring(settings.IndexOf("</AUDITSENABLED>")));
        }

        [Fact]
        public void AuditingIsAskedOnceASessionAndKeptInTheSession()
        {
            CookieContainer session = new CookieContainer();
            try
            {
                SetAuditing("T1", "TRUE");
                // The first request reads TRUE and stores it in the session; after the file
                // changes to FALSE the same session still reports True, and only a fresh session
                // reads FALSE.
                Assert.Contains("AUDITSENABLED=True;SESSION=TRUE", Send(session, "Auditing.aspx?" + Query).Body);
                SetAuditing("T1", "FALSE");
                Assert.Contains("AUDITSENABLED=True;SESSION=TRUE", Send(session, "Auditing.aspx?" + Query).Body);
                Assert.Contains("AUDITSENABLED=False;SESSION=FALSE", Send(new CookieContainer(), "Auditing.aspx?" + Query).Body);
            }
            finally
            {
                SetAuditing("T1", "FALSE");
            }
        }

        [Fact]
        public void AuditingIsOffAndNotKeptWhenTheSettingOrTheSessionIdCantBeRead()
        {
            CookieContainer session = new CookieContainer();
            try
            {
                SetAuditing("T1", "True");
                // A non-numeric SessionID or tenant T2 gives auditing off, and SESSION= followed
                // directly by markup shows that nothing was stored.
                Assert.Contains("AUDITSENABLED=False;SESSION=<", Send(session, "Auditing.aspx?SessionID=abc&UserID=22&TenantName=T1&Language=en").Body);
                Assert.Contains("AUDITSENABLED=False;SESSION=<", Send(session, "Auditing.aspx?SessionID=11&UserID=22&TenantName=T2&Language=en").Body);
                // With valid parameters the file is read now, and its value in the spelling "True"
                // still yields off.
                Assert.Contains("AUDITSENABLED=False;SESSION=FALSE", Send(session, "Auditing.aspx?" + Query).Body);
            }
            finally
            {
                SetAuditing("T1", "FALSE");
            }
        }

        [Fact]
        public void AFilterThatCantBeBuiltIsLoggedAndSendsTheUserToTheErrorPage()
        {
            string path = "ReportFilter.aspx?" + Query + "&Field=NAME&Operator=BEGINSWITH&Value=x&Datatype=STRING";
            string expectedMethod = null;
            try
            {
                // The page is expected to fail in the same Enum.Parse call, so the throwing
                // method's name is taken from the runtime instead of written out.
                Enum.Parse(typeof(Report_OperatorList), "BEGINSWITH");
            }
            catch (ArgumentException exception)
            {
                expectedMethod = exception.TargetSite.Name;
            }

            Answer get = Send(new CookieContainer(), path);

            Assert.Equal(302, get.Status);
            Assert.StartsWith("/T1/Common/ASPX/ShowError.aspx?Param=", get.Location);
            // The Param value is decrypted with ALCommon.Decrypt; the 6 skips "Param=".
            string parameters = ALCommon.Decrypt(get.Location.Substring(get.Location.IndexOf("Param=") + 6));
            // Backurl carries the request path with each & escaped as %26, and ErrorID comes last.
            Assert.StartsWith("SessionID=11&UserID=22&TenantName=T1&Language=en&Item=NAME&Backurl=/" + path.Replace("&", "%26") + "&ErrorID=", parameters);
            // 9 is the length of "&ErrorID=".
            string errorID = parameters.Substring(parameters.IndexOf("&ErrorID=") + 9);
            string log = File.ReadAllText(fixture.FullPath(@"Logs\T1\Errors.log"));
            Assert.Contains("<ERRORID>" + errorID + "</ERRORID>", log);
            Assert.Contains("<METHOD>" + expectedMethod + "</METHOD>", log);

            // A partial postback cannot follow a 302, so the answer is 200 with a pageRedirect
            // delta.
            Answer asyncPostBack = Send(new CookieContainer(), path, "__EVENTTARGET=&__EVENTARGUMENT=", true);
            Assert.Equal(200, asyncPostBack.Status);
            Assert.Matches(@"^\d+\|pageRedirect\|\|/T1/Common/ASPX/ShowError\.aspx\?Param=[^|]+\|$", asyncPostBack.Body);

            // A full postback also gets 200, with a script that sets window.location.
            Answer postBack = Send(new CookieContainer(), path, "__EVENTTARGET=&__EVENTARGUMENT=");
            Assert.Equal(200, postBack.Status);
            Assert.Contains("window.location.href=\"/T1/Common/ASPX/ShowError.aspx?Param=", postBack.Body);
        }
    }
}
