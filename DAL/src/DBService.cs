/*
 * Picks a database-specific IDBService from a provider name, keeps it as the one current service,
 * and forwards configuration, HL7 queue, transfer-syntax, presentation-context, DICOM profile,
 * application, storage-root, trigger and DICOM-file operations to it. Many of these methods build
 * the SQL text themselves before forwarding. LoadCurrentDBService must run first: it sets the
 * shared service and, through LoadTableList, fills a cached snapshot of tables with their columns,
 * foreign keys, identities and triggers. FindTable, IsStartPointValid and the trigger methods read
 * and update that snapshot. A few methods build a separate, short-lived service from a connection
 * string instead of using the current one. Two exception types close the file, and the second
 * pulls the offending column name out of a provider's NOT NULL error text.
 */
using System;
using System.Data;
using System.Collections.Generic;
namespace DAL
{
    #region  Class DBService
    /// <summary>
    /// All state here is static, so one process holds one current database service and one schema
    /// snapshot at a time. Every wrapper that calls CurrentDBService throws a
    /// NullReferenceException if no service has been loaded or the provider name was not
    /// recognised.
    /// </summary>
    public class DBService
    {
        //---------------------------------------------------------
        // save HasMess ID_T field status (has MESSAGES and if yes then contains message_type)
        public static bool HasMESSAGES_Type = false;
        //---------------------------------------------------------
        // contain list of tables in current DB (create in LoadTableList())
        private static List<TableEntry> _Tables = null;
        /// <summary>
        /// Null until LoadTableList first runs. Each reload replaces it with a fresh list, so a
        /// reference a caller already holds keeps the old snapshot.
        /// </summary>
        public static List<TableEntry> Tables { get { return _Tables; } }
        // -----------------------------------------
        // unfiltered list of tables and views from the database , includes system tables , created in LoadTableList, returns in AllTablesList
        private static List<string> _AllTablesList = null;
        /// <summary>
        /// Holds each distinct name from the provider's table listing in first-seen order. Inside
        /// LoadTableList it also serves as the duplicate filter, and each name added here gets one
        /// TableEntry in Tables in the same pass.
        /// </summary>
        public static List<string> AllTablesList { get { return _AllTablesList; } }
        // ---------------------------------------------------------
        private static IDBService CurrentDBService = null;
        /// <summary>
        /// Returns TRUE if database engine is SQL SERVER, FALSE otherwise
        /// </summary>
        public static bool IsMSSQL
        {
            get
            {
                // A type test: it is false when no service has been loaded, since null never
                // passes is, and true for MSSQLDBService or any type derived from it.
                return (CurrentDBService is MSSQLDBService);
            }
        }
        /// <summary>
        /// returns initial catalog parameter from current connection string
        /// </summary>
        /// <returns></returns>
        public static void CheckConnection(string ConnectionString, string ProviderName, ref string InitCatalog)
        {
            // A throwaway service is built just to read the catalog name, and the shared
            // CurrentDBService is not touched.
            IDBService ids = GetServiceByProvider(ConnectionString, ProviderName);
            // For an unrecognised provider name no service exists, and InitCatalog keeps whatever
            // value the caller passed in by ref.
            if (ids != null)
            {
                InitCatalog = ids.DataBaseName;
                // Closed right away because this service object is not stored anywhere.
                ids.CloseConnection();
            }
        }
        /// <summary>
        /// checks initial catalog parameter from current connection string
        /// </summary>
        /// <returns></returns>
        public static bool IsInitialCatalogEmpty(string ConnectionString, string ProviderName)
        {
            // Like CheckConnection, this builds a separate throwaway service. DataBaseName is read
            // after CloseConnection, relying on the name staying available once the connection is
            // closed.
            IDBService ids = GetServiceByProvider(ConnectionString, ProviderName);
            ids.CloseConnection();
            // Only an exactly empty name counts as empty; a name made of spaces returns false.
            return (ids.DataBaseName == "");
        }
        // ---------------------------------------------------------
        // various DB-sepecific methods
        // simplified wrappers for MySql/MsSQL methods and functions, to not handle directly "uber" - class
        /// <summary>
        /// Loads tables from the current database into a list. Also loads the MESSAGES table info for the current instance
        /// same as <see cref="LoadTableList" />
        /// </summary>
        /// <param name="ConnectionString">The init string for establishing connection to the DB</param>
        /// <param name="ProviderName">The type of the database. Available options are MSSQL_odbc, MSSQL_client, MySQL_odbc, MySQL_client, SQLite.</param>
        /// <param name="LoadTables">Indicates if to refresh the table list</param>
        public static void LoadCurrentDBService(string ConnectionString, string ProviderName, bool LoadTables = true)
        {
            // Any failure in the steps below, including one caused by an unknown provider, is
            // rethrown as one ApplicationException carrying the original message. Callers
            // therefore see a single exception type for connection problems.
            try
            {
                // The previous service's connection is closed before the reference is replaced,
                // since nothing else keeps a handle to that object.
                if (CurrentDBService != null) CurrentDBService.CloseConnection();
                // Returns null for an unrecognised provider. With LoadTables false that null is
                // stored and the first later wrapper call throws. With LoadTables true,
                // LoadTableList throws here and the catch below rewraps the error.
                CurrentDBService = GetServiceByProvider(ConnectionString, ProviderName);
                // load and refresh the list of tables
                if (LoadTables)
                    LoadTableList(); // used for listing columns and allow to select columns for inserting, updating...
                // The connection is closed once loading is done, while the service object stays as
                // CurrentDBService for all later wrapper calls.
                if (CurrentDBService != null) CurrentDBService.CloseConnection();
            }
            catch (System.Exception ex)
            {
                // Only the original message text survives, placed after a line break; the original
                // exception is not attached as InnerException.
                throw new System.ApplicationException("Failed to establish connection to your Data Base. " + Environment.NewLine + ex.Message);
            }
        }
        /// <summary>
        /// Create a connection object the to the current database
        /// </summary>
        /// <returns></returns>
        public static object CreateGenericConnection()
        {
            // The returned object comes from the provider-specific service. Hand it back to
            // CloseGenericConnection, and to the methods that take a connection parameter, such as
            // the DICOM file queries and the connection-taking UpdateCONFIGURATIONValue overload.
            return CurrentDBService.GetGenericConnection();
        }
        /// <summary>
        /// Close a connection object
        /// </summary>
        /// <param name="Connection">A Connection object</param>
        public static void CloseGenericConnection(object Connection)
        {
            CurrentDBService.CloseGenericConnection(Connection);
        }

