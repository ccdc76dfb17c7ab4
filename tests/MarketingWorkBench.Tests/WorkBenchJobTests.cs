/*
 * Runs the workbench engine's jobs against a shared fixture whose entity store keeps one XML file
 * per entity type. Engine builds a fresh engine for each call, and Load parses the XML strings
 * that the engine returns. Stored picks one record out of a type's file, and Seed appends records
 * to it, so a test can prepare data the engine only reads and then inspect what the engine wrote.
 * The constructor copies the notification settings and the baseline stylesheet into the fixture's
 * installation tree before each test, and Notifications finds queued messages by template and
 * recipient. All tests write into the same store, so IDs are always read from what the engine
 * returns.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;
using WorkBench = Welbeza.Services.Engines.MarketingWorkBenchEngine.MarketingWorkBench;

namespace MarketingWorkBench.Tests
{
    // The workbench's deliverable, task, brief, callback, resource and component jobs, each run as a web service runs
    // it. Records that other parts of the program write (relationship declarations, resource categories, allocations,
    // components and their assets) are seeded through the entity store's files (EntityStore.cs).
    [Collection("WorkBench")]
    public partial class WorkBenchJobTests
    {
        /// <summary>
        /// Shared by every test of the "WorkBench" collection; its store keeps what earlier tests
        /// wrote.
        /// </summary>
        private readonly WorkBenchFixture fixture;

        /// <summary>
        /// xUnit builds a new instance for every test, so these copies run before each test.
        /// File.Copy with overwrite true makes the repetition harmless.
        /// </summary>
        public WorkBenchJobTests(WorkBenchFixture fixture)
        {
            this.fixture = fixture;
            // The workbench's notification settings from the repository's install tree.
            string settings = Path.Combine(fixture.InstallationDir, "T1", "MarketingWorkBench", "Configuration", "XML", "NotificationConfiguration.xml");
            // File.Copy does not create folders, so the target folder is created first.
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(settings));
            // The source is the install tree placed in the test output folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install", "T1", "MarketingWorkBench", "Configuration", "XML", "NotificationConfiguration.xml"), settings, true);
            // The baseline stylesheet of the installation (not of a tenant).
            string baseline = Path.Combine(fixture.InstallationDir, "XSLT", "MarketingWorkbench", "ConvertXMLToSetBaselineInputXML.xslt");
            Directory.CreateDirectory(Path.GetDirectoryName(baseline));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install", "XSLT", "MarketingWorkbench", "ConvertXMLToSetBaselineInputXML.xslt"), baseline, true);
        }

        /// <summary>
        /// A new engine for each call. It takes the same arguments as the process manager used
        /// below, so both act on the same tenant store.
        /// </summary>
        private static WorkBench Engine()
        {
            return new WorkBench(5, 9, "en-US", "T1");
        }

        private static XmlDocument Load(string xml)
        {
            // A new document each time, so callers can edit the result without touching the store
            // file.
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        private XmlNode Stored(string EntityType, string ID)
        {
            return Load(fixture.Read(EntityType)).SelectSingleNode("*/" + EntityType + "[" + EntityType + "ID='" + ID + "']");
        }

        // Adds records to the store file of an entity type.
        private void Seed(string EntityType, string Records)
        {
            // A type that has no store file yet starts from an empty collection element named
            // after it, such as RESOURCECATCOLLECTION.
            XmlDocument store = Load(fixture.Read(EntityType) ?? "<" + EntityType + "COLLECTION/>");
            XmlDocumentFragment fragment = store.CreateDocumentFragment();
            // A fragment lets one string hold several sibling records, which are all appended in
            // one step.
            fragment.InnerXml = Records;
            store.DocumentElement.AppendChild(fragment);
            // The folder of the store file may not exist yet for a new type, so it is created
            // before Save.
            Directory.CreateDirectory(Path.GetDirectoryName(fixture.DataFile(EntityType)));
            store.Save(fixture.DataFile(EntityType));
        }

        private XmlNodeList Notifications(string TemplateID, string Recipient)
        {
            // Without a notification file, an empty collection is used, so the count is 0 rather
            // than an error. A message matches by its TEMPLATEID attribute and its e-mail
            // recipient.
            return Load(fixture.Read("NOTIFICATION") ?? "<NOTIFICATIONCOLLECTION/>").SelectNodes("//NOTIFICATION[@TEMPLATEID='" + TemplateID + "' and CHANNELS/EMAIL/RECIPIENT='" + Recipient + "']");
        }

        [Fact]
        public void WorkflowCallbacks_OfATask_NotifyItsReadersAndItsInitiator()
        {
            // Declares TASKINITIATOR and READERS as user relationships of a process, so the store
            // treats those fields of the task as links to users.
            Seed("RELATIONSHIPS", "<RELATIONSHIP NAME='TASKINITIATOR' FROM='WORKFLOWPROCESS' OBJECT='USER'/><RELATIONSHIP NAME='READERS' FROM='WORKFLOWPROCESS' OBJECT='USER'/>");
            // User 9 is the task's initiator and user 8 its reader.
            string task = "<WORKFLOWPROCESS><PROCESSNAME>Proof</PROCESSNAME><WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION><WORKFLOWCATEGORY>Task</WORKFLOWCATEGORY>"
                + "<WORKFLOWSUBCATEGORY>Assignment</WORKFLOWSUBCATEGORY></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION><TASKINITIATOR TYPE='RELATION'>9</TASKINITIATOR><READERS TYPE='RELATION'>8</READERS></WORKFLOWPROCESS>";
            // The task is created directly through the process manager with package 3, process T1,
            // not through the workbench.
            Assert.Null(new Welbeza.Framework.ProcessManagerInterfaceClass(5, 9, "en-US", "T1").CreateProcess("3", "T1", false, false, "Marketing Workbench", ref task));
            string taskID = Load(task).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;

            // The callbacks run in the order the process manager would raise them: status New to
            // Active, then Active to Error, then an explicit TASK_COMPLETED notification.
            Engine().StatusModified(taskID, "WORKFLOWPROCESS", "New", "Active", "3", "T1", null, null);
            Engine().HandleError(taskID, "WORKFLOWPROCESS", "Active", "Error", "3", "T1", null);
            Assert.Null(Engine().SendNotificationForProcess(taskID, "3", "T1", null, "TASK_COMPLETED", null));

            // Indexing [0] assumes at least one message with template 5101 went to reader 8. Its
            // sender is the initiator, and its message embeds the task's name.
            XmlNode submitted = Notifications("5101", "8")[0];
            Assert.Equal("9", submitted.Attributes["SENDER"].Value);
            Assert.Equal("Proof", submitted.SelectSingleNode("MESSAGE//WORKFLOWPROCESS/PROCESSNAME").InnerText);
            // Each of the other two templates is queued exactly once, one to the initiator and one
            // to the reader.
            Assert.Equal(1, Notifications("5056", "9").Count);
            Assert.Equal(1, Notifications("5102", "8").Count);
        }

        /// <summary>
        /// Name and value pairs handed to the engine. The single pair sets CALCULATEANDSHOWBASELINE
        /// to NO, so no baseline is calculated when a deliverable is created.
        /// </summary>
        private static readonly string[][] WithoutBaseline = { new[] { "CALCULATEANDSHOWBASELINE", "NO" } };

        // A project with a deliverable that user 9 manages, after the project's first activity.
        private static XmlDocument CreateDeliverable(out string ProjectID, out string FirstActivityID)
        {
            // The deliverable string starts as null and is filled through ref.
            string project = "<WORKFLOWPROCESS><PROCESSNAME>Launch</PROCESSNAME></WORKFLOWPROCESS>", deliverable = null;
            Assert.Null(Engine().CreateProject("1", "P1", false, ref project));
            ProjectID = Load(project).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // The project's first activity is the one flagged STARTACTIVITY True. It is returned
            // so tests can compare against its dates.
            FirstActivityID = Load(project).SelectSingleNode("//ACTIVITY[STARTACTIVITY='True']/ACTIVITYID").InnerText;
            // The predecessor list places the deliverable after that first activity in the
            // project's graph. DELIVERABLEMANAGER makes user 9 the manager.
            Assert.Null(Engine().CreateDeliverable("<WORKFLOWPROCESS><PROCESSNAME>Leaflet</PROCESSNAME><DELIVERABLEMANAGER TYPE='RELATION'>9</DELIVERABLEMANAGER></WORKFLOWPROCESS>", "2", "D1", ProjectID,
                "<PREDECESSORLIST><ACTIVITY>" + FirstActivityID + "</ACTIVITY></PREDECESSORLIST>", WithoutBaseline, ref deliverable));
            return Load(deliverable);
        }

        [Fact]
        public void Deliverable_IsReadUpdatedGivenItsAllowedStartCopiedBaselinedAndDeleted()
        {
            string projectID, first, read, copyID, packageID, processID;
            bool briefUpdateRequired;
            // Declares the sub-flow and process-activity links as relationships, so reading,
            // copying and deleting can follow them.
            Seed("RELATIONSHIPS", "<RELATIONSHIP NAME='SUBFLOWACTIVITY' FROM='ACTIVITY' OBJECT='WORKFLOWPROCESS'/><RELATIONSHIP NAME='PROCESS_ACTIVITY' FROM='WORKFLOWPROCESS' OBJECT='ACTIVITY'/>");
            XmlDocument created = CreateDeliverable(out projectID, out first);
            string deliverableID = created.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // The deliverable's own start activity, whose dates are checked against the baseline
            // below.
            string create = created.SelectSingleNode("//ACTIVITY[STARTACTIVITY='True']/ACTIVITYID").InnerText;
            DateTime allowedStart;

            // GetDeliverable returns the whole process; here only the manager, user 9, is checked.
            Assert.Null(Engine().GetDeliverable(deliverableID, null, null, out read));
            Assert.Equal("9", Load(read).SelectSingleNode("WORKFLOWPROCESS/DELIVERABLEMANAGER").InnerText);
            string changed = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + deliverableID + "</WORKFLOWPROCESSID><PROCESSNAME>Flyer</PROCESSNAME></WORKFLOWPROCESS>";
            // A partial record with only the ID and a new name, applied as a Modified timeline
            // event.
            Assert.Null(Engine().UpdateDeliverable(false, Welbeza.MWB_TimeLineEvents.Modified, ref changed));
            Assert.Equal("Flyer", Stored("WORKFLOWPROCESS", deliverableID).SelectSingleNode("PROCESSNAME").InnerText);
            // The allowed start is returned through an out parameter.
            Assert.Null(Engine().GetAllowedStartDateForDeliverable(deliverableID, projectID, out allowedStart));
            XmlNode firstDue = Stored("ACTIVITY", first).SelectSingleNode("DUEDATE");
            // The stored due date is kept as YEAR, MONTH and DAY parts, so only the date is
            // compared. The deliverable may not start before the day the project's first activity
            // is due.
            Assert.Equal(new DateTime(int.Parse(firstDue.SelectSingleNode("YEAR").InnerText), int.Parse(firstDue.SelectSingleNode("MONTH").InnerText), int.Parse(firstDue.SelectSingleNode("DAY").InnerText)), allowedStart.Date);

            // The copy takes the deliverable's activities with their definitions.
            Assert.Null(Engine().CopyDeliverable(deliverableID, projectID, false, out copyID, out packageID, out processID));
            // One string checks three values at once: the copy's package 2, its definition D1, and
            // its two activity links.
            Assert.Equal("2 D1 2", packageID + " " + processID + " " + Stored("WORKFLOWPROCESS", copyID).SelectNodes("PROCESS_ACTIVITY").Count);
            // The baseline keeps the dates of the deliverable's own activities.
            Assert.Null(Engine().SetBaseline(deliverableID));
            // The inner XML is compared, so every part of the stored start date must match the
            // baseline start, not only the day.
            Assert.Equal(Stored("ACTIVITY", create).SelectSingleNode("STARTDATE").InnerXml, Stored("ACTIVITY", create).SelectSingleNode("BASELINESTARTDATE").InnerXml);

            // The deliverable is named by its node in the project's graph: the activity that holds it as its sub-flow. The
            // head of the category that its first activity requests hears of the deletion.
            Seed("RESOURCECAT", "<RESOURCECAT><RESOURCECATID>1</RESOURCECATID><RESOURCECATNAME>Print</RESOURCECATNAME></RESOURCECAT>");
            // Makes user 8 head of category 1 by editing the USER store text. This works only if
            // the text holds the ID element written exactly as <USERID>8</USERID>; otherwise
            // Replace changes nothing.
            File.WriteAllText(fixture.DataFile("USER"), fixture.Read("USER").Replace("<USERID>8</USERID>", "<USERID>8</USERID><RESOURCECATHEAD TYPE='RELATION'>1</RESOURCECATHEAD>"));
            // Finds the deliverable's node in the project's graph, the activity whose sub-flow is
            // the deliverable. DeleteDeliverable is given this node.
            string subFlowActivity = Load(fixture.Read("ACTIVITY")).SelectSingleNode("//ACTIVITY[SUBFLOWACTIVITY='" + deliverableID + "']/ACTIVITYID").InnerText;
            // briefUpdateRequired is returned but not checked here.
            Assert.Null(Engine().DeleteDeliverable(projectID, subFlowActivity, out briefUpdateRequired));

            // The deliverable's process record is gone.
            Assert.Null(Stored("WORKFLOWPROCESS", deliverableID));
            // The node in the project's graph is gone as well, so no activity still refers to the
            // deleted process.
            Assert.Null(Load(fixture.Read("ACTIVITY")).SelectSingleNode("//ACTIVITY[SUBFLOWACTIVITY='" + deliverableID + "']"));
            // The category head, user 8, was sent template 5060 exactly once.
            Assert.Equal(1, Notifications("5060", "8").Count);
        }

        [Fact]
        public void UpdateReassignRoles_OfADeliverableInAProjectWithoutActingManager_MovesItsManagerAndTellsTheNewOne()
        {
            string projectID, first;
            string deliverableID = CreateDeliverable(out projectID, out first).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // Counted beforehand, because the shared store may already hold template 5024 messages
            // to user 8 from other tests.
            int before = Notifications("5024", "8").Count;

            // Moves role DM on one DELIVERABLE object from user 9 to user 8. OBJECTSTATUS New and
            // the definition D1 describe the object being changed.
            string error = Engine().UpdateReassignRoles("<OBJECTCOLLECTION><OBJECT><OBJECTID>" + deliverableID + "</OBJECTID><NEWUSERID>8</NEWUSERID><PROCESSDEFINITIONID>D1</PROCESSDEFINITIONID>"
                + "<OBJECTSTATUS>New</OBJECTSTATUS></OBJECT></OBJECTCOLLECTION>", "DM", "DELIVERABLE", "9");

            // The call may return an empty string on success, so both null and empty pass.
            Assert.True(string.IsNullOrEmpty(error), error);
            XmlNode stored = Stored("WORKFLOWPROCESS", deliverableID);
            // The manager link now names the new user.
            Assert.Equal("8", stored.SelectSingleNode("DELIVERABLEMANAGER").InnerText);
            // The stored record must not have gained a nested process collection from the update.
            Assert.Null(stored.SelectSingleNode("WORKFLOWPROCESSCOLLECTION"));
            // The new manager was sent exactly one more 5024 message.
            Assert.Equal(before + 1, Notifications("5024", "8").Count);
        }

        [Fact]
        public void Task_IsCreatedAfterItsPredecessorReadUpdatedRestartedAndItsStepsFinished()
        {
            // Declares the sub-flow, process-activity and deliverable-manager relationships, so
            // the task's node and the manager who is notified can be resolved.
            Seed("RELATIONSHIPS", "<RELATIONSHIP NAME='SUBFLOWACTIVITY' FROM='ACTIVITY' OBJECT='WORKFLOWPROCESS'/><RELATIONSHIP NAME='PROCESS_ACTIVITY' FROM='WORKFLOWPROCESS' OBJECT='ACTIVITY'/>"
                + "<RELATIONSHIP NAME='DELIVERABLEMANAGER' FROM='WORKFLOWPROCESS' OBJECT='USER'/>");
            string projectID, first, task = null, read;
            XmlDocument deliverable = CreateDeliverable(out projectID, out first);
            string deliverableID = deliverable.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            string predecessor = deliverable.SelectSingleNode("//ACTIVITY[STARTACTIVITY='True']/ACTIVITYID").InnerText;

            // A GatherInformation task from package 3, process T1, initiated by user 9 and placed
            // after the deliverable's start activity.
            Assert.Null(Engine().CreateTask("<WORKFLOWPROCESS><PROCESSNAME>Copy</PROCESSNAME><WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION><WORKFLOWCATEGORY>Task</WORKFLOWCATEGORY>"
                + "<WORKFLOWSUBCATEGORY>GatherInformation</WORKFLOWSUBCATEGORY></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION><TASKINITIATOR TYPE='RELATION'>9</TASKINITIATOR></WORKFLOWPROCESS>",
                "3", "T1", deliverableID, "<PREDECESSORLIST><ACTIVITY>" + predecessor + "</ACTIVITY></PREDECESSORLIST>", ref task));
            string taskID = Load(task).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            string subFlowActivity = Load(fixture.Read("ACTIVITY")).SelectSingleNode("//ACTIVITY[SUBFLOWACTIVITY='" + taskID + "']/ACTIVITYID").InnerText;
            // The engine wired a transition from the predecessor to the task's node.
            Assert.NotNull(Load(fixture.Read("TRANSITION")).SelectSingleNode("//TRANSITION[FROMACTIVITY='" + predecessor + "' and TOACTIVITY='" + subFlowActivity + "']"));
            // The task's node may not start it while no contributor is chosen: the deliverable's manager is told so.
            Assert.Null(Engine().IsActivityInitiationValid(subFlowActivity));
            // Last() takes the newest 5048 message to user 9, because earlier tests may have
            // queued the same template. That message carries CONTRIBUTORSPRESENT FALSE for this
            // task.
            Assert.Equal("FALSE", Notifications("5048", "9").Cast<XmlNode>().Last().SelectSingleNode("MESSAGE//WORKFLOWPROCESS[WORKFLOWPROCESSID='" + taskID + "']/CONTRIBUTORSPRESENT").InnerText);
            // Because starting was refused, the task stays New.
            Assert.Equal("New", Stored("WORKFLOWPROCESS", taskID).SelectSingleNode("STATUS").InnerText);
            string changed = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + taskID + "</WORKFLOWPROCESSID><PROCESSNAME>Final copy</PROCESSNAME></WORKFLOWPROCESS>";
            // A partial update that renames the task, applied as a Modified timeline event.
            Assert.Null(Engine().UpdateTask(taskID, false, Welbeza.MWB_TimeLineEvents.Modified, false, ref changed));
            Assert.Null(Engine().GetTask(taskID, null, null, out read));
            Assert.Equal("Final copy", Load(read).SelectSingleNode("WORKFLOWPROCESS/PROCESSNAME").InnerText);
            // A task with no contributor cannot be submitted yet.
            Assert.False(Engine().IsSubmitValid(taskID));

            // The task's steps are found by name in the XML that CreateTask returned.
            string work = Load(task).SelectSingleNode("//PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='Work']/ACTIVITYID").InnerText;
            string approve = Load(task).SelectSingleNode("//PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='Approve']/ACTIVITYID").InnerText;
            // Re-initiating as GatherInformation makes the Work step Active, which the submit
            // below needs.
            Assert.Null(Engine().ReInitiateTask(taskID, "GatherInformation"));
            Assert.Equal("Active", Stored("ACTIVITY", work).SelectSingleNode("STATUS").InnerText);
            string gathered = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + taskID + "</WORKFLOWPROCESSID></WORKFLOWPROCESS>";
            // The fourth argument joins the Work step ID, 977 and 480 with underscores. 977 names
            // the ACTIVITYINFORMATION record that is checked at 100 percent below.
            Assert.Null(Engine().SubmitGatherInfoTask(taskID, false, Welbeza.MWB_TimeLineEvents.Modified, work + "_977_480", ref gathered));
            // The input marks the Approve step Active when the tracking task is completed.
            string tracked = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + taskID + "</WORKFLOWPROCESSID><PROCESS_ACTIVITY><ACTIVITY><ACTIVITYID>" + approve + "</ACTIVITYID><STATUS>Active</STATUS></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS>";
            Assert.Null(Engine().CompleteTrackingTask(taskID, false, ref tracked));

            // End state after submit and completion: Work is Cancelled, record 977 is at 100
            // percent done, and Approve is Completed.
            Assert.Equal("Cancelled", Stored("ACTIVITY", work).SelectSingleNode("STATUS").InnerText);
            Assert.Equal("100", Stored("ACTIVITYINFORMATION", "977").SelectSingleNode("PERCENTDONE").InnerText);
            Assert.Equal("Completed", Stored("ACTIVITY", approve).SelectSingleNode("STATUS").InnerText);
        }

        private DateTime Date(string EntityType, string ID, string Field)
        {
            // Combines Stored and DateOf. When no record matches, Stored returns null and the call
            // throws, so a missing record fails the test.
            return DateOf(Stored(EntityType, ID), Field);
        }

        [Fact]
        public void CreateTask_InADeliverableStartingFridayAfternoon_IsScheduledInWorkingHoursAndMovesTheDeliverablesDueDate()
        {
            string projectID, first, task = null, timeLine, duration;
            DateTime projectDue;
            XmlDocument deliverable = CreateDeliverable(out projectID, out first);
            string deliverableID = deliverable.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            string predecessor = deliverable.SelectSingleNode("//ACTIVITY[STARTACTIVITY='True']/ACTIVITYID").InnerText;
            // Thursday 13:00: the project's first activity (a day) is due, and the deliverable starts, on Friday at 13:00.
            Assert.Null(Engine().CalculateTimeLine(projectID, new DateTime(2024, 3, 7, 13, 0, 0), out timeLine, out duration, out projectDue));
            Assert.Equal(new DateTime(2024, 3, 8, 13, 0, 0), Date("WORKFLOWPROCESS", deliverableID, "STARTDATE"));
            // The deliverable's due before the task is added, kept to show that the new task
            // pushes it later.
            DateTime deliverableDue = Date("WORKFLOWPROCESS", deliverableID, "DUEDATE");

            Assert.Null(Engine().CreateTask("<WORKFLOWPROCESS><PROCESSNAME>Proof</PROCESSNAME><WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION><WORKFLOWCATEGORY>Task</WORKFLOWCATEGORY>"
                + "<WORKFLOWSUBCATEGORY>Assignment</WORKFLOWSUBCATEGORY></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION><TASKINITIATOR TYPE='RELATION'>9</TASKINITIATOR></WORKFLOWPROCESS>",
                "3", "T1", deliverableID, "<PREDECESSORLIST><ACTIVITY>" + predecessor + "</ACTIVITY></PREDECESSORLIST>", ref task));

            // The first task activity may not start before the predecessor is due; after that,
            // each one is compared with the previous one's due.
            DateTime after = Date("ACTIVITY", predecessor, "DUEDATE");
            foreach (XmlNode activity in Load(task).SelectNodes("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/ACTIVITYID"))
            {
                DateTime start = Date("ACTIVITY", activity.InnerText, "STARTDATE"), due = Date("ACTIVITY", activity.InnerText, "DUEDATE");
                // Each activity must start at or after the previous due and have a due strictly
                // after its start. The message shows all three values when the check fails.
                Assert.True(start >= after && due > start, after + " " + start + " " + due);
                foreach (DateTime instant in new[] { start, due })
                {
                    // Every start and due falls on a weekday between 9:00 and 17:00, both ends
                    // included. For example, 17:00 passes and 17:01 fails, so work begun on Friday
                    // afternoon that runs past 17:00 must continue on Monday.
                    Assert.True(instant.DayOfWeek != DayOfWeek.Saturday && instant.DayOfWeek != DayOfWeek.Sunday && instant >= instant.Date.AddHours(9) && instant <= instant.Date.AddHours(17), instant.ToString("s"));
                }
                // The chain assumes the task's activities appear in the returned XML in their
                // scheduled order.
                after = due;
            }
            // The last task activity ends after the deliverable's old due, and the deliverable's
            // stored due has moved to cover it.
            Assert.True(Date("WORKFLOWPROCESS", deliverableID, "DUEDATE") >= after && after > deliverableDue, deliverableDue + " " + after);
        }

        [Fact]
        public void CreateTask_InADeliverableOfNoProject_IsStoredAndScheduledInTheDeliverable()
        {
            string deliverable = "<WORKFLOWPROCESS><PROCESSNAME>Poster</PROCESSNAME><DELIVERABLEMANAGER TYPE='RELATION'>9</DELIVERABLEMANAGER></WORKFLOWPROCESS>", task = null;
            // The overload without a project stores a standalone deliverable. Its result may be
            // empty on success, so empty passes too.
            Assert.True(string.IsNullOrEmpty(Engine().CreateDeliverable("2", "D1", ref deliverable)));
            string deliverableID = Load(deliverable).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            string predecessor = Load(deliverable).SelectSingleNode("//ACTIVITY[STARTACTIVITY='True']/ACTIVITYID").InnerText;

            string error = Engine().CreateTask("<WORKFLOWPROCESS><PROCESSNAME>Proof</PROCESSNAME><WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION><WORKFLOWCATEGORY>Task</WORKFLOWCATEGORY>"
                + "<WORKFLOWSUBCATEGORY>Assignment</WORKFLOWSUBCATEGORY></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION><TASKINITIATOR TYPE='RELATION'>9</TASKINITIATOR></WORKFLOWPROCESS>",
                "3", "T1", deliverableID, "<PREDECESSORLIST><ACTIVITY>" + predecessor + "</ACTIVITY></PREDECESSORLIST>", ref task);

            Assert.True(error == null, error);
            string taskID = Load(task).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // The deliverable records its task through DELIVERABLE_TASK.
            Assert.Equal(taskID, Stored("WORKFLOWPROCESS", deliverableID).SelectSingleNode("DELIVERABLE_TASK").InnerText);
            // The task's node inside the deliverable, found by its sub-flow.
            string subFlowActivity = Load(fixture.Read("ACTIVITY")).SelectSingleNode("//ACTIVITY[SUBFLOWACTIVITY='" + taskID + "']/ACTIVITYID").InnerText;
            // The deliverable ends no earlier than that node.
            Assert.True(Date("WORKFLOWPROCESS", deliverableID, "DUEDATE") >= Date("ACTIVITY", subFlowActivity, "DUEDATE"));
        }

        [Fact]
        public void CopyDeliverable_OfAPackageWithoutStartDateLocked_SplicesTheCopyWithTheOriginalsDuration_AndOfAnUnknownOneReportsAnError()
        {
            // Package 6 holds process F1 with a single Draw activity of duration 600 and no
            // process information, so its start date is not locked.
            fixture.Write(@"T1\ProcessDefinitions\FlyerPackage.xml", "<PACKAGE><PACKAGEDEFINITIONID>6</PACKAGEDEFINITIONID><NAME>FLYER PACKAGE</NAME><PACKAGE_PROCESS><WORKFLOWPROCESS><WORKFLOWPROCESSID>F1</WORKFLOWPROCESSID>"
                + "<PROCESSNAME>Flyer</PROCESSNAME><CURRENTVERSION>Yes</CURRENTVERSION><PROCESS_ACTIVITY><ACTIVITY><ACTIVITYID>F1A1</ACTIVITYID><ACTIVITYNAME>Draw</ACTIVITYNAME><DURATION>600</DURATION></ACTIVITY>"
                + "</PROCESS_ACTIVITY></WORKFLOWPROCESS></PACKAGE_PROCESS></PACKAGE>");
            string project = "<WORKFLOWPROCESS><PROCESSNAME>Show</PROCESSNAME></WORKFLOWPROCESS>", deliverable = null, copyID, packageID, processID;
            Assert.Null(Engine().CreateProject("1", "P1", false, ref project));
            string projectID = Load(project).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            Assert.Null(Engine().CreateDeliverable("<WORKFLOWPROCESS><PROCESSNAME>Flyer</PROCESSNAME><DELIVERABLEMANAGER TYPE='RELATION'>9</DELIVERABLEMANAGER></WORKFLOWPROCESS>", "6", "F1", projectID,
                "<PREDECESSORLIST><ACTIVITY>" + Load(project).SelectSingleNode("//ACTIVITY[STARTACTIVITY='True']/ACTIVITYID").InnerText + "</ACTIVITY></PREDECESSORLIST>",
                WithoutBaseline, ref deliverable));
            string deliverableID = Load(deliverable).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;

            // Copies the deliverable into the same project, with false as the third argument.
            string error = Engine().CopyDeliverable(deliverableID, projectID, false, out copyID, out packageID, out processID);

            Assert.True(error == null, error);
            XmlDocument activities = Load(fixture.Read("ACTIVITY"));
            XmlNode original = activities.SelectSingleNode("//ACTIVITY[SUBFLOWACTIVITY='" + deliverableID + "']"), copy = activities.SelectSingleNode("//ACTIVITY[SUBFLOWACTIVITY='" + copyID + "']");
            // Original and copy both store a process duration of 600, the length of their single
            // activity.
            Assert.Equal("600 600", Stored("WORKFLOWPROCESS", deliverableID).SelectSingleNode("DURATION").InnerText + " " + Stored("WORKFLOWPROCESS", copyID).SelectSingleNode("DURATION").InnerText);
            // The copy's node in the project gets the same start and due as the original's node.
            // Comparing the serialized elements checks every date part.
            Assert.Equal(original.SelectSingleNode("STARTDATE").OuterXml + original.SelectSingleNode("DUEDATE").OuterXml, copy.SelectSingleNode("STARTDATE").OuterXml + copy.SelectSingleNode("DUEDATE").OuterXml);
            // Copying deliverable 404, which does not exist here, returns an error collection
            // whose first code is the copy failure code.
            Assert.Equal("MWBENGINE_DELIVERABLE_COPYDELIVERABLE_FAILED", Load(Engine().CopyDeliverable("404", projectID, false, out copyID, out packageID, out processID)).SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORCODE").InnerText);
        }

        [Fact]
        public void Brief_IsCreatedReadUpdatedListedCopiedAndDeleted()
        {
            // A brief type is created first, because the brief must name its ID.
            string briefType = "<BRIEFTYPE><NAME>Poster</NAME></BRIEFTYPE>", brief, list, copyID, copyTypeID;
            Assert.Null(Engine().CreateBriefType(ref briefType));
            string briefTypeID = Load(briefType).SelectSingleNode("BRIEFTYPE/BRIEFTYPEID").InnerText;
            // The brief carries an initiator link to user 9 and a submitted date, which the copy
            // below must drop.
            string created = "<BRIEF><NAME>Autumn</NAME><BRIEFTYPEID>" + briefTypeID + "</BRIEFTYPEID><BRIEFINITIATOR TYPE='RELATION'>9</BRIEFINITIATOR><SUBMITTEDDATE><DAY>1</DAY><MONTH>9</MONTH><YEAR>2024</YEAR></SUBMITTEDDATE></BRIEF>";

            Assert.Null(Engine().CreateBrief(ref created));
            string briefID = Load(created).SelectSingleNode("BRIEF/BRIEFID").InnerText;
            // GetBrief's second argument is null, and the brief comes back inside a collection.
            Assert.Null(Engine().GetBrief(briefID, null, out brief));
            // The initiator link is expanded into the user record; the fixture's user 9 has the
            // first name Max.
            Assert.Equal("Max", Load(brief).SelectSingleNode("BRIEFCOLLECTION/BRIEF/BRIEFINITIATOR/USER/FIRSTNAME").InnerText);
            string changed = "<BRIEF><BRIEFID>" + briefID + "</BRIEFID><NAME>Fall</NAME></BRIEF>";
            // A partial record that only renames the brief.
            Assert.Null(Engine().UpdateBrief(ref changed));
            Assert.Null(Engine().GetAllBriefs(out list));
            // GetAllBriefs lists the renamed brief under its new name.
            Assert.Equal("Fall", Load(list).SelectSingleNode("BRIEFCOLLECTION/BRIEF[BRIEFID='" + briefID + "']/NAME").InnerText);

            // CopyBrief returns the new brief's ID and its type's ID through out parameters.
            Assert.Null(Engine().CopyBrief(briefID, null, out copyID, out copyTypeID));
            // The copy keeps the original's brief type.
            Assert.Equal(briefTypeID, copyTypeID);
            XmlNode copy = Stored("BRIEF", copyID);
            Assert.Equal("Fall", copy.SelectSingleNode("NAME").InnerText);
            Assert.Equal("9", copy.SelectSingleNode("BRIEFINITIATOR").InnerText);
            // The copy gets a unique ID of its own, while the name and the initiator are carried
            // over.
            Assert.NotEmpty(copy.SelectSingleNode("BRIEFUNIQUEID").InnerText);
            // The submitted date is not copied, so the copy counts as not yet submitted.
            Assert.Null(copy.SelectSingleNode("SUBMITTEDDATE"));

            Assert.Null(Engine().DeleteBrief(briefID));
            Assert.Null(Stored("BRIEF", briefID));
            // Deleting the original leaves the copy in place.
            Assert.NotNull(Stored("BRIEF", copyID));
        }

        [Fact]
        public void CopyBrief_OfABriefWithADueDateButNoStartDate_IsDueThirtyDaysFromToday()
        {
            string briefType = "<BRIEFTYPE><NAME>Banner</NAME></BRIEFTYPE>", copyID, copyTypeID;
            Assert.Null(Engine().CreateBriefType(ref briefType));
            // The brief has a due date but no start date.
            string brief = "<BRIEF><NAME>Winter</NAME><BRIEFTYPEID>" + Load(briefType).SelectSingleNode("BRIEFTYPE/BRIEFTYPEID").InnerText + "</BRIEFTYPEID><BRIEFINITIATOR TYPE='RELATION'>9</BRIEFINITIATOR>"
                + "<DUEDATE><DAY>1</DAY><MONTH>12</MONTH><YEAR>2024</YEAR></DUEDATE></BRIEF>";
            Assert.Null(Engine().CreateBrief(ref brief));

            Assert.Null(Engine().CopyBrief(Load(brief).SelectSingleNode("BRIEF/BRIEFID").InnerText, null, out copyID, out copyTypeID));

            // The copy's due date is reset to 30 days from today instead of the original's due
            // date.
            Assert.Equal(DateTime.Today.AddDays(30), DateOf(Stored("BRIEF", copyID), "DUEDATE"));
        }

        [Fact]
        public void CopyBrief_KeepsTheAssetsThatTheBriefRefersTo()
        {
            // Seeds asset 931 so the brief's asset reference points at an existing record.
            Seed("DIGITALASSET", "<DIGITALASSET><DIGITALASSETID>931</DIGITALASSETID><NAME>logo.png</NAME></DIGITALASSET>");
            string briefType = "<BRIEFTYPE><NAME>Logo</NAME></BRIEFTYPE>", copyID, copyTypeID;
            Assert.Null(Engine().CreateBriefType(ref briefType));
            string brief = "<BRIEF><NAME>Rebrand</NAME><BRIEFTYPEID>" + Load(briefType).SelectSingleNode("BRIEFTYPE/BRIEFTYPEID").InnerText + "</BRIEFTYPEID><BRIEFINITIATOR TYPE='RELATION'>9</BRIEFINITIATOR>"
                + "<BRIEF_ASSETREFERENCES TYPE='RELATION'>931</BRIEF_ASSETREFERENCES></BRIEF>";
            Assert.Null(Engine().CreateBrief(ref brief));

            Assert.Null(Engine().CopyBrief(Load(brief).SelectSingleNode("BRIEF/BRIEFID").InnerText, null, out copyID, out copyTypeID));

            // The copy still refers to asset 931.
            Assert.Equal("931", Stored("BRIEF", copyID).SelectSingleNode("BRIEF_ASSETREFERENCES").InnerText);
        }

        [Fact]
        public void ResourceRequests_AreSubmittedAndAllocationsOfAnAllocatedRequestWithdrawn()
        {
            // Declares the links from category to request, from head user to category, and from
            // resource definition to allocation, so the engine can follow them.
            Seed("RELATIONSHIPS", "<RELATIONSHIP NAME='RESCAT_RESREQUEST' FROM='RESOURCECAT' OBJECT='RESOURCEREQUEST'/><RELATIONSHIP NAME='RESOURCECATHEAD' FROM='USER' OBJECT='RESOURCECAT'/>"
                + "<RELATIONSHIP NAME='RESOURCEDEFALLOCATION' FROM='RESOURCEDEF' OBJECT='ALLOCATION'/>");
            // Makes user 8 head of category 990 by editing the USER store text directly.
            File.WriteAllText(fixture.DataFile("USER"), fixture.Read("USER").Replace("<USERID>8</USERID>", "<USERID>8</USERID><RESOURCECATHEAD TYPE='RELATION'>990</RESOURCECATHEAD>"));
            // Category 990 links request 960 from the category's side.
            Seed("RESOURCECAT", "<RESOURCECAT><RESOURCECATID>990</RESOURCECATID><RESOURCECATNAME>Design</RESOURCECATNAME><ISOBSOLETE>0</ISOBSOLETE>"
                + "<RESCAT_RESREQUEST TYPE='RELATION'>960</RESCAT_RESREQUEST></RESOURCECAT>");
            // Request 961 holds its category link itself, as the process manager writes a draft request's category.
            Seed("RESOURCEREQUEST", "<RESOURCEREQUEST><RESOURCEREQUESTID>960</RESOURCEREQUESTID><STATUS>DRAFT</STATUS></RESOURCEREQUEST>"
                + "<RESOURCEREQUEST><RESOURCEREQUESTID>961</RESOURCEREQUESTID><STATUS>ALLOCATED</STATUS><RESCAT_RESREQUEST TYPE='RELATION' PARENTID='TRUE'>990</RESCAT_RESREQUEST></RESOURCEREQUEST>");
            // Resource definition 991 owns allocation 971, which the withdrawal must unlink.
            Seed("RESOURCEDEF", "<RESOURCEDEF><RESOURCEDEFID>991</RESOURCEDEFID><RESDEFNAME>Eve</RESDEFNAME><RESOURCEDEFALLOCATION TYPE='RELATION'>971</RESOURCEDEFALLOCATION></RESOURCEDEF>");
            Seed("ALLOCATION", "<ALLOCATION><ALLOCATIONID>971</ALLOCATIONID><ALLOCATION>8</ALLOCATION><HOURSPERDAY>8</HOURSPERDAY></ALLOCATION>");
            // One ResourceCategory performer type for each activity below, both selected.
            Seed("PERFORMERTYPE", "<PERFORMERTYPE><PERFORMERTYPEID>980</PERFORMERTYPEID><TYPE>ResourceCategory</TYPE><ISSELECTED>1</ISSELECTED></PERFORMERTYPE>"
                + "<PERFORMERTYPE><PERFORMERTYPEID>981</PERFORMERTYPEID><TYPE>ResourceCategory</TYPE><ISSELECTED>1</ISSELECTED></PERFORMERTYPE>");
            // Activity 950 has only a request. Activity 951 also holds allocation 971 and user 8
            // as contributor and primary contributor.
            Seed("ACTIVITY", "<ACTIVITY><ACTIVITYID>950</ACTIVITYID><ACTIVITYNAME>Layout</ACTIVITYNAME><ACTIVITY_PERFORMERTYPE TYPE='RELATION' OBJECT='PERFORMERTYPE'>980</ACTIVITY_PERFORMERTYPE>"
                + "<ACTIVITY_RESOURCEREQUEST TYPE='RELATION' OBJECT='RESOURCEREQUEST'>960</ACTIVITY_RESOURCEREQUEST></ACTIVITY>"
                + "<ACTIVITY><ACTIVITYID>951</ACTIVITYID><ACTIVITYNAME>Print</ACTIVITYNAME><ACTIVITY_PERFORMERTYPE TYPE='RELATION' OBJECT='PERFORMERTYPE'>981</ACTIVITY_PERFORMERTYPE>"
                + "<ACTIVITY_RESOURCEREQUEST TYPE='RELATION' OBJECT='RESOURCEREQUEST'>961</ACTIVITY_RESOURCEREQUEST><ACTIVITY_ALLOCATION TYPE='RELATION' OBJECT='ALLOCATION'>971</ACTIVITY_ALLOCATION>"
                + "<ACTIVITY_CONTRIBUTOR TYPE='RELATION' OBJECT='USER'>8</ACTIVITY_CONTRIBUTOR><ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION' OBJECT='USER'>8</ACTIVITY_PRIMARYCONTRIBUTOR></ACTIVITY>");
            string updated, obsolete;

            // Submits requests for activity 950 only. The IDs of updated and obsolete activities
            // come back through out parameters.
            Assert.Null(Engine().SubmitRequestsForActivities(null, null, "950", null, out updated, out obsolete));
            // Withdraws what was allocated to activity 951. Its return value is not checked; the
            // effects on the store are checked below.
            Engine().DeleteAllocations("951");

            // Only 950 was updated, and nothing became obsolete.
            Assert.Equal("950", updated);
            Assert.Null(obsolete);
            // The draft request 960 was submitted as REQUESTED.
            Assert.Equal("REQUESTED", Stored("RESOURCEREQUEST", "960").SelectSingleNode("STATUS").InnerText);
            // Withdrawing the allocation returns request 961 from ALLOCATED to DRAFT.
            Assert.Equal("DRAFT", Stored("RESOURCEREQUEST", "961").SelectSingleNode("STATUS").InnerText);
            XmlNode print = Stored("ACTIVITY", "951");
            // The XPath union is null only when none of the three links remains on the activity.
            Assert.Null(print.SelectSingleNode("ACTIVITY_ALLOCATION | ACTIVITY_CONTRIBUTOR | ACTIVITY_PRIMARYCONTRIBUTOR"));
            // The resource definition no longer owns the allocation.
            Assert.Null(Stored("RESOURCEDEF", "991").SelectSingleNode("RESOURCEDEFALLOCATION"));
        }

        [Fact]
        public void DeleteAllocations_OfAStepOfACategoryNotYetRequested_LeavesTheStepAsItIs()
        {
            // A step of a resource category that has no request and no allocation.
            Seed("PERFORMERTYPE", "<PERFORMERTYPE><PERFORMERTYPEID>983</PERFORMERTYPEID><TYPE>ResourceCategory</TYPE><ISSELECTED>1</ISSELECTED></PERFORMERTYPE>");
            Seed("ACTIVITY", "<ACTIVITY><ACTIVITYID>953</ACTIVITYID><ACTIVITYNAME>Fold</ACTIVITYNAME><ACTIVITY_PERFORMERTYPE TYPE='RELATION' OBJECT='PERFORMERTYPE'>983</ACTIVITY_PERFORMERTYPE></ACTIVITY>");

            Engine().DeleteAllocations("953");

            // The performer type link survives, so deleting allocations leaves a step that was
            // never requested unchanged.
            Assert.Equal("983", Stored("ACTIVITY", "953").SelectSingleNode("ACTIVITY_PERFORMERTYPE").InnerText);
        }

        [Fact]
        public void ComponentPreviews_AreMergedIntoTheTasksFileSelectedForReviewAndLocked()
        {
            // Package 5's process D2 has a component facet keyed by COMPONENTID through
            // DELIVERABLE_COMPONENT and a single Lay out activity.
            File.WriteAllText(Path.Combine(fixture.InstallationDir, "T1", "ProcessDefinitions", "ComponentPackage.xml"), "<PACKAGE><PACKAGEDEFINITIONID>5</PACKAGEDEFINITIONID><NAME>COMPONENT PACKAGE</NAME><PACKAGE_PROCESS>"
                + "<WORKFLOWPROCESS><WORKFLOWPROCESSID>D2</WORKFLOWPROCESSID><PROCESSNAME>Catalogue</PROCESSNAME><CURRENTVERSION>Yes</CURRENTVERSION>"
                + "<PROCESS_COMPONENTFACET><FACET><RELATIONSHIPNAME>DELIVERABLE_COMPONENT</RELATIONSHIPNAME><PRIMARYKEY>COMPONENTID</PRIMARYKEY></FACET></PROCESS_COMPONENTFACET>"
                + "<PROCESS_ACTIVITY><ACTIVITY><ACTIVITYID>D2A1</ACTIVITYID><ACTIVITYNAME>Lay out</ACTIVITYNAME><DURATION>480</DURATION></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS></PACKAGE_PROCESS></PACKAGE>");
            Directory.CreateDirectory(Path.Combine(fixture.InstallationDir, "T1", "FileStore"));
            // Builds the two preview files: cover has two pages and back has one, so a correct
            // merge has three pages.
            foreach (string page in new[] { "cover", "back" })
            {
                using (PdfSharp.Pdf.PdfDocument preview = new PdfSharp.Pdf.PdfDocument())
                {
                    preview.AddPage();
                    if (page == "cover")
                        preview.AddPage();
                    preview.Save(Path.Combine(fixture.InstallationDir, "T1", "FileStore", page + ".pdf"));
                }
            }
            // Renditions 921 and 922 are PDF files that name cover.pdf and back.pdf as their
            // actual files.
            Seed("ASSETRENDITION", "<ASSETRENDITION><ASSETRENDITIONID>921</ASSETRENDITIONID><FILEFORMAT>PDF</FILEFORMAT><FILESIZE>900</FILESIZE><FILESYSTEM><FILE><FIELDNAME>ACTUALFILE</FIELDNAME><OBJECTID>1</OBJECTID><NAME>cover.pdf</NAME><PATH>cover.pdf</PATH></FILE></FILESYSTEM></ASSETRENDITION>"
                + "<ASSETRENDITION><ASSETRENDITIONID>922</ASSETRENDITIONID><FILEFORMAT>PDF</FILEFORMAT><FILESIZE>800</FILESIZE><FILESYSTEM><FILE><FIELDNAME>ACTUALFILE</FIELDNAME><OBJECTID>2</OBJECTID><NAME>back.pdf</NAME><PATH>back.pdf</PATH></FILE></FILESYSTEM></ASSETRENDITION>");
            // Assets 911 and 912 have those renditions as their current previews. ASSETEXPIRED 0
            // is why the merge reports no expiry.
            Seed("DIGITALASSET", "<DIGITALASSET><DIGITALASSETID>911</DIGITALASSETID><NAME>cover.indd</NAME><DESCRIPTION>Cover</DESCRIPTION><ASSETEXPIRED>0</ASSETEXPIRED><DIGITALASSET_CURRENTPREVIEWRENDITION TYPE='RELATION' OBJECT='ASSETRENDITION'>921</DIGITALASSET_CURRENTPREVIEWRENDITION></DIGITALASSET>"
                + "<DIGITALASSET><DIGITALASSETID>912</DIGITALASSETID><NAME>back.indd</NAME><DESCRIPTION>Back</DESCRIPTION><ASSETEXPIRED>0</ASSETEXPIRED><DIGITALASSET_CURRENTPREVIEWRENDITION TYPE='RELATION' OBJECT='ASSETRENDITION'>922</DIGITALASSET_CURRENTPREVIEWRENDITION></DIGITALASSET>");
            // Components 901 and 902 reach the assets through COMPONENT_ASSET, the relationship
            // that the merge is given by name.
            Seed("COMPONENT", "<COMPONENT><COMPONENTID>901</COMPONENTID><COMPONENT_ASSET TYPE='RELATION' OBJECT='DIGITALASSET'>911</COMPONENT_ASSET></COMPONENT>"
                + "<COMPONENT><COMPONENTID>902</COMPONENTID><COMPONENT_ASSET TYPE='RELATION' OBJECT='DIGITALASSET'>912</COMPONENT_ASSET></COMPONENT>");
            string project = "<WORKFLOWPROCESS><PROCESSNAME>Fair</PROCESSNAME></WORKFLOWPROCESS>", deliverable = null, task = null;
            Assert.Null(Engine().CreateProject("1", "P1", false, ref project));
            // The deliverable lists both components through DELIVERABLE_COMPONENT.
            Assert.Null(Engine().CreateDeliverable("<WORKFLOWPROCESS><PROCESSNAME>Catalogue</PROCESSNAME><DELIVERABLEMANAGER TYPE='RELATION'>9</DELIVERABLEMANAGER>"
                + "<DELIVERABLE_COMPONENT TYPE='RELATION'>901</DELIVERABLE_COMPONENT><DELIVERABLE_COMPONENT TYPE='RELATION'>902</DELIVERABLE_COMPONENT></WORKFLOWPROCESS>", "5", "D2",
                Load(project).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText,
                "<PREDECESSORLIST><ACTIVITY>" + Load(project).SelectSingleNode("//ACTIVITY[STARTACTIVITY='True']/ACTIVITYID").InnerText + "</ACTIVITY></PREDECESSORLIST>",
                WithoutBaseline, ref deliverable));
            // A Route task inside the deliverable, after its start activity; the merged file and
            // the reviews attach to it.
            Assert.Null(Engine().CreateTask("<WORKFLOWPROCESS><PROCESSNAME>Proof all</PROCESSNAME><WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION><WORKFLOWCATEGORY>Task</WORKFLOWCATEGORY>"
                + "<WORKFLOWSUBCATEGORY>Route</WORKFLOWSUBCATEGORY></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION><TASKINITIATOR TYPE='RELATION'>9</TASKINITIATOR></WORKFLOWPROCESS>",
                "3", "T1", Load(deliverable).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText,
                "<PREDECESSORLIST><ACTIVITY>" + Load(deliverable).SelectSingleNode("//ACTIVITY[STARTACTIVITY='True']/ACTIVITYID").InnerText + "</ACTIVITY></PREDECESSORLIST>", ref task));
            string taskID = Load(task).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // The task's information record holds the component system status that is locked and
            // released below.
            string informationID = Load(task).SelectSingleNode("//WORKFLOWINFORMATION/WORKFLOWINFORMATIONID").InnerText;
            bool expired;
            // The plug-in's working folder (the web service's DefaultPath setting), here in the test's installation.
            Configuration settings = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            settings.AppSettings.Settings.Remove("DefaultPath");
            settings.AppSettings.Settings.Add("DefaultPath", Path.Combine(fixture.InstallationDir, "PluginWork"));
            settings.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");

            // The components are passed as a comma-separated ID list and reached through
            // COMPONENT_ASSET. The expiry flag comes back through an out parameter.
            string error = Engine().MergeComponentsPreviewFiles(taskID, "901,902", "COMPONENT_ASSET", null, false, out expired);

            Assert.True(error == null, error);
            Assert.False(expired);
            // The merge is attached to the task as its PROCESSFILE under a fixed name.
            Assert.Equal("Merged Components File.pdf", Stored("WORKFLOWPROCESS", taskID).SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='PROCESSFILE']/NAME").InnerText);
            // The merged file is kept in the file store: the two pages of the cover and the back page.
            string files = "<FILESYSTEMCOLLECTION>" + Stored("WORKFLOWPROCESS", taskID).SelectSingleNode("FILESYSTEM").OuterXml + "</FILESYSTEMCOLLECTION>";
            // GetFiles fills in the real paths of the task's file records through the ref string.
            Assert.Null(new Welbeza.Framework.OMInterface(9, "en-US", "T1").GetFiles(ref files));
            string mergedFile = Load(files).SelectSingleNode("//FILE[FIELDNAME='PROCESSFILE']/PATH").InnerText;
            // Import mode opens the merged file read-only for counting: two cover pages plus one
            // back page make three.
            Assert.Equal(3, PdfSharp.Pdf.IO.PdfReader.Open(mergedFile, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount);
            // Merging again replaces it: the task keeps one merged file, and the first one leaves the store.
            Assert.Null(Engine().MergeComponentsPreviewFiles(taskID, "901,902", "COMPONENT_ASSET", null, false, out expired));
            Assert.Equal(1, Stored("WORKFLOWPROCESS", taskID).SelectNodes("FILESYSTEM/FILE[FIELDNAME='PROCESSFILE']").Count);
            // The first merged file was deleted from disk when it was replaced.
            Assert.False(File.Exists(mergedFile));
            // Selecting the components' files sets up one review record for each component on the
            // task.
            Assert.Null(Engine().SelectComponentsFiles_MF(taskID, "901,902", "COMPONENT_ASSET", null, out expired));
            // Locks the component system of the task's information record as ReadOnly.
            Assert.Null(Engine().UpdateComponentSystemStatus(informationID, "ReadOnly", taskID));

            XmlDocument reviews = Load(fixture.Read("PROCESSREVIEWDETAILS"));
            foreach (XmlNode review in Stored("WORKFLOWPROCESS", taskID).SelectNodes("WORKFLOWPROCESS_PROCESSREVIEWDETAILS"))
            {
                // Every review record the selection created starts out New.
                Assert.Equal("New", reviews.SelectSingleNode("//PROCESSREVIEWDETAILS[PROCESSREVIEWDETAILSID='" + review.InnerText + "']/STATUS").InnerText);
            }
            // The display names must match in component order, because Assert.Equal compares
            // sequences element by element.
            Assert.Equal(new[] { "cover.indd_Preview.pdf", "back.indd_Preview.pdf" }, Stored("WORKFLOWPROCESS", taskID).SelectNodes("WORKFLOWPROCESS_PROCESSREVIEWDETAILS").Cast<XmlNode>()
                .Select(review => reviews.SelectSingleNode("//PROCESSREVIEWDETAILS[PROCESSREVIEWDETAILSID='" + review.InnerText + "']/FILESYSTEM/FILE[FIELDNAME='FILEFORAPPROVAL']/DISPLAYNAME").InnerText));
            Assert.Equal("ReadOnly", Stored("WORKFLOWINFORMATION", informationID).SelectSingleNode("COMPONENTSYSTEMSTATUS").InnerText);
            // User 9 records the lock as held by this task.
            Assert.Equal(taskID, Stored("USER", "9").SelectSingleNode("COMPONENTSYSTEM_LOCKEDBY").InnerText);

            // The components that this session locked (the component editor marks the session) are released in one batch.
            Seed("RELATIONSHIPS", "<RELATIONSHIP NAME='COMPONENTSYSTEM_LOCKEDBY' FROM='USER' OBJECT='WORKFLOWPROCESS'/>");
            XmlDocument information = Load(fixture.Read("WORKFLOWINFORMATION"));
            // AppendChild returns the new element, so its text is set in the same expression. The
            // record is marked as locked by session 5.
            information.SelectSingleNode("*/WORKFLOWINFORMATION[WORKFLOWINFORMATIONID='" + informationID + "']").AppendChild(information.CreateElement("COMPLOCKEDSESSION")).InnerText = "5";
            information.Save(fixture.DataFile("WORKFLOWINFORMATION"));
            // The batch release runs without arguments and works from the store's session marks.
            Engine().BatchUpdateComponentSystemStatus();
            // The information record is Editable again, and its session mark is emptied rather
            // than removed.
            Assert.Equal("Editable", Stored("WORKFLOWINFORMATION", informationID).SelectSingleNode("COMPONENTSYSTEMSTATUS").InnerText);
            Assert.Equal("", Stored("WORKFLOWINFORMATION", informationID).SelectSingleNode("COMPLOCKEDSESSION").InnerText);
        }
    }
}
