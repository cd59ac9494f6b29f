/*
 * Event handlers and helpers of the main configuration window for database connection strings, the
 * DICOM tables, and a few menu, log and file actions. The HL7 and DICOM connection strings live in
 * the Hl7ConnStr and DicomConnStr fields. SaveConnStringForAll pushes them to the service config,
 * DicomServer.ini and companion executable configs. DAL.DBService is loaded with the HL7 string
 * before any table is read. The configuration, storage-root and DICOM-application grids share one
 * pattern: Fill* rebinds the grid, and CellClick copies a row into the edit boxes and records its
 * key. Save inserts while that key holds its "add" marker ("" or -1) and updates otherwise, then
 * Clear* and Fill* run.
 */
namespace HL7ServiceConfiguration
{
    #region Using directives

    using System;
    using System.IO;
	using System.ServiceProcess;
	using System.Diagnostics;
	using System.Configuration;
	using System.ComponentModel;
	using System.Drawing;
	using System.Threading;
	using System.Collections.Generic;
	using System.Data.SqlClient;
	using System.Management;
	using System.Windows.Forms;
    using System.Data;
    using CommonControls;
    using RZ.LicenseLib;
    using System.Security.Principal;
    using DAL;

    #endregion

    public partial class MainForm : System.Windows.Forms.Form
	{
        private void btnCheckQueueTableValidity_Click(object sender, System.EventArgs e)
        {
            // Passes true; the re-check after the repair dialog and the one at the end of
            // LoadConnectionStringToView pass false.
            CheckQueueTable(true);
        }

        private void lblQueue_Click(object sender, EventArgs e)
        {
            CreateRepairQueueTable();
        }

        /// <summary>
        /// Shows the repair dialog modally and re-checks the queue table only after the dialog has
        /// closed.
        /// </summary>
        private void CreateRepairQueueTable()
        {
            // The third argument is true only when the queue label's current text contains
            // "structure"; LoadConnectionStringToView empties that text before its own check.
            QueueTableRepair repairQueueTableForm = new QueueTableRepair(Hl7ConnStr, GetProviderName(), lblQueue.Text.Contains("structure"), txtQueueTableName.Text);
            repairQueueTableForm.ShowDialog();
            CheckQueueTable(false);
        }

        private void btnBrowseAppMappingFile_Click(object sender, System.EventArgs e)
		{
			BrowseMappingFile(this.txtAppMappingFile);
        }

		private void chbEnableAppXML_CheckedChanged(object sender, System.EventArgs e)
		{
			// The mapping file box, browse button, default checkbox and version combo are all
			// enabled or disabled together with the checkbox.
			txtAppMappingFile.Enabled = chbEnableAppXML.Checked;
            this.btnBrowseAppMappingFile.Enabled = chbEnableAppXML.Checked;
            this.chbUseDefault.Enabled = chbEnableAppXML.Checked;
            this.cbAppMessageConfiguratuionVersions.Enabled = chbEnableAppXML.Checked;
            // An app version combo with no text takes the main message version combo's selection
            // as its starting value.
            if (cbAppMessageConfiguratuionVersions.Text == "")
                cbAppMessageConfiguratuionVersions.SelectedItem = cbMessageConfiguratuionVersions.SelectedItem;
		}


        #region Database - New - Edit - Connection string

        #region Database connection strings
        #region HL7 connection string

        private void btnBuiltIn_Click(object sender, System.EventArgs e)
        {
            ConnectToBuiltInDB(false);
        }

