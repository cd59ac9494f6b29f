using System;
using System.Windows.Forms;

namespace ModalityWorklistViewer
{
    /// <summary>
    /// Application entry point; startup runs inside one try block so any failure is shown to the
    /// user.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                rzdcxLib.DCXAPP lw;
                // Creates the RZDCX application object from the rzdcxLib stand-in's class.
                lw = new rzdcxLib.DCXAPP();
                lw.StartLogging("5%$5^&*JAKncjs/**");
                            
                // These settings must come before the first form is created by Application.Run.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
            }
            catch (Exception e)
            {
                // Any exception from startup or from the form's message loop lands here; after the
                // message the application ends.
                MessageBox.Show(e.Message);
            }
        }
    }
}
