/*
 * Wraps one SQLite database file for callers that only see the IDBService interface: it reads
 * schema lists, runs raw and parameterized SQL, and manages the CONFIGURATION table, a retry queue
 * table, the DICOM application and storage root tables, and HL7_QUEUE insert triggers. A
 * long-lived connection opened in the constructor serves schema reads, GetTable and transactions.
 * Most writes open a short-lived connection of their own and close, pool-clear and dispose it
 * afterwards. ExecuteQuery and ExecuteScalar run on the long-lived connection instead when
 * UseTransaction is true and StartTransaction has set the shared transaction. CommitTransaction or
 * RollbackTransaction then clear that transaction again.
 */
using System;
using System.Collections.Generic; 
using System.Linq;
using System.Text;
using System.Management;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Globalization; 

namespace DAL
{
    /// <summary>
    /// Provides method for accessing a SQLite DB from the services and clients .
    /// Including :
    /// 1. Getting connection
    /// 2. Returning the data from a specific table (readonly)
    /// 3. Entering data to a table
    /// 4. Updating data in a table
    /// </summary>
    public class SQLiteDBService : IDBService
    {
        /// <summary>
        /// Kept verbatim from the constructor; every short-lived connection and every
        /// GetGenericConnection result is built from it.
        /// </summary>
        private String _ConnectionString = "";
        /// <summary>
        /// Holds the path parsed from the connection string, whether or not the file existed at
        /// construction.
        /// </summary>
        private String _DBName = "";

        /// <summary>
        /// Stays null when the file was missing at construction, so the schema methods, GetTable,
        /// GetParameterTable and StartTransaction need the file to have existed when this object
        /// was built.
        /// </summary>
        private SQLiteConnection _connection;

        public string DataBaseName
        {
            get { return _DBName; }
        }

        /// <summary>
        /// The one active transaction, shared by all calls on this object; it is null when none is
        /// open, and then UseTransaction requests fall back to their own connections.
        /// </summary>
        SQLiteTransaction trans = null;
        /// <summary>
        /// Takes the path as the second token after splitting on '=' and ';'. For example, "Data
        /// Source=C:\db\x.db;Version=3" splits to Data Source, C:\db\x.db, Version, 3, so the path
        /// is C:\db\x.db. This only works when the data source is the first key; a string with no
        /// '=' or ';' throws an index exception.
        /// </summary>
        public SQLiteDBService(String ConnectionString)
        {
            char[] delimitersChars = { '=', ';' };
            string[] strings = ConnectionString.Split(delimitersChars);
           
            string path = strings[1];

            // Opens the shared connection only for an existing file, so a missing file is never
            // created here; the name and connection string are stored either way.
            if (File.Exists(path))
            {
                _connection = new SQLiteConnection(ConnectionString);
                _connection.Open();
            }
            _DBName = path;
            _ConnectionString = ConnectionString;
        }

        /// <summary>
        /// Returns a new open connection typed as object. The caller owns it, passes it to the
        /// object-taking overloads, and ends it with CloseGenericConnection.
        /// </summary>
        public object GetGenericConnection()
        {
            SQLiteConnection Connection = new SQLiteConnection(_ConnectionString);
            Connection.Open(); 
            return Connection;
        }

        /// <summary>
        /// Only closes; unlike the internal short-lived connections, it neither clears the pool nor
        /// disposes.
        /// </summary>
        public void CloseGenericConnection(object Connection)
        {
            SQLiteConnection con = Connection as SQLiteConnection;
            con.Close();
        }

        public DataTable GetTriggersList()
        {
            return _connection.GetSchema("Triggers");
        }

        /// <summary>
        /// Builds one Name column that lists user tables first and then views, so callers cannot
        /// tell the two apart from the result.
        /// </summary>
        public DataTable GetTablesList()
        {
            DataTable TablesSchema = _connection.GetSchema("Tables");
            DataTable ViewsSchema = _connection.GetSchema("Views");

            DataTable Table = new DataTable("Tables");

            Table.Columns.Add(new DataColumn("Name"));

            if (TablesSchema != null && TablesSchema.Rows.Count > 0)
            {
                foreach (DataRow dr in TablesSchema.Rows)
                {
                    // Skips the SQLite system catalog entries, which the schema reports with this
                    // table type.
                    if (dr["TABLE_TYPE"].ToString() != "SYSTEM_TABLE")
                    {
                        DataRow NewRow = Table.NewRow();
                        NewRow["Name"] = dr["TABLE_NAME"].ToString();
                        Table.Rows.Add(NewRow);
                    }
                }
            }

            if (ViewsSchema != null && ViewsSchema.Rows.Count > 0)
            {
                foreach (DataRow dr in ViewsSchema.Rows)
                {
                    DataRow NewRow = Table.NewRow();
                    NewRow["Name"] = dr["TABLE_NAME"].ToString();
                    Table.Rows.Add(NewRow);
                }
            }
            
            // Marks the built rows Unchanged, so a later edit by the caller shows up as Modified
            // rather than Added.
            Table.AcceptChanges();


            return Table;
        }

        /// <summary>
        /// Copies five schema columns into a typed table. IS_NULLABLE and CHARACTER_MAXIMUM_LENGTH
        /// keep their raw values, so their column types convert them to bool and int on assignment.
        /// </summary>
        public DataTable GetColumnsList()
        {
            DataTable ColumnsSchema = _connection.GetSchema("Columns");

            DataTable Table = new DataTable("Columns");

            Table.Columns.Add(new DataColumn("COLUMN_NAME"));
            Table.Columns.Add(new DataColumn("TABLE_NAME"));
            Table.Columns.Add(new DataColumn("DATA_TYPE"));
            Table.Columns.Add(new DataColumn("IS_NULLABLE",typeof(bool)));
            Table.Columns.Add(new DataColumn("CHARACTER_MAXIMUM_LENGTH", typeof(int)));

            if (ColumnsSchema != null && ColumnsSchema.Rows.Count > 0)
            {
                foreach (DataRow dr in ColumnsSchema.Rows)
                {
                    DataRow NewRow = Table.NewRow();
                    NewRow["COLUMN_NAME"] = dr["COLUMN_NAME"].ToString();
                    NewRow["TABLE_NAME"] = dr["TABLE_NAME"].ToString();
                    NewRow["DATA_TYPE"] = dr["DATA_TYPE"].ToString();
                    NewRow["IS_NULLABLE"] = dr["IS_NULLABLE"];
                    NewRow["CHARACTER_MAXIMUM_LENGTH"] =dr["CHARACTER_MAXIMUM_LENGTH"];

                    Table.Rows.Add(NewRow);
                }
            }
            Table.AcceptChanges();


            return Table;
        }

