using System;
using System.Collections.Generic;
using System.IO;
using HL7Library;

namespace MessagesListHandler
{
    /// <summary>
    /// Reads a segDefs file: a line holding a segment id alone starts that segment, and each
    /// following line "Name Type Length" defines its next field (MSH from MSH-2 on). Blank lines
    /// and lines starting with '#' are skipped.
    /// </summary>
    public class SegmentsListParser
    {
        /// <summary>
        /// Segment id to its fields in order, each with IndexPathInEventStructure ".n".
        /// </summary>
        public Dictionary<string, List<HL7Field>> Segments = new Dictionary<string, List<HL7Field>>();

        public SegmentsListParser(string path)
        {
            string[] lines = File.ReadAllLines(path);
            List<HL7Field> fields = null;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line == "" || line.StartsWith("#"))
                    continue;
                string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 1)
                    Segments[parts[0]] = fields = new List<HL7Field>();
                else if (parts.Length == 3 && fields != null)
                    fields.Add(new HL7Field(parts[0], parts[1], parts[2], "", "." + (fields.Count + 1)));
                else
                    throw new FormatException(path + " line " + (i + 1) + ": expected a segment id or \"Name Type Length\"");
            }
        }
    }
}
