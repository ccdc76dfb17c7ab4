/*
 * Checks how the workbench engine schedules deliverables backward from a due date and how a
 * deliverable relates to the tasks it holds. Each test first gets a project, either through
 * CreateLaunchProject or through CreateDeliverable, which builds both a project and a deliverable.
 * It then adds or changes a deliverable through the engine and reads the dates back. Those dates
 * come either from the XML the engine returns through a ref string or from the records in the
 * fixture's store. DateOf turns the engine's date elements into DateTime values so that starts and
 * dues can be compared.
 */
using System;
using System.Linq;
using System.Xml;
using Xunit;

namespace MarketingWorkBench.Tests
{
    // Deliverables scheduled back from their due date, a deliverable whose activity runs a task, and the deletion of a
    // deliverable's last task.
    public partial class WorkBenchJobTests
    {
        /// <summary>
        /// Creates a project from package 1, definition P1, and returns the ID the engine gave it.
        /// The engine writes the stored process back into the ref string, so the ID can only be
        /// read after the call. CreateProject returns null on success and an error text otherwise,
        /// so the Assert.Null stops the test at the first failure.
        /// </summary>
        private static string CreateLaunchProject()
        {
            // The smallest input the engine accepts here: a process that carries only its name.
            string project = "<WORKFLOWPROCESS><PROCESSNAME>Launch</PROCESSNAME></WORKFLOWPROCESS>";
            Assert.Null(Engine().CreateProject("1", "P1", false, ref project));
            // The ID is taken from the XML that came back through the ref argument, not from the
            // input.
            return Load(project).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
        }

        /// <summary>
        /// Selects Field relative to Record, so Record must be the element that directly holds
        /// STARTDATE or DUEDATE. It converts that element through the library's XML-to-date helper,
        /// which reads dates stored as parts, as the YEAR, MONTH and DAY children read elsewhere
        /// show.
        /// </summary>
        private static DateTime DateOf(XmlNode Record, string Field)
        {
            return Welbeza.ALCommon.XmlToDateTime(Record.SelectSingleNode(Field));
        }

        [Fact]
        public void CalculateReverseTLAndCareateDeliverable_DatesTheActivitiesBeforeTheDueDate_AndOfAnUnknownDefinitionCreatesNothing()
        {
            // The deliverable string starts as null, and the engine fills it through ref with the
            // created process.
            string projectID = CreateLaunchProject(), deliverable = null;
            bool beyondProject = false;
            // The target end is 30 days ahead at 17:00. For example, if today is the 1st of a
            // 31-day month, it is the 31st at 17:00.
            DateTime due = DateTime.Today.AddDays(30).AddHours(17);

            // Package 2, definition D1, scheduled back from due with today as the earliest start.
            // WithoutBaseline turns off baseline calculation.
            string error = Engine().CalculateReverseTLAndCareateDeliverable("<WORKFLOWPROCESS><PROCESSNAME>Leaflet</PROCESSNAME></WORKFLOWPROCESS>", due, DateTime.Today, "2", "D1", projectID, null, WithoutBaseline, ref deliverable, ref beyondProject);

            // Assert.True with the error as its message, so a failure shows the engine's error
            // text rather than only "not null".
            Assert.True(error == null, error);
            string deliverableID = Load(deliverable).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // The project activity whose SUBFLOWACTIVITY is the new deliverable is the node that
            // stands for the deliverable in the project's graph.
            string node = Load(fixture.Read("ACTIVITY")).SelectSingleNode("//ACTIVITY[SUBFLOWACTIVITY='" + deliverableID + "']/ACTIVITYID").InnerText;
            // That node must be linked from the project's PROCESS_ACTIVITY, which proves it was
            // inserted into the project and not only stored.
            Assert.NotNull(Stored("WORKFLOWPROCESS", projectID).SelectSingleNode("PROCESS_ACTIVITY[.='" + node + "']"));
            // The deliverable as created, before the project's timeline moves it.
            XmlNodeList activities = Load(deliverable).SelectNodes("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY");
            // Definition D1 yields two activities.
            Assert.Equal(2, activities.Count);
            foreach (XmlNode activity in activities)
            {
                // Backward scheduling must place every activity inside the window. Each activity
                // starts no later than its due, and its due is no later than the deliverable's
                // due.
                Assert.True(DateOf(activity, "STARTDATE") <= DateOf(activity, "DUEDATE") && DateOf(activity, "DUEDATE") <= due);
            }
            // The process count is taken before the failing call, so the call can be shown to
            // leave no partial record behind.
            int processes = Load(fixture.Read("WORKFLOWPROCESS")).SelectNodes("*/WORKFLOWPROCESS").Count;
            // The same call, but with definition D404, which the package does not hold. The
            // deliverable ref string still holds the previous result.
            error = Engine().CalculateReverseTLAndCareateDeliverable("<WORKFLOWPROCESS><PROCESSNAME>Leaflet</PROCESSNAME></WORKFLOWPROCESS>", due, DateTime.Today, "2", "D404", projectID, null, WithoutBaseline, ref deliverable, ref beyondProject);
            // The failure comes back as an error collection XML carrying the create-deliverable
            // error code, not as an exception.
            Assert.NotNull(Load(error).SelectSingleNode("ERRORCOLLECTION/ERROR[ERRORCODE='MWBENGINE_DELIVERABLE_CREATEDELIVERABLEFAILED']"));
            // The number of stored processes is unchanged, so the failed creation left nothing in
            // the store.
            Assert.Equal(processes, Load(fixture.Read("WORKFLOWPROCESS")).SelectNodes("*/WORKFLOWPROCESS").Count);
        }

