using IHL7;
using System;
using System.Collections.Generic;
using System.Text;

namespace HL7Library
{
    /// <summary>
    /// Encapsulates represents HL7 messages.
    /// </summary>
    public class HL7Message : IMessage
    {
        /// <summary>
        /// Represents expected message structure.
        /// </summary>
        private HL7Structure _messageStructure ;
        /// <summary>
        /// Sets a value indicating the current segment within read buffer.
        /// </summary>
        private int _CurrentSegmentIndex;
        /// <summary>
        /// Represents entire message structure.
        /// </summary>
        private HL7MessageStructure _message;
        /// <summary>
        /// Represents event type.
        /// </summary>
        private string _MyEventType;
        /// <summary>
        /// Represents the message segment separator (CR - default or others).
        /// </summary>
        private string _SegmentSeparator;

        // Default separators.
        private string FieldSeparator = "|";
        private string ComponentSeparator = "^";
        private string RepetitionSeparator = "~";
        private string SubComponentSeparator = "&";
        private string EscapeSeparator = "\\";

        /// <summary>
        /// Gets message structure.
        /// </summary>
        public IFlavor MessageStructure
        {
            get
            {
                return _messageStructure;
            }
        }

        public string MyEventType
        {
            get { return _MyEventType; }
        }

        private List<HL7Segment> _allSegments = new List<HL7Segment>();
 
        public HL7Message(HL7Structure messageStructure, string SegmentSeparator)
        {
            _messageStructure = messageStructure;
            _SegmentSeparator = SegmentSeparator;
        }

        public void Read(string messageText)
        {
            _allSegments.Clear();
            // The event type is taken from MSH-9 as it stands, for example "ADT^A01" or
            // "ADT^A01^ADT_A01", and the separators found there replace the defaults for the rest
            // of this message.
            _MyEventType = FindMessageTypeAndSeparators(messageText);

            int firstDivider = _MyEventType.IndexOf(ComponentSeparator);
            int lastDivider = _MyEventType.LastIndexOf(ComponentSeparator);
            // With three components, such as "ADT^A01^ADT_A01", only the part before the last
            // separator is kept, giving "ADT^A01"; two components pass through unchanged.
            if (firstDivider != lastDivider) //it happen if version exists
                _MyEventType = _MyEventType.Substring(0, lastDivider);

            // Find the message structure
            string evType = _MyEventType.Replace(ComponentSeparator, "");

            HL7MessageStructure ms = _messageStructure.FindMessageStructureByEventType(evType);
            if (ms == null)
            {
                // Event type is absent in message structure
                string msg = _messageStructure.FindMessageErrorByEventType(evType);
                // A structure that is absent but has a recorded error is rejected with that error,
                // as a found structure carrying errors is below.
                if (msg != "")
                {
                    // the structure is contains error
                    throw new ReadException(msg, StatusCode.SEG_MISSING, 0);
                }
                throw new ReadException("Event type " + evType + ". Structure definition is not defined in msgRules file"
                    , StatusCode.BAD_MSG_TYPE, 0);
            }
            // A structure that was found but carries errors is rejected with SEG_MISSING at
            // position 0.
            if (ms.MyErrors != null && ms.MyErrors != "")
                // the structure is contains error
                throw new ReadException(ms.MyErrors, StatusCode.SEG_MISSING, 0);

            // The event name drops its component separators, so "ADT^A01" becomes "ADTA01", the
            // same key that was used for the lookup.
            _message = new HL7MessageStructure(_MyEventType.Replace(ComponentSeparator, ""));
            ParseMessage(messageText, ms);
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            foreach(HL7Segment segment in _allSegments)
            {
                // Segments are written in the order they were parsed or inserted, each joined with
                // the current field separator.
                segment.WriteMe(builder, FieldSeparator);
            }
            return builder.ToString();
        }

        public void Read(byte[] data, bool isUTF8)
        { 
            string MessageText = "";
            if (isUTF8)
                MessageText = Encoding.UTF8.GetString(data);
            else 
                MessageText = Encoding.Default.GetString(data);
            
            // Line endings are normalised before parsing, so text pasted from an editor parses the
            // same way as wire data.
            Read(FixMessageTextFromGUIOrFile(MessageText)); 
        }