        /// <summary>
        /// Points the HL7 connection at the RZ_DICOM_HL7 catalog on the current server. If the
        /// catalog opens, the string is adopted, saved everywhere and loaded into DBService. If
        /// opening fails, installDB.bat is edited and run, and the string is adopted without
        /// retrying the connection. It returns false only when the script step or the final
        /// DBService load throws. FromLoad true recolours the save menu item white on both success
        /// paths.
        /// </summary>
        private Boolean ConnectToBuiltInDB(Boolean FromLoad)
        {
            //connecting built in database
            //first test if the database is alrady there
            SqlConnectionStringBuilder connstr = new System.Data.SqlClient.SqlConnectionStringBuilder(Hl7ConnStr);
            // Only the catalog changes; server, credentials and other keywords come from the
            // existing string, e.g. "Data Source=srv;Initial Catalog=X" becomes "Data
            // Source=srv;Initial Catalog=RZ_DICOM_HL7".
            connstr.InitialCatalog = "RZ_DICOM_HL7";
            SqlConnection conn = new SqlConnection(connstr.ConnectionString);

            try
            {
                conn.Open();
                // Hl7ConnStr is replaced only after Open has succeeded, so a failed open leaves
                // the old string in place until the install branch sets it.
                Hl7ConnStr = connstr.ConnectionString;
                conn.Close();
                // This path returns at the end of the try, so the save and load after the catch
                // run only after the install branch.
                SaveConnStringForAll();
                DAL.DBService.LoadCurrentDBService(Hl7ConnStr, GetProviderName(), true);
                if (FromLoad)
                    toolSaveStripMenuItem.ForeColor = Color.White;
                return true;
            }
            catch (Exception)
            {
                // The read below sits outside the inner try, so an error reading the batch file
                // leaves this method as an exception instead of a message box.
                string cmdFile = System.Windows.Forms.Application.StartupPath + @"\MSSQLScripts\installDB.bat";
                string fileContent = File.ReadAllText(cmdFile);
                // The placeholder is replaced with the DataSource of the builder, i.e. the server
                // of the current HL7 string.
                fileContent = fileContent.Replace("[ServerName]", connstr.DataSource);
                // The bare script name is swapped for its quoted full path only when the startup
                // path is not already in the text, so a second run does not wrap the path again.
                if (!fileContent.Contains(Application.StartupPath))
                    fileContent = fileContent.Replace(@"RZ_DICOM_HL7_CreateDB_Script.sql", "\"" + System.Windows.Forms.Application.StartupPath + @"\MSSQLScripts\RZ_DICOM_HL7_CreateDB_Script.sql"+ "\"");
                try
                {
                    // The edited text is written back over the batch file itself before it is run.
                    File.WriteAllText(cmdFile, fileContent);

                    // With /k the command window stays open after the batch finishes, so
                    // WaitForExit below returns only when that window is closed.
                    String arguments = String.Format(@"/k ""{0}""", cmdFile);
                    Process proc = System.Diagnostics.Process.Start("cmd", arguments);
                    proc.WaitForExit();
                    proc.Close();
                    // The string is adopted without reopening the connection; the five-second
                    // Sleep then runs before the save and DBService load that follow.
                    Hl7ConnStr = connstr.ConnectionString;
                    System.Threading.Thread.Sleep(5000);
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return false;
                }
            }
            // Reached only after the install branch, because the success path returned earlier.
            SaveConnStringForAll();
            try
            {
                // This load is the only step after the install that contacts the database; if it
                // throws, the message is shown and false is returned, but the configs above have
                // already been written.
                DAL.DBService.LoadCurrentDBService(Hl7ConnStr, GetProviderName(), true);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            if (FromLoad)
                toolSaveStripMenuItem.ForeColor = Color.White;
            return true;
        }

        /// <summary>
        /// Writes the HL7 connection string and provider to the HL7 service's config, to
        /// DicomServer.ini, and to each companion executable's config that exists next to this
        /// program.
        /// </summary>
        private void SaveConnStringForAll()
        {
            // Errors while saving the HL7 service's config are swallowed, so a missing
            // "HL7ConnectionString" entry does not stop the other files from being updated.
            if (config != null)
            {
                try
                {
                    config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString = Hl7ConnStr;
                    config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName = this.GetProviderName();
                    SaveServiceConfiguration();
                }
                catch (System.Exception)
                {
                }
            }
            // The DICOM ini and the companion configs are written even when the service config is
            // null or its save threw.
            SaveDICOMConnectionString();
            SetConnectionStringInConfig(@"\ObtaTorMapper.exe");
            SetConnectionStringInConfig(@"\ObtaTorWorklistManager.exe");
            SetConnectionStringInConfig(@"\DICOMMapper.exe");


        }

        /// <summary>
        /// EXEName is appended directly to the startup path, so it must start with a backslash, as
        /// every caller's argument does. OpenExeConfiguration opens the file named by that path
        /// plus ".config".
        /// </summary>
        private void SetConnectionStringInConfig(string EXEName)
        {
            string _ConfigPath = System.Windows.Forms.Application.StartupPath + EXEName;
            
            // Executables without a .config file are skipped; unlike the HL7 service's config save,
            // exceptions here are not caught and reach the caller.
            if (System.IO.File.Exists(_ConfigPath + ".config"))
            {
                System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(_ConfigPath);
                // The named indexer returns null for a config without an HL7ConnectionString
                // entry, so such a config makes this line throw.
                config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString = Hl7ConnStr;
                config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName = this.GetProviderName();
                // Modified mode writes back only the settings that were changed.
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        #endregion
        //DICOM connection string
        private void btnDICOMServiceHandling_Click(object sender, System.EventArgs e)
        {
            DICOMServiceHandlingClicked();
        }

        private void btnInstallDICOMServer_Click(object sender, System.EventArgs e)
        {
            this.SaveDICOMConnectionString();  // needed before  started from the program (can be started without saving settings)
            Program.InstallDICOMServer();
        }
        #endregion Database connection strings
        /// <summary>
        /// Returns the first whole line of DicomServer.ini that contains "conf_id=", unchanged,
        /// e.g. "conf_id=3". It returns "" when the file is absent or no line matches. Contains
        /// matches anywhere in the line, so a line such as "# conf_id=2" also counts.
        /// </summary>
        string ReadConfIdFromDicomIni()
        {
            if (File.Exists(Application.StartupPath + @"\DicomServer.ini"))
            {
                string[] strArr = File.ReadAllLines(Application.StartupPath + @"\DicomServer.ini");
                if(strArr != null)
                {
                    for (int i = 0; i < strArr.Length; i++)
                    {
                        if (strArr[i].Contains("conf_id="))
                        {
                            return strArr[i];
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Rewrites DicomServer.ini as exactly four lines, dropping anything else it held. For
        /// SQLite with path C:\d.db and conf line "conf_id=1", it writes [DB] / conf_id=1 /
        /// filename="C:\d.db" / # ConnectionString="...". For other providers the third line is
        /// blank and the fourth is uncommented. Errors are shown and return false.
        /// </summary>
        private bool SaveDICOMConnectionString()
        {
            string provider = this.GetProviderName();
            string _iniFile = Application.StartupPath + @"\DicomServer.ini";
            try
            {
                if (!File.Exists(_iniFile))
                {
                    File.Create(_iniFile).Close();
                }

                // Slot 0 is the section header; slots 1 to 3 are filled below, and any slot left
                // empty becomes a blank line in the file.
                string[] strArr = {"[DB]", "", "", ""};
                // conf_id must be read before the write below, which replaces the file; when none
                // is found the second line stays blank.
                strArr[1] = ReadConfIdFromDicomIni();
                if (provider == "SQLite")
                {
                    strArr[2] = "filename=\"" + this.connectionStringControl1.txtSQLitePath.Text + "\"";
                    // The "# " prefix is later extended by +=, so for SQLite the ConnectionString
                    // line ends up commented out.
                    strArr[3] = "# ";
                }
                // For providers other than SQLite the slot is still "", so this yields a plain
                // ConnectionString="..." line.
                strArr[3] += "ConnectionString=\"" + DicomConnStr + "\"";
                File.WriteAllLines(_iniFile, strArr);
                return true;
            }
            catch (System.Exception ex)
            {
                // The "Additional info" part is added only when the exception message has
                // non-whitespace text.
                MessageBox.Show("Could not save DICOM connection string to \"" + _iniFile + "\"\n" + (ex.Message.Trim().Length > 0 ? "Additional info:  " + ex.Message : ""));
                return false;
            }
        }
        #endregion Database - New - Edit - Connection string

        #region Database - Dicom Configurations etc.

        /// <summary>
        /// Unlike the other Fill methods, this one reloads DBService with the current HL7 string
        /// before reading tables. When the CONFIGURATION table is missing, it clears the flag,
        /// disables the edit panel and stops. Otherwise it adds the configuration ids to the combo
        /// and selects the first. The id selection binds the grid through
        /// cbConfId_SelectedIndexChanged; with no ids, the values for id "" are bound directly.
        /// </summary>
        private void FillConfigurations()
        {
            ConfigurationTableExists = true;
            // The grid is unbound first, so a missing table leaves it empty rather than showing
            // the previous data.
            this.dgvConfigurations.DataSource = null;
            DAL.DBService.LoadCurrentDBService(Hl7ConnStr, GetProviderName(), true);
            if (!DAL.DBService.IfTableExists("CONFIGURATION"))
            {
                ConfigurationTableExists = false;
                this.pnlConfigEdit.Enabled = false;
                this.dgvConfigurations.Refresh();
                return;
            }

            List<string> ConfIDs = DBService.GetCONFIGURATIONIds();
            if (ConfIDs.Count > 0)
            {
                foreach (string Id in ConfIDs)
                {
                    // Ids already in the combo are skipped, so a call without clearing the items
                    // first does not duplicate entries.
                    if (!this.cbConfId.Items.Contains(Id))
                        this.cbConfId.Items.Add(Id);
                }
                // Callers clear the items beforehand, leaving the index at -1, so setting 0 here
                // changes the index and the grid is bound by cbConfId_SelectedIndexChanged.
                this.cbConfId.SelectedIndex = 0;
            }
            else
            {
                // With no ids there is no selection change, so the values for an empty id are
                // fetched and bound here.
                DataTable dt = DAL.DBService.GetConfigurationValues("");
                if (dt != null)
                {
                    this.dgvConfigurations.AutoGenerateColumns = false;
                    this.dgvConfigurations.DataSource = dt;
                }
            }
            this.dgvConfigurations.Refresh();
        }



        /// <summary>
        /// Rebinds the storage-root grid and rebuilds the combo of root ids that the DICOM
        /// application editor uses. The combo is cleared first, so deleted roots drop out of it.
        /// When the STORAGE_ROOTS table is missing, the edit panel is disabled and both controls
        /// stay empty.
        /// </summary>
        private void FillSTORAGE_ROOTS()
        {
            StorageRootTableExists = true;
            this.dgvStorageRoots.DataSource = null;
            this.cbAppStorageRoot.Items.Clear();
            if (!DAL.DBService.IfTableExists("STORAGE_ROOTS"))
            {
                StorageRootTableExists = false;
                this.pnlStorageRootEdit.Enabled = false;
                return;
            }

            DataTable dt = DAL.DBService.GetSTORAGE_ROOTS();
            if (dt != null)
            {
                this.dgvStorageRoots.AutoGenerateColumns = false;
                this.dgvStorageRoots.DataSource = dt;

                foreach (DataRow drow in dt.Rows)
                {
                    // Ids are stored as int, matching the Convert.ToInt32 of the selected item in
                    // btnSaveApp_Click.
                    int id = Convert.ToInt32(drow["root_dir_id"]);
                    if(!this.cbAppStorageRoot.Items.Contains(id))
                        this.cbAppStorageRoot.Items.Add(id);
                }
            }
        }

        /// <summary>
        /// Rebinds the DICOM applications grid and records which optional columns the table has.
        /// DCMProfileColumnExists later chooses " " or "None" for the profile on save. The
        /// storage-root column, label and combo are shown only when storage_root_id exists. A
        /// missing table or a null result leaves DCMProfileColumnExists false.
        /// </summary>
        private void FillDICOMApplications()
        {
            ApplicationTableExists = true;
            this.dgvDApps.DataSource = null;
            if (!DAL.DBService.IfTableExists("DICOM_APPLICATIONS"))
            {
                ApplicationTableExists = false;
                this.pnlDICOMApplicationsEdit.Enabled = false;
                DCMProfileColumnExists = false;
                return;
            }

            DataTable dt = DAL.DBService.GetDICOMApplications();
            if (dt != null)
            {
                DCMProfileColumnExists = dt.Columns.Contains("dcm_profile");
                this.dgvDApps.AutoGenerateColumns = false;
                this.dgvDApps.DataSource = dt;
                // When the column is absent, the hidden combo makes btnSaveApp_Click pass -1 as
                // the storage root id.
                bool visible = dt.Columns.Contains("storage_root_id");
                clmStorageRootId.Visible = visible;
                lblbAppStorageRoot.Visible = visible;
                cbAppStorageRoot.Visible = visible;
            }
            else
            {
                DCMProfileColumnExists = false;
            }
        }

        private void dgvDApps_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Row index -1 is the header row, which has no data to delete.
            if (e.RowIndex == -1)
                return;
            if (this.dgvDApps.Columns[e.ColumnIndex].Name == "clmDeleteApp")
            {
                // The AE title only appears in the prompt; the row is deleted by its clmAppID
                // value.
                if(MessageBox.Show("Are you sure you want to delete '" + this.dgvDApps.Rows[e.RowIndex].Cells["clmAETitle"].Value.ToString()
                    + "' application?", "Delete DICOM Application", MessageBoxButtons.YesNo)== System.Windows.Forms.DialogResult.Yes)
                {
                    DAL.DBService.DeleteDICOMApplication(Convert.ToInt32(this.dgvDApps.Rows[e.RowIndex].Cells["clmAppID"].Value));
                    // The editor is cleared after the refill, so the deleted row's id is no longer
                    // the selected application and a later save inserts instead of updating it.
                    FillDICOMApplications();
                    ClearDICOMApplication();
                }
            }
        }

        /// <summary>
        /// Returns the configuration editor to add mode: an empty selected key makes
        /// btnSaveConf_Click insert. The key box is re-enabled because selecting a row disables it.
        /// </summary>
        private void ClearConfifuration()
        {
            this._SelectedConfiguration = "";
            this.txtConfKey.Text = "";
            this.txtConfKey.Enabled = true;
            this.txtConfValue.Text = "";
            this.txtConfDescription.Text = "";

            this.txtConfKey.BackColor = Color.White;
            this.txtConfValue.BackColor = Color.White;
            this.txtConfDescription.BackColor = Color.White;

            this.btnSaveConf.Text = "Add";
        }

        /// <summary>
        /// Returns the application editor to add mode; -1 as the selected id makes btnSaveApp_Click
        /// insert.
        /// </summary>
        private void ClearDICOMApplication()
        {
            this._SelectedDICOMApplication = -1;
            this.txtAppAETitle.Text = "";
            this.txtAppHost.Text = "";
            this.txtAppPort.Text = "";
            this.txtAppAlias.Text = "";

            this.txtAppAETitle.BackColor = Color.White;
            this.txtAppHost.BackColor = Color.White;
            this.txtAppPort.BackColor = Color.White;
            this.txtAppAlias.BackColor = Color.White;

            this.btnSaveApp.Text = "Add";
            this.cbAppStorageRoot.SelectedItem = null;
        }

        private void btnNewApp_Click(object sender, EventArgs e)
        {
            ClearDICOMApplication();
        }

        private void btnSaveApp_Click(object sender, EventArgs e)
        {
            // All four boxes must be filled; empty text is the only check for AE title, host and
            // alias.
            if (txtAppAETitle.Text == "" || txtAppHost.Text == "" || txtAppPort.Text == "" || txtAppAlias.Text == "")
            {
                MessageBox.Show("Please enter all values");
                return;
            }
            try
            {
                // Only checks that the port parses as an int; the range is not limited here, and
                // the text is what gets stored.
                Convert.ToInt32(txtAppPort.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("Invalid port");
                return;
            }

            // -1 is passed when no root is chosen or when the combo is hidden because the table
            // has no storage_root_id column.
            int storageRootId = -1;
            if (cbAppStorageRoot.Visible && cbAppStorageRoot.SelectedItem != null)
                storageRootId = Convert.ToInt32(cbAppStorageRoot.SelectedItem);

            // -1 means no grid row was picked since the last clear, so a new application is
            // inserted.
            if (this._SelectedDICOMApplication == -1)
            {
                // With the dcm_profile column present a single space is stored; otherwise "None"
                // is passed.
                DAL.DBService.InsertDICOMApplication(this.txtAppAlias.Text, this.txtAppAETitle.Text, this.txtAppHost.Text, this.txtAppPort.Text,
                    (DCMProfileColumnExists) ? " " : "None", //Since the column dcm_profile can not be null a space is passed
                    storageRootId);
            }
            else
            {
                DAL.DBService.UpdateDICOMApplication(this._SelectedDICOMApplication, this.txtAppAlias.Text, this.txtAppAETitle.Text, this.txtAppHost.Text,
                    this.txtAppPort.Text, (DCMProfileColumnExists) ? " " : "None", storageRootId);
            }

            // Clearing before the refill returns the editor to add mode, so the next save does not
            // overwrite the row just saved.
            ClearDICOMApplication();
            FillDICOMApplications();
        }


        /// <summary>
        /// Copies the clicked row into the editor and switches the save button to "Update". Clicks
        /// in the delete column are left to dgvDApps_CellContentClick, and header clicks are
        /// ignored.
        /// </summary>
        private void dgvDApps_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex == -1)
                return;
            if (this.dgvDApps.Columns[e.ColumnIndex].Name != "clmDeleteApp")
            {
                // Storing the row's id here is what makes btnSaveApp_Click update instead of
                // insert.
                this._SelectedDICOMApplication = Convert.ToInt32(this.dgvDApps.Rows[e.RowIndex].Cells["clmAppID"].Value);
                this.txtAppAETitle.Text = this.dgvDApps.Rows[e.RowIndex].Cells["clmAETitle"].Value.ToString();
                this.txtAppHost.Text = this.dgvDApps.Rows[e.RowIndex].Cells["clmDAHost"].Value.ToString();
                this.txtAppPort.Text = this.dgvDApps.Rows[e.RowIndex].Cells["clmDAPort"].Value.ToString();
                this.txtAppAlias.Text = this.dgvDApps.Rows[e.RowIndex].Cells["clmAlias"].Value.ToString();

                // Backgrounds are reset after the boxes are filled, so any colour set while
                // filling is cleared.
                this.txtAppAETitle.BackColor = Color.White;
                this.txtAppHost.BackColor = Color.White;
                this.txtAppPort.BackColor = Color.White;
                this.txtAppAlias.BackColor = Color.White;

                // A null or empty storage root in the row clears the combo selection; otherwise
                // the combo text is set to the id.
                if (this.dgvDApps.Rows[e.RowIndex].Cells["clmStorageRootId"].Value != null && this.dgvDApps.Rows[e.RowIndex].Cells["clmStorageRootId"].Value.ToString() != "")
                    this.cbAppStorageRoot.Text = this.dgvDApps.Rows[e.RowIndex].Cells["clmStorageRootId"].Value.ToString();
                else
                    this.cbAppStorageRoot.SelectedItem = null;

                this.btnSaveApp.Text = "Update";
            }
        }

        private void txtDICOMAppTextChanged(object sender, EventArgs e)
        {
            (sender as TextBox).BackColor = HL7UIDefinitions.ChangedBackground;
        }

        /// <summary>
        /// Fills the connection string control from the service config and DicomServer.ini. An
        /// empty HL7 string is replaced by the default SQLite string before anything is read from
        /// the ini. The DICOM string comes from the last ini line containing "ConnectionString",
        /// with the key, quotes and '#' removed. E.g. # ConnectionString="Data Source=x" becomes "
        /// Data Source=x", and the leading space is kept.
        /// </summary>
        private void LoadConnectionStringToView(string ProviderName)
        {
            this.lblQueue.Text = "";
            lblQueue.Visible = false;
            //Database connection
            //HL7 connection string

            string HL7ConnectionString = config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString;
            // An empty HL7 string falls back to the default SQLite string and is saved to every
            // config.
            if (HL7ConnectionString == "")
            {
                // On this path SaveConnStringForAll also writes DicomServer.ini, so the file read
                // below exists afterwards.
                HL7ConnectionString = this.connectionStringControl1.DefaultSQLiteStr;
                this.Hl7ConnStr = HL7ConnectionString;
                this.SaveConnStringForAll();
            }
            //DICOM connection string
            string line = "";
            // ReadAllLines throws when DicomServer.ini is absent; the loop keeps overwriting the
            // value, so the last matching line wins.
            foreach (string _line in System.IO.File.ReadAllLines(Application.StartupPath + @"\DicomServer.ini"))
            {
                if (_line.Contains("ConnectionString"))
                {
                    // Every quote and '#' in the line is removed, including any inside the
                    // connection string itself.
                    line = _line.Replace("ConnectionString=", "").Replace("\"", "").Replace("#", "");
                }
            }

            this.connectionStringControl1.initView(ProviderName, line, HL7ConnectionString);

            // The queue check runs after the label was emptied and hidden above and after the
            // control has been initialised.
            CheckQueueTable(false);
        }
        #endregion Database - New - Edit - Connection string

        #region Database - TEST tab

        private void btnEcho_Click(object sender, EventArgs e)
        {
            // The configuration id selected in cbConfId, or any when none is; the certificate name
            // is read even for a non-secure echo, but only required when Secure is checked.
            string certType = DBService.GetCONFIGURATIONValue(cbConfId.Text, "cert_subject_name", false).Trim();
            // The certificate name is required only for a secure echo; a blank value stops the
            // echo before anything is sent.
            if (this.chbSecureEcho.Checked && certType=="")
            {
                MessageBox.Show("Please select Dicom Certificate Name on the DICOM Configuration table under: cert_subject_name");
                return;
            }

            // The log goes to HL7\LOGS under the user's Documents folder, which is created when
            // missing.
            string logPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), @"HL7\LOGS");
            if (!System.IO.Directory.Exists(logPath))
            {
                System.IO.Directory.CreateDirectory(logPath);
            }
            logPath = System.IO.Path.Combine(logPath, "LastEchoToDICOMApplication.log");

            try
            {
                // The 10 is passed straight through to SendEcho.
                string echoResult = DICOMHandler.Echo.SendEcho(logPath, "HL7", this.txtAppAETitle.Text.Trim(), this.txtAppHost.Text.Trim(), Convert.ToUInt16(this.txtAppPort.Text.Trim()), 10, this.chbSecureEcho.Checked, certType);
                // An empty result means the echo succeeded; any other text is shown as the failure
                // reason.
                if (echoResult != string.Empty)
                {
                    MessageBox.Show("C-ECHO failed.\r\n" + echoResult + "\r\nSee log in " + logPath);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("C-ECHO succeeded.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region DICOM Options tab
        private void btnSelectReceivedFolder_Click(object sender, EventArgs e)
        {
            if (fbdStoreMessagesFolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen folder is copied only when the dialog returns OK; cancelling keeps
                // the current path.
                txtPathToSaveFiles.Text = fbdStoreMessagesFolder.SelectedPath;
            }
        }
        #endregion

        #region Service Remote Application tab
        private void btnRemApplBrowseOutgoingFolderPath_Click(object sender, EventArgs e)
        {
            if(this.fbdBrowseOutgoungHotFolder.ShowDialog()== System.Windows.Forms.DialogResult.OK)
            {
                // As with the received folder, the path changes only on OK.
                this.txtRemApplOutgoingFolderPath.Text = fbdBrowseOutgoungHotFolder.SelectedPath;
            }
        }
        #endregion

        #region Form Events

        private void MainForm_Resize(object sender, System.EventArgs e)
        {
            // OnMinimized runs only when the window state has become Minimized, not on other
            // resizes.
            if (this.WindowState == FormWindowState.Minimized)
            {
                OnMinimized();
            }
        }

        private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Closing from the Exit menu item also raises FormClosing, so it passes through this
			// prompt.
			DialogResult result = MessageBox.Show("Are you sure?", "Exit HL7 Service Configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

			switch(result)
			{
				case DialogResult.Yes:
                    // CheckTotalChanged(true) runs before the form is allowed to close.
                    this.CheckTotalChanged(true);
					break;
				case DialogResult.No:
					// Cancelling the event keeps the form open.
					e.Cancel = true;
					break;
			}

        }
        #endregion


        private void btnOpenInNotepad_Click(object sender, System.EventArgs e)
        {
            OpenFileForEdit("msgRules", this.cbMessageConfiguratuionVersions.Text);
        }

        /// <summary>
        /// Joins FileName and MsgVersion with no separator, e.g. "msgRules" + "_v1" gives
        /// "msgRules_v1" in the startup folder. Notepad opens it only when the file exists;
        /// otherwise nothing happens and no message is shown.
        /// </summary>
        private void OpenFileForEdit(string FileName, string MsgVersion)
        {
            string fName = Path.Combine(Application.StartupPath, FileName + MsgVersion);
            if (File.Exists(fName))
            {
                Process proc = new Process();
                proc.StartInfo.FileName = "Notepad";
                proc.StartInfo.Arguments = fName;
                proc.Start();
            }
        }

		private void btnOpenSegDefsInNotepad_Click(object sender, System.EventArgs e)
		{
			// Same as the message rules button, using the main version combo with the segDefs
			// prefix.
			OpenFileForEdit("segDefs", this.cbMessageConfiguratuionVersions.Text);
		}

		private void btnOpenAppMsgRulesInNotepad_Click(object sender, System.EventArgs e)
		{
			// The App buttons use the application version combo instead of the main one.
			OpenFileForEdit("msgRules", this.cbAppMessageConfiguratuionVersions.Text);
		}

		private void btnOpenAppSegDefsInNotepad_Click(object sender, System.EventArgs e)
		{
			OpenFileForEdit("segDefs", this.cbAppMessageConfiguratuionVersions.Text);
			
		}

        #region NOT Added event to contextMenu
        private void minimizeToTrayToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnMinimized();
		}

		#region Help Menu Stuff
        
		private void aboutToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			About aboutBox = new About();
			aboutBox.ShowDialog();
		}

		private void registerToolStripMenuItem_Click(object sender, EventArgs e)
        {
			OpenRegisterScreen();
		}

		private void btnRegister_Click(object sender, EventArgs e)
        {
			OpenRegisterScreen();
		}

		private void OpenRegisterScreen()
        {
			// The expiration label's text is passed along, or "NotRelevant" when the label is
			// empty.
			Register reg = new Register(Program._license, lblExpirationDays.Text == "" ? "NotRelevant" : lblExpirationDays.Text);
			reg.ShowDialog();
			// Nothing changes unless the dialog reports activation; only then is a new License
			// built and checked.
			if (reg.WasActivated)
            {
                Program._license = new RZ.LicenseLib.License();
				if (Program._license.Check())
                {
					// A passing check hides both register entry points and empties the expiration
					// label.
					btnRegister.Visible = false;
					registerToolStripMenuItem.Visible = false;
					lblExpirationDays.Text = "";

				}
				else
                {
					btnRegister.Visible = true;
					registerToolStripMenuItem.Visible = true;
				}
			}
		}
        #endregion NOT Added event to contextMenu
        #endregion

        #region Menu Strip event
        private void toolSaveStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveConfigClick();
        }

        private void toolExitStripMenuItem_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, so the confirmation prompt still applies.
            this.Close();
        }

        private void startHL7ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ServiceHandlingClicked();
        }

        private void startDICOMToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DICOMServiceHandlingClicked();
        }
        #endregion

        #region Configuration manipulation
        private void btnNewConf_Click(object sender, EventArgs e)
        {
            ClearConfifuration();
        }

        /// <summary>
        /// Copies the clicked row into the editor and records its key, which puts the editor in
        /// update mode. The key box is disabled, so an update always saves under the key of the row
        /// that was picked. Clicks in the delete column are handled by
        /// dgvConfigurations_CellContentClick.
        /// </summary>
        private void dgvConfigurations_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex == -1)
                return;
            if (this.dgvConfigurations.Columns[e.ColumnIndex].Name != "clmDeleteConf")
            {
                this._SelectedConfiguration = this.dgvConfigurations.Rows[e.RowIndex].Cells["clmConfKey"].Value.ToString();
                this.txtConfKey.Text = this.dgvConfigurations.Rows[e.RowIndex].Cells["clmConfKey"].Value.ToString();
                this.txtConfKey.Enabled = false;
                this.txtConfValue.Text = this.dgvConfigurations.Rows[e.RowIndex].Cells["clmConfValue"].Value.ToString();
                this.txtConfDescription.Text = this.dgvConfigurations.Rows[e.RowIndex].Cells["clmConfDescription"].Value.ToString();
                

                this.txtConfKey.BackColor = Color.White;
                this.txtConfValue.BackColor = Color.White;
                this.txtConfDescription.BackColor = Color.White;

                this.btnSaveConf.Text = "Update";
                

            }
        }

