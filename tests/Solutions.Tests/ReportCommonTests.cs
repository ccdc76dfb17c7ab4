/*
 * Checks ReportCommon through its public methods: filter text for each tenant's SQL dialect, the
 * tenant's database connection, Crystal Reports parameters, styles and export, and temp-file, path
 * and URL helpers. Every test builds a fresh ReportCommon with session 11, user 22 and language
 * en, so the tenant name alone decides which database type, and so which syntax, is expected. The
 * shared fixture supplies the installation root that the connection, colour map, report paths and
 * temp folder are read from.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using Welbeza.Solutions;
using Xunit;

namespace Solutions.Tests
{
    [Collection("Solutions")]
    public class ReportCommonTests
    {
        /// <summary>
        /// Range value with two ordered VALUE elements; INRANGE takes Order 1 as the lower and
        /// Order 2 as the upper bound, so 3 and 9 become BETWEEN 3 AND 9.
        /// </summary>
        private const string Range = "<FILTER><EXPRESSIONVALUE><VALUE Order='1'>3</VALUE><VALUE Order='2'>9</VALUE></EXPRESSIONVALUE></FILTER>";
        private readonly SolutionsFixture fixture;

        public ReportCommonTests(SolutionsFixture fixture)
        {
            this.fixture = fixture;
        }

        private static ReportCommon Report(string tenantName)
        {
            return new ReportCommon("11", "22", tenantName, "en");
        }

        [Fact]
        public void FilterTextIsBuiltFromTheFilterOperatorAndValues()
        {
            ReportCommon report = Report("T1");

            Assert.Equal(" QTY BETWEEN 3 AND 9", report.GetFilterValue("a", "QTY", "INRANGE", Range, "INTEGER", false));
            // The underscore in x_y is wrapped as [_] so SQL Server LIKE matches it literally
            // rather than as a one-character wildcard, and the literal is quoted with doubled
            // apostrophes.
            Assert.Equal("NAME  LIKE N''%x[_]y%'' ", report.GetFilterValue("a", "NAME", "CONTAINS", "x_y", "STRING", false));
            Assert.Equal("12/13/2026 23:59:59", report.ConvertDateToLimit("12/13/2026", DATELIMIT.UPPER));
        }

        [Fact]
        public void StringFiltersTakeTheirValueForEveryOperatorAndCollateOnlyWhenCaseSensitive()
        {
            ReportCommon report = Report("T1");

            Assert.Equal("NAME  = N''Smith'' ", report.GetFilterValue("a", "NAME", "EQUALTO", " Smith", "STRING", false));
            Assert.Equal("NAME  > N''M'' ", report.GetFilterValue("a", "NAME", "GREATERTHAN", "M", "STRING", false));
            Assert.Equal("NAME  LIKE N''ab%'' COLLATE SQL_Latin1_General_CP1_CS_AS ", report.GetFilterValue("a", "NAME", "STARTSWITH", "ab", "STRING", true));
            // For T2 the percent sign in 50% is escaped with a backslash and followed by an ESCAPE
            // clause, while the leading % stays a wildcard for ENDSWITH.
            Assert.StartsWith("NAME  LIKE '%50\\%' ESCAPE", Report("T2").GetFilterValue("a", "NAME", "ENDSWITH", "50%", "TEXT", false));
            // T2 marks case sensitivity with CASESPECIFIC on the column and a plain single-quoted
            // literal, not a collation.
            Assert.Equal("NAME (CASESPECIFIC)  = 'Ab' ", Report("T2").GetFilterValue("a", "NAME", "EQUALTO", "Ab", "STRING", true));
        }

        [Fact]
        public void AnApostropheInAnEqualToValueStaysInsideTheDoublyQuotedLiteral()
        {
            // Each apostrophe in O'Neil becomes four &apos; entities, so the value cannot close
            // the doubly quoted N''...'' literal early.
            Assert.Equal("NAME  = N''O&apos;&apos;&apos;&apos;Neil'' ", Report("T1").GetFilterValue("a", "NAME", "EQUALTO", "O'Neil", "STRING", false));
        }

        [Fact]
        public void AnOperatorThatIsNoReportOperatorIsRefused()
        {
            // BEGINSWITH is not an accepted operator, so the call throws instead of returning
            // text.
            Assert.Throws<ArgumentException>(() => Report("T1").GetFilterValue("a", "NAME", "BEGINSWITH", "x", "STRING", false));
            Assert.Null(Report("T3").GetFilterValue("a", "QTY", "INRANGE", Range, "INTEGER", false));
        }

        [Fact]
        public void OracleDatesAreConvertedOnce()
        {
            string date = "<FILTER><EXPRESSIONVALUE><VALUE><DAY>13</DAY><MONTH>12</MONTH><YEAR>2026</YEAR><HOUR>10</HOUR><MINUTE>30</MINUTE><SECOND>0</SECOND></VALUE></EXPRESSIONVALUE></FILTER>";
            // The separate date parts must be formatted only once into a single to_timestamp call,
            // 13 December 2026 10:30:00 giving 13-DEC-26 10.30.00.
            Assert.Equal(" DUE  = to_timestamp('13-DEC-26 10.30.00','DD-MON-YY HH24.MI.SSXFF')", Report("T3").PrepareDateFilterForOracle("DUE", " =", date).ToString());
            Assert.Equal("to_timestamp('13-DEC-26 00.00.00','DD-MON-YY HH24.MI.SSXFF')", Report("T3").ConvertDateToLimit("12/13/2026", DATELIMIT.LOWER));
        }

        [Fact]
        public void TheTenantDatabaseSettingGivesTheReportConnection()
        {
            ReportCommon report = Report("T1");
            // The connection is built from the tenant's database setting; server, credentials and
            // a per-tenant database name are checked against the fixture's installation.
            ConnectionInfo connection = report.setDatabaseInformation();

            Assert.Equal("SQLSERVER", report.m_DatabaseType);
            Assert.Equal("ReportServer", connection.ServerName);
            Assert.Equal("WelbezaT1", connection.DatabaseName);
            Assert.Equal("reports", connection.UserID);
            Assert.Equal("Rep0rts", connection.Password);
            Assert.Equal("WelbezaT2", Report("T2").setDatabaseInformation().DatabaseName);
        }

        [Fact]
        public void QueriesRunOnlyOnSqlServer()
        {
            ReportCommon report = Report("T2");

            // T2 is not SQL Server, so table, stored-procedure and update queries all return null
            // instead of running.
            Assert.Null(report.getTableInformation("SELECT NAME FROM USERS"));
            Assert.Null(report.getStoredProcedureInformation("usp_Report", "<PARAMLIST><PARAM><NAME>@ID</NAME><VALUE>1</VALUE></PARAM></PARAMLIST>", "USERS"));
            Assert.Null(report.ExecuteQuery("UPDATE USERS SET NAME = @N", "<PARAMLIST><PARAM><NAME>@N</NAME><VALUE>x</VALUE></PARAM></PARAMLIST>"));
        }

        [Fact]
        public void CrystalReportsAreFilledColouredAndExported()
        {
            ReportCommon report = Report("T1");
            ReportDocument document = new ReportDocument();
            ParameterFields fields = new ParameterFields();
            XmlDocument map = new XmlDocument();
            map.Load(fixture.FullPath(@"T1\Reports\Configuration\XML\ReportCSSColorMap.xml"));
            Section section = new Section();
            string color, name, size, alignment;
            // A new GUID in N format keeps each run's export file name unique under the fixture
            // root.
            string exportPath = Path.Combine(fixture.Root, "export-" + Guid.NewGuid().ToString("N"));

            // With the last argument true the value is split on the $AL$ marker into the discrete
            // values N, S and E; with false, as for Title, the whole string stays one value.
            report.AddParameter(document, "Region", "N$AL$S$AL$E", fields, true);
            report.AddParameter(document, "Title", "Sales", fields, false);
            report.Apply_Style(section, "GroupHeader", map);
            report.ApplyFontStyle("ReportHeader", map, out color, out name, out size, out alignment);

            // fields[0] is Region because it was added first; the same values must also reach the
            // document's own parameter field.
            Assert.Equal(new[] { "N", "S", "E" }, Array.ConvertAll(fields[0].CurrentValues.ToArray(), v => (string)((ParameterDiscreteValue)v).Value));
            Assert.Equal(3, document.DataDefinition.ParameterFields["Region"].CurrentValues.Count);
            Assert.Equal("Sales", ((ParameterDiscreteValue)document.DataDefinition.ParameterFields["Title"].CurrentValues[0]).Value);
            Assert.Equal("GroupHeader", section.SectionFormat.CssClass);
            Assert.Equal(Color.FromArgb(204, 221, 238), section.SectionFormat.BackgroundColor);
            Assert.Equal("255,255,255", color);

            // ExportReport returns the extension it wrote, and the file lands at the given path
            // plus that extension.
            Assert.Equal(".pdf", report.ExportReport(document, exportPath, "PDF"));
            Assert.StartsWith("%PDF", File.ReadAllText(exportPath + ".pdf"));
            Assert.Null(report.ExportReport(document, exportPath, "HTML"));
        }

        [Fact]
        public void ReportPathsParametersAndSectionsComeFromTheSessionAndTheInstallation()
        {
            ReportCommon report = Report("T1");
            XPathNavigator field = new XPathDocument(new StringReader("<Field UIType='CUSTOMSELECTION' Name='Region' DataSource='TABLE' TableName='REGIONS'/>")).CreateNavigator().SelectSingleNode("Field");
            // Temp files live under Temp\<session ID>\, here Temp\11\ from the session the report
            // was built with.
            string tempPath = fixture.FullPath(@"Temp\11\");
            Directory.CreateDirectory(tempPath);
            // File names follow TableName_TreeInput.xml and prefix_FieldName_Output.xml, so
            // REGIONS, F1 and Region name the two files DeleteSelectedValueXml has to remove.
            File.WriteAllText(tempPath + "REGIONS_TreeInput.xml", "<TREE/>");
            File.WriteAllText(tempPath + "F1_Region_Output.xml", "<TREE/>");

            report.DeleteSelectedValueXml(field, "Sales", "F1");

            Assert.False(File.Exists(tempPath + "REGIONS_TreeInput.xml"));
            Assert.False(File.Exists(tempPath + "F1_Region_Output.xml"));
            Assert.Equal(fixture.InstallDir + @"\T1\Dashboard\Rpt1\Layout.xml", ReportCommon.GetReportXMLPath("T1", "Dashboard", "Rpt1", "Layout"));
            Assert.Equal("SessionID=11&UserID=22&TenantName=T1&Language=en", report.GetCommonUrlParam());
            Assert.Equal("Reports - Approvals", report.GetSelectedSection("Approvals"));
            Assert.Equal("", report.GetSelectedSection("Unknown"));
        }
    }
}