        private string FixMessageTextFromGUIOrFile(string MessText)
        {
            //if some text from gui or file use it instead of segment separator this code is used
            string fixedText = MessText.Replace("\r\n", "\r");
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < fixedText.Length; i++)
            {
                if (fixedText[i] == '\r') // uniquize '\r' if user add "empty line" to the end
                {
                    if (i < fixedText.Length-1 && fixedText[i + 1]!='\r')
                       builder.Append("\r");
                }
                else
                    builder.Append(fixedText[i]);
            }
            fixedText = builder.ToString();
            // The text always ends with CR, so the last segment is terminated; empty input stays
            // empty.
            if (fixedText.Length > 0 && fixedText[fixedText.Length - 1] != '\r')
                fixedText += "\r";
            // Every CR is turned into the configured separator, so the parser only ever splits on
            // that separator.
            if (_SegmentSeparator != "\r")
               fixedText = fixedText.Replace("\r", _SegmentSeparator);
            return fixedText;
        }

        public string ReadFirstSegm()
        {
            _CurrentSegmentIndex = 0;
            return GetCurrentSegmentName();
        }

        public string ReadNextSegment()
        {
            _CurrentSegmentIndex++;
            return GetCurrentSegmentName();
        }

        private string GetCurrentSegmentName()
        {
            // Past the last segment the name comes back as "", which callers use to stop
            // iterating.
            if (_CurrentSegmentIndex < _allSegments.Count)
                return _allSegments[_CurrentSegmentIndex].Name;
            return "";
        }

        /// <summary>
        /// Reads a field value from the segment.
        /// </summary>
        public string ReadFieldValue(int i)
        {
            HL7Segment seg = _allSegments[_CurrentSegmentIndex];
            // The MSH field numbering counts the field separator itself as MSH-1, so in a read MSH
            // MSH-3 sits at list index 1, while in other segments, and in an MSH built with its
            // separator field first, field n sits at index n-1. A field the text left out reads "".
            int index = seg.Name == "MSH" && !seg.HL7Fields[0].Name.Contains("Separator") ? i - 2 : i - 1;
            return index < seg.HL7Fields.Count ? seg.HL7Fields[index].Value : "";
        }

        public string ReadComponentValue(int FieldNum, int RepNum, int CompNum,
            int StructOnly)
        {
            // Empty repetitions and components keep their places, as in "a^^c", whose component 2
            // reads "". RepNum and CompNum are 1-based, and values below 1 are not guarded.
            string[] Reps = ReadFieldValue(FieldNum).Split(new string[] { RepetitionSeparator }, StringSplitOptions.None);
            if (RepNum <= Reps.Length)
            {
                string[] comps = Reps[RepNum - 1].Split(new string[] { ComponentSeparator }, StringSplitOptions.None);
                if (CompNum <= comps.Length)
                    return comps[CompNum - 1];
            }
            return ""; 
        }

        public void InsertSegment(string newSegment)
        {
            _allSegments.Add(new HL7Segment(newSegment));
            // The inserted segment becomes the current one, so PutField and PutComponentN act on
            // it next.
            _CurrentSegmentIndex = _allSegments.Count - 1;
        }

        public void PutField(string newField, int fieldNumber)
        {
            HL7Segment seg = _allSegments[_CurrentSegmentIndex];
            AddFieldsIfNeed(seg, fieldNumber);

            // MSH uses the offset of 2 only when its first stored field is not the separator field
            // added by AddFieldsIfNeed.
            int index = seg.Name == "MSH" && !seg.HL7Fields[0].Name.Contains("Separator") ? fieldNumber - 2 : fieldNumber - 1;
            seg.HL7Fields[index].Value = newField;
        }

