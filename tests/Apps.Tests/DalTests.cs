/*
 * Exercises DAL.DBService end to end on SQLite, on MariaDB through ODBC and, for schema loading,
 * on the MySQL client provider. DalTestBase gives each test a fresh database from TestDb, loads
 * DBService's static state for it, and Dispose removes the database or file afterwards. The tests
 * cover schema metadata, configuration keys, the HL7_QUEUE lifecycle, storage roots and DICOM
 * applications, queueing triggers, the identity InsertRow returns inside a transaction, and binary
 * values passed as base64.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DAL;
using IHL7;
using Xunit;

/// <summary>
/// Opens DAL.DBService on a fresh SQLite file or a fresh MariaDB database (apps_dal_test) made
/// from the shipped schema.
/// </summary>
[Collection(TestDb.Collection)]
public abstract class DalTestBase : IDisposable
{
    /// <summary>
    /// Every MariaDB test shares this one database name; the shared test collection keeps these
    /// classes from running in parallel, so they never use it at the same time.
    /// </summary>
    protected const string MySqlDb = "apps_dal_test";
    protected string ConnStr;
    /// <summary>
    /// Set by Open so that Dispose knows which cleanup applies; it stays false if Open never ran.
    /// </summary>
    bool _UsedMySql;

    protected void Open(string Provider)
    {
        _UsedMySql = Provider != "SQLite";
        ConnStr = _UsedMySql ? TestDb.NewMySql(MySqlDb) : TestDb.NewSQLite();
        // DBService is used statically, so this load replaces whatever connection and schema the
        // previous test left behind.
        DBService.LoadCurrentDBService(ConnStr, Provider);
    }

    public void Dispose()
    {
        // MariaDB is dropped by name. For SQLite, the file path is the second piece after
        // splitting ConnStr on '=' and ';', so "Data Source=/tmp/a.db;..." gives "/tmp/a.db". A
        // null ConnStr means Open never ran, and nothing is deleted.
        if (_UsedMySql)
            TestDb.DropMySql(MySqlDb);
        else if (ConnStr != null)
            File.Delete(ConnStr.Split('=', ';')[1]);
    }

    /// <summary>
    /// Copies the rows into an array so that Assert.Single, Assert.Empty and LINQ can work on them.
    /// </summary>
    protected static DataRow[] Rows(DataTable dt)
    {
        return dt.Rows.Cast<DataRow>().ToArray();
    }
}

/// <summary>
/// The data layer's jobs, on SQLite and on MariaDB through ODBC
/// </summary>
public class DalTests : DalTestBase
{
    [Theory, InlineData("SQLite"), InlineData("MySQL_odbc"), InlineData("MySQL_client")]
    public void LoadsTablesColumnsKeysAndReadsAfterLoading(string Provider)
    {
        Open(Provider);
        // Loading a second time must not duplicate tables, columns or keys; the Assert.Single on
        // the foreign keys below would fail if it did.
        DBService.LoadCurrentDBService(ConnStr, Provider);   // a second load, as the programs do

        // Views are listed along with the tables; names are compared upper-cased so the case a
        // provider reports does not matter.
        Assert.Contains(DBService.AllTablesList, t => t.ToUpper() == "WORKLIST_VIEW");
        TableEntry request = DBService.FindTable("SERVICE_REQUEST");
        Assert.True(request.FindColumnByName("ID").IsIdentity);
        TableColumn accession = request.FindColumnByName("accession_number");
        Assert.False(accession.IsIdentity);
        // Type and length are read from the schema exactly as declared, here varchar(16).
        Assert.Equal("varchar", accession.ColumnType);
        Assert.Equal(16, accession.ColumnLength);
        ForeignKey fk = Assert.Single(request.FKList);
        Assert.Equal("patient_internal_id", fk.FK_field);
        Assert.Equal("N_PATIENT", fk.ParentTableName.ToUpper());
        Assert.Equal("id", fk.PK_field);
        // The lower-case name still finds the table, so FindTable does not depend on case.
        TableEntry roots = DBService.FindTable("storage_roots");
        Assert.False(roots.FindColumnByName("local_path").IsNullable);
        Assert.True(roots.FindColumnByName("net_path").IsNullable);
        Assert.True(DBService.IsStartPointValid("N_PATIENT", "ID"));

        // This is the value the shipped schema seeds for configuration id 1.
        Assert.Equal("\\DSRSVC", DBService.GetCONFIGURATIONValue("1", "root_dir"));
    }

    [Theory, InlineData("SQLite"), InlineData("MySQL_odbc")]
    public void ConfigurationKeysAreInsertedUpdatedAndDeleted(string Provider)
    {
        Open(Provider);
        DBService.InsertCONFIGURATIONValue("2", "port", "104", "listening port");
        DBService.InsertCONFIGURATIONValue("2", "dcm_last_id", "7", "mapper position");
        // Id 1 comes from the schema seed and id 2 from the inserts above; the list is sorted
        // because the order of the returned ids is not checked.
        Assert.Equal(new[] { "1", "2" }, DBService.GetCONFIGURATIONIds().OrderBy(i => i));

        DBService.UpdateCONFIGURATIONValue("2", "port", "11112", "DICOM port");
        DataRow port = Assert.Single(Rows(DBService.GetConfigurationValues("2")));   // _last_id keys are hidden
        Assert.Equal("11112", port["Value"].ToString());
        Assert.Equal("DICOM port", port["Description"].ToString());

        DBService.DeleteConfigurationKey("2", "port");
        // With the third argument true, a missing key returns the ***NotExists*** marker. Deleting
        // port leaves the other key of the same id in place.
        Assert.Equal("***NotExists***", DBService.GetCONFIGURATIONValue("2", "port", true));
        Assert.Equal("7", DBService.GetCONFIGURATIONValue("2", "dcm_last_id"));
    }

    [Theory, InlineData("SQLite"), InlineData("MySQL_odbc")]
    public void QueueTableIsMadeFilledReadAndUpdated(string Provider)
    {
        Open(Provider);
        // Creates HL7_QUEUE on the fresh database, so the validity check that follows passes.
        DBService.RepairQueueTable(ConnStr, Provider, "HL7_QUEUE");
        Assert.True(DBService.IsQueueTableValid(DBService.IfQueueTableExists(ConnStr, Provider, "HL7_QUEUE")));

        QueueRow row = new QueueRow { Status = MessageStatus.Ready, Event_type = "ADTA01", Start_table = "N_PATIENT", Start_field = "id", Start_value = 5, Data_type = "0", Last_error_message = "" };
        DBService.InsertQueueRow("HL7_QUEUE", row, "LAB", "NORTH");
        // With a retry limit of 3 and 60 seconds, a new Ready row is handed out at once.
        DataRow queued = Assert.Single(Rows(DBService.GetMessagesQueue("HL7_QUEUE", 3, 60)));
        // The event type is trimmed so that padding in the stored value does not fail the
        // comparison.
        Assert.Equal("ADTA01", queued["que_event_type"].ToString().Trim());
        Assert.Equal("5", queued["que_start_value"].ToString());
        Assert.Equal("LAB", queued["que_app_name"].ToString());

        // UpdateQueueRow finds the row by Id, so the key read back from the queue has to be set
        // first.
        row.Id = Convert.ToInt64(queued["que_id"]);
        row.Status = MessageStatus.Done;
        row.Retry_count = 1;
        row.Last_error_message = "sent";
        DBService.UpdateQueueRow("HL7_QUEUE", row);
        // A Done row is no longer handed out, but it stays in the table until DeleteQueueRow
        // removes it.
        Assert.Empty(Rows(DBService.GetMessagesQueue("HL7_QUEUE", 3, 60)));
        DataRow done = Assert.Single(Rows(DBService.GetAllDataFromTable("HL7_QUEUE")));
        Assert.Equal((int)MessageStatus.Done, Convert.ToInt32(done["que_status"]));
        Assert.Equal("sent", done["que_last_error_message"].ToString());

        DBService.DeleteQueueRow("HL7_QUEUE", row.Id);
        Assert.Empty(Rows(DBService.GetAllDataFromTable("HL7_QUEUE")));
    }

    [Theory, InlineData("SQLite"), InlineData("MySQL_odbc")]
    public void StorageRootsAndDicomApplicationsAreInsertedUpdatedAndDeleted(string Provider)
    {
        Open(Provider);
        DBService.InsertStorageRoot("/data/dicom");
        int rootId = Convert.ToInt32(Assert.Single(Rows(DBService.GetSTORAGE_ROOTS()))["root_dir_id"]);
        // Updating a root with a single path sets both local_path and net_path to it, as the two
        // assertions below show.
        DBService.UpdateStorageRoot(rootId, "/data/archive");
        DataRow root = Assert.Single(Rows(DBService.GetSTORAGE_ROOTS()));
        Assert.Equal("/data/archive", root["local_path"].ToString());
        Assert.Equal("/data/archive", root["net_path"].ToString());

        DBService.InsertDICOMApplication("CT room", "CT1", "127.0.0.1", "104", " ", rootId);
        int appId = Convert.ToInt32(Assert.Single(Rows(DBService.GetDICOMApplications()))["id"]);
        // Passing -1 as the root id leaves storage_root_id unchanged, which is why it still equals
        // rootId below.
        DBService.UpdateDICOMApplication(appId, "CT room 2", "CT2", "localhost", "11112", " ", -1);
        DataRow app = Assert.Single(Rows(DBService.GetDICOMApplications()));
        Assert.Equal("CT2", app["ae_title"].ToString());
        Assert.Equal("11112", app["port"].ToString());
        Assert.Equal(rootId, Convert.ToInt32(app["storage_root_id"]));

        // The application is deleted before the storage root that its storage_root_id refers to.
        DBService.DeleteDICOMApplication(appId);
        DBService.DeleteStorageRoot(rootId);
        Assert.Empty(Rows(DBService.GetDICOMApplications()));
        Assert.Empty(Rows(DBService.GetSTORAGE_ROOTS()));
    }

    [Theory, InlineData("SQLite"), InlineData("MySQL_odbc")]
    public void TriggerQueuesInsertedRowsUntilDropped(string Provider)
    {
        Open(Provider);
        DBService.RepairQueueTable(ConnStr, Provider, "HL7_QUEUE");
        // The trigger name is built from RZ_, the event, the table and the field, the same pieces
        // passed to GetCreateTriggerText.
        const string name = "RZ_ADTA01_N_PATIENT_id";
        DBService.CreateTrigger("N_PATIENT", name, DBService.GetCreateTriggerText(name, "ADTA01", "N_PATIENT", "id", ""));
        Assert.Contains(DBService.FindTriggersByTable("N_PATIENT"), t => t.TriggerName == name);
        // After a reload, the trigger has to be found again from the database itself, not only
        // from the list kept in memory.
        DBService.LoadCurrentDBService(ConnStr, Provider);
        Assert.Contains(DBService.FindTriggersByTable("N_PATIENT"), t => t.TriggerName == name);

        // This insert fires the trigger, which adds one Ready ADTA01 row to HL7_QUEUE.
        DBService.ExecuteQuery("INSERT INTO N_PATIENT (patient_name) VALUES ('Doe^John')", false);
        DataRow queued = Assert.Single(Rows(DBService.GetAllDataFromTable("HL7_QUEUE")));
        Assert.Equal("ADTA01", queued["que_event_type"].ToString().Trim());
        Assert.Equal((int)MessageStatus.Ready, Convert.ToInt32(queued["que_status"]));

        DBService.DropTrigger("N_PATIENT", name);
        Assert.Empty(DBService.FindTriggersByTable("N_PATIENT"));
        DBService.ExecuteQuery("INSERT INTO N_PATIENT (patient_name) VALUES ('Roe^Jane')", false);
        // There is still only one row, so the insert made after DropTrigger queued nothing.
        Assert.Single(Rows(DBService.GetAllDataFromTable("HL7_QUEUE")));
    }

    [Theory, InlineData("SQLite"), InlineData("MySQL_odbc")]
    public void InsertRowReturnsTheNewIdentity(string Provider)
    {
        Open(Provider);
        List<TableColumn> columns = DBService.FindTable("N_PATIENT").ColumnsList;
        string sql = "";
        DBService.StartTransaction();   // as the mapping inserts a message
        // Every column except patient_name gets an empty literal; even with the identity column in
        // the list, InsertRow returns the new id.
        object first = DBService.InsertRow("N_PATIENT", true, columns, columns.Select(c => c.ColumnName == "patient_name" ? "'Doe^John'" : "''").ToList(), true, false, ref sql);
        Assert.Empty(Rows(DBService.GetAllDataFromTable("STORAGE_ROOTS")));   // a read outside the transaction
        object second = DBService.InsertRow("N_PATIENT", true, columns, columns.Select(c => c.ColumnName == "patient_name" ? "'Roe^Jane'" : "''").ToList(), true, false, ref sql);
        DBService.CommitTransaction();

        // sql is passed by ref and holds the text of the last INSERT.
        Assert.StartsWith("INSERT INTO N_PATIENT", sql);
        // A fresh table gives consecutive identities, for example 1 and then 2.
        Assert.Equal(Convert.ToInt64(first) + 1, Convert.ToInt64(second));
        // After the commit, the second row is read back by the id that InsertRow returned.
        Assert.Equal("Roe^Jane", DBService.GetOneDataRow("N_PATIENT", "id", second.ToString())["patient_name"].ToString());
    }

    [Theory, InlineData("SQLite", "integer PRIMARY KEY AUTOINCREMENT, data BLOB"), InlineData("MySQL_odbc", "int AUTO_INCREMENT PRIMARY KEY, data varbinary(16)")]
    public void InsertRowStoresBinaryValuesByteForByte(string Provider, string Columns)
    {
        Open(Provider);
        // The table is created outside the schema, so DBService must reload before FindTable knows
        // it.
        DBService.ExecuteQuery("CREATE TABLE DCM_DATA (id " + Columns + ")", false);
        DBService.LoadCurrentDBService(ConnStr, Provider);
        List<TableColumn> columns = DBService.FindTable("DCM_DATA").ColumnsList;
        byte[] bytes = { 0x00, 0xFF, 0x27, 0x80, 0x41 };
        string sql = "";
        // The value goes in as base64 text and must come back from the BLOB or varbinary column as
        // the same five bytes.
        object id = DBService.InsertRow("DCM_DATA", true, columns, columns.Select(c => c.ColumnName == "data" ? Convert.ToBase64String(bytes) : "").ToList(), false, false, ref sql);
        Assert.Equal(bytes, (byte[])DBService.GetOneDataRow("DCM_DATA", "id", id.ToString())["data"]);
    }
}
