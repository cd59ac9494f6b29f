namespace HL7Library
{
    /// <summary>
    /// One field of a segment: its definition from segDefs (name, HL7 data type, length) and, in a
    /// parsed or built message, its text as it stands between the field separators.
    /// </summary>
    public class HL7Field
    {
        public string Name;
        public string Type;
        public string Length;
        public string Value = "";
        /// <summary>
        /// ".n", the field's 1-based position in its segment, appended to the segment's path.
        /// </summary>
        public string IndexPathInEventStructure = "";

        public HL7Field(string name, string type, string length)
        {
            Name = name;
            Type = type;
            Length = length;
        }

        public HL7Field(string name, string type, string length, string value, string indexPath)
            : this(name, type, length)
        {
            Value = value;
            IndexPathInEventStructure = indexPath;
        }
    }
}
