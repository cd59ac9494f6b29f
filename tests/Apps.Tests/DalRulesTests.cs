/*
 * Checks two data-layer rules on each provider. The first is that an INSERT leaving a NOT NULL
 * column without a value raises HL7DBNULLException naming the table and column. The second is
 * which HL7_QUEUE rows GetMessagesQueue hands out, given each row's retry count and age. Each
 * theory calls Open from DalTestBase first to load DBService on a fresh database; the MSSQL case
 * only parses an error text and needs no database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DAL;
using IHL7;
using Xunit;

/// <summary>
/// The rules the data layer's jobs rest on: which NOT NULL column an insert missed, and which
/// queue rows are due
/// </summary>
public class DalRulesTests : DalTestBase
{
    [Theory, InlineData("SQLite"), InlineData("MySQL_odbc")]
    public void InsertRowNamesTheNotNullColumnItMissed(string Provider)
    {
        Open(Provider);
        List<TableColumn> columns = DBService.FindTable("STORAGE_ROOTS").ColumnsList;
        // Every column gets an empty literal except net_path and online_status; the assertions
        // below show that InsertRow treats the empty local_path as a missing value for a NOT NULL
        // column.
        List<string> values = columns.Select(c => c.ColumnName == "net_path" ? "'/data'" : c.ColumnName == "online_status" ? "1" : "''").ToList();
        string sql = "";
        DBService.StartTransaction();   // as the mapping inserts a message
        HL7DBNULLException ex = Assert.Throws<HL7DBNULLException>(() => DBService.InsertRow("STORAGE_ROOTS", true, columns, values, true, false, ref sql));
        DBService.RollbackTransaction();
        Assert.Equal("STORAGE_ROOTS", ex.FailedTable);
        // The name is compared after Trim, so padding around it does not fail the check.
        Assert.Equal("local_path", ex.FailedColumn.Trim());
    }

    [Fact]
    public void MSSQLNullErrorNamesTheColumn()
    {
        // The column is taken from the quoted name in the lower-cased server message, while the
        // table comes from the third argument.
        string message = "cannot insert the value null into column 'ae_title', table 'dicom.dbo.dicom_applications'; column does not allow nulls. insert fails.";
        Assert.Equal("ae_title", new HL7DBNULLException(message, HL7DBType.MSSQL, "DICOM_APPLICATIONS").FailedColumn);
    }

    [Theory, InlineData("SQLite", "datetime('now','localtime','-{0} seconds')"), InlineData("MySQL_odbc", "NOW() - INTERVAL {0} SECOND")]
    public void QueueGivesNewRowsAndFailedRowsDueForRetry(string Provider, string SecondsAgo)
    {
        Open(Provider);
        DBService.RepairQueueTable(ConnStr, Provider, "HL7_QUEUE");
        for (int i = 1; i <= 4; i++)
            DBService.InsertQueueRow("HL7_QUEUE", new QueueRow { Status = MessageStatus.Ready, Event_type = "ADTA01", Start_table = "N_PATIENT", Start_field = "id", Start_value = i, Data_type = "0", Last_error_message = "" }, "LAB", "NORTH");
        // 1 is new; 2 failed a minute ago, 3 failed too often, 4 failed two hours ago
        int[] retries = { 0, 1, 3, 1 };
        // Both arrays are indexed by start value minus one. With a retry limit of 3 and 3600
        // seconds: row 2 failed 60 s ago, too recently; row 3 has 3 retries, reaching the limit;
        // row 4 failed 7200 s ago with 1 retry. Only rows 1 and 4 are due.
        int[] ago = { 0, 60, 7200, 7200 };
        foreach (var row in Rows(DBService.GetAllDataFromTable("HL7_QUEUE")))
        {
            int i = Convert.ToInt32(row["que_start_value"]) - 1;
            // Row 1 stays Ready and untouched, so it stands for a new message.
            if (i == 0) continue;
            DBService.UpdateQueueRow("HL7_QUEUE", new QueueRow { Id = Convert.ToInt64(row["que_id"]), Status = MessageStatus.Failed, Retry_count = retries[i], Last_error_message = "no ACK" });
            // The age is set by a second statement in each provider's date syntax; for SQLite, row
            // 2 gets datetime('now','localtime','-60 seconds').
            DBService.ExecuteQuery("UPDATE HL7_QUEUE SET que_update_date = " + string.Format(SecondsAgo, ago[i]) + " WHERE que_id = " + row["que_id"], false);
        }

        IEnumerable<int> due = Rows(DBService.GetMessagesQueue("HL7_QUEUE", 3, 3600)).Select(r => Convert.ToInt32(r["que_start_value"]));
        Assert.Equal(new[] { 1, 4 }, due);
    }
}
