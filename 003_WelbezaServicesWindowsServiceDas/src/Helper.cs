/*
 * Deduplicates and reorders XML node lists into new NodeList containers, turns dates held as
 * DAY/MONTH/YEAR child elements into DateTime values or culture-formatted text, and formats
 * numbers and currencies with the per-user settings read through the context's Cachemanger.
 * PrepareNavigationDetails turns a grid column's configuration into href or onclick markup by
 * calling PrepareJavaScriptParameters, PrepareURL or PrepareChannelParameters, and each of those
 * reads values from a search record through SearchObjectElement. GetPeriodwiseQuarterDefinitions
 * and GetALENTCONFIGInformation build search XML, run it through GetHierarchialData and reshape
 * the result. The class has no fields, so the methods share no state and work only on their
 * arguments; several of them write into the XML or channel objects they are given.
 */
using System;
using System.Web;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web.UI.WebControls;
using System.Globalization;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Xml.XPath;
using System.IO;
using Welbeza.Services.Engines;
using System.Linq;
using System.Diagnostics;
using System.Web.UI;

namespace Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators
{
    public class Helper
    {
        /// <summary>
        /// Returns one node per distinct value, ordered by that value, as new Node elements whose
        /// inner XML is copied from the first node that had the value. DATETIME keys on the text
        /// that GetFormatedDate builds from DAY, MONTH and YEAR, so nodes with the same date
        /// collapse even if their other children differ. Every other type keys on the raw inner
        /// XML. Example: inner XML values B, A, B give two Node elements, A then B.
        /// </summary>
        public static XmlNodeList GetDistinctNodes(XmlDocument InputDocument, string NodeXPath, string DataType)
        {
            // The container is created by InputDocument but never inserted into it, so the
            // document itself is unchanged and the returned list hangs off this detached element.
            XmlNode DistinctNodesDoc = InputDocument.CreateElement("NodeList");
            XmlNodeList Nodes = InputDocument.SelectNodes(NodeXPath);
            
            // SortedList keeps its keys ordered with the default comparer, so the output follows
            // the string order of the keys, not the input order. Its indexer yields null for a
            // missing key, which is how both loops tell whether a value was seen before.
            SortedList DistinctNodes = new SortedList();
            string DateWithoutDayname = null;
            string DateInWords = null;

            //if DateTime type, then when populating DOM, each rec must have YMD in DOM, so that sorting happens properly, and then sending the right value to tree thru browser strips the YMD and then the proper value goes to grid column
            switch (DataType)
            {
                // Every node here goes through GetFormatedDate, so each node with child nodes must
                // carry numeric DAY, MONTH and YEAR children. A node with no children gets the key
                // "Null", and all such nodes merge into one entry.
                case "DATETIME":

                    foreach (XmlNode ItemNode in Nodes)
                    {
                        GetFormatedDate(ItemNode, out DateInWords, out DateWithoutDayname);

                        if (DistinctNodes[DateWithoutDayname] == null)
                            DistinctNodes.Add(DateWithoutDayname, ItemNode);
                    }

                break;

                default:

                    foreach (XmlNode ItemNode in Nodes)
                    {
                       // InnerXml is compared exactly, so values that differ in whitespace, case
                       // or markup count as distinct.
                       if (DistinctNodes[ItemNode.InnerXml] == null)
                            DistinctNodes.Add(ItemNode.InnerXml, ItemNode);
                    }

                break;
            }
            
            // GetByIndex walks the sorted order, so the Node elements come out sorted by key, and
            // the first node seen for each key supplies the copied content.
            for(int Index=0; Index < DistinctNodes.Count; Index++)
            {
                XmlNode NodeNew = InputDocument.CreateElement("Node");
               
                // Only the inner XML is copied, so the attributes of the chosen node are not
                // carried over to the new Node element.
                NodeNew.InnerXml = ((XmlNode)DistinctNodes.GetByIndex(Index)).InnerXml;
                
                DistinctNodesDoc.AppendChild(NodeNew);
            }
         
            // Selecting the Node children of the detached container is what turns the built
            // elements into an XmlNodeList for the caller.
            XmlNodeList ResultOne = DistinctNodesDoc.SelectNodes("Node");
           
            return ResultOne;
                     
        } 
         
        /// <summary>
        /// Reorders nodes by their InnerText and returns deep copies imported into a new
        /// XmlDocument, leaving the input nodes untouched. Duplicates are kept, because a repeated
        /// text gets the node's position appended to make the key unique. Example: texts B, A, B at
        /// positions 0, 1, 2 give keys B, A, B2, so the output order is A, B, then the second B.
        /// </summary>
        public static XmlNodeList GetSortedNodeList(XmlNodeList XmlNodeListToSort)
        {
            XmlDocument ResultDocument = new XmlDocument();
            XmlNode ResultNode = ResultDocument.CreateElement("NodeList");
            SortedList NodeSortedList = new SortedList();
            int DuplicateCount = 0;

            foreach (XmlNode TreeNode in XmlNodeListToSort)
            {
                // Keys compare as strings, so numeric texts sort character by character: "10"
                // comes before "9".
                if (NodeSortedList[TreeNode.InnerText] == null)
                    NodeSortedList.Add(TreeNode.InnerText, TreeNode);
                else
                    NodeSortedList.Add(TreeNode.InnerText + DuplicateCount.ToString(), TreeNode);

                // The counter advances for every node, not only for duplicates, so the suffix
                // equals the node's zero-based position in the input list.
                DuplicateCount += 1;
            }
            
            for(int Index=0; Index < NodeSortedList.Count; Index++)
            {
                // ImportNode with deep set to true copies each node and its subtree into
                // ResultDocument. Appending the original node would throw, because it belongs to
                // another document.
                ResultNode.AppendChild(ResultDocument.ImportNode((XmlNode)NodeSortedList.GetByIndex(Index), true));
            }
         
            // "*" selects every element child of the container, and those are exactly the imported
            // nodes in sorted order.
            XmlNodeList ResultXmlNodeList = ResultNode.SelectNodes("*");

            return ResultXmlNodeList;
        }

        /// <summary>
        /// Orders nodes numerically by an attribute and returns imported copies; nodes that share a
        /// value land in one bucket and keep their input order inside it. A null or empty attribute
        /// name, or an empty input list, returns the input list itself rather than a copy.
        /// </summary>
        public static XmlNodeList GetSortedNodeListByAttribute(XmlNodeList XmlNodeListToSort, string Attribute) 
        {
            XmlDocument ResultDocument = null;
            XmlNode ResultNode = null;
            XmlNode SingleNode = null;
            SortedList<decimal,List<XmlNode>> NodeSortedList = new SortedList<decimal,List<XmlNode>>();
            int DuplicateCount = 0;
           
            // Without an attribute name there is nothing to sort by, so the input list is passed
            // back unchanged at the end.
            if (!string.IsNullOrEmpty(Attribute))
            {
                ResultDocument = new XmlDocument();
                ResultNode = ResultDocument.CreateElement("NodeList");

                for(int Index = 0; Index < XmlNodeListToSort.Count; Index++)
                {
                    // Only a present, non-empty attribute value is parsed. Convert.ToDecimal uses
                    // the current culture and throws FormatException for text that is not a
                    // number, which aborts the whole sort.
                    if (XmlNodeListToSort[Index].Attributes[Attribute] != null && !string.IsNullOrEmpty(XmlNodeListToSort[Index].Attributes[Attribute].Value))
                    {
                        // The key is converted three times from the same attribute text, so any
                        // change to the conversion must stay identical in all three places or the
                        // bucket lookup will miss.
                        if (!NodeSortedList.ContainsKey(Convert.ToDecimal(((XmlElement)XmlNodeListToSort[Index]).GetAttribute(Attribute))))
                            NodeSortedList.Add(Convert.ToDecimal(((XmlElement)XmlNodeListToSort[Index]).GetAttribute(Attribute)), new List<XmlNode>());
                        NodeSortedList[Convert.ToDecimal(((XmlElement)XmlNodeListToSort[Index]).GetAttribute(Attribute))].Add(XmlNodeListToSort[Index]);
                    }
                    else
                    {
                        // Nodes without the attribute get the key 1000 plus their position. That
                        // places them after any attribute value below 1000 and keeps them in input
                        // order. Example: an unattributed node at position 3 gets key 1003, and a
                        // node whose attribute reads 1003 lands in the same bucket, ordered by
                        // input position.
                        if (!NodeSortedList.ContainsKey(Convert.ToDecimal(1000 + DuplicateCount)))
                            NodeSortedList.Add(Convert.ToDecimal(1000 + DuplicateCount), new List<XmlNode>());
                        NodeSortedList[Convert.ToDecimal(1000 + DuplicateCount)].Add(XmlNodeListToSort[Index]);
                    }

                    DuplicateCount += 1;
                }
                // Every input node goes into some bucket, so the count is zero only when the input
                // list had no nodes; in that case the input list is returned instead of an empty
                // copy.
                if (NodeSortedList.Count > 0)
                {
                    foreach(List<XmlNode> KeyNodes in NodeSortedList.Values)
                    {
                        foreach(XmlNode KeyNode in KeyNodes)
                        {
                            SingleNode = KeyNode;
                            if(SingleNode!=null)
                                ResultNode.AppendChild(ResultDocument.ImportNode(SingleNode, true));
                        }
                    }
                }
                else
                    return XmlNodeListToSort;

                return ResultNode.SelectNodes("*");
            }
            return XmlNodeListToSort;
        }

        /// <summary>
        /// function used to sort the list by a required element
        /// </summary>
        /// <param name="XmlNodeListToSort"></param>
        /// <param name="ElementName"></param>
        /// <returns></returns>
        public static XmlNodeList GetSortedNodeListByElement(XmlNodeList XmlNodeListToSort, string ElementName)
        {
            // Works like GetSortedNodeList but keys on the InnerText of the first child matching
            // ElementName. Every node must have that child, because otherwise SelectSingleNode
            // returns null and reading InnerText throws NullReferenceException.
            XmlDocument ResultDocument = new XmlDocument();
            XmlNode ResultNode = ResultDocument.CreateElement("NodeList");
            SortedList NodeSortedList = new SortedList();
            int DuplicateCount = 0;

            foreach (XmlNode TreeNode in XmlNodeListToSort)
            {
                if (NodeSortedList[TreeNode.SelectSingleNode(ElementName).InnerText] == null)
                    NodeSortedList.Add(TreeNode.SelectSingleNode(ElementName).InnerText, TreeNode);
                else
                    NodeSortedList.Add(TreeNode.SelectSingleNode(ElementName).InnerText + DuplicateCount.ToString(), TreeNode);

                // As in GetSortedNodeList, the suffix for a repeated key is the node's input
                // position: element texts X, X give keys X and X1.
                DuplicateCount += 1;
            }

            for (int Index = 0; Index < NodeSortedList.Count; Index++)
            {
                ResultNode.AppendChild(ResultDocument.ImportNode((XmlNode)NodeSortedList.GetByIndex(Index), true));
            }

            XmlNodeList ResultXmlNodeList = ResultNode.SelectNodes("*");

            return ResultXmlNodeList;
        }
      
