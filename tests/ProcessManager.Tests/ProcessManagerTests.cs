/*
 * Drives ProcessManagerInterfaceClass directly against the InstallationFixture folder. The tests
 * cover creating processes from package 10, reading them back, changing states, re-timing,
 * definition lookup, media jobs, error codes, sub-flows, resolving performers and due dates. The
 * fixture writes users, groups, a media-file setting and package 10 into tenant T1 once for the
 * class. Calls return null on success and an XML document with ERROR/ERRORCODE on failure, and the
 * data comes back through ref or out XML, parsed by Load and read with Text. Each test creates its
 * own process instances, so none depends on another's records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Welbeza;
using Welbeza.Framework;
using Welbeza.Tests.Shared;
using Xunit;

namespace ProcessManager.Tests
{
    // An installation folder of its own: tenant T1 with the test's package definitions, a tenant setting that makes
    // MP4 files media files, and an entity store seeded (as EntityStore.cs describes) with user 5, the only member
    // of group 7, and users 6 and 8 in group 9. The emulated registry points at it.
    public class InstallationFixture : TestInstallation
    {
        public string InstallationDir => InstallDir;

        public InstallationFixture() : base("processmanager-tests")
        {
            // Only user 5 has a last name. Group 7's sole member is 5, and group 9 has two
            // members, 6 and 8; the contributor tests depend on these counts.
            Write("T1/Data/USER.xml", "<USERCOLLECTION><USER><USERID>5</USERID><FIRSTNAME>Ann</FIRSTNAME><LASTNAME>Lee</LASTNAME></USER>"
                + "<USER><USERID>6</USERID><FIRSTNAME>Bob</FIRSTNAME></USER><USER><USERID>8</USERID><FIRSTNAME>Cy</FIRSTNAME></USER></USERCOLLECTION>");
            Write("T1/Data/GROUP.xml", "<GROUPCOLLECTION><GROUP><GROUPID>7</GROUPID><NAME>Planners</NAME><GROUP_MEMBERUSER TYPE='RELATION' OBJECT='USER'>5</GROUP_MEMBERUSER></GROUP>"
                + "<GROUP><GROUPID>9</GROUPID><NAME>Makers</NAME><GROUP_MEMBERUSER TYPE='RELATION' OBJECT='USER'>6</GROUP_MEMBERUSER>"
                + "<GROUP_MEMBERUSER TYPE='RELATION' OBJECT='USER'>8</GROUP_MEMBERUSER></GROUP></GROUPCOLLECTION>");
            // MP4 files count as media, which is why the media job keeps teaser.mp4 and drops
            // brief.doc.
            Write("T1/Configuration/XML/TenantSettings.xml", "<CONFIGURATION><APPROVALSETTINGS><MEDIAFILES><FILE Extension='MP4'/></MEDIAFILES></APPROVALSETTINGS></CONFIGURATION>");
            // Package 10: P = A (8 h, group 7) then B (16 h, Join OR); Q = one activity S whose sub-flow is P; R = one activity X for group 9.
            Write("T1/ProcessDefinitions/Project.xml", "<PACKAGE><PACKAGEDEFINITIONID>10</PACKAGEDEFINITIONID><NAME>PROJECT PACKAGE</NAME><PACKAGE_PROCESS>"
                + "<WORKFLOWPROCESS><WORKFLOWPROCESSID>P</WORKFLOWPROCESSID><PROCESSNAME>Launch</PROCESSNAME><CURRENTVERSION>Yes</CURRENTVERSION><PROCESS_ACTIVITY>"
                + "<ACTIVITY><ACTIVITYID>A</ACTIVITYID><ACTIVITYNAME>A</ACTIVITYNAME><DURATION>480</DURATION><ACTIVITY_PERFORMER><PERFORMER><PERFORMERTYPE>Group</PERFORMERTYPE>"
                + "<PERFORMERID>7</PERFORMERID><HOURS>8</HOURS><COMMENTS>Plan &amp; book</COMMENTS></PERFORMER></ACTIVITY_PERFORMER></ACTIVITY>"
                + "<ACTIVITY><ACTIVITYID>B</ACTIVITYID><ACTIVITYNAME>B</ACTIVITYNAME><DURATION>960</DURATION><ACTIVITY_TRANSITIONRESTRICTIONS><TRANSITIONRESTRICTION>"
                + "<JOIN><TYPE>OR</TYPE></JOIN></TRANSITIONRESTRICTION></ACTIVITY_TRANSITIONRESTRICTIONS></ACTIVITY></PROCESS_ACTIVITY>"
                + "<PROCESS_TRANSITION><TRANSITION><FROMACTIVITY>A</FROMACTIVITY><TOACTIVITY>B</TOACTIVITY></TRANSITION></PROCESS_TRANSITION></WORKFLOWPROCESS>"
                + "<WORKFLOWPROCESS><WORKFLOWPROCESSID>Q</WORKFLOWPROCESSID><PROCESSNAME>Program</PROCESSNAME><PROCESS_ACTIVITY><ACTIVITY><ACTIVITYID>S</ACTIVITYID>"
                + "<ACTIVITYNAME>Sub</ACTIVITYNAME><DURATION>480</DURATION><ACTIVITY_SUBFLOWINFORMATION><SUBFLOWINFORMATION><PACKAGEREFID>10</PACKAGEREFID>"
                + "<PROCESSREFID>P</PROCESSREFID></SUBFLOWINFORMATION></ACTIVITY_SUBFLOWINFORMATION></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS>"
                + "<WORKFLOWPROCESS><WORKFLOWPROCESSID>R</WORKFLOWPROCESSID><PROCESSNAME>Make</PROCESSNAME><PROCESS_ACTIVITY><ACTIVITY><ACTIVITYID>X</ACTIVITYID>"
                + "<ACTIVITYNAME>X</ACTIVITYNAME><DURATION>60</DURATION><ACTIVITY_PERFORMER><PERFORMER><PERFORMERTYPE>GROUP</PERFORMERTYPE><PERFORMERID>9</PERFORMERID>"
                + "<HOURS>1</HOURS><COMMENTS/></PERFORMER></ACTIVITY_PERFORMER></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS>"
                + "</PACKAGE_PROCESS></PACKAGE>");
        }
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so pmi is fresh each time, while the fixture's
    /// folder is shared by the class.
    /// </summary>
    public class ProcessManagerTests : IClassFixture<InstallationFixture>
    {
        private readonly InstallationFixture fixture;
        private readonly ProcessManagerInterfaceClass pmi = new ProcessManagerInterfaceClass(1, 2, "en-US", "T1");

        public ProcessManagerTests(InstallationFixture fixture)
        {
            this.fixture = fixture;
        }

        private static XmlDocument Load(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        /// <summary>
        /// Gives trimmed text, or null when the path matches nothing, so an absent node can be told
        /// apart from an empty one.
        /// </summary>
        private static string Text(XmlNode node, string xpath)
        {
            XmlNode found = node.SelectSingleNode(xpath);
            return found == null ? null : found.InnerText.Trim();
        }

        // Creates the project process as the workbench does (MarketingWorkBench.CreateProject) and gives it back.
        private XmlDocument CreateProject(string processDefinitionID, bool childInstantiation)
        {
            return CreateProject(processDefinitionID, childInstantiation, "<WORKFLOWPROCESS><PROCESSNAME>Spring launch</PROCESSNAME></WORKFLOWPROCESS>");
        }

        private XmlDocument CreateProject(string processDefinitionID, bool childInstantiation, string inputXML)
        {
            // CreateProcess replaces inputXML with the created process, which is then parsed. A
            // non-null return fails the test here.
            Assert.Null(pmi.CreateProcess("10", processDefinitionID, childInstantiation, false, "Marketing Workbench", ref inputXML));
            return Load(inputXML);
        }

        private string ActivityID(XmlDocument process, string name)
        {
            // Gives the instance ID of the activity with that ACTIVITYNAME, or null if there is
            // none.
            return Text(process, "WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='" + name + "']/ACTIVITYID");
        }

        private XmlDocument GetProcess(string processID, string associationXML)
        {
            string outputXML = null;
            // The last argument asks for status, percent done and dates. associationXML chooses
            // which related records come back, and Convert.ToUInt64 throws on an ID that isn't
            // numeric.
            Assert.Null(pmi.GetProcess(Convert.ToUInt64(processID), associationXML, "<WORKFLOWPROCESS><STATUS/><PERCENTDONE/><STARTDATE/><DUEDATE/></WORKFLOWPROCESS>", ref outputXML));
            return Load(outputXML);
        }

        [Fact]
        public void CreateProcessGivesTheInstanceWithItsActivitiesPerformersAndTransition()
        {
            // The request for activity A brings its response and one more facet.
            XmlDocument process = CreateProject("P", false, "<WORKFLOWPROCESS><PROCESSNAME>Spring launch</PROCESSNAME><PROCESS_ACTIVITY><ACTIVITY>"
                + "<ACTIVITYDEFINITIONID>A</ACTIVITYDEFINITIONID><ACTIVITY_RESPONSE TYPE='RELATION'><RESPONSE><TEXT>Booked</TEXT></RESPONSE></ACTIVITY_RESPONSE>"
                + "<ACTIVITY_BUDGET TYPE='RELATION'><BUDGET><AMOUNT>500</AMOUNT></BUDGET></ACTIVITY_BUDGET></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS>");
            string a = ActivityID(process, "A"), b = ActivityID(process, "B");

            Assert.False(string.IsNullOrEmpty(Text(process, "WORKFLOWPROCESS/WORKFLOWPROCESSID")));
            Assert.Equal("Spring launch", Text(process, "WORKFLOWPROCESS/PROCESSNAME"));
            // The process information names its definition and lasts as long as the chain A then B.
            Assert.Equal("10", Text(process, "WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID"));
            // 1440 is 480 for A plus 960 for B, the length of the chain A then B.
            Assert.Equal("1440", Text(process, "WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION"));
            Assert.NotNull(a);
            Assert.NotNull(b);
            Assert.NotEqual(a, b);
            // Performer A of the definition becomes a PERFORMERTYPE record: group 7, marked
            // selected, with the comment's &amp; decoded.
            XmlNode performer = process.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + a + "']/ACTIVITY_PERFORMERTYPE/PERFORMERTYPE");
            Assert.Equal("7", Text(performer, "PERFORMERTYPE_GROUP"));
            Assert.Equal("1", Text(performer, "ISSELECTED"));
            Assert.Equal("Plan & book", Text(performer, "COMMENTS"));
            // Group 7 has a single member, user 5, who becomes A's contributor; group 9 with two
            // members gets none.
            Assert.Equal("5", Text(process, "WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + a + "']/ACTIVITY_CONTRIBUTOR"));
            string activityXML;
            // The request's response and budget facets are stored as A's related records and read
            // back by name.
            Assert.Null(pmi.GetActivity(Convert.ToUInt64(a), "<ASSOCIATION><ACTIVITY_RESPONSE Type='RELATION'><TEXT/></ACTIVITY_RESPONSE>"
                + "<ACTIVITY_BUDGET Type='RELATION'><AMOUNT/></ACTIVITY_BUDGET></ASSOCIATION>", "<ACTIVITY><ACTIVITYNAME/></ACTIVITY>", out activityXML));
            Assert.Equal("Booked", Text(Load(activityXML), "ACTIVITY/ACTIVITY_RESPONSE/RESPONSE/TEXT"));
            Assert.Equal("500", Text(Load(activityXML), "ACTIVITY/ACTIVITY_BUDGET/BUDGET/AMOUNT"));
            Assert.Equal("OR", Text(process, "WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + b + "']/TRANSITIONRESTRICTIONSFORACTIVITY/TRANSITIONRESTRICTION[TRANSITIONRESTRICTIONTYPENAME='Join']/TRANSITIONRESTRICTIONTYPE"));
            XmlDocument read = GetProcess(Text(process, "WORKFLOWPROCESS/WORKFLOWPROCESSID"),
                "<ASSOCIATION><PROCESS_TRANSITION Type='RELATION'><FROMACTIVITY Type='RELATION'><ACTIVITYID/></FROMACTIVITY><TOACTIVITY Type='RELATION'><ACTIVITYID/></TOACTIVITY></PROCESS_TRANSITION></ASSOCIATION>");
            Assert.Equal(a, Text(read, "WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION/FROMACTIVITY/ACTIVITY/ACTIVITYID"));
            Assert.Equal(b, Text(read, "WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION/TOACTIVITY/ACTIVITY/ACTIVITYID"));
            // Read with a template that does not ask for it, the process still brings its information.
            Assert.Equal("P", Text(read, "WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID"));
        }

        [Fact]
        public void ChangeActivityStateToCompletedRaisesPercentDoneAndStartsTheSuccessor()
        {
            XmlDocument process = CreateProject("P", false);
            string processID = Text(process, "WORKFLOWPROCESS/WORKFLOWPROCESSID");

            // The process is activated before A is completed.
            Assert.Null(pmi.ChangeProcessState(Convert.ToUInt64(processID), "Active", false, false));
            Assert.Null(pmi.ChangeActivityState(Convert.ToUInt64(ActivityID(process, "A")), "Completed", false, false));

            XmlDocument read = GetProcess(processID, "<ASSOCIATION><PROCESS_ACTIVITY Type='RELATION'><ACTIVITYNAME/><STATUS/></PROCESS_ACTIVITY></ASSOCIATION>");
            // 33 matches A's 480 minutes out of the process's 1440, one third, rather than one of
            // two activities.
            Assert.Equal("33", Text(read, "WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PERCENTDONE"));
            Assert.Equal("Active", Text(read, "WORKFLOWPROCESS/STATUS"));
            // Completing A starts its successor B.
            Assert.Equal("Active", Text(read, "WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='B']/STATUS"));
        }

        [Fact]
        public void CalculateTimeLineFromALaterDayStartsAThenAndBWhenAIsDue_AndTheProcessKeepsItsStart()
        {
            // The process starts on a Monday at 9:00.
            XmlDocument process = CreateProject("P", false, "<WORKFLOWPROCESS><STARTDATE><YEAR>2024</YEAR><MONTH>3</MONTH><DAY>4</DAY><HOUR>9</HOUR><MINUTE>0</MINUTE><SECOND>0</SECOND></STARTDATE></WORKFLOWPROCESS>");
            string processID = Text(process, "WORKFLOWPROCESS/WORKFLOWPROCESSID");
            string timeLineXML = "<WORKFLOWPROCESS/>", totalDuration = null;
            DateTime dueDate = default(DateTime);

            // Re-timing starts on Tuesday; the caller's XML is left as it is.
            Assert.Null(pmi.CalculateTimeLine_Ex(processID, new DateTime(2024, 3, 5), null, ref timeLineXML, ref totalDuration, ref dueDate));

            XmlDocument read = GetProcess(processID, "<ASSOCIATION><PROCESS_ACTIVITY Type='RELATION'><ACTIVITYNAME/><STARTDATE/><DUEDATE/></PROCESS_ACTIVITY></ASSOCIATION>");
            DateTime aDue = ALCommon.XmlToDateTime(read.SelectSingleNode("//ACTIVITY[ACTIVITYNAME='A']/DUEDATE"));
            DateTime bStart = ALCommon.XmlToDateTime(read.SelectSingleNode("//ACTIVITY[ACTIVITYNAME='B']/STARTDATE"));
            DateTime bDue = ALCommon.XmlToDateTime(read.SelectSingleNode("//ACTIVITY[ACTIVITYNAME='B']/DUEDATE"));
            // A's 480 minutes run from Tuesday to 17:00 that day. B's 960 minutes then fill
            // Wednesday and Thursday up to 17:00, which fits working days of 9:00 to 17:00.
            Assert.Equal(new DateTime(2024, 3, 5, 17, 0, 0), aDue);
            Assert.Equal(aDue, bStart);
            Assert.Equal(new DateTime(2024, 3, 7, 17, 0, 0), bDue);
            Assert.Equal(bDue, dueDate);
            Assert.Equal(bDue, ALCommon.XmlToDateTime(read.SelectSingleNode("WORKFLOWPROCESS/DUEDATE")));
            Assert.Equal(new DateTime(2024, 3, 4, 9, 0, 0), ALCommon.XmlToDateTime(read.SelectSingleNode("WORKFLOWPROCESS/STARTDATE")));
            // 1920 is four working days of 480 minutes, from the kept Monday 9:00 start to B's
            // Thursday 17:00 due time.
            Assert.Equal("1920", totalDuration);
            Assert.Equal("<WORKFLOWPROCESS/>", timeLineXML);
        }

        [Fact]
        public void DefinitionsAreFoundByPackageNameAndProcessID()
        {
            string packageXML = null, definitionXML;

            // The lower-case name still finds the package stored as "PROJECT PACKAGE".
            Assert.Null(pmi.GetPackageDefinitionByName("project package", ref packageXML));
            XmlDocument package = Load(packageXML);
            Assert.Equal("10", Text(package, "PACKAGEDEFINITION/PACKAGE/PACKAGEDEFINITIONID"));
            // The package gives all three processes, P, Q and R.
            Assert.Equal(3, package.SelectNodes("PACKAGEDEFINITION/PACKAGE/PACKAGE_PROCESS/WORKFLOWPROCESS").Count);
            Assert.Equal("P", Text(package, "//WORKFLOWPROCESS[WORKFLOWPROCESSID='Q']/PROCESS_ACTIVITY/ACTIVITY/ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/PROCESSREFID"));

            Assert.Null(pmi.GetProcessDefinitionByID(10, "Q", out definitionXML));
            Assert.Equal("P", Text(Load(definitionXML), "WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/PROCESSREFID"));
        }

        [Fact]
        public void CreateMediaProcessorJobHandsTheMediaDocumentsToTheMediaProcessor()
        {
            XmlDocument process = CreateProject("P", false);
            string processID = Text(process, "WORKFLOWPROCESS/WORKFLOWPROCESSID");
            string update = "<ACTIVITY><ACTIVITYID>" + ActivityID(process, "A") + "</ACTIVITYID><ACTIVITY_DIGITALASSET TYPE='RELATION'>"
                + "<DIGITALASSET><FILENAME>teaser.mp4</FILENAME></DIGITALASSET><DIGITALASSET><FILENAME>brief.doc</FILENAME></DIGITALASSET></ACTIVITY_DIGITALASSET></ACTIVITY>";
            string queue = Path.Combine(fixture.InstallationDir, "T1", "MediaProcessor");

            Assert.Null(pmi.UpdateActivity(false, false, false, ref update));
            // Files already in the queue are counted so the check below needs exactly one new job.
            int before = Directory.Exists(queue) ? Directory.GetFiles(queue).Length : 0;
            Assert.Null(pmi.CreateMediaProcessorJob(processID));

            string[] jobs = Directory.GetFiles(queue, "*.xml");
            Assert.Equal(before + 1, jobs.Length);
            // Job files are sorted by name, and the last one is taken as the job just written.
            Array.Sort(jobs);
            XmlDocument job = new XmlDocument();
            job.Load(jobs[jobs.Length - 1]);
            Assert.Equal(processID, Text(job, "MEDIAPROCESSORJOB/WORKFLOWPROCESSID"));
            Assert.Equal("teaser.mp4", Text(job, "MEDIAPROCESSORJOB/DIGITALASSETCOLLECTION/DIGITALASSET/FILENAME"));
            // Only the MP4 asset is handed on, even though the tenant setting spells the extension
            // in upper case.
            Assert.Equal(1, job.SelectNodes("MEDIAPROCESSORJOB/DIGITALASSETCOLLECTION/DIGITALASSET").Count);
        }

        [Fact]
        public void UnknownProcessOrDefinitionGivesItsErrorCode()
        {
            string outputXML = null, inputXML = "<WORKFLOWPROCESS/>";

            // On failure, the return value is the error document and outputXML stays null.
            Assert.Equal("PROCESS_NOT_FOUND", Text(Load(pmi.GetProcess(987654321, null, null, ref outputXML)), "ERROR/ERRORCODE"));
            Assert.Null(outputXML);
            Assert.Equal("PROCESSDEFINITION_NOT_FOUND", Text(Load(pmi.CreateProcess("10", "NONE", false, false, "Marketing Workbench", ref inputXML)), "ERROR/ERRORCODE"));
            // A failed create leaves the caller's request XML untouched.
            Assert.Equal("<WORKFLOWPROCESS/>", inputXML);
        }

        [Fact]
        public void SubFlowIsCreatedWithTheActivityStartDate()
        {
            string inputXML = "<WORKFLOWPROCESS><STARTDATE><YEAR>2024</YEAR><MONTH>3</MONTH><DAY>4</DAY><HOUR>9</HOUR><MINUTE>0</MINUTE><SECOND>0</SECOND></STARTDATE></WORKFLOWPROCESS>";
            // With childInstantiation true, Q's activity S gets its sub-flow P created as a
            // process of its own.
            Assert.Null(pmi.CreateProcess("10", "Q", true, false, "Marketing Workbench", ref inputXML));

            string subFlowID = Text(Load(inputXML), "WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID");
            XmlDocument subFlow = GetProcess(subFlowID, "<ASSOCIATION><PROCESS_ACTIVITY Type='RELATION'><ACTIVITYNAME/></PROCESS_ACTIVITY></ASSOCIATION>");
            // The sub-flow takes the Monday 9:00 start that S was created with, and it has P's two
            // activities.
            Assert.Equal(new DateTime(2024, 3, 4, 9, 0, 0), ALCommon.XmlToDateTime(subFlow.SelectSingleNode("WORKFLOWPROCESS/STARTDATE")));
            Assert.Equal(2, subFlow.SelectNodes("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY").Count);
        }

        [Fact]
        public void GroupOfTwoUsersGivesAPerformerButNoContributor()
        {
            XmlDocument process = CreateProject("R", false);
            XmlNode activity = process.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY");

            // Group 9 appears as PERFORMERTYPE_SELECTEDGROUP rather than the PERFORMERTYPE_GROUP
            // that A's performer gets.
            Assert.Equal("9", Text(activity, "ACTIVITY_PERFORMERTYPE/PERFORMERTYPE/PERFORMERTYPE_SELECTEDGROUP"));
            Assert.Null(activity.SelectSingleNode("ACTIVITY_CONTRIBUTOR"));
        }

        [Fact]
        public void PerformerRelationsOfTheRequestAreKeptAsTheyAre()
        {
            // A relation's text with braces in it is XML, not a format string.
            XmlDocument process = CreateProject("P", false, "<WORKFLOWPROCESS><PROCESS_ACTIVITY><ACTIVITY><ACTIVITYDEFINITIONID>A</ACTIVITYDEFINITIONID>"
                + "<ACTIVITY_PERFORMERTYPE><PERFORMERTYPE ResourceDefinitionID='7'><PERFORMERTYPE_GROUP TYPE='RELATION'>7</PERFORMERTYPE_GROUP>"
                + "<PERFORMERTYPE_NOTE TYPE='RELATION'><NOTE><TEXT>Use the {brand} kit</TEXT></NOTE></PERFORMERTYPE_NOTE></PERFORMERTYPE></ACTIVITY_PERFORMERTYPE>"
                + "</ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS>");
            XmlNode performer = process.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='A']/ACTIVITY_PERFORMERTYPE/PERFORMERTYPE");

            Assert.Equal("7", Text(performer, "PERFORMERTYPE_GROUP"));
            XmlDocument notes = new XmlDocument();
            notes.Load(Path.Combine(fixture.InstallationDir, "T1", "Data", "NOTE.xml"));
            // The note relation holds a NOTEID, and the stored note keeps its braces literally.
            Assert.Equal("Use the {brand} kit", Text(notes, "NOTECOLLECTION/NOTE[NOTEID='" + Text(performer, "PERFORMERTYPE_NOTE") + "']/TEXT"));
        }

        [Fact]
        public void DueDateSkipsTheNightAndTheWeekend()
        {
            DateTime dueDate = default(DateTime);
            // One day's minutes added from Friday 15:00 reach Monday 15:00: two hours on Friday
            // and six on Monday make up the eight working hours, with the night and the weekend
            // skipped.
            Assert.Null(pmi.GetDueDate(new DateTime(2024, 3, 8, 15, 0, 0), pmi.ConvertDaysToMinutes(1).ToString(), ref dueDate));
            Assert.Equal(new DateTime(2024, 3, 11, 15, 0, 0), dueDate);
            // A duration that isn't a number gives back an error instead of a due date.
            Assert.NotNull(pmi.GetDueDate(new DateTime(2024, 3, 8, 15, 0, 0), "eight hours", ref dueDate));
        }
    }
}
