/*
 * Exposes the engine's operations for process steps, transitions, document consolidation, briefs,
 * brief types and deliverables. Each call builds a new ProcessManagerInterfaceClass or
 * ObjectManagerInterfaceClass from the engine's session, user, language and tenant, then forwards
 * the request. A null result means success. A non-null one is appended to the shared
 * ALEngineErrorObj under a method-specific code, and the error collection XML is returned. Write
 * operations wrap one ENTITY Operation in an OperationQueue. On success they read the entity back
 * out of the queue XML that Execute rewrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ObjectManagerInterfaceClass = Welbeza.Framework.OMInterface;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Linq;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        /// <summary>
        /// InputXML is passed by reference straight to the process manager, so whatever that call
        /// writes back reaches the caller even when it reports a failure. The result is null on
        /// success; otherwise it is the error collection after
        /// MWBENGINE_TRANSITION_UPDATETRANSITIONSFAILED has been appended.
        /// </summary>
        public string UpdateTransitions(ref string InputXML)
        {
            string strOutputXML = null;
            string rtnStr = null;
            ProcessManagerInterfaceClass objProcessManagerInterface = null;

            try
            {
                //Create the Object for the ProcessManagerInterface Class                
                objProcessManagerInterface = new ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);



                strOutputXML = objProcessManagerInterface.UpdateTransitions(ref InputXML);

                if (strOutputXML != null)
                {
                    // Only a null result counts as success here, so even an empty string from the
                    // process manager is recorded as a failure, with that text passed to
                    // AppendError alongside the code.
                    ALEngineErrorObj.AppendError("MWBENGINE_TRANSITION_UPDATETRANSITIONSFAILED", this.GetType().ToString(), "UpdateTransitions", null, strOutputXML);
                    rtnStr = ALEngineErrorObj.ErrorCollectionXML;
                }

                return rtnStr;
            }
            catch (System.Exception e)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_TRANSITION_UPDATETRANSITIONSFAILED", this.GetType().ToString(), "UpdateTransitions", e);
                // The text from PrepareExceptionXML is only written to the tenant's exception log.
                // rtnStr is then overwritten, so the caller receives the error collection and not
                // the exception XML.
                rtnStr = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, rtnStr);

                rtnStr = ALEngineErrorObj.ErrorCollectionXML;
                return rtnStr;
            }
        }

        public string GetStep(string StepID, string AssociationXML, string AttributesXML, out string ReturnActivityXML)
        {
            string strOutputXML = null;
            string rtnStr = null;
            ProcessManagerInterfaceClass objProcessManagerInterface = null;

            try
            {
                //Create the Object for the ProcessManagerInterface Class
                objProcessManagerInterface = new ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);

                // StepID must be text that Convert.ToUInt64 accepts. A null StepID becomes 0,
                // while "abc" throws FormatException and "-1" throws OverflowException, and both
                // of those end in the catch below.
                strOutputXML = objProcessManagerInterface.GetActivity(Convert.ToUInt64(StepID), AssociationXML, AttributesXML, out ReturnActivityXML);

                if (strOutputXML != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_STEP_GETSTEPFAILED", this.GetType().ToString(), "GetStep", null, strOutputXML);
                    rtnStr = ALEngineErrorObj.ErrorCollectionXML;
                }
                return rtnStr;
            }
            catch (System.Exception e)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_STEP_GETSTEPFAILED", this.GetType().ToString(), "GetStep", e);
                rtnStr = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, rtnStr);

                rtnStr = ALEngineErrorObj.ErrorCollectionXML;
                // The out parameter must be assigned on every return path, and the exception may
                // have been raised before GetActivity assigned it, so it is set to null here.
                ReturnActivityXML = null;
                return rtnStr;
            }
        }

        public string ConsolidateDocument(string TaskID)
        {
            string strOutputXML = null;
            string rtnStr = null;

            ProcessManagerInterfaceClass objProcessManagerInterface;

            try
            {
                //Create the Object for the ProcessManagerInterface Class                
                objProcessManagerInterface = new ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                // TaskID is passed on as text with no parsing here.
                strOutputXML = objProcessManagerInterface.ConsolidateDocument(TaskID);

                // Only a null result counts as success, so an empty string is still reported as
                // MWBENGINE_CONSOLIDATION_CONSOLIDATEDOCUMENTFAILED.
                if (strOutputXML != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_CONSOLIDATION_CONSOLIDATEDOCUMENTFAILED", this.GetType().ToString(), "ConsolidateDocument", null, strOutputXML);
                    rtnStr = ALEngineErrorObj.ErrorCollectionXML;
                }

                return rtnStr;
            }
            catch (Exception e)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_CONSOLIDATION_CONSOLIDATEDOCUMENTFAILED", this.GetType().ToString(), "ConsolidateDocument", e);
                rtnStr = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, rtnStr);

                rtnStr = ALEngineErrorObj.ErrorCollectionXML;
                return rtnStr;
            }

        }

        /// <summary>
        /// InputXML is sent as the INPUTXML parameter of a CREATEDATA operation. On success it is
        /// replaced by the BRIEFTYPE element taken from the queue XML that Execute rewrote, so the
        /// caller gets that element as it stands after the create.
        /// </summary>
        public string CreateBriefType(ref string InputXML)
        {
            ObjectManagerInterfaceClass objObjectManager = null;
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string strInputXML = null;
            string strOutputXML = null;

            XPathDocument objXPathDocument = null;
            XPathNavigator objXPathNavigator = null;
            XPathNavigator objXPathNavigator_child = null;

            try
            {
                objObjectManager = new ObjectManagerInterfaceClass(this.UserID, this.Language, this.TenantName);
                objOperationQueue = new OperationQueue(false);

                objOperation = new Operation("ENTITY", "CREATEDATA");
                objOperation.AddParameter("INPUTXML", InputXML);
                objOperationQueue.AddOperation(objOperation);

                strInputXML = objOperationQueue.Xml;
                // strInputXML goes by reference, and the success branch parses this same variable.
                // It therefore has to be read after Execute returns and not rebuilt from the
                // queue.
                strOutputXML = objObjectManager.Execute(ref strInputXML);

                if (strOutputXML != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_BRIEFTYPE_CREATEBRIEFTYPEFAILED", this.GetType().ToString(), "CreateBriefType", null, strOutputXML);
                    strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                else
                {
                    objXPathDocument = new XPathDocument(new StringReader(strInputXML));
                    objXPathNavigator = objXPathDocument.CreateNavigator();
                    // The path is absolute from the INPUTXML root, which matches the
                    // INPUTXML/OPERATION shape of queue XML that CreateTasksForDeliverable relies
                    // on. If no BRIEFTYPE is found, InputXML keeps the text the caller sent.
                    objXPathNavigator_child = objXPathNavigator.SelectSingleNode("INPUTXML/OPERATION/PARAM/BRIEFTYPE");

                    if (objXPathNavigator_child != null)
                    {
                        InputXML = objXPathNavigator_child.OuterXml;
                    }
                }
                return strOutputXML;
            }
            catch (Exception e)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_BRIEFTYPE_CREATEBRIEFTYPEFAILED", this.GetType().ToString(), "CreateBriefType", e);
                strOutputXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, strOutputXML);

                strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                return strOutputXML;
            }
        }

        public string GetBriefType(string BriefTypeID, out string BriefTypeXML)
        {
            string searchXML = null;
            ObjectManagerInterfaceClass objObjectManager = null;
            string strOutputXML = null;

            try
            {
                // The out value is set before the call because it is then passed by ref to
                // GetHierarchialData, which needs a definitely assigned variable. This also
                // guarantees it is null if a later step throws.
                BriefTypeXML = null;
                objObjectManager = new ObjectManagerInterfaceClass(this.UserID, this.Language, this.TenantName);

                // The search request is built from BriefTypeID alone by
                // GetSearchXMLForBriefTypeEntity.
                searchXML = GetSearchXMLForBriefTypeEntity(BriefTypeID);

                strOutputXML = objObjectManager.GetHierarchialData(searchXML, ref BriefTypeXML);

                if (strOutputXML != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_BRIEFTYPE_GETBRIEFTYPEFAILED", this.GetType().ToString(), "GetBriefType", null, strOutputXML);
                    strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                return strOutputXML;
            }
            catch (Exception e)
            {
                BriefTypeXML = null;
                ALEngineErrorObj.AppendError("MWBENGINE_BRIEFTYPE_GETBRIEFTYPEFAILED", this.GetType().ToString(), "GetBriefType", e);
                strOutputXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, strOutputXML);

                strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                return strOutputXML;
            }
        }

        public string UpdateBriefType(ref string BriefTypeInputXML)
        {
            ObjectManagerInterfaceClass objObjectManager = null;
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string strInputXML = null;
            string strOutputXML = null;

            XPathDocument objXPathDocument = null;
            XPathNavigator objXPathNavigator = null;
            StringReader objStringReader = null;

            try
            {
                objObjectManager = new ObjectManagerInterfaceClass(this.UserID, this.Language, this.TenantName);
                objOperationQueue = new OperationQueue(false);
                // The caller's XML is sent unchanged as the INPUTXML parameter of an UPDATEDATA
                // operation.
                objOperation = new Operation("ENTITY", "UPDATEDATA");
                objOperation.AddParameter("INPUTXML", BriefTypeInputXML);
                objOperationQueue.AddOperation(objOperation);

                strInputXML = objOperationQueue.Xml;
                strOutputXML = objObjectManager.Execute(ref strInputXML);

                if (strOutputXML == null)
                {
                    objStringReader = new StringReader(strInputXML);
                    objXPathDocument = new XPathDocument(objStringReader);
                    objXPathNavigator = objXPathDocument.CreateNavigator();

                    // Unlike CreateBriefType, this uses a descendant search. The first BRIEFTYPE
                    // in document order under any PARAM of the rewritten queue XML is copied back
                    // into BriefTypeInputXML.
                    objXPathNavigator = objXPathNavigator.SelectSingleNode("descendant::PARAM/BRIEFTYPE");
                    BriefTypeInputXML = objXPathNavigator.OuterXml;
                }
                else
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_BRIEFTYPE_UPDATEBRIEFTYPEFAILED", this.GetType().ToString(), "UpdateBriefType", null, strOutputXML);
                    strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                }

                return strOutputXML;
            }
            catch (Exception e)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_BRIEFTYPE_UPDATEBRIEFTYPEFAILED", this.GetType().ToString(), "UpdateBriefType", e);
                strOutputXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, strOutputXML);

                strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                return strOutputXML;
            }
        }

        public string DeleteBriefType(string BriefTypeID)
        {
            ObjectManagerInterfaceClass objObjectManager = null;
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string strInputXML = null;
            string strOutputXML = null;


            try
            {
                objObjectManager = new ObjectManagerInterfaceClass(this.UserID, this.Language, this.TenantName);
                objOperationQueue = new OperationQueue(false);
                objOperation = new Operation("ENTITY", "DELETE");
                // The delete is addressed by ENTITYID together with ENTITYTYPENAME BRIEFTYPE.
                // BriefTypeID goes in exactly as given.
                objOperation.AddParameter("ENTITYID", BriefTypeID);
                objOperation.AddParameter("ENTITYTYPENAME", "BRIEFTYPE");
                objOperationQueue.AddOperation(objOperation);

                strInputXML = objOperationQueue.Xml;
                strOutputXML = objObjectManager.Execute(ref strInputXML);

                if (strOutputXML != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_BRIEFTYPE_DELETEBRIEFTYPEFAILED", this.GetType().ToString(), "DeleteBriefType", null, strOutputXML);
                    strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                return strOutputXML;
            }
            catch (Exception e)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_BRIEFTYPE_DELETEBRIEFTYPEFAILED", this.GetType().ToString(), "DeleteBriefType", e);
                strOutputXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, strOutputXML);

                strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                return strOutputXML;
            }
        }

        /// <summary>
        /// This overload uses the fixed search from GetSearchXMLForBriefs. The overload further
        /// down takes a search from the caller instead, and both report failures under
        /// MWBENGINE_BRIEF_GETALLBRIEFSFAILED.
        /// </summary>
        public string GetAllBriefs(out string BriefCollXML)
        {
            string searchXML = null;
            ObjectManagerInterfaceClass objObjectManager = null;
            string strOutputXML = null;

            try
            {
                // The out value is assigned first because it is passed by ref to
                // GetHierarchialData and must be set on every path out of the method.
                BriefCollXML = null;
                objObjectManager = new ObjectManagerInterfaceClass(this.UserID, this.Language, this.TenantName);

                searchXML = GetSearchXMLForBriefs();

                strOutputXML = objObjectManager.GetHierarchialData(searchXML, ref BriefCollXML);

                if (strOutputXML != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_GETALLBRIEFSFAILED", this.GetType().ToString(), "GetAllBriefs", null, strOutputXML);
                    strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                return strOutputXML;
            }
            catch (Exception e)
            {
                BriefCollXML = null;
                ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_GETALLBRIEFSFAILED", this.GetType().ToString(), "GetAllBriefs", e);
                strOutputXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, strOutputXML);

                strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                return strOutputXML;
            }
        }

        public string CreateBrief(ref string InputXML)
        {
            ObjectManagerInterfaceClass objObjectManager = null;
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string strInputXML = null;
            string strOutputXML = null;

            XPathDocument objXPathDocument = null;
            XPathNavigator objXPathNavigator = null;
            StringReader objStringReader = null;

            try
            {
                objObjectManager = new ObjectManagerInterfaceClass(this.UserID, this.Language, this.TenantName);
                objOperationQueue = new OperationQueue(false);

                // The brief XML from the caller becomes the INPUTXML parameter of a CREATEDATA
                // operation in a queue built with false, as in the other brief methods.
                objOperation = new Operation("ENTITY", "CREATEDATA");
                objOperation.AddParameter("INPUTXML", InputXML);
                objOperationQueue.AddOperation(objOperation);

                strInputXML = objOperationQueue.Xml;
                strOutputXML = objObjectManager.Execute(ref strInputXML);

                if (strOutputXML == null)
                {
                    objStringReader = new StringReader(strInputXML);
                    objXPathDocument = new XPathDocument(objStringReader);
                    objXPathNavigator = objXPathDocument.CreateNavigator();

                    // The first BRIEF under any PARAM of the queue XML rewritten by Execute is
                    // returned to the caller through InputXML.
                    objXPathNavigator = objXPathNavigator.SelectSingleNode("descendant::PARAM/BRIEF");
                    InputXML = objXPathNavigator.OuterXml;
                }
                else
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_CREATEBRIEFFAILED", this.GetType().ToString(), "CreateBrief", null, strOutputXML);
                    strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                }

                return strOutputXML;
            }
            catch (Exception e)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_CREATEBRIEFFAILED", this.GetType().ToString(), "CreateBrief", e);
                strOutputXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, strOutputXML);

                strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                return strOutputXML;
            }

        }


        /// <summary>
        /// Runs two steps in order. First the process manager creates the process from the package
        /// and process definitions. Then the workflow process info it returns is stored as a new
        /// entity, but only if the first step reported nothing.
        /// </summary>
        public string CreateDeliverable(string PackageDefID, string ProcessDefID, ref string InputXML)
        {
            ProcessManagerInterfaceClass objProcessManagerInterface;
            string strOutputXML = null;
            XmlDocument objWPInfoXMLDoc = null;
            string strWPInfoXML = null;
            string packagingXML = null;

            ObjectManagerInterfaceClass objObjectManager = null;
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;

            try
            {
                //Create the Object for the ProcessManagerInterface Class                
                objProcessManagerInterface = new ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                // The fixed arguments true and "Marketing Workbench" are passed as given.
                // objWPInfoXMLDoc, InputXML and strWPInfoXML all go by reference, and strWPInfoXML
                // is the text the next step stores.
                strOutputXML = objProcessManagerInterface.CreateProcess(PackageDefID, ProcessDefID, true, "Marketing Workbench", ref objWPInfoXMLDoc, ref InputXML, ref strWPInfoXML);


                // Here an empty string also counts as success, unlike the null-only checks in the
                // other methods.
                if (!string.IsNullOrEmpty(strOutputXML))
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CREATEDELIVERABLEFAILED", this.GetType().ToString(), "CreateDeliverable", null, strOutputXML);

                    strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                else
                {
                    //keep at output in input format
                    InputXML = strWPInfoXML;

                    // InputXML has just been replaced by strWPInfoXML, so the caller receives that
                    // text even if the create below fails. This queue is built with true, unlike
                    // the false used by the brief methods.
                    objObjectManager = new ObjectManagerInterfaceClass(this.UserID, this.Language, this.TenantName);
                    objOperation = new Operation("ENTITY", "CREATEDATA");
                    objOperation.AddParameter("INPUTXML", InputXML);
                    objOperationQueue = new OperationQueue(true);
                    objOperationQueue.AddOperation(objOperation);
                    packagingXML = objOperationQueue.Xml;
                    // The result of Execute is returned as it comes, without being added to
                    // ALEngineErrorObj.
                    strOutputXML = objObjectManager.Execute(ref packagingXML);
                }

                return strOutputXML;
            }
            catch (Exception e)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CREATEDELIVERABLEFAILED", this.GetType().ToString(), "CreateDeliverable", e);
                strOutputXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, strOutputXML);

                strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                return strOutputXML;
            }
        }


        public string GetBrief(string BriefID, string InputXML, out string BriefXML)
        {
            ObjectManagerInterfaceClass objObjectManager = null;
            string strOutputXML = null;


            XPathDocument objXPathDocument = null;
            XPathNavigator objXPathNavigator = null;
            StringReader objStringReader = null;

            try
            {
                BriefXML = null;
                objObjectManager = new ObjectManagerInterfaceClass(this.UserID, this.Language, this.TenantName);

                // A non-null InputXML is used as the search request, and BriefID is then ignored.
                // Only when InputXML is null is a search built from BriefID.
                if (InputXML == null)
                {
                    InputXML = GetSearchXMLForBriefEntity(BriefID);
                }

                strOutputXML = objObjectManager.GetHierarchialData(InputXML, ref BriefXML);

                if (strOutputXML != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_GETBRIEFFAILED", this.GetType().ToString(), "GetBrief", null, strOutputXML);
                    strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                else
                {
                    // BriefXML is parsed only to check that it holds at least one
                    // BRIEFCOLLECTION/BRIEF. It is handed back unchanged.
                    objStringReader = new StringReader(BriefXML);
                    objXPathDocument = new XPathDocument(objStringReader);
                    objXPathNavigator = objXPathDocument.CreateNavigator();

                    objXPathNavigator = objXPathNavigator.SelectSingleNode("BRIEFCOLLECTION/BRIEF");

                    if (objXPathNavigator == null)
                    {
                        // An empty collection is reported as MWBENGINE_BRIEF_BRIEFNOTFOUND.
                        // strOutputXML is null at this point, so no object-manager text goes with
                        // the code, and BriefXML still holds the collection that was returned.
                        ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_BRIEFNOTFOUND", this.GetType().ToString(), "GetBrief", null, strOutputXML);
                        strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                    }
                }

                return strOutputXML;
            }
            catch (Exception e)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_GETBRIEFFAILED", this.GetType().ToString(), "GetBrief", e);
                strOutputXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, strOutputXML);
                BriefXML = null;

                strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                return strOutputXML;
            }
        }

        public string DeleteBrief(string BriefID)
        {
            ObjectManagerInterfaceClass objObjectManager = null;
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string strInputXML = null;
            string strOutputXML = null;


            try
            {
                objObjectManager = new ObjectManagerInterfaceClass(this.UserID, this.Language, this.TenantName);
                objOperationQueue = new OperationQueue(false);
                objOperation = new Operation("ENTITY", "DELETE");
                // As with brief types, the delete is addressed by ENTITYID plus ENTITYTYPENAME,
                // here BRIEF, and BriefID is passed exactly as given.
                objOperation.AddParameter("ENTITYID", BriefID);
                objOperation.AddParameter("ENTITYTYPENAME", "BRIEF");
                objOperationQueue.AddOperation(objOperation);

                strInputXML = objOperationQueue.Xml;
                strOutputXML = objObjectManager.Execute(ref strInputXML);

                if (strOutputXML != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_DELETEBRIEFFAILED", this.GetType().ToString(), "DeleteBrief", null, strOutputXML);
                    strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                return strOutputXML;
            }
            catch (Exception e)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_DELETEBRIEFFAILED", this.GetType().ToString(), "DeleteBrief", e);
                strOutputXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, strOutputXML);

                strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                return strOutputXML;
            }
        }

        public string UpdateBrief(ref string BriefInputXML)
        {
            ObjectManagerInterfaceClass objObjectManager = null;
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string strInputXML = null;
            string strOutputXML = null;
            XmlDocument objXmlDoc = null;
            XmlNode objXmlNode = null;
            string strBriefID = null;
            //EventInformation

            StringBuilder eventAction = null;
            StringBuilder eventData = null;
            string eventHandlerXML = null;
            EventMessageEngine eventEngine = null;

            try
            {
                objObjectManager = new ObjectManagerInterfaceClass(this.UserID, this.Language, this.TenantName);
                objOperationQueue = new OperationQueue(false);

                objXmlDoc = new XmlDocument();
                // The brief is loaded so that its root BRIEF element can be flagged
                // MODIFIED='TRUE' before the update is queued. Malformed text makes LoadXml throw,
                // and that goes to the catch.
                objXmlDoc.LoadXml(BriefInputXML);
                objXmlNode = objXmlDoc.SelectSingleNode("BRIEF");
                if (objXmlNode != null)
                {
                    ((XmlElement)objXmlNode).SetAttribute("MODIFIED", "TRUE");

                    objOperation = new Operation("ENTITY", "UPDATEDATA");
                    objOperation.AddParameter("INPUTXML", objXmlDoc.OuterXml);
                    objOperationQueue.AddOperation(objOperation);

                    strInputXML = objOperationQueue.Xml;
                    strOutputXML = objObjectManager.Execute(ref strInputXML);

                    if (strOutputXML == null)
                    {
                        // The same XmlDocument is reloaded with the queue XML that Execute
                        // rewrote, and BRIEFID is read from the first BRIEF found in it. If there
                        // is no BRIEFID, strBriefID stays null, and the event data below carries
                        // an empty BRIEFID element because a null format argument prints as empty.
                        objXmlDoc.LoadXml(strInputXML);
                        objXmlNode = objXmlDoc.SelectSingleNode("descendant::BRIEF");
                        if (objXmlNode != null)
                        {
                            if (objXmlNode.SelectSingleNode("BRIEFID") != null)
                            {
                                strBriefID = objXmlNode.SelectSingleNode("BRIEFID").InnerText;
                            }
                        }

                        BriefInputXML = objXmlNode.OuterXml;

                        //Raise Event following Updation of Brief 

                        eventAction = new StringBuilder(16);
                        // The event is typed UPDATEBRIEF with action DATATRANSFER. The starting
                        // capacity of 16 only affects how the builder grows, not its content.
                        eventAction.Append("<EVENT TYPE='UPDATEBRIEF'>");
                        eventAction.Append("<ACTION>DATATRANSFER</ACTION>");
                        eventAction.Append("</EVENT>");

                        eventData = new StringBuilder(16);
                        eventData.AppendFormat("<BRIEFID>{0}</BRIEFID>", strBriefID);

                        eventEngine = new EventMessageEngine(this.SessionID, this.UserID, this.Language, this.TenantName);
                        // The return value of StampEvent becomes the method's result, so after a
                        // successful update the caller gets whatever stamping the event returned.
                        strOutputXML = eventEngine.StampEvent("MarketingWorkBench", "UPDATEBRIEF", eventAction.ToString(), eventData.ToString(), ref eventHandlerXML);
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_UPDATEBRIEFFAILED", this.GetType().ToString(), "UpdateBrief", null, strOutputXML);
                        strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
            }
            catch (Exception e)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_UPDATEBRIEFFAILED", this.GetType().ToString(), "UpdateBrief", e);
                strOutputXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, strOutputXML);

                strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
            }

            // Every path, the catch included, falls through to this single return.
            return strOutputXML;
        }

        public string GetAllBriefs(string SearchXML, out string BriefCollXML)
        {
            ObjectManagerInterfaceClass objObjectManager = null;
            string strOutputXML = null;

            try
            {
                BriefCollXML = null;
                objObjectManager = new ObjectManagerInterfaceClass(this.UserID, this.Language, this.TenantName);

                // The caller's SearchXML goes straight to GetHierarchialData, with no checks or
                // changes.
                strOutputXML = objObjectManager.GetHierarchialData(SearchXML, ref BriefCollXML);

                if (strOutputXML != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_GETALLBRIEFSFAILED", this.GetType().ToString(), "GetAllBriefs", null, strOutputXML);
                    strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                return strOutputXML;
            }
            catch (Exception e)
            {
                BriefCollXML = null;
                ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_GETALLBRIEFSFAILED", this.GetType().ToString(), "GetAllBriefs", e);
                strOutputXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, strOutputXML);

                strOutputXML = ALEngineErrorObj.ErrorCollectionXML;
                return strOutputXML;
            }
        }

        public bool IsSubmitValid(string TaskProcessID)
        {
            ProcessManagerInterfaceClass objProcessManagerInterface;
            bool rtn = false;
            try
            {
                //Create the Object for the ProcessManagerInterface Class                
                objProcessManagerInterface = new ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);

                // The process manager's answer is returned directly. Nothing is written to
                // ALEngineErrorObj, and any exception propagates to the caller.
                rtn = objProcessManagerInterface.IsSubmitValid(TaskProcessID);

                return rtn;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Runs a chain in which each step starts only if the previous one returned null. The steps
        /// are: read the deliverable, read its process definition, create its activities and
        /// transitions, save the resulting duration, add dates, name and status to the result,
        /// update the tasks, and calculate the project timeline. The result is null on full success
        /// and otherwise the first non-null step result.
        /// </summary>
        public string CreateTasksForDeliverable(string ProjectID, string DeliverableID, string InputXML, string[][] strA_SolutionConfig, out string OutputXML)
        {
            ProcessManagerInterfaceClass objProcessManagerInterface = null;
            XmlDocument objResultXMLDoc = null;
            XPathDocument objAttributesXMLDoc = null;
            XPathDocument objProcessInformationAXMLPath = null;
            XPathNavigator objProcessInformationXMLNav = null;

            XPathNavigator objStartDateNav = null;
            XPathNavigator objEndDateNav = null;

            string outputXML = null;
            string strWorkflowXML = null;
            StringBuilder attributesXML = null;
            StringBuilder associationXML = null;
            XmlNode startDateXMLNode = null;
            XmlNode endDateXMLNode = null;
            XmlNode nameXMLNode = null;
            XmlNode statusXMLNode = null;

            string packageDefId = null;
            string processDefId = null;
            string workflowProcessInfoID = null;
            string processName = null;
            string status = null;
            string solutionName = null;

            string activityDefXml = null;
            StringBuilder strUpdateRequestXml = null;
            string strUpdateXML = null;

            XmlNodeList NodeList = null;
            XmlDocument Document = null;
            StringBuilder response = null;
            StringBuilder response1 = null;
            String operation = null;
            string outputXML1 = null;
            ObjectManagerInterfaceClass objObjectManager = null;
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            List<ActivityInfo> ActivityList = null;

            DateTime scheduleDate;
            DateTime timeLineDueDate = default(DateTime);
            int NoOfDays = 0;
            DateTime duedate;
            ulong maxAttributeValueId = 0;
            bool isNegativePathExists = false;

            try
            {
                objProcessManagerInterface = new ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                objObjectManager = new ObjectManagerInterfaceClass(this.UserID, this.Language, this.TenantName);

                attributesXML = new StringBuilder();

                //scheduleDate - DateTime Property
                OutputXML = null;
                // Today is the fallback start date, used only when the deliverable has no
                // STARTDATE.
                scheduleDate = System.DateTime.Today;
                objResultXMLDoc = new XmlDocument();

                // These are the fields requested from GetDeliverable. The strings contain no
                // braces, so AppendFormat acts as a plain append here.
                attributesXML.AppendFormat("<WORKFLOWPROCESS>");
                attributesXML.AppendFormat("<PROCESSNAME/>");
                attributesXML.AppendFormat("<STARTDATE/>");
                attributesXML.AppendFormat("<DUEDATE/>");
                attributesXML.AppendFormat("<STATUS/>");
                attributesXML.AppendFormat("<SOLUTIONNAME/>");
                attributesXML.AppendFormat("</WORKFLOWPROCESS>");

                associationXML = new StringBuilder();
                associationXML.AppendFormat("<ASSOCIATION>");
                // The association requests the three PROCESS_INFORMATION ids that are read out of
                // the deliverable below.
                associationXML.AppendFormat("<PROCESS_INFORMATION Type='RELATION'>");
                associationXML.AppendFormat("<WORKFLOWPROCESSINFOID/>");
                associationXML.AppendFormat("<PACKAGEDEFINITIONID/>");
                associationXML.AppendFormat("<PROCESSDEFINITIONID/>");
                associationXML.AppendFormat("</PROCESS_INFORMATION>");
                associationXML.AppendFormat("</ASSOCIATION>");

                // InputXML is optional. When it is null or empty, objAttributesXMLDoc stays null,
                // and null is what CreateActivitiesAndTransitionsForProcess receives.
                if (!string.IsNullOrEmpty(InputXML))
                {
                    StringReader inputXMLStrReader = new StringReader(InputXML);
                    objAttributesXMLDoc = new XPathDocument(inputXMLStrReader);
                }

                strWorkflowXML = GetDeliverable(DeliverableID, attributesXML.ToString(), associationXML.ToString(), out outputXML);



                if (strWorkflowXML == null)
                {
                    StringReader outputXMLStrReader = new StringReader(outputXML);
                    objProcessInformationAXMLPath = new XPathDocument(outputXMLStrReader);
                    objProcessInformationXMLNav = objProcessInformationAXMLPath.CreateNavigator();

                    // Each of these nodes must exist in the deliverable XML. SelectSingleNode
                    // returns null for a missing one, and reading Value then throws, which reaches
                    // the caller through the catch. Each descendant:: path takes the first match
                    // in document order.
                    packageDefId = objProcessInformationXMLNav.SelectSingleNode("descendant::PACKAGEDEFINITIONID").Value;
                    processDefId = objProcessInformationXMLNav.SelectSingleNode("descendant::PROCESSDEFINITIONID").Value;
                    workflowProcessInfoID = objProcessInformationXMLNav.SelectSingleNode("descendant::WORKFLOWPROCESSINFOID").Value;
                    processName = objProcessInformationXMLNav.SelectSingleNode("descendant::PROCESSNAME").Value;
                    status = objProcessInformationXMLNav.SelectSingleNode("descendant::STATUS").Value;
                    objStartDateNav = objProcessInformationXMLNav.SelectSingleNode("descendant::STARTDATE");
                    solutionName = objProcessInformationXMLNav.SelectSingleNode("descendant::SOLUTIONNAME").Value;

                    if (objStartDateNav != null)
                    {
                        // STARTDATE must carry YEAR, MONTH and DAY children that hold integers. A
                        // value such as MONTH 13 makes the DateTime constructor throw
                        // ArgumentOutOfRangeException.
                        scheduleDate = new DateTime(Convert.ToInt32(objStartDateNav.SelectSingleNode("YEAR").Value), Convert.ToInt32(objStartDateNav.SelectSingleNode("MONTH").Value), Convert.ToInt32(objStartDateNav.SelectSingleNode("DAY").Value));
                    }
                    objEndDateNav = objProcessInformationXMLNav.SelectSingleNode("descendant::DUEDATE");

                    // packageDefId is converted with Convert.ToUInt64 while processDefId stays
                    // text. The definition comes back in activityDefXml.
                    strWorkflowXML = objProcessManagerInterface.GetProcessDefinitionByID(Convert.ToUInt64(packageDefId), processDefId, out activityDefXml);
                    if (strWorkflowXML == null)
                    {
                        StringReader ActivityDefXMLStrReader = new StringReader(activityDefXml);
                        objProcessInformationAXMLPath = new XPathDocument(ActivityDefXMLStrReader);
                        objProcessInformationXMLNav = objProcessInformationAXMLPath.CreateNavigator();

                        // Creation is driven by the navigator over the definition, the optional
                        // attributes document, the start date and the solution name. NoOfDays and
                        // OutputXML come back by reference and feed the duration update and the
                        // result document.
                        strWorkflowXML = objProcessManagerInterface.CreateActivitiesAndTransitionsForProcess(processDefId, packageDefId, DeliverableID, scheduleDate, objProcessInformationXMLNav, objAttributesXMLDoc, solutionName, ref NoOfDays, ref OutputXML);
                        if (strWorkflowXML == null)
                        {
                            //Update DeliverableNoOfDays(property is not changed)
                            strUpdateRequestXml = new StringBuilder();
                            // The placeholder order is {0} DeliverableID as WORKFLOWPROCESSID, {1}
                            // the engine's UserID as DELIVERABLEMANAGER, {2} the info id read
                            // above, and {3} NoOfDays. Reordering the arguments would put values
                            // into the wrong elements. The ids are inserted without escaping.
                            strUpdateRequestXml.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
                                                        <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                        <DELIVERABLEMANAGER TYPE='RELATION'>{1}</DELIVERABLEMANAGER>
                                                        <WORKFLOWPROCESSINFO MODIFIED='TRUE'>
	                                                        <WORKFLOWPROCESSINFOID>{2}</WORKFLOWPROCESSINFOID>
	                                                        <DURATION>{3}</DURATION>
                                                        </WORKFLOWPROCESSINFO>
                                                    </WORKFLOWPROCESS>",
                                                            DeliverableID,
                                                            this.UserID,
                                                            workflowProcessInfoID,
                                                            NoOfDays.ToString());

                            //update NoOfDays for process

                            operation = "UPDATEDATA";
                            // The operation is queued only to obtain its OPERATION XML, which is
                            // re-wrapped below.
                            objOperation = new Operation("ENTITY", operation);
                            objOperation.AddParameter("INPUTXML", strUpdateRequestXml.ToString());
                            objOperationQueue = new OperationQueue(false);
                            objOperationQueue.AddOperation(objOperation);
                            strUpdateXML = objOperationQueue.Xml;

                            response = new StringBuilder();
                            response1 = new StringBuilder();
                            Document = new XmlDocument();
                            Document.LoadXml(strUpdateXML);
                            // Every OPERATION under the queue's INPUTXML root is copied into a new
                            // INPUTXML, followed by TRANSACTION TRUE. Any other child of the
                            // original root is left out.
                            NodeList = Document.SelectNodes("INPUTXML/OPERATION");
                            foreach (XmlNode operationNode in NodeList)
                            {
                                response1.AppendFormat(operationNode.OuterXml);
                            }

                            response.AppendFormat("<INPUTXML>");
                            response.AppendFormat("{0}", response1.ToString());
                            response.AppendFormat("<TRANSACTION>TRUE</TRANSACTION>");
                            response.AppendFormat("</INPUTXML>");
                            strUpdateXML = response.ToString();

                            strWorkflowXML = objObjectManager.Execute(ref strUpdateXML);

                            if (strWorkflowXML == null)
                            {
                                // The OutputXML from CreateActivitiesAndTransitionsForProcess
                                // becomes the base document. Its root element receives copies of
                                // the deliverable's STARTDATE and DUEDATE, inner elements included
                                // through InnerXml, and then PROCESSNAME and STATUS as text.
                                objResultXMLDoc.LoadXml(OutputXML);

                                XmlElement root = objResultXMLDoc.DocumentElement;

                                if (objStartDateNav != null)
                                {
                                    startDateXMLNode = objResultXMLDoc.CreateElement("STARTDATE");
                                    startDateXMLNode.InnerXml = objStartDateNav.InnerXml;
                                    root.AppendChild(startDateXMLNode);
                                }
                                if (objEndDateNav != null)
                                {
                                    endDateXMLNode = objResultXMLDoc.CreateElement("DUEDATE");
                                    endDateXMLNode.InnerXml = objEndDateNav.InnerXml;
                                    root.AppendChild(endDateXMLNode);
                                }
                                nameXMLNode = objResultXMLDoc.CreateElement("PROCESSNAME");
                                nameXMLNode.InnerText = processName;
                                root.AppendChild(nameXMLNode);
                                statusXMLNode = objResultXMLDoc.CreateElement("STATUS");
                                statusXMLNode.InnerText = status;
                                root.AppendChild(statusXMLNode);
                                OutputXML = objResultXMLDoc.OuterXml;

                                // OutputXML is passed both as the input and as the ref target, so
                                // the updated task XML replaces it.
                                strWorkflowXML = UpdateTasksForDeliverable(OutputXML, ProjectID, null, false, strA_SolutionConfig, ref OutputXML, out ActivityList, out duedate, out maxAttributeValueId, out isNegativePathExists);
                                if (strWorkflowXML == null)
                                {
                                    // The start date is reset to new DateTime(1, 1, 1), the same
                                    // value as DateTime.MinValue. InputXML is a value parameter,
                                    // so passing it by ref to CalculateTimeLine_Ex can change only
                                    // the local copy. timeLineDueDate and outputXML1 receive that
                                    // call's results.
                                    scheduleDate = new DateTime(1, 1, 1);

                                    //calculate timeline if UpdateTasksForDeliverable is success
                                    strWorkflowXML = objProcessManagerInterface.CalculateTimeLine_Ex(ProjectID, scheduleDate, null, ref InputXML, ref outputXML1, ref timeLineDueDate);
                                }
                            }
                        }
                    }
                }
                // Returns null only when every step succeeded. A failing step's text is returned
                // without being added to ALEngineErrorObj.
                return strWorkflowXML;
            }
            catch (Exception ex)
            {
                // Exceptions are not turned into error XML here; they reach the caller.
                throw ex;
            }
        }
    }
}
