/*
 * Tests HL7MAPPING's HL7Rules, which turns the XML of a parsed message or DICOM object into
 * database rows through MsgRule entries and builds messages back from rows. Open loads DBService
 * on a new SQLite file or MariaDB database, then reads the shipped rules file and selects one
 * direction and event. Tests needing narrow behaviour use RulesOf instead, a hand-made rule list
 * whose tables are registered with AddTable. Map parses text with HL7Library and passes its XML to
 * ProceedMessage, while Build drives BuildMessage from one row. The class shares an xUnit
 * collection, so it runs serially with others using DBService's statically loaded service, and
 * Dispose removes whichever database a test made.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DAL;
using HL7Library;
using HL7MAPPING;
using IHL7;
using Xunit;

/// <summary>
/// HL7MAPPING: the shipped rules file, mapping messages into rows and rows into messages, on a
/// fresh SQLite copy of the DICOM server's schema and on MariaDB (databases apps_map_*).
/// </summary>
[Collection(TestDb.Collection)]
public class HL7MappingTests : IDisposable
{
    static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

    const string Adt = "MSH|^~\\&|SENDAPP|SENDFAC|RECVAPP|RECVFAC|20240101120000||ADT^A01|MSG00001|P|2.5.1\r"
        + "EVN|A01|20240101120000\r"
        + "PID|1||12345^^^HOSP&1.2.3&ISO^MR||O'Brien^John||19800215|M|||Main St 1^^Springfield~Second St^^Shelbyville||555-1234~555-9999||||||\r"
        + "PV1|1|I|W1^101^1||||1234^House^Greg|5678^Wilson^James||MED|||||||||V100^^^HOSP\r";

    /// <summary>
    /// Set only when a MariaDB database was created; _connStr is set by Open for either kind.
    /// </summary>
    string _mysql;
    string _connStr;

    public void Dispose()
    {
        // _mysql is checked first because Open also fills _connStr for MariaDB; for SQLite the
        // file path is the second piece of the connection string split on '=' and ';'.
        if (_mysql != null)
            TestDb.DropMySql(_mysql);
        else if (_connStr != null)
            File.Delete(_connStr.Split('=', ';')[1]);
    }

    string NewMySql()
    {
        // The name is recorded before the database is made, so Dispose can drop it; it is
        // "apps_map_" plus the first 8 hex digits of a new GUID.
        return TestDb.NewMySql(_mysql = "apps_map_" + Guid.NewGuid().ToString("N").Substring(0, 8));
    }

    /// <summary>
    /// Loads DBService on a new database and returns rules of the shipped file (event ADTA01)
    /// </summary>
    HL7Rules Open(string db, RulesDirection dir = RulesDirection.Inbound)
    {
        if (db == "sqlite")
            DBService.LoadCurrentDBService(_connStr = TestDb.NewSQLite(), "SQLite");
        else
            DBService.LoadCurrentDBService(_connStr = NewMySql(), "MySQL_odbc");
        HL7Rules rules = new HL7Rules(_connStr);
        string err = "";
        // Problems loading the file are reported through err; "" means the file loaded.
        rules.ReloadRulesFromXML(Folder + "built_in_mapping.HL7KIT", ref err);
        Assert.Equal("", err);
        // Selects from the loaded XML only the rules of this direction and event.
        rules.ReadRulesFromLoadedXML(dir, "ADTA01");
        return rules;
    }

    static IMessage NewMessage()
    {
        return FlavorFactory.CreateFlavor(Folder, ".251", "\r").CreateMessage();
    }

    static bool Map(HL7Rules rules, string text, bool testMode, bool insertNULLs, out HL7ToDBErrorInfo info)
    {
        IMessage msg = NewMessage();
        msg.Read(text);
        info = new HL7ToDBErrorInfo(false);
        // The type has its carets removed, so "ADT^A01" becomes "ADTA01", the event key the rules
        // use; the flag after the separator is false here and true in the DICOM test.
        return rules.ProceedMessage(msg.WriteXML(), testMode, text, msg.GetMessageType().Replace("^", ""), "\r", false, insertNULLs, false, ref info);
    }

    static DataRow[] Rows(string table)
    {
        // Sorting by id makes index 0 the first row inserted.
        return DBService.GetAllDataFromTable(table).Select("", "id");
    }

    static HL7Rules RulesOf(params MsgRule[] rules)
    {
        HL7Rules result = new HL7Rules("");
        result.Rules.AddRange(rules);
        // The "**CONSTANT**" marker is not registered as a table.
        foreach (MsgRule r in rules.Where(r => r.TableName != "**CONSTANT**"))
            result.AddTable(r.TableName);
        return result;
    }

    static MsgRule Rule(string segment, int seq, int rep, int comp, int sub, string table, string field, string alias = "")
    {
        // Rule takes repetition before component, but MsgRule's constructor takes component first,
        // so the two are swapped here; the field name is made up, as in "F11".
        return new MsgRule(alias, segment, "F" + seq, seq, comp, rep, sub, table, field, "ADTA01", "");
    }

    /// <summary>
    /// Builds an ORM^O01 from the table's row of this id; its segments but MSH, without trailing separators
    /// </summary>
    static string Build(HL7Rules rules, string table, long id)
    {
        // BuildMessage starts from the row of StartTable whose StartField equals the given id.
        rules.StartTable = table;
        rules.StartField = "id";
        string text = "";
        HL7ToDBErrorInfo info = new HL7ToDBErrorInfo(false);
        // Gives MSH-3 "MAPPER" and MSH-10 "CTRL1", as checked by the outbound ADT test.
        ExecuteConfiguration conf = new ExecuteConfiguration("^~\\&", "MAPPER", "FAC", "RECV", "RFAC", "", "ORMO01", "CTRL1", "P", "2.5.1", "", "");
        Assert.True(rules.BuildMessage(id, NewMessage().WriteMessageStructureToXML("ORMO01"), "\r", false, ref text, conf, ref info), info.ErrorToDisplay);
        // Drops MSH and empty pieces and trims trailing '|', so expected texts need no trailing
        // empty fields.
        return string.Join("\r", text.Split('\r').Where(seg => seg != "" && !seg.StartsWith("MSH")).Select(seg => seg.TrimEnd('|')));
    }

    [Theory]
    [InlineData("sqlite")]
    [InlineData("mysql")]
    public void MapsAnAdtA01IntoRowsRollsBackInTestModeAndReportsANotNullColumn(string db)
    {
        HL7Rules rules = Open(db);
        HL7ToDBErrorInfo info;
        // In test mode the mapping succeeds but no row remains afterwards.
        Assert.True(Map(rules, Adt, true, false, out info), info.ErrorToDisplay);
        Assert.Empty(Rows("N_PATIENT"));

        Assert.True(Map(rules, Adt, false, false, out info), info.ErrorToDisplay);
        DataRow patient = Rows("N_PATIENT").Single();
        // The shipped rules take only the first repetition of PID-11 and PID-13 and the first
        // component of PID-3.
        Assert.Equal("12345|O'Brien^John|M|Main St 1|555-1234", string.Join("|", patient["patient_id"], patient["patient_name"], patient["sex"], patient["address"], patient["phone_number"]));
        Assert.Equal(new DateTime(1980, 2, 15), Convert.ToDateTime(patient["birth_date"]));
        DataRow request = Rows("SERVICE_REQUEST").Single();
        // The child row's key is filled with the id of the patient row inserted from the same
        // message.
        Assert.Equal(Convert.ToInt64(patient["id"]), Convert.ToInt64(request["patient_internal_id"]));
        Assert.Equal("1234^House^Greg|5678^Wilson^James|MED|V100", string.Join("|", request["requesting_physician"], request["referring_physicians_names"], request["requesting_service"], request["accession_number"]));

        // PID-19 is empty, and STORAGE_ROOTS.local_path is NOT NULL
        rules.AddTable("STORAGE_ROOTS");
        // Sends the empty PID-19 into a NOT NULL column, and the next map passes insertNULLs as
        // true.
        rules.Rules.Add(new MsgRule("", "PID", "SSNNumberPatient", 19, 0, 0, 0, "STORAGE_ROOTS", "local_path", "ADTA01", ""));
        Assert.False(Map(rules, Adt, false, true, out info));
        Assert.Contains("PID-19(SSNNumberPatient) must have a value", info.ErrorToDisplay);
        Assert.Contains("storage_roots.local_path can not be null", info.ErrorToDisplay.ToLower());
        Assert.Contains("INSERT INTO STORAGE_ROOTS", info.SQLText.ToUpper());
        // Still one patient row: the failed message left no rows behind.
        Assert.Single(Rows("N_PATIENT"));
    }

    [Theory]
    [InlineData("sqlite")]
    [InlineData("mysql")]
    public void BuildsAnAdtA01FromAPatientRowAndItsServiceRequest(string db)
    {
        HL7Rules rules = Open(db, RulesDirection.Outbound);
        DBService.ExecuteQuery("INSERT INTO N_PATIENT (patient_name, patient_id, birth_date, sex, address) VALUES ('Doe^Jane', 'P7', '1975-06-30 00:00:00', 'F', 'Elm St 5')", false);
        // The SELECT ties the request to the one patient row just inserted.
        DBService.ExecuteQuery("INSERT INTO SERVICE_REQUEST (referring_physicians_names, requesting_service, patient_internal_id) SELECT 'Wilson^James', 'MED', id FROM N_PATIENT", false);
        long id = Convert.ToInt64(Rows("N_PATIENT")[0]["id"]);

        string text = "";
        HL7ToDBErrorInfo info = new HL7ToDBErrorInfo(false);
        ExecuteConfiguration conf = new ExecuteConfiguration("^~\\&", "MAPPER", "FAC", "RECV", "RFAC", "", "ADTA01", "CTRL1", "P", "2.5.1", "", "");
        Assert.True(rules.BuildMessage(id, NewMessage().WriteMessageStructureToXML("ADTA01"), "\r", false, ref text, conf, ref info), info.ErrorToDisplay);

        IMessage msg = NewMessage();
        msg.Read(text);
        Assert.Equal("ADT^A01", msg.GetMessageType());
        Assert.Equal("MSH", msg.ReadFirstSegm());
        Assert.Equal("MAPPER|CTRL1", msg.ReadFieldValue(3) + "|" + msg.ReadFieldValue(10));
        Assert.Equal("EVN", msg.ReadNextSegment());
        Assert.Equal("A01", msg.ReadFieldValue(1));
        Assert.Equal("PID", msg.ReadNextSegment());
        // The date column comes out as a TS value with milliseconds, "19750630000000.000", and
        // PID-1 is 1.
        Assert.Equal("1|P7|Doe^Jane|19750630000000.000|F|Elm St 5", string.Join("|", new[] { 1, 3, 5, 7, 8, 11 }.Select(msg.ReadFieldValue)));
        Assert.Equal("PV1", msg.ReadNextSegment());
        // PV1-2 "O" comes from the rules, not from any inserted column.
        Assert.Equal("O|Wilson^James|MED", string.Join("|", new[] { 2, 8, 10 }.Select(msg.ReadFieldValue)));
    }

    [Fact]
    public void EditedRulesAreSavedToAFileAndReadBackTheSame()
    {
        HL7Rules rules = Open("sqlite");
        rules.DeleteRule(rules.Rules.First(r => r.TableField == "ssn"));
        // Repetition 1, component 4, subcomponent 2, with a comment, to check that every MsgRule
        // member survives the round trip.
        rules.Rules.Add(new MsgRule("", "PID", "PatientIdentifierList", 3, 4, 1, 2, "N_PATIENT", "ssn", "ADTA01", "assigning authority id"));
        rules.ACKMappingRules.Add(new MsgRule("", "MSA", "TextMessage", 3, 0, 0, 0, "N_PATIENT", "address", "ADTA01", ""));
        rules.Response = "ACKA01";
        rules.OpenedFiles.Add(new OpenedMessageFile("/tmp/a01.hl7", true));
        // Writes the edited rules, ACK rules, response and opened files into the loaded XML;
        // SaveToFile then writes only what is stored there.
        rules.SaveRulesToLoadedXML(RulesDirection.Inbound, "ADTA01", true);
        string path = Path.GetTempFileName();
        rules.SaveToFile(path);

        HL7Rules again = new HL7Rules(_connStr);
        string err = "";
        again.ReloadRulesFromXML(path, ref err);
        again.ReadRulesFromLoadedXML(RulesDirection.Inbound, "ADTA01");
        Func<MsgRule, string> text = r => string.Join("|", r.Alias, r.Segment, r.MessageField, r.SequenceNum, r.Component, r.Repetition, r.SubComponent, r.TableName, r.TableField, r.EventType, r.Comment);
        // Compares every member of each rule in list order.
        Assert.Equal(rules.Rules.Select(text), again.Rules.Select(text));
        Assert.Equal(rules.ACKMappingRules.Select(text), again.ACKMappingRules.Select(text));
        Assert.Equal("ACKA01|/tmp/a01.hl7|True", again.Response + "|" + again.OpenedFiles[0].PathToFile + "|" + again.OpenedFiles[0].IsActive);
        Assert.Equal(new[] { "N_PATIENT", "SERVICE_REQUEST" }, again.UsedTablesNames);
        // Events are listed in the order the file holds them.
        Assert.Equal(new[] { "CT", "ADTA01" }, again.Events);
        Assert.Equal("ADTA01", again.FindFirstEventTypeInLoadedXML(RulesDirection.Outbound));
        File.Delete(path);
    }

    [Fact]
    public void TheOdbcDataLayerCommitsAndRollsBackATransactionOfTwoInserts()
    {
        string conn = NewMySql();
        ODBCDataLayer.OpenSQLConnection(conn);
        // Both calls are made: the first opens a connection, and later calls read the static
        // ConnectionString.
        ODBCDataLayer.ConnectionString = conn;
        foreach (string name in new[] { "A", "B" })
        {
            // Each pass opens its own transaction and uses the returned command for both inserts.
            System.Data.Odbc.OdbcCommand cmd = ODBCDataLayer.StartTransaction();
            cmd.CommandText = "INSERT INTO N_PATIENT (patient_name) VALUES ('" + name + "')";
            cmd.ExecuteNonQuery();
            // LAST_INSERT_ID() ties the request to the patient inserted just before on the same
            // connection.
            cmd.CommandText = "INSERT INTO SERVICE_REQUEST (requesting_service, patient_internal_id) VALUES ('" + name + "', LAST_INSERT_ID())";
            cmd.ExecuteNonQuery();
            // The row is visible inside the transaction before it is committed or rolled back.
            Assert.Single(ODBCDataLayer.GetDataRowsSet("SERVICE_REQUEST", "requesting_service", name).Cast<DataRow>());
            if (name == "A")
                ODBCDataLayer.CommitTransaction();
            else
                ODBCDataLayer.RollbackTransaction();
        }
        DataRow a = ODBCDataLayer.GetOneDataRow("N_PATIENT", "patient_name", "A");
        Assert.Equal(a["id"].ToString(), ODBCDataLayer.GetTable("SR", "SELECT * FROM SERVICE_REQUEST").Rows.Cast<DataRow>().Single()["patient_internal_id"].ToString());
        // A missing row gives null rather than an exception.
        Assert.Null(ODBCDataLayer.GetOneDataRow("N_PATIENT", "patient_name", "B"));
        Assert.Empty(ODBCDataLayer.GetDataRowsSet("SERVICE_REQUEST", "requesting_service", "B").Cast<DataRow>());
        // A query on an unknown table throws.
        Assert.ThrowsAny<Exception>(() => ODBCDataLayer.GetTable("X", "SELECT * FROM NO_SUCH_TABLE"));
    }

    [Fact]
    public void RepetitionsComponentsSubcomponentsConstantsAndTheWholeMessageRulesPickTheirPart()
    {
        Open("sqlite");
        // RulesOf passes repetition before component, so PID-11 repetition 2 component 3 is
        // "Shelbyville", and PID-3 component 4 subcomponent 2 of "HOSP&1.2.3&ISO" is "1.2.3".
        HL7Rules rules = RulesOf(
            Rule("PID", 11, 2, 3, 0, "N_PATIENT", "address"),
            Rule("PID", 13, 2, 0, 0, "N_PATIENT", "phone_number"),
            Rule("PID", 3, 0, 4, 2, "N_PATIENT", "ssn"),
            Rule("PID", 5, 0, 2, 0, "N_PATIENT", "patient_name"),
            Rule("PID", 8, 0, 0, 0, "**CONSTANT**", "X"),
            Rule("PID", 8, 0, 0, 0, "N_PATIENT", "sex"),
            Rule("", 0, 0, 0, 0, "N_PATIENT", "patient_id"));
        HL7ToDBErrorInfo info;
        Assert.True(Map(rules, Adt, false, false, out info), info.ErrorToDisplay);
        DataRow p = Rows("N_PATIENT").Single();
        // Repetition 0 reads the first repetition, and the constant rule on PID-8 doesn't keep "M"
        // out of sex.
        Assert.Equal("Shelbyville|555-9999|1.2.3|John|M", string.Join("|", p["address"], p["phone_number"], p["ssn"], p["patient_name"], p["sex"]));
        Assert.Equal(Adt, p["patient_id"]);
    }

    [Fact]
    public void ParentAndChildKeys()
    {
        Open("sqlite");
        HL7ToDBErrorInfo info;
        // a child whose parent is not mapped has no key and is left out
        Assert.True(Map(RulesOf(Rule("PV1", 10, 0, 0, 0, "SERVICE_REQUEST", "requesting_service")), Adt, false, false, out info), info.ErrorToDisplay);
        // The child row is left out without an error.
        Assert.Empty(Rows("SERVICE_REQUEST"));

        // a key taken from the message while its parent is mapped names no parent row
        HL7Rules rules = RulesOf(Rule("PID", 5, 0, 0, 0, "N_PATIENT", "patient_name"), Rule("PV1", 1, 0, 0, 0, "SERVICE_REQUEST", "patient_internal_id"));
        // Filling the foreign key from PV1-1 fails the message, and the patient row is not kept.
        Assert.False(Map(rules, Adt, false, false, out info));
        Assert.Contains("Foreign key field 'patient_internal_id' in the table 'SERVICE_REQUEST' can not be filled", info.ErrorToDisplay);
        Assert.Empty(Rows("N_PATIENT"));

        // a table keyed to itself (before its child), and two tables keyed to each other, still order and map
        DBService.ExecuteQuery("CREATE TABLE T_NODE (id INTEGER PRIMARY KEY AUTOINCREMENT, name varchar(64), parent_id int REFERENCES T_NODE(id))", false);
        DBService.ExecuteQuery("CREATE TABLE T_LEAF (id INTEGER PRIMARY KEY AUTOINCREMENT, name varchar(64), node_id int REFERENCES T_NODE(id))", false);
        DBService.ExecuteQuery("CREATE TABLE T_A (id INTEGER PRIMARY KEY AUTOINCREMENT, name varchar(64), b_id int REFERENCES T_B(id))", false);
        DBService.ExecuteQuery("CREATE TABLE T_B (id INTEGER PRIMARY KEY AUTOINCREMENT, name varchar(64), a_id int REFERENCES T_A(id))", false);
        // Reloaded after the CREATE TABLE statements so the new tables and their keys are known.
        DBService.LoadCurrentDBService(_connStr, "SQLite");
        // T_LEAF's rule comes before T_NODE's, so insert order must follow the keys, not the rule
        // list.
        foreach (HL7Rules keyed in new[] { RulesOf(Rule("PV1", 10, 0, 0, 0, "T_LEAF", "name"), Rule("PID", 5, 0, 0, 0, "T_NODE", "name")),
            RulesOf(Rule("PID", 5, 0, 0, 0, "T_A", "name"), Rule("PV1", 10, 0, 0, 0, "T_B", "name")) })
        {
            // Run on a task with a 20 second limit, so a table ordering that never ends fails the
            // test instead of hanging it.
            System.Threading.Tasks.Task<bool> map = System.Threading.Tasks.Task.Run(() => Map(keyed, Adt, false, false, out info));
            Assert.True(map.Wait(20000), "the tables were never ordered");
            Assert.True(map.Result, info.ErrorToDisplay);
        }
        DataRow node = Rows("T_NODE").Single();
        // The leaf's node_id holds the id of the node inserted from the same message.
        Assert.Equal("O'Brien^John|" + node["id"], node["name"] + "|" + Rows("T_LEAF").Single()["node_id"]);
        Assert.Equal("O'Brien^John|MED", Rows("T_A").Single()["name"] + "|" + Rows("T_B").Single()["name"]);
    }

    [Fact]
    public void EveryRowOfAChildTableGetsItsOwnSegmentUnderItsGroup()
    {
        Open("sqlite");
        DBService.ExecuteQuery("INSERT INTO N_PATIENT (patient_name) VALUES ('Doe^Jane')", false);
        // Both requests point to patient 1, the first id in the fresh SQLite table.
        DBService.ExecuteQuery("INSERT INTO SERVICE_REQUEST (requesting_physician, requesting_service, patient_internal_id) VALUES ('House', 'MED', 1), ('Wilson', 'SUR', 1)", false);
        // a field composed of two columns, for each of two rows
        HL7Rules rules = RulesOf(Rule("ORC", 12, 0, 1, 0, "SERVICE_REQUEST", "requesting_physician", "ORDER"),
            Rule("ORC", 12, 0, 2, 0, "SERVICE_REQUEST", "requesting_service", "ORDER"), Rule("PID", 5, 0, 0, 0, "N_PATIENT", "patient_name", "PATIENT"));
        // One ORC per SERVICE_REQUEST row, in id order, after the patient's PID.
        Assert.Equal("PID|||||Doe^Jane\rORC||||||||||||House^MED\rORC||||||||||||Wilson^SUR", Build(rules, "N_PATIENT", 1));

        // two detail rows of one order, each found by another of its two keys to the order
        DBService.ExecuteQuery("CREATE TABLE T_ORD (id INTEGER PRIMARY KEY AUTOINCREMENT, code varchar(16))", false);
        DBService.ExecuteQuery("CREATE TABLE T_DET (id INTEGER PRIMARY KEY AUTOINCREMENT, txt varchar(16), ord_id int REFERENCES T_ORD(id), alt_ord_id int REFERENCES T_ORD(id))", false);
        // Row 5 points to the order through ord_id and row 6 through alt_ord_id.
        DBService.ExecuteQuery("INSERT INTO T_ORD (code) VALUES ('O1'); INSERT INTO T_DET (id, txt, ord_id) VALUES (5, 'first', 1); INSERT INTO T_DET (id, txt, alt_ord_id) VALUES (6, 'second', 1)", false);
        DBService.LoadCurrentDBService(_connStr, "SQLite");
        string built = Build(RulesOf(Rule("ORC", 2, 0, 0, 0, "T_ORD", "code", "ORDER"), Rule("OBR", 4, 0, 0, 0, "T_DET", "txt", "ORDER/ORDER_DETAIL")), "T_ORD", 1);
        // Sorted before comparing, so only the set of segments is checked, not their order.
        Assert.Equal(new[] { "OBR||||first", "OBR||||second", "ORC||O1" }, built.Split('\r').OrderBy(seg => seg));
    }

    [Theory]
    [InlineData("sqlite")]
    [InlineData("mysql")]
    public void MessageDatesOfEveryLengthBecomeDatabaseDates(string db)
    {
        Open(db);
        HL7Rules rules = RulesOf(Rule("PID", 7, 0, 0, 0, "N_PATIENT", "birth_date"));
        // Length alone selects the parts: "198002151" adds hour 1, "19800215930" 09:30, "198002"
        // falls on day 1, "1980" on January 1, and "00000000" becomes NULL.
        string[] dates = { "19800215", "198002151", "19800215930", "198002151230", "19800215123045.123", "198002", "1980-02-15", "00000000", "1980" };
        HL7ToDBErrorInfo info;
        foreach (string date in dates)
            Assert.True(Map(rules, Adt.Replace("||19800215|", "||" + date + "|"), false, false, out info), date + ": " + info.ErrorToDisplay);
        Assert.Equal(new[] { "1980-02-15 00:00", "1980-02-15 01:00", "1980-02-15 09:30", "1980-02-15 12:30", "1980-02-15 12:30", "1980-02-01 00:00", "1980-02-15 00:00", "", "1980-01-01 00:00" },
            Rows("N_PATIENT").Select(r => r["birth_date"] is DBNull ? "" : Convert.ToDateTime(r["birth_date"]).ToString("yyyy-MM-dd HH:mm")));

        // outbound: a DT field keeps the date, TM the time, every field its length
        Assert.Equal("19800215", HL7Formatter.FormatValueByHL7Definitions("19800215123000.000", "DT", 8));
        // TM keeps what follows the 8 date digits.
        Assert.Equal("123000.000", HL7Formatter.FormatValueByHL7Definitions("19800215123000.000", "TM", 16));
        Assert.Equal("19800215123000.000", HL7Formatter.FormatValueByHL7Definitions("19800215123000.000", "TS", 26));
        // ST is cut to the given length, 4 here.
        Assert.Equal("Main", HL7Formatter.FormatValueByHL7Definitions("Main St 1", "ST", 4));
    }

    [Fact]
    public void EmptyTextIsEmptyOrNullAsInsertNULLsSays()
    {
        Open("sqlite");
        HL7Rules rules = RulesOf(Rule("PID", 19, 0, 0, 0, "N_PATIENT", "ssn"), Rule("PID", 12, 0, 0, 0, "N_PATIENT", "patient_weight"));
        HL7ToDBErrorInfo info;
        // The first map runs with insertNULLs false and the second with true, giving rows 0 and 1.
        Assert.True(Map(rules, Adt, false, false, out info), info.ErrorToDisplay);
        Assert.True(Map(rules, Adt, false, true, out info), info.ErrorToDisplay);
        DataRow[] rows = Rows("N_PATIENT");
        Assert.Equal("", rows[0]["ssn"]);
        Assert.Equal(DBNull.Value, rows[1]["ssn"]);
        // patient_weight from the empty PID-12 is NULL even when insertNULLs is false, unlike ssn.
        Assert.Equal(DBNull.Value, rows[0]["patient_weight"]);
    }

    [Fact]
    public void DicomElementsAreMappedByTheirTag()
    {
        Open("sqlite");
        HL7Rules rules = RulesOf(
            new MsgRule("", "", "File ID", -1001, 0, 0, 0, "DICOM_FILES", "series_number", "CT", ""),
            new MsgRule("", "", "Patient's Name", 0x00100010, 0, 0, 0, "DICOM_FILES", "patient_name", "CT", ""),
            new MsgRule("ReferencedStudySequence", "", "Referenced SOP Instance UID", 0x00081155, 0, 0, 0, "DICOM_FILES", "sop_instance_uid", "CT", ""));
        string xml = "<DICOM><file_id tag=\"-1001\" type=\"ID\">7</file_id><PatientName tag=\"1048592\" type=\"PN\">Doe^Jane</PatientName>"
            + "<PatientID tag=\"1048608\" type=\"LO\">P7</PatientID><ReferencedStudySequence tag=\"528656\">"
            + "<ReferencedSOPInstanceUID tag=\"528725\" type=\"UI\">1.2.3.4</ReferencedSOPInstanceUID></ReferencedStudySequence></DICOM>";
        HL7ToDBErrorInfo info = new HL7ToDBErrorInfo(false);
        // The same call as Map, with the event "CT", no message text and the flag after the
        // separator set to true.
        Assert.True(rules.ProceedMessage(xml, false, "", "CT", "\r", true, false, false, ref info), info.ErrorToDisplay);
        DataRow f = DBService.GetAllDataFromTable("DICOM_FILES").Rows[0];
        // PatientID has no rule, so patient_id comes out empty.
        Assert.Equal("7|Doe^Jane|1.2.3.4|", string.Join("|", f["series_number"], f["patient_name"], f["sop_instance_uid"], f["patient_id"]));
    }
}
