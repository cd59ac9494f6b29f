/*
 * Builds SQL Server statement text from worklist and patient entries and runs it over ODBC. It
 * reads, inserts, updates and deletes modality worklist rows across N_PATIENT, SERVICE_REQUEST,
 * REQUESTED_PROCEDURE and SCHED_PROC_STEP, and it searches the worklist, study and patient views.
 * The constructor keeps a connection string only when opening succeeded and the string names a
 * DSN. Later methods pass that string to the shared static ODBCDataLayer, and most of them reset
 * its ConnectionString first. Values are written straight into literals: code-like fields go
 * through EscapeSqlText, free-text fields swap single quotes for backticks, and row keys go
 * through SqlInteger. The three worklist write methods each run one multi-statement batch on the
 * command from ODBCDataLayer.StartTransaction and then commit. They try a rollback when anything
 * before the commit throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Text;
using HL7MAPPING;

namespace ModalityWorklistViewer
{
    /// <summary>
    /// Uses ODBC to communicate with the DB.
    /// </summary>
    public class Browser_MSSQL_ODBC_DAL :Browser_DAL
    {
        /// <summary>
        /// Set only by the constructor, and only when the connection opened and the string names a
        /// DSN. Otherwise it stays null, and the other methods pass null on to ODBCDataLayer.
        /// </summary>
        private string _ConnectionSt;

        public Browser_MSSQL_ODBC_DAL(string ConnectionSt)
        {
            // Starts false so that an exception below, or a string without a DSN, leaves the
            // instance marked unusable for callers that check ConnectionValid.
            ConnectionValid = false;
            try
            {
                // If opening throws, the empty catch leaves ConnectionValid false and
                // _ConnectionSt null, and the exception is not passed on.
                ODBCDataLayer.OpenSQLConnection(ConnectionSt);
                // This is set on the shared static layer before the DSN check, so the layer can
                // end up holding a string that this instance then rejects.
                ODBCDataLayer.ConnectionString = ConnectionSt;
                OdbcConnectionStringBuilder odCSB = new OdbcConnectionStringBuilder(ConnectionSt);
                // OdbcConnectionStringBuilder gives an empty Dsn when the string has no DSN
                // keyword, for example a driver-only string. Only DSN-based strings are accepted.
                if (odCSB.Dsn != string.Empty)
                {   // the validity of the connection doesn't mean that the neccessery tables exist
                    ODBCDataLayer.OpenSQLConnection(ConnectionSt);
                    ConnectionValid = true;
                    _ConnectionSt = ConnectionSt;
                }
            }
            catch(Exception e1)
            { }
        }

        /// <summary>
        /// Escape a value to be placed inside a quoted SQL literal
        /// </summary>
        /// <param name="value">the value</param>
        /// <returns>the value with its single quotes doubled</returns>
        private static string EscapeSqlText(object value)
        {
            // Doubling keeps the quote as data inside a quoted literal, so O'Brien is written as
            // O''Brien and stored unchanged. A null value gives an empty literal instead of
            // throwing.
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Format an integer key to be placed inside SQL text
        /// </summary>
        /// <param name="value">the key value</param>
        /// <returns>the key as an invariant integer literal</returns>
        private static string SqlInteger(object value)
        {
            // Parsing and reprinting lets only a plain integer reach the SQL text: " 42 " and
            // "+42" both become 42. Null becomes an empty string, which long.Parse rejects with
            // FormatException. Non-numeric text also throws FormatException, and values outside
            // the long range throw OverflowException. In each case the exception is raised while
            // the text is built, before any SQL runs.
            long number = long.Parse(value == null ? string.Empty : value.ToString(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture);
            return number.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Run the SQL text
        /// </summary>
        /// <param name="SQLText">SQL query</param>
        public override void UpdateDBWithNewObjects(string SQLText)
        {
            // The text runs exactly as given, with no transaction and no catch, so any ODBC
            // failure goes straight to the caller.
            OdbcConnection ciSqlConn = ODBCDataLayer.OpenSQLConnection(_ConnectionSt);
            OdbcCommand myComm = new OdbcCommand(SQLText, ciSqlConn);
            myComm.ExecuteNonQuery();
        }

        /// <summary>
        /// Insert new modality worklist entry into N_PATIENT, SERVICE_REQUEST, REQUESTED_PROCEDURE, SCHED_PROC_STEP DB tables
        /// </summary>
        /// <param name="newEntry">New Entry data</param>
        /// <param name="ErrMess">return objects with an error message or string.empty</param>
        /// <param name="IsDuplicate">if true the entry is duplicated from existing N_PATIENT entry (the other tables no)</param>
        /// <returns>true for insertion success</returns>
        public override bool InsertNewMWLRows(MWLEntry newEntry, bool IsDuplicate, ref string ErrMess)
        {
            // Stays true unless the pre-commit steps throw or the commit throws. ErrMess is
            // cleared first so that a successful call always returns it empty.
            bool retVal = true;
            ErrMess = string.Empty;
            try
            {
                // The connection and the shared layer's string are set before StartTransaction,
                // whose returned command carries the whole batch below.
                OdbcConnection ciSqlConn3 = ODBCDataLayer.OpenSQLConnection(_ConnectionSt);
                ODBCDataLayer.ConnectionString = _ConnectionSt;
                OdbcCommand myComm3 = ODBCDataLayer.StartTransaction();

                StringBuilder createNewEntrySql = new StringBuilder();
                // A duplicate reuses the existing N_PATIENT row whose id is newEntry.PatId. Only
                // the service request, requested procedure and scheduled step rows are inserted.
                if (!IsDuplicate)
                {
                    // DATEFORMAT dmy makes the server read date strings as day/month/year for the
                    // rest of this batch.
                    createNewEntrySql.AppendLine("SET DATEFORMAT dmy ");
                    createNewEntrySql.AppendLine("INSERT INTO [N_PATIENT] ");
                    createNewEntrySql.AppendLine("([patient_name],[patient_id],[phone_number],[address],[birth_date],[sex]");
                    // A value of -1 marks an unknown weight or height. That column is left out of
                    // both the column list and the VALUES list, so the table supplies its value.
                    // The two lists must keep the same order, weight before height.
                    if (newEntry.PatientWeight != -1)
                        createNewEntrySql.AppendLine(",[patient_weight]");
                    if (newEntry.PatientHeight != -1)
                        createNewEntrySql.AppendLine(",[patient_height]");
                    createNewEntrySql.AppendLine(") VALUES ");
                    // In free-text fields each single quote is replaced by a backtick, so O'Brien
                    // is stored as O`Brien. The N prefix makes the name and address literals
                    // Unicode. The birth date goes in as the convert expression from
                    // BuildDateToSQL.
                    createNewEntrySql.AppendLine("(N'" + newEntry.PatientName.Replace("'", "`") + "','" + newEntry.PatientId.Replace("'", "`") + "','" + newEntry.PhoneNo.Replace("'", "`") + "',N'" + newEntry.Address.Replace("'", "`") + "'," + BuildDateToSQL(newEntry.PatientBirthDateDT) + ",'" + EscapeSqlText(newEntry.PatientSex) + "'");
                    if (newEntry.PatientWeight != -1)
                        createNewEntrySql.AppendLine("," + newEntry.PatientWeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    if (newEntry.PatientHeight != -1)
                        createNewEntrySql.AppendLine("," + newEntry.PatientHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    createNewEntrySql.AppendLine("); ");
                    // @pid holds the identity generated for the patient row just inserted in this
                    // batch's scope. The service request insert below uses it as its patient key.
                    createNewEntrySql.AppendLine("declare @pid int ");
                    createNewEntrySql.AppendLine("select @pid = SCOPE_IDENTITY() ");
                    // A blank patient ID is replaced by the text of the new identity. If the row
                    // gets id 17, patient_id becomes '17'.
                    if (newEntry.PatientId.Trim() == "")  // meaning it is not DICOM patient: needs to update it's patient_id to be id
                        createNewEntrySql.AppendLine("UPDATE [N_PATIENT] SET patient_id = CAST (@pid as nvarchar(64)) WHERE id=@pid");
                }
                createNewEntrySql.AppendLine("INSERT INTO [SERVICE_REQUEST] ");
                createNewEntrySql.AppendLine("([accession_number],[patient_internal_id],[referring_physicians_names],[requesting_physician],[requesting_service]) VALUES ");
                // The patient key is the validated existing id for a duplicate, or @pid otherwise.
                // @pid is declared only in the non-duplicate branch, so this choice must match the
                // branch above.
                createNewEntrySql.AppendLine("('" + EscapeSqlText(newEntry.AccessionNumber) + "' ," + (IsDuplicate ? SqlInteger(newEntry.PatId) : "@pid") + ",N'" + newEntry.ReferringPhysician.Replace("'", "`") + "',N'" + newEntry.RequestingPhysician.Replace("'", "`") + "','" + newEntry.RequestingService.Replace("'", "`") + "') ");
                createNewEntrySql.AppendLine("declare @srid int");
                createNewEntrySql.AppendLine("select @srid = SCOPE_IDENTITY() ");

                createNewEntrySql.AppendLine("INSERT INTO [REQUESTED_PROCEDURE] ");
                createNewEntrySql.AppendLine("([study_instance_uid],[req_proc_desc],[service_request_id]) VALUES ");
                createNewEntrySql.AppendLine("('" + EscapeSqlText(newEntry.StudyInstanceUid) + "',N'" + newEntry.ReqProcDesc.Replace("'", "`") + "',@srid ) ");
                createNewEntrySql.AppendLine("declare @rpid int ");
                createNewEntrySql.AppendLine("select @rpid = SCOPE_IDENTITY() ");
                // req_proc_id is set to the row's own identity as text, so identity 52 gives '52'.
                // This works only because the identity was captured first.
                createNewEntrySql.AppendLine("UPDATE [REQUESTED_PROCEDURE] SET req_proc_id = CAST (@rpid as nvarchar(50)) WHERE id=@rpid");

                createNewEntrySql.AppendLine("INSERT INTO [SCHED_PROC_STEP] ");
                createNewEntrySql.AppendLine("([modality],[scheduled_station_ae_title],[start_date_time],[end_date_time],[perf_phys_name],[sched_proc_step_desc],[req_proc_id]) VALUES ");
                // end_date_time is always inserted as null. The start comes from BuildDateToSQL,
                // which drops seconds.
                createNewEntrySql.AppendLine("('" + EscapeSqlText(newEntry.Modality) + "','" + EscapeSqlText(newEntry.ScheduledStationAETitle) + "'," + BuildDateToSQL(newEntry.StartDateDT) + ",null, ");
                createNewEntrySql.AppendLine("N'" + newEntry.PerformingPhysician.Replace("'", "`") + "',N'" + newEntry.StepDescription.Replace("'", "`") + "',@rpid) ");
                createNewEntrySql.AppendLine("declare @stid int ");
                createNewEntrySql.AppendLine("select @stid = SCOPE_IDENTITY() ");
                // As with req_proc_id, sched_proc_step_id becomes the row's own identity as text,
                // cast to nvarchar(16).
                createNewEntrySql.AppendLine("UPDATE [SCHED_PROC_STEP] SET sched_proc_step_id = CAST (@stid as nvarchar(16)) WHERE id=@stid");
                // The whole batch runs as one command, which keeps the declared variables @pid,
                // @srid, @rpid and @stid in scope across all statements.
                myComm3.CommandText = createNewEntrySql.ToString();
                myComm3.ExecuteNonQuery();
                try
                {
                    // If the commit throws, the failure is reported through ErrMess and a false
                    // return. It does not reach the outer catch, so no rollback is attempted from
                    // here.
                    ODBCDataLayer.CommitTransaction();
                }
                catch (Exception e4)
                {
                    ErrMess = e4.Message;
                    retVal = false;
                }
            }
            catch (Exception e2)
            {
                // Any failure before the commit ends up here: opening, a bad key from SqlInteger,
                // or an SQL error in the batch. The message is kept and a rollback is attempted.
                ErrMess = e2.Message;
                retVal = false;
                try
                {
                    ODBCDataLayer.RollbackTransaction();
                }
                catch (Exception e3)
                {
                    // A rollback failure appends only the exception's type name, on a new line
                    // after the original message.
                    ErrMess += "\r\n" + e3.GetType().ToString();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Update modality worklist entry fiels in N_PATIENT, SERVICE_REQUEST, REQUESTED_PROCEDURE, SCHED_PROC_STEP DB tables
        /// </summary>
        /// <param name="updateEntry">Entry data</param>
        /// <param name="ErrMess">return objects with an error message or string.empty</param>
        /// <returns>true for update success</returns>
        public override bool UpdateNewMWLRows(MWLEntry updateEntry, ref string ErrMess)
        {
            // Returns true only when every step through the commit succeeds. ErrMess is cleared
            // first so that success leaves it empty.
            bool retVal = true;
            ErrMess = string.Empty;
            try
            {
                OdbcConnection ciSqlConn3 = ODBCDataLayer.OpenSQLConnection(_ConnectionSt);
                ODBCDataLayer.ConnectionString = _ConnectionSt;
                // Same setup as the insert: the shared layer is pointed at this instance's string
                // before the transaction command is taken.
                OdbcCommand myComm3 = ODBCDataLayer.StartTransaction();

                StringBuilder updateExistingEntrySql = new StringBuilder();
                // The batch holds four UPDATEs, each keyed by a separate id in the entry: PatId,
                // ServReqId, ReqProcId and ShedStepId. All four must be filled from an existing
                // worklist row.
                updateExistingEntrySql.AppendLine("SET DATEFORMAT dmy ");
                updateExistingEntrySql.AppendLine("UPDATE [N_PATIENT] SET ");
                updateExistingEntrySql.AppendLine("[patient_id]='" + updateEntry.PatientId.Replace("'", "`") + "', ");
                updateExistingEntrySql.AppendLine("[patient_name]=N'" + updateEntry.PatientName.Replace("'", "`") + "', ");
                updateExistingEntrySql.AppendLine("[phone_number]='" + updateEntry.PhoneNo.Replace("'", "`") + "', ");
                updateExistingEntrySql.AppendLine("[address]=N'" + updateEntry.Address.Replace("'", "`") + "', ");
                updateExistingEntrySql.AppendLine("[birth_date]=" + BuildDateToSQL(updateEntry.PatientBirthDateDT) + ", ");
                updateExistingEntrySql.AppendLine("[sex]='" + EscapeSqlText(updateEntry.PatientSex) + "' ");
                // Weight and height are assigned only when they are not -1, so an unknown value
                // keeps whatever is stored.
                if (updateEntry.PatientWeight != -1)
                    updateExistingEntrySql.AppendLine(",patient_weight=" + updateEntry.PatientWeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (updateEntry.PatientHeight != -1)
                    updateExistingEntrySql.AppendLine(",patient_height=" + updateEntry.PatientHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                // The WHERE comes after the optional assignments, so each optional part can start
                // with its own comma and the SET list stays valid.
                updateExistingEntrySql.AppendLine("WHERE id=" + SqlInteger(updateEntry.PatId) + " ");
                updateExistingEntrySql.AppendLine("UPDATE [SERVICE_REQUEST] SET ");
                updateExistingEntrySql.AppendLine("[accession_number]='" + EscapeSqlText(updateEntry.AccessionNumber) + "', ");
                updateExistingEntrySql.AppendLine("[referring_physicians_names]=N'" + updateEntry.ReferringPhysician.Replace("'", "`") + "', ");
                updateExistingEntrySql.AppendLine("[requesting_physician]=N'" + updateEntry.RequestingPhysician.Replace("'", "`") + "', ");
                updateExistingEntrySql.AppendLine("[requesting_service]='" + updateEntry.RequestingService.Replace("'", "`") + "' ");
                updateExistingEntrySql.AppendLine("WHERE id=" + SqlInteger(updateEntry.ServReqId) + " ");
                updateExistingEntrySql.AppendLine("UPDATE [REQUESTED_PROCEDURE] SET ");
                updateExistingEntrySql.AppendLine("[study_instance_uid]='" + EscapeSqlText(updateEntry.StudyInstanceUid) + "', ");
                // Unlike the insert, which derives req_proc_id from the row identity, the update
                // writes it from the entry. The same holds for sched_proc_step_id below, so these
                // can stop matching the row id.
                updateExistingEntrySql.AppendLine("[req_proc_id]='" + EscapeSqlText(updateEntry.RequiredProcedureId) + "', ");
                updateExistingEntrySql.AppendLine("[req_proc_desc]=N'" + updateEntry.ReqProcDesc.Replace("'", "`") + "' ");
                updateExistingEntrySql.AppendLine("WHERE id=" + SqlInteger(updateEntry.ReqProcId) + " ");
                updateExistingEntrySql.AppendLine("UPDATE [SCHED_PROC_STEP] SET ");
                updateExistingEntrySql.AppendLine("[modality]='" + EscapeSqlText(updateEntry.Modality) + "', ");
                updateExistingEntrySql.AppendLine("[scheduled_station_ae_title]='" + EscapeSqlText(updateEntry.ScheduledStationAETitle) + "', ");
                updateExistingEntrySql.AppendLine("[start_date_time]=" + BuildDateToSQL(updateEntry.StartDateDT) + ", ");
                updateExistingEntrySql.AppendLine("[perf_phys_name]=N'" + updateEntry.PerformingPhysician.Replace("'", "`") + "', ");
                updateExistingEntrySql.AppendLine("[sched_proc_step_desc]=N'" + updateEntry.StepDescription.Replace("'", "`") + "', ");
                updateExistingEntrySql.AppendLine("[sched_proc_step_id]='" + EscapeSqlText(updateEntry.StepId) + "' ");
                updateExistingEntrySql.AppendLine("WHERE id=" + SqlInteger(updateEntry.ShedStepId) + " ");
                myComm3.CommandText = updateExistingEntrySql.ToString();
                // Any SQL error or key parse failure throws before the commit and goes to the
                // outer catch, which attempts a rollback.
                myComm3.ExecuteNonQuery();
                try
                {
                    // A commit failure is reported through ErrMess and false without a rollback
                    // attempt, the same as in the insert.
                    ODBCDataLayer.CommitTransaction();
                }
                catch (Exception e4)
                {
                    ErrMess = e4.Message;
                    retVal = false;
                }
            }
            catch (Exception e2)
            {
                ErrMess = e2.Message;
                retVal = false;
                try
                {
                    ODBCDataLayer.RollbackTransaction();
                }
                catch (Exception e3)
                {
                    ErrMess += "\r\n" + e3.GetType().ToString();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Deletes one worklist entry inside a transaction. It removes the scheduled step,
        /// requested procedure and service request by their ids, and removes the patient only when
        /// no other service request refers to it. It returns false with a message on failure.
        /// </summary>
        public override bool DeleteMWLEntry(MWLEntry updateEntry, ref string ErrMess)
        {
            bool retVal = true;
            ErrMess = string.Empty;
            try
            {
                OdbcConnection ciSqlConn3 = ODBCDataLayer.OpenSQLConnection(_ConnectionSt);
                ODBCDataLayer.ConnectionString = _ConnectionSt;
                OdbcCommand myComm3 = ODBCDataLayer.StartTransaction();

                StringBuilder deleteExistingSql = new StringBuilder();
                // Rows are deleted from child to parent, so each parent row is removed only after
                // the rows that reference it are gone.
                deleteExistingSql.AppendLine("DELETE FROM  [SCHED_PROC_STEP] ");
                deleteExistingSql.AppendLine("WHERE id=" + SqlInteger(updateEntry.ShedStepId) + " ");
                deleteExistingSql.AppendLine("DELETE FROM [REQUESTED_PROCEDURE] ");
                deleteExistingSql.AppendLine("WHERE id=" + SqlInteger(updateEntry.ReqProcId) + " ");
                deleteExistingSql.AppendLine("DELETE FROM [SERVICE_REQUEST] ");
                deleteExistingSql.AppendLine("WHERE id=" + SqlInteger(updateEntry.ServReqId) + " ");
                // The count is read before the batch runs. A value of 1 means the service request
                // being deleted is the patient's only one. With two or more, the N_PATIENT row is
                // kept.
                if (ODBCDataLayer.GetDataRowsSet("SERVICE_REQUEST", "patient_internal_id", updateEntry.PatId).Count == 1)  // this was the last association of the N_PATIENT
                {
                    deleteExistingSql.AppendLine("DELETE FROM [N_PATIENT] ");
                    deleteExistingSql.AppendLine("WHERE id=" + SqlInteger(updateEntry.PatId) + " ");
                }
                myComm3.CommandText = deleteExistingSql.ToString();
                // All deletes, plus the optional patient delete, run as one command inside the
                // transaction started above.
                myComm3.ExecuteNonQuery();
                try
                {
                    // If the commit throws, the error is reported without a rollback attempt, as
                    // in the other write methods.
                    ODBCDataLayer.CommitTransaction();
                }
                catch (Exception e4)
                {
                    ErrMess = e4.Message;
                    retVal = false;
                }
            }
            catch (Exception e2)
            {
                ErrMess = e2.Message;
                retVal = false;
                try
                {
                    ODBCDataLayer.RollbackTransaction();
                }
                catch (Exception e3)
                {
                    ErrMess += "\r\n" + e3.GetType().ToString();
                }
            }
            return retVal;
        }

        /// <summary>
        /// convert date to ODBC SQL format
        /// </summary>
        /// <param name="dt">the date</param>
        /// <returns>the date in ODBC SQL format'</returns>
        protected override string BuildDateToSQL(DateTime dt)
        {
            // The parts are written without zero padding, so minute 7 appears as 7 rather than 07.
            // Seconds and fractions are dropped.
            string theTimeis = dt.Day.ToString() + "/" + dt.Month.ToString() + "/" + dt.Year.ToString() + " " + dt.Hour.ToString() + ":" + dt.Minute.ToString();
            // Style 103 tells SQL Server's CONVERT to read the text as dd/mm/yyyy, so the
            // expression does not depend on the session date format.
            theTimeis = "convert(DATETIME,'" + theTimeis + "',103)";
            return theTimeis;
        }

        /// <summary>
        /// Get a List of all the Procedure Descriptions.
        /// </summary>
        /// <returns></returns>
        public override List<string> GetProcedureDescriptions()
        {
            List<string> procedures = new List<string>();
            // The leading empty entry gives callers a blank first choice ahead of the
            // descriptions.
            procedures.Add(string.Empty);
            ODBCDataLayer.ConnectionString = _ConnectionSt;
            try
            {
                // The rows come back already sorted by description. ReqProcCode is selected but
                // not used below.
                DataTable RPCodesLst = ODBCDataLayer.GetTable("RPDesc", "SELECT [ReqProcCode],[RequestedProcedureDescription] FROM [REQUESTED_PROCEDURE_CODES] ORDER BY [RequestedProcedureDescription]");
                if (RPCodesLst != null && RPCodesLst.Rows.Count > 0)
                {
                    foreach (DataRow row in RPCodesLst.Rows)
                        procedures.Add(row["RequestedProcedureDescription"].ToString());
                }
            }
            catch (Exception e)
            { }
            // Any failure is swallowed by the empty catch. The list then holds the blank entry
            // plus any rows added before the failure.
            return procedures;
        }

        /// <summary>
        /// Get the list of scheduled procedures MWLList object that embeds a datatable
        /// </summary>
        /// <param name="searchParams">serach parameters</param>
        /// <returns></returns>
        public override MWLList GetMWLList(MWLSearchParemeters searchParams)
        {
            ODBCDataLayer.ConnectionString = _ConnectionSt;
            StringBuilder getAllScheduledProceduresSql = new StringBuilder();
            // DATEFORMAT dmy makes the quoted dd/MM/yyyy literals in the date conditions below be
            // read as day/month/year.
            getAllScheduledProceduresSql.AppendLine("SET DATEFORMAT dmy ");
            getAllScheduledProceduresSql.AppendLine("SELECT patId, patient_id, patient_name, birth_date, sex, ");
            getAllScheduledProceduresSql.AppendLine("patient_weight, patient_height, phone_number, address, ");
            getAllScheduledProceduresSql.AppendLine("reqProcId, study_instance_uid, req_proc_desc, RPID, ");
            getAllScheduledProceduresSql.AppendLine("servReqId, accession_number, referring_physicians_names, requesting_physician, ");
            getAllScheduledProceduresSql.AppendLine("requesting_service, shedStepId, modality, scheduled_station_ae_title, ");
            getAllScheduledProceduresSql.AppendLine("start_date_time, perf_phys_name, sched_proc_step_desc, sched_proc_step_id, ");
            getAllScheduledProceduresSql.AppendLine("pps_start_datetime, pps_end_datetime, performed_station_ae_title, pps_status, ");
            getAllScheduledProceduresSql.AppendLine("pps_desc");
            getAllScheduledProceduresSql.AppendLine("FROM WORKLIST_VIEW");
            // Each filter with a value adds a parenthesised condition, joined to the earlier ones
            // with AND. Empty strings, the defaults set by MWLSearchParemeters, mean no filter.
            string whereCondition = string.Empty;
            if (searchParams.InternalId != string.Empty)
                whereCondition = "(patId = " + SqlInteger(searchParams.InternalId) + ")";
            if (searchParams.AccessionNumber != string.Empty)
            {
                if (whereCondition != string.Empty)
                    whereCondition += " AND ";
                // A LIKE '%value%' pattern gives a substring match. Only quotes are escaped, so %
                // or _ in the input act as wildcards.
                whereCondition += "(accession_number LIKE '%" + EscapeSqlText(searchParams.AccessionNumber) + "%')";
            }
            if (searchParams.PatientName != string.Empty)
            {
                if (whereCondition != string.Empty)
                    whereCondition += " AND ";
                whereCondition += "(patient_name LIKE '%" + EscapeSqlText(searchParams.PatientName) + "%')";
            }
            if (searchParams.PatientId != string.Empty)
            {
                if (whereCondition != string.Empty)
                    whereCondition += " AND ";
                whereCondition += "(patient_id LIKE '%" + EscapeSqlText(searchParams.PatientId) + "%')";
            }
            if (searchParams.ScheduledStationAETitle != string.Empty)
            {
                if (whereCondition != string.Empty)
                    whereCondition += " AND ";
                whereCondition += "(scheduled_station_ae_title LIKE '%" + EscapeSqlText(searchParams.ScheduledStationAETitle) + "%')";
            }
            if (searchParams.RequestedProcedureDescription != string.Empty)
            {
                if (whereCondition != string.Empty)
                    whereCondition += " AND ";
                whereCondition += "(req_proc_desc LIKE '%" + EscapeSqlText(searchParams.RequestedProcedureDescription) + "%')";
            }
            if (searchParams.Modality != string.Empty)
            {
                if (whereCondition != string.Empty)
                    whereCondition += " AND ";
                // Modality is matched exactly, unlike the substring matches used for the text
                // fields.
                whereCondition += "(modality = '" + EscapeSqlText(searchParams.Modality) + "')";
            }
            // An empty status or "EVERYTHING" adds no condition. "AWAITING" selects rows with no
            // performed step status, meaning pps_status is null. Any other value must equal
            // pps_status exactly.
            if (searchParams.status != string.Empty && searchParams.status != "EVERYTHING")
            {
                if (whereCondition != string.Empty)
                    whereCondition += " AND ";
                if (searchParams.status == "AWAITING")
                    whereCondition += "(pps_status IS NULL)";
                else
                    whereCondition += "(pps_status = '" + EscapeSqlText(searchParams.status) + "')";
            }
            // Explicit dates take precedence. Period is used only when neither the from-date flag
            // nor the to-date flag is set.
            if (searchParams.IsFromDate || searchParams.IsToDate)
            {  //by dates
                if (searchParams.IsFromDate)
                {
                    if (whereCondition != string.Empty)
                        whereCondition += " AND ";
                    // The from date starts at midnight of the chosen day.
                    whereCondition += "(start_date_time >= '" + searchParams.FromDate.ToString("dd/MM/yyyy 00:00:00") + "')";
                }
                if (searchParams.IsToDate)
                {
                    if (whereCondition != string.Empty)
                        whereCondition += " AND ";
                    // The to date ends at 23:59:00, so start times later within that last minute
                    // fall outside the range.
                    whereCondition += "(start_date_time <= '" + searchParams.ToDate.ToString("dd/MM/yyyy 23:59:00") + "')";
                }
            }
            else if (searchParams.Period != SearchPeriod.None)
            {   // by defined period
                if (whereCondition != string.Empty)
                    whereCondition += " AND ";
                // The span counts days back from today, with today included. ThisWeek's 6 covers
                // seven calendar days.
                int dateSpan = 0;
                switch (searchParams.Period)
                {
                    case SearchPeriod.ThisWeek:
                        dateSpan = 6;
                        break;
                    case SearchPeriod.ThisMonth:
                        // In a 31-day month the span is 30, giving 31 days that end today, which
                        // can reach back into the previous month.
                        dateSpan = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month) - 1;
                        break;
                    case SearchPeriod.ThisYear:
                        // A span of 365 covers 366 calendar days, ending today.
                        dateSpan = 365;
                        break;
                }
                // A period not listed in the switch keeps a span of 0, so the range covers today
                // only.
                DateTime todayDate = DateTime.Now;
                DateTime minDate = todayDate.AddDays(0 - dateSpan);
                whereCondition += "(start_date_time <= '" + todayDate.ToString("dd/MM/yyyy 23:59:00") + "')";
                whereCondition += "AND (start_date_time >= '" + minDate.ToString("dd/MM/yyyy 00:00:00") + "')";
            }
            if (whereCondition != string.Empty)
                getAllScheduledProceduresSql.AppendLine("WHERE " + whereCondition + " ");
            getAllScheduledProceduresSql.AppendLine("ORDER BY patient_name");
            // Results are ordered by patient name. Errors from GetTable are not caught here and go
            // to the caller.
            return new MWLList(ODBCDataLayer.GetTable("MWL", getAllScheduledProceduresSql.ToString()));
        }

        /// <summary>
        /// Get the list of studies StudiesList object that embeds a datatable
        /// </summary>
        /// <param name="searchParams">serach parameters</param>
        /// <returns></returns>
        public override StudiesList GetStudiesList(StudySearchParemeters searchParams)
        {
            ODBCDataLayer.ConnectionString = _ConnectionSt;
            StringBuilder getAllStudiesSql = new StringBuilder();
            getAllStudiesSql.AppendLine("SET DATEFORMAT dmy ");
            // All view columns are returned. The column names used in the conditions below are
            // those of CFIND_STUDY_VIEW.
            getAllStudiesSql.AppendLine("SELECT * FROM CFIND_STUDY_VIEW");
            string whereCondition = string.Empty;
            if (searchParams.AccessionNumber != string.Empty)
                whereCondition = "(accession_number LIKE '%" + EscapeSqlText(searchParams.AccessionNumber) + "%')";
            if (searchParams.PatientName != string.Empty)
            {
                if (whereCondition != string.Empty)
                    whereCondition += " AND ";
                whereCondition += "(PatientName LIKE '%" + EscapeSqlText(searchParams.PatientName) + "%')";
            }
            if (searchParams.PatientId != string.Empty)
            {
                if (whereCondition != string.Empty)
                    whereCondition += " AND ";
                whereCondition += "(PatientID LIKE '%" + EscapeSqlText(searchParams.PatientId) + "%')";
            }
            if (searchParams.IsPatientBirthDate)
            {
                if (whereCondition != string.Empty)
                    whereCondition += " AND ";
                // The birth date is compared with an eight-digit yyyyMMdd text literal, not with a
                // date value.
                whereCondition += "(PatientBirthDate = '" + searchParams.PatientBirthDate.ToString("yyyyMMdd") + "')";
            }
            if (searchParams.PatientSex != string.Empty)
            {
                if (whereCondition != string.Empty)
                    whereCondition += " AND ";
                whereCondition += "(PatientSex = '" + EscapeSqlText(searchParams.PatientSex) + "')";
            }
            if (searchParams.Modality != string.Empty)
            {
                if (whereCondition != string.Empty)
                    whereCondition += " AND ";
                // Modality uses a substring match here, unlike the exact modality match in the
                // worklist search.
                whereCondition += "(ModalitiesInStudy LIKE '%" + EscapeSqlText(searchParams.Modality) + "%')";
            }
            // There is no Period fallback here. Without either date flag, no date condition is
            // added.
            if (searchParams.IsFromDate || searchParams.IsToDate)
            {  //by dates
                if (searchParams.IsFromDate)
                {
                    if (whereCondition != string.Empty)
                        whereCondition += " AND ";
                    // Fixed-width yyyyMMdd text sorts in the same order as the dates it stands
                    // for, so the >= and <= comparisons work as date ranges.
                    whereCondition += "(StudyDate >= '" + searchParams.FromDate.ToString("yyyyMMdd") + "')";
                }
                if (searchParams.IsToDate)
                {
                    if (whereCondition != string.Empty)
                        whereCondition += " AND ";
                    whereCondition += "(StudyDate <= '" + searchParams.ToDate.ToString("yyyyMMdd") + "')";
                }
            }
            if (whereCondition != string.Empty)
                getAllStudiesSql.AppendLine("WHERE " + whereCondition + " ");
            getAllStudiesSql.AppendLine("ORDER BY PatientName");
            return new StudiesList(ODBCDataLayer.GetTable("Studies", getAllStudiesSql.ToString()));
        }

        /// <summary>
        /// Get the list of patients PatientsList object that embeds a datatable
        /// </summary>
        /// <param name="searchParams">serach parameters</param>
        /// <returns>list of patients</returns>
        public override PatientsList GetPatientsList(PatientSearchParemeters searchParams)
        {
            ODBCDataLayer.ConnectionString = _ConnectionSt;
            StringBuilder getAllPatientsSql = new StringBuilder();
            getAllPatientsSql.AppendLine("SET DATEFORMAT dmy ");
            string whereCondition = string.Empty;
            // Two conditions are built side by side because the view names its columns PatientName
            // and PatientID, while N_PATIENT uses patient_name and patient_id.
            string whereConditionDB = string.Empty;
            if (searchParams.PatientName != string.Empty)
            {
                whereCondition = "(PatientName LIKE '%" + EscapeSqlText(searchParams.PatientName) + "%')";
                whereConditionDB = "(patient_name LIKE '%" + EscapeSqlText(searchParams.PatientName) + "%')";
            }
            if (searchParams.PatientId != string.Empty)
            {
                if (whereCondition != string.Empty)
                {
                    whereCondition += " AND ";
                    whereConditionDB += " AND ";
                }
                whereCondition += "(PatientID LIKE '%" + EscapeSqlText(searchParams.PatientId) + "%')";
                whereConditionDB += "(patient_id LIKE '%" + EscapeSqlText(searchParams.PatientId) + "%')";
            }
            if(searchParams.PatientOrigin == Origin.All || searchParams.PatientOrigin==Origin.DICOM_FILES)
            {
                // Rows from the view get PatId -1 because they have no N_PATIENT key.
                // PatientOrigin labels where each row came from.
                getAllPatientsSql.AppendLine("SELECT *, -1 as PatId, 'DICOM_FILES' as PatientOrigin FROM CFIND_PATIENT_VIEW ");
                if (whereCondition != string.Empty)
                    getAllPatientsSql.AppendLine("WHERE " + whereCondition + " ");
            }
            if (searchParams.PatientOrigin == Origin.All || searchParams.PatientOrigin == Origin.N_PATIENT)
            {
                if (searchParams.PatientOrigin == Origin.All)
                    getAllPatientsSql.AppendLine("Union");
                // birth_date is formatted as eight-character yyyyMMdd text so that it matches the
                // text form of PatientBirthDate in the view.
                getAllPatientsSql.AppendLine(" Select patient_name as PatientName, patient_id as PatientID, sex as PatientSex, CAST(FORMAT(birth_date,'yyyyMMdd', 'en-US') AS char(8)) AS PatientBirthDate, id as PatId, 'N_PATIENT' as PatientOrigin From N_PATIENT");
                if (whereConditionDB != string.Empty)
                    getAllPatientsSql.AppendLine("WHERE " + whereConditionDB + " ");
            }
            // With both branches, the ORDER BY applies to the combined result of the UNION.
            getAllPatientsSql.AppendLine("ORDER BY PatientName,PatientOrigin");
            // The flag tells PatientsList whether both sources were requested.
            return new PatientsList(ODBCDataLayer.GetTable("Patients", getAllPatientsSql.ToString()),searchParams.PatientOrigin==Origin.All);
        }

        /// <summary>
        /// Get a certain patient details from N_PATIENT
        /// </summary>
        /// <param name="PatId"></param>
        /// <returns></returns>
        public override DataRow GetPatientById(int PatId)
        {
            // The integer key is passed as decimal text, and the row is looked up by the id column
            // of N_PATIENT.
            return ODBCDataLayer.GetOneDataRow("N_PATIENT", "id", PatId.ToString());
        }

        /// <summary>
        /// Insert a new patient from scratch
        /// </summary>
        /// <param name="newEntry"></param>
        /// <param name="addData"></param>
        /// <param name="ErrMess"></param>
        /// <returns></returns>
        public override bool InsertNewPatient(PatientEntry newEntry, AdditionalPatientData addData, ref string ErrMess)
        {
            // A single INSERT runs directly on the connection with no transaction. Any exception
            // becomes ErrMess with a false return.
            bool retVal = true;
            ErrMess = string.Empty;
            try
            {
                StringBuilder insertNewPatientSql = new StringBuilder();
                insertNewPatientSql.AppendLine("SET DATEFORMAT dmy ");
                insertNewPatientSql.AppendLine("INSERT INTO [N_PATIENT] ");
                insertNewPatientSql.AppendLine("([patient_name],[patient_id],[phone_number],[address],[birth_date],[sex],[ssn]");
                if (newEntry.PatientWeight != -1)
                    insertNewPatientSql.AppendLine(",[patient_weight]");
                if (newEntry.PatientHeight != -1)
                    insertNewPatientSql.AppendLine(",[patient_height]");
                insertNewPatientSql.AppendLine(") VALUES ");
                // Phone, address and SSN come from addData. An empty SSN is stored as NULL, and
                // any other value goes in as an escaped literal.
                insertNewPatientSql.AppendLine("(N'" + newEntry.PatientName.Replace("'", "`") + "','" + newEntry.PatientID.Replace("'", "`") + "','" + addData.PhoneNo.Replace("'", "`") + "',N'" + addData.Address.Replace("'", "`") + "'," + BuildDateToSQL(newEntry.PatientBirthDateDT) + ",'" + EscapeSqlText(newEntry.PatientSex) + "'," + (addData.SSN == "" ? "NULL" : "'" + EscapeSqlText(addData.SSN) + "'"));
                if (newEntry.PatientWeight != -1)
                    insertNewPatientSql.AppendLine("," + newEntry.PatientWeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (newEntry.PatientHeight != -1)
                    insertNewPatientSql.AppendLine("," + newEntry.PatientHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                insertNewPatientSql.AppendLine(") ");
                // The connection is taken only after the text is built, so a failure while
                // building, such as a null field, is caught in the same way.
                OdbcConnection ciSqlConn3 = ODBCDataLayer.OpenSQLConnection(_ConnectionSt);
                OdbcCommand myComm3 = new OdbcCommand(insertNewPatientSql.ToString(), ciSqlConn3);
                myComm3.ExecuteNonQuery();
            }
            catch (Exception e4)
            {
                ErrMess = e4.Message;
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Update a patient with new details
        /// </summary>
        /// <param name="updateEntry"></param>
        /// <param name="addData"></param>
        /// <param name="ErrMess"></param>
        /// <returns></returns>
        public override bool UpdatePatient(PatientEntry updateEntry, AdditionalPatientData addData, ref string ErrMess)
        {
            // Returns true unless building or running the single UPDATE throws. No transaction is
            // used.
            bool retVal = true;
            ErrMess = string.Empty;
            try
            {
                StringBuilder updatePatientSql = new StringBuilder();
                updatePatientSql.AppendLine("SET DATEFORMAT dmy ");
                updatePatientSql.AppendLine("UPDATE [N_PATIENT] SET ");
                updatePatientSql.AppendLine("[patient_id]='" + updateEntry.PatientID.Replace("'", "`") + "', ");
                updatePatientSql.AppendLine("[patient_name]=N'" + updateEntry.PatientName.Replace("'", "`") + "', ");
                updatePatientSql.AppendLine("[phone_number]='" + addData.PhoneNo.Replace("'", "`") + "', ");
                updatePatientSql.AppendLine("[address]=N'" + addData.Address.Replace("'", "`") + "', ");
                updatePatientSql.AppendLine("[birth_date]=" + BuildDateToSQL(updateEntry.PatientBirthDateDT) + ", ");
                updatePatientSql.AppendLine("[sex]='" + EscapeSqlText(updateEntry.PatientSex) + "', ");
                // SSN is the last fixed assignment, so the optional weight and height after it
                // each start with their own comma.
                updatePatientSql.AppendLine("[ssn]=" + (addData.SSN == "" ? "NULL" : "'" + EscapeSqlText(addData.SSN) + "'"));
                if (updateEntry.PatientWeight != -1)
                    updatePatientSql.AppendLine(",patient_weight=" + updateEntry.PatientWeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (updateEntry.PatientHeight != -1)
                    updatePatientSql.AppendLine(",patient_height=" + updateEntry.PatientHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                // The key is validated through SqlInteger. Bad text throws here and is caught
                // below, so the call returns false with the message.
                updatePatientSql.AppendLine("WHERE id=" + SqlInteger(updateEntry.PatId) + " ");
                OdbcConnection ciSqlConn3 = ODBCDataLayer.OpenSQLConnection(_ConnectionSt);
                OdbcCommand myComm3 = new OdbcCommand(updatePatientSql.ToString(), ciSqlConn3);
                myComm3.ExecuteNonQuery();
            }
            catch (Exception e4)
            {
                ErrMess = e4.Message;
                retVal = false;
            }
            return retVal;
        }
    }
}
