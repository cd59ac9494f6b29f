/*
 * Runs CopyFromBackup.exe on a temp folder that holds a SQLite database with one DICOM_FILES row
 * and five loose files. It then checks two things: that the database and the four definition files
 * were copied into CleanDefinitions while notes.txt was left behind, and that the CMOVE_ views and
 * the scheduled-step worklist view were rebuilt so a stored file resolves to a full path.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;

public class CopyFromBackupTests
{
    [Fact]
    public void CopiesTheDefinitionsAndRebuildsTheViews()
    {
        string folder = Path.Combine(Path.GetTempPath(), "apps_copy_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string db = Path.Combine(folder, "DicomServer.db");
        TestDb.NewSQLite(db);
        using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + db))
        {
            conn.Open();
            new SQLiteCommand("INSERT INTO DICOM_FILES (patient_id, sop_instance_uid, rel_path) VALUES ('P1', '1.2.3', 'P1\\1.dcm')", conn).ExecuteNonQuery();
        }
        // Each file's content is its own name, so reading segDefs.251 back from CleanDefinitions
        // shows the content was copied as well as the name.
        foreach (string name in new[] { "ObtaTorSender.exe.config", "hl7types.xml", "msgRules.251", "segDefs.251", "notes.txt" })
            File.WriteAllText(Path.Combine(folder, name), name);

        TestDb.RunProgram(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CopyFromBackup.exe"), "\"" + folder + "\"");

        string clean = Path.Combine(folder, "CleanDefinitions");
        // The ordinal sort puts uppercase before lowercase, so "DicomServer.db" and
        // "ObtaTorSender.exe.config" come before "hl7types.xml", "msgRules.251" and "segDefs.251".
        Assert.Equal(new[] { "DicomServer.db", "ObtaTorSender.exe.config", "hl7types.xml", "msgRules.251", "segDefs.251" },
            Directory.GetFiles(clean).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        Assert.Equal("segDefs.251", File.ReadAllText(Path.Combine(clean, "segDefs.251")));
        using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + db))
        {
            conn.Open();
            // Four CMOVE_ views plus the one CFIND worklist view make five.
            Assert.Equal(5L, new SQLiteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'view' AND (name LIKE 'CMOVE_%' OR name = 'CFIND_ScheduledProcedureStepSequence_VIEW')", conn).ExecuteScalar());
            // The row's rel_path 'P1\1.dcm' comes back prefixed with the root directory, which a
            // fresh schema stores as \DSRSVC under configuration id 1.
            Assert.Equal("\\DSRSVC\\P1\\1.dcm", new SQLiteCommand("SELECT file_path FROM CMOVE_IMAGE_VIEW WHERE SOPInstanceUID = '1.2.3'", conn).ExecuteScalar());
        }
        Directory.Delete(folder, true);
    }
}
