/*
 * Builds configuration readers and XML fragments for the strategic planner: the constructor
 * prepares a web service proxy carrying a session header, and the other methods read solution or
 * form XML through XPath and emit strings. Several methods pass their result back through a ref
 * parameter and return null, so callers must read the ref argument. GetNSearchFilterXML does the
 * most work: it reads the search control's output and data source, matches each filter to its
 * predefined definition, builds a FILTERLIST string and hands it to
 * UpdateFilterXML_AddActivityNoFilters. Exceptions are caught and rethrown.
 */
#region " Namespace "
using System;
using System.Xml;
using System.Text;
using System.Xml.XPath;
using Welbeza.Solutions.Facade.CommonFacade;
using System.Data;
using System.IO;
using Welbeza.WebServices.ALStrategicPlannerWS;
using Welbeza.Solutions.Facade.TMSFacade;
using Welbeza.Solutions.Facade.UGMFacade;
#endregion
namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
	public partial class StrategicPlanner_Helper : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
	{
		#region " Constructor "
		/// <summary>
		/// Builds the request header from the session values and attaches it to a new planner
		/// proxy, so every call made through PlannerServiceObj carries the session, user, tenant
		/// and language.
		/// </summary>
		public StrategicPlanner_Helper(string SessionID, string UserID, string TenantName,
			string CurrentLanguage, string SolutionName)
			: base(SessionID, UserID, TenantName, CurrentLanguage, SolutionName)
		{
			RequestHeader = new ALServiceHeader();
			// Convert.ToUInt64 throws FormatException for non-numeric text such as "abc" and
			// OverflowException for negative or too-large values. A null string gives 0.
			RequestHeader.SessionID = Convert.ToUInt64(SessionID);
			RequestHeader.UserID = Convert.ToUInt64(UserID);
			RequestHeader.TenantName = TenantName;
			RequestHeader.Language = CurrentLanguage;

			// Webservice Obj
			PlannerWSURL = GetWebServiceURL("ALStrategicPlannerWS");

			// If GetWebServiceURL returns null, the proxy keeps whatever URL it was created with.
			PlannerServiceObj = new ALStrategicPlannerWS();

			if (PlannerWSURL != null)
			{
				PlannerServiceObj.Url = PlannerWSURL;
			}

			PlannerServiceObj.ALServiceHeaderValue = RequestHeader;
		}
		#endregion

		#region " Public Functions"

		/// <summary>
		/// Loads the tenant's SolutionConfiguration file from disk on every call, with no caching.
		/// The returned navigator sits at the document root, which is where IsFiscalYrRequired
		/// expects to start its relative path.
		/// </summary>
		public XPathNavigator GetSolutionConfigNav()
		{
			string ConfigXMLPath = null;
			XPathDocument xdocLoadConfig = null;
			XPathNavigator xpNavLoadConfig = null;
			ConfigXMLPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner", "", "SolutionConfiguration");
			xdocLoadConfig = new XPathDocument(ConfigXMLPath);
			xpNavLoadConfig = xdocLoadConfig.CreateNavigator();
			return xpNavLoadConfig;
		}

		/// <summary>
		/// Returns true unless the FISCALYEARREQUIRED node exists and its content is "NO" in any
		/// case. For example, "no" gives false, but "No " with a trailing space gives true because
		/// the text is not trimmed. A missing node also gives true.
		/// </summary>
		public bool IsFiscalYrRequired(XPathNavigator xpNav_SolutionConfig)
		{
			XPathNavigator xpnode = null;
			string strtype = null;
			bool IsFiscalYear = true;
			// The path is relative, so the navigator passed in must be positioned at the root, as
			// GetSolutionConfigNav returns it.
			xpnode = xpNav_SolutionConfig.SelectSingleNode("SolutionConfiguration/FISCALYEARREQUIRED");

			if (xpnode != null)
			{
				strtype = xpnode.InnerXml;
				if (strtype.ToUpper().Equals("NO"))
				{
					IsFiscalYear = false;
				}
			}

			return IsFiscalYear;
		}
		/// <summary>
		/// Get Action Bar XML Path, given the screenname & XML file name.
		/// </summary>
		/// <param name="ScreenName"></param>
		/// <param name="XMLFileName"></param>
		/// <returns></returns>
		public string GetActionBarXMLPath(string ScreenName, string XMLFileName)
		{
			try
			{
				// The module name is fixed to StrategicPlanner; only the screen, tenant and file
				// name vary.
				return ALSolutionCommon.GetActionBarXMLPath(ScreenName, "StrategicPlanner", this.TenantName, XMLFileName);
			}
			catch (Exception e)
			{
				throw e;
			}

		}

		public string GetNamedHierarchyValue(string NamedHierarchyName, string ControlType)
		{
			try
			{
				// This overload is the same as the four-argument overload with both flags set to
				// false.
				return getNamedHierarchyValueHelper(NamedHierarchyName, ControlType, false, false);
			}
			catch (Exception e)
			{
				throw e;
			}
		}
		public string GetNamedHierarchyValue(string NamedHierarchyName, string ControlType, bool IsObsoleteRequired, bool IsOnlyFirstLevel)
		{
			try
			{
				return getNamedHierarchyValueHelper(NamedHierarchyName, ControlType, IsObsoleteRequired, IsOnlyFirstLevel);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		//Appends current date to the xml doc.
		public void AppendCurrentDateNode(ref XmlDocument XMLDoc, ref XmlElement ParentNode)
		{
			// Writes the current local time as six child elements of ParentNode. A child that
			// already exists is overwritten; a missing one is created and appended at the end.
			// Values are not zero-padded and the hour is 0 to 23, so 5 March 09:07:03 gives DAY 5,
			// MONTH 3, HOUR 9, MINUTE 7, SECOND 3.
			DateTime dtcurr;
			XmlElement xmlelement = null;
			XmlElement xmlelement1 = null;
			XmlElement xmlelement2 = null;
			XmlElement xmlelement3 = null;
			XmlElement xmlelement4 = null;
			XmlElement xmlelement5 = null;
			try
			{
				dtcurr = new DateTime();
				// DateTime.Now is read once, so all six fields come from the same instant; reading
				// it per field could mix values across a minute or day boundary.
				dtcurr = DateTime.Now;

				// The relative SelectSingleNode finds only a direct DAY child of ParentNode, not
				// one nested deeper.
				xmlelement = (XmlElement)ParentNode.SelectSingleNode("DAY");
				if (xmlelement == null)
				{
					xmlelement = XMLDoc.CreateElement("DAY");
					ParentNode.AppendChild(xmlelement);
				}
				xmlelement.InnerText = dtcurr.Day.ToString();

				xmlelement1 = (XmlElement)ParentNode.SelectSingleNode("MONTH");
				if (xmlelement1 == null)
				{
					xmlelement1 = XMLDoc.CreateElement("MONTH");
					ParentNode.AppendChild(xmlelement1);
				}
				xmlelement1.InnerText = dtcurr.Month.ToString();

				xmlelement2 = (XmlElement)ParentNode.SelectSingleNode("YEAR");
				if (xmlelement2 == null)
				{
					xmlelement2 = XMLDoc.CreateElement("YEAR");
					ParentNode.AppendChild(xmlelement2);
				}
				xmlelement2.InnerText = dtcurr.Year.ToString();

				xmlelement3 = (XmlElement)ParentNode.SelectSingleNode("HOUR");
				if (xmlelement3 == null)
				{
					xmlelement3 = XMLDoc.CreateElement("HOUR");
					ParentNode.AppendChild(xmlelement3);
				}
				xmlelement3.InnerText = dtcurr.Hour.ToString();

				xmlelement4 = (XmlElement)ParentNode.SelectSingleNode("MINUTE");
				if (xmlelement4 == null)
				{
					xmlelement4 = XMLDoc.CreateElement("MINUTE");
					ParentNode.AppendChild(xmlelement4);
				}
				xmlelement4.InnerText = dtcurr.Minute.ToString();

				xmlelement5 = (XmlElement)ParentNode.SelectSingleNode("SECOND");
				if (xmlelement5 == null)
				{
					xmlelement5 = XMLDoc.CreateElement("SECOND");
					ParentNode.AppendChild(xmlelement5);
				}
				xmlelement5.InnerText = dtcurr.Second.ToString();
			}
			catch (Exception e)
			{
				throw e;
			}
		}
		/// <summary>
		/// Produces a root-less XML fragment in AssociationXML and returns null. A non-empty
		/// FacetList takes priority and the form file is not read. Otherwise the form's related
		/// facets are nested up to three levels, using RELATIONSHIPNAME as each element name.
		/// </summary>
		public string GetAssociationXML(string FacetList, string FormXMLPath, ref string AssociationXML)
		{
			StringBuilder AssociationXML_SB = null;
			string[] FacetListArray;
			XPathDocument XMLDoc;
			XPathNavigator XPathNav;
			XPathNodeIterator xSelectRelFacets = null, ChildXpathnav = null, _xSelectRelFacets = null;
			string _returnStr;
			try
			{
				AssociationXML_SB = new StringBuilder();
				if (!string.IsNullOrEmpty(FacetList))
				{
					// Empty entries are dropped, so "A;;B;" becomes two elements: <A
					// Type='RELATION'/><B Type='RELATION'/>.
					FacetListArray = FacetList.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string _Facet in FacetListArray)
					{
						AssociationXML_SB.AppendFormat("<{0} Type='RELATION'/>", _Facet);
					}
					AssociationXML = AssociationXML_SB.ToString();
				}
				else
				{
					// Here FormXMLPath must be a file path or URI, not XML text.
					XMLDoc = new XPathDocument(FormXMLPath);
					XPathNav = XMLDoc.CreateNavigator();

					xSelectRelFacets = XPathNav.Select("Form/RELATEDFACETS/FACET");
					if (xSelectRelFacets != null)
					{
						while (xSelectRelFacets.MoveNext())
						{
							// The outer element is opened here and closed only after its children
							// are written, so the output nesting mirrors the form's RELATEDFACETS
							// tree.
							AssociationXML_SB.AppendFormat("<{0} Type='RELATION'>", xSelectRelFacets.Current.GetAttribute("RELATIONSHIPNAME", ""));
							_xSelectRelFacets = xSelectRelFacets.Current.Select("RELATEDFACETS/FACET");
							if (_xSelectRelFacets != null && _xSelectRelFacets.Count > 0)
							{
								while (_xSelectRelFacets.MoveNext())
								{
									AssociationXML_SB.AppendFormat("<{0} Type='RELATION'>", _xSelectRelFacets.Current.GetAttribute("RELATIONSHIPNAME", ""));
									ChildXpathnav = _xSelectRelFacets.Current.Select("RELATEDFACETS/FACET");
									if (ChildXpathnav != null && ChildXpathnav.Count > 0)
									{
										while (ChildXpathnav.MoveNext())
										{
											// Third-level facets are written self-closing, and any
											// RELATEDFACETS beneath them are not read.
											AssociationXML_SB.AppendFormat("<{0} Type='RELATION'/>", ChildXpathnav.Current.GetAttribute("RELATIONSHIPNAME", ""));
										}
									}
									AssociationXML_SB.AppendFormat("</{0}>", _xSelectRelFacets.Current.GetAttribute("RELATIONSHIPNAME", ""));
								}
							}
							AssociationXML_SB.AppendFormat("</{0}>", xSelectRelFacets.Current.GetAttribute("RELATIONSHIPNAME", ""));
						}
					}
					// If the form has no RELATEDFACETS/FACET nodes, AssociationXML becomes an
					// empty string.
					AssociationXML = AssociationXML_SB.ToString();
				}

				_returnStr = null;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return _returnStr;
		}

		//Returns "RelationshipList"
		/// <summary>
		/// Returns the list of relationship names present in SolutionConfiguration file for perticular type or level.
		/// </summary>
		/// <param name="SolutionXML"></param>
		/// <param name="EntityType"></param>
		/// <param name="Type"></param>
		/// <param name="Level"></param>
		/// <param name="RelationShipList"></param>
		/// <returns></returns>
		public string GetRelationshipList(string SolutionXML, string EntityType, string Type, string Level, ref string RelationShipList)
		{
			// Writes a semicolon-delimited list into RelationShipList and returns null. The list
			// starts with a fixed entry, then adds common names, names for the given Type, and, if
			// Level is set, names for that level, in that order. For example, common A and B plus
			// type-specific C give ";MARKETINGACTIVITY_FINANCIALSUMMARY;A;B;C;".
			XPathDocument _xpDoc = null;
			XPathNavigator _xpNav = null;
			XPathNavigator _xpNav_RelationshipInfo = null;
			StringBuilder _sbReturn_RelationshipList = null;

			try
			{
				try
				{
					// SolutionXML is first tried as a file path or URI. If that fails, it is
					// parsed as XML text, and only a failure of that second attempt is thrown.
					_xpDoc = new XPathDocument(SolutionXML);
				}
				catch
				{
					try
					{
						_xpDoc = new XPathDocument(new StringReader(SolutionXML));
					}
					catch (Exception ex)
					{
						throw ex;
					}
				}


				_sbReturn_RelationshipList = new StringBuilder();
				//Copies all Financial Summary information while duplicating Marketing Activity.
				_sbReturn_RelationshipList.Append(";MARKETINGACTIVITY_FINANCIALSUMMARY");

				_xpNav = _xpDoc.CreateNavigator();
				// Both the mixed-case and the upper-case root names are accepted. If neither is
				// found, only the fixed first entry and the trailing semicolon are returned.
				_xpNav = _xpNav.SelectSingleNode("//SolutionConfiguration");

				if (_xpNav == null)
				{
					_xpNav = _xpDoc.CreateNavigator().SelectSingleNode("//SOLUTIONCONFIGURATION");
				}

				if (_xpNav != null)
				{
					// The RELATIONSHIPINFO block is chosen by its TYPE attribute matching
					// EntityType; the first match is used.
					_xpNav_RelationshipInfo = _xpNav.SelectSingleNode("RELATIONSHIPINFO[@TYPE=\"" + EntityType + "\"]");
					if (_xpNav_RelationshipInfo != null)
					{
						XPathNodeIterator _xpNI_RelationshipName = null;
						_xpNI_RelationshipName = _xpNav_RelationshipInfo.Select("COMMONINFO/RELATIONSHIPNAME");
						while (_xpNI_RelationshipName.MoveNext())
						{
							_sbReturn_RelationshipList.AppendFormat(";{0}", _xpNI_RelationshipName.Current.InnerXml);
						}
						// The Type literal is built through ALXmlUtil.GetXpathValueString, while
						// EntityType and Level are wrapped in plain double quotes.
						_xpNI_RelationshipName = _xpNav_RelationshipInfo.Select("SPECIFICINFO[@TYPE=" + ALXmlUtil.GetXpathValueString(Type) + "]/RELATIONSHIPNAME");
						while (_xpNI_RelationshipName.MoveNext())
						{
							_sbReturn_RelationshipList.AppendFormat(";{0}", _xpNI_RelationshipName.Current.InnerXml);
						}

						if (!string.IsNullOrEmpty(Level))
						{
							_xpNI_RelationshipName = _xpNav_RelationshipInfo.Select("LEVELWISEINFO/RELATIONSHIPINFO[@LEVEL=\"" + Level + "\"]/RELATIONSHIPNAME");
							while (_xpNI_RelationshipName.MoveNext())
							{
								_sbReturn_RelationshipList.AppendFormat(";{0}", _xpNI_RelationshipName.Current.InnerXml);
							}
						}
					}
				}

				// The closing semicolon means every name, including the last, has a semicolon on
				// each side.
				_sbReturn_RelationshipList.Append(";");
				RelationShipList = _sbReturn_RelationshipList.ToString();
				return null;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Predefined Search: This function convert the SearchResult XML to FilterXML.
		/// </summary>
		/// <param name="SearchControlObj"></param>
		/// <param name="PredefinedFilterID"></param>
		/// <param name="FilterXML"></param>
		/// <returns></returns>
		public string GetNSearchFilterXML(Welbeza.CustomControls.PredefinedSearch SearchControlObj, string PredefinedFilterID, ref string FilterXML)
		{
			XPathDocument inXDoc = null;
			XPathNavigator inXNav = null;
			XPathNodeIterator xnIterator_Level_1 = null;
			XPathNodeIterator xnIterator_FilterValues = null;
			XPathNavigator xnNavigator_FilterValue = null;
			XPathDocument XPreDefinedFilterDoc = null;
			XPathNavigator XPreDefinedFilterNav = null;
			XPathNavigator XNav = null;
			string _controlType = null ;
			StringBuilder _sb_level_0 = null;
			StringBuilder _sb_level_1 = null;
			string _operator = null;
			string _fieldType = null;
			XPathNavigator _selected = null;
			string _sValue = null;
			bool IsFilterToBeAdded = true;
			// This facade is used only to look up named hierarchy paths for ACTIVITYTYPE values.
			MarketingActivityFacade AF = new MarketingActivityFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
			StringBuilder filePath = null;
			XPathDocument XPathDoc = null;
			XPathNavigator XpNav_NestedNH = null;
			XPathNavigator xpNav_filter;
			string _temp;
			string _Path;
			XPathNavigator childFilterNav;
			XPathNavigator childFilterNav2;
			XPathNavigator childFilterNav3;
			XPathNavigator childFilterNav4;
			XPathNavigator childFilterNav5;
			string _returnStr;
			try
			{
				// predef filter XML
				_sb_level_0 = new StringBuilder();
				_sb_level_1 = new StringBuilder();

				try
				{
					// OutPutXML is parsed as text first; if that fails, GetOutPutXML() is called
					// and its result is parsed instead.
					inXDoc = new XPathDocument(new StringReader(SearchControlObj.OutPutXML));
				}
				catch
				{
					inXDoc = new XPathDocument(new StringReader(SearchControlObj.GetOutPutXML()));
				}
				try
				{
					// Here text is tried before path, the reverse of the order GetRelationshipList
					// uses.
					XPreDefinedFilterDoc = new XPathDocument(new StringReader(SearchControlObj.XMLDataSource));
				}
				catch
				{
					XPreDefinedFilterDoc = new XPathDocument(SearchControlObj.XMLDataSource);
				}

				inXNav = inXDoc.CreateNavigator();
				XPreDefinedFilterNav = XPreDefinedFilterDoc.CreateNavigator();
				// If no PredefinedFilter has this ID, the navigator is null. Every filter then
				// lacks operator, UIType, FieldType and SEARCHVALUE metadata and falls into the
				// default case.
				XPreDefinedFilterNav = XPreDefinedFilterNav.SelectSingleNode("//PredefinedSearch/PredefinedFilters/PredefinedFilter[@ID=\"" + PredefinedFilterID + "\"]");

				// Filter Node
				xnIterator_Level_1 = inXNav.Select("//PredefinedSearch/Filter");
				//1)
				_sb_level_0.Append("<FILTERLIST>");
				// Each Filter in the search output becomes at most one FILTER element in the
				// FILTERLIST.
				while (xnIterator_Level_1.MoveNext())
				{
					// These per-filter values are reset on each pass; otherwise a filter without a
					// predefined match would reuse the previous filter's operator, type and nested
					// hierarchy.
					IsFilterToBeAdded = true;
					_sb_level_1.Remove(0, _sb_level_1.Length);
					_controlType = null;
					_operator = null;
					_fieldType = null;
					_sValue = null;
					XpNav_NestedNH = null;
					XNav = null;
					// This iterator is consumed once: fully by the IN branch, or by a single
					// MoveNext in the other branches.
					xnIterator_FilterValues = xnIterator_Level_1.Current.Select("FilterValueList/FilterValue");

					// A filter counts as having a value if its first FilterValue has a child
					// element, or else has non-empty inner text. Otherwise nothing is written for
					// it.
					XNav = xnIterator_Level_1.Current.SelectSingleNode("FilterValueList/FilterValue/*");
					if (XNav == null)
					{
						XNav = xnIterator_Level_1.Current.SelectSingleNode("FilterValueList/FilterValue");
						if (XNav != null)
						{
							if (string.IsNullOrEmpty(XNav.InnerXml))
							{
								XNav = null;
							}
						}
					}

					// ************************************************ 
					//There is no filtervalue selected, filter shouldnot be added.
					//********************************************
					if (XNav != null)
					{
						_sb_level_1.Append("<FILTER>");
						//2)

						_sb_level_1.AppendFormat("<FILTERID>{0}</FILTERID>", xnIterator_Level_1.Current.GetAttribute("FilterID", ""));

						// for FieldName Specific
						if (XPreDefinedFilterNav != null)
						{
							// The search filter is matched to its predefined definition by the
							// Name attribute.
							xpNav_filter = XPreDefinedFilterNav.SelectSingleNode("Filter[@Name=\"" + xnIterator_Level_1.Current.GetAttribute("Name", "") + "\"]");

							if (xpNav_filter != null)
							{
								//2)
								if (!string.IsNullOrEmpty(xpNav_filter.GetAttribute("FIELDNAME", "")))
								{
									_sb_level_1.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", xpNav_filter.GetAttribute("FIELDNAME", ""));
								}
								if (!string.IsNullOrEmpty(xpNav_filter.GetAttribute("RELATIONSHIPNAME", "")))
								{
									_sb_level_1.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", xpNav_filter.GetAttribute("RELATIONSHIPNAME", ""));
								}
								if (!string.IsNullOrEmpty(xpNav_filter.GetAttribute("ISCASESENSITIVE", "")))
								{
									_sb_level_1.AppendFormat("<ISCASESENSITIVE>{0}</ISCASESENSITIVE>", xpNav_filter.GetAttribute("ISCASESENSITIVE", ""));
								}

								_controlType = xpNav_filter.GetAttribute("UIType", "");
								_operator = xpNav_filter.GetAttribute("Operator", "");
								_fieldType = xpNav_filter.GetAttribute("FieldType", "");
								_sValue = xpNav_filter.GetAttribute("SEARCHVALUE", "");

								// For a LISTBOX, only the first Value is checked. If it is "NONE"
								// in any case, the FILTER is still built, but IsFilterToBeAdded
								// stops it from being appended.
								if (!string.IsNullOrEmpty(_controlType) && _controlType.ToUpper().Equals("LISTBOX"))
								{
									_selected = xnIterator_Level_1.Current.SelectSingleNode("FilterValueList/FilterValue/Value");
									if (_selected != null && _selected.InnerXml.ToUpper().Equals("NONE"))
									{
										//Remove the filter if no value is input.
										IsFilterToBeAdded = false;
									}
								}

								if (!string.IsNullOrEmpty(_controlType) && _controlType.ToUpper().Equals("NAMEDHIERARCHY"))
								{
									filePath = new StringBuilder(50);
									// The cached hierarchy file name is built as
									// temp\ObjectName_Name_NamedHierarchyID.xml, for example
									// "...\Task_Region_12.xml". It is loaded only if it exists and
									// is used later to expand child IDs.
									filePath.AppendFormat("{0}\\{1}_{2}_{3}.xml", ALSolutionCommon.GetTempPath(SessionID), xpNav_filter.GetAttribute("ObjectName", ""), xpNav_filter.GetAttribute("Name", ""), xpNav_filter.GetAttribute("NamedHierarchyID", ""));
									if (File.Exists(filePath.ToString()))
									{
										XPathDoc = new XPathDocument(filePath.ToString());
										XpNav_NestedNH = XPathDoc.CreateNavigator();
									}
								}
							}
						}

						// ***********************
						// 1) If Oprator is "IN"
						// ***********************
						if (!string.IsNullOrEmpty(_operator) && _operator.ToUpper().Equals("IN"))
						{
							_sb_level_1.AppendFormat("<OPERATOR>{0}</OPERATOR>", xnIterator_Level_1.Current.GetAttribute("Operator", ""));
							_sb_level_1.Append("<EXPRESSIONVALUE>(");
							while (xnIterator_FilterValues.MoveNext())
							{
								xnNavigator_FilterValue = xnIterator_FilterValues.Current.SelectSingleNode("Value");
								if (xnNavigator_FilterValue != null)
								{
									_temp = xnNavigator_FilterValue.Value;
									// Values are decoded before they are quoted or looked up.
									ALSpecialCharHandling.DecodeSpecialCharacters(ref _temp);
									// CurrentPosition is 1-based, so only the first value is
									// written without a leading comma. Apart from that comma, the
									// first-value branch below mirrors this one.
									if (xnIterator_FilterValues.CurrentPosition != 1)
									{
										// STRING values are single-quoted with apostrophes
										// doubled, so O'Neil becomes 'O''Neil'. For ACTIVITYTYPE,
										// the hierarchy path is used instead of the name when one
										// is found.
										if (!string.IsNullOrEmpty(_fieldType) && _fieldType.ToUpper().Equals("STRING"))
										{
											if (xnIterator_Level_1.Current.GetAttribute("Name", "").ToUpper().Equals("ACTIVITYTYPE"))
											{
												_Path = null;
												string _text = null;
												// _Path goes through getPathForSelectedActivityType
												// and then AF.GetNHPath. Whatever value is left
												// after both calls decides between path and name.
												// The first-value branch calls only GetNHPath.
												getPathForSelectedActivityType(_temp, ref _text, ref _Path);
												AF.GetNHPath("MARKETINGACTIVITYTYPE", ALSpecialCharHandling.TrimAndReplaceSpecialChars(_temp), ref _Path);
												if (!string.IsNullOrEmpty(_Path))
												{
													_sb_level_1.AppendFormat(",'{0}'", ALSpecialCharHandling.TrimAndReplaceSpecialChars(_Path.Replace("'", "''")));
												}
												else
												{
													_sb_level_1.AppendFormat(",'{0}'", ALSpecialCharHandling.TrimAndReplaceSpecialChars(_temp.Replace("'", "''")));
												}
											}
											else
											{
												_sb_level_1.AppendFormat(",'{0}'", ALSpecialCharHandling.TrimAndReplaceSpecialChars(_temp.Replace("'", "''")));
											}
										}
										else if (!string.IsNullOrEmpty(_sValue) && _sValue.ToUpper().Equals("TRUE"))
										{
											if (xnIterator_Level_1.Current.GetAttribute("Name", "").ToUpper().Equals("ACTIVITYTYPE"))
											{
												_Path = null;
												AF.GetNHPath("MARKETINGACTIVITYTYPE", ALSpecialCharHandling.TrimAndReplaceSpecialChars(_temp), ref _Path);
												if (!string.IsNullOrEmpty(_Path))
												{
													_sb_level_1.AppendFormat(",'{0}'", ALSpecialCharHandling.TrimAndReplaceSpecialChars(_Path.Replace("'", "''")));
												}
												else
												{
													_sb_level_1.AppendFormat(",{0}", ALSpecialCharHandling.TrimAndReplaceSpecialChars(_temp.Replace("'", "''")));
												}
											}
											else
											{
												_sb_level_1.AppendFormat(",{0}", ALSpecialCharHandling.TrimAndReplaceSpecialChars(_temp.Replace("'", "''")));
											}
										}
										else
										{
											// In the ID case, children come from ChildValues text
											// if present, otherwise from the cached hierarchy
											// file. For example, IDs 4 and 7, with ChildValues
											// "8,9" under 4, give (4,8,9,7).
											_sb_level_1.AppendFormat(",{0}", xnIterator_FilterValues.Current.GetAttribute("ID", ""));
											childFilterNav = xnIterator_FilterValues.Current.SelectSingleNode("ChildValues");
											if (childFilterNav != null && !string.IsNullOrEmpty(childFilterNav.InnerXml))
											{
												_sb_level_1.AppendFormat(",{0}", childFilterNav.InnerXml);
											}
											else if (XpNav_NestedNH != null)
											{
												AddChildFilterValues(xnIterator_FilterValues.Current.GetAttribute("ID", ""), XpNav_NestedNH, ref _sb_level_1);
											}
										}
									}
									else // First element
									{
										if (!string.IsNullOrEmpty(_fieldType) && _fieldType.ToUpper().Equals("STRING"))
										{
											if (xnIterator_Level_1.Current.GetAttribute("Name", "").ToUpper().Equals("ACTIVITYTYPE"))
											{
												_Path = null;
												AF.GetNHPath("MARKETINGACTIVITYTYPE", ALSpecialCharHandling.TrimAndReplaceSpecialChars(_temp), ref _Path);
												if (!string.IsNullOrEmpty(_Path))
												{
													_sb_level_1.AppendFormat("'{0}'", ALSpecialCharHandling.TrimAndReplaceSpecialChars(_Path.Replace("'", "''")));
												}
												else
												{
													_sb_level_1.AppendFormat("'{0}'", ALSpecialCharHandling.TrimAndReplaceSpecialChars(_temp.Replace("'", "''")));
												}
											}
											else
											{
												_sb_level_1.AppendFormat("'{0}'", ALSpecialCharHandling.TrimAndReplaceSpecialChars(_temp.Replace("'", "''")));
											}
										}
										else if (!string.IsNullOrEmpty(_sValue) && _sValue.ToUpper().Equals("TRUE"))
										{
											if (xnIterator_Level_1.Current.GetAttribute("Name", "").ToUpper().Equals("ACTIVITYTYPE"))
											{
												_Path = null;
												AF.GetNHPath("MARKETINGACTIVITYTYPE", ALSpecialCharHandling.TrimAndReplaceSpecialChars(_temp), ref _Path);
												if (!string.IsNullOrEmpty(_Path))
												{
													_sb_level_1.AppendFormat("'{0}'", ALSpecialCharHandling.TrimAndReplaceSpecialChars(_Path.Replace("'", "''")));
												}
												else
												{
													_sb_level_1.AppendFormat("{0}", ALSpecialCharHandling.TrimAndReplaceSpecialChars(_temp.Replace("'", "''")));
												}
											}
											else
											{
												_sb_level_1.AppendFormat("{0}", ALSpecialCharHandling.TrimAndReplaceSpecialChars(_temp.Replace("'", "''")));
											}
										}
										else
										{
											_sb_level_1.AppendFormat("{0}", xnIterator_FilterValues.Current.GetAttribute("ID", ""));
											childFilterNav2 = xnIterator_FilterValues.Current.SelectSingleNode("ChildValues");
											if (childFilterNav2 != null && !string.IsNullOrEmpty(childFilterNav2.InnerXml))
											{
												_sb_level_1.AppendFormat(",{0}", childFilterNav2.InnerXml);
											}
											else if (XpNav_NestedNH != null)
											{
												AddChildFilterValues(xnIterator_FilterValues.Current.GetAttribute("ID", ""), XpNav_NestedNH, ref _sb_level_1);
											}
										}
									}
								}
							}
							// If no FilterValue has a Value child, the result is an empty "()".
							_sb_level_1.Append(")</EXPRESSIONVALUE>");
							//3)
						}
						else // General Case
						{
							// A missing UIType is mapped to "default" so the switch reaches the
							// default case.
							if (string.IsNullOrEmpty(_controlType))
							{
								_controlType = "default";
							}
							switch (_controlType.ToUpper())
							{
								// Only the first FilterValue is read. StartDate and EndDate give
								// INRANGE with the second VALUE marked Order='2'. EndDate alone
								// gives LESSTHANEQUALTO, StartDate alone gives GREATERTHANEQUALTO,
								// and neither gives a FILTER with no OPERATOR.
								case "DATERANGE":
									{
										if (xnIterator_FilterValues.MoveNext())
										{
											xnNavigator_FilterValue = xnIterator_FilterValues.Current;
											if (xnNavigator_FilterValue != null)
											{
												childFilterNav3 = xnNavigator_FilterValue.SelectSingleNode("StartDate");
												childFilterNav4 = xnNavigator_FilterValue.SelectSingleNode("EndDate");
												if (childFilterNav3 != null && childFilterNav4 != null)
												{
													_sb_level_1.AppendFormat("<OPERATOR>INRANGE</OPERATOR>");
													_sb_level_1.Append("<EXPRESSIONVALUE>");
													// Each StartDate or EndDate node must have Day,
													// Month and Year children; if one is missing,
													// SelectSingleNode returns null and InnerXml throws.
													_sb_level_1.AppendFormat(@"<VALUE>
																					            <DAY>{0}</DAY>
																					            <MONTH>{1}</MONTH>
																					            <YEAR>{2}</YEAR>
																					        </VALUE>", childFilterNav3.SelectSingleNode("Day").InnerXml, childFilterNav3.SelectSingleNode("Month").InnerXml, childFilterNav3.SelectSingleNode("Year").InnerXml);
													_sb_level_1.AppendFormat(@"<VALUE Order='2'>
																					            <DAY>{0}</DAY>
																					            <MONTH>{1}</MONTH>
																					            <YEAR>{2}</YEAR>
																					        </VALUE>", childFilterNav4.SelectSingleNode("Day").InnerXml, childFilterNav4.SelectSingleNode("Month").InnerXml, childFilterNav4.SelectSingleNode("Year").InnerXml);
													_sb_level_1.Append("</EXPRESSIONVALUE>");
												}
												else if (childFilterNav4 != null)
												{
													_sb_level_1.AppendFormat("<OPERATOR>LESSTHANEQUALTO</OPERATOR>");
													_sb_level_1.Append("<EXPRESSIONVALUE>");
													_sb_level_1.AppendFormat(@"<VALUE>
																					            <DAY>{0}</DAY>
																					            <MONTH>{1}</MONTH>
																					            <YEAR>{2}</YEAR>
																					        </VALUE>", childFilterNav4.SelectSingleNode("Day").InnerXml, childFilterNav4.SelectSingleNode("Month").InnerXml, childFilterNav4.SelectSingleNode("Year").InnerXml);
													_sb_level_1.Append("</EXPRESSIONVALUE>");
												}
												else if (childFilterNav3 != null)
												{
													_sb_level_1.AppendFormat("<OPERATOR>GREATERTHANEQUALTO</OPERATOR>");
													_sb_level_1.Append("<EXPRESSIONVALUE>");
													_sb_level_1.AppendFormat(@"<VALUE>
																					            <DAY>{0}</DAY>
																					            <MONTH>{1}</MONTH>
																					            <YEAR>{2}</YEAR>
																					        </VALUE>", childFilterNav3.SelectSingleNode("Day").InnerXml, childFilterNav3.SelectSingleNode("Month").InnerXml, childFilterNav3.SelectSingleNode("Year").InnerXml);
													_sb_level_1.Append("</EXPRESSIONVALUE>");
												}
											}
										}
										break;
									}
								case "DATE":
									{
										if (xnIterator_FilterValues.MoveNext())
										{
											xnNavigator_FilterValue = xnIterator_FilterValues.Current;
											if (xnNavigator_FilterValue != null)
											{
												childFilterNav5 = xnNavigator_FilterValue.SelectSingleNode("Date");
												// Unlike the default case, DATE writes the operator
												// from the predefined filter, not from the search
												// output. The Date node and its Day, Month and Year
												// children must exist.
												_sb_level_1.AppendFormat("<OPERATOR>{0}</OPERATOR>", _operator);
												_sb_level_1.Append("<EXPRESSIONVALUE>");
												_sb_level_1.AppendFormat(@"<VALUE>
																					        <DAY>{0}</DAY>
																					        <MONTH>{1}</MONTH>
																					        <YEAR>{2}</YEAR>
																					    </VALUE>", childFilterNav5.SelectSingleNode("Day").InnerXml, childFilterNav5.SelectSingleNode("Month").InnerXml, childFilterNav5.SelectSingleNode("Year").InnerXml);
												_sb_level_1.Append("</EXPRESSIONVALUE>");
											}
										}
										break;
									}
								default:
									{
										// The operator is written even when there is no
										// FilterValue. The value is the first Value child, or the
										// whole FilterValue text if there is none.
										_sb_level_1.AppendFormat("<OPERATOR>{0}</OPERATOR>", xnIterator_Level_1.Current.GetAttribute("Operator", ""));
										if (xnIterator_FilterValues.MoveNext())
										{
											xnNavigator_FilterValue = xnIterator_FilterValues.Current.SelectSingleNode("Value");
											if (xnNavigator_FilterValue != null)
											{
												_sb_level_1.AppendFormat("<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(xnNavigator_FilterValue.Value));
											}
											else
											{
												_sb_level_1.AppendFormat("<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(xnIterator_FilterValues.Current.Value));
											}
										}
										break;
									}
							}
						}

						_sb_level_1.Append("</FILTER>");
					}

					// A filter skipped for having no value leaves the buffer empty, so appending
					// it here adds nothing.
					if (IsFilterToBeAdded)
					{
						_sb_level_0.Append(_sb_level_1.ToString());
					}
				}
				_sb_level_0.Append("</FILTERLIST>");
				FilterXML = _sb_level_0.ToString();

				//************
				//Adds filter for activity "NF" (No Filters) operator, when no filters are selected at runtime.
				FilterXML = UpdateFilterXML_AddActivityNoFilters(FilterXML);
				//************
				_returnStr = null;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			// The result is only in FilterXML; the return value is null.
			return _returnStr;
		}

		#region Named Hierarchy Methods
		/// <summary>
		/// Name:        GetNamedHierarchyValueByID
		/// Description: This function read values from associated Named Hierarchy XML,  
		/// depending upon the passed Control Type we prepare return XML.
		/// </summary>
		/// <param name="NamedHierarchyID"></param>
		/// <param name="ControlType"></param>
		/// <returns></returns>
		public string GetNamedHierarchyValueByID(string NamedHierarchyID, string ControlType)
		{
			// Fetches the hierarchy's values through NHFacade and returns a root-less fragment.
			// FORM gives
			// <Item><DisplayValue>NAME</DisplayValue><Value>NAMEDHIERARCHYID</Value></Item>, and
			// LIST gives <Item Text="NAME" Value="NAMEDHIERARCHYID"/>. Any other ControlType, or
			// an empty response, gives an empty string.
			try
			{
				StringBuilder _returnStrXML_sb = null;
				string _returnStrXML = null;
				XPathDocument xdocNamedHierarchyXMLDocument = null;
				XPathNavigator xpnavNamedHierarchyXMLDocument = null;
				XPathNodeIterator xpNItrNHValueTasks = null;

				//**************
				//Named Hierarchy functionality related to actions.
				NHFacade _nhFacade = new NHFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
				//**************

				_returnStrXML_sb = new StringBuilder();

				//**************
				//Named Hierarchy functionality related to actions.
				_nhFacade.GetNamedHierarchyValues(NamedHierarchyID, false, ref _returnStrXML);
				if (!string.IsNullOrEmpty(_returnStrXML))
				{
					xdocNamedHierarchyXMLDocument = new XPathDocument(new StringReader(_returnStrXML));
					xpnavNamedHierarchyXMLDocument = xdocNamedHierarchyXMLDocument.CreateNavigator();
					xpNItrNHValueTasks = xpnavNamedHierarchyXMLDocument.Select("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE");
					while (xpNItrNHValueTasks.MoveNext())
					{
						// ControlType is compared inside the loop, so it is read only when at
						// least one value exists. Each value must have both NAME and
						// NAMEDHIERARCHYID children.
						if (ControlType.ToUpper().Equals("FORM"))
						{
							_returnStrXML_sb.Append("<Item>" +
													"<DisplayValue>" + xpNItrNHValueTasks.Current.SelectSingleNode("NAME").InnerXml + "</DisplayValue>" +
													"<Value>" + xpNItrNHValueTasks.Current.SelectSingleNode("NAMEDHIERARCHYID").InnerXml + "</Value>" +
													"</Item>");
						}
						else if (ControlType.ToUpper().Equals("LIST"))
						{
							_returnStrXML_sb.Append("<Item " + "Text=\"" + xpNItrNHValueTasks.Current.SelectSingleNode("NAME").InnerXml + "\" " + "Value=\"" + xpNItrNHValueTasks.Current.SelectSingleNode("NAMEDHIERARCHYID").InnerXml + "\"/>");
						}
					}
				}
				return _returnStrXML_sb.ToString();
				//**************
			}
			catch (Exception e)
			{
				throw e;
			}
		}
		#endregion

		/// <summary>
		/// Works like GetAssociationXML, but writes &lt;RELATIONSHIP NAME="..."/&gt; elements. Form
		/// nesting is left to FormRelationshipNodes, and the root element may have any name because
		/// of the "*" step.
		/// </summary>
		public string GetAssociationXMLEx(string FacetList, string FormXMLPath, ref string AssociationXML)
		{
			StringBuilder AssociationXML_SB = null;
			string[] FacetListArray;
			XPathDocument XPathDoc;
			XPathNavigator xpNavigator;
			XPathNodeIterator oRootXPathFormFacets;
			string _returnStr;
			try
			{
				AssociationXML_SB = new StringBuilder();
				if (!string.IsNullOrEmpty(FacetList))
				{
					FacetListArray = FacetList.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string _Facet in FacetListArray)
					{
						// For example, "A;B" gives <RELATIONSHIP NAME="A"/><RELATIONSHIP
						// NAME="B"/>.
						AssociationXML_SB.AppendFormat("<RELATIONSHIP NAME=\"{0}\"/>", _Facet);
					}
					AssociationXML = AssociationXML_SB.ToString();
				}
				else
				{
					XPathDoc = new XPathDocument(FormXMLPath);
					xpNavigator = XPathDoc.CreateNavigator();
					oRootXPathFormFacets = xpNavigator.Select("*/RELATEDFACETS/FACET");
					if (oRootXPathFormFacets != null)
					{
						FormRelationshipNodes(AssociationXML_SB, oRootXPathFormFacets);
					}
					AssociationXML = AssociationXML_SB.ToString();
				}
				_returnStr = null;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return _returnStr;
		}

		//Changes the Labels based on the Conditions.
		public string ChangeFieldLabels(ref string FormXML, string StringToReplace, string StringToReplaceWith, string[] FieldNames)
		{
			// Replaces a substring in the Label of each named Field and writes the serialized
			// document back into FormXML. If FormXML held a path on entry, it holds XML text
			// afterwards.
			XmlDocument ActionBarXMLDoc = null;
			XmlElement ActionBarXMLElement = null;
			string _returnStr;
			try
			{
				ActionBarXMLDoc = new XmlDocument();
				try
				{
					// FormXML is parsed as text first and loaded as a path only if parsing fails.
					ActionBarXMLDoc.LoadXml(FormXML);
				}
				catch
				{
					try
					{
						ActionBarXMLDoc.Load(FormXML);
					}
					catch (Exception ex)
					{
						throw ex;
					}
				}
				foreach (string FieldName in FieldNames)
				{
					// Only the first matching Field anywhere below the root is changed for each
					// name. For example, Label "Start Date" with "Date" replaced by "Day" becomes
					// "Start Day".
					ActionBarXMLElement = (XmlElement)ActionBarXMLDoc.SelectSingleNode("//*/Field[@Name=\"" + FieldName + "\"]");
					if (ActionBarXMLElement != null)
					{
						// string.Replace throws if StringToReplace is empty or null, but only when
						// a matching field is found.
						ActionBarXMLElement.SetAttribute("Label", ActionBarXMLElement.GetAttribute("Label").Replace(StringToReplace, StringToReplaceWith));
					}
				}
				FormXML = ActionBarXMLDoc.InnerXml;
				_returnStr = null;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return _returnStr;
		}

		//'Send the string of modified forms XML.
		public static void DeleteFileSystemNodes(ref string StringXML)
		{
			try
			{
				// The work is delegated to ALSolutionCommon; this wrapper only rethrows.
				ALSolutionCommon.DeleteFileSystemNodes(ref StringXML);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		public static void DeleteFileSystemNodes(ref XmlDocument XMLDoc)
		{
			try
			{
				ALSolutionCommon.DeleteFileSystemNodes(ref XMLDoc);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Removes the Operation attribute from every FILE element in the file and saves the
		/// document back to the same path. The file is rewritten even when no attribute was
		/// present.
		/// </summary>
		public static void DeleteOperationFromBinder(string FileName)
		{
			XmlDocument _xdocBinder = null;
			XmlNodeList _xdocBinderNodeList = null;

			try
			{
				_xdocBinder = new XmlDocument();
				_xdocBinder.Load(FileName);
				// The "//FILE" search covers the whole document, not only children of the root,
				// and it returns elements only, so the cast to XmlElement in the loop holds.
				_xdocBinderNodeList = _xdocBinder.DocumentElement.SelectNodes("//FILE");
				foreach (XmlElement xfile in _xdocBinderNodeList)
				{
					if (xfile.HasAttribute("Operation"))
					{
						xfile.RemoveAttribute("Operation");
					}
				}
				_xdocBinder.Save(FileName);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#endregion
	}
}
