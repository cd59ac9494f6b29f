/*
 * Declares, without naming any database provider, the data-layer operations callers use: schema
 * and table queries, transactions, configuration key-value storage, message queue tables, DICOM
 * application and storage-root records, trigger SQL text, and DICOM file batch queries.
 * Connections appear only as object, so the contract names no provider-specific connection type.
 * Most methods work through state the implementing service holds itself, while several overloads
 * also accept an explicit connection object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
namespace DAL
{
    public interface IDBService
    {
        string DataBaseName { get; }
        #region General Functions
        object GetGenericConnection();
        void CloseGenericConnection(object Connection);
        DataTable GetTablesList();
        DataTable GetTriggersList();
        DataTable GetColumnsList();
        /// <summary>
        /// Unlike the other schema queries, this one takes the tables to inspect as a DataTable
        /// argument.
        /// </summary>
        DataTable GetIdentitiesList(DataTable AllTables);
        DataTable GetAllForeignKeys();
        void CloseConnection();
        void StartTransaction();
        void RollbackTransaction();
        void CommitTransaction();
        void ExecuteQuery(string SQLText, bool UseTransaction);
        /// <summary>
        /// Differs from the overload above by taking an explicit connection and returning an int.
        /// </summary>
        int ExecuteQuery(object connection, string SQLText, bool UseTransaction);
        DataTable GetTable(string TblName, string SQLText);
        DataTable GetAllDataFromTable(string TableName);
        DataRow GetOneDataRow(string TblName, string WhereField, string WhereValue);
        DataRow GetOneDataRow(string TblName, string SQLText);
        /// <summary>
        /// SQLStr is passed by ref, so an implementation can hand the SQL text it built back to the
        /// caller alongside the returned object.
        /// </summary>
        object InsertRow(string TableName, bool HasIdentity, List<TableColumn> columns, List<string> values, bool IsUTF8, ref string SQLStr);
        string BuildDateToSQL(DateTime dt);
        /// <summary>
        /// Takes each date and time part as a separate string instead of a DateTime.
        /// </summary>
        string BuildDateToSQLFromValues(string pDay, string pMonth, string pYear, string pHour, string pMinute, string pSecond);
        #endregion  General Functions
        #region CONFIGURATION Functions
        List<string> GetCONFIGURATIONIds();
        DataTable GetConfigurationValues(string ConfId);
        string GetCONFIGURATIONValue(string ConfId, string ConfigKey, bool CheckForNorExist);
        void UpdateCONFIGURATIONValue(string ConfId, string ConfigKey, string ConfigValue);
        void UpdateCONFIGURATIONValue(string ConfId, string ConfigKey, string ConfigValue, string ConfigDesc);
        void DeleteConfigurationKey(string ConfId, string ConfigKey);
        /// <summary>
        /// Same key and value update as the overloads above, but run on a caller-supplied
        /// connection.
        /// </summary>
        void UpdateCONFIGURATIONValue(string ConfId, object Connection, string ConfigKey, string ConfigValue);
        void InsertCONFIGURATIONValue(string ConfId, string ConfigKey, string ConfigValue, string Description);
        #endregion CONFIGURATION Functions
        #region QUEUE Functions
        /// <summary>
        /// Queue checks and repairs take a connection string directly, not the service's own
        /// connection.
        /// </summary>
        DataTable IfQueueTableExists(string ConnectionString, string TableName);
        void RepairQueueTable(string ConnectionString, string QueueTableName);
        /// <summary>
        /// Selection is bounded by a maximum retry count and a retry frequency, both given as
        /// integers.
        /// </summary>
        DataTable GetMessagesQueue(string QueueTableName, int MaximumRetries, int RetryFrequency);
        void UpdateQueueRow(string QueueTableName, QueueRow rowToUpdate);
        void InsertQueueRow(string QueueTableName, QueueRow rowToInsert, string RemoteApplicationName, string RemoteApplicationFacility);
        #endregion QUEUE Functions
        #region DICOM
        void InsertDICOMApplication(string alias, string ae_title, string host, string port, string TS_group, int StorageRootId);
        void UpdateDICOMApplication(int ApplicationId, string alias, string ae_title, string host, string port, string TS_group, int StorageRootId);
        void InsertStorageRoot(string path);
        void UpdateStorageRoot(int StorageRootId, string path);
        #endregion
        #region SQL Trigger
        void DropTrigger(string triggerName);

        /// <summary>
        /// Returns trigger SQL as text rather than executing it, unlike DropTrigger.
        /// </summary>
        string GetCreateTriggerText(string TriggerName, string EventType, string TableName, string FieldName, string MessTypeField);

        string GetDropTriggerText(string TriggerName);
        #endregion SQL Trigger


        #region DICOM Processor
        /// <summary>
        /// LastID and PacketSize let a caller pass a position and a batch size for each query.
        /// </summary>
        DataTable GetDICOMFilesForMapping(object connection, string TableName, string IdField, string StateField, string RelPathField, string StorageRootField, int LastID, int NewState, int PacketSize);

        void UpdateDICOMFileAfterMapping(object connection, string TableName, string IdField, string StateField, int FileID, int NewState);

        string FixTableName(string inputTableName);
        DataTable GetDICOMFilesForImageExtracting(object connection, string TableName, string IdField, string RelPathField, string StorageRootField, int LastID, int PacketSize);
        DataTable GetDICOMFilesForChecking(object connection, string TableName, string StorageRootField, string StorageRootId, string CreationTimeField);
        #endregion DICOM Processor
    }
}
