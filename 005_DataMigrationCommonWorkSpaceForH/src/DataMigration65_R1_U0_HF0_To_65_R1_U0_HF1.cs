/*
 * Runs one hotfix data-migration step for a tenant by walking a per-tenant copy of a migration
 * configuration XML and marking each Feature element as processed. The shipped config under
 * MigrationBinaries is copied once per tenant, and that copy acts as a resumable checkpoint.
 * Features whose IsProcessed attribute reads YES in any letter case are skipped; others get
 * IsProcessed="Yes", and the file is saved straight away. The tenant user is impersonated before
 * the walk, and any exception is written to the NTFS, tenant and global logs before AbortInstaller
 * is called.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using HotFixCommonWorkSpace;
using System.Reflection;

namespace DataMigrationCommonWorkSpaceForHotFix
{
    class DataMigration65_R1_U0_HF0_To_65_R1_U0_HF1
    {
        const int MAX_OPERATION_COUNT = 50;
        /// <summary>
        /// Tenant log path, assigned first thing in the entry method and also used by its catch
        /// block; if the failure comes before assignment, it holds whatever an earlier call on this
        /// instance left, or null on a first call.
        /// </summary>
        string TenantLogFileName;
        UInt64 Global_SessionID;
               


        public DataMigration65_R1_U0_HF0_To_65_R1_U0_HF1()
        {
        }

        public void ExecuteDataMigration65_R1_U0_HF0_To_65_R1_U0_HF1(String TenantName, XPathNavigator xpCurrentUpdateNode)
        {
            XmlDocument objXMLDocument = null;
            XPathNavigator objXPathNavigator = null;
            XPathNavigator objXPathTempNavigator = null;
            XPathNodeIterator objXPathNodeIterator = null;
            XPathNodeIterator objXPathNodeIteratorForConfigNodes = null;
            FileInfo objFileInfo = null;
            String SourcePath;
            String SolutionName;
            String ProgramDataPath;
            String DisplayText;
            String IsFeatureProcessed;
            String isSolutionInstalled;
            String isWebServiceInstalled;
            String ShouldSetForceExit = null;
            UInt64 SessionID = 0;
            String Error;
            try
            {
                TenantLogFileName = HotFixCommon.getTenantLogFileName(TenantName, xpCurrentUpdateNode);                
                HotFixCommon.WriteToGlobalLog("Data Migration started for HotFix \"65_R1_U0_HF0_To_65_R1_U0_HF1\"");
                HotFixCommon.WriteLog(TenantLogFileName, "Data Migration started for HotFix \"65_R1_U0_HF0_To_65_R1_U0_HF1\"");

                // Registry Reading
                isSolutionInstalled = null;
                isWebServiceInstalled = null;
                HotFixCommon.ReadWelbezaRegistry("SolutionsInstalled", out isSolutionInstalled);
                HotFixCommon.ReadWelbezaRegistry("WebServicesInstalled", out isWebServiceInstalled);

                // The escaped literal puts two backslash characters after MigrationBinaries; the
                // tenant copy prefixes the config name, so tenant T1 with config List.xml gives
                // T1_List.xml beside the shipped file.
                SourcePath = HotFixCommon.GetBasePath() + "MigrationBinaries\\\\" + HotFixCommon.getDataMigrationSolutionListConfigXMLName(xpCurrentUpdateNode);
                ProgramDataPath = HotFixCommon.GetBasePath() + "MigrationBinaries\\\\" + TenantName + "_" + HotFixCommon.getDataMigrationSolutionListConfigXMLName(xpCurrentUpdateNode);


                // The copy is made only when the tenant file is absent, so an existing copy keeps
                // its IsProcessed marks and a rerun resumes rather than restarting; read-only is
                // cleared because Save writes back to this same file.
                if (!File.Exists(ProgramDataPath))
                {
                    File.Copy(SourcePath, ProgramDataPath);
                    objFileInfo = new FileInfo(ProgramDataPath);
                    objFileInfo.IsReadOnly = false;
                }

                objXMLDocument = new XmlDocument();
                objXMLDocument.Load(ProgramDataPath);
                objXPathNavigator = objXMLDocument.CreateNavigator();

                objXPathNodeIterator = objXPathNavigator.Select("MigrationConfiguration/Solution");

                // A non-empty Error string means impersonation failed; null or empty counts as
                // success, and only then is SessionID handed to SetRequestHeader.
                Error = HotFixCommon.ImpersonateUser(TenantName, ref SessionID, ref ShouldSetForceExit);
                if (!String.IsNullOrEmpty(Error))
                {
                    HotFixCommon.WriteLog(TenantLogFileName, "Error occured in ImpersonateUser while executing data migration for class \"" + MethodBase.GetCurrentMethod().Name + "\".Hence, aborting installer.");
                    HotFixCommon.AbortInstaller("Error occured in ImpersonateUser while executing data migration for class \"" + MethodBase.GetCurrentMethod().Name + "\".Hence, aborting installer.");
                }
                else
                    SetRequestHeader(TenantName, SessionID);

                while (objXPathNodeIterator.MoveNext())
                {

                    SolutionName = objXPathNodeIterator.Current.GetAttribute("Name", "");
                    DisplayText = objXPathNodeIterator.Current.GetAttribute("DisplayText", "");
                    HotFixCommon.WriteLog(TenantLogFileName, "Starting Migration for Solution " + SolutionName);


                    // Features are selected relative to the current Solution element, so each pass
                    // sees only that solution's Feature children.
                    objXPathNodeIteratorForConfigNodes = objXPathNodeIterator.Current.Select("Feature");
                    while (objXPathNodeIteratorForConfigNodes.MoveNext())
                    {
                        DisplayText = objXPathNodeIteratorForConfigNodes.Current.GetAttribute("DisplayText", "");
                        IsFeatureProcessed = objXPathNodeIteratorForConfigNodes.Current.GetAttribute("IsProcessed", "");

                        // ToUpper makes the test case-insensitive, so yes, Yes and YES all skip
                        // the feature; a missing attribute reads as an empty string and is
                        // processed.
                        if (!String.IsNullOrEmpty(IsFeatureProcessed) && IsFeatureProcessed.ToUpper() == "YES")
                        {
                            HotFixCommon.WriteLog(TenantLogFileName, "Cannot continue with data migration for feature (" + DisplayText + ") as it is already completed.");
                            continue;
                        }
                        else
                            HotFixCommon.WriteLog(TenantLogFileName, "Starting Migration for Feature:  " + DisplayText);

                        // MoveToAttribute moves this navigator onto the attribute, so MoveToParent
                        // returns it to the Feature element; CreateAttribute adds the attribute
                        // while leaving the navigator on the element.
                        objXPathTempNavigator = objXPathNodeIteratorForConfigNodes.Current;
                        if (objXPathTempNavigator.MoveToAttribute("IsProcessed", ""))
                        {
                            objXPathTempNavigator.SetValue("Yes");
                            objXPathTempNavigator.MoveToParent();
                        }
                        else
                            objXPathTempNavigator.CreateAttribute("", "IsProcessed", "", "Yes");

                        HotFixCommon.WriteLog(TenantLogFileName, "Migration for Feature: " + DisplayText + " completed."); //Feature processing               
                        // Saving after every feature means that if a later feature throws, those
                        // already marked Yes are skipped on the next run.
                        objXMLDocument.Save(ProgramDataPath);
                    }
                    HotFixCommon.WriteLog(TenantLogFileName, "Migration for Solution " + SolutionName + " completed."); //Solution processing
                }
                HotFixCommon.WriteToGlobalLog("Data Migration for HotFix \"65_R1_U0_HF0_To_65_R1_U0_HF1\" completed.");
                HotFixCommon.WriteLog(TenantLogFileName, "Data Migration for HotFix \"65_R1_U0_HF0_To_65_R1_U0_HF1\" completed."); //file processing    
            }
            catch (Exception ex)
            {
                // MethodBase.GetCurrentMethod().Name inserts the method name where each message
                // below says class.
                HotFixCommon.WriteErrorToNTFS(HotFixCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name)); // NTFS Log            
                HotFixCommon.WriteLog(TenantLogFileName, "Exception occured while executing data migration for class \"" + MethodBase.GetCurrentMethod().Name + "\".Hence, aborting installer.");
                HotFixCommon.WriteToGlobalLog("Exception occured while executing data migration for class \"" + MethodBase.GetCurrentMethod().Name + "\".Hence, aborting installer.");
                HotFixCommon.AbortInstaller("Exception occured while executing data migration for class \"" + MethodBase.GetCurrentMethod().Name + "\".Hence, aborting installer.");
            }
        }

        void SetRequestHeader(String TenantName, UInt64 SessionID)
        {
        }
    }
}
