using System;
using System.IO;
using Welbeza.Tests.Shared;
using Xunit;

namespace Dashboard.Tests
{
    /// <summary>
    /// An installation folder of the run's own (a copy of the repository's install/ tree for tenant T1) and a
    /// registry of its own (MONO_REGISTRY_PATH, set before the first registry access of this process) that points
    /// HKLM\SOFTWARE\Welbeza "Installed Path" at it. Each test starts from the store seeded with Fixtures/Data.
    /// </summary>
    public sealed class DashboardFixture : TestInstallation
    {
        public DashboardFixture() : base("dashboard")
        {
        }

        /// <summary>Lays the install tree and the seeded store anew.</summary>
        public void ResetInstallation()
        {
            ClearInstallation();
            CopyInstall("");
            HostProcess.CopyFolder(FixturePath("Data"), FullPath(@"T1\Data"));
        }

        public string FixturePath(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fixtures", name);
        }

        public string OutBox
        {
            get { return Path.Combine(InstallDir, "T1", "Outbox"); }
        }
    }

    [CollectionDefinition("Dashboard")]
    public class DashboardCollection : ICollectionFixture<DashboardFixture>
    {
    }
}
