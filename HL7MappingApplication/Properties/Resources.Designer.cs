//------------------------------------------------------------------------------
// Strongly typed access to Properties/Resources.resx, in the form the resource designer writes.
//------------------------------------------------------------------------------

namespace HL7MappingApplication.Properties
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("HL7MappingApplication.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string BuiltMessageError { get { return ResourceManager.GetString("BuiltMessageError", Culture); } }
        internal static string CheckConfigurationAlert { get { return ResourceManager.GetString("CheckConfigurationAlert", Culture); } }
        internal static string ClosingWarning { get { return ResourceManager.GetString("ClosingWarning", Culture); } }
        internal static string ConnStringDefineWarning { get { return ResourceManager.GetString("ConnStringDefineWarning", Culture); } }
        internal static string DBStructureNotValid { get { return ResourceManager.GetString("DBStructureNotValid", Culture); } }
        internal static string DICOMTypeError { get { return ResourceManager.GetString("DICOMTypeError", Culture); } }
        internal static string DirectionChangeWarning { get { return ResourceManager.GetString("DirectionChangeWarning", Culture); } }
        internal static string EmptyInitCatalogError { get { return ResourceManager.GetString("EmptyInitCatalogError", Culture); } }
        internal static string EventTypeError { get { return ResourceManager.GetString("EventTypeError", Culture); } }
        internal static string EventTypeNotSelectedError { get { return ResourceManager.GetString("EventTypeNotSelectedError", Culture); } }
        internal static string InTestMultiple { get { return ResourceManager.GetString("InTestMultiple", Culture); } }
        internal static string InboundRuleExistenceWarning { get { return ResourceManager.GetString("InboundRuleExistenceWarning", Culture); } }
        internal static string InvalidFileAlert { get { return ResourceManager.GetString("InvalidFileAlert", Culture); } }
        internal static string InvalidRules { get { return ResourceManager.GetString("InvalidRules", Culture); } }
        internal static string MsgStructureNotValid { get { return ResourceManager.GetString("MsgStructureNotValid", Culture); } }
        internal static string MsgStructureNotValidInbound { get { return ResourceManager.GetString("MsgStructureNotValidInbound", Culture); } }
        internal static string RulesNotExistenceError { get { return ResourceManager.GetString("RulesNotExistenceError", Culture); } }
        internal static string RulesNotValid { get { return ResourceManager.GetString("RulesNotValid", Culture); } }
        internal static string StartPointNotDefinedError { get { return ResourceManager.GetString("StartPointNotDefinedError", Culture); } }
        internal static string StartPointNotValid { get { return ResourceManager.GetString("StartPointNotValid", Culture); } }
        internal static string TestSuccessAlert { get { return ResourceManager.GetString("TestSuccessAlert", Culture); } }
        internal static global::System.Drawing.Bitmap InboundArrow { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("InboundArrow", Culture); } }
        internal static global::System.Drawing.Bitmap OutboundArrow { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("OutboundArrow", Culture); } }
    }
}
