using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using DAL;

namespace HL7MAPPING
{
    /// <summary>
    /// What a node of a message XML is for the rules: a mapped field, a segment holding mapped
    /// fields, a group (Undefined) on the way to them, or nothing (None)
    /// </summary>
    public enum NodeType { None, Field, Segment, Undefined }

    /// <summary>
    /// Runs the rules on HL7 messages: a node is matched by its group path, its segment and its
    /// field position; the message's root node by the entire-message rule
    /// </summary>
    public class HL7MessageExecutor : MessageExecutor
    {
        public HL7MessageExecutor(string ConnectionString, HL7Rules Rules, bool FromOutbound, string SegmentSeparator, bool isUTF8)
            : base(ConnectionString, Rules, FromOutbound, SegmentSeparator, isUTF8)
        {
        }

        protected override NodeType WhatIsNodeName(string AliasToCheck, string SegmentToCheck, string FieldToCheck, int FldIdx, ref MsgRule rulEntry)
        {
            // only the root node has index 0
            rulEntry = _msgRules.Rules.FirstOrDefault(r => FldIdx == 0 ? r.IsEntireMessageRule()
                : r.Alias == AliasToCheck && IsRuleOfField(r, SegmentToCheck, FieldToCheck, FldIdx));
            if (rulEntry != null)
                return NodeType.Field;
            rulEntry = _msgRules.Rules.FirstOrDefault(r => r.Alias == AliasToCheck && r.Segment == FieldToCheck);
            if (rulEntry != null)
                return NodeType.Segment;
            string path = AliasToCheck + (AliasToCheck != "" ? "/" : "") + FieldToCheck;
            return _msgRules.Rules.Any(r => r.Alias == path || r.Alias.StartsWith(path + "/")) ? NodeType.Undefined : NodeType.None;
        }

        protected virtual bool IsRuleOfField(MsgRule rule, string SegmentToCheck, string FieldToCheck, int FldIdx)
        {
            return rule.Segment == SegmentToCheck && rule.SequenceNum == FldIdx;
        }
    }

    /// <summary>
    /// Runs the rules on DICOM files as DICOMStructure.LoadStructure writes them: an element is
    /// matched by its "tag" attribute (-1001 for the file id), which its rule keeps in SequenceNum
    /// </summary>
    public class DICOMMessageExecutor : HL7MessageExecutor
    {
        private Dictionary<string, int> _tags = new Dictionary<string, int>();

        public DICOMMessageExecutor(string ConnectionString, HL7Rules Rules, string MsgXML, string SegmentSeparator, bool isUTF8)
            : base(ConnectionString, Rules, false, SegmentSeparator, isUTF8)
        {
            XmlDocument doc = new XmlDocument();
            try { doc.LoadXml(MsgXML); }
            catch (XmlException) { } // ProceedMessage reports it
            // an element's name follows from its tag alone, so the name finds the tag
            foreach (XmlElement el in doc.SelectNodes("//*[@tag]"))
                _tags[el.Name] = Convert.ToInt32(el.GetAttribute("tag"));
        }

        protected override bool IsRuleOfField(MsgRule rule, string SegmentToCheck, string FieldToCheck, int FldIdx)
        {
            int tag;
            return _tags.TryGetValue(FieldToCheck, out tag) && rule.SequenceNum == tag;
        }
    }

    /// <summary>
    /// One column of a row to insert (inbound) or read (outbound)
    /// </summary>
    public class ProceedTableColumn
    {
        public TableColumn ColumnInfo { get; private set; }
        /// <summary>
        /// Inbound: the value as DAL's InsertRow pastes it into SQL: text quoted with its quotes
        /// doubled, numbers bare, dates as built, binary as Base64. Outbound: the database's value.
        /// </summary>
        public string ColumnValue { get; set; }
        /// <summary>
        /// Set by a column that is written into the message as a part of a composed field
        /// </summary>
        public bool Handled { get; set; }

        public ProceedTableColumn(TableColumn Column)
        {
            ColumnInfo = Column;
            ColumnValue = "";
        }

