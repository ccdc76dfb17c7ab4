/*
 * Builds and maintains the advanced-search picklists that are kept as XML in AdvSearchStateObject.
 * GetObjectTypes builds a TYPECONFIGURATION tree once per state. The tree lists every selectable
 * source type, taken from the target and related entities in SourceConfigRootNode.
 * GetObjectAttributes later fills the Attributes of one chosen type from the metadata
 * TMSFacadeObject returns, filtered by source configuration, tenant settings and field type. The
 * three Set methods work on one row of a search grid passed by reference. Choosing a source fills
 * its Attribute list, choosing an attribute fills its Operator list from OperatorsXMLRootNode, and
 * choosing an operator flags that Item. Each Set method returns the grid through ListXml, caches
 * it under m_ListType, and returns null or an exception message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Specialized;
using System.Threading;
using System.IO;
using System.Web;
using System.Runtime.InteropServices;
using Welbeza;
using Welbeza.Solutions;
using Welbeza.Solutions.Facade;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using Welbeza.Solutions.Facade.InfrastructureFacade;
namespace Welbeza.Solutions.Facade.DAMFacade
{
    public partial class AdvancedSearch : DamFacadeBase
    {
        #region Public Methods

        ///<summary>
        ///GetObjectTypes in DAM solution
        ///</summary>
        ///<returns>String</returns>
        public String GetObjectTypes()
        {
            XmlElement oTypesRootNode = null;
            XmlElement oListElement = null;
            XmlElement oAttributsElement = null;
            XmlElement oAttributeElement = null;
            string sStateData = null;
            string _sTypeConfigStateData = null;
            XmlNodeList oConfigTypes = null;
            XmlNodeList oRelConfigTypes = null;
            XmlNode oDisplayNameNode = null;
            string sConfigName = null;
            string sConfigDisplayName = null;
            string sParentEntityTypeName = null;
            string sDisplayName = null;
            int iCount = 0;
            StringBuilder targetTypeSelectText = null;

            try
            {
                // The placeholder caption wraps the localized Select_Shared resource in three
                // dashes on each side, so a resource value of Select gives ---Select---. That
                // caption labels both the placeholder Type and its placeholder Attribute.
                targetTypeSelectText = new StringBuilder();
                targetTypeSelectText.AppendFormat("---{0}---", Localization.GetString("ALResource", TenantName, "Select_Shared"));
                //Get StateData of TypeConfiguration
                AdvSearchStateObject.GetStateData(m_TypeConfigurationName, out sStateData);

                // The type configuration is built only once per state. Non-blank data already
                // stored under m_TypeConfigurationName is reused as it is, while null or
                // whitespace-only data counts as missing and triggers a rebuild.
                if (sStateData == null || (sStateData.Trim().Length == 0))
                {
                    // Elements are created with the state document as owner but are never attached
                    // to it. Only the OuterXml of this detached Configuration/Types tree is kept
                    // at the end.
                    oTypesRootNode = AdvSearchStateObject.StateXMLDoc.CreateElement("Configuration");
                    oListElement = AdvSearchStateObject.StateXMLDoc.CreateElement("Types");

                    oTypesRootNode.AppendChild(oListElement);

                    //Add 'Select' Option for Object Type LinkButton
                    oAttributeElement = AdvSearchStateObject.StateXMLDoc.CreateElement("Type");
                    // The first Type is a placeholder with Value SELECT and one child placeholder
                    // Attribute, so the built source list starts with a Select entry.
                    oAttributeElement.SetAttribute("DisplayText", targetTypeSelectText.ToString());
                    oAttributeElement.SetAttribute("Value", "SELECT");

                    oListElement.AppendChild(oAttributeElement);

                    oAttributsElement = AdvSearchStateObject.StateXMLDoc.CreateElement("Attributes");

                    oAttributeElement.AppendChild(oAttributsElement);

                    //Add 'Select' Option for Attibute LinkButton
                    oAttributeElement = AdvSearchStateObject.StateXMLDoc.CreateElement("Attribute");
                    oAttributeElement.SetAttribute("DisplayText", targetTypeSelectText.ToString());
                    oAttributeElement.SetAttribute("Value", "SELECT");
                    // The placeholder attribute gets TEXT as data type, empty ObjectType and
                    // PrimaryKey, and FALSE for IsNamedHierarchy. It has no FieldUIType or
                    // TypeTableName attributes, unlike the attributes GetObjectAttributes writes.
                    oAttributeElement.SetAttribute("FieldDataType", "TEXT");
                    oAttributeElement.SetAttribute("ObjectType", "");
                    oAttributeElement.SetAttribute("PrimaryKey", "");
                    oAttributeElement.SetAttribute("IsNamedHierarchy", "FALSE");

                    oAttributsElement.AppendChild(oAttributeElement);


                    // Get the list of target Entities
                    oConfigTypes = SourceConfigRootNode.SelectNodes("//TARGETENTITYCOLLECTION/TARGETENTITY");

                    // iCount tracks how many target entities remain, so no divider follows the
                    // last one. With three entities it drops to 2, 1 and 0, which adds dividers
                    // after the first and second entity only.
                    iCount = oConfigTypes.Count;

                    foreach (XmlNode oConfigType in oConfigTypes)
                    {
                        iCount--;

                        // Each TARGETENTITY needs a NAME child; reading InnerText of a missing one
                        // throws, and the exception reaches the caller.
                        sConfigName = oConfigType.SelectSingleNode("NAME").InnerText;

                        oDisplayNameNode = oConfigType.SelectSingleNode("DISPLAYNAME");

                        // The display name comes from the localized resource when DISPLAYNAME has
                        // a DisplayTextID attribute, and otherwise from DISPLAYNAME's own text.
                        if ((oDisplayNameNode != null))
                        {
                            if (oDisplayNameNode.Attributes["DisplayTextID"] != null)
                            {
                                sConfigDisplayName = Localization.GetString("ALResource", TenantName, (oDisplayNameNode.Attributes["DisplayTextID"]).Value);
                            }
                            else
                            {

                                sConfigDisplayName = oDisplayNameNode.InnerText;
                            }
                        }

                        //Add Entitytype config
                        addTypesToStateXML(ObjectType.ENTITY, sConfigName, sConfigDisplayName, sConfigName, sConfigName, ref oListElement);

                        //Now get the list of Related Types and add them to the stateXml
                        XPath.Remove(0, XPath.Length);
                        // XPath is a builder shared by this class's methods, so it is cleared
                        // before every query. This query finds related entities whose
                        // PARENTENTITYTYPENAME equals the target name after
                        // ALSolutionCommon.TrimAndReplaceSpecialChars. They are added right after
                        // their parent, so each group of related types follows its target type.
                        XPath.AppendFormat("//RELATEDENTITYCOLLECTION/RELATEDENTITY[PARENTENTITYTYPENAME='{0}']", ALSolutionCommon.TrimAndReplaceSpecialChars(sConfigName));
                        oRelConfigTypes = SourceConfigRootNode.SelectNodes(XPath.ToString());

                        foreach (XmlNode oRelConfigType in oRelConfigTypes)
                        {
                            // Reusing sConfigName here does not disturb the related-entity query,
                            // because that XPath was already built from the target name.
                            sConfigName = oRelConfigType.SelectSingleNode("NAME").InnerText;

                            sParentEntityTypeName = oRelConfigType.SelectSingleNode("RELATIONSHIPNAME").InnerText;
                            oDisplayNameNode = oRelConfigType.SelectSingleNode("DISPLAYNAME");

                            if ((oDisplayNameNode != null))
                            {
                                if (oDisplayNameNode.Attributes["DisplayTextID"] != null)
                                {
                                    sConfigDisplayName = Localization.GetString("ALResource", TenantName, (oDisplayNameNode.Attributes["DisplayTextID"]).Value);
                                }
                                else
                                {

                                    sConfigDisplayName = oDisplayNameNode.InnerText;
                                }
                            }

                            // For a related entity, PARENTENTITYTYPENAME goes into the fourth
                            // argument of addTypesToStateXML and RELATIONSHIPNAME into the fifth.
                            // A target entity passes its own name in both places.
                            sDisplayName = oRelConfigType.SelectSingleNode("PARENTENTITYTYPENAME").InnerText;

                            addTypesToStateXML(ObjectType.ENTITY, sConfigName, sConfigDisplayName, sDisplayName, sParentEntityTypeName, ref oListElement);
                        }

                        //Add Divider Option
                        if (iCount > 0)
                        {
                            // A divider has the same shape as the placeholder, with ============
                            // as text and SELECT as value, including a placeholder Attribute. It
                            // therefore carries the same SELECT value as the Select entry.
                            oAttributeElement = AdvSearchStateObject.StateXMLDoc.CreateElement("Type");
                            oAttributeElement.SetAttribute("DisplayText", "============");
                            oAttributeElement.SetAttribute("Value", "SELECT");

                            oListElement.AppendChild(oAttributeElement);

                            oAttributsElement = AdvSearchStateObject.StateXMLDoc.CreateElement("Attributes");

                            oAttributeElement.AppendChild(oAttributsElement);

                            //Add Divider Option for Attibute LinkButton
                            oAttributeElement = AdvSearchStateObject.StateXMLDoc.CreateElement("Attribute");
                            oAttributeElement.SetAttribute("DisplayText", "============");
                            oAttributeElement.SetAttribute("Value", "SELECT");
                            oAttributeElement.SetAttribute("FieldDataType", "TEXT");
                            oAttributeElement.SetAttribute("ObjectType", "");
                            oAttributeElement.SetAttribute("PrimaryKey", "");
                            oAttributeElement.SetAttribute("IsNamedHierarchy", "FALSE");

                            oAttributsElement.AppendChild(oAttributeElement);

                        }
                    } //End Forech
                    // Only the serialized tree is kept; it is stored in state below and returned
                    // to the caller.
                    _sTypeConfigStateData = oTypesRootNode.OuterXml;
                }
                else
                    _sTypeConfigStateData = sStateData;
                // Both freshly built and cached XML go through SetStateData under
                // m_TypeConfigurationName, so cached data is written back unchanged.
                if (!string.IsNullOrEmpty(_sTypeConfigStateData))
                {
                    AdvSearchStateObject.SetStateData(m_TypeConfigurationName, _sTypeConfigStateData);
                }
                // The caller receives the Configuration XML string, the same text now held in
                // state.
                return _sTypeConfigStateData;
            }
            catch (Exception err)
            {
                // Exceptions propagate to the caller here, unlike in the Set methods below, which
                // turn them into a returned message.
                throw err;
            }
        }

        ///<summary>
        ///GetObjectAttributes in DAM solution
        ///</summary>
        ///<params>String RelationshipName, String DisplayName</params>
        ///<returns>void</returns>
        public void GetObjectAttributes(string RelationshipName, string DisplayName)
        {
            // Fills the Attributes list of the state Type whose Value equals RelationshipName,
            // writing directly into AdvSearchStateObject.StateXMLDoc. The expansion runs at most
            // once per type, because an existing Attributes child skips all the work.
            XPathDocument xpDoc = null;
            XPathNavigator oNavigator = null;
            XPathNodeIterator oNodeIter = null;
            XPathExpression oPsath = null;
            XmlNode oStateSourceType = null;
            XmlNode oStateSourceTypeAttributes = null;
            XPathNavigator oPkNode = null;
            XmlNode oSourceType = null;
            XmlElement oAttributesElement = null;
            XmlElement oAttributeElement = null;
            string sPrimaryKeyName = null, sFieldUIType = null, sObjName = null, sObjType = null, sFieldName = null;
            string sDispVal = null, sPrimaryKey = null;
            string _sTypePack = null;
            XmlNode oSourceTypeXMLNode = null;
            XmlNodeList oConfigFields = null;
            StringCollection oConfigFieldsCollection = null;
            string sRatingConfigVal = null, sCommunityConfigVal = null;
            XPathDocument oTenantSettingsXML = null;
            XPathNavigator oTenantSettingsXMLNavigator = null;            
            string ParentEntityTypeName = null;            
            XPathNodeIterator nodeIter = null;
            // includeFile is reset for every field and cleared only when tenant settings exclude
            // that field for this relationship.
            bool includeFile = true;
            try
            {
                oConfigFieldsCollection = new StringCollection();
                //here is the code to get whether rating is enabled or not
                sRatingConfigVal = "NO";

                // To Get Whether to Enable User Ratings or not?
                InfrastructureFacadeClass oInfraFacade = null;
                // Ratings count as enabled only when the tenant setting ENABLEUSERRATING is YES in
                // any letter case. Otherwise sRatingConfigVal stays NO and the two rating fields
                // are kept out of the allowed list.
                oInfraFacade = new InfrastructureFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
                oInfraFacade.GetTenantSetting("CONFIGURATION/DAMSETTINGS/ENABLEUSERRATING", ref sCommunityConfigVal);
                if ((!string.IsNullOrEmpty(sCommunityConfigVal)) && (sCommunityConfigVal.ToUpper().Equals("YES")))
                {
                    sRatingConfigVal = "YES";
                }

                XPath.Remove(0,XPath.Length);
                // Finds the first RELATIONSHIPNAME element anywhere in the source configuration
                // whose text equals RelationshipName. The NAME values under its parent's
                // FIELDCOLLECTION/FIELD form the allowed field list.
                XPath.AppendFormat("//RELATIONSHIPNAME[text()={0}]", ALXmlUtil.GetXpathValueString(RelationshipName));
                oSourceTypeXMLNode = SourceConfigRootNode.SelectSingleNode(XPath.ToString());
                
                if (oSourceTypeXMLNode != null)
                {
                    oConfigFields = oSourceTypeXMLNode.ParentNode.SelectNodes("FIELDCOLLECTION/FIELD/NAME");

                    foreach (XmlNode oConfigField in oConfigFields)
                    {
                        // With ratings off, AVERAGERATING and NOOFUSERRATEDTHISASSET are skipped
                        // in any letter case; every other configured name is added.
                        if (((sRatingConfigVal.ToUpper() == "NO") && ((oConfigField.InnerText.ToUpper() == "AVERAGERATING") || oConfigField.InnerText.ToUpper() == "NOOFUSERRATEDTHISASSET")))
                        {
                            //Don't add
                        }
                        else
                        {
                            oConfigFieldsCollection.Add(oConfigField.InnerText);
                        }
                    }
                }
                // Nothing further happens unless the state document already holds a DATA element
                // named TYPECONFIGURATION. All later lookups and the final SetStateData rely on
                // it.
                oSourceType = AdvSearchStateObject.StateXMLDoc.SelectSingleNode("STATE/DATA[@Name='TYPECONFIGURATION']");

                if (oSourceType != null)
                {
                    // Load Tenant Settings XML Document
                    if (File.Exists(ALSolutionCommon.GetInstallationDir() + TenantName + "\\DAM\\Configuration\\XML\\AdvancedSearchConfiguration.xml"))
                    {
                        // The tenant's AdvancedSearchConfiguration.xml under the installation
                        // directory is optional. When it is absent, oTenantSettingsXMLNavigator
                        // stays null and no tenant exclusions apply.
                        oTenantSettingsXML = new XPathDocument(ALSolutionCommon.GetInstallationDir() + TenantName + "\\DAM\\Configuration\\XML\\AdvancedSearchConfiguration.xml");
                        if (oTenantSettingsXML != null)
                        {
                            oTenantSettingsXMLNavigator = oTenantSettingsXML.CreateNavigator();
                        }
                    }


                    // An existing Attributes child means this type was already expanded, so the
                    // metadata call and the state write are skipped.
                    oStateSourceTypeAttributes = AdvSearchStateObject.StateXMLDoc.SelectSingleNode("//Types/Type[@Value=" + ALXmlUtil.GetXpathValueString(RelationshipName) + "]/Attributes");
                    if (oStateSourceTypeAttributes == null)
                    {
                        oStateSourceType = AdvSearchStateObject.StateXMLDoc.SelectSingleNode("//Types/Type[@Value=" + ALXmlUtil.GetXpathValueString(RelationshipName) + "]");
                        if (oStateSourceType != null)
                        {
                            // ObjectType, ObjectName and ParentEntityTypeName are read from the
                            // state Type element. They drive both the metadata call and the tenant
                            // exclusion lookup.
                            sObjType = ((XmlElement)oStateSourceType).GetAttribute("ObjectType");
                            sObjName = ((XmlElement)oStateSourceType).GetAttribute("ObjectName");
                            ParentEntityTypeName = ((XmlElement)oStateSourceType).GetAttribute("ParentEntityTypeName");

                            // Metadata is used only when GetTypeInfobyName returns null and fills
                            // _sTypePack. Any other outcome leaves the type without Attributes, so
                            // a later call tries the expansion again.
                            sDispVal = TMSFacadeObject.GetTypeInfobyName(sObjType, sObjName, ref _sTypePack);

                            if (sDispVal == null && (_sTypePack != null))
                            {
                                //Get the Parent Primary Key
                                xpDoc = new XPathDocument(new StringReader(_sTypePack));
                                oNavigator = xpDoc.CreateNavigator();
                                // Fields are sorted ascending by FIELDNAME text using the current
                                // UI culture, so attributes appear alphabetically. Fields Title,
                                // Author and Size come out as Author, Size, Title.
                                oPsath = XPathExpression.Compile("//FIELDCOLLECTION/FIELD");
                                oPsath.AddSort("FIELDNAME/text()", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Text);
                                oNodeIter = oNavigator.Select(oPsath);
                                // With no fields in the type pack, no Attributes element is
                                // created and state is not updated.
                                if (oNodeIter.Count > 0)
                                {
                                    // Get the Primary Key Name for the PARENT 
                                    oPkNode = oNavigator.SelectSingleNode("//FIELDCOLLECTION/FIELD/ISPRIMARYKEY[text()='TRUE']");
                                    if (oPkNode != null)
                                    {
                                        oPkNode.MoveToParent();
                                        sPrimaryKeyName = oPkNode.SelectSingleNode("FIELDNAME").Value;
                                    }

                                    // Attributes is attached before the loop. It remains even when
                                    // every field is filtered out, and the type then counts as
                                    // expanded with an empty list.
                                    oAttributesElement = AdvSearchStateObject.StateXMLDoc.CreateElement("Attributes");

                                    oStateSourceType.AppendChild(oAttributesElement);

                                    //Loop all the Columns and extract the required information
                                    foreach (XPathNavigator oCustomFldsNav in oNodeIter)
                                    {
                                        includeFile = true;
                                        sFieldName = oCustomFldsNav.SelectSingleNode("FIELDNAME").Value;

                                        // An empty allowed list means no filtering at all. This
                                        // happens when no RELATIONSHIPNAME matched or the
                                        // configured FIELDCOLLECTION was empty, and in that case
                                        // every field passes this check.
                                        if (oConfigFieldsCollection.Count <= 0 || oConfigFieldsCollection.Contains(sFieldName))
                                        {
                                            //here we are condigurign hte advnaced search expression
                                            if (oTenantSettingsXMLNavigator != null && oTenantSettingsXMLNavigator.Select(@"TARGETENTITYCOLLECTION/TARGETENTITY[@NAME='" + ParentEntityTypeName + "']/RELATEDFACETS/RELATEDFACET[@RELATIONSHIPNAME='" + RelationshipName + "']") != null)
                                            {
                                                nodeIter = oTenantSettingsXMLNavigator.Select(@"TARGETENTITYCOLLECTION/TARGETENTITY[@NAME='" + ParentEntityTypeName + "']/RELATEDFACETS/RELATEDFACET[@RELATIONSHIPNAME='" + RelationshipName + "']");
                                                while (nodeIter.MoveNext())
                                                {
                                                    if (nodeIter.Current.SelectSingleNode(@"EXCLUDEDFIELDCOLLECTION/FIELD[text()='" + sFieldName + "']") != null)
                                                    {
                                                        includeFile = false;
                                                    }
                                                }
                                            }
                                            if (includeFile)
                                            {
                                                // GetFieldAttributes runs for every included field,
                                                // before the type filter below. A non-empty
                                                // sFieldUIType it returns becomes the DisplayText in
                                                // place of DISPLAYNAME.
                                                GetFieldAttributes(sObjName, sObjType, sFieldName, RelationshipName, out sFieldUIType);


                                                //Donot need PrimaryKey and Binder and file and xml and xmltext datatype fields
                                                if ((oCustomFldsNav.SelectSingleNode("ISPRIMARYKEY").Value == "FALSE") && (oCustomFldsNav.SelectSingleNode("FIELDTYPE").Value != "BINDER") && (oCustomFldsNav.SelectSingleNode("FIELDTYPE").Value != "FILE") && (oCustomFldsNav.SelectSingleNode("FIELDTYPE").Value != "XML") && (oCustomFldsNav.SelectSingleNode("FIELDTYPE").Value != "XMLTEXT") && oCustomFldsNav.SelectSingleNode("FIELDUITYPE").Value != "HIDDEN")
                                                {
                                                    // Each attribute records data type, object type,
                                                    // primary key, named-hierarchy flag, table name and
                                                    // UI type. SetOperatorsBasedOnAttribute later reads
                                                    // these to choose operators and fill hidden row
                                                    // columns.
                                                    oAttributeElement = AdvSearchStateObject.StateXMLDoc.CreateElement("Attribute");

                                                    if (string.IsNullOrEmpty(sFieldUIType))
                                                    {
                                                        oAttributeElement.SetAttribute("DisplayText", oCustomFldsNav.SelectSingleNode("DISPLAYNAME").Value);
                                                    }
                                                    else
                                                    {
                                                        oAttributeElement.SetAttribute("DisplayText", sFieldUIType);
                                                    }

                                                    oAttributeElement.SetAttribute("Value", oCustomFldsNav.SelectSingleNode("FIELDNAME").Value);
                                                    oAttributeElement.SetAttribute("FieldDataType", oCustomFldsNav.SelectSingleNode("FIELDTYPE").Value);
                                                    oAttributeElement.SetAttribute("ObjectType", oCustomFldsNav.SelectSingleNode("OBJECTTYPE").Value);
                                                    oAttributeElement.SetAttribute("PrimaryKey", sPrimaryKeyName);
                                                    oAttributeElement.SetAttribute("IsNamedHierarchy", oCustomFldsNav.SelectSingleNode("ISNAMEDHIERARCHY").Value);
                                                    oAttributeElement.SetAttribute("TypeTableName", oCustomFldsNav.SelectSingleNode("TABLENAME").Value);
                                                    oAttributeElement.SetAttribute("FieldUIType", oCustomFldsNav.SelectSingleNode("FIELDUITYPE").Value);

                                                    oAttributesElement.AppendChild(oAttributeElement);
                                                }
                                            }
                                        }
                                    }
                                    // The whole TYPECONFIGURATION DATA content, now including the
                                    // new Attributes, is saved back under m_TypeConfigurationName.
                                    AdvSearchStateObject.SetStateData(m_TypeConfigurationName, oSourceType.InnerXml);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Exceptions propagate; SetAttributesBasedOnSource, which calls this, turns them
                // into its returned message.
                throw err;
            }
        }

        /// <summary>
        /// Runs after a source is picked in grid row RowNumber. It expands that source's
        /// attributes, loads them into the Attribute column, copies type details into hidden
        /// columns and resets Operator. ListXml is updated in place and cached under m_ListType.
        /// Returns null on success or the exception message.
        /// </summary>
        public string SetAttributesBasedOnSource(ulong RowNumber, ref string ListXml)
        {
            XmlDocument oListXmlDoc = null;
            XmlNode oChildNode = null;
            XmlNode oRootNode = null;
            string sSourceVal = null, sSourceDispVal = null;
            XmlNode oSourceColNode = null;
            XmlNode oSourceDispColNode = null;
            XmlNodeList oSourceList = null;
            StringBuilder sXmlUpdatedString = null;
            string sObjectType = null, sObjectName = null, sParentEntityTypeName = null;
            string sErrorMsg = null;
            XmlElement oSourceColumn = null;
            StringBuilder targetTypeSelectText = null;

            try
            {
                oListXmlDoc = new XmlDocument();
                sXmlUpdatedString = new StringBuilder();
                targetTypeSelectText = new StringBuilder();
                // This localized ---Select--- caption becomes the first Item of every list the
                // method rebuilds.
                targetTypeSelectText.AppendFormat("---{0}---", Localization.GetString("ALResource", TenantName, "Select_Shared"));
                oListXmlDoc.LoadXml(ListXml);

                oRootNode = oListXmlDoc.DocumentElement;

                XPath.Remove(0, XPath.Length);
                // RowNumber selects the grid row by its Order attribute; row 3 gives
                // Data/Group/Row[@Order=3].
                XPath.AppendFormat("Data/Group/Row[@Order={0}]", RowNumber);
                oChildNode = oRootNode.SelectSingleNode(XPath.ToString());

                if (oChildNode != null)
                {
                    // The Source column must carry SelectedText and SelectedValue attributes;
                    // SelectedValue names the chosen relationship.
                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='Source']");
                    sSourceDispVal = oSourceColNode.Attributes.GetNamedItem("SelectedText").Value;
                    sSourceVal = oSourceColNode.Attributes.GetNamedItem("SelectedValue").Value;
                }

                // Only an exactly empty SelectedValue counts as no source; any other value,
                // including whitespace, takes the filling branch.
                if (sSourceVal != "")
                {
                    // Ensures the chosen type's Attributes exist in state before they are read
                    // back below.
                    GetObjectAttributes(sSourceVal, sSourceDispVal);


                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='Attribute']");
                    XPath.Remove(0, XPath.Length);
                    // Here the state Type is matched by its RelationshipName attribute, whereas
                    // GetObjectAttributes matches on Value.
                    XPath.AppendFormat("STATE/DATA[@Name='TYPECONFIGURATION']/Configuration/Types/Type[@RelationshipName={0}]", ALXmlUtil.GetXpathValueString(sSourceVal));
                    XmlNode oSourceConfNode = AdvSearchStateObject.StateXMLDoc.SelectSingleNode(XPath.ToString());
                    if (oSourceConfNode != null)
                    {
                        sObjectType = oSourceConfNode.Attributes.GetNamedItem("ObjectType").Value;
                        sObjectName = oSourceConfNode.Attributes.GetNamedItem("ObjectName").Value;
                        sParentEntityTypeName = oSourceConfNode.Attributes.GetNamedItem("ParentEntityTypeName").Value;
                        // The Attribute list starts with the placeholder Item with an empty value,
                        // followed by one Item per cached Attribute. DisplayText goes through
                        // Welbeza.ALCommon.TrimAndReplaceSpecialChars, while Value is inserted as
                        // stored.
                        sXmlUpdatedString.AppendFormat("<Item Text=\"{0}\" Value=\"\" />", targetTypeSelectText.ToString());

                        oSourceList = oSourceConfNode.SelectNodes("Attributes/Attribute");

                        foreach (XmlNode oConfigNode in oSourceList)
                        {
                            sXmlUpdatedString.AppendFormat("<Item Text=\"{0}\" Value=\"{1}\" />", Welbeza.ALCommon.TrimAndReplaceSpecialChars(oConfigNode.Attributes.GetNamedItem("DisplayText").Value), oConfigNode.Attributes.GetNamedItem("Value").Value);
                        }

                        // Setting InnerXml replaces all earlier Items, and the selection is reset
                        // to the placeholder so no attribute of the previous source stays chosen.
                        oSourceColNode.InnerXml = sXmlUpdatedString.ToString();

                        //Set 'Select' Text
                        ((XmlElement)oSourceColNode).SetAttribute("SelectedText", targetTypeSelectText.ToString());

                        //Set 'Select' Value
                        ((XmlElement)oSourceColNode).SetAttribute("SelectedValue", "");

                        ((XmlElement)oSourceColNode).SetAttribute("Selected", "true");
                    }

                    // ObjectType, ObjectName and ParentEntityTypeName are copied into same-named
                    // row columns, so later steps can read them from the row itself.
                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='ObjectType']");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedText", sObjectType);
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedValue", sObjectType);

                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='ObjectName']");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedText", sObjectName);
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedValue", sObjectName);

                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='ParentEntityTypeName']");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedText", sParentEntityTypeName);
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedValue", sParentEntityTypeName);

                    // Operators depend on the attribute, so a new source reduces the Operator list
                    // to the placeholder alone. The builder is cleared first because it still
                    // holds the attribute Items.
                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='Operator']");

                    sXmlUpdatedString.Remove(0, sXmlUpdatedString.Length);
                    sXmlUpdatedString.AppendFormat("<Item Text=\"{0}\" Value=\"\" />", targetTypeSelectText.ToString());

                    oSourceColNode.InnerXml = sXmlUpdatedString.ToString();

                    //Set 'Select' Text
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedText", targetTypeSelectText.ToString());

                    //Set 'Select' Value
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedValue", "");

                    ((XmlElement)oSourceColNode).SetAttribute("Selected", "true");
                }
                else
                {
                    // With no source chosen, the hidden columns are blanked and both the Attribute
                    // and Operator lists are reduced to the placeholder.
                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='ObjectType']");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedText", "");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedValue", "");

                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='ObjectName']");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedText", "");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedValue", "");

                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='ParentEntityTypeName']");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedText", "");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedValue", "");

                    XPath.Remove(0, XPath.Length);
                    // The format string has no placeholder, so RowNumber does not appear and the
                    // query just selects the Attribute column.
                    XPath.AppendFormat("Column[@Name='Attribute']", RowNumber);
                    oSourceColNode = oChildNode.SelectSingleNode(XPath.ToString());

                    // The builder is still empty in this branch, so it holds exactly one
                    // placeholder Item, which is reused for the Operator column below.
                    sXmlUpdatedString.AppendFormat("<Item Text=\"{0}\" Value=\"\" />", targetTypeSelectText.ToString());

                    oSourceColNode.InnerXml = sXmlUpdatedString.ToString();

                    XPath.Remove(0, XPath.Length);
                    XPath.AppendFormat("Column[@Name='Operator']", RowNumber);
                    oSourceColNode = oChildNode.SelectSingleNode(XPath.ToString());
                    oSourceColNode.InnerXml = sXmlUpdatedString.ToString();
                }

                // The caller receives the edited grid through ListXml, and the same text is cached
                // under m_ListType.
                ListXml = oListXmlDoc.InnerXml;
                AdvSearchStateObject.SetStateData(m_ListType, ListXml);
            }
            catch (Exception err)
            {
                // Failures are reported by returning the exception message; a null return means
                // success.
                sErrorMsg = err.Message;
                return sErrorMsg;
            }
            return null;
        }


        ///<summary>
        ///SetOperatorsBasedOnAttribute in DAM solution
        ///</summary>
        ///<params>ulong RowNumber, ref string ListXml</params>
        ///<returns>String</returns>
        public string SetOperatorsBasedOnAttribute(ulong RowNumber, ref string ListXml)
        {
            // Runs after an attribute is picked in row RowNumber. It flags the chosen Item, fills
            // the Operator column from OperatorsXMLRootNode by the attribute's type, and copies
            // data type, primary key and UI type into hidden columns. For a named-hierarchy
            // attribute it also deletes a temp file tied to the row.
            XmlDocument oListXmlDoc = null;
            XmlNode oChildNode = null;
            XmlNode oRootNode = null;
            string sSourceVal = null, sSourceDispVal = null;
            string sAttributeVal = null, sAttributeDispVal = null;
            XmlNode oSourceColNode = null;
            XmlNode oStateSourceType = null;
            XmlNodeList oConfigFields = null;
            StringBuilder sXmlUpdatedString = null;
            string sAttributeDataType = null, sPrimaryKey = null, sFieldUIType = null;
            string sErrorMsg = null;
            string sResourceKEY = null;
            XmlNode oAttributeNode = null, oAttributeSelectedNode = null;
            string sIsNamedHierarchy = null;
            StringBuilder sb = null;            
            StringBuilder targetTypeSelectText = null;
            string dataTypes = null;
            
            try
            {
                targetTypeSelectText = new StringBuilder();
                targetTypeSelectText.AppendFormat("---{0}---", Localization.GetString("ALResource", TenantName, "Select_Shared"));

                oListXmlDoc = new XmlDocument();
                sXmlUpdatedString = new StringBuilder();

                oListXmlDoc.LoadXml(ListXml);

                oRootNode = oListXmlDoc.DocumentElement;

                XPath.Remove(0, XPath.Length);
                XPath.AppendFormat("Data/Group/Row[@Order={0}]", RowNumber);
                oChildNode = oRootNode.SelectSingleNode(XPath.ToString());

                if (oChildNode != null)
                {
                    // The source value is read again because the state lookup below needs both
                    // source and attribute.
                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='Source']");
                    sSourceDispVal = oSourceColNode.Attributes.GetNamedItem("SelectedText").Value;
                    sSourceVal = oSourceColNode.Attributes.GetNamedItem("SelectedValue").Value;

                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='Attribute']");
                    sAttributeVal = oSourceColNode.Attributes.GetNamedItem("SelectedValue").Value;

                    ((XmlElement)oSourceColNode).SetAttribute("Selected", "true");

                    // The Selected flag moves within the Attribute column: it is removed from the
                    // Item that had it and set on the Item whose Value equals SelectedValue.
                    XPath.Remove(0, XPath.Length);
                    XPath.Append("Item[@Selected='true']");
                    oAttributeSelectedNode = oSourceColNode.SelectSingleNode(XPath.ToString());
                    if (oAttributeSelectedNode != null)
                    {
                        ((XmlElement)oAttributeSelectedNode).RemoveAttribute("Selected");
                    }

                    XPath.Remove(0, XPath.Length);
                    XPath.AppendFormat("Item[@Value={0}]", ALXmlUtil.GetXpathValueString(sAttributeVal));
                    // The column must hold an Item whose Value equals SelectedValue; otherwise the
                    // cast gives null and the method ends in its catch block.
                    oAttributeNode = oSourceColNode.SelectSingleNode(XPath.ToString());
                    ((XmlElement)oAttributeNode).SetAttribute("Selected", "true");
                }

                // Operators are built only when both source and attribute are non-blank after
                // trimming; otherwise the else branch clears the derived columns.
                if ((sSourceVal.Trim().Length > 0) && (sAttributeVal.Trim().Length > 0))
                {
                    XPath.Remove(0, XPath.Length);
                    XPath.Append("Column[@Name='Operator']");
                    oSourceColNode = oChildNode.SelectSingleNode(XPath.ToString());

                    XPath.Remove(0, XPath.Length);
                    // The attribute is looked up among the cached Attributes of the state Type
                    // with this RelationshipName, so SetAttributesBasedOnSource must have expanded
                    // that source earlier.
                    XPath.AppendFormat("STATE/DATA[@Name='TYPECONFIGURATION']/Configuration/Types/Type[@RelationshipName={0}]/Attributes/Attribute[@Value={1}]", ALXmlUtil.GetXpathValueString(sSourceVal), ALXmlUtil.GetXpathValueString(sAttributeVal));
                    oStateSourceType = AdvSearchStateObject.StateXMLDoc.SelectSingleNode(XPath.ToString());
                    if (oStateSourceType != null)
                    {
                        sAttributeDataType = oStateSourceType.Attributes.GetNamedItem("FieldDataType").Value;
                        sPrimaryKey = oStateSourceType.Attributes.GetNamedItem("PrimaryKey").Value;
                        sFieldUIType = oStateSourceType.Attributes.GetNamedItem("FieldUIType").Value;
                        sIsNamedHierarchy = oStateSourceType.Attributes.GetNamedItem("IsNamedHierarchy").Value;

                        // A named-hierarchy attribute shown as TREEVIEW uses the NAMEDHIERARCHY
                        // operator set. Any other attribute, including a named hierarchy with
                        // another UI type, uses its upper-cased data type, so FieldDataType Date
                        // selects DATE/OPERATORS/OPERATOR.
                        if ((sIsNamedHierarchy.ToUpper() == "TRUE") && (sFieldUIType.ToUpper() == "TREEVIEW"))
                        {
                            sResourceKEY = "NAMEDHIERARCHY";
                        }
                        else
                        {
                            sResourceKEY = sAttributeDataType.ToUpper();
                        }

                        // The operator list opens with the placeholder Item with an empty value,
                        // like the other rebuilt lists.
                        sXmlUpdatedString.AppendFormat("<Item Text=\"{0}\" Value=\"\" />", targetTypeSelectText.ToString());
                        XPath.Remove(0, XPath.Length);
                        XPath.AppendFormat("{0}/OPERATORS/OPERATOR", sResourceKEY);
                        oConfigFields = this.OperatorsXMLRootNode.SelectNodes(XPath.ToString());

                        foreach (XmlNode oAttrNode in oConfigFields)
                        {
                            // An operator's text is localized from DisplayTextID when that
                            // attribute is present and non-empty. Otherwise its DisplayText is
                            // used after ALSolutionCommon.TrimAndReplaceSpecialChars, and Value
                            // always goes through that same call.
                            if (oAttrNode.Attributes.GetNamedItem("DisplayTextID") != null)
                            {
                                dataTypes = (oAttrNode.Attributes.GetNamedItem("DisplayTextID")).Value;
                                if (!string.IsNullOrEmpty(dataTypes))
                                {
                                    sXmlUpdatedString.AppendFormat("<Item Text=\"{0}\" Value=\"{1}\" />", Localization.GetString("ALResource", TenantName, dataTypes), ALSolutionCommon.TrimAndReplaceSpecialChars(oAttrNode.Attributes.GetNamedItem("Value").Value));
                                }
                                else
                                {
                                    sXmlUpdatedString.AppendFormat("<Item Text=\"{0}\" Value=\"{1}\" />", ALSolutionCommon.TrimAndReplaceSpecialChars(oAttrNode.Attributes.GetNamedItem("DisplayText").Value), ALSolutionCommon.TrimAndReplaceSpecialChars(oAttrNode.Attributes.GetNamedItem("Value").Value));
                                }
                            }
                            else
                            {
                                sXmlUpdatedString.AppendFormat("<Item Text=\"{0}\" Value=\"{1}\" />", ALSolutionCommon.TrimAndReplaceSpecialChars(oAttrNode.Attributes.GetNamedItem("DisplayText").Value), ALSolutionCommon.TrimAndReplaceSpecialChars(oAttrNode.Attributes.GetNamedItem("Value").Value));
                            }
                        }

                        // Replacing InnerXml drops the previous operators, and the column
                        // selection resets to the placeholder.
                        oSourceColNode.InnerXml = sXmlUpdatedString.ToString();

                        //Set 'Select' Text
                        ((XmlElement)oSourceColNode).SetAttribute("SelectedText", targetTypeSelectText.ToString());

                        //Set 'Select' Value
                        ((XmlElement)oSourceColNode).SetAttribute("SelectedValue", "");
                    }

                    // Data type, primary key and UI type are copied into hidden row columns so
                    // later steps can read them from the row.
                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='AttributeDataType']");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedText", sAttributeDataType);
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedValue", sAttributeDataType);

                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='PrimaryKey']");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedText", sPrimaryKey);
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedValue", sPrimaryKey);

                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='FieldUIType']");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedText", sFieldUIType);
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedValue", sFieldUIType);
                }
                else
                {
                    // Without a source or attribute, the hidden columns are blanked and Operator
                    // keeps only the placeholder Item.
                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='AttributeDataType']");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedText", "");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedValue", "");

                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='PrimaryKey']");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedText", "");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedValue", "");

                    oSourceColNode = oChildNode.SelectSingleNode("Column[@Name='FieldUIType']");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedText", "");
                    ((XmlElement)oSourceColNode).SetAttribute("SelectedValue", "");
                    XPath.Remove(0, XPath.Length);
                    // The format string has no placeholder, so RowNumber is not used and the query
                    // selects the Operator column.
                    XPath.AppendFormat("Column[@Name='Operator']", RowNumber);
                    oSourceColNode = oChildNode.SelectSingleNode(XPath.ToString());

                    sXmlUpdatedString.AppendFormat("<Item Text=\"{0}\" Value=\"\" />", targetTypeSelectText.ToString());

                    oSourceColNode.InnerXml = sXmlUpdatedString.ToString();
                }

                // The grid is returned through ListXml and cached under m_ListType before the temp
                // file step.
                ListXml = oListXmlDoc.InnerXml;
                AdvSearchStateObject.SetStateData(m_ListType, ListXml);

                // delete named hierarchy.xml if exists
                if (!string.IsNullOrEmpty(sIsNamedHierarchy) && sIsNamedHierarchy.ToUpper() == "TRUE")
                {
                    // For a named-hierarchy attribute, a per-user file under the session temp path
                    // is removed; attribute Category in row 2 gives
                    // UserID\NamedHeirarchyData\AdvSrch_Category_2.xml. sIsNamedHierarchy is set
                    // only when the state attribute was found, so every other case skips this
                    // step.
                    sb = new StringBuilder();
                    sb.AppendFormat("{0}\\{1}\\NamedHeirarchyData\\AdvSrch_{2}_{3}.xml", ALSolutionCommon.GetTempPath(SessionID), UserID, sAttributeVal, RowNumber);
                    if (File.Exists(sb.ToString()))
                    {
                        File.Delete(sb.ToString());
                    }
                }
            }
            catch (Exception err)
            {
                // Any failure, including one while deleting the file, is returned as its message;
                // a null return means success.
                sErrorMsg = err.Message;
                return sErrorMsg;
            }
            return null;
        }

        ///<summary>
        ///SetSelectedOperator in DAM solution
        ///</summary>
        ///<params>ulong RowNumber, ref string ListXml</params>
        ///<returns>String</returns>
        public string SetSelectedOperator(ulong RowNumber, ref string ListXml)
        {
            // Records the operator picked in row RowNumber by moving the Selected flag to the
            // Operator Item whose Value equals the column's SelectedValue. The grid is then stored
            // like in the other Set methods.
            XmlDocument oListXmlDoc = null;
            XmlNode oChildNode = null;
            XmlNode oRootNode = null;
            XmlNode oOperatorNode = null;
            XmlNode oOperatorSelectedNode = null;
            string sOperatorVal = null;
            try
            {
                oListXmlDoc = new XmlDocument();
                StringBuilder sXmlUpdatedString = new StringBuilder();

                oListXmlDoc.LoadXml(ListXml);

                oRootNode = oListXmlDoc.DocumentElement;

                XPath.Remove(0, XPath.Length);
                XPath.AppendFormat("Data/Group/Row[@Order={0}]", RowNumber);
                oChildNode = oRootNode.SelectSingleNode(XPath.ToString());

                if (oChildNode != null)
                {
                    // The Operator column must carry a SelectedValue attribute; the column itself
                    // is also flagged Selected.
                    oOperatorNode = oChildNode.SelectSingleNode("Column[@Name='Operator']");
                    sOperatorVal = oOperatorNode.Attributes.GetNamedItem("SelectedValue").Value;

                    ((XmlElement)oOperatorNode).SetAttribute("Selected", "true");

                    // The Item flagged before is cleared first, so the newly chosen operator
                    // becomes the flagged one.
                    XPath.Remove(0, XPath.Length);
                    XPath.Append("Item[@Selected='true']");
                    oOperatorSelectedNode = oOperatorNode.SelectSingleNode(XPath.ToString());
                    if (oOperatorSelectedNode != null)
                    {
                        ((XmlElement)oOperatorSelectedNode).RemoveAttribute("Selected");
                    }

                    XPath.Remove(0, XPath.Length);
                    XPath.AppendFormat("Item[@Value={0}]", ALXmlUtil.GetXpathValueString(sOperatorVal));
                    // Requires an Item with the selected value in the Operator list, such as those
                    // SetOperatorsBasedOnAttribute builds; otherwise the catch block returns the
                    // message.
                    oOperatorSelectedNode = oOperatorNode.SelectSingleNode(XPath.ToString());
                    ((XmlElement)oOperatorSelectedNode).SetAttribute("Selected", "true");
                }

                // The updated XML goes back through ListXml and into state under m_ListType.
                ListXml = oListXmlDoc.InnerXml;
                AdvSearchStateObject.SetStateData(m_ListType, ListXml);
            }
            catch (Exception err)
            {
                // Null is returned on success and the exception message on failure, matching the
                // other Set methods.
                return err.Message;
            }
            return null;
        }

        #endregion Public Methods
    }
}
