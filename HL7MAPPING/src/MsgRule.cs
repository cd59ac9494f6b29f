namespace HL7MAPPING
{
    /// <summary>
    /// Inbound maps messages into the database, Outbound builds messages from it. The values are
    /// the int setting LastDirection; ToString() is shown as menu text.
    /// </summary>
    public enum RulesDirection { Inbound, Outbound }

    /// <summary>
    /// One mapping rule: a message field (or a part of it) and a table column. Alias is the
    /// "/"-joined path of the groups above the segment; numbers below 1 mean "not set". For HL7,
    /// SequenceNum is the field's position under its segment in the message XML (MSH starts with
    /// EncodingCharacters at 1); for DICOM, Segment is "" and SequenceNum is the element's tag
    /// (-1001 for the file id). TableName "**CONSTANT**" means TableField holds a literal.
    /// </summary>
    public class MsgRule
    {
        public string Alias { get; set; }
        public string Segment { get; set; }
        public string MessageField { get; set; }
        public int SequenceNum { get; set; }
        public int Component { get; set; }
        public int Repetition { get; set; }
        public int SubComponent { get; set; }
        public string TableName { get; set; }
        public string TableField { get; set; }
        public string EventType { get; set; }
        public string Comment { get; set; }

        public MsgRule(string Alias, string Segment, string MessageField, int SequenceNum, int Component, int Repetition,
            int SubComponent, string TableName, string TableField, string EventType, string Comment)
        {
            this.Alias = Alias;
            this.Segment = Segment;
            this.MessageField = MessageField;
            this.SequenceNum = SequenceNum;
            this.Component = Component;
            this.Repetition = Repetition;
            this.SubComponent = SubComponent;
            this.TableName = TableName;
            this.TableField = TableField;
            this.EventType = EventType;
            this.Comment = Comment;
        }

        /// <summary>
        /// True for the rule of the message's root node, which stores the whole message text
        /// </summary>
        public bool IsEntireMessageRule()
        {
            return Segment == "" && SequenceNum == 0;
        }
    }

    /// <summary>
    /// A message file opened for an event type in the mapper
    /// </summary>
    public class OpenedMessageFile
    {
        public string PathToFile { get; set; }
        public bool IsActive { get; set; }

        public OpenedMessageFile(string PathToFile, bool IsActive)
        {
            this.PathToFile = PathToFile;
            this.IsActive = IsActive;
        }
    }

    /// <summary>
    /// What a node of a message tree (or a table column) carries: its position and the rule it
    /// stands for. FielldIndex is the field's position (the tag for DICOM, -1001 for the file id);
    /// TotalFielldIndex tells the nodes of one tree apart.
    /// </summary>
    public class MessageNodeInfo
    {
        public MsgRule RuleInfo { get; private set; }
        public int FielldIndex { get; private set; }
        public int TotalFielldIndex { get; private set; }

        /// <param name="SegmentIndex">position of the segment in the message (not kept)</param>
        /// <param name="FieldType">HL7 or DICOM type of the node (not kept)</param>
        /// <param name="FieldLength">length of the node's definition (not kept)</param>
        /// <param name="IndexPath">index path of the node in the event structure (not kept)</param>
        public MessageNodeInfo(int FielldIndex, int TotalFielldIndex, int SegmentIndex, string FieldType, string FieldLength,
            string MessageField, string Alias, string Segment, string TableName, string TableField, string Comment,
            int SequenceNum, int Component, int Repetition, int SubComponent, string EventType, string IndexPath)
        {
            this.FielldIndex = FielldIndex;
            this.TotalFielldIndex = TotalFielldIndex;
            RuleInfo = new MsgRule(Alias, Segment, MessageField, SequenceNum, Component, Repetition, SubComponent,
                TableName, TableField, EventType, Comment);
        }

        /// <summary>
        /// One line from the rule alone, e.g. "PID-5.1 (PatientName) -> N_PATIENT.patient_name", with
        /// the arrow from message to table for inbound and ACK rules and the other way for outbound.
        /// </summary>
        public string BuildToolTipText(bool isAck, RulesDirection direction)
        {
            MsgRule r = RuleInfo;
            string msg = r.Segment == "" ? r.MessageField : (r.Alias != "" ? r.Alias + "/" : "") + r.Segment + "-"
                + (r.Segment == "MSH" ? r.SequenceNum + 1 : r.SequenceNum)
                + (r.Repetition > 0 ? "[" + r.Repetition + "]" : "") + (r.Component > 0 ? "." + r.Component : "")
                + (r.SubComponent > 0 ? "." + r.SubComponent : "") + " (" + r.MessageField + ")";
            string table = r.TableName == "**CONSTANT**" ? "'" + r.TableField + "'" : r.TableName + "." + r.TableField;
            return (direction == RulesDirection.Inbound || isAck ? msg + " -> " + table : table + " -> " + msg)
                + (string.IsNullOrEmpty(r.Comment) ? "" : " // " + r.Comment);
        }
    }
}
