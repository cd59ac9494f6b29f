/*
 * Parses one line of a modality code list into a code and a display description separated by ***.
 */
namespace ModalityWorklistViewer
{
    public class ModalityCodeEntry
    {
        public string Code { get; set; }
        public string Description { get; set; }

        public ModalityCodeEntry() { }
        public ModalityCodeEntry(string CodeLine)
        {
            string[] Split = { "***" };
            // Empty parts are dropped and tabs stripped: 'A***B' gives Code A and Description 'A -
            // B', while a line without *** leaves Description null.
            string[] Parts = CodeLine.Split(Split, System.StringSplitOptions.RemoveEmptyEntries);
            if (Parts.Length >= 1)
            {
                Code = Parts[0].Replace("\t", "");
                if (Parts.Length >= 2) Description = Code + " - " + Parts[1].Replace("\t", "");
            }
        }
    }
}
