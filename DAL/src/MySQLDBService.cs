/*
 * Supplies MySQL SQL text and data access on top of connection and adapter methods that a subclass
 * must override, since the versions here throw. Each read opens a fresh connection, fills a
 * DataTable and closes it. Writes go through ExecuteQuery or ExecuteScalar, which reuse the
 * connection of an open transaction when one exists. StartTransaction, CommitTransaction and
 * RollbackTransaction share the trans field and the long-lived _connection opened in the
 * constructor. Schema reads filter INFORMATION_SCHEMA by the database name taken from that
 * connection, and the queue insert, the queue table script and the generated trigger use the same
 * que_ columns.
 */
namespace DAL
{
    /// <summary>
    /// Basic MySQL implementation of IDBService
    /// </summary>
    public class MySQLDBService : IDBService
    {
        /// <summary>
        /// Read by GetGenericConnection overrides each time they open a new connection.
        /// </summary>
        protected string _ConnectionString;
        /// <summary>
        /// Long-lived connection opened once in the constructor. Only StartTransaction and
        /// CloseConnection use it; every other call opens its own connection.
        /// </summary>
        protected System.Data.Common.DbConnection _connection;
        protected string _DBName;
        public string DataBaseName { get { return _DBName; } }
        /// <summary>
        /// Current transaction, or null when none is open. Writes join it only when asked with
        /// UseTransaction and it is non-null, and Commit and Rollback always reset it to null.
        /// </summary>
        protected System.Data.Common.DbTransaction trans = null;
        /// <summary>
        /// The connection string is stored before GetGenericConnection is called because that
        /// virtual call runs a subclass override that reads _ConnectionString before the subclass
        /// constructor body has run. The database name is then read from the opened connection and
        /// used by every INFORMATION_SCHEMA query below.
        /// </summary>
        protected MySQLDBService(string ConnectionString)
        {
            _ConnectionString = ConnectionString;
            _DBName = "";
            _connection = GetGenericConnection() as System.Data.Common.DbConnection;
            _DBName = _connection.Database;
        }

        /// <summary>
        /// Must return a connection that is already open, because GetTable and the write methods
        /// fill adapters and run commands on it without calling Open.
        /// </summary>
        public virtual object GetGenericConnection()
        {
            throw new System.ApplicationException("Not Implemented!");
        }
        public virtual System.Data.Common.DbDataAdapter CreateDataAdapter(string SQLtxt, System.Data.Common.DbConnection conn)
        {
            throw new System.ApplicationException("Not Implemented!");
        }
        public virtual void CloseGenericConnection(object Connection)
        {
            throw new System.ApplicationException("Not Implemented!");
        }
        public virtual void CloseConnection()
        {
            throw new System.ApplicationException("Not Implemented!");
        }

        /// <summary>
        /// Lists the table names of the current schema, sorted by name, in a table named "Tables".
        /// </summary>
        public System.Data.DataTable GetTablesList()
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.AppendLine("SELECT TABLE_NAME AS `Name` FROM INFORMATION_SCHEMA.TABLES");
            sql.AppendLine(" WHERE TABLE_SCHEMA = '" + _DBName + "'");
            sql.AppendLine(" order by `Name`");
            return GetTable("Tables", sql.ToString());
        }

