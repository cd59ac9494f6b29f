/*
 * Holds a patient's phone number, address and SSN as three settable strings, all filled at
 * construction.
 */
namespace ModalityWorklistViewer
{
    public class AdditionalPatientData
    {
        #region public properties
        public string PhoneNo { get; set; }
        public string Address { get; set; }
        public string SSN { get; set; }
        #endregion
        /// <summary>
        /// Stores each argument as given, with no checks, so null or empty values pass through
        /// unchanged.
        /// </summary>
        public AdditionalPatientData( string pPhoneNo, string pAddress, string pSSN)
        {
            PhoneNo = pPhoneNo;
            Address = pAddress;
            SSN = pSSN;
        }
    }
}
