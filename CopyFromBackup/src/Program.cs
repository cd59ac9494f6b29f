/*
 * Takes a folder path as the first command-line argument and copies a fixed set of configuration
 * and definition files into a CleanDefinitions subfolder, along with any msgRules.* and segDefs.*
 * files. It then rebuilds five SQLite views in that folder's DicomServer.db. Main assigns both
 * static folder fields before calling CopyFileToCleanDefinitions and UpdateViews, and both of
 * those methods depend on them. The files are copied before the views are rewritten, so the copied
 * database keeps the view definitions it had before the run. Copy and view errors are discarded,
 * so the program ends without reporting them.
 */
using System;
using System.IO;

namespace CopyFromBackup
{
    class Program
    {
        /// <summary>
        /// Destination folder, the CleanDefinitions subfolder of the argument folder; Main assigns
        /// it before any copy is attempted.
        /// </summary>
        static string _CleanCopyFolder;
        static string _CurrentFolder;
        static void Main(string[] args)
        {
            // With no argument, or with a path that is not an existing directory, the program
            // exits without copying or touching the database.
            if (args.Length > 0)
            {
                _CurrentFolder = args[0];
                if (Directory.Exists(_CurrentFolder))
                {
                    _CleanCopyFolder = Path.Combine(_CurrentFolder, "CleanDefinitions");
                    if (!Directory.Exists(_CleanCopyFolder))
                    {
                        Directory.CreateDirectory(_CleanCopyFolder);
                    }
                    // Each name is resolved against the argument folder; the helper skips names
                    // that are not present there, so an absent file does not stop the rest of the
                    // list.
                    CopyFileToCleanDefinitions("ObtaTorMapper.exe.config");
                    CopyFileToCleanDefinitions("ObtaTorReceiver.exe.config");

                    CopyFileToCleanDefinitions("ObtaTorSender.exe.config");
                    CopyFileToCleanDefinitions("ObtaTorService.exe.config");
                    CopyFileToCleanDefinitions("ObtaTorWorklistManager.exe.config");
                    CopyFileToCleanDefinitions("DICOMMapper.exe.config");
                    CopyFileToCleanDefinitions("DicomServer.ini");

                    CopyFileToCleanDefinitions("hl7types.xml");
                    CopyFileToCleanDefinitions("ModalityCodes.txt");
                    CopyFileToCleanDefinitions("ProcedureDescription.txt");

                    CopyFileToCleanDefinitions("built_in_mapping.HL7KIT");
                    // The database is copied here, before UpdateViews alters the original, so the
                    // copy holds the views as they were.
                    CopyFileToCleanDefinitions("DicomServer.db");
                    CopyFileToCleanDefinitions("DICOMDefinitions.xml");
                    // GetFiles returns full paths, and FileInfo.Name strips them to bare names
                    // that the helper recombines with both folders; for example C:\x\msgRules.abc
                    // becomes msgRules.abc and is copied to C:\x\CleanDefinitions\msgRules.abc.
                    foreach (var item in Directory.GetFiles(_CurrentFolder, "msgRules.*"))
                    {
                        CopyFileToCleanDefinitions(new FileInfo(item).Name);
                    }
                    foreach (var item in Directory.GetFiles(_CurrentFolder, "segDefs.*"))
                    {
                        CopyFileToCleanDefinitions(new FileInfo(item).Name);
                    }
                    UpdateViews();
                }
            }
        }

