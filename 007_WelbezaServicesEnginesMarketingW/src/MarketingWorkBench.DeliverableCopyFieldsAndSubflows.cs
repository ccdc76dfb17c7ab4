/*
 * Prepares the workflow XML of a deliverable that is being created from a template, working on
 * XmlNode trees in place inside the MarketingWorkBench engine. One group of helpers rewrites
 * copied content: it gives step resources new unique IDs and rebinds their users and contributors,
 * resets progress, lock and status fields, marks relationship nodes with TYPE="RELATION", and
 * swaps instance IDs for definition IDs inside relevant-data-field blocks. A second group reads
 * the subflow tasks behind a deliverable's steps: getActivityIDList builds an ID list,
 * getSubflowActivities searches activities with that list and calls
 * getTaskIDListAndAdditionalFacets, which uses GetTaskAndStepAdditionalFacets to collect extra
 * facet fields from the "TASK PACKAGE" definition, and then runs a second search whose fields are
 * merged into the result. Session, user, language and tenant values from the base engine go into
 * every search and service object, and most methods rethrow whatever they catch.
 */
using System;

using System.Xml;
using System.Data;
using System.Text;
using Welbeza;
using System.Collections;
using Welbeza.Framework;
using System.Xml.XPath;
using System.IO;
using System.Xml.Xsl;
using System.Collections.Generic;
using Dbg = Welbeza.Framework;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        #region Private Methods

        /*************************************************************************************
        Method Name -   UpdateResourcesForSteps
        Scope   -       Private
        Description -   Updates resources for the steps in a deliverable structure when the deliverables are created from templates
        Arguments   -        
        Return Values -   Nil 
        **************************************************************************************/
        private void UpdateResourcesForSteps(string OldDMID, ref XmlNode WorkflowProcessNode)
        {
            // Rebinds the resources of every step in WorkflowProcessNode, a copy whose users came
            // from OldDMID's source. Each resource and actual resource gets a new RESOURCEID. Each
            // RESOURCE_USER loses its nested USER element and becomes a RELATION property holding
            // the user ID, and ACTIVITY_CONTRIBUTOR relations are appended to the step depending
            // on the subcategory. A contributor is appended per resource, so a step with two
            // resources can get two contributor nodes.
            XmlNodeList activityList = null;
            XmlNodeList actvityResourceList = null;
            XmlNode resourceIDNode = null;
            XmlNode actualResourceNode = null;
            XmlNode delContributorNode = null;
            string dmid = null;
            XmlNode contributorNode = null;
            string subcategory = null;
            // Set after the first contributor is made for OldDMID in a discussion, so that only
            // one resource takes that path; later resources of the same user fall through to the
            // next branch.
            bool creatingtracking = false;/* Will be true if we have just created the tracking activity*/
            // False only for a discussion with exactly three activities; every other subcategory
            // sets it to true, so contributor creation depends on it only in discussions.
            bool activityAlreadyContributed = false; /* Whether the activity is having the current user as a contributor*/
            // Stays 0 unless OldDMID is the user on more than one discussion activity; the first
            // discussion branch below needs a value above 1.
            int currresourcecount = 0;/*stores the number of resources of the current user*/

            // Reused for every generated ID; GenerateUniqueID overwrites it through the ref
            // argument before each use.
            ulong guid = 0;

            try
            {
                // The process must carry this WORKFLOWSUBCATEGORY path; if it is missing,
                // SelectSingleNode returns null, InnerText throws and the catch block rethrows.
                subcategory = WorkflowProcessNode.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY").InnerText;

                /*Check whether the deliverable is created from discussion with 3 steps or not and contributor is present in the new discussion or not.*/
                /*if there are 3 steps then no need to add contributor for the tracking task*/
                if (subcategory.ToUpper() == "DISCUSSION")/* for the tracking no need to do anything*/
                {
                    activityList = WorkflowProcessNode.SelectNodes("PROCESS_ACTIVITY/ACTIVITY");
                    // A discussion with exactly three activities adds no contributors at all,
                    // because activityAlreadyContributed stays false and every contributor branch
                    // below checks it.
                    if (activityList.Count == 3)/*no need to add tracking oid*/
                    {
                        activityAlreadyContributed = false;
                    }
                    else
                    {
                        activityAlreadyContributed = true;

                        // Counts only the activities that have a resource whose nested user ID
                        // equals OldDMID. For example, OldDMID on two of five activities gives a
                        // count of 2, which is stored, while a count of 1 leaves currresourcecount
                        // at 0.
                        activityList = WorkflowProcessNode.SelectNodes("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_RESOURCE/RESOURCE/ACTUAL_RESOURCE/RESOURCE/RESOURCE_USER/USER/USERID='" + OldDMID + "']");
                        if (activityList.Count > 1)
                            currresourcecount = activityList.Count;/* because a tracking task will be applied manually later*/

                    }
                }
                else
                    activityAlreadyContributed = true;

                // Activities without any ACTIVITY_RESOURCE/RESOURCE are left untouched, with no
                // new IDs and no contributors.
                activityList = WorkflowProcessNode.SelectNodes("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_RESOURCE/RESOURCE]");
                foreach (XmlNode activityNode in activityList)
                {
                    actvityResourceList = activityNode.SelectNodes("ACTIVITY_RESOURCE/RESOURCE");
                    foreach (XmlNode actResNode in actvityResourceList)
                    {
                        // A resource without its own RESOURCEID is skipped whole, so its actual
                        // resource and user are not rewritten either.
                        resourceIDNode = actResNode.SelectSingleNode("RESOURCEID");
                        if (resourceIDNode != null)
                        {
                            Welbeza.ALCommon.GenerateUniqueID(ref guid);
                            // The new ulong ID is written as decimal text, so the copy does not
                            // share resource IDs with the template it came from.
                            resourceIDNode.InnerText = guid.ToString();
                        }
                        else
                        {
                            continue;
                        }

                        // The actual resource is optional; without it the resource keeps only the
                        // regenerated outer ID.
                        actualResourceNode = actResNode.SelectSingleNode("ACTUAL_RESOURCE/RESOURCE");
                        if (actualResourceNode != null)
                        {
                            // Reuses resourceIDNode for the inner ID; a missing inner RESOURCEID
                            // is skipped without stopping the user rewrite below.
                            resourceIDNode = actualResourceNode.SelectSingleNode("RESOURCEID");
                            if (resourceIDNode != null)
                            {
                                Welbeza.ALCommon.GenerateUniqueID(ref guid);
                                resourceIDNode.InnerText = guid.ToString();
                            }

                            delContributorNode = actualResourceNode.SelectSingleNode("RESOURCE_USER");
                            if (delContributorNode != null)
                            {
                                // The user ID must be read before USER is removed on the next
                                // line. A RESOURCE_USER without USER/USERID makes this line throw.
                                dmid = delContributorNode.SelectSingleNode("USER/USERID").InnerText;
                                // Removing the relation child and then setting InnerText turns
                                // RESOURCE_USER into a plain element whose only content is the ID
                                // text.
                                delContributorNode.RemoveChild(delContributorNode.SelectSingleNode("USER"));

                                /*Set the Attribute Type to Relation for RESOURCE_USER node*/
                                ((XmlElement)delContributorNode).SetAttribute("TYPE", "RELATION");
                                /*Set the inner Text to the user id, we have removed the User relation and now this is a PropertyNode*/
                                delContributorNode.InnerText = dmid;

                                /*Check whether it is discussion/tracking activity => else any other */
                                /*if it is discussion activity then check whether the user is having more than one resource, if yes then no need to add contributor for tracking activity*/
                                if (String.Compare(subcategory, "DISCUSSION",true) == 0)
                                {
                                    //if this is for the current activity, then only one such resource should be set
                                    if (dmid == OldDMID && !creatingtracking && activityAlreadyContributed != false && currresourcecount > 1)
                                    {
                                        /*add the contributor with the OM id of the currently logged in user*/
                                        contributorNode = WorkflowProcessNode.OwnerDocument.CreateElement("ACTIVITY_CONTRIBUTOR");
                                        ((XmlElement)contributorNode).SetAttribute("TYPE", "RELATION");
                                        // Reached for the first resource of OldDMID when that user
                                        // holds more than one discussion resource. The contributor
                                        // keeps the old ID and so does the resource, and
                                        // creatingtracking then sends the user's next resource to
                                        // the branch below. For example, with OldDMID on two
                                        // activities, the first activity gets a contributor with
                                        // OldDMID, and the second has its resource moved to the
                                        // current user and also gets a contributor with OldDMID.
                                        contributorNode.InnerText = dmid; /*set the id of the user, so that the binding can work*/

                                        /*append the new activity contributor to the activity node (ACTIVITY)*/
                                        activityNode.AppendChild(contributorNode);
                                        /*after creating this, we dont need any more resources(without contributor)*/
                                        creatingtracking = true;
                                    }
                                    else if (dmid == OldDMID)/*only one resource for the currentOMID of the user so change it to the current user*/
                                    {
                                        // base.UserID replaces the template user only for
                                        // resources that belonged to OldDMID; other users keep
                                        // their own IDs.
                                        delContributorNode.InnerText = base.UserID.ToString();/*set the id of the user to the current user*/

                                        if (activityAlreadyContributed)
                                        {
                                            contributorNode = WorkflowProcessNode.OwnerDocument.CreateElement("ACTIVITY_CONTRIBUTOR");
                                            ((XmlElement)contributorNode).SetAttribute("TYPE", "RELATION");
                                            // The contributor uses dmid, the old user ID, even
                                            // though the resource line above now holds the current
                                            // user's ID.
                                            contributorNode.InnerText = dmid; /*set the id of the user, so that the binding can work*/

                                            /*append the new activity contributor to the activity node (ACTIVITY)*/
                                            activityNode.AppendChild(contributorNode);
                                        }
                                    }
                                    else if (activityAlreadyContributed)
                                    {
                                        // Resources of users other than OldDMID keep their user
                                        // and get a matching contributor, unless the discussion
                                        // has exactly three activities.
                                        contributorNode = WorkflowProcessNode.OwnerDocument.CreateElement("ACTIVITY_CONTRIBUTOR");
                                        ((XmlElement)contributorNode).SetAttribute("TYPE", "RELATION");
                                        contributorNode.InnerText = dmid; /*set the id of the user, so that the binding can work*/

                                        /*append the new activity contributor to the activity node (ACTIVITY)*/
                                        activityNode.AppendChild(contributorNode);
                                    }

                                }
                                else if (String.Compare(subcategory, "TRACKING", true) == 0)
                                {
                                    //set the resource user inner text to the user's id 
                                    delContributorNode.InnerText = base.UserID.ToString();/*set the id of the user to the current user*/

                                    // activityAlreadyContributed is always true outside
                                    // discussions, so every tracking resource with a user gets a
                                    // contributor.
                                    if (activityAlreadyContributed)
                                    {
                                        contributorNode = WorkflowProcessNode.OwnerDocument.CreateElement("ACTIVITY_CONTRIBUTOR");
                                        ((XmlElement)contributorNode).SetAttribute("TYPE", "RELATION");
                                        // In tracking processes both the resource user and the
                                        // contributor become the current user, whoever held the
                                        // resource in the template.
                                        contributorNode.InnerText = base.UserID.ToString();/*set the id of the user to the current user*/

                                        /*append the new activity contributor to the activity node (ACTIVITY)*/
                                        activityNode.AppendChild(contributorNode);
                                    }
                                }
                                else if (activityAlreadyContributed)
                                {
                                    // Any subcategory other than discussion or tracking keeps the
                                    // original user on both the resource and the contributor.
                                    contributorNode = WorkflowProcessNode.OwnerDocument.CreateElement("ACTIVITY_CONTRIBUTOR");
                                    ((XmlElement)contributorNode).SetAttribute("TYPE", "RELATION");
                                    contributorNode.InnerText = dmid; /*set the id of the user, so that the binding can work*/

                                    /*append the new activity contributor to the activity node (ACTIVITY)*/
                                    activityNode.AppendChild(contributorNode);
                                }

                            }
                        }

                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /*************************************************************************************
        Method Name -   SetRelationshipAttributeForEntity
        Scope   -       Private
        Description -   Set Relationship attribute for Entity type
        Arguments   -        
        Return Values -   Nil 
        **************************************************************************************/
        private void SetRelationshipAttributeForEntity(ref XmlNodeList RelNodeList)
        {
            try
            {
                // Each node in the list must be an element, because of the XmlElement cast; the
                // ref on the list has no effect on which nodes are changed.
                foreach (XmlNode RelNode in RelNodeList)
                {
                    ((XmlElement)RelNode).SetAttribute("TYPE", "RELATION");
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /*************************************************************************************
        Method Name -   SetRelationshipAttributeForFacets
        Scope   -       Private
        Description -   Set Relationship attribute for Facets (Tasks)
        Arguments   -        
        Return Values -   Nil 
        **************************************************************************************/
        private void SetRelationshipAttributeForFacets(XPathNavigator XpNav_Type, ref XmlNode TargetEntityNode)
        {
            XPathNodeIterator xpNav_RelatedFacets = null;
            String RelName = null;
            XmlNodeList FacetsNodeList = null;

            try
            {
                // Each TYPE under a RELATEDFACETTYPECOLLECTION anywhere below the type definition
                // names one facet relationship through its RelationshipName attribute.
                xpNav_RelatedFacets = XpNav_Type.Select("descendant::RELATEDFACETTYPECOLLECTION/TYPE");
                while (xpNav_RelatedFacets.MoveNext())
                {
                    RelName = xpNav_RelatedFacets.Current.GetAttribute("RelationshipName", "");
                    // Types with no RelationshipName are skipped, which also keeps an empty name
                    // out of the XPath built below.
                    if (!string.IsNullOrEmpty(RelName))
                    {
                        // The relationship name is used as an element name in a descendant search,
                        // so matching elements at any depth of the target entity are marked,
                        // including those inside nested subflows.
                        FacetsNodeList = TargetEntityNode.SelectNodes("descendant::" + RelName);
                        foreach (XmlNode FNode in FacetsNodeList)
                        {
                            ((XmlElement)FNode).SetAttribute("TYPE", "RELATION");
                        }

                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }

        }

        /*************************************************************************************
        Method Name -   ReplaceActivityIDWithDefinitionID
        Scope   -       Private
        Description -   Replaces ACTIVITYID with the corresponding ACTIVITYDEFINITIONID in the relevantdatafields block
        Arguments   -        
        Return Values -   Nil 
        **************************************************************************************/
        private void ReplaceActivityIDWithDefinitionID(ref XmlNode ProcessNode, Hashtable ActDefID)
        {
            // The enumerator is taken before the node lookup but is only walked when the
            // relevant-data-field block has content.
            IDictionaryEnumerator ActDefIDEnumerator = null;
            XmlNode RdfNode = null;
            String RdfXml = null;

            try
            {
                ActDefIDEnumerator = ActDefID.GetEnumerator();
                RdfNode = ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");

                // Runs only when the RELEVANTDATAFIELDS block exists and its first child has
                // non-empty inner XML; otherwise the node is left as it is.
                if (RdfNode != null && RdfNode.FirstChild != null && !string.IsNullOrEmpty(RdfNode.FirstChild.InnerXml))
                {
                    RdfXml = RdfNode.InnerXml;

                    while (ActDefIDEnumerator.MoveNext())
                    {
                        // Substitution is plain text over the whole serialized block, so every
                        // occurrence of an activity ID string is replaced with its definition ID,
                        // in element text and attributes alike. The pairs are applied in Hashtable
                        // enumeration order.
                        RdfXml = RdfXml.Replace(ActDefIDEnumerator.Key.ToString(), ActDefIDEnumerator.Value.ToString());
                    }

                    // Writing the edited string back reparses it, so the replacements must leave
                    // well-formed XML.
                    RdfNode.InnerXml = RdfXml;
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /*************************************************************************************
        Method Name -   ReplaceProcessIDwithProcessDefinitionID
        Scope   -       Private
        Description -   Replaces WORKFLOWPROCESSID with the corresponding PROCESSDEFINITIONID in the relevantdatafields block
        Arguments   -        
        Return Values -   Nil 
        **************************************************************************************/
        private void ReplaceProcessIDwithProcessDefinitionID(ref XmlNode ProcessNode, String DelID, String ProcessDefID)
        {
            XmlNode RdfNode = null;
            String RdfXml = null;

            try
            {
                RdfNode = ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");

                // Same content check as in ReplaceActivityIDWithDefinitionID; an empty block
                // leaves the node unchanged.
                if (RdfNode != null && RdfNode.FirstChild != null && !string.IsNullOrEmpty(RdfNode.FirstChild.InnerXml))
                {
                    RdfXml = RdfNode.InnerXml;
                    // Every occurrence of the deliverable ID text in the block becomes the process
                    // definition ID. String.Replace throws if DelID is empty or null and the block
                    // has content.
                    RdfXml = RdfXml.Replace(DelID, ProcessDefID);
                    RdfNode.InnerXml = RdfXml;
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /*****************************************************************************
         * Method Name      : UpdateRelevantDataFieldsForDeliverableAndTasks
         * Purpose          : To update the RelevantDataFields which will contain Primary Key Values
         *****************************************************************************/
        private string UpdateRelevantDataFieldsForDeliverableAndTasks(XmlNode DelNode, out String UpdateXml)
        {
            // Builds FACET UPDATE operations that store recalculated relevant-data-field XML, one
            // for the deliverable itself and one for each subflow process found under its
            // activities. The operations come back through UpdateXml; the deliverable node is
            // changed along the way.
            XmlNode RdfNode = null;
            XmlNode ActivityNode = null;
            XmlNode ClonedActivityNode = null;
            StringBuilder UpdateXmlBuilder = null;
            String WorkflowProcessInfoID = null;
            ProcessManagerInterfaceClass ProcessManager = null;
            String UpdatedRdfXml = null;
            String Result = null;
            XmlNodeList SubflowList = null;

            // Stays null when neither the deliverable nor any subflow has relevant-data-field
            // content.
            UpdateXml = null;

            try
            {
                UpdateXmlBuilder = new StringBuilder(500);
                // A single process manager, built from the engine's session, user, language and
                // tenant, serves the deliverable and every subflow.
                ProcessManager = new ProcessManagerInterfaceClass(base.SessionID, base.UserID, base.Language, base.TenantName);
                // PROCESS_ACTIVITY must exist here; a null node makes Clone on the next line
                // throw.
                ActivityNode = DelNode.SelectSingleNode("PROCESS_ACTIVITY");
                ClonedActivityNode = ActivityNode.Clone();
                // The activities are removed from DelNode for good; the caller's node no longer
                // has PROCESS_ACTIVITY afterwards. The process manager call below therefore
                // receives the deliverable without its activity tree, while the subflows are read
                // from the detached clone.
                DelNode.RemoveChild(ActivityNode);

                RdfNode = DelNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");
                if (RdfNode != null && RdfNode.FirstChild != null && !string.IsNullOrEmpty(RdfNode.FirstChild.InnerXml))
                {
                    // The updated block is returned as an XML string and is inserted unescaped
                    // into the RELEVANTDATAFIELDS element of the operation.
                    UpdatedRdfXml = ProcessManager.GetRDFXMLWithUpdatedPrimaryKeyValues(DelNode);
                    // WORKFLOWPROCESSINFOID must be present whenever the block has content, or
                    // this line throws.
                    WorkflowProcessInfoID = DelNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").InnerText;
                    UpdateXmlBuilder.AppendFormat(@"<OPERATION>
                                                            <OBJECTNAME>FACET</OBJECTNAME>
                                                            <METHOD>UPDATE</METHOD>
                                                            <PARAM Name='INPUTXML'>
                                                                <WORKFLOWPROCESSINFO>
                                                                    <WORKFLOWPROCESSINFOID>{0}</WORKFLOWPROCESSINFOID>
                                                                    <RELEVANTDATAFIELDS>{1}</RELEVANTDATAFIELDS>
                                                                </WORKFLOWPROCESSINFO>
                                                            </PARAM>
                                                        </OPERATION>", WorkflowProcessInfoID, UpdatedRdfXml);
                }
                // Cleared so that a value from the deliverable is not mistaken for a subflow
                // result.
                UpdatedRdfXml = null;

                // Only processes reached through ACTIVITY/SUBFLOWACTIVITY directly under the
                // cloned PROCESS_ACTIVITY are visited, one level deep; subflows nested inside them
                // are not searched.
                SubflowList = ClonedActivityNode.SelectNodes("ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS");

                foreach (XmlNode WorkflowProcessNode in SubflowList)
                {
                    RdfNode = WorkflowProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");
                    if (RdfNode != null && RdfNode.FirstChild != null && !string.IsNullOrEmpty(RdfNode.FirstChild.InnerXml))
                    {
                        // Each subflow is passed as its own WORKFLOWPROCESS node, so its keys are
                        // recalculated against its own content.
                        UpdatedRdfXml = ProcessManager.GetRDFXMLWithUpdatedPrimaryKeyValues(WorkflowProcessNode);
                        WorkflowProcessInfoID = WorkflowProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").InnerText;
                        UpdateXmlBuilder.AppendFormat(@"<OPERATION>
                                                                <OBJECTNAME>FACET</OBJECTNAME>
                                                                <METHOD>UPDATE</METHOD>
                                                                <PARAM Name='INPUTXML'>
                                                                    <WORKFLOWPROCESSINFO>
                                                                        <WORKFLOWPROCESSINFOID>{0}</WORKFLOWPROCESSINFOID>
                                                                        <RELEVANTDATAFIELDS>{1}</RELEVANTDATAFIELDS>
                                                                    </WORKFLOWPROCESSINFO>
                                                                </PARAM>
                                                            </OPERATION>", WorkflowProcessInfoID, UpdatedRdfXml);
                    }
                }

                // The result is a run of sibling OPERATION elements with no enclosing root, in the
                // order deliverable first and then subflows in document order.
                if (UpdateXmlBuilder.Length > 0)
                {
                    UpdateXml = UpdateXmlBuilder.ToString();
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }

            return Result;
        }

        /*************************************************************************************
        Method Name -   UpdateCommonFields
        Scope   -       Private
        Description -   Updates some of the Common Fields
        Arguments   -        
        Return Values -   Nil 
        **************************************************************************************/
        private void UpdateCommonFields(ref XmlNode ProcessNode)
        {
            XmlNode appSettings = null;
            XmlNodeList STATUSDATELOCKEDNode = null;
            XmlNodeList nodeList_PercentDone = null;
            XmlNodeList nodeList_CompletedDuration = null;
            XmlNodeList nodeList_SelectedComponents = null;
            XmlNodeList nodeList_PDFProcessor = null;
            XmlNodeList nodeList_BinderFileMapping = null;

            try
            {
                // Every STARTDATELOCKED at any depth, including those of nested subflows and
                // steps, is cleared first. The top-level process is then set to 1, and this order
                // is needed because reversing it would let the loop clear the top-level flag
                // again.
                STATUSDATELOCKEDNode = ProcessNode.SelectNodes("descendant::STARTDATELOCKED");

                foreach (XmlNode STATUSDATELOCKNode in STATUSDATELOCKEDNode)
                {
                    STATUSDATELOCKNode.InnerText = "0";
                }
                // The process manager gives every process
                // PROCESS_INFORMATION/WORKFLOWPROCESSINFO/STARTDATELOCKED.
                ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/STARTDATELOCKED").InnerText = "1";

                // Progress is reset on the whole tree so a copied template starts at 0 percent
                // done with no completed duration.
                nodeList_PercentDone = ProcessNode.SelectNodes("descendant::PERCENTDONE");
                foreach (XmlNode node_PercentDone in nodeList_PercentDone)
                {
                    node_PercentDone.InnerText = "0";
                }

                nodeList_CompletedDuration = ProcessNode.SelectNodes("descendant::COMPLETEDDURATION");
                foreach (XmlNode node_CompletedDuration in nodeList_CompletedDuration)
                {
                    node_CompletedDuration.InnerText = "0";
                }

                // Selected components and, below, binder file mappings are emptied rather than
                // removed, so their elements stay in place.
                nodeList_SelectedComponents = ProcessNode.SelectNodes("descendant::SELECTEDCOMPONENTS");
                foreach (XmlNode node_SelectedComponents in nodeList_SelectedComponents)
                {
                    node_SelectedComponents.InnerText = string.Empty;
                }

                // The tenant's PDFPROCESSOR setting is read once and applied to every matching
                // annotation method below.
                Welbeza.ALCommon.GetTenantSettingNode(base.TenantName, "APPROVALSETTINGS/PDFPROCESSOR", ref appSettings);
                nodeList_PDFProcessor = ProcessNode.SelectNodes("descendant::ANNOTATIONMETHOD");
                foreach (XmlNode node_PDFProcessor in nodeList_PDFProcessor)
                {
                    // Only annotation methods equal to WEBDAV, compared case-insensitively, are
                    // replaced with the tenant setting; any other value, or an empty one, is kept.
                    // A null setting node with a WEBDAV entry would make the assignment throw.
                    if ( !string.IsNullOrEmpty(node_PDFProcessor.InnerText) && node_PDFProcessor.InnerText.ToUpper() == "WEBDAV")
                    {
                        node_PDFProcessor.InnerText = appSettings.InnerText;
                    }
                }

                nodeList_BinderFileMapping = ProcessNode.SelectNodes("descendant::BINDERFILEMAPPING");
                foreach (XmlNode node_BinderFileMapping in nodeList_BinderFileMapping)
                {
                    node_BinderFileMapping.InnerText = string.Empty;
                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        /*************************************************************************************
        Method Name -   UpdateDeliverableComponentFields
        Scope   -       Private
        Description -   Updates/Resets the values for the Deliverable Fields while cloning from templates
        Arguments   -        
        Return Values -   Nil 
        **************************************************************************************/
        private void UpdateDeliverableComponentFields(ref XmlNode DelNode)
        {
            XmlNode ChildNode = null;

            try
            {
                // Only direct children of DelNode are reset, and each field that is missing is
                // skipped without error.
                ChildNode = DelNode.SelectSingleNode("COMPLOCKEDSESSION");

                if (ChildNode != null)
                {
                    ChildNode.InnerText = "";
                }

                ChildNode = DelNode.SelectSingleNode("COMPSYSTEMLOCKEDON");

                if (ChildNode != null)
                {
                    ChildNode.InnerText = "";
                }

                ChildNode = DelNode.SelectSingleNode("COMPONENTLOCKEDON");

                if (ChildNode != null)
                {
                    ChildNode.InnerText = "";
                }

                // The copy is given a fresh status of Active for users and Editable for the
                // system, whatever the template held.
                ChildNode = DelNode.SelectSingleNode("COMPONENTUSERSTATUS");

                if (ChildNode != null)
                {
                    ChildNode.InnerText = "Active";
                }

                ChildNode = DelNode.SelectSingleNode("COMPONENTSYSTEMSTATUS");

                if (ChildNode != null)
                {
                    ChildNode.InnerText = "Editable";
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /*************************************************************************************
        Method Name -   getActivityIDList
        Scope   -       Private
        Description -   Gets all the Child ActivityID in a Deliverable having no subflows
        Arguments   -       
        Return Values - string- Child Activity ID seperated by (',') 
        **************************************************************************************/
        private string getActivityIDList(XmlNode DeliverableNode)
        {
            StringBuilder strBuilder_ActIDList = null;
            XmlNodeList nodeList_Activity = null;
            string str_ActivityIDList;

            try
            {
                strBuilder_ActIDList = new StringBuilder(10);
                // XPath 1.0 has no upper-case function, so translate makes the FALSE comparison
                // case-insensitive. An activity missing STARTACTIVITY or ENDACTIVITY translates to
                // an empty string and is left out, so only middle steps are listed.
                nodeList_Activity = DeliverableNode.SelectNodes("PROCESS_ACTIVITY/ACTIVITY[(translate(STARTACTIVITY,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='FALSE') and (translate(ENDACTIVITY,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='FALSE')]");
                
                if (nodeList_Activity.Count > 0)//optimisation
                {
                    // The list is written as a parenthesized set for the IN filter in
                    // getSearchXMLForSubflowActivities; with no matching activities the result is
                    // an empty string.
                    strBuilder_ActIDList.Append("(");

                    foreach (XmlNode activityNode in nodeList_Activity)
                    {
                        // Each listed activity must have an ACTIVITYID, or this line throws.
                        strBuilder_ActIDList.Append(activityNode.SelectSingleNode("ACTIVITYID").InnerText + ",");
                    }

                    // Drops the trailing comma. For example, activities 11 and 12 give "(11,12,"
                    // and then "(11,12)".
                    strBuilder_ActIDList.Remove(strBuilder_ActIDList.Length - 1, 1);
                    strBuilder_ActIDList.Append(")");
                }
                str_ActivityIDList = strBuilder_ActIDList.ToString();
            }
            catch (Exception exp)
            {
                throw exp;
            }

            return str_ActivityIDList;
        }

        /*************************************************************************************
        Method Name -   getSubflowActivities
        Scope   -       Private
        Description -   Gets all the subflows and Task from the Workflowprocess
        Arguments   -       
        Return Values - string- error xml
        **************************************************************************************/
        private string getSubflowActivities(string str_ActivityIDList, out string DelActivityDetails, out string str_TaskIDList, out string str_AdditionalFacetsForSteps)
        {
            // Reads the subflow processes behind a deliverable's steps. It searches the activities
            // in str_ActivityIDList, collects task IDs and extra facet fields, runs a second
            // search for those fields and merges each result into its subflow node. The returned
            // string is error XML, empty or null on success, and DelActivityDetails receives the
            // merged activity collection.
            string str_SearchXML = null;

            Welbeza.Framework.OMInterface objOMInterface = null;
            string str_ErrorXML = null;
            string str_AdditionalFacetsForTasks = null;
            
            XmlDocument xmldoc_Activity = null;
            XmlNodeList nodeList_SubflowAct = null;
            XmlNode node_WorkflowProcess = null;
            StringBuilder strBuilder_Task = null;
            //Search XML to retrieve WorkflowprocessID & its Superflows from Database
            Welbeza.Framework.OMInterface objSearchProcess = null;
            string str_SearchProcessResult = null;
            XPathDocument xPathDoc_SearchProcessResult = null;
            XPathNodeIterator xpIterator_WorkflowProcessList = null;
            string workflowprocessXML = null;
            int start = 0;
            int end = 0;

            DelActivityDetails = null;
            str_TaskIDList = null;
            str_AdditionalFacetsForSteps = null;

            // str_ActivityIDList must already be in the parenthesized form made by
            // getActivityIDList.
            str_SearchXML = getSearchXMLForSubflowActivities(str_ActivityIDList);
            objOMInterface = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
            str_ErrorXML = objOMInterface.GetHierarchialData(str_SearchXML, ref DelActivityDetails);
            // A failure of the first search is wrapped into the engine's error collection under
            // MWBENGINE_DELIVERABLE_READSUBFLOWINFO and returned at once, leaving the other out
            // values null.
            if (!string.IsNullOrEmpty(str_ErrorXML))
            {
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_READSUBFLOWINFO", this.GetType().ToString(), "getSubflowActivities", null, str_ErrorXML);
                str_ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return str_ErrorXML;
            }

            // An empty result returns without changing the out values, and the empty or null error
            // string is returned.
            if (!string.IsNullOrEmpty(DelActivityDetails))
            {
                xmldoc_Activity = new XmlDocument();
                xmldoc_Activity.LoadXml(DelActivityDetails);
                nodeList_SubflowAct = xmldoc_Activity.SelectNodes("ACTIVITYCOLLECTION/ACTIVITY");
                // This call also removes PROCESS_ACTIVITY from each subflow process in
                // xmldoc_Activity, so the activity collection written out at the end no longer
                // holds the step lists.
                str_TaskIDList = getTaskIDListAndAdditionalFacets(nodeList_SubflowAct, out str_AdditionalFacetsForTasks, out str_AdditionalFacetsForSteps);
               
                // The second search runs only when there is at least one task ID and at least one
                // extra facet field to read.
                if(!string.IsNullOrEmpty(str_TaskIDList) && !string.IsNullOrEmpty(str_AdditionalFacetsForTasks))
                {
                    /* Get all fields for facets (Tasks)*/ 
                    str_AdditionalFacetsForTasks = GetFieldCollectionForFacets(str_AdditionalFacetsForTasks, "WORKFLOWPROCESS", "ENTITY");

                    // Building search statement
                    strBuilder_Task = new StringBuilder(100);
                    // Selects WORKFLOWPROCESSID plus the expanded facet fields for every task ID
                    // in the IN list; the ID is needed to match each result back to its subflow
                    // node.
                    strBuilder_Task.Append(@"<SEARCH>
                                                <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
			                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                                <SESSIONINFO SessionID='" + base.SessionID.ToString() + 
                                                "' Language='" + Language +
                                                "' TenantName='" + TenantName + 
                                                "' UserID='" + base.UserID.ToString() +
                                                @"' /><TARGETENTITY>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
			                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                        </EXPRESSION> " +
                                                        str_AdditionalFacetsForTasks +
                                                    @"</SELECTLIST>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                                            <OPERATOR>IN</OPERATOR>
                                                            <EXPRESSIONVALUE>" + str_TaskIDList + @"</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                </TARGETENTITY>
                                            </SEARCH>");

                    objSearchProcess = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
                    str_ErrorXML = objSearchProcess.GetHierarchialData(strBuilder_Task.ToString(), ref str_SearchProcessResult);
                    // A failure of this second search is not wrapped; its error string is returned
                    // as is, and the merge is skipped.
                    if (string.IsNullOrEmpty(str_ErrorXML) && !string.IsNullOrEmpty(str_SearchProcessResult))
                    {
                        xPathDoc_SearchProcessResult = new XPathDocument(new StringReader(str_SearchProcessResult));
                        xpIterator_WorkflowProcessList = xPathDoc_SearchProcessResult.CreateNavigator().Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                        foreach (XPathNavigator xpnavWrkProc in xpIterator_WorkflowProcessList)
                        {
                            // Finds the subflow process in the activity collection whose ID
                            // matches this result; results with no match are ignored.
                            node_WorkflowProcess = xmldoc_Activity.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS[WORKFLOWPROCESSID='" + xpnavWrkProc.SelectSingleNode("WORKFLOWPROCESSID").Value + "']");
                            if (node_WorkflowProcess != null)
                            {
                                workflowprocessXML = xpnavWrkProc.OuterXml;
                                // Cuts the result's own WORKFLOWPROCESSID element out, since the
                                // target node already holds it. For example,
                                // "<WORKFLOWPROCESS><WORKFLOWPROCESSID>7</WORKFLOWPROCESSID><X>a</X></WORKFLOWPROCESS>"
                                // becomes "<WORKFLOWPROCESS><X>a</X></WORKFLOWPROCESS>".
                                start = workflowprocessXML.IndexOf("<WORKFLOWPROCESSID>");
                                end = start != -1 ? workflowprocessXML.IndexOf("</WORKFLOWPROCESSID>", start) : -1;
                                if (start != -1 && end != -1) workflowprocessXML = workflowprocessXML.Remove(start, end + ("</WORKFLOWPROCESSID>").Length - start);

                                // Takes the content between the first bare "<WORKFLOWPROCESS>" tag
                                // and the last closing tag, so the example above gives "<X>a</X>".
                                // If the opening tag carries attributes it is not found, and the
                                // whole element is kept.
                                start = workflowprocessXML.IndexOf("<WORKFLOWPROCESS>");
                                end = start != -1 ? workflowprocessXML.LastIndexOf("</WORKFLOWPROCESS>") : -1;
                                if (start != -1) start += ("<WORKFLOWPROCESS>").Length;

                                if (start != -1 && end >= start) workflowprocessXML = workflowprocessXML.Substring(start, end - start);

                                if (!string.IsNullOrEmpty(workflowprocessXML))
                                {
                                    // Appending through InnerXml reserializes and reparses the
                                    // node's content, so the fetched fields become children after
                                    // the existing ones.
                                    node_WorkflowProcess.InnerXml += workflowprocessXML;
                                }
                            }
                         }
                    }
                }
                // Written even when the second search failed, so the caller always gets the
                // collection as changed above.
                DelActivityDetails = xmldoc_Activity.OuterXml;
            }
            return str_ErrorXML;
        }

        /*************************************************************************************
        Method Name -   getSearchXMLForSubflowActivities
        Scope   -       Private
        Description -   Constructs the Search xml for retriceving All the Activities in the Deliverable having Child Activity
        Arguments   -       
        Return Values - string- Search XML 
        **************************************************************************************/
        private string getSearchXMLForSubflowActivities(string str_ActivityIDList)
        {
            StringBuilder strBuilder_SearchXml = null;

            try
            {
                strBuilder_SearchXml = new StringBuilder(100);

                // Searches ACTIVITY rows by the ID list and follows SUBFLOWACTIVITY to each
                // subflow process with its name, description, dates, solution, attachments and
                // status. It also includes the process information, which carries
                // PROCESSDEFINITIONID, and its middle steps, those whose STARTACTIVITY and
                // ENDACTIVITY are FALSE, each with ACTIVITYDEFINITIONID.
                // GetTaskAndStepAdditionalFacets later reads those two definition IDs.
                strBuilder_SearchXml.Append(@"<SEARCH>
	                                        <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                        <SESSIONINFO SessionID='" + base.SessionID.ToString() + "' Language='" + base.Language +
                                                    "' TenantName='" + base.TenantName + "' UserID='" + base.UserID.ToString() +
                                            "'/><TARGETENTITY>" + @"
                                             <SELECTLIST>
			                                    <EXPRESSION>
				                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
				                                    <ALIAS>ACTIVITYID</ALIAS>
			                                    </EXPRESSION>
                                            </SELECTLIST>
                                            <FILTERLIST>
                                            <FILTER>
                                                <EXPRESSION>ACTIVITYID</EXPRESSION>
                                                <OPERATOR>IN</OPERATOR>
                                                <EXPRESSIONVALUE>" + str_ActivityIDList + @"</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                            </FILTERLIST>
                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
                                                <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>	                                            
	                                            <SELECTLIST>
		                                            <EXPRESSION>
			                                            <FIELDNAME>PROCESSNAME</FIELDNAME>
			                                            <ALIAS>PROCESSNAME</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>DESCRIPTION</FIELDNAME>
			                                            <ALIAS>DESCRIPTION</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>STARTDATE</FIELDNAME>
			                                            <ALIAS>STARTDATE</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>DUEDATE</FIELDNAME>
			                                            <ALIAS>DUEDATE</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>SOLUTIONNAME</FIELDNAME>
			                                            <ALIAS>SOLUTIONNAME</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME FileRequired='YES'>ATTACHMENTS</FIELDNAME>
			                                            <ALIAS>ATTACHMENTS</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>STATUS</FIELDNAME>
			                                            <ALIAS>STATUS</ALIAS>
		                                            </EXPRESSION>
	                                            </SELECTLIST>
                                                <RELATIONSHIP NAME ='WORKFLOWPROCESS_WORKFLOWINFORMATION'/>
                                                <RELATIONSHIP NAME ='PROCESS_INFORMATION'/>
                                                <RELATIONSHIP NAME ='PROCESS_ACTIVITY'>
                                                    <SELECTLIST>		                                                
		                                                <EXPRESSION>
			                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
			                                                <ALIAS>ACTIVITYID</ALIAS>
		                                                </EXPRESSION>
	                                                </SELECTLIST>
                                                    <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>ACTIVITYDEFINITIONID</FIELDNAME>
			                                                    <ALIAS>ACTIVITYDEFINITIONID</ALIAS>
                                                            </EXPRESSION>                                                            
                                                        </SELECTLIST>
                                                   </RELATIONSHIP>
                                                   <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>STARTACTIVITY</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>FALSE</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                    <FILTER>
                                                        <EXPRESSION>ENDACTIVITY</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>FALSE</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                   </FILTERLIST>
                                                </RELATIONSHIP>
                                            </RELATIONSHIP>
                                            </TARGETENTITY></SEARCH>");
            }
            catch (Exception exp)
            {
                throw exp;
            }

            return strBuilder_SearchXml.ToString();
        }

        /*************************************************************************************
        Method Name -   getTaskIDListAndAdditionalFacets
        Scope   -       Private
        Description -   Get all the Task Id and Additional Facets
        Arguments   -       
        Return Values - string- Task ID seperated by (',') 
        **************************************************************************************/
        private string getTaskIDListAndAdditionalFacets(XmlNodeList nodeList_SubflowAct, out string str_AdditionalFacetsForTasks, out string str_AdditionalFacetsForSteps)
        {
            // Builds the parenthesized list of subflow process IDs and collects extra facet fields
            // for tasks and steps, removing each subflow's PROCESS_ACTIVITY once it has been read.
            // An empty node list, or a package lookup that does not succeed, gives an empty string
            // and null facet outputs.
            string str_DefinitionID = null;
            StringBuilder strBuilder_TaskList = null;
            string str_PackageDefinitionXML = null;
            XmlNode node_Activity = null;
            XmlNode node_WorkflowProcess = null;
            XPathDocument xPathDoc_Process = null;
            XPathNavigator xpNav_PackageProcess = null;
            ProcessManagerInterfaceClass objProcessManagerInterface = null;

            str_AdditionalFacetsForTasks = null;
            str_AdditionalFacetsForSteps = null;
            strBuilder_TaskList = new StringBuilder(10);
            if (nodeList_SubflowAct.Count > 0)
            {
                // The package definition named "TASK PACKAGE" is fetched once per call and shared
                // by every subflow below.
                objProcessManagerInterface = new ProcessManagerInterfaceClass(base.SessionID, base.UserID, base.Language, base.TenantName);
                 /* Search for Package Definition - "Task Package"*/
                str_DefinitionID = objProcessManagerInterface.GetPackageDefinitionByName(@"TASK PACKAGE", ref str_PackageDefinitionXML);

                // Work goes on only when the returned string is empty and the package XML is not;
                // any other result leaves the task list empty.
                if (string.IsNullOrEmpty(str_DefinitionID) && !string.IsNullOrEmpty(str_PackageDefinitionXML))
                {
                    xPathDoc_Process = new XPathDocument(new StringReader(str_PackageDefinitionXML));
                    xpNav_PackageProcess = xPathDoc_Process.CreateNavigator().SelectSingleNode("PACKAGEDEFINITION/PACKAGE/PACKAGE_PROCESS");
                
                    // For example, two activities with subflow processes 21 and 22 produce
                    // "(21,22)" once the trailing comma is removed below.
                    strBuilder_TaskList.Append("(");
                    foreach (XmlNode node_activity in nodeList_SubflowAct)
                    {
                        // Activities whose search result has no subflow process add no ID and no
                        // facets.
                        node_WorkflowProcess = node_activity.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
                        if (node_WorkflowProcess != null)
                        {
                            strBuilder_TaskList.Append(node_WorkflowProcess.SelectSingleNode("WORKFLOWPROCESSID").InnerText + ",");
                            
                            // Runs before PROCESS_ACTIVITY is removed below, because it reads the
                            // process's steps through this navigator; removing them first would
                            // leave no step facets.
                            GetTaskAndStepAdditionalFacets(node_WorkflowProcess.CreateNavigator(), xpNav_PackageProcess, ref str_AdditionalFacetsForTasks, ref str_AdditionalFacetsForSteps);
                        
                        }
                        
                        node_Activity = node_WorkflowProcess != null ? node_WorkflowProcess.SelectSingleNode("PROCESS_ACTIVITY") : null;
                        if (node_Activity != null)
                        {
                            // The step list is dropped from the activity document once its facets
                            // have been read.
                            node_WorkflowProcess.RemoveChild(node_Activity);
                        }

                    }

                    // Removes the trailing comma before closing the list.
                    strBuilder_TaskList.Remove(strBuilder_TaskList.Length - 1, 1);
                    strBuilder_TaskList.Append(")");
                }
            }
            return strBuilder_TaskList.ToString();
        }

        /*************************************************************************************
         * Method Name     :    GetTaskAndStepAdditionalFacets
         * Description     :    Method to get Additional facets from Packageprocess
         * ***********************************************************************************/
        private string GetTaskAndStepAdditionalFacets(XPathNavigator xpNav_Process, XPathNavigator xpNav_PackageProcess, ref string str_TaskAdditionalFacetList, ref string str_AdditionalFacetsForSteps)
        {
            // Adds to the two facet lists the extra fields that the task package defines for one
            // subflow process and for each of its steps, by calling GetAdditionalFacets_Ex with
            // the process definition ID and, for steps, the activity definition ID. Both lists
            // grow across calls through ref.
            string str_Error = null;
            string str_ProcessDefinitionID = null;
            string str_ActivityDefinitionID = null;
            XPathNodeIterator xpNav_ActivityList = null;

            if (xpNav_Process.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID") != null)
            {
                str_ProcessDefinitionID = xpNav_Process.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").Value;
            }

            // A process with no PROCESSDEFINITIONID adds nothing, not even for its steps, and the
            // method returns null.
            if (!string.IsNullOrEmpty(str_ProcessDefinitionID))
            {
                // Process-level call with no activity definition and the first flag false.
                str_Error = GetAdditionalFacets_Ex(xpNav_PackageProcess, str_ProcessDefinitionID, null, false, true, ref str_TaskAdditionalFacetList, ref str_AdditionalFacetsForSteps);

                xpNav_ActivityList = xpNav_Process.Select("PROCESS_ACTIVITY/ACTIVITY");

                foreach (XPathNavigator xpNav_Activity in xpNav_ActivityList)
                {
                    // Reset for every step so that an ID from the previous step is not reused.
                    str_ActivityDefinitionID = null;
                    if (xpNav_Activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYDEFINITIONID") != null)
                    {
                        str_ActivityDefinitionID = xpNav_Activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYDEFINITIONID").Value;
                    }

                    // Steps without an ACTIVITYDEFINITIONID are skipped; the process ID check
                    // repeats the guard above.
                    if (!string.IsNullOrEmpty(str_ProcessDefinitionID) && !string.IsNullOrEmpty(str_ActivityDefinitionID))
                    {
                        // Step-level call: the same package and process definition with this
                        // step's definition ID and the first flag true.
                        str_Error = GetAdditionalFacets_Ex(xpNav_PackageProcess, str_ProcessDefinitionID, str_ActivityDefinitionID, true, true, ref str_TaskAdditionalFacetList, ref str_AdditionalFacetsForSteps);
                    }
                }
            }

            // Only the result of the last GetAdditionalFacets_Ex call is returned; earlier results
            // are overwritten.
            return str_Error;
        }
        #endregion
    }
}
