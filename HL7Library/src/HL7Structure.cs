using System;
using System.Collections.Generic;
using IHL7;
using MessagesListHandler;

namespace HL7Library
{
    /// <summary>
    /// A flavor: the event structures of a msgRules file built over the segments of a segDefs
    /// file. Every segment and group gets its index path, the 1-based positions from the top of
    /// the event, e.g. "5.2" for the second item in the fifth.
    /// </summary>
    public class HL7Structure : IFlavor
    {
        private string _msgRulesPath;
        private string _segDefsPath;
        private string _segmentSeparator;
        private Dictionary<string, HL7MessageStructure> _structures;
        private Dictionary<string, List<HL7Field>> _segments;

        public HL7Structure(string msgRulesPath, string segDefsPath, string segmentSeparator)
        {
            _msgRulesPath = msgRulesPath;
            _segDefsPath = segDefsPath;
            _segmentSeparator = segmentSeparator;
            ReloadStructure();
        }

        public IMessage CreateMessage()
        {
            return new HL7Message(this, _segmentSeparator);
        }

        public void ReloadStructure()
        {
            _segments = new SegmentsListParser(_segDefsPath).Segments;
            MessagesListParser rules = new MessagesListParser(_msgRulesPath);
            _structures = new Dictionary<string, HL7MessageStructure>();
            foreach (string key in rules.MsgNames)
            {
                HL7MessageStructure ms = new HL7MessageStructure(key);
                string[] tokens = rules.Definitions[key].Replace("(", " ( ").Replace(")", " ) ")
                    .Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                HL7Alias top = new HL7Alias(key);
                int pos = 0;
                ms.MyErrors = ReadEntities(tokens, ref pos, top, "");
                if (ms.MyErrors == "" && pos < tokens.Length)
                    ms.MyErrors = "Event type " + key + ": ')' without a group in msgRules file";
                ms.Entities = top.Entities;
                _structures[key] = ms;
            }
        }

        /// <summary>
        /// Reads items into parent up to a ')' or the end; returns an error text or "".
        /// </summary>
        private string ReadEntities(string[] tokens, ref int pos, HL7Alias parent, string path)
        {
            while (pos < tokens.Length && tokens[pos] != ")")
            {
                string name = tokens[pos++];
                string itemPath = path + (parent.Entities.Count + 1);
                if (pos < tokens.Length && tokens[pos] == "(")
                {
                    pos++;
                    HL7Alias alias = new HL7Alias(name);
                    alias.IndexPathInEventStructure = itemPath;
                    parent.AddEntity(alias);
                    string error = ReadEntities(tokens, ref pos, alias, itemPath + ".");
                    if (error != "")
                        return error;
                    if (pos++ >= tokens.Length)
                        return "Group " + name + " is not closed in msgRules file";
                }
                else
                {
                    HL7Segment seg = GetSegment(name);
                    if (seg == null)
                        return "Segment " + name + " is not defined in segDefs file";
                    seg.IndexPathInEventStructure = itemPath;
                    parent.AddEntity(seg);
                }
            }
            return "";
        }

        /// <summary>
        /// Keys are event types without separators, e.g. "ADTA01"; null when not defined.
        /// </summary>
        public HL7MessageStructure FindMessageStructureByEventType(string key)
        {
            HL7MessageStructure ms;
            return _structures.TryGetValue(key, out ms) ? ms : null;
        }

        /// <summary>
        /// Why the event's definition cannot be used; "" when it is valid or not defined.
        /// </summary>
        public string FindMessageErrorByEventType(string key)
        {
            HL7MessageStructure ms = FindMessageStructureByEventType(key);
            return ms == null ? "" : ms.MyErrors;
        }

        /// <summary>
        /// A new segment carrying the definition's fields, or null when segDefs lacks the id.
        /// </summary>
        public HL7Segment GetSegment(string id)
        {
            List<HL7Field> fields;
            if (!_segments.TryGetValue(id, out fields))
                return null;
            HL7Segment seg = new HL7Segment(id);
            seg.HL7Fields.AddRange(fields);
            return seg;
        }

        /// <summary>
        /// The structure of an event as XML, its fields empty.
        /// </summary>
        public string GetMyXML(string ev)
        {
            HL7MessageStructure ms = FindMessageStructureByEventType(ev);
            if (ms == null)
                throw new Exception("Event type " + ev + " is not defined in msgRules file");
            return ms.GetMyXML();
        }
    }
}
