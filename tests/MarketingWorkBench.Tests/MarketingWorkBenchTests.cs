/*
 * Exercises the marketing workbench engine through its public methods. Each test checks both the
 * returned XML and the records stored afterwards, which fixture.Read returns as XML text rooted at
 * a collection element such as WORKFLOWPROCESSCOLLECTION. All tests run in the "WorkBench"
 * collection against one shared fixture, so stored records build up from test to test: a test that
 * counts records first notes how many were already there. Each call gets a fresh engine for
 * session 5 and user 9 on tenant T1. Most engine methods return null or an empty string on
 * success, and otherwise an ERRORCOLLECTION document whose codes some tests assert.
 */
using System;
using System.Xml;
using Welbeza;
using Xunit;
using WorkBench = Welbeza.Services.Engines.MarketingWorkBenchEngine.MarketingWorkBench;

namespace MarketingWorkBench.Tests
{
    // The engine as the program's web services use it: new MarketingWorkBench(SessionID, UserID, Language, TenantName).
    [Collection("WorkBench")]
    public class MarketingWorkBenchTests
    {
        /// <summary>
        /// Shared by every test in the collection, so its stored data persists between tests.
        /// </summary>
        private readonly WorkBenchFixture fixture;

        public MarketingWorkBenchTests(WorkBenchFixture fixture)
        {
            this.fixture = fixture;
        }

        private static WorkBench Engine()
        {
            // User 9 here is also the old user that the reassign tests pass as their last
            // argument.
            return new WorkBench(5, 9, "en-US", "T1");
        }

