using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using HL7Library;
using IHL7;

namespace HL7MSG
{
    /// <summary>
    /// A message version's flavor together with the data-type table (hl7types.xml) that the
    /// HL7 V2.XML encoding needs: segments, fields, components and subcomponents as elements.
    /// </summary>
    public class XMessage
    {
        public const string V2XmlNamespace = "urn:hl7-org:v2xml";

        private IFlavor _flavor;
        private string _segmentSeparator;
        // data type -> the data types of its components; primitive types are absent
        private Dictionary<string, string[]> _types = new Dictionary<string, string[]>();

        public IFlavor Flavor
        {
            get { return _flavor; }
        }

        /// <param name="IsUTF8">not kept: the document is encoded where it is sent (SendAsXMLV2)</param>
        public XMessage(string PathToVers, string MsgVers, string HL7TypesXmlPath, string SegmentSeparator, bool IsUTF8)
        {
            _segmentSeparator = SegmentSeparator;
            _flavor = FlavorFactory.CreateFlavor(PathToVers, MsgVers, SegmentSeparator);
            XmlDocument types = new XmlDocument();
            types.Load(HL7TypesXmlPath);
            foreach (XmlElement type in types.DocumentElement.SelectNodes("Type"))
                _types[type.GetAttribute("name")] = type.InnerText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The message in the HL7 V2.XML encoding: a root element named after the message type
        /// (e.g. ADT_A01), a child per segment, a SEG.n element per field repetition, and TYPE.n
        /// elements for the components and subcomponents of composite data types. Empty fields
        /// and components are left out.
        /// </summary>
        public XmlDocument HL7XMLV2(IMessage message)
        {
            string text = message.ToString();
            string messageType = message.GetMessageType();
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(messageType.Replace("^", "_"), V2XmlNamespace);
            doc.AppendChild(root);
            if (text.Length < 8 || !text.StartsWith("MSH"))
                return doc;

            char fieldSep = text[3];
            char componentSep = text[4], repetitionSep = text[5], subComponentSep = text[7];
            HL7Structure structure = _flavor as HL7Structure;

            string[] segments = text.Split(new string[] { "\r", _segmentSeparator }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string segmentText in segments)
            {
                string[] fields = segmentText.Split(fieldSep);
                string segName = fields[0];
                XmlElement segElement = doc.CreateElement(segName, V2XmlNamespace);
                root.AppendChild(segElement);
                HL7Segment definition = structure != null ? structure.GetSegment(segName) : null;
                bool isMSH = segName == "MSH";
                if (isMSH)
                {
                    AppendText(segElement, segName + ".1", fieldSep.ToString());
                    AppendText(segElement, segName + ".2", fields.Length > 1 ? fields[1] : "");
                }
                for (int f = isMSH ? 2 : 1; f < fields.Length; f++)
                {
                    // MSH counts the field separator as MSH-1, so its text fields start at MSH-2.
                    int fieldNumber = isMSH ? f + 1 : f;
                    string type = FieldType(definition, isMSH ? fieldNumber - 2 : fieldNumber - 1);
                    foreach (string repetition in fields[f].Split(repetitionSep))
                    {
                        if (repetition == "")
                            continue;
                        XmlElement fieldElement = doc.CreateElement(segName + "." + fieldNumber, V2XmlNamespace);
                        segElement.AppendChild(fieldElement);
                        AppendComposite(fieldElement, type, repetition, componentSep, subComponentSep);
                    }
                }
            }
            return doc;
        }

        private static string FieldType(HL7Segment definition, int index)
        {
            if (definition == null || index < 0 || index >= definition.HL7Fields.Count)
                return "";
            return definition.HL7Fields[index].Type;
        }

        private void AppendComposite(XmlElement parent, string type, string value, char separator, char subSeparator)
        {
            string[] componentTypes;
            if (!_types.TryGetValue(type ?? "", out componentTypes))
            {
                parent.InnerText = value;
                return;
            }
            string[] components = value.Split(separator);
            for (int c = 0; c < components.Length; c++)
            {
                if (components[c] == "")
                    continue;
                XmlElement componentElement = parent.OwnerDocument.CreateElement(type + "." + (c + 1), V2XmlNamespace);
                parent.AppendChild(componentElement);
                string componentType = c < componentTypes.Length ? componentTypes[c] : "";
                // Components of a composite component are its subcomponents, split on the
                // subcomponent separator; deeper levels are kept as text.
                if (subSeparator != separator && _types.ContainsKey(componentType))
                    AppendComposite(componentElement, componentType, components[c], subSeparator, subSeparator);
                else
                    componentElement.InnerText = components[c];
            }
        }

        private static void AppendText(XmlElement parent, string name, string value)
        {
            XmlElement element = parent.OwnerDocument.CreateElement(name, V2XmlNamespace);
            element.InnerText = value;
            parent.AppendChild(element);
        }

        /// <summary>
        /// Splits a text from the window or a file into its messages: line ends (CR LF, LF, CR)
        /// become one segment end, empty lines go, a new message starts at each MSH segment, and
        /// every segment ends with SegmentSeparator.
        /// </summary>
        public static string[] FixMessageTextFromGUIOrFile(string MessageText, string SegmentSeparator)
        {
            List<string> messages = new List<string>();
            StringBuilder current = null;
            string[] lines = (MessageText ?? "").Replace("\r\n", "\r").Replace("\n", "\r").Split('\r');
            foreach (string line in lines)
            {
                if (line.Trim() == "")
                    continue;
                if (current == null || line.StartsWith("MSH"))
                {
                    if (current != null)
                        messages.Add(current.ToString());
                    current = new StringBuilder();
                }
                current.Append(line).Append(SegmentSeparator);
            }
            if (current != null)
                messages.Add(current.ToString());
            return messages.ToArray();
        }
    }
}
