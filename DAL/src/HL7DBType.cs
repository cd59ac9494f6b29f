/*
 * Assigns fixed numeric codes to the three supported database engines.
 */
using System.Data.SqlClient;
using IHL7;
namespace DAL
{
    public enum HL7DBType
    {
        MSSQL = 1, MySQL = 2, SQLite = 3,
    }
}
