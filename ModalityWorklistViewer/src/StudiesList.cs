/*
 * Holds the filters for a study search and turns query result rows into study entries.
 * GetStudiesList in the SQLite data access class reads a StudySearchParemeters object, builds a
 * query on CFIND_STUDY_VIEW and hands the resulting table to the StudiesList constructor, which
 * makes one StudyEntry per row. A StudyEntry can also be built from separate values, and then its
 * dates are turned into DICOM-style text.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace ModalityWorklistViewer
{
    /// <summary>
    /// Empty strings and false flags mean "do not filter on this field"; the constructor sets every
    /// filter to that state.
    /// </summary>
    public class StudySearchParemeters
    {
        public String PatientName { get; set; } 
        public String PatientId { get; set; }
        public String PatientSex { get; set; }
        /// <summary>
        /// GetStudiesList reads PatientBirthDate only while this flag is true, and it compares
        /// dates only, so the time of day is ignored.
        /// </summary>
        public Boolean IsPatientBirthDate { get; set; }
        public DateTime PatientBirthDate { get; set; }
        public String AccessionNumber { get; set; }
        public String Modality { get; set; }
        /// <summary>
        /// FromDate and ToDate are read only while their flags are set. Each bound is inclusive and
        /// compared by date only, and either bound can be used alone.
        /// </summary>
        public Boolean IsFromDate { get; set; }
        public DateTime FromDate { get; set; }
        public Boolean IsToDate { get; set; }
        public DateTime ToDate { get; set; }
        public StudySearchParemeters()
        {
            PatientName = String.Empty;
            PatientId = String.Empty;
            PatientSex = String.Empty;
            IsPatientBirthDate = false;
            AccessionNumber = String.Empty;
            Modality = String.Empty;
            // FromDate, ToDate and PatientBirthDate are left at DateTime's default value here.
            // That does no harm because the false flags keep them out of the query.
            IsFromDate = false;
            IsToDate = false;
        }
    }

    /// <summary>
    /// One study row. Dates are held as text and can be read from a view row or from separate
    /// values.
    /// </summary>
    public class StudyEntry
    {

        //PATIENT
        public String PatientID { get; set; }
        public String PatientName { get; set; }
        public String PatientSex { get; set; }
        public String PatientBirthDate { get; set; }
        public DateTime PatientBirthDateDT { get; set; }

        //REQUEST
        public String AccessionNumber { get; set; }
        
        //STACK
        public String ModalitiesInStudy { get; set; }
        public String StudyDate { get; set; }
        public String StudyTime { get; set; }
        public String StudyInstanceUID { get; set; }
        public String NumberOfStudyRelatedSeries { get; set; }
        public String NumberOfStudyRelatedInstances { get; set; }
        public String StudyID { get; set; }

        //========================================================
        public StudyEntry(DataRow dr)
        {
            // The column names must match the view's columns, or the DataRow indexer throws.
            // DBNull values become empty strings through ToString.
            PatientName = dr["PatientName"].ToString();
            PatientID = dr["PatientID"].ToString();
            PatientSex = dr["PatientSex"].ToString();
            PatientBirthDate = dr["PatientBirthDate"].ToString();
            AccessionNumber = dr["AccessionNumber"].ToString();
            ModalitiesInStudy = dr["ModalitiesInStudy"].ToString();
            StudyInstanceUID = dr["StudyInstanceUID"].ToString();
            StudyDate = dr["StudyDate"].ToString();
            StudyTime = dr["StudyDate"].ToString();
            NumberOfStudyRelatedSeries = dr["NumberOfStudyRelatedSeries"].ToString();
            NumberOfStudyRelatedInstances = dr["NumberOfStudyRelatedInstances"].ToString();
            StudyID = dr["StudyID"].ToString();
        }

        public StudyEntry(String pPatientName, String pPatientID,String pAccNo, DateTime pBirthDate, String pSex, String pStudyInstanceUID, String pModalitiesInStudy, String pNumberOfStudyRelatedSeries,DateTime pStudyDate,String pStudyID, String pNumberOfStudyRelatedInstances)
        {
            SetValues(pPatientName, pPatientID, pAccNo, pBirthDate, pSex, pStudyInstanceUID, pModalitiesInStudy, pNumberOfStudyRelatedSeries, pStudyDate, pStudyID, pNumberOfStudyRelatedInstances);

        }

        /// <summary>
        /// Both the value constructor and callers that refresh an existing entry use this method,
        /// so each text field is overwritten here.
        /// </summary>
        public void SetValues(String pPatientName, String pPatientID,String pAccNo, DateTime pBirthDate, String pSex, String pStudyInstanceUID, String pModalitiesInStudy, String pNumberOfStudyRelatedSeries,DateTime pStudyDate,String pStudyID, String pNumberOfStudyRelatedInstances)
        {
            PatientName = pPatientName;
            PatientID = pPatientID;
            PatientSex = pSex;
            // yyyyMMdd is the DICOM date form, the same form the patient query produces for birth
            // dates.
            PatientBirthDate = pBirthDate.ToString("yyyyMMdd");
            AccessionNumber = pAccNo;
            ModalitiesInStudy = pModalitiesInStudy;
            StudyInstanceUID = pStudyInstanceUID;
            // Four-digit year, two-digit month and two-digit day with no separators, which is the
            // form of the view's StudyDate text.
            StudyDate = pStudyDate.ToString("yyyyMMdd");
            // Example: a time of 14:05:09.250 gives "140509.250". The dot is written as a literal
            // and the fraction keeps three digits.
            StudyTime = pStudyDate.ToString("HHmmss.fff");
            NumberOfStudyRelatedSeries = pNumberOfStudyRelatedSeries;
            NumberOfStudyRelatedInstances = pNumberOfStudyRelatedInstances;
            StudyID = pStudyID;
        }
    }

    public class StudiesList
    {
        public List<StudyEntry> StudiesEntries { get; set; }

        /// <summary>
        /// One entry per table row, in the table's order.
        /// </summary>
        public StudiesList(DataTable Studies)
        {
            // A new list is made on each construction, so an empty table gives an empty list, not
            // null.
            StudiesEntries = new List<StudyEntry>();
            foreach (DataRow Dr in Studies.Rows)
            {
                StudiesEntries.Add(new StudyEntry(Dr));
            }
        }
    }
}
