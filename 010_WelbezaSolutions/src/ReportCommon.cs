/*
 * Builds the database-specific parts of Crystal Reports runs. For one tenant, language, session
 * and user, it fills report parameters, colours report sections, exports reports to files and runs
 * SQL Server queries and stored procedures. It also turns filter definitions into SQL condition
 * text for SQL Server, Teradata and Oracle. The constructor reads the tenant's database settings
 * into fields, and every later method branches on m_DatabaseType. Filter text is built in layers:
 * an operator name is mapped to a SQL symbol, the value is escaped and quoted, and then the clause
 * is assembled. Date filters arrive as XML and are formatted per database by ConvertDate.
 */
using System;

using System.Collections.Generic;

using System.Data;

using System.Data.SqlClient;

using System.Text;

using CrystalDecisions.CrystalReports.Engine;

using CrystalDecisions.Shared;

using Welbeza.Solutions;

using System.Xml;

using XPath = System.Xml.XPath;

using System.Drawing;

using System.IO;

using System.Configuration;

using Welbeza;

using WSCommonHeader = Welbeza.WebServices.ALReportWS;




namespace Welbeza.Solutions

{

    /// <summary>
    /// Each instance is tied to the session, user, tenant and language given to its constructor. No
    /// database connection is kept between calls: every query method creates its own SqlConnection
    /// from m_ConnectionString and releases it before returning. All database-dependent methods
    /// need the constructor's config lookup to have set m_DatabaseType first.
    /// </summary>
    public class ReportCommon

    {

        //ESCAPE '\\'

        private const string TDEscapeCharacter = @"ESCAPE '\\'";


        /// <summary>
        /// Decrypted connection string. It opens every SqlConnection here, and
        /// setDatabaseInformation also parses it as "key=value;key=value", so the exact key
        /// spelling it checks must match this text.
        /// </summary>
        private string m_ConnectionString;

        /// <summary>
        /// Decrypted from the CONNECTIONSTRINGFORSP setting and kept next to m_ConnectionString.
        /// None of the methods shown here read it.
        /// </summary>
        private string m_ConnectionStringSP;

        private string m_TenantName;

        private string m_Language;

        private string m_SessionID;

        private string m_UserID;

        public string strOrderByClause;

        /// <summary>
        /// Upper-case database kind, such as SQLSERVER, SQLEXPRESS, TERADATA, ORACLE or
        /// ORACLEEXPRESS, used by every switch in the class. It stays null when the tenant has no
        /// database configuration, and every switch then takes its default or no-match path.
        /// </summary>
        public string m_DatabaseType;

        /// <summary>
        /// Key looked up in the application's appSettings by GetReportXMLPath. When that setting is
        /// non-empty it replaces the installation directory as the root of report XML paths.
        /// </summary>
        public const string SharedDriveRoot = "SHAREDDRIVEROOT";


        private string LogRptPath;




        /// <summary>
        /// Stores the four context values first, so GetCommonUrlParam, GetReportFooter and
        /// DeleteSelectedValueXml can work even when the database settings are missing. It then
        /// loads the tenant's CONFIGURATION/DATABASE node. If DATABASETYPE, CONNECTIONSTRING or
        /// CONNECTIONSTRINGFORSP is absent under that node, SelectSingleNode returns null and
        /// reading .Value throws a NullReferenceException out of the constructor.
        /// </summary>
        public ReportCommon(string SessionID, string UserID, string TenantName, string Language)

        {

            XmlNode xmlNodeDatabaseConfig = null;

            XPath.XPathNavigator DatabaseConfigSettings = null;

            StringBuilder strLogger = new StringBuilder();

            
            string ReportXmlPath;

            
            m_TenantName = TenantName;

            m_Language = Language;

            m_SessionID = SessionID;

            m_UserID = UserID;

           

            #region log code

            ReportXmlPath = RegistrySettings.ReadValue(@"SOFTWARE\WELBEZA", "Installed Path");

            strLogger = new StringBuilder();

            #endregion


            // The node comes back through the ref argument. If it is still null afterwards, all
            // three database fields stay null and the object can only be used for work that does
            // not touch the database.
            ALCommon.GetTenantSettingNode(TenantName, "CONFIGURATION/DATABASE", ref xmlNodeDatabaseConfig);

            if (xmlNodeDatabaseConfig != null)

            {

                DatabaseConfigSettings = xmlNodeDatabaseConfig.CreateNavigator();

                // Upper-casing the value lets config files spell the type in any case, because
                // every later comparison is against upper-case literals or enum member names.
                m_DatabaseType = DatabaseConfigSettings.SelectSingleNode("DATABASETYPE").Value.ToUpper();

                // Both connection strings are stored encrypted in tenant config and are decrypted
                // once here. Later methods use the plain text without decrypting again.
                m_ConnectionString = ALCommon.Decrypt(DatabaseConfigSettings.SelectSingleNode("CONNECTIONSTRING").Value);

                m_ConnectionStringSP = ALCommon.Decrypt(DatabaseConfigSettings.SelectSingleNode("CONNECTIONSTRINGFORSP").Value);

            }

        }



        /// <summary>
        /// Adds a new ParameterField named paramName to the caller's paramFields collection. It
        /// does not touch any ReportDocument, so the caller must attach paramFields to a viewer or
        /// report afterwards. With IsMultipalVal false, paramValue becomes the single discrete
        /// value unchanged, including null or "".
        /// </summary>
        public void AddParameter(string paramName, string paramValue, ParameterFields paramFields, bool IsMultipalVal)

        {

            ParameterField updateField = null;

            ParameterDiscreteValue discreteValue = null;

            string temp = null;

            string parameters = null;

            string[] IdcSplit = null;

            string[] delete = null;

            try

            {

                updateField = new ParameterField();

                updateField.ParameterFieldName = paramName;

                if (IsMultipalVal)

                {

                    // "$AL$" is the separator between values in a multi-value string. Splitting on
                    // it turns one argument into several discrete values of the same parameter.
                    delete = new string[] {"$AL$"};

                    parameters = paramValue;

                    // Peels off one value per pass. For "A$AL$B$AL$C", the passes yield "A" and
                    // then "B", and on the last pass "C" with nothing left. That gives three
                    // discrete values, in order. A null paramValue throws here when .Length is
                    // read, and an empty one adds no values at all.
                    while (parameters.Length > 0)

                    {

                        // The count of 2 splits only at the first separator, so the rest of the
                        // string is carried to the next pass unchanged.
                        IdcSplit = parameters.Split(delete, 2, StringSplitOptions.RemoveEmptyEntries);

                        temp = IdcSplit[0];

                        discreteValue = new ParameterDiscreteValue();

                        discreteValue.Value = temp;

                        updateField.CurrentValues.Add(discreteValue);

                        // When no separator remains, the split returns a single element, and
                        // setting parameters to "" ends the loop.
                        if (IdcSplit.Length > 1)

                            parameters = IdcSplit[1];

                        else

                            parameters = "";

                    }

                }

                else

                {

                    discreteValue = new ParameterDiscreteValue();

                    discreteValue.Value = paramValue;

                    updateField.CurrentValues.Add(discreteValue);                  
                }

                // The field is added whether it received one value or many. A duplicate paramName
                // is added again as a second entry rather than merged.
                paramFields.Add(updateField);
            }

            catch (System.SystemException sysExObj)

            {

                throw sysExObj;

            }
                  

        }



        /// <summary>
        /// Sets a parameter directly on oRptDoc. For a single value, SetParameterValue is used and
        /// paramFields is not touched, so it may be null in that case. For multiple values, the
        /// "$AL$"-separated list is parsed as in the other overload. The values are then applied to
        /// the report's own parameter definition and also recorded in paramFields.
        /// </summary>
        public void AddParameter(ReportDocument oRptDoc, string paramName, string paramValue, ParameterFields paramFields, bool IsMultipalVal)

        {

            string temp = null;

            string parameters = null;

            string[] IdcSplit = null;

            string[] delete = null;

            ParameterField updateField = null;

            ParameterDiscreteValue discreteValue = null;

            try

            {

                if (IsMultipalVal)

                {

                    updateField = new ParameterField();

                    updateField.ParameterFieldName = paramName;

                    delete = new string[] {"$AL$"};

                    parameters = paramValue;

                    while (parameters.Length > 0)

                    {

                        IdcSplit = parameters.Split(delete, 2, StringSplitOptions.RemoveEmptyEntries);

                        temp = IdcSplit[0];

                        discreteValue = new ParameterDiscreteValue();

                        discreteValue.Value = temp;

                        updateField.CurrentValues.Add(discreteValue);

                        if (IdcSplit.Length > 1)

                            parameters = IdcSplit[1];

                        else

                            parameters = "";

                    }

                    // Recording the field in paramFields keeps the caller's collection in step
                    // with what the report document receives on the next line.
                    paramFields.Add(updateField);

                    // ApplyCurrentValues looks up paramName in the report's data definition. The
                    // report must therefore already define a parameter with exactly this name, or
                    // the indexer lookup fails.
                    oRptDoc.DataDefinition.ParameterFields[paramName].ApplyCurrentValues(updateField.CurrentValues);

                }

                else

                {

                    // SetParameterValue replaces any current value of the named parameter with
                    // paramValue.
                    oRptDoc.SetParameterValue(paramName, paramValue);

                }

            }

            catch (System.SystemException sysExObj)

            {

                throw sysExObj;

            }

        }



        /// <summary>
        /// Sets a report section's CSS class and background colour. The colour comes from the
        /// CSSCLASS entry whose Name attribute equals CssName in the colour map document. When no
        /// entry matches, GetRGBColor leaves 255,255,255, so the section is set to white, while the
        /// CssClass is still applied.
        /// </summary>
        public void Apply_Style(Section SectionObj, string CssName, System.Xml.XmlDocument MapXmlDoc)

        {

            XmlNode RGBNode = null;

            int iRed = 255, iGreen = 255, iBlue = 255;

            Color cellColor;

            try

            {

                // CssName is placed inside the XPath predicate between single quotes. The lookup
                // is an exact, case-sensitive match on the Name attribute.
                RGBNode = MapXmlDoc.SelectSingleNode(@"REPORT_CSS_COLOR_MAP/CSSCLASS[@Name='" + CssName + "']");

                // Red, Green and Blue are read from attributes of the matched node. Empty
                // attribute values keep the default 255 for that channel.
                GetRGBColor(RGBNode, out iRed, out iGreen, out iBlue);

                // Color.FromArgb takes red, green and blue in the 0–255 range. A configured value
                // outside that range makes this call throw an ArgumentException.
                cellColor = Color.FromArgb(iRed, iGreen, iBlue);

                SectionObj.SectionFormat.CssClass = CssName;

                SectionObj.SectionFormat.BackgroundColor = cellColor;

            }



            catch (Exception ex)

            {

                throw ex;

            }

        }



        /// <summary>
        /// Writes the report to disk in the requested format and returns the extension that was
        /// added to the path. For example, ExportPath "C:\out\r1" with "PDF" writes C:\out\r1.pdf
        /// and returns ".pdf". Format names are matched exactly and case-sensitively. Any other
        /// value exports nothing and returns null, so callers can detect an unsupported format by
        /// the null result.
        /// </summary>
        public string ExportReport(ReportDocument oRptDoc, string ExportPath, string ExportFormat)