        private void AddFieldsIfNeed(HL7Segment seg, int fieldNumber)
        {
            int n = seg.HL7Fields.Count;
            // For MSH the offset of -1 maps the new field at position 0 onto the separator field,
            // which is not in the structure's field list.
            int sep = seg.Name == "MSH" ? -1 : 0;
            if (n < fieldNumber)
            {
                // Padding fields take their names, types and lengths from the segment definition;
                // if the segment has no definition, they are unnamed with a length of "1".
                HL7Segment segm = _messageStructure.GetSegment(seg.Name);
                int add = fieldNumber - seg.HL7Fields.Count;
                for (int i = 0; i < add; i++)
                {
                    string Name = "", Type = "", Length = "1";
                    if (segm != null)
                    {
                        if (n + i + sep >= 0)
                        {
                            var fld = segm.HL7Fields[n + i + sep];
                            Name = fld.Name;
                            Type = fld.Type;
                            Length = fld.Length;
                        }
                        else
                        { //separators field
                            Name = "FieldSeparator";
                            Type = "ST";
                        }
                    }
                    seg.HL7Fields.Add(new HL7Field(Name, Type, Length));
                }
            }
        }

        public void PutComponentN(string newComponent, int fieldNumber, int repNumber)
        {
             
            HL7Segment seg = _allSegments[_CurrentSegmentIndex];
            AddFieldsIfNeed(seg, fieldNumber);
            int index = seg.Name == "MSH" && !seg.HL7Fields[0].Name.Contains("Separator") ? fieldNumber - 2 : fieldNumber - 1;
            // The existing component separators are counted, and separators are appended until
            // there are repNumber of them, so the value lands after component repNumber. For
            // example, on the value "A" with repNumber 2, the text becomes "A^^" and then "A^^X".
            string toAnalize = seg.HL7Fields[index].Value;
            int seps = 0;
            int nextCompSep = toAnalize.IndexOf(this.ComponentSeparator);
            while (nextCompSep >= 0)
            {
                seps++;
                toAnalize = toAnalize.Substring(nextCompSep + 1);
                nextCompSep = toAnalize.IndexOf(this.ComponentSeparator);
            }
            if (repNumber > seps)
            {
                int num = repNumber - seps;
                for (int i = 0; i < num; i++)
                {
                    seg.HL7Fields[index].Value = seg.HL7Fields[index].Value + ComponentSeparator;
                }
            }
            seg.HL7Fields[index].Value = seg.HL7Fields[index].Value + newComponent;

        }

        public string GetMessageType()
        {
            // A message built only through InsertSegment is parsed from its own text on first use,
            // so the type and separators get filled in.
            if (_message == null)
                Read(this.ToString());
            return _MyEventType;
        }

        public int WriteHL7Message(byte[] data, int length, bool isUTF8)
        {
            string MessageText = ToString();
            byte[] newData = isUTF8 ? Encoding.UTF8.GetBytes(MessageText) : Encoding.Default.GetBytes(MessageText);
            // The data buffer must hold all the bytes, and the length argument is not checked.
            for (int i = 0; i < newData.Length; i++)
                data[i] = newData[i];
            return newData.Length;
        }

        public byte[] GetBytes(bool isUTF8)
        {
            string MessageText = ToString();
            return (isUTF8) ? Encoding.UTF8.GetBytes(MessageText) : Encoding.Default.GetBytes(MessageText);            
        }

        public byte[] GetXMLBytes(bool isUTF8 = true)
        {
            string MessageText = WriteXML();
            return (isUTF8) ? Encoding.UTF8.GetBytes(MessageText) : Encoding.Default.GetBytes(MessageText);
        }

        public string WriteXML()
        {
            if (_message == null)
                Read(this.ToString());
            return _message.GetMyXML();
        }

        public string WriteMessageStructureToXML(string EvType)
        {
            try
            {
                return _messageStructure.GetMyXML(EvType);
            }
            catch (Exception e)
            {
                // The original exception is replaced and only its message is kept.
                throw new Exception("Error on writing message structure to XML: " + e.Message);
            }
        }