        /// <summary>
        /// Fills DateInWords and YearMonthDay from the DAY, MONTH and YEAR children. A node without
        /// child nodes leaves them as the empty string and the text "Null". A missing child throws
        /// NullReferenceException, and non-numeric text or an impossible date such as month 13
        /// throws from Convert.ToInt32 or the DateTime constructor.
        /// </summary>
        public static void GetFormatedDate(XmlNode OMDataNode, out string DateInWords, out string YearMonthDay)
        {
            DateInWords = "";
            // GetDistinctNodes uses this literal as its key for empty nodes, so every child-less
            // node maps to the same key.
            YearMonthDay = "Null";
            
            if (OMDataNode.HasChildNodes)
            {
                DateTime Result;

                int DayValue = Convert.ToInt32(OMDataNode.SelectSingleNode("DAY").InnerText);
                int MonthValue = Convert.ToInt32(OMDataNode.SelectSingleNode("MONTH").InnerText);
                int YearValue = Convert.ToInt32(OMDataNode.SelectSingleNode("YEAR").InnerText);

                Result = new DateTime(YearValue, MonthValue, DayValue);

                // GetDateTimeFormats returns the patterns of the current thread culture, so the
                // text picked here by position depends on that culture. Commas in it are turned
                // into spaces.
                DateInWords = Result.GetDateTimeFormats()[10].Replace(',',' ');
                YearMonthDay = Result.GetDateTimeFormats()[5];
                            
            }
        }

        /// <summary>
        /// To get the formatted date and date time as per the user control panel language and user control panel date format
        /// </summary>
        /// <param name="OMDataNode"></param>
        /// <returns></returns>
        public static void GetFormatedDate(ref ChannelContextData ThreadContextData, XmlNode OMDataNode, out string FormatedDate, out string FormatedDateTime)
        {
            FormatedDate = null;
            FormatedDateTime = null;

            string Date_Format = null;
            string DateTime_Format = null;
            
            short Ret = 0;
            
            short Ret1 = 0;
            
            string Tenant = null;
            string Language = null;
            CultureInfo SpecificCultureInfo = null;
            string TenantFormatFolder = null;
            
            string Date_DateFormat = null;
            string Date_MonthFormat = null;
            string Date_YearFormat = null;
            string Date_HourFormat = "0";
            string Date_MinuteFormat = "0";
            string Date_SecondFormat = "0";

            // The call fills Date_Format and DateTime_Format from the cached settings. The
            // formatting below is driven by the tenant's format folder and the culture for the
            // user's language.
            ThreadContextData.Cachemanger.GetDateFormatting(ref ThreadContextData.InputData.Standardparameters, out Date_Format, out DateTime_Format);

            Tenant = ThreadContextData.InputData.Standardparameters.TenantName;

            Language = ThreadContextData.InputData.Standardparameters.Language;

            // The culture name comes from Localization.GetCultureName for the language and tenant,
            // and new CultureInfo throws CultureNotFoundException if that name is not a known
            // culture.
            SpecificCultureInfo = new System.Globalization.CultureInfo(Localization.GetCultureName(Language, Tenant));

            TenantFormatFolder = ALCommon.GetFormatDetails(Tenant, out Ret1);

            // DAY, MONTH and YEAR are required and are passed on as text; a missing one throws
            // NullReferenceException here, before any formatting happens.
            Date_DateFormat = OMDataNode.SelectSingleNode("DAY").InnerText;
            Date_MonthFormat = OMDataNode.SelectSingleNode("MONTH").InnerText;
            Date_YearFormat = OMDataNode.SelectSingleNode("YEAR").InnerText;

            // The time parts are optional and stay as the text "0" when their child element is
            // missing.
            if (OMDataNode.SelectSingleNode("HOUR") != null)
                Date_HourFormat = OMDataNode.SelectSingleNode("HOUR").InnerText;

            if (OMDataNode.SelectSingleNode("MINUTE") != null)
                Date_MinuteFormat = OMDataNode.SelectSingleNode("MINUTE").InnerText;

            if (OMDataNode.SelectSingleNode("SECOND") != null)
                Date_SecondFormat = OMDataNode.SelectSingleNode("SECOND").InnerText;

            // Both outputs are computed from the same parts, format folder and culture.
            // PreapareChannelMessage shows the second one, the date-time text.
            FormatedDate = ALCommon.FormatDateField(TenantFormatFolder, Date_DateFormat, Date_MonthFormat, Date_YearFormat, SpecificCultureInfo);

            FormatedDateTime = ALCommon.FormatDateTimeField(TenantFormatFolder, Date_DateFormat, Date_MonthFormat, Date_YearFormat, Date_HourFormat, Date_MinuteFormat, Date_SecondFormat, SpecificCultureInfo, null);
        }

        /// <summary>
        /// Prepare teh culture sensitive date using the column and node
        /// </summary>
        /// <param name="OMDataNode"></param>
        /// <returns></returns>
        /// <remarks>
        /// This method should be called only to compare dates 
        /// and the prepared DateTime should not be given for UI output
        /// </remarks>
        public static DateTime PrepareDate(XmlNode OMDataNode)
        {
            int DayValue;
            int MonthValue;
            int YearValue;
            // The hour defaults to 12 rather than 0 when there is no HOUR child, while minute and
            // second default to 0. Two date-only nodes therefore compare by day alone, but a
            // date-only node compared with a timed one on the same day is treated as noon.
            int HourValue = 12;
            int MinuteValue = 0;
            int SecondValue = 0;

            DayValue = Convert.ToInt32(OMDataNode.SelectSingleNode("DAY").InnerText);
            MonthValue = Convert.ToInt32(OMDataNode.SelectSingleNode("MONTH").InnerText);
            YearValue = Convert.ToInt32(OMDataNode.SelectSingleNode("YEAR").InnerText);

            if (OMDataNode.SelectSingleNode("HOUR") != null)
                HourValue = Convert.ToInt32(OMDataNode.SelectSingleNode("HOUR").InnerText);

            if (OMDataNode.SelectSingleNode("MINUTE") != null)
                MinuteValue = Convert.ToInt32(OMDataNode.SelectSingleNode("MINUTE").InnerText);

            if (OMDataNode.SelectSingleNode("SECOND") != null)
                SecondValue = Convert.ToInt32(OMDataNode.SelectSingleNode("SECOND").InnerText);

            // The DateTime constructor throws ArgumentOutOfRangeException for an impossible
            // combination, such as day 31 in month 4 or hour 24.
            return new DateTime(YearValue, MonthValue, DayValue, HourValue, MinuteValue, SecondValue);
            
        }

        /// <summary>
        /// Formats Amount as a grouped number using the user's currency settings laid over the
        /// current culture, prefixed by the currency text when one is given. Example, assuming the
        /// culture groups by three: Amount "1234.5" with digits "2", decimal separator "," and
        /// group separator "." gives "1.234,50", and with Currency "EUR" it gives "EUR 1.234,50".
        /// </summary>
        public static string GetFormattedCurrency(ref ChannelContextData ThreadContextData, string Currency, string Amount)
        {
            
            bool ShowCurrency = false;
            string DecimalDigits = null;
            string DecimalSeparator = null; 
            string GroupSeparator = null;
            
            CultureInfo specificCultureInfo;

            // The settings arrive as strings. DecimalDigits must parse as an integer, and a null
            // or non-numeric value throws at Convert.ToInt32 below.
            ThreadContextData.Cachemanger.GetCurrencyFormatting(ref ThreadContextData.InputData.Standardparameters, out ShowCurrency, out DecimalDigits,
                                                            out DecimalSeparator, out GroupSeparator);
            
            string CurrentCulture = ALCommon.GetCurrentCulture();

            // A new CultureInfo is built on every call, so the overrides below affect only this
            // formatting and not the culture objects shared by the process.
            specificCultureInfo = new CultureInfo(CurrentCulture);
            
            // The "N" format takes its default precision from NumberDecimalDigits, so these three
            // overrides decide the digits and separators, while group sizes and the negative
            // pattern still come from the culture.
            specificCultureInfo.NumberFormat.NumberDecimalDigits = Convert.ToInt32(DecimalDigits);
            
            specificCultureInfo.NumberFormat.NumberDecimalSeparator = DecimalSeparator;

            specificCultureInfo.NumberFormat.NumberGroupSeparator = GroupSeparator;

            if (ShowCurrency)
            {
                
                if (Currency != null)
                    return Currency +" "+ Convert.ToDouble(Amount).ToString("N", specificCultureInfo);
                else
                {
                    return Convert.ToDouble(Amount).ToString("N", specificCultureInfo);
                }
            }
            else
            {
                if (Currency != null)
                    return Currency + " " + Convert.ToDouble(Amount).ToString("N", specificCultureInfo);
                else
                    return Convert.ToDouble(Amount).ToString("N", specificCultureInfo);
            }

            
        }

        /// <summary>
        /// Get the float value formatting as per the user control panel decimal digits , decimal separator and group separator.
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string GetFormattedFloat(ref ChannelContextData ThreadContextData, string Value)
        {

            string DecimalDigits=null;
            string DecimalSeparator=null;
            string GroupSeparator=null;

            // Reads the float settings rather than the currency ones, but otherwise applies the
            // same culture override as GetFormattedCurrency.
            ThreadContextData.Cachemanger.GetFloatFormatting(ref ThreadContextData.InputData.Standardparameters, out DecimalDigits, out DecimalSeparator, out GroupSeparator);

            string CurrentCulture = ALCommon.GetCurrentCulture();

            CultureInfo specificCultureInfo = new CultureInfo(CurrentCulture);

            specificCultureInfo.NumberFormat.NumberDecimalDigits = Convert.ToInt32(DecimalDigits);

            specificCultureInfo.NumberFormat.NumberDecimalSeparator = DecimalSeparator;

            specificCultureInfo.NumberFormat.NumberGroupSeparator = GroupSeparator;

            // Parsing goes through double, so values with more than about 15 significant digits
            // lose precision; GetFormattedNumericField parses as decimal instead.
            return Convert.ToDouble(Value).ToString("N", specificCultureInfo);

        }

        /// <summary>
        /// Get the numeric value formatting as per the user control panel decimal digits , decimal separator and group separator.
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string GetFormattedNumericField(ref ChannelContextData ThreadContextData, string Value)
        {

            string DecimalDigits = null;
            string DecimalSeparator = null;
            string GroupSeparator = null;

            // Reads the numeric settings, which are stored separately from the float settings read
            // by GetFormattedFloat.
            ThreadContextData.Cachemanger.GetNumericFormatting(ref ThreadContextData.InputData.Standardparameters, out DecimalDigits, out DecimalSeparator, out GroupSeparator);

            string CurrentCulture = ALCommon.GetCurrentCulture();

            CultureInfo specificCultureInfo = new CultureInfo(CurrentCulture);

            specificCultureInfo.NumberFormat.NumberDecimalDigits = Convert.ToInt32(DecimalDigits);

            specificCultureInfo.NumberFormat.NumberDecimalSeparator = DecimalSeparator;

            specificCultureInfo.NumberFormat.NumberGroupSeparator = GroupSeparator;

            // Convert.ToDecimal keeps up to 28 or 29 significant digits but, like the double
            // paths, parses with the thread culture. With DecimalDigits "0" the fraction is
            // rounded away in the output.
            return Convert.ToDecimal(Value).ToString("N", specificCultureInfo);

        }