        {

            string ExportExtension = null;

            try

            {

                // ExportPath is extended locally before ExportToDisk, so the caller's string is
                // not changed. The caller rebuilds the full file name from its own path plus the
                // returned extension.
                if (ExportFormat == "PDF")

                {

                    ExportExtension = ".pdf";

                    ExportPath = ExportPath + ".pdf";

                    oRptDoc.ExportToDisk(ExportFormatType.PortableDocFormat, ExportPath);

                }

                else if (ExportFormat == "EXCEL")

                {

                    ExportExtension = ".xls";

                    ExportPath = ExportPath + ".xls";

                    oRptDoc.ExportToDisk(ExportFormatType.Excel, ExportPath);

                }

                else if (ExportFormat == "RAW_EXCEL") // To Preserve \t characters

                {

                    // EXCEL and RAW_EXCEL both produce .xls. They differ only in the Crystal
                    // export type, Excel versus ExcelRecord.
                    ExportExtension = ".xls";

                    ExportPath = ExportPath + ".xls";

                    oRptDoc.ExportToDisk(ExportFormatType.ExcelRecord, ExportPath);

                }

                else if (ExportFormat == "WORD")

                {

                    ExportExtension = ".doc";

                    ExportPath = ExportPath + ".doc";

                    oRptDoc.ExportToDisk(ExportFormatType.WordForWindows, ExportPath);

                }

                // ExportExtension is still null here when no branch matched.
                return ExportExtension;

            }

            catch (Exception ex)

            {

                throw ex;

            }

        }



        /// <summary>
        /// Runs a stored procedure on SQL Server or SQL Express and returns every result set it
        /// produces as tables of one DataSet. For any other database type, or when m_DatabaseType
        /// is null, it returns null without contacting a server. Parameters are passed as XML in
        /// SPDynamicParams (see AssignDynamicParamsforSQL). The TableName argument plays no part in
        /// the result.
        /// </summary>
        public DataSet getStoredProcedureInformation(string StoreProcedureName, string SPDynamicParams, string TableName)

        {

            SqlConnection dbconnection = null;

            SqlCommand dbcommand = null;

            SqlDataAdapter SQLDataAdapterObj = null;

            DataSet CommandDataSetObj = null;



            try

            {



                // The stored type string is compared with enum member names, so the values in
                // tenant config must be spelled like those members after upper-casing.
                if (m_DatabaseType == CONNECTIONDATABASETYPE.SQLSERVER.ToString() || m_DatabaseType == CONNECTIONDATABASETYPE.SQLEXPRESS.ToString())

                {

                    dbconnection = new SqlConnection(m_ConnectionString);

                    dbcommand = new SqlCommand();

                    CommandDataSetObj = new DataSet();



                    dbcommand.Connection = dbconnection;

                    dbcommand.CommandType = CommandType.StoredProcedure;

                    dbcommand.CommandText = StoreProcedureName;

                    // A CommandTimeout of 0 lets the procedure run without a client-side time
                    // limit, which suits long report queries.
                    dbcommand.CommandTimeout = 0;

                    // Parameters must be added before the adapter is created and run. The command
                    // is passed by ref only so the helper can add to its Parameters collection.
                    AssignDynamicParamsforSQL(SPDynamicParams, ref dbcommand);

                    SQLDataAdapterObj = new SqlDataAdapter(dbcommand);

                    // Fill opens the closed connection itself and closes it again when it
                    // finishes, so no explicit Open call is needed here.
                    SQLDataAdapterObj.Fill(CommandDataSetObj);

                   

                    dbcommand.Dispose();

                    dbconnection.Close();

                    dbconnection.Dispose();

                }
            }

            catch (System.SystemException excep)

            {

                throw excep;

            }
            

            // The result is null when the database type did not match. On SQL Server it is a
            // DataSet that may hold zero tables if the procedure returns no rows set.
            return CommandDataSetObj;

        }



        private void AssignDynamicParamsforSQL(string SPDynamicParams, ref SqlCommand SQLCmdObj)

        {

            XPath.XPathDocument xmlDocument = null;

            XPath.XPathNavigator xmlNavigator = null;

            XPath.XPathNodeIterator xmlNodeIterator = null;

            string ParamName = null;

            string ParamValue = null;



            try

            {

                // Skipping parsing on null or empty input is what lets getTableInformation(Query)
                // pass null for a query without parameters.
                if (!string.IsNullOrEmpty(SPDynamicParams))

                {

                    xmlDocument = new XPath.XPathDocument(new System.IO.StringReader(SPDynamicParams));

                    xmlNavigator = xmlDocument.CreateNavigator();

                    // The path is relative to the document root, so PARAMLIST must be the root
                    // element. Any other root yields no matches and adds no parameters.
                    xmlNodeIterator = xmlNavigator.Select("PARAMLIST/PARAM");

                    while (xmlNodeIterator.MoveNext())

                    {

                        ParamName = xmlNodeIterator.Current.SelectSingleNode("NAME").Value;

                        ParamValue = xmlNodeIterator.Current.SelectSingleNode("VALUE").Value;

                        // AddWithValue infers the SQL type from the .NET value, so every parameter
                        // goes to the server as a string. A PARAM missing NAME or VALUE throws a
                        // NullReferenceException when .Value is read.
                        SQLCmdObj.Parameters.AddWithValue(ParamName, ParamValue);

                    }

                }

            }

            catch (Exception excep)

            {

                throw excep;

            }

        }



        /// <summary>
        /// Builds the Crystal ConnectionInfo for report tables by taking m_ConnectionString apart
        /// rather than asking a provider for it. Each database family reads its own key for the
        /// database name. For an unknown or null database type, an empty ConnectionInfo is returned
        /// with none of its fields set.
        /// </summary>
        public ConnectionInfo setDatabaseInformation()

        {

            ConnectionInfo DBConnInfo = null;

            string DataSource = null;

            string Password = null;

            string DBName = null;

            string UserID = null;

            string[] Config = null;

            string TableName = null;



            try

            {
                

                DBConnInfo = new ConnectionInfo();

                switch (m_DatabaseType)

                {

                    case "SQLSERVER":

                    case "SQLEXPRESS":

                        // The connection string is split into "key=value" segments. An empty
                        // segment after a trailing ';' has an empty key, matches nothing, and is
                        // skipped.
                        Config = m_ConnectionString.Split(';');

                        for (int j = 0; j < Config.Length; j++)

                        {

                            // The variable TableName holds the key of the segment. Keys are
                            // matched exactly and case-sensitively, so "Data Source" matches but
                            // "data source" or "Data Source " with a trailing space do not.
                            TableName = Config[j].Split('=')[0];

                            // Split('=')[1] keeps only the text between the first and second '='.
                            // A value that itself contains '=' is shortened to the part before
                            // that character.
                            if (TableName == "Data Source")

                                DataSource = Config[j].Split('=')[1];

                            if (TableName == "Initial Catalog")

                                DBName = Config[j].Split('=')[1];

                            if (TableName == "User Id")

                                UserID = Config[j].Split('=')[1];

                            if (TableName == "Password")

                                Password = Config[j].Split('=')[1];

                        }

                        // A key missing from the string leaves the matching property null, and
                        // Crystal receives it that way.
                        DBConnInfo.ServerName = DataSource;

                        DBConnInfo.DatabaseName = DBName;

                        DBConnInfo.UserID = UserID;

                        DBConnInfo.Password = Password;

                        break;


                    case "ORACLE":

                    case "ORACLEEXPRESS":


                        Config = m_ConnectionString.Split(';');

                        for (int j = 0; j < Config.Length; j++)
                        {

                            TableName = Config[j].Split('=')[0];

                            if (TableName == "Data Source")
                            {
                                DataSource = Config[j].Split('=')[1];
                            }

                            // For Oracle the database name is always "", because the Oracle Data
                            // Source already identifies the database. The assignment sits inside
                            // the loop but gives the same result on every pass.
                            DBName = "";

                            if (TableName == "User Id")
                            {
                                UserID = Config[j].Split('=')[1];
                            }

                            if (TableName == "Password")
                            {
                                Password = Config[j].Split('=')[1];
                            }
                        }
                                                

                        DBConnInfo.ServerName = DataSource;

                        DBConnInfo.DatabaseName = DBName;

                        DBConnInfo.UserID = UserID;

                        DBConnInfo.Password = Password;

                        break;
                       

                    case "TERADATA":

                        Config = m_ConnectionString.Split(';');

                        for (int j = 0; j < Config.Length; j++)

                        {

                            TableName = Config[j].Split('=')[0];

                            if (TableName == "Data Source")

                                DataSource = Config[j].Split('=')[1];

                            // Teradata names its database "Default Database", where SQL Server
                            // uses "Initial Catalog". This is the only key difference between
                            // these two branches.
                            if (TableName == "Default Database")

                                DBName = Config[j].Split('=')[1];

                            if (TableName == "User Id")

                                UserID = Config[j].Split('=')[1];

                            if (TableName == "Password")

                                Password = Config[j].Split('=')[1];

                        }

                        DBConnInfo.ServerName = DataSource;

                        DBConnInfo.DatabaseName = DBName;

                        DBConnInfo.UserID = UserID;

                        DBConnInfo.Password = Password;

                        break;


                }

            }

            catch (Exception ex)

            {

                throw ex;

            }

            // The same object is returned for every path, so callers always get a non-null
            // ConnectionInfo unless parsing throws.
            return DBConnInfo;

        }



        /// <summary>
        /// Convenience overload for a query that takes no parameters.
        /// </summary>
        public DataSet getTableInformation(string Query)

        {

            return getTableInformation(Query, null);

        }



        /// <summary>
        /// Runs a text query on SQL Server or SQL Express, with optional parameters from a
        /// PARAMLIST XML, and returns the rows as a DataSet. For other database types it returns
        /// null. Unlike the stored-procedure method there is no try/catch, so SQL and XML errors
        /// reach the caller directly, and the default command timeout applies.
        /// </summary>
        public DataSet getTableInformation(string Query, string QryDynamicParams)

        {

            SqlConnection dbconnection = null;

            SqlCommand dbcommand = null;

            SqlDataAdapter SQLDataAdapterObj = null;

            DataSet CommandDataSetObj = null;



            if (m_DatabaseType == CONNECTIONDATABASETYPE.SQLEXPRESS.ToString() || m_DatabaseType == CONNECTIONDATABASETYPE.SQLSERVER.ToString())

            {

                dbconnection = new SqlConnection(m_ConnectionString);

                dbcommand = new SqlCommand();

                dbcommand.Connection = dbconnection;

                CommandDataSetObj = new DataSet();

                dbcommand.CommandType = CommandType.Text;

                dbcommand.CommandText = Query;

                AssignDynamicParamsforSQL(QryDynamicParams, ref dbcommand);

                SQLDataAdapterObj = new SqlDataAdapter(dbcommand);

                // Fill manages opening the connection, and any result sets returned by the query
                // become tables in order.
                SQLDataAdapterObj.Fill(CommandDataSetObj);

                dbcommand.Dispose();

                dbconnection.Close();

            }


            return CommandDataSetObj;

        }



        /// <summary>
        /// Looks up the FONT/FONTCOLOR node of the named CSS class and returns its colour as
        /// "R,G,B". For example, Red 10, Green 20 and Blue 30 give "10,20,30", and a missing node
        /// gives "255,255,255". FontName, FontSize and FontAlignment are set to empty strings on
        /// every path.
        /// </summary>
        public void ApplyFontStyle(string CSSClassName, System.Xml.XmlDocument MapXmlDoc, out string FontColor, out string FontName, out string FontSize, out string FontAlignment)

        {

            XmlNode RGBNode = null;

            int iRed = 255, iGreen = 255, iBlue = 255;

            try

            {

                FontColor = string.Empty;

                FontName = string.Empty;

                FontSize = string.Empty;

                FontAlignment = string.Empty;

                // The XPath walks from the CSSCLASS element matched by name down to its
                // FONT/FONTCOLOR child, which carries the colour attributes.
                RGBNode = MapXmlDoc.SelectSingleNode(@"REPORT_CSS_COLOR_MAP/CSSCLASS[@Name='" + CSSClassName + "']/FONT/FONTCOLOR");

                GetRGBColor(RGBNode, out iRed, out iGreen, out iBlue);

                // The plain comma-separated form is what callers receive, not a Color object.
                FontColor = iRed.ToString() + "," + iGreen.ToString() + "," + iBlue.ToString();



            }

            catch (System.Exception exp)

            {

                // The out parameters must be assigned before the method leaves, even by an
                // exception, so they are cleared before the rethrow.
                FontColor = string.Empty;

                FontName = string.Empty;

                FontSize = string.Empty;

                FontAlignment = string.Empty;

                throw exp;

            }

        }



