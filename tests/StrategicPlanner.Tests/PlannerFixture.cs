using Welbeza.Tests.Shared;
using Xunit;

namespace StrategicPlanner.Tests
{
    /// <summary>
    /// A copy of the tenant T1 install tree (install/ of the repository) in a folder of the run's own, a registry of
    /// its own (MONO_REGISTRY_PATH, set before the first registry access of this process) pointing at it and at the
    /// stand-in services, which the IIS stand-in serves on a free 127.0.0.1 port under /ALServices.
    /// </summary>
    public sealed class PlannerFixture : TestInstallation
    {
        public const string SessionID = "1001";
        public const string UserID = "42";
        public const string Tenant = "T1";
        public const string Language = "en-US";
        public const string Solution = "StrategicPlanner";

        public PlannerFixture() : base("planner")
        {
            SetRegistryValue(WelbezaKey, "Server Address", "127.0.0.1");
            Reset();
            StartServices("site");
        }

        /// <summary>
        /// Lays the install tree anew (the repository's T1 tree, an empty entity store) with user 42 in group 7.
        /// </summary>
        public void Reset()
        {
            ClearInstallation();
            CopyInstall("T1");
            WriteStore("USER", "<USERCOLLECTION><USER><USERID>42</USERID><FIRSTNAME>Ann</FIRSTNAME><LASTNAME>Lee</LASTNAME><LOGINNAME>alee</LOGINNAME></USER></USERCOLLECTION>");
            WriteStore("GROUP", "<GROUPCOLLECTION><GROUP><GROUPID>7</GROUPID><NAME>Budget managers</NAME>"
                + "<GROUP_MEMBERUSER TYPE=\"RELATION\" OBJECT=\"USER\">42</GROUP_MEMBERUSER></GROUP></GROUPCOLLECTION>");
        }
    }

    [CollectionDefinition("Planner")]
    public class PlannerCollection : ICollectionFixture<PlannerFixture>
    {
    }
}
