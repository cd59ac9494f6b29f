using System;
using System.Windows.Forms;

namespace HL7Sender
{
    static class Program
    {
        /// <summary>
        /// The main entry point: a message file given on the command line is opened at start.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(args.Length > 0 ? new MainForm(args[0]) : new MainForm());
        }
    }
}
