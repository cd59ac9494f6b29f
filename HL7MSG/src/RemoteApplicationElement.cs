/*
 * Describes one remote application as an element of the RemoteApplications section: its identity
 * (name, facility, host, port), direction and acknowledgement switches, message version and
 * mapping settings, output folder, default flag, migration version and TLS options. Each property
 * keeps its value in the base ConfigurationElement under its attribute name, which
 * System.Configuration reads from and writes to the file. ConfigurationHandler loads these
 * elements, fills them during the 2.3 migration and matches them to incoming messages by name and
 * facility.
 */
using System;
using System.Configuration;

namespace HL7MSG
{
    /// <summary>
    /// IsActive, Send, Receive and the four identity fields are required, so loading an element
    /// that lacks one of them fails; the string defaults are converted to each property's declared
    /// type.
    /// </summary>
    public class RemoteApplicationElement : ConfigurationElement
    {
        #region "DefinableProperties"
        // Create a "IsActive" attribute.
        [ConfigurationProperty("IsActive", DefaultValue = "false", IsRequired = true)]
        public Boolean IsActive
        {
            get { return (Boolean)this["IsActive"]; }
            set { this["IsActive"] = value; }
        }
        // Create a "Send" attribute.
        [ConfigurationProperty("Send", DefaultValue = "false", IsRequired = true)]
        public Boolean Send
        {
            get { return (Boolean)this["Send"]; }
            set { this["Send"] = value; }
        }
        // Create a "Receive" attribute.
        [ConfigurationProperty("Receive", DefaultValue = "false", IsRequired = true)]
        public Boolean Receive
        {
            get { return (Boolean)this["Receive"]; }
            set { this["Receive"] = value; }
        }
        // Create a "SendAck" attribute.
        [ConfigurationProperty("SendAck", DefaultValue = "true", IsRequired = false)]
        public bool SendAcknowledge
        {
            // The file attribute is named SendAck, not SendAcknowledge; ReceiveAcknowledge
            // likewise uses ReceiveAck.
            get { return (bool)this["SendAck"]; }
            set { this["SendAck"] = value; }
        }
        // Create a "ReceiveAck" attribute.
        [ConfigurationProperty("ReceiveAck", DefaultValue = "true", IsRequired = false)]
        public bool ReceiveAcknowledge
        {
            get { return (bool)this["ReceiveAck"]; }
            set { this["ReceiveAck"] = value; }
        }

        /* REMOTE APPLICATION - Uniquely identifies a remote application */
        // Create a "RemoteApplicationName" attribute.
        [ConfigurationProperty("RemoteApplicationName", DefaultValue = "", IsRequired = true)]
        public String RemoteApplicationName
        {
            // Name and facility are what FindRemoteApplicationByNameAndFacility matches on;
            // IsEqual also uses host and port.
            get { return (String)this["RemoteApplicationName"]; }
            set { this["RemoteApplicationName"] = value; }
        }
        // Create a "RemoteApplicationFacility" attribute.
        [ConfigurationProperty("RemoteApplicationFacility", DefaultValue = "", IsRequired = true)]
        public string RemoteApplicationFacility
        {
            get { return (string)this["RemoteApplicationFacility"]; }
            set { this["RemoteApplicationFacility"] = value; }
        }
        // Create a "RemoteApplicationHostName" attribute.
        [ConfigurationProperty("RemoteApplicationHostName", DefaultValue = "", IsRequired = true)]
        public string RemoteApplicationHostName
        {
            get { return (string)this["RemoteApplicationHostName"]; }
            set { this["RemoteApplicationHostName"] = value; }
        }
        // Create a "RemoteApplicationPort" attribute.
        [ConfigurationProperty("RemoteApplicationPort", DefaultValue = "", IsRequired = true)]
        public string RemoteApplicationPort
        {
            get { return (string)this["RemoteApplicationPort"]; }
            set { this["RemoteApplicationPort"] = value; }
        }

        /* HL7 Messages version information */
        //Create a "UseSpecificXML" attribute
        [ConfigurationProperty("UseSpecificXML", DefaultValue = "false", IsRequired = false)]
        public bool UseSpecificXML
        {
            // When false, GetFlavourForMessageProcessing ignores AppConfigurationVersion and uses
            // the global version.
            get { return (bool)this["UseSpecificXML"]; }
            set { this["UseSpecificXML"] = value; }
        }

        //Create a "UseDefaultWhenRuleNotFound" attribute
        [ConfigurationProperty("UseDefaultWhenRuleNotFound", DefaultValue = "false", IsRequired = false)]
        public bool UseDefaultWhenRuleNotFound
        {
            get { return (bool)this["UseDefaultWhenRuleNotFound"]; }
            set { this["UseDefaultWhenRuleNotFound"] = value; }
        }

