using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Welbeza.Tests.Shared;

namespace DAMFacade.Tests
{
    /// <summary>
    /// A copy of the tenant T1 install tree (install/ of the repository) in a folder of the run's own, a registry
    /// of its own (MONO_REGISTRY_PATH, set before the first registry access of this process) pointing at it and
    /// at the stand-in services, which the IIS stand-in serves on a free 127.0.0.1 port under /ALServices.
    /// </summary>
    public sealed class DamFixture : IDisposable
    {
        public const string WelbezaKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Welbeza";
        public const string SessionID = "100";
        public const string UserID = "1";
        public const string Tenant = "T1";
        public const string Language = "en-US";

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "damfacade-" + Guid.NewGuid().ToString("N"));
        public string InstallDir { get; }
        public string MountPoint { get; }
        public HostProcess Host { get; }

        public DamFixture()
        {
            InstallDir = Path.Combine(Root, "install") + Path.DirectorySeparatorChar;
            MountPoint = Path.Combine(Root, "mount");
            string registryPath = Path.Combine(Root, "registry");
            Directory.CreateDirectory(registryPath);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryPath);
            Registry.SetValue(WelbezaKey, "Installed Path", InstallDir);
            Registry.SetValue(WelbezaKey, "Server Address", "127.0.0.1");

            Host = new HostProcess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site"), "/ALServices",
                new Dictionary<string, string> { { "MONO_REGISTRY_PATH", registryPath } },
                "Welbeza.StandInServices.dll", "Microsoft.Web.Services3.dll", "Welbeza.dll");
            Registry.SetValue(WelbezaKey, "Port Number", Host.Port.ToString());
        }

        /// <summary>
        /// Lays the install tree anew: the repository's T1 tree, the DAM tenant settings, and an entity store with
        /// user 1 (in group 7), the DIGITALASSET type with its NAME field, and the assets logo.png and banner.png.
        /// </summary>
        public void Reset()
        {
            if (Directory.Exists(InstallDir))
                Directory.Delete(InstallDir, true);
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install", "T1"), Path.Combine(InstallDir, "T1"));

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
}
