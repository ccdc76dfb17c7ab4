/*
 * Runs planner jobs against the sample installation that the shared PlannerFixture provides. Each
 * test builds its records through the facades or writes them into the fixture's store, then calls
 * one StrategicPlanner_Helper or facade job. It checks the outcome with XPath over the returned
 * XML, or by reading back the store or the configuration files the job writes. Every test class
 * instance resets the fixture first, so no data carries over from an earlier test.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.StrategicPlannerFacade;
using Xunit;
using static StrategicPlanner.Tests.PlannerFixture;

namespace StrategicPlanner.Tests
{
    /// <summary>
    /// Planner jobs that rest on the sample installation: the invoice budget setting, the activity access search
    /// templates, named-hierarchy display texts, the region tree, resource labels, the periodwise grid template, batch role
    /// updates, measurement search, forecast check messages, the version configuration, activity paths in notices and the
    /// status search filter.
    /// </summary>
    [Collection("Planner")]
    public class PlannerInstallationTests
    {
        /// <summary>
        /// Shared across the "Planner" collection; tests use it to seed the store, read it back and
        /// resolve installation file paths.
        /// </summary>
        private readonly PlannerFixture fixture;

        public PlannerInstallationTests(PlannerFixture fixture)
        {
            this.fixture = fixture;
            // xUnit makes a new instance for every test, so this reset runs before each one and
            // clears rows that earlier WriteStore or create calls left behind.
            fixture.Reset();
        }

        /// <summary>
        /// Each call builds a fresh helper from the fixture's static session values, so no helper
        /// state carries from one call to the next.
        /// </summary>
        private static StrategicPlanner_Helper Helper()
        {
            return new StrategicPlanner_Helper(SessionID, UserID, Tenant, Language, Solution);
        }

        /// <summary>
        /// Parses the XML at once, but node values are read lazily when the assertion enumerates
        /// them. They come back in document order, which the sequence assertions rely on.
        /// </summary>
        private static IEnumerable<string> Values(string xml, string xpath)
        {
            return new XPathDocument(new System.IO.StringReader(xml)).CreateNavigator().Select(xpath).Cast<XPathNavigator>().Select(x => x.Value);
        }

        [Fact]
        public void Invoice_UpdateIsCheckedAgainstTheActivityAvailable()
        {
            // The invoice below is related to this activity, so every paid amount on it is checked
            // against what this activity has available.
            string activityID = PlannerTests.CreateActivity("Events", "PLAN_MARKETINGACTIVITIES", PlannerTests.CreatePlan("Launch", "1000"), "500", "500");
            InvoiceFacade invoices = new InvoiceFacade(SessionID, UserID, Tenant, Language, Solution);
            string invoice = "<INVOICE><INVOICE_LIST TYPE='RELATION' OBJECT='MARKETINGACTIVITY'>" + activityID + "</INVOICE_LIST><PAIDAMOUNT><AMOUNT>100</AMOUNT></PAIDAMOUNT></INVOICE>";
            // A null return means success; the created invoice XML, now holding its INVOICEID, is
            // written back into the ref string.
            Assert.Null(invoices.CreateInvoice(ref invoice));
            // The ID prefix is shared by both updates, so the two updates differ only in the paid
            // amount.
            string id = "<INVOICE><INVOICEID>" + Values(invoice, "//INVOICEID").Single() + "</INVOICEID><PAIDAMOUNT><AMOUNT>";
            string raised = id + "400</AMOUNT></PAIDAMOUNT></INVOICE>";
            string tooMuch = id + "950</AMOUNT></PAIDAMOUNT></INVOICE>";

            // Raising 100 to 400 passes. The 950 update is refused with UNSPENT_NEGATIVE_AMOUNT,
            // and the stored amount must still read 400, so the failed update changed nothing.
            Assert.Null(invoices.UpdateInvoice(ref raised));
            Assert.Equal("UNSPENT_NEGATIVE_AMOUNT", Values(invoices.UpdateInvoice(ref tooMuch), "//CODE").Single());
            Assert.Equal("400", fixture.ReadStore("INVOICE").SelectSingleNode("//PAIDAMOUNT/AMOUNT").InnerText);
        }

        [Fact]
        public void ActivityAccess_OwnerHasItsRolesAndAReaderOfAnotherActivityNone()
        {
            MarketingActivityFacade activities = new MarketingActivityFacade(SessionID, UserID, Tenant, Language);
            // User 42 owns both activities; user 43 is a reader only on the second one.
            string owned = "<MARKETINGACTIVITY><NAME>Events</NAME><MARKETING_ACTIVITY_OWNER TYPE='RELATION' OBJECT='USER'>42</MARKETING_ACTIVITY_OWNER></MARKETINGACTIVITY>";
            string read = "<MARKETINGACTIVITY><NAME>Print</NAME><MARKETING_ACTIVITY_OWNER TYPE='RELATION' OBJECT='USER'>42</MARKETING_ACTIVITY_OWNER>"
                + "<MARKETING_ACTIVITY_READERS TYPE='RELATION' OBJECT='USER'>43</MARKETING_ACTIVITY_READERS></MARKETINGACTIVITY>";
            Assert.Null(activities.CreateMarketingActivity(ref owned));
            Assert.Null(activities.CreateMarketingActivity(ref read));
            string ownedID = Values(owned, "//MARKETINGACTIVITYID").Single(), readID = Values(read, "//MARKETINGACTIVITYID").Single();
            string[] relations = { "MARKETING_ACTIVITY_OWNER", "MARKETING_ACTIVITY_READERS" };
            List<string> readerRoles = new List<string>(), ownerRoles = new List<string>();

            // The helper fills the list with the relations from the array that link the user to
            // the activity. 43 has none on the owned activity, and 42 has only the owner relation.
            Assert.Null(Helper().CheckAcessForActivity(ownedID, "43", relations, ref readerRoles));
            Assert.Null(Helper().CheckAcessForActivity(ownedID, "42", relations, ref ownerRoles));

            Assert.Empty(readerRoles);
            Assert.Equal(new[] { "MARKETING_ACTIVITY_OWNER" }, ownerRoles);
            // Owner gets write, reader gets read, and a user with no relation to the activity gets
            // no access.
            Assert.Equal(StrategicPlanner_Helper.USERACCESS.WRITE_ACCESS, Helper().ValidateAcessForMarketingActivity_RestfulAPI(readID, "42"));
            Assert.Equal(StrategicPlanner_Helper.USERACCESS.READ_ACCESS, Helper().ValidateAcessForMarketingActivity_RestfulAPI(readID, "43"));
            Assert.Equal(StrategicPlanner_Helper.USERACCESS.NO_ACCESS, Helper().ValidateAcessForMarketingActivity_RestfulAPI(ownedID, "43"));
        }

        [Fact]
        public void ActivityAccess_ToAnActivityThatIsNotStoredIsNone()
        {
            // An ID that was never created answers NO_ACCESS rather than an error.
            Assert.Equal(StrategicPlanner_Helper.USERACCESS.NO_ACCESS, Helper().ValidateAcessForMarketingActivity_RestfulAPI("999", "42"));
        }

        [Fact]
        public void NamedHierarchyValues_CarryTheirDisplayTexts()
        {
            // Two PLANSTATUS values, each with its own display text ID, written straight into the
            // store.
            fixture.WriteStore("NAMEDHIERARCHY", "<NAMEDHIERARCHYCOLLECTION><NAMEDHIERARCHY><NAMEDHIERARCHYID>21</NAMEDHIERARCHYID><NAME>Open</NAME><DISPLAYTEXTID>SP_Open</DISPLAYTEXTID>"
                + "<HIERARCHYNAME>PLANSTATUS</HIERARCHYNAME></NAMEDHIERARCHY><NAMEDHIERARCHY><NAMEDHIERARCHYID>22</NAMEDHIERARCHYID><NAME>Closed</NAME>"
                + "<DISPLAYTEXTID>SP_Closed</DISPLAYTEXTID><HIERARCHYNAME>PLANSTATUS</HIERARCHYNAME></NAMEDHIERARCHY></NAMEDHIERARCHYCOLLECTION>");

            // The helper returns sibling FilterValue elements with no single root, so they are
            // wrapped to make a parseable document.
            string values = "<L>" + Helper().GetNamedHierarchyValue("PLANSTATUS", "PREDEFINEDSEARCH") + "</L>";

            Assert.Equal(new[] { "Open", "Closed" }, Values(values, "L/FilterValue/Value"));
            Assert.Equal(new[] { "SP_Open", "SP_Closed" }, Values(values, "L/FilterValue/@DisplayTextID"));
        }

        [Fact]
        public void RegionHierarchy_TreeConfigurationGivesRegionsWithTheirSubregions()
        {
            // Europe (1) names France (2) as a subregion, and France points back through
            // PARENTREGIONID.
            fixture.WriteStore("REGION", "<REGIONCOLLECTION><REGION><REGIONID>1</REGIONID><NAME>Europe</NAME><REGION_SUBREGION TYPE='RELATION' OBJECT='REGION'>2</REGION_SUBREGION>"
                + "</REGION><REGION><REGIONID>2</REGIONID><NAME>France</NAME><PARENTREGIONID>1</PARENTREGIONID></REGION></REGIONCOLLECTION>");
            // regions and nodes start null because the calls fill them through ref.
            string tree, regions = null, nodes = null;

            // Each step feeds the next: the tree configuration for "Regions" drives the data
            // fetch, and both are merged into the TREE node XML.
            Assert.Null(new PlanFacade(SessionID, UserID, Tenant, Language).GetRegionHierarchy(Solution, "Regions", out tree));
            Assert.Null(new SearchConfiguration(SessionID, UserID, Tenant, Language).GetHierarchialData(tree, ref regions));
            new TreeFacade(SessionID, UserID, Tenant, Language).PrepareTreeXml(tree, regions, ref nodes);

            // France must appear as a child node under Europe, not as a separate root.
            Assert.Equal(new[] { "France" }, Values(nodes, "TREE/TreeNodes/TreeNode[@Text='Europe']/TreeNode/@Text"));
        }

        [Fact]
        public void Labels_QuarterCaptionsAndTotalRowsShowTheirResourceText()
        {
            ForecastConfigurationFacade forecasts = new ForecastConfigurationFacade(SessionID, UserID, Tenant, Language, Solution);
            string costCentres = null;

            // The return value is ignored; only the ref output is checked.
            Helper().GetTotalCostCenter(ref costCentres);

            // Each quarter key must resolve to exactly that caption, e.g. "Q3" stays "Q3".
            Assert.Equal(new[] { "Q1", "Q2", "Q3", "Q4" }, new[] { "Q1", "Q2", "Q3", "Q4" }.Select(quarter => forecasts.GetForecastPeriodNameOrMonthName(0, "QUARTERLY", "", "", quarter, "")));
            Assert.Equal("Total", Values(costCentres, "COSTCENTERS/NAME").Single());
        }

        [Fact]
        public void ForecastConfiguration_PeriodwiseWritesAGridColumnPerPeriod()
        {
            StringBuilder periods = new StringBuilder();
            // Builds six periods: number n gets abbreviation "Pn" and name "Period n".
            for (int number = 1; number <= 6; number++)
            {
                periods.AppendFormat("<FORECASTPERIODS><PERIODNUMBER>{0}</PERIODNUMBER><PERIODABBREVIATION>P{0}</PERIODABBREVIATION><PERIODNAME>Period {0}</PERIODNAME></FORECASTPERIODS>", number);
            }
            ForecastConfigurationFacade forecasts = new ForecastConfigurationFacade(SessionID, UserID, Tenant, Language, Solution);

            // Only the second activity level uses PERIODWISE; the grid file checked below is named
            // for FISCALYEAR 2025.
            Assert.Null(forecasts.CreateUpdateConfigurationXMLs("<FORECASTCONFIGURATION><FISCALYEAR>2025</FISCALYEAR><PLANFORECASTDURATION>QUARTERLY</PLANFORECASTDURATION>"
                + "<MALEVEL1FORECASTDURATION>MONTHLY</MALEVEL1FORECASTDURATION><MALEVEL2FORECASTDURATION>PERIODWISE</MALEVEL2FORECASTDURATION>"
                + "<FORECASTCONFIGURATION_FORECASTPERIODS>" + periods + "</FORECASTCONFIGURATION_FORECASTPERIODS></FORECASTCONFIGURATION>"));

            string grid = System.IO.File.ReadAllText(fixture.FullPath(@"T1\StrategicPlanner\Configuration\XML\RCForecastPeriodwiseGridConfig_Activity_Edit_2025.xml"));
            // One HOURSP header column per period, whose display text is the period name: HOURSP1
            // shows "Period 1" up to HOURSP6 with "Period 6".
            Assert.Equal(Enumerable.Range(1, 6).Select(number => "Period " + number), Values(grid, "gridconfiguration/header/headercolumn[starts-with(@name,'HOURSP')]/@displaytextid"));
            // Each period data field carries a C and an R column; for period 6 these are $HOURSP6C
            // and $HOURSP6R.
            Assert.Equal(new[] { "$HOURSP6C", "$HOURSP6R" }, Values(grid, "gridconfiguration/levels/level/datafield[@name='HOURSP6']/data/leveldatacolumn/@value"));
            // After the period columns are added, the TOTAL column sits at order 9.
            Assert.Equal(new[] { "9" }, Values(grid, "gridconfiguration/header/headercolumn[@name='TOTAL']/@order"));
        }

        [Fact]
        public void UserRolesBatchUpdates_GivesEachBuiltUserTheRoleOnItsActivities()
        {
            string activity = "<MARKETINGACTIVITY><NAME>Events</NAME><MARKETING_ACTIVITY_OWNER TYPE='RELATION' OBJECT='USER'>42</MARKETING_ACTIVITY_OWNER></MARKETINGACTIVITY>";
            Assert.Null(new MarketingActivityFacade(SessionID, UserID, Tenant, Language).CreateMarketingActivity(ref activity));
            string activityID = Values(activity, "//MARKETINGACTIVITYID").Single(), audit = null;
            // The table pairs user 303 with the new activity, and the builder turns it into the
            // user XML for the ADD_MA_READER role.
            string users = Helper().CreateUserID_MAIDs_SearchXMLForAddUsers_SelectedLevels(new Hashtable { { "303", activityID } },
                "<USERCOLLECTION><USER><USERID>303</USERID></USER></USERCOLLECTION>", "ADD_MA_READER", null);

            // A null return means the batch succeeded; the audit output is filled through ref but
            // not checked.
            Assert.Null(Helper().UserRolesBatchUpdates(users, activityID, 1, "ADD_MA_READER", null, null, ref audit, null));

            // The batch took effect: 303 now reads the activity although it was never listed on it
            // at creation.
            Assert.Equal(StrategicPlanner_Helper.USERACCESS.READ_ACCESS, Helper().ValidateAcessForMarketingActivity_RestfulAPI(activityID, "303"));
        }

        [Fact]
        public void Measurements_AreFoundThroughTheShippedSearch()
        {
            // result starts null and is filled through ref by the search call below.
            string type = "<MEASUREMENTTYPE><NAME>Visitors</NAME></MEASUREMENTTYPE>", result = null;
            Assert.Null(new MetricsFacade(SessionID, UserID, Tenant, Language).CreateMeasurementType(ref type));

            // The search finds the type created just before, so it reads live store data.
            Assert.Null(Helper().GetMeasurements("ALL", "1", ref result));

            Assert.Equal(new[] { "Visitors" }, Values(result, "//MEASUREMENTTYPE/NAME"));
        }

        [Fact]
        public void ForecastCheck_AnswersAReadableMessage()
        {
            bool matching;
            string code;

            // No forecast configuration exists for 2039 in the reset store. The method returns
            // error XML and sets a separate code through the out parameter.
            string error = Helper().IsForecastConfigurationsMatching("2039", out matching, out code);

            // The expected code's spelling is the exact string the helper returns.
            Assert.Equal("ERR_SP_Forecast_CongifNotExists", code);
            Assert.StartsWith("No complete forecast configuration exists", Values(error, "//ERRORMESSAGE").Single());
        }

        [Fact]
        public void VersionConfiguration_TakesTheRelationshipOfANewFacetType()
        {
            // A minimal configuration with one facet type, giving the relationship name to be
            // added.
            XPathNavigator icm = new XPathDocument(new System.IO.StringReader("<CONFIGURATION><FACETTYPES><FACETTYPE><RELATIONSHIPNAME>MARKETINGACTIVITY_EVENTDETAILS</RELATIONSHIPNAME>"
                + "</FACETTYPE></FACETTYPES></CONFIGURATION>")).CreateNavigator().SelectSingleNode("CONFIGURATION");

            // The job rewrites VersionConfiguration.xml on disk, which is read back below.
            Helper().UpdateSolutionConfiguration(icm);

            string version = System.IO.File.ReadAllText(fixture.FullPath(@"T1\StrategicPlanner\Configuration\XML\VersionConfiguration.xml"));
            Assert.Equal(new[] { "MARKETINGACTIVITY_EVENTDETAILS" }, Values(version, "VERSIONCONFIGURATION/ENTITYNAME[@name='MARKETINGACTIVITY']/RELATIONSHIPLIST/RELATIONSHIP/@NAME"));
        }

        [Fact]
        public void AddUsersNotice_ShowsTheActivityPathWithTheSeparator()
        {
            // $ALP$ is the path separator token inside ACTIVITYPATH; the notice must show it as "
            // > ".
            string details = "<MARKETINGACTIVITY><MARKETINGACTIVITYID>7</MARKETINGACTIVITYID><NAME>Harbour parade</NAME><ACTIVITYLEVEL>2</ACTIVITYLEVEL>"
                + "<ACTIVITYPATH>Harbour Festival$ALP$Harbour parade</ACTIVITYPATH><MARKETING_ACTIVITY_READERS TYPE='RELATION'>43</MARKETING_ACTIVITY_READERS></MARKETINGACTIVITY>";

            // The notice is written to the NOTIFICATION store, which the assertion reads.
            Assert.Null(Helper().SendAddUsersNotification(details, "Readers", "Campaign"));

            Assert.Contains("Harbour Festival > Harbour parade", Values(fixture.ReadStore("NOTIFICATION").OuterXml, "//ACTIVITYPATH"));
        }

        [Fact]
        public void RemoveUsersNotice_ShowsTheActivityPathWithTheSeparator()
        {
            // DISASSOCIATE='TRUE' marks the reader as removed, as the remove notice expects.
            string details = "<MARKETINGACTIVITY><MARKETINGACTIVITYID>7</MARKETINGACTIVITYID><NAME>Harbour parade</NAME>"
                + "<ACTIVITYPATH>Harbour Festival$ALP$Harbour parade</ACTIVITYPATH><MARKETING_ACTIVITY_READERS TYPE='RELATION' DISASSOCIATE='TRUE'>43</MARKETING_ACTIVITY_READERS></MARKETINGACTIVITY>";

            Assert.Null(Helper().SendRemoveUsersNotification(details, "Readers", "Campaign"));

            Assert.Contains("Harbour Festival > Harbour parade", Values(fixture.ReadStore("NOTIFICATION").OuterXml, "//ACTIVITYPATH"));
        }

        [Fact]
        public void ActivityStatusFilter_OffersTheStatusesWithTheirDisplayTexts()
        {
            string values = Helper().GetActivityStatusValues(null);

            // "None" comes last and is excluded from the display text check, which covers only the
            // three real statuses.
            Assert.Equal(new[] { "Planned", "Approved", "Closed", "None" }, Values(values, "FilterValueList/FilterValue/Value"));
            Assert.Equal(new[] { "SP_ActivityStatus_Planned", "SP_ActivityStatus_Approved", "SP_ActivityStatus_Closed" },
                Values(values, "FilterValueList/FilterValue[Value!='None']/@DisplayTextID"));
        }
    }
}
