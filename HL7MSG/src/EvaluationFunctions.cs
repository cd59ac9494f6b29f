using System;

namespace HL7MSG
{
    /// <summary>
    /// The licence's expiry date told as text for the programs' start and main windows.
    /// </summary>
    public static class EvaluationFunctions
    {
        /// <summary>Days before the expiry date from which the "will expire" notice is given.</summary>
        public const int WarningDays = 14;

        /// <summary>
        /// True with a message when the licence has expired; false with a "will expire" message
        /// within WarningDays of the date; false and "" otherwise. DateTime.MinValue means no expiry.
        /// </summary>
        public static bool IsLicenseExpired(DateTime expirationDate, ref string message)
        {
            message = "";
            if (expirationDate == DateTime.MinValue)
                return false;
            int daysLeft = (int)Math.Ceiling((expirationDate.Date.AddDays(1) - DateTime.Now).TotalDays);
            if (daysLeft <= 0)
            {
                message = "Your licence expired on " + expirationDate.ToShortDateString() + ".";
                return true;
            }
            if (daysLeft <= WarningDays)
                message = "Your licence will expire in " + daysLeft + (daysLeft == 1 ? " day" : " days") + " (" + expirationDate.ToShortDateString() + ").";
            return false;
        }
    }
}
