using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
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
        + "PID|1||12345^^^HOSP^MR||Doe^John||19800215|M|||Main St 1^^Springfield||555-1234\r"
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
    void Configure(string lastXml, RulesDirection direction = RulesDirection.Inbound, string lastType = "ADTA01", bool rollback = true)
    {
        Configuration config = ConfigurationManager.OpenExeConfiguration(Path.Combine(Folder, "ObtaTorMapper.exe"));
        config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString = _connStr;
        config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName = _provider;
        foreach (var s in new Dictionary<string, string> { { "LastXMLPath", lastXml }, { "LastDirection", ((int)direction).ToString() },
            { "LastType", lastType }, { "UseLast", "true" }, { "RollbackInboundTest", rollback ? "true" : "false" }, { "RulesPath", "" } })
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
        typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { e });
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
        return Find<MessageRulesList>(form, "messageRulesList").Rows.ToList();
    }

    static string RuleText(OneRulePresentation row)
    {
        return row.Controls["txtMessage"].Text + " > " + row.Controls["txtTable"].Text + "." + row.Controls["txtField"].Text;
    }

    static void Click(Control button)
    {
        ((Button)button).PerformClick();
    }

    DataRowCollection TableRows(string table)
    {
        DBService.LoadCurrentDBService(_connStr, _provider, false);
        return DBService.GetAllDataFromTable(table).Rows;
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
            Answering(() => Click(Find<Button>(view, "btnOpenMessage")), files: new[] { Work("adt.hl7") });
            TreeView eventTree = Find<TreeView>(view, "tvEventType");
            Assert.Equal("ADTA01", eventTree.Nodes[0].Text);

            ComboBox tables = Find<ComboBox>(form, "cbTables");
            tables.SelectedItem = "N_PATIENT";
            Click(Find<Button>(form, "btnAddTable"));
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
}