        /// <summary>
        /// Used in places where actually XML string is embedded into XSL (insted of sending as parameter). To avoid problems
        /// with javascripts and wrongly formed XML (sending " or something else inside path selection etc.)
        /// when using string values to be embedded into XML or used as Attribute (in XPATH, IDs) use this method
        /// </summary>
        /// <param name="InputString"></param>
        /// <returns></returns>
        public static string GetXpathValueString(string InputString)
        {
            // The escaping rules live in ALXmlUtil.GetXpathValueString; this method only forwards
            // to it.
            return ALXmlUtil.GetXpathValueString(InputString);
        }

        /// <summary>
        /// Method to Encode the given string to Html Compatiable. The string is HTML encoded and
        /// each newline is converted to "<BR>"
        /// </summary>
        /// <param name="InputString"></param>
        /// <returns></returns>
        public static string EncodetoHTMLString(string InputString)
        {
            // Encoding has to happen before the newline replacement: in the reverse order the
            // inserted <BR> would itself be encoded and show as text. Carriage returns are left in
            // place, so CRLF input keeps a carriage return before each <BR>.
            InputString = HttpUtility.HtmlEncode(InputString);

            return InputString.Replace("\n", "<BR>");
        }

        /// <summary>
        /// When having a javascript call with a parameter inside an HTML click event, HTML so that characters like 
        /// ) . ' " for baked up the javascript call looks corrupted. This method escapes javascript parameters so that
        /// such characters do not cause javascript call not to occur
        /// </summary>
        /// <param name="InputString"></param>
        /// <returns></returns>
        public static string EncodeJavascriptParamterChar(string InputString)
        {
            // Swaps eight characters for tokens made of letters and digits. No token contains any
            // of the replaced characters, so the order of the Replace calls does not change the
            // result. Example: O'Neil (A) becomes OAL3ALNeil AL4ALAAL5AL. A null input appends
            // nothing and gives an empty string.
            StringBuilder InputFilename = new StringBuilder();
            InputFilename.Append(InputString);

            InputFilename.Replace("&", "AL1AL");
            InputFilename.Replace("\"", "AL2AL");
            InputFilename.Replace("'", "AL3AL");
            InputFilename.Replace("(", "AL4AL");
            InputFilename.Replace(")", "AL5AL");
            InputFilename.Replace(",", "AL6AL");
            InputFilename.Replace("<", "AL7AL");
            InputFilename.Replace(">", "AL8AL");
            InputString = InputFilename.ToString();

            return InputString;
        }              

        /// <summary>
        /// Returns nothing. For a small set of report target objects it forces the search's
        /// AUTHORIZATIONREQUIRED element to FALSE; for every other target object it leaves the XML
        /// untouched.
        /// </summary>
        public static void IsAuthorizationCheckRequired(ref XmlNode SearchConfigNode)
        {
            XmlNode SearchNode = null;
            XmlNode TargetObject = null;
            XmlNode AuthorizationRequired = null;

            // Only the first TARGETOBJECT anywhere below the node is considered, and one must
            // exist, otherwise reading InnerText throws NullReferenceException.
            TargetObject = SearchConfigNode.SelectSingleNode("descendant::TARGETOBJECT");

            string ObjectName = TargetObject.InnerText;

            // The flag is written as a sibling of TARGETOBJECT under its parent element, which
            // need not be SearchConfigNode itself.
            SearchNode = TargetObject.ParentNode;

            // The match is case-insensitive because the name is upper-cased before the switch.
            switch (ObjectName.ToUpper())
            {
                case "RPT_PLANDETAILS":
                case "RPT_CC_BREAKUP":
                case "RPT_ACTIVITYTYPE_BREAKUP":
                case "ESTIMATEACTUALS":
                case "VENDORSESTIMATEACTUALS" :

                    AuthorizationRequired = SearchNode.SelectSingleNode("AUTHORIZATIONREQUIRED");

                    // Because the element is created when absent, the flag is present and FALSE
                    // afterwards for these objects, and any existing value is overwritten.
                    if (AuthorizationRequired == null)
                    {
                        AuthorizationRequired = SearchNode.OwnerDocument.CreateElement("AUTHORIZATIONREQUIRED");

                        AuthorizationRequired.InnerText = "FALSE";

                        SearchNode.AppendChild(AuthorizationRequired);
                    }
                    else
                    {
                        AuthorizationRequired.InnerText = "FALSE";
                    }
                    break;
            }



        }

        /// <summary>
        /// Encrypt and Decrypt forward to ALCommon; PrepareChannelParameters relies on Encrypt for
        /// its output.
        /// </summary>
        public static string Encrypt(string InputString)
        {
            return ALCommon.Encrypt(InputString);
        }

        public static string Decrypt(string InputString)
        {
            return ALCommon.Decrypt(InputString);
        }

        /// <summary>
        /// Finds the element a parameter points at inside a search record and reports whether the
        /// path matched more than once. A dotted NavigationPath becomes a slash path with
        /// ObjectName appended, so "A.B" with "C" gives "A/B/C"; a path without dots is used as it
        /// is and ObjectName is ignored.
        /// </summary>
        public static bool SearchObjectElement(XmlNode iSearchRecord, string NavigationPath, string ObjectName, out XmlNode oSearchResultElement)
        {
            bool MultipleSearchRecordsFound = false;
            XmlNodeList SearchNodeList = null;
            string NPath = null;

            oSearchResultElement = null;

            if (NavigationPath.Contains("."))
            {

                NPath = NavigationPath.Replace(".", "/") + "/" + ObjectName;
            }
            else
            {
                NPath = NavigationPath;
            }

            // The path is evaluated relative to iSearchRecord, so it has to start at one of its
            // children.
            SearchNodeList = iSearchRecord.SelectNodes(NPath);

            // With no match at this level, the search recurses depth-first into each child in
            // document order and stops at the first subtree that yields an element. The returned
            // flag is then the one from the last child searched, which is false when nothing is
            // found.
            if (SearchNodeList.Count == 0)
            {
                foreach (XmlNode RootChildNode in iSearchRecord.ChildNodes)
                {
                    MultipleSearchRecordsFound = SearchObjectElement(RootChildNode, NavigationPath, ObjectName, out oSearchResultElement);

                    if (oSearchResultElement != null)
                        break;
                }
            }
            else
            {
                // Two or more matches still return the first one in document order; true only
                // tells the caller the choice was ambiguous. The callers in this class do not use
                // the flag.
                if (SearchNodeList.Count > 1)
                    MultipleSearchRecordsFound = true;

                oSearchResultElement = SearchNodeList.Item(0);
            }
            return MultipleSearchRecordsFound;
        }

        /// <summary>
        /// Fits an image into a 125 by 125 box while keeping its aspect ratio. Example: HEIGHT 250
        /// and WIDTH 100 give ratios 0.5 and 1.25; the smaller, 0.5, wins, and the result is 125 by
        /// 50.
        /// </summary>
        public static void GetImageHeightWidth(XmlNode oSearchResultElement, out int DisplayImageHt, out int DisplayImageWdth)
        {
            short MaxHeight = 125;
            short MaxWidth = 125;
            DisplayImageHt = 125;
            DisplayImageWdth = 125;

            try
            {
                short Height;
                // A missing HEIGHT or WIDTH child returns 0 by 0 at once, before any scaling.
                if (oSearchResultElement.SelectSingleNode("HEIGHT") != null)
                {
                    Height = Convert.ToInt16(oSearchResultElement.SelectSingleNode("HEIGHT").InnerText);
                }
                else
                {
                    DisplayImageHt = 0; //Assigning 0 so that dimensions will not be passed
                    DisplayImageWdth = 0;//Assigning 0 so that dimensions will not be passed
                    return;
                }


                short Width;
                if (oSearchResultElement.SelectSingleNode("WIDTH") != null)
                {

                    Width = Convert.ToInt16(oSearchResultElement.SelectSingleNode("WIDTH").InnerText);
                }
                else
                {
                    DisplayImageHt = 0; //Assigning 0 so that dimensions wiil not be passed
                    DisplayImageWdth = 0;//Assigning 0 so that dimensions wiil not be passed
                    return;
                }


                // Both sides must be strictly below 125 to keep the original size. An image of
                // exactly 125 by 100 goes on to the scaling step, where its ratio of 1 keeps it at
                // 125 by 100.
                if (Height < MaxHeight && Width < MaxWidth) //Set original hieght and width
                {
                    DisplayImageHt = Height;
                    DisplayImageWdth = Width;
                    return;
                }



                // If one side is 0 and the other is 125 or more, no branch assigns the outputs,
                // and they keep their starting value of 125 by 125.
                if (Height != 0 && Width != 0)
                {
                    double HTPercent;
                    double WDPercent;

                    // The smaller of the two ratios is the one that makes the larger side fit.
                    // Casting to int truncates: height 200 and width 150 give ratio 0.625 and a
                    // result of 125 by 93.
                    HTPercent = (double)MaxHeight / Height;
                    WDPercent = (double)MaxWidth / Width;
                    //figure out which is less otherwise might resize incorrecty 
                    double percent = (WDPercent < HTPercent) ? WDPercent : HTPercent;
                    if (percent <= 1)
                    {
                        DisplayImageHt = (int)(percent * Height);
                        DisplayImageWdth = (int)(percent * Width);

                    }
                    else
                    {
                        DisplayImageHt = Height;
                        DisplayImageWdth = Width;
                    }
                }

            }
            catch (Exception)
            {
                // Any parse failure falls back to 125 by 125, including non-numeric text or a
                // value outside the short range, such as 40000.
                DisplayImageHt = 125;
                DisplayImageWdth = 125;
            }
        }


