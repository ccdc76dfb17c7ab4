using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace MarketingWorkBench.Tests
{
    // The workbench's jobs over the records that the framework and the stand-ins keep in their callers' forms: review
    // files, user relations, group members, named hierarchies and file fields.
    public partial class WorkBenchJobTests
    {
        // A multi-file route task of the deliverable, approved in sequence (no approver chosen yet), with its review files.
        private string CreateMultiFileRouteTask(XmlDocument Deliverable, string ReviewFiles)
        {
            // CreateTask fills task through ref with the created task's XML, and that XML is the
            // only way the new task's ID comes back.
            string task = null;
            // The task hangs off the deliverable, whose ID is passed as the parent, and its
            // predecessor list names the deliverable's STARTACTIVITY='True' activity. ReviewFiles
            // is spliced in verbatim, so an empty string gives a task with no review-detail
            // records.
            Assert.Null(Engine().CreateTask("<WORKFLOWPROCESS><PROCESSNAME>Proofs</PROCESSNAME><REVIEWSTATUS>In Review</REVIEWSTATUS><WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION><WORKFLOWCATEGORY>Task</WORKFLOWCATEGORY>"
                + "<WORKFLOWSUBCATEGORY>Multi-FileRoute</WORKFLOWSUBCATEGORY><ROUTEMETHOD>Sequential</ROUTEMETHOD></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION>"
                + "<TASKINITIATOR TYPE='RELATION'>9</TASKINITIATOR><WORKFLOWPROCESS_PROCESSREVIEWDETAILS TYPE='RELATION'>" + ReviewFiles + "</WORKFLOWPROCESS_PROCESSREVIEWDETAILS></WORKFLOWPROCESS>",
                "3", "T1", Deliverable.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText,
                "<PREDECESSORLIST><ACTIVITY>" + Deliverable.SelectSingleNode("//ACTIVITY[STARTACTIVITY='True']/ACTIVITYID").InnerText + "</ACTIVITY></PREDECESSORLIST>", ref task));
            return Load(task).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
        }

        /// <summary>
        /// Finds the stored activity node whose SUBFLOWACTIVITY is the task, runs the initiation
        /// check on it, and reads the task's DOCUMENTPRESENT flag from the newest template-5048
        /// notice to user 9, the task's initiator. Taking Last() keeps notices from earlier tasks
        /// in the shared store out of the result. If no node carries the task, SelectSingleNode
        /// gives null and InnerText throws.
        /// </summary>
        private string DocumentPresent(string TaskID)
        {
            Assert.Null(Engine().IsActivityInitiationValid(Load(fixture.Read("ACTIVITY")).SelectSingleNode("//ACTIVITY[SUBFLOWACTIVITY='" + TaskID + "']/ACTIVITYID").InnerText));
            return Notifications("5048", "9").Cast<XmlNode>().Last().SelectSingleNode("MESSAGE//WORKFLOWPROCESS[WORKFLOWPROCESSID='" + TaskID + "']/DOCUMENTPRESENT").InnerText;
        }

        /// <summary>
        /// Two review files give TRUE and none gives FALSE. Cancelling the task then moves each of
        /// its stored review-detail records from New to Cancelled.
        /// </summary>
        [Fact]
        public void ReviewFiles_OfAMultiFileRoute_CountAsItsDocumentsAndAreCancelledWithTheTask()
        {
            string projectID, first;
            XmlDocument deliverable = CreateDeliverable(out projectID, out first);
            // {0} appears in NAME, DISPLAYNAME and PATH, so each string.Format below gives one
            // file record named after one file.
            string review = "<PROCESSREVIEWDETAILS><FILESYSTEM><FILE><FIELDNAME>FILEFORAPPROVAL</FIELDNAME><NAME>{0}</NAME><DISPLAYNAME>{0}</DISPLAYNAME><PATH>{0}</PATH></FILE></FILESYSTEM>"
                + "<STATUS>New</STATUS><ANNOTATIONMETHOD>PDF</ANNOTATIONMETHOD></PROCESSREVIEWDETAILS>";
            string taskID = CreateMultiFileRouteTask(deliverable, string.Format(review, "cover.pdf") + string.Format(review, "back.pdf"));

            Assert.Equal("TRUE", DocumentPresent(taskID));
            // A second task on the same deliverable, with an empty review list, is created and
            // checked inline.
            Assert.Equal("FALSE", DocumentPresent(CreateMultiFileRouteTask(deliverable, "")));

            Engine().StatusModified(taskID, "WORKFLOWPROCESS", "Active", "Cancelled", "3", "T1", null, null);
            XmlDocument reviews = Load(fixture.Read("PROCESSREVIEWDETAILS"));
            // The stored task holds one WORKFLOWPROCESS_PROCESSREVIEWDETAILS ID per review file.
            // Each ID is looked up by REVIEWFILEID in PROCESSREVIEWDETAILS.xml and its STATUS is
            // collected in document order, so the expected pair shows both files were stored and
            // both were cancelled.
            Assert.Equal(new[] { "Cancelled", "Cancelled" }, Stored("WORKFLOWPROCESS", taskID).SelectNodes("WORKFLOWPROCESS_PROCESSREVIEWDETAILS")
                .Cast<XmlNode>().Select(r => reviews.SelectSingleNode("//PROCESSREVIEWDETAILS[REVIEWFILEID='" + r.InnerText + "']/STATUS").InnerText));
        }

        [Fact]
        public void Assignment_WithAStepNotYetDated_PassesTheAllocationDateCheck()
        {
            // Package 21: a task whose third step, between its first and its last, has a performer and so is checked against its
            // own start date (the second step is checked against today).
            fixture.Write(@"T1\ProcessDefinitions\ProofPackage.xml", "<PACKAGE><PACKAGEDEFINITIONID>21</PACKAGEDEFINITIONID><NAME>PROOF PACKAGE</NAME><PACKAGE_PROCESS><WORKFLOWPROCESS>"
                + "<WORKFLOWPROCESSID>PR</WORKFLOWPROCESSID><PROCESSNAME>Proof</PROCESSNAME><PROCESS_ACTIVITY>" + Step("PRA", "Send", 480, null) + Step("PRB", "Check", 480, null)
                + Step("PRC", "Proof", 480, null).Replace("</ACTIVITY>", "<ACTIVITY_PERFORMER><PERFORMER><PERFORMERTYPE>GROUP</PERFORMERTYPE><PERFORMERID>1</PERFORMERID><HOURS>8</HOURS><COMMENTS>Proof</COMMENTS></PERFORMER></ACTIVITY_PERFORMER></ACTIVITY>")
                + Step("PRD", "Close", 480, null) + "</PROCESS_ACTIVITY><PROCESS_TRANSITION>" + Transition("PRA", "PRB") + Transition("PRB", "PRC") + Transition("PRC", "PRD") + "</PROCESS_TRANSITION></WORKFLOWPROCESS></PACKAGE_PROCESS></PACKAGE>");
            // Package 21's process PR is the four-step chain PRA, PRB, PRC, PRD written above, and
            // it is passed to CreateTask as "21" and "PR".
            string projectID, first, task = null;
            XmlDocument deliverable = CreateDeliverable(out projectID, out first);
            Assert.Null(Engine().CreateTask("<WORKFLOWPROCESS><PROCESSNAME>Proofs</PROCESSNAME><WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION><WORKFLOWCATEGORY>Task</WORKFLOWCATEGORY>"
                + "<WORKFLOWSUBCATEGORY>Assignment</WORKFLOWSUBCATEGORY></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION><TASKINITIATOR TYPE='RELATION'>9</TASKINITIATOR></WORKFLOWPROCESS>",
                "21", "PR", deliverable.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText,
                "<PREDECESSORLIST><ACTIVITY>" + deliverable.SelectSingleNode("//ACTIVITY[STARTACTIVITY='True']/ACTIVITYID").InnerText + "</ACTIVITY></PREDECESSORLIST>", ref task));
            string taskID = Load(task).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // Neither the task's node nor its Proof step is dated yet.
            XmlDocument activities = Load(fixture.Read("ACTIVITY"));
            // The deliverable's activity node that stands for the task, found through its
            // SUBFLOWACTIVITY.
            XmlNode node = activities.SelectSingleNode("//ACTIVITY[SUBFLOWACTIVITY='" + taskID + "']");
            // The Proof step's ID is read from the task XML that CreateTask returned and then
            // matched in the store. Both nodes are expected to carry a STARTDATE after creation,
            // which is removed here.
            foreach (XmlNode undated in new[] { node, activities.SelectSingleNode("//ACTIVITY[ACTIVITYID='" + Load(task).SelectSingleNode("//ACTIVITY[ACTIVITYNAME='Proof']/ACTIVITYID").InnerText + "']") })
                undated.RemoveChild(undated.SelectSingleNode("STARTDATE"));
            // Saving writes the edited records back to ACTIVITY.xml. Without it, the edits stay in
            // memory and the engine reads the dated records.
            activities.Save(fixture.DataFile("ACTIVITY"));

            Assert.Null(Engine().IsActivityInitiationValid(node.SelectSingleNode("ACTIVITYID").InnerText));
            // ALLOCATIONDEFER of FALSE in the newest template-5048 notice to user 9 means the
            // missing dates did not defer the allocation.
            Assert.Equal("FALSE", Notifications("5048", "9").Cast<XmlNode>().Last().SelectSingleNode("MESSAGE//WORKFLOWPROCESS[WORKFLOWPROCESSID='" + taskID + "']/ALLOCATIONDEFER").InnerText);
        }

        [Fact]
        public void FileApprovalCancelled_OfAMultiFileRoute_NamesEachReviewFileInTheMailsThatItsInitiatorSends()
        {
            string projectID, first;
            // Unlike the first test's template, the files here are already Cancelled and carry a
            // DESCRIPTION.
            string review = "<PROCESSREVIEWDETAILS><FILESYSTEM><FILE><FIELDNAME>FILEFORAPPROVAL</FIELDNAME><NAME>{0}</NAME><DISPLAYNAME>{0}</DISPLAYNAME><DESCRIPTION>Proof</DESCRIPTION><PATH>{0}</PATH></FILE></FILESYSTEM>"
                + "<STATUS>Cancelled</STATUS><ANNOTATIONMETHOD>PDF</ANNOTATIONMETHOD></PROCESSREVIEWDETAILS>";
            string taskID = CreateMultiFileRouteTask(CreateDeliverable(out projectID, out first), string.Format(review, "cover.pdf") + string.Format(review, "back.pdf"));
            // The initiator is the sender of a mail of its own and of one for all.
            string settings = Path.Combine(fixture.InstallationDir, "T1", "MarketingWorkBench", "Configuration", "XML", "NotificationConfiguration.xml");
            // The event is appended just before the closing root tag of the tenant's notification
            // settings. Its two roles both target TASKINITIATOR with the initiator as sender:
            // template 5104 is sent individually and 5105 to all. The edited file stays on disk
            // for the rest of the run.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("</NOTIFICATIONCONFIGURATION>", "<EVENT TYPE='MF_APPROVALTASK_FILEAPPROVALCANCELLED'>"
                + "<USER_ROLE XSLTID='5104' TYPE='EMAIL' SENDER='TaskInitiator' SENDINGOPTION='INDIVIDUAL'>TASKINITIATOR</USER_ROLE>"
                + "<USER_ROLE XSLTID='5105' TYPE='EMAIL' SENDER='TaskInitiator' SENDINGOPTION='ALL'>TASKINITIATOR</USER_ROLE></EVENT></NOTIFICATIONCONFIGURATION>"));

            // The event is raised directly by name, with no status change, for the task just
            // created.
            Assert.Null(Engine().SendNotificationForProcess(taskID, "3", "T1", null, "MF_APPROVALTASK_FILEAPPROVALCANCELLED", null));

            foreach (string template in new[] { "5104", "5105" })
            {
                // For each template, the newest notice to user 9 lists the PROCESSFILE names in
                // the order the review files were given.
                Assert.Equal(new[] { "cover.pdf", "back.pdf" }, Notifications(template, "9").Cast<XmlNode>().Last().SelectNodes("MESSAGE//PROCESSREVIEWDETAILS/PROCESSFILE/NAME")
                    .Cast<XmlNode>().Select(name => name.InnerText));
            }
        }

        [Fact]
        public void ProjectFromABrief_WithAProjectManager_TellsTheBriefsInitiatorOfItsCompletionNamingTheManager()
        {
            string briefType = "<BRIEFTYPE><NAME>Stand</NAME></BRIEFTYPE>", projectAfter;
            // The brief type is created first because the brief needs its BRIEFTYPEID.
            Assert.Null(Engine().CreateBriefType(ref briefType));
            string brief = "<BRIEF><NAME>Fair stand</NAME><BRIEFTYPEID>" + Load(briefType).SelectSingleNode("BRIEFTYPE/BRIEFTYPEID").InnerText + "</BRIEFTYPEID><BRIEFINITIATOR TYPE='RELATION'>9</BRIEFINITIATOR></BRIEF>";
            Assert.Null(Engine().CreateBrief(ref brief));
            string briefID = Load(brief).SelectSingleNode("BRIEF/BRIEFID").InnerText;
            string project = "<WORKFLOWPROCESS><PROCESSNAME>Fair</PROCESSNAME><WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION><WORKFLOWCATEGORY>Project</WORKFLOWCATEGORY>"
                + "<WORKFLOWSUBCATEGORY/></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION><PROJECTMANAGER TYPE='RELATION'>8</PROJECTMANAGER></WORKFLOWPROCESS>";
            Assert.Null(Engine().CreateProject("1", "P1", false, ref project));
            string projectID = Load(project).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // Links the brief to the new project with status "Project Created" and the
            // CreateDeliverables action. Completing the project reaches the brief through this
            // link.
            Assert.Null(Engine().UpdateBriefDeliverablesAndStatus(briefID, projectID, "Project Created", "CreateDeliverables", null, out projectAfter));

            Engine().StatusModified(projectID, "WORKFLOWPROCESS", "Active", "Completed", "1", "P1", null, null);

            // Single keeps only the template-5015 notices to user 9 that mention this project, and
            // it fails if the completion sent none or more than one of them.
            XmlNode notice = Notifications("5015", "9").Cast<XmlNode>().Single(n => n.SelectSingleNode("MESSAGE//WORKFLOWPROCESS[WORKFLOWPROCESSID='" + projectID + "']") != null);
            // The attribute holds user 8's first and last name from the fixture's USER record,
            // joined by a space.
            Assert.Equal("Eve Ng", notice.SelectSingleNode("MESSAGE//PROJECTMANAGER/@ProjectManager").Value);
            Assert.Equal("Project Completed", Stored("BRIEF", briefID).SelectSingleNode("STATUS").InnerText);
        }

        [Fact]
        public void ProjectCompleteAccess_OfAGroup_IsToldToItsMembersAndThoseOfItsSubGroups()
        {
            // Fresh user IDs, so the per-user notice counts below start from zero.
            Seed("USER", "<USER><USERID>41</USERID><FIRSTNAME>Ida</FIRSTNAME><STATUS>Active</STATUS></USER><USER><USERID>42</USERID><FIRSTNAME>Jon</FIRSTNAME><STATUS>Active</STATUS></USER>"
                + "<USER><USERID>43</USERID><FIRSTNAME>Kim</FIRSTNAME><STATUS>Active</STATUS></USER>");
            // Group 61 names 60 as PARENTGROUPID, so user 43 is reached only through the
            // sub-group.
            Seed("GROUP", "<GROUP><GROUPID>60</GROUPID><NAME>Stand crew</NAME><ISDELETED>0</ISDELETED><GROUP_MEMBERUSER TYPE='RELATION' OBJECT='USER'>41</GROUP_MEMBERUSER>"
                + "<GROUP_MEMBERUSER TYPE='RELATION' OBJECT='USER'>42</GROUP_MEMBERUSER></GROUP><GROUP><GROUPID>61</GROUPID><NAME>Riggers</NAME><ISDELETED>0</ISDELETED>"
                + "<PARENTGROUPID>60</PARENTGROUPID><GROUP_MEMBERUSER TYPE='RELATION' OBJECT='USER'>43</GROUP_MEMBERUSER></GROUP>");
            string project = "<WORKFLOWPROCESS><PROCESSNAME>Stand</PROCESSNAME><PROCESSCOMPLETEACCESS_GROUP TYPE='RELATION'>60</PROCESSCOMPLETEACCESS_GROUP></WORKFLOWPROCESS>";

            Assert.Null(Engine().CreateProject("1", "P1", false, ref project));

            // Exactly one template-5034 notice goes to each of the three users, so 43, the
            // sub-group's member, counts the same as the direct members. Another notice of this
            // template to any of them would break the count.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { "41", "42", "43" }.Select(user => Notifications("5034", user).Count));
        }

        [Fact]
        public void ApprovalStepCompleted_OfARoute_CarriesTheNameOfTheStepsSummaryValue()
        {
            // The summary value given in the response below matches this entry's NAME under the
            // WORKBENCH SUMMARY VALUE hierarchy.
            Seed("NAMEDHIERARCHY", "<NAMEDHIERARCHY><NAMEDHIERARCHYID>70</NAMEDHIERARCHYID><NAME>Approved with changes</NAME><HIERARCHYNAME>WORKBENCH SUMMARY VALUE</HIERARCHYNAME></NAMEDHIERARCHY>");
            string projectID, first, task = null;
            XmlDocument deliverable = CreateDeliverable(out projectID, out first);
            // A Route task with NOTIFYONRESPONSE set, one Approve activity with instructions, and
            // one process file.
            Assert.Null(Engine().CreateTask("<WORKFLOWPROCESS><PROCESSNAME>Proof</PROCESSNAME><WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION><WORKFLOWCATEGORY>Task</WORKFLOWCATEGORY>"
                + "<WORKFLOWSUBCATEGORY>Route</WORKFLOWSUBCATEGORY></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION><PROCESS_INFORMATION TYPE='RELATION'><WORKFLOWPROCESSINFO>"
                + "<NOTIFYONRESPONSE>1</NOTIFYONRESPONSE></WORKFLOWPROCESSINFO></PROCESS_INFORMATION><TASKINITIATOR TYPE='RELATION'>9</TASKINITIATOR>"
                + "<PROCESS_ACTIVITY><ACTIVITY><ACTIVITYNAME>Approve</ACTIVITYNAME><INSTRUCTIONS>Check the proof</INSTRUCTIONS></ACTIVITY></PROCESS_ACTIVITY>"
                + "<FILESYSTEM><FILE><FIELDNAME>PROCESSFILE</FIELDNAME><NAME>proof.pdf</NAME><DISPLAYNAME>proof.pdf</DISPLAYNAME><PATH>proof.pdf</PATH></FILE></FILESYSTEM></WORKFLOWPROCESS>",
                "3", "T1", deliverable.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText,
                "<PREDECESSORLIST><ACTIVITY>" + deliverable.SelectSingleNode("//ACTIVITY[STARTACTIVITY='True']/ACTIVITYID").InnerText + "</ACTIVITY></PREDECESSORLIST>", ref task));
            XmlNode approve = Load(task).SelectSingleNode("//PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='Approve']");
            // The approver's response, with the summary value that the approval page offers from the named hierarchy.
            string response = "<ACTIVITY><ACTIVITYID>" + approve.SelectSingleNode("ACTIVITYID").InnerText + "</ACTIVITYID><ACTIVITY_CONTRIBUTOR TYPE='RELATION'>8</ACTIVITY_CONTRIBUTOR>"
                + "<ACTIVITY_INFORMATION TYPE='RELATION'><ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>" + approve.SelectSingleNode(".//ACTIVITYINFORMATIONID").InnerText
                + "</ACTIVITYINFORMATIONID><SUMMARYVALUE>Approved with changes</SUMMARYVALUE></ACTIVITYINFORMATION></ACTIVITY_INFORMATION>"
                + "<ACTIVITY_RESPONSE TYPE='RELATION'><RESPONSE><RESPONSETEXT>Move the logo</RESPONSETEXT></RESPONSE></ACTIVITY_RESPONSE></ACTIVITY>";
            // The response is saved through a process manager built here rather than through the
            // engine. It names user 8 as contributor and updates the activity-information record
            // that CreateTask attached to Approve.
            Assert.Null(new Welbeza.Framework.ProcessManagerInterfaceClass(5, 9, "en-US", "T1").UpdateActivity(false, false, false, ref response));

            Engine().StatusModified(approve.SelectSingleNode("ACTIVITYID").InnerText, "ACTIVITY", "Active", "Completed", "3", "T1", "T1A2", null);

            // Exactly one template-5103 notice goes to user 8, the responding contributor, and it
            // carries the summary value.
            Assert.Equal("Approved with changes", Notifications("5103", "8").Cast<XmlNode>().Single().SelectSingleNode("MESSAGE//RESPONSE/SUMMARYVALUE").InnerText);
        }

        // The specification facet (DELIVERABLE_SPEC, a BRIEFSPEC record) of a deliverable.
        private XmlNode Specification(string DeliverableID)
        {
            // The deliverable's DELIVERABLE_SPEC relation holds a BRIEFSPEC ID, which is then read
            // from the BRIEFSPEC store.
            return Stored("BRIEFSPEC", Stored("WORKFLOWPROCESS", DeliverableID).SelectSingleNode("DELIVERABLE_SPEC").InnerText);
        }

        [Fact]
        public void BriefWithAFileInItsDeliverablesFacet_IsCopiedWithAFileOfItsOwn_AndItsDeliverablesCopiedWithout()
        {
            // The tenant's facet type of a deliverable's specification, with a file field, and the deliverable package that has it.
            Seed("TYPE", "<TYPE><TYPENAME>BRIEFSPEC</TYPENAME><OBJECTTYPE>FACET</OBJECTTYPE><FIELDCOLLECTION><FIELD><FIELDNAME>PAGES</FIELDNAME><FIELDTYPE>NUMBER</FIELDTYPE></FIELD>"
                + "<FIELD><FIELDNAME>SPECFILE</FIELDNAME><FIELDTYPE>FILE</FIELDTYPE></FIELD></FIELDCOLLECTION></TYPE>");
            // Links a deliverable process to its BRIEFSPEC facet, which package 7's process S1
            // lists among its related facets.
            Seed("RELATIONSHIPS", "<RELATIONSHIP NAME='DELIVERABLE_SPEC' FROM='WORKFLOWPROCESS' OBJECT='BRIEFSPEC' OBJECTTYPE='FACET'/>");
            fixture.Write(@"T1\ProcessDefinitions\SpecPackage.xml", "<PACKAGE><PACKAGEDEFINITIONID>7</PACKAGEDEFINITIONID><NAME>SPEC PACKAGE</NAME><PACKAGE_PROCESS><WORKFLOWPROCESS><WORKFLOWPROCESSID>S1</WORKFLOWPROCESSID>"
                + "<PROCESSNAME>Flyer</PROCESSNAME><CURRENTVERSION>Yes</CURRENTVERSION><PROCESS_RELATEDFACETS><FACET><FACETTYPENAME>BRIEFSPEC</FACETTYPENAME><RELATIONSHIPNAME>DELIVERABLE_SPEC</RELATIONSHIPNAME></FACET></PROCESS_RELATEDFACETS>"
                + "<PROCESS_ACTIVITY><ACTIVITY><ACTIVITYID>S1A1</ACTIVITYID><ACTIVITYNAME>Print</ACTIVITYNAME><DURATION>60</DURATION></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS></PACKAGE_PROCESS></PACKAGE>");
            string upload = Path.Combine(fixture.InstallationDir, "spec.pdf"), briefType = "<BRIEFTYPE><NAME>Print</NAME></BRIEFTYPE>", copyID, copyTypeID, made, copyOfMade, packageID, processID;
            // The upload holds the text "spec", which is checked in the copy's file store below,
            // and its full path goes into a FILE marked Operation='CREATE'.
            File.WriteAllText(upload, "spec");
            Assert.Null(Engine().CreateBriefType(ref briefType));
            string brief = "<BRIEF><NAME>Catalogue</NAME><BRIEFTYPEID>" + Load(briefType).SelectSingleNode("BRIEFTYPE/BRIEFTYPEID").InnerText + "</BRIEFTYPEID><BRIEFINITIATOR TYPE='RELATION'>9</BRIEFINITIATOR>"
                + "<BRIEF_DELIVERABLE TYPE='RELATION'><WORKFLOWPROCESS><PROCESSNAME>Flyer</PROCESSNAME><PROCESS_INFORMATION TYPE='RELATION'><WORKFLOWPROCESSINFO><PACKAGEDEFINITIONID>7</PACKAGEDEFINITIONID>"
                + "<PROCESSDEFINITIONID>S1</PROCESSDEFINITIONID></WORKFLOWPROCESSINFO></PROCESS_INFORMATION><DELIVERABLE_SPEC TYPE='RELATION'><BRIEFSPEC><PAGES>4</PAGES><FILESYSTEM><FILE Operation='CREATE'>"
                + "<FIELDNAME>SPECFILE</FIELDNAME><NAME>spec.pdf</NAME><PATH>" + upload + "</PATH></FILE></FILESYSTEM></BRIEFSPEC></DELIVERABLE_SPEC></WORKFLOWPROCESS></BRIEF_DELIVERABLE></BRIEF>";
            Assert.Null(Engine().CreateBrief(ref brief));
            string briefID = Load(brief).SelectSingleNode("BRIEF/BRIEFID").InnerText;

            Assert.Null(Engine().CopyBrief(briefID, null, out copyID, out copyTypeID));
            // The copied brief's deliverable leads, through its specification, to the path of its
            // SPECFILE.
            string file = "FILESYSTEM/FILE[FIELDNAME='SPECFILE']/PATH", copied = Specification(Stored("BRIEF", copyID).SelectSingleNode("BRIEF_DELIVERABLE").InnerText).SelectSingleNode(file).InnerText;
            // The copy gets a file of its own: a different path from the original's, holding the
            // same content in T1/FileStore.
            Assert.NotEqual(Specification(Stored("BRIEF", briefID).SelectSingleNode("BRIEF_DELIVERABLE").InnerText).SelectSingleNode(file).InnerText, copied);
            Assert.Equal("spec", File.ReadAllText(Path.Combine(fixture.InstallationDir, "T1", "FileStore", copied)));

            string project = "<WORKFLOWPROCESS><PROCESSNAME>Fair</PROCESSNAME></WORKFLOWPROCESS>";
            Assert.Null(Engine().CreateProject("1", "P1", false, ref project));
            string projectID = Load(project).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            Assert.Null(Engine().UpdateBriefDeliverablesAndStatus(briefID, projectID, "Project Created", "CreateDeliverables", WithoutBaseline, out made));
            // The made value from the call is replaced by the first stored process with both
            // DELIVERABLE_SPEC and DELIVERABLEMANAGER, which SelectSingleNode takes in document
            // order.
            made = Load(fixture.Read("WORKFLOWPROCESS")).SelectSingleNode("//WORKFLOWPROCESS[DELIVERABLE_SPEC and DELIVERABLEMANAGER]/WORKFLOWPROCESSID").InnerText;
            Assert.Null(Engine().CopyDeliverable(made, projectID, false, out copyOfMade, out packageID, out processID));
            // The copied deliverable keeps the specification's PAGES value but has no SPECFILE
            // record.
            Assert.Equal("4", Specification(copyOfMade).SelectSingleNode("PAGES").InnerText);
            Assert.Null(Specification(copyOfMade).SelectSingleNode(file));
        }
    }
}
