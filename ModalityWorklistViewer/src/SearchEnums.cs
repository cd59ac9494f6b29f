namespace ModalityWorklistViewer
{
    /// <summary>
    /// The worklist search's period, in the order of cbPeriod's items (MainForm casts the index).
    /// None sets no period.
    /// </summary>
    public enum SearchPeriod { None, Today, ThisWeek, ThisMonth, ThisYear }

    /// <summary>
    /// Where the searched patients come from, in the order of cbPatientOrigin's items: both, the
    /// DICOM files (CFIND_PATIENT_VIEW) or the worklist's own patients (N_PATIENT).
    /// </summary>
    public enum Origin { All, DICOM_FILES, N_PATIENT }
}
