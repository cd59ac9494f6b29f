using System;
using System.Collections.Generic;
using System.IO;

namespace MessagesListHandler
{
    /// <summary>
    /// Reads a msgRules file. Each line defines one or more event keys (MSH-9 without its
    /// separators, e.g. "ADTA01") and, after a colon, their segments in order, with
    /// NAME( ... ) for a named group that may repeat:
    ///   ADTA01 ADTA04: MSH EVN PID PV1 INSURANCE( IN1 )
    /// Blank lines and lines starting with '#' are skipped.
    /// </summary>
    public class MessagesListParser
    {
        /// <summary>
        /// The event keys in file order.
        /// </summary>
        public List<string> MsgNames = new List<string>();
        /// <summary>
        /// Event key to the text after the colon.
        /// </summary>
        public Dictionary<string, string> Definitions = new Dictionary<string, string>();

        public MessagesListParser(string path)
        {
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line == "" || line.StartsWith("#"))
                    continue;
                int colon = line.IndexOf(':');
                if (colon < 0)
                    throw new FormatException(path + " line " + (i + 1) + ": expected \"event keys: segments\"");
                foreach (string key in line.Substring(0, colon).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    MsgNames.Add(key);
                    Definitions[key] = line.Substring(colon + 1);
                }
            }
        }
    }
}
