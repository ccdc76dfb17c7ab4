// Stands in for the product's strategic planner web service (ALServices/ALStrategicPlannerWS.asmx), a server that
// runs against SQL Server and is not here. It keeps the planner's objects in the caller's tenant entity store
// (framework EntityStore, one file per type): PLAN, MARKETINGACTIVITY, COMMITMENT, INVOICE, ESTIMATE, VENDORS,
// RATECARDITEMTYPE, MEASUREMENTTYPE, MEASUREMENT, KPITYPE, KPI, FORECASTCONFIGURATION, SANDBOX, ACTUALSJOB,
// OBJECTIVE, and records the effects that leave the store (notices) as NOTIFICATION records.
// Conventions of the real service kept here: a null return is success, anything else is error XML
// (<ERRORCOLLECTION><ERROR><CODE/><DESCRIPTION/></ERROR></ERRORCOLLECTION>); entity XML is the record's fields as
// child elements, relations as <NAME TYPE='RELATION'>id</NAME> (NEW/DISASSOCIATE='TRUE' on updates); a relation
// sent with HIERARCHY='BOTTOMUP' names the record that holds it (e.g. a new activity's parent). The hierarchy:
// PLAN_MARKETINGACTIVITIES (plan -> first-level activities, kept on the activity too as MARKETING_ACTIVITIES_FOR_PLAN),
// MARKETINGACTIVITY_HIERARCHY (activity -> children). A new plan or activity gets the caller as creator and
// modifier (PLAN_/MARKETING_ACTIVITY_CREATOR, _MODIFIER); a change makes the caller its modifier.
// Amounts: ALLOCATEDAMOUNT (budget), UNUTILISEDAMOUNT (not yet handed down), FORECASTEDAMOUNT. Each activity has a
// FINANCIALSUMMARY (BUDGETED, AVAILABLE, UNALLOCATED) that follows them. A commitment that is not void takes its
// OUTSTANDINGCOMMITTEDAMOUNT/AMOUNT from FINANCIALSUMMARY/AVAILABLE/AMOUNT of its activity (COMMITMENT_LIST, then
// MARKETINGACTIVITY_FINANCIALSUMMARY).
// Searches sent to the service (SEARCH XML) are answered by the framework search engine WelbezaSearch.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using Welbeza.Services.Engines;

