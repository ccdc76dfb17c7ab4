using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Welbeza.Tests.Shared;
using Xunit;

namespace StrategicPlanner.Tests
{
    /// <summary>
    /// A copy of the tenant T1 install tree (install/ of the repository) in a folder of the run's own, a registry of
    /// its own (MONO_REGISTRY_PATH, set before the first registry access of this process) pointing at it and at the
    /// stand-in services, which the IIS stand-in serves on a free 127.0.0.1 port under /ALServices.
    /// </summary>
    public sealed class PlannerFixture : IDisposable
    {
        public const string WelbezaKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Welbeza";
        public const string SessionID = "1001";
        public const string UserID = "42";
        public const string Tenant = "T1";
        public const string Language = "en-US";
        public const string Solution = "StrategicPlanner";

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "planner-" + Guid.NewGuid().ToString("N"));
        public string InstallDir { get; }
        public HostProcess Host { get; }

        public PlannerFixture()
        {
            InstallDir = Path.Combine(Root, "install") + Path.DirectorySeparatorChar;
            string registryPath = Path.Combine(Root, "registry");
            Directory.CreateDirectory(registryPath);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryPath);
            Registry.SetValue(WelbezaKey, "Installed Path", InstallDir);
            Registry.SetValue(WelbezaKey, "Server Address", "127.0.0.1");
            Reset();
            Host = new HostProcess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site"), "/ALServices",
                new Dictionary<string, string> { { "MONO_REGISTRY_PATH", registryPath } },
                "Welbeza.StandInServices.dll", "Microsoft.Web.Services3.dll", "Welbeza.dll");
            Registry.SetValue(WelbezaKey, "Port Number", Host.Port.ToString());
        }

        /// <summary>
        /// Lays the install tree anew (the repository's T1 tree, an empty entity store) with user 42 in group 7.
        /// </summary>
        public void Reset()
        {
            if (Directory.Exists(InstallDir))
                Directory.Delete(InstallDir, true);
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install", "T1"), Path.Combine(InstallDir, "T1"));
            WriteStore("USER", "<USERCOLLECTION><USER><USERID>42</USERID><FIRSTNAME>Ann</FIRSTNAME><LASTNAME>Lee</LASTNAME><LOGINNAME>alee</LOGINNAME>"
                + "<GROUP_MEMBERUSER TYPE=\"RELATION\" OBJECT=\"GROUP\">7</GROUP_MEMBERUSER></USER></USERCOLLECTION>");
            WriteStore("GROUP", "<GROUPCOLLECTION><GROUP><GROUPID>7</GROUPID><NAME>Budget managers</NAME></GROUP></GROUPCOLLECTION>");
        }

        public void WriteStore(string type, string xml)
        {
            Write(@"T1\Data\" + type + ".xml", xml);
        }

        public XmlDocument ReadStore(string type)
        {
            XmlDocument document = new XmlDocument();
            string path = FullPath(@"T1\Data\" + type + ".xml");
            if (File.Exists(path))
                document.Load(path);
            else
                document.LoadXml("<" + type + "COLLECTION/>");
            return document;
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
            Host.Dispose();
            try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    [CollectionDefinition("Planner")]
    public class PlannerCollection : ICollectionFixture<PlannerFixture>
    {
    }
}
