/*
 * Shared static helpers for an update installer: they read settings from the local-machine
 * registry and from XML configuration files, build versioned file and folder names, call the
 * infrastructure web service, write text and XML logs, and encrypt or decrypt strings. Most paths
 * start from GetInstallationDir, which is joined to relative parts by plain concatenation. Most
 * log, error and backup paths also embed the static MajorNumber, MinorNumber, UpdateNumber and
 * HotFixNumber, so callers set these, for example from getInstallationVersion, before logging or
 * resolving backups. Every service proxy gets its URL from GetWSURL, which reads the migration
 * configuration found through GetBasePath and adds the registry port. Failures are usually turned
 * into an XML string by PrepareErrorXML and written to a timestamped file by WriteErrorToNTFS,
 * while many readers rethrow to their caller.
 */
using System;
using System.IO;
using ALInfraSvcRef = HotFixCommonWorkSpace.SolreVo;
using System.Text;
using System.Xml.XPath;
using Microsoft.Win32;
using System.Collections;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml;
using System.Xml.Xsl;
using System.Net;
using System.Web;
using System.Xml.Serialization;
using ALENCODELib;
using Microsoft.Web.Services3.Security.Cryptography;
using System.Configuration;

namespace HotFixCommonWorkSpace
{
    /// <summary>
    /// Holds only static members, so its state (the four build numbers and the hash key) is
    /// process-wide and shared by every caller and thread.
    /// </summary>
    public class HotFixCommon
    {
        //Added for Registry Constants
        private const string RegistryPath = @"SOFTWARE\Welbeza";
        /// <summary>
        /// The two possible results of GetDeploymentMode.
        /// </summary>
        private const string LoadBalance = "LOADBALANCE";
        private const string NonLoadBalance = "NON-LOADBALANCE";
        /// <summary>
        /// Semicolon-separated registry value names that GetComponentsInstalled checks one by one.
        /// Several names contain spaces, so entries must be split on COMPONENTSEPARATOR only and
        /// looked up exactly as written.
        /// </summary>
        public const string ComponentList = "BusinessEventsServer Installed;" +
                                    "CatalogerInstalled;" +
                                    "FLVGenerator MediaProcessor Installed;" +
                                    "Illustrator MediaProcessor Installed;" +
                                    "ImageProcessor MediaProcessor Installed;" +
                                    "InDesign MediaProcessor Installed;" +
                                    "MediaServer Installed;" +
                                    "MediaStreamingInstalled;" +
                                    "MSOfficeProcessor MediaProcessor Installed;" +
                                    "SolutionsInstalled;" +
                                    "WebServicesInstalled";
        /// <summary>
        /// Passed to Split as a character array, so each character of this string acts as a
        /// separator.
        /// </summary>
        public const string COMPONENTSEPARATOR = ";";
        //Added for Global Constants
        public const string BackupFoldername = "OldInstallationBackup_Before_";

        /// <summary>
        /// The numeric prefixes make these log names sort in this order in a folder listing.
        /// </summary>
        public const string PostInstallationUpdateLog = "1_PostInstallationUpdateLog";
        public const string TenantFolderUpdationLog = "2_TenantFolderUpdationLog";
        public const string UpdateInstallationSettingsLog = "3_UpdateInstallationSettingsLog";

        public const int MaxErrorAllowed = 5;
        /// <summary>
        /// Folder under GetBasePath that holds MigrationConfiguration.xml; see
        /// GetMigrationConfigurationFilePath.
        /// </summary>
        public const string MigrationInstallationFolder = @"GARRETRA MOM Updates";
        /// <summary>
        /// Folder under the installation directory that holds every other configuration XML, such
        /// as the list read by getInstallationVersion.
        /// </summary>
        public const string HotFixInstallationFolder = @"BRALAVEL HotFixes";
        public const string MigrationLogsFolder = @"MIGRATIONLOGS";
        /// <summary>
        /// Combined with the build string by prepareLogsFolderPath and prepareErrorLogsFolderPath,
        /// so each build gets its own log tree.
        /// </summary>
        public const string HotFixLogsFolder = @"HOTFIXLOGS";
        /// <summary>
        /// Marker appended to plaintext before AES encryption. decryptStringUsingAES256 treats its
        /// absence at the end of the decrypted text as a sign that the current key is the wrong
        /// one.
        /// </summary>
        public const string ENCRYPTION_PADDING = "NEWENC6X";

        /// <summary>
        /// Build numbers of the target installation, kept as strings and concatenated into folder
        /// and file names. Unset (null) values concatenate as empty text.
        /// </summary>
        private static string m_MajorNumber;
        private static string m_MinorNumber;
        private static string m_UpdateNumber;
        private static string m_HotFixNumber;
        /// <summary>
        /// Key text read from the registry by the static constructor and read again by
        /// encryptStringUsingAES256 when still empty. Encrypt, Decrypt and both AES methods use it.
        /// </summary>
        private static string m_HashKey;

        /// <summary>
        /// Plain pass-through property with no validation; any string, including null, is accepted
        /// and later concatenated into paths.
        /// </summary>
        public static string MajorNumber
        {
            set { m_MajorNumber = value; }
            get { return m_MajorNumber; }
        }
        public static string MinorNumber
        {
            set { m_MinorNumber = value; }
            get { return m_MinorNumber; }
        }
        public static string UpdateNumber
        {
            set { m_UpdateNumber = value; }
            get { return m_UpdateNumber; }
        }
        public static string HotFixNumber
        {
            set { m_HotFixNumber = value; }
            get { return m_HotFixNumber; }
        }
        /// <summary>
        /// Runs once before the first use of any static member and loads the hash key. A missing
        /// registry path or value only leaves m_HashKey null, because ReadNonAssetlnikRegistry
        /// reports those cases through a return string that is ignored here. Any other exception
        /// surfaces as a TypeInitializationException.
        /// </summary>
        static HotFixCommon()
        {
            if (String.IsNullOrEmpty(m_HashKey))
            {
                ReadNonAssetlnikRegistry(@"SOFTWARE\WELBEZA\BRALAVELEncryptionKey", "m_HashKey", out m_HashKey);
            }
        }

        //This function gets the tenant list from the DB
        public static string GetTenantList(out string[] tenantList)
        {
            ALInfraSvcRef.InfrastructureService oInfraSvc = null;
            XPathNodeIterator xpNodeIterator_TMP = null;
            XPathDocument xpDoc = null;
            string TenantXml = null;
            string FnCallRetVal = null;
            int i = 0;

            // The out array stays null unless the service call succeeds.
            tenantList = null;

            try
            {
                // Each call builds a new proxy. GetWSURL may read the registry, web.config files
                // and the migration XML, so obtaining the URL is not cheap.
                oInfraSvc = new ALInfraSvcRef.InfrastructureService();
                oInfraSvc.Url = GetWSURL("SolreVo.asmx");
                // The service signals success with a null return and fills TenantXml through the
                // ref parameter. Any non-null return is error text and is passed straight back to
                // the caller.
                FnCallRetVal = oInfraSvc.GetAllTenants(ref TenantXml);
                if (FnCallRetVal == null)
                {
                    xpDoc = new XPathDocument(new StringReader(TenantXml));
                    // Expects a root TenantList element with Tenant children. The array is sized
                    // from the node count, so three Tenant nodes give a three-element array in
                    // document order. A Tenant without a Name attribute yields an empty string.
                    xpNodeIterator_TMP = xpDoc.CreateNavigator().Select("TenantList/Tenant");
                    tenantList = new string[xpNodeIterator_TMP.Count];

                    while (xpNodeIterator_TMP.MoveNext())
                    {
                        tenantList[i++] = xpNodeIterator_TMP.Current.GetAttribute("Name", "");
                    }

                    // Null here follows the service's success convention.
                    return FnCallRetVal;
                }
                else
                    return FnCallRetVal;
            }
            catch (Exception excep)
            {
                // Exceptions are not thrown to the caller. The error XML becomes the return value,
                // so callers must treat any non-null result as failure.
                string strReturnValue = HotFixCommon.PrepareErrorXML(excep,null,System.Reflection.MethodBase.GetCurrentMethod().Name);               
                return strReturnValue;
            }
        }