        /// <summary>
        /// Lists every column the provider's Columns schema flags as AUTOINCREMENT, giving one row
        /// per table and column pair.
        /// </summary>
        public DataTable GetIdentitiesList(DataTable AllTables)
        {
            DataTable ColumnsSchema = _connection.GetSchema("Columns");

            DataTable Table = new DataTable("Identities");

            Table.Columns.Add(new DataColumn("TableName"));
            Table.Columns.Add(new DataColumn("IdentityName"));


            if (ColumnsSchema != null && ColumnsSchema.Rows.Count > 0)
            {
                foreach (DataRow dr in ColumnsSchema.Rows)
                {
                   
                    // Convert.ToBoolean throws if the schema value is not convertible; a DBNull
                    // value converts to false.
                    if (Convert.ToBoolean(dr["AUTOINCREMENT"]))
                    {
                        DataRow NewRow = Table.NewRow();
                        NewRow["IdentityName"] = dr["COLUMN_NAME"].ToString();
                        NewRow["TableName"] = dr["TABLE_NAME"].ToString();

                        Table.Rows.Add(NewRow);
                        
                    }
                    
                }
            }

            Table.AcceptChanges();

            return Table;
        }
        /// <summary>
        /// Copies the provider's ForeignKeys schema into a table with one row per referencing
        /// column. FK_id keeps its raw value and is not turned into a string.
        /// </summary>
        public DataTable GetAllForeignKeys()
        {
            DataTable ForeignKeysSchema = _connection.GetSchema("ForeignKeys");

            DataTable Table = new DataTable("FKs");

            Table.Columns.Add(new DataColumn("FK_id"));
            Table.Columns.Add(new DataColumn("FK_Table"));
            Table.Columns.Add(new DataColumn("FK_Column"));
            Table.Columns.Add(new DataColumn("PK_Table"));
            Table.Columns.Add(new DataColumn("PK_Column"));
    
            if (ForeignKeysSchema != null && ForeignKeysSchema.Rows.Count > 0)
            {
                foreach (DataRow dr in ForeignKeysSchema.Rows)
                {

                    DataRow NewRow = Table.NewRow();
                    NewRow["FK_id"] = dr["FKEY_ID"];
                    NewRow["FK_Table"] = dr["TABLE_NAME"].ToString();
                    NewRow["FK_Column"] = dr["FKEY_FROM_COLUMN"].ToString();
                    NewRow["PK_Table"] = dr["FKEY_TO_TABLE"].ToString();
                    NewRow["PK_Column"] = dr["FKEY_TO_COLUMN"].ToString();

                    Table.Rows.Add(NewRow);

                }
            }

            Table.AcceptChanges();

            return Table;
        }



        /// <summary>
        /// Does nothing when the constructor found no file. Otherwise the object stays usable after
        /// this call.
        /// </summary>
        public void CloseConnection()
        {
            if(_connection != null)
            {
                // closed only: GetTable, GetOneDataRow and StartTransaction open it again
                _connection.Close();
                // Clearing the pool for this connection drops pooled handles, so nothing keeps the
                // database file open after Close.
                SQLiteConnection.ClearPool(_connection);
            }
        }

        /// <summary>
        /// Reopens the shared connection if CloseConnection closed it, then starts the one
        /// transaction that UseTransaction calls will join. A second call before commit or rollback
        /// replaces the reference to the first transaction.
        /// </summary>
        public void StartTransaction()
        {
            if (_connection.State != ConnectionState.Open)
                _connection.Open();

            trans = _connection.BeginTransaction();
        }

        /// <summary>
        /// Wraps any rollback failure, including a NullReferenceException when no transaction is
        /// open, in an ApplicationException that carries the original type name and message.
        /// </summary>
        public void RollbackTransaction()
        {
            try
            {
                // Roll back the transaction. 
                trans.Rollback();
            }
            catch (Exception Ex)
            {
                throw new System.ApplicationException("Rollback Exception Type: " +
                       Ex.GetType() + Environment.NewLine + " Message: " + Ex.Message);

            }
            finally
            {
                // Clears the shared transaction whether or not rollback succeeded, so later
                // UseTransaction calls go back to their own connections.
                trans = null;
                
            }
        }

        /// <summary>
        /// When the commit fails, it tries a rollback first. If that rollback also fails, only the
        /// rollback message is thrown; otherwise the commit error is thrown with its type name.
        /// </summary>
        public void CommitTransaction()
        {
            try
            {
                // Attempt to commit the transaction.
                  trans.Commit();
            }
            catch (Exception ex)
            {
                // RollbackTransaction already sets trans to null in its own finally, before the
                // finally below runs.
                try
                {
                    RollbackTransaction();
                }
                catch (Exception ex2)
                {
                    throw new System.ApplicationException(ex2.Message);
                }

                throw new System.ApplicationException("Commit Exception Type: " + ex.GetType() + Environment.NewLine + " Message: " + ex.Message);
            }
            finally
            {
                trans = null;

            }

            
        }
        /// <summary>
        /// Joins the shared transaction on its connection only when UseTransaction is true and a
        /// transaction is open. Otherwise it uses a fresh connection that is closed, pool-cleared
        /// and disposed after the statement runs.
        /// </summary>
        public void ExecuteQuery(string SQLText, bool UseTransaction)
        {
            SQLiteConnection Connection;
            if (UseTransaction && trans != null)
            {
                Connection = trans.Connection;
            }
            else
            {
                Connection = new SQLiteConnection(_ConnectionString);
                Connection.Open(); 
            }
            
            ExecuteQuery(Connection, SQLText, UseTransaction);
            
            // Repeats the same test, so a connection borrowed from the transaction is left open
            // for the following statements and the commit.
            if (!(UseTransaction && trans != null))
            {
                Connection.Close();
                SQLiteConnection.ClearPool(Connection);
                Connection.Dispose();
            }
        }