        /// <summary>
        /// This method must called if url is to be set for the the column
        /// </summary>
        /// <param name="DisplayColumn"></param>
        /// <param name="SearchRecord"></param>
        /// <returns></returns>
        public static StringBuilder PrepareNavigationDetails(XmlNode DisplayColumn, XmlNode SearchRecord, ref ChannelBase InvokerChannel)
        {
            // Returns a builder holding an attribute fragment for an anchor tag; the href forms
            // start with a space and the onclick form does not. An empty builder means the column
            // gets no link.
            StringBuilder href = new StringBuilder();
            // GetAttribute returns an empty string for a missing attribute, so a column without
            // Url gets no link at all, even when its URLType is a JavaScript type that does not
            // use the Url.
            if (((XmlElement)DisplayColumn).GetAttribute("Url") == "")
            {

            }
            else
            {
                string Url = null;
                string AdditionalParam = null;
                string JavaScriptParam = null;
                // Target defaults to _blank and is written only by the plain URL branch; the
                // switch-channel branch uses _self.
                string strTarget = "_blank";
                XmlNode URLParameters = null;
                XmlNode JavaScriptParameters = null;
                string ChannelID = null;
                string URLType = ((XmlElement)DisplayColumn).GetAttribute("URLType");
                if (((XmlElement)DisplayColumn).HasAttribute("Target"))
                    strTarget = ((XmlElement)DisplayColumn).GetAttribute("Target");

                // URLType is matched case-insensitively, and an unknown or missing type falls
                // through to the plain href branch.
                switch (URLType.ToUpper())
                {
                    case "JAVASCRIPT":
                        JavaScriptParameters = DisplayColumn.SelectSingleNode("JavaScriptParam");
                        
                        if (JavaScriptParameters != null)
                            JavaScriptParam = PrepareJavaScriptParameters(JavaScriptParameters, SearchRecord);
                        else
                            JavaScriptParam = "";

                        // Produces href="Javascript:Name(params);", where Name is the
                        // JavaScriptName attribute and params is the comma list from
                        // PrepareJavaScriptParameters, in which each value is already quoted and
                        // escaped as needed.
                        href.Append(" href =\"Javascript:" + ((XmlElement)DisplayColumn).GetAttribute("JavaScriptName") + "(" + JavaScriptParam + ");\"");

                        break;

                    case "JAVASCRIPTWITHURL":
                        JavaScriptParameters = DisplayColumn.SelectSingleNode("JavaScriptParam");
                        
                        if (JavaScriptParameters != null)
                            JavaScriptParam = PrepareJavaScriptParameters(JavaScriptParameters, SearchRecord);
                        else
                            JavaScriptParam = "";
                        

                        URLParameters = DisplayColumn.SelectSingleNode("UrlParam");
                        
                        if (URLParameters != null)
                            Url = PrepareURL(((XmlElement)DisplayColumn).GetAttribute("Url"), URLParameters, SearchRecord, ref InvokerChannel);
                        else
                            Url = "";
                                                
                        // The URL is first escaped for a JavaScript string literal and then for an
                        // HTML attribute. That matches the order in which the browser reads it
                        // back: attribute decoding first, then script parsing.
                        string UrlLiteral = HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(Url));

                        // With no JavaScript parameters the URL is the only argument; otherwise it
                        // is appended as the last one, as in Name(12,'x','url').
                        if (JavaScriptParam == "")
                            href.Append(" href =\"Javascript:" + ((XmlElement)DisplayColumn).GetAttribute("JavaScriptName") + "('" + UrlLiteral + "');\"");
                        else
                            href.Append(" href =\"Javascript:" + ((XmlElement)DisplayColumn).GetAttribute("JavaScriptName") + "(" + JavaScriptParam + ",'" + UrlLiteral + "');\"");

                        break;

                    // The first JavaScript parameter is taken as the target channel id. The rest
                    // become the leading script arguments, followed by the refresh div id and a
                    // channel key built from the invoker's dashboard and page ids.
                    case "SWITCHCHANNELCONTENTJAVASCRIPT":
                        JavaScriptParameters = DisplayColumn.SelectSingleNode("JavaScriptParam");
                        
                        if (JavaScriptParameters != null)
                            JavaScriptParam = PrepareJavaScriptParameters(JavaScriptParameters, SearchRecord);
                        else
                            JavaScriptParam = "";
                        
                        // The cut includes the comma. Example: "'12','abc'" gives ChannelID
                        // "'12',", the Replace below leaves "'abc'", and stripping quotes and
                        // commas gives 12. A comma at position 0 is treated like no comma at all,
                        // so the whole text becomes the id.
                        if(JavaScriptParam.IndexOf(",")>0)
                             ChannelID = JavaScriptParam.Substring(0,JavaScriptParam.IndexOf(",")+1);
                        else
                            ChannelID = JavaScriptParam;
                        //If channel id is not passed, pass the channel id from which the switch is happenned
                        if (string.IsNullOrEmpty(ChannelID))
                            ChannelID = InvokerChannel.ChannelID;

                        // Replace removes every occurrence of the extracted text, not only the
                        // leading one.
                        JavaScriptParam = JavaScriptParam.Replace(ChannelID, "");
                        ChannelID = ChannelID.Replace("'", "");
                        ChannelID = ChannelID.Replace(",", "");
                        
                       // Continuing the example with dashboard d and page p, this yields
                       // "'abc','Div_Channel_Refresh_DID:d_PID:p_CID:12','DID:d_PID:p_CID:12'". An
                       // empty remainder drops the leading comma.
                       JavaScriptParam = (string.IsNullOrEmpty(JavaScriptParam) ? "" : JavaScriptParam + ",") + "'Div_Channel_Refresh_DID:" + InvokerChannel.DashboardID + "_PID:" + InvokerChannel.PageID
                           + "_CID:" +  ChannelID + "','DID:" + InvokerChannel.DashboardID + "_PID:" + InvokerChannel.PageID + "_CID:" +  ChannelID +  "'";
                         
                        URLParameters = DisplayColumn.SelectSingleNode("UrlParam");
                        
                        // PrepareChannelParameters packs the UrlParam values into encrypted XML.
                        // That text and the channel id are also written onto the column element,
                        // so this branch changes the configuration passed in.
                        if (URLParameters != null)
                            AdditionalParam = PrepareChannelParameters(URLParameters, SearchRecord);
                        else
                            AdditionalParam = "";

                        ((XmlElement)DisplayColumn).SetAttribute("ChannelAdditionalInfo", AdditionalParam);
                        ((XmlElement)DisplayColumn).SetAttribute("ChannelID", ChannelID);
                                                
                        // The encrypted text is placed between single quotes, and the anchor
                        // itself is passed as the first argument to SwitchChannelContents.
                        if (JavaScriptParam == "")
                            href.Append("onclick =\"Javascript:SwitchChannelContents(this,'" + AdditionalParam + "');\" style=\"cursor:pointer\" target=\"_self\"");
                        else
                            href.Append("onclick =\"Javascript:SwitchChannelContents(this," + JavaScriptParam + ",'" + AdditionalParam + "');\" style=\"cursor:pointer\" target=\"_self\"");

                        
                        break;

                    default:
                        URLParameters = DisplayColumn.SelectSingleNode("UrlParam");
                        
                        if (URLParameters != null)
                            Url = PrepareURL(((XmlElement)DisplayColumn).GetAttribute("Url"), URLParameters, SearchRecord, ref InvokerChannel);
                        else
                            Url = "";

                        // The URL returned by PrepareURL is attribute-encoded before it goes into
                        // href; with no UrlParam the href is empty.
                        href.Append(" href =\"" + HttpUtility.HtmlAttributeEncode(Url) + "\" target=\"" + strTarget + "\"");

                        break;
                }
            }            

            return href;
        }

        /// <summary>
        /// Works out how many rows a channel shows and the link for its more action. Example with
        /// MaxResultAllowed 500: RowCount 20 gives 20, RowCount 800 gives 500, and ShowAll "Yes"
        /// leaves RowCount at 0, which also gives 500.
        /// </summary>
        public static void SetMaxRecordCount(XmlNode iConfigurationNode, ref ChannelBase InvokerChannel, out int MaxRecordCount, out string MoreLinkUrl)
        {
            XmlNode AdditionalInfo = null;
            string[] UrlInfo = null;
            string AspxPath = null;
            string QueryString = null;
            int RowCount = 0;

            MoreLinkUrl = "";

            

            // The path is spelled AddtionalInfo and must match the configuration exactly. Without
            // that node, MaxRecordCount falls back to MaxResultAllowed and the link stays empty.
            AdditionalInfo = iConfigurationNode.SelectSingleNode("CONFIGURATION/DisplayLayout/AddtionalInfo");

            if (AdditionalInfo != null)
            {
                // When AddtionalInfo exists, a ShowAll child is required, otherwise InnerText is
                // read from null. The comparison is case-sensitive, so "yes" counts as not showing
                // all.
                if (AdditionalInfo.SelectSingleNode("ShowAll").InnerText != "Yes")
                {
                    try
                    {
                        RowCount = Convert.ToInt32(AdditionalInfo.SelectSingleNode("RowCount").InnerText);
                    }
                    catch (Exception)
                    {
                        // A missing or non-numeric RowCount falls back to 10 rows.
                        RowCount = 10;
                    }
                }

                if (AdditionalInfo.SelectSingleNode("ApplicationURL") != null && !string.IsNullOrEmpty(AdditionalInfo.SelectSingleNode("ApplicationURL").InnerText))
                {
                    // The text before the first '?' is the page path and only the segment after it
                    // is the query; anything after a second '?' is dropped, because only index 1
                    // is read.
                    UrlInfo = AdditionalInfo.SelectSingleNode("ApplicationURL").InnerText.Split('?');

                    AspxPath = UrlInfo[0];

                    if (UrlInfo.Length > 1)
                        QueryString = UrlInfo[1];

                    // PrepareRedirectURL fills MoreLinkUrl through its ref parameter. Without an
                    // ApplicationURL the link stays empty.
                    InvokerChannel.MyContextData.Cachemanger.PrepareRedirectURL(AspxPath, QueryString, ref MoreLinkUrl, ref InvokerChannel.MyContextData.InputData.Standardparameters);

                }
            }

            // Zero means no limit was asked for, so the cached maximum applies; any larger request
            // is capped at that maximum.
            if (RowCount > InvokerChannel.MyContextData.Cachemanger.MaxResultAllowed || RowCount == 0)
                MaxRecordCount = InvokerChannel.MyContextData.Cachemanger.MaxResultAllowed;
            else
                MaxRecordCount = RowCount;


        }

        /// <summary>
        /// Builds a query string from the Param children of UrlParam and lets PrepareRedirectURL
        /// combine it with AspxPath. Example: Param a reading column X with value 5 and static
        /// Param b with Value z give "a=5&amp;b=z". Values are joined exactly as read.
        /// </summary>
        public static string PrepareURL(string AspxPath, XmlNode URLNode, XmlNode iSearchRecord, ref ChannelBase InvokerChannel)
        {
            XmlNode SearchNode = null;
            string AdditionalParam = null;
            string Name = "";
            string ColumnName = "";
            string ColumnValue = "";
            string RedirectURL = null;
            XmlNodeList Params;
            Params = URLNode.SelectNodes("Param");

            foreach (XmlNode Param in Params)
            {
                Name = "";

                ColumnValue = "";

                ColumnName = "";

                ColumnName = ((XmlElement)Param).GetAttribute("ColumnName");
                Name = ((XmlElement)Param).GetAttribute("Name");

                // Only the exact text "No" makes a parameter dynamic. A missing isStatic
                // attribute, or any other value, uses the static Value attribute, which is the
                // empty string when absent.
                if (((XmlElement)Param).GetAttribute("isStatic") == "No")
                {

                    // When no element is found, or the element lacks the column, the value stays
                    // empty and the pair is still written as "Name=".
                    SearchObjectElement(iSearchRecord, ((XmlElement)Param).GetAttribute("NavigationPath"), ((XmlElement)Param).GetAttribute("ObjectName"), out SearchNode);

                    if (SearchNode != null)
                    {
                        XmlNode Column = SearchNode.SelectSingleNode(ColumnName);

                        if (Column != null)
                        {
                            ColumnValue = Column.InnerText;
                        }
                    }
                }
                else
                {

                    ColumnValue = ((XmlElement)Param).GetAttribute("Value");
                }

                // The first pair goes in without a leading '&'. Every pair contains at least '=',
                // so every later pair gets one. With no Param children, AdditionalParam is still
                // null when passed on.
                if (AdditionalParam == null || AdditionalParam.Trim().Length == 0)
                {
                    AdditionalParam = AdditionalParam + Name + "=" + ColumnValue;
                }
                else
                {
                    AdditionalParam = AdditionalParam + "&" + Name + "=" + ColumnValue;
                }
            }
         
            InvokerChannel.MyContextData.Cachemanger.PrepareRedirectURL(AspxPath, AdditionalParam, ref RedirectURL, ref InvokerChannel.MyContextData.InputData.Standardparameters);
            
            return RedirectURL;
        }

