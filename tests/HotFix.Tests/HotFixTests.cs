/*
 * Drives the two hotfix programs end to end against the fixture's installation folder and
 * registry, then checks their output. The checks cover files, registry values and logs under the
 * HF1 log folder. The constructor resets the installation files before every test, so each run
 * starts from the files ResetInstallation writes. Tests that change shared registry values put
 * them back in a finally block, because the fixture outlives each test. Some tests bypass the
 * entry point: they call HotFixCommon directly, or use reflection to reach a single migration step
 * for one tenant.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using HotFixCommonWorkSpace;
using Microsoft.Win32;
using Xunit;

namespace HotFix.Tests
{
    [Collection("HotFix")]
    public class HotFixTests
    {
        /// <summary>
        /// Logs for the HF1 step. Per-tenant migration logs and the hotfix log are both read from
        /// here.
        /// </summary>
        private const string Logs = @"Logs\HOTFIXLOGS_6_5_R1_U0_HF1\Logs\";
        private readonly HotFixFixture fixture;

        public HotFixTests(HotFixFixture fixture)
        {
            this.fixture = fixture;
            // xUnit builds a new instance for each test, so this reset runs before every test.
            fixture.ResetInstallation();
        }

        private static int Count(string text, string part)
        {
            // The text is escaped so that parentheses and dots in log messages match literally.
            // For example, "(F1)" would otherwise be read as a regex group.
            return Regex.Matches(text, Regex.Escape(part)).Count;
        }

        // 005 from its start, run twice; the second run skips what the first one did.
        [Fact]
        public void DataMigration_RunsEachFeatureOnceForEveryTenant()
        {
            HotFixFixture.RunProgram("DataMigrationCommonWorkSpaceForHotFix");
            // The second run must find F1 already completed from the first run.
            HotFixFixture.RunProgram("DataMigrationCommonWorkSpaceForHotFix");

            foreach (string tenant in new[] { "T1", "T2" })
            {
                // Each tenant gets its own copy of the solution list, named with the tenant as a
                // prefix.
                Assert.True(File.Exists(fixture.FullPath(@"MigrationBinaries\" + tenant + "_MigrationSolutionListConfiguration_From_65_R1_U0_HF0_To_65_R1_U0_HF1.xml")));
                string log = fixture.Read(Logs + tenant + "_65_R1_U0_HF0_To_65_R1_U0_HF1_MigrationLog.txt");
                // Across two runs, F1 starts once (first run) and is reported completed once
                // (second run). F2 arrives already processed, so it is reported completed in both
                // runs, giving a count of 2.
                Assert.Equal(1, Count(log, "Starting Migration for Feature:  F1"));
                Assert.Equal(1, Count(log, "Cannot continue with data migration for feature (F1) as it is already completed."));
                Assert.Equal(2, Count(log, "Cannot continue with data migration for feature (F2) as it is already completed."));
            }
            Assert.Empty(fixture.ErrorFiles());
        }

        // 008 from its start fills the dropped files, carries the tenants over and seeds the share.
        [Fact]
        public void PostInstallationUpdate_FillsTheDroppedFilesAndCarriesTheTenantsOver()
        {
            string share = Path.Combine(fixture.Root, "share") + "/";
            // The value is removed so the program has to write it back. Passing false means a
            // missing value does not throw.
            Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Welbeza", true).DeleteValue("CommunicationProtocol_For_ExternalAccess", false);
            // The placeholders below must be replaced: localhost, the upload assembly name between
            // $AL$ markers, and the share root token.
            fixture.Write(@"Binaries\DAMJobCopy.exe.Config", "<appSettings><add key=\"WS\" value=\"http://localhost/ALServices\"/>" +
                "<add key=\"ASM\" value=\"$AL$UPLOADASSEMBLYNAME$AL$\"/><add key=\"ROOT\" value=\"$SHAREDRIVEROOT$\"/></appSettings>");
            fixture.Write(@"Configuration\XML\Welbeza.xml", "<Welbeza><TenantList/></Welbeza>");
            // The backup of the earlier installation holds the tenants T1 and T2, which must end
            // up in the new, empty tenant list.
            fixture.Write(@"OldInstallationBackup_Before_6_5_R1_U0_HF1\Configuration\XML\Welbeza.xml",
                "<Welbeza><TenantList><Tenant Name=\"T1\"/><Tenant Name=\"T2\"/></TenantList></Welbeza>");
            // Only the files named in this backup list are treated as dropped files to fill.
            fixture.Write("ALBackupFileList_6_5_R1_U0_HF1.xml", "<Files><File>" + fixture.InstallDir + @"Binaries\DAMJobCopy.exe.Config</File>" +
                "<File>" + fixture.InstallDir + @"Configuration\XML\Welbeza.xml</File></Files>");

            HotFixFixture.RunProgram("PostInstallationUpdateForHotFix");

            // Expected results: localhost becomes the WebServices address from the migration
            // configuration, the assembly token becomes the installed ALCommonExtension.dll path,
            // and the share token becomes the configured share root.
            Assert.Equal("<appSettings><add key=\"WS\" value=\"http://127.0.0.1/ALServices\"/><add key=\"ASM\" value=\"" + fixture.InstallDir +
                @"Binaries\ALCommonExtension.dll""/><add key=""ROOT"" value=""" + share + "\"/></appSettings>", fixture.Read(@"Binaries\DAMJobCopy.exe.Config"));
            XmlDocument welbeza = new XmlDocument();
            welbeza.LoadXml(fixture.Read(@"Configuration\XML\Welbeza.xml"));
            Assert.Equal(2, welbeza.SelectNodes("Welbeza/TenantList/Tenant[@Name='T1' or @Name='T2']").Count);
            Assert.True(Directory.Exists(share + "DashboardImages"));
            Assert.Equal("HTTP://", Registry.GetValue(HotFixFixture.WelbezaKey, "CommunicationProtocol_For_ExternalAccess", null));
            Assert.Contains("Updated file " + fixture.InstallDir + @"Binaries\DAMJobCopy.exe.Config", fixture.Read(Logs + "1_PostInstallationUpdateLog.txt"));
        }

        // A share that still holds the earlier installation's copy of a dropped file gets the new one; the installer goes on.
        [Fact]
        public void PostInstallationUpdate_ReplacesTheEarlierInstallationsCopyOnTheShare()
        {
            // This copy on the share plays the earlier installation's file, holding a tenant named
            // "Old".
            string shared = Path.Combine(fixture.Root, "share", "Configuration", "XML", "Welbeza.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(shared));
            File.WriteAllText(shared, "<Welbeza><TenantList><Tenant Name=\"Old\"/></TenantList></Welbeza>");
            fixture.Write(@"Configuration\XML\Welbeza.xml", "<Welbeza><TenantList/></Welbeza>");
            fixture.Write(@"OldInstallationBackup_Before_6_5_R1_U0_HF1\Configuration\XML\Welbeza.xml", "<Welbeza><TenantList><Tenant Name=\"T1\"/></TenantList></Welbeza>");
            fixture.Write("ALBackupFileList_6_5_R1_U0_HF1.xml", "<Files><File>" + fixture.InstallDir + @"Configuration\XML\Welbeza.xml</File></Files>");

            HotFixFixture.RunProgram("PostInstallationUpdateForHotFix");

            // The share copy must now match the installation's updated file exactly.
            Assert.Equal(fixture.Read(@"Configuration\XML\Welbeza.xml"), File.ReadAllText(shared));
            Assert.DoesNotContain("aborting installer", fixture.Read(Logs + "WelbezaHotFixLog6_5_R1_U0_HF1.txt"));
        }

        // With a share root, the tenant template's session state points at the configured state service machine.
        [Fact]
        public void PostInstallationUpdate_GivesTheTenantTemplateTheStateServiceAddress()
        {
            // The same configuration as the reset, plus an AspNetStateService address.
            fixture.Write(@"GARRETRA MOM Updates\MigrationConfiguration.xml", "<MigrationConfiguration><DeploymentDetails><WebServices>127.0.0.1</WebServices><SharedDriveRoot_Solutions>"
                + Path.Combine(fixture.Root, "share") + "/</SharedDriveRoot_Solutions><AspNetStateService>10.0.0.5</AspNetStateService></DeploymentDetails></MigrationConfiguration>");
            fixture.Write(@"ClientTemplate\Web.Config", "<sessionState mode=\"StateServer\" stateConnectionString=\"tcpip=$ASPNETSTATESERVICEIP$:42424\"/>");
            fixture.Write("ALBackupFileList_6_5_R1_U0_HF1.xml", "<Files><File>" + fixture.InstallDir + @"ClientTemplate\Web.Config</File></Files>");

            HotFixFixture.RunProgram("PostInstallationUpdateForHotFix");

            // Only the placeholder changes; mode and port stay as written.
            Assert.Equal("<sessionState mode=\"StateServer\" stateConnectionString=\"tcpip=10.0.0.5:42424\"/>", fixture.Read(@"ClientTemplate\Web.Config"));
        }

        // On a Cataloger without the web service, the FLV queue path follows the FLV generator's own network setting.
        [Fact]
        public void PostInstallationUpdate_OnACataloger_TakesTheFLVQueuePathFromTheFLVGeneratorsNetworkSetting()
        {
            // This configuration has no WebServices entry, only the FLV generator's address.
            fixture.Write(@"GARRETRA MOM Updates\MigrationConfiguration.xml", "<MigrationConfiguration><DeploymentDetails><FLVGenerator>10.0.0.7</FLVGenerator></DeploymentDetails></MigrationConfiguration>");
            // The FLV generator is marked as not on the same network. The queue path below is
            // expected to become an HTTP address to that machine.
            fixture.Write(@"Binaries\Cataloger.exe.Config", "<configuration><appSettings><add key=\"IMAGEPROCESSOR_ISONSAMENETWORK\" value=\"TRUE\"/>" +
                "<add key=\"FLVGENERATOR_ISONSAMENETWORK\" value=\"FALSE\"/></appSettings></configuration>");
            fixture.Write(@"Configuration\XML\MediaRequestRouter.xml", "<MEDIAPROCESSORS><UNDELIVEREDQPATH/><FLV>$MP_FLVGENERATORPROCESSOR_QPATH$</FLV></MEDIAPROCESSORS>");
            fixture.Write("ALBackupFileList_6_5_R1_U0_HF1.xml", "<Files><File>" + fixture.InstallDir + @"Configuration\XML\MediaRequestRouter.xml</File></Files>");
            // Switches the machine to a Cataloger without solutions or web services. The finally
            // block restores the fixture's values whether or not the program throws.
            Registry.SetValue(HotFixFixture.WelbezaKey, "CatalogerInstalled", "1");
            Registry.SetValue(HotFixFixture.WelbezaKey, "SolutionsInstalled", "0");
            Registry.SetValue(HotFixFixture.WelbezaKey, "WebServicesInstalled", "0");
            try
            {
                HotFixFixture.RunProgram("PostInstallationUpdateForHotFix");
            }
            finally
            {
                Registry.SetValue(HotFixFixture.WelbezaKey, "CatalogerInstalled", "0");
                Registry.SetValue(HotFixFixture.WelbezaKey, "SolutionsInstalled", "1");
                Registry.SetValue(HotFixFixture.WelbezaKey, "WebServicesInstalled", "1");
            }

            Assert.Contains("<FLV>HTTP://10.0.0.7/msmq/Private$/</FLV>", fixture.Read(@"Configuration\XML\MediaRequestRouter.xml"));
        }

        // What both programs rest on - the service address from the installed state, the tenant calls and AES256.
        [Fact]
        public void HotFixCommon_ReachesTheInfrastructureServiceFromTheInstalledState()
        {
            string[] tenants;
            // A null return means no error. The tenants come back in the order of Tenants.xml.
            Assert.Null(HotFixCommon.GetTenantList(out tenants));
            Assert.Equal(new[] { "T1", "T2" }, tenants);

            string language = null;
            Assert.Null(HotFixCommon.GetTenantSettings("T1", "LANGUAGE", ref language));
            Assert.Equal("en-US", language);

            ulong sessionID = 0;
            string userXml = null;
            // An empty or null result means the impersonation succeeded, and the session ID must
            // then be set.
            Assert.True(String.IsNullOrEmpty(HotFixCommon.ImpersonateUser("T1", ref sessionID, ref userXml)));
            Assert.NotEqual(0UL, sessionID);

            string encrypted = HotFixCommon.encryptStringUsingAES256("secret");
            Assert.DoesNotContain("secret", encrypted);
            Assert.Equal("secret", HotFixCommon.decryptStringUsingAES256(encrypted));
        }

        // The harmless mistake: a tenant the service does not know stops the tenant's step through AbortInstaller.
        [Fact]
        public void DataMigration_ForATenantTheServiceDoesNotKnow_WritesTheErrorAndAborts()
        {
            Assembly program = Assembly.Load("DataMigrationCommonWorkSpaceForHotFix");
            // The returned instance is not kept; only its construction runs before the step is
            // created.
            Activator.CreateInstance(program.GetType("DataMigrationCommonWorkSpaceForHotFix.ExecuteMigrationUpdatesForHotFix"));
            object step = Activator.CreateInstance(program.GetType("DataMigrationCommonWorkSpaceForHotFix.DataMigration65_R1_U0_HF0_To_65_R1_U0_HF1"));
            XmlDocument hotFixList = new XmlDocument();
            hotFixList.Load(fixture.FullPath(@"BRALAVEL HotFixes\BRALAVELHotFixesList.xml"));

            // Tenant T9 is not in Tenants.xml. The step receives the single hotfix entry from the
            // list as an XPath navigator node.
            step.GetType().GetMethod("ExecuteDataMigration65_R1_U0_HF0_To_65_R1_U0_HF1").Invoke(step,
                new object[] { "T9", hotFixList.CreateNavigator().SelectSingleNode("WelbezaHotFixList/WelbezaHotFixes/WelbezaHotFix") });

            Assert.Contains("Error occured in ImpersonateUser while executing data migration", fixture.Read(Logs + "T9_65_R1_U0_HF0_To_65_R1_U0_HF1_MigrationLog.txt"));
            Assert.NotEmpty(fixture.ErrorFiles());
        }

        // HotFixCommon.ImpersonateUser hands back the service's error text and leaves the session unset.
        [Fact]
        public void ImpersonateUser_ReturnsTheErrorText_ForAnUnknownTenantOrAnEmptySystemUser()
        {
            ulong sessionID = 0;
            string userXml = null;
            // The service's error text comes back unchanged as the return value.
            Assert.Equal("Tenant \"T9\" does not exist.", HotFixCommon.ImpersonateUser("T9", ref sessionID, ref userXml));

            // An empty system user name in the registry must be rejected before any session is
            // given out. The finally block puts the fixture's name back.
            Registry.SetValue(HotFixFixture.EncryptionKey, "SystemUserName", "");
            try
            {
                Assert.Equal("User name is empty.", HotFixCommon.ImpersonateUser("T1", ref sessionID, ref userXml));
            }
            finally
            {
                Registry.SetValue(HotFixFixture.EncryptionKey, "SystemUserName", "system");
            }
            // Neither failing call may set the session ID.
            Assert.Equal(0UL, sessionID);
        }

        // Without a tenant list the data migration touches no tenant: it logs, writes the error and aborts.
        [Fact]
        public void DataMigration_WithoutTheTenantList_WritesTheErrorAndAborts()
        {
            File.Delete(fixture.FullPath(@"ALServices\Tenants.xml"));

            HotFixFixture.RunProgram("DataMigrationCommonWorkSpaceForHotFix");

            Assert.Contains("Unable to get the tenant list.Hence, aborting installer.", fixture.Read(Logs + "WelbezaHotFixLog6_5_R1_U0_HF1.txt"));
            Assert.NotEmpty(fixture.ErrorFiles());
            // The pattern matches only per-tenant copies such as T1_..., so an empty result shows
            // no tenant was processed.
            Assert.Empty(Directory.GetFiles(fixture.FullPath("MigrationBinaries"), "T*_*"));
        }
    }
}
