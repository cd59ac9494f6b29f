/*
 * Tests that drive MessageView, ConnectionStringControl, ConfigStorageHandler and HL7ComboBox
 * through their public members, and through private members reached by reflection where there is
 * no other way in. They check the tree nodes, selected text, status label and message-box texts
 * that result. Every UI step runs inside WindowThread.Run. Editor builds a shown window with a
 * MessageView set up in the Sender's order, and AnsweringBoxes keeps modal boxes from blocking by
 * answering them from a timer and recording what they said. File and database tests make their own
 * temporary folders, files or databases and remove them at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CommonControls;
using HL7MAPPING;
using HL7MSG;
using Xunit;

// The shared controls in windows under Xvfb, made on the tests' window thread; the controls' message
// boxes are answered by a timer as a user would. The mapper test loads DBService.
[Collection(TestDb.Collection)]
public class CommonControlsTests
{
    // The build copies msgRules.251, segDefs.251 and hl7types.xml next to the assemblies, as into bin/.
    static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

    /// <summary>
    /// Segments end with '\r', the HL7 segment separator, and the field separator '|' is taken from
    /// MSH itself; the text box shows each '\r' as '\n', so the tests compare against Adt with that
    /// replacement.
    /// </summary>
    const string Adt = "MSH|^~\\&|SENDAPP|SENDFAC|RECVAPP|RECVFAC|20240101120000||ADT^A01^ADT_A01|MSG00001|P|2.5.1\r"
        + "EVN|A01|20240101120000\r"
        + "PID|1||12345^^^HOSP^MR||Doe^John^^^Mr||19800101|M\r"
        + "PV1|1|I|W1^101^1\r";

    /// <summary>
    /// Runs action while each message box it shows is answered with the button answer;
    /// returns "caption: text" of each box.
    /// </summary>
    static List<string> AnsweringBoxes(Action action, string answer = "OK")
    {
        // Every box found is recorded once per tick while it is open; since the clicked or closed
        // box leaves OpenForms, a box is normally recorded once.
        List<string> boxes = new List<string>();
        // A WinForms timer ticks on this thread's message loop, so it only fires while a modal box
        // pumps messages inside action. Disposing it at the end of the using block stops it from
        // answering boxes shown later.
        using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                // ToList copies OpenForms first, because clicking or closing a box removes it from
                // that collection during the loop. A box is recognised by its type name, and its
                // text is read from the private field msgbox_text by reflection.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    boxes.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    // '&' is removed because button texts may carry a mnemonic marker such as
                    // "&Yes". A box with no button of that text is closed instead of clicked.
                    Button button = box.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == answer);
                    if (button != null)
                        button.PerformClick();
                    else
                        box.Close();
                }
            };
            timer.Start();
            // action runs on this thread; any box it shows runs a nested message loop, which is
            // where Tick gets to run.
            action();
        }
        return boxes;
    }

    /// <summary>
    /// Waits at most 200 × 20 ms = 4 s, processing queued messages so deferred updates, such as the
    /// tree refreshing after an edit, can happen. It returns without failing when until never
    /// holds, leaving the following assertion to report it.
    /// </summary>
    static void Pump(Func<bool> until)
    {
        for (int i = 0; i < 200 && !until(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    /// <summary>
    /// Searches all descendants. With no control of that name, [0] throws IndexOutOfRangeException,
    /// and a control of another type fails the cast.
    /// </summary>
    static T Find<T>(Control parent, string name) where T : Control
    {
        return (T)parent.Controls.Find(name, true)[0];
    }

    /// <summary>
    /// The editor in a shown window, initialised as the Sender does.
    /// </summary>
    class Editor : IDisposable
    {
        /// <summary>
        /// A fixed client size gives the view a real layout while the window is shown.
        /// </summary>
        public Form Window = new Form { ClientSize = new Size(900, 320) };
        public MessageView View = new MessageView { Dock = DockStyle.Fill };
        /// <summary>
        /// These properties look up the view's child controls by name on each access, so they
        /// always return the controls currently in the view.
        /// </summary>
        public RichTextBox Text { get { return Find<RichTextBox>(View, "txtMessage"); } }
        public TreeView Message { get { return Find<TreeView>(View, "tvMessage"); } }
        public TreeView EventType { get { return Find<TreeView>(View, "tvEventType"); } }
        public string Status { get { return Find<Label>(View, "lblStatus").Text; } }

        /// <summary>
        /// Order: the view is placed in a shown window, then given its mode, then initialised with
        /// the rule files' folder, the ".251" suffix and "\r" as separator, and only then loaded. A
        /// null text leaves the view empty, which some tests need before loading in other ways.
        /// </summary>
        public Editor(MessageViewType mode = MessageViewType.Sender, string text = Adt)
        {
            Window.Controls.Add(View);
            Window.Show();
            View.SetViewMode(mode);
            View.MessageViewInit(Folder, ".251", "\r", false, false);
            if (text != null)
                View.LoadMessage(text, Folder, ".251", "\r", false, true, false);
        }

        /// <summary>
        /// A node by its text's beginning, level by level from the roots.
        /// </summary>
        public TreeNode Node(TreeView tree, params string[] path)
        {
            // Each step matches the first node whose text starts with it, so "PID-5" would also
            // match a "PID-5x" node coming earlier; the trailing space in "PID-5 " excludes that.
            // First throws InvalidOperationException when a level has no match, and an empty path
            // returns null.
            TreeNodeCollection nodes = tree.Nodes;
            TreeNode node = null;
            foreach (string step in path)
            {
                node = nodes.Cast<TreeNode>().First(n => n.Text.StartsWith(step));
                nodes = node.Nodes;
            }
            return node;
        }

        /// <summary>
        /// Puts the caret at a position with a click, as the user does.
        /// </summary>
        public void Caret(int position)
        {
            // Select(position, 0) only moves the caret. OnMouseUp is protected, so it is invoked
            // by reflection to raise the MouseUp event a real click ends with; the tests then
            // expect the trees to follow the caret.
            Text.Select(position, 0);
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Text, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
        }

        public void Dispose()
        {
            // Closing a shown, non-modal form also disposes it and the view inside it.
            Window.Close();
        }
    }

    [Fact]
    public void MessageView_LoadsAnAdtA01IntoTheMessageAndEventTypeTrees()
    {
        WindowThread.Run(() =>
        {
            using (Editor editor = new Editor())
            {
                // The box keeps no line break after the last segment, hence TrimEnd on the
                // expected text.
                Assert.Equal(Adt.Replace('\r', '\n').TrimEnd(), editor.Text.Text);
                TreeNode message = editor.Message.Nodes.Cast<TreeNode>().Single();
                Assert.Equal("ADT^A01", message.Text);
                Assert.Equal(new[] { "MSH", "EVN", "PID", "PV1" }, message.Nodes.Cast<TreeNode>().Select(n => n.Text));
                // A field node shows "segment-field name = value", with the components still
                // joined by '^'.
                Assert.Equal("PID-5 PatientName = Doe^John^^^Mr", editor.Node(editor.Message, "ADT", "PID", "PID-5").Text);
                TreeNode definition = editor.EventType.Nodes.Cast<TreeNode>().Single();
                // The event type tree's root joins message type and trigger without '^' (ADTA01),
                // while the message tree's root shows "ADT^A01".
                Assert.Equal("ADTA01", definition.Text);
                Assert.Contains("PROCEDURE", definition.Nodes.Cast<TreeNode>().Select(n => n.Text));
                // Below a field, the event type tree lists the components of its data type; "XPN.1
                // (FN)" is the first component of PID-5's XPN.
                Assert.Equal("XPN.1 (FN)", editor.Node(editor.EventType, "ADTA01", "PID", "PID-5 ").Nodes[0].Text);
                Assert.Equal("ADT^A01: valid", editor.Status);
                Assert.False(editor.View.Edited);
                // Read back, the text has '\r' separators again, including the final one, so it
                // equals Adt exactly.
                Assert.Equal(new[] { Adt }, editor.View.GetAllMessagesText());
            }
        });
    }

    [Fact]
    public void MessageView_AFieldClickedInTheTreeIsSelectedInTheTextAndBack()
    {
        WindowThread.Run(() =>
        {
            using (Editor editor = new Editor())
            {
                // Selecting a node in the message tree selects the field's value in the text and
                // the same field in the event type tree.
                editor.Message.SelectedNode = editor.Node(editor.Message, "ADT", "PID", "PID-5");
                Assert.Equal("Doe^John^^^Mr", editor.Text.SelectedText);
                Assert.Equal("PID-5 PatientName (XPN)", editor.EventType.SelectedNode.Text);

                // A caret inside a field selects that field in both trees; "W1^101" starts PV1-3.
                editor.Caret(editor.Text.Text.IndexOf("W1^101"));
                Assert.StartsWith("PV1-3 AssignedPatientLocation", editor.Message.SelectedNode.Text);
                Assert.StartsWith("PV1-3 AssignedPatientLocation", editor.EventType.SelectedNode.Text);

                // Going from the event type tree selects the message tree's node and the field's
                // text.
                editor.EventType.SelectedNode = editor.Node(editor.EventType, "ADTA01", "EVN", "EVN-2");
                Assert.StartsWith("EVN-2 RecordedDateTime", editor.Message.SelectedNode.Text);
                Assert.Equal("20240101120000", editor.Text.SelectedText);
            }
        });
    }

    [Fact]
    public void MessageView_TypingMarksItEditedAndTheTreeFollows()
    {
        WindowThread.Run(() =>
        {
            using (Editor editor = new Editor())
            {
                editor.Text.Select(editor.Text.Text.IndexOf("Doe"), 3);
                // Replacing the selection is an edit, as typing is. Edited is set at once, while
                // the tree may update later, so Pump waits for it.
                editor.Text.SelectedText = "Roe";
                Assert.True(editor.View.Edited);
                Pump(() => editor.Node(editor.Message, "ADT", "PID", "PID-5").Text.EndsWith("Roe^John^^^Mr"));
                Assert.Equal("PID-5 PatientName = Roe^John^^^Mr", editor.Node(editor.Message, "ADT", "PID", "PID-5").Text);

                // An unknown segment makes the message invalid: the status then names ZZZ, and the
                // root node turns into "Message (not valid)".
                editor.Text.AppendText("\nZZZ|1");
                Pump(() => editor.Status != "ADT^A01: valid");
                Assert.Contains("ZZZ", editor.Status);
                Assert.Equal("Message (not valid)", editor.Message.Nodes[0].Text);
            }
        });
    }

    [Fact]
    public void MessageView_StartNewMessage_EmptiesTheTextAndTrees()
    {
        WindowThread.Run(() =>
        {
            // the Sender sets the version and encoding while loading its settings, before MessageViewInit
            MessageView early = new MessageView();
            // These calls run on a view that is in no window and has had no MessageViewInit, and
            // the test passes only if none of them throws.
            early.SetCurrentMsgVersion(".251", "\r", false, true);
            early.UpdateMessage();
            early.Reset(true);
            using (Editor editor = new Editor())
            {
                // After StartNewMessage there is no message, and GetAllMessagesText gives null
                // rather than an empty array.
                editor.View.StartNewMessage(".251", "\r", false);
                Assert.Equal("", editor.Text.Text);
                Assert.Empty(editor.Message.Nodes);
                Assert.Empty(editor.EventType.Nodes);
                Assert.Null(editor.View.GetAllMessagesText());
                Assert.False(editor.View.Edited);
            }
        });
    }

    [Fact]
    public void MessageView_OpensAnXmlMessageFileAsTheSenderSavesIt()
    {
        string orm = "MSH|^~\\&|RIS|X|PACS|Y|20240101||ORM^O01|2|P|2.5.1\rPID|1||77||Roe^Ann\rORC|NW|A1\rOBR|1|A1||CT^Head\r";
        // XMessage parses HL7 text with the ".251" rules and writes HL7 V2.XML using hl7types.xml.
        XMessage xMessage = new XMessage(Folder, ".251", Folder + "hl7types.xml", "\r", false);
        string set = "";
        foreach (string text in new[] { Adt, orm })
        {
            IHL7.IMessage message = xMessage.Flavor.CreateMessage();
            message.Read(text);
            set += xMessage.HL7XMLV2(message).OuterXml;
        }
        // GetTempFileName creates each file empty; the finally block deletes all three even when
        // an assertion fails.
        string xmlFile = Path.GetTempFileName(), textFile = Path.GetTempFileName(), libraryXmlFile = Path.GetTempFileName();
        File.WriteAllText(xmlFile, "<HL7MessagesSet>" + set + "</HL7MessagesSet>");
        File.WriteAllText(textFile, Adt);
        // HL7Library's own XML form, which the Sender's "XML files" choice writes, is no HL7 V2.XML
        IHL7.IMessage adt = xMessage.Flavor.CreateMessage();
        adt.Read(Adt);
        File.WriteAllText(libraryXmlFile, adt.WriteXML());
        try
        {
            WindowThread.Run(() =>
            {
                MessageView view = new MessageView();
                // A set of messages comes back as their texts joined in order, each still ending
                // with '\r'.
                Assert.Equal(Adt + orm, view.TryToOpenXML(xmlFile));
                // The library's own XML form and a missing file both give "", while a readable
                // non-XML file gives "NotXML", so a caller can fall back to reading the file as
                // text.
                Assert.Equal("", view.TryToOpenXML(libraryXmlFile));
                Assert.Equal("NotXML", view.TryToOpenXML(textFile));
                Assert.Equal("", view.TryToOpenXML(xmlFile + ".missing"));
            });
        }
        finally
        {
            File.Delete(xmlFile);
            File.Delete(textFile);
            File.Delete(libraryXmlFile);
        }
    }

    /// <summary>
    /// Walks up from the test folder to the one holding Apps.sln and returns its bin folder. If no
    /// ancestor has that file, dir becomes null at the root and the loop throws
    /// NullReferenceException.
    /// </summary>
    static string RepositoryBin
    {
        get
        {
            DirectoryInfo dir = new DirectoryInfo(Folder);
            while (!File.Exists(Path.Combine(dir.FullName, "Apps.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "bin");
        }
    }

    [Fact]
    public void ConnectionStringControl_TestsTheHL7AndDICOMConnectionsOnSQLite()
    {
        WindowThread.Run(() =>
        {
            Form window = new Form { ClientSize = new Size(600, 170) };
            ConnectionStringControl control = new ConnectionStringControl();
            window.Controls.Add(control);
            window.Show();
            // Starts in SQLite mode with empty strings; unchecking the built-in database makes the
            // control use the path typed in txtSQLitePath.
            control.initView("SQLite", "", "");
            control.cbBuiltInDB.Checked = false;
            control.txtSQLitePath.Text = Path.Combine(RepositoryBin, "DicomServer.db");
            // One button tests both connections and shows one box for each, HL7 first, then DICOM.
            // The first text ends with the database name, hence StartsWith.
            List<string> boxes = AnsweringBoxes(() => Find<Button>(control, "btnTestDSN").PerformClick());
            Assert.Equal(2, boxes.Count);
            Assert.StartsWith("Connection Test Passed!: ZiKiT Service has successfuly connected to Databas named: ", boxes[0]);
            Assert.Equal("Connection Test Passed!: DicomServer has successfuly connected to the Database", boxes[1]);
            

            // A file that does not exist gives only one failure box, with no second box for the
            // DICOM side.
            control.txtSQLitePath.Text = Path.Combine(RepositoryBin, "NoSuch.db");
            boxes = AnsweringBoxes(() => Find<Button>(control, "btnTestDSN").PerformClick());
            Assert.Equal(new[] { "Connection Test Failed: Chosen SQLite DB file is empty or does not exist!" }, boxes);
            window.Close();
        });
    }

    [Fact]
    public void ConnectionStringControl_TestsTheHL7AndDICOMConnectionsOnMariaDB()
    {
        // NewMySql creates the database and returns its connection string; the finally block drops
        // it even when the window part fails.
        string connStr = TestDb.NewMySql("apps_commoncontrols_test");
        try
        {
            WindowThread.Run(() =>
            {
                Form window = new Form { ClientSize = new Size(600, 170) };
                ConnectionStringControl control = new ConnectionStringControl();
                window.Controls.Add(control);
                window.Show();
                // The same string serves both the HL7 and the DICOM connection, and the provider
                // name given here is what ResolveSQLProvider reports.
                control.initView("MySQL_odbc", connStr, connStr);
                Assert.Equal("MySQL_odbc", control.ResolveSQLProvider());
                List<string> boxes = AnsweringBoxes(() =>
                {
                    // Both buttons are clicked within one AnsweringBoxes call, so boxes holds
                    // their results in click order.
                    Find<Button>(control, "btnTestHl7").PerformClick();
                    Find<Button>(control, "btnTestDicom").PerformClick();
                });
                Assert.Equal(new[] { "Connection Test Passed!: ZiKiT Service has successfuly connected to Databas named: apps_commoncontrols_test",
                    "Connection Test Passed!: DicomServer has successfuly connected to the Database" }, boxes);

                // The ODBC prefix with a database name that does not exist makes only the DICOM
                // test fail.
                control.txtDicomStr.Text = TestDb.MySqlOdbc + "Database=apps_commoncontrols_none;";
                boxes = AnsweringBoxes(() => Find<Button>(control, "btnTestDicom").PerformClick());
                Assert.Single(boxes);
                Assert.StartsWith("Connection Test Failed!: DicomServer could not connect to the Database", boxes[0]);
                // the native check's reason is shown
                Assert.Contains("apps_commoncontrols_none", boxes[0]);
                window.Close();
            });
        }
        finally { TestDb.DropMySql("apps_commoncontrols_test"); }
    }

    // A data source name that is not in the list, while another one is selected, clears the
    // selection; the passed strings are kept.
    [Fact]
    public void ConnectionStringControl_InitViewWithADataSourceNotInTheList_KeepsThePassedStrings()
    {
        WindowThread.Run(() =>
        {
            Form window = new Form { ClientSize = new Size(600, 170) };
            ConnectionStringControl control = new ConnectionStringControl();
            window.Controls.Add(control);
            window.Show();
            ComboBox dsn = Find<ComboBox>(control, "cmbDSN");
            // A preselected entry lets the test see initView clear the selection.
            dsn.Items.Add("DicomServer");
            dsn.SelectedIndex = 0;
            // Any box initView shows is answered with OK, and its text is not checked.
            AnsweringBoxes(() => control.initView("MySQL_odbc", "dsn=Other;", "dsn=Other;"));
            Assert.Equal(-1, dsn.SelectedIndex);
            Assert.Equal("dsn=Other;", control.txtDicomStr.Text);
            Assert.Equal("dsn=Other;", control.txtHl7Str.Text);
            window.Close();
        });
    }

    static string NewFolder()
    {
        // A GUID in "N" format (32 hex digits, no hyphens) gives each call its own folder, so
        // tests don't share files.
        string folder = Path.Combine(Path.GetTempPath(), "apps_cc_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void ConfigStorageHandler_ZipsTheSendersConfigurationAndRestoresItInAnotherFolder()
    {
        string source = NewFolder(), destination = NewFolder(), zip = Path.Combine(NewFolder(), "sender.zip");
        // The config names ".251", the suffix of the rule files copied next to it, which the zip
        // has to carry along.
        File.WriteAllText(Path.Combine(source, "ObtaTorSender.exe.config"), "<configuration><appSettings><add key=\"MsgConfigVersion\" value=\".251\"/></appSettings></configuration>");
        foreach (string name in new[] { "msgRules.251", "segDefs.251", "hl7types.xml" })
            File.Copy(Folder + name, Path.Combine(source, name));
        WindowThread.Run(() =>
        {
            List<string> boxes = AnsweringBoxes(() => ConfigStorageHandler.ZipConfigsAndDefinitions(source, zip, StorageType.Sender));
            // Saving shows exactly one box, naming the zip's path.
            Assert.Equal(new[] { "Save Sender configuration: Configuration saved in the file '" + zip + "'" }, boxes);
            bool restored = false;
            // Each box with a No button is answered No, and any other box is closed. Only the last
            // box is checked, because the restore may ask questions before it.
            boxes = AnsweringBoxes(() => restored = ConfigStorageHandler.RestoreConfigsAndDefinitions(destination, zip, StorageType.Sender), "No");
            Assert.True(restored);
            Assert.Equal("Restore Sender configuration: Configuration restored. Application or service will be restarted", boxes.Last());
        });
        // Both folders hold the same file names, sorted because GetFiles gives no fixed order.
        Assert.Equal(Directory.GetFiles(source).Select(Path.GetFileName).OrderBy(n => n), Directory.GetFiles(destination).Select(Path.GetFileName).OrderBy(n => n));
        Assert.Equal(File.ReadAllText(Path.Combine(source, "segDefs.251")), File.ReadAllText(Path.Combine(destination, "segDefs.251")));
        Directory.Delete(source, true);
        Directory.Delete(destination, true);
        Directory.Delete(Path.GetDirectoryName(zip), true);
    }

    // The Mapper's zip: the DICOM templates folder and the last mapping file named in the config
    // come back to their places; a zip without the required files is refused.
    [Fact]
    public void ConfigStorageHandler_MapperZip_RestoresTemplatesAndTheLastMappingFile()
    {
        string source = NewFolder(), destination = NewFolder(), mappings = NewFolder(), zip = Path.Combine(NewFolder(), "mapper.zip");
        string mapping = Path.Combine(mappings, "my.HL7KIT");
        File.WriteAllText(mapping, "<HL7KIT/>");
        // LastXMLPath points at a mapping file outside the source folder, so the zip has to carry
        // a file from another place.
        File.WriteAllText(Path.Combine(source, "ObtaTorMapper.exe.config"), "<configuration><appSettings><add key=\"LastXMLPath\" value=\"" + mapping + "\"/></appSettings></configuration>");
        File.WriteAllText(Path.Combine(source, "DicomServer.db"), "db");
        Directory.CreateDirectory(Path.Combine(source, "DICOMTemplates"));
        File.WriteAllText(Path.Combine(source, "DICOMTemplates", "CT.xml"), "<t/>");
        WindowThread.Run(() =>
        {
            AnsweringBoxes(() => ConfigStorageHandler.ZipConfigsAndDefinitions(source, zip, StorageType.HL7Mapper));
            // Deleting the mapping before restoring shows that the restore brings it back from the
            // zip.
            File.Delete(mapping);
            bool restored = false;
            AnsweringBoxes(() => restored = ConfigStorageHandler.RestoreConfigsAndDefinitions(destination, zip, StorageType.HL7Mapper), "No");
            Assert.True(restored);
            // A Mapper zip restored as Receiver is refused: the call returns false and shows one
            // box.
            List<string> boxes = AnsweringBoxes(() => restored = ConfigStorageHandler.RestoreConfigsAndDefinitions(destination, zip, StorageType.Receiver));
            Assert.False(restored);
            Assert.Equal(new[] { "Restore Receiver configuration: Selected ZIP file doesn't contain required files" }, boxes);
        });
        Assert.Equal("<t/>", File.ReadAllText(Path.Combine(destination, "DICOMTemplates", "CT.xml")));
        Assert.Equal("<HL7KIT/>", File.ReadAllText(mapping));
        // The mapping file returns to its absolute path from the config, not into the destination
        // folder.
        Assert.False(File.Exists(Path.Combine(destination, "my.HL7KIT")));
        foreach (string folder in new[] { source, destination, mappings, Path.GetDirectoryName(zip) })
            Directory.Delete(folder, true);
    }

    // The Mapper's save and restore when its last mapping file is gone or lies in the restored
    // folder itself; the DICOM Mapper's templates restored into a folder that has none yet.
    [Fact]
    public void ConfigStorageHandler_MappingFileGoneOrInTheFolder_AndTemplatesIntoANewFolder()
    {
        string source = NewFolder(), destination = NewFolder(), other = NewFolder(), zips = NewFolder();
        // This time the mapping file lies in the very folder the Mapper zip is restored into.
        string mapping = Path.Combine(destination, "my.HL7KIT");
        File.WriteAllText(mapping, "<HL7KIT/>");
        File.WriteAllText(Path.Combine(source, "ObtaTorMapper.exe.config"), "<configuration><appSettings><add key=\"LastXMLPath\" value=\"" + mapping + "\"/></appSettings></configuration>");
        // These files let the same source folder also be zipped as a DICOM Mapper configuration.
        foreach (string name in new[] { "DicomServer.db", "DICOMMapper.exe.config", "DICOMDefinitions.xml" })
            File.WriteAllText(Path.Combine(source, name), "<x/>");
        Directory.CreateDirectory(Path.Combine(source, "DICOMTemplates"));
        File.WriteAllText(Path.Combine(source, "DICOMTemplates", "CT.xml"), "<t/>");
        string mapperZip = Path.Combine(zips, "mapper.zip"), dicomZip = Path.Combine(zips, "dicom.zip"), goneZip = Path.Combine(zips, "gone.zip");
        WindowThread.Run(() =>
        {
            bool restored = false;
            AnsweringBoxes(() => ConfigStorageHandler.ZipConfigsAndDefinitions(source, mapperZip, StorageType.HL7Mapper));
            AnsweringBoxes(() => restored = ConfigStorageHandler.RestoreConfigsAndDefinitions(destination, mapperZip, StorageType.HL7Mapper), "No");
            Assert.True(restored);
            // The mapping inside the restore target still exists afterwards with its content.
            Assert.Equal("<HL7KIT/>", File.ReadAllText(mapping));

            AnsweringBoxes(() => ConfigStorageHandler.ZipConfigsAndDefinitions(source, dicomZip, StorageType.DICOMMapper));
            restored = false;
            // The folder other has no DICOMTemplates folder yet, so the restore has to create it.
            AnsweringBoxes(() => restored = ConfigStorageHandler.RestoreConfigsAndDefinitions(other, dicomZip, StorageType.DICOMMapper), "No");
            Assert.True(restored);
            Assert.Equal("<t/>", File.ReadAllText(Path.Combine(other, "DICOMTemplates", "CT.xml")));

            File.Delete(mapping);
            // With the mapping file deleted, saving still succeeds with its single box.
            List<string> boxes = AnsweringBoxes(() => ConfigStorageHandler.ZipConfigsAndDefinitions(source, goneZip, StorageType.HL7Mapper));
            Assert.Equal(new[] { "Save HL7Mapper configuration: Configuration saved in the file '" + goneZip + "'" }, boxes);
        });
        // Zip entry names use '/' separators; the templates are in the zip even though the mapping
        // file was gone.
        using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(goneZip))
            Assert.NotNull(archive.GetEntry("DICOMTemplates/CT.xml"));
        foreach (string folder in new[] { source, destination, other, zips })
            Directory.Delete(folder, true);
    }

    // A message loaded while only the message structure view is joined still gets its validity
    // report.
    [Fact]
    public void MessageView_LoadsAMessageWithoutTheEventTypeView()
    {
        WindowThread.Run(() =>
        {
            using (Editor editor = new Editor(text: null))
            {
                // The private _mediator field is read by reflection; setting
                // EventTypeStructureView to null leaves only the message structure view joined.
                vmMediator mediator = (vmMediator)typeof(MessageView).GetField("_mediator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor.View);
                mediator.EventTypeStructureView = null;
                editor.View.LoadMessage(Adt, Folder, ".251", "\r", false);
                Assert.Equal("ADT^A01: valid", editor.Status);
            }
        });
    }

    class DrawnCombo : HL7ComboBox
    {
        /// <summary>
        /// Exposes the protected OnDrawItem, so an item can be drawn into a 120 × 16 bitmap without
        /// the screen.
        /// </summary>
        public Bitmap Draw(int index)
        {
            Bitmap bitmap = new Bitmap(120, 16);
            using (Graphics g = Graphics.FromImage(bitmap))
                OnDrawItem(new DrawItemEventArgs(g, Font, new Rectangle(0, 0, 120, 16), index, DrawItemState.None));
            return bitmap;
        }
    }

    /// <summary>
    /// Gives the smallest R+G+B over all pixels, from 0 for black to 765 for white; black text
    /// gives a value near 0, grey text a higher one.
    /// </summary>
    static int Darkest(Bitmap bitmap)
    {
        int darkest = 255 * 3;
        for (int x = 0; x < bitmap.Width; x++)
            for (int y = 0; y < bitmap.Height; y++)
            {
                Color c = bitmap.GetPixel(x, y);
                darkest = Math.Min(darkest, c.R + c.G + c.B);
            }
        return darkest;
    }

    [Fact]
    public void HL7ComboBox_DrawsTheHandlersTextGreyedWhenDisabledAndMarkedWhenInUse()
    {
        WindowThread.Run(() =>
        {
            DrawnCombo combo = new DrawnCombo();
            combo.Items.AddRange(new object[] { "in use", "disabled", "plain" });
            Bitmap plainWithoutHandler = combo.Draw(2);
            List<int> asked = new List<int>();
            // The handler gives the text and flags by index: item 0 is in use, item 1 disabled,
            // item 2 plain.
            combo.GetItemValuesHandler = (int idx, out bool inUse, out bool enabled) =>
            {
                asked.Add(idx);
                inUse = idx == 0;
                enabled = idx != 1;
                return "Item " + idx;
            };
            Bitmap inUseItem = combo.Draw(0), disabled = combo.Draw(1), plain = combo.Draw(2);
            // The handler is asked once for each item drawn, in drawing order.
            Assert.Equal(new[] { 0, 1, 2 }, asked);
            // Pixel (119, 0) at the top-right corner is background: InUseColor for the item in
            // use, white for the plain one.
            Assert.Equal(HL7UIDefinitions.InUseColor.ToArgb(), inUseItem.GetPixel(119, 0).ToArgb());
            Assert.Equal(Color.White.ToArgb(), plain.GetPixel(119, 0).ToArgb());
            // Example: if the plain text's darkest sum is 0, the disabled item's must exceed 100,
            // so its text is drawn greyed.
            Assert.True(Darkest(disabled) > Darkest(plain) + 100);
            Assert.True(Darkest(plainWithoutHandler) < 200);
        });
    }

    // Positions in the text and the trees' nodes, both ways: the segment is the line, the field
    // the separators before the caret (MSH's own separator as MSH-1), a group the lines of its
    // segments; the message's own field separator counts; fields are read and written by number.
    [Fact]
    public void MessageView_SelectionRules_SegmentFieldGroupFromCaretAndBack()
    {
        string adt = Adt + "PR1|1||P1^Scan\rROL|1|AD\rPR1|2||P2\rIN1|1|PLAN\r";
        WindowThread.Run(() =>
        {
            using (Editor editor = new Editor(text: adt))
            {
                string text = editor.Text.Text;
                // Caret 1 is inside "MSH", so the segment is selected. Caret 4 follows "MSH|", one
                // separator, and because MSH's own '|' is MSH-1, one separator means MSH-2.
                editor.Caret(1);
                Assert.Equal("MSH", editor.Message.SelectedNode.Text);
                editor.Caret(4);
                Assert.StartsWith("MSH-2 EncodingCharacters", editor.Message.SelectedNode.Text);
                editor.Caret(text.IndexOf("Doe"));
                Assert.StartsWith("PID-5 ", editor.Message.SelectedNode.Text);
                // "||Doe" starts at PID's fourth '|', so +1 puts the caret after four separators
                // (after PID, 1, the empty field and 12345^^^HOSP^MR), giving PID-4; the caret at
                // "Doe", after five separators, gives PID-5.
                editor.Caret(text.IndexOf("||Doe") + 1);
                Assert.StartsWith("PID-4 ", editor.Message.SelectedNode.Text);

                // MSH-1 is the separator character itself, at position 3 right after "MSH".
                editor.Message.SelectedNode = editor.Node(editor.Message, "ADT", "MSH", "MSH-1");
                Assert.Equal("|", editor.Text.SelectedText);
                Assert.Equal(3, editor.Text.SelectionStart);
                editor.Message.SelectedNode = editor.Node(editor.Message, "ADT", "PV1");
                Assert.Equal("PV1|1|I|W1^101^1", editor.Text.SelectedText);
                TreeNode procedure = editor.Node(editor.Message, "ADT", "PROCEDURE");
                editor.Message.SelectedNode = procedure;
                // A group selects the lines of its segments, joined by '\n' with no trailing line
                // break.
                Assert.Equal("PR1|1||P1^Scan\nROL|1|AD", editor.Text.SelectedText);
                editor.Message.SelectedNode = editor.Message.Nodes[0];
                Assert.Equal(text, editor.Text.SelectedText);
                Assert.Equal(new[] { "MSH", "EVN", "PID", "PV1", "PROCEDURE", "PROCEDURE", "INSURANCE" }, editor.Message.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));

                // The segment index is zero-based (MSH 0, EVN 1, PID 2, PV1 3, PR1 4), and the
                // field number is the position in the line split by '|'. So (4, 3) is PR1-3, while
                // (0, 9) is MSG00001, HL7's MSH-10, because MSH-1 is the separator itself.
                Assert.Equal("P1^Scan", editor.View.GetComponentText(4, 3));
                Assert.Equal("MSG00001", editor.View.GetComponentText(0, 9));
                // PV1 has only three fields, so writing field 5 adds an empty field 4 and then
                // "X": "PV1|1|I|W1^101^1||X".
                editor.View.PlaceTextToMessageBySegmentComponent(3, 5, "X");
                Assert.Equal("PV1|1|I|W1^101^1||X", editor.Text.Lines[3]);
                Assert.True(editor.View.Edited);

                // The first message declares '#' as its field separator in its own MSH and the
                // second uses '|'; both parse as two messages, so each message's separator is read
                // from that message.
                editor.View.LoadMessage(adt.Replace('|', '#') + adt, Folder, ".251", "\r", false);
                Assert.Equal(2, editor.Message.Nodes.Count);
                Assert.Equal(2, editor.View.GetAllMessagesText().Length);
                editor.Caret(editor.Text.Text.IndexOf("Doe"));
                Assert.StartsWith("PID-5 PatientName = Doe", editor.Message.SelectedNode.Text);
                // The node found is PID-5 in the '#' message: its parent is the PID segment, whose
                // parent is the first root.
                Assert.Same(editor.Message.Nodes[0], editor.Message.SelectedNode.Parent.Parent);
            }
        });
    }

    // The mapper's inbound view: an event type's rules (the shipped mapping's too) are marked on its
    // definition and handed to the DB side as node infos; a field the event type lacks gives none;
    // a message of another event type brings that event type through the mapper's handlers.
    [Fact]
    public void MessageView_InMapperMode_MarksRulesAndFollowsTheEventTypeOfAMessage()
    {
        string db = Path.Combine(Path.GetTempPath(), "apps_cc_" + Guid.NewGuid().ToString("N") + ".db");
        // The database service points at a new temporary SQLite file while the shipped mapping's
        // inbound ADTA01 rules are read; the file is deleted before the window part starts.
        DAL.DBService.LoadCurrentDBService(TestDb.NewSQLite(db), "SQLite");
        HL7Rules shipped = new HL7Rules("");
        string err = "";
        shipped.ReloadRulesFromXML(Folder + "built_in_mapping.HL7KIT", ref err);
        shipped.ReadRulesFromLoadedXML(RulesDirection.Inbound, "ADTA01");
        File.Delete(db);
        WindowThread.Run(() =>
        {
            using (Editor editor = new Editor(MessageViewType.Mapper, null))
            {
                List<string> calls = new List<string>();
                List<MsgRule> rules = new List<MsgRule> { new MsgRule("", "PID", "PatientIdentifierList", 3, 1, 0, 0, "N_PATIENT", "patient_id", "ADTA01", "") };
                MessageView view = editor.View;
                // Each handler records a label in calls, so the tests can check which handlers ran
                // and in what order. Loading rules adds the rule list to the view, and selecting
                // an event type reloads the rules with LoadCurrentRules(null). The last argument
                // lists the event types offered.
                view.InitForMapping((r, fromSwitch, rebuild) => { calls.Add("load rules"); rules.ForEach(rule => view.AddRule(rule)); return new List<OpenedMessageFile>(); },
                    () => calls.Add("clear"), (rule, by) => calls.Add("select " + rule.TableField + " " + by), type => calls.Add("before " + type),
                    saved => calls.Add("edited " + saved), type => calls.Add("response " + type), type => { calls.Add("select " + type); view.LoadCurrentRules(null); },
                    (path, utf8) => calls.Add("open " + path), (text, nulls) => calls.Add("test"), new List<string> { "ADTA01", "ORMO01", "ACK" });
                // Loading the structure first loads the rules and then reports "edited False".
                view.LoadStructure("ADTA01", null, true, false, true, false);
                Assert.Equal(new[] { "load rules", "edited False" }, calls);
                TreeNode component = editor.Node(editor.EventType, "ADTA01", "PID", "PID-3 ", "CX.1");
                Assert.Equal(HL7UIDefinitions.InUseColor, component.BackColor);
                Assert.Equal("PID-3.1 (PatientIdentifierList) -> N_PATIENT.patient_id", component.ToolTipText);
                // AddRule returns the node's MessageNodeInfo and stores it in the node's Tag. A
                // field the event type lacks, such as ORC-1 here, gives null.
                MessageNodeInfo info = view.AddRule(new MsgRule("", "PID", "PatientName", 5, 0, 0, 0, "N_PATIENT", "patient_name", "ADTA01", ""));
                Assert.Equal(5, info.FielldIndex);
                Assert.Equal("patient_name", info.RuleInfo.TableField);
                Assert.IsType<MessageNodeInfo>(editor.Node(editor.EventType, "ADTA01", "PID", "PID-5 ").Tag);
                Assert.Null(view.AddRule(new MsgRule("", "ORC", "OrderControl", 1, 0, 0, 0, "N_PATIENT", "x", "ADTA01", "")));
                // A new MsgRule with the same values removes the rule and clears the component's
                // colour.
                view.DeleteRule(new MsgRule("", "PID", "PatientIdentifierList", 3, 1, 0, 0, "N_PATIENT", "patient_id", "ADTA01", ""));
                Assert.Equal(Color.Empty, component.BackColor);
                // The shipped mapping has 11 inbound ADTA01 rules, and each finds its node in the
                // tree.
                Assert.Equal(11, shipped.Rules.Count);
                Assert.All(shipped.Rules, rule => Assert.NotNull(view.AddRule(rule)));

                calls.Clear();
                // Selecting a rule in the list selects its node; selecting a node with a rule
                // calls the select handler with "Structure" as the second argument.
                view.SelectRulesInTheList(rules[0]);
                Assert.Same(component, editor.EventType.SelectedNode);
                editor.EventType.SelectedNode = editor.Node(editor.EventType, "ADTA01", "PID", "PID-5 ");
                Assert.Equal(new[] { "select patient_name Structure" }, calls);

                calls.Clear();
                view.LoadMessage("MSH|^~\\&|RIS|X|PACS|Y|20240101||ORM^O01|2|P|2.5.1\rPID|1||77||Roe^Ann\r", Folder, ".251", "\r", false);
                // A message of another event type first calls the before handler, then the event
                // type selection handler, whose reload calls the rules loader, in that order; both
                // trees then show ORMO01.
                Assert.Equal(new[] { "before ORMO01", "select ORMO01", "load rules" }, calls);
                Assert.Equal("ORMO01", editor.EventType.Nodes[0].Text);
                Assert.Equal("ORM^O01", editor.Message.Nodes[0].Text);
            }
        });
    }
}
