namespace Welbeza.Solutions
{
    /// <summary>
    /// The database types of a tenant's CONFIGURATION/DATABASE/DATABASETYPE setting (compared upper-cased).
    /// </summary>
    public enum CONNECTIONDATABASETYPE
    {
        SQLSERVER,
        SQLEXPRESS,
        ORACLE,
        ORACLEEXPRESS,
        TERADATA
    }
}
