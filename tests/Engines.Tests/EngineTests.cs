/*
 * Seeds tenant T1's store with three users, two groups, the declared relationships and three
 * marketing events. It then runs the search engine, the search configuration facade and the object
 * manager against that store and checks what they return or write. The search tests wrap SEARCH
 * XML around the shared SESSIONINFO and compare the IDs or names in the output in document order,
 * so they check order as well as membership. The object-manager tests write through Execute and
 * read back through GetHierarchialData. One StoreFixture serves every test of the class, and the
 * writing tests touch only BRIEF, COMMENT and BRIEFTYPE records, which the search tests never
 * read.
 */
using System;
using System.Linq;
using System.Xml;
using Welbeza.Framework;
using Welbeza.Services.Engines;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Tests.Shared;
using Xunit;

namespace Engines.Tests
{
    // An installation folder of its own with tenant T1's entity store, seeded through the store files as
    // EntityStore.cs describes them; the emulated registry points at it.
    public class StoreFixture : TestInstallation
    {
        public StoreFixture() : base("engines-tests")
        {
            // User 3's country is the lower-case "india", so a case-insensitive match on INDIA
            // takes both users 1 and 3, and a case-sensitive one would not.
            WriteStore("USER", "<USERCOLLECTION NEXTID='4'>"
                + "<USER><USERID>1</USERID><FIRSTNAME>Ann</FIRSTNAME><COUNTRY>India</COUNTRY></USER>"
                + "<USER><USERID>2</USERID><FIRSTNAME>Bob</FIRSTNAME><COUNTRY>USA</COUNTRY></USER>"
                + "<USER><USERID>3</USERID><FIRSTNAME>O'Neil</FIRSTNAME><COUNTRY>india</COUNTRY></USER></USERCOLLECTION>");
            // Group 7 holds users 1 and 3, and group 8 holds user 2. Group 8's relation element
            // has no OBJECT attribute, so its target type has to come from the RELATIONSHIPS
            // store.
            WriteStore("GROUP", "<GROUPCOLLECTION>"
                + "<GROUP><GROUPID>7</GROUPID><NAME>Planners</NAME><GROUP_MEMBERUSER TYPE='RELATION' OBJECT='USER'>1</GROUP_MEMBERUSER>"
                + "<GROUP_MEMBERUSER TYPE='RELATION' OBJECT='USER'>3</GROUP_MEMBERUSER></GROUP>"
                + "<GROUP><GROUPID>8</GROUPID><NAME>Buyers</NAME><GROUP_MEMBERUSER TYPE='RELATION'>2</GROUP_MEMBERUSER></GROUP></GROUPCOLLECTION>");
            // BRIEFINITIATOR is declared here for the object-manager round trip, which links a
            // BRIEF to a USER through it.
            WriteStore("RELATIONSHIPS", "<RELATIONSHIPCOLLECTION><RELATIONSHIP NAME='GROUP_MEMBERUSER' FROM='GROUP' OBJECT='USER'/>"
                + "<RELATIONSHIP NAME='BRIEFINITIATOR' FROM='BRIEF' OBJECT='USER'/></RELATIONSHIPCOLLECTION>");
            // Events by ID: 1 Launch starts 5 March 2024 and costs 12.5; 2 Fair starts 25 March
            // and costs 100; 3 Expo starts 2 April and costs 7. The filter and sort expectations
            // below are worked from these values.
            WriteStore("MARKETINGEVENT", "<MARKETINGEVENTCOLLECTION>"
                + Event(1, "Launch", "5", "3", "2024", "12.5") + Event(2, "Fair", "25", "3", "2024", "100")
                + Event(3, "Expo", "2", "4", "2024", "7") + "</MARKETINGEVENTCOLLECTION>");
        }

        private static string Event(int id, string name, string day, string month, string year, string cost)
        {
            // The start date is stored as separate DAY, MONTH and YEAR elements, the shape the
            // date filters compare against.
            return "<MARKETINGEVENT><MARKETINGEVENTID>" + id + "</MARKETINGEVENTID><EVENTNAME>" + name + "</EVENTNAME>"
                + "<EVENTSTARTDATE><DAY>" + day + "</DAY><MONTH>" + month + "</MONTH><YEAR>" + year + "</YEAR></EVENTSTARTDATE>"
                + "<COST>" + cost + "</COST></MARKETINGEVENT>";
        }
    }

