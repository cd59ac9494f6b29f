/*
 * Holds the filter values for a worklist search, which GetMWLList turns into WHERE conditions on
 * the worklist view. Each text field left as an empty string adds no condition. Dates apply only
 * when their flag is set, and Period applies only when neither date flag is set.
 */
using System;

namespace ModalityWorklistViewer
{
    /// <summary>
    /// stores the DICOM C-FIND filter to be sent by the server
    /// </summary>
    public class MWLSearchParemeters
    {
        public string PatientName { get; set; }
        public string InternalId { get; set; }
        public string PatientId { get; set; }
        public string AccessionNumber { get; set; }
        public string Modality { get; set; }
        public string ScheduledStationAETitle { get; set; }
        public string RequestedProcedureDescription { get; set; }
        public SearchPeriod Period { get; set; }
        public bool IsFromDate { get; set; }
        public DateTime FromDate { get; set; }
        public bool IsToDate { get; set; }
        public DateTime ToDate { get; set; }
        /// <summary>
        /// "EVERYTHING" and empty both mean no status filter. "AWAITING" selects rows with no
        /// performed status, and any other text must match exactly.
        /// </summary>
        public string status { get; set; }

        /// <summary>
        /// The constructor sets every string to empty, rather than leaving it null, so the query
        /// builder's comparisons with string.Empty skip untouched fields.
        /// </summary>
        public MWLSearchParemeters()
        {
            PatientName = string.Empty;
            InternalId = string.Empty;
            PatientId = string.Empty;
            AccessionNumber = string.Empty;
            Modality = string.Empty;
            ScheduledStationAETitle = string.Empty;
            RequestedProcedureDescription = string.Empty;
            Period = SearchPeriod.None;
            IsFromDate = false;
            IsToDate = false;
            status = string.Empty;
        }
    }
}
