/*
 * Runs a startup license check for the mapping editor, then opens the main form. Main calls
 * CheckLicense on the shared _license; on failure it shows the Register dialog, builds a new
 * License and checks once more, and exits if that also fails. EvalMessage carries the expiry text
 * from EvaluationFunctions through each step and is handed to MainFrm. A message containing "will
 * expire" never blocks startup or raises the warning box; it only reaches the main form.
 */
using System;
using System.Windows.Forms;
using HL7MSG;
using RZ.LicenseLib;

namespace HL7MappingApplication
{
    static class Program
    {
        /// <summary>
        /// Shared by CheckLicense and the Register dialog; Main replaces it after registration.
        /// </summary>
        public static RZ.LicenseLib.License _license = new RZ.LicenseLib.License();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string EvalMessage = "";

            // A false result whose message says "will expire" skips registration, so a
            // soon-to-expire license still starts normally.
            if (!CheckLicense(ref EvalMessage) && !EvalMessage.Contains("will expire"))
            {
                if (EvalMessage != "")
                {
                    MessageBox.Show(EvalMessage, "ObtaTor Mapper error",
                           MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                Register rFrm = new Register(_license, EvalMessage);
                rFrm.ShowDialog();

                // The post-dialog check runs on a fresh instance, not the one Register received.
                _license = new RZ.LicenseLib.License();
                if (!_license.Check())
                {
                    MessageBox.Show("Your application hasn't been activated!", "ObtaTor Mapper error",
                       MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                else
                {
                    // Refills EvalMessage so an expired or expiring activation is reported below.
                    EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref EvalMessage);
                }
            }
            if (EvalMessage!="" && !EvalMessage.Contains("will expire"))
            {
                MessageBox.Show(EvalMessage, "ObtaTor Mapper", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Only the first command-line argument is passed to MainFrm; any others are ignored.
            if (args.Length!=0)
                Application.Run(new MainFrm(args[0],EvalMessage));
            else
                Application.Run(new MainFrm(EvalMessage));

            
        }

        private static bool CheckLicense(ref string EvalMessage)
        {
            EvalMessage = "";
            if (!_license.Check())
            {
                // Both hashes present and different means the license belongs to another machine;
                // EvalMessage stays empty, so Main opens Register without a second error box.
                if (_license._LicHash != null && _license._LicHash.Trim() != "" &&
                    _license._PCHash != null && _license._PCHash.Trim() != "" &&
                    _license._LicHash.Trim() != _license._PCHash.Trim())
                {
                    MessageBox.Show("Your license Hardware Data is not valid for that computer", "ObtaTor Mapper error",
                       MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // Only a license file with an activation code and a set expiry date gets the
                // expiry check here.
                if (_license.LicenseFileExists && _license.ActivationCode != null && _license.ExpirationDate != DateTime.MinValue)
                {
                    if (EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref EvalMessage))
                    {
                        return false;
                    }
                    else
                    {
                        // The licence file exists with a dated code but failed the check, so this
                        // succeeds only if the expiry check sets no message; an undated code that
                        // fails the check never passes.
                        return EvalMessage == "";
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Even a passing check returns false when the expiry function sets any message,
                // such as a "will expire" warning, which Main then lets through at its first
                // condition.
                if (EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref EvalMessage))
                {
                    return false;
                }
                else
                {
                    return EvalMessage == "";
                }
            }
        }

    }
}
