/*
 * Starts the receiver's Windows Forms app. It removes a nested event log registry key if one
 * exists, checks the license, and then opens the main form. If the check fails with anything other
 * than a near-expiry message, any error is shown and the registration dialog opens. The license is
 * then reloaded, and the app exits if it still fails its check. The final evaluation message is
 * passed to MainForm.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using RZ.LicenseLib;
using Microsoft.Win32;
using HL7MSG;


namespace HL7Receiver
{
    static class Program
    {
       /// <summary>
       /// Shared license state; Main replaces this instance after registration, so code that reads
       /// it later sees the reloaded license.
       /// </summary>
       public static License _license=new License();
      

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
          
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);


           CheckRegistry();
           string EvalMessage="";
           if (!CheckLicense(ref EvalMessage))
           {
             
               // A "will expire" message means the license is still usable, so startup continues
               // without registration.
               if (EvalMessage.Contains("will expire"))
                {
                    //proceed
                }

               else
                {
                    if (EvalMessage != "")
                        MessageBox.Show(EvalMessage, "ObtaTor Receiver error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    Register RegisterForm = new Register(_license, EvalMessage);
                    RegisterForm.ShowDialog();
                    // A fresh instance is needed so that whatever the registration dialog saved is
                    // read again.
                    _license = new License();
                    if (!_license.Check())
                    {
                        MessageBox.Show("Your application hasn't been activated!",
                                     "ObtaTor Receiver error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // Refills EvalMessage for the reloaded license, so the warning below and
                    // MainForm reflect its expiry status.
                    EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref EvalMessage);
               }
            }
           // Near-expiry text is not shown in a message box here; MainForm receives it instead.
           if (EvalMessage != "" && !EvalMessage.Contains("will expire"))
           {
               MessageBox.Show(EvalMessage, "ObtaTor Receiver", MessageBoxButtons.OK, MessageBoxIcon.Warning);
           }
           
           Application.Run(new MainForm(EvalMessage));
        }
     
        static void CheckRegistry()
        {
            string keyName = @"SYSTEM\CurrentControlSet\Services\EventLog\RZHL7";
            // The whole RZHL7 key is deleted only when it contains a subkey that is also named
            // RZHL7.
            RegistryKey nested = Registry.LocalMachine.OpenSubKey(keyName + @"\RZHL7");
            if (nested != null)
            {
                 nested.Close();
                 Registry.LocalMachine.DeleteSubKeyTree(keyName);
            }
            
        }

        /// <summary>
        /// EvalMessage is reset first. The result is true only when the expiry check reports not
        /// expired and leaves the message empty. When Check fails, the hardware, file, code and
        /// date conditions can return false before that.
        /// </summary>
        static bool CheckLicense(ref string EvalMessage)
        {
            EvalMessage = "";
            if (!_license.Check())
            {

                // A hardware mismatch needs both hashes non-blank and different after trimming.
                // EvalMessage stays empty, so Main goes straight to registration without an error
                // box.
                if (_license._LicHash != null && _license._LicHash.Trim() != ""
                        && _license._PCHash != null && _license._PCHash.Trim() != ""
                        && _license._LicHash.Trim() != _license._PCHash.Trim())
                {

                    MessageBox.Show("Your license Hardware Data is not valid for that computer"
                        , "ObtaTor Receiver"
                        , MessageBoxButtons.OK
                        , MessageBoxIcon.Information);
                    return false;
                }
                else if (!_license.LicenseFileExists || _license.ActivationCode == null || _license.ExpirationDate == DateTime.MinValue)
                {

                    return false;
                }
                else if (EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref EvalMessage)) return false;

                else if (EvalMessage == "") return true;
                else return false;

            }
            else
            {
                if (EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref EvalMessage)) return false;

                else if (EvalMessage == "") return true;
                else return false;
            }
        }


    }

}
