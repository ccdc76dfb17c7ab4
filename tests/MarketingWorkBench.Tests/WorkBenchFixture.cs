using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace MarketingWorkBench.Tests
{
    // An installation folder of its own: tenant T1 of the repository's install/ tree (package definitions, tenant
    // settings) and an entity store seeded through its files (as EntityStore.cs describes them) with users 8 and 9
    // and two briefs that user 9 initiated. The emulated registry points at it.
    public class WorkBenchFixture : IDisposable
    {
        public string InstallationDir;
        private string root;

        public WorkBenchFixture()
        {
            root = Path.Combine(Path.GetTempPath(), "workbench-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
            InstallationDir = Path.Combine(root, "install") + Path.DirectorySeparatorChar;
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install", "T1");
            Copy(Path.Combine(source, "ProcessDefinitions"), Path.Combine(InstallationDir, "T1", "ProcessDefinitions"));
            Copy(Path.Combine(source, "Configuration"), Path.Combine(InstallationDir, "T1", "Configuration"));
            Write("USER", "<USERCOLLECTION><USER><USERID>8</USERID><FIRSTNAME>Eve</FIRSTNAME><LASTNAME>Ng</LASTNAME><EMAILID>eve@example.org</EMAILID><STATUS>Active</STATUS><ISDELETED>0</ISDELETED></USER>"
                + "<USER><USERID>9</USERID><FIRSTNAME>Max</FIRSTNAME><LASTNAME>Roe</LASTNAME><EMAILID>max@example.org</EMAILID><STATUS>Active</STATUS><ISDELETED>0</ISDELETED></USER></USERCOLLECTION>");
            Write("BRIEF", "<BRIEFCOLLECTION><BRIEF><BRIEFID>1</BRIEFID><NAME>Spring</NAME><BRIEFINITIATOR TYPE='RELATION' OBJECT='USER'>9</BRIEFINITIATOR><BRIEF_ASSIGNEDTO_INDIVIDUAL TYPE='RELATION' OBJECT='USER'>9</BRIEF_ASSIGNEDTO_INDIVIDUAL></BRIEF>"
                + "<BRIEF><BRIEFID>2</BRIEFID><NAME>Summer</NAME><BRIEFINITIATOR TYPE='RELATION' OBJECT='USER'>9</BRIEFINITIATOR></BRIEF></BRIEFCOLLECTION>");
            Write("RELATIONSHIPS", "<RELATIONSHIPCOLLECTION><RELATIONSHIP NAME='BRIEFINITIATOR' FROM='BRIEF' OBJECT='USER'/>"
                + "<RELATIONSHIP NAME='PROCESSCOMPLETEACCESS_USER' FROM='WORKFLOWPROCESS' OBJECT='USER'/><RELATIONSHIP NAME='PROCESSCOMPLETEACCESS_GROUP' FROM='WORKFLOWPROCESS' OBJECT='GROUP'/></RELATIONSHIPCOLLECTION>");
            WriteFile(Path.Combine("T1", "ProcessDefinitions", "CampaignPackage.xml"), "<PACKAGE><PACKAGEDEFINITIONID>4</PACKAGEDEFINITIONID><NAME>CAMPAIGN PACKAGE</NAME><PACKAGE_PROCESS>"
                + "<WORKFLOWPROCESS><WORKFLOWPROCESSID>C1</WORKFLOWPROCESSID><PROCESSNAME>Campaign</PROCESSNAME><CURRENTVERSION>Yes</CURRENTVERSION>"
                + "<PROCESS_RELATEDFACETS><FACET><RELATIONSHIPNAME>CAMPAIGN_BUDGET</RELATIONSHIPNAME></FACET><FACET><RELATIONSHIPNAME/></FACET></PROCESS_RELATEDFACETS>"
                + "<PROCESS_ACTIVITY><ACTIVITY><ACTIVITYID>C1A1</ACTIVITYID><ACTIVITYNAME>Brief</ACTIVITYNAME><DURATION>60</DURATION>"
                + "<ACTIVITY_RELATEDFACETS><FACET><RELATIONSHIPNAME>ACTIVITY_CHECKLIST</RELATIONSHIPNAME></FACET></ACTIVITY_RELATEDFACETS></ACTIVITY></PROCESS_ACTIVITY>"
                + "</WORKFLOWPROCESS></PACKAGE_PROCESS></PACKAGE>");
            Write("ACTIVITYINFORMATION", "<ACTIVITYINFORMATIONCOLLECTION><ACTIVITYINFORMATION><ACTIVITYINFORMATIONID>3</ACTIVITYINFORMATIONID></ACTIVITYINFORMATION></ACTIVITYINFORMATIONCOLLECTION>");
            Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Welbeza", "Installed Path", InstallationDir);
        }

        public string DataFile(string EntityType)
        {
            return Path.Combine(InstallationDir, "T1", "Data", EntityType + ".xml");
        }

        public string Read(string EntityType)
        {
            return File.Exists(DataFile(EntityType)) ? File.ReadAllText(DataFile(EntityType)) : null;
        }

        private void Write(string EntityType, string Xml)
        {
            WriteFile(Path.Combine("T1", "Data", EntityType + ".xml"), Xml);
        }

        private void WriteFile(string RelativePath, string Text)
        {
            string file = Path.Combine(InstallationDir, RelativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, Text);
        }

        private static void Copy(string From, string To)
        {
            Directory.CreateDirectory(To);
            foreach (string file in Directory.GetFiles(From))
            {
                File.Copy(file, Path.Combine(To, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(From))
            {
                Copy(folder, Path.Combine(To, Path.GetFileName(folder)));
            }
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }
    }

    // The test classes share one installation: Mono's registry keeps the folder of its first use for the whole run.
    [CollectionDefinition("WorkBench")]
    public class WorkBenchCollection : ICollectionFixture<WorkBenchFixture>
    {
    }
}
