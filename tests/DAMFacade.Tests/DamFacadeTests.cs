/*
 * Drives the DAM facade classes in the order a page calls them and checks two things: what the
 * calls return, and what they leave behind. That means tenant store records read back through the
 * fixture, state and cache files under Temp, and job folders at the cataloger's mount point. Each
 * test seeds the records or files it needs with WriteStore or Write, then chains the facade calls.
 * A grid selection or a created section feeds into the next call. Work that finishes after its
 * call returns, such as a policy update or a catalog job, is awaited by polling for the file it
 * writes, with a bounded sleep loop, so a hang turns into a failed assert.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Solutions.Facade.DAMFacade;
using Xunit;

namespace DAMFacade.Tests
{
    /// <summary>
    /// The DAM facade jobs, run the way the DAM pages call them, against the stand-in DAM and search services.
    /// </summary>
    public partial class DamFacadeTests : IClassFixture<DamFixture>
    {
        /// <summary>
        /// Short aliases of the fixture's session, user, tenant and language. Every facade here
        /// takes them in this order.
        /// </summary>
        private const string S = DamFixture.SessionID, U = DamFixture.UserID, T = DamFixture.Tenant, L = DamFixture.Language;
        private readonly DamFixture fixture;

        /// <summary>
        /// xUnit builds a new instance of this class for each test, but the fixture is one shared
        /// instance.
        /// </summary>
        public DamFacadeTests(DamFixture fixture)
        {
            this.fixture = fixture;
            // Without this reset, records seeded or created by one test would reach the next. For
            // example, the empty query list and the absent DAM_ADVANCEDSEARCHQUERY records
            // asserted in later tests would no longer hold.
            fixture.Reset();
        }

        /// <summary>
        /// LoadXml throws XmlException on malformed text, so a facade that returns non-XML fails
        /// the test here rather than at an assert.
        /// </summary>
        private static XmlDocument Load(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        // The DAM's section tree configuration, as the page reads it.
        private XmlNode SectionTreeConfiguration()
        {
            XmlDocument config = new XmlDocument();
            // Read from the tenant's installation tree under the fixture root. An empty <TREE/>
            // instead makes GenerateSectionTree return error XML, as
            // SectionTreeShowsChildUnderRootInSortOrder checks.
            config.Load(fixture.FullPath(@"T1\DAM\Configuration\XML\DAM_SectionTree.xml"));
            return config.DocumentElement;
        }

        // What a page does when the user picks an entry of a grid drop-down.
        private static string Pick(string listXml, int row, string column, string text, string value)
        {
            XmlDocument list = Load(listXml);
            // The cell is found by the row's Order attribute and the column's Name. For row 1 and
            // "Source" the path is List/Data/Group/Row[@Order=1]/Column[@Name='Source']. If the
            // grid has no such row or column, cell is null and SetAttribute throws.
            XmlElement cell = (XmlElement)list.SelectSingleNode("List/Data/Group/Row[@Order=" + row + "]/Column[@Name='" + column + "']");
            cell.SetAttribute("SelectedText", text);
            cell.SetAttribute("SelectedValue", value);
            // The returned grid carries the pick, and the next Set... call receives it by ref.
            return list.OuterXml;
        }

        // The grid with one row "Digital Asset / NAME / Contains", as the page builds it step by step.
        private static AdvancedSearch BuildNameContainsGrid(out string listXml)
        {
            // The grid state of this page is later found in a file named AdvSearch.xml under Temp
            // (see GridRowTakesTheFieldsAndOperatorsOfItsSource).
            AdvancedSearch search = new AdvancedSearch(S, U, T, L, "DAM", "AdvSearch");
            // The list type is set first. The saved state is looked up under
            // STATE/DATA[@Name='ADVSEARCHLIST'], and the grid is generated only after the object
            // types are loaded.
            search.ListType = "ADVSEARCHLIST";
            search.GetObjectTypes();
            search.GenerateListXMLWithoutData(false);
            search.AddNewRow(1);
            // Each step works on the XML the step before returned: a Pick records the selection,
            // then the matching Set... call fills the next column from it through ref. The order
            // Source, Attribute, Operator therefore follows the columns.
            listXml = Pick(search.GetListXML(), 1, "Source", "Digital Asset", "DIGITALASSET");
            search.SetAttributesBasedOnSource(1, ref listXml);
            listXml = Pick(listXml, 1, "Attribute", "Name", "NAME");
            search.SetOperatorsBasedOnAttribute(1, ref listXml);
            listXml = Pick(listXml, 1, "Operator", "Contains", "CONTAINS");
            search.SetSelectedOperator(1, ref listXml);
            return search;
        }

        private static string CreateSection(DAM_SectionFacad sections, string name, string parentID)
        {
            // PARENTSECTIONID is added only when a parent is given, so null creates a top-level
            // section.
            string input = "<SECTION><NAME>" + name + "</NAME>" + (parentID == null ? "" : "<PARENTSECTIONID>" + parentID + "</PARENTSECTIONID>") + "</SECTION>";
            // ManageSection takes the input by ref and writes back the SECTION with its new
            // SECTIONID, which the next line reads. An empty string means success.
            Assert.Equal("", sections.ManageSection(ref input, "CREATE"));
            return Load(input).SelectSingleNode("SECTION/SECTIONID").InnerText;
        }

        // What the page does when the user expands a section: its subsections, and its assets as the section content.
        private static string ExpandSection(DAM_SectionFacad sections, string id)
        {
            // Sort arguments and the search input are set on the facade before the tree call. The
            // search asks for the SECTION whose SECTIONID equals id, together with its
            // SECTION_SUBSECTION relationship.
            sections.SortArguments.SortOrder = "ASC";
            sections.SortArguments.SortColumn = "NAME";
            sections.NSearchInputXML = "<INPUTXML><SESSIONINFO TenantName='T1' Language='en-US' UserID='1' SessionID='100'/><SEARCHCOLLECTION><SEARCH>"
                + "<TARGETOBJECT>SECTION</TARGETOBJECT><TARGETENTITY><FILTERLIST><FILTER><FILTERID>1</FILTERID><EXPRESSION>SECTIONID</EXPRESSION>"
                + "<OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>" + id + "</EXPRESSIONVALUE></FILTER></FILTERLIST><RELATIONSHIP NAME='SECTION_SUBSECTION'/>"
                + "</TARGETENTITY></SEARCH></SEARCHCOLLECTION></INPUTXML>";
            // The smallest display configuration: each node takes its text from the NAME column.
            XmlNode config = Load("<TREE><DisplayLayout><Tree><DisplayNodes><TreeNode><TextDataColumn>NAME</TextDataColumn></TreeNode></DisplayNodes></Tree></DisplayLayout></TREE>").DocumentElement;
            string subTree = null, parent = null;
            // Success is a null or empty return. The parent details come back through the ref
            // argument, which this helper drops.
            Assert.True(string.IsNullOrEmpty(sections.GenerateSubSectionTree(config, id, ref subTree, ref parent)));
            return subTree;
        }

        private XmlElement StoredSection(string id)
        {
            // Reads the record straight from the store, past the facade, so asserts see what was
            // persisted. It returns null when no SECTION has that id.
            return (XmlElement)fixture.ReadStore("SECTION").SelectSingleNode("SECTIONCOLLECTION/SECTION[SECTIONID='" + id + "']");
        }

        [Fact]
        public void UserPreferencesAndSavedQueriesAreFetchedAndCached()
        {
            // The USER record links personalisation 4 and saved query 11 through relation
            // elements. The facade has to follow those to reach the two records seeded below.
            fixture.WriteStore("USER", "<USERCOLLECTION><USER><USERID>1</USERID>"
                + "<USER_DAMPERSONALISATION TYPE=\"RELATION\" OBJECT=\"DAMPERSONALIZATION\">4</USER_DAMPERSONALISATION>"
                + "<USER_DAM_ADVANCEDSEARCHQUERY TYPE=\"RELATION\" OBJECT=\"DAM_ADVANCEDSEARCHQUERY\">11</USER_DAM_ADVANCEDSEARCHQUERY></USER></USERCOLLECTION>");
            fixture.WriteStore("DAMPERSONALIZATION", "<DAMPERSONALIZATIONCOLLECTION><DAMPERSONALIZATION><DAMPERSONALIZATIONID>4</DAMPERSONALIZATIONID>"
                + "<CONFIGURATIONXML><SORTCONFIGURATION><SORTON>NAME</SORTON></SORTCONFIGURATION></CONFIGURATIONXML></DAMPERSONALIZATION></DAMPERSONALIZATIONCOLLECTION>");
            fixture.WriteStore("DAM_ADVANCEDSEARCHQUERY", "<DAM_ADVANCEDSEARCHQUERYCOLLECTION><DAM_ADVANCEDSEARCHQUERY><DAM_ADVANCEDSEARCHQUERYID>11</DAM_ADVANCEDSEARCHQUERYID>"
                + "<QUERYID>11</QUERYID><NAME>Logos</NAME><DESCRIPTION>All logos</DESCRIPTION></DAM_ADVANCEDSEARCHQUERY></DAM_ADVANCEDSEARCHQUERYCOLLECTION>");
            string preferences = null, queries = null;

            string error = new DAM_SectionFacad(S, U, T, L).GetUserPesonalizationAndPredefineQrys(ref preferences, ref queries);

            Assert.True(string.IsNullOrEmpty(error), error);
            Assert.Equal("NAME", Load(preferences).SelectSingleNode("//SORTCONFIGURATION/SORTON").InnerText);
            // The saved queries come back nested under the user's relation element, not as a flat
            // list of DAM_ADVANCEDSEARCHQUERY records.
            Assert.Equal("Logos", Load(queries).SelectSingleNode("USERCOLLECTION/USER/USER_DAM_ADVANCEDSEARCHQUERY/DAM_ADVANCEDSEARCHQUERY[QUERYID='11']/NAME").InnerText);
            // Exact string equality: the returned query list must also be cached, text for text,
            // in PredefinedSearchQueryList.xml of the session's temp folder.
            Assert.Equal(queries, File.ReadAllText(fixture.FullPath(@"Temp\100\1\PredefinedSearchQueryList.xml")));
        }

        [Fact]
        public void GridRowTakesTheFieldsAndOperatorsOfItsSource()
        {
            string listXml;
            BuildNameContainsGrid(out listXml);

            XmlNode row = Load(listXml).SelectSingleNode("List/Data/Group/Row[@Order=1]");
            // The source's NAME field is offered as an attribute, but its key field DIGITALASSETID
            // is not.
            Assert.NotNull(row.SelectSingleNode("Column[@Name='Attribute']/Item[@Value='NAME']"));
            Assert.Null(row.SelectSingleNode("Column[@Name='Attribute']/Item[@Value='DIGITALASSETID']"));
            Assert.NotNull(row.SelectSingleNode("Column[@Name='Operator']/Item[@Value='CONTAINS']"));
            // Picking NAME also sets the row's hidden AttributeDataType column to TEXT.
            Assert.Equal("TEXT", ((XmlElement)row.SelectSingleNode("Column[@Name='AttributeDataType']")).GetAttribute("SelectedValue"));
            // The grid, with its picked operator, is also persisted to the page's state file, so a
            // later request can restore it.
            XmlDocument state = Load(File.ReadAllText(fixture.FullPath(@"Temp\100\1\AdvSearch.xml")));
            Assert.NotNull(state.SelectSingleNode("STATE/DATA[@Name='ADVSEARCHLIST']/List/Data/Group/Row/Column[@Name='Operator'][@SelectedValue='CONTAINS']"));
        }

        [Fact]
        public void GridBecomesASearchThatFindsTheMatchingAsset()
        {
            string listXml;
            AdvancedSearch search = BuildNameContainsGrid(out listXml);
            XmlDocument request = new XmlDocument();

            // Field values are keyed by the grid row they belong to (RowNumber 1). The navigator
            // over "<X/>" is an empty document passed as the second argument. The request is
            // filled in by ref.
            search.GetAdvancedSearchInputXML("<FIELDS><FIELD RowNumber='1'><FIELDVALUE1>logo</FIELDVALUE1></FIELD></FIELDS>",
                new XPathDocument(new StringReader("<X/>")).CreateNavigator(), ref request);
            string output = null;
            Welbeza.WebServices.ALSearchWS.Search service = new Welbeza.WebServices.ALSearchWS.Search();
            // The proxy is pointed at the URL the facade resolves for ALSearchWS, so the search
            // really goes through the web service.
            service.Url = search.GetWebServiceURL("ALSearchWS");
            string error = service.DoSearch(request.OuterXml, ref output);

            // Row 1 becomes one FILTER of the DIGITALASSET search: the picked attribute as
            // FIELDNAME, the operator, and the typed value as FIELDVALUE.
            XmlNode filter = request.SelectSingleNode("INPUTXML/SEARCHCOLLECTION/SEARCH[TARGETOBJECT='DIGITALASSET']/FILTERLIST/FILTER");
            Assert.Equal("NAME", filter.SelectSingleNode("FIELDNAME").InnerText);
            Assert.Equal("CONTAINS", filter.SelectSingleNode("OPERATOR").InnerText);
            Assert.Equal("logo", filter.SelectSingleNode("FIELDVALUE").InnerText);
            Assert.True(string.IsNullOrEmpty(error), error);
            XmlNodeList names = Load(output).SelectNodes("//DIGITALASSET/NAME");
            // CONTAINS "logo" must match exactly one of the fixture's assets.
            Assert.Equal(1, names.Count);
            Assert.Equal("logo.png", names[0].InnerText);
        }

        [Fact]
        public void TickedFiltersWithATrailingCommaAreDeletedAndTheOthersKept()
        {
            string listXml;
            AdvancedSearch search = BuildNameContainsGrid(out listXml);
            // Row 2 is added empty next to the filled row 1.
            search.AddNewRow(2);

            // The ticked row list ends with a comma and names a row 3 that does not exist. The
            // call still returns true, and only row 2 goes.
            Assert.True(search.DeleteFilter("2,3,"));

            XmlNodeList rows = Load(search.GetListXML()).SelectNodes("List/Data/Group/Row");
            Assert.Equal(1, rows.Count);
            // The surviving row is the original row 1, still holding its picked operator.
            Assert.Equal("CONTAINS", ((XmlElement)rows[0].SelectSingleNode("Column[@Name='Operator']")).GetAttribute("SelectedValue"));
        }

        [Fact]
        public void SavedQueryIsListedGotBackAndDeleted()
        {
            string listXml;
            AdvancedSearch search = BuildNameContainsGrid(out listXml);
            string queryID = null, names = null;

            // The save returns null on success, unlike the section calls, which return "". The new
            // query's id comes back through queryID.
            string error = search.SaveAdvancedSearchQuery(ref queryID, "Logos", "All logos", "DAM_ADVANCEDSEARCHQUERY", "USER_DAM_ADVANCEDSEARCHQUERY");
            search.GetPredefinedSearchQueries(ref names);

            Assert.Null(error);
            Assert.False(string.IsNullOrEmpty(queryID));
            // With one saved query, the names list is just that query's name as plain text.
            Assert.Equal("Logos", names);
            string query = null;
            search.GetPredefineQuery(queryID, ref query);
            // GetPredefineQuery gives back the saved grid rows (root Data), carrying the operator
            // that was picked when the query was saved.
            Assert.Equal("CONTAINS", ((XmlElement)Load(query).SelectSingleNode("Data/Group/Row/Column[@Name='Operator']")).GetAttribute("SelectedValue"));

            // The delete returns null. The names list then becomes the empty string, and the
            // record is gone from the store, not just unlinked.
            Assert.Null(search.DeletePredefinedSearchQuerys(queryID, "USER_DAM_ADVANCEDSEARCHQUERY"));
            search.GetPredefinedSearchQueries(ref names);
            Assert.Equal("", names);
            Assert.Null(fixture.ReadStore("DAM_ADVANCEDSEARCHQUERY").SelectSingleNode("//DAM_ADVANCEDSEARCHQUERY"));
        }

        [Fact]
        public void SavedQueryWhoseOrdersSkipEmptyRowsIsLaidOverTheGrid()
        {
            string listXml;
            AdvancedSearch search = BuildNameContainsGrid(out listXml);
            // The orders 1 and 4 skip rows 2 and 3, so the saved filters cannot be laid over the
            // grid by position.
            XmlNode query = Load("<ADVSEARCHLIST><FILTER><ORDER>1</ORDER><ATTRIBUTEVALUE>logo</ATTRIBUTEVALUE></FILTER>"
                + "<FILTER><ORDER>4</ORDER><ATTRIBUTEVALUE>banner</ATTRIBUTEVALUE></FILTER></ADVSEARCHLIST>").DocumentElement;

            search.GenerateListXMLWithData(query, false);

            XmlNode row = Load(search.GetListXML()).SelectSingleNode("List/Data/Group/Row[@Order=1]");
            // Only row 1 is checked: it takes the value "logo" from the filter with ORDER 1 and
            // keeps the CONTAINS operator picked before.
            Assert.Contains("logo", row.SelectSingleNode("Column[@Name='AttributeValue']").InnerText);
            Assert.Equal("CONTAINS", ((XmlElement)row.SelectSingleNode("Column[@Name='Operator']")).GetAttribute("SelectedValue"));
        }

        [Fact]
        public void QueryIsSavedOnTheShippedTenantButNotWithoutItsFacet()
        {
            string listXml, queryID = null, names = null;
            AdvancedSearch search = BuildNameContainsGrid(out listXml);

            // With an empty facet name the save still returns null, but no DAM_ADVANCEDSEARCHQUERY
            // record is written, as the next line checks.
            Assert.Null(search.SaveAdvancedSearchQuery(ref queryID, "Night ferries", "", "", "USER_DAM_ADVANCEDSEARCHQUERY"));
            Assert.Null(fixture.ReadStore("DAM_ADVANCEDSEARCHQUERY").SelectSingleNode("//DAM_ADVANCEDSEARCHQUERY"));
            // The same save with the facet named stores the query, fills queryID and makes it
            // appear in the list.
            Assert.Null(search.SaveAdvancedSearchQuery(ref queryID, "Night ferries", "", "DAM_ADVANCEDSEARCHQUERY", "USER_DAM_ADVANCEDSEARCHQUERY"));
            search.GetPredefinedSearchQueries(ref names);

            Assert.False(string.IsNullOrEmpty(queryID));
            Assert.Equal("Night ferries", names);
        }

        [Fact]
        public void SectionTreeShowsChildUnderRootInSortOrder()
        {
            DAM_SectionFacad sections = new DAM_SectionFacad(S, U, T, L);
            string root = CreateSection(sections, "Root", null);
            // Created in the order Root, Second, Child, so insertion order alone would put Child
            // last.
            CreateSection(sections, "Second", root);
            string child = CreateSection(sections, "Child", root);
            // SORTORDER 0 for Child puts it before Second even though it was created after it.
            Assert.Equal("", sections.UpdateSortOrder("<SECTIONCOLLECTION><SECTION><SECTIONID>" + child + "</SECTIONID><SORTORDER>0</SORTORDER></SECTION></SECTIONCOLLECTION>"));
            string tree = null;

            // A configuration without a display layout gives error XML rather than an empty tree.
            Assert.Contains("<ERRORCOLLECTION>", sections.GenerateSectionTree(Load("<TREE/>").DocumentElement, null, ref tree));
            string error = sections.GenerateSectionTree(SectionTreeConfiguration(), null, ref tree);

            Assert.True(string.IsNullOrEmpty(error), error);
            // Top-level sections hang under the Home node, so Root is the first TreeNode below it.
            XmlNode top = Load(tree).SelectSingleNode("TreeNodes/TreeNode[@NodeData='Home']/TreeNode");
            Assert.Equal("Root", top.Attributes["Text"].Value);
            XmlNodeList children = top.SelectNodes("TreeNode");
            Assert.Equal(2, children.Count);
            Assert.Equal("Child", children[0].Attributes["Text"].Value);
            Assert.Equal("Second", children[1].Attributes["Text"].Value);

            XmlDocument information = new XmlDocument();
            // The information request filters SECTION on the child's id and asks only for the PATH
            // column.
            XmlNode informationConfig = Load("<Configuration><SearchTarget ObjectName=\"SECTION\"><SearchFilters><TargetObject ObjectName=\"SECTION\">"
                + "<Filter Name=\"SECTIONID\"><FilterValueList><FilterValue>" + child + "</FilterValue></FilterValueList></Filter></TargetObject></SearchFilters>"
                + "</SearchTarget><SearchFields><TargetObject ObjectName=\"SECTION\"><Column Name=\"PATH\"/></TargetObject></SearchFields></Configuration>").DocumentElement;
            Assert.True(string.IsNullOrEmpty(sections.GetSectionInformation(informationConfig, ref information)));
            // PATH is built from the section names joined with backslashes from the top down: Root
            // then Child gives Root\Child.
            Assert.Equal(@"Root\Child", information.SelectSingleNode("SEARCHOUTPUTXML/SECTIONCOLLECTION/SECTION/PATH").InnerText);
        }

        [Fact]
        public void CartContentsArePastedAndMovedAndSectionsMoved()
        {
            DAM_SectionFacad sections = new DAM_SectionFacad(S, U, T, L);
            string first = CreateSection(sections, "First", null);
            string second = CreateSection(sections, "Second", null);
            // Cart 1 of owner 1 holds assets 1 and 2.
            fixture.WriteStore("CART", "<CARTCOLLECTION><CART><CARTID>1</CARTID><OWNERID>1</OWNERID>"
                + "<CART_DIGITALASSET TYPE=\"RELATION\" OBJECT=\"DIGITALASSET\">1</CART_DIGITALASSET>"
                + "<CART_DIGITALASSET TYPE=\"RELATION\" OBJECT=\"DIGITALASSET\">2</CART_DIGITALASSET></CART></CARTCOLLECTION>");
            int left;

            // Paste links the cart's assets to First, and the later asserts show the cart still
            // holds them at that point. MoveFromCart then links them to Second and empties the
            // cart, reporting left as 0.
            Assert.Equal("", sections.PasteFromCart(first));
            Assert.Equal("", sections.MoveFromCart(second, out left));
            // Moves Second under First. The store then shows Second's PATH rebuilt as First\Second
            // and First linking Second through SECTION_SUBSECTION.
            Assert.Equal("", sections.MoveSection(first, "<SECTIONCOLLECTION><SECTION><SECTIONID>" + second + "</SECTIONID></SECTION></SECTIONCOLLECTION>"));

            Assert.Equal(2, StoredSection(first).SelectNodes("SECTION_DIGITALASSET").Count);
            Assert.Equal(2, StoredSection(second).SelectNodes("SECTION_DIGITALASSET").Count);
            Assert.Equal(0, left);
            Assert.Equal(0, fixture.ReadStore("CART").SelectNodes("//CART_DIGITALASSET").Count);
            Assert.Equal(@"First\Second", StoredSection(second).SelectSingleNode("PATH").InnerText);
            Assert.Equal(second, StoredSection(first).SelectSingleNode("SECTION_SUBSECTION").InnerText);

            // The page shows the tree, then the user expands First: its subsections, and its assets as the section content.
            string tree = null;
            Assert.True(string.IsNullOrEmpty(sections.GenerateSectionTree(SectionTreeConfiguration(), null, ref tree)));
            // Expanding First lists Second as its subsection and First itself as the
            // ParentDetailsTreeNode. It also writes the section content file that the last assert
            // reads.
            string subTree = ExpandSection(sections, first);
            Assert.Equal("Second", Load(subTree).SelectSingleNode("TreeNodes/TreeNode").Attributes["Text"].Value);
            Assert.Equal("First", Load(subTree).SelectSingleNode("TreeNodes/ParentDetailsTreeNode").Attributes["Text"].Value);
            Assert.Equal(2, Load(File.ReadAllText(fixture.FullPath(@"Temp\100\SectionContentXML.xml"))).SelectNodes("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET").Count);
        }

        [Fact]
        public void VaultThatTheWorkbenchMakesIsADamSectionWithItsAsset()
        {
            // The two calls with which the workbench makes a deliverable's vault and copies a component's asset into it (MarketingWorkBench.AssetCopyAndDeleteSuccessors.cs).
            Welbeza.Services.Engines.DAMEngine.Section engine = new Welbeza.Services.Engines.DAMEngine.Section(1, L, T);
            ulong vault = 0;
            // Each missing section along the backslash path is created, and vault receives the id
            // of the last one, "1". A null return means success.
            Assert.Null(engine.CreateSectionsOnPath(@"MWB Vault\4711\Compoents\1", ref vault));
            // Asset 1 is copied into the vault without its DIGITALASSET_COMPONENT relation, and
            // with ISCOPYCOMMENT set.
            Assert.Null(engine.Copy(vault, null, "<INPUTXML><DIGITALASSETCOLLECTION><EXCLUDERELATION>DIGITALASSET_COMPONENT</EXCLUDERELATION><ISCOPYCOMMENT>TRUE</ISCOPYCOMMENT>"
                + "<DIGITALASSET><DIGITALASSETID>1</DIGITALASSETID></DIGITALASSET></DIGITALASSETCOLLECTION></INPUTXML>"));
            DAM_SectionFacad sections = new DAM_SectionFacad(S, U, T, L);
            string tree = null, right;
            bool deleted;

            Assert.True(string.IsNullOrEmpty(sections.GenerateSectionTree(SectionTreeConfiguration(), null, ref tree)));
            // The path's first section appears as a top-level node named MWB Vault. Its NodeData
            // is the section id, which is what ExpandSection needs.
            XmlElement root = (XmlElement)Load(tree).SelectSingleNode("TreeNodes/TreeNode/TreeNode[@Text='MWB Vault']");
            Assert.Equal("4711", Load(ExpandSection(sections, root.GetAttribute("NodeData"))).SelectSingleNode("TreeNodes/TreeNode/@Text").Value);
            // Expanding the vault section writes its content file, which must now list the copied
            // asset.
            ExpandSection(sections, vault.ToString());
            Assert.Equal("logo.png", Load(File.ReadAllText(fixture.FullPath(@"Temp\100\SectionContentXML.xml"))).SelectSingleNode("//DIGITALASSET/NAME").InnerText);
            // The path is resolved section by section. The test expects the right "5" and a return
            // of "".
            Assert.Equal("", sections.GetMaxAccessRightBySectionPath(@"MWB Vault\4711\Compoents\1", out right, out deleted));
            Assert.Equal("5", right);
        }

        [Fact]
        public void AccessRightsFollowTheSectionsSecurityPolicy()
        {
            DAM_SectionFacad sections = new DAM_SectionFacad(S, U, T, L);
            string section = CreateSection(sections, "Private", null);
            // Policy 10 gives an owner value 2, an everyone value 1, and value 3 to the element
            // holding GROUPID 7.
            fixture.WriteStore("SECURITYPOLICY", "<SECURITYPOLICYCOLLECTION><SECURITYPOLICY><SECURITYPOLICYID>10</SECURITYPOLICYID><NAME>Editors</NAME>"
                + "<POLICYDETAILS><SECURITYPOLICY><OWNER_PERMISSION BussinessAccessRightValue=\"2\"/><EVERYONE_PERMISSION BussinessAccessRightValue=\"1\"/>"
                + "<G BussinessAccessRightValue=\"3\"><GROUPID>7</GROUPID></G></SECURITYPOLICY></POLICYDETAILS></SECURITYPOLICY></SECURITYPOLICYCOLLECTION>");
            string right = null;
            bool mayEdit, mayDelete;

            // Puts policy 10 on the new section. An empty string means success.
            Assert.Equal("", sections.SetAccessRights(section, "1", "10", "1"));
            Assert.Equal("", sections.GetMaxAccessRight(section, ref right));
            Assert.Equal("", sections.IsAccessAllowed(section, "EDIT", out mayEdit));
            Assert.Equal("", sections.IsAccessAllowed(section, "DELETE", out mayDelete));

            // The expected maximum right, 3, is the value of the group element of the policy. At
            // that right, EDIT is allowed and DELETE is not.
            Assert.Equal("3", right);
            Assert.True(mayEdit);
            Assert.False(mayDelete);
        }

        [Fact]
        public void SecurityPolicyIsCreatedUpdatedWithStatusFileAndDeleted()
        {
            SecurityPolicy policies = new SecurityPolicy(S, U, T, L);

            // CREATESP signals success with "", while MODIFYSP below signals it with null.
            Assert.Equal("", policies.ManageSecurityPolicy("<SECURITYPOLICY><NAME>Editors</NAME></SECURITYPOLICY>", "CREATESP"));
            string id = fixture.ReadStore("SECURITYPOLICY").SelectSingleNode("//SECURITYPOLICY[NAME='Editors']/SECURITYPOLICYID").InnerText;
            // The MODIFYSP call reports its result in DAM_UpdateSPStatus.xml under the session's
            // temp folder. That file can appear after the call returns.
            Assert.Null(policies.ManageSecurityPolicy("<SECURITYPOLICY><SECURITYPOLICYID>" + id + "</SECURITYPOLICYID><NAME>Writers</NAME></SECURITYPOLICY>", "MODIFYSP"));
            string statusFile = fixture.FullPath(@"Temp\100\DAM_UpdateSPStatus.xml");
            // Polls at most 200 times 50 ms, about 10 seconds. If the file never comes,
            // ReadAllText below throws and the test fails.
            for (int wait = 0; wait < 200 && !File.Exists(statusFile); wait++)
                Thread.Sleep(50);

            Assert.Equal("SUCCESS", File.ReadAllText(statusFile));
            Assert.NotNull(fixture.ReadStore("SECURITYPOLICY").SelectSingleNode("//SECURITYPOLICY[NAME='Writers']"));
            Assert.Equal("", policies.DeleteSecurityPolicy("<SECURITYPOLICY><SECURITYPOLICYID>" + id + "</SECURITYPOLICYID></SECURITYPOLICY>"));
            Assert.Null(fixture.ReadStore("SECURITYPOLICY").SelectSingleNode("//SECURITYPOLICY"));
        }

        [Fact]
        public void CheckInJobIsPreparedAndMovedToTheCatalogerMountPoint()
        {
            string upload = fixture.FullPath(@"T1\Upload\car.jpg");
            // The uploaded file exists where SavedFilePath points, and the UploadedFiles entry
            // marks it as the Original rendition for the Original subfolder.
            fixture.Write(@"T1\Upload\car.jpg", "jpeg bytes");
            XPathNavigator files = new XPathDocument(new StringReader("<UploadedFiles SectionID=\"3\"><File RenditionType=\"Original\" NTFSFolder=\"Original\" SavedFilePath=\""
                + upload + "\">car.jpg</File></UploadedFiles>")).CreateNavigator();
            DAM_CheckIn checkIn = new DAM_CheckIn(S, U, T, L);
            string jobPath = null, folders = null;

            // PrepareJob builds the job folder, returns its path and the folder list by ref, and
            // files the asset under the given section path Lib\Cars.
            string result = checkIn.PrepareJob("<FACETINFORMATION/>", files, ref jobPath, ref folders, null, null, true, @"Lib\Cars");
            // AssetInfo has to be read before MoveJob, because MoveJob takes the job folder away
            // to the mount point.
            string assetInfo = File.ReadAllText(jobPath + "/AssetInfo");
            string error = checkIn.MoveJob(jobPath, ref folders);

            Assert.True(string.IsNullOrEmpty(result), result);
            Assert.True(string.IsNullOrEmpty(error), error);
            Assert.Equal(@"Lib\Cars", Load(assetInfo).SelectSingleNode("ASSETINFO/SECTION/@Path").Value);
            Assert.Equal("car.jpg", Load(assetInfo).SelectSingleNode("ASSETINFO/SECTION/DIGITALASSET/NAME").InnerText);
            // Backslashes are turned into '/' before taking the folder name. On a system whose
            // separator is '/', Path.GetFileName would not split at '\'.
            string job = Path.Combine(fixture.MountPoint, "jdoe", Path.GetFileName(jobPath.Replace('\\', '/')));
            Assert.Equal("jpeg bytes", File.ReadAllText(Path.Combine(job, "Original", "car.jpg")));
            Assert.True(File.Exists(Path.Combine(job, "AssetInfo")));
            // The upload is moved, not copied: its source file no longer exists.
            Assert.False(File.Exists(upload));
        }

        // Asset 9 "car.jpg" in section 3 (Lib\Cars): its current revision with the Original rendition (and a Preview
        // whose file 78 is not stored), files being fields ACTUALFILE kept in the rendition's FILESYSTEM; the stored
        // file 77; the asset's PHOTO facet.
        private void SeedCatalogedAsset(bool withMissingPreview)
        {
            fixture.WriteStore("SECTION", "<SECTIONCOLLECTION><SECTION><SECTIONID>3</SECTIONID><NAME>Cars</NAME><PATH>Lib\\Cars</PATH></SECTION></SECTIONCOLLECTION>");
            // The TYPE records give DIGITALASSET a DIGITALASSET_PHOTO relationship to the PHOTO
            // facet, which is how the facet gets into AssetInfo.
            // CatalogJobOfAnAssetTypeWithoutFacetsWritesTheAssetInfo replaces them without it.
            fixture.WriteStore("TYPE", "<TYPECOLLECTION><TYPE><TYPEID>1</TYPEID><TYPENAME>DIGITALASSET</TYPENAME><OBJECTTYPE>ENTITY</OBJECTTYPE><PRIMARYKEY>DIGITALASSETID</PRIMARYKEY>"
                + "<RELATIONSHIPTYPECOLLECTION><RELATIONSHIPTYPE><RELATIONSHIPNAME>DIGITALASSET_PHOTO</RELATIONSHIPNAME><CONTAINSTYPENAME>PHOTO</CONTAINSTYPENAME>"
                + "<CONTAINSOBJECTTYPE>FACET</CONTAINSOBJECTTYPE></RELATIONSHIPTYPE></RELATIONSHIPTYPECOLLECTION></TYPE>"
                + "<TYPE><TYPEID>3</TYPEID><TYPENAME>PHOTO</TYPENAME><OBJECTTYPE>FACET</OBJECTTYPE><PRIMARYKEY>PHOTOID</PRIMARYKEY></TYPE></TYPECOLLECTION>");
            fixture.WriteStore("DIGITALASSET", "<DIGITALASSETCOLLECTION><DIGITALASSET><DIGITALASSETID>9</DIGITALASSETID><NAME>car.jpg</NAME><DESCRIPTION>Red car</DESCRIPTION>"
                + "<EXPIRYDATE/><DIGITALASSET_PHOTO TYPE=\"RELATION\" OBJECT=\"PHOTO\">4</DIGITALASSET_PHOTO></DIGITALASSET></DIGITALASSETCOLLECTION>");
            fixture.WriteStore("PHOTO", "<PHOTOCOLLECTION><PHOTO><PHOTOID>4</PHOTOID><WIDTH>10</WIDTH><HEIGHT>5</HEIGHT></PHOTO></PHOTOCOLLECTION>");
            fixture.WriteStore("CONTENTREVISION", "<CONTENTREVISIONCOLLECTION><CONTENTREVISION><CONTENTREVISIONID>5</CONTENTREVISIONID>"
                + "<DIGITALASSET_CURRENTREVISION TYPE=\"RELATION\" OBJECT=\"DIGITALASSET\">9</DIGITALASSET_CURRENTREVISION>"
                + "<CONTENTREVISION_RENDITION TYPE=\"RELATION\" OBJECT=\"ASSETRENDITION\">21</CONTENTREVISION_RENDITION>"
                + (withMissingPreview ? "<CONTENTREVISION_RENDITION TYPE=\"RELATION\" OBJECT=\"ASSETRENDITION\">22</CONTENTREVISION_RENDITION>" : "")
                + "</CONTENTREVISION></CONTENTREVISIONCOLLECTION>");
            fixture.WriteStore("ASSETRENDITION", "<ASSETRENDITIONCOLLECTION>" + Rendition("21", "Original", "77")
                + (withMissingPreview ? Rendition("22", "Preview", "78") : "") + "</ASSETRENDITIONCOLLECTION>");
            // Only file 77 has a FILE record and a file in the file store. Preview rendition 22
            // points at 78, which has neither.
            fixture.WriteStore("FILE", "<FILECOLLECTION><FILE><FILEID>77</FILEID><NAME>car.jpg</NAME><PATH>car.jpg</PATH></FILE></FILECOLLECTION>");
            fixture.Write(@"T1\FileStore\car.jpg", "jpeg bytes");
        }

        private static string Rendition(string id, string type, string objectID)
        {
            // The rendition's file is kept as an ACTUALFILE entry whose OBJECTID names the FILE
            // record, and NAME gives the file name.
            return "<ASSETRENDITION><ASSETRENDITIONID>" + id + "</ASSETRENDITIONID><RENDITIONTYPE>" + type + "</RENDITIONTYPE><FILEFORMAT>JPG</FILEFORMAT>"
                + "<FILESYSTEM><FILE><FIELDNAME>ACTUALFILE</FIELDNAME><OBJECTID>" + objectID + "</OBJECTID><NAME>car.jpg</NAME></FILE></FILESYSTEM></ASSETRENDITION>";
        }

        // Runs the catalog job on its worker thread and waits for the job folder at the cataloger's mount point.
        private string CatalogAndWaitForJob(string assetID, string sectionID, string additionalInfo)
        {
            // The user folder is cleared first, so a job folder from an earlier test cannot be
            // taken for this one.
            string userFolder = Path.Combine(fixture.MountPoint, "jdoe");
            if (Directory.Exists(userFolder))
                Directory.Delete(userFolder, true);
            // The call returns while the job goes on, so the result is awaited at the mount point.
            new DAM_CheckIn(S, U, T, L).CatalogDigitalAssets(assetID, sectionID, additionalInfo);
            // Up to 300 tries of 50 ms, about 15 seconds. A try succeeds only when exactly one
            // CatalogJob_* folder exists and its AssetInfo is already written.
            for (int wait = 0; wait < 300; wait++)
            {
                string[] jobs = Directory.Exists(userFolder) ? Directory.GetDirectories(userFolder, "CatalogJob_*") : new string[0];
                if (jobs.Length == 1 && File.Exists(Path.Combine(jobs[0], "AssetInfo")))
                    return jobs[0];
                Thread.Sleep(50);
            }
            // On timeout the null return fails the caller's Assert.NotNull.
            return null;
        }

        [Fact]
        public void CatalogJobTakesTheAssetsFilesAndMetadataToTheCatalogerMountPoint()
        {
            SeedCatalogedAsset(false);

            // The additional info sets WIDTH to 20. The expected PHOTO keeps HEIGHT 5 from the
            // store, so the values are merged into the stored facet rather than replacing it.
            string job = CatalogAndWaitForJob("9", "3", "<DIGITALASSET_PHOTO><PHOTO><WIDTH>20</WIDTH></PHOTO></DIGITALASSET_PHOTO>");

            Assert.NotNull(job);
            // The Original rendition's file lands in the job's Originals folder.
            Assert.Equal("jpeg bytes", File.ReadAllText(Path.Combine(job, "Originals", "car.jpg")));
            XmlDocument assetInfo = Load(File.ReadAllText(Path.Combine(job, "AssetInfo")));
            Assert.Equal(@"Lib\Cars", assetInfo.SelectSingleNode("ASSETINFO/SECTION/@Path").Value);
            XmlNode asset = assetInfo.SelectSingleNode("ASSETINFO/SECTION/DIGITALASSET");
            Assert.Equal("car.jpg", asset.SelectSingleNode("NAME").InnerText);
            Assert.Equal("Red car", asset.SelectSingleNode("DESCRIPTION").InnerText);
            Assert.Equal("<PHOTO><WIDTH>20</WIDTH><HEIGHT>5</HEIGHT></PHOTO>", asset.SelectSingleNode("DIGITALASSET_PHOTO[@TYPE='RELATION']").InnerXml);
            // The stored file is still in the file store, so cataloging copies it.
            Assert.True(File.Exists(fixture.FullPath(@"T1\FileStore\car.jpg")));
        }

        [Fact]
        public void CatalogJobKeepsTheMetadataWhenARenditionsFileIsMissing()
        {
            SeedCatalogedAsset(true);

            string job = CatalogAndWaitForJob("9", "3", null);

            Assert.NotNull(job);
            Assert.True(File.Exists(Path.Combine(job, "Originals", "car.jpg")));
            // The Preview whose file is missing gets no Previews folder, yet the job is still
            // written.
            Assert.False(Directory.Exists(Path.Combine(job, "Previews")));
            XmlNode asset = Load(File.ReadAllText(Path.Combine(job, "AssetInfo"))).SelectSingleNode("ASSETINFO/SECTION/DIGITALASSET");
            Assert.Equal("Red car", asset.SelectSingleNode("DESCRIPTION").InnerText);
            // Without additional info the facet comes through as stored, 10 by 5.
            Assert.Equal("<PHOTO><WIDTH>10</WIDTH><HEIGHT>5</HEIGHT></PHOTO>", asset.SelectSingleNode("DIGITALASSET_PHOTO[@TYPE='RELATION']").InnerXml);
        }

        [Fact]
        public void CatalogJobOfAnAssetTypeWithoutFacetsWritesTheAssetInfo()
        {
            SeedCatalogedAsset(false);
            // The TYPE records now carry no relationships, so the asset has no facet to collect.
            fixture.WriteStore("TYPE", "<TYPECOLLECTION><TYPE><TYPEID>1</TYPEID><TYPENAME>DIGITALASSET</TYPENAME><OBJECTTYPE>ENTITY</OBJECTTYPE>"
                + "<PRIMARYKEY>DIGITALASSETID</PRIMARYKEY></TYPE></TYPECOLLECTION>");

            string job = CatalogAndWaitForJob("9", "3", null);

            Assert.NotNull(job);
            Assert.True(File.Exists(Path.Combine(job, "Originals", "car.jpg")));
            Assert.Equal("car.jpg", Load(File.ReadAllText(Path.Combine(job, "AssetInfo"))).SelectSingleNode("ASSETINFO/SECTION/DIGITALASSET/NAME").InnerText);
        }

        [Fact]
        public void CatalogerStateOfARemoteCatalogerComesFromTheInfrastructureService()
        {
            Microsoft.Win32.Registry.SetValue(DamFixture.WelbezaKey + @"\CATALOGER", "Communication Protocol", "http://");
            Microsoft.Win32.Registry.SetValue(DamFixture.WelbezaKey + @"\CATALOGER", "Server Address", "127.0.0.1");
            DAM_CheckIn checkIn = new DAM_CheckIn(S, U, T, L);

            // The stand-in service itself runs in the IisHost process on this machine.
            Assert.True(checkIn.IsServiceRunning("IisHost"));
            // A process name that runs nowhere gives false.
            Assert.False(checkIn.IsServiceRunning("NoSuchCatalogerService"));
        }

        [Fact]
        public void AssetDetailsAreRenderedInOrderAndThumbnailsAdded()
        {
            // The last two arguments are the module "DAM" and the theme "Blue". The theme's image
            // folder shows up in the expected thumbnail paths.
            DamCommon common = new DamCommon(S, U, T, L, "DAM", "Blue");
            fixture.WriteStore("FILE", "<FILECOLLECTION><FILE><FILEID>77</FILEID><NAME>x.jpg</NAME><PATH>x.jpg</PATH></FILE></FILECOLLECTION>");
            fixture.Write(@"T1\FileStore\x.jpg", "thumbnail bytes");
            XmlDocument results = Load("<SEARCHOUTPUTXML><SECTIONCOLLECTION><SECTION><SECTIONID>1</SECTIONID></SECTION></SECTIONCOLLECTION>"
                + "<DIGITALASSETCOLLECTION><DIGITALASSET><DIGITALASSETID>1</DIGITALASSETID><DIGITALASSET_CURRENTORIGINALRENDITION><ASSETRENDITION>"
                + "<FILEFORMAT>PDF</FILEFORMAT></ASSETRENDITION></DIGITALASSET_CURRENTORIGINALRENDITION></DIGITALASSET>"
                + "<DIGITALASSET><DIGITALASSETID>2</DIGITALASSETID><DIGITALASSET_CURRENTTHUMBNAILRENDITION><ASSETRENDITION><FILESYSTEM><FILE><OBJECTID>77</OBJECTID>"
                + "<NAME>x.jpg</NAME></FILE></FILESYSTEM></ASSETRENDITION></DIGITALASSET_CURRENTTHUMBNAILRENDITION></DIGITALASSET></DIGITALASSETCOLLECTION></SEARCHOUTPUTXML>");

            // Items are rendered by their Order attribute, not their order in the XML, so B (Order
            // 2) comes after A (Order 1). IsBold='Yes' wraps the value in <b>. A missing Color
            // leaves "color:;" in the style.
            string html = common.PrepareHTMLStructure(new StringBuilder("<ITEMDESCRIPTION><B Order='2' DisplayText='Size'>5</B>"
                + "<A Order='1' DisplayText='Name' IsBold='Yes' Color='red'>x</A></ITEMDESCRIPTION>"));
            // Fills THUMBNAILFILE for each section and asset of the results, and adds
            // LINKEDASSETCOUNT.
            common.GetThumbnailAndUpdateSearchResults(ref results);

            Assert.Equal("<table cellspacing=\"0\" cellpadding=\"0\" border=\"0\"  ><tr valign='top'><td class=\"Text\" style=\"vertical-align:top;\">Name: "
                + "<span style=\"color:red;vertical-align:top\" class=\"Text\"><b>x</b></span></td></tr><tr valign='top'><td class=\"Text\" "
                + "style=\"vertical-align:top;\">Size: <span style=\"color:;vertical-align:top\" class=\"Text\">5</span></td></tr></table>", html);
            // A section gets the theme's default section thumbnail.
            Assert.Equal("/T1/App_Themes/Blue/Images/Default_SectionThumbnail.gif", results.SelectSingleNode("//SECTION/THUMBNAILFILE").InnerText);
            // An asset without a thumbnail rendition gets an icon chosen by its original
            // rendition's format, here PDF.
            Assert.Equal("/T1/App_Themes/Blue/Images/AcroExch.gif", results.SelectSingleNode("//DIGITALASSET[DIGITALASSETID=1]/THUMBNAILFILE").InnerText);
            // A thumbnail file is copied to the tenant's Download folder and named by its FILE
            // object id plus the extension of its name: 77 and x.jpg give 77.jpg.
            Assert.Equal("/T1/Download/77.jpg", results.SelectSingleNode("//DIGITALASSET[DIGITALASSETID=2]/THUMBNAILFILE").InnerText);
            Assert.Equal("thumbnail bytes", File.ReadAllText(fixture.FullPath(@"T1\Download\77.jpg")));
            Assert.Equal("0", results.SelectSingleNode("//DIGITALASSET/LINKEDASSETCOUNT").InnerText);
        }

        [Fact]
        public void SectionUnderAnUnknownParentGivesErrorAndChangesNothing()
        {
            DAM_SectionFacad sections = new DAM_SectionFacad(S, U, T, L);
            CreateSection(sections, "Root", null);
            // The store text is captured before the call, so the assert below can show the failed
            // create wrote nothing.
            string before = fixture.ReadStore("SECTION").OuterXml;
            string input = "<SECTION><NAME>Orphan</NAME><PARENTSECTIONID>99</PARENTSECTIONID></SECTION>";

            string error = sections.ManageSection(ref input, "CREATE");

            // Parent 99 does not exist, and the error comes back as ERRORCOLLECTION XML with code
            // DAM_SECTION_NOTFOUND.
            Assert.Equal("DAM_SECTION_NOTFOUND", Load(error).SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORCODE").InnerText);
            Assert.Equal(before, fixture.ReadStore("SECTION").OuterXml);
        }

        [Fact]
        public void MoveJobWithoutCatalogerMountPointGivesItsErrorAndMovesNothing()
        {
            // Tenant settings with an empty CONFIGURATION root hold no cataloger mount point.
            fixture.Write(@"T1\Configuration\XML\TenantSettings.xml", "<CONFIGURATION/>");
            fixture.Write(@"Job\Original\a.jpg", "x");
            // The folder list names the job folder, its Original subfolder and the one file
            // inside.
            string folders = "<FOLDERCOLLECTION><FOLDER Name=\"Job\"><SUBFOLDER Name='Original'><FILE>" + fixture.FullPath(@"Job\Original\a.jpg")
                + "</FILE></SUBFOLDER></FOLDER></FOLDERCOLLECTION>";

            string error = new DAM_CheckIn(S, U, T, L).MoveJob(fixture.FullPath("Job"), ref folders);

            Assert.Equal("CHECKIN_MOVEJOB_FILEWATCHERMOUNTPOINTNOTEXISTS", Load(error).SelectSingleNode("//ERRORCODE").InnerText);
            // The error leaves the job's file where it was.
            Assert.True(File.Exists(fixture.FullPath(@"Job\Original\a.jpg")));
        }

        [Fact]
        public void SubSectionTreeIsSortedWithoutLeftoversOfTheOldList()
        {
            DAM_SectionFacad sections = new DAM_SectionFacad(S, U, T, L);
            XmlNode config = Load("<TREE><DisplayLayout><Tree><DisplayNodes><TreeNode><TextDataColumn>NAME</TextDataColumn></TreeNode></DisplayNodes></Tree></DisplayLayout></TREE>").DocumentElement;
            // The search output lists subsections Cars (SORTORDER 2) and Boats (SORTORDER 1) under
            // Lib, in that order.
            string output = "<SECTIONCOLLECTION><SECTION><SECTIONID>1</SECTIONID><NAME>Lib</NAME><SECTION_SUBSECTION>"
                + "<SECTION><SECTIONID>2</SECTIONID><NAME>Cars</NAME><SORTORDER>2</SORTORDER></SECTION>"
                + "<SECTION><SECTIONID>3</SECTIONID><NAME>Boats</NAME><SORTORDER>1</SORTORDER></SECTION>"
                + "</SECTION_SUBSECTION></SECTION></SECTIONCOLLECTION>";
            string tree = null;

            sections.GetSubSectionTree(config, output, ref tree);

            XmlNodeList nodes = Load(tree).SelectNodes("TreeNodes/TreeNode");
            Assert.Equal(2, nodes.Count);
            // Sorted by SORTORDER, Boats comes first. Only the two subsections become TreeNode
            // elements; Lib does not.
            Assert.Equal("Boats", nodes[0].Attributes["Text"].Value);
            Assert.Equal("Cars", nodes[1].Attributes["Text"].Value);
            // No text node may be left directly under the root. A missing text node counts as the
            // empty string.
            Assert.Equal("", Load(tree).DocumentElement.SelectSingleNode("text()")?.Value ?? "");
        }

        [Fact]
        public void ObjectTypesComeBackFromTheStateOnANewPage()
        {
            AdvancedSearch first = new AdvancedSearch(S, U, T, L, "DAM", "AdvSearch");
            string types = first.GetObjectTypes();
            // A second facade for the same session and page, as a new request would build it.
            AdvancedSearch next = new AdvancedSearch(S, U, T, L, "DAM", "AdvSearch");

            Assert.Contains("Value=\"DIGITALASSET\"", types);
            // The second call must return exactly what the first one got, restored from the saved
            // page state.
            Assert.Equal(types, next.GetObjectTypes());
        }

        [Fact]
        public void NSearchTokensAreFilledWithEscapedValuesAndDefaults()
        {
            DAM_SectionFacad facade = new DAM_SectionFacad(S, U, T, L);
            // SortColumn is left unset; the expected output has the $SORTCOLUMN$ token filled with
            // NAME.
            facade.SortArguments.SortOrder = "DESC";
            string search = "<SEARCH><SORTORDER>$SORTORDER$</SORTORDER><SORTCOLUMN>$SORTCOLUMN$</SORTCOLUMN><F>$FILTERFIELDNAME$=$FILTERVALUE$</F></SEARCH>";

            // The value "a&b" goes in raw, and the search string is rewritten through ref.
            facade.PrepareNSearchXML("NAME", "a&b", true, ref search);

            // Each $...$ token is replaced, and the value is escaped to a&amp;b so the search
            // stays well-formed XML.
            Assert.Equal("<SEARCH><SORTORDER>DESC</SORTORDER><SORTCOLUMN>NAME</SORTCOLUMN><F>NAME=a&amp;b</F></SEARCH>", search);
        }
    }
}
