/*
 * Builds the shared environment for the hotfix tests. The constructor fills the registry with
 * installed-component flags and encryption settings, then starts the services. ResetInstallation
 * rewrites the installation files that the tests expect. Read and ErrorFiles read under the
 * installation folder through the base class's FullPath. RunProgram starts a program through its
 * entry point inside the test process, so the program sees the same registry and folders. The
 * collection definition gives every test class in the "HotFix" collection one shared instance.
 */
using System;
using System.IO;
using System.Reflection;
using Welbeza.Tests.Shared;
using Xunit;

namespace HotFix.Tests
{
    /// <summary>
    /// An installation folder and a registry of the run's own (MONO_REGISTRY_PATH, set before the first registry
    /// access of this process), and the stand-in infrastructure service served on a free 127.0.0.1 port by the IIS
    /// stand-in with the same registry. Installed: solutions and web services; hotfix 6.5_R1 U0 HF0 -> HF1.
    /// </summary>
    public sealed class HotFixFixture : TestInstallation
    {
        /// <summary>
        /// Registry key that holds the hash keys and the system user. ImpersonateUser reads the
        /// user name from here, as the empty-user test shows.
        /// </summary>
        public const string EncryptionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\WELBEZA\BRALAVELEncryptionKey";

        public HotFixFixture() : base("hotfix")
        {
            // Every component named here is marked as not installed ("0"). Only solutions and web
            // services are marked as installed below.
            foreach (string component in "BusinessEventsServer Installed;CatalogerInstalled;FLVGenerator MediaProcessor Installed;Illustrator MediaProcessor Installed;ImageProcessor MediaProcessor Installed;InDesign MediaProcessor Installed;MediaServer Installed;MediaStreamingInstalled;MSOfficeProcessor MediaProcessor Installed".Split(';'))
                SetRegistryValue(WelbezaKey, component, "0");
            SetRegistryValue(WelbezaKey, "SolutionsInstalled", "1");
            SetRegistryValue(WelbezaKey, "WebServicesInstalled", "1");
            SetRegistryValue(EncryptionKey, "m_HashKey", "0123456789abcdef0123456789abcdef");
            SetRegistryValue(EncryptionKey, "m_Previous_HashKey", "fedcba9876543210fedcba9876543210");
            SetRegistryValue(EncryptionKey, "SystemUserName", "system");
            SetRegistryValue(EncryptionKey, "SystemUserPwd", "system-password");
            // The registry values are written before this call, so they are already in place when
            // the services start.
            StartServices("site");
        }

        /// <summary>Empties the installation folder and writes the files every job reads.</summary>
        public void ResetInstallation()
        {
            ClearInstallation();
            // The list holds a single hotfix step, from 6.5_R1 U0 HF0 to HF1. The log and error
            // folder names used by ErrorFiles and the tests come from that HF1 target.
            Write(@"BRALAVEL HotFixes\BRALAVELHotFixesList.xml",
                "<WelbezaHotFixList><WelbezaHotFixes><WelbezaHotFix Order=\"1\" OldVersionMajorNumber=\"6\" OldVersionMinorNumber=\"5_R1\" OldVersionUpdateNumber=\"0\" OldVersionHotFixNumber=\"0\" " +
                "NewVersionMajorNumber=\"6\" NewVersionMinorNumber=\"5_R1\" NewVersionUpdateNumber=\"0\" NewVersionHotFixNumber=\"1\"/></WelbezaHotFixes></WelbezaHotFixList>");
            // The share root ends in '/'. Tests build the same path and compare against it, so the
            // slash must stay.
            Write(@"GARRETRA MOM Updates\MigrationConfiguration.xml",
                "<MigrationConfiguration><DeploymentDetails><WebServices>127.0.0.1</WebServices><SharedDriveRoot_Solutions>" + Path.Combine(Root, "share") + "/</SharedDriveRoot_Solutions></DeploymentDetails></MigrationConfiguration>");
            Write(@"ALServices\Web.Config", "<configuration><appSettings><add key=\"SHAREDDRIVEROOT\" value=\"\"/></appSettings></configuration>");
            // T1 carries LANGUAGE en-US, which GetTenantSettings is expected to return. T2 has no
            // configuration at all.
            Write(@"ALServices\Tenants.xml", "<TenantList><Tenant Name=\"T1\"><CONFIGURATION><LANGUAGE>en-US</LANGUAGE></CONFIGURATION></Tenant><Tenant Name=\"T2\"/></TenantList>");
            // F2 is marked IsProcessed="YES" and F1 is not. The data-migration test relies on this
            // to tell a first run from a repeat.
            Write(@"MigrationBinaries\MigrationSolutionListConfiguration_From_65_R1_U0_HF0_To_65_R1_U0_HF1.xml",
                "<MigrationConfiguration><Solution Name=\"DAM\" DisplayText=\"DAM\"><Feature DisplayText=\"F1\"/><Feature DisplayText=\"F2\" IsProcessed=\"YES\"/></Solution></MigrationConfiguration>");
        }

        public string Read(string relativePath)
        {
            return File.ReadAllText(FullPath(relativePath));
        }

        public string[] ErrorFiles()
        {
            string errors = FullPath(@"Logs\HOTFIXLOGS_6_5_R1_U0_HF1\Errors");
            // When no error folder exists, an empty array is returned, so tests can assert
            // emptiness without creating the folder.
            return Directory.Exists(errors) ? Directory.GetFiles(errors, "Error_*.xml") : new string[0];
        }

        /// <summary>Runs a program from its start, as `mono Program.exe` does.</summary>
        public static void RunProgram(string assemblyName)
        {
            // Main receives one empty argument array. An exception thrown by Main surfaces wrapped
            // in a TargetInvocationException.
            Assembly.Load(assemblyName).EntryPoint.Invoke(null, new object[] { new string[0] });
        }
    }

    /// <summary>
    /// All tests in this collection share one fixture and run one after another. The registry edits
    /// that some tests make and later undo are therefore never seen by another test mid-run.
    /// </summary>
    [CollectionDefinition("HotFix")]
    public class HotFixCollection : ICollectionFixture<HotFixFixture>
    {
    }
}
