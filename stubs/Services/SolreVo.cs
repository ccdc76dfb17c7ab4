// Stands in for the product's infrastructure web service (ALServices/SolreVo.asmx), a server that is not here.
// It runs in the IIS stand-in host (stubs/IisHost) and reads the same registry as the installer programs
// (MONO_REGISTRY_PATH): HKLM\SOFTWARE\Welbeza "Installed Path" names the installation folder, whose
// ALServices\Tenants.xml holds the tenants and their tenant XML:
//   <TenantList><Tenant Name="T1"><CONFIGURATION>...</CONFIGURATION></Tenant>...</TenantList>
// The system user and the encryption key are the ones under HKLM\SOFTWARE\WELBEZA\BRALAVELEncryptionKey.
// A null (or empty) return means success; any other return is an error text. Other parts add their methods
// in their own pieces (SolreVo.<what it holds>.cs).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security;
using System.Text;
using System.Threading;
using System.Web.Services;
using System.Xml;
using Microsoft.Win32;
using Microsoft.Web.Services3.Security.Cryptography;

namespace Welbeza.StandInServices
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(Name = "InfrastructureServiceSoap", Namespace = "http://tempuri.org/")]
    public partial class InfrastructureService : WebService
    {
        private const string EncryptionKeyPath = @"SOFTWARE\WELBEZA\BRALAVELEncryptionKey";
        private const string EncryptionPadding = "NEWENC6X";

        // System sessions opened by SystemConnect, and the counter of impersonated user sessions.
        private static readonly ConcurrentDictionary<string, string> SystemSessions = new ConcurrentDictionary<string, string>();
        private static long LastUserSessionID;

        [WebMethod]
        public string GetAllTenants(ref string TenantXml)
        {
            XmlDocument tenants = LoadTenants();
            StringBuilder list = new StringBuilder("<TenantList>");
            foreach (XmlElement tenant in tenants.SelectNodes("TenantList/Tenant"))
                list.Append("<Tenant Name=\"" + SecurityElement.Escape(tenant.GetAttribute("Name")) + "\"/>");
            TenantXml = list.Append("</TenantList>").ToString();
            return null;
        }

        [WebMethod]
        public string GetTenantXml(string TenantName, ref string TenantXml)
        {
            XmlElement tenant = FindTenant(TenantName);
            if (tenant == null)
                return "Tenant \"" + TenantName + "\" does not exist.";
            XmlNode configuration = tenant.SelectSingleNode("CONFIGURATION");
            TenantXml = configuration != null ? configuration.OuterXml : "<CONFIGURATION/>";
            return null;
        }

        // The shared drive root of the web-service machine: SHAREDDRIVEROOT in its ALServices\Web.Config.
        [WebMethod]
        public string GetWebServiceSharedDrivePath()
        {
            XmlDocument webConfig = new XmlDocument();
            webConfig.Load(Path.Combine(GetInstallationDir(), "ALServices", "Web.Config"));
            XmlElement setting = (XmlElement)webConfig.SelectSingleNode("configuration/appSettings/add[@key='SHAREDDRIVEROOT']");
            return setting != null ? setting.GetAttribute("value") : "";
        }

        [WebMethod]
        public string SystemConnect(string UserName, string Password, ref string SessionID)
        {
            string userName, password;
            try
            {
                userName = Decrypt(UserName);
                password = Decrypt(Password);
            }
            catch (Exception exception) when (exception is FormatException || exception is System.Security.Cryptography.CryptographicException || exception is SecurityException)
            {
                return "The system user credentials could not be decrypted: " + exception.Message;
            }
            if (String.IsNullOrEmpty(userName))
                return "User name is empty.";
            if (userName != ReadEncryptionKeyValue("SystemUserName") || password != ReadEncryptionKeyValue("SystemUserPwd"))
                return "Invalid system user name or password.";
            SessionID = Guid.NewGuid().ToString("N");
            SystemSessions[SessionID] = userName;
            return null;
        }

        [WebMethod]
        public string ImpersonateUser(string UserName, string TenantName, string SystemSessionID, string ClientIP, string LoginType, string ApplicationName, ref ulong SessionID, ref string UserXML)
        {
            if (String.IsNullOrEmpty(SystemSessionID) || !SystemSessions.ContainsKey(SystemSessionID))
                return "Invalid system session.";
            if (String.IsNullOrEmpty(UserName))
                return "User name is empty.";
            if (FindTenant(TenantName) == null)
                return "Tenant \"" + TenantName + "\" does not exist.";
            SessionID = (ulong)Interlocked.Increment(ref LastUserSessionID);
            UserXML = "<USER><USERNAME>" + SecurityElement.Escape(UserName) + "</USERNAME><TENANTNAME>" + SecurityElement.Escape(TenantName) +
                      "</TENANTNAME><LOGINTYPE>" + SecurityElement.Escape(LoginType) + "</LOGINTYPE><APPLICATIONNAME>" +
                      SecurityElement.Escape(ApplicationName) + "</APPLICATIONNAME><CLIENTIP>" + SecurityElement.Escape(ClientIP) + "</CLIENTIP></USER>";
            return null;
        }

        internal static string GetInstallationDir()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Welbeza"))
            {
                string installedPath = key == null ? null : key.GetValue("Installed Path") as string;
                if (String.IsNullOrEmpty(installedPath))
                    throw new InvalidOperationException("HKLM\\SOFTWARE\\Welbeza \"Installed Path\" is not set.");
                return installedPath;
            }
        }

        internal static XmlDocument LoadTenants()
        {
            XmlDocument tenants = new XmlDocument();
            tenants.Load(Path.Combine(GetInstallationDir(), "ALServices", "Tenants.xml"));
            return tenants;
        }

        internal static XmlElement FindTenant(string TenantName)
        {
            if (String.IsNullOrEmpty(TenantName))
                return null;
            foreach (XmlElement tenant in LoadTenants().SelectNodes("TenantList/Tenant"))
                if (String.Equals(tenant.GetAttribute("Name"), TenantName, StringComparison.OrdinalIgnoreCase))
                    return tenant;
            return null;
        }

        private static string ReadEncryptionKeyValue(string Name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(EncryptionKeyPath))
                return key == null ? null : key.GetValue(Name) as string;
        }

        // Reverses HotFixCommon.encryptStringUsingAES256: Base64 of AES256 over the text plus the padding marker.
        private static string Decrypt(string EncryptedText)
        {
            if (String.IsNullOrEmpty(EncryptedText))
                return "";
            AES256 aes = new AES256();
            aes.KeyBytes = Encoding.UTF8.GetBytes(ReadEncryptionKeyValue("m_HashKey") ?? "");
            string text = Encoding.UTF8.GetString(aes.EncryptionFormatter.Decrypt(Convert.FromBase64String(EncryptedText)));
            if (!text.EndsWith(EncryptionPadding))
                throw new SecurityException("The value was not encrypted with the current key.");
            return text.Substring(0, text.Length - EncryptionPadding.Length);
        }
    }
}