        [Fact]
        public void CalculateReverseTLAndCareateDeliverable_AfterTheProjectsStart_KeepsTheDeliverableEndingAtItsDueDate()
        {
            string projectID = CreateLaunchProject(), deliverable = null;
            bool beyondProject = false;
            // The deadline search starts 28 days ahead.
            DateTime due = DateTime.Today.AddDays(28);
            // Steps forward to the first Wednesday on or after that day, so due always lands on a
            // weekday 28 to 34 days ahead. For example, if day 28 is a Friday, five days are
            // added.
            while (due.DayOfWeek != DayOfWeek.Wednesday)
            {
                due = due.AddDays(1);
            }
            // 13:00 lies inside the 9:00 to 17:00 window that the working-hours test checks.
            due = due.AddHours(13);

            // STARTDATELOCKED 0 in the process information marks the deliverable's start as not
            // locked, so the project's timeline is free to move it.
            Assert.Null(Engine().CalculateReverseTLAndCareateDeliverable("<WORKFLOWPROCESS><PROCESSNAME>Leaflet</PROCESSNAME><PROCESS_INFORMATION TYPE='RELATION'><WORKFLOWPROCESSINFO>"
                + "<STARTDATELOCKED>0</STARTDATELOCKED></WORKFLOWPROCESSINFO></PROCESS_INFORMATION></WORKFLOWPROCESS>", due, DateTime.Today, "2", "D1", projectID, null, WithoutBaseline, ref deliverable, ref beyondProject));

            // As the project's timeline left them once the deliverable was added.
            XmlNode[] activities = Stored("WORKFLOWPROCESS", Load(deliverable).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText).SelectNodes("PROCESS_ACTIVITY")
                .Cast<XmlNode>().Select(a => Stored("ACTIVITY", a.InnerText)).ToArray();
            // After the project's timeline runs, the earliest activity still starts at least 20
            // days from today. The deliverable is not pulled back to the project's start.
            Assert.True(activities.Min(a => DateOf(a, "STARTDATE")) >= DateTime.Today.AddDays(20));
            // The latest due among the stored activities equals due exactly, so the deliverable
            // still ends on its deadline.
            Assert.Equal(due, activities.Max(a => DateOf(a, "DUEDATE")));
        }

