namespace ModalityWorklistViewer
{
    partial class MainForm
    {
        // Buttons whose handlers the other parts hold but no field of theirs names.
        private CommonControls.HL7IconButton btnAbout;
        private CommonControls.HL7IconButton btnDeleteStudy;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tcMain = new System.Windows.Forms.TabControl();
            this.tpProcedures = new System.Windows.Forms.TabPage();
            this.tpPatients = new System.Windows.Forms.TabPage();
            this.tpStudies = new System.Windows.Forms.TabPage();
            this.tpAbout = new System.Windows.Forms.TabPage();
            this.dgvMain = new CommonControls.HL7Grid();
            this.pnlAdvanced = new System.Windows.Forms.Panel();
            this.pnlAdvOptions = new System.Windows.Forms.Panel();
            this.lblAdvancedCaption = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.AccNoEdit = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.PatNameEdit = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.PatIDEdit = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.StationNameEdit = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.comboBoxModality = new CommonControls.HL7ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.cbRPDescriptions = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbPeriod = new CommonControls.HL7ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cbStatus = new CommonControls.HL7ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.checkDateFrom = new System.Windows.Forms.CheckBox();
            this.dateStartDate = new System.Windows.Forms.DateTimePicker();
            this.checkDateTo = new System.Windows.Forms.CheckBox();
            this.dateEndDate = new System.Windows.Forms.DateTimePicker();
            this.label10 = new System.Windows.Forms.Label();
            this.btnRunQuery = new CommonControls.HL7IconButton();
            this.btnClearQuery = new CommonControls.HL7IconButton();
            this.pnlMWLPages = new System.Windows.Forms.Panel();
            this.btnPrevPage = new CommonControls.HL7IconButton();
            this.lblPages = new System.Windows.Forms.Label();
            this.btnNextPage = new CommonControls.HL7IconButton();
            this.btnInsert = new CommonControls.HL7IconButton();
            this.btnDuplicate = new CommonControls.HL7IconButton();
            this.btnDelete = new CommonControls.HL7IconButton();
            this.btnImportCsv = new CommonControls.HL7IconButton();
            this.dgvPatients = new CommonControls.HL7Grid();
            this.pnlAdvancedPatients = new System.Windows.Forms.Panel();
            this.pnlAdvOptionsPatients = new System.Windows.Forms.Panel();
            this.lblAdvancedCaptionPatients = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.txtPatientsPatName = new System.Windows.Forms.TextBox();
            this.label22 = new System.Windows.Forms.Label();
            this.txtPatientsPatId = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.cbPatientOrigin = new CommonControls.HL7ComboBox();
            this.label16 = new System.Windows.Forms.Label();
            this.cbPatientsPatSex = new CommonControls.HL7ComboBox();
            this.label17 = new System.Windows.Forms.Label();
            this.chbPatientsPatBD = new System.Windows.Forms.CheckBox();
            this.datePatientsPatBD = new System.Windows.Forms.DateTimePicker();
            this.btnRunPatientsQuery = new CommonControls.HL7IconButton();
            this.btnClearPatientsQuery = new CommonControls.HL7IconButton();
            this.pnlPatientsPages = new System.Windows.Forms.Panel();
            this.btnPatientsPrevPage = new CommonControls.HL7IconButton();
            this.lblPatientsPages = new System.Windows.Forms.Label();
            this.btnPatientsNextPage = new CommonControls.HL7IconButton();
            this.btnCreatePatient = new CommonControls.HL7IconButton();
            this.btnDeletePatient = new CommonControls.HL7IconButton();
            this.btnNewProcForPatient = new CommonControls.HL7IconButton();
            this.dgvStudies = new CommonControls.HL7Grid();
            this.pnlAdvancedStudies = new System.Windows.Forms.Panel();
            this.pnlAdvOptionsStudies = new System.Windows.Forms.Panel();
            this.lblAdvancedCaptionStudies = new System.Windows.Forms.Label();
            this.label29 = new System.Windows.Forms.Label();
            this.txtStudiesPatName = new System.Windows.Forms.TextBox();
            this.label30 = new System.Windows.Forms.Label();
            this.txtStudiesPatId = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.txtStudiesAccNum = new System.Windows.Forms.TextBox();
            this.label28 = new System.Windows.Forms.Label();
            this.cbStudiesPatSex = new CommonControls.HL7ComboBox();
            this.label35 = new System.Windows.Forms.Label();
            this.chbStudiesPatBD = new System.Windows.Forms.CheckBox();
            this.dateStudiesPatBD = new System.Windows.Forms.DateTimePicker();
            this.label32 = new System.Windows.Forms.Label();
            this.comboBoxStudiesModality = new CommonControls.HL7ComboBox();
            this.label33 = new System.Windows.Forms.Label();
            this.chbStudiesDateFrom = new System.Windows.Forms.CheckBox();
            this.dateStudiesStartDate = new System.Windows.Forms.DateTimePicker();
            this.chbStudiesDateTo = new System.Windows.Forms.CheckBox();
            this.dateStudiesEndDate = new System.Windows.Forms.DateTimePicker();
            this.label34 = new System.Windows.Forms.Label();
            this.btnRunStudiesQuery = new CommonControls.HL7IconButton();
            this.btnClearStudiesQuery = new CommonControls.HL7IconButton();
            this.pnlStudiesPages = new System.Windows.Forms.Panel();
            this.btnStudiesPrevPage = new CommonControls.HL7IconButton();
            this.lblStudiesPages = new System.Windows.Forms.Label();
            this.btnStudiesNextPage = new CommonControls.HL7IconButton();
            this.btnDeleteStudy = new CommonControls.HL7IconButton();
            this.pnlAbout = new System.Windows.Forms.Panel();
            this.pbLogo = new System.Windows.Forms.PictureBox();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.pbAboutText = new System.Windows.Forms.PictureBox();
            this.label13 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnAbout = new CommonControls.HL7IconButton();
            this.btnUserManual = new CommonControls.HL7IconButton();
            this.hL7IconButton1 = new CommonControls.HL7IconButton();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnSaveConfiguration = new CommonControls.HL7IconButton();
            this.btnRestoreConfiguration = new CommonControls.HL7IconButton();
            this.clmPatId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmServReqId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmReqProcId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmShedStepId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmPatientName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmPatientId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmPatientBirthDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmPatientSex = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmAccessionNumber = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmRequestingService = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmReferringPhysician = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmRequestingPhysician = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmStudyInstanceUid = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmReqProcDesc = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmRequiredProcedureId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmModality = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmScheduledStationAETitle = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmStartDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmPerformingPhysician = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmStepDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmStepId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pps_status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pps_desc = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pps_start_date_timeDT = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pps_end_date_timeDT = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn8 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmPatientOrigin = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn30 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn31 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn32 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn33 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn43 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmStudyTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn34 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn38 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn41 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmNumberOfSeries = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmNumberOfImages = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tt = new System.Windows.Forms.ToolTip(this.components);
            this.fbd = new System.Windows.Forms.FolderBrowserDialog();
            this.sfdZip = new System.Windows.Forms.SaveFileDialog();
            this.ofdZip = new System.Windows.Forms.OpenFileDialog();
            this.ofd = new System.Windows.Forms.OpenFileDialog();
            this.tcMain.SuspendLayout();
            this.tpProcedures.SuspendLayout();
            this.tpPatients.SuspendLayout();
            this.tpStudies.SuspendLayout();
            this.tpAbout.SuspendLayout();
            this.pnlAdvanced.SuspendLayout();
            this.pnlAdvOptions.SuspendLayout();
            this.pnlMWLPages.SuspendLayout();
            this.pnlAdvancedPatients.SuspendLayout();
            this.pnlAdvOptionsPatients.SuspendLayout();
            this.pnlPatientsPages.SuspendLayout();
            this.pnlAdvancedStudies.SuspendLayout();
            this.pnlAdvOptionsStudies.SuspendLayout();
            this.pnlStudiesPages.SuspendLayout();
            this.pnlAbout.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPatients)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvStudies)).BeginInit();
            this.SuspendLayout();
            //
            // tcMain
            //
            this.tcMain.Size = new System.Drawing.Size(1180, 720);
            this.tcMain.Controls.Add(this.tpProcedures);
            this.tcMain.Controls.Add(this.tpPatients);
            this.tcMain.Controls.Add(this.tpStudies);
            this.tcMain.Controls.Add(this.tpAbout);
            this.tcMain.Name = "tcMain";
            this.tcMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcMain.SelectedIndexChanged += new System.EventHandler(this.tcMain_SelectedIndexChanged);
            //
            // tpProcedures
            //
            this.tpProcedures.Controls.Add(this.dgvMain);
            this.tpProcedures.Controls.Add(this.pnlAdvanced);
            this.tpProcedures.Controls.Add(this.pnlMWLPages);
            this.tpProcedures.Name = "tpProcedures";
            this.tpProcedures.Text = "Worklist";
            this.tpProcedures.UseVisualStyleBackColor = true;
            //
            // tpPatients
            //
            this.tpPatients.Controls.Add(this.dgvPatients);
            this.tpPatients.Controls.Add(this.pnlAdvancedPatients);
            this.tpPatients.Controls.Add(this.pnlPatientsPages);
            this.tpPatients.Name = "tpPatients";
            this.tpPatients.Text = "Patients";
            this.tpPatients.UseVisualStyleBackColor = true;
            //
            // tpStudies
            //
            this.tpStudies.Controls.Add(this.dgvStudies);
            this.tpStudies.Controls.Add(this.pnlAdvancedStudies);
            this.tpStudies.Controls.Add(this.pnlStudiesPages);
            this.tpStudies.Name = "tpStudies";
            this.tpStudies.Text = "Studies";
            this.tpStudies.UseVisualStyleBackColor = true;
            //
            // tpAbout
            //
            this.tpAbout.Controls.Add(this.pnlAbout);
            this.tpAbout.Name = "tpAbout";
            this.tpAbout.Text = "About";
            this.tpAbout.UseVisualStyleBackColor = true;
            //
            // dgvMain
            //
            this.dgvMain.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.clmPatId,
            this.clmServReqId,
            this.clmReqProcId,
            this.clmShedStepId,
            this.clmPatientName,
            this.clmPatientId,
            this.clmPatientBirthDate,
            this.clmPatientSex,
            this.clmAccessionNumber,
            this.clmRequestingService,
            this.clmReferringPhysician,
            this.clmRequestingPhysician,
            this.clmStudyInstanceUid,
            this.clmReqProcDesc,
            this.clmRequiredProcedureId,
            this.clmModality,
            this.clmScheduledStationAETitle,
            this.clmStartDate,
            this.clmPerformingPhysician,
            this.clmStepDescription,
            this.clmStepId,
            this.pps_status,
            this.pps_desc,
            this.pps_start_date_timeDT,
            this.pps_end_date_timeDT});
            this.dgvMain.AllowUserToAddRows = false;
            this.dgvMain.AllowUserToDeleteRows = false;
            this.dgvMain.ReadOnly = true;
            this.dgvMain.MultiSelect = false;
            this.dgvMain.RowHeadersVisible = false;
            this.dgvMain.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvMain.RowTemplate.Height = 22;
            this.dgvMain.Name = "dgvMain";
            this.dgvMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvMain.DoubleClick += new System.EventHandler(this.dgvMain_DoubleClick);
            //
            // pnlAdvanced
            //
            this.pnlAdvanced.Controls.Add(this.pnlAdvOptions);
            this.pnlAdvanced.Controls.Add(this.lblAdvancedCaption);
            this.pnlAdvanced.Height = 160;
            this.pnlAdvanced.Name = "pnlAdvanced";
            this.pnlAdvanced.Dock = System.Windows.Forms.DockStyle.Top;
            //
            // pnlAdvOptions
            //
            this.pnlAdvOptions.Controls.Add(this.label2);
            this.pnlAdvOptions.Controls.Add(this.AccNoEdit);
            this.pnlAdvOptions.Controls.Add(this.label4);
            this.pnlAdvOptions.Controls.Add(this.PatNameEdit);
            this.pnlAdvOptions.Controls.Add(this.label5);
            this.pnlAdvOptions.Controls.Add(this.PatIDEdit);
            this.pnlAdvOptions.Controls.Add(this.label7);
            this.pnlAdvOptions.Controls.Add(this.StationNameEdit);
            this.pnlAdvOptions.Controls.Add(this.label8);
            this.pnlAdvOptions.Controls.Add(this.comboBoxModality);
            this.pnlAdvOptions.Controls.Add(this.label9);
            this.pnlAdvOptions.Controls.Add(this.cbRPDescriptions);
            this.pnlAdvOptions.Controls.Add(this.label1);
            this.pnlAdvOptions.Controls.Add(this.cbPeriod);
            this.pnlAdvOptions.Controls.Add(this.label3);
            this.pnlAdvOptions.Controls.Add(this.cbStatus);
            this.pnlAdvOptions.Controls.Add(this.label6);
            this.pnlAdvOptions.Controls.Add(this.checkDateFrom);
            this.pnlAdvOptions.Controls.Add(this.dateStartDate);
            this.pnlAdvOptions.Controls.Add(this.checkDateTo);
            this.pnlAdvOptions.Controls.Add(this.dateEndDate);
            this.pnlAdvOptions.Controls.Add(this.label10);
            this.pnlAdvOptions.Controls.Add(this.btnRunQuery);
            this.pnlAdvOptions.Controls.Add(this.btnClearQuery);
            this.pnlAdvOptions.Name = "pnlAdvOptions";
            this.pnlAdvOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            //
            // lblAdvancedCaption
            //
            this.lblAdvancedCaption.Height = 22;
            this.lblAdvancedCaption.Name = "lblAdvancedCaption";
            this.lblAdvancedCaption.Text = "Search";
            this.lblAdvancedCaption.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblAdvancedCaption.Image = global::ModalityWorklistViewer.Properties.Resources.Collapse;
            this.lblAdvancedCaption.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblAdvancedCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblAdvancedCaption.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.lblAdvancedCaption.BackColor = System.Drawing.Color.FromArgb(9, 40, 68);
            this.lblAdvancedCaption.ForeColor = System.Drawing.Color.White;
            this.lblAdvancedCaption.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblAdvancedCaption.Click += new System.EventHandler(this.lblAdvancedCaption_Click);
            //
            // label2
            //
            this.label2.Location = new System.Drawing.Point(10, 11);
            this.label2.Size = new System.Drawing.Size(95, 18);
            this.label2.Name = "label2";
            this.label2.Text = "Accession No.";
            //
            // AccNoEdit
            //
            this.AccNoEdit.Location = new System.Drawing.Point(110, 8);
            this.AccNoEdit.Size = new System.Drawing.Size(160, 20);
            this.AccNoEdit.Name = "AccNoEdit";
            //
            // label4
            //
            this.label4.Location = new System.Drawing.Point(290, 11);
            this.label4.Size = new System.Drawing.Size(95, 18);
            this.label4.Name = "label4";
            this.label4.Text = "Patient name";
            //
            // PatNameEdit
            //
            this.PatNameEdit.Location = new System.Drawing.Point(390, 8);
            this.PatNameEdit.Size = new System.Drawing.Size(200, 20);
            this.PatNameEdit.Name = "PatNameEdit";
            //
            // label5
            //
            this.label5.Location = new System.Drawing.Point(610, 11);
            this.label5.Size = new System.Drawing.Size(95, 18);
            this.label5.Name = "label5";
            this.label5.Text = "Patient ID";
            //
            // PatIDEdit
            //
            this.PatIDEdit.Location = new System.Drawing.Point(710, 8);
            this.PatIDEdit.Size = new System.Drawing.Size(160, 20);
            this.PatIDEdit.Name = "PatIDEdit";
            //
            // label7
            //
            this.label7.Location = new System.Drawing.Point(10, 41);
            this.label7.Size = new System.Drawing.Size(95, 18);
            this.label7.Name = "label7";
            this.label7.Text = "Station AE";
            //
            // StationNameEdit
            //
            this.StationNameEdit.Location = new System.Drawing.Point(110, 38);
            this.StationNameEdit.Size = new System.Drawing.Size(160, 20);
            this.StationNameEdit.Name = "StationNameEdit";
            //
            // label8
            //
            this.label8.Location = new System.Drawing.Point(290, 41);
            this.label8.Size = new System.Drawing.Size(95, 18);
            this.label8.Name = "label8";
            this.label8.Text = "Modality";
            //
            // comboBoxModality
            //
            this.comboBoxModality.Location = new System.Drawing.Point(390, 38);
            this.comboBoxModality.Size = new System.Drawing.Size(200, 21);
            this.comboBoxModality.Name = "comboBoxModality";
            this.comboBoxModality.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            //
            // label9
            //
            this.label9.Location = new System.Drawing.Point(610, 41);
            this.label9.Size = new System.Drawing.Size(95, 18);
            this.label9.Name = "label9";
            this.label9.Text = "Procedure";
            //
            // cbRPDescriptions
            //
            this.cbRPDescriptions.Location = new System.Drawing.Point(710, 38);
            this.cbRPDescriptions.Size = new System.Drawing.Size(160, 21);
            this.cbRPDescriptions.Name = "cbRPDescriptions";
            //
            // label1
            //
            this.label1.Location = new System.Drawing.Point(10, 71);
            this.label1.Size = new System.Drawing.Size(95, 18);
            this.label1.Name = "label1";
            this.label1.Text = "Period";
            //
            // cbPeriod
            //
            this.cbPeriod.Location = new System.Drawing.Point(110, 68);
            this.cbPeriod.Size = new System.Drawing.Size(160, 21);
            this.cbPeriod.Name = "cbPeriod";
            this.cbPeriod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPeriod.Items.AddRange(new object[] {"All", "Today", "This week", "This month", "This year"});
            //
            // label3
            //
            this.label3.Location = new System.Drawing.Point(290, 71);
            this.label3.Size = new System.Drawing.Size(95, 18);
            this.label3.Name = "label3";
            this.label3.Text = "Status";
            //
            // cbStatus
            //
            this.cbStatus.Location = new System.Drawing.Point(390, 68);
            this.cbStatus.Size = new System.Drawing.Size(200, 21);
            this.cbStatus.Name = "cbStatus";
            this.cbStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbStatus.Items.AddRange(new object[] {"EVERYTHING", "AWAITING", "IN PROGRESS", "COMPLETED", "DISCONTINUED"});
            //
            // label6
            //
            this.label6.Location = new System.Drawing.Point(10, 101);
            this.label6.Size = new System.Drawing.Size(95, 18);
            this.label6.Name = "label6";
            this.label6.Text = "Scheduled";
            //
            // checkDateFrom
            //
            this.checkDateFrom.Location = new System.Drawing.Point(110, 98);
            this.checkDateFrom.Size = new System.Drawing.Size(60, 22);
            this.checkDateFrom.Name = "checkDateFrom";
            this.checkDateFrom.Text = "From";
            //
            // dateStartDate
            //
            this.dateStartDate.Location = new System.Drawing.Point(170, 98);
            this.dateStartDate.Size = new System.Drawing.Size(100, 20);
            this.dateStartDate.Name = "dateStartDate";
            this.dateStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            //
            // checkDateTo
            //
            this.checkDateTo.Location = new System.Drawing.Point(290, 98);
            this.checkDateTo.Size = new System.Drawing.Size(45, 22);
            this.checkDateTo.Name = "checkDateTo";
            this.checkDateTo.Text = "To";
            //
            // dateEndDate
            //
            this.dateEndDate.Location = new System.Drawing.Point(335, 98);
            this.dateEndDate.Size = new System.Drawing.Size(100, 20);
            this.dateEndDate.Name = "dateEndDate";
            this.dateEndDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            //
            // label10
            //
            this.label10.Location = new System.Drawing.Point(450, 101);
            this.label10.Size = new System.Drawing.Size(200, 18);
            this.label10.Name = "label10";
            this.label10.Text = "(dates replace the period)";
            //
            // btnRunQuery
            //
            this.btnRunQuery.Location = new System.Drawing.Point(900, 6);
            this.btnRunQuery.Size = new System.Drawing.Size(100, 28);
            this.btnRunQuery.Name = "btnRunQuery";
            this.btnRunQuery.Text = "Search";
            this.btnRunQuery.Click += new System.EventHandler(this.btnRunQuery_Click);
            //
            // btnClearQuery
            //
            this.btnClearQuery.Location = new System.Drawing.Point(900, 40);
            this.btnClearQuery.Size = new System.Drawing.Size(100, 28);
            this.btnClearQuery.Name = "btnClearQuery";
            this.btnClearQuery.Text = "Clear";
            this.btnClearQuery.Click += new System.EventHandler(this.btnClearQuery_Click);
            //
            // pnlMWLPages
            //
            this.pnlMWLPages.Controls.Add(this.btnPrevPage);
            this.pnlMWLPages.Controls.Add(this.lblPages);
            this.pnlMWLPages.Controls.Add(this.btnNextPage);
            this.pnlMWLPages.Controls.Add(this.btnInsert);
            this.pnlMWLPages.Controls.Add(this.btnDuplicate);
            this.pnlMWLPages.Controls.Add(this.btnDelete);
            this.pnlMWLPages.Controls.Add(this.btnImportCsv);
            this.pnlMWLPages.Size = new System.Drawing.Size(1173, 40);
            this.pnlMWLPages.Name = "pnlMWLPages";
            this.pnlMWLPages.Dock = System.Windows.Forms.DockStyle.Bottom;
            //
            // btnPrevPage
            //
            this.btnPrevPage.Location = new System.Drawing.Point(880, 6);
            this.btnPrevPage.Size = new System.Drawing.Size(36, 28);
            this.btnPrevPage.Name = "btnPrevPage";
            this.btnPrevPage.Text = "<";
            this.btnPrevPage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnPrevPage.Click += new System.EventHandler(this.btnPrevPage_Click);
            //
            // lblPages
            //
            this.lblPages.Location = new System.Drawing.Point(920, 12);
            this.lblPages.Size = new System.Drawing.Size(120, 18);
            this.lblPages.Name = "lblPages";
            this.lblPages.Text = "Page 1 of 1";
            this.lblPages.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblPages.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // btnNextPage
            //
            this.btnNextPage.Location = new System.Drawing.Point(1044, 6);
            this.btnNextPage.Size = new System.Drawing.Size(36, 28);
            this.btnNextPage.Name = "btnNextPage";
            this.btnNextPage.Text = ">";
            this.btnNextPage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnNextPage.Click += new System.EventHandler(this.btnNextPage_Click);
            //
            // btnInsert
            //
            this.btnInsert.Location = new System.Drawing.Point(8, 6);
            this.btnInsert.Size = new System.Drawing.Size(90, 28);
            this.btnInsert.Name = "btnInsert";
            this.btnInsert.Text = "Insert";
            this.btnInsert.Click += new System.EventHandler(this.btnInsert_Click);
            //
            // btnDuplicate
            //
            this.btnDuplicate.Location = new System.Drawing.Point(104, 6);
            this.btnDuplicate.Size = new System.Drawing.Size(90, 28);
            this.btnDuplicate.Name = "btnDuplicate";
            this.btnDuplicate.Text = "Duplicate";
            this.btnDuplicate.Click += new System.EventHandler(this.btnDuplicate_Click);
            //
            // btnDelete
            //
            this.btnDelete.Location = new System.Drawing.Point(200, 6);
            this.btnDelete.Size = new System.Drawing.Size(90, 28);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            //
            // btnImportCsv
            //
            this.btnImportCsv.Location = new System.Drawing.Point(296, 6);
            this.btnImportCsv.Size = new System.Drawing.Size(110, 28);
            this.btnImportCsv.Name = "btnImportCsv";
            this.btnImportCsv.Text = "Import CSV...";
            this.btnImportCsv.Click += new System.EventHandler(this.btnImportCsv_Click);
            //
            // dgvPatients
            //
            this.dgvPatients.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn5,
            this.dataGridViewTextBoxColumn6,
            this.dataGridViewTextBoxColumn7,
            this.dataGridViewTextBoxColumn8,
            this.clmPatientOrigin});
            this.dgvPatients.AllowUserToAddRows = false;
            this.dgvPatients.AllowUserToDeleteRows = false;
            this.dgvPatients.ReadOnly = true;
            this.dgvPatients.MultiSelect = false;
            this.dgvPatients.RowHeadersVisible = false;
            this.dgvPatients.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvPatients.RowTemplate.Height = 22;
            this.dgvPatients.Name = "dgvPatients";
            this.dgvPatients.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvPatients.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvPatients_CellClick);
            this.dgvPatients.DoubleClick += new System.EventHandler(this.dgvPatients_DoubleClick);
            //
            // pnlAdvancedPatients
            //
            this.pnlAdvancedPatients.Controls.Add(this.pnlAdvOptionsPatients);
            this.pnlAdvancedPatients.Controls.Add(this.lblAdvancedCaptionPatients);
            this.pnlAdvancedPatients.Height = 75;
            this.pnlAdvancedPatients.Name = "pnlAdvancedPatients";
            this.pnlAdvancedPatients.Dock = System.Windows.Forms.DockStyle.Top;
            //
            // pnlAdvOptionsPatients
            //
            this.pnlAdvOptionsPatients.Controls.Add(this.label21);
            this.pnlAdvOptionsPatients.Controls.Add(this.txtPatientsPatName);
            this.pnlAdvOptionsPatients.Controls.Add(this.label22);
            this.pnlAdvOptionsPatients.Controls.Add(this.txtPatientsPatId);
            this.pnlAdvOptionsPatients.Controls.Add(this.label14);
            this.pnlAdvOptionsPatients.Controls.Add(this.cbPatientOrigin);
            this.pnlAdvOptionsPatients.Controls.Add(this.label16);
            this.pnlAdvOptionsPatients.Controls.Add(this.cbPatientsPatSex);
            this.pnlAdvOptionsPatients.Controls.Add(this.label17);
            this.pnlAdvOptionsPatients.Controls.Add(this.chbPatientsPatBD);
            this.pnlAdvOptionsPatients.Controls.Add(this.datePatientsPatBD);
            this.pnlAdvOptionsPatients.Controls.Add(this.btnRunPatientsQuery);
            this.pnlAdvOptionsPatients.Controls.Add(this.btnClearPatientsQuery);
            this.pnlAdvOptionsPatients.Name = "pnlAdvOptionsPatients";
            this.pnlAdvOptionsPatients.Dock = System.Windows.Forms.DockStyle.Fill;
            //
            // lblAdvancedCaptionPatients
            //
            this.lblAdvancedCaptionPatients.Height = 22;
            this.lblAdvancedCaptionPatients.Name = "lblAdvancedCaptionPatients";
            this.lblAdvancedCaptionPatients.Text = "Search";
            this.lblAdvancedCaptionPatients.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblAdvancedCaptionPatients.Image = global::ModalityWorklistViewer.Properties.Resources.Collapse;
            this.lblAdvancedCaptionPatients.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblAdvancedCaptionPatients.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblAdvancedCaptionPatients.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.lblAdvancedCaptionPatients.BackColor = System.Drawing.Color.FromArgb(9, 40, 68);
            this.lblAdvancedCaptionPatients.ForeColor = System.Drawing.Color.White;
            this.lblAdvancedCaptionPatients.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblAdvancedCaptionPatients.Click += new System.EventHandler(this.lblAdvancedCaptionPatients_Click);
            //
            // label21
            //
            this.label21.Location = new System.Drawing.Point(10, 5);
            this.label21.Size = new System.Drawing.Size(95, 18);
            this.label21.Name = "label21";
            this.label21.Text = "Patient name";
            //
            // txtPatientsPatName
            //
            this.txtPatientsPatName.Location = new System.Drawing.Point(110, 2);
            this.txtPatientsPatName.Size = new System.Drawing.Size(160, 20);
            this.txtPatientsPatName.Name = "txtPatientsPatName";
            //
            // label22
            //
            this.label22.Location = new System.Drawing.Point(290, 5);
            this.label22.Size = new System.Drawing.Size(95, 18);
            this.label22.Name = "label22";
            this.label22.Text = "Patient ID";
            //
            // txtPatientsPatId
            //
            this.txtPatientsPatId.Location = new System.Drawing.Point(390, 2);
            this.txtPatientsPatId.Size = new System.Drawing.Size(160, 20);
            this.txtPatientsPatId.Name = "txtPatientsPatId";
            //
            // label14
            //
            this.label14.Location = new System.Drawing.Point(570, 5);
            this.label14.Size = new System.Drawing.Size(60, 18);
            this.label14.Name = "label14";
            this.label14.Text = "Origin";
            //
            // cbPatientOrigin
            //
            this.cbPatientOrigin.Location = new System.Drawing.Point(630, 2);
            this.cbPatientOrigin.Size = new System.Drawing.Size(150, 21);
            this.cbPatientOrigin.Name = "cbPatientOrigin";
            this.cbPatientOrigin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPatientOrigin.Items.AddRange(new object[] {"All", "DICOM files", "Worklist patients"});
            //
            // label16
            //
            this.label16.Location = new System.Drawing.Point(10, 31);
            this.label16.Size = new System.Drawing.Size(95, 18);
            this.label16.Name = "label16";
            this.label16.Text = "Sex";
            //
            // cbPatientsPatSex
            //
            this.cbPatientsPatSex.Location = new System.Drawing.Point(110, 28);
            this.cbPatientsPatSex.Size = new System.Drawing.Size(160, 21);
            this.cbPatientsPatSex.Name = "cbPatientsPatSex";
            this.cbPatientsPatSex.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPatientsPatSex.Items.AddRange(new object[] {"", "Female", "Male", "Other"});
            //
            // label17
            //
            this.label17.Location = new System.Drawing.Point(290, 31);
            this.label17.Size = new System.Drawing.Size(95, 18);
            this.label17.Name = "label17";
            this.label17.Text = "Birth date";
            //
            // chbPatientsPatBD
            //
            this.chbPatientsPatBD.Location = new System.Drawing.Point(390, 28);
            this.chbPatientsPatBD.Size = new System.Drawing.Size(20, 22);
            this.chbPatientsPatBD.Name = "chbPatientsPatBD";
            //
            // datePatientsPatBD
            //
            this.datePatientsPatBD.Location = new System.Drawing.Point(410, 28);
            this.datePatientsPatBD.Size = new System.Drawing.Size(140, 20);
            this.datePatientsPatBD.Name = "datePatientsPatBD";
            this.datePatientsPatBD.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            //
            // btnRunPatientsQuery
            //
            this.btnRunPatientsQuery.Location = new System.Drawing.Point(900, 0);
            this.btnRunPatientsQuery.Size = new System.Drawing.Size(100, 28);
            this.btnRunPatientsQuery.Name = "btnRunPatientsQuery";
            this.btnRunPatientsQuery.Text = "Search";
            this.btnRunPatientsQuery.Click += new System.EventHandler(this.btnRunPatientsQuery_Click);
            //
            // btnClearPatientsQuery
            //
            this.btnClearPatientsQuery.Location = new System.Drawing.Point(1006, 0);
            this.btnClearPatientsQuery.Size = new System.Drawing.Size(100, 28);
            this.btnClearPatientsQuery.Name = "btnClearPatientsQuery";
            this.btnClearPatientsQuery.Text = "Clear";
            this.btnClearPatientsQuery.Click += new System.EventHandler(this.btnClearPatientsQuery_Click);
            //
            // pnlPatientsPages
            //
            this.pnlPatientsPages.Controls.Add(this.btnPatientsPrevPage);
            this.pnlPatientsPages.Controls.Add(this.lblPatientsPages);
            this.pnlPatientsPages.Controls.Add(this.btnPatientsNextPage);
            this.pnlPatientsPages.Controls.Add(this.btnCreatePatient);
            this.pnlPatientsPages.Controls.Add(this.btnDeletePatient);
            this.pnlPatientsPages.Controls.Add(this.btnNewProcForPatient);
            this.pnlPatientsPages.Size = new System.Drawing.Size(1173, 40);
            this.pnlPatientsPages.Name = "pnlPatientsPages";
            this.pnlPatientsPages.Dock = System.Windows.Forms.DockStyle.Bottom;
            //
            // btnPatientsPrevPage
            //
            this.btnPatientsPrevPage.Location = new System.Drawing.Point(880, 6);
            this.btnPatientsPrevPage.Size = new System.Drawing.Size(36, 28);
            this.btnPatientsPrevPage.Name = "btnPatientsPrevPage";
            this.btnPatientsPrevPage.Text = "<";
            this.btnPatientsPrevPage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnPatientsPrevPage.Click += new System.EventHandler(this.btnPatientsPrevPage_Click);
            //
            // lblPatientsPages
            //
            this.lblPatientsPages.Location = new System.Drawing.Point(920, 12);
            this.lblPatientsPages.Size = new System.Drawing.Size(120, 18);
            this.lblPatientsPages.Name = "lblPatientsPages";
            this.lblPatientsPages.Text = "Page 1 of 1";
            this.lblPatientsPages.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblPatientsPages.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // btnPatientsNextPage
            //
            this.btnPatientsNextPage.Location = new System.Drawing.Point(1044, 6);
            this.btnPatientsNextPage.Size = new System.Drawing.Size(36, 28);
            this.btnPatientsNextPage.Name = "btnPatientsNextPage";
            this.btnPatientsNextPage.Text = ">";
            this.btnPatientsNextPage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnPatientsNextPage.Click += new System.EventHandler(this.btnPatientsNextPage_Click);
            //
            // btnCreatePatient
            //
            this.btnCreatePatient.Location = new System.Drawing.Point(8, 6);
            this.btnCreatePatient.Size = new System.Drawing.Size(110, 28);
            this.btnCreatePatient.Name = "btnCreatePatient";
            this.btnCreatePatient.Text = "New patient";
            this.btnCreatePatient.Click += new System.EventHandler(this.btnCreatePatient_Click);
            //
            // btnDeletePatient
            //
            this.btnDeletePatient.Location = new System.Drawing.Point(124, 6);
            this.btnDeletePatient.Size = new System.Drawing.Size(90, 28);
            this.btnDeletePatient.Name = "btnDeletePatient";
            this.btnDeletePatient.Text = "Delete";
            this.btnDeletePatient.Click += new System.EventHandler(this.btnDeletePatient_Click);
            //
            // btnNewProcForPatient
            //
            this.btnNewProcForPatient.Location = new System.Drawing.Point(220, 6);
            this.btnNewProcForPatient.Size = new System.Drawing.Size(130, 28);
            this.btnNewProcForPatient.Name = "btnNewProcForPatient";
            this.btnNewProcForPatient.Text = "New procedure";
            this.btnNewProcForPatient.Click += new System.EventHandler(this.btnNewProcForPatient_Click);
            this.btnNewProcForPatient.Visible = false;
            //
            // dgvStudies
            //
            this.dgvStudies.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn30,
            this.dataGridViewTextBoxColumn31,
            this.dataGridViewTextBoxColumn32,
            this.dataGridViewTextBoxColumn33,
            this.dataGridViewTextBoxColumn43,
            this.clmStudyTime,
            this.dataGridViewTextBoxColumn34,
            this.dataGridViewTextBoxColumn38,
            this.dataGridViewTextBoxColumn41,
            this.clmNumberOfSeries,
            this.clmNumberOfImages});
            this.dgvStudies.AllowUserToAddRows = false;
            this.dgvStudies.AllowUserToDeleteRows = false;
            this.dgvStudies.ReadOnly = true;
            this.dgvStudies.MultiSelect = false;
            this.dgvStudies.RowHeadersVisible = false;
            this.dgvStudies.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvStudies.RowTemplate.Height = 22;
            this.dgvStudies.Name = "dgvStudies";
            this.dgvStudies.Dock = System.Windows.Forms.DockStyle.Fill;
            //
            // pnlAdvancedStudies
            //
            this.pnlAdvancedStudies.Controls.Add(this.pnlAdvOptionsStudies);
            this.pnlAdvancedStudies.Controls.Add(this.lblAdvancedCaptionStudies);
            this.pnlAdvancedStudies.Height = 160;
            this.pnlAdvancedStudies.Name = "pnlAdvancedStudies";
            this.pnlAdvancedStudies.Dock = System.Windows.Forms.DockStyle.Top;
            //
            // pnlAdvOptionsStudies
            //
            this.pnlAdvOptionsStudies.Controls.Add(this.label29);
            this.pnlAdvOptionsStudies.Controls.Add(this.txtStudiesPatName);
            this.pnlAdvOptionsStudies.Controls.Add(this.label30);
            this.pnlAdvOptionsStudies.Controls.Add(this.txtStudiesPatId);
            this.pnlAdvOptionsStudies.Controls.Add(this.label15);
            this.pnlAdvOptionsStudies.Controls.Add(this.txtStudiesAccNum);
            this.pnlAdvOptionsStudies.Controls.Add(this.label28);
            this.pnlAdvOptionsStudies.Controls.Add(this.cbStudiesPatSex);
            this.pnlAdvOptionsStudies.Controls.Add(this.label35);
            this.pnlAdvOptionsStudies.Controls.Add(this.chbStudiesPatBD);
            this.pnlAdvOptionsStudies.Controls.Add(this.dateStudiesPatBD);
            this.pnlAdvOptionsStudies.Controls.Add(this.label32);
            this.pnlAdvOptionsStudies.Controls.Add(this.comboBoxStudiesModality);
            this.pnlAdvOptionsStudies.Controls.Add(this.label33);
            this.pnlAdvOptionsStudies.Controls.Add(this.chbStudiesDateFrom);
            this.pnlAdvOptionsStudies.Controls.Add(this.dateStudiesStartDate);
            this.pnlAdvOptionsStudies.Controls.Add(this.chbStudiesDateTo);
            this.pnlAdvOptionsStudies.Controls.Add(this.dateStudiesEndDate);
            this.pnlAdvOptionsStudies.Controls.Add(this.label34);
            this.pnlAdvOptionsStudies.Controls.Add(this.btnRunStudiesQuery);
            this.pnlAdvOptionsStudies.Controls.Add(this.btnClearStudiesQuery);
            this.pnlAdvOptionsStudies.Name = "pnlAdvOptionsStudies";
            this.pnlAdvOptionsStudies.Dock = System.Windows.Forms.DockStyle.Fill;
            //
            // lblAdvancedCaptionStudies
            //
            this.lblAdvancedCaptionStudies.Height = 22;
            this.lblAdvancedCaptionStudies.Name = "lblAdvancedCaptionStudies";
            this.lblAdvancedCaptionStudies.Text = "Search";
            this.lblAdvancedCaptionStudies.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblAdvancedCaptionStudies.Image = global::ModalityWorklistViewer.Properties.Resources.Collapse;
            this.lblAdvancedCaptionStudies.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblAdvancedCaptionStudies.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblAdvancedCaptionStudies.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.lblAdvancedCaptionStudies.BackColor = System.Drawing.Color.FromArgb(9, 40, 68);
            this.lblAdvancedCaptionStudies.ForeColor = System.Drawing.Color.White;
            this.lblAdvancedCaptionStudies.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblAdvancedCaptionStudies.Click += new System.EventHandler(this.lblAdvancedCaptionStudies_Click);
            //
            // label29
            //
            this.label29.Location = new System.Drawing.Point(10, 11);
            this.label29.Size = new System.Drawing.Size(95, 18);
            this.label29.Name = "label29";
            this.label29.Text = "Patient name";
            //
            // txtStudiesPatName
            //
            this.txtStudiesPatName.Location = new System.Drawing.Point(110, 8);
            this.txtStudiesPatName.Size = new System.Drawing.Size(160, 20);
            this.txtStudiesPatName.Name = "txtStudiesPatName";
            //
            // label30
            //
            this.label30.Location = new System.Drawing.Point(290, 11);
            this.label30.Size = new System.Drawing.Size(95, 18);
            this.label30.Name = "label30";
            this.label30.Text = "Patient ID";
            //
            // txtStudiesPatId
            //
            this.txtStudiesPatId.Location = new System.Drawing.Point(390, 8);
            this.txtStudiesPatId.Size = new System.Drawing.Size(160, 20);
            this.txtStudiesPatId.Name = "txtStudiesPatId";
            //
            // label15
            //
            this.label15.Location = new System.Drawing.Point(570, 11);
            this.label15.Size = new System.Drawing.Size(95, 18);
            this.label15.Name = "label15";
            this.label15.Text = "Accession No.";
            //
            // txtStudiesAccNum
            //
            this.txtStudiesAccNum.Location = new System.Drawing.Point(670, 8);
            this.txtStudiesAccNum.Size = new System.Drawing.Size(160, 20);
            this.txtStudiesAccNum.Name = "txtStudiesAccNum";
            //
            // label28
            //
            this.label28.Location = new System.Drawing.Point(10, 41);
            this.label28.Size = new System.Drawing.Size(95, 18);
            this.label28.Name = "label28";
            this.label28.Text = "Sex";
            //
            // cbStudiesPatSex
            //
            this.cbStudiesPatSex.Location = new System.Drawing.Point(110, 38);
            this.cbStudiesPatSex.Size = new System.Drawing.Size(160, 21);
            this.cbStudiesPatSex.Name = "cbStudiesPatSex";
            this.cbStudiesPatSex.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbStudiesPatSex.Items.AddRange(new object[] {"", "Female", "Male", "Other"});
            //
            // label35
            //
            this.label35.Location = new System.Drawing.Point(290, 41);
            this.label35.Size = new System.Drawing.Size(95, 18);
            this.label35.Name = "label35";
            this.label35.Text = "Birth date";
            //
            // chbStudiesPatBD
            //
            this.chbStudiesPatBD.Location = new System.Drawing.Point(390, 38);
            this.chbStudiesPatBD.Size = new System.Drawing.Size(20, 22);
            this.chbStudiesPatBD.Name = "chbStudiesPatBD";
            //
            // dateStudiesPatBD
            //
            this.dateStudiesPatBD.Location = new System.Drawing.Point(410, 38);
            this.dateStudiesPatBD.Size = new System.Drawing.Size(140, 20);
            this.dateStudiesPatBD.Name = "dateStudiesPatBD";
            this.dateStudiesPatBD.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            //
            // label32
            //
            this.label32.Location = new System.Drawing.Point(570, 41);
            this.label32.Size = new System.Drawing.Size(95, 18);
            this.label32.Name = "label32";
            this.label32.Text = "Modality";
            //
            // comboBoxStudiesModality
            //
            this.comboBoxStudiesModality.Location = new System.Drawing.Point(670, 38);
            this.comboBoxStudiesModality.Size = new System.Drawing.Size(200, 21);
            this.comboBoxStudiesModality.Name = "comboBoxStudiesModality";
            this.comboBoxStudiesModality.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            //
            // label33
            //
            this.label33.Location = new System.Drawing.Point(10, 71);
            this.label33.Size = new System.Drawing.Size(95, 18);
            this.label33.Name = "label33";
            this.label33.Text = "Study date";
            //
            // chbStudiesDateFrom
            //
            this.chbStudiesDateFrom.Location = new System.Drawing.Point(110, 68);
            this.chbStudiesDateFrom.Size = new System.Drawing.Size(60, 22);
            this.chbStudiesDateFrom.Name = "chbStudiesDateFrom";
            this.chbStudiesDateFrom.Text = "From";
            //
            // dateStudiesStartDate
            //
            this.dateStudiesStartDate.Location = new System.Drawing.Point(170, 68);
            this.dateStudiesStartDate.Size = new System.Drawing.Size(100, 20);
            this.dateStudiesStartDate.Name = "dateStudiesStartDate";
            this.dateStudiesStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            //
            // chbStudiesDateTo
            //
            this.chbStudiesDateTo.Location = new System.Drawing.Point(290, 68);
            this.chbStudiesDateTo.Size = new System.Drawing.Size(45, 22);
            this.chbStudiesDateTo.Name = "chbStudiesDateTo";
            this.chbStudiesDateTo.Text = "To";
            //
            // dateStudiesEndDate
            //
            this.dateStudiesEndDate.Location = new System.Drawing.Point(335, 68);
            this.dateStudiesEndDate.Size = new System.Drawing.Size(100, 20);
            this.dateStudiesEndDate.Name = "dateStudiesEndDate";
            this.dateStudiesEndDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            //
            // label34
            //
            this.label34.Location = new System.Drawing.Point(450, 71);
            this.label34.Size = new System.Drawing.Size(260, 18);
            this.label34.Name = "label34";
            this.label34.Text = "(studies received by the DICOM server)";
            //
            // btnRunStudiesQuery
            //
            this.btnRunStudiesQuery.Location = new System.Drawing.Point(900, 6);
            this.btnRunStudiesQuery.Size = new System.Drawing.Size(100, 28);
            this.btnRunStudiesQuery.Name = "btnRunStudiesQuery";
            this.btnRunStudiesQuery.Text = "Search";
            this.btnRunStudiesQuery.Click += new System.EventHandler(this.btnRunStudiesQuery_Click);
            //
            // btnClearStudiesQuery
            //
            this.btnClearStudiesQuery.Location = new System.Drawing.Point(900, 40);
            this.btnClearStudiesQuery.Size = new System.Drawing.Size(100, 28);
            this.btnClearStudiesQuery.Name = "btnClearStudiesQuery";
            this.btnClearStudiesQuery.Text = "Clear";
            this.btnClearStudiesQuery.Click += new System.EventHandler(this.btnClearStudiesQuery_Click);
            //
            // pnlStudiesPages
            //
            this.pnlStudiesPages.Controls.Add(this.btnStudiesPrevPage);
            this.pnlStudiesPages.Controls.Add(this.lblStudiesPages);
            this.pnlStudiesPages.Controls.Add(this.btnStudiesNextPage);
            this.pnlStudiesPages.Controls.Add(this.btnDeleteStudy);
            this.pnlStudiesPages.Size = new System.Drawing.Size(1173, 40);
            this.pnlStudiesPages.Name = "pnlStudiesPages";
            this.pnlStudiesPages.Dock = System.Windows.Forms.DockStyle.Bottom;
            //
            // btnStudiesPrevPage
            //
            this.btnStudiesPrevPage.Location = new System.Drawing.Point(880, 6);
            this.btnStudiesPrevPage.Size = new System.Drawing.Size(36, 28);
            this.btnStudiesPrevPage.Name = "btnStudiesPrevPage";
            this.btnStudiesPrevPage.Text = "<";
            this.btnStudiesPrevPage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnStudiesPrevPage.Click += new System.EventHandler(this.btnStudiesPrevPage_Click);
            //
            // lblStudiesPages
            //
            this.lblStudiesPages.Location = new System.Drawing.Point(920, 12);
            this.lblStudiesPages.Size = new System.Drawing.Size(120, 18);
            this.lblStudiesPages.Name = "lblStudiesPages";
            this.lblStudiesPages.Text = "Page 1 of 1";
            this.lblStudiesPages.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblStudiesPages.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // btnStudiesNextPage
            //
            this.btnStudiesNextPage.Location = new System.Drawing.Point(1044, 6);
            this.btnStudiesNextPage.Size = new System.Drawing.Size(36, 28);
            this.btnStudiesNextPage.Name = "btnStudiesNextPage";
            this.btnStudiesNextPage.Text = ">";
            this.btnStudiesNextPage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnStudiesNextPage.Click += new System.EventHandler(this.btnStudiesNextPage_Click);
            //
            // btnDeleteStudy
            //
            this.btnDeleteStudy.Location = new System.Drawing.Point(8, 6);
            this.btnDeleteStudy.Size = new System.Drawing.Size(90, 28);
            this.btnDeleteStudy.Name = "btnDeleteStudy";
            this.btnDeleteStudy.Text = "Delete";
            this.btnDeleteStudy.Click += new System.EventHandler(this.btnDeleteStudy_Click);
            this.btnDeleteStudy.Visible = false;
            //
            // pnlAbout
            //
            this.pnlAbout.Controls.Add(this.pbLogo);
            this.pnlAbout.Controls.Add(this.label11);
            this.pnlAbout.Controls.Add(this.label12);
            this.pnlAbout.Controls.Add(this.pbAboutText);
            this.pnlAbout.Controls.Add(this.label13);
            this.pnlAbout.Controls.Add(this.panel1);
            this.pnlAbout.Controls.Add(this.btnAbout);
            this.pnlAbout.Controls.Add(this.btnUserManual);
            this.pnlAbout.Controls.Add(this.hL7IconButton1);
            this.pnlAbout.Controls.Add(this.linkLabel1);
            this.pnlAbout.Controls.Add(this.panel2);
            this.pnlAbout.Controls.Add(this.btnSaveConfiguration);
            this.pnlAbout.Controls.Add(this.btnRestoreConfiguration);
            this.pnlAbout.Location = new System.Drawing.Point(0, 0);
            this.pnlAbout.Size = new System.Drawing.Size(560, 300);
            this.pnlAbout.Name = "pnlAbout";
            //
            // pbLogo
            //
            this.pbLogo.Location = new System.Drawing.Point(10, 10);
            this.pbLogo.Size = new System.Drawing.Size(64, 64);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.BackColor = System.Drawing.Color.FromArgb(9, 40, 68);
            this.pbLogo.Click += new System.EventHandler(this.btnAbout_Click);
            //
            // label11
            //
            this.label11.Location = new System.Drawing.Point(90, 10);
            this.label11.Size = new System.Drawing.Size(400, 24);
            this.label11.Name = "label11";
            this.label11.Text = "ObtaTor Worklist Manager";
            this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            //
            // label12
            //
            this.label12.Location = new System.Drawing.Point(90, 40);
            this.label12.Size = new System.Drawing.Size(460, 18);
            this.label12.Name = "label12";
            this.label12.Text = "The DICOM server's modality worklist, its patients and its studies";
            //
            // pbAboutText
            //
            this.pbAboutText.Location = new System.Drawing.Point(90, 62);
            this.pbAboutText.Size = new System.Drawing.Size(460, 8);
            this.pbAboutText.Name = "pbAboutText";
            //
            // label13
            //
            this.label13.Location = new System.Drawing.Point(90, 76);
            this.label13.Size = new System.Drawing.Size(460, 18);
            this.label13.Name = "label13";
            this.label13.Text = "Double-click a worklist entry or a patient to edit it.";
            //
            // panel1
            //
            this.panel1.Location = new System.Drawing.Point(10, 104);
            this.panel1.Size = new System.Drawing.Size(540, 1);
            this.panel1.Name = "panel1";
            this.panel1.BackColor = System.Drawing.Color.FromArgb(9, 40, 68);
            //
            // btnAbout
            //
            this.btnAbout.Location = new System.Drawing.Point(10, 116);
            this.btnAbout.Size = new System.Drawing.Size(170, 28);
            this.btnAbout.Name = "btnAbout";
            this.btnAbout.Text = "About...";
            this.btnAbout.Click += new System.EventHandler(this.btnAbout_Click);
            //
            // btnUserManual
            //
            this.btnUserManual.Location = new System.Drawing.Point(190, 116);
            this.btnUserManual.Size = new System.Drawing.Size(170, 28);
            this.btnUserManual.Name = "btnUserManual";
            this.btnUserManual.Text = "User manual";
            this.btnUserManual.Click += new System.EventHandler(this.btnUserManual_Click);
            //
            // hL7IconButton1
            //
            this.hL7IconButton1.Location = new System.Drawing.Point(370, 116);
            this.hL7IconButton1.Size = new System.Drawing.Size(180, 28);
            this.hL7IconButton1.Name = "hL7IconButton1";
            this.hL7IconButton1.Text = "Web site";
            this.hL7IconButton1.Click += new System.EventHandler(this.hL7IconButton1_Click);
            //
            // linkLabel1
            //
            this.linkLabel1.Location = new System.Drawing.Point(190, 150);
            this.linkLabel1.Size = new System.Drawing.Size(170, 18);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Text = "Open the user manual";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.btnUserManual_Click);
            //
            // panel2
            //
            this.panel2.Location = new System.Drawing.Point(10, 180);
            this.panel2.Size = new System.Drawing.Size(540, 1);
            this.panel2.Name = "panel2";
            this.panel2.BackColor = System.Drawing.Color.FromArgb(9, 40, 68);
            //
            // btnSaveConfiguration
            //
            this.btnSaveConfiguration.Location = new System.Drawing.Point(10, 192);
            this.btnSaveConfiguration.Size = new System.Drawing.Size(260, 28);
            this.btnSaveConfiguration.Name = "btnSaveConfiguration";
            this.btnSaveConfiguration.Text = "Save configuration...";
            this.btnSaveConfiguration.Click += new System.EventHandler(this.btnSaveConfiguration_Click);
            //
            // btnRestoreConfiguration
            //
            this.btnRestoreConfiguration.Location = new System.Drawing.Point(290, 192);
            this.btnRestoreConfiguration.Size = new System.Drawing.Size(260, 28);
            this.btnRestoreConfiguration.Name = "btnRestoreConfiguration";
            this.btnRestoreConfiguration.Text = "Restore configuration...";
            this.btnRestoreConfiguration.Click += new System.EventHandler(this.btnRestoreConfiguration_Click);
            //
            // clmPatId
            //
            this.clmPatId.DataPropertyName = "PatId";
            this.clmPatId.HeaderText = "Internal Id";
            this.clmPatId.Name = "clmPatId";
            this.clmPatId.Width = 60;
            this.clmPatId.Visible = false;
            //
            // clmServReqId
            //
            this.clmServReqId.DataPropertyName = "ServReqId";
            this.clmServReqId.HeaderText = "Service Request Id";
            this.clmServReqId.Name = "clmServReqId";
            this.clmServReqId.Width = 60;
            this.clmServReqId.Visible = false;
            //
            // clmReqProcId
            //
            this.clmReqProcId.DataPropertyName = "ReqProcId";
            this.clmReqProcId.HeaderText = "Procedure Row Id";
            this.clmReqProcId.Name = "clmReqProcId";
            this.clmReqProcId.Width = 60;
            this.clmReqProcId.Visible = false;
            //
            // clmShedStepId
            //
            this.clmShedStepId.DataPropertyName = "ShedStepId";
            this.clmShedStepId.HeaderText = "Step Row Id";
            this.clmShedStepId.Name = "clmShedStepId";
            this.clmShedStepId.Width = 60;
            this.clmShedStepId.Visible = false;
            //
            // clmPatientName
            //
            this.clmPatientName.DataPropertyName = "PatientName";
            this.clmPatientName.HeaderText = "Patient Name";
            this.clmPatientName.Name = "clmPatientName";
            this.clmPatientName.Width = 150;
            //
            // clmPatientId
            //
            this.clmPatientId.DataPropertyName = "PatientId";
            this.clmPatientId.HeaderText = "Patient ID";
            this.clmPatientId.Name = "clmPatientId";
            this.clmPatientId.Width = 90;
            //
            // clmPatientBirthDate
            //
            this.clmPatientBirthDate.DataPropertyName = "PatientBirthDate";
            this.clmPatientBirthDate.HeaderText = "Birth Date";
            this.clmPatientBirthDate.Name = "clmPatientBirthDate";
            this.clmPatientBirthDate.Width = 90;
            //
            // clmPatientSex
            //
            this.clmPatientSex.DataPropertyName = "PatientSex";
            this.clmPatientSex.HeaderText = "Sex";
            this.clmPatientSex.Name = "clmPatientSex";
            this.clmPatientSex.Width = 40;
            //
            // clmAccessionNumber
            //
            this.clmAccessionNumber.DataPropertyName = "AccessionNumber";
            this.clmAccessionNumber.HeaderText = "Accession No.";
            this.clmAccessionNumber.Name = "clmAccessionNumber";
            this.clmAccessionNumber.Width = 110;
            //
            // clmRequestingService
            //
            this.clmRequestingService.DataPropertyName = "RequestingService";
            this.clmRequestingService.HeaderText = "Requesting Service";
            this.clmRequestingService.Name = "clmRequestingService";
            this.clmRequestingService.Width = 110;
            //
            // clmReferringPhysician
            //
            this.clmReferringPhysician.DataPropertyName = "ReferringPhysician";
            this.clmReferringPhysician.HeaderText = "Referring Physician";
            this.clmReferringPhysician.Name = "clmReferringPhysician";
            this.clmReferringPhysician.Width = 120;
            //
            // clmRequestingPhysician
            //
            this.clmRequestingPhysician.DataPropertyName = "RequestingPhysician";
            this.clmRequestingPhysician.HeaderText = "Requesting Physician";
            this.clmRequestingPhysician.Name = "clmRequestingPhysician";
            this.clmRequestingPhysician.Width = 120;
            //
            // clmStudyInstanceUid
            //
            this.clmStudyInstanceUid.DataPropertyName = "StudyInstanceUid";
            this.clmStudyInstanceUid.HeaderText = "Study Instance UID";
            this.clmStudyInstanceUid.Name = "clmStudyInstanceUid";
            this.clmStudyInstanceUid.Width = 150;
            //
            // clmReqProcDesc
            //
            this.clmReqProcDesc.DataPropertyName = "ReqProcDesc";
            this.clmReqProcDesc.HeaderText = "Procedure";
            this.clmReqProcDesc.Name = "clmReqProcDesc";
            this.clmReqProcDesc.Width = 120;
            //
            // clmRequiredProcedureId
            //
            this.clmRequiredProcedureId.DataPropertyName = "RequiredProcedureId";
            this.clmRequiredProcedureId.HeaderText = "Procedure ID";
            this.clmRequiredProcedureId.Name = "clmRequiredProcedureId";
            this.clmRequiredProcedureId.Width = 80;
            //
            // clmModality
            //
            this.clmModality.DataPropertyName = "Modality";
            this.clmModality.HeaderText = "Modality";
            this.clmModality.Name = "clmModality";
            this.clmModality.Width = 60;
            //
            // clmScheduledStationAETitle
            //
            this.clmScheduledStationAETitle.DataPropertyName = "ScheduledStationAETitle";
            this.clmScheduledStationAETitle.HeaderText = "Station AE";
            this.clmScheduledStationAETitle.Name = "clmScheduledStationAETitle";
            this.clmScheduledStationAETitle.Width = 90;
            //
            // clmStartDate
            //
            this.clmStartDate.DataPropertyName = "StartDate";
            this.clmStartDate.HeaderText = "Start";
            this.clmStartDate.Name = "clmStartDate";
            this.clmStartDate.Width = 120;
            //
            // clmPerformingPhysician
            //
            this.clmPerformingPhysician.DataPropertyName = "PerformingPhysician";
            this.clmPerformingPhysician.HeaderText = "Performing Physician";
            this.clmPerformingPhysician.Name = "clmPerformingPhysician";
            this.clmPerformingPhysician.Width = 120;
            //
            // clmStepDescription
            //
            this.clmStepDescription.DataPropertyName = "StepDescription";
            this.clmStepDescription.HeaderText = "Step Description";
            this.clmStepDescription.Name = "clmStepDescription";
            this.clmStepDescription.Width = 120;
            //
            // clmStepId
            //
            this.clmStepId.DataPropertyName = "StepId";
            this.clmStepId.HeaderText = "Step ID";
            this.clmStepId.Name = "clmStepId";
            this.clmStepId.Width = 60;
            //
            // pps_status
            //
            this.pps_status.DataPropertyName = "pps_status";
            this.pps_status.HeaderText = "PPS Status";
            this.pps_status.Name = "pps_status";
            this.pps_status.Width = 90;
            //
            // pps_desc
            //
            this.pps_desc.DataPropertyName = "pps_desc";
            this.pps_desc.HeaderText = "PPS Description";
            this.pps_desc.Name = "pps_desc";
            this.pps_desc.Width = 110;
            //
            // pps_start_date_timeDT
            //
            this.pps_start_date_timeDT.DataPropertyName = "pps_start_datetime";
            this.pps_start_date_timeDT.HeaderText = "PPS Start";
            this.pps_start_date_timeDT.Name = "pps_start_date_timeDT";
            this.pps_start_date_timeDT.Width = 120;
            //
            // pps_end_date_timeDT
            //
            this.pps_end_date_timeDT.DataPropertyName = "pps_end_datetime";
            this.pps_end_date_timeDT.HeaderText = "PPS End";
            this.pps_end_date_timeDT.Name = "pps_end_date_timeDT";
            this.pps_end_date_timeDT.Width = 120;
            //
            // dataGridViewTextBoxColumn5
            //
            this.dataGridViewTextBoxColumn5.DataPropertyName = "PatientName";
            this.dataGridViewTextBoxColumn5.HeaderText = "Patient Name";
            this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
            this.dataGridViewTextBoxColumn5.Width = 200;
            //
            // dataGridViewTextBoxColumn6
            //
            this.dataGridViewTextBoxColumn6.DataPropertyName = "PatientID";
            this.dataGridViewTextBoxColumn6.HeaderText = "Patient ID";
            this.dataGridViewTextBoxColumn6.Name = "dataGridViewTextBoxColumn6";
            this.dataGridViewTextBoxColumn6.Width = 120;
            //
            // dataGridViewTextBoxColumn7
            //
            this.dataGridViewTextBoxColumn7.DataPropertyName = "PatientBirthDate";
            this.dataGridViewTextBoxColumn7.HeaderText = "Birth Date";
            this.dataGridViewTextBoxColumn7.Name = "dataGridViewTextBoxColumn7";
            this.dataGridViewTextBoxColumn7.Width = 120;
            //
            // dataGridViewTextBoxColumn8
            //
            this.dataGridViewTextBoxColumn8.DataPropertyName = "PatientSex";
            this.dataGridViewTextBoxColumn8.HeaderText = "Sex";
            this.dataGridViewTextBoxColumn8.Name = "dataGridViewTextBoxColumn8";
            this.dataGridViewTextBoxColumn8.Width = 50;
            //
            // clmPatientOrigin
            //
            this.clmPatientOrigin.DataPropertyName = "PatientOrigin";
            this.clmPatientOrigin.HeaderText = "Origin";
            this.clmPatientOrigin.Name = "clmPatientOrigin";
            this.clmPatientOrigin.Width = 110;
            //
            // dataGridViewTextBoxColumn30
            //
            this.dataGridViewTextBoxColumn30.DataPropertyName = "PatientName";
            this.dataGridViewTextBoxColumn30.HeaderText = "Patient Name";
            this.dataGridViewTextBoxColumn30.Name = "dataGridViewTextBoxColumn30";
            this.dataGridViewTextBoxColumn30.Width = 160;
            //
            // dataGridViewTextBoxColumn31
            //
            this.dataGridViewTextBoxColumn31.DataPropertyName = "PatientID";
            this.dataGridViewTextBoxColumn31.HeaderText = "Patient ID";
            this.dataGridViewTextBoxColumn31.Name = "dataGridViewTextBoxColumn31";
            this.dataGridViewTextBoxColumn31.Width = 100;
            //
            // dataGridViewTextBoxColumn32
            //
            this.dataGridViewTextBoxColumn32.DataPropertyName = "PatientBirthDate";
            this.dataGridViewTextBoxColumn32.HeaderText = "Birth Date";
            this.dataGridViewTextBoxColumn32.Name = "dataGridViewTextBoxColumn32";
            this.dataGridViewTextBoxColumn32.Width = 90;
            //
            // dataGridViewTextBoxColumn33
            //
            this.dataGridViewTextBoxColumn33.DataPropertyName = "PatientSex";
            this.dataGridViewTextBoxColumn33.HeaderText = "Sex";
            this.dataGridViewTextBoxColumn33.Name = "dataGridViewTextBoxColumn33";
            this.dataGridViewTextBoxColumn33.Width = 40;
            //
            // dataGridViewTextBoxColumn43
            //
            this.dataGridViewTextBoxColumn43.DataPropertyName = "StudyDate";
            this.dataGridViewTextBoxColumn43.HeaderText = "Study Date";
            this.dataGridViewTextBoxColumn43.Name = "dataGridViewTextBoxColumn43";
            this.dataGridViewTextBoxColumn43.Width = 130;
            //
            // clmStudyTime
            //
            this.clmStudyTime.DataPropertyName = "StudyTime";
            this.clmStudyTime.HeaderText = "Study Time";
            this.clmStudyTime.Name = "clmStudyTime";
            this.clmStudyTime.Width = 130;
            this.clmStudyTime.Visible = false;
            //
            // dataGridViewTextBoxColumn34
            //
            this.dataGridViewTextBoxColumn34.DataPropertyName = "AccessionNumber";
            this.dataGridViewTextBoxColumn34.HeaderText = "Accession No.";
            this.dataGridViewTextBoxColumn34.Name = "dataGridViewTextBoxColumn34";
            this.dataGridViewTextBoxColumn34.Width = 110;
            //
            // dataGridViewTextBoxColumn38
            //
            this.dataGridViewTextBoxColumn38.DataPropertyName = "ModalitiesInStudy";
            this.dataGridViewTextBoxColumn38.HeaderText = "Modalities";
            this.dataGridViewTextBoxColumn38.Name = "dataGridViewTextBoxColumn38";
            this.dataGridViewTextBoxColumn38.Width = 80;
            //
            // dataGridViewTextBoxColumn41
            //
            this.dataGridViewTextBoxColumn41.DataPropertyName = "StudyInstanceUID";
            this.dataGridViewTextBoxColumn41.HeaderText = "Study Instance UID";
            this.dataGridViewTextBoxColumn41.Name = "dataGridViewTextBoxColumn41";
            this.dataGridViewTextBoxColumn41.Width = 200;
            //
            // clmNumberOfSeries
            //
            this.clmNumberOfSeries.DataPropertyName = "NumberOfStudyRelatedSeries";
            this.clmNumberOfSeries.HeaderText = "Series";
            this.clmNumberOfSeries.Name = "clmNumberOfSeries";
            this.clmNumberOfSeries.Width = 60;
            //
            // clmNumberOfImages
            //
            this.clmNumberOfImages.DataPropertyName = "NumberOfStudyRelatedInstances";
            this.clmNumberOfImages.HeaderText = "Images";
            this.clmNumberOfImages.Name = "clmNumberOfImages";
            this.clmNumberOfImages.Width = 60;
            //
            // sfdZip, ofdZip, ofd
            //
            this.sfdZip.Filter = "ZIP files (*.zip)|*.zip";
            this.sfdZip.FileName = "ModalityWorklistViewer.zip";
            this.ofdZip.Filter = "ZIP files (*.zip)|*.zip";
            this.ofd.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
            //
            // MainForm
            //
            this.ClientSize = new System.Drawing.Size(1180, 720);
            this.Controls.Add(this.tcMain);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ObtaTor Worklist Manager";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.dgvMain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPatients)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvStudies)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.pnlAbout.ResumeLayout(false);
            this.pnlStudiesPages.ResumeLayout(false);
            this.pnlAdvOptionsStudies.ResumeLayout(false);
            this.pnlAdvancedStudies.ResumeLayout(false);
            this.pnlPatientsPages.ResumeLayout(false);
            this.pnlAdvOptionsPatients.ResumeLayout(false);
            this.pnlAdvancedPatients.ResumeLayout(false);
            this.pnlMWLPages.ResumeLayout(false);
            this.pnlAdvOptions.ResumeLayout(false);
            this.pnlAdvanced.ResumeLayout(false);
            this.tpAbout.ResumeLayout(false);
            this.tpStudies.ResumeLayout(false);
            this.tpPatients.ResumeLayout(false);
            this.tpProcedures.ResumeLayout(false);
            this.tcMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
