/*
 * Drives the control panel window end to end, one job per Fact. Each Fact builds a private copy of
 * the test output folder, with its own service state files, HL7 service config and
 * DicomServer.ini, and then asks Run to start the driver executable there with the name of one
 * static job method. The jobs, at the bottom, open MainForm through Open and work it by reflection
 * on its private fields and handlers. A shared timer answers every dialog the window raises and
 * records each message box text in Messages. Back in the test process, the Fact checks the files
 * the job left behind.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CommonControls;
using DAL;
using HL7MSG;
using HL7ServiceConfiguration;
using Xunit;

/// <summary>
/// The control panel's jobs through MainForm's own code, behind the licence gate: each job opens
/// the window as Program does after the gate. MainForm reads and writes its files beside the
/// program (Application.StartupPath), so each job runs in a process of its own, ControlPanelDriver,
/// started from a copy of the test output folder; the service stand-in keeps its state there.
/// </summary>
[Collection(TestDb.Collection)]
public class ControlPanelTests : IDisposable
{
    /// <summary>
    /// Name of the DICOM service's state file under Services. The Facts set, flip and delete this
    /// file, and the DICOM menu asserts in the jobs depend on it.
    /// </summary>
    const string DICOMService = "DALVONEX ObtaTor DICOM Service";
    /// <summary>
    /// A fresh folder for each test instance, since xUnit builds one instance per Fact, so no two
    /// runs share files. The N format gives the GUID without dashes.
    /// </summary>
    readonly string Install = Path.Combine(Path.GetTempPath(), "apps_cp_" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// One text file per service, whose content is its state. Run and the direct launches below
    /// pass this folder to the child process.
    /// </summary>
    string Services { get { return Path.Combine(Install, "services"); } }

    public ControlPanelTests()
    {
        // Creating Services also creates Install. Only top-level files are copied, not subfolders,
        // so the driver and the programs run beside their own configs. File.Copy does not
        // overwrite, which is fine because the folder is new.
        Directory.CreateDirectory(Services);
        foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            File.Copy(file, Path.Combine(Install, Path.GetFileName(file)));
        SetService("HL7Service", "Stopped");
        SetService(DICOMService, "Stopped");
    }

    /// <summary>
    /// Deletes recursively, so it also removes files the jobs wrote there, such as wizard.txt,
    /// broken.zip and hl7.zip.
    /// </summary>
    public void Dispose() { Directory.Delete(Install, true); }

    /// <summary>
    /// The state is the whole file content and replaces any earlier one. Deleting the file instead
    /// is how a Fact makes a service look not installed.
    /// </summary>
    void SetService(string Name, string State) { File.WriteAllText(Path.Combine(Services, Name), State); }

    /// <summary>
    /// Trim drops any trailing newline a writer may add, so a comparison with "Stopped" still
    /// holds.
    /// </summary>
    string State(string Name) { return File.ReadAllText(Path.Combine(Services, Name)).Trim(); }

    /// <summary>
    /// The HL7 service's config (from the shipped template) and DicomServer.ini on the database given
    /// </summary>
    void UseDatabase(string ConnStr, string Provider)
    {
        // The copied config must hold exactly an empty SQLite connection string. If that text
        // differs, Replace finds nothing and the file is written back unchanged.
        string config = Path.Combine(Install, "ObtaTorService.exe.config");
        File.WriteAllText(config, File.ReadAllText(config).Replace("connectionString=\"\" providerName=\"SQLite\"",
            "connectionString=\"" + ConnStr + "\" providerName=\"" + Provider + "\""));
        // The ini is rebuilt as four lines: the section, conf_id, an empty line, then the quoted
        // connection string. The connection Fact reads back this same layout.
        File.WriteAllText(Path.Combine(Install, "DicomServer.ini"), "[DB]\nconf_id=1\n\nConnectionString=\"" + ConnStr + "\"\n");
    }

    /// <summary>
    /// The database file lives inside Install, so Dispose removes it. The return value is its
    /// connection string.
    /// </summary>
    string NewSQLite() { return TestDb.NewSQLite(Path.Combine(Install, "DicomServer.db")); }

    void Run(string Job, string Argument = "")
    {
        // The job name, plus the argument in quotes when one is given, follows the test assembly
        // and class name on the driver's command line. For example, Run("ArchivesJob",
        // "/x/hl7.zip") adds: ArchivesJob "/x/hl7.zip".
        string err = TestDb.RunProgram(Path.Combine(Install, "ControlPanelDriver.exe"), "Apps.Tests.dll ControlPanelTests " + Job + (Argument == "" ? "" : " \"" + Argument + "\""), Services);
        // The job counts as passed only when the returned error text contains PASSED. Otherwise
        // that whole text becomes the failure message.
        Assert.True(err.Contains("PASSED"), err);
    }

    ConfigurationHandler ServiceConfig()
    {
        // Opens the copy's config through a file map, so the values read are the ones the job
        // wrote, not this test process's own config.
        return new ConfigurationHandler(ConfigurationManager.OpenMappedExeConfiguration(
            new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(Install, "ObtaTorService.exe.config") }, ConfigurationUserLevel.None));
    }

    [Fact]
    public void InstallStart_RelaunchesTheProgramWithDashF_WhichReachesTheLicenceGate()
    {
        // Here the program is started directly with the Install argument, not through a job, and
        // no window is driven.
        string exe = Path.Combine(Install, "ZiKiTServiceConfiguration.exe");
        // started as RunProgram does, but the new process must not hold its error stream open
        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" Install") { UseShellExecute = false, WorkingDirectory = Install };
        // Hands the child this test's service folder, as the other direct launch below does.
        psi.EnvironmentVariables["SERVICE_CONTROL_DIR"] = Services;
        // The Install run itself must end within 60 seconds. What it started is checked
        // afterwards.
        using (Process p = Process.Start(psi)) Assert.True(p.WaitForExit(60000));
        // A fixed pause gives the relaunched process time to start before the process list is
        // read.
        System.Threading.Thread.Sleep(4000);
        // the new process still runs, at the Register dialog
        Process[] started = Process.GetProcesses().Where(p => CommandLine(p).EndsWith("\0" + exe + "\0-f\0")).ToArray();
        // Every match is killed before the count is asserted, so a failing assert still leaves no
        // window running.
        foreach (Process p in started) p.Kill();
        Assert.Single(started);
    }

    static string CommandLine(Process p)
    {
        // Linux lists each process's arguments in /proc/<pid>/cmdline, each ended by a NUL byte. A
        // process that exits between listing and reading gives IOException and counts as no match.
        try { return File.ReadAllText("/proc/" + p.Id + "/cmdline"); }
        catch (IOException) { return ""; }
    }

    [Fact]
    public void HL7ServiceSettings_AreSavedAndShownAgain()
    {
        UseDatabase(NewSQLite(), "SQLite");
        Run(nameof(SettingsJob));
        ConfigurationHandler saved = ServiceConfig();
        // These are the values SettingsJob typed, now read back from the saved config file.
        Assert.Equal("LIS", saved.ApplicationName);
        Assert.Equal(2600, saved.ListenerPort);
        Assert.Equal("0x0B", saved.MLPEnvelopePrefix);
        Assert.True(saved.UseTLS);
        // Store 1 is what the job's click on the current-user radio button saved.
        Assert.Equal(1, saved.CertificatesStore);
        Assert.True(saved.IsIncomingHotFolder);
        Assert.Equal("/tmp/in", saved.IncomingHotFolderPath);
        Assert.Equal("lab.HL7KIT", saved.MappingXMLName);
        // The job typed the text "0xD 0xA"; the config holds the actual two characters.
        Assert.Equal("\r\n", saved.SegmentSeparator);
        // Only one partner is left because the job deleted the first grid row. Its port is the
        // 2701 from the second save.
        RemoteApplicationElement partner = Assert.Single(saved.Remote_Applications_List);
        Assert.Equal("RIS", partner.RemoteApplicationName);
        Assert.Equal("2701", partner.RemoteApplicationPort);
        Assert.True(partner.Send);
    }

    [Fact]
    public void ConnectionStrings_CheckedOnMariaDB_SavedForAll_ResetAndReloaded()
    {
        UseDatabase(NewSQLite(), "SQLite");
        // Empty program files, each with a config that holds a blank HL7ConnectionString. The
        // job's save must fill in the config beside each one.
        string[] others = { "ObtaTorMapper.exe", "ObtaTorWorklistManager.exe", "DICOMMapper.exe" };
        foreach (string exe in others)
        {
            File.WriteAllText(Path.Combine(Install, exe), "");
            File.WriteAllText(Path.Combine(Install, exe + ".config"), "<configuration><connectionStrings><add name=\"HL7ConnectionString\" connectionString=\"\" providerName=\"SQLite\" /></connectionStrings></configuration>");
        }
        // The data link wizard: a script that notes each opening and ends, as when the user closes it
        File.WriteAllText(Path.Combine(Install, "Service.udl"), "#!/bin/sh\necho opened >> wizard.txt\n");
        // The wizard file must be executable so it can run as a program. Waiting makes sure the
        // bit is set before the job starts.
        Process.Start("chmod", "+x \"" + Path.Combine(Install, "Service.udl") + "\"").WaitForExit();
        // A MySQL database made only for this Fact. It is dropped in finally, even when the job
        // fails.
        string mysql = TestDb.NewMySql("apps_cp_conn");
        try
        {
            Run(nameof(ConnectionsJob), mysql);
        }
        finally { TestDb.DropMySql("apps_cp_conn"); }
        // The three programs and the HL7 service must all end up with the MySQL string and
        // MySQL_odbc, even though the job set the provider to plain MySQL.
        foreach (string exe in others.Concat(new[] { "ObtaTorService.exe" }))
        {
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(Install, exe + ".config") }, ConfigurationUserLevel.None);
            Assert.Equal(mysql, config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString);
            Assert.Equal("MySQL_odbc", config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName);
        }
        // The ini keeps its four-line layout, with only the connection string replaced.
        Assert.Equal(new[] { "[DB]", "conf_id=1", "", "ConnectionString=\"" + mysql + "\"" }, File.ReadAllLines(Path.Combine(Install, "DicomServer.ini")));
    }

    [Fact]
    public void DicomServerTables_AddUpdateDelete_AndEchoToAnApplication()
    {
        UseDatabase(NewSQLite(), "SQLite");
        // The storescp peer listens as AE title ARCHIVE on a free port. The job's echo must reach
        // it there.
        ushort port = DicomTests.FreePort();
        using (Process peer = DicomTests.Peer("storescp", "-aet ARCHIVE -od " + Install, port))
        {
            // The peer is killed in finally whether or not the job passes.
            try { Run(nameof(DicomTablesJob), port.ToString()); }
            finally { peer.Kill(); }
        }
    }

    [Fact]
    public void Services_StartAndStop_StatusShown_QueueTableRepaired()
    {
        string connStr = NewSQLite();
        using (SQLiteConnection conn = new SQLiteConnection(connStr))
        {
            conn.Open();
            // A queue table with only que_id. ServicesJob expects the window to call its structure
            // invalid and then repair it.
            new SQLiteCommand("CREATE TABLE HL7_QUEUE (que_id INTEGER)", conn).ExecuteNonQuery();
        }
        UseDatabase(connStr, "SQLite");
        // DICOM starts Running and HL7 Stopped, so the first tick shows opposite menu texts.
        SetService(DICOMService, "Running");
        Run(nameof(ServicesJob));
        // Both end Stopped: the job started HL7 and stopped it from the tray, and it toggled DICOM
        // off.
        Assert.Equal("Stopped", State("HL7Service"));
        Assert.Equal("Stopped", State(DICOMService));
    }

    [Fact]
    public void ServicesNotInstalled_ResetStartReachesTheLicenceGate_HL7ItemSaysSo()
    {
        UseDatabase(NewSQLite(), "SQLite");
        // With its state file gone, the DICOM service looks not installed.
        File.Delete(Path.Combine(Services, DICOMService));
        // -f stops a running DICOM service before the reset; with none it goes on to the Register dialog
        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Install, "ZiKiTServiceConfiguration.exe") + "\" -f") { UseShellExecute = false, RedirectStandardError = true, WorkingDirectory = Install };
        psi.EnvironmentVariables["SERVICE_CONTROL_DIR"] = Services;
        using (Process p = Process.Start(psi))
        {
            // Here the pass condition is that the process is still running after 10 seconds. If it
            // ended, the assert fails and shows its error output.
            bool ended = p.WaitForExit(10000);
            if (!ended)
                p.Kill();
            Assert.False(ended, p.StandardError.ReadToEnd());
        }
        // DICOM comes back as Stopped and HL7 is removed, for the window job.
        SetService(DICOMService, "Stopped");
        File.Delete(Path.Combine(Services, "HL7Service"));
        Run(nameof(NotInstalledJob));
    }

    [Fact]
    public void ConfigurationArchive_SavedAndRestored_About_MinimisedAndDefaultsStarts()
    {
        UseDatabase(NewSQLite(), "SQLite");
        // The job saves the HL7 configuration to this zip and later restores from it.
        Run(nameof(ArchivesJob), Path.Combine(Install, "hl7.zip"));
        // The name comes from the restored archive, which undoes the CHANGED the job saved in
        // between.
        Assert.Equal("OBTATOR", ServiceConfig().ApplicationName);
        // -f: the built-in database for the other programs and the DICOM server
        Assert.Equal("filename=\"" + Path.Combine(Install, "DicomServer.db") + "\"", File.ReadAllLines(Path.Combine(Install, "DicomServer.ini"))[2]);
    }

    #region The jobs, run by ControlPanelDriver in the install folder

    /// <summary>
    /// Message box texts in the order they were seen, across every window the job opens. Static
    /// works because each job runs once in its own process.
    /// </summary>
    static readonly List<string> Messages = new List<string>();
    /// <summary>
    /// Dialogs the timer has already handled, so each is answered only once. Removing an entry lets
    /// the same form be answered again.
    /// </summary>
    static readonly List<Form> Dialogs = new List<Form>();
    /// <summary>
    /// Picks each message box's result from its text. The default is Yes.
    /// </summary>
    static Func<string, DialogResult> Answer = text => DialogResult.Yes;
    /// <summary>
    /// Handles any dialog that is not a message box, a file dialog or the queue repair dialog. The
    /// default just closes it.
    /// </summary>
    static Action<Form> OnDialog = dialog => dialog.Close();
    /// <summary>
    /// Holds the first exception raised while handling a dialog. Call rethrows it, so the job fails
    /// at the click that opened the dialog.
    /// </summary>
    static Exception DialogError;

    static T Get<T>(object form, string name)
    {
        // The field must be declared on the form's own type. For a wrong name GetField returns
        // null, and GetValue then throws NullReferenceException.
        return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    static void Call(object form, string method, params object[] args)
    {
        // Unwrapping TargetInvocationException lets an assert or error inside the handler surface
        // as itself.
        try { form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args); }
        catch (TargetInvocationException e) { throw e.InnerException; }
        // This is checked only after the call returns, because dialogs the handler opened are
        // answered from the timer while the call is still running.
        if (DialogError != null)
            throw DialogError;
    }

    /// <summary>
    /// The form itself is passed as the sender.
    /// </summary>
    static void Click(object form, string handler) { Call(form, handler, form, EventArgs.Empty); }

    /// <summary>
    /// The grid handlers read the column and row from the args. In the jobs, CellContentClick on
    /// column 0 deletes that row, and CellClick on another column selects the row for editing.
    /// </summary>
    static void Cell(object form, string handler, int column, int row) { Call(form, handler, form, new DataGridViewCellEventArgs(column, row)); }

    static int Row(DataGridView grid, string column, string value)
    {
        // Single throws when no row or several rows match, and a cell with a null value throws as
        // well.
        return grid.Rows.Cast<DataGridViewRow>().Single(r => r.Cells[column].Value.ToString() == value).Index;
    }

    /// <summary>
    /// One timer per process. The first Open creates it, and it stays running for later windows.
    /// </summary>
    static Timer Responder;

    /// <summary>
    /// Opens the window as Program does after the licence gate. Message boxes get Answer; file
    /// dialogs and the queue table dialog their accept button; other dialogs OnDialog, run from
    /// the message queue so that the boxes they open are answered too.
    /// </summary>
    static MainForm Open(bool Minim = false, bool FirstRun = false)
    {
        // The timer is created only once, so opening a second window does not add a second tick
        // handler.
        if (Responder == null)
        {
            // A modal dialog runs its own message loop, so this 100 ms timer keeps ticking while a
            // handler waits on the dialog.
            Responder = new Timer { Interval = 100 };
            Responder.Tick += (s, e) =>
            {
                // ToList takes a copy first, because answering dialogs closes forms and changes
                // Application.OpenForms during the loop.
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => !(f is MainForm) && !Dialogs.Contains(f)).ToList())
                {
                    Dialogs.Add(open);
                    // Message boxes are recognised by type name. Their text comes from the private
                    // msgbox_text field, and setting DialogResult ends a modal box.
                    if (open.GetType().Name == "MessageBoxForm")
                    {
                        Messages.Add((string)open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open));
                        open.DialogResult = Answer(Messages.Last());
                        continue;
                    }
                    // BeginInvoke posts the work as a later message instead of running it inside
                    // this tick. Boxes that the work opens are then picked up by later ticks.
                    open.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // File dialogs, found by the name DialogForm, and the queue repair
                            // dialog are accepted with their AcceptButton. The jobs set the file
                            // names beforehand.
                            if (open is QueueTableRepair || open.GetType().Name == "DialogForm")
                                open.AcceptButton.PerformClick();
                            else
                                OnDialog(open);
                        }
                        catch (Exception error)
                        {
                            // Only the first error is kept. Closing the dialog lets the handler
                            // that showed it return, so Call can rethrow the error.
                            DialogError = DialogError ?? error;
                            open.Close();
                        }
                    }));
                }
            };
            Responder.Start();
        }
        MainForm form = new MainForm(FirstRun, "");
        // Minim is set before Show, and the -m case below expects the window to be in the tray
        // right after Show.
        form.Minim = Minim;
        form.Show();
        // DoEvents runs the window's pending load and paint messages before the job reads any
        // controls.
        Application.DoEvents();
        return form;
    }

    static void SettingsJob()
    {
        MainForm form = Open();
        Get<TextBox>(form, "txtThisApplicationName").Text = "LIS";
        Get<TextBox>(form, "txtMLPEnvelopePrefix").Text = "0x0B";
        Get<CheckBox>(form, "chbUseTLS").Checked = true;
        // The radio button is set through its click handler. The Fact later expects
        // CertificatesStore 1.
        Click(form, "rbCurrentUser_Click");
        Get<CheckBox>(form, "cbIsIncomingHotFolder").Checked = true;
        Get<TextBox>(form, "txtIncomingHotFolderPath").Text = "/tmp/in";
        Get<TextBox>(form, "txtMappingFile").Text = "lab.HL7KIT";
        Get<TextBox>(form, "txtSegmentSeparator").Text = "0xD 0xA";
        // A remote application is added, then changed; the one made from the template goes
        Get<TextBox>(form, "txtOneRemoteApplicationName").Text = "RIS";
        Get<TextBox>(form, "txtOneRemoteApplicationFacility").Text = "RAD";
        Get<TextBox>(form, "txtOneRemoteApplicationHost").Text = "127.0.0.1";
        Get<TextBox>(form, "txtOneRemoteApplicationPort").Text = "2700";
        Get<CheckBox>(form, "chbIsSend").Checked = true;
        // The first save adds RIS to the grid as row 1, after the row made from the template.
        Click(form, "btnSaveRemoteApplication_Click");
        // Column 3 of row 1 selects RIS for editing, and the label then shows the name and
        // facility.
        Cell(form, "dgwRemoteApplicationsList_CellClick", 3, 1);
        Assert.Equal("RIS / RAD", Get<Label>(form, "lblCurrentRemAppName").Text);
        Get<TextBox>(form, "txtOneRemoteApplicationPort").Text = "2701";
        // With RIS selected, the save changes its port to 2701 instead of adding a second RIS.
        Click(form, "btnSaveRemoteApplication_Click");
        // Deletes row 0, the template's row, which leaves only RIS.
        Cell(form, "dgwRemoteApplicationsList_CellContentClick", 0, 0);
        Click(form, "toolSaveStripMenuItem_Click");
        Assert.Equal("The configuration was saved.", Messages.Last());
        form.Dispose();

        // A new window reads back what was saved.
        form = Open();
        Assert.Equal("LIS", Get<TextBox>(form, "txtThisApplicationName").Text);
        Assert.True(Get<RadioButton>(form, "rbCurrentUser").Checked);
        DataGridView partners = Get<DataGridView>(form, "dgwRemoteApplicationsList");
        Assert.Equal("2701", partners.Rows.Cast<DataGridViewRow>().Single().Cells["clmPort"].Value);
        // A change left unsaved is offered for saving on exit
        Get<TextBox>(form, "txtListenerPort").Text = "2600";
        // Closing raises the save prompt, and the default Answer says Yes to it.
        form.Close();
        Assert.Equal("The configuration was changed. Do you want to save it?", Messages.Last());
    }

    static void ConnectionsJob(string MySql)
    {
        MainForm form = Open();
        ConnectionStringControl connection = Get<ConnectionStringControl>(form, "connectionStringControl1");
        connection.Provider = "MySQL";
        connection.txtHl7Str.Text = MySql;
        connection.txtDicomStr.Text = MySql;
        // The check must report the string as valid and also write the missing HL7_QUEUE table
        // into lblQueue.
        Click(form, "btnCheckConnection_Click");
        Assert.Contains("Connection string is valid!", Messages);
        Assert.Contains("HL7_QUEUE doesn't exist", Get<Label>(form, "lblQueue").Text);
        // Save writes every config and the ini, which the Fact checks afterwards. Reset then
        // clears the fields, and reload must bring the saved string back.
        Click(form, "btnSaveConnStrs_Click");
        Click(form, "btnRstStrs_Click");
        Assert.Equal("", connection.txtHl7Str.Text);
        Click(form, "ReloadConnStrs_Click");
        Assert.Equal(MySql, connection.txtHl7Str.Text);
        Assert.Equal("MySQL_odbc", connection.ResolveSQLProvider());
        // The wizard opens again after the user closed it
        Call(form, "StartWizard");
        // Each wizard process is waited for, so the two openings are appended to wizard.txt one
        // after the other.
        Get<Process>(form, "WizardProcess").WaitForExit();
        Call(form, "StartWizard");
        Get<Process>(form, "WizardProcess").WaitForExit();
        Assert.Equal(new[] { "opened", "opened" }, File.ReadAllLines("wizard.txt"));
        form.Dispose();
    }

    static void DicomTablesJob(string EchoPort)
    {
        MainForm form = Open();
        DataGridView keys = Get<DataGridView>(form, "dgvConfigurations");
        Get<TextBox>(form, "txtConfKey").Text = "max_associations";
        Get<TextBox>(form, "txtConfValue").Text = "5";
        // The first save inserts the key. After its row is selected, the second save updates the
        // value to 6 under configuration id 1.
        Click(form, "btnSaveConf_Click");
        Cell(form, "dgvConfigurations_CellClick", 1, Row(keys, "clmConfKey", "max_associations"));
        Get<TextBox>(form, "txtConfValue").Text = "6";
        Click(form, "btnSaveConf_Click");
        Assert.Equal("6", DBService.GetCONFIGURATIONValue("1", "max_associations"));
        Cell(form, "dgvConfigurations_CellContentClick", 0, Row(keys, "clmConfKey", "max_associations"));
        // After the row is deleted, the lookup with the third argument returns its not-found
        // marker.
        Assert.Equal("***NotExists***", DBService.GetCONFIGURATIONValue("1", "max_associations", true));

        DataGridView apps = Get<DataGridView>(form, "dgvDApps");
        Get<TextBox>(form, "txtAppAlias").Text = "Archive";
        Get<TextBox>(form, "txtAppAETitle").Text = "ARCHIVE";
        Get<TextBox>(form, "txtAppHost").Text = "127.0.0.1";
        Get<TextBox>(form, "txtAppPort").Text = EchoPort;
        // The application's port is the storescp port, so the echo on the selected row reaches the
        // peer.
        Click(form, "btnSaveApp_Click");
        Cell(form, "dgvDApps_CellClick", 2, Row(apps, "clmAETitle", "ARCHIVE"));
        Click(form, "btnEcho_Click");
        Assert.Equal("C-ECHO succeeded.", Messages.Last());
        // With no configuration id left the echo needs none
        Cell(form, "dgvConfigurations_CellContentClick", 0, Row(keys, "clmConfKey", "root_dir"));
        Click(form, "btnEcho_Click");
        Assert.Equal("C-ECHO succeeded.", Messages.Last());
        Get<TextBox>(form, "txtAppAlias").Text = "Store";
        // The row is still selected, so this save changes its alias instead of adding an
        // application.
        Click(form, "btnSaveApp_Click");
        Assert.Equal("Store", apps.Rows[Row(apps, "clmAETitle", "ARCHIVE")].Cells["clmAlias"].Value);
        Cell(form, "dgvDApps_CellContentClick", 0, Row(apps, "clmAETitle", "ARCHIVE"));
        Assert.Equal(0, apps.Rows.Count);

        DataGridView roots = Get<DataGridView>(form, "dgvStorageRoots");
        Get<TextBox>(form, "txtStorageRootPath").Text = "/data/dicom";
        Click(form, "btnSaveStorageRoot_Click");
        // Column 2 of row 0 selects the only storage root, so the next save updates it.
        Cell(form, "dgvStorageRoots_CellClick", 2, 0);
        Get<TextBox>(form, "txtStorageRootPath").Text = "/data/dicom2";
        Click(form, "btnSaveStorageRoot_Click");
        Assert.Equal("/data/dicom2", roots.Rows.Cast<DataGridViewRow>().Single().Cells["clmStorageRootPath"].Value);
        Cell(form, "dgvStorageRoots_CellContentClick", 0, 0);
        Assert.Equal(0, roots.Rows.Count);

        // OnDialog is set before the click, so the timer runs it on the profiles dialog while that
        // dialog is modal.
        OnDialog = dialog =>
        {
            Get<TextBox>(dialog, "txtTSGroup").Text = "LE";
            Get<TextBox>(dialog, "txtTSUID").Text = "1.2.840.10008.1.2.1";
            Click(dialog, "btnSaveTSGroup_Click");
            Get<TextBox>(dialog, "txtProfileName").Text = "CT";
            Get<TextBox>(dialog, "txtSOPClassUID").Text = "1.2.840.10008.5.1.4.1.1.2";
            // The combo offers the group saved just above.
            Get<HL7ComboBox>(dialog, "cbTSGroup").SelectedItem = "LE";
            Click(dialog, "btnSaveProfile_Click");
            Cell(dialog, "dgvProfiles_CellClick", 1, 0);
            Get<TextBox>(dialog, "txtSOPClassUID").Text = "1.2.840.10008.5.1.4.1.1.4";
            Click(dialog, "btnSaveProfile_Click");
            // Editing the selected profile changes its SOP class UID, so exactly one profile row
            // holds the new value.
            Assert.Equal("1.2.840.10008.5.1.4.1.1.4", DBService.GetDCM_PROFILES("LE", "CT", "").Rows.Cast<System.Data.DataRow>().Single()["sop_class_uid"]);
            Cell(dialog, "dgvProfiles_CellClick", 1, 0);
            Click(dialog, "btnDeleteProfile_Click");
            Assert.Equal(0, DBService.GetDCM_PROFILES("", "", "").Rows.Count);
            dialog.Close();
        };
        Click(form, "btnEditDCMprofiles_Click");
        // The group saved in the dialog is still there after its profile was deleted.
        Assert.Equal(1, DBService.GetTRANSFER_SYNTAX_GROUP().Rows.Count);
        form.Dispose();
    }

    static void ServicesJob()
    {
        MainForm form = Open();
        ToolStripMenuItem hl7 = Get<ToolStripMenuItem>(form, "startHL7ToolStripMenuItem");
        ToolStripMenuItem dicom = Get<ToolStripMenuItem>(form, "startDICOMToolStripMenuItem");
        // One tick reads both states. HL7 Stopped offers Start, DICOM Running offers Stop, and the
        // DICOM configuration save is disabled.
        Click(form, "tmrMain_Tick");
        Assert.Equal("Start DALVONEX ObtaTor HL7 Service", hl7.Text);
        Assert.Equal("Stop DICOM Service", dicom.Text);
        Assert.False(Get<Button>(form, "btnSaveConf").Enabled);

        // Starts HL7 and toggles DICOM off. While HL7 runs, the database tab and Save are disabled
        // and the tray's stop item is enabled.
        Click(form, "startHL7ToolStripMenuItem_Click");
        Click(form, "startDICOMToolStripMenuItem_Click");
        Click(form, "tmrMain_Tick");
        Assert.Equal("Stop DALVONEX ObtaTor HL7 Service", hl7.Text);
        Assert.False(Get<TabPage>(form, "tpDataBase").Enabled);
        Assert.False(Get<ToolStripMenuItem>(form, "toolSaveStripMenuItem").Enabled);
        Assert.True(Get<ToolStripMenuItem>(form, "toolStripMenuItemStop").Enabled);
        Assert.Equal("Start DICOM Service", dicom.Text);
        Assert.True(Get<Button>(form, "btnSaveConf").Enabled);
        // The tray text begins with both states, joined by a newline.
        Assert.StartsWith("DALVONEX ObtaTor HL7 Service is running\nDICOM Service is stop", Get<NotifyIcon>(form, "_notifyicon").Text);

        // The tray's own item stops the HL7 service
        Get<ToolStripMenuItem>(form, "toolStripMenuItemStop").PerformClick();
        // The menu text changes right after the click, with no tick in between.
        Assert.Equal("Start DALVONEX ObtaTor HL7 Service", hl7.Text);
        Assert.True(Get<TabPage>(form, "tpDataBase").Enabled);

        // The queue table made by hand lacks the queue's columns: the label repairs it
        Label queue = Get<Label>(form, "lblQueue");
        Assert.Equal("Queue table HL7_QUEUE structure is not valid. Click here to repair it.", queue.Text);
        // The click runs the repair, and the timer accepts the repair dialog. Afterwards the label
        // is empty and the check reports the table valid.
        Click(form, "lblQueue_Click");
        Assert.Equal("", queue.Text);
        Click(form, "btnCheckQueueTableValidity_Click");
        Assert.Equal("Queue table HL7_QUEUE is valid.", Messages.Last());
        form.Dispose();
    }

    static void NotInstalledJob()
    {
        MainForm form = Open();
        // With no HL7 state file, the tick shows the not-installed text and disables the item.
        // DICOM, being Stopped, offers Start.
        Click(form, "tmrMain_Tick");
        ToolStripMenuItem hl7 = Get<ToolStripMenuItem>(form, "startHL7ToolStripMenuItem");
        Assert.Equal("DALVONEX ObtaTor HL7 Service is not installed", hl7.Text);
        Assert.False(hl7.Enabled);
        Assert.Equal("Start DICOM Service", Get<ToolStripMenuItem>(form, "startDICOMToolStripMenuItem").Text);
        form.Dispose();
    }

    static void ArchivesJob(string Zip)
    {
        MainForm form = Open();
        Get<SaveFileDialog>(form, "sfdZip").FileName = Zip;
        // The timer accepts the save dialog, which uses the file name set above.
        Click(form, "hL7ServiceConfigurationToolStripMenuItem_Click");
        Assert.Equal("Configuration saved in the file '" + Zip + "'", Messages.Last());
        Get<TextBox>(form, "txtThisApplicationName").Text = "CHANGED";
        // CHANGED is saved so that the restore visibly brings back the archive's name.
        Click(form, "toolSaveStripMenuItem_Click");
        // The restore's backup prompt is declined, while every other box still gets Yes.
        Answer = text => text.StartsWith("Do you want to backup") ? DialogResult.No : DialogResult.Yes;
        Get<OpenFileDialog>(form, "ofdZip").FileName = Zip;
        Click(form, "restoreHL7ServiceConfigurationToolStripMenuItem_Click");
        Assert.StartsWith("Configuration restored.", Messages.Last());
        Assert.Equal("OBTATOR", Get<TextBox>(form, "txtThisApplicationName").Text);

        // A restore stops the running services around it and starts them again, also when it fails
        ToolStripMenuItem hl7 = Get<ToolStripMenuItem>(form, "startHL7ToolStripMenuItem");
        ToolStripMenuItem dicom = Get<ToolStripMenuItem>(form, "startDICOMToolStripMenuItem");
        Click(form, "startHL7ToolStripMenuItem_Click");
        Click(form, "startDICOMToolStripMenuItem_Click");
        // Written in the working folder, this non-zip file makes the restore fail. Both services
        // must still be running afterwards.
        File.WriteAllText("broken.zip", "not a zip");
        Get<OpenFileDialog>(form, "ofdZip").FileName = Path.GetFullPath("broken.zip");
        // Mono shows the file dialog's own form again: it is answered again
        Dialogs.RemoveAll(dialog => dialog.GetType().Name == "DialogForm");
        Click(form, "restoreAllConfigurationsToolStripMenuItem_Click");
        Assert.Equal("Stop DALVONEX ObtaTor HL7 Service", hl7.Text);
        Assert.Equal("Stop DICOM Service", dicom.Text);
        // With DICOM mapping on as well
        string during = "";
        Answer = text =>
        {
            if (!text.StartsWith("Do you want to backup"))
                return DialogResult.Yes;
            during = hl7.Text;
            return DialogResult.No;
        };
        Get<CheckBox>(form, "cbRunDICOMMapping").Checked = true;
        Get<OpenFileDialog>(form, "ofdZip").FileName = Zip;
        Dialogs.RemoveAll(dialog => dialog.GetType().Name == "DialogForm");
        Click(form, "restoreHL7ServiceConfigurationToolStripMenuItem_Click");
        Assert.Equal("Start DALVONEX ObtaTor HL7 Service", during);
        Assert.Equal("Stop DALVONEX ObtaTor HL7 Service", hl7.Text);
        Click(form, "aboutToolStripMenuItem_Click");
        // About appears among the handled dialogs, and the default OnDialog closed it.
        Assert.Contains(Dialogs, dialog => dialog is About);
        form.Dispose();

        // -m: the window starts in the tray and the tray icon opens it
        form = Open(true);
        NotifyIcon tray = Get<NotifyIcon>(form, "_notifyicon");
        Assert.False(form.ShowInTaskbar);
        Assert.True(tray.Visible);
        // IconClick puts the window back in the taskbar and hides the tray icon.
        Call(form, "IconClick", form, EventArgs.Empty);
        Assert.True(form.ShowInTaskbar);
        Assert.False(tray.Visible);
        form.Dispose();

        // The first run's window connects its database without an error
        Open(FirstRun: true).Dispose();
        // The error is looked for among the texts of every message box shown so far.
        Assert.DoesNotContain("Initial catalog is empty", Messages);

        // -f: defaults written without a window
        new MainForm(true, "").setDefaultDB();
    }
    #endregion
}
