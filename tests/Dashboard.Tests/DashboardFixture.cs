using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Dashboard.Tests
{
    /// <summary>
    /// An installation folder of the run's own (a copy of the repository's install/ tree for tenant T1) and a
    /// registry of its own (MONO_REGISTRY_PATH, set before the first registry access of this process) that points
    /// HKLM\SOFTWARE\Welbeza "Installed Path" at it. Each test starts from the store seeded with Fixtures/Data.
    /// </summary>
    public sealed class DashboardFixture : IDisposable
    {
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "dashboard-" + Guid.NewGuid().ToString("N"));
        public string InstallDir { get; }

        public DashboardFixture()
        {
            InstallDir = Path.Combine(Root, "install") + Path.DirectorySeparatorChar;
            string registryPath = Path.Combine(Root, "registry");
            Directory.CreateDirectory(registryPath);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryPath);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Welbeza", "Installed Path", InstallDir);
        }

        /// <summary>Lays the install tree and the seeded store anew.</summary>
        public void ResetInstallation()
        {
            if (Directory.Exists(InstallDir))
                Directory.Delete(InstallDir, true);
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install"), InstallDir);
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fixtures", "Data"), Path.Combine(InstallDir, "T1", "Data"));
        }

        public string FixturePath(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fixtures", name);
        }

        public string OutBox
        {
            get { return Path.Combine(InstallDir, "T1", "Outbox"); }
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
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Dashboard")]
    public class DashboardCollection : ICollectionFixture<DashboardFixture>
    {
    }
}
