using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CommonControls;
using DAL;
using HL7MAPPING;
using HL7MappingApplication;
using HL7MappingApplication.Components;
using Xunit;

// The mapper's main window as its user drives it: MainFrm("") (the start behind the licence gate)
// reads ObtaTorMapper.exe.config from the test output folder, which each test points at a fresh
// database and a copy of the shipped mapping; menus are clicked, fields and columns dropped on their
// targets, and the dialogs answered by a timer as a user would.
[Collection(TestDb.Collection)]
public class MapperTests : IDisposable
{
    static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

    const string Adt = "MSH|^~\\&|SENDAPP|SENDFAC|RECVAPP|RECVFAC|20240101120000||ADT^A01|MSG00001|P|2.5.1\r"
        + "EVN|A01|20240101120000\r"
        + "PID|1||12345^^^HOSP^MR||Doe^John||19800215|M|||Main St 1^^Springfield||555-1234||||||\r"
        + "PV1|1|I|W1^101^1||||1234^House^Greg|5678^Wilson^James||MED|||||||||V100\r";

    readonly string _work = Path.Combine(Path.GetTempPath(), "mapper_" + Guid.NewGuid().ToString("N"));
    string _connStr, _provider, _mysql;

    public MapperTests()
    {
        Directory.CreateDirectory(_work);
        // Mono's file dialogs open on the desktop folder, which must exist
        Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", _work);
        File.Copy(Path.Combine(Folder, "built_in_mapping.HL7KIT"), Work("mapping.HL7KIT"));
        File.WriteAllText(Work("adt.hl7"), Adt);
    }

    public void Dispose()
    {
        if (_mysql != null)
            TestDb.DropMySql(_mysql);
        Directory.Delete(_work, true);
    }

    string Work(string name) { return Path.Combine(_work, name); }

    void NewDatabase(string db)
    {
        if (db == "mysql")
        {
            _connStr = TestDb.NewMySql(_mysql = "apps_mapper_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            _provider = "MySQL_odbc";
        }
        else
        {
            _connStr = TestDb.NewSQLite(Work("DicomServer.db"));
            _provider = "SQLite";
        }
    }

    /// <summary>The settings a user leaves in ObtaTorMapper.exe.config (ConfigurationForm and the last session's).</summary>
    void Configure(string lastXml, RulesDirection direction = RulesDirection.Inbound, string lastType = "ADTA01", bool rollback = true, bool insertNULLs = false)
    {
        Configuration config = ConfigurationManager.OpenExeConfiguration(Path.Combine(Folder, "ObtaTorMapper.exe"));
        config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString = _connStr;
        config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName = _provider;
        foreach (var s in new Dictionary<string, string> { { "LastXMLPath", lastXml }, { "LastDirection", ((int)direction).ToString() },
            { "LastType", lastType }, { "UseLast", "true" }, { "RollbackInboundTest", rollback ? "true" : "false" }, { "InsertNULLs", insertNULLs ? "true" : "false" }, { "RulesPath", "" } })
        {
            config.AppSettings.Settings.Remove(s.Key);
            config.AppSettings.Settings.Add(s.Key, s.Value);
        }
        config.Save(ConfigurationSaveMode.Full);
    }

    static string Setting(string key)
    {
        return ConfigurationManager.OpenExeConfiguration(Path.Combine(Folder, "ObtaTorMapper.exe")).AppSettings.Settings[key].Value;
    }

    #region Driving the window
    /// <summary>Shows MainFrm on the window thread, runs body there and closes it unsaved.</summary>
    static List<string> WithMapper(Action<MainFrm> body, bool closeUnsaved = true)
    {
        List<string> boxes = new List<string>();
        WindowThread.Run(() =>
        {
            // as in a new process, where the source starts as HL7
            HL7MappingApplication.BL.MessageHandling.CurrentSource = StructureSource.HL7;
            MainFrm form = new MainFrm("");
            try
            {
                boxes.AddRange(Answering(form.Show));
                Assert.True(boxes.Count == 0, string.Join("\n", boxes));
                body(form);
            }
            finally
            {
                if (closeUnsaved)
                    Answering(form.Close, "btnNo");
                form.Dispose();
            }
        });
        return boxes;
    }

    static T Find<T>(Control root, string name) where T : Control
    {
        return (T)root.Controls.Find(name, true)[0];
    }

    static ToolStripMenuItem Menu(MainFrm form, string name)
    {
        return Find<MenuStrip>(form, "mnuMain").Items.OfType<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>().Concat(new[] { m }))
            .First(m => m.Name == name);
    }

