using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace Welbeza.Tests.Shared
{
    /// <summary>
    /// A folder of the run's own in the temp folder, deleted on Dispose: the installation folder install/ (InstallDir,
    /// ending with a separator) and a registry of its own (registry/, MONO_REGISTRY_PATH, set here before the first
    /// registry access of this process) whose HKLM\SOFTWARE\Welbeza "Installed Path" points at the installation folder.
    /// The IIS stand-ins it starts share that registry and are stopped on Dispose.
    /// </summary>
    public abstract class TestInstallation : IDisposable
    {
        public const string WelbezaKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Welbeza";

        private readonly List<HostProcess> hosts = new List<HostProcess>();
        private readonly string registryPath;

        public string Root { get; }
        public string InstallDir { get; }

        protected TestInstallation(string name)
        {
            Root = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            InstallDir = Path.Combine(Root, "install") + Path.DirectorySeparatorChar;
            registryPath = Path.Combine(Root, "registry");
            Directory.CreateDirectory(registryPath);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryPath);
            SetRegistryValue(WelbezaKey, "Installed Path", InstallDir);
        }

        /// <summary>
        /// Writes a value of a key under HKEY_LOCAL_MACHINE (named in full, as Registry.SetValue takes it) and flushes
        /// it at once: the hosts read the registry file when they first open the key.
        /// </summary>
        protected static void SetRegistryValue(string keyName, string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName.Substring(keyName.IndexOf('\\') + 1)))
            {
                key.SetValue(name, value);
                key.Flush();
            }
        }

        /// <summary>Starts the IIS stand-in on a copy of the folder of that name beside the tests, with this registry.</summary>
        protected HostProcess StartHost(string siteFolder, string virtualPath, params string[] binAssemblies)
        {
            HostProcess host = new HostProcess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, siteFolder), virtualPath,
                new Dictionary<string, string> { { "MONO_REGISTRY_PATH", registryPath } }, binAssemblies);
            hosts.Add(host);
            return host;
        }

        /// <summary>Serves the stand-in web services under /ALServices and points "Port Number" at them.</summary>
        protected HostProcess StartServices(string siteFolder)
        {
            HostProcess host = StartHost(siteFolder, "/ALServices", "Welbeza.StandInServices.dll", "Welbeza.StandInEngines.dll", "Microsoft.Web.Services3.dll", "Welbeza.dll");
            SetRegistryValue(WelbezaKey, "Port Number", host.Port.ToString());
            return host;
        }

        /// <summary>Deletes the installation folder if it is there.</summary>
        protected void ClearInstallation()
        {
            if (Directory.Exists(InstallDir))
                Directory.Delete(InstallDir, true);
        }

        /// <summary>Copies a folder of the install/ tree beside the tests ("" for all of it) to the same place here.</summary>
        protected void CopyInstall(string relativePath)
        {
            HostProcess.CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install") + Path.DirectorySeparatorChar
                + relativePath.Replace('\\', Path.DirectorySeparatorChar), FullPath(relativePath));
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

        /// <summary>Writes tenant T1's entity store file of that type.</summary>
        public void WriteStore(string type, string xml)
        {
            Write(@"T1\Data\" + type + ".xml", xml);
        }

        /// <summary>Reads tenant T1's entity store file of that type, or an empty collection where there is none.</summary>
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

        public void Dispose()
        {
            for (int index = hosts.Count - 1; index >= 0; index--)
                hosts[index].Dispose();
            try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