        /// <summary>

        /// Replacing the query escape characters

        /// </summary>

        public string HandleSpecialCharactersForReport(string Operator, string InputValue)

        {

            // Escapes a value for a SQL Server LIKE pattern when Operator is LIKE, in any letter
            // case. Other operators return InputValue unchanged. A null Operator or InputValue
            // throws a NullReferenceException.
            string Op_Operator = null;



            try

            {

                Op_Operator = Operator.ToUpper();

                switch (Op_Operator)

                {

                    case "LIKE":

                        if (InputValue.Contains("["))

                        {

                            // '[' is handled first because the later replacements insert '['
                            // characters of their own, and those must not be escaped again. For
                            // example, "a[b%" becomes "a[[]b%" and then "a[[]b[%]".
                            InputValue = InputValue.Replace("[", "[[]");

                        }



                        if (InputValue.Contains("%"))

                        {

                            InputValue = InputValue.Replace("%", "[%]");

                        }



                        if (InputValue.Contains("_"))

                        {

                            InputValue = (InputValue.Replace("_", "[_]"));

                        }



                        if (InputValue.Contains("'"))

                        {

                            // Each single quote becomes four. After the text passes through two
                            // levels of SQL quote unescaping, that leaves one literal quote.
                            InputValue = InputValue.Replace("'", "''''");

                        }



                        break;

                }

            }

            catch (System.Exception exp)

            {

                throw exp;

            }



            return InputValue;

        }



        /// <summary>
        /// Produces the condition text for one report filter on the configured database, for
        /// example " Qty  &gt; 5" for GREATERTHAN 5 on an INTEGER field. Oracle types, unknown
        /// types and a null type all return null. OracleGetFilterValue is not reached from here.
        /// </summary>
        public string GetFilterValue(string AliasName, string FieldName, string Operator, string FieldValue, string Datatype, bool IsCaseSensitive)

        {

            switch (m_DatabaseType)

            {

                case "SQLEXPRESS":

                case "SQLSERVER":

                    return SQLGetFilterValue(AliasName, FieldName, Operator, FieldValue, Datatype, IsCaseSensitive);

                case "TERADATA":

                    return TDGetFilterValue(AliasName, FieldName, Operator, FieldValue, Datatype, IsCaseSensitive);

                default:

                    return null;

            }

        }



        /// <summary>
        /// Runs a statement that returns no rows on SQL Server or SQL Express. Errors are reported
        /// through the return value instead of an exception: null means success, or no action for
        /// another database type, and any other value is the exception's message.
        /// </summary>
        public string ExecuteQuery(string QueryString, string QryDynamicParams)

        {

            SqlConnection dbconnection = null;

            SqlCommand dbcommand = null;




            try

            {

                if (m_DatabaseType == CONNECTIONDATABASETYPE.SQLEXPRESS.ToString() || m_DatabaseType == CONNECTIONDATABASETYPE.SQLSERVER.ToString())

                {

                    dbconnection = new SqlConnection(m_ConnectionString);

                    // The connection is opened explicitly here because ExecuteNonQuery, unlike a
                    // data adapter, does not open it.
                    dbconnection.Open();

                    dbcommand = new SqlCommand();

                    dbcommand.Connection = dbconnection;

                    DataSet CommandDataSetObj = new DataSet();

                    dbcommand.CommandType = CommandType.Text;

                    dbcommand.CommandText = QueryString;

                    AssignDynamicParamsforSQL(QryDynamicParams, ref dbcommand);

                    dbcommand.ExecuteNonQuery();

                    dbcommand.Dispose();

                    dbconnection.Close();

                }
              

            }

            catch (Exception exp)

            {

                // Every exception, including XML errors from the parameter list, is turned into
                // its message text here.
                return exp.Message;

            }

            return null;


        }



        /// <summary>
        /// Delegates to ALReportHelper, passing the tenant and language stored when this object was
        /// constructed.
        /// </summary>
        public string GetReportFooter(string UserName)

        {

            return Welbeza.ALReportHelper.GetReportFooter(m_TenantName, m_Language, UserName);

        }



        /// <summary>
        /// Deletes the temporary XML selection files of one report field from the session's temp
        /// folder. Which files are deleted depends on the field's UIType attribute, compared
        /// without regard to case. Missing files are skipped. Fields whose UIType is neither
        /// CUSTOMSELECTION nor SPECIALTYPE leave everything untouched.
        /// </summary>
        public void DeleteSelectedValueXml(XPath.XPathNavigator FieldNode, string ReportName, string FormID)

        {

            string UIType = null;

            string FieldName = null;

            string PersistantDataSource = null;

            string TableName = null;

            string ALTempPath = null;

            StringBuilder strXmlFilePath = null;

            System.IO.FileInfo oFileObj = null;



            UIType = FieldNode.GetAttribute("UIType", "");

            FieldName = FieldNode.GetAttribute("Name", "");



            strXmlFilePath = new StringBuilder(60);



            // The file names are appended straight after this path with no separator added, so the
            // paths point inside the temp folder only if GetTempPath returns a path that ends with
            // one.
            ALTempPath = ALSolutionCommon.GetTempPath(m_SessionID);



            // A CUSTOMSELECTION field can have two files: a tree input named after its data
            // source, and an output file named after the form and field.
            if (string.Compare(UIType, "CUSTOMSELECTION", true) == 0)

            {

                PersistantDataSource = FieldNode.GetAttribute("DataSource", "");

                // A TABLE source uses the TableName attribute and a NAMEDHIERARCHY source uses
                // NamedHierarchyID. Any other source leaves TableName null, so the tree input file
                // is skipped.
                if (string.Compare(PersistantDataSource, "TABLE", true) == 0)

                    TableName = FieldNode.GetAttribute("TableName", "");

                else if (string.Compare(PersistantDataSource, "NAMEDHIERARCHY", true) == 0)

                    TableName = FieldNode.GetAttribute("NamedHierarchyID", "");



                if (!string.IsNullOrEmpty(TableName))

                {

                    // For example, temp path "T\" and table "Products" give
                    // "T\Products_TreeInput.xml".
                    strXmlFilePath.AppendFormat("{0}{1}_TreeInput.xml", ALTempPath, TableName);

                    if (System.IO.File.Exists(strXmlFilePath.ToString()))

                    {

                        oFileObj = new System.IO.FileInfo(strXmlFilePath.ToString());

                        oFileObj.Delete();

                        oFileObj = null;

                    }

                    // The builder is emptied after each use so it can hold the next path.
                    strXmlFilePath.Remove(0, strXmlFilePath.Length);

                }



                // For example, form "F1" and field "Region" give "T\F1_Region_Output.xml".
                strXmlFilePath.AppendFormat("{0}{1}_{2}_Output.xml", ALTempPath, FormID, FieldName);

                if (System.IO.File.Exists(strXmlFilePath.ToString()))

                {

                    oFileObj = new System.IO.FileInfo(strXmlFilePath.ToString());

                    oFileObj.Delete();

                    oFileObj = null;

                }

                strXmlFilePath.Remove(0, strXmlFilePath.Length);



                // The return stops a CUSTOMSELECTION field from also being treated as SPECIALTYPE
                // below.
                return;

            }





            if (string.Compare(UIType, "SPECIALTYPE", true) == 0)

            {

                // SPECIALTYPE files sit in a subfolder per report and field, for example
                // "T\Sales\Region\Input.xml" and "T\Sales\Region\Output.xml".
                strXmlFilePath.AppendFormat("{0}{1}\\{2}\\Input.xml", ALTempPath, ReportName, FieldName);

                if (System.IO.File.Exists(strXmlFilePath.ToString()))

                {

                    oFileObj = new System.IO.FileInfo(strXmlFilePath.ToString());

                    oFileObj.Delete();

                    oFileObj = null;

                }

                strXmlFilePath.Remove(0, strXmlFilePath.Length);



                strXmlFilePath.AppendFormat("{0}{1}\\{2}\\Output.xml", ALTempPath, ReportName, FieldName);

                if (System.IO.File.Exists(strXmlFilePath.ToString()))

                {

                    oFileObj = new System.IO.FileInfo(strXmlFilePath.ToString());

                    oFileObj.Delete();

                    oFileObj = null;

                }

                strXmlFilePath.Remove(0, strXmlFilePath.Length);

            }

        }



        /// <summary>
        /// Returns the stored context as a query-string fragment, for example
        /// "SessionID=12&amp;UserID=5&amp;TenantName=T&amp;Language=en". The values are inserted as
        /// they are, and there is no leading '?' or '&amp;', so the caller adds one.
        /// </summary>
        public string GetCommonUrlParam()

        {

            StringBuilder CommonUrlParam = null;



            CommonUrlParam = new StringBuilder(50);

            CommonUrlParam.AppendFormat(@"SessionID={0}&UserID={1}&TenantName={2}&Language={3}", m_SessionID, m_UserID, m_TenantName, m_Language);



            return CommonUrlParam.ToString();

        }



        public string GeneratePDFFromHtml(string SourcePath, string TargetPath)

        {

            return null;

        }



        public string GenerateExcelFromMHtml(string SourcePath, string TargetPath)

        {

            return null;

        }



        public string GenerateMHtmlFromHtml(string SourcePath, string TargetPath)

        {

            return null;

        }



        /// <summary>
        /// Maps a report category name to its "Reports - ..." section label. Matching is exact and
        /// case-sensitive, and "ALL" maps to "Reports - All". Any other value, including a
        /// different letter case, returns "". A null argument also falls to the default.
        /// </summary>
        public string GetSelectedSection(string ReportCatagory)

        {

            string SelectedSection = null;



            switch (ReportCatagory)

            {

                case "Strategic Planner":

                    SelectedSection = "Reports - Strategic Planner";

                    break;



                case "Marketing Workbench":

                    SelectedSection = "Reports - Marketing Workbench";

                    break;



                case "Approvals":

                    SelectedSection = "Reports - Approvals";

                    break;



                case "Digital Library":

                    SelectedSection = "Reports - Digital Library";

                    break;



                case "Site Builder":

                    SelectedSection = "Reports - Site Builder";

                    break;



                case "User Management":

                    SelectedSection = "Reports - User Management";

                    break;



                case "User Activities":

                    SelectedSection = "Reports - User Activities";

                    break;



                case "ALL":

                    SelectedSection = "Reports - All";

                    break;



                default:

                    SelectedSection = "";

                    break;





            }

            return SelectedSection;

        }



        /// <summary>
        /// Delegates to ALReportHelper with the tenant given as an argument, not the one stored in
        /// this object.
        /// </summary>
        public void ApplyObjectProperties(ReportDocument obj_RptDocument, string TenantName, string PrintFlag)

        {

            Welbeza.ALReportHelper.ApplyObjectProperties(obj_RptDocument, TenantName, PrintFlag);

        }



        /// <summary>
        /// Reads the Red, Green and Blue attributes of RGBNode into integers, starting from 255 for
        /// each. A null node keeps all three at 255, which is white. An empty attribute keeps 255
        /// for that channel.
        /// </summary>
        private void GetRGBColor(XmlNode RGBNode, out int iRed, out int iGreen, out int iBlue)

        {

            string RGBValue = null;



            try

            {

                // The out parameters must be assigned before any path returns, so the defaults are
                // set before the node is checked.
                iRed = 255;

                iGreen = 255;

                iBlue = 255;

                if (RGBNode != null)

                {

                    // A missing attribute makes GetNamedItem return null, so reading .Value
                    // throws. The catch block then resets the colours and rethrows.
                    RGBValue = RGBNode.Attributes.GetNamedItem("Red").Value;

                    if (RGBValue.Length > 0)

                        iRed = Convert.ToInt16(RGBValue);



                    RGBValue = RGBNode.Attributes.GetNamedItem("Green").Value;

                    if (RGBValue.Length > 0)

                        iGreen = Convert.ToInt16(RGBValue);



                    RGBValue = RGBNode.Attributes.GetNamedItem("Blue").Value;

                    if (RGBValue.Length > 0)

                        iBlue = Convert.ToInt16(RGBValue);

                }

            }

            catch (System.Exception exp)

            {

                iRed = 255;

                iGreen = 255;

                iBlue = 255;

                throw exp;

            }

        }



