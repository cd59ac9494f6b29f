using System;
using System.Collections.Generic;
using System.Data;

namespace DAL
{
    /// <summary>
    /// One column of a table, read from a row of IDBService.GetColumnsList
    /// </summary>
    public class TableColumn
    {
        private string _ColumnName, _ColumnType;
        private int _ColumnLength;
        private bool _IsIdentity, _IsNullable;
        public string ColumnName { get { return _ColumnName; } }
        /// <summary>
        /// The provider's type name in lower case, e.g. "varchar", "int", "datetime"
        /// </summary>
        public string ColumnType { get { return _ColumnType; } }
        /// <summary>
        /// The maximum length of a character column, 0 when the provider gives none
        /// </summary>
        public int ColumnLength { get { return _ColumnLength; } }
        public bool IsIdentity { get { return _IsIdentity; } }
        public bool IsNullable { get { return _IsNullable; } }

        public TableColumn(DataRow ColumnRow, bool IsIdentity)
        {
            _ColumnName = ColumnRow["COLUMN_NAME"].ToString();
            _ColumnType = ColumnRow["DATA_TYPE"].ToString().ToLower();
            object len = ColumnRow["CHARACTER_MAXIMUM_LENGTH"];
            _ColumnLength = (len == null || len is DBNull) ? 0 : (int)Math.Min(Convert.ToInt64(len), int.MaxValue);
            // a bool on MSSQL and SQLite, "YES" / "NO" on MySQL
            object nullable = ColumnRow["IS_NULLABLE"];
            _IsNullable = nullable is bool ? (bool)nullable : nullable.ToString().ToUpper() == "YES";
            _IsIdentity = IsIdentity;
        }
    }

    /// <summary>
    /// A foreign key column of a table and the parent table column it points at
    /// </summary>
    public class ForeignKey
    {
        private string _FK_TableName, _FK_field, _ParentTableName, _PK_field;
        public string FK_TableName { get { return _FK_TableName; } }
        public string FK_field { get { return _FK_field; } }
        public string ParentTableName { get { return _ParentTableName; } }
        public string PK_field { get { return _PK_field; } }

        public ForeignKey(DataRow FKRow)
        {
            _FK_TableName = FKRow["FK_Table"].ToString();
            _FK_field = FKRow["FK_Column"].ToString();
            _ParentTableName = FKRow["PK_Table"].ToString();
            _PK_field = FKRow["PK_Column"].ToString();
        }
    }

    /// <summary>
    /// A trigger defined on a table
    /// </summary>
    public class Trigger
    {
        private string _TableName, _TriggerName, _TriggerText;
        public string TableName { get { return _TableName; } }
        public string TriggerName { get { return _TriggerName; } }
        public string TriggerText { get { return _TriggerText; } }

        public Trigger(string TableName, string TriggerName, string TriggerText)
        {
            _TableName = TableName;
            _TriggerName = TriggerName;
            _TriggerText = TriggerText;
        }
    }

    /// <summary>
    /// A table or view of the current database with its columns, foreign keys and triggers
    /// </summary>
    public class TableEntry
    {
        private string _TableName;
        private List<TableColumn> _ColumnsList = new List<TableColumn>();
        private List<ForeignKey> _FKList = new List<ForeignKey>();
        private List<Trigger> _Triggers = new List<Trigger>();
        public string TableName { get { return _TableName; } }
        public List<TableColumn> ColumnsList { get { return _ColumnsList; } }
        public List<ForeignKey> FKList { get { return _FKList; } }
        public List<Trigger> Triggers { get { return _Triggers; } }

        /// <summary>
        /// Builds the entry from this table's rows of the columns, foreign keys, identities and triggers lists
        /// </summary>
        public TableEntry(string TableName, DataRow[] cols, DataRow[] fks, DataRow[] identities, DataRow[] triggers)
        {
            _TableName = TableName;
            List<string> identityNames = new List<string>();
            if (identities != null)
                foreach (DataRow r in identities)
                    identityNames.Add(r["IdentityName"].ToString().ToUpper());
            if (cols != null)
                foreach (DataRow r in cols)
                    _ColumnsList.Add(new TableColumn(r, identityNames.Contains(r["COLUMN_NAME"].ToString().ToUpper())));
            if (fks != null)
                foreach (DataRow r in fks)
                    _FKList.Add(new ForeignKey(r));
            if (triggers != null)
                foreach (DataRow r in triggers)
                    _Triggers.Add(new Trigger(TableName, r["TRIGGER_NAME"].ToString(), r["TRIGGER_DEFINITION"].ToString()));
        }

        /// <summary>
        /// Returns the column of this name (case-insensitive), or null
        /// </summary>
        public TableColumn FindColumnByName(string ColumnName)
        {
            foreach (TableColumn tc in _ColumnsList)
            {
                if (tc.ColumnName.ToUpper() == ColumnName.ToUpper())
                    return tc;
            }
            return null;
        }
    }
}