        /// <summary>
        /// Opens DicomServer.db in the argument folder through the DAL service and replaces each
        /// view by dropping it and then creating it again. If the database file is absent, nothing
        /// happens.
        /// </summary>
        private static void UpdateViews()
        {
            if (File.Exists(Path.Combine(_CurrentFolder, "DicomServer.db")))
            {
                // A failure stops the remaining statements and the exception is discarded. Views
                // after the failing statement keep their old definitions, and a view whose CREATE
                // failed stays dropped.
                try
                {
                    DAL.DBService.LoadCurrentDBService("Data Source=" + Path.Combine(_CurrentFolder, "DicomServer.db") + "; Version=3;", "SQLite", false);
                    DAL.DBService.ExecuteQuery(@"DROP View IF EXISTS CFIND_ScheduledProcedureStepSequence_VIEW;", false);
                    // The start and end timestamps are split into a date part and a
                    // strftime('%H%M%S') six-digit time with no separators, while the full values
                    // are also exposed as columns.
                    DAL.DBService.ExecuteQuery(@"CREATE VIEW CFIND_ScheduledProcedureStepSequence_VIEW AS SELECT id, modality, scheduled_station_ae_title AS ScheduledStationAETitle, date(start_date_time) AS ScheduledProcedureStepStartDate, perf_phys_name AS ScheduledPerformingPhysicianName, req_proc_id AS ScheduledProcedureStepSequence, strftime('%H%M%S',start_date_time) AS ScheduledProcedureStepStartTime, sched_proc_step_desc AS ScheduledProcedureStepDescription, sched_proc_step_id AS ScheduledProcedureStepID, NULL AS ScheduledPerformingPhysiciansName, NULL AS ScheduledStationName, NULL AS ScheduledProcedureStepLocation, NULL AS PreMedication, id as ScheduledProtocolCodeSequence, start_date_time AS ScheduledProcedureStepStartDateTime, date(end_date_time) AS ScheduledProcedureStepEndDate, strftime('%H%M%S',end_date_time) AS ScheduledProcedureStepEndTime, end_date_time AS DateTime FROM SCHED_PROC_STEP;", false);
                    DAL.DBService.ExecuteQuery(@"DROP View IF EXISTS CMOVE_STUDY_VIEW;", false);
                    // Each CMOVE view builds file_path by concatenating the CONFIGURATION value
                    // for key root_dir, a backslash and rel_path. The cross join gives one row per
                    // file per matching configuration row, and no rows if root_dir is missing.
                    DAL.DBService.ExecuteQuery(@"CREATE VIEW CMOVE_STUDY_VIEW AS SELECT DISTINCT patient_name AS PatientsName, patient_id AS PatientID, study_id AS StudyID, strftime('%Y%m%d', DICOM_FILES.study_date_time) AS StudyDate, accession_number AS AccessionNumber, study_instance_uid AS StudyInstanceUID, (CONFIGURATION.Value || '\' || DICOM_FILES.rel_path) AS file_path, sop_class_uid AS SOPClassUID, transfer_syntax_uid AS TransferSyntaxUID, sop_instance_uid AS SOPInstanceUID FROM DICOM_FILES CROSS JOIN CONFIGURATION WHERE (CONFIGURATION.[Key] = 'root_dir');", false);
                    DAL.DBService.ExecuteQuery(@"DROP View IF EXISTS CMOVE_SERIES_VIEW;", false);
                    DAL.DBService.ExecuteQuery(@"CREATE VIEW CMOVE_SERIES_VIEW AS SELECT DISTINCT patient_name AS PatientsName, patient_id AS PatientID, study_id AS StudyID, strftime('%Y%m%d', study_date_time) AS StudyDate, accession_number AS AccessionNumber, study_instance_uid AS StudyInstanceUID, modality AS Modality, series_number AS SeriesNumber, series_instance_uid AS SeriesInstanceUID, (CONFIGURATION.Value || '\' || DICOM_FILES.rel_path) AS file_path, sop_class_uid as SOPClassUID, transfer_syntax_uid as TransferSyntaxUID, sop_instance_uid as SOPInstanceUID FROM DICOM_FILES CROSS JOIN CONFIGURATION WHERE (CONFIGURATION.Key = 'root_dir');", false);
                    DAL.DBService.ExecuteQuery(@"DROP View IF EXISTS CMOVE_PATIENT_VIEW;", false);
                    DAL.DBService.ExecuteQuery(@"CREATE VIEW CMOVE_PATIENT_VIEW AS SELECT DISTINCT DICOM_FILES.patient_name AS PatientsName, DICOM_FILES.patient_id AS PatientID, (CONFIGURATION.Value || '\' || DICOM_FILES.rel_path) AS file_path, sop_class_uid as SOPClassUID, transfer_syntax_uid as TransferSyntaxUID, sop_instance_uid as SOPInstanceUID FROM DICOM_FILES CROSS JOIN CONFIGURATION WHERE (CONFIGURATION.Key = 'root_dir');", false);
                    DAL.DBService.ExecuteQuery(@"DROP View IF EXISTS CMOVE_IMAGE_VIEW;", false);
                    DAL.DBService.ExecuteQuery(@"CREATE VIEW CMOVE_IMAGE_VIEW AS SELECT DISTINCT patient_name AS PatientsName, patient_id AS PatientID, study_id AS StudyID, strftime('%Y%m%d', study_date_time) AS StudyDate, accession_number AS AccessionNumber, study_instance_uid AS StudyInstanceUID, modality AS Modality, series_number AS SeriesNumber, series_instance_uid AS SeriesInstanceUID, instance_number AS InstanceNumber, sop_class_uid AS SOPClassUID, sop_instance_uid AS SOPInstanceUID, (CONFIGURATION.Value || '\' || DICOM_FILES.rel_path) AS file_path, transfer_syntax_uid as TransferSyntaxUID FROM DICOM_FILES CROSS JOIN CONFIGURATION WHERE (CONFIGURATION.Key = 'root_dir');", false);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Copies one file by bare name from the argument folder into CleanDefinitions, overwriting
        /// any earlier copy. A missing source is skipped and any copy error is ignored.
        /// </summary>
        private static void CopyFileToCleanDefinitions(string FileName)
        {
            try
            {
                string ssource = Path.Combine(_CurrentFolder, FileName);
                if (File.Exists(ssource))
                {
                    string sdestination = Path.Combine(_CleanCopyFolder, FileName);
                    File.Copy(ssource, sdestination, true);
                }
            }
            catch
            {

            }
        }
    }
}
