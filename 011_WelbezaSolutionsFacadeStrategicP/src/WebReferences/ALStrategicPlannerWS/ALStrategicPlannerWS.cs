/*
 * Calls the strategic planner SOAP service for plans, marketing activities, estimates,
 * commitments, invoices, vendors, measurements, KPI types, sandboxes and user roles. Each public
 * method packs its inputs into an object array in parameter order and hands that array, with the
 * operation name, to SoapHttpClientProtocol.Invoke, which sends a wrapped document/literal request
 * and returns the response parts as an object array. Element 0 is always the method's string
 * result, and ref and out parameters are then filled from element 1 onward in declaration order.
 * Every operation also sends the ALServiceHeaderValue header, so both that header and Url must be
 * set on the instance before the first call.
 */
namespace Welbeza.WebServices.ALStrategicPlannerWS {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// SOAP client of the strategic planner web service (ALStrategicPlannerWS.asmx), in the style of a
    /// generated web reference. Url has no default: the facades set it from BaseFacade.GetWebServiceURL.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="ALStrategicPlannerWSSoap", Namespace="http://tempuri.org/")]
    public partial class ALStrategicPlannerWS : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// Backing store for the SOAP header; it stays null until the property is assigned.
        /// </summary>
        private ALServiceHeader aLServiceHeaderValueField;

        /// <summary>
        /// Sets neither Url nor the header, so a freshly built instance cannot yet reach the
        /// service.
        /// </summary>
        public ALStrategicPlannerWS() {
        }

