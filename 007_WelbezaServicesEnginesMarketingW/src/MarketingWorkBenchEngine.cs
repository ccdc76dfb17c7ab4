/*
 * Implements four operations of the marketing workbench engine, each driven by XML messages sent
 * through OMInterface and ProcessManagerInterfaceClass. CompleteTrackingTask either sets an Active
 * activity to Completed, or runs up to two UpdateTask calls around an optional switch of the
 * activity's finish mode. MergeComponentsPreviewFiles gathers the PDF preview renditions of a
 * task's components, fetches them, merges them with a plugin and stores the result as the task's
 * process file. BatchUpdateComponentSystemStatus sets the session's components back to Editable in
 * a single batch update, and CopyTask copies a process, attaches it to a deliverable and
 * recalculates its timeline. Apart from BatchUpdateComponentSystemStatus, the methods treat a null
 * or empty string from each call as success and return ALEngineErrorObj's collected error XML on
 * failure.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Configuration;
using System.Linq;

using Welbeza;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.DAMEngine;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.AuditsEngine;
using Welbeza.Services.Plugins.PluginManger;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        //MWB_SR 83.9
        public string CompleteTrackingTask(string TaskID, bool CalculateTimeLine, ref string InputXML)        
        {
            // Holds each downstream call's result, where null or empty means success. On the
            // Active-activity path it is returned as it stands, so the text from
            // ChangeActivityState reaches the caller without being wrapped.
            string strReturn = null;
            XmlDocument XmlDocInputXML = null;
            XmlNode tempNode = null;
            XmlNode tempNode1 = null;
            XmlNode StatusNode = null;
            XPathNavigator xNav = null;
            string strProcessActivityXml = null;
            StringBuilder inputXMLBuilder = null;
            string strActivirtyID = null;
            StringBuilder strStepMsg = null;
            string strOutputXML = null;
            string strStatus = null;
            // Starts true. Only an ACTIVITY whose STATUS is "Active" sets it to false, and that
            // sends control to the process-manager branch instead of the UpdateTask path.
            bool deleteActivity = true;

            OMInterface objOMInterface = null;
            ProcessManagerInterfaceClass objProcessManagerInterfaceClass = null;

            try
            {
                XmlDocInputXML = new XmlDocument();
                // The message is parsed once. The branches below write the edited document back
                // into InputXML, and because it is a ref parameter the caller receives those
                // edits.
                XmlDocInputXML.LoadXml(InputXML);
                // Only the first ACTIVITY under WORKFLOWPROCESS/PROCESS_ACTIVITY is examined. If
                // there is none, the activity ID stays null and the UpdateTask path runs with the
                // message unchanged.
                xNav = XmlDocInputXML.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY");

                if (xNav != null)
                {
                    if (xNav.SelectSingleNode("ACTIVITYID") != null)
                    {
                        strActivirtyID = xNav.SelectSingleNode("ACTIVITYID").Value;
                    }

                    // The comparison ignores case, so "ACTIVE" or "active" also selects the
                    // completion branch.
                    if (xNav.SelectSingleNode("STATUS") != null && string.Compare(xNav.SelectSingleNode("STATUS").Value, "Active", true) == 0)
                    {
                        deleteActivity = false;
                    }
                    else if (xNav.SelectChildren(XPathNodeType.All).Count == 1)
                    {
                        // Reached when the ACTIVITY element has exactly one child, such as a lone
                        // ACTIVITYID. The whole PROCESS_ACTIVITY element is removed from the
                        // message, but the activity ID read above is kept, so the finish-mode
                        // lookup further down still runs.
                        tempNode = XmlDocInputXML.SelectSingleNode("WORKFLOWPROCESS");
                        tempNode1 = tempNode.SelectSingleNode("PROCESS_ACTIVITY");

                        tempNode.RemoveChild(tempNode1);
                        // Written back even when CalculateTimeLine is false, so the caller's
                        // InputXML loses PROCESS_ACTIVITY on both paths.
                        InputXML = XmlDocInputXML.OuterXml;
                    }
                }

                if (deleteActivity)
                {
                    if (CalculateTimeLine)
                    {
                        // The process STATUS is saved into strStatus before the node is removed.
                        // It is re-sent in the message that is rebuilt for the finishing
                        // UpdateTask call.
                        StatusNode = XmlDocInputXML.SelectSingleNode("WORKFLOWPROCESS/STATUS");

                        if (StatusNode != null)
                        {
                            strStatus = StatusNode.InnerText;
                            //Assigning the progress status to null, to prevent Event listing during the UpdateTask operation, and later unlock the deliverable.
                            StatusNode.ParentNode.RemoveChild(StatusNode);
                        }

                        InputXML = XmlDocInputXML.OuterXml;
                        // The first UpdateTask passes true and the complete-tracking-task timeline
                        // event. Its ref output replaces InputXML, but with CalculateTimeLine set
                        // that value is overwritten again before the second call.
                        strReturn = UpdateTask(TaskID, true, MWB_TimeLineEvents.EVT_TL_COMPLETE_TRACKINGTASK, false, ref InputXML);

                        if (!string.IsNullOrEmpty(strReturn))
                        {
                            // A failure returns at once with the collected error XML, so the
                            // finish-mode update and the finishing UpdateTask do not run.
                            ALEngineErrorObj.AppendError("MWBENGINE_TASK_UPDATETASKFAILED", this.GetType().ToString(), "CompleteTrackingTask", null, strReturn);
                            strReturn = ALEngineErrorObj.ErrorCollectionXML;
                            return strReturn;
                        }
                    }

                    // The finish-mode check needs an ACTIVITYID from the input. Without one,
                    // control goes straight to the finishing update.
                    if (!string.IsNullOrEmpty(strActivirtyID))
                    {
                        objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);

                        // The search built for this activity is answered by GetHierarchialData.
                        // The reply is read under
                        // ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION.
                        strProcessActivityXml = GetSearchXMLForCompleteActivity(strActivirtyID);
                        strReturn = objOMInterface.GetHierarchialData(strProcessActivityXml, ref strOutputXML);
                        // Success needs both an empty error and a non-empty reply. An empty reply
                        // with no error still takes the else branch and is reported as
                        // GETTASKFAILED with a null detail.
                        if (string.IsNullOrEmpty(strReturn) && !string.IsNullOrEmpty(strOutputXML))
                        {
                            XPathDocument xDocStatusTaskXML = new XPathDocument(new StringReader(strOutputXML));
                            XPathNavigator xNavTask = xDocStatusTaskXML.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/FINISHMODE");
                            // Only a non-empty finish mode other than AUTOMATIC (compared in upper
                            // case) is changed. For example, "Manual" is rewritten to AUTOMANUAL,
                            // while "automatic" or a missing FINISHMODE leaves the activity as it
                            // is.
                            if (xNavTask != null && !string.IsNullOrEmpty(xNavTask.Value) && xNavTask.Value.ToUpper() != "AUTOMATIC")
                            {
                                strStepMsg = new StringBuilder(100);
                                // Builds a FACET UPDATE marked MODIFIED that sets FINISHMODE to
                                // AUTOMANUAL. The ACTIVITYINFORMATIONID comes from the same reply
                                // and must be present there, because its Value is read directly.
                                strStepMsg.Append("<INPUTXML>" +
                                                                                    "<OPERATION>" +
                                                                                        "<OBJECTNAME>FACET</OBJECTNAME>" +
                                                                                        "<METHOD>UPDATE</METHOD>" +
                                                                                        "<PARAM Name='INPUTXML'>" +
                                                                                            "<ACTIVITYINFORMATION MODIFIED='TRUE'>" +
                                                                                                "<ACTIVITYINFORMATIONID>" + xDocStatusTaskXML.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value + "</ACTIVITYINFORMATIONID>" +
                                                                                                "<FINISHMODE>AUTOMANUAL</FINISHMODE>" +
                                                                                            "</ACTIVITYINFORMATION>" +
                                                                                        "</PARAM>" +
                                                                                    "</OPERATION>" +
                                                                                "</INPUTXML>");


                                strOutputXML = strStepMsg.ToString();
                                // strOutputXML is reused as the request buffer. Execute receives
                                // it by ref, and a non-empty result aborts with
                                // STEP_UPDATESTEPFAILED.
                                strReturn = objOMInterface.Execute(ref strOutputXML);

                                if (!string.IsNullOrEmpty(strReturn))
                                {
                                    ALEngineErrorObj.AppendError("MWBENGINE_STEP_UPDATESTEPFAILED", this.GetType().ToString(), "CompleteTrackingTask", null, strReturn);
                                    strReturn = ALEngineErrorObj.ErrorCollectionXML;
                                    return strReturn;
                                }
                            }
                        }
                        else
                        {
                            // Reached when the lookup returned an error or an empty reply; the
                            // lookup's text, possibly null, is attached as the detail.
                            ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETTASKFAILED", this.GetType().ToString(), "CompleteTrackingTask", null, strReturn);
                            strReturn = ALEngineErrorObj.ErrorCollectionXML;
                            return strReturn;
                        }
                    }
                    // Every failure above has already returned, so on this path control goes on to
                    // the finishing update.
                    if (string.IsNullOrEmpty(strReturn))
                    {
                        if (CalculateTimeLine)
                        {
                            // The message is rebuilt from scratch with only the task ID and the
                            // saved status. For example, TaskID "42" and status "InProgress" give
                            // <WORKFLOWPROCESS><WORKFLOWPROCESSID>42</WORKFLOWPROCESSID><STATUS>InProgress</STATUS></WORKFLOWPROCESS>.
                            // If the input had no STATUS, strStatus is null and the element is
                            // empty.
                            inputXMLBuilder = new StringBuilder(100);
                            inputXMLBuilder.Append(" <WORKFLOWPROCESS>" +
                                                            "<WORKFLOWPROCESSID>" + TaskID + "</WORKFLOWPROCESSID><STATUS>" + strStatus + "</STATUS></WORKFLOWPROCESS>");

                            InputXML = inputXMLBuilder.ToString();
                        }

                        // Now, UpdateTask
                        strReturn = UpdateTask(TaskID, false, MWB_TimeLineEvents.EVT_TL_FINISH_TRACKINGTASK, false, ref InputXML);
                        // The finishing UpdateTask passes false and the finish-tracking-task
                        // event. Without CalculateTimeLine it sends the caller's InputXML,
                        // possibly with PROCESS_ACTIVITY removed.
                        if (!string.IsNullOrEmpty(strReturn))
                        {
                            ALEngineErrorObj.AppendError("MWBENGINE_TASK_UPDATETASKFAILED", this.GetType().ToString(), "CompleteTrackingTask", null, strReturn);
                            strReturn = ALEngineErrorObj.ErrorCollectionXML;
                            return strReturn;
                        }
                    }
                }
                else
                {
                    // With an empty activity ID nothing is called and null is returned. No
                    // UpdateTask runs on this branch.
                    if (!string.IsNullOrEmpty(strActivirtyID))
                    {
                        objProcessManagerInterfaceClass = new ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                        // The ID must parse as an unsigned 64-bit number. A non-numeric or
                        // negative value makes Convert.ToUInt64 throw, and the catch block reports
                        // it.
                        strReturn = objProcessManagerInterfaceClass.ChangeActivityState(Convert.ToUInt64(strActivirtyID), "Completed", false, false);
                    }
                }

                return strReturn;
            }
            catch (Exception e)
            {
                // The exception is recorded in the error collection, and its prepared XML is
                // logged per tenant. The collection XML, not the exception XML, is what gets
                // returned.
                ALEngineErrorObj.AppendError("MWBENGINE_TASK_TRACKINGTASKCOMPLETIONFAILED", this.GetType().ToString(), "CompleteTrackingTask", e, null);
                strReturn = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, strReturn);

                strReturn = ALEngineErrorObj.ErrorCollectionXML;

                return strReturn;
            }
        }

        //MWB_SR 84.3

        /// <summary>
        /// This method returns the consolidated preview file for the selected components.It will merge the Digital assets
        /// of selected components and returns the merged file in XML format.
        /// </summary>
        /// <param name="str_ProcessID">ProcessID of the task</param>
        /// <param name="str_SelectedIDs">Selected Components DataIDs </param>
        /// <param name="str_ComponentAssetRShipName">Component Asset Relationship name</param>
        /// <param name="str_AssetFilterList">Filter conditions on Digital Asset</param>
        /// <param name="bool_AddSeprator">whether separator page should be added or not</param>
        /// <param name="bool_ExpiredAssetExists">Flag to tell whether expired assets exists</param>
        /// <returns>Merged file in XML format</returns>
        public string MergeComponentsPreviewFiles(string str_ProcessID, string str_SelectedIDs, string str_ComponentAssetRShipName, string str_AssetFilterList, bool bool_AddSeprator, out bool bool_ExpiredAssetExists)
        {
            string strReturn = null;
            string strComponentAssetXML = null;
            StringBuilder mergePDFInputBuilder = null;            
            XPathDocument XPathDocComponentAsset = null;
            XPathNavigator XPathNavigatorComponentAssetRoot = null;
            XPathNavigator XPathNavigatorComponentAssetData = null;
            XPathNavigator XPathNavigatorProcessFile = null;
            XPathNavigator XPathNavigatorRendition = null;
            XPathNodeIterator XPathNodeIteratorComponentAsset = null;
            XPathNavigator XPathNavigatorAssetRendition = null;
            XPathNavigator XPathNavigatorAssetExpired = null;
            string strFileFormat = null;
            bool hasFiles = false;
            string strFileSystem = null;
            string SourceFilePath = null;
            string SeparatorDataPath = null;
            string strDigitalAssetRenditionXml = null;
            // This single name is used three times: in the temporary upload path, in the plugin's
            // destination path, and as NAME and DISPLAYNAME of the stored process file.
            string Processfilename = "Merged Components File.pdf";
            string UploadFilePath = null;
            string sObjectProfiles;
            int itr = 0;
            StringBuilder sbSeparatorData = null;
            StringBuilder bulkOperationsInputBuilder = null;
            StringBuilder FileTransferOperationsInputBuilder = null;
            StringBuilder FileTransferSeparatorDataeInputBuilder = null;
            XPathNavigator XPathNavigatorPath = null;
            bool isMediaServer = false;
            string[] profiles;
            MangerPlugns Mplg = null;
            DirectoryOperations objDirectoryOperations = null;
            FileTransferInfrastructure objFileTransferInfrastructure = null;

            // Assigned before the try block so the out parameter holds a value on every return,
            // including the exception path.
            bool_ExpiredAssetExists = false;

            try
            {
                mergePDFInputBuilder = new StringBuilder(500);
                FileTransferOperationsInputBuilder = new StringBuilder(100);
                bulkOperationsInputBuilder = new StringBuilder(800);
                sbSeparatorData = new StringBuilder(50);
                FileTransferSeparatorDataeInputBuilder = new StringBuilder(1000);

                OMInterface objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
                // Temporary path plus process ID, an underscore and the fixed name. For example,
                // process "1001" gives "<temp>1001_Merged Components File.pdf". It receives the
                // merged file when that file has to be fetched from the media server.
                UploadFilePath = Welbeza.ALCommon.GetTempPath() + str_ProcessID + "_" + Processfilename;

                // The logon-name output is used below as the element name of the component rows.
                // profiles lists the fields written for each separator page.
                GetDeliverableComponentDetails(str_ProcessID, false, out string strNTLogonName, out string strComponentAssetRelationshipName, out profiles, out string str_ComponentMetadataFields);
                // All three names must be non-empty. Otherwise nothing is done and null is
                // returned.
                if (!string.IsNullOrEmpty(strNTLogonName) && !string.IsNullOrEmpty(strComponentAssetRelationshipName) && !string.IsNullOrEmpty(str_ComponentAssetRShipName))
                {

                    // The caller's relationship name, the deliverable's own relationship name, the
                    // profiles, the selected IDs and the asset filter all go into one query. That
                    // query also returns the task's existing process file, which is used later.
                    strReturn = GetComponentFacetDataForMergePDF(str_ProcessID, strNTLogonName, str_ComponentAssetRShipName,
                    strComponentAssetRelationshipName, profiles, bool_AddSeprator, str_SelectedIDs, str_AssetFilterList,
                    ref strComponentAssetXML);
                    if (string.IsNullOrEmpty(strReturn) && !string.IsNullOrEmpty(strComponentAssetXML))
                    {
                        // The DefaultPath app setting must exist. A missing key makes ToString
                        // throw, and the catch block reports it.
                        string LocalPath = System.Configuration.ConfigurationManager.AppSettings["DefaultPath"].ToString();
                        // The plugin's working folder is <DefaultPath>\MergePDFPlugin\<processID>.
                        // For example, "D:\Data" and process 1001 give
                        // "D:\Data\MergePDFPlugin\1001\1001_Merged Components File.pdf" as the
                        // destination file.
                        sbSeparatorData.Append(LocalPath + "\\MergePDFPlugin\\" + str_ProcessID);
                        SeparatorDataPath = sbSeparatorData.ToString() + "\\" + str_ProcessID + "_" + Processfilename;

                        XPathDocComponentAsset = new XPathDocument(new StringReader(strComponentAssetXML));
                        XPathNavigatorComponentAssetRoot = XPathDocComponentAsset.CreateNavigator();
                        // Component rows sit under the element named by strNTLogonName, inside the
                        // deliverable task. If none are found, the request stays empty and
                        // hasFiles stays false.
                        XPathNavigatorComponentAssetData = XPathNavigatorComponentAssetRoot.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/" + strNTLogonName);
                        // The collection is opened here and closed after the loop whatever
                        // happens, so a run with no PDFs still yields a well-formed but empty
                        // request.
                        bulkOperationsInputBuilder.Append("<FILESYSTEMCOLLECTION>");
                        if (XPathNavigatorComponentAssetData != null)
                        {
                            // MoveToFirstChild places the navigator on the first component, and
                            // the do/while with MoveToNext then moves it through each sibling
                            // component in turn.
                            if (XPathNavigatorComponentAssetData.MoveToFirstChild())
                            {
                                // Separator data is built only when separators are requested and
                                // at least one profile field is defined. The same condition guards
                                // every separator element below.
                                if (bool_AddSeprator && profiles != null && profiles.Length > 0)
                                {
                                    FileTransferSeparatorDataeInputBuilder.Append("<SEPARATORDATACOLLECTION>");
                                }
                                do
                                {
                                    if (bool_AddSeprator && profiles != null && profiles.Length > 0)
                                    {
                                        FileTransferSeparatorDataeInputBuilder.Append("<SEPARATORDATA>");
                                        // The loop runs once per profile but reads fields through
                                        // itr, which is reset to 0 after each component. For
                                        // example, profiles {"NAME","CODE"} produce
                                        // <NAME>value</NAME><CODE>value</CODE> for every
                                        // component, and a field the component lacks is written as
                                        // an empty element.
                                        foreach (string temp in profiles)
                                        {
                                            FileTransferSeparatorDataeInputBuilder.Append("<" + profiles[itr] + ">");
                                            XPathNavigatorPath = XPathNavigatorComponentAssetData.SelectSingleNode(profiles[itr]);
                                            if (XPathNavigatorPath != null)
                                            {
                                                FileTransferSeparatorDataeInputBuilder.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(XPathNavigatorPath.Value));
                                            }
                                            FileTransferSeparatorDataeInputBuilder.Append("</" + profiles[itr] + ">");
                                            itr++;
                                            if (itr >= profiles.Length)
                                                break;
                                        }
                                        itr = 0;
                                    }
                                    // Assets are read through the relationship name the caller
                                    // passed, not the one returned by
                                    // GetDeliverableComponentDetails.
                                    XPathNodeIteratorComponentAsset = XPathNavigatorComponentAssetData.Select(str_ComponentAssetRShipName + "/DIGITALASSET");
                                    while (XPathNodeIteratorComponentAsset.MoveNext())
                                    {
                                        XPathNavigatorAssetExpired = XPathNodeIteratorComponentAsset.Current.SelectSingleNode("ASSETEXPIRED");
                                        // An ASSETEXPIRED value of "1" keeps the asset out of the
                                        // merge and raises the out flag for the caller. Any other
                                        // value, or a missing node, lets the asset be considered.
                                        if (XPathNavigatorAssetExpired != null && XPathNavigatorAssetExpired.Value == "1")
                                        {
                                            bool_ExpiredAssetExists = true;
                                        }
                                        else
                                        {
                                            XPathNavigatorAssetRendition = XPathNodeIteratorComponentAsset.Current.SelectSingleNode("DIGITALASSET_CURRENTPREVIEWRENDITION/ASSETRENDITION");
                                            if (XPathNavigatorAssetRendition != null)
                                            {
                                                // Only current preview renditions in PDF format,
                                                // compared in upper case, are merged; other formats
                                                // are skipped without any error. A rendition must
                                                // carry a FILEFORMAT node, because its Value is read
                                                // directly.
                                                strFileFormat = XPathNavigatorAssetRendition.SelectSingleNode("FILEFORMAT").Value;
                                                if (!string.IsNullOrEmpty(strFileFormat) && strFileFormat.ToUpper() == "PDF")
                                                {
                                                    XPathNavigatorRendition = XPathNavigatorAssetRendition.SelectSingleNode("FILESYSTEM/FILE");
                                                    if (XPathNavigatorRendition != null)
                                                    {
                                                        if (bool_AddSeprator && profiles != null && profiles.Length > 0)
                                                        {
                                                            // Inside the component's SEPARATORDATA, the
                                                            // rendition's object ID is paired with its cleaned
                                                            // file name, next to the component's profile values.
                                                            FileTransferSeparatorDataeInputBuilder.Append("<OBJECTID><ID>" + XPathNavigatorRendition.SelectSingleNode("OBJECTID").Value + "</ID><FILENAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(XPathNavigatorRendition.SelectSingleNode("NAME").Value) + "</FILENAME></OBJECTID>");
                                                        }
                                                        // Each PDF becomes a FILESYSTEM request keyed by its
                                                        // ObjectID and copies the rendition FILE's inner
                                                        // XML. hasFiles records that at least one was added.
                                                        bulkOperationsInputBuilder.Append("<FILESYSTEM ObjectID = '" + XPathNavigatorRendition.SelectSingleNode("OBJECTID").Value + "'>" +
                                                            "<FILE FileRequired='Yes'>" + XPathNavigatorRendition.InnerXml + "</FILE>" +
                                                            "</FILESYSTEM>");
                                                        hasFiles = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (bool_AddSeprator)
                                    {
                                        if (profiles != null && profiles.Length > 0)
                                        {
                                            FileTransferSeparatorDataeInputBuilder.Append("</SEPARATORDATA>");
                                        }

                                    }

                                } while (XPathNavigatorComponentAssetData.MoveToNext());
                                if (bool_AddSeprator)
                                {
                                    if (profiles != null && profiles.Length > 0)
                                    {
                                        FileTransferSeparatorDataeInputBuilder.Append("</SEPARATORDATACOLLECTION>");
                                    }

                                }
                            }
                        }
                        bulkOperationsInputBuilder.Append("</FILESYSTEMCOLLECTION>");
                        strFileSystem = bulkOperationsInputBuilder.ToString();
                        // When no PDF was found, fetching and merging are skipped and the method
                        // returns the empty result of the earlier query.
                        if (hasFiles)
                        {
                            // Call GetFiles
                            strReturn = objOMInterface.GetFiles(ref strFileSystem);
                            // GetFiles rewrites strFileSystem with FILE entries that carry a PATH.
                            // Each entry becomes a SOURCEFILE, in the order returned.
                            if (string.IsNullOrEmpty(strReturn) && !string.IsNullOrEmpty(strFileSystem))
                            {
                                XPathDocComponentAsset = new XPathDocument(new StringReader(strFileSystem));
                                XPathNodeIterator XPathNodeIteratorFileSystem = XPathDocComponentAsset.CreateNavigator().Select("FILESYSTEMCOLLECTION/FILESYSTEM/FILE");
                                // When the reply holds no FILE entries there is nothing to merge,
                                // and the empty result is returned.
                                if (XPathNodeIteratorFileSystem.Count > 0)
                                {
                                    mergePDFInputBuilder.Append("<INPUTXML>\r\n" +
                                                                "<SOURCEFILECOLLECTION>");
                                    while (XPathNodeIteratorFileSystem.MoveNext())
                                    {
                                        SourceFilePath = XPathNodeIteratorFileSystem.Current.SelectSingleNode("PATH").Value;
                                        mergePDFInputBuilder.Append("<SOURCEFILE>" +
                                                                    "<PATH>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(SourceFilePath) + "</PATH>");
                                        // With separators on, each source file also carries its
                                        // OBJECTID, the same ID written into the separator data.
                                        if (bool_AddSeprator)
                                            mergePDFInputBuilder.Append("<OBJECTID>" + XPathNodeIteratorFileSystem.Current.SelectSingleNode("OBJECTID").Value + "</OBJECTID>");
                                        mergePDFInputBuilder.Append("</SOURCEFILE>");
                                    }
                                    mergePDFInputBuilder.Append("</SOURCEFILECOLLECTION>");

                                    if (!string.IsNullOrEmpty(SeparatorDataPath))
                                    {

                                        //Call MergePlugin
                                        mergePDFInputBuilder.Append("<DESTINATIONFILEPATH>" + SeparatorDataPath + "</DESTINATIONFILEPATH>");
                                        // The separator collection is appended after the
                                        // destination path only if it was built. Its length is
                                        // zero when separators are off or no profiles exist.
                                        if (FileTransferSeparatorDataeInputBuilder.Length > 0)
                                            mergePDFInputBuilder.Append(FileTransferSeparatorDataeInputBuilder);
                                        mergePDFInputBuilder.Append("</INPUTXML>");

                                        strDigitalAssetRenditionXml = mergePDFInputBuilder.ToString();

                                        // The media-server setting is passed to the directory
                                        // operations and the plugin manager, and it decides
                                        // whether the merged file is fetched remotely.
                                        isMediaServer = ALCommon.IsMediaServerActivated(this.TenantName);

                                        objDirectoryOperations = new DirectoryOperations(this.UserID, this.Language, this.TenantName, isMediaServer);
                                        // The working folder is created if it is missing. Any
                                        // non-null result from CreateFolder stops the method with
                                        // a CREATEFOLDER error.
                                        if (objDirectoryOperations.IsFolderExists(sbSeparatorData.ToString()) == false)
                                        {
                                            strReturn = objDirectoryOperations.CreateFolder(sbSeparatorData.ToString());
                                            if (strReturn != null)
                                            {
                                                ALEngineErrorObj.AppendError("MWBENGINE_TASK_CREATEFOLDER", this.GetType().ToString(), "MergeComponentsPreviewFiles", null, strReturn);
                                                strReturn = ALEngineErrorObj.ErrorCollectionXML;
                                                return strReturn;
                                            }
                                        }

                                        Mplg = new MangerPlugns(this.UserID, this.SessionID, this.Language, this.TenantName, isMediaServer);

                                        // MergePlugin.dll runs with the working folder and the
                                        // assembled request. The method then checks only the
                                        // returned string and the presence of the destination
                                        // file.
                                        strReturn = Mplg.InvokePlugin("MergePlugin.dll", sbSeparatorData.ToString(), ref strDigitalAssetRenditionXml, out string strOutputXML, true, out _);

                                        if (string.IsNullOrEmpty(strReturn))
                                        {
                                            // If the merged file is not present locally and the
                                            // media server is active, it is copied from the
                                            // destination path to UploadFilePath. If it is present
                                            // locally, UploadFilePath is pointed at it instead. If
                                            // neither holds, the existence check below fails and
                                            // the task is left unchanged.
                                            if (File.Exists(SeparatorDataPath) == false && isMediaServer != false)
                                            {
                                                //In case of isOT=True, it will get the file from media server and copy it to data-server
                                                objFileTransferInfrastructure = new FileTransferInfrastructure(this.SessionID.ToString(), this.UserID.ToString(), this.TenantName, this.Language);
                                                objFileTransferInfrastructure.GetFilePath = UploadFilePath;
                                                objFileTransferInfrastructure.UseMediaServer = true;
                                                FileTransferOperationsInputBuilder.Append("<FILESYSTEMCOLLECTION>" +
                                                                                            "<FILE FileRequired='YES'>" +
                                                                                                "<SOURCEPATH>" + SeparatorDataPath + "</SOURCEPATH>" +
                                                                                                "<DESTINATIONPATH>" + UploadFilePath + "</DESTINATIONPATH>" +
                                                                                            "</FILE>" +
                                                                                        "</FILESYSTEMCOLLECTION>");
                                                strFileSystem = FileTransferOperationsInputBuilder.ToString();
                                                strReturn = objFileTransferInfrastructure.GetFile(ref strFileSystem);
                                            }
                                            else if (File.Exists(SeparatorDataPath))
                                            {
                                                UploadFilePath = SeparatorDataPath;
                                            }

                                            // The task is updated only when a merged file exists
                                            // at UploadFilePath.
                                            if (File.Exists(UploadFilePath))
                                            {
                                                UploadFilePath = ALSpecialCharHandling.TrimAndReplaceSpecialChars(UploadFilePath);
                                                //Update the TASK with the merged file path and file name
                                                bulkOperationsInputBuilder.Remove(0, bulkOperationsInputBuilder.Length);
                                                // The builder is cleared and reused for a
                                                // non-transactional ENTITY UPDATE of this process.
                                                bulkOperationsInputBuilder.Append("<INPUTXML><TRANSACTION>False</TRANSACTION>\r\n" +
                                                                                                    "<OPERATION>\r\n" +
                                                                                                    "<OBJECTNAME>ENTITY</OBJECTNAME>\r\n" +
                                                                                                    "<METHOD>UPDATE</METHOD>\r\n" +
                                                                                                    "<PARAM Name='INPUTXML'>");
                                                // Read from the first query's document, whose root
                                                // navigator still points there even though
                                                // XPathDocComponentAsset was reassigned. The first
                                                // existing process FILE is sent with Operation
                                                // DELETE, before the CREATE of the merged file at
                                                // sequence order 1.
                                                XPathNavigatorProcessFile = XPathNavigatorComponentAssetRoot.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/FILESYSTEM/FILE");
                                                bulkOperationsInputBuilder.Append(@"<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + str_ProcessID + "</WORKFLOWPROCESSID><FILESYSTEM>");
                                                if (XPathNavigatorProcessFile != null)
                                                {
                                                    bulkOperationsInputBuilder.Append("<FILE Operation= 'DELETE'>" + XPathNavigatorProcessFile.InnerXml + "</FILE>");
                                                }
                                                bulkOperationsInputBuilder.Append("<FILE Operation='CREATE'><FIELDNAME>PROCESSFILE</FIELDNAME>\r\n" +
                                                                                   "<SEQUENCEORDER>1</SEQUENCEORDER>\r\n" +
                                                                                   "<PATH>" + UploadFilePath + "</PATH>\r\n" +
                                                                                   "<NAME>" + Processfilename + "</NAME>\r\n" +
                                                                                   "<DISPLAYNAME>" + Processfilename + "</DISPLAYNAME>\r\n" +
                                                                                   "<NEWPATH>" + UploadFilePath + "</NEWPATH>\r\n" +
                                                                                   "</FILE>" +
                                                                                   "</FILESYSTEM>\r\n" +
                                                                                   "</WORKFLOWPROCESS>\r\n" +
                                                                                   "</PARAM>\r\n" +
                                                                                   "</OPERATION>\r\n" +
                                                                                   "</INPUTXML>");
                                                sObjectProfiles = bulkOperationsInputBuilder.ToString();
                                                strReturn = objOMInterface.Execute(ref sObjectProfiles);

                                                // The file at UploadFilePath is deleted after
                                                // Execute, whatever Execute returned. When the file
                                                // was merged locally, this is the plugin's
                                                // destination file itself.
                                                File.Delete(UploadFilePath);
                                            }
                                        }
                                    }
                                }
                            }
                            // Any non-empty result from GetFiles, the plugin, the media-server
                            // copy or the task update is wrapped here in
                            // MERGECOMPONENTSPREVIEWFILESFAILED.
                            if (!string.IsNullOrEmpty(strReturn))
                            {
                                ALEngineErrorObj.AppendError("MWBENGINE_TASK_MERGECOMPONENTSPREVIEWFILESFAILED", this.GetType().ToString(), "MergeComponentsPreviewFiles", null, strReturn);
                                strReturn = ALEngineErrorObj.ErrorCollectionXML;
                            }
                        }
                    }
                }
                // Null or empty when the method succeeded or had nothing to merge.
                return strReturn;
            }
            catch (Exception e)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_TASK_MERGECOMPONENTSPREVIEWFILESFAILED", this.GetType().ToString(), "MergeComponentsPreviewFiles", e, null);

                strReturn = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, strReturn);

                strReturn = ALEngineErrorObj.ErrorCollectionXML;
                return strReturn;
            }

        }


        /// <summary>
        /// Sets every component from GetComponentsForCurrentSession to Editable and clears
        /// COMPLOCKEDSESSION, all in one FACET BATCHUPDATE. Unlike the other methods it returns
        /// nothing, and exceptions reach the caller.
        /// </summary>
        public void BatchUpdateComponentSystemStatus()
        {
            StringBuilder strInputXML = null;
            string strOperationResult = null;
            OMInterface objOM = null;
            string strOutputXML = null;
            string strWorkFlowInformationIDs = null;
            XPathDocument xDoc = null;
            XPathNodeIterator xPathNodeIterator = null;

            try
            {
                strInputXML = new StringBuilder(100);
                objOM = new OMInterface(this.UserID, this.Language, this.TenantName);
                strOutputXML = GetComponentsForCurrentSession();

                if (!string.IsNullOrEmpty(strOutputXML))
                {
                    xDoc = new XPathDocument(new StringReader(strOutputXML));
                    xPathNodeIterator = xDoc.CreateNavigator().Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWINFORMATIONID");
                    while (xPathNodeIterator.MoveNext())
                    {
                        // IDs are joined with a trailing comma. For example, 11 and 12 give
                        // "11,12,".
                        strWorkFlowInformationIDs = strWorkFlowInformationIDs + xPathNodeIterator.Current.Value + ",";
                    }
                }

                // With no IDs, no request is sent.
                if (!string.IsNullOrEmpty(strWorkFlowInformationIDs))
                {
                    // The last comma is cut off, so "11,12," becomes "11,12". Below, this is
                    // wrapped as "(11,12)" for the IN filter.
                    strWorkFlowInformationIDs = strWorkFlowInformationIDs.Substring(0, strWorkFlowInformationIDs.LastIndexOf(","));

                    strInputXML.Remove(0, strInputXML.Length);

                    // AuthorizationRequired is False on the WORKFLOWINFORMATION facet, and the
                    // filter matches IDs without regard to case.
                    strInputXML.Append("<INPUTXML>" +
                                                "<OPERATION>" +
                                                    "<OBJECTNAME>FACET</OBJECTNAME>" +
                                                    "<METHOD>BATCHUPDATE</METHOD>" +
                                                    "<PARAM Name='INPUTXML'>" +
                                                        "<FACETCOLLECTION>" +
                                                            "<WORKFLOWINFORMATION AuthorizationRequired='False'>" +
                                                                "<FILTERLIST>" +
                                                                    "<FILTER>" +
															        "<EXPRESSION>WORKFLOWINFORMATIONID</EXPRESSION>" +
															        "<OPERATOR>IN</OPERATOR>" +
															        "<EXPRESSIONVALUE>(" + strWorkFlowInformationIDs + ")</EXPRESSIONVALUE>" +
                                                                    "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
														            "</FILTER>" +
                                                                "</FILTERLIST>" +
                                                                "<COMPONENTSYSTEMSTATUS>Editable</COMPONENTSYSTEMSTATUS>" +
                                                                "<COMPLOCKEDSESSION></COMPLOCKEDSESSION>" +
                                                            "</WORKFLOWINFORMATION>" +
                                                        "</FACETCOLLECTION>" +
                                                    "</PARAM>" +
                                                "</OPERATION>" +
                                            "</INPUTXML>");

                    strOutputXML = strInputXML.ToString();
                    strOperationResult = objOM.Execute(ref strOutputXML);
                }
            }
            catch (Exception e)
            {
                // The exception is rethrown to the caller instead of being gathered into the error
                // collection.
                throw e;
            }
        }

        //MWB_SR 41.2
        //MWB_SR 49.3
        /// <summary>
        /// Copies the task as well as facet and files if selected
        /// </summary>
        /// <param name="TaskID">ID of task that needs to be copied</param>
        /// <param name="DeliverableID">ID of deliverable to which the task is to be associated</param>
        /// <param name="AssociationXML">Message that needs to be sent in RelateProcess method</param>
        /// <param name="InputXML">Message that needs to be sent in CreateData method</param>
        /// <param name="CopyAttachments">Indicates whether attachments are to be copied or not</param>
        /// <param name="NewTaskID">ID of the task that is being copied</param>
        /// <returns>Success or failure</returns>
        public string CopyTask(string TaskID, string DeliverableID, string AssociationXML, string InputXML, bool CopyAttachments, out string NewTaskID)
        {
            ProcessManagerInterfaceClass objATPMI = null;
            string strReturn = null;
            string strOutputXML = null;
            List<ActivityInfo> activInfoList = null;
            DateTime dtTimeLineDate;
            ulong ActivityTemplateId = 0;
            string objectPrefix = null;
            string sTransitionPointTemplateXML = null;
            string sActivityXML = null;
            string sTimeLineXML = null;
            DateTime dtCalculatedDate = default(DateTime);
            string OutMessage = null;

            OMInterface objOM = null;
            string strBulkInputXML = null;
            Operation objOperation = null;
            OperationQueue objQueue = null;

            try
            {
                objATPMI = new ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                // CopyProcess creates the copy and supplies NewTaskID and OutMessage. OutMessage
                // later becomes the CREATEDATA input.
                strReturn = objATPMI.CopyProcess(TaskID, AssociationXML, InputXML, CopyAttachments, out NewTaskID, out OutMessage);

                // Only an exactly null result counts as success here. An empty string is treated
                // as a failure and gets wrapped.
                if (strReturn == null)
                {
                    // Links the new task to the deliverable and may rewrite InputXML by ref. It
                    // also yields the XML spliced into the bulk request and the activity list,
                    // start date and prefix used by CalculateTimeLine_Ex.
                    strReturn = AssoTaskWithDeliverable(ref InputXML, DeliverableID, NewTaskID, null, null, true, out strOutputXML, out activInfoList, out dtTimeLineDate, out ActivityTemplateId, out objectPrefix);
                    
                    if (string.IsNullOrEmpty(strReturn))
                    {
                        // Update the Last Response By - which is the end user to whom the task has been posted
                        if (InputXML.Contains("<WORKFLOWSUBCATEGORY>GatherInformation</WORKFLOWSUBCATEGORY>") || InputXML.Contains("<WORKFLOWSUBCATEGORY>Assignment</WORKFLOWSUBCATEGORY>") || InputXML.Contains("<WORKFLOWSUBCATEGORY>Route</WORKFLOWSUBCATEGORY>") || InputXML.Contains("<WORKFLOWSUBCATEGORY>Multi-FileRoute</WORKFLOWSUBCATEGORY>"))
                        {
                            // Runs only when the rewritten InputXML contains one of four exact
                            // WORKFLOWSUBCATEGORY tags. It produces the transition-point XML that
                            // is queued as UPDATEDATA, and the next call rewrites OutMessage by
                            // ref before it is queued.
                            updateResponsePostedBy(NewTaskID, OutMessage, out sTransitionPointTemplateXML);   // OutMessage = InputXML
                            updateProcessOperationXMLforDeletedGrpAndObsoleteCat(ref OutMessage);
                        }

                        if (string.IsNullOrEmpty(strReturn))
                        {
                            objOM = new OMInterface(this.UserID, this.Language, this.TenantName);
                            // The queue always holds CREATEDATA first, followed by UPDATEDATA only
                            // when transition-point XML was produced.
                            objQueue = new OperationQueue(true);
                            objOperation = new Operation("ENTITY", "CREATEDATA");
                            objOperation.AddParameter("INPUTXML", OutMessage);   // OutMessage = InputXML
                            objQueue.AddOperation(objOperation);

                            if (!string.IsNullOrEmpty(sTransitionPointTemplateXML))
                            {
                                objOperation = new Operation("ENTITY", "UPDATEDATA");
                                objOperation.AddParameter("INPUTXML", sTransitionPointTemplateXML);
                                objQueue.AddOperation(objOperation);
                            }

                            strBulkInputXML = objQueue.Xml;

                            // String.Replace inserts the association output before every closing
                            // INPUTXML tag in the queue XML, so it travels in the same Execute
                            // call.
                            strBulkInputXML = strBulkInputXML.Replace("</INPUTXML>", strOutputXML + "</INPUTXML>");

                            strReturn = objOM.Execute(ref strBulkInputXML);

                            if (string.IsNullOrEmpty(strReturn))
                            {
                                // The timeline is calculated only after the bulk create has
                                // succeeded, using the outputs of the association step.
                                strReturn = objATPMI.CalculateTimeLine_Ex(objectPrefix, dtTimeLineDate, activInfoList, ref sActivityXML, ref sTimeLineXML, ref dtCalculatedDate);
                                
                                if (string.IsNullOrEmpty(strReturn))
                                {
                                    // The deliverable's percent done is recalculated last. Its
                                    // failure is reported, but the copy and timeline remain in
                                    // place.
                                    strReturn = objATPMI.CalculatePercentDoneForParent(DeliverableID, false);
                                    if (!string.IsNullOrEmpty(strReturn))
                                    {
                                        // Every failure in this method is wrapped with the same
                                        // COPYPROCESS_FAILED code, and the step's own text is
                                        // attached as the detail.
                                        ALEngineErrorObj.AppendError("MWBENGINE_TASK_COPYPROCESS_FAILED", this.GetType().ToString(), "CopyTask", null, strReturn);
                                        strReturn = ALEngineErrorObj.ErrorCollectionXML;
                                    }
                                }
                                else
                                {
                                    ALEngineErrorObj.AppendError("MWBENGINE_TASK_COPYPROCESS_FAILED", this.GetType().ToString(), "CopyTask", null, strReturn);
                                    strReturn = ALEngineErrorObj.ErrorCollectionXML;
                                }
                            }
                            else
                            {
                                ALEngineErrorObj.AppendError("MWBENGINE_TASK_COPYPROCESS_FAILED", this.GetType().ToString(), "CopyTask", null, strReturn);
                                strReturn = ALEngineErrorObj.ErrorCollectionXML;
                            }
                        }
                    }
                    else
                    {
                        // Reached when the association with the deliverable fails. The copied
                        // process has already been created by this point.
                        ALEngineErrorObj.AppendError("MWBENGINE_TASK_COPYPROCESS_FAILED", this.GetType().ToString(), "CopyTask", null, strReturn);
                        strReturn = ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_TASK_COPYPROCESS_FAILED", this.GetType().ToString(), "CopyTask", null, strReturn);
                    strReturn = ALEngineErrorObj.ErrorCollectionXML;
                }

                return strReturn;
            }
            catch (Exception e)
            {
                // Reset because an out parameter must be assigned on every exit, and the exception
                // may come after CopyProcess has already set it.
                NewTaskID = null;
                // As in the other methods, the exception XML is only logged, and the collected
                // error XML is what gets returned.
                ALEngineErrorObj.AppendError("MWBENGINE_TASK_COPYPROCESS_FAILED", this.GetType().ToString(), "CopyTask", e, null);
                strReturn = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, strReturn);

                strReturn = ALEngineErrorObj.ErrorCollectionXML;
                return strReturn;
            }
        }

    }

}
