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
        /// Lays the install tree anew: the repository's T1 tree, the DAM tenant settings, and an entity store with
        /// user 1 (in group 7), the DIGITALASSET type with its NAME field, and the assets logo.png and banner.png.
        /// </summary>
        public void Reset()
        {
            ClearInstallation();
            CopyInstall("T1");

            XmlDocument settings = new XmlDocument();
            settings.Load(FullPath(@"T1\Configuration\XML\TenantSettings.xml"));
            XmlDocumentFragment dam = settings.CreateDocumentFragment();
            dam.InnerXml = "<DAMSETTINGS><ENABLEUSERRATING>NO</ENABLEUSERRATING></DAMSETTINGS><CATALOGER><MOUNTPOINT>"
                + MountPoint + "</MOUNTPOINT></CATALOGER>";
            settings.DocumentElement.AppendChild(dam);
            settings.Save(FullPath(@"T1\Configuration\XML\TenantSettings.xml"));

            WriteStore("USER", "<USERCOLLECTION><USER><USERID>1</USERID><LOGINNAME>jdoe</LOGINNAME>"
                + "<USER_GROUP TYPE=\"RELATION\" OBJECT=\"GROUP\">7</USER_GROUP></USER></USERCOLLECTION>");
            WriteStore("GROUP", "<GROUPCOLLECTION><GROUP><GROUPID>7</GROUPID><NAME>Editors</NAME></GROUP></GROUPCOLLECTION>");
            WriteStore("TYPE", "<TYPECOLLECTION><TYPE><TYPEID>1</TYPEID><TYPENAME>DIGITALASSET</TYPENAME><OBJECTTYPE>ENTITY</OBJECTTYPE>"
                + "<PRIMARYKEY>DIGITALASSETID</PRIMARYKEY><FIELDCOLLECTION>"
                + Field("DIGITALASSETID", "ID", "NUMBER", "TRUE", "HIDDEN") + Field("NAME", "Name", "TEXT", "FALSE", "TEXTBOX")
                + "</FIELDCOLLECTION></TYPE>"
                + "<TYPE><TYPEID>2</TYPEID><TYPENAME>DAM_ADVANCEDSEARCHQUERY</TYPENAME><OBJECTTYPE>FACET</OBJECTTYPE><PRIMARYKEY>QUERYID</PRIMARYKEY></TYPE>"
                + "</TYPECOLLECTION>");
            WriteStore("DIGITALASSET", "<DIGITALASSETCOLLECTION><DIGITALASSET><DIGITALASSETID>1</DIGITALASSETID><NAME>logo.png</NAME></DIGITALASSET>"
                + "<DIGITALASSET><DIGITALASSETID>2</DIGITALASSETID><NAME>banner.png</NAME></DIGITALASSET></DIGITALASSETCOLLECTION>");
        }

        private static string Field(string name, string display, string type, string primaryKey, string uiType)
        {
            return "<FIELD><FIELDNAME>" + name + "</FIELDNAME><DISPLAYNAME>" + display + "</DISPLAYNAME><FIELDTYPE>" + type
                + "</FIELDTYPE><OBJECTTYPE>ENTITY</OBJECTTYPE><ISPRIMARYKEY>" + primaryKey + "</ISPRIMARYKEY><ISNAMEDHIERARCHY>FALSE</ISNAMEDHIERARCHY>"
                + "<TABLENAME>DIGITALASSET</TABLENAME><FIELDUITYPE>" + uiType + "</FIELDUITYPE></FIELD>";
        }
    }
}
