/*
 * Asks whether to create the worklist views and, on Update, passes each ViewsScript string to the
 * DAL as a separate call, in array order. Each string holds a single CREATE OR ALTER VIEW, because
 * SQL Server requires CREATE VIEW to start its batch; the ALTER form lets the script run again
 * over views that already exist. WORKLIST_VIEW joins each scheduled step through its procedure and
 * service request to the patient, and gives the performed-step columns as typed NULLs.
 * CFIND_STUDY_VIEW groups DICOM_FILES by study and patient fields, counts distinct series and all
 * rows, and joins each study's distinct modalities with commas, such as CT,MR.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ModalityWorklistViewer
{
    /// <summary>
    /// Shown when the SQL Server database lacks the worklist views: creates (or replaces) the views
    /// that the SQL Server data layer selects from, one batch per UpdateDBWithNewObjects call.
    /// DialogResult is OK when every batch ran.
    /// </summary>
    public class UpdateDBForm : Form
    {
        // The SQL Server views script, as the SQLite and MySQL schemas in DAL/sql define them;
        // dates in the C-FIND views are yyyyMMdd text, as the SQL Server data layer compares them.
        private static readonly string[] ViewsScript =
        {
            "CREATE OR ALTER VIEW WORKLIST_VIEW AS SELECT N_PATIENT.id AS patId, patient_id, patient_name, birth_date, sex, patient_weight, patient_height, phone_number, address, " +
            "REQUESTED_PROCEDURE.id AS reqProcId, study_instance_uid, req_proc_desc, REQUESTED_PROCEDURE.req_proc_id AS RPID, SERVICE_REQUEST.id AS servReqId, accession_number, " +
            "referring_physicians_names, requesting_physician, requesting_service, SCHED_PROC_STEP.id AS shedStepId, modality, scheduled_station_ae_title, start_date_time, " +
            "perf_phys_name, sched_proc_step_desc, sched_proc_step_id, CAST(NULL AS datetime) AS pps_start_datetime, CAST(NULL AS datetime) AS pps_end_datetime, " +
            "CAST(NULL AS varchar(16)) AS performed_station_ae_title, CAST(NULL AS varchar(16)) AS pps_status, CAST(NULL AS varchar(64)) AS pps_desc " +
            "FROM SCHED_PROC_STEP JOIN REQUESTED_PROCEDURE ON SCHED_PROC_STEP.req_proc_id = REQUESTED_PROCEDURE.id " +
            "JOIN SERVICE_REQUEST ON REQUESTED_PROCEDURE.service_request_id = SERVICE_REQUEST.id JOIN N_PATIENT ON SERVICE_REQUEST.patient_internal_id = N_PATIENT.id",
            "CREATE OR ALTER VIEW CFIND_PATIENT_VIEW AS SELECT DISTINCT patient_name AS PatientName, patient_id AS PatientID, patient_sex AS PatientSex, " +
            "CONVERT(char(8), patient_birth_date, 112) AS PatientBirthDate FROM DICOM_FILES",
            "CREATE OR ALTER VIEW CFIND_STUDY_VIEW AS SELECT patient_name AS PatientName, patient_id AS PatientID, patient_sex AS PatientSex, " +
            "CONVERT(char(8), patient_birth_date, 112) AS PatientBirthDate, accession_number, accession_number AS AccessionNumber, " +
            "(SELECT STRING_AGG(m.modality, ',') FROM (SELECT DISTINCT modality FROM DICOM_FILES d WHERE d.study_instance_uid = f.study_instance_uid) m) AS ModalitiesInStudy, " +
            "study_instance_uid AS StudyInstanceUID, CONVERT(char(8), study_date_time, 112) AS StudyDate, COUNT(DISTINCT series_instance_uid) AS NumberOfStudyRelatedSeries, " +
            "COUNT(*) AS NumberOfStudyRelatedInstances, study_id AS StudyID FROM DICOM_FILES f " +
            "GROUP BY patient_name, patient_id, patient_sex, patient_birth_date, accession_number, study_instance_uid, study_date_time, study_id"
        };

        private Browser_DAL _Browser_DAL;
        private Button btnUpdate, btnClose;

        public UpdateDBForm(Browser_DAL dal)
        {
            _Browser_DAL = dal;
            Controls.Add(new Label
            {
                Text = "The database lacks the worklist views (WORKLIST_VIEW, CFIND_PATIENT_VIEW, CFIND_STUDY_VIEW). Create them now?",
                Location = new Point(10, 10), Size = new Size(380, 40)
            });
            btnUpdate = new Button { Text = "Update database", Location = new Point(170, 60), Size = new Size(120, 28) };
            btnUpdate.Click += new EventHandler(btnUpdate_Click);
            // Close carries DialogResult Cancel, so it ends the dialog without touching the
            // database; Escape does the same through CancelButton.
            btnClose = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(300, 60), Size = new Size(90, 28) };
            Controls.Add(btnUpdate);
            Controls.Add(btnClose);
            CancelButton = btnClose;
            Text = "Update database";
            ClientSize = new Size(400, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                // An exception stops the loop. Views made by earlier batches stay and later ones
                // are not made, and a second click runs all three again.
                foreach (string batch in ViewsScript)
                    _Browser_DAL.UpdateDBWithNewObjects(batch);
            }
            catch (Exception ex)
            {
                // The form stays open without an OK result, so the caller sees OK only after every
                // batch has succeeded.
                MessageBox.Show("Database update failed.\r\n" + ex.Message);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
