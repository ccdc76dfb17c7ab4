// SOAP header class of the report web service (ALReportWS), in the generated style; no web method of the
// service is called by the program, so the proxy holds the header only.
namespace Welbeza.WebServices.ALReportWS {
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/", IsNullable=false)]
    public partial class ALServiceHeader : System.Web.Services.Protocols.SoapHeader {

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
