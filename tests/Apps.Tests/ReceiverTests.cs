/*
 * Exercises the receiver's main window end to end. Each test builds a MainForm on the window
 * thread through WithReceiver, sets its controls and clicks Start on a port from
 * DicomTests.FreePort. It then talks to the form over loopback TCP with framed HL7 text and checks
 * the framed answers, the log box and the files written. Each instance gets its own temporary
 * folder, created in the constructor and deleted with its contents in Dispose, so one test's saved
 * files never count in another's assertions. ReadAcks reduces answers to "code control-id text"
 * strings, and WaitForLog pumps the message loop until the log shows a given line.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using HL7Library;
using HL7MSG;
using HL7Receiver;
using IHL7;
using Xunit;

// The receiver's window as its user drives it: MainForm("") (the start behind the licence gate)
// reads ObtaTorReceiver.exe.config and the definitions from the test output folder; each test sets
// its controls, clicks Start and sends to a free port from a client on the window thread.
public class ReceiverTests : IDisposable
{
    /// <summary>
    /// Every frame sent is wrapped in Prefix and Suffix, and ReadAcks counts answers by the Suffix
    /// bytes, so the receiver must answer with the same pair.
    /// </summary>
    static readonly byte[] Prefix = { 0x0B };
    static readonly byte[] Suffix = { 0x1C, 0x0D };
    readonly string Folder = Path.Combine(Path.GetTempPath(), "receiver_" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Builds a three-segment message (MSH, EVN, PID), each ending in a carriage return. controlId
    /// becomes MSH-10, which comes back as MSA-2, so tests match answers to requests by it. The
    /// saved .hl7 files are compared with this exact string.
    /// </summary>
    static string Adt(string controlId, string eventType = "ADT^A01^ADT_A01", string name = "Doe^John")
    {
        return "MSH|^~\\&|RIS|HOSP|RECV|HERE|20240101120000||" + eventType + "|" + controlId + "|P|2.5.1\r"
            + "EVN|A01|20240101120000\rPID|1||12345^^^HOSP^MR||" + name + "||19800101|M\r";
    }

    public ReceiverTests() { Directory.CreateDirectory(Folder); }
    public void Dispose() { Directory.Delete(Folder, true); }

    /// <summary>
    /// Searches nested controls too and takes the first match, so an unknown name throws instead of
    /// giving null.
    /// </summary>
    static T Find<T>(Form form, string name) where T : Control { return (T)form.Controls.Find(name, true)[0]; }

    /// <summary>Shows a new MainForm on the window thread, runs body there and closes it.</summary>
    static void WithReceiver(Action<MainForm> body)
    {
        WindowThread.Run(() =>
        {
            MainForm form = new MainForm("");
            try
            {
                form.Show();
                // The body runs on the window thread, so it may touch controls directly, and the
                // finally block closes the form even when an assertion inside fails.
                body(form);
            }
            finally { form.Close(); }
        });
    }

    /// <summary>Sets the port and the save folder and clicks Start.</summary>
    int Start(MainForm form, bool save)
    {
        int port = DicomTests.FreePort();
        Find<TextBox>(form, "txtListenerPort").Text = port.ToString();
        Find<TextBox>(form, "txtPathToSaveFiles").Text = Folder;
        Find<CheckBox>(form, "chbSaveMessages").Checked = save;
        Find<Button>(form, "btnStart").PerformClick();
        // Start being disabled shows that the click took effect, so a failed start fails here
        // rather than later at Connect.
        Assert.False(Find<Button>(form, "btnStart").Enabled);
        return port;
    }

    static TcpClient Connect(int port)
    {
        TcpClient client = new TcpClient();
        client.Connect(IPAddress.Loopback, port);
        // With this timeout, a missing answer makes a blocking Read throw after ten seconds
        // instead of hanging the test run.
        client.ReceiveTimeout = 10000;
        return client;
    }

    static void SendRaw(Stream stream, params string[] messages)
    {
        // Frames each message on its own and joins the frames into one buffer with a single Write,
        // so several messages can reach the receiver in one read.
        byte[] bytes = messages.SelectMany(m => MLPClientConnecion.Frame(Encoding.ASCII.GetBytes(m), Prefix, Suffix)).ToArray();
        stream.Write(bytes, 0, bytes.Length);
    }

    /// <summary>Reads until count framed answers came; gives each as "MSA-1 MSA-2 MSA-3".</summary>
    static string[] ReadAcks(Stream stream, int count)
    {
        string text = "";
        byte[] buffer = new byte[4096];
        // Counts complete answers by their frame end. For example, with count 2, if the first read
        // brings one frame and half of the next, there is one match, so the loop reads again. A
        // read of 0 means the receiver closed the connection.
        while (Regex.Matches(text, "\x1c\r").Count < count)
        {
            int read = stream.Read(buffer, 0, buffer.Length);
            Assert.True(read > 0, "the connection ended after: " + text);
            text += Encoding.ASCII.GetString(buffer, 0, read);
        }
        // Captures MSA-1, MSA-2 and an optional MSA-3 from a segment that follows a carriage
        // return. Trim drops the trailing space when MSA-3 is empty, so "AA", "MSG1" and "" give
        // "AA MSG1".
        return Regex.Matches(text, @"\rMSA\|([^|\r]*)\|([^|\r]*)\|?([^|\r]*)").Cast<Match>()
            .Select(m => (m.Groups[1].Value + " " + m.Groups[2].Value + " " + m.Groups[3].Value).Trim()).ToArray();
    }

    static string WaitForLog(MainForm form, string text)
    {
        TextBox log = Find<TextBox>(form, "txtLog");
        // Polls up to 200 times at 50 ms, about ten seconds. DoEvents lets queued window updates
        // run, because the test itself occupies the window thread.
        for (int i = 0; i < 200 && !log.Text.Contains(text); i++)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
        Assert.Contains(text, log.Text);
        return log.Text;
    }

    [Fact]
    public void TwoMessagesAreLoggedSavedAsHl7XmlAndV2XmlAndAnsweredAA()
    {
        WithReceiver(form =>
        {
            Find<CheckBox>(form, "chbSaveAsHL7").Checked = true;
            Find<CheckBox>(form, "chbSaveAsXml").Checked = true;
            Find<CheckBox>(form, "chbSaveAsXmlV2").Checked = true;
            int port = Start(form, true);
            IFlavor flavor = FlavorFactory.CreateFlavor("", ".251", "\r");
            using (TcpClient client = Connect(port))
            {
                // As the Sender sends: one connection, each message waits for its answer.
                MLPClientConnecion connection = new MLPClientConnecion(client);
                foreach (string id in new[] { "MSG1", "MSG2" })
                {
                    IMessage message = flavor.CreateMessage();
                    message.Read(Adt(id));
                    connection.SendRequest(message, Prefix, Suffix, 16384, false);
                    // Each request waits for its single answer before the next is sent, so every
                    // answer can be tied to its message.
                    Assert.Equal(new[] { "AA " + id }, ReadAcks(client.GetStream(), 1));
                }
            }
            string log = WaitForLog(form, "MSA|AA|MSG2");
            Assert.Contains("|ADT^A01^ADT_A01|MSG1|", log);
            Assert.Contains("MSA|AA|MSG1", log);

            // Sorting by name is what lets index 0 stand for MSG1 and index 1 for MSG2 in the
            // comparisons below.
            string[] hl7 = Directory.GetFiles(Folder, "*.hl7").OrderBy(f => f).ToArray();
            Assert.Equal(new[] { Adt("MSG1"), Adt("MSG2") }, hl7.Select(File.ReadAllText));
            string v2 = File.ReadAllText(Path.ChangeExtension(hl7[1], null) + "_V2.xml");
            Assert.Contains("<ADT_A01 xmlns=\"urn:hl7-org:v2xml\">", v2);
            Assert.Contains("<MSH.10>MSG2</MSH.10>", v2);
            Assert.Contains("MSG2", File.ReadAllText(Path.ChangeExtension(hl7[1], ".xml")));
            // Six files are two messages times three saved forms: .hl7, .xml and _V2.xml.
            Assert.Equal(6, Directory.GetFiles(Folder).Length);
        });
    }

    [Fact]
    public void AMessageWhoseEventHasNoDefinitionIsAnsweredWithAnErrorAck()
    {
        WithReceiver(form =>
        {
            int port = Start(form, true);
            using (TcpClient client = Connect(port))
            {
                SendRaw(client.GetStream(), Adt("MSG3", "ADT^A99"));
                string[] acks = ReadAcks(client.GetStream(), 1);
                // The undefined event is answered with AE and the error text in MSA-3, and nothing
                // is saved even though saving is on.
                Assert.Equal("AE Parsing Error Event type ADTA99. Structure definition is not defined in msgRules file", acks[0]);
            }
            WaitForLog(form, "Error : Message not processed");
            Assert.Empty(Directory.GetFiles(Folder));
        });
    }

    [Fact]
    public void RunsTheExecutableWithTheSavedFilesPath()
    {
        string script = Path.Combine(Folder, "run.sh"), ran = Path.Combine(Folder, "ran.txt");
        // The script writes its first argument to ran.txt, which shows exactly which path the
        // receiver passed to the executable.
        File.WriteAllText(script, "#!/bin/sh\necho \"$1\" > " + ran + "\n");
        HL7MsgTests.Run("chmod", Folder, "+x run.sh");
        WithReceiver(form =>
        {
            Find<CheckBox>(form, "chbRunExe").Checked = true;
            Find<TextBox>(form, "txtExePath").Text = script;
            // This choice makes the executable receive the _V2.xml file, checked with EndsWith
            // below.
            Find<RadioButton>(form, "rbXmlV2Param").Checked = true;
            int port = Start(form, false);
            using (TcpClient client = Connect(port))
            {
                SendRaw(client.GetStream(), Adt("MSG4"));
                Assert.Equal(new[] { "AA MSG4" }, ReadAcks(client.GetStream(), 1));
            }
            WaitForLog(form, "Information : Started " + script);
        });
        // The executable runs in its own process, so its output may appear after the form is
        // closed; this waits up to five seconds for it.
        for (int i = 0; i < 100 && !File.Exists(ran); i++)
            Thread.Sleep(50);
        // Without "Save in folder" only the file the executable takes is written.
        string file = File.ReadAllText(ran).Trim();
        Assert.EndsWith("_V2.xml", file);
        Assert.Contains("<MSH.10>MSG4</MSH.10>", File.ReadAllText(file));
        // run.sh and ran.txt are not .xml files, so the single match is the _V2.xml file the
        // executable received.
        Assert.Single(Directory.GetFiles(Folder, "*.xml"));
        Assert.Empty(Directory.GetFiles(Folder, "*.hl7"));
    }

    [Fact]
    public void TheAlternativeResponseIsSentInPlaceOfTheAck()
    {
        WithReceiver(form =>
        {
            Find<CheckBox>(form, "chbAltResp").Checked = true;
            Find<TextBox>(form, "txtAltResp").Text = "0x0B 0x06 0x1C 0x0D";
            int port = Start(form, false);
            using (TcpClient client = Connect(port))
            {
                SendRaw(client.GetStream(), Adt("MSG5"));
                byte[] answer = new byte[16];
                // The answer must be exactly these four bytes in place of any ACK; the test
                // expects them to arrive in one read.
                Assert.Equal(4, client.GetStream().Read(answer, 0, answer.Length));
                Assert.Equal(new byte[] { 0x0B, 0x06, 0x1C, 0x0D }, answer.Take(4));
            }
        });
    }

    [Fact]
    public void StopClosesThePortAndTheOpenConnections()
    {
        WithReceiver(form =>
        {
            int port = Start(form, false);
            TcpClient client = Connect(port);
            SendRaw(client.GetStream(), Adt("MSG6"));
            Assert.Equal(new[] { "AA MSG6" }, ReadAcks(client.GetStream(), 1));
            Find<Button>(form, "btnStop").PerformClick();
            // A read of 0 bytes shows that Stop closed the already accepted connection, and the
            // failing Connect below shows that the listener is gone.
            Assert.Equal(0, client.GetStream().Read(new byte[1], 0, 1));
            Assert.Throws<SocketException>(() => Connect(port));
            Assert.True(Find<Button>(form, "btnStart").Enabled);
            client.Close();
        });
    }

    [Fact]
    public void ServesATlsSenderWithATestCertificate()
    {
        // The certificate is removed in the finally block, so a failing test does not leave it in
        // the store.
        X509Certificate2 cert = HL7MsgTests.AddTestCertificate();
        try
        {
            WithReceiver(form =>
            {
                Find<CheckBox>(form, "chbUseTLS").Checked = true;
                Find<TextBox>(form, "txtServerCertificate").Text = cert.Thumbprint;
                Find<ComboBox>(form, "cbCertificatesStore").SelectedIndex = 0;   // CurrentUser
                int port = Start(form, false);
                // Waiting for the "(TLS)" log line ensures the listener is up in TLS mode before
                // the client connects.
                WaitForLog(form, "Listening on port " + port + " (TLS)");
                using (TcpClient client = Connect(port))
                {
                    TLSClientConnecion tls = new TLSClientConnecion(client, new Certificator(cert.Thumbprint, 1, false, ""), false, "");
                    IMessage message = FlavorFactory.CreateFlavor("", ".251", "\r").CreateMessage();
                    message.Read(Adt("MSG7"));
                    tls.SendRequest(message, Prefix, Suffix, 16384, false);
                    // ReadResponse takes its settings from the receiver's configuration file in
                    // the output folder.
                    ConfigurationHandler settings = new ConfigurationHandler(ConfigurationManager.OpenExeConfiguration("ObtaTorReceiver.exe"));
                    string raw;
                    Assert.Equal("ACK^A01", tls.ReadResponse(settings, Prefix, Suffix, out raw).GetMessageType());
                    Assert.Contains("\rMSA|AA|MSG7", raw);
                }
            });
        }
        finally
        {
            HL7MsgTests.RemoveTestCertificate(cert);
        }
    }

    // Framing and answer rules on one connection: a message split over several writes, two
    // messages in one write (answered in order), and a message over the maximum length (rejected,
    // not saved, and the connection goes on).
    [Fact]
    public void FramesAreReadWholeAndOversizeMessagesAreRejected()
    {
        WithReceiver(form =>
        {
            // Adt with the default name is 141 to 142 characters, and a 150-character name makes
            // LONG 283. Only LONG passes 200, with or without the three frame bytes.
            Find<TextBox>(form, "txtMaxMessageLength").Text = "200";
            int port = Start(form, true);
            using (TcpClient client = Connect(port))
            {
                NetworkStream stream = client.GetStream();
                byte[] frame = MLPClientConnecion.Frame(Encoding.ASCII.GetBytes(Adt("SPLIT")), Prefix, Suffix);
                // The first 40 bytes go out alone, and the pause makes it likely that they arrive
                // as a separate read. The receiver must then keep the partial frame until the rest
                // comes.
                stream.Write(frame, 0, 40);
                stream.Flush();
                Thread.Sleep(300);
                stream.Write(frame, 40, frame.Length - 40);
                Assert.Equal(new[] { "AA SPLIT" }, ReadAcks(stream, 1));

                SendRaw(stream, Adt("FIRST"), Adt("SECOND"));
                Assert.Equal(new[] { "AA FIRST", "AA SECOND" }, ReadAcks(stream, 2));

                SendRaw(stream, Adt("LONG", name: new string('X', 150)), Adt("AFTER"));
                string[] acks = ReadAcks(stream, 2);
                // The length is left unpinned because the message states it in its middle. AR
                // rejects only LONG, and the next message on the same connection is still answered
                // AA.
                Assert.StartsWith("AR LONG Message length ", acks[0]);
                Assert.EndsWith("exceeds the maximum message length 200", acks[0]);
                Assert.Equal("AA AFTER", acks[1]);
            }
            // SPLIT, FIRST, SECOND and AFTER are saved, while the rejected LONG is not.
            Assert.Equal(4, Directory.GetFiles(Folder, "*.hl7").Length);
        });
    }
}
