/*
 * Loads modality codes from a text file, one entry per line, keeping only lines with a non-empty
 * code; a missing file yields an empty list.
 */
using System.Collections.Generic;


namespace ModalityWorklistViewer
{
    public class ModalityCodes
    {
        public List<ModalityCodeEntry> ModalityCodeEntries { get; set; }

        public ModalityCodes(string pathToFile)
        {
            this.ModalityCodeEntries = new List<ModalityCodeEntry>();
            if (System.IO.File.Exists(pathToFile))
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(pathToFile))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        ModalityCodeEntry entry = new ModalityCodeEntry(line);
                        // Blank lines give a null Code and tab-only lines an empty one, so both
                        // are skipped.
                        if (entry.Code != null && entry.Code != string.Empty)
                            ModalityCodeEntries.Add(entry);
                    }
                }
            }
        }
    }
}