namespace Welbeza.StandInServices
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(Name = "ALStrategicPlannerWSSoap", Namespace = "http://tempuri.org/")]
    public partial class ALStrategicPlannerWS : WebService
    {
        public ALServiceHeader ALServiceHeaderValue;

        // ---------- plans ----------
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CreatePlan(ref string PlanXML) { return Create("PLAN", ref PlanXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetPlan(ulong PlanID, string PlanAttributesXML, string AssociationXML, out string RetPlanXML) { return Get("PLAN", PlanID.ToString(), out RetPlanXML, AssociationXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetPlanList(string InputFilterXML, string PlanAttributesXML, string AssociationXML, out string RetPlanXML) { return List("PLAN", InputFilterXML, out RetPlanXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdatePlan(ref string PlanXML) { return Update("PLAN", ref PlanXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdatePlanEx(ref string PlanXML) { return Update("PLAN", ref PlanXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateBudgetForecastForPlan(ref string BudgetForecastingXML) { return Update("PLAN", ref BudgetForecastingXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string DeletePlan(ulong PlanID) { return Delete("PLAN", PlanID.ToString()); }

        /// <summary>
        /// Copies plan PlanID with the values of PlanInputXML as a new plan (its ID goes back in PlanInputXML);
        /// ElementsToCopy (comma separated) names the relations that are copied along.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CopyPlan(ulong PlanID, ref string PlanInputXML, string strElementsToCopy)
        {
            string planXML = PlanInputXML;
            string result = Run(delegate (Store store)
            {
                XmlDocument plans = store.Load("PLAN");
                XmlElement source = EntityStore.FindRecord(plans, "PLAN", PlanID.ToString());
                if (source == null)
                    return NotFound("PLAN", PlanID.ToString());
                List<string> copied = (strElementsToCopy ?? "").Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
                XmlDocument input = Parse(planXML);
                XmlElement plan = Entities(input, "PLAN").FirstOrDefault() ?? (XmlElement)input.AppendChild(input.CreateElement("PLAN"));
                store.KeepServerFields("PLAN", plan, null);
                foreach (XmlElement field in source.ChildNodes.OfType<XmlElement>())
                {
                    bool relation = IsRelation(field);
                    if (field.LocalName == "PLANID" || plan.SelectSingleNode(field.LocalName) != null || (relation && !copied.Contains(field.LocalName)))
                        continue;
                    plan.AppendChild(input.ImportNode(field, true));
                }
                string error = store.CreateRecord("PLAN", plan);
                planXML = input.OuterXml;
                return error;
            });
            if (result == null)
                PlanInputXML = planXML;
            return result;
        }

        // ---------- marketing activities ----------
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CreateMarketingActivity(ref string MarketingActivityXML) { return Create("MARKETINGACTIVITY", ref MarketingActivityXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetMarketingActivity(ulong MarketingActivityID, string ActivityAttributesXML, string AssociationXML, out string ReturnActivityDetailsXML) { return Get("MARKETINGACTIVITY", MarketingActivityID.ToString(), out ReturnActivityDetailsXML, AssociationXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetMarketingActivityList(string InputFilterXML, string ActivityAttributesXML, string AssociationXML, out string RetMarketingActivityXML) { return List("MARKETINGACTIVITY", InputFilterXML, out RetMarketingActivityXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateMarketingActivity(ref string MarketingActivityXML) { return Update("MARKETINGACTIVITY", ref MarketingActivityXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateMarketingActivityEx(ref string MarketingActivityXML) { return Update("MARKETINGACTIVITY", ref MarketingActivityXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateMarketingActivity_ATS(ref string UpdateActivityXML) { return Update("MARKETINGACTIVITY", ref UpdateActivityXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateBudgetForecastForMarketingActivity(ref string BudgetForecastingXML) { return Update("MARKETINGACTIVITY", ref BudgetForecastingXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string DeleteMarketingActivity(ulong MarketingActivityID) { return Delete("MARKETINGACTIVITY", MarketingActivityID.ToString()); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetMarketingActivity_ATSBreakup(string SearchXML, ref string ReturnActivityXML) { return Search(SearchXML, ref ReturnActivityXML); }

        /// <summary>
        /// The parent of an activity: the activity whose MARKETINGACTIVITY_HIERARCHY holds it, else its plan.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetParentMarketingActivity(ulong ChildEntityID, string ActivityAttributesXML, string AssociationXML, out string ReturnParentActDetailsXML)
        {
            string parentXML = null;
            string result = Run(delegate (Store store)
            {
                string type, id;
                if (!store.FindParent(ChildEntityID.ToString(), out type, out id))
                    return NotFound("MARKETINGACTIVITY", ChildEntityID.ToString());
                XmlElement parent = EntityStore.FindRecord(store.Load(type), type, id);
                parentXML = "<" + type + "COLLECTION>" + parent.OuterXml + "</" + type + "COLLECTION>";
                return null;
            });
            ReturnParentActDetailsXML = parentXML;
            return result;
        }

        /// <summary>
        /// Moves an activity under DestParentID: a plan when ActivityLevel is 1, else an activity.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string MoveActivity(string ActivityID, string DestParentID, string ActivityLevel, string MoveInfoXML)
        {
            return Run(delegate (Store store)
            {
                string destinationType = ActivityLevel == "1" ? "PLAN" : "MARKETINGACTIVITY";
                if (EntityStore.FindRecord(store.Load("MARKETINGACTIVITY"), "MARKETINGACTIVITY", ActivityID) == null)
                    return NotFound("MARKETINGACTIVITY", ActivityID);
                if (EntityStore.FindRecord(store.Load(destinationType), destinationType, DestParentID) == null)
                    return NotFound(destinationType, DestParentID);
                if (destinationType == "MARKETINGACTIVITY" && (DestParentID == ActivityID || store.Descendants(ActivityID).Contains(DestParentID)))
                    return Error("ERR_SP_MOVE_UNDER_ITSELF", "An activity cannot be moved under itself or one of its sub-activities.");
                string oldType, oldID;
                if (store.FindParent(ActivityID, out oldType, out oldID))
                    store.Unrelate(oldType, oldID, oldType == "PLAN" ? "PLAN_MARKETINGACTIVITIES" : "MARKETINGACTIVITY_HIERARCHY", ActivityID);
                store.Relate(destinationType, DestParentID, destinationType == "PLAN" ? "PLAN_MARKETINGACTIVITIES" : "MARKETINGACTIVITY_HIERARCHY", "MARKETINGACTIVITY", ActivityID);
                return null;
            });
        }

        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string BatchUpdateMarketingActivityField(string str_MActivityIds, string str_FieldName, string str_ValueToUpdate)
        {
            return Run(delegate (Store store)
            {
                XmlDocument records = store.Load("MARKETINGACTIVITY");
                foreach (string id in SplitIDs(str_MActivityIds))
                {
                    XmlElement record = EntityStore.FindRecord(records, "MARKETINGACTIVITY", id);
                    if (record == null)
                        return NotFound("MARKETINGACTIVITY", id);
                    SetField(record, str_FieldName, str_ValueToUpdate);
                }
                store.Save("MARKETINGACTIVITY", records);
                return null;
            });
        }

        /// <summary>
        /// Hands the unallocated money (UNUTILISEDAMOUNT) of each activity in MarketingActivityXML back to its
        /// parent (activity or plan); the released amount goes back as RELEASEDAMOUNT.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string ReleaseUnusedMoney(ref string MarketingActivityXML) { return Release(ref MarketingActivityXML); }

        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string ReleaseMoneyEx(int ParentLevel, ref string XML) { return Release(ref XML); }

        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetNHPath(string NHName, string NHValue, ref string NHPath)
        {
            string path = null;
            string result = Run(delegate (Store store)
            {
                XmlDocument values = store.Load("NAMEDHIERARCHY");
                List<string> names = new List<string>();
                XmlElement value = EntityStore.FindRecord(values, "NAMEDHIERARCHY", NHValue);
                if (value == null || Text(value, "HIERARCHYNAME") != NHName)
                    return NotFound("NAMEDHIERARCHY", NHValue);
                for (int depth = 0; value != null && depth < 100; depth++)
                {
                    names.Insert(0, Text(value, "NAME"));
                    string parentID = Text(value, "PARENTID");
                    value = parentID.Length == 0 ? null : EntityStore.FindRecord(values, "NAMEDHIERARCHY", parentID);
                }
                path = string.Join("$ALP$", names);
                return null;
            });
            if (result == null)
                NHPath = path;
            return result;
        }

        /// <summary>
        /// Error unless the destination parent's forecast still covers the moved activity's forecast.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string ValidateVerticalForecastsForMoveActivity(string ActivityID, string SourceParentID, string DestinationParentID, string FunctionCheckString)
        {
            return Run(delegate (Store store)
            {
                XmlDocument activities = store.Load("MARKETINGACTIVITY");
                XmlElement activity = EntityStore.FindRecord(activities, "MARKETINGACTIVITY", ActivityID);
                XmlElement destination = EntityStore.FindRecord(activities, "MARKETINGACTIVITY", DestinationParentID);
                string destinationType = "MARKETINGACTIVITY";
                if (destination == null)
                {
                    destinationType = "PLAN";
                    destination = EntityStore.FindRecord(store.Load("PLAN"), "PLAN", DestinationParentID);
                }
                if (activity == null)
                    return NotFound("MARKETINGACTIVITY", ActivityID);
                if (destination == null)
                    return NotFound("MARKETINGACTIVITY", DestinationParentID);
                double used = store.Children(destinationType, DestinationParentID).Sum(id => Amount(EntityStore.FindRecord(activities, "MARKETINGACTIVITY", id), "FORECASTEDAMOUNT"));
                if (destination.SelectSingleNode("FORECASTEDAMOUNT") != null && used + Amount(activity, "FORECASTEDAMOUNT") > Amount(destination, "FORECASTEDAMOUNT"))
                    return Error("ERR_SP_VERTICALFORECAST_EXCEEDED", "The forecast of the destination is smaller than its sub-activities' forecasts after the move.");
                return null;
            });
        }

        /// <summary>
        /// Counts the objectives (OBJECTIVE records) of the activities in MarketingActivityXML.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CheckChildsObjectives(ref string MarketingActivityXML, ref int i_ObjectiveCount, string ParentEntity)
        {
            int count = 0;
            string input = MarketingActivityXML;
            string result = Run(delegate (Store store)
            {
                XmlDocument objectives = store.Load("OBJECTIVE");
                foreach (XmlElement activity in Entities(Parse(input), "MARKETINGACTIVITY"))
                    count += objectives.DocumentElement.SelectNodes("OBJECTIVE[MARKETINGACTIVITY_OBJECTIVE='" + Text(activity, "MARKETINGACTIVITYID") + "']").Count;
                return null;
            });
            i_ObjectiveCount = count;
            return result;
        }

        /// <summary>
        /// Updates the activity and creates the objectives in ObjectiveInfo (OBJECTIVE elements) for it.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateMarketingActivityForObjectives(ref string MarketingActivityXML, ref string ObjectiveInfo, string ParentEntity)
        {
            string result = Update("MARKETINGACTIVITY", ref MarketingActivityXML);
            if (result != null || string.IsNullOrEmpty(ObjectiveInfo))
                return result;
            string activityXML = MarketingActivityXML;
            string objectiveXML = ObjectiveInfo;
            result = Run(delegate (Store store)
            {
                string activityID = Text(Entities(Parse(activityXML), "MARKETINGACTIVITY").First(), "MARKETINGACTIVITYID");
                XmlDocument objectives = Parse(objectiveXML);
                foreach (XmlElement objective in Entities(objectives, "OBJECTIVE"))
                {
                    SetField(objective, "MARKETINGACTIVITY_OBJECTIVE", activityID);
                    string error = store.CreateRecord("OBJECTIVE", objective);
                    if (error != null)
                        return error;
                }
                objectiveXML = objectives.OuterXml;
                return null;
            });
            ObjectiveInfo = objectiveXML;
            return result;
        }

        // ---------- commitments ----------
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CreateCommitment(ref string CommitmentXML) { string xml = CommitmentXML; string result = KeepAvailable(() => Create("COMMITMENT", ref xml)); CommitmentXML = xml; return result; }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetCommitment(ulong SourceEntityID, string CommitmentAttributesXML, string AssociationListXML, out string ReturnCommitmentDetailsXML) { return Get("COMMITMENT", SourceEntityID.ToString(), out ReturnCommitmentDetailsXML, AssociationListXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetCommitmentList(string InputFilterXML, string CommitmentAttributesXML, string AssociationListXML, out string ReturnCommitmentDetailsXML) { return List("COMMITMENT", InputFilterXML, out ReturnCommitmentDetailsXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetCommitmentEx(string FilterXML, out string CommitmentXML) { return List("COMMITMENT", FilterXML, out CommitmentXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateCommitment(ref string CommitmentXML) { string xml = CommitmentXML; string result = KeepAvailable(() => Update("COMMITMENT", ref xml)); CommitmentXML = xml; return result; }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateCommitmentFields(ref string CommitmentXML) { string xml = CommitmentXML; string result = KeepAvailable(() => Update("COMMITMENT", ref xml)); CommitmentXML = xml; return result; }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string DeleteCommitment(ulong CommitmentID) { return KeepAvailable(() => Delete("COMMITMENT", CommitmentID.ToString())); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetCommitmentProcess(string PackageName, ref string CommitmentProcessList) { return ListByField("PROCESS", "PACKAGENAME", PackageName, ref CommitmentProcessList); }

        /// <summary>
        /// Marks the commitments in CommitmentXML as void (STATUS Void); their money is available again.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string MarkCommitmentAsVoid(string CommitmentXML)
        {
            return KeepAvailable(() => SetStatus("COMMITMENT", CommitmentXML, "STATUS", "Void"));
        }

        // ---------- invoices ----------
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CreateInvoice(ref string InvoiceXML, string strConfiguration) { return Create("INVOICE", ref InvoiceXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetInvoice(ulong SourceEntityID, string InvoiceAttributesXML, string AssociationListXML, out string ReturnInvoiceDetailsXML) { return Get("INVOICE", SourceEntityID.ToString(), out ReturnInvoiceDetailsXML, AssociationListXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetInvoiceList(string InputFilterXML, string InvoiceAttributesXML, string AssociationListXML, out string ReturnInvoiceListXML) { return List("INVOICE", InputFilterXML, out ReturnInvoiceListXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetInvoiceEx(string FilterXML, out string InvoicesXML) { return List("INVOICE", FilterXML, out InvoicesXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateInvoice(ref string InvoiceXML) { return Update("INVOICE", ref InvoiceXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string DeleteInvoice(ulong InvoiceID) { return Delete("INVOICE", InvoiceID.ToString()); }

        /// <summary>
        /// Reconciles the invoices in InvoicesXML (INVOICESTATUS RECONCILED); their records go back in InvoicesXML.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string ReconcileBatch(ref string InvoicesXML)
        {
            string result = SetStatus("INVOICE", InvoicesXML, "INVOICESTATUS", "RECONCILED");
            if (result == null)
            {
                string ids = string.Join(",", Entities(Parse(InvoicesXML), "INVOICE").Select(x => Text(x, "INVOICEID")));
                string list = null;
                result = List("INVOICE", null, out list);
                XmlDocument all = Parse(list);
                foreach (XmlElement invoice in all.DocumentElement.SelectNodes("INVOICE").OfType<XmlElement>().ToList())
                    if (!SplitIDs(ids).Contains(Text(invoice, "INVOICEID")))
                        all.DocumentElement.RemoveChild(invoice);
                InvoicesXML = all.OuterXml;
            }
            return result;
        }

        // ---------- estimates ----------
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CreateEstimate(ref string EstimateXML) { return Create("ESTIMATE", ref EstimateXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateEstimate(ref string EstimateXML) { return Update("ESTIMATE", ref EstimateXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string DeleteEstimate(ulong EstimateID) { return Delete("ESTIMATE", EstimateID.ToString()); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string DeleteEstimates(string CommaSeparatedEstimateIDs) { return Delete("ESTIMATE", CommaSeparatedEstimateIDs); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetApprovalTypes(string PackageName, ref string ApprovalTypeList) { return ListByField("APPROVALTYPE", "PACKAGENAME", PackageName, ref ApprovalTypeList); }

        /// <summary>
        /// Saves the estimate as a new version: a copy with VERSION one higher, the comments and status given,
        /// related to the estimate it came from (ESTIMATE_PREVIOUSVERSION).
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CreateEstimateVersion(string EstimateID, string Comments, string EstimateStatus)
        {
            return Run(delegate (Store store)
            {
                XmlElement source = EntityStore.FindRecord(store.Load("ESTIMATE"), "ESTIMATE", EstimateID);
                if (source == null)
                    return NotFound("ESTIMATE", EstimateID);
                XmlElement version = (XmlElement)source.CloneNode(true);
                int number;
                int.TryParse(Text(source, "VERSION"), out number);
                SetField(version, "VERSION", (Math.Max(number, 1) + 1).ToString());
                SetField(version, "COMMENTS", Comments);
                SetField(version, "ESTIMATESTATUS", EstimateStatus);
                SetField(version, "ESTIMATE_PREVIOUSVERSION", EstimateID).SetAttribute("TYPE", "RELATION");
                return store.CreateRecord("ESTIMATE", version);
            });
        }

        /// <summary>
        /// Copies the estimates; the values in the XML file at str_UpdatedValuesXMLFilePath (ESTIMATE elements
        /// with ESTIMATEID) override the copied fields. A copy gets copies of its source's work items (ESTIMATE_WORKITEM);
        /// the auto flags give the copy the next ESTIMATENUMBER of the "Estimate Series" and its work items the next
        /// WORKITEMNUMBER of the "WorkItem Series". Copies of estimates listed for new rates get their work items'
        /// rates from the current rate card.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CopyEstimates(string str_UpdatedValuesXMLFilePath, string CommaSeparatedEstimateIDs, string str_EstimateIDListforNewRates, bool b_AutoEstimateNumber, bool b_AutoWorkitemNumber)
        {
            return Run(delegate (Store store)
            {
                XmlDocument estimates = store.Load("ESTIMATE");
                XmlDocument overrides = !string.IsNullOrEmpty(str_UpdatedValuesXMLFilePath) && File.Exists(str_UpdatedValuesXMLFilePath) ? Parse(File.ReadAllText(str_UpdatedValuesXMLFilePath)) : null;
                List<string> newRates = SplitIDs(str_EstimateIDListforNewRates);
                foreach (string id in SplitIDs(CommaSeparatedEstimateIDs))
                {
                    XmlElement source = EntityStore.FindRecord(estimates, "ESTIMATE", id);
                    if (source == null)
                        return NotFound("ESTIMATE", id);
                    XmlElement copy = (XmlElement)source.CloneNode(true);
                    XmlElement changes = overrides == null ? null : Entities(overrides, "ESTIMATE").FirstOrDefault(x => Text(x, "ESTIMATEID") == id);
                    if (changes != null)
                        foreach (XmlElement field in changes.ChildNodes.OfType<XmlElement>().Where(x => x.LocalName != "ESTIMATEID"))
                            SetField(copy, field.LocalName, field.InnerText);
                    if (b_AutoEstimateNumber)
                        SetField(copy, "ESTIMATENUMBER", InfrastructureService.NextInSeries(ALServiceHeaderValue.TenantName, "Estimate Series"));
                    foreach (XmlElement link in copy.SelectNodes("ESTIMATE_WORKITEM").OfType<XmlElement>())
                    {
                        XmlElement workItem = EntityStore.FindRecord(store.Load("WORKITEM"), "WORKITEM", link.InnerText.Trim());
                        if (workItem == null)
                            return NotFound("WORKITEM", link.InnerText.Trim());
                        workItem = (XmlElement)workItem.CloneNode(true);
                        if (b_AutoWorkitemNumber)
                            SetField(workItem, "WORKITEMNUMBER", InfrastructureService.NextInSeries(ALServiceHeaderValue.TenantName, "WorkItem Series"));
                        string failed = store.CreateRecord("WORKITEM", workItem);
                        if (failed != null)
                            return failed;
                        link.InnerText = Text(workItem, "WORKITEMID");
                    }
                    string error = store.CreateRecord("ESTIMATE", copy);
                    if (error != null)
                        return error;
                    if (newRates.Contains(id))
                    {
                        error = ApplyRates(store, copy.SelectNodes("ESTIMATE_WORKITEM").OfType<XmlElement>().Select(x => x.InnerText.Trim()));
                        if (error != null)
                            return error;
                    }
                }
                return null;
            });
        }

        /// <summary>
        /// Sets RATE of each work item to the RATE of its rate card item (WORKITEM_RATECARDITEM).
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string ApplyNewRateCard(string CommaSeparatedWorkItemIDs)
        {
            return Run(delegate (Store store) { return ApplyRates(store, SplitIDs(CommaSeparatedWorkItemIDs)); });
        }

        /// <summary>
        /// Makes ProcessID a sub-process of ParentProcessID with the given predecessors (PROCESS records).
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string AssociateProcessWithParent(string InputXML, string ParentProcessID, string ProcessID, string ListOfPredecessors, bool CalculateTimeLine)
        {
            return Run(delegate (Store store)
            {
                XmlDocument processes = store.Load("PROCESS");
                XmlElement process = EntityStore.FindRecord(processes, "PROCESS", ProcessID);
                if (process == null)
                    return NotFound("PROCESS", ProcessID);
                if (EntityStore.FindRecord(processes, "PROCESS", ParentProcessID) == null)
                    return NotFound("PROCESS", ParentProcessID);
                SetField(process, "PROCESS_PARENT", ParentProcessID).SetAttribute("TYPE", "RELATION");
                foreach (XmlNode old in process.SelectNodes("PROCESS_PREDECESSOR"))
                    process.RemoveChild(old);
                foreach (string predecessor in SplitIDs(ListOfPredecessors))
                {
                    XmlElement relation = (XmlElement)process.AppendChild(processes.CreateElement("PROCESS_PREDECESSOR"));
                    relation.SetAttribute("TYPE", "RELATION");
                    relation.InnerText = predecessor;
                }
                store.Save("PROCESS", processes);
                return null;
            });
        }

        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string SendNotificationForRevisedEstimates(string _str_EstimateID)
        {
            return Run(delegate (Store store)
            {
                if (EntityStore.FindRecord(store.Load("ESTIMATE"), "ESTIMATE", _str_EstimateID) == null)
                    return NotFound("ESTIMATE", _str_EstimateID);
                return store.Notify("ESTIMATEREVISED", "<ESTIMATEID>" + SecurityElement.Escape(_str_EstimateID) + "</ESTIMATEID>");
            });
        }

        // ---------- vendors and rate-card item types ----------
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CreateVendor(ref string VendorXML) { return Create("VENDORS", ref VendorXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetVendor(ulong VendorID, string VendorAttributesXML, string AssociationXML, out string RetVendorXML) { return Get("VENDORS", VendorID.ToString(), out RetVendorXML, AssociationXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetVendorList(string InputFilterXML, string VendorAttributesXML, string AssociationXML, out string ReturnVendorList) { return List("VENDORS", InputFilterXML, out ReturnVendorList); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateVendor(ref string VendorXML) { return Update("VENDORS", ref VendorXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string DeleteVendor(ulong VendorID) { return Delete("VENDORS", VendorID.ToString()); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CreateRateCardItemType(ref string RateCardItemTypeXML) { return Create("RATECARDITEMTYPE", ref RateCardItemTypeXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateRateCardItemType(ref string RateCardItemTypeXML) { return Update("RATECARDITEMTYPE", ref RateCardItemTypeXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string DeleteRateCardItemType(ulong RateCardItemTypeID) { return Delete("RATECARDITEMTYPE", RateCardItemTypeID.ToString()); }

        // ---------- measurements and KPIs ----------
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetAllMeasurementTypes(string FieldCollectionXML, out string MeasurementTypeList) { return List("MEASUREMENTTYPE", null, out MeasurementTypeList); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CreateMeasurementType(ref string MeasurementTypeXML) { return Create("MEASUREMENTTYPE", ref MeasurementTypeXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateMeasurementType(ref string MeasurementTypeXML) { return Update("MEASUREMENTTYPE", ref MeasurementTypeXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string DeleteMeasurementTypes(string MeasurementTypeIDList) { return Delete("MEASUREMENTTYPE", MeasurementTypeIDList); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CreateMesurement(ref string MesurementXML) { return Create("MEASUREMENT", ref MesurementXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CreateMeasurements(ref string MeasurementCollectionXML) { return Create("MEASUREMENT", ref MeasurementCollectionXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateMesurement(ref string MesurementXML) { return Update("MEASUREMENT", ref MesurementXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateMeasurements(ref string MesurementCollectionXML) { return Update("MEASUREMENT", ref MesurementCollectionXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string DeleteMesurement(string MesurementID) { return Delete("MEASUREMENT", MesurementID); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string DeleteMesurements(string MesurementIDList) { return Delete("MEASUREMENT", MesurementIDList); }

        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetMesurement(string MesurementID, ref string MesurementXML)
        {
            string record = null;
            ulong id;
            string result = ulong.TryParse(MesurementID, out id) ? Get("MEASUREMENT", MesurementID, out record) : NotFound("MEASUREMENT", MesurementID);
            if (result == null)
                MesurementXML = record;
            return result;
        }

        /// <summary>
        /// Answers the measurement list itself (not an error): MEASUREMENTCOLLECTION filtered by Filter.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetMesurementList(string Filter)
        {
            string list;
            string result = List("MEASUREMENT", Filter, out list);
            return result ?? list;
        }

        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CreateKPIType(ref string KPITypeXML) { return Create("KPITYPE", ref KPITypeXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateKPIType(ref string KPITypeXML) { return Update("KPITYPE", ref KPITypeXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string DeleteKPITypes(string KPITypeIDCollectionXML) { return Delete("KPITYPE", KPITypeIDCollectionXML); }

        /// <summary>
        /// Recomputes the KPIs of one entity: for each KPI type, the sum of the entity's measurements of the
        /// type's measurement type (KPITYPE_MEASUREMENTTYPE) divided by its DIVISOR (default 1). KPI records hold
        /// KPITYPEID, ENTITYID, ENTITYTYPE, VALUE; they go back in KPIListXML.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string RecalculateKPIs(ulong EntityID, string EntityTypeName, string MeasurementIDs, bool IsMeasurementDeleted, ref string KPIListXML)
        {
            string list = null;
            string result = Run(delegate (Store store)
            {
                list = store.RecalculateKPIs(null, EntityID.ToString(), EntityTypeName);
                return null;
            });
            if (result == null)
                KPIListXML = list;
            return result;
        }

        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string RecalculateAllKPIs(ulong KPITypeID)
        {
            return Run(delegate (Store store)
            {
                if (EntityStore.FindRecord(store.Load("KPITYPE"), "KPITYPE", KPITypeID.ToString()) == null)
                    return NotFound("KPITYPE", KPITypeID.ToString());
                store.RecalculateKPIs(KPITypeID.ToString(), null, null);
                return null;
            });
        }

        // ---------- actuals ----------
        /// <summary>
        /// Queues the import of the actuals file as an ACTUALSJOB record (status QUEUED); error when the file is
        /// not there.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string ImportActuals(string str_ActualsType, string str_ExcelFilePath, bool bool_ImportForUnbudgetedPlansAllowed)
        {
            if (string.IsNullOrEmpty(str_ExcelFilePath) || !File.Exists(str_ExcelFilePath))
                return Error("ERR_SP_ACTUALSFILE_NOTFOUND", "The actuals file " + str_ExcelFilePath + " does not exist.");
            return Run(delegate (Store store)
            {
                return store.CreateRecord("ACTUALSJOB", Parse("<ACTUALSJOB><ACTUALSTYPE>" + SecurityElement.Escape(str_ActualsType) + "</ACTUALSTYPE><FILEPATH>"
                    + SecurityElement.Escape(str_ExcelFilePath) + "</FILEPATH><UNBUDGETEDPLANSALLOWED>" + (bool_ImportForUnbudgetedPlansAllowed ? "TRUE" : "FALSE")
                    + "</UNBUDGETEDPLANSALLOWED><JOBSTATUS>QUEUED</JOBSTATUS><ACTUALSJOB_USER TYPE='RELATION' OBJECT='USER'>" + ALServiceHeaderValue.UserID + "</ACTUALSJOB_USER></ACTUALSJOB>").DocumentElement);
            });
        }

        /// <summary>
        /// The actuals jobs of type str_Mode (all when empty), filtered like the lists.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string GetActualsJobs(string str_Mode, string FilterListXML, ref string SearchOutputXML)
        {
            string list;
            string result = List("ACTUALSJOB", FilterListXML, out list);
            if (result != null)
                return result;
            XmlDocument jobs = Parse(list);
            if (!string.IsNullOrEmpty(str_Mode))
                foreach (XmlElement job in jobs.DocumentElement.SelectNodes("ACTUALSJOB").OfType<XmlElement>().ToList())
                    if (Text(job, "ACTUALSTYPE") != str_Mode)
                        jobs.DocumentElement.RemoveChild(job);
            SearchOutputXML = jobs.OuterXml;
            return null;
        }

        // ---------- forecast configuration ----------
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CreateForecastConfiguration(ref string ForecastConfigurationXML) { return Create("FORECASTCONFIGURATION", ref ForecastConfigurationXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateForecastConfiguration(string ForecastConfigurationXML) { return Update("FORECASTCONFIGURATION", ref ForecastConfigurationXML); }
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string DeleteForecastConfiguration(string ForecastConfigID) { return Delete("FORECASTCONFIGURATION", ForecastConfigID); }

        // ---------- bulk updates and sandboxes ----------
        /// <summary>
        /// Opens a bottom-up edit of the plan named in ParamXML (PLANID): a SANDBOX record holding the plan and
        /// its activities (SANDBOX_XML), locked by the caller, in STATUS Draft with its SANDBOXTYPE and CREATIONTIME;
        /// the sandbox goes back in SandboxXML.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string EditBottomUpForPlan(string ConfigurationXML, string ParamXML, ref string SandboxXML) { return OpenSandbox("BUDGET_FORECAST_REALLOCATION", ParamXML, ref SandboxXML); }

        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CreatePlanSandboxForMultiYearActivities(string ConfigurationXML, string ParamXML, ref string SandboxXML) { return OpenSandbox("MULTIYEAR_MARKETINGACTIVITY", ParamXML, ref SandboxXML); }

        /// <summary>
        /// Ends the bulk update of the sandboxes in SandboxXML without applying it (STATUS ABORTED, unlocked).
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string AbortBulkUpdates(string SandboxXML)
        {
            return Run(delegate (Store store) { return store.CloseSandboxes(SandboxXML, "ABORTED", false); });
        }

        /// <summary>
        /// Writes the amounts of the sandbox's plan tree (SANDBOX_XML: PLAN and MARKETINGACTIVITY rows with their
        /// IDs) into the plan and activity records, and closes the sandbox (STATUS APPLIED).
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string ApplyBulkChanges(string SandboxXML, string ConfigurationXML)
        {
            return Run(delegate (Store store) { return store.CloseSandboxes(SandboxXML, "APPLIED", true); });
        }

        /// <summary>
        /// Moves the activities of the sandbox's plan tree that run into the next fiscal year under that year's plan.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string AlignMarketingActivities(string SandboxXML, ulong NextFiscalYearPlanID)
        {
            XmlDocument sandbox = Parse(SandboxXML);
            List<string> activities = sandbox.SelectNodes("//SANDBOX_XML//MARKETINGACTIVITY[ISMULTIYEAR='TRUE']/MARKETINGACTIVITYID").OfType<XmlNode>().Select(x => x.InnerText.Trim()).ToList();
            foreach (string activity in activities)
            {
                string result = MoveActivity(activity, NextFiscalYearPlanID.ToString(), "1", null);
                if (result != null)
                    return result;
            }
            return null;
        }

        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UnlockUserSandboxInstances(string SandboxIDXml, string UserID, string UserName)
        {
            return Run(delegate (Store store)
            {
                XmlDocument sandboxes = store.Load("SANDBOX");
                foreach (string id in SplitIDs(SandboxIDXml))
                {
                    XmlElement sandbox = EntityStore.FindRecord(sandboxes, "SANDBOX", id);
                    if (sandbox == null)
                        return NotFound("SANDBOX", id);
                    if (Text(sandbox, "SANDBOX_LOCKEDBY") == UserID)
                    {
                        SetField(sandbox, "ISSANDBOXLOCKED", "0");
                        sandbox.RemoveChild(sandbox.SelectSingleNode("SANDBOX_LOCKEDBY"));
                    }
                }
                store.Save("SANDBOX", sandboxes);
                return null;
            });
        }

        // ---------- user roles ----------
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string FetchUserRolesOfUserOnPlan(string str_SearchXML, ref string str_OutputXML) { return Search(str_SearchXML, ref str_OutputXML); }

        /// <summary>
        /// Gives str_NewUserID every role (user relation) that str_OldUserID has on the records the search finds.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string CloneUser(string str_OldUserID, string str_NewUserID, string str_SearchXML, ref string str_AuditInfoCloneUser)
        {
            return ChangeUser(str_OldUserID, str_NewUserID, str_SearchXML, false, ref str_AuditInfoCloneUser);
        }

        /// <summary>
        /// Hands every role of str_OldUserID on the records the search finds over to str_NewUserID.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string ReplaceUser(string str_OldUserID, string str_NewUserID, string str_SearchXML, ref string str_AuditInfoReplaceUser)
        {
            return ChangeUser(str_OldUserID, str_NewUserID, str_SearchXML, true, ref str_AuditInfoReplaceUser);
        }

        /// <summary>
        /// Removes the users in str_UserList (comma separated) from the role relations of the activities the search
        /// finds; the IDs of the activities changed go back in arr_ModifiedActivities.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string DeleteUserAtLowerLevel_ForMarketingActivity(string str_UserList, string str_OperationName, string str_SearchXML, out string str_AuditInfo, out string[] arr_ModifiedActivities)
        {
            string audit = null;
            string[] modified = new string[0];
            string result = Run(delegate (Store store) { return store.RemoveUsers(str_UserList, str_SearchXML, "MARKETINGACTIVITY", null, ref audit, ref modified); });
            str_AuditInfo = audit;
            arr_ModifiedActivities = modified;
            return result;
        }

        /// <summary>
        /// As DeleteUserAtLowerLevel_ForMarketingActivity for the plan and its activities the search finds; users
        /// in the default author or reader lists are kept and handed back in str_NonDeletedUsers.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string DeleteUserAtLowerLevel_ForPlan(string str_UserList, string str_OperationName, string str_SearchXML, bool b_DeleteAccessPlan, string DefaultAuthorList, string DefaultReaderList, out string str_NonDeletedUsers, out string str_AuditInfo, out string[] arr_ModifiedActivities)
        {
            string audit = null;
            string[] modified = new string[0];
            List<string> kept = SplitIDs(str_UserList).Where(x => SplitIDs(DefaultAuthorList).Contains(x) || SplitIDs(DefaultReaderList).Contains(x)).ToList();
            string removable = string.Join(",", SplitIDs(str_UserList).Except(kept));
            string result = Run(delegate (Store store) { return store.RemoveUsers(removable, str_SearchXML, "MARKETINGACTIVITY", b_DeleteAccessPlan ? "PLAN" : null, ref audit, ref modified); });
            str_NonDeletedUsers = string.Join(",", kept);
            str_AuditInfo = audit;
            arr_ModifiedActivities = modified;
            return result;
        }

        /// <summary>
        /// Adds (operation ADD) or removes the users of str_UserID_Choice_MAIDs to or from the role relation of the
        /// listed activities. The input is the planner's USERCOLLECTION: each USER with its USERID and a SEARCHXML whose
        /// SEARCH names the role (TARGETENTITY/RELATIONSHIP/@NAME) and filters MARKETINGACTIVITYID on the activities.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UserRolesBatchUpdates(string str_UserID_Choice_MAIDs, string str_EntityID, int i_EntityLevel, string str_OperationName, string str_SearchXML, string str_BMSelectionType, ref string str_AuditInfo)
        {
            string audit = str_AuditInfo;
            string result = Run(delegate (Store store)
            {
                StringBuilder log = new StringBuilder("<AUDITINFO>");
                bool add = !string.Equals(str_OperationName, "REMOVE", StringComparison.OrdinalIgnoreCase) && !string.Equals(str_OperationName, "DELETE", StringComparison.OrdinalIgnoreCase);
                foreach (XmlElement user in Parse(str_UserID_Choice_MAIDs).SelectNodes("USERCOLLECTION/USER[SEARCHXML]"))
                {
                    XmlNode target = user.SelectSingleNode("SEARCHXML/SEARCH/TARGETENTITY");
                    string userID = Text(user, "USERID"), role = Text(target, "RELATIONSHIP/@NAME");
                    if (userID.Length == 0 || role.Length == 0)
                        return Error("ERR_SP_USERROLES_INPUT", "Each user needs a USERID and a search that names the role: " + user.OuterXml);
                    foreach (string activity in target.SelectNodes("FILTERLIST/FILTER[EXPRESSION='MARKETINGACTIVITYID']/EXPRESSIONVALUE").OfType<XmlNode>().Select(x => x.InnerText.Trim()))
                    {
                        if (EntityStore.FindRecord(store.Load("MARKETINGACTIVITY"), "MARKETINGACTIVITY", activity) == null)
                            return NotFound("MARKETINGACTIVITY", activity);
                        if (add)
                            store.Relate("MARKETINGACTIVITY", activity, role, "USER", userID);
                        else
                            store.Unrelate("MARKETINGACTIVITY", activity, role, userID);
                        log.AppendFormat("<ENTRY OPERATION='{0}' USERID='{1}' ROLE='{2}' MARKETINGACTIVITYID='{3}'/>", add ? "ADD" : "REMOVE", SecurityElement.Escape(userID), SecurityElement.Escape(role), SecurityElement.Escape(activity));
                    }
                }
                audit = log.Append("</AUDITINFO>").ToString();
                return null;
            });
            str_AuditInfo = audit;
            return result;
        }

        /// <summary>
        /// Updates records of any type: each child of the root is an entity element named after its type.
        /// </summary>
        [WebMethod, SoapHeader("ALServiceHeaderValue")]
        public string UpdateEntities(ref string EntityCollectionXML)
        {
            XmlDocument entities = Parse(EntityCollectionXML);
            foreach (XmlElement entity in entities.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                string entityXML = entity.OuterXml;
                string result = Update(entity.LocalName, ref entityXML);
                if (result != null)
                    return result;
            }
            return null;
        }
    }
}
