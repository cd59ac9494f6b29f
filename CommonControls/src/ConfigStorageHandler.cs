/*
 * Backs up and restores application configuration as ZIP archives, choosing the file set by
 * StorageType. ZipConfigsAndDefinitions puts the listed config and definition files at the archive
 * root. It also adds the mapping file that a config setting points to, and the files from the
 * DICOMTemplates subfolder under a "DICOMTemplates/" prefix. RestoreConfigsAndDefinitions first
 * checks that the archive holds the required names and offers to back up the current files. It
 * then extracts every entry into the destination folder. Finally it moves the extracted mapping
 * file back to the path recorded in the restored config. Missing source files are skipped quietly,
 * and the user is told the result through message boxes.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace CommonControls
{
    public class ConfigStorageHandler
    {
        /// <summary>
        /// Per-type file name lists, all relative to the application folder. CheckFileList treats
        /// them as names that must be present at the archive root, and ZipFilesList archives them.
        /// Several lists share DicomServer.db, so archiving more than one list relies on
        /// ZipFilesList skipping names that are already present.
        /// </summary>
        static string[] AllConfigsFiles = new string[] { "ObtaTorMapper.exe.config", "ObtaTorReceiver.exe.config", "ObtaTorSender.exe.config", "ObtaTorService.exe.config" };
        static string[] SenderConfigsFiles  = new string[] { "ObtaTorSender.exe.config" };
        static string[] ReceiverConfigsFiles= new string[] { "ObtaTorReceiver.exe.config" };
        static string[] HL7MapperConfigsFiles = new string[] { "ObtaTorMapper.exe.config", "DicomServer.db" };
        static string[] HL7ServiceConfigsFiles = new string[] { "ObtaTorService.exe.config", "DicomServer.db" };
        static string[] DICOMMapperConfigsFiles = new string[] { "DICOMMapper.exe.config", "DICOMDefinitions.xml", "DicomServer.db" };
        static string[] DSRSVCConfigsFiles = new string[] { "DicomServer.db", "DicomServer.ini" };
        static string[] MWLConfigsFiles = new string[] { "ObtaTorWorklistManager.exe.config", "ModalityCodes.txt", "ProcedureDescription.txt", "DicomServer.db" };
        static string[] HL7DefinitionsFiles = new string[] { "hl7types.xml", "built_in_mapping.HL7KIT" };

        /// <summary>
        /// Copies the file named by SettingName in the given config into DestinationFolder, keeping
        /// only its file name. An empty value or the built-in mapping name is ignored, and any
        /// failure reading the config or copying is swallowed.
        /// </summary>
        private static void SaveLastMappingFile(string SourceFolder, string DestinationFolder, string ConfigName, string SettingName)
        {
            string ConfigPath = Path.Combine(SourceFolder, ConfigName);
            if (File.Exists(ConfigPath) == true)
            {
                try
                {
                    ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                    fileMap.ExeConfigFilename = ConfigPath;
                    Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

                    if (config != null && config.AppSettings.Settings[SettingName] != null)
                    {

                        string mappingPath = config.AppSettings.Settings[SettingName].Value;
                        // The built-in mapping is matched case-insensitively by lowercasing; that
                        // file is handled with the HL7 definition files rather than as a mapping
                        // path.
                        if (mappingPath != "" && mappingPath.ToLower() != "built_in_mapping.hl7kit")
                        {
                            // Only the file name is kept, so a value such as a full path to a
                            // mapping file under another folder lands directly in
                            // DestinationFolder, overwriting any file of that name.
                            string mappingFileName = (new System.IO.FileInfo(mappingPath)).Name;
                              File.Copy(mappingPath, Path.Combine(DestinationFolder, mappingFileName), true);
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Copies the two fixed HL7 definition files plus every file matching msgRules.* and
        /// segDefs.* from SourceFolder, overwriting existing copies; each copy fails silently on
        /// its own.
        /// </summary>
        private static void SaveHL7DefinitionFiles(string SourceFolder, string DestinationFolder)
        {
            CopyOneFile(SourceFolder, DestinationFolder, "hl7types.xml");
            CopyOneFile(SourceFolder, DestinationFolder, "built_in_mapping.HL7KIT");

            // GetFiles returns full paths, so the name is taken back out with FileInfo because
            // CopyOneFile re-combines it with the folder.
            string[] filePaths = Directory.GetFiles(SourceFolder, "msgRules.*");
            foreach(string path in filePaths)
                CopyOneFile(SourceFolder, DestinationFolder, (new FileInfo(path)).Name);

            filePaths = Directory.GetFiles(SourceFolder, "segDefs.*");
            foreach (string path in filePaths)
                CopyOneFile(SourceFolder, DestinationFolder, (new FileInfo(path)).Name);
        }

        /// <summary>
        /// Copies the DICOM mapper config and definitions, then mirrors the top level of
        /// DICOMTemplates into DestinationFolder, creating the target subfolder first since
        /// File.Copy does not create directories.
        /// </summary>
        private static void SaveDICOMMapperDefinitions(string SourceFolder, string DestinationFolder)
        {
            CopyOneFile(SourceFolder, DestinationFolder, "DICOMMapper.exe.config");
            CopyOneFile(SourceFolder, DestinationFolder, "DICOMDefinitions.xml");

            //copy custom templates folder
            string SourcefolderName = Path.Combine(SourceFolder, "DICOMTemplates");
            if (Directory.Exists(SourcefolderName))
            {
                string DestfolderName = Path.Combine(DestinationFolder, "DICOMTemplates");
                if (!Directory.Exists(DestfolderName))
                    Directory.CreateDirectory(DestfolderName);

                // Only files directly in the templates folder are taken; nested subfolders are not
                // copied.
                string[] filePaths = Directory.GetFiles(SourcefolderName, "*.*");
                foreach (string path in filePaths)
                    CopyOneFile(SourcefolderName, DestfolderName, (new FileInfo(path)).Name);
            }
        }

        private static void SaveMWLViewerDefinitions(string SourceFolder, string DestinationFolder)
        {
            CopyOneFile(SourceFolder, DestinationFolder, "ObtaTorWorklistManager.exe.config");
            CopyOneFile(SourceFolder, DestinationFolder, "ModalityCodes.txt");
            CopyOneFile(SourceFolder, DestinationFolder, "ProcedureDescription.txt");
        }

        /// <summary>
        /// Copies one named file between folders with overwrite; a missing source is skipped and
        /// any IO error is swallowed, so callers cannot tell whether the copy happened.
        /// </summary>
        private static void CopyOneFile(string SourceFolder, string DestinationFolder, string FileName)
        {
            try
            {
                string path = Path.Combine(SourceFolder, FileName);
                if(File.Exists(path))
                    File.Copy(path, Path.Combine(DestinationFolder, FileName), true);
            }
            catch { }
        }

        /// <summary>
        /// Returns false only when the archive lacks a required file; errors opening or extracting
        /// the archive propagate to the caller. On success the user is told of the restore after
        /// the archive is closed, and true is returned.
        /// </summary>
        public static bool RestoreConfigsAndDefinitions(string DestinationFolder, string zipPath, StorageType storType)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                // Validation runs before anything is backed up or overwritten, so a wrong archive
                // leaves the destination untouched.
                if (CheckFileList(archive, storType) == false)
                    return false;

                // The optional backup is taken from DestinationFolder before any entry is
                // extracted, so it captures the files about to be replaced.
                if (MessageBox.Show("Do you want to backup your current configuration before restore?", "Restore " + storType.ToString() + " configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    commonAppData = Path.Combine(commonAppData, "DALVONEX");
                    Directory.CreateDirectory(commonAppData);
                    // The backup is named after the storage type, for example
                    // AllConfigurations.zip. ZipConfigsAndDefinitions deletes an existing file
                    // first, so each backup replaces the previous one of the same type.
                    commonAppData = Path.Combine(commonAppData, storType.ToString() + ".zip");
                    ZipConfigsAndDefinitions(DestinationFolder, commonAppData, storType);
                }

                // ExtractToFile does not create folders, so for the types whose archives can
                // contain "DICOMTemplates/" entries the subfolder must exist before extraction.
                if ((storType == StorageType.AllConfigurations) || (storType == StorageType.HL7Mapper) || (storType == StorageType.Hl7ServiceAndDICOMMapper) || (storType == StorageType.DICOMMapper))
                {
                    string DestfolderName = Path.Combine(DestinationFolder, "DICOMTemplates");
                    if (!Directory.Exists(DestfolderName))
                        Directory.CreateDirectory(DestfolderName);
                }

                // Every entry is extracted, not just the required ones, so the mapping file and
                // extra definition files come along.
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string deleteFilePath = Path.Combine(DestinationFolder, entry.FullName);
                    // Entry names are resolved against DestinationFolder, and any whose full path
                    // falls outside it (for example through ".." segments or an absolute name) is
                    // skipped.
                    if (!IsPathInsideFolder(DestinationFolder, deleteFilePath))
                        continue;
                    if (File.Exists(deleteFilePath))
                        File.Delete(deleteFilePath);
                    // The explicit delete beforehand means an existing file is replaced even when
                    // overwrite alone would fail on it.
                    entry.ExtractToFile(deleteFilePath, true);
                }
    

                // The mapping file was stored at the archive root, so it was just extracted into
                // DestinationFolder; this moves it to the location named in the restored config.
                // Types without a mapping setting do nothing here.
                switch (storType)
                {
                    case StorageType.AllConfigurations:
                        RestoreLastMappingFile(DestinationFolder, "ObtaTorService.exe.config", "MappingXMLName");
                        RestoreLastMappingFile(DestinationFolder, "ObtaTorMapper.exe.config", "LastXMLPath");
                        break;
                    case StorageType.HL7Service:
                        RestoreLastMappingFile(DestinationFolder, "ObtaTorService.exe.config", "MappingXMLName");
                        break;
                    case StorageType.Hl7ServiceAndDICOMMapper:
                        RestoreLastMappingFile(DestinationFolder, "ObtaTorService.exe.config", "MappingXMLName");
                        break;
                    case StorageType.HL7Mapper:
                        RestoreLastMappingFile(DestinationFolder, "ObtaTorMapper.exe.config", "LastXMLPath");
                        break;
                    case StorageType.Sender:
                        break;
                    case StorageType.Receiver:
                        break;
                }

            }

            MessageBox.Show("Configuration restored. Application or service will be restarted", "Restore " + storType.ToString() + " configuration", MessageBoxButtons.OK, MessageBoxIcon.Information);

            return true;
        }

        /// <summary>
        /// Both paths are made absolute, and the folder gets a trailing separator before a
        /// case-insensitive prefix test. With folder "C:\App", "C:\App\a.config" passes, while
        /// "C:\AppOld\a.config" fails because "C:\App\" is not its prefix. An empty folder means
        /// the current directory.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Picks the required name list for storType and returns false, after showing an error, at
        /// the first name not found as an exact archive entry. Types with no list, such as
        /// DataBase, always pass. Hl7ServiceAndDICOMMapper checks only the HL7 service list.
        /// </summary>
        private static bool CheckFileList(ZipArchive archive, StorageType storType)
        {
            string[] FileList =null;
            switch (storType)
            {
                case StorageType.AllConfigurations:
                    FileList = AllConfigsFiles;
                    break;
                case StorageType.Sender:
                    FileList = SenderConfigsFiles;
                    break;
                case StorageType.Receiver:
                    FileList = ReceiverConfigsFiles;
                    break;
                case StorageType.HL7Service:
                    FileList= HL7ServiceConfigsFiles;
                    break;
                case StorageType.Hl7ServiceAndDICOMMapper:
                    FileList = HL7ServiceConfigsFiles;
                    break;
                case StorageType.HL7Mapper:
                    FileList= HL7MapperConfigsFiles;
                    break;
                case StorageType.DICOMMapper:
                    FileList= DICOMMapperConfigsFiles;
                    break;
                case StorageType.DSRSVC:
                    FileList = DSRSVCConfigsFiles;
                    break;
                case StorageType.MWL:
                    FileList= MWLConfigsFiles;
                    break;
            }

            if (FileList != null)
            {
                foreach (string FileName in FileList)
                {
                    if (archive.GetEntry(FileName) == null)
                    {
                        MessageBox.Show("Selected ZIP file doesn't contain required files", "Restore " + storType.ToString() + " configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads SettingName from the restored config and, if the file it names was extracted into
        /// DestinationFolder, copies it to that recorded path, creating the folder if needed, and
        /// then deletes the extracted copy. Unlike the save helpers, exceptions here are not
        /// caught.
        /// </summary>
        private static void RestoreLastMappingFile(string DestinationFolder, string ConfigName, string SettingName)
        {
            string ConfigPath = Path.Combine(DestinationFolder, ConfigName);
            if (File.Exists(ConfigPath) == true)
            {
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = ConfigPath;
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

                if (config != null && config.AppSettings.Settings[SettingName] != null)
                {
                    string mappingPath = config.AppSettings.Settings[SettingName].Value;
                    // Empty values and the built-in mapping name are left alone because that file
                    // was restored as a definition file in place.
                    if (mappingPath != "" && mappingPath.ToLower() != "built_in_mapping.hl7kit")
                    {
                        string mappingFileName = (new System.IO.FileInfo(mappingPath)).Name;
                        string path = Path.Combine(DestinationFolder, mappingFileName);
                        // When the recorded path already is the extracted file, for example
                        // D:\App\map.xml with DestinationFolder D:\App, the full paths match and
                        // nothing is done; without this check the copy-then-delete would remove
                        // the only copy.
                        if (File.Exists(path) == true && !string.Equals(Path.GetFullPath(path), Path.GetFullPath(mappingPath), StringComparison.OrdinalIgnoreCase))
                        {
                            string mappingfolderName = (new System.IO.FileInfo(mappingPath)).DirectoryName;
                            if (!Directory.Exists(mappingfolderName))
                                Directory.CreateDirectory(mappingfolderName);
                            // The copy overwrites any file already at the recorded path, and the
                            // delete afterwards leaves the mapping only in its configured
                            // location.
                            File.Copy(path, mappingPath, true);
                            File.Delete(path);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new archive at zipPath from SourceFolder for the given type, then shows where
        /// it was saved. DataBase produces an empty archive. Missing source files are skipped, so
        /// the archive may lack names that CheckFileList later requires.
        /// </summary>
        public static void ZipConfigsAndDefinitions(string SourceFolder, string zipPath, StorageType storType)
        {
            // Opening in Update mode would add to an existing archive, so the old file is removed
            // to start from an empty one.
            if (File.Exists(zipPath) == true)
                File.Delete(zipPath);

            using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Update))
            {
                switch (storType)
                {
                    // The lists here overlap on DicomServer.db and the DICOM mapper config, and
                    // ZipFilesList adds each name only once.
                    case StorageType.AllConfigurations:
                        ZipFilesList(SourceFolder, archive, AllConfigsFiles);
                        ZipLastMappingFile(SourceFolder, archive, "ObtaTorService.exe.config", "MappingXMLName");
                        ZipLastMappingFile(SourceFolder, archive, "ObtaTorMapper.exe.config", "LastXMLPath");
                        ZipHL7DefinitionFiles(SourceFolder, archive);
                        ZipDICOMMapperDefinitions(SourceFolder, archive);
                        ZipMWLViewerDefinitions(SourceFolder, archive);
                        ZipFilesList(SourceFolder, archive, DSRSVCConfigsFiles);
                        break;

                    case StorageType.Sender:
                        ZipFilesList(SourceFolder, archive, SenderConfigsFiles);
                        ZipHL7DefinitionFiles(SourceFolder, archive);
                        break;

                    case StorageType.Receiver:
                        ZipFilesList(SourceFolder, archive, ReceiverConfigsFiles);
                        ZipHL7DefinitionFiles(SourceFolder, archive);
                        break;

                    case StorageType.HL7Service:
                        ZipFilesList(SourceFolder, archive, HL7ServiceConfigsFiles);
                        ZipLastMappingFile(SourceFolder, archive, "ObtaTorService.exe.config", "MappingXMLName");
                        ZipHL7DefinitionFiles(SourceFolder, archive);
                        break;

                    case StorageType.Hl7ServiceAndDICOMMapper:
                        ZipFilesList(SourceFolder, archive, HL7ServiceConfigsFiles);
                        ZipLastMappingFile(SourceFolder, archive, "ObtaTorService.exe.config", "MappingXMLName");
                        ZipHL7DefinitionFiles(SourceFolder, archive);
                        ZipDICOMMapperDefinitions(SourceFolder, archive);
                        break;

                    case StorageType.HL7Mapper:
                        ZipFilesList(SourceFolder, archive, HL7MapperConfigsFiles);
                        ZipLastMappingFile(SourceFolder, archive, "ObtaTorMapper.exe.config", "LastXMLPath");
                        ZipHL7DefinitionFiles(SourceFolder, archive);
                        ZipDICOMMapperDefinitions(SourceFolder, archive);
                        break;

                    case StorageType.DICOMMapper:
                        ZipDICOMMapperDefinitions(SourceFolder, archive);
                        break;

                    case StorageType.DSRSVC:
                        ZipFilesList(SourceFolder, archive, DSRSVCConfigsFiles);
                        break;

                    case StorageType.DataBase:
                        break;

                    case StorageType.MWL:
                        ZipMWLViewerDefinitions(SourceFolder, archive);
                        break;
                }
            }
            MessageBox.Show("Configuration saved in the file '" + zipPath + "'", "Save " + storType.ToString() + " configuration", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Adds the mapping file named by SettingName in the config to the archive root under its
        /// file name only. It is skipped when the setting is absent, empty, the built-in mapping,
        /// or points to a file that does not exist.
        /// </summary>
        private static void ZipLastMappingFile(string SourceFolder, ZipArchive archive, string ConfigName, string SettingName)
        {
            string ConfigPath = Path.Combine(SourceFolder, ConfigName);
            if (File.Exists(ConfigPath) == true)
            {
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = ConfigPath;
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

                if (config != null && config.AppSettings.Settings[SettingName] != null)
                {
                    string mappingPath = config.AppSettings.Settings[SettingName].Value;
                    if (mappingPath != "" && mappingPath.ToLower() != "built_in_mapping.hl7kit" && File.Exists(mappingPath))
                    {
                        string mappingFileName = (new System.IO.FileInfo(mappingPath)).Name;
                        archive.CreateEntryFromFile(mappingPath, mappingFileName);
                    }
                }
            }
        }

        /// <summary>
        /// Archives the fixed HL7 definition files and every msgRules.* and segDefs.* file at the
        /// root. The pattern files go through ZipOneFile directly, without the duplicate-name
        /// check.
        /// </summary>
        private static void ZipHL7DefinitionFiles(string SourceFolder, ZipArchive archive)
        {
            ZipFilesList(SourceFolder, archive, HL7DefinitionsFiles);

            string[] files = Directory.GetFiles(SourceFolder, "msgRules.*");
            foreach (string path in files)
                ZipOneFile(SourceFolder, archive, (new FileInfo(path)).Name);

            files = Directory.GetFiles(SourceFolder, "segDefs.*");
            foreach (string path in files)
                ZipOneFile(SourceFolder, archive, (new FileInfo(path)).Name);
        }

        /// <summary>
        /// Adds the DICOM mapper list, then each top-level file of DICOMTemplates under a
        /// "DICOMTemplates/" entry name. On restore that name resolves into the same subfolder,
        /// which RestoreConfigsAndDefinitions creates beforehand.
        /// </summary>
        private static void ZipDICOMMapperDefinitions(string SourceFolder, ZipArchive archive)
        {
            ZipFilesList(SourceFolder, archive, DICOMMapperConfigsFiles);

            string SourcefolderName = Path.Combine(SourceFolder, "DICOMTemplates");
            if (Directory.Exists(SourcefolderName))
            {
                string[] filePaths = Directory.GetFiles(SourcefolderName, "*.*");
                // A forward slash is used as the separator inside the archive, and
                // CreateEntryFromFile here is not wrapped in a catch, so an unreadable template
                // aborts the save.
                foreach (string path in filePaths)
                    archive.CreateEntryFromFile(path, "DICOMTemplates/" + (new FileInfo(path)).Name);
            }
        }

        private static void ZipMWLViewerDefinitions(string SourceFolder, ZipArchive archive)
        {
            ZipFilesList(SourceFolder, archive, MWLConfigsFiles);
        }

        /// <summary>
        /// Adds each listed name that is not already an entry. When AllConfigurations adds several
        /// lists, the second attempt at DicomServer.db is skipped instead of creating a duplicate
        /// entry.
        /// </summary>
        private static void ZipFilesList(string SourceFolder, ZipArchive archive, string[] list)
        {
            foreach (string FileName in list)
            {
                if (archive.GetEntry(FileName) == null)
                    ZipOneFile(SourceFolder, archive, FileName);
            }
        }

        /// <summary>
        /// Adds SourceFolder\FileName as an entry named FileName when the file exists. Errors such
        /// as a locked file are swallowed, so that file is simply left out.
        /// </summary>
        private static void ZipOneFile(string SourceFolder, ZipArchive archive, string FileName)
        {
            try
            {
                string path = Path.Combine(SourceFolder, FileName);
                if (File.Exists(path))
                    archive.CreateEntryFromFile(path, FileName);
            }
            catch { }
        }
    }
}
