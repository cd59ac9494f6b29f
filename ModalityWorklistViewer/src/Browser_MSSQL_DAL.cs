/*
 * Implements the worklist browser's data access against SQL Server. Each public override builds a
 * T-SQL batch in a StringBuilder, binds only a few values as parameters, and runs the batch
 * through the SQLDataLayer helper. Writes to a worklist entry touch N_PATIENT, SERVICE_REQUEST,
 * REQUESTED_PROCEDURE and SCHED_PROC_STEP inside one transaction, passing each new identity to the
 * next insert through SCOPE_IDENTITY variables. Reads query WORKLIST_VIEW, CFIND_STUDY_VIEW,
 * CFIND_PATIENT_VIEW and N_PATIENT with WHERE clauses assembled from search parameters, and wrap
 * the returned DataTable in a list type. Every method uses the connection string stored by the
 * constructor, so the object must be built with a string that names a database before any other
 * call.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using HL7MAPPING;

namespace ModalityWorklistViewer
{
    /// <summary>
    /// Dates go to the server as day-first text, either under SET DATEFORMAT dmy or through CONVERT
    /// style 103, so the server's own language setting never decides month versus day order.
    /// </summary>
    public class Browser_MSSQL_DAL : Browser_DAL
    {
        /// <summary>
        /// Assigned only when the constructor opened a connection and found an Initial Catalog;
        /// otherwise it stays null and every later OpenSQLConnection(_ConnStr) call receives null.
        /// </summary>
        string _ConnStr;

        /// <summary>
        /// Marks the instance usable only when the connection opens and the string names a
        /// database. Any exception, whether from opening or from parsing the string, is swallowed
        /// and leaves ConnectionValid false, so callers must check ConnectionValid rather than
        /// catch.
        /// </summary>
        public Browser_MSSQL_DAL(string ConnectionSt)
        {
            ConnectionValid = false;
            try
            {
                SQLDataLayer.OpenSQLConnection(ConnectionSt);
                // The helper's connection string is set here even when the catalog check below
                // fails.
                SQLDataLayer.ConnectionString = ConnectionSt;
                SqlConnectionStringBuilder cbuilder = new SqlConnectionStringBuilder(ConnectionSt);
                // Example: a string with only a data source and integrated security has an empty
                // InitialCatalog, so ConnectionValid stays false even though the server was
                // reachable.
                if (cbuilder.InitialCatalog != "")
                {
                    SQLDataLayer.OpenSQLConnection(ConnectionSt);
                    ConnectionValid = true;
                    _ConnStr = ConnectionSt;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs the given SQL text as is, on a connection from the helper and outside any
        /// transaction; exceptions reach the caller.
        /// </summary>
        public override void UpdateDBWithNewObjects(string SQLText)
        {
            SqlCommand command = new SqlCommand(SQLText, SQLDataLayer.OpenSQLConnection(_ConnStr));
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Creates one worklist entry as a single batch in one transaction. Unless IsDuplicate is
        /// set, a new N_PATIENT row comes first; then SERVICE_REQUEST, REQUESTED_PROCEDURE and
        /// SCHED_PROC_STEP rows follow, each linked to the identity of the row before it. With
        /// IsDuplicate the request is attached to the existing patient given by newEntry.PatId.
        /// Failures return false with ErrMess set instead of throwing.
        /// </summary>
        public override bool InsertNewMWLRows(MWLEntry newEntry, bool IsDuplicate, ref string ErrMess)
        {
            bool res = true;
            ErrMess = string.Empty;
            try
            {
                SQLDataLayer.OpenSQLConnection(_ConnStr);
                SQLDataLayer.ConnectionString = _ConnStr;
                // The command comes back already tied to the open transaction; the commit or
                // rollback below ends it.
                SqlCommand com = SQLDataLayer.StartTransaction();
                StringBuilder sb = new StringBuilder();
                if (!IsDuplicate)
                {
                    
                    // Makes the server read literal dates day-first, matching the dd/MM strings
                    // used elsewhere in this class.
                    sb.AppendLine("SET DATEFORMAT dmy ");
                    sb.AppendLine("INSERT INTO [N_PATIENT] ");
                    sb.AppendLine("([patient_name],[patient_id],[phone_number],[address],[birth_date],[sex]");
                    // A value of -1 marks an unknown weight or height. The column is then left out
                    // of both the column list and the value list, so the two lists stay the same
                    // length.
                    if (newEntry.PatientWeight != -1) sb.AppendLine(",[patient_weight]");
                    if (newEntry.PatientHeight != -1) sb.AppendLine(",[patient_height]");
                    sb.AppendLine(") VALUES ");
                    // Single quotes in free text become backticks rather than being doubled, so a
                    // name typed as O'Neil is stored as O`Neil. The N prefix keeps Unicode in name
                    // and address.
                    sb.AppendLine("(N'" + newEntry.PatientName.Replace("'","`") + "','" + newEntry.PatientId.Replace("'", "`") + "','" +
                        newEntry.PhoneNo.Replace("'", "`") + "',N'" + newEntry.Address.Replace("'", "`") + "'," +
                        BuildDateToSQL(newEntry.PatientBirthDateDT) + ",@sex");
                    // Invariant culture always writes a decimal point; under a comma-decimal
                    // culture 72.5 would print as 72,5 and be read as two values.
                    if (newEntry.PatientWeight != -1) sb.AppendLine("," + newEntry.PatientWeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    if (newEntry.PatientHeight != -1) sb.AppendLine("," + newEntry.PatientHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    sb.AppendLine("); ");
                    sb.AppendLine("declare @pid int ");
                    // SCOPE_IDENTITY returns the id just generated for N_PATIENT in this batch,
                    // and @pid then serves as the foreign key for the service request.
                    sb.AppendLine("select @pid = SCOPE_IDENTITY() ");
                    // A blank patient ID is replaced by the new row's internal id, so an id of
                    // 1532 yields patient_id '1532'.
                    if (newEntry.PatientId.Trim() == "") sb.AppendLine("UPDATE [N_PATIENT] SET patient_id = CAST (@pid as nvarchar(64)) WHERE id=@pid");
                }
                sb.AppendLine("INSERT INTO [SERVICE_REQUEST] ");
                sb.AppendLine("([accession_number],[patient_internal_id],[referring_physicians_names],[requesting_physician],[requesting_service]) VALUES ");
                // A duplicate references the existing patient through the @pat_id parameter, and a
                // new patient through @pid. @pid is declared only in the non-duplicate branch, so
                // this choice must follow the same IsDuplicate flag.
                sb.AppendLine("(@accession_number ," + (IsDuplicate ? "@pat_id" : "@pid") + 
                    ",N'" + newEntry.ReferringPhysician.Replace("'", "`") + "',N'" + newEntry.RequestingPhysician.Replace("'", "`") + "','" + 
                    newEntry.RequestingService.Replace("'", "`") + "') ");
                sb.AppendLine("declare @srid int");
                sb.AppendLine("select @srid = SCOPE_IDENTITY() ");
                sb.AppendLine("INSERT INTO [REQUESTED_PROCEDURE] ");
                sb.AppendLine("([study_instance_uid],[req_proc_desc],[service_request_id]) VALUES ");
                sb.AppendLine("(@study_instance_uid,N'" + newEntry.ReqProcDesc.Replace("'", "`") + "',@srid ) ");
                sb.AppendLine("declare @rpid int ");
                sb.AppendLine("select @rpid = SCOPE_IDENTITY() ");
                // req_proc_id can only be filled after the insert, because it copies the row's own
                // identity into text.
                sb.AppendLine("UPDATE [REQUESTED_PROCEDURE] SET req_proc_id = CAST (@rpid as nvarchar(50)) WHERE id=@rpid");
                sb.AppendLine("INSERT INTO [SCHED_PROC_STEP] ");
                sb.AppendLine("([modality],[scheduled_station_ae_title],[start_date_time],[end_date_time],[perf_phys_name],[sched_proc_step_desc],[req_proc_id]) VALUES ");
                // end_date_time is always written as null; only the start time comes from the
                // entry.
                sb.AppendLine("(@modality,@ae_title," +
                    BuildDateToSQL(newEntry.StartDateDT) + ",null, ");
                sb.AppendLine("N'" + newEntry.PerformingPhysician.Replace("'", "`") + "',N'" +
                    newEntry.StepDescription.Replace("'", "`") + "',@rpid) ");
                sb.AppendLine("declare @stid int ");
                sb.AppendLine("select @stid = SCOPE_IDENTITY() ");
                // Same pattern as req_proc_id; the cast to nvarchar(16) bounds the text length of
                // the step id.
                sb.AppendLine("UPDATE [SCHED_PROC_STEP] SET sched_proc_step_id = CAST (@stid as nvarchar(16)) WHERE id=@stid");


                com.CommandText = sb.ToString();
                // Only the parameters this batch refers to are added: @sex exists only when a
                // patient row is inserted, and @pat_id only for a duplicate.
                com.Parameters.Clear();
                if (!IsDuplicate) AddTextParameter(com, "@sex", newEntry.PatientSex);
                if (IsDuplicate) AddTextParameter(com, "@pat_id", newEntry.PatId);
                AddTextParameter(com, "@accession_number", newEntry.AccessionNumber);
                AddTextParameter(com, "@study_instance_uid", newEntry.StudyInstanceUid);
                AddTextParameter(com, "@modality", newEntry.Modality);
                AddTextParameter(com, "@ae_title", newEntry.ScheduledStationAETitle);
                com.ExecuteNonQuery();
                // A failed commit reports its message and returns false, but no rollback is
                // attempted in this path.
                try
                {
                    SQLDataLayer.CommitTransaction();
                }
                catch (Exception ex)
                {
                    ErrMess = ex.Message;
                    res = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or executing the batch rolls back the whole
                // transaction, so no partial chain of rows remains. If the rollback throws too,
                // only its exception type is appended to the first message.
                ErrMess = ex.Message;
                res = false;
                try
                {
                    SQLDataLayer.RollbackTransaction();
                }
                catch (Exception ex2)
                {
                    ErrMess = ErrMess + "\r\n" + ex2.GetType().ToString();
                }
            }
            return res;
        }

        /// <summary>
        /// Rewrites all four rows of an existing entry in one transaction, finding each row by the
        /// ids carried on updateEntry: PatId, ServReqId, ReqProcId and ShedStepId. Commit and
        /// rollback handling is the same as in InsertNewMWLRows.
        /// </summary>
        public override bool UpdateNewMWLRows(MWLEntry updateEntry, ref string ErrMess)
        {
            bool res = true;
            ErrMess = string.Empty;
            try
            {
                SQLDataLayer.OpenSQLConnection(_ConnStr);
                SQLDataLayer.ConnectionString = _ConnStr;
                SqlCommand com = SQLDataLayer.StartTransaction();
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("SET DATEFORMAT dmy ");
                sb.AppendLine("UPDATE [N_PATIENT] SET ");
                sb.AppendLine("[patient_id]='" + updateEntry.PatientId.Replace("'", "`") + "', ");
                sb.AppendLine("[patient_name]=N'" + updateEntry.PatientName.Replace("'", "`") + "', ");
                sb.AppendLine("[phone_number]='" + updateEntry.PhoneNo.Replace("'", "`") + "', ");
                sb.AppendLine("[address]=N'" + updateEntry.Address.Replace("'", "`") + "', ");
                sb.AppendLine("[birth_date]=" + BuildDateToSQL(updateEntry.PatientBirthDateDT) + ", ");
                sb.AppendLine("[sex]=@sex ");
                // With -1 the column is left out of the SET list, so the stored weight or height
                // keeps its current value instead of being cleared.
                if (updateEntry.PatientWeight != -1) sb.AppendLine(",patient_weight=" + updateEntry.PatientWeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (updateEntry.PatientHeight != -1) sb.AppendLine(",patient_height=" + updateEntry.PatientHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                sb.AppendLine("WHERE id=@pat_id ");
                sb.AppendLine("UPDATE [SERVICE_REQUEST] SET ");
                sb.AppendLine("[accession_number]=@accession_number, ");
                sb.AppendLine("[referring_physicians_names]=N'" + updateEntry.ReferringPhysician.Replace("'", "`") + "', ");
                sb.AppendLine("[requesting_physician]=N'" + updateEntry.RequestingPhysician.Replace("'", "`") + "', ");
                sb.AppendLine("[requesting_service]='" + updateEntry.RequestingService.Replace("'", "`") + "' ");
                sb.AppendLine("WHERE id=@serv_req_id ");
                sb.AppendLine("UPDATE [REQUESTED_PROCEDURE] SET ");
                sb.AppendLine("[study_instance_uid]=@study_instance_uid, ");
                // Unlike the insert, req_proc_id and sched_proc_step_id are taken from the entry
                // (RequiredProcedureId and StepId) rather than regenerated from the row identity.
                sb.AppendLine("[req_proc_id]=@req_proc_id, ");
                sb.AppendLine("[req_proc_desc]=N'" + updateEntry.ReqProcDesc.Replace("'", "`") + "' ");
                sb.AppendLine("WHERE id=@req_proc_row_id ");
                sb.AppendLine("UPDATE [SCHED_PROC_STEP] SET ");
                sb.AppendLine("[modality]=@modality, ");
                sb.AppendLine("[scheduled_station_ae_title]=@ae_title, ");
                sb.AppendLine("[start_date_time]=" + BuildDateToSQL(updateEntry.StartDateDT) + ", ");
                sb.AppendLine("[perf_phys_name]=N'" + updateEntry.PerformingPhysician.Replace("'", "`") + "', ");
                sb.AppendLine("[sched_proc_step_desc]=N'" + updateEntry.StepDescription.Replace("'", "`") + "', ");
                sb.AppendLine("[sched_proc_step_id]=@step_id ");
                sb.AppendLine("WHERE id=@sched_step_row_id ");


                com.CommandText = sb.ToString();
                com.Parameters.Clear();
                // Every id is bound as a string; when SQL Server compares it with an integer id
                // column it converts the text to a number by data type precedence.
                AddTextParameter(com, "@sex", updateEntry.PatientSex);
                AddTextParameter(com, "@pat_id", updateEntry.PatId);
                AddTextParameter(com, "@accession_number", updateEntry.AccessionNumber);
                AddTextParameter(com, "@serv_req_id", updateEntry.ServReqId);
                AddTextParameter(com, "@study_instance_uid", updateEntry.StudyInstanceUid);
                AddTextParameter(com, "@req_proc_id", updateEntry.RequiredProcedureId);
                AddTextParameter(com, "@req_proc_row_id", updateEntry.ReqProcId);
                AddTextParameter(com, "@modality", updateEntry.Modality);
                AddTextParameter(com, "@ae_title", updateEntry.ScheduledStationAETitle);
                AddTextParameter(com, "@step_id", updateEntry.StepId);
                AddTextParameter(com, "@sched_step_row_id", updateEntry.ShedStepId);
                com.ExecuteNonQuery();
                try
                {
                    SQLDataLayer.CommitTransaction();
                }
                catch (Exception ex)
                {
                    ErrMess = ex.Message;
                    res = false;
                }
            }
            catch (Exception ex)
            {
                ErrMess = ex.Message;
                res = false;
                try
                {
                    SQLDataLayer.RollbackTransaction();
                }
                catch (Exception ex2)
                {
                    ErrMess = ErrMess + "\r\n" + ex2.GetType().ToString();
                }
            }
            return res;
        }

        /// <summary>
        /// Deletes the entry's rows from the step up to the request, so each row goes before the
        /// row it references. The patient row is deleted only when it has no other service request.
        /// </summary>
        public override bool DeleteMWLEntry(MWLEntry updateEntry, ref string ErrMess)
        {
            bool res = true;
            ErrMess = string.Empty;
            try
            {
                SQLDataLayer.OpenSQLConnection(_ConnStr);
                SQLDataLayer.ConnectionString = _ConnStr;
                SqlCommand com = SQLDataLayer.StartTransaction();
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("DELETE FROM  [SCHED_PROC_STEP] ");
                sb.AppendLine("WHERE id=@sched_step_row_id ");
                sb.AppendLine("DELETE FROM [REQUESTED_PROCEDURE] ");
                sb.AppendLine("WHERE id=@req_proc_row_id ");
                sb.AppendLine("DELETE FROM [SERVICE_REQUEST] ");
                sb.AppendLine("WHERE id=@serv_req_id ");
                // The count is read before the batch runs and outside the transaction. A count of
                // 1 means the request being deleted is the patient's last one, while a patient
                // with two requests keeps the N_PATIENT row.
                if (SQLDataLayer.GetDataRowsSet("SERVICE_REQUEST", "patient_internal_id", updateEntry.PatId).Count == 1)
                {
                    sb.AppendLine("DELETE FROM [N_PATIENT] ");
                    sb.AppendLine("WHERE id=@pat_id ");
                }

                com.CommandText = sb.ToString();
                com.Parameters.Clear();
                AddTextParameter(com, "@sched_step_row_id", updateEntry.ShedStepId);
                AddTextParameter(com, "@req_proc_row_id", updateEntry.ReqProcId);
                AddTextParameter(com, "@serv_req_id", updateEntry.ServReqId);
                AddTextParameter(com, "@pat_id", updateEntry.PatId);
                // @pat_id is bound even when the patient DELETE is absent; an unused parameter
                // does not affect the batch.
                com.ExecuteNonQuery();
                try
                {
                    SQLDataLayer.CommitTransaction();
                }
                catch (Exception ex)
                {
                    ErrMess = ex.Message;
                    res = false;
                }
            }
            catch (Exception ex)
            {
                ErrMess = ex.Message;
                res = false;
                try
                {
                    SQLDataLayer.RollbackTransaction();
                }
                catch (Exception ex2)
                {
                    ErrMess = ErrMess + "\r\n" + ex2.GetType().ToString();
                }
            }
            return res;
        }

        /// <summary>
        /// Every value is bound as its string form. Convert.ToString turns null into an empty
        /// string, so a missing value is sent as '' rather than as DBNull.
        /// </summary>
        private static void AddTextParameter(SqlCommand command, string name, object value)
        {
            command.Parameters.AddWithValue(name, Convert.ToString(value));
        }

        /// <summary>
        /// Returns a T-SQL expression rather than a quoted literal, so callers splice it straight
        /// into VALUES or SET. Style 103 reads day/month/year: day 5, month 3, hour 14 and minute 7
        /// give '5/3/' followed by the year and then ' 14:7'. Seconds are dropped and no leading
        /// zeros are added.
        /// </summary>
        protected override string BuildDateToSQL(DateTime dt)
        {
            string datetime = dt.Day.ToString() + "/" + dt.Month.ToString() + "/" + dt.Year.ToString() +" "+ dt.Hour.ToString()+":"+dt.Minute; 
            datetime = "convert(DATETIME,'" + datetime + "',103)";
            return datetime;
        }

        /// <summary>
        /// Returns the procedure descriptions sorted by description, always starting with an empty
        /// string. If the query fails, that blank entry is the only item returned.
        /// </summary>
        public override List<string> GetProcedureDescriptions()
        {
            List<string> res = new List<string>();
            res.Add("");
            SQLDataLayer.ConnectionString = _ConnStr;
            try
            {
                DataTable dt = SQLDataLayer.GetTable("RPDesc", "SELECT [ReqProcCode],[RequestedProcedureDescription] FROM [REQUESTED_PROCEDURE_CODES] ORDER BY [RequestedProcedureDescription]");
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                        res.Add(dr["RequestedProcedureDescription"].ToString());
                }
            }
            catch (Exception)
            {
            }
            return res;
        }

        /// <summary>
        /// Builds a WHERE clause from every non-empty search field, joined with AND. Text fields
        /// match as substrings through LIKE '%…%', while internal id and modality must match
        /// exactly. Quotes in search text are doubled here, unlike the backtick swap used when
        /// writing.
        /// </summary>
        public override MWLList GetMWLList(MWLSearchParemeters searchParams)
        {
            SQLDataLayer.ConnectionString = _ConnStr;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SET DATEFORMAT dmy ");
            sb.AppendLine("SELECT patId, patient_id, patient_name, birth_date, sex, ");
            sb.AppendLine("patient_weight, patient_height, phone_number, address, ");
            sb.AppendLine("reqProcId, study_instance_uid, req_proc_desc, RPID, ");
            sb.AppendLine("servReqId, accession_number, referring_physicians_names, requesting_physician, ");
            sb.AppendLine("requesting_service, shedStepId, modality, scheduled_station_ae_title, ");
            sb.AppendLine("start_date_time, perf_phys_name, sched_proc_step_desc, sched_proc_step_id, ");
            sb.AppendLine("pps_start_datetime, pps_end_datetime, performed_station_ae_title, pps_status, ");
            sb.AppendLine("pps_desc");
            sb.AppendLine("FROM WORKLIST_VIEW");
            string where = string.Empty;
            // Each filter below prepends " AND " only when an earlier condition exists, so
            // conditions can be enabled in any combination.
            if (searchParams.InternalId != string.Empty)
            {
                where = "(patId = '" + searchParams.InternalId.Replace("'", "''") + "')";
            }
            if (searchParams.AccessionNumber != string.Empty)
            {
                if (where != string.Empty) where = where + " AND ";
                where = where + "(accession_number LIKE '%" + searchParams.AccessionNumber.Replace("'", "''") + "%')";
            }
            if (searchParams.PatientName != string.Empty)
            {
                if (where != string.Empty) where = where + " AND ";
                where = where + "(patient_name LIKE '%" + searchParams.PatientName.Replace("'", "''") + "%')";
            }
            if (searchParams.PatientId != string.Empty)
            {
                if (where != string.Empty) where = where + " AND ";
                where = where + "(patient_id LIKE '%" + searchParams.PatientId.Replace("'", "''") + "%')";
            }
            if (searchParams.ScheduledStationAETitle != string.Empty)
            {
                if (where != string.Empty) where = where + " AND ";
                where = where + "(scheduled_station_ae_title LIKE '%" + searchParams.ScheduledStationAETitle.Replace("'", "''") + "%')";
            }
            if (searchParams.RequestedProcedureDescription != string.Empty)
            {
                if (where != string.Empty) where = where + " AND ";
                where = where + "(req_proc_desc LIKE '%" + searchParams.RequestedProcedureDescription.Replace("'", "''") + "%')";
            }
            if (searchParams.Modality != string.Empty)
            {
                if (where != string.Empty) where = where + " AND ";
                where = where + "(modality = '" + searchParams.Modality.Replace("'", "''") + "')";
            }
            // EVERYTHING adds no status filter. AWAITING selects rows without a performed step
            // status (pps_status IS NULL), and any other value must equal pps_status.
            if (searchParams.status != string.Empty && searchParams.status != "EVERYTHING")
            {
                if (where != string.Empty) where = where + " AND ";
                if (searchParams.status == "AWAITING") where = where + "(pps_status IS NULL)";
                else where = where + "(pps_status = '" + searchParams.status.Replace("'", "''") + "')";
            }
            // Explicit from and to dates take precedence; Period is used only when neither is set.
            // From starts at 00:00:00 and To ends at 23:59:00, so a start time within the last
            // minute of a day falls outside the range.
            if (searchParams.IsFromDate || searchParams.IsToDate)
            {
                if (searchParams.IsFromDate)
                {
                    if (where != string.Empty) where = where + " AND ";
                    where = where + "(start_date_time >= '" + searchParams.FromDate.ToString("dd/MM/yyyy 00:00:00") + "')";
                }
                if (searchParams.IsToDate)
                {
                    if (where != string.Empty) where = where + " AND ";
                    where = where + "(start_date_time <= '" + searchParams.ToDate.ToString("dd/MM/yyyy 23:59:00") + "')";
                }
            }
            else if (searchParams.Period != SearchPeriod.None)
            {
                if (where != string.Empty) where = where + " AND ";
                // DaysBack counts back from today inclusively. ThisWeek covers 7 days, ThisMonth
                // as many days as the current month has (a 30-day month gives 29 back, 30 in all),
                // and ThisYear 366. Any other period keeps 0, meaning today only.
                Int32 DaysBack = 0;
                switch (searchParams.Period)
                {
                    case SearchPeriod.ThisWeek:
                        DaysBack = 6;
                        break;
                    case SearchPeriod.ThisMonth:
                        DaysBack = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month) - 1;
                        break;
                    case SearchPeriod.ThisYear:
                        DaysBack = 365;
                        break;
                }
                // Both bounds are dd/MM/yyyy text, which SET DATEFORMAT dmy makes the server read
                // day-first.
                DateTime toDay = DateTime.Now;
                DateTime fromDay = toDay.AddDays(-DaysBack);
                where = where + "(start_date_time <= '" + toDay.ToString("dd/MM/yyyy 23:59:00") + "')";
                where = where + "AND (start_date_time >= '" + fromDay.ToString("dd/MM/yyyy 00:00:00") + "')";
            }
            if (where != string.Empty) sb.AppendLine("WHERE " + where + " ");
            sb.AppendLine("ORDER BY patient_name");
            // Rows are sorted by patient name and wrapped in MWLList.
            return new MWLList(SQLDataLayer.GetTable("MWL", sb.ToString()));
        }

       
        /// <summary>
        /// Searches CFIND_STUDY_VIEW with the same AND-joined pattern as the worklist search. Birth
        /// and study dates are compared as eight-digit yyyyMMdd text, which sorts in date order, so
        /// the &gt;= and &lt;= range works on strings.
        /// </summary>
        public override StudiesList GetStudiesList(StudySearchParemeters searchParams)
        {
            SQLDataLayer.ConnectionString = _ConnStr;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SET DATEFORMAT dmy ");
            sb.AppendLine("SELECT * FROM CFIND_STUDY_VIEW");
            string where = string.Empty;
            if (searchParams.AccessionNumber != string.Empty)
            {
                where = "(accession_number LIKE '%" + searchParams.AccessionNumber.Replace("'", "''") + "%')";
            }
            if (searchParams.PatientName != string.Empty)
            {
                if (where != string.Empty) where = where + " AND ";
                where = where + "(PatientName LIKE '%" + searchParams.PatientName.Replace("'", "''") + "%')";
            }
            if (searchParams.PatientId != string.Empty)
            {
                if (where != string.Empty) where = where + " AND ";
                where = where + "(PatientID LIKE '%" + searchParams.PatientId.Replace("'", "''") + "%')";
            }
            if (searchParams.IsPatientBirthDate)
            {
                if (where != string.Empty) where = where + " AND ";
                where = where + "(PatientBirthDate = '" + searchParams.PatientBirthDate.ToString("yyyyMMdd") + "')";
            }
            if (searchParams.PatientSex != string.Empty)
            {
                if (where != string.Empty) where = where + " AND ";
                where = where + "(PatientSex = '" + searchParams.PatientSex.Replace("'", "''") + "')";
            }
            // Modality is matched as a substring of ModalitiesInStudy rather than with equality.
            if (searchParams.Modality != string.Empty)
            {
                if (where != string.Empty) where = where + " AND ";
                where = where + "(ModalitiesInStudy LIKE '%" + searchParams.Modality.Replace("'", "''") + "%')";
            }
            if (searchParams.IsFromDate || searchParams.IsToDate)
            {
                if (searchParams.IsFromDate)
                {
                    if (where != string.Empty) where = where + " AND ";
                    where = where + "(StudyDate >= '" + searchParams.FromDate.ToString("yyyyMMdd") + "')";
                }
                if (searchParams.IsToDate)
                {
                    if (where != string.Empty) where = where + " AND ";
                    where = where + "(StudyDate <= '" + searchParams.ToDate.ToString("yyyyMMdd") + "')";
                }
            }
            if (where != string.Empty) sb.AppendLine("WHERE " + where + " ");
            sb.AppendLine("ORDER BY PatientName");
            return new StudiesList(SQLDataLayer.GetTable("Studies", sb.ToString()));
        }
       
        /// <summary>
        /// Gathers patients from CFIND_PATIENT_VIEW (origin DICOM_FILES, PatId -1) and from
        /// N_PATIENT (origin N_PATIENT, its own id), depending on PatientOrigin. With All, the two
        /// selects are joined by UNION, which also drops identical rows. The filters are built
        /// twice, once for each source's column names.
        /// </summary>
        public override PatientsList GetPatientsList(PatientSearchParemeters searchParams)
        {
            SQLDataLayer.ConnectionString = _ConnStr;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SET DATEFORMAT dmy ");
            string where = string.Empty;
            string where_N = string.Empty;
            if (searchParams.PatientName != string.Empty)
            {
                where = where + "(PatientName LIKE '%" + searchParams.PatientName.Replace("'", "''") + "%')";
                where_N = where_N + "(patient_name LIKE '%" + searchParams.PatientName.Replace("'", "''") + "%')";
            }
            if (searchParams.PatientId != string.Empty)
            {
                // where and where_N are filled in step, so checking only where is enough to decide
                // whether both need an AND.
                if (where != string.Empty)
                {
                    where = where + " AND ";
                    where_N = where_N + " AND ";
                }
                where = where + "(PatientID LIKE '%" + searchParams.PatientId.Replace("'", "''") + "%')";
                where_N = where_N + "(patient_id LIKE '%" + searchParams.PatientId.Replace("'", "''") + "%')";
            }
            if ((searchParams.PatientOrigin == Origin.All ||
                searchParams.PatientOrigin == Origin.DICOM_FILES))
            {
                // UNION requires this view's columns to match the N_PATIENT select below in number
                // and order, so any change to the view must be mirrored there.
                sb.AppendLine("SELECT *, -1 as PatId, 'DICOM_FILES' as PatientOrigin FROM CFIND_PATIENT_VIEW ");
                if (where != string.Empty) sb.AppendLine("WHERE " + where + " ");
            }
            if ((searchParams.PatientOrigin == Origin.All ||
                searchParams.PatientOrigin == Origin.N_PATIENT))
            {
                if (searchParams.PatientOrigin == Origin.All) sb.AppendLine("Union");
                // Renames N_PATIENT columns to the view's names and formats birth_date as
                // 8-character yyyyMMdd text, giving both halves of the union comparable
                // PatientBirthDate values.
                sb.AppendLine(@" Select patient_name as PatientName, patient_id as PatientID, sex as PatientSex, CAST(FORMAT(birth_date,'yyyyMMdd', 'en-US') AS char(8)) AS PatientBirthDate, id as PatId, 'N_PATIENT' as PatientOrigin From N_PATIENT");
                if (where_N != string.Empty) sb.AppendLine("WHERE " + where_N + " ");
            }
            // After a UNION this ORDER BY sorts the combined result; PatientOrigin as the second
            // key keeps same-name patients grouped by source.
            sb.AppendLine("ORDER BY PatientName,PatientOrigin");
            // The flag passed to PatientsList is true only when both origins were queried.
            return new PatientsList(SQLDataLayer.GetTable("Patients", sb.ToString()), searchParams.PatientOrigin == Origin.All);
        }

        public override DataRow GetPatientById(Int32 PatId)
        {
            // Looks the patient up by N_PATIENT's internal id column, passed as text.
            return SQLDataLayer.GetOneDataRow("N_PATIENT", "id", PatId.ToString());
        }
        /// <summary>
        /// Inserts a standalone N_PATIENT row without a transaction. An empty SSN is stored as NULL
        /// and a quote in it is doubled, whereas the other text fields swap quotes for backticks.
        /// Unlike InsertNewMWLRows, a blank patient ID is stored as given.
        /// </summary>
        public override bool InsertNewPatient(PatientEntry newEntry, AdditionalPatientData addData, ref string ErrMess)
        {
            bool res = true;
            ErrMess = string.Empty;
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("SET DATEFORMAT dmy ");
                sb.AppendLine("INSERT INTO [N_PATIENT] ");
                sb.AppendLine("([patient_name],[patient_id],[phone_number],[address],[birth_date],[sex],[ssn]");
                if (newEntry.PatientWeight != -1) sb.AppendLine(",[patient_weight]");
                if (newEntry.PatientHeight != -1) sb.AppendLine(",[patient_height]");
                sb.AppendLine(") VALUES ");
                sb.AppendLine("(N'" + newEntry.PatientName.Replace("'", "`") + "','" + newEntry.PatientID.Replace("'", "`") + "','" +
                    addData.PhoneNo.Replace("'", "`") + "',N'" + addData.Address.Replace("'", "`") + "'," +
                    BuildDateToSQL(newEntry.PatientBirthDateDT) + ",@sex," +
                    (addData.SSN=="" ? "NULL" : "'" + addData.SSN.Replace("'", "''") + "'"));
                if (newEntry.PatientWeight != -1) sb.AppendLine("," + newEntry.PatientWeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (newEntry.PatientHeight != -1) sb.AppendLine("," + newEntry.PatientHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                sb.AppendLine(") ");
                SqlCommand command = new SqlCommand(sb.ToString(), SQLDataLayer.OpenSQLConnection(_ConnStr));
                AddTextParameter(command, "@sex", newEntry.PatientSex);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ErrMess = ex.Message;
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Updates the N_PATIENT row whose id is updateEntry.PatId, written into the SQL as a
        /// number. The same SSN and -1 weight/height rules apply as for the insert.
        /// </summary>
        public override bool UpdatePatient(PatientEntry updateEntry, AdditionalPatientData addData, ref string ErrMess)
        {
            bool res = true;
            ErrMess = string.Empty;
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("SET DATEFORMAT dmy ");
                sb.AppendLine("UPDATE [N_PATIENT] SET ");
                sb.AppendLine("[patient_id]='" + updateEntry.PatientID.Replace("'", "`") + "', ");
                sb.AppendLine("[patient_name]=N'" + updateEntry.PatientName.Replace("'", "`") + "', ");
                sb.AppendLine("[phone_number]='" + addData.PhoneNo.Replace("'", "`") + "', ");
                sb.AppendLine("[address]=N'" + addData.Address.Replace("'", "`") + "', ");
                sb.AppendLine("[birth_date]=" + BuildDateToSQL(updateEntry.PatientBirthDateDT) + ", ");
                sb.AppendLine("[sex]=@sex, ");
                sb.AppendLine("[ssn]=" + (addData.SSN == "" ? "NULL" : "'" + addData.SSN.Replace("'", "''") + "'"));
                if (updateEntry.PatientWeight != -1) sb.AppendLine(",patient_weight=" + updateEntry.PatientWeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (updateEntry.PatientHeight != -1) sb.AppendLine(",patient_height=" + updateEntry.PatientHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                sb.AppendLine("WHERE id=" + updateEntry.PatId.ToString() + " ");
                SqlCommand command = new SqlCommand(sb.ToString(), SQLDataLayer.OpenSQLConnection(_ConnStr));
                AddTextParameter(command, "@sex", updateEntry.PatientSex);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ErrMess = ex.Message;
                res = false;
            }
            return res;
        }

    }

}
