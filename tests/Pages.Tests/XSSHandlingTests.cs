/*
 * Drives a running web host over HTTP to check how the site's request filtering answers malicious
 * input, foreign referers, caching and rich-text or multipart bodies. SiteFixture starts one host
 * for the whole test class, and xUnit disposes it after the last test. Each test builds a request
 * through Send, which returns the status, headers and body together as an Answer. A blocked
 * request is recognised by status 403 and, depending on the kind of request, by the exact body the
 * filter writes.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Welbeza.Tests.Shared;
using Xunit;

namespace Pages.Tests
{
    /// <summary>Serves 001's site (with BRALAVEL.Solutions.Pages.dll in its bin/) through the IIS stand-in.</summary>
    public sealed class SiteFixture : IDisposable
    {
        /// <summary>
        /// The site folder is resolved under the test run's base directory, so the site files must
        /// be copied next to the test binaries before the host starts.
        /// </summary>
        public HostProcess Host { get; } = new HostProcess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site"), "BRALAVEL.Solutions.Pages.dll");

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    /// <summary>
    /// All tests share the single host in the fixture, so no test may leave state on the host that
    /// another test relies on.
    /// </summary>
    public class XSSHandlingTests : IClassFixture<SiteFixture>
    {
        /// <summary>
        /// The exact message the filter writes when it blocks input; several tests compare whole
        /// bodies against it.
        /// </summary>
        private const string Blocked = "Malicious characters found in request";
        private const string FormType = "application/x-www-form-urlencoded";
        private readonly HostProcess host;

        public XSSHandlingTests(SiteFixture fixture)
        {
            host = fixture.Host;
        }

        private sealed class Answer
        {
            public int Status;
            public WebHeaderCollection Headers;
            public string Body;
        }

        /// <summary>
        /// When body is null, HostProcess.Send is given no body; the tests' GET cases (such as
        /// Plain.aspx) use that. The referer header is set only when one is passed.
        /// </summary>
        private Answer Send(string path, string body = null, string contentType = FormType, string referer = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(host.BaseUrl + path);
            if (referer != null)
                request.Referer = referer;
            Answer answer = new Answer();
            // HostProcess.Send fills the Answer's header and body fields through out parameters
            // and returns the status code.
            answer.Status = HostProcess.Send(request, body, contentType, out answer.Headers, out answer.Body);
            return answer;
        }

        private static string Form(string name, string value)
        {
            // Percent-encodes the value so characters such as '<' and '&' survive the form
            // encoding and reach the server as the literal text.
            return name + "=" + Uri.EscapeDataString(value);
        }

        [Fact]
        public void MaliciousInputInUrlOrBodyIsBlockedAndOrdinaryInputPasses()
        {
            // %3C and %3E decode to angle brackets on the server, so the query carries a script
            // tag and must be refused with the block message.
            Answer query = Send("Plain.aspx?q=%3Cscript%3E");
            Assert.Equal(403, query.Status);
            Assert.Equal(Blocked, query.Body);

            Assert.Equal(403, Send("Plain.aspx?q=%00").Status);
            Assert.Equal(403, Send("Default.aspx", Form("t1", "<script>alert(1)</script>")).Status);
            // Entity-encoded markup is refused just like raw tags, so the filter also checks the
            // encoded form.
            Assert.Equal(403, Send("Default.aspx", Form("t1", "&lt;iframe&gt;")).Status);

            Assert.Equal(200, Send("Plain.aspx?q=hello").Status);
            Answer ordinary = Send("Default.aspx", Form("t1", "hello"));
            Assert.Equal(200, ordinary.Status);
            Assert.Contains("hello", ordinary.Body);
        }

        [Fact]
        public void CrossDomainPostIsBlockedUnlessTheRefererIsAnAllowedDomain()
        {
            Answer foreign = Send("Default.aspx", Form("t1", "ok"), referer: "http://evil.example/p");
            Assert.Equal(403, foreign.Status);
            // A refused cross-domain post answers with an empty body, unlike refused input, which
            // carries the block message.
            Assert.Equal("", foreign.Body);

            Assert.Equal(200, Send("Default.aspx", Form("t1", "ok"), referer: "http://partner.example/p").Status);
        }

        [Fact]
        public void GetOfAPageWithCodeBehindCarriesTheClientCheckScriptAndAPlainPageNone()
        {
            // Default.aspx, the page with code-behind, must carry both client check functions;
            // Plain.aspx must carry neither.
            Answer page = Send("Default.aspx");
            Assert.Equal(200, page.Status);
            Assert.Contains("function IsXSSPresent", page.Body);
            Assert.Contains("function IsXSSPresentInRichTextEditor", page.Body);

            Answer plain = Send("Plain.aspx");
            Assert.Equal(200, plain.Status);
            Assert.DoesNotContain("IsXSSPresent", plain.Body);
        }

        [Theory]
        [InlineData("Planner_PlanList.aspx", null)]
        [InlineData("Default.aspx", "__AJAX_TARGETCONTROL=b1&t1=ok")]
        public void CachingIsTurnedOffForThePlanListAndAjaxPostsToTheDefaultPage(string path, string body)
        {
            Answer answer = Send(path, body);
            Assert.Equal(200, answer.Status);
            // All three headers must be set together for both cases: the plan list page is matched
            // by its path, and the Default page only when the form names an AJAX target control.
            Assert.Equal("no-cache, no-store, must-revalidate", answer.Headers["Cache-Control"]);
            Assert.Equal("no-cache", answer.Headers["Pragma"]);
            Assert.Equal("-1", answer.Headers["Expires"]);
        }

        [Fact]
        public void AnOrdinaryPostToTheDefaultPageKeepsCaching()
        {
            Answer answer = Send("Default.aspx", Form("t1", "ok"));
            Assert.Equal(200, answer.Status);
            Assert.Null(answer.Headers["Pragma"]);
        }

        [Fact]
        public void RestRequestGetsTheJsonErrorBody()
        {
            // A path under marketingoperations/v1 is treated as a REST call, so the block comes
            // back as a JSON error document instead of plain text.
            Answer answer = Send("marketingoperations/v1/x.aspx?q=%3Ciframe%3E");
            Assert.Equal(403, answer.Status);
            Assert.StartsWith("application/vnd.garretra.error+json", answer.Headers["Content-Type"]);
            // The body is compared character for character, including its newlines and field
            // order, so any change to the writer's layout breaks this test.
            Assert.Equal("{\n\"httpStatusCode\":\"403\",\n\"details\":[],\n\"links\":[],\n\"message\":\"" + Blocked + "\",\n\"remediation\":null,\n\"version\":1\n}", answer.Body);
        }

        [Fact]
        public void AjaxPostWithMaliciousInputGetsTheScriptAnswer()
        {
            Answer answer = Send("Default.aspx", "__AJAX_TARGETCONTROL=b1&" + Form("t1", "<script>alert(1)</script>"));
            Assert.Equal(403, answer.Status);
            // An AJAX post receives the block message wrapped in a form element that clears the
            // page and writes the message, not the plain text.
            Assert.Equal("<form><AL_EXE_JAVAS>document.clear(); document.write('" + Blocked + "');</AL_EXE_JAVAS></form>", answer.Body);
        }

        [Theory]
        [InlineData("<iframe>", 200)]
        [InlineData("<script>", 403)]
        public void RichTextFieldsAndMultipartBodiesGetOnlyTheSoftScan(string value, int status)
        {
            // A field whose name carries RTEDITOR gets only the soft scan: an iframe tag passes
            // with 200 while a script tag is still refused with 403.
            Assert.Equal(status, Send("Default.aspx", Form("x_RTEDITOR", value)).Status);

            // A multipart body with boundary b0 holding one field "f" gets the same soft scan, so
            // the expected status matches the rich-text case for each value.
            string multipart = "--b0\r\nContent-Disposition: form-data; name=\"f\"\r\n\r\n" + value + "\r\n--b0--\r\n";
            Assert.Equal(status, Send("Default.aspx", multipart, "multipart/form-data; boundary=b0").Status);
        }
    }
}
