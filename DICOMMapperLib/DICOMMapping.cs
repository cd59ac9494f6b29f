/*
 * Maps stored DICOM files into the database through XML mapping rules, one batch at a time.
 * LoadConfiguration must run first. It opens the database service and a shared connection, loads
 * the rules XML and the DICOM definitions, and reads the batch size, the default root folder and
 * the tables to scan. ProccessPortions then calls ProccessFiles for each table until a call finds
 * no rows. ProccessFiles turns each pending file into XML, picks a definition, applies its inbound
 * rules and records a MappingState and the last handled ID.
 */
using System;
using System.IO;
using System.Xml;
using HL7MAPPING;
using DAL;
using HL7MSG;
using System.Configuration;
using System.Data;
using System.Collections.Generic;
using DicomMappingConfig;

namespace DICOMMapperLib
{
    public class DICOMMapping
    {
        /// <summary>
        /// Rules loaded once from the mapping XML; before each file, ProccessFiles selects the
        /// inbound rules of that file's definition.
        /// </summary>
        private HL7MAPPING.HL7Rules CurrentRules = null;
        private DICOMDefinitionsHandler dICOMDefinitionsHandler = null;
        /// <summary>
        /// Maximum number of rows fetched per batch.
        /// </summary>
        private int PacketSize;
        TablesToScanHandler tablesToScanHandler;
        /// <summary>
        /// Shared connection used by every query and update in a run; RunMapper or OnMapperStop
        /// closes it.
        /// </summary>
        private object CurrentConnection;
        /// <summary>
        /// Folder that a row's relative path is joined to when the row has no storage root of its
        /// own.
        /// </summary>
        private string DefaultRootDir;



        /// <summary>
        /// Leaves every field unset, so ProccessPortions cannot run until LoadConfiguration has;
        /// RunMapper calls it itself.
        /// </summary>
        public DICOMMapping()
        {

        }

        /// <summary>
        /// Constructor for mapping and load configuration from the given configuration
        /// </summary>
        /// <param name="conf">Current configuration</param>
        /// <param name="exeLocation">Application Exe File Location</param>
        public DICOMMapping(System.Configuration.Configuration conf, string exeLocation)
        {
            LoadConfiguration(conf, exeLocation);
        }

        /// <summary>
        /// If file with defined name doen't exist, returns the path in application folder with XmlPath Name
        /// </summary>
        /// <param name="XMLPath"></param>
        /// <returns></returns>
        private string BuildXMLPath(string XMLPath)
        {
            // An existing file gives its full path. A missing one is looked for by bare file name
            // in the executable's folder. Example: a missing rules\map.xml with the executable at
            // C:\svc\DICOMMapper.exe gives C:\svc\map.xml.
            FileInfo file = new FileInfo(XMLPath);
            if (!file.Exists)
            {
                string fExe = Environment.GetCommandLineArgs()[0];
                XMLPath = fExe.Remove(fExe.LastIndexOf("\\") + 1) + file.Name;
            }
            else
                XMLPath = file.FullName;
            return XMLPath;
        }