        //Create a "AppConfigurationVersion" attribute
        [ConfigurationProperty("AppConfigurationVersion", DefaultValue = "", IsRequired = false)]
        public string AppConfigurationVersion
        {
            get
            {
                // Adds a leading dot when missing, so a stored "251" reads as ".251"; empty and
                // null come back unchanged. The setter stores the value raw, so what is read back
                // can differ from what was written.
                string ver = (string)this["AppConfigurationVersion"];
                if (ver != null && ver.Length > 0 && ver.Substring(0, 1) != ".")
                    ver = "." + ver;
                return ver;
            }
            set { this["AppConfigurationVersion"] = value; }
        }

        //Create a "AppMappingFile" attribute
        [ConfigurationProperty("AppMappingFile", DefaultValue = "", IsRequired = false)]
        public string AppMappingFile
        {
            get { return (string)this["AppMappingFile"]; }
            set { this["AppMappingFile"] = value; }
        }

        //Create a "IsXMLV2" attribute
        [ConfigurationProperty("IsXMLV2", DefaultValue = "false", IsRequired = false)]
        public bool IsXMLV2
        {
            // Per-element counterpart of the global XMLV2 key, copied from it by
            // Create_Remote_Application_From_Main_Data.
            get { return (bool)this["IsXMLV2"]; }
            set { this["IsXMLV2"] = value; }
        }

        //Create a "OutputFolder" attribute
        [ConfigurationProperty("OutputFolder", DefaultValue = "", IsRequired = false)]
        public string OutputFolder
        {
            // The 2.3 migration fills this from the global OutgoingHotFolderPath only when it is
            // empty.
            get { return (string)this["OutputFolder"]; }
            set { this["OutputFolder"] = value; }
        }

        // Create a "IsDefault" attribute.
        [ConfigurationProperty("IsDefault", DefaultValue = "false", IsRequired = false)]
        public Boolean IsDefault
        {
            // Several elements can carry the flag; Load_Remote_Applications_List reports the last
            // flagged one as the default index.
            get { return (Boolean)this["IsDefault"]; }
            set { this["IsDefault"] = value; }
        }

        // Create a "Version" attribute.
        [ConfigurationProperty("Version", DefaultValue = "0.0", IsRequired = false)]
        public String Version
        {
            // "0.0" marks an element that UpgradeConfigFileToVersion2_3 has not yet migrated; that
            // step sets "2.3".
            get { return (String)this["Version"]; }
            set { this["Version"] = value; }
        }


        //Create a "IsUTF8" attribute
        [ConfigurationProperty("IsUTF8", DefaultValue = "false", IsRequired = false)]
        public bool IsUTF8
        {
            get { return (bool)this["IsUTF8"]; }
            set { this["IsUTF8"] = value; }
        }

        #endregion

        #region Certificate Properties

        //Create a "UseTLS" attribute
        [ConfigurationProperty("UseTLS", DefaultValue = "false", IsRequired = false)]
        public bool UseTLS
        {
            // Per-element TLS settings, separate from the global UseTLS key in appSettings.
            get { return (bool)this["UseTLS"]; }
            set { this["UseTLS"] = value; }
        }

        //Create a "VerifyRemoteCertificate" attribute
        [ConfigurationProperty("VerifyRemoteCertificate", DefaultValue = "false", IsRequired = false)]
        public bool VerifyRemoteCertificate
        {
            get { return (bool)this["VerifyRemoteCertificate"]; }
            set { this["VerifyRemoteCertificate"] = value; }
        }

        //Create a "RemoteCertificateFileName" attribute
        [ConfigurationProperty("RemoteCertificateFileName", DefaultValue = "", IsRequired = false)]
        public string RemoteCertificateFileName
        {
            get { return (string)this["RemoteCertificateFileName"]; }
            set { this["RemoteCertificateFileName"] = value; }
        }

        #endregion



        /// <summary>
        /// Matches on name, host, facility and port only, with case-sensitive ordinal comparison,
        /// unlike the trimmed, case-insensitive name and facility lookup in ConfigurationHandler.
        /// All other settings are ignored, and a null argument throws.
        /// </summary>
        public bool IsEqual(RemoteApplicationElement compareTo)
        {
            if (this.RemoteApplicationName == compareTo.RemoteApplicationName &&
                    this.RemoteApplicationHostName == compareTo.RemoteApplicationHostName &&
                    this.RemoteApplicationFacility == compareTo.RemoteApplicationFacility &&
                    this.RemoteApplicationPort == compareTo.RemoteApplicationPort)
                return true;
            else
                return false;
        }

    }
}
