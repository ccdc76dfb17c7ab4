using System.IO;
using Welbeza.Tests.Shared;
using Xunit;

namespace MarketingWorkBench.Tests
{
    // An installation folder of its own: tenant T1 of the repository's install/ tree (package definitions, tenant
    // settings, the store's types and relationships) and an entity store seeded through its files (as EntityStore.cs
    // describes them) with users 8 and 9 and two briefs that user 9 initiated. The emulated registry points at it.
    public class WorkBenchFixture : TestInstallation
    {
        public string InstallationDir => InstallDir;

        public WorkBenchFixture() : base("workbench-tests")
        {
            CopyInstall(@"T1\ProcessDefinitions");
            CopyInstall(@"T1\Configuration");
            CopyInstall(@"T1\Data");
            WriteStore("USER", "<USERCOLLECTION><USER><USERID>8</USERID><FIRSTNAME>Eve</FIRSTNAME><LASTNAME>Ng</LASTNAME><EMAILID>eve@example.org</EMAILID><STATUS>Active</STATUS><ISDELETED>0</ISDELETED></USER>"
                + "<USER><USERID>9</USERID><FIRSTNAME>Max</FIRSTNAME><LASTNAME>Roe</LASTNAME><EMAILID>max@example.org</EMAILID><STATUS>Active</STATUS><ISDELETED>0</ISDELETED></USER></USERCOLLECTION>");
            WriteStore("BRIEF", "<BRIEFCOLLECTION><BRIEF><BRIEFID>1</BRIEFID><NAME>Spring</NAME><BRIEFINITIATOR TYPE='RELATION' OBJECT='USER'>9</BRIEFINITIATOR><BRIEF_ASSIGNEDTO_INDIVIDUAL TYPE='RELATION' OBJECT='USER'>9</BRIEF_ASSIGNEDTO_INDIVIDUAL></BRIEF>"
                + "<BRIEF><BRIEFID>2</BRIEFID><NAME>Summer</NAME><BRIEFINITIATOR TYPE='RELATION' OBJECT='USER'>9</BRIEFINITIATOR></BRIEF></BRIEFCOLLECTION>");
            Write(Path.Combine("T1", "ProcessDefinitions", "CampaignPackage.xml"), "<PACKAGE><PACKAGEDEFINITIONID>4</PACKAGEDEFINITIONID><NAME>CAMPAIGN PACKAGE</NAME><PACKAGE_PROCESS>"
                + "<WORKFLOWPROCESS><WORKFLOWPROCESSID>C1</WORKFLOWPROCESSID><PROCESSNAME>Campaign</PROCESSNAME><CURRENTVERSION>Yes</CURRENTVERSION>"
                + "<PROCESS_RELATEDFACETS><FACET><RELATIONSHIPNAME>CAMPAIGN_BUDGET</RELATIONSHIPNAME></FACET><FACET><RELATIONSHIPNAME/></FACET></PROCESS_RELATEDFACETS>"
                + "<PROCESS_ACTIVITY><ACTIVITY><ACTIVITYID>C1A1</ACTIVITYID><ACTIVITYNAME>Brief</ACTIVITYNAME><DURATION>60</DURATION>"
                + "<ACTIVITY_RELATEDFACETS><FACET><RELATIONSHIPNAME>ACTIVITY_CHECKLIST</RELATIONSHIPNAME></FACET></ACTIVITY_RELATEDFACETS></ACTIVITY></PROCESS_ACTIVITY>"
                + "</WORKFLOWPROCESS></PACKAGE_PROCESS></PACKAGE>");
            WriteStore("ACTIVITYINFORMATION", "<ACTIVITYINFORMATIONCOLLECTION><ACTIVITYINFORMATION><ACTIVITYINFORMATIONID>3</ACTIVITYINFORMATIONID></ACTIVITYINFORMATION></ACTIVITYINFORMATIONCOLLECTION>");
        }

        public string DataFile(string EntityType)
        {
            return Path.Combine(InstallationDir, "T1", "Data", EntityType + ".xml");
        }

        public string Read(string EntityType)
        {
            return File.Exists(DataFile(EntityType)) ? File.ReadAllText(DataFile(EntityType)) : null;
        }
    }

    // The test classes share one installation: Mono's registry keeps the folder of its first use for the whole run.
    [CollectionDefinition("WorkBench")]
    public class WorkBenchCollection : ICollectionFixture<WorkBenchFixture>
    {
    }
}