        /// <summary>
        /// Always runs on its own connection, outside any open transaction. The affected-row count
        /// is discarded.
        /// </summary>
        private void ExecuteParameterQuery(string SQLText, params SQLiteParameter[] Parameters)
        {
            SQLiteConnection Connection = new SQLiteConnection(_ConnectionString);
            Connection.Open();

            ExecuteParameterQuery(Connection, SQLText, Parameters);

            Connection.Close();
            SQLiteConnection.ClearPool(Connection);
            Connection.Dispose();
        }

        /// <summary>
        /// Runs the statement with the given parameters on the caller's connection and returns the
        /// affected-row count. No transaction is assigned to the command.
        /// </summary>
        private int ExecuteParameterQuery(SQLiteConnection Connection, string SQLText, params SQLiteParameter[] Parameters)
        {
            SQLiteCommand Command = Connection.CreateCommand();
            Command.CommandText = SQLText;
            Command.Parameters.AddRange(Parameters);

            return Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Binds every value as text. Convert.ToString turns a null object into an empty string, so
        /// null arguments are stored as empty text, not as NULL.
        /// </summary>
        private static SQLiteParameter TextParameter(string Name, object Value)
        {
            return new SQLiteParameter(Name, Convert.ToString(Value));
        }

        /// <summary>
        /// Uses the same connection choice as ExecuteQuery and returns the first column of the
        /// first result row, or null when the statement returns no rows.
        /// </summary>
        public object ExecuteScalar(string SQLText, bool UseTransaction)
        {
            
            SQLiteCommand Command;

            SQLiteConnection Connection;
            if (UseTransaction && trans != null)
            {
                Connection = trans.Connection;
            }
            else
            {
                Connection = new SQLiteConnection(_ConnectionString);
                Connection.Open();
            }
            Command = Connection.CreateCommand();

            // The command has to carry the transaction explicitly, even though it already runs on
            // the transaction's connection.
            if (UseTransaction && trans != null)
                Command.Transaction = trans;
            Command.CommandText = SQLText;

            object result = Command.ExecuteScalar();
            
            if (!(UseTransaction && trans != null))
            {
                Connection.Close();
                SQLiteConnection.ClearPool(Connection);
                Connection.Dispose();
            }

            return result;
            
        }

        /// <summary>
        /// Runs on whatever open connection the caller passes. The shared transaction is attached
        /// only if UseTransaction is true and one is open, so the caller must pass that
        /// transaction's own connection then.
        /// </summary>
        public int ExecuteQuery(object connection, string SQLText, bool UseTransaction)
        {
            SQLiteConnection con = connection as SQLiteConnection;
            SQLiteCommand Command = con.CreateCommand();
            if (UseTransaction && trans != null)
                Command.Transaction = trans;
            Command.CommandText = SQLText;

            return Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads through the shared connection; the data adapter opens it for the fill if it is
        /// closed and then restores its state.
        /// </summary>
        public System.Data.DataTable GetTable(string TblName, string SQLText)
        {
            SQLiteCommand Command = new SQLiteCommand(SQLText, _connection);
            SQLiteDataAdapter da = new SQLiteDataAdapter(Command);
            DataTable dt = new DataTable();
            // Fill leaves rows Added here, and the loop below then marks each row Unchanged. Edits
            // made by callers afterwards therefore appear as row modifications.
            da.AcceptChangesDuringFill = false;
            da.Fill(dt);
            dt.TableName = TblName;

            foreach (DataRow r in dt.Rows)
            {
                r.AcceptChanges();
            }

            return dt;
        }

        /// <summary>
        /// Same fill and accept sequence as GetTable, but the values are bound as parameters rather
        /// than pasted into the SQL.
        /// </summary>
        private DataTable GetParameterTable(string TblName, string SQLText, params SQLiteParameter[] Parameters)
        {
            SQLiteCommand Command = new SQLiteCommand(SQLText, _connection);
            Command.Parameters.AddRange(Parameters);
            SQLiteDataAdapter da = new SQLiteDataAdapter(Command);
            DataTable dt = new DataTable();
            da.AcceptChangesDuringFill = false;
            da.Fill(dt);
            dt.TableName = TblName;

            foreach (DataRow r in dt.Rows)
            {
                r.AcceptChanges();
            }

            return dt;
        }

        /// <summary>
        /// Fills from the caller's connection with the adapter's default, so rows are already
        /// Unchanged and no accept loop is needed.
        /// </summary>
        public System.Data.DataTable GetTable(SQLiteConnection conn,string TblName, string SQLText)
        {
            DataTable dt = new DataTable();
            SQLiteDataAdapter da = new SQLiteDataAdapter(SQLText, conn);
            da.Fill(dt);
            dt.TableName = TblName;

            return dt;
        }

        /// <summary>
        /// The table name goes into the SQL as is, so a name that needs quoting has to arrive
        /// already quoted.
        /// </summary>
        public System.Data.DataTable GetAllDataFromTable(string TableName)
        {
            return GetTable(TableName, "SELECT * FROM " + TableName);
        }


        /// <summary>
        /// WhereValue is pasted without quotes. ("PATIENTS", "id", "5") gives select * from
        /// PATIENTS where id=5, so text values must come with their own quotes.
        /// </summary>
        public System.Data.DataRow GetOneDataRow(string TblName, string WhereField, string WhereValue)
        {
            string SQLText;
            SQLText = "select * from " + TblName + " where " + WhereField +"="+ WhereValue;
            return GetOneDataRow(TblName, SQLText);
        }

        /// <summary>
        /// Returns the first row or null. Because every exception is also turned into null, a null
        /// result means either no matching row or a failed query.
        /// </summary>
        public System.Data.DataRow GetOneDataRow(string TblName, string SQLText)
        {
            try
            {

                DataTable dt;

                dt = GetTable(TblName, SQLText); 
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt.Rows[0];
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
        /// Builds one INSERT from parallel lists in which values[j] belongs to columns[j]. Values
        /// are spliced in as SQL literals, so the caller supplies the quoting. SQLStr receives the
        /// statement text, and the return value is the new row id, or -1 when HasIdentity is false.
        /// </summary>
        public object InsertRow(string TableName, bool HasIdentity,List<TableColumn> columns, List<string> values,bool IsUTF8, ref string SQLStr)
        {
            object ret = -1;
            TableColumn col = null;

            StringBuilder sbNames = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();
            
            int i = 1;
            string val;
            for (int j = 0; j < columns.Count; j++)
            {

                col = columns[j];
                val = values[j];
                // Skips identity columns. It also skips empty values ("" or '') unless the column
                // type contains "TEXT" or "char"; this check is case-sensitive, so "INTEGER" with
                // "" is left out, while "varchar(100)" keeps its value.
                if(col.IsIdentity || ((val == "" || val == "''") && (!col.ColumnType.Contains("TEXT") && (!col.ColumnType.Contains("char")))))
                    continue;

                // i counts the columns already written, so commas go only between entries and both
                // lists stay aligned.
                if(i > 1)
                {
                    
                    sbNames.AppendLine(",");
                    sbValues.AppendLine(",");
                }
                    
                sbNames.Append(col.ColumnName);
                //binary as a blob literal
                if (col.ColumnType.ToUpper().Contains("BLOB") || col.ColumnType.ToLower().Contains("binary"))
                {
                    try
                    {
                        byte[] buf = Convert.FromBase64String(val);
                        val ="X'" + BitConverter.ToString(buf).Replace("-", "") + "'";
                    }
                    catch (Exception)
                    {
                        // A value that is not valid base64 is stored as its UTF-8 bytes instead,
                        // so "ab" becomes X'6162'.
                        val = "X'" + BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(val)).Replace("-", "") + "'";
                    }
                    
                }
                sbValues.Append(val);
              
                i++;
                
            }
             
               string SQL = "INSERT INTO " + TableName + " (" + sbNames.ToString() + ") \r\nVALUES\r\n (" + sbValues.ToString() + ")";

               // The text handed back leaves out the last_insert_rowid query that is appended
               // below.
               SQLStr = SQL;
            

                try
                {

                    // Both branches pass UseTransaction true, so the insert joins an open
                    // transaction and otherwise runs on its own connection.
                    if (HasIdentity)
                    {
                        // The appended SELECT runs in the same batch and on the same connection,
                        // so the scalar it returns is the id of this insert.
                        SQL += "; \r\nSELECT last_insert_rowid(); ";
                        ret = ExecuteScalar(SQL, true);
                    }
                    else
                    {
                        ExecuteQuery(SQL, true);
                    }

                    return ret;
                }
                catch (Exception Ex)
                {
                    // Recognizes NOT NULL failures from their lowercased message text and raises
                    // the dedicated null exception with that lowercased text; every other error is
                    // wrapped with its original message.
                    string s = Ex.Message.ToLower();
                    if(s.Contains("may not be null") || s.Contains("not null constraint failed"))
                    {
                        throw new HL7DBNULLException(s, HL7DBType.SQLite,TableName);
                    }
                    else
                    {
                        throw new HL7InboudSQLException(Ex.Message);
                    }
                    

                }
         }

         /// <summary>
         /// Returns the date text without quotes, so the caller adds them; BuildDateToSQLFromValues
         /// below returns it quoted.
         /// </summary>
         public string BuildDateToSQL(DateTime dt)
         {

             return dt.ToString("yyyy-MM-dd HH:mm:ss");
         }

         public string BuildDateToSQLFromValues(string pDay, string pMonth, string pYear, string pHour, string pMinute, string pSecond)
         {
             // An empty pSecond is taken as 0 seconds. Any other empty or non-numeric part makes
             // Convert.ToInt32 or the DateTime constructor throw.
             DateTime dt = new DateTime(Convert.ToInt32(pYear), Convert.ToInt32(pMonth), Convert.ToInt32(pDay),Convert.ToInt32(pHour),Convert.ToInt32(pMinute),pSecond!=""?Convert.ToInt32(pSecond):0);
             return "\'" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "\'";
         }

        /// <summary>
        /// Lists each configuration set id once. The result is empty when the table has no rows.
        /// </summary>
        public List<string> GetCONFIGURATIONIds()
        {

            List<string> IdsList = new List<string>();
            DataTable Ids;
            string SQL = "Select DISTINCT conf_id FROM CONFIGURATION";


            Ids =  this.GetTable("CONFIGURATION", SQL);
             
            if (Ids != null && Ids.Rows.Count > 0)
            {
                foreach (DataRow r in Ids.Rows)
                {
                    IdsList.Add(r["conf_id"].ToString());
                }
            }
            return IdsList;
        }
        /// <summary>
        /// An empty ConfId returns the whole table across all configuration sets instead of
        /// filtering.
        /// </summary>
        public DataTable GetConfigurationValues(string ConfId)
        {
            DataTable conf;

            if (ConfId != "")
            {
                conf = GetParameterTable("CONFIGURATION", "SELECT * FROM CONFIGURATION WHERE conf_id =@conf_id", TextParameter("@conf_id", ConfId));
            }
            else
            {
                conf = GetTable("CONFIGURATION", "SELECT * FROM CONFIGURATION");
            }


            return  conf;
        }

        /// <summary>
        /// Returns the first matching row's Value. A missing key, or any failure, gives
        /// "***NotExists***" when CheckForNorExist is true and "" otherwise.
        /// </summary>
        public string GetCONFIGURATIONValue(string ConfId, string ConfigKey, bool CheckForNorExist)
        {
            try
            {
                DataTable dt;
                // An empty ConfId matches the key in any configuration set, and the first row
                // returned wins.
                if (ConfId == "")
                    dt = GetParameterTable("CONFIGURATION", "select * from CONFIGURATION WHERE Key=@key", TextParameter("@key", ConfigKey));
                else
                    dt = GetParameterTable("CONFIGURATION", "select * from CONFIGURATION WHERE Key=@key AND conf_id =@conf_id", TextParameter("@key", ConfigKey), TextParameter("@conf_id", ConfId));

                DataRow row = (dt != null && dt.Rows.Count > 0) ? dt.Rows[0] : null;
                // A database NULL arrives as DBNull, not null, so it passes this test and is
                // returned as "" rather than as the not-exists marker.
                if (row != null && row["Value"] != null)
                {
                    return row["Value"].ToString();
                }
                else
                    if (CheckForNorExist == true)
                        return "***NotExists***";
                    else
                        return "";




            }
            catch (Exception)
            {

                if (CheckForNorExist == true)
                    return "***NotExists***";
                else
                    return "";

            }
            

          
        }

        

        /// <summary>
        /// An empty ConfId updates the key in every configuration set at once. A key that does not
        /// exist updates nothing and raises no error.
        /// </summary>
        public void UpdateCONFIGURATIONValue(string ConfId, string ConfigKey, string ConfigValue)
        {
            if (ConfId == "")
                ExecuteParameterQuery("UPDATE CONFIGURATION set Value=@value WHERE Key=@key", TextParameter("@value", ConfigValue), TextParameter("@key", ConfigKey));
            else
                ExecuteParameterQuery("UPDATE CONFIGURATION set Value=@value WHERE Key=@key AND conf_id =@conf_id", TextParameter("@value", ConfigValue), TextParameter("@key", ConfigKey), TextParameter("@conf_id", ConfId));
        }
        public void UpdateCONFIGURATIONValue(string ConfId, string ConfigKey, string ConfigValue, string ConfDesc)
        {
            if (ConfId == "")
                ExecuteParameterQuery("UPDATE CONFIGURATION set Value=@value, Description = @description WHERE Key=@key", TextParameter("@value", ConfigValue), TextParameter("@description", ConfDesc), TextParameter("@key", ConfigKey));
            else
                ExecuteParameterQuery("UPDATE CONFIGURATION set Value=@value, Description = @description WHERE Key=@key AND conf_id =@conf_id", TextParameter("@value", ConfigValue), TextParameter("@description", ConfDesc), TextParameter("@key", ConfigKey), TextParameter("@conf_id", ConfId));
        }

        /// <summary>
        /// An empty ConfId deletes the key from every configuration set.
        /// </summary>
        public void DeleteConfigurationKey(string ConfId, string ConfigKey)
        {
            if (ConfId == "")
                ExecuteParameterQuery("DELETE FROM CONFIGURATION WHERE Key=@key", TextParameter("@key", ConfigKey));
            else
                ExecuteParameterQuery("DELETE FROM CONFIGURATION WHERE Key=@key AND conf_id =@conf_id", TextParameter("@key", ConfigKey), TextParameter("@conf_id", ConfId));
        }


        /// <summary>
        /// Runs on the caller's connection, so it can share one with other calls. No transaction is
        /// attached to the command.
        /// </summary>
        public void UpdateCONFIGURATIONValue(string ConfId, object Connection, string ConfigKey, string ConfigValue)
        {
            SQLiteConnection con = Connection as SQLiteConnection;
            
            if (ConfId == "")
                ExecuteParameterQuery(con, "UPDATE CONFIGURATION set Value=@value WHERE Key=@key", TextParameter("@value", ConfigValue), TextParameter("@key", ConfigKey));
            else
                ExecuteParameterQuery(con, "UPDATE CONFIGURATION set Value=@value WHERE Key=@key AND conf_id =@conf_id", TextParameter("@value", ConfigValue), TextParameter("@key", ConfigKey), TextParameter("@conf_id", ConfId));
        }


        /// <summary>
        /// With an empty ConfId the conf_id column is left out, so that column gets its table
        /// default.
        /// </summary>
        public void InsertCONFIGURATIONValue(string ConfId, string ConfigKey, string ConfigValue, string Description)
        {
            if (ConfId == "")
                ExecuteParameterQuery("INSERT INTO CONFIGURATION (Key,Value,Description) VALUES (@key,@value,@description)", TextParameter("@key", ConfigKey), TextParameter("@value", ConfigValue), TextParameter("@description", Description));
            else
                ExecuteParameterQuery("INSERT INTO CONFIGURATION (Key,Value,Description,conf_id) VALUES (@key,@value,@description,@conf_id)", TextParameter("@key", ConfigKey), TextParameter("@value", ConfigValue), TextParameter("@description", Description), TextParameter("@conf_id", ConfId));
            
        }

        /// <summary>
        /// LIMIT 0 returns no rows but keeps the column layout, so the result is an empty table
        /// shaped like the queue table. A missing table makes the fill throw. It uses the
        /// connection string passed in, not the stored one.
        /// </summary>
        public DataTable IfQueueTableExists(string ConnectionString, string TableName)
        {
            SQLiteConnection conn = new SQLiteConnection(ConnectionString);
            conn.Open();

            DataTable dt = new DataTable();
            SQLiteDataAdapter da = new SQLiteDataAdapter("SELECT * FROM " + TableName + " LIMIT 0", conn);
            da.Fill(dt);
            dt.TableName = TableName;

            conn.Close();
            SQLiteConnection.ClearPool(conn);
            conn.Dispose();

            return dt;
        }

        /// <summary>
        /// Drops and recreates the queue table on a separate connection, so any rows in it are
        /// lost.
        /// </summary>
        public void RepairQueueTable(string ConnectionString, string QueueTableName)
        {

            SQLiteConnection conn = new SQLiteConnection(ConnectionString);
            conn.Open();


            SQLiteCommand Command;
            Command = conn.CreateCommand();
            Command.CommandText = GetRepairQueueTableText(QueueTableName, true);

            Command.ExecuteNonQuery();
            Command.Dispose();
            conn.Close();
            SQLiteConnection.ClearPool(conn);
            conn.Dispose();

        }

        /// <summary>
        /// True only when the data source equals the application folder path joined with
        /// DicomServer.db, or that bare file name. The comparison is exact and case-sensitive.
        /// </summary>
        public static bool IfBuiltInDataBase(string ConnStr, string AppPath)
        {
            SQLiteConnectionStringBuilder sb = new SQLiteConnectionStringBuilder(ConnStr);
            if (sb.DataSource == Path.Combine(AppPath, "DicomServer.db"))
                return true;
            else if (sb.DataSource == "DicomServer.db")
                return true;
            else
                return false;
        }

        /// <summary>
        /// que_creation_date defaults to local time; the other columns are nullable or have
        /// defaults, so a row needs only que_status. With AddDrop the text drops any existing table
        /// first.
        /// </summary>
        public static string GetRepairQueueTableText(string QueueTableName, bool AddDrop)
        {
            StringBuilder sb = new StringBuilder();
            if (AddDrop)
            {
                sb.AppendLine("DROP TABLE IF EXISTS " + QueueTableName + ";");
            }
            sb.AppendLine("CREATE TABLE " + QueueTableName + "(");
            sb.AppendLine("que_id INTEGER PRIMARY KEY AUTOINCREMENT,");
            sb.AppendLine("que_status INTEGER NOT NULL,");
            sb.AppendLine("que_creation_date datetime  NULL  default (datetime('now','localtime')),");
            sb.AppendLine("que_event_type char(10) NULL,");
            sb.AppendLine("que_start_table varchar(100) NULL,");
            sb.AppendLine("que_start_field varchar(100) NULL,");
            sb.AppendLine("que_start_value int(11) NULL,");
            sb.AppendLine("que_update_date datetime NULL,");
            sb.AppendLine("que_data_type char(10) NULL,");
            sb.AppendLine("que_retry_count INTEGER DEFAULT  0,");
            sb.AppendLine("que_last_error_code  int DEFAULT NULL,");
            sb.AppendLine("que_last_error_message varchar(400) DEFAULT NULL,");
            sb.AppendLine("que_app_name varchar(100) DEFAULT NULL,");
            sb.AppendLine("que_app_facility varchar(100) DEFAULT NULL);");

            return sb.ToString();
        }

        /// <summary>
        /// AND binds tighter than OR, so the filter reads New OR (Error AND below retry limit AND
        /// old enough). New rows are therefore never held back by the retry count or the delay.
        /// </summary>
        public DataTable GetMessagesQueue(string QueueTableName, int MaximumRetries, int RetryFrequency)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT * FROM " + QueueTableName);
            // as on MSSQL and MySQL: new rows at once, failed rows after RetryFrequency seconds while under MaximumRetries
            sb.AppendLine("WHERE (que_status = " + ((int)QueueStatus.New).ToString() + ") OR (que_status = " + ((int)QueueStatus.Error).ToString() + ") AND ");
            sb.AppendLine("(que_retry_count < " + MaximumRetries.ToString() + ") AND ");


            // Compares epoch seconds, and both sides use local time, so they match. With
            // RetryFrequency 60, a failed row comes back only once its last update is more than 60
            // seconds old. A NULL update date makes the test NULL and excludes the row.
            sb.AppendLine("(CAST(strftime('%s', que_update_date) AS INT) < -" + RetryFrequency.ToString() + " + CAST(strftime('%s', datetime('now','localtime')) AS INT)) ");
            // Oldest first, by queue id.
            sb.AppendLine("ORDER BY que_id");
            return GetTable(QueueTableName, sb.ToString());
        }


        /// <summary>
        /// Stamps the update time now, which restarts the retry delay used by GetMessagesQueue. It
        /// runs on its own connection, outside any open transaction.
        /// </summary>
        public void UpdateQueueRow(string QueueTableName, QueueRow rowToUpdate)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("UPDATE " + QueueTableName + " SET ");
            sb.AppendLine("que_update_date = datetime('now','localtime'), ");
            sb.AppendLine("que_status = " + ((int)rowToUpdate.Status).ToString() + ", ");
            sb.AppendLine("que_last_error_code = " + rowToUpdate.Last_error_code.ToString() + ", ");
            // Removes single quotes so the message stays inside its literal; "can't open" is
            // stored as "cant open". Only this field is handled this way.
            sb.AppendLine("que_last_error_message = '" + rowToUpdate.Last_error_message.Replace("'", "") + "', ");
            sb.AppendLine("que_retry_count = " + rowToUpdate.Retry_count.ToString());
            sb.AppendLine(" WHERE que_id = " + rowToUpdate.Id.ToString());

            ExecuteQuery(sb.ToString(),false);
        }

        /// <summary>
        /// Numbers go into the SQL directly and text fields are bound as parameters. Both date
        /// columns get the current local time, so a new row's update date starts at its creation
        /// time.
        /// </summary>
        public void InsertQueueRow(string QueueTableName, QueueRow row, string RemoteApplicationName, string RemoteApplicationFacility)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("INSERT INTO " + QueueTableName);
            sb.AppendLine(" (que_status");
            sb.AppendLine(",que_creation_date");
            sb.AppendLine(",que_event_type");
            sb.AppendLine(",que_start_table");
            sb.AppendLine(",que_start_field");
            sb.AppendLine(",que_start_value");
            sb.AppendLine(",que_update_date");
            sb.AppendLine(",que_data_type");
            sb.AppendLine(",que_retry_count");
            sb.AppendLine(",que_last_error_code");
            sb.AppendLine(",que_last_error_message");
            sb.AppendLine(",que_app_name");
            sb.AppendLine(",que_app_facility)");

          
            sb.AppendLine("VALUES (");
            sb.AppendLine(((int)row.Status).ToString() + ", ");
            sb.AppendLine("datetime('now','localtime'), ");
            sb.AppendLine("@event_type, ");
            sb.AppendLine("@start_table, ");
            sb.AppendLine("@start_field, ");
            sb.AppendLine(row.Start_value.ToString() + ", ");
            sb.AppendLine("datetime('now','localtime'), ");
            sb.AppendLine("@data_type, ");
            sb.AppendLine(row.Retry_count.ToString() + ", ");
            sb.AppendLine(row.Last_error_code.ToString() + ", ");
            sb.AppendLine("@last_error_message, ");
            sb.AppendLine("@app_name, ");
            sb.AppendLine("@app_facility");
            sb.AppendLine(")");

            ExecuteParameterQuery(sb.ToString(),
                TextParameter("@event_type", row.Event_type),
                TextParameter("@start_table", row.Start_table),
                TextParameter("@start_field", row.Start_field),
                TextParameter("@data_type", row.Data_type),
                TextParameter("@last_error_message", row.Last_error_message),
                TextParameter("@app_name", RemoteApplicationName),
                TextParameter("@app_facility", RemoteApplicationFacility));
        }

