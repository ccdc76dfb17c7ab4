/*
 * Builds the setup and lookup helpers for an advanced search screen. AdvancedSearchInit assigns
 * the instance fields the other methods read: the shared XPath builder, the TMS facade, a
 * state-management object over a per-user XML file, and the loaded source and operator
 * configuration documents. addTypesToStateXML and the two attribute checks read or write the state
 * document, and addTypesToStateXML also queries SourceConfigRootNode through the shared XPath
 * builder. The remaining helpers build hidden calendar inputs with localized month and weekday
 * names, extract a display value from a stored named-hierarchy value, and decrypt URL parameters.
 * They also fetch a saved query through the search web service, turn named hierarchy values into
 * list items and localize the month in a date string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data;
using System.Web.UI.WebControls;
using System.IO;
using System.Threading;
using System.Xml.XPath;

using Welbeza.WebServices.ALDAMWS;
using Welbeza.Solutions.Facade.TMSFacade;
using System.Data.SqlTypes;
using Welbeza.WebServices.ALSearchWS;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using L = Welbeza.Localization;

namespace Welbeza.Solutions.Facade.DAMFacade
{
    public partial class AdvancedSearch : DamFacadeBase
    {
        //These variable are used as identifiers in the State DOC
        public enum DisplayModeType
        {
            /// <summary>
            /// The values are set explicitly, so read-only always maps to 0 and edit to 1, whatever
            /// order the members are listed in.
            /// </summary>
            READONLY = 0,
            EDIT = 1
        };

        

        

        #region "Manipulate Data"


        /// <summary>
        /// This method is used to add the localized values in the case of the calendar. The calendar month names 
        /// are passed in the form a hidden field that is populate is a function that is invoked on load of the
        /// html page embedded in the main UI. 
        /// </summary>
        /// <returns>Month names and Week day names appended in the passed string builder</returns>
        private void AddLocalizedValueForCalendar(ref StringBuilder ListData, string ControlID, string RowNo)
        {
            // The format puts ControlID ({1}) before RowNo ({0}). ControlID "dt" with RowNo "3"
            // gives the id "__TMonthNameArray_dt_3". The value attribute is opened here and closed
            // after the loop.
            ListData.AppendFormat("<input type='hidden' name='__TMonthNameArray_{1}_{0}'  id='__TMonthNameArray_{1}_{0}' value=\"", RowNo, ControlID);

            // Adding month names        
            DateTime date = new DateTime(1, 1, 1);
            // Starts at January of year 1 and adds one month per pass, so the 12 passes cover
            // January to December. Only the month part of the date reaches the output.
            for (int intCount = 0; intCount < 12; intCount++)
            {
                // The "$AL$" separator goes only between names. The value holds 12 names and 11
                // separators, such as "January$AL$February$AL$...$AL$December" under an English UI
                // culture.
                if (intCount != 11)
                {
                    // "MMMM" gives the full month name in the current UI culture, not the current
                    // formatting culture.
                    ListData.AppendFormat("{0}$AL$", date.ToString("MMMM", Thread.CurrentThread.CurrentUICulture));
                }
                else
                {
                    ListData.Append(date.ToString("MMMM", Thread.CurrentThread.CurrentUICulture));
                }
                date = date.AddMonths(1);
            }
            ListData.Append("\" />");

            // Adding short names for the month
            ListData.AppendFormat("<input type=\"hidden\" name=\"__TShortMonthNameArray_{1}_{0}\" id=\"__TShortMonthNameArray_{1}_{0}\" value=\"", RowNo, ControlID);

            // The first loop left the date at January of year 2. Resetting it starts the
            // abbreviated names at January again.
            date = new DateTime(1, 1, 1);
            for (int intCount = 0; intCount < 12; intCount++)
            {
                if (intCount != 11)
                {
                    // "MMM" gives the abbreviated month name, such as "Jan" under an English UI
                    // culture.
                    ListData.AppendFormat("{0}$AL$", date.ToString("MMM", Thread.CurrentThread.CurrentUICulture));
                }
                else
                {
                    ListData.Append(date.ToString("MMM", Thread.CurrentThread.CurrentUICulture));
                }
                date = date.AddMonths(1);
            }
            ListData.Append("\" />");

            // Adding abbrevated name for the day of the week
            ListData.AppendFormat("<input type=\"hidden\" name=\"__TWeekDayArray_{1}_{0}\" id=\"__TWeekDayArray_{1}_{0}\" value=\"", RowNo, ControlID);

            // Weekday abbreviations come from the tenant's resource strings, not from the culture,
            // with two-letter English defaults. They run Sunday first, seven entries, and have no
            // separator after Saturday.
            ListData.Append(L.GetString("ALResource", TenantName, "Sunday_Su_Shared", "Su"));
            ListData.Append("$AL$");
            ListData.Append(L.GetString("ALResource", TenantName, "Monday_Mo_Shared", "Mo"));
            ListData.Append("$AL$");
            ListData.Append(L.GetString("ALResource", TenantName, "Tuesday_Tu_Shared", "Tu"));
            ListData.Append("$AL$");
            ListData.Append(L.GetString("ALResource", TenantName, "Wednesday_We_Shared", "We"));
            ListData.Append("$AL$");
            ListData.Append(L.GetString("ALResource", TenantName, "Thursday_Th_Shared", "Th"));
            ListData.Append("$AL$");
            ListData.Append(L.GetString("ALResource", TenantName, "Friday_Fr_Shared", "Fr"));
            ListData.Append("$AL$");
            ListData.Append(L.GetString("ALResource", TenantName, "Saturday_Sa_Shared", "Sa"));
            // Closes the value attribute and the third hidden input.
            ListData.Append("\" />");
        }

        /// <summary>
        /// This method is used to store the type and relationship name in the state Doc
        /// </summary>
        /// <param name="RelationshipName">Relationship name that should be stored in the state XML DOc</param>
        /// <param name="ParentEntityTypeName">Parent Entity data type name</param>
        /// <param name="TypesCollectionElement">Element to which the type elements are appended</param>
        private void addTypesToStateXML(ObjectType ObjectTypeObj, string TypeName, string DisplayName, string ParentEntityTypeName
                                        , string RelationshipName, ref XmlElement TypesCollectionElement)
        {
            XmlDocument objRelationshipTypeDoc = null;
            XmlElement xeType = null;
            string strGetAssociatedObject = null;
            string strRelationshipName = null;
            string strDisplayName = null;

            // Holds the associated-types XML returned by the TMS facade. It is only parsed when
            // the passed type is its own parent entity.
            objRelationshipTypeDoc = new XmlDocument();

            // Writing the Relationship Name in the State Doc
            xeType = AdvSearchStateObject.StateXMLDoc.CreateElement("Type");
            xeType.SetAttribute("DisplayText", DisplayName);
            // Value and RelationshipName both carry the passed relationship name.
            xeType.SetAttribute("Value", RelationshipName);
            xeType.SetAttribute("ObjectName", TypeName);
            xeType.SetAttribute("RelationshipName", RelationshipName);
            xeType.SetAttribute("ParentEntityTypeName", ParentEntityTypeName);

            // Any ObjectType other than ENTITY is written as "FACET".
            if (ObjectTypeObj == ObjectType.ENTITY)
            {
                xeType.SetAttribute("ObjectType", "ENTITY");
            }
            else
            {
                xeType.SetAttribute("ObjectType", "FACET");
            }

            TypesCollectionElement.AppendChild(xeType);

            //If the parent object name is root then getting all the assocated facets of the root object name
            if (TypeName == ParentEntityTypeName)
            {
                TMSFacadeObject.GetAssociatedObjectTypes("ENTITY", TypeName, ref strGetAssociatedObject);
                // When the facade returns no XML, only the single Type element above is added.
                if (strGetAssociatedObject != null)
                {
                    objRelationshipTypeDoc.LoadXml(strGetAssociatedObject);
                    // Takes every RELATIONSHIPTYPE under any FACETCOLLECTION in the response.
                    foreach (XmlNode RelationshipTypeNode in objRelationshipTypeDoc.SelectNodes("//FACETCOLLECTION/RELATIONSHIPTYPE"))
                    {
                        strRelationshipName = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPNAME").InnerText;

                        // XPath is a shared StringBuilder field. Clearing it before each query
                        // keeps text from an earlier query out of this one.
                        XPath.Remove(0, XPath.Length);
                        XPath.AppendFormat("//FACETEXCLUSIONLIST[RELATIONSHIPNAME='{0}']", strRelationshipName);

                        // A relationship named in a FACETEXCLUSIONLIST of the source configuration
                        // is skipped. If RELATIONSHIPNAME 'X' is listed there, facet X gets no
                        // Type element.
                        if (SourceConfigRootNode.SelectSingleNode(XPath.ToString()) == null)
                        {
                            // Writing the Facet Relationship name in the Facet Type Relationship Doc
                            xeType = AdvSearchStateObject.StateXMLDoc.CreateElement("Type");

                            strDisplayName = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPDISPLAYNAME").InnerText;
                            // Falls back to the relationship name when the display name is empty,
                            // so DisplayText is never blank for a non-empty relationship name.
                            if (!string.IsNullOrEmpty(strDisplayName))
                            {
                                xeType.SetAttribute("DisplayText", strDisplayName);
                            }
                            else
                            {
                                xeType.SetAttribute("DisplayText", strRelationshipName);
                            }
                            xeType.SetAttribute("Value", strRelationshipName);
                            xeType.SetAttribute("ObjectName", RelationshipTypeNode.SelectSingleNode("CONTAINSTYPENAME").InnerText);
                            xeType.SetAttribute("RelationshipName", RelationshipTypeNode.SelectSingleNode("RELATIONSHIPNAME").InnerText);
                            xeType.SetAttribute("ParentEntityTypeName", TypeName);
                            xeType.SetAttribute("ObjectType", "FACET");

                            TypesCollectionElement.AppendChild(xeType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function checks whether the passed attribute type is a date type or not
        /// </summary>
        private bool isDateAttribute(string ObjectTypeName, string TypeAttributeName)
        {
            System.Xml.XmlNode ObjectAttributeNode = null;

            try
            {
                // getting the attribute DISPLAY node from the ObjectTypeDOc inorder to identify whether it is a date type or not
                ObjectAttributeNode = AdvSearchStateObject.StateXMLDoc.SelectSingleNode("STATE/DATA[@Name='TYPECONFIGURATION']/Configuration/Types/Type[@DisplayText='" +
                                                     ALSolutionCommon.TrimAndReplaceSpecialChars(ObjectTypeName) + "']/Attributes/Attribute[@Value='" +
                                                     TypeAttributeName + "'][@FieldDataType='DATETIME']");

                if (ObjectAttributeNode != null) //This is data type field
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception errInst)
            {
                throw errInst;
            }
        }

        /// <summary>
        /// This function checks whether the passed attribute is a named hierarchy field or not
        /// </summary>
        private bool isNamedHierarchyField(string ObjectTypeName, string TypeAttributeName)
        {
            System.Xml.XmlNode ObjectAttributeNode = null;

            try
            {
                // getting the attribute DISPLAY node from the ObjectTypeDOc inorder to identify whether it is a named hierarchy or not
                ObjectAttributeNode = AdvSearchStateObject.StateXMLDoc.SelectSingleNode("STATE/DATA[@Name='TYPECONFIGURATION']/Configuration/Types/Type[@DisplayText='" +
                                                     ALSolutionCommon.TrimAndReplaceSpecialChars(ObjectTypeName) + "']/Attributes/Attribute[@Value='" +
                                                     TypeAttributeName + "'][@IsNamedHierarchy='TRUE']");

                if (ObjectAttributeNode != null) //This is named hierarchy field
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception errInst)
            {
                throw errInst;
            }
        }

        /// <summary>
        /// This function is used to decrypt the parameters of the passed URL
        /// </summary>
        private string GetURLParams(string Url)
        {
            string[] strURLSplitArray;
            string[] strURL = { "Param=" };
            string strDecryptedURL = null;
            ALSolutionCommon ObjALSolutionCommon = null;
            string strEncryptedURL;

            ObjALSolutionCommon = new ALSolutionCommon();

            // Splits on "Param=". A result is produced only when the text occurs exactly once and
            // something follows it. Otherwise the method returns null. "page.aspx?Param=abc" gives
            // ["page.aspx?", "abc"], and "abc" is decrypted.
            strURLSplitArray = Url.Split(strURL, StringSplitOptions.None);
            if (strURLSplitArray.Length == 2 && !string.IsNullOrEmpty(strURLSplitArray[1]))
            {
                // The match is case-sensitive, so only the spelling "Javascript:" takes this
                // branch.
                if (strURLSplitArray[0].Contains("Javascript:"))
                {
                    // In a script link such as "Javascript:open('x.aspx?Param=abc');", the part
                    // after the split is "abc');". Cutting at the last "');" leaves "abc". This
                    // branch expects that closing sequence to be present.
                    strEncryptedURL = strURLSplitArray[1].Substring(0, strURLSplitArray[1].LastIndexOf("');"));
                    strDecryptedURL = ObjALSolutionCommon.DecryptURL(strEncryptedURL);
                }
                else
                {
                    strDecryptedURL = ObjALSolutionCommon.DecryptURL(strURLSplitArray[1]);
                }
            }
            return strDecryptedURL;

        }

        /// <summary>
        /// This function is used to split the value for displaying in the txtbox
        /// </summary>
        private void GetNamedHierarchyFieldValue(ref string value)
        {
            // Starts with the current separator set. The older set is used only when the value
            // lacks the first entry of NHIDValueSeprator.
            string[] ArrayString = NHIDValueSeprator;
            if (!string.IsNullOrEmpty(value))
            {
                // For values stored with the old seprator
                if (!value.Contains(NHIDValueSeprator[0]))
                {
                    ArrayString = OldNHIDValueSeprator;
                }
                // Empty pieces are dropped before counting.
                string[] MultipleValues = value.Split(ArrayString, StringSplitOptions.RemoveEmptyEntries);
                // The value is replaced by the second part only when the split gives exactly two
                // non-empty parts. With any other count it stays unchanged.
                if (MultipleValues != null && MultipleValues.Length == 2)
                {
                    value = MultipleValues[1];
                }
            }
            else
            {
                // Null becomes "", so callers always get a non-null string back through the ref
                // parameter.
                value = "";
            }
        }


        #endregion


        #region "AdvancedSearchInit"


        /// <summary>
        /// This function is used to get the sessioninfo XML node
        /// </summary>
        private string GetSessionInfoNode()
        {
            // Builds the element from the instance fields, not from parameters, so it reflects
            // whatever session values the instance currently holds.
            return "<SESSIONINFO TenantName=\"" + TenantName + "\" Language=\"" +
                                    CurrentLanguage + "\" UserID=\"" + UserID + "\" SessionID=\"" + SessionID + "\" />";
        }

        /// <summary>
        /// This function is used to do all the initialization regarding advanced Search 
        /// </summary>
        private void AdvancedSearchInit( string SessionID, string UserID, string TenantName,
                                    string CurrentLanguage, string SolutionName, string StateFileName)
        {
            Welbeza.WebServices.ALDAMWS.ALServiceHeader objAuthTokenObj = null;
            StringBuilder StateFilePatH = null;
            StringBuilder strXMLFilePath = null;
            StringBuilder strOperatorsXMLFilePath = null;
            StringBuilder strFilePath = null;

            try
            {
                // Creates the helper object and the shared XPath builder that later methods reuse.
                ALSolutionCommonObj = new ALSolutionCommon();
                XPath = new StringBuilder();

                // Creating the service header depending on the session information
                objAuthTokenObj = new Welbeza.WebServices.ALDAMWS.ALServiceHeader();
                // Convert.ToUInt64 throws for a SessionID or UserID that is not numeric. The catch
                // rethrows, so initialization stops before any configuration is loaded.
                objAuthTokenObj.TenantName = TenantName;
                objAuthTokenObj.Language = CurrentLanguage;
                objAuthTokenObj.SessionID = Convert.ToUInt64(SessionID);
                objAuthTokenObj.UserID = Convert.ToUInt64(UserID);

                // Initialize the TMS Facade Object
                TMSFacadeObject = new TMFacade(SessionID, UserID, TenantName, CurrentLanguage);

                // Storing the filder path of state Doc
                StateFilePatH = new StringBuilder();
                // Produces "<temp>\<UserID>\<StateFileName>.xml". StateFileName "ADS1" gives
                // "<temp>\<UserID>\ADS1.xml". The AdvancedSearchStateManagement constructor
                // creates the folder if needed, then loads the file or creates it with an empty
                // STATE root.
                StateFilePatH.AppendFormat("{0}\\{1}\\{2}.xml",ALSolutionCommon.GetTempPath(SessionID), UserID, StateFileName);

                AdvSearchStateObject = new AdvancedSearchStateManagement(StateFilePatH.ToString());

                // Keeps the same path string that the state object was built with.
                m_StateDocFilePath = StateFilePatH.ToString();

                // storing the path of the file AdvancedSearchSourceConfig
                strXMLFilePath = new StringBuilder();
                // The source configuration is resolved per tenant and solution. A missing or
                // malformed file makes Load throw, which ends initialization.
                strXMLFilePath.Append(ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "AdvancedSearchSourceConfig"));

                // Instantiating the advanced search configuration xml document
                ADSConfigDoc = new XmlDocument();
                ADSConfigDoc.Load(strXMLFilePath.ToString());

                // Instantiating the source configuration document
                SourceConfigRootNode = ADSConfigDoc.DocumentElement;

                // Storing the path of the file OperatorsXML.
                strOperatorsXMLFilePath = new StringBuilder();
                strOperatorsXMLFilePath.Append(ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "OperatorsXML"));

                // Instantiating the operator configuration xml doc
                OperatorsXMLDoc = new XmlDocument();
                OperatorsXMLDoc.Load(strOperatorsXMLFilePath.ToString());
                // Keeps the operators root element for lookups against the operator configuration.
                OperatorsXMLRootNode = OperatorsXMLDoc.DocumentElement;

                // Instantiating the object of XMLDOC for the predefined query
                PredefinedQueryListDoc = new XmlDocument();
                // The document is only created here. Nothing is loaded into it by this method.
                PredefinedQueryListFilePath = new StringBuilder();

                // Storing the path of the predefined query list file
                PredefinedQueryListFilePath.AppendFormat("{0}{1}\\PredefinedSearchQueryList.xml", ALSolutionCommon.GetTempPath(base.SessionID), base.UserID);

                strFilePath = new StringBuilder();
                strFilePath.AppendFormat("{0}\\{1}\\NamedHeirarchyData",ALSolutionCommon.GetTempPath(SessionID), UserID);
                // Ensures a NamedHeirarchyData folder under the user's temporary folder.
                // CreateDirectory also creates any missing parent folders.
                if(!Directory.Exists(strFilePath.ToString()))
                {
                    Directory.CreateDirectory(strFilePath.ToString());
                }

            }
            catch (Exception errInst)
            {
                throw errInst;
            }
        }

        #endregion



        #region "Query Management"

        private string GetPredefineQuery(string PredefinedQueryID)
        {
            StringBuilder RequestString = null;
            string OutputString = null;
            System.Xml.XPath.XPathNavigator RootNavigator = null;
            System.Xml.XPath.XPathDocument RootXMLDoc = null;
            // Reset first, so an error from an earlier call does not remain after this one.
            ErrorXML = null;
            
            RequestString = new StringBuilder(100);

            // Searches the USER entity through the USER_DAM_ADVANCEDSEARCHQUERY relationship,
            // filtered on USERID equal to the current user and QUERYID equal to the given id.
            // Argument {2} fills both the session UserID and the first filter value.
            RequestString.AppendFormat(@"<SEARCH>
			                            <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
			                            <TARGETOBJECT>USER</TARGETOBJECT>
			                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
			                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
			                            <TARGETENTITY>
				                            <PRIVILEGENAME>READ</PRIVILEGENAME>				
				                            <FILTERLIST>
					                            <FILTER>
						                            <FILTERID>1</FILTERID>
						                            <EXPRESSION>USERID</EXPRESSION>
						                            <OPERATOR>EQUALTO</OPERATOR>
						                            <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
						                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
					                            </FILTER>
                                                <FILTER>
						                            <FILTERID>2</FILTERID>
						                            <EXPRESSION>QUERYID</EXPRESSION>
						                            <OPERATOR>EQUALTO</OPERATOR>
						                            <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
						                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    <RELATIONSHIPNAME>USER_DAM_ADVANCEDSEARCHQUERY</RELATIONSHIPNAME>
					                            </FILTER>
				                            </FILTERLIST>
				                            <SELECTLIST>
					                            <EXPRESSION>
						                            <FIELDNAME>USERID</FIELDNAME>
						                            <ALIAS>USERID</ALIAS>
					                            </EXPRESSION>					                           				
				                            </SELECTLIST>
				                            <RELATIONSHIP NAME='USER_DAM_ADVANCEDSEARCHQUERY'/>					                           				                            
			                            </TARGETENTITY>
		                            </SEARCH>", TenantName, CurrentLanguage, UserID, SessionID, PredefinedQueryID);
            ObjSearchService = new Welbeza.WebServices.ALSearchWS.Search();
            // The service URL comes from GetWebServiceURL rather than from the proxy's default.
            ObjSearchService.Url = GetWebServiceURL("ALSearchWS");
            ErrorXML = ObjSearchService.GetHierarchialData(RequestString.ToString(), ref OutputString);
            // A result is read only when the service returned no error text and some output.
            // Otherwise the method returns null, and ErrorXML keeps any error for the caller.
            if (string.IsNullOrEmpty(ErrorXML) && !string.IsNullOrEmpty(OutputString))
            {
                RootXMLDoc = new System.Xml.XPath.XPathDocument(new System.IO.StringReader(OutputString));
                RootNavigator = RootXMLDoc.CreateNavigator();
                // Finds the QUERYID whose text equals the requested id, moves to its parent query
                // record, and returns the inner XML of that record's QUERY child. The result is
                // null when the id or the QUERY child is missing, or when QUERY is empty.
                RootNavigator = RootNavigator.SelectSingleNode("USERCOLLECTION/USER/USER_DAM_ADVANCEDSEARCHQUERY/DAM_ADVANCEDSEARCHQUERY/QUERYID[text()='" + PredefinedQueryID + "']");
                if (RootNavigator != null)
                {
                    RootNavigator.MoveToParent();
                    RootNavigator = RootNavigator.SelectSingleNode("QUERY");
                    if (RootNavigator != null && !string.IsNullOrEmpty(RootNavigator.InnerXml))
                    {
                        return RootNavigator.InnerXml;
                    }
                    else
                        return null;
                }
            }
            return null;
        }

        #endregion

        #region "Other methods"

        /// <summary>
        /// This Method is used to get the name and value of the named hierarchial field.
        /// </summary>
        private ListItem[] GetNamedHierarchyValues(string NamedHierarchyName)
        {
            NHFacade ObjNHFacade = null;
            string strXML = null;
            XPathDocument XDoc = null;
            XPathNavigator xpNav = null;
            ListItem[] ListItems = null;
            int i = 0;
            
            // The facade is built from the instance's session fields.
            ObjNHFacade = new Welbeza.Solutions.Facade.TMSFacade.NHFacade(SessionID, UserID, TenantName, CurrentLanguage);

            // An empty or null name skips the lookup and returns null, not an empty array.
            if(!string.IsNullOrEmpty(NamedHierarchyName))
            {
                ObjNHFacade.GetNamedHierarchyValues(NamedHierarchyName, false, true, ref strXML);
                XDoc = new  System.Xml.XPath.XPathDocument(new System.IO.StringReader(strXML));
                xpNav = XDoc.CreateNavigator();
                if (xpNav != null)
                {
                    // The array is sized from the count of matching nodes, so each
                    // NAMEDHIERARCHYVALUE fills exactly one slot.
                    ListItems = new ListItem[xpNav.Select("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE").Count];
                    foreach (XPathNavigator NamedHierarchyValue in xpNav.Select("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE"))
                    {
                        // The list text is NAME and the list value is NAMEDHIERARCHYID. InnerXml
                        // keeps escaped characters, so "&amp;" stays as written.
                        ListItems[i++] = new ListItem(NamedHierarchyValue.SelectSingleNode("NAME").InnerXml, 
                            NamedHierarchyValue.SelectSingleNode("NAMEDHIERARCHYID").InnerXml);
                    }
                }
            }
            return ListItems;
        }

        /// <summary>
        /// This method is used to convert the Date value in localized format.
        /// </summary>
        private string GetLocalizedDateValue(string DateValue)
        {
            string strLocalizedDate = null;
            char[] seperators = new char[] { ' ' };
            string[] splitDateValue = null;
            string SolvedDate = null;

            if (!string.IsNullOrEmpty(DateValue))
            {
                // Expects "<day> <month> <year>" separated by single spaces. A value like "15
                // March <year>" splits into ["15", "March", "<year>"], and "March" is replaced by
                // the tenant's resource string.
                splitDateValue = DateValue.Split(seperators);
                // Month names are compared in upper case, so "march" and "MARCH" both match.
                switch (splitDateValue[1].ToUpper())
                {
                    case "JANUARY":
                        SolvedDate = L.GetString("ALResource", TenantName, "January_Shared", "January");
                        break;
                    case "FEBRUARY":
                        SolvedDate = L.GetString("ALResource", TenantName, "Febuary_Shared", "Febuary");
                        break;
                    case "MARCH":
                        SolvedDate = L.GetString("ALResource", TenantName, "March_Shared", "March");
                        break;
                    case "APRIL":
                        SolvedDate = L.GetString("ALResource", TenantName, "April_Shared", "April");
                        break;
                    case "MAY":
                        SolvedDate = L.GetString("ALResource", TenantName, "May_Shared", "May");
                        break;
                    case "JUNE":
                        SolvedDate = L.GetString("ALResource", TenantName, "June_Shared", "June");
                        break;
                    case "JULY":
                        SolvedDate = L.GetString("ALResource", TenantName, "July_Shared", "July");
                        break;
                    case "AUGUST":
                        SolvedDate = L.GetString("ALResource", TenantName, "August_Shared", "August");
                        break;
                    case "SEPTEMBER":
                        SolvedDate = L.GetString("ALResource", TenantName, "September_Shared", "September");
                        break;
                    case "OCTOBER":
                        SolvedDate = L.GetString("ALResource", TenantName, "October_Shared", "October");
                        break;
                    case "NOVEMBER":
                        SolvedDate = L.GetString("ALResource", TenantName, "November_Shared", "November");
                        break;
                    case "DECEMBER":
                        SolvedDate = L.GetString("ALResource", TenantName, "December_Shared", "December");
                        break;
                }
                // Rebuilds the date with the localized month. If no case matched, SolvedDate is
                // null and formats as empty, leaving two spaces between day and year.
                strLocalizedDate = string.Format("{0} {1} {2}", splitDateValue[0], SolvedDate, splitDateValue[2]);
            }
            else
            {
                // Null or empty input is returned as it came.
                strLocalizedDate = DateValue;
            }
            return strLocalizedDate;
        }

        #endregion
    }
}
