/*
 * Provides the ODBC connection, adapter and close methods that the MySQL base class calls. Every
 * GetGenericConnection call opens a new OdbcConnection, which the base closes and disposes after
 * each read or write.
 */
using System.Data.Common;
using System.Data.Odbc;
namespace DAL
{
    /// <summary>
    /// MySQL implementation of IDBService based on ODBC
    /// </summary>
    /// 
    public class MySQLODBCService : MySQLDBService
    {
        public MySQLODBCService(string ConnectionString):base(ConnectionString)
        {

        }
        /// <summary>
        /// Returned already open. The base constructor also calls this to open its long-lived
        /// connection.
        /// </summary>
        public override object GetGenericConnection()
        {
            OdbcConnection conn = new OdbcConnection(_ConnectionString);
            conn.Open();
            return conn;
        }
        public override void CloseGenericConnection(object Connection)
        {
            (Connection as OdbcConnection).Close();
        }
        public override DbDataAdapter CreateDataAdapter(string SQLtxt, DbConnection conn)
        {
            return new OdbcDataAdapter(SQLtxt, conn as OdbcConnection);
        }
        /// <summary>
        /// Closes the long-lived connection and lets the ODBC driver-manager environment handles be
        /// released once the last connection is gone.
        /// </summary>
        public override void CloseConnection()
        {
            _connection.Close();
            OdbcConnection.ReleaseObjectPool();
        }
    }
}
