using IHL7;

namespace HL7Library
{
    public static class FlavorFactory
    {
        /// <summary>
        /// Loads folder + "msgRules" + ver and folder + "segDefs" + ver; folder ends with a
        /// separator (or is "" for the working folder) and ver is e.g. ".251".
        /// </summary>
        public static IFlavor CreateFlavor(string folder, string ver, string segSep)
        {
            return new HL7Structure(folder + "msgRules" + ver, folder + "segDefs" + ver, segSep);
        }
    }
}