        /// <summary>
        /// Escapes a SQL Server filter value according to its operator and then hands it to
        /// ALSpecialCharHandling.EncodeSpecialCharacters. Null or empty input is returned as it is,
        /// without trimming or encoding. Other input is trimmed first, so a value of spaces only
        /// becomes "" before encoding.
        /// </summary>
        private string SQLReplaceEscapeCharacters(Report_OperatorList EnumString, string InputString)

        {

            StringBuilder TempString = null;



            if (!string.IsNullOrEmpty(InputString))

            {

                TempString = new StringBuilder();



                TempString.Append(InputString.Trim());



                // The switch uses the enum member's name, so the case labels must match
                // Report_OperatorList names exactly.
                switch (EnumString.ToString())

                {

                    // IN and NOTIN values are taken as a ready-made list and are only trimmed and
                    // encoded.
                    case "IN":

                    case "NOTIN":

                        break;



                    case "STARTSWITH":

                    case "ENDSWITH":

                    case "CONTAINS":

                    case "LIKE":



                        // Quotes are escaped first. The '[' replacement that follows never meets a
                        // bracket added by this step, because doubling quotes adds no brackets.
                        if (TempString.ToString().Contains("'"))

                        {

                            TempString.Replace("'", "''''");

                        }



                        // '[' must be escaped before '%' and '_', because their escapes add '['
                        // characters of their own. For example, "a[%" becomes "a[[]%" and then
                        // "a[[]%]".
                        if (TempString.ToString().Contains("["))

                        {

                            TempString.Replace("[", "[[]");

                        }



                        if (TempString.ToString().Contains("%"))

                        {

                            TempString.Replace("%", "[%]");

                        }



                        if (TempString.ToString().Contains("_"))

                        {

                            TempString.Replace("_", "[_]");

                        }



                        break;



                    // Equality and comparison values need no wildcard escaping, so only quotes are
                    // expanded, each to four. SQLGetStringValue wraps the value as N''…'', so
                    // after one level of quote unescaping, N''x'' reads as N'x' and '''' reads as
                    // ''.
                    case "EQUALTO":
                    default:

                        if (TempString.ToString().Contains("'"))

                        {

                            TempString.Replace("'", "''''");

                        }



                        break;

                }

                

                // Encoding runs after all escaping, on the same builder.
                ALSpecialCharHandling.EncodeSpecialCharacters(ref TempString);



                return TempString.ToString();

            }



            // This path returns null or "" unchanged.
            return InputString;

        }



        /// <summary>
        /// Escapes a value for Teradata and wraps it in the quoting and wildcards its operator
        /// needs, producing text that goes straight after the operator. For example, STARTSWITH
        /// with "50%" becomes '50\%%' followed by TDEscapeCharacter. That clause lets the database
        /// read the backslash as an escape, so the first % is literal and the second is a wildcard.
        /// </summary>
        public string TDGetStringValue(string FieldValue, string Operator)

        {

            StringBuilder FilterValue = new StringBuilder();



            // Enum.Parse is case-sensitive and throws an ArgumentException when Operator is not a
            // member name. The switch below upper-cases anyway, but that only matters for names
            // that already parsed.
            Report_OperatorList TempEnum = (Report_OperatorList)Enum.Parse(typeof(Report_OperatorList), Operator);

            FieldValue = TDReplaceEscapeCharacters(TempEnum, FieldValue);



            switch (Operator.ToUpper())
            {

                case "ENDSWITH":
                    // Only pattern operators get the escape clause, because only their values
                    // contain backslash escapes added by TDReplaceEscapeCharacters.
                    FilterValue.AppendFormat("'%{0}' {1}", FieldValue, TDEscapeCharacter);
                    break;



                case "STARTSWITH":
                    FilterValue.AppendFormat("'{0}%' {1}", FieldValue, TDEscapeCharacter);
                    break;



                case "LIKE":

                case "CONTAINS":

                case "NOTLIKE":
                    FilterValue.AppendFormat("'%{0}%' {1}", FieldValue, TDEscapeCharacter);
                    break;



                case "EQUALTO":
                    FilterValue.AppendFormat("'{0}'", FieldValue);
                    break;



                case "IN":
                // IN and NOTIN values are passed on as already-built lists, with no quotes added.
                case "NOTIN":
                    FilterValue.AppendFormat("{0}", FieldValue);
                    break;



                case "GREATERTHAN":

                case "LESSTHAN":

                case "GREATERTHANEQUALTO":

                case "LESSTHANEQUALTO":

                case "NOTEQUALTO":

                case "INRANGE": FilterValue.AppendFormat("'{0}'", FieldValue); break;

            }



            // An operator name that parses but is not listed here, such as a member outside these
            // cases, yields "".
            return FilterValue.ToString();

        }



        /// <summary>
        /// The SQL Server counterpart of TDGetStringValue: it escapes the value, then wraps it in
        /// N''…'' with wildcards chosen by the operator. For example, STARTSWITH with "ab_c" is
        /// escaped to "ab[_]c", before EncodeSpecialCharacters is applied, and is wrapped as
        /// N''ab[_]c%''. Unlisted operators yield "".
        /// </summary>
        public string SQLGetStringValue(string FieldValue, string Operator)

        {

            StringBuilder FilterValue = new StringBuilder();



            Report_OperatorList TempEnum = (Report_OperatorList)Enum.Parse(typeof(Report_OperatorList), Operator);

            FieldValue = SQLReplaceEscapeCharacters(TempEnum, FieldValue);



            switch (Operator.ToUpper())

            {

                case "ENDSWITH":

                    // The N prefix marks a Unicode literal. The doubled quotes mean this text is
                    // meant to sit inside an enclosing quoted SQL string, and they become single
                    // quotes when that string is read.
                    FilterValue.AppendFormat("N''%{0}''", FieldValue);

                    break;



                case "STARTSWITH":

                    FilterValue.AppendFormat("N''{0}%''", FieldValue);

                    break;



                case "LIKE":

                case "CONTAINS":

                case "NOTLIKE":

                    FilterValue.AppendFormat("N''%{0}%''", FieldValue);

                    break;



                case "EQUALTO":

                    FilterValue.AppendFormat("N''{0}''", FieldValue);

                    break;



                case "IN":

                case "NOTIN":

                    // Lists keep whatever quoting the caller built, and SQLReplaceEscapeCharacters
                    // leaves them unescaped.
                    FilterValue.AppendFormat("{0}", FieldValue);

                    break;



                case "GREATERTHAN":

                case "LESSTHAN":

                case "GREATERTHANEQUALTO":

                case "LESSTHANEQUALTO":

                case "NOTEQUALTO":

                case "INRANGE":

                    FilterValue.AppendFormat("N''{0}''", FieldValue);

                    break;

            }



            return FilterValue.ToString();

        }



        /// <summary>
        /// Joins field, operator and already-quoted value into one condition. For a case-sensitive
        /// test it adds a case- and accent-sensitive collation after the value, for example "Name
        /// = N''x'' COLLATE SQL_Latin1_General_CP1_CS_AS ". AliasName is not part of the output.
        /// </summary>
        public StringBuilder SQLGetCaseDependentClause(string AliasName, string FieldName, string SearchOperator, string FieldValue, bool IsCaseSensitive)

        {

            StringBuilder CaseDependentClause = new StringBuilder();



            if (IsCaseSensitive)

            {

                  // The COLLATE clause applies to the value expression, and the comparison then
                  // follows that explicit collation instead of the column's default.
                  CaseDependentClause.AppendFormat("{0} {1} {2} COLLATE SQL_Latin1_General_CP1_CS_AS ", FieldName, SearchOperator, FieldValue);

            }
            else {

                CaseDependentClause.AppendFormat("{0} {1} {2} ", FieldName, SearchOperator, FieldValue);
            }

           
            
            return CaseDependentClause;

        }



        /// <summary>
        /// The Teradata form of the same clause. Case sensitivity is requested by attaching
        /// Teradata's CASESPECIFIC attribute to the column, for example "Name (CASESPECIFIC)  LIKE
        /// 'ab%' ". AliasName is not used.
        /// </summary>
        public StringBuilder TDGetCaseDependentClause(string AliasName, string FieldName, string SearchOperator, string FieldValue, bool IsCaseSensitive)

        {

            StringBuilder CaseDependentClause = new StringBuilder();



            if (!IsCaseSensitive)
            {
                CaseDependentClause.AppendFormat("{0} {1} {2} ", FieldName, SearchOperator, FieldValue);
            }

            else
            {

                CaseDependentClause.AppendFormat("{0} (CASESPECIFIC) {1} {2} ", FieldName, SearchOperator, FieldValue);

            }

            


            return CaseDependentClause;

        }



        /// <summary>
        /// Builds one SQL Server condition from an operator name, a value and a data type. Text
        /// goes through escaping and quoting, booleans are quoted, dates are expanded from XML, and
        /// numbers are parsed and printed back. An unlisted data type yields "". A null Datatype or
        /// Operator throws a NullReferenceException.
        /// </summary>
        private string SQLGetFilterValue(string AliasName, string FieldName, string Operator, string FieldValue, string Datatype, bool IsCaseSensitive)

        {

            XPath.XPathDocument xmlDocument = null;

            XPath.XPathNavigator xmlNavigator = null;

            string BetweenClauseValue = null;

            UInt64 lower = 0, upper = 0;

            float fLower = 0, fUpper = 0;

            StringBuilder SQLFilterValue = null;




            // Both forms of the operator are kept: the string helpers need the enum name, such as
            // STARTSWITH, and the clause needs the SQL symbol, such as " LIKE".
            string OperatorName = Operator;
            // GetSearchOperatorValue returns symbols with a leading space, and "BETWEEN" for
            // INRANGE without one. The later comparisons rely on exactly these strings.
            Operator = GetSearchOperatorValue(Operator);



            SQLFilterValue = new StringBuilder();

            switch (Datatype.ToUpper())
            {

                case "TEXT":

                case "STRING":

                    FieldValue = SQLGetStringValue(FieldValue, OperatorName);
                    
                    SQLFilterValue = SQLGetCaseDependentClause(AliasName, FieldName, Operator, FieldValue, IsCaseSensitive);

                    break;



                case "BOOLEAN":

                    // Only the value's quotes are doubled, so "it's" becomes 'it''s', a
                    // single-level literal unlike the text path. For example, " Flag  = 'true'"
                    // for EQUALTO with "true".
                    SQLFilterValue.AppendFormat(" {0} {1} '{2}'", FieldName, Operator, (FieldValue ?? string.Empty).Replace("'", "''"));

                    break;



                case "DATETIME":

                    // Date values arrive as FILTER XML, not as a plain date string (see
                    // PrepareDateFilter).
                    SQLFilterValue = PrepareDateFilter(FieldName, Operator, FieldValue);

                    break;



                case "INTEGER":

                case "BIGINT":



                    // INRANGE maps to "BETWEEN", and for this operator FieldValue is a FILTER XML
                    // whose two VALUE elements carry Order 1 and Order 2. For example, values 10
                    // and 20 on field Qty give " Qty BETWEEN 10 AND 20".
                    if (Operator.Equals("BETWEEN"))
                    {

                        xmlDocument = new XPath.XPathDocument(new System.IO.StringReader(FieldValue));

                        xmlNavigator = xmlDocument.CreateNavigator();

                        // Convert.ToUInt64 throws a FormatException on non-numeric text and an
                        // OverflowException on negative numbers, so only whole numbers from 0
                        // upward pass.
                        lower = Convert.ToUInt64(xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='1']").Value);

                        upper = Convert.ToUInt64(xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']").Value);

                        SQLFilterValue.AppendFormat(" {0} {1} {2} AND {3}", FieldName, Operator, lower, upper);

                    }

                    else
                    {

                        // The operator is trimmed because GetSearchOperatorValue puts a space
                        // before IN and NOT IN. List values are inserted unparsed, as the caller
                        // built them.
                        if (Operator.Trim().ToUpper() == "IN")
                        {

                            BetweenClauseValue = FieldValue;

                            SQLFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Operator, BetweenClauseValue);

                        }

                        else if (Operator.Trim().ToUpper() == "NOT IN")
                        {

                            BetweenClauseValue = FieldValue;

                            SQLFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Operator, BetweenClauseValue);

                        }


                        else
                        {

                            // Parsing and re-printing means that only a valid unsigned number can
                            // reach the SQL text for comparison operators.
                            lower = Convert.ToUInt64(FieldValue);
                            
                            SQLFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Operator, lower);

                        }

                    }
                    break;



