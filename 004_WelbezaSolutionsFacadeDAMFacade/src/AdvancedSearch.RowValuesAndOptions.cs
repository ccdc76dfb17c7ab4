/*
 * Builds the pieces of one row of an advanced-search form and reads a row's submitted values back.
 * addRow produces the XML column fragment for a fresh row, with placeholder selections and an HTML
 * text box for the value. getAttributeValue pulls a row's entered values out of a field-value XML
 * document according to operator and data type, and can delete a per-row temporary file.
 * getTypeAttributeName turns the TYPECONFIGURATION entry of the shared search state into a list of
 * Item elements, filtered against the tenant's configuration file. getDateMacros and
 * getBooleanOptions render HTML option lists. All of these read shared members of the partial
 * class, such as TenantName, SessionID, UserID and the search state objects.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Configuration;


using Welbeza.Solutions.Facade.TMSFacade;
using System.Xml.XPath;

namespace Welbeza.Solutions.Facade.DAMFacade
{
	public partial class AdvancedSearch : DamFacadeBase
	{
		/// <summary>
		/// Returns Column elements only, with no enclosing row element. For RowNumber 3 the value
		/// box is a div with id SingleTextDiv_3 holding an input named and identified as
		/// SingleText_3.
		/// </summary>
		private string addRow(int RowNumber)
		{
			StringBuilder xmlBuilder = null;
			StringBuilder sourceValueBuilder = null;
			StringBuilder selectText = null;

			selectText = new StringBuilder();
            // The localized Select_Shared text wrapped in three dashes becomes the selected text
            // of the Source, Attribute and Operator columns; their selected values stay empty.
            selectText.AppendFormat("---{0}---", Localization.GetString("ALResource", TenantName, "Select_Shared"));
			xmlBuilder = new StringBuilder();
			sourceValueBuilder = new StringBuilder();

			xmlBuilder.AppendFormat("<Column Name=\"SequenceNo\">{0}</Column>", RowNumber);
			xmlBuilder.AppendFormat("<Column Name=\"Source\" SelectedText=\"{0}\" SelectedValue=\"\"/>",selectText.ToString());
			xmlBuilder.AppendFormat("<Column Name=\"Attribute\" SelectedText=\"{0}\" SelectedValue=\"\">",selectText.ToString());
			// The Attribute column starts with a single item that repeats the placeholder, so its
			// list is never empty.
			xmlBuilder.AppendFormat("<Item Text=\"{0}\" Value=\"\" />",selectText.ToString());
			xmlBuilder.Append("</Column>");
			xmlBuilder.AppendFormat("<Column Name=\"Operator\" SelectedText=\"{0}\" SelectedValue=\"\"/>",selectText.ToString());
			xmlBuilder.Append("<Column Name=\"AttributeValue\">");
			sourceValueBuilder.AppendFormat("<div id=\"SingleTextDiv_{0}\" style=\"display: block;\">", RowNumber);
			sourceValueBuilder.AppendFormat("<input name=\"SingleText_{0}\" type=\"text\" size=\"20\" id=\"SingleText_{0}\" class=\"FormInputArea\"/>", RowNumber);
			sourceValueBuilder.Append("</div>");
			// The HTML snippet goes through TrimAndReplaceSpecialChars before it is placed inside
			// the AttributeValue column, so the input markup is not appended as raw child
			// elements.
			xmlBuilder.Append(ALSolutionCommon.TrimAndReplaceSpecialChars(sourceValueBuilder.ToString()));
			xmlBuilder.Append("</Column>");
			// These columns are written with empty text and value for the new row.
			xmlBuilder.Append("<Column Name=\"AttributeDataType\" SelectedText=\"\" SelectedValue=\"\"/>");
			xmlBuilder.Append("<Column Name=\"ObjectType\" SelectedText=\"\" SelectedValue=\"\"/>");
			xmlBuilder.Append("<Column Name=\"PrimaryKey\" SelectedText=\"\" SelectedValue=\"\"/>");
			xmlBuilder.Append("<Column Name=\"ObjectName\" SelectedText=\"\" SelectedValue=\"\"/>");
			xmlBuilder.Append("<Column Name=\"ParentEntityTypeName\" SelectedText=\"\" SelectedValue=\"\"/>");
			xmlBuilder.Append("<Column Name=\"FieldUIType\" SelectedText=\"\" SelectedValue=\"\"/>");
			return xmlBuilder.ToString();
		}
        
		/// <summary>
		/// Returns the row's combined value and fills the ref outputs Value1, Value2 and
		/// AttrDisplayValue as a side effect. If FieldValueXml is null or empty, or no FIELD
		/// matches the row, it returns null and leaves the ref arguments as they were.
		/// </summary>
		private string getAttributeValue(string AttributeName, string AttributeDataType, string FieldValueXml, int Row, string Operator, ref string Value1, ref string Value2,bool IsNHValue,ref string AttrDisplayValue)
		{
			
			XmlDocument valueXMLDoc = null;
			XmlNode rowFields = null;
			XmlNode Value1Node = null;
			XmlNode Value2Node = null;
			string Value = null;
            string RowSelectionChanged = null;
            StringBuilder FilePath = null;
            XmlNode inputNode = null;
            XmlNode outputNode = null;
            string getLocalizedDateValue = null;
            Localization Loc = null;

			valueXMLDoc = new XmlDocument();
			// Loc is used only to convert numbers shown in display format back to standard form.
			Loc = new Localization(TenantName);
			if( !string.IsNullOrEmpty(FieldValueXml) )
			{
				valueXMLDoc.LoadXml(FieldValueXml);
				// The row is found by its RowNumber attribute; the first FIELD that matches is
				// used.
				rowFields = valueXMLDoc.SelectSingleNode("//FIELD[@RowNumber ='" + Row + "']");
				if(rowFields!= null)
				{
                    if (rowFields.Attributes.GetNamedItem("RowSelectionChanged") != null)
                    {
                        RowSelectionChanged = rowFields.Attributes.GetNamedItem("RowSelectionChanged").Value;
                    }
                    else
                    {
                        // A missing RowSelectionChanged attribute counts as FALSE, so the stored
                        // values are read.
                        RowSelectionChanged = "FALSE";
                    }
                    if (RowSelectionChanged.ToUpper() != "TRUE")
                    {
                        // The checks run in this order: the DATEMACRO operator wins over any data
                        // type, then BOOLEAN, then CURRENCY, and only then does INRANGE matter.
                        if (Operator == "DATEMACRO")
                        {
                            Value1Node = rowFields.SelectSingleNode("descendant::DDFIELDVALUE1");
                            if (Value1Node != null)
                            {
                                Value = Value1Node.InnerText;
                                Value1 = Value1Node.InnerText;
                            }
                        }
                        else if (string.Equals(AttributeDataType, "BOOLEAN", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // IsNHValue picks which element a boolean is read from: NHFIELDVALUE1
                            // when true, DDFIELDVALUE1 when false.
                            if (IsNHValue)
                            {
                                Value1Node = rowFields.SelectSingleNode("descendant::NHFIELDVALUE1");
                            }
                            else
                            {
                                Value1Node = rowFields.SelectSingleNode("descendant::DDFIELDVALUE1");
                            }
                            if (Value1Node != null)
                            {
                                Value = Value1Node.InnerText;
                                Value1 = Value1Node.InnerText;
                            }
                        }
                        else if (string.Equals(AttributeDataType, "CURRENCY", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // For currency, Value1 comes from DDCURRENCYFIELDVALUE1 and the amount
                            // in Value2 comes from EBCURRENCYFIELDVALUE1.
                            Value1Node = rowFields.SelectSingleNode("descendant::DDCURRENCYFIELDVALUE1");
                            if (Value1Node != null)
                            {
                                Value1 = Value1Node.InnerText;
                            }
                            Value2Node = rowFields.SelectSingleNode("descendant::EBCURRENCYFIELDVALUE1");
                            if (Value2Node != null)
                            {
                                Value2 = Value2Node.InnerText;
                                if (!string.IsNullOrEmpty(Value2))
                                {
                                    // Only the amount is normalised, and only when it is not
                                    // empty.
                                    Loc.ConvertDisplayNumberToStdFormat(ref Value2);
                                }
                            }
                            // The two parts are joined with the $AL$ marker. For example, Value1
                            // "X" and Value2 "10" give "X$AL$10". A part that was not found keeps
                            // the value passed in by the caller.
                            Value = Value1 + "$AL$" + Value2;
                        }
                        else if (Operator != "INRANGE")
                        {
                            // DATETIME reads the value and its display form from separate
                            // elements. Other types fall back to NHFIELDVALUE1 when FIELDVALUE1 is
                            // missing, and in that case the same node also supplies the display
                            // value.
                            if (string.Equals(AttributeDataType, "DATETIME", StringComparison.CurrentCultureIgnoreCase))
                            {
                                Value1Node = rowFields.SelectSingleNode("descendant::DFIELDVALUE1");
                                inputNode = rowFields.SelectSingleNode("descendant::DFIELDDISPLAYVALUE1");
                            }
                            else
                            {
                                Value1Node = rowFields.SelectSingleNode("descendant::FIELDVALUE1");
                                if (Value1Node == null)
                                {
                                    Value1Node = rowFields.SelectSingleNode("descendant::NHFIELDVALUE1");
                                    inputNode = rowFields.SelectSingleNode("descendant::NHFIELDVALUE1");
                                }
                            }

                            if (Value1Node != null)
                            {
                                // GetAttribute returns an empty string when the attribute is
                                // absent, which the later case-insensitive comparison treats as
                                // not true.
                                getLocalizedDateValue = ((XmlElement)Value1Node).GetAttribute("getLocalizedDateValue");
                                Value = Value1Node.InnerText;
                                if (!string.IsNullOrEmpty(Value1Node.InnerText))
                                {
                                    // FLOAT and INTEGER values are converted from display format
                                    // before they are stored in Value1.
                                    if (string.Equals(AttributeDataType, "FLOAT", StringComparison.CurrentCultureIgnoreCase) || string.Equals(AttributeDataType, "INTEGER", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        Loc.ConvertDisplayNumberToStdFormat(ref Value);
                                    }
                                }
                                Value1 = Value;
                                // AttrDisplayValue is set only when a display node exists. That
                                // means a DATETIME row, or a row that used the NHFIELDVALUE1
                                // fallback.
                                if (inputNode != null)
                                {
                                    if (string.Compare(getLocalizedDateValue, "true", true) == 0)
                                    {
                                        AttrDisplayValue = GetLocalizedDateValue(inputNode.InnerText);
                                    }
                                    else
                                    {
                                        AttrDisplayValue = inputNode.InnerText;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For INRANGE, the lower bound is read from the ...VALUE2 elements and
                            // the upper bound from the ...VALUE3 elements.
                            if (string.Equals(AttributeDataType, "DATETIME", StringComparison.CurrentCultureIgnoreCase))
                            {
                                Value1Node = rowFields.SelectSingleNode("descendant::DFIELDVALUE2");
                                inputNode = rowFields.SelectSingleNode("descendant::DFIELDDISPLAYVALUE2");
                                if (Value1Node != null)
                                {
                                    getLocalizedDateValue = ((XmlElement)Value1Node).GetAttribute("getLocalizedDateValue");
                                    Value = Value1Node.InnerText;
                                    Value1 = Value1Node.InnerText;
                                    if (inputNode != null)
                                    {
                                        if (string.Compare(getLocalizedDateValue, "true", true) == 0)
                                        {
                                            AttrDisplayValue = GetLocalizedDateValue(inputNode.InnerText);
                                        }
                                        else
                                        {
                                            AttrDisplayValue = inputNode.InnerText;
                                        }
                                    }
                                   // The flag is cleared after the lower bound is read. The upper
                                   // bound then reads its own getLocalizedDateValue attribute
                                   // below.
                                   getLocalizedDateValue = "";
                                }
                                Value2Node = rowFields.SelectSingleNode("descendant::DFIELDVALUE3");
                                outputNode = rowFields.SelectSingleNode("descendant::DFIELDDISPLAYVALUE3");
                            }
                            else
                            {
                                Value1Node = rowFields.SelectSingleNode("descendant::FIELDVALUE2");
                                if (Value1Node != null)
                                {
                                    Value = Value1Node.InnerText;
                                    Value1 = Value1Node.InnerText;
                                }
                                Value2Node = rowFields.SelectSingleNode("descendant::FIELDVALUE3");
                                // Outside DATETIME, the upper-bound node also serves as its
                                // display node.
                                outputNode = rowFields.SelectSingleNode("descendant::FIELDVALUE3");
                            }

                            if (Value2Node != null)
                            {
                                getLocalizedDateValue = ((XmlElement)Value2Node).GetAttribute("getLocalizedDateValue");
                                // The result joins the bounds with " AND ". For example, 5 and 10
                                // give "5 AND 10". If the lower bound was missing, Value is null
                                // and the result starts with " AND ".
                                Value = Value + " AND " + Value2Node.InnerText;
                                Value2 = Value2Node.InnerText;
                                if (outputNode != null)
                                {
                                    if (string.Compare(getLocalizedDateValue, "true", true) == 0)
                                    {
                                        // The display text is appended to whatever
                                        // AttrDisplayValue already holds. For non-date rows that
                                        // is the caller's incoming value, because only the upper
                                        // bound has a display node.
                                        AttrDisplayValue = AttrDisplayValue + " AND " + GetLocalizedDateValue(outputNode.InnerText);
                                    }
                                    else
                                    {
                                        AttrDisplayValue = AttrDisplayValue + " AND " + outputNode.InnerText;
                                    }

                                }
                            }
                        }
                    }
                    else //we need to check if a temp namedheirarchy file for that attribute and row number exists..if yes delete that file
                    {
                        // When the row's selection has changed, no stored value is used and an
                        // empty string is returned instead of null.
                        Value = "";
                        Value1Node = rowFields.SelectSingleNode("descendant::NHFIELDVALUE1");
                        if (Value1Node != null)  //non empty  NH 
                        {
                            FilePath = new StringBuilder();
                            // The file path is built from the session temp path, the user ID, the
                            // attribute name and the row. For attribute A on row 2 it ends in
                            // NamedHeirarchyData\AdvSrch_A_2.xml.
                            FilePath.AppendFormat(@"{0}\{1}\NamedHeirarchyData\AdvSrch_{2}_{3}.xml", ALSolutionCommon.GetTempPath(SessionID), UserID, AttributeName,Row);
                            // The file is deleted only if it exists and IsDeleteExistingNHFile is
                            // false.
                            if((File.Exists(FilePath.ToString()) && !IsDeleteExistingNHFile))
                            {
                                File.Delete(FilePath.ToString());
                            }
                        }
                    }
                    
				}
			}
			return Value;
		}
       
		/// <summary>
		/// Returns Item elements with single-quoted attributes, one per configured type that passes
		/// the filter. The result is an empty string when the state has no TYPECONFIGURATION entry.
		/// </summary>
		private string getTypeAttributeName()
		{
			XmlNode typeConfigurationNode = null;
			XmlNodeList typesNode = null;
			string relationshipName = null;
			string displayName = null;
			string value = null;
			StringBuilder typeDataBuilder = null;
			string parentEntityTypeName = null;
			XPathDocument xpathDoc = null;
			XPathNavigator nav = null;
			string facetStructureInfo = null;
			string relationshipDisplayName = null;
			XPathDocument xpathchildDoc = null;
			XPathNavigator childNav = null;
			XPathNodeIterator fieldNavIterator = null;
			bool showNode = true;

            typeDataBuilder = new StringBuilder();
            // The type list comes from the shared search state and must already be loaded there.
            typeConfigurationNode = AdvSearchStateObject.StateXMLDoc.SelectSingleNode("STATE/DATA[@Name='TYPECONFIGURATION']");

            // The tenant configuration file is optional. Without it nav stays null and no
            // field-level filtering is applied, so every type with a relationship name is listed.
            if (System.IO.File.Exists(ALSolutionCommon.GetInstallationDir() + TenantName + "\\DAM\\Configuration\\XML\\AdvancedSearchConfiguration.xml"))
            {
                xpathDoc = new XPathDocument(ALSolutionCommon.GetInstallationDir() + TenantName + "\\DAM\\Configuration\\XML\\AdvancedSearchConfiguration.xml");
                nav = xpathDoc.CreateNavigator();
            }

			if( typeConfigurationNode != null)
			{
				// The XPath starts with //, so it searches the whole state document and not only
				// this DATA node.
				typesNode = typeConfigurationNode.SelectNodes("//Types/Type");

				foreach( XmlNode node in typesNode)
				{
					// Every type starts out visible. Only the field loop below can hide it.
					showNode = true;
					relationshipDisplayName = ((XmlElement)node).GetAttribute("Value");
					parentEntityTypeName =((XmlElement)node).GetAttribute("ParentEntityTypeName");
					displayName = ((XmlElement)node).GetAttribute("DisplayText");
					relationshipName = ((XmlElement)node).GetAttribute("RelationshipName");
					
					//If Last Node is empty then DOMDocument Fails to Load
					if (relationshipName != "")
					{
						// A type without a parent entity skips the schema lookup and stays
						// visible.
						if (!string.IsNullOrEmpty(parentEntityTypeName))
						{
							// value remembers the last parent entity that was loaded. Consecutive
							// types with the same parent then reuse childNav instead of calling
							// GetAssociatedSchemaByName again.
							if (value != parentEntityTypeName)
							{
								// The returned error text is kept in ErrorXML. The schema XML
								// itself comes back through facetStructureInfo.
								ErrorXML = TMSFacadeObject.GetAssociatedSchemaByName("ENTITY", parentEntityTypeName, "FACET", "DESCENDENT", ref facetStructureInfo);
								
								value = parentEntityTypeName;
								xpathchildDoc = new XPathDocument(new StringReader(facetStructureInfo));
								childNav = xpathchildDoc.CreateNavigator();
							}

							fieldNavIterator = childNav.Select("TYPEINFOCOLLECTION/TYPE[@RelationshipName='" + relationshipDisplayName + "']/FIELDCOLLECTION/FIELD");
							
							while (fieldNavIterator.MoveNext())
							{
								if (nav != null)
								{
									if (nav.Select("TARGETENTITYCOLLECTION/TARGETENTITY[@NAME='" + parentEntityTypeName + "']/RELATEDFACETS/RELATEDFACET[@RELATIONSHIPNAME='" + relationshipDisplayName + "']") != null)
									{
										// Only fields that can be shown are considered: not a
										// primary key, not BINDER, FILE, XML or XMLTEXT, and not
										// HIDDEN in the UI.
										if (fieldNavIterator.Current.SelectSingleNode("ISPRIMARYKEY").Value == "FALSE" && fieldNavIterator.Current.SelectSingleNode("FIELDTYPE").Value != "BINDER" && fieldNavIterator.Current.SelectSingleNode("FIELDTYPE").Value != "FILE" && fieldNavIterator.Current.SelectSingleNode("FIELDTYPE").Value != "XML" && fieldNavIterator.Current.SelectSingleNode("FIELDTYPE").Value != "XMLTEXT" && fieldNavIterator.Current.SelectSingleNode("FIELDUITYPE").Value != "HIDDEN" )
										{
											// The first eligible field that is not in the excluded
											// list makes the type visible and ends the loop. For
											// example, if fields A and B are eligible and only A
											// is excluded, the type is shown. If every eligible
											// field seen is excluded, it is hidden.
											if (nav.SelectSingleNode("TARGETENTITYCOLLECTION/TARGETENTITY[@NAME='" + parentEntityTypeName + "']/RELATEDFACETS/RELATEDFACET[@RELATIONSHIPNAME='" + relationshipDisplayName + "']/EXCLUDEDFIELDCOLLECTION/FIELD[text()='" + fieldNavIterator.Current.SelectSingleNode("FIELDNAME").Value + "']") == null)
											{
												showNode = true;
												break;
											}
											else
												showNode = false;
										}
									}
								}
							}
						}

						// Types that have no eligible fields keep showNode true and are still
						// listed.
						if (showNode)
						{
							// The display text is passed through TrimAndReplaceSpecialChars, while
							// the relationship name is inserted as it stands.
							typeDataBuilder.Append("<Item Text='" + ALCommon.TrimAndReplaceSpecialChars(displayName) + "'");
							typeDataBuilder.Append(" Value='"+ relationshipName+"'/>");
						}
					}
				}
			}
			return typeDataBuilder.ToString();
		}

		/// <summary>
		/// Builds HTML option elements from OperatorsXMLRootNode's DATEMACRO/OPERATORS/OPERATOR
		/// entries. An option whose Name equals SelectedOption is marked selected.
		/// </summary>
		private string getDateMacros(string SelectedOption)
		{
			XmlNode dateMacroNode =null;
			XmlNodeList dateMacroOperatorsList = null;
			StringBuilder xmlBuilder =null;
            String Operator = null, OperatorDispText = null, displayTextID = null;
			
			try
			{
				xmlBuilder = new StringBuilder();
				dateMacroNode = OperatorsXMLRootNode.SelectSingleNode("DATEMACRO");
				dateMacroOperatorsList = dateMacroNode.SelectNodes("OPERATORS/OPERATOR");

				foreach (XmlNode node in dateMacroOperatorsList)
				{
					Operator = node.Attributes.GetNamedItem("Name").Value;
					displayTextID = node.Attributes.GetNamedItem("DisplayTextID").Value;
					//Get Localized Value
					OperatorDispText = Localization.GetString("ALResource", TenantName, displayTextID, node.Attributes.GetNamedItem("DisplayText").Value);
					if (Operator == SelectedOption)
					{
						xmlBuilder.AppendFormat("<option value=\"{0}\" selected=\"true\">{1}</option>", Operator, OperatorDispText);
					}
					else
					{
						xmlBuilder.AppendFormat("<option value=\"{0}\">{1}</option>", Operator, OperatorDispText);
					}
				}
			}
			catch (System.Exception)
			{
			}
			return xmlBuilder.ToString();

		}

		/// <summary>
		/// Returns two options: value 1 with the localized Yes_Shared text and value 0 with the
		/// localized No_Shared text. Despite their names, Operator and OperatorDispText hold these
		/// two labels.
		/// </summary>
		private string getBooleanOptions(string SelectedOption)
		{
			StringBuilder xmlBuilder = null;
			String Operator = null;
			String OperatorDispText = null;
			try
			{
				xmlBuilder = new StringBuilder();
				Operator = Localization.GetString("ALResource", TenantName, "Yes_Shared", "Yes");
                OperatorDispText = Localization.GetString("ALResource", TenantName, "No_Shared", "No");
				// Only the exact strings "1" and "0" select an option. Any other input, null
				// included, leaves both options unselected.
				if (SelectedOption == "1")
				{
					xmlBuilder.AppendFormat("<option value=\"1\" selected=\"selected\">{0}</option>", Operator );

				}
				else
				{
					xmlBuilder.AppendFormat("<option value=\"1\">{0}</option>", Operator);

				}

				if (SelectedOption == "0")
				{
					xmlBuilder.AppendFormat("<option value=\"0\" selected=\"selected\">{0}</option>", OperatorDispText);
				}
				else
				{
					xmlBuilder.AppendFormat("<option value=\"0\">{0}</option>", OperatorDispText);
				}

			}
			catch (System.Exception)
			{ }
			return xmlBuilder.ToString();
		}
	}
}