        /// <summary>
        /// Rebuilds a CREATE TRIGGER script for each trigger from INFORMATION_SCHEMA columns:
        /// timing and event form one line such as AFTER INSERT, and ACTION_STATEMENT becomes the
        /// body. The result always has the three columns, even when there are no triggers.
        /// </summary>
        public System.Data.DataTable GetTriggersList()
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.AppendLine("SELECT * FROM INFORMATION_SCHEMA.TRIGGERS");
            sql.AppendLine(" WHERE TRIGGER_SCHEMA = '" + _DBName + "'");
            sql.AppendLine(" order by EVENT_OBJECT_TABLE");
            System.Data.DataTable dtTriggers = GetTable("AllTriggers", sql.ToString());
            System.Data.DataTable dtReturn = new System.Data.DataTable("Triggers");
            dtReturn.Columns.Add(new System.Data.DataColumn("TRIGGER_NAME"));
            dtReturn.Columns.Add(new System.Data.DataColumn("TABLE_NAME"));
            dtReturn.Columns.Add(new System.Data.DataColumn("TRIGGER_DEFINITION"));
            if (dtTriggers != null && dtTriggers.Rows.Count > 0)
            {
                foreach (System.Data.DataRow row in dtTriggers.Rows)
                {
                    System.Data.DataRow newRow = dtReturn.NewRow();
                    newRow["TRIGGER_NAME"] = row["TRIGGER_NAME"].ToString();
                    newRow["TABLE_NAME"] = row["EVENT_OBJECT_TABLE"].ToString();
                    System.Text.StringBuilder def = new System.Text.StringBuilder();
                    def.AppendLine("CREATE TRIGGER " + row["TRIGGER_NAME"].ToString());
                    def.AppendLine(row["ACTION_TIMING"].ToString() + " " + row["EVENT_MANIPULATION"].ToString());
                    def.AppendLine("ON " + row["EVENT_OBJECT_TABLE"].ToString());
                    def.AppendLine("FOR EACH ROW ");
                    def.AppendLine(row["ACTION_STATEMENT"].ToString());
                    newRow["TRIGGER_DEFINITION"] = def.ToString();
                    dtReturn.Rows.Add(newRow);
                }
            }
            // Marks the built rows Unchanged so callers see no pending additions.
            dtReturn.AcceptChanges();
            return dtReturn;
        }

        public System.Data.DataTable GetColumnsList()
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.AppendLine("select COLUMN_NAME,TABLE_NAME,DATA_TYPE,IS_NULLABLE,CHARACTER_MAXIMUM_LENGTH");
            sql.AppendLine(" from INFORMATION_SCHEMA.COLUMNS");
            sql.AppendLine(" WHERE TABLE_SCHEMA = '" + _DBName + "'");
            sql.AppendLine(" order by TABLE_NAME");
            return GetTable("Columns", sql.ToString());
        }

        /// <summary>
        /// Identity columns are those whose EXTRA contains auto_increment, giving one row per such
        /// column together with its table.
        /// </summary>
        public System.Data.DataTable GetIdentitiesList(System.Data.DataTable AllTables)
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.AppendLine("SELECT TABLE_NAME as TableName, COLUMN_NAME as IdentityName");
            sql.AppendLine(" FROM INFORMATION_SCHEMA.COLUMNS");
            sql.AppendLine(" WHERE TABLE_SCHEMA = '" + _DBName + "'");
            sql.AppendLine("AND EXTRA like '%auto_increment%'");
            return GetTable("Identities", sql.ToString());
        }

        /// <summary>
        /// Each key_column_usage row that has a referenced table is one column of a foreign key, so
        /// a composite key yields several rows.
        /// </summary>
        public System.Data.DataTable GetAllForeignKeys()
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.AppendLine("select table_name as FK_Table, column_name as FK_Column,");
            sql.AppendLine("referenced_table_name as PK_Table, referenced_column_name as PK_Column");
            sql.AppendLine("from     information_schema.key_column_usage");
            sql.AppendLine(" where referenced_table_name is not null");
            sql.AppendLine(" AND TABLE_SCHEMA = '" + _DBName + "'");
            sql.AppendLine("ORDER BY FK_Table");
            return GetTable("FKs", sql.ToString());
        }

        /// <summary>
        /// Uses the caller's connection and leaves it open; the caller owns its lifetime.
        /// </summary>
        public System.Data.DataTable GetTable(System.Data.Common.DbConnection conn, string TblName, string SQLText)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            System.Data.Common.DbDataAdapter ad = CreateDataAdapter(SQLText, conn);
            ad.Fill(dt);
            dt.TableName = TblName;
            return dt;
        }
        /// <summary>
        /// Opens its own connection, fills the table, then closes and disposes the connection, so
        /// each call costs one connect.
        /// </summary>
        public System.Data.DataTable GetTable(string TblName, string SQLText)
        {
            System.Data.Common.DbConnection conn = GetGenericConnection() as System.Data.Common.DbConnection;
            System.Data.DataTable dt = new System.Data.DataTable();
            System.Data.Common.DbDataAdapter ad = CreateDataAdapter(SQLText, conn);
            ad.Fill(dt);
            dt.TableName = TblName;
            CloseGenericConnection(conn);
            conn.Dispose();
            return dt;
        }
        /// <summary>
        /// Works like the public overload but first binds positional parameters to the adapter's
        /// select command.
        /// </summary>
        private System.Data.DataTable GetTable(string TblName, string SQLText, object[] parameters)
        {
            System.Data.Common.DbConnection conn = GetGenericConnection() as System.Data.Common.DbConnection;
            System.Data.DataTable dt = new System.Data.DataTable();
            System.Data.Common.DbDataAdapter ad = CreateDataAdapter(SQLText, conn);
            AddParameters(ad.SelectCommand, parameters);
            ad.Fill(dt);
            dt.TableName = TblName;
            CloseGenericConnection(conn);
            conn.Dispose();
            return dt;
        }
        /// <summary>
        /// Parameters are unnamed and added in array order, so they bind to the ? placeholders from
        /// left to right and the array order must match the SQL. A null value is sent as an empty
        /// string rather than as a database NULL.
        /// </summary>
        private static void AddParameters(System.Data.Common.DbCommand cmd, object[] parameters)
        {
            if (cmd == null || parameters == null)
                return;
            foreach (object value in parameters)
            {
                System.Data.Common.DbParameter p = cmd.CreateParameter();
                p.Value = value ?? "";
                cmd.Parameters.Add(p);
            }
        }
        public System.Data.DataTable GetAllDataFromTable(string TableName)
        {
            return GetTable(TableName, "SELECT * FROM " + TableName);
        }
        /// <summary>
        /// WhereValue is inserted exactly as written, so a text value must carry its own quotes.
        /// For example, field id and value 5 give "select * from T where id=5".
        /// </summary>
        public System.Data.DataRow GetOneDataRow(string TblName, string WhereField, string WhereValue)
        {
            string SQLText = "select * from " + TblName + " where " + WhereField + "=" + WhereValue;
            return GetOneDataRow(TblName, SQLText);
        }
        /// <summary>
        /// Returns the first row, or null when there are no rows or when any exception occurs, so a
        /// failed query and an empty result look the same to the caller.
        /// </summary>
        public System.Data.DataRow GetOneDataRow(string TblName, string SQLText)
        {
            try
            {
                System.Data.DataTable dt = GetTable(TblName, SQLText);
                if (dt != null)
                    if (dt.Rows.Count > 0)
                    {
                        return dt.Rows[0];
                    }
                return null;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reopens the long-lived connection if it was closed, for example by CloseConnection,
        /// before beginning the transaction that later writes with UseTransaction join.
        /// </summary>
        public void StartTransaction()
        {
            if (_connection.State != System.Data.ConnectionState.Open)
                _connection.Open();

            trans = _connection.BeginTransaction();
        }
        /// <summary>
        /// If Commit fails, a rollback is tried, and when that also fails its message replaces the
        /// commit error. Called with no open transaction, trans.Commit throws
        /// NullReferenceException and the rollback fails the same way, so the caller gets an
        /// ApplicationException carrying the rollback message.
        /// </summary>
        public void CommitTransaction()
        {
            try
            {
                trans.Commit();
            }
            catch (System.Exception ex)
            {
                try
                {
                    RollbackTransaction();
                }
                catch (System.Exception innerex)
                {
                    throw new System.ApplicationException(innerex.Message);
                }
                throw new System.ApplicationException("Commit Exception Type: " + ex.GetType()?.ToString() + System.Environment.NewLine + " Message: " + ex.Message + "");
            }
            finally
            {
                // Cleared even on failure so that later writes stop joining a finished
                // transaction.
                trans = null;
            }
        }
        public void RollbackTransaction()
        {
            try
            {
                trans.Rollback();
            }
            catch (System.Exception ex)
            {
                throw new System.ApplicationException("Rollback Exception Type: " + ex.GetType()?.ToString() + System.Environment.NewLine + " Message: " + ex.Message + "");
            }
            finally
            {
                trans = null;
            }
        }
        /// <summary>
        /// Runs on the given connection without opening or closing it and returns the number of
        /// affected rows.
        /// </summary>
        public int ExecuteQuery(object connection, string SQLText, bool UseTransaction)
        {
            System.Data.Common.DbConnection conn = connection as System.Data.Common.DbConnection;
            System.Data.Common.DbCommand cmd = conn.CreateCommand();
            if (UseTransaction)
                if (trans != null)
                    cmd.Transaction = trans;
            cmd.CommandText = SQLText;
            return cmd.ExecuteNonQuery();
        }
        private int ExecuteQuery(object connection, string SQLText, bool UseTransaction, object[] parameters)
        {
            System.Data.Common.DbConnection conn = connection as System.Data.Common.DbConnection;
            System.Data.Common.DbCommand cmd = conn.CreateCommand();
            if (UseTransaction)
                if (trans != null)
                    cmd.Transaction = trans;
            cmd.CommandText = SQLText;
            AddParameters(cmd, parameters);
            return cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Inside a transaction the transaction's own connection is used and kept open for the next
        /// statement; otherwise a fresh connection is opened here and closed afterwards.
        /// UseTransaction set to true with no open transaction behaves like false.
        /// </summary>
        public void ExecuteQuery(string SQLText, bool UseTransaction)
        {
            System.Data.Common.DbConnection conn;
            if (UseTransaction && trans != null)
            {
                conn = trans.Connection;
            }
            else
            {
                conn = GetGenericConnection() as System.Data.Common.DbConnection;
            }
            ExecuteQuery(conn, SQLText, UseTransaction);
            // Only connections opened by this call are closed; the transaction's connection stays
            // open until the transaction ends.
            if (!UseTransaction || trans == null)
            {
                CloseGenericConnection(conn);
                conn.Dispose();
            }
        }
        /// <summary>
        /// Parameterised twin of the public overload, with the same connection handling.
        /// </summary>
        private void ExecuteQuery(string SQLText, bool UseTransaction, object[] parameters)
        {
            System.Data.Common.DbConnection conn;
            if (UseTransaction && trans != null)
            {
                conn = trans.Connection;
            }
            else
            {
                conn = GetGenericConnection() as System.Data.Common.DbConnection;
            }
            ExecuteQuery(conn, SQLText, UseTransaction, parameters);
            if (!UseTransaction || trans == null)
            {
                CloseGenericConnection(conn);
                conn.Dispose();
            }
        }
        /// <summary>
        /// Returns the first column of the first row of the first result set. This lets InsertRow
        /// read LAST_INSERT_ID from a batch whose first statement is an INSERT, which yields no
        /// result set.
        /// </summary>
        public object ExecuteScalar(string SQLText, bool UseTransaction)
        {
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbConnection conn;
            if (UseTransaction && trans != null)
            {
                conn = trans.Connection;
            }
            else
            {
                conn = GetGenericConnection() as System.Data.Common.DbConnection;
            }
            cmd = conn.CreateCommand();
            if (UseTransaction)
                if (trans != null)
                    cmd.Transaction = trans;
            cmd.CommandText = SQLText;
            object o;
            // disposed at once: a batch whose insert failed, left to the finalizer, hangs Mono's exit in the ODBC driver
            using (cmd)
                o = cmd.ExecuteScalar();
            if (!UseTransaction || trans == null)
            {
                CloseGenericConnection(conn);
                conn.Dispose();
            }
            return o;
        }

        /// <summary>
        /// Each value must already be a SQL literal, quoted where needed, because it is appended as
        /// written. Identity columns are always skipped, and empty values ("" or "''") are skipped
        /// unless the column type contains "char". The statement without the identity query is
        /// returned through SQLStr. The result is the new id when HasIdentity is set, otherwise -1.
        /// </summary>
        public object InsertRow(string TableName, bool HasIdentity, System.Collections.Generic.List<TableColumn> columns, System.Collections.Generic.List<string> values, bool IsUTF8, ref string SQLStr)
        {
            object oRet = -1;
            TableColumn column = null;
            System.Text.StringBuilder sbcolumns = new System.Text.StringBuilder();
            System.Text.StringBuilder sbvalues = new System.Text.StringBuilder();
            int iColIndex = 1;
            string s;

            for (int i = 0; i < columns.Count; i++)
            {
                column = columns[i];
                s = values[i];
                if (column.IsIdentity || (s == "" || s == "''") && !column.ColumnType.Contains("char"))
                {
                    continue;
                }
                else
                {
                    // The separator is written before every column after the first, so skipped
                    // columns never leave a stray comma.
                    if (iColIndex > 1)
                    {
                        sbcolumns.AppendLine(",");
                        sbvalues.AppendLine(",");
                    }

                    sbcolumns.Append("`" + column.ColumnName + "`");
                    // Binary values become hex literals: the Base64 value "AQI=" decodes to bytes
                    // 01 02, BitConverter gives "01-02", and the result is X'0102'. Text that is
                    // not Base64 falls back to its UTF-8 bytes, so "ab" becomes X'6162'.
                    if (column.ColumnType.ToLower().Contains("binary")) //For MySQL only
                    {
                        try
                        {
                            System.Byte[] b = System.Convert.FromBase64String(s);
                            s = "X'" + System.BitConverter.ToString(b).Replace("-", "") + "'";
                        }
                        catch (System.Exception)
                        {
                            s = "X'" + System.BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(s)).Replace("-", "") + "'";
                        }
                    }
                    sbvalues.Append(s);
                    iColIndex++;
                }
            }
            string SQL = "INSERT INTO " + TableName + " (" + sbcolumns.ToString() + ") " + System.Environment.NewLine +
                "VALUES" + System.Environment.NewLine + " (" + sbvalues.ToString() + ");";

            SQLStr = SQL;
            try
            {
                if (HasIdentity)
                {
                    // Appended after SQLStr was captured. ExecuteScalar runs both statements on
                    // one connection, so LAST_INSERT_ID refers to this insert; passing true joins
                    // the open transaction if there is one.
                    SQL += System.Environment.NewLine + "SELECT LAST_INSERT_ID(); ";
                    oRet = ExecuteScalar(SQL, true);
                }
                else
                {
                    ExecuteQuery(SQL, true);
                }
                return oRet;
            }
            catch (System.Exception ex)
            {
                string m = ex.Message.ToLower();
                //Specific error for db not null column insert with null values
                if (m.Contains("cannot be null"))
                {
                    throw new HL7DBNULLException(m, HL7DBType.MySQL, TableName);
                }
                // Every other failure is raised as HL7InboudSQLException, carrying only the
                // original message.
                throw new HL7InboudSQLException(ex.Message);
            }
        }
        /// <summary>
        /// Date only with no time part: a four-digit year, then two-digit month and day.
        /// </summary>
        public string BuildDateToSQL(System.DateTime dt)
        {
            //YYYY-MM-DD
            return dt.ToString("yyyy-MM-dd");
        }
        /// <summary>
        /// Builds a STR_TO_DATE call for MySQL to parse. The seconds part is appended only when
        /// pSecond is non-empty, and all values are inserted as written inside the quoted literal.
        /// </summary>
        public string BuildDateToSQLFromValues(string pDay, string pMonth, string pYear, string pHour, string pMinute, string pSecond)
        {
            //DD/MM/YYYY HH:MM
            string s = pDay + "/" + pMonth + "/" + pYear + " " + pHour + ":" + pMinute;
            if (pSecond != "")
            {
                s = s + ":" + pSecond;
            }
            return "STR_TO_DATE('" + s + "', '%d/%m/%Y %H:%i:%s')";
        }

        /// <summary>
        /// Returns each distinct conf_id as a string; an empty table gives an empty list, not null.
        /// </summary>
        public System.Collections.Generic.List<string> GetCONFIGURATIONIds()
        {
            System.Collections.Generic.List<string> res = new System.Collections.Generic.List<string>();
            System.Data.DataTable dt = GetTable("CONFIGURATION", "Select DISTINCT conf_id FROM CONFIGURATION");
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    res.Add(dr["conf_id"].ToString());
                }
            }
            return res;
        }

        /// <summary>
        /// An empty ConfId returns every configuration row across all ids; otherwise ConfId is
        /// bound as a parameter.
        /// </summary>
        public System.Data.DataTable GetConfigurationValues(string ConfId)
        {
            System.Data.DataTable dt;
            if (ConfId != "")
            {
                dt = GetTable("CONFIGURATION", "SELECT * FROM configuration WHERE conf_id =?", new object[] { ConfId });
            }
            else
            {
                dt = GetTable("CONFIGURATION", "SELECT * FROM configuration");
            }
            return dt;
        }
        /// <summary>
        /// A missing key, a missing row and any exception all return the same value:
        /// "***NotExists***" when CheckForNorExist is set, otherwise an empty string. Only the
        /// first matching row is read.
        /// </summary>
        public string GetCONFIGURATIONValue(string ConfId, string ConfigKey, bool CheckForNorExist)
        {

            try
            {
                string sSql;
                object[] parameters;
                if (ConfId == "")
                {
                    sSql = "select * from configuration WHERE `Key`=?";
                    parameters = new object[] { ConfigKey };
                }
                else
                {
                    sSql = "select * from configuration WHERE `Key`=? AND conf_id =?";
                    parameters = new object[] { ConfigKey, ConfId };
                }

                System.Data.DataTable dt = GetTable("CONFIGURATION", sSql, parameters);
                System.Data.DataRow dr = (dt != null && dt.Rows.Count > 0) ? dt.Rows[0] : null;
                // A database NULL is not a C# null, so it passes this test and ToString turns it
                // into an empty string.
                if (dr != null && dr["Value"] != null)
                {
                    return dr["Value"].ToString();
                }

                return CheckForNorExist ? "***NotExists***" : "";
            }
            catch (System.Exception)
            {
                return CheckForNorExist ? "***NotExists***" : "";
            }
        }
        /// <summary>
        /// An empty ConfId updates the key under every conf_id. Parameters follow the order of the
        /// ? placeholders, value before key.
        /// </summary>
        public void UpdateCONFIGURATIONValue(string ConfId, string ConfigKey, string ConfigValue)
        {
            if (ConfId == "")
                ExecuteQuery("UPDATE configuration set `Value`=? WHERE `Key`=?", false, new object[] { ConfigValue, ConfigKey });
            else
                ExecuteQuery("UPDATE configuration set `Value`=? WHERE `Key`=? AND conf_id =?", false, new object[] { ConfigValue, ConfigKey, ConfId });
        }
        public void UpdateCONFIGURATIONValue(string ConfId, string ConfigKey, string ConfigValue, string ConfDesc)
        {
            if (ConfId == "")
                ExecuteQuery("UPDATE configuration set `Value`=?, `Description` = ? WHERE `Key`=?", false, new object[] { ConfigValue, ConfDesc, ConfigKey });
            else
                ExecuteQuery("UPDATE configuration set `Value`=?, `Description` = ? WHERE `Key`=? AND conf_id =?", false, new object[] { ConfigValue, ConfDesc, ConfigKey, ConfId });
        }

        /// <summary>
        /// With an empty ConfId the key is deleted under every conf_id.
        /// </summary>
        public void DeleteConfigurationKey(string ConfId, string ConfigKey)
        {
            if (ConfId == "")
                ExecuteQuery("DELETE FROM configuration WHERE `Key`=?", false, new object[] { ConfigKey });
            else
                ExecuteQuery("DELETE FROM configuration WHERE `Key`=? AND conf_id =?", false, new object[] { ConfigKey, ConfId });
        }

        /// <summary>
        /// Runs on the caller's connection, leaves it open, and does not join any transaction.
        /// </summary>
        public void UpdateCONFIGURATIONValue(string ConfId, object Connection, string ConfigKey, string ConfigValue)
        {
            System.Data.Common.DbConnection conn = Connection as System.Data.Common.DbConnection;
            if (ConfId == "")
                ExecuteQuery(conn, "UPDATE configuration set `Value`=? WHERE `Key`=?", false, new object[] { ConfigValue, ConfigKey });
            else
                ExecuteQuery(conn, "UPDATE configuration set `Value`=? WHERE `Key`=? AND conf_id =?", false, new object[] { ConfigValue, ConfigKey, ConfId });
        }
        /// <summary>
        /// With an empty ConfId the conf_id column is left out of the insert, so its database
        /// default applies.
        /// </summary>
        public void InsertCONFIGURATIONValue(string ConfId, string ConfigKey, string ConfigValue, string Description)
        {
            if (ConfId == "")
                ExecuteQuery("INSERT INTO configuration (`Key`,`Value`,`Description`) VALUES (?,?,?)", false, new object[] { ConfigKey, ConfigValue, Description });
            else
                ExecuteQuery("INSERT INTO configuration (`Key`,`Value`,`Description`,`conf_id`) VALUES (?,?,?,?)", false, new object[] { ConfigKey, ConfigValue, Description, ConfId });
        }

        /// <summary>
        /// Pages through rows by id, returning only ids above LastID whose state equals NewState,
        /// in id order, at most PacketSize at a time. With PacketSize 100 and LastID 0 the first
        /// call returns up to 100 rows, and passing the highest id returned as the next LastID
        /// gives the next page. A non-empty StorageRootField joins each row to its storage_roots
        /// entry. The caller's connection is left open.
        /// </summary>
        public System.Data.DataTable GetDICOMFilesForMapping(object Connection, string TableName, string IdField, string StateField, string RelPathField, string StorageRootField, int LastID, int NewState, int PacketSize)
        {
            System.Data.Common.DbConnection conn = Connection as System.Data.Common.DbConnection;
            if (StorageRootField != "")
            {
                return GetTable(conn, TableName, "SELECT " + TableName + ".*, storage_roots.* FROM " + TableName + " INNER JOIN storage_roots ON " + TableName + "." + StorageRootField + " = storage_roots.root_dir_id WHERE (`" + IdField + "`> " + LastID.ToString() + ") AND (`" + StateField + "` = " + NewState.ToString() + ") ORDER BY `" + IdField + "` LIMIT " + PacketSize.ToString());
            }
            else
            {
                return GetTable(conn, TableName, "SELECT * FROM " + TableName + " WHERE (`" + IdField + "`> " + LastID.ToString() + ") AND (`" + StateField + "` = " + NewState.ToString() + ") ORDER BY `" + IdField + "` LIMIT " + PacketSize.ToString());
            }
        }

        /// <summary>
        /// Uses the same paging by LastID and PacketSize as GetDICOMFilesForMapping, but with no
        /// state filter and always joined to the storage roots table.
        /// </summary>
        public System.Data.DataTable GetDICOMFilesForImageExtracting(object Connection, string TableName, string IdField, string RelPathField, string StorageRootField, int LastID, int PacketSize)
        {
            System.Data.Common.DbConnection conn = Connection as System.Data.Common.DbConnection;
            return GetTable(conn, TableName, "SELECT " + TableName + ".*, STORAGE_ROOTS.* FROM " + TableName + " INNER JOIN STORAGE_ROOTS ON " + TableName + "." + StorageRootField + " = STORAGE_ROOTS.root_dir_id WHERE (`" + IdField + "`> " + LastID.ToString() + ") ORDER BY `" + IdField + "` LIMIT " + PacketSize.ToString());
        }

        public System.Data.DataTable GetDICOMFilesForChecking(object connection, string TableName, string StorageRootField, string StorageRootId, string CreationTimeField)
        {
            //Not Implemented
            return null;
        }

        /// <summary>
        /// Sets the state of one row on the caller's connection, outside any transaction.
        /// </summary>
        public void UpdateDICOMFileAfterMapping(object Connection, string TableName, string IdField, string StateField, int FileID, int NewState)
        {
            System.Data.Common.DbConnection conn = Connection as System.Data.Common.DbConnection;
            ExecuteQuery(conn, "UPDATE " + TableName + " set `" + StateField + "`=" + NewState.ToString() + " WHERE `" + IdField + "`=" + FileID.ToString(), false);

        }

        /// <summary>
        /// LIMIT 0 returns the table's columns with no rows. When the table is missing, Fill throws
        /// and the exception reaches the caller.
        /// </summary>
        public System.Data.DataTable IfQueueTableExists(string ConnectionString, string TableName)
        {
            System.Data.Common.DbConnection conn = GetGenericConnection() as System.Data.Common.DbConnection;
            System.Data.DataTable dt = new System.Data.DataTable();
            System.Data.Common.DbDataAdapter ad = CreateDataAdapter("SELECT * FROM " + TableName + " LIMIT 0", conn);
            ad.Fill(dt);
            dt.TableName = TableName;
            CloseGenericConnection(conn);
            conn.Dispose();
            return dt;
        }
        /// <summary>
        /// Reads rows from the given queue table, ordered by que_id. Status 2 is the value the
        /// generated trigger writes for new entries.
        /// </summary>
        public System.Data.DataTable GetMessagesQueue(string QueueTableName, int MaximumRetries, int RetryFrequency)
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.AppendLine("SELECT * FROM " + QueueTableName);
            sql.AppendLine("WHERE (que_status = 2) OR (que_status = 6) AND ");
            sql.AppendLine("(que_retry_count < " + MaximumRetries.ToString() + ") AND ");
            sql.AppendLine("(que_update_date < NOW() - INTERVAL " + RetryFrequency.ToString() + " SECOND) ");
            sql.AppendLine("ORDER BY que_id");
            return GetTable(QueueTableName, sql.ToString());
        }
        /// <summary>
        /// Stamps que_update_date with the server time and inlines the numeric fields. Single
        /// quotes are removed from the error message before it goes into the literal, so "can't" is
        /// stored as "cant".
        /// </summary>
        public void UpdateQueueRow(string QueueTableName, QueueRow rowToUpdate)
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.AppendLine("UPDATE " + QueueTableName + " SET ");
            sql.AppendLine("que_update_date = NOW(), ");
            sql.AppendLine("que_status = " + ((int)rowToUpdate.Status).ToString() + ", ");
            sql.AppendLine("que_last_error_code = " + rowToUpdate.Last_error_code.ToString() + ", ");
            sql.AppendLine("que_last_error_message = '" + rowToUpdate.Last_error_message.Replace("'", "") + "', ");
            sql.AppendLine("que_retry_count = " + rowToUpdate.Retry_count.ToString());
            sql.AppendLine(" WHERE que_id = " + rowToUpdate.Id.ToString());
            ExecuteQuery(sql.ToString(), false);
        }
        /// <summary>
        /// Numeric fields and timestamps are inlined, while text fields are parameters. The array
        /// below lists them in the order of the ? placeholders: event type, start table, start
        /// field, data type, error message, application name, facility.
        /// </summary>
        public void InsertQueueRow(string QueueTableName, QueueRow row, string RemoteApplicationName, string RemoteApplicationFacility)
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.AppendLine("INSERT INTO " + QueueTableName);
            sql.AppendLine(" (que_status");
            sql.AppendLine(",que_creation_date");
            sql.AppendLine(",que_event_type");
            sql.AppendLine(",que_start_table");
            sql.AppendLine(",que_start_field");
            sql.AppendLine(",que_start_value");
            sql.AppendLine(",que_update_date");
            sql.AppendLine(",que_data_type");
            sql.AppendLine(",que_retry_count");
            sql.AppendLine(",que_last_error_code");
            sql.AppendLine(",que_last_error_message");
            sql.AppendLine(",que_app_name");
            sql.AppendLine(",que_app_facility)");
            sql.AppendLine("VALUES (");
            sql.AppendLine(((int)row.Status).ToString() + ", ");
            sql.AppendLine("NOW(), ");
            sql.AppendLine("?, ");
            sql.AppendLine("?, ");
            sql.AppendLine("?, ");
            sql.AppendLine(row.Start_value.ToString() + ", ");
            sql.AppendLine("NOW(), ");
            sql.AppendLine("?, ");
            sql.AppendLine(row.Retry_count.ToString() + ", ");
            sql.AppendLine(row.Last_error_code.ToString() + ", ");
            sql.AppendLine("?, ");
            sql.AppendLine("?, ");
            sql.AppendLine("?");
            sql.AppendLine(")");
            ExecuteQuery(sql.ToString(), false, new object[] {
                row.Event_type,
                row.Start_table,
                row.Start_field,
                row.Data_type,
                row.Last_error_message,
                RemoteApplicationName,
                RemoteApplicationFacility });
        }
        /// <summary>
        /// Builds the queue table definition whose columns InsertQueueRow and the generated trigger
        /// fill. With AddDrop the script first drops the table, so any rows in it are lost.
        /// </summary>
        public static string GetRepairQueueTableText(string QueueTableName, bool AddDrop)
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            if (AddDrop) {
                sql.AppendLine("DROP TABLE IF EXISTS " + QueueTableName + ";");
            }
            sql.AppendLine("CREATE TABLE " + QueueTableName + "(");
            sql.AppendLine("que_id   int    NOT NULL AUTO_INCREMENT,");
            sql.AppendLine("que_status   int  NOT NULL,");
            sql.AppendLine("que_creation_date datetime  NULL DEFAULT NOW(),");
            sql.AppendLine("que_event_type char(10) NULL,");
            sql.AppendLine("que_start_table varchar(100) NULL,");
            sql.AppendLine("que_start_field varchar(100) NULL,");
            sql.AppendLine("que_start_value int(11) NULL,");
            sql.AppendLine("que_update_date datetime NULL,");
            sql.AppendLine("que_data_type char(10) NULL,");
            sql.AppendLine("que_retry_count int DEFAULT  0,");
            sql.AppendLine("que_last_error_code  int DEFAULT NULL,");
            sql.AppendLine("que_last_error_message varchar(400) DEFAULT NULL,");
            sql.AppendLine("que_app_name varchar(100) DEFAULT NULL,");
            sql.AppendLine("que_app_facility varchar(100) DEFAULT NULL,");
            sql.AppendLine("PRIMARY KEY (que_id));");
            return sql.ToString();
        }
        /// <summary>
        /// Runs the drop and create as one command on its own connection, so any existing queue
        /// rows are deleted.
        /// </summary>
        public void RepairQueueTable(string ConnectionString, string QueueTableName)
        {
            System.Data.Common.DbConnection conn = GetGenericConnection() as System.Data.Common.DbConnection;
            System.Data.Common.DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = GetRepairQueueTableText(QueueTableName, true);
            cmd.ExecuteNonQuery();
            cmd.Dispose();
            CloseGenericConnection(conn);
            conn.Dispose();
        }

        /// <summary>
        /// TS_group "None" leaves dcm_profile out of the insert, and StorageRootId -1 leaves
        /// storage_root_id out, so the database default applies in each case. The four branches
        /// cover every combination.
        /// </summary>
        public void InsertDICOMApplication(string alias, string ae_title, string host, string port, string TS_group, int StorageRootId)
        {
            if (TS_group != "None")
            {
                if (StorageRootId != -1)
                    ExecuteQuery("INSERT INTO dicom_applications(alias,ae_title,host,port,dcm_profile, storage_root_id) VALUES (?,?,?,?,?," + StorageRootId.ToString() + ")", false, new object[] { alias, ae_title, host, port, TS_group });
                else
                    ExecuteQuery("INSERT INTO dicom_applications(alias,ae_title,host,port,dcm_profile) VALUES (?,?,?,?,?)", false, new object[] { alias, ae_title, host, port, TS_group });
            }
            else
            {
                if (StorageRootId != -1)
                    ExecuteQuery("INSERT INTO dicom_applications(alias,ae_title,host,port, storage_root_id) VALUES (?,?,?,?," + StorageRootId.ToString() + ")", false, new object[] { alias, ae_title, host, port });
                else
                    ExecuteQuery("INSERT INTO dicom_applications(alias,ae_title,host,port) VALUES (?,?,?,?)", false, new object[] { alias, ae_title, host, port });
            }
        }

        /// <summary>
        /// StorageRootId -1 keeps the stored storage_root_id unchanged. The ids are inlined, while
        /// the text fields are parameters.
        /// </summary>
        public void UpdateDICOMApplication(int ApplicationId, string alias, string ae_title, string host, string port, string TS_group, int StorageRootId)
        {
            if (StorageRootId != -1)
                ExecuteQuery("UPDATE dicom_applications SET alias = ?,ae_title = ?,host = ?,port = ?,storage_root_id = " + StorageRootId.ToString() + " WHERE id=" + ApplicationId.ToString(), false, new object[] { alias, ae_title, host, port });
            else
                ExecuteQuery("UPDATE dicom_applications SET alias = ?,ae_title = ?,host = ?,port = ? WHERE id=" + ApplicationId.ToString(), false, new object[] { alias, ae_title, host, port });
        }

        /// <summary>
        /// Stores the same path as both the local and the network path and marks the root online
        /// with status 1.
        /// </summary>
        public void InsertStorageRoot(string path)
        {
            ExecuteQuery("INSERT INTO storage_roots (local_path,net_path,online_status) VALUES (?,?,1)", false, new object[] { path, path });
        }
        public void UpdateStorageRoot(int StorageRootId, string path)
        {
            ExecuteQuery("UPDATE storage_roots SET local_path = ?,net_path = ? WHERE root_dir_id = " + StorageRootId.ToString(), false, new object[] { path, path });
        }
        /// <summary>
        /// IF EXISTS makes dropping a missing trigger succeed without error.
        /// </summary>
        public void DropTrigger(string triggerName)
        {
            ExecuteQuery("DROP TRIGGER IF EXISTS " + triggerName, false);
        }

        /// <summary>
        /// Ends with a semicolon and a newline so several drops can be joined into one script.
        /// </summary>
        public string GetDropTriggerText(string TriggerName)
        {
            return "DROP TRIGGER IF EXISTS " + TriggerName + ";" + System.Environment.NewLine;
        }
        /// <summary>
        /// Builds an AFTER INSERT trigger that adds one row to hl7_queue for each inserted row,
        /// with status 2, the table and field names, and the new row's FieldName value as
        /// que_start_value. With MessTypeField set, the insert is wrapped in IF so only rows whose
        /// field equals EventType are queued. The queue table name is fixed here, unlike in the
        /// methods that take it as a parameter.
        /// </summary>
        public string GetCreateTriggerText(string TriggerName, string EventType, string TableName, string FieldName, string MessTypeField)
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.AppendLine("CREATE TRIGGER " + TriggerName);
            sql.AppendLine("AFTER INSERT ");
            sql.AppendLine("ON " + TableName);
            sql.AppendLine("FOR EACH ROW ");
            sql.AppendLine("BEGIN ");
            if (MessTypeField != "")
            {
                sql.AppendLine("IF NEW." + MessTypeField + " = '" + EventType + "' THEN");
            }
            sql.AppendLine("INSERT INTO hl7_queue");
            sql.AppendLine("(que_status");
            sql.AppendLine(",que_creation_date");
            sql.AppendLine(",que_event_type");
            sql.AppendLine(",que_start_table");
            sql.AppendLine(",que_start_field");
            sql.AppendLine(",que_start_value");
            sql.AppendLine(",que_update_date");
            sql.AppendLine(",que_data_type");
            sql.AppendLine(",que_retry_count");
            sql.AppendLine(",que_last_error_code");
            sql.AppendLine(",que_last_error_message");
            sql.AppendLine(",que_app_name");
            sql.AppendLine(",que_app_facility)");
            sql.AppendLine("VALUES");
            sql.AppendLine("(2");
            sql.AppendLine(",NOW()");
            // The stored event type has every ^ removed, while the IF comparison above uses
            // EventType unchanged.
            sql.AppendLine(",'" + EventType.Replace("^", "") + "'");
            sql.AppendLine(",'" + TableName + "'");
            sql.AppendLine(",'" + FieldName + "'");
            sql.AppendLine(",NEW." + FieldName);
            sql.AppendLine(",NOW()");
            sql.AppendLine(",'0'");
            sql.AppendLine(",0");
            sql.AppendLine(",0");
            sql.AppendLine(",''");
            sql.AppendLine(",''");
            sql.AppendLine(",'');");
            if (MessTypeField != "")
            {
                sql.AppendLine("END IF; ");
            }
            sql.AppendLine("END; ");
            return sql.ToString();
        }

        public string FixTableName(string inputTableName) { return inputTableName.ToLower(); }
    }
}
