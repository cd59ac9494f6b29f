/*
 * Builds SQL Server statements as text for catalog lookups, configuration rows, queue tables,
 * DICOM records and insert triggers, and runs them through a few shared executors. A subclass must
 * supply GetGenericConnection. Most methods use it to open a new connection, run one statement and
 * close it. A second connection, opened in the constructor and kept for the object's lifetime,
 * carries the optional transaction. Methods that take an object connection run on the caller's
 * connection and leave it open. Literal string values pass through EscapeSQL, while identifiers
 * and numeric text are joined in as given.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using System.Globalization;


namespace DAL
{
    /// <summary>
    /// GetGenericConnection throws in this class, and the constructor calls it, so only a subclass
    /// that overrides it can be constructed.
    /// </summary>
    public class MSSQLDBService : IDBService
    {
        #region Fields

        /// <summary>
        /// Subclasses read this each time they open a new connection.
        /// </summary>
        protected string _ConnectionString;
        private string _DBName;
        /// <summary>
        /// Opened once in the constructor. StartTransaction begins transactions on it and
        /// CloseConnection closes it.
        /// </summary>
        protected System.Data.Common.DbConnection _connection;

        /// <summary>
        /// Taken from the constructor's connection. The catalog queries prefix sys views with it,
        /// so "Db1" gives "Db1.sys.objects".
        /// </summary>
        public string DataBaseName
        {
            get { return _DBName; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The connection string must be stored before GetGenericConnection runs, because the
        /// override this base constructor calls reads _ConnectionString. The connection it returns
        /// stays open in _connection, and its Database property becomes DataBaseName.
        /// </summary>
        public MSSQLDBService(string ConnectionString)
        {
            _ConnectionString = ConnectionString;
            _DBName = "";
            _connection = this.GetGenericConnection() as System.Data.Common.DbConnection;
            _DBName = _connection.Database;
        }

        #endregion

        #region Connection
        /// <summary>
        /// Each call must return a new, already opened DbConnection. The shared executors use it
        /// without calling Open and dispose it when they finish.
        /// </summary>
        public virtual object GetGenericConnection()
        {
            throw new ApplicationException("Not Implemented!");
        }

        /// <summary>
        /// Connection must be a DbConnection. Any other object makes the cast null, and Close then
        /// throws.
        /// </summary>
        public void CloseGenericConnection(object Connection)
        {
            System.Data.Common.DbConnection conn = Connection as System.Data.Common.DbConnection;
            conn.Close();
        }

        /// <summary>
        /// Closes only the long-lived connection. Connections from GetGenericConnection are closed
        /// by the methods that opened them.
        /// </summary>
        public virtual void CloseConnection()
        {
            if (_connection != null)
            {
                _connection.Close();
            }
        }

        #endregion
        #region Get initial info
        /// <summary>
        /// Lists user tables and views of DataBaseName, sorted by name. LIKE without wildcards acts
        /// as an equality test here. GetIdentitiesList reads the Name column. Returns null if the
        /// query fails, as GetTable does.
        /// </summary>
        public DataTable GetTablesList()
        {
            StringBuilder sbSQL = new StringBuilder();

            sbSQL.AppendLine("SELECT name AS [Name], object_id as [TABLE_NAME]");
            sbSQL.AppendLine(" FROM " + this._DBName + ".sys.objects");
            sbSQL.AppendLine(" WHERE (type_desc LIKE 'USER_TABLE') OR (type_desc LIKE 'VIEW')");
            sbSQL.AppendLine(" order by [Name]");

            return GetTable("Tables", sbSQL.ToString());
        }

        public DataTable GetTriggersList()
        {
            StringBuilder sbSQL = new StringBuilder();

            sbSQL.AppendLine("SELECT " + this._DBName + ".sys.objects.name AS TRIGGER_NAME,");
            sbSQL.AppendLine(" OBJECT_NAME(" + this._DBName + ".sys.objects.parent_object_id) AS TABLE_NAME,");
            // The nvarchar(400) conversion cuts each trigger definition to 400 characters.
            sbSQL.AppendLine(" convert(nvarchar(400), OBJECT_DEFINITION(" + this._DBName + ".sys.objects.object_id)) AS TRIGGER_DEFINITION");
            sbSQL.AppendLine(" FROM " + this._DBName + ".sys.objects WHERE [type] = 'TR'");
            sbSQL.AppendLine(" order by TABLE_NAME");

            return GetTable("Triggers", sbSQL.ToString());
        }

        public DataTable GetColumnsList()
        {
            // Returns column metadata for every object in DataBaseName, not only tables. The left
            // joins keep a column even when its type or owner is not found, leaving those fields
            // null. max_length counts bytes and is -1 for max types.
            string sysCOLUMNS = this._DBName + ".sys.columns";
            string sysOBJECTS = this._DBName + ".sys.objects";
            string sysTYPES = this._DBName + ".sys.systypes";

            StringBuilder sbSQL = new StringBuilder();

            sbSQL.AppendLine("select " + sysCOLUMNS + ".name as [COLUMN_NAME],");
            sbSQL.AppendLine(sysOBJECTS + ".name as [TABLE_NAME],");
            sbSQL.AppendLine(sysTYPES + ".name as [DATA_TYPE],");
            sbSQL.AppendLine(sysCOLUMNS + ".is_nullable as [IS_NULLABLE],");
            sbSQL.AppendLine(sysCOLUMNS + ".max_length as [CHARACTER_MAXIMUM_LENGTH]");
            sbSQL.AppendLine(" from " + sysCOLUMNS);
            sbSQL.AppendLine("left join " + sysTYPES + " on " + sysTYPES + ".xusertype = " + sysCOLUMNS + ".user_type_id");
            sbSQL.AppendLine("left join " + sysOBJECTS + " on " + sysOBJECTS + ".object_id = " + sysCOLUMNS + ".object_id");
            sbSQL.AppendLine(" order by [TABLE_NAME]");

            return GetTable("Columns", sbSQL.ToString());
        }

        /// <summary>
        /// Finds identity columns for the tables named in the Name column of AllTables, the shape
        /// GetTablesList returns. Unlike the other catalog queries, the sys views carry no database
        /// prefix, so the connection's default database is read.
        /// </summary>
        public DataTable GetIdentitiesList(DataTable AllTables)
        {
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.AppendLine("select sys.objects.name as TableName, sys.columns.name as IdentityName from sys.objects ");
            sbSQL.AppendLine("left join sys.columns on sys.columns.object_id = sys.objects.object_id");
            sbSQL.AppendLine("where sys.columns.is_identity=1 and ");
            sbSQL.AppendLine("sys.objects.name in (");
            // Rows A and it's produce in ('A','it''s'). With no rows the IN list is empty, the
            // statement does not parse, and GetTable returns null.
            for (int i = 0; i < AllTables.Rows.Count; i++)
            {
                if (i > 0)
                {
                    sbSQL.Append(",");
                }
                sbSQL.Append("'" + EscapeSQL(AllTables.Rows[i]["Name"].ToString()) + "'");
            }
            sbSQL.AppendLine(")");

            return GetTable("Identities", sbSQL.ToString());
        }

        /// <summary>
        /// Returns one row per column pair of each foreign key, so a two-column key yields two rows
        /// with the same FK_id. FK_ names come from the referencing table and PK_ names from the
        /// referenced table.
        /// </summary>
        public DataTable GetAllForeignKeys()
        {
            StringBuilder sbSQL = new StringBuilder();
            string sysCOLUMNS = this._DBName + ".sys.columns";
            string sysOBJECTS = this._DBName + ".sys.objects";
            string sysFKCOLUMNS = this._DBName + ".sys.foreign_key_columns";

            sbSQL.AppendLine("select FKs.object_id as FK_id,");
            sbSQL.AppendLine("FKTbls.name as FK_Table,");
            sbSQL.AppendLine("FKClms.name as FK_Column,");
            sbSQL.AppendLine("PKTbls.name as PK_Table,");
            sbSQL.AppendLine("PKClms.name as PK_Column");
            sbSQL.AppendLine("from " + sysOBJECTS + " as FKs");
            sbSQL.AppendLine("join " + sysOBJECTS + " as FKTbls on FKTbls.object_id = FKs.parent_object_id");
            sbSQL.AppendLine("join " + sysFKCOLUMNS + " as AllFKClms on AllFKClms.constraint_object_id = FKs.object_id");
            sbSQL.AppendLine("join " + sysCOLUMNS + " as FKClms on ((FKClms.object_id = FKTbls.object_id) and (FKClms.column_id = AllFKClms.parent_column_id))");
            sbSQL.AppendLine("join " + sysOBJECTS + " as PKTbls on PKTbls.object_id = AllFKClms.referenced_object_id");
            sbSQL.AppendLine("join " + sysCOLUMNS + " as PKClms on ((PKClms.object_id = PKTbls.object_id) and (PKClms.column_id = AllFKClms.referenced_column_id))");
            sbSQL.AppendLine("where FKs.type_desc like 'FOREIGN_KEY_CONSTRAINT'");
            sbSQL.AppendLine("ORDER BY FK_Table");

            return GetTable("FKs", sbSQL.ToString());
        }
        #endregion
        #region Base managment
        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' literal: it's becomes it''s.
        /// Null stays null, and string concatenation then treats it as empty.
        /// </summary>
        private static string EscapeSQL(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Accepts only integer text, with optional surrounding spaces and sign, and returns it
        /// normalized: " 0104 " becomes "104". Non-numeric or out-of-range input throws before any
        /// SQL is built, so nothing is sent.
        /// </summary>
        private static string FormatPort(string port)
        {
            return int.Parse(port, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs on the caller's open connection and leaves it open. Unlike the overload below it
        /// catches nothing, so errors reach the caller.
        /// </summary>
        public DataTable GetTable(DbConnection conn, string TblName, string SQLText)
        {
            DataTable table = new DataTable(TblName);

            DbCommand commandDB = conn.CreateCommand();
            commandDB.CommandText = SQLText;
            DbDataReader dataR = commandDB.ExecuteReader();

            table.Load(dataR);
            dataR.Close();
            return table;
        }

        /// <summary>
        /// Opens a new connection per call, loads all rows into a DataTable named TblName, then
        /// closes and disposes the connection. Any failure returns null instead of throwing, so
        /// callers must test for null.
        /// </summary>
        public DataTable GetTable(string TblName, string SQLText)
        {
            try
            {
                DbConnection conn = this.GetGenericConnection() as DbConnection;
                DataTable table = new DataTable(TblName);

                DbCommand commandDB = conn.CreateCommand();
                commandDB.CommandText = SQLText;
                DbDataReader dataR = commandDB.ExecuteReader();

                table.Load(dataR);
                dataR.Close();
                this.CloseGenericConnection(conn);
                conn.Dispose();
                return table;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Brackets a bare name, so Patients runs as SELECT * FROM [Patients]. A name that already
        /// contains [ is used as it is.
        /// </summary>
        public DataTable GetAllDataFromTable(string TableName)
        {
            if (!TableName.Contains("["))
                TableName = "[" + TableName + "]";
            return GetTable(TableName, "SELECT * FROM " + TableName);
        }

        /// <summary>
        /// WhereValue is inserted verbatim, so text must arrive already quoted, such as 'X', while
        /// numbers are passed as digits.
        /// </summary>
        public DataRow GetOneDataRow(string TblName, string WhereField, string WhereValue)
        {
            string SQLGetRowText = "select * from " + TblName + " where " + WhereField + "=" + WhereValue;
            return GetOneDataRow(TblName, SQLGetRowText);
        }
        /// <summary>
        /// The bracketing changes only the DataTable name, not the SQL. Returns the first row, or
        /// null when there are no rows or the query fails.
        /// </summary>
        public DataRow GetOneDataRow(string TblName, string SQLText)
        {
            try
            {
                if (!TblName.Contains("["))
                    TblName = "[" + TblName + "]";
                DataTable table = GetTable(TblName, SQLText);
                if (table != null && table.Rows.Count > 0)
                {
                    return table.Rows[0];
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Holds the single active transaction, or null when there is none. ExecuteScalar and
        /// ExecuteQuery use it only when UseTransaction is true and it is non-null.
        /// </summary>
        DbTransaction trans = null;
        /// <summary>
        /// Reopens the long-lived connection if CloseConnection closed it, then begins the
        /// transaction there. Later statements join it only when passed UseTransaction true.
        /// </summary>
        public void StartTransaction()
        {
            if (!(_connection.State == ConnectionState.Open))
            {
                _connection.Open();
            }
            trans = _connection.BeginTransaction();
        }

        /// <summary>
        /// Clears trans on every path. If Commit fails, a rollback is attempted: a failing
        /// rollback's message is thrown, otherwise the commit error is rethrown wrapped with its
        /// type. With no active transaction both calls throw, and the caller gets the rollback's
        /// message.
        /// </summary>
        public void CommitTransaction()
        {
            try
            {
                trans.Commit();
            }
            catch (Exception CommExc)
            {
                try
                {
                    this.RollbackTransaction();
                }
                catch (Exception RollExc)
                {
                    throw new ApplicationException(RollExc.Message);
                }
                throw new ApplicationException("Commit Exception Type: " + CommExc.GetType() + Environment.NewLine + " Message: " + CommExc.Message);
            }
            finally
            {
                trans = null;
            }
        }

        /// <summary>
        /// Wraps any failure, including the case of no active transaction, in an
        /// ApplicationException naming the exception type. trans is null afterwards in every case.
        /// </summary>
        public void RollbackTransaction()
        {
            try
            {
                trans.Rollback();
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Rollback Exception Type: " + ex.GetType() + Environment.NewLine + " Message: " + ex.Message);
            }
            finally
            {
                trans = null;
            }
        }

        /// <summary>
        /// With UseTransaction and an active transaction, the command runs on the transaction's
        /// connection, which stays open. Otherwise it opens a new connection and closes it after
        /// reading the first column of the first row.
        /// </summary>
        public object ExecuteScalar(string SQLText, bool UseTransaction)
        {
            DbCommand commandDB;
            DbConnection conn;
            if (UseTransaction && trans != null)
            {
                conn = trans.Connection;
            }
            else
            {
                conn = this.GetGenericConnection() as DbConnection;
            }
            commandDB = conn.CreateCommand();
            if (UseTransaction && trans != null)
                commandDB.Transaction = trans;
            commandDB.CommandText = SQLText;
            object result = commandDB.ExecuteScalar();
            if ((!UseTransaction) || (trans == null))
            {
                this.CloseGenericConnection(conn);
                conn.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Returns the affected row count and neither opens nor closes conn. The transaction is
        /// attached only when it is requested and active.
        /// </summary>
        public int ExecuteQuery(object connection, string SQLText, bool UseTransaction)
        {
            DbConnection conn = connection as DbConnection;

            DbCommand cmd = conn.CreateCommand();
            if (UseTransaction && trans != null)
                cmd.Transaction = trans;
            cmd.CommandText = SQLText;
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Chooses the connection the same way as ExecuteScalar and discards the row count. A new
        /// connection is closed afterwards, while the transaction's connection is kept open.
        /// </summary>
        public void ExecuteQuery(string SQLText, bool UseTransaction)
        {
            DbConnection conn;
            if (UseTransaction && trans != null)
            {
                conn = trans.Connection;
            }
            else
                conn = this.GetGenericConnection() as DbConnection;

            this.ExecuteQuery(conn, SQLText, UseTransaction);

            if ((!UseTransaction) || (trans == null))
            {
                this.CloseGenericConnection(conn);
                conn.Dispose();
            }

        }

        /// <summary>
        /// columns and values are parallel lists, and each value must already be a SQL literal,
        /// such as 'abc' or 12. The statement goes out through SQLStr before it runs, and the
        /// insert joins an active transaction. Returns the SCOPE_IDENTITY value when HasIdentity is
        /// set, otherwise -1.
        /// </summary>
        public object InsertRow(string TableName, bool HasIdentity, List<TableColumn> columns, List<string> values, bool IsUTF8, ref string SQLStr)
        {
            object result = -1;

            TableColumn tmpColumn = null;

            int i;
            StringBuilder sbNames = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();
            string tmpValue;
            int count = 1;
            for (i = 0; i < columns.Count; i++)
            {
                tmpColumn = columns[i];
                tmpValue = values[i];
                // Identity columns are never listed, so the server generates their values.
                if (tmpColumn.IsIdentity)
                {
                    continue;
                }
                // An empty value drops the column, letting its default or NULL apply, unless the
                // type name contains lowercase "char". Char-like columns keep '' as an empty
                // string.
                if (((tmpValue == "") || (tmpValue == "''")) && (!tmpColumn.ColumnType.Contains("char")))
                {
                    continue;
                }
                // count starts at 1 and grows only for kept columns, so commas fall only between
                // kept names and values.
                if (count > 1)
                {
                    sbNames.AppendLine(",");
                    sbValues.AppendLine(",");
                }
                sbNames.Append("[" + tmpColumn.ColumnName + "]");
                // Binary values are read as Base64 and sent as a hex literal: "AQID" for a
                // varbinary of length 4 becomes CONVERT(varbinary(4), 0x010203). A length of 0 or
                // less gives (max). Text that is not Base64 is converted from a quoted string
                // instead.
                if (tmpColumn.ColumnType.ToLower().Contains("binary"))
                {
                    string ColType = tmpColumn.ColumnType;
                    if (tmpColumn.ColumnLength > 0)
                    {
                        ColType += "(" + tmpColumn.ColumnLength.ToString() + ")";
                    }
                    else
                    {
                        ColType += "(max)";
                    }
                    try
                    {
                        Byte[] vals = Convert.FromBase64String(tmpValue);
                        tmpValue = "CONVERT(" + ColType + ", 0x" + BitConverter.ToString(vals).Replace("-", "") + ")";
                    }
                    catch (Exception)
                    {
                        tmpValue = "CONVERT(" + ColType + ", '" + EscapeSQL(tmpValue) + "')";
                    }
                }
                // The N prefix makes quoted literals Unicode. The CONVERT forms do not start with
                // a quote, so they stay unchanged.
                if (IsUTF8)
                    sbValues.Append(tmpValue.StartsWith("'") ? "N" + tmpValue : tmpValue);
                else
                    sbValues.Append(tmpValue);
                count++;
            }
            string OriginalTableName = TableName;
            if (!TableName.Contains("["))
                TableName = "[" + TableName + "]";

            // SET DATEFORMAT dmy makes day-first date literals, such as BuildDateToSQL produces,
            // parse in the same batch.
            string SQLText = "SET DATEFORMAT dmy " + Environment.NewLine +
                             " INSERT INTO " + TableName + " (" + sbNames.ToString() + ") " + Environment.NewLine +
                             "VALUES" + Environment.NewLine +
                             " (" + sbValues.ToString() + ")";


            SQLStr = SQLText;

            try
            {
                // SCOPE_IDENTITY runs in the same batch, so it returns the identity made by this
                // insert rather than one made by a trigger.
                if (HasIdentity)
                {
                    SQLText += "; " + Environment.NewLine +
                               "SELECT SCOPE_IDENTITY() ";
                    result = this.ExecuteScalar(SQLText, true);
                }
                else
                {
                    this.ExecuteQuery(SQLText, true);
                }
                return result;

            }
            catch (Exception ex)
            {
                string msg = ex.Message.ToLower();
                // A not-null violation becomes HL7DBNULLException, carrying the lowercased message
                // and the table name as the caller gave it, before bracketing. Every other failure
                // becomes HL7InboudSQLException.
                if (msg.Contains("does not allow nulls"))
                {
                    throw new HL7DBNULLException(msg, HL7DBType.MSSQL, OriginalTableName);
                }
                throw new HL7InboudSQLException(ex.Message);
            }
        }

        /// <summary>
        /// Components are not zero-padded: day 5, month 3, hour 9, minute 7 and second 3 give
        /// '5/3/&lt;year&gt; 9:7:3'.
        /// </summary>
        public string BuildDateToSQL(DateTime dt)
        {
            return BuildDateToSQLFromValues(dt.Day.ToString(), dt.Month.ToString(), dt.Year.ToString(), dt.Hour.ToString(), dt.Minute.ToString(), dt.Second.ToString());
        }

        /// <summary>
        /// Style 103 reads day/month/year, which matches the order built here. An empty pSecond
        /// leaves the seconds out.
        /// </summary>
        public string BuildDateToSQLFromValues(string pDay, string pMonth, string pYear, string pHour, string pMinute, string pSecond)
        {
            string tmpValue = pDay + "/" + pMonth + "/" + pYear + " " + pHour + ":" + pMinute;
            if (pSecond != "")
            {
                tmpValue = tmpValue + ":" + pSecond;
            }

            tmpValue = "convert(DATETIME,'" + tmpValue + "',103)";

            return tmpValue;
        }
        #endregion
        #region Configuration
        /// <summary>
        /// Returns each distinct conf_id as text. A failed query or an empty table gives an empty
        /// list, and a NULL conf_id becomes "".
        /// </summary>
        public List<string> GetCONFIGURATIONIds()
        {
            List<string> result = new List<string>();
            DataTable table = this.GetTable("CONFIGURATION", "Select DISTINCT [conf_id] FROM CONFIGURATION");
            if (table != null && table.Rows.Count > 0)
            {
                foreach (DataRow row in table.Rows)
                {
                    result.Add(row["conf_id"].ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// An empty ConfId returns every configuration row. A failed query returns null.
        /// </summary>
        public DataTable GetConfigurationValues(string ConfId)
        {
            DataTable table;
            if (ConfId != "")
            {
                table = this.GetTable("CONFIGURATION", "SELECT * FROM CONFIGURATION WHERE [conf_id] ='" + EscapeSQL(ConfId) + "'");
            }
            else
            {
                table = this.GetTable("CONFIGURATION", "SELECT * FROM CONFIGURATION");
            }
            return table;
        }

        /// <summary>
        /// With an empty ConfId the key is matched across all configurations, and the first row
        /// found wins. A NULL Value is DBNull, not null, so it returns "". A missing row or an
        /// error returns "***NotExists***" when CheckForNorExist is set, otherwise "".
        /// </summary>
        public string GetCONFIGURATIONValue(string ConfId, string ConfigKey, bool CheckForNorExist)
        {
            try
            {
                string SQLGetConfigRow;
                if (ConfId == "")
                    SQLGetConfigRow = "select * from CONFIGURATION WHERE [Key]='" + EscapeSQL(ConfigKey) + "'";
                else
                    SQLGetConfigRow = "select * from CONFIGURATION WHERE [Key]='" + EscapeSQL(ConfigKey) + "' AND [conf_id] ='" + EscapeSQL(ConfId) + "'";
                DataRow row = GetOneDataRow("CONFIGURATION", SQLGetConfigRow);
                if (row != null && row["Value"] != null)
                {
                    return row["Value"].ToString();
                }
                else
                {
                    return CheckForNorExist ? "***NotExists***" : "";
                }
            }
            catch (Exception)
            {
                return CheckForNorExist ? "***NotExists***" : "";
            }
        }

        /// <summary>
        /// An empty ConfId updates the key in every configuration. A missing key inserts nothing,
        /// and no transaction is used.
        /// </summary>
        public void UpdateCONFIGURATIONValue(string ConfId, string ConfigKey, string ConfigValue)
        {
            if (ConfId == "")
                this.ExecuteQuery("UPDATE CONFIGURATION set [Value]='" + EscapeSQL(ConfigValue) +
                                    "' WHERE [Key]='" + EscapeSQL(ConfigKey) + "'", false);
            else
                this.ExecuteQuery("UPDATE CONFIGURATION set [Value]='" + EscapeSQL(ConfigValue) +
                                    "' WHERE [Key]='" + EscapeSQL(ConfigKey) + "' AND [conf_id] ='" + EscapeSQL(ConfId) + "'", false);
        }

        /// <summary>
        /// Matches rows the same way as the overload above and also replaces Description.
        /// </summary>
        public void UpdateCONFIGURATIONValue(string ConfId, string ConfigKey, string ConfigValue, string ConfDesc)
        {
            if (ConfId == "")
                this.ExecuteQuery("UPDATE CONFIGURATION set [Value]='" + EscapeSQL(ConfigValue) +
                                    "', Description = '" + EscapeSQL(ConfDesc) + "' WHERE [Key]='" + EscapeSQL(ConfigKey) + "'", false);
            else
                this.ExecuteQuery("UPDATE CONFIGURATION set [Value]='" + EscapeSQL(ConfigValue) +
                                    "', Description = '" + EscapeSQL(ConfDesc) + "' WHERE [Key]='" + EscapeSQL(ConfigKey) + "' AND [conf_id]='" + EscapeSQL(ConfId) + "'", false);
        }

        /// <summary>
        /// An empty ConfId deletes the key from every configuration.
        /// </summary>
        public void DeleteConfigurationKey(string ConfId, string ConfigKey)
        {
            if (ConfId == "")
                this.ExecuteQuery("DELETE FROM CONFIGURATION WHERE [Key]='" + EscapeSQL(ConfigKey) + "'", false);
            else
                this.ExecuteQuery("DELETE FROM CONFIGURATION WHERE [Key]='" + EscapeSQL(ConfigKey) + "' AND [conf_id]='" + EscapeSQL(ConfId) + "'", false);
        }

        /// <summary>
        /// Runs on the caller's connection, which is left open. It never joins the transaction,
        /// because UseTransaction is false.
        /// </summary>
        public void UpdateCONFIGURATIONValue(string ConfId, object Connection, string ConfigKey, string ConfigValue)
        {
            DbConnection conn = Connection as DbConnection;
            if (ConfId == "")
                this.ExecuteQuery(conn, "UPDATE CONFIGURATION set [Value]='" + EscapeSQL(ConfigValue) +
                                    "' WHERE [Key]='" + EscapeSQL(ConfigKey) + "'", false);
            else
                this.ExecuteQuery(conn, "UPDATE CONFIGURATION set [Value]='" + EscapeSQL(ConfigValue) +
                                    "' WHERE [Key]='" + EscapeSQL(ConfigKey) + "' AND [conf_id] = '" + EscapeSQL(ConfId) + "'", false);
        }

        /// <summary>
        /// With an empty ConfId the conf_id column is left out, so it takes its column default or
        /// NULL.
        /// </summary>
        public void InsertCONFIGURATIONValue(string ConfId, string ConfigKey, string ConfigValue, string Description)
        {
            if (ConfId == "")
                this.ExecuteQuery("INSERT INTO CONFIGURATION ([Key],[Value],[Description]) VALUES ('" +
                                    EscapeSQL(ConfigKey) + "','" + EscapeSQL(ConfigValue) + "','" + EscapeSQL(Description) + "')", false);
            else
                this.ExecuteQuery("INSERT INTO CONFIGURATION ([Key],[Value],[Description],[conf_id]) VALUES ('" +
                                    EscapeSQL(ConfigKey) + "','" + EscapeSQL(ConfigValue) + "','" + EscapeSQL(Description) + "','" + EscapeSQL(ConfId) + "')", false);
        }
        #endregion
        #region DICOM functionality

        /// <summary>
        /// Returns the next batch of at most PacketSize rows in NewState whose id exceeds LastID,
        /// ordered by id. Passing the last id of one batch as LastID fetches the next batch. A
        /// non-empty StorageRootField joins STORAGE_ROOTS and adds its columns to each row.
        /// </summary>
        public DataTable GetDICOMFilesForMapping(object Connection, string TableName, string IdField, string StateField, string RelPathField, string StorageRootField, int LastID, int NewState, int PacketSize)
        {
            DbConnection conn = Connection as DbConnection;
            if (StorageRootField != "")
            {
                return this.GetTable(conn, TableName, "SELECT TOP(" + PacketSize.ToString() + ") " + TableName + ".*, STORAGE_ROOTS.* FROM " + TableName + " INNER JOIN STORAGE_ROOTS ON " + TableName + "." + StorageRootField + " = STORAGE_ROOTS.root_dir_id WHERE ([" + IdField + "] > " + LastID.ToString() + ") AND ([" + StateField + "] = " + NewState.ToString() + ") ORDER BY [" + IdField + "]");
            }
            else
            {
                return this.GetTable(conn, TableName, "SELECT TOP(" + PacketSize.ToString() + ") * FROM " + TableName + " WHERE ([" + IdField + "] > " + LastID.ToString() + ") AND ([" + StateField + "] = " + NewState.ToString() + ") ORDER BY [" + IdField + "]");
            }
        }

        /// <summary>
        /// Selects files in one storage root created yesterday. DATEDIFF counts the days from the
        /// day after SQL Server's day 0 up to now, and adding that count to day 0 gives midnight of
        /// the previous day. StorageRootId is inserted unquoted, so it must be numeric text.
        /// </summary>
        public DataTable GetDICOMFilesForChecking(object connection, string TableName, string StorageRootField, string StorageRootId, string CreationTimeField)
        { 
            DbConnection conn = connection as DbConnection;
            return this.GetTable(conn, TableName, "SELECT * FROM " + TableName + " WHERE ([" + StorageRootField + "] = " + StorageRootId + ") AND (CONVERT(date,[" + CreationTimeField + "])=DATEADD(dd, DATEDIFF(dd, 1, getdate()), 0))");
        }

        /// <summary>
        /// Pages by id the same way as the mapping query, with no state filter, and always joins
        /// STORAGE_ROOTS.
        /// </summary>
        public DataTable GetDICOMFilesForImageExtracting(object Connection, string TableName, string IdField, string RelPathField, string StorageRootField, int LastID, int PacketSize)
        {
            DbConnection conn = Connection as DbConnection;
            return this.GetTable(conn, TableName, "SELECT TOP(" + PacketSize.ToString() + ") " + TableName + ".*, STORAGE_ROOTS.* FROM " + TableName + " INNER JOIN STORAGE_ROOTS ON " + TableName + "." + StorageRootField + " = STORAGE_ROOTS.root_dir_id WHERE ([" + IdField + "] > " + LastID.ToString() + ") ORDER BY [" + IdField + "]");
        }

        /// <summary>
        /// Runs on the caller's connection without a transaction.
        /// </summary>
        public void UpdateDICOMFileAfterMapping(object Connection, string TableName, string IdField, string StateField, int FileID, int NewState)
        {
            DbConnection conn = Connection as DbConnection;
            this.ExecuteQuery(conn, "UPDATE " + TableName + " set [" + StateField + "]=" + NewState.ToString() +
                                " WHERE [" + IdField + "]=" + FileID.ToString(), false);
        }
        #endregion
        #region Queueing
        /// <summary>
        /// TOP(0) returns the table's columns with no rows. Nothing is caught here, so a missing
        /// table shows up as an exception from ExecuteReader, not as null.
        /// </summary>
        public DataTable IfQueueTableExists(string ConnectionString, string TableName)
        {
            DbConnection connection = this.GetGenericConnection() as DbConnection;
            DataTable table = new DataTable(TableName);
            DbCommand commandDB = connection.CreateCommand();
            commandDB.CommandText = "SELECT TOP(0) * FROM " + TableName;
            DbDataReader dataR = commandDB.ExecuteReader();
            table.Load(dataR);
            dataR.Close();
            this.CloseGenericConnection(connection);
            connection.Dispose();
            return table;
        }

        /// <summary>
        /// TOP (100) PERCENT returns every matching row, in que_id order. A failed query returns
        /// null.
        /// </summary>
        public DataTable GetMessagesQueue(string QueueTableName, int MaximumRetries, int RetryFrequency)
        {
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.AppendLine("SELECT TOP (100) PERCENT * ");
            sbSQL.AppendLine("FROM " + QueueTableName);
            sbSQL.AppendLine("WHERE (que_status = " + ((int)DB_QUEUE_ROW_STATUS.New_Row).ToString() + ") OR (que_status = " + ((int)DB_QUEUE_ROW_STATUS.PartlyProcessed).ToString() + ") AND ");
            if (RetryFrequency > 0)
            {
                sbSQL.AppendLine("(que_retry_count < " + MaximumRetries.ToString() + ") AND ");
                // RetryFrequency is in seconds and becomes days, because subtracting a number from
                // a datetime subtracts days. 3600 gives about 0.0417, which selects rows last
                // updated more than an hour ago. The en-US format keeps a decimal point whatever
                // the current culture.
                float RetryFreqInDays = (float)RetryFrequency / 60f / 60f / 24f;
                sbSQL.AppendLine("(que_update_date < -" + RetryFreqInDays.ToString(new CultureInfo("en-US").NumberFormat) + " + GETDATE()) ");
            }
            else
            {
                sbSQL.AppendLine("(que_retry_count < " + MaximumRetries.ToString() + ") ");
            }
            sbSQL.AppendLine("ORDER BY que_id");

            return this.GetTable(QueueTableName, sbSQL.ToString());
        }

        /// <summary>
        /// Stamps que_update_date with the server time and overwrites the status, error and retry
        /// fields of the row whose que_id equals rowToUpdate.Id. Quotes in the error message are
        /// removed, not doubled.
        /// </summary>
        public void UpdateQueueRow(string QueueTableName, QueueRow rowToUpdate)
        {
            StringBuilder sbSQL = new StringBuilder();

            sbSQL.AppendLine("SET DATEFORMAT dmy ");
            sbSQL.AppendLine("UPDATE " + QueueTableName + " SET ");
            sbSQL.AppendLine("que_update_date = getdate(), ");
            sbSQL.AppendLine("que_status = " + ((int)(rowToUpdate.Status)).ToString() + ", ");
            sbSQL.AppendLine("que_last_error_code = " + rowToUpdate.Last_error_code.ToString() + ", ");
            sbSQL.AppendLine("que_last_error_message = '" + rowToUpdate.Last_error_message.Replace("'", "") + "', ");
            sbSQL.AppendLine("que_retry_count = " + rowToUpdate.Retry_count.ToString());
            sbSQL.AppendLine(" WHERE que_id = " + rowToUpdate.Id.ToString());

            ExecuteQuery(sbSQL.ToString(), false);
        }

        /// <summary>
        /// que_id is left out because the server generates it, and the creation and update dates
        /// both come from the server clock. Start_value and the counters are written unquoted as
        /// numbers.
        /// </summary>
        public void InsertQueueRow(string QueueTableName, QueueRow row, string RemoteApplicationName, string RemoteApplicationFacility)
        {
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.AppendLine("INSERT INTO " + QueueTableName);
            sbSQL.AppendLine(" ([que_status]");
            sbSQL.AppendLine(",[que_creation_date]");
            sbSQL.AppendLine(",[que_event_type]");
            sbSQL.AppendLine(",[que_start_table]");
            sbSQL.AppendLine(",[que_start_field]");
            sbSQL.AppendLine(",[que_start_value]");
            sbSQL.AppendLine(",[que_update_date]");
            sbSQL.AppendLine(",[que_data_type]");
            sbSQL.AppendLine(",[que_retry_count]");
            sbSQL.AppendLine(",[que_last_error_code]");
            sbSQL.AppendLine(",[que_last_error_message]");
            sbSQL.AppendLine(",[que_app_name]");
            sbSQL.AppendLine(",[que_app_facility])");
            sbSQL.AppendLine("VALUES (");
            sbSQL.AppendLine(((int)row.Status).ToString() + ", ");
            sbSQL.AppendLine("GETDATE(), ");
            sbSQL.AppendLine("'" + EscapeSQL(row.Event_type) + "', ");
            sbSQL.AppendLine("'" + EscapeSQL(row.Start_table) + "', ");
            sbSQL.AppendLine("'" + EscapeSQL(row.Start_field) + "', ");
            sbSQL.AppendLine(row.Start_value.ToString() + ", ");
            sbSQL.AppendLine("GETDATE(), ");
            sbSQL.AppendLine("'" + EscapeSQL(row.Data_type) + "', ");
            sbSQL.AppendLine(row.Retry_count.ToString() + ", ");
            sbSQL.AppendLine(row.Last_error_code.ToString() + ", ");
            sbSQL.AppendLine("'" + EscapeSQL(row.Last_error_message) + "', ");
            sbSQL.AppendLine("'" + EscapeSQL(RemoteApplicationName) + "', ");
            sbSQL.AppendLine("'" + EscapeSQL(RemoteApplicationFacility) + "'");
            sbSQL.AppendLine(")");
            ExecuteQuery(sbSQL.ToString(), false);
        }

        /// <summary>
        /// Returns a script that, with AddDrop, first drops any existing user table of that name,
        /// then creates it with an identity primary key and defaults for creation date and retry
        /// count. The constraint names stay the same whatever QueueTableName is.
        /// </summary>
        public static string GetRepairQueueTableText(string QueueTableName, bool AddDrop)
        {
            StringBuilder sbSQL = new StringBuilder();
            if (AddDrop)
            {
                sbSQL.AppendLine("IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[" + QueueTableName + "]') AND type in (N'U'))");
                sbSQL.AppendLine("DROP TABLE [dbo].[" + QueueTableName + "]" + Environment.NewLine);
            }
            sbSQL.AppendLine("SET ANSI_NULLS ON");
            sbSQL.AppendLine("SET QUOTED_IDENTIFIER ON");
            sbSQL.AppendLine("CREATE TABLE [dbo].[" + QueueTableName + "](");
            sbSQL.AppendLine("[que_id] [int] IDENTITY(1,1) NOT NULL,");
            sbSQL.AppendLine("[que_status] [int] NOT NULL,");
            sbSQL.AppendLine("[que_creation_date] [datetime] NULL CONSTRAINT [DF_HL7_QUEUE_que_creation_date]  DEFAULT (getdate()),");
            sbSQL.AppendLine("[que_event_type] [nchar](10) NULL,");
            sbSQL.AppendLine("[que_start_table] [nvarchar](100) NULL,");
            sbSQL.AppendLine("[que_start_field] [nvarchar](100) NULL,");
            sbSQL.AppendLine("[que_start_value] [int] NULL,");
            sbSQL.AppendLine("[que_update_date] [datetime] NULL,");
            sbSQL.AppendLine("[que_data_type] [nchar](10) NULL,");
            sbSQL.AppendLine("[que_retry_count] [int] NULL CONSTRAINT [DF_HL7_QUEUE_que_retry_count]  DEFAULT ((0)),");
            sbSQL.AppendLine("[que_last_error_code] [int] NULL,");
            sbSQL.AppendLine("[que_last_error_message] [nvarchar](400) NULL,");
            sbSQL.AppendLine("[que_app_name] [nvarchar](100) NULL,");
            sbSQL.AppendLine("[que_app_facility] [nvarchar](100) NULL,");
            sbSQL.AppendLine("CONSTRAINT [PK_HL7_QUEUE] PRIMARY KEY CLUSTERED");
            sbSQL.AppendLine("(");
            sbSQL.AppendLine("[que_id] ASC");
            sbSQL.AppendLine(")WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]");
            sbSQL.AppendLine(") ON [PRIMARY]");
            return sbSQL.ToString();
        }

        /// <summary>
        /// Drops and recreates the queue table on a new connection, so every queued row is lost.
        /// </summary>
        public void RepairQueueTable(string ConnectionString, string QueueTableName)
        {
            DbConnection _cnn = this.GetGenericConnection() as DbConnection;
            DbCommand _cmd = _cnn.CreateCommand();
            _cmd.CommandText = MSSQLDBService.GetRepairQueueTableText(QueueTableName, true);
            _cmd.ExecuteNonQuery();
            _cmd.Dispose();
            this.CloseGenericConnection(_cnn);
            _cnn.Dispose();
        }
        #endregion
        #region DICOM

        /// <summary>
        /// A TS_group of "None" leaves dcm_profile out and a StorageRootId of -1 leaves
        /// storage_root_id out, giving four statement forms. FormatPort throws on a non-integer
        /// port before anything is sent.
        /// </summary>
        public void InsertDICOMApplication(string alias, string ae_title, string host, string port, string TS_group, int StorageRootId)
        {
            if (TS_group != "None")
            {
                if (StorageRootId != -1)
                    this.ExecuteQuery("INSERT INTO [DICOM_APPLICATIONS]([alias],[ae_title],[host],[port],[dcm_profile],[storage_root_id]) VALUES ('" + EscapeSQL(alias) +
                                      "','" + EscapeSQL(ae_title) + "','" + EscapeSQL(host) + "'," + FormatPort(port) + ",'" + EscapeSQL(TS_group) + "'," + StorageRootId.ToString() + ")", false);
                else
                    this.ExecuteQuery("INSERT INTO [DICOM_APPLICATIONS]([alias],[ae_title],[host],[port],[dcm_profile]) VALUES ('" + EscapeSQL(alias) +
                                      "','" + EscapeSQL(ae_title) + "','" + EscapeSQL(host) + "'," + FormatPort(port) + ",'" + EscapeSQL(TS_group) + "')", false);
            }
            else
            {
                if (StorageRootId != -1)
                    this.ExecuteQuery("INSERT INTO [DICOM_APPLICATIONS]([alias],[ae_title],[host],[port],[storage_root_id]) VALUES ('" + EscapeSQL(alias) +
                                      "','" + EscapeSQL(ae_title) + "','" + EscapeSQL(host) + "'," + FormatPort(port) + "," + StorageRootId.ToString() + ")", false);
                else
                    this.ExecuteQuery("INSERT INTO [DICOM_APPLICATIONS]([alias],[ae_title],[host],[port]) VALUES ('" + EscapeSQL(alias) +
                                      "','" + EscapeSQL(ae_title) + "','" + EscapeSQL(host) + "'," + FormatPort(port) + ")", false);
            }
        }

        /// <summary>
        /// A StorageRootId of -1 leaves storage_root_id unchanged.
        /// </summary>
        public void UpdateDICOMApplication(int ApplicationId, string alias, string ae_title, string host, string port, string TS_group, int StorageRootId)
        {
            if (StorageRootId != -1)
                this.ExecuteQuery("UPDATE [DICOM_APPLICATIONS] SET "
                                  + "[alias] = '" + EscapeSQL(alias) + "',"
                                  + "[ae_title] = '" + EscapeSQL(ae_title) + "',"
                                  + "[host] = '" + EscapeSQL(host) + "',"
                                  + "[port] = " + FormatPort(port) + ","
                                  + "[storage_root_id] = " + StorageRootId.ToString() +
                                  " WHERE id=" + ApplicationId.ToString(), false);
            else
                this.ExecuteQuery("UPDATE [DICOM_APPLICATIONS] SET "
                                  + "[alias] = '" + EscapeSQL(alias) + "',"
                                  + "[ae_title] = '" + EscapeSQL(ae_title) + "',"
                                  + "[host] = '" + EscapeSQL(host) + "',"
                                  + "[port] = " + FormatPort(port) +
                                  " WHERE id=" + ApplicationId.ToString(), false);
        }

        /// <summary>
        /// The same path fills both local_path and net_path, and the new root starts with
        /// online_status 1.
        /// </summary>
        public void InsertStorageRoot(string path)
        {
            this.ExecuteQuery("INSERT INTO [STORAGE_ROOTS] ([local_path],[net_path],[online_status]) VALUES ('" + EscapeSQL(path) + "','" + EscapeSQL(path) + "',1)", false);
        }

        /// <summary>
        /// Sets both local_path and net_path to the same path.
        /// </summary>
        public void UpdateStorageRoot(int StorageRootId, string path)
        {
            this.ExecuteQuery("UPDATE [STORAGE_ROOTS] SET [local_path] = '" + EscapeSQL(path) + "',[net_path] = '" + EscapeSQL(path) +
                        "' WHERE [root_dir_id] = " + StorageRootId.ToString(), false);
        }
        #endregion
        #region Replication

        /// <summary>
        /// The OBJECT_ID check makes the drop do nothing when no such trigger exists.
        /// </summary>
        public void DropTrigger(string triggerName)
        {
            this.ExecuteQuery("IF OBJECT_ID ('" + triggerName + "','TR') IS NOT NULL DROP TRIGGER " + triggerName, false);
        }

        public string GetDropTriggerText(string TriggerName)
        {
            return "";
        }

        /// <summary>
        /// Builds, without running it, an AFTER INSERT trigger on TableName that copies each
        /// inserted row into dbo.HL7_QUEUE. It records the table and field names as text and the
        /// row's FieldName value as que_start_value. '^' is removed from the stored event type, so
        /// A^B is stored as AB.
        /// </summary>
        public string GetCreateTriggerText(string TriggerName, string EventType, string TableName, string FieldName, string MessTypeField)
        {
            StringBuilder sbSQL = new StringBuilder();

            sbSQL.AppendLine("CREATE TRIGGER [dbo].[" + TriggerName + "]");
            sbSQL.AppendLine("ON  [dbo].[" + TableName + "]");
            sbSQL.AppendLine("AFTER INSERT");
            sbSQL.AppendLine("AS");
            sbSQL.AppendLine("BEGIN");
            sbSQL.AppendLine("SET NOCOUNT ON;");

            sbSQL.AppendLine(@"INSERT INTO [dbo].[HL7_QUEUE]" + Environment.NewLine +
                            @"([que_status]" + Environment.NewLine +
                            @",[que_creation_date]" + Environment.NewLine +
                            @",[que_event_type]" + Environment.NewLine +
                            @",[que_start_table]" + Environment.NewLine +
                            @",[que_start_field]" + Environment.NewLine +
                            @",[que_start_value]" + Environment.NewLine +
                            @",[que_update_date]" + Environment.NewLine +
                            @",[que_data_type]" + Environment.NewLine +
                            @",[que_retry_count]" + Environment.NewLine +
                            @",[que_last_error_code]" + Environment.NewLine +
                            @",[que_last_error_message])" + Environment.NewLine +

    "SELECT" + Environment.NewLine +
                            @"2" + Environment.NewLine +
                            @",GETDATE()" + Environment.NewLine +
                            @",'" + EventType.Replace("^", "") + "'" + Environment.NewLine +
                            @",'" + TableName + "'" + Environment.NewLine +
                            @",'" + FieldName + "'" + Environment.NewLine +
                            @",[" + FieldName + "]" + Environment.NewLine +
                            @",GETDATE()" + Environment.NewLine +
                            @",'0'" + Environment.NewLine +
                            @",0" + Environment.NewLine +
                            @",0" + Environment.NewLine +
                            @",''");
            // With MessTypeField set, only inserted rows whose MessTypeField equals EventType, '^'
            // included, are queued.
            if (MessTypeField == "")
            {
                sbSQL.AppendLine("FROM INSERTED");
            }
            else
            {
                sbSQL.AppendLine("FROM INSERTED WHERE [" + MessTypeField + "] = '" + EventType + "'");
            }

            sbSQL.AppendLine("END");

            return sbSQL.ToString();
        }

        #endregion
        public String FixTableName(String inputTableName)
        {
            return inputTableName;

        }
    }
}