        /// <summary>
        /// Get an <see cref="IDBService"/> object by the provider name and connection string.
        /// </summary>
        /// <param name="ConnectionString">The init string for establishing connection to the DB</param>
        /// <param name="ProviderName">The type of the <see cref="IDBService"/>. Available options are MSSQL_odbc, MSSQL_client, MySQL_odbc, MySQL_client, SQLite.</param>
        /// <returns>An <see cref="IDBService"/> object</returns>
        private static IDBService GetServiceByProvider(string ConnectionString, string ProviderName)
        {
            // Matching is an exact, case-sensitive string switch, so only the spellings listed
            // here are accepted. For example, "mssql_client" or "sqlite" fall through to default
            // and yield null.
            switch (ProviderName)
            {
                case "System.Data.SqlClient":
                case "MSSQL_client":
                    return new MSSQLDbClient(ConnectionString);
                case "MSSQL":
                case "MSSQL_odbc":
                    return new MSSQLOdbcService(ConnectionString);
                case "MySQL":
                case "MySQL_odbc":
                case "mysql_odbc":
                    return new MySQLODBCService(ConnectionString);
                // These client spellings build the same MySQLODBCService as the ODBC spellings
                // above, so both kinds of name lead to identical behaviour.
                case "mysql":
                case "MySQL_client":
                    return new MySQLODBCService(ConnectionString);
                case "SQLite":
                    return new SQLiteDBService(ConnectionString);
                // Null tells callers the provider is unknown; CheckConnection and RepairQueueTable
                // test for it and then skip their work.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Doubles single quotes in a value placed inside a quoted SQL literal
        /// </summary>
        /// <param name="value">The value to escape</param>
        /// <returns>The escaped value</returns>
        private static string EscapeSqlValue(string value)
        {
            // Example: O'Brien becomes O''Brien, which the database reads back as O'Brien when it
            // sits between single quotes. A null value stays null and is later concatenated as an
            // empty string. Only values placed inside quotes are escaped this way; numbers, table
            // names and WhereValue fragments elsewhere in this class are concatenated as given.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Loads tables from the current database into a list. Also loads the MESSAGES table info for the current instance
        /// same as <see cref="LoadTableList" />
        /// </summary>
        static private void LoadTableList()
        {
            // fill never changed lists
            HasMESSAGES_Type = false;
            // Both lists are replaced before any metadata is fetched. If one of the fetches below
            // throws, Tables and AllTablesList are left empty rather than holding the previous
            // snapshot.
            _AllTablesList = new List<string>();
            _Tables = new List<TableEntry>();

            // select all tables
            DataTable AllTables = CurrentDBService.GetTablesList();
            // Each of the five metadata tables is read once for the whole database and then
            // filtered in memory per table, rather than querying the database once for every
            // table.
            if (AllTables == null) throw new System.ApplicationException("AllTables is NULL");

            // select all columns (used for finding True NULL fields in HL7 messsage to write in OUT_CD_MSG_HEADER.m_hd_have_null_fields
            DataTable AllColumns = CurrentDBService.GetColumnsList();
            if (AllColumns == null) throw new System.ApplicationException("AllColumns is NULL");

            // select all identities (used for eliminate such fields from insert scripts)
            DataTable AllIdentities = CurrentDBService.GetIdentitiesList(AllTables);
            if (AllIdentities == null) throw new System.ApplicationException("AllIdentities is NULL");

            // select all foreign keys (used for inserting in right order (child tables depend on linked rows in parent tables))
            DataTable AllForeignKeys = CurrentDBService.GetAllForeignKeys();
            if (AllForeignKeys == null) throw new System.ApplicationException("AllForeignKeys is NULL");

            // select all triggers (used for finding such fields and check START and DISPOSE fields)
            DataTable AllTriggers = CurrentDBService.GetTriggersList();
            if (AllTriggers == null) throw new System.ApplicationException("AllTriggers is NULL");

            // define constant variables
            TableEntry te = null;
            DataRow[] tableFkeys = null;
            DataRow[] tableColumns = null;
            DataRow[] tableIdentities = null;
            DataRow[] tableTriggers = null;
            string TableName = "";

            // loop all tables to fill TableEntries
            if (AllTables != null)
            {
                // Tables are processed in the order the provider's listing returns them, which
                // also becomes the order of Tables and AllTablesList.
                foreach (DataRow r in AllTables.Rows)
                {
                    // The provider's listing must expose the table name in a column called Name.
                    TableName = r["Name"].ToString();

                    // if current table is not already in AllTablesList 
                    if (!_AllTablesList.Contains(TableName))
                    {
                        // A name already seen, for example the same table listed twice by the
                        // provider, is skipped entirely. The first occurrence wins and no
                        // duplicate TableEntry is created.
                        _AllTablesList.Add(TableName);

                        // find all columns from AllColumns table
                        if (AllColumns != null)
                        {
                            // DataTable.Select filters in memory, and the empty sort argument
                            // keeps the source row order. Each metadata table names the owning
                            // table in its own column (TABLE_NAME here, then FK_Table, TableName
                            // and TABLE_NAME below), so these strings must match what the provider
                            // service returns.
                            tableColumns = AllColumns.Select("TABLE_NAME = '" + TableName + "'", "");
                        }

                        // find all fkeys from AllForeignKeys table
                        if (AllForeignKeys != null)
                        {
                            // Foreign keys are matched on the child side, FK_Table, so each entry
                            // gets the keys it owns rather than the keys pointing at it.
                            tableFkeys = AllForeignKeys.Select("FK_Table='" + TableName + "'", "");
                        }
                        // find all identities from AllIdentities table
                        if (AllIdentities != null)
                        {
                            tableIdentities = AllIdentities.Select("TableName ='" + TableName + "'", "");
                        }
                        // find all triggers from AllTriggers table
                        if (AllTriggers != null)
                        {
                            tableTriggers = AllTriggers.Select("TABLE_NAME ='" + TableName + "'", "");
                        }
                        // DataTable.Select returns an empty array when nothing matches. A table
                        // without columns, keys, identities or triggers is therefore built from
                        // empty arrays, not nulls.
                        te = new TableEntry(TableName, tableColumns, tableFkeys, tableIdentities, tableTriggers);
                        _Tables.Add(te);
                        // Both comparisons are exact and case-sensitive. Only a table named
                        // MESSAGES in upper case that has a column named message_type in lower
                        // case sets the flag; any other spelling leaves it false.
                        if (te.TableName == "MESSAGES")
                        {
                            foreach (TableColumn tc in te.ColumnsList)
                            {
                                if (tc.ColumnName == "message_type")
                                {
                                    HasMESSAGES_Type = true;
                                    // One match is enough, so the column scan stops here.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Return pointer to tableentry class by tablename (string)
        /// </summary>
        /// <param name="TableName">Input name of the table</param>
        /// <returns>Table entry of the input table</returns>
        static public TableEntry FindTable(string TableName)
        {
            // A linear, case-insensitive search using ToUpper on both sides, where the first
            // matching entry wins. It reads _Tables directly, so LoadTableList must have run
            // first, and a null TableName throws on ToUpper.
            foreach (TableEntry te in _Tables)
            {
                if (te.TableName.ToUpper() == TableName.ToUpper())
                {
                    return te;
                }
            }
            // Null means no cached table has that name, which is also the result for a table
            // created after the last LoadTableList.
            return null;
        }

        /// <summary>
        /// Return the list of triggers of a table by tablename (string)
        /// </summary>
        /// <param name="TableName">Input name of the table</param>
        /// <returns>Triggers of the input table</returns>
        static public List<Trigger> FindTriggersByTable(string TableName)
        {
            // Same case-insensitive, first-match search as FindTable, but it returns the entry's
            // trigger list instead of the entry.
            foreach (TableEntry te in _Tables)
            {
                if (te.TableName.ToUpper() == TableName.ToUpper())
                {
                    return te.Triggers;
                }
            }
            // Null when no cached table matches the name.
            return null;
        }
        //-----------------------------------------------------------
        // get all data from a table in Current Database
        static public DataTable GetAllDataFromTable(string TableName)
        {
            // The name is inserted as given, not passed through FixTableName like most other
            // queries in this class, and every row of the table is loaded.
            return CurrentDBService.GetTable(TableName, "SELECT * FROM " + TableName);
        }
        // -----------------------------------------------------------
        // check if the passed table really exists in database 
        static public bool IfTableExists(string TableName)
        {
            // Existence is probed by running a full select, and the fetched rows are discarded.
            // Any exception, whatever its cause, means false, while a table with no rows still
            // returns true.
            try
            {
                DAL.DBService.GetAllDataFromTable(TableName);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// get data rows in TblName where WhereField=WhereValue
        /// </summary>
        /// <param name="TblName">name of DB table or view to fetch from</param>
        /// <param name="WhereField">WHERE condition field name</param>
        /// <param name="WhereValue">WHERE condition value</param>
        /// <param name="ErrMess">returns error message if exception occured</param>
        /// <returns>DataRowCollection</returns>
        static public DataRowCollection GetDataRowsSet(string TblName, string WhereField, string WhereValue, ref string ErrMess)
        {
            // Errors are not thrown from here; they come back through ErrMess together with a null
            // result.
            try
            {
                // WhereValue is inserted verbatim, so a text value must arrive already quoted.
                // WhereField "id" with WhereValue "5" gives where id=5, while a string match needs
                // WhereValue "'abc'".
                string strSql = "select * from " + CurrentDBService.FixTableName(TblName) + " where " + WhereField + "=" + WhereValue;
                DataTable dtResult = CurrentDBService.GetTable(TblName, strSql);
                // Null is returned both when no row matches and when an error occurs. Only
                // ErrMess, which stays untouched on success, tells the two cases apart.
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    return dtResult.Rows;
                }
                else
                    return null;
            }
            catch (System.Exception e)
            {
                ErrMess = e.Message;
                return null;
            }
        }
        #region MSSQLDBService wrappers
        /// <summary>
        /// Selects the first row from a given table according to a given where conditition
        /// </summary>
        /// <param name="TblName">Name of the table</param>
        /// <param name="WhereField">WHERE condition field name</param>
        /// <param name="WhereValue">WHERE condition value</param>
        /// <returns>A DataRow with the required data</returns>
        static public DataRow GetOneDataRow(string TblName, string WhereField, string WhereValue)
        {
            // Forwards the field and value to the provider service; the overload below takes a
            // complete query instead.
            return CurrentDBService.GetOneDataRow(TblName, WhereField, WhereValue);
        }
        /// <summary>
        /// Selects the first row from a given table according to a given query
        /// </summary>
        /// <param name="TblName">Name of the table</param>
        /// <param name="SQLText">The query to execute</param>
        /// <returns>A DataRow with the required data</returns>
        static public DataRow GetOneDataRow(string TblName, string SQLText)
        {
            return CurrentDBService.GetOneDataRow(TblName, SQLText);
        }
        /// <summary>
        /// Starts a database tramsaction if not already started
        /// </summary>
        static public void StartTransaction()
        {
            // Start, commit and rollback all act on the shared CurrentDBService. A reload through
            // LoadCurrentDBService between start and commit switches to a different service
            // object.
            CurrentDBService.StartTransaction();
        }
        /// <summary>
        /// Complete a database transaction
        /// </summary>
        static public void CommitTransaction()
        {
            CurrentDBService.CommitTransaction();
        }
        /// <summary>
        /// Rollback a database transaction
        /// </summary>
        static public void RollbackTransaction()
        {
            CurrentDBService.RollbackTransaction();
        }

        /// <summary>
        /// Executes a given query on the current database
        /// </summary>
        /// <param name="commandText">The query to be executed</param>
        /// <param name="UseTransaction">Indicates whether to execute the query in a transaction</param>
        static public void ExecuteQuery(string commandText, bool UseTransaction)
        {
            // Most write helpers in this class call CurrentDBService.ExecuteQuery directly with
            // UseTransaction false. This wrapper lets the caller choose, and CreateTrigger goes
            // through it.
            CurrentDBService.ExecuteQuery(commandText, UseTransaction);
        }


        /// <summary>
        /// Inserts a row into the current database.
        /// </summary>
        /// <param name="TableName">Name of the table</param>
        /// <param name="HasIdentity">Indicates if the inserted table has an identiy filed</param>
        /// <param name="columns">List of columns to insert</param>
        /// <param name="values">List of values to insert</param>
        /// <param name="InsertNULLs">Indicates if to insert NULL data</param>
        /// <param name="IsUTF8">Indicates if to convert the data to UTF8 when inserting</param>
        /// <param name="SQLStr">Output parameter - the query used for inserting the data. this can be used for logging or debugging</param>
        /// <returns>Returns the identity value of the row</returns>
        static public object InsertRow(string TableName, bool HasIdentity, List<TableColumn> columns, List<string> values, bool InsertNULLs, bool IsUTF8, ref string SQLStr)
        {
            // An empty quoted literal '' stands for an empty value, and with InsertNULLs it
            // becomes the keyword NULL. Example: values 'abc', '' and 5 turn into 'abc', NULL and
            // 5. The caller's list is changed in place, and a quoted space or an unquoted empty
            // string is left alone.
            if (InsertNULLs)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    if (values[i] == "''") values[i] = "NULL";
                }
            }
            // Values must already be SQL literals, quoted where needed, because apart from the
            // NULL replacement this method passes them on unchanged. SQLStr receives the statement
            // the service built.
            return CurrentDBService.InsertRow(TableName, HasIdentity, columns, values, IsUTF8, ref SQLStr);
        }
        /// <summary>
        /// Build HL7 date value for insert into database with the correct formatting
        /// </summary>
        /// <param name="dt">Date to parse</param>
        /// <returns>A string with the formatted date</returns>
        static public string BuildDateToSQL(DateTime dt)
        {
            // Each component is turned into a string with plain ToString and no zero padding, so
            // day 5 arrives as "5", not "05".
            return BuildDateToSQLFromValues(dt.Day.ToString(), dt.Month.ToString(), dt.Year.ToString(), dt.Hour.ToString(), dt.Minute.ToString(), dt.Second.ToString());
        }
        /// <summary>
        /// Build HL7 date value for insert into database with the correct formatting
        /// </summary>
        /// <param name="pDay">Day</param>
        /// <param name="pMonth">Month</param>
        /// <param name="pYear">Year</param>
        /// <param name="pHour">Hour</param>
        /// <param name="pMinute">Minute</param>
        /// <param name="pSecond">Second</param>
        /// <returns>A string with the formatted date</returns>
        static public string BuildDateToSQLFromValues(string pDay, string pMonth, string pYear, string pHour, string pMinute, string pSecond)
        {
            return CurrentDBService.BuildDateToSQLFromValues(pDay, pMonth, pYear, pHour, pMinute, pSecond);
        }
        /// <summary>
        /// Get a list of all the configuration ID's (in range 1-10)
        /// </summary>
        /// <returns>A list of all the configuration ID's</returns>
        static public List<string> GetCONFIGURATIONIds()
        {
            return CurrentDBService.GetCONFIGURATIONIds();
        }
        /// <summary>
        /// Get the value of a configuration key by id.
        /// </summary>
        /// <param name="ConfId">The configuration ID (1-10)</param>
        /// <param name="ConfigKey">The name of the configuration key</param>
        /// <param name="CheckForNorExist">When this is true the value will be checked before continuing and the function will return an empty string is the key doesn't exist</param>
        /// <returns>A string with the key value</returns>
        static public string GetCONFIGURATIONValue(string ConfId, string ConfigKey, bool CheckForNorExist = false)
        {
            return CurrentDBService.GetCONFIGURATIONValue(ConfId, ConfigKey, CheckForNorExist);
        }
        /// <summary>
        /// Delete a configuration key from a given configuration
        /// </summary>
        /// <param name="ConfId">The configuration ID (1-10)</param>
        /// <param name="ConfigKey">The name of the configuration key to delete</param>
        static public void DeleteConfigurationKey(string ConfId, string ConfigKey)
        {
            CurrentDBService.DeleteConfigurationKey(ConfId, ConfigKey);
        }
        /// <summary>
        /// Get all the configuration keys for a given configuration
        /// </summary>
        /// <param name="ConfId">The configuration ID (1-10)</param>
        /// <returns>A Datatable with all the configuration keys and their values</returns>
        static public DataTable GetConfigurationValues(string ConfId)
        {
            // Keys whose name contains _last_id are removed only from the returned table, so
            // callers listing configuration values never see them. The database rows are not
            // affected, because the deletions are accepted locally and never written back.
            DataTable dt = CurrentDBService.GetConfigurationValues(ConfId);
            if (dt != null && dt.Rows.Count > 0)
            {
                // The loop runs from the last row down, so rows that Delete removes at once, such
                // as rows still in the Added state, cannot shift the indexes still to be visited.
                for (int i = dt.Rows.Count - 1; i >= 0; i--)
                {
                    if (dt.Rows[i]["Key"].ToString().Contains("_last_id"))
                        dt.Rows[i].Delete();
                }
                // AcceptChanges turns rows marked Deleted into real removals, so Rows.Count
                // reflects only the kept keys. Example: keys a, b_last_id and c leave a and c.
                dt.AcceptChanges();
            }
            return dt;
        }
        /// <summary>
        /// Update a configuration key value
        /// </summary>
        /// <param name="ConfId">The configuration ID (1-10)</param>
        /// <param name="ConfigKey">The name of the configuration key</param>
        /// <param name="ConfigValue">The new configuration key value</param>
        /// <param name="ConfigDesc">The new configuration description</param>
        static public void UpdateCONFIGURATIONValue(string ConfId, string ConfigKey, string ConfigValue, string ConfigDesc)
        {
            CurrentDBService.UpdateCONFIGURATIONValue(ConfId, ConfigKey, ConfigValue, ConfigDesc);
        }
        /// <summary>
        /// Insert a new configuration key
        /// </summary>
        /// <param name="ConfId">The configuration ID (1-10)</param>
        /// <param name="ConfigKey">The name of the configuration key</param>
        /// <param name="ConfigValue">The configuration key value</param>
        /// <param name="ConfigDesc">The configuration description</param>
        static public void InsertCONFIGURATIONValue(string ConfId, string ConfigKey, string ConfigValue, string ConfigDesc)
        {
            CurrentDBService.InsertCONFIGURATIONValue(ConfId, ConfigKey, ConfigValue, ConfigDesc);
        }
        /// <summary>
        /// Update a configuration key value
        /// </summary>
        /// <param name="ConfId">The configuration ID (1-10)</param>
        /// <param name="Connection">A DB connection object. Used to allow multi-trasaction</param>
        /// <param name="ConfigKey">The name of the configuration key</param>
        /// <param name="ConfigValue">The new configuration key value</param>
        static public void UpdateCONFIGURATIONValue(string ConfId, object Connection, string ConfigKey, string ConfigValue)
        {
            CurrentDBService.UpdateCONFIGURATIONValue(ConfId, Connection, ConfigKey, ConfigValue);
        }
        /// <summary>
        /// Check if a table and a field exist in the database
        /// </summary>
        /// <param name="StartTable">Table name</param>
        /// <param name="StartField">Field name</param>
        /// <returns>True if the table and field exist, false if not</returns>
        static public bool IsStartPointValid(string StartTable, string StartField)
        {
            // Validation works only on the cached schema from LoadTableList, with a
            // case-insensitive table match, and does not query the database.
            TableEntry ten = FindTable(StartTable);
            if (ten != null)
            {
                // True only when both the table and the column are found in the cache.
                if (ten.FindColumnByName(StartField) != null)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Checks if a given table exists in the database and returns its content.
        /// </summary>
        /// <param name="ConnectionString">The init string for establishing connection to the DB</param>
        /// <param name="ProviderName">The type of the database. Available options are MSSQL_odbc, MSSQL_client, MySQL_odbc, MySQL_client, SQLite.</param>
        /// <param name="QueueTableName">The table to check</param>
        /// <returns>A datatable with all the data in the queue</returns>
        static public DataTable IfQueueTableExists(string ConnectionString, string ProviderName, string QueueTableName)
        {
            // Any exception ends in a null return, including the one raised when the provider is
            // unknown and no service exists. Null therefore covers both a missing table and a
            // failed connection.
            try
            {
                IDBService ids = GetServiceByProvider(ConnectionString, ProviderName);
                // The service is created per call from the given connection string, independent of
                // CurrentDBService.
                if (ids != null) return ids.IfQueueTableExists(ConnectionString, QueueTableName);

                return GetServiceByProvider(ConnectionString, ProviderName).IfQueueTableExists(ConnectionString, QueueTableName);
            }
            catch (System.Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Checks for valid fields in a given queue datatable
        /// </summary>
        /// <param name="dt">The datatable</param>
        /// <returns>Returns true is the table is a valid queue table</returns>
        static public bool IsQueueTableValid(DataTable dt)
        {
            // All twelve que_ columns must be present, and extra columns are allowed. The nested
            // checks stop at the first missing column, which makes the result false, and a null dt
            // throws at the first check.
            bool Res = true;
            if (!dt.Columns.Contains("que_id")) { Res = false; }
            else
            {
                if (!dt.Columns.Contains("que_start_value")) { Res = false; }
                else
                {
                    if (!dt.Columns.Contains("que_event_type")) { Res = false; }
                    else
                    {
                        if (!dt.Columns.Contains("que_data_type")) { Res = false; }
                        else
                        {
                            if (!dt.Columns.Contains("que_last_error_message")) { Res = false; }
                            else
                            {
                                if (!dt.Columns.Contains("que_status")) { Res = false; }
                                else
                                {
                                    if (!dt.Columns.Contains("que_last_error_code")) { Res = false; }
                                    else
                                    {
                                        if (!dt.Columns.Contains("que_retry_count")) { Res = false; }
                                        else
                                        {
                                            if (!dt.Columns.Contains("que_creation_date")) { Res = false; }
                                            else
                                            {
                                                if (!dt.Columns.Contains("que_update_date")) { Res = false; }
                                                else
                                                {
                                                    if (!dt.Columns.Contains("que_app_name")) { Res = false; }
                                                    else
                                                    {
                                                        // The last required column; when it is present, Res
                                                        // keeps its initial true.
                                                        if (!dt.Columns.Contains("que_app_facility")) { Res = false; }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return Res;
        }
        /// <summary>
        /// Gets data from a given queue table
        /// </summary>
        /// <param name="QueueTableName">The table name</param>
        /// <param name="MaximumRetries">The maximum allowed 'retries'</param>
        /// <param name="RetryFrequency">The amont of time in second between 'retries'</param>
        /// <returns>A DATA table with all the data in the queue table</returns>
        static public DataTable GetMessagesQueue(string QueueTableName, int MaximumRetries, int RetryFrequency)
        {
            // MaximumRetries and RetryFrequency are passed through unchanged; this wrapper applies
            // no filtering of its own.
            return CurrentDBService.GetMessagesQueue(QueueTableName, MaximumRetries, RetryFrequency);
        }
        /// <summary>
        /// Updates a HL7 queue row in the database
        /// </summary>
        /// <param name="QueueTableName">The name of the queue table</param>
        /// <param name="rowToUpdate">The row to update in the queue</param>
        static public void UpdateQueueRow(string QueueTableName, QueueRow rowToUpdate)
        {
            CurrentDBService.UpdateQueueRow(QueueTableName, rowToUpdate);
        }
        /// <summary>
        /// Deletes a HL7 queue row in the database
        /// </summary>
        /// <param name="QueueTableName">The name of the queue table</param>
        /// <param name="QueueId">The ID of the row to delete</param>
        static public void DeleteQueueRow(string QueueTableName, long QueueId)
        {
            // QueueId is a long, so it is formatted as a number and needs no quoting. The table
            // name goes through FixTableName, and the delete runs outside a transaction.
            CurrentDBService.ExecuteQuery("DELETE FROM " + CurrentDBService.FixTableName(QueueTableName) + " WHERE que_id=" + QueueId, false);
        }
        /// <summary>
        /// Inserts a HL7 queue row into the database
        /// </summary>
        /// <param name="QueueTableName">The name of the queue table</param>
        /// <param name="rowToInsert">The queue row to add to the table</param>
        static public void InsertQueueRow(string QueueTableName, QueueRow rowToInsert, string RemoteApplicationName, string RemoteApplicationFacility)
        {
            CurrentDBService.InsertQueueRow(QueueTableName, rowToInsert, RemoteApplicationName, RemoteApplicationFacility);
        }
        //--------------------------------------------------------
        // get script for creating QueueTable in targeted database type (MySql, MS SQL)
        /// <summary>
        /// Get the SQL script used for recreating a given queue table
        /// </summary>
        /// <param name="ProviderName">The type of the database. Available options are MSSQL_odbc, MSSQL_client, MySQL_odbc, MySQL_client, SQLite.</param>
        /// <param name="QueueTableName">The name of the table to recreate</param>
        /// <param name="AddDrop">Indicates if to add DROP TABLE and CREATE TABLE</param>
        /// <returns>A string with the required SQL code</returns>
        static public string GetRepairQueueTableText(string ProviderName, string QueueTableName, bool AddDrop)
        {
            // Only three provider names are recognised here: System.Data.SqlClient, mysql and
            // SQLite. That is fewer than GetServiceByProvider accepts, so any other name, for
            // example MSSQL_client or MySQL_odbc, returns an empty string.
            switch (ProviderName)
            {
                case "System.Data.SqlClient":

                    // The script builders are static on each service type, so no connection is
                    // needed to get the text.
                    return MSSQLDBService.GetRepairQueueTableText(QueueTableName, AddDrop);
                case "mysql":
                    return MySQLDBService.GetRepairQueueTableText(QueueTableName, AddDrop);
                case "SQLite":
                    return SQLiteDBService.GetRepairQueueTableText(QueueTableName, AddDrop);
                default:
                    return "";
            }
        }
        /// <summary>
        /// Recreate a given queue table
        /// </summary>
        /// <param name="ConnectionString">The init string for establishing connection to the DB</param>
        /// <param name="ProviderName">The type of the database. Available options are MSSQL_odbc, MSSQL_client, MySQL_odbc, MySQL_client, SQLite.</param>
        /// <param name="QueueTableName">The queue table to recreate</param>
        static public void RepairQueueTable(string ConnectionString, string ProviderName, string QueueTableName)
        {
            // A separate service is created for the repair and closed afterwards. An unknown
            // provider leaves the database unchanged and raises nothing.
            IDBService ids = GetServiceByProvider(ConnectionString, ProviderName);
            if (ids != null)
            {
                ids.RepairQueueTable(ConnectionString, QueueTableName);
                ids.CloseConnection();
            }
        }
        #endregion

        #region 'TRANSFER TABLE MANAGNMENT'
        /// <summary>
        /// Get the content of the TRANSFER_SYNTAX_GROUP table
        /// </summary>
        /// <returns>A DataTable with all the content found in the TRANSFER_SYNTAX_GROUP table</returns>
        static public DataTable GetTRANSFER_SYNTAX_GROUP()
        {
            // Rows come back sorted by ts_order, the position that the move, delete and insert
            // methods below maintain.
            return CurrentDBService.GetTable("TRANSFER_SYNTAX_GROUP", "SELECT * FROM TRANSFER_SYNTAX_GROUP ORDER BY ts_order");
        }
        /// <summary>
        /// Move a group up in the TRANSFER_SYNTAX_GROUP table
        /// </summary>
        /// <param name="TSGroupName">Group name</param>
        /// <param name="TSUID">Group UID</param>
        /// <param name="TSOrder">Group order</param>
        static public void MoveTransferGroupUp(string TSGroupName, string TSUID, int TSOrder)
        {
            // Selects every group placed before TSOrder, sorted ascending, so the last row is the
            // immediate predecessor. Example: orders 1, 2 and 3 with TSOrder 3 return rows 1 and
            // 2, and the row at 2 is the one swapped.
            DataTable dt = CurrentDBService.GetTable("TRANSFER_SYNTAX_GROUP", "SELECT * FROM TRANSFER_SYNTAX_GROUP WHERE ts_order < " + TSOrder.ToString() + " ORDER BY ts_order");
            // When nothing has a lower order, the group is already first and nothing changes.
            if (dt != null && dt.Rows.Count > 0)
            {
                // A NULL ts_order on the predecessor also cancels the move.
                if (!(dt.Rows[dt.Rows.Count - 1]["ts_order"] is System.DBNull))
                {
                    int CurOrder = 0;
                    CurOrder = System.Convert.ToInt32(dt.Rows[dt.Rows.Count - 1]["ts_order"]);
                    // First the predecessor takes the moving group's order, then the moving group
                    // takes the predecessor's old order. In the example, the row at 2 becomes 3
                    // and the group at 3 becomes 2. Both rows are located by ts_group and ts_uid
                    // rather than by order, so the brief duplicate order between the two updates
                    // does not affect the second one.
                    CurrentDBService.ExecuteQuery
                        ("UPDATE TRANSFER_SYNTAX_GROUP SET ts_order = " + TSOrder.ToString() + " WHERE ts_group='" + EscapeSqlValue(System.Convert.ToString(dt.Rows[dt.Rows.Count - 1]["ts_group"])) + "' AND ts_uid='" + EscapeSqlValue(System.Convert.ToString(dt.Rows[dt.Rows.Count - 1]["ts_uid"])) + "'", false);
                    CurrentDBService.ExecuteQuery("UPDATE TRANSFER_SYNTAX_GROUP SET ts_order = " + CurOrder.ToString() + " WHERE ts_group='" + EscapeSqlValue(TSGroupName) + "' AND ts_uid='" + EscapeSqlValue(TSUID) + "'", false);
                }
            }
        }
        /// <summary>
        /// Move a group down in the TRANSFER_SYNTAX_GROUP table
        /// </summary>
        /// <param name="TSGroupName">Group name</param>
        /// <param name="TSUID">Group UID</param>
        /// <param name="TSOrder">Group order</param>
        static public void MoveTransferGroupDown(string TSGroupName, string TSUID, int TSOrder)
        {
            // Mirror of MoveTransferGroupUp: the rows after TSOrder are sorted ascending, so the
            // first row is the immediate successor. Example: orders 1, 2 and 3 with TSOrder 1 pick
            // the row at 2, which becomes 1, and the moving group becomes 2.
            DataTable dt = CurrentDBService.GetTable("TRANSFER_SYNTAX_GROUP", "SELECT * FROM TRANSFER_SYNTAX_GROUP WHERE ts_order > " + TSOrder.ToString() + " ORDER BY ts_order");
            if (dt != null && dt.Rows.Count > 0)
            {
                // No successor, or a NULL order on it, leaves every position unchanged.
                if (!(dt.Rows[0]["ts_order"] is System.DBNull))
                {
                    int CurOrder = 0;
                    CurOrder = System.Convert.ToInt32(dt.Rows[0]["ts_order"]);
                    CurrentDBService.ExecuteQuery("UPDATE TRANSFER_SYNTAX_GROUP SET ts_order = " + TSOrder.ToString() + " WHERE ts_group='" + EscapeSqlValue(System.Convert.ToString(dt.Rows[0]["ts_group"])) + "' AND ts_uid='" + EscapeSqlValue(System.Convert.ToString(dt.Rows[0]["ts_uid"])) + "'", false);
                    CurrentDBService.ExecuteQuery("UPDATE TRANSFER_SYNTAX_GROUP SET ts_order = " + CurOrder.ToString() + " WHERE ts_group='" + EscapeSqlValue(TSGroupName) + "' AND ts_uid='" + EscapeSqlValue(TSUID) + "'", false);
                }
            }
        }
        /// <summary>
        /// Delete a group from the TRANSFER_SYNTAX_GROUP table
        /// </summary>
        /// <param name="TSGroupName">Group name</param>
        /// <param name="TSUID">Group UID</param>
        static public void DeleteTransferGroup(string TSGroupName, string TSUID)
        {
            // DCM_PROFILES rows naming this group are deleted first and are matched on ts_group
            // alone. They go even if another TRANSFER_SYNTAX_GROUP row with the same group name
            // but a different UID remains.
            CurrentDBService.ExecuteQuery("DELETE FROM DCM_PROFILES WHERE ts_group='" + EscapeSqlValue(TSGroupName) + "'", false);
            // A value of -1 marks that the old position could not be read.
            int OldOrder = -1;
            try
            {
                // GetOneDataRow returns null when no row matches, and indexing that null throws.
                // The empty catch then leaves OldOrder at -1, as it also does for a NULL or
                // non-numeric ts_order.
                OldOrder = System.Convert.ToInt32(CurrentDBService.GetOneDataRow("TRANSFER_SYNTAX_GROUP", "SELECT * FROM TRANSFER_SYNTAX_GROUP WHERE ts_group='" + EscapeSqlValue(TSGroupName) + "' AND ts_uid='" + EscapeSqlValue(TSUID) + "'")["ts_order"]);
            }
            catch
            {
            }
            // The position had to be read before this delete, since the row is gone afterwards.
            CurrentDBService.ExecuteQuery("DELETE FROM TRANSFER_SYNTAX_GROUP WHERE ts_group='" + EscapeSqlValue(TSGroupName) + "' AND ts_uid='" + EscapeSqlValue(TSUID) + "'", false);
            if (OldOrder != -1)
            {
                // Groups after the removed one move up by one to close the gap: with orders 1, 2,
                // 3 and 4, deleting group 2 leaves 1, 2 and 3. When the old order is unknown, the
                // remaining orders stay as they are.
                CurrentDBService.ExecuteQuery("UPDATE TRANSFER_SYNTAX_GROUP SET ts_order = ts_order -1 WHERE ts_order>" + OldOrder.ToString(), false);
            }
        }
        /// <summary>
        /// Check if a group alreay exists in the TRANSFER_SYNTAX_GROUP table
        /// </summary>
        /// <param name="TSGroupName">Group name</param>
        /// <param name="TSUID">Group UID</param>
        /// <returns>True if the group already exists, false otherwise</returns>
        static public bool FindTransferGroup(string TSGroupName, string TSUID)
        {
            // True when at least one row matches both name and UID, the pair that identifies a
            // group throughout this region.
            return (CurrentDBService.GetOneDataRow("TRANSFER_SYNTAX_GROUP", "SELECT * FROM " + CurrentDBService.FixTableName("TRANSFER_SYNTAX_GROUP") + " WHERE ts_group='" + EscapeSqlValue(TSGroupName) + "' AND ts_uid='" + EscapeSqlValue(TSUID) + "'") != null);

        }
        /// <summary>
        /// Insert a new group into the TRANSFER_SYNTAX_GROUP table
        /// </summary>
        /// <param name="TSGroupName">Group name</param>
        /// <param name="TSUID">Group UID</param>
        /// <param name="TSOrder">Group order</param>
        static public void InsertTransferGroup(string TSGroupName, string TSUID, int TSOrder)
        {
            // TSOrder is written as given, and no other rows are shifted to make room for it.
            CurrentDBService.ExecuteQuery("INSERT INTO TRANSFER_SYNTAX_GROUP (ts_group,ts_uid,ts_order) VALUES ('" + EscapeSqlValue(TSGroupName) + "','" + EscapeSqlValue(TSUID) + "'," + TSOrder.ToString() + ")", false);
        }
        /// <summary>
        /// Update a group row in the TRANSFER_SYNTAX_GROUP table
        /// </summary>
        /// <param name="OldTSGroupName">Previous group name</param>
        /// <param name="OldTSUID">Previous group UID</param>
        /// <param name="TSGroupName">New group name</param>
        /// <param name="TSUID">New Group UID</param>
        static public void UpdateTransferGroup(string OldTSGroupName, string OldTSUID, string TSGroupName, string TSUID)
        {
            // Only the name and UID change; ts_order stays, so the group keeps its position.
            // DCM_PROFILES rows that refer to the old ts_group are not updated here.
            CurrentDBService.ExecuteQuery("UPDATE " + CurrentDBService.FixTableName("TRANSFER_SYNTAX_GROUP") + " SET ts_group = '" + EscapeSqlValue(TSGroupName) + "',ts_uid = '" + EscapeSqlValue(TSUID) + "' WHERE ts_group='" + EscapeSqlValue(OldTSGroupName) + "' AND ts_uid='" + EscapeSqlValue(OldTSUID) + "'", false);
        }
        #endregion

        #region 'CONTEXTS TABLE MANAGEMENT'
        /// <summary>
        /// Get the content of the PCONTEXTS_BY_AETITLE
        /// </summary>
        /// <returns>A DataTable with all the content in the PCONTEXTS_BY_AETITLE table</returns>
        static public DataTable GetPCONTEXTS_BY_AETITLE()
        {
            return CurrentDBService.GetTable("PCONTEXTS_BY_AETITLE", "SELECT * FROM " + CurrentDBService.FixTableName("PCONTEXTS_BY_AETITLE"));
        }
        /// <summary>
        /// Determine the 'ID' field in the PCONTEXTS_BY_AETITLE table
        /// </summary>
        /// <returns>Returns the name of the 'ID' field in the PCONTEXTS_BY_AETITLE table</returns>
        static public string GetPCContextIdFieldName()
        {
            // The ID column is taken to be the first column of the table as the service returns
            // it. The name is looked up on every call by loading the whole table.
            DataTable dt = CurrentDBService.GetAllDataFromTable("PCONTEXTS_BY_AETITLE");
            return dt.Columns[0].ColumnName;
        }
        /// <summary>
        /// Delete a row from the PCONTEXTS_BY_AETITLE table
        /// </summary>
        /// <param name="ContextId">ID of the row to delete</param>
        static public void DeletePCONTEXTS_BY_AETITLE(int ContextId)
        {
            // ContextId is an int and needs no quotes. The column name comes from
            // GetPCContextIdFieldName, which costs one extra full read of the table per delete.
            CurrentDBService.ExecuteQuery("DELETE FROM " + CurrentDBService.FixTableName("PCONTEXTS_BY_AETITLE") + " WHERE " + GetPCContextIdFieldName() + "=" + ContextId.ToString(), false);
        }
        /// <summary>
        /// Check if a row already exists in the PCONTEXTS_BY_AETITLE table
        /// </summary>
        /// <param name="CallingAETitle">The calling application</param>
        /// <param name="CalledAETitle">The called application</param>
        /// <param name="DCMProfileName">The DCM Profile name</param>
        /// <returns>True if the row already exists, false otherwise</returns>
        static public bool FindPCONTEXTS_BY_AETITLE(string CallingAETitle, string CalledAETitle, string DCMProfileName)
        {
            return (CurrentDBService.GetOneDataRow("PCONTEXTS_BY_AETITLE", "SELECT * FROM " + CurrentDBService.FixTableName("PCONTEXTS_BY_AETITLE") + " WHERE calling_aetitle='" + EscapeSqlValue(CallingAETitle) + "' AND called_aetitle='" + EscapeSqlValue(CalledAETitle) + "' AND profile_name='" + EscapeSqlValue(DCMProfileName) + "'") != null);
        }
        /// <summary>
        /// Inseret a new row into the PCONTEXTS_BY_AETITLE tables
        /// </summary>
        /// <param name="CallingAETitle">The calling application</param>
        /// <param name="CalledAETitle">The called application</param>
        /// <param name="DCMProfileName">The DCM Profile name</param>
        static public void InsertPCONTEXTS_BY_AETITLE(string CallingAETitle, string CalledAETitle, string DCMProfileName)
        {
            // The ID column is not listed, so its value is left for the database to fill.
            CurrentDBService.ExecuteQuery("INSERT INTO " + CurrentDBService.FixTableName("PCONTEXTS_BY_AETITLE") + " (calling_aetitle,called_aetitle,profile_name) VALUES ('" + EscapeSqlValue(CallingAETitle) + "','" + EscapeSqlValue(CalledAETitle) + "','" + EscapeSqlValue(DCMProfileName) + "')", false);
        }
        /// <summary>
        /// Update a row in the PCONTEXTS_BY_AETITLE table
        /// </summary>
        /// <param name="ContextId">Id of the row to update</param>
        /// <param name="CallingAETitle">The calling application</param>
        /// <param name="CalledAETitle">The called application</param>
        /// <param name="DCMProfileName">The DCM Profile name</param>
        static public void UpdatePCONTEXTS_BY_AETITLE(int ContextId, string CallingAETitle, string CalledAETitle, string DCMProfileName)
        {
            // Like the delete above, the row is found through the first-column ID name read at
            // call time.
            CurrentDBService.ExecuteQuery("UPDATE " + CurrentDBService.FixTableName("PCONTEXTS_BY_AETITLE") + " SET calling_aetitle = '" + EscapeSqlValue(CallingAETitle) + "',called_aetitle = '" + EscapeSqlValue(CalledAETitle) + "',profile_name = '" + EscapeSqlValue(DCMProfileName) + "' WHERE " + GetPCContextIdFieldName() + "=" + ContextId.ToString(), false);
        }
        #endregion

        #region 'DCM PROFILES TABLE MANAGNMENT'
        //--------------------------------------------------------
        /// <summary>
        /// Get a DCM Profile row from the DCM_PROFILES table
        /// </summary>
        /// <param name="TSGroup">The transfer group name</param>
        /// <param name="ProfileName">The name of the profile</param>
        /// <param name="SOPClassUID">The SOP UID</param>
        /// <returns>A DataTable with the centents of the required row</returns>
        static public DataTable GetDCM_PROFILES(string TSGroup, string ProfileName, string SOPClassUID)
        {
            // Each non-empty argument adds one equality filter, and the filters are joined with
            // AND; an empty string means no filter on that column.
            string SQL = "SELECT * FROM " + CurrentDBService.FixTableName("DCM_PROFILES");
            // Example: TSGroup "", ProfileName "P" and SOPClassUID "U" give WHERE profile_name='P'
            // AND sop_class_uid='U', with extra spaces. All three empty give no WHERE and every
            // profile. A null argument is not equal to "", so it becomes a filter on the empty
            // value ''.
            if (TSGroup != "" || ProfileName != "" || SOPClassUID != "")
            {
                SQL += " WHERE ";
                // AND is appended only when a later argument will add its own filter, so the
                // clause never ends in a dangling AND.
                if (TSGroup != "")
                    SQL += " ts_group='" + EscapeSqlValue(TSGroup) + "'" + ((ProfileName != "" || SOPClassUID != "") ? " AND " : "");
                if (ProfileName != "")
                    SQL += " profile_name='" + EscapeSqlValue(ProfileName) + "'" + ((SOPClassUID != "") ? " AND " : "");
                if (SOPClassUID != "")
                    SQL += " sop_class_uid='" + EscapeSqlValue(SOPClassUID) + "'";
            }
            return CurrentDBService.GetTable("DCM_PROFILES", SQL);
        }
        /// <summary>
        /// Get the names of all DCM Profiles
        /// </summary>
        /// <returns>A DataTable with all the DCM Profile names</returns>
        static public DataTable GetDCM_PROFILESNames()
        {
            // DISTINCT gives one row per profile name, however many SOP class and group rows that
            // profile has.
            return CurrentDBService.GetTable("DCM_PROFILES", "SELECT DISTINCT profile_name FROM " + CurrentDBService.FixTableName("DCM_PROFILES"));
        }
        /// <summary>
        /// Delete a DCM Profile
        /// </summary>
        /// <param name="DCMProfileId">DCM Profile Id</param>
        static public void DeleteDCMProfile(int DCMProfileId)
        {
            CurrentDBService.ExecuteQuery("DELETE FROM " + CurrentDBService.FixTableName("DCM_PROFILES") + " WHERE id=" + DCMProfileId.ToString(), false);
        }
        /// <summary>
        /// Check if a DCM Profile already exists in the database
        /// </summary>
        /// <param name="DCMProfileName">DCM Profile name</param>
        /// <param name="DCMProfileUID">DCM Profile UID</param>
        /// <param name="TSGroupName">DCM Profile Transfer Syntax group</param>
        /// <returns>True if the DCM Profile already exists o the database, false otherwise</returns>
        static public bool FindDCMProfile(string DCMProfileName, string DCMProfileUID, string TSGroupName)
        {
            // A profile is identified by name, SOP class UID and group together, so the same name
            // with a different UID counts as a separate profile.
            return (CurrentDBService.GetOneDataRow("DCM_PROFILES", "SELECT * FROM " + CurrentDBService.FixTableName("DCM_PROFILES") + " WHERE profile_name='" + EscapeSqlValue(DCMProfileName) + "' AND sop_class_uid='" + EscapeSqlValue(DCMProfileUID) + "' AND ts_group='" + EscapeSqlValue(TSGroupName) + "'") != null);


        }
        /// <summary>
        /// Insert a new DCM Profile
        /// </summary>
        /// <param name="DCMProfileName">DCM Profile name</param>
        /// <param name="DCMProfileUID">DCM Profile UID</param>
        /// <param name="TSGroupName">DCM Profile Transfer Syntax group</param>
        static public void InsertDCMProfile(string DCMProfileName, string DCMProfileUID, string TSGroupName)
        {
            CurrentDBService.ExecuteQuery("INSERT INTO " + CurrentDBService.FixTableName("DCM_PROFILES") + " (profile_name,sop_class_uid,ts_group) VALUES ('" + EscapeSqlValue(DCMProfileName) + "','" + EscapeSqlValue(DCMProfileUID) + "','" + EscapeSqlValue(TSGroupName) + "')", false);
        }
        /// <summary>
        /// Update DCM Profile
        /// </summary>
        /// <param name="DCMProfileId">DCM Profile Id</param>
        /// <param name="DCMProfileName">DCM Profile name</param>
        /// <param name="DCMProfileUID">DCM Profile UID</param>
        /// <param name="TSGroupName">DCM Profile Transfer Syntax group</param>
        static public void UpdateDCMProfile(int DCMProfileId, string DCMProfileName, string DCMProfileUID, string TSGroupName)
        {
            // The row is addressed by its numeric id, so all three descriptive fields can change
            // at once.
            CurrentDBService.ExecuteQuery("UPDATE " + CurrentDBService.FixTableName("DCM_PROFILES") + " SET profile_name = '" + EscapeSqlValue(DCMProfileName) + "',sop_class_uid = '" + EscapeSqlValue(DCMProfileUID) + "',ts_group = '" + EscapeSqlValue(TSGroupName) + "' WHERE id=" + DCMProfileId.ToString(), false);
        }
        /// <summary>
        /// Get a list of all the Transfer Syntax group names
        /// </summary>
        /// <returns>A DataTable with all the groups names</returns>
        static public DataTable GetTSGroupsNames()
        {
            // DISTINCT collapses a group that appears with several UIDs into a single name.
            return CurrentDBService.GetTable("TRANSFER_SYNTAX_GROUP", "SELECT DISTINCT ts_group FROM " + CurrentDBService.FixTableName("TRANSFER_SYNTAX_GROUP"));
        }
        #endregion

        #region 'DICOM SCP MANAGNMENT'
        //--------------------------------------------------------
        /// <summary>
        /// Get all the DICOM applications from the DICOM_APPLICATIONS table
        /// </summary>
        /// <returns>A DataTable with all the DICOM application rows</returns>
        static public DataTable GetDICOMApplications()
        {
            return CurrentDBService.GetTable("DICOM_APPLICATIONS", "SELECT * FROM " + CurrentDBService.FixTableName("DICOM_APPLICATIONS"));
        }
        /// <summary>
        /// Gets all the defined storage roots from the STORAGE_ROOTS table
        /// </summary>
        /// <returns>A DataTable with all the defined storage roots</returns>
        static public DataTable GetSTORAGE_ROOTS()
        {
            return CurrentDBService.GetTable("STORAGE_ROOTS", "SELECT * FROM " + CurrentDBService.FixTableName("STORAGE_ROOTS"));
        }
        //--------------------------------------------------------
        /// <summary>
        /// Delete a given storage root
        /// </summary>
        /// <param name="StorageRootId">The ID of the storage root</param>
        static public void DeleteStorageRoot(int StorageRootId)
        {
            // Storage roots are keyed by root_dir_id, whereas DICOM_APPLICATIONS and DCM_PROFILES
            // use id.
            CurrentDBService.ExecuteQuery("DELETE FROM " + CurrentDBService.FixTableName("STORAGE_ROOTS") + " WHERE root_dir_id=" + StorageRootId.ToString(), false);
        }
        /// <summary>
        /// Insert a new storage root
        /// </summary>
        /// <param name="path">The storage root path</param>
        static public void InsertStorageRoot(string path)
        {
            // Unlike the delete above, insert and update are forwarded to the provider service
            // rather than built here.
            CurrentDBService.InsertStorageRoot(path);
        }
        /// <summary>
        /// Update a storage root path
        /// </summary>
        /// <param name="StorageRootId">The ID of the storage root to update</param>
        /// <param name="path">The new path to store</param>
        static public void UpdateStorageRoot(int StorageRootId, string path)
        {
            CurrentDBService.UpdateStorageRoot(StorageRootId, path);
        }
        /// <summary>
        /// Delete a DICOM application
        /// </summary>
        /// <param name="ApplicationId">The ID of the DICOM application to delete</param>
        static public void DeleteDICOMApplication(int ApplicationId)
        {
            CurrentDBService.ExecuteQuery("DELETE FROM " + CurrentDBService.FixTableName("DICOM_APPLICATIONS") + " WHERE id=" + ApplicationId.ToString(), false);
        }
        /// <summary>
        /// Insert a DICOM application
        /// </summary>
        /// <param name="alias">The application alias</param>
        /// <param name="ae_title">The application AE Title</param>
        /// <param name="host">The application host (IP Address)</param>
        /// <param name="port">The application host (Port)</param>
        /// <param name="TS_group">The application Transfer Syntax group</param>
        /// <param name="StorageRootId">The ID of the application storage root</param>
        static public void InsertDICOMApplication(string alias, string ae_title, string host, string port, string TS_group, int StorageRootId)
        {
            CurrentDBService.InsertDICOMApplication(alias, ae_title, host, port, TS_group, StorageRootId);
        }
        /// <summary>
        /// Update a DICOM application
        /// </summary>
        /// <param name="ApplicationId">The ID of the DICOM application</param>
        /// <param name="alias">The application alias</param>
        /// <param name="ae_title">The application AE Title</param>
        /// <param name="host">The application host (IP Address)</param>
        /// <param name="port">The application host (Port)</param>
        /// <param name="TS_group">The application Transfer Syntax group</param>
        /// <param name="StorageRootId">The ID of the application storage root</param>
        static public void UpdateDICOMApplication(int ApplicationId, string alias, string ae_title, string host, string port, string TS_group, int StorageRootId)
        {
            CurrentDBService.UpdateDICOMApplication(ApplicationId, alias, ae_title, host, port, TS_group, StorageRootId);
        }
        #endregion

        #region "TRIGGERS"
        /// <summary>
        /// Delete a given table's trigger from the database
        /// </summary>
        /// <param name="TableName">The name of the table</param>
        /// <param name="triggerName">The trigger name</param>
        static public void DropTrigger(string TableName, string triggerName)
        {
            // The trigger is dropped in the database before the cache is touched, so if the drop
            // throws, the cache still lists it. An empty TableName drops the trigger only in the
            // database.
            CurrentDBService.DropTrigger(triggerName);
            if (TableName != "")
            {
                TableEntry te = FindTable(TableName);
                if (te != null)
                {
                    // Only the first trigger whose name matches exactly, case included, is
                    // removed.
                    foreach (Trigger t in te.Triggers)
                    {
                        if (t.TriggerName == triggerName)
                        {
                            te.Triggers.Remove(t);
                            // Leaving the loop right after Remove prevents the foreach from
                            // continuing over a list that has just changed, which would throw.
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Create a new trigger for a given table
        /// </summary>
        /// <param name="TableName">The name of the table</param>
        /// <param name="triggerName">The trigger name</param>
        /// <param name="triggerText">The trigger's SQL</param>
        static public void CreateTrigger(string TableName, string triggerName, string triggerText)
        {
            // The SQL runs first, so the cache gains the trigger only when execution succeeded,
            // and a table missing from the cache gets no entry. triggerName is only recorded here
            // and is not used to build SQL.
            ExecuteQuery(triggerText, false);
            TableEntry te = FindTable(TableName);
            if (te != null)
            {
                te.Triggers.Add(new Trigger(TableName, triggerName, triggerText));
            }
        }
        /// <summary>
        /// Create the SQL for a given trigger parameters
        /// </summary>
        /// <param name="TriggerName">The name of the trigger</param>
        /// <param name="EventType">The trigger event type (longer types are written as message^event)</param>
        /// <param name="TableName">The name of the table the trigger belongs to</param>
        /// <param name="FieldName">The field name</param>
        /// <param name="MessTypeField">The messgae type field name</param>
        /// <returns>A string with the trigger's SQL</returns>
        static public string GetCreateTriggerText(string TriggerName, string EventType, string TableName, string FieldName, string MessTypeField)
        {
            // Example: ADTA01, six characters, becomes ADT^A01. Types of five characters or fewer
            // pass unchanged, and characters after the sixth are dropped, since only positions 0-2
            // and 3-5 are kept. A null EventType throws on Length.
            string FormattedEventType = EventType;
            if (EventType.Length > 5)
            {
                FormattedEventType = EventType.Substring(0, 3) + "^" + EventType.Substring(3, 3);
            }
            return CurrentDBService.GetCreateTriggerText(TriggerName, FormattedEventType, TableName, FieldName, MessTypeField);
        }
        /// <summary>
        /// Create the SQL for deleting a given database trigger
        /// </summary>
        /// <param name="TriggerName">The name of the trigger</param>
        /// <returns>A string with the trigger's SQL</returns>
        static public string GetDropTriggerText(string TriggerName)
        {
            return CurrentDBService.GetDropTriggerText(TriggerName);
        }
        #endregion

        #region 'DICOM FILES'
        /// <summary>
        /// Get a packet of DICOM files to be mapped
        /// </summary>
        /// <returns>A DataTable with the DICOM files</returns>
        static public DataTable GetDICOMFilesForMapping(object connection, string TableName, string IdField, string StateField, string RelPathField, string StorageRootField, int LastID, int NewState, int PacketSize)
        {
            // The connection comes from CreateGenericConnection and is owned by the caller.
            // LastID, NewState and PacketSize are handed to the provider service, which builds the
            // query.
            return CurrentDBService.GetDICOMFilesForMapping(connection, TableName, IdField, StateField, RelPathField, StorageRootField, LastID, NewState, PacketSize);
        }
        /// <summary>
        /// Get a packet of DICOM files for extracting images
        /// </summary>
        /// <returns>A DataTable with the DICOM files</returns>
        static public DataTable GetDICOMFilesForImageExtracting(object connection, string TableName, string IdField, string RelPathField, string StorageRootField, int LastID, int PacketSize)
        {
            return CurrentDBService.GetDICOMFilesForImageExtracting(connection, TableName, IdField, RelPathField, StorageRootField, LastID, PacketSize);
        }
        /// <summary>
        /// Get the DICOM files of a storage root for checking
        /// </summary>
        /// <returns>A DataTable with the DICOM files</returns>
        static public DataTable GetDICOMFilesForChecking(object connection, string TableName, string StorageRootField, string StorageRootId, string CreationTimeField)
        {
            return CurrentDBService.GetDICOMFilesForChecking(connection, TableName, StorageRootField, StorageRootId, CreationTimeField);
        }
        /// <summary>
        /// Set the state of a DICOM file after it was mapped
        /// </summary>
        static public void UpdateDICOMFileAfterMapping(object connection, string TableName, string IdField, string StateField, int FileID, int NewState)
        {
            CurrentDBService.UpdateDICOMFileAfterMapping(connection, TableName, IdField, StateField, FileID, NewState);
        }
        /// <summary>
        /// Get the ID of the first row in the DICOM_FILES table
        /// </summary>
        /// <returns>The file ID, or "0" if the table is empty</returns>
        static public string GetFirstDICOMFileID()
        {
            // The whole table is read and the first row is taken in whatever order the database
            // returns it, since the query has no ORDER BY.
            DataTable dt = CurrentDBService.GetTable("DICOM_FILES", "SELECT * FROM " + CurrentDBService.FixTableName("DICOM_FILES"));
            // An empty or missing result returns the string "0", which callers receive in the same
            // form as a real ID.
            if (dt != null && dt.Rows.Count > 0)
                return dt.Rows[0]["file_id"].ToString();
            else
                return "0";
        }
        /// <summary>
        /// Get the last ID processed by the DICOM mapper, creating or resetting the configuration key when needed
        /// </summary>
        /// <param name="ConfId">The configuration ID (1-10)</param>
        /// <param name="confKey">The name of the configuration key</param>
        /// <returns>The last processed ID</returns>
        static public int GetLastProccessedByMapperID(string ConfId, string confKey)
        {
            // An empty result is treated as a missing key: the key is created with value 0, and 0
            // is returned.
            string LastId = CurrentDBService.GetCONFIGURATIONValue(ConfId, confKey, false);
            if (LastId == "")
            {
                CurrentDBService.InsertCONFIGURATIONValue(ConfId, confKey, "0", "Last ID processed by DICOM mapper");
                return 0;
            }
            else
            {
                try
                {
                    // A stored value that is not an int, such as abc or a number beyond int range,
                    // makes Convert throw. The catch then resets the key to 0 and returns 0, the
                    // same as for a new key.
                    return System.Convert.ToInt32(LastId);
                }
                catch (System.Exception)
                {
                    CurrentDBService.UpdateCONFIGURATIONValue(ConfId, confKey, "0");
                    return 0;
                }
            }
        }
        #endregion
    }
    #endregion

    #region  Class HL7InboudSQLException
    /// <summary>
    /// Carries only a message and adds no fields to System.Exception.
    /// </summary>
    public class HL7InboudSQLException : System.Exception
    {
        public HL7InboudSQLException(string message) : base(message) { }
    }
    #endregion

    #region  Class HL7DBNULLException
    /// <summary>
    /// Wraps a NOT NULL violation and extracts the column from the provider's message text, so
    /// callers can report FailedTable and FailedColumn separately.
    /// </summary>
    public class HL7DBNULLException : System.Exception
    {
        private string _Table, _Column;
        public string FailedTable { get { return _Table; } }
        public string FailedColumn { get { return _Column; } }
        public HL7DBNULLException(string message, HL7DBType dbType, string ViolatedTable) : base(message)
        {
            _Table = ViolatedTable;
            // A dbType outside the three handled values leaves FailedColumn null, while
            // FailedTable is always the table that was passed in.
            switch (dbType)
            {
                case HL7DBType.MSSQL:
                    _Column = ParseMSSQLMessage(message);
                    break;
                case HL7DBType.MySQL:
                    _Column = ParseMySQLMessage(message);
                    break;
                case HL7DBType.SQLite:
                    _Column = ParseSQLiteMessage(message, ViolatedTable);
                    break;
            }
        }
        private string ParseMSSQLMessage(string mss)
        {
            string res = mss;
            // The marker null into column ' is 18 characters long, which is why the column name
            // starts at pos + 18. Example: a message containing null into column 'pid', table ...
            // yields pid. The search is case-sensitive, and when the marker or the closing quote
            // is absent, the whole message is returned.
            int pos = mss.IndexOf("null into column '");
            if (pos >= 0)
            {
                mss = mss.Substring(pos + 18);
                pos = mss.IndexOf("'");
                if (pos >= 0)
                {
                    res = mss.Substring(0, pos);
                }
            }
            return res;

        }
        private string ParseMySQLMessage(string mss)
        {
            string res = mss;
            // Takes the text between the first two single quotes. Example: Column 'pid' cannot be
            // null yields pid, while a message with fewer than two quotes is returned whole.
            int pos = mss.IndexOf("'");
            if (pos >= 0)
            {
                mss = mss.Substring(pos + 1);
                pos = mss.IndexOf("'");
                if (pos >= 0)
                {
                    res = mss.Substring(0, pos);
                }
            }
            return res;
        }
        private string ParseSQLiteMessage(string mss, string TableName)
        {
            string res = mss;
            // The table name is lower-cased but the message is not, so a match requires the
            // message to contain the name in lower case. Everything after the name is kept and
            // then cut at may not be null when that phrase is present.
            int pos = mss.IndexOf(TableName.ToLower());
            if (pos >= 0)
            {
                mss = mss.Substring(pos + TableName.Length);
                pos = mss.IndexOf("may not be null");
                // newer SQLite says "not null constraint failed: table.column", the column last
                res = pos >= 0 ? mss.Substring(0, pos) : mss;
            }
            // Example for table patient: not null constraint failed: patient.pid leaves .pid, and
            // this line drops the dot to give pid. The message patient.pid may not be null gives
            // pid with a trailing space. If the name is not found, res is the whole message.
            if (res[0] == '.') res = res.Substring(1);
            return res;
        }
    }
    #endregion
}
