/*
 * Handlers on the main configuration form that back up and restore configuration archives, open
 * the user manual and support page, choose a server certificate and reset database connection
 * strings. The save and restore handlers each pick a storage type and a caption and pass both to
 * shared helpers; for HL7, the DICOM mapping checkbox decides which type is used. A restore pauses
 * running services, saves the current form, extracts the archive, reloads the form and then
 * resumes the services. The certificate handlers share _CurrentCertStore, the store number used
 * both to pick a certificate and to read its name back from the text box.
 */
using System;
using System.Windows.Forms;
using CommonControls;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using HL7MSG;

namespace HL7ServiceConfiguration
{
    public partial class MainForm : Form
    {
        private void allConfigurationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveConfigurationFiles(StorageType.AllConfigurations, "all applications");
        }

        private void hL7ServiceConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // When DICOM mapping is checked, the HL7 backup uses the combined HL7-and-mapper
            // storage type, and the caption shown to the user follows the same choice.
            StorageType storType = cbRunDICOMMapping.Checked ? StorageType.Hl7ServiceAndDICOMMapper : StorageType.HL7Service;
            string MessCaption = (cbRunDICOMMapping.Checked ? "DALVONEX ObtaTor HL7 Service and DICOM Mapper" : "HL7 Service");
            SaveConfigurationFiles(storType, MessCaption);
        }

        private void dICOMServiceConfigurationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveConfigurationFiles(StorageType.DSRSVC, "DICOM Service");
        }

        private void dICOMMapperConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveConfigurationFiles(StorageType.DICOMMapper, "DICOM Mapper");
        }

        private void userManualToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Process.Start opens the manual with its associated program and can return null
                // when no new process is started, which is why Refresh is called through the
                // null-conditional operator.
                Process prc = System.Diagnostics.Process.Start(HL7UIDefinitions.UserManualFileName);
                prc?.Refresh();
            }
            catch (Exception ex)
            {
                // A missing file or viewer lands here, and the message also shows the path that
                // was tried.
                MessageBox.Show(ex.Message + "\r\n" + HL7UIDefinitions.UserManualFileName);
            }
        }

        private void supportPortalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Process.Start("https://support-portal.example/");
        }

        private void restoreAllConfigurationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RestoreConfigurationFiles(StorageType.AllConfigurations, "all applications");
        }

        private void restoreHL7ServiceConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // This uses the same choice as the backup handler, so a restore with the checkbox in
            // the same state targets the same set of files.
            StorageType storType = cbRunDICOMMapping.Checked ? StorageType.Hl7ServiceAndDICOMMapper : StorageType.HL7Service;
            string MessCaption = (cbRunDICOMMapping.Checked ? "DALVONEX ObtaTor HL7 Service and DICOM Mapper" : "HL7 Service");

            RestoreConfigurationFiles(storType, MessCaption);
        }

        private void restoreDICOMServiceConfigurationToolStripMenuIte_Click(object sender, EventArgs e)
        {
            RestoreConfigurationFiles(StorageType.DSRSVC, "DICOM Service");
        }

        private void restoreDICOMMapperConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RestoreConfigurationFiles(StorageType.DICOMMapper, "DICOM Mapper");
        }

        /// <summary>
        /// Nothing happens if the zip dialog is cancelled. Any exception from stopping services,
        /// saving, extracting or reloading reaches the single error box below, after the inner
        /// finally has already resumed the services.
        /// </summary>
        private void RestoreConfigurationFiles(StorageType storType, string MessCaption)
        {
            if (ofdZip.ShowDialog().Equals(DialogResult.OK))
            {
                try
                {
                    // The HL7 service is counted as running only when its menu item text contains
                    // "Stop"; it is paused for a restore of everything, of HL7 (with or without the
                    // DICOM Mapper), or of the DICOM Mapper while mapping runs alongside HL7.
                    bool RestartHL7ServiceIfRunning = (storType.Equals(StorageType.AllConfigurations) || storType.Equals(StorageType.HL7Service) || storType.Equals(StorageType.Hl7ServiceAndDICOMMapper)
                        || (storType.Equals(StorageType.DICOMMapper) && cbRunDICOMMapping.Checked)) ? startHL7ToolStripMenuItem.Text.Contains("Stop") : false;
                    // The DICOM service is paused only for a full restore or a DICOM Service
                    // restore, and only while its menu item offers Stop.
                    bool RestartDICOMServiceIfRunning = ((storType.Equals(StorageType.AllConfigurations) || storType.Equals(StorageType.DSRSVC)) && (startDICOMToolStripMenuItem.Text.Contains("Stop")));
                    // Each handler is called once here to stop its service and again after the
                    // restore, also a failed one, to start it, so the two calls must stay paired and
                    // keep this order.
                    if (RestartHL7ServiceIfRunning) ServiceHandlingClicked();
                    if (RestartDICOMServiceIfRunning) DICOMServiceHandlingClicked();
                    SaveConfiguration(false);     //this is to update the currently loaded configuration file to avoid erasing the latest configurations with the restored ones 
                    // Restored files are written into the application's base directory, replacing
                    // the configuration that was just saved; the form then shows them.
                    try
                    {
                        // The restore receives the base directory, the chosen zip path and the
                        // storage type that picked which configuration files to restore.
                        ConfigStorageHandler.RestoreConfigsAndDefinitions(AppDomain.CurrentDomain.BaseDirectory, ofdZip.FileName, storType);
                        // Reloading from disk makes the form show the restored values instead of
                        // the ones that were just saved.
                        LoadConfiguration();
                    }
                    finally
                    {
                        if (RestartHL7ServiceIfRunning) ServiceHandlingClicked();
                        if (RestartDICOMServiceIfRunning) DICOMServiceHandlingClicked();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Restore ObtaTor Sender configuration",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void selectCert_Click(object sender, EventArgs e)
        {
            // The int store number is cast to StoreLocation. The selected value is written into
            // the text box, whose TextChanged handler then refreshes the certificate name.
            txtServerCertificate.Text = Certificator.SelectCertificate(true, (StoreLocation)_CurrentCertStore);
        }

        private void SwitchCertStore(RadioButton rb)
        {
            // The store number comes from the radio button's Tag, so each Tag must hold a value
            // Convert.ToInt32 accepts that also matches a StoreLocation member.
            int cert_store = Convert.ToInt32(rb.Tag);
            if (this._CurrentCertStore != cert_store)   //this is to avoid clearing the textbox if the user just clicks the current store radiobutton
            {
                // Clearing the text raises TextChanged, which updates the displayed certificate
                // name.
                txtServerCertificate.Text = "";
                _CurrentCertStore = cert_store;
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

        private void btnClearCert_Click(object sender, EventArgs e)
        {
            txtServerCertificate.Text = "";
        }

        private void txtServerCertificate_TextChanged(object sender, EventArgs e)
        {
            // These two checks are followed by the try block, which always runs and overwrites
            // txt_certName with either the parsed name or "Invalid certificate".
            if (txtServerCertificate.Text.Trim().Length == 0)
            {
                txt_certName.Text = "";
            }
            if (txtServerCertificate.Text.Trim().Equals("No PK"))
            {
                txt_certName.Text = "Invalid certificate";
            }
            try
            {
                // The Certificator is built from the text, the current store and the
                // client-verification checkbox, with an empty last argument. Any exception from
                // construction or the name lookup is caught and shown as "Invalid certificate".
                Certificator cert = new Certificator(txtServerCertificate.Text, this._CurrentCertStore, chbVerifyClientCertificate.Checked, "");
                txt_certName.Text = cert.GetServerCertName();
            }
            catch { txt_certName.Text = "Invalid certificate"; }
        }        

        private void btnRstStrs_Click(object sender, EventArgs e)
        {
            // The trimmed provider name is shown in the prompt and also decides how the reset
            // behaves; Cancel leaves both strings unchanged.
            string provider = GetProviderName().Trim();
            if (MessageBox.Show("You are about to clear the connection parameters to the " + provider + " DB.\n" +
                "The current DB will not be affected, just the connection to it.\nAre you sure?",
                "Resetting connection configuration to DB", MessageBoxButtons.OKCancel) == DialogResult.Cancel) return;
            ResetConnectionStrings(provider);            
        }

        private void ResetConnectionStrings(string provider)
        {
            // For SQLite, both the HL7 and DICOM strings point to the same DicomServer.db file in
            // the startup folder. For any other provider, both strings are left empty.
            if (provider.Equals("SQLite"))
            {
                Hl7ConnStr = "Data Source=" + Application.StartupPath + "\\DicomServer.db; Version=3;";
                DicomConnStr = Hl7ConnStr;
            }
            else
            {
                Hl7ConnStr = "";
                DicomConnStr = "";
            }
        }

        private void ReloadConnStrs_Click(object sender, EventArgs e)
        {
            // The provider is read from the "HL7ConnectionString" entry of the loaded
            // configuration; if that entry is absent, the lookup returns null and this line
            // throws.
            LoadConnectionStringToView(config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName);
        }

        public void setDefaultDB()
        {
            // The control is reset to SQLite with empty strings, and the result is saved for every
            // component at once, so the default is stored immediately.
            connectionStringControl1.initView("SQLite", "", "");
            SaveConnStringForAll();
        }

        private void btnSaveConnStrs_Click(object sender, EventArgs e)
        {
            SaveConnStringForAll();            
        }        

        protected override void Dispose(bool disposing)
        {
            // components is only disposed on an explicit Dispose call and not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