        /// <summary>
        /// Takes a plain value and keeps it as ColumnValue's SQL form; an unset text column gives ''
        /// </summary>
        public string ColumnValueForInboundMessage
        {
            get { return ColumnValue == "" && Kind == 't' ? "''" : ColumnValue; }
            set
            {
                double number;
                // a leading '*' marks a parent row's index, replaced by its key before the insert
                bool bare = Kind == 'b' || Kind == 'd' || Kind == 'n' && (value == "" ||
                    double.TryParse(value.TrimStart('*'), NumberStyles.Float, CultureInfo.InvariantCulture, out number));
                ColumnValue = bare ? value : "'" + value.Replace("'", "''") + "'";
            }
        }

        /// <summary>
        /// 'b'inary, 'd'ate, 'n'umber or 't'ext, from the column's type
        /// </summary>
        private char Kind
        {
            get
            {
                string type = ColumnInfo.ColumnType.ToLower();
                if (type.Contains("binary") || type.Contains("blob") || type.Contains("image"))
                    return 'b';
                if (type.Contains("date") || type.Contains("time"))
                    return 'd';
                return new[] { "int", "float", "double", "real", "decimal", "numeric", "bit", "money" }.Any(type.Contains) ? 'n' : 't';
            }
        }
    }

    /// <summary>
    /// Why a message could not be mapped or built. ForACK leaves database names out of
    /// ErrorToDisplay, as it goes into an ACK.
    /// </summary>
    public class HL7ToDBErrorInfo
    {
        public bool ForACK { get; private set; }
        public string SQLText = "";
        public string FullErrorText = "";
        public string ErrorToDisplay = "";

        public HL7ToDBErrorInfo(bool ForACK)
        {
            this.ForACK = ForACK;
        }
    }

    /// <summary>
    /// The MSH values of an outbound message, in MSH order
    /// </summary>
    public class ExecuteConfiguration
    {
        public string EncodingCharacters { get; private set; }
        public string SendingApplication { get; private set; }
        public string SendingFacility { get; private set; }
        public string ReceivingApplication { get; private set; }
        public string ReceivingFacility { get; private set; }
        public string Security { get; private set; }
        public string EventType { get; private set; }
        public string MessageControlID { get; private set; }
        public string ProcessingID { get; private set; }
        public string VersionID { get; private set; }
        public string SequenceNumber { get; private set; }
        public string ContinuationPointer { get; private set; }

        public ExecuteConfiguration(string EncodingCharacters, string SendingApplication, string SendingFacility,
            string ReceivingApplication, string ReceivingFacility, string Security, string EventType, string MessageControlID,
            string ProcessingID, string VersionID, string SequenceNumber, string ContinuationPointer)
        {
            this.EncodingCharacters = EncodingCharacters;
            this.SendingApplication = SendingApplication;
            this.SendingFacility = SendingFacility;
            this.ReceivingApplication = ReceivingApplication;
            this.ReceivingFacility = ReceivingFacility;
            this.Security = Security;
            this.EventType = EventType;
            this.MessageControlID = MessageControlID;
            this.ProcessingID = ProcessingID;
            this.VersionID = VersionID;
            this.SequenceNumber = SequenceNumber;
            this.ContinuationPointer = ContinuationPointer;
        }
    }

    public static class HL7Formatter
    {
        /// <summary>
        /// Fits a value to its field: a date as outbound rules read it ("yyyyMMddHHmmss.fff") keeps
        /// its date for DT and its time for TM; then the value is cut to the field's length.
        /// </summary>
        public static string FormatValueByHL7Definitions(string Value, string HL7Type, int Length)
        {
            DateTime date;
            if (DateTime.TryParseExact(Value, "yyyyMMddHHmmss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                if (HL7Type == "DT")
                    Value = Value.Substring(0, 8);
                else if (HL7Type == "TM")
                    Value = Value.Substring(8);
            }
            return Length > 0 && Value.Length > Length ? Value.Substring(0, Length) : Value;
        }
    }
}
