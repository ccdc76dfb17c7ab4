/*
 * Drives the workbench's process-manager jobs on a small declared package. NewProject writes
 * package 20 and a task package extended with task LT into the tenant's process definitions, seeds
 * the relationships the engine follows, creates a project and computes its timeline;
 * AddDeliverable and AddTask then hang sub-processes after a chosen activity. Activity, Node,
 * Link, Status and Baselines read stored records back, so each test can compare statuses and dates
 * before and after a job. Every test calls NewProject first, since the definitions it writes are
 * what the other helpers and engine calls read.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace MarketingWorkBench.Tests
{
    // The workbench's jobs that lean on the process manager: starting, copying and deleting tasks and deliverables,
    // re-timing after a new transition, baselines and the reverse timeline. The tests declare package 20: project L1
    // (Leaflet and Poster, both before Review), deliverables LL (Copy, which runs task LT, then Print) and LS (Design), and
    // task LT (Ask) of the task package; users 8 and 9 are the fixture's.
    public partial class WorkBenchJobTests
    {
        /// <summary>
        /// Builds one activity definition that starts automatically with an unlocked start date;
        /// with SubFlow set it also names a sub-process, in package 3 when SubFlow is LT and in
        /// package 20 otherwise, so Step("L1A", "Leaflet", 480, "LL") runs process LL of package
        /// 20.
        /// </summary>
        private static string Step(string ID, string Name, int Duration, string SubFlow)
        {
            return "<ACTIVITY><ACTIVITYID>" + ID + "</ACTIVITYID><ACTIVITYNAME>" + Name + "</ACTIVITYNAME><DURATION>" + Duration + "</DURATION>"
                + "<ACTIVITY_INFORMATION><ACTIVITYINFORMATION><STARTMODE>Automatic</STARTMODE><STARTDATELOCKED>0</STARTDATELOCKED></ACTIVITYINFORMATION></ACTIVITY_INFORMATION>" + (SubFlow == null ? ""
                : "<ACTIVITY_SUBFLOWINFORMATION><SUBFLOWINFORMATION><PACKAGEREFID>" + (SubFlow == "LT" ? "3" : "20") + "</PACKAGEREFID><PROCESSREFID>" + SubFlow + "</PROCESSREFID></SUBFLOWINFORMATION></ACTIVITY_SUBFLOWINFORMATION>") + "</ACTIVITY>";
        }

        /// <summary>
        /// One edge of a process by activity ID: To may start only after From.
        /// </summary>
        private static string Transition(string From, string To)
        {
            return "<TRANSITION><FROMACTIVITY>" + From + "</FROMACTIVITY><TOACTIVITY>" + To + "</TOACTIVITY></TRANSITION>";
        }

        // Declares package 20, then creates a project of package PackageID (with its sub-flows when Children) scheduled from
        // Start; gives its ID.
        private string NewProject(string PackageID, string ProcessID, bool Children, DateTime Start)
        {
            // L1 has edges from Leaflet and from Poster to Review, so Review waits for both; LL
            // runs Copy, which runs task LT, and then Print; LS has the single step Design, of
            // 1440 against the others' 480.
            fixture.Write(@"T1\ProcessDefinitions\LaunchPackage.xml", "<PACKAGE><PACKAGEDEFINITIONID>20</PACKAGEDEFINITIONID><NAME>LAUNCH PACKAGE</NAME><PACKAGE_PROCESS>"
                + "<WORKFLOWPROCESS><WORKFLOWPROCESSID>L1</WORKFLOWPROCESSID><PROCESSNAME>Launch</PROCESSNAME><PROCESS_ACTIVITY>" + Step("L1A", "Leaflet", 480, "LL") + Step("L1B", "Poster", 480, "LS")
                + Step("L1C", "Review", 480, null) + "</PROCESS_ACTIVITY><PROCESS_TRANSITION>" + Transition("L1A", "L1C") + Transition("L1B", "L1C") + "</PROCESS_TRANSITION></WORKFLOWPROCESS>"
                + "<WORKFLOWPROCESS><WORKFLOWPROCESSID>LL</WORKFLOWPROCESSID><PROCESSNAME>Leaflet</PROCESSNAME><PROCESS_ACTIVITY>" + Step("LLA", "Copy", 480, "LT") + Step("LLB", "Print", 480, null)
                + "</PROCESS_ACTIVITY><PROCESS_TRANSITION>" + Transition("LLA", "LLB") + "</PROCESS_TRANSITION></WORKFLOWPROCESS>"
                + "<WORKFLOWPROCESS><WORKFLOWPROCESSID>LS</WORKFLOWPROCESSID><PROCESSNAME>Poster</PROCESSNAME><PROCESS_ACTIVITY>" + Step("LSA", "Design", 1440, null) + "</PROCESS_ACTIVITY></WORKFLOWPROCESS>"
                + "</PACKAGE_PROCESS></PACKAGE>");
            // The workbench finds a deliverable's tasks in the task package: LT joins the shipped one.
            fixture.Write(@"T1\ProcessDefinitions\TaskPackage.xml", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install", "T1", "ProcessDefinitions", "TaskPackage.xml")).Replace("</PACKAGE_PROCESS>",
                "<WORKFLOWPROCESS><WORKFLOWPROCESSID>LT</WORKFLOWPROCESSID><PROCESSNAME>Gather</PROCESSNAME><PROCESS_EXTENDEDATTRIBUTE><EXTENDEDATTRIBUTE><EXTENDEDATTRIBUTENAME>ProcessType</EXTENDEDATTRIBUTENAME>"
                + "<VALUE>GatherInformation</VALUE></EXTENDEDATTRIBUTE></PROCESS_EXTENDEDATTRIBUTE><PROCESS_ACTIVITY>" + Step("LTA", "Ask", 480, null) + "</PROCESS_ACTIVITY></WORKFLOWPROCESS></PACKAGE_PROCESS>"));
            // These relationships let stored activities point at their sub-process
            // (SUBFLOWACTIVITY) and processes at their activities (PROCESS_ACTIVITY), which
            // Activity, Node and Link read; deliverables point at their manager.
            Seed("RELATIONSHIPS", "<RELATIONSHIP NAME='SUBFLOWACTIVITY' FROM='ACTIVITY' OBJECT='WORKFLOWPROCESS'/><RELATIONSHIP NAME='PROCESS_ACTIVITY' FROM='WORKFLOWPROCESS' OBJECT='ACTIVITY'/>"
                + "<RELATIONSHIP NAME='DELIVERABLEMANAGER' FROM='WORKFLOWPROCESS' OBJECT='USER'/>");
            string project = "<WORKFLOWPROCESS><PROCESSNAME>Launch</PROCESSNAME></WORKFLOWPROCESS>", timeLine, duration;
            DateTime due;
            // CreateProject writes the created process, with its new WORKFLOWPROCESSID, back into
            // project through ref.
            Assert.Null(Engine().CreateProject(PackageID, ProcessID, Children, ref project));
            string projectID = Load(project).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // Computing the timeline from Start gives every activity its dates before any test
            // compares them; the outputs themselves are not kept.
            Assert.Null(Engine().CalculateTimeLine(projectID, Start, out timeLine, out duration, out due));
            return projectID;
        }

        // Adds deliverable ProcessID of package 20, which user 9 manages, to the project after Predecessor; gives its ID.
        private string AddDeliverable(string ProjectID, string ProcessID, string Predecessor, string Baseline)
        {
            string deliverable = null;
            // The deliverable is built from process ProcessID of package 20 with user 9 as its
            // manager, and Baseline ("YES" or "NO") is passed as the CALCULATEANDSHOWBASELINE
            // option.
            Assert.Null(Engine().CreateDeliverable("<WORKFLOWPROCESS><PROCESSNAME>" + ProcessID + "</PROCESSNAME><DELIVERABLEMANAGER TYPE='RELATION'>9</DELIVERABLEMANAGER></WORKFLOWPROCESS>", "20", ProcessID,
                ProjectID, "<PREDECESSORLIST><ACTIVITY>" + Predecessor + "</ACTIVITY></PREDECESSORLIST>", new[] { new[] { "CALCULATEANDSHOWBASELINE", Baseline } }, ref deliverable));
            return Load(deliverable).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
        }

        /// <summary>
        /// A task of category Task with the given subcategory, started by user 9; the subcategory
        /// decides what kind of task the engine makes.
        /// </summary>
        private static string TaskXML(string Name, string SubCategory)
        {
            return "<WORKFLOWPROCESS><PROCESSNAME>" + Name + "</PROCESSNAME><WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION><WORKFLOWCATEGORY>Task</WORKFLOWCATEGORY><WORKFLOWSUBCATEGORY>"
                + SubCategory + "</WORKFLOWSUBCATEGORY></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION><TASKINITIATOR TYPE='RELATION'>9</TASKINITIATOR></WORKFLOWPROCESS>";
        }

        // Adds task LT to the deliverable after Predecessor; gives its ID.
        private string AddTask(string DeliverableID, string Predecessor, string SubCategory)
        {
            string task = null;
            // "3" and "LT" name the package and process the task is made from, and the
            // PREDECESSORLIST places it after Predecessor.
            Assert.Null(Engine().CreateTask(TaskXML("Gather", SubCategory), "3", "LT", DeliverableID, "<PREDECESSORLIST><ACTIVITY>" + Predecessor + "</ACTIVITY></PREDECESSORLIST>", ref task));
            return Load(task).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
        }

        // The activity named Name of the stored process, and the activity that runs a process as its sub-flow.
        private string Activity(string ProcessID, string Name)
        {
            // Follows each PROCESS_ACTIVITY link of the stored process, loads that activity and
            // returns the ID of the first named Name; First throws when no activity has that name.
            return Stored("WORKFLOWPROCESS", ProcessID).SelectNodes("PROCESS_ACTIVITY").Cast<XmlNode>().Select(link => link.InnerText)
                .First(id => Stored("ACTIVITY", id).SelectSingleNode("ACTIVITYNAME").InnerText == Name);
        }

        private string Node(string ProcessID)
        {
            // Searches every stored activity for the one whose SUBFLOWACTIVITY is the process,
            // that is the activity in the parent process that runs it, as DeleteTask and
            // DeleteDeliverable expect.
            return Load(fixture.Read("ACTIVITY")).SelectSingleNode("//ACTIVITY[SUBFLOWACTIVITY='" + ProcessID + "']/ACTIVITYID").InnerText;
        }

        private string Link(string EntityType, string ID, string Relation)
        {
            // Returns only the first element named Relation, so with several links only the first
            // is given.
            return Stored(EntityType, ID).SelectSingleNode(Relation).InnerText;
        }

        private string Status(string EntityType, string ID)
        {
            return Stored(EntityType, ID).SelectSingleNode("STATUS").InnerText;
        }

        [Fact]
        public void UpdateTask_StartingATaskOfANewProject_StartsEveryProcessAboveIt_AndSubmittingItsGatheredInformationMakesItDone()
        {
            // Children is true, so the project is created with its sub-flows: Leaflet's process LL
            // and Copy's task LT exist from the start.
            string projectID = NewProject("20", "L1", true, new DateTime(2024, 3, 4, 9, 0, 0));
            // Follows the chain down from the project to the Leaflet activity and on to the
            // process it runs.
            string leaflet = Activity(projectID, "Leaflet"), leafletID = Link("ACTIVITY", leaflet, "SUBFLOWACTIVITY");
            // Copy's sub-process is the task, and Ask is its one step.
            string taskID = Link("ACTIVITY", Activity(leafletID, "Copy"), "SUBFLOWACTIVITY"), ask = Activity(taskID, "Ask");
            // A task that is not there: UpdateTask answers the process manager's error as it comes, and nothing changes.
            string before = fixture.Read("WORKFLOWPROCESS") + fixture.Read("ACTIVITY");
            string unknown = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>987654321</WORKFLOWPROCESSID><STATUS>Active</STATUS></WORKFLOWPROCESS>";
            // The process manager's error comes back unchanged as XML, with ERRORCODE
            // PROCESS_NOT_FOUND.
            Assert.Equal("PROCESS_NOT_FOUND", Load(Engine().UpdateTask("987654321", false, Welbeza.MWB_TimeLineEvents.Modified, false, ref unknown)).SelectSingleNode("//ERRORCODE").InnerText);
            Assert.Equal(before, fixture.Read("WORKFLOWPROCESS") + fixture.Read("ACTIVITY"));

            string started = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + taskID + "</WORKFLOWPROCESSID><STATUS>Active</STATUS></WORKFLOWPROCESS>";
            string error = Engine().UpdateTask(taskID, false, Welbeza.MWB_TimeLineEvents.Modified, false, ref started);
            // The returned error text serves as the failure message, so a failure shows why the
            // update was refused.
            Assert.True(error == null, error);
            // Starting the task makes every level above it Active too: project, Leaflet activity,
            // deliverable, task and Ask.
            Assert.Equal("Active Active Active Active Active", Status("WORKFLOWPROCESS", projectID) + " " + Status("ACTIVITY", leaflet) + " " + Status("WORKFLOWPROCESS", leafletID)
                + " " + Status("WORKFLOWPROCESS", taskID) + " " + Status("ACTIVITY", ask));

            // The gathered information ends the task's one step (cancelled, 100 percent done): the task is done.
            string gathered = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + taskID + "</WORKFLOWPROCESSID></WORKFLOWPROCESS>";
            // The last argument joins Ask's ID, its ACTIVITY_INFORMATION record ID and Ask's
            // duration of 480 with underscores.
            Assert.Null(Engine().SubmitGatherInfoTask(taskID, false, Welbeza.MWB_TimeLineEvents.Modified, ask + "_" + Link("ACTIVITY", ask, "ACTIVITY_INFORMATION") + "_480", ref gathered));
            // PERCENTDONE sits on the task's WORKFLOWPROCESSINFO record, reached through
            // PROCESS_INFORMATION.
            Assert.Equal("100", Link("WORKFLOWPROCESSINFO", Link("WORKFLOWPROCESS", taskID, "PROCESS_INFORMATION"), "PERCENTDONE"));
        }

        [Fact]
        public void CopyTask_OfAnAssignmentTask_StoresOneCopyLinkedInTheDeliverable()
        {
            // Package 1 with process P1 comes from the tenant's shipped definitions; its Plan
            // activity is where deliverables are hung.
            string projectID = NewProject("1", "P1", false, new DateTime(2024, 3, 4, 9, 0, 0)), copyID;
            string leafletID = AddDeliverable(projectID, "LL", Activity(projectID, "Plan"), "NO");
            string taskID = AddTask(leafletID, Activity(leafletID, "Copy"), "Assignment");

            // The copy is made in the same deliverable and takes its name, "Second proof", from
            // the given task XML.
            Assert.Null(Engine().CopyTask(taskID, leafletID, null, TaskXML("Second proof", "Assignment"), false, out copyID));

            XmlNodeList copies = Load(fixture.Read("WORKFLOWPROCESS")).SelectNodes("//WORKFLOWPROCESS[PROCESSNAME='Second proof']");
            // Single proves the copy was stored once, and the ID CopyTask returned is that
            // record's.
            Assert.Equal(copyID, copies.Cast<XmlNode>().Single().SelectSingleNode("WORKFLOWPROCESSID").InnerText);
            // The copy has its own Ask step, found through its first PROCESS_ACTIVITY link.
            Assert.Equal("Ask", Stored("ACTIVITY", Link("WORKFLOWPROCESS", copyID, "PROCESS_ACTIVITY")).SelectSingleNode("ACTIVITYNAME").InnerText);
            Assert.NotNull(Stored("WORKFLOWPROCESS", leafletID).SelectSingleNode("DELIVERABLE_TASK[.='" + copyID + "']"));
            // The deliverable also gets an activity node that runs the copy as its sub-flow.
            Assert.NotNull(Stored("WORKFLOWPROCESS", leafletID).SelectSingleNode("PROCESS_ACTIVITY[.='" + Node(copyID) + "']"));
        }

        [Fact]
        public void DeleteTaskAndDeleteDeliverable_RetimeWhatFollowedThem_AndRemoveTheirProcesses()
        {
            string projectID = NewProject("1", "P1", false, new DateTime(2024, 3, 4, 9, 0, 0)), plan = Activity(projectID, "Plan");
            bool briefUpdateRequired;
            // Both deliverables follow Plan, so they run side by side.
            string leafletID = AddDeliverable(projectID, "LL", plan, "NO"), posterID = AddDeliverable(projectID, "LS", plan, "NO");
            string copy = Activity(leafletID, "Copy"), print = Activity(leafletID, "Print"), deliver = Activity(projectID, "Deliver");
            // A task after Copy makes Print wait for it, so Print starts after Copy is due.
            string taskID = AddTask(leafletID, copy, "GatherInformation");
            Assert.True(Date("ACTIVITY", print, "STARTDATE") > Date("ACTIVITY", copy, "DUEDATE"));

            // DeleteTask takes the deliverable and the node activity that runs the task, not the
            // task's own ID.
            Assert.Null(Engine().DeleteTask(leafletID, Node(taskID)));
            // With the task gone, Print starts exactly when Copy is due again.
            Assert.Equal(Date("ACTIVITY", copy, "DUEDATE"), Date("ACTIVITY", print, "STARTDATE"));
            Assert.Null(Stored("WORKFLOWPROCESS", taskID));

            // Poster ran longest: without it the project ends when Leaflet, then Deliver, are done.
            Assert.Null(Engine().DeleteDeliverable(projectID, Node(posterID), out briefUpdateRequired));
            // Deliver now follows Leaflet's node directly, since Poster (1440 against 480 per
            // step) no longer holds it back.
            Assert.Equal(Date("ACTIVITY", Node(leafletID), "DUEDATE"), Date("ACTIVITY", deliver, "STARTDATE"));
            // The project's due date follows from its last activity, Deliver.
            Assert.Equal(Date("ACTIVITY", deliver, "DUEDATE"), Date("WORKFLOWPROCESS", projectID, "DUEDATE"));
            // Deleting the deliverable also removes its stored process.
            Assert.Null(Stored("WORKFLOWPROCESS", posterID));
        }

        [Fact]
        public void UpdateProject_AddingATransitionBetweenTwoStarts_StartsItsTargetAfterItsSource_AndTheProjectStartsOnlyTheSource()
        {
            string projectID = NewProject("20", "L1", true, new DateTime(2024, 3, 4, 9, 0, 0));
            string leaflet = Activity(projectID, "Leaflet"), poster = Activity(projectID, "Poster");
            // Leaflet and Poster both had no incoming edge, so both were start activities; the new
            // edge runs from Leaflet to Poster.
            string transition = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + projectID + "</WORKFLOWPROCESSID><PROCESS_TRANSITION TYPE='RELATION'><TRANSITION><FROMACTIVITY TYPE='RELATION'>" + leaflet
                + "</FROMACTIVITY><TOACTIVITY TYPE='RELATION'>" + poster + "</TOACTIVITY></TRANSITION></PROCESS_TRANSITION></WORKFLOWPROCESS>";

            // UpdateProject writes the updated process back into transition through ref, and it
            // must keep the project's ID.
            Assert.Null(Engine().UpdateProject(true, Welbeza.MWB_TimeLineEvents.AddFirstAfterTransition, ref transition));

            Assert.Equal(projectID, Load(transition).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText);
            // Poster now starts when Leaflet is due, and Review, which waits for Poster, when
            // Poster is due.
            Assert.Equal(Date("ACTIVITY", leaflet, "DUEDATE"), Date("ACTIVITY", poster, "STARTDATE"));
            Assert.Equal(Date("ACTIVITY", poster, "DUEDATE"), Date("ACTIVITY", Activity(projectID, "Review"), "STARTDATE"));
            string start = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + projectID + "</WORKFLOWPROCESSID><STATUS>Active</STATUS></WORKFLOWPROCESS>";
            // Poster now has an incoming edge, so starting the project activates only Leaflet and
            // leaves Poster New.
            Assert.Null(Engine().UpdateProject(false, Welbeza.MWB_TimeLineEvents.Modified, ref start));
            Assert.Equal("Active New", Status("ACTIVITY", leaflet) + " " + Status("ACTIVITY", poster));
        }

        private string Baselines(string ActivityID)
        {
            // Joins the OuterXml of both baseline elements, so comparing two strings detects any
            // change to either date.
            return string.Concat(Stored("ACTIVITY", ActivityID).SelectNodes("BASELINESTARTDATE | BASELINEDUEDATE").Cast<XmlNode>().Select(date => date.OuterXml));
        }

        [Fact]
        public void CreateDeliverableAndCreateTask_KeepTheProjectsStart_AndANewDeliverableBaselinesOnlyItself()
        {
            // The project starts on a weekday afternoon, Thursday 13:00, so the check shows the
            // start is kept as given.
            DateTime thursday = new DateTime(2024, 3, 7, 13, 0, 0);
            string projectID = NewProject("1", "P1", false, thursday), plan = Activity(projectID, "Plan");
            string leafletID = AddDeliverable(projectID, "LL", plan, "YES");
            // Snapshot of the existing baselines before a task and a second deliverable are added.
            string baselines = Baselines(plan) + Baselines(Node(leafletID));
            AddTask(leafletID, Activity(leafletID, "Copy"), "GatherInformation");

            // The second deliverable is also asked to baseline, but only its own node may get
            // baseline dates.
            string poster = Node(AddDeliverable(projectID, "LS", plan, "YES"));

            Assert.Equal(thursday, Date("WORKFLOWPROCESS", projectID, "STARTDATE"));
            Assert.Equal(thursday, Date("ACTIVITY", plan, "STARTDATE"));
            // The baselines of Plan and the first deliverable must be left as they were.
            Assert.Equal(baselines, Baselines(plan) + Baselines(Node(leafletID)));
            Assert.Equal(Date("ACTIVITY", poster, "STARTDATE"), Date("ACTIVITY", poster, "BASELINESTARTDATE"));
            Assert.Equal(Date("ACTIVITY", poster, "DUEDATE"), Date("ACTIVITY", poster, "BASELINEDUEDATE"));
        }

        [Fact]
        public void UpdateReverseTimeLine_OfADeliverable_WritesItsNodesDatesAndLock_AndRetimesWhatFollows()
        {
            string projectID = NewProject("20", "L1", true, new DateTime(2024, 3, 4, 9, 0, 0));
            // information is the ACTIVITYINFORMATION record of Poster's node, whose
            // STARTDATELOCKED the job sets.
            string poster = Activity(projectID, "Poster"), posterID = Link("ACTIVITY", poster, "SUBFLOWACTIVITY"), information = Link("ACTIVITY", poster, "ACTIVITY_INFORMATION");
            // The deliverable XML names its process-information record, so the job can find it.
            string deliverable = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + posterID + "</WORKFLOWPROCESSID><PROCESS_INFORMATION TYPE='RELATION'><WORKFLOWPROCESSINFO><WORKFLOWPROCESSINFOID>"
                + Link("WORKFLOWPROCESS", posterID, "PROCESS_INFORMATION") + "</WORKFLOWPROCESSINFOID></WORKFLOWPROCESSINFO></PROCESS_INFORMATION></WORKFLOWPROCESS>";

            // The given start and due dates are written onto Poster's node in the project.
            Assert.Null(Engine().UpdateReverseTimeLine(poster, information, new DateTime(2024, 3, 11), new DateTime(2024, 3, 14), "1920", deliverable));

            Assert.Equal(new DateTime(2024, 3, 11), Date("ACTIVITY", poster, "STARTDATE"));
            Assert.Equal(new DateTime(2024, 3, 14), Date("ACTIVITY", poster, "DUEDATE"));
            // The start date is locked, so later retiming keeps it.
            Assert.Equal("1", Link("ACTIVITYINFORMATION", information, "STARTDATELOCKED"));
            // Review, which follows Poster, is moved to start when Poster is now due, 14 March.
            Assert.Equal(new DateTime(2024, 3, 14), Date("ACTIVITY", Activity(projectID, "Review"), "STARTDATE"));
            // The project keeps the start it was scheduled from.
            Assert.Equal(new DateTime(2024, 3, 4, 9, 0, 0), Date("WORKFLOWPROCESS", projectID, "STARTDATE"));
        }
    }
}
