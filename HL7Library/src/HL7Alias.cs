/*
 * Models a repeatable named group within an HL7 message structure. It keeps its child segments and
 * groups in insertion order, and GetMyXML turns it into an element named after the group. That
 * element carries the group's structure path as an attribute and holds each child's own XML, so
 * nesting in the message becomes nesting in the document.
 */
using System.Collections.Generic;
using System.Xml;

namespace HL7Library
{
    /// <summary>
    /// A named group of segments and groups (for example ORDER or INSURANCE) that may repeat.
    /// </summary>
    public class HL7Alias : IHL7MessageEntity
    {
        /// <summary>
        /// Entities is public, and AddEntity appends to this same list, so both ways of adding keep
        /// one order.
        /// </summary>
        public List<IHL7MessageEntity> Entities = new List<IHL7MessageEntity>();

        public HL7Alias(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public bool IsAlias { get { return true; } }
        public bool Filled { get; set; }
        public string IndexPathInEventStructure { get; set; }
        public int EntitiesCount { get { return Entities.Count; } }

        public void AddEntity(IHL7MessageEntity ent)
        {
            Entities.Add(ent);
        }

        public XmlNode GetMyXML(XmlDocument doc)
        {
            XmlElement alias = doc.CreateElement(Name);
            alias.SetAttribute("path", IndexPathInEventStructure);
            // Children are written in list order, so the XML order follows the order in which
            // entities were added.
            foreach (IHL7MessageEntity ent in Entities)
                alias.AppendChild(ent.GetMyXML(doc));
            return alias;
        }
    }
}
