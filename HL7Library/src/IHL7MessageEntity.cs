/*
 * Common contract for the segments and aliases that make up a parsed message tree, each with
 * children, fill state and XML output.
 */
using System.Xml;

namespace HL7Library
{
    public interface IHL7MessageEntity
    {
        string Name { get; set; }
        bool IsAlias { get; }
        bool Filled { get; set; }
        string  IndexPathInEventStructure { get; set; } // "." separated segments' indexes in event structure
        int EntitiesCount { get; }
        void AddEntity(IHL7MessageEntity ent);
        XmlNode GetMyXML(XmlDocument doc);
    } 
}
