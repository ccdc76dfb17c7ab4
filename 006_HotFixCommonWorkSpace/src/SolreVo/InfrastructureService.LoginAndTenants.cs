/*
 * A SOAP client section for an infrastructure service covering user impersonation, system login,
 * tenant listing, single-tenant XML and the shared drive path. Each call runs synchronously
 * through SoapHttpClientProtocol.Invoke, passing arguments in declaration order and sending the
 * ALServiceHeaderValue header. The returned array always holds the method's string result at index
 * 0, followed by each ref parameter in declaration order. A private helper decides whether a URL
 * points at a local high-port service.
 */
namespace HotFixCommonWorkSpace.SolreVo {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    #pragma warning disable

    public partial class InfrastructureService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ImpersonateUser", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ImpersonateUser(string UserName, string TenantName, string SystemSessionID, string ClientIP, string LoginType, string ApplicationName, ref ulong SessionID, ref string UserXML) {
            // SessionID and UserXML are sent as inputs as well, then overwritten from the
            // response, so a caller's values are replaced.
            object[] results = this.Invoke("ImpersonateUser", new object[] {
                        UserName,
                        TenantName,
                        SystemSessionID,
                        ClientIP,
                        LoginType,
                        ApplicationName,
                        SessionID,
                        UserXML});
            // Indexes 1 and 2 follow the ref parameter order; the unboxing cast to ulong throws if
            // the response carries another type.
            SessionID = ((ulong)(results[1]));
            UserXML = ((string)(results[2]));
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SystemConnect", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SystemConnect(string UserName, string Password, ref string SessionID) {
            // The caller's SessionID goes out with the request and the service's session id
            // replaces it from results[1].
            object[] results = this.Invoke("SystemConnect", new object[] {
                        UserName,
                        Password,
                        SessionID});
            SessionID = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetAllTenants", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAllTenants(ref string TenantXml) {
            // The incoming TenantXml is sent and then replaced wholesale by results[1]; the string
            // at index 0 is returned separately.
            object[] results = this.Invoke("GetAllTenants", new object[] {
                        TenantXml});
            TenantXml = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetTenantXml", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetTenantXml(string TenantName, ref string TenantXml) {
            // TenantName selects the tenant; TenantXml follows the same send-then-replace pattern
            // as GetAllTenants.
            object[] results = this.Invoke("GetTenantXml", new object[] {
                        TenantName,
                        TenantXml});
            TenantXml = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetWebServiceSharedDrivePath", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetWebServiceSharedDrivePath() {
            // No inputs, so an empty argument array is sent and only the string result at index 0
            // is read.
            object[] results = this.Invoke("GetWebServiceSharedDrivePath", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Returns true only for a localhost host on port 1024 or above; null or empty yields false
        /// without parsing. Example: a localhost URL on port 8080 gives true, while one on default
        /// port 80 gives false.
        /// </summary>
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            // System.Uri throws UriFormatException for a relative or malformed string, so the
            // method only returns a value for empty input or an absolute URL.
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}

#pragma warning restore
