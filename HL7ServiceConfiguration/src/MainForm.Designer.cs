using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace HL7ServiceConfiguration
{
    partial class MainForm
    {
        private CommonControls.HL7IconButton btnBuiltIn;
        private CommonControls.HL7IconButton btnDICOMServiceHandling;
        private CommonControls.HL7IconButton btnCheckConnection;
        private CommonControls.HL7IconButton btnRstStrs;
        private CommonControls.HL7IconButton btnSaveConnStrs;
        private ToolStripMenuItem toolExitStripMenuItem;
        private ToolStripMenuItem minimizeToTrayToolStripMenuItem;
        private ToolStripMenuItem fileToolStripMenuItem;

        /// <summary>
        /// Puts a control on its parent at (x, y) with the width given and, when given, its text.
        /// </summary>
        internal static T Place<T>(Control parent, T control, int x, int y, int width, string text = null) where T : Control
        {
            control.Location = new Point(x, y);
            control.Width = width;
            if (text != null)
                control.Text = text;
            parent.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// A label and its text box on one row.
        /// </summary>
        private static void PlaceRow(Control parent, Label label, string text, Control box, int x, int y, int labelWidth, int boxWidth)
        {
            Place(parent, label, x, y + 3, labelWidth, text);
            Place(parent, box, x + labelWidth + 3, y, boxWidth);
        }

        /// <summary>
        /// A read-only grid of the columns given, each bound to its data property.
        /// </summary>
        internal static void SetUpGrid(DataGridView grid, Control parent, int x, int y, int width, int height, params DataGridViewColumn[] columns)
        {
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.AutoGenerateColumns = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            grid.BackgroundColor = Color.White;
            grid.MultiSelect = false;
            grid.ReadOnly = true;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.Columns.AddRange(columns);
            Place(parent, grid, x, y, width).Height = height;
        }

        internal static T Column<T>(T column, string name, string dataProperty, string header, int fillWeight = 100) where T : DataGridViewColumn
        {
            column.Name = name;
            column.DataPropertyName = dataProperty;
            column.HeaderText = header;
            column.FillWeight = fillWeight;
            if (column is DataGridViewImageColumn)
            {
                column.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                column.Width = 26;
                column.ToolTipText = "Delete";
            }
            return column;
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.msMain = new CommonControls.HL7MainMenu();
            this.toolSaveStripMenuItem = new ToolStripMenuItem();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.saveConfigurationToolStripMenuItem = new ToolStripMenuItem();
            this.allConfigurationsToolStripMenuItem = new ToolStripMenuItem();
            this.hL7ServiceConfigurationToolStripMenuItem = new ToolStripMenuItem();
            this.dICOMServiceConfigurationsToolStripMenuItem = new ToolStripMenuItem();
            this.dICOMMapperConfigurationToolStripMenuItem = new ToolStripMenuItem();
            this.restoreConfigurationToolStripMenuItem = new ToolStripMenuItem();
            this.restoreAllConfigurationsToolStripMenuItem = new ToolStripMenuItem();
            this.restoreHL7ServiceConfigurationToolStripMenuItem = new ToolStripMenuItem();
            this.restoreDICOMServiceConfigurationToolStripMenuIte = new ToolStripMenuItem();
            this.restoreDICOMMapperConfigurationToolStripMenuItem = new ToolStripMenuItem();
            this.startHL7ToolStripMenuItem = new ToolStripMenuItem();
            this.startDICOMToolStripMenuItem = new ToolStripMenuItem();
            this.minimizeToTrayToolStripMenuItem = new ToolStripMenuItem();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.userManualToolStripMenuItem = new ToolStripMenuItem();
            this.supportPortalToolStripMenuItem = new ToolStripMenuItem();
            this.registerToolStripMenuItem = new ToolStripMenuItem();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.toolExitStripMenuItem = new ToolStripMenuItem();
            this.contextMenu = new ContextMenuStrip(this.components);
            this.toolStripMenuItemStart = new ToolStripMenuItem();
            this.toolStripMenuItemStop = new ToolStripMenuItem();
            this.toolStripMenuItemStartDICOM = new ToolStripMenuItem();
            this.toolStripMenuItemStopDICOM = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.toolStripMenuItemOpen = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.toolStripMenuItemExit = new ToolStripMenuItem();
            this.tmr = new Timer(this.components);
            this.tmrMain = new Timer(this.components);
            this.toolTipMain = new ToolTip(this.components);
            this.openXMLDialog = new OpenFileDialog();
            this.openSQLiteDB = new OpenFileDialog();
            this.openCertificateFile = new OpenFileDialog();
            this.ofdZip = new OpenFileDialog();
            this.sfdZip = new SaveFileDialog();
            this.fbd = new FolderBrowserDialog();
            this.fbdBrowseIncomingHotFolder = new FolderBrowserDialog();
            this.fbdBrowseOutgoungHotFolder = new FolderBrowserDialog();
            this.fbdStoreMessagesFolder = new FolderBrowserDialog();
            this.fbdBrowCertificatesFolder = new FolderBrowserDialog();
            this.panel1 = new Panel();
            this.panel2 = new Panel();
            this.lblExpirationDays = new Label();
            this.btnRegister = new CommonControls.HL7IconButton();
            this.tcMain = new TabControl();
            this.tpMain = new TabPage();
            this.tpRemoteApplicationsList = new TabPage();
            this.tpMappingSettings = new TabPage();
            this.tpDataBase = new TabPage();
            this.tpDICOMState = new TabPage();
            this.tpDICOMMapping = new TabPage();
            // General
            this.pnlHL7 = new Panel();
            this.label34 = new Label();
            this.label35 = new Label();
            this.label32 = new Label();
            this.label31 = new Label();
            this.label18 = new Label();
            this.txtThisApplicationName = new TextBox();
            this.label4 = new Label();
            this.txtThisApplicationFacility = new TextBox();
            this.label19 = new Label();
            this.txtListenerPort = new TextBox();
            this.label23 = new Label();
            this.txtReceiveConnectionTimeout = new TextBox();
            this.label9 = new Label();
            this.txtSendConnectionTimeout = new TextBox();
            this.label11 = new Label();
            this.txtMLPEnvelopePrefix = new TextBox();
            this.label10 = new Label();
            this.txtMLPEnvelopeSuffix = new TextBox();
            this.label47 = new Label();
            this.txtMaxMessageLength = new TextBox();
            this.label49 = new Label();
            this.txtInterconnectionPause = new TextBox();
            this.label22 = new Label();
            this.txtOutPollSeconds = new TextBox();
            this.label21 = new Label();
            this.txtMaxRetries = new TextBox();
            this.label20 = new Label();
            this.txtRetryFreq = new TextBox();
            this.label29 = new Label();
            this.cmbBasicSecurity = new CommonControls.HL7ComboBox();
            this.chbInboundEnabled = new CheckBox();
            this.chbOutboundEnabled = new CheckBox();
            this.chbSendAcknowledge = new CheckBox();
            this.chbReceiveAcknowledge = new CheckBox();
            this.chbUnmapped = new CheckBox();
            this.chbGetSendingFromIncomingMessage = new CheckBox();
            this.chbConnOpened = new CheckBox();
            this.chbMultipleDestinations = new CheckBox();
            this.chbLogFullText = new CheckBox();
            this.chbUTF8 = new CheckBox();
            this.chbSaveMess = new CheckBox();
            this.txtPathToSaveFiles = new TextBox();
            this.btnSelectReceivedFolder = new CommonControls.HL7IconButton();
            this.btnShowEventLog = new CommonControls.HL7IconButton();
            this.lblWarningSync = new Label();
            this.chbUseTLS = new CheckBox();
            this.gbCertStore = new GroupBox();
            this.rbCurrentUser = new RadioButton();
            this.rbLocalMachine = new RadioButton();
            this.label33 = new Label();
            this.txtServerCertificate = new TextBox();
            this.selectCert = new CommonControls.HL7IconButton();
            this.btnClearCert = new CommonControls.HL7IconButton();
            this.label39 = new Label();
            this.txt_certName = new TextBox();
            this.chbVerifyClientCertificate = new CheckBox();
            this.label41 = new Label();
            this.cbServerCertificateName = new ComboBox();
            this.cbIsIncomingHotFolder = new CheckBox();
            this.txtIncomingHotFolderPath = new TextBox();
            this.btnBrowseIncomingHotFolderPath = new CommonControls.HL7IconButton();
            this.label48 = new Label();
            this.txtIncomingHotFolderFilter = new TextBox();
            this.cbIsOutgoingHotFolder = new CheckBox();
            this.txtOutgoingFolderPath = new TextBox();
            this.btnBrowseOutgoingFolderPath = new CommonControls.HL7IconButton();
            // Remote applications
            this.label36 = new Label();
            this.dgwRemoteApplicationsList = new CommonControls.HL7Grid();
            this.clmDelete = new DataGridViewImageColumn();
            this.clmIsDefault = new DataGridViewCheckBoxColumn();
            this.clmIsActive = new DataGridViewCheckBoxColumn();
            this.clmApplicationName = new DataGridViewTextBoxColumn();
            this.clmFacility = new DataGridViewTextBoxColumn();
            this.clmHost = new DataGridViewTextBoxColumn();
            this.clmPort = new DataGridViewTextBoxColumn();
            this.clmSend = new DataGridViewCheckBoxColumn();
            this.clmReceive = new DataGridViewCheckBoxColumn();
            this.panel5 = new Panel();
            this.lblCurrentRemAppName = new Label();
            this.label28 = new Label();
            this.txtOneRemoteApplicationName = new TextBox();
            this.label27 = new Label();
            this.txtOneRemoteApplicationFacility = new TextBox();
            this.label26 = new Label();
            this.txtOneRemoteApplicationHost = new TextBox();
            this.label25 = new Label();
            this.txtOneRemoteApplicationPort = new TextBox();
            this.chbIsApplicationActive = new CheckBox();
            this.chbIsApplicationDefault = new CheckBox();
            this.chbIsSend = new CheckBox();
            this.chbIsReceive = new CheckBox();
            this.chbOneRemoteApplicationSendAck = new CheckBox();
            this.chbOneRemoteApplicationReceiveAck = new CheckBox();
            this.chbOneRemoteApplicationXMLV2 = new CheckBox();
            this.chbOneRemoteApplicationUTF8 = new CheckBox();
            this.chbAppUseTLS = new CheckBox();
            this.chbAppVerifyCertificate = new CheckBox();
            this.label14 = new Label();
            this.txtRemApplOutgoingFolderPath = new TextBox();
            this.btnRemApplBrowseOutgoingFolderPath = new CommonControls.HL7IconButton();
            this.chbEnableAppXML = new CheckBox();
            this.label37 = new Label();
            this.txtAppMappingFile = new TextBox();
            this.btnBrowseAppMappingFile = new CommonControls.HL7IconButton();
            this.label30 = new Label();
            this.cbAppMessageConfiguratuionVersions = new CommonControls.HL7ComboBox();
            this.btnOpenAppMsgRulesInNotepad = new CommonControls.HL7IconButton();
            this.btnOpenAppSegDefsInNotepad = new CommonControls.HL7IconButton();
            this.chbUseDefault = new CheckBox();
            this.btnSaveRemoteApplication = new CommonControls.HL7IconButton();
            this.btnClearData = new CommonControls.HL7IconButton();
            // HL7 mapping
            this.label12 = new Label();
            this.label13 = new Label();
            this.cbMessageConfiguratuionVersions = new CommonControls.HL7ComboBox();
            this.btnOpenMsgRulesInNotepad = new CommonControls.HL7IconButton();
            this.btnOpenSegDefsInNotepad = new CommonControls.HL7IconButton();
            this.label52 = new Label();
            this.label3 = new Label();
            this.txtMappingFile = new TextBox();
            this.btnBrowseMappingFile = new CommonControls.HL7IconButton();
            this.label53 = new Label();
            this.label50 = new Label();
            this.txtSegmentSeparator = new TextBox();
            this.chbXMLV2 = new CheckBox();
            this.chbInsertNULLs = new CheckBox();
            // Database
            this.connectionStringControl1 = new CommonControls.ConnectionStringControl();
            this.btnCheckConnection = new CommonControls.HL7IconButton();
            this.btnBuiltIn = new CommonControls.HL7IconButton();
            this.btnSaveConnStrs = new CommonControls.HL7IconButton();
            this.btnRstStrs = new CommonControls.HL7IconButton();
            this.ReloadConnStrs = new Button();
            this.label24 = new Label();
            this.txtQueueTableName = new TextBox();
            this.btnCheckQueueTableValidity = new CommonControls.HL7IconButton();
            this.lblQueue = new Label();
            // DICOM server
            this.btnDICOMServiceHandling = new CommonControls.HL7IconButton();
            this.btnInstallDICOMServer = new CommonControls.HL7IconButton();
            this.btnRestartLogging = new CommonControls.HL7IconButton();
            this.btnStopLogging = new CommonControls.HL7IconButton();
            this.btnEditDCMprofiles = new CommonControls.HL7IconButton();
            this.pnlDICOMConfig = new Panel();
            this.label15 = new Label();
            this.cbConfId = new CommonControls.HL7ComboBox();
            this.dgvConfigurations = new CommonControls.HL7Grid();
            this.clmDeleteConf = new DataGridViewImageColumn();
            this.clmConfKey = new DataGridViewTextBoxColumn();
            this.clmConfValue = new DataGridViewTextBoxColumn();
            this.clmConfDescription = new DataGridViewTextBoxColumn();
            this.pnlConfigEdit = new Panel();
            this.label7 = new Label();
            this.label2 = new Label();
            this.txtConfKey = new TextBox();
            this.label5 = new Label();
            this.txtConfValue = new TextBox();
            this.label6 = new Label();
            this.txtConfDescription = new TextBox();
            this.btnSaveConf = new CommonControls.HL7IconButton();
            this.btnNewConf = new CommonControls.HL7IconButton();
            this.pnlDICOMNetworkConfig = new Panel();
            this.lblDApplCaption = new Label();
            this.dgvDApps = new CommonControls.HL7Grid();
            this.clmDeleteApp = new DataGridViewImageColumn();
            this.clmAppID = new DataGridViewTextBoxColumn();
            this.clmAlias = new DataGridViewTextBoxColumn();
            this.clmAETitle = new DataGridViewTextBoxColumn();
            this.clmDAHost = new DataGridViewTextBoxColumn();
            this.clmDAPort = new DataGridViewTextBoxColumn();
            this.clmStorageRootId = new DataGridViewTextBoxColumn();
            this.pnlDICOMApplicationsEdit = new Panel();
            this.label40 = new Label();
            this.label45 = new Label();
            this.txtAppAlias = new TextBox();
            this.label44 = new Label();
            this.txtAppAETitle = new TextBox();
            this.label43 = new Label();
            this.txtAppHost = new TextBox();
            this.label42 = new Label();
            this.txtAppPort = new TextBox();
            this.lblbAppStorageRoot = new Label();
            this.cbAppStorageRoot = new CommonControls.HL7ComboBox();
            this.label46 = new Label();
            this.chbSecureEcho = new CheckBox();
            this.btnEcho = new CommonControls.HL7IconButton();
            this.btnSaveApp = new CommonControls.HL7IconButton();
            this.btnNewApp = new CommonControls.HL7IconButton();
            this.panel3 = new Panel();
            this.label17 = new Label();
            this.dgvStorageRoots = new CommonControls.HL7Grid();
            this.clmDeleteStorageRoot = new DataGridViewImageColumn();
            this.clmStorRootId = new DataGridViewTextBoxColumn();
            this.clmStorageRootPath = new DataGridViewTextBoxColumn();
            this.pnlStorageRootEdit = new Panel();
            this.label55 = new Label();
            this.label38 = new Label();
            this.txtStorageRootPath = new TextBox();
            this.btnSaveStorageRoot = new CommonControls.HL7IconButton();
            this.btnNewStorageRoot = new CommonControls.HL7IconButton();
            // DICOM mapping
            this.cbRunDICOMMapping = new CheckBox();
            this.pnlDICOMMapping = new Panel();
            this.label8 = new Label();
            this.txtDICOMMappingFile = new TextBox();
            this.btnGetMappingFiles = new CommonControls.HL7IconButton();
            this.label16 = new Label();
            this.cbDICOMapperConfId = new CommonControls.HL7ComboBox();
            this.msMain.SuspendLayout();
            this.contextMenu.SuspendLayout();
            this.tcMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // msMain
            // 
            this.msMain.Items.AddRange(new ToolStripItem[] {
            this.toolSaveStripMenuItem,
            this.fileToolStripMenuItem,
            this.startHL7ToolStripMenuItem,
            this.startDICOMToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.msMain.Dock = DockStyle.Top;
            this.msMain.Name = "msMain";
            foreach (ToolStripItem item in this.msMain.Items)
                item.ForeColor = Color.White;
            this.toolSaveStripMenuItem.Text = "Save";
            this.toolSaveStripMenuItem.ToolTipText = "Save the HL7 service configuration";
            this.toolSaveStripMenuItem.Click += new System.EventHandler(this.toolSaveStripMenuItem_Click);
            this.fileToolStripMenuItem.Text = "File";
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.saveConfigurationToolStripMenuItem,
            this.restoreConfigurationToolStripMenuItem,
            new ToolStripSeparator(),
            this.minimizeToTrayToolStripMenuItem,
            this.toolExitStripMenuItem});
            this.saveConfigurationToolStripMenuItem.Text = "Save configuration";
            this.saveConfigurationToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.allConfigurationsToolStripMenuItem,
            this.hL7ServiceConfigurationToolStripMenuItem,
            this.dICOMServiceConfigurationsToolStripMenuItem,
            this.dICOMMapperConfigurationToolStripMenuItem});
            this.allConfigurationsToolStripMenuItem.Text = "All applications";
            this.allConfigurationsToolStripMenuItem.Click += new System.EventHandler(this.allConfigurationsToolStripMenuItem_Click);
            this.hL7ServiceConfigurationToolStripMenuItem.Text = "HL7 Service";
            this.hL7ServiceConfigurationToolStripMenuItem.Click += new System.EventHandler(this.hL7ServiceConfigurationToolStripMenuItem_Click);
            this.dICOMServiceConfigurationsToolStripMenuItem.Text = "DICOM Service";
            this.dICOMServiceConfigurationsToolStripMenuItem.Click += new System.EventHandler(this.dICOMServiceConfigurationsToolStripMenuItem_Click);
            this.dICOMMapperConfigurationToolStripMenuItem.Text = "DICOM Mapper";
            this.dICOMMapperConfigurationToolStripMenuItem.Click += new System.EventHandler(this.dICOMMapperConfigurationToolStripMenuItem_Click);
            this.restoreConfigurationToolStripMenuItem.Text = "Restore configuration";
            this.restoreConfigurationToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.restoreAllConfigurationsToolStripMenuItem,
            this.restoreHL7ServiceConfigurationToolStripMenuItem,
            this.restoreDICOMServiceConfigurationToolStripMenuIte,
            this.restoreDICOMMapperConfigurationToolStripMenuItem});
            this.restoreAllConfigurationsToolStripMenuItem.Text = "All applications";
            this.restoreAllConfigurationsToolStripMenuItem.Click += new System.EventHandler(this.restoreAllConfigurationsToolStripMenuItem_Click);
            this.restoreHL7ServiceConfigurationToolStripMenuItem.Text = "HL7 Service";
            this.restoreHL7ServiceConfigurationToolStripMenuItem.Click += new System.EventHandler(this.restoreHL7ServiceConfigurationToolStripMenuItem_Click);
            this.restoreDICOMServiceConfigurationToolStripMenuIte.Text = "DICOM Service";
            this.restoreDICOMServiceConfigurationToolStripMenuIte.Click += new System.EventHandler(this.restoreDICOMServiceConfigurationToolStripMenuIte_Click);
            this.restoreDICOMMapperConfigurationToolStripMenuItem.Text = "DICOM Mapper";
            this.restoreDICOMMapperConfigurationToolStripMenuItem.Click += new System.EventHandler(this.restoreDICOMMapperConfigurationToolStripMenuItem_Click);
            this.startHL7ToolStripMenuItem.Text = "Start DALVONEX ObtaTor HL7 Service";
            this.startHL7ToolStripMenuItem.Click += new System.EventHandler(this.startHL7ToolStripMenuItem_Click);
            this.startDICOMToolStripMenuItem.Text = "Start DICOM Service";
            this.startDICOMToolStripMenuItem.Click += new System.EventHandler(this.startDICOMToolStripMenuItem_Click);
            this.minimizeToTrayToolStripMenuItem.Text = "Minimize to tray";
            this.minimizeToTrayToolStripMenuItem.Click += new System.EventHandler(this.minimizeToTrayToolStripMenuItem_Click);
            this.helpToolStripMenuItem.Text = "Help";
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.userManualToolStripMenuItem,
            this.supportPortalToolStripMenuItem,
            this.registerToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.userManualToolStripMenuItem.Text = "User manual";
            this.userManualToolStripMenuItem.Click += new System.EventHandler(this.userManualToolStripMenuItem_Click);
            this.supportPortalToolStripMenuItem.Text = "Support portal";
            this.supportPortalToolStripMenuItem.Click += new System.EventHandler(this.supportPortalToolStripMenuItem_Click);
            this.registerToolStripMenuItem.Text = "Register";
            this.registerToolStripMenuItem.Click += new System.EventHandler(this.registerToolStripMenuItem_Click);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            this.toolExitStripMenuItem.Text = "Exit";
            this.toolExitStripMenuItem.Click += new System.EventHandler(this.toolExitStripMenuItem_Click);
            // 
            // contextMenu: the tray icon's menu
            // 
            this.contextMenu.Items.AddRange(new ToolStripItem[] {
            this.toolStripMenuItemStart,
            this.toolStripMenuItemStop,
            this.toolStripMenuItemStartDICOM,
            this.toolStripMenuItemStopDICOM,
            this.toolStripSeparator1,
            this.toolStripMenuItemOpen,
            this.toolStripSeparator2,
            this.toolStripMenuItemExit});
            this.contextMenu.Name = "contextMenu";
            this.toolStripMenuItemStart.Text = "Start HL7 Service";
            this.toolStripMenuItemStart.Click += new System.EventHandler(this.startHL7ToolStripMenuItem_Click);
            this.toolStripMenuItemStop.Text = "Stop HL7 Service";
            this.toolStripMenuItemStop.Click += new System.EventHandler(this.startHL7ToolStripMenuItem_Click);
            this.toolStripMenuItemStartDICOM.Text = "Start DICOM Service";
            this.toolStripMenuItemStartDICOM.Click += new System.EventHandler(this.startDICOMToolStripMenuItem_Click);
            this.toolStripMenuItemStopDICOM.Text = "Stop DICOM Service";
            this.toolStripMenuItemStopDICOM.Click += new System.EventHandler(this.startDICOMToolStripMenuItem_Click);
            this.toolStripMenuItemOpen.Text = "Open";
            this.toolStripMenuItemOpen.Click += new System.EventHandler(this.IconClick);
            this.toolStripMenuItemExit.Text = "Exit";
            this.toolStripMenuItemExit.Click += new System.EventHandler(this.toolExitStripMenuItem_Click);
            // 
            // timers and dialogs
            // 
            this.tmr.Interval = 1000;
            this.tmr.Tick += new System.EventHandler(this.tmr_Tick);
            this.tmrMain.Interval = 1000;
            this.tmrMain.Tick += new System.EventHandler(this.tmrMain_Tick);
            this.openXMLDialog.Filter = "Mapping files (*.HL7KIT)|*.HL7KIT|XML files (*.xml)|*.xml|All files (*.*)|*.*";
            this.openXMLDialog.Title = "Mapping file";
            this.openSQLiteDB.Filter = "SQLite databases (*.db)|*.db|All files (*.*)|*.*";
            this.openCertificateFile.Filter = "Certificates (*.cer;*.crt)|*.cer;*.crt|All files (*.*)|*.*";
            this.ofdZip.Filter = "Configuration archives (*.zip)|*.zip";
            this.sfdZip.Filter = "Configuration archives (*.zip)|*.zip";
            this.sfdZip.DefaultExt = "zip";
            // 
            // panel1: registration line at the bottom
            // 
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Height = 36;
            Place(this.panel1, this.lblExpirationDays, 12, 11, 700).ForeColor = Color.DarkRed;
            Place(this.panel1, this.btnRegister, 870, 5, 100, "Register").Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
            // 
            // panel2, tcMain
            // 
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Controls.Add(this.tcMain);
            this.tcMain.Dock = DockStyle.Fill;
            this.tcMain.TabPages.AddRange(new TabPage[] { this.tpMain, this.tpRemoteApplicationsList, this.tpMappingSettings,
                this.tpDataBase, this.tpDICOMState, this.tpDICOMMapping });
            this.tpMain.Text = "HL7 Service";
            this.tpRemoteApplicationsList.Text = "Remote applications";
            this.tpMappingSettings.Text = "HL7 mapping";
            this.tpDataBase.Text = "Database";
            this.tpDICOMState.Text = "DICOM Service";
            this.tpDICOMMapping.Text = "DICOM mapping";
            // 
            // tpMain: the HL7 service's own settings
            // 
            this.pnlHL7.Dock = DockStyle.Fill;
            this.pnlHL7.AutoScroll = true;
            this.tpMain.Controls.Add(this.pnlHL7);
            Font captionFont = new Font(this.Font, FontStyle.Bold);
            Place(this.pnlHL7, this.label34, 12, 10, 300, "Messages").Font = captionFont;
            PlaceRow(this.pnlHL7, this.label18, "Application name", this.txtThisApplicationName, 12, 36, 200, 130);
            PlaceRow(this.pnlHL7, this.label4, "Facility", this.txtThisApplicationFacility, 12, 64, 200, 130);
            PlaceRow(this.pnlHL7, this.label19, "Listener port", this.txtListenerPort, 12, 92, 200, 130);
            PlaceRow(this.pnlHL7, this.label23, "Receive connection timeout (ms)", this.txtReceiveConnectionTimeout, 12, 120, 200, 130);
            PlaceRow(this.pnlHL7, this.label9, "Send connection timeout (ms)", this.txtSendConnectionTimeout, 12, 148, 200, 130);
            PlaceRow(this.pnlHL7, this.label11, "MLLP envelope prefix", this.txtMLPEnvelopePrefix, 12, 176, 200, 130);
            PlaceRow(this.pnlHL7, this.label10, "MLLP envelope suffix", this.txtMLPEnvelopeSuffix, 12, 204, 200, 130);
            PlaceRow(this.pnlHL7, this.label47, "Maximum message length", this.txtMaxMessageLength, 12, 232, 200, 130);
            PlaceRow(this.pnlHL7, this.label49, "Pause between connections (ms)", this.txtInterconnectionPause, 12, 260, 200, 130);
            PlaceRow(this.pnlHL7, this.label22, "Outgoing queue poll (s)", this.txtOutPollSeconds, 12, 288, 200, 130);
            PlaceRow(this.pnlHL7, this.label21, "Maximum retries", this.txtMaxRetries, 12, 316, 200, 130);
            PlaceRow(this.pnlHL7, this.label20, "Retry frequency (s)", this.txtRetryFreq, 12, 344, 200, 130);
            PlaceRow(this.pnlHL7, this.label29, "Basic security check", this.cmbBasicSecurity, 12, 372, 200, 130);
            this.cmbBasicSecurity.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbBasicSecurity.Items.AddRange(new object[] { "None", "Application", "Application and facility" });
            Place(this.pnlHL7, this.label35, 370, 10, 280, "Options").Font = captionFont;
            int y = 36;
            foreach (CheckBox option in new CheckBox[] { this.chbInboundEnabled, this.chbOutboundEnabled, this.chbSendAcknowledge,
                this.chbReceiveAcknowledge, this.chbUnmapped, this.chbGetSendingFromIncomingMessage, this.chbConnOpened,
                this.chbMultipleDestinations, this.chbLogFullText, this.chbUTF8, this.chbSaveMess })
            {
                Place(this.pnlHL7, option, 370, y, 280);
                y += 26;
            }
            this.chbInboundEnabled.Text = "Inbound enabled";
            this.chbOutboundEnabled.Text = "Outbound enabled";
            this.chbSendAcknowledge.Text = "Send acknowledge";
            this.chbReceiveAcknowledge.Text = "Wait for acknowledge";
            this.chbUnmapped.Text = "Acknowledge unmapped messages";
            this.chbGetSendingFromIncomingMessage.Text = "Answer as the message's receiver";
            this.chbConnOpened.Text = "Keep incoming connections open";
            this.chbMultipleDestinations.Text = "Multiple destinations";
            this.chbLogFullText.Text = "Log the full message text";
            this.chbUTF8.Text = "UTF-8";
            this.chbSaveMess.Text = "Save received messages in";
            Place(this.pnlHL7, this.txtPathToSaveFiles, 370, y, 246);
            Place(this.pnlHL7, this.btnSelectReceivedFolder, 620, y - 1, 30, "...");
            this.btnSelectReceivedFolder.Click += new System.EventHandler(this.btnSelectReceivedFolder_Click);
            Place(this.pnlHL7, this.btnShowEventLog, 370, y + 34, 120, "Event log");
            this.btnShowEventLog.Click += new System.EventHandler(this.btnShowEventLog_Click);
            Place(this.pnlHL7, this.lblWarningSync, 370, y + 64, 280).Visible = false;
            Place(this.pnlHL7, this.label32, 680, 10, 270, "TLS").Font = captionFont;
            Place(this.pnlHL7, this.chbUseTLS, 680, 36, 270, "Use TLS");
            Place(this.pnlHL7, this.gbCertStore, 680, 64, 270, "Certificate store").Height = 48;
            Place(this.gbCertStore, this.rbCurrentUser, 10, 18, 110, "Current user").Tag = (int)StoreLocation.CurrentUser;
            Place(this.gbCertStore, this.rbLocalMachine, 130, 18, 120, "Local machine").Tag = (int)StoreLocation.LocalMachine;
            this.rbCurrentUser.Click += new System.EventHandler(this.rbCurrentUser_Click);
            this.rbLocalMachine.Click += new System.EventHandler(this.rbLocalMachine_Click);
            Place(this.pnlHL7, this.label33, 680, 120, 270, "Server certificate (thumbprint)");
            Place(this.pnlHL7, this.txtServerCertificate, 680, 140, 196);
            this.txtServerCertificate.TextChanged += new System.EventHandler(this.txtServerCertificate_TextChanged);
            Place(this.pnlHL7, this.selectCert, 880, 139, 34, "...");
            this.selectCert.Click += new System.EventHandler(this.selectCert_Click);
            Place(this.pnlHL7, this.btnClearCert, 916, 139, 34, "X");
            this.btnClearCert.Click += new System.EventHandler(this.btnClearCert_Click);
            Place(this.pnlHL7, this.label39, 680, 170, 270, "Certificate name");
            Place(this.pnlHL7, this.txt_certName, 680, 190, 270).ReadOnly = true;
            Place(this.pnlHL7, this.chbVerifyClientCertificate, 680, 220, 270, "Verify client certificates");
            Place(this.pnlHL7, this.label41, 680, 250, 270, "Server certificate").Visible = false;
            Place(this.pnlHL7, this.cbServerCertificateName, 680, 270, 270).Visible = false;
            Place(this.pnlHL7, this.label31, 12, 410, 300, "Hot folders").Font = captionFont;
            Place(this.pnlHL7, this.cbIsIncomingHotFolder, 12, 436, 200, "Incoming hot folder");
            Place(this.pnlHL7, this.txtIncomingHotFolderPath, 215, 436, 330);
            Place(this.pnlHL7, this.btnBrowseIncomingHotFolderPath, 549, 435, 30, "...");
            this.btnBrowseIncomingHotFolderPath.Click += new System.EventHandler(this.btnBrowseIncomingHotFolderPath_Click);
            PlaceRow(this.pnlHL7, this.label48, "Filter", this.txtIncomingHotFolderFilter, 590, 436, 40, 80);
            Place(this.pnlHL7, this.cbIsOutgoingHotFolder, 12, 466, 200, "Outgoing hot folder");
            Place(this.pnlHL7, this.txtOutgoingFolderPath, 215, 466, 330);
            Place(this.pnlHL7, this.btnBrowseOutgoingFolderPath, 549, 465, 30, "...");
            this.btnBrowseOutgoingFolderPath.Click += new System.EventHandler(this.btnBrowseOutgoingFolderPath_Click);
            // 
            // tpRemoteApplicationsList: the partners, their list and the editor of one
            // 
            Place(this.tpRemoteApplicationsList, this.label36, 12, 8, 300, "Remote applications").Font = captionFont;
            SetUpGrid(this.dgwRemoteApplicationsList, this.tpRemoteApplicationsList, 12, 30, 940, 190,
                Column(this.clmDelete, "clmDelete", "", ""),
                Column(this.clmIsDefault, "clmIsDefault", "IsDefault", "Default", 45),
                Column(this.clmIsActive, "clmIsActive", "IsActive", "Active", 45),
                Column(this.clmApplicationName, "clmApplicationName", "RemoteApplicationName", "Application"),
                Column(this.clmFacility, "clmFacility", "RemoteApplicationFacility", "Facility"),
                Column(this.clmHost, "clmHost", "RemoteApplicationHostName", "Host"),
                Column(this.clmPort, "clmPort", "RemoteApplicationPort", "Port", 50),
                Column(this.clmSend, "clmSend", "Send", "Send", 45),
                Column(this.clmReceive, "clmReceive", "Receive", "Receive", 45));
            this.dgwRemoteApplicationsList.CellClick += new DataGridViewCellEventHandler(this.dgwRemoteApplicationsList_CellClick);
            this.dgwRemoteApplicationsList.CellContentClick += new DataGridViewCellEventHandler(this.dgwRemoteApplicationsList_CellContentClick);
            Place(this.tpRemoteApplicationsList, this.panel5, 12, 228, 940).Height = 330;
            this.panel5.BorderStyle = BorderStyle.FixedSingle;
            Place(this.panel5, this.lblCurrentRemAppName, 8, 8, 600).Font = captionFont;
            PlaceRow(this.panel5, this.label28, "Name", this.txtOneRemoteApplicationName, 8, 36, 60, 150);
            PlaceRow(this.panel5, this.label27, "Facility", this.txtOneRemoteApplicationFacility, 236, 36, 60, 150);
            PlaceRow(this.panel5, this.label26, "Host", this.txtOneRemoteApplicationHost, 464, 36, 50, 150);
            PlaceRow(this.panel5, this.label25, "Port", this.txtOneRemoteApplicationPort, 682, 36, 40, 70);
            Place(this.panel5, this.chbIsApplicationActive, 8, 68, 80, "Active");
            Place(this.panel5, this.chbIsApplicationDefault, 90, 68, 80, "Default");
            Place(this.panel5, this.chbIsSend, 172, 68, 70, "Send");
            Place(this.panel5, this.chbIsReceive, 244, 68, 80, "Receive");
            Place(this.panel5, this.chbOneRemoteApplicationSendAck, 326, 68, 150, "Send acknowledge");
            Place(this.panel5, this.chbOneRemoteApplicationReceiveAck, 478, 68, 170, "Wait for acknowledge");
            Place(this.panel5, this.chbOneRemoteApplicationXMLV2, 650, 68, 110, "HL7 V2.XML");
            Place(this.panel5, this.chbOneRemoteApplicationUTF8, 762, 68, 80, "UTF-8");
            Place(this.panel5, this.chbAppUseTLS, 8, 96, 100, "Use TLS");
            Place(this.panel5, this.chbAppVerifyCertificate, 110, 96, 260, "Verify the remote certificate");
            PlaceRow(this.panel5, this.label14, "Output folder", this.txtRemApplOutgoingFolderPath, 8, 128, 100, 400);
            Place(this.panel5, this.btnRemApplBrowseOutgoingFolderPath, 516, 127, 30, "...");
            this.btnRemApplBrowseOutgoingFolderPath.Click += new System.EventHandler(this.btnRemApplBrowseOutgoingFolderPath_Click);
            Place(this.panel5, this.chbEnableAppXML, 8, 162, 400, "Own mapping file and message version");
            this.chbEnableAppXML.CheckedChanged += new System.EventHandler(this.chbEnableAppXML_CheckedChanged);
            PlaceRow(this.panel5, this.label37, "Mapping file", this.txtAppMappingFile, 8, 192, 100, 400);
            Place(this.panel5, this.btnBrowseAppMappingFile, 516, 191, 30, "...");
            this.btnBrowseAppMappingFile.Click += new System.EventHandler(this.btnBrowseAppMappingFile_Click);
            PlaceRow(this.panel5, this.label30, "Version", this.cbAppMessageConfiguratuionVersions, 8, 222, 100, 100);
            this.cbAppMessageConfiguratuionVersions.DropDownStyle = ComboBoxStyle.DropDownList;
            Place(this.panel5, this.btnOpenAppMsgRulesInNotepad, 216, 221, 80, "msgRules");
            this.btnOpenAppMsgRulesInNotepad.Click += new System.EventHandler(this.btnOpenAppMsgRulesInNotepad_Click);
            Place(this.panel5, this.btnOpenAppSegDefsInNotepad, 300, 221, 80, "segDefs");
            this.btnOpenAppSegDefsInNotepad.Click += new System.EventHandler(this.btnOpenAppSegDefsInNotepad_Click);
            Place(this.panel5, this.chbUseDefault, 392, 222, 330, "Use the default rules when none is found");
            Place(this.panel5, this.btnSaveRemoteApplication, 740, 288, 90, "Add");
            this.btnSaveRemoteApplication.Click += new System.EventHandler(this.btnSaveRemoteApplication_Click);
            Place(this.panel5, this.btnClearData, 836, 288, 90, "New");
            this.btnClearData.Click += new System.EventHandler(this.btnClearData_Click);
            // 
            // tpMappingSettings: definitions and mapping rules of the service's messages
            // 
            Place(this.tpMappingSettings, this.label12, 12, 10, 300, "HL7 definitions").Font = captionFont;
            PlaceRow(this.tpMappingSettings, this.label13, "Message version", this.cbMessageConfiguratuionVersions, 12, 36, 170, 100);
            this.cbMessageConfiguratuionVersions.DropDownStyle = ComboBoxStyle.DropDownList;
            Place(this.tpMappingSettings, this.btnOpenMsgRulesInNotepad, 290, 35, 80, "msgRules");
            this.btnOpenMsgRulesInNotepad.Click += new System.EventHandler(this.btnOpenInNotepad_Click);
            Place(this.tpMappingSettings, this.btnOpenSegDefsInNotepad, 374, 35, 80, "segDefs");
            this.btnOpenSegDefsInNotepad.Click += new System.EventHandler(this.btnOpenSegDefsInNotepad_Click);
            Place(this.tpMappingSettings, this.label52, 12, 76, 300, "Mapping").Font = captionFont;
            PlaceRow(this.tpMappingSettings, this.label3, "Mapping file", this.txtMappingFile, 12, 102, 170, 400);
            Place(this.tpMappingSettings, this.btnBrowseMappingFile, 590, 101, 30, "...");
            this.btnBrowseMappingFile.Click += new System.EventHandler(this.btnBrowseMappingFile_Click);
            Place(this.tpMappingSettings, this.label53, 12, 142, 300, "Message format").Font = captionFont;
            PlaceRow(this.tpMappingSettings, this.label50, "Segment separator (hex)", this.txtSegmentSeparator, 12, 168, 170, 100);
            Place(this.tpMappingSettings, this.chbXMLV2, 12, 198, 300, "HL7 V2.XML messages");
            Place(this.tpMappingSettings, this.chbInsertNULLs, 12, 224, 300, "Insert NULL for empty fields");
            // 
            // tpDataBase: connection strings and the queue table
            // 
            this.connectionStringControl1.Location = new Point(12, 12);
            this.tpDataBase.Controls.Add(this.connectionStringControl1);
            Place(this.tpDataBase, this.btnCheckConnection, 640, 14, 150, "Check connection");
            this.btnCheckConnection.Click += new System.EventHandler(this.btnCheckConnection_Click);
            Place(this.tpDataBase, this.btnBuiltIn, 640, 46, 150, "Built-in database");
            this.btnBuiltIn.Click += new System.EventHandler(this.btnBuiltIn_Click);
            Place(this.tpDataBase, this.btnSaveConnStrs, 640, 78, 150, "Save for all");
            this.btnSaveConnStrs.Click += new System.EventHandler(this.btnSaveConnStrs_Click);
            Place(this.tpDataBase, this.btnRstStrs, 640, 110, 150, "Reset");
            this.btnRstStrs.Click += new System.EventHandler(this.btnRstStrs_Click);
            Place(this.tpDataBase, this.ReloadConnStrs, 640, 142, 150, "Reload");
            this.ReloadConnStrs.Click += new System.EventHandler(this.ReloadConnStrs_Click);
            PlaceRow(this.tpDataBase, this.label24, "Queue table", this.txtQueueTableName, 12, 190, 100, 200);
            Place(this.tpDataBase, this.btnCheckQueueTableValidity, 320, 189, 80, "Check");
            this.btnCheckQueueTableValidity.Click += new System.EventHandler(this.btnCheckQueueTableValidity_Click);
            Place(this.tpDataBase, this.lblQueue, 12, 222, 600).Visible = false;
            this.lblQueue.Cursor = Cursors.Hand;
            this.lblQueue.ForeColor = Color.Blue;
            this.lblQueue.Font = new Font(this.Font, FontStyle.Underline);
            this.lblQueue.Click += new System.EventHandler(this.lblQueue_Click);
            // 
            // tpDICOMState: the DICOM server, its configuration keys, applications and storage roots
            // 
            Place(this.tpDICOMState, this.btnDICOMServiceHandling, 12, 8, 110, "Start / Stop");
            this.btnDICOMServiceHandling.Click += new System.EventHandler(this.btnDICOMServiceHandling_Click);
            Place(this.tpDICOMState, this.btnInstallDICOMServer, 128, 8, 150, "Install DICOM Server").Visible = false;
            this.btnInstallDICOMServer.Click += new System.EventHandler(this.btnInstallDICOMServer_Click);
            Place(this.tpDICOMState, this.btnRestartLogging, 284, 8, 100, "Restart log");
            this.btnRestartLogging.Click += new System.EventHandler(this.btnRestartLogging_Click);
            Place(this.tpDICOMState, this.btnStopLogging, 388, 8, 100, "Stop log");
            this.btnStopLogging.Click += new System.EventHandler(this.btnStopLogging_Click);
            Place(this.tpDICOMState, this.btnEditDCMprofiles, 492, 8, 110, "DCM profiles");
            this.btnEditDCMprofiles.Click += new System.EventHandler(this.btnEditDCMprofiles_Click);
            Place(this.tpDICOMState, this.pnlDICOMConfig, 12, 44, 460).Height = 330;
            this.pnlDICOMConfig.BorderStyle = BorderStyle.FixedSingle;
            PlaceRow(this.pnlDICOMConfig, this.label15, "Configuration", this.cbConfId, 6, 6, 100, 80);
            this.label15.Font = captionFont;
            this.cbConfId.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbConfId.SelectedIndexChanged += new System.EventHandler(this.cbConfId_SelectedIndexChanged);
            SetUpGrid(this.dgvConfigurations, this.pnlDICOMConfig, 6, 34, 446, 190,
                Column(this.clmDeleteConf, "clmDeleteConf", "", ""),
                Column(this.clmConfKey, "clmConfKey", "Key", "Key"),
                Column(this.clmConfValue, "clmConfValue", "Value", "Value"),
                Column(this.clmConfDescription, "clmConfDescription", "Description", "Description", 150));
            this.dgvConfigurations.CellClick += new DataGridViewCellEventHandler(this.dgvConfigurations_CellClick);
            this.dgvConfigurations.CellContentClick += new DataGridViewCellEventHandler(this.dgvConfigurations_CellContentClick);
            Place(this.pnlDICOMConfig, this.pnlConfigEdit, 6, 230, 446).Height = 92;
            PlaceRow(this.pnlConfigEdit, this.label2, "Key", this.txtConfKey, 0, 0, 80, 360);
            PlaceRow(this.pnlConfigEdit, this.label5, "Value", this.txtConfValue, 0, 28, 80, 360);
            PlaceRow(this.pnlConfigEdit, this.label6, "Description", this.txtConfDescription, 0, 56, 80, 200);
            Place(this.pnlConfigEdit, this.btnSaveConf, 288, 55, 76, "Add");
            this.btnSaveConf.Click += new System.EventHandler(this.btnSaveConf_Click);
            Place(this.pnlConfigEdit, this.btnNewConf, 368, 55, 76, "New");
            this.btnNewConf.Click += new System.EventHandler(this.btnNewConf_Click);
            Place(this.tpDICOMState, this.pnlDICOMNetworkConfig, 480, 44, 476).Height = 330;
            this.pnlDICOMNetworkConfig.BorderStyle = BorderStyle.FixedSingle;
            Place(this.pnlDICOMNetworkConfig, this.lblDApplCaption, 6, 9, 300, "DICOM applications").Font = captionFont;
            SetUpGrid(this.dgvDApps, this.pnlDICOMNetworkConfig, 6, 34, 462, 170,
                Column(this.clmDeleteApp, "clmDeleteApp", "", ""),
                Column(this.clmAppID, "clmAppID", "id", "Id", 35),
                Column(this.clmAlias, "clmAlias", "alias", "Alias"),
                Column(this.clmAETitle, "clmAETitle", "ae_title", "AE title"),
                Column(this.clmDAHost, "clmDAHost", "host", "Host"),
                Column(this.clmDAPort, "clmDAPort", "port", "Port", 50),
                Column(this.clmStorageRootId, "clmStorageRootId", "storage_root_id", "Storage root", 70));
            this.dgvDApps.CellClick += new DataGridViewCellEventHandler(this.dgvDApps_CellClick);
            this.dgvDApps.CellContentClick += new DataGridViewCellEventHandler(this.dgvDApps_CellContentClick);
            Place(this.pnlDICOMNetworkConfig, this.pnlDICOMApplicationsEdit, 6, 210, 462).Height = 114;
            PlaceRow(this.pnlDICOMApplicationsEdit, this.label45, "Alias", this.txtAppAlias, 0, 0, 80, 140);
            PlaceRow(this.pnlDICOMApplicationsEdit, this.label44, "AE title", this.txtAppAETitle, 232, 0, 60, 160);
            PlaceRow(this.pnlDICOMApplicationsEdit, this.label43, "Host", this.txtAppHost, 0, 28, 80, 140);
            PlaceRow(this.pnlDICOMApplicationsEdit, this.label42, "Port", this.txtAppPort, 232, 28, 60, 80);
            PlaceRow(this.pnlDICOMApplicationsEdit, this.lblbAppStorageRoot, "Storage root", this.cbAppStorageRoot, 0, 56, 80, 80);
            this.cbAppStorageRoot.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (TextBox box in new TextBox[] { this.txtAppAlias, this.txtAppAETitle, this.txtAppHost, this.txtAppPort })
                box.TextChanged += new System.EventHandler(this.txtDICOMAppTextChanged);
            Place(this.pnlDICOMApplicationsEdit, this.chbSecureEcho, 232, 57, 60, "TLS");
            Place(this.pnlDICOMApplicationsEdit, this.btnEcho, 295, 55, 80, "C-ECHO");
            this.btnEcho.Click += new System.EventHandler(this.btnEcho_Click);
            Place(this.pnlDICOMApplicationsEdit, this.btnSaveApp, 295, 85, 78, "Add");
            this.btnSaveApp.Click += new System.EventHandler(this.btnSaveApp_Click);
            Place(this.pnlDICOMApplicationsEdit, this.btnNewApp, 377, 85, 78, "New");
            this.btnNewApp.Click += new System.EventHandler(this.btnNewApp_Click);
            Place(this.tpDICOMState, this.panel3, 12, 380, 944).Height = 180;
            this.panel3.BorderStyle = BorderStyle.FixedSingle;
            Place(this.panel3, this.label17, 6, 6, 300, "Storage roots").Font = captionFont;
            SetUpGrid(this.dgvStorageRoots, this.panel3, 6, 28, 560, 140,
                Column(this.clmDeleteStorageRoot, "clmDeleteStorageRoot", "", ""),
                Column(this.clmStorRootId, "clmStorRootId", "root_dir_id", "Id", 15),
                Column(this.clmStorageRootPath, "clmStorageRootPath", "local_path", "Path"));
            this.dgvStorageRoots.CellClick += new DataGridViewCellEventHandler(this.dgvStorageRoots_CellClick);
            this.dgvStorageRoots.CellContentClick += new DataGridViewCellEventHandler(this.dgvStorageRoots_CellContentClick);
            Place(this.panel3, this.pnlStorageRootEdit, 576, 28, 360).Height = 140;
            PlaceRow(this.pnlStorageRootEdit, this.label38, "Path", this.txtStorageRootPath, 0, 0, 40, 314);
            this.txtStorageRootPath.TextChanged += new System.EventHandler(this.txtStorageRootPath_TextChanged);
            Place(this.pnlStorageRootEdit, this.btnSaveStorageRoot, 196, 32, 78, "Add");
            this.btnSaveStorageRoot.Click += new System.EventHandler(this.btnSaveStorageRoot_Click);
            Place(this.pnlStorageRootEdit, this.btnNewStorageRoot, 278, 32, 78, "New");
            this.btnNewStorageRoot.Click += new System.EventHandler(this.btnNewStorageRoot_Click);
            // 
            // tpDICOMMapping: the DICOM mapper's settings
            // 
            Place(this.tpDICOMMapping, this.cbRunDICOMMapping, 12, 12, 400, "Run DICOM mapping with the HL7 Service");
            Place(this.tpDICOMMapping, this.pnlDICOMMapping, 12, 44, 700).Height = 70;
            PlaceRow(this.pnlDICOMMapping, this.label8, "Mapping file", this.txtDICOMMappingFile, 0, 0, 120, 400);
            Place(this.pnlDICOMMapping, this.btnGetMappingFiles, 528, -1, 30, "...");
            this.btnGetMappingFiles.Click += new System.EventHandler(this.btnGetMappingFiles_Click);
            PlaceRow(this.pnlDICOMMapping, this.label16, "Configuration id", this.cbDICOMapperConfId, 0, 32, 120, 80);
            // 
            // tool tips
            // 
            this.toolTipMain.SetToolTip(this.btnEcho, "Send a DICOM C-ECHO to the application");
            this.toolTipMain.SetToolTip(this.btnBuiltIn, "Connect to the built-in database");
            this.toolTipMain.SetToolTip(this.btnSaveConnStrs, "Save the connection strings for the HL7 Service, the Mapper, the Worklist Manager, the DICOM Mapper and the DICOM Server");
            // 
            // MainForm
            // 
            this.ClientSize = new Size(984, 690);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.msMain);
            this.MainMenuStrip = this.msMain;
            this.Icon = Properties.Resources.settings;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ObtaTor Control Panel";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.msMain.ResumeLayout(false);
            this.contextMenu.ResumeLayout(false);
            this.tcMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
