using System.IO;
using System.Xml;
using Welbeza.Tests.Shared;

namespace DAMFacade.Tests
{
    /// <summary>
    /// A copy of the tenant T1 install tree (install/ of the repository) in a folder of the run's own, a registry
    /// of its own (MONO_REGISTRY_PATH, set before the first registry access of this process) pointing at it and
    /// at the stand-in services, which the IIS stand-in serves on a free 127.0.0.1 port under /ALServices.
    /// </summary>
    public sealed class DamFixture : TestInstallation
    {
        public const string SessionID = "100";
        public const string UserID = "1";
        public const string Tenant = "T1";
        public const string Language = "en-US";

        public string MountPoint { get; }

        public DamFixture() : base("damfacade")
        {
            MountPoint = Path.Combine(Root, "mount");
            SetRegistryValue(WelbezaKey, "Server Address", "127.0.0.1");
            StartServices("site");
        }

        /// <summary>
        /// Lays the install tree anew: the repository's T1 tree (with the DAM's types and settings), the cataloger's
        /// mount point, and what users make: user 1 (in group 7) and the assets logo.png and banner.png.
        /// </summary>
        public void Reset()
        {
            ClearInstallation();
            CopyInstall("T1");

            XmlDocument settings = new XmlDocument();
            settings.Load(FullPath(@"T1\Configuration\XML\TenantSettings.xml"));
            XmlDocumentFragment dam = settings.CreateDocumentFragment();
            dam.InnerXml = "<CATALOGER><MOUNTPOINT>" + MountPoint + "</MOUNTPOINT></CATALOGER>";
            settings.DocumentElement.AppendChild(dam);
            settings.Save(FullPath(@"T1\Configuration\XML\TenantSettings.xml"));

            WriteStore("USER", "<USERCOLLECTION><USER><USERID>1</USERID><LOGINNAME>jdoe</LOGINNAME></USER></USERCOLLECTION>");
            WriteStore("GROUP", "<GROUPCOLLECTION><GROUP><GROUPID>7</GROUPID><NAME>Editors</NAME><GROUP_MEMBERUSER TYPE=\"RELATION\" OBJECT=\"USER\">1</GROUP_MEMBERUSER></GROUP></GROUPCOLLECTION>");
            WriteStore("DIGITALASSET", "<DIGITALASSETCOLLECTION><DIGITALASSET><DIGITALASSETID>1</DIGITALASSETID><NAME>logo.png</NAME></DIGITALASSET>"
                + "<DIGITALASSET><DIGITALASSETID>2</DIGITALASSETID><NAME>banner.png</NAME></DIGITALASSET></DIGITALASSETCOLLECTION>");
        }
    }
}