    #region parse
        private bool ParseMessage(string InputMessText , HL7MessageStructure messStruct)
        {
            //if some text from gui or file use it instead of segment separator this code is used
            string MessageText = InputMessText; 
            // The same normalisation as Read(byte[]) is applied, so direct string input also
            // splits on the configured separator.
            if (_SegmentSeparator != "\r") MessageText = MessageText.Replace("\r", _SegmentSeparator);
            // convert the message into array of strings (segments)
            //  assume that line ends with CR and after the last segment there is a new line empty line
            //  and segment might be like this: "RXD|       | |  MAXELVOLBD010010    | ... "
            string[] segments = MessageText.Split(new string[] { _SegmentSeparator }, StringSplitOptions.None);
            //  append a field separator to segments that have none
            for (int i = 0; i < segments.Length; i++)
            {
                // A bare segment such as "NTE" gets a trailing field separator, so it splits into
                // a name and one empty field.
                if (segments[i].IndexOf(FieldSeparator) == -1 && segments[i].Length >= 3)
                {
                    segments[i] = segments[i] + FieldSeparator;
                }
            }
            int SegmentsIndex = 0;
            bool WrongBefore = false, EventCorrect = false;
            foreach (IHL7MessageEntity entity in messStruct.Entities)
            {
                if (entity.IsAlias) 
                { ParseMessageAlias(entity as HL7Alias, segments, null, ref SegmentsIndex, out WrongBefore); }
                else 
                { ParseMessageSegment(entity as HL7Segment, segments, null, ref SegmentsIndex, out WrongBefore); }
                // When a parse step reports WrongBefore, the loop stops early and the message
                // about the leftover segment changes.
                if (WrongBefore)
                {
                    EventCorrect = true;
                    break;
                }
            }
            // The last array element is allowed to remain, because a message ending with the
            // separator leaves an empty trailing entry.
            if (SegmentsIndex < segments.Length-1)
            {
                if (EventCorrect) // no error in msgRules file
                    throw new Exception("Segment " + segments[SegmentsIndex-1].Substring(0,3) + " is not defined in msgRules file before segment " + segments[SegmentsIndex].Substring(0, 3));
                else
                { if (segments[SegmentsIndex].Length >= 3)
                    {
                        string prevSeg = "";
                        if (SegmentsIndex != 0)
                           prevSeg = segments[SegmentsIndex - 1].Substring(0, 3);
                        // The first unconsumed segment does not fit the structure at that point,
                        // so the message is rejected; leftovers shorter than 3 characters are
                        // ignored.
                        throw new Exception("Segment " + segments[SegmentsIndex].Substring(0, 3)
                          + " is missing in message structure in msgRules file" + (prevSeg!="" ? " after " + prevSeg + " segment" : ""));
                    }
                }
            }
            return true;
        }

        private void ParseMessageAlias(HL7Alias structAlias, string[] segments, IHL7MessageEntity parent, ref int SegmentsIndex, out bool WrongBefore)
        {
            WrongBefore = false;
            // create copy of structure alias
            HL7Alias alias = new HL7Alias(structAlias.Name);
            alias.IndexPathInEventStructure = structAlias.IndexPathInEventStructure;
            foreach (IHL7MessageEntity entity in structAlias.Entities)
            {
                if (entity.IsAlias)
                {
                    ParseMessageAlias(entity as HL7Alias, segments, alias, ref SegmentsIndex, out WrongBefore);
                }
                else
                {
                    if (ParseMessageSegment(entity as HL7Segment, segments, alias, ref SegmentsIndex, out WrongBefore))
                        alias.Filled = true;
                }
            }
            // A group counts as filled if one of its own segments or any nested group that is
            // filled matched.
            if (!alias.Filled)
            {
                foreach (IHL7MessageEntity entity in alias.Entities)
                {
                    if (entity.IsAlias && entity.Filled)
                    {
                        alias.Filled = true;
                        break;
                    }
                }
            }
            if (alias.Filled) AddEntity(alias, parent);
            // see if this alias may repeat
            if (SegmentsIndex < segments.Length && segments[SegmentsIndex] != "")
            {
                bool Found = false;
                string SegName = GetSegmentName(segments[SegmentsIndex]);
                foreach (IHL7MessageEntity entity in alias.Entities)
                {
                    if (entity.IsAlias == false && SegName == entity.Name)
                    {
                        Found = true;
                        break;
                    }
                }
                if (Found)
                    ParseMessageAlias(structAlias, segments, parent, ref SegmentsIndex, out WrongBefore);
            }
        }

        private void AddEntity(IHL7MessageEntity ent, IHL7MessageEntity parent)
        {
            if (parent == null) _message.AddEntity(ent); 
            else parent.AddEntity(ent);
        }


