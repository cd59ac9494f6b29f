/*
 * Turns worklist view rows into MWLEntry objects and carries form input back the other way. The
 * DataRow constructor copies each column as text, keeps -1 for null weight and height, and parses
 * the date columns into DateTime fields. The field constructor and SetValues fill only editable
 * fields, leaving the keys alone. MWLList wraps one entry per table row, in row order.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace ModalityWorklistViewer
{
    public class MWLEntry
    {
        /// <summary>
        /// Keys are held as text copied with ToString, so a null column gives an empty string.
        /// </summary>
        public string PatId { get; set; }
        public string PatientName { get; set; }
        public string PhoneNo { get; set; }
        public string Address { get; set; }
        public string PatientId { get; set; }
        public string PatientBirthDate { get; set; }
        public DateTime PatientBirthDateDT { get; set; }
        public string PatientSex { get; set; }
        /// <summary>
        /// These are -1 when the column is DBNull. The DAL treats -1 as "leave out" and 0 as a real
        /// value, so a save keeps the stored null.
        /// </summary>
        public double PatientWeight { get; set; }
        public double PatientHeight { get; set; }
        public string ServReqId { get; set; }
        public string AccessionNumber { get; set; }
        public string RequestingService { get; set; }
        public string ReferringPhysician { get; set; }
        public string RequestingPhysician { get; set; }
        public string ReqProcId { get; set; }
        public string StudyInstanceUid { get; set; }
        public string ReqProcDesc { get; set; }
        public string RequiredProcedureId { get; set; }
        public string ShedStepId { get; set; }
        public string Modality { get; set; }
        public string ScheduledStationAETitle { get; set; }
        /// <summary>
        /// The string form is for display, while StartDateDT is the form the data layer writes.
        /// </summary>
        public string StartDate { get; set; }
        public DateTime StartDateDT { get; set; }
        public string PerformingPhysician { get; set; }
        public string StepDescription { get; set; }       
        public string StepId { get; set; }
        // PPS section
        public string pps_start_datetime { get; set; }  
        public string pps_end_datetime { get; set; }
        public DateTime pps_start_datetimeDT { get; set; }
        public DateTime pps_end_datetimeDT { get; set; }
        public string performed_station_ae_title { get; set; }
        public string pps_status { get; set; }
        public string pps_desc { get; set; }

        /// <summary>
        /// Needs every column GetMWLList selects; a row without one of them makes the indexer
        /// throw.
        /// </summary>
        public MWLEntry(DataRow dr)
        {
            PatId = dr["patId"].ToString();
            PatientName = dr["patient_name"].ToString();
            PatientId = dr["patient_id"].ToString();
            PhoneNo = dr["phone_number"].ToString();
            Address = dr["address"].ToString();
            // For a midnight value, removing the time leaves the date part followed by a trailing
            // space; other times keep their full text.
            PatientBirthDate = dr["birth_date"].ToString().Replace("00:00:00", "");
            PatientSex = dr["sex"].ToString();
            PatientWeight = PatientHeight = -1d;
            if (!(dr["patient_weight"] is DBNull))
                PatientWeight = Convert.ToDouble(dr["patient_weight"].ToString());
            if (!(dr["patient_height"] is DBNull))
                PatientHeight = Convert.ToDouble(dr["patient_height"].ToString());
            ServReqId = dr["servReqId"].ToString();
            AccessionNumber = dr["accession_number"].ToString();
            ReferringPhysician = dr["referring_physicians_names"].ToString();
            RequestingPhysician = dr["requesting_physician"].ToString();
            RequestingService = dr["requesting_service"].ToString();
            ReqProcId = dr["reqProcId"].ToString();
            StudyInstanceUid = dr["study_instance_uid"].ToString();
            ReqProcDesc = dr["req_proc_desc"].ToString();
            RequiredProcedureId = dr["RPID"].ToString();
            ShedStepId = dr["shedStepId"].ToString();
            Modality = dr["modality"].ToString();
            ScheduledStationAETitle = dr["scheduled_station_ae_title"].ToString();
            StartDate = dr["start_date_time"].ToString().Replace("00:00:00", "");
            // TryParse sets res to DateTime.MinValue when the text does not parse, e.g. an empty
            // start time.
            DateTime res = new DateTime();
            DateTime.TryParse(StartDate, out res);
            StartDateDT = res;
            PerformingPhysician = dr["perf_phys_name"].ToString();
            StepDescription = dr["sched_proc_step_desc"].ToString();
            StepId = dr["sched_proc_step_id"].ToString();
            // PPS section
            pps_status = dr["pps_status"].ToString();
            pps_desc = dr["pps_desc"].ToString();
            pps_start_datetime = dr["pps_start_datetime"].ToString();
            pps_end_datetime = dr["pps_end_datetime"].ToString();
            // res is reused, but each TryParse overwrites it, so a failed parse gives MinValue
            // rather than the previous date.
            DateTime.TryParse(pps_start_datetime, out res);
            pps_start_datetimeDT = res;
            DateTime.TryParse(pps_end_datetime, out res);
            pps_end_datetimeDT = res;
        }

        /// <summary>
        /// Key properties stay null; a caller inserting with IsDuplicate true must set PatId
        /// afterwards.
        /// </summary>
        public MWLEntry(string pPatientName,string pPatientID,
            string pPhoneNo, string pAddress, string pAccNo, DateTime pBirthDate, string pSex
            , string pRequestingService, string pPhysicianReferring, string pPhysicianRequesting
            , string pStudyInstanceUID, string pRequestedProcedureDescription
            , string pModality, string pScheduledStationAETitle, DateTime pStartDate
            , string pPerformingPhysician, string pStepDescription, double pPatientWeight, double pPatientHeight) 
        {
            SetValues(pPatientName, pPatientID, pPhoneNo,  pAddress,  pAccNo,  pBirthDate,  pSex,
             pRequestingService,  pPhysicianReferring,  pPhysicianRequesting,  pStudyInstanceUID,
             pRequestedProcedureDescription,  pModality,  pScheduledStationAETitle,  pStartDate,
             pPerformingPhysician,  pStepDescription,  pPatientWeight,  pPatientHeight);
        }
        /// <summary>
        /// Copies form values onto the entry. The database keys are not touched, so a reused entry
        /// keeps its keys while its editable fields change.
        /// </summary>
        public void SetValues(string pPatientName,string pPatientID,
            string pPhoneNo, string pAddress, string pAccNo, DateTime pBirthDate, string pSex
            , string pRequestingService, string pPhysicianReferring, string pPhysicianRequesting
            , string pStudyInstanceUID, string pRequestedProcedureDescription
            , string pModality, string pScheduledStationAETitle, DateTime pStartDate
            , string pPerformingPhysician,string pStepDescription, double pPatientWeight, double pPatientHeight) 
        {
            PatientName = pPatientName;
            PatientId = pPatientID;
            PhoneNo = pPhoneNo;
            Address = pAddress;
            PatientBirthDateDT = pBirthDate;
            // Trims midnight the same way as the row constructor, so both paths give the same
            // display text.
            PatientBirthDate = pBirthDate.ToString().Replace("00:00:00","");
            PatientSex = pSex;
            PatientWeight = pPatientWeight;
            PatientHeight = pPatientHeight;
            AccessionNumber = pAccNo;
            ReferringPhysician = pPhysicianReferring;
            RequestingPhysician = pPhysicianRequesting;
            RequestingService = pRequestingService;
            StudyInstanceUid = pStudyInstanceUID;
            ReqProcDesc = pRequestedProcedureDescription;
            Modality = pModality;
            ScheduledStationAETitle = pScheduledStationAETitle;
            StartDateDT = pStartDate;
            StartDate = pStartDate.ToString().Replace("00:00:00", "");
            PerformingPhysician = pPerformingPhysician;
            StepDescription = pStepDescription;
        }

    }

    /// <summary>
    /// Builds one entry per row in row order; a row that lacks a column throws from the MWLEntry
    /// constructor.
    /// </summary>
    public class MWLList
    {
        public List<MWLEntry> MWLEntries { get; set; }

        public MWLList(DataTable MWL)
        {
            MWLEntries = new List<MWLEntry>();
            foreach (DataRow dr in MWL.Rows)
            {
                MWLEntries.Add(new MWLEntry(dr));
            }
        }

    }
}
