/*
 * Drives the calendar dashboard channel end to end through Program.RunChannel on a shared
 * installation. It then checks the HTML, the channel file list and the XML or xlsx file the run
 * leaves in the outbox. Each channel test loads the sample request and removes nodes to choose a
 * case: dropping GENERATEEXCELREPORT gives the XML data file, and keeping it gives a workbook. The
 * remaining tests call the Helper date, sorting, formatting and link routines directly, on a
 * channel whose tenant and page IDs come from NewChannel and reappear inside the links they check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Welbeza.Services.WindowsService.DashboardGenerator;
using Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCacheManager;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon;
using Xunit;

namespace Dashboard.Tests
{
    /// <summary>
    /// The calendar channel run through the service start (Program.RunChannel: worker thread, Wait), and the
    /// Helper rules it rests on.
    /// </summary>
    [Collection("Dashboard")]
    public class DashboardTests
    {
        /// <summary>
        /// Shared by every class in the "Dashboard" collection; xUnit runs the tests of one
        /// collection one after another, so they never write to the same outbox at once.
        /// </summary>
        private readonly DashboardFixture fixture;

        public DashboardTests(DashboardFixture fixture)
        {
            this.fixture = fixture;
            // xUnit builds a new instance for every test, so this reset runs before each one. The
            // checks below expect exactly one file of a kind in the outbox and use Single(), which
            // throws on a leftover file.
            fixture.ResetInstallation();
        }

        private XmlDocument LoadRequest()
        {
            XmlDocument request = new XmlDocument();
            // A fresh load each time, because the tests edit the request in place before running
            // it.
            request.Load(fixture.FixturePath("CalendarRequest.xml"));
            return request;
        }

        private static void Remove(XmlNode node)
        {
            // An attribute is not a child of its element, so RemoveChild cannot take it out; it
            // has to come out of the owner element's attribute collection. The bad-request theory
            // passes an attribute path.
            if (node is XmlAttribute)
                ((XmlAttribute)node).OwnerElement.Attributes.Remove((XmlAttribute)node);
            else
                node.ParentNode.RemoveChild(node);
        }

        /// <summary>A channel of tenant T1 with its context, as the service start builds it.</summary>
        private static CalendarChannel NewChannel()
        {
            // The tenant "T1" and culture "en-US" set here are what the formatting test sees and
            // what the decrypted link query ends with.
            InputParameters input = new InputParameters();
            input.Standardparameters = new StandardParameters("S1", "1", "T1", "en-US");
            CacheManager cache = new CacheManager("T1");
            CalendarChannel channel = new CalendarChannel();
            channel.MyContextData = new ChannelContextData(input, 4, ref cache);
            // These three IDs reappear as DID:1 and PID:2 in the SwitchChannelContents refresh
            // target built from the column configuration.
            channel.DashboardID = "1";
            channel.PageID = "2";
            channel.ChannelID = "3";
            return channel;
        }

        [Fact]
        public void CalendarChannel_March2024_WritesEventAndMergedHolidayToTheOutbox()
        {
            XmlDocument request = LoadRequest();
            // Without GENERATEEXCELREPORT the run writes the XML data file that the Flash calendar
            // loads, not a workbook.
            Remove(request.SelectSingleNode("//Params/GENERATEEXCELREPORT"));

            ChannelContextData context = Program.RunChannel(request.DocumentElement);

            // The second argument only puts the channel's own error text into the failure message
            // when the run reports one.
            Assert.False(context.OutputData.ContainsKey("Error"), Convert.ToString(context.OutputData.ContainsKey("Error") ? context.OutputData["Error"] : null));
            string dataXml = Directory.GetFiles(fixture.OutBox, "*.xml").Single();
            // The page points the player at the data file by its tenant outbox path, so the file
            // name in the HTML must match the file written.
            Assert.Contains("name=\"flashvars\" value=\"SourceXmlPath=/T1/Outbox/" + Path.GetFileName(dataXml) + "&", (string)context.OutputData["HTML"]);
            Assert.Equal(Path.GetFileName(dataXml), ((XmlNode)context.OutputData["ChannelFiles"]).SelectSingleNode("FILESYSTEM/FILE/NAME").InnerText);

            XmlDocument data = new XmlDocument();
            data.Load(dataXml);
            XmlElement events = (XmlElement)data.SelectSingleNode("Calendar/Events");
            // The request's dates give a range of the whole of March, written as yyyy/MM/dd.
            Assert.Equal("2024/03/01", events.GetAttribute("Start"));
            Assert.Equal("2024/03/31", events.GetAttribute("End"));
            XmlElement launch = (XmlElement)events.SelectSingleNode("Event[@name='Launch']");
            Assert.Equal("2024/03/05", launch.GetAttribute("startdate"));
            // The single-day launch gets an end date one day after its start date.
            Assert.Equal("2024/03/06", launch.GetAttribute("enddate"));
            // The display name uses the tenant's dd/MM/yyyy format, so 5 March shows as
            // 05/03/2024.
            Assert.Equal("Launch - 05/03/2024", launch.GetAttribute("MonthDisplayName"));
            Assert.StartsWith("/Planner/ASPX/MarketingEvent.aspx?Param=", launch.GetAttribute("link"));
            // The two holidays of 2024/03/25 become one event; the store answers them sorted by REASON.
            XmlElement holiday = (XmlElement)events.SelectNodes("Event[@objecttype='Holiday']").Cast<XmlNode>().Single();
            Assert.Equal("Bank Holiday,Holi", holiday.GetAttribute("name"));
            Assert.Equal("2024/03/25", holiday.GetAttribute("startdate"));
            Assert.Equal("91", ((XmlElement)data.SelectSingleNode("Calendar/QuarterDefinition/Quarters/Quarter")).GetAttribute("QTotalDays"));
        }

        [Fact]
        public void CalendarChannel_GenerateExcelReport_WritesTheMonthsEventRows()
        {
            // The request is left whole here, so GENERATEEXCELREPORT is present and the run writes
            // an xlsx instead of the XML data file.
            ChannelContextData context = Program.RunChannel(LoadRequest().DocumentElement);

            Assert.False(context.OutputData.ContainsKey("Error"));
            string xlsx = Directory.GetFiles(fixture.OutBox, "*.xlsx").Single();
            // An xlsx file is a zip package of SpreadsheetML parts, so the sheet and workbook are
            // read as plain XML entries.
            using (ZipArchive archive = ZipFile.OpenRead(xlsx))
            {
                XmlDocument workbook = LoadEntry(archive, "xl/workbook.xml");
                // The first child of the workbook root is the sheets element, and its first child
                // is the first sheet.
                Assert.Equal("Team-Month", workbook.DocumentElement.FirstChild.FirstChild.Attributes["name"].Value);

                XmlDocument sheet = LoadEntry(archive, "xl/worksheets/sheet1.xml");
                XmlNamespaceManager ns = new XmlNamespaceManager(sheet.NameTable);
                ns.AddNamespace("s", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
                // Only inline-string cells (is/t) are read, so a row whose cells hold no inline
                // text comes out as an empty string. Each row becomes its cell texts joined with "
                // | ".
                List<string> rows = sheet.SelectNodes("//s:row", ns).Cast<XmlNode>()
                    .Select(row => string.Join(" | ", row.SelectNodes("s:c/s:is/s:t", ns).Cast<XmlNode>().Select(cell => cell.InnerText))).ToList();
                // The April event lies outside the range and gets no row.
                Assert.Equal(new[] { "March 2024", "", "Events", "Name | Start", "Launch | 05/03/2024", "", "" }, rows);
            }
        }

        private static XmlDocument LoadEntry(ZipArchive archive, string name)
        {
            XmlDocument document = new XmlDocument();
            using (Stream stream = archive.GetEntry(name).Open())
                document.Load(stream);
            return document;
        }

        [Fact]
        public void CalendarChannel_ParamsWithoutEndDate_ShowsTheCurrentMonth()
        {
            XmlDocument request = LoadRequest();
            Remove(request.SelectSingleNode("//Params/GENERATEEXCELREPORT"));
            // With ENDDATE gone, the range falls back to the month of the day the test runs.
            Remove(request.SelectSingleNode("//Params/ENDDATE"));

            ChannelContextData context = Program.RunChannel(request.DocumentElement);

            Assert.False(context.OutputData.ContainsKey("Error"), Convert.ToString(context.OutputData.ContainsKey("Error") ? context.OutputData["Error"] : null));
            XmlDocument data = new XmlDocument();
            data.Load(Directory.GetFiles(fixture.OutBox, "*.xml").Single());
            XmlElement events = (XmlElement)data.SelectSingleNode("Calendar/Events");
            // The expected range is computed from the clock in the same way: the first of this
            // month through the day before the first of the next. For February 2024 that gives
            // 2024/02/01 to 2024/02/29.
            DateTime month = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            // The quoted slashes keep a literal "/" whatever the current culture's date separator
            // is.
            Assert.Equal(month.ToString("yyyy'/'MM'/'dd"), events.GetAttribute("Start"));
            Assert.Equal(month.AddMonths(1).AddDays(-1).ToString("yyyy'/'MM'/'dd"), events.GetAttribute("End"));
        }

        [Fact]
        public void CalendarChannel_UserWithoutCountry_StillShowsTheEvents()
        {
            // User 1 is rewritten without a COUNTRY element; the run must still succeed and keep
            // the Launch event.
            fixture.WriteStore("USER", "<USERCOLLECTION NEXTID=\"2\"><USER><USERID>1</USERID><LOGINNAME>asha</LOGINNAME></USER></USERCOLLECTION>");
            XmlDocument request = LoadRequest();
            Remove(request.SelectSingleNode("//Params/GENERATEEXCELREPORT"));

            ChannelContextData context = Program.RunChannel(request.DocumentElement);

            Assert.False(context.OutputData.ContainsKey("Error"), Convert.ToString(context.OutputData.ContainsKey("Error") ? context.OutputData["Error"] : null));
            XmlDocument data = new XmlDocument();
            data.Load(Directory.GetFiles(fixture.OutBox, "*.xml").Single());
            Assert.NotNull(data.SelectSingleNode("Calendar/Events/Event[@name='Launch']"));
        }

        [Theory]
        [InlineData("//DisplayLayout/@XSLTFileName")]
        public void CalendarChannel_BadRequest_GivesTheErrorOutputAndReturns(string missing)
        {
            XmlDocument request = LoadRequest();
            Remove(request.SelectSingleNode(missing));

            // The run is started on a worker task so that a start that never returns fails the
            // wait below instead of blocking the test run.
            Task<ChannelContextData> run = Task.Run(() => Program.RunChannel(request.DocumentElement));

            Assert.True(run.Wait(TimeSpan.FromSeconds(60)), "the service start did not return");
            Assert.True(run.Result.OutputData.ContainsKey("Error"));
            // Even on failure the channel hands back HTML: an error div carrying the channel's ID
            // from the request.
            Assert.StartsWith("<div class=\"ChannelError\" ChannelID=\"3\"", (string)run.Result.OutputData["HTML"]);
        }

        [Fact]
        public void Helper_NodeListAndDateRules()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<r><c Order='2' n='b'/><c n='z'/><c Order='1' n='a'/></r>");
            // Elements are ordered by their Order value, and the one with no Order attribute ("z")
            // comes last.
            XmlNodeList sorted = Helper.GetSortedNodeListByAttribute(doc.DocumentElement.SelectNodes("c"), "Order");
            Assert.Equal("a,b,z", string.Join(",", sorted.Cast<XmlElement>().Select(c => c.GetAttribute("n"))));

            // The input is read as year/month/day, giving DAY 8 and MONTH 7 unpadded, while the
            // time fields are filled with "00".
            Assert.Equal("<DAY>8</DAY><MONTH>7</MONTH><YEAR>2008</YEAR><HOUR>00</HOUR><MINUTE>00</MINUTE><SECOND>00</SECOND>", Helper.ConvertPassedDateToString("2008/7/8"));
            // Reads the DAY, MONTH and YEAR elements back into a date at midnight.
            Assert.Equal(new DateTime(2008, 7, 8), Helper.ConvertPassedStringToDate("<DAY>8</DAY><MONTH>7</MONTH><YEAR>2008</YEAR>"));
            doc.LoadXml("<D><DAY>5</DAY><MONTH>3</MONTH><YEAR>2024</YEAR></D>");
            // The same parts read through PrepareDate come back at 12:00 rather than midnight.
            Assert.Equal(new DateTime(2024, 3, 5, 12, 0, 0), Helper.PrepareDate(doc.DocumentElement));

            doc.LoadXml("<I><HEIGHT>250</HEIGHT><WIDTH>100</WIDTH></I>");
            int height, width;
            Helper.GetImageHeightWidth(doc.DocumentElement, out height, out width);
            // For this 250 by 100 image, both the height and the width come back halved.
            Assert.Equal(new[] { 125, 50 }, new[] { height, width });
            // Letters are kept, while the comma, apostrophe and both parentheses are each replaced
            // by a code set between "AL" markers.
            Assert.Equal("aAL6ALbAL3ALAL4ALcAL5AL", Helper.EncodeJavascriptParamterChar("a,b'(c)"));
        }

        [Fact]
        public void Helper_FormatsWithTheTenantSettings()
        {
            ChannelContextData context = NewChannel().MyContextData;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<D><DAY>5</DAY><MONTH>3</MONTH><YEAR>2024</YEAR></D>");
            string date, dateTime;

            Helper.GetFormatedDate(ref context, doc.DocumentElement, out date, out dateTime);

            // The tenant's settings give dates as dd/MM/yyyy, so 5 March 2024 comes out as
            // 05/03/2024.
            Assert.Equal("05/03/2024", date);
            Assert.Equal("1,234.50", Helper.GetFormattedFloat(ref context, "1234.5"));
            Assert.Equal("USD 1,234.50", Helper.GetFormattedCurrency(ref context, "USD", "1234.5"));
            // The numeric field drops the decimals and rounds: 1234.5 becomes 1,235, while the
            // float form keeps two places.
            Assert.Equal("1,235", Helper.GetFormattedNumericField(ref context, "1234.5"));
        }

        [Fact]
        public void Helper_BuildsLinksFromTheColumnConfiguration()
        {
            ChannelBase channel = NewChannel();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<X><OBJ><ID>7</ID><NAME>O'Neil</NAME></OBJ></X>");
            // LoadXml below replaces the document's content, but this old root stays a detached
            // node that still holds its OBJ child, so the link code can read it.
            XmlNode record = doc.DocumentElement;

            doc.LoadXml("<Column Url='/x/a.aspx'><UrlParam><Param Name='RID' ColumnName='ID' isStatic='No' NavigationPath='OBJ'/><Param Name='M' Value='1'/></UrlParam></Column>");
            string href = Helper.PrepareNavigationDetails(doc.DocumentElement, record, ref channel).ToString();
            // The result has the form href="…" target="_blank"; this takes the text between the
            // first quote and the quote before target.
            string url = href.Substring(href.IndexOf('"') + 1, href.LastIndexOf("\" target") - href.IndexOf('"') - 1);
            Assert.StartsWith("/x/a.aspx?Param=", url);
            // The query after Param= is encrypted. Decrypted, it ends with the tenant and
            // language, then RID read from OBJ/ID (7), then the static M=1, in column order.
            Assert.EndsWith("&TenantName=T1&Language=en-US&RID=7&M=1", Welbeza.ALCommon.Decrypt(url.Substring("/x/a.aspx?Param=".Length)));
            Assert.EndsWith("\" target=\"_blank\"", href);

            doc.LoadXml("<Column Url='#' URLType='SWITCHCHANNELCONTENTJAVASCRIPT'><JavaScriptParam><Param Value=\"'12'\"/><Param ColumnName='NAME' isStatic='No' NavigationPath='OBJ'/></JavaScriptParam>"
                + "<UrlParam><Param Name='ID' ColumnName='ID' isStatic='No' NavigationPath='OBJ' isChannelParam='Yes'/></UrlParam></Column>");
            string onclick = Helper.PrepareNavigationDetails(doc.DocumentElement, record, ref channel).ToString();
            // The apostrophe in O'Neil is encoded as in EncodeJavascriptParamterChar. The channel
            // ID of the refresh target is the first JavaScriptParam (12), not the channel's own ID
            // (3).
            Assert.StartsWith("onclick =\"Javascript:SwitchChannelContents(this,'OAL3ALNeil','Div_Channel_Refresh_DID:1_PID:2_CID:12','DID:1_PID:2_CID:12','", onclick);
            // Splitting on apostrophes, index 7 is the text of the fifth argument, the quoted
            // value after the target ID.
            string additionalInfo = onclick.Split('\'')[7];
            // That argument carries the parameters marked isChannelParam, here ID 7 read through
            // OBJ, wrapped in AdditionalInfo/Params.
            Assert.Equal("<AdditionalInfo><Params><ID>7</ID ></Params></AdditionalInfo>", Helper.Decrypt(additionalInfo));
        }
    }
}