        private void dgvConfigurations_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex == -1)
                return;
            if (this.dgvConfigurations.Columns[e.ColumnIndex].Name == "clmDeleteConf")
            {
                if (MessageBox.Show("Are you sure you want to delete '" + this.dgvConfigurations.Rows[e.RowIndex].Cells["clmConfKey"].Value.ToString()
                    + "' key from configuration?", "Delete Configuration key", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    // The key is deleted from the configuration id currently shown in the combo.
                    DAL.DBService.DeleteConfigurationKey(this.cbConfId.Text, this.dgvConfigurations.Rows[e.RowIndex].Cells["clmConfKey"].Value.ToString());
                    // Clearing the items lets FillConfigurations re-add the ids and select index
                    // 0, which fires the rebind. The view therefore returns to the first id even
                    // if another was selected.
                    this.cbConfId.Items.Clear();
                    FillConfigurations();
                    ClearConfifuration();
                }
            }
        }

        private void btnSaveConf_Click(object sender, EventArgs e)
        {
            if (this.txtConfKey.Text == "")
            {
                MessageBox.Show("Please enter key name!");
                return;
            }
            // An empty selected key means add mode: the key must not already exist under the
            // current configuration id.
            if (this._SelectedConfiguration == "")
            {
                // With true as the third argument, "***NotExists***" is the value compared against
                // to tell a missing key; any other result counts as an existing key. The key is
                // trimmed for this check only.
                if (DAL.DBService.GetCONFIGURATIONValue(this.cbConfId.Text, this.txtConfKey.Text.Trim(), true) != "***NotExists***")
                {
                    MessageBox.Show("Such key name exists already!");
                    return;
                }
                DAL.DBService.InsertCONFIGURATIONValue(this.cbConfId.Text, this.txtConfKey.Text, this.txtConfValue.Text, this.txtConfDescription.Text);
            }
            else
            {
                // In update mode the key box is disabled, so its text is still the key of the
                // selected row.
                DAL.DBService.UpdateCONFIGURATIONValue(this.cbConfId.Text, this.txtConfKey.Text, this.txtConfValue.Text, this.txtConfDescription.Text);
            }

            ClearConfifuration();
            // The combo is emptied so the refill re-adds the ids and the index change rebinds the
            // grid to the first id.
            this.cbConfId.Items.Clear();
            FillConfigurations();
        }

