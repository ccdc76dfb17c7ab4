// SOAP client proxy of the search web service (ALSearchWS.asmx), in the generated style. The Url is set by the
// callers from GetWebServiceURL("ALSearchWS").
namespace Welbeza.WebServices.ALSearchWS {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SearchSoap", Namespace="http://tempuri.org/")]
    public partial class Search : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// Backing field of the SOAP header. It stays null until a caller assigns
        /// ALServiceHeaderValue. All three web methods name that property, so whatever it holds
        /// when a call starts is used for that call.
        /// </summary>
        private ALServiceHeader aLServiceHeaderValueField;

        public Search() {
        }

        /// <summary>
        /// The SoapHeader attributes on the methods below find this property by its name, so
        /// renaming it means changing the string in each of them too.
        /// </summary>
        public ALServiceHeader ALServiceHeaderValue {
            get {
                return this.aLServiceHeaderValueField;
            }
            set {
                this.aLServiceHeaderValueField = value;
            }
        }

        /// <summary>
        /// Invoke finds the web method by the name passed, here "GetHierarchialData", and writes a
        /// document/literal wrapped request whose child elements carry the parameter names. It
        /// returns the reply's parts as an object array, with the return value at index 0 and the
        /// ref parameter after it at index 1. OutputXML is a ref parameter, so its incoming value
        /// is sent in the request too. A SOAP fault or a transport failure is thrown from Invoke as
        /// an exception instead of coming back as a return value.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetHierarchialData", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetHierarchialData(string InputXML, ref string OutputXML) {
            object[] results = this.Invoke("GetHierarchialData", new object[] {
                        InputXML,
                        OutputXML});
            // The value from the reply replaces the caller's OutputXML. The element names on the
            // wire come from the C# parameter names, so renaming InputXML or OutputXML breaks the
            // match with the service.
            OutputXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// This has the same shape as GetHierarchialData. Only the SOAP action, the wrapper element
        /// and the method name string given to Invoke differ, and those three must stay in step
        /// with each other.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetHierarchialDataEx", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetHierarchialDataEx(string InputXML, ref string OutputXML) {
            object[] results = this.Invoke("GetHierarchialDataEx", new object[] {
                        InputXML,
                        OutputXML});
            OutputXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// This follows the same pattern. InputXML and the current OutputXML go out, results[1]
        /// becomes the new OutputXML, and results[0] is the string returned to the caller.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DoSearch", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DoSearch(string InputXML, ref string OutputXML) {
            object[] results = this.Invoke("DoSearch", new object[] {
                        InputXML,
                        OutputXML});
            OutputXML = ((string)(results[1]));
            return ((string)(results[0]));
        }
    }

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/", IsNullable=false)]
    public partial class ALServiceHeader : System.Web.Services.Protocols.SoapHeader {

        /// <summary>
        /// The header is serialized as an ALServiceHeader element in the tempuri.org namespace,
        /// with SessionID, UserID, Language and TenantName children. The ulong members start at 0
        /// and the strings at null until they are set. This type is distinct from the same-named
        /// header in the SolreVo namespace, so one instance can't be assigned to both proxies.
        /// </summary>
        private ulong sessionIDField;

        private ulong userIDField;

        private string languageField;

        private string tenantNameField;

        public ulong SessionID {
            get {
                return this.sessionIDField;
            }
            set {
                this.sessionIDField = value;
            }
        }

        public ulong UserID {
            get {
                return this.userIDField;
            }
            set {
                this.userIDField = value;
            }
        }

        public string Language {
            get {
                return this.languageField;
            }
            set {
                this.languageField = value;
            }
        }

        public string TenantName {
            get {
                return this.tenantNameField;
            }
            set {
                this.tenantNameField = value;
            }
        }
    }
}
