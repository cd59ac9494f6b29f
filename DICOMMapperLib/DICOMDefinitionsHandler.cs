using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DicomMappingConfig
{
    /// <summary>
    /// A kind of DICOM file with its own mapping rules: ID is its event type in the rules file,
    /// PathToSource its template file, whose structure the Mapper shows
    /// </summary>
    public class DICOMDefinition
    {
        public string ID { get; private set; }
        public string PathToSource { get; private set; }
        /// <summary>
        /// Tag (group &lt;&lt; 16 | element) and the value that a file of this kind has in it
        /// </summary>
        internal Dictionary<int, string> IdentifyingFields = new Dictionary<int, string>();

        internal DICOMDefinition(string ID, string PathToSource)
        {
            this.ID = ID;
            this.PathToSource = PathToSource;
        }
    }

    /// <summary>
    /// The DICOM definitions of DICOMDefinitions.xml:
    /// &lt;DICOMDefinitions&gt;&lt;Definition ID="CT" PathToSource="DICOMTemplates/CT.dcm"&gt;
    /// &lt;Field Tag="00080060" Value="CT" /&gt;...&lt;/Definition&gt;...; Tag is hexadecimal, group then element
    /// </summary>
    public class DICOMDefinitionsHandler
    {
        private List<DICOMDefinition> _definitions = new List<DICOMDefinition>();

        /// <summary>
        /// Reads Folder + "DICOMDefinitions.xml"; template paths are taken relative to Folder
        /// </summary>
        public void LoadData(string Folder)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Folder + "DICOMDefinitions.xml");
            _definitions.Clear();
            foreach (XmlElement el in doc.SelectNodes("/DICOMDefinitions/Definition"))
            {
                DICOMDefinition def = new DICOMDefinition(el.GetAttribute("ID"), Folder + el.GetAttribute("PathToSource"));
                foreach (XmlElement field in el.SelectNodes("Field"))
                    def.IdentifyingFields[Convert.ToInt32(field.GetAttribute("Tag"), 16)] = field.GetAttribute("Value");
                _definitions.Add(def);
            }
        }

        /// <summary>
        /// The first definition whose identifying fields all have their values at the main level of a
        /// file loaded by DICOMStructure.LoadStructure; null if none
        /// </summary>
        public DICOMDefinition FindDefinitionByIdentifyingFields(XmlDocument DICOMFile)
        {
            return _definitions.FirstOrDefault(d => d.IdentifyingFields.All(f =>
            {
                XmlNode node = DICOMFile.DocumentElement.SelectSingleNode("*[@tag='" + f.Key + "']");
                return node != null && node.InnerText.Trim() == f.Value;
            }));
        }

        /// <summary>
        /// The definition of an ID; null if none
        /// </summary>
        public DICOMDefinition FindByID(string ID)
        {
            return _definitions.FirstOrDefault(d => d.ID == ID);
        }

        /// <summary>
        /// The ID of the definition whose template is at PathToSource; "" if none
        /// </summary>
        public string FindIDByPath(string PathToSource)
        {
            DICOMDefinition def = _definitions.FirstOrDefault(d =>
                string.Equals(System.IO.Path.GetFullPath(d.PathToSource), System.IO.Path.GetFullPath(PathToSource), StringComparison.OrdinalIgnoreCase));
            return def == null ? "" : def.ID;
        }
    }
}