        #endregion Configuration manipulation

        #region Control Receiving Mapping Files

        private void btnGetMappingFiles_Click(object sender, EventArgs e)
        {
            BrowseMappingFile(txtDICOMMappingFile);
        }
        #endregion

        /// <summary>
        /// Any id change first returns the editor to add mode, then binds that id's values. A null
        /// result leaves the previous binding in place.
        /// </summary>
        private void cbConfId_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ClearConfifuration();
            DataTable dt = DAL.DBService.GetConfigurationValues(this.cbConfId.Text);
            if (dt != null)
            {
                this.dgvConfigurations.AutoGenerateColumns = false;
                this.dgvConfigurations.DataSource = dt;
            }
        }

        /// <summary>
        /// Copies the clicked row's id and path into the editor and switches the save button to
        /// "Update"; the delete column and header row are skipped.
        /// </summary>
        private void dgvStorageRoots_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex == -1)
                return;
            if (this.dgvStorageRoots.Columns[e.ColumnIndex].Name != "clmDeleteStorageRoot")
            {
                this._SelectedStorageRootId = Convert.ToInt32(this.dgvStorageRoots.Rows[e.RowIndex].Cells["clmStorRootId"].Value);
                this.txtStorageRootPath.Text = this.dgvStorageRoots.Rows[e.RowIndex].Cells["clmStorageRootPath"].Value.ToString();

                this.txtStorageRootPath.BackColor = Color.White;

                this.btnSaveStorageRoot.Text = "Update";
            }
        }

        private void dgvStorageRoots_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex == -1)
                return;
            if (this.dgvStorageRoots.Columns[e.ColumnIndex].Name == "clmDeleteStorageRoot")
            {
                if (MessageBox.Show("Are you sure you want to delete '" + this.dgvStorageRoots.Rows[e.RowIndex].Cells["clmStorageRootPath"].Value.ToString()
                    + "' storage root?", "Delete Storage Root", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    // Refilling after deletion also rebuilds the storage root combo used by the
                    // DICOM application editor.
                    DAL.DBService.DeleteStorageRoot(Convert.ToInt32(this.dgvStorageRoots.Rows[e.RowIndex].Cells["clmStorRootId"].Value));
                    FillSTORAGE_ROOTS();
                    // Clearing resets the selected id to -1, so the deleted row's id is not reused
                    // by a later save.
                    ClearStorageRoot();
                }
            }
        }

        /// <summary>
        /// Returns the storage root editor to add mode; -1 as the selected id makes
        /// btnSaveStorageRoot_Click insert.
        /// </summary>
        private void ClearStorageRoot()
        {
            this._SelectedStorageRootId = -1;
            this.txtStorageRootPath.Text = "";

            this.txtStorageRootPath.BackColor = Color.White;

            this.btnSaveStorageRoot.Text = "Add";
        }

        private void btnNewStorageRoot_Click(object sender, EventArgs e)
        {
            ClearStorageRoot();
        }

        private void txtStorageRootPath_TextChanged(object sender, EventArgs e)
        {
            (sender as TextBox).BackColor = HL7UIDefinitions.ChangedBackground;
        }

        private void btnSaveStorageRoot_Click(object sender, EventArgs e)
        {
            // An empty path is the only input that is refused.
            if (txtStorageRootPath.Text == "")
            {
                MessageBox.Show("Please enter path");
                return;
            }

            // -1 means no row was picked since the last clear, so a new root is inserted.
            if (this._SelectedStorageRootId == -1)
            {
                DAL.DBService.InsertStorageRoot(txtStorageRootPath.Text);
            }
            else
            {
                DAL.DBService.UpdateStorageRoot(_SelectedStorageRootId, txtStorageRootPath.Text);
            }

            // Clearing before the refill returns to add mode and keeps the next save from updating
            // the same row.
            ClearStorageRoot();
            FillSTORAGE_ROOTS();
        }

        private void btnEditDCMprofiles_Click(object sender, EventArgs e)
        {
            // The wait cursor stays on while the profile editor is shown modally and returns to
            // the default after the editor closes.
            this.Cursor = Cursors.WaitCursor;
            EditDCMProfilesForm EditForm = new EditDCMProfilesForm();
            EditForm.ShowDialog();
            this.Cursor = Cursors.Default;
        }


        #region Log Control

        private void btnStopLogging_Click(object sender, EventArgs e)
        {
            // The command is sent only when a controller exists and the service is running;
            // otherwise the click does nothing and shows no message.
            if (DICOMController != null)
            {
                if (DICOMController.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    try
                    {
                        // Stop sends custom command 132; restart below sends 131.
                        DICOMController.ExecuteCommand(132);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Log can not be stopped!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        private void btnRestartLogging_Click(object sender, EventArgs e)
        {
            // The restart is confirmed first, because the prompt warns that an active log will be
            // erased.
            if (MessageBox.Show("This will restart the log file. If the log was already active it will be erased", "DICOM log restarting", MessageBoxButtons.OKCancel,
                MessageBoxIcon.Warning) == DialogResult.OK)
            {
                if (DICOMController != null)
                {
                    if (DICOMController.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                    {
                        try
                        {
                            DICOMController.ExecuteCommand(131);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Log can not be started!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
            }
        }
        #endregion Log Control

        #region Save configuration

        /// <summary>
        /// Nothing happens unless a zip path is chosen. SaveConfiguration(false) runs first, and
        /// then the zip is built from the application base directory with the given storage type.
        /// An exception from either step is shown with MessCaption in the title.
        /// </summary>
        private void SaveConfigurationFiles(StorageType storType, string MessCaption)
        {
            if (this.sfdZip.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    this.SaveConfiguration(false);
                    ConfigStorageHandler.ZipConfigsAndDefinitions(AppDomain.CurrentDomain.BaseDirectory, this.sfdZip.FileName, storType);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Save " + MessCaption + " configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        #endregion

	}
}
