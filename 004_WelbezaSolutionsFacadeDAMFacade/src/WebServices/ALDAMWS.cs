// SOAP client proxy of the DAM web service (ALServices/ALDAMWS.asmx), in the generated style. Callers set its
// Url from BaseFacade.GetWebServiceURL("ALDAMWS") and its ALServiceHeaderValue from the session.
namespace Welbeza.WebServices.ALDAMWS {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ALDAMWSSoap", Namespace="http://tempuri.org/")]
    public partial class ALDAMWS : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// Holds the header until a caller assigns ALServiceHeaderValue; the same instance goes out
        /// with every call made through this proxy object.
        /// </summary>
        private ALServiceHeader aLServiceHeaderValueField;

        /// <summary>
        /// Sets no Url or header, so the caller must assign both before the first call.
        /// </summary>
        public ALDAMWS() {
        }

        /// <summary>
        /// Every SoapHeaderAttribute below names this member as a string, and the framework finds
        /// it by that name at call time, so renaming it means changing all of them.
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
        /// The header attribute sends ALServiceHeaderValue with the request. Literal wrapped style
        /// puts each parameter as a child element of one wrapper element named after the method, in
        /// the namespace given here.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SetSectionConfiguration", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SetSectionConfiguration(ulong SectionID, string ConfigurationXml, DAM_AssetDescriptorLevel Level) {
            // The argument array must follow the order of the service's message parts. Level
            // travels as its member name, e.g. AT_ASSET_LEVEL, not its number.
            object[] results = this.Invoke("SetSectionConfiguration", new object[] {
                        SectionID,
                        ConfigurationXml,
                        Level});
            // results[0] always holds the method's string return value; in every method here, any
            // ref values follow from results[1] in declaration order.
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/PasteSelectedContentsFromCartForSection", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string PasteSelectedContentsFromCartForSection(ulong SectionID, ref string SelectedCartContentsXML, bool ValidationRequired, ref bool PartialCopyMovePossible) {
            // The ref parameters are sent with their current values, and the service sends both
            // back along with the result.
            object[] results = this.Invoke("PasteSelectedContentsFromCartForSection", new object[] {
                        SectionID,
                        SelectedCartContentsXML,
                        ValidationRequired,
                        PartialCopyMovePossible});
            // The ref values are overwritten only after Invoke returns; if it throws a
            // SoapException or a transport error, the caller's variables keep their old values.
            SelectedCartContentsXML = ((string)(results[1]));
            PartialCopyMovePossible = ((bool)(results[2]));
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/PasteFromCartForSection", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string PasteFromCartForSection(ulong SectionID) {
            // Only the section ID goes in the body; whatever else the service needs must come from
            // the header.
            object[] results = this.Invoke("PasteFromCartForSection", new object[] {
                        SectionID});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/MoveSections", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string MoveSections(ulong TargetSectionID, string InputXml) {
            // InputXml is only sent; the single string result is all that comes back.
            object[] results = this.Invoke("MoveSections", new object[] {
                        TargetSectionID,
                        InputXml});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetMaxAccessRight", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetMaxAccessRight(ulong SectionID, ref string AccessRights) {
            // AccessRights is sent as given and replaced by the service's reply at results[1].
            object[] results = this.Invoke("GetMaxAccessRight", new object[] {
                        SectionID,
                        AccessRights});
            AccessRights = ((string)(results[1]));
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SetAccessRights", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SetAccessRights(ulong SectionID, string OwnerID, ulong SecurityPolicyID, DAM_SecurityPolicyLevel Level) {
            // OwnerID travels as a string while both IDs are ulong, and Level is written by name,
            // e.g. SECTION or ASSET.
            object[] results = this.Invoke("SetAccessRights", new object[] {
                        SectionID,
                        OwnerID,
                        SecurityPolicyID,
                        Level});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RestoreSections", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RestoreSections(string InputXml) {
            // A single XML string in, a single string result out, with nothing written back to the
            // caller.
            object[] results = this.Invoke("RestoreSections", new object[] {
                        InputXml});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/MoveFromCart", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string MoveFromCart(ulong TargetSectionID, ref int CartContentCount) {
            // CartContentCount is sent and then replaced by the int at results[1].
            object[] results = this.Invoke("MoveFromCart", new object[] {
                        TargetSectionID,
                        CartContentCount});
            CartContentCount = ((int)(results[1]));
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SelectiveMoveFromCart", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SelectiveMoveFromCart(ulong TargetSectionID, ref string SelectedContentsXML, bool ValidationRequired, ref bool PartialCopyMovePossible, ref int CartContentCount) {
            // Of the five values sent, TargetSectionID and ValidationRequired are in-only, and the
            // other three come back in results[1] to results[3] in parameter order.
            object[] results = this.Invoke("SelectiveMoveFromCart", new object[] {
                        TargetSectionID,
                        SelectedContentsXML,
                        ValidationRequired,
                        PartialCopyMovePossible,
                        CartContentCount});
            // These three casts depend on that order; adding a ref parameter to the service shifts
            // every index after it.
            SelectedContentsXML = ((string)(results[1]));
            PartialCopyMovePossible = ((bool)(results[2]));
            CartContentCount = ((int)(results[3]));
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetMaxAccessRightEx", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetMaxAccessRightEx(string SectionIDListXML, ref string AccessRightXML) {
            // Takes a list of section IDs as XML instead of one ulong, and answers with
            // AccessRightXML at results[1].
            object[] results = this.Invoke("GetMaxAccessRightEx", new object[] {
                        SectionIDListXML,
                        AccessRightXML});
            AccessRightXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IsAccessAllowed", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string IsAccessAllowed(ulong SectionID, string RequestedAccessRight, ref bool RequestedAccessRightGranted) {
            // The incoming value of RequestedAccessRightGranted is sent too, and the caller should
            // read it only after a call that did not throw.
            object[] results = this.Invoke("IsAccessAllowed", new object[] {
                        SectionID,
                        RequestedAccessRight,
                        RequestedAccessRightGranted});
            RequestedAccessRightGranted = ((bool)(results[1]));
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteSections", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteSections(string InputXml, string RecycleBinXml) {
            // Both XML strings are only sent, and nothing is copied back.
            object[] results = this.Invoke("DeleteSections", new object[] {
                        InputXml,
                        RecycleBinXml});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/MarkSectionForDelete", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string MarkSectionForDelete(string InputXml) {
            // A one-string call that returns only the service's result string.
            object[] results = this.Invoke("MarkSectionForDelete", new object[] {
                        InputXml});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateSection", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateSection(ref string InputXml) {
            // After the call, the caller's InputXml holds the service's reply from results[1]
            // instead of what was sent.
            object[] results = this.Invoke("CreateSection", new object[] {
                        InputXml});
            InputXml = ((string)(results[1]));
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateSection", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateSection(string InputXml) {
            // UpdateSection, like UpdateSortOrder below, sends one XML string and writes nothing
            // back.
            object[] results = this.Invoke("UpdateSection", new object[] {
                        InputXml});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateSortOrder", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateSortOrder(string InputXml) {
            object[] results = this.Invoke("UpdateSortOrder", new object[] {
                        InputXml});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetMaxAccessRightBySectionPath", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetMaxAccessRightBySectionPath(string SectionPath, ref string AccessRight, ref bool IsDeleted) {
            // Two values come back: AccessRight at results[1] and IsDeleted at results[2].
            object[] results = this.Invoke("GetMaxAccessRightBySectionPath", new object[] {
                        SectionPath,
                        AccessRight,
                        IsDeleted});
            AccessRight = ((string)(results[1]));
            IsDeleted = ((bool)(results[2]));
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetAccessRight", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAccessRight(ulong SectionID, bool SkipAdminCheck, ref string AccessRights) {
            // SkipAdminCheck is only sent; AccessRights is replaced by results[1].
            object[] results = this.Invoke("GetAccessRight", new object[] {
                        SectionID,
                        SkipAdminCheck,
                        AccessRights});
            AccessRights = ((string)(results[1]));
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateSecurityPolicy", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateSecurityPolicy(ref string InputXML) {
            // Like CreateSection, InputXML is replaced by the reply at results[1], so callers that
            // need the sent text must keep their own copy.
            object[] results = this.Invoke("CreateSecurityPolicy", new object[] {
                        InputXML});
            InputXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateSecurityPolicy", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateSecurityPolicy(string InputXML) {
            // Update and delete of a policy, unlike create, send their XML without reading
            // anything back.
            object[] results = this.Invoke("UpdateSecurityPolicy", new object[] {
                        InputXML});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteSecurityPolicy", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteSecurityPolicy(string InputXML) {
            // Returns the service's result string unchanged.
            object[] results = this.Invoke("DeleteSecurityPolicy", new object[] {
                        InputXML});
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
        /// Serialized as the SessionID element of the header, an unsigned 64-bit value, so a
        /// negative value cannot be carried.
        /// </summary>
        private ulong sessionIDField;

        private ulong userIDField;

        /// <summary>
        /// Language and TenantName are strings, and a null value is left out of the serialized
        /// header.
        /// </summary>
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

    /// <summary>
    /// XmlSerializer writes and reads these members by name, so a rename changes the wire value;
    /// the service must know every name that is sent.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum DAM_AssetDescriptorLevel {

        NOT_AT_ASSET_LEVEL,

        AT_ASSET_LEVEL,
    }

    /// <summary>
    /// Used only by SetAccessRights; the names go on the wire exactly as written.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum DAM_SecurityPolicyLevel {

        SECTION,

        DOWNLOAD_URL_VALIDATION,

        ASSET,
    }
}
