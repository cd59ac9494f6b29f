/*
 * Windows Forms control panel for an HL7 Windows service and a DICOM Windows service. LoadForm
 * probes both services, then LoadConfiguration opens the HL7 service's exe config, upgrades it,
 * and copies its appSettings and remote-application list into the controls. SaveConfiguration
 * writes the controls back into that same Configuration object, and into DICOMMapper.exe.config
 * when that file exists. The config object, the remote-applications section and the snapshot of
 * saved values are shared by all these methods, so LoadConfiguration must run before any save.
 * tmrMain polls both services on every tick, enables or locks the editing areas to match, keeps
 * the tray text current, and colours the Save item when the controls differ from the last load or
 * save.
 */
using HL7MSG;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading;
using System.Web.Services.Description;
using System.Windows.Forms;

namespace HL7ServiceConfiguration
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// The HL7 service's configuration, opened and possibly replaced by the upgrades in
        /// LoadConfiguration. SaveConfiguration, SaveServiceConfiguration and
        /// ShowRemoteApplications all work on this one object, so it is null until
        /// LoadConfiguration has run.
        /// </summary>
        private Configuration config;

        /// <summary>
        /// Reads and writes the text boxes inside connectionStringControl1 directly. Every
        /// connection and queue check therefore uses the string currently typed in, not the one
        /// last saved.
        /// </summary>
        private string Hl7ConnStr { get { return connectionStringControl1.txtHl7Str.Text; } set { connectionStringControl1.txtHl7Str.Text = value; } }
        private string DicomConnStr { get { return connectionStringControl1.txtDicomStr.Text; } set { connectionStringControl1.txtDicomStr.Text = value; } }
        /// <summary>
        /// When set before the form loads, LoadForm sends the window to the tray at once instead of
        /// showing it.
        /// </summary>
        public bool Minim;

        /// <summary>
        /// The process StartWizard last launched. It is kept so that a later call can kill that
        /// process if it is still running before starting another.
        /// </summary>
        private Process WizardProcess;
        private bool FromCBClicked;
        private string AppDataUDLPath;
        private int InitLeft, InitTop;
        private int MouseCount;
        /// <summary>
        /// Tray icon built in the constructor and hidden until MinimizeToTray shows it. It shares
        /// contextMenu, and a double click on it runs IconClick.
        /// </summary>
        private NotifyIcon _notifyicon = null;
        /// <summary>
        /// Handle for the Windows service named "HL7Service". LoadForm creates it, or
        /// CheckServiceStatus creates it lazily if it is still null. ToggleService then reuses the
        /// same instance.
        /// </summary>
        private ServiceController controller;
        /// <summary>
        /// Handle for the DICOM Windows service. It is created the same way as controller and is
        /// used by CheckDICOMServiceStatus, ToggleService and StopDICOMService.
        /// </summary>
        private ServiceController DICOMController;
        private int _SelectedDICOMApplication = -1;
        private string _SelectedConfiguration = "";
        private int _SelectedStorageRootId = -1;
        private string HL7NotifyText = "";
        private string DICOMNotifyText = "";
        /// <summary>
        /// The RemoteApplications section of config, assigned through the out parameter of
        /// Load_Remote_Applications_List. Grid row indexes are used as indexes into its collection,
        /// so the grid must always be rebuilt from this section.
        /// </summary>
        RemoteApplicationsConfigurationHandler RemoteApplicationsConfigurationSection;
        /// <summary>
        /// Index in RemoteApplicationsConfigurationSection of the entry shown in the editor. The
        /// value -1 means the editor holds a new entry, which btnSaveRemoteApplication_Click adds
        /// instead of updating.
        /// </summary>
        private int CurrentSelectedRemoteApplicationIdx = -1;
        /// <summary>
        /// Set from the constructor argument. While it is true, LoadForm stops a running DICOM
        /// service, shows the SQLite connection view, saves the connection strings and connects to
        /// the built-in database without asking. It is cleared at the end of LoadForm.
        /// </summary>
        private bool _FirstRun;
        /// <summary>
        /// These flags start true and gate the DICOM panels that CheckDICOMServiceStatus enables.
        /// Here they are only read; nothing in this form changes them.
        /// </summary>
        private bool ConfigurationTableExists = true;
        private bool ApplicationTableExists = true;
        private bool StorageRootTableExists = true;
        private bool DCMProfileColumnExists = true;
        /// <summary>
        /// Catalog name that DAL.DBService.CheckConnection returns through its ref parameter.
        /// CheckConnection treats an empty or null value as no database named.
        /// </summary>
        private string _InitCatalog;

        private IContainer components;
        private Panel panel1;
        private System.Windows.Forms.Timer tmr;
        private Panel panel2;
        private OpenFileDialog openXMLDialog;
        private ToolTip toolTipMain;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem toolStripMenuItemStart;
        private ToolStripMenuItem toolStripMenuItemStop;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem toolStripMenuItemOpen;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem toolStripMenuItemExit;
        private System.Windows.Forms.Timer tmrMain;
        private CommonControls.HL7IconButton btnRegister;
        private FolderBrowserDialog fbdBrowseIncomingHotFolder;
        private FolderBrowserDialog fbdBrowseOutgoungHotFolder;
        private TabControl tcMain;
        private TabPage tpMain;
        private TabPage tpRemoteApplicationsList;
        private TextBox txtRetryFreq;
        private Label label20;
        private TextBox txtMaxRetries;
        private Label label21;
        private TextBox txtOutPollSeconds;
        private Label label22;
        private Label label23;
        private TextBox txtListenerPort;
        private Label label19;
        private TextBox txtReceiveConnectionTimeout;
        private TextBox txtSendConnectionTimeout;
        private TextBox txtMLPEnvelopeSuffix;
        private Label label10;
        private TextBox txtMLPEnvelopePrefix;
        private Label label11;
        private TextBox txtThisApplicationFacility;
        private Label label4;
        private TextBox txtThisApplicationName;
        private Label label18;
        private TextBox txtOutgoingFolderPath;
        private TextBox txtIncomingHotFolderPath;
        private TextBox txtOneRemoteApplicationPort;
        private Label label25;
        private TextBox txtOneRemoteApplicationHost;
        private Label label26;
        private TextBox txtOneRemoteApplicationFacility;
        private Label label27;
        private TextBox txtOneRemoteApplicationName;
        private Label label28;
        private CheckBox chbIsApplicationActive;
        private CheckBox chbIsSend;
        private CheckBox chbIsReceive;
        private CheckBox chbOneRemoteApplicationSendAck;
        private CheckBox chbOneRemoteApplicationReceiveAck;
        private CommonControls.HL7Grid dgwRemoteApplicationsList;
        private CommonControls.HL7IconButton btnSaveRemoteApplication;
        private CommonControls.HL7IconButton btnClearData;
        private Label lblCurrentRemAppName;
        private Label label9;
        private Label label29;
        private CommonControls.HL7IconButton btnShowEventLog;
        private CommonControls.HL7ComboBox cmbBasicSecurity;
        private CheckBox chbEnableAppXML;
        private TextBox txtAppMappingFile;
        private CommonControls.HL7ComboBox cbAppMessageConfiguratuionVersions;
        private Label label30;
        private CheckBox chbUseDefault;
        private Label label31;
        private Label label35;
        private Label label34;
        private Label label33;
        private Label label32;
        private Label label37;
        private Label label36;
        private TabPage tpDICOMState;
        private CommonControls.HL7IconButton btnInstallDICOMServer;
        private CheckBox cbIsOutgoingHotFolder;
        private CheckBox cbIsIncomingHotFolder;
        private TextBox txtIncomingHotFolderFilter;
        private Label label48;
        private CheckBox chbOneRemoteApplicationXMLV2;
        private CheckBox chbConnOpened;
        private TextBox txtInterconnectionPause;
        private Label label49;
        private OpenFileDialog openSQLiteDB;
        private Label lblWarningSync;
        private FolderBrowserDialog fbdStoreMessagesFolder;
        private CheckBox chbInboundEnabled;
        private TabPage tpMappingSettings;
        private TextBox txtSegmentSeparator;
        private Label label50;
        private CheckBox chbXMLV2;
        private CommonControls.HL7ComboBox cbMessageConfiguratuionVersions;
        private Label label13;
        private Label label3;
        private TextBox txtMappingFile;
        private TextBox txtPathToSaveFiles;
        private CheckBox chbSaveMess;
        private CheckBox chbGetSendingFromIncomingMessage;
        private TextBox txtMaxMessageLength;
        private Label label47;
        private CheckBox chbUnmapped;
        private CheckBox chbLogFullText;
        private Label label14;
        private TextBox txtRemApplOutgoingFolderPath;
        private CheckBox chbIsApplicationDefault;
        private CheckBox chbSendAcknowledge;
        private CheckBox chbReceiveAcknowledge;
        private Panel pnlHL7;
        private CheckBox chbMultipleDestinations;
        private ToolStripMenuItem toolStripMenuItemStartDICOM;
        private ToolStripMenuItem toolStripMenuItemStopDICOM;
        private CommonControls.HL7IconButton btnOpenMsgRulesInNotepad;
        private CommonControls.HL7IconButton btnOpenSegDefsInNotepad;
        private CommonControls.HL7IconButton btnOpenAppSegDefsInNotepad;
        private CommonControls.HL7IconButton btnOpenAppMsgRulesInNotepad;
        private Panel panel5;
        private CommonControls.HL7IconButton btnSelectReceivedFolder;
        private CommonControls.HL7IconButton btnBrowseMappingFile;
        private CommonControls.HL7IconButton btnRemApplBrowseOutgoingFolderPath;
        private CommonControls.HL7IconButton btnBrowseAppMappingFile;
        private CommonControls.HL7IconButton btnBrowseOutgoingFolderPath;
        private CommonControls.HL7IconButton btnBrowseIncomingHotFolderPath;
        private Label label12;
        private Label label52;
        private Label label53;
        private CommonControls.HL7MainMenu msMain;
        private ToolStripMenuItem startHL7ToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem registerToolStripMenuItem;
        private ToolStripMenuItem startDICOMToolStripMenuItem;
        private ToolStripMenuItem toolSaveStripMenuItem;
        private Label lblExpirationDays;
        private TabPage tpDICOMMapping;
        private CommonControls.HL7IconButton btnGetMappingFiles;
        private Label label8;
        private TextBox txtDICOMMappingFile;
        private CheckBox cbRunDICOMMapping;
        private CommonControls.HL7ComboBox cbDICOMapperConfId;
        private Label label16;
        private Panel pnlDICOMMapping;
        private Panel pnlDICOMConfig;
        private CommonControls.HL7ComboBox cbConfId;
        private Label label15;
        private Panel pnlConfigEdit;
        private TextBox txtConfKey;
        private TextBox txtConfDescription;
        private CommonControls.HL7IconButton btnSaveConf;
        private Label label2;
        private Label label5;
        private TextBox txtConfValue;
        private Label label6;
        private CommonControls.HL7IconButton btnNewConf;
        private Label label7;
        private Panel pnlDICOMApplicationsEdit;
        private CommonControls.HL7IconButton btnSaveApp;
        private Label label45;
        private TextBox txtAppAlias;
        private Label label44;
        private TextBox txtAppAETitle;
        private Label label43;
        private CommonControls.HL7IconButton btnEcho;
        private TextBox txtAppHost;
        private CommonControls.HL7IconButton btnNewApp;
        private Label label42;
        private TextBox txtAppPort;
        private Label label46;
        private CommonControls.HL7Grid dgvDApps;
        private Label lblDApplCaption;
        private Label label40;
        private CommonControls.HL7Grid dgvConfigurations;
        private Panel pnlDICOMNetworkConfig;
        private Panel panel3;
        private Label label17;
        private Panel pnlStorageRootEdit;
        private CommonControls.HL7IconButton btnSaveStorageRoot;
        private Label label38;
        private TextBox txtStorageRootPath;
        private CommonControls.HL7IconButton btnNewStorageRoot;
        private Label label55;
        private CommonControls.HL7Grid dgvStorageRoots;
        private CommonControls.HL7ComboBox cbAppStorageRoot;
        private Label lblbAppStorageRoot;
        private CommonControls.HL7IconButton btnEditDCMprofiles;
        private CheckBox chbInsertNULLs;
        private CheckBox chbOutboundEnabled;
        private CommonControls.HL7IconButton btnRestartLogging;
        private CommonControls.HL7IconButton btnStopLogging;
        private ToolStripMenuItem saveConfigurationToolStripMenuItem;
        private ToolStripMenuItem allConfigurationsToolStripMenuItem;
        private ToolStripMenuItem hL7ServiceConfigurationToolStripMenuItem;
        private ToolStripMenuItem dICOMServiceConfigurationsToolStripMenuItem;
        private ToolStripMenuItem dICOMMapperConfigurationToolStripMenuItem;
        private FolderBrowserDialog fbd;
        private ToolStripMenuItem userManualToolStripMenuItem;
        private ToolStripMenuItem supportPortalToolStripMenuItem;
        private SaveFileDialog sfdZip;
        private ToolStripMenuItem restoreConfigurationToolStripMenuItem;
        private ToolStripMenuItem restoreAllConfigurationsToolStripMenuItem;
        private ToolStripMenuItem restoreHL7ServiceConfigurationToolStripMenuItem;
        private ToolStripMenuItem restoreDICOMServiceConfigurationToolStripMenuIte;
        private ToolStripMenuItem restoreDICOMMapperConfigurationToolStripMenuItem;
        private OpenFileDialog ofdZip;
        private CheckBox chbUTF8;
        private CheckBox chbOneRemoteApplicationUTF8;
        private ComboBox cbServerCertificateName;
        private Label label41;
        private CheckBox chbVerifyClientCertificate;
        private CheckBox chbUseTLS;
        private CheckBox chbAppVerifyCertificate;
        private CheckBox chbAppUseTLS;
        private CheckBox chbSecureEcho;
        private OpenFileDialog openCertificateFile;
        private FolderBrowserDialog fbdBrowCertificatesFolder;
        private CommonControls.HL7IconButton selectCert;
        private TextBox txtServerCertificate;
        private GroupBox gbCertStore;
        private RadioButton rbCurrentUser;
        private RadioButton rbLocalMachine;
        private CommonControls.HL7IconButton btnClearCert;
        private DataGridViewImageColumn clmDeleteStorageRoot;
        private DataGridViewTextBoxColumn clmStorRootId;
        private DataGridViewTextBoxColumn clmStorageRootPath;
        private DataGridViewImageColumn clmDeleteApp;
        private DataGridViewTextBoxColumn clmAppID;
        private DataGridViewTextBoxColumn clmAlias;
        private DataGridViewTextBoxColumn clmAETitle;
        private DataGridViewTextBoxColumn clmDAHost;
        private DataGridViewTextBoxColumn clmDAPort;
        private DataGridViewTextBoxColumn clmStorageRootId;
        private DataGridViewImageColumn clmDelete;
        private DataGridViewCheckBoxColumn clmIsDefault;
        private DataGridViewCheckBoxColumn clmIsActive;
        private DataGridViewTextBoxColumn clmApplicationName;
        private DataGridViewTextBoxColumn clmFacility;
        private DataGridViewTextBoxColumn clmHost;
        private DataGridViewTextBoxColumn clmPort;
        private DataGridViewCheckBoxColumn clmSend;
        private DataGridViewCheckBoxColumn clmReceive;
        private DataGridViewImageColumn clmDeleteConf;
        private DataGridViewTextBoxColumn clmConfKey;
        private DataGridViewTextBoxColumn clmConfValue;
        private DataGridViewTextBoxColumn clmConfDescription;
        private Label label39;
        private TextBox txt_certName;
        private TabPage tpDataBase;
        private CommonControls.ConnectionStringControl connectionStringControl1;
        private CommonControls.HL7IconButton btnCheckQueueTableValidity;
        private Label lblQueue;
        private TextBox txtQueueTableName;
        private Label label24;
        private Button ReloadConnStrs;



        /// <summary>
        /// HL7 certificate store, held as the int value of StoreLocation. LoadConfiguration takes
        /// it from the config, the radio buttons are derived from it, and CollectSettings writes it
        /// back as a number.
        /// </summary>
        private int _CurrentCertStore = (int)StoreLocation.LocalMachine;
        /// <summary>
        /// The value of EvalMessage drives what is shown. An empty string hides the register button
        /// and menu item, and any other value shows them. Any value except "NotRelevant" is also
        /// copied into lblExpirationDays. So "NotRelevant" shows the register controls but leaves
        /// the label text untouched.
        /// </summary>
        public MainForm(bool FirstRun, string EvalMessage)
        {
            InitializeComponent();


            if (EvalMessage == "")
            {
                btnRegister.Visible = false;
                registerToolStripMenuItem.Visible = false;
            }
            else
            {
                btnRegister.Visible = true;
                registerToolStripMenuItem.Visible = true;
            }

            if (EvalMessage != "NotRelevant")
            {
                lblExpirationDays.Text = EvalMessage;
            }
            // The icon is built here but stays invisible; only MinimizeToTray makes it visible.
            // Its text is replaced on every timer tick once a service state is known.
            _notifyicon = new NotifyIcon();
            _notifyicon.Text = "ObtaTor Control Panel";
            _notifyicon.Icon = Properties.Resources.settings;
            _notifyicon.DoubleClick += new EventHandler(this.IconClick);
            _notifyicon.ContextMenuStrip = contextMenu;
            this.Text = "ObtaTor Control Panel";
            // tmrMain drives tmrMain_Tick, which polls both services and the change state for the
            // rest of the form's life.
            tmrMain.Start();
            _FirstRun = FirstRun;

        }

        /// <summary>
        /// Locks or unlocks every HL7 editing area at once: the main HL7 panel plus the remote
        /// applications, database and mapping tabs. CheckServiceStatus passes false only while the
        /// HL7 service is Running.
        /// </summary>
        private void SetEnableStatusOfHL7Tabs(bool IsEnabled)
        {
            pnlHL7.Enabled = IsEnabled;
            tpRemoteApplicationsList.Enabled = IsEnabled;
            tpDataBase.Enabled = IsEnabled;
            tpMappingSettings.Enabled = IsEnabled;
        }

        /// <summary>
        /// Refreshes the HL7 service's state and makes the Save item, the tray menu items, the tray
        /// text and the HL7 tabs match it. It returns true only when the service is Stopped. An
        /// exception from creating or querying the service leaves every control as it was and
        /// returns false.
        /// </summary>
        private bool CheckServiceStatus()
        {

            bool ReturnVal = false;
            try
            {
                if (controller == null)
                {
                    controller = new ServiceController("HL7Service");
                }

                if (controller != null)
                {
                    // ServiceController keeps the Status it last read. Without Refresh, each timer
                    // tick would show the state from the first query.
                    controller.Refresh();
                    bool NotZeroDestinations = cbIsOutgoingHotFolder.Checked || chbMultipleDestinations.Checked;

                    switch (controller.Status)
                    {
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.StopPending:
                        case ServiceControllerStatus.ContinuePending:
                        case ServiceControllerStatus.PausePending:
                        case ServiceControllerStatus.Paused:

                            // In each state except Stopped the Save item is disabled, so the
                            // service's config is written only while the service is stopped.
                            toolSaveStripMenuItem.Enabled = false;

                            if (controller.Status == ServiceControllerStatus.Paused)
                            {
                                HL7NotifyText = "HL7 Service is paused";
                                startHL7ToolStripMenuItem.Text = "HL7 Service is paused";
                            }
                            else
                            {
                                HL7NotifyText = "HL7 Service is pending";
                                startHL7ToolStripMenuItem.Text = "HL7 Service is pending";
                            }
                            toolStripMenuItemStart.Enabled = false;
                            toolStripMenuItemStop.Enabled = false;
                            startHL7ToolStripMenuItem.Enabled = false;
                            startHL7ToolStripMenuItem.Image = null;
                            // Pending and paused states keep the HL7 tabs editable. Only the
                            // Running case below locks them.
                            SetEnableStatusOfHL7Tabs(true);
                            break;
                        case ServiceControllerStatus.Running:
                            toolSaveStripMenuItem.Enabled = false;
                            HL7NotifyText = "DALVONEX ObtaTor HL7 Service is running";
                            startHL7ToolStripMenuItem.Text = "Stop DALVONEX ObtaTor HL7 Service";
                            startHL7ToolStripMenuItem.Image = Properties.Resources.StopService;
                            toolStripMenuItemStart.Enabled = false;
                            toolStripMenuItemStop.Enabled = true;
                            startHL7ToolStripMenuItem.Enabled = true;
                            SetEnableStatusOfHL7Tabs(false);
                            break;
                        case ServiceControllerStatus.Stopped:
                            // Stopped is the only state that enables Save, offers Start, and makes
                            // the method return true.
                            toolSaveStripMenuItem.Enabled = true;
                            HL7NotifyText = "DALVONEX ObtaTor HL7 Service is stopped";
                            startHL7ToolStripMenuItem.Text = "Start DALVONEX ObtaTor HL7 Service";
                            toolStripMenuItemStart.Enabled = true;
                            toolStripMenuItemStop.Enabled = false;
                            startHL7ToolStripMenuItem.Enabled = true;
                            startHL7ToolStripMenuItem.Image = Properties.Resources.StartService;
                            SetEnableStatusOfHL7Tabs(true);
                            ReturnVal = true;
                            break;
                    }

                }

            }
            catch (Exception)
            {



            }
            return ReturnVal;
        }
        /// <summary>
        /// Mirrors CheckServiceStatus for the DICOM service and also returns true only when it is
        /// Stopped. If querying succeeds, the install button is hidden. If any exception is raised,
        /// the install button is shown and the other controls keep their previous state.
        /// </summary>
        private bool CheckDICOMServiceStatus()
        {

            bool ReturnVal = false;
            try
            {
                if (DICOMController == null)
                {
                    DICOMController = new ServiceController("DALVONEX ObtaTor DICOM Service");
                }

                if (DICOMController != null)
                {
                    DICOMController.Refresh();

                    switch (DICOMController.Status)
                    {
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.StopPending:
                        case ServiceControllerStatus.ContinuePending:
                        case ServiceControllerStatus.PausePending:
                        case ServiceControllerStatus.Paused:

                            if (DICOMController.Status == ServiceControllerStatus.Paused)
                            {
                                DICOMNotifyText = "DICOM Service is paused";
                                startDICOMToolStripMenuItem.Text = "DICOM Service is paused";
                            }
                            else
                            {
                                DICOMNotifyText = "DICOM Service is pending";
                                startDICOMToolStripMenuItem.Text = "DICOM Service is pending";
                            }
                            startDICOMToolStripMenuItem.Enabled = false;
                            startDICOMToolStripMenuItem.Image = null;
                            toolStripMenuItemStartDICOM.Enabled = false;
                            toolStripMenuItemStopDICOM.Enabled = false;
                            btnSaveConf.Enabled = false;
                            btnRestartLogging.Enabled = false;
                            btnStopLogging.Enabled = false;
                            pnlDICOMNetworkConfig.Enabled = false;
                            break;
                        case ServiceControllerStatus.Running:
                            DICOMNotifyText = "DICOM Service is running";
                            startDICOMToolStripMenuItem.Text = "Stop DICOM Service";
                            startDICOMToolStripMenuItem.Enabled = true;
                            toolStripMenuItemStartDICOM.Enabled = false;
                            toolStripMenuItemStopDICOM.Enabled = true;
                            startDICOMToolStripMenuItem.Image = Properties.Resources.StopService;
                            btnSaveConf.Enabled = false;
                            btnRestartLogging.Enabled = true;
                            btnStopLogging.Enabled = true;
                            // While the service runs, the network panel can still be enabled, but
                            // saving a configuration row stays off until the service is stopped.
                            pnlDICOMNetworkConfig.Enabled = ConfigurationTableExists;
                            break;
                        case ServiceControllerStatus.Stopped:
                            DICOMNotifyText = "DICOM Service is stopped";
                            startDICOMToolStripMenuItem.Text = "Start DICOM Service";
                            startDICOMToolStripMenuItem.Enabled = true;
                            toolStripMenuItemStartDICOM.Enabled = true;
                            toolStripMenuItemStopDICOM.Enabled = false;
                            startDICOMToolStripMenuItem.Image = Properties.Resources.StartService;
                            btnSaveConf.Enabled = ConfigurationTableExists;
                            btnRestartLogging.Enabled = false;
                            btnStopLogging.Enabled = false;
                            pnlDICOMNetworkConfig.Enabled = ConfigurationTableExists;
                            // pnlDICOMApplicationsEdit is set only in this Stopped case. In every
                            // other state it keeps whatever enabled state it had before.
                            pnlDICOMApplicationsEdit.Enabled = ApplicationTableExists;
                            ReturnVal = true;
                            break;
                    }
                    btnInstallDICOMServer.Visible = false;
                }

            }
            catch (Exception)
            {
                btnInstallDICOMServer.Visible = true;
            }
            return ReturnVal;
        }


        /// <summary>
        /// Checks the connection and reports both success and failure in a message box. It then
        /// rechecks the queue table without a result box, which only updates lblQueue. The two try
        /// blocks are separate, so a failing connection check still lets the queue check run.
        /// </summary>
        private void btnCheckConnection_Click(object sender, EventArgs e)
        {
            try
            {
                CheckConnection(true, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Check Connection failed: " + ex.Message);
            }
            try
            {
                CheckQueueTable(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Check Queue Table failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Provider name resolved by the connection-string control. It is passed with every
        /// DAL.DBService call so that the same connection string is read for the right database
        /// type.
        /// </summary>
        private string GetProviderName()
        {
            return connectionStringControl1.ResolveSQLProvider();
        }

        /// <summary>
        /// Basic function to check connection
        /// </summary>
        private bool CheckConnection(bool ShowValid, bool ShowInvalid)
        {
            try
            {
                // Cleared before the call so that a catalog from an earlier check cannot survive a
                // failing one. The result is true only when the call returns normally and fills a
                // non-empty catalog. ShowValid and ShowInvalid choose which of the two outcomes
                // gets a message box, and any exception becomes false.
                _InitCatalog = string.Empty;
                DAL.DBService.CheckConnection(Hl7ConnStr, GetProviderName(), ref _InitCatalog);
                if (_InitCatalog == null || _InitCatalog.Length == 0)
                {
                    if (ShowInvalid)
                    {
                        MessageBox.Show("Initial catalog is empty", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }
                if (ShowValid)
                {
                    MessageBox.Show("Connection string is valid!", "Check connection", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                return true;
            }
            catch (Exception e)
            {
                if (ShowInvalid)
                {
                    MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
        }

        private void tmr_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens Service.udl from the program folder through Process.Start, so the shell opens the
        /// file with its associated program. A previous wizard that is still running is killed
        /// first, and tmr is stopped while the process is replaced and started again afterwards.
        /// Any error is shown in a message box.
        /// </summary>
        private void StartWizard()
        {
            try
            {
                AppDataUDLPath = Application.StartupPath + @"\Service.udl";
                // A wizard the user has closed is not killed (Kill throws on an exited process).
                if (WizardProcess != null)
                {
                    tmr.Stop();
                    if (!WizardProcess.HasExited)
                        WizardProcess.Kill();
                    WizardProcess = null;
                }
                WizardProcess = new Process();
                WizardProcess.StartInfo.FileName = AppDataUDLPath;
                WizardProcess.Start();
                tmr.Start();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        private void MainForm_Load(object sender, EventArgs e)
        {
            LoadForm();
        }

        /// <summary>
        /// Steps in order: go to the tray if requested, probe the HL7 service, probe the DICOM
        /// service, load the configuration, run the first-run steps, check the connection, load the
        /// database service, then check the queue table. The first-run steps need the loaded
        /// configuration, so LoadConfiguration must come before them.
        /// </summary>
        private void LoadForm()
        {
            ActiveControl = btnRegister;
            dgwRemoteApplicationsList.AutoGenerateColumns = false;

            if (Minim)
            {
                MinimizeToTray();
            }
            try
            {
                // Reading Status throws when the service cannot be found. The catch then marks the
                // HL7 menu items as not installed and disables them. The status value itself is
                // used only for this probe.
                controller = new ServiceController("HL7Service");
                ServiceControllerStatus status = controller.Status;
            }
            catch (Exception)
            {
                _notifyicon.Text = "DALVONEX ObtaTor HL7 Service is not installed";
                _notifyicon.Icon = Properties.Resources.settings;
                startHL7ToolStripMenuItem.Text = "DALVONEX ObtaTor HL7 Service is not installed";
                startHL7ToolStripMenuItem.Image = null;
                toolStripMenuItemStart.Enabled = false;
                toolStripMenuItemStop.Enabled = false;
                startHL7ToolStripMenuItem.Enabled = false;
            }

            //DICOM
            try
            {
                DICOMController = new ServiceController("DALVONEX ObtaTor DICOM Service");
                var status = DICOMController.Status;

                // On first run only, a DICOM service found Running is stopped. Any other state is
                // left alone.
                if (_FirstRun && status == ServiceControllerStatus.Running)
                {
                    StopDICOMService();
                }
            }
            catch (Exception)
            {
                startDICOMToolStripMenuItem.Text = "DICOM Server is not installed";
                startDICOMToolStripMenuItem.Enabled = false;
                startDICOMToolStripMenuItem.Image = null;
                btnInstallDICOMServer.Visible = true;
                toolStripMenuItemStartDICOM.Visible = false;
                toolStripMenuItemStopDICOM.Visible = false;
            }


            // Stays true except on first run. There it is set to false, which skips the question
            // box below and connects to the built-in database directly.
            bool IsConnected = true;
            LoadConfiguration();

            if (_FirstRun)
            {
                // First run: shows the SQLite connection view and saves that connection string for
                // all services before the connection check runs.
                LoadConnectionStringToView("SQLite");
                toolSaveStripMenuItem.ForeColor = Color.White;

                SaveConnStringForAll();
                IsConnected = false;

            }
            // Only failures get a message box here. The database service is loaded only when the
            // connection check passes.
            if (CheckConnection(false, true))
            {
                if (_InitCatalog == string.Empty)
                {

                    if (!IsConnected || MessageBox.Show("DALVONEX ObtaTor 2020 Database is not defined. Do you want to connect to built-in Database?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        ConnectToBuiltInDB(true);
                    }
                }
                else
                {
                    if (GetProviderName() == "SQLite")
                    {

                    }
                }


                DAL.DBService.LoadCurrentDBService(Hl7ConnStr, GetProviderName(), true);
            }

            // Runs whether or not the connection check passed and shows no result box; it only
            // sets lblQueue.
            CheckQueueTable(false);

            Refresh();
            // Cleared only after the whole load, whose first-run steps above read it.
            _FirstRun = false;
        }

        #region HL7 service settings

        /// <summary>
        /// Snapshot of CollectSettings taken at the end of LoadConfiguration and after each
        /// successful save. CheckTotalChanged compares the controls against it. While it is still
        /// null, nothing counts as changed.
        /// </summary>
        private Dictionary<string, string> _SavedSettings;
        /// <summary>
        /// Mapping file and configuration id joined by "|", as last loaded or saved. It is compared
        /// the same way as _SavedSettings.
        /// </summary>
        private string _SavedDICOMMapperSettings;
        /// <summary>
        /// Records edits to the remote applications list, which CollectSettings does not include.
        /// It is reset by load and save.
        /// </summary>
        private bool _RemoteApplicationsChanged;

        /// <summary>
        /// Opens a config file from the program folder, not this program's own config. For example,
        /// "DICOMMapper.exe.config" resolves to StartupPath\DICOMMapper.exe.config.
        /// ConfigurationUserLevel.None reads only that file, with no per-user layer.
        /// </summary>
        private static Configuration OpenConfiguration(string FileName)
        {
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = Path.Combine(Application.StartupPath, FileName);
            return ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Saves the HL7 service's config. Mono's Configuration leaves out of the file each section
        /// that was read and not changed, so the sections this form reads are marked changed first.
        /// </summary>
        private void SaveServiceConfiguration()
        {
            // Each setting is assigned its own value. This expects an entry named
            // HL7ConnectionString; without one connStr is null and the save throws before anything
            // is written.
            foreach (KeyValueConfigurationElement setting in config.AppSettings.Settings)
                setting.Value = setting.Value;
            ConnectionStringSettings connStr = config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"];
            connStr.ConnectionString = connStr.ConnectionString;
            // The remote applications are touched only when the section exists and has the
            // handler's type. Reassigning IsActive on each element marks that element for writing.
            if (config.Sections["RemoteApplications"] is RemoteApplicationsConfigurationHandler section)
                foreach (RemoteApplicationElement rae in section.RemoteApplications)
                    rae.IsActive = rae.IsActive;
            // Modified mode writes the properties that are marked as changed, which the
            // self-assignments above have done for every section this form reads.
            config.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// Opens the HL7 service's settings (ObtaTorService.exe.config beside this program), brings
        /// them to the current version and shows them, with the DICOM mapper's settings, the
        /// connection strings and the DICOM server's tables.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                // Each upgrade takes config by ref and may replace it. ConfigurationHandler below
                // is therefore built only after all the upgrades have run. Any exception in this
                // block stops it at that point, so later controls keep their earlier values, but
                // the DICOM tables and mapper settings below still load.
                config = OpenConfiguration("ObtaTorService.exe.config");
                // Non-short-circuit | so that every upgrade runs; one save writes them all.
                if (ConfigurationHandler.UpgradeConfigFileToVersion1_3(ref config, false) | ConfigurationHandler.UpgradeConfigFileToVersion1_4(ref config, false)
                    | ConfigurationHandler.UpgradeConfigFileToVersion2_2(ref config, false) | ConfigurationHandler.UpgradeConfigFileToVersion2_3(ref config, false))
                    SaveServiceConfiguration();
                // Reads typed values from the upgraded config. Every control below shows the
                // upgraded value, not the one that was in the file before.
                ConfigurationHandler ch = new ConfigurationHandler(config);

                // The message versions are the msgRules.<version> definition files beside this program.
                cbMessageConfiguratuionVersions.Items.Clear();
                cbAppMessageConfiguratuionVersions.Items.Clear();
                // Both version combo boxes get the same list. Path.GetExtension keeps everything
                // from the last dot, including the dot, so a file msgRules.v25 adds ".v25".
                foreach (string path in Directory.GetFiles(Application.StartupPath, "msgRules.*"))
                {
                    cbMessageConfiguratuionVersions.Items.Add(Path.GetExtension(path));
                    cbAppMessageConfiguratuionVersions.Items.Add(Path.GetExtension(path));
                }
                cbMessageConfiguratuionVersions.Text = ch.MessagesVersion;

                txtThisApplicationName.Text = ch.ApplicationName;
                txtThisApplicationFacility.Text = ch.Facility;
                txtListenerPort.Text = ch.ListenerPort.ToString();
                txtReceiveConnectionTimeout.Text = ch.ReceiveTimeout.ToString();
                txtSendConnectionTimeout.Text = ch.SendTimeout.ToString();
                txtMLPEnvelopePrefix.Text = ch.MLPEnvelopePrefix;
                txtMLPEnvelopeSuffix.Text = ch.MLPEnvelopeSuffix;
                txtMaxMessageLength.Text = ch.MaxMessageLength.ToString();
                txtInterconnectionPause.Text = ch.InterconnectionPause.ToString();
                txtOutPollSeconds.Text = ch.OutPollSeconds.ToString();
                txtMaxRetries.Text = ch.MaximumRetries.ToString();
                txtRetryFreq.Text = ch.RetryFrequency.ToString();
                // The stored number is used directly as an item index. A number outside the
                // combo's item range throws, which ends this block.
                cmbBasicSecurity.SelectedIndex = ch.BasicSecurity;
                chbInboundEnabled.Checked = ch.InboundEnabled;
                chbOutboundEnabled.Checked = ch.OutboundEnabled;
                chbSendAcknowledge.Checked = ch.SendAcknowledge;
                chbReceiveAcknowledge.Checked = ch.ReceiveAcknowledge;
                chbUnmapped.Checked = ch.UnmappedMessagesACK;
                chbGetSendingFromIncomingMessage.Checked = ch.GetSendingFromIncomingMessage;
                chbConnOpened.Checked = ch.LeaveConnectionOpened;
                chbMultipleDestinations.Checked = ch.MultipleDestinations;
                chbLogFullText.Checked = ch.LogFullText;
                chbUTF8.Checked = ch.IsUTF8;
                chbSaveMess.Checked = ch.SaveMessages;
                txtPathToSaveFiles.Text = ch.PathToSaveFiles;
                cbIsIncomingHotFolder.Checked = ch.IsIncomingHotFolder;
                txtIncomingHotFolderPath.Text = ch.IncomingHotFolderPath;
                txtIncomingHotFolderFilter.Text = ch.IncomingHotFolderFilter;
                cbIsOutgoingHotFolder.Checked = ch.IsOutgoingHotFolder;
                txtOutgoingFolderPath.Text = ch.OutgoingHotFolderPath;
                chbUseTLS.Checked = ch.UseTLS;
                _CurrentCertStore = ch.CertificatesStore;
                // rbCurrentUser's Tag holds the store number for the current user. If the stored
                // value equals it, Current User is selected; any other value selects Local
                // Machine.
                rbCurrentUser.Checked = _CurrentCertStore == Convert.ToInt32(rbCurrentUser.Tag);
                rbLocalMachine.Checked = !rbCurrentUser.Checked;
                txtServerCertificate.Text = ch.HL7CertificateName;
                chbVerifyClientCertificate.Checked = ch.VerifyClientCertificate;
                txtMappingFile.Text = ch.MappingXMLName;
                // Read straight from appSettings rather than through ConfigurationHandler. A
                // missing SegmentSeparator key therefore throws here and ends the block.
                txtSegmentSeparator.Text = config.AppSettings.Settings["SegmentSeparator"].Value;
                chbXMLV2.Checked = ch.IsXMLV2;
                chbInsertNULLs.Checked = ch.InsertNULLs;
                cbRunDICOMMapping.Checked = ch.RunDICOMMApping;
                txtQueueTableName.Text = ch.QueueTableName;

                // Rebuilds the grid and the section reference from the freshly loaded config, then
                // puts the editor into add mode.
                ShowRemoteApplications();
                ClearRemoteApplication();
                // Passes the provider stored with HL7ConnectionString to the connection-string
                // control, so that control shows the matching connection view.
                LoadConnectionStringToView(config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Load HL7 Service configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            try
            {
                // These fill the DICOM grids and lists from the database. The first failure skips
                // the fills that follow it.
                FillConfigurations();
                FillSTORAGE_ROOTS();
                FillDICOMApplications();
            }
            catch (Exception)
            {
                // The connection check that follows the load tells what is wrong with the database.
            }
            // The mapper settings and both snapshots are taken after every control is filled, so
            // the loaded values count as unchanged.
            LoadDICOMMapperConfiguration();
            _SavedSettings = CollectSettings();
            _RemoteApplicationsChanged = false;
        }

        /// <summary>
        /// The DICOM mapper's mapping file and configuration id, from DICOMMapper.exe.config when
        /// it is installed beside this program.
        /// </summary>
        private void LoadDICOMMapperConfiguration()
        {
            // The mapper's configuration-id choices are copied from cbConfId. They are therefore
            // whatever FillConfigurations left there, or nothing if it failed.
            cbDICOMapperConfId.Items.Clear();
            foreach (object confId in cbConfId.Items)
                cbDICOMapperConfId.Items.Add(confId);
            // The panel is enabled only when the mapper's config file exists. If it does not, the
            // text boxes keep their previous contents and the snapshot is still taken from them.
            pnlDICOMMapping.Enabled = File.Exists(Path.Combine(Application.StartupPath, "DICOMMapper.exe.config"));
            if (pnlDICOMMapping.Enabled)
            {
                Configuration mapperConfig = OpenConfiguration("DICOMMapper.exe.config");
                // Missing keys fall back to an empty mapping file and configuration id "1".
                txtDICOMMappingFile.Text = mapperConfig.AppSettings.Settings["MappingXMLName"]?.Value ?? "";
                cbDICOMapperConfId.Text = mapperConfig.AppSettings.Settings["ConfId"]?.Value ?? "1";
            }
            // For example, mapping file map.xml with id 1 is stored as "map.xml|1".
            _SavedDICOMMapperSettings = txtDICOMMappingFile.Text + "|" + cbDICOMapperConfId.Text;
        }

        /// <summary>
        /// The HL7 service's settings as the controls show them, by their key in the service's appSettings.
        /// </summary>
        private Dictionary<string, string> CollectSettings()
        {
            // Renders a check box as lowercase "true" or "false", the text form in which these
            // flags are saved.
            Func<CheckBox, string> flag = chb => chb.Checked ? "true" : "false";
            // Each key is the appSettings key the value is saved under, and some keys differ from
            // their control names (InterConnection, UnmappedACK, ConnOpened, RetryFreq). Because
            // this one list drives both saving and change tracking, a setting added here is
            // written and watched at once. BasicSecurity is stored as the selected index, which is
            // -1 when nothing is selected.
            return new Dictionary<string, string>
            {
                { "ApplicationName", txtThisApplicationName.Text },
                { "Facility", txtThisApplicationFacility.Text },
                { "ListenerPort", txtListenerPort.Text },
                { "ReceiveConnectionTimeout", txtReceiveConnectionTimeout.Text },
                { "SendConnectionTimeout", txtSendConnectionTimeout.Text },
                { "MLPEnvelopePrefix", txtMLPEnvelopePrefix.Text },
                { "MLPEnvelopeSuffix", txtMLPEnvelopeSuffix.Text },
                { "MaxMessageLength", txtMaxMessageLength.Text },
                { "InterConnection", txtInterconnectionPause.Text },
                { "OutPollSeconds", txtOutPollSeconds.Text },
                { "MaxRetries", txtMaxRetries.Text },
                { "RetryFreq", txtRetryFreq.Text },
                { "BasicSecurity", cmbBasicSecurity.SelectedIndex.ToString() },
                { "InboundEnabled", flag(chbInboundEnabled) },
                { "OutboundEnabled", flag(chbOutboundEnabled) },
                { "SendAcknowledge", flag(chbSendAcknowledge) },
                { "ReceiveAcknowledge", flag(chbReceiveAcknowledge) },
                { "UnmappedACK", flag(chbUnmapped) },
                { "GetSendingFromIncomingMessage", flag(chbGetSendingFromIncomingMessage) },
                { "ConnOpened", flag(chbConnOpened) },
                { "MultipleDestinations", flag(chbMultipleDestinations) },
                { "LogFullText", flag(chbLogFullText) },
                { "IsUTF8", flag(chbUTF8) },
                { "SaveMessages", flag(chbSaveMess) },
                { "PathToSaveFiles", txtPathToSaveFiles.Text },
                { "IsIncomingHotFolder", flag(cbIsIncomingHotFolder) },
                { "IncomingHotFolderPath", txtIncomingHotFolderPath.Text },
                { "IncomingHotFolderFilter", txtIncomingHotFolderFilter.Text },
                { "IsOutgoingHotFolder", flag(cbIsOutgoingHotFolder) },
                { "OutgoingHotFolderPath", txtOutgoingFolderPath.Text },
                { "UseTLS", flag(chbUseTLS) },
                { "CertificatesStore", _CurrentCertStore.ToString() },
                { "HL7CertificateName", txtServerCertificate.Text },
                { "VerifyClientCertificate", flag(chbVerifyClientCertificate) },
                { "MsgConfigVersion", cbMessageConfiguratuionVersions.Text },
                { "MappingXMLName", txtMappingFile.Text },
                { "SegmentSeparator", txtSegmentSeparator.Text },
                { "XMLV2", flag(chbXMLV2) },
                { "InsertNULLs", flag(chbInsertNULLs) },
                { "RunDICOMMApping", flag(cbRunDICOMMapping) },
                { "QueueTableName", txtQueueTableName.Text },
            };
        }

        /// <summary>
        /// Adds the key when the file lacks it and overwrites it otherwise. This lets a save write
        /// keys that an older config never had.
        /// </summary>
        private static void SetSetting(Configuration Config, string Key, string Value)
        {
            if (Config.AppSettings.Settings[Key] == null)
                Config.AppSettings.Settings.Add(Key, Value);
            else
                Config.AppSettings.Settings[Key].Value = Value;
        }

        /// <summary>
        /// Writes the settings and the remote applications into the HL7 service's config, and the
        /// DICOM mapping settings into DICOMMapper.exe.config when it is there.
        /// </summary>
        private bool SaveConfiguration(bool ShowMessage)
        {
            try
            {
                // Every collected setting is written into the in-memory config first, and
                // SaveServiceConfiguration then writes the file. If any step throws, the error is
                // shown, false is returned, and the snapshots are left unchanged, so the Save item
                // stays marked as changed.
                foreach (KeyValuePair<string, string> setting in CollectSettings())
                    SetSetting(config, setting.Key, setting.Value);
                SaveServiceConfiguration();
                // The mapper file is updated only if it exists; otherwise its settings are not
                // written anywhere.
                if (File.Exists(Path.Combine(Application.StartupPath, "DICOMMapper.exe.config")))
                {
                    Configuration mapperConfig = OpenConfiguration("DICOMMapper.exe.config");
                    SetSetting(mapperConfig, "MappingXMLName", txtDICOMMappingFile.Text);
                    SetSetting(mapperConfig, "ConfId", cbDICOMapperConfId.Text);
                    mapperConfig.Save(ConfigurationSaveMode.Modified);
                }
                // The snapshots are refreshed only after both files have been written.
                // CheckTotalChanged then sees no change until the next edit.
                _SavedSettings = CollectSettings();
                _SavedDICOMMapperSettings = txtDICOMMappingFile.Text + "|" + cbDICOMapperConfId.Text;
                _RemoteApplicationsChanged = false;
                toolSaveStripMenuItem.ForeColor = Color.White;
                if (ShowMessage)
                    MessageBox.Show("The configuration was saved.", "Save configuration", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Save configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        private void SaveConfigClick()
        {
            SaveConfiguration(true);
        }

        /// <summary>
        /// Tells whether the settings differ from the saved ones and marks the Save item so; on
        /// exit it offers to save them.
        /// </summary>
        private bool CheckTotalChanged(bool onExit)
        {
            // Enumerable.Except compares key-value pairs, so a value that differs under the same
            // key counts as a change. For example, if saved ListenerPort is "2575" and the box now
            // holds "2576", the pair (ListenerPort, 2576) is not in the snapshot, so changed is
            // true. While _SavedSettings is null, the result is always false.
            bool changed = _SavedSettings != null && (_RemoteApplicationsChanged || CollectSettings().Except(_SavedSettings).Any()
                || _SavedDICOMMapperSettings != txtDICOMMappingFile.Text + "|" + cbDICOMapperConfId.Text);
            // Runs on every timer tick as well as on exit, so the Save item turns orange as soon
            // as an edit is made and white again once nothing differs.
            toolSaveStripMenuItem.ForeColor = changed ? Color.Orange : Color.White;
            // When leaving, the question is asked only if something changed. A Yes saves without
            // the confirmation box. The returned value still reports the state before that save.
            if (changed && onExit && MessageBox.Show("The configuration was changed. Do you want to save it?", "Exit HL7 Service Configuration",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                SaveConfiguration(false);
            }
            return changed;
        }

        /// <summary>
        /// The dialog starts at the file already named in the box. Cancelling leaves the box
        /// unchanged.
        /// </summary>
        private void BrowseMappingFile(TextBox MappingFileBox)
        {
            openXMLDialog.FileName = MappingFileBox.Text;
            if (openXMLDialog.ShowDialog() == DialogResult.OK)
                MappingFileBox.Text = openXMLDialog.FileName;
        }

        private void btnBrowseMappingFile_Click(object sender, EventArgs e)
        {
            BrowseMappingFile(txtMappingFile);
        }

        /// <summary>
        /// Cancelling the folder dialog keeps the current path.
        /// </summary>
        private void btnBrowseIncomingHotFolderPath_Click(object sender, EventArgs e)
        {
            if (fbdBrowseIncomingHotFolder.ShowDialog() == DialogResult.OK)
                txtIncomingHotFolderPath.Text = fbdBrowseIncomingHotFolder.SelectedPath;
        }

        private void btnBrowseOutgoingFolderPath_Click(object sender, EventArgs e)
        {
            if (fbdBrowseOutgoungHotFolder.ShowDialog() == DialogResult.OK)
                txtOutgoingFolderPath.Text = fbdBrowseOutgoungHotFolder.SelectedPath;
        }

        /// <summary>
        /// The HL7 service writes its log into Windows' event log.
        /// </summary>
        private void btnShowEventLog_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the Event Viewer console through the shell. A failure to start it is shown
                // in a message box.
                Process.Start("eventvwr.msc");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Event log", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Checks that the queue table exists and holds the queue's columns; lblQueue offers to
        /// create or repair it.
        /// </summary>
        private void CheckQueueTable(bool showResult)
        {
            // IfQueueTableExists returns null when the table is missing; otherwise it returns the
            // table description, which IsQueueTableValid then checks. Both use the connection
            // string and table name currently typed in, not the saved ones.
            System.Data.DataTable dt = DAL.DBService.IfQueueTableExists(Hl7ConnStr, GetProviderName(), txtQueueTableName.Text);
            if (dt == null)
                lblQueue.Text = "Queue table " + txtQueueTableName.Text + " doesn't exist. Click here to create it.";
            else if (!DAL.DBService.IsQueueTableValid(dt))
                lblQueue.Text = "Queue table " + txtQueueTableName.Text + " structure is not valid. Click here to repair it.";
            else
                lblQueue.Text = "";
            // The label is shown only when it holds a message. With showResult, the same message,
            // or a valid notice, also appears in a box.
            lblQueue.Visible = lblQueue.Text != "";
            if (showResult)
                MessageBox.Show(lblQueue.Visible ? lblQueue.Text : "Queue table " + txtQueueTableName.Text + " is valid.", "Check queue table");
        }
        #endregion

        #region Remote applications

        /// <summary>
        /// Rebuilds the grid from config on every call, replacing
        /// RemoteApplicationsConfigurationSection. Row order therefore always matches the section's
        /// collection.
        /// </summary>
        private void ShowRemoteApplications()
        {
            int DefaultIndex;
            dgwRemoteApplicationsList.DataSource = ConfigurationHandler.Load_Remote_Applications_List(config, out RemoteApplicationsConfigurationSection, out DefaultIndex);
        }

        /// <summary>
        /// Index -1 together with an empty element puts the editor into add mode, which
        /// btnSaveRemoteApplication_Click reads.
        /// </summary>
        private void ClearRemoteApplication()
        {
            CurrentSelectedRemoteApplicationIdx = -1;
            ShowRemoteApplication(new RemoteApplicationElement());
            lblCurrentRemAppName.Text = "New remote application";
            btnSaveRemoteApplication.Text = "Add";
        }

        /// <summary>
        /// Copies every field of the element into the editor. The handler call at the end brings
        /// the dependent controls into line even when setting Checked did not change its value,
        /// because in that case no CheckedChanged event is raised.
        /// </summary>
        private void ShowRemoteApplication(RemoteApplicationElement rae)
        {
            txtOneRemoteApplicationName.Text = rae.RemoteApplicationName;
            txtOneRemoteApplicationFacility.Text = rae.RemoteApplicationFacility;
            txtOneRemoteApplicationHost.Text = rae.RemoteApplicationHostName;
            txtOneRemoteApplicationPort.Text = rae.RemoteApplicationPort;
            chbIsApplicationActive.Checked = rae.IsActive;
            chbIsApplicationDefault.Checked = rae.IsDefault;
            chbIsSend.Checked = rae.Send;
            chbIsReceive.Checked = rae.Receive;
            chbOneRemoteApplicationSendAck.Checked = rae.SendAcknowledge;
            chbOneRemoteApplicationReceiveAck.Checked = rae.ReceiveAcknowledge;
            chbOneRemoteApplicationXMLV2.Checked = rae.IsXMLV2;
            chbOneRemoteApplicationUTF8.Checked = rae.IsUTF8;
            chbAppUseTLS.Checked = rae.UseTLS;
            chbAppVerifyCertificate.Checked = rae.VerifyRemoteCertificate;
            txtAppMappingFile.Text = rae.AppMappingFile;
            cbAppMessageConfiguratuionVersions.Text = rae.AppConfigurationVersion;
            chbUseDefault.Checked = rae.UseDefaultWhenRuleNotFound;
            txtRemApplOutgoingFolderPath.Text = rae.OutputFolder;
            chbEnableAppXML.Checked = rae.UseSpecificXML;
            chbEnableAppXML_CheckedChanged(chbEnableAppXML, EventArgs.Empty);
        }

        private void dgwRemoteApplicationsList_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks (row -1) and the delete column are ignored here; deleting is handled
            // in CellContentClick.
            if (e.RowIndex == -1 || dgwRemoteApplicationsList.Columns[e.ColumnIndex].Name == "clmDelete")
                return;
            CurrentSelectedRemoteApplicationIdx = e.RowIndex;
            // The row index is used as the collection index, which holds because
            // ShowRemoteApplications binds the grid from this same collection.
            RemoteApplicationElement rae = RemoteApplicationsConfigurationSection.RemoteApplications[e.RowIndex];
            ShowRemoteApplication(rae);
            lblCurrentRemAppName.Text = rae.RemoteApplicationName + " / " + rae.RemoteApplicationFacility;
            btnSaveRemoteApplication.Text = "Update";
        }

        private void dgwRemoteApplicationsList_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only clicks on the delete column's content act here. A click anywhere else in a row
            // is handled by CellClick.
            if (e.RowIndex == -1 || dgwRemoteApplicationsList.Columns[e.ColumnIndex].Name != "clmDelete")
                return;
            if (MessageBox.Show("Are you sure you want to delete '" + dgwRemoteApplicationsList.Rows[e.RowIndex].Cells["clmApplicationName"].Value
                + "' remote application?", "Delete Remote Application", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // The entry is removed only from the in-memory section. The file changes when the
                // configuration is saved, which the flag below makes CheckTotalChanged report.
                RemoteApplicationsConfigurationSection.RemoteApplications.RemoveAt(e.RowIndex);
                _RemoteApplicationsChanged = true;
                ShowRemoteApplications();
                ClearRemoteApplication();
            }
        }

        private void btnClearData_Click(object sender, EventArgs e)
        {
            ClearRemoteApplication();
        }

        /// <summary>
        /// Adds the remote application in the editor, or updates the one chosen in the list; the
        /// Save menu writes them into the service's config.
        /// </summary>
        private void btnSaveRemoteApplication_Click(object sender, EventArgs e)
        {
            // Name, facility, host and port are checked after Trim, so a field holding only spaces
            // counts as empty and nothing is changed.
            if (txtOneRemoteApplicationName.Text.Trim() == "" || txtOneRemoteApplicationFacility.Text.Trim() == ""
                || txtOneRemoteApplicationHost.Text.Trim() == "" || txtOneRemoteApplicationPort.Text.Trim() == "")
            {
                MessageBox.Show("Please enter name, facility, host and port of the remote application");
                return;
            }
            RemoteApplicationsCollection apps = RemoteApplicationsConfigurationSection.RemoteApplications;
            // Update mode edits the collection's element in place; add mode fills a new element
            // that is added below.
            RemoteApplicationElement rae = CurrentSelectedRemoteApplicationIdx == -1 ? new RemoteApplicationElement() : apps[CurrentSelectedRemoteApplicationIdx];
            rae.RemoteApplicationName = txtOneRemoteApplicationName.Text.Trim();
            rae.RemoteApplicationFacility = txtOneRemoteApplicationFacility.Text.Trim();
            rae.RemoteApplicationHostName = txtOneRemoteApplicationHost.Text.Trim();
            rae.RemoteApplicationPort = txtOneRemoteApplicationPort.Text.Trim();
            rae.IsActive = chbIsApplicationActive.Checked;
            rae.IsDefault = chbIsApplicationDefault.Checked;
            rae.Send = chbIsSend.Checked;
            rae.Receive = chbIsReceive.Checked;
            rae.SendAcknowledge = chbOneRemoteApplicationSendAck.Checked;
            rae.ReceiveAcknowledge = chbOneRemoteApplicationReceiveAck.Checked;
            rae.IsXMLV2 = chbOneRemoteApplicationXMLV2.Checked;
            rae.IsUTF8 = chbOneRemoteApplicationUTF8.Checked;
            rae.UseTLS = chbAppUseTLS.Checked;
            rae.VerifyRemoteCertificate = chbAppVerifyCertificate.Checked;
            rae.UseSpecificXML = chbEnableAppXML.Checked;
            rae.AppMappingFile = txtAppMappingFile.Text;
            // The 2.3 upgrade rewrites the entries that have no version yet, so a new entry carries both.
            rae.AppConfigurationVersion = cbAppMessageConfiguratuionVersions.Text != "" ? cbAppMessageConfiguratuionVersions.Text : cbMessageConfiguratuionVersions.Text;
            rae.Version = "2.3";
            rae.UseDefaultWhenRuleNotFound = chbUseDefault.Checked;
            rae.OutputFolder = txtRemApplOutgoingFolderPath.Text;
            // If Add throws, the error is shown and the method returns before the default handling
            // and the refresh. The editor keeps its input and the change flag is not set.
            try
            {
                if (CurrentSelectedRemoteApplicationIdx == -1)
                    apps.Add(rae);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Add Remote Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // One default application: the one just marked.
            if (rae.IsDefault)
            {
                // For example, if A is the default and B is saved as default, A loses its mark.
                // Saving an entry without the mark leaves the others as they are.
                for (int i = 0; i < apps.Count; i++)
                    if (apps[i] != rae)
                        apps[i].IsDefault = false;
            }
            // The change is flagged for CheckTotalChanged, the grid is rebuilt from the section,
            // and the editor is cleared for the next entry.
            _RemoteApplicationsChanged = true;
            ShowRemoteApplications();
            ClearRemoteApplication();
        }
        #endregion

        #region Services and tray

        /// <summary>
        /// Starts a stopped service or stops a running one and waits until it has done so.
        /// </summary>
        private void ToggleService(ServiceController service, string Caption)
        {
            // WaitForStatus blocks the UI thread for up to 30 seconds, hence the wait cursor. A
            // service that does not reach the state in time throws, and the message is shown.
            // Pending and paused services are left alone.
            Cursor = Cursors.WaitCursor;
            try
            {
                // Refresh first, so the decision to start or stop is based on the service's
                // present state, not on the last tick.
                service.Refresh();
                if (service.Status == ServiceControllerStatus.Running)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }
                else if (service.Status == ServiceControllerStatus.Stopped)
                {
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void ServiceHandlingClicked()
        {
            // The status check after the toggle updates the menus at once instead of waiting for
            // the next tick.
            ToggleService(controller, "DALVONEX ObtaTor HL7 Service");
            CheckServiceStatus();
        }

        private void DICOMServiceHandlingClicked()
        {
            // Same sequence for the DICOM service, followed by its own status check.
            ToggleService(DICOMController, "DICOM Service");
            CheckDICOMServiceStatus();
        }

        /// <summary>
        /// Stops the DICOM service without checking its state first; LoadForm calls it only when
        /// the service is Running. It waits up to 30 seconds, and any error, including a timeout,
        /// is shown in a message box.
        /// </summary>
        private void StopDICOMService()
        {
            try
            {
                DICOMController.Stop();
                DICOMController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "DICOM Service", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Refreshes both services' states and shows them in the tray icon's text.
        /// </summary>
        private void tmrMain_Tick(object sender, EventArgs e)
        {
            CheckServiceStatus();
            CheckDICOMServiceStatus();
            // The two texts are joined with a newline, and Trim removes that newline when one of
            // them is empty. For example, "" and "DICOM Service is running" give "DICOM Service is
            // running". If both are empty, the tray keeps its previous text.
            string NotifyText = (HL7NotifyText + "\n" + DICOMNotifyText).Trim();
            // A tray icon's text holds at most 63 characters.
            if (NotifyText != "")
                _notifyicon.Text = NotifyText.Length > 63 ? NotifyText.Substring(0, 63) : NotifyText;
            // Passing false recolours the Save item without ever asking to save.
            CheckTotalChanged(false);
        }

        /// <summary>
        /// The window leaves the task bar and the tray icon takes its place.
        /// </summary>
        private void MinimizeToTray()
        {
            // The icon is made visible before the window is minimized. OnMinimized reads that
            // visibility to avoid running this a second time.
            _notifyicon.Visible = true;
            WindowState = FormWindowState.Minimized;
            // Posted: Mono makes the window anew for ShowInTaskbar, which hangs while the window is first shown (-m).
            BeginInvoke(new MethodInvoker(() => ShowInTaskbar = false));
        }

        /// <summary>
        /// Acts only when the icon is hidden, that is when the window is not already in the tray.
        /// </summary>
        private void OnMinimized()
        {
            if (!_notifyicon.Visible)
                MinimizeToTray();
        }

        /// <summary>
        /// Opens the window again from the tray.
        /// </summary>
        private void IconClick(object sender, EventArgs e)
        {
            // This undoes MinimizeToTray in reverse order: the window returns to the task bar, is
            // shown, restored and brought to the front, and only then is the tray icon hidden.
            ShowInTaskbar = true;
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
            _notifyicon.Visible = false;
        }
        #endregion
    }
}
