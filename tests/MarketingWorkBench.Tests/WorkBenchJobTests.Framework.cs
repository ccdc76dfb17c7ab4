/*
 * Exercises workbench engine jobs against records that each test seeds or creates, then reads back
 * what was stored, returned or sent as a notice through Load, Stored and Notifications. One test
 * covers the notice for a task's cancelled steps and checks that generated IDs stay small enough
 * for a double. One covers reads that expand relation IDs into the related records. One covers a
 * role string whose group name holds an apostrophe. One covers a brief whose binder file, once
 * copied, gives the copy a file of its own in the tenant's FileStore.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace MarketingWorkBench.Tests
{
    // The workbench's jobs over the framework's rules and the sample tenant's declarations: unique IDs, the
    // relationships that its searches name, quoted names in IN lists and the files of a binder.
    public partial class WorkBenchJobTests
    {
        [Fact]
        public void StampNotificationToCategoryHeadForTask_NamesEachCancelledStepOfTheTask()
        {
            string projectID, first, task = null;
            XmlDocument deliverable = CreateDeliverable(out projectID, out first);
            // The task is placed after the deliverable's start activity, found by
            // STARTACTIVITY='True', and CreateTask writes the created task back into task through
            // ref; a null result means no error.
            Assert.Null(Engine().CreateTask(TaskXML("Proofread", "Assignment"), "3", "T1", deliverable.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText,
                "<PREDECESSORLIST><ACTIVITY>" + deliverable.SelectSingleNode("//ACTIVITY[STARTACTIVITY='True']/ACTIVITYID").InnerText + "</ACTIVITY></PREDECESSORLIST>", ref task));
            string taskID = Load(task).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            string[] steps = { "Work", "Approve" };
            // Each step's ID is looked up by its name in the created task, so stepIDs keeps the
            // order of steps, Work then Approve.
            string[] stepIDs = steps.Select(step => Load(task).SelectSingleNode("//PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='" + step + "']/ACTIVITYID").InnerText).ToArray();
            // Builds one ACTIVITY element per cancelled step, with the step's ID in the ID
            // attribute and 8 as its text; two IDs give two adjacent elements.
            string cancelled = string.Concat(stepIDs.Select(id => "<ACTIVITY ID='" + id + "'>8</ACTIVITY>"));
            // Counting the notices beforehand lets the later check skip them and look only at
            // those this job adds.
            int before = Notifications("5059", "8").Count;

            Assert.Null(Engine().StampNotificationToCategoryHeadForTask(taskID, "<EXTRAINFORMATION><CANCELLEDACTIVITIES>" + cancelled + "</CANCELLEDACTIVITIES></EXTRAINFORMATION>"));
            // An unknown task ID gives an error collection instead of null, and because the next
            // check compares every new notice, this failing call must also add none.
            Assert.Contains("<ERRORCOLLECTION>", Engine().StampNotificationToCategoryHeadForTask("999", "<EXTRAINFORMATION><CANCELLEDACTIVITIES>" + cancelled + "</CANCELLEDACTIVITIES></EXTRAINFORMATION>"));

            // The new notices, in order, must name exactly the cancelled steps, Work then Approve.
            Assert.Equal(steps, Notifications("5059", "8").Cast<XmlNode>().Skip(before).Select(notice => notice.SelectSingleNode("MESSAGE//ACTIVITYNAME").InnerText));
            // 2^53 is the largest integer a double holds exactly, so IDs at or below it keep every
            // digit if a caller turns them into numbers.
            Assert.All(stepIDs, id => Assert.True(ulong.Parse(id) <= 1UL << 53, id));
        }

        [Fact]
        public void BriefTypeBriefAndContributorSearches_FollowTheShippedRelationships()
        {
            // Group 1 has user 9 as its member; the brief type below is linked to this group.
            Seed("GROUP", "<GROUP><GROUPID>1</GROUPID><GROUPNAME>Designers</GROUPNAME><ISDELETED>0</ISDELETED><GROUP_MEMBERUSER TYPE='RELATION' OBJECT='USER'>9</GROUP_MEMBERUSER></GROUP>");
            Seed("MARKETINGACTIVITY", "<MARKETINGACTIVITY><MARKETINGACTIVITYID>5</MARKETINGACTIVITYID><NAME>Spring push</NAME></MARKETINGACTIVITY>");
            Seed("OFFER", "<OFFER><OFFERID>3</OFFERID><OFFERNAME>Ten percent off</OFFERNAME></OFFER>");
            Seed("RESOURCEDEF", "<RESOURCEDEF><RESOURCEDEFID>3</RESOURCEDEFID><RESDEFNAME>Max</RESDEFNAME><ISEXTERNAL>No</ISEXTERNAL><ISOBSOLETE>0</ISOBSOLETE></RESOURCEDEF>");
            // User 19 is tied to resource definition 3, which the contributor lookup must reach
            // through RESOURCEDEF_USER.
            Seed("USER", "<USER><USERID>19</USERID><FIRSTNAME>Kai</FIRSTNAME><STATUS>Active</STATUS><RESOURCEDEF_USER TYPE='RELATION'>3</RESOURCEDEF_USER></USER>");
            string briefType = "<BRIEFTYPE><NAME>Print</NAME><BRIEFTYPE_GROUP TYPE='RELATION'>1</BRIEFTYPE_GROUP></BRIEFTYPE>", read, details;
            // CreateBriefType writes the created record, with its new BRIEFTYPEID, back into
            // briefType through ref.
            Assert.Null(Engine().CreateBriefType(ref briefType));
            string briefTypeID = Load(briefType).SelectSingleNode("BRIEFTYPE/BRIEFTYPEID").InnerText;
            string brief = "<BRIEF><NAME>Fair flyer</NAME><BRIEFTYPEID>" + briefTypeID + "</BRIEFTYPEID><BRIEFINITIATOR TYPE='RELATION'>9</BRIEFINITIATOR>"
                + "<MARKETINGACTIVITY_BRIEF TYPE='RELATION'>5</MARKETINGACTIVITY_BRIEF><BRIEF_OFFER TYPE='RELATION'>3</BRIEF_OFFER></BRIEF>";
            Assert.Null(Engine().CreateBrief(ref brief));
            // One activity whose primary contributor is user 19 is the only input
            // GetContributorDetails gets.
            XmlDocument activities = Load("<ACTIVITIES><ACTIVITY><ACTIVITYID>1</ACTIVITYID><ACTIVITY_PRIMARYCONTRIBUTOR>19</ACTIVITY_PRIMARYCONTRIBUTOR></ACTIVITY></ACTIVITIES>");

            Assert.Null(Engine().GetBriefType(briefTypeID, out read));
            Assert.Null(Engine().GetBriefDetailsForPrintBrief(Load(brief).SelectSingleNode("BRIEF/BRIEFID").InnerText, briefTypeID, out details));
            string contributors = Engine().GetContributorDetails(activities.SelectNodes("ACTIVITIES/ACTIVITY"));

            // The read nests the related GROUP record under its relation element, so the group's
            // name is reachable from the brief type.
            Assert.Equal("Designers", Load(read).SelectSingleNode("//BRIEFTYPE_GROUP/GROUP/GROUPNAME").InnerText);
            // Both relations of the brief are expanded: activity 5 gives "Spring push" and offer 3
            // gives "Ten percent off", joined by a space.
            Assert.Equal("Spring push Ten percent off", Load(details).SelectSingleNode("//MARKETINGACTIVITY_BRIEF/MARKETINGACTIVITY/NAME").InnerText + " "
                + Load(details).SelectSingleNode("//BRIEF_OFFER/OFFER/OFFERNAME").InnerText);
            // The chain runs from user 19 through RESOURCEDEF_USER to the seeded resource
            // definition, whose ID is 3.
            Assert.Equal("3", Load(contributors).SelectSingleNode("USERCOLLECTION/USER[USERID='19']/RESOURCEDEF_USER/RESOURCEDEF/RESOURCEDEFID").InnerText);
        }

        [Fact]
        public void GetGroupsAndUsersForRoles_FindsAGroupWhoseNameHoldsAnApostrophe()
        {
            Seed("USER", "<USER><USERID>10</USERID><FIRSTNAME>Liv</FIRSTNAME><STATUS>Active</STATUS></USER><USER><USERID>11</USERID><FIRSTNAME>Ola</FIRSTNAME><STATUS>Active</STATUS></USER>");
            // Group 4's name holds an apostrophe, the case this test covers.
            Seed("GROUP", "<GROUP><GROUPID>2</GROUPID><GROUPNAME>Editors</GROUPNAME><ISDELETED>0</ISDELETED><GROUP_MEMBERUSER TYPE='RELATION' OBJECT='USER'>10</GROUP_MEMBERUSER></GROUP>"
                + "<GROUP><GROUPID>4</GROUPID><GROUPNAME>Buyer's Club</GROUPNAME><ISDELETED>0</ISDELETED><GROUP_MEMBERUSER TYPE='RELATION' OBJECT='USER'>11</GROUP_MEMBERUSER></GROUP>");
            string roles;

            // Entries are joined by "$AL$", and each is an ID, "$RID$" and a group name; the name
            // with its apostrophe is passed as it stands.
            Assert.Null(Engine().GetGroupsAndUsersForRoles("4$RID$Buyer's Club$AL$2$RID$Editors", out roles));

            // The resources come out in the order the string gives them, group 4 then group 2,
            // each paired with its one member: "4 11" and "2 10".
            Assert.Equal(new[] { "4 11", "2 10" }, Load(roles).SelectNodes("//RESOURCE").Cast<XmlNode>()
                .Select(resource => resource.SelectSingleNode("RESOURCEID").InnerText + " " + resource.SelectSingleNode("USER/USERID").InnerText));
        }

        [Fact]
        public void BriefWithAnAttachmentsBinder_KeepsItsFileInTheFileStore_AndItsCopyAFileOfItsOwn()
        {
            // The upload is written inside the installation directory so that CreateBrief can take
            // it from the PATH given in the binder.
            string upload = Path.Combine(fixture.InstallationDir, "guide.pdf"), briefType = "<BRIEFTYPE><NAME>Guide</NAME></BRIEFTYPE>", copyID, copyTypeID;
            File.WriteAllText(upload, "guide");
            Assert.Null(Engine().CreateBriefType(ref briefType));
            // The binder as the attachment control sends it (010's Attachment.GetUploadedFiles).
            string brief = "<BRIEF><NAME>Guide</NAME><BRIEFTYPEID>" + Load(briefType).SelectSingleNode("BRIEFTYPE/BRIEFTYPEID").InnerText + "</BRIEFTYPEID><BRIEFINITIATOR TYPE='RELATION'>9</BRIEFINITIATOR><FILESYSTEM><BINDER Operation='CREATE'><NAME>ATTACHMENTS</NAME><DESCRIPTION>ATTACHMENTS</DESCRIPTION>"
                + "<FIELDNAME>ATTACHMENTS</FIELDNAME><FILE Operation='CREATE'><NAME>guide.pdf</NAME><DISPLAYNAME>guide.pdf</DISPLAYNAME><PATH>" + upload + "</PATH><FIELDNAME>ATTACHMENTS</FIELDNAME></FILE>"
                + "</BINDER></FILESYSTEM></BRIEF>";
            Assert.Null(Engine().CreateBrief(ref brief));
            // attachment is a path relative to a stored BRIEF record, used for both the original
            // and its copy.
            string briefID = Load(brief).SelectSingleNode("BRIEF/BRIEFID").InnerText, attachment = "FILESYSTEM/BINDER[FIELDNAME='ATTACHMENTS']/FILE/PATH";

            Assert.Null(Engine().CopyBrief(briefID, null, out copyID, out copyTypeID));

            // Each brief's stored PATH is a name inside the FileStore, not the upload's path.
            string kept = Stored("BRIEF", briefID).SelectSingleNode(attachment).InnerText, copied = Stored("BRIEF", copyID).SelectSingleNode(attachment).InnerText;
            // Different stored paths show the copy got its own file instead of sharing the
            // original's.
            Assert.NotEqual(kept, copied);
            // Both files hold the upload's text "guide", so reading them joined by a space must
            // give "guide guide".
            Assert.Equal("guide guide", File.ReadAllText(Path.Combine(fixture.InstallationDir, "T1", "FileStore", kept)) + " " + File.ReadAllText(Path.Combine(fixture.InstallationDir, "T1", "FileStore", copied)));
        }
    }
}
