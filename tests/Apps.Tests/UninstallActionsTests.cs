/*
 * Runs the uninstall program from a temporary install folder and checks what it leaves behind.
 * Install copies the program and a library next to it, then writes a receiver config and one DICOM
 * template with unique contents. The sender is started as a real process, so the test can see that
 * the program ends it. The services folder given to TestDb.RunProgram holds one file per service,
 * whose text is the service's state: "Running" before the run and "Stopped" expected after. The
 * backup folder is checked in both tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>
/// UninstallActions run from a copy of its install folder; the backup goes where the program puts
/// it, CommonApplicationData/DALVONEX/HL7Backup. It starts the Sender from the test output folder,
/// whose settings the Sender's tests rewrite, so it runs in their collection.
/// </summary>
[Collection("Sender")]
public class UninstallActionsTests
{
    /// <summary>
    /// A machine-wide folder that is not cleared between runs. The GUID contents written by each
    /// test keep the assertions from passing on leftovers from an earlier run.
    /// </summary>
    static readonly string Backup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DALVONEX", "HL7Backup");

    /// <summary>
    /// Config and Template become the contents of the receiver config and of DICOMTemplates/CT.xml.
    /// The returned folder is the one the program runs from.
    /// </summary>
    static string Install(string Config, string Template)
    {
        string folder = Path.Combine(Path.GetTempPath(), "apps_uninstall_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "DICOMTemplates"));
        foreach (string name in new[] { "UninstallActions.exe", "ServiceControl.StandIn.dll" })
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(folder, name));
        File.WriteAllText(Path.Combine(folder, "ObtaTorReceiver.exe.config"), Config);
        File.WriteAllText(Path.Combine(folder, "DICOMTemplates", "CT.xml"), Template);
        return folder;
    }

    [Fact]
    public void StopsBothServicesAndBacksUpConfigsAndTemplates()
    {
        string config = Guid.NewGuid().ToString(), template = Guid.NewGuid().ToString();
        string folder = Install(config, template);
        string services = Path.Combine(folder, "services");
        Directory.CreateDirectory(services);
        File.WriteAllText(Path.Combine(services, "HL7Service"), "Running");
        File.WriteAllText(Path.Combine(services, "DALVONEX ObtaTor DICOM Service"), "Running");
        // The Sender started as README says, "mono ObtaTorSender.exe" from its folder
        Process sender = Process.Start(new ProcessStartInfo("mono", "ObtaTorSender.exe") { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
        // WaitForExit returning false after 3 s means the sender is still running, that is, it
        // started and stayed up.
        Assert.False(sender.WaitForExit(3000), "the Sender did not start");

        TestDb.RunProgram(Path.Combine(folder, "UninstallActions.exe"), "", services);

        // The program is expected to end the sender. If it has not ended after 10 s it is killed,
        // so no process outlives the test, and the assertion then fails.
        bool ended = sender.WaitForExit(10000);
        if (!ended) sender.Kill();
        Assert.True(ended, "the Sender still runs");

        Assert.Equal("Stopped", File.ReadAllText(Path.Combine(services, "HL7Service")));
        Assert.Equal("Stopped", File.ReadAllText(Path.Combine(services, "DALVONEX ObtaTor DICOM Service")));
        Assert.Equal(config, File.ReadAllText(Path.Combine(Backup, "ObtaTorReceiver.exe.config")));
        Assert.Equal(template, File.ReadAllText(Path.Combine(Backup, "DICOMTemplates", "CT.xml")));
        // Removed only when all assertions passed.
        Directory.Delete(folder, true);
    }

    [Fact]
    public void ServicesNotInstalledAreReportedAndTheBackupRunsOn()
    {
        string config = Guid.NewGuid().ToString();
        string folder = Install(config, "");

        // The "no-services" folder is never created, so neither service is found. RunProgram
        // returns the errors the program reported.
        string errors = TestDb.RunProgram(Path.Combine(folder, "UninstallActions.exe"), "", Path.Combine(folder, "no-services"));

        Assert.Contains("HL7Service", errors);
        Assert.Contains("DALVONEX ObtaTor DICOM Service", errors);
        // The backup is still made after the service errors, even with an empty template.
        Assert.Equal(config, File.ReadAllText(Path.Combine(Backup, "ObtaTorReceiver.exe.config")));
        Directory.Delete(folder, true);
    }
}
