/*
 * Gives MSSQLDBService ODBC connections: each GetGenericConnection call opens a new
 * OdbcConnection, and CloseConnection also releases the ODBC object pool.
 */
using System.Data.Odbc;
using System.Data.SqlClient;

namespace DAL
{
    public class MSSQLOdbcService : MSSQLDBService
    {
        public MSSQLOdbcService(string ConnString) : base (ConnString)
        {
        }

        public override object GetGenericConnection()
        {
            OdbcConnection conn = new OdbcConnection(_ConnectionString);
            conn.Open();
            return conn;
        }

        public override void CloseConnection()
        {
            base.CloseConnection();
            OdbcConnection.ReleaseObjectPool();
        }
    }
}
