using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace HL7Library
{
    /// <summary>
    /// A segment: in a structure it carries the field definitions of segDefs, in a message the
    /// fields read or put. MSH's list starts at MSH-2, unless built in code, where PutField(x, 1)
    /// puts a "FieldSeparator" field first.
    /// </summary>
    public class HL7Segment : IHL7MessageEntity
    {
        public List<HL7Field> HL7Fields = new List<HL7Field>();

        public HL7Segment(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public bool IsAlias { get { return false; } }
        public bool Filled { get; set; }
        public string IndexPathInEventStructure { get; set; }
        public int EntitiesCount { get { return HL7Fields.Count; } }

        public void AddEntity(IHL7MessageEntity ent)
        {
            throw new NotSupportedException("Segment " + Name + " holds fields, not segments or groups");
        }

        /// <summary>
        /// Writes the segment's text: the name, then the separator and value of each field (MSH's
        /// own field-separator field is the separator itself, so it is skipped), then "\r".
        /// </summary>
        public void WriteMe(StringBuilder builder, string fieldSep)
        {
            builder.Append(Name);
            foreach (HL7Field field in HL7Fields)
            {
                if (Name == "MSH" && field.Name.Contains("Separator"))
                    continue;
                builder.Append(fieldSep).Append(field.Value);
            }
            builder.Append("\r");
        }

        /// <summary>
        /// &lt;PID path="3"&gt;&lt;PatientName type="XPN" length="250" path="3.5"&gt;value&lt;/PatientName&gt;...&lt;/PID&gt;
        /// </summary>
        public XmlNode GetMyXML(XmlDocument doc)
        {
            XmlElement seg = doc.CreateElement(Name);
            seg.SetAttribute("path", IndexPathInEventStructure);
            foreach (HL7Field field in HL7Fields)
            {
                XmlElement fld = doc.CreateElement(field.Name);
                fld.SetAttribute("type", field.Type);
                fld.SetAttribute("length", field.Length);
                // A read field holds its whole path, a definition's field ".n" only.
                string path = field.IndexPathInEventStructure;
                fld.SetAttribute("path", path.StartsWith(".") ? IndexPathInEventStructure + path : path);
                fld.InnerText = field.Value;
                seg.AppendChild(fld);
            }
            return seg;
        }
    }
}