        #region Server

        /// <summary>
        /// Chooses among four statements. TS_group "None" leaves dcm_profile out, and StorageRootId
        /// -1 leaves storage_root_id out, so those columns keep their table defaults.
        /// </summary>
        public void InsertDICOMApplication(string alias, string ae_title, string host, string port, string TS_group, int StorageRootId)
        {
            if (TS_group != "None")
                if(StorageRootId != -1)
                    ExecuteParameterQuery("INSERT INTO DICOM_APPLICATIONS(alias,ae_title,host,port,dcm_profile,storage_root_id) VALUES (@alias,@ae_title,@host,@port,@dcm_profile," + StorageRootId.ToString() + ")", TextParameter("@alias", alias), TextParameter("@ae_title", ae_title), TextParameter("@host", host), TextParameter("@port", port), TextParameter("@dcm_profile", TS_group));
                else
                 ExecuteParameterQuery("INSERT INTO DICOM_APPLICATIONS(alias,ae_title,host,port,dcm_profile) VALUES (@alias,@ae_title,@host,@port,@dcm_profile)", TextParameter("@alias", alias), TextParameter("@ae_title", ae_title), TextParameter("@host", host), TextParameter("@port", port), TextParameter("@dcm_profile", TS_group));
            else
                if(StorageRootId != -1)
                    ExecuteParameterQuery("INSERT INTO DICOM_APPLICATIONS(alias,ae_title,host,port,storage_root_id) VALUES (@alias,@ae_title,@host,@port," + StorageRootId.ToString() + ")", TextParameter("@alias", alias), TextParameter("@ae_title", ae_title), TextParameter("@host", host), TextParameter("@port", port));
                else
                    ExecuteParameterQuery("INSERT INTO DICOM_APPLICATIONS(alias,ae_title,host,port) VALUES (@alias,@ae_title,@host,@port)", TextParameter("@alias", alias), TextParameter("@ae_title", ae_title), TextParameter("@host", host), TextParameter("@port", port));
        }
        /// <summary>
        /// A StorageRootId of -1 keeps the row's current storage root; the other fields are always
        /// overwritten.
        /// </summary>
        public void UpdateDICOMApplication(int ApplicationId, string alias, string ae_title, string host, string port, string TS_group, int StorageRootId)
        {
          if (StorageRootId != -1)
                ExecuteParameterQuery("UPDATE DICOM_APPLICATIONS SET alias = @alias,ae_title = @ae_title,host = @host,port = @port,storage_root_id = " + StorageRootId.ToString() + " WHERE id=" + ApplicationId.ToString(), TextParameter("@alias", alias), TextParameter("@ae_title", ae_title), TextParameter("@host", host), TextParameter("@port", port));
            else
                ExecuteParameterQuery("UPDATE DICOM_APPLICATIONS SET alias = @alias,ae_title = @ae_title,host = @host,port = @port WHERE id=" + ApplicationId.ToString(), TextParameter("@alias", alias), TextParameter("@ae_title", ae_title), TextParameter("@host", host), TextParameter("@port", port));
     
        }

