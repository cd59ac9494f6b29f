/*
 * Holds per-table working state for mapping HL7 messages to and from database rows. ProceedTable
 * pairs a TableEntry with a list of ProceedTableRow objects, and each row wraps its table's
 * columns as ProceedTableColumn objects that carry two value slots. Inbound values go into
 * ColumnValueForInboundMessage, which InsertRow hands to DBService.InsertRow, while outbound
 * values go into ColumnValue, which GetFieldValue reads back. Field lookups match column names
 * case-insensitively and take the first match, and setters do nothing when the name is unknown.
 */
using System;
using System.Collections.Generic;
using DAL;
using System.Xml.Serialization;
using System.Globalization;



namespace HL7MAPPING
{
    //this class holds essential info for each underlying table processed
    public class ProceedTableRow
    {
        /// <summary>
        /// One entry per TableColumn, in the order passed to the constructor; InsertRow relies on
        /// that order to keep its column and value lists aligned.
        /// </summary>
        List<ProceedTableColumn> _proceededClmns;

        public bool HasIdentity
        {
            get
            {
                // True as soon as any column is an identity column; an empty row gives false.
                foreach (ProceedTableColumn ptc in _proceededClmns)
                    if (ptc.ColumnInfo.IsIdentity)
                        return true;

                return false;
            }
        }

        public List<ProceedTableColumn> ProceededColumns
        {
            get
            {
                return _proceededClmns;
            }
        }

        public ProceedTableRow(List<TableColumn> Clmns)
        {            
            _proceededClmns = new List<ProceedTableColumn>();

            foreach (TableColumn tc in Clmns)
            {
                _proceededClmns.Add(new ProceedTableColumn(tc));
            }
        }

        /// <summary>
        /// Compares upper-cased names, so "PatientId" matches "PATIENTID"; returns the first match
        /// or null, and FieldName must not be null.
        /// </summary>
        public ProceedTableColumn FindColumnByName(String FieldName)
        {
            foreach (ProceedTableColumn c in _proceededClmns)
            {
                if (c.ColumnInfo.ColumnName.ToUpper() == FieldName.ToUpper())
                    return c;
            }

            return null;
        }

        /// <summary>
        /// Copies each column's metadata and its inbound value into two parallel lists by index, so
        /// value i belongs to column i, then passes them with HasIdentity to DBService.InsertRow
        /// and returns its result unchanged; SQLStr is passed by reference so the callee can set
        /// it.
        /// </summary>
        public object InsertRow(string TableName, bool InsertNULLs, bool IsUTF8, ref string SQLStr)
        {
            List<TableColumn> colList = new List<TableColumn>();
            List<String> colValues = new List<string>();

            for (int i = 0; i < _proceededClmns.Count; i++)
            {
                colList.Add(this.ProceededColumns[i].ColumnInfo);
                colValues.Add(this.ProceededColumns[i].ColumnValueForInboundMessage);
            }

            return DAL.DBService.InsertRow(TableName, this.HasIdentity, colList, colValues, InsertNULLs,IsUTF8, ref SQLStr);
        }

        /// <summary>
        /// Only the first identity column gets the new value, in its inbound slot; a row without
        /// one is left unchanged.
        /// </summary>
        public void SetNewIdentity(string newId)
        {
            foreach (ProceedTableColumn c in _proceededClmns)
            {
                if (c.ColumnInfo.IsIdentity)
                {
                    c.ColumnValueForInboundMessage = newId;
                    return;
                }
            }
        }

        /// <summary>
        /// Reads the outbound slot ColumnValue, not the inbound one, and returns an empty string
        /// rather than null when no column matches.
        /// </summary>
        public string GetFieldValue(string FieldName)
        {
            foreach (ProceedTableColumn c in _proceededClmns)
            {
                if (c.ColumnInfo.ColumnName.ToUpper() == FieldName.ToUpper())
                    return c.ColumnValue;
            }

            return "";
        }

