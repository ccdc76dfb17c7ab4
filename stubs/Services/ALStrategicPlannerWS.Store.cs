// Stand-in for the strategic planner web service (see ALStrategicPlannerWS.cs): the plain record work of its
// methods on the caller's tenant entity store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using Welbeza.Services.Engines;

namespace Welbeza.StandInServices
{
    public partial class ALStrategicPlannerWS
    {
        private static readonly string[] UserRelations = { "PLAN_AUTHORS", "PLAN_READERS", "PLAN_BUDGETMANAGER", "PLAN_CREATOR", "BUDGETMANAGER",
                                                           "MARKETING_ACTIVITY_OWNER", "MARKETING_ACTIVITY_READERS", "MARKETING_ACTIVITY_COORDINATOR" };

        // Runs Work on the caller's tenant store under the store lock; an exception becomes error XML.
        private string Run(Func<Store, string> Work)
        {
            if (ALServiceHeaderValue == null || string.IsNullOrEmpty(ALServiceHeaderValue.TenantName))
                return Error("ERR_SP_NOTENANT", "The request carries no tenant.");
            lock (EntityStore.Lock)
            {
                try
                {
                    return Work(new Store(ALServiceHeaderValue));
                }
                catch (XmlException exception)
                {
                    return Error("ERR_SP_INVALIDXML", exception.Message);
                }
            }
        }

        private string Create(string EntityType, ref string EntityXML)
        {
            string input = EntityXML;
            string output = null;
            string result = Run(delegate (Store store)
            {
                XmlDocument document = Parse(input);
                List<XmlElement> entities = Entities(document, EntityType);
                if (entities.Count == 0)
                    return Error("ERR_SP_NOENTITY", "The input holds no " + EntityType + ".");
                foreach (XmlElement entity in entities)
                {
                    store.KeepServerFields(EntityType, entity, null);
                    string error = store.CreateRecord(EntityType, entity);
                    if (error != null)
                        return error;
                }
                output = document.OuterXml;
                return null;
            });
            if (result == null)
                EntityXML = output;
            return result;
        }

        // AssociationXML (<ASSOCIATION><RELATION><FIELD/>...</RELATION>...</ASSOCIATION>) names relations whose records
        // come nested under the relation, with the fields asked.
        private string Get(string EntityType, string ID, out string EntityXML, string AssociationXML = null)
        {
            string output = null;
            string result = Run(delegate (Store store)
            {
                XmlElement record = EntityStore.FindRecord(store.Load(EntityType), EntityType, ID);
                if (record == null)
                    return NotFound(EntityType, ID);
                List<XmlElement> associations = string.IsNullOrEmpty(AssociationXML) ? new List<XmlElement>() : Parse(AssociationXML).DocumentElement.ChildNodes.OfType<XmlElement>().ToList();
                string found = null;
                string error = associations.Count == 0 ? null : store.Search("<SEARCH><TARGETOBJECT>" + EntityType + "</TARGETOBJECT><TARGETENTITY><SELECTLIST><EXPRESSION><FIELDNAME>" + EntityType
                    + "ID</FIELDNAME></EXPRESSION></SELECTLIST><FILTERLIST><FILTER><FILTERID>1</FILTERID><EXPRESSION>" + EntityType + "ID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>"
                    + ID + "</EXPRESSIONVALUE></FILTER></FILTERLIST>" + string.Concat(associations.Select(x => "<RELATIONSHIP NAME='" + x.LocalName + "'><SELECTLIST>"
                    + string.Concat(x.ChildNodes.OfType<XmlElement>().Select(f => "<EXPRESSION><FIELDNAME>" + f.LocalName + "</FIELDNAME></EXPRESSION>"))
                    + "</SELECTLIST></RELATIONSHIP>")) + "</TARGETENTITY></SEARCH>", ref found);
                if (!string.IsNullOrEmpty(error))
                    return error;
                record = (XmlElement)record.CloneNode(true);
                XmlDocument answer = associations.Count == 0 ? null : Parse(found);
                foreach (XmlElement related in associations.Select(x => answer.SelectSingleNode("/*/*/" + x.LocalName)).OfType<XmlElement>())
                {
                    foreach (XmlNode plain in record.SelectNodes(related.LocalName).OfType<XmlNode>().ToList())
                        record.RemoveChild(plain);
                    record.AppendChild(record.OwnerDocument.ImportNode(related, true));
                }
                output = "<" + EntityType + "COLLECTION>" + record.OuterXml + "</" + EntityType + "COLLECTION>";
                return null;
            });
            EntityXML = output;
            return result;
        }

        // A SEARCH filter goes to the search engine; any other filter XML keeps the records whose fields equal
        // the filter's non-empty leaf elements of the same name.
        private string List(string EntityType, string FilterXML, out string ListXML)
        {
            string output = null;
            string result = Run(delegate (Store store)
            {
                if (!string.IsNullOrEmpty(FilterXML) && FilterXML.TrimStart().StartsWith("<SEARCH", StringComparison.OrdinalIgnoreCase))
                    return store.Search(FilterXML, ref output);
                XmlDocument records = store.Load(EntityType);
                List<XmlElement> conditions = string.IsNullOrEmpty(FilterXML) ? new List<XmlElement>()
                    : Parse(FilterXML).SelectNodes("//*[not(*)]").OfType<XmlElement>().Where(x => x.InnerText.Trim().Length > 0).ToList();
                StringBuilder list = new StringBuilder("<" + EntityType + "COLLECTION>");
                foreach (XmlElement record in records.DocumentElement.SelectNodes(EntityType))
                {
                    bool keep = true;
                    foreach (XmlElement condition in conditions)
                    {
                        if (records.DocumentElement.SelectSingleNode(EntityType + "/" + condition.LocalName) == null)
                            continue;
                        keep &= record.SelectNodes(condition.LocalName).OfType<XmlNode>().Any(x => string.Equals(x.InnerText.Trim(), condition.InnerText.Trim(), StringComparison.OrdinalIgnoreCase));
                    }
                    if (keep)
                        list.Append(record.OuterXml);
                }
                output = list.Append("</" + EntityType + "COLLECTION>").ToString();
                return null;
            });
            ListXML = output;
            return result;
        }

