/*
 * Holds one queue entry as a plain mutable record: its id, MessageStatus, creation and update
 * dates, event and data type, start table, field and value, retry count, last error, and
 * application name and facility. Every property only reads or writes its own backing field, with
 * no checks or shared state. Sorting or comparing rows looks only at Application_name, so rows
 * from the same application compare equal whatever their other fields hold.
 */
using System;
using IHL7;

namespace DAL
{
    public class QueueRow : IComparable<QueueRow>
    {
        long que_id;
        public long Id
        {
            get { return que_id; }
            set { que_id = value; }
        }

        /// <summary>
        /// Takes MessageStatus from IHL7; a newly constructed row holds 0 here, which matches no
        /// named member because the enum starts at 1.
        /// </summary>
        MessageStatus que_status;
        public MessageStatus Status
        {
            get { return que_status; }
            set { que_status = value; }
        }

        DateTime que_creation_date;
        public DateTime Creation_date
        {
            get { return que_creation_date; }
            set { que_creation_date = value; }
        }

        string que_event_type;
        public string Event_type
        {
            get { return que_event_type; }
            set { que_event_type = value; }
        }

        string que_start_table;
        public string Start_table
        {
            get { return que_start_table; }
            set { que_start_table = value; }
        }

        string que_start_field;
        public string Start_field
        {
            get { return que_start_field; }
            set { que_start_field = value; }
        }

        long que_start_value;
        public long Start_value
        {
            get { return que_start_value; }
            set { que_start_value = value; }
        }

        DateTime que_update_date;
        public DateTime Update_date
        {
            get { return que_update_date; }
            set { que_update_date = value; }
        }

        string que_data_type;
        public string Data_type
        {
            get { return que_data_type; }
            set { que_data_type = value; }
        }

        int que_retry_count;
        public int Retry_count
        {
            get { return que_retry_count; }
            set { que_retry_count = value; }
        }

        long que_last_error_code;
        public long Last_error_code
        {
            get { return que_last_error_code; }
            set { que_last_error_code = value; }
        }

        string que_last_error_message;
        public string Last_error_message
        {
            get { return que_last_error_message; }
            set { que_last_error_message = value; }
        }

        string que_app_name;
        public string Application_name
        {
            get { return que_app_name; }
            set { que_app_name = value; }
        }

        string que_app_facility;
        public string Application_facility
        {
            get { return que_app_facility; }
            set { que_app_facility = value; }
        }

        /// <summary>
        /// Sets nothing, so strings start null, numbers 0 and both dates DateTime.MinValue until
        /// the caller assigns them.
        /// </summary>
        public QueueRow()
        {

        }

        public int CompareTo(QueueRow other)
        {
            // A null argument sorts before any row.
            if (other == null)
            {
                return 1;
            }
            // String == compares content, so equal names, or both null, return 0 at once.
            if (other.Application_name == this.Application_name)
            {
                return 0;
            }
            // Culture-sensitive compare; a null name sorts first, and "ADT" against "LAB" gives a
            // negative result.
            return String.Compare(this.Application_name, other.Application_name);
        }
    }
}