        [Fact]
        public void Deliverable_WithATaskTypeActivity_LinksItsTaskAndIsScheduledBackOverTheTasksActivities()
        {
            // Writes package 9, whose process D9 chains Brief, Proof task and Sign-off through two
            // transitions. Proof task has duration 0 and points by sub-flow information at package
            // 3, process T1. FINISHMODE is Automatic.
            fixture.Write(@"T1\ProcessDefinitions\ReviewPackage.xml", "<PACKAGE><PACKAGEDEFINITIONID>9</PACKAGEDEFINITIONID><NAME>REVIEW PACKAGE</NAME><PACKAGE_PROCESS><WORKFLOWPROCESS><WORKFLOWPROCESSID>D9</WORKFLOWPROCESSID>"
                + "<PROCESSNAME>Reviewed</PROCESSNAME><CURRENTVERSION>Yes</CURRENTVERSION><PROCESS_INFORMATION><WORKFLOWPROCESSINFO><FINISHMODE>Automatic</FINISHMODE></WORKFLOWPROCESSINFO></PROCESS_INFORMATION><PROCESS_ACTIVITY>"
                + "<ACTIVITY><ACTIVITYID>D9A1</ACTIVITYID><ACTIVITYNAME>Brief</ACTIVITYNAME><DURATION>240</DURATION><STARTACTIVITY>False</STARTACTIVITY><ENDACTIVITY>False</ENDACTIVITY></ACTIVITY>"
                + "<ACTIVITY><ACTIVITYID>D9A2</ACTIVITYID><ACTIVITYNAME>Proof task</ACTIVITYNAME><DURATION>0</DURATION><STARTACTIVITY>False</STARTACTIVITY><ENDACTIVITY>False</ENDACTIVITY>"
                + "<ACTIVITY_SUBFLOWINFORMATION><SUBFLOWINFORMATION><PACKAGEREFID>3</PACKAGEREFID><PROCESSREFID>T1</PROCESSREFID></SUBFLOWINFORMATION></ACTIVITY_SUBFLOWINFORMATION></ACTIVITY>"
                + "<ACTIVITY><ACTIVITYID>D9A3</ACTIVITYID><ACTIVITYNAME>Sign-off</ACTIVITYNAME><DURATION>240</DURATION><STARTACTIVITY>False</STARTACTIVITY><ENDACTIVITY>False</ENDACTIVITY></ACTIVITY></PROCESS_ACTIVITY>"
                + "<PROCESS_TRANSITION><TRANSITION><FROMACTIVITY>D9A1</FROMACTIVITY><TOACTIVITY>D9A2</TOACTIVITY></TRANSITION><TRANSITION><FROMACTIVITY>D9A2</FROMACTIVITY><TOACTIVITY>D9A3</TOACTIVITY></TRANSITION></PROCESS_TRANSITION>"
                + "</WORKFLOWPROCESS></PACKAGE_PROCESS></PACKAGE>");
            string projectID = CreateLaunchProject(), deliverable = null;
            bool beyondProject = false;
            DateTime due = DateTime.Today.AddDays(30).AddHours(17);

            // Creates a deliverable of D9 with no predecessor list and no due date, to check how
            // the task is linked.
            Assert.Null(Engine().CreateDeliverable("<WORKFLOWPROCESS><PROCESSNAME>Poster</PROCESSNAME></WORKFLOWPROCESS>", "9", "D9", projectID, null, WithoutBaseline, ref deliverable));
            string deliverableID = Load(deliverable).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // The Proof task activity carries the created task as an embedded process under
            // SUBFLOWACTIVITY.
            string taskID = Load(deliverable).SelectSingleNode("//ACTIVITY[ACTIVITYNAME='Proof task']/SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // The stored task must have been given a unique ID.
            Assert.NotEmpty(Stored("WORKFLOWPROCESS", taskID).SelectSingleNode("WORKFLOWPROCESSUNIQUEID").InnerText);
            // Follows the task's information relation and compares its category after
            // upper-casing, so "Task" and "TASK" both pass.
            Assert.Equal("TASK", Stored("WORKFLOWINFORMATION", Stored("WORKFLOWPROCESS", taskID).SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION").InnerText).SelectSingleNode("WORKFLOWCATEGORY").InnerText.ToUpperInvariant());
            // The task points back at its deliverable through DELIVERABLE_TASK.
            Assert.Equal(deliverableID, Stored("WORKFLOWPROCESS", taskID).SelectSingleNode("DELIVERABLE_TASK").InnerText);

            // A second D9 deliverable, this time scheduled back from due. The ref string is
            // overwritten with the new deliverable.
            Assert.Null(Engine().CalculateReverseTLAndCareateDeliverable("<WORKFLOWPROCESS><PROCESSNAME>Poster</PROCESSNAME></WORKFLOWPROCESS>", due, DateTime.Today, "9", "D9", projectID, null, WithoutBaseline, ref deliverable, ref beyondProject));
            XmlNode proof = Load(deliverable).SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='Proof task']");
            XmlNode[] taskActivities = proof.SelectNodes("SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY").Cast<XmlNode>().ToArray();
            // The embedded task process from T1 has two activities.
            Assert.Equal(2, taskActivities.Length);
            // The task's activities are scheduled back from due like the deliverable's own
            // activities.
            Assert.True(taskActivities.All(a => DateOf(a, "DUEDATE") <= due));
            // The Proof task activity's start and due are exactly the earliest start and the
            // latest due of its task's activities.
            Assert.Equal(taskActivities.Min(a => DateOf(a, "STARTDATE")), DateOf(proof, "STARTDATE"));
            Assert.Equal(taskActivities.Max(a => DateOf(a, "DUEDATE")), DateOf(proof, "DUEDATE"));
        }

        [Fact]
        public void DeleteTask_OfTheLastTaskOfAStartedDeliverable_CompletesTheDeliverable()
        {
            string projectID, first, task = null;
            // Builds a project and a deliverable that follows the project's first activity. The
            // out values are filled by the helper.
            XmlDocument deliverable = CreateDeliverable(out projectID, out first);
            string deliverableID = deliverable.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // The deliverable's start activity becomes the task's predecessor.
            string create = deliverable.SelectSingleNode("//ACTIVITY[STARTACTIVITY='True']/ACTIVITYID").InnerText;
            // Creates the task from package 3, process T1, placed after the deliverable's start
            // activity.
            Assert.Null(Engine().CreateTask(TaskXML("Proof", "Assignment"), "3", "T1", deliverableID, "<PREDECESSORLIST><ACTIVITY>" + create + "</ACTIVITY></PREDECESSORLIST>", ref task));
            string taskID = Load(task).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // The activity in the deliverable whose sub-flow is the task; DeleteTask below is
            // given this node, not the task's own ID.
            string node = Load(fixture.Read("ACTIVITY")).SelectSingleNode("//ACTIVITY[SUBFLOWACTIVITY='" + taskID + "']/ACTIVITYID").InnerText;
            // Sets the deliverable Active directly through the process manager, so it counts as
            // started when its last task is deleted.
            Assert.Null(new Welbeza.Framework.ProcessManagerInterfaceClass(5, 9, "en-US", "T1").ChangeProcessState(ulong.Parse(deliverableID), "Active", false, false));
            // While its task is open the deliverable can not be completed.
            string completed = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + deliverableID + "</WORKFLOWPROCESSID><STATUS>Completed</STATUS></WORKFLOWPROCESS>";
            // While the task exists, a status change to Completed is refused with
            // PROCESS_SUBMIT_NOT_VALID.
            Assert.Contains("PROCESS_SUBMIT_NOT_VALID", Engine().UpdateDeliverable(false, Welbeza.MWB_TimeLineEvents.Modified, ref completed));

            // Deletes the task by the deliverable's ID and the node that holds the task.
            string error = Engine().DeleteTask(deliverableID, node);

            Assert.True(error == null, error);
            // The task's process record is gone.
            Assert.Null(Stored("WORKFLOWPROCESS", taskID));
            // The started deliverable, now without tasks, was completed by the deletion itself.
            Assert.Equal("Completed", Stored("WORKFLOWPROCESS", deliverableID).SelectSingleNode("STATUS").InnerText);
        }
    }
}
