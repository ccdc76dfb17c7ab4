/*
 * Builds and reshapes the XML that an attachment upload component works with, using XPath
 * navigators for reading and XmlDocument for editing. PrepareUploadXML merges a record's stored
 * FILESYSTEM data with the FILEUPLOAD settings from the widget's FileUploadConfiguration file to
 * produce the component's UploadComponent document. GetUploadedFiles and GetFilesystemNode go the
 * other way: they cut posted FILESYSTEM XML down to the parts that are saved.
 * PrepareInputXMLWithAssetReferences merges referenced digital assets from the search web service
 * into a binder, adds thumbnails and sorts its files by name. Several methods also read per-thread
 * context (tenant, session, user, language, theme, binder field, relationship name), so that
 * context must be set on the calling thread before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using System.Xml;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welbeza;
using System.IO;
using Welbeza.WebServices.ALSearchWS;
using System.Data;
using System.Web;
using System.Threading;
using System.Security;

namespace Welbeza.Solutions
{
    /// <summary>
    /// Stateless apart from the thread-static context below; every method is static and rebuilds
    /// its documents from the strings or navigators passed in.
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// ThreadStatic gives each thread its own copy of these eight fields, so a value set on one
        /// thread is null on any other. GetUserName, GetDigitalAssetData, the thumbnail helpers and
        /// the binder methods read them implicitly rather than taking parameters.
        /// </summary>
        [ThreadStatic] private static string m_TenantName;
        [ThreadStatic] private static string m_SessionID;
        [ThreadStatic] private static string m_UserID;
        [ThreadStatic] private static string m_Language;
        [ThreadStatic] private static string m_ThemeName;
        [ThreadStatic] private static string m_DigitalAssetRelationShip;
        [ThreadStatic] private static string m_BinderFieldName;
        [ThreadStatic] private static string m_BinderName;

        public static string TenantName
        {
            get
            {
                return m_TenantName;
            }
            set
            {
                m_TenantName = value;
            }
        }

        public static string SessionID
        {
            get
            {
                return m_SessionID;
            }
            set
            {
                m_SessionID = value;
            }
        }

        public static string UserID
        {
            get
            {
                return m_UserID;
            }
            set
            {
                m_UserID = value;
            }
        }

        public static string Language
        {
            get
            {
                return m_Language;
            }
            set
            {
                m_Language = value;
            }
        }

        /// <summary>
        /// Falls back to "Default" when unset or empty, so the thumbnail URLs built below always
        /// contain a theme folder.
        /// </summary>
        public static string ThemeName
        {
            get
            {
                if (string.IsNullOrEmpty(m_ThemeName))
                {
                    return "Default";
                }

                return m_ThemeName;
            }

            set
            {
                m_ThemeName = value;
            }
        }

        /// <summary>
        /// Used as the element name for each relation that GetUploadedFiles writes, so it must be a
        /// valid XML name when a digital asset file is present.
        /// </summary>
        public static string DigitalAssetRelationShip
        {
            get
            {
                return m_DigitalAssetRelationShip;
            }
            set
            {
                m_DigitalAssetRelationShip = value;
            }
        }

        /// <summary>
        /// Returns string.Empty instead of null, so the binder XPath filters built from it stay
        /// well formed when nothing was set.
        /// </summary>
        public static string BinderFieldName
        {
            get
            {
                if (string.IsNullOrEmpty(m_BinderFieldName))
                {
                    return string.Empty;
                }
                else
                {
                    return m_BinderFieldName;
                }
            }
            set
            {
                m_BinderFieldName = value;
            }
        }

        /// <summary>
        /// Like BinderFieldName, null or empty reads back as string.Empty.
        /// </summary>
        public static string BinderName
        {
            get
            {
                if (string.IsNullOrEmpty(m_BinderName))
                {
                    return string.Empty;
                }
                else
                {
                    return m_BinderName;
                }
            }
            set
            {

                m_BinderName = value;
            }
        }

        #region Static Methods
        /// <summary>
        /// Returns the UploadComponent XML: the root carries every attribute of the matching
        /// FILEUPLOAD configuration node, followed by ValueList (existing files), TargetPathList,
        /// FileLabelList and ErrorMessageList. When the configuration path is empty, or no
        /// FILEUPLOAD has INSTANCENAME equal to ConfigName, only the root and ValueList are
        /// returned. Side effect: the resolved target directory is created on disk.
        /// </summary>
        public static string PrepareUploadXML(string TenantName, string SolutionName, string WidgetName, string DataXML, string ConfigName, string SessionID, string FieldName)
        {
            string UploadConfigPath = null;

            XPathDocument xdoc_DataXML = null;
            XPathNavigator xnav_DataXML = null;
            XPathDocument xdoc_Config = null;
            XPathNavigator xnav_Config = null;

            string str_TargetPath = null;
            StringBuilder strBuilder_XML = null;
            XmlDocument xDoc_SourceClone = null;
            int fileCount = 0;
            XPathNavigator xnav_Source;
            XmlElement xElem_Root;
            XmlElement xElem_ValueList;
            XPathExpression xpAttchCollection;
            XPathNavigator xnavAttchCollection;
            XPathNodeIterator xnav_CollectionIterator;
            XPathNavigator xnav_Order;
            int orderCount;
            XPathExpression xpConfigCollection;
            XPathNavigator xnav_ConfigRoot;
            XPathNavigator xnav_ConfigClone;
            StringBuilder strBuilder_ErrorMsgBuilder;
            int counter;
            XPathNodeIterator xnav_FileIterator;

            try
            {
                // The path is resolved per tenant, solution and widget; the same lookup is
                // repeated in GetActionBarXML.
                UploadConfigPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, WidgetName, "FileUploadConfiguration");

                // The output document is built first so that the ValueList element exists before
                // both the data section and the configuration section write into it.
                xDoc_SourceClone = new XmlDocument();
                xnav_Source = xDoc_SourceClone.CreateNavigator();
                xElem_Root = xDoc_SourceClone.CreateElement("UploadComponent");
                xDoc_SourceClone.AppendChild(xElem_Root);
                xElem_ValueList = xDoc_SourceClone.CreateElement("ValueList");
                xDoc_SourceClone.DocumentElement.AppendChild(xElem_ValueList);

                #region LoadDataXML
                // DataXML may be either a file path or URI, or the XML text itself.
                // XPathDocument(string) treats its argument as a URI, so when that fails the same
                // string is parsed as XML through a StringReader; an exception from that second
                // attempt propagates.
                if (!string.IsNullOrEmpty(DataXML))
                {

                    try
                    {
                        xdoc_DataXML = new XPathDocument(DataXML);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            xdoc_DataXML = new XPathDocument(new StringReader(DataXML));
                        }
                        catch (Exception ex1)
                        {
                            throw ex1;
                        }
                    }
                }
                #endregion

                // Null or empty DataXML leaves the navigator null and skips the whole value-list
                // section.
                if (xdoc_DataXML != null)
                {
                    xnav_DataXML = xdoc_DataXML.CreateNavigator();
                }
                //creating xml for value list
                if (xnav_DataXML != null)
                {
                    // Only the first BINDER whose FIELDNAME child equals FieldName is used; the
                    // FieldName text is placed directly inside the XPath literal.
                    xpAttchCollection = XPathExpression.Compile("//FILESYSTEM/BINDER[FIELDNAME='" + FieldName + "']");
                    xnavAttchCollection = xnav_DataXML.SelectSingleNode(xpAttchCollection);
                    if (xnavAttchCollection != null)
                    {
                        // The matched binder is copied into the output under a new FILESYSTEM
                        // wrapper, so ValueList ends up holding FILESYSTEM/BINDER/FILE.
                        xElem_ValueList.InnerXml = "<FILESYSTEM>" + xnavAttchCollection.OuterXml + "</FILESYSTEM>";
                    }
                    // This query runs over xnav_Source, the live navigator of the output document,
                    // so it numbers the FILE copies just placed in ValueList rather than the
                    // parsed input. If no binder matched above, it finds nothing.
                    xpAttchCollection = XPathExpression.Compile("//*/BINDER[FIELDNAME='" + FieldName + "']/FILE");
                    // Files are visited in ascending numeric SEQUENCEORDER. For example, files
                    // with SEQUENCEORDER 5 and 2 become Order 2 and Order 1 respectively.
                    xpAttchCollection.AddSort("SEQUENCEORDER/text()", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                    xnav_CollectionIterator = xnav_Source.Select(xpAttchCollection);
                    xnav_Order = null;
                    orderCount = 1;
                    // Each file receives the running counter twice, as an Order attribute
                    // (overwritten when present) and as an appended ORDER child element, starting
                    // at 1.
                    while (xnav_CollectionIterator.MoveNext())
                    {
                        xnav_Order = xnav_CollectionIterator.Current;

                        // MoveToAttribute moves the navigator onto the attribute, so MoveToParent
                        // is needed to return to the FILE element before its InnerXml is extended.
                        // CreateAttribute in the other branch leaves the navigator on the element.
                        if (xnav_Order.MoveToAttribute("Order", ""))
                        {
                            xnav_Order.SetValue(orderCount.ToString());
                            xnav_Order.MoveToParent();
                        }
                        else
                        {
                            xnav_Order.CreateAttribute("", "Order", "", orderCount.ToString());
                        }
                        xnav_Order.InnerXml = xnav_Order.InnerXml + "<ORDER>" + orderCount.ToString() + "</ORDER>";
                        orderCount++;
                    }
                }


                #region LoadConfiguration
                // The configuration file is loaded only when a path was resolved; otherwise the
                // output keeps just the root and ValueList.
                if (!string.IsNullOrEmpty(UploadConfigPath))
                {
                    xdoc_Config = new XPathDocument(UploadConfigPath);
                    xnav_Config = xdoc_Config.CreateNavigator();

                    // ConfigName selects one FILEUPLOAD block by its INSTANCENAME attribute; the
                    // first match wins.
                    xpConfigCollection = XPathExpression.Compile("//FILEUPLOAD[@INSTANCENAME='" + ConfigName + "']");
                    xnav_ConfigRoot = xnav_Config.SelectSingleNode(xpConfigCollection);

                    if (xnav_ConfigRoot != null)
                    {
                        // The clone is taken while the navigator still sits on the FILEUPLOAD
                        // element, because the attribute walk below moves xnav_ConfigRoot onto
                        // attributes and the FILE query further down needs the element position.
                        xnav_ConfigClone = xnav_ConfigRoot.Clone();

                        // With no stored data for this field, ValueList gets an empty skeleton: a
                        // FILESYSTEM named after the configuration instance with one empty BINDER.
                        if (string.IsNullOrEmpty(xElem_ValueList.InnerXml))
                        {
                            xElem_ValueList.InnerXml = "<FILESYSTEM><NAME>" + xnav_ConfigRoot.GetAttribute("INSTANCENAME", "") + "</NAME><BINDER/></FILESYSTEM>";
                        }
                        // Each configuration attribute is copied onto the UploadComponent root
                        // with the same name and value; BASETARGETPATH and FILECOUNT get extra
                        // handling inside the loop.
                        if (xnav_ConfigRoot.MoveToFirstAttribute())
                        {

                            xElem_Root.SetAttribute(xnav_ConfigRoot.Name, xnav_ConfigRoot.Value);
                            while (xnav_ConfigRoot.MoveToNextAttribute())
                            {


                                xElem_Root.SetAttribute(xnav_ConfigRoot.Name, xnav_ConfigRoot.Value);

                                
                                // The configured target path may contain tokens. For example,
                                // "$UPLOADEDFILES$\Invoices" becomes the tenant's upload folder
                                // followed by \Invoices.
                                if (xnav_ConfigRoot.Name.Equals("BASETARGETPATH"))
                                {
                                    StringBuilder strBasePathBuilder = null;
                                    strBasePathBuilder = new StringBuilder();
                                    strBasePathBuilder.AppendFormat("{0}", ALSolutionCommon.GetUploadFilePath(TenantName));
                                    str_TargetPath = xnav_ConfigRoot.Value;
                                    // A missing or blank BASETARGETPATH falls back to the tenant's
                                    // upload folder.
                                    if (str_TargetPath == null || string.IsNullOrEmpty(str_TargetPath.Trim()))
                                    {
                                        str_TargetPath = "$UPLOADEDFILES$";
                                    }

                                    // $TEMPPATH$ is resolved per session and $INSTALLATIONDIR$
                                    // from the installation, so the same configuration resolves
                                    // differently per session.
                                    str_TargetPath = str_TargetPath.Replace("$TEMPPATH$", ALSolutionCommon.GetTempPath(SessionID));
                                    str_TargetPath = str_TargetPath.Replace("$INSTALLATIONDIR$", ALSolutionCommon.GetInstallationDir());
                                    str_TargetPath = str_TargetPath.Replace("$UPLOADEDFILES$", strBasePathBuilder.ToString());
                                    // Creates the resolved directory right away, so it exists
                                    // before any target path is handed out below.
                                    CreateNTFSPath(str_TargetPath);
                                    

                                }

                                // FILECOUNT sets how many TargetPath entries are produced; when it
                                // is absent or fails to parse as an integer, the count stays 0 and
                                // TargetPathList is empty.
                                if (xnav_ConfigRoot.Name.Equals("FILECOUNT"))
                                {
                                    try
                                    {
                                        fileCount = int.Parse(xnav_ConfigRoot.Value);
                                    }
                                    catch (Exception ex)
                                    {
                                        fileCount = 0;
                                    }
                                }
                            }
                        }

                        #region TargetPathList
                        XmlElement xElem_TargetPathList = xDoc_SourceClone.CreateElement("TargetPathList");
                        strBuilder_XML = new StringBuilder();
                        strBuilder_ErrorMsgBuilder = new StringBuilder();

                        xDoc_SourceClone.DocumentElement.AppendChild(xElem_TargetPathList);

                        // Every entry repeats the same resolved path and is numbered from 1. For
                        // example, FILECOUNT="3" yields three TargetPath elements with Order 1, 2
                        // and 3.
                        for (counter = 0; counter < fileCount; counter++)
                        {
                            strBuilder_XML.AppendFormat(@"<TargetPath Order=""{0}"">{1}</TargetPath>", (counter + 1).ToString(), str_TargetPath);
                        }
                        xElem_TargetPathList.InnerXml = strBuilder_XML.ToString();
                        #endregion


                        XmlElement xElem_FileLabelList = xDoc_SourceClone.CreateElement("FileLabelList");
                        XmlElement xElem_ErrorMessageList = xDoc_SourceClone.CreateElement("ErrorMessageList");
                        xDoc_SourceClone.DocumentElement.AppendChild(xElem_FileLabelList);
                        xDoc_SourceClone.DocumentElement.AppendChild(xElem_ErrorMessageList);

                        #region File
                        // The builder is cleared and reused for the labels. Each configured FILE
                        // yields one FileLabel and one ErrorMessage, both keyed by the same ORDER
                        // so the component can pair them with the numbered target paths.
                        xnav_FileIterator = xnav_ConfigClone.Select("FILE");
                        strBuilder_XML.Remove(0, strBuilder_XML.Length);
                        while (xnav_FileIterator.MoveNext())
                        {
                            // Format slots: {0} is the ORDER attribute, {1} the DISPLAYNAME (the
                            // element text) and {2} the DisplayTextID. A missing attribute yields
                            // an empty string.
                            strBuilder_XML.AppendFormat(@"<FileLabel  Order=""{0}"" DisplayTextID=""{2}"">{1}</FileLabel>", xnav_FileIterator.Current.GetAttribute("ORDER", ""), xnav_FileIterator.Current.GetAttribute("DISPLAYNAME", ""), xnav_FileIterator.Current.GetAttribute("DisplayTextID", ""));
                            strBuilder_ErrorMsgBuilder.AppendFormat(@"<ErrorMessage Order=""{0}"" DisplayTextID=""{2}"">{1}</ErrorMessage>", xnav_FileIterator.Current.GetAttribute("ORDER", ""), xnav_FileIterator.Current.GetAttribute("ERRORMESSAGE", ""), xnav_FileIterator.Current.GetAttribute("DisplayTextID", ""));
                        }
                        xElem_FileLabelList.InnerXml = strBuilder_XML.ToString();
                        xElem_ErrorMessageList.InnerXml = strBuilder_ErrorMsgBuilder.ToString();
                        #endregion

                    }
                }
                #endregion

                // InnerXml returns the whole document with no XML declaration, since none was
                // added.
                return xDoc_SourceClone.InnerXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Prepares posted FILESYSTEM XML for saving. It stamps Mode as the Operation of the first
        /// BINDER, drops every FILE that carries no Operation and is not a digital asset, and
        /// cleans the remaining plain files. Digital asset files are turned into relation elements
        /// appended after the XML. Returns null when SourceXML is empty or contains no FILESYSTEM.
        /// </summary>
        public static string GetUploadedFiles(string SourceXML, string FieldName, string Mode)
        {

            XPathDocument xDoc_Source;
            XPathNavigator xnav_Source;
            XPathExpression xp_Filesystem;
            XPathNavigator xnav_Filesystem;
            XmlDocument xDoc_Filesystem;
            XmlElement xElem_Binder;
            XmlElement xElem_ValidateField;
            bool ContinueLoop;
            XmlElement xElem_File;
            XmlNodeList xList_Files;
            string DigitalAssetRelations;
            string strReturn;
            XmlNode xnode_Child;


            try
            {
                xDoc_Source = null;
                DigitalAssetRelations = null;
                // SourceXML is loaded the same way as DataXML in PrepareUploadXML: first as a URI
                // or path, then as XML text.
                if (!string.IsNullOrEmpty(SourceXML))
                {
                    try
                    {
                        xDoc_Source = new XPathDocument(SourceXML);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            xDoc_Source = new XPathDocument((new StringReader(SourceXML)));
                        }
                        catch (Exception ex1)
                        {
                            throw ex1;
                        }
                    }
                }

                if (xDoc_Source != null)
                {

                    xnav_Source = xDoc_Source.CreateNavigator();
                    // Only the first FILESYSTEM in the source is processed; it is reloaded into an
                    // XmlDocument because XPathDocument is read-only.
                    xp_Filesystem = XPathExpression.Compile("//FILESYSTEM");
                    xnav_Filesystem = xnav_Source.SelectSingleNode(xp_Filesystem);
                    if (xnav_Filesystem != null)
                    {
                        xDoc_Filesystem = new XmlDocument();
                        xDoc_Filesystem.LoadXml(xnav_Filesystem.OuterXml);

                        // The first BINDER anywhere below the root is the one edited.
                        xElem_Binder = (XmlElement)xDoc_Filesystem.SelectSingleNode("//*/BINDER");

                        if (xElem_Binder != null)
                        {
                            xElem_Binder.SetAttribute("Operation", Mode);
                            // Missing NAME and DESCRIPTION elements are filled with FieldName, so
                            // the saved binder always has both.
                            xElem_ValidateField = (XmlElement)xElem_Binder.SelectSingleNode("NAME");
                            if (xElem_ValidateField == null)
                            {
                                xElem_Binder.InnerXml = xElem_Binder.InnerXml + "<NAME>" + FieldName + "</NAME>";
                            }

                            xElem_ValidateField = (XmlElement)xElem_Binder.SelectSingleNode("DESCRIPTION");
                            if (xElem_ValidateField == null)
                            {
                                xElem_Binder.InnerXml = xElem_Binder.InnerXml + "<DESCRIPTION>" + FieldName + "</DESCRIPTION>";
                            }


                            xElem_ValidateField = (XmlElement)xElem_Binder.SelectSingleNode("FIELDNAME");
                            if (xElem_ValidateField == null)
                            {
                                xElem_Binder.InnerXml = xElem_Binder.InnerXml + "<FIELDNAME>" + FieldName + "</FIELDNAME>";
                            }
                            else if (!string.IsNullOrEmpty(FieldName))
                            {
                                xElem_Binder.InnerXml = xElem_Binder.InnerXml + "<FIELDNAME>" + FieldName + "</FIELDNAME>";
                            }

                            ContinueLoop = true;
                            while (ContinueLoop)
                            {
                                // The leading // makes this search the whole document, not just
                                // this binder. One matching FILE is removed per pass and the query
                                // is re-run until none is left, so only files with an Operation
                                // attribute or Type='DigitalAsset' survive.
                                xElem_File = (XmlElement)xElem_Binder.SelectSingleNode("//*/FILE[not(@Operation) and (@Type!='DigitalAsset' or not(@Type))]");
                                if (xElem_File != null)
                                {
                                    xElem_File.ParentNode.RemoveChild(xElem_File);
                                    ContinueLoop = true;
                                }
                                else
                                {
                                    ContinueLoop = false;
                                }
                            }
                        }

                        // Plain files (no Type, or a Type other than DigitalAsset) lose their
                        // ORDER and HTTPPATH children, which PrepareUploadXML and the display
                        // layer add; they are stripped again before saving.
                        xList_Files = xDoc_Filesystem.SelectNodes("//*/FILE[@Type!='DigitalAsset' or not(@Type) ]");
                        foreach (XmlNode xnode in xList_Files)
                        {
                            xnode_Child = xnode.SelectSingleNode("ORDER");
                            if (xnode_Child != null)
                            {
                                xnode.RemoveChild(xnode_Child);
                            }

                            xnode_Child = xnode.SelectSingleNode("HTTPPATH");
                            if (xnode_Child != null)
                            {
                                xnode.RemoveChild(xnode_Child);
                            }

                            // A non-empty FieldName overwrites or adds the file's FIELDNAME; an
                            // empty FieldName leaves any existing value alone.
                            xnode_Child = xnode.SelectSingleNode("FIELDNAME");
                            if (xnode_Child != null)
                            {
                                if (!string.IsNullOrEmpty(FieldName))
                                {
                                    xnode_Child.InnerXml = FieldName;
                                }
                            }
                            else if (!string.IsNullOrEmpty(FieldName))
                            {
                                xnode.InnerXml = xnode.InnerXml + "<FIELDNAME>" + FieldName + "</FIELDNAME>";
                            }
                        }


                        // Digital asset files are not saved as files. Each one becomes a relation
                        // element, and its FILE node is removed from the output XML.
                        xList_Files = xDoc_Filesystem.SelectNodes("//*/FILE[@Type='DigitalAsset']");
                        foreach (XmlNode xnode in xList_Files)
                        {

                            XPathNavigator xnCloneFile = xnode.CreateNavigator();
                            // IsNew="True" adds a relation. For example, with
                            // DigitalAssetRelationShip "R" and DIGITALASSETID 42, it appends <R
                            // TYPE='RELATION'>42</R>. The element must have a DIGITALASSETID
                            // child, or the .Value call throws.
                            if (xnCloneFile.GetAttribute("IsNew", "") == "True")
                            {
                                DigitalAssetRelations = DigitalAssetRelations + "<" + DigitalAssetRelationShip + " TYPE='RELATION'>" + xnCloneFile.SelectSingleNode("DIGITALASSETID").Value + "</" + DigitalAssetRelationShip + ">";

                            }

                            // Disassociate="True" produces the same element with
                            // DISASSOCIATE='TRUE'; a file flagged both ways yields both elements.
                            if (xnCloneFile.GetAttribute("Disassociate", "") == "True")
                            {
                                DigitalAssetRelations = DigitalAssetRelations + "<" + DigitalAssetRelationShip + " DISASSOCIATE='TRUE' TYPE='RELATION'>" + xnCloneFile.SelectSingleNode("DIGITALASSETID").Value + "</" + DigitalAssetRelationShip + ">";

                            }

                            xnode.ParentNode.RemoveChild(xnode);
                        }

                        // The relations are concatenated after the FILESYSTEM XML as sibling
                        // fragments, so the result is not a single-rooted document when any exist.
                        // Null relations append nothing.
                        strReturn = xDoc_Filesystem.InnerXml + DigitalAssetRelations;
                    }
                    else
                    {
                        strReturn = null;
                    }

                }
                else
                {
                    strReturn = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return strReturn;
        }


        /// <summary>
        /// Reduces posted FILESYSTEM XML to the parts belonging to FieldName: either the matching
        /// BINDER or, when there is none, the top-level FILE whose FIELDNAME matches. It cleans
        /// those nodes like GetUploadedFiles does and removes other binders and files. Returns null
        /// when SourceXML is empty or has no FILESYSTEM.
        /// </summary>
        public static string GetFilesystemNode(string SourceXML, string FieldName)
        {

            XPathDocument xDoc_Source = null;
            XPathNavigator xnav_Source = null;
            XmlNodeList xList_Filesystem = null;
            XmlNodeList xList_File = null;
            XmlNode xnode_File = null;
            XmlNode xnode_Child = null;
            XPathExpression xp_Filesystem;
            XPathNavigator xnav_Filesystem;
            XmlDocument xDoc_Filesystem;
            XmlElement xElem_Binder;
            XmlElement xelem_FieldName;

            try
            {
                if (!string.IsNullOrEmpty(SourceXML))
                {
                    try
                    {
                        xDoc_Source = new XPathDocument(SourceXML);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            xDoc_Source = new XPathDocument((new StringReader(SourceXML)));
                        }
                        catch (Exception ex1)
                        {
                            throw ex1;
                        }
                    }
                }
                if (xDoc_Source != null)
                {
                    xnav_Source = xDoc_Source.CreateNavigator();
                    xp_Filesystem = XPathExpression.Compile("//FILESYSTEM");
                    xnav_Filesystem = xnav_Source.SelectSingleNode(xp_Filesystem);
                    if (xnav_Filesystem != null)
                    {
                        xDoc_Filesystem = new XmlDocument();
                        xDoc_Filesystem.LoadXml(xnav_Filesystem.OuterXml);

                        // Matching uses the FIELDNAME child's value against FieldName; the first
                        // matching binder is the one completed and cleaned.
                        xElem_Binder = (XmlElement)xDoc_Filesystem.SelectSingleNode("//*/BINDER[FIELDNAME='" + FieldName + "']");
                        if (xElem_Binder != null)
                        {
                            // Missing NAME and DESCRIPTION are filled from FieldName, matching the
                            // defaults used in GetUploadedFiles.
                            xelem_FieldName = (XmlElement)xElem_Binder.SelectSingleNode("NAME");
                            if (xelem_FieldName == null)
                            {
                                xElem_Binder.InnerXml = xElem_Binder.InnerXml + "<NAME>" + FieldName + "</NAME>";
                            }

                            xelem_FieldName = (XmlElement)xElem_Binder.SelectSingleNode("DESCRIPTION");
                            if (xelem_FieldName == null)
                            {
                                xElem_Binder.InnerXml = xElem_Binder.InnerXml + "<DESCRIPTION>" + FieldName + "</DESCRIPTION>";
                            }

                            xelem_FieldName = (XmlElement)xElem_Binder.SelectSingleNode("FIELDNAME");
                            if (xelem_FieldName == null)
                            {
                                xElem_Binder.InnerXml = xElem_Binder.InnerXml + "<FIELDNAME>" + FieldName + "</FIELDNAME>";
                            }
                            else if (!string.IsNullOrEmpty(FieldName))
                            {
                                xElem_Binder.InnerXml = xElem_Binder.InnerXml + "<FIELDNAME>" + FieldName + "</FIELDNAME>";
                            }

                            // Only direct FILE children of the binder are cleaned here; ORDER and
                            // HTTPPATH are dropped, and FIELDNAME is set with InnerText, which
                            // escapes the value.
                            xList_File = xElem_Binder.SelectNodes("FILE");
                            foreach (XmlNode xnode in xList_File)
                            {
                                xnode_File = xnode.SelectSingleNode("ORDER");
                                if (xnode_File != null)
                                {
                                    xnode.RemoveChild(xnode_File);
                                }

                                xnode_File = xnode.SelectSingleNode("HTTPPATH");
                                if (xnode_File != null)
                                {
                                    xnode.RemoveChild(xnode_File);
                                }

                                xnode_Child = xnode.SelectSingleNode("FIELDNAME");
                                if (xnode_Child != null)
                                {
                                    if (!string.IsNullOrEmpty(FieldName))
                                    {
                                        xnode_Child.InnerText = FieldName;
                                    }
                                }
                                else if (!string.IsNullOrEmpty(FieldName))
                                {
                                    xnode.InnerXml = xnode.InnerXml + "<FIELDNAME>" + FieldName + "</FIELDNAME>";
                                }

                            }
                        }
                        else
                        {
                            // Fallback for a single file stored directly under FILESYSTEM rather
                            // than inside a binder.
                            xnode_File = xDoc_Filesystem.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='" + FieldName + "']");
                            if (xnode_File != null)
                            {
                                xnode_Child = xnode_File.SelectSingleNode("ORDER");
                                if (xnode_Child != null)
                                {
                                    xnode_File.RemoveChild(xnode_Child);
                                }

                                xnode_Child = xnode_File.SelectSingleNode("HTTPPATH");
                                if (xnode_Child != null)
                                {
                                    xnode_File.RemoveChild(xnode_Child);
                                }

                                xnode_Child = xnode_File.SelectSingleNode("FIELDNAME");
                                if (xnode_Child != null)
                                {
                                    if (!string.IsNullOrEmpty(FieldName))
                                    {
                                        xnode_Child.InnerText = FieldName;
                                    }
                                }
                                else if (!string.IsNullOrEmpty(FieldName))
                                {
                                    xnode_File.InnerXml = xnode_File.InnerXml + "<FIELDNAME>" + FieldName + "</FIELDNAME>";
                                }
                            }

                        }


                        // XPath != with an element set is true when some FIELDNAME differs, and
                        // false when there is none. So binders and files with no FIELDNAME child
                        // are kept, while those naming another field are removed.
                        xList_Filesystem = xDoc_Filesystem.SelectNodes("FILESYSTEM/BINDER[FIELDNAME!='" + FieldName + "']");

                        foreach (XmlNode xnode in xList_Filesystem)
                        {
                            xnode.ParentNode.RemoveChild(xnode);
                        }

                        xList_File = xDoc_Filesystem.SelectNodes("FILESYSTEM/FILE[FIELDNAME!='" + FieldName + "']");

                        foreach (XmlNode xnode in xList_File)
                        {
                            xnode.ParentNode.RemoveChild(xnode);
                        }

                        // Returns the reduced FILESYSTEM document as a string.
                        return xDoc_Filesystem.InnerXml;
                    }

                    else
                    {
                        return null;
                    }
                }

                else
                {
                    return null;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


        /// <summary>
        /// Returns the inner XML of the first ActionBar element in the widget's
        /// FileUploadConfiguration file, or null when no path resolves or no ActionBar exists. The
        /// FILEUPLOAD instance is not considered, so ConfigName has no effect here.
        /// </summary>
        public static string GetActionBarXML(string TenantName, string SolutionName, string WidgetName, string ConfigName)
        {
            string UploadConfigPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, WidgetName, "FileUploadConfiguration");

            if (!string.IsNullOrEmpty(UploadConfigPath))
            {
                XPathDocument xdoc_Config = new XPathDocument(UploadConfigPath);
                XPathNavigator xnavConfig = xdoc_Config.CreateNavigator();
                // The // query searches the whole configuration document, so an ActionBar anywhere
                // in it is found.
                XPathExpression xpath = XPathExpression.Compile("//ActionBar");
                XPathNavigator xnav = xnavConfig.SelectSingleNode(xpath);

                if (xnav != null)
                {
                    return xnav.InnerXml;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Ensures that the directory at Path exists. DirectoryInfo.Create also creates any missing
        /// parent directories and does nothing when the directory is already there. Every exception
        /// is swallowed, so the caller gets no signal on failure.
        /// </summary>
        public static void CreateNTFSPath(string Path)
        {
            try
            {
                string[] pathSeparators = new string[] { "\\" };
                // Splitting on backslash only decides how many times the loop runs; an empty path
                // gives no parts, so nothing is created.
                string[] pathParts = Path.Split(pathSeparators, StringSplitOptions.RemoveEmptyEntries);
                DirectoryInfo targetDirectory;
                foreach (string pathPart in pathParts)
                {
                    // Each pass targets the full Path rather than the current part, so the first
                    // pass creates the whole tree and later passes find it already present.
                    targetDirectory = new DirectoryInfo(Path);
                    targetDirectory.Create();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Looks up one user through the search web service and returns the name as formatted by
        /// ALCommon.FormatUserName, or null when the service returns nothing. It relies on the
        /// thread-static Language, TenantName, UserID and SessionID having been set on this thread.
        /// </summary>
        public static string GetUserName(string str_UserID)
        {
            StringBuilder strBuilder_InputXML = null;
            Search objSearchWS = null;
            string SearchResultXML = null;
            string strSearchUrl = null;
            XPathDocument xdoc_userName = null;
            XPathNavigator xnav_userName = null;

            strBuilder_InputXML = new StringBuilder(100);
            strSearchUrl = ALCommon.GetWebServiceURL("ALSearchWS");
            objSearchWS = new Search();
            objSearchWS.Url = strSearchUrl;
            // Every dynamic value is passed through SecurityElement.Escape so quotes and angle
            // brackets cannot break the attribute or element text. The filter matches USERID
            // exactly, case-insensitively, and the select list asks for the name, login, email and
            // status fields.
            strBuilder_InputXML.Append(@"<SEARCH>
                                    <TARGETOBJECT>USER</TARGETOBJECT>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <SESSIONINFO Language='" + SecurityElement.Escape(Language) + "' TenantName='" + SecurityElement.Escape(TenantName) + "' UserID='" + SecurityElement.Escape(UserID) + "' SessionID='" + SecurityElement.Escape(SessionID) + @"'/>
                                    <TARGETENTITY>
                                       <PRIVILEGENAME>READ</PRIVILEGENAME>
                                         <FILTERLIST>			                                            
                                            <FILTER>
                                                <FILTERID>1</FILTERID>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                <EXPRESSION>USERID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>" + SecurityElement.Escape(str_UserID) + @"</EXPRESSIONVALUE>
                                            </FILTER>
                                        </FILTERLIST> 
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>USERID</FIELDNAME>
                                                <ALIAS>USERID</ALIAS>
                                            </EXPRESSION>	
                                            <EXPRESSION>
                                                <FIELDNAME>FIRSTNAME</FIELDNAME>
                                                <ALIAS>FIRSTNAME</ALIAS>
                                            </EXPRESSION>	
                                            <EXPRESSION>
                                                <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
                                                <ALIAS>MIDDLEINITIAL</ALIAS>
                                            </EXPRESSION>	
                                            <EXPRESSION>
                                                <FIELDNAME>LASTNAME</FIELDNAME>
                                                <ALIAS>LASTNAME</ALIAS>
                                            </EXPRESSION>	
                                            <EXPRESSION>
                                                <FIELDNAME>LOGINNAME</FIELDNAME>
                                                <ALIAS>LOGINNAME</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
											    <FIELDNAME>EMAILID</FIELDNAME>
											    <ALIAS>EMAILID</ALIAS>
										    </EXPRESSION>
                                            <EXPRESSION>
											    <FIELDNAME>STATUS</FIELDNAME>
											    <ALIAS>STATUS</ALIAS>
										    </EXPRESSION>	
                                        </SELECTLIST>
                                    </TARGETENTITY>
                                </SEARCH>");
            // The result comes back through the ref parameter rather than the return value.
            objSearchWS.GetHierarchialData(strBuilder_InputXML.ToString(), ref SearchResultXML);
            if (!string.IsNullOrEmpty(SearchResultXML))
            {
                xdoc_userName = new XPathDocument(new StringReader(SearchResultXML));
                xnav_userName = xdoc_userName.CreateNavigator();
                // Parsing and re-serialising gives FormatUserName well-formed XML text; a
                // malformed response throws here.
                return ALCommon.FormatUserName(xnav_userName.OuterXml, TenantName, Language);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the binder XML for display. Regular files get a default thumbnail and
        /// Type="File", referenced digital assets are fetched and added as FILE nodes, all files
        /// are sorted by NAME, and digital assets without a thumbnail rendition get one. The
        /// finished XML goes out through BinderInputXML; the return value is the parenthesised
        /// asset ID list, or null when there are no references. It depends on the thread-static
        /// BinderFieldName and context.
        /// </summary>
        public static string PrepareInputXMLWithAssetReferences(XPathNavigator FileSystemXml, XPathNavigator ReferencedAssetsXML, ref string BinderInputXML)
        {
            string DigitalAssetIDList = null;
            string DigitalAssetDataXML = null;
            string SortedFilesXml = null;
            XmlDocument xDoc_BinderInputXml = null;
            // This runs first so the asset data is ready for MapDigitalAssetNodesToFileSystem;
            // when there are no references, DigitalAssetDataXML is an empty
            // DIGITALASSETCOLLECTION.
            DigitalAssetIDList = GetDigitalAssetData(ReferencedAssetsXML, ref DigitalAssetDataXML);
            xDoc_BinderInputXml = new XmlDocument();
            // A null FileSystemXml starts from an empty FILESYSTEM, so the binder is created later
            // by the mapping step.
            if (FileSystemXml == null)
            {
                xDoc_BinderInputXml.LoadXml("<FILESYSTEM />");
            }
            else
            {
                xDoc_BinderInputXml.LoadXml(FileSystemXml.OuterXml);
            }

            // Only the plain files already in the binder are visited here; digital asset FILE
            // nodes are added afterwards and get their thumbnails in
            // GetDefaultThumbnailForDigitalAsset.
            foreach (XmlNode xnode_BinderFileSystemInputXml in xDoc_BinderInputXml.SelectNodes("FILESYSTEM/BINDER[FIELDNAME/text()='" + BinderFieldName + @"']/FILE"))
            {
                //here i will find out the extension of the file

                XmlElement xElemDefaultThumbNail = xDoc_BinderInputXml.CreateElement("THUMBNAILFILE");
                // Every such FILE must have a DISPLAYNAME child, or this line throws.
                string FullFileName = xnode_BinderFileSystemInputXml.SelectSingleNode("DISPLAYNAME").InnerText;
                // The extension is the text after the last dot. For example, "report.final.pdf"
                // gives "pdf". With no dot, LastIndexOf returns -1 and the whole name is used,
                // such as "README", which falls to the generic attachment icon.
                string FileFormat = FullFileName.Substring(FullFileName.LastIndexOf(".") + 1);
                // A name ending in a dot gives an empty extension, replaced by "NONE", which also
                // maps to the generic attachment icon rather than the default asset thumbnail.
                if (string.IsNullOrEmpty(FileFormat))
                {
                    FileFormat = "NONE";
                }

                xElemDefaultThumbNail.InnerText = GetDefaultThumbnailAccordingToFileFormat(FileFormat.ToUpper());
                xnode_BinderFileSystemInputXml.AppendChild(xElemDefaultThumbNail);
                ((XmlElement)xnode_BinderFileSystemInputXml).SetAttribute("Type", "File");
            }


            // Asset files are appended before sorting so that they are ordered together with the
            // regular files.
            MapDigitalAssetNodesToFileSystem(xDoc_BinderInputXml, DigitalAssetDataXML);

            // Sorts the binder's FILE nodes by their NAME text in ascending order, reading from a
            // navigator over the current document; the result string comes back through
            // SortedFilesXml.
            ALSolutionCommon.SortHierarchicalXml(xDoc_BinderInputXml.CreateNavigator(), "FILESYSTEM/BINDER[FIELDNAME/text()='" + BinderFieldName + @"']/FILE", "NAME", "TEXT", "ASCENDING", ref SortedFilesXml);

            //Here we just need the Sorted File Nodes but due to webmethod forming XML of result in a specific form;We have eliminated SORTCOLLECTION Tag from it
            SortedFilesXml = SortedFilesXml.Replace("<SORTCOLLECTION>", "");
            // Once the SORTCOLLECTION wrapper is removed, the string is a run of FILE elements
            // that can be appended as InnerXml.
            SortedFilesXml = SortedFilesXml.Replace("</SORTCOLLECTION>", "");

            //First we remove all the File nodes then append it from our Sorted File lists..

            foreach (XmlNode xnode_BinderToRemoveFileNodesFrom in xDoc_BinderInputXml.SelectNodes("FILESYSTEM/BINDER[FIELDNAME/text()='" + BinderFieldName + @"']/FILE"))
            {
                // The unsorted originals are removed only after the sort has read them; the sorted
                // copies are then appended to the same binder, which exists by now because the
                // mapping step creates it when missing.
                xnode_BinderToRemoveFileNodesFrom.ParentNode.RemoveChild(xnode_BinderToRemoveFileNodesFrom);
            }

            //Append the Sorted Files list to the required node

            xDoc_BinderInputXml.SelectSingleNode("FILESYSTEM/BINDER[FIELDNAME/text()='" + BinderFieldName + @"']").InnerXml = xDoc_BinderInputXml.SelectSingleNode("FILESYSTEM/BINDER[FIELDNAME/text()='" + BinderFieldName + @"']").InnerXml + SortedFilesXml;


            // Runs after sorting so that it finds the re-inserted asset FILE nodes, which carry
            // Type='DigitalAsset'.
            GetDefaultThumbnailForDigitalAsset(xDoc_BinderInputXml);
            // OuterXml is used, so the output begins at FILESYSTEM.
            BinderInputXML = xDoc_BinderInputXml.OuterXml;
            return DigitalAssetIDList;
        }

        /// <summary>
        /// Fetches full records for the referenced assets from the search web service.
        /// DigitalAssetXml is set to an empty DIGITALASSETCOLLECTION up front, so callers can
        /// always parse it even when there is nothing to fetch. Returns the ID list built by
        /// GetDigitalAssetIDList, or null.
        /// </summary>
        private static string GetDigitalAssetData(XPathNavigator ReferencedAssetsXML, ref string DigitalAssetXml)
        {
            XPathDocument SearchConfigurationXMLDoc = null;
            XPathNavigator navSearchConfigurationXMLDoc = null;
            string InputXML = null;
            string DigitalAssetIDList = null;
            string WebServicesResult = null;
            string WebServicesURL = null;
            Search WebService;
            DigitalAssetXml = "<DIGITALASSETCOLLECTION />";
            if (ReferencedAssetsXML != null)
            {
                // A null navigator or a reference list with no DIGITALASSETID entries skips the
                // service call entirely.
                DigitalAssetIDList = GetDigitalAssetIDList(ReferencedAssetsXML);
                if (!string.IsNullOrEmpty(DigitalAssetIDList))
                {
                    // The search request template is read from the tenant's common
                    // NSearchConfiguration file; a missing Reference_DigitalAssets configuration
                    // makes the InnerXml access throw.
                    SearchConfigurationXMLDoc = new XPathDocument(ALSolutionCommon.GetConfigurationXMLPath(TenantName, "Common", "", "NSearchConfiguration"));
                    navSearchConfigurationXMLDoc = SearchConfigurationXMLDoc.CreateNavigator();
                    InputXML = navSearchConfigurationXMLDoc.SelectSingleNode(@"SEARCHCOLLECTION/CONFIGURATION[@Name='Reference_DigitalAssets']").InnerXml;

                    // Placeholders are replaced with plain string substitution from the
                    // thread-static context; #EXPRESSIONVALUE# receives the parenthesised list,
                    // such as "(7,9)".
                    InputXML = InputXML.Replace("#TENANTNAME#", TenantName);
                    InputXML = InputXML.Replace("#LANGUAGE#", Language);
                    InputXML = InputXML.Replace("#USERID#", UserID);
                    InputXML = InputXML.Replace("#SESSIONID#", SessionID);
                    InputXML = InputXML.Replace("#EXPRESSIONVALUE#", DigitalAssetIDList);

                    WebServicesURL = ALCommon.GetWebServiceURL("ALSearchWS");
                    WebService = new Search();
                    WebService.Url = WebServicesURL;
                    // The ref output is cleared just before the call so that it holds only what
                    // the service writes; the method's own return value is not used.
                    DigitalAssetXml = "";
                    WebServicesResult = WebService.GetHierarchialData(InputXML, ref DigitalAssetXml);

                }
            }

            return DigitalAssetIDList;
        }

        /// <summary>
        /// Joins the DIGITALASSET/DIGITALASSETID values under the navigator with commas inside
        /// parentheses. For example, IDs 7 and 9 give "(7,9)". Returns null when there are none.
        /// </summary>
        private static string GetDigitalAssetIDList(XPathNavigator ReferencedAssetsXml)
        {
            StringBuilder DigitalAssetIDList = null;
            DigitalAssetIDList = new StringBuilder();
            // The path is relative, so the navigator must be positioned on the parent of the
            // DIGITALASSET elements.
            foreach (XPathNavigator xNav_ReferenceAsset in ReferencedAssetsXml.Select(@"DIGITALASSET/DIGITALASSETID"))
            {
                if (DigitalAssetIDList.Length == 0)
                {
                    DigitalAssetIDList.Append(xNav_ReferenceAsset.Value);
                }
                else
                {
                    DigitalAssetIDList.AppendFormat(",{0}", xNav_ReferenceAsset.Value);
                }
            }
            // An empty builder means no IDs were found, and null tells GetDigitalAssetData to skip
            // the search.
            if (DigitalAssetIDList.Length > 0)
            {
                return "(" + DigitalAssetIDList.ToString() + ")";
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Appends one FILE element with Type="DigitalAsset" per DIGITALASSET in DigitalAssetXML to
        /// the binder for BinderFieldName, creating that binder when it is missing. The document is
        /// edited in place and the return value is always null.
        /// </summary>
        private static string MapDigitalAssetNodesToFileSystem(XmlDocument xDoc_BinderInputXml, string DigitalAssetXML)
        {
            XPathDocument xDoc_DigitalAsset = null;
            XPathNavigator xNav_DigitalAsset = null;
            XmlElement xmlElem_File = null;
            XmlElement xmlElem_FieldName = null;
            XmlElement xmlElem_Node = null;

            // DigitalAssetXML must be well-formed XML; GetDigitalAssetData starts it as an empty
            // DIGITALASSETCOLLECTION for this reason.
            xDoc_DigitalAsset = new XPathDocument(new StringReader(DigitalAssetXML));
            xNav_DigitalAsset = xDoc_DigitalAsset.CreateNavigator();
            xmlElem_Node = (XmlElement)xDoc_BinderInputXml.SelectSingleNode(@"FILESYSTEM/BINDER[FIELDNAME/text()='" + BinderFieldName + @"']");
            // A new binder gets only a FIELDNAME child, so the binder lookups by FIELDNAME text in
            // the caller will find it afterwards.
            if (xmlElem_Node == null)
            {
                xmlElem_Node = xDoc_BinderInputXml.CreateElement("BINDER");
                xmlElem_FieldName = xDoc_BinderInputXml.CreateElement("FIELDNAME");
                xmlElem_FieldName.InnerText = BinderFieldName;
                xmlElem_Node.AppendChild(xmlElem_FieldName);
                xDoc_BinderInputXml.SelectSingleNode("FILESYSTEM").AppendChild(xmlElem_Node);
            }
            // Each asset's child elements become the FILE's children, so asset fields such as
            // DIGITALASSETID sit directly under FILE.
            foreach (XPathNavigator xNav_Digital in xNav_DigitalAsset.Select(@"DIGITALASSETCOLLECTION/DIGITALASSET"))
            {
                xmlElem_File = null;
                xmlElem_File = xDoc_BinderInputXml.CreateElement("FILE");
                xmlElem_File.SetAttribute("Type", "DigitalAsset");
                xmlElem_File.InnerXml = xNav_Digital.InnerXml;
                xmlElem_Node.AppendChild(xmlElem_File);
            }
            // The return value is always null; the result is the change to xDoc_BinderInputXml.
            return null;
        }

        /// <summary>
        /// Gives each digital asset file in the current binder a thumbnail rendition when it has
        /// none, building the URL from the original rendition's file format. Assets that already
        /// have a rendition are left unchanged, and the return value is always null.
        /// </summary>
        private static string GetDefaultThumbnailForDigitalAsset(XmlDocument xDoc_BinderInputXml)
        {
            XmlElement xElem_DigitalAssetCurrentThumbnailRendition = null;
            XmlElement xElem_ThumbnailFile = null;
            foreach (XmlNode xnode_BinderFileSystemInputXml in xDoc_BinderInputXml.SelectNodes("FILESYSTEM/BINDER[FIELDNAME/text()='" + BinderFieldName + @"']/FILE[@Type='DigitalAsset']"))
            {
                // The added element mirrors the
                // DIGITALASSET_CURRENTTHUMBNAILRENDITION/THUMBNAILFILE shape, so display code can
                // read asset and regular-file thumbnails the same way.
                if (xnode_BinderFileSystemInputXml.SelectSingleNode("DIGITALASSET_CURRENTTHUMBNAILRENDITION") == null)
                {
                    xElem_DigitalAssetCurrentThumbnailRendition = xDoc_BinderInputXml.CreateElement("DIGITALASSET_CURRENTTHUMBNAILRENDITION");
                    xElem_ThumbnailFile = xDoc_BinderInputXml.CreateElement("THUMBNAILFILE");
                    // The file format is passed as stored, because
                    // GetDefaultThumbnailAccordingToFileFormat upper-cases it itself; an asset
                    // with no DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION/FILEFORMAT
                    // makes this line throw.
                    xElem_ThumbnailFile.InnerText = GetDefaultThumbnailAccordingToFileFormat(xnode_BinderFileSystemInputXml.SelectSingleNode("DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION/FILEFORMAT").InnerText);
                    xElem_DigitalAssetCurrentThumbnailRendition.AppendChild(xElem_ThumbnailFile);
                    xnode_BinderFileSystemInputXml.AppendChild(xElem_DigitalAssetCurrentThumbnailRendition);
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a file format to a themed icon URL of the form
        /// /{TenantName}/App_Themes/{ThemeName}/Images/{icon}. For example, "pdf" with tenant "t1"
        /// and no theme set gives "/t1/App_Themes/Default/Images/small_AcroExch.gif".
        /// </summary>
        public static string GetDefaultThumbnailAccordingToFileFormat(string FileFormat)
        {
            string ImageURL = "";
            if (!string.IsNullOrEmpty(FileFormat))
            {
                // Matching ignores case because of ToUpper; several formats share one icon, such
                // as MPG and AVI, or JPEG and JPG.
                switch (FileFormat.ToUpper())
                {
                    case "DOC":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_WinWord.gif";
                        break;
                    case "DOCX":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_Icon_DOCX.gif";
                        break;
                    case "EPS":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_PShopEPS.gif";
                        break;
                    case "XLS":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_XLS.gif";
                        break;
                    case "XLSX":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_Icon_XLSX.gif";
                        break;
                    case "MPG":
                    case "AVI":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_Mplayer.gif";
                        break;
                    case "PDF":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_AcroExch.gif";
                        break;
                    case "TIFF":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_PShopTIFF.gif";
                        break;
                    case "JPEG":
                    case "JPG":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_PShopJPG.gif";
                        break;
                    case "TXT":
                    case "TEXT":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_NotePad.gif";
                        break;
                    case "PPT":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_ppt.gif";
                        break;
                    case "PPTX":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_Icon_PPTX.gif";
                        break;
                    case "HTM":
                    case "HTML":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_Iexplore.gif";
                        break;
                    case "BMP":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_Pbrush.gif";
                        break;
                    case "GIF":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_PShopGIF.gif";
                        break;
                    case "PSD":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_PShopPHOTO.gif";
                        break;
                    case "PICT":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_PShopPICT.gif";
                        break;
                    case "MP3":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_mp3.png";
                        break;
                    case "WMA":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_wma.gif";
                        break;
                    // These two keys are not file extensions; they pick the large preview images
                    // for audio files.
                    case "MP3_MOUSEOVERPREVIEW":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/mp3_large.png";
                        break;
                    case "WMA_MOUSEOVERPREVIEW":
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/wma_large.gif";
                        break;
                    // Any other non-empty format, including "NONE" from
                    // PrepareInputXMLWithAssetReferences, gets the generic attachment icon.
                    default:
                        ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/attachment.gif";
                        break;
                }
            }
            else
            {
                // A null or empty format gets the separate default asset thumbnail instead of the
                // attachment icon.
                ImageURL = "/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/small_Default_AssetThumbnail.gif";
            }

            return ImageURL;
        }

        #endregion
    }
}