        public void SetFieldValue(string FieldName, string FieldValue)
        {
            foreach (ProceedTableColumn c in _proceededClmns)
            {
                if (c.ColumnInfo.ColumnName.ToUpper() == FieldName.ToUpper())
                {
                    // Writes to the inbound slot after ConvertFromXMLFormat; an unknown FieldName
                    // is ignored.
                    c.ColumnValueForInboundMessage = MessageExecutor.ConvertFromXMLFormat(FieldValue);
                    return;
                }
            }
        }        

        /// <summary>
        /// The direction picks both the date formatter and the slot: Inbound writes
        /// ColumnValueForInboundMessage, and any other direction writes ColumnValue.
        /// </summary>
        public void SetFieldValue(string FieldName, string FieldValue, RulesDirection dir, bool DayBeforeMonth, bool ConvertXML)
        {
            string value = "";

            foreach (ProceedTableColumn c in _proceededClmns)
            {
                if (c.ColumnInfo.ColumnName.ToUpper() == FieldName.ToUpper())
                {
                    if (ConvertXML)
                        value = MessageExecutor.ConvertFromXMLFormat(FieldValue);
                    else
                        value = FieldValue;

                    //needs to handle each direction separately to conform with format to SQL and from SQL
                    string type = c.ColumnInfo.ColumnType.ToLower();
                    // Type names are compared lower-cased, so "DateTime" and "DATETIME" both
                    // count; other column types keep the value as given.
                    if ((type == "datetime" || type == "smalldatetime" || type == "date" || type == "time"))
                    {
                        if (dir == RulesDirection.Inbound)
                            value = FormatInboundDate(value);
                        else
                            value = FormatOutboundDate(value, DayBeforeMonth, type);
                    }

                    if (dir == RulesDirection.Inbound)
                    {
                        c.ColumnValueForInboundMessage = value;
                    }
                    else
                    {
                        c.ColumnValue = value;
                    }

                    return;
                }
            }
        }

        public void SetFieldValue(string FieldName, byte[] FieldValue)
        {
            foreach (ProceedTableColumn c in _proceededClmns)
            {
                if (c.ColumnInfo.ColumnName.ToUpper() == FieldName.ToUpper())
                {
                    // Binary content is stored as Base64 text in the inbound slot, so it reaches
                    // DBService.InsertRow as a string like every other value.
                    c.ColumnValueForInboundMessage = System.Convert.ToBase64String(FieldValue);
                    return;
                }
            }
        }
        
