using CommonControls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ModalityWorklistViewer
{
    /// <summary>
    /// Describes a single patient entry (a row in the patients list grid)
    /// </summary>
    public class PatientEntry
    {
        #region Public Properties
        /// <summary>
        /// Patient internal ID
        /// </summary>
        public int PatId { get; set; }
        /// <summary>
        /// What is the origin of the patient record
        /// </summary>
        public string PatientOrigin { get; set; }
        /// <summary>
        /// Patient Name
        /// </summary>
        public string PatientName { get; set; }
        /// <summary>
        /// Patient ID
        /// </summary>
        public string PatientID { get; set; }
        /// <summary>
        /// Patient birth date represented as a string
        /// </summary>
        public string PatientBirthDate { get; set; }
        /// <summary>
        /// Patient birth date represented as DateTime
        /// </summary>
        public DateTime PatientBirthDateDT { get; set; }
        /// <summary>
        /// Patient sex
        /// </summary>
        public string PatientSex { get; set; }
        /// <summary>
        /// Patient weight. Optional
        /// </summary>
        public double PatientWeight { get; set; }
        /// <summary>
        /// Patient height. Optional
        /// </summary>
        public double PatientHeight { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor with a DataRow parameter
        /// </summary>
        /// <param name="dr">Data row from a datatable</param>
        public PatientEntry(DataRow dr)
        {
            // Each listed column must exist in the row, or the indexer throws. PatId must convert
            // to an int.
            PatId = Convert.ToInt32(dr["PatId"]);
            PatientName = dr["PatientName"].ToString();
            PatientID = dr["PatientID"].ToString();
            PatientSex = dr["PatientSex"].ToString();
            PatientBirthDate = dr["PatientBirthDate"].ToString();
            PatientOrigin = dr["PatientOrigin"].ToString();

            // Birth dates are expected as yyyyMMdd, for example 19850317. If parsing fails, the
            // result is DateTime.MinValue rather than an exception.
            DateTime.TryParseExact(PatientBirthDate, "yyyyMMdd", new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.None, out DateTime pbd);
            PatientBirthDateDT = pbd;
            // The display string uses the current culture's date and time format. Only a literal
            // midnight time text is removed, so the result depends on that culture.
            PatientBirthDate = PatientBirthDateDT.ToString().Replace("00:00:00", "");
            // Weight and height are optional. A DBNull column leaves the value at 0.
            try
            {
                // If a conversion throws, the remaining assignments are skipped and the values
                // stay at 0.
                if (!(dr["patient_weight"] is DBNull))
                    PatientWeight = Convert.ToDouble(dr["patient_weight"].ToString());
                if (!(dr["patient_height"] is DBNull))
                    PatientHeight = Convert.ToDouble(dr["patient_height"].ToString());
            }
            catch { }
        }
        /// <summary>
        /// Full constructor
        /// </summary>
        /// <param name="pPatId">Internal patient ID</param>
        /// <param name="pPatientName">Patient name</param>
        /// <param name="pPatientID">Patient ID</param>
        /// <param name="pBirthDate">Patient birth date</param>
        /// <param name="pSex">Patient Sex</param>
        /// <param name="pPatientWeight">Patient weight</param>
        /// <param name="pPatientHeight">Patient height</param>
        /// <param name="pOrigin">Session/Patients/Studies</param>
        public PatientEntry(int pPatId, string pPatientName, string pPatientID, DateTime pBirthDate, string pSex, double pPatientWeight, double pPatientHeight, string pOrigin)
        {
            // Unlike the DataRow constructor, this path stores the birth date string as yyyyMMdd.
            SetValues(pPatId, pPatientName, pPatientID, pBirthDate, pSex, pPatientWeight, pPatientHeight, pOrigin);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Sets the values of the instance
        /// </summary>
        /// <param name="pPatId">Internal patient ID</param>
        /// <param name="pPatientName">Patient name</param>
        /// <param name="pPatientID">Patient ID</param>
        /// <param name="pBirthDate">Patient birth date</param>
        /// <param name="pSex">Patient Sex</param>
        /// <param name="pPatientWeight">Patient weight</param>
        /// <param name="pPatientHeight">Patient height</param>
        /// <param name="pOrigin">Origin Session/Patients/Studies</param>
        public void SetValues(int pPatId, string pPatientName, string pPatientID, DateTime pBirthDate, string pSex, double pPatientWeight, double pPatientHeight, string pOrigin)
        {
            PatId = pPatId;
            PatientName = pPatientName;
            PatientID = pPatientID;
            PatientSex = pSex;
            PatientBirthDate = pBirthDate.ToString("yyyyMMdd");
            PatientBirthDateDT = pBirthDate;
            PatientOrigin = pOrigin;
            PatientWeight = pPatientWeight;
            PatientHeight = pPatientHeight;
        }
        #endregion
    }
    /// <summary>
    /// Represent a list of patients (data grid)
    /// </summary>
    public class PatientsList
    {
        #region public properties
        /// <summary>
        /// Patients
        /// </summary>
        public List<PatientEntry> PatientsEntries { get; set; }
        #endregion
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Patients">All Datarows of the patients query, each represents a patient</param>
        public PatientsList(DataTable Patients, bool AllSources)
        {
            // Rows are processed in table order, and the list keeps that order apart from the
            // replacements below.
            PatientsEntries = new List<PatientEntry>();

            PatientEntry newEntry = null;
            PatientEntry previousEntry = null;
            foreach (DataRow dr in Patients.Rows)
            {
                newEntry = new PatientEntry(dr);
                // Replacement happens only when all sources are shown and the row comes from the
                // N_PATIENT origin. Other rows are always appended, even if they duplicate an
                // earlier entry.
                if (AllSources && (newEntry.PatientOrigin == "N_PATIENT"))
                {
                    // The search runs from the newest entry backwards, so the most recent matching
                    // entry is the one replaced.
                    for (int i = PatientsEntries.Count - 1; i >= 0; --i)
                    {
                        previousEntry = PatientsEntries[i];
                        // A match needs ID, name, sex and parsed birth date to be equal, using
                        // case-sensitive string comparison. Two unparseable birth dates both
                        // become MinValue and therefore compare equal.
                        if (newEntry.PatientID == previousEntry.PatientID &&
                            newEntry.PatientName == previousEntry.PatientName &&
                            newEntry.PatientSex == previousEntry.PatientSex &&
                            newEntry.PatientBirthDateDT == previousEntry.PatientBirthDateDT)
                        {
                            // Only one earlier entry is removed per row. If rows are A(study), B,
                            // A(patient), the result is B, A(patient), because the replacement is
                            // appended at the end instead of taking the removed entry's position.
                            PatientsEntries.Remove(previousEntry);
                            break;
                        }
                    }
                }
                PatientsEntries.Add(newEntry);
            }
        }
        #endregion
    }
}