        /// <summary>
        /// Every SoapHeaderAttribute in this class names this member, so the object assigned here
        /// is serialised into the header of each request; changing it between calls changes the
        /// identity sent on the next call.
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
        /// Sends one input and reads back only the string result in element 0.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/AbortBulkUpdates", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string AbortBulkUpdates(string SandboxXML) {
            // The operation name passed to Invoke has to match this C# method's name, because
            // Invoke looks up the method's SOAP attributes by that name; renaming one without the
            // other breaks the call.
            object[] results = this.Invoke("AbortBulkUpdates", new object[] {
                        SandboxXML});
            return ((string)(results[0]));
        }

        /// <summary>
        /// The ulong plan ID is written as an unsigned long element beside the sandbox XML; nothing
        /// comes back except the result string.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/AlignMarketingActivities", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string AlignMarketingActivities(string SandboxXML, ulong NextFiscalYearPlanID) {
            object[] results = this.Invoke("AlignMarketingActivities", new object[] {
                        SandboxXML,
                        NextFiscalYearPlanID});
            return ((string)(results[0]));
        }

        /// <summary>
        /// Both XML strings travel as input elements only; the caller's strings are never changed.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ApplyBulkChanges", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ApplyBulkChanges(string SandboxXML, string ConfigurationXML) {
            object[] results = this.Invoke("ApplyBulkChanges", new object[] {
                        SandboxXML,
                        ConfigurationXML});
            return ((string)(results[0]));
        }

        /// <summary>
        /// The IDs go as a single comma-separated string, so the caller does the joining, e.g.
        /// "12,15,40"; only element 0 is read.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ApplyNewRateCard", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ApplyNewRateCard(string CommaSeparatedWorkItemIDs) {
            object[] results = this.Invoke("ApplyNewRateCard", new object[] {
                        CommaSeparatedWorkItemIDs});
            return ((string)(results[0]));
        }

        /// <summary>
        /// Five inputs are sent in declaration order; in the wrapped literal style each becomes a
        /// child element named after its C# parameter, so renaming a parameter renames the element
        /// on the wire.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/AssociateProcessWithParent", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string AssociateProcessWithParent(string InputXML, string ParentProcessID, string ProcessID, string ListOfPredecessors, bool CalculateTimeLine) {
            object[] results = this.Invoke("AssociateProcessWithParent", new object[] {
                        InputXML,
                        ParentProcessID,
                        ProcessID,
                        ListOfPredecessors,
                        CalculateTimeLine});
            return ((string)(results[0]));
        }

        /// <summary>
        /// The parameter names, str_ prefixes included, become the element names of the request, so
        /// they must stay as the service expects.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/BatchUpdateMarketingActivityField", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string BatchUpdateMarketingActivityField(string str_MActivityIds, string str_FieldName, string str_ValueToUpdate) {
            object[] results = this.Invoke("BatchUpdateMarketingActivityField", new object[] {
                        str_MActivityIds,
                        str_FieldName,
                        str_ValueToUpdate});
            return ((string)(results[0]));
        }

        /// <summary>
        /// Two ref parameters: both are sent with their current values and both are replaced from
        /// the response.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CheckChildsObjectives", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CheckChildsObjectives(ref string MarketingActivityXML, ref int i_ObjectiveCount, string ParentEntity) {
            object[] results = this.Invoke("CheckChildsObjectives", new object[] {
                        MarketingActivityXML,
                        i_ObjectiveCount,
                        ParentEntity});
            // Element 1 is the first ref parameter in declaration order; the XML the caller sent
            // is overwritten with whatever the service returns here.
            MarketingActivityXML = ((string)(results[1]));
            // Element 2 is unboxed to int, so the caller's count is replaced, for example a 0 sent
            // becomes the 3 the service returns.
            i_ObjectiveCount = ((int)(results[2]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The audit text is ref, so the caller's current value is sent along with the three inputs
        /// and then replaced.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CloneUser", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CloneUser(string str_OldUserID, string str_NewUserID, string str_SearchXML, ref string str_AuditInfoCloneUser) {
            object[] results = this.Invoke("CloneUser", new object[] {
                        str_OldUserID,
                        str_NewUserID,
                        str_SearchXML,
                        str_AuditInfoCloneUser});
            // Only element 1 is read back because the audit string is the sole ref parameter; the
            // two user IDs and the search XML are never written back.
            str_AuditInfoCloneUser = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Two bool flags travel as xs:boolean elements with the three strings; nothing is written
        /// back into them.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CopyEstimates", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CopyEstimates(string str_UpdatedValuesXMLFilePath, string CommaSeparatedEstimateIDs, string str_EstimateIDListforNewRates, bool b_AutoEstimateNumber, bool b_AutoWorkitemNumber) {
            object[] results = this.Invoke("CopyEstimates", new object[] {
                        str_UpdatedValuesXMLFilePath,
                        CommaSeparatedEstimateIDs,
                        str_EstimateIDListforNewRates,
                        b_AutoEstimateNumber,
                        b_AutoWorkitemNumber});
            return ((string)(results[0]));
        }

        /// <summary>
        /// PlanInputXML sits in the middle of the parameter list, but it is still the first ref
        /// parameter, so its new value is in element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CopyPlan", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CopyPlan(ulong PlanID, ref string PlanInputXML, string strElementsToCopy) {
            object[] results = this.Invoke("CopyPlan", new object[] {
                        PlanID,
                        PlanInputXML,
                        strElementsToCopy});
            PlanInputXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The commitment XML is sent and then replaced by element 1, so the caller's variable
        /// holds the service's version afterwards, even if that is null.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateCommitment", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateCommitment(ref string CommitmentXML) {
            object[] results = this.Invoke("CreateCommitment", new object[] {
                        CommitmentXML});
            CommitmentXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Same ref round trip as CreateCommitment: the estimate XML goes out and is replaced by
        /// element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateEstimate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateEstimate(ref string EstimateXML) {
            object[] results = this.Invoke("CreateEstimate", new object[] {
                        EstimateXML});
            EstimateXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// All three inputs are plain strings sent by value; only the result string comes back.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateEstimateVersion", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateEstimateVersion(string EstimateID, string Comments, string EstimateStatus) {
            object[] results = this.Invoke("CreateEstimateVersion", new object[] {
                        EstimateID,
                        Comments,
                        EstimateStatus});
            return ((string)(results[0]));
        }

        /// <summary>
        /// The configuration XML is ref, so after the call it holds the text from element 1 instead
        /// of what was sent.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateForecastConfiguration", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateForecastConfiguration(ref string ForecastConfigurationXML) {
            object[] results = this.Invoke("CreateForecastConfiguration", new object[] {
                        ForecastConfigurationXML});
            ForecastConfigurationXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Only InvoiceXML is ref; strConfiguration is sent but never read back, so element 1
        /// belongs to InvoiceXML.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateInvoice", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateInvoice(ref string InvoiceXML, string strConfiguration) {
            object[] results = this.Invoke("CreateInvoice", new object[] {
                        InvoiceXML,
                        strConfiguration});
            InvoiceXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// A ref round trip on the KPI type XML through element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateKPIType", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateKPIType(ref string KPITypeXML) {
            object[] results = this.Invoke("CreateKPIType", new object[] {
                        KPITypeXML});
            KPITypeXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The marketing activity XML goes out and is replaced from element 1 of the response.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateMarketingActivity", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateMarketingActivity(ref string MarketingActivityXML) {
            object[] results = this.Invoke("CreateMarketingActivity", new object[] {
                        MarketingActivityXML});
            MarketingActivityXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// A ref round trip on the measurement type XML through element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateMeasurementType", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateMeasurementType(ref string MeasurementTypeXML) {
            object[] results = this.Invoke("CreateMeasurementType", new object[] {
                        MeasurementTypeXML});
            MeasurementTypeXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// This operation takes a collection XML and is separate from CreateMesurement below; each
        /// has its own operation name and action.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateMeasurements", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateMeasurements(ref string MeasurementCollectionXML) {
            object[] results = this.Invoke("CreateMeasurements", new object[] {
                        MeasurementCollectionXML});
            MeasurementCollectionXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// A separate operation from CreateMeasurements, with its own name string; its single ref
        /// XML is replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateMesurement", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateMesurement(ref string MesurementXML) {
            object[] results = this.Invoke("CreateMesurement", new object[] {
                        MesurementXML});
            MesurementXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The plan XML is sent and replaced by element 1, so the caller cannot compare it with
        /// what was sent unless a copy was kept beforehand.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreatePlan", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreatePlan(ref string PlanXML) {
            object[] results = this.Invoke("CreatePlan", new object[] {
                        PlanXML});
            PlanXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The two leading strings are inputs only; SandboxXML is the one ref parameter and so the
        /// only value read back, from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreatePlanSandboxForMultiYearActivities", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreatePlanSandboxForMultiYearActivities(string ConfigurationXML, string ParamXML, ref string SandboxXML) {
            object[] results = this.Invoke("CreatePlanSandboxForMultiYearActivities", new object[] {
                        ConfigurationXML,
                        ParamXML,
                        SandboxXML});
            SandboxXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// A ref round trip on the rate card item type XML through element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateRateCardItemType", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateRateCardItemType(ref string RateCardItemTypeXML) {
            object[] results = this.Invoke("CreateRateCardItemType", new object[] {
                        RateCardItemTypeXML});
            RateCardItemTypeXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The vendor XML goes out and is replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CreateVendor", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateVendor(ref string VendorXML) {
            object[] results = this.Invoke("CreateVendor", new object[] {
                        VendorXML});
            VendorXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The ulong commitment ID is the whole request; the reply is read only from element 0.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteCommitment", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteCommitment(ulong CommitmentID) {
            object[] results = this.Invoke("DeleteCommitment", new object[] {
                        CommitmentID});
            return ((string)(results[0]));
        }

        /// <summary>
        /// Deletes by a single ulong ID; compare DeleteEstimates, which takes several IDs in one
        /// string.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteEstimate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteEstimate(ulong EstimateID) {
            object[] results = this.Invoke("DeleteEstimate", new object[] {
                        EstimateID});
            return ((string)(results[0]));
        }

        /// <summary>
        /// Several IDs travel as one comma-separated string in a single element, e.g. "7,9".
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteEstimates", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteEstimates(string CommaSeparatedEstimateIDs) {
            object[] results = this.Invoke("DeleteEstimates", new object[] {
                        CommaSeparatedEstimateIDs});
            return ((string)(results[0]));
        }

        /// <summary>
        /// The forecast configuration ID is sent as a string, unlike the ulong IDs of most other
        /// delete operations.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteForecastConfiguration", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteForecastConfiguration(string ForecastConfigID) {
            object[] results = this.Invoke("DeleteForecastConfiguration", new object[] {
                        ForecastConfigID});
            return ((string)(results[0]));
        }

        /// <summary>
        /// A single ulong ID in, a single string result out.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteInvoice", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteInvoice(ulong InvoiceID) {
            object[] results = this.Invoke("DeleteInvoice", new object[] {
                        InvoiceID});
            return ((string)(results[0]));
        }

        /// <summary>
        /// The KPI type IDs are wrapped in an XML collection string rather than a comma list.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteKPITypes", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteKPITypes(string KPITypeIDCollectionXML) {
            object[] results = this.Invoke("DeleteKPITypes", new object[] {
                        KPITypeIDCollectionXML});
            return ((string)(results[0]));
        }

        /// <summary>
        /// A single ulong ID in, a single string result out.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteMarketingActivity", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteMarketingActivity(ulong MarketingActivityID) {
            object[] results = this.Invoke("DeleteMarketingActivity", new object[] {
                        MarketingActivityID});
            return ((string)(results[0]));
        }

        /// <summary>
        /// The ID list is one string element; this client does not check its format.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteMeasurementTypes", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteMeasurementTypes(string MeasurementTypeIDList) {
            object[] results = this.Invoke("DeleteMeasurementTypes", new object[] {
                        MeasurementTypeIDList});
            return ((string)(results[0]));
        }

        /// <summary>
        /// Takes the ID as a string, unlike the ulong IDs of most other delete operations.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteMesurement", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteMesurement(string MesurementID) {
            object[] results = this.Invoke("DeleteMesurement", new object[] {
                        MesurementID});
            return ((string)(results[0]));
        }

        /// <summary>
        /// Plural form of DeleteMesurement: one string carries the list of IDs.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteMesurements", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteMesurements(string MesurementIDList) {
            object[] results = this.Invoke("DeleteMesurements", new object[] {
                        MesurementIDList});
            return ((string)(results[0]));
        }

        /// <summary>
        /// A single ulong plan ID in, a single string result out.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeletePlan", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeletePlan(ulong PlanID) {
            object[] results = this.Invoke("DeletePlan", new object[] {
                        PlanID});
            return ((string)(results[0]));
        }

        /// <summary>
        /// A single ulong ID in, a single string result out.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteRateCardItemType", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteRateCardItemType(ulong RateCardItemTypeID) {
            object[] results = this.Invoke("DeleteRateCardItemType", new object[] {
                        RateCardItemTypeID});
            return ((string)(results[0]));
        }

        /// <summary>
        /// Out parameters are not placed in the request array; only the three inputs are sent.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteUserAtLowerLevel_ForMarketingActivity", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteUserAtLowerLevel_ForMarketingActivity(string str_UserList, string str_OperationName, string str_SearchXML, out string str_AuditInfo, out string[] arr_ModifiedActivities) {
            object[] results = this.Invoke("DeleteUserAtLowerLevel_ForMarketingActivity", new object[] {
                        str_UserList,
                        str_OperationName,
                        str_SearchXML});
            // Element 1 holds the audit text and element 2 the array, following the order of the
            // out parameters in the signature.
            str_AuditInfo = ((string)(results[1]));
            // The response array is cast straight to string[], so this typed array is what the
            // caller receives.
            arr_ModifiedActivities = ((string[])(results[2]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Six inputs are sent; the three out parameters come back in elements 1 to 3, in
        /// declaration order.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteUserAtLowerLevel_ForPlan", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteUserAtLowerLevel_ForPlan(string str_UserList, string str_OperationName, string str_SearchXML, bool b_DeleteAccessPlan, string DefaultAuthorList, string DefaultReaderList, out string str_NonDeletedUsers, out string str_AuditInfo, out string[] arr_ModifiedActivities) {
            object[] results = this.Invoke("DeleteUserAtLowerLevel_ForPlan", new object[] {
                        str_UserList,
                        str_OperationName,
                        str_SearchXML,
                        b_DeleteAccessPlan,
                        DefaultAuthorList,
                        DefaultReaderList});
            // Element 1 holds the non-deleted users because that out parameter is declared first.
            str_NonDeletedUsers = ((string)(results[1]));
            str_AuditInfo = ((string)(results[2]));
            // Element 3 holds the string array and element 0 remains the return value, so adding
            // or reordering out parameters would shift these indexes.
            arr_ModifiedActivities = ((string[])(results[3]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// A single ulong vendor ID in, a single string result out.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteVendor", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteVendor(ulong VendorID) {
            object[] results = this.Invoke("DeleteVendor", new object[] {
                        VendorID});
            return ((string)(results[0]));
        }

        /// <summary>
        /// Same shape as CreatePlanSandboxForMultiYearActivities: two inputs, with the sandbox XML
        /// sent and replaced through element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/EditBottomUpForPlan", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string EditBottomUpForPlan(string ConfigurationXML, string ParamXML, ref string SandboxXML) {
            object[] results = this.Invoke("EditBottomUpForPlan", new object[] {
                        ConfigurationXML,
                        ParamXML,
                        SandboxXML});
            SandboxXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The search XML is input only; the output XML is ref, so it is sent with its current
        /// value and replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/FetchUserRolesOfUserOnPlan", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string FetchUserRolesOfUserOnPlan(string str_SearchXML, ref string str_OutputXML) {
            object[] results = this.Invoke("FetchUserRolesOfUserOnPlan", new object[] {
                        str_SearchXML,
                        str_OutputXML});
            str_OutputXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The mode and filter strings are inputs; SearchOutputXML is ref, so the caller must
        /// assign it first and then receives the new value from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetActualsJobs", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetActualsJobs(string str_Mode, string FilterListXML, ref string SearchOutputXML) {
            object[] results = this.Invoke("GetActualsJobs", new object[] {
                        str_Mode,
                        FilterListXML,
                        SearchOutputXML});
            SearchOutputXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The list is an out parameter, so it is not sent; it is filled from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetAllMeasurementTypes", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAllMeasurementTypes(string FieldCollectionXML, out string MeasurementTypeList) {
            object[] results = this.Invoke("GetAllMeasurementTypes", new object[] {
                        FieldCollectionXML});
            MeasurementTypeList = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// ApprovalTypeList is ref, not out, so whatever the caller holds is sent and then replaced
        /// by element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetApprovalTypes", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetApprovalTypes(string PackageName, ref string ApprovalTypeList) {
            object[] results = this.Invoke("GetApprovalTypes", new object[] {
                        PackageName,
                        ApprovalTypeList});
            ApprovalTypeList = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The ulong ID and two XML strings are sent; the details come back as an out value in
        /// element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetCommitment", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetCommitment(ulong SourceEntityID, string CommitmentAttributesXML, string AssociationListXML, out string ReturnCommitmentDetailsXML) {
            object[] results = this.Invoke("GetCommitment", new object[] {
                        SourceEntityID,
                        CommitmentAttributesXML,
                        AssociationListXML});
            ReturnCommitmentDetailsXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The filter goes out and the commitment XML comes back through an out parameter in
        /// element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetCommitmentEx", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetCommitmentEx(string FilterXML, out string CommitmentXML) {
            object[] results = this.Invoke("GetCommitmentEx", new object[] {
                        FilterXML});
            CommitmentXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Three inputs, one out parameter filled from element 1; the result code stays in element
        /// 0.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetCommitmentList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetCommitmentList(string InputFilterXML, string CommitmentAttributesXML, string AssociationListXML, out string ReturnCommitmentDetailsXML) {
            object[] results = this.Invoke("GetCommitmentList", new object[] {
                        InputFilterXML,
                        CommitmentAttributesXML,
                        AssociationListXML});
            ReturnCommitmentDetailsXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The process list is ref, so its starting value is sent along with the package name and
        /// then replaced.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetCommitmentProcess", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetCommitmentProcess(string PackageName, ref string CommitmentProcessList) {
            object[] results = this.Invoke("GetCommitmentProcess", new object[] {
                        PackageName,
                        CommitmentProcessList});
            CommitmentProcessList = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Same shape as GetCommitment: a ulong ID and two XML strings in, details through an out
        /// value in element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetInvoice", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetInvoice(ulong SourceEntityID, string InvoiceAttributesXML, string AssociationListXML, out string ReturnInvoiceDetailsXML) {
            object[] results = this.Invoke("GetInvoice", new object[] {
                        SourceEntityID,
                        InvoiceAttributesXML,
                        AssociationListXML});
            ReturnInvoiceDetailsXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The filter goes out and the invoices come back through an out parameter in element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetInvoiceEx", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetInvoiceEx(string FilterXML, out string InvoicesXML) {
            object[] results = this.Invoke("GetInvoiceEx", new object[] {
                        FilterXML});
            InvoicesXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Three inputs, and the list arrives through the out parameter in element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetInvoiceList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetInvoiceList(string InputFilterXML, string InvoiceAttributesXML, string AssociationListXML, out string ReturnInvoiceListXML) {
            object[] results = this.Invoke("GetInvoiceList", new object[] {
                        InputFilterXML,
                        InvoiceAttributesXML,
                        AssociationListXML});
            ReturnInvoiceListXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The ulong activity ID plus attribute and association XML are sent; the details arrive in
        /// element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetMarketingActivity", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetMarketingActivity(ulong MarketingActivityID, string ActivityAttributesXML, string AssociationXML, out string ReturnActivityDetailsXML) {
            object[] results = this.Invoke("GetMarketingActivity", new object[] {
                        MarketingActivityID,
                        ActivityAttributesXML,
                        AssociationXML});
            ReturnActivityDetailsXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The filter and two XML strings are sent; the activity list arrives through the out
        /// parameter in element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetMarketingActivityList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetMarketingActivityList(string InputFilterXML, string ActivityAttributesXML, string AssociationXML, out string RetMarketingActivityXML) {
            object[] results = this.Invoke("GetMarketingActivityList", new object[] {
                        InputFilterXML,
                        ActivityAttributesXML,
                        AssociationXML});
            RetMarketingActivityXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// ReturnActivityXML is ref, so the caller's value is sent as an input and then overwritten
        /// from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetMarketingActivity_ATSBreakup", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetMarketingActivity_ATSBreakup(string SearchXML, ref string ReturnActivityXML) {
            object[] results = this.Invoke("GetMarketingActivity_ATSBreakup", new object[] {
                        SearchXML,
                        ReturnActivityXML});
            ReturnActivityXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The ID is input only; the XML is ref and is replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetMesurement", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetMesurement(string MesurementID, ref string MesurementXML) {
            object[] results = this.Invoke("GetMesurement", new object[] {
                        MesurementID,
                        MesurementXML});
            MesurementXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Has no ref or out parameter, so any data comes back only in the returned string from
        /// element 0.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetMesurementList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetMesurementList(string Filter) {
            object[] results = this.Invoke("GetMesurementList", new object[] {
                        Filter});
            return ((string)(results[0]));
        }

        /// <summary>
        /// Name and value are inputs; NHPath is ref and is replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetNHPath", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetNHPath(string NHName, string NHValue, ref string NHPath) {
            object[] results = this.Invoke("GetNHPath", new object[] {
                        NHName,
                        NHValue,
                        NHPath});
            NHPath = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The child entity ID is a ulong; the parent's details arrive through the out parameter in
        /// element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetParentMarketingActivity", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetParentMarketingActivity(ulong ChildEntityID, string ActivityAttributesXML, string AssociationXML, out string ReturnParentActDetailsXML) {
            object[] results = this.Invoke("GetParentMarketingActivity", new object[] {
                        ChildEntityID,
                        ActivityAttributesXML,
                        AssociationXML});
            ReturnParentActDetailsXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The ulong plan ID and two XML strings are sent; the plan XML arrives through the out
        /// parameter in element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetPlan", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetPlan(ulong PlanID, string PlanAttributesXML, string AssociationXML, out string RetPlanXML) {
            object[] results = this.Invoke("GetPlan", new object[] {
                        PlanID,
                        PlanAttributesXML,
                        AssociationXML});
            RetPlanXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Three string inputs; the plan XML arrives through the out parameter in element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetPlanList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetPlanList(string InputFilterXML, string PlanAttributesXML, string AssociationXML, out string RetPlanXML) {
            object[] results = this.Invoke("GetPlanList", new object[] {
                        InputFilterXML,
                        PlanAttributesXML,
                        AssociationXML});
            RetPlanXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The ulong vendor ID and two XML strings are sent; the vendor XML arrives through the out
        /// parameter in element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetVendor", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetVendor(ulong VendorID, string VendorAttributesXML, string AssociationXML, out string RetVendorXML) {
            object[] results = this.Invoke("GetVendor", new object[] {
                        VendorID,
                        VendorAttributesXML,
                        AssociationXML});
            RetVendorXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Three string inputs; the vendor list arrives through the out parameter in element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetVendorList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetVendorList(string InputFilterXML, string VendorAttributesXML, string AssociationXML, out string ReturnVendorList) {
            object[] results = this.Invoke("GetVendorList", new object[] {
                        InputFilterXML,
                        VendorAttributesXML,
                        AssociationXML});
            ReturnVendorList = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Only the file path string is sent, not the file contents, so the path is read wherever
        /// the service resolves it.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ImportActuals", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ImportActuals(string str_ActualsType, string str_ExcelFilePath, bool bool_ImportForUnbudgetedPlansAllowed) {
            object[] results = this.Invoke("ImportActuals", new object[] {
                        str_ActualsType,
                        str_ExcelFilePath,
                        bool_ImportForUnbudgetedPlansAllowed});
            return ((string)(results[0]));
        }

        /// <summary>
        /// Unlike UpdateCommitment, the commitment XML is passed by value here and is never written
        /// back.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/MarkCommitmentAsVoid", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string MarkCommitmentAsVoid(string CommitmentXML) {
            object[] results = this.Invoke("MarkCommitmentAsVoid", new object[] {
                        CommitmentXML});
            return ((string)(results[0]));
        }

        /// <summary>
        /// All four inputs are strings, ActivityLevel included; nothing is returned except the
        /// result string.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/MoveActivity", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string MoveActivity(string ActivityID, string DestParentID, string ActivityLevel, string MoveInfoXML) {
            object[] results = this.Invoke("MoveActivity", new object[] {
                        ActivityID,
                        DestParentID,
                        ActivityLevel,
                        MoveInfoXML});
            return ((string)(results[0]));
        }

        /// <summary>
        /// A single ulong KPI type ID in, a single string result out.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RecalculateAllKPIs", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RecalculateAllKPIs(ulong KPITypeID) {
            object[] results = this.Invoke("RecalculateAllKPIs", new object[] {
                        KPITypeID});
            return ((string)(results[0]));
        }

        /// <summary>
        /// Four inputs are sent, then the ref KPI list; a bool of true or false travels as an
        /// xs:boolean element.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RecalculateKPIs", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RecalculateKPIs(ulong EntityID, string EntityTypeName, string MeasurementIDs, bool IsMeasurementDeleted, ref string KPIListXML) {
            object[] results = this.Invoke("RecalculateKPIs", new object[] {
                        EntityID,
                        EntityTypeName,
                        MeasurementIDs,
                        IsMeasurementDeleted,
                        KPIListXML});
            // Element 1 belongs to KPIListXML, the only ref parameter, even though it is declared
            // fifth.
            KPIListXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The invoices XML is sent and then replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ReconcileBatch", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ReconcileBatch(ref string InvoicesXML) {
            object[] results = this.Invoke("ReconcileBatch", new object[] {
                        InvoicesXML});
            InvoicesXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The int level is sent as an xs:int element; the XML is ref and is replaced from element
        /// 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ReleaseMoneyEx", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ReleaseMoneyEx(int ParentLevel, ref string XML) {
            object[] results = this.Invoke("ReleaseMoneyEx", new object[] {
                        ParentLevel,
                        XML});
            XML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The marketing activity XML is sent and replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ReleaseUnusedMoney", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ReleaseUnusedMoney(ref string MarketingActivityXML) {
            object[] results = this.Invoke("ReleaseUnusedMoney", new object[] {
                        MarketingActivityXML});
            MarketingActivityXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Same shape as CloneUser: three inputs, with the ref audit text replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ReplaceUser", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ReplaceUser(string str_OldUserID, string str_NewUserID, string str_SearchXML, ref string str_AuditInfoReplaceUser) {
            object[] results = this.Invoke("ReplaceUser", new object[] {
                        str_OldUserID,
                        str_NewUserID,
                        str_SearchXML,
                        str_AuditInfoReplaceUser});
            str_AuditInfoReplaceUser = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The leading underscore in the parameter name is part of the element name sent on the
        /// wire.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SendNotificationForRevisedEstimates", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SendNotificationForRevisedEstimates(string _str_EstimateID) {
            object[] results = this.Invoke("SendNotificationForRevisedEstimates", new object[] {
                        _str_EstimateID});
            return ((string)(results[0]));
        }

        /// <summary>
        /// Three string inputs, the user ID included as a string; only element 0 is read.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UnlockUserSandboxInstances", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UnlockUserSandboxInstances(string SandboxIDXml, string UserID, string UserName) {
            object[] results = this.Invoke("UnlockUserSandboxInstances", new object[] {
                        SandboxIDXml,
                        UserID,
                        UserName});
            return ((string)(results[0]));
        }

        /// <summary>
        /// The budget forecasting XML makes a ref round trip through element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateBudgetForecastForMarketingActivity", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateBudgetForecastForMarketingActivity(ref string BudgetForecastingXML) {
            object[] results = this.Invoke("UpdateBudgetForecastForMarketingActivity", new object[] {
                        BudgetForecastingXML});
            BudgetForecastingXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Same shape as the marketing activity variant above, but calling a separate operation
        /// name.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateBudgetForecastForPlan", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateBudgetForecastForPlan(ref string BudgetForecastingXML) {
            object[] results = this.Invoke("UpdateBudgetForecastForPlan", new object[] {
                        BudgetForecastingXML});
            BudgetForecastingXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The commitment XML is sent and replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateCommitment", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateCommitment(ref string CommitmentXML) {
            object[] results = this.Invoke("UpdateCommitment", new object[] {
                        CommitmentXML});
            CommitmentXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// A separate operation from UpdateCommitment with the same ref round trip through element
        /// 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateCommitmentFields", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateCommitmentFields(ref string CommitmentXML) {
            object[] results = this.Invoke("UpdateCommitmentFields", new object[] {
                        CommitmentXML});
            CommitmentXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The entity collection XML is sent and replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateEntities", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateEntities(ref string EntityCollectionXML) {
            object[] results = this.Invoke("UpdateEntities", new object[] {
                        EntityCollectionXML});
            EntityCollectionXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The estimate XML is sent and replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateEstimate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateEstimate(ref string EstimateXML) {
            object[] results = this.Invoke("UpdateEstimate", new object[] {
                        EstimateXML});
            EstimateXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Unlike CreateForecastConfiguration, the XML here is passed by value and the caller's
        /// string is left unchanged.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateForecastConfiguration", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateForecastConfiguration(string ForecastConfigurationXML) {
            object[] results = this.Invoke("UpdateForecastConfiguration", new object[] {
                        ForecastConfigurationXML});
            return ((string)(results[0]));
        }

        /// <summary>
        /// The invoice XML is sent and replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateInvoice", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateInvoice(ref string InvoiceXML) {
            object[] results = this.Invoke("UpdateInvoice", new object[] {
                        InvoiceXML});
            InvoiceXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The KPI type XML is sent and replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateKPIType", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateKPIType(ref string KPITypeXML) {
            object[] results = this.Invoke("UpdateKPIType", new object[] {
                        KPITypeXML});
            KPITypeXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The marketing activity XML is sent and replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateMarketingActivity", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateMarketingActivity(ref string MarketingActivityXML) {
            object[] results = this.Invoke("UpdateMarketingActivity", new object[] {
                        MarketingActivityXML});
            MarketingActivityXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// A separate operation from UpdateMarketingActivity; it has the same single ref parameter
        /// read back from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateMarketingActivityEx", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateMarketingActivityEx(ref string MarketingActivityXML) {
            object[] results = this.Invoke("UpdateMarketingActivityEx", new object[] {
                        MarketingActivityXML});
            MarketingActivityXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Two ref strings and one input: both ref values are sent, then replaced from elements 1
        /// and 2 in declaration order.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateMarketingActivityForObjectives", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateMarketingActivityForObjectives(ref string MarketingActivityXML, ref string ObjectiveInfo, string ParentEntity) {
            object[] results = this.Invoke("UpdateMarketingActivityForObjectives", new object[] {
                        MarketingActivityXML,
                        ObjectiveInfo,
                        ParentEntity});
            // The caller's activity XML takes element 1, the first ref parameter.
            MarketingActivityXML = ((string)(results[1]));
            // The objective info takes element 2; ParentEntity is input only and is never read
            // back.
            ObjectiveInfo = ((string)(results[2]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The update XML is sent and replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateMarketingActivity_ATS", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateMarketingActivity_ATS(ref string UpdateActivityXML) {
            object[] results = this.Invoke("UpdateMarketingActivity_ATS", new object[] {
                        UpdateActivityXML});
            UpdateActivityXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The measurement type XML is sent and replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateMeasurementType", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateMeasurementType(ref string MeasurementTypeXML) {
            object[] results = this.Invoke("UpdateMeasurementType", new object[] {
                        MeasurementTypeXML});
            MeasurementTypeXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The collection XML is sent and replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateMeasurements", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateMeasurements(ref string MesurementCollectionXML) {
            object[] results = this.Invoke("UpdateMeasurements", new object[] {
                        MesurementCollectionXML});
            MesurementCollectionXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The measurement XML is sent and replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateMesurement", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateMesurement(ref string MesurementXML) {
            object[] results = this.Invoke("UpdateMesurement", new object[] {
                        MesurementXML});
            MesurementXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The plan XML is sent and replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdatePlan", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdatePlan(ref string PlanXML) {
            object[] results = this.Invoke("UpdatePlan", new object[] {
                        PlanXML});
            PlanXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// A separate operation from UpdatePlan with the same ref round trip through element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdatePlanEx", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdatePlanEx(ref string PlanXML) {
            object[] results = this.Invoke("UpdatePlanEx", new object[] {
                        PlanXML});
            PlanXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The rate card item type XML is sent and replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateRateCardItemType", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateRateCardItemType(ref string RateCardItemTypeXML) {
            object[] results = this.Invoke("UpdateRateCardItemType", new object[] {
                        RateCardItemTypeXML});
            RateCardItemTypeXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// The vendor XML is sent and replaced from element 1.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateVendor", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateVendor(ref string VendorXML) {
            object[] results = this.Invoke("UpdateVendor", new object[] {
                        VendorXML});
            VendorXML = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Seven values are sent, the audit text last; the int entity level goes as xs:int.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UserRolesBatchUpdates", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UserRolesBatchUpdates(string str_UserID_Choice_MAIDs, string str_EntityID, int i_EntityLevel, string str_OperationName, string str_SearchXML, string str_BMSelectionType, ref string str_AuditInfo) {
            object[] results = this.Invoke("UserRolesBatchUpdates", new object[] {
                        str_UserID_Choice_MAIDs,
                        str_EntityID,
                        i_EntityLevel,
                        str_OperationName,
                        str_SearchXML,
                        str_BMSelectionType,
                        str_AuditInfo});
            // Element 1 is the audit text because it is the only ref parameter; the six inputs
            // before it are never written back.
            str_AuditInfo = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <summary>
        /// Four string inputs; any validation outcome comes back only in the returned string.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ValidateVerticalForecastsForMoveActivity", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ValidateVerticalForecastsForMoveActivity(string ActivityID, string SourceParentID, string DestinationParentID, string FunctionCheckString) {
            object[] results = this.Invoke("ValidateVerticalForecastsForMoveActivity", new object[] {
                        ActivityID,
                        SourceParentID,
                        DestinationParentID,
                        FunctionCheckString});
            return ((string)(results[0]));
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/", IsNullable=false)]
    public partial class ALServiceHeader : System.Web.Services.Protocols.SoapHeader {

        /// <summary>
        /// Serialised as a child element of the header in the header's namespace, as an unsigned
        /// long.
        /// </summary>
        public ulong SessionID;

        /// <summary>
        /// Sent in every request header beside the session ID.
        /// </summary>
        public ulong UserID;

        /// <summary>
        /// Carried as plain text in the header; this class does not check it.
        /// </summary>
        public string TenantName;

        /// <summary>
        /// The last header field, serialised as a string element like TenantName.
        /// </summary>
        public string Language;
    }
}
