/*
 * Reads and migrates the application's settings held in a Configuration object. Static
 * UpgradeConfigFileToVersion methods add missing appSettings keys with defaults. At 2.3 they also
 * build or repair the RemoteApplications section, copy global acknowledgement, version and folder
 * values into its elements, and make sure some element is marked default; each method reports
 * whether it changed anything and saves only on request. An instance wraps one Configuration and
 * exposes typed properties that fall back to fixed defaults when a key is missing or unparsable.
 * Static state holds the process-wide message version, segment separator and a lazily built
 * IFlavor, and the MSH helpers pick the version for a sending application.
 */
using System;
using System.Configuration;
using IHL7;
using System.Collections.Generic;
using MessagesListHandler;
using HL7Library;

namespace HL7MSG
{
    /// <summary>
    /// Instance members read one Configuration and cache its remote-application list, while the
    /// static members work on any Configuration passed in and on process-wide flavor state, so they
    /// can run before an instance exists.
    /// </summary>
    public class ConfigurationHandler
    {
        /// <summary>
        /// The configuration every instance property reads on each access, so later edits to this
        /// same object show up without reloading.
        /// </summary>
        private Configuration _config;
        /// <summary>
        /// Filled on the first access to Remote_Applications_List and kept after that; elements
        /// added to the section later are not in it, though its entries are the section's own
        /// element objects.
        /// </summary>
        private List<RemoteApplicationElement> m_Remote_Applications_List;

        /// <summary>
        /// Adds the hot-folder keys only when absent: both modes off, empty paths and a match-all
        /// filter. Existing values are never overwritten, so running it on an already upgraded file
        /// returns false and does not save. The ref parameter is not reassigned; the passed object
        /// is changed in place.
        /// </summary>
        public static bool UpgradeConfigFileToVersion1_3(ref Configuration config,bool SaveToFile)
        {
            bool ret = false;

            //1.3 - additional settings for hot folders mode
            if (config.AppSettings.Settings["IsIncomingHotFolder"] == null)
            {
                config.AppSettings.Settings.Add("IsIncomingHotFolder", "false");
                ret = true;
            }
            if (config.AppSettings.Settings["IsOutgoingHotFolder"] == null)
            {
                config.AppSettings.Settings.Add("IsOutgoingHotFolder", "false");
                ret = true;
            }
            if (config.AppSettings.Settings["IncomingHotFolderPath"] == null)
            {
                config.AppSettings.Settings.Add("IncomingHotFolderPath", "");
                ret = true;
            }
            if (config.AppSettings.Settings["OutgoingHotFolderPath"] == null)
            {
                config.AppSettings.Settings.Add("OutgoingHotFolderPath", "");
                ret = true;
            }
            if (config.AppSettings.Settings["IncomingHotFolderFilter"] == null)
            {
                config.AppSettings.Settings.Add("IncomingHotFolderFilter", "*.*");
                ret = true;
            }

            //save changes ?
            if (ret && SaveToFile)
                config.Save(ConfigurationSaveMode.Full);

            // True means at least one key was added, even when SaveToFile was false, so a caller
            // can run several steps unsaved and save once.
            return ret;
        }

        /// <summary>
        /// Adds the multiple-destination switch, off, and a MaxMessageLength of 16384, the same
        /// number the MaxMessageLength property falls back to when the key cannot be read.
        /// </summary>
        public static bool UpgradeConfigFileToVersion1_4(ref Configuration config, bool SaveToFile)
        {
            bool ret = false;

            //1.4 - additional settings for multiple destination mode
            if (config.AppSettings.Settings["MultipleDestinations"] == null)
            {
                config.AppSettings.Settings.Add("MultipleDestinations", "false");
                ret = true;
            }
            if (config.AppSettings.Settings["MaxMessageLength"] == null)
            {
                config.AppSettings.Settings.Add("MaxMessageLength", "16384");
                ret = true;
            }

            //save changes ?
            if (ret && SaveToFile)
                config.Save(ConfigurationSaveMode.Full);

            return ret;
        }


