using System.Collections.Generic;
using System.Xml;

namespace HL7Library
{
    /// <summary>
    /// The tree of one event: in a flavor the definition from msgRules, in a message the segments
    /// and groups that were read.
    /// </summary>
    public class HL7MessageStructure
    {
        /// <summary>
        /// Why the definition cannot be used, or "" when it is valid.
        /// </summary>
        public string MyErrors = "";
        public List<IHL7MessageEntity> Entities = new List<IHL7MessageEntity>();

        /// <param name="eventKey">the event type without separators, e.g. "ADTA01" (not kept)</param>
        public HL7MessageStructure(string eventKey)
        {
        }

        public void AddEntity(IHL7MessageEntity ent)
        {
            Entities.Add(ent);
        }

        /// <summary>
        /// The tree as XML under a root element "HL7".
        /// </summary>
        public string GetMyXML()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("HL7");
            doc.AppendChild(root);
            foreach (IHL7MessageEntity ent in Entities)
                root.AppendChild(ent.GetMyXML(doc));
            return doc.OuterXml;
        }
    }
}
