namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// Sort settings handed to a list sort stylesheet as the extension object urn:ListControl.
    /// </summary>
    public class SortInfo
    {
        public string SortColumn;
        public string SortOrder;
        public string SortDataType;

        public string GetSortColumn()
        {
            return SortColumn;
        }

        /// <summary>
        /// "ascending" or "descending", as xsl:sort takes it.
        /// </summary>
        public string GetSortOrder()
        {
            return SortOrder != null && SortOrder.ToUpperInvariant().StartsWith("DESC") ? "descending" : "ascending";
        }

        /// <summary>
        /// "number" or "text", as xsl:sort takes it.
        /// </summary>
        public string GetSortDataType()
        {
            string dataType = SortDataType == null ? "" : SortDataType.ToUpperInvariant();
            return dataType == "NUMBER" || dataType == "NUMERIC" || dataType == "CURRENCY" || dataType == "INTEGER" ? "number" : "text";
        }
    }
}
