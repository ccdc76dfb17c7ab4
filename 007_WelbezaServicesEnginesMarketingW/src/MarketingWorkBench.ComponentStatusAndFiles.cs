/*
 * Two engine methods build XML requests and send them as a queued batch through
 * OMInterface.Execute. The first finds workflow information records by an ID list and sets their
 * component system status. It can also add or remove lock relations for associated workflows on
 * the calling user, in the same batch. The second reads a process's component facet data and walks
 * each component's digital assets. It skips expired assets and reports them through an out flag,
 * and writes one new review-detail row per remaining file to the process. Success is a null or
 * empty result; failures and caught exceptions come back as error XML.
 */
#pragma warning disable 1591

#region USING DIRECTIVES
using System ;
using System.Text ;
using System.IO ;
using System.Security ;
using System.Xml ;
using System.Xml.XPath ;
using Welbeza.Framework ;
using Welbeza.Diagnostic ;
#endregion USING DIRECTIVES

#region NAMESPACE
namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
#endregion NAMESPACE

    #region CODE
    public partial class MarketingWorkBench : ALBaseEngine
    {
        /// <summary>
        /// Function to update status in component when workflowinformation is locked or released
        /// </summary>
        /// <param name="WorkFlowInformationIDs"></param>
        /// <param name="Status"></param>
        /// <param name="AssociatedWorkFlowIds"></param>
        /// <returns></returns>
        public string UpdateComponentSystemStatus(string WorkFlowInformationIDs, string Status, string AssociatedWorkFlowIds)
        {
            string strError = null;
            StringBuilder strBuilderInputXml = null;
            string strInputXML = null;
            OMInterface objOM = null;
            // Stays empty unless AssociatedWorkFlowIds is supplied; its length later decides
            // whether a second operation joins the batch.
            StringBuilder deliverableXml = new StringBuilder();
            //Operation and operation queue definition.
            OperationQueue objBulkOperationQueue = null;
            Operation objOperation = null;
            string[] strAssociatedWFIDs;
            try
            {
                strBuilderInputXml = new StringBuilder(100);

                objOM = new OMInterface(UserID, Language, TenantName);

                // One queue holds every operation for this call, so the facet batch update and the
                // optional user update go out in a single Execute.
                objBulkOperationQueue = new OperationQueue(true);

                // With no workflow information IDs nothing is built or executed and the method
                // returns null, even when AssociatedWorkFlowIds is set.
                if (!string.IsNullOrEmpty(WorkFlowInformationIDs))
                {
                    strBuilderInputXml.Remove(0, strBuilderInputXml.Length);
                    // The IDs go verbatim inside parentheses for an IN filter, so a comma
                    // separated list such as 12,15 becomes (12,15). Escaping only replaces XML
                    // special characters and does not check the list. Status becomes the value set
                    // on every matched record.
                    strBuilderInputXml.Append("<FACETCOLLECTION><WORKFLOWINFORMATION AuthorizationRequired='False'>\r\n" +
                                                                "<FILTERLIST>\r\n" +
                                                                    "<FILTER>\r\n" +
					                                                    "<EXPRESSION>WORKFLOWINFORMATIONID</EXPRESSION>\r\n" +
					                                                    "<OPERATOR>IN</OPERATOR>\r\n" +
					                                                    "<EXPRESSIONVALUE>(" + SecurityElement.Escape(WorkFlowInformationIDs) + ")</EXPRESSIONVALUE>" +
                                                                        "<ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
					                                                    "</FILTER>\r\n" +
                                                                "</FILTERLIST>" +
                                                                "<COMPONENTSYSTEMSTATUS>" + SecurityElement.Escape(Status) + "</COMPONENTSYSTEMSTATUS>" +
                                                            "</WORKFLOWINFORMATION></FACETCOLLECTION>");

                    strInputXML = strBuilderInputXml.ToString();

                    //Update components to read only
                    objOperation = new Operation("FACET", "BATCHUPDATE");
                    objOperation.AddParameter("INPUTXML", strInputXML);
                    objBulkOperationQueue.AddOperation(objOperation);

                    //If passed, add Associated workflow to the process locked input
                    if (!string.IsNullOrEmpty(AssociatedWorkFlowIds))
                    {
                        // Split keeps spaces and empty entries, so "7, 9" yields "7" and " 9", and
                        // each piece becomes its own lock element.
                        strAssociatedWFIDs = AssociatedWorkFlowIds.Split(',');
                        if (strAssociatedWFIDs.Length > 0)
                        {
                            // The lock relations are nested under the USER element for the
                            // engine's UserID.
                            deliverableXml.AppendFormat("<USER><USERID>{0}</USERID>", UserID);

                            // The comparison is exact and case-sensitive. "ReadOnly" adds relation
                            // elements, and "Editable" adds the same elements marked
                            // DISASSOCIATE='TRUE'. Any other value adds none, so the update below
                            // then carries only USER and USERID.
                            if (Status.Equals("ReadOnly"))
                            {
                                foreach (string id in strAssociatedWFIDs)
                                {
                                    deliverableXml.Append("<COMPONENTSYSTEM_LOCKEDBY TYPE ='RELATION'>" + SecurityElement.Escape(id) + "</COMPONENTSYSTEM_LOCKEDBY>");
                                }
                            }
                            else if (Status.Equals("Editable"))
                            {
                                foreach (string id in strAssociatedWFIDs)
                                {
                                    deliverableXml.Append("<COMPONENTSYSTEM_LOCKEDBY TYPE ='RELATION' DISASSOCIATE='TRUE'>" + SecurityElement.Escape(id) + "</COMPONENTSYSTEM_LOCKEDBY>");
                                }
                            }

                            deliverableXml.Append("</USER>");
                        }
                    }

                    //If passed, update Deliverable associated to the workflow information.
                    if (deliverableXml.Length > 0)
                    {
                        // deliverableXml is only written inside the associated-IDs branch, so this
                        // operation is queued exactly when AssociatedWorkFlowIds was non-empty.
                        objOperation = new Operation("ENTITY", "UPDATEDATA");
                        objOperation.AddParameter("INPUTXML", deliverableXml.ToString());
                        objBulkOperationQueue.AddOperation(objOperation);
                    }

                    // The queue's Xml serializes all queued operations in the order they were
                    // added: facet update first, then the user update.
                    strInputXML = objBulkOperationQueue.Xml;

                    // The returned string is the error text; null or empty means the batch
                    // succeeded.
                    strError = objOM.Execute(ref strInputXML);

                    if (!string.IsNullOrEmpty(strError))
                    {
                        // The OM error text is added to the engine's error collection, and that
                        // collection's XML becomes the return value.
                        ALEngineErrorObj.AppendError("ERR_MWB_REOPENPROCESS_REMOVEDEPENDENCYFAILED", this.GetType().ToString(), "RaiseEvent", null, strError);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }
                }

                // Null tells the caller nothing failed, including the case where no IDs were
                // given.
                return null;
            }
            catch (Exception exp)
            {
                // An exception while building or executing is recorded with the exception object
                // and returned as error collection XML instead of propagating.
                ALEngineErrorObj.AppendError("ERR_MWB_REOPENPROCESS_FAILED", this.GetType().ToString(), "ReopenProcess", exp, null);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Function to SelectComponentsFiles for MFRoute.
        /// Insert new PROCESSREVIEWDETAILS for Digital Asset components
        /// </summary>
        /// <param name="str_ProcessID">Workflow Process Id</param>
        /// <param name="str_SelectedIDs">Comma separated deliverable ids</param>
        /// <param name="str_ComponentAssetRShipName">RShip name between component and References Asset</param>
        /// <param name="str_AssetFilterList">additional filter list</param>
        /// <param name="bool_ExpiredAssetExists">Flag to indicate if Expired components selected</param>
        /// <returns>error XML</returns>
        public string SelectComponentsFiles_MF(string str_ProcessID, string str_SelectedIDs, string str_ComponentAssetRShipName, string str_AssetFilterList, out bool bool_ExpiredAssetExists)
        {
            string strErrorXML = null;
            string strMainTag = null;
            string strIDField = null;
            string[] strReferenceNames;
            string strFacetList = null;
            string strInputXML = null;
            XPathDocument xpathDocInputs = null;
            XPathNavigator xpathNavSelect = null;
            XPathNavigator xpathNavAssetExpired = null;
            XPathNodeIterator xpathNodeItrNext = null;
            StringBuilder reviewDetailsBuilder = null;
            string resultXml = null;
            string strOriginalFileName = null;
            string strComponentID = null;
            string strDefaultAnnotationMethod = null;
            string strAnnotationMethod = null;
            bool bool_IsInclude = false;
            string strAssociatedWFField = null;
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            OMInterface objOM = null;

            // The out flag is set before the try block, so it has a value on every return path,
            // including the exception path.
            bool_ExpiredAssetExists = false;

            try
            {
                // The outputs are used below as the name of the component container element, the
                // child that holds each component's ID, and the optional field that links a review
                // row back to its component.
                GetDeliverableComponentDetails(str_ProcessID, true, out strMainTag, out strIDField, out strReferenceNames, out strAssociatedWFField);

                // If the container name, the ID field or the relationship name is missing, nothing
                // is read or written and the method returns null.
                if (!string.IsNullOrEmpty(strMainTag) && !string.IsNullOrEmpty(strIDField) && !string.IsNullOrEmpty(str_ComponentAssetRShipName))
                {

                    // A non-empty result from this call is returned unchanged to the caller,
                    // without being added to ALEngineErrorObj.
                    strErrorXML = GetComponentFacetDataForMultiFileRoute(str_ProcessID, strMainTag, str_ComponentAssetRShipName, strIDField, str_SelectedIDs, str_AssetFilterList, ref strFacetList);

                    if (string.IsNullOrEmpty(strErrorXML))
                    {
                        if (!string.IsNullOrEmpty(strFacetList))
                        {
                            xpathDocInputs = new XPathDocument(new StringReader(strFacetList));
                            xpathNavSelect = xpathDocInputs.CreateNavigator();

                            // The workflow information's ANNOTATIONMETHOD, when present and
                            // non-empty, is the default for every file; otherwise the default
                            // stays null.
                            if (xpathNavSelect.SelectSingleNode(@"WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ANNOTATIONMETHOD") != null
                                && !string.IsNullOrEmpty(xpathNavSelect.SelectSingleNode(@"WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ANNOTATIONMETHOD").Value))
                            {
                                strDefaultAnnotationMethod = xpathNavSelect.SelectSingleNode(@"WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ANNOTATIONMETHOD").Value;
                            }

                            // The children of this container element are the components walked by
                            // the do-while loop below.
                            xpathNavSelect = xpathNavSelect.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/" + strMainTag);

                            reviewDetailsBuilder = new StringBuilder(100);
                            // If the container has no children, no rows are built and the method
                            // returns null.
                            if (xpathNavSelect.MoveToFirstChild())
                            {
                                do
                                {
                                    strComponentID = xpathNavSelect.SelectSingleNode(strIDField).Value;
                                    // Every DIGITALASSET under the component's relationship
                                    // element is a candidate file for a review row.
                                    xpathNodeItrNext = xpathNavSelect.Select(str_ComponentAssetRShipName + "/DIGITALASSET");
                                    foreach (XPathNavigator xpathNav in xpathNodeItrNext)
                                    {
                                        xpathNavAssetExpired = xpathNav.SelectSingleNode("ASSETEXPIRED");
                                        // Only the exact text "1" counts as expired. Such an asset
                                        // sets the out flag and is skipped, so it never gets a
                                        // row.
                                        if (xpathNavAssetExpired != null && xpathNavAssetExpired.Value == "1")
                                        {
                                            bool_ExpiredAssetExists = true;
                                            continue;
                                        }

                                        strOriginalFileName = null;
                                        // An empty result means the asset gets no row; the
                                        // original file name comes back through the out parameter.
                                        resultXml = GetFileSystemXML(xpathNav, out strOriginalFileName);
                                        if (!string.IsNullOrEmpty(resultXml))
                                        {
                                            // Both values are reset for each asset, so a method
                                            // chosen for an earlier file cannot carry over when
                                            // IsMediaFile leaves them unset.
                                            strAnnotationMethod = null;
                                            bool_IsInclude = false;
                                            ALCommon.IsMediaFile(TenantName, strOriginalFileName, strDefaultAnnotationMethod, ref strAnnotationMethod, ref bool_IsInclude);
                                            // If IsMediaFile yields no method, the row uses the
                                            // workflow default, which may itself be null and then
                                            // gives an empty ANNOTATIONMETHOD.
                                            if (string.IsNullOrEmpty(strAnnotationMethod))
                                                strAnnotationMethod = strDefaultAnnotationMethod;

                                            // Each row is marked New and embeds resultXml without
                                            // escaping, so that text must already be well-formed
                                            // XML.
                                            reviewDetailsBuilder.Append("<PROCESSREVIEWDETAILS>" + resultXml
                                                                        + "\r\n<STATUS>New</STATUS>"
                                                                        + "\r\n<ANNOTATIONMETHOD>" + SecurityElement.Escape(strAnnotationMethod) + "</ANNOTATIONMETHOD>");
                                            // The row is tied to its source component only when
                                            // the deliverable details named a linking field.
                                            if (!string.IsNullOrEmpty(strAssociatedWFField))
                                            {
                                                reviewDetailsBuilder.Append("<" + strAssociatedWFField + " TYPE='RELATION'>" + SecurityElement.Escape(strComponentID) + "</" + strAssociatedWFField + ">");
                                            }
                                            reviewDetailsBuilder.Append("</PROCESSREVIEWDETAILS>");
                                        }
                                    }

                                    // Cleared before moving on, so each sibling component reads
                                    // its own ID.
                                    strComponentID = null;
                                }//repeat for all the other siblings until there is no more
                                while (xpathNavSelect.MoveToNext());

                                // The builder has content only when at least one non-expired asset
                                // produced file XML. If every asset was expired or empty, no
                                // update is sent and the caller learns of it only through the
                                // flag.
                                if (!string.IsNullOrEmpty(reviewDetailsBuilder.ToString()))
                                {
                                    // All rows go under the process named by str_ProcessID in one
                                    // relation element, so they are written by a single UPDATEDATA
                                    // operation.
                                    strInputXML = "<WORKFLOWPROCESS MODIFIED = 'TRUE'>" +
                                                            "\r\n<WORKFLOWPROCESSID>" + SecurityElement.Escape(str_ProcessID) + "</WORKFLOWPROCESSID>" +
                                                            "\r\n<WORKFLOWPROCESS_PROCESSREVIEWDETAILS TYPE='RELATION'>" + reviewDetailsBuilder.ToString() + @"</WORKFLOWPROCESS_PROCESSREVIEWDETAILS>
                                                        </WORKFLOWPROCESS>";

                                    objOperation = new Operation("ENTITY", "UPDATEDATA");
                                    objOperationQueue = new OperationQueue(true);
                                    objOM = new OMInterface(UserID, Language, TenantName);

                                    objOperation.AddParameter("INPUTXML", strInputXML);
                                    objOperationQueue.AddOperation(objOperation);
                                    strInputXML = objOperationQueue.Xml;
                                    // As above, a non-empty return is error text, and a null or
                                    // empty one means the rows were written.
                                    strErrorXML = objOM.Execute(ref strInputXML);

                                    if (!string.IsNullOrEmpty(strErrorXML))
                                    {
                                        // The OM error is wrapped in the engine's error collection
                                        // before being returned.
                                        ALEngineErrorObj.AppendError("MWBENGINE_TASK_SELECTCOMPONENTSFILES_MF_FAILED", this.GetType().ToString(), "SelectComponentsFiles_MF", null, strErrorXML);
                                        strErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                                        return strErrorXML;
                                    }
                                }
                            }
                        }
                    }
                }

                return strErrorXML;
            }
            catch (Exception exp)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_TASK_SELECTCOMPONENTSFILES_MF_FAILED", this.GetType().ToString(), "SelectComponentsFiles_MF", exp, null);
                // The prepared exception XML is only written to the tenant's trace log. The caller
                // receives the error collection, which already holds the exception appended above.
                strErrorXML = ALEngineError.PrepareExceptionXML(exp);
                ExceptionTracing.LogError(TenantName, strErrorXML);
                strErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return strErrorXML;
            }
        }
    }
    #endregion CODE
}
