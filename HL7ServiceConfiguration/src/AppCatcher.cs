using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Utilities
{
    /// <summary>
    /// Finds another running instance of this program and brings its window forward
    /// </summary>
    public static class AppCatcher
    {
        private static Process _RunningApp;

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// True when a process of this program's name, other than this one, runs
        /// </summary>
        public static bool FindApp()
        {
            Process current = Process.GetCurrentProcess();
            foreach (Process prc in Process.GetProcessesByName(current.ProcessName))
            {
                if (prc.Id != current.Id)
                {
                    _RunningApp = prc;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Restores and activates the window of the instance FindApp found
        /// </summary>
        public static void BringToFront()
        {
            if (_RunningApp == null || _RunningApp.MainWindowHandle == IntPtr.Zero)
                return;
            try
            {
                ShowWindow(_RunningApp.MainWindowHandle, 9); // SW_RESTORE
                SetForegroundWindow(_RunningApp.MainWindowHandle);
            }
            catch (DllNotFoundException)
            {
                // No user32 outside Windows: the window stays where it is
            }
        }
    }
}