        private static XmlDocument Load(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        /// <summary>
        /// The engine fills in the project XML in place, adding at least its WORKFLOWPROCESSID. The
        /// helper returns that filled XML and fails the test if CreateProject reports an error. The
        /// second argument names the process definition: P1 exists, while P404 is used for an
        /// unknown one.
        /// </summary>
        private static string CreateProject(string InputXML)
        {
            Assert.Null(Engine().CreateProject("1", "P1", false, ref InputXML));
            return InputXML;
        }

        [Fact]
        public void CreateProject_StoresTheProjectWithItsProcessID()
        {
            XmlDocument project = Load(CreateProject("<WORKFLOWPROCESS><PROCESSNAME>Launch</PROCESSNAME></WORKFLOWPROCESS>"));

            string projectID = project.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            Assert.NotEmpty(projectID);
            // The ID from the returned XML must find the stored record carrying the same process
            // name.
            XmlNode stored = Load(fixture.Read("WORKFLOWPROCESS")).SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS[WORKFLOWPROCESSID='" + projectID + "']");
            Assert.Equal("Launch", stored.SelectSingleNode("PROCESSNAME").InnerText);
            // The returned project already carries the activities of its definition, two of them.
            Assert.Equal(2, project.SelectNodes("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY").Count);
        }

        [Fact]
        public void CreateDeliverable_AfterTheFirstActivity_SplicesItsSubFlowIntoTheProjectAndMovesTheDueDate()
        {
            XmlDocument project = Load(CreateProject("<WORKFLOWPROCESS><PROCESSNAME>Fair</PROCESSNAME></WORKFLOWPROCESS>"));
            string projectID = project.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // The start activity is the one marked STARTACTIVITY='True'. The deliverable will be
            // placed after it.
            string firstActivity = project.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY='True']/ACTIVITYID").InnerText;
            DateTime start = new DateTime(2024, 3, 4, 9, 0, 0), dueBefore;
            string timeLine, duration, deliverable = null, graph;
            // The due date computed here, before the deliverable exists, is the baseline for the
            // final comparison.
            Assert.Null(Engine().CalculateTimeLine(projectID, start, out timeLine, out duration, out dueBefore));

            // The predecessor list names the first activity. The single option turns off the
            // baseline calculation.
            string error = Engine().CreateDeliverable("<WORKFLOWPROCESS><PROCESSNAME>Leaflet</PROCESSNAME></WORKFLOWPROCESS>", "2", "D1", projectID,
                                                      "<PREDECESSORLIST><ACTIVITY>" + firstActivity + "</ACTIVITY></PREDECESSORLIST>",
                                                      new[] { new[] { "CALCULATEANDSHOWBASELINE", "NO" } }, ref deliverable);

            // The error text is passed as the assertion message, so a failure shows what the
            // engine reported.
            Assert.True(error == null, error);
            string deliverableID = Load(deliverable).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            XmlDocument activities = Load(fixture.Read("ACTIVITY"));
            // The deliverable appears in the project as an activity whose SUBFLOWACTIVITY holds
            // the deliverable's own process ID.
            string subFlowActivity = activities.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY[SUBFLOWACTIVITY='" + deliverableID + "']/ACTIVITYID").InnerText;
            // A transition from the predecessor to that activity must exist in the stored
            // transitions.
            Assert.NotNull(Load(fixture.Read("TRANSITION")).SelectSingleNode("TRANSITIONCOLLECTION/TRANSITION[FROMACTIVITY='" + firstActivity + "' and TOACTIVITY='" + subFlowActivity + "']"));
            // InnerXml compares the whole nested date element, so the sub-flow must start exactly
            // when the first activity is due.
            Assert.Equal(activities.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY[ACTIVITYID='" + firstActivity + "']/DUEDATE").InnerXml,
                         activities.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY[ACTIVITYID='" + subFlowActivity + "']/STARTDATE").InnerXml);
            Assert.Null(Engine().GetProject(projectID, null, null, out graph));
            XmlNode due = Load(graph).SelectSingleNode("WORKFLOWPROCESS/DUEDATE");
            // The graph's due date is rebuilt from its YEAR, MONTH, DAY, HOUR and MINUTE parts,
            // with seconds fixed at 0. For example, a baseline of 2024-03-04T17:00:00 must be
            // followed by a strictly later value.
            DateTime dueAfter = new DateTime(int.Parse(due.SelectSingleNode("YEAR").InnerText), int.Parse(due.SelectSingleNode("MONTH").InnerText), int.Parse(due.SelectSingleNode("DAY").InnerText),
                                             int.Parse(due.SelectSingleNode("HOUR").InnerText), int.Parse(due.SelectSingleNode("MINUTE").InnerText), 0);
            Assert.True(dueAfter > dueBefore, dueBefore.ToString("s") + " -> " + dueAfter.ToString("s"));
        }

        [Fact]
        public void CreateDeliverable_AfterTheEndActivity_LinksItToTheEndOnce()
        {
            XmlDocument project = Load(CreateProject("<WORKFLOWPROCESS><PROCESSNAME>Gala</PROCESSNAME></WORKFLOWPROCESS>"));
            string projectID = project.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // The end activity is the one marked ENDACTIVITY='True'.
            string endActivity = project.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY='True']/ACTIVITYID").InnerText;
            string deliverable = null;

            Assert.Null(Engine().CreateDeliverable("<WORKFLOWPROCESS><PROCESSNAME>Banner</PROCESSNAME></WORKFLOWPROCESS>", "2", "D1", projectID,
                                                   "<PREDECESSORLIST><ACTIVITY>" + endActivity + "</ACTIVITY></PREDECESSORLIST>",
                                                   new[] { new[] { "CALCULATEANDSHOWBASELINE", "NO" } }, ref deliverable));

            string deliverableID = Load(deliverable).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            string subFlowActivity = Load(fixture.Read("ACTIVITY")).SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY[SUBFLOWACTIVITY='" + deliverableID + "']/ACTIVITYID").InnerText;
            // Exactly one transition from the sub-flow to the end activity is allowed; a second
            // one would fail the count.
            Assert.Equal(1, Load(fixture.Read("TRANSITION")).SelectNodes("TRANSITIONCOLLECTION/TRANSITION[FROMACTIVITY='" + subFlowActivity + "' and TOACTIVITY='" + endActivity + "']").Count);
        }

