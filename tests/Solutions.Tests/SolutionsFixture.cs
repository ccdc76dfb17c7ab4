using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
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
    public sealed class SolutionsFixture : IDisposable
    {
        public const string WelbezaKey = @"SOFTWARE\Welbeza";

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "solutions-" + Guid.NewGuid().ToString("N"));
        public string InstallDir { get; }
        public HostProcess Services { get; }
        public HostProcess Site { get; }

        public SolutionsFixture()
        {
            InstallDir = Path.Combine(Root, "install") + Path.DirectorySeparatorChar;
            string registryPath = Path.Combine(Root, "registry");
            Directory.CreateDirectory(registryPath);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryPath);
            SetRegistryValue("Installed Path", InstallDir);
            SetRegistryValue("Server Address", "127.0.0.1");

            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install"), InstallDir);
            WriteDatabaseSettings("T2", "TERADATA", "Data Source=TdServer;Default Database=WelbezaT2;User Id=td;Password=tdpw");
            WriteDatabaseSettings("T3", "ORACLE", "Data Source=OraServer;User Id=ora;Password=orapw");
            Write(@"T1\Data\USER.xml", "<USERCOLLECTION><USER><USERID>1</USERID><FIRSTNAME>Ann</FIRSTNAME><MIDDLEINITIAL>B</MIDDLEINITIAL>" +
                "<LASTNAME>Smith</LASTNAME><LOGINNAME>asmith</LOGINNAME></USER></USERCOLLECTION>");
            Write(@"T1\Data\DIGITALASSET.xml", "<DIGITALASSETCOLLECTION>" +
                "<DIGITALASSET><DIGITALASSETID>1</DIGITALASSETID><NAME>Logo</NAME><DIGITALASSET_CURRENTORIGINALRENDITION TYPE=\"RELATION\" OBJECT=\"ASSETRENDITION\">11</DIGITALASSET_CURRENTORIGINALRENDITION></DIGITALASSET>" +
                "<DIGITALASSET><DIGITALASSETID>2</DIGITALASSETID><NAME>Catalogue</NAME><DIGITALASSET_CURRENTORIGINALRENDITION TYPE=\"RELATION\" OBJECT=\"ASSETRENDITION\">12</DIGITALASSET_CURRENTORIGINALRENDITION></DIGITALASSET>" +
                "<DIGITALASSET><DIGITALASSETID>3</DIGITALASSETID><NAME>Unused</NAME></DIGITALASSET></DIGITALASSETCOLLECTION>");
            Write(@"T1\Data\ASSETRENDITION.xml", "<ASSETRENDITIONCOLLECTION><ASSETRENDITION><ASSETRENDITIONID>11</ASSETRENDITIONID><FILEFORMAT>JPG</FILEFORMAT></ASSETRENDITION>" +
                "<ASSETRENDITION><ASSETRENDITIONID>12</ASSETRENDITIONID><FILEFORMAT>PDF</FILEFORMAT></ASSETRENDITION></ASSETRENDITIONCOLLECTION>");

            Dictionary<string, string> environment = new Dictionary<string, string> { { "MONO_REGISTRY_PATH", registryPath } };
            Services = new HostProcess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "services"), "/ALServices", environment,
                "Welbeza.StandInServices.dll", "Microsoft.Web.Services3.dll", "Welbeza.dll");
            SetRegistryValue("Port Number", Services.Port.ToString());
            Site = new HostProcess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site"), "/", environment,
                "Welbeza.Solutions.dll", "Welbeza.dll", "CrystalReports.dll");
        }

        // Written and flushed at once: the hosts read the registry file when they first open the key.
        private static void SetRegistryValue(string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(WelbezaKey))
            {
                key.SetValue(name, value);
                key.Flush();
            }
        }

        private void WriteDatabaseSettings(string tenantName, string databaseType, string connectionString)
        {
            Write(tenantName + @"\Configuration\XML\TenantSettings.xml", "<CONFIGURATION><DATABASE><DATABASETYPE>" + databaseType + "</DATABASETYPE><CONNECTIONSTRING>" +
                ALCommon.Encrypt(connectionString) + "</CONNECTIONSTRING><CONNECTIONSTRINGFORSP>" + ALCommon.Encrypt(connectionString) + "</CONNECTIONSTRINGFORSP></DATABASE></CONFIGURATION>");
        }

        public string FullPath(string relativePath)
        {
            return InstallDir + relativePath.Replace('\\', Path.DirectorySeparatorChar);
        }

        public void Write(string relativePath, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FullPath(relativePath)));
            File.WriteAllText(FullPath(relativePath), text);
        }

        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            foreach (string folder in Directory.GetDirectories(source))
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
        }

        public void Dispose()
        {
            Site.Dispose();
            Services.Dispose();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Solutions")]
    public class SolutionsCollection : ICollectionFixture<SolutionsFixture>
    {
    }
}
