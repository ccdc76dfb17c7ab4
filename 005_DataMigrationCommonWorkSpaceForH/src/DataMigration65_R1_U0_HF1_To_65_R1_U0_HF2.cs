/*
 * Performs the hotfix data-migration step for one tenant by going through the Solution and Feature
 * entries of a tenant-specific copy of a migration configuration XML. The tenant copy is created
 * from the shipped file only when missing, so marks written on an earlier run survive. Each
 * Feature not already marked YES (any case) is logged, marked IsProcessed="Yes" and saved at once,
 * which makes the file a checkpoint. Impersonation of the tenant user happens first, and any
 * exception is logged to NTFS, tenant and global logs before AbortInstaller.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using HotFixCommonWorkSpace;
using System.Reflection;


namespace DataMigrationCommonWorkSpaceForHotFix
{ 
    class DataMigration65_R1_U0_HF1_To_65_R1_U0_HF2
    {
        const int MAX_OPERATION_COUNT = 50;
        /// <summary>
        /// Holds the tenant log path for the entry method and its catch block; a failure before it
        /// is set leaves the value from any prior call on this instance, or null the first time.
        /// </summary>
        string TenantLogFileName;
        UInt64 Global_SessionID;
               

        public void ExecuteDataMigration65_R1_U0_HF1_To_65_R1_U0_HF2(String TenantName, XPathNavigator xpCurrentUpdateNode)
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
                HotFixCommon.WriteToGlobalLog("Data Migration started for HotFix \"65_R1_U0_HF1_To_65_R1_U0_HF2\"");
                HotFixCommon.WriteLog(TenantLogFileName, "Data Migration started for HotFix \"65_R1_U0_HF1_To_65_R1_U0_HF2\"");

                // Registry Reading
                isSolutionInstalled = null;
                isWebServiceInstalled = null;
                HotFixCommon.ReadWelbezaRegistry("SolutionsInstalled", out isSolutionInstalled);
                HotFixCommon.ReadWelbezaRegistry("WebServicesInstalled", out isWebServiceInstalled);

                // Both paths share the MigrationBinaries folder; the tenant one adds a
                // "TenantName_" prefix, e.g. tenant T2 and config Cfg.xml give T2_Cfg.xml.
                SourcePath = HotFixCommon.GetBasePath() + "MigrationBinaries\\\\" + HotFixCommon.getDataMigrationSolutionListConfigXMLName(xpCurrentUpdateNode);
                ProgramDataPath = HotFixCommon.GetBasePath() + "MigrationBinaries\\\\" + TenantName + "_" + HotFixCommon.getDataMigrationSolutionListConfigXMLName(xpCurrentUpdateNode);


                // Copying only when absent keeps an earlier run's progress marks; the read-only
                // flag is cleared so the per-feature Save can overwrite the file.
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

                // An empty or null Error signals success, and only that branch passes SessionID to
                // SetRequestHeader; a non-empty string goes to the tenant log and AbortInstaller.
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


                    // The Feature selection is relative to the current Solution node, so features
                    // are handled per solution in document order.
                    objXPathNodeIteratorForConfigNodes = objXPathNodeIterator.Current.Select("Feature");
                    while (objXPathNodeIteratorForConfigNodes.MoveNext())
                    {
                        DisplayText = objXPathNodeIteratorForConfigNodes.Current.GetAttribute("DisplayText", "");
                        IsFeatureProcessed = objXPathNodeIteratorForConfigNodes.Current.GetAttribute("IsProcessed", "");

                        // An absent IsProcessed attribute reads as an empty string and falls
                        // through to processing; any casing of yes skips the feature.
                        if (!String.IsNullOrEmpty(IsFeatureProcessed) && IsFeatureProcessed.ToUpper() == "YES")
                        {
                            HotFixCommon.WriteLog(TenantLogFileName, "Cannot continue with data migration for feature (" + DisplayText + ") as it is already completed.");
                            continue;
                        }
                        else
                            HotFixCommon.WriteLog(TenantLogFileName, "Starting Migration for Feature:  " + DisplayText);

                        // The navigator steps onto the attribute to set it and then back to the
                        // Feature element; when the attribute is missing, CreateAttribute adds it
                        // without moving off the element.
                        objXPathTempNavigator = objXPathNodeIteratorForConfigNodes.Current;
                        if (objXPathTempNavigator.MoveToAttribute("IsProcessed", ""))
                        {
                            objXPathTempNavigator.SetValue("Yes");
                            objXPathTempNavigator.MoveToParent();
                        }
                        else
                            objXPathTempNavigator.CreateAttribute("", "IsProcessed", "", "Yes");

                        HotFixCommon.WriteLog(TenantLogFileName, "Migration for Feature: " + DisplayText + " completed."); //Feature processing               
                        // The whole document is saved after each feature, so an interruption
                        // leaves finished features marked Yes for the next run.
                        objXMLDocument.Save(ProgramDataPath);
                    }
                    HotFixCommon.WriteLog(TenantLogFileName, "Migration for Solution " + SolutionName + " completed."); //Solution processing
                }
                HotFixCommon.WriteToGlobalLog("Data Migration for HotFix \"65_R1_U0_HF1_To_65_R1_U0_HF2\" completed.");
                HotFixCommon.WriteLog(TenantLogFileName, "Data Migration for HotFix \"65_R1_U0_HF1_To_65_R1_U0_HF2\" completed."); //file processing    
            }
            catch (Exception ex)
            {
                // The error XML goes to the NTFS log first; the tenant and global logs then get
                // the same message, naming the current method.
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
