/*
 * Reads and edits a modality worklist over one open ODBC connection: patients, service requests,
 * requested procedures and scheduled procedure steps. The factory picks a data layer class by
 * provider name. The ODBC class opens its connection in its constructor, and every later call
 * creates a fresh command on that same connection. Write methods append positional ? markers to
 * the SQL text and add values with AddParam in the same order, so the text and the parameter list
 * must grow in step. Reads go through GetTable, which fills a DataTable that the list classes turn
 * into entry objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Windows.Forms;
using System.Text;

namespace ModalityWorklistViewer
{
    /// <summary>
    /// Maps a provider name to its data layer. The names must match exactly. Both "MySQL_odbc" and
    /// "mysql_odbc" are accepted, and both "System.Data.SqlClient" and "MSSQL_client".
    /// </summary>
    public static class Browser_DAL_FACTORY
    {
        /// <summary>
        /// An unlisted name gives null rather than an exception, so callers must check the result
        /// before calling into it.
        /// </summary>
        public static Browser_DAL createDataLayer(string connString, string provider)
        {
            switch (provider)
            {
                case "SQLite": return (new Browser_SQLITE_DAL(connString));
                case "System.Data.SqlClient":
                case "MSSQL_client": return (new Browser_MSSQL_DAL(connString));
                case "MSSQL_odbc": return (new Browser_MSSQL_ODBC_DAL(connString));
                case "MySQL_odbc":
                case "mysql_odbc": return (new MWL_MY_ODBC_DAL(connString));

                default: return null;
            }

        }
    }

    /// <summary>
    /// In the ODBC implementation below, write methods report failure by returning false and
    /// setting ErrMess; they do not throw.
    /// </summary>
    public abstract class Browser_DAL
    {
        /// <summary>
        /// Starts false, the bool default; a backend sets it true only after its connection opens.
        /// </summary>
        public bool ConnectionValid { get; set; }

        public abstract bool InsertNewMWLRows(MWLEntry newEntry, bool IsDuplicate, ref string ErrMess);
        public abstract bool UpdateNewMWLRows(MWLEntry updateEntry, ref string ErrMess);
        public abstract bool DeleteMWLEntry(MWLEntry updateEntry, ref string ErrMess);
        /// <summary>
        /// Returns a SQL expression, not a value; callers paste it into the statement text instead
        /// of binding it as a parameter.
        /// </summary>
        protected abstract string BuildDateToSQL(DateTime dt);
        public abstract void UpdateDBWithNewObjects(string SQLText);

        public abstract List<string> GetProcedureDescriptions();
        public abstract MWLList GetMWLList(MWLSearchParemeters searchParams);
        public abstract StudiesList GetStudiesList(StudySearchParemeters searchParams);
        public abstract PatientsList GetPatientsList(PatientSearchParemeters searchParams);
        public abstract DataRow GetPatientById(int PatId);
        public abstract bool InsertNewPatient(PatientEntry newEntry, AdditionalPatientData addData, ref string ErrMess);
        public abstract bool UpdatePatient(PatientEntry updateEntry, AdditionalPatientData addData, ref string ErrMess);

    }

    /// <summary>
    /// Holds a single connection for its whole lifetime and every method shares it;
    /// InsertNewMWLRows is the only method that wraps its statements in a transaction.
    /// </summary>
    public class MWL_MY_ODBC_DAL : Browser_DAL
    {
        /// <summary>
        /// Opened once in the constructor and closed only in the finalizer; getLastID depends on
        /// all inserts running on this one connection.
        /// </summary>
        OdbcConnection _connection;
        string _ConnStr;

        public MWL_MY_ODBC_DAL(string connectionString)
        {
            _ConnStr = connectionString;
            _connection = new OdbcConnection(_ConnStr);
            try
            {
                // An OdbcException here is shown to the user and swallowed, so the object is still
                // built but ConnectionValid stays false; other exception types propagate to the
                // caller.
                _connection.Open();
                ConnectionValid = true;
            }
            catch (OdbcException E)
            {
                MessageBox.Show(E.Message);
            }
        }
        /// <summary>
        /// The text may hold several semicolon-separated statements, as in UpdateNewMWLRows, and
        /// they run in one call. Clearing the parameters afterwards lets the same command be reused
        /// for the next statement, with AddParam naming restarting at p0.
        /// </summary>
        private void execute_non_query(string query, ref OdbcCommand cmd)
        {
            cmd.CommandText = query;
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
        }
        private static void AddParam(OdbcCommand cmd, object value)
        {
            // ODBC binds ? markers by position, so the generated names p0, p1 and so on only keep
            // entries unique; the call order must match the order of the markers in the text. A
            // null value is sent as an empty string, not as SQL NULL.
            cmd.Parameters.AddWithValue("p" + cmd.Parameters.Count.ToString(), value ?? string.Empty);
        }
        /// <summary>
        /// Returns the key as a string because callers paste it into the text of later statements.
        /// </summary>
        private string getLastID(OdbcTransaction transaction)
        {
            // last_insert_id() is per connection, so this must run on the same connection as the
            // INSERT it follows (in its transaction) and before any other INSERT on it.
            using (OdbcCommand tempCmd = new OdbcCommand("select last_insert_id();", _connection, transaction))
                return tempCmd.ExecuteScalar().ToString();
        }

        // Browser_DAL implementation of virtual methods
        public override void UpdateDBWithNewObjects(string SQLText)
        {
            // empty function. used in native and sqlite derived classes.
        }

        /// <summary>
        /// Adds a worklist entry as a chain of linked rows: patient (unless IsDuplicate), service
        /// request, requested procedure, scheduled step. Each row's key feeds the next row, so this
        /// order must hold. Errors are returned through ErrMess, not thrown, and roll back every row
        /// of the entry.
        /// </summary>
        public override bool InsertNewMWLRows(MWLEntry newEntry, bool IsDuplicate, ref string ErrMess)
        {
            // The single command is reused for every statement in the chain, so the transaction
            // set on it covers each insert and each getLastID call.
            bool result = true;
            ErrMess = string.Empty;
            OdbcCommand cmd = new OdbcCommand();
            cmd.Connection = _connection;
            // Stays empty when IsDuplicate is true; in that case newEntry.PatId supplies the
            // patient link instead, so a caller passing true must have PatId set.
            string PatientKey = "";

            try
            {
                cmd.Transaction = _connection.BeginTransaction();
                #region Inserts and Updates
                // Insert into the DB :
                StringBuilder sql = new StringBuilder();

                //  N_PATIENT
                if (!IsDuplicate)
                {
                    sql.AppendLine("INSERT INTO N_PATIENT");
                    sql.AppendLine("(patient_name,patient_id,phone_number,address,birth_date,sex");
                    // -1 means no value, so the column is left out and the database default
                    // applies. The same test must guard both the column list and the values list,
                    // or their counts differ.
                    if (newEntry.PatientWeight != -1d)
                        sql.AppendLine(",patient_weight");
                    if (newEntry.PatientHeight != -1d)
                        sql.AppendLine(",patient_height");
                    sql.AppendLine(") VALUES ");
                    // The birth date expression sits between the fourth and fifth markers, so the
                    // bound values are name, id, phone and address, and then sex.
                    sql.AppendLine("(?,?,?,?," + BuildDateToSQL(newEntry.PatientBirthDateDT) + ",?");
                    // Single quotes are changed to backticks before storage; for example O'Brien
                    // is saved as O`Brien.
                    AddParam(cmd, newEntry.PatientName.Replace("'", "`"));
                    AddParam(cmd, newEntry.PatientId.Replace("'", "`"));
                    AddParam(cmd, newEntry.PhoneNo.Replace("'", "`"));
                    AddParam(cmd, newEntry.Address.Replace("'", "`"));
                    AddParam(cmd, newEntry.PatientSex);
                    if (newEntry.PatientWeight != -1d)
                        sql.AppendLine("," + newEntry.PatientWeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    if (newEntry.PatientHeight != -1d)
                        sql.AppendLine("," + newEntry.PatientHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    sql.AppendLine(") ");
                    execute_non_query(sql.ToString(), ref  cmd);
                    // The builder must be emptied after each run because the next statement is
                    // appended to it; leftover text would run again.
                    sql.Clear();
                    // update patient number to pacs code
                    PatientKey = getLastID(cmd.Transaction);
                    // An empty patient ID is replaced by the row's own key, e.g. key 57 gives
                    // patient_id 57. The builder is not cleared here, so this UPDATE runs in the
                    // same batch as the SERVICE_REQUEST insert below. It must contain no ?
                    // markers, since it shares that insert's parameter list.
                    if (newEntry.PatientId.Trim() == "")
                    {
                        sql.AppendLine("UPDATE N_PATIENT SET patient_id = " + PatientKey + " WHERE id=" + PatientKey + ";");
                    }
                }

                // SERVICE_REQUEST
                sql.AppendLine("INSERT INTO SERVICE_REQUEST ");
                sql.AppendLine("(accession_number,referring_physicians_names,requesting_physician,requesting_service,patient_internal_id) VALUES ");
                sql.AppendLine("(?,?,?,?,?) ");
                AddParam(cmd, newEntry.AccessionNumber);
                AddParam(cmd, newEntry.ReferringPhysician.Replace("'", "`"));
                AddParam(cmd, newEntry.RequestingPhysician.Replace("'", "`"));
                AddParam(cmd, newEntry.RequestingService.Replace("'", "`"));
                // A duplicate links the request to the existing patient's PatId; otherwise it uses
                // the key just read from the patient insert.
                AddParam(cmd, IsDuplicate ? newEntry.PatId : PatientKey);
                execute_non_query(sql.ToString(), ref cmd);
                sql.Clear();
                // The batch ends with the SERVICE_REQUEST insert, so this returns that row's key;
                // the UPDATE queued before it does not change the result.
                string serviceReqKey = getLastID(cmd.Transaction);

                // REQUESTED_PROCEDURE
                sql.AppendLine("INSERT INTO REQUESTED_PROCEDURE ");
                sql.AppendLine("(study_instance_uid,req_proc_desc,service_request_id) VALUES ");
                // The service request key is pasted into the text, so only the two ? values are
                // bound.
                sql.AppendLine("(?,?," + serviceReqKey + ") ");
                AddParam(cmd, newEntry.StudyInstanceUid);
                AddParam(cmd, newEntry.ReqProcDesc.Replace("'", "`"));
                execute_non_query(sql.ToString(), ref cmd);
                sql.Clear();
                string ReqProcKey = getLastID(cmd.Transaction);
                // Sets req_proc_id to the row's own key. Like the patient UPDATE, it stays queued
                // and runs in the same batch as the step insert.
                sql.AppendLine("UPDATE REQUESTED_PROCEDURE SET req_proc_id = " + ReqProcKey + " WHERE id=" + ReqProcKey + ";");

                // SCHED_PROC_STEP
                sql.AppendLine("INSERT INTO SCHED_PROC_STEP ");
                sql.AppendLine("(modality,scheduled_station_ae_title,start_date_time,end_date_time,perf_phys_name,sched_proc_step_desc,req_proc_id) VALUES ");
                // end_date_time is always written as null by this insert.
                sql.AppendLine("(?,?," + BuildDateToSQL(newEntry.StartDateDT) + ",null, ");
                sql.AppendLine("?,?," + ReqProcKey + ");");
                AddParam(cmd, newEntry.Modality);
                AddParam(cmd, newEntry.ScheduledStationAETitle);
                AddParam(cmd, newEntry.PerformingPhysician.Replace("'", "`"));
                AddParam(cmd, newEntry.StepDescription.Replace("'", "`"));
                execute_non_query(sql.ToString(), ref cmd);
                sql.Clear();
                string SchedStepKey = getLastID(cmd.Transaction);
                // No insert follows this UPDATE, so it runs on its own just before the commit.
                sql.AppendLine("UPDATE SCHED_PROC_STEP SET sched_proc_step_id = " + SchedStepKey + " WHERE id=" + SchedStepKey + ";");
                execute_non_query(sql.ToString(), ref cmd);
                // The commit is reached only after all four rows exist; an exception at any
                // earlier step jumps to the rollback.
                cmd.Transaction.Commit();

                #endregion
            }
            catch (Exception ex)
            {
                // Only the message is returned here, while the update and delete methods return
                // the full exception text.
                ErrMess = ex.Message;
                result = false;
                // The rollback has its own guard, so a failure inside it cannot replace the
                // original error in ErrMess.
                try
                {
                    cmd.Transaction.Rollback();
                }
                catch (Exception)
                {
                }
            }

            // Freed here, on this thread: statements left to the finalizer block it in MariaDB's
            // ODBC driver, and the program then takes 40 seconds to end.
            cmd.Dispose();
            return (result);
        }

        /// <summary>
        /// Rewrites all four linked rows with four UPDATE statements, each keyed by its stored id,
        /// and runs them in one call without a transaction. The values are added in marker order
        /// across the four statements: 6 for the patient, 5 for the service request, 4 for the
        /// procedure and 6 for the step, 21 in all.
        /// </summary>
        public override bool UpdateNewMWLRows(MWLEntry updateEntry, ref string ErrMess)
        {
            bool result = true;
            ErrMess = string.Empty;
            OdbcCommand cmd = new OdbcCommand();
            cmd.Connection = _connection;

            try
            {
                #region Updates
                StringBuilder sql = new StringBuilder();
                sql.AppendLine("UPDATE N_PATIENT SET ");
                sql.AppendLine("patient_id=?, ");
                AddParam(cmd, updateEntry.PatientId.Replace("'", "`"));
                sql.AppendLine("patient_name=?, ");
                AddParam(cmd, updateEntry.PatientName.Replace("'", "`"));
                sql.AppendLine("phone_number=?, ");
                AddParam(cmd, updateEntry.PhoneNo.Replace("'", "`"));
                sql.AppendLine("address=?, ");
                AddParam(cmd, updateEntry.Address.Replace("'", "`"));
                sql.AppendLine("birth_date=" + BuildDateToSQL(updateEntry.PatientBirthDateDT) + ", ");
                sql.AppendLine("sex=? ");
                AddParam(cmd, updateEntry.PatientSex);
                // With weight at -1 the column is left out of SET, so the stored value or null is
                // kept.
                if (updateEntry.PatientWeight != -1d)
                    sql.AppendLine(",patient_weight=" + updateEntry.PatientWeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (updateEntry.PatientHeight != -1d)
                    sql.AppendLine(",patient_height=" + updateEntry.PatientHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                // Each statement ends with a semicolon so all four can run in the single
                // ExecuteNonQuery call below.
                sql.AppendLine("WHERE id=?; ");
                AddParam(cmd, updateEntry.PatId);

                sql.AppendLine("UPDATE SERVICE_REQUEST SET ");
                sql.AppendLine("accession_number=?, ");
                AddParam(cmd, updateEntry.AccessionNumber);
                sql.AppendLine("referring_physicians_names=?, ");
                AddParam(cmd, updateEntry.ReferringPhysician.Replace("'", "`"));
                sql.AppendLine("requesting_physician=?, ");
                AddParam(cmd, updateEntry.RequestingPhysician.Replace("'", "`"));
                sql.AppendLine("requesting_service=? ");
                AddParam(cmd, updateEntry.RequestingService.Replace("'", "`"));
                sql.AppendLine("WHERE id=?; ");
                AddParam(cmd, updateEntry.ServReqId);

                sql.AppendLine("UPDATE REQUESTED_PROCEDURE SET ");
                sql.AppendLine("study_instance_uid=?, ");
                AddParam(cmd, updateEntry.StudyInstanceUid);
                // The RPID value read from the view is written back to req_proc_id, while
                // ReqProcId picks the row.
                sql.AppendLine("req_proc_id=?, ");
                AddParam(cmd, updateEntry.RequiredProcedureId);
                sql.AppendLine("req_proc_desc=? ");
                AddParam(cmd, updateEntry.ReqProcDesc.Replace("'", "`"));
                sql.AppendLine("WHERE id=?; ");
                AddParam(cmd, updateEntry.ReqProcId);

                sql.AppendLine("UPDATE SCHED_PROC_STEP SET ");
                sql.AppendLine("modality=?, ");
                AddParam(cmd, updateEntry.Modality);
                sql.AppendLine("scheduled_station_ae_title=?, ");
                AddParam(cmd, updateEntry.ScheduledStationAETitle);
                sql.AppendLine("start_date_time=" + BuildDateToSQL(updateEntry.StartDateDT) + ", ");
                sql.AppendLine("perf_phys_name=?, ");
                AddParam(cmd, updateEntry.PerformingPhysician.Replace("'", "`"));
                sql.AppendLine("sched_proc_step_desc=?, ");
                AddParam(cmd, updateEntry.StepDescription.Replace("'", "`"));
                // StepId sets the sched_proc_step_id column, while ShedStepId picks the row.
                sql.AppendLine("sched_proc_step_id=? ");
                AddParam(cmd, updateEntry.StepId);
                sql.AppendLine("WHERE id=?; ");
                AddParam(cmd, updateEntry.ShedStepId);

                this.execute_non_query(sql.ToString(), ref cmd);

                #endregion
            }
            catch (Exception E)
            {
                // ToString includes the exception type and stack trace, not just the message.
                ErrMess = E.ToString();
                result = false;
            }
            cmd.Dispose();
            return (result);
        }

        /// <summary>
        /// Deletes children before parents: the step, then the procedure, then the request, and the
        /// patient only when this request was its last one. The statements run in one call without
        /// a transaction.
        /// </summary>
        public override bool DeleteMWLEntry(MWLEntry updateEntry, ref string ErrMess)
        {
            bool result = true;
            ErrMess = string.Empty;
            OdbcCommand cmd = new OdbcCommand();
            cmd.Connection = _connection;

            try
            {
                #region Deletes
                StringBuilder sql = new StringBuilder();

                sql.AppendLine("DELETE FROM SCHED_PROC_STEP ");
                sql.AppendLine("WHERE id=?; ");
                AddParam(cmd, updateEntry.ShedStepId);

                sql.AppendLine("DELETE FROM REQUESTED_PROCEDURE ");
                sql.AppendLine("WHERE id=?; ");
                AddParam(cmd, updateEntry.ReqProcId);

                sql.AppendLine("DELETE FROM SERVICE_REQUEST ");
                sql.AppendLine("WHERE id=?; ");
                AddParam(cmd, updateEntry.ServReqId);

                // This lookup runs on its own adapter command right away. The DELETE statements
                // queued above do not run until the batch executes below, so the service request
                // being deleted is still counted.
                DataTable servicesTbl = GetTable("SERVICE_REQUEST", "select * from SERVICE_REQUEST where patient_internal_id=?", new List<object> { updateEntry.PatId });
                // A count of 1 means the request being deleted is the patient's only one; with two
                // requests the patient row stays.
                if (servicesTbl.Rows.Count == 1)
                {
                    // no more service requests for this patient. Delete the patient.
                    sql.AppendLine("DELETE FROM N_PATIENT ");
                    // No semicolon is needed because this is the last statement in the batch.
                    sql.AppendLine("WHERE id=? ");
                    AddParam(cmd, updateEntry.PatId);
                }

                this.execute_non_query(sql.ToString(), ref cmd);
                #endregion
            }
            catch (Exception E)
            {
                ErrMess = E.ToString();
                result = false;
            }
            cmd.Dispose();
            return (result);
        }

        /// <summary>
        /// Numbers are not zero-padded: day 5 of month 3 at 9:07:03 gives '5/3/YYYY 9:7:3', which
        /// the %d/%m/%Y %H:%i:%s pattern still reads. Fractions of a second are dropped.
        /// </summary>
        protected override string BuildDateToSQL(DateTime dt)
        {
            string datetime = dt.Day.ToString() + "/" + dt.Month.ToString() + "/" + dt.Year.ToString() + " " + dt.Hour.ToString() + ":" + dt.Minute.ToString() + ":" + dt.Second.ToString();
            return ("STR_TO_DATE('" + datetime + "', '%d/%m/%Y %H:%i:%s')");

        }

        public override List<string> GetProcedureDescriptions()
        {
            string sql = "SELECT ReqProcCode,RequestedProcedureDescription FROM REQUESTED_PROCEDURE_CODES ORDER BY RequestedProcedureDescription asc";
            List<string> ret = new List<string>();
            // The list always starts with an empty string, so a list built from it offers a blank
            // choice. On any error the method returns whatever was read up to that point.
            ret.Add("");
            try
            {
                OdbcCommand command = new OdbcCommand(sql, _connection);                
                OdbcDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    ret.Add(reader["RequestedProcedureDescription"].ToString());
                }
                reader.Close();
                command.Dispose();

            }
            catch (Exception)
            {
                return (ret);
            }

            return (ret);

        }

        /// <summary>
        /// Builds one WHERE clause from every non-empty filter, joined with AND, and collects the
        /// bound values in args in marker order. Explicit from/to dates take priority over Period.
        /// </summary>
        public override MWLList GetMWLList(MWLSearchParemeters searchParams)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT patId, patient_id, patient_name, birth_date, sex, patient_weight, patient_height, phone_number, address, reqProcId, study_instance_uid, ");
            sql.AppendLine("req_proc_desc, RPID, servReqId, accession_number, referring_physicians_names, requesting_physician, requesting_service,");
            sql.AppendLine("shedStepId, modality, scheduled_station_ae_title, start_date_time, perf_phys_name, sched_proc_step_desc, sched_proc_step_id, ");
            sql.AppendLine("pps_start_datetime, pps_end_datetime, performed_station_ae_title, pps_status, pps_desc");
            sql.AppendLine("FROM WORKLIST_VIEW");

            // Add Where clauses (sqlLite does not support right join)  
            string where = string.Empty;
            List<object> args = new List<object>();
            // InternalId must match exactly. The text filters below are wrapped in % and match
            // anywhere, so 'SMI' finds 'SMITH'.
            if (searchParams.InternalId != string.Empty)
            {
                where = "(patId = ?)";
                args.Add(searchParams.InternalId);
            }
            if (searchParams.AccessionNumber != string.Empty)
            {
                if (where != string.Empty) { where += " AND "; }
                where += "(accession_number LIKE ?)";
                args.Add("%" + searchParams.AccessionNumber + "%");
            }
            if (searchParams.PatientName != string.Empty)
            {
                if (where != string.Empty) { where += " AND "; }
                where += "(patient_name LIKE ?)";
                args.Add("%" + searchParams.PatientName + "%");
            }
            if (searchParams.PatientId != string.Empty)
            {
                if (where != string.Empty) { where += " AND "; }
                where += "(patient_id LIKE ?)";
                args.Add("%" + searchParams.PatientId + "%");
            }
            if (searchParams.ScheduledStationAETitle != string.Empty)
            {
                if (where != string.Empty) { where += " AND "; }
                where += "(scheduled_station_ae_title LIKE ?)";
                args.Add("%" + searchParams.ScheduledStationAETitle + "%");
            }
            if (searchParams.RequestedProcedureDescription != string.Empty)
            {
                if (where != string.Empty) { where += " AND "; }
                where += "(req_proc_desc LIKE ?)";
                args.Add("%" + searchParams.RequestedProcedureDescription + "%");
            }
            if (searchParams.Modality != string.Empty)
            {
                if (where != string.Empty) { where += " AND "; }
                where += "(modality = ?)";
                args.Add(searchParams.Modality);
            }
            // EVERYTHING adds no filter. AWAITING selects rows whose performed step status is
            // null. Any other value must equal pps_status exactly.
            if (searchParams.status != string.Empty
                && searchParams.status != "EVERYTHING")
            {
                if (where != string.Empty) 
                    { where += " AND "; }
                if (searchParams.status == "AWAITING") 
                {
                    where += "(pps_status IS NULL)";
                }
                else
                {
                    where += "(pps_status = ?)";
                    args.Add(searchParams.status);
                }

            }

            // When either date flag is set, Period is ignored.
            if ((searchParams.IsFromDate) || (searchParams.IsToDate))
            {
                if (searchParams.IsFromDate)
                {
                    if (where != string.Empty)
                    { where += " AND "; }
                    where += "date(start_date_time) >= date('" + searchParams.FromDate.ToString("yyyy-MM-dd") + "')";
                }

                if (searchParams.IsToDate)
                {
                    if (where != string.Empty)
                    { where += " AND "; }
                    where += "date(start_date_time) <= date('" + searchParams.ToDate.ToString("yyyy-MM-dd") + "')";
                }

            }
            else if (searchParams.Period != SearchPeriod.None)
            {
                if (where != string.Empty) where += " AND ";

                // days counts back from today and includes today: ThisWeek's 6 covers seven days,
                // a 30-day month gives 29, and ThisYear gives 365. A Period value not listed
                // leaves days at 0, which matches only today.
                int days = 0;
                switch (searchParams.Period)
                {
                    case SearchPeriod.ThisWeek: days = 6; break;
                    case SearchPeriod.ThisMonth: days = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month) - 1; break;
                    case SearchPeriod.ThisYear: days = 365; break;
                }

                DateTime end = DateTime.Now;
                DateTime start = end.AddDays(-days);
                where += "date(start_date_time) <= date('" + end.ToString("yyyy-MM-dd") + "')";
                where += "AND date(start_date_time) >= date('" + start.ToString("yyyy-MM-dd") + "')";
            }

            if (where != string.Empty)
            {
                sql.AppendLine("WHERE " + where + " ");
            }
            sql.AppendLine("ORDER BY patient_name");

            // GetTable binds args in list order, which matches the order in which the markers were
            // added.
            return new MWLList(GetTable("MWL", sql.ToString(), args));
        }

        /// <summary>
        /// Uses the same filter scheme as GetMWLList against the study view. The date range applies
        /// to StudyDate, there is no Period fallback, and a birth date filter matches one exact
        /// day.
        /// </summary>
        public override StudiesList GetStudiesList(StudySearchParemeters searchParams)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT * FROM CFIND_STUDY_VIEW");

            // Add Where clauses (sqlLite does not support right join)  
            string where = string.Empty;
            List<object> args = new List<object>();
            if (searchParams.AccessionNumber != string.Empty)
            {
                where = "(accession_number LIKE ?)";
                args.Add("%" + searchParams.AccessionNumber + "%");
            }
            if (searchParams.PatientName != string.Empty)
            {
                if (where != string.Empty) { where += " AND "; }
                where += "(PatientName LIKE ?)";
                args.Add("%" + searchParams.PatientName + "%");
            }
            if (searchParams.PatientId != string.Empty)
            {
                if (where != string.Empty) { where += " AND "; }
                where += "(PatientID LIKE ?)";
                args.Add("%" + searchParams.PatientId + "%");
            }
            if (searchParams.IsPatientBirthDate)
            {
                if (where != string.Empty) { where += " AND "; }
                where += "(date(PatientBirthDate) = date('" + searchParams.PatientBirthDate.ToString("yyyy-MM-dd") + "'))";
            }
            if (searchParams.PatientSex != string.Empty)
            {
                if (where != string.Empty) { where += " AND "; }
                where += "(PatientSex = ?)";
                args.Add(searchParams.PatientSex);
            }
            if (searchParams.Modality != string.Empty)
            {
                if (where != string.Empty) { where += " AND "; }
                where += "(ModalitiesInStudy LIKE ?)";
                args.Add("%" + searchParams.Modality + "%");
            }
            // start and end dates filtering:
            if ((searchParams.IsFromDate) || (searchParams.IsToDate))
            {
                if (searchParams.IsFromDate)
                {
                    if (where != string.Empty)
                    { where += " AND "; }
                    where += "(date(StudyDate) >= date('" + searchParams.FromDate.ToString("yyyy-MM-dd") + "'))";
                }

                if (searchParams.IsToDate)
                {
                    if (where != string.Empty)
                    { where += " AND "; }
                    where += "(date(StudyDate) <= date('" + searchParams.ToDate.ToString("yyyy-MM-dd") + "'))";
                }


            }

            if (where != string.Empty)
            {
                sql.AppendLine("WHERE " + where + " ");
            }
            sql.AppendLine("ORDER BY PatientName");

            return new StudiesList(GetTable("Studies", sql.ToString(), args));
        }

        /// <summary>
        /// Builds two WHERE clauses in parallel because the file view and N_PATIENT name the same
        /// fields differently. For Origin.All the two SELECTs are joined with UNION, and the view's
        /// values go into parameters before N_PATIENT's to match marker order, so a name plus an ID
        /// binds four values.
        /// </summary>
        public override PatientsList GetPatientsList(PatientSearchParemeters searchParams)
        {
            // Add Where clauses (sqlLite does not support right join)  
            string where = string.Empty;
            string where_N = string.Empty;
            List<object> args = new List<object>();
            List<object> args_N = new List<object>();
            if (searchParams.PatientName != string.Empty)
            {
                where += "(PatientName LIKE ?)";
                where_N += "(patient_name LIKE ?)";
                args.Add("%" + searchParams.PatientName + "%");
                args_N.Add("%" + searchParams.PatientName + "%");
            }
            if (searchParams.PatientId != string.Empty)
            {
                // Both clauses gain AND together, so testing where alone is enough to keep them in
                // step.
                if (where != string.Empty) { where += " AND "; where_N += " AND "; }
                where += "(PatientID LIKE ?)";
                where_N += "(patient_id LIKE ?)";
                args.Add("%" + searchParams.PatientId + "%");
                args_N.Add("%" + searchParams.PatientId + "%");
            }

            StringBuilder sql = new StringBuilder();
            List<object> parameters = new List<object>();

            if ((searchParams.PatientOrigin == Origin.All) || (searchParams.PatientOrigin == Origin.DICOM_FILES))
            {
                // Rows from the view get PatId -1 and origin DICOM_FILES, so they can be told
                // apart from N_PATIENT rows, which carry their real id.
                sql.AppendLine("SELECT *, -1 as PatId, 'DICOM_FILES' as PatientOrigin FROM CFIND_PATIENT_VIEW ");
                if (where != string.Empty)
                {
                    sql.AppendLine("WHERE " + where + " ");
                    parameters.AddRange(args);
                }
            }
            if ((searchParams.PatientOrigin == Origin.All) || (searchParams.PatientOrigin == Origin.N_PATIENT))
            {
                if (searchParams.PatientOrigin == Origin.All) sql.AppendLine("Union");
                // UNION matches columns by position, so this list must match the view's column
                // count and order; the birth date is formatted as YYYYMMDD text.
                sql.AppendLine(" Select patient_name as PatientName, patient_id as PatientID, sex as PatientSex, date_format(`birth_date`,'%Y%m%d') AS `PatientBirthDate`, id as PatId, 'N_PATIENT' as PatientOrigin From N_PATIENT");
                if (where_N != string.Empty)
                {
                    sql.AppendLine("WHERE " + where_N + " ");
                    parameters.AddRange(args_N);
                }
            }


            // With UNION, this ORDER BY sorts the combined result.
            sql.AppendLine("ORDER BY PatientName,PatientOrigin");

            // The second argument is true only when both origins are merged.
            return new PatientsList(GetTable("Patients", sql.ToString(), parameters), searchParams.PatientOrigin == Origin.All);
        }

        public override DataRow GetPatientById(int PatId)
        {
            // Returns null when no patient has that id or when the query fails.
            return (GetOneDataRow("N_PATIENT", "id", PatId.ToString()));
        }

        /// <summary>
        /// Unlike the worklist insert, this writes ssn, runs without a transaction and does not
        /// read back the new key.
        /// </summary>
        public override bool InsertNewPatient(PatientEntry newEntry, AdditionalPatientData addData,ref string ErrMess)
        {
            bool result = true;
            ErrMess = string.Empty;
            OdbcCommand cmd = new OdbcCommand();
            cmd.Connection = _connection;
            try
            {
                // Insert into the DB :
                StringBuilder sql = new StringBuilder();


                sql.AppendLine("INSERT INTO N_PATIENT");
                sql.AppendLine("(patient_name,patient_id,phone_number,address,birth_date,sex,ssn");
                if (newEntry.PatientWeight != -1d)
                    sql.AppendLine(",patient_weight");
                if (newEntry.PatientHeight != -1d)
                    sql.AppendLine(",patient_height");
                sql.AppendLine(") VALUES ");
                sql.AppendLine("(?,?,?,?," + BuildDateToSQL(newEntry.PatientBirthDateDT) + ",?,?");
                AddParam(cmd, newEntry.PatientName.Replace("'", "`"));
                AddParam(cmd, newEntry.PatientID.Replace("'", "`"));
                AddParam(cmd, addData.PhoneNo.Replace("'", "`"));
                AddParam(cmd, addData.Address.Replace("'", "`"));
                AddParam(cmd, newEntry.PatientSex);
                // An empty SSN becomes DBNull so the column stores NULL; the null check in
                // AddParam only handles C# null, not empty strings.
                AddParam(cmd, addData.SSN == "" ? (object)DBNull.Value : addData.SSN);
                if (newEntry.PatientWeight != -1d)
                    sql.AppendLine("," + newEntry.PatientWeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (newEntry.PatientHeight != -1d)
                    sql.AppendLine("," + newEntry.PatientHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                sql.AppendLine(") ");
                execute_non_query(sql.ToString(), ref  cmd);
            }
            catch (Exception ex)
            {
                ErrMess = ex.Message;
                result = false;
            }
            cmd.Dispose();
            return (result);
        }

        public override bool UpdatePatient(PatientEntry updateEntry, AdditionalPatientData addData, ref string ErrMess)
        {
            bool result = true;
            ErrMess = string.Empty;
            OdbcCommand cmd = new OdbcCommand();
            cmd.Connection = _connection;

            try
            {
                #region Updates
                StringBuilder sql = new StringBuilder();
                sql.AppendLine("UPDATE N_PATIENT SET ");
                sql.AppendLine("patient_id=?, ");
                AddParam(cmd, updateEntry.PatientID.Replace("'", "`"));
                sql.AppendLine("patient_name=?, ");
                AddParam(cmd, updateEntry.PatientName.Replace("'", "`"));
                sql.AppendLine("phone_number=?, ");
                AddParam(cmd, addData.PhoneNo.Replace("'", "`"));
                sql.AppendLine("address=?, ");
                AddParam(cmd, addData.Address.Replace("'", "`"));
                sql.AppendLine("birth_date=" + BuildDateToSQL(updateEntry.PatientBirthDateDT) + ", ");
                sql.AppendLine("sex=?, ");
                AddParam(cmd, updateEntry.PatientSex);
                // No comma follows ssn because the optional weight and height lines start with
                // their own comma.
                sql.AppendLine("ssn=?");
                AddParam(cmd, addData.SSN == "" ? (object)DBNull.Value : addData.SSN);
                if (updateEntry.PatientWeight != -1d)
                    sql.AppendLine(",patient_weight=" + updateEntry.PatientWeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (updateEntry.PatientHeight != -1d)
                    sql.AppendLine(",patient_height=" + updateEntry.PatientHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                sql.AppendLine("WHERE id=?; ");
                // PatId is bound as text.
                AddParam(cmd, updateEntry.PatId.ToString());

                execute_non_query(sql.ToString(), ref cmd);
                #endregion
            }
            catch (Exception E)
            {
                ErrMess = E.ToString();
                result = false;
            }
            cmd.Dispose();
            return (result);
        }

        //helpers
        private DataTable GetTable(string tablename, string sql, List<object> parameters = null)
        {
            // Creates an adapter on the shared connection, binds the values in list order and
            // names the table. The select command is disposed right after Fill.
            DataTable tbl = new DataTable();
            OdbcDataAdapter myAdapter = new OdbcDataAdapter(sql, _connection);
            if (parameters != null)
            {
                foreach (object value in parameters)
                    AddParam(myAdapter.SelectCommand, value);
            }
            myAdapter.Fill(tbl);
            myAdapter.SelectCommand.Dispose();
            tbl.TableName = tablename;
            return tbl;
        }

        private DataRow GetOneDataRow(string TblName, string WhereField, string WhereValue)
        {
            string sql;
            DataTable result;

            try
            {
                // Table and field names are pasted into the text and only the value is bound. When
                // several rows match, only the first is returned.
                sql = "select * from " + TblName + " where " + WhereField + "=?";
                result = GetTable(TblName, sql, new List<object> { WhereValue });
                if ((result != null) && (result.Rows.Count > 0))
                    return result.Rows[0];
                else
                    return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        ~MWL_MY_ODBC_DAL()
        {
            try
            {
                // Runs when the object is collected. An OdbcException on close is shown in a
                // message box.
                _connection.Close();
            }
            catch (OdbcException E)
            {
                MessageBox.Show(E.Message);
            }
        }
    }
}
