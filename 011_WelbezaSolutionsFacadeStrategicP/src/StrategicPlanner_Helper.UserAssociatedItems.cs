/*
 * Builds an XML search request for the item type named by str_SearchItem (COSTCENTER,
 * COSTCATEGORY, VENDORS, BUSINESSUNIT or BUUNIVERSE), sends it through
 * SearchConfiguration.GetHierarchialData, and reshapes the reply XML with XPath into the text the
 * caller gets back. When the business-unit universe is required, the request starts from the
 * current user and asks for the items twice: through the BUUNIVERSE_USER relationship and through
 * the GROUP_MEMBERUSER chain. The parse step therefore drops repeated IDs with AddToList.
 * Otherwise the request targets the item entity directly. Cost centers and cost categories come
 * back as a FilterValueList ending in a fixed None entry, vendors as a VENDORSCOLLECTION, and
 * business units as a comma-separated ID string, while a non-null response from the search makes
 * the method return null.
 */
using System;
using System.Collections;
using System.Linq;
using System.Xml.XPath;
using System.IO;
using System.Text;

using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public partial class StrategicPlanner_Helper : BaseFacade
    {
        /// <summary>
        /// Returns one of three shapes depending on str_SearchItem and the effective
        /// b_BUUniverseRequired, so callers must know which item they asked for before reading the
        /// result. str_SearchItem is compared with case-sensitive ordinal Equals, so it must be
        /// non-null and spelled exactly in upper case. str_FilterXML is pasted verbatim inside a
        /// FILTERLIST element for VENDORS only, so it has to be XML that fits inside that element.
        /// str_SolutionConfigPath is only handed to CheckForCompleteAccess.
        /// </summary>
        public StringBuilder FetchUserAssociatedItems(string str_SearchItem, bool b_BUUniverseRequired, string str_FilterXML, string str_SolutionConfigPath)
        {
            SearchConfiguration objSearchConfiguration = null;
            StringBuilder strSearch = null;
            string str_Response = null;
            string str_Result = null;
            ArrayList items = null;
            bool blnResult;
            XPathDocument document;
            XPathNavigator navigator;
            XPathNodeIterator it;
            StringBuilder sbFilterValueList = null;
            StringBuilder sbVendorCollection = null;
            StringBuilder strEmpID = null;
            // Both access flags start false, so the caller's b_BUUniverseRequired is kept unless
            // CheckForCompleteAccess sets both of them to true through its ref arguments.
            bool bln_HasCompletefullAccess = false;
            bool bln_HasCompletefullBUAccess = false;

            try
            {
                // The builder starts with room for 100 characters and grows as the long XML
                // templates are appended; every request branch below writes into this one builder.
                strSearch = new StringBuilder(100);
                // The search object is created with the same session, user, tenant and language
                // values that are also written into each request's SESSIONINFO element.
                objSearchConfiguration = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                // Runs before any XML is built because the two flags it fills decide which request
                // shape is produced.
                CheckForCompleteAccess(str_SolutionConfigPath, base.UserID, ref bln_HasCompletefullAccess, ref bln_HasCompletefullBUAccess);
                // Check whether the user has complete full access in which case the search need not get all the
                // people just those which match the filter criteria only.

                if (bln_HasCompletefullAccess)
                {
                    // Only when both the complete-access flag and the complete-BU-access flag are
                    // true is the BU restriction lifted; complete access alone leaves
                    // b_BUUniverseRequired as the caller passed it.
                    if (bln_HasCompletefullBUAccess)
                    {
                        // Overwriting the parameter changes both the request built below and the
                        // parse branch chosen later, since both test b_BUUniverseRequired again.
                        b_BUUniverseRequired = false;
                    }

                }

                // BU-universe request: the target is the USER entity filtered to the caller's own
                // USERID, and the wanted items are requested as relationships hanging off that
                // user rather than as the target entity itself.
                if (b_BUUniverseRequired)
                {
                    // This opening fragment leaves the BUUNIVERSE_USER RELATIONSHIP element open;
                    // the per-item fragments below are nested inside it, and the fragment appended
                    // after them closes it. Placeholder {2} (base.UserID) is used twice: in
                    // SESSIONINFO and as the USERID filter value.
                    strSearch.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>USER</TARGETOBJECT>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                                    <TARGETENTITY>
                                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
				                                                    <FIELDNAME>USERID</FIELDNAME>
				                                                    <ALIAS>USERID</ALIAS>
			                                                    </EXPRESSION>
                                                            </SELECTLIST>
                                                            <FILTERLIST>
                                                                <FILTER>
                                                                    <FILTERID>1</FILTERID>
                                                                    <EXPRESSION>USERID</EXPRESSION>
                                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                                    <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
                                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                </FILTER>
                                                            </FILTERLIST>
                                                            <RELATIONSHIP NAME='BUUNIVERSE_USER'>",
                                                                        base.CurrentLanguage, base.TenantName, base.UserID, base.SessionID);
                    // BUUNIVERSE and BUSINESSUNIT add a select list directly on the universe
                    // relationship, while the other items add a nested relationship instead. An
                    // item matching none of the five names adds nothing here, leaving the
                    // relationship with no selection.
                    if (str_SearchItem.Equals("BUUNIVERSE"))
                    {
                        // AppendFormat is called with no format arguments, so this template must
                        // contain no literal braces or a FormatException is raised.
                        strSearch.AppendFormat(@"<SELECTLIST>
			                                                       <EXPRESSION>
                                                                		<FIELDNAME>USERID</FIELDNAME>
                                                                		<ALIAS>USERID</ALIAS>
                                                                    </EXPRESSION>
                                                                </SELECTLIST>");
                    }
                    else if (str_SearchItem.Equals("BUSINESSUNIT"))
                    {
                        // Selects only BUSINESSUNITID, which is the single field the BUSINESSUNIT
                        // parse branch reads.
                        strSearch.AppendFormat(@"<SELECTLIST>
			                                                        <EXPRESSION>
				                                                        <FIELDNAME>BUSINESSUNITID</FIELDNAME>
				                                                        <ALIAS>BUSINESSUNITID</ALIAS>
			                                                        </EXPRESSION>			                                            
		                                                        </SELECTLIST>");
                    }
                    // A separate if rather than else if; since the item names are distinct
                    // strings, at most one of these blocks matches for a given str_SearchItem.
                    if (str_SearchItem.Equals("COSTCENTER"))
                    {
                        // Nests BUSINESSUNIT_COSTCENTERS under the universe relationship and asks
                        // for ID and NAME sorted ascending by NAME; the parse step reads exactly
                        // these two fields from COSTCENTERS nodes below BUSINESSUNIT_COSTCENTERS.
                        strSearch.Append(@"<RELATIONSHIP NAME='BUSINESSUNIT_COSTCENTERS'>
                                                                                                                <SELECTLIST>
			                                                                                                        <EXPRESSION>
				                                                                                                        <FIELDNAME>COSTCENTERSID</FIELDNAME>
				                                                                                                        <ALIAS>COSTCENTERSID</ALIAS>
			                                                                                                        </EXPRESSION>
                                                                                                                    <EXPRESSION>
				                                                                                                        <FIELDNAME>NAME</FIELDNAME>
				                                                                                                        <ALIAS>NAME</ALIAS>
			                                                                                                        </EXPRESSION>		                                            
		                                                                                                        </SELECTLIST>
                                                                                                                <SORTLIST>
                                                                                                                    <SORTEXPRESSION>
                                                                                                                        <SORTSEQUENCE>1</SORTSEQUENCE>
                                                                                                                        <SORTORDER>ASC</SORTORDER>
                                                                                                                        <COLUMNNAME>NAME</COLUMNNAME>
                                                                                                                    </SORTEXPRESSION>
                                                                                                                </SORTLIST> 
                                                                                                            </RELATIONSHIP>");
                    }
                    // Same shape as the cost-center block, for BUSINESSUNIT_COSTCATEGORY; Append
                    // is used, so any braces in the text would be written as they are.
                    if (str_SearchItem.Equals("COSTCATEGORY"))
                    {
                        strSearch.Append(@"<RELATIONSHIP NAME='BUSINESSUNIT_COSTCATEGORY'>
                                                                                                        <SELECTLIST>
			                                                                                                <EXPRESSION>
				                                                                                                <FIELDNAME>COSTCATEGORYID</FIELDNAME>
				                                                                                                <ALIAS>COSTCATEGORYID</ALIAS>
			                                                                                                </EXPRESSION>
                                                                                                            <EXPRESSION>
				                                                                                                <FIELDNAME>NAME</FIELDNAME>
				                                                                                                <ALIAS>NAME</ALIAS>
			                                                                                                </EXPRESSION>		                                            
		                                                                                                </SELECTLIST>
                                                                                                        <SORTLIST>
                                                                                                            <SORTEXPRESSION>
                                                                                                                <SORTSEQUENCE>1</SORTSEQUENCE>
                                                                                                                <SORTORDER>ASC</SORTORDER>
                                                                                                                <COLUMNNAME>NAME</COLUMNNAME>
                                                                                                            </SORTEXPRESSION>
                                                                                                        </SORTLIST> 
                                                                                                    </RELATIONSHIP>");
                    }
                    if (str_SearchItem.Equals("VENDORS"))
                    {
                        // Only the vendor fragment carries the caller's filter: str_FilterXML
                        // becomes the content of its FILTERLIST, so the vendor list can be
                        // narrowed by the caller while cost centers and cost categories are not.
                        strSearch.AppendFormat(@"<RELATIONSHIP NAME='BUSINESSUNIT_VENDORS'>
                                                                                                      <SELECTLIST>
                                                                                                        <EXPRESSION>
                                                                                                           <FIELDNAME>NAME</FIELDNAME>
                                                                                                           <ALIAS>NAME</ALIAS>
                                                                                                        </EXPRESSION>
                                                                                                        <EXPRESSION>
                                                                                                            <FIELDNAME>DESCRIPTION</FIELDNAME>
                                                                                                            <ALIAS>DESCRIPTION</ALIAS>
                                                                                                        </EXPRESSION>
                                                                                                        <EXPRESSION>
                                                                                                            <FIELDNAME>VENDORTYPE</FIELDNAME>
                                                                                                            <ALIAS>VENDORTYPE</ALIAS>
                                                                                                        </EXPRESSION>
                                                                                                        <EXPRESSION>
                                                                                                            <FIELDNAME>ISOBSOLETE</FIELDNAME>
                                                                                                            <ALIAS>ISOBSOLETE</ALIAS>
                                                                                                        </EXPRESSION>
                                                                                                      </SELECTLIST>
                                                                                                      <SORTLIST>
                                                                                                        <SORTEXPRESSION>
                                                                                                            <SORTSEQUENCE>1</SORTSEQUENCE>
                                                                                                            <SORTORDER>ASC</SORTORDER>
                                                                                                            <COLUMNNAME>NAME</COLUMNNAME>
                                                                                                         </SORTEXPRESSION>
                                                                                                       </SORTLIST>
                                                                                                       <FILTERLIST>{0}</FILTERLIST>
                                                                                                   </RELATIONSHIP>", str_FilterXML);
                    }

                    // Closes BUUNIVERSE_USER and opens a second chain, GROUP_MEMBERUSER filtered
                    // to ISDELETED equal to 0 and then BUUNIVERSE_GROUP. The item fragments below
                    // repeat under this chain, so an item reachable both ways appears twice in the
                    // reply, which is why the parse step de-duplicates.
                    strSearch.Append(@"</RELATIONSHIP>
                                                    <RELATIONSHIP NAME='GROUP_MEMBERUSER'>
                                                        <FILTERLIST>
                                                            <FILTER>
                                                                <FILTERID>1</FILTERID>
                                                                <EXPRESSION>ISDELETED</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                        <RELATIONSHIP NAME='BUUNIVERSE_GROUP'>");
                    // Mirrors the selection made on the user chain, except that BUUNIVERSE selects
                    // GROUPID here instead of USERID.
                    if (str_SearchItem.Equals("BUUNIVERSE"))
                    {
                        strSearch.AppendFormat(@"<SELECTLIST>
                                                                			   <EXPRESSION>
                                                                				<FIELDNAME>GROUPID</FIELDNAME>
                                                                				<ALIAS>GROUPID</ALIAS>
                                                                            </EXPRESSION>    				                                            
                                                                		   </SELECTLIST>");
                    }
                    else if (str_SearchItem.Equals("BUSINESSUNIT"))
                    {
                        strSearch.Append(@"<SELECTLIST>
                                                                                <EXPRESSION>
                                                                                    <FIELDNAME>BUSINESSUNITID</FIELDNAME>
                                                                                    <ALIAS>BUSINESSUNITID</ALIAS>
                                                                                </EXPRESSION>			                                            
                                                                             </SELECTLIST>");
                    }
                    // The cost-center, cost-category and vendor fragments from here on are the
                    // same text as under the user chain, so a change to the fields or sort in one
                    // copy has to be made in the other to keep both parts of the reply alike.
                    if (str_SearchItem.Equals("COSTCENTER"))
                    {
                        strSearch.Append(@"<RELATIONSHIP NAME='BUSINESSUNIT_COSTCENTERS'>
                                                                                                                <SELECTLIST>
			                                                                                                        <EXPRESSION>
				                                                                                                        <FIELDNAME>COSTCENTERSID</FIELDNAME>
				                                                                                                        <ALIAS>COSTCENTERSID</ALIAS>
			                                                                                                        </EXPRESSION>
                                                                                                                    <EXPRESSION>
				                                                                                                        <FIELDNAME>NAME</FIELDNAME>
				                                                                                                        <ALIAS>NAME</ALIAS>
			                                                                                                        </EXPRESSION>		                                            
		                                                                                                        </SELECTLIST>
                                                                                                                <SORTLIST>
                                                                                                                    <SORTEXPRESSION>
                                                                                                                        <SORTSEQUENCE>1</SORTSEQUENCE>
                                                                                                                        <SORTORDER>ASC</SORTORDER>
                                                                                                                        <COLUMNNAME>NAME</COLUMNNAME>
                                                                                                                    </SORTEXPRESSION>
                                                                                                                </SORTLIST> 
                                                                                                            </RELATIONSHIP>");
                    }
                    if (str_SearchItem.Equals("COSTCATEGORY"))
                    {
                        strSearch.Append(@"<RELATIONSHIP NAME='BUSINESSUNIT_COSTCATEGORY'>
                                                                                                        <SELECTLIST>
			                                                                                                <EXPRESSION>
				                                                                                                <FIELDNAME>COSTCATEGORYID</FIELDNAME>
				                                                                                                <ALIAS>COSTCATEGORYID</ALIAS>
			                                                                                                </EXPRESSION>
                                                                                                            <EXPRESSION>
				                                                                                                <FIELDNAME>NAME</FIELDNAME>
				                                                                                                <ALIAS>NAME</ALIAS>
			                                                                                                </EXPRESSION>		                                            
		                                                                                                </SELECTLIST> 
                                                                                                         <SORTLIST>
                                                                                                            <SORTEXPRESSION>
                                                                                                                <SORTSEQUENCE>1</SORTSEQUENCE>
                                                                                                                <SORTORDER>ASC</SORTORDER>
                                                                                                                <COLUMNNAME>NAME</COLUMNNAME>
                                                                                                            </SORTEXPRESSION>
                                                                                                        </SORTLIST>
                                                                                                    </RELATIONSHIP>");
                    }
                    // The same str_FilterXML goes into this second FILTERLIST, so in BU mode the
                    // filter fragment is written into the request twice.
                    if (str_SearchItem.Equals("VENDORS"))
                    {
                        strSearch.AppendFormat(@"<RELATIONSHIP NAME='BUSINESSUNIT_VENDORS'>
                                                                                                    <SELECTLIST>
                                                                                                        <EXPRESSION>
                                                                                                           <FIELDNAME>NAME</FIELDNAME>
                                                                                                           <ALIAS>NAME</ALIAS>
                                                                                                        </EXPRESSION>
                                                                                                        <EXPRESSION>
                                                                                                            <FIELDNAME>DESCRIPTION</FIELDNAME>
                                                                                                            <ALIAS>DESCRIPTION</ALIAS>
                                                                                                        </EXPRESSION>
                                                                                                        <EXPRESSION>
                                                                                                            <FIELDNAME>VENDORTYPE</FIELDNAME>
                                                                                                            <ALIAS>VENDORTYPE</ALIAS>
                                                                                                        </EXPRESSION>
                                                                                                        <EXPRESSION>
                                                                                                            <FIELDNAME>ISOBSOLETE</FIELDNAME>
                                                                                                            <ALIAS>ISOBSOLETE</ALIAS>
                                                                                                        </EXPRESSION>
                                                                                                    </SELECTLIST>
                                                                                                    <SORTLIST>
                                                                                                        <SORTEXPRESSION>
                                                                                                            <SORTSEQUENCE>1</SORTSEQUENCE>
                                                                                                            <SORTORDER>ASC</SORTORDER>
                                                                                                            <COLUMNNAME>NAME</COLUMNNAME>
                                                                                                         </SORTEXPRESSION>
                                                                                                     </SORTLIST>
                                                                                                    <FILTERLIST>{0}</FILTERLIST>
                                                                                                  </RELATIONSHIP>", str_FilterXML);
                    }
                    // Closes BUUNIVERSE_GROUP, then GROUP_MEMBERUSER, then the target entity and
                    // the search; the two RELATIONSHIP closings match the two left open by the
                    // preceding fragment.
                    strSearch.Append(@"</RELATIONSHIP>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                            </SEARCH>");
                }
                else if (str_SearchItem.Equals("COSTCENTER"))
                {
                    // Without the BU restriction the item entity is searched directly: COSTCENTERS
                    // with its ID and NAME, with no relationship, sort or filter list written into
                    // the request.
                    strSearch.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>COSTCENTERS</TARGETOBJECT>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                                    <TARGETENTITY>
                                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
				                                                <FIELDNAME>COSTCENTERSID</FIELDNAME>
				                                                <ALIAS>COSTCENTERSID</ALIAS>
			                                                </EXPRESSION>
                                                            <EXPRESSION>
				                                                <FIELDNAME>NAME</FIELDNAME>
				                                                <ALIAS>NAME</ALIAS>
			                                                </EXPRESSION>
                                                        </SELECTLIST>
                                                     </TARGETENTITY>
                                                  </SEARCH>",
                                                         base.CurrentLanguage, base.TenantName, base.UserID, base.SessionID);
                }
                else if (str_SearchItem.Equals("COSTCATEGORY"))
                {
                    // Same direct search for COSTCATEGORY; its reply is parsed below from
                    // COSTCATEGORY nodes under a COSTCATEGORYCOLLECTION element.
                    strSearch.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>COSTCATEGORY</TARGETOBJECT>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                                    <TARGETENTITY>
                                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
				                                                <FIELDNAME>COSTCATEGORYID</FIELDNAME>
				                                                <ALIAS>COSTCATEGORYID</ALIAS>
			                                                </EXPRESSION>
                                                            <EXPRESSION>
				                                                <FIELDNAME>NAME</FIELDNAME>
				                                                <ALIAS>NAME</ALIAS>
			                                                </EXPRESSION>
                                                        </SELECTLIST>
                                                     </TARGETENTITY>
                                                  </SEARCH>",
                                                         base.CurrentLanguage, base.TenantName, base.UserID, base.SessionID);
                }
                else if (str_SearchItem.Equals("VENDORS"))
                {
                    // Direct vendor search sorted ascending by NAME; here str_FilterXML is format
                    // argument {4}, the fifth argument, and fills the only FILTERLIST in the
                    // request.
                    strSearch.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>VENDORS</TARGETOBJECT>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                                    <TARGETENTITY>
                                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                            <SELECTLIST>
                                                                  <EXPRESSION>
                                                                     <FIELDNAME>NAME</FIELDNAME>
                                                                     <ALIAS>NAME</ALIAS>
                                                                  </EXPRESSION>
                                                                  <EXPRESSION>
                                                                      <FIELDNAME>DESCRIPTION</FIELDNAME>
                                                                      <ALIAS>DESCRIPTION</ALIAS>
                                                                  </EXPRESSION>
                                                                  <EXPRESSION>
                                                                      <FIELDNAME>VENDORTYPE</FIELDNAME>
                                                                      <ALIAS>VENDORTYPE</ALIAS>
                                                                  </EXPRESSION>
                                                                  <EXPRESSION>
                                                                      <FIELDNAME>ISOBSOLETE</FIELDNAME>
                                                                      <ALIAS>ISOBSOLETE</ALIAS>
                                                                  </EXPRESSION>
                                                                </SELECTLIST>
                                                                <SORTLIST>
                                                                  <SORTEXPRESSION>
                                                                      <SORTSEQUENCE>1</SORTSEQUENCE>
                                                                      <SORTORDER>ASC</SORTORDER>
                                                                      <COLUMNNAME>NAME</COLUMNNAME>
                                                                   </SORTEXPRESSION>
                                                                 </SORTLIST>
                                                                 <FILTERLIST>{4}</FILTERLIST>
                                                        </TARGETENTITY>
                                                  </SEARCH>",
                                                         base.CurrentLanguage, base.TenantName, base.UserID, base.SessionID, str_FilterXML);
                }
                else if (str_SearchItem.Equals("BUSINESSUNIT"))
                {
                    // Direct business-unit search selecting ID and NAME, of which only
                    // BUSINESSUNITID is read later. A str_SearchItem of BUUNIVERSE, or any other
                    // name, matches no branch in this chain and leaves strSearch empty.
                    strSearch.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>BUSINESSUNIT</TARGETOBJECT>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                                    <TARGETENTITY>
                                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
				                                                    <FIELDNAME>BUSINESSUNITID</FIELDNAME>
				                                                    <ALIAS>BUSINESSUNITID</ALIAS>
			                                                    </EXPRESSION>
                                                                <EXPRESSION>
				                                                    <FIELDNAME>NAME</FIELDNAME>
				                                                    <ALIAS>NAME</ALIAS>
			                                                    </EXPRESSION>
                                                            </SELECTLIST>
                                                </TARGETENTITY>
                                            </SEARCH>",
                                          base.CurrentLanguage, base.TenantName, base.UserID, base.SessionID);
                }

                // The request text is sent and the reply XML comes back through the ref argument
                // str_Result. Only a null return value leads to parsing; any other return skips
                // it, and the method then returns null because sbFilterValueList is never created.
                str_Response = objSearchConfiguration.GetHierarchialData(strSearch.ToString(), ref str_Result);
                if (str_Response == null)
                {
                    // Loads the reply into a read-only XPath document; reply text that is not
                    // well-formed XML throws here and reaches the catch below.
                    document = new XPathDocument(new StringReader(str_Result));
                    navigator = document.CreateNavigator();
                    // The FilterValueList output is started before the branch is known; the vendor
                    // and business-unit branches return their own builders instead and leave this
                    // one unused.
                    sbFilterValueList = new StringBuilder(100);
                    sbFilterValueList.Append("<FilterValueList>");
                    // Tests b_BUUniverseRequired after the access override, so the parse branch
                    // chosen matches the request shape that was built above.
                    if (b_BUUniverseRequired)
                    {
                        if (str_SearchItem.Equals("COSTCENTER"))
                        {
                            // The leading // matches COSTCENTERS under any BUSINESSUNIT in the
                            // reply, so items from the user chain and the group chain are walked
                            // together in document order.
                            it = navigator.Select("//BUSINESSUNIT/BUSINESSUNIT_COSTCENTERS/COSTCENTERS");
                            // A fresh list for this walk; it records every ID already written so
                            // AddToList can drop repeats.
                            items = new ArrayList();
                            while (it.MoveNext())
                            {
                                // Nodes without a COSTCENTERSID child are skipped; NAME is not
                                // checked, so a node with an ID but no NAME throws a
                                // NullReferenceException at the .Value read.
                                if (it.Current.SelectSingleNode("COSTCENTERSID") != null)
                                {
                                    // Only the first occurrence of an ID is written. For example,
                                    // IDs 7, 9, 7 arriving from the two chains produce two
                                    // FilterValue entries, 7 and 9, in that order.
                                    blnResult = AddToList(items, it.Current.SelectSingleNode("COSTCENTERSID").InnerXml);
                                    if (blnResult)
                                    {
                                        // Value is the raw InnerXml of the ID node, while the
                                        // display text is passed through
                                        // TrimAndReplaceSpecialChars before being placed in
                                        // DisplayValue.
                                        sbFilterValueList.AppendFormat("<FilterValue><Value>{0}</Value><DisplayValue>{1}</DisplayValue></FilterValue>",
                                                                            it.Current.SelectSingleNode("COSTCENTERSID").InnerXml,
                                                                            Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(it.Current.SelectSingleNode("NAME").Value));
                                    }
                                }
                            }

                        }
                        else if (str_SearchItem.Equals("COSTCATEGORY"))
                        {
                            // Same walk as for cost centers, over COSTCATEGORY nodes under
                            // BUSINESSUNIT_COSTCATEGORY, with the same ID presence check and
                            // de-duplication.
                            it = navigator.Select("//BUSINESSUNIT/BUSINESSUNIT_COSTCATEGORY/COSTCATEGORY");
                            items = new ArrayList();
                            while (it.MoveNext())
                            {
                                if (it.Current.SelectSingleNode("COSTCATEGORYID") != null)
                                {
                                    blnResult = AddToList(items, it.Current.SelectSingleNode("COSTCATEGORYID").InnerXml);
                                    if (blnResult)
                                    {
                                        sbFilterValueList.AppendFormat("<FilterValue><Value>{0}</Value><DisplayValue>{1}</DisplayValue></FilterValue>",
                                                                            it.Current.SelectSingleNode("COSTCATEGORYID").InnerXml,
                                                                            Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(it.Current.SelectSingleNode("NAME").Value));
                                    }
                                }
                            }
                        }
                        else if (str_SearchItem.Equals("VENDORS"))
                        {
                            // Vendors are not returned as a FilterValueList: a VENDORSCOLLECTION
                            // with five fields per vendor is built and returned directly, so no
                            // None entry is added.
                            sbVendorCollection = new StringBuilder(50);
                            sbVendorCollection.Append("<VENDORSCOLLECTION>");
                            it = navigator.Select("//BUSINESSUNIT/BUSINESSUNIT_VENDORS/VENDORS");
                            items = new ArrayList();
                            while (it.MoveNext())
                            {
                                // Skips vendor nodes that lack VENDORSID; the four other fields
                                // are read without a check, so each must be present on every kept
                                // node or the read throws.
                                if (it.Current.SelectSingleNode("VENDORSID") != null)
                                {
                                    blnResult = AddToList(items, it.Current.SelectSingleNode("VENDORSID").InnerXml);
                                    if (blnResult)
                                    {
                                        // VENDORSID goes in as raw InnerXml and the other four
                                        // fields as values cleaned by TrimAndReplaceSpecialChars,
                                        // in the order VENDORSID, NAME, DESCRIPTION, VENDORTYPE,
                                        // ISOBSOLETE.
                                        sbVendorCollection.AppendFormat("<VENDORS><VENDORSID>{0}</VENDORSID><NAME>{1}</NAME><DESCRIPTION>{2}</DESCRIPTION><VENDORTYPE>{3}</VENDORTYPE><ISOBSOLETE>{4}</ISOBSOLETE></VENDORS>",
                                                                                                    it.Current.SelectSingleNode("VENDORSID").InnerXml,
                                                                                                    Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(it.Current.SelectSingleNode("NAME").Value),
                                                                                                    Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(it.Current.SelectSingleNode("DESCRIPTION").Value),
                                                                                                    Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(it.Current.SelectSingleNode("VENDORTYPE").Value),
                                                                                                    Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(it.Current.SelectSingleNode("ISOBSOLETE").Value));
                                    }
                                }
                            }
                            sbVendorCollection.Append("</VENDORSCOLLECTION>");
                            // Early return: the FilterValueList started above is dropped.
                            return sbVendorCollection;
                        }
                        else if (str_SearchItem.Equals("BUSINESSUNIT"))
                        {
                            // Business units are returned as plain text, a comma-separated list of
                            // IDs, not as XML.
                            strEmpID = new StringBuilder(50);
                            // //BUSINESSUNIT matches business-unit nodes at any depth in the
                            // reply, so both relationship chains contribute.
                            it = navigator.Select("//BUSINESSUNIT");
                            items = new ArrayList();
                            while (it.MoveNext())
                            {
                                if (it.Current.SelectSingleNode("BUSINESSUNITID") != null)
                                {
                                    blnResult = AddToList(items, it.Current.SelectSingleNode("BUSINESSUNITID").InnerXml);
                                    if (blnResult)
                                    {
                                        // CurrentPosition is 1-based and counts every node the
                                        // iterator has passed, including skipped ones. With IDs
                                        // 10, 12, 10 at positions 1, 2, 3 the result is 10,12; if
                                        // position 1 has no ID and position 2 holds 12, the text
                                        // begins with a comma, giving ,12.
                                        if (it.CurrentPosition == 1)
                                        {
                                            strEmpID.AppendFormat("{0}", it.Current.SelectSingleNode("BUSINESSUNITID").InnerXml);
                                        }
                                        else
                                        {
                                            strEmpID.AppendFormat(",{0}", it.Current.SelectSingleNode("BUSINESSUNITID").InnerXml);
                                        }
                                    }
                                }
                            }
                            // Returns the ID list; if no node had a BUSINESSUNITID the builder is
                            // empty.
                            return strEmpID;
                        }

                    }
                    else if (str_SearchItem.Equals("COSTCENTER") && !b_BUUniverseRequired)
                    {
                        // Direct-search reply: cost centers sit under a COSTCENTERSCOLLECTION
                        // element and are written in reply order, with no de-duplication on this
                        // path.
                        it = navigator.Select("//COSTCENTERSCOLLECTION/COSTCENTERS");
                        while (it.MoveNext())
                        {
                            // No presence check here: a COSTCENTERS node missing COSTCENTERSID or
                            // NAME throws a NullReferenceException, which the catch rethrows.
                            sbFilterValueList.AppendFormat("<FilterValue><Value>{0}</Value><DisplayValue>{1}</DisplayValue></FilterValue>",
                                                                it.Current.SelectSingleNode("COSTCENTERSID").InnerXml,
                                                                      Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(it.Current.SelectSingleNode("NAME").Value));
                        }

                    }
                    else if (str_SearchItem.Equals("COSTCATEGORY") && !b_BUUniverseRequired)
                    {
                        // Same pattern for COSTCATEGORY nodes under COSTCATEGORYCOLLECTION, again
                        // without a presence check or de-duplication.
                        it = navigator.Select("//COSTCATEGORYCOLLECTION/COSTCATEGORY");
                        while (it.MoveNext())
                        {
                            sbFilterValueList.AppendFormat("<FilterValue><Value>{0}</Value><DisplayValue>{1}</DisplayValue></FilterValue>",
                                                                it.Current.SelectSingleNode("COSTCATEGORYID").InnerXml,
                                                                Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(it.Current.SelectSingleNode("NAME").Value));
                        }
                    }
                    else if (str_SearchItem.Equals("VENDORS"))
                    {
                        // The direct vendor reply is copied into a VENDORSCOLLECTION in reply
                        // order with no de-duplication; the same five fields as in BU mode are
                        // written.
                        sbVendorCollection = new StringBuilder(50);
                        sbVendorCollection.Append("<VENDORSCOLLECTION>");
                        it = navigator.Select("//VENDORSCOLLECTION/VENDORS");
                        while (it.MoveNext())
                        {
                            // Every field is read without a null check, so each VENDORS node must
                            // carry all five children.
                            sbVendorCollection.AppendFormat("<VENDORS><VENDORSID>{0}</VENDORSID><NAME>{1}</NAME><DESCRIPTION>{2}</DESCRIPTION><VENDORTYPE>{3}</VENDORTYPE><ISOBSOLETE>{4}</ISOBSOLETE></VENDORS>",
                                                                                                    it.Current.SelectSingleNode("VENDORSID").InnerXml,
                                                                                                    Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(it.Current.SelectSingleNode("NAME").Value),
                                                                                                    Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(it.Current.SelectSingleNode("DESCRIPTION").Value),
                                                                                                    Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(it.Current.SelectSingleNode("VENDORTYPE").Value),
                                                                                                    Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(it.Current.SelectSingleNode("ISOBSOLETE").Value));
                        }
                        sbVendorCollection.Append("</VENDORSCOLLECTION>");
                        return sbVendorCollection;
                    }
                    else if (str_SearchItem.Equals("BUSINESSUNIT"))
                    {
                        // Unlike the other direct branches, business units are still de-duplicated
                        // through AddToList and joined with commas exactly as in BU mode.
                        strEmpID = new StringBuilder(50);
                        it = navigator.Select("//BUSINESSUNIT");
                        items = new ArrayList();
                        while (it.MoveNext())
                        {
                            if (it.Current.SelectSingleNode("BUSINESSUNITID") != null)
                            {
                                blnResult = AddToList(items, it.Current.SelectSingleNode("BUSINESSUNITID").InnerXml);
                                if (blnResult)
                                {
                                    // Same position rule as the BU branch: the iterator's first
                                    // node gets no leading comma, and every later kept node gets
                                    // one.
                                    if (it.CurrentPosition == 1)
                                    {
                                        strEmpID.AppendFormat("{0}", it.Current.SelectSingleNode("BUSINESSUNITID").InnerXml);
                                    }
                                    else
                                    {
                                        strEmpID.AppendFormat(",{0}", it.Current.SelectSingleNode("BUSINESSUNITID").InnerXml);
                                    }
                                }
                            }
                        }
                        // Returns the comma list; the FilterValueList started above is abandoned.
                        return strEmpID;

                    }
                    // Every FilterValueList that reaches this line ends with a fixed entry whose
                    // Value and DisplayValue are both None, marked IsSelected TRUE, with a
                    // constant DisplayTextID. It is appended after the item entries, so it is
                    // always last; for BUUNIVERSE no parse branch matches, so the list holds just
                    // this entry.
                    sbFilterValueList.AppendFormat("<FilterValue IsSelected='TRUE' DisplayTextID='{0}'><Value>{1}</Value><DisplayValue>{2}</DisplayValue></FilterValue>", "NH_82301443563766_95085821348211", "None", "None");
                    // Closes the list; only the cost-center, cost-category and unmatched-item
                    // paths get here.
                    sbFilterValueList.Append("</FilterValueList>");
                }
                // Null when the search returned a non-null response, otherwise the completed
                // FilterValueList.
                return sbFilterValueList;

            }
            catch (Exception ex)
            {
                // Rethrows the caught exception object; because it uses throw ex rather than a
                // bare throw, the stack trace is reset to start at this line.
                throw ex;
            }
        }

        /// <summary>
        /// Appends Value to list unless an equal string is already there, and reports whether it
        /// appended, so callers write an item only on its first appearance.
        /// </summary>
        private static bool AddToList(ArrayList list, string Value)
        {
            // ArrayList.Contains compares with Equals, which for strings is case-sensitive value
            // equality, and scans the whole list; n distinct items cost about n²/2 comparisons in
            // total, e.g. roughly 5000 for 100 items.
            if (list.Contains(Value) == false)
            {   /* redundancy check added */
                list.Add(Value);
                return true;
            }
            // false means a duplicate: the list is unchanged and the caller writes nothing for
            // this node.
            return false;
        }
    }
}
