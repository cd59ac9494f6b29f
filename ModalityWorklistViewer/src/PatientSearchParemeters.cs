using System;

namespace ModalityWorklistViewer
{
    /// <summary>
    /// Described the parameters to search for a patient. Can also be used for recently chosen parameters
    /// </summary>
    public class PatientSearchParemeters
    {
        #region Public Properties
        /// <summary>
        /// Patient ID to search for
        /// </summary>
        public string PatientId { get; set; }
        /// <summary>
        /// Sex of a patient
        /// </summary>
        public string PatientSex { get; set; }
        /// <summary>
        /// Name of a patient
        /// </summary>
        public string PatientName { get; set; }
        /// <summary>
        /// Is birth date provided
        /// </summary>
        public bool IsPatientBirthDate { get; set; }
        /// <summary>
        /// Patient birth date provided. Valid only if IsPatientBirthDate is true
        /// </summary>
        public DateTime PatientBirthDate { get; set; }
        /// <summary>
        /// Origin of the searched patient
        /// </summary>
        public Origin PatientOrigin { get; set; }
        /// <summary>
        /// Default constructor
        /// </summary>
        public PatientSearchParemeters()
        {
            // Text criteria start empty rather than null, so they can be read without null checks.
            PatientName = string.Empty;
            PatientId = string.Empty;
            PatientSex = string.Empty;
            // Birth date starts off, so PatientBirthDate keeps its default value and is valid only
            // once this flag is set. PatientOrigin is left at the enum's default.
            IsPatientBirthDate = false;
        }
        #endregion
    }
}