        /// <summary>
        /// Adds GetSendingFromIncomingMessage, off, and a SegmentSeparator of "0xD", a
        /// space-separated hex list that GetSegmentSeparator turns into the single character 13,
        /// the same "\r" the SegmentSeparator property falls back to.
        /// </summary>
        public static bool UpgradeConfigFileToVersion2_2(ref Configuration config, bool SaveToFile)
        {
            bool ret = false;

            if (config.AppSettings.Settings["GetSendingFromIncomingMessage"] == null)
            {
                config.AppSettings.Settings.Add("GetSendingFromIncomingMessage", "false");
                ret = true;
            }
            if (config.AppSettings.Settings["SegmentSeparator"] == null)
            {
                config.AppSettings.Settings.Add("SegmentSeparator", "0xD");
                ret = true;
            }

            //save changes ?
            if (ret && SaveToFile)
                config.Save(ConfigurationSaveMode.Full);

            return ret ;
        }

        /// <summary>
        /// Adds the save, direction, mapping and UTF-8 keys, then makes sure a RemoteApplications
        /// section exists and migrates the global remote-application settings into its elements.
        /// The element work reads SendAcknowledge, ReceiveAcknowledge, MsgConfigVersion, the
        /// RemoteApplication* keys and OutgoingHotFolderPath from step 1.3 without null checks, so
        /// those keys must already exist or a NullReferenceException escapes; IsUTF8 is added just
        /// above.
        /// </summary>
        public static bool UpgradeConfigFileToVersion2_3(ref Configuration config, bool SaveToFile)
        {
            bool ret = false;

            //2.3 - additional setting for saving messages
            if (config.AppSettings.Settings["SaveMessages"] == null)
            {
                config.AppSettings.Settings.Add("SaveMessages", "false");
                ret = true;
            }
            if (config.AppSettings.Settings["PathToSaveFiles"] == null)
            {
                config.AppSettings.Settings.Add("PathToSaveFiles", "");
                ret = true;
            }
            if (config.AppSettings.Settings["InboundEnabled"] == null)
            {
                config.AppSettings.Settings.Add("InboundEnabled", "true");
                ret = true;
            }
            if (config.AppSettings.Settings["OutboundEnabled"] == null)
            {
                config.AppSettings.Settings.Add("OutboundEnabled", "true");
                ret = true;
            }
            //Do we need DICOMM mapping
            if (config.AppSettings.Settings["RunDICOMMApping"] == null)
            {
                config.AppSettings.Settings.Add("RunDICOMMApping", "false");
                ret = true;
            }

            //UTF8 support
            if (config.AppSettings.Settings["IsUTF8"] == null)
            {
                config.AppSettings.Settings.Add("IsUTF8", "false");
                ret = true;
            }

            //---- Add the remote applications section
            if (config.Sections == null || config.Sections.Get("RemoteApplications") == null)
            {
                RemoteApplicationsConfigurationHandler rah = new RemoteApplicationsConfigurationHandler();
                // The assembly-qualified type name goes into the section declaration, so once
                // saved the file names RemoteApplicationsConfigurationHandler as the section's
                // type.
                rah.SectionInformation.Type = "HL7MSG.RemoteApplicationsConfigurationHandler,HL7MSG";
                config.Sections.Add("RemoteApplications", rah);
                ret = true;
            }

            RemoteApplicationsConfigurationHandler RemoteAppSection;
            int DefaultElementIndex;
            // RemoteAppSection is the live section object, needed below to append an element when
            // the list is empty; DefaultElementIndex is the last element flagged IsDefault, or -1
            // if none is.
            List<RemoteApplicationElement> RemoteAppslist = Load_Remote_Applications_List(config, out RemoteAppSection, out DefaultElementIndex);
            #region "Move_Remote_Apps_Info"
            if (RemoteAppslist.Count > 0)
            {
                // Set only here or when a matching element is promoted below, never by the
                // fallback that marks the first entry, so it stays null while no default has been
                // found.
                RemoteApplicationElement DefaultRWE = null;
                if (DefaultElementIndex != -1)
                    DefaultRWE = RemoteAppslist[DefaultElementIndex];

                foreach (RemoteApplicationElement oneRWE in RemoteAppslist)
                {
                    // An element with no version of its own takes the global acknowledgement flags
                    // and message version. Empty is the attribute default, so this catches
                    // elements whose file entry never had the attribute.
                    if (oneRWE.AppConfigurationVersion == null || oneRWE.AppConfigurationVersion == "")
                    {
                        // Lowercased first, so "True" counts as true here, unlike the instance
                        // properties, which accept only "true" exactly.
                        oneRWE.SendAcknowledge = (config.AppSettings.Settings["SendAcknowledge"].Value.ToLower() == "true");
                        oneRWE.ReceiveAcknowledge = (config.AppSettings.Settings["ReceiveAcknowledge"].Value.ToLower() == "true");
                        oneRWE.AppConfigurationVersion = config.AppSettings.Settings["MsgConfigVersion"].Value;
                        ret = true;
                    }
                    // Version keeps its attribute default "0.0" until this step stamps "2.3", so
                    // each element is migrated once; a rerun finds "2.3" and leaves the element
                    // alone.
                    if (oneRWE.Version == null || oneRWE.Version == "0.0")
                    {
                        oneRWE.Version = "2.3";

                        oneRWE.SendAcknowledge = (config.AppSettings.Settings["SendAcknowledge"].Value.ToLower() == "true");
                        oneRWE.ReceiveAcknowledge = (config.AppSettings.Settings["ReceiveAcknowledge"].Value.ToLower() == "true");

                        // An output folder already set on the element is kept; only an empty one
                        // takes the global outgoing hot-folder path.
                        if (oneRWE.OutputFolder == null || oneRWE.OutputFolder == "")
                            oneRWE.OutputFolder = config.AppSettings.Settings["OutgoingHotFolderPath"].Value;
                        oneRWE.IsUTF8 = (config.AppSettings.Settings["IsUTF8"].Value.ToLower() == "true");
                        ret = true;
                    }

                    // Promotes the element whose name, host, facility and port all equal the main
                    // RemoteApplication* settings, only while no default is known. Example:
                    // entries A and B, none default, B matching; on A's pass nothing matches and
                    // the fallback marks A; on B's pass DefaultRWE is still null, so A is cleared
                    // and B becomes default.
                    if (DefaultRWE == null &&
                        oneRWE.RemoteApplicationName == config.AppSettings.Settings["RemoteApplicationName"].Value &&
                        oneRWE.RemoteApplicationHostName == config.AppSettings.Settings["RemoteApplicationHostName"].Value &&
                        oneRWE.RemoteApplicationFacility == config.AppSettings.Settings["RemoteApplicationFacility"].Value &&
                        oneRWE.RemoteApplicationPort == config.AppSettings.Settings["RemoteApplicationPort"].Value &&
                        !oneRWE.IsDefault)
                    {
                        RemoteAppslist[0].IsDefault = false;
                        oneRWE.IsDefault = true;
                        DefaultRWE = oneRWE;
                        ret = true;
                    }

                    // The list is reloaded on each pass to read the current IsDefault flags. If
                    // still none is default, the first entry is marked, so after the loop one
                    // entry is default (a later matching entry takes the mark from the first).
                    Load_Remote_Applications_List(config, out RemoteAppSection, out DefaultElementIndex);
                    if (DefaultElementIndex == -1)
                    {
                        RemoteAppslist[0].IsDefault = true;
                        ret = true;
                    }
                }
            }
            else
            {
                // With no elements at all, one is built from the main settings as active, sending,
                // receiving and default, and appended to the section, so the section ends up with
                // one remote application.
                RemoteApplicationElement new_RWE = Create_Remote_Application_From_Main_Data(config);
                RemoteAppSection.RemoteApplications.Add(new_RWE);
                ret = true;
            }
            #endregion
            if (ret && SaveToFile)
                config.Save(ConfigurationSaveMode.Full);

            return ret;
        }

