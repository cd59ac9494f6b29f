/*
 * Lets a user edit one or more HL7 messages, open and save them as text or XML, and send them over
 * TCP to a remote application, either plainly or over TLS, optionally waiting for a response to
 * each. On load it opens the executable's configuration and a layout file stored next to the
 * executable, fills the form from both, and then either opens the message file given at start or
 * begins a new message. A send runs SendHL7Message, which calls CheckValuesBeforeSend to parse the
 * form into the envelope, port, timeout and flavor fields, then FillMessagesToSend to turn the
 * editor text into _messagesToSend, then OpenConnection, then a send per message and
 * CheckACKStatus. The fields tcp_client and connection outlive a single send, so an open
 * connection is reused until it is closed. A timer copies the editor's edited flag into Edited and
 * the title asterisk; closing saves the layout, then the configuration.
 */
using CommonControls;
using HL7Library;
using HL7MSG;
using IHL7;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace HL7Sender
{
    public partial class MainForm : Form
    {
        #region private_variables
        /// <summary>
        /// Client connection - can be unsecured (MLP connection) or secured (TLS connection)
        /// </summary>
        private TcpClient tcp_client = null;
        /// <summary>
        /// Connection through which the client application  will communicate with the server
        /// </summary>
        private IClientConnection connection;
        /// <summary>
        /// Current file name for open/save HL7 file
        /// </summary>
        private string CurrentFilePath = "";
        /// <summary>
        /// Messages (strings) that should be send to remote application
        /// </summary>
        private List<IMessage> _messagesToSend;
        /// <summary>
        /// Indicator that user has changed current message
        /// </summary>
        public static bool Edited = false;
        /// <summary>
        /// Folder of the last file chosen in the save dialog. It stays empty until the user saves
        /// through that dialog, and SaveGUI then falls back to the dialog's initial directory.
        /// </summary>
        private string SavePath = "";
        /// <summary>
        /// Executable folder ending in its separator. Configuration files, templates and the layout
        /// file are found by appending names directly to it, so the trailing separator must be
        /// kept.
        /// </summary>
        private string PathToVers;
        /// <summary>
        /// Opened in MainForm_Load. If loading fails before that point it stays null, and
        /// LoadAllConfigValues and SaveAllConfigValues then do nothing.
        /// </summary>
        private Configuration config;
        /// <summary>
        /// Envelope bytes parsed from the prefix and suffix boxes by CheckAndGetPrefixSuffix. They
        /// wrap every sent message and are also passed when reading the response, and they are
        /// refreshed on each send or open.
        /// </summary>
        private byte[] _prefix;
        private byte[] _suffix;
        /// <summary>
        /// These numeric fields hold the last values parsed by CheckValuesBeforeSend; until that
        /// runs they keep their defaults of zero.
        /// </summary>
        private int _maxMessageLength;
        private int _portToSend;
        /// <summary>
        /// Selected message configuration version, always starting with a dot, as SetMessageVersion
        /// guarantees; the leading dot lets it be appended to file names and used as a file
        /// extension pattern.
        /// </summary>
        private string MsgVers;
        private int _sendTimeout;
        private int _ReceiveTimeout;
        /// <summary>
        /// Built by CheckValuesBeforeSend for the current version and segment separator;
        /// FillMessagesToSend creates every outgoing message from it, so it must be built first.
        /// </summary>
        private IFlavor _flavor;
        /// <summary>
        /// Message in HL7 XML version 2.
        /// </summary>
        private XMessage _xMess;
        /// <summary>
        /// Was RIS Simulator started.
        /// </summary>
        private bool RISStarted;
        /// <summary>
        /// Paths to certivicates store for Client & Server cerficates
        /// </summary>
        private int _CurrentCertStore = (int)StoreLocation.LocalMachine;
        /// <summary>
        /// Created once in Load and passed to every simulator dialog, so values entered there carry
        /// over between openings within one session.
        /// </summary>
        private RISSimulatorInfoList _RISList;
        /// <summary>
        /// Delegate used to open HL7 message and call text parser
        /// </summary>
        DelegateOpenFile m_DelegateOpenFile;
        #endregion

        /// <summary>
        /// Used with BeginInvoke in the drop handler so that the dropped file is opened from the
        /// message queue after the drop event has returned.
        /// </summary>
        private delegate void DelegateOpenFile(string s);

        /// <summary>
        /// With no start file, CurrentFilePath stays empty and Load begins a new message.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            CurrentFilePath = "";
        }

        /// <summary>
        /// A start path is kept only if the file exists; the file is opened later in Load, after
        /// the editor has been initialised, and any other path leads to a new message.
        /// </summary>
        public MainForm(string InitMessagePath)
        {
            InitializeComponent();
            if (File.Exists(InitMessagePath))
            {
                CurrentFilePath = InitMessagePath;
            }
        }

        /// <summary>
        /// Appends one "*" to the title to mark unsaved edits; the check keeps repeated calls from
        /// adding more, so "Sender - a.hl7" becomes "Sender - a.hl7*" once and then stays that way.
        /// </summary>
        public void SetAsterisk()
        {
            if (this.Text.Substring(this.Text.Length - 1) != "*")
            {
                this.Text += "*";
            }
        }

        /// <summary>
        /// Steps run in a required order: the version list must be filled before
        /// LoadAllConfigValues selects from it, SetMessageVersion needs config and that selection,
        /// and the editor must be initialised before a message is opened or started. Any exception
        /// stops the remaining steps and shows a message box.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            messageEditor.SetViewMode(MessageViewType.Sender);
            // Library log events are appended to the log box; FormClosed removes this handler
            // again.
            Logger.LogEvent += logToTextLog;
            _RISList = new RISSimulatorInfoList();

            m_DelegateOpenFile = new DelegateOpenFile(OpenHL7MessageFromFile);
            Edited = false;
            messageEditor.Edited = false;
            try
            {
                // Argument 0 is the executable path; everything after the last backslash is cut,
                // so "C:\apps\Sender.exe" becomes "C:\apps\".
                PathToVers = Environment.GetCommandLineArgs()[0];
                PathToVers = PathToVers.Remove(PathToVers.LastIndexOf(@"\") + 1);
                // Without a backslash (Mono on Linux) that is "", which Directory.GetFiles refuses:
                // the working folder, from which the program starts, is meant.
                if (PathToVers == "") PathToVers = "./";
                // The configuration is opened for a fixed executable name in that folder, whatever
                // name the running file has.
                string exename = Path.Combine(PathToVers, "ObtaTorSender.exe");
                config = ConfigurationManager.OpenExeConfiguration(exename);
                // Must run before LoadAllConfigValues, which selects the stored version among
                // these items.
                LoadMsgVersions();
                LoadAllConfigValues();
                LoadGUI();
                // Sets MsgVers and rebuilds _xMess, which MessageViewInit and the following open
                // or new call rely on.
                SetMessageVersion();
                messageEditor.MessageViewInit(PathToVers, MsgVers, ConfigurationHandler.GetSegmentSeparator(txtSegmentSeparator.Text.Trim()), false, chbUTF8.Checked);

                // A start file exists only when the second constructor received a path that
                // existed.
                if (CurrentFilePath != "")
                {
                    OpenHL7MessageFromFile(CurrentFilePath);
                }
                else
                {
                    NewHL7Message();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The timer starts even when loading failed, so edit tracking still works.
            tmr.Start();
        }

        /// <summary>
        /// Appends "Type : message" to the log box with no line break added, so a line ending must
        /// come from the message itself.
        /// </summary>
        private void logToTextLog(Logger.LogEventArgs e)
        {
            txtLog.Text += e.Type.ToString() + " : " + e.Message;
        }

        /// <summary>
        /// Restores the window layout from the layout file, where each line's index picks the
        /// setting: 0 maximized flag, 1 top, 2 left, 3 width, 4 height, 5 editor splitter position,
        /// 6 save dialog folder. SaveGUI writes the same order, and lines after index 6 are
        /// ignored. A missing file is silently skipped by the outer catch, while a line that fails
        /// to convert shows an error and abandons the lines after it, because the inner catch sits
        /// outside the loop.
        /// </summary>
        private void LoadGUI()
        {
            SavePath = "";
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            try
            {
                using (StreamReader sr = File.OpenText(PathToVers + "ObtaTorSender.ttd"))
                {
                    try
                    {
                        string UserInput;
                        // Counts only lines actually read, and the loop ends when ReadLine returns
                        // null at the end of the file.
                        int NumLine = 0;

                        do
                        {
                            UserInput = sr.ReadLine();
                            if (UserInput != null)
                            {
                                switch (NumLine)
                                {
                                    case 0:           // if window was previously maximized, then maximize it

                                        if (UserInput == "true")
                                        {
                                            this.WindowState = FormWindowState.Maximized;
                                        }
                                        break;

                                    case 1:           // top of window

                                        if (UserInput != "-1")  //  -1 is flag, that window was maximized in user mode
                                        {
                                            // A stored "-32000" is replaced by a fixed on-screen
                                            // position of 250.
                                            if (UserInput == "-32000") //  -32000 is flag, that window was minimized
                                                this.Top = 250;                              // we set form location in some fixed point
                                            else
                                                this.Top = Convert.ToInt32(UserInput);    // set location as value from user config
                                        }
                                        break;

                                    case 2:           // left of window

                                        if (UserInput != "-1")
                                        {
                                            if (UserInput == "-32000")
                                                this.Left = 250;
                                            else
                                                this.Left = Convert.ToInt32(UserInput);
                                        }
                                        break;

                                    case 3:           // width of window

                                        if (UserInput != "-1")
                                        {
                                            // Width and height are applied only when the line
                                            // holds a real value, using the same "-1" rule as the
                                            // position.
                                            this.Width = Convert.ToInt32(UserInput);
                                        }
                                        break;

                                    case 4:           // height of window

                                        if (UserInput != "-1")
                                        {
                                            this.Height = Convert.ToInt32(UserInput);
                                        }
                                        break;

                                    case 5:         // position of message view splitter

                                        // This line has no "-1" case, because SaveGUI always
                                        // writes a number here.
                                        messageEditor.SetSpitterPosition(Convert.ToInt32(UserInput));
                                        break;

                                    case 6:         // initial directory of SaveFileDialog

                                        // An empty line keeps the desktop default set before the
                                        // file was read.
                                        if (UserInput != "")
                                        {
                                            sfd.InitialDirectory = UserInput;
                                        }
                                        break;

                                }
                                NumLine++;
                            }

                        }
                        while (UserInput != null);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    finally
                    {
                        sr.Close();
                    }
                }
            }
            catch (Exception)
            {              // skip errors connected to file reading .ttd file
            }
        }

        /// <summary>
        /// Offers to save unsaved edits first; Cancel aborts the open, Yes saves and then
        /// continues, and No discards the edits.
        /// </summary>
        private void openHL7FileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (CheckEditingStatus() == DialogResult.Cancel)
            {
                return;
            }

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // Only one file can be chosen; the dialog's filter offers .hl7, .txt and .xml
                // files.
                OpenHL7MessageFromFile(ofd.FileName);
            }
        }

        private void sendMessageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SendHL7Message(false);
        }

        /// <summary>
        /// A message produced by the simulator, or one that has never been saved, always goes
        /// through the save dialog, so Save never writes over a template or an empty path.
        /// </summary>
        private void saveToHL7FileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool AlwaysSaveAs = RISStarted;
            if (CurrentFilePath == "")
            {            // save message the first time - CurrentFilePath contains path to opened message file
                AlwaysSaveAs = true;
            }
            SaveCurrentHl7messagetoFile(AlwaysSaveAs);
        }

        /// <summary>
        /// Called after user choose file to open.
        /// </summary>
        /// <param name="FilePath"></param>
        private void OpenHL7MessageFromFile(string FilePath)
        {
            SetMessageVersion();
            String HL7MessageText = messageEditor.TryToOpenXML(FilePath);
            if (HL7MessageText != "NotXML" && HL7MessageText == string.Empty)
            {
                return;
            }
            StreamReader objReader = null;
            try
            {
                // Set before reading, so the path is kept even if reading or loading throws.
                CurrentFilePath = FilePath;
                // if file is not in XML format, read message as text
                // send message to messageViewer
                if (HL7MessageText == "NotXML" || HL7MessageText == string.Empty)
                {
                    // The true argument lets a byte order mark in the file override the encoding
                    // chosen by the UTF-8 box.
                    objReader = new StreamReader(FilePath, chbUTF8.Checked ? Encoding.UTF8 : Encoding.Default, true);
                    HL7MessageText = objReader.ReadToEnd();
                }

                Edited = false;
                messageEditor.Edited = false;
                // The asterisk is removed here, and the title is then replaced in full once
                // loading succeeds.
                this.Text = this.Text.Replace("*", "");
                messageEditor.LoadMessage(HL7MessageText, PathToVers, MsgVers, ConfigurationHandler.GetSegmentSeparator(txtSegmentSeparator.Text.Trim()), chbUTF8.Checked, true, false);
                saveAsToolStripMenuItem.Enabled = true;
                saveToHL7FileToolStripMenuItem.Enabled = true;
                this.Text = "ObtaTor Sender  - " + new FileInfo(FilePath).Name;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (objReader != null)
                    objReader.Close();
            }
        }

        /// <summary>
        /// The combo box selection takes precedence; without one, the stored MsgConfigVersion
        /// setting is used. _xMess is rebuilt on every call with the current separator and
        /// encoding, so every XML conversion sees the latest form values.
        /// </summary>
        private void SetMessageVersion()
        {
            if (cbMessageConfiguratuionVersions.SelectedItem != null)
            {
                MsgVers = cbMessageConfiguratuionVersions.SelectedItem.ToString();
            }
            else
            {
                MsgVers = config.AppSettings.Settings["MsgConfigVersion"].Value;
            }
            // Ensures the leading dot: "v251" becomes ".v251" and ".v251" stays unchanged; combo
            // items come from file extensions and already carry the dot.
            if (MsgVers.Substring(0, 1) != ".")
                MsgVers = "." + MsgVers;
            // hl7types.xml is expected in the executable folder.
            _xMess = new XMessage(PathToVers, MsgVers, Path.Combine(PathToVers, "hl7types.xml"), ConfigurationHandler.GetSegmentSeparator(txtSegmentSeparator.Text.Trim()), chbUTF8.Checked);
        }

        #region "ui-values"
        /// <summary>
        /// Check all HL7 client parameters before send message
        /// </summary>
        /// <returns></returns>
        private bool CheckValuesBeforeSendAndFillMessagesToSend()
        {
            // Values must be checked first, because FillMessagesToSend needs the _flavor that
            // CheckValuesBeforeSend creates; the first failure ends the chain.
            if (!CheckValuesBeforeSend())
            {
                return false;
            }
            if (!FillMessagesToSend())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses and validates the form in a fixed order and stops at the first error after
        /// showing a box. As it goes it stores the parsed values in the fields used for sending.
        /// During a send it runs twice, once directly and once through OpenConnection.
        /// </summary>
        private bool CheckValuesBeforeSend()
        {
            // TLS requires a certificate name; whitespace alone counts as empty.
            if (chbUseTLS.Checked && txtClientCertificate.Text.Trim() == "")
            {
                MessageBox.Show("You selected option to use TLS1.2, but didn't set HL7 certificate name!", "HL7 Runtime configuration error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (!CheckAndGetPrefixSuffix(ref _prefix, txtMLPEnvelopePrefix.Text, "Prefix"))
            {
                return false;
            }

            if (!CheckAndGetPrefixSuffix(ref _suffix, txtMLPEnvelopeSuffix.Text, "Suffix"))
            {
                return false;
            }

            try
            {
                // Any Int32 is accepted here; a port outside the valid TCP range is rejected later
                // by Connect, which OpenConnection reports as an out of range error.
                _portToSend = Convert.ToInt32(txtRemoteApplicationPort.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("Remote application port value is not correct!!!", "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            try
            {
                // Empty or non-numeric text makes Convert throw, and that is reported as an
                // invalid value.
                _maxMessageLength = Convert.ToInt32(txtMaxMessageLength.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("Max message length value is not correct!!!", "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            try
            {
                _sendTimeout = Convert.ToInt32(txtSendConnectionTimeout.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("Send timeout value is not correct!!!", "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            try
            {
                _ReceiveTimeout = Convert.ToInt32(txtReceiveConnectionTimeout.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("Receive timeout value is not correct!!!", "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            try
            {
                SetMessageVersion();
                // The folder must hold at least two files ending in the version extension, for
                // example msgRules.v251 and one more file ending in .v251; with fewer files the
                // send stops.
                if (Directory.GetFiles(PathToVers, "*" + MsgVers).Length < 2)
                {
                    MessageBox.Show("One or more of configuration files are not exists!!!\r\n", "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // A flavor built here fixes the version and segment separator for every message
                // parsed in FillMessagesToSend.
                _flavor = FlavorFactory.CreateFlavor(PathToVers, MsgVers, ConfigurationHandler.GetSegmentSeparator(txtSegmentSeparator.Text.Trim()));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Message Configuratuion files are not valid!!!\r\n" + ex.Message, "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses each message text from the editor into a message object and adds it to
        /// _messagesToSend, which SendHL7Message must have created and cleared. A null text array
        /// means there is nothing to send. Any parse exception stops the loop and returns false,
        /// leaving the messages added so far in the list.
        /// </summary>
        private bool FillMessagesToSend()
        {
            try
            {
                string[] messages = messageEditor.GetAllMessagesText();
                if (messages == null)
                {
                    MessageBox.Show("Message is empty!!!", "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                IMessage message = null;
                foreach (string strMessage in messages)
                {
                    message = _flavor.CreateMessage();
                    // With UTF-8 the string is passed as is. Otherwise each char keeps only its
                    // low 8 bits: U+00E9 becomes byte 0xE9, and U+0410 becomes 0x10.
                    if (chbUTF8.Checked)
                    {
                        message.Read(strMessage);
                    }
                    else
                    {
                        char[] cMessage = strMessage.ToCharArray();
                        byte[] bMessage = new byte[cMessage.Length];
                        int i = 0;
                        foreach (char c in cMessage)
                        {
                            bMessage[i] = (byte)c;
                            i++;
                        }
                        message.Read(bMessage, false);
                    }
                    _messagesToSend.Add(message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Message is not valid!!!\r\n" + ex.Message, "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits the text on single spaces, counts the non-empty tokens to size the array, then
        /// parses each token in base 16, where Convert.ToByte accepts an optional "0x" prefix. For
        /// example, "0x0A  1F" gives the tokens "0x0A", "" and "1F", so the result is two bytes, 10
        /// and 31. Empty text yields a zero-length array and true; a non-hex token or one above FF
        /// shows an error and returns false.
        /// </summary>
        private bool CheckAndGetPrefixSuffix(ref byte[] PrefSuff, string StrToParse, string ErrStr)
        {
            try
            {
                string[] sepStrToParse = StrToParse.Split(' ');
                int length = 0;
                for (int i = 0; i < sepStrToParse.Length; i++)
                {
                    if (sepStrToParse[i] != "")
                        length++;
                }
                PrefSuff = new byte[length];
                length = 0;
                for (int i = 0; i < sepStrToParse.Length; i++)         // take 0x06 or 06 string and parse byte value
                {
                    if (sepStrToParse[i] != "")
                    {
                        PrefSuff[length] = Convert.ToByte(sepStrToParse[i], 16);
                        length++;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                MessageBox.Show(ErrStr + " value is not correct!!!", "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Wait for ACK response 
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="IsACK"></param>
        /// <returns></returns>
        private IMessage CheckACKStatus(IClientConnection connection, int msgIdx, out bool IsACK)
        {
            txtLog.Text += "Waiting for ACK\r\n";    // to log window
            IsACK = true;
            // A new configuration handler is built from config for each read, so it reflects the
            // current settings.
            ConfigurationHandler ch = new ConfigurationHandler(config);
            string recievedMessage = "";
            IMessage msg = connection.ReadResponse(ch, _prefix, _suffix, out recievedMessage);
            if (msg == null)
            {
                _messagesToSend[msgIdx].ReadFirstSegm();
                txtLog.Text += "No ACK was recieved in response to outbound message: " + _messagesToSend[msgIdx].ReadFieldValue(10) + "\r\n";    // to log window
                return null;
            }

            // Contains is used, so any message type that includes "ACK" is treated as an
            // acknowledgment.
            if (msg.GetMessageType().Contains("ACK"))      // ResponseMessageType have to be ACK
            {
                // we have ACK message so check its MSA segment
                string segmentName;
                segmentName = msg.ReadFirstSegm();
                while (segmentName != "")
                {
                    if (segmentName == "MSA")
                    {
                        if (msg.ReadFieldValue(1) == "AA")
                        {
                            return msg;
                        }
                        txtLog.Text += "ACK was recieved, but with error: \r\n" + msg.ReadFieldValue(3) + "\r\n";
                        return null;
                    }
                    segmentName = msg.ReadNextSegment();
                }
            }
            else
            {
                IsACK = false;
                return msg;
            }
            return msg;
        }
        #endregion

        /// <summary>
        /// Close connection to remote HL7 server and clean up allocated resources.
        /// </summary>
        /// <returns>true - connection sucsessfuly closed, false - error occurs</returns>
        private bool CloseConnection()
        {
            if (tcp_client != null)
            {
                try
                {
                    tcp_client.Client.Close(500);
                    tcp_client.Close();
                    tcp_client = null;
                    txtLog.Text += "Connection closed\r\n";
                }
                catch (Exception ex)
                {
                    txtLog.Text += "Error: " + ex.Message + "\r\n";
                    tcp_client = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Initialize connection to a remote HL7 server.
        /// </summary>
        /// <returns>true - connection is opened, false - error occurs</returns>
        private bool OpenConnection()
        {
            // This refreshes _portToSend, the timeouts and the envelope bytes from the form into
            // the fields used below; a value it refuses stops the opening.
            if (!CheckValuesBeforeSend())
            {
                return false;
            }
            bool OpenSucceed = false;
            if (tcp_client == null)
            {
                try
                {
                    tcp_client = new TcpClient();
                    tcp_client.Connect(txtRemoteApplicationHostName.Text, _portToSend);
                    // The timeouts are applied after Connect, so they bound sends and reads but
                    // not the connect itself.
                    tcp_client.SendTimeout = _sendTimeout;
                    tcp_client.ReceiveTimeout = _ReceiveTimeout;
                    if (chbUseTLS.Checked)
                    {
                        // The certificate is looked up by name in the store chosen with the radio
                        // buttons; if it is not found, the thrown exception reaches the general
                        // handler below.
                        Certificator certificator = new Certificator(txtClientCertificate.Text, _CurrentCertStore, false, "");
                        if (!certificator.ServerCertificateFound)
                        {
                            throw (new Exception("HL7 certificate not found"));
                        }
                        connection = new TLSClientConnecion(tcp_client, certificator, false, "");
                    }
                    else
                    {
                        connection = new MLPClientConnecion(tcp_client);   //Else we use MLPClientConnecion
                    }
                    OpenSucceed = true;
                    txtLog.Text += "Connection opened\r\n";
                }
                catch (ArgumentNullException e)
                {
                    MessageBox.Show(e.ParamName, e.ParamName + " is not between MinPort and MaxPort.: " + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtLog.Text += "Error: " + e.Message + "\r\n";
                }
                catch (ArgumentOutOfRangeException e)
                {
                    MessageBox.Show(e.ParamName, e.ParamName + " is out of range: " + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtLog.Text += "Error: " + e.Message + "\r\n";
                }
                catch (ObjectDisposedException e)
                {
                    MessageBox.Show(e.ObjectName, e.ObjectName + "  has been closed: " + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtLog.Text += "Error: " + e.Message + "\r\n";
                }
                catch (Exception ex)
                {
                    MessageBox.Show("An error occurred while connecting: " + ex.Message, "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtLog.Text += "Error: " + ex.Message + "\r\n";
                }
            }
            else
            {
                OpenSucceed = true;
            }
            if (OpenSucceed == false)             //If connection not opened,
            {
                tcp_client = null;
            }
            return OpenSucceed;
        }

        /// <summary>
        /// Reuses one list of outgoing messages and clears it on each call. After validation and
        /// parsing it opens or reuses the connection, then for every message stamps the header,
        /// sends it as plain text or as V2 XML, and handles the response. bOK ends true only if the
        /// connection opened and every message was sent and acknowledged as required; an exception
        /// stops the loop at that message.
        /// </summary>
        private void SendHL7Message(bool asXMLV2)
        {
            if (_messagesToSend == null)
            {
                _messagesToSend = new List<IMessage>();
            }
            else
            {
                _messagesToSend.Clear();
            }

            if (!CheckValuesBeforeSendAndFillMessagesToSend())
            {
                messageEditor.ResetSelection();
                return;
            }
            bool bOK = true;
            #region Open_connection
            if (OpenConnection())
            {
                // The log is cleared only once a connection exists, so errors from a failed open
                // stay visible, while the "Connection opened" line is wiped.
                txtLog.Text = string.Empty;
                try
                {
                    IMessage message = null;
                    for (int i = 0; i < _messagesToSend.Count; i++)
                    {
                        // Fields 3 to 6 of each message's header segment are overwritten with the
                        // sender and receiver names and facilities from the form, replacing
                        // whatever the editor text held.
                        message = _messagesToSend[i];

                        // set application in message
                        message.PutField(txtThisApplicationName.Text, 3);
                        message.PutField(txtThisApplicationFacility.Text, 4);
                        message.PutField(txtRemoteApplicationName.Text, 5);
                        message.PutField(txtRemoteApplicationFacility.Text, 6);
                        if (asXMLV2)
                        {
                            // The XML form is produced by _xMess, which CheckValuesBeforeSend
                            // rebuilt through SetMessageVersion, so it matches the current version
                            // and encoding.
                            connection.SendAsXMLV2(_xMess.HL7XMLV2(message).OuterXml, _prefix, _suffix, _maxMessageLength, chbUTF8.Checked);    //Send request message
                        }
                        else
                        {
                            connection.SendRequest(message, _prefix, _suffix, _maxMessageLength, chbUTF8.Checked);    //Send request message
                        }

                        // Without ACK waiting, success is logged as soon as the send call returns.
                        if (chbWaitForACK.Checked)
                        {                   //If "Wait for ACK" set, we have to listen for ACK from server
                            bool IsACK = true;
                            IMessage recievedMessage = CheckACKStatus(connection, i, out IsACK);
                            if (recievedMessage != null)
                            {
                                if (IsACK)
                                {
                                    txtLog.Text += "ACK received: " + recievedMessage.ToString() + "\r\n";
                                }
                                else
                                {
                                    txtLog.Text += "Response message received: " + recievedMessage.ToString() + "\r\n";
                                }
                            }
                            else
                            {
                                // A missing or rejected response marks the whole send as failed,
                                // but the loop still continues with the next message.
                                bOK = false;
                            }
                        }
                        else
                        {     // if ACK was not set
                            txtLog.Text += message.GetMessageType() + " sent successfully \r\n";
                        }
                    }
                }
                catch (Exception ex)
                {
                    txtLog.Text += ex.Message + "\r\n";
                    bOK = false;
                }
                finally
                {
                    // The connection stays open only when "Leave connection opened" is checked,
                    // and a failed TLS send always closes it so the next send connects afresh.
                    if (!chbConnOpened.Checked || (chbUseTLS.Checked && !bOK))
                    {
                        CloseConnection();
                    }
                }
            }
            else
            {
                bOK = false;
            }
            #endregion
            if (bOK)
            {
                MessageBox.Show("Messages were sent successfully!!!", "Messages sent", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("One or more messages were not sent successfully / some ACKs were not received\r\nSee log", "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            messageEditor.ResetSelection();
            // Scrolls the log to its end; the length check keeps Select from getting a negative
            // start on a very short log.
            if (txtLog.Text != null && txtLog.Text.Length > 3)
            {                         // Set caret on End
                txtLog.Select(txtLog.Text.Length - 2, 1);
                txtLog.ScrollToCaret();
            }
        }

        /// <summary>
        /// Builds its own flavor for the current version, independent of _flavor, and concatenates
        /// each message's library XML. With more than one message the parts are wrapped in one
        /// HL7MessagesSet root, so LoadXml gets a single root element; three messages give
        /// &lt;HL7MessagesSet&gt;…three parts…&lt;/HL7MessagesSet&gt;. Any error shows a box, and
        /// no file is written.
        /// </summary>
        private void SaveAsXML(string PathToXML)
        {
            try
            {
                XmlDocument xDoc = new XmlDocument();
                IFlavor flavor = FlavorFactory.CreateFlavor(PathToVers, MsgVers, ConfigurationHandler.GetSegmentSeparator(txtSegmentSeparator.Text.Trim()));
                string[] messages = messageEditor.GetAllMessagesText();
                string MesageSet = string.Empty;
                if (messages != null)
                {
                    foreach (string strMessage in messages)
                    {
                        IMessage message = flavor.CreateMessage();
                        message.Read(strMessage);
                        MesageSet += message.WriteXML();
                    }
                }
                if (messages.Length > 1)
                {
                    MesageSet = "<HL7MessagesSet>" + MesageSet + "</HL7MessagesSet>";
                }
                xDoc.LoadXml(MesageSet);
                xDoc.Save(PathToXML);
                messageEditor.ResetSelection();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Message is not valid!!!\r\n" + ex.Message, "Save XML", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Asks for a path when SaveAs is set or no file is current. A name containing ".xml"
        /// chosen in the dialog goes through SaveAsXML and returns early, without updating
        /// CurrentFilePath or the edited flags. Otherwise a stored path containing ".xml" is
        /// written as V2 XML, and any other path receives the concatenated message texts in the
        /// chosen encoding, overwriting the file.
        /// </summary>
        private void SaveCurrentHl7messagetoFile(bool SaveAs)
        {
            
            if (SaveAs || (!SaveAs && CurrentFilePath == ""))
            { // save message the first time
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    // Remembered so that SaveGUI stores the folder for the next session.
                    SavePath = Path.GetDirectoryName(sfd.FileName);
                    if (sfd.FileName.ToLower().Contains(".xml"))
                    {
                        SaveAsXML(sfd.FileName);
                        return;
                    }
                    CurrentFilePath = sfd.FileName;                             //Save FileName
		    this.Text = "ObtaTor Sender  - " + new FileInfo(CurrentFilePath).Name;
                    // Once a real file name has been chosen, later Save calls write to it instead
                    // of prompting as they do for simulator messages.
                    RISStarted = false;
                }
                else
                {
                    return;
                }
            }
            // Contains is used, so a name such as "a.xml.hl7" is also written as V2 XML.
            if (CurrentFilePath.ToLower().Contains(".xml"))
            {
                SaveAsXMLV2(CurrentFilePath);
                Edited = false;
                messageEditor.Edited = false;
                this.Text = this.Text.Replace("*", "");
            }
            else
            {
                StreamWriter objWriter = null;
                try
                {
                    // false means overwrite. The texts are joined with nothing between them, so
                    // each message keeps only its own separators.
                    objWriter = new StreamWriter(CurrentFilePath, false, chbUTF8.Checked ? Encoding.UTF8 : Encoding.Default);
                    string[] messages = messageEditor.GetAllMessagesText();
                    String MessageContent = string.Empty;
                    if (messages != null)
                    {
                        foreach (string strMessage in messages)
                        {
                            MessageContent += strMessage;
                        }
                    }
                    objWriter.Write(MessageContent);
                    Edited = false;
                    messageEditor.Edited = false;
                    this.Text = this.Text.Replace("*", "");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    if (objWriter != null)
                        objWriter.Close();
                }
                messageEditor.ResetSelection();
            }
        }

        #region "Load_Save_Configuration"
        /// <summary>
        /// Adds the extension of each msgRules.* file in the executable folder as a version, so
        /// "msgRules.v251" adds ".v251". FileInfo.Extension starts at the last dot, and two file
        /// names ending in the same extension add the same item twice.
        /// </summary>
        private void LoadMsgVersions()
        {
            foreach (string file in Directory.GetFiles(PathToVers, "msgRules.*"))
            {
                cbMessageConfiguratuionVersions.Items.Add(new FileInfo(file).Extension);
            }
        }

        /// <summary>
        /// Keys read directly must exist: a missing one throws, which shows one box and leaves all
        /// the later fields at their designer values. Optional keys fall back to defaults, and
        /// several are added to config so that a later save writes them out.
        /// </summary>
        private void LoadAllConfigValues()
        {
            if (config != null)
            {
                try
                {
                    txtThisApplicationName.Text = config.AppSettings.Settings["ThisApplicationName"].Value;
                    txtThisApplicationFacility.Text = config.AppSettings.Settings["ThisApplicationFacility"].Value;
                    txtRemoteApplicationName.Text = config.AppSettings.Settings["RemoteApplicationName"].Value;
                    txtRemoteApplicationFacility.Text = config.AppSettings.Settings["RemoteApplicationFacility"].Value;
                    txtRemoteApplicationHostName.Text = config.AppSettings.Settings["RemoteApplicationHostName"].Value;
                    txtRemoteApplicationPort.Text = config.AppSettings.Settings["RemoteApplicationPort"].Value;
                    txtMLPEnvelopePrefix.Text = config.AppSettings.Settings["MLPEnvelopePrefix"].Value;
                    txtMLPEnvelopeSuffix.Text = config.AppSettings.Settings["MLPEnvelopeSuffix"].Value;
                    txtSendConnectionTimeout.Text = config.AppSettings.Settings["SendConnectionTimeout"].Value;
                    txtReceiveConnectionTimeout.Text = config.AppSettings.Settings["ReceiveConnectionTimeout"].Value;
                    if (config.AppSettings.Settings["SegmentSeparator"] != null)
                    {
                        txtSegmentSeparator.Text = config.AppSettings.Settings["SegmentSeparator"].Value;
                    }
                    else
                    {
                        txtSegmentSeparator.Text = "0xD";
                    }
                    if (cbMessageConfiguratuionVersions.Items.Count > 0)
                    {
                        // The stored value is matched against the items; when it matches none the
                        // text stays empty and the first item is selected. This selection also
                        // fires cbMessageConfiguratuionVersions_SelectedValueChanged before
                        // MessageViewInit has run.
                        cbMessageConfiguratuionVersions.SelectedItem = config.AppSettings.Settings["MsgConfigVersion"].Value;
                        if (cbMessageConfiguratuionVersions.Text == string.Empty)
                        {
                            cbMessageConfiguratuionVersions.SelectedIndex = 0;
                        }
                    }

                    if (config.AppSettings.Settings["MaxMessageLength"] != null)
                    {
                        txtMaxMessageLength.Text = config.AppSettings.Settings["MaxMessageLength"].Value;
                    }
                    else
                    {
                        txtMaxMessageLength.Text = "16384";
                    }
                    // Only the exact text "true" checks the box; any other value leaves it
                    // unchecked.
                    chbWaitForACK.Checked = (config.AppSettings.Settings["WaitForACK"].Value == "true") ? true : false;
                    if (config.AppSettings.Settings["Departments"] == null)
                    {
                        config.AppSettings.Settings.Add("Departments", ",LAB,RA,PATH,PT");
                    }

                    if (config.AppSettings.Settings["ShowRIS"] == null)
                    {
                        config.AppSettings.Settings.Add("ShowRIS", "false");
                    }

                    if (config.AppSettings.Settings["ConnOpened"] == null)
                    {
                        config.AppSettings.Settings.Add("ConnOpened", "false");
                    }
                    else
                    {
                        chbConnOpened.Checked = (config.AppSettings.Settings["ConnOpened"].Value == "true") ? true : false;
                    }

                    if (config.AppSettings.Settings["IsUTF8"] == null)
                    {
                        config.AppSettings.Settings.Add("IsUTF8", "false");
                    }
                    else
                    {
                        chbUTF8.Checked = (config.AppSettings.Settings["IsUTF8"].Value == "true") ? true : false;
                    }

                    // A stored store value that is not a number, or not a valid store location,
                    // leaves LocalMachine in use and makes the certificate name load as empty,
                    // because a name from another store would not match; a valid CurrentUser value
                    // selects its radio button.
                    bool CertStoreParsed = true;
                    if (config.AppSettings.Settings["CertificatesStore"] != null)
                    {
                        try
                        {
                            int certStoreRead = Convert.ToInt32(config.AppSettings.Settings["CertificatesStore"].Value);
                            _CurrentCertStore = certStoreRead;
                            if (!Certificator.IsValidStoreLocationInt(_CurrentCertStore))
                            {             // Default
                                _CurrentCertStore = (int)StoreLocation.LocalMachine;
                                txtClientCertificate.Text = "";
                                CertStoreParsed = false;
                            }
                            else if (certStoreRead == (int)StoreLocation.CurrentUser)
                            {
                                rbCurrentUser.Checked = true;
                            }
                        }
                        catch
                        {
                            CertStoreParsed = false;
                        }
                    }
                    // The name is loaded only when the key exists and the store parsed; both sides
                    // are evaluated, which is harmless here.
                    if ((config.AppSettings.Settings["HL7CertificateName"] != null) & CertStoreParsed)
                    {
                        txtClientCertificate.Text = config.AppSettings.Settings["HL7CertificateName"].Value;
                    }
                    else
                    {
                        txtClientCertificate.Text = "";
                    }

                    if (config.AppSettings.Settings["UseTLS"] == null)
                    {
                        config.AppSettings.Settings.Add("UseTLS", "false");
                    }
                    else
                    {
                        chbUseTLS.Checked = (config.AppSettings.Settings["UseTLS"].Value == "true") ? true : false;
                    }

                    // ShowRIS is guaranteed to exist because the code above adds it when missing.
                    cPOERISSimulatorToolStripMenuItem.Visible = (config.AppSettings.Settings["ShowRIS"].Value == "true") ? true : false;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Writes every form value through ResetOneSettingValue and then saves the whole
        /// configuration. The TLS warning does not stop the save, and any exception skips
        /// config.Save, so none of the changes are written.
        /// </summary>
        private void SaveAllConfigValues()
        {
            if (config != null)
            {
                #region set_params_to_config
                try
                {
                    ResetOneSettingValue("ThisApplicationName", txtThisApplicationName.Text);
                    ResetOneSettingValue("ThisApplicationFacility", txtThisApplicationFacility.Text);
                    ResetOneSettingValue("RemoteApplicationName", txtRemoteApplicationName.Text);
                    ResetOneSettingValue("RemoteApplicationFacility", txtRemoteApplicationFacility.Text);
                    ResetOneSettingValue("RemoteApplicationHostName", txtRemoteApplicationHostName.Text);
                    ResetOneSettingValue("RemoteApplicationPort", txtRemoteApplicationPort.Text);
                    ResetOneSettingValue("MLPEnvelopePrefix", txtMLPEnvelopePrefix.Text);
                    ResetOneSettingValue("MLPEnvelopeSuffix", txtMLPEnvelopeSuffix.Text);
                    ResetOneSettingValue("MaxMessageLength", txtMaxMessageLength.Text);
                    ResetOneSettingValue("SendConnectionTimeout", txtSendConnectionTimeout.Text);
                    ResetOneSettingValue("ReceiveConnectionTimeout", txtReceiveConnectionTimeout.Text);
                    ResetOneSettingValue("SegmentSeparator", txtSegmentSeparator.Text);

                    if (cbMessageConfiguratuionVersions.SelectedItem != null)
                    {
                        // Without a selection the stored version is left as it was.
                        ResetOneSettingValue("MsgConfigVersion", cbMessageConfiguratuionVersions.SelectedItem.ToString());
                    }

                    ResetOneSettingValue("WaitForACK", (chbWaitForACK.Checked) ? "true" : "false");
                    ResetOneSettingValue("ConnOpened", (chbConnOpened.Checked) ? "true" : "false");
                    ResetOneSettingValue("UseTLS", (chbUseTLS.Checked) ? "true" : "false");
                    ResetOneSettingValue("HL7CertificateName", txtClientCertificate.Text);
                    if (chbUseTLS.Checked && txtClientCertificate.Text.Trim() == "")
                    {
                        MessageBox.Show("You selected option to use TLS1.2, but didn't set HL7 certificate name!", "HL7 Runtime configuration error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    ResetOneSettingValue("CertificatesStore", _CurrentCertStore.ToString());
                    ResetOneSettingValue("IsUTF8", (chbUTF8.Checked) ? "true" : "false");
                    config.Save(ConfigurationSaveMode.Full);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                #endregion
            }
        }

        /// <summary>
        /// If new keyValue is setted, remove old and add new. If not exixts, add new
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="newValue"></param>
        private void ResetOneSettingValue(string keyName, string newValue)
        {
            try
            {
                if (config.AppSettings.Settings[keyName].Value != newValue)
                {
                    config.AppSettings.Settings.Remove(keyName);
                    config.AppSettings.Settings.Add(keyName, newValue);
                }
            }
            catch (Exception)
            {
                config.AppSettings.Settings.Add(keyName, newValue);
            }
        }
        #endregion

        /// <summary>
        /// Runs after FormClosing has saved the layout; the logger handler is removed before the
        /// configuration is written.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Logger.LogEvent -= logToTextLog;
            SaveAllConfigValues();
        }

        private void aboutHL7SenderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            About abt = new About();
            abt.ShowDialog();
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveCurrentHl7messagetoFile(true);
        }

        /// <summary>
        /// With unsaved edits the user is asked first: Yes saves, going through the save dialog for
        /// simulator messages; No discards; Cancel keeps the form open and skips saving the layout.
        /// Closing goes on even if the save dialog is cancelled.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Edited)
            {
                DialogResult res = MessageBox.Show("You have not saved your changes!!! \r\nDo you want to save it before exit?", "ObtaTor Sender", MessageBoxButtons.YesNoCancel);
                if (res == DialogResult.Yes)
                {
                    SaveCurrentHl7messagetoFile(RISStarted);
                }
                if (res == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }
            SaveGUI();
        }

        /// <summary>
        /// Save GUI Parameters (such as window pozition and size and splitter position) in the .ttd file in the application folder
        /// </summary>
        private void SaveGUI()
        {
            if (WindowState == FormWindowState.Minimized) return;
            try
            {
                using (StreamWriter sw = File.CreateText(PathToVers + "ObtaTorSender.ttd"))
                {
                    try
                    {
                        bool StateMaximized = (WindowState == FormWindowState.Maximized);

                        sw.WriteLine(StateMaximized ? "true" : "false"); // if we are now in Maximized State - write true and remaining parameters are not valid
                        sw.WriteLine(StateMaximized ? "-1" : this.Top.ToString());   // top of form location
                        sw.WriteLine(StateMaximized ? "-1" : this.Left.ToString());  // left of form location
                        sw.WriteLine(StateMaximized ? "-1" : this.Width.ToString()); // width of form 
                        sw.WriteLine(StateMaximized ? "-1" : this.Height.ToString());// height of form 
                        sw.WriteLine(messageEditor.GetSpitterPosition().ToString()); // Editor Viewer Message/Response splitter position
                        // An empty SavePath falls back to the dialog's initial directory, which
                        // LoadGUI may already have set from the previous layout file.
                        string CurSavePath = SavePath;
                        if (CurSavePath == "")
                        {
                            CurSavePath = sfd.InitialDirectory;
                        }
                        sw.WriteLine(CurSavePath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    finally
                    {
                        sw.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        ///  Check Edited status
        /// </summary>
        private void tmr_Tick(object sender, EventArgs e)
        {
            if (!Edited && messageEditor.Edited)
            {
                Edited = true;
                SetAsterisk();
            }
        }

        /// <summary>
        /// After the save prompt it starts a new message and shows the simulator dialog, whose
        /// AccessibleDescription carries the chosen template name when set. The file
        /// "&lt;name&gt;_Template.hl7" from the executable folder is then opened, and each
        /// non-empty simulator value is placed at its segment and component. RISStarted makes a
        /// later Save ask for a file name.
        /// </summary>
        private void cPOERISSimulatorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (CheckEditingStatus() == DialogResult.Cancel)
            {
                return;
            }
            NewHL7Message();
            RISSimulatorFrm RisForm = new RISSimulatorFrm(config, _RISList);
            RisForm.ShowDialog();
            if (RisForm.AccessibleDescription != null)
            {
                RISStarted = true;
                OpenHL7MessageFromFile(Path.Combine(PathToVers, RisForm.AccessibleDescription + "_Template.hl7"));
                foreach (RISSimulatorInfo riss in _RISList.Items)
                {
                    if (riss.Value != string.Empty)
                    {
                        // For ORMO01, segment 6 component 1 keeps its template text, and only the
                        // "YYYYMMDD.HHMMSS.TTT" placeholder inside it is replaced by the value.
                        if (RisForm.AccessibleDescription == "ORMO01" && riss.SegmentNum == 6 && riss.ComponentNum == 1)
                        {
                            string ComponentValueTemplate = messageEditor.GetComponentText(riss.SegmentNum, riss.ComponentNum);
                            ComponentValueTemplate = ComponentValueTemplate.Replace("YYYYMMDD.HHMMSS.TTT", riss.Value);
                            messageEditor.PlaceTextToMessageBySegmentComponent(riss.SegmentNum, riss.ComponentNum, ComponentValueTemplate);
                        }
                        else
                        {
                            messageEditor.PlaceTextToMessageBySegmentComponent(riss.SegmentNum, riss.ComponentNum, riss.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns No when nothing is edited; otherwise returns the user's answer, saving first on
        /// Yes. Callers only act on Cancel, so a cancelled save dialog after Yes still lets the
        /// action go ahead.
        /// </summary>
        private DialogResult CheckEditingStatus()
        {
            DialogResult res = DialogResult.No;
            if (Edited)
            {
                res = MessageBox.Show("You have not saved your changes!!! \r\nDo you want to save it before other message loading?", "ObtaTor Sender", MessageBoxButtons.YesNoCancel);
                if (res == DialogResult.Yes)
                {
                    SaveCurrentHl7messagetoFile(RISStarted);
                }
            }
            return res;
        }

        private void NewMenuItem_Click(object sender, EventArgs e)
        {
            if (CheckEditingStatus() == DialogResult.Cancel)
            {
                return;
            }
            NewHL7Message();
        }

        /// <summary>
        /// Refreshes the version, starts an empty editor message and clears the edited flags and
        /// CurrentFilePath, so the first Save asks for a file. RISStarted is not changed here.
        /// </summary>
        private void NewHL7Message()
        {
            try
            {
                SetMessageVersion();
                messageEditor.StartNewMessage(MsgVers, ConfigurationHandler.GetSegmentSeparator(txtSegmentSeparator.Text.Trim()), chbUTF8.Checked);
                saveAsToolStripMenuItem.Enabled = true;
                saveToHL7FileToolStripMenuItem.Enabled = true;
                this.Text = "ObtaTor Sender  - new message";
                Edited = false;
                messageEditor.Edited = false;
                messageEditor.ResetStatus();
                CurrentFilePath = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ObtaTor Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Only file drops are accepted, as a copy.
        /// </summary>
        private void messageEditor_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// A drop outside the editor's screen area is ignored, and only the first dropped file is
        /// used. The open is queued with BeginInvoke so the drop event returns before the file
        /// loads, and Activate brings the form to the front. Any exception is swallowed.
        /// </summary>
        private void messageEditor_DragDrop(object sender, DragEventArgs e)
        {
            if (!messageEditor.IfPointIsWithinEditor(this.PointToScreen(messageEditor.Location), e.X, e.Y))
                return;
            try
            {
                Array aomDragFiles = (System.Array)e.Data.GetData(DataFormats.FileDrop);
                if (aomDragFiles != null)
                {
                    // Assume that you have one file in the aomDragFiles
                    string fileName = aomDragFiles.GetValue(0).ToString();
                    if (CheckEditingStatus() == DialogResult.Cancel)
                    {
                        return;
                    }
                    this.BeginInvoke(m_DelegateOpenFile, new object[] { fileName });
                    this.Activate();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Configuratuion version selected by user for drop down list changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbMessageConfiguratuionVersions_SelectedValueChanged(object sender, EventArgs e)
        {
            SetMessageVersion();
            messageEditor.SetCurrentMsgVersion(MsgVers, ConfigurationHandler.GetSegmentSeparator(txtSegmentSeparator.Text.Trim()), false, chbUTF8.Checked);
            messageEditor.UpdateMessage();
        }

        /// <summary>
        /// Opens the connection ahead of time; while tcp_client stays set, later sends reuse it.
        /// </summary>
        private void buttonOpenConn_Click(object sender, EventArgs e)
        {
            OpenConnection();
        }

        private void buttonCloseConn_Click(object sender, EventArgs e)
        {
            CloseConnection();
        }

        /// <summary>
        /// Create XMLDocument from HL7 messageEditor Message and save it as HL7 V2.XML file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void saveAsHL7V2XMLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sfdAsV2.ShowDialog() == DialogResult.OK)
            {
                SaveAsXMLV2(sfdAsV2.FileName);
            }
        }

        /// <summary>
        /// Uses _xMess for both parsing and conversion, so the output follows the version and
        /// encoding of the last SetMessageVersion call. More than one message is wrapped in one
        /// HL7MessagesSet root, as in SaveAsXML.
        /// </summary>
        private void SaveAsXMLV2(string PathToXml)
        {
            try
            {
                XmlDocument xmd = new XmlDocument();
                IMessage message;
                string[] messages = messageEditor.GetAllMessagesText();
                string MesageSet = string.Empty;
                if (messages != null)
                {
                    foreach (string strMessage in messages)
                    {
                        message = _xMess.Flavor.CreateMessage();
                        message.Read(strMessage);
                        MesageSet += _xMess.HL7XMLV2(message).OuterXml;
                    }
                }
                if (messages.Length > 1)
                {
                    MesageSet = "<HL7MessagesSet>" + MesageSet + "</HL7MessagesSet>";
                }
                xmd.LoadXml(MesageSet);
                xmd.Save(PathToXml);
                messageEditor.ResetSelection();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Message is not valid!!!\r\n" + ex.Message, "Save XML", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void sendAsHL7V2XMLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SendHL7Message(asXMLV2: true);
        }

        /// <summary>
        /// User wants to save all his configuration, and send it to another computer. 
        /// We just zip all configuration file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void saveMyConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sfdZip.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    SaveAllConfigValues();
                    ConfigStorageHandler.ZipConfigsAndDefinitions(AppDomain.CurrentDomain.BaseDirectory, sfdZip.FileName, StorageType.Sender);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Save Sender configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Opens the user manual with the shell's associated program; a failure shows the error
        /// together with the file name.
        /// </summary>
        private void userManualToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Process process = Process.Start(HL7UIDefinitions.UserManualFileName);
                if (process != null)
                {
                    process.Refresh();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + HL7UIDefinitions.UserManualFileName);
            }
        }

        /// <summary>
        /// Opens the support page through the shell, which hands the address to the default
        /// browser.
        /// </summary>
        private void supportPortalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Process.Start("https://support-portal.example/");
        }

        /// <summary>
        /// User select zipped configuration to restore.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void restoreMyConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ofdZip.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    SaveAllConfigValues();
                    if (ConfigStorageHandler.RestoreConfigsAndDefinitions(AppDomain.CurrentDomain.BaseDirectory, ofdZip.FileName, StorageType.Sender))
                    {
                        Application.Restart();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Restore ObtaTor Sender configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// A change of encoding rebuilds the version objects and resets the editor. It also fires
        /// when LoadAllConfigValues sets the box.
        /// </summary>
        private void chbUTF8_CheckedChanged(object sender, EventArgs e)
        {
            SetMessageVersion();
            messageEditor.SetCurrentMsgVersion(MsgVers, ConfigurationHandler.GetSegmentSeparator(txtSegmentSeparator.Text.Trim()), false, chbUTF8.Checked);
            messageEditor.Reset(true);
        }

        /// <summary>
        /// The picker searches the currently selected store, and its result replaces the name
        /// shown.
        /// </summary>
        private void selectCert_Click(object sender, EventArgs e)
        {
            txtClientCertificate.Text = Certificator.SelectCertificate(false, (StoreLocation)_CurrentCertStore);
        }

        /// <summary>
        /// The radio button Tag holds the store number: "1" for CurrentUser and "2" for
        /// LocalMachine, the same values as StoreLocation. Switching to another store clears the
        /// certificate name, while clicking the current store keeps it.
        /// </summary>
        private void SwitchCertStore(RadioButton rb)
        {
            int nRadioButtonValue = Convert.ToInt32(rb.Tag);
            if (_CurrentCertStore != nRadioButtonValue)
            {
                txtClientCertificate.Text = "";
                _CurrentCertStore = nRadioButtonValue;
            }
        }

        private void rbLocalMachine_Click(object sender, EventArgs e)
        {
            SwitchCertStore(rbLocalMachine);
        }

        private void rbCurrentUser_Click(object sender, EventArgs e)
        {
            SwitchCertStore(rbCurrentUser);
        }

        /// <summary>
        /// An empty name with TLS checked makes the next send or open stop with the missing
        /// certificate error.
        /// </summary>
        private void btnClearCert_Click(object sender, EventArgs e)
        {
            txtClientCertificate.Text = "";
        }
    }
}