        private string ListByField(string EntityType, string FieldName, string Value, ref string ListXML)
        {
            string output;
            string result = List(EntityType, "<FILTER><" + FieldName + ">" + SecurityElement.Escape(Value) + "</" + FieldName + "></FILTER>", out output);
            if (result == null)
                ListXML = output;
            return result;
        }

        // Writes each input entity into its record (Store.UpdateRecord); the updated records go back in EntityXML.
        private string Update(string EntityType, ref string EntityXML)
        {
            string input = EntityXML;
            string output = null;
            string result = Run(delegate (Store store)
            {
                XmlDocument document = Parse(input);
                XmlDocument records = store.Load(EntityType);
                List<XmlElement> entities = Entities(document, EntityType);
                if (entities.Count == 0)
                    return Error("ERR_SP_NOENTITY", "The input holds no " + EntityType + ".");
                foreach (XmlElement entity in entities)
                {
                    string id = Text(entity, EntityType + "ID");
                    XmlElement record = EntityStore.FindRecord(records, EntityType, id);
                    if (record == null)
                        return NotFound(EntityType, id);
                    string error = store.UpdateRecord(EntityType, entity, record);
                    if (error != null)
                        return error;
                    entity.ParentNode.ReplaceChild(document.ImportNode(record, true), entity);
                }
                store.Save(EntityType, records);
                output = document.OuterXml;
                return null;
            });
            if (result == null)
                EntityXML = output;
            return result;
        }

        // IDs: a number, a comma separated list, or XML whose leaf elements hold the IDs.
        private string Delete(string EntityType, string IDs)
        {
            return Run(delegate (Store store)
            {
                XmlDocument records = store.Load(EntityType);
                List<string> ids = SplitIDs(IDs);
                if (ids.Count == 0)
                    return Error("ERR_SP_NOID", "No " + EntityType + " ID was given.");
                foreach (string id in ids)
                {
                    XmlElement record = EntityStore.FindRecord(records, EntityType, id);
                    if (record == null)
                        return NotFound(EntityType, id);
                    if ((EntityType == "PLAN" || EntityType == "MARKETINGACTIVITY") && store.Children(EntityType, id).Count > 0)
                        return Error("ERR_SP_SUBACTIVITIESPRESENT", EntityType + " " + id + " still has activities under it.");
                }
                foreach (string id in ids)
                    store.Remove(EntityType, id);
                return null;
            });
        }

        private string SetStatus(string EntityType, string EntityXML, string FieldName, string Value)
        {
            return Run(delegate (Store store)
            {
                XmlDocument records = store.Load(EntityType);
                List<XmlElement> entities = Entities(Parse(EntityXML), EntityType);
                if (entities.Count == 0)
                    return Error("ERR_SP_NOENTITY", "The input holds no " + EntityType + ".");
                foreach (XmlElement entity in entities)
                {
                    XmlElement record = EntityStore.FindRecord(records, EntityType, Text(entity, EntityType + "ID"));
                    if (record == null)
                        return NotFound(EntityType, Text(entity, EntityType + "ID"));
                    SetField(record, FieldName, Value);
                }
                store.Save(EntityType, records);
                return null;
            });
        }

        // Runs a change of commitments, then moves the AVAILABLE amount of each activity by what its commitments
        // held before the change less what they hold after it.
        private string KeepAvailable(Func<string> Change)
        {
            lock (EntityStore.Lock)
            {
                Dictionary<string, double> before = null;
                Run(delegate (Store store) { before = store.Committed(); return null; });
                return Change() ?? Run(delegate (Store store) { return store.MoveAvailable(before); });
            }
        }

        private string Release(ref string MarketingActivityXML)
        {
            string input = MarketingActivityXML;
            string output = null;
            string result = Run(delegate (Store store)
            {
                XmlDocument document = Parse(input);
                XmlDocument activities = store.Load("MARKETINGACTIVITY");
                List<XmlElement> entities = Entities(document, "MARKETINGACTIVITY");
                if (entities.Count == 0)
                    return Error("ERR_SP_NOENTITY", "The input holds no MARKETINGACTIVITY.");
                foreach (XmlElement entity in entities)
                {
                    string id = Text(entity, "MARKETINGACTIVITYID");
                    XmlElement record = EntityStore.FindRecord(activities, "MARKETINGACTIVITY", id);
                    string parentType, parentID;
                    if (record == null)
                        return NotFound("MARKETINGACTIVITY", id);
                    if (!store.FindParent(id, out parentType, out parentID))
                        return Error("ERR_SP_NOPARENT", "MARKETINGACTIVITY " + id + " has no parent to release money to.");
                    double released = Amount(record, "UNUTILISEDAMOUNT");
                    XmlElement parent = EntityStore.FindRecord(parentType == "PLAN" ? store.Load("PLAN") : activities, parentType, parentID);
                    SetField(parent, "UNUTILISEDAMOUNT", Format(Amount(parent, "UNUTILISEDAMOUNT") + released));
                    SetField(record, "ALLOCATEDAMOUNT", Format(Amount(record, "ALLOCATEDAMOUNT") - released));
                    SetField(record, "UNUTILISEDAMOUNT", Format(0));
                    SetField(entity, "RELEASEDAMOUNT", Format(released));
                    if (parentType == "PLAN")
                        store.Save("PLAN", store.Load("PLAN"));
                }
                store.Save("MARKETINGACTIVITY", activities);
                output = document.OuterXml;
                return null;
            });
            if (result == null)
                MarketingActivityXML = output;
            return result;
        }

        private string Search(string SearchXML, ref string OutputXML)
        {
            string output = OutputXML;
            string result = Run(delegate (Store store) { return store.Search(SearchXML, ref output); });
            OutputXML = output;
            return result;
        }

