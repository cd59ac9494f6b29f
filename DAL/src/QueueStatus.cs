using IHL7;

namespace DAL
{
    /// <summary>
    /// The queue row states that GetMessagesQueue fetches on MSSQL (the triggers insert New_Row)
    /// </summary>
    public enum DB_QUEUE_ROW_STATUS
    {
        New_Row = MessageStatus.Ready, PartlyProcessed = MessageStatus.Failed
    }

    /// <summary>
    /// The queue row states that GetMessagesQueue fetches on SQLite (the triggers insert New)
    /// </summary>
    public enum QueueStatus
    {
        New = MessageStatus.Ready, Error = MessageStatus.Failed
    }
}
