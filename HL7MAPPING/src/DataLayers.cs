using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SqlClient;

namespace HL7MAPPING
{
    /// <summary>
    /// One shared connection and at most one transaction, for programs that write their own SQL
    /// (the worklist viewer). Every command it makes joins the open transaction.
    /// </summary>
    public abstract class DataLayer<TConnection, TCommand> where TConnection : DbConnection, new() where TCommand : DbCommand, new()
    {
        private static TConnection _connection;
        private static string _openedWith, _connectionString;
        private static DbTransaction _transaction;

        /// <summary>
        /// The database that GetTable, GetOneDataRow, GetDataRowsSet and StartTransaction use; while
        /// it is unset they use the connection last opened
        /// </summary>
        public static string ConnectionString
        {
            set { _connectionString = value; }
        }

        /// <summary>
        /// The shared connection, open on this database (opened anew when the database changes)
        /// </summary>
        public static TConnection OpenSQLConnection(string ConnectionString)
        {
            if (_connection == null || _openedWith != ConnectionString || _connection.State != ConnectionState.Open)
            {
                if (_connection != null)
                    _connection.Dispose();
                _connection = new TConnection { ConnectionString = ConnectionString };
                _openedWith = ConnectionString;
                _transaction = null;
                _connection.Open();
            }
            return _connection;
        }

        /// <summary>
        /// Begins the transaction; returns a command bound to it and its connection
        /// </summary>
        public static TCommand StartTransaction()
        {
            TConnection conn = OpenSQLConnection(_connectionString ?? _openedWith);
            _transaction = conn.BeginTransaction();
            return new TCommand { Connection = conn, Transaction = _transaction };
        }

        public static void CommitTransaction()
        {
            _transaction.Commit();
            _transaction = null;
        }

        public static void RollbackTransaction()
        {
            _transaction.Rollback();
            _transaction = null;
        }

        /// <summary>
        /// The rows of a query, in a table of this name; throws on error
        /// </summary>
        public static DataTable GetTable(string TableName, string SQLText, string Value = null)
        {
            TCommand cmd = new TCommand { Connection = OpenSQLConnection(_connectionString ?? _openedWith), Transaction = _transaction };
            cmd.CommandText = SQLText;
            if (Value != null)
            {
                DbParameter p = cmd.CreateParameter();
                p.ParameterName = "@p";
                p.Value = Value;
                cmd.Parameters.Add(p);
            }
            DataTable table = new DataTable(TableName);
            using (DbDataReader reader = cmd.ExecuteReader())
                table.Load(reader);
            return table;
        }

        /// <summary>
        /// The first row of the table whose field has the value, or null
        /// </summary>
        public static DataRow GetOneDataRow(string TableName, string WhereField, string WhereValue)
        {
            DataRowCollection rows = GetDataRowsSet(TableName, WhereField, WhereValue);
            return rows.Count > 0 ? rows[0] : null;
        }

        /// <summary>
        /// The rows of the table whose field has the value (none is an empty collection)
        /// </summary>
        public static DataRowCollection GetDataRowsSet(string TableName, string WhereField, string WhereValue)
        {
            string marker = new TCommand() is OdbcCommand ? "?" : "@p";
            return GetTable(TableName, "SELECT * FROM " + TableName + " WHERE " + WhereField + " = " + marker, WhereValue).Rows;
        }
    }

    /// <summary>
    /// The data layer on SQL Server through SqlClient
    /// </summary>
    public class SQLDataLayer : DataLayer<SqlConnection, SqlCommand>
    {
    }

    /// <summary>
    /// The data layer through ODBC
    /// </summary>
    public class ODBCDataLayer : DataLayer<OdbcConnection, OdbcCommand>
    {
    }
}
