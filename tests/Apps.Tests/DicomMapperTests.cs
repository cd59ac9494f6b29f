/*
 * Runs DICOMMapper.exe from a temp folder holding copies of its binaries and definitions, plus a
 * config whose HL7ConnectionString points at a fresh SQLite file or MariaDB database. Open builds
 * that folder, loads DBService on the same database, registers the folder as storage root 1 and
 * lists the given file names in DICOM_FILES relative to it. The mapper tests then read back each
 * file's state, the mapped rows and the saved last id; the last test checks definition matching
 * directly through DICOMDefinitionsHandler.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using DAL;
using DicomMappingConfig;
using Xunit;

/// <summary>
/// DICOMMapper.exe run from a copy of its install folder, its config pointed at a fresh SQLite
/// database or MariaDB database apps_dcm_*, on DICOM files made by dcmtk's dump2dcm and listed in
/// DICOM_FILES under a storage root
/// </summary>
[Collection(TestDb.Collection)]
public class DicomMapperTests : IDisposable
{
    /// <summary>
    /// Ends with exactly one separator, so file names can be appended by plain concatenation.
    /// </summary>
    static readonly string Install = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
    /// <summary>
    /// These lines are shared by the CT files: SOP class, instance UID and modality CT. The last
    /// test shows that the modality decides whether the CT definition matches.
    /// </summary>
    const string CT = "(0008,0016) UI =CTImageStorage\n(0008,0018) UI [1.2.3.4]\n(0008,0060) CS [CT]\n";

    readonly string dir = Path.Combine(Path.GetTempPath(), "apps_dcm_" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Name of the MariaDB database made by Open, or null with SQLite; Dispose drops it when it is
    /// set.
    /// </summary>
    string _mysql;

    public DicomMapperTests() { Directory.CreateDirectory(dir); }

    public void Dispose()
    {
        if (_mysql != null)
            TestDb.DropMySql(_mysql);
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Makes the mapper's folder on a new database and lists the files (names in dir) in DICOM_FILES
    /// </summary>
    void Open(string db, params string[] files)
    {
        // The assignment inside the argument records the MariaDB name for Dispose; the random
        // eight-hex-digit suffix keeps separate runs from sharing a database.
        string connStr = db == "sqlite" ? TestDb.NewSQLite(Path.Combine(dir, "DicomServer.db"))
            : TestDb.NewMySql(_mysql = "apps_dcm_" + Guid.NewGuid().ToString("N").Substring(0, 8));
        string provider = db == "sqlite" ? "SQLite" : "MySQL_odbc";
        // The mapper runs from dir with its own edited config, so these files are copied next to
        // it.
        foreach (string name in new[] { "DICOMMapper.exe", "DICOMMapperLib.dll", "DICOMHandler.dll", "rzdcxLib.dll", "DAL.dll", "IHL7.dll",
            "HL7MAPPING.dll", "HL7MSG.dll", "HL7Library.dll", "System.Data.SQLite.dll", "System.Data.SQLite.dll.config",
            "DICOMDefinitions.xml", "built_in_mapping.HL7KIT" })
            File.Copy(Install + name, Path.Combine(dir, name));
        XmlDocument config = new XmlDocument();
        config.Load(Install + "DICOMMapper.exe.config");
        // Only the connection string and provider are changed; the rest of the shipped config is
        // kept.
        XmlElement conn = (XmlElement)config.SelectSingleNode("//connectionStrings/add[@name='HL7ConnectionString']");
        conn.SetAttribute("connectionString", connStr);
        conn.SetAttribute("providerName", provider);
        config.Save(Path.Combine(dir, "DICOMMapper.exe.config"));

        DBService.LoadCurrentDBService(connStr, provider);
        // On a fresh database this root gets id 1, which is the storage_root_id written for every
        // file below.
        DBService.InsertStorageRoot(dir);
        // Each name is spliced into the SQL as is, as a path relative to the root.
        foreach (string file in files)
            DBService.ExecuteQuery("INSERT INTO DICOM_FILES (rel_path, storage_root_id) VALUES ('" + file + "', 1)", false);
    }

    string Dicom(string dump)
    {
        // Only the file name is kept, because rel_path is relative to the root folder dir.
        return Path.GetFileName(DicomTests.MakeDicom(dir, dump, ""));
    }

    static string Values(string table, string field)
    {
        // Joins one column over all rows, ordered by file_id for DICOM_FILES and by id elsewhere,
        // giving e.g. "1,2". A NULL value gives an empty piece, as in "RP1,".
        return string.Join(",", DBService.GetAllDataFromTable(table).Select("", table == "DICOM_FILES" ? "file_id" : "id").Select(r => r[field]));
    }

    [Theory]
    [InlineData("sqlite")]
    [InlineData("mysql")]
    public void TwoCTFilesAreMappedOnceAndTheLastIdIsKept(string db)
    {
        Open(db, Dicom(CT + "(0008,0050) SH [ACC1]\n(0010,0010) PN [Doe^Jane]\n(0010,0020) LO [P1]\n(0010,0030) DA [19800215]\n"
                + "(0020,000d) UI [1.2.3.100]\n(0040,0275) SQ\n(fffe,e000) na\n(0040,1001) SH [RP1]\n(fffe,e00d) na\n(fffe,e0dd) na\n"),
            Dicom(CT + "(0008,0050) SH [ACC2]\n(0010,0010) PN [Roe^Rick]\n(0010,0020) LO [P2]\n(0010,0030) DA [19751231]\n(0020,000d) UI [1.2.3.200]\n"));

        // Running twice checks that mapped files are skipped: the second run must leave every
        // table exactly as the first run did.
        for (int run = 0; run < 2; run++)
        {
            Assert.DoesNotContain("Error", TestDb.RunProgram(Path.Combine(dir, "DICOMMapper.exe")));
            Assert.Equal("1,1", Values("DICOM_FILES", "state"));
            Assert.Equal("Doe^Jane,Roe^Rick", Values("N_PATIENT", "patient_name"));
            Assert.Equal("ACC1,ACC2", Values("SERVICE_REQUEST", "accession_number"));
            // Each request links to the patient row made from the same file.
            Assert.Equal("1,2", Values("SERVICE_REQUEST", "patient_internal_id"));
            Assert.Equal("1.2.3.100,1.2.3.200", Values("REQUESTED_PROCEDURE", "study_instance_uid"));
            // Only the first file has a request attributes sequence holding RP1, so the second
            // file's req_proc_id is empty.
            Assert.Equal("RP1,", Values("REQUESTED_PROCEDURE", "req_proc_id"));
            // The saved last id is the highest file_id mapped, 2.
            Assert.Equal("2", DBService.GetCONFIGURATIONValue("1", "DICOM_FILES_last_id"));
        }
    }

    [Theory]
    [InlineData("sqlite")]
    [InlineData("mysql")]
    public void FilesWithoutDefinitionMissingOrBreakingANotNullColumnGetTheirStates(string db)
    {
        // The files, in order, are an MR file, a listed name with no file behind it, and a CT file
        // with no birth date.
        Open(db, Dicom("(0008,0016) UI =MRImageStorage\n(0008,0018) UI [1.2.3.5]\n(0008,0060) CS [MR]\n(0010,0010) PN [Doe^Jane]\n"),
            "missing.dcm", Dicom(CT + "(0010,0010) PN [Roe^Rick]\n"));
        // here a patient must have a birth date, and the last file has none
        DBService.ExecuteQuery(db == "sqlite" ? "DROP VIEW WORKLIST_VIEW; DROP TABLE N_PATIENT; CREATE TABLE N_PATIENT (id INTEGER PRIMARY KEY AUTOINCREMENT, "
            + "patient_name varchar(64), patient_id varchar(64), birth_date datetime NOT NULL, sex varchar(16))" : "ALTER TABLE N_PATIENT MODIFY birth_date datetime NOT NULL", false);

        // The mapper's log comes back as text and is searched below for each failure.
        string log = TestDb.RunProgram(Path.Combine(dir, "DICOMMapper.exe"));

        // The states per file are 3 for the MR file, which no definition matches; 4 for the
        // missing file; and 2 for the CT file whose insert broke the NOT NULL rule.
        Assert.Equal("3,4,2", Values("DICOM_FILES", "state"));
        // No patient row is left, so the failed insert was not kept.
        Assert.Equal("", Values("N_PATIENT", "patient_name"));
        Assert.Contains("DICOM Mapping of '" + Path.Combine(dir, "missing.dcm") + "' failed: File", log);
        // On SQLite the message names the column; through MariaDB ODBC the log holds a general
        // insert error instead.
        Assert.Contains(db == "sqlite" ? "N_PATIENT.birth_date can not be NULL" : "Error on insert message into Data Base", log);
        // The failing SQL is logged after "SQL:" with the patient name as a quoted literal.
        Assert.Contains("'Roe^Rick'", log.Substring(log.IndexOf("SQL:")));
    }

    [Fact]
    public void AFileIsOfADefinitionWhenAllItsFieldsMatch()
    {
        DICOMDefinitionsHandler definitions = new DICOMDefinitionsHandler();
        // Definitions are loaded from the install folder; each one carries the path of its
        // template file in PathToSource.
        definitions.LoadData(Install);
        string template = definitions.FindByID("CT").PathToSource;
        XmlDocument file = DICOMHandler.DICOMStructure.LoadStructure(template, false, false, "0");
        // Loading the CT template itself must match the CT definition by its identifying fields.
        Assert.Equal("CT", definitions.FindDefinitionByIdentifyingFields(file).ID);
        Assert.Equal("CT", definitions.FindIDByPath(template));

        // Changing only Modality makes no definition match, so modality is one of the identifying
        // fields.
        file.SelectSingleNode("/DICOM/Modality").InnerText = "MR";
        Assert.Null(definitions.FindDefinitionByIdentifyingFields(file));
    }
}
