using System;
using System.Xml;
using Welbeza.Solutions.Facade.StrategicPlannerFacade;
using Xunit;

namespace StrategicPlanner.Tests
{
    /// <summary>
    /// The money that commitments take from an activity, and who holds a plan open for bulk update.
    /// </summary>
    [Collection("Planner")]
    public class PlannerBudgetLockTests
    {
        private readonly PlannerFixture fixture;

        public PlannerBudgetLockTests(PlannerFixture fixture)
        {
            this.fixture = fixture;
            fixture.Reset();
        }

        private static T Facade<T>()
        {
            return (T)Activator.CreateInstance(typeof(T), PlannerFixture.SessionID, PlannerFixture.UserID, PlannerFixture.Tenant, PlannerFixture.Language);
        }

        private static string Value(string xml, string xpath)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document.SelectSingleNode(xpath).InnerText;
        }

        private string Available()
        {
            return fixture.ReadStore("FINANCIALSUMMARY").SelectSingleNode("//AVAILABLE/AMOUNT").InnerText;
        }

        [Fact]
        public void Commitments_TakeFromTheAvailableMoneyOfTheirActivity()
        {
            CommitmentFacade commitments = Facade<CommitmentFacade>();
            fixture.WriteStore("FINANCIALSUMMARY", "<FINANCIALSUMMARYCOLLECTION><FINANCIALSUMMARY><FINANCIALSUMMARYID>3</FINANCIALSUMMARYID><AVAILABLE><AMOUNT>750</AMOUNT>"
                + "</AVAILABLE></FINANCIALSUMMARY></FINANCIALSUMMARYCOLLECTION>");
            fixture.WriteStore("MARKETINGACTIVITY", "<MARKETINGACTIVITYCOLLECTION><MARKETINGACTIVITY><MARKETINGACTIVITYID>9</MARKETINGACTIVITYID>"
                + "<MARKETINGACTIVITY_FINANCIALSUMMARY TYPE='RELATION'>3</MARKETINGACTIVITY_FINANCIALSUMMARY></MARKETINGACTIVITY></MARKETINGACTIVITYCOLLECTION>");
            string first = "<COMMITMENT><COMMITMENT_LIST TYPE='RELATION'>9</COMMITMENT_LIST><OUTSTANDINGCOMMITTEDAMOUNT><AMOUNT>300</AMOUNT></OUTSTANDINGCOMMITTEDAMOUNT></COMMITMENT>";
            string second = first.Replace(">300<", ">740<");

            Assert.Null(commitments.CreateCommitment(false, ref first));
            Assert.Equal("UNSPENT_NEGATIVE_AMOUNT", Value(commitments.CreateCommitment(false, ref second), "//CODE"));
            string id = Value(first, "/COMMITMENT/COMMITMENTID");
            string update = "<COMMITMENT><COMMITMENTID>" + id + "</COMMITMENTID><OUTSTANDINGCOMMITTEDAMOUNT><AMOUNT>600</AMOUNT></OUTSTANDINGCOMMITTEDAMOUNT></COMMITMENT>";
            Assert.Null(commitments.UpdateCommitment(ref update));
            Assert.Equal("150", Available());
            Assert.Null(commitments.DeleteCommitment(ulong.Parse(id)));
            Assert.Equal("750", Available());
        }

        [Fact]
        public void SandboxLock_NamesTheUserWhoOpenedTheBulkUpdate()
        {
            string plan = "<PLAN><TITLE>Launch</TITLE></PLAN>", sandbox, userName = null;
            Assert.Null(Facade<PlanFacade>().CreatePlan(ref plan));
            BulkUpdatesFacade bulkUpdates = Facade<BulkUpdatesFacade>();
            Assert.Null(bulkUpdates.EditBottomUpForPlan("<CONFIGURATION/>", "<PARAM><PLANID>" + Value(plan, "/PLAN/PLANID") + "</PLANID></PARAM>", out sandbox));

            Assert.Null(bulkUpdates.GetSandboxLockingDetails(Value(sandbox, "/SANDBOX/SANDBOXID"), ref userName));
            Assert.Equal("Ann Lee", userName);
        }
    }
}
