/*
 * Drives the worklist manager's MainForm and its data layer against SQLite and the MySQL_odbc
 * provider. Open writes a fresh database's connection string and provider into the manager's exe
 * config before any form is built, and Dispose removes that database. Window tests go through
 * WithWindow and Answering: a timer answers message boxes and posts a fill action to each other
 * dialog. The Rules tests call Browser_DAL directly. Seed inserts worklist entries through the
 * data layer, while DicomFile writes the DICOM server's rows with raw SQL, so each test starts
 * from known rows.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Odbc;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CommonControls;
using ModalityWorklistViewer;
using Xunit;

// The worklist manager as its user drives it: each test points ObtaTorWorklistManager.exe.config in
// the test output folder at a fresh SQLite file or MariaDB database (apps_mwl_test) made from the
// shipped schema, opens MainForm on the window thread and answers its dialogs and message boxes
// from a timer. The DICOM server's part, DICOM_FILES rows, is written with plain SQL.
// It shares the collection of the tests that copy the output folder: its backup test puts a
// DicomServer.db there for a moment.
[Collection(TestDb.Collection)]
public class WorklistTests : IDisposable
{
    /// <summary>
    /// The database that the MySQL_odbc runs create and Dispose drops.
    /// </summary>
    const string MySqlDb = "apps_mwl_test";
    /// <summary>
    /// The folder holding the manager's exe and its config, which both Open and the backup test
    /// write to.
    /// </summary>
    static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// Taken once for the test class, so seeds and expectations share one instant. Entries dated
    /// Today carry the current time of day.
    /// </summary>
    static readonly DateTime Today = DateTime.Now;
    /// <summary>
    /// Set by Open and read by Dal, Sql and Dispose. They are null when Open was never called.
    /// </summary>
    string ConnStr, Provider;

    void Open(string provider, string connStr = null)
    {
        Environment.CurrentDirectory = Folder;   // the program's folder, as README starts it
        Provider = provider;
        // An explicit connStr is used as given, which is how the wrong-connection tests point at
        // missing databases. Otherwise TestDb makes a new database for the provider.
        ConnStr = connStr ?? (provider == "SQLite" ? TestDb.NewSQLite() : TestDb.NewMySql(MySqlDb));
        Configuration config = ConfigurationManager.OpenExeConfiguration(Path.Combine(Folder, "ObtaTorWorklistManager.exe"));
        ConnectionStringSettings setting = config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"];
        setting.ConnectionString = ConnStr;
        setting.ProviderName = provider;
        // Saved before MainForm is built, because the form reads the connection string when it
        // starts.
        config.Save();
    }

    public void Dispose()
    {
        // Splitting "Data Source=/tmp/x.db;Version=3;" on '=' and ';' gives the file path at index
        // 1. Connection strings with no such file delete nothing.
        if (Provider == "MySQL_odbc")
            TestDb.DropMySql(MySqlDb);
        else if (ConnStr != null && File.Exists(ConnStr.Split('=', ';')[1]))
            File.Delete(ConnStr.Split('=', ';')[1]);
    }

    // A new folder of its own, which the file dialogs list quickly
    static string Scratch()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "apps_mwl_" + Guid.NewGuid().ToString("N"))).FullName;
    }

    /// <summary>
    /// A new data layer for each call, chosen by the provider name and built from the same
    /// connection string the form uses.
    /// </summary>
    Browser_DAL Dal() { return Browser_DAL_FACTORY.createDataLayer(ConnStr, Provider); }

    void Sql(string sql)
    {
        // SQLite runs through its own client library. Every other provider goes through ODBC with
        // the same connection string.
        if (Provider == "SQLite")
            using (SQLiteConnection conn = new SQLiteConnection(ConnStr))
            {
                conn.Open();
                new SQLiteCommand(sql, conn).ExecuteNonQuery();
            }
        else
            using (OdbcConnection conn = new OdbcConnection(ConnStr))
            {
                conn.Open();
                new OdbcCommand(sql, conn).ExecuteNonQuery();
            }
    }

    /// <summary>One image of a study as the DICOM server stores it</summary>
    void DicomFile(string name, string id, string sex, string birth, string study, DateTime date, string modality, string series, string acc = "")
    {
        // Every row gets a fresh SOP instance UID, so identical calls add more images to the same
        // series. study_id is always '1', and the date uses the "yyyy-MM-dd HH:mm:ss" text form.
        Sql("INSERT INTO DICOM_FILES (patient_name, patient_id, patient_sex, patient_birth_date, study_id, study_date_time, accession_number, study_instance_uid, modality, series_instance_uid, sop_instance_uid) VALUES ('"
            + name + "','" + id + "','" + sex + "','" + birth + "','1','" + date.ToString("yyyy-MM-dd HH:mm:ss") + "','" + acc + "','" + study + "','" + modality + "','" + series + "','" + Guid.NewGuid() + "')");
    }

    static MWLEntry Entry(string name, string acc, string modality, DateTime start, string station = "ST1", string desc = "CT Head", string id = "")
    {
        // Apart from the given values, patient, physician and step fields are fixed. The study UID
        // is "1.2.3." plus the accession number, so each accession gets its own study.
        return new MWLEntry(name, id, "555", "Main St", acc, new DateTime(1980, 1, 2), "M", "Radiology", "Dr Ref", "Dr Req",
            "1.2.3." + acc, desc, modality, station, start, "Dr Perf", "step", -1, -1);
    }

    void Seed(params MWLEntry[] entries)
    {
        Browser_DAL dal = Dal();
        foreach (MWLEntry entry in entries)
        {
            string err = "";
            // The data layer's error text becomes the assertion message.
            Assert.True(dal.InsertNewMWLRows(entry, false, ref err), err);
        }
    }

    // ---- the window and its dialogs

    static T Find<T>(Control parent, string name) where T : Control { return (T)parent.Controls.Find(name, true)[0]; }

    static T Field<T>(object owner, string name)
    {
        // Walks up the base types, because a field may be declared on a base class, as the file
        // dialog's private controls are. An unknown name throws MissingFieldException.
        for (Type type = owner.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (field != null)
                return (T)field.GetValue(owner);
        }
        throw new MissingFieldException(name);
    }

    static void Raise(Control control, string method, params object[] args)
    {
        // The protected method is looked up on DataGridView, so control has to be a grid. Calling
        // OnDoubleClick or OnCellClick raises the event as a user's action would.
        typeof(DataGridView).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, args);
    }

    static void WithWindow(Action<MainForm> body)
    {
        WindowThread.Run(() =>
        {
            MainForm form = new MainForm();
            try
            {
                form.Show();
                // Processes the messages that Show queued, so the first load has finished before
                // body runs.
                Application.DoEvents();
                body(form);
            }
            finally { form.Close(); }
        });
    }

    /// <summary>
    /// Runs action while a timer answers its modal windows: a message box with the button answer
    /// (its "caption: text" is returned), any other dialog through fill, posted so that the boxes
    /// it opens are answered too (its title is returned). A dialog still open 3 s later is closed.
    /// </summary>
    static List<string> Answering(Action action, Action<Form> fill = null, string answer = "OK")
    {
        List<string> seen = new List<string>();
        // Ticks seen since each dialog was first found. The dialog is closed at the 30th, that is
        // after 30 × 100 ms = 3 s.
        Dictionary<Form, int> filled = new Dictionary<Form, int>();
        using (Timer timer = new Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                // Only modal windows, so the main form is never touched. The list is copied
                // because answering closes windows during the loop.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    if (box.GetType().Name == "MessageBoxForm")
                    {
                        seen.Add(box.Text + ": " + Field<string>(box, "msgbox_text"));
                        // Unlike the sender's version, a box has no single-button fallback: a box
                        // without the answer button is simply closed.
                        Button button = box.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == answer);
                        if (button != null)
                            button.PerformClick();
                        else
                            box.Close();
                    }
                    else if (!filled.ContainsKey(box))
                    {
                        filled[box] = 0;
                        // A dialog's title is recorded once, on first sight, between the boxes, so
                        // seen keeps the order in which windows appeared.
                        seen.Add(box.Text);
                        if (fill != null)
                            box.BeginInvoke(fill, box);
                    }
                    else if (++filled[box] == 30)
                        box.Close();
                }
            };
            timer.Start();
            // Returns only after every dialog the action opened has closed.
            action();
        }
        return seen;
    }

    static void Click(Control form, string button) { Find<Button>(form, button).PerformClick(); }

    /// <summary>
    /// The Save button is reached through the dialog's field, not by a control search.
    /// </summary>
    static void Save(Form dialog) { Field<Button>(dialog, "btnSave").PerformClick(); }

    static Action<Form> Set(params string[] fieldValues)
    {
        return dialog =>
        {
            // Name and value pairs: element i is a field name and i + 1 its text.
            // Set("txtPatientName", "Doe^John", "txtPatientID", "P1") sets two fields, then saves.
            for (int i = 0; i < fieldValues.Length; i += 2)
                Field<Control>(dialog, fieldValues[i]).Text = fieldValues[i + 1];
            Save(dialog);
        };
    }

    /// <summary>
    /// Opens the file dialog that the form's field names in the file's folder, types its name
    /// there and confirms it
    /// </summary>
    static Action<Form> ChooseFile(MainForm form, string dialogField, string path)
    {
        FileDialog files = Field<FileDialog>(form, dialogField);
        // Set outside the returned action, so the dialog already lists the file's folder when it
        // opens.
        files.InitialDirectory = Path.GetDirectoryName(path);
        return dialog =>
        {
            // Types the name into the dialog's private file name box and presses its private
            // confirm button, found through its fields.
            Field<ComboBox>(files, "fileNameComboBox").Text = Path.GetFileName(path);
            Field<Button>(files, "openSaveButton").PerformClick();
        };
    }

    /// <summary>
    /// A grid bound to nothing, or to another type, reads as no rows.
    /// </summary>
    static List<T> Rows<T>(DataGridView grid) { return (grid.DataSource as List<T>) ?? new List<T>(); }

    /// <summary>Makes the row current as a click on it does</summary>
    static void MakeCurrent(DataGridView grid, int row) { grid.CurrentCell = grid.Rows[row].Cells.Cast<DataGridViewCell>().First(c => c.Visible); }

    /// <summary>Each control lies inside its parent (a tab's page label and buttons, the About panel)</summary>
    static void InsideItsParent(MainForm form, params string[] names)
    {
        foreach (string name in names)
        {
            Control control = Find<Control>(form, name);
            // Bounds are in the parent's client coordinates. The message shows both rectangles
            // when a control spills out.
            Assert.True(control.Parent.ClientRectangle.Contains(control.Bounds), name + " at " + control.Bounds + " in " + control.Parent.ClientRectangle);
        }
    }

    static void Select(DataGridView grid, int row)
    {
        // Exactly one row ends up selected, so the double-click, duplicate and delete act on that
        // row.
        grid.ClearSelection();
        grid.Rows[row].Selected = true;
    }

    // ---- the jobs

    [Theory, InlineData("SQLite"), InlineData("MySQL_odbc")]
    public void Worklist_InsertsEditsDuplicatesAndDeletesAnEntry(string provider)
    {
        Open(provider);
        WithWindow(form =>
        {
            HL7Grid grid = Find<HL7Grid>(form, "dgvMain");
            // The insert dialog's title is the only window seen. Its save adds one row with the
            // typed values.
            Assert.Equal(new[] { "New worklist entry" }, Answering(() => Click(form, "btnInsert"),
                Set("txtPatientName", "Doe^John", "txtPatientID", "P1", "txtAccessionNumber", "A1", "cbModality", "CT", "txtWeight", "70")));
            MWLEntry entry = Assert.Single(Rows<MWLEntry>(grid));
            Assert.Equal(new object[] { "Doe^John", "P1", "A1", "CT", 70d }, new object[] { entry.PatientName, entry.PatientId, entry.AccessionNumber, entry.Modality, entry.PatientWeight });
            // The new study UID is generated under the 2.25 root.
            Assert.StartsWith("2.25.", entry.StudyInstanceUid);
            Assert.Equal(entry.ReqProcId, entry.RequiredProcedureId);

            Select(grid, 0);
            // Double-clicking the selected row opens the edit dialog. Fields it does not touch,
            // such as accession and weight, keep their values.
            Answering(() => Raise(grid, "OnDoubleClick", EventArgs.Empty), Set("txtPatientName", "Roe^John", "txtStepDescription", "contrast"));
            entry = Assert.Single(Rows<MWLEntry>(grid));
            Assert.Equal(new[] { "Roe^John", "contrast", "A1", "70" }, new[] { entry.PatientName, entry.StepDescription, entry.AccessionNumber, entry.PatientWeight.ToString() });

            Select(grid, 0);
            // Duplicating copies the selected entry. With a new accession number, the copy shares
            // the patient but gets its own study UID.
            Answering(() => Click(form, "btnDuplicate"), Set("txtAccessionNumber", "A2"));
            List<MWLEntry> entries = Rows<MWLEntry>(grid);
            Assert.Equal(new[] { "A1", "A2" }, entries.Select(e => e.AccessionNumber).OrderBy(a => a));
            Assert.Single(entries.Select(e => e.PatId).Distinct());
            Assert.Equal(2, entries.Select(e => e.StudyInstanceUid).Distinct().Count());

            // The patient stays while another request has it and goes with its last one.
            foreach (int left in new[] { 1, 0 })
            {
                Select(grid, 0);
                // The confirmation box has an empty caption. Answering "Yes" deletes the selected
                // entry.
                Assert.Equal(new[] { ": Are you sure?" }, Answering(() => Click(form, "btnDelete"), null, "Yes"));
                Assert.Equal(left, Rows<MWLEntry>(grid).Count);
                Assert.Equal(left, Dal().GetPatientsList(new PatientSearchParemeters { PatientOrigin = Origin.N_PATIENT }).PatientsEntries.Count);
            }
        });
    }

    [Theory, InlineData("SQLite"), InlineData("MySQL_odbc")]
    public void Worklist_SearchesByFiltersAndPeriodAndPages(string provider)
    {
        Open(provider);
        // Three entries today (one on ST2 with an MR description), one 3 days back and one 40 days
        // back.
        Seed(Entry("Alpha", "A1", "CT", Today), Entry("Beta", "B1", "MR", Today, "ST2", "MR Knee"), Entry("Gamma", "G1", "CT", Today),
            Entry("Delta", "D1", "CT", Today.AddDays(-3)), Entry("Epsilon", "E1", "US", Today.AddDays(-40)));
        WithWindow(form =>
        {
            HL7Grid grid = Find<HL7Grid>(form, "dgvMain");
            Func<string> names = () => string.Join(",", Rows<MWLEntry>(grid).Select(e => e.PatientName));
            Assert.Equal("Alpha,Beta,Gamma", names());   // today, awaiting

            MakeCurrent(grid, 2);   // the last row, beyond the next list's end
            // A part of the name is enough: "amm" matches Gamma.
            Find<TextBox>(form, "PatNameEdit").Text = "amm";
            Click(form, "btnRunQuery");
            // Repaints the grid with the shorter list while the current row points beyond its end.
            grid.Refresh();
            Assert.Equal("Gamma", names());
            Find<TextBox>(form, "PatNameEdit").Text = "";
            Find<TextBox>(form, "StationNameEdit").Text = "ST2";
            Click(form, "btnRunQuery");
            Assert.Equal("Beta", names());
            // After clearing, modality, description and accession all have to match, and only
            // Gamma meets the three.
            Click(form, "btnClearQuery");
            Find<HL7ComboBox>(form, "comboBoxModality").SelectedValue = "CT";
            Find<ComboBox>(form, "cbRPDescriptions").Text = "Head";
            Find<TextBox>(form, "AccNoEdit").Text = "G";
            Click(form, "btnRunQuery");
            Assert.Equal("Gamma", names());

            Click(form, "btnClearQuery");
            Find<ComboBox>(form, "cbRPDescriptions").Text = "";
            // Widening the period takes in Delta from 3 days back, but not Epsilon from 40 days
            // back.
            Find<HL7ComboBox>(form, "cbPeriod").SelectedIndex = (int)SearchPeriod.ThisWeek;
            Click(form, "btnRunQuery");
            Assert.Equal("Alpha,Beta,Delta,Gamma", names());
            Find<HL7ComboBox>(form, "cbStatus").SelectedItem = "COMPLETED";
            Click(form, "btnRunQuery");
            Assert.Equal("", names());
            Find<HL7ComboBox>(form, "cbStatus").SelectedItem = "EVERYTHING";
            // Explicit from and to dates replace the period, and the period combo goes back to
            // index 0.
            Find<CheckBox>(form, "checkDateFrom").Checked = true;
            Find<DateTimePicker>(form, "dateStartDate").Value = Today.AddDays(-50);
            Find<CheckBox>(form, "checkDateTo").Checked = true;
            Find<DateTimePicker>(form, "dateEndDate").Value = Today.AddDays(-1);
            Click(form, "btnRunQuery");
            Assert.Equal("Delta,Epsilon", names());
            Assert.Equal(0, Find<HL7ComboBox>(form, "cbPeriod").SelectedIndex);

            // A short window holds two rows a page: five entries take three pages.
            form.Height -= grid.Height - 110;
            Find<CheckBox>(form, "checkDateFrom").Checked = false;
            Find<CheckBox>(form, "checkDateTo").Checked = false;
            Click(form, "btnRunQuery");
            Label pages = Find<Label>(form, "lblPages");
            Assert.Equal(new[] { "Page 1 of 3", "Alpha,Beta" }, new[] { pages.Text, names() });
            InsideItsParent(form, "btnPrevPage", "lblPages", "btnNextPage");
            Click(form, "btnNextPage");
            Click(form, "btnNextPage");
            Assert.Equal(new[] { "Page 3 of 3", "Gamma" }, new[] { pages.Text, names() });
            // The last page disables the next button.
            Assert.False(Find<Button>(form, "btnNextPage").Enabled);
            Click(form, "btnPrevPage");
            Assert.Equal(new[] { "Page 2 of 3", "Delta,Epsilon" }, new[] { pages.Text, names() });
        });
    }

    [Theory, InlineData("SQLite"), InlineData("MySQL_odbc")]
    public void Worklist_ImportsCsvRowsUntilABadRow(string provider)
    {
        Open(provider);
        string csv = Path.Combine(Scratch(), "worklist.csv");
        string day = Today.ToString("yyyy-MM-dd");
        // A header with ten columns, then two good rows and one short row. The quoted fields keep
        // their commas.
        File.WriteAllText(csv, "Patient Name,First Name,Patient ID,Birth Date,Gender,Modality,Start Date,Time,Requested Procedure Description,Weight\n"
            + "Doe,John,P10,1980-01-02,Male,CT," + day + ",10:30,CT Head,70\n"
            + "\"Roe, Jr\",Jane,P11,1975-05-06,F,MR,,11:00,\"MR Knee, left\",\n"   // a time alone: today
            + "only,three,fields\n");
        try
        {
            WithWindow(form =>
            {
                Find<HL7ComboBox>(form, "cbStatus").SelectedItem = "EVERYTHING";
                // seen[0] is the file dialog's title, and the message boxes follow it.
                List<string> seen = Answering(() => Click(form, "btnImportCsv"), ChooseFile(form, "ofd", csv));
                // Import stops at the short row, which the box quotes. The two rows before it stay
                // imported.
                Assert.Equal(": Invalid file structure (columns amount) in row\r\nonly,three,fields", seen[1]);
                Assert.Equal(": 2 rows were imported", seen[2]);
                List<MWLEntry> entries = Rows<MWLEntry>(Find<HL7Grid>(form, "dgvMain"));
                // Last and first name join with "^", "Male" becomes "M", and an empty weight is
                // stored as -1.
                Assert.Equal(new[] { "Doe^John|P10|M|CT|CT Head|70", "Roe, Jr^Jane|P11|F|MR|MR Knee, left|-1" },
                    entries.Select(e => string.Join("|", e.PatientName, e.PatientId, e.PatientSex, e.Modality, e.ReqProcDesc, e.PatientWeight)));
                Assert.Equal(new DateTime(Today.Year, Today.Month, Today.Day, 10, 30, 0), entries[0].StartDateDT);
                Assert.Equal(Today.Date.AddHours(11), entries[1].StartDateDT);
            });
        }
        finally { Directory.Delete(Path.GetDirectoryName(csv), true); }
    }

    // The SQL Server layers show no message of their own: one is given a missing MariaDB database, the other no server
    [Theory, InlineData("SQLite", "missing database"), InlineData("MySQL_odbc", "Unknown database"),
        InlineData("MSSQL_odbc", "Connection string is not valid"), InlineData("MSSQL_client", "Connection string is not valid")]
    public void Worklist_AWrongConnectionStringWarnsAndDisablesEditingAndPaging(string provider, string error)
    {
        // Each provider gets a connection string that cannot work: a missing SQLite file, a
        // database that does not exist on the MySQL server (also used for MSSQL_odbc), or a server
        // port that refuses, with a 1 s timeout.
        Open(provider, provider == "SQLite" ? "Data Source=" + Path.Combine(Path.GetTempPath(), "apps_mwl_missing.db") + ";Version=3;"
            : provider == "MSSQL_client" ? "Data Source=127.0.0.1,1;Initial Catalog=mwl;Connect Timeout=1;" : TestDb.MySqlOdbc + "Database=apps_mwl_missing;");
        MainForm form = null;
        List<string> seen = null;
        WindowThread.Run(() =>
        {
            // The boxes appear while the form is built and shown, so construction itself runs
            // inside Answering and WithWindow cannot be used.
            seen = Answering(() =>
            {
                form = new MainForm();
                form.Show();
                Application.DoEvents();
            });
            Assert.Contains(error, seen[0]);
            // The last box repeats the connection string that failed.
            Assert.Equal(": Connection string is not valid!!!\r\n" + ConnStr, seen.Last());
            Assert.False(Find<Button>(form, "btnInsert").Enabled);
            Assert.False(Find<Button>(form, "btnDelete").Enabled);
            Assert.False(Find<Label>(form, "lblAdvancedCaption").Enabled);
            Assert.False(Find<Button>(form, "btnNextPage").Visible || Find<Button>(form, "btnPrevPage").Visible || Find<Label>(form, "lblPages").Visible);
            form.Close();
        });
    }

    [Theory, InlineData("SQLite"), InlineData("MySQL_odbc")]
    public void Patients_SearchCreateEditAndANewProcedure(string provider)
    {
        Open(provider);
        // A patient who exists only in the DICOM server's rows, and a worklist patient with id W7.
        DicomFile("Dicom^Dora", "D7", "F", "1970-03-04", "9.1", Today, "CT", "9.1.1");
        Seed(Entry("Work^Walter", "W1", "MR", Today, id: "W7"));
        WithWindow(form =>
        {
            HL7Grid grid = Find<HL7Grid>(form, "dgvPatients");
            Func<string> names = () => string.Join(",", Rows<PatientEntry>(grid).Select(p => p.PatientName + "/" + p.PatientOrigin));
            TabControl tabs = Find<TabControl>(form, "tcMain");
            tabs.SelectedTab = Find<TabPage>(form, "tpPatients");
            // The patients tab lists DICOM patients only until the origin is widened.
            Assert.Equal("Dicom^Dora/DICOM_FILES", names());
            Find<HL7ComboBox>(form, "cbPatientOrigin").SelectedIndex = (int)Origin.All;
            Click(form, "btnRunPatientsQuery");
            Assert.Equal("Dicom^Dora/DICOM_FILES,Work^Walter/N_PATIENT", names());
            InsideItsParent(form, "btnPatientsPrevPage", "lblPatientsPages", "btnPatientsNextPage");
            MakeCurrent(grid, 1);
            // Filtering by patient id: "W" matches W7 and not D7.
            Find<TextBox>(form, "txtPatientsPatId").Text = "W";
            Click(form, "btnRunPatientsQuery");
            grid.Refresh();
            Assert.Equal("Work^Walter/N_PATIENT", names());
            Click(form, "btnClearPatientsQuery");

            Assert.Equal(new[] { "New patient" }, Answering(() => Click(form, "btnCreatePatient"),
                Set("txtPatientName", "New^Nina", "txtPatientID", "N1", "txtSSN", "123-45", "cbSex", "F")));
            Assert.Equal("Dicom^Dora/DICOM_FILES,New^Nina/N_PATIENT,Work^Walter/N_PATIENT", names());

            Select(grid, 1);
            string ssn = null;
            // The edit dialog is pre-filled, as the SSN read before saving shows. Id and weight
            // are changed.
            Assert.Equal(new[] { "Edit patient" }, Answering(() => Raise(grid, "OnDoubleClick", EventArgs.Empty), dialog =>
            {
                ssn = Field<TextBox>(dialog, "txtSSN").Text;
                Set("txtPatientID", "N2", "txtWeight", "61.5")(dialog);
            }));
            Assert.Equal("123-45", ssn);
            PatientEntry nina = Rows<PatientEntry>(grid)[1];
            Assert.Equal(new[] { "N2", "F", "61.5" }, new[] { nina.PatientID, nina.PatientSex, Dal().GetPatientById(nina.PatId)["patient_weight"].ToString() });

            Select(grid, 1);
            // A cell click on the selected row shows the button for a new procedure.
            Raise(grid, "OnCellClick", new DataGridViewCellEventArgs(0, 1));
            Button newProcedure = Find<Button>(form, "btnNewProcForPatient");
            Assert.True(newProcedure.Visible);
            bool patientLocked = false;
            Answering(() => newProcedure.PerformClick(), dialog =>
            {
                // The new procedure dialog carries the patient's name, with the name box disabled.
                patientLocked = !Field<TextBox>(dialog, "txtPatientName").Enabled && Field<TextBox>(dialog, "txtPatientName").Text == "New^Nina";
                Set("cbModality", "US", "txtAccessionNumber", "N-1")(dialog);
            });
            Assert.True(patientLocked);
            MWLEntry procedure = Assert.Single(Dal().GetMWLList(new MWLSearchParemeters { AccessionNumber = "N-1" }).MWLEntries);
            // The procedure is linked to the existing patient by PatId, name and id.
            Assert.Equal(new[] { nina.PatId.ToString(), "New^Nina", "N2", "US" }, new[] { procedure.PatId, procedure.PatientName, procedure.PatientId, procedure.Modality });
            // No third patient is created: the procedure reuses Nina.
            Assert.Equal(2, Dal().GetPatientsList(new PatientSearchParemeters { PatientOrigin = Origin.N_PATIENT }).PatientsEntries.Count);
        });
    }

    [Theory, InlineData("SQLite"), InlineData("MySQL_odbc")]
    public void Studies_SearchesWithDatesAndPages(string provider)
    {
        Open(provider);
        // Study 1.1 has two CT images in one series and one SR image in another, giving 2 series,
        // 3 instances and modalities CT and SR.
        DicomFile("Doe^John", "P1", "M", "1980-01-02", "1.1", Today, "CT", "1.1.1", "ACC1");
        DicomFile("Doe^John", "P1", "M", "1980-01-02", "1.1", Today, "CT", "1.1.1", "ACC1");
        DicomFile("Doe^John", "P1", "M", "1980-01-02", "1.1", Today, "SR", "1.1.2", "ACC1");
        DicomFile("Roe^Jane", "P2", "F", "1975-05-06", "2.2", Today.AddHours(-20), "MR", "2.2.1");
        DicomFile("Moe^Max", "P3", "M", "1990-07-08", "3.3", Today.AddDays(-10), "CT", "3.3.1");
        WithWindow(form =>
        {
            HL7Grid grid = Find<HL7Grid>(form, "dgvStudies");
            Func<string> studies = () => string.Join(",", Rows<StudyEntry>(grid).Select(s => s.StudyInstanceUID));
            Find<TabControl>(form, "tcMain").SelectedTab = Find<TabPage>(form, "tpStudies");
            Assert.Equal("1.1,2.2", studies());   // since yesterday
            StudyEntry study = Rows<StudyEntry>(grid)[0];
            Assert.Equal(new[] { "ACC1", "2", "3" }, new[] { study.AccessionNumber, study.NumberOfStudyRelatedSeries, study.NumberOfStudyRelatedInstances });
            Assert.Equal(new[] { "CT", "SR" }, study.ModalitiesInStudy.Split(',').OrderBy(m => m));

            Find<CheckBox>(form, "chbStudiesDateFrom").Checked = false;
            Click(form, "btnRunStudiesQuery");
            // With no start date, the older study 3.3 is listed too.
            Assert.Equal("1.1,3.3,2.2", studies());
            Find<TextBox>(form, "txtStudiesAccNum").Text = "ACC1";
            Click(form, "btnRunStudiesQuery");
            Assert.Equal("1.1", studies());
            Find<TextBox>(form, "txtStudiesAccNum").Text = "";
            Click(form, "btnRunStudiesQuery");
            MakeCurrent(grid, 2);
            // Study 1.1 counts as CT because one of its series is CT. Together with "Male", Roe's
            // MR study drops out.
            Find<HL7ComboBox>(form, "comboBoxStudiesModality").SelectedValue = "CT";
            Find<HL7ComboBox>(form, "cbStudiesPatSex").SelectedItem = "Male";
            Click(form, "btnRunStudiesQuery");
            grid.Refresh();
            Assert.Equal("1.1,3.3", studies());
            Find<CheckBox>(form, "chbStudiesPatBD").Checked = true;
            Find<DateTimePicker>(form, "dateStudiesPatBD").Value = new DateTime(1990, 7, 8);
            Click(form, "btnRunStudiesQuery");
            Assert.Equal("3.3", studies());

            Click(form, "btnClearStudiesQuery");
            // The grid is shrunk to 90 pixels, which holds one row a page, so three studies make
            // three pages.
            form.Height -= grid.Height - 90;   // one row a page
            Find<CheckBox>(form, "chbStudiesDateFrom").Checked = false;
            Click(form, "btnRunStudiesQuery");
            Label pages = Find<Label>(form, "lblStudiesPages");
            Assert.Equal(new[] { "Page 1 of 3", "1.1" }, new[] { pages.Text, studies() });
            InsideItsParent(form, "btnStudiesPrevPage", "lblStudiesPages", "btnStudiesNextPage");
            Click(form, "btnStudiesNextPage");
            Assert.Equal(new[] { "Page 2 of 3", "3.3" }, new[] { pages.Text, studies() });
            Click(form, "btnStudiesPrevPage");
            Assert.Equal("Page 1 of 3", pages.Text);
        });
    }

    [Fact]
    public void About_UserManualAndSavingTheConfiguration()
    {
        Open("SQLite");
        string zip = Path.Combine(Scratch(), "mwl.zip");
        string restored = Path.Combine(Path.GetDirectoryName(zip), "restored");
        // The SQLite file is copied to the program's folder as DicomServer.db, so the saved
        // configuration contains it. finally removes it again.
        File.Copy(ConnStr.Split('=', ';')[1], Path.Combine(Folder, "DicomServer.db"), true);
        try
        {
            WithWindow(form =>
            {
                Find<TabControl>(form, "tcMain").SelectedTab = Find<TabPage>(form, "tpAbout");
                // Checked on the first showing of the tab, so the panel is inside the page as laid
                // out at start.
                InsideItsParent(form, "pnlAbout");   // centred at start
                Assert.StartsWith("About ", Assert.Single(Answering(() => Click(form, "btnAbout"))));
                // The user manual button shows a box whose text names the manual's file.
                Assert.Contains(HL7UIDefinitions.UserManualFileName, Assert.Single(Answering(() => Click(form, "btnUserManual"))));
                Answering(() => Click(form, "btnSaveConfiguration"), ChooseFile(form, "sfdZip", zip));
            });
            // The restore (after which the window restarts the program) takes the saved file.
            Directory.CreateDirectory(restored);
            bool done = false;
            // Restored into an empty folder of its own, on a window thread, with "No" answering
            // its boxes.
            WindowThread.Run(() => Answering(() => done = ConfigStorageHandler.RestoreConfigsAndDefinitions(restored, zip, StorageType.MWL), null, "No"));
            Assert.True(done);
            // The restored folder holds the database, both text lists and the manager's config.
            Assert.Equal(new[] { "DicomServer.db", "ModalityCodes.txt", "ObtaTorWorklistManager.exe.config", "ProcedureDescription.txt" },
                Directory.GetFiles(restored).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Contains("HL7ConnectionString", File.ReadAllText(Path.Combine(restored, "ObtaTorWorklistManager.exe.config")));
        }
        finally
        {
            File.Delete(Path.Combine(Folder, "DicomServer.db"));
            Directory.Delete(Path.GetDirectoryName(zip), true);
        }
    }

    // ---- the SQL-building rules of each provider's layer

    [Theory, InlineData("SQLite"), InlineData("MySQL_odbc")]
    public void Rules_WorklistFiltersJoinWithAndPeriodsCountBackAndDatesReplaceThem(string provider)
    {
        Open(provider);
        // Start dates 0, 6, 20, 300 and 400 days back, one entry each. Names are the expected
        // results, returned in name order.
        Seed(Entry("Today", "T1", "CT", Today), Entry("Week", "W1", "CT", Today.AddDays(-6)), Entry("Month", "M1", "CT", Today.AddDays(-20)),
            Entry("Year", "Y1", "CT", Today.AddDays(-300)), Entry("Old", "O1", "CT", Today.AddDays(-400)));
        Browser_DAL dal = Dal();
        Func<MWLSearchParemeters, string> names = p => string.Join(",", dal.GetMWLList(p).MWLEntries.Select(e => e.PatientName));
        Assert.Equal("Month,Old,Today,Week,Year", names(new MWLSearchParemeters()));

        string week = dal.GetMWLList(new MWLSearchParemeters { AccessionNumber = "W1" }).MWLEntries[0].PatId;
        // Internal id and accession part combine with AND: "1" is in W1, while "T1" belongs to
        // another entry.
        Assert.Equal("Week", names(new MWLSearchParemeters { InternalId = week, AccessionNumber = "1" }));
        Assert.Equal("", names(new MWLSearchParemeters { InternalId = week, AccessionNumber = "T1" }));
        Assert.Equal("", names(new MWLSearchParemeters { PatientId = "none" }));

        Assert.Equal("Today", names(new MWLSearchParemeters { Period = SearchPeriod.Today }));
        // Periods count back from today, so an entry 20 days back is in "this month" even across a
        // month boundary.
        Assert.Equal("Month,Today,Week", names(new MWLSearchParemeters { Period = SearchPeriod.ThisMonth }));
        Assert.Equal("Month,Today,Week,Year", names(new MWLSearchParemeters { Period = SearchPeriod.ThisYear }));
        // An explicit to-date replaces the Today period: everything before 100 days back is
        // listed.
        Assert.Equal("Old,Year", names(new MWLSearchParemeters { Period = SearchPeriod.Today, IsToDate = true, ToDate = Today.AddDays(-100) }));
        // An explicit from-date replaces ThisYear, so only entries newer than 25 days are left.
        Assert.Equal("Month,Today,Week", names(new MWLSearchParemeters { Period = SearchPeriod.ThisYear, IsFromDate = true, FromDate = Today.AddDays(-25) }));

        Assert.Equal("Month,Old,Today,Week,Year", names(new MWLSearchParemeters { status = "AWAITING" }));
        Assert.Equal("", names(new MWLSearchParemeters { status = "IN PROGRESS" }));
    }

    [Theory, InlineData("SQLite"), InlineData("MySQL_odbc")]
    public void Rules_PatientOriginsMergeTwinsAndStudyFiltersCutEitherEnd(string provider)
    {
        Open(provider);
        // Two DICOM patients, two and five days back.
        DicomFile("Doe^John", "P1", "M", "1980-01-02", "1.1", Today.AddDays(-2), "CT", "1.1.1", "ACC1");
        DicomFile("Roe^Jane", "P2", "F", "1975-05-06", "2.2", Today.AddDays(-5), "MR", "2.2.1", "ACC2");
        // The same name and id as the first DICOM patient, so All lists that patient once, as
        // N_PATIENT.
        Seed(Entry("Doe^John", "A9", "CT", Today, id: "P1"));   // the DICOM patient's twin in N_PATIENT
        Browser_DAL dal = Dal();
        Func<Origin, string, string> patients = (origin, name) => string.Join(",", dal.GetPatientsList(new PatientSearchParemeters { PatientOrigin = origin, PatientName = name })
            .PatientsEntries.Select(p => p.PatientName + "/" + p.PatientOrigin));
        Assert.Equal("Doe^John/N_PATIENT,Roe^Jane/DICOM_FILES", patients(Origin.All, ""));
        Assert.Equal("Doe^John/DICOM_FILES,Roe^Jane/DICOM_FILES", patients(Origin.DICOM_FILES, ""));
        // "oe^J" also matches Roe^Jane, but she is not an N_PATIENT.
        Assert.Equal("Doe^John/N_PATIENT", patients(Origin.N_PATIENT, "oe^J"));

        Func<StudySearchParemeters, string> studies = p => string.Join(",", dal.GetStudiesList(p).StudiesEntries.Select(e => e.StudyInstanceUID));
        // An accession part is enough: "CC2" matches ACC2.
        Assert.Equal("2.2", studies(new StudySearchParemeters { AccessionNumber = "CC2" }));
        // A to-date of 3 days back keeps the 5-day-old study and drops the 2-day-old one.
        Assert.Equal("2.2", studies(new StudySearchParemeters { IsToDate = true, ToDate = Today.AddDays(-3) }));
        Assert.Equal("1.1", studies(new StudySearchParemeters { PatientName = "oe", PatientId = "1", PatientSex = "M" }));
        // Name "oe" matches both patients, but neither the female one nor a CT study fits.
        Assert.Equal("", studies(new StudySearchParemeters { PatientName = "oe", PatientSex = "F", Modality = "CT" }));
    }

    [Theory, InlineData("SQLite"), InlineData("MySQL_odbc")]
    public void Rules_WeightAndHeightKeepTheirFractionsUnderACommaCultureAndStayNullWhenNotGiven(string provider)
    {
        Open(provider);
        CultureInfo culture = CultureInfo.CurrentCulture;
        // A comma-decimal culture for the current thread, restored in finally.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            MWLEntry doe = Entry("Doe^John", "A1", "CT", Today);
            doe.PatientWeight = 70.5;
            Seed(doe, Entry("Roe^Jane", "A2", "CT", Today));   // no weight, no height
            Browser_DAL dal = Dal();
            string err = "";
            List<MWLEntry> entries = dal.GetMWLList(new MWLSearchParemeters()).MWLEntries;
            // The height is set through the update path, the weight through the insert path, so
            // both writes are covered.
            entries[0].PatientHeight = 1.75;
            foreach (MWLEntry entry in entries)
                Assert.True(dal.UpdateNewMWLRows(entry, ref err), err);
            Assert.True(dal.InsertNewPatient(new PatientEntry(0, "New^Nina", "N1", Today, "F", 61.5, -1, "N_PATIENT"), new AdditionalPatientData("", "", ""), ref err), err);
            Func<string, string> stored = id => { System.Data.DataRow patient = dal.GetPatientById(int.Parse(id)); return patient["patient_weight"] + "/" + patient["patient_height"]; };
            // The stored values are read back with the current culture, giving "70,5" and "1,75".
            // Values that were not given stay null and print as empty.
            Assert.Equal(new[] { "70,5/1,75", "/" }, entries.Select(e => stored(e.PatId)));
            // A new patient with weight 61.5 and height -1 stores its fraction, and the height
            // stays null.
            Assert.Equal("61,5/", stored(dal.GetPatientsList(new PatientSearchParemeters { PatientOrigin = Origin.N_PATIENT, PatientName = "Nina" }).PatientsEntries[0].PatId.ToString()));
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Theory, InlineData("SQLite"), InlineData("MySQL_odbc")]
    public void Rules_AnEntryWhoseInsertFailsLeavesNoRows(string provider)
    {
        Open(provider);
        Seed(Entry("Doe^John", "A1", "CT", Today));
        // A unique index on accession numbers makes the second "A1" insert fail partway.
        Sql("CREATE UNIQUE INDEX accession ON SERVICE_REQUEST (accession_number)");
        Browser_DAL dal = Dal();
        string err = "";
        Assert.False(dal.InsertNewMWLRows(Entry("Roe^Jane", "A1", "MR", Today), false, ref err));
        Assert.Equal("Doe^John", string.Join(",", dal.GetMWLList(new MWLSearchParemeters()).MWLEntries.Select(e => e.PatientName)));
        // No patient row from the failed insert remains.
        Assert.Single(dal.GetPatientsList(new PatientSearchParemeters { PatientOrigin = Origin.N_PATIENT }).PatientsEntries);
        // A distinct accession goes in afterwards, so the data layer still works after the
        // failure.
        Assert.True(dal.InsertNewMWLRows(Entry("Roe^Jane", "A2", "MR", Today), false, ref err), err);
    }
}
