using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// Package and process definitions: tenant data under &lt;install&gt;&lt;Tenant&gt;\ProcessDefinitions\, one file per
    /// package:
    ///   &lt;PACKAGE&gt;&lt;PACKAGEDEFINITIONID/&gt;&lt;NAME/&gt;
    ///     &lt;PACKAGE_PROCESS&gt;&lt;WORKFLOWPROCESS&gt;&lt;WORKFLOWPROCESSID/&gt;&lt;PROCESSNAME/&gt;&lt;CURRENTVERSION&gt;Yes&lt;/CURRENTVERSION&gt;
    ///       [&lt;PROCESS_INFORMATION&gt;&lt;WORKFLOWPROCESSINFO&gt;[&lt;FINISHMODE&gt;Automatic&lt;/FINISHMODE&gt;][&lt;STARTDATELOCKED&gt;0|1&lt;/STARTDATELOCKED&gt;]...&lt;/WORKFLOWPROCESSINFO&gt;&lt;/PROCESS_INFORMATION&gt;]
    ///       [PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE(EXTENDEDATTRIBUTENAME, VALUE), e.g. a task's ProcessType]
    ///       &lt;PROCESS_ACTIVITY&gt;&lt;ACTIVITY&gt;&lt;ACTIVITYID/&gt;&lt;ACTIVITYNAME/&gt;&lt;DURATION&gt;minutes&lt;/DURATION&gt;
    ///         &lt;STARTACTIVITY&gt;True|False&lt;/STARTACTIVITY&gt;&lt;ENDACTIVITY&gt;True|False&lt;/ENDACTIVITY&gt; (a start or end node of the workbench takes no time)
    ///         [ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/DURATION (minutes; a task's activity, as the workbench schedules it)]
    ///         [ACTIVITY_PERFORMER/PERFORMER(PERFORMERTYPE, PERFORMERID, HOURS, COMMENTS)]
    ///         [ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION(PACKAGEREFID, PROCESSREFID)]
    ///         [ACTIVITY_TRANSITIONRESTRICTIONS/TRANSITIONRESTRICTION/(JOIN|SPLIT)/TYPE]
    ///         [ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO]&lt;/ACTIVITY&gt;...&lt;/PROCESS_ACTIVITY&gt;
    ///       &lt;PROCESS_TRANSITION&gt;&lt;TRANSITION&gt;&lt;FROMACTIVITY&gt;activity id&lt;/FROMACTIVITY&gt;&lt;TOACTIVITY&gt;activity id&lt;/TOACTIVITY&gt;&lt;/TRANSITION&gt;...
    ///     &lt;/WORKFLOWPROCESS&gt;...&lt;/PACKAGE_PROCESS&gt;&lt;/PACKAGE&gt;
    /// </summary>
    public partial class ProcessManagerClass
    {
        private List<XmlElement> LoadPackageDefinitions()
        {
            List<XmlElement> packages = new List<XmlElement>();
            string folder = ALCommon.GetInstallationDir() + this.TenantName + "\\ProcessDefinitions\\";

            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f))
                {
                    XmlDocument package = new XmlDocument();
                    package.Load(file);
                    packages.Add(package.DocumentElement);
                }
            }
            return packages;
        }

        private XmlElement FindProcessDefinition(string PackageDefinitionID, string ProcessDefinitionID)
        {
            foreach (XmlElement package in LoadPackageDefinitions())
            {
                if (GetText(package, "PACKAGEDEFINITIONID") == (PackageDefinitionID ?? "").Trim())
                {
                    foreach (XmlElement process in package.SelectNodes("PACKAGE_PROCESS/WORKFLOWPROCESS"))
                    {
                        if (GetText(process, "WORKFLOWPROCESSID") == (ProcessDefinitionID ?? "").Trim())
                        {
                            return process;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The package of that name with its processes, whole (the workbench reads their activities and transitions):
        /// PACKAGEDEFINITION/PACKAGE[PACKAGEDEFINITIONID, NAME, PACKAGE_PROCESS/WORKFLOWPROCESS[WORKFLOWPROCESSID, PROCESSNAME, CURRENTVERSION, ...]].
        /// </summary>
        public string GetPackageDefinitionByName(string PackageDefinitionName, ref string PackageDefinitionXML)
        {
            try
            {
                foreach (XmlElement package in LoadPackageDefinitions())
                {
                    if (string.Equals(GetText(package, "NAME"), (PackageDefinitionName ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        PackageDefinitionXML = "<PACKAGEDEFINITION>" + package.OuterXml + "</PACKAGEDEFINITION>";
                        return null;
                    }
                }
                return PrepareErrorXML("PACKAGEDEFINITION_NOT_FOUND", "No package definition is named " + PackageDefinitionName + ".");
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_GETPACKAGEDEFINITION_FAILED", ex.Message);
            }
        }

        /// <summary>
        /// The whole definition (WORKFLOWPROCESS with its activities and transitions) of a process of a package.
        /// </summary>
        public string GetProcessDefinitionByID(ulong PackageDefinitionID, string ProcessDefinitionID, out string ProcessDefinitionXML)
        {
            ProcessDefinitionXML = null;
            try
            {
                XmlElement definition = FindProcessDefinition(PackageDefinitionID.ToString(), ProcessDefinitionID);
                if (definition == null)
                {
                    return PrepareErrorXML("PROCESSDEFINITION_NOT_FOUND", "Package " + PackageDefinitionID + " has no process " + ProcessDefinitionID + ".");
                }
                ProcessDefinitionXML = definition.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_GETPROCESSDEFINITION_FAILED", ex.Message);
            }
        }

        /// <summary>
        /// The GRAPHICSINFO of an activity (ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO, at any depth), or,
        /// when it has none, a node of the default size placed at the origin: the start and end nodes are drawn as
        /// small circles, the other activities as boxes.
        /// </summary>
        public string GetActivityGraphicInformationNode(XPathNavigator ActivityNode, bool IsStartActivity, bool IsEndActivity)
        {
            XPathNavigator graphicsInfo = ActivityNode == null ? null : ActivityNode.SelectSingleNode("descendant-or-self::GRAPHICSINFO");
            bool isTerminal = IsStartActivity || IsEndActivity;

            if (graphicsInfo != null && graphicsInfo.HasChildren)
            {
                return graphicsInfo.OuterXml;
            }
            return "<GRAPHICSINFO><NodeGraphicsInfos><NodeGraphicsInfo Width='" + (isTerminal ? "40" : "90") + "' Height='" + (isTerminal ? "40" : "60")
                + "'><Coordinates XCoordinate='0' YCoordinate='0'/></NodeGraphicsInfo></NodeGraphicsInfos></GRAPHICSINFO>";
        }
    }
}