        [Fact]
        public void GetTask_OfAnUnknownID_ReturnsTheTaskNotFoundError()
        {
            string task;

            // The returned document holds the error, and the out parameter must stay null.
            XmlDocument error = Load(Engine().GetTask("777", null, null, out task));

            Assert.Null(task);
            Assert.Equal("MWBENGINE_TASK_GETTASKFAILED", error.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORCODE").InnerText);
            // The outer failure code wraps an inner error that says no process with that ID was
            // found.
            Assert.Equal("PROCESS_NOT_FOUND", error.SelectSingleNode("ERRORCOLLECTION/ERROR/INNERERROR/ERROR/ERRORCODE").InnerText);
        }

        [Fact]
        public void CalculateTimeLine_EndsAfterTheActivitiesOfTheProject()
        {
            string projectID = Load(CreateProject("<WORKFLOWPROCESS><PROCESSNAME>Expo</PROCESSNAME></WORKFLOWPROCESS>")).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            string timeLine, duration;
            DateTime due;

            Assert.Null(Engine().CalculateTimeLine(projectID, new DateTime(2024, 3, 4, 9, 0, 0), out timeLine, out duration, out due));

            // The timeline starts at 2024-03-04 09:00, so the due date must land strictly later.
            Assert.True(due > new DateTime(2024, 3, 4, 9, 0, 0), due.ToString("s"));
            Assert.NotEmpty(duration);
        }

        [Fact]
        public void UpdateReassignRoles_OfABrief_NotifiesTheNewUserThroughTheEventAndMovesTheAssignment()
        {
            // Brief 1 moves to new user 8 for the "PM" role. The last argument is the old user, 9.
            Assert.Null(Engine().UpdateReassignRoles("<OBJECTCOLLECTION><OBJECT><OBJECTID>1</OBJECTID><NEWUSERID>8</NEWUSERID><BRIEFTYPEID>1</BRIEFTYPEID></OBJECT></OBJECTCOLLECTION>",
                                                     "PM", "BRIEF", "9"));

            Assert.Equal("8", Load(fixture.Read("BRIEF")).SelectSingleNode("BRIEFCOLLECTION/BRIEF[BRIEFID='1']/BRIEF_ASSIGNEDTO_INDIVIDUAL").InnerText);
            // A notification with template 5011 must name user 8 as the TO recipient of its email
            // channel and carry brief 1 in its message.
            XmlNode notice = Load(fixture.Read("NOTIFICATION")).SelectSingleNode("//NOTIFICATION[@TEMPLATEID='5011']");
            Assert.Equal("8", notice.SelectSingleNode("CHANNELS/EMAIL/RECIPIENT[@TYPE='TO']").InnerText);
            Assert.Equal("1", notice.SelectSingleNode("MESSAGE//BRIEF/BRIEFID").InnerText);
            // last() picks the most recent stored event message, which must be the reassign-roles
            // notification event.
            Assert.Equal("REASSIGNROLESNOTIFICATIONS", Load(fixture.Read("EVENTMESSAGE")).SelectSingleNode("//EVENTMESSAGE[last()]/EVENTTYPE").InnerText);
        }

        [Fact]
        public void UpdateReassignRoles_OfBothRolesOfTwoProjects_GivesAnActingManagerOnlyWhereTheOldUserWasOne()
        {
            // The first project has user 9 as both manager and acting manager; the second has 9
            // only as manager.
            string first = Load(CreateProject("<WORKFLOWPROCESS><PROCESSNAME>Tour</PROCESSNAME><PROJECTMANAGER TYPE='RELATION'>9</PROJECTMANAGER><ACTINGPROJECTMANAGER TYPE='RELATION'>9</ACTINGPROJECTMANAGER></WORKFLOWPROCESS>"))
                .SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            string second = Load(CreateProject("<WORKFLOWPROCESS><PROCESSNAME>Fest</PROCESSNAME><PROJECTMANAGER TYPE='RELATION'>9</PROJECTMANAGER></WORKFLOWPROCESS>"))
                .SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;

            string error = Engine().UpdateReassignRoles("<OBJECTCOLLECTION><OBJECT><OBJECTID>" + first + "</OBJECTID><NEWUSERID>8</NEWUSERID><PROCESSDEFINITIONID>P1</PROCESSDEFINITIONID><OBJECTSTATUS>New</OBJECTSTATUS>"
                + "<CURRENTPM>9</CURRENTPM><CURRENTAPM>9</CURRENTAPM></OBJECT><OBJECT><OBJECTID>" + second + "</OBJECTID><NEWUSERID>8</NEWUSERID><PROCESSDEFINITIONID>P1</PROCESSDEFINITIONID>"
                + "<OBJECTSTATUS>New</OBJECTSTATUS><CURRENTPM>9</CURRENTPM></OBJECT></OBJECTCOLLECTION>", "BOTH", "PROJECT", "9");

            Assert.True(string.IsNullOrEmpty(error), error);
            XmlDocument processes = Load(fixture.Read("WORKFLOWPROCESS"));
            // In the first project the acting manager role, held by the old user, passes to user
            // 8.
            Assert.Equal("8", processes.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS[WORKFLOWPROCESSID='" + first + "']/ACTINGPROJECTMANAGER").InnerText);
            Assert.Equal("8", processes.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS[WORKFLOWPROCESSID='" + second + "']/PROJECTMANAGER").InnerText);
            // The second project had no acting manager, so reassigning both roles must not create
            // one there.
            Assert.Null(processes.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS[WORKFLOWPROCESSID='" + second + "']/ACTINGPROJECTMANAGER"));
        }

        [Fact]
        public void UpdateReassignRoles_OfBothRolesOfAnActiveProjectThatTheOldUserDoesNotManage_LeavesItsManagers()
        {
            // User 8 already manages this project, and old user 9 holds neither role on it.
            string project = Load(CreateProject("<WORKFLOWPROCESS><PROCESSNAME>Roadshow</PROCESSNAME><PROJECTMANAGER TYPE='RELATION'>8</PROJECTMANAGER></WORKFLOWPROCESS>"))
                .SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;

            // The object is in the Active status, unlike the New status used in the previous test.
            string error = Engine().UpdateReassignRoles("<OBJECTCOLLECTION><OBJECT><OBJECTID>" + project + "</OBJECTID><NEWUSERID>8</NEWUSERID><PROCESSDEFINITIONID>P1</PROCESSDEFINITIONID>"
                + "<OBJECTSTATUS>Active</OBJECTSTATUS><CURRENTPM>8</CURRENTPM></OBJECT></OBJECTCOLLECTION>", "BOTH", "PROJECT", "9");

            Assert.True(string.IsNullOrEmpty(error), error);
            XmlNode stored = Load(fixture.Read("WORKFLOWPROCESS")).SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS[WORKFLOWPROCESSID='" + project + "']");
            Assert.Equal("8", stored.SelectSingleNode("PROJECTMANAGER").InnerText);
            // Manager 8 is kept, and no acting manager is added.
            Assert.Null(stored.SelectSingleNode("ACTINGPROJECTMANAGER"));
        }

        [Fact]
        public void CreateBriefType_IsListedByGetBriefTypesWithItsNewID()
        {
            string briefType = "<BRIEFTYPE><NAME>Print</NAME></BRIEFTYPE>";
            // On success the brief type XML is filled in place with its new BRIEFTYPEID.
            Assert.Null(Engine().CreateBriefType(ref briefType));
            string briefTypeID = Load(briefType).SelectSingleNode("BRIEFTYPE/BRIEFTYPEID").InnerText;
            string list;

            Assert.Null(Engine().GetBriefTypes(out list));

            Assert.NotNull(Load(list).SelectSingleNode("BRIEFTYPECOLLECTION/BRIEFTYPE[BRIEFTYPEID='" + briefTypeID + "']"));
        }

        [Fact]
        public void UpdateReassignRolesForBriefs_MovesTheInitiatorAndNotifiesPerBrief()
        {
            // Counts the notifications that earlier tests in the shared fixture already stored. If
            // nothing is stored yet, Read returns null and an empty collection stands in for it.
            int before = Load(fixture.Read("NOTIFICATION") ?? "<NOTIFICATIONCOLLECTION/>").SelectNodes("//NOTIFICATION[@TEMPLATEID='5062']").Count;

            // Briefs are passed as a comma-separated ID list. The first call uses 9 as both the
            // new and the old user.
            Assert.Null(Engine().UpdateReassignRolesForBriefs("1,2", "9", "9"));
            Assert.Null(Engine().UpdateReassignRolesForBriefs("1,2", "8", "9"));

            XmlDocument briefs = Load(fixture.Read("BRIEF"));
            Assert.Equal("8", briefs.SelectSingleNode("BRIEFCOLLECTION/BRIEF[BRIEFID='1']/BRIEFINITIATOR").InnerText);
            Assert.Equal("8", briefs.SelectSingleNode("BRIEFCOLLECTION/BRIEF[BRIEFID='2']/BRIEFINITIATOR").InnerText);
            // The initiator is replaced, not added a second time, so brief 1 keeps exactly one
            // BRIEFINITIATOR element.
            Assert.Equal(1, briefs.SelectNodes("BRIEFCOLLECTION/BRIEF[BRIEFID='1']/BRIEFINITIATOR").Count);
            // Over both calls the template 5062 count must rise by exactly two, matching the two
            // briefs.
            Assert.Equal(before + 2, Load(fixture.Read("NOTIFICATION")).SelectNodes("//NOTIFICATION[@TEMPLATEID='5062']").Count);
        }

        [Fact]
        public void UpdateLastReminderSent_StampsTodayOnTheActivityInformation()
        {
            Assert.Null(Engine().UpdateLastReminderSent("3", "ACTIVITYINFORMATION"));

            XmlNode reminder = Load(fixture.Read("ACTIVITYINFORMATION")).SelectSingleNode("//ACTIVITYINFORMATION[ACTIVITYINFORMATIONID='3']/LASTREMINDERTOCONTRIBUTOR");
            // Only the day and the year are compared, both trimmed, against today's local date.
            Assert.Equal(DateTime.Now.Day.ToString(), reminder.SelectSingleNode("DAY").InnerText.Trim());
            Assert.Equal(DateTime.Now.Year.ToString(), reminder.SelectSingleNode("YEAR").InnerText.Trim());
        }

        [Fact]
        public void GetAssociatedAdditionalFacets_NamesTheFacetRelationshipsOfTheDefinition()
        {
            string processFacets, activityFacets;

            Assert.Null(Engine().GetAssociatedAdditionalFacets("4", "C1", "C1A1", true, out processFacets, out activityFacets));

            // The facet relationships come back as element text with single-quoted attributes and
            // a space before "/>".
            Assert.Contains("<CAMPAIGN_BUDGET Type='RELATION' GetAllFacets='TRUE' />", processFacets);
            Assert.Contains("<ACTIVITY_CHECKLIST Type='RELATION' GetAllFacets='TRUE' />", activityFacets);
            // No facet element may be written with an empty name.
            Assert.DoesNotContain("< Type=", processFacets);
        }

        [Fact]
        public void CreateProject_OfAnUnknownDefinition_ReportsCreateProjectFailed()
        {
            string project = "<WORKFLOWPROCESS><PROCESSNAME>Nowhere</PROCESSNAME></WORKFLOWPROCESS>";

            // CreateProject is called directly here rather than through the helper, because the
            // helper asserts that no error occurs.
            XmlDocument error = Load(Engine().CreateProject("1", "P404", false, ref project));

            Assert.Equal("MWBENGINE_PROJECT_CREATEPROJECTFAILED", error.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORCODE").InnerText);
            // The outer failure code must carry an inner error holding the underlying cause.
            Assert.NotNull(error.SelectSingleNode("ERRORCOLLECTION/ERROR/INNERERROR"));
        }

        [Fact]
        public void UpdateProcessOperationXML_AfterASelectedPerformerType_LeavesAnUnselectedOneWhoseGroupWasDeleted()
        {
            // The User performer type is selected. The Group type is not selected and holds group
            // 4, which is marked deleted.
            string process = "<WORKFLOWPROCESS><PROCESS_ACTIVITY><ACTIVITY><STARTACTIVITY>False</STARTACTIVITY><ENDACTIVITY>False</ENDACTIVITY><ACTIVITY_PERFORMERTYPE>"
                + "<PERFORMERTYPE><TYPE>User</TYPE><ISSELECTED>1</ISSELECTED></PERFORMERTYPE>"
                + "<PERFORMERTYPE><TYPE>Group</TYPE><ALLOWEDTYPE>GROUP</ALLOWEDTYPE><PERFORMERTYPE_SELECTEDGROUP><GROUP><GROUPID>4</GROUPID><ISDELETED>1</ISDELETED></GROUP></PERFORMERTYPE_SELECTEDGROUP></PERFORMERTYPE>"
                + "</ACTIVITY_PERFORMERTYPE></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS>";

            Engine().updateProcessOperationXMLforDeletedGrpAndObsoleteCat(ref process);

            // The deleted group must still be present in the unselected Group performer type after
            // the update.
            Assert.Equal("4", Load(process).SelectSingleNode("//PERFORMERTYPE[TYPE='Group']/PERFORMERTYPE_SELECTEDGROUP/GROUP/GROUPID").InnerText);
        }

        [Fact]
        public void GetProjectTypes_WithoutAProjectPackage_ReportsProjectTypesNotFound()
        {
            string types;

            // Tenant T2 is used here in place of the usual T1 engine.
            XmlDocument error = Load(new WorkBench(5, 9, "en-US", "T2").GetProjectTypes(out types));

            Assert.Equal("MWBENGINE_PROJECT_PROJECTTYPESNOTFOUND", error.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORCODE").InnerText);
        }
    }
}