    public class EngineTests : IClassFixture<StoreFixture>
    {
        private const string Session = "<SESSIONINFO Language='en-US' TenantName='T1' UserID='1' SessionID='5'/>";

        /// <summary>
        /// xUnit creates the StoreFixture once for the class and passes it in; the store it seeded
        /// is all the tests need from it.
        /// </summary>
        public EngineTests(StoreFixture fixture)
        {
        }

        private static XmlDocument Search(string searchXml)
        {
            string output = null;
            // The parameterless engine takes the tenant from SESSIONINFO, as the dashboard channels call it.
            string error = new WelbezaSearch().GetHierarchialData(searchXml, ref output);
            // A null error string means the search succeeded; the result XML comes back through
            // the ref argument.
            Assert.Null(error);
            XmlDocument result = new XmlDocument();
            result.LoadXml(output);
            return result;
        }

        private static string Ids(XmlDocument result, string xpath)
        {
            // Text of every matching node in document order, joined with commas; an empty string
            // when nothing matches.
            return string.Join(",", result.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.InnerText));
        }

        [Theory]
        [InlineData("<FILTER><FILTERID>1</FILTERID><EXPRESSION>EVENTNAME</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>launch</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE></FILTER>", "1")]
        [InlineData("<FILTER><FILTERID>1</FILTERID><EXPRESSION>EVENTNAME</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>launch</EXPRESSIONVALUE><ISCASESENSITIVE>True</ISCASESENSITIVE></FILTER>", "")]
        [InlineData("<FILTER><FILTERID>1</FILTERID><EXPRESSION>EVENTNAME</EXPRESSION><OPERATOR>NOTEQUALTO</OPERATOR><EXPRESSIONVALUE>Fair</EXPRESSIONVALUE></FILTER>", "1,3")]
        [InlineData("<FILTER><FILTERID>1</FILTERID><EXPRESSION>MARKETINGEVENTID</EXPRESSION><OPERATOR>IN</OPERATOR><EXPRESSIONVALUE>(3, 1)</EXPRESSIONVALUE></FILTER>", "1,3")]
        [InlineData("<FILTER><FILTERID>1</FILTERID><EXPRESSION>EVENTNAME</EXPRESSION><OPERATOR>NOTIN</OPERATOR><EXPRESSIONVALUE>('Fair', 'Expo')</EXPRESSIONVALUE></FILTER>", "1")]
        [InlineData("<FILTER><FILTERID>1</FILTERID><EXPRESSION>EVENTNAME</EXPRESSION><OPERATOR>LIKE</OPERATOR><EXPRESSIONVALUE>%x%</EXPRESSIONVALUE></FILTER>", "3")]
        [InlineData("<FILTER><FILTERID>1</FILTERID><EXPRESSION>COST</EXPRESSION><OPERATOR>GREATERTHANEQUALTO</OPERATOR><EXPRESSIONVALUE>12.5</EXPRESSIONVALUE></FILTER>", "1,2")]
        [InlineData("<FILTER><FILTERID>1</FILTERID><EXPRESSION>EVENTSTARTDATE</EXPRESSION><OPERATOR>LESSTHANEQUALTO</OPERATOR><EXPRESSIONVALUE><VALUE><DAY>25</DAY><MONTH>3</MONTH><YEAR>2024</YEAR></VALUE></EXPRESSIONVALUE></FILTER>", "1,2")]
        [InlineData("<FILTER><FILTERID>1</FILTERID><EXPRESSION>EVENTSTARTDATE</EXPRESSION><OPERATOR>INRANGE</OPERATOR><EXPRESSIONVALUE><VALUE Order='1'><DAY>6</DAY><MONTH>3</MONTH><YEAR>2024</YEAR></VALUE><VALUE Order='2'><DAY>2</DAY><MONTH>4</MONTH><YEAR>2024</YEAR></VALUE></EXPRESSIONVALUE></FILTER>", "2,3")]
        // Filters combined: (1) AND ((2) OR (3)); a filter the combination names but the list lacks sets no condition.
        [InlineData("<FILTER><FILTERID>1</FILTERID><EXPRESSION>COST</EXPRESSION><OPERATOR>LESSTHANEQUALTO</OPERATOR><EXPRESSIONVALUE>50</EXPRESSIONVALUE></FILTER><FILTER><FILTERID>2</FILTERID><EXPRESSION>EVENTNAME</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>Expo</EXPRESSIONVALUE></FILTER><FILTER><FILTERID>3</FILTERID><EXPRESSION>EVENTNAME</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>Fair</EXPRESSIONVALUE></FILTER><FILTERCOMBINATION>((1) AND ((2) OR (3)))</FILTERCOMBINATION>", "3")]
        [InlineData("<FILTER><FILTERID>1</FILTERID><EXPRESSION>COST</EXPRESSION><OPERATOR>LESSTHANEQUALTO</OPERATOR><EXPRESSIONVALUE>50</EXPRESSIONVALUE></FILTER><FILTERCOMBINATION>((1) AND ((2) OR (3))</FILTERCOMBINATION>", "1,3")]
        public void Search_FilterOperatorsAndCombination(string filters, string expectedIDs)
        {
            // Only MARKETINGEVENTID is selected, under the alias ID, which is the element the
            // assertion reads.
            XmlDocument result = Search("<SEARCH><TARGETOBJECT>MARKETINGEVENT</TARGETOBJECT>" + Session
                + "<TARGETENTITY><SELECTLIST><EXPRESSION><FIELDNAME>MARKETINGEVENTID</FIELDNAME><ALIAS>ID</ALIAS></EXPRESSION></SELECTLIST>"
                + "<FILTERLIST>" + filters + "</FILTERLIST></TARGETENTITY></SEARCH>");

            Assert.Equal(expectedIDs, Ids(result, "MARKETINGEVENTCOLLECTION/MARKETINGEVENT/ID"));
        }

