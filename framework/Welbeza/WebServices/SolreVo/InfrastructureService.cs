// SOAP client proxy of the infrastructure web service (SolreVo.asmx), in the generated style. Parts add the web
// methods they call in their own pieces (InfrastructureService.<what it holds>.cs); the Url is set by the callers from
// ALCommon.GetWebServiceURL("SolreVo").
namespace Welbeza.WebServices.SolreVo {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="InfrastructureServiceSoap", Namespace="http://tempuri.org/")]
    public partial class InfrastructureService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// This single header object is shared by every web method of the partial class, including
        /// those declared in the other InfrastructureService files. Each method's SoapHeader
        /// attribute names the property below, so its value at call time is what that call uses.
        /// </summary>
        private ALServiceHeader aLServiceHeaderValueField;

        public InfrastructureService() {
        }

        /// <summary>
        /// The SoapHeader attributes look this property up by name, so a rename must be matched in
        /// the attribute strings of every part of the class.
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
        /// Value is an out parameter, so unlike the ref parameters of the other methods nothing is
        /// sent for it. The request carries only TenantName and XPath, and the reply array holds
        /// the return value at index 0 and Value at index 1. The parameter names double as the
        /// request's element names.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetTenantSetting", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetTenantSetting(string TenantName, string XPath, out string Value) {
            object[] results = this.Invoke("GetTenantSetting", new object[] {
                        TenantName,
                        XPath});
            Value = ((string)(results[1]));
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
        /// The header is serialized as the ALServiceHeader element of the tempuri.org namespace,
        /// with SessionID, UserID, Language and TenantName children. It is a separate type from the
        /// ALSearchWS header of the same shape, so a header built for one proxy can't be assigned
        /// to the other.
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