        public void InsertStorageRoot(string path)
        {
            // Writes the same path to both local_path and net_path and marks the root online with
            // 1.
            ExecuteParameterQuery("INSERT INTO STORAGE_ROOTS (local_path,net_path,online_status) VALUES (@path,@path,1)", TextParameter("@path", path));
        }

        public void UpdateStorageRoot(int StorageRootId, string path)
        {
            ExecuteParameterQuery("UPDATE STORAGE_ROOTS SET local_path = @path,net_path = @path WHERE root_dir_id = " + StorageRootId.ToString(), TextParameter("@path", path));
        }
        #endregion
        
        #region Triggers

        /// <summary>
        /// Runs at once on its own connection; IF EXISTS keeps a missing trigger from raising an
        /// error.
        /// </summary>
        public void DropTrigger(string triggerName)
        {
            ExecuteQuery("DROP TRIGGER IF EXISTS " + triggerName, false);
        }

            /// <summary>
            /// Only returns the statement, ending in a semicolon and line break so it can be joined
            /// with GetCreateTriggerText into a script.
            /// </summary>
            public string GetDropTriggerText(string TriggerName)
        {
            return "DROP TRIGGER IF EXISTS " + TriggerName + ";\r\n";
        }

        /// <summary>
        /// Builds a trigger that adds one New row to HL7_QUEUE after each insert into TableName.
        /// The new row records the table, the field name and the inserted row's value of FieldName.
        /// An empty MessTypeField fires it for every insert.
        /// </summary>
        public string GetCreateTriggerText(string TriggerName, string EventType, string TableName, string FieldName, string MessTypeField)
        {

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("CREATE TRIGGER " + TriggerName);
            sb.AppendLine("AFTER INSERT ");
            sb.AppendLine("ON " + TableName);
            if(MessTypeField != "")
            {
                // The filter compares against EventType unchanged. With "ADT^A04" it fires on NEW
                // field = 'ADT^A04', but the queued event type below is stored as "ADTA04" because
                // the caret is removed.
                sb.AppendLine("WHEN NEW." + MessTypeField + " = '" + EventType + "' ");
            }

            sb.AppendLine("BEGIN ");
            sb.AppendLine("INSERT INTO HL7_QUEUE");
            sb.AppendLine("(que_status");
            sb.AppendLine(",que_creation_date");
            sb.AppendLine(",que_event_type");
            sb.AppendLine(",que_start_table");
            sb.AppendLine(",que_start_field");
            sb.AppendLine(",que_start_value");
            sb.AppendLine(",que_update_date");
            sb.AppendLine(",que_data_type");
            sb.AppendLine(",que_retry_count");
            sb.AppendLine(",que_last_error_code");
            sb.AppendLine(",que_last_error_message");
            sb.AppendLine(",que_app_name");
            sb.AppendLine(",que_app_facility)");
            sb.AppendLine("VALUES");
            sb.AppendLine("("+((int)QueueStatus.New).ToString());
            sb.AppendLine(",datetime('now','localtime')");
            sb.AppendLine(",'"+EventType.Replace("^","") +"'");
            sb.AppendLine(",'"+TableName +"'");
            sb.AppendLine(",'"+FieldName+ "'");
            // The start value is read from the inserted row, so FieldName must be a column of
            // TableName.
            sb.AppendLine(",NEW."+FieldName);
            sb.AppendLine(",datetime('now','localtime')");
            // The remaining values set data type '0', retry count 0, error code 0, and empty error
            // message, application and facility.
            sb.AppendLine(",'0'");
            sb.AppendLine(",0");
            sb.AppendLine(",0");
            sb.AppendLine(",''");
            sb.AppendLine(",''");
            sb.AppendLine(",'');");
            
            
            
            sb.AppendLine("END;");
           


            return sb.ToString();
        }
        #endregion

