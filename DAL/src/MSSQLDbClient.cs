/*
 * Gives MSSQLDBService SqlClient connections: each GetGenericConnection call opens a new
 * SqlConnection, and CloseConnection also clears the long-lived connection's pool.
 */
using System.Data.Odbc;
using System.Data.SqlClient;

namespace DAL
{
    public class MSSQLDbClient : MSSQLDBService
    {
        public MSSQLDbClient(string ConnString) : base (ConnString)
        {
        }

        public override object GetGenericConnection()
        {
            SqlConnection conn = new SqlConnection(_ConnectionString);
            conn.Open();
            return conn;
        }

        public override void CloseConnection()
        {
            base.CloseConnection();
            SqlConnection.ClearPool(this._connection as SqlConnection);
        }
    }
}
