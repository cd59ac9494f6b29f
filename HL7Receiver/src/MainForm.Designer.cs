namespace HL7Receiver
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
            this.grpListener = new System.Windows.Forms.GroupBox();
            this.lblListenerPort = new System.Windows.Forms.Label();
            this.txtListenerPort = new System.Windows.Forms.TextBox();
            this.lblMLPEnvelopePrefix = new System.Windows.Forms.Label();
            this.txtMLPEnvelopePrefix = new System.Windows.Forms.TextBox();
            this.lblMLPEnvelopeSuffix = new System.Windows.Forms.Label();
            this.txtMLPEnvelopeSuffix = new System.Windows.Forms.TextBox();
            this.lblSegmentSeparator = new System.Windows.Forms.Label();
            this.txtSegmentSeparator = new System.Windows.Forms.TextBox();
            this.lblMaxMessageLength = new System.Windows.Forms.Label();
            this.txtMaxMessageLength = new System.Windows.Forms.TextBox();
            this.lblMessageVersion = new System.Windows.Forms.Label();
            this.cbMessageConfiguratuionVersions = new System.Windows.Forms.ComboBox();
            this.chbUTF8 = new System.Windows.Forms.CheckBox();
            this.chbUseTLS = new System.Windows.Forms.CheckBox();
            this.lblServerCertificate = new System.Windows.Forms.Label();
            this.txtServerCertificate = new System.Windows.Forms.TextBox();
            this.lblCertificatesStore = new System.Windows.Forms.Label();
            this.cbCertificatesStore = new System.Windows.Forms.ComboBox();
            this.grpProcessing = new System.Windows.Forms.GroupBox();
            this.chbSaveMessages = new System.Windows.Forms.CheckBox();
            this.txtPathToSaveFiles = new System.Windows.Forms.TextBox();
            this.chbSaveAsHL7 = new System.Windows.Forms.CheckBox();
            this.chbSaveAsXml = new System.Windows.Forms.CheckBox();
            this.chbSaveAsXmlV2 = new System.Windows.Forms.CheckBox();
            this.chbRunExe = new System.Windows.Forms.CheckBox();
            this.txtExePath = new System.Windows.Forms.TextBox();
            this.lblExeParameter = new System.Windows.Forms.Label();
            this.rbHL7Param = new System.Windows.Forms.RadioButton();
            this.rbXmlParam = new System.Windows.Forms.RadioButton();
            this.rbXmlV2Param = new System.Windows.Forms.RadioButton();
            this.chbAltResp = new System.Windows.Forms.CheckBox();
            this.txtAltResp = new System.Windows.Forms.TextBox();
            this.lblAltResp = new System.Windows.Forms.Label();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.lblExpirationDays = new System.Windows.Forms.Label();
            this.btnRegister = new System.Windows.Forms.Button();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.grpListener.SuspendLayout();
            this.grpProcessing.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpListener
            // 
            this.grpListener.Controls.Add(this.lblListenerPort);
            this.grpListener.Controls.Add(this.txtListenerPort);
            this.grpListener.Controls.Add(this.lblMLPEnvelopePrefix);
            this.grpListener.Controls.Add(this.txtMLPEnvelopePrefix);
            this.grpListener.Controls.Add(this.lblMLPEnvelopeSuffix);
            this.grpListener.Controls.Add(this.txtMLPEnvelopeSuffix);
            this.grpListener.Controls.Add(this.lblSegmentSeparator);
            this.grpListener.Controls.Add(this.txtSegmentSeparator);
            this.grpListener.Controls.Add(this.lblMaxMessageLength);
            this.grpListener.Controls.Add(this.txtMaxMessageLength);
            this.grpListener.Controls.Add(this.lblMessageVersion);
            this.grpListener.Controls.Add(this.cbMessageConfiguratuionVersions);
            this.grpListener.Controls.Add(this.chbUTF8);
            this.grpListener.Controls.Add(this.chbUseTLS);
            this.grpListener.Controls.Add(this.lblServerCertificate);
            this.grpListener.Controls.Add(this.txtServerCertificate);
            this.grpListener.Controls.Add(this.lblCertificatesStore);
            this.grpListener.Controls.Add(this.cbCertificatesStore);
            this.grpListener.Location = new System.Drawing.Point(12, 12);
            this.grpListener.Name = "grpListener";
            this.grpListener.Size = new System.Drawing.Size(360, 275);
            this.grpListener.Text = "Listener";
            // 
            // lblListenerPort
            // 
            this.lblListenerPort.Location = new System.Drawing.Point(10, 27);
            this.lblListenerPort.Name = "lblListenerPort";
            this.lblListenerPort.Size = new System.Drawing.Size(138, 17);
            this.lblListenerPort.Text = "Listener port";
            // 
            // txtListenerPort
            // 
            this.txtListenerPort.Location = new System.Drawing.Point(150, 24);
            this.txtListenerPort.Name = "txtListenerPort";
            this.txtListenerPort.Size = new System.Drawing.Size(200, 21);
            // 
            // lblMLPEnvelopePrefix
            // 
            this.lblMLPEnvelopePrefix.Location = new System.Drawing.Point(10, 54);
            this.lblMLPEnvelopePrefix.Name = "lblMLPEnvelopePrefix";
            this.lblMLPEnvelopePrefix.Size = new System.Drawing.Size(138, 17);
            this.lblMLPEnvelopePrefix.Text = "MLLP prefix (hex)";
            // 
            // txtMLPEnvelopePrefix
            // 
            this.txtMLPEnvelopePrefix.Location = new System.Drawing.Point(150, 51);
            this.txtMLPEnvelopePrefix.Name = "txtMLPEnvelopePrefix";
            this.txtMLPEnvelopePrefix.Size = new System.Drawing.Size(200, 21);
            // 
            // lblMLPEnvelopeSuffix
            // 
            this.lblMLPEnvelopeSuffix.Location = new System.Drawing.Point(10, 81);
            this.lblMLPEnvelopeSuffix.Name = "lblMLPEnvelopeSuffix";
            this.lblMLPEnvelopeSuffix.Size = new System.Drawing.Size(138, 17);
            this.lblMLPEnvelopeSuffix.Text = "MLLP suffix (hex)";
            // 
            // txtMLPEnvelopeSuffix
            // 
            this.txtMLPEnvelopeSuffix.Location = new System.Drawing.Point(150, 78);
            this.txtMLPEnvelopeSuffix.Name = "txtMLPEnvelopeSuffix";
            this.txtMLPEnvelopeSuffix.Size = new System.Drawing.Size(200, 21);
            // 
            // lblSegmentSeparator
            // 
            this.lblSegmentSeparator.Location = new System.Drawing.Point(10, 108);
            this.lblSegmentSeparator.Name = "lblSegmentSeparator";
            this.lblSegmentSeparator.Size = new System.Drawing.Size(138, 17);
            this.lblSegmentSeparator.Text = "Segment separator (hex)";
            // 
            // txtSegmentSeparator
            // 
            this.txtSegmentSeparator.Location = new System.Drawing.Point(150, 105);
            this.txtSegmentSeparator.Name = "txtSegmentSeparator";
            this.txtSegmentSeparator.Size = new System.Drawing.Size(200, 21);
            // 
            // lblMaxMessageLength
            // 
            this.lblMaxMessageLength.Location = new System.Drawing.Point(10, 135);
            this.lblMaxMessageLength.Name = "lblMaxMessageLength";
            this.lblMaxMessageLength.Size = new System.Drawing.Size(138, 17);
            this.lblMaxMessageLength.Text = "Max message length";
            // 
            // txtMaxMessageLength
            // 
            this.txtMaxMessageLength.Location = new System.Drawing.Point(150, 132);
            this.txtMaxMessageLength.Name = "txtMaxMessageLength";
            this.txtMaxMessageLength.Size = new System.Drawing.Size(200, 21);
            // 
            // lblMessageVersion
            // 
            this.lblMessageVersion.Location = new System.Drawing.Point(10, 162);
            this.lblMessageVersion.Name = "lblMessageVersion";
            this.lblMessageVersion.Size = new System.Drawing.Size(138, 17);
            this.lblMessageVersion.Text = "Message version";
            // 
            // cbMessageConfiguratuionVersions
            // 
            this.cbMessageConfiguratuionVersions.Location = new System.Drawing.Point(150, 159);
            this.cbMessageConfiguratuionVersions.Name = "cbMessageConfiguratuionVersions";
            this.cbMessageConfiguratuionVersions.Size = new System.Drawing.Size(200, 21);
            this.cbMessageConfiguratuionVersions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // 
            // chbUTF8
            // 
            this.chbUTF8.Location = new System.Drawing.Point(10, 186);
            this.chbUTF8.Name = "chbUTF8";
            this.chbUTF8.Size = new System.Drawing.Size(130, 21);
            this.chbUTF8.Text = "UTF-8";
            // 
            // chbUseTLS
            // 
            this.chbUseTLS.Location = new System.Drawing.Point(150, 186);
            this.chbUseTLS.Name = "chbUseTLS";
            this.chbUseTLS.Size = new System.Drawing.Size(200, 21);
            this.chbUseTLS.Text = "Use TLS 1.2";
            // 
            // lblServerCertificate
            // 
            this.lblServerCertificate.Location = new System.Drawing.Point(10, 216);
            this.lblServerCertificate.Name = "lblServerCertificate";
            this.lblServerCertificate.Size = new System.Drawing.Size(138, 17);
            this.lblServerCertificate.Text = "Certificate thumbprint";
            // 
            // txtServerCertificate
            // 
            this.txtServerCertificate.Location = new System.Drawing.Point(150, 213);
            this.txtServerCertificate.Name = "txtServerCertificate";
            this.txtServerCertificate.Size = new System.Drawing.Size(200, 21);
            // 
            // lblCertificatesStore
            // 
            this.lblCertificatesStore.Location = new System.Drawing.Point(10, 243);
            this.lblCertificatesStore.Name = "lblCertificatesStore";
            this.lblCertificatesStore.Size = new System.Drawing.Size(138, 17);
            this.lblCertificatesStore.Text = "Certificate store";
            // 
            // cbCertificatesStore
            // 
            this.cbCertificatesStore.Location = new System.Drawing.Point(150, 240);
            this.cbCertificatesStore.Name = "cbCertificatesStore";
            this.cbCertificatesStore.Size = new System.Drawing.Size(200, 21);
            this.cbCertificatesStore.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCertificatesStore.Items.AddRange(new object[] { "CurrentUser", "LocalMachine" });
            // 
            // grpProcessing
            // 
            this.grpProcessing.Controls.Add(this.chbSaveMessages);
            this.grpProcessing.Controls.Add(this.txtPathToSaveFiles);
            this.grpProcessing.Controls.Add(this.chbSaveAsHL7);
            this.grpProcessing.Controls.Add(this.chbSaveAsXml);
            this.grpProcessing.Controls.Add(this.chbSaveAsXmlV2);
            this.grpProcessing.Controls.Add(this.chbRunExe);
            this.grpProcessing.Controls.Add(this.txtExePath);
            this.grpProcessing.Controls.Add(this.lblExeParameter);
            this.grpProcessing.Controls.Add(this.rbHL7Param);
            this.grpProcessing.Controls.Add(this.rbXmlParam);
            this.grpProcessing.Controls.Add(this.rbXmlV2Param);
            this.grpProcessing.Controls.Add(this.chbAltResp);
            this.grpProcessing.Controls.Add(this.txtAltResp);
            this.grpProcessing.Controls.Add(this.lblAltResp);
            this.grpProcessing.Location = new System.Drawing.Point(384, 12);
            this.grpProcessing.Name = "grpProcessing";
            this.grpProcessing.Size = new System.Drawing.Size(364, 275);
            this.grpProcessing.Text = "Received messages";
            // 
            // chbSaveMessages
            // 
            this.chbSaveMessages.Location = new System.Drawing.Point(10, 24);
            this.chbSaveMessages.Name = "chbSaveMessages";
            this.chbSaveMessages.Size = new System.Drawing.Size(148, 21);
            this.chbSaveMessages.Text = "Save in folder";
            // 
            // txtPathToSaveFiles
            // 
            this.txtPathToSaveFiles.Location = new System.Drawing.Point(160, 24);
            this.txtPathToSaveFiles.Name = "txtPathToSaveFiles";
            this.txtPathToSaveFiles.Size = new System.Drawing.Size(194, 21);
            // 
            // chbSaveAsHL7
            // 
            this.chbSaveAsHL7.Location = new System.Drawing.Point(160, 51);
            this.chbSaveAsHL7.Name = "chbSaveAsHL7";
            this.chbSaveAsHL7.Size = new System.Drawing.Size(55, 21);
            this.chbSaveAsHL7.Text = "HL7";
            // 
            // chbSaveAsXml
            // 
            this.chbSaveAsXml.Location = new System.Drawing.Point(215, 51);
            this.chbSaveAsXml.Name = "chbSaveAsXml";
            this.chbSaveAsXml.Size = new System.Drawing.Size(55, 21);
            this.chbSaveAsXml.Text = "XML";
            // 
            // chbSaveAsXmlV2
            // 
            this.chbSaveAsXmlV2.Location = new System.Drawing.Point(270, 51);
            this.chbSaveAsXmlV2.Name = "chbSaveAsXmlV2";
            this.chbSaveAsXmlV2.Size = new System.Drawing.Size(90, 21);
            this.chbSaveAsXmlV2.Text = "XML V2";
            // 
            // chbRunExe
            // 
            this.chbRunExe.Location = new System.Drawing.Point(10, 78);
            this.chbRunExe.Name = "chbRunExe";
            this.chbRunExe.Size = new System.Drawing.Size(148, 21);
            this.chbRunExe.Text = "Run executable";
            // 
            // txtExePath
            // 
            this.txtExePath.Location = new System.Drawing.Point(160, 78);
            this.txtExePath.Name = "txtExePath";
            this.txtExePath.Size = new System.Drawing.Size(194, 21);
            // 
            // lblExeParameter
            // 
            this.lblExeParameter.Location = new System.Drawing.Point(10, 108);
            this.lblExeParameter.Name = "lblExeParameter";
            this.lblExeParameter.Size = new System.Drawing.Size(148, 17);
            this.lblExeParameter.Text = "with the saved file";
            // 
            // rbHL7Param
            // 
            this.rbHL7Param.Location = new System.Drawing.Point(160, 105);
            this.rbHL7Param.Name = "rbHL7Param";
            this.rbHL7Param.Size = new System.Drawing.Size(55, 21);
            this.rbHL7Param.Text = "HL7";
            // 
            // rbXmlParam
            // 
            this.rbXmlParam.Location = new System.Drawing.Point(215, 105);
            this.rbXmlParam.Name = "rbXmlParam";
            this.rbXmlParam.Size = new System.Drawing.Size(55, 21);
            this.rbXmlParam.Text = "XML";
            // 
            // rbXmlV2Param
            // 
            this.rbXmlV2Param.Location = new System.Drawing.Point(270, 105);
            this.rbXmlV2Param.Name = "rbXmlV2Param";
            this.rbXmlV2Param.Size = new System.Drawing.Size(90, 21);
            this.rbXmlV2Param.Text = "XML V2";
            // 
            // chbAltResp
            // 
            this.chbAltResp.Location = new System.Drawing.Point(10, 132);
            this.chbAltResp.Name = "chbAltResp";
            this.chbAltResp.Size = new System.Drawing.Size(148, 21);
            this.chbAltResp.Text = "Alternative response";
            // 
            // txtAltResp
            // 
            this.txtAltResp.Location = new System.Drawing.Point(160, 132);
            this.txtAltResp.Name = "txtAltResp";
            this.txtAltResp.Size = new System.Drawing.Size(194, 21);
            // 
            // lblAltResp
            // 
            this.lblAltResp.Location = new System.Drawing.Point(160, 159);
            this.lblAltResp.Name = "lblAltResp";
            this.lblAltResp.Size = new System.Drawing.Size(194, 17);
            this.lblAltResp.Text = "bytes in hex, sent in place of the ACK";
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(12, 297);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(90, 25);
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            this.btnStart.Text = "Start";
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(108, 297);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(90, 25);
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            this.btnStop.Text = "Stop";
            // 
            // lblExpirationDays
            // 
            this.lblExpirationDays.Location = new System.Drawing.Point(210, 302);
            this.lblExpirationDays.Name = "lblExpirationDays";
            this.lblExpirationDays.Size = new System.Drawing.Size(440, 17);
            this.lblExpirationDays.Text = "";
            // 
            // btnRegister
            // 
            this.btnRegister.Location = new System.Drawing.Point(658, 297);
            this.btnRegister.Name = "btnRegister";
            this.btnRegister.Size = new System.Drawing.Size(90, 25);
            this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
            this.btnRegister.Text = "Register";
            // 
            // txtLog
            // 
            this.txtLog.Location = new System.Drawing.Point(12, 330);
            this.txtLog.Name = "txtLog";
            this.txtLog.Size = new System.Drawing.Size(736, 278);
            this.txtLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLog.Multiline = true;
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLog.WordWrap = false;
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(760, 620);
            this.Controls.Add(this.grpListener);
            this.Controls.Add(this.grpProcessing);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.lblExpirationDays);
            this.Controls.Add(this.btnRegister);
            this.Controls.Add(this.txtLog);
            this.MinimumSize = new System.Drawing.Size(776, 480);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ObtaTor Receiver";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.grpListener.ResumeLayout(false);
            this.grpListener.PerformLayout();
            this.grpProcessing.ResumeLayout(false);
            this.grpProcessing.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.GroupBox grpListener;
        private System.Windows.Forms.Label lblListenerPort;
        private System.Windows.Forms.TextBox txtListenerPort;
        private System.Windows.Forms.Label lblMLPEnvelopePrefix;
        private System.Windows.Forms.TextBox txtMLPEnvelopePrefix;
        private System.Windows.Forms.Label lblMLPEnvelopeSuffix;
        private System.Windows.Forms.TextBox txtMLPEnvelopeSuffix;
        private System.Windows.Forms.Label lblSegmentSeparator;
        private System.Windows.Forms.TextBox txtSegmentSeparator;
        private System.Windows.Forms.Label lblMaxMessageLength;
        private System.Windows.Forms.TextBox txtMaxMessageLength;
        private System.Windows.Forms.Label lblMessageVersion;
        private System.Windows.Forms.ComboBox cbMessageConfiguratuionVersions;
        private System.Windows.Forms.CheckBox chbUTF8;
        private System.Windows.Forms.CheckBox chbUseTLS;
        private System.Windows.Forms.Label lblServerCertificate;
        private System.Windows.Forms.TextBox txtServerCertificate;
        private System.Windows.Forms.Label lblCertificatesStore;
        private System.Windows.Forms.ComboBox cbCertificatesStore;
        private System.Windows.Forms.GroupBox grpProcessing;
        private System.Windows.Forms.CheckBox chbSaveMessages;
        private System.Windows.Forms.TextBox txtPathToSaveFiles;
        private System.Windows.Forms.CheckBox chbSaveAsHL7;
        private System.Windows.Forms.CheckBox chbSaveAsXml;
        private System.Windows.Forms.CheckBox chbSaveAsXmlV2;
        private System.Windows.Forms.CheckBox chbRunExe;
        private System.Windows.Forms.TextBox txtExePath;
        private System.Windows.Forms.Label lblExeParameter;
        private System.Windows.Forms.RadioButton rbHL7Param;
        private System.Windows.Forms.RadioButton rbXmlParam;
        private System.Windows.Forms.RadioButton rbXmlV2Param;
        private System.Windows.Forms.CheckBox chbAltResp;
        private System.Windows.Forms.TextBox txtAltResp;
        private System.Windows.Forms.Label lblAltResp;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Label lblExpirationDays;
        private System.Windows.Forms.Button btnRegister;
        private System.Windows.Forms.TextBox txtLog;
    }
}
