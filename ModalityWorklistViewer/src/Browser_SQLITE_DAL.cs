/*
 * Gives the worklist viewer its data access on one SQLite connection. All SQL is built as text,
 * with values placed inline. A worklist entry is stored as a chain of rows in N_PATIENT,
 * SERVICE_REQUEST, REQUESTED_PROCEDURE and SCHED_PROC_STEP, each row pointing to the one before it
 * by row id. Inserts walk that chain from the patient down; deletes walk it back up and drop the
 * patient only when no service request still refers to it. Searches read views through an
 * AND-joined WHERE clause built from the non-empty search fields, and GetTable turns each result
 * into a DataTable that is wrapped in a list object.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;

namespace ModalityWorklistViewer
{
    /// <summary>
    /// Browser_DAL for SQLite: one instance owns one connection for its lifetime, opened in the
    /// constructor and closed only in the finalizer.
    /// </summary>
    public class Browser_SQLITE_DAL : Browser_DAL
    {
        /// <summary>
        /// Keeps the whole connection string as given, every key included; it is passed unchanged
        /// to SQLiteConnection, and only the path is split out of it for the existence check.
        /// </summary>
        private string _ConnStr;
        /// <summary>
        /// The one connection that every command, transaction and data adapter in this class runs
        /// on. After a failed constructor it is either null or created but not open.
        /// </summary>
        private SQLiteConnection db;
       
        //------------------------------------------------------------------
        // 'connectionString' holds the db path as its first value.
        // We have to extract only the db path, [1] element at split data
        //------------------------------------------------------------------
        public Browser_SQLITE_DAL(String connectionString)
        {
            this._ConnStr = connectionString;
            //--- Split element [1] will give us the db full filename
            Char[] Delimiters = new Char[] { '=', ';' };
            
            try
            {
                // Set false before anything can throw, so any failure leaves it false; it becomes
                // true only after Open returns.
                ConnectionValid = false;
                // Element [1] is the text between the first '=' and the next '=' or ';', so "Data
                // Source=C:\mwl.db;Version=3" gives "C:\mwl.db". A string with no delimiter throws,
                // and is reported as any other bad connection string.
                string db_path = connectionString.Split(Delimiters)[1];
                // By default, SQLite would create a new empty database file at a path that doesn't
                // exist when opening it, instead of failing; this check turns that case into an
                // error.
                if (!System.IO.File.Exists(db_path))
                {
                    // Thrown as a SQLiteException so that it reaches the same catch and message
                    // box as the other open errors.
                    throw new SQLiteException("missing database");
                }
                db = new SQLiteConnection(this._ConnStr);
                db.Open();
                ConnectionValid = true;
            }
            catch (Exception e)
            {
                // Errors are shown and not rethrown, so construction always finishes; callers can
                // tell a failed connection only by ConnectionValid being false.
                MessageBox.Show("Exception: " + e.Message + "\n");
            }
        }

        /// <summary>
        /// Makes any value fit inside a SQL '...' literal by doubling single quotes: O'Brien
        /// becomes O''Brien, which SQLite stores as O'Brien. A null value becomes an empty string.
        /// Many text fields elsewhere use Replace("'", "`") instead, which stores O`Brien.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Runs the whole SQL text on db, which may hold several statements separated by ';'. On
        /// error it sets Res to false and ErrMess to the message. It never sets Res back to true,
        /// so one failed call keeps the caller's result false across all later calls. Each later
        /// failure overwrites ErrMess, so only the last message is kept.
        /// </summary>
        private void execute_non_query(String sql, ref Boolean Res, ref string ErrMess)
        {
            try
            {
                SQLiteCommand Cmd = new SQLiteCommand(sql, db);
                Cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                ErrMess = e.Message;
                Res = false;
            }
        }

        /// <summary>
        /// Returns at once; the SQL text passed in is not run on SQLite.
        /// </summary>
        public override void UpdateDBWithNewObjects(string SQLText)
        {
            return;
        }

        /// <summary>
        /// Adds one worklist entry as a chain of rows, patient, service request, requested
        /// procedure, scheduled step, each linked to the previous one by its row id. When
        /// IsDuplicate is set, no patient is inserted and newEntry.PatId is used as the existing
        /// patient. The statements run one by one in one transaction; a failed step does not stop
        /// the ones after it, but then none of the rows is kept.
        /// </summary>
        public override Boolean InsertNewMWLRows(MWLEntry newEntry, Boolean IsDuplicate, ref string ErrMess)
        {
            // Starts true; only execute_non_query or the catch below can turn it false.
            Boolean Res = true;
            ErrMess = string.Empty;
            // Filled only when a new patient row is inserted; for a duplicate, newEntry.PatId is
            // used instead.
            String PatId = "";
            SQLiteTransaction Tr = null;
            try
            {
                // Commands created on db while this transaction is open run inside it, so nothing
                // is kept until Commit.
                Tr = db.BeginTransaction();
                StringBuilder SbQuery = new StringBuilder();

                if (!IsDuplicate)
                {
                    SbQuery.AppendLine("INSERT INTO N_PATIENT");
                    SbQuery.AppendLine("(patient_name,patient_id,phone_number,address,birth_date,sex");
                    // A weight or height of -1 means the value was not given. Both the column name
                    // here and its value at the matching check below are left out, so the column
                    // gets its default. These two pairs of checks must agree, or the column and
                    // value counts would differ.
                    if (newEntry.PatientWeight != -1)
                        SbQuery.AppendLine(",patient_weight");
                    if (newEntry.PatientHeight != -1)
                        SbQuery.AppendLine(",patient_height");
                    SbQuery.AppendLine(") VALUES ");

                    SbQuery.AppendLine("('" + newEntry.PatientName.Replace("'", "`") + "'," +
                                                "'" + newEntry.PatientId.Replace("'", "`") + "'," +
                                                "'" + newEntry.PhoneNo.Replace("'", "`") + "'," +
                                                "'" + newEntry.Address.Replace("'", "`") + "'," +
                                                "'" + this.BuildDateToSQL(newEntry.PatientBirthDateDT) + "'," +
                                                "'" + SqlText(newEntry.PatientSex) + "'");
                    if (newEntry.PatientWeight != -1)
                        SbQuery.AppendLine("," + newEntry.PatientWeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    if (newEntry.PatientHeight != -1)
                        SbQuery.AppendLine("," + newEntry.PatientHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    SbQuery.AppendLine("); ");
                    execute_non_query(SbQuery.ToString(), ref Res, ref ErrMess);

                    SbQuery.Clear();
                    // Must be read right after the patient insert, before anything else is
                    // inserted on db, because each insert replaces LastInsertRowId.
                    PatId = db.LastInsertRowId.ToString();
                    // A blank patient id is replaced by the new row's own id, so row 57 gets
                    // patient_id 57. SbQuery is not cleared after this, so the UPDATE runs in the
                    // same command as the SERVICE_REQUEST insert below. Because the insert comes
                    // last in that command, LastInsertRowId still gives the service request's id.
                    if (newEntry.PatientId.Trim() == "")
                    {
                        SbQuery.AppendLine("UPDATE N_PATIENT SET patient_id = " + PatId + " WHERE id=" + PatId + ";");
                    }
                }

                // For a duplicate, SbQuery is empty here, so the service request insert is the
                // only statement in this command.
                SbQuery.AppendLine("INSERT INTO SERVICE_REQUEST ");
                SbQuery.AppendLine("(accession_number,referring_physicians_names,requesting_physician,requesting_service,patient_internal_id) VALUES ");
                // patient_internal_id is stored as quoted text of the patient row id.
                // DeleteMWLEntry matches it in the same quoted form.
                SbQuery.AppendLine("('" + SqlText(newEntry.AccessionNumber) + "'," +
                                            "'" + newEntry.ReferringPhysician.Replace("'", "`") + "'," +
                                            "'" + newEntry.RequestingPhysician.Replace("'", "`") + "'," +
                                            "'" + newEntry.RequestingService.Replace("'", "`") + "'," +
                                            "'" + SqlText(IsDuplicate ? newEntry.PatId : PatId) + "') ");
                execute_non_query(SbQuery.ToString(), ref Res, ref ErrMess);

                SbQuery.Clear();
                // The row id of the service request just inserted; it is used unquoted as
                // service_request_id.
                String ServReqId = db.LastInsertRowId.ToString();
                SbQuery.AppendLine("INSERT INTO REQUESTED_PROCEDURE ");
                SbQuery.AppendLine("(study_instance_uid,req_proc_desc,service_request_id) VALUES ");
                SbQuery.AppendLine("('" + SqlText(newEntry.StudyInstanceUid) + "'," +
                                            "'" + newEntry.ReqProcDesc.Replace("'", "`") + "'," +
                                                    ServReqId + ") ");
                execute_non_query(SbQuery.ToString(), ref Res, ref ErrMess);

                SbQuery.Clear();
                // The requested procedure's own row id. The UPDATE below copies it into
                // req_proc_id, so row 12 gets req_proc_id 12. An UPDATE does not change
                // LastInsertRowId, so sharing the command with the step insert still leaves the
                // step's id for the next read.
                String ReqProcId = db.LastInsertRowId.ToString();
                SbQuery.AppendLine("UPDATE REQUESTED_PROCEDURE SET req_proc_id = " + ReqProcId + " WHERE id=" + ReqProcId + ";");
                SbQuery.AppendLine("INSERT INTO SCHED_PROC_STEP ");
                SbQuery.AppendLine("(modality,scheduled_station_ae_title,start_date_time,end_date_time,perf_phys_name,sched_proc_step_desc,req_proc_id) VALUES ");
                SbQuery.AppendLine("('" + SqlText(newEntry.Modality) + "'," +
                                            "'" + SqlText(newEntry.ScheduledStationAETitle) + "'," +
                                            "'" + this.BuildDateToSQL(newEntry.StartDateDT) + "',null, ");
                SbQuery.AppendLine("'" + newEntry.PerformingPhysician.Replace("'", "`") + "'," +
                                            "'" + newEntry.StepDescription.Replace("'", "`") + "'," +
                                            ReqProcId + ");");
                execute_non_query(SbQuery.ToString(), ref Res, ref ErrMess);

                SbQuery.Clear();
                String SchedStepId = db.LastInsertRowId.ToString();
                // Same pattern as for the requested procedure: sched_proc_step_id is set to the
                // step row's own id.
                SbQuery.AppendLine("UPDATE SCHED_PROC_STEP SET sched_proc_step_id = " + SchedStepId + " WHERE id=" + SchedStepId + ";");
                execute_non_query(SbQuery.ToString(), ref Res, ref ErrMess);
                // Commits only when every step succeeded. Otherwise the transaction is left open
                // and is rolled back when it is disposed below.
                if (Res)
                    Tr.Commit();
            }
            catch (Exception e)
            {
                // Catches errors raised outside execute_non_query, such as BeginTransaction
                // failing or a null text field making Replace throw.
                ErrMess = e.Message;
                Res = false;
            }
            // Rolls back an entry that was not committed: after a failed step the later rows would
            // link to a stale row id.
            if (Tr != null)
                Tr.Dispose();
            return Res;
        }
        
        /// <summary>
        /// Writes all four rows of an entry in one command text, each row found by its own id in
        /// updateEntry (PatId, ServReqId, ReqProcId, ShedStepId). No transaction is opened, so
        /// statements that ran before a failing one stay applied. req_proc_id and
        /// sched_proc_step_id are overwritten with RequiredProcedureId and StepId.
        /// </summary>
        public override Boolean UpdateNewMWLRows(MWLEntry updateEntry, ref string ErrMess)
        {
            Boolean Res = true;
            ErrMess = string.Empty;
            try
            {
                StringBuilder SbQuery = new StringBuilder();
                    
                SbQuery.AppendLine("UPDATE N_PATIENT SET ");
                SbQuery.AppendLine("patient_id='" + updateEntry.PatientId.Replace("'", "`") + "', ");
                SbQuery.AppendLine("patient_name='" + updateEntry.PatientName.Replace("'", "`") + "', ");
                SbQuery.AppendLine("phone_number='" + updateEntry.PhoneNo.Replace("'", "`") + "', ");
                SbQuery.AppendLine("address='" + updateEntry.Address.Replace("'", "`") + "', ");
                SbQuery.AppendLine("birth_date='" + this.BuildDateToSQL(updateEntry.PatientBirthDateDT) + "', ");
                // This is the last fixed assignment and has no trailing comma. The optional weight
                // and height lines begin with a comma, so the SET list stays valid with or without
                // them.
                SbQuery.AppendLine("sex='" + SqlText(updateEntry.PatientSex) + "' ");
                if (updateEntry.PatientWeight != -1)
                    SbQuery.AppendLine(",patient_weight=" + updateEntry.PatientWeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (updateEntry.PatientHeight != -1)
                    SbQuery.AppendLine(",patient_height=" + updateEntry.PatientHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                // AppendLine ends every piece with a line break, and SQL reads that as whitespace,
                // so WHERE needs no leading space.
                SbQuery.AppendLine("WHERE id='" + SqlText(updateEntry.PatId) + "'; ");
                
                SbQuery.AppendLine("UPDATE SERVICE_REQUEST SET ");
                SbQuery.AppendLine("accession_number='" + SqlText(updateEntry.AccessionNumber) + "', ");
                SbQuery.AppendLine("referring_physicians_names='" + updateEntry.ReferringPhysician.Replace("'", "`") + "', ");
                SbQuery.AppendLine("requesting_physician='" + updateEntry.RequestingPhysician.Replace("'", "`") + "', ");
                SbQuery.AppendLine("requesting_service='" + updateEntry.RequestingService.Replace("'", "`") + "' ");
                SbQuery.AppendLine("WHERE id='" + SqlText(updateEntry.ServReqId) + "'; ");
                
                SbQuery.AppendLine("UPDATE REQUESTED_PROCEDURE SET ");
                SbQuery.AppendLine("study_instance_uid='" + SqlText(updateEntry.StudyInstanceUid) + "', ");
                SbQuery.AppendLine("req_proc_id='" + SqlText(updateEntry.RequiredProcedureId) + "', ");
                SbQuery.AppendLine("req_proc_desc='" + updateEntry.ReqProcDesc.Replace("'", "`") + "' ");
                SbQuery.AppendLine("WHERE id='" + SqlText(updateEntry.ReqProcId) + "'; ");
                
                SbQuery.AppendLine("UPDATE SCHED_PROC_STEP SET ");
                SbQuery.AppendLine("modality='" + SqlText(updateEntry.Modality) + "', ");
                SbQuery.AppendLine("scheduled_station_ae_title='" + SqlText(updateEntry.ScheduledStationAETitle) + "', ");
                SbQuery.AppendLine("start_date_time='" + this.BuildDateToSQL(updateEntry.StartDateDT) + "', ");
                SbQuery.AppendLine("perf_phys_name='" + updateEntry.PerformingPhysician.Replace("'", "`") + "', ");
                SbQuery.AppendLine("sched_proc_step_desc='" + updateEntry.StepDescription.Replace("'", "`") + "', ");
                SbQuery.AppendLine("sched_proc_step_id='" + SqlText(updateEntry.StepId) + "' ");
                SbQuery.AppendLine("WHERE id='" + SqlText(updateEntry.ShedStepId) + "'; ");

                execute_non_query(SbQuery.ToString(), ref Res, ref ErrMess);
            }
            catch (Exception e)
            {
                ErrMess = e.Message;
                Res = false;
            }
            return Res;
        }

        /// <summary>
        /// Deletes an entry from the child rows up: scheduled step, requested procedure, service
        /// request, and then the patient if nothing refers to it. Each delete is its own command
        /// with no transaction. A failed delete doesn't stop the later ones, but it leaves the
        /// result false.
        /// </summary>
        public override Boolean DeleteMWLEntry(MWLEntry updateEntry, ref string ErrMess)
        {
            Boolean Res = true;
            ErrMess = string.Empty;
            try
            {
                StringBuilder SbQuery = new StringBuilder();

                SbQuery.AppendLine("DELETE FROM SCHED_PROC_STEP ");
                SbQuery.AppendLine("WHERE id='" + SqlText(updateEntry.ShedStepId) + "' ");
                execute_non_query(SbQuery.ToString(), ref Res, ref ErrMess);

                SbQuery.Clear();
                SbQuery.AppendLine("DELETE FROM REQUESTED_PROCEDURE ");
                SbQuery.AppendLine("WHERE id='" + SqlText(updateEntry.ReqProcId) + "' ");
                execute_non_query(SbQuery.ToString(), ref Res, ref ErrMess);

                SbQuery.Clear();
                SbQuery.AppendLine("DELETE FROM SERVICE_REQUEST ");
                SbQuery.AppendLine("WHERE id='" + SqlText(updateEntry.ServReqId) + "' ");
                execute_non_query(SbQuery.ToString(), ref Res, ref ErrMess);

                SbQuery.Clear();
                // Runs after the service request delete, so this entry's own request is no longer
                // counted. Example: a patient with two entries still has 1 request after one is
                // deleted, so the patient row is kept. Errors from GetTable are not caught by
                // execute_non_query and go to the catch below.
                int Count = GetTable("SERVICE_REQUEST", "select * from SERVICE_REQUEST where patient_internal_id='" + SqlText(updateEntry.PatId) + "'").Rows.Count;
                if (Count == 0)
                {
                    SbQuery.AppendLine("DELETE FROM N_PATIENT ");
                    SbQuery.AppendLine("WHERE id='" + SqlText(updateEntry.PatId) + "' ");
                    execute_non_query(SbQuery.ToString(), ref Res, ref ErrMess);
                }

            }
            catch (Exception e)
            {
                ErrMess = e.Message;
                Res = false;
            }
            return Res;
        }

        /// <summary>
        /// Writes a four-digit year, then month, day and 24-hour time (2:07:09 PM becomes
        /// 14:07:09). SQLite's date() and strftime() read this layout, and the search filters and
        /// GetPatientsList depend on them.
        /// </summary>
        protected override string BuildDateToSQL(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd HH:mm:ss");
        }

        //************************************************************************
        public override List<string> GetProcedureDescriptions()
        {
            // ReqProcCode is selected but not read; only the description text is added to the
            // list.
            string sql = "SELECT ReqProcCode,RequestedProcedureDescription FROM REQUESTED_PROCEDURE_CODES ORDER BY RequestedProcedureDescription asc";
            List<string> Res = new List<string>();
            // The list always starts with an empty string. Errors are swallowed below, so after a
            // failed query the list holds only that empty string.
            Res.Add("");
            try
            {
                SQLiteCommand Cmd = new SQLiteCommand(sql, db);
                SQLiteDataReader Reader = Cmd.ExecuteReader();
                while (Reader.Read())
                {
                    Res.Add(Reader["RequestedProcedureDescription"].ToString());
                }
                Reader.Close();

            }
            catch (Exception)
            {
            }
            return Res;
        }

        //**********************************************************************
        public override MWLList GetMWLList(MWLSearchParemeters searchParams)
        {
            StringBuilder SbQuery = new StringBuilder();

            SbQuery.AppendLine("SELECT patId, patient_id, patient_name, birth_date, sex, patient_weight, patient_height, phone_number, address, reqProcId, study_instance_uid, ");
            SbQuery.AppendLine("req_proc_desc, RPID, servReqId, accession_number, referring_physicians_names, requesting_physician, requesting_service,");
            SbQuery.AppendLine("shedStepId, modality, scheduled_station_ae_title, start_date_time, perf_phys_name, sched_proc_step_desc, sched_proc_step_id,");
            SbQuery.AppendLine("pps_start_datetime, pps_end_datetime, performed_station_ae_title, pps_status, pps_desc");
            SbQuery.AppendLine("FROM WORKLIST_VIEW");
            // Each condition is added with " AND " in front only when Filter already holds
            // something, so the clause never starts or ends with AND.
            String Filter = String.Empty;
            if (searchParams.InternalId != String.Empty)
            {
                if (Filter != String.Empty) Filter += " AND ";
                // This is the first condition, so Filter is always empty here and '=' gives the
                // same result as '+='. The internal id is an exact match; the text fields below
                // match any substring through LIKE '%...%'.
                Filter = "(patId = '" + SqlText(searchParams.InternalId) + "')";
            }
            if (searchParams.AccessionNumber != String.Empty)
            {
                if (Filter != String.Empty) Filter += " AND ";
                Filter += "(accession_number LIKE '%" + SqlText(searchParams.AccessionNumber) + "%')";
            }
            if (searchParams.PatientName != String.Empty)
            {
                if (Filter != String.Empty) Filter += " AND ";
                Filter += "(patient_name LIKE '%" + SqlText(searchParams.PatientName) + "%')";
            }
            if (searchParams.PatientId != String.Empty)
            {
                if (Filter != String.Empty) Filter += " AND ";
                Filter += "(patient_id LIKE '%" + SqlText(searchParams.PatientId) + "%')";
            }
            if (searchParams.ScheduledStationAETitle != String.Empty)
            {
                if (Filter != String.Empty) Filter += " AND ";
                Filter += "(scheduled_station_ae_title LIKE '%" + SqlText(searchParams.ScheduledStationAETitle) + "%')";
            }
            if (searchParams.RequestedProcedureDescription != String.Empty)
            {
                if (Filter != String.Empty) Filter += " AND ";
                Filter += "(req_proc_desc LIKE '%" + SqlText(searchParams.RequestedProcedureDescription) + "%')";
            }
            if (searchParams.Modality != String.Empty)
            {
                if (Filter != String.Empty) Filter += " AND ";
                // Modality must match exactly, unlike the substring matches above.
                Filter += "(modality = '" + SqlText(searchParams.Modality) + "')";
            }
            // Empty or "EVERYTHING" adds no condition. "AWAITING" matches rows whose pps_status is
            // NULL, and any other value must equal pps_status exactly.
            if (searchParams.status != String.Empty && searchParams.status != "EVERYTHING")
            {
                if (Filter != String.Empty) Filter += " AND ";
                if (searchParams.status == "AWAITING")
                    Filter += "(pps_status IS NULL)";
                else
                    Filter += "(pps_status = '" + SqlText(searchParams.status) + "')";
            }

            //-- Set Dates Parameters ------------------------------
            if (searchParams.IsFromDate || searchParams.IsToDate)
            {
                //-- Regular
                if (searchParams.IsFromDate)
                {
                    // Explicit from and to dates take precedence: Period is used only when neither
                    // date flag is set. date() compares only the day, so the to-date includes all
                    // of that day.
                    if (Filter != String.Empty) Filter += " AND ";
                    Filter += "date(start_date_time) >= date('" + searchParams.FromDate.ToString("yyyy-MM-dd") + "')";
                }
                if (searchParams.IsToDate)
                {
                    if (Filter != String.Empty) Filter += " AND ";
                    Filter += "date(start_date_time) <= date('" + searchParams.ToDate.ToString("yyyy-MM-dd") + "')";
                }
                                
            }
            else if (searchParams.Period != SearchPeriod.None)
            {
                if (Filter != String.Empty) Filter += " AND ";
                // The window ends today and reaches back DaysCount days, both ends included.
                // ThisWeek gives 6, so 7 days with today. ThisMonth gives the current month's
                // length minus 1, so a 30-day month gives 29 and a 30-day window. ThisYear gives
                // 365. Any other period keeps 0, which means today only.
                int DaysCount = 0;
                switch (searchParams.Period)
                {
                    case SearchPeriod.ThisWeek: DaysCount = 6; break;
                    case SearchPeriod.ThisMonth: DaysCount = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month)-1; break;
                    case SearchPeriod.ThisYear: DaysCount = 365; break;
                }
                DateTime ToDate = DateTime.Now;
                DateTime FromDate = ToDate.AddDays(-DaysCount);
                Filter += "date(start_date_time) <= date('" + ToDate.ToString("yyyy-MM-dd") + "')";
                // This text has no space before AND, but the previous piece ends with ')', so
                // ")AND date(" is still valid SQL.
                Filter += "AND date(start_date_time) >= date('" + FromDate.ToString("yyyy-MM-dd") + "')";

            }
            // WHERE is added only when at least one condition was built.
            if (Filter != String.Empty)
                SbQuery.AppendLine("WHERE " + Filter + " ");

            SbQuery.AppendLine("ORDER BY patient_name");

            // The rows are loaded into a DataTable named "MWL" and wrapped in an MWLList.
            return new MWLList(GetTable("MWL", SbQuery.ToString()));
        }

        //**********************************************************************
        // Build the Studies list - based on the search criteria
        //**********************************************************************
        public override StudiesList GetStudiesList(StudySearchParemeters searchParams)
        {
            // Same way of building the filter as GetMWLList, over CFIND_STUDY_VIEW, with optional
            // from and to dates but no Period.
            StringBuilder SbQuery = new StringBuilder();

            SbQuery.AppendLine("SELECT * FROM CFIND_STUDY_VIEW");
            String Filter = String.Empty;
            if (searchParams.AccessionNumber != String.Empty)
            {
                // The first possible condition, so it is assigned without a leading AND.
                Filter = "(accession_number LIKE '%" + SqlText(searchParams.AccessionNumber) + "%')";
            }
            if (searchParams.PatientName != String.Empty)
            {
                if (Filter != String.Empty) Filter += " AND ";
                Filter += "(PatientName LIKE '%" + SqlText(searchParams.PatientName) + "%')";
            }
            if (searchParams.PatientId != String.Empty)
            {
                if (Filter != String.Empty) Filter += " AND ";
                Filter += "(PatientID LIKE '%" + SqlText(searchParams.PatientId) + "%')";
            }
            if (searchParams.IsPatientBirthDate)
            {
                if (Filter != String.Empty) Filter += " AND ";
                // Matches the birth date by day only, through date() on both sides.
                Filter += "(date(PatientBirthDate) = date('" + searchParams.PatientBirthDate.ToString("yyyy-MM-dd") + "'))";
            }
            if (searchParams.PatientSex != String.Empty)
            {
                if (Filter != String.Empty) Filter += " AND ";
                Filter += "(PatientSex = '" + SqlText(searchParams.PatientSex) + "')";
            }
            if (searchParams.Modality != String.Empty)
            {
                if (Filter != String.Empty) Filter += " AND ";
                // A substring match on ModalitiesInStudy, so "CT" matches any value that contains
                // CT anywhere in it.
                Filter += "(ModalitiesInStudy LIKE '%" + SqlText(searchParams.Modality) + "%')";
            }

            //-- Set Dates Parameters ------------------------------
            if (searchParams.IsFromDate || searchParams.IsToDate)
            {
                //-- Regular
                if (searchParams.IsFromDate)
                {
                    if (Filter != String.Empty) Filter += " AND ";
                    Filter += "(date(StudyDate) >= date('" + searchParams.FromDate.ToString("yyyy-MM-dd") + "'))";
                }
                if (searchParams.IsToDate)
                {
                    if (Filter != String.Empty) Filter += " AND ";
                    Filter += "(date(StudyDate) <= date('" + searchParams.ToDate.ToString("yyyy-MM-dd") + "'))";
                }

            }
            
            if (Filter != String.Empty)
                SbQuery.AppendLine("WHERE " + Filter + " ");

            SbQuery.AppendLine("ORDER BY PatientName");

            return new StudiesList(GetTable("Studies", SbQuery.ToString()));
        }

        /// <summary>
        /// Can read patients from CFIND_PATIENT_VIEW, from N_PATIENT, or from both joined by UNION
        /// ALL. PatientOrigin decides which, and each row is tagged with its source.
        /// </summary>
        public override PatientsList GetPatientsList(PatientSearchParemeters searchParams)
        {
            StringBuilder SbQuery = new StringBuilder();

            // The two filters hold the same conditions, written with each source's column names.
            String DicomFilter = String.Empty;
            String NPatientFilter = String.Empty;
            if (searchParams.PatientName != String.Empty)
            {
                DicomFilter += "(PatientName LIKE '%" + SqlText(searchParams.PatientName) + "%')";
                NPatientFilter += "(patient_name LIKE '%" + SqlText(searchParams.PatientName) + "%')";
            }
            if (searchParams.PatientId != String.Empty)
            {
                // Both filters are filled under the same conditions, so checking DicomFilter alone
                // is enough to decide the AND for both.
                if (DicomFilter != String.Empty)
                {
                    DicomFilter += " AND ";
                    NPatientFilter += " AND ";
                }
                DicomFilter += "(PatientID LIKE '%" + SqlText(searchParams.PatientId) + "%')";
                NPatientFilter += "(patient_id LIKE '%" + SqlText(searchParams.PatientId) + "%')";
            }
            
            //-- CFIND_PATIENT_VIEW -----------------------------------
            if (searchParams.PatientOrigin == Origin.All || searchParams.PatientOrigin == Origin.DICOM_FILES)
            {
                // DICOM rows get PatId -1 because they have no N_PATIENT row. UNION ALL needs the
                // same number of columns on both sides, so the view's columns plus these two must
                // line up, in order, with the six selected from N_PATIENT.
                SbQuery.AppendLine("SELECT *, -1 as PatId, 'DICOM_FILES' as PatientOrigin FROM CFIND_PATIENT_VIEW ");
                if (DicomFilter != String.Empty)
                    SbQuery.AppendLine("WHERE " + DicomFilter + " ");
            }

            //-- N_PATIENT_VIEW -----------------------------------
            if (searchParams.PatientOrigin == Origin.All || searchParams.PatientOrigin == Origin.N_PATIENT)
            {
                // The union keyword is added only when both SELECTs are present.
                if (searchParams.PatientOrigin == Origin.All)
                    SbQuery.AppendLine("Union all");
                
                // strftime('%Y%m%d') turns the stored "yyyy-MM-dd HH:mm:ss" value into eight
                // digits, year then month then day.
                SbQuery.AppendLine(" Select patient_name as PatientName, patient_id as PatientID, sex as PatientSex, strftime('%Y%m%d', birth_date) AS PatientBirthDate, id as PatId, 'N_PATIENT' as PatientOrigin From N_PATIENT");
                if (NPatientFilter != String.Empty)
                    SbQuery.AppendLine("WHERE " + NPatientFilter + " ");
            }

            // With a union, this ORDER BY sorts the combined rows, not just the second SELECT.
            SbQuery.AppendLine("ORDER BY PatientName,PatientOrigin");
            // The flag tells PatientsList whether the rows come from both sources.
            return new PatientsList(GetTable("Patients", SbQuery.ToString()), searchParams.PatientOrigin == Origin.All);
        }

        /// <summary>
        /// The integer id is put into the SQL unquoted. Null comes back when there is no such row
        /// or the query fails.
        /// </summary>
        public override DataRow GetPatientById(int PatId)
        {
            return GetOneDataRow("N_PATIENT", "id", PatId.ToString());
        }

        /// <summary>
        /// Inserts a single patient row, like the patient step of InsertNewMWLRows but with an ssn
        /// column. Here a blank patient id is kept as it is.
        /// </summary>
        public override Boolean InsertNewPatient(PatientEntry newEntry, AdditionalPatientData addData, ref string ErrMess)
        {
            Boolean Res = true;
            ErrMess = string.Empty;
            try
            {
                StringBuilder SbQuery = new StringBuilder();
                SbQuery.AppendLine("INSERT INTO N_PATIENT");
                SbQuery.AppendLine("(patient_name,patient_id,phone_number,address,birth_date,sex,ssn");
                if (newEntry.PatientWeight != -1) SbQuery.AppendLine(",patient_weight");
                if (newEntry.PatientHeight != -1) SbQuery.AppendLine(",patient_height");
                SbQuery.AppendLine(") VALUES ");
                // An empty SSN is stored as SQL NULL, not as an empty string.
                SbQuery.AppendLine("('" + newEntry.PatientName.Replace("'", "`") + "'," +
                                            "'" + newEntry.PatientID.Replace("'", "`") + "'," +
                                            "'" + addData.PhoneNo.Replace("'", "`") + "'," +
                                            "'" + addData.Address.Replace("'", "`") + "'," +
                                            "'" + this.BuildDateToSQL(newEntry.PatientBirthDateDT) + "'," +
                                            "'" + SqlText(newEntry.PatientSex) + "'," +
                                            (addData.SSN == "" ? "NULL" : "'" + SqlText(addData.SSN) + "'"));
                if (newEntry.PatientWeight != -1)
                    SbQuery.AppendLine("," + newEntry.PatientWeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (newEntry.PatientHeight != -1)
                    SbQuery.AppendLine("," + newEntry.PatientHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                SbQuery.AppendLine(") ");
                execute_non_query(SbQuery.ToString(), ref Res, ref ErrMess);
            }
            catch (Exception e)
            {
                ErrMess = e.Message;
                Res = false;
            }
            return Res;
        }

        /// <summary>
        /// Overwrites every field of the N_PATIENT row whose id is updateEntry.PatId. Weight and
        /// height are left unchanged when they are -1, and an empty SSN sets ssn to NULL.
        /// </summary>
        public override Boolean UpdatePatient(PatientEntry updateEntry, AdditionalPatientData addData, ref string ErrMess)
        {
            Boolean Res = true;
            ErrMess = string.Empty;
            try
            {
                StringBuilder SbQuery = new StringBuilder();

                SbQuery.AppendLine("UPDATE N_PATIENT SET ");
                SbQuery.AppendLine("patient_id='" + updateEntry.PatientID.Replace("'", "`") + "', ");
                SbQuery.AppendLine("patient_name='" + updateEntry.PatientName.Replace("'", "`") + "', ");
                SbQuery.AppendLine("phone_number='" + addData.PhoneNo.Replace("'", "`") + "', ");
                SbQuery.AppendLine("address='" + addData.Address.Replace("'", "`") + "', ");
                SbQuery.AppendLine("birth_date='" + this.BuildDateToSQL(updateEntry.PatientBirthDateDT) + "', ");
                SbQuery.AppendLine("sex='" + SqlText(updateEntry.PatientSex) + "', ");
                SbQuery.AppendLine("ssn=" + (addData.SSN == "" ? "NULL" : "'" + SqlText(addData.SSN) + "'"));
                if (updateEntry.PatientWeight != -1)
                    SbQuery.AppendLine(",patient_weight=" + updateEntry.PatientWeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (updateEntry.PatientHeight != -1)
                    SbQuery.AppendLine(",patient_height=" + updateEntry.PatientHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                // The id goes in unquoted, as integer text.
                SbQuery.AppendLine("WHERE id=" + updateEntry.PatId.ToString() + "; ");
                
                execute_non_query(SbQuery.ToString(), ref Res, ref ErrMess);
            }
            catch (Exception e)
            {
                ErrMess = e.Message;
                Res = false;
            }
            return Res;
        }

        /// <summary>
        /// Runs a query and returns its rows in a new DataTable named tablename. Errors are not
        /// caught here; they reach the caller.
        /// </summary>
        private DataTable GetTable(string tablename, string sql)
        {
            SQLiteDataAdapter Adapter = new SQLiteDataAdapter(new SQLiteCommand(sql, db));
            DataTable Res = new DataTable();
            // Fill leaves rows marked Added when this is off. The loop below then marks each row
            // Unchanged, so later edits to a row show up as Modified.
            Adapter.AcceptChangesDuringFill = false;
            Adapter.Fill(Res);
            Res.TableName = tablename;
            foreach (DataRow dr in Res.Rows)
                dr.AcceptChanges();
            return Res;
        }

        /// <summary>
        /// WhereValue is put into the SQL unquoted, so it must already be a number or a complete
        /// SQL literal. Only the first matching row is returned, and null comes back when there are
        /// no rows or the query throws.
        /// </summary>
        private DataRow GetOneDataRow(string TblName, string WhereField, string WhereValue)
        {
            try
            {
                String Sql = "select * from " + TblName + " where " + WhereField + "=" + WhereValue;
                DataTable dttbl = GetTable(TblName, Sql);
                if (dttbl != null && dttbl.Rows.Count>0)
                {
                    return dttbl.Rows[0];
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Closes the connection when the garbage collector finalizes this object, so the
        /// connection stays open until then. Errors are ignored, including db being null after a
        /// constructor that failed before creating it.
        /// </summary>
        ~Browser_SQLITE_DAL()
        {
            try
            {
                db.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
