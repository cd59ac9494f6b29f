using HL7Library;
using HL7MSG;
using IHL7;
using RZ.LicenseLib;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace HL7Receiver
{
    /// <summary>
    /// The receiver's window: listens on the listener port for HL7 messages framed by the MLLP
    /// prefix and suffix (inside TLS when set), logs, saves and runs each message as
    /// ProcessConfiguration says, and answers it with an ACK or the alternative response.
    /// </summary>
    public partial class MainForm : Form
    {
        private string PathToVers;
        private ConfigurationHandler ch;
        private TcpListener listener;
        /// <summary>
        /// Connections being served, closed by Stop.
        /// </summary>
        private List<TcpClient> clients = new List<TcpClient>();
        private ProcessConfiguration _pc;
        private AckBuilder _ackBuilder;
        /// <summary>
        /// Set only when TLS is used; each connection is then authenticated as a server through it.
        /// </summary>
        private Certificator _certificator;
        private byte[] _prefix;
        private byte[] _suffix;
        private int _maxMessageLength;
        private int _fileCounter;

        public MainForm(string EvalMessage)
        {
            InitializeComponent();
            // The licence message (e.g. "will expire") is shown with Register beside it; an empty
            // message hides both.
            lblExpirationDays.Text = EvalMessage;
            btnRegister.Visible = EvalMessage != "";
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            Logger.LogEvent += logToTextLog;
            try
            {
                // The folder of the executable, cut from the command line at its last backslash;
                // the definitions, hl7types.xml and the .config are there.
                PathToVers = Environment.GetCommandLineArgs()[0];
                PathToVers = PathToVers.Remove(PathToVers.LastIndexOf(@"\") + 1);
                ch = new ConfigurationHandler(ConfigurationManager.OpenExeConfiguration(Path.Combine(PathToVers, "ObtaTorReceiver.exe")));
                LoadAllConfigValues();
            }
            catch (Exception ex)
            {
                Logger.Error("Settings could not be read", ex, 1);
            }
            SetListening(false);
        }

        private string Setting(string keyName, string defaultValue)
        {
            KeyValueConfigurationElement element = ch.InitialConfig.AppSettings.Settings[keyName];
            return element != null ? element.Value : defaultValue;
        }

        private void LoadAllConfigValues()
        {
            foreach (string file in Directory.GetFiles(Path.Combine(Environment.CurrentDirectory, PathToVers), "msgRules.*"))
                cbMessageConfiguratuionVersions.Items.Add(Path.GetExtension(file));
            cbMessageConfiguratuionVersions.SelectedItem = ch.MessagesVersion;
            if (cbMessageConfiguratuionVersions.SelectedIndex < 0 && cbMessageConfiguratuionVersions.Items.Count > 0)
                cbMessageConfiguratuionVersions.SelectedIndex = 0;

            txtListenerPort.Text = ch.ListenerPort.ToString();
            txtMLPEnvelopePrefix.Text = ch.MLPEnvelopePrefix;
            txtMLPEnvelopeSuffix.Text = ch.MLPEnvelopeSuffix;
            txtSegmentSeparator.Text = Setting("SegmentSeparator", "0xD");
            txtMaxMessageLength.Text = ch.MaxMessageLength.ToString();
            chbUTF8.Checked = ch.IsUTF8;
            chbUseTLS.Checked = ch.UseTLS;
            txtServerCertificate.Text = ch.HL7CertificateName;
            // Items are StoreLocation CurrentUser (1) and LocalMachine (2).
            cbCertificatesStore.SelectedIndex = ch.CertificatesStore == 1 ? 0 : 1;

            chbSaveMessages.Checked = ch.SaveMessages;
            txtPathToSaveFiles.Text = ch.PathToSaveFiles;
            chbSaveAsHL7.Checked = Setting("SaveAsHL7", "true") == "true";
            chbSaveAsXml.Checked = Setting("SaveAsXml", "false") == "true";
            chbSaveAsXmlV2.Checked = Setting("SaveAsXmlV2", "false") == "true";
            chbRunExe.Checked = Setting("RunExe", "false") == "true";
            txtExePath.Text = Setting("ExePath", "");
            string exeParameter = Setting("ExeParameter", "HL7");
            rbXmlParam.Checked = exeParameter == "XML";
            rbXmlV2Param.Checked = exeParameter == "XMLV2";
            rbHL7Param.Checked = !rbXmlParam.Checked && !rbXmlV2Param.Checked;
            chbAltResp.Checked = Setting("SendAlternativeResponse", "false") == "true";
            txtAltResp.Text = Setting("AlternativeResponseMessage", "");
        }

        /// <summary>
        /// Space-separated hex codes (as "0x1C 0x0D") as bytes.
        /// </summary>
        private static byte[] HexBytes(string hexValues)
        {
            return Array.ConvertAll(ConfigurationHandler.GetSegmentSeparator(hexValues).ToCharArray(), c => (byte)c);
        }

        private void logToTextLog(Logger.LogEventArgs e)
        {
            // Entries come from the connections' threads too; segments end with CR, shown as lines.
            if (IsHandleCreated)
                BeginInvoke(new Action(() => txtLog.AppendText(e.Type.ToString() + " : " + e.Message.Replace("\r\n", "\r").Replace("\r", Environment.NewLine))));
        }

        private void SetListening(bool listening)
        {
            btnStart.Enabled = !listening;
            btnStop.Enabled = listening;
            grpListener.Enabled = !listening;
            grpProcessing.Enabled = !listening;
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            try
            {
                string segmentSeparator = ConfigurationHandler.GetSegmentSeparator(txtSegmentSeparator.Text.Trim());
                string msgVers = cbMessageConfiguratuionVersions.Text;
                _prefix = HexBytes(txtMLPEnvelopePrefix.Text);
                _suffix = HexBytes(txtMLPEnvelopeSuffix.Text);
                _maxMessageLength = Convert.ToInt32(txtMaxMessageLength.Text);
                _pc = new ProcessConfiguration(chbSaveMessages.Checked, txtPathToSaveFiles.Text.Trim(), chbSaveAsHL7.Checked, chbSaveAsXml.Checked,
                    chbRunExe.Checked, txtExePath.Text.Trim(), rbHL7Param.Checked, rbXmlParam.Checked, chbAltResp.Checked, HexBytes(txtAltResp.Text),
                    chbSaveAsXmlV2.Checked, rbXmlV2Param.Checked, PathToVers, msgVers, segmentSeparator, chbUTF8.Checked);
                _ackBuilder = new AckBuilder(msgVers, segmentSeparator);
                _ackBuilder.ApplicationName = ch.ApplicationName;
                _ackBuilder.Facility = ch.Facility;
                _ackBuilder.GetSendingFromIncomingMessage = ch.GetSendingFromIncomingMessage;
                _certificator = null;
                if (chbUseTLS.Checked)
                {
                    _certificator = new Certificator(txtServerCertificate.Text.Trim(), cbCertificatesStore.SelectedIndex + 1, ch.VerifyClientCertificate, ch.PathToClientCertificates);
                    if (!_certificator.ServerCertificateFound)
                        throw new Exception("HL7 certificate not found");
                }
                listener = new TcpListener(IPAddress.Any, Convert.ToInt32(txtListenerPort.Text));
                listener.Start();
                new Thread(AcceptConnections) { IsBackground = true }.Start(listener);
                Logger.Information("Listening on port " + txtListenerPort.Text + (_certificator != null ? " (TLS)" : ""), 2);
                SetListening(true);
            }
            catch (Exception ex)
            {
                Logger.Error("Listening could not start", ex, 3);
            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            StopListening();
        }

        private void StopListening()
        {
            if (listener == null)
                return;
            listener.Stop();
            listener = null;
            lock (clients)
            {
                foreach (TcpClient client in clients)
                    client.Close();
                clients.Clear();
            }
            Logger.Information("Listening stopped", 4);
            SetListening(false);
        }

        private void AcceptConnections(object server)
        {
            try
            {
                while (true)
                {
                    TcpClient client = ((TcpListener)server).AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    new Thread(Serve) { IsBackground = true }.Start(client);
                }
            }
            catch (Exception)
            {
                // Stop closed the listener.
            }
        }

        /// <summary>
        /// Answers each message of one connection until the peer closes it or Stop does.
        /// </summary>
        private void Serve(object state)
        {
            TcpClient client = (TcpClient)state;
            try
            {
                Stream stream = _certificator != null ? _certificator.AuthenticateAsServer(client) : client.GetStream();
                List<byte> pending = new List<byte>();
                byte[] data;
                while ((data = ReadMessage(stream, _prefix, _suffix, pending)) != null)
                {
                    byte[] answer = ProcessMessage(data);
                    stream.Write(answer, 0, answer.Length);
                    stream.Flush();
                }
            }
            catch (Exception ex)
            {
                if (listener != null)
                    Logger.Error("Connection closed", ex, 5);
            }
            finally
            {
                lock (clients)
                    clients.Remove(client);
                client.Close();
            }
        }

        /// <summary>
        /// Reads the next message between prefix and suffix. The bytes read after its suffix stay
        /// in pending for the next call, so a message split over several reads and several
        /// messages in one read are all read whole. Without a suffix a message ends when the peer
        /// stops sending. Null when the connection ends.
        /// </summary>
        private static byte[] ReadMessage(Stream stream, byte[] prefix, byte[] suffix, List<byte> pending)
        {
            byte[] buffer = new byte[4096];
            while (true)
            {
                int start = MLPClientConnecion.IndexOf(pending, prefix, 0);
                int end = start < 0 || suffix.Length == 0 ? -1 : MLPClientConnecion.IndexOf(pending, suffix, start + prefix.Length);
                int read = end >= 0 ? 0 : stream.Read(buffer, 0, buffer.Length);
                if (end < 0 && read <= 0 && suffix.Length == 0 && start >= 0 && pending.Count > start + prefix.Length)
                    end = pending.Count;
                if (end >= 0)
                {
                    byte[] data = pending.GetRange(start + prefix.Length, end - start - prefix.Length).ToArray();
                    pending.RemoveRange(0, Math.Min(pending.Count, end + suffix.Length));
                    return data;
                }
                if (read <= 0)
                    return null;
                for (int i = 0; i < read; i++)
                    pending.Add(buffer[i]);
            }
        }

        /// <summary>
        /// Logs, saves and runs one message and returns the answer to send: the framed AA ACK or
        /// the alternative response bytes as they are; an AE ACK when the message cannot be read
        /// (e.g. its event has no definition) or processed; an AR ACK when it is longer than the
        /// maximum message length.
        /// </summary>
        private byte[] ProcessMessage(byte[] data)
        {
            ProcessConfiguration pc = _pc;
            Logger.Information("Received: " + (pc.IsUTF8 ? Encoding.UTF8.GetString(data) : Encoding.Default.GetString(data)), 10);
            IMessage msg = null;
            IMessage ack;
            try
            {
                IMessage received = pc.XMess.Flavor.CreateMessage();
                received.Read(data, pc.IsUTF8);
                msg = received;
                if (_maxMessageLength > 0 && data.Length > _maxMessageLength)
                {
                    ack = _ackBuilder.BuildRejectMessage(msg, AckBuilder.ErrorType.MessageParseFailed,
                        "Message length " + data.Length + " exceeds the maximum message length " + _maxMessageLength);
                }
                else
                {
                    SaveAndRun(msg, data, pc);
                    if (pc.SendAlternativeResponseMessage)
                    {
                        Logger.Information("Answered with the alternative response", 11);
                        return pc.AlternativeResponseMessageBuffer;
                    }
                    ack = _ackBuilder.BuildAckMessage(msg);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Message not processed", ex, 12);
                AckBuilder.ErrorType error = ex is ReadException readError && readError.Code == StatusCode.BAD_MSG_TYPE
                    ? AckBuilder.ErrorType.MessageTypeNotSupported : AckBuilder.ErrorType.MessageParseFailed;
                // Without a read message the ACK says "Parsing Error" where its ids would be.
                ack = _ackBuilder.BuildErrorMessage(msg, error, ex.Message);
            }
            Logger.Information("Answered: " + ack.ToString(), 11);
            return MLPClientConnecion.Frame(ack.GetBytes(pc.IsUTF8), _prefix, _suffix);
        }

        /// <summary>
        /// Writes the files asked for (as HL7, XML and HL7 V2.XML) in the files folder, the one the
        /// executable takes too, and starts the executable with that file's path.
        /// </summary>
        private void SaveAndRun(IMessage msg, byte[] data, ProcessConfiguration pc)
        {
            string name = Path.GetFullPath(Path.Combine(pc.FilesFolder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Interlocked.Increment(ref _fileCounter)));
            string hl7File = name + ".hl7", xmlFile = name + ".xml", xmlV2File = name + "_V2.xml";
            if (pc.SaveMess && pc.SaveAsHL7 || pc.RunEXE && pc.HL7Param)
                File.WriteAllBytes(hl7File, data);
            if (pc.SaveMess && pc.SaveAsXml || pc.RunEXE && pc.XmlParam)
                File.WriteAllBytes(xmlFile, msg.GetXMLBytes(pc.IsUTF8));
            if (pc.SaveMess && pc.SaveAsXmlV2 || pc.RunEXE && pc.XmlParamV2)
                pc.XMess.HL7XMLV2(msg).Save(xmlV2File);
            if (pc.RunEXE)
            {
                string file = pc.HL7Param ? hl7File : pc.XmlParam ? xmlFile : xmlV2File;
                Process.Start(new ProcessStartInfo(pc.ExePath, "\"" + file + "\"") { UseShellExecute = false });
                Logger.Information("Started " + pc.ExePath + " " + file, 13);
            }
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            Register reg = new Register(Program._license, lblExpirationDays.Text);
            reg.ShowDialog();
            if (reg.WasActivated)
            {
                // A fresh License reads what the dialog stored.
                Program._license = new License();
                if (Program._license.Check())
                {
                    btnRegister.Visible = false;
                    lblExpirationDays.Text = "";
                }
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            StopListening();
            // Logger's event is static: the closed form must not stay on it.
            Logger.LogEvent -= logToTextLog;
        }
    }
}