        [Fact]
        public void Search_NestsRelationshipsAndFiltersThroughThem()
        {
            // Groups that hold a member from India; each with its members sorted by name, the nested filter
            // keeping only those from India. The group 8 link has no OBJECT: RELATIONSHIPS.xml names USER.
            XmlDocument result = Search("<SEARCH><TARGETOBJECT>GROUP</TARGETOBJECT>" + Session + "<TARGETENTITY>"
                + "<SELECTLIST><EXPRESSION><FIELDNAME>GROUPID</FIELDNAME><ALIAS>GROUPID</ALIAS></EXPRESSION></SELECTLIST>"
                + "<FILTERLIST><FILTER><FILTERID>1</FILTERID><EXPRESSION>COUNTRY</EXPRESSION><OPERATOR>IN</OPERATOR>"
                + "<EXPRESSIONVALUE>('India','USA')</EXPRESSIONVALUE><RELATIONSHIPNAME>GROUP_MEMBERUSER</RELATIONSHIPNAME></FILTER></FILTERLIST>"
                + "<RELATIONSHIP NAME='GROUP_MEMBERUSER'><SELECTLIST><EXPRESSION><FIELDNAME>FIRSTNAME</FIELDNAME><ALIAS>NAME</ALIAS></EXPRESSION></SELECTLIST>"
                + "<FILTERLIST><FILTER><FILTERID>1</FILTERID><EXPRESSION>COUNTRY</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>INDIA</EXPRESSIONVALUE></FILTER></FILTERLIST>"
                + "<SORTLIST><SORTEXPRESSION><SORTORDER>DESC</SORTORDER><COLUMNNAME>NAME</COLUMNNAME></SORTEXPRESSION></SORTLIST></RELATIONSHIP>"
                + "</TARGETENTITY></SEARCH>");

            // The outer filter reaches through GROUP_MEMBERUSER: group 7 qualifies through its
            // India members, and group 8 through Bob from USA.
            Assert.Equal("7,8", Ids(result, "GROUPCOLLECTION/GROUP/GROUPID"));
            // The nested EQUALTO has no ISCASESENSITIVE and matches both "India" and "india". The
            // DESC sort on the NAME alias puts O'Neil before Ann.
            Assert.Equal("O'Neil,Ann", Ids(result, "GROUPCOLLECTION/GROUP[GROUPID='7']/GROUP_MEMBERUSER/USER/NAME"));
            // A related record brings its key although its SELECTLIST does not name it.
            Assert.Equal("3,1", Ids(result, "GROUPCOLLECTION/GROUP[GROUPID='7']/GROUP_MEMBERUSER/USER/USERID"));
            // Bob fails the nested India filter, so group 8 gets no GROUP_MEMBERUSER element at
            // all rather than an empty one.
            Assert.Null(result.SelectSingleNode("GROUPCOLLECTION/GROUP[GROUPID='8']/GROUP_MEMBERUSER"));

            // From its OBJECT side a declared relationship leads back to the records that hold it; every record brings its key.
            XmlDocument members = Search("<SEARCH><TARGETOBJECT>USER</TARGETOBJECT>" + Session + "<TARGETENTITY>"
                + "<SELECTLIST><EXPRESSION><FIELDNAME>FIRSTNAME</FIELDNAME></EXPRESSION></SELECTLIST>"
                + "<RELATIONSHIP NAME='GROUP_MEMBERUSER'><SELECTLIST><EXPRESSION><FIELDNAME>NAME</FIELDNAME></EXPRESSION></SELECTLIST></RELATIONSHIP>"
                + "</TARGETENTITY></SEARCH>");
            // Every user is returned, with USERID, although only FIRSTNAME is selected.
            Assert.Equal("1,2,3", Ids(members, "USERCOLLECTION/USER/USERID"));
            // User 2 reaches group 8 through the relation that had no OBJECT attribute.
            Assert.Equal("Buyers", Ids(members, "USERCOLLECTION/USER[USERID='2']/GROUP_MEMBERUSER/GROUP/NAME"));
        }