        private bool ParseMessageSegment(HL7Segment structSegment, string[] segments, IHL7MessageEntity parent, ref int SegmentsIndex, out bool WrongBefore )
        {
            WrongBefore = false;
            string SegName;
            bool Filled = false;
            for (int i = SegmentsIndex; i < segments.Length; i++)
            {
                // Empty entries, such as the one after a trailing separator, are skipped.
                if (segments[i] == "") continue;
                SegName = GetSegmentName(segments[i]);
                // The first segment whose name differs ends this entity, so only consecutive
                // segments with the same name are taken.
                if (SegName != structSegment.Name)
                {
                    if (Filled)
                    { 
                        return true; // means that the structure alias is full
                        // and we're exit without error
                    }
                    else 
                    { 
                        return false; //means that the structure alias is empty 
                        // and we've skip checking and go to next seg or al.
                    }
                }
                Filled = true;
                HL7Segment seg = new HL7Segment(SegName);
                seg.IndexPathInEventStructure = structSegment.IndexPathInEventStructure;

                string[] Fields = segments[i].Split(new string[] { this.FieldSeparator }, StringSplitOptions.None); //split segment to components, components are evals separated by divisors (|)

                HL7Field fld;
                int NumStarts = 0;

                // Only fields present in both the definition and the text are stored; extra text
                // fields are dropped, and missing ones are simply not added.
                for (int j = NumStarts; j < structSegment.HL7Fields.Count; j++)
                {
                    if (j + 1 < Fields.Length)
                    {
                        fld = structSegment.HL7Fields[j];                                           //put the value into the message structure
                        // The text index is j+1, because index 0 of the split holds the segment
                        // name.
                        seg.HL7Fields.Add(new HL7Field(fld.Name, fld.Type, fld.Length, Fields[j - NumStarts + 1], seg.IndexPathInEventStructure + fld.IndexPathInEventStructure));
                    }
                }
                AddEntity(seg, parent); //put the segment values under the parent alias
                _allSegments.Add(seg);
                SegmentsIndex = i + 1;
                if (parent!=null && parent is HL7Alias)
                {
                    var al = parent as HL7Alias;
                    // In a group that holds a single segment, each match takes one segment and
                    // returns, so any repetition goes through the group-repeat check in
                    // ParseMessageAlias.
                    if (al.Entities.Count == 1 && al.Entities[0] is HL7Segment)
                        break;
                }
            }
            return Filled;
        }

        //read the encoding characters from MSH
        private void GetSeparatorsFromMSH(string separators)
        {
            ComponentSeparator = @"^";
            RepetitionSeparator = @"~";
            SubComponentSeparator = @"&";
            EscapeSeparator = @"\";
            // The MSH-2 encoding characters are read in the order component, repetition, escape
            // and subcomponent, with any that are missing keeping the default value.
            if (separators.Length > 0) ComponentSeparator = separators[0].ToString();
            if (separators.Length > 1) RepetitionSeparator = separators[1].ToString();
            if (separators.Length > 2) EscapeSeparator = separators[2].ToString();
            if (separators.Length > 3) SubComponentSeparator = separators[3].ToString();
        }

        //find the message type and separators
        private string FindMessageTypeAndSeparators(string messageText)
        {
            string evType = "";
            FieldSeparator = "|";//default value 
            if (GetSegmentName(messageText) == "MSH")
            {
                // The fourth character after spaces are removed is the field separator; for
                // "MSH|^~\&|" that gives "|".
                FieldSeparator = messageText.Replace(" ", "").Substring(3, 1);
                //badly format hl7 messages may not have CR in the End (CR is not segment terminator in hl7)
                int SegEnd = messageText.IndexOf('\r');
                if (SegEnd < 0) SegEnd = messageText.Length;

                string[] fields = messageText.Substring(0, SegEnd).Split(new string[] { this.FieldSeparator }, StringSplitOptions.None);
                if (fields.Length > 1) 
                {
                    GetSeparatorsFromMSH(fields[1]);
                }
                // fields[8] is MSH-9, since fields[0] is "MSH" and the separator itself is MSH-1.
                if (fields.Length > 8)
                {
                    evType = fields[8];  //when MSH contains message type
                }
            }
            return evType;
        }

        private string GetSegmentName(string Src)
        {
            // Text of 3 characters or fewer, even "MSH" alone, returns "", so a segment name needs
            // at least one more character.
            if (Src.Length <= 3)
                return "";
            return Src.TrimStart().Substring(0, 3);
        }

#endregion

    }

}
