using System.Collections.Generic;
using System.Configuration;
using DAL;

namespace DicomMappingConfig
{
    /// <summary>
    /// A table of received files for the mapper to scan, with the last ID it processed; that ID is
    /// kept in CONFIGURATION under the key &lt;TableName&gt;_last_id. DAL.DBService must be loaded.
    /// </summary>
    public class TableToScan
    {
        private string _confId;

        public string TableName { get; private set; }
        public string IDField { get; private set; }
        public string StatusField { get; private set; }
        public string RelPathField { get; private set; }
        /// <summary>
        /// The field that joins a row to STORAGE_ROOTS, or "" when the files lie under the default root
        /// </summary>
        public string StorageRootField { get; private set; }
        public int LastID { get; set; }

        public TableToScan(string ConfId, string TableName, string IDField, string StatusField, string RelPathField, string StorageRootField)
        {
            _confId = ConfId;
            this.TableName = TableName;
            this.IDField = IDField;
            this.StatusField = StatusField;
            this.RelPathField = RelPathField;
            this.StorageRootField = StorageRootField;
            LastID = DBService.GetLastProccessedByMapperID(ConfId, TableName + "_last_id");
        }

        /// <summary>
        /// Writes LastID into CONFIGURATION through the given connection
        /// </summary>
        public void StoreLastIDToDB(object Connection)
        {
            DBService.UpdateCONFIGURATIONValue(_confId, Connection, TableName + "_last_id", LastID.ToString());
        }
    }

    /// <summary>
    /// The tables to scan, from the appSettings keys starting with "TableToScan" of the mapper's
    /// configuration, each "table,id field,state field,relative path field[,storage root field]";
    /// their last IDs are read from the CONFIGURATION id of the "ConfId" key (1 without it)
    /// </summary>
    public class TablesToScanHandler
    {
        public List<TableToScan> Tables = new List<TableToScan>();

        public TablesToScanHandler(Configuration conf)
        {
            KeyValueConfigurationElement confId = conf.AppSettings.Settings["ConfId"];
            foreach (KeyValueConfigurationElement setting in conf.AppSettings.Settings)
            {
                if (!setting.Key.StartsWith("TableToScan"))
                    continue;
                string[] f = setting.Value.Split(',');
                Tables.Add(new TableToScan(confId == null ? "1" : confId.Value, f[0].Trim(), f[1].Trim(), f[2].Trim(), f[3].Trim(), f.Length > 4 ? f[4].Trim() : ""));
            }
        }
    }
}