        /// <summary>
        /// Builds the comma-separated argument list for a JavaScript call. A dynamic value typed
        /// Number that parses as an invariant double goes in bare; every other dynamic value is
        /// encoded by EncodeJavascriptParamterChar and wrapped in single quotes. Example: 12.5 as
        /// Number and O'Neil as text give 12.5,'OAL3ALNeil'.
        /// </summary>
        public static string PrepareJavaScriptParameters(XmlNode URLNode, XmlNode iSearchRecord)
        {
            XmlNode SearchNode = null;
            XmlNode TempNode = null;
            string ColumnName = "";
            string ColumnValue = "";
            string JavaScriptParam = null;

            XmlNodeList Params;
            Params = URLNode.SelectNodes("Param");

            foreach (XmlNode Param in Params)
            {
                ColumnValue = "";

                ColumnName = "";

                ColumnName = ((XmlElement)Param).GetAttribute("ColumnName");
                ((XmlElement)Param).GetAttribute("Name");

                if (((XmlElement)Param).GetAttribute("isStatic") == "No")
                {

                    SearchObjectElement(iSearchRecord, ((XmlElement)Param).GetAttribute("NavigationPath"), ((XmlElement)Param).GetAttribute("ObjectName"), out SearchNode);

                    if (SearchNode != null)
                    {
                        TempNode = SearchNode.SelectSingleNode(ColumnName);

                        if (TempNode != null)
                        {
                            double NumericValue;
                            // Parsing uses the invariant culture with NumberStyles.Float, so "1,5"
                            // fails and is sent quoted, while "1.5e3" passes and is sent bare as
                            // written.
                            if (((XmlElement)Param).GetAttribute("DataType") == "Number"
                                && double.TryParse(TempNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out NumericValue))
                            {
                                ColumnValue = TempNode.InnerText;
                            }
                            else
                            {
                                ColumnValue = "'" + EncodeJavascriptParamterChar(TempNode.InnerText) + "'";
                            }
                        }
                    }
                    else
                    {
                        // A missing record element gives an empty quoted string. A found element
                        // without the column leaves ColumnValue empty, which produces an empty
                        // slot such as 1,,'x'.
                        ColumnValue = "''";
                    }
                }
                else
                {

                    // Static values are inserted exactly as configured, so the configuration must
                    // already hold a valid script literal, quotes included.
                    ColumnValue = ((XmlElement)Param).GetAttribute("Value");
                }

                // The list starts as null, so with no Param children null is returned rather than
                // an empty string.
                if (JavaScriptParam == null)
                {
                    JavaScriptParam = ColumnValue;
                }
                else
                {
                    JavaScriptParam = JavaScriptParam + "," + ColumnValue;
                }
            }

            return JavaScriptParam;
        }

        /// <summary>
        /// Packs parameter values into XML and returns it encrypted. Params flagged isChannelParam
        /// "Yes" go inside a Params element, which comes after all other values. Example: channel
        /// param Id with value a&amp;b yields
        /// &lt;AdditionalInfo&gt;&lt;Params&gt;&lt;Id&gt;a&amp;amp;b&lt;/Id
        /// &gt;&lt;/Params&gt;&lt;/AdditionalInfo&gt; before encryption.
        /// </summary>
        public static string PrepareChannelParameters(XmlNode URLNode, XmlNode iSearchRecord)
        {
            XmlNode SearchNode = null;
            string ColumnName = "";
            string Param1 = "";
            string ColumnValue = "";
            StringBuilder AdditionalParam = null;
            StringBuilder ChannelParam = null;
            
            AdditionalParam = new StringBuilder();
            ChannelParam = new StringBuilder();

            AdditionalParam.Append("<AdditionalInfo>");
            ChannelParam.Append("<Params>");

            XmlNodeList Params;
            Params = URLNode.SelectNodes("Param");

            foreach (XmlNode Param in Params)
            {
                ColumnName = "";
                ColumnValue = "";
                Param1 = "";

                ColumnName = ((XmlElement)Param).GetAttribute("ColumnName");
                Param1 = ((XmlElement)Param).GetAttribute("Name");

                if (((XmlElement)Param).GetAttribute("isStatic") == "No")
                {

                    SearchObjectElement(iSearchRecord, ((XmlElement)Param).GetAttribute("NavigationPath"), ((XmlElement)Param).GetAttribute("ObjectName"), out SearchNode);

                    if (SearchNode != null)
                    {
                        XmlNode Column = SearchNode.SelectSingleNode(ColumnName);

                        if (Column != null)
                        {
                            ColumnValue = Column.InnerText;
                        }
                    }
                }
                else
                {

                    ColumnValue = ((XmlElement)Param).GetAttribute("Value");
                }

                if (((XmlElement)Param).GetAttribute("isChannelParam") == "Yes")
                {
                    // Values are escaped with SecurityElement.Escape, but the Name attribute
                    // becomes the element name as it is, so it must be a valid XML name. The space
                    // before '>' in the end tag is still well-formed XML.
                    ChannelParam.Append("<" + Param1 + ">" + System.Security.SecurityElement.Escape(ColumnValue) + "</" + Param1 + " >");
                }
                else
                {
                    AdditionalParam.Append("<" + Param1 + ">" + System.Security.SecurityElement.Escape(ColumnValue) + "</" + Param1 + " >");
                }
            }
            ChannelParam.Append("</Params>");
            // Params is appended only after the loop, so it comes last whatever the order of the
            // Param children.
            AdditionalParam.Append(ChannelParam);
            AdditionalParam.Append("</AdditionalInfo>");

            return Encrypt(AdditionalParam.ToString());
        }

        /// <summary>
        /// Sets the channel message to a localized prefix plus the formatted last-update time when
        /// the output holds a non-empty LASTUPDATEDON; otherwise ChannelMessage is left alone.
        /// </summary>
        public static void PreapareChannelMessage(ChannelBase InvokerChannel, XmlDocument iSearchOutputDoc)
        {
            XmlNode LastUpdatedOn = null;
            string DateWithoutDayname = null;
            string DateInWords = null;

            if (iSearchOutputDoc != null)
            {
                //Last updated time will be shown based on the latest modified date 
                //only if on the scope it is required to show last update
                LastUpdatedOn = iSearchOutputDoc.SelectSingleNode("//LASTUPDATEDON");

                // "//LASTUPDATEDON" takes the first such element anywhere in the document, in
                // document order. It must have DAY, MONTH and YEAR children for the formatting
                // call.
                if (LastUpdatedOn != null && !string.IsNullOrEmpty(LastUpdatedOn.InnerXml))
                {
                    // The context overload's last output is the date-time text. DateWithoutDayname
                    // therefore receives the formatted date and time, and that is what the message
                    // shows.
                    GetFormatedDate(ref InvokerChannel.MyContextData, LastUpdatedOn, out DateInWords, out DateWithoutDayname);

                    InvokerChannel.ChannelMessage = Localization.GetStringByPath("ALResource", InvokerChannel.MyContextData.InputData.Standardparameters.TenantName, InvokerChannel.MyContextData.InputData.Standardparameters.Language, "DB_AsOn_Shared") + " " + DateWithoutDayname;

                }
            }
        }


