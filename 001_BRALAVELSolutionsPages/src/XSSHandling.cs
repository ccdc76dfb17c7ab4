/*
 * Screens every request for script injection and for posts from other hosts, and ends failing
 * requests with a 403. Init wires three pipeline events. BeginRequest checks the referrer against
 * CrossDomainConfig's pattern, scans the raw and decoded URL, and then scans the body with rules
 * chosen by content type. PostMapRequestHandler injects client-side checks into GET responses for
 * .aspx pages, and PostRequestHandlerExecute turns off caching for selected pages. ReadRequestBody
 * must run before any body scan, because it stores the undecoded body in a field that
 * HardScanForMaliciousCharacters falls back to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Text;
using System.IO;

namespace BRALAVEL.Solutions.Pages
{
    internal class XSSHandling : IHttpModule
    {

        /// <summary>
        /// Raw body text before URL decoding. ReadRequestBody writes it, and
        /// HardScanForMaliciousCharacters reads it as a second chance when a body scan finds
        /// nothing.
        /// </summary>
        string str_RequestBodyEncoded = "";

        /// <summary>
        /// Reset at the start of each BeginRequest and read by WriteForbiddenResponse to choose a
        /// JSON error body.
        /// </summary>
        bool b_IsRestfullRequest;

        #region IHttpModule Members

        // To implement the interface members.
        public void Dispose()
        {

        }

        public void Init(HttpApplication context)
        {
            // Handlers run in pipeline order: request screening first, then script injection once
            // the handler is known, then cache headers after the handler has run.
            context.BeginRequest += new EventHandler(context_BeginRequest);
            context.PostMapRequestHandler += new EventHandler(OnPostMapRequestHandler);
            context.PostRequestHandlerExecute += new EventHandler(OnPostRequestExecuteHandler);
        }

        #endregion

        /// <summary>
        /// This function will be called on 'BeginRequest' event trigger
        /// This will check incoming requests on various missing points
        ///         Example, JAX cross domain POST request
        ///                  Detect a XSS from web page input, query string, form post.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private void context_BeginRequest(object sender, EventArgs e)
        {
            HttpApplication CurrentApplication = sender as HttpApplication;
            HttpRequest Request = ((HttpApplication)sender).Request;
            // Decoded once here so that the hard scan can also see encoded forms such as
            // "%3Cscript%3E" as "<script>".
            string CurrentPath = HttpUtility.UrlDecode(Request.RawUrl);
            string RequestBody = null;
            // This lowercased header is the switch key below; a multipart value carrying a
            // boundary is normalized further down.
            string _requestContentType = Request.ContentType.ToLower();
            
                                  
           
            MatchCollection Matches;

            b_IsRestfullRequest = false;

            //If RawURL contains "marketingoperations" then it is REST API and set IsRestful flag to true
            if(!string.IsNullOrEmpty(CurrentPath) && CurrentPath.ToUpper().Contains("MARKETINGOPERATIONS"))
            {
              
                    b_IsRestfullRequest = true;
                
            }

            #region Secure POST request from other domain

            // Only POSTs whose Referer names a host different from the request host are checked;
            // same-host posts and posts without a Referer skip this block.
            if (Request.HttpMethod.ToUpper() == "POST" && Request.UrlReferrer != null && Request.UrlReferrer.Host != "" && Request.Url.Host != Request.UrlReferrer.Host)
            {
                Matches = Regex.Matches(Request.UrlReferrer.Host.Trim(),
                    CrossDomainConfig.GetAllowDomainRegulareExpression(), RegexOptions.IgnoreCase);

                // With the wildcard policy the pattern is empty and matches at every position, so
                // Count is never zero and the post passes. With no policy the pattern matches only
                // hosts named NULL, so every other foreign referrer is refused.
                if (Matches.Count <= 0)
                {
                    RequestBody = ReadRequestBody(Request);
                    
                    // The empty message gives non-REST callers a bare 403, while REST callers
                    // still get the JSON body. The body is read only to detect the AJAX marker
                    // field.
                    WriteForbiddenResponse(CurrentApplication, (Regex.Matches(RequestBody, "__AJAX_TARGETCONTROL").Count > 0), "");
                }
            }

            #endregion

            #region Hard blocking of malicious characters.

            // The raw URL is scanned as sent, which catches "%00" before decoding turns it into a
            // null character.
            Matches = HardScanForMaliciousCharacters(Request.RawUrl, true);

            if (Matches.Count > 0)
            {
                RequestBody = ReadRequestBody(Request);
                WriteForbiddenResponse(CurrentApplication, (Regex.Matches(RequestBody, "__AJAX_TARGETCONTROL").Count > 0));
                return;
            }

            // The decoded URL catches percent-encoded tags. Both URL scans pass true, so the
            // stored body text is not consulted.
            Matches = HardScanForMaliciousCharacters(CurrentPath, true);

            if (Matches.Count > 0)
            {
                RequestBody = ReadRequestBody(Request);
                WriteForbiddenResponse(CurrentApplication, (Regex.Matches(RequestBody, "__AJAX_TARGETCONTROL").Count > 0));
                return;
            }

            #endregion

            // Requests to Upload.axd skip all body checks, but only after the URL checks above
            // have run.
            if (Request.Path.EndsWith("Upload.axd", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            // This call also refreshes the stored encoded body that the hard body scans below fall
            // back to.
            RequestBody = ReadRequestBody(Request);

            if (string.IsNullOrEmpty(RequestBody))
            {
                return;
            }

            // Example: "multipart/form-data; boundary=xyz" becomes the exact case label. Other
            // types, such as form-urlencoded, fall to the default branch.
            if (Request.ContentType.ToLower().IndexOf("multipart/form-data") >= 0)
            {
                _requestContentType = "multipart/form-data";
            }


            #region Validate User Input (Soft Blocking of malicious characters).
            switch (_requestContentType)
            {
                case "multipart/form-data":
                    // Multipart bodies get only the soft scan, which looks for script or applet
                    // tags and "javascript:".
                    Matches = SoftScanForMaliciousCharacters(RequestBody);

                    if (Matches.Count > 0)
                    {
                        WriteForbiddenResponse(CurrentApplication, (Regex.Matches(RequestBody, "__AJAX_TARGETCONTROL").Count > 0));
                        return;
                    }
                    break;

                default:
                    #region Hard blocking of malicious characters.
                    // The hard scan of the whole decoded body counts every match, including
                    // matches inside rich-text editor fields, which may hold markup such as style
                    // or iframe tags.
                    Matches = HardScanForMaliciousCharacters(RequestBody, false);

                    int ExceptionMatches = 0;
                    if (Matches.Count > 0)
                    {
                        // Only form keys ending in RTEDITOR or CK_EDITOR, in any case, are treated
                        // as editor fields.
                        IEnumerable<string> RTEditorKeys = from key in Request.Form.AllKeys
                                                           where key.EndsWith("RTEDITOR", StringComparison.OrdinalIgnoreCase) || key.EndsWith("CK_EDITOR", StringComparison.OrdinalIgnoreCase)
                                                           select key;

                        foreach (var keyItem in RTEditorKeys)
                        {
                            if (!string.IsNullOrEmpty(Request.Form[keyItem]))
                            {
                                // Editor content is still refused outright if it holds a script or
                                // applet tag or "javascript:".
                                MatchCollection SoftMatches = SoftScanForMaliciousCharacters(Request.Form[keyItem]);

                                if (SoftMatches.Count > 0)
                                {
                                    WriteForbiddenResponse(CurrentApplication, (Regex.Matches(RequestBody, "__AJAX_TARGETCONTROL").Count > 0));
                                    return;
                                }

                                // Hard matches inside editor fields are tallied as tolerated
                                // matches.
                                MatchCollection Matches1 = HardScanForMaliciousCharacters(Request.Form[keyItem], false);
                                ExceptionMatches = ExceptionMatches + Matches1.Count;

                            }
                        }

                        // Example: the body has 3 hard matches and the editor fields account for
                        // 2. Because 3 > 2, some match lies outside the editors and the request is
                        // refused; with 2 and 2 the request passes.
                        if (Matches.Count > ExceptionMatches)
                        {
                            WriteForbiddenResponse(CurrentApplication, (Regex.Matches(RequestBody, "__AJAX_TARGETCONTROL").Count > 0));
                            return;
                        }
                    }
                    #endregion
                    break;
            }
            #endregion
        }


       
        /// <summary>
        /// Runs after the handler is chosen, so CurrentHandler is available for the type check.
        /// </summary>
        void OnPostMapRequestHandler(object sender, EventArgs e)
        {
            HttpRequest d_Request = ((HttpApplication)sender).Request;
            HttpContext d_HttpContextObj = ((HttpApplication)sender).Context;

            // Only GET requests for .aspx paths get the script, so it is emitted when a page is
            // first rendered.
            if (d_Request.HttpMethod.ToUpper() == "GET" && d_Request.Path.ToUpper().EndsWith("ASPX"))
            {

                // Continues only when the handler's grandparent type is System.Web.UI.Page, as for
                // a compiled page whose code-behind class derives directly from Page; handlers
                // with a different chain are skipped.
                if ((HttpContext.Current.CurrentHandler.GetType() != null) && (HttpContext.Current.CurrentHandler.GetType().BaseType != null) && (HttpContext.Current.CurrentHandler.GetType().BaseType.BaseType != null) && (HttpContext.Current.CurrentHandler.GetType().BaseType.BaseType.ToString().ToUpper() != "SYSTEM.WEB.UI.PAGE"))
                {
                    return;
                }
                // The cast still guards against handlers that are not pages.
                Page aspxPage = HttpContext.Current.CurrentHandler as Page;

                if (aspxPage != null)
                {
                    StringBuilder ScriptBuilder = new StringBuilder(1024);

                    // The script replaces __doPostBack so that every postback first checks text,
                    // textarea and password inputs and the CKEDITOR instances of RTEDITOR fields.
                    // When a check fails it calls ShowAlert and stops the submit.
                    ScriptBuilder.Append("<script type='text/javascript'>");

                    // Text inputs refuse "%0" and "%1" sequences, password inputs refuse "%"
                    // followed by any digit, and editor content uses the narrower script/applet
                    // rule that the server-side soft scan also applies.
                    ScriptBuilder.Append(@" function __doPostBack(eventTarget, eventArgument) 
                                {
                                    var InputElements = document.forms[0].elements; //document.getElementsByTagName('INPUT');
                                    for(var i= 0; i < InputElements.length; i++)
                                    {
                                            switch (InputElements[i].type)
	                                        {
                                                case 'text':
		                                        case 'textarea':
                                                    if (InputElements[i].name.toUpperCase().indexOf('RTEDITOR') <= -1) {
                                                        if (IsXSSPresent(InputElements[i].value) == false){
                                                            if (IsPercentDigitPresent(InputElements[i].value)) {
		                                                       InputElements[i].focus();
		                                                       return;
		                                                   }
                                                        }
                                                        else
                                                        {
                                                            InputElements[i].focus();
	                                                        return;
                                                        }
                                                    }
                                                    else if (InputElements[i].name.toUpperCase().indexOf('RTEDITOR') > -1) 
                                                    {
                                                        var cntrlName   = InputElements[i].id;
                                                        var oEditor     = CKEDITOR.instances[cntrlName];
                                                        if (oEditor != null) 
                                                        {
                                                            ItemValue = oEditor.getData();
                                                            if (IsXSSPresentInRichTextEditor(ItemValue)) 
                                                            {
                                                                return;
                                                            }
                                                            else 
                                                            {
                                                                if (IsPercentDigitPresentInRichTextEditor(ItemValue)) {
                                                                    return;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    break;

                                                case 'password':
                                                    if (InputElements[i].name.toUpperCase().indexOf('RTEDITOR') <= -1) {
                                                        if (IsXSSPresent(InputElements[i].value) == false){
                                                            if (IsPercentDigitPresentForPassword(InputElements[i].value)) {
		                                                       InputElements[i].focus();
		                                                       return;
		                                                   }
                                                        }
                                                        else
                                                        {
                                                            InputElements[i].focus();
	                                                        return;
                                                        }
                                                    }
                                                    else if (InputElements[i].name.toUpperCase().indexOf('RTEDITOR') > -1) 
                                                    {
                                                        var cntrlName   = InputElements[i].id;
                                                        var oEditor     = CKEDITOR.instances[cntrlName];
                                                        if (oEditor != null) 
                                                        {
                                                            ItemValue = oEditor.getData();
                                                            if (IsXSSPresentInRichTextEditor(ItemValue)) 
                                                            {
                                                                return;
                                                            }
                                                            else 
                                                            {
                                                                if (IsPercentDigitPresentInRichTextEditor(ItemValue)) {
                                                                    return;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    break;

                                                default:
                                                    if (InputElements[i].name.toUpperCase().indexOf('RTEDITOR') > -1) 
                                                    {
                                                        var cntrlName   = InputElements[i].id;
                                                        var oEditor     = CKEDITOR.instances[cntrlName];
                                                        if (oEditor != null)
                                                        {
                                                            ItemValue = oEditor.getData();
                                                            if (IsXSSPresentInRichTextEditor(ItemValue)) 
                                                            {
                                                                return;
                                                            }
                                                            else
                                                            {
                                                                if (IsPercentDigitPresentInRichTextEditor(ItemValue)) {
                                                                    return;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    break;
                                            }
                                    }
                                    document.forms[0].__EVENTTARGET.value = eventTarget;
                                    document.forms[0].__EVENTARGUMENT.value = eventArgument;
                                    document.forms[0].submit();
                                }

                                function IsXSSPresent(InputString)
                                {
                                    var Reg_Exp = new RegExp('(<\s*(script|object|applet|embed|form|body|frame|frameset|html|iframe|img|style|layer|link|ilayer|meta)\s*.*>)|javascript\s*:', 'i');
                                    var flag;
                                    flag = Reg_Exp.exec(InputString);
                                    if (flag != null)
                                    {
                                        ShowAlert('Alert_Common_MaliciousInput');
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }

                                function IsPercentDigitPresent(InputString)
                                {
                                    var Reg_Exp = new RegExp('(<\s*(script|object|applet|embed|form|body|frame|frameset|html|iframe|img|style|layer|link|ilayer|meta)\s*.*>)|javascript\s*:|%00|%[0-1]', 'i');
                                    var flag;
                                    flag = Reg_Exp.exec(InputString);
                                    if (flag != null) {
                                        ShowAlert('Alert_Common_IncorrectInput');
                                        return true;
                                    }
                                    else {
                                        return false;
                                    }
                                }

                                function IsPercentDigitPresentForPassword(InputString)
                                {
                                    var Reg_Exp = new RegExp('(<\s*(script|object|applet|embed|form|body|frame|frameset|html|iframe|img|style|layer|link|ilayer|meta)\s*.*>)|javascript\s*:|%00|%[0-9]', 'i');
                                    var flag;
                                    flag = Reg_Exp.exec(InputString);
                                    if (flag != null) {
                                        ShowAlert('Alert_Common_IncorrectInputForPassword');
                                        return true;
                                    }
                                    else {
                                        return false;
                                    }
                                }

                                function IsXSSPresentInRichTextEditor(InputString) 
                                {
                                    var Reg_Exp = new RegExp('(<\s*(script|applet)\s*.*>)|javascript\s*:', 'i');
                                    var flag;
                                    flag = Reg_Exp.exec(InputString);
                                    if (flag != null) 
                                    {                                            
                                        ShowAlert('Alert_Common_MaliciousInput');
                                        return true;
                                    }
                                    else 
                                    {
                                        return false;
                                    }
                                }

                                function IsPercentDigitPresentInRichTextEditor(InputString) 
                                {
                                    var Reg_Exp = new RegExp('(<\s*(script|applet)\s*.*>)|javascript\s*:|%00|%[0-1]', 'i');
                                    var flag;
                                    flag = Reg_Exp.exec(InputString);
                                    if (flag != null) {
                                        AjaxInvalidInputDataFlag = true;
                                        ShowAlert('Alert_Common_IncorrectInput');
                                        return true;
                                    }
                                    else {
                                        return false;
                                    }
                                }
                                ");

                    ScriptBuilder.Append("</script>");

                    // The fixed type and key pair means the block is registered at most once per
                    // page.
                    aspxPage.ClientScript.RegisterClientScriptBlock(typeof(string), "InjectJavaScript", ScriptBuilder.ToString());
                }

            }
        }

        /// <summary>
        /// Turns off client and proxy caching after the handler has run, so responses for the
        /// listed pages are fetched fresh each time.
        /// </summary>
        void OnPostRequestExecuteHandler(object sender, EventArgs e)
        {
            HttpRequest d_Request = ((HttpApplication)sender).Request;
            HttpResponse d_Response = ((HttpApplication)sender).Response;

            // For Default.aspx only AJAX postbacks get the no-cache headers; these are recognized
            // by the __AJAX_TARGETCONTROL field in the body, and the method returns early for
            // them.
            if (d_Request.CurrentExecutionFilePath.ToUpper().EndsWith("DEFAULT.ASPX"))
            {
                if (d_Request.HttpMethod == "POST")
                {
                    // Reading the body again also overwrites the stored encoded body.
                    if (Regex.Matches(ReadRequestBody(d_Request), "__AJAX_TARGETCONTROL").Count > 0)
                    {

                        d_Response.Cache.SetCacheability(HttpCacheability.NoCache);
                        d_Response.Cache.AppendCacheExtension("no-store, must-revalidate");

                        return;
                    }
                }
            }

            // Planner_PlanList.aspx gets the headers for both GET and POST.
            if (d_Request.CurrentExecutionFilePath.ToUpper().EndsWith("PLANNER_PLANLIST.ASPX"))
            {
                if (d_Request.HttpMethod == "GET" || d_Request.HttpMethod == "POST")
                {
                    d_Response.Cache.SetCacheability(HttpCacheability.NoCache);
                    d_Response.Cache.AppendCacheExtension("no-store, must-revalidate");
                }
            }

        }


        /// <summary>
        /// Checks for the existence of script-capable tags, 'javascript:' and %00 in the passed string.
        /// </summary>
        /// <param name="Content">String to be checked for malicious characters</param>
        /// <param name="IsScanForUrl">True when scanning a URL; otherwise the encoded request body is checked as well</param>
        /// <returns>Returns matched characters</returns>
        private MatchCollection HardScanForMaliciousCharacters(string Content, bool IsScanForUrl)
        {
            MatchCollection Matches;
            string ContentPattern = null;
            // A tag name must be followed by whitespace, ">" or "/>". So "<iframe src=x>" and
            // "<form>" match, but "<formula" does not.
            ContentPattern = @"(<\s*(script|object|applet|embed|form|body|frame|frameset|html|iframe|style|layer|link|ilayer)(\s|>|\s*/>))|javascript\s*:|%00";
            Matches = Regex.Matches(Content, ContentPattern, RegexOptions.IgnoreCase);

            // When a body scan finds no direct match, the stored undecoded body is tried, which
            // catches text that URL decoding changed. This stage scans the whole body, not only
            // Content.
            if (!IsScanForUrl && Matches.Count == 0)
            {
                Matches = Regex.Matches(str_RequestBodyEncoded, ContentPattern, RegexOptions.IgnoreCase);
            }
            // As a last stage, HTML entities are decoded, so "&lt;script&gt;" is seen as
            // "<script>". The first non-empty collection is returned, so counts always come from a
            // single stage.
            if (Matches.Count == 0)
            {
                Matches = Regex.Matches(HttpUtility.HtmlDecode(Content), ContentPattern, RegexOptions.IgnoreCase);
            }

            return Matches;
        }

        /// <summary>
        /// Checks for the existence of script or applet tags and 'javascript:' in the passed string.
        /// </summary>
        /// <param name="Content">String to be checked for malicious characters</param>
        /// <returns>Returns matched characters</returns>
        private MatchCollection SoftScanForMaliciousCharacters(string Content)
        {
            // "." matches any character except a newline, so an opening script or applet tag must
            // reach a ">" on the same line. Whitespace is allowed before the colon, as in
            // "javascript :".
            MatchCollection Matches= Regex.Matches(Content, @"(<\s*(script|applet)\s*.*>)|javascript\s*:", RegexOptions.IgnoreCase);

            if (Matches.Count == 0)
            {
                // As in the hard scan, entity-encoded markup is checked on a second pass.
                Matches = Regex.Matches(HttpUtility.HtmlDecode(Content), @"(<\s*(script|applet)\s*.*>)|javascript\s*:", RegexOptions.IgnoreCase);
            }

            return Matches;
        }

        /// <summary>
        /// Supplies the default message used for hard and soft scan failures.
        /// </summary>
        private void WriteForbiddenResponse(HttpApplication CurrentApplication, bool IsAJaxPage)
        {
            WriteForbiddenResponse(CurrentApplication, IsAJaxPage, "Malicious characters found in request");
        }
        /// <summary>
        /// Returns a Malicious character detected response to the client
        /// </summary>
        /// <param name="CurrentApplication">HttpApplication</param>
        /// <param name="IsAJaxPage">Responds with javascript page alert if true, malicious character alert page otherwise</param>
        private void WriteForbiddenResponse(HttpApplication CurrentApplication, bool IsAJaxPage, string Message)
        {
            // Clearing first drops anything already buffered, so only the 403 content is sent.
            CurrentApplication.Response.Clear();
            // 403 forbidden Error code
            CurrentApplication.Response.StatusCode = 403;
            StringBuilder ResponseMessage = null;
            
            // add the REST API response body for 403 response
            if ( b_IsRestfullRequest)
            {
                 // The JSON replaces whatever message was passed, so REST callers always get a
                 // body, even from the cross-domain check. Its httpStatusCode reads "403".
                 ResponseMessage = new StringBuilder();
                 ResponseMessage.Append("{\n" + "\"httpStatusCode\":\"" + CurrentApplication.Response.StatusCode + "\",\n");
                 ResponseMessage.Append("\"details\":[],\n");
                 ResponseMessage.Append("\"links\":[],\n");
                 ResponseMessage.Append("\"message\":\"Malicious characters found in request\",\n");
                 ResponseMessage.Append("\"remediation\":null,\n");
                 ResponseMessage.Append("\"version\":" + 1 + "\n}");

                Message = ResponseMessage.ToString();
                CurrentApplication.Response.ContentType = "application/vnd.garretra.error+json";
                
            }
                      
            // With an empty message, as from the cross-domain check on a non-REST request, only
            // the status code is set and no body is written.
            if (!string.IsNullOrEmpty(Message))
            {
                CurrentApplication.Response.Status = "403 Forbidden";
                // AJAX postbacks get the message wrapped in a form and an AL_EXE_JAVAS element
                // whose script clears the document and writes the message inside a single-quoted
                // string.
                if (IsAJaxPage && CurrentApplication.Request.RequestType.ToUpper() == "POST")
                {
                    CurrentApplication.Response.Write("<form><AL_EXE_JAVAS>document.clear(); document.write('" + Message + "');</AL_EXE_JAVAS></form>");
                }
                else
                {
                    CurrentApplication.Response.Write(Message);
                }
            }

            // Ends the request here, so the page handler and later handler events do not run for a
            // blocked request.
            CurrentApplication.Response.End();
                
        }

        /// <summary>
        /// Read the complete Request Body.
        /// </summary>
        /// <param name="RequestObj">Requesting references</param>
        /// <returns>Returns the complete request body as string.</returns>
        private string ReadRequestBody(HttpRequest RequestObj)
        {
            string Content = "";

            // The buffer is sized to the whole stream, so the entire body is held in memory at
            // once.
            Byte[] FileContent = new Byte[RequestObj.InputStream.Length];
            // The stream is rewound afterwards because this method runs several times per request,
            // and Request.Form and later reads still need the full body.
            RequestObj.InputStream.Read(FileContent, 0, FileContent.Length);
            // Reset position to orginal
            RequestObj.InputStream.Position = 0;
            // Read encoding scheme from content
            Encoding Enc = System.Text.Encoding.GetEncoding(RequestObj.ContentEncoding.CodePage);

            // The body is stored before decoding for the hard scan fallback. Example:
            // "a=%3Cb%3E+c" is kept as is and returned as "a=<b> c".
            str_RequestBodyEncoded = Enc.GetString(FileContent);
            Content = HttpUtility.UrlDecode(str_RequestBodyEncoded);

            return Content;
        }
    }
}