        #region DICOM Files

        /// <summary>
        /// Pages through rows in the caller's state that have ids above LastID. With LastID 100 and
        /// PacketSize 50, it returns up to 50 rows from id 101 upward, and the caller passes the
        /// last id it received to fetch the next page.
        /// </summary>
        public DataTable GetDICOMFilesForMapping(object connection, string TableName, string IdField, string StateField, string RelPathField, string StorageRootField, int LastID, int NewState, int PacketSize)
        {
            SQLiteConnection conn = connection as SQLiteConnection;
            // With a storage root field, all columns are returned joined to their STORAGE_ROOTS
            // row; rows without a matching root are left out. Without one, only the id, state and
            // relative path columns come back.
            if (StorageRootField != "")
            {
                return GetTable(conn, TableName, @"SELECT " + TableName + @".*, STORAGE_ROOTS.* FROM " + TableName + " INNER JOIN STORAGE_ROOTS ON " + TableName + "." + StorageRootField + " = STORAGE_ROOTS.root_dir_id WHERE (" + IdField + "> " + LastID.ToString() + @") AND (" + StateField + " = " + NewState.ToString() + ") ORDER BY " + IdField + " LIMIT " + PacketSize.ToString());
            }
            else
            {
                return GetTable(conn, TableName, "SELECT " + IdField + "," + StateField + "," + RelPathField + " FROM " + TableName + " WHERE (" + IdField + "> " + LastID.ToString() + ") AND (" + StateField + " = " + NewState.ToString() + ") ORDER BY " + IdField + " LIMIT " + PacketSize.ToString());
            }
        }