        [Fact]
        public void Search_SortsOnDatesAndStopsAtMaxResultSize()
        {
            // The {0} slot sits before SESSIONINFO and takes the optional MAXRESULTSIZE element.
            string search = "<SEARCH><TARGETOBJECT>MARKETINGEVENT</TARGETOBJECT>{0}" + Session + "<TARGETENTITY>"
                + "<SELECTLIST><EXPRESSION><FIELDNAME>EVENTNAME</FIELDNAME><ALIAS>EVENTNAME</ALIAS></EXPRESSION>"
                + "<EXPRESSION><FIELDNAME>EVENTSTARTDATE</FIELDNAME><ALIAS>STARTS</ALIAS></EXPRESSION></SELECTLIST>"
                + "<SORTLIST><SORTEXPRESSION><SORTORDER>DESC</SORTORDER><COLUMNNAME>STARTS</COLUMNNAME></SORTEXPRESSION></SORTLIST>"
                + "</TARGETENTITY></SEARCH>";

            XmlDocument all = Search(string.Format(search, ""));
            XmlDocument first = Search(string.Format(search, "<MAXRESULTSIZE>1</MAXRESULTSIZE>"));

            // The sort compares dates, giving latest first: 2 April, 25 March, then 5 March.
            Assert.Equal("Expo,Fair,Launch", Ids(all, "MARKETINGEVENTCOLLECTION/MARKETINGEVENT/EVENTNAME"));
            // A sorted date column keeps its DAY, MONTH and YEAR children under the alias, so
            // Expo's month reads 4.
            Assert.Equal("4", all.SelectSingleNode("MARKETINGEVENTCOLLECTION/MARKETINGEVENT/STARTS/MONTH").InnerText);
            // The limit is applied after sorting, so the one record kept is the latest event and
            // not Launch, the first in the store.
            Assert.Equal("Expo", Ids(first, "MARKETINGEVENTCOLLECTION/MARKETINGEVENT/EVENTNAME"));
        }

