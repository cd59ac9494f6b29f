/*
 * Desktop entry point that checks the license, optionally stops or installs a DICOM Windows
 * service, and then opens or initializes the configuration form. Main first handles the "Install"
 * argument, then single-instance detection, then the "-f" service stop, then licensing, and
 * finally chooses between showing MainForm and only calling setDefaultDB. The static _license is
 * shared by Main and CheckLicense and is replaced after the registration dialog, so later checks
 * use the new object.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HL7MSG;
using Utilities;
using System.Threading;
using System.ServiceProcess;
using System.Diagnostics;
using RZ.LicenseLib;

namespace HL7ServiceConfiguration
{
    static class Program
    {


        /// <summary>
        /// Shared license state; Main swaps in a new instance after registration, so CheckLicense
        /// must run before that swap.
        /// </summary>
        public static RZ.LicenseLib.License _license = new RZ.LicenseLib.License();

        /// <summary>
        /// Returns true after bringing an already running instance to the front, which makes Main
        /// exit without opening a second window.
        /// </summary>
        static bool PassIfActive()
        {
            if (AppCatcher.FindApp())
            {
                AppCatcher.BringToFront();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main( string[] opt)
        {
            if (opt.Length > 0 && opt[0] == "Install")
            {
                // "Install" only relaunches the configuration executable with "-f" so the database
                // is reset, and this process exits.
                Process.Start(Path.Combine(Application.StartupPath, "ZiKiTServiceConfiguration.exe"), "-f");
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            bool Evaluation = false;
            

            if (PassIfActive())
                return;                                      
            
            // Must run before licensing so a running service releases the database before any
            // reset.
            HandleDICOMServer(opt);

            string Message = "";

            // CheckLicense returns false whenever it sets a message, so a warning containing "will
            // expire" is let through here instead of forcing registration.
            if (!CheckLicense(ref Message) && !Message.Contains("will expire"))
            {
                if (Message != "")
                    MessageBox.Show(Message, "HL7 Service Configuration error", MessageBoxButtons.OK, MessageBoxIcon.Hand);

                Register reg = new Register(_license, Message);
                reg.ShowDialog();
                // A fresh License object is created so the check below does not reuse the instance
                // handed to the dialog.
                _license = new RZ.LicenseLib.License();

                if (!_license.Check())
                {
                    MessageBox.Show("Your application hasn't been activated!", "HL7 Service Configuration error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    StopDICOMServer();
                    return;
                }
                Evaluation = reg.WasEvaluated;
                // Refreshes Message for the newly registered license so it can be shown below.
                HL7MSG.EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref Message);

            }

            if (Message != "" && !Message.Contains("will expire"))
                MessageBox.Show(Message, "HL7 Service Configuration", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

            // Set by "-f" or by an evaluation started in the dialog; in both cases the form is
            // never run and only the default database is set.
            bool NewConfig = ((opt.Length > 0 && opt[0] == "-f") || Evaluation);

            MainForm frm = new MainForm(NewConfig, Message);
            
            // Minim is set before the branch, but it only matters when Application.Run shows the
            // form.
            if (opt.Length > 0 && opt[0] == "-m")
                frm.Minim = true;

            if (NewConfig)
                frm.setDefaultDB();
            else
                Application.Run(frm);
           
        }

        /// <summary>
        /// Any error, such as a service that is not installed, is swallowed; the finally block
        /// still releases the controller. Stop is requested without waiting for the service to
        /// finish.
        /// </summary>
        static void StopDICOMServer()
        {
            ServiceController dicomsvc = null;
            try
            {
                dicomsvc = new ServiceController(@"DALVONEX ObtaTor DICOM Service");
                if (dicomsvc.Status == ServiceControllerStatus.Running)
                {
                    dicomsvc.Stop();
                }
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                if (dicomsvc != null)
                {
                    dicomsvc.Close();
                    dicomsvc.Dispose();
                }
            }       

        }

        /// <summary>
        /// When the configuration is being reset, stops the running DICOM service so that the database is not in use,
        /// unless a license request of the service is pending.
        /// </summary>
        static void HandleDICOMServer(string[] opt)
        {
            // If caller is asking to reset the DB then first try and determine if there is a service running that
            // is using the db and in use otherwise DB reset will fail.  If running the service then attempt to shut
            // it down before resetting the db to free up the file.
            if (opt.Length > 0 && opt[0] == "-f")
            {
                ServiceController dicomsvc = null;
                dicomsvc = new ServiceController(@"DALVONEX ObtaTor DICOM Service");
                ServiceControllerStatus status = ServiceControllerStatus.Stopped;
                try
                {
                    status = dicomsvc.Status;
                }
                catch (InvalidOperationException)
                {
                    // The service is not installed, so it holds no database: nothing to stop.
                }
                // A pending license request file in the startup folder leaves the service running.
                if (!File.Exists(Application.StartupPath + "\\dsrsvc_license_request.txt"))
                {
                    if (status == ServiceControllerStatus.Running)
                    {
                        dicomsvc.Stop();
                        // Stop returns without waiting, so this fixed pause gives the service time
                        // to release the database file.
                        Thread.Sleep(5000);
                    }
                }
                dicomsvc.Close();
            }

        }

        /// <summary>
        /// Makes the batch file point at the executable in the startup folder, then runs it and
        /// blocks until the command window is closed.
        /// </summary>
        public static void InstallDICOMServer()
        {
            string batPath = Application.StartupPath + @"\installService.bat";
            string text = File.ReadAllText(batPath);
            // With startup path C:\App, "DicomServer.exe" becomes "\"C:\App\DicomServer.exe\""; on
            // a later run the path is already present, so the text is left unchanged.
            if(!text.Contains(Application.StartupPath))
            {
                text = text.Replace("DicomServer.exe", "\"" + Application.StartupPath + "\\DicomServer.exe\"");
            }
            try
            {
                System.IO.File.WriteAllText(batPath, text);
                string arguments = string.Format("{0} \"{1}\"", "/k", batPath); //k will leave open the command window for debugging and a manual exit
                Process install = Process.Start("cmd", arguments);
                // Because "/k" keeps cmd open, this waits until the user closes the window.
                install.WaitForExit();
                install.Close();
            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }


        /// <summary>
        /// Returns true only when the license is valid or usable, not expired, and no message was
        /// produced; any expiry warning yields false with the text in EvalMessage.
        /// </summary>
        static bool CheckLicense(ref string EvalMessage)
        {
            EvalMessage = "";
            if (!_license.Check())
            {              
                // Both hashes must be non-blank and differ, for example "A" against "B", to count
                // as a hardware mismatch.
                if (_license._LicHash != null && _license._LicHash.Trim() != "" && _license._PCHash != null && _license._PCHash.Trim() != ""
                    && _license._LicHash.Trim() != _license._PCHash.Trim())
                {
                    MessageBox.Show("Your license Hardware Data is not valid for that computer", "HL7 Service Configuration error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;                
                }
                else if(!_license.LicenseFileExists || _license.ActivationCode == null || _license.ExpirationDate == DateTime.MinValue)
                        return false;
                else
                { 
                    if (HL7MSG.EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref EvalMessage))
                        return false;
                    else return (EvalMessage == "" ? true : false);                    
                }
            }            

            if (EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref EvalMessage))
                return false;

            return EvalMessage == "" ? true : false;

        }
    }
}
