namespace HL7Sender
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.msMain = new CommonControls.HL7MainMenu();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.NewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openHL7FileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToHL7FileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsHL7V2XMLToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sendMessageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sendAsHL7V2XMLToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cPOERISSimulatorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutHL7SenderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.userManualToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.supportPortalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveMyConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restoreMyConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtThisApplicationName = new System.Windows.Forms.TextBox();
            this.txtThisApplicationFacility = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtRemoteApplicationName = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtRemoteApplicationFacility = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtRemoteApplicationHostName = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.txtSendConnectionTimeout = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.txtMLPEnvelopeSuffix = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.txtMLPEnvelopePrefix = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.txtRemoteApplicationPort = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.chbWaitForACK = new System.Windows.Forms.CheckBox();
            this.ofd = new System.Windows.Forms.OpenFileDialog();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.txtReceiveConnectionTimeout = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.sfd = new System.Windows.Forms.SaveFileDialog();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.cbMessageConfiguratuionVersions = new CommonControls.HL7ComboBox();
            this.chbConnOpened = new System.Windows.Forms.CheckBox();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.txtSegmentSeparator = new System.Windows.Forms.TextBox();
            this.chbUTF8 = new System.Windows.Forms.CheckBox();
            this.cbServerCertificateName = new System.Windows.Forms.ComboBox();
            this.chbUseTLS = new System.Windows.Forms.CheckBox();
            this.tmr = new System.Windows.Forms.Timer(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.buttonCloseConn = new CommonControls.HL7IconButton();
            this.buttonOpenConn = new CommonControls.HL7IconButton();
            this.txtMaxMessageLength = new System.Windows.Forms.TextBox();
            this.label47 = new System.Windows.Forms.Label();
            this.sfdAsV2 = new System.Windows.Forms.SaveFileDialog();
            this.label19 = new System.Windows.Forms.Label();
            this.messageEditor = new CommonControls.MessageView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.fbd = new System.Windows.Forms.FolderBrowserDialog();
            this.sfdZip = new System.Windows.Forms.SaveFileDialog();
            this.ofdZip = new System.Windows.Forms.OpenFileDialog();
            this.label15 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.gbCertStore = new System.Windows.Forms.GroupBox();
            this.rbCurrentUser = new System.Windows.Forms.RadioButton();
            this.rbLocalMachine = new System.Windows.Forms.RadioButton();
            this.txtClientCertificate = new System.Windows.Forms.TextBox();
            this.selectCert = new CommonControls.HL7IconButton();
            this.btnClearCert = new CommonControls.HL7IconButton();
            this.msMain.SuspendLayout();
            this.panel1.SuspendLayout();
            this.gbCertStore.SuspendLayout();
            this.SuspendLayout();
            // 
            // msMain
            // 
            this.msMain.AutoSize = false;
            this.msMain.BackColor = System.Drawing.Color.FromArgb(9, 40, 68);
            this.msMain.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.msMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.sendMessageToolStripMenuItem,
            this.sendAsHL7V2XMLToolStripMenuItem,
            this.cPOERISSimulatorToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.msMain.Location = new System.Drawing.Point(0, 0);
            this.msMain.Name = "msMain";
            this.msMain.Padding = new System.Windows.Forms.Padding(4, 2, 0, 2);
            this.msMain.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.msMain.Size = new System.Drawing.Size(714, 36);
            this.msMain.TabIndex = 0;
            this.msMain.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewMenuItem,
            this.openHL7FileToolStripMenuItem,
            this.saveToHL7FileToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.saveAsHL7V2XMLToolStripMenuItem});
            this.fileToolStripMenuItem.ForeColor = System.Drawing.Color.White;
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(43, 32);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // NewMenuItem
            // 
            this.NewMenuItem.AutoSize = false;
            this.NewMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.NewMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.NewMenuItem.Name = "NewMenuItem";
            this.NewMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N;
            this.NewMenuItem.Size = new System.Drawing.Size(212, 26);
            this.NewMenuItem.Text = "New";
            this.NewMenuItem.Click += new System.EventHandler(this.NewMenuItem_Click);
            // 
            // openHL7FileToolStripMenuItem
            // 
            this.openHL7FileToolStripMenuItem.AutoSize = false;
            this.openHL7FileToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.openHL7FileToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.openHL7FileToolStripMenuItem.Name = "openHL7FileToolStripMenuItem";
            this.openHL7FileToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O;
            this.openHL7FileToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
            this.openHL7FileToolStripMenuItem.Text = "Open";
            this.openHL7FileToolStripMenuItem.Click += new System.EventHandler(this.openHL7FileToolStripMenuItem_Click);
            // 
            // saveToHL7FileToolStripMenuItem
            // 
            this.saveToHL7FileToolStripMenuItem.AutoSize = false;
            this.saveToHL7FileToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.saveToHL7FileToolStripMenuItem.Enabled = false;
            this.saveToHL7FileToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.saveToHL7FileToolStripMenuItem.Name = "saveToHL7FileToolStripMenuItem";
            this.saveToHL7FileToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S;
            this.saveToHL7FileToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
            this.saveToHL7FileToolStripMenuItem.Text = "Save";
            this.saveToHL7FileToolStripMenuItem.Click += new System.EventHandler(this.saveToHL7FileToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.AutoSize = false;
            this.saveAsToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.saveAsToolStripMenuItem.Enabled = false;
            this.saveAsToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
            this.saveAsToolStripMenuItem.Text = "Save As";
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // saveAsHL7V2XMLToolStripMenuItem
            // 
            this.saveAsHL7V2XMLToolStripMenuItem.AutoSize = false;
            this.saveAsHL7V2XMLToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.saveAsHL7V2XMLToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.saveAsHL7V2XMLToolStripMenuItem.Name = "saveAsHL7V2XMLToolStripMenuItem";
            this.saveAsHL7V2XMLToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
            this.saveAsHL7V2XMLToolStripMenuItem.Text = "Save As HL7 V2.XML";
            this.saveAsHL7V2XMLToolStripMenuItem.Click += new System.EventHandler(this.saveAsHL7V2XMLToolStripMenuItem_Click);
            // 
            // sendMessageToolStripMenuItem
            // 
            this.sendMessageToolStripMenuItem.ForeColor = System.Drawing.Color.White;
            this.sendMessageToolStripMenuItem.Name = "sendMessageToolStripMenuItem";
            this.sendMessageToolStripMenuItem.Size = new System.Drawing.Size(117, 32);
            this.sendMessageToolStripMenuItem.Text = "Send Message";
            this.sendMessageToolStripMenuItem.ToolTipText = "Send the message to the remote application";
            this.sendMessageToolStripMenuItem.Click += new System.EventHandler(this.sendMessageToolStripMenuItem_Click);
            // 
            // sendAsHL7V2XMLToolStripMenuItem
            // 
            this.sendAsHL7V2XMLToolStripMenuItem.ForeColor = System.Drawing.Color.White;
            this.sendAsHL7V2XMLToolStripMenuItem.Name = "sendAsHL7V2XMLToolStripMenuItem";
            this.sendAsHL7V2XMLToolStripMenuItem.Size = new System.Drawing.Size(220, 32);
            this.sendAsHL7V2XMLToolStripMenuItem.Text = "Send Message As HL7 V2.XML";
            this.sendAsHL7V2XMLToolStripMenuItem.Click += new System.EventHandler(this.sendAsHL7V2XMLToolStripMenuItem_Click);
            // 
            // cPOERISSimulatorToolStripMenuItem
            // 
            this.cPOERISSimulatorToolStripMenuItem.ForeColor = System.Drawing.Color.White;
            this.cPOERISSimulatorToolStripMenuItem.Name = "cPOERISSimulatorToolStripMenuItem";
            this.cPOERISSimulatorToolStripMenuItem.Size = new System.Drawing.Size(157, 32);
            this.cPOERISSimulatorToolStripMenuItem.Text = "CPOE/RIS Simulator";
            this.cPOERISSimulatorToolStripMenuItem.Visible = false;
            this.cPOERISSimulatorToolStripMenuItem.Click += new System.EventHandler(this.cPOERISSimulatorToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutHL7SenderToolStripMenuItem,
            this.userManualToolStripMenuItem,
            this.supportPortalToolStripMenuItem,
            this.saveMyConfigurationToolStripMenuItem,
            this.restoreMyConfigurationToolStripMenuItem});
            this.helpToolStripMenuItem.ForeColor = System.Drawing.Color.White;
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(49, 32);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutHL7SenderToolStripMenuItem
            // 
            this.aboutHL7SenderToolStripMenuItem.AutoSize = false;
            this.aboutHL7SenderToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.aboutHL7SenderToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.aboutHL7SenderToolStripMenuItem.Name = "aboutHL7SenderToolStripMenuItem";
            this.aboutHL7SenderToolStripMenuItem.Size = new System.Drawing.Size(190, 26);
            this.aboutHL7SenderToolStripMenuItem.Text = "About ObtaTor Sender";
            this.aboutHL7SenderToolStripMenuItem.Click += new System.EventHandler(this.aboutHL7SenderToolStripMenuItem_Click);
            // 
            // userManualToolStripMenuItem
            // 
            this.userManualToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.userManualToolStripMenuItem.Name = "userManualToolStripMenuItem";
            this.userManualToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.userManualToolStripMenuItem.Text = "User manual";
            this.userManualToolStripMenuItem.Click += new System.EventHandler(this.userManualToolStripMenuItem_Click);
            // 
            // supportPortalToolStripMenuItem
            // 
            this.supportPortalToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.supportPortalToolStripMenuItem.Name = "supportPortalToolStripMenuItem";
            this.supportPortalToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.supportPortalToolStripMenuItem.Text = "Support portal";
            this.supportPortalToolStripMenuItem.Click += new System.EventHandler(this.supportPortalToolStripMenuItem_Click);
            // 
            // saveMyConfigurationToolStripMenuItem
            // 
            this.saveMyConfigurationToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.saveMyConfigurationToolStripMenuItem.Name = "saveMyConfigurationToolStripMenuItem";
            this.saveMyConfigurationToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.saveMyConfigurationToolStripMenuItem.Text = "Save my configuration";
            this.saveMyConfigurationToolStripMenuItem.Click += new System.EventHandler(this.saveMyConfigurationToolStripMenuItem_Click);
            // 
            // restoreMyConfigurationToolStripMenuItem
            // 
            this.restoreMyConfigurationToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.restoreMyConfigurationToolStripMenuItem.Name = "restoreMyConfigurationToolStripMenuItem";
            this.restoreMyConfigurationToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.restoreMyConfigurationToolStripMenuItem.Text = "Restore my configuration";
            this.restoreMyConfigurationToolStripMenuItem.Click += new System.EventHandler(this.restoreMyConfigurationToolStripMenuItem_Click);
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label2.Location = new System.Drawing.Point(9, 280);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(83, 15);
            this.label2.TabIndex = 3;
            this.label2.Text = "Configuration";
            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label3.Location = new System.Drawing.Point(9, 302);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(127, 14);
            this.label3.TabIndex = 4;
            this.label3.Text = "This application name";
            // 
            // txtThisApplicationName
            // 
            this.txtThisApplicationName.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtThisApplicationName.Location = new System.Drawing.Point(9, 320);
            this.txtThisApplicationName.Margin = new System.Windows.Forms.Padding(2);
            this.txtThisApplicationName.Name = "txtThisApplicationName";
            this.txtThisApplicationName.Size = new System.Drawing.Size(150, 20);
            this.txtThisApplicationName.TabIndex = 2;
            this.txtThisApplicationName.Text = "HL7";
            // 
            // txtThisApplicationFacility
            // 
            this.txtThisApplicationFacility.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtThisApplicationFacility.Location = new System.Drawing.Point(9, 371);
            this.txtThisApplicationFacility.Margin = new System.Windows.Forms.Padding(2);
            this.txtThisApplicationFacility.Name = "txtThisApplicationFacility";
            this.txtThisApplicationFacility.Size = new System.Drawing.Size(150, 20);
            this.txtThisApplicationFacility.TabIndex = 3;
            this.txtThisApplicationFacility.Text = "FAC";
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label4.Location = new System.Drawing.Point(9, 354);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(131, 14);
            this.label4.TabIndex = 6;
            this.label4.Text = "This application facility";
            // 
            // txtRemoteApplicationName
            // 
            this.txtRemoteApplicationName.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtRemoteApplicationName.Location = new System.Drawing.Point(204, 320);
            this.txtRemoteApplicationName.Margin = new System.Windows.Forms.Padding(2);
            this.txtRemoteApplicationName.Name = "txtRemoteApplicationName";
            this.txtRemoteApplicationName.Size = new System.Drawing.Size(150, 20);
            this.txtRemoteApplicationName.TabIndex = 6;
            this.txtRemoteApplicationName.Text = "Remote application";
            // 
            // label5
            // 
            this.label5.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label5.Location = new System.Drawing.Point(204, 302);
            this.label5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(146, 14);
            this.label5.TabIndex = 8;
            this.label5.Text = "Remote application name";
            // 
            // txtRemoteApplicationFacility
            // 
            this.txtRemoteApplicationFacility.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtRemoteApplicationFacility.Location = new System.Drawing.Point(204, 371);
            this.txtRemoteApplicationFacility.Margin = new System.Windows.Forms.Padding(2);
            this.txtRemoteApplicationFacility.Name = "txtRemoteApplicationFacility";
            this.txtRemoteApplicationFacility.Size = new System.Drawing.Size(150, 20);
            this.txtRemoteApplicationFacility.TabIndex = 7;
            this.txtRemoteApplicationFacility.Text = "Test";
            // 
            // label6
            // 
            this.label6.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label6.Location = new System.Drawing.Point(204, 353);
            this.label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(150, 14);
            this.label6.TabIndex = 10;
            this.label6.Text = "Remote application facility";
            // 
            // txtRemoteApplicationHostName
            // 
            this.txtRemoteApplicationHostName.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtRemoteApplicationHostName.Location = new System.Drawing.Point(204, 417);
            this.txtRemoteApplicationHostName.Margin = new System.Windows.Forms.Padding(2);
            this.txtRemoteApplicationHostName.Name = "txtRemoteApplicationHostName";
            this.txtRemoteApplicationHostName.Size = new System.Drawing.Size(150, 20);
            this.txtRemoteApplicationHostName.TabIndex = 8;
            this.txtRemoteApplicationHostName.Text = "localhost";
            this.toolTips.SetToolTip(this.txtRemoteApplicationHostName, "IP address or host name of the application that should receive the message");
            // 
            // label7
            // 
            this.label7.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label7.Location = new System.Drawing.Point(204, 400);
            this.label7.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(174, 14);
            this.label7.TabIndex = 12;
            this.label7.Text = "Remote application host name";
            // 
            // txtSendConnectionTimeout
            // 
            this.txtSendConnectionTimeout.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtSendConnectionTimeout.Location = new System.Drawing.Point(550, 465);
            this.txtSendConnectionTimeout.Margin = new System.Windows.Forms.Padding(2);
            this.txtSendConnectionTimeout.Name = "txtSendConnectionTimeout";
            this.txtSendConnectionTimeout.Size = new System.Drawing.Size(70, 20);
            this.txtSendConnectionTimeout.TabIndex = 17;
            this.txtSendConnectionTimeout.Text = "120000";
            this.toolTips.SetToolTip(this.txtSendConnectionTimeout, "Sending connection timeot in milliseconds");
            // 
            // label8
            // 
            this.label8.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label8.Location = new System.Drawing.Point(548, 450);
            this.label8.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(35, 14);
            this.label8.TabIndex = 22;
            this.label8.Text = "Send";
            // 
            // label9
            // 
            this.label9.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(418, 468);
            this.label9.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(69, 14);
            this.label9.TabIndex = 20;
            this.label9.Text = "Wait for ACK";
            // 
            // txtMLPEnvelopeSuffix
            // 
            this.txtMLPEnvelopeSuffix.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtMLPEnvelopeSuffix.Location = new System.Drawing.Point(398, 371);
            this.txtMLPEnvelopeSuffix.Margin = new System.Windows.Forms.Padding(2);
            this.txtMLPEnvelopeSuffix.Name = "txtMLPEnvelopeSuffix";
            this.txtMLPEnvelopeSuffix.Size = new System.Drawing.Size(98, 20);
            this.txtMLPEnvelopeSuffix.TabIndex = 11;
            this.txtMLPEnvelopeSuffix.Text = "0x1C 0xD";
            this.toolTips.SetToolTip(this.txtMLPEnvelopeSuffix, "The suffix characters that are added after the message \r\nwhen sent through the network. Use hex notation - 0xNN.");
            // 
            // label10
            // 
            this.label10.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label10.AutoSize = true;
            this.label10.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label10.Location = new System.Drawing.Point(398, 354);
            this.label10.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(118, 14);
            this.label10.TabIndex = 18;
            this.label10.Text = "MLP Envelope suffix";
            // 
            // txtMLPEnvelopePrefix
            // 
            this.txtMLPEnvelopePrefix.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtMLPEnvelopePrefix.Location = new System.Drawing.Point(398, 320);
            this.txtMLPEnvelopePrefix.Margin = new System.Windows.Forms.Padding(2);
            this.txtMLPEnvelopePrefix.Name = "txtMLPEnvelopePrefix";
            this.txtMLPEnvelopePrefix.Size = new System.Drawing.Size(98, 20);
            this.txtMLPEnvelopePrefix.TabIndex = 10;
            this.txtMLPEnvelopePrefix.Text = "0xB";
            this.toolTips.SetToolTip(this.txtMLPEnvelopePrefix, "The prefix characters that preceding the message \r\nwhen sent through the network. Use hex notation - 0xNN.");
            // 
            // label11
            // 
            this.label11.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label11.AutoSize = true;
            this.label11.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label11.Location = new System.Drawing.Point(398, 302);
            this.label11.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(119, 14);
            this.label11.TabIndex = 16;
            this.label11.Text = "MLP Envelope prefix";
            // 
            // txtRemoteApplicationPort
            // 
            this.txtRemoteApplicationPort.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtRemoteApplicationPort.Location = new System.Drawing.Point(204, 465);
            this.txtRemoteApplicationPort.Margin = new System.Windows.Forms.Padding(2);
            this.txtRemoteApplicationPort.Name = "txtRemoteApplicationPort";
            this.txtRemoteApplicationPort.Size = new System.Drawing.Size(150, 20);
            this.txtRemoteApplicationPort.TabIndex = 9;
            this.txtRemoteApplicationPort.Text = "2575";
            this.toolTips.SetToolTip(this.txtRemoteApplicationPort, "Network port number of the application that should receive the message");
            // 
            // label12
            // 
            this.label12.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label12.AutoSize = true;
            this.label12.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label12.Location = new System.Drawing.Point(204, 448);
            this.label12.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(138, 14);
            this.label12.TabIndex = 14;
            this.label12.Text = "Remote application port";
            // 
            // chbWaitForACK
            // 
            this.chbWaitForACK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.chbWaitForACK.AutoSize = true;
            this.chbWaitForACK.Location = new System.Drawing.Point(400, 468);
            this.chbWaitForACK.Margin = new System.Windows.Forms.Padding(2);
            this.chbWaitForACK.Name = "chbWaitForACK";
            this.chbWaitForACK.Size = new System.Drawing.Size(15, 14);
            this.chbWaitForACK.TabIndex = 13;
            this.toolTips.SetToolTip(this.chbWaitForACK, "Uncheck if the remote application does not send ACK responses");
            this.chbWaitForACK.UseVisualStyleBackColor = true;
            // 
            // ofd
            // 
            this.ofd.Filter = "HL7 files (*.hl7)|*.hl7|Text files (*.txt)|*.txt|HL7 V2.XML files (*.xml)|*.xml|All files (*.*)|*.*";
            // 
            // label13
            // 
            this.label13.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label13.AutoSize = true;
            this.label13.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label13.Location = new System.Drawing.Point(9, 400);
            this.label13.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(186, 14);
            this.label13.TabIndex = 25;
            this.label13.Text = "Message configuratuion version";
            // 
            // label14
            // 
            this.label14.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label14.AutoSize = true;
            this.label14.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label14.ForeColor = System.Drawing.Color.Black;
            this.label14.Location = new System.Drawing.Point(547, 432);
            this.label14.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(161, 14);
            this.label14.TabIndex = 27;
            this.label14.Text = "Connection timeout (msec.)";
            // 
            // txtReceiveConnectionTimeout
            // 
            this.txtReceiveConnectionTimeout.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtReceiveConnectionTimeout.Location = new System.Drawing.Point(632, 465);
            this.txtReceiveConnectionTimeout.Margin = new System.Windows.Forms.Padding(2);
            this.txtReceiveConnectionTimeout.Name = "txtReceiveConnectionTimeout";
            this.txtReceiveConnectionTimeout.Size = new System.Drawing.Size(70, 20);
            this.txtReceiveConnectionTimeout.TabIndex = 18;
            this.txtReceiveConnectionTimeout.Text = "120000";
            this.toolTips.SetToolTip(this.txtReceiveConnectionTimeout, "Receiving connection timeot in milliseconds");
            // 
            // label17
            // 
            this.label17.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label17.AutoSize = true;
            this.label17.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label17.Location = new System.Drawing.Point(631, 450);
            this.label17.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(50, 14);
            this.label17.TabIndex = 29;
            this.label17.Text = "Receive";
            // 
            // sfd
            // 
            this.sfd.Filter = "HL7 files (*.hl7)|*.hl7|XML files (*.xml)|*.xml";
            // 
            // toolTips
            // 
            this.toolTips.AutomaticDelay = 250;
            // 
            // cbMessageConfiguratuionVersions
            // 
            this.cbMessageConfiguratuionVersions.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.cbMessageConfiguratuionVersions.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cbMessageConfiguratuionVersions.DropDownHeight = 200;
            this.cbMessageConfiguratuionVersions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMessageConfiguratuionVersions.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbMessageConfiguratuionVersions.ForeColor = System.Drawing.Color.White;
            this.cbMessageConfiguratuionVersions.FormattingEnabled = true;
            this.cbMessageConfiguratuionVersions.GetItemValuesHandler = null;
            this.cbMessageConfiguratuionVersions.IntegralHeight = false;
            this.cbMessageConfiguratuionVersions.Location = new System.Drawing.Point(9, 416);
            this.cbMessageConfiguratuionVersions.Margin = new System.Windows.Forms.Padding(2);
            this.cbMessageConfiguratuionVersions.Name = "cbMessageConfiguratuionVersions";
            this.cbMessageConfiguratuionVersions.Size = new System.Drawing.Size(150, 21);
            this.cbMessageConfiguratuionVersions.TabIndex = 4;
            this.toolTips.SetToolTip(this.cbMessageConfiguratuionVersions, resources.GetString("cbMessageConfiguratuionVersions.ToolTip"));
            this.cbMessageConfiguratuionVersions.SelectedValueChanged += new System.EventHandler(this.cbMessageConfiguratuionVersions_SelectedValueChanged);
            // 
            // chbConnOpened
            // 
            this.chbConnOpened.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.chbConnOpened.AutoSize = true;
            this.chbConnOpened.Location = new System.Drawing.Point(551, 404);
            this.chbConnOpened.Margin = new System.Windows.Forms.Padding(2);
            this.chbConnOpened.Name = "chbConnOpened";
            this.chbConnOpened.Size = new System.Drawing.Size(15, 14);
            this.chbConnOpened.TabIndex = 16;
            this.toolTips.SetToolTip(this.chbConnOpened, "Uncheck if each send have to open new client connection");
            this.chbConnOpened.UseVisualStyleBackColor = true;
            // 
            // txtLog
            // 
            this.txtLog.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txtLog.BackColor = System.Drawing.Color.White;
            this.txtLog.Location = new System.Drawing.Point(12, 540);
            this.txtLog.Margin = new System.Windows.Forms.Padding(2);
            this.txtLog.MaxLength = 0;
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(693, 75);
            this.txtLog.TabIndex = 37;
            this.toolTips.SetToolTip(this.txtLog, "Information about all received HL7 messages. Can be saved to file.");
            // 
            // txtSegmentSeparator
            // 
            this.txtSegmentSeparator.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtSegmentSeparator.Location = new System.Drawing.Point(10, 462);
            this.txtSegmentSeparator.Margin = new System.Windows.Forms.Padding(2);
            this.txtSegmentSeparator.Name = "txtSegmentSeparator";
            this.txtSegmentSeparator.Size = new System.Drawing.Size(149, 20);
            this.txtSegmentSeparator.TabIndex = 5;
            this.txtSegmentSeparator.Text = "0xD";
            this.toolTips.SetToolTip(this.txtSegmentSeparator, "The prefix characters that preceding the message \r\nwhen sent through the network. Use hex notation - 0xNN.");
            // 
            // chbUTF8
            // 
            this.chbUTF8.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.chbUTF8.AutoSize = true;
            this.chbUTF8.Location = new System.Drawing.Point(400, 447);
            this.chbUTF8.Margin = new System.Windows.Forms.Padding(2);
            this.chbUTF8.Name = "chbUTF8";
            this.chbUTF8.Size = new System.Drawing.Size(15, 14);
            this.chbUTF8.TabIndex = 167;
            this.toolTips.SetToolTip(this.chbUTF8, "Check if HL7 messages are encoded as UTF-8");
            this.chbUTF8.UseVisualStyleBackColor = true;
            this.chbUTF8.CheckedChanged += new System.EventHandler(this.chbUTF8_CheckedChanged);
            // 
            // cbServerCertificateName
            // 
            this.cbServerCertificateName.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.cbServerCertificateName.DropDownHeight = 200;
            this.cbServerCertificateName.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbServerCertificateName.ForeColor = System.Drawing.Color.Black;
            this.cbServerCertificateName.FormattingEnabled = true;
            this.cbServerCertificateName.IntegralHeight = false;
            this.cbServerCertificateName.Location = new System.Drawing.Point(461, 506);
            this.cbServerCertificateName.Margin = new System.Windows.Forms.Padding(2);
            this.cbServerCertificateName.Name = "cbServerCertificateName";
            this.cbServerCertificateName.Size = new System.Drawing.Size(168, 22);
            this.cbServerCertificateName.TabIndex = 181;
            this.toolTips.SetToolTip(this.cbServerCertificateName, "Select certificate from LocalMachine->Personal store");
            this.cbServerCertificateName.Visible = false;
            // 
            // chbUseTLS
            // 
            this.chbUseTLS.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.chbUseTLS.AutoSize = true;
            this.chbUseTLS.Location = new System.Drawing.Point(11, 500);
            this.chbUseTLS.Margin = new System.Windows.Forms.Padding(2);
            this.chbUseTLS.Name = "chbUseTLS";
            this.chbUseTLS.Size = new System.Drawing.Size(15, 14);
            this.chbUseTLS.TabIndex = 180;
            this.toolTips.SetToolTip(this.chbUseTLS, "Check if you want to send message using secured connection\r\n");
            this.chbUseTLS.UseVisualStyleBackColor = true;
            // 
            // tmr
            // 
            this.tmr.Tick += new System.EventHandler(this.tmr_Tick);
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(566, 404);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(132, 14);
            this.label1.TabIndex = 34;
            this.label1.Text = "Leave connection opened";
            // 
            // label18
            // 
            this.label18.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label18.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label18.Location = new System.Drawing.Point(10, 523);
            this.label18.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(43, 23);
            this.label18.TabIndex = 36;
            this.label18.Text = "Log";
            // 
            // buttonCloseConn
            // 
            this.buttonCloseConn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.buttonCloseConn.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
            this.buttonCloseConn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.buttonCloseConn.FlatAppearance.BorderSize = 0;
            this.buttonCloseConn.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(196, 196, 196);
            this.buttonCloseConn.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(204, 204, 204);
            this.buttonCloseConn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCloseConn.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.buttonCloseConn.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.buttonCloseConn.Image = ((System.Drawing.Image)(resources.GetObject("buttonCloseConn.Image")));
            this.buttonCloseConn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonCloseConn.Location = new System.Drawing.Point(553, 359);
            this.buttonCloseConn.Name = "buttonCloseConn";
            this.buttonCloseConn.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            this.buttonCloseConn.Size = new System.Drawing.Size(143, 25);
            this.buttonCloseConn.TabIndex = 15;
            this.buttonCloseConn.Text = " Close Connection";
            this.buttonCloseConn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonCloseConn.UseVisualStyleBackColor = false;
            this.buttonCloseConn.Click += new System.EventHandler(this.buttonCloseConn_Click);
            // 
            // buttonOpenConn
            // 
            this.buttonOpenConn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.buttonOpenConn.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
            this.buttonOpenConn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.buttonOpenConn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.buttonOpenConn.FlatAppearance.BorderSize = 0;
            this.buttonOpenConn.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(196, 196, 196);
            this.buttonOpenConn.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(204, 204, 204);
            this.buttonOpenConn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonOpenConn.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.buttonOpenConn.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.buttonOpenConn.Image = ((System.Drawing.Image)(resources.GetObject("buttonOpenConn.Image")));
            this.buttonOpenConn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonOpenConn.Location = new System.Drawing.Point(553, 322);
            this.buttonOpenConn.Name = "buttonOpenConn";
            this.buttonOpenConn.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.buttonOpenConn.Size = new System.Drawing.Size(143, 25);
            this.buttonOpenConn.TabIndex = 14;
            this.buttonOpenConn.Text = "  Open Connection";
            this.buttonOpenConn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonOpenConn.UseVisualStyleBackColor = false;
            this.buttonOpenConn.Click += new System.EventHandler(this.buttonOpenConn_Click);
            // 
            // txtMaxMessageLength
            // 
            this.txtMaxMessageLength.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtMaxMessageLength.Location = new System.Drawing.Point(398, 416);
            this.txtMaxMessageLength.Margin = new System.Windows.Forms.Padding(2);
            this.txtMaxMessageLength.Name = "txtMaxMessageLength";
            this.txtMaxMessageLength.Size = new System.Drawing.Size(98, 20);
            this.txtMaxMessageLength.TabIndex = 12;
            this.txtMaxMessageLength.Text = "16384";
            // 
            // label47
            // 
            this.label47.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label47.AutoSize = true;
            this.label47.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label47.Location = new System.Drawing.Point(395, 400);
            this.label47.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label47.Name = "label47";
            this.label47.Size = new System.Drawing.Size(125, 14);
            this.label47.TabIndex = 160;
            this.label47.Text = "Max. message length";
            // 
            // sfdAsV2
            // 
            this.sfdAsV2.Filter = "HL7 V2.XML files (*.xml)|*.xml";
            // 
            // label19
            // 
            this.label19.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label19.AutoSize = true;
            this.label19.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label19.Location = new System.Drawing.Point(9, 447);
            this.label19.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(114, 14);
            this.label19.TabIndex = 161;
            this.label19.Text = "Segment separator";
            // 
            // messageEditor
            // 
            this.messageEditor.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.messageEditor.BackColor = System.Drawing.Color.White;
            this.messageEditor.ClearRulesParent = null;
            this.messageEditor.Edited = false;
            this.messageEditor.LoadRulesForEventTypeParent = null;
            this.messageEditor.Location = new System.Drawing.Point(0, 47);
            this.messageEditor.Margin = new System.Windows.Forms.Padding(0);
            this.messageEditor.Name = "messageEditor";
            this.messageEditor.Size = new System.Drawing.Size(714, 230);
            this.messageEditor.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 36);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(714, 11);
            this.panel1.TabIndex = 164;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Black;
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 10);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(714, 1);
            this.panel2.TabIndex = 0;
            // 
            // sfdZip
            // 
            this.sfdZip.Filter = "ZIP files (*.zip)|*.zip";
            // 
            // ofdZip
            // 
            this.ofdZip.Filter = "Zip files (*.zip)|*.zip";
            this.ofdZip.Title = "Select configuration ZIP file";
            // 
            // label15
            // 
            this.label15.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(418, 447);
            this.label15.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(83, 14);
            this.label15.TabIndex = 168;
            this.label15.Text = "UTF-8 encoding";
            // 
            // label16
            // 
            this.label16.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label16.AutoSize = true;
            this.label16.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label16.Location = new System.Drawing.Point(410, 493);
            this.label16.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(138, 14);
            this.label16.TabIndex = 183;
            this.label16.Text = "HL7 Kit Certificate Name";
            // 
            // label20
            // 
            this.label20.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(27, 500);
            this.label20.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(119, 14);
            this.label20.TabIndex = 182;
            this.label20.Text = "Use TLS1.2 connection";
            // 
            // gbCertStore
            // 
            this.gbCertStore.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.gbCertStore.Controls.Add(this.rbCurrentUser);
            this.gbCertStore.Controls.Add(this.rbLocalMachine);
            this.gbCertStore.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.gbCertStore.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.gbCertStore.ForeColor = System.Drawing.Color.Red;
            this.gbCertStore.Location = new System.Drawing.Point(204, 495);
            this.gbCertStore.Name = "gbCertStore";
            this.gbCertStore.Size = new System.Drawing.Size(194, 32);
            this.gbCertStore.TabIndex = 184;
            this.gbCertStore.TabStop = false;
            this.gbCertStore.Text = "Windows Certificates store";
            // 
            // rbCurrentUser
            // 
            this.rbCurrentUser.AutoSize = true;
            this.rbCurrentUser.BackColor = System.Drawing.Color.Transparent;
            this.rbCurrentUser.ForeColor = System.Drawing.Color.Black;
            this.rbCurrentUser.Location = new System.Drawing.Point(109, 14);
            this.rbCurrentUser.Name = "rbCurrentUser";
            this.rbCurrentUser.Size = new System.Drawing.Size(87, 18);
            this.rbCurrentUser.TabIndex = 1;
            this.rbCurrentUser.Tag = "1";
            this.rbCurrentUser.Text = "Current User";
            this.rbCurrentUser.UseVisualStyleBackColor = false;
            this.rbCurrentUser.Click += new System.EventHandler(this.rbCurrentUser_Click);
            // 
            // rbLocalMachine
            // 
            this.rbLocalMachine.AutoSize = true;
            this.rbLocalMachine.BackColor = System.Drawing.Color.Transparent;
            this.rbLocalMachine.Checked = true;
            this.rbLocalMachine.ForeColor = System.Drawing.Color.Black;
            this.rbLocalMachine.Location = new System.Drawing.Point(7, 14);
            this.rbLocalMachine.Name = "rbLocalMachine";
            this.rbLocalMachine.Size = new System.Drawing.Size(94, 18);
            this.rbLocalMachine.TabIndex = 0;
            this.rbLocalMachine.TabStop = true;
            this.rbLocalMachine.Tag = "2";
            this.rbLocalMachine.Text = "Local Machine";
            this.rbLocalMachine.UseVisualStyleBackColor = false;
            this.rbLocalMachine.Click += new System.EventHandler(this.rbLocalMachine_Click);
            // 
            // txtClientCertificate
            // 
            this.txtClientCertificate.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtClientCertificate.Location = new System.Drawing.Point(411, 507);
            this.txtClientCertificate.Margin = new System.Windows.Forms.Padding(2);
            this.txtClientCertificate.Name = "txtClientCertificate";
            this.txtClientCertificate.ReadOnly = true;
            this.txtClientCertificate.Size = new System.Drawing.Size(250, 20);
            this.txtClientCertificate.TabIndex = 185;
            // 
            // selectCert
            // 
            this.selectCert.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.selectCert.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
            this.selectCert.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.selectCert.Cursor = System.Windows.Forms.Cursors.Hand;
            this.selectCert.FlatAppearance.BorderSize = 0;
            this.selectCert.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(196, 196, 196);
            this.selectCert.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(204, 204, 204);
            this.selectCert.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.selectCert.Font = new System.Drawing.Font("Arial", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.selectCert.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.selectCert.Image = ((System.Drawing.Image)(resources.GetObject("selectCert.Image")));
            this.selectCert.Location = new System.Drawing.Point(680, 506);
            this.selectCert.Margin = new System.Windows.Forms.Padding(0);
            this.selectCert.Name = "selectCert";
            this.selectCert.Size = new System.Drawing.Size(22, 22);
            this.selectCert.TabIndex = 192;
            this.selectCert.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.selectCert.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTips.SetToolTip(this.selectCert, "Select certificate from Windows certificate store");
            this.selectCert.UseVisualStyleBackColor = false;
            this.selectCert.Click += new System.EventHandler(this.selectCert_Click);
            // 
            // btnClearCert
            // 
            this.btnClearCert.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnClearCert.BackColor = System.Drawing.Color.White;
            this.btnClearCert.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btnClearCert.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnClearCert.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnClearCert.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(196, 196, 196);
            this.btnClearCert.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(204, 204, 204);
            this.btnClearCert.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnClearCert.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnClearCert.ForeColor = System.Drawing.Color.Black;
            this.btnClearCert.Location = new System.Drawing.Point(659, 506);
            this.btnClearCert.Margin = new System.Windows.Forms.Padding(0);
            this.btnClearCert.Name = "btnClearCert";
            this.btnClearCert.Size = new System.Drawing.Size(22, 22);
            this.btnClearCert.TabIndex = 196;
            this.btnClearCert.Text = "X";
            this.btnClearCert.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
            this.toolTips.SetToolTip(this.btnClearCert, "Clear certificate name");
            this.btnClearCert.UseVisualStyleBackColor = false;
            this.btnClearCert.Click += new System.EventHandler(this.btnClearCert_Click);
            // 
            // MainForm
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(236, 236, 236);
            this.ClientSize = new System.Drawing.Size(714, 617);
            this.Controls.Add(this.btnClearCert);
            this.Controls.Add(this.selectCert);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.txtClientCertificate);
            this.Controls.Add(this.gbCertStore);
            this.Controls.Add(this.cbServerCertificateName);
            this.Controls.Add(this.chbUseTLS);
            this.Controls.Add(this.label20);
            this.Controls.Add(this.chbUTF8);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.messageEditor);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.txtSegmentSeparator);
            this.Controls.Add(this.label19);
            this.Controls.Add(this.txtMaxMessageLength);
            this.Controls.Add(this.label47);
            this.Controls.Add(this.buttonOpenConn);
            this.Controls.Add(this.buttonCloseConn);
            this.Controls.Add(this.txtLog);
            this.Controls.Add(this.label18);
            this.Controls.Add(this.chbConnOpened);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbMessageConfiguratuionVersions);
            this.Controls.Add(this.txtReceiveConnectionTimeout);
            this.Controls.Add(this.label17);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.chbWaitForACK);
            this.Controls.Add(this.txtSendConnectionTimeout);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.txtMLPEnvelopeSuffix);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.txtMLPEnvelopePrefix);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.txtRemoteApplicationPort);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.txtRemoteApplicationHostName);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtRemoteApplicationFacility);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txtRemoteApplicationName);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txtThisApplicationFacility);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtThisApplicationName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.msMain);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ForeColor = System.Drawing.Color.Black;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.msMain;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MinimumSize = new System.Drawing.Size(730, 650);
            this.Name = "MainForm";
            this.Text = "ObtaTor Sender";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.messageEditor_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.messageEditor_DragEnter);
            this.msMain.ResumeLayout(false);
            this.msMain.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.gbCertStore.ResumeLayout(false);
            this.gbCertStore.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private CommonControls.HL7MainMenu msMain;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openHL7FileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToHL7FileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sendMessageToolStripMenuItem;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtThisApplicationName;
        private System.Windows.Forms.TextBox txtThisApplicationFacility;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtRemoteApplicationName;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtRemoteApplicationFacility;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtRemoteApplicationHostName;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtSendConnectionTimeout;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox txtMLPEnvelopeSuffix;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox txtMLPEnvelopePrefix;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox txtRemoteApplicationPort;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.CheckBox chbWaitForACK;
        private System.Windows.Forms.OpenFileDialog ofd;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox txtReceiveConnectionTimeout;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.SaveFileDialog sfd;
        private System.Windows.Forms.ToolTip toolTips;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutHL7SenderToolStripMenuItem;
        private CommonControls.HL7ComboBox cbMessageConfiguratuionVersions;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.Timer tmr;
        private System.Windows.Forms.ToolStripMenuItem NewMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cPOERISSimulatorToolStripMenuItem;
        private System.Windows.Forms.CheckBox chbConnOpened;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox txtLog;
        private CommonControls.HL7IconButton buttonCloseConn;
        private CommonControls.HL7IconButton buttonOpenConn;
        private System.Windows.Forms.TextBox txtMaxMessageLength;
        private System.Windows.Forms.Label label47;
        private System.Windows.Forms.ToolStripMenuItem saveAsHL7V2XMLToolStripMenuItem;
        private System.Windows.Forms.SaveFileDialog sfdAsV2;
        private System.Windows.Forms.ToolStripMenuItem sendAsHL7V2XMLToolStripMenuItem;
        private System.Windows.Forms.TextBox txtSegmentSeparator;
        private System.Windows.Forms.Label label19;
        private CommonControls.MessageView messageEditor;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ToolStripMenuItem saveMyConfigurationToolStripMenuItem;
        private System.Windows.Forms.FolderBrowserDialog fbd;
        private System.Windows.Forms.ToolStripMenuItem userManualToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem supportPortalToolStripMenuItem;
        private System.Windows.Forms.SaveFileDialog sfdZip;
        private System.Windows.Forms.ToolStripMenuItem restoreMyConfigurationToolStripMenuItem;
        private System.Windows.Forms.OpenFileDialog ofdZip;
        private System.Windows.Forms.CheckBox chbUTF8;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.ComboBox cbServerCertificateName;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.CheckBox chbUseTLS;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.GroupBox gbCertStore;
        private System.Windows.Forms.RadioButton rbCurrentUser;
        private System.Windows.Forms.RadioButton rbLocalMachine;
        private System.Windows.Forms.TextBox txtClientCertificate;
        private CommonControls.HL7IconButton selectCert;
        private CommonControls.HL7IconButton btnClearCert;
    }
}