        /// <summary>
        /// Load configuration from Configuration file. Fill the data for work
        /// </summary>
        /// <param name="conf"></param>
        /// <param name="exeLocation">Application Exe File Location</param>
        private void LoadConfiguration(System.Configuration.Configuration conf, string exeLocation)
        {
            // The connection string and provider both come from the HL7ConnectionString entry, and
            // the shared connection is opened from the service just loaded.
            DBService.LoadCurrentDBService(conf.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString,
                conf.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName, true);
            CurrentConnection = DBService.CreateGenericConnection();



            string XMLPath = conf.AppSettings.Settings["MappingXMLName"].Value;

            XMLPath = BuildXMLPath(XMLPath);

            CurrentRules = new HL7MAPPING.HL7Rules(conf.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString);
            string error = "";
            // Errors come back through the ref string, not as an exception; any text there stops
            // the load.
            CurrentRules.ReloadRulesFromXML(XMLPath, ref error);

            if (error != "")
                throw new ApplicationException(error);

            dICOMDefinitionsHandler = new DICOMDefinitionsHandler();
            // Definitions are read from the folder that the caller passes in, which RunMapper sets
            // to the executable's folder.
            dICOMDefinitionsHandler.LoadData(exeLocation);



            // The default of 100 applies when MaxDICOMFilesToMap is empty or not a number. The
            // reset after TryParse is needed because a failed parse leaves 0 in PacketSize; for
            // example, "abc" ends as 100.
            PacketSize = 100;
            string confId = "1";
            try
            {
                // A missing ConfId setting throws on Value and is swallowed, leaving
                // configuration "1".
                confId = conf.AppSettings.Settings["ConfId"].Value;
            }
            catch { }
            string ConfigPacketSize = DBService.GetCONFIGURATIONValue(confId, "MaxDICOMFilesToMap", false);
            if (ConfigPacketSize != "")
                if (!int.TryParse(ConfigPacketSize, out PacketSize))
                    PacketSize = 100;

            DefaultRootDir = DBService.GetCONFIGURATIONValue(confId, "root_dir", false);
            // First two characters of the system folder, the drive letter and colon, such as "C:"; "" where it is empty (Mono).
            string systemDriver = Environment.GetFolderPath(Environment.SpecialFolder.System).PadRight(2).Substring(0, 2).Trim();

            // The literal \DSRSVC or /DSRSVC gets the system drive in front, for example
            // C:\DSRSVC.
            if (DefaultRootDir == "\\DSRSVC" || DefaultRootDir == "/DSRSVC")
            {
                DefaultRootDir = systemDriver + DefaultRootDir;
            }
            else
            {
                // A value that is not an existing folder is read as a root_dir_id and replaced by
                // that STORAGE_ROOTS row's local_path. If the conversion or the lookup throws, or
                // no row is found, the value stays as it was.
                if (!Directory.Exists(DefaultRootDir))
                {
                    // Try get root_dir_id from CONFIGURATION
                    try
                    {
                        int RootDirId = Convert.ToInt32(DefaultRootDir);
                        DataRow rootDirRow = DBService.GetOneDataRow("STORAGE_ROOTS", "root_dir_id", RootDirId.ToString());
                        if (rootDirRow != null)
                        {
                            DefaultRootDir = rootDirRow["local_path"].ToString();
                            if (DefaultRootDir == "\\DSRSVC" || DefaultRootDir == "/DSRSVC")
                            {
                                DefaultRootDir = systemDriver + DefaultRootDir;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // The tables to scan are read from the same configuration, and each one keeps its own
            // LastID.
            tablesToScanHandler = new TablesToScanHandler(conf);
        }

        /// <summary>
        /// Closes the current connection when the mapper stops
        /// </summary>
        public void OnMapperStop()
        {
            // Errors while closing are ignored, so stopping never throws.
            try
            {
                DBService.CloseGenericConnection(CurrentConnection);
            }
            catch { }

        }


        /// <summary>
        /// Take portions of files and Process them.
        /// Exit If no files to Process 
        /// </summary>
        /// <returns></returns>
        public bool ProccessPortions()
        {
            TableToScan tbl;
            bool IsProcessed = false;
            // ProccessFiles returns true whenever its batch had rows, and it moves the table's
            // LastID forward. Each table is therefore read batch by batch until a query comes back
            // empty. The result is true if any batch in any table was processed.
            for (int i = 0; i < tablesToScanHandler.Tables.Count; i++)
            {
                tbl = tablesToScanHandler.Tables[i];
                bool NotReadedAll = false;
                do
                {

                    NotReadedAll = ProccessFiles(tbl, DefaultRootDir);
                    if (NotReadedAll)
                        IsProcessed = true;
                }
                while (NotReadedAll);
            }
            return IsProcessed;
        }

        /// <summary>
        /// Main entry point for Mapping service
        /// </summary>
        /// <param name="PathToExe">Path to Executable file</param>
        public void RunMapper(string PathToExe)
        {
            try
            {
                Logger.Information("DICOM Mapper Started", 38);

                // Cuts the executable name back to its folder, including the last backslash, and
                // opens the DICOMMapper.exe configuration located there.
                string FilePath = PathToExe;
                FilePath = FilePath.Remove(FilePath.LastIndexOf("\\") + 1);
                System.Configuration.Configuration conf = System.Configuration.ConfigurationManager.OpenExeConfiguration(FilePath + "DICOMMapper.exe");
                LoadConfiguration(conf, FilePath);
                ProccessPortions();
                Logger.Information("DICOM Mapper Finished", 39);
                DBService.CloseGenericConnection(CurrentConnection);
            }
            catch (Exception ex)
            {
                // Any failure in loading or processing is logged, and the connection is then
                // closed through OnMapperStop.
                Logger.Error("DICOM Mapper error", ex, 40);
                OnMapperStop();
            }
        }



        /// <summary>
        /// Get a portion of the Files from the table, map them and update their status
        /// </summary>
        /// <param name="tbl">Table to Scan</param>
        /// <param name="RootDir">Default root directory of the files</param>
        /// <returns>False - if none of files were scanned/True - otherwise</returns>
        private bool ProccessFiles(TableToScan tbl, string RootDir)
        {

            // If reading StorageRootField throws, the name stays empty and every path is built
            // from RootDir.
            string StorageRootField_Full_Name = "";
            int LastID = tbl.LastID;
            try
            {
                StorageRootField_Full_Name = tbl.StorageRootField;
            }
            catch { }


            // Asks for up to PacketSize rows in the New state, passing the table's column names,
            // the storage root field and the last handled ID.
            DataTable dt = DBService.GetDICOMFilesForMapping(CurrentConnection, 
                tbl.TableName,
                tbl.IDField,
                tbl.StatusField,
                tbl.RelPathField,
                StorageRootField_Full_Name,
                LastID, 
                (int)MappingState.New, PacketSize);

            // An empty or missing result returns false, which ends the batch loop in
            // ProccessPortions.
            if (dt == null || dt.Rows.Count == 0)
                return false;

            string FilePath;
            XmlDocument doc;
            DICOMDefinition definition;
            MappingState state;
            string systemDriver = Environment.GetFolderPath(Environment.SpecialFolder.System).PadRight(2).Substring(0, 2).Trim();
            string localPath = "";

            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    LastID = Convert.ToInt32(row[tbl.IDField]);

                    // build the full path to the file
                    if (StorageRootField_Full_Name == "" || row[StorageRootField_Full_Name] is DBNull)
                    {
                        FilePath = Path.Combine(RootDir, row[tbl.RelPathField].ToString());
                    }
                    else
                    {
                        localPath = row["local_path"].ToString();
                        if (localPath == "\\DSRSVC" || localPath == "/DSRSVC")
                        {
                            localPath = systemDriver + localPath;
                        }
                        FilePath = Path.Combine(localPath, row[tbl.RelPathField].ToString());
                    }

                    doc = null;
                    try
                    {
                        // The full tree is loaded, sequences included, and the row ID is carried
                        // in the file_id node.
                        doc = DICOMHandler.DICOMStructure.LoadStructure(FilePath, false, false, row[tbl.IDField].ToString());
                        // A file that matches no definition, or whose definition has no inbound
                        // rules, is marked RuleNotExists without being mapped.
                        definition = dICOMDefinitionsHandler.FindDefinitionByIdentifyingFields(doc);
                        if (definition == null)
                        {
                            state = MappingState.RuleNotExists;
                        }
                        else
                        {
                            CurrentRules.ReadRulesFromLoadedXML(RulesDirection.Inbound, definition.ID);
                            if (!CurrentRules.IsRulesDefined())
                            {
                                state = MappingState.RuleNotExists;
                            }
                            else
                            {
                                HL7ToDBErrorInfo errorInfo = new HL7ToDBErrorInfo(false);
                                // A false result is logged with the rule error text, followed by
                                // the SQL text when there is any, and the file is marked Failed.
                                if (!CurrentRules.ProceedMessage(doc.OuterXml, false, "", definition.ID, "\r", true, false, false, ref errorInfo))
                                {
                                    Logger.Error("DICOM Mapping of '" + FilePath + "' failed",
                                        new Exception(errorInfo.ErrorToDisplay +
                                            (errorInfo.SQLText != "" ? Environment.NewLine + Environment.NewLine + "SQL:" + Environment.NewLine + errorInfo.SQLText : "")),
                                        41);
                                    state = MappingState.Failed;
                                }
                                else
                                {
                                    state = MappingState.Success;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("DICOM Mapping of '" + FilePath + "' failed", new Exception(ex.Message), 41);
                        // A file that was read but whose rules or mapping threw has failed; one not read is missing or not DICOM.
                        state = doc == null ? MappingState.FileNotExist : MappingState.Failed;
                    }

                    // Each file's state and the table's LastID are written as soon as that file is
                    // done, so the stored position stays current even if a later file stops the
                    // batch.
                    DBService.UpdateDICOMFileAfterMapping(CurrentConnection, tbl.TableName, tbl.IDField, tbl.StatusField, LastID, (int)state);
                    tbl.LastID = LastID;
                    tbl.StoreLastIDToDB(CurrentConnection);
                }
            }

            // Returns true after a batch with rows, telling ProccessPortions to fetch the next
            // one.
            Console.Write(dt.Rows.Count.ToString() + " files processed\r\n");
            return true;
        }



    }

}
