/*
 * Stops the suite's two services and seven named programs, then copies settings, mapping files,
 * the database and the DICOMTemplates folder from the program's own directory into a backup
 * folder. Main builds the backup path first and then stops everything, so no running code holds
 * the files while they are copied. The two static fields are shared state: CopyFileToBackup reads
 * both, so Main moves them to the DICOMTemplates subfolders only after every top-level copy is
 * done. Errors are written to standard error. An exception that reaches Main's handler ends the
 * remaining steps.
 */
using System;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;
using System.Linq;

namespace UninstallActions
{
    /// <summary>
    /// Stops the suite's services and programs, then copies its settings, mappings, database and
    /// templates to CommonApplicationData\DALVONEX\HL7Backup so they outlast removal.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Source folder for CopyFileToBackup. It starts as the executable's base directory and
        /// later becomes its DICOMTemplates subfolder.
        /// </summary>
        private static string _CurrentFolder;
        /// <summary>
        /// Destination folder for CopyFileToBackup. It moves into DICOMTemplates together with
        /// _CurrentFolder.
        /// </summary>
        private static string _BackupFolder;
        static void Main(string[] args)
        {
            try
            {
                _CurrentFolder = AppDomain.CurrentDomain.BaseDirectory;
                _BackupFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                _BackupFolder = Path.Combine(_BackupFolder, "DALVONEX");
                if (!Directory.Exists(_BackupFolder))
                {
                    Directory.CreateDirectory(_BackupFolder);
                }
                _BackupFolder = Path.Combine(_BackupFolder, "HL7Backup");
                if (!Directory.Exists(_BackupFolder))
                {
                    Directory.CreateDirectory(_BackupFolder);
                }

                // Stopping comes before copying, so the database and config files are not open or
                // being written while they are copied.
                StopService("HL7Service");
                StopService("DALVONEX ObtaTor DICOM Service");
                StopProcesses("DicomServer");
                StopProcesses("ObtaTorService");
                StopProcesses("ZiKiTServiceConfiguration");
                StopProcesses("ObtaTorMapper");
                StopProcesses("ObtaTorReceiver");
                StopProcesses("ObtaTorSender");
                StopProcesses("ObtaTorWorklistManager");

                if (Directory.Exists(_BackupFolder))
                {
                    CopyFileToBackup("ObtaTorMapper.exe.config");
                    CopyFileToBackup("ObtaTorReceiver.exe.config");
                    CopyFileToBackup("ObtaTorSender.exe.config");
                    CopyFileToBackup("ObtaTorService.exe.config");
                    CopyFileToBackup("ObtaTorWorklistManager.exe.config");
                    CopyFileToBackup("DICOMMapper.exe.config");
                    CopyFileToBackup("DicomServer.ini");
                    CopyFileToBackup("hl7types.xml");
                    CopyFileToBackup("ModalityCodes.txt");
                    CopyFileToBackup("ProcedureDescription.txt");
                    CopyFileToBackup("built_in_mapping.HL7KIT");
                    CopyFileToBackup("DicomServer.db");
                    CopyFileToBackup("DICOMDefinitions.xml");
                    string[] FoundFiles;
                    // The wildcard extension takes every variant, for example both msgRules.xml
                    // and msgRules.bak. GetFiles returns full paths, so only the name is passed
                    // on, and CopyFileToBackup joins it to _CurrentFolder again.
                    FoundFiles = Directory.GetFiles(_CurrentFolder, "msgRules.*");
                    foreach (string FileName in FoundFiles)
                    {
                        CopyFileToBackup(new FileInfo(FileName).Name);
                    }
                    FoundFiles = Directory.GetFiles(_CurrentFolder, "segDefs.*");
                    foreach (string FileName in FoundFiles)
                    {
                        CopyFileToBackup(new FileInfo(FileName).Name);
                    }
                    // This reassignment depends on order: each CopyFileToBackup call after it
                    // reads from the subfolder. For example, C:\App\ becomes
                    // C:\App\DICOMTemplates.
                    _CurrentFolder = Path.Combine(_CurrentFolder, "DICOMTemplates");
                    if (Directory.Exists(_CurrentFolder))
                    {
                        // The backup path moves into the subfolder only when the source subfolder
                        // exists.
                        _BackupFolder = Path.Combine(_BackupFolder, "DICOMTemplates");
                        if (!Directory.Exists(_BackupFolder))
                        {
                            Directory.CreateDirectory(_BackupFolder);
                        }
                        // Only files directly in DICOMTemplates are copied; nested folders are not
                        // walked.
                        FoundFiles = Directory.GetFiles(_CurrentFolder, "*.*");
                        foreach (string FileName in FoundFiles)
                        {
                            CopyFileToBackup(new FileInfo(FileName).Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is written. Main returns void, so the exit code does not show
                // the failure.
                Console.Error.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Copies one file by name from _CurrentFolder to _BackupFolder and overwrites an earlier
        /// backup. A missing source is skipped, and any copy error is swallowed, so one locked file
        /// does not stop the others.
        /// </summary>
        private static void CopyFileToBackup(string FileName)
        {
            try
            {
                string OrigFile = Path.Combine(_CurrentFolder, FileName);
                if (File.Exists(OrigFile))
                {
                    File.Copy(OrigFile, Path.Combine(_BackupFolder, FileName), true);
                }
            }
            catch { }
        }

        /// <summary>
        /// The constructor throws ArgumentException for a malformed name. A service that is not
        /// installed shows up later as InvalidOperationException when Status is read, and it is
        /// only reported. If the service has not stopped after 30 seconds, TimeoutException is
        /// reported and Main goes on.
        /// </summary>
        private static void StopService(string ServiceName)
        {
            ServiceController _ServiceController = null;
            try
            {
                _ServiceController = new ServiceController(ServiceName);
            }
            catch (ArgumentException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return;
            }
            if (_ServiceController != null)
            {
                try
                {
                    if (_ServiceController.Status != ServiceControllerStatus.Stopped)
                    {
                        _ServiceController.Stop();
                        // Stop only asks; the service's files are released once it has stopped.
                        _ServiceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                }
                catch (InvalidOperationException ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
                catch (System.ServiceProcess.TimeoutException ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Kills every process that runs the named program, whether it runs under its own name or
        /// under a runtime. A Win32Exception is caught by the outer handler and ends this call.
        /// </summary>
        private static void StopProcesses(string ProcessName)
        {
            try
            {
                Process[] _Processes = System.Diagnostics.Process.GetProcessesByName(ProcessName);
                // A program started as "mono NAME.exe" carries the runtime's name; its command line names it.
                _Processes = _Processes.Concat(Process.GetProcesses().Where(p => CommandLineNames(p.Id, ProcessName + ".exe") && p.ProcessName != ProcessName)).ToArray();
                if (_Processes.Length > 0)
                {
                    for (int i = _Processes.Length - 1; i >= 0; i--)
                    {
                        try
                        {
                            _Processes[i].Kill();
                            // Kill only asks; the process's files are closed once it has ended.
                            _Processes[i].WaitForExit(30000);
                        }
                        catch (InvalidOperationException)
                        {
                            // It ended by itself after the lookup: nothing left to kill.
                        }
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// True when the process's command line (/proc/ID/cmdline) runs the file named ExeName: its
        /// first argument after the runtime's options (so a shell that starts "mono NAME.exe" is
        /// not taken). False where there is no such file.
        /// </summary>
        private static bool CommandLineNames(int Id, string ExeName)
        {
            try
            {
                // Worked example: "mono\0--debug\0/opt/app/ObtaTorSender.exe\0" splits to mono,
                // --debug, the path and an empty string. Skipping one and taking the first
                // argument without a dash gives the path, whose file name matches. For
                // "sh\0-c\0mono ObtaTorSender.exe" the first such argument is "mono
                // ObtaTorSender.exe", which does not match. With no arguments, FirstOrDefault
                // gives null and the pattern is false.
                return File.ReadAllText("/proc/" + Id + "/cmdline").Split('\0').Skip(1).FirstOrDefault(Arg => !Arg.StartsWith("-")) is string Exe && Path.GetFileName(Exe) == ExeName;
            }
            catch (IOException)
            {
                // A missing /proc entry, such as on Windows or for a process that has ended,
                // raises a FileNotFoundException or DirectoryNotFoundException, both of which are
                // IOException.
                return false;
            }
        }
    }
}