        [Fact]
        public void SearchConfiguration_DoSearchJoinsFiltersOnOneFieldWithOr()
        {
            // The group-member lookup of the strategic planner facade.
            string output = null;
            // The two GROUPID filters are joined with OR, so both groups are searched. The LIKE on
            // members (matching "o" in O'Neil and Bob) selects groups but does not prune the
            // member list.
            string error = new SearchConfiguration("5", "1", "T1", "en-US").DoSearch("<INPUTXML>" + Session + "<SEARCHCOLLECTION><SEARCH>"
                + "<TARGETOBJECT>GROUP</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><FILTERLIST>"
                + "<FILTER><FIELDNAME>GROUPID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>7</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP</NAVIGATIONPATH></FILTER>"
                + "<FILTER><FIELDNAME>GROUPID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>8</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP</NAVIGATIONPATH></FILTER>"
                + "<FILTER><FIELDNAME>FIRSTNAME</FIELDNAME><OPERATOR>LIKE</OPERATOR><FIELDVALUE>%o%</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP.GROUP_MEMBERUSER</NAVIGATIONPATH></FILTER>"
                + "</FILTERLIST><FIELDCOLLECTION><RELATEDENTITYFIELDS NavigationPath='GROUP.GROUP_MEMBERUSER'/></FIELDCOLLECTION>"
                + "</SEARCH></SEARCHCOLLECTION></INPUTXML>", ref output);

            Assert.Null(error);
            XmlDocument result = new XmlDocument();
            result.LoadXml(output);
            // Output is wrapped in SEARCHOUTPUTXML. Ann (user 1) has no "o" in her name yet is
            // still listed under group 7, ahead of user 3 and then group 8's user 2.
            Assert.Equal("1,3,2", Ids(result, "SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER/USERID"));
        }

