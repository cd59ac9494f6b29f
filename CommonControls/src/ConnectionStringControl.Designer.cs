namespace CommonControls
{
    partial class ConnectionStringControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblDbType = new System.Windows.Forms.Label();
            this.cmbDbType = new System.Windows.Forms.ComboBox();
            this.lblMSDSN = new System.Windows.Forms.Label();
            this.cmbDSN = new System.Windows.Forms.ComboBox();
            this.btnTestDSN = new System.Windows.Forms.Button();
            this.cbAdvanced = new System.Windows.Forms.CheckBox();
            this.txtDicomStr = new System.Windows.Forms.TextBox();
            this.txtHl7Str = new System.Windows.Forms.TextBox();
            this.lblPrimary = new System.Windows.Forms.Label();
            this.lblSecondary = new System.Windows.Forms.Label();
            this.btnTestDicom = new System.Windows.Forms.Button();
            this.btnTestHl7 = new System.Windows.Forms.Button();
            this.cbClient = new System.Windows.Forms.CheckBox();
            this.ttConnectionTool = new System.Windows.Forms.ToolTip(this.components);
            this.pnlSQLite = new System.Windows.Forms.Panel();
            this.cbBuiltInDB = new System.Windows.Forms.CheckBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnCpyPath = new System.Windows.Forms.Button();
            this.txtSQLitePath = new System.Windows.Forms.TextBox();
            this.lblSQLite = new System.Windows.Forms.Label();
            this.dlgBrowseSQLite = new System.Windows.Forms.OpenFileDialog();
            this.pnlSQLite.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblDbType
            // 
            this.lblDbType.AutoSize = true;
            this.lblDbType.Location = new System.Drawing.Point(14, 24);
            this.lblDbType.Name = "lblDbType";
            this.lblDbType.Size = new System.Drawing.Size(80, 13);
            this.lblDbType.TabIndex = 3;
            this.lblDbType.Text = "Database Type";
            // 
            // cmbDbType
            // 
            this.cmbDbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDbType.FormattingEnabled = true;
            this.cmbDbType.Items.AddRange(new object[] {
            "SQLite",
            "MSSQL",
            "MySQL"});
            this.cmbDbType.Location = new System.Drawing.Point(100, 21);
            this.cmbDbType.Name = "cmbDbType";
            this.cmbDbType.Size = new System.Drawing.Size(117, 21);
            this.cmbDbType.TabIndex = 2;
            this.cmbDbType.SelectedIndexChanged += new System.EventHandler(this.cmbDbType_SelectedIndexChanged);
            // 
            // lblMSDSN
            // 
            this.lblMSDSN.AutoSize = true;
            this.lblMSDSN.Location = new System.Drawing.Point(238, 24);
            this.lblMSDSN.Name = "lblMSDSN";
            this.lblMSDSN.Size = new System.Drawing.Size(36, 13);
            this.lblMSDSN.TabIndex = 5;
            this.lblMSDSN.Text = "DSN :";
            // 
            // cmbDSN
            // 
            this.cmbDSN.FormattingEnabled = true;
            this.cmbDSN.Location = new System.Drawing.Point(280, 21);
            this.cmbDSN.Name = "cmbDSN";
            this.cmbDSN.Size = new System.Drawing.Size(161, 21);
            this.cmbDSN.TabIndex = 4;
            this.ttConnectionTool.SetToolTip(this.cmbDSN, "an ODBC Data Source name to connect to");
            this.cmbDSN.SelectedIndexChanged += new System.EventHandler(this.cmbDSN_SelectedIndexChanged);
            // 
            // btnTestDSN
            // 
            this.btnTestDSN.Location = new System.Drawing.Point(455, 22);
            this.btnTestDSN.Name = "btnTestDSN";
            this.btnTestDSN.Size = new System.Drawing.Size(104, 19);
            this.btnTestDSN.TabIndex = 6;
            this.btnTestDSN.Text = "Test";
            this.ttConnectionTool.SetToolTip(this.btnTestDSN, "Test Both DicomServer's and ZiKiT's connection to the specified DB");
            this.btnTestDSN.UseVisualStyleBackColor = true;
            this.btnTestDSN.Click += new System.EventHandler(this.btnTestDSN_Click);
            // 
            // cbAdvanced
            // 
            this.cbAdvanced.AutoSize = true;
            this.cbAdvanced.Location = new System.Drawing.Point(17, 48);
            this.cbAdvanced.Name = "cbAdvanced";
            this.cbAdvanced.Size = new System.Drawing.Size(206, 17);
            this.cbAdvanced.TabIndex = 7;
            this.cbAdvanced.Text = "Manual Connection String (Advanced)";
            this.cbAdvanced.UseVisualStyleBackColor = true;
            this.cbAdvanced.CheckedChanged += new System.EventHandler(this.cbMSadvanced_CheckedChanged);
            // 
            // txtDicomStr
            // 
            this.txtDicomStr.Location = new System.Drawing.Point(100, 71);
            this.txtDicomStr.Name = "txtDicomStr";
            this.txtDicomStr.Size = new System.Drawing.Size(341, 20);
            this.txtDicomStr.TabIndex = 8;
            this.ttConnectionTool.SetToolTip(this.txtDicomStr, "An ODBC5.2 connection String for Dicom Server");
            this.txtDicomStr.Visible = false;
            this.txtDicomStr.VisibleChanged += new System.EventHandler(this.txtDicomStr_VisibleChanged);
            // 
            // txtHl7Str
            // 
            this.txtHl7Str.Location = new System.Drawing.Point(100, 97);
            this.txtHl7Str.Name = "txtHl7Str";
            this.txtHl7Str.Size = new System.Drawing.Size(341, 20);
            this.txtHl7Str.TabIndex = 9;
            this.ttConnectionTool.SetToolTip(this.txtHl7Str, "A dotNet ODBC Connection String");
            this.txtHl7Str.Visible = false;
            this.txtHl7Str.VisibleChanged += new System.EventHandler(this.txtHl7Str_VisibleChanged);
            // 
            // lblPrimary
            // 
            this.lblPrimary.AutoSize = true;
            this.lblPrimary.Location = new System.Drawing.Point(14, 74);
            this.lblPrimary.Name = "lblPrimary";
            this.lblPrimary.Size = new System.Drawing.Size(42, 13);
            this.lblPrimary.TabIndex = 10;
            this.lblPrimary.Text = "DICOM";
            this.lblPrimary.Visible = false;
            // 
            // lblSecondary
            // 
            this.lblSecondary.AutoSize = true;
            this.lblSecondary.Location = new System.Drawing.Point(14, 100);
            this.lblSecondary.Name = "lblSecondary";
            this.lblSecondary.Size = new System.Drawing.Size(27, 13);
            this.lblSecondary.TabIndex = 11;
            this.lblSecondary.Text = "HL7";
            this.lblSecondary.Visible = false;
            // 
            // btnTestDicom
            // 
            this.btnTestDicom.Location = new System.Drawing.Point(455, 71);
            this.btnTestDicom.Name = "btnTestDicom";
            this.btnTestDicom.Size = new System.Drawing.Size(104, 19);
            this.btnTestDicom.TabIndex = 12;
            this.btnTestDicom.Text = "Test DICOM Connection";
            this.ttConnectionTool.SetToolTip(this.btnTestDicom, "Test DicomServer's connection to the specified DB");
            this.btnTestDicom.UseVisualStyleBackColor = true;
            this.btnTestDicom.Visible = false;
            this.btnTestDicom.Click += new System.EventHandler(this.btnTestDicom_Click);
            // 
            // btnTestHl7
            // 
            this.btnTestHl7.Location = new System.Drawing.Point(455, 97);
            this.btnTestHl7.Name = "btnTestHl7";
            this.btnTestHl7.Size = new System.Drawing.Size(104, 19);
            this.btnTestHl7.TabIndex = 13;
            this.btnTestHl7.Text = "Test HL7 Connection";
            this.ttConnectionTool.SetToolTip(this.btnTestHl7, "Test ZiKiT's connection to the specified DB");
            this.btnTestHl7.UseVisualStyleBackColor = true;
            this.btnTestHl7.Visible = false;
            this.btnTestHl7.Click += new System.EventHandler(this.btnTestHl7_Click);
            // 
            // cbClient
            // 
            this.cbClient.AutoSize = true;
            this.cbClient.Location = new System.Drawing.Point(17, 123);
            this.cbClient.Name = "cbClient";
            this.cbClient.Size = new System.Drawing.Size(115, 17);
            this.cbClient.TabIndex = 14;
            this.cbClient.Text = "Use  SqlDataClient";
            this.cbClient.UseVisualStyleBackColor = true;
            this.cbClient.Visible = false;
            this.cbClient.CheckedChanged += new System.EventHandler(this.cbClient_CheckedChanged);
            this.cbClient.VisibleChanged += new System.EventHandler(this.cbClient_VisibleChanged);
            // 
            // ttConnectionTool
            // 
            this.ttConnectionTool.ShowAlways = true;
            this.ttConnectionTool.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            // 
            // pnlSQLite
            // 
            this.pnlSQLite.Controls.Add(this.cbBuiltInDB);
            this.pnlSQLite.Controls.Add(this.btnBrowse);
            this.pnlSQLite.Controls.Add(this.btnCpyPath);
            this.pnlSQLite.Controls.Add(this.txtSQLitePath);
            this.pnlSQLite.Controls.Add(this.lblSQLite);
            this.pnlSQLite.Location = new System.Drawing.Point(17, 44);
            this.pnlSQLite.Name = "pnlSQLite";
            this.pnlSQLite.Size = new System.Drawing.Size(557, 96);
            this.pnlSQLite.TabIndex = 15;
            this.pnlSQLite.Visible = false;
            // 
            // cbBuiltInDB
            // 
            this.cbBuiltInDB.AutoSize = true;
            this.cbBuiltInDB.Checked = true;
            this.cbBuiltInDB.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbBuiltInDB.Location = new System.Drawing.Point(83, 55);
            this.cbBuiltInDB.Name = "cbBuiltInDB";
            this.cbBuiltInDB.Size = new System.Drawing.Size(162, 17);
            this.cbBuiltInDB.TabIndex = 4;
            this.cbBuiltInDB.Text = "Use built-in SQLite Database";
            this.cbBuiltInDB.UseVisualStyleBackColor = true;
            this.cbBuiltInDB.CheckedChanged += new System.EventHandler(this.cbBuiltInDB_CheckedChanged);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(438, 23);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(104, 20);
            this.btnBrowse.TabIndex = 3;
            this.btnBrowse.Text = "Browse...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // btnCpyPath
            // 
            this.btnCpyPath.Location = new System.Drawing.Point(438, 53);
            this.btnCpyPath.Name = "btnCpyPath";
            this.btnCpyPath.Size = new System.Drawing.Size(104, 20);
            this.btnCpyPath.TabIndex = 2;
            this.btnCpyPath.Text = "Copy";
            this.btnCpyPath.UseVisualStyleBackColor = true;
            this.btnCpyPath.Click += new System.EventHandler(this.btnCpyPath_Click);
            // 
            // txtSQLitePath
            // 
            this.txtSQLitePath.Location = new System.Drawing.Point(83, 23);
            this.txtSQLitePath.Name = "txtSQLitePath";
            this.txtSQLitePath.ReadOnly = true;
            this.txtSQLitePath.Size = new System.Drawing.Size(341, 20);
            this.txtSQLitePath.TabIndex = 0;
            this.txtSQLitePath.TextChanged += new System.EventHandler(this.txtSQLitePath_TextChanged);
            // 
            // lblSQLite
            // 
            this.lblSQLite.AutoSize = true;
            this.lblSQLite.Location = new System.Drawing.Point(31, 24);
            this.lblSQLite.Name = "lblSQLite";
            this.lblSQLite.Size = new System.Drawing.Size(46, 13);
            this.lblSQLite.TabIndex = 1;
            this.lblSQLite.Text = "DB path";
            // 
            // dlgBrowseSQLite
            // 
            this.dlgBrowseSQLite.DefaultExt = "db";
            this.dlgBrowseSQLite.FileName = "DicomServer.db";
            this.dlgBrowseSQLite.Filter = "SQLite Database|*.db";
            this.dlgBrowseSQLite.Tag = "";
            // 
            // ConnectionStringControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cbClient);
            this.Controls.Add(this.btnTestHl7);
            this.Controls.Add(this.btnTestDicom);
            this.Controls.Add(this.lblSecondary);
            this.Controls.Add(this.lblPrimary);
            this.Controls.Add(this.txtHl7Str);
            this.Controls.Add(this.txtDicomStr);
            this.Controls.Add(this.cbAdvanced);
            this.Controls.Add(this.btnTestDSN);
            this.Controls.Add(this.lblMSDSN);
            this.Controls.Add(this.cmbDSN);
            this.Controls.Add(this.lblDbType);
            this.Controls.Add(this.cmbDbType);
            this.Controls.Add(this.pnlSQLite);
            this.Name = "ConnectionStringControl";
            this.Size = new System.Drawing.Size(577, 160);
            this.pnlSQLite.ResumeLayout(false);
            this.pnlSQLite.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblDbType;
        private System.Windows.Forms.Label lblMSDSN;
        private System.Windows.Forms.ComboBox cmbDSN;
        private System.Windows.Forms.Button btnTestDSN;
        private System.Windows.Forms.CheckBox cbAdvanced;
        private System.Windows.Forms.Label lblPrimary;
        private System.Windows.Forms.Label lblSecondary;
        private System.Windows.Forms.Button btnTestDicom;
        private System.Windows.Forms.Button btnTestHl7;
        private System.Windows.Forms.CheckBox cbClient;
        public System.Windows.Forms.TextBox txtDicomStr;
        public System.Windows.Forms.TextBox txtHl7Str;
        private System.Windows.Forms.ToolTip ttConnectionTool;
        private System.Windows.Forms.Panel pnlSQLite;
        private System.Windows.Forms.Label lblSQLite;
        private System.Windows.Forms.Button btnCpyPath;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.OpenFileDialog dlgBrowseSQLite;
        public System.Windows.Forms.TextBox txtSQLitePath;
        public System.Windows.Forms.CheckBox cbBuiltInDB;
        public System.Windows.Forms.ComboBox cmbDbType;
    }
}