        /// <summary>
        /// The same Configuration given to the constructor and read by every property; callers can
        /// pass it to the static upgrade methods.
        /// </summary>
        public Configuration InitialConfig
        {
            get { return _config; }
        }
        #region Config properties

        /// <summary>
        /// Each property below reads its key on every call and turns any failure, such as a missing
        /// key whose null entry makes .Value throw, into a fixed default; Facility yields "" that
        /// way.
        /// </summary>
        public string Facility
        {
            get
            {
                try
                {
                    return _config.AppSettings.Settings["Facility"].Value;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public string ApplicationName
        {
            get
            {
                try
                {
                    return _config.AppSettings.Settings["ApplicationName"].Value;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Lowercased before comparing, so any casing of "true" is accepted; a missing key gives
        /// false.
        /// </summary>
        public bool GetSendingFromIncomingMessage
        {
            get
            {
                try
                {
                    return (_config.AppSettings.Settings["GetSendingFromIncomingMessage"].Value.ToLower() == "true");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// A missing key or a value Convert.ToInt32 cannot parse, such as "" or "25x", gives 2575.
        /// </summary>
        public int ListenerPort
        {
            get
            {
                try
                {
                    return Convert.ToInt32(_config.AppSettings.Settings["ListenerPort"].Value);
                }
                catch (Exception)
                {
                    return 2575;
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match, so "True" reads as false; a missing key gives true, so
        /// acknowledgements stay on unless the key says otherwise.
        /// </summary>
        public bool SendAcknowledge
        {
            get
            {
                try
                {
                    return (_config.AppSettings.Settings["SendAcknowledge"].Value == "true");
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }

        public bool ReceiveAcknowledge
        {
            get
            {
                try
                {
                    return (_config.AppSettings.Settings["ReceiveAcknowledge"].Value == "true");
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// The key is checked first, so a missing XMLV2 key returns false without going through the
        /// exception path.
        /// </summary>
        public bool IsXMLV2
        {
            get
            {
                try
                {
                    if (_config.AppSettings.Settings["XMLV2"] == null)
                        return false;
                        
                    return (_config.AppSettings.Settings["XMLV2"].Value == "true");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool UnmappedMessagesACK
        {
            get
            {
                try
                {
                    return (_config.AppSettings.Settings["UnmappedACK"].Value == "true");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool LogFullText
        {
            get
            {
                try
                {
                    return (_config.AppSettings.Settings["LogFullText"].Value == "true");
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }

        public string PathToSaveFiles
        {
            get
            {
                try
                {
                    return _config.AppSettings.Settings["PathToSaveFiles"].Value;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public bool SaveMessages
        {
            get
            {
                try
                {
                    return (_config.AppSettings.Settings["SaveMessages"].Value == "true");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// A missing key gives true, and UpgradeConfigFileToVersion2_3 writes "true" when adding
        /// it, so this direction is on either way.
        /// </summary>
        public bool InboundEnabled
        {
            get
            {
                try
                {
                    return (_config.AppSettings.Settings["InboundEnabled"].Value == "true");
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }

        public bool OutboundEnabled
        {
            get
            {
                try
                {
                    return (_config.AppSettings.Settings["OutboundEnabled"].Value == "true");
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Falls back to true when the key is unreadable, while UpgradeConfigFileToVersion2_3
        /// writes "false" when adding it, so a file without the key reads true before that upgrade
        /// and false after it.
        /// </summary>
        public bool RunDICOMMApping
        {
            get
            {
                try
                {
                    return (_config.AppSettings.Settings["RunDICOMMApping"].Value == "true");
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }


        public bool InsertNULLs
        {

            get
            {
                try
                {
                    return (_config.AppSettings.Settings["InsertNULLs"].Value == "true");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Falls back to 0 when the key is missing or not numeric.
        /// </summary>
        public int BasicSecurity
        {
            get
            {
                try
                {
                    return Convert.ToInt32(_config.AppSettings.Settings["BasicSecurity"].Value);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public int OutPollSeconds
        {
            get
            {
                try
                {
                    return Convert.ToInt32(_config.AppSettings.Settings["OutPollSeconds"].Value);
                }
                catch (Exception)
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// Reads key MaxRetries, not the property name; falls back to 3.
        /// </summary>
        public int MaximumRetries
        {
            get
            {
                try
                {
                    return Convert.ToInt32(_config.AppSettings.Settings["MaxRetries"].Value);
                }
                catch (Exception)
                {
                    return 3;
                }
            }
        }

        /// <summary>
        /// Reads key RetryFreq; falls back to 5.
        /// </summary>
        public int RetryFrequency
        {
            get
            {
                try
                {
                    return Convert.ToInt32(_config.AppSettings.Settings["RetryFreq"].Value);
                }
                catch (Exception)
                {
                    return 5;
                }
            }
        }

        /// <summary>
        /// Makes the stored version start with a dot: "251" becomes ".251", ".251" is unchanged. An
        /// empty value makes Substring throw, so it yields "" just like a missing key.
        /// </summary>
        public string MessagesVersion
        {
            get
            {
                try
                {
                    string ver = _config.AppSettings.Settings["MsgConfigVersion"].Value;
                    if (ver.Substring(0, 1) != ".")
                        ver = "." + ver;
                    return ver;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Returned exactly as stored, with no hex decoding, unlike SegmentSeparator.
        /// </summary>
        public string MLPEnvelopePrefix
        {
            get
            {
                try
                {
                    return _config.AppSettings.Settings["MLPEnvelopePrefix"].Value;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public string MLPEnvelopeSuffix
        {
            get
            {
                try
                {
                    return _config.AppSettings.Settings["MLPEnvelopeSuffix"].Value;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Decodes the stored hex list through GetSegmentSeparator; a missing key or a token that
        /// is not hex gives "\r".
        /// </summary>
        public string SegmentSeparator
        {
            get
            {
                try
                {
                    return GetSegmentSeparator(_config.AppSettings.Settings["SegmentSeparator"].Value);
                }
                catch (Exception)
                {
                    return "\r";
                }
            }
        }

        /// <summary>
        /// Splits on single spaces, skips empty tokens and parses each as base 16, where
        /// Convert.ToInt32 accepts an optional 0x prefix. Example: "0xD 0xA" gives 13 and 10, so
        /// the result is "\r\n"; an empty input gives "". A bad token throws to the caller.
        /// </summary>
        public static string GetSegmentSeparator(string hexValues)
        {
            string Ret = "";
            string[] arr = hexValues.Split(' ');
            foreach (string hexValue in arr)
            {
                if (hexValue.Trim() != "")
                {
                    int decValue = Convert.ToInt32(hexValue, 16);
                    string ch = char.ConvertFromUtf32(decValue);
                    // Each non-empty token becomes exactly one char, so the result length equals
                    // the number of tokens.
                    Ret += (char)decValue;
                }
            }
            return Ret;
        }

        public string MappingXMLName
        {
            get
            {
                try
                {
                    return _config.AppSettings.Settings["MappingXMLName"].Value;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public string QueueTableName
        {
            get
            {
                try
                {
                    return _config.AppSettings.Settings["QueueTableName"].Value;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Read from the connectionStrings entry HL7ConnectionString, not appSettings; a missing
        /// entry gives "".
        /// </summary>
        public string ConnectionString
        {
            get
            {

                try
                {
                    return _config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString;
                }
                catch (Exception)
                {
                    return "";
                }

            }
        }

        /// <summary>
        /// Reads key SendConnectionTimeout; 0 when missing or not numeric.
        /// </summary>
        public int SendTimeout
        {
            get
            {
                try
                {
                    return Convert.ToInt32(_config.AppSettings.Settings["SendConnectionTimeout"].Value);

                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Same rule for key ReceiveConnectionTimeout.
        /// </summary>
        public int ReceiveTimeout
        {
            get
            {
                try
                {
                    return Convert.ToInt32(_config.AppSettings.Settings["ReceiveConnectionTimeout"].Value);

                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public int MaxMessageLength
        {
            get
            {
                try
                {
                    return Convert.ToInt32(_config.AppSettings.Settings["MaxMessageLength"].Value);
                }
                catch (Exception)
                {
                    return 16384;
                }
            }
        }

        public bool IsIncomingHotFolder
        {
            get
            {
                try
                {
                    if (_config.AppSettings.Settings["IsIncomingHotFolder"] == null)
                        return false;
                        
                    return (_config.AppSettings.Settings["IsIncomingHotFolder"].Value == "true");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool IsOutgoingHotFolder
        {
            get
            {
                try
                {
                    if (_config.AppSettings.Settings["IsOutgoingHotFolder"] == null)
                        return false;

                    return (_config.AppSettings.Settings["IsOutgoingHotFolder"].Value == "true");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public string IncomingHotFolderPath
        {
            get
            {
                try
                {
                    return _config.AppSettings.Settings["IncomingHotFolderPath"].Value;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Returns "" on failure even though UpgradeConfigFileToVersion1_3 writes "*.*", so a file
        /// that was never upgraded yields an empty filter.
        /// </summary>
        public string IncomingHotFolderFilter
        {
            get
            {
                try
                {
                    return _config.AppSettings.Settings["IncomingHotFolderFilter"].Value;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public string OutgoingHotFolderPath
        {
            get
            {
                try
                {
                    return _config.AppSettings.Settings["OutgoingHotFolderPath"].Value;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public bool MultipleDestinations
        {
            get
            {
                try
                {
                    if (_config.AppSettings.Settings["MultipleDestinations"] == null)
                        return false;
                    return (_config.AppSettings.Settings["MultipleDestinations"].Value == "true");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        #endregion

        #region Certificate Properties
        /// <summary>
        /// Reads key InterConnection; 0 when missing or not numeric.
        /// </summary>
        public int InterconnectionPause
        {
            get
            {
                try
                {
                    return Convert.ToInt32(_config.AppSettings.Settings["InterConnection"].Value);

                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public bool UseTLS
        {
            get
            {
                try
                {

                    if (_config.AppSettings.Settings["UseTLS"] == null)
                        return false;
                    return (_config.AppSettings.Settings["UseTLS"].Value == "true");
                        
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Falls back to 2 when the key is missing or not numeric.
        /// </summary>
        public int CertificatesStore
        {
            get
            {
                try
                {
                    return Convert.ToInt32(_config.AppSettings.Settings["CertificatesStore"].Value);
                }
                catch (Exception)
                {
                    return 2;
                }
            }
        }

        public string HL7CertificateName
        {
            get
            {
                try
                {
                    return _config.AppSettings.Settings["HL7CertificateName"].Value;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public string PathToClientCertificates
        {
            get
            {
                try
                {
                    return _config.AppSettings.Settings["PathToClientCertificates"].Value;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public bool VerifyClientCertificate
        {
            get
            {
                try
                {

                    if (_config.AppSettings.Settings["VerifyClientCertificate"] == null)
                        return false;
                    return (_config.AppSettings.Settings["VerifyClientCertificate"].Value == "true");

                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        //if set to true, than incoming connection remains opened after processing single message
        public bool LeaveConnectionOpened
        {
            get
            {
                try
                {

                    // Reads key ConnOpened rather than the property name.
                    if (_config.AppSettings.Settings["ConnOpened"] == null)
                        return false;
                    return (_config.AppSettings.Settings["ConnOpened"].Value == "true");

                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Global switch; each remote-application element has its own IsUTF8, which
        /// UpgradeConfigFileToVersion2_3 copies from this key when migrating it.
        /// </summary>
        public bool IsUTF8
        {
            get
            {
                try
                {

                    if (_config.AppSettings.Settings["IsUTF8"] == null)
                        return false;
                    return (_config.AppSettings.Settings["IsUTF8"].Value == "true");

                }
                catch (Exception)
                {
                    return false;
                }
            }
        }


        #endregion

        #region "Remote Applications"
        /// <summary>
        /// Loads from _config on first access and reuses the list after that. The
        /// RemoteApplications section must exist; if loading throws, nothing is cached and the next
        /// access tries again.
        /// </summary>
        public List<RemoteApplicationElement> Remote_Applications_List
        {
            get
            {
                if (m_Remote_Applications_List == null)
                {
                    RemoteApplicationsConfigurationHandler RemoteAppSection;
                    int DefaultElementIndex = -1;
                    m_Remote_Applications_List = Load_Remote_Applications_List(_config, out RemoteAppSection, out DefaultElementIndex);
                }
                return m_Remote_Applications_List;
            }
        }

        /// <summary>
        /// Linear search where the first match wins, comparing name and facility trimmed and
        /// lowercased, so " Lab " matches "lab"; host and port play no part. IndexInConfig is the
        /// position in the cached list, which follows section order. Any exception, such as a null
        /// argument or a missing section, is swallowed and gives null with index -1.
        /// </summary>
        public RemoteApplicationElement FindRemoteApplicationByNameAndFacility(string AppName, string AppFacility, out int IndexInConfig)
        {
            IndexInConfig = -1;
            try
            {
                if (Remote_Applications_List == null)
                    throw new ApplicationException("Remote applications list is null in config object");

                RemoteApplicationElement foundRAE = null;

                for (int lpElement = 0; lpElement < Remote_Applications_List.Count; lpElement++)
                {
                    foundRAE = Remote_Applications_List[lpElement];
                    if (foundRAE.RemoteApplicationName.Trim().ToLower() == AppName.Trim().ToLower() &&
                        foundRAE.RemoteApplicationFacility.Trim().ToLower() == AppFacility.Trim().ToLower())
                    {
                        IndexInConfig = lpElement;
                        return foundRAE;
                    }
                }
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Copies the section's elements, in order, into a new list and reports the last one
        /// flagged IsDefault; flags false, true, true give DefaultIndex 2. config must be non-null
        /// and hold the section. The section itself is handed back so callers can append to it.
        /// </summary>
        public static List<RemoteApplicationElement> Load_Remote_Applications_List(Configuration config, out RemoteApplicationsConfigurationHandler RemoteApplicationsConfigurationSection, out int DefaultIndex)
        {
            RemoteApplicationsConfigurationSection = null;
            DefaultIndex = -1;
            if (config != null)
                RemoteApplicationsConfigurationSection = (RemoteApplicationsConfigurationHandler)config.Sections["RemoteApplications"];



            List<RemoteApplicationElement> newList = new List<RemoteApplicationElement>();
            for (int i = 0; i < RemoteApplicationsConfigurationSection.RemoteApplications.Count; i++)
            {
                newList.Add(RemoteApplicationsConfigurationSection.RemoteApplications[i]);
                if (RemoteApplicationsConfigurationSection.RemoteApplications[i].IsDefault)
                    DefaultIndex = i;
            }
            return newList;
        }

        /// <summary>
        /// Builds an element from the single-destination appSettings: active, sending, receiving,
        /// not using its own XML, and default. Missing acknowledgement keys give true, while the
        /// four RemoteApplication* keys, XMLV2, MsgConfigVersion and OutgoingHotFolderPath are read
        /// unchecked and must exist. The element is not added anywhere; the caller appends it.
        /// </summary>
        public static RemoteApplicationElement Create_Remote_Application_From_Main_Data(Configuration config)
        {
            RemoteApplicationElement new_RWE = new RemoteApplicationElement();
            //IsActive
            new_RWE.IsActive = true;
            //Send
            new_RWE.Send = true;
            //Receive
            new_RWE.Receive = true;
            //SendAcknowledge
            if (config.AppSettings.Settings["SendAcknowledge"] != null)
                new_RWE.SendAcknowledge = (config.AppSettings.Settings["SendAcknowledge"].Value == "true");
            else
                new_RWE.SendAcknowledge = true;
            //ReceiveAcknowledge
            if (config.AppSettings.Settings["ReceiveAcknowledge"] != null)
                new_RWE.ReceiveAcknowledge = (config.AppSettings.Settings["ReceiveAcknowledge"].Value == "true");
            else
                new_RWE.ReceiveAcknowledge = true;
            //RemoteApplicationName
            new_RWE.RemoteApplicationName = config.AppSettings.Settings["RemoteApplicationName"].Value;
            //RemoteApplicationFacility
            new_RWE.RemoteApplicationFacility = config.AppSettings.Settings["RemoteApplicationFacility"].Value;
            //RemoteApplicationHostName
            new_RWE.RemoteApplicationHostName = config.AppSettings.Settings["RemoteApplicationHostName"].Value;
            //RemoteApplicationPort
            new_RWE.RemoteApplicationPort = config.AppSettings.Settings["RemoteApplicationPort"].Value;
            //UseSpecificXML
            new_RWE.UseSpecificXML = false;
            //IsXMLV2
            new_RWE.IsXMLV2 = (config.AppSettings.Settings["XMLV2"].Value == "true");
            //AppConfigurationVersion
            new_RWE.AppConfigurationVersion = config.AppSettings.Settings["MsgConfigVersion"].Value;
            //OutputFolder
            new_RWE.OutputFolder = config.AppSettings.Settings["OutgoingHotFolderPath"].Value;
            //IsActive
            new_RWE.IsActive = true;
            //IsDefault
            new_RWE.IsDefault = true;

            return new_RWE;
        }

        #endregion

        #region "Static message version,ParserHandle and functions"
        /// <summary>
        /// Process-wide version with a leading dot, shared by every instance; MsgVersion keeps the
        /// dot, and flv reads this value.
        /// </summary>
        private static string _msgVers = ".251";

        /// <summary>
        /// Used only when flv builds the flavor; setting StaticSegmentSeparator does not clear the
        /// cached flavor, so it must be set before the first flv access to have an effect.
        /// </summary>
        private static string _StaticSegmentSeparator = "\r";
        /// <summary>
        /// Cached flavor, null until the first flv access and cleared whenever MsgVersion changes.
        /// </summary>
        private static IFlavor _flv = null;


        public static string MsgVersion
        {
            get { return _msgVers; }
            set
            {
                // Assigning the stored value does nothing, so the cached flavor survives. The
                // check uses the raw value: setting "251" while ".251" is stored still reassigns,
                // ends as ".251" and clears the flavor. An empty value makes Substring throw.
                if (value != _msgVers)
                {
                    _msgVers = value;
                    if (_msgVers.Substring(0, 1) != ".")
                        _msgVers = "." + _msgVers;
                    //Force flavour reload
                    _flv = null;
                }
            }
        }

        public static string StaticSegmentSeparator
        {
            get { return _StaticSegmentSeparator; }
            set { _StaticSegmentSeparator = value; }
        }

        public static IFlavor flv
        {
            get {
                // Built on first use from the executable's directory, the current version and the
                // separator, then reused until MsgVersion clears it.
                if (_flv == null)
                {
                    // The first command-line argument is the program path; everything through the
                    // last backslash is passed as the directory.
                    string AppPath = Environment.GetCommandLineArgs()[0];
                    _flv = FlavorFactory.CreateFlavor(AppPath.Remove(AppPath.LastIndexOf(@"\") + 1), _msgVers, _StaticSegmentSeparator);
                }
                return _flv; 
            }
        }

        public static string flavourLocation
        {
            get 
            {
                // Same directory flv uses: a path like dir\app.exe yields dir\ with the trailing
                // backslash; with no backslash LastIndexOf gives -1 and the result is empty.
                string AppPath = Environment.GetCommandLineArgs()[0];
                return (AppPath.Remove(AppPath.LastIndexOf(@"\") + 1)); 
            }
        }

        /// <summary>
        /// Returns the element's own version only when an element matching name and facility exists
        /// and has UseSpecificXML set; otherwise the global MessagesVersion. An element with
        /// UseSpecificXML but no version gives "". Errors are rethrown with the application name in
        /// front.
        /// </summary>
        public string GetFlavourForMessageProcessing(string AppName, string AppFacility)
        {
            try
            {
                int AppIDX;
                RemoteApplicationElement RemoteApp = FindRemoteApplicationByNameAndFacility(AppName, AppFacility, out AppIDX);
                if (RemoteApp == null || RemoteApp.UseSpecificXML == false)
                    return MessagesVersion;
                return RemoteApp.AppConfigurationVersion;
            }
            catch (Exception ex)
            {
                throw new Exception(AppName + ", error on getting flavour for additional message processing from config: " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the application name, facility from message header, finds the associated settings and message flavor to be used
        /// Returns the version of messages to be read from incoming message
        /// </summary>
        /// <param name="MessBegin">complete header of the message</param>
        /// <param name="SendAppName">Sending Application name from MSH.3</param>
        /// <param name="SendAppFacility">Sending Facility name from MSH.4</param>
        /// <returns>flavor for processing </returns>
        public string ParseSendingApplicationData(string MessBegin, out string SendAppName, out string SendAppFacility)
        {
            // Starts with the global version, so every path that finds no sender returns it.
            string ret = MessagesVersion;
            SendAppName = string.Empty;
            SendAppFacility = string.Empty;

            //**************************Find sending application rule*******************************//
            int MSHStartPos = MessBegin.IndexOf("MSH");
            // MSH is followed by the field separator and then the four encoding characters, so
            // skipping 9 characters lands on MSH-3. For example, in "MSH|^~\&|LAB|HOSP|..." the
            // name is "LAB" and the facility is "HOSP". A header shorter than that keeps the
            // global version.
            if (MSHStartPos >= 0 && MessBegin.Length >= MSHStartPos + 9)
            {
                // The character right after MSH is taken as the field separator, so headers using
                // something other than | still split correctly.
                char delimer = MessBegin[MSHStartPos + 3];
                MessBegin = MessBegin.Substring(MSHStartPos + 9);
                string[] mshArray = MessBegin.Split(delimer);
                // At least two fields are needed for name and facility; otherwise both outs stay
                // empty and the global version is returned.
                if (mshArray.Length > 1)
                {
                    SendAppName = mshArray[0];
                    SendAppFacility = mshArray[1];
                    ret = GetFlavourForMessageProcessing(SendAppName, SendAppFacility);
                }
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Only stores the configuration; nothing is read or checked until a property is used.
        /// </summary>
        public ConfigurationHandler(Configuration config)
        {
            _config = config;
        }


    }
}