        //This function gets the tenant settings from the DB
        public static string GetTenantSettings(string TenantName, string SettingName, ref string SettingValue)
        {
            ALInfraSvcRef.InfrastructureService oInfraSvc = null;
            string RetVal = null;
            string TenantXml = null;
            XPathDocument tenantDoc = null;

            // Cleared first, so it stays null when the service call fails or the element is
            // missing.
            SettingValue = null;

            // No try/catch in this method: proxy, service and XML parsing errors propagate to the
            // caller.
            oInfraSvc = new ALInfraSvcRef.InfrastructureService();
            oInfraSvc.Url = GetWSURL("SolreVo.asmx");

            RetVal = oInfraSvc.GetTenantXml(TenantName, ref TenantXml);

            if (RetVal == null)
            {
                tenantDoc = new XPathDocument(new StringReader(TenantXml));
                // SettingName is appended as a raw XPath step under CONFIGURATION, so a name such
                // as MEDIAPATH selects CONFIGURATION/MEDIAPATH. Value is the element's full text
                // content.
                if (tenantDoc.CreateNavigator().SelectSingleNode("CONFIGURATION/" + SettingName) != null)
                {
                    SettingValue = tenantDoc.CreateNavigator().SelectSingleNode("CONFIGURATION/" + SettingName).Value;
                }
            }

            // Null means success, whether or not the setting was found; otherwise this is the
            // service's error text.
            return RetVal;
        }

