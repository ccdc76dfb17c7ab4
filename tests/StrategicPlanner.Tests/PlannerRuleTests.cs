/*
 * Checks the rules under the planner jobs: fiscal year labelling, dependent status lists, the cost
 * centre filter, currency conversion and bulk update validation. Configuration(previousYear) loads
 * the installed SolutionConfiguration.xml fresh each time and overrides FISCALMONTHFORPREVIOUSYEAR
 * in memory only, so the file on disk keeps its value. Like the installation tests, every instance
 * resets the shared fixture first.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Solutions.Facade.StrategicPlannerFacade;
using Xunit;

namespace StrategicPlanner.Tests
{
    /// <summary>
    /// The rules and error paths the planner jobs rest on.
    /// </summary>
    [Collection("Planner")]
    public class PlannerRuleTests
    {
        private readonly PlannerFixture fixture;

        public PlannerRuleTests(PlannerFixture fixture)
        {
            this.fixture = fixture;
            fixture.Reset();
        }

        private static StrategicPlanner_Helper Helper()
        {
            return new StrategicPlanner_Helper(PlannerFixture.SessionID, PlannerFixture.UserID, PlannerFixture.Tenant, PlannerFixture.Language, PlannerFixture.Solution);
        }

        /// <summary>
        /// Shared by the fiscal year tests and the cost centre filter, so both read the same
        /// installed configuration.
        /// </summary>
        private string ConfigurationPath
        {
            get { return fixture.FullPath(@"T1\StrategicPlanner\Configuration\XML\SolutionConfiguration.xml"); }
        }

        private XPathNavigator Configuration(string previousYear)
        {
            XmlDocument configuration = new XmlDocument();
            configuration.Load(ConfigurationPath);
            // Changed only in the loaded document; a configuration without this node makes
            // SelectSingleNode return null and this line throw.
            configuration.SelectSingleNode("SolutionConfiguration/FISCALMONTHFORPREVIOUSYEAR").InnerText = previousYear;
            return configuration.CreateNavigator();
        }

        /// <summary>
        /// Worked cases on day 10: YES in May 2023 labels 2024, NO in May 2023 stays 2023, and YES
        /// in March 2024 gives 2024.
        /// </summary>
        [Theory]
        [InlineData("YES", 2023, 5, "2024")]
        [InlineData("NO", 2023, 5, "2023")]
        [InlineData("YES", 2024, 3, "2024")]
        public void FiscalYear_LabelFollowsThePreviousYearSetting(string previousYear, int year, int month, string expected)
        {
            Assert.Equal(expected, Helper().CalculateFisalYear_Year(Configuration(previousYear), new DateTime(year, month, 10)));
        }

        [Fact]
        public void FiscalYear_ForecastPeriodCoveringTheDateWins()
        {
            // One period spans all of 2023; its end date lists its parts in a different order from
            // the start date.
            fixture.WriteStore("FORECASTPERIODS", "<FORECASTPERIODSCOLLECTION><FORECASTPERIODS><FORECASTPERIODSID>1</FORECASTPERIODSID><PERIODNUMBER>1</PERIODNUMBER>"
                + "<STARTDATE><DAY>1</DAY><MONTH>1</MONTH><YEAR>2023</YEAR></STARTDATE><ENDDATE><YEAR>2023</YEAR><MONTH>12</MONTH><DAY>31</DAY></ENDDATE></FORECASTPERIODS></FORECASTPERIODSCOLLECTION>");
            // The configuration links that period to fiscal year 2030.
            fixture.WriteStore("FORECASTCONFIGURATION", "<FORECASTCONFIGURATIONCOLLECTION><FORECASTCONFIGURATION><FORECASTCONFIGURATIONID>1</FORECASTCONFIGURATIONID><FISCALYEAR>2030</FISCALYEAR>"
                + "<DURATIONTYPE>PERIOD</DURATIONTYPE><FORECASTCONFIGURATION_FORECASTPERIODS TYPE='RELATION' OBJECT='FORECASTPERIODS'>1</FORECASTCONFIGURATION_FORECASTPERIODS>"
                + "</FORECASTCONFIGURATION></FORECASTCONFIGURATIONCOLLECTION>");

            // 10 May 2023 falls inside the stored period, so the label is 2030 rather than the
            // 2024 that the YES setting gives without it.
            Assert.Equal("2030", Helper().CalculateFisalYear_Year(Configuration("YES"), new DateTime(2023, 5, 10)));
        }

        [Theory]
        [InlineData("<Value>Approved</Value>", "Approved Closed")]
        [InlineData("", "")]
        public void ActivityStatus_InEdit_OffersTheStatusesConfiguredForTheCurrentOne(string current, string expected)
        {
            // The form has one Planned item and, depending on the case, a current Approved value
            // or none.
            string form = "<Form><Field Name='MARKETINGACTIVITY_STATUS'>" + current + "<Item><Value>Planned</Value></Item></Field></Form>";

            Helper().DisplayDependentStatusInfo(ref form, "ACTIVITY", "EDIT", "0");

            // With Approved current, the items become Approved and Closed; with no current value,
            // no items remain.
            Assert.Equal(expected, string.Join(" ", new XPathDocument(new System.IO.StringReader(form)).CreateNavigator().Select("Form/Field/Item/Value").Cast<XPathNavigator>().Select(x => x.Value)));
        }

        [Fact]
        public void CostCentreFilter_CarriesTheIDAsValueAndTheNameForDisplay()
        {
            // The name is stored escaped, so the filter must carry "North & East" after parsing.
            fixture.WriteStore("COSTCENTERS", "<COSTCENTERSCOLLECTION><COSTCENTERS><COSTCENTERSID>31</COSTCENTERSID><NAME>North &amp; East</NAME></COSTCENTERS></COSTCENTERSCOLLECTION>");

            // The result is turned into a string and parsed again, checking that it is well-formed
            // XML.
            string filter = Helper().FetchUserAssociatedItems("COSTCENTER", false, "", ConfigurationPath).ToString();

            XmlDocument values = new XmlDocument();
            values.LoadXml(filter);
            Assert.Equal("31", values.SelectSingleNode("FilterValueList/FilterValue/Value").InnerText);
            Assert.Equal("North & East", values.SelectSingleNode("FilterValueList/FilterValue/DisplayValue").InnerText);
        }

        [Fact]
        public void Currency_WithoutARate_LeavesTheAmount()
        {
            double amount = 100;

            // With no USD to JPY rate in the reset store, the amount stays at 100.
            Helper().CalculateOverspentAmount("USD", "JPY", ref amount);

            Assert.Equal(100, amount);
        }
        [Fact]
        public void BulkUpdate_WithForecastOverBudget_WarnsAndIsNotApplied()
        {
            string plan = "<PLAN><TITLE>Launch</TITLE><ALLOCATEDAMOUNT>1000</ALLOCATEDAMOUNT></PLAN>";
            Assert.Null(new PlanFacade(PlannerFixture.SessionID, PlannerFixture.UserID, PlannerFixture.Tenant, PlannerFixture.Language).CreatePlan(ref plan));
            string planID = new XPathDocument(new System.IO.StringReader(plan)).CreateNavigator().SelectSingleNode("PLAN/PLANID").Value;
            BulkUpdatesFacade bulkUpdates = new BulkUpdatesFacade(PlannerFixture.SessionID, PlannerFixture.UserID, PlannerFixture.Tenant, PlannerFixture.Language);
            string sandbox;
            // Opens a bottom-up sandbox for the plan and returns its SANDBOXID.
            Assert.Null(bulkUpdates.EditBottomUpForPlan("<CONFIGURATION/>", "<PARAM><PLANID>" + planID + "</PLANID></PARAM>", out sandbox));
            string sandboxID = new XPathDocument(new System.IO.StringReader(sandbox)).CreateNavigator().SelectSingleNode("SANDBOX/SANDBOXID").Value;
            // The sandbox cuts the allocation to 900 while forecasting 950, so the forecast is
            // over budget.
            fixture.Write(@"T1\sandbox.xml", "<PLAN><PLANID>" + planID + "</PLANID><ALLOCATEDAMOUNT>900</ALLOCATEDAMOUNT><FORECASTEDAMOUNT>950</FORECASTEDAMOUNT></PLAN>");

            // Validation runs without blocking this call, so its outcome is polled below.
            bulkUpdates.ValidateAndApplyBulkChanges(sandboxID, "Reallocation", "", fixture.FullPath(@"T1\sandbox.xml"), "<CONFIGURATION/>", "", "", PlannerFixture.UserID);

            SP_ProceassingStatusClass status = default(SP_ProceassingStatusClass);
            // Polls up to 300 times at 100 ms, about 30 seconds, and stops once validation reports
            // complete.
            for (int wait = 0; wait < 300 && !status.bValidationComplete; wait++)
            {
                System.Threading.Thread.Sleep(100);
                // Reading the status can throw these exceptions while validation is still running;
                // they are ignored and the next poll retries.
                try { status = bulkUpdates.GetStatus(sandboxID); } catch (System.IO.IOException) { } catch (InvalidOperationException) { }
            }
            Assert.True(status.strValidationStatus == "COMPLETEDWITHEWARNING", status.strErrorXML);
            Assert.True(status.ReturnValue[0].obj_BFRValidateError.ForecastedMoreThanBudgetedWarning);
            // Only a warning was raised, yet the allocation stays 1000, so the 900 from the
            // sandbox was not applied.
            Assert.Equal("1000", fixture.ReadStore("PLAN").SelectSingleNode("//PLAN/ALLOCATEDAMOUNT").InnerText);
        }
    }
}
