/*
 * Runs every listed hotfix's data migration against every tenant. The constructor first reads the
 * installed version and copies it into shared static fields on HotFixCommon.
 * ExecuteDataMigrationUpdatesForHotFix then fetches the tenant list, aborting the installer if
 * that fails. It loads the hotfix list XML and walks its entries in numeric Order. For each entry
 * it builds a version-transition name and dispatches to the matching migration class once per
 * tenant.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using HotFixCommonWorkSpace;
using System.Reflection;

namespace DataMigrationCommonWorkSpaceForHotFix
{
    /// <summary>
    /// Runs the data migration step of each hotfix in the hotfix list, in Order, for every tenant
    /// that the infrastructure service lists.
    /// </summary>
    class ExecuteMigrationUpdatesForHotFix
    {
        /// <summary>
        /// Version parts filled by the constructor through out parameters; they are only copied to
        /// HotFixCommon and not read again here.
        /// </summary>
        string MajorNumber = null;
        string MinorNumber = null;
        string UpdateNumber = null;
        string HotFixNumber = null;

        public ExecuteMigrationUpdatesForHotFix()
        {
            // Runs on construction, so the HotFixCommon version fields are set before any
            // migration class is created by ExecuteDataMigrationUpdatesForHotFix.
            HotFixCommon.getInstallationVersion(out MajorNumber, out MinorNumber, out UpdateNumber, out HotFixNumber);
            HotFixCommon.MajorNumber = MajorNumber;
            HotFixCommon.MinorNumber = MinorNumber;
            HotFixCommon.UpdateNumber = UpdateNumber;
            HotFixCommon.HotFixNumber = HotFixNumber;
        }

        public void ExecuteDataMigrationUpdatesForHotFix()
        {
            string[] TenantList = null;
            string Error = null;
            string HotFixName = null;
            XmlDocument objXMLDocument = null;
            XPathExpression objXPathExpression = null;
            XPathNodeIterator objXPathNodeIterator = null;

            HotFixCommon.WriteToGlobalLog("**************************Execute Data Migration for HotFix****************************");
            HotFixCommon.WriteToGlobalLog("Execution of Data Migration for HotFixes started.");

            // A non-empty Error string is the failure signal; the method returns before any
            // configuration is read or any migration runs.
            Error = HotFixCommon.GetTenantList(out TenantList);
            if (!String.IsNullOrEmpty(Error))
            {
                HotFixCommon.WriteErrorToNTFS(Error);
                HotFixCommon.WriteToGlobalLog("Unable to get the tenant list.Hence, aborting installer.");
                HotFixCommon.AbortInstaller("Unable to get the tenant list.Hence, aborting installer.");
                return;
            }

            objXMLDocument = new XmlDocument();
            objXMLDocument.Load(HotFixCommon.GetMigrationConfigurationFilePath("BRALAVELHotFixesList"));
            objXPathExpression = objXMLDocument.CreateNavigator().Compile("WelbezaHotFixList/WelbezaHotFixes/WelbezaHotFix");
            // Sorting as Number rather than text puts Order "2" before "10"; a text sort would
            // reverse them.
            objXPathExpression.AddSort("@Order", XmlSortOrder.Ascending, XmlCaseOrder.None, "", XmlDataType.Number);
            objXPathNodeIterator = objXMLDocument.CreateNavigator().Select(objXPathExpression);

            while (objXPathNodeIterator.MoveNext())
            {
                XPathNavigator xpCurrentUpdateNode = objXPathNodeIterator.Current;
                // The eight attributes are joined as A+B+"_U"+C+"_HF"+D+"_To_"+E+F+"_U"+G+"_HF"+H,
                // with nothing between major and minor, so the result must match a case label
                // character for character. A missing attribute contributes an empty string and the
                // name then falls to the default case.
                HotFixName = xpCurrentUpdateNode.GetAttribute("OldVersionMajorNumber", "") + xpCurrentUpdateNode.GetAttribute("OldVersionMinorNumber", "") +
                             "_U" + xpCurrentUpdateNode.GetAttribute("OldVersionUpdateNumber", "") + "_HF" + xpCurrentUpdateNode.GetAttribute("OldVersionHotFixNumber", "") +
                             "_To_" + xpCurrentUpdateNode.GetAttribute("NewVersionMajorNumber", "") + xpCurrentUpdateNode.GetAttribute("NewVersionMinorNumber", "") +
                             "_U" + xpCurrentUpdateNode.GetAttribute("NewVersionUpdateNumber", "") + "_HF" + xpCurrentUpdateNode.GetAttribute("NewVersionHotFixNumber", "");

                // Tenants are the inner loop, so one hotfix finishes for all tenants before the
                // next Order runs; an empty tenant list runs nothing but still logs completion.
                foreach (string TenantName in TenantList)
                {
                    switch (HotFixName)
                    {
                        case "65_R1_U0_HF0_To_65_R1_U0_HF1":
                            // A fresh migration object is created per tenant, and Clone hands it
                            // its own navigator so moving it cannot disturb the iterator's current
                            // node.
                            new DataMigration65_R1_U0_HF0_To_65_R1_U0_HF1().ExecuteDataMigration65_R1_U0_HF0_To_65_R1_U0_HF1(TenantName, xpCurrentUpdateNode.Clone());
                            break;
                        case "65_R1_U0_HF1_To_65_R1_U0_HF2":
                            new DataMigration65_R1_U0_HF1_To_65_R1_U0_HF2().ExecuteDataMigration65_R1_U0_HF1_To_65_R1_U0_HF2(TenantName, xpCurrentUpdateNode.Clone());
                            break;
                        default:
                            // An unmatched transition is only logged, once per tenant, and is not
                            // treated as an error.
                            HotFixCommon.WriteToGlobalLog("No data migration for HotFix \"" + HotFixName + "\" and tenant " + TenantName + ".");
                            break;
                    }
                }
            }

            // Reached only if loading the XML and every migration call returned without throwing.
            HotFixCommon.WriteToGlobalLog("Execution of Data Migration for HotFixes completed.");
        }
    }
}
