using Welbeza;
using Welbeza.Tests.Shared;
using Xunit;

namespace Solutions.Tests
{
    /// <summary>
    /// An installation folder of the run's own (a copy of the repository's install/ tree for tenant T1, plus the
    /// tenants T2 on Teradata and T3 on Oracle) and a registry of its own (MONO_REGISTRY_PATH, set before the first
    /// registry access of this process). The stand-in web services are served under /ALServices and 010's site at /,
    /// each by the IIS stand-in on a free 127.0.0.1 port, with the same registry; "Server Address" and "Port Number"
    /// point ALCommon.GetWebServiceURL at the services.
    /// </summary>
    public sealed class SolutionsFixture : TestInstallation
    {
        public HostProcess Site { get; }

        public SolutionsFixture() : base("solutions")
        {
            SetRegistryValue(WelbezaKey, "Server Address", "127.0.0.1");

            CopyInstall("");
            WriteDatabaseSettings("T2", "TERADATA", "Data Source=TdServer;Default Database=WelbezaT2;User Id=td;Password=tdpw");
            WriteDatabaseSettings("T3", "ORACLE", "Data Source=OraServer;User Id=ora;Password=orapw");
            WriteStore("USER", "<USERCOLLECTION><USER><USERID>1</USERID><FIRSTNAME>Ann</FIRSTNAME><MIDDLEINITIAL>B</MIDDLEINITIAL>" +
                "<LASTNAME>Smith</LASTNAME><LOGINNAME>asmith</LOGINNAME></USER></USERCOLLECTION>");
            WriteStore("DIGITALASSET", "<DIGITALASSETCOLLECTION>" +
                "<DIGITALASSET><DIGITALASSETID>1</DIGITALASSETID><NAME>Logo</NAME><DIGITALASSET_CURRENTORIGINALRENDITION TYPE=\"RELATION\" OBJECT=\"ASSETRENDITION\">11</DIGITALASSET_CURRENTORIGINALRENDITION></DIGITALASSET>" +
                "<DIGITALASSET><DIGITALASSETID>2</DIGITALASSETID><NAME>Catalogue</NAME><DIGITALASSET_CURRENTORIGINALRENDITION TYPE=\"RELATION\" OBJECT=\"ASSETRENDITION\">12</DIGITALASSET_CURRENTORIGINALRENDITION></DIGITALASSET>" +
                "<DIGITALASSET><DIGITALASSETID>3</DIGITALASSETID><NAME>Unused</NAME></DIGITALASSET></DIGITALASSETCOLLECTION>");
            WriteStore("ASSETRENDITION", "<ASSETRENDITIONCOLLECTION><ASSETRENDITION><ASSETRENDITIONID>11</ASSETRENDITIONID><FILEFORMAT>JPG</FILEFORMAT></ASSETRENDITION>" +
                "<ASSETRENDITION><ASSETRENDITIONID>12</ASSETRENDITIONID><FILEFORMAT>PDF</FILEFORMAT></ASSETRENDITION></ASSETRENDITIONCOLLECTION>");

            StartServices("services");
            Site = StartHost("site", "/", "Welbeza.Solutions.dll", "Welbeza.dll", "CrystalReports.dll");
        }

        private void WriteDatabaseSettings(string tenantName, string databaseType, string connectionString)
        {
            Write(tenantName + @"\Configuration\XML\TenantSettings.xml", "<CONFIGURATION><DATABASE><DATABASETYPE>" + databaseType + "</DATABASETYPE><CONNECTIONSTRING>" +
                ALCommon.Encrypt(connectionString) + "</CONNECTIONSTRING><CONNECTIONSTRINGFORSP>" + ALCommon.Encrypt(connectionString) + "</CONNECTIONSTRINGFORSP></DATABASE></CONFIGURATION>");
        }
    }

    [CollectionDefinition("Solutions")]
    public class SolutionsCollection : ICollectionFixture<SolutionsFixture>
    {
    }
}