        /// <summary>
        /// Same paging as GetDICOMFilesForMapping but with no state filter, and it always joins
        /// STORAGE_ROOTS.
        /// </summary>
        public DataTable GetDICOMFilesForImageExtracting(object connection, string TableName, string IdField, string RelPathField, string StorageRootField, int LastID, int PacketSize)
        {
            SQLiteConnection conn = connection as SQLiteConnection;
            return GetTable(conn, TableName, @"SELECT " + TableName + @".*, STORAGE_ROOTS.* FROM " + TableName + " INNER JOIN STORAGE_ROOTS ON " + TableName + "." + StorageRootField + " = STORAGE_ROOTS.root_dir_id WHERE (" + IdField + "> " + LastID.ToString() + ") ORDER BY " + IdField + " LIMIT " + PacketSize.ToString());
        }

        public DataTable GetDICOMFilesForChecking(object connection, string TableName, string StorageRootField, string StorageRootId, string CreationTimeField)
        {
            return null;
        }

        /// <summary>
        /// Runs on the caller's connection with no transaction attached.
        /// </summary>
        public void UpdateDICOMFileAfterMapping(object connection, string TableName, string IdField, string StateField, int FileID, int NewState)
        {
            SQLiteConnection conn = connection as SQLiteConnection;
            ExecuteQuery(conn, "UPDATE " + TableName + " set " + StateField + "=" + NewState.ToString() + " WHERE " + IdField + "=" + FileID.ToString(), false);
        }

       

        public string FixTableName(string inputTableName)
        {

            return inputTableName;
        }

        #endregion
    }
}