    /// <summary>
    /// Runs action while the dialogs it opens are answered: each MessageForm by its button named
    /// answer (else Yes or OK), each file dialog with the next of files, and any other form by
    /// other. Returns "caption: text" of each MessageForm.
    /// </summary>
    static List<string> Answering(Action action, string answer = null, string[] files = null, Action<Form> other = null)
    {
        List<string> boxes = new List<string>();
        Queue<string> paths = new Queue<string>(files ?? new string[0]);
        HashSet<Form> seen = new HashSet<Form>();
        using (Timer timer = new Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && seen.Add(f)).ToList())
                {
                    if (f is MessageForm)
                    {
                        boxes.Add(f.Text + ": " + f.Controls["txtMessage"].Text);
                        Button button = (Button)(f.Controls[answer ?? ""] ?? f.Controls["btnYes"] ?? f.Controls["btnOK"]);
                        f.BeginInvoke(new Action(button.PerformClick));
                    }
                    else if (f.GetType().Name == "DialogForm")
                    {
                        FileDialog dialog = (FileDialog)Field(f, "owner");
                        ((ComboBox)Field(dialog, "fileNameComboBox")).Text = paths.Dequeue();
                        f.BeginInvoke(new Action(((Button)Field(dialog, "openSaveButton")).PerformClick));
                    }
                    else if (other != null)
                        f.BeginInvoke(new Action(() => other(f)));
                    else
                    {
                        boxes.Add("unexpected " + f.Text);
                        f.BeginInvoke(new Action(f.Close));
                    }
                }
            };
            timer.Start();
            action();
        }
        return boxes;
    }

    static object Field(object o, string name)
    {
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo field = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            if (field != null)
                return field.GetValue(o);
        }
        throw new MissingFieldException(o.GetType().Name, name);
    }

    static void Raise(Control target, string method, EventArgs e)
    {
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { e });
    }

    /// <summary>What a drop of a dragged tree node or table column gives the target.</summary>
    static void Drop(Control target, object data, Point screen = default(Point))
    {
        string format = data is TreeNode ? typeof(TreeNode).FullName : data.GetType().FullName;
        Raise(target, "OnDragDrop", new DragEventArgs(new DataObject(format, data), 0, screen.X, screen.Y, DragDropEffects.Move, DragDropEffects.Move));
    }

    static TreeNode Node(TreeView tree, string text)
    {
        return All(tree.Nodes).First(n => n.Text.StartsWith(text));
    }

    static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
    {
        foreach (TreeNode n in nodes)
        {
            yield return n;
            foreach (TreeNode c in All(n.Nodes))
                yield return c;
        }
    }

    static TableColumnPresentation Column(MainFrm form, string table, string column)
    {
        Panel box = Find<Panel>(Find<DBStructure>(form, "DBStructure"), table);
        return box.Controls.OfType<TableColumnPresentation>().First(c => c.ColumnName == column);
    }

    /// <summary>Drops an event type tree node (inbound, DICOM) on a table column.</summary>
    static void DropOnColumn(MainFrm form, TreeNode node, string table, string column)
    {
        Drop(Column(form, table, column).Controls["_RulePnl"], node);
    }

    /// <summary>Drops a table column (as the column drags it) on a node of the outbound structure.</summary>
    static void DropOnField(MainFrm form, string table, string column, string field)
    {
        TreeView tree = Find<TreeView>(form, "tvStructure");
        TreeNode node = Node(tree, field);
        node.EnsureVisible();
        Point center = tree.PointToScreen(new Point(node.Bounds.X + 5, node.Bounds.Y + node.Bounds.Height / 2));
        Drop(tree, ColumnInfo(table, column), center);
    }

    static MessageNodeInfo ColumnInfo(string table, string column)
    {
        return new MessageNodeInfo(0, 0, 0, "", "", "", "", "", table, column, "", -1, -1, -1, -1, "", "");
    }

    static List<OneRulePresentation> Rows(MainFrm form)
    {
        return Find<Panel>(Find<MessageRulesList>(form, "messageRulesList"), "pnlRows").Controls.OfType<OneRulePresentation>().ToList();
    }

    static string RuleText(OneRulePresentation row)
    {
        return row.Controls["txtMessage"].Text + " > " + row.Controls["txtTable"].Text + "." + row.Controls["txtField"].Text;
    }

    static void Click(Control button)
    {
        ((Button)button).PerformClick();
    }

    /// <summary>Chooses an item as a user does (case aside: MariaDB names its tables in lower case).</summary>
    static void Choose(ComboBox box, string item)
    {
        box.SelectedItem = box.Items.Cast<object>().First(i => string.Equals(i.ToString(), item, StringComparison.OrdinalIgnoreCase));
        Raise(box, "OnSelectionChangeCommitted", EventArgs.Empty);
    }

    static void AddTable(MainFrm form, string table)
    {
        Choose(Find<ComboBox>(form, "cbTables"), table);
        Click(Find<Button>(form, "btnAddTable"));
    }

    static int Count(string table)
    {
        return DBService.GetAllDataFromTable(table).Rows.Count;
    }
    #endregion

    [Fact]
    public void InboundMapping_FieldsDroppedOnColumnsAreListedSelectedDeletedSavedAndOpenedAgain()
    {
        NewDatabase("sqlite");
        Configure("");
        WithMapper(form =>
        {
            MessageView view = Find<MessageView>(form, "fromMessageStructure");
            // a message file that cannot be read is reported
            Assert.Equal(new[] { "Open file: Could not find file \"" + Work("gone.hl7") + "\"" }, Answering(() => form.OpenMessageFile(Work("gone.hl7"), false)));
            Answering(() => Click(Find<Button>(view, "btnOpenMessage")), files: new[] { Work("adt.hl7") });
            TreeView eventTree = Find<TreeView>(view, "tvEventType");
            Assert.Equal("ADTA01", eventTree.Nodes[0].Text);

            AddTable(form, "N_PATIENT");
            DropOnColumn(form, Node(eventTree, "PID-5 "), "N_PATIENT", "patient_name");
            DropOnColumn(form, Node(eventTree, "PID-7 "), "N_PATIENT", "birth_date");
            Assert.Equal(new[] { "PID 5 PatientName > N_PATIENT.patient_name", "PID 7 DateTimeOfBirth > N_PATIENT.birth_date" }, Rows(form).Select(RuleText));
            Assert.Equal(HL7UIDefinitions.InUseColor, Column(form, "N_PATIENT", "patient_name").BackColor);
            Assert.True(Column(form, "N_PATIENT", "birth_date").Selected);
            Assert.Equal(HL7UIDefinitions.InUseColor, Node(eventTree, "PID-5 ").BackColor);
            Assert.EndsWith("*", form.Text);

            // a rule clicked in the list is selected in the tables
            Raise(Rows(form)[0].Controls["txtTable"], "OnClick", EventArgs.Empty);
            Assert.True(Rows(form)[0].Selected);
            Assert.True(Column(form, "N_PATIENT", "patient_name").Selected);
            Assert.False(Column(form, "N_PATIENT", "birth_date").Selected);

            Click(Rows(form)[1].Controls["btnDelete"]);
            Assert.Single(Rows(form));
            Assert.Equal(Color.White, Column(form, "N_PATIENT", "birth_date").BackColor);
            Assert.Equal(Color.Empty, Node(eventTree, "PID-7 ").BackColor);

            Answering(Menu(form, "saveAsToolStripMenuItem").PerformClick, files: new[] { Work("saved.HL7KIT") });
            Assert.Equal("ZiKiT Mapping  - " + Work("saved.HL7KIT"), form.Text);
            Answering(Menu(form, "newToolStripMenuItem").PerformClick);
            Assert.Empty(Rows(form));
            Answering(Menu(form, "loadToolStripMenuItem").PerformClick, files: new[] { Work("saved.HL7KIT") });
            Assert.Equal(new[] { "PID 5 PatientName > N_PATIENT.patient_name" }, Rows(form).Select(RuleText));
            Assert.Equal(HL7UIDefinitions.InUseColor, Column(form, "N_PATIENT", "patient_name").BackColor);
        });
        Assert.Contains("TableField=\"patient_name\"", File.ReadAllText(Work("saved.HL7KIT")));
    }

    [Theory]
    [InlineData("sqlite")]
    [InlineData("mysql")]
    public void InboundTest_OnAFileAndOnTheMessageShownInsertsRowsRollsBackAndShowsTheErrorAndSQL(string db)
    {
        NewDatabase(db);
        Configure(Work("mapping.HL7KIT"), rollback: false);
        WithMapper(form =>
        {
            Assert.Equal(11, Rows(form).Count);
            Assert.Equal(new[] { "Inbound test: The test passed." }, Answering(Menu(form, "testToolStripMenuItem").PerformClick, files: new[] { Work("adt.hl7") }));
            Assert.Equal(1, Count("N_PATIENT"));
            Assert.Equal("Doe^John", DBService.GetAllDataFromTable("N_PATIENT").Rows[0]["patient_name"]);

            MessageView view = Find<MessageView>(form, "fromMessageStructure");
            Answering(() => Click(Find<Button>(view, "btnOpenMessage")), files: new[] { Work("adt.hl7") });
            Assert.Equal(new[] { "Inbound test: The test passed." }, Answering(() => Click(Find<Button>(view, "btnTest"))));
            Assert.Equal(2, Count("N_PATIENT"));
        });
        Configure(Work("mapping.HL7KIT"), rollback: true, insertNULLs: true);
        WithMapper(form =>
        {
            MessageView view = Find<MessageView>(form, "fromMessageStructure");
            Answering(() => Click(Find<Button>(view, "btnOpenMessage")), files: new[] { Work("adt.hl7") });
            Assert.Equal(new[] { "Inbound test: The test passed." }, Answering(() => Click(Find<Button>(view, "btnTest"))));
            Assert.Equal(2, Count("N_PATIENT"));

            // PID-19 is empty, and STORAGE_ROOTS.local_path is NOT NULL
            AddTable(form, "STORAGE_ROOTS");
            DropOnColumn(form, Node(Find<TreeView>(view, "tvEventType"), "PID-19 "), "STORAGE_ROOTS", "local_path");
            string error = Answering(() => Click(Find<Button>(view, "btnTest"))).Single();
            Assert.StartsWith("Error: ", error);
            Assert.Contains("SQL:", error);
            Assert.Contains("INSERT INTO STORAGE_ROOTS", error.ToUpper());
            Assert.Equal(2, Count("N_PATIENT"));
        });
    }

    [Theory]
    [InlineData("sqlite")]
    [InlineData("mysql")]
    public void Outbound_StartPointRulesAndConstantBuildTheMessageAndATriggerIsCreatedAndDeleted(string db)
    {
        NewDatabase(db);
        Configure("");
        DBService.LoadCurrentDBService(_connStr, _provider);
        DBService.ExecuteQuery("INSERT INTO N_PATIENT (patient_name, patient_id, sex) VALUES ('Doe^Jane', 'P7', 'F')", false);
        WithMapper(form =>
        {
            Answering(Menu(form, "changeDirectionToolStripMenuItem").PerformClick);
            Assert.Equal("Outbound", Find<Label>(form, "lblInbound").Text);
            Choose(Find<ComboBox>(Find<MessageStructure>(form, "messageStructure"), "cbEventTypes"), "ADTA01");
            AddTable(form, "N_PATIENT");
            Drop(Find<TextBox>(form, "txtStartPoint"), ColumnInfo("N_PATIENT", "id"));
            Assert.Equal("N_PATIENT.id", Find<TextBox>(form, "txtStartPoint").Text, true);
            DropOnField(form, "N_PATIENT", "patient_name", "PID-5 ");
            DropOnField(form, "N_PATIENT", "patient_id", "PID-3 ");
            TreeView tree = Find<TreeView>(form, "tvStructure");
            tree.SelectedNode = Node(tree, "EVN-1 ");
            Find<TextBox>(form, "txtConstant").Text = "A01";
            Click(Find<Button>(form, "btnConstant"));
            Assert.Equal(new[] { "PID 5 PatientName > N_PATIENT.patient_name", "PID 3 PatientIdentifierList > N_PATIENT.patient_id", "EVN 1 EventTypeCode > Constant.A01" },
                Rows(form).Select(RuleText), StringComparer.OrdinalIgnoreCase);

            string id = DBService.GetAllDataFromTable("N_PATIENT").Rows[0]["id"].ToString();
            string built = null;
            Answering(Menu(form, "testToolStripMenuItem").PerformClick, other: f =>
            {
                f.Controls["txtStartValue"].Text = id;
                Click(f.Controls["btnBuild"]);
                built = f.Controls["txtResult"].Text;
                f.Close();
            });
            Assert.Contains("\r\nEVN|A01", built);
            Assert.Contains("\r\nPID|||P7||Doe^Jane", built);

            Assert.Equal(new[] { "Queue table: HL7_QUEUE table doesn't exist!\r\nDo you want to create it?", "Create trigger: Trigger RZ_ADTA01_N_PATIENT_id was created." },
                Answering(Menu(form, "createTriggerToolStripMenuItem").PerformClick, other: f => Click(f.Controls["btnCreate"])), StringComparer.OrdinalIgnoreCase);
            DBService.ExecuteQuery("INSERT INTO N_PATIENT (patient_name) VALUES ('Roe^Richard')", false);
            Assert.Equal(1, Count("HL7_QUEUE"));
            Assert.Equal("ADTA01", DBService.GetAllDataFromTable("HL7_QUEUE").Rows[0]["que_event_type"].ToString().Trim());

            Assert.Equal(new[] { "Delete trigger: Delete trigger RZ_ADTA01_N_PATIENT_id?" },
                Answering(Menu(form, "deleteTriggerToolStripMenuItem").PerformClick, other: f => Click(f.Controls["btnDelete"])), StringComparer.OrdinalIgnoreCase);
            DBService.ExecuteQuery("INSERT INTO N_PATIENT (patient_name) VALUES ('Poe^Edgar')", false);
            Assert.Equal(1, Count("HL7_QUEUE"));
        });
    }

    [Fact]
    public void DICOMMapping_TagsOfTheTemplateAreMappedAndADICOMFileIsTested()
    {
        NewDatabase("sqlite");
        Configure("", rollback: false);
        WithMapper(form =>
        {
            Answering(Menu(form, "switchSourceStripMenuItem").PerformClick);
            ComboBox definitions = Find<ComboBox>(Find<MessageStructure>(form, "messageStructure"), "cbEventTypes");
            Assert.Contains("CT", definitions.Items.Cast<object>());
            Choose(definitions, "CT");
            TreeView tree = Find<TreeView>(form, "tvStructure");
            AddTable(form, "N_PATIENT");
            DropOnColumn(form, Node(tree, "(0010,0010) PatientName"), "N_PATIENT", "patient_name");
            DropOnColumn(form, Node(tree, "(0010,0020) PatientID"), "N_PATIENT", "patient_id");
            Assert.Equal(new[] { "(0010,0010) PatientName > N_PATIENT.patient_name", "(0010,0020) PatientID > N_PATIENT.patient_id" }, Rows(form).Select(RuleText));

            string template = Path.Combine(Folder, "DICOMTemplates", "CT.dcm");
            Assert.Equal(new[] { "Inbound test: The test passed." }, Answering(Menu(form, "testToolStripMenuItem").PerformClick, files: new[] { template }));
            XmlDocument file = DICOMHandler.DICOMStructure.LoadStructure(template, false, true, "0");
            DataRow patient = DBService.GetAllDataFromTable("N_PATIENT").Rows.Cast<DataRow>().Single();
            Assert.Equal(file.DocumentElement["PatientName"].InnerText, patient["patient_name"]);
            Assert.Equal(file.DocumentElement["PatientID"].InnerText, patient["patient_id"]);
        });
    }

    [Fact]
    public void Configuration_AnotherConnectionReloadsThePanesAndTheConfigurationIsZippedRestoredAndAboutShown()
    {
        NewDatabase("sqlite");
        string other = TestDb.NewSQLite(Work("Other.db"));
        using (System.Data.SQLite.SQLiteConnection conn = new System.Data.SQLite.SQLiteConnection(other))
        {
            conn.Open();
            new System.Data.SQLite.SQLiteCommand("CREATE TABLE EXTRA_TABLE (id INTEGER PRIMARY KEY, name varchar(20))", conn).ExecuteNonQuery();
        }
        Configure(Work("mapping.HL7KIT"));
        string queue = null;
        WithMapper(form =>
        {
            Assert.DoesNotContain("EXTRA_TABLE", Find<ComboBox>(form, "cbTables").Items.Cast<object>());
            List<string> b = Answering(Menu(form, "configurationToolStripMenuItem").PerformClick, other: f =>
            {
                ConnectionStringControl connection = Find<ConnectionStringControl>(f, "connectionStringControl");
                connection.cbBuiltInDB.Checked = false;
                connection.txtSQLitePath.Text = Work("Other.db");
                Click(f.Controls["btnOK"]);
            });
            Assert.True(b.Count == 0, string.Join("|", b));
            Assert.Contains("Other.db", ConfigurationManager.OpenExeConfiguration(Path.Combine(Folder, "ObtaTorMapper.exe")).ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString);
            Assert.Contains("EXTRA_TABLE", Find<ComboBox>(form, "cbTables").Items.Cast<object>());
            Assert.Equal(11, Rows(form).Count);

            // the install folder holds the database that a mapper's configuration zip must have
            File.Copy(Work("DicomServer.db"), Path.Combine(Folder, "DicomServer.db"));
            try { Answering(Menu(form, "saveMyConfigurationToolStripMenuItem").PerformClick, files: new[] { Work("mine.zip") }); }
            finally { File.Delete(Path.Combine(Folder, "DicomServer.db")); }
            using (System.IO.Compression.ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(Work("mine.zip")))
                Assert.Contains("ObtaTorMapper.exe.config", zip.Entries.Select(e => e.FullName));

            string about = null;
            Answering(Menu(form, "aboutHL7ToolStripMenuItem").PerformClick, other: f => { about = f.Text; f.Close(); });
            Assert.StartsWith("About ", about);

            // settings changed after the zip was saved, then the zip restored by the menu
            queue = Setting("QueueTableName");
            Answering(Menu(form, "configurationToolStripMenuItem").PerformClick, other: f =>
            {
                Find<TextBox>(f, "txtQueueTableName").Text = "CHANGED_Q";
                Click(f.Controls["btnOK"]);
            });
            Assert.Equal("CHANGED_Q", Setting("QueueTableName"));
            File.Delete(Work("mapping.HL7KIT"));
            TestDb.KeepOnly(Work("mine.zip"), "ObtaTorMapper.exe.config", "DicomServer.db", "mapping.HL7KIT");
            Answering(Menu(form, "restoreMyConfigurationToolStripMenuItem").PerformClick, files: new[] { Work("mine.zip") },
                other: f => f.Controls.OfType<Button>().OrderBy(x => x.Text.Contains("No") ? 0 : 1).First().PerformClick());
            File.Delete(Path.Combine(Folder, "DicomServer.db"));
        });

        // The restart closes the window (here Application.Restart refuses a test host, whose window
        // then closes as above); the restored connection, queue table and mapping stay.
        Assert.Contains("Other.db", File.ReadAllText(Path.Combine(Folder, "ObtaTorMapper.exe.config")));
        Assert.Equal(queue, Setting("QueueTableName"));
        Assert.True(File.Exists(Work("mapping.HL7KIT")));
    }

    [Fact]
    public void Closing_AsksToSaveAndKeepsTheFileDirectionAndEventType()
    {
        NewDatabase("sqlite");
        Configure("");
        List<string> boxes = null;
        WithMapper(form =>
        {
            Answering(Menu(form, "loadToolStripMenuItem").PerformClick, files: new[] { Work("mapping.HL7KIT") });
            Click(Rows(form).First(r => r.Controls["txtField"].Text == "ssn").Controls["btnDelete"]);
            boxes = Answering(form.Close, "btnYes");
        }, false);
        Assert.Equal(new[] { "Application closing: The mapping has unsaved changes. Do you want to save them?" }, boxes);
        Assert.DoesNotContain("TableField=\"ssn\"", File.ReadAllText(Work("mapping.HL7KIT")).Split(new[] { "<Outbound>" }, StringSplitOptions.None)[0]);
        Assert.Equal(Work("mapping.HL7KIT"), Setting("LastXMLPath"));
        Assert.Equal("0", Setting("LastDirection"));
        Assert.Equal("ADTA01", Setting("LastType"));

        // a save whose file cannot be written, and whose Save As is declined, leaves the edits unsaved
        Directory.CreateDirectory(Work("gone"));
        File.Copy(Work("mapping.HL7KIT"), Work("gone/mapping.HL7KIT"));
        WithMapper(form =>
        {
            Answering(Menu(form, "loadToolStripMenuItem").PerformClick, files: new[] { Work("gone/mapping.HL7KIT") });
            Click(Rows(form)[0].Controls["btnDelete"]);
            Directory.Delete(Work("gone"), true);
            Assert.EndsWith("Do you want to save mapping as new file?", Answering(Menu(form, "saveToolStripMenuItem").PerformClick, "btnNo").Single());
            Assert.EndsWith("*", form.Text);
            boxes = Answering(form.Close, "btnNo");
        }, false);
        Assert.Equal(new[] { "Application closing: The mapping has unsaved changes. Do you want to save them?" }, boxes);
    }

    [Fact]
    public void RuleValidity_BrokenRulesAreRedAndBlockTestSaveAndSwitchUntilDeletedAndTheStartPointMustExist()
    {
        NewDatabase("sqlite");
        Configure("");
        string text = File.ReadAllText(Work("mapping.HL7KIT"));
        int outbound = text.IndexOf("<Outbound>");
        text = text.Substring(0, outbound).Replace("TableField=\"ssn\"", "TableField=\"no_such_column\"").Replace("SequenceNum=\"8\" TableName=\"N_PATIENT\"", "SequenceNum=\"99\" TableName=\"N_PATIENT\"")
            .Replace("TableName=\"SERVICE_REQUEST\" TableField=\"requesting_physician\"", "TableName=\"NO_SUCH_TABLE\" TableField=\"requesting_physician\"")
            + text.Substring(outbound).Replace("StartField=\"id\"", "StartField=\"no_such_id\"");
        File.WriteAllText(Work("broken.HL7KIT"), text);
        WithMapper(form =>
        {
            Assert.Equal(new[] { "Selected DB is not compatible with the mapping rules: The database has no column N_PATIENT.no_such_column, NO_SUCH_TABLE.requesting_physician",
                "Error: Some tables or columns of the rules do not exist in the database.\r\nSome rules read message fields that the event type does not have.\r\nPlease correct or delete the invalid rules." },
                Answering(Menu(form, "loadToolStripMenuItem").PerformClick, files: new[] { Work("broken.HL7KIT") }));
            Func<OneRulePresentation, bool> red = r => r.Controls["txtTable"].BackColor == Color.LightCoral;
            Assert.Equal(new[] { "sex", "no_such_column", "requesting_physician" }, Rows(form).Where(red).Select(r => r.Controls["txtField"].Text));
            Assert.False(Menu(form, "testToolStripMenuItem").Enabled);
            Assert.Equal(new[] { "Error: The mapping holds invalid rules (marked red). Delete or correct them before saving." }, Answering(Menu(form, "saveToolStripMenuItem").PerformClick));
            Assert.Equal(new[] { "Error: Some rules are not valid (marked red).\r\n\r\nDo you want to stay and correct this? Answer No to switch without saving." },
                Answering(Menu(form, "changeDirectionToolStripMenuItem").PerformClick));
            Assert.Equal("Inbound", Find<Label>(form, "lblInbound").Text);

            foreach (OneRulePresentation row in Rows(form).Where(red).ToList())
                Click(row.Controls["btnDelete"]);
            Assert.True(Menu(form, "testToolStripMenuItem").Enabled);

            // the switch saves the corrected inbound rules and loads the outbound ones
            Assert.Equal(new[] { "Error: \r\nThe start point of the outbound rules does not exist in the database.\r\nPlease correct or delete the invalid rules." },
                Answering(Menu(form, "changeDirectionToolStripMenuItem").PerformClick));
            Assert.Equal("Outbound", Find<Label>(form, "lblInbound").Text);
            Assert.DoesNotContain("no_such_column", File.ReadAllText(Work("broken.HL7KIT")));
            TextBox start = Find<TextBox>(form, "txtStartPoint");
            Assert.Equal(Color.LightCoral, start.BackColor);
            Assert.Equal(new[] { "Error: The start point of the outbound rules does not exist in the database." }, Answering(Menu(form, "saveToolStripMenuItem").PerformClick));

            Drop(start, ColumnInfo("N_PATIENT", "id"));
            Assert.Equal(Color.White, start.BackColor);
            Assert.Empty(Answering(Menu(form, "saveToolStripMenuItem").PerformClick));
        });
        Assert.Contains("StartField=\"id\"", File.ReadAllText(Work("broken.HL7KIT")));
    }
}
