using System;
using System.Data.Odbc;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

/// <summary>
/// Shared fixtures: fresh DICOM server databases made from the shipped schema (DAL/sql), and
/// running a program of the suite as a user does. Tests that use DAL.DBService's static state
/// join the collection named Collection, so they run one at a time.
/// </summary>
public static class TestDb
{
    public const string Collection = "DBService";

    public static string MySqlOdbc
    {
        get { return Environment.GetEnvironmentVariable("APPS_MYSQL_ODBC") ?? "Driver={MariaDB Unicode};Server=127.0.0.1;Port=3306;Uid=hl7;Pwd=hl7;OPTION=67108864;"; }
    }

    static string Schema(string kind)
    {
        return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", "DicomServer." + kind + ".sql"));
    }

    /// <summary>
    /// Makes a new SQLite database file from the shipped schema; returns its connection string
    /// </summary>
    public static string NewSQLite(string path = null)
    {
        path = path ?? Path.Combine(Path.GetTempPath(), "apps_" + Guid.NewGuid().ToString("N") + ".db");
        using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + path))
        {
            conn.Open();
            new SQLiteCommand(Schema("sqlite"), conn).ExecuteNonQuery();
        }
        return "Data Source=" + path + ";Version=3;";
    }

    /// <summary>
    /// Makes MariaDB database Name anew from the shipped MySQL schema; returns its ODBC connection string
    /// </summary>
    public static string NewMySql(string Name)
    {
        DropMySql(Name);
        using (OdbcConnection conn = new OdbcConnection(MySqlOdbc))
        {
            conn.Open();
            new OdbcCommand("CREATE DATABASE " + Name, conn).ExecuteNonQuery();
        }
        string connStr = MySqlOdbc + "Database=" + Name + ";";
        using (OdbcConnection conn = new OdbcConnection(connStr))
        {
            conn.Open();
            new OdbcCommand(Schema("mysql"), conn).ExecuteNonQuery();
        }
        return connStr;
    }

    public static void DropMySql(string Name)
    {
        using (OdbcConnection conn = new OdbcConnection(MySqlOdbc))
        {
            conn.Open();
            new OdbcCommand("DROP DATABASE IF EXISTS " + Name, conn).ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Leaves only the named entries in a configuration zip, so that its restore into the test
    /// output folder leaves the definitions there alone: other classes' tests read them meanwhile.
    /// </summary>
    public static void KeepOnly(string Zip, params string[] Names)
    {
        using (ZipArchive archive = ZipFile.Open(Zip, ZipArchiveMode.Update))
            foreach (ZipArchiveEntry entry in archive.Entries.Where(e => !Names.Contains(e.FullName)).ToList())
                entry.Delete();
    }

    /// <summary>
    /// Runs a program with Mono as README says; returns its standard error
    /// </summary>
    public static string RunProgram(string ExePath, string Args = "", string ServiceDir = null)
    {
        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + ExePath + "\" " + Args);
        psi.UseShellExecute = false;
        psi.RedirectStandardError = true;
        psi.WorkingDirectory = Path.GetDirectoryName(ExePath);
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        if (ServiceDir != null)
            psi.EnvironmentVariables["SERVICE_CONTROL_DIR"] = ServiceDir;
        using (Process p = Process.Start(psi))
        {
            string err = p.StandardError.ReadToEnd();
            Assert.True(p.WaitForExit(60000), "program did not end");
            return err;
        }
    }
}