        private string OpenSandbox(string SandboxType, string ParamXML, ref string SandboxXML)
        {
            string output = null;
            string result = Run(delegate (Store store)
            {
                string planID = Text(Parse(ParamXML).DocumentElement, "descendant-or-self::PLANID");
                XmlDocument plans = store.Load("PLAN");
                XmlElement plan = EntityStore.FindRecord(plans, "PLAN", planID);
                if (plan == null)
                    return NotFound("PLAN", planID);
                if (store.Load("SANDBOX").DocumentElement.SelectSingleNode("SANDBOX[SANDBOX_PLAN='" + planID + "' and STATUS='Draft']") != null)
                    return Error("ERR_SP_PLANLOCKEDFORBULKUPDATES", "PLAN " + planID + " is already in a bulk update.");
                DateTime now = DateTime.Now;
                string date = "<DAY>" + now.Day + "</DAY><MONTH>" + now.Month + "</MONTH><YEAR>" + now.Year + "</YEAR><HOUR>" + now.Hour + "</HOUR><MINUTE>" + now.Minute + "</MINUTE><SECOND>" + now.Second + "</SECOND>";
                XmlDocument logInfo = Parse("<SANDBOXLOGINFO><USERNAME>" + SecurityElement.Escape(Welbeza.Solutions.ALSolutionCommon.GetFormattedUserName(ALServiceHeaderValue.UserID.ToString(),
                    ALServiceHeaderValue.TenantName, ALServiceHeaderValue.Language)) + "</USERNAME><OPERATION>Lock</OPERATION><OPERATIONDATE>" + date + "</OPERATIONDATE></SANDBOXLOGINFO>");
                store.CreateRecord("SANDBOXLOGINFO", logInfo.DocumentElement);
                XmlDocument sandbox = Parse("<SANDBOX><SANDBOXTYPE>" + SandboxType + "</SANDBOXTYPE><STATUS>Draft</STATUS><CREATIONTIME>" + date + "</CREATIONTIME><ISSANDBOXLOCKED>1</ISSANDBOXLOCKED>"
                    + "<SANDBOX_PLAN TYPE='RELATION' OBJECT='PLAN'>" + planID + "</SANDBOX_PLAN><SANDBOX_LOCKEDBY TYPE='RELATION' OBJECT='USER'>" + ALServiceHeaderValue.UserID
                    + "</SANDBOX_LOCKEDBY><SANDBOX_SANDBOXLOGINFO TYPE='RELATION' OBJECT='SANDBOXLOGINFO'>" + Text(logInfo.DocumentElement, "SANDBOXLOGINFOID")
                    + "</SANDBOX_SANDBOXLOGINFO><SANDBOX_XML>" + store.PlanTree(planID) + "</SANDBOX_XML></SANDBOX>");
                string error = store.CreateRecord("SANDBOX", sandbox.DocumentElement);
                if (error != null)
                    return error;
                store.Relate("PLAN", planID, "PLAN_SANDBOX", "SANDBOX", Text(sandbox.DocumentElement, "SANDBOXID"));
                plans = store.Load("PLAN");
                SetField(EntityStore.FindRecord(plans, "PLAN", planID), "BULKUPDATESFLAG", "1");
                store.Save("PLAN", plans);
                output = sandbox.OuterXml;
                return null;
            });
            if (result == null)
                SandboxXML = output;
            return result;
        }

        private string ChangeUser(string OldUserID, string NewUserID, string SearchXML, bool Replace, ref string AuditInfo)
        {
            string audit = null;
            string result = Run(delegate (Store store)
            {
                if (string.IsNullOrEmpty(OldUserID) || string.IsNullOrEmpty(NewUserID))
                    return Error("ERR_SP_NOUSER", "Both users must be given.");
                StringBuilder log = new StringBuilder("<AUDITINFO>");
                foreach (KeyValuePair<string, List<string>> found in store.FoundRecords(SearchXML))
                {
                    XmlDocument records = store.Load(found.Key);
                    foreach (string id in found.Value)
                    {
                        XmlElement record = EntityStore.FindRecord(records, found.Key, id);
                        if (record == null)
                            continue;
                        foreach (XmlElement relation in record.ChildNodes.OfType<XmlElement>().Where(x => store.IsUserRelation(x) && x.InnerText.Trim() == OldUserID).ToList())
                        {
                            if (!record.SelectNodes(relation.LocalName).OfType<XmlNode>().Any(x => x.InnerText.Trim() == NewUserID))
                            {
                                XmlElement added = (XmlElement)record.InsertAfter(relation.CloneNode(true), relation);
                                added.InnerText = NewUserID;
                            }
                            if (Replace)
                                record.RemoveChild(relation);
                            log.AppendFormat("<ENTRY OPERATION='{0}' ENTITY='{1}' ID='{2}' ROLE='{3}' OLDUSERID='{4}' NEWUSERID='{5}'/>", Replace ? "REPLACE" : "CLONE",
                                             found.Key, id, relation.LocalName, SecurityElement.Escape(OldUserID), SecurityElement.Escape(NewUserID));
                        }
                    }
                    store.Save(found.Key, records);
                }
                audit = log.Append("</AUDITINFO>").ToString();
                return null;
            });
            if (result == null)
                AuditInfo = audit;
            return result;
        }

        private static string ApplyRates(Store store, IEnumerable<string> WorkItemIDs)
        {
            XmlDocument workItems = store.Load("WORKITEM");
            XmlDocument rateCardItems = store.Load("RATECARDITEM");
            foreach (string id in WorkItemIDs)
            {
                XmlElement workItem = EntityStore.FindRecord(workItems, "WORKITEM", id);
                if (workItem == null)
                    return NotFound("WORKITEM", id);
                XmlElement rateCardItem = EntityStore.FindRecord(rateCardItems, "RATECARDITEM", Text(workItem, "WORKITEM_RATECARDITEM"));
                if (rateCardItem == null)
                    return NotFound("RATECARDITEM", Text(workItem, "WORKITEM_RATECARDITEM"));
                SetField(workItem, "RATE", Text(rateCardItem, "RATE"));
            }
            store.Save("WORKITEM", workItems);
            return null;
        }

        // ---------- small helpers ----------
        private static string Error(string Code, string Description)
        {
            return "<ERRORCOLLECTION><ERROR><CODE>" + SecurityElement.Escape(Code) + "</CODE><DESCRIPTION>" + SecurityElement.Escape(Description) + "</DESCRIPTION></ERROR></ERRORCOLLECTION>";
        }

