/*
 * Drives the sender's MainForm on one window thread the way a user would, with no real screen
 * input. WithSender builds the form, runs a test body and closes it. Answering runs an action
 * while a WinForms timer answers every box and dialog the action opens. Click combines reflection
 * on MainForm's private menu fields with Answering. Listener plays the remote end over TCP: it
 * records each frame and replies with AckBuilder's ACK or a crafted answer. Each test instance
 * takes its own temp folder and a snapshot of the sender's config file, and Dispose restores both.
 * Tests share the config, the layout file and the definitions in the output folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CommonControls;
using HL7Library;
using HL7MSG;
using HL7Sender;
using IHL7;
using Xunit;

// The sender's window as its user drives it: MainForm reads ObtaTorSender.exe.config and the
// definitions from the test output folder (its working folder); menus are clicked, and a timer
// answers the message boxes, file dialogs and other windows they open. Sends go to a listener on a
// free port that answers as the Receiver does, with AckBuilder's ACKs.
[Collection("Sender")]
public class SenderTests : IDisposable
{
    /// <summary>
    /// Start and end bytes of a frame. MLPClientConnecion.ReadFrame cuts incoming messages with
    /// them, and MLPClientConnecion.Frame wraps the replies with them.
    /// </summary>
    static readonly byte[] Prefix = { 0x0B };
    static readonly byte[] Suffix = { 0x1C, 0x0D };
    /// <summary>
    /// Three segments, each ended by "\r", which is the form Text(form) gives back, so the editor
    /// can be compared with it exactly. Tests make distinct messages by replacing the control id
    /// "MSG00001" in MSH-10, for example with "DROPPED", "FROMXML" or the five answer ids.
    /// </summary>
    const string Adt = "MSH|^~\\&|SENDAPP|SENDFAC|RECVAPP|RECVFAC|20240101120000||ADT^A01^ADT_A01|MSG00001|P|2.5.1\r"
        + "EVN|A01|20240101120000\rPID|1||12345^^^HOSP^MR||Doe^John||19800101|M\r";
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets a fresh folder, which Dispose
    /// removes with everything in it.
    /// </summary>
    readonly string Folder = Path.Combine(Path.GetTempPath(), "sender_" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Read in a field initializer, before any test body rewrites the file, so Dispose can put back
    /// the settings that the RIS flag, a save or a close changed.
    /// </summary>
    readonly string _config = File.ReadAllText("ObtaTorSender.exe.config");

    public SenderTests() { Directory.CreateDirectory(Folder); }

    public void Dispose()
    {
        // Restores the config first, so the next test's MainForm starts from the same settings
        // whatever this test wrote.
        File.WriteAllText("ObtaTorSender.exe.config", _config);
        // The layout file that closing the form writes (see
        // ClosingAsksToSaveEditsAndStoresLayoutAndSettings). File.Delete does nothing when the
        // file is absent.
        File.Delete("ObtaTorSender.ttd");
        Directory.Delete(Folder, true);
    }

    static T Field<T>(MainForm form, string name)
    {
        // Reads a private instance field of MainForm, such as a menu item or a file dialog.
        // GetField returns null for an unknown name, so a misspelt name ends in a
        // NullReferenceException here.
        return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    /// <summary>
    /// Searches the whole control tree. [0] throws when no control has the name.
    /// </summary>
    static T Find<T>(Control parent, string name) where T : Control { return (T)parent.Controls.Find(name, true)[0]; }

    /// <summary>The editor's text with each segment ended by "\r", as in the files.</summary>
    static string Text(MainForm form)
    {
        // The RichTextBox reports line ends as "\n", so they are turned back into the "\r" segment
        // endings the message files use.
        string text = Find<RichTextBox>(form, "txtMessage").Text.Replace("\n", "\r");
        // An empty editor stays "". Otherwise the last segment gets its ending, so
        // "MSH|...\rPID|...|M" becomes "MSH|...\rPID|...|M\r" and equals Adt.
        return text == "" || text.EndsWith("\r") ? text : text + "\r";
    }

    string MessageFile(string name, string text = Adt)
    {
        // Every message file lives in this test's own folder, so tests never read each other's
        // files.
        string path = Path.Combine(Folder, name);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>Shows a new MainForm (on a message file when one is given), runs body and closes it.</summary>
    static void WithSender(string path, Action<MainForm> body)
    {
        // Construction, body and close all run inside this one delegate, so the form, its dialogs
        // and Answering's timer share one thread and one message loop.
        WindowThread.Run(() =>
        {
            // A null path takes the constructor with no arguments, which starts on a new message.
            // Otherwise the constructor that loads the file is used.
            MainForm form = path == null ? new MainForm() : new MainForm(path);
            try
            {
                form.Show();
                body(form);
            }
            finally
            {
                // Runs even when an assertion in body fails. Answering "No" declines an
                // unsaved-changes prompt, so closing never blocks and never rewrites the file
                // under test.
                Answering(() => form.Close(), "No");
            }
        });
    }

    /// <summary>
    /// Runs action while a timer answers each window it opens: message boxes with the button
    /// answer, file dialogs with the file name set on them before, other windows with other.
    /// Returns "caption: text" of each message box.
    /// </summary>
    static List<string> Answering(Action action, string answer = "OK", Action<Form> other = null)
    {
        // Each message box's "caption: text" in the order the boxes appeared. Dialogs answered by
        // other are not recorded.
        List<string> boxes = new List<string>();
        // A WinForms timer ticks on this thread's message loop. While action sits in a modal
        // dialog, that dialog's own loop keeps delivering ticks, which is how the open window gets
        // found and answered.
        using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                // Only visible windows. The list is copied first because clicking a button closes
                // a window and changes Application.OpenForms during the loop.
                foreach (Form window in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                {
                    List<Button> buttons = window.Controls.OfType<Button>().ToList();
                    // Message boxes are recognised by their runtime type name, and their text is
                    // read through a private field, because neither is reachable through a public
                    // member.
                    if (window.GetType().Name == "MessageBoxForm")
                    {
                        boxes.Add(window.Text + ": " + window.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window));
                        // The "&" of a mnemonic is removed before comparing. A box with a single
                        // button has that button clicked whatever answer asks for, so an OK-only
                        // box never hangs a test that answers "No".
                        Button button = buttons.FirstOrDefault(b => b.Text.Replace("&", "") == answer || buttons.Count == 1);
                        // When no button matches, closing the box dismisses it instead.
                        if (button != null)
                            button.PerformClick();
                        else
                            window.Close();
                    }
                    else if (window.GetType().Name == "DialogForm")
                        buttons.First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
                    else if (window.Modal && other != null)
                        other(window);
                }
            };
            // Started before action, because action returns only after every dialog it opened has
            // been closed.
            timer.Start();
            // Disposing the timer at the end of the using block stops it, so windows opened after
            // action returns are not touched.
            action();
        }
        return boxes;
    }

    static List<string> Click(MainForm form, string menuItem, string answer = "OK", Action<Form> other = null)
    {
        // Clicking the menu item runs its handler synchronously inside Answering, so every dialog
        // it opens is answered before Click returns.
        return Answering(() => Field<ToolStripMenuItem>(form, menuItem).PerformClick(), answer, other);
    }

    static void Pump(Func<bool> until)
    {
        // Up to 200 rounds of 20 ms, about 4 s, processing messages between checks. It returns
        // without failing when time runs out; the assertion that follows reports the failure.
        for (int i = 0; i < 200 && !until(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    static IMessage Read(string text)
    {
        // A message object for the ".251" definitions with "\r" as the segment ending. It parses
        // pipe text only.
        IMessage message = FlavorFactory.CreateFlavor("", ".251", "\r").CreateMessage();
        message.Read(text);
        return message;
    }

    static string Ack(string text)
    {
        // The reply the Receiver would give. MSH-3 is "RECV", which the log assertions look for,
        // and MSA carries "AA" and the control id, as in "MSA|AA|MSG00001".
        return new AckBuilder(".251", "\r") { ApplicationName = "RECV" }.BuildAckMessage(Read(text)).ToString();
    }

    /// <summary>
    /// An MLLP listener on a free port of 127.0.0.1: keeps each frame it gets and answers it with
    /// answer(its text), nothing when that is null; with a Certificator it serves TLS.
    /// </summary>
    sealed class Listener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port. Port reads the chosen one back once the
        /// listener has started.
        /// </summary>
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Raw frames in arrival order, added from the connection tasks under a lock on the list
        /// itself.
        /// </summary>
        public readonly List<byte[]> Frames = new List<byte[]>();
        /// <summary>
        /// Incremented atomically once per accepted client. Tests use it to tell a connection kept
        /// open across sends (1) from one connection per send.
        /// </summary>
        public int Connections;
        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }
        /// <summary>
        /// Copies the frames under the same lock and decodes them as UTF-8, which the UTF-8 tests
        /// rely on to see "Müller^Jörg" intact.
        /// </summary>
        public string[] Texts { get { lock (Frames) return Frames.Select(f => Encoding.UTF8.GetString(f)).ToArray(); } }

        public Listener(Func<string, string> answer, Certificator tls = null)
        {
            // Started in the constructor, so Port is valid and connections queue in the backlog
            // before the accept loop runs.
            _listener.Start();
            Task.Run(() =>
            {
                // The loop ends only when Stop makes AcceptTcpClient throw, which ends this task.
                while (true)
                {
                    TcpClient peer = _listener.AcceptTcpClient();
                    Interlocked.Increment(ref Connections);
                    // Each peer is served on its own task, so a connection the sender keeps open
                    // does not stop later connections from being accepted.
                    Task.Run(() =>
                    {
                        using (peer)
                        {
                            // With a Certificator, the stream that its AuthenticateAsServer
                            // returns replaces the plain network stream for both reading and
                            // writing.
                            Stream stream = tls == null ? peer.GetStream() : tls.AuthenticateAsServer(peer);
                            byte[] frame;
                            // A null frame ends this peer's loop, and the using then closes its
                            // socket.
                            while ((frame = MLPClientConnecion.ReadFrame(stream, Prefix, Suffix)) != null)
                            {
                                lock (Frames)
                                    Frames.Add(frame);
                                // Recorded before answering, so Frames also counts messages that
                                // get no reply.
                                string reply = answer(Encoding.UTF8.GetString(frame));
                                // A null reply sends nothing, which is how the missing-ACK timeout
                                // is produced.
                                if (reply != null)
                                {
                                    byte[] bytes = MLPClientConnecion.Frame(Encoding.UTF8.GetBytes(reply), Prefix, Suffix);
                                    stream.Write(bytes, 0, bytes.Length);
                                }
                            }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Stops accepting. Later connection attempts to the port fail, which the wrong-port test
        /// uses while the form stays open. Peers already connected keep being served.
        /// </summary>
        public void Dispose() { _listener.Stop(); }
    }

    /// <summary>
    /// receiveTimeout goes into the form's receive timeout box as text. The answer-rules test
    /// passes "1000" so the silent message times out sooner.
    /// </summary>
    static void SetConnection(MainForm form, int port, string receiveTimeout = "5000")
    {
        Find<TextBox>(form, "txtRemoteApplicationHostName").Text = "127.0.0.1";
        Find<TextBox>(form, "txtRemoteApplicationPort").Text = port.ToString();
        Find<TextBox>(form, "txtReceiveConnectionTimeout").Text = receiveTimeout;
        // With waiting on, every send reads an answer, so success or failure depends on the
        // listener's reply.
        Find<CheckBox>(form, "chbWaitForACK").Checked = true;
    }

    [Fact]
    public void StartsOnANewMessageWithTheVersionsOfTheDefinitionFiles()
    {
        WithSender(null, form =>
        {
            Assert.Equal("ObtaTor Sender  - new message", form.Text);
            Assert.Equal("", Text(form));
            ComboBox versions = Find<ComboBox>(form, "cbMessageConfiguratuionVersions");
            // The combo lists the extensions of the msgRules.* files in the working folder in the
            // order GetFiles returns them, so an added version file shows up here.
            Assert.Equal(Directory.GetFiles(".", "msgRules.*").Select(Path.GetExtension), versions.Items.Cast<string>());
            Assert.Equal(".251", versions.SelectedItem);
            Assert.Equal("2575", Find<TextBox>(form, "txtRemoteApplicationPort").Text);
        });
    }

    [Fact]
    public void OpensHl7AndXmlMessageFilesFromTheMenuAndByDragAndDrop()
    {
        // Three sources whose control ids differ, so each assertion proves which file was loaded.
        string hl7 = MessageFile("adt.hl7"), xml = Path.Combine(Folder, "adt.xml"), dropped = MessageFile("dropped.hl7", Adt.Replace("MSG00001", "DROPPED"));
        // The XML file is made from the pipe message by XMessage.HL7XMLV2, so opening it must give
        // back the same pipe text with id "FROMXML".
        File.WriteAllText(xml, new XMessage("", ".251", "hl7types.xml", "\r", false).HL7XMLV2(Read(Adt.Replace("MSG00001", "FROMXML"))).OuterXml);
        WithSender(null, form =>
        {
            // The dialog's FileName is set before the click, and Answering presses Open, so the
            // menu opens exactly this file.
            Field<OpenFileDialog>(form, "ofd").FileName = hl7;
            Click(form, "openHL7FileToolStripMenuItem");
            Assert.Equal(Adt, Text(form));
            Assert.Equal("ObtaTor Sender  - adt.hl7", form.Text);
            // Opening also validates the message against the selected version's definitions.
            Assert.Equal("ADT^A01: valid", Find<Label>(form, "lblStatus").Text);

            Field<OpenFileDialog>(form, "ofd").FileName = xml;
            Click(form, "openHL7FileToolStripMenuItem");
            Assert.Equal(Adt.Replace("MSG00001", "FROMXML"), Text(form));

            MessageView editor = Field<MessageView>(form, "messageEditor");
            // DragEventArgs carries screen coordinates, so a point inside the editor is converted
            // with PointToScreen.
            Point inEditor = form.PointToScreen(new Point(editor.Left + 10, editor.Top + 10));
            DataObject data = new DataObject(DataFormats.FileDrop, new[] { dropped });
            // The form's private DragDrop handler is called directly, with a FileDrop data object
            // that names one file.
            typeof(MainForm).GetMethod("messageEditor_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { form, new DragEventArgs(data, 0, inEditor.X, inEditor.Y, DragDropEffects.Copy, DragDropEffects.Copy) });
            // The title may change only after the handler returns, so messages are pumped until it
            // names the dropped file.
            Pump(() => form.Text.EndsWith("dropped.hl7"));
            Assert.Equal(Adt.Replace("MSG00001", "DROPPED"), Text(form));
        });
    }

    [Fact]
    public void SavesAsHl7XmlAndHl7V2XmlAndStartsNewMessages()
    {
        string hl7 = MessageFile("adt.hl7"), copy = Path.Combine(Folder, "copy.hl7"), xml = Path.Combine(Folder, "copy.xml"), v2 = Path.Combine(Folder, "v2.xml"), utf8 = Path.Combine(Folder, "utf8.hl7");
        WithSender(hl7, form =>
        {
            RichTextBox text = Find<RichTextBox>(form, "txtMessage");
            // Changing the editor marks the message unsaved. The pump waits for the "*" in the
            // title, so Save finds a changed message.
            text.Text = text.Text.Replace("Doe^John", "Roe^Ann");
            Pump(() => form.Text.EndsWith("*"));
            // Save writes to the file that was opened, without a dialog, and the "*" leaves the
            // title.
            Click(form, "saveToHL7FileToolStripMenuItem");
            Assert.Equal(Adt.Replace("Doe^John", "Roe^Ann"), File.ReadAllText(hl7));
            Assert.Equal("ObtaTor Sender  - adt.hl7", form.Text);

            Field<SaveFileDialog>(form, "sfd").FileName = copy;
            // With a .hl7 name, Save As writes the same pipe text and the title moves to the new
            // file.
            Click(form, "saveAsToolStripMenuItem");
            Assert.Equal(File.ReadAllText(hl7), File.ReadAllText(copy));
            Assert.Equal("ObtaTor Sender  - copy.hl7", form.Text);

            Field<SaveFileDialog>(form, "sfd").FileName = xml;
            // With a .xml name, the message is saved as XML.
            Click(form, "saveAsToolStripMenuItem");
            Assert.Contains("Roe", File.ReadAllText(xml));

            Field<SaveFileDialog>(form, "sfdAsV2").FileName = v2;
            // The v2 XML has a separate dialog field. TryToOpenXML reads the file back to the same
            // pipe text, so the conversion round-trips.
            Click(form, "saveAsHL7V2XMLToolStripMenuItem");
            Assert.Contains("<FN.1>Roe</FN.1>", File.ReadAllText(v2));
            Assert.Equal(Adt.Replace("Doe^John", "Roe^Ann"), Field<MessageView>(form, "messageEditor").TryToOpenXML(v2));

            // With the UTF-8 box checked a message is saved as UTF-8, as Open then reads it back
            // (a system code page such as LANG=C's lacks ü and ö).
            Find<CheckBox>(form, "chbUTF8").Checked = true;
            text.Text = text.Text.Replace("Roe^Ann", "Müller^Jörg");
            Field<SaveFileDialog>(form, "sfd").FileName = utf8;
            Click(form, "saveAsToolStripMenuItem");
            Field<OpenFileDialog>(form, "ofd").FileName = utf8;
            Click(form, "openHL7FileToolStripMenuItem");
            Assert.Equal(Adt.Replace("Doe^John", "Müller^Jörg"), Text(form));

            // The message was saved above, so New clears the editor without a prompt and retitles
            // the window.
            Click(form, "NewMenuItem");
            Assert.Equal("", Text(form));
            Assert.Equal("ObtaTor Sender  - new message", form.Text);
        });
    }

    [Fact]
    public void SendsToAListenerAndShowsItsAA_AWrongPortShowsTheError()
    {
        using (Listener listener = new Listener(Ack))
            WithSender(MessageFile("adt.hl7"), form =>
            {
                SetConnection(form, listener.Port);
                // One success box, and the log holds the received ACK with MSA "AA" and the sent
                // control id.
                List<string> boxes = Click(form, "sendMessageToolStripMenuItem");
                Assert.Equal(new[] { "Messages sent: Messages were sent successfully!!!" }, boxes);
                string log = Find<TextBox>(form, "txtLog").Text;
                Assert.Contains("ACK received: MSH|^~\\&|RECV|", log);
                Assert.Contains("\rMSA|AA|MSG00001", log);
                // The sender names itself and the remote application in MSH-3 to MSH-6.
                Assert.StartsWith("MSH|^~\\&|ObtaTorSender||ObtaTorReceiver||20240101120000|", listener.Texts.Single());

                // Stopping the listener leaves the form pointing at a port that now refuses
                // connections.
                listener.Dispose();
                boxes = Click(form, "sendMessageToolStripMenuItem");
                // The connection failure gives two boxes: first the connect error, then the
                // summary that points to the log.
                Assert.StartsWith("ObtaTor Sender error: An error occurred while connecting: ", boxes[0]);
                Assert.Equal("ObtaTor Sender error: One or more messages were not sent successfully / some ACKs were not received\r\nSee log", boxes[1]);
                Assert.Contains("Error: ", Find<TextBox>(form, "txtLog").Text);
            });
    }

    [Fact]
    public void SendsAsHl7V2XmlAndKeepsTheConnectionOpenedUntilClosed()
    {
        // XML frames cannot be parsed by Read, so they are answered with the ACK of Adt, whose
        // control id is the same.
        using (Listener listener = new Listener(text => text.StartsWith("<") ? Ack(Adt) : Ack(text)))
            WithSender(MessageFile("adt.hl7"), form =>
            {
                SetConnection(form, listener.Port);
                Find<CheckBox>(form, "chbConnOpened").Checked = true;
                // With the box checked, the open button connects at once and logs it before any
                // send.
                Answering(() => Find<Button>(form, "buttonOpenConn").PerformClick());
                Assert.Contains("Connection opened", Find<TextBox>(form, "txtLog").Text);
                // The XML send and the pipe send both travel over the one open connection, so
                // Connections stays at 1.
                Click(form, "sendAsHL7V2XMLToolStripMenuItem");
                Click(form, "sendMessageToolStripMenuItem");
                Assert.StartsWith("<ADT_A01 xmlns=\"urn:hl7-org:v2xml\"><MSH>", listener.Texts[0]);
                Assert.Contains("<MSH.3><HD.1>ObtaTorSender</HD.1></MSH.3>", listener.Texts[0]);
                Assert.StartsWith("MSH|", listener.Texts[1]);
                Assert.Equal(1, listener.Connections);
                // Closing the connection and unchecking the box makes each of the next two sends
                // connect anew: 1 + 2 = 3.
                Find<Button>(form, "buttonCloseConn").PerformClick();
                Assert.EndsWith("Connection closed\r\n", Find<TextBox>(form, "txtLog").Text);
                Find<CheckBox>(form, "chbConnOpened").Checked = false;
                Click(form, "sendMessageToolStripMenuItem");
                Click(form, "sendMessageToolStripMenuItem");
                Assert.Equal(3, listener.Connections);
            });
    }

    [Fact]
    public void SendsOverTlsWithTheCertificateChosenInThePicker()
    {
        // A test certificate is added to the current user's store and removed in finally, even
        // when the test fails.
        X509Certificate2 cert = HL7MsgTests.AddTestCertificate();
        try
        {
            using (Listener listener = new Listener(Ack, new Certificator(cert.Thumbprint, 1, false, "")))
                WithSender(MessageFile("adt.hl7"), form =>
                {
                    SetConnection(form, listener.Port);
                    // The picker lists the current user's store, where the certificate was added.
                    Find<RadioButton>(form, "rbCurrentUser").PerformClick();
                    // The picker is answered through other: the list row whose Tag certificate has
                    // the thumbprint is selected and the dialog is confirmed with DialogResult OK.
                    Answering(() => Find<Button>(form, "selectCert").PerformClick(), other: picker =>
                    {
                        ListView list = picker.Controls.OfType<ListView>().Single();
                        list.Items.Cast<ListViewItem>().First(i => ((X509Certificate2)i.Tag).Thumbprint == cert.Thumbprint).Selected = true;
                        picker.DialogResult = DialogResult.OK;
                    });
                    // The chosen certificate is shown by its thumbprint.
                    Assert.Equal(cert.Thumbprint, Find<TextBox>(form, "txtClientCertificate").Text);
                    // TLS is switched on only after the certificate is chosen. The send then has
                    // to complete a TLS handshake with the listener and get its ACK.
                    Find<CheckBox>(form, "chbUseTLS").Checked = true;
                    Assert.Equal(new[] { "Messages sent: Messages were sent successfully!!!" }, Click(form, "sendMessageToolStripMenuItem"));
                    Assert.Contains("\rMSA|AA|MSG00001", Find<TextBox>(form, "txtLog").Text);
                });
        }
        finally
        {
            HL7MsgTests.RemoveTestCertificate(cert);
        }
    }

    [Fact]
    public void TheRisSimulatorFillsTheOrderTemplate()
    {
        // The config file is rewritten before the form is built, so the RIS menu item is shown.
        // Dispose writes the original back.
        string config = _config.Replace("\"ShowRIS\" value=\"false\"", "\"ShowRIS\" value=\"true\"");
        File.WriteAllText("ObtaTorSender.exe.config", config);
        // Checks the form's default message type, fills the patient and order fields and confirms,
        // all inside the modal RIS window.
        Action<Form> fill = ris =>
        {
            Assert.Equal("ORMO01", Find<ComboBox>(ris, "cbMessageType").Text);
            Find<TextBox>(ris, "txtPatientID").Text = "P777";
            Find<TextBox>(ris, "txtPatientName").Text = "Roe^Ann";
            Find<ComboBox>(ris, "cbSex").Text = "F";
            Find<TextBox>(ris, "txtOrderNumber").Text = "ORD42";
            Find<ComboBox>(ris, "cbDepartment").Text = "LAB";
            Find<Button>(ris, "btnOK").PerformClick();
        };
        WithSender(null, form =>
        {
            Assert.True(Field<ToolStripMenuItem>(form, "cPOERISSimulatorToolStripMenuItem").Available);
            Click(form, "cPOERISSimulatorToolStripMenuItem", other: fill);
            // Lines split on "\r": index 1 is PID, 3 is ORC, 4 is OBR and 6 is ZDS.
            string[] lines = Text(form).Split('\r');
            Assert.StartsWith("PID|1||P777||Roe^Ann||19700101|F", lines[1]);
            Assert.Equal("ORC|NW|ORD42", lines[3]);
            Assert.StartsWith("OBR|1|ORD42||PROC^Procedure|", lines[4]);
            Assert.EndsWith("|LAB", lines[4]);
            // The ZDS UID ends in generated parts of 8, 6 and 3 digits, so only its shape is
            // checked.
            Assert.Matches(@"^ZDS\|1\.2\.3\.4\.\d{8}\.\d{6}\.\d{3}\^ObtaTor\^Application\^DICOM$", lines[6]);
            Assert.Equal("ORM^O01: valid", Find<Label>(form, "lblStatus").Text);

            // The values are offered again; cancelling leaves the message as it was.
            Click(form, "cPOERISSimulatorToolStripMenuItem", "No", ris =>
            {
                Assert.Equal("P777", Find<TextBox>(ris, "txtPatientID").Text);
                Assert.Equal("LAB", Find<ComboBox>(ris, "cbDepartment").Text);
                ris.DialogResult = DialogResult.Cancel;
            });
            Assert.Equal("", Text(form));
        });
    }

    [Fact]
    public void TheVersionComboAndTheUtf8BoxRebuildTheDefinitions()
    {
        // A second version whose msgRules lacks ADT^A01.
        File.WriteAllLines("msgRules.snd", File.ReadAllLines("msgRules.251").Where(l => !l.StartsWith("ADTA01")));
        // The second version keeps the segment definitions of ".251", so the only difference is
        // the missing ADTA01 rule.
        File.Copy("segDefs.251", "segDefs.snd", true);
        try
        {
            using (Listener listener = new Listener(Ack))
                WithSender(MessageFile("adt.hl7", Adt.Replace("Doe^John", "Müller^Jörg")), form =>
                {
                    ComboBox versions = Find<ComboBox>(form, "cbMessageConfiguratuionVersions");
                    // Changing the version reloads the definitions and revalidates the open
                    // message. The status then names the missing rule.
                    versions.SelectedItem = ".snd";
                    Assert.Contains("ADTA01", Find<Label>(form, "lblStatus").Text);
                    versions.SelectedItem = ".251";
                    Assert.Equal("ADT^A01: valid", Find<Label>(form, "lblStatus").Text);

                    // With UTF-8 on, the sent bytes decode as UTF-8 to the umlauted name. Under a
                    // system code page lacking those letters they would not.
                    Find<CheckBox>(form, "chbUTF8").Checked = true;
                    SetConnection(form, listener.Port);
                    Click(form, "sendMessageToolStripMenuItem");
                    Assert.Contains("|Müller^Jörg|", listener.Texts.Single());
                });
        }
        finally
        {
            // Removed so that forms built later list only the shipped versions.
            File.Delete("msgRules.snd");
            File.Delete("segDefs.snd");
        }
    }

    [Fact]
    public void AboutAndSaveMyConfigurationForARestore()
    {
        string zip = Path.Combine(Folder, "sender.zip");
        WithSender(null, form =>
        {
            string about = null;
            // The About window is handled by other: its title is kept and it is closed.
            Click(form, "aboutHL7SenderToolStripMenuItem", other: box => { about = box.Text; box.Close(); });
            Assert.StartsWith("About ", about);

            // The name typed in the form is what the saved zip's config must contain, which shows
            // the form's settings are written before they are zipped.
            Find<TextBox>(form, "txtThisApplicationName").Text = "SAVEDNAME";
            Field<SaveFileDialog>(form, "sfdZip").FileName = zip;
            Assert.Equal(new[] { "Save Sender configuration: Configuration saved in the file '" + zip + "'" }, Click(form, "saveMyConfigurationToolStripMenuItem"));
        });
        // Restore, which the menu follows with a restart of the program, brings the saved name back.
        File.WriteAllText("ObtaTorSender.exe.config", _config);
        TestDb.KeepOnly(zip, "ObtaTorSender.exe.config");
        // The restore runs on a window thread with "No" answering its boxes, and it must report
        // success.
        WindowThread.Run(() => Answering(() => Assert.True(ConfigStorageHandler.RestoreConfigsAndDefinitions(AppDomain.CurrentDomain.BaseDirectory, zip, StorageType.Sender)), "No"));
        Assert.Contains("\"ThisApplicationName\" value=\"SAVEDNAME\"", File.ReadAllText("ObtaTorSender.exe.config"));
    }

    [Fact]
    public void ClosingAsksToSaveEditsAndStoresLayoutAndSettings()
    {
        string hl7 = MessageFile("adt.hl7");
        WindowThread.Run(() =>
        {
            MainForm form = new MainForm(hl7);
            form.Show();
            // Changed while shown, so closing has new size and settings to store.
            form.Width = 777;
            Find<TextBox>(form, "txtRemoteApplicationName").Text = "CLOSED";
            RichTextBox text = Find<RichTextBox>(form, "txtMessage");
            text.Text = text.Text.Replace("Doe", "Poe");
            Pump(() => form.Text.EndsWith("*"));
            // Cancel on the unsaved-changes prompt stops the close, and the form stays visible.
            Assert.Equal(new[] { "ObtaTor Sender: You have not saved your changes!!! \r\nDo you want to save it before exit?" }, Answering(form.Close, "Cancel"));
            Assert.True(form.Visible);
            // Yes saves the edit to the opened file, then the form closes and is disposed.
            Answering(form.Close, "Yes");
            Assert.True(form.IsDisposed);
        });
        Assert.Contains("Poe", File.ReadAllText(hl7));
        Assert.Contains("\"RemoteApplicationName\" value=\"CLOSED\"", File.ReadAllText("ObtaTorSender.exe.config"));
        // Line index 3 of the layout file holds the window width.
        Assert.Equal("777", File.ReadAllLines("ObtaTorSender.ttd")[3]);
    }

    // The answer rules, one message each in one send, each waiting for its answer: an ACK without
    // MSA counts as delivered, AE and AR are errors with MSA-3 in the log, another message type
    // is a response, and no answer within the receive timeout is a missing ACK.
    [Fact]
    public void AnswersAreCheckedForMsaAeArOtherMessagesAndTimeouts()
    {
        // Each message is answered according to its own MSH-10, so one send exercises all five
        // rules.
        Func<string, string> answer = text =>
        {
            string ack = Ack(text);
            IMessage message = Read(text);
            // MSH-10 is read from the first segment.
            message.ReadFirstSegm();
            switch (message.ReadFieldValue(10))
            {
                // Cut right after the segment ending before MSA: "MSH|...\rMSA|AA|NOMSA\r" becomes
                // "MSH|...\r".
                case "NOMSA": return ack.Substring(0, ack.IndexOf("\rMSA") + 1);
                // The ACK's "|AA|AE", which is the code followed by the control id, becomes MSA-1
                // "AE" with MSA-3 "Unknown patient", the text the log must show.
                case "AE": return ack.Replace("|AA|AE", "|AE|AE|Unknown patient");
                case "AR": return ack.Replace("|AA|AR", "|AR|AR|Rejected");
                // Echoing the message answers with an ADT instead of an ACK, which the sender logs
                // as a response message.
                case "OTHER": return text;
                default: return null;
            }
        };
        // Five messages in one file. The sender sends them one by one, so the listener gets five
        // frames.
        string messages = string.Concat(new[] { "NOMSA", "AE", "AR", "OTHER", "SILENT" }.Select(id => Adt.Replace("MSG00001", id)));
        using (Listener listener = new Listener(answer))
            WithSender(MessageFile("five.hl7", messages), form =>
            {
                // A 1000 timeout keeps the wait for the SILENT message short.
                SetConnection(form, listener.Port, "1000");
                List<string> boxes = Click(form, "sendMessageToolStripMenuItem");
                Assert.Equal(new[] { "ObtaTor Sender error: One or more messages were not sent successfully / some ACKs were not received\r\nSee log" }, boxes);
                string log = Find<TextBox>(form, "txtLog").Text;
                Assert.Contains("ACK received: MSH|^~\\&|RECV|", log);
                Assert.Contains("ACK was recieved, but with error: \r\nUnknown patient\r\n", log);
                Assert.Contains("ACK was recieved, but with error: \r\nRejected\r\n", log);
                Assert.Contains("Response message received: MSH|^~\\&|ObtaTorSender|", log);
                Assert.Contains("No ACK was recieved in response to outbound message: SILENT\r\n", log);
                Assert.Equal(5, listener.Frames.Count);
            });
    }
}
