namespace Welbeza
{
    /// <summary>
    /// XML helpers.
    /// </summary>
    public partial class ALXmlUtil
    {
        /// <summary>
        /// The value as an XPath 1.0 string literal. XPath 1.0 literals have no escape character, so
        /// the value is wrapped in the quote kind it does not contain, and built with concat() when
        /// it contains both: a'b"c gives concat('a',"'",'b"c').
        /// </summary>
        public static string GetXpathValueString(string Value)
        {
            if (Value == null)
            {
                Value = string.Empty;
            }
            if (Value.IndexOf('\'') < 0)
            {
                return "'" + Value + "'";
            }
            if (Value.IndexOf('"') < 0)
            {
                return "\"" + Value + "\"";
            }
            return "concat('" + Value.Replace("'", "',\"'\",'") + "')";
        }
    }
}