        //This function logs the data to the file in parameter
        public static void WriteLog(string LogFileName, String Data)
        {
            string strFilePath = null;
            string strInstallationDir = null;

            try
            {
                // A null installation directory concatenates as empty, which makes the logs folder
                // relative to the current working directory.
                strInstallationDir = GetInstallationDir();
                if (!System.IO.Directory.Exists(strInstallationDir + prepareLogsFolderPath()))
                {
                    System.IO.Directory.CreateDirectory(strInstallationDir + prepareLogsFolderPath());
                }

                // With installation dir C:\App\ and build 6_2_U1_HF3 this is
                // C:\App\Logs\HOTFIXLOGS_6_2_U1_HF3\Logs\<name>.txt. The directory must end with a
                // backslash, because the parts are joined by plain concatenation.
                strFilePath = strInstallationDir + prepareLogsFolderPath() + LogFileName + ".txt";

                // AppendAllText creates the file on the first call. Each entry is framed by dashed
                // lines, and every append opens and closes the file again.
                File.AppendAllText(strFilePath, Environment.NewLine);
                File.AppendAllText(strFilePath, "-------------------------------------------------------------------");
                File.AppendAllText(strFilePath, Environment.NewLine);

                File.AppendAllText(strFilePath, Data);
                File.AppendAllText(strFilePath, Environment.NewLine);

                File.AppendAllText(strFilePath, "-------------------------------------------------------------------");
                File.AppendAllText(strFilePath, Environment.NewLine);
            }
            catch (Exception excep)
            {
                // Logging failures go to the error folder instead of being thrown.
                // WriteErrorToNTFS rethrows its own failures, so a failure there still reaches the
                // caller.
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(excep,null,System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        //Function returns the value of AL Registry Key
        public static string ReadWelbezaRegistry(string KeyName, out string KeyValue)
        {
            // Returns null on success with KeyValue set, or a message when the path or the value
            // is missing. Other errors are rethrown.
            RegistryKey regKey = null;
            KeyValue = null;
            try
            {
                regKey = Registry.LocalMachine.OpenSubKey(RegistryPath);
                if (regKey == null)
                {                    
                    return "Registry path not found.";
                }

                // The cast requires a string-typed registry value; a numeric value throws
                // InvalidCastException, which is rethrown below.
                KeyValue = (string)regKey.GetValue(KeyName);
                if (KeyValue == null)
                {                    
                    return "Registry key not found.";
                }

                return null;
            }
            catch (Exception excep)
            {
                throw excep;
            }
        }

        //Function returns the value of a Registry Key under the given path
        public static string ReadNonAssetlnikRegistry(string RegistryPath, string KeyName, out string KeyValue)
        {
            // Same contract as ReadWelbezaRegistry, but for any HKLM path. The RegistryPath
            // parameter hides the class constant of the same name inside this method.
            RegistryKey regKey = null;
            KeyValue = null;
            try
            {
                regKey = Registry.LocalMachine.OpenSubKey(RegistryPath);
                if (regKey == null)
                {
                    return "Registry path not found.";
                }

                KeyValue = (string)regKey.GetValue(KeyName);
                if (KeyValue == null)
                {
                    return "Registry key not found.";
                }

                return null;
            }
            catch (Exception excep)
            {
                throw excep;
            }
        }        

        //This function get the installation dir from the registry
        public static string GetInstallationDir()
        {
            string strReturnValue = null;
            string strKeyValue = null;

            // A missing path and a missing value both turn into a null result. The stored path is
            // used as a prefix elsewhere by plain concatenation, so it is expected to end with a
            // backslash.
            strReturnValue = ReadWelbezaRegistry("Installed Path", out strKeyValue);
            if (!String.IsNullOrEmpty(strReturnValue))
            {
                return null;
            }

            return strKeyValue;
        }

        //This function returns the load balance mode
        public static string GetDeploymentMode(string InstallationDir)
        {
            // InstallationDir is joined without a separator, so C:\App\ gives
            // C:\App\Configuration\XML\Welbeza.xml.
            string filePath = null;
            // Only the presence of Welbeza.xml decides the mode. When the file is missing, the
            // result is LOADBALANCE.
            filePath = InstallationDir + @"Configuration\XML\Welbeza.xml";
            if (!File.Exists(filePath))
            {
                return (LoadBalance);
            }
            else
            {
                return (NonLoadBalance);
            }
        }

        //This function returns the list of components which are installed
        public static Hashtable GetComponentsInstalled()
        {
            Hashtable hashComponent = null;
            string[] ComponentArray = null;
            string KeyValue = null;
            string ReturnValue = null;

            try
            {
                // ComponentList is a non-empty constant, so this branch always runs and the
                // returned table is never null.
                if (!String.IsNullOrEmpty(ComponentList))
                {
                    ComponentArray = ComponentList.Split(COMPONENTSEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    // Capacity is the number of names in ComponentList (eleven), which is the most
                    // entries the table can get.
                    hashComponent = new Hashtable(ComponentArray.Length);

                    foreach (string component in ComponentArray)
                    {
                        // Only components whose registry value exists are added. The key is the
                        // exact name from ComponentList and the value is the raw registry string,
                        // so an absent component is missing from the table rather than mapped to
                        // "0".
                        ReturnValue = HotFixCommon.ReadWelbezaRegistry(component, out KeyValue);
                        if (String.IsNullOrEmpty(ReturnValue))
                        {
                            hashComponent.Add(component, KeyValue);
                        }
                        
                    }
                }
                return hashComponent;
            }
            catch (Exception excep)
            {
                throw excep;
            }
        }

        //This function returns the path of config file(Backup,Xml etc)
        public static string GetMigrationConfigurationFilePath(string FileName)
        {
            // Only the exact, case-sensitive name MigrationConfiguration resolves under
            // GetBasePath; every other name resolves under the installation directory. For
            // example, BRALAVELHotFixesList gives <install dir>BRALAVEL
            // HotFixes\BRALAVELHotFixesList.xml.
            if (FileName == "MigrationConfiguration")
            {
                // GetBasePath reads registry flags and possibly several config files, so each call
                // repeats that work.
                return (HotFixCommon.GetBasePath() + MigrationInstallationFolder + @"\" + FileName + ".xml");                
            }
            else
            {
                return (HotFixCommon.GetInstallationDir() + HotFixCommon.HotFixInstallationFolder + @"\" + FileName + ".xml");                
            }
        }


        /// <summary>
        /// Encodes with EncodeClass and m_HashKey. This scheme is separate from
        /// encryptStringUsingAES256, so text must be decoded with the matching method.
        /// </summary>
        public static string Encrypt(string StringToEncrypt)
        {
            string EncryptedString = null;
            try
            {
                EncodeClass objEncodeClass = new EncodeClass();
                EncryptedString = objEncodeClass.EncodeString(StringToEncrypt,m_HashKey);
                return EncryptedString;
            }
            catch (Exception excep)
            {
                throw excep;
            }
        }

        /// <summary>
        /// Inverse of Encrypt with the same key; failures are rethrown.
        /// </summary>
        public static string Decrypt(string StringToDecrypt)
        {
            string DecryptedString = null;
            try
            {
                EncodeClass objEncodeClass = new EncodeClass();
                DecryptedString = objEncodeClass.DecodeString(StringToDecrypt,m_HashKey);
                return DecryptedString;
            }
            catch (Exception excep)
            {
                throw excep;
            }
        }

        //This function returns the MigrationConfiguration Config
        public static string ReadMigrationConfiguration(string Xpath)
        {
            XPathDocument xpDocDepDetails = null;
            string FileName = null;

            try
            {
                // The file lives under GetBasePath, so this read depends on the registry component
                // flags and on the shared-root resolution done there.
                FileName = GetMigrationConfigurationFilePath("MigrationConfiguration");
                if (System.IO.File.Exists(FileName))
                {
                    xpDocDepDetails = new XPathDocument(FileName);
                    // Returns null when the file or the node is absent. Otherwise it returns the
                    // node's string value: the text content of an element, or the value of an
                    // attribute if Xpath selects one.
                    if (xpDocDepDetails.CreateNavigator().SelectSingleNode(Xpath) == null)
                    {
                        return null;
                    }
                    else
                    {
                        return (xpDocDepDetails.CreateNavigator().SelectSingleNode(Xpath).Value);
                    }
                }
                return null;
            }
            catch (Exception excep)
            {
                throw excep;
            }
        }

        //This function aborts the installer and display the message in the parameter
        public static void AbortInstaller(string Message)
        {
            PerformanceCounter processID_Counter = null;
            System.Diagnostics.Process ProcessObj = null;
            System.Diagnostics.Process ProcessObj2 = null;
            int currentProcessID = -1;
            try
            {
                // The Process counter "Creating Process ID" for this process name gives the id of
                // the process that started the current one.
                processID_Counter = new PerformanceCounter("Process", "Creating Process ID", System.Diagnostics.Process.GetCurrentProcess().ProcessName);
                ProcessObj = System.Diagnostics.Process.GetProcessById((int)processID_Counter.NextValue());
                currentProcessID = ProcessObj.Id;
                // ProcessObj and ProcessObj2 both refer to that parent process.
                ProcessObj2 = System.Diagnostics.Process.GetProcessById(currentProcessID);
                DialogResult dlgResult;

                // A parent whose name contains SETUP, in any case, is treated as the installer.
                // After OK, the parent is killed first and then the current process.
                if (ProcessObj2.ProcessName.ToUpper().Contains("SETUP"))
                {
                    // The box has only an OK button, so closing it in any way returns OK and leads
                    // to termination.
                    dlgResult = MessageBox.Show("Aborting migration process as following execption occured. \r\n Exception :" + Message);
                    if (dlgResult == DialogResult.OK)
                    {
                        ProcessObj2.Kill();
                        ProcessObj = System.Diagnostics.Process.GetCurrentProcess();
                        // Killing the current process ends execution here, so control never
                        // returns to the caller on this path.
                        ProcessObj.Kill();
                    }
                }
                else
                {
                    // Without a SETUP parent, only the current process is ended.
                    dlgResult = MessageBox.Show("Aborting the process as following execption occured. \r\n Exception :" + Message);
                    if (dlgResult == DialogResult.OK)
                    {
                        ProcessObj = System.Diagnostics.Process.GetCurrentProcess();
                        ProcessObj.Kill();
                    }
                }
            }
            catch (Exception excep)
            {
                // If the counter or the process lookup fails, the error is logged and the method
                // returns normally, so the caller keeps running.
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(excep,null,System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
            
        }

        //This function prepares the error XML     
        public static String PrepareErrorXML(Exception ExcepObj, String message, String StackTrace)
        {
            StringBuilder ExecpBuilder = null;

            ExecpBuilder = new StringBuilder(200);

            // With no exception, the element records message and the third argument, which callers
            // pass as the method name, under FUNCTIONNAME. With an exception, it records the
            // message, stack trace, source and inner exception text, and both other arguments are
            // ignored.
            ExecpBuilder.Append("<ERROR>");
            if (ExcepObj == null)
            {
                ExecpBuilder.Append("<MESSAGE>" + message + "</MESSAGE>");
                ExecpBuilder.Append("<FUNCTIONNAME>" + StackTrace + "</FUNCTIONNAME>");
            }
            else
            {
                ExecpBuilder.Append("<MESSAGE>" + ExcepObj.Message + "</MESSAGE>");
                ExecpBuilder.Append("<STACKTRACE>" + ExcepObj.StackTrace + "</STACKTRACE>");
                ExecpBuilder.Append("<SOURCE>" + ExcepObj.Source + "</SOURCE>");
                ExecpBuilder.Append("<INNEREXCEPTION>" + ExcepObj.InnerException + "</INNEREXCEPTION>");
            }

            // Each time part is read separately from local time and is not zero-padded; 14:07:09
            // gives HOUR 14, MINUTE 7 and SECOND 9.
            ExecpBuilder.Append("<DATEOFERROR>");
            ExecpBuilder.Append("<DAY>" + DateTime.Now.Day.ToString() + "</DAY>");
            ExecpBuilder.Append("<MONTH>" + DateTime.Now.Month.ToString() + "</MONTH>");
            ExecpBuilder.Append("<YEAR>" + DateTime.Now.Year.ToString() + "</YEAR>");
            ExecpBuilder.Append("<HOUR>" + DateTime.Now.Hour.ToString() + "</HOUR>");
            ExecpBuilder.Append("<MINUTE>" + DateTime.Now.Minute.ToString() + "</MINUTE>");
            ExecpBuilder.Append("<SECOND>" + DateTime.Now.Second.ToString() + "</SECOND>");
            ExecpBuilder.Append("</DATEOFERROR>");
            ExecpBuilder.Append("</ERROR>");
            return ExecpBuilder.ToString();
        }

        public static void WriteErrorToNTFS(string ErrorXML)
        {
            string ErrorFilePath = null;
            string strInstallationDir = null;

            try
            {
                strInstallationDir = GetInstallationDir();
                // One file per call, named Error_ plus getFileName(), for example
                // Error_5_3_<year>_14_7_9.xml. Two errors in the same second share a name, so
                // WriteAllText makes the later one replace the earlier.
                ErrorFilePath = strInstallationDir + prepareErrorLogsFolderPath() + "Error_" + getFileName() + ".xml";
                // The folder is created on demand; both branches write the same file.
                if (Directory.Exists(strInstallationDir + prepareErrorLogsFolderPath()))
                {
                    File.WriteAllText(ErrorFilePath, ErrorXML);
                }
                else
                {
                    Directory.CreateDirectory(strInstallationDir + prepareErrorLogsFolderPath());
                    File.WriteAllText(ErrorFilePath, ErrorXML);
                }
            }
            catch (Exception excep)
            {
                // Failures propagate, so callers that log from their own catch blocks can still
                // throw.
                throw excep;
            }
        }

        public static void WriteToGlobalLog(string Message)
        {
            string strInstallationDir = null;
            string xmlFilePath = null;

            try
            {
                strInstallationDir = GetInstallationDir();
                // One shared log per build: with build fields 6, 2, 1 and 3 the file is
                // WelbezaHotFixLog6_2_U1_HF3.txt. Before the fields are set, the name becomes
                // WelbezaHotFixLog__U_HF.txt and the folder name has the same empty parts.
                xmlFilePath = strInstallationDir + prepareLogsFolderPath() + "WelbezaHotFixLog" + getBuildFormatting() + ".txt";

                if (!System.IO.Directory.Exists(strInstallationDir + prepareLogsFolderPath()))
                {
                    System.IO.Directory.CreateDirectory(strInstallationDir + prepareLogsFolderPath());
                }

                File.AppendAllText(xmlFilePath, Environment.NewLine);
                File.AppendAllText(xmlFilePath, "-------------------------------------------------------------------");
                File.AppendAllText(xmlFilePath, Environment.NewLine);
                File.AppendAllText(xmlFilePath, Message);
                File.AppendAllText(xmlFilePath, Environment.NewLine);
                File.AppendAllText(xmlFilePath, "-------------------------------------------------------------------");
                File.AppendAllText(xmlFilePath, Environment.NewLine);
            }
            catch (Exception excep)
            {
                // As in WriteLog, failures are logged to the error folder instead of being thrown
                // from here.
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(excep,null,System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        public static void getInstallationVersion(out string MajorNum, out string MinorNum, out string UpdateNum, out string HotFixNum)
        {
            string strInstallationDir = null;
            string xmlFilePath = null;
            XmlDocument xmlDoc = null;
            XPathNavigator xpNavAL = null;
            XPathNodeIterator xpNodeIterator_AL = null;
            int Order = -1;

            MajorNum = null;
            MinorNum = null;
            UpdateNum = null;
            HotFixNum = null;

            try
            {                
                strInstallationDir = GetInstallationDir();
                // A missing or malformed list file throws from Load and ends in the catch block,
                // which aborts the installer.
                xmlFilePath = GetMigrationConfigurationFilePath("BRALAVELHotFixesList");
                xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlFilePath);
                xpNavAL = xmlDoc.CreateNavigator();
                xpNodeIterator_AL = xpNavAL.Select("WelbezaHotFixList/WelbezaHotFixes/WelbezaHotFix");
                
                // With no entries the installer is aborted. If AbortInstaller returns after its
                // own failure, the loop below does not run and all four outputs stay null.
                if (xpNodeIterator_AL.Count == 0)
                    AbortInstaller("No HotFix entry is present in \"BRALAVELHotFixesList.xml\" hence, aborting installer.");

                while (xpNodeIterator_AL.MoveNext())
                {
                    // Only the entry whose Order equals the total entry count supplies the
                    // version, so with three WelbezaHotFix nodes the one with Order="3" is used
                    // wherever it stands. A missing or non-numeric Order throws and takes the
                    // abort path. If no Order matches, the outputs stay null.
                    Order = Convert.ToInt16(xpNodeIterator_AL.Current.GetAttribute("Order", ""));
                    if (Order == xpNodeIterator_AL.Count)
                    {
                        MajorNum = xpNodeIterator_AL.Current.GetAttribute("NewVersionMajorNumber", "");
                        MinorNum = xpNodeIterator_AL.Current.GetAttribute("NewVersionMinorNumber", "");
                        UpdateNum = xpNodeIterator_AL.Current.GetAttribute("NewVersionUpdateNumber", "");
                        HotFixNum = xpNodeIterator_AL.Current.GetAttribute("NewVersionHotFixNumber", "");
                    }
                }
            }
            catch (Exception excep)
            {
                AbortInstaller("Unable to obtain the Installation Version as following exception occured.Exception ->" + excep.Message + Environment.NewLine + "Hence, aborting the installer.");
            }
        }        

        //This function reads a value from the backup copy of the file if the file was dropped by the installer
        public static string getValueFromBackupFile(string FilePath, string KeyName, string AttributeName)
        {
            XPathDocument xpDoc = null;

            try
            {
                // Files named in the ALBackupFileList are read from the backup copy instead. With
                // install dir C:\App\ and build 6_2_U1_HF3, C:\App\ALServices\Web.Config becomes
                // C:\App\OldInstallationBackup_Before_6_2_U1_HF3\ALServices\Web.Config.
                if (IsFileDroppedByInstaller(FilePath))
                    FilePath = FilePath.Replace(GetInstallationDir(), CreateBackupFolderPath() + @"\");

                xpDoc = new XPathDocument(FilePath);
                // KeyName is an XPath. A non-empty AttributeName returns that attribute of the
                // first match, or an empty string if it is absent; otherwise the node's text is
                // returned.
                if (xpDoc.CreateNavigator().SelectSingleNode(KeyName) != null)
                {
                    if (!String.IsNullOrEmpty(AttributeName))
                    {
                        return xpDoc.CreateNavigator().SelectSingleNode(KeyName).GetAttribute(AttributeName, "");
                    }
                    else
                    {
                        return xpDoc.CreateNavigator().SelectSingleNode(KeyName).Value;
                    }
                }

                // A missing node and any exception both give an empty string; an exception is also
                // logged.
                return "";
            }
            catch (Exception excep)
            {
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(excep,null,System.Reflection.MethodBase.GetCurrentMethod().Name));
                return "";
            }
        }

        public static string CreateBackupFolderPath()
        {
            // No trailing separator is added, so callers append a backslash before a relative
            // path. Install dir C:\App\ with 6, 2, 1 and 3 gives
            // C:\App\OldInstallationBackup_Before_6_2_U1_HF3.
            return GetInstallationDir() + BackupFoldername +MajorNumber + "_" + MinorNumber + "_U" + UpdateNumber + "_HF" + HotFixNumber;
        }

        public static string getTenantLogFileName(string TenantName, XPathNavigator xpNavCurrentNode)
        {
            string strReturnValue = null;
            // Major and minor are joined without a separator, unlike getBuildFormatting. Tenant T
            // with old 6.1 U0 HF2 and new 6.2 U1 HF0 gives T_61_U0_HF2_To_62_U1_HF0_MigrationLog.
            // No extension is added, and missing attributes add empty text.
            strReturnValue = TenantName + "_" + xpNavCurrentNode.GetAttribute("OldVersionMajorNumber", "") +
                            xpNavCurrentNode.GetAttribute("OldVersionMinorNumber", "") + "_U" + xpNavCurrentNode.GetAttribute("OldVersionUpdateNumber", "") + "_HF" + xpNavCurrentNode.GetAttribute("OldVersionHotFixNumber", "") +
                            "_To_" + xpNavCurrentNode.GetAttribute("NewVersionMajorNumber", "") + xpNavCurrentNode.GetAttribute("NewVersionMinorNumber", "") + "_U" + xpNavCurrentNode.GetAttribute("NewVersionUpdateNumber", "") + "_HF" + xpNavCurrentNode.GetAttribute("NewVersionHotFixNumber", "") +
                            "_MigrationLog";
            return strReturnValue;
        }

        public static string getDataMigrationSolutionListConfigXMLName(XPathNavigator xpNavCurrentNode)
        {
            string strReturnValue = null;
            // Uses the same version pattern from the given node, for example
            // MigrationSolutionListConfiguration_From_61_U0_HF2_To_62_U1_HF0.xml.
            strReturnValue = "MigrationSolutionListConfiguration_From_" + xpNavCurrentNode.GetAttribute("OldVersionMajorNumber", "") + xpNavCurrentNode.GetAttribute("OldVersionMinorNumber", "") + "_U" + xpNavCurrentNode.GetAttribute("OldVersionUpdateNumber", "") + "_HF" + xpNavCurrentNode.GetAttribute("OldVersionHotFixNumber", "") +
                            "_To_" + xpNavCurrentNode.GetAttribute("NewVersionMajorNumber", "") + xpNavCurrentNode.GetAttribute("NewVersionMinorNumber", "") + "_U" + xpNavCurrentNode.GetAttribute("NewVersionUpdateNumber", "") + "_HF" + xpNavCurrentNode.GetAttribute("NewVersionHotFixNumber", "") +
                            ".xml";
            return strReturnValue;
        }

        //This function gets the shared drive path where media files are stored on webservice machine.
        public static string GetWebServiceMachineSharedDrivePath()
        {
            ALInfraSvcRef.InfrastructureService oInfraSvc = null;
            string strSharedDrivePath = null;

            // No try/catch: proxy and service errors propagate. The URL comes from GetWSURL, which
            // consults the migration configuration.
            oInfraSvc = new ALInfraSvcRef.InfrastructureService();
            oInfraSvc.Url = GetWSURL("SolreVo.asmx");
            strSharedDrivePath = oInfraSvc.GetWebServiceSharedDrivePath();
            return strSharedDrivePath;
        }

        //This function gets the shared drive path where media files are stored on webservice machine.
        public static string GetWebServiceMachineSharedDrivePath(string WSMachineIP)
        {
            ALInfraSvcRef.InfrastructureService oInfraSvc = null;
            string strSharedDrivePath = null;

            oInfraSvc = new ALInfraSvcRef.InfrastructureService();
            // The private GetWSURL overload targets the given machine directly and falls back to
            // localhost when it is null or empty; the registry port is still applied.
            oInfraSvc.Url = GetWSURL("SolreVo.asmx", WSMachineIP);
            strSharedDrivePath = oInfraSvc.GetWebServiceSharedDrivePath();
            return strSharedDrivePath;
        }

        public static string GetBasePath()
        {
            string strIpSettingsNode = null;
            string strSolutionsInstalled = null;
            string strBusinessEventsServerInstalled = null;
            string strMediaServerInstalled = null;
            string strWebConfigFile = null;
            XmlDocument xSharedRootDriveDoc = null;
            string strSharedRoot = null;

            try
            {
                // The four registry flags decide which config file holds SHAREDDRIVEROOT. Read
                // failures are ignored and leave null flags, which match none of the "0" or "1"
                // comparisons, so the method then falls through to the installation directory.
                ReadWelbezaRegistry("WebServicesInstalled", out strIpSettingsNode);
                ReadWelbezaRegistry("SolutionsInstalled", out strSolutionsInstalled);
                ReadWelbezaRegistry("BusinessEventsServer Installed", out strBusinessEventsServerInstalled);
                ReadWelbezaRegistry("MediaServer Installed", out strMediaServerInstalled);

                // Web services alone: ALServices\Web.Config under the installation directory is
                // read.
                if (strIpSettingsNode == "1" && strSolutionsInstalled == "0" && strBusinessEventsServerInstalled == "0" && strMediaServerInstalled == "0")
                {
                    strWebConfigFile = GetInstallationDir() + @"ALServices\Web.Config";
                    xSharedRootDriveDoc = new XmlDocument();
                    xSharedRootDriveDoc.Load(strWebConfigFile);
                    // Every branch applies the same rule. An empty value returns the installation
                    // directory. The literal $SHAREDRIVEROOT$ placeholder makes the method read
                    // the same file from the backup folder, returning the installation directory
                    // if that copy is missing. Any other value is returned as the base path.
                    if (xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']") != null)
                    {
                        strSharedRoot = xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']").GetAttribute("value", "");
                        if (string.IsNullOrEmpty(strSharedRoot))
                            return GetInstallationDir();
                        
                        if (strSharedRoot == @"$SHAREDRIVEROOT$")
                        {
                            strWebConfigFile = CreateBackupFolderPath() + @"\ALServices\Web.Config";
                            if (File.Exists(strWebConfigFile))
                            {
                                xSharedRootDriveDoc = new XmlDocument();
                                xSharedRootDriveDoc.Load(strWebConfigFile);
                                if (xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']") != null)
                                {
                                    strSharedRoot = xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']").GetAttribute("value", "");
                                    if (string.IsNullOrEmpty(strSharedRoot))
                                        return GetInstallationDir();
                                    return strSharedRoot;
                                }
                            }
                            else
                                return GetInstallationDir();
                        }
                        else
                            return strSharedRoot;
                    }
                }
                else
                {
                    // Without web services, Solutions, BusinessEventsServer and MediaServer are
                    // tried in that order. When a config lacks the key, or its backup copy lacks
                    // it, the next installed component is tried. A missing live config file makes
                    // Load throw, which is logged and rethrown.
                    if (strIpSettingsNode == "0")
                    {
                        if (strSolutionsInstalled == "1" || strBusinessEventsServerInstalled == "1" || strMediaServerInstalled == "1")
                        {
                            if (strSolutionsInstalled == "1")
                            {
                                strWebConfigFile = GetInstallationDir() + @"ClientTemplate\Web.Config";
                                xSharedRootDriveDoc = new XmlDocument();
                                xSharedRootDriveDoc.Load(strWebConfigFile);
                                if (xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']") != null)
                                {
                                    strSharedRoot = xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']").GetAttribute("value", "");
                                    if (string.IsNullOrEmpty(strSharedRoot))
                                        return GetInstallationDir();
                                    if (strSharedRoot == @"$SHAREDRIVEROOT$")
                                    {
                                        strWebConfigFile = CreateBackupFolderPath() + @"\ClientTemplate\Web.Config";
                                        if (File.Exists(strWebConfigFile))
                                        {
                                            xSharedRootDriveDoc = new XmlDocument();
                                            xSharedRootDriveDoc.Load(strWebConfigFile);
                                            if (xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']") != null)
                                            {
                                                strSharedRoot = xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']").GetAttribute("value", "");
                                                if (string.IsNullOrEmpty(strSharedRoot))
                                                    return GetInstallationDir();
                                                return strSharedRoot;
                                            }
                                        }
                                        else
                                            return GetInstallationDir();
                                    }
                                    else
                                        return strSharedRoot;
                                }
                            }
                            if (strBusinessEventsServerInstalled == "1")
                            {
                                strWebConfigFile = GetInstallationDir() + @"Binaries\BusinessEventsService.exe.config";
                                xSharedRootDriveDoc = new XmlDocument();
                                xSharedRootDriveDoc.Load(strWebConfigFile);
                                if (xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']") != null)
                                {
                                    strSharedRoot = xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']").GetAttribute("value", "");
                                    if (string.IsNullOrEmpty(strSharedRoot))
                                        return GetInstallationDir();
                                    if (strSharedRoot == @"$SHAREDRIVEROOT$")
                                    {
                                        strWebConfigFile = CreateBackupFolderPath() + @"\Binaries\BusinessEventsService.exe.config";
                                        if (File.Exists(strWebConfigFile))
                                        {
                                            xSharedRootDriveDoc = new XmlDocument();
                                            xSharedRootDriveDoc.Load(strWebConfigFile);
                                            if (xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']") != null)
                                            {
                                                strSharedRoot = xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']").GetAttribute("value", "");
                                                if (string.IsNullOrEmpty(strSharedRoot))
                                                    return GetInstallationDir();
                                                return strSharedRoot;
                                            }
                                        }
                                        else
                                            return GetInstallationDir();
                                    }
                                    else
                                        return strSharedRoot;
                                }
                            }
                            if (strMediaServerInstalled == "1")
                            {
                                strWebConfigFile = GetInstallationDir() + @"ALMediaServices\Web.Config";
                                xSharedRootDriveDoc = new XmlDocument();
                                xSharedRootDriveDoc.Load(strWebConfigFile);
                                if (xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']") != null)
                                {
                                    strSharedRoot = xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']").GetAttribute("value", "");
                                    if (string.IsNullOrEmpty(strSharedRoot))
                                        return GetInstallationDir();
                                    if (strSharedRoot == @"$SHAREDRIVEROOT$")
                                    {
                                        strWebConfigFile = CreateBackupFolderPath() + @"\ALMediaServices\Web.Config";
                                        if (File.Exists(strWebConfigFile))
                                        {
                                            xSharedRootDriveDoc = new XmlDocument();
                                            xSharedRootDriveDoc.Load(strWebConfigFile);
                                            if (xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']") != null)
                                            {
                                                strSharedRoot = xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']").GetAttribute("value", "");
                                                if (string.IsNullOrEmpty(strSharedRoot))
                                                    return GetInstallationDir();
                                                return strSharedRoot;
                                            }
                                        }
                                        else
                                            return GetInstallationDir();
                                    }
                                    else
                                        return strSharedRoot;
                                }
                            }
                        }
                    }
                    // Web services together with at least one other component:
                    // ALServices\Web.Config is used, as in the web-services-only case.
                    if (strIpSettingsNode == "1")
                    {
                        if (strSolutionsInstalled == "1" || strBusinessEventsServerInstalled == "1" || strMediaServerInstalled == "1")
                        {
                            strWebConfigFile = GetInstallationDir() + @"ALServices\Web.Config";
                            xSharedRootDriveDoc = new XmlDocument();
                            xSharedRootDriveDoc.Load(strWebConfigFile);
                            if (xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']") != null)
                            {
                                strSharedRoot = xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']").GetAttribute("value", "");
                                if (string.IsNullOrEmpty(strSharedRoot))
                                    return GetInstallationDir();
                                if (strSharedRoot == @"$SHAREDRIVEROOT$")
                                {
                                    strWebConfigFile = CreateBackupFolderPath() + @"\ALServices\Web.Config";
                                    if (File.Exists(strWebConfigFile))
                                    {
                                        xSharedRootDriveDoc = new XmlDocument();
                                        xSharedRootDriveDoc.Load(strWebConfigFile);
                                        if (xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']") != null)
                                        {
                                            strSharedRoot = xSharedRootDriveDoc.CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='SHAREDDRIVEROOT']").GetAttribute("value", "");
                                            if (string.IsNullOrEmpty(strSharedRoot))
                                                return GetInstallationDir();
                                            return strSharedRoot;
                                        }
                                    }
                                    else
                                        return GetInstallationDir();
                                }
                                else
                                    return strSharedRoot;

                            }
                        }
                    }
                }
                // Reached when no branch returned, for example when all flags are "0" or no config
                // holds the key.
                return GetInstallationDir();
            }
            catch (Exception excep)
            {
               // Failures are logged first and then rethrown to the caller.
               HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(excep,null,System.Reflection.MethodBase.GetCurrentMethod().Name));
               throw excep;
            }
        }

        /// <summary>
        /// This function returns the host IP in IPv4 format
        /// </summary>
        /// <param name="IpAddress"></param>
        /// <returns></returns>
        public static string GetHostIPInIPv4Format(IPAddress IpAddress)
        {
            string StrTemp = null;
            IPAddress[] HostIpAddresses = null;
            try
            {
                // Resolves the address through DNS and takes the first non-link-local result whose
                // text contains a dot, that is, an IPv4 form. If none matches, the original
                // address is returned unchanged.
                HostIpAddresses = Dns.GetHostAddresses(IpAddress.ToString());

                for (int i = 0; i < HostIpAddresses.Length; i++)
                {
                    if (!HostIpAddresses[i].IsIPv6LinkLocal)
                    {
                        StrTemp = HostIpAddresses[i].ToString();
                        if (StrTemp.Contains("."))
                        {
                            IpAddress = HostIpAddresses[i];
                            break;
                        }
                    }
                }
                return IpAddress.ToString();
            }
            catch (Exception excep)
            {
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(excep,null,System.Reflection.MethodBase.GetCurrentMethod().Name));
                throw excep;
            }
        }

        /// <summary>
        /// This function returns the host IP in IPv4 format by reference
        /// </summary>
        /// <param name="IPAddress"></param>
        public static void GetHostIPInIPv4Format(ref IPAddress IpAddress)
        {
            string StrTemp = null;
            IPAddress[] HostIpAddresses = null;
            try
            {
                // Uses the same selection as the overload above but writes the choice back through
                // the ref parameter. When nothing matches, the caller's value is left as it was.
                HostIpAddresses = Dns.GetHostAddresses(IpAddress.ToString());               
                for (int i = 0; i < HostIpAddresses.Length; i++)
                {
                    if (!HostIpAddresses[i].IsIPv6LinkLocal)
                    {
                        StrTemp = HostIpAddresses[i].ToString();
                        if (StrTemp.Contains("."))
                        {
                            IpAddress = HostIpAddresses[i];
                            break;
                        }
                    }
                }
                

            }
            catch (Exception excep)
            {
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(excep, null, System.Reflection.MethodBase.GetCurrentMethod().Name));
                throw excep;
            }
        }
        /// <summary>
        /// This function returns the host IP in IPv4 format
        /// </summary>
        /// <param name="HostIpAddress"></param>
        /// <returns></returns>
        public static string GetHostIPInIPv4Format(IPAddress[] HostIpAddress)
        {
            string StrTemp = null;

            try
            {
                // Works on an already resolved list, so no DNS lookup is made here.
                for (int i = 0; i < HostIpAddress.Length; i++)
                {
                    if (!HostIpAddress[i].IsIPv6LinkLocal)
                    {
                        StrTemp = HostIpAddress[i].ToString();
                        if (StrTemp.Contains("."))
                        {
                            return HostIpAddress[i].ToString();
                        }
                    }
                }

                // Without a dotted non-link-local entry, the first element is returned. An empty
                // array throws IndexOutOfRangeException, which is logged and rethrown.
                return HostIpAddress[0].ToString();
            }
            catch (Exception excep)
            {
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(excep,null,System.Reflection.MethodBase.GetCurrentMethod().Name));
                throw excep;
            }
        }

        public static string getXMLMigrationConfigXMLName(XPathNavigator xpTmpNav)
        {
            string strReturnValue = null;
            // Same version pattern as the other name builders: old 6.1 U0 HF2 to new 6.2 U1 HF0
            // gives XMLMigrationUtility_From_61_U0_HF2_To_62_U1_HF0.xml.
            strReturnValue = "XMLMigrationUtility_From_" + xpTmpNav.GetAttribute("OldVersionMajorNumber", "") + 
                xpTmpNav.GetAttribute("OldVersionMinorNumber", "") + "_U" + 
                xpTmpNav.GetAttribute("OldVersionUpdateNumber", "") + "_HF" + 
                xpTmpNav.GetAttribute("OldVersionHotFixNumber", "") + "_To_" +
                xpTmpNav.GetAttribute("NewVersionMajorNumber", "") + 
                xpTmpNav.GetAttribute("NewVersionMinorNumber", "") + "_U" + 
                xpTmpNav.GetAttribute("NewVersionUpdateNumber", "") + "_HF" + 
                xpTmpNav.GetAttribute("NewVersionHotFixNumber", "") +".xml";
            return strReturnValue;
        }

        public static string getNTFSMigrationConfigXMLName(XPathNavigator xpTmpNav)
        {
            string strReturnValue = null;
            // Built from the static build fields: 6, 2, 1 and 3 give
            // NTFSRestorationConfiguration_62_U1_HF3.xml.
            strReturnValue = "NTFSRestorationConfiguration_" + MajorNumber + MinorNumber + "_U" + UpdateNumber + "_HF" + HotFixNumber + ".xml";
            return strReturnValue;
        }

        public static void ResetIISOnLocalMachine()
        {
            System.Diagnostics.Process oIisProc = null;

            try
            {                
                oIisProc = new System.Diagnostics.Process();
                // iisreset.exe is found through the normal executable search, and WaitForExit
                // blocks the caller until the reset completes.
                oIisProc.StartInfo.FileName = "iisreset.exe";
                oIisProc.Start();
                oIisProc.WaitForExit();
            }
            catch (Exception excep)
            {
                // Failures to start the process are logged, not rethrown.
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(excep,null,System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        //Replaces special characters with their Xml bindings
        public static void ReplaceSpecialCharacters(ref StringBuilder sb_InputString)
        {
            // The ampersand must be replaced first; done later, it would turn the ampersand of
            // &quot; into &amp;quot;. Only these three characters are replaced.
            sb_InputString.Replace("&", "&amp;");
            sb_InputString.Replace("\"", "&quot;");
            sb_InputString.Replace("'", "&#39;");
        }

        #region "Private Methods"

        //Checks if the Installed OS is Windows 2008
        public static bool IsInstalledOSWin2008()
        {
            string strOSName = null;

            strOSName = GetOpertatingSystemName();

            // True for Windows NT versions 6.0 and 6.1, which GetOpertatingSystemName maps to the
            // same name; every other version, or null, gives false.
            if (!string.IsNullOrEmpty(strOSName) && strOSName == "WINDOWSSERVER2008")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //Returns the current datetime in file name format
        private static string getFileName()
        {
            // Each part is not zero-padded: day 5, month 3, hour 14, minute 7 and second 9 give
            // 5_3_<year>_14_7_9. Names of the same second are identical.
            return DateTime.Now.Day.ToString() + "_" + DateTime.Now.Month.ToString() + "_" + DateTime.Now.Year.ToString() + "_" + DateTime.Now.Hour.ToString() + "_" + DateTime.Now.Minute.ToString() + "_" + DateTime.Now.Second.ToString();
        }

        //Returns build number string in format (majornumber_minornumber_Unumber_HFnumber)
        private static string getBuildFormatting()
        {
            // 6, 2, 1 and 3 give 6_2_U1_HF3; unset fields add empty text and give __U_HF.
            return (MajorNumber + "_" + MinorNumber + "_U" + UpdateNumber + "_HF" + HotFixNumber);
        }
        #endregion
        //Gives the path where the logs will be logged
        public static string prepareLogsFolderPath()
        {
            // Relative path that callers append to the installation directory:
            // Logs\HOTFIXLOGS_6_2_U1_HF3\Logs\ for that build. It already ends with a backslash,
            // so a file name can follow directly.
            return (@"Logs\" + HotFixLogsFolder + @"_" + getBuildFormatting() + @"\Logs\");
        }

      
         //Gives the path where the errors will be logged
        public static string prepareErrorLogsFolderPath()
        {
            // Errors folder beside Logs under the same per-build folder.
            return (@"Logs\" + HotFixLogsFolder + @"_" + getBuildFormatting() + @"\Errors\");
        }
        //Returns WS URL
        public static string GetWSURL(string WSName)
        {
            string bzAppLocation = null;
            try
            {
                // When the base path equals the installation directory (no separate shared root
                // was found), the WebServices entry of the migration configuration is used;
                // otherwise WebServiceVirtualIP is used. Both calls go through GetBasePath, which
                // may throw.
                if (GetInstallationDir().Equals(GetBasePath(), StringComparison.CurrentCultureIgnoreCase))
                {
                    bzAppLocation = ReadMigrationConfiguration(@"MigrationConfiguration/DeploymentDetails/WebServices");
                }
                else
                {
                    bzAppLocation = ReadMigrationConfiguration(@"MigrationConfiguration/DeploymentDetails/WebServiceVirtualIP");
                }

                if (!String.IsNullOrEmpty(bzAppLocation))
                    return getWSURLWithPort("http://" + bzAppLocation + @"/ALServices/" + WSName);
                else
                    return getWSURLWithPort("http://localhost/ALServices/" + WSName);
            }
            catch (Exception excep)
            {
                throw excep;
            }
        }

        
        //Returns WS URL
        private static string GetWSURL(string WSName, string WSMachineIP)
        {
           
            try
            {
                // Skips the migration configuration entirely and uses the given machine name or
                // address.
                if (!String.IsNullOrEmpty(WSMachineIP))
                    return getWSURLWithPort("http://" + WSMachineIP + @"/ALServices/" + WSName);
                else
                    return getWSURLWithPort("http://localhost/ALServices/" + WSName);
            }
            catch (Exception excep)
            {
                throw excep;
            }
        }

        //This function adds the tenant port number in the website url.
        private static string getWSURLWithPort(string URL)
        {
            string webServicePortNumber = null;
            string strHostIP = null;

            // The port comes from the Port Number value under SOFTWARE\WELBEZA in HKLM. A blank
            // value, 80 or 443 leave the URL unchanged.
            webServicePortNumber = ReadRegistryValue("SOFTWARE\\WELBEZA", "Port Number");

            if (!String.IsNullOrWhiteSpace(webServicePortNumber))
            {

                if (webServicePortNumber != "80" && webServicePortNumber != "443")
                {
                    if (!URL.Contains(":" + webServicePortNumber))
                    {
                        strHostIP = new Uri(URL).Host;
                        URL = URL.Replace(strHostIP, strHostIP + ":" + webServicePortNumber);
                    }
                }

            }
            return URL;
        }


        //This function reads a value from the given local machine registry key
        public static string ReadRegistryValue(string Key, string StringKey)
        {
            RegistryKey key = null;
            string strReturnValue = null;
            object objReturnValue = null;
            try
            {
                // Null arguments, a missing key and a missing value all give null, not a message
                // string as ReadWelbezaRegistry returns.
                if (Key == null || StringKey == null)
                    return null;

                key = Registry.LocalMachine.OpenSubKey(Key);

                if (key == null)
                    return null;

                objReturnValue = key.GetValue(StringKey);

                if (objReturnValue == null)
                    return null;

                // Convert.ToString accepts any value type, so a numeric value such as a DWORD
                // comes back as decimal text, unlike the string cast in ReadWelbezaRegistry.
                strReturnValue = Convert.ToString(objReturnValue);
                key.Close();
            }
            catch (Exception excep)
            {
                throw excep;
            }

            return strReturnValue;
        }

        /// <summary>
        /// This function Returns the Operating System Name
        /// </summary>
        /// <returns></returns>
        private static string GetOpertatingSystemName()
        {
            // Only Win32NT platforms get a name: major 5 with minor 0 to 2, or major 6 with minor
            // 0 or 1. Any other version returns null, and 6.1 maps to the same name as 6.0.
            System.OperatingSystem oOsInfo = System.Environment.OSVersion;
            string OSName = null;
            PlatformID strPlatform = oOsInfo.Platform;
            switch (strPlatform)
            {
                case (PlatformID.Win32NT):
                    switch (oOsInfo.Version.Major)
                    {
                        case (5):
                            switch (oOsInfo.Version.Minor)
                            {
                                case (0):
                                    OSName = "WINDOWS2000";
                                    break;
                                case (1):
                                    OSName = "WINDOWSXP";
                                    break;
                                case (2):
                                    OSName = "WINDOWSSERVER2003";
                                    break;
                            }
                            break;
                        case (6):
                            switch (oOsInfo.Version.Minor)
                            {
                                case (0):
                                    OSName = "WINDOWSSERVER2008";
                                    break;
                                case (1):
                                    OSName = "WINDOWSSERVER2008";
                                    break;
                            }
                            break;
                    }
                    break;
            }

            return OSName;
        }


        /// <summary>
        /// This function returns true if file is dropped by installer otherwise false
        /// </summary>
        /// <param name="CompleteFilePath"></param>
        /// <returns></returns>
        public static bool IsFileDroppedByInstaller(string CompleteFilePath)
        {
            StreamReader objStreamReader_FILEHANDLE = null;
            string InstallationFolder = null;
            string ALBackupFileList = null;
            string strData = null;
            string strSubStrData = null;
            int iIndex = 0;
            InstallationFolder = GetInstallationDir();
            // The list sits directly in the installation directory and is named after the build,
            // for example ALBackupFileList_6_2_U1_HF3.xml.
            ALBackupFileList = InstallationFolder + @"ALBackupFileList_" + MajorNumber + "_" + MinorNumber + "_U" + UpdateNumber + "_HF" + HotFixNumber + ".xml";
            if (File.Exists(ALBackupFileList))
            {
                objStreamReader_FILEHANDLE = new StreamReader(ALBackupFileList);
                strData = objStreamReader_FILEHANDLE.ReadToEnd();
                objStreamReader_FILEHANDLE.Close();
            }

            // A missing or empty list means no file counts as dropped.
            if (String.IsNullOrEmpty(strData))
                return false;
            else
            {
                // Plain text search, not XML parsing: the path must appear exactly as
                // <File>path</File>, matching only case-insensitively, so extra whitespace or
                // another spelling of the same path does not match.
                strSubStrData = @"<File>" + CompleteFilePath + @"</File>";
                iIndex = strData.IndexOf(strSubStrData, StringComparison.InvariantCultureIgnoreCase);
                if (iIndex >= 0)
                    return true;
            }

            return false;
        }

        //Gives the IP add. of client machine
        public static string GetLocalMachineIPAddress()
        {
            string ipAddress = null;
            IPAddress[] IpAdd = null;

            try
            {
                // Returns the first DNS address of the host name, which can be IPv6. It returns
                // null when there is none and an empty string on any error.
                IpAdd = Dns.GetHostAddresses(Dns.GetHostName());
                if (IpAdd != null && IpAdd.Length > 0)
                {
                    ipAddress = IpAdd[0].ToString();
                }
            }
            catch
            {
                ipAddress = "";
            }

            return ipAddress;
        }

        /// <summary>
        /// Encrypt the string using the Hash stored in Registry
        /// </summary>
        /// <param name="StringToEncrypt"></param>
        public static string encryptStringUsingAES256(string StringToEncrypt)
        {
            string EncryptedString = "";
            AES256 oAES256EncyptObj = null;
            byte[] Bytes;
            byte[] BytesEncrypt;

            //Re-reading if null due to multi threading.
            if (String.IsNullOrEmpty(m_HashKey))
            {
                ReadNonAssetlnikRegistry(@"SOFTWARE\WELBEZA\BRALAVELEncryptionKey", "m_HashKey", out m_HashKey);
            }

            if (!String.IsNullOrEmpty(StringToEncrypt))
            {
                //ENCODING START AES256 FROM WSE3 REFERENCE - PADDED WITH SPECIAL STRING ////
                oAES256EncyptObj = new AES256();
                // Key bytes are the UTF-8 bytes of the registry key text; a null key makes
                // GetBytes throw here.
                oAES256EncyptObj.KeyBytes = Encoding.UTF8.GetBytes(m_HashKey);
                // The marker is appended before encrypting, so decryptStringUsingAES256 can
                // recognise the correct key when it finds the marker at the end.
                Bytes = Encoding.UTF8.GetBytes(StringToEncrypt + ENCRYPTION_PADDING);

                if (Bytes.Length > 0)
                {
                    // The result is Base64 ciphertext; null or empty input returns an empty string
                    // without touching the key.
                    BytesEncrypt = oAES256EncyptObj.EncryptionFormatter.Encrypt(Bytes);
                    if (BytesEncrypt.Length > 0)
                        return Convert.ToBase64String(BytesEncrypt, 0, BytesEncrypt.Length);
                }
                //ENCODING END AES256 FROM WSE3 REFERENCE - PADDED WITH SPECIAL STRING ////

            }

            return EncryptedString;
        }

        /// <summary>
        /// Decrypt the string using the Hash stored in Registry
        /// </summary>
        /// <param name="StringToDecrypt"></param>
        public static string decryptStringUsingAES256(string StringToDecrypt)
        {
            string DecryptedString = "";
            AES256 oAES256DecryptObj = null;
            byte[] Bytes, Bytes2;
            byte[] BytesDecrypt, BytesDecrypt2;
            string strPreviousKey = null;
            string strDecryptedString = null;
            int iIndex = 0;            

            if (!String.IsNullOrEmpty(StringToDecrypt))
            {
                //DECODING START AES256 FROM WSE3 REFERENCE ////
                oAES256DecryptObj = new AES256();
                try
                {
                    // The current key is tried first. A Base64 error, a decryption error or a
                    // result that does not end with the marker all jump to the catch block.
                    oAES256DecryptObj.KeyBytes = Encoding.UTF8.GetBytes(m_HashKey);
                    Bytes = Convert.FromBase64String(StringToDecrypt);

                    if (Bytes.Length > 0)
                    {
                        BytesDecrypt = oAES256DecryptObj.EncryptionFormatter.Decrypt(Bytes);
                        if (BytesDecrypt.Length > 0)
                        {
                            strDecryptedString = Encoding.UTF8.GetString(BytesDecrypt, 0, BytesDecrypt.Length);

                            if (!strDecryptedString.EndsWith(ENCRYPTION_PADDING))
                                throw new Exception();

                            // For plaintext abc plus the marker, the last marker index is 3, so
                            // the substring leaves abc.
                            iIndex = strDecryptedString.LastIndexOf(ENCRYPTION_PADDING);
                            if (iIndex != -1)
                                strDecryptedString = strDecryptedString.Substring(0, iIndex);

                            return strDecryptedString;
                        }
                    }
                }
                catch
                {
                    // The fallback uses m_Previous_HashKey from the registry. Its result is
                    // returned as decrypted, with no marker check or removal, and an exception
                    // here propagates to the caller.
                    ReadNonAssetlnikRegistry(@"SOFTWARE\WELBEZA\BRALAVELEncryptionKey", "m_Previous_HashKey", out strPreviousKey);
                    oAES256DecryptObj.KeyBytes = Encoding.UTF8.GetBytes(strPreviousKey);
                    Bytes2 = Convert.FromBase64String(StringToDecrypt);

                    if (Bytes2.Length > 0)
                    {
                        BytesDecrypt2 = oAES256DecryptObj.EncryptionFormatter.Decrypt(Bytes2);
                        if (BytesDecrypt2.Length > 0)
                            DecryptedString = Encoding.UTF8.GetString(BytesDecrypt2, 0, BytesDecrypt2.Length);
                    }
                }                
                ////DECODING END AES256 FROM WSE3 REFERENCE ////
            }

            // Empty input, or a decryption that yields zero bytes, gives an empty string.
            return DecryptedString;
        }

        //added for impersonation operations For MediaSupport
        public static string ImpersonateUser(string TenantName,ref ulong SessionID,ref string UserXML)
        {
            string SystemUserName = null;
            string SystemUserPwd = null;
            string strSystemUserName = null;
            string strSystemUserPwd = null;
            string strSystemConnect = null;
            string strAssetMgrDBSessionID = null;
            ALInfraSvcRef.InfrastructureService oInfrastructureService = null;
            try
            {
                // Registry credentials are sent AES-encrypted; missing credentials become empty
                // strings through encryptStringUsingAES256.
                GetSystemUserDetails(out SystemUserName, out SystemUserPwd);

                strSystemUserName = encryptStringUsingAES256(SystemUserName);
                strSystemUserPwd = encryptStringUsingAES256(SystemUserPwd);

                //SystemConnect
                oInfrastructureService = new ALInfraSvcRef.InfrastructureService();
                oInfrastructureService.Url = GetWSURL("SolreVo.asmx");
                // SystemConnect fills the database session id by reference; an empty or null
                // result is taken as success before impersonating.
                strSystemConnect = oInfrastructureService.SystemConnect(strSystemUserName, strSystemUserPwd, ref strAssetMgrDBSessionID);
                if (String.IsNullOrEmpty(strSystemConnect))
                {                    
                    // Impersonates the Admin user of the tenant and fills SessionID and UserXML by
                    // reference. The method returns whichever service result came last.
                    strSystemConnect = oInfrastructureService.ImpersonateUser("Admin", TenantName, strAssetMgrDBSessionID, HotFixCommon.GetLocalMachineIPAddress(), "INTERNAL", "MigrationCommonWorkspace", ref SessionID, ref UserXML);
                }
            }
            catch (Exception excep)
            {
                // This path logs plain text instead of PrepareErrorXML output, then rethrows.
                HotFixCommon.WriteErrorToNTFS("Exception In ImpersonateUser" + excep.Message + excep.StackTrace);
                throw excep;
            }

            return strSystemConnect;
        }

        //This function gets the element from the migration config file
        public static string getValueFromFile(string FilePath, string KeyName, string AttributeName)
        {
            XPathDocument xpDoc = null;

            try
            {
                // Same lookup as getValueFromBackupFile but without redirecting to the backup
                // folder.
                if (File.Exists(FilePath))
                {
                    xpDoc = new XPathDocument(FilePath);
                    if (xpDoc.CreateNavigator().SelectSingleNode(KeyName) != null)
                    {
                        if (!String.IsNullOrEmpty(AttributeName))
                        {
                            return xpDoc.CreateNavigator().SelectSingleNode(KeyName).GetAttribute(AttributeName, "");
                        }
                        else
                        {
                            return xpDoc.CreateNavigator().SelectSingleNode(KeyName).Value;
                        }
                    }
                    return "";
                }
                else
                {
                    // A missing file is reported both to the global log and to a separate error
                    // file, then an empty string is returned.
                    HotFixCommon.WriteToGlobalLog("File " + FilePath + " not found, hence cannot read value for the Key: " + KeyName);                    
                    HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(null,"File " + FilePath + " not found, hence cannot read value for the Key: " + KeyName,System.Reflection.MethodBase.GetCurrentMethod().Name));
                    return "";
                }

            }
            catch (Exception excep)
            {
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(excep,null,System.Reflection.MethodBase.GetCurrentMethod().Name));
                return "";
            }
        }


        /* This function CreateRegistryKey of the given value
        */
        public static string CreateRegistryKey(string KeyName, string KeyValue)
        {
            RegistryKey regKey = null;


            try
            {
                // CreateSubKey opens the key for writing and creates it when absent. The value is
                // stored as a string, and null is returned on success.
                regKey = Registry.LocalMachine.CreateSubKey(RegistryPath);
                if (regKey == null)
                {
                    return "Registry path not found.";
                }
                regKey.SetValue(KeyName, KeyValue);
                regKey.Close();
                return null;
            }
            catch (Exception excep)
            {
                throw excep;
            }
        }

        /// <summary>
        /// This function reads the system user credentials from the registry and sends them back to the caller
        /// </summary>
        public static void GetSystemUserDetails(out string SystemUserName, out string SystemUserPwd)
        {
            // Missing values come back as null; ImpersonateUser then encrypts them, where null
            // gives an empty string.
            SystemUserName = ReadRegistryValue(@"SOFTWARE\WELBEZA\BRALAVELEncryptionKey", "SystemUserName");
            SystemUserPwd = ReadRegistryValue(@"SOFTWARE\WELBEZA\BRALAVELEncryptionKey", "SystemUserPwd");
        }

        public enum ERRORTYPE
        {
            ERROR,
            EXCEPTION
        };

        /// <summary>
        /// DumpDataMigrationError writes the member name as text, for example Exception, into
        /// ERROR_TYPE.
        /// </summary>
        public enum ErrorType
        {
            Error,
            Exception
        };


        //Dumps the data migration error
        public static void DumpDataMigrationError(string Message, string ClassName, string TenantName, ErrorType Error_Type)
        {
            string strFileName = null;
            string strFilePath = null;
            string strInstallationFolder = null;
            string strData = null;

            try
            {
                // One append-only file per tenant in the per-build Errors folder, for example
                // T_DataMigrationErrorLog.txt for tenant T.
                strFileName = TenantName + "_DataMigrationErrorLog.txt";
                strInstallationFolder = GetInstallationDir() + prepareErrorLogsFolderPath();
                if (!System.IO.Directory.Exists(strInstallationFolder))
                {
                    System.IO.Directory.CreateDirectory(strInstallationFolder);
                }
                strFilePath = strInstallationFolder + strFileName;

                //Creating Error XML Element
                strData += Environment.NewLine;
                // The entry starts with a starred line. The element follows, with CLASSNAME
                // included only when a class name is given.
                strData = "**************************************************************************";
                strData += Environment.NewLine;
                strData += "<ERROR>";
                strData += "<ERROR_MESSAGE>" + Message + "</ERROR_MESSAGE>";
                if (!String.IsNullOrEmpty(ClassName))
                {
                    strData += "<CLASSNAME>" + ClassName + "</CLASSNAME>";
                }
                // The enum value is rendered by name, giving Error or Exception.
                strData += "<ERROR_TYPE>" + Error_Type + "</ERROR_TYPE>";
                strData += "</ERROR>";
                strData += Environment.NewLine;
                strData += "**************************************************************************";
                strData += Environment.NewLine;

                // Extra blank lines surround each entry, so entries stay apart when the file is
                // read.
                File.AppendAllText(strFilePath, Environment.NewLine + strData + Environment.NewLine);

            }
            catch (Exception excep)
            {
                // Failures are logged rather than thrown, so a logging problem does not stop the
                // migration caller.
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(excep,null,System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }
    }
}