        private static string NotFound(string EntityType, string ID)
        {
            return Error("ERR_SP_" + EntityType + "_NOTFOUND", EntityType + " " + ID + " does not exist.");
        }

        private static XmlDocument Parse(string Xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(Xml);
            return document;
        }

        // The outermost elements named EntityType (the root itself when it is one).
        private static List<XmlElement> Entities(XmlDocument Document, string EntityType)
        {
            return Document.SelectNodes("//" + EntityType + "[not(ancestor::" + EntityType + ")]").OfType<XmlElement>().ToList();
        }

        private static bool IsRelation(XmlElement Field)
        {
            return string.Equals(Field.GetAttribute("TYPE"), "RELATION", StringComparison.OrdinalIgnoreCase);
        }

        // The type that holds a relation: its OBJECT attribute, else the part of its name before the first '_'.
        private static string OwnerType(XmlElement Relation)
        {
            string owner = Relation.GetAttribute("OBJECT");
            return owner.Length > 0 ? owner : Relation.LocalName.Split('_')[0];
        }

        private static string Text(XmlNode Node, string XPath)
        {
            XmlNode child = Node == null ? null : Node.SelectSingleNode(XPath);
            return child == null ? "" : child.InnerText.Trim();
        }

        private static double Amount(XmlNode Node, string Name)
        {
            double value;
            return double.TryParse(Text(Node, Name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private static string Format(double Amount)
        {
            return Amount.ToString("R", CultureInfo.InvariantCulture);
        }

        private static XmlElement SetField(XmlElement Record, string Name, string Value)
        {
            XmlElement field = (XmlElement)Record.SelectSingleNode(Name) ?? (XmlElement)Record.AppendChild(Record.OwnerDocument.CreateElement(Name));
            field.InnerText = Value ?? "";
            return field;
        }

        private static List<string> SplitIDs(string IDs)
        {
            if (string.IsNullOrEmpty(IDs))
                return new List<string>();
            if (IDs.TrimStart().StartsWith("<"))
                return Parse(IDs).SelectNodes("//*[not(*)]").OfType<XmlNode>().Select(x => x.InnerText.Trim()).Where(x => x.Length > 0).ToList();
            return IDs.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }

        /// <summary>
        /// The tenant's store for one call: types are loaded once and saved whole.
        /// </summary>
        private sealed class Store
        {
            private readonly ALServiceHeader m_Header;
            private readonly EntityStore m_Store;
            private readonly Dictionary<string, XmlDocument> m_Loaded = new Dictionary<string, XmlDocument>();

            public Store(ALServiceHeader Header)
            {
                m_Header = Header;
                m_Store = new EntityStore(Header.TenantName);
            }

            public XmlDocument Load(string EntityType)
            {
                XmlDocument records;
                if (!m_Loaded.TryGetValue(EntityType, out records))
                {
                    records = m_Store.Load(EntityType);
                    m_Loaded[EntityType] = records;
                }
                return records;
            }

            public void Save(string EntityType, XmlDocument Records)
            {
                if (EntityType == "MARKETINGACTIVITY")
                    KeepSummaries(Records);
                m_Store.Save(EntityType, Records);
            }

            // Each activity has a FINANCIALSUMMARY (MARKETINGACTIVITY_FINANCIALSUMMARY), made with it: BUDGETED is its
            // ALLOCATEDAMOUNT, UNALLOCATED its UNUTILISEDAMOUNT (else ALLOCATEDAMOUNT), and AVAILABLE moves as ALLOCATEDAMOUNT moves.
            private void KeepSummaries(XmlDocument Activities)
            {
                XmlDocument summaries = Load("FINANCIALSUMMARY");
                foreach (XmlElement activity in Activities.DocumentElement.SelectNodes("MARKETINGACTIVITY"))
                {
                    XmlElement summary = EntityStore.FindRecord(summaries, "FINANCIALSUMMARY", Text(activity, "MARKETINGACTIVITY_FINANCIALSUMMARY"));
                    bool made = summary == null;
                    if (made)
                    {
                        summary = (XmlElement)summaries.DocumentElement.AppendChild(summaries.CreateElement("FINANCIALSUMMARY"));
                        XmlElement link = SetField(activity, "MARKETINGACTIVITY_FINANCIALSUMMARY", SetField(summary, "FINANCIALSUMMARYID", m_Store.NewID("FINANCIALSUMMARY", summaries)).InnerText);
                        link.SetAttribute("TYPE", "RELATION");
                        link.SetAttribute("OBJECT", "FINANCIALSUMMARY");
                    }
                    double allocated = Amount(activity, "ALLOCATEDAMOUNT");
                    if (made || summary.SelectSingleNode("BUDGETED") != null)
                        SetAmount(summary, "AVAILABLE", Amount(summary, "AVAILABLE/AMOUNT") + allocated - Amount(summary, "BUDGETED/AMOUNT"));
                    SetAmount(summary, "BUDGETED", allocated);
                    SetAmount(summary, "UNALLOCATED", activity.SelectSingleNode("UNUTILISEDAMOUNT") == null ? allocated : Amount(activity, "UNUTILISEDAMOUNT"));
                }
                m_Store.Save("FINANCIALSUMMARY", summaries);
            }

            private static void SetAmount(XmlElement Record, string Name, double Amount)
            {
                SetField((XmlElement)Record.SelectSingleNode(Name) ?? SetField(Record, Name, ""), "AMOUNT", Format(Amount));
            }

            // The fields the server gives a record: a new plan is not locked for RC-forecast editing; the caller becomes
            // the creator of a new plan or activity and the modifier of a new or changed one, unless the request names them;
            // a new activity's ACTIVITYLEVEL is 1 under a plan, one more than its parent activity's under an activity.
            public void KeepServerFields(string EntityType, XmlElement Entity, XmlElement Record)
            {
                if (EntityType == "PLAN" && Record == null && Entity.SelectSingleNode("ISRCFORECASTLOCKED") == null)
                    SetField(Entity, "ISRCFORECASTLOCKED", "0");
                if (EntityType == "MARKETINGACTIVITY" && Record == null && Entity.SelectSingleNode("ACTIVITYLEVEL") == null)
                {
                    XmlNode parent = Entity.SelectSingleNode("MARKETINGACTIVITY_HIERARCHY[@HIERARCHY='BOTTOMUP']");
                    string parentLevel = parent != null ? Text(EntityStore.FindRecord(Load("MARKETINGACTIVITY"), "MARKETINGACTIVITY", parent.InnerText.Trim()), "ACTIVITYLEVEL")
                        : Entity.SelectSingleNode("PLAN_MARKETINGACTIVITIES[@HIERARCHY='BOTTOMUP']") != null ? "0" : "";
                    int level;
                    if (int.TryParse(parentLevel, out level))
                        SetField(Entity, "ACTIVITYLEVEL", (level + 1).ToString());
                }
                string prefix = EntityType == "PLAN" ? "PLAN_" : EntityType == "MARKETINGACTIVITY" ? "MARKETING_ACTIVITY_" : null;
                foreach (string role in prefix == null ? new string[0] : Record == null ? new[] { "CREATOR", "MODIFIER" } : new[] { "MODIFIER" })
                {
                    if (Entity.SelectSingleNode(prefix + role) != null)
                        continue;
                    if (Record != null)
                        foreach (XmlNode old in Record.SelectNodes(prefix + role).OfType<XmlNode>().ToList())
                            Record.RemoveChild(old);
                    XmlElement user = SetField(Entity, prefix + role, m_Header.UserID.ToString());
                    user.SetAttribute("TYPE", "RELATION");
                    user.SetAttribute("OBJECT", "USER");
                }
            }

            public static XmlElement PlainRelation(XmlDocument Records, XmlElement Relation)
            {
                XmlElement copy = (XmlElement)Records.ImportNode(Relation, true);
                copy.SetAttribute("TYPE", "RELATION");
                copy.RemoveAttribute("NEW");
                copy.RemoveAttribute("HIERARCHY");
                return copy;
            }

            // Writes Entity into Record: plain fields replace the record's; relations are added, or removed with DISASSOCIATE='TRUE'.
            public string UpdateRecord(string EntityType, XmlElement Entity, XmlElement Record)
            {
                string id = Text(Record, EntityType + "ID");
                KeepServerFields(EntityType, Entity, Record);
                string error = KeepHeld(Entity, Record);
                if (error != null)
                    return error;
                foreach (XmlElement field in Entity.ChildNodes.OfType<XmlElement>().Where(x => x.LocalName != EntityType + "ID").ToList())
                {
                    if (!IsRelation(field))
                    {
                        foreach (XmlNode old in Record.SelectNodes(field.LocalName))
                            Record.RemoveChild(old);
                        Record.AppendChild(Record.OwnerDocument.ImportNode(field, true));
                    }
                    else if (field.GetAttribute("HIERARCHY") == "BOTTOMUP")
                        Relate(OwnerType(field), field.InnerText.Trim(), field.LocalName, EntityType, id);
                    else if (field.GetAttribute("DISASSOCIATE") == "TRUE")
                    {
                        foreach (XmlNode old in Record.SelectNodes(field.LocalName).OfType<XmlNode>().Where(x => x.InnerText.Trim() == field.InnerText.Trim()).ToList())
                            Record.RemoveChild(old);
                    }
                    else if (!Record.SelectNodes(field.LocalName).OfType<XmlNode>().Any(x => x.InnerText.Trim() == field.InnerText.Trim()))
                        Record.AppendChild(PlainRelation(Record.OwnerDocument, field));
                }
                return null;
            }

            // A relation element that holds records (ESTIMATE_ESTIMATEEXPIREINFO/ESTIMATEEXPIREINFO, FORECASTCONFIGURATION_FORECASTPERIODS/
            // FORECASTPERIODS) keeps each as a record of its type, updated when it names its ID, else created, and becomes plain links
            // to them in Entity. On a change they replace Record's links of that name, and the records no longer linked are removed,
            // unless the holder's records are marked MODIFIED='TRUE' (changes of those records, beside which the others stay).
            private string KeepHeld(XmlElement Entity, XmlElement Record)
            {
                List<XmlElement> holders = Entity.ChildNodes.OfType<XmlElement>()
                    .Where(x => x.SelectSingleNode("*") != null && (IsRelation(x) || m_Store.GetRelatedType(x.LocalName, false) != null)).ToList();
                List<XmlElement> dropped = new List<XmlElement>();
                foreach (string name in Record == null ? new List<string>() : holders.Where(x => x.SelectSingleNode("*[@MODIFIED='TRUE']") == null).Select(x => x.LocalName).Distinct().ToList())
                    foreach (XmlElement old in Record.SelectNodes(name).OfType<XmlElement>().ToList())
                        dropped.Add((XmlElement)Record.RemoveChild(old));
                foreach (XmlElement holder in holders)
                {
                    foreach (XmlElement held in holder.ChildNodes.OfType<XmlElement>().ToList())
                    {
                        string type = held.LocalName, id = Text(held, type + "ID");
                        XmlElement record = id.Length == 0 ? null : EntityStore.FindRecord(Load(type), type, id);
                        string error = id.Length == 0 ? CreateRecord(type, held) : record == null ? NotFound(type, id) : UpdateRecord(type, held, record);
                        if (error != null)
                            return error;
                        if (record != null)
                            Save(type, Load(type));
                        XmlElement link = (XmlElement)Entity.InsertBefore(Entity.OwnerDocument.CreateElement(holder.LocalName), holder);
                        link.SetAttribute("TYPE", "RELATION");
                        link.SetAttribute("OBJECT", type);
                        link.InnerText = Text(held, type + "ID");
                    }
                    Entity.RemoveChild(holder);
                }
                foreach (XmlElement old in dropped.Where(x => RelatedType(x) != null && !Entity.SelectNodes(x.LocalName).OfType<XmlNode>().Any(l => l.InnerText.Trim() == x.InnerText.Trim())))
                    Remove(RelatedType(old), old.InnerText.Trim());
                return null;
            }

            // The type a link names: its OBJECT attribute, else the related type that RELATIONSHIPS.xml declares.
            private string RelatedType(XmlElement Link)
            {
                return Link.GetAttribute("OBJECT").Length > 0 ? Link.GetAttribute("OBJECT") : m_Store.GetRelatedType(Link.LocalName, false);
            }

            // Removes a record and every link to it that the records of the store hold.
            public void Remove(string EntityType, string ID)
            {
                XmlDocument records = Load(EntityType);
                XmlElement record = EntityStore.FindRecord(records, EntityType, ID);
                if (record != null)
                    records.DocumentElement.RemoveChild(record);
                Save(EntityType, records);
                foreach (string type in new DirectoryInfo(m_Store.DataFolder).GetFiles("*.xml").Select(x => Path.GetFileNameWithoutExtension(x.Name)).Union(m_Loaded.Keys).ToList())
                {
                    XmlDocument holders = Load(type);
                    List<XmlElement> links = holders.DocumentElement.SelectNodes("*/*[not(@PARENTID='TRUE')]").OfType<XmlElement>()
                        .Where(x => IsRelation(x) && x.InnerText.Trim() == ID && RelatedType(x) == EntityType).ToList();
                    foreach (XmlElement link in links)
                        link.ParentNode.RemoveChild(link);
                    if (links.Count > 0)
                        Save(type, holders);
                }
            }

            // Adds Entity as a new record; its new ID is written into Entity (<TYPE>ID first).
            public string CreateRecord(string EntityType, XmlElement Entity)
            {
                string held = KeepHeld(Entity, null);
                if (held != null)
                    return held;
                XmlDocument records = Load(EntityType);
                string id = m_Store.NewID(EntityType, records);
                XmlElement record = records.CreateElement(EntityType);
                record.AppendChild(records.CreateElement(EntityType + "ID")).InnerText = id;
                List<XmlElement> bottomUp = new List<XmlElement>();
                foreach (XmlElement field in Entity.ChildNodes.OfType<XmlElement>().Where(x => x.LocalName != EntityType + "ID"))
                {
                    if (IsRelation(field) && field.GetAttribute("HIERARCHY") == "BOTTOMUP")
                        bottomUp.Add(field);
                    else if (IsRelation(field))
                        record.AppendChild(PlainRelation(records, field));
                    else
                        record.AppendChild(records.ImportNode(field, true));
                }
                foreach (XmlElement relation in bottomUp)
                    if (EntityStore.FindRecord(Load(OwnerType(relation)), OwnerType(relation), relation.InnerText.Trim()) == null)
                        return NotFound(OwnerType(relation), relation.InnerText.Trim());
                records.DocumentElement.AppendChild(record);
                Save(EntityType, records);
                foreach (XmlElement relation in bottomUp)
                    Relate(OwnerType(relation), relation.InnerText.Trim(), relation.LocalName, EntityType, id);
                XmlNode key = Entity.SelectSingleNode(EntityType + "ID");
                if (key == null)
                    key = Entity.PrependChild(Entity.OwnerDocument.CreateElement(EntityType + "ID"));
                key.InnerText = id;
                return null;
            }

            public void Relate(string OwnerType, string OwnerID, string RelationName, string RelatedType, string RelatedID)
            {
                XmlDocument records = Load(OwnerType);
                XmlElement owner = EntityStore.FindRecord(records, OwnerType, OwnerID);
                if (owner == null || owner.SelectNodes(RelationName).OfType<XmlNode>().Any(x => x.InnerText.Trim() == RelatedID))
                    return;
                XmlElement relation = (XmlElement)owner.AppendChild(records.CreateElement(RelationName));
                relation.SetAttribute("TYPE", "RELATION");
                relation.SetAttribute("OBJECT", RelatedType);
                relation.InnerText = RelatedID;
                Save(OwnerType, records);
                if (RelationName == "PLAN_MARKETINGACTIVITIES")
                    Relate(RelatedType, RelatedID, "MARKETING_ACTIVITIES_FOR_PLAN", OwnerType, OwnerID);
            }

            public void Unrelate(string OwnerType, string OwnerID, string RelationName, string RelatedID)
            {
                XmlDocument records = Load(OwnerType);
                XmlElement owner = EntityStore.FindRecord(records, OwnerType, OwnerID);
                if (owner == null)
                    return;
                foreach (XmlNode relation in owner.SelectNodes(RelationName).OfType<XmlNode>().Where(x => x.InnerText.Trim() == RelatedID).ToList())
                    owner.RemoveChild(relation);
                Save(OwnerType, records);
                if (RelationName == "PLAN_MARKETINGACTIVITIES")
                    Unrelate("MARKETINGACTIVITY", RelatedID, "MARKETING_ACTIVITIES_FOR_PLAN", OwnerID);
            }

            // The activity or plan that holds ActivityID in its hierarchy relation.
            public bool FindParent(string ActivityID, out string ParentType, out string ParentID)
            {
                foreach (string type in new[] { "MARKETINGACTIVITY", "PLAN" })
                {
                    string relation = type == "PLAN" ? "PLAN_MARKETINGACTIVITIES" : "MARKETINGACTIVITY_HIERARCHY";
                    foreach (XmlElement record in Load(type).DocumentElement.SelectNodes(type))
                    {
                        if (record.SelectNodes(relation).OfType<XmlNode>().Any(x => x.InnerText.Trim() == ActivityID))
                        {
                            ParentType = type;
                            ParentID = Text(record, type + "ID");
                            return true;
                        }
                    }
                }
                ParentType = null;
                ParentID = null;
                return false;
            }

            public List<string> Children(string EntityType, string ID)
            {
                XmlElement record = EntityStore.FindRecord(Load(EntityType), EntityType, ID);
                string relation = EntityType == "PLAN" ? "PLAN_MARKETINGACTIVITIES" : "MARKETINGACTIVITY_HIERARCHY";
                return record == null ? new List<string>() : record.SelectNodes(relation).OfType<XmlNode>().Select(x => x.InnerText.Trim()).ToList();
            }

            public List<string> Descendants(string ActivityID)
            {
                List<string> found = new List<string>();
                Queue<string> pending = new Queue<string>(Children("MARKETINGACTIVITY", ActivityID));
                while (pending.Count > 0)
                {
                    string id = pending.Dequeue();
                    if (found.Contains(id))
                        continue;
                    found.Add(id);
                    foreach (string child in Children("MARKETINGACTIVITY", id))
                        pending.Enqueue(child);
                }
                return found;
            }

            // The plan with its activities nested under it (each MARKETINGACTIVITY inside its parent).
            public string PlanTree(string PlanID)
            {
                StringBuilder tree = new StringBuilder();
                XmlElement plan = EntityStore.FindRecord(Load("PLAN"), "PLAN", PlanID);
                tree.Append("<PLAN>");
                foreach (XmlElement field in plan.ChildNodes.OfType<XmlElement>().Where(x => !IsRelation(x)))
                    tree.Append(field.OuterXml);
                foreach (string child in Children("PLAN", PlanID))
                    AppendActivity(tree, child, 0);
                return tree.Append("</PLAN>").ToString();
            }

            private void AppendActivity(StringBuilder Tree, string ActivityID, int Depth)
            {
                XmlElement activity = EntityStore.FindRecord(Load("MARKETINGACTIVITY"), "MARKETINGACTIVITY", ActivityID);
                if (activity == null || Depth > 50)
                    return;
                Tree.Append("<MARKETINGACTIVITY>");
                foreach (XmlElement field in activity.ChildNodes.OfType<XmlElement>().Where(x => !IsRelation(x)))
                    Tree.Append(field.OuterXml);
                foreach (string child in Children("MARKETINGACTIVITY", ActivityID))
                    AppendActivity(Tree, child, Depth + 1);
                Tree.Append("</MARKETINGACTIVITY>");
            }

            // Closes the open sandboxes named in SandboxXML; Apply writes their plan tree's amounts into the records.
            public string CloseSandboxes(string SandboxXML, string Status, bool Apply)
            {
                XmlDocument input = Parse(SandboxXML);
                XmlDocument sandboxes = Load("SANDBOX");
                List<string> ids = input.SelectNodes("//SANDBOXID").OfType<XmlNode>().Select(x => x.InnerText.Trim()).Distinct().ToList();
                if (ids.Count == 0)
                    return Error("ERR_SP_NOID", "No SANDBOX ID was given.");
                foreach (string id in ids)
                {
                    XmlElement sandbox = EntityStore.FindRecord(sandboxes, "SANDBOX", id);
                    if (sandbox == null)
                        return NotFound("SANDBOX", id);
                    if (Text(sandbox, "STATUS") != "Draft")
                        return Error("ERR_SP_SANDBOXCLOSED", "SANDBOX " + id + " is " + Text(sandbox, "STATUS") + ".");
                    if (Apply)
                    {
                        XmlNode tree = input.SelectSingleNode("//SANDBOX[SANDBOXID='" + id + "']/SANDBOX_XML") ?? sandbox.SelectSingleNode("SANDBOX_XML");
                        foreach (string type in new[] { "PLAN", "MARKETINGACTIVITY" })
                        {
                            XmlDocument records = Load(type);
                            foreach (XmlElement row in tree.SelectNodes(".//" + type))
                            {
                                XmlElement record = EntityStore.FindRecord(records, type, Text(row, type + "ID"));
                                if (record == null)
                                    return NotFound(type, Text(row, type + "ID"));
                                foreach (string amount in new[] { "ALLOCATEDAMOUNT", "UNUTILISEDAMOUNT", "FORECASTEDAMOUNT" })
                                    if (row.SelectSingleNode(amount) != null)
                                        SetField(record, amount, Text(row, amount));
                            }
                            Save(type, records);
                        }
                    }
                    SetField(sandbox, "STATUS", Status);
                    SetField(sandbox, "ISSANDBOXLOCKED", "0");
                    foreach (XmlNode lockedBy in sandbox.SelectNodes("SANDBOX_LOCKEDBY"))
                        sandbox.RemoveChild(lockedBy);
                    XmlDocument plans = Load("PLAN");
                    XmlElement plan = EntityStore.FindRecord(plans, "PLAN", Text(sandbox, "SANDBOX_PLAN"));
                    if (plan != null)
                    {
                        SetField(plan, "BULKUPDATESFLAG", "0");
                        Save("PLAN", plans);
                    }
                }
                Save("SANDBOX", sandboxes);
                return null;
            }

            // Activity ID -> the OUTSTANDINGCOMMITTEDAMOUNT of its commitments that are not void (STATUS Void).
            public Dictionary<string, double> Committed()
            {
                Dictionary<string, double> committed = new Dictionary<string, double>();
                foreach (XmlElement commitment in Load("COMMITMENT").DocumentElement.SelectNodes("COMMITMENT[not(STATUS='Void')]"))
                {
                    foreach (XmlNode activity in commitment.SelectNodes("COMMITMENT_LIST"))
                    {
                        double amount;
                        committed.TryGetValue(activity.InnerText.Trim(), out amount);
                        committed[activity.InnerText.Trim()] = amount + Amount(commitment, "OUTSTANDINGCOMMITTEDAMOUNT/AMOUNT");
                    }
                }
                return committed;
            }

            // Gives each activity's FINANCIALSUMMARY/AVAILABLE back what its commitments held in Before and takes what they hold now.
            public string MoveAvailable(Dictionary<string, double> Before)
            {
                Dictionary<string, double> now = Committed();
                XmlDocument summaries = Load("FINANCIALSUMMARY");
                foreach (string activityID in Before.Keys.Union(now.Keys))
                {
                    double before, after;
                    Before.TryGetValue(activityID, out before);
                    now.TryGetValue(activityID, out after);
                    XmlElement activity = EntityStore.FindRecord(Load("MARKETINGACTIVITY"), "MARKETINGACTIVITY", activityID);
                    XmlElement summary = EntityStore.FindRecord(summaries, "FINANCIALSUMMARY", Text(activity, "MARKETINGACTIVITY_FINANCIALSUMMARY"));
                    XmlNode available = summary == null ? null : summary.SelectSingleNode("AVAILABLE/AMOUNT");
                    if (available != null && before != after)
                    {
                        available.InnerText = Format(Amount(summary, "AVAILABLE/AMOUNT") + before - after);
                        Save("FINANCIALSUMMARY", summaries);
                    }
                }
                return null;
            }

            public string Search(string SearchXML, ref string OutputXML)
            {
                return new WelbezaSearch(m_Header.UserID, m_Header.Language, m_Header.TenantName).GetHierarchialData(SearchXML, ref OutputXML);
            }

            // The records a search finds, by type: every element <TYPE> with a <TYPE>ID child in the answer.
            public Dictionary<string, List<string>> FoundRecords(string SearchXML)
            {
                string output = null;
                Dictionary<string, List<string>> found = new Dictionary<string, List<string>>();
                string error = Search(SearchXML, ref output);
                if (!string.IsNullOrEmpty(error))
                    throw new XmlException(error);
                foreach (XmlElement element in Parse(output).SelectNodes("//*[*[local-name() = concat(local-name(..), 'ID')]]"))
                {
                    if (!found.ContainsKey(element.LocalName))
                        found[element.LocalName] = new List<string>();
                    string id = Text(element, element.LocalName + "ID");
                    if (!found[element.LocalName].Contains(id))
                        found[element.LocalName].Add(id);
                }
                return found;
            }

            public bool IsUserRelation(XmlElement Field)
            {
                return IsRelation(Field) && (Field.GetAttribute("OBJECT") == "USER" || UserRelations.Contains(Field.LocalName) || m_Store.GetRelatedType(Field.LocalName, false) == "USER");
            }

            public string RemoveUsers(string UserList, string SearchXML, string ActivityType, string PlanType, ref string AuditInfo, ref string[] ModifiedActivities)
            {
                List<string> users = SplitIDs(UserList);
                List<string> modified = new List<string>();
                StringBuilder log = new StringBuilder("<AUDITINFO>");
                foreach (KeyValuePair<string, List<string>> found in FoundRecords(SearchXML))
                {
                    if (found.Key != ActivityType && found.Key != PlanType)
                        continue;
                    XmlDocument records = Load(found.Key);
                    foreach (string id in found.Value)
                    {
                        XmlElement record = EntityStore.FindRecord(records, found.Key, id);
                        if (record == null)
                            continue;
                        foreach (XmlElement relation in record.ChildNodes.OfType<XmlElement>().Where(x => IsUserRelation(x) && users.Contains(x.InnerText.Trim())).ToList())
                        {
                            record.RemoveChild(relation);
                            log.AppendFormat("<ENTRY OPERATION='REMOVE' ENTITY='{0}' ID='{1}' ROLE='{2}' USERID='{3}'/>", found.Key, id, relation.LocalName, SecurityElement.Escape(relation.InnerText.Trim()));
                            if (found.Key == ActivityType && !modified.Contains(id))
                                modified.Add(id);
                        }
                    }
                    Save(found.Key, records);
                }
                AuditInfo = log.Append("</AUDITINFO>").ToString();
                ModifiedActivities = modified.ToArray();
                return null;
            }

            // KPI value = sum of the entity's measurements of the KPI type's measurement type / DIVISOR (default 1).
            public string RecalculateKPIs(string KPITypeID, string EntityID, string EntityTypeName)
            {
                XmlDocument kpiTypes = Load("KPITYPE");
                XmlDocument measurements = Load("MEASUREMENT");
                XmlDocument kpis = Load("KPI");
                StringBuilder list = new StringBuilder("<KPICOLLECTION>");
                foreach (XmlElement kpiType in kpiTypes.DocumentElement.SelectNodes("KPITYPE"))
                {
                    string typeID = Text(kpiType, "KPITYPEID");
                    if (KPITypeID != null && typeID != KPITypeID)
                        continue;
                    string measurementType = Text(kpiType, "KPITYPE_MEASUREMENTTYPE");
                    double divisor = Amount(kpiType, "DIVISOR");
                    List<XmlElement> matching = measurements.DocumentElement.SelectNodes("MEASUREMENT").OfType<XmlElement>()
                        .Where(x => Text(x, "MEASUREMENT_MEASUREMENTTYPE") == measurementType && (EntityID == null || Text(x, "ENTITYID") == EntityID)).ToList();
                    foreach (IGrouping<string, XmlElement> entity in matching.GroupBy(x => Text(x, "ENTITYID") + "\n" + Text(x, "ENTITYTYPE")))
                    {
                        string[] key = entity.Key.Split('\n');
                        double value = entity.Sum(x => Amount(x, "VALUE")) / (divisor == 0 ? 1 : divisor);
                        XmlElement kpi = kpis.DocumentElement.SelectNodes("KPI").OfType<XmlElement>().FirstOrDefault(x => Text(x, "KPITYPEID") == typeID && Text(x, "ENTITYID") == key[0]);
                        if (kpi == null)
                        {
                            kpi = (XmlElement)kpis.DocumentElement.AppendChild(kpis.CreateElement("KPI"));
                            SetField(kpi, "KPIID", m_Store.NewID("KPI", kpis));
                            SetField(kpi, "KPITYPEID", typeID);
                            SetField(kpi, "ENTITYID", key[0]);
                            SetField(kpi, "ENTITYTYPE", key[1].Length > 0 ? key[1] : EntityTypeName ?? "");
                        }
                        SetField(kpi, "VALUE", Format(value));
                        list.Append(kpi.OuterXml);
                    }
                }
                Save("KPI", kpis);
                return list.Append("</KPICOLLECTION>").ToString();
            }

            public string Notify(string EventName, string DataXML)
            {
                return CreateRecord("NOTIFICATION", Parse("<NOTIFICATION><EVENT>" + SecurityElement.Escape(EventName) + "</EVENT><SENDER>" + m_Header.UserID
                                                          + "</SENDER><MESSAGE>" + DataXML + "</MESSAGE><CREATEDON>" + DateTime.Now.ToString("s") + "</CREATEDON></NOTIFICATION>").DocumentElement);
            }
        }
    }
}
