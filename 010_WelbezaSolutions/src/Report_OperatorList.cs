namespace Welbeza.Solutions
{
    /// <summary>
    /// The filter operators of a report FILTER (OPERATOR element), by the names the filter builders parse.
    /// </summary>
    public enum Report_OperatorList
    {
        EQUALTO,
        NOTEQUALTO,
        GREATERTHAN,
        LESSTHAN,
        GREATERTHANEQUALTO,
        LESSTHANEQUALTO,
        LIKE,
        NOTLIKE,
        STARTSWITH,
        ENDSWITH,
        CONTAINS,
        IN,
        NOTIN,
        INRANGE
    }
}