        private string FormatInboundDate(string MsgDate)
        {
            // Null or empty input yields an empty string.
            if (MsgDate == null || MsgDate == "")
                return "";

            //FIRST TRY T WITH FORMAT 'YYYYMMDD'
            try
            {
                //this format is result of formatting date time in query builder
                //to format date for insert query
                DateTime date = DateTime.ParseExact(MsgDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None);

                // ParseExact with yyyyMMdd leaves hour and minute at zero, and the parts are
                // passed unpadded, so "20240315" becomes day "15", month "3", year "2024", hour
                // "0" and minute "0"; a parse failure is swallowed and falls through to the manual
                // path.
                return DBService.BuildDateToSQLFromValues(date.Day.ToString(), date.Month.ToString(), date.Year.ToString(),
                        date.Hour.ToString(), date.Minute.ToString(), "");

            }
            catch { }

            //check if the date value in message is empty/invalid i.e. 00000000. If so return empty and a blank date value will be inserted.
            long l = 0;
            // An all-digit value equal to zero, such as "00000000", which ParseExact rejects, is
            // treated as no date.
            if (long.TryParse(MsgDate, out l) && l == 0)
                return "";

            // Separators are stripped, so "2024-03-15 09:30" becomes "202403150930" before the
            // length checks.
            MsgDate = MsgDate.Replace("-", "");
            MsgDate = MsgDate.Replace(" ", "");
            MsgDate = MsgDate.Replace(":", "");

            // Short values are padded to 12 characters yyyyMMddHHmm; a 6-character year-month such
            // as "202403" gets day "01" and then "0000" for time, giving "202403010000", and a
            // year alone gets month "01" first. Other lengths here are no date and fail below.
            if (MsgDate.Length <= 8)
            {
                if (MsgDate.Length == 4)
                    MsgDate += "01";
                if (MsgDate.Length == 6)
                    MsgDate += "01";

                MsgDate += "0000";
            }
            else if (MsgDate.Length == 9)
            {
                // A 9-character value is yyyyMMdd plus a one-digit hour, so a zero goes before the
                // hour and "00" minutes are appended; "202403159" becomes "202403150900".
                MsgDate = MsgDate.Substring(0, 8) + "0" + MsgDate.Substring(8, 1) + "00";
            }
            else if (MsgDate.Length == 10)
            {
                // Ten characters are yyyyMMddHH, so "00" minutes complete the 12-character form.
                MsgDate += "00";
            }
            else if (MsgDate.Length == 11)
            {
                // Eleven characters are yyyyMMdd plus a one-digit hour and two-digit minutes;
                // "20240315930" becomes "202403150930".
                MsgDate = MsgDate.Substring(0, 8) + "0" + MsgDate.Substring(8, 3);
            }
            else if (MsgDate.Length > 12)
            {
                // Anything past the minutes, such as seconds, is cut off; exactly 12 characters
                // pass through as they are.
                MsgDate = MsgDate.Substring(0, 12);
            }

            // Fixed offsets read the year at 0, month at 4, day at 6, hour at 8 and minute at 10
            // of the yyyyMMddHHmm string.
            return DAL.DBService.BuildDateToSQLFromValues(MsgDate.Substring(6, 2), MsgDate.Substring(4, 2), MsgDate.Substring(0, 4),
                MsgDate.Substring(8, 2), MsgDate.Substring(10, 2), "");
        }

        private string FormatOutboundDate(string MsgDate, bool DayBeforeMonth, string fType)
        {
            if (MsgDate == "")
                return "";

            // TryParse uses the current culture; "2024-03-15 09:30" becomes "20240315093000.000",
            // and text that does not parse, including null, gives an empty string.
            string newDate = "";
            DateTime dt = DateTime.MinValue;
            if (DateTime.TryParse(MsgDate, out dt))
                newDate = dt.ToString("yyyyMMddHHmmss.fff");

            return newDate;
        }

    }

    //this class holds essential info for each underlying table processed
    public class ProceedTable
    {
        TableEntry _tblEntry;
        List<ProceedTableRow> _proceededRows;
        /// <summary>
        /// Starts false and changes only through the ToProceed setter.
        /// </summary>
        bool _ToProceed;

        public List<ProceedTableRow> ProceededRows
        {
            get
            {
                return _proceededRows;
            }
        }

        public TableEntry TableInfo
        {
            get
            {
                return _tblEntry;
            }
        }

        public bool ToProceed
        {
            get
            {
                return _ToProceed;
            }

            set
            {
                _ToProceed = value;
            }
        }

        /// <summary>
        /// With FromOutbound the table starts with exactly one row built from te.ColumnsList;
        /// otherwise it starts with no rows.
        /// </summary>
        public ProceedTable(TableEntry te, bool FromOutbound)
        {
            _ToProceed = false;
            _tblEntry = te;
            _proceededRows = new List<ProceedTableRow>();

            if (FromOutbound)
            {
                _proceededRows.Add(new ProceedTableRow(te.ColumnsList));

                //fill FK fields by default with "0" which means use the inserted row
                if (this.TableInfo.FKList.Count > 0)
                {
                    foreach (ForeignKey fk in this.TableInfo.FKList)
                    {
                        // The marker goes through the two-argument SetFieldValue, so it lands in
                        // the inbound slot after ConvertFromXMLFormat; a FK_field that names no
                        // column is skipped.
                        this.ProceededRows[0].SetFieldValue(fk.FK_field, "*0");
                    }
                }
            }
        }
    }
}