        [Fact]
        public void OMInterface_CreateUpdateDeleteRoundTrip()
        {
            // The queue built next is serialised to XML, and Execute takes it by ref.
            OMInterface objectManager = new OMInterface(1, "en-US", "T1");
            OperationQueue queue = new OperationQueue(false);
            Operation operation = new Operation("ENTITY", "CREATEDATA");
            operation.AddParameter("INPUTXML", "<BRIEF><NAME>Print</NAME><BRIEFINITIATOR TYPE='RELATION'>9</BRIEFINITIATOR>"
                + "<BRIEF_COMMENT><COMMENT><TEXT>first</TEXT></COMMENT></BRIEF_COMMENT></BRIEF>");
            queue.AddOperation(operation);
            string queueXml = queue.Xml;

            // Execute returns null on success and writes the new keys back into queueXml. The
            // BRIEF and COMMENT stores start empty, so both keys are 1.
            Assert.Null(objectManager.Execute(ref queueXml));
            XmlDocument written = new XmlDocument();
            written.LoadXml(queueXml);
            string briefID = written.SelectSingleNode("INPUTXML/OPERATION/PARAM/BRIEF/BRIEFID").InnerText;
            Assert.Equal("1", briefID);
            Assert.Equal("1", written.SelectSingleNode("descendant::COMMENT/COMMENTID").InnerText);

            // Reassign the initiator from 9 to 2 and rename, as the workbench's UPDATEDATA batches do.
            queueXml = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>UPDATEDATA</METHOD><PARAM Name='INPUTXML'>"
                + "<BRIEF MODIFIED='TRUE'><BRIEFID>" + briefID + "</BRIEFID><NAME>Print run</NAME><BRIEFINITIATOR TYPE='RELATION'>2</BRIEFINITIATOR>"
                + "<BRIEFINITIATOR TYPE='RELATION' DISASSOCIATE='TRUE'>9</BRIEFINITIATOR></BRIEF></PARAM></OPERATION>"
                // A record that names its parent (PARENTID), as the process manager's resource requests do.
                + "<OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'><COMMENT><TEXT>second</TEXT>"
                + "<BRIEF_COMMENT TYPE='RELATION' PARENTID='TRUE'>" + briefID + "</BRIEF_COMMENT></COMMENT></PARAM></OPERATION><TRANSACTION>TRUE</TRANSACTION></INPUTXML>";
            // The update adds initiator 2 and drops 9 through DISASSOCIATE. The second operation
            // creates a comment that names the brief as its parent. TRANSACTION TRUE asks for both
            // operations to be applied together.
            Assert.Null(objectManager.Execute(ref queueXml));

            string output = null;
            Assert.Null(objectManager.GetHierarchialData("<SEARCH><TARGETOBJECT>BRIEF</TARGETOBJECT>" + Session + "<TARGETENTITY>"
                + "<SELECTLIST><EXPRESSION><FIELDNAME>NAME</FIELDNAME><ALIAS>NAME</ALIAS></EXPRESSION></SELECTLIST>"
                + "<RELATIONSHIP NAME='BRIEFINITIATOR'><SELECTLIST><EXPRESSION><FIELDNAME>FIRSTNAME</FIELDNAME><ALIAS>FIRSTNAME</ALIAS></EXPRESSION></SELECTLIST></RELATIONSHIP>"
                + "<RELATIONSHIP NAME='BRIEF_COMMENT'><SELECTLIST><EXPRESSION><FIELDNAME>COMMENTID</FIELDNAME></EXPRESSION><EXPRESSION><FIELDNAME>TEXT</FIELDNAME></EXPRESSION></SELECTLIST></RELATIONSHIP>"
                + "</TARGETENTITY></SEARCH>", ref output));
            XmlDocument read = new XmlDocument();
            read.LoadXml(output);
            Assert.Equal("Print run", read.SelectSingleNode("BRIEFCOLLECTION/BRIEF/NAME").InnerText);
            // Only Bob remains as initiator, which shows the DISASSOCIATE entry removed the link
            // to 9.
            Assert.Equal("Bob", Ids(read, "BRIEFCOLLECTION/BRIEF/BRIEFINITIATOR/USER/FIRSTNAME"));
            // Both comments, the one nested at creation and the one linked by PARENTID, read back
            // in creation order.
            Assert.Equal("first,second", Ids(read, "BRIEFCOLLECTION/BRIEF/BRIEF_COMMENT/COMMENT/TEXT"));

            queue = new OperationQueue(false);
            operation = new Operation("ENTITY", "DELETE");
            operation.AddParameter("ENTITYID", briefID);
            operation.AddParameter("ENTITYTYPENAME", "BRIEF");
            queue.AddOperation(operation);
            queueXml = queue.Xml;
            // A delete names the record by its key and entity type rather than by record XML.
            Assert.Null(objectManager.Execute(ref queueXml));
            Assert.Null(objectManager.GetHierarchialData("<SEARCH><TARGETOBJECT>BRIEF</TARGETOBJECT>" + Session + "</SEARCH>", ref output));
            // With no TARGETENTITY the search still answers, and an empty store gives an empty
            // collection element.
            Assert.Equal("<BRIEFCOLLECTION />", output);
        }

        [Fact]
        public void OMInterface_TransactionWritesNothingWhenAnOperationFails()
        {
            OMInterface objectManager = new OMInterface(1, "en-US", "T1");
            string queueXml = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'><BRIEFTYPE><NAME>Web</NAME></BRIEFTYPE></PARAM></OPERATION>"
                + "<OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>UPDATEDATA</METHOD><PARAM Name='INPUTXML'><BRIEFTYPE><BRIEFTYPEID>99</BRIEFTYPEID><NAME>x</NAME></BRIEFTYPE></PARAM></OPERATION>"
                + "<TRANSACTION>TRUE</TRANSACTION></INPUTXML>";

            // The update names BRIEFTYPEID 99, which does not exist, so the second operation fails
            // after the first has created a brief type.
            string error = objectManager.Execute(ref queueXml);

            Assert.Contains("<ERRORCODE>OM_RECORDNOTFOUND</ERRORCODE>", error);
            string output = null;
            Assert.Null(objectManager.GetHierarchialData("<SEARCH><TARGETOBJECT>BRIEFTYPE</TARGETOBJECT>" + Session + "</SEARCH>", ref output));
            // Under TRANSACTION TRUE the failure also discards the brief type the first operation
            // created, so the store stays empty.
            Assert.Equal("<BRIEFTYPECOLLECTION />", output);
        }
    }
}
