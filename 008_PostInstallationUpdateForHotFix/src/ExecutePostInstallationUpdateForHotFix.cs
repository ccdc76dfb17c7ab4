/*
 * Fills placeholder tokens in the configuration files the installer dropped, choosing values from
 * the components installed on this machine, from addresses in the migration configuration and from
 * backup copies of the previous files. ExcuteUpdates drives the run: it creates a registry key,
 * then ExecuteUpdatesForHotFix calls CheckForInstalledComponents to fill the string flag fields
 * with "1" or "0", reads the addresses once, and rewrites each file by reading it whole, applying
 * string.Replace calls and writing it back. Most files sit in their own try/catch, so one failure
 * is logged and the run continues. Several files are rewritten by more than one block, and the
 * first block to replace a token decides its value.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Net;
using System.Reflection;

using HotFixCommonWorkSpace;

namespace PostInstallationUpdateForHotFix
{
    /// <summary>
    /// Keeps the component flags as instance state, so one instance carries them from
    /// CheckForInstalledComponents into the file-rewriting steps; a new instance starts with every
    /// flag null.
    /// </summary>
    class ExecutePostInstallationUpdateForHotFix
    {
        #region "Private Variable Declaration"

        /// <summary>
        /// Component flags as text from the component table, compared with "1" and "0" rather than
        /// parsed. A flag whose key is missing stays null, and null fails both the == "1" and the
        /// == "0" test, so any block guarded by either test is skipped. For example, a null
        /// IsWebServiceInstalled means the Solutions pass over ALServices\Web.Config leaves
        /// $AL$SESSIONVALIDATION$AL$ untouched, because that pass only empties it on "0".
        /// </summary>
        string IsBussinessEventsServerInstalled = null;
        string IsCatalogerInstalled = null;
        string IsFLVGeneratorInstalled = null;
        string IsImageProcessorMediaPRocessorInstalled = null;
        string IsIndesignMediaProcessorInstalled = null;
        string IsMediaServerInstalled = null;
        string IsMSOfficeProcessorInstalled = null;
        /// <summary>
        /// Also written by CreateRegistryKeyForExternalAccess from the registry before
        /// CheckForInstalledComponents runs. The component table replaces that value only when it
        /// has a SolutionsInstalled key; otherwise the registry value stays in force for the rest
        /// of the run.
        /// </summary>
        string IsSolutionInstalled = null;
        string IsWebServiceInstalled = null;
        /// <summary>
        /// Version parts of the current installation, filled by the constructor and mirrored into
        /// HotFixCommon's static members.
        /// </summary>
        string MajorNumber = null;
        string MinorNumber = null;
        string UpdateNumber = null;
        string HotFixNumber = null;

        #endregion 

        #region "Constructor"

        /// <summary>
        /// Reads the installation version through out parameters and copies the four parts into
        /// static members of HotFixCommon, so creating an instance changes shared state that any
        /// later code in the process sees. The component flags are not filled here;
        /// CheckForInstalledComponents does that later.
        /// </summary>
        public ExecutePostInstallationUpdateForHotFix()
        {
            HotFixCommon.getInstallationVersion(out MajorNumber, out MinorNumber, out UpdateNumber, out HotFixNumber);
            HotFixCommon.MajorNumber = MajorNumber;
            HotFixCommon.MinorNumber = MinorNumber;
            HotFixCommon.UpdateNumber = UpdateNumber;
            HotFixCommon.HotFixNumber = HotFixNumber;
        }
        #endregion

        #region "Public Methods"

        /// <summary>
        /// This method is used to Execute updates.
        /// </summary>
        public void ExcuteUpdates()
        {
            // The order of the calls below matters: CreateRegistryKeyForExternalAccess sets
            // IsSolutionInstalled from the registry before ExecuteUpdatesForHotFix runs. Any
            // exception that escapes is written to the global log and as error XML, and its
            // message is then handed to AbortInstaller.
            try
            {
                HotFixCommon.WriteToGlobalLog("**************************Execute Post Installation Updates for HotFix****************************");
                HotFixCommon.WriteToGlobalLog("Execution of Post Installation updates for HotFixes started.");
                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Execution of HotFixes started.");
                // Both lookups discard their return values here; ExecuteUpdatesForHotFix asks for
                // the directories again itself.
                HotFixCommon.GetInstallationDir();
                HotFixCommon.GetBasePath();
                // Runs before the component table is read, so its registry-based
                // IsSolutionInstalled is the value in effect if that table later lacks a
                // SolutionsInstalled key.
                CreateRegistryKeyForExternalAccess();
                // Handles its own failures by logging them and calling AbortInstaller, so the
                // catch below mainly sees errors from the calls before this one and from the
                // logging after it.
                ExecuteUpdatesForHotFix();
                HotFixCommon.WriteToGlobalLog("Execution of Post Installation updates for HotFixes completed.");
                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Execution of Post Installation updates for HotFixes completed.");
            }
            catch (Exception Ex)
            {
                // Logging happens before AbortInstaller, so the failure is recorded even when
                // aborting ends the run.
                HotFixCommon.WriteToGlobalLog("Exception occured while Executing Post Installation updates for HotFixes.Hence, aborting installer.");
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                HotFixCommon.AbortInstaller(Ex.Message);
            }
        }


        #region "Execute Updates For HotFix"

        /// <summary>
        /// This method is used replace entries in confing file after update is done
        /// </summary>
        /// <remarks></remarks>
        public void ExecuteUpdatesForHotFix()
        {
            // One reader, one writer and one contents buffer are reused by every file block below.
            // FilePath holds the path of the block being processed, and that is the path each
            // per-file catch logs when the block fails.
            StreamReader objstreamreader = null;
            StreamWriter objstreamwriter = null;
            IPAddress[] objIPAddress = null;
            // Receives the parsed address from IPAddress.TryParse; only the bool result is used,
            // to choose between the TCP and OS (or HTTP) forms.
            IPAddress result = null;


            string strContents = null;
            string FilePath = null;
            string BasePath = null;
            // Starts out holding the host name and is then replaced by the address text chosen
            // from that host's addresses; this is the value substituted wherever the local machine
            // is meant.
            string LocalMachineIP = null;
            string BusinessEventsServerIP = null;
            string CatalogerIP = null;
            string ShareDriveRoot = null;
            string WebServiceIP = null;
            string IndesignIP = null;
            string FLVIP = null;
            string MediaGeneratorIP = null;
            string MediaServerIp = null;
            string AspNetStateServiceIP = null;
            string MSOfficeProcessorIP = null;
            string SolutionsIP = null;
            string ShareDriveRoot_WebService = null;
            string SecondaryCatalogerIp = null;
            string IsPrimaryCataloger = null;
            string InternetAddress = null;

            // The outer try covers the set-up reads, the tenant carry-over and the share-root
            // folder and copy steps. Those steps have no catch of their own, so a failure there
            // reaches the abort at the end, while each file block has an inner catch that logs and
            // moves on to the next file.
            try
            {
                //Check for installed components.
                CheckForInstalledComponents();
                // BasePath is used as a prefix with no separator added, so it is expected to end
                // with one: "D:\App\" + @"Binaries\X.config" gives "D:\App\Binaries\X.config".
                // Later blocks strip that last character with Substring(0, Length - 1) for
                // $INSTALLATIONDIR$, turning "D:\App\" into "D:\App". An empty BasePath makes that
                // Substring throw, which the enclosing file block's catch logs.
                BasePath = HotFixCommon.GetInstallationDir();
                // The resolved address list is handed to HotFixCommon.GetHostIPInIPv4Format, and
                // its string result becomes LocalMachineIP.
                LocalMachineIP = Dns.GetHostName();
                objIPAddress = Dns.GetHostAddresses(LocalMachineIP);
                LocalMachineIP = HotFixCommon.GetHostIPInIPv4Format(objIPAddress);

                // A missing Solutions share-root setting becomes an empty string, so later code
                // can test it with string.IsNullOrEmpty and concatenate it safely as a path
                // prefix. The setting is read twice, once for the null test and once for the
                // value. Like BasePath, a non-empty root is joined with no separator added, so it
                // is expected to end with one.
                if (HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SharedDriveRoot_Solutions") != null)
                {
                    ShareDriveRoot = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SharedDriveRoot_Solutions");
                }
                else
                {
                    ShareDriveRoot = "";
                }
                // Same normalisation for the web-service share root; an empty value here decides
                // several branches below, such as the LoadBalance choice in Welbeza.xml.
                if (HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SharedDriveRoot_WebServices") != null)
                {
                    ShareDriveRoot_WebService = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SharedDriveRoot_WebServices");
                }
                else
                {
                    ShareDriveRoot_WebService = "";
                }

                // These addresses are not normalised, so a missing setting stays null.
                // string.Replace with a null replacement removes the token, so a file that
                // receives a null address loses the placeholder text instead of keeping it.
                // IPAddress.TryParse(null) returns false, which selects the OS protocol wherever
                // the choice depends on the form of the address.
                BusinessEventsServerIP = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/BusinessEventsServer");
                CatalogerIP = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/Cataloger");
                SecondaryCatalogerIp = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SecondaryCataloger");
                FLVIP = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/FLVGenerator");
                MediaGeneratorIP = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaGenerator");
                IndesignIP = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/InDesign");
                MediaServerIp = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaServer");
                AspNetStateServiceIP = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/AspNetStateService");
                MSOfficeProcessorIP = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MSOfficeProcessor");
                SolutionsIP = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/Solutions");
                InternetAddress = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/InternetAccessibleNameforWebserver");

                // WebServiceIP, which replaces "localhost" in most files, comes from the
                // virtual-IP setting when the installation directory differs from the base path,
                // and from the WebServices setting when the two are equal.
                if (!HotFixCommon.GetInstallationDir().Equals(HotFixCommon.GetBasePath()))
                {
                    WebServiceIP = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServiceVirtualIP");
                }
                else
                {
                    WebServiceIP = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices");
                }
                #region "361566_361580"
                //reading new parameters
                string virtualIp = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SolutionVirtualIP");
                string communicationProtocol = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/CommunicationProtocol");

                #endregion


                // Solutions block. Each file follows one pattern: skip it unless
                // IsFileDroppedByInstaller reports the installer placed it, read it whole, apply
                // the replacements, and overwrite it through new StreamWriter(path), which
                // truncates the file and writes UTF-8 without a byte-order mark. Replacing
                // "localhost" is a plain substring replace over the whole text, so every
                // occurrence in the file changes, wherever it stands.
                if (IsSolutionInstalled == "1")
                {
                    #region "DAMJobCopy.exe.Config"
                    // DAMJobCopy gets the web-service host, the full path of ALCommonExtension.dll
                    // under BasePath for $AL$UPLOADASSEMBLYNAME$AL$, and the Solutions share root,
                    // which is an empty string when unset, so the token is removed rather than
                    // left in place.
                    try
                    {
                        FilePath = BasePath + @"Binaries\DAMJobCopy.exe.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            strContents = strContents.Replace("$AL$UPLOADASSEMBLYNAME$AL$", BasePath + @"Binaries\ALCommonExtension.dll");
                            strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }

                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion

                    #region "ReplicationAgent.exe.Config"
                    // ReplicationAgent also receives BasePath, trailing separator kept, for
                    // $AL$INSTALLDIR$AL$.
                    try
                    {
                        FilePath = BasePath + @"Binaries\ReplicationAgent.exe.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            strContents = strContents.Replace("$AL$UPLOADASSEMBLYNAME$AL$", BasePath + @"Binaries\ALCommonExtension.dll");
                            strContents = strContents.Replace("$AL$INSTALLDIR$AL$", BasePath);
                            // SINGLE requires the Solutions, Cataloger and WebService flags all to
                            // be "1"; with Solutions "1", WebService "1" and Cataloger "0" the
                            // result is MULTI. Inside this block Solutions is already "1", so the
                            // test effectively checks the other two.
                            if (IsSolutionInstalled == "1" && IsCatalogerInstalled == "1" && IsWebServiceInstalled == "1")
                            {
                                strContents = strContents.Replace("$AL$DEPLOYMENTMODE$AL$", "SINGLE");
                            }
                            else
                            {
                                strContents = strContents.Replace("$AL$DEPLOYMENTMODE$AL$", "MULTI");
                            }
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }

                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion


                    #region "Color Configuration Migration.exe.config"
                    // Only two substitutions apply to this file: the web-service host for
                    // "localhost" and BasePath, trailing separator included, for
                    // $AL$ALINSTALLATIONPATH$AL$.
                    try
                    {
                        FilePath = BasePath + @"Binaries\Color Configuration Migration.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            strContents = strContents.Replace("$AL$ALINSTALLATIONPATH$AL$", BasePath);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }

                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion

                    #region "FormatWatcher.exe.config"

                    // FormatWatcher combines the host and assembly-path substitutions with the
                    // three-flag deployment rule used for ReplicationAgent and then fills the
                    // Solutions share root.
                    try
                    {
                        FilePath = BasePath + @"Binaries\FormatWatcher.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            strContents = strContents.Replace("$AL$UPLOADASSEMBLYNAME$AL$", BasePath + @"Binaries\ALCommonExtension.dll");
                            if (IsSolutionInstalled == "1" && IsCatalogerInstalled == "1" && IsWebServiceInstalled == "1")
                            {
                                strContents = strContents.Replace("$AL$DEPLOYMENTMODE$AL$", "SINGLE");
                            }
                            else
                            {
                                strContents = strContents.Replace("$AL$DEPLOYMENTMODE$AL$", "MULTI");
                            }
                             strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }

                    #endregion

                    #region "Welbeza.xml"

                    try
                    {
                        // This path is built from GetBasePath rather than BasePath, unlike the
                        // other files in this block; the later Welbeza.xml block, the tenant
                        // carry-over and the share copies use BasePath.
                        FilePath = HotFixCommon.GetBasePath() + @"Configuration\XML\Welbeza.xml";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            // $WEBDAVLOCATION$ is filled from the previous file's WEBDAVLOCATION
                            // setting only when no Solutions share root is configured. With a
                            // share root set, the file is written back with that token still in
                            // place.
                            if (string.IsNullOrEmpty(ShareDriveRoot))
                            {
                                strContents = strContents.Replace("$WEBDAVLOCATION$", HotFixCommon.getValueFromBackupFile(FilePath, "Welbeza/Settings/add [@name='WEBDAVLOCATION']", "value"));
                            }
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }

                    #endregion


                    #region "ALWebDAVService.exe.config"

                    // Only the "localhost" substitution applies to this file.
                    try
                    {
                        FilePath = BasePath + @"Binaries\ALWebDAVService.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }

                    #endregion


                    #region "Tenant Creation\\Web.Config "
                    // First of the Web.Config files; the business-events address and protocol rule
                    // below is repeated, with small differences, in several later files.
                    try
                    {
                        FilePath = BasePath + @"ClientTemplate\Web.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            if (IsBussinessEventsServerInstalled == "1")
                            {
                                if (string.IsNullOrEmpty(BusinessEventsServerIP))
                                {

                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", LocalMachineIP);
                                    if (!IPAddress.TryParse(LocalMachineIP, out result))
                                        strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                                    else
                                        strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                                }

                                else
                                {
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", BusinessEventsServerIP);
                                    if (!IPAddress.TryParse(BusinessEventsServerIP, out result))
                                        strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                                    else
                                        strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                                }

                            }
                            else
                            {
                                // With the server installed elsewhere, a missing configured
                                // address removes $BUSINESSEVENTSSERVERIP$ from the file and sets
                                // the protocol to OS, because TryParse(null) returns false.
                                strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", BusinessEventsServerIP);
                                if (!IPAddress.TryParse(BusinessEventsServerIP, out result))
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                                else
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                            }
                            strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot);
                            strContents = strContents.Replace("$AL$MEDIASERVERIP$AL$", MediaServerIp);
                            // The state-service address is taken from configuration only when a
                            // Solutions share root exists; without one the token becomes the
                            // loopback address 127.0.0.1.
                            if (!string.IsNullOrEmpty(ShareDriveRoot))
                            {
                                strContents = strContents.Replace("$ASPNETSTATESERVICEIP$", AspNetStateServiceIP);
                            }
                            else
                            {
                                strContents = strContents.Replace("$ASPNETSTATESERVICEIP$", "127.0.0.1");
                            }
                            // The same share-root test chooses between "ALDATA" and an empty
                            // string for $SHAREDRIVEHTTPPATH$, so a machine without a share root
                            // has the token removed.
                            if (!string.IsNullOrEmpty(ShareDriveRoot))
                            {
                                strContents = strContents.Replace("$SHAREDRIVEHTTPPATH$", "ALDATA");
                            }
                            else
                            {
                                strContents = strContents.Replace("$SHAREDRIVEHTTPPATH$", "");
                            }
                            // InternetAddress and SolutionsIP may be null, in which case these two
                            // tokens are removed from the file.
                            strContents = strContents.Replace("$AL$INTERNETADDRESS$AL$", InternetAddress);
                            strContents = strContents.Replace("$AL$SOLUTIONMACHINEIP$AL$", SolutionsIP);

                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }

                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion

                    #region "ALServices\\Web.Config"
                    // First of up to five passes over ALServices\Web.Config in one run: Solutions,
                    // WebService, Cataloger, the shared WebService/Cataloger/MediaServer block,
                    // and business events. A pass can only replace tokens still present, so the
                    // earliest pass to meet a token fixes its value. With Solutions and WebService
                    // both "1", for instance, $SHAREDRIVEROOT$ gets the Solutions root here and
                    // the WebService pass, which would use the web-service root, finds nothing to
                    // replace.
                    try
                    {
                        FilePath = BasePath + @"ALServices\Web.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            if (IsBussinessEventsServerInstalled == "1")
                            {
                                if (string.IsNullOrEmpty(BusinessEventsServerIP))
                                {
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", LocalMachineIP);
                                    if (!IPAddress.TryParse(LocalMachineIP, out result))
                                        strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                                    else
                                        strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                                }
                                else
                                {
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", BusinessEventsServerIP);
                                    if (!IPAddress.TryParse(BusinessEventsServerIP, out result))
                                        strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                                    else
                                        strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                                }
                            }
                            else
                            {
                                strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", BusinessEventsServerIP);
                                if (!IPAddress.TryParse(BusinessEventsServerIP, out result))
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                                else
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                            }
                            strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot);
                            strContents = strContents.Replace("$AL$MEDIASERVERIP$AL$", MediaServerIp);
                            // Only the "0" value empties $AL$SESSIONVALIDATION$AL$ in this pass.
                            // With WebService "1" the token survives here, and the later block for
                            // WebService, Cataloger or MediaServer fills it with the httpModules
                            // element.
                            if (IsWebServiceInstalled == "0")
                            {
                                strContents = strContents.Replace("$AL$SESSIONVALIDATION$AL$", "");
                            }

                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion


                    #region "Tenant Creation\\TenantCreation.exe.config"
                    // TenantCreation has no protocol token to fill.
                    try
                    {
                        FilePath = BasePath + @"Tenant Creation\TenantCreation.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            // Unlike the Web.Config files, this file takes the local IP whenever
                            // the business-events server is installed here, without looking at the
                            // configured address.
                            if (IsBussinessEventsServerInstalled == "1")
                            {
                                strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", LocalMachineIP);
                            }
                            else
                            {
                                strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", BusinessEventsServerIP);
                            }
                            strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot);
                            strContents = strContents.Replace("$AL$MEDIASERVERIP$AL$", MediaServerIp);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion


                    #region "ALIntegrationServices\\Web.Config"
                    // In this file $WSMACHINEIP$, not "localhost", carries the web-service
                    // address.
                    try
                    {
                        FilePath = BasePath + @"ALIntegrationServices\Web.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("$WSMACHINEIP$", WebServiceIP);
                            strContents = strContents.Replace("$AL$UPLOADASSEMBLYNAME$AL$", BasePath + @"Binaries\ALCommonExtension.dll");
                            // The deployment rule here ignores the Cataloger flag: Solutions and
                            // WebService both "1" gives SINGLE.
                            if (IsSolutionInstalled == "1" && IsWebServiceInstalled == "1")
                            {
                                strContents = strContents.Replace("$AL$DEPLOYMENTMODE$AL$", "SINGLE");
                            }
                            else
                            {
                                strContents = strContents.Replace("$AL$DEPLOYMENTMODE$AL$", "MULTI");
                            }
                            strContents = strContents.Replace("$AL$MEDIASERVERIP$AL$", MediaServerIp);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion


                    #region "ALCleanup.exe.config"
                    // ALCleanup.exe.config is visited by three blocks (Solutions, WebService,
                    // Cataloger); the first one to replace $SHAREDRIVEROOT$ decides it.
                    try
                    {
                        FilePath = BasePath + @"Binaries\ALCleanup.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();

                            // Both branches substitute the Solutions share root, so the test only
                            // matters for a flag that is neither "0" nor "1", such as null, which
                            // leaves $SHAREDRIVEROOT$ in the file.
                            if (IsWebServiceInstalled == "0")
                            {
                                strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot);
                            }
                            else if (IsWebServiceInstalled == "1")
                            {
                                strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot);
                            }
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }

                    #endregion
                    #region  ALNTFSMonitoringService.exe.config

                    // Two nested try blocks: the inner catch handles file errors, so the outer
                    // catch only sees failures from the logging calls around it. Unlike the other
                    // blocks, this one writes nothing to the console.
                    try
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Method (" + MethodInfo.GetCurrentMethod().Name + ") started.");
                        try
                        {
                            FilePath = BasePath + @"Binaries\ALNTFSMonitoringService.exe.config";
                            // This block adds File.Exists on top of IsFileDroppedByInstaller
                            // before opening the file.
                            if (HotFixCommon.IsFileDroppedByInstaller(FilePath) && File.Exists(FilePath))
                            {
                                objstreamreader = new StreamReader(FilePath);
                                strContents = objstreamreader.ReadToEnd();
                                objstreamreader.Close();
                                strContents = strContents.Replace("localhost", WebServiceIP);
                                strContents = strContents.Replace("$AL$ALINSTALLATIONPATH$AL$", BasePath);
                                objstreamwriter = new StreamWriter(FilePath);
                                objstreamwriter.Write(strContents);
                                objstreamwriter.Close();
                                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            }
                        }
                        catch (Exception ex)
                        {
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Exception Occured while updating ALNTFSMonitoringService exe config file. Exception -> " + ex.Message);
                            HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));

                        }

                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Method (" + MethodInfo.GetCurrentMethod().Name + ") completed.");
                    }
                    catch (Exception ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Exception Occured while updating ALNTFSMonitoringService exe config file. Exception-> " + ex.Message);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    }

                    #endregion

                }

                // WebService block. Files here take the web-service share root for
                // $SHAREDRIVEROOT$, except where an earlier pass already replaced that token.
                if (IsWebServiceInstalled == "1")
                {
                    #region "Dashboard Service"
                    try
                    {
                        FilePath = BasePath + @"Binaries\DashboardService.exe.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            // Inside this block WebService is already "1", so the mode depends
                            // only on the Solutions flag: "1" gives Single, anything else Multi.
                            // The token is $AL$INSTALLATIONMODE$AL$ and its values are capitalised
                            // differently from the SINGLE/MULTI used for $AL$DEPLOYMENTMODE$AL$.
                            if (IsSolutionInstalled == "1" && IsWebServiceInstalled == "1")
                            {
                                strContents = strContents.Replace("$AL$INSTALLATIONMODE$AL$", "Single");
                            }
                            else
                            {
                                strContents = strContents.Replace("$AL$INSTALLATIONMODE$AL$", "Multi");
                            }
                            strContents = strContents.Replace("$AL$ALINSTALLATIONPATH$AL$", BasePath);
                            strContents = strContents.Replace("$AL$UPLOADASSEMBLYNAME$AL$", BasePath + @"Binaries\ALCommonExtension.dll");
                            strContents = strContents.Replace("$AL$MEDIASERVERIP$AL$", MediaServerIp);
                            strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot_WebService);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }

                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion

                    #region "Notification Service"
                    // Same substitutions and the same mode rule as DashboardService.exe.Config.
                    try
                    {
                        FilePath = BasePath + @"Binaries\ALNotificationService.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            if (IsSolutionInstalled == "1" && IsWebServiceInstalled == "1")
                            {
                                strContents = strContents.Replace("$AL$INSTALLATIONMODE$AL$", "Single");
                            }
                            else
                            {
                                strContents = strContents.Replace("$AL$INSTALLATIONMODE$AL$", "Multi");
                            }
                            strContents = strContents.Replace("$AL$ALINSTALLATIONPATH$AL$", BasePath);
                            strContents = strContents.Replace("$AL$UPLOADASSEMBLYNAME$AL$", BasePath + @"Binaries\ALCommonExtension.dll");
                            strContents = strContents.Replace("$AL$MEDIASERVERIP$AL$", MediaServerIp);
                            strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot_WebService);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion

                    #region "ALBackOfficeService"
                    // Gets the web-service host, the web-service share root and the installation
                    // path, trailing separator kept.
                    try
                    {
                        FilePath = BasePath + @"Binaries\ALBackOfficeService.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot_WebService);
                            strContents = strContents.Replace("$AL$ALINSTALLATIONPATH$AL$", BasePath);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion

                    #region "DAM Message Handler"
                    // Only the "localhost" substitution applies to this file.
                    try
                    {
                        FilePath = BasePath + @"Binaries\AL_DAMBackGroundRequestHandler.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }



                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion

                    #region "XMPDataPopulationUtility"
                    // The path points into MigrationBinaries rather than Binaries, and the file
                    // name is spelled XMPDataPoplulationUtility as written.
                    try
                    {
                        FilePath = BasePath + @"MigrationBinaries\XMPDataPoplulationUtility.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            strContents = strContents.Replace("$AL$MEDIASERVERIP$AL$", MediaServerIp);
                            strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot_WebService);
                            // Business-events address follows the TenantCreation rule: the local
                            // IP whenever the server is installed here, without a protocol token.
                            if (IsBussinessEventsServerInstalled == "1")
                            {
                                strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", LocalMachineIP);
                            }
                            else
                            {
                                strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", BusinessEventsServerIP);
                            }
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion

                    #region "TextCataloger.exe.config"
                    // This file gets no "localhost" substitution, only the assembly path,
                    // installation path, media-server address and web-service share root.
                    try
                    {
                        FilePath = BasePath + @"Binaries\ALTextCataloger.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("$AL$UPLOADASSEMBLYNAME$AL$", BasePath + @"Binaries\ALCommonExtension.dll");
                            strContents = strContents.Replace("$AL$ALINSTALLATIONPATH$AL$", BasePath);
                            strContents = strContents.Replace("$AL$MEDIASERVERIP$AL$", MediaServerIp);
                            strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot_WebService);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion

                    #region "AP_MigrationUtility.exe.config"
                    // Only the "localhost" substitution applies to this file.
                    try
                    {
                        FilePath = BasePath + @"Binaries\AP_MigrationUtility.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }

                    #endregion

                    #region "ALServices\\Web.Config"
                    // WebService pass over ALServices\Web.Config. It repeats the business-events
                    // rule, then fills the tokens the Solutions pass does not touch.
                    try
                    {
                        FilePath = BasePath + @"ALServices\Web.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            if (IsBussinessEventsServerInstalled == "1")
                            {
                                if (string.IsNullOrEmpty(BusinessEventsServerIP))
                                {
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", LocalMachineIP);
                                    if (!IPAddress.TryParse(LocalMachineIP, out result))
                                        strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                                    else
                                        strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                                }
                                else
                                {
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", BusinessEventsServerIP);
                                    if (!IPAddress.TryParse(BusinessEventsServerIP, out result))
                                        strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                                    else
                                        strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                                }

                            }
                            else
                            {
                                strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", BusinessEventsServerIP);
                                if (!IPAddress.TryParse(BusinessEventsServerIP, out result))
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                                else
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                            }
                            // Both same-network tokens are set to TRUE here without checking which
                            // processors are installed on this machine.
                            strContents = strContents.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", "TRUE");
                            strContents = strContents.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", "TRUE");
                            // Takes the web-service root only when the Solutions pass did not
                            // already replace $SHAREDRIVEROOT$.
                            strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot_WebService);
                            strContents = strContents.Replace("$AL$SOLUTIONMACHINEIP$AL$", SolutionsIP);
                            strContents = strContents.Replace("$AL$MSOfficeProcessorIP$AL$", MSOfficeProcessorIP);

                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }

                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion


                    #region "ALCleanup.exe.config"
                    // WebService pass over ALCleanup.exe.config.
                    try
                    {
                        FilePath = BasePath + @"Binaries\ALCleanup.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            // Picks the share root by the Solutions flag: "0" gives the
                            // web-service root and "1" the Solutions root. With Solutions "1" the
                            // Solutions pass has already replaced the token unless it failed
                            // partway, so the second branch only matters in that case.
                            if (IsSolutionInstalled == "0")
                            {
                                strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot_WebService);
                            }
                            else if (IsSolutionInstalled == "1")
                            {
                                strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot);
                            }
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion
                    #region "SecurityPolicyService.exe.config"
                    // Gets the web-service host and the web-service share root.
                    try
                    {
                        FilePath = BasePath + @"Binaries\SecurityPolicyService.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            // Both branches give the same text: an empty root replaces the token
                            // with "" and a non-empty root with itself, because
                            // ShareDriveRoot_WebService is never null after its normalisation.
                            if (string.IsNullOrEmpty(ShareDriveRoot_WebService))
                            {
                                strContents = strContents.Replace("$SHAREDRIVEROOT$", "");
                            }
                            else
                            {
                                strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot_WebService);
                            }
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }

                    #endregion


                    #region "ALImportInvoiceUtility.exe.config"
                    // Same substitutions and share-root handling as
                    // SecurityPolicyService.exe.config.
                    try
                    {
                        FilePath = BasePath + @"Binaries\ALImportInvoiceUtility.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            if (string.IsNullOrEmpty(ShareDriveRoot_WebService))
                            {
                                strContents = strContents.Replace("$SHAREDRIVEROOT$", "");
                            }
                            else
                            {
                                strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot_WebService);
                            }
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion


                    #region "ALReportScheduler.exe.config"
                    // No "localhost" substitution here; the file gets the media-server address,
                    // assembly path, installation path and web-service share root.
                    try
                    {
                        FilePath = BasePath + @"Binaries\ALReportScheduler.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("$AL$MEDIASERVERIP$AL$", MediaServerIp);
                            strContents = strContents.Replace("$AL$UPLOADASSEMBLYNAME$AL$", BasePath + @"Binaries\ALCommonExtension.dll");
                            strContents = strContents.Replace("$AL$ALINSTALLATIONPATH$AL$", BasePath);
                            if (string.IsNullOrEmpty(ShareDriveRoot_WebService))
                            {
                                strContents = strContents.Replace("$SHAREDRIVEROOT$", "");
                            }
                            else
                            {
                                strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot_WebService);
                            }
                            // A null office-processor address removes this token.
                            strContents = strContents.Replace("$AL$MSOfficeProcessorIP$AL$", MSOfficeProcessorIP);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion


                    #region "InDesignCS3_Config.xml"
                    // First of two passes over InDesignCS3_Config.xml; the later one runs only
                    // when the InDesign processor is installed here.
                    try
                    {
                        FilePath = BasePath + @"Configuration\XML\InDesignCS3_Config.xml";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("$INSTALLATIONDIR$", BasePath);
                            // Here $SANSUI_WS_IP$ takes the InDesign address from configuration.
                            // The InDesign-processor block later fills the same token with the
                            // local IP, but only if this pass did not replace it first.
                            strContents = strContents.Replace("$SANSUI_WS_IP$", IndesignIP);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion


                    #region "DamVaultUserAccess"
                    // Same substitutions and share-root handling as
                    // SecurityPolicyService.exe.config.
                    try
                    {
                        FilePath = BasePath + @"Binaries\DamVaultUserAccess.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            if (string.IsNullOrEmpty(ShareDriveRoot_WebService))
                            {
                                strContents = strContents.Replace("$SHAREDRIVEROOT$", "");
                            }
                            else
                            {
                                strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot_WebService);
                            }
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion
                    #region "MOMDiagnosticUtilitySettings.xml"
                    // Only the media-server address is filled in this file.
                    try
                    {
                        FilePath = BasePath + @"Binaries\MOMDiagnosticUtilitySettings.xml";

                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("$AL$MEDIASERVERIP$AL$", MediaServerIp);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }

                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion
                }

                #region "MediaRequestRouter.xml"
                // Runs when Solutions or WebService is "1". The file is edited twice: first as XML
                // to set the undelivered queue path and patch the media-output path, then, after
                // Save, as text for the remaining tokens. The text read has to follow the Save, or
                // the XML edits would be lost when the text is written back.
                if (IsSolutionInstalled == "1" || IsWebServiceInstalled == "1")
                {
                    try
                    {
                        XmlDocument xmlMediaRequestRouter = null;
                        FilePath = HotFixCommon.GetInstallationDir() + @"Configuration\XML\MediaRequestRouter.xml";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            xmlMediaRequestRouter = new XmlDocument();
                            xmlMediaRequestRouter.Load(FilePath);
                            xmlMediaRequestRouter.SelectSingleNode("MEDIAPROCESSORS/UNDELIVEREDQPATH").InnerText = "FormatName:DIRECT=TCP:" + LocalMachineIP + @"\Private$\UndeliveredQ";
                            // Only the media-output node is patched in the XML step; the same
                            // token elsewhere in the file is handled by the text step below.
                            strContents = xmlMediaRequestRouter.SelectSingleNode("MEDIAPROCESSORS/MEDIAOUTPUTQPATH").InnerText;
                            strContents = strContents.Replace("$LOCALMACHINEIP$", LocalMachineIP);
                            xmlMediaRequestRouter.SelectSingleNode("MEDIAPROCESSORS/MEDIAOUTPUTQPATH").InnerText = strContents;
                            xmlMediaRequestRouter.Save(FilePath);

                            // Reads back the file just saved, so the text replacements see the XML
                            // edits.
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            // $WSMACHINEIP$ is filled from the WebServices setting itself, not
                            // from WebServiceIP, so a configured virtual IP does not reach this
                            // file. Whether that setting parses as an IP decides the protocol for
                            // both the web-service and the local-machine tokens.
                            strContents = strContents.Replace("$WSMACHINEIP$", HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices"));
                            strContents = strContents.Replace("$LOCALMACHINEIP$", LocalMachineIP);
                            if (!IPAddress.TryParse(HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices"), out result))
                            {
                                strContents = strContents.Replace("$WSMACHINEIP_PROTOCOL$", "OS");
                                strContents = strContents.Replace("$LOCALMACHINEIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                strContents = strContents.Replace("$WSMACHINEIP_PROTOCOL$", "TCP");
                                strContents = strContents.Replace("$LOCALMACHINEIP_PROTOCOL$", "TCP");
                            }
                            strContents = strContents.Replace("$WS_INDESIGN_MACHINEIP$", IndesignIP);
                            strContents = strContents.Replace("$WS_FLVGENERATOR_MACHINEIP$", FLVIP);
                            strContents = strContents.Replace("$MEDIASERVERIP$", MediaServerIp);
                            // Each protocol token is read from its own setting again rather than
                            // from the variable read earlier; the result is the same value.
                            if (!IPAddress.TryParse(HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaServer"), out result))
                                strContents = strContents.Replace("$MEDIASERVERIP_PROTOCOL$", "OS");
                            else
                                strContents = strContents.Replace("$MEDIASERVERIP_PROTOCOL$", "TCP");
                            if (!IPAddress.TryParse(HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/InDesign"), out result))
                                strContents = strContents.Replace("$MP_INDESIGN_MACHINEIP_PROTOCOL$", "OS");
                            else
                                strContents = strContents.Replace("$MP_INDESIGN_MACHINEIP_PROTOCOL$", "TCP");
                            if (!IPAddress.TryParse(HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/FLVGenerator"), out result))
                                strContents = strContents.Replace("$MP_FLVGENERATOR_MACHINEIP_PROTOCOL$", "OS");
                            else
                                strContents = strContents.Replace("$MP_FLVGENERATOR_MACHINEIP_PROTOCOL$", "TCP");
                            // $INSTALLATIONDIR$ takes BasePath without its trailing separator,
                            // e.g. "D:\App" from "D:\App\".
                            strContents = strContents.Replace("$INSTALLATIONDIR$", BasePath.Substring(0, BasePath.Length - 1));
                            strContents = strContents.Replace("$SOLUTIONMACHINEIP$", SolutionsIP);
                            if (!IPAddress.TryParse(HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/Solutions"), out result))
                                strContents = strContents.Replace("$SOLUTIONMACHINEIP_PROTOCOL$", "OS");
                            else
                                strContents = strContents.Replace("$SOLUTIONMACHINEIP_PROTOCOL$", "TCP");
                            if (!IPAddress.TryParse(HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaGenerator"), out result))
                                strContents = strContents.Replace("$MP_MEDIAGENERATOR_QPATH$", "TCP:" + LocalMachineIP + @"\Private$\");
                            else
                                strContents = strContents.Replace("$MP_MEDIAGENERATOR_QPATH$", "TCP:" + MediaGeneratorIP + @"\Private$\");
                            if (!IPAddress.TryParse(HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MSOfficeProcessor"), out result))
                                strContents = strContents.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "TCP:" + LocalMachineIP + @"\Private$\");
                            else
                                strContents = strContents.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "TCP:" + MSOfficeProcessorIP + @"\Private$\");
                            if (!IPAddress.TryParse(HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/FLVGenerator"), out result))
                                strContents = strContents.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "TCP:" + LocalMachineIP + @"\Private$\");
                            else
                                strContents = strContents.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "TCP:" + FLVIP + @"\Private$\");
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                }
                #endregion

                // Runs for WebService or MediaServer. PluginService.exe.config is filled first;
                // the MediaServer-only files follow inside the nested test.
                if (IsWebServiceInstalled == "1" || IsMediaServerInstalled == "1")
                {
                    #region "PluginService.exe.config"
                    try
                    {
                        FilePath = BasePath + @"Binaries\PluginService.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            strContents = strContents.Replace("$AL$UPLOADASSEMBLYNAME$AL$", BasePath + @"Binaries\ALCommonExtension.dll");
                            // A same-network token is TRUE when the web service or the matching
                            // processor is installed on this machine, and otherwise carries the
                            // previous file's setting.
                            if (IsWebServiceInstalled == "1" || IsImageProcessorMediaPRocessorInstalled == "1")
                            {
                                strContents = strContents.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                // getValueFromBackupFile receives the current path with an XPath
                                // and attribute name, and its result is substituted as-is; a null
                                // result removes the token.
                                strContents = strContents.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", HotFixCommon.getValueFromBackupFile(FilePath, "configuration/appSettings/add [@key='IMAGEPROCESSOR_ISONSAMENETWORK']", "value"));
                            }

                            if (IsWebServiceInstalled == "1" || IsMSOfficeProcessorInstalled == "1")
                            {
                                strContents = strContents.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                strContents = strContents.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", HotFixCommon.getValueFromBackupFile(FilePath, "configuration/appSettings/add [@key='MSOFFICEPROCESSOR_ISONSAMENETWORK']", "value"));
                            }
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion

                    // For a media server, the same-network answers come from the previous
                    // MediaRequestRouter.xml, classified once into a hashtable and reused by both
                    // files below.
                    if (IsMediaServerInstalled == "1")
                    {
                        // Hashtable keys used by the lookups below; IsMediaProcessorOnSameNetwork
                        // adds an entry per name it can classify.
                        string[] MediaProcessors = { "IMAGEPROCESSOR", "MSOFFICEPROCESSOR" };
                        Hashtable MediaProcessorOnSameNetwork = new Hashtable();
                        IsMediaProcessorOnSameNetwork(MediaProcessors, ref MediaProcessorOnSameNetwork);

                        #region "AL_MSMQManagerService.exe.config"
                        try
                        {
                            FilePath = BasePath + @"Binaries\AL_MSMQManagerService.exe.config";
                            if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                            {
                                objstreamreader = new StreamReader(FilePath);
                                strContents = objstreamreader.ReadToEnd();
                                objstreamreader.Close();
                                strContents = strContents.Replace("localhost", WebServiceIP);
                                strContents = strContents.Replace("$AL$UPLOADASSEMBLYNAME$AL$", BasePath + @"Binaries\ALCommonExtension.dll");
                                if (IsWebServiceInstalled == "1" || IsImageProcessorMediaPRocessorInstalled == "1")
                                {
                                    strContents = strContents.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", "TRUE");
                                }
                                else
                                {
                                    // A processor with no entry in the table yields null from the
                                    // Hashtable indexer, the cast keeps it null, and the token is
                                    // then removed from the file.
                                    strContents = strContents.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", (string)MediaProcessorOnSameNetwork["IMAGEPROCESSOR"]);
                                }

                                if (IsWebServiceInstalled == "1" || IsMSOfficeProcessorInstalled == "1")
                                {
                                    strContents = strContents.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", "TRUE");
                                }
                                else
                                {
                                    strContents = strContents.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", (string)MediaProcessorOnSameNetwork["MSOFFICEPROCESSOR"]);
                                }
                                objstreamwriter = new StreamWriter(FilePath);
                                objstreamwriter.Write(strContents);
                                objstreamwriter.Close();
                                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                                Console.WriteLine("Updated file " + FilePath);
                            }
                        }
                        catch (Exception Ex)
                        {
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                            HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                            Console.WriteLine("\n Unable to update file " + FilePath);
                        }
                        #endregion

                        #region "ALMediaServices\\Web.Config"
                        // ALMediaServices\Web.config is visited again by the MediaServer block
                        // below, which fills the remaining address and share-root tokens.
                        try
                        {
                            FilePath = BasePath + @"ALMediaServices\Web.config";
                            if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                            {
                                objstreamreader = new StreamReader(FilePath);
                                strContents = objstreamreader.ReadToEnd();
                                objstreamreader.Close();
                                if (IsWebServiceInstalled == "1")
                                {
                                    // Only with WebService "1" is "localhost" rewritten in this
                                    // file.
                                    strContents = strContents.Replace("localhost", WebServiceIP);
                                }
                                strContents = strContents.Replace("$AL$UPLOADASSEMBLYNAME$AL$", BasePath + @"Binaries\ALCommonExtension.dll");
                                if (IsWebServiceInstalled == "1" || IsImageProcessorMediaPRocessorInstalled == "1")
                                {

                                    strContents = strContents.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", "TRUE");

                                }
                                else
                                {
                                    strContents = strContents.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", (string)MediaProcessorOnSameNetwork["IMAGEPROCESSOR"]);
                                }

                                if (IsWebServiceInstalled == "1" || IsMSOfficeProcessorInstalled == "1")
                                {
                                    strContents = strContents.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", "TRUE");
                                }
                                else
                                {
                                    strContents = strContents.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", (string)MediaProcessorOnSameNetwork["MSOFFICEPROCESSOR"]);
                                }
                                // Turns the marker "localporthost" into a literal "localhost". It
                                // has to come after the "localhost" rewrite above; done first,
                                // those new occurrences would be handed to WebServiceIP as well.
                                strContents = strContents.Replace("localporthost", "localhost");
                                objstreamwriter = new StreamWriter(FilePath);
                                objstreamwriter.Write(strContents);
                                objstreamwriter.Close();
                                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                                Console.WriteLine("Updated file " + FilePath);
                            }
                        }
                        catch (Exception Ex)
                        {
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                            HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                            Console.WriteLine("\n Unable to update file " + FilePath);
                        }
                        #endregion

                    }
                }

                #region "Cataloger.exe.Config"
                // Cataloger block: FileWatcher, Cataloger, ALCleanup, ALServices and
                // CatalogerPlugins, each in its own try.
                if (IsCatalogerInstalled == "1")
                {
                    // Read from the registry once and used by both the FileWatcher and Cataloger
                    // files.
                    HotFixCommon.ReadWelbezaRegistry("IsPrimaryCataloger", out IsPrimaryCataloger);
                    try
                    {
                        FilePath = BasePath + @"Binaries\FileWatcher.exe.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            // Only "1" selects the primary cataloger address; any other value,
                            // including null, selects the secondary one.
                            if (IsPrimaryCataloger == "1")
                            {
                                strContents = strContents.Replace("$AL$CatalogerMachineIP$AL$", CatalogerIP);
                            }
                            else
                            {
                                strContents = strContents.Replace("$AL$CatalogerMachineIP$AL$", SecondaryCatalogerIp);
                            }
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    // Cataloger.exe.Config's previous settings are also the source for the
                    // AL_MSMQManagerService and MediaRequestRouter blocks further down.
                    try
                    {
                        FilePath = BasePath + @"Binaries\Cataloger.exe.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            strContents = strContents.Replace("$AL$UPLOADASSEMBLYNAME$AL$", BasePath + @"Binaries\ALCommonExtension.dll");
                            if (IsSolutionInstalled == "1" && IsCatalogerInstalled == "1" && IsWebServiceInstalled == "1")
                            {
                                strContents = strContents.Replace("$AL$DEPLOYMENTMODE$AL$", "SINGLE");
                            }
                            else
                            {
                                strContents = strContents.Replace("$AL$DEPLOYMENTMODE$AL$", "MULTI");
                            }

                            // TRUE only when the web service is installed here; otherwise the
                            // previous file's setting is carried over as-is, and a null result
                            // removes the token.
                            if (IsWebServiceInstalled == "1")
                            {
                                strContents = strContents.Replace("$AL$ISMEDIAPROCESSORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                strContents = strContents.Replace("$AL$ISMEDIAPROCESSORONSAMENETWORK$AL$", HotFixCommon.getValueFromBackupFile(FilePath, "configuration/appSettings/add [@key='ISMEDIAPROCESSORONSAMENETWORK']", "value"));
                            }

                            // Same rule as PluginService: TRUE when the web service or the
                            // matching processor is here, otherwise the previous setting.
                            if (IsWebServiceInstalled == "1" || IsImageProcessorMediaPRocessorInstalled == "1")
                            {
                                strContents = strContents.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                strContents = strContents.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", HotFixCommon.getValueFromBackupFile(FilePath, "configuration/appSettings/add [@key='IMAGEPROCESSOR_ISONSAMENETWORK']", "value"));
                            }

                            if (IsWebServiceInstalled == "1" || IsMSOfficeProcessorInstalled == "1")
                            {
                                strContents = strContents.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                strContents = strContents.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", HotFixCommon.getValueFromBackupFile(FilePath, "configuration/appSettings/add [@key='MSOFFICEPROCESSOR_ISONSAMENETWORK']", "value"));
                            }

                            if (IsPrimaryCataloger == "1")
                            {
                                strContents = strContents.Replace("$AL$CatalogerMachineIP$AL$", CatalogerIP);
                            }
                            else
                            {
                                strContents = strContents.Replace("$AL$CatalogerMachineIP$AL$", SecondaryCatalogerIp);
                            }

                            // FLV differs from the other same-network tokens: without the FLV
                            // generator installed here, an empty or missing previous value falls
                            // back to TRUE instead of removing the token.
                            if (IsFLVGeneratorInstalled == "1")
                            {
                                strContents = strContents.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                string FLVGENERATOR_ISONSAMENETWORK = HotFixCommon.getValueFromBackupFile(FilePath, "configuration/appSettings/add [@key='FLVGENERATOR_ISONSAMENETWORK']", "value");
                                if (!String.IsNullOrEmpty(FLVGENERATOR_ISONSAMENETWORK))
                                {
                                    strContents = strContents.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", FLVGENERATOR_ISONSAMENETWORK);
                                }
                                else
                                {
                                    strContents = strContents.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", "TRUE");
                                }
                            }


                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    // Cataloger pass over ALCleanup.exe.config.
                    try
                    {
                        FilePath = BasePath + @"Binaries\ALCleanup.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            // The share-root token is cleared only when Solutions and WebService
                            // are both exactly "0", the case in which neither earlier pass could
                            // have filled it.
                            if (IsSolutionInstalled == "0" && IsWebServiceInstalled == "0")
                            {
                                strContents = strContents.Replace("$SHAREDRIVEROOT$", "");
                            }
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    // Removes any $SHAREDRIVEROOT$ still left in ALServices\Web.Config, whatever
                    // the share-root settings; it only has an effect when no earlier pass replaced
                    // the token.
                    try
                    {
                        FilePath = BasePath + @"ALServices\Web.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("$SHAREDRIVEROOT$", "");
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    try
                    {
                        // The token is matched as spelled, $AL$INSTALATIONDIR$AL$, and receives
                        // BasePath with its trailing separator.
                        FilePath = BasePath + @"Binaries\CatalogerPlugins.xml";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("$AL$INSTALATIONDIR$AL$", BasePath);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                }
                #endregion

                #region "ALMediaServices\\Web.Config"
                // MediaServer pass over ALMediaServices. The path differs only in letter case from
                // the ALMediaServices\Web.config handled above, which names the same file on the
                // default Windows file system.
                if (IsMediaServerInstalled == "1")
                {
                    try
                    {
                        FilePath = BasePath + @"ALMediaServices\Web.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("$AL$INTERNETADDRESS$AL$", InternetAddress);
                            strContents = strContents.Replace("$AL$SOLUTIONMACHINEIP$AL$", SolutionsIP);
                            strContents = strContents.Replace("$AL$MEDIASERVERIP$AL$", MediaServerIp);
                            strContents = strContents.Replace("$AL$WEBSERVICEIP$AL$", WebServiceIP);
                            // $SHAREDRIVEROOT$ comes from the previous file's SHAREDDRIVEROOT
                            // setting here, not from the migration configuration.
                            strContents = strContents.Replace("$SHAREDRIVEROOT$", HotFixCommon.getValueFromBackupFile(FilePath, "configuration/appSettings/add [@key='SHAREDDRIVEROOT']", "value"));
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                }
                #endregion

                #region "AL_MSMQManagerService.exe.config"
                // Runs for any listed component except the business-events server.
                // AL_MSMQManagerService may already have been processed in the MediaServer block
                // above, and tokens filled there are not touched again.
                if (IsWebServiceInstalled == "1" || IsIndesignMediaProcessorInstalled == "1" || IsFLVGeneratorInstalled == "1" || IsCatalogerInstalled == "1" || IsSolutionInstalled == "1" || IsMediaServerInstalled == "1" || IsImageProcessorMediaPRocessorInstalled == "1" || IsMSOfficeProcessorInstalled == "1")
                {
                    try
                    {
                        FilePath = BasePath + @"Binaries\AL_MSMQManagerService.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("localhost", WebServiceIP);
                            strContents = strContents.Replace("$AL$UPLOADASSEMBLYNAME$AL$", BasePath + @"Binaries\ALCommonExtension.dll");
                            // SINGLE here needs only Solutions and WebService, not the three-flag
                            // rule used for ReplicationAgent.
                            if (IsSolutionInstalled == "1" && IsWebServiceInstalled == "1")
                            {
                                strContents = strContents.Replace("$AL$DEPLOYMENTMODE$AL$", "SINGLE");
                            }
                            else
                            {
                                strContents = strContents.Replace("$AL$DEPLOYMENTMODE$AL$", "MULTI");
                            }
                            strContents = strContents.Replace("$AL$ALINSTALLATIONPATH$AL$", BasePath);
                            strContents = strContents.Replace("$AL$MEDIASERVERIP$AL$", MediaServerIp);
                            if (IsBussinessEventsServerInstalled == "1")
                            {
                                if (string.IsNullOrEmpty(BusinessEventsServerIP))
                                {
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", LocalMachineIP);
                                    if (!IPAddress.TryParse(LocalMachineIP, out result))
                                        strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                                    else
                                        strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                                }
                                else
                                {
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", BusinessEventsServerIP);
                                    if (!IPAddress.TryParse(BusinessEventsServerIP, out result))
                                        strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                                    else
                                        strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                                }
                            }
                            else
                            {
                                strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", BusinessEventsServerIP);
                                if (!IPAddress.TryParse(BusinessEventsServerIP, out result))
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                                else
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                            }
                            // The share root is taken from the previous copy of this same file.
                            strContents = strContents.Replace("$SHAREDRIVEROOT$", HotFixCommon.getValueFromBackupFile(FilePath, "configuration/appSettings/add [@key='SHAREDDRIVEROOT']", "value"));
                            strContents = strContents.Replace("$AL$MSOfficeProcessorIP$AL$", MSOfficeProcessorIP);
                            // The Cataloger-related tokens are filled from the previous
                            // Cataloger.exe.Config rather than from this file's backup; without
                            // the Cataloger installed they remain unless an earlier pass replaced
                            // them.
                            if (IsCatalogerInstalled == "1")
                            {
                                string CatalogerConfigFilePath = BasePath + @"Binaries\Cataloger.exe.Config";
                                if (IsWebServiceInstalled == "1")
                                {
                                    strContents = strContents.Replace("$AL$ISMEDIAPROCESSORONSAMENETWORK$AL$", "TRUE");
                                }
                                else
                                {
                                    strContents = strContents.Replace("$AL$ISMEDIAPROCESSORONSAMENETWORK$AL$", HotFixCommon.getValueFromBackupFile(CatalogerConfigFilePath, "configuration/appSettings/add [@key='ISMEDIAPROCESSORONSAMENETWORK']", "value"));
                                }

                                if (IsWebServiceInstalled == "1" || IsImageProcessorMediaPRocessorInstalled == "1")
                                {
                                    strContents = strContents.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", "TRUE");
                                }
                                else
                                {
                                    strContents = strContents.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", HotFixCommon.getValueFromBackupFile(CatalogerConfigFilePath, "configuration/appSettings/add [@key='IMAGEPROCESSOR_ISONSAMENETWORK']", "value"));
                                }

                                if (IsWebServiceInstalled == "1" || IsMSOfficeProcessorInstalled == "1")
                                {
                                    strContents = strContents.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", "TRUE");
                                }
                                else
                                {
                                    strContents = strContents.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", HotFixCommon.getValueFromBackupFile(CatalogerConfigFilePath, "configuration/appSettings/add [@key='MSOFFICEPROCESSOR_ISONSAMENETWORK']", "value"));
                                }

                                if (IsFLVGeneratorInstalled == "1")
                                {
                                    strContents = strContents.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", "TRUE");
                                }
                                else
                                {
                                    string FLVGENERATOR_ISONSAMENETWORK = HotFixCommon.getValueFromBackupFile(CatalogerConfigFilePath, "configuration/appSettings/add [@key='FLVGENERATOR_ISONSAMENETWORK']", "value");
                                    if (!String.IsNullOrEmpty(FLVGENERATOR_ISONSAMENETWORK))
                                    {
                                        strContents = strContents.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", FLVGENERATOR_ISONSAMENETWORK);
                                    }
                                    else
                                    {
                                        strContents = strContents.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", "TRUE");
                                    }
                                }
                            }
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                }
                #endregion

                #region "MediaRequestRouter.xml for Cataloger"
                // Cataloger without the web service. The XML step only resets the undelivered
                // queue path; every other token, the media-output path included, is left to the
                // text step, which reads the previous Cataloger.exe.Config for the same-network
                // flags.
                if (IsCatalogerInstalled == "1" && IsWebServiceInstalled == "0")
                {
                    try
                    {
                        string IsMediaProcessorOnSameNetworkValue = null;
                        XmlDocument xmlMediaRequestRouter = null;
                        FilePath = HotFixCommon.GetInstallationDir() + @"Configuration\XML\MediaRequestRouter.xml";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            xmlMediaRequestRouter = new XmlDocument();
                            xmlMediaRequestRouter.Load(FilePath);
                            xmlMediaRequestRouter.SelectSingleNode("MEDIAPROCESSORS/UNDELIVEREDQPATH").InnerText = "FormatName:DIRECT=TCP:" + LocalMachineIP + @"\Private$\UndeliveredQ";
                            xmlMediaRequestRouter.Save(FilePath);

                            // Reads back the saved file so the text replacements below act on the
                            // XML edit.
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();

                            // With the image processor on this machine its queue is local;
                            // otherwise the previous same-network flag decides.
                            if (IsImageProcessorMediaPRocessorInstalled == "1")
                            {
                                strContents = strContents.Replace("$MP_MEDIAGENERATOR_QPATH$", "TCP:" + LocalMachineIP + @"\Private$\");
                            }
                            else
                            {
                                string MediaGeneratorUNCaccessable = null;
                                MediaGeneratorUNCaccessable = HotFixCommon.getValueFromBackupFile(BasePath + @"Binaries\Cataloger.exe.Config", "configuration/appSettings/add [@key='IMAGEPROCESSOR_ISONSAMENETWORK']", "value");
                                if (!string.IsNullOrEmpty(MediaGeneratorUNCaccessable) && MediaGeneratorUNCaccessable.ToUpper() == "TRUE")
                                {
                                    if (!IPAddress.TryParse(HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaGenerator"), out result))
                                        strContents = strContents.Replace("$MP_MEDIAGENERATOR_QPATH$", "TCP:" + LocalMachineIP + @"\Private$\");
                                    else
                                        strContents = strContents.Replace("$MP_MEDIAGENERATOR_QPATH$", "TCP:" + MediaGeneratorIP + @"\Private$\");
                                }
                                else
                                    strContents = strContents.Replace("$MP_MEDIAGENERATOR_QPATH$", "HTTP://" + MediaGeneratorIP + "/msmq/Private$/");
                            }

                            // The FLV protocol follows the form of the FLVGenerator setting: TCP
                            // for an IP address, OS otherwise.
                            strContents = strContents.Replace("$WS_FLVGENERATOR_MACHINEIP$", FLVIP);
                            if (!IPAddress.TryParse(HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/FLVGenerator"), out result))
                                strContents = strContents.Replace("$MP_FLVGENERATOR_MACHINEIP_PROTOCOL$", "OS");
                            else
                                strContents = strContents.Replace("$MP_FLVGENERATOR_MACHINEIP_PROTOCOL$", "TCP");

                            if (IsFLVGeneratorInstalled == "1")
                            {
                                strContents = strContents.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "TCP:" + LocalMachineIP + @"\Private$\");
                            }
                            else
                            {
                                string FLVGeneratorUNCaccessable = null;
                                FLVGeneratorUNCaccessable = HotFixCommon.getValueFromBackupFile(BasePath + @"Binaries\Cataloger.exe.Config", "configuration/appSettings/add [@key='FLVGENERATOR_ISONSAMENETWORK']", "value");
                                // An empty FLV flag is treated as TRUE before the test below.
                                if (string.IsNullOrEmpty(FLVGeneratorUNCaccessable))
                                {
                                    FLVGeneratorUNCaccessable = "TRUE";
                                }
                                // Both outcomes of the address check produce "TCP:" + FLVIP, so
                                // with the flag TRUE the configured FLV address is used even when
                                // it is a host name.
                                if (!string.IsNullOrEmpty(FLVGeneratorUNCaccessable) && FLVGeneratorUNCaccessable.ToUpper() == "TRUE")
                                {
                                    if (!IPAddress.TryParse(HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/FLVGenerator"), out result))
                                        strContents = strContents.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "TCP:" + FLVIP + @"\Private$\");
                                    else
                                        strContents = strContents.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "TCP:" + FLVIP + @"\Private$\");
                                }
                                else
                                    strContents = strContents.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "HTTP://" + FLVIP + "/msmq/Private$/");
                            }

                            // Office-processor queue path uses the same rule as the media
                            // generator, reading its own flag from the previous
                            // Cataloger.exe.Config.
                            if (IsMSOfficeProcessorInstalled == "1")
                            {
                                strContents = strContents.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "TCP:" + LocalMachineIP + @"\Private$\");
                            }
                            else
                            {
                                string MSOfficeProcessorUNCaccessable = null;
                                MSOfficeProcessorUNCaccessable = HotFixCommon.getValueFromBackupFile(BasePath + @"Binaries\Cataloger.exe.Config", "configuration/appSettings/add [@key='MSOFFICEPROCESSOR_ISONSAMENETWORK']", "value");
                                if (!string.IsNullOrEmpty(MSOfficeProcessorUNCaccessable) && MSOfficeProcessorUNCaccessable.ToUpper() == "TRUE")
                                {
                                    if (!IPAddress.TryParse(HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MSOfficeProcessor"), out result))
                                        strContents = strContents.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "TCP:" + LocalMachineIP + @"\Private$\");
                                    else
                                        strContents = strContents.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "TCP:" + MSOfficeProcessorIP + @"\Private$\");
                                }
                                else
                                    strContents = strContents.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "HTTP://" + MSOfficeProcessorIP + "/msmq/Private$/");
                            }

                            // TRUE sets the web-service and local protocols to TCP; anything else,
                            // including a missing value, rewrites the queue paths to HTTP form.
                            IsMediaProcessorOnSameNetworkValue = HotFixCommon.getValueFromBackupFile(BasePath + @"Binaries\Cataloger.exe.Config", "configuration/appSettings/add [@key='ISMEDIAPROCESSORONSAMENETWORK']", "value");
                            if (!string.IsNullOrEmpty(IsMediaProcessorOnSameNetworkValue) && IsMediaProcessorOnSameNetworkValue.ToUpper() == "TRUE")
                            {
                                strContents = strContents.Replace("$WSMACHINEIP_PROTOCOL$", "TCP");
                                strContents = strContents.Replace("$LOCALMACHINEIP_PROTOCOL$", "TCP");
                            }
                            else
                            {
                                strContents = strContents.Replace(@"$WSMACHINEIP$\Private$\", "//" + LocalMachineIP + "/msmq/Private$/");
                                strContents = strContents.Replace("$WSMACHINEIP_PROTOCOL$", "HTTP");
                                strContents = strContents.Replace(@"$LOCALMACHINEIP$\Private$\", "//" + LocalMachineIP + "/msmq/Private$/");
                                strContents = strContents.Replace("$LOCALMACHINEIP_PROTOCOL$", "HTTP");
                            }

                            // Trimmed installation path, then the bare address tokens; the
                            // web-service token takes WebServiceIP here, which may be the virtual
                            // IP.
                            strContents = strContents.Replace("$INSTALLATIONDIR$", BasePath.Substring(0, BasePath.Length - 1));
                            strContents = strContents.Replace("$WSMACHINEIP$", WebServiceIP);
                            strContents = strContents.Replace("$LOCALMACHINEIP$", LocalMachineIP);

                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                }
                #endregion

                // MediaServer without web service or cataloger. The installer-drop test uses the
                // copy under the installation directory, while the helper may edit the copy under
                // the share root taken from the previous ALMediaServices settings.
                if (IsMediaServerInstalled == "1" && IsWebServiceInstalled != "1" && IsCatalogerInstalled != "1")
                {
                    try
                    {
                        FilePath = HotFixCommon.GetInstallationDir() + @"Configuration\XML\MediaRequestRouter.xml";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            // The helper logs its own failure and rethrows it, so a failure is
                            // logged there and again by the catch below.
                            processMediaRequestRouterXMLForMediaServer(LocalMachineIP);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }

                }

                if (IsWebServiceInstalled == "1" || IsIndesignMediaProcessorInstalled == "1" || IsFLVGeneratorInstalled == "1" || IsCatalogerInstalled == "1" || IsSolutionInstalled == "1" || IsMediaServerInstalled == "1")
                {
                    try
                    {
                        // Built from GetBasePath and filled with the trimmed BasePath. The flag
                        // list above omits the image and office processors, unlike the
                        // AL_MSMQManagerService block.
                        FilePath = HotFixCommon.GetBasePath() + @"Configuration\XML\Welbeza Queue Manager Config.xml";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("$INSTALLATIONDIR$", BasePath.Substring(0, BasePath.Length - 1));
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                }

                #region "ALServices\\Web.Config"
                // Shared pass over ALServices\Web.Config for WebService, Cataloger or MediaServer
                // machines.
                if (IsWebServiceInstalled == "1" || IsCatalogerInstalled == "1" || IsMediaServerInstalled == "1")
                {
                    try
                    {
                        FilePath = BasePath + @"ALServices\Web.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("$AL$ALINSTALLATIONPATH$AL$", BasePath);
                            // $AL$DEFAULTPATH$AL$ and $AL$MEDIAPROCESSINGTIMEOUT$AL$ receive fixed
                            // literals here, not configured values.
                            strContents = strContents.Replace("$AL$DEFAULTPATH$AL$", "C:\\Temp");
                            strContents = strContents.Replace("$AL$MEDIAPROCESSINGTIMEOUT$AL$", "3600000");
                            strContents = strContents.Replace("$AL$UPLOADASSEMBLYNAME$AL$", BasePath + @"Binaries\ALCommonExtension.dll");
                            if (IsSolutionInstalled == "1" && IsCatalogerInstalled == "1" && IsWebServiceInstalled == "1")
                            {
                                strContents = strContents.Replace("$AL$DEPLOYMENTMODE$AL$", "SINGLE");
                            }
                            else
                            {
                                strContents = strContents.Replace("$AL$DEPLOYMENTMODE$AL$", "MULTI");
                            }
                            strContents = strContents.Replace("$AL$MEDIASERVERIP$AL$", MediaServerIp);
                            // With WebService "1" the session-validation token becomes an
                            // httpModules element that registers SessionValidation.
                            if (IsWebServiceInstalled == "1")
                            {
                                strContents = strContents.Replace("$AL$SESSIONVALIDATION$AL$", "<httpModules><add name=\"SessionValidation\" type=\"SessionValidation.SessionValidation, SessionValidation\" /></httpModules>");
                            }
                            else
                            {
                                // Without the web service the token becomes a single space rather
                                // than an empty string.
                                strContents = strContents.Replace("$AL$SESSIONVALIDATION$AL$", " ");
                            }

                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }

                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                }
                #endregion

                #region "Indesign_Config.xml"
                // InDesign-processor pass over InDesignCS3_Config.xml.
                if (IsIndesignMediaProcessorInstalled == "1")
                {
                    try
                    {
                        FilePath = BasePath + @"Configuration\XML\InDesignCS3_Config.xml";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            strContents = strContents.Replace("$INSTALLATIONDIR$", BasePath);
                            // Fills $SANSUI_WS_IP$ with the local IP; if the WebService block
                            // already ran on this file, it has put the InDesign address there and
                            // this replacement finds nothing.
                            strContents = strContents.Replace("$SANSUI_WS_IP$", LocalMachineIP);
                            // $INDESIGNSERVERPATH$ is carried over from the previous file only
                            // when both share roots are empty; otherwise the token stays in the
                            // file.
                            if (string.IsNullOrEmpty(ShareDriveRoot) && string.IsNullOrEmpty(ShareDriveRoot_WebService))
                            {
                                strContents = strContents.Replace("$INDESIGNSERVERPATH$", HotFixCommon.getValueFromBackupFile(FilePath, "INDESIGNCS3/SERVERCONFIGURATION/SERVERPATH", null));
                            }

                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                }
                #endregion

                #region "Business Events Service"

                // Business-events block: its service config first, then one more pass over
                // ALServices\Web.Config.
                if (IsBussinessEventsServerInstalled == "1")
                {
                    try
                    {
                        FilePath = BasePath + @"Binaries\BusinessEventsService.exe.config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            // $INSTALLATIONDIR$ keeps the trailing separator here, unlike in
                            // MediaRequestRouter.xml and the queue manager file.
                            strContents = strContents.Replace("$INSTALLATIONDIR$", BasePath);
                            strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot);
                            strContents = strContents.Replace("$WSMACHINEIP$", WebServiceIP);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #region "ALServices/Web.Config"
                    try
                    {
                        FilePath = BasePath + @"ALServices\Web.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();

                            strContents = strContents.Replace("$INSTALLATIONDIR$", BasePath);
                            strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot);
                            strContents = strContents.Replace("$AL$SESSIONVALIDATION$AL$", "<httpModules><add name=\"SessionValidation\" type=\"SessionValidation.SessionValidation, SessionValidation\" /></httpModules>");
                            strContents = strContents.Replace("$AL$ALINSTALLATIONPATH$AL$", BasePath);
                            // This block only runs with the business-events server installed here,
                            // so an empty configured address means the local IP; the TCP/OS choice
                            // follows the same parse test as the other files. $SHAREDRIVEROOT$ and
                            // the session-validation element only land if no earlier pass replaced
                            // those tokens.
                            if (string.IsNullOrEmpty(BusinessEventsServerIP))
                            {
                                strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", LocalMachineIP);
                                if (!IPAddress.TryParse(LocalMachineIP, out result))
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                                else
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                            }
                            else
                            {
                                strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP$", BusinessEventsServerIP);
                                if (!IPAddress.TryParse(BusinessEventsServerIP, out result))
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                                else
                                    strContents = strContents.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                            }

                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }

                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + FilePath);
                    }
                    #endregion
                }
                #endregion

                #region "Welbeza.xml"
                // The condition reduces to Solutions "1", or WebService "1" with Solutions exactly
                // "0"; WebService "1" with a null Solutions flag skips it. The Solutions block
                // earlier may already have rewritten this file when GetBasePath and BasePath name
                // the same folder.
                if ((IsWebServiceInstalled == "1" && IsSolutionInstalled == "1") || (IsWebServiceInstalled == "1" && IsSolutionInstalled == "0") || (IsSolutionInstalled == "1"))
                {
                    FilePath = BasePath + @"Configuration\XML\Welbeza.xml";
                    if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                    {
                        try
                        {
                            // Opening the file sits inside this inner try, so a read or write
                            // failure is logged and the tenant carry-over below still runs.
                            FilePath = BasePath + @"Configuration\XML\Welbeza.xml";
                            objstreamreader = new StreamReader(FilePath);
                            strContents = objstreamreader.ReadToEnd();
                            objstreamreader.Close();
                            // $DEPLOYMENTMODE$ is "Not LoadBalance" when both share roots are
                            // empty and "LoadBalance" when both are set; with exactly one of them
                            // set the token is left in the file.
                            if (string.IsNullOrEmpty(ShareDriveRoot_WebService) && string.IsNullOrEmpty(ShareDriveRoot))
                            {
                                strContents = strContents.Replace("$DEPLOYMENTMODE$", "Not LoadBalance");
                            }
                            else if (!string.IsNullOrEmpty(ShareDriveRoot_WebService) && !string.IsNullOrEmpty(ShareDriveRoot))
                            {
                                strContents = strContents.Replace("$DEPLOYMENTMODE$", "LoadBalance");
                            }
                            // With neither flag combination matching, $SHAREDRIVEROOT$ is left
                            // untouched in Welbeza.xml.
                            if (IsWebServiceInstalled == "1" && IsSolutionInstalled == "1")
                            {
                                strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot);
                            }
                            else if (IsWebServiceInstalled == "0" && IsSolutionInstalled == "1")
                            {
                                strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot);
                            }
                            else if (IsWebServiceInstalled == "1" && IsSolutionInstalled == "0")
                            {
                                strContents = strContents.Replace("$SHAREDRIVEROOT$", ShareDriveRoot_WebService);
                            }
                            // Here the state-service address is the configured value without the
                            // loopback fallback used for ClientTemplate\Web.Config; a null value
                            // removes the token.
                            strContents = strContents.Replace("$ASPNETSTATESERVICEIP$", AspNetStateServiceIP);
                            objstreamwriter = new StreamWriter(FilePath);
                            objstreamwriter.Write(strContents);
                            objstreamwriter.Close();
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                            Console.WriteLine("Updated file " + FilePath);
                        }
                        catch (Exception Ex)
                        {
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                            HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                            Console.WriteLine("\n Unable to update file " + FilePath);
                        }
                        // Carries the tenant list from the previous Welbeza.xml in the backup
                        // folder into the newly installed one.
                        XmlDocument docPrevWelbeZa = null;
                        XmlDocument docCurrentWelbeZa = null;
                        XPathNodeIterator NodeItr = null;

                        // CreateBackupFolderPath is joined to a string starting with a backslash,
                        // so its result is taken as having no trailing separator.
                        FilePath = HotFixCommon.CreateBackupFolderPath() + @"\Configuration\XML\Welbeza.xml";
                        docPrevWelbeZa = new XmlDocument();
                        // This load sits outside any inner try. A missing or unreadable backup
                        // Welbeza.xml reaches the outer catch and aborts the installer.
                        docPrevWelbeZa.Load(FilePath);

                        NodeItr = docPrevWelbeZa.CreateNavigator().Select("Welbeza/TenantList/Tenant");
                        String strTenantList = null;
                        // Each Tenant's Name attribute becomes one self-closing element, and the
                        // elements are concatenated in document order; tenants A and B give
                        // <Tenant Name="A" /><Tenant Name="B" />.
                        while (NodeItr.MoveNext())
                        {
                            // Concatenating onto a null string treats it as empty, so the first
                            // tenant needs no special case.
                            strTenantList = strTenantList + "<Tenant Name=" + '"' + NodeItr.Current.GetAttribute("Name", "") + @""" />";
                        }
                        // With no Tenant nodes the list is still null, and the else branch logs
                        // the fact instead of touching the current file.
                        if (!String.IsNullOrEmpty(strTenantList))
                        {
                            docCurrentWelbeZa = new XmlDocument();
                            // This load, the TenantList assignment and the save also run outside
                            // an inner try, so an unreadable current file or a missing TenantList
                            // node reaches the outer catch and aborts the installer.
                            docCurrentWelbeZa.Load(BasePath + @"\Configuration\XML\Welbeza.xml");

                            // Replaces the whole TenantList content of the freshly installed
                            // Welbeza.xml, so any Tenant entries the new file shipped with are
                            // dropped in favour of the carried-over list.
                            docCurrentWelbeZa.SelectSingleNode("Welbeza/TenantList").InnerXml = strTenantList;
                            docCurrentWelbeZa.Save(BasePath + @"\Configuration\XML\Welbeza.xml");
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Following Tenants are added in Welbeza.xml \n" + strTenantList);
                            Console.WriteLine("Following Tenants are added in Welbeza.xml \n" + strTenantList);
                        }
                        else
                        {
                            HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "No Tenants were created in previous system, hence unable to populate Tenant list.");
                            Console.WriteLine("No Tenants were created in previous system, hence unable to populate Tenant list.");
                        }

                    }
                }
                #endregion

                #region "ShareDriveRootSolution"
                // Share-root preparation has no try of its own, so a failure to create a folder or
                // copy a file aborts the installer.
                if (!string.IsNullOrEmpty(ShareDriveRoot))
                {
                    // Directory.CreateDirectory creates missing parent folders as well and does
                    // nothing for a folder that already exists.
                    if (!Directory.Exists(ShareDriveRoot + "DashboardImages"))
                    {
                        Directory.CreateDirectory(ShareDriveRoot + "DashboardImages");
                    }
                    if (!Directory.Exists(ShareDriveRoot + "Configuration"))
                    {
                        Directory.CreateDirectory(ShareDriveRoot + "Configuration");
                    }
                    if (!Directory.Exists(ShareDriveRoot + @"Configuration\XML"))
                    {
                        Directory.CreateDirectory(ShareDriveRoot + @"Configuration\XML");
                    }
                    if (!Directory.Exists(ShareDriveRoot + "Temp"))
                    {
                        Directory.CreateDirectory(ShareDriveRoot + "Temp");
                    }


                    // These copies run after the edits and the tenant carry-over above, so the
                    // share receives the finished files; each copy is gated by the same
                    // installer-drop test as the edits.
                    FilePath = BasePath + @"Configuration\XML\Welbeza.xml";
                    if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                    {
                        // Copies left on the share by an earlier installation are overwritten.
                        File.Copy(BasePath + @"Configuration\XML\Welbeza.xml", ShareDriveRoot + @"Configuration\XML\Welbeza.xml", true);
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'Welbeza.xml' to " + ShareDriveRoot + @"Configuration\XML\Welbeza.xml");
                    }

                    FilePath = BasePath + @"Configuration\XML\ALCleanUp.xml";
                    if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                    {
                        File.Copy(BasePath + @"Configuration\XML\ALCleanUp.xml", ShareDriveRoot + @"Configuration\XML\ALCleanUp.xml", true);
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'ALCleanUp.xml' to " + ShareDriveRoot + @"Configuration\XML\ALCleanUp.xml");
                    }

                    FilePath = BasePath + @"Configuration\XML\Welbeza Queue Manager Config.xml";
                    if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                    {
                        File.Copy(BasePath + @"Configuration\XML\Welbeza Queue Manager Config.xml", ShareDriveRoot + @"Configuration\XML\Welbeza Queue Manager Config.xml", true);
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'Welbeza Queue Manager Config.xml' to " + ShareDriveRoot + @"Configuration\XML\Welbeza Queue Manager Config.xml");
                    }

                    FilePath = BasePath + @"Configuration\XML\MediaRequestRouter.xml";
                    if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                    {
                        File.Copy(BasePath + @"Configuration\XML\MediaRequestRouter.xml", ShareDriveRoot + @"Configuration\XML\MediaRequestRouter.xml", true);
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'MediaRequestRouter.xml' to " + ShareDriveRoot + @"Configuration\XML\MediaRequestRouter.xml");
                    }
                    FilePath = BasePath + @"Configuration\XML\FrameWork_Tree.xml";
                    if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                    {
                        File.Copy(BasePath + @"Configuration\XML\FrameWork_Tree.xml", ShareDriveRoot + @"Configuration\XML\FrameWork_Tree.xml", true);
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'FrameWork_Tree.xml' to " + ShareDriveRoot + @"Configuration\XML\FrameWork_Tree.xml");
                    }
                }
                #endregion

                #region "ShareDriveRootWebService"
                // The web-service share gets the Configuration, Configuration\XML and Temp
                // folders, without DashboardImages, and the same five files, also overwritten and
                // also outside any inner try.
                if (!string.IsNullOrEmpty(ShareDriveRoot_WebService))
                {
                    if (!Directory.Exists(ShareDriveRoot_WebService + "Configuration"))
                    {
                        Directory.CreateDirectory(ShareDriveRoot_WebService + "Configuration");
                    }
                    if (!Directory.Exists(ShareDriveRoot_WebService + @"Configuration\XML"))
                    {
                        Directory.CreateDirectory(ShareDriveRoot_WebService + @"Configuration\XML");
                    }
                    if (!Directory.Exists(ShareDriveRoot_WebService + "Temp"))
                    {
                        Directory.CreateDirectory(ShareDriveRoot_WebService + "Temp");
                    }

                    FilePath = BasePath + @"Configuration\XML\Welbeza.xml";
                    if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                    {
                        // Same copy rules as the Solutions share.
                        File.Copy(BasePath + @"Configuration\XML\Welbeza.xml", ShareDriveRoot_WebService + @"Configuration\XML\Welbeza.xml", true);
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'Welbeza.xml' to " + ShareDriveRoot + @"Configuration\XML\Welbeza.xml");
                    }

                    FilePath = BasePath + @"Configuration\XML\ALCleanUp.xml";
                    if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                    {
                        File.Copy(BasePath + @"Configuration\XML\ALCleanUp.xml", ShareDriveRoot_WebService + @"Configuration\XML\ALCleanUp.xml", true);
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'ALCleanUp.xml' to " + ShareDriveRoot + @"Configuration\XML\ALCleanUp.xml");
                    }

                    FilePath = BasePath + @"Configuration\XML\Welbeza Queue Manager Config.xml";
                    if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                    {
                        File.Copy(BasePath + @"Configuration\XML\Welbeza Queue Manager Config.xml", ShareDriveRoot_WebService + @"Configuration\XML\Welbeza Queue Manager Config.xml", true);
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'Welbeza Queue Manager Config.xml' to " + ShareDriveRoot + @"Configuration\XML\Welbeza Queue Manager Config.xml");
                    }

                    FilePath = BasePath + @"Configuration\XML\MediaRequestRouter.xml";
                    if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                    {
                        File.Copy(BasePath + @"Configuration\XML\MediaRequestRouter.xml", ShareDriveRoot_WebService + @"Configuration\XML\MediaRequestRouter.xml", true);
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'MediaRequestRouter.xml' to " + ShareDriveRoot + @"Configuration\XML\MediaRequestRouter.xml");
                    }
                    FilePath = BasePath + @"Configuration\XML\FrameWork_Tree.xml";
                    if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                    {
                        File.Copy(BasePath + @"Configuration\XML\FrameWork_Tree.xml", ShareDriveRoot_WebService + @"Configuration\XML\FrameWork_Tree.xml", true);
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'FrameWork_Tree.xml' to " + ShareDriveRoot + @"Configuration\XML\FrameWork_Tree.xml");
                    }
                }
                #endregion

                // Without a Solutions share root, a machine with Solutions "1" and WebService
                // exactly "0" gets its DashboardImages folder under BasePath instead.
                if (string.IsNullOrEmpty(ShareDriveRoot))
                {
                    try
                    {
                        // Only the folder creation is guarded here; a failure is logged and the
                        // run goes on.
                        if (IsSolutionInstalled == "1" && IsWebServiceInstalled == "0")
                        {
                            if (!Directory.Exists(BasePath + @"DashboardImages"))
                            {
                                Directory.CreateDirectory(BasePath + @"DashboardImages");
                                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Created directory DashboardImages");
                                Console.WriteLine("Created directory DashboardImages");
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to create directory DashboardImages");
                        Console.WriteLine("Unable to create directory DashboardImages");
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                    }
                }

                if (IsSolutionInstalled == "1")
                {
                    string WebDavlocation = null;

                    try
                    {
                        FilePath = BasePath + @"Configuration\XML\Welbeza.xml";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            // The WEBDAVLOCATION value is read through getValueFromBackupFile with
                            // the current Welbeza.xml path.
                            WebDavlocation = HotFixCommon.getValueFromBackupFile(BasePath + @"Configuration\XML\Welbeza.xml", "Welbeza/Settings/add [@name='WEBDAVLOCATION']", "value");

                            // A value still equal to the literal placeholder $WEBDAVLOCATION$ is
                            // skipped. Directory.Exists(null) returns false, so a missing value
                            // goes on to CreateDirectory, which throws for null; the catch then
                            // logs the message with an empty folder name.
                            if (!Directory.Exists(WebDavlocation) && WebDavlocation != "$WEBDAVLOCATION$")
                            {
                                Directory.CreateDirectory(WebDavlocation);
                                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Created directory " + WebDavlocation);
                                Console.WriteLine("Created directory " + WebDavlocation);
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to create directory " + WebDavlocation);
                        Console.WriteLine("Unable to create directory " + WebDavlocation);
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                    }
                }
            }
            catch (Exception Ex)
            {
                // Reached by failures outside the per-file try blocks, such as the host lookup,
                // the tenant carry-over or the share-root copies; it logs the message and aborts
                // the installer.
                HotFixCommon.WriteToGlobalLog("Exception occured while Executing " + MethodInfo.GetCurrentMethod().Name + ".Hence, aborting installer.");
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", Ex.Message);
                HotFixCommon.AbortInstaller(Ex.Message);
            }
        }
        #endregion

        #region "CheckForInstalledComponents"

        /// <summary>
        /// This method is used to read which components are installed on this machine.
        /// </summary>
        /// <remarks></remarks>
        public void CheckForInstalledComponents()
        {
            // Builds the component names to look for from one semicolon-separated string and
            // copies each value found in the component table into its flag field. A name absent
            // from the table leaves its field as it was: null, or for IsSolutionInstalled the
            // registry value set earlier.
            Hashtable Components = null;
            string[] arrComponents = null;
            int i;

            try
            {
                Components = HotFixCommon.GetComponentsInstalled();
                // "Illustrator MediaProcessor Installed" and "MediaStreamingInstalled" are in this
                // list but have no case in the switch, so they are passed over without effect.
                string Add_NewConfiguration_Enteries = "BusinessEventsServer Installed;" +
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
                // RemoveEmptyEntries drops empty segments, such as one produced by a trailing
                // semicolon.
                arrComponents = Add_NewConfiguration_Enteries.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                for (i = 0; i < arrComponents.Length; i++)
                {
                    switch (arrComponents[i])
                    {
                        case "BusinessEventsServer Installed":
                            if (Components.ContainsKey(arrComponents[i]))
                            {
                                // ToString turns the stored value into the text compared with "1"
                                // and "0" elsewhere; a present key holding null throws here, and
                                // the catch aborts the installer.
                                IsBussinessEventsServerInstalled = Components[arrComponents[i]].ToString();
                            }
                            break;
                        case "CatalogerInstalled":
                            if (Components.ContainsKey(arrComponents[i]))
                            {
                                IsCatalogerInstalled = Components[arrComponents[i]].ToString();
                            }
                            break;
                        case "FLVGenerator MediaProcessor Installed":
                            if (Components.ContainsKey(arrComponents[i]))
                            {
                                IsFLVGeneratorInstalled = Components[arrComponents[i]].ToString();
                            }
                            break;
                        case "ImageProcessor MediaProcessor Installed":
                            if (Components.ContainsKey(arrComponents[i]))
                            {
                                IsImageProcessorMediaPRocessorInstalled = Components[arrComponents[i]].ToString();
                            }
                            break;
                        case "InDesign MediaProcessor Installed":
                            if (Components.ContainsKey(arrComponents[i]))
                            {
                                IsIndesignMediaProcessorInstalled = Components[arrComponents[i]].ToString();
                            }
                            break;
                        case "MediaServer Installed":
                            if (Components.ContainsKey(arrComponents[i]))
                            {
                                IsMediaServerInstalled = Components[arrComponents[i]].ToString();
                            }
                            break;
                        case "MSOfficeProcessor MediaProcessor Installed":
                            if (Components.ContainsKey(arrComponents[i]))
                            {
                                IsMSOfficeProcessorInstalled = Components[arrComponents[i]].ToString();
                            }
                            break;
                        case "SolutionsInstalled":
                            if (Components.ContainsKey(arrComponents[i]))
                            {
                                IsSolutionInstalled = Components[arrComponents[i]].ToString();
                            }
                            break;
                        case "WebServicesInstalled":
                            if (Components.ContainsKey(arrComponents[i]))
                            {
                                IsWebServiceInstalled = Components[arrComponents[i]].ToString();
                            }
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                // A null component table also lands here, from ContainsKey on the first entry.
                HotFixCommon.WriteToGlobalLog("Exception occured while Executing " + MethodInfo.GetCurrentMethod().Name + ".Hence, aborting installer. \n Exception: " + ex.Message);
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                HotFixCommon.AbortInstaller(ex.Message);
            }
        }
        #endregion

        #region "IsMediaProcessorOnSameNetwork"

        /// <summary>
        /// This method is used to Check for MediaProcessors are on Same Network or Not.
        /// </summary>
        /// <param name="MediaProcessors">Array of MediaProcessors. Eg: { "IMAGEPROCESSOR" }</param>
        /// <param name="MediaProcessorOnSameNetwork">HashTable as Type of MediaProcessor and value will be TRUE or FALSE</param>
        /// <remarks></remarks>
        private void IsMediaProcessorOnSameNetwork(string[] MediaProcessors, ref Hashtable MediaProcessorOnSameNetwork)
        {
            // Classifies each named processor by the queue path recorded for it in the previous
            // MediaRequestRouter.xml under the backup folder. A direct TCP or OS path maps to
            // "TRUE" and a direct HTTP path to "FALSE"; any other text, or no matching APPLICATION
            // node, adds no entry.
            string MediaRequestRouterFilePath = null;
            XPathDocument Doc = null;
            XPathNavigator XNavigator = null;
            XPathNavigator XNode = null;
            string MP_QPATH = null;
            try
            {

                // The ref argument is replaced by a new table, so any entries the caller had in
                // its own table are dropped.
                MediaProcessorOnSameNetwork = new Hashtable();
                // Backup folder path plus the relative file path, e.g.
                // E:\Bk\Configuration\XML\MediaRequestRouter.xml for a backup folder of E:\Bk.
                MediaRequestRouterFilePath = string.Format("{0}\\Configuration\\XML\\MediaRequestRouter.xml", HotFixCommon.CreateBackupFolderPath());
                Doc = new XPathDocument(MediaRequestRouterFilePath);
                XNavigator = Doc.CreateNavigator();

                foreach (string MediaProcessor in MediaProcessors)
                {
                    // A processor named twice in the array is only looked up once; the ContainsKey
                    // test skips the repeat.
                    if (!MediaProcessorOnSameNetwork.ContainsKey(MediaProcessor))
                    {
                        // For IMAGEPROCESSOR the query is
                        // MEDIAPROCESSORS/MEDIAPROCESSOR[@SOLUTIONNAME='DAM']/APPLICATION[@TYPE='IMAGEPROCESSOR'],
                        // and the first match is used.
                        XNode = XNavigator.SelectSingleNode("MEDIAPROCESSORS/MEDIAPROCESSOR[@SOLUTIONNAME='DAM']/APPLICATION[@TYPE='" + MediaProcessor + "']");
                        if (XNode != null)
                        {
                            // A matched APPLICATION node without a MEDIAPROCESSORQPATH child makes
                            // SelectSingleNode return null and .Value throw, which sends control
                            // to the catch.
                            MP_QPATH = XNode.SelectSingleNode("MEDIAPROCESSORQPATH").Value;
                            if (MP_QPATH.Contains("FormatName:DIRECT=TCP:"))
                            {
                                MediaProcessorOnSameNetwork.Add(MediaProcessor, "TRUE");
                            }
                            else if (MP_QPATH.Contains("FormatName:DIRECT=OS:"))
                            {
                                MediaProcessorOnSameNetwork.Add(MediaProcessor, "TRUE");
                            }
                            else if (MP_QPATH.Contains("FormatName:DIRECT=HTTP:"))
                            {
                                MediaProcessorOnSameNetwork.Add(MediaProcessor, "FALSE");
                            }

                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, a missing backup file included, defaults every processor not yet
                // classified to "TRUE"; entries added before the failure keep their values.
                foreach (string MediaProcessor in MediaProcessors)
                {
                    if (!MediaProcessorOnSameNetwork.ContainsKey(MediaProcessor))
                    {
                        MediaProcessorOnSameNetwork.Add(MediaProcessor, "TRUE");
                    }
                }

            }
        }
        #endregion

        #region "processMediaRequestRouterXMLForMediaServer"
        /// <summary>
        /// This Method is used to Update MediaRequestRouter.xml
        /// </summary>
        /// <param name="LocalMachineIP">Local machine Physical IP</param>
        /// <remarks></remarks>
        private void processMediaRequestRouterXMLForMediaServer(string LocalMachineIP)
        {
            // Fills the queue-path and protocol tokens of MediaRequestRouter.xml for a media
            // server without the web service or cataloger, using the _UNCAccessible settings from
            // the migration configuration rather than backup files.
            string FilePath = null;
            string BasePath = null;
            string DAMUploadConfigurationFile = null;

            StreamReader objstreamreader = null;
            StreamWriter objstreamwriter = null;
            string strContents = null;
            IPAddress result = null;

            string WebServiceMachineIP = null;

            string MediaGeneratorMachineIP = null;
            string MSOfficeProcessorMachineIP = null;
            string FLVGeneratorMachineIP = null;

            string MediaGeneratorUNCaccessable = null;
            string MSOfficeProcessorUNCaccessable = null;
            string FLVGeneratorUNCaccessable = null;


            try
            {

                BasePath = HotFixCommon.GetInstallationDir();
                DAMUploadConfigurationFile = BasePath + "ALMediaServices" + @"\Web.Config";
                // The file edited is under the SHAREDDRIVEROOT value from the previous
                // ALMediaServices\Web.Config when that value is non-empty, and under the
                // installation directory otherwise.
                string tmp = HotFixCommon.getValueFromBackupFile(DAMUploadConfigurationFile, "configuration/appSettings/add [@key='SHAREDDRIVEROOT']", "value");
                if (!string.IsNullOrEmpty(tmp))
                {
                    BasePath = tmp;
                }

                // The chosen root is joined with no separator added, so either root is expected to
                // end with one.
                FilePath = BasePath + @"Configuration\XML\MediaRequestRouter.xml";

                // Read straight from configuration; null values remove tokens on Replace and fail
                // TryParse, which selects the OS form.
                MediaGeneratorMachineIP = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaGenerator");
                MediaGeneratorUNCaccessable = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaGenerator_UNCAccessible");
                MSOfficeProcessorMachineIP = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MSOfficeProcessor");
                MSOfficeProcessorUNCaccessable = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MSOfficeProcessor_UNCAccessible");
                FLVGeneratorMachineIP = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/FLVGenerator");
                FLVGeneratorUNCaccessable = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/FLVGenerator_UNCAccessible");
                WebServiceMachineIP = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices");

                objstreamreader = new StreamReader(FilePath);
                strContents = objstreamreader.ReadToEnd();
                objstreamreader.Close();

                if (IsImageProcessorMediaPRocessorInstalled == "1")
                {
                    if (!IPAddress.TryParse(MediaGeneratorMachineIP, out result))
                        strContents = strContents.Replace("$MP_MEDIAGENERATOR_QPATH$", "OS:" + MediaGeneratorMachineIP + @"\Private$\");
                    else
                        strContents = strContents.Replace("$MP_MEDIAGENERATOR_QPATH$", "TCP:" + MediaGeneratorMachineIP + @"\Private$\");
                }
                else
                {
                    // The flag test is an exact, case-sensitive comparison with "TRUE", unlike the
                    // upper-casing test in the Cataloger branch of the main method.
                    if (MediaGeneratorUNCaccessable == "TRUE")
                    {
                        if (!IPAddress.TryParse(MediaGeneratorMachineIP, out result))
                            strContents = strContents.Replace("$MP_MEDIAGENERATOR_QPATH$", "OS:" + MediaGeneratorMachineIP + @"\Private$\");
                        else
                            strContents = strContents.Replace("$MP_MEDIAGENERATOR_QPATH$", "TCP:" + MediaGeneratorMachineIP + @"\Private$\");
                    }
                    else
                    {
                        strContents = strContents.Replace("$MP_MEDIAGENERATOR_QPATH$", "HTTP://" + MediaGeneratorMachineIP + @"/msmq/Private$/");
                    }
                }

                if (IsMSOfficeProcessorInstalled == "1")
                {
                    if (!IPAddress.TryParse(MSOfficeProcessorMachineIP, out result))
                        strContents = strContents.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "OS:" + MSOfficeProcessorMachineIP + @"\Private$\");
                    else
                        strContents = strContents.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "TCP:" + MSOfficeProcessorMachineIP + @"\Private$\");
                }
                else
                {
                    if (MSOfficeProcessorUNCaccessable == "TRUE")
                    {
                        if (!IPAddress.TryParse(MSOfficeProcessorMachineIP, out result))
                            strContents = strContents.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "OS:" + MSOfficeProcessorMachineIP + @"\Private$\");
                        else
                            strContents = strContents.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "TCP:" + MSOfficeProcessorMachineIP + @"\Private$\");
                    }
                    else
                    {
                        strContents = strContents.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "HTTP://" + MSOfficeProcessorMachineIP + @"/msmq/Private$/");
                    }
                }

                if (IsFLVGeneratorInstalled == "1")
                {
                    if (!IPAddress.TryParse(FLVGeneratorMachineIP, out result))
                        strContents = strContents.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "OS:" + FLVGeneratorMachineIP + @"\Private$\");
                    else
                        strContents = strContents.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "TCP:" + FLVGeneratorMachineIP + @"\Private$\");

                }
                else
                {
                    if (FLVGeneratorUNCaccessable == "TRUE")
                    {
                        if (!IPAddress.TryParse(FLVGeneratorMachineIP, out result))
                            strContents = strContents.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "OS:" + FLVGeneratorMachineIP + @"\Private$\");
                        else
                            strContents = strContents.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "TCP:" + FLVGeneratorMachineIP + @"\Private$\");
                    }
                    else
                    {
                        strContents = strContents.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "HTTP://" + FLVGeneratorMachineIP + @"/msmq/Private$/");
                    }
                }


                // The protocol of both the web-service and the local-machine tokens follows the
                // MediaGenerator UNC flag alone.
                if (MediaGeneratorUNCaccessable == "TRUE")
                {
                    if (!IPAddress.TryParse(WebServiceMachineIP, out result))
                        strContents = strContents.Replace("$WSMACHINEIP_PROTOCOL$", "OS");
                    else
                        strContents = strContents.Replace("$WSMACHINEIP_PROTOCOL$", "TCP");

                    strContents = strContents.Replace("$LOCALMACHINEIP$", LocalMachineIP);
                    if (!IPAddress.TryParse(LocalMachineIP, out result))
                        strContents = strContents.Replace("$LOCALMACHINEIP_PROTOCOL$", "OS");
                    else
                        strContents = strContents.Replace("$LOCALMACHINEIP_PROTOCOL$", "TCP");

                }
                else
                {
                    // In the HTTP branch the composite "\Private$\" tokens are rewritten before
                    // the bare $LOCALMACHINEIP$ here and the final $WSMACHINEIP$ replacement, so
                    // the suffix still matches when they are replaced.
                    strContents = strContents.Replace("$WSMACHINEIP_PROTOCOL$", "HTTP");
                    strContents = strContents.Replace(@"$WSMACHINEIP$\Private$\", "//" + WebServiceMachineIP + "/msmq/Private$/");
                    strContents = strContents.Replace("$LOCALMACHINEIP_PROTOCOL$", "HTTP");
                    strContents = strContents.Replace(@"$LOCALMACHINEIP$\Private$\", "//" + LocalMachineIP + "/msmq/Private$/");
                    strContents = strContents.Replace("$LOCALMACHINEIP$", LocalMachineIP);
                }

                // $INSTALLATIONDIR$ gets the chosen root with its trailing separator, which may be
                // the share root rather than the installation directory.
                strContents = strContents.Replace("$INSTALLATIONDIR$", BasePath);
                strContents = strContents.Replace("$WSMACHINEIP$", WebServiceMachineIP);
                objstreamwriter = new StreamWriter(FilePath);
                objstreamwriter.Write(strContents);
                objstreamwriter.Close();
                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + FilePath);
                Console.WriteLine("Updated file " + FilePath);

            }
            catch (Exception Ex)
            {
                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + FilePath);
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(Ex, null, MethodInfo.GetCurrentMethod().Name));
                Console.WriteLine("\n Unable to update file " + FilePath);
                // Rethrows after logging, so the caller's catch logs the failure again; a failure
                // before the StreamWriter is created leaves the file unchanged.
                throw Ex;
            }
        }
        #endregion

        #region "AddImpersonationTag in web.config"
        /// <summary>
        /// This method is used to update the web.config. Tag needed for setting TCP communication is added.
        /// </summary>
        private void AddImpersonationTag()
        {
            // Adds an impersonating identity element to the system.web section of each installed
            // web application's Web.Config that lacks one. The component flags are read from the
            // registry into locals that shadow the fields of the same names, so this method does
            // not depend on CheckForInstalledComponents having run.
            string IsSolutionInstalled = null;
            string IsWebServiceInstalled = null;
            string IsCatalogerInstalled = null;
            string IsMediaServerInstalled = null;
            string InstallationDirectory = null;


            string FilePath = null;
            XmlDocument xmlDoc = null;
            XPathNavigator docNav = null;
            XmlNode newNode = null;
            string identityTag = null;
            string tags = null;

            try
            {
                HotFixCommon.ReadWelbezaRegistry("SolutionsInstalled", out IsSolutionInstalled);
                HotFixCommon.ReadWelbezaRegistry("WebServicesInstalled", out IsWebServiceInstalled);
                HotFixCommon.ReadWelbezaRegistry("CatalogerInstalled", out IsCatalogerInstalled);
                HotFixCommon.ReadWelbezaRegistry("MediaServer Installed", out IsMediaServerInstalled);
                InstallationDirectory = HotFixCommon.GetInstallationDir();
                HotFixCommon.GetBasePath();
                // The results of GetBasePath and IsInstalledOSWin2008 are discarded here.
                HotFixCommon.IsInstalledOSWin2008();

                #region "ALServices.aspx"

                // The same steps are repeated for ALServices, ClientTemplate,
                // ALIntegrationServices, ADCataloger and ALMediaServices, each with its own catch
                // that logs and continues.
                if (IsWebServiceInstalled == "1")
                {
                    try
                    {
                        FilePath = InstallationDirectory + @"ALServices\Web.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            xmlDoc = new XmlDocument();
                            xmlDoc.Load(FilePath);
                            docNav = xmlDoc.CreateNavigator().SelectSingleNode("configuration/system.web");
                            // getIdentityTag runs before the identity check, so its
                            // missing-password message can appear even for a file that already has
                            // the element.
                            identityTag = getIdentityTag(FilePath);

                            // A missing configuration/system.web is created under the
                            // configuration root and selected again; a file without a
                            // configuration root makes AppendChild throw, which the catch logs.
                            // The navigator comes from an XmlDocument, so it is editable and
                            // setting InnerXml changes the document.
                            if (docNav == null)
                            {
                                newNode = xmlDoc.CreateNode(XmlNodeType.Element, "system.web", "");
                                xmlDoc.SelectSingleNode("configuration").AppendChild(newNode);
                                docNav = xmlDoc.CreateNavigator().SelectSingleNode("configuration/system.web");
                            }

                            // Rebuilds the section from its own InnerXml with the identity tag
                            // first. An existing identity child, whatever its attributes, leaves
                            // the file unsaved, so running the method again changes nothing.
                            if (docNav.SelectSingleNode("identity") == null)
                            {
                                tags = docNav.InnerXml;
                                tags = identityTag + tags;
                                docNav.InnerXml = tags;
                                xmlDoc.Save(FilePath);
                                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + identityTag + "\" added in " + FilePath);
                            }
                            else
                            {
                                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + identityTag + "\" already present in " + FilePath);
                                Console.WriteLine("Impersonation tag \"" + identityTag + "\" already present in " + FilePath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                    }
                }
                #endregion

                #region "ALClientTemplate.aspx"
                // ClientTemplate and ALIntegrationServices are both handled under the Solutions
                // flag.
                if (IsSolutionInstalled == "1")
                {
                    try
                    {
                        FilePath = InstallationDirectory + @"ClientTemplate\Web.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            xmlDoc = new XmlDocument();
                            xmlDoc.Load(FilePath);
                            docNav = xmlDoc.CreateNavigator().SelectSingleNode("configuration/system.web");
                            identityTag = getIdentityTag(FilePath);

                            if (docNav == null)
                            {
                                newNode = xmlDoc.CreateNode(XmlNodeType.Element, "system.web", "");
                                xmlDoc.SelectSingleNode("configuration").AppendChild(newNode);
                                docNav = xmlDoc.CreateNavigator().SelectSingleNode("configuration/system.web");
                            }

                            if (docNav.SelectSingleNode("identity") == null)
                            {
                                tags = docNav.InnerXml;
                                tags = identityTag + tags;
                                docNav.InnerXml = tags;
                                xmlDoc.Save(FilePath);
                                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + identityTag + "\" added in " + FilePath);
                            }
                            else
                            {
                                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + identityTag + "\" already present in " + FilePath);
                                Console.WriteLine("Impersonation tag \"" + identityTag + "\" already present in " + FilePath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                    }

                    #region "ALIntegrationServices.aspx"
                    // ALIntegrationServices has its own try, so a failure in ClientTemplate does
                    // not stop it.
                    try
                    {
                        FilePath = InstallationDirectory + @"ALIntegrationServices\Web.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            xmlDoc = new XmlDocument();
                            xmlDoc.Load(FilePath);
                            docNav = xmlDoc.CreateNavigator().SelectSingleNode("configuration/system.web");
                            identityTag = getIdentityTag(FilePath);

                            if (docNav == null)
                            {
                                newNode = xmlDoc.CreateNode(XmlNodeType.Element, "system.web", "");
                                xmlDoc.SelectSingleNode("configuration").AppendChild(newNode);
                                docNav = xmlDoc.CreateNavigator().SelectSingleNode("configuration/system.web");
                            }

                            if (docNav.SelectSingleNode("identity") == null)
                            {
                                tags = docNav.InnerXml;
                                tags = identityTag + tags;
                                docNav.InnerXml = tags;
                                xmlDoc.Save(FilePath);
                                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + identityTag + "\" added in " + FilePath);
                            }
                            else
                            {
                                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + identityTag + "\" already present in " + FilePath);
                                Console.WriteLine("Impersonation tag \"" + identityTag + "\" already present in " + FilePath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                    }
                    #endregion
                }
                #endregion

                #region "ALADCataloger.aspx"
                // The ADCataloger web application is handled under the Cataloger flag.
                if (IsCatalogerInstalled == "1")
                {
                    try
                    {
                        FilePath = InstallationDirectory + @"ADCataloger\Web.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            xmlDoc = new XmlDocument();
                            xmlDoc.Load(FilePath);
                            docNav = xmlDoc.CreateNavigator().SelectSingleNode("configuration/system.web");
                            identityTag = getIdentityTag(FilePath);

                            if (docNav == null)
                            {
                                newNode = xmlDoc.CreateNode(XmlNodeType.Element, "system.web", "");
                                xmlDoc.SelectSingleNode("configuration").AppendChild(newNode);
                                docNav = xmlDoc.CreateNavigator().SelectSingleNode("configuration/system.web");
                            }

                            if (docNav.SelectSingleNode("identity") == null)
                            {
                                tags = docNav.InnerXml;
                                tags = identityTag + tags;
                                docNav.InnerXml = tags;
                                xmlDoc.Save(FilePath);
                                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + identityTag + "\" added in " + FilePath);
                            }
                            else
                            {
                                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + identityTag + "\" already present in " + FilePath);
                                Console.WriteLine("Impersonation tag \"" + identityTag + "\" already present in " + FilePath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                    }
                }
                #endregion

                #region "ALMediaServices.aspx"
                // The ALMediaServices web application is handled under the MediaServer flag.
                if (IsMediaServerInstalled == "1")
                {
                    try
                    {
                        FilePath = InstallationDirectory + @"ALMediaServices\Web.Config";
                        if (HotFixCommon.IsFileDroppedByInstaller(FilePath))
                        {
                            xmlDoc = new XmlDocument();
                            xmlDoc.Load(FilePath);
                            docNav = xmlDoc.CreateNavigator().SelectSingleNode("configuration/system.web");
                            identityTag = getIdentityTag(FilePath);
                            if (docNav == null)
                            {
                                newNode = xmlDoc.CreateNode(XmlNodeType.Element, "system.web", "");
                                xmlDoc.SelectSingleNode("configuration").AppendChild(newNode);
                                docNav = xmlDoc.CreateNavigator().SelectSingleNode("configuration/system.web");
                            }
                            if (docNav.SelectSingleNode("identity") == null)
                            {
                                tags = docNav.InnerXml;
                                tags = identityTag + tags;
                                docNav.InnerXml = tags;
                                xmlDoc.Save(FilePath);
                                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + identityTag + "\" added in " + FilePath);
                            }
                            else
                            {
                                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + identityTag + "\" already present in " + FilePath);
                                Console.WriteLine("Impersonation tag \"" + identityTag + "\" already present in " + FilePath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                        HotFixCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Failures here come from the registry and directory reads; this method logs them
                // and returns without aborting the installer.
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
            }
        }

        /// <summary>
        /// This method is used to get password tag.
        /// </summary>
        /// <param name="FilePath">FilePath of web.config</param>
        /// <returns></returns>
        private string getIdentityTag(string FilePath)
        {
            // Builds the identity element for the ALUser account. The password comes from the
            // previous file's identity element with impersonate='true', then from the
            // ALUserPassword migration setting.
            string Password = null;
            string backupFilePath = null;
            Password = HotFixCommon.getValueFromBackupFile(FilePath, "configuration/system.web/identity [@impersonate='true']", "password");

            // The migration setting is read twice, once for the null test and once for the value;
            // an empty setting leaves Password empty.
            if (string.IsNullOrEmpty(Password) && HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/ALUserPassword") != null)
            {
                Password = HotFixCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/ALUserPassword");
            }
            if (string.IsNullOrEmpty(Password))
            {
                // The backup path in the message swaps the installation-directory prefix for the
                // backup folder: with installation dir D:\App\, backup folder E:\Bk and file
                // D:\App\ALServices\Web.Config, it reads E:\Bk\ALServices\Web.Config.
                backupFilePath = FilePath.Replace(HotFixCommon.GetInstallationDir(), HotFixCommon.CreateBackupFolderPath() + @"\");
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(null, "Identity tag not present in backup file " +
                                                backupFilePath + ". Please manually add the password for \"ALUser\" in the file " + FilePath, MethodInfo.GetCurrentMethod().Name));
                HotFixCommon.WriteLog("1_PostInstallationUpdateLog", "Identity tag not present in backup file " +
                                                backupFilePath + "Please manually add the password for \"ALUser\" in the file " + FilePath);
            }
            // Returned even when no password was found, in which case the password attribute is
            // empty and the logged message asks for manual entry.
            return "<identity impersonate=\"true\" userName=\"ALUser\" password=\"" + Password + "\"/>";
        }
        #endregion

        #region "CreateRegistryKeyForExternalAccess"
        /// <summary>
        /// This method is used to create the registry key for the external access protocol when solutions are installed.
        /// </summary>
        /// <remarks></remarks>
        private void CreateRegistryKeyForExternalAccess()
        {
            HotFixCommon.ReadWelbezaRegistry("SolutionsInstalled", out IsSolutionInstalled);
            if (IsSolutionInstalled == "1")
            {
                HotFixCommon.CreateRegistryKey("CommunicationProtocol_For_ExternalAccess", "HTTP://");
            }
        }
        #endregion

        #endregion
    }
}