                case "FLOAT":

                    if (Operator.Equals("BETWEEN"))
                    {

                        xmlDocument = new XPath.XPathDocument(new System.IO.StringReader(FieldValue));

                        xmlNavigator = xmlDocument.CreateNavigator();

                        // Convert.ToSingle and the formatting in AppendFormat both follow the
                        // current culture, so the decimal separator written into the SQL is that
                        // culture's separator.
                        fLower = Convert.ToSingle(xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='1']").Value);

                        fUpper = Convert.ToSingle(xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']").Value);

                        SQLFilterValue.AppendFormat(" {0} {1} {2} AND {3}", FieldName, Operator, fLower, fUpper);

                    }

                    else
                    {

                        if (Operator.Trim().ToUpper() == "IN")
                        {

                            BetweenClauseValue = FieldValue;

                            SQLFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Operator, BetweenClauseValue);

                        }

                        else if (Operator.Trim().ToUpper() == "NOT IN")
                        {

                            BetweenClauseValue = FieldValue;

                            SQLFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Operator, BetweenClauseValue);

                        }

                        else
                        {

                            fLower = Convert.ToSingle(FieldValue);
                            
                            SQLFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Operator, fLower);

                        }

                    }
                    break;
            }



            return SQLFilterValue.ToString();

        }



        /// <summary>
        /// Follows SQLGetFilterValue step for step but uses the Teradata helpers for text, so
        /// pattern values carry the ESCAPE clause and case sensitivity uses CASESPECIFIC. Boolean,
        /// date and number handling are the same, and dates pass through ConvertDate's TERADATA
        /// format.
        /// </summary>
        private string TDGetFilterValue(string AliasName, string FieldName, string Operator, string FieldValue, string Datatype, bool IsCaseSensitive)

        {

            XPath.XPathDocument xmlDocument = null;

            XPath.XPathNavigator xmlNavigator = null;

            string BetweenClauseValue = null;

            UInt64 lower = 0, upper = 0;

            float fLower = 0, fUpper = 0;

            StringBuilder TDFilterValue = null;


            string OperatorName = Operator;
            Operator = GetSearchOperatorValue(Operator);



            TDFilterValue = new StringBuilder();
            switch (Datatype.ToUpper())
            {

                case "TEXT":

                case "STRING":

                    FieldValue = TDGetStringValue(FieldValue, OperatorName);

                    TDFilterValue = TDGetCaseDependentClause(AliasName, FieldName, Operator, FieldValue, IsCaseSensitive);

                    break;



                case "BOOLEAN":

                    TDFilterValue.AppendFormat(" {0} {1} '{2}'", FieldName, Operator, (FieldValue ?? string.Empty).Replace("'", "''"));

                    break;



                case "DATETIME":

                    TDFilterValue = PrepareDateFilter(FieldName, Operator, FieldValue);

                    break;



                case "INTEGER":

                case "BIGINT":

                    if (Operator.Equals("BETWEEN"))
                    {

                        xmlDocument = new XPath.XPathDocument(new System.IO.StringReader(FieldValue));

                        xmlNavigator = xmlDocument.CreateNavigator();

                        lower = Convert.ToUInt64(xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='1']").Value);

                        upper = Convert.ToUInt64(xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']").Value);

                        TDFilterValue.AppendFormat(" {0} {1} {2} AND {3}", FieldName, Operator, lower, upper);

                    }

                    else
                    {

                        if (Operator.Trim().ToUpper() == "IN")
                        {

                            BetweenClauseValue = FieldValue;

                            TDFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Operator, BetweenClauseValue);

                        }

                        else if (Operator.Trim().ToUpper() == "NOT IN")
                        {

                            BetweenClauseValue = FieldValue;

                            TDFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Operator, BetweenClauseValue);

                        }

                        else
                        {

                            lower = Convert.ToUInt64(FieldValue);
                            
                            TDFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Operator, lower);

                        }

                    }



                    break;



                case "FLOAT":

                    if (Operator.Equals("BETWEEN"))
                    {

                        xmlDocument = new XPath.XPathDocument(new System.IO.StringReader(FieldValue));

                        xmlNavigator = xmlDocument.CreateNavigator();

                        fLower = Convert.ToSingle(xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='1']").Value);

                        fUpper = Convert.ToSingle(xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']").Value);

                        TDFilterValue.AppendFormat(" {0} {1} {2} AND {3}", FieldName, Operator, fLower, fUpper);

                    }

                    else
                    {

                        if (Operator.Trim().ToUpper() == "IN")
                        {

                            BetweenClauseValue = FieldValue;

                            TDFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Operator, BetweenClauseValue);

                        }

                        else if (Operator.Trim().ToUpper() == "NOT IN")
                        {

                            BetweenClauseValue = FieldValue;

                            TDFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Operator, BetweenClauseValue);

                        }

                        else
                        {

                            fLower = Convert.ToSingle(FieldValue);
                            
                            TDFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Operator, fLower);
                        }

                    }

                    break;
            }



            return TDFilterValue.ToString();

        }



        /// <summary>
        /// Builds an Oracle condition from an operator name, a value and a data type. Unlike the
        /// SQL Server and Teradata versions, it also accepts IS and IS NOT, appending the value
        /// unquoted, and GetStringValue quotes text without escaping it. An unlisted data type
        /// yields "".
        /// </summary>
        private string OracleGetFilterValue(string AliasName, string FieldName, string Operator, string FieldValue, string Datatype, bool IsCaseSensitive)
        {

            XPath.XPathDocument xmlDocument = null;

            XPath.XPathNavigator xmlNavigator = null;

            string BetweenClauseValue = null;

            UInt64 lower = 0, upper = 0;

            float fLower = 0, fUpper = 0;

            StringBuilder ORCLFilterValue = null;

            string Op_Operator = null;



            Op_Operator = GetSearchOperatorValue(Operator);



            ORCLFilterValue = new StringBuilder();

            string strNCLOBOperator = null;
            switch (Datatype.ToUpper())
            {               
              

                case "TEXT":

                    // TEXT columns use a separate operator map in which equality and IN become
                    // LIKE and the negated forms become NOT LIKE.
                    strNCLOBOperator  = GetSearchOperatorValueForNCLOB(Operator);
                    FieldValue = GetStringValue(FieldValue, Operator);
                    ORCLFilterValue = GetCaseDependentClauseForNCLOB(FieldName, strNCLOBOperator, FieldValue, IsCaseSensitive.ToString(), Operator);
                    // For negated tests, " or Field is null " is appended, so rows whose value is
                    // NULL are also matched by a NOT condition.
                    if (string.Compare(strNCLOBOperator, " NOT LIKE", true) == 0 || string.Compare(strNCLOBOperator, " <>", true) == 0)
                    {
                        ORCLFilterValue.AppendFormat(" or {0} is null ", FieldName);
                    }

                    break;
              
                case "STRING":
                    FieldValue = GetStringValue(FieldValue, Op_Operator);
                    
                    ORCLFilterValue = ORCLGetCaseDependentClause(AliasName, Op_Operator, FieldValue, IsCaseSensitive.ToString());
                    if (string.Compare(Operator, " NOT LIKE", true) == 0 || string.Compare(Operator, " <>", true) == 0)
                    {
                        ORCLFilterValue.AppendFormat(" or {0} is null ", FieldName);
                    }

                    break;
                

                case "BOOLEAN":

                    switch (Op_Operator.Trim().ToUpper())
                    {

                        // IS and IS NOT take their value unquoted, so a value such as NULL stays a
                        // keyword. Every other boolean test quotes the value and doubles its
                        // quotes.
                        case "IS":
                        case "IS NOT":

                            ORCLFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Op_Operator, FieldValue);

                            break;

                        default:

                            ORCLFilterValue.AppendFormat(" {0} {1} '{2}'", FieldName, Op_Operator, (FieldValue ?? string.Empty).Replace("'", "''"));

                            break;

                    }
                    break;



                case "DATETIME":

                    ORCLFilterValue = PrepareDateFilterForOracle(FieldName, Op_Operator, FieldValue);

                    break;



                case "INTEGER":

                case "BIGINT":

                    if (Op_Operator.Equals("BETWEEN"))
                    {

                        xmlDocument = new XPath.XPathDocument(new System.IO.StringReader(FieldValue));

                        xmlNavigator = xmlDocument.CreateNavigator();

                        lower = Convert.ToUInt64(xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='1']").Value);

                        upper = Convert.ToUInt64(xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']").Value);

                        ORCLFilterValue.AppendFormat(" {0} {1} {2} AND {3}", FieldName, Op_Operator, lower, upper);

                    }

                    else
                    {

                        if (Op_Operator.Trim().ToUpper() == "IN")
                        {

                            BetweenClauseValue = FieldValue;

                            ORCLFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Op_Operator, BetweenClauseValue);

                        }

                        else if (Op_Operator.Trim().ToUpper() == "NOT IN")
                        {

                            BetweenClauseValue = FieldValue;

                            ORCLFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Op_Operator, BetweenClauseValue);

                        }

                        else if (Op_Operator.Trim().ToUpper() == "IS" || Op_Operator.Trim().ToUpper() == "IS NOT")
                        {

                            ORCLFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Op_Operator, FieldValue);

                        }

                        else
                        {

                            lower = Convert.ToUInt64(FieldValue);
                            
                            ORCLFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Op_Operator, lower);

                        }

                    }

                    break;



                case "FLOAT":

                    if (Op_Operator.Equals("BETWEEN"))
                    {

                        xmlDocument = new XPath.XPathDocument(new System.IO.StringReader(FieldValue));

                        xmlNavigator = xmlDocument.CreateNavigator();

                        fLower = Convert.ToSingle(xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='1']").Value);

                        fUpper = Convert.ToSingle(xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']").Value);

                        ORCLFilterValue.AppendFormat(" {0} {1} {2} AND {3}", FieldName, Op_Operator, fLower, fUpper);

                    }

                    else
                    {

                        if (Op_Operator.Trim().ToUpper() == "IN")
                        {

                            BetweenClauseValue = FieldValue;

                            ORCLFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Op_Operator, BetweenClauseValue);

                        }

                        else if (Op_Operator.Trim().ToUpper() == "NOT IN")
                        {

                            BetweenClauseValue = FieldValue;

                            ORCLFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Op_Operator, BetweenClauseValue);

                        }

                        else if (Op_Operator.Trim().ToUpper() == "IS" || Op_Operator.Trim().ToUpper() == "IS NOT")
                        {

                            ORCLFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Op_Operator, FieldValue);

                        }

                        else
                        {

                            fLower = Convert.ToSingle(FieldValue);
                            ORCLFilterValue.AppendFormat(" {0} {1} {2}", FieldName, Op_Operator, fLower);

                        }
                    }



                    break;
            }



            return ORCLFilterValue.ToString();

        }



         

        #region


        /// <summary>
        /// Maps operator names to the symbols used for TEXT columns. Equality and IN map to "
        /// LIKE", and NOTEQUALTO, NOTIN and NOTLIKE map to " NOT LIKE". The "IS NOT" case requires
        /// the name with its space. Unlisted names return "".
        /// </summary>
        private string GetSearchOperatorValueForNCLOB(string Operator)
        {
            string OpOperator = "";
            switch (Operator.ToUpper())
            {
                case "ENDSWITH":
                case "STARTSWITH":
                case "CONTAINS":
                case "LIKE":
                    OpOperator = " LIKE";
                    break;
                case "EQUALTO":
                case "IN":
                    OpOperator = " LIKE";
                    break;
                case "GREATERTHAN":
                    OpOperator = " >";
                    break;
                case "LESSTHAN":
                    OpOperator = " <";
                    break;
                case "GREATERTHANEQUALTO":
                    OpOperator = " >=";
                    break;
                case "LESSTHANEQUALTO":
                    OpOperator = " <=";
                    break;
                case "INRANGE":
                    OpOperator = "BETWEEN";
                    break;
                case "NOTLIKE":
                case "NOTEQUALTO":
                case "NOTIN":
                    OpOperator = " NOT LIKE";
                    break;
                case "IS":
                    OpOperator = " IS";
                    break;
                case "IS NOT":
                    OpOperator = " IS NOT";
                    break;

            }
            return OpOperator;

        }

        /// <summary>
        /// Wraps an Oracle value in quotes and wildcards according to its operator without escaping
        /// it, so any quotes or wildcards inside FieldValue reach the SQL as they are. For example,
        /// ENDSWITH with "ab" gives '%ab'. Lists and IS operands are passed through unchanged, and
        /// unlisted operators yield "".
        /// </summary>
        private string GetStringValue(string FieldValue, string Operator)
        {
            StringBuilder FilterValue = new StringBuilder();



            switch (Operator.ToUpper())
            {

                case "ENDSWITH":
                    FilterValue.AppendFormat("'%{0}'", FieldValue);
                    break;



                case "STARTSWITH":
                    FilterValue.AppendFormat("'{0}%'", FieldValue);
                    break;



                case "LIKE":

                case "CONTAINS":

                case "NOTLIKE":
                    FilterValue.AppendFormat("'%{0}%'", FieldValue);
                    break;

                case "EQUALTO":
                    FilterValue.AppendFormat("'{0}'", FieldValue);
                    break;



                case "IN":
                case "NOTIN":
                    FilterValue.AppendFormat("{0}", FieldValue);
                    break;



                case "GREATERTHAN":

                case "LESSTHAN":

                case "GREATERTHANEQUALTO":

                case "LESSTHANEQUALTO":

                case "NOTEQUALTO":

                case "INRANGE":
                    FilterValue.AppendFormat("'{0}'", FieldValue); break;

                case "IS":

                case "IS NOT":

                    FilterValue.AppendFormat("{0}", FieldValue);

                    break;

            }



            return FilterValue.ToString();

        }

        /// <summary>
        /// Builds the clause for TEXT columns. For IN and NOTIN, the list is expanded into one
        /// comparison per item, joined with OR or AND, because the mapped operator is LIKE rather
        /// than IN. Other operators give a single "Field op value". The text produced is the same
        /// whichever case flag is passed.
        /// </summary>
        private StringBuilder GetCaseDependentClauseForNCLOB(string FieldName, string SearchOperator, string FieldValue, string IsCaseSensitive, string Operator)
        {
            // The flag arrives as text, as produced by bool.ToString. Convert.ToBoolean accepts
            // "True" or "False" in any case and throws on other text.
            bool CaseSensitive = Convert.ToBoolean(IsCaseSensitive);
            string[] strArrIN;
            string[] strArrInClseFld;
            int intCountIN;
            int intInCntInit;
            string[] strArrNCLOBINClauseOper;
            int intCountNCLOBIN;
            int intNCLOBINCntInit;
            StringBuilder CaseDependentClause = new StringBuilder();

            string[] splitter = { "," };

            if (!CaseSensitive)
            {
                    if (Operator.ToUpper() == "IN" || Operator.ToUpper() == "NOTIN")
                    {
                        // The first and last characters of the list are dropped, and the rest is
                        // split on commas. For example, "('a','b')" becomes "'a','b'", which
                        // splits into "'a'" and "'b'". A value shorter than two characters makes
                        // Substring throw, and a comma inside a quoted item splits that item in
                        // two.
                        FieldValue = FieldValue.Substring(1, FieldValue.Length - 2);
                        strArrInClseFld = FieldValue.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                        intCountIN = strArrInClseFld.Length;
                        intInCntInit = 1;
                        // The counter compares the position with the item count, so only the last
                        // item is written without a trailing OR or AND. For IN with items 'a' and
                        // 'b', the result is "F  LIKE 'a' OR F  LIKE 'b' ".
                        for (int i = 0; i < strArrInClseFld.Length; i++)
                        {
                            if (intInCntInit != intCountIN)
                            {
                                if (Operator.ToUpper() == "IN")
                                    CaseDependentClause.AppendFormat("{0} {1} {2} OR ", FieldName, SearchOperator, strArrInClseFld[i]);
                                if (Operator.ToUpper() == "NOTIN")
                                    CaseDependentClause.AppendFormat("{0} {1} {2} AND ", FieldName, SearchOperator, strArrInClseFld[i]);
                            }
                            else
                            {
                                CaseDependentClause.AppendFormat("{0} {1} {2} ", FieldName, SearchOperator, strArrInClseFld[i]);
                            }
                            intInCntInit = intInCntInit + 1;
                        }
                    }
                    else
                    {
                        CaseDependentClause.AppendFormat("{0} {1} {2} ", FieldName, SearchOperator, FieldValue);
                    }
            }
            else
            {
                if (Operator.ToUpper() == "IN" || Operator.ToUpper() == "NOTIN")
                {
                    FieldValue = FieldValue.Substring(1, FieldValue.Length - 2);
                    strArrNCLOBINClauseOper = FieldValue.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                    intCountNCLOBIN = strArrNCLOBINClauseOper.Length;
                    intNCLOBINCntInit = 1;
                    for (int i = 0; i < strArrNCLOBINClauseOper.Length; i++)
                    {
                        if (intNCLOBINCntInit != intCountNCLOBIN)
                        {
                            if (Operator.ToUpper() == "IN")
                                CaseDependentClause.AppendFormat("{0} {1} {2} OR ", FieldName, SearchOperator, strArrNCLOBINClauseOper[i]);
                            if (Operator.ToUpper() == "NOTIN")
                                CaseDependentClause.AppendFormat("{0} {1} {2} AND ", FieldName, SearchOperator, strArrNCLOBINClauseOper[i]);
                        }
                        else
                        {
                            CaseDependentClause.AppendFormat("{0} {1} {2} ", FieldName, SearchOperator, strArrNCLOBINClauseOper[i]);
                        }
                        intNCLOBINCntInit = intNCLOBINCntInit + 1;
                    }
                }
                else
                {
                    CaseDependentClause.AppendFormat("{0} {1} {2} ", FieldName, SearchOperator, FieldValue);
                }
            }

            return CaseDependentClause;

        }

        /// <summary>
        /// Joins field, operator and value into "Field op value ". The output is the same for both
        /// values of the case flag, and the flag text must still parse as a boolean.
        /// </summary>
        private StringBuilder ORCLGetCaseDependentClause(string FieldName, string SearchOperator, string FieldValue, string IsCaseSensitive)
        {
            bool CaseSensitive = Convert.ToBoolean(IsCaseSensitive);
            StringBuilder CaseDependentClause = new StringBuilder();
            if (!CaseSensitive)
            {
                CaseDependentClause.AppendFormat("{0} {1} {2} ", FieldName, SearchOperator, FieldValue);
            }
            else
            {
                CaseDependentClause.AppendFormat("{0} {1} {2} ", FieldName, SearchOperator, FieldValue);
            }


            return CaseDependentClause;

        }
           



        #endregion

        /// <summary>
        /// Maps operator names from the filter definition, in any letter case, to SQL operator
        /// text. Every result except "BETWEEN" starts with a space, and PrepareDateFilter's case
        /// labels and the filter methods' comparisons depend on that exact spacing. Unknown names,
        /// including IS, return "".
        /// </summary>
        private static string GetSearchOperatorValue(string Operator)

        {

            string RetOperator = "";

            switch (Operator.ToUpper())
            {

                case "ENDSWITH":

                case "STARTSWITH":

                case "CONTAINS":

                case "LIKE":

                    RetOperator = " LIKE";

                    break;



                case "EQUALTO":

                    RetOperator = " =";

                    break;



                case "GREATERTHAN":

                    RetOperator = " >";

                    break;



                case "LESSTHAN":

                    RetOperator = " <";

                    break;



                case "GREATERTHANEQUALTO":

                    RetOperator = " >=";

                    break;



                case "LESSTHANEQUALTO":

                    RetOperator = " <=";

                    break;



                case "NOTEQUALTO":

                    RetOperator = " <>";

                    break;



                case "IN":

                    RetOperator = " IN";

                    break;



                // No leading space, unlike the other results, so callers test for "BETWEEN"
                // without trimming.
                case "INRANGE":

                    RetOperator = "BETWEEN";

                    break;



                case "NOTIN":

                    RetOperator = " NOT IN";

                    break;



                case "NOTLIKE":

                    RetOperator = " NOT LIKE";

                    break;

            }

            return RetOperator;

        }



        /// <summary>
        /// Turns a FILTER XML date value into a SQL Server or Teradata condition. The date is
        /// assembled as month/day/year text and passed through ConvertDate. When HOUR, MINUTE or
        /// SECOND is missing, the value is treated as a whole day: = and &lt;&gt; become BETWEEN
        /// and NOT BETWEEN over midnight to 23:59:59. An operator without a case here, such as "
        /// IN", yields an empty builder.
        /// </summary>
        private StringBuilder PrepareDateFilter(string FieldName, string SearchOperator, string FieldValue)
        {

            XPath.XPathDocument xmlDocument = null;

            XPath.XPathNavigator xmlNavigator = null;

            XPath.XPathNavigator ProcessNode = null;

            XPath.XPathNavigator MonthNode = null;

            XPath.XPathNavigator YearNode = null;

            XPath.XPathNavigator HourNode = null;

            XPath.XPathNavigator MinuteNode = null;

            XPath.XPathNavigator SecondNode = null;

            StringBuilder DateTicks = null;

            string lowerDate = "";

            string upperDate = "";

            StringBuilder DateFilter = null;


            DateFilter = new StringBuilder();

            xmlDocument = new XPath.XPathDocument(new System.IO.StringReader(FieldValue));

            xmlNavigator = xmlDocument.CreateNavigator();

            // Without an Order predicate, these paths pick the first VALUE element in document
            // order. For BETWEEN, that element is the lower bound. A missing DAY, MONTH or YEAR
            // throws a NullReferenceException when .Value is read below.
            ProcessNode = xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE/DAY");

            MonthNode = xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE/MONTH");

            YearNode = xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE/YEAR");

            HourNode = xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE/HOUR");

            MinuteNode = xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE/MINUTE");

            SecondNode = xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE/SECOND");



            switch (SearchOperator)
            {

                case " =":

                case " <>":

                    // The exact time is used only when all three time parts are present. If any
                    // one is missing, the whole day is matched.
                    if (!(HourNode == null) && !(MinuteNode == null) && !(SecondNode == null))
                    {

                        DateTicks = new StringBuilder();

                        // The single quotes are included in the text so the SQL Server path of
                        // ConvertDate, which returns its input unchanged, already yields a quoted
                        // literal.
                        DateTicks.AppendFormat("'{0}/{1}/{2} {3}:{4}:{5}'", MonthNode.Value, ProcessNode.Value, YearNode.Value, HourNode.Value, MinuteNode.Value, SecondNode.Value);

                        lowerDate = ConvertDate(DateTicks.ToString());

                        DateFilter.AppendFormat(" {0} {1} {2}", FieldName, SearchOperator, lowerDate);

                    }

                    else
                    {

                        // With day D, month M and year Y, the lower bound is 'M/D/Y 0:0:0' and the
                        // upper bound is 'M/D/Y 23:59:59', so the whole day is covered.
                        DateTicks = new StringBuilder();

                        DateTicks.AppendFormat("'{0}/{1}/{2} 0:0:0'", MonthNode.Value, ProcessNode.Value, YearNode.Value);

                        lowerDate = ConvertDate(DateTicks.ToString());



                        // Length is set to 0 to empty the builder so the upper bound does not
                        // append to the lower one.
                        DateTicks.Length = 0;

                        DateTicks.AppendFormat("'{0}/{1}/{2} 23:59:59'", MonthNode.Value, ProcessNode.Value, YearNode.Value);

                        upperDate = ConvertDate(DateTicks.ToString());
                        
                        // <> on a date without a time excludes the whole day rather than one
                        // instant.
                        if (SearchOperator.Equals(" <>"))
                            DateFilter.AppendFormat(" {0} NOT BETWEEN {1} AND {2} ", FieldName, lowerDate, upperDate);

                        else
                            DateFilter.AppendFormat(" {0} BETWEEN {1} AND {2} ", FieldName, lowerDate, upperDate);

                    }

                    break;



                case " >=":

                case " <=":

                case " >":

                case " <":

                    // Comparisons without a time use midnight. So > D means after the start of day
                    // D, and <= D includes only midnight of that day.
                    if (!(HourNode == null) && !(MinuteNode == null) && !(SecondNode == null))
                    {

                        DateTicks = new StringBuilder();

                        DateTicks.AppendFormat("'{0}/{1}/{2} {3}:{4}:{5}'", MonthNode.Value, ProcessNode.Value, YearNode.Value, HourNode.Value, MinuteNode.Value, SecondNode.Value);

                    }

                    else
                    {

                        DateTicks = new StringBuilder();

                        DateTicks.AppendFormat("'{0}/{1}/{2} 0:0:0'", MonthNode.Value, ProcessNode.Value, YearNode.Value);

                    }

                    lowerDate = ConvertDate(DateTicks.ToString());



                    DateFilter.AppendFormat(" {0} {1} {2}", FieldName, SearchOperator, lowerDate);



                    break;



                // The lower bound comes from the first VALUE element, and the upper bound from the
                // VALUE with Order 2.
                case "BETWEEN":

                    // lower date

                    if (!(HourNode == null) && !(MinuteNode == null) && !(SecondNode == null))
                    {

                        DateTicks = new StringBuilder();



                        DateTicks.AppendFormat("'{0}/{1}/{2} {3}:{4}:{5}'", MonthNode.Value, ProcessNode.Value, YearNode.Value, HourNode.Value, MinuteNode.Value, SecondNode.Value);

                    }

                    else
                    {

                        DateTicks = new StringBuilder();



                        DateTicks.AppendFormat("'{0}/{1}/{2} 0:0:0'", MonthNode.Value, ProcessNode.Value, YearNode.Value);

                    }



                    lowerDate = ConvertDate(DateTicks.ToString());



                    // Emptied so the upper bound is written into the same builder from its start.
                    DateTicks.Length = 0;



                    // upper date

                    ProcessNode = xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']/DAY");

                    // These lookups replace all six node variables, so the time-presence test
                    // below looks only at the second value's parts.
                    MonthNode = xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']/MONTH");

                    YearNode = xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']/YEAR");

                    HourNode = xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']/HOUR");

                    MinuteNode = xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']/MINUTE");

                    SecondNode = xmlNavigator.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']/SECOND");



                    if (!(HourNode == null) && !(MinuteNode == null) && !(SecondNode == null))
                    {

                        DateTicks.AppendFormat("'{0}/{1}/{2} {3}:{4}:{5}'", MonthNode.Value, ProcessNode.Value, YearNode.Value, HourNode.Value, MinuteNode.Value, SecondNode.Value);

                    }

                    else
                    {

                        // An upper bound without a time extends to 23:59:59, so the end day is
                        // fully included in the range.
                        DateTicks.AppendFormat("'{0}/{1}/{2} 23:59:59'", MonthNode.Value, ProcessNode.Value, YearNode.Value);

                    }



                    upperDate = ConvertDate(DateTicks.ToString());



                    // SearchOperator is "BETWEEN" here, giving " Field BETWEEN lower AND upper ".
                    DateFilter.AppendFormat(" {0} {1} {2} AND {3} ", FieldName, SearchOperator, lowerDate, upperDate);

                    break;

            }



            return DateFilter;

        }




        /// <summary>
        /// The Oracle version of PrepareDateFilter. It reads the XML through XmlDocument and builds
        /// the date text without quotes, because ConvertDate's Oracle path wraps it in
        /// to_timestamp('…') itself. It also supports IS and IS NOT, which copy the first VALUE
        /// element's text into the clause unchanged.
        /// </summary>
        public StringBuilder PrepareDateFilterForOracle(string FieldName, string SearchOperator, string FieldValue)
        {

            XmlNode ProcessNode = null;

            XmlNode MonthNode = null;

            XmlNode YearNode = null;

            XmlNode HourNode = null;

            XmlNode MinuteNode = null;

            XmlNode SecondNode = null;

            XmlDocument FilterDoc = null;

            StringBuilder DateTicks = null;

            string lowerDate = "";

            string upperDate = "";

            StringBuilder DateFilter = null;


            DateFilter = new StringBuilder();

            FilterDoc = new XmlDocument();

            // LoadXml throws an XmlException when FieldValue is not well-formed XML, and a null
            // value throws as well.
            FilterDoc.LoadXml(FieldValue);

            ProcessNode = FilterDoc.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE/DAY");

            MonthNode = FilterDoc.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE/MONTH");

            YearNode = FilterDoc.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE/YEAR");

            HourNode = FilterDoc.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE/HOUR");

            MinuteNode = FilterDoc.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE/MINUTE");

            SecondNode = FilterDoc.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE/SECOND");




            switch (SearchOperator)
            {

                case " =":

                case " <>":

                    if (!(HourNode == null) && !(MinuteNode == null) && !(SecondNode == null))
                    {

                        DateTicks = new StringBuilder();

                        // The month/day/year text is parsed by Convert.ToDateTime in ConvertDate,
                        // so it must be readable in the current culture.
                        DateTicks.AppendFormat("{0}/{1}/{2} {3}:{4}:{5}", MonthNode.InnerText, ProcessNode.InnerText, YearNode.InnerText, HourNode.InnerText, MinuteNode.InnerText, SecondNode.InnerText);

                        lowerDate = ConvertDate(DateTicks.ToString());

                        DateFilter.AppendFormat(" {0} {1} {2}", FieldName, SearchOperator, lowerDate);

                    }

                    else
                    {
                        DateTicks = new StringBuilder();

                        DateTicks.AppendFormat("{0}/{1}/{2} 0:0:0", MonthNode.InnerText, ProcessNode.InnerText, YearNode.InnerText);

                        lowerDate = ConvertDate(DateTicks.ToString());


                        DateTicks.Length = 0;

                        DateTicks.AppendFormat("{0}/{1}/{2} 23:59:59", MonthNode.InnerText, ProcessNode.InnerText, YearNode.InnerText);

                        upperDate = ConvertDate(DateTicks.ToString());
                        
                        if (SearchOperator.Equals(" <>"))
                            DateFilter.AppendFormat(" {0} NOT BETWEEN {1} AND {2} ", FieldName, lowerDate, upperDate);

                        else
                            DateFilter.AppendFormat(" {0} BETWEEN {1} AND {2} ", FieldName, lowerDate, upperDate);

                    }

                    break;



                case " >=":

                case " <=":

                case " >":

                case " <":

                    if (!(HourNode == null) && !(MinuteNode == null) && !(SecondNode == null))
                    {

                        DateTicks = new StringBuilder();

                        DateTicks.AppendFormat("{0}/{1}/{2} {3}:{4}:{5}", MonthNode.InnerText, ProcessNode.InnerText, YearNode.InnerText, HourNode.InnerText, MinuteNode.InnerText, SecondNode.InnerText);

                    }

                    else
                    {

                        DateTicks = new StringBuilder();

                        DateTicks.AppendFormat("{0}/{1}/{2} 0:0:0", MonthNode.InnerText, ProcessNode.InnerText, YearNode.InnerText);

                    }

                    lowerDate = ConvertDate(DateTicks.ToString());

                    DateFilter.AppendFormat(" {0} {1} {2}", FieldName, SearchOperator, lowerDate);

                    break;



                case "BETWEEN":

                    // lower date

                    if (!(HourNode == null) && !(MinuteNode == null) && !(SecondNode == null))
                    {

                        DateTicks = new StringBuilder();

                        DateTicks.AppendFormat("{0}/{1}/{2} {3}:{4}:{5}", MonthNode.InnerText, ProcessNode.InnerText, YearNode.InnerText, HourNode.InnerText, MinuteNode.InnerText, SecondNode.InnerText);

                    }

                    else
                    {

                        DateTicks = new StringBuilder();

                        DateTicks.AppendFormat("{0}/{1}/{2} 0:0:0", MonthNode.InnerText, ProcessNode.InnerText, YearNode.InnerText);

                    }



                    lowerDate = ConvertDate(DateTicks.ToString());



                    DateTicks.Length = 0;



                    // upper date

                    ProcessNode = FilterDoc.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']/DAY");

                    MonthNode = FilterDoc.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']/MONTH");

                    YearNode = FilterDoc.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']/YEAR");

                    HourNode = FilterDoc.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']/HOUR");

                    MinuteNode = FilterDoc.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']/MINUTE");

                    SecondNode = FilterDoc.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE[@Order='2']/SECOND");



                    if (!(HourNode == null) && !(MinuteNode == null) && !(SecondNode == null))
                    {

                        DateTicks.AppendFormat("{0}/{1}/{2} {3}:{4}:{5}", MonthNode.InnerText, ProcessNode.InnerText, YearNode.InnerText, HourNode.InnerText, MinuteNode.InnerText, SecondNode.InnerText);

                    }

                    else
                    {

                        DateTicks.AppendFormat("{0}/{1}/{2} 23:59:59", MonthNode.InnerText, ProcessNode.InnerText, YearNode.InnerText);

                    }



                    upperDate = ConvertDate(DateTicks.ToString());

                    DateFilter.AppendFormat(" {0} {1} {2} AND {3} ", FieldName, SearchOperator, lowerDate, upperDate);


                    break;



                case " IS":

                case " IS NOT":

                    // For IS and IS NOT, the inner text of VALUE, for example NULL, is inserted
                    // unquoted, as in OracleGetFilterValue's other IS branches.
                    DateFilter.AppendFormat(" {0} {1} {2} ", FieldName, SearchOperator, FilterDoc.SelectSingleNode("FILTER/EXPRESSIONVALUE/VALUE").InnerText);

                    break;

            }



            return DateFilter;

        }




        /// <summary>
        /// Formats a date string as a literal for the configured database. For SQL Server the input
        /// is returned unchanged, so it must already be quoted. Teradata and Oracle parse it and
        /// re-print it in a fixed layout. An unknown or null database type returns "".
        /// </summary>
        public string ConvertDate(string Date)

        {

            StringBuilder ConvertedDate = null;

            ConvertedDate = new StringBuilder();

            DateTime objDT;

            string ConvDate;

            switch (m_DatabaseType)
            {

                case "SQLEXPRESS":

                case "SQLSERVER":


                    ConvertedDate.AppendFormat("{0}", Date);

                    break;



                case "TERADATA":

                    // Convert.ToDateTime follows the current culture, so whether "M/D/Y" text is
                    // read month-first depends on that culture. Text that cannot be parsed throws
                    // a FormatException.
                    objDT = Convert.ToDateTime(Date);

                    // Zero-padded year-month-day with a 24-hour time, for example a Year of 7
                    // prints as "0007" and an Hour of 9 as "09".
                    ConvertedDate.AppendFormat("{0}-{1}-{2} {3}:{4}:{5}", objDT.Year.ToString("0000"), objDT.Month.ToString("00"), objDT.Day.ToString("00"), objDT.Hour.ToString("00"), objDT.Minute.ToString("00"), objDT.Second.ToString("00"));

                    break;



                case "ORACLE":

                case "ORACLEEXPRESS":

                    objDT = Convert.ToDateTime(Date);

                    // The month is the culture's upper-cased three-letter abbreviation and the
                    // year is two digits, which matches the DD-MON-YY part of the format mask
                    // below.
                    ConvertedDate.AppendFormat("{0}-{1}-{2} {3}.{4}.{5}", objDT.Day.ToString("00"), objDT.ToString("MMM").ToUpper(), objDT.ToString("yy"), objDT.Hour.ToString("00"), objDT.Minute.ToString("00"), objDT.Second.ToString("00"));



                    // The StringBuilder's text is inserted through its ToString when concatenated.
                    // The builder is then cleared and refilled with the to_timestamp call.
                    ConvDate = "to_timestamp('" + ConvertedDate + "','DD-MON-YY HH24.MI.SSXFF')";



                    ConvertedDate.Remove(0, ConvertedDate.Length);

                    ConvertedDate.Append(ConvDate);

                    break;

            }



            return ConvertedDate.ToString();

        }



        /// <summary>
        /// Like ConvertDate, but it takes only a date and fixes the time to the start of the day
        /// (00:00:00) for DATELIMIT.LOWER, or to 23:59:59 for any other limit. The SQL Server path
        /// appends the time to the raw input without parsing or quoting it. Teradata and Oracle
        /// parse the input first, so unparseable text throws.
        /// </summary>
        public string ConvertDateToLimit(string Date, DATELIMIT datelimit)

        {

            StringBuilder ConvertedDate = null;

            ConvertedDate = new StringBuilder();

            DateTime objDT;

            string ConvDate;

            switch (m_DatabaseType)
            {
                case "SQLEXPRESS":

                case "SQLSERVER":

                    // Only LOWER is tested. Every other DATELIMIT value takes the end-of-day
                    // branch.
                    if (datelimit.Equals(DATELIMIT.LOWER))
                        ConvertedDate.AppendFormat("{0} 00:00:00", Date);

                    else ConvertedDate.AppendFormat("{0} 23:59:59", Date);

                    break;



                case "TERADATA":

                    objDT = Convert.ToDateTime(Date);

                    if (datelimit.Equals(DATELIMIT.LOWER))
                        ConvertedDate.AppendFormat("{0}-{1}-{2} 00:00:00", objDT.Year.ToString("0000"), objDT.Month.ToString("00"), objDT.Day.ToString("00"));

                    else ConvertedDate.AppendFormat("{0}-{1}-{2} 23:59:59", objDT.Year.ToString("0000"), objDT.Month.ToString("00"), objDT.Day.ToString("00"));

                    break;



                case "ORACLE":

                case "ORACLEEXPRESS":

                    objDT = Convert.ToDateTime(Date);

                    if (datelimit.Equals(DATELIMIT.LOWER))
                        ConvertedDate.AppendFormat("{0}-{1}-{2} 00.00.00", objDT.Day.ToString("00"), objDT.ToString("MMM").ToUpper(), objDT.ToString("yy"));

                    else ConvertedDate.AppendFormat("{0}-{1}-{2} 23.59.59", objDT.Day.ToString("00"), objDT.ToString("MMM").ToUpper(), objDT.ToString("yy"));



                    ConvDate = "to_timestamp('" + ConvertedDate + "','DD-MON-YY HH24.MI.SSXFF')";



                    ConvertedDate.Remove(0, ConvertedDate.Length);

                    ConvertedDate.Append(ConvDate);

                    break;

            }



            return ConvertedDate.ToString();

        }



        /// <summary>
        /// Escapes a Teradata filter value. For pattern operators, a backslash is put in front of
        /// each % and _ so they match literally under the ESCAPE clause that TDGetStringValue adds.
        /// All operators double single quotes once. Null or empty input is returned as it is, and
        /// other input is trimmed and then passed to EncodeSpecialCharacters.
        /// </summary>
        private string TDReplaceEscapeCharacters(Report_OperatorList EnumString, string InputString)

        {

            StringBuilder TempString = null;



            if (!string.IsNullOrEmpty(InputString))

            {

                TempString = new StringBuilder();

                TempString.Append(InputString.Trim());

                switch (EnumString.ToString())

                {

                    case "STARTSWITH":

                    case "ENDSWITH":

                    case "CONTAINS":

                    case "LIKE":

                        // Backslashes are doubled first so that the backslashes added for % and _
                        // are not doubled again. For example, "a\b%" becomes "a\\b%" and then
                        // "a\\b\%".
                        if (TempString.ToString().Contains("\\"))

                        {

                            TempString.Replace("\\", "\\\\");

                        }



                        if (TempString.ToString().Contains("%"))

                        {

                            TempString.Replace("%", "\\%");

                        }



                        if (TempString.ToString().Contains("_"))

                        {

                            TempString.Replace("_", "\\_");

                        }



                        if (TempString.ToString().Contains("'"))

                        {

                            // Quotes are doubled only once here, since Teradata values are wrapped
                            // as '…' rather than inside an enclosing string.
                            TempString.Replace("'", "''");

                        }



                        break;



                    default:

                        if (TempString.ToString().Contains("'"))

                        {

                            TempString.Replace("'", "''");

                        }



                        break;

                }



                ALSpecialCharHandling.EncodeSpecialCharacters(ref TempString);



                return TempString.ToString();

            }

            else
            {

                return InputString;

            }

        }



        /// <summary>
        /// The Oracle counterpart of TDReplaceEscapeCharacters. NOTLIKE is included with the
        /// pattern operators, and IN and NOTIN are left unescaped apart from trimming and encoding.
        /// Replace works on the builder itself, so assigning its result back has no further effect.
        /// </summary>
        public string ORCLReplaceEscapeCharacters(Report_OperatorList EnumString, string InputString)

        {

            StringBuilder TempString = null;



            if (!string.IsNullOrEmpty(InputString))

            {

                TempString = new StringBuilder();

                TempString.Append(InputString.Trim());



                switch (EnumString.ToString())

                {

                    case "STARTSWITH":

                    case "ENDSWITH":

                    case "CONTAINS":

                    case "LIKE":

                    case "NOTLIKE":

                        // Same order as Teradata: backslashes first, then the wildcards, then
                        // quotes. For example, "5%_x" becomes "5\%\_x".
                        TempString = TempString.Replace("\\", "\\\\");
                        TempString = TempString.Replace(@"%", @"\%");
                        TempString = TempString.Replace(@"_", @"\_");
                        TempString = TempString.Replace(@"'", "''");
                        
                        break;
                    // Lists keep their own quoting, so escaping them would damage the quotes
                    // between items.
                    case "IN":
                       break;
                    case "NOTIN":
                        break;

                    default:

                        TempString = TempString.Replace("'", "''");

                        break;


                }
                ALSpecialCharHandling.EncodeSpecialCharacters(ref TempString);

                return TempString.ToString();
            }
            else
            {

                return InputString;
            }
        }



        /// <summary>
        /// Chooses the escaping routine for the configured database, so that callers building
        /// stored-procedure arguments need not know the database type. A type with no routine, or a
        /// null type, returns null rather than the input.
        /// </summary>
        public string ReplaceEscapeCharsforSP(Report_OperatorList EnumString, string InputString)

        {



            switch (m_DatabaseType)

            {

                case "SQLEXPRESS":

                case "SQLSERVER":

                    return SQLReplaceEscapeCharacters(EnumString, InputString);



                case "TERADATA":

                    return TDReplaceEscapeCharacters(EnumString, InputString);



                case "ORACLE":
                case "ORACLEEXPRESS":

                    return ORCLReplaceEscapeCharacters(EnumString, InputString);



                default:

                    return null;

            }



        }
        #region Added code for getting the Report Xml path from Shared drive or installed path

        /// <summary>
        /// Builds the path of a report's XML file. The root is the SHAREDDRIVEROOT app setting when
        /// it is non-empty, and the installation directory otherwise. For example, root "R", tenant
        /// "T", solution "S", report "Rep" and file "F" give "R\T\S\Rep\F.xml". The ".xml"
        /// extension is always appended, so XMLFileName must not include it.
        /// </summary>
        public static string GetReportXMLPath(string TenantName, string SolutionName, string ReportName, string XMLFileName)
        {
            string ReportXmlPath = null;
            // Null and empty values of the setting both fall back to the installation directory.
            if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings[SharedDriveRoot]))
            {
                ReportXmlPath = System.Configuration.ConfigurationManager.AppSettings[SharedDriveRoot];
            }
            else
            {
                ReportXmlPath = ALCommon.GetInstallationDir();
            }

            // Parts are joined with single backslashes, so a root that already ends in a backslash
            // produces a doubled separator.
            return ReportXmlPath + @"\" + TenantName + @"\" + SolutionName + @"\" + ReportName + @"\" + XMLFileName + ".xml";
        }
        #endregion

        #region code to get request header for webservices
        /// <summary>
        /// Fills a web-service header from the stored context. The session and user IDs are stored
        /// as strings but sent as unsigned 64-bit numbers, so non-numeric IDs throw a
        /// FormatException, while null IDs become 0 through Convert.ToUInt64.
        /// </summary>
        private WSCommonHeader.ALServiceHeader getRequestHeader()
        {
            WSCommonHeader.ALServiceHeader requestHeader = null;
            requestHeader = new WSCommonHeader.ALServiceHeader();
            requestHeader.SessionID = Convert.ToUInt64(m_SessionID);
            requestHeader.UserID = Convert.ToUInt64(m_UserID);
            requestHeader.Language = m_Language;
            requestHeader.TenantName = m_TenantName;
            return requestHeader;

        }
        #endregion



        /// <summary>
        /// Escapes a filter value for SQL Server only, doubling quotes once, where
        /// SQLReplaceEscapeCharacters makes four. On other database types the value is returned
        /// unchanged. Operators are matched by their exact upper-case enum names, so "like" falls
        /// to the default branch and only its quotes are doubled.
        /// </summary>
        public string ReplaceEscapeCharacters(string FilterValue, string SearchOperator)
        {
            try
            {

                switch (m_DatabaseType)
                {

                    case "SQLSERVER":

                    case "SQLEXPRESS":



                        // A null FilterValue throws a NullReferenceException at the first Contains
                        // call on SQL Server, while other database types return it as null.
                        switch (SearchOperator)
                        {

                            case "ENDSWITH":

                            case "STARTSWITH":

                            case "CONTAINS":

                            case "LIKE":

                            case "NOTLIKE":

                                // Brackets are escaped before % and _, for the same reason as in
                                // SQLReplaceEscapeCharacters: their escapes insert '[' characters
                                // that must stay unescaped.
                                if (FilterValue.Contains("["))

                                {

                                    FilterValue = FilterValue.Replace("[", "[[]");

                                }



                                if (FilterValue.Contains("%"))

                                {

                                    FilterValue = FilterValue.Replace("%", "[%]");

                                }



                                if (FilterValue.Contains("_"))

                                {

                                    FilterValue = FilterValue.Replace("_", "[_]");

                                }



                                if (FilterValue.Contains("'"))

                                {

                                    FilterValue = FilterValue.Replace("'", "''");

                                }



                                break;



                            // For IN and NOTIN only quotes are doubled, leaving commas and
                            // parentheses in the list as they are.
                            case "IN":

                            case "NOTIN":

                                //  case: nvarchar data with IN and NOT IN fix.

                                if (FilterValue.Contains("'"))

                                {

                                    FilterValue = FilterValue.Replace("'", "''");

                                }



                                break;



                            default:

                                if (FilterValue.Contains("'"))

                                {

                                    FilterValue = FilterValue.Replace("'", "''");

                                }



                                break;

                        }

                        break;
                }

            }

            catch (Exception excep)
            {

                throw excep;

            }



            // Besides the SQL Server escaping, the result differs from the input only by
            // replacements: nothing is trimmed or encoded here.
            return FilterValue;

        }

    }

}