        /// <summary>
        /// In any installation mode other than SINGLE (compared case-insensitively), collects file
        /// entries into a ChannelNode element keyed by the channel id. The element is stored in
        /// OutputData under ChannelFiles only when at least one entry was added.
        /// </summary>
        public static void PrepareFileinputXml(ChannelBase InvokerChannel, string FiletoTransferPath, XmlNode NestedChannelFileNode, XmlDocument iSearchOutputDoc)
        {
            XmlDocument Doc = null;
            XmlNode FileListNode = null;
            XmlNode FileNode = null;
            string FileName = null;
            XmlNodeList FileList = null;

            if (InvokerChannel.MyContextData.Cachemanger.InstallationMode.ToUpper() != "SINGLE")
            {


                Doc = new XmlDocument();

                FileListNode = Doc.CreateElement("ChannelNode");

                ((XmlElement)FileListNode).SetAttribute("ID", InvokerChannel.ChannelID);


                if (FiletoTransferPath != null)
                {
                    // The name is the text after the last backslash, so C:\out\report.xml gives
                    // report.xml. A path that uses only forward slashes has no backslash, so the
                    // whole path becomes the name.
                    FileName = FiletoTransferPath.Substring(FiletoTransferPath.LastIndexOf(@"\") + 1);

                    FileNode = Doc.CreateElement("FILESYSTEM");

                    // Name and path are escaped before being placed in InnerXml, so characters
                    // such as & or < do not break the markup. The display name repeats the file
                    // name.
                    FileNode.InnerXml = "<FILE><NAME>" + System.Security.SecurityElement.Escape(FileName) + "</NAME>" + "<PATH>" + System.Security.SecurityElement.Escape(FiletoTransferPath) + "</PATH>" + "<DISPLAYNAME>" + System.Security.SecurityElement.Escape(FileName) + "</DISPLAYNAME></FILE>";

                    FileListNode.AppendChild(FileNode);
                }

                if (NestedChannelFileNode != null)
                {
                    // An XPath starting with // searches the whole owner document, not just the
                    // subtree under NestedChannelFileNode, so FILESYSTEM elements elsewhere in
                    // that document are included too.
                    FileList = NestedChannelFileNode.SelectNodes("//FILESYSTEM");

                    foreach (XmlNode TempNode in FileList)
                        FileListNode.AppendChild(Doc.ImportNode(TempNode, true));
                }

                if (iSearchOutputDoc != null)
                {
                    FileList = iSearchOutputDoc.SelectNodes("//FILESYSTEM");

                    // ImportNode copies each FILESYSTEM element with its content into Doc, leaving
                    // the source documents unchanged.
                    foreach (XmlNode TempNode in FileList)
                        FileListNode.AppendChild(Doc.ImportNode(TempNode, true));

                }

                if (FileListNode.ChildNodes.Count > 0)
                    InvokerChannel.MyContextData.OutputData.Add("ChannelFiles", FileListNode);

                Doc = null;
            }
        }

        /// <summary>
        /// Writes the currency settings as attributes on the element. Any non-null return from
        /// GetCurrencyFormatting replaces the values read with fixed defaults: no currency, 2
        /// digits, '.' as decimal separator and ',' for grouping. A null return keeps the cached
        /// values.
        /// </summary>
        public static void PrepareCurrencySetting(ChannelBase InvokerChannel, XmlElement CurrencySetting)
        {
            bool ShowCurrency = false;
            string DecimalDigits = null;
            string DecimalSeparator = null;
            string GroupSeparator = null;

            if (InvokerChannel.MyContextData.Cachemanger.GetCurrencyFormatting(ref InvokerChannel.MyContextData.InputData.Standardparameters, out ShowCurrency, out DecimalDigits, out DecimalSeparator, out GroupSeparator) != null)
            {
                ShowCurrency = false;
                DecimalDigits = "2";
                DecimalSeparator = ".";
                GroupSeparator = ",";

            }

            // bool.ToString writes "True" or "False" with a capital letter, and that is the text
            // the attribute carries.
            CurrencySetting.SetAttribute("ShowCurrency", ShowCurrency.ToString());
            CurrencySetting.SetAttribute("DecimalDigits", DecimalDigits.ToString());
            CurrencySetting.SetAttribute("DecimalSeparator", DecimalSeparator.ToString());
            CurrencySetting.SetAttribute("GroupSeparator", GroupSeparator.ToString());
        }

        /// <summary>
        /// Writes today's date and time from the server's local clock, together with the user's
        /// date and date-time formats, onto the element.
        /// </summary>
        public static void PrepareDateSetting(ChannelBase InvokerChannel, XmlElement DateSetting)
        {
            string Date_Format = null;
            string DateTime_Format = null;
            
            InvokerChannel.MyContextData.Cachemanger.GetDateFormatting(ref InvokerChannel.MyContextData.InputData.Standardparameters, out Date_Format, out DateTime_Format);

            // In custom format strings, '/' and ':' are replaced by the current culture's date and
            // time separators, so under a culture that uses '-' the date comes out with dashes,
            // not slashes.
            DateSetting.SetAttribute("TodaysDate", DateTime.Now.ToString("yyyy/MM/dd"));
            DateSetting.SetAttribute("TodaysTime", DateTime.Now.ToString("HH:mm"));

            DateSetting.SetAttribute("DateFormat", Date_Format);
            DateSetting.SetAttribute("DateTimeFormat", DateTime_Format);
        }
        
        /// <summary>
        /// Follows the same fallback rule as PrepareCurrencySetting, but for the float settings and
        /// without a currency flag.
        /// </summary>
        public static void PrepareNumberSetting(ChannelBase InvokerChannel, XmlElement NumberSetting)
        {
            string DecimalDigits = null;
            string DecimalSeparator = null; 
            string GroupSeparator = null;

            if (InvokerChannel.MyContextData.Cachemanger.GetFloatFormatting(ref InvokerChannel.MyContextData.InputData.Standardparameters, out DecimalDigits, out DecimalSeparator, out GroupSeparator) != null)
            {
                DecimalDigits = "2";
                DecimalSeparator = ".";
                GroupSeparator = ",";

            }

            NumberSetting.SetAttribute("DecimalDigits", DecimalDigits.ToString());
            NumberSetting.SetAttribute("DecimalSeparator", DecimalSeparator.ToString());
            NumberSetting.SetAttribute("GroupSeparator", GroupSeparator.ToString());
        }

        /// <summary>
        /// The start month from the cached fiscal setting is written twice, as FiscalMonth and
        /// FiscalYearStartMonth. The setting must not come back null, since ToString is called on
        /// it.
        /// </summary>
        public static void PrepareFiscalYearSetting(ChannelBase InvokerChannel, XmlElement FiscalYearSetting)
        {
            string FiscalYearStartMonth = null;
            InvokerChannel.MyContextData.Cachemanger.GetFiscalYearSetting(ref InvokerChannel.MyContextData.InputData.Standardparameters, out FiscalYearStartMonth);
            FiscalYearSetting.SetAttribute("FiscalMonth", FiscalYearStartMonth.ToString());
            FiscalYearSetting.SetAttribute("FiscalYearStartMonth", FiscalYearStartMonth.ToString());
        }

        /// <summary>
        /// Joins user, session, tenant and language into a query-style string and returns it
        /// encrypted. The values are concatenated as they are, so a value containing '&amp;' or '='
        /// changes how the decrypted text splits.
        /// </summary>
        public static string GetEncryptedStandardParameters(ChannelBase InvokerChannel)
        {
            string StandardParameters = null;
            
            StandardParameters = "UserID=" + InvokerChannel.MyContextData.InputData.Standardparameters.UserID + "&SessionID=" + InvokerChannel.MyContextData.InputData.Standardparameters.SessionID;
            StandardParameters += "&TenantName=" + InvokerChannel.MyContextData.InputData.Standardparameters.TenantName + "&Language=" + InvokerChannel.MyContextData.InputData.Standardparameters.Language;
            StandardParameters = ALCommon.Encrypt(StandardParameters);

            return StandardParameters;
        }

        public static string GetDefaultThumbnailAccordingToFileFormat(ChannelBase InvokerChannel, string FileFormat)
        {
            string BaseImage = "";

            // The path is site-relative: "/", the tenant, App_Themes, the theme name from the
            // cache manager, then Images, as in /T/App_Themes/Theme/Images/.
            BaseImage = @"/" + InvokerChannel.MyContextData.InputData.Standardparameters.TenantName + @"/App_Themes/" + InvokerChannel.MyContextData.Cachemanger.AppThemeNameConstant + "/Images/";
            
            if (!string.IsNullOrEmpty(FileFormat))
            {
                // Upper-casing makes the match case-insensitive, so "jpg" and "JPG" both give
                // PShopJPG.gif. A leading dot is not stripped, so ".pdf" gets the default
                // thumbnail.
                switch (FileFormat.ToUpper())
                {
                    case "DOC": BaseImage += "WinWord.gif"; break;
                    case "EPS": BaseImage += "PShopEPS.gif"; break;
                    case "XLS": BaseImage += "XLS.gif"; break;
                    case "MPG": case "AVI": BaseImage += "Mplayer.gif"; break;
                    case "PDF": BaseImage += "AcroExch.gif"; break;
                    case "TIFF": BaseImage += "PShopTIFF.gif"; break;
                    case "JPEG": case "JPG": BaseImage += "PShopJPG.gif"; break;
                    case "TXT": case "TEXT": BaseImage += "NotePad.gif"; break;
                    case "PPT": BaseImage += "ppt.gif"; break;
                    case "HTM": case "HTML": BaseImage += "Iexplore.gif"; break;
                    case "BMP": BaseImage += "Pbrush.gif"; break;
                    case "GIF": BaseImage += "PShopGIF.gif"; break;
                    case "PSD": BaseImage += "PShopPHOTO.gif"; break;
                    case "PICT": BaseImage += "PShopPICT.gif"; break;
                    case "MP3": BaseImage += "mp3.png"; break;
                    case "WMA": BaseImage += "wma.gif"; break;
                    case "MP3_MOUSEOVERPREVIEW": BaseImage += "mp3_large.png"; break;
                    case "WMA_MOUSEOVERPREVIEW": BaseImage += "wma_large.gif"; break;
                    default: BaseImage += "Default_AssetThumbnail.gif"; break;
                }
            }
            else
            {
                BaseImage += "Default_AssetThumbnail.gif";
            }
            return BaseImage;
        }

        /// <summary>
        /// Queries the forecast configurations whose periods start and end inside the given range.
        /// For each one it returns the start and end of quarters Q1 to Q4 plus the overall first
        /// and last period dates, or null when no quarter could be built. Inputs are yyyy/MM/dd
        /// text; output dates are Y/M/D without zero padding.
        /// </summary>
        public static string GetPeriodwiseQuarterDefinitions(string StrStartDateValue, string StrEndDateValue, string PassedSessionLanguage, string PassesSessionTenantName
                                                            , string PassedSessionID, string PassedSessionUserID)
        {
            WelbezaSearch objSearch = null;
            XPathDocument xpdoc = null;
            XPathNodeIterator xpNI = null;
            XPathNavigator xpNavChild = null;
            int count = 0;
            string xmlSearchResult = null;
            string strStart = null, strEnd = null;
            string PeriodQuarterXML = null, strTempQuarterDefinition = null, finalPeriodQuarterXML = null;
            string quarterStart = null, quarterEnd = null, lowestDate = null, largestDate = null;
            StringBuilder stringBuilderData = null;
            bool blnQuarterDefinitionsExists = false, blnQuarterDefsExists = false, blnQStartDateExists = false, blnQEndDateExists = false;
            TimeSpan ts;
            DateTime dttempStart = default(DateTime); DateTime dttempEnd = default(DateTime);

            //Get the Passed Start date and End date
            strStart = ConvertPassedDateToString(StrStartDateValue);
            // Both bounds become the DAY/MONTH/YEAR/HOUR/MINUTE/SECOND fragment the search filters
            // expect; a bound without three '/' parts throws there.
            strEnd = ConvertPassedDateToString(StrEndDateValue);

            #region Framing Standard Search XML for the ForecastConfiguration based on the Start date and End Date

            stringBuilderData = new StringBuilder();
            // AppendFormat fills placeholders {0} to {5}, so any literal brace added to this
            // template must be doubled. The same start and end values bound both the STARTDATE and
            // the ENDDATE filter on the periods relationship, and the periods come back sorted by
            // PERIODNUMBER.
            stringBuilderData.AppendFormat(@"<SEARCH>
                    <TARGETOBJECT>FORECASTCONFIGURATION</TARGETOBJECT>
                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                    <TARGETENTITY>
                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                        <SELECTLIST>
                            <EXPRESSION>
                                <FIELDNAME>FISCALYEAR</FIELDNAME>
                                <ALIAS>FISCALYEAR</ALIAS>
                            </EXPRESSION>
                            <EXPRESSION>
                                <FIELDNAME>DURATIONTYPE</FIELDNAME>
                                <ALIAS>DURATIONTYPE</ALIAS>
                            </EXPRESSION>
                            <EXPRESSION>
                                <FIELDNAME>PLANFORECASTDURATION</FIELDNAME>
                                <ALIAS>PLANFORECASTDURATION</ALIAS>
                            </EXPRESSION>
                            <EXPRESSION>
                                <FIELDNAME>MALEVEL1FORECASTDURATION</FIELDNAME>
                                <ALIAS>MALEVEL1FORECASTDURATION</ALIAS>
                            </EXPRESSION>
                            <EXPRESSION>
                                <FIELDNAME>MALEVEL2FORECASTDURATION</FIELDNAME>
                                <ALIAS>MALEVEL2FORECASTDURATION</ALIAS>
                            </EXPRESSION>
							<EXPRESSION>
                                <FIELDNAME>VERTICALCAPSALLOWED</FIELDNAME>
                                <ALIAS>VERTICALCAPSALLOWED</ALIAS>
                            </EXPRESSION>
                        </SELECTLIST>
                        <FILTERLIST>
                            <FILTER>
                                <FILTERID>1</FILTERID>
                                <EXPRESSION>STARTDATE</EXPRESSION>
                                <OPERATOR>INRANGE</OPERATOR>
                                <EXPRESSIONVALUE>
			                        <VALUE Order='1'>{4}</VALUE>
			                        <VALUE Order='2'>{5}</VALUE>
		                        </EXPRESSIONVALUE>
                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                <RELATIONSHIPNAME>FORECASTCONFIGURATION_FORECASTPERIODS</RELATIONSHIPNAME>
                            </FILTER>
                            <FILTER>
                                <FILTERID>2</FILTERID>
                                <EXPRESSION>ENDDATE</EXPRESSION>
                                <OPERATOR>INRANGE</OPERATOR>
                                <EXPRESSIONVALUE>
			                        <VALUE Order='1'>{4}</VALUE>
			                        <VALUE Order='2'>{5}</VALUE>
		                        </EXPRESSIONVALUE>
                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                <RELATIONSHIPNAME>FORECASTCONFIGURATION_FORECASTPERIODS</RELATIONSHIPNAME>
                            </FILTER>
                        </FILTERLIST>
                        <RELATIONSHIP NAME='FORECASTCONFIGURATION_FORECASTPERIODS'>
                            <SELECTLIST>
                                <EXPRESSION>
                                    <FIELDNAME>PERIODNUMBER</FIELDNAME>
                                    <ALIAS>PERIODNUMBER</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>PERIODABBREVIATION</FIELDNAME>
                                    <ALIAS>PERIODABBREVIATION</ALIAS>
                                </EXPRESSION>
                                 <EXPRESSION>
                                    <FIELDNAME>PERIODNAME</FIELDNAME>
                                    <ALIAS>PERIODNAME</ALIAS>
                                </EXPRESSION>
                                 <EXPRESSION>
                                    <FIELDNAME>STARTDATE</FIELDNAME>
                                    <ALIAS>STARTDATE</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>ENDDATE</FIELDNAME>
                                    <ALIAS>ENDDATE</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>QUARTER</FIELDNAME>
                                    <ALIAS>QUARTER</ALIAS>
                                </EXPRESSION>
                            </SELECTLIST>
                            <SORTLIST>
                                <SORTEXPRESSION>
                                    <SORTSEQUENCE>1</SORTSEQUENCE>
                                    <SORTORDER>ASC</SORTORDER>
                                    <COLUMNNAME>PERIODNUMBER</COLUMNNAME>
                                </SORTEXPRESSION>
                            </SORTLIST>
                        </RELATIONSHIP>
                    </TARGETENTITY>
                </SEARCH>", PassedSessionLanguage, PassesSessionTenantName, PassedSessionUserID, PassedSessionID, strStart, strEnd);
            #endregion

            objSearch = new WelbezaSearch();
            // The result XML arrives through the ref parameter, and it is parsed only when it is
            // non-empty.
            objSearch.GetHierarchialData(stringBuilderData.ToString(), ref xmlSearchResult);
            if (!string.IsNullOrEmpty(xmlSearchResult))
            {
                xpdoc = new XPathDocument(new System.IO.StringReader(xmlSearchResult));
                // Each FORECASTCONFIGURATION under the collection root is handled on its own and
                // contributes at most one Quarters element.
                xpNI = xpdoc.CreateNavigator().Select("FORECASTCONFIGURATIONCOLLECTION/FORECASTCONFIGURATION");
                foreach (XPathNavigator xpNav in xpNI)
                {
                    //xpNav is the FORECASTCONFIGURATION
                    //In the Forecast config, loop through 4 quarters one-by-one and prepare the PeriodQuarterXML
                    blnQuarterDefsExists = false;
                    strTempQuarterDefinition = null;
                    // The two flags differ in scope: blnQuarterDefsExists is reset for each
                    // configuration, while blnQuarterDefinitionsExists stays true once any
                    // configuration has produced a quarter.
                    for (count = 1; count <= 4; count++)
                    {
                        //Parameter values are set for every quarter
                        blnQStartDateExists = false;
                        blnQEndDateExists = false;
                        quarterStart = ""; quarterEnd = "";
                        // The predicate keeps the Qn period for which no other Qn period has a
                        // lower PERIODNUMBER. XPath compares these node values as numbers, so this
                        // finds the first period of the quarter. Example: Q1 periods numbered 1,
                        // 2, 3 select period 1 for the start date.
                        xpNavChild = xpNav.SelectSingleNode("FORECASTCONFIGURATION_FORECASTPERIODS/FORECASTPERIODS[not(../FORECASTPERIODS[QUARTER/text()='Q" + count + "']/PERIODNUMBER < PERIODNUMBER) and QUARTER/text()='Q" + count + "']");
                        if (xpNavChild != null)
                        {
                            dttempStart = ConvertPassedStringToDate(xpNavChild.SelectSingleNode("STARTDATE").InnerXml);
                            // Dates are rebuilt as Year/Month/Day without padding, so month 3, day
                            // 5 ends in /3/5.
                            quarterStart = dttempStart.Year + "/" + dttempStart.Month + "/" + dttempStart.Day;
                            blnQStartDateExists = true;
                        }

                        // The mirror predicate with '>' finds the last period of the quarter,
                        // period 3 in the example above, and supplies the end date.
                        xpNavChild = xpNav.SelectSingleNode("FORECASTCONFIGURATION_FORECASTPERIODS/FORECASTPERIODS[not(../FORECASTPERIODS[QUARTER/text()='Q" + count + "']/PERIODNUMBER > PERIODNUMBER) and QUARTER/text()='Q" + count + "']");
                        if (xpNavChild != null)
                        {
                            dttempEnd = ConvertPassedStringToDate(xpNavChild.SelectSingleNode("ENDDATE").InnerXml);
                            quarterEnd = dttempEnd.Year + "/" + dttempEnd.Month + "/" + dttempEnd.Day;
                            blnQEndDateExists = true;
                        }

                        // A quarter is written only when both its first and last period exist, so
                        // a quarter with no periods in the result is left out.
                        if (blnQStartDateExists)
                        {
                            if (blnQEndDateExists)
                            {
                                //Frame the quarter definition, only if quartor start date/end date exists
                                blnQuarterDefinitionsExists = true;
                                blnQuarterDefsExists = true;
                                // QTotalDays counts both end days: a start and end 90 days apart
                                // give 91.
                                ts = dttempEnd.Subtract(dttempStart);
                                strTempQuarterDefinition = strTempQuarterDefinition + @"<Quarter QNumber='" + count + "' QStartDate='" + quarterStart + "' QEndDate='" + quarterEnd + "' QTotalDays='" + (ts.Days + 1).ToString() + "' />";
                            }
                        }
                    }
                    if (blnQuarterDefsExists)
                    {
                        //Lowest & Largest Date of all the Quarters
                        blnQStartDateExists = false;
                        blnQEndDateExists = false;
                        lowestDate = ""; largestDate = "";
                        // The same minimum and maximum patterns, without a quarter filter, pick
                        // the configuration's first and last periods overall, giving QLowestDate
                        // and QLargestDate across all quarters.
                        xpNavChild = xpNav.SelectSingleNode("FORECASTCONFIGURATION_FORECASTPERIODS/FORECASTPERIODS[not(../FORECASTPERIODS/PERIODNUMBER < PERIODNUMBER)]");
                        if (xpNavChild != null)
                        {
                            dttempStart = ConvertPassedStringToDate(xpNavChild.SelectSingleNode("STARTDATE").InnerXml);
                            lowestDate = dttempStart.Year + "/" + dttempStart.Month + "/" + dttempStart.Day;
                            blnQStartDateExists = true;
                        }

                        xpNavChild = xpNav.SelectSingleNode("FORECASTCONFIGURATION_FORECASTPERIODS/FORECASTPERIODS[not(../FORECASTPERIODS/PERIODNUMBER > PERIODNUMBER)]");
                        if (xpNavChild != null)
                        {
                            dttempEnd = ConvertPassedStringToDate(xpNavChild.SelectSingleNode("ENDDATE").InnerXml);
                            largestDate = dttempEnd.Year + "/" + dttempEnd.Month + "/" + dttempEnd.Day;
                            blnQEndDateExists = true;
                        }

                        if (blnQStartDateExists)
                        {
                            if (blnQEndDateExists)
                            {
                                //Frame overall Lowest and Largest Date definition
                                PeriodQuarterXML = PeriodQuarterXML + @"<Quarters QLowestDate='" + lowestDate + "' QLargestDate='" + largestDate + "'>" + strTempQuarterDefinition + "</Quarters>";                                
                            }
                        }
                    }
                }
                // The QuarterDefinition wrapper is added once, around the Quarters of all
                // configurations together.
                if (blnQuarterDefinitionsExists)
                {
                    //Wrap all the quarter definitions
                    PeriodQuarterXML = @"<QuarterDefinition>" + PeriodQuarterXML + @"</QuarterDefinition>";
                }
            }

            // Null rather than an empty string signals that nothing was found, including the case
            // of an empty search result.
            if (blnQuarterDefinitionsExists)
                return PeriodQuarterXML;
            else
                return null;
        }


        /// <summary>
        /// This function converts the string date to Date Object
        /// </summary>
        /// <param name="StrPassedDate"></param>
        /// <returns></returns>
        public static DateTime ConvertPassedStringToDate(string StrPassedDate)
        {
            DateTime dtDate = new DateTime();
            
            try
            {
                StrPassedDate = "<PASSEDDATE>" + StrPassedDate + "</PASSEDDATE>";
                // The parts are extracted by tag text through ALCommon.GetInnerValue and converted
                // with Convert.ToInt32. Any HOUR, MINUTE or SECOND in the input is ignored, so the
                // result is midnight of that day.
                dtDate = new DateTime(Convert.ToInt32(ALCommon.GetInnerValue(ref StrPassedDate, "<YEAR>", "</YEAR>")),
                                               Convert.ToInt32(ALCommon.GetInnerValue(ref StrPassedDate, "<MONTH>", "</MONTH>")),
                                               Convert.ToInt32(ALCommon.GetInnerValue(ref StrPassedDate, "<DAY>", "</DAY>")));
                ALCommon.GetInnerValue(ref StrPassedDate, "<YEAR>", "</YEAR>");
            }
            catch (Exception ex)
            {
                // The exception is rethrown, so a caller such as GetPeriodwiseQuarterDefinitions
                // stops at the first unreadable period date.
                throw ex;
            }
            
            return dtDate;
        }

        /// <summary>
        /// This function converts the Passed Date which is in yyyy/MM/dd format to string in the following format
        ///<DAY>8</DAY><MONTH>7</MONTH><YEAR>2008</YEAR><HOUR>00</HOUR><MINUTE>00</MINUTE><SECOND>00</SECOND>
        /// </summary>
        /// <param name="StrPassedDate"></param>
        /// <returns></returns>
        public static string ConvertPassedDateToString(string StrPassedDate)
        {
            string StrDate = null;
            string[] pastHours = null;

            try
            {
                // Splits on '/' and expects year, month and day in that order, so Y/M/D gives
                // <DAY>D</DAY><MONTH>M</MONTH><YEAR>Y</YEAR> followed by a zero time. Parts are
                // copied without validation or padding. Fewer than three parts throws
                // IndexOutOfRangeException, and a null input throws NullReferenceException.
                pastHours = StrPassedDate.Split('/');
                StrDate = "<DAY>" + pastHours[2] + "</DAY><MONTH>" + pastHours[1] + "</MONTH><YEAR>" + pastHours[0] + "</YEAR><HOUR>00</HOUR><MINUTE>00</MINUTE><SECOND>00</SECOND>";
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return StrDate;
        }

        /// <summary>
        /// This function fetches the restricted months period end date if the RestrictToDateRangeInGanttView property exists
        /// else returns the date a month from the from date .  also subtract 1 day
        /// </summary>
        /// <param name="DisplayLayoutNode"></param>
        /// <param name="Fromdate"></param>
        /// <returns></returns>
        public static DateTime GetEndDateForProjectCalendar(XmlNode DisplayLayoutNode, DateTime Fromdate)
        {
            DateTime RestrictDate;
            int RestrictCount = 1;

            // The attribute must parse as a 16-bit integer. When it is missing or empty, the
            // default of one month applies.
            if (((XmlElement)DisplayLayoutNode).HasAttribute("RestrictToDateRangeInGanttView") && !string.IsNullOrEmpty(DisplayLayoutNode.Attributes["RestrictToDateRangeInGanttView"].Value))
            {
                RestrictCount = Convert.ToInt16(DisplayLayoutNode.Attributes["RestrictToDateRangeInGanttView"].Value);
            }

            // Example: from the 15th with a restriction of 3, the result is the 14th three months
            // later. AddMonths clamps to the end of shorter months, so one month from the 31st
            // into a 30-day month lands on the 30th, and subtracting the day then gives the 29th.
            RestrictDate = Fromdate.AddMonths(RestrictCount);
            RestrictDate = RestrictDate.AddDays(-1);

            return RestrictDate;
        }

        /// <summary>
        /// Returns the primary contributor's formatted name followed by the other contributors,
        /// comma-separated, or an empty string when either XML input is empty. For a non-virtual
        /// primary, only the first user in ActivityXML is formatted. For a virtual primary, every
        /// user is formatted, and the one matching the primary USERID is moved to the front with
        /// the primary label.
        /// </summary>
        public string GetFormattedContributorList(string PrimaryContributorXML, string ActivityXML, string str_Tenant, string str_Language)
        {
            XPathDocument xpdoccnt_user = null;
            XPathDocument xpdoccnt_users = null;
            XPathNodeIterator xpnodeItr_user = null;
            string str_userid = null;
            string str_fmtname = null;
            string str_resultfinal = "";
            string str_contributors = null;
            bool blnIsVirtual = false;

            if (!string.IsNullOrEmpty(ActivityXML) && !string.IsNullOrEmpty(PrimaryContributorXML))
            {
                // ActivityXML is a run of USER elements without a root, so it is wrapped in
                // USERCOLLECTION to make it parseable.
                xpdoccnt_users = new XPathDocument(new System.IO.StringReader("<USERCOLLECTION>" + ActivityXML + "</USERCOLLECTION>"));
                xpdoccnt_user = new XPathDocument(new System.IO.StringReader(PrimaryContributorXML));

                if (xpdoccnt_user.CreateNavigator().SelectSingleNode("USER") != null)
                {
                    str_userid = xpdoccnt_user.CreateNavigator().SelectSingleNode("USER/USERID") != null ? xpdoccnt_user.CreateNavigator().SelectSingleNode("USER/USERID").Value : "";
                    if (xpdoccnt_user.CreateNavigator().SelectSingleNode("USER/RESOURCEDEFID") != null)
                    {
                        // Non-empty RESOURCEDEFID text marks the primary as virtual, which
                        // switches to the full-list branch below.
                        blnIsVirtual = String.IsNullOrEmpty(xpdoccnt_user.CreateNavigator().SelectSingleNode("USER/RESOURCEDEFID").Value) ? false : true;
                    }
                }

                xpnodeItr_user = xpdoccnt_users.CreateNavigator().Select("USERCOLLECTION/USER");

                if (!blnIsVirtual)
                {
                    // Only the first USER of the collection is used here, whether or not it is the
                    // primary contributor.
                    xpnodeItr_user.MoveNext();
                    str_fmtname = ALCommon.FormatUserName(xpnodeItr_user.Current.OuterXml, str_Tenant, str_Language);
                }
                else
                {
                    while (xpnodeItr_user.MoveNext())
                    {
                        // Each user must have a USERID child, and the match against the primary id
                        // is an exact string comparison.
                        if (xpnodeItr_user.Current.SelectSingleNode("USERID").Value == str_userid)
                        {
                            str_fmtname = GetFormattedContributorName(xpnodeItr_user.Current, true, str_Tenant, str_Language);
                            continue;
                        }

                        str_contributors = null;
                        str_contributors = GetFormattedContributorName(xpnodeItr_user.Current, false, str_Tenant, str_Language);
                        // Every non-primary name is prefixed with ", ", so the list builds up as
                        // ", B, C", and the primary name is put in front afterwards to give A
                        // (label), B, C. If no user matched the primary, str_fmtname is null and
                        // the result begins with the comma.
                        str_resultfinal = str_resultfinal + ", " + str_contributors;
                    }
                }

                if (!string.IsNullOrEmpty(str_resultfinal))
                {
                    str_resultfinal = str_fmtname + str_resultfinal;
                }
                else
                {
                    str_resultfinal = str_fmtname;
                }
            }

            return str_resultfinal;
        }

        /// <summary>
        /// These instance members forward to ALCommon and ALSpecialCharHandling and keep no state
        /// of their own.
        /// </summary>
        public string FormatUserName(string UserXML, string TenantName, string Language)
        {
            return ALCommon.FormatUserName(UserXML, TenantName, Language);
        }

        /// <summary>
        /// This function Trims the given String and Repaces special chars
        /// null is passed, returns an empty string
        /// </summary>
        /// <param name="StringValue"></param>
        /// <returns>trimmed and replaced string</returns>
        public string TrimAndReplaceSpecialChars(string StringValue)
        {
            return ALSpecialCharHandling.TrimAndReplaceSpecialChars(StringValue);
        }

        public string FormatFloatField(string TenantName, string Value)
        {
            // Looks up the tenant's format XML path, formats Value with it and passes null as the
            // last argument.
            return ALCommon.FormatFloatField(ALCommon.GetFormatXMLPath(TenantName), Value, null);
        }

        /// <summary>
        /// Fetches CONFIGVALUE for each comma-separated config name in one search and returns the
        /// values in a new dictionary keyed by the name as given. Example: "A,,B" drops the empty
        /// entry and filters with IN ('A','B').
        /// </summary>
        public static void GetALENTCONFIGInformation(string CommaSeparatedConfigNames, string PassedSessionLanguage, string PassesSessionTenantName
                                                            , string PassedSessionID, string PassedSessionUserID
                                                             , ref Dictionary<string, string> objDictConfigValues)
        {
            StringBuilder stringBuilderData = null;
            WelbezaSearch objSearch = null;
            string xmlSearchResult = null;
            string xmlSearchError = null;
            string[] arrNames = null;
            StringBuilder stringBuilderConfigNamesInClause = null;

            string[] delimiters = new string[] { "," };

            XPathDocument xpdoc = null;
            XPathNavigator xpNav = null;

            // The ref argument is replaced here, so anything the caller put in it is lost, and it
            // stays empty on a search error.
            objDictConfigValues = new Dictionary<string, string>();

            #region Build the In Clause for the config names
            // Names are not trimmed, so "A, B" queries and looks up " B" with its leading space.
            arrNames = CommaSeparatedConfigNames.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            stringBuilderConfigNamesInClause = new StringBuilder(100);
            for(int i=0; i<arrNames.Length; i++)
            {
                string curConfigName = arrNames[i];
                if (i == arrNames.Length - 1)
                {
                    stringBuilderConfigNamesInClause.Append("'" + curConfigName + "'");
                } 
                else
                {
                    stringBuilderConfigNamesInClause.Append("'" + curConfigName + "',");
                }
            }
            #endregion

            #region Framing Standard Search XML for the CONFIG

            stringBuilderData = new StringBuilder();
            stringBuilderData.AppendFormat(@"<SEARCH>
                    <TARGETOBJECT>CONFIGURATION</TARGETOBJECT>
                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                    <TARGETENTITY>
                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                        <SELECTLIST>
                            <EXPRESSION>
                                <FIELDNAME>CONFIGNAME</FIELDNAME>
                                <ALIAS>CONFIGNAME</ALIAS>
                            </EXPRESSION>
                            <EXPRESSION>
                                <FIELDNAME>CONFIGVALUE</FIELDNAME>
                                <ALIAS>CONFIGVALUE</ALIAS>
                            </EXPRESSION>
                            <EXPRESSION>
                                <FIELDNAME>CONFIGCATEGORY</FIELDNAME>
                                <ALIAS>CONFIGCATEGORY</ALIAS>
                            </EXPRESSION>
                        </SELECTLIST>
                        <FILTERLIST>
                            <FILTER>
                                <FILTERID>1</FILTERID>
                                <EXPRESSION>CONFIGNAME</EXPRESSION>
                                <OPERATOR>IN</OPERATOR>
                                <EXPRESSIONVALUE>({4})</EXPRESSIONVALUE>
                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                
                            </FILTER>                            
                        </FILTERLIST>                        
                    </TARGETENTITY>
                </SEARCH>", PassedSessionLanguage, PassesSessionTenantName, PassedSessionUserID, PassedSessionID, stringBuilderConfigNamesInClause.ToString());
            #endregion

            objSearch = new WelbezaSearch();
            xmlSearchError = objSearch.GetHierarchialData(stringBuilderData.ToString(), ref xmlSearchResult);

            // Results are used only when the search reports no error text and returns XML.
            if (string.IsNullOrEmpty(xmlSearchError) && xmlSearchResult != null)
            {
                xpdoc = new XPathDocument(new System.IO.StringReader(xmlSearchResult));
                xpNav = xpdoc.CreateNavigator();

                // Now we have the configurations, lets get the config values in order and store them in the dictionary                

                for(int i=0; i<arrNames.Length; i++)
                {
                    String queriedConfig = arrNames[i];

                    // The lookup walks the requested names, not the result rows, so a name with no
                    // matching row is absent from the dictionary. The XPath text comparison is
                    // exact even though the filter is marked case-insensitive, so a row that
                    // differs only in case is not picked up. A name listed twice makes
                    // Dictionary.Add throw ArgumentException.
                    XPathNavigator xpNavConfiguration = xpNav.SelectSingleNode("CONFIGURATIONCOLLECTION/CONFIGURATION[CONFIGNAME/text()='" + queriedConfig + "']");
                    if (xpNavConfiguration != null)
                    {
                        objDictConfigValues.Add(queriedConfig, xpNavConfiguration.SelectSingleNode("CONFIGVALUE").Value);
                    }
                }
            }

        }

        #region "INTERNAL METHODS"

        /// <summary>
        /// Used internally for a virtual resource or when its a forecast user in Activity requirements, to format the 
        /// contributor name along with the flag IsPrimaryContributor
        /// </summary>
        /// <param name="xpNavUser"></param>
        /// <param name="IsPrimaryContributor"></param>
        /// <param name="TenantName"></param>
        /// <param name="Language"></param>
        /// <returns></returns>
        private string GetFormattedContributorName(XPathNavigator xpNavUser, bool IsPrimaryContributor, string TenantName, string Language)
        {
            // The localized obsolete label is appended when ISOBSOLETE is "1", and the primary
            // label after it, so an obsolete primary shows both labels in that order.
            string str_fmtname = null;
            str_fmtname = ALCommon.FormatUserName(xpNavUser.OuterXml, TenantName, Language);
            if (xpNavUser.SelectSingleNode("RESOURCEDEF_USER/RESOURCEDEF/ISOBSOLETE") != null)
            {
                if (xpNavUser.SelectSingleNode("RESOURCEDEF_USER/RESOURCEDEF/ISOBSOLETE").Value == "1")
                    str_fmtname = str_fmtname + " (" + Localization.GetStringByPath("ALResource", TenantName, Language, "Obsolete_Shared") + ")";
            }
            if (IsPrimaryContributor)
                str_fmtname = str_fmtname + " (" + Localization.GetStringByPath("ALResource", TenantName, Language, "PrimaryContributor_Shared")  + ")";

            return str_fmtname;
        }
        #endregion
    }
}
