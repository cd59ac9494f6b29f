using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Windows.Forms;
using HL7MAPPING;
using CommonControls;
using HL7Library;
using HL7MSG;
using IHL7;
using DicomMappingConfig;

namespace HL7MappingApplication.BL
{
    /// <summary>
    /// Provides to handle HL7/DICOM functions and represents BL for MessageFrame.cs form
    /// </summary>
    public class MessageHandling
    {
        public static StructureSource CurrentSource;
        public static string PathToFlavor;
        public static string SegmentSeparator;
        public static bool IsUTF8;
        /// <summary>
        /// Loads tree of possible for specified entity such as event type or DICOM file
        /// </summary>
        /// <param name="EventType">Event type or Path to DICOM file</param>
        /// <param name="MainLevelOnly">Load flat structure or tree</param>
        /// <returns>XML document representing possible structure of given entity</returns>
        public static XmlDocument LoadMessageStructure(string EventType, bool MainLevelOnly)
        {
            try
            {
                switch (CurrentSource)
                {
                    case StructureSource.HL7:
                        return LoadHL7MessageStructure(EventType);
                    case StructureSource.DICOM:
                        //Load DICOMDefinitions and search ID
                        if (!MainLevelOnly)
                            EventType = AppInfo.dICOMDefinitionsHandler.FindByID(EventType).PathToSource;

                        return DICOMHandler.DICOMStructure.LoadStructure(EventType, true, MainLevelOnly, "0");
                    default:
                        return null;
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        /// <summary>
        /// Returns EventType which is displayed on TestLog in MessageFrame or Actions in CollectionsForm
        /// </summary>
        /// <returns>EventType as string</returns>
        public static string GetEventType()
        {
            string EventType = AppInfo.CurrentEventType;
            if (CurrentSource == StructureSource.DICOM && EventType.Contains("\\"))
                EventType = AppInfo.dICOMDefinitionsHandler.FindIDByPath(EventType);
            return EventType;
        }
        /// <summary>
        /// Returns rule text fot table
        /// </summary>
        /// <param name="msgNodeInfo">MessageNodeInfo which contains rule and position in tree</param>
        /// <returns>Segment name and Field number or (Group, Element number)</returns>
        public static string GetRuleTextForTable(MessageNodeInfo msgNodeInfo)
        {
            string RuleText = msgNodeInfo.RuleInfo.Segment + " " + (msgNodeInfo.RuleInfo.Segment == "MSH" ? (msgNodeInfo.FielldIndex + 1).ToString() : msgNodeInfo.FielldIndex.ToString());
            if (CurrentSource == StructureSource.DICOM)
                if (msgNodeInfo.FielldIndex != -1001)
                {
                    RuleText = msgNodeInfo.FielldIndex.ToString("X8");
                    RuleText = "(" + RuleText.Substring(0, 4) + "," + RuleText.Substring(4, 4) + ")";
                }
                else
                    RuleText = "ID";//Nodeid

            return RuleText;
        }
        /// <summary>
        /// Updates EventType in Inbound direction if source is DICOM
        /// </summary>
        public static void UpdateEventTypeIfNeed()
        {
            if (CurrentSource == StructureSource.DICOM && AppInfo.CurrentEventType.Contains("\\"))
                AppInfo.CurrentEventType = AppInfo.dICOMDefinitionsHandler.FindIDByPath(AppInfo.CurrentEventType);

        }
        /// <summary>
        /// Returns XmlDocument which represents tree of actions in GUI
        /// </summary>
        /// <param name="EventType">If inbound it is EventType, if outbount it is action's text</param>
        /// <returns>XmlDocument which contains all fields in tree</returns>
        private static XmlDocument LoadHL7MessageStructure(string EventType)
        {
            try
            {
                IMessage myMsg = FlavorFactory.CreateFlavor(PathToFlavor, AppInfo.MsgVersion, SegmentSeparator).CreateMessage();
                XmlDocument MsgStructure = new XmlDocument();
                if (EventType != null)
                {
                    MsgStructure.LoadXml(myMsg.WriteMessageStructureToXML(EventType));
                }
                return MsgStructure;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

        }
        /// <summary>
        /// Adds rule in current direction only
        /// </summary>
        /// <param name="ToAdd">MsgRule which should be added</param>
        public static void AddRule(MsgRule ToAdd)
        {

            MsgRule addedRule = new MsgRule(ToAdd.Alias, ToAdd.Segment, ToAdd.MessageField, ToAdd.SequenceNum, ToAdd.Component, ToAdd.Repetition,
            ToAdd.SubComponent, ToAdd.TableName, ToAdd.TableField, ToAdd.EventType, ToAdd.Comment);
            
            AppInfo.CurrentRules.Rules.Add(addedRule);
        }
        /// <summary>
        /// Adds ACK rule in Outbound direction only
        /// </summary>
        /// <param name="ToAdd">MsgRule which should be added as ACK rule</param>
        public static void AddACKRule(MsgRule ToAdd)
        {
            MsgRule addedRule = new MsgRule(ToAdd.Alias, ToAdd.Segment, ToAdd.MessageField, ToAdd.SequenceNum, ToAdd.Component, ToAdd.Repetition,
            ToAdd.SubComponent, ToAdd.TableName, ToAdd.TableField, ToAdd.EventType, ToAdd.Comment);
            AppInfo.CurrentRules.ACKMappingRules.Add(addedRule);
        }
        /// <summary>
        /// Deletes rule with the same: Segment, MessageField, SequenceNum, Component, Repetition, SubComponent, TableName, FieldName
        /// and Table name in Outbound direction
        /// </summary>
        /// <param name="ToDelete">Rule which data should be deleted from Rules collection</param>
        public static void DeleteRule(MsgRule ToDelete)
        {
            AppInfo.CurrentRules.DeleteRule(ToDelete);
        }
        /// <summary>
        /// Deletes ACK rule (Outbound direction) with the same: Segment, MessageField, SequenceNum, Component, Repetition, SubComponent, TableName, FieldName
        /// and Table name in Outbound direction
        /// </summary>
        /// <param name="ToDelete">Rule which data should be deleted from ACKRules collection</param>
        public static void DeleteACKRule(MsgRule ToDelete)
        {
            AppInfo.CurrentRules.DeleteACKRule(ToDelete);
        }
        /// <summary>
        /// Deletes all rules which have table name as in ToDelete in current direction
        /// </summary>
        /// <param name="ToDelete">Rule which Table name in Rules collection should be deleted</param>
        public static void DeleteAllRulesByTable(MsgRule ToDelete)
        {
            AppInfo.CurrentRules.DeleteAllRulesByTable(ToDelete);
        }
        /// <summary>
        /// Deletes all rules which have table name as in ToDelete only in Outbound direction
        /// </summary>
        /// <param name="ToDelete">Rule which Table name in ACK rules collection should be deleted</param>
        public static void DeleteAllACKRulesByTable(MsgRule ToDelete)
        {
            AppInfo.CurrentRules.DeleteAllACKRulesByTable(ToDelete);
        }
        /// <summary>
        /// Deletes rule by index in Rules collection in current direction
        /// </summary>
        /// <param name="Idx">Index of rule to delete</param>
        public static void DeleteRule(int Idx)
        {
            AppInfo.CurrentRules.Rules.RemoveAt(Idx);
        }
        /// <summary>
        /// Checks conditions when test should be run
        /// </summary>
        /// <returns>returns true when test could be performed and false if rules haven't met the requirements</returns>
        public static bool CheckBeforeTest()
        {
            if (AppInfo.CurrentEventType == "")
            {
                AppInfo.ShowMessageForm(Properties.Resources.EventTypeNotSelectedError, "Error", MessageMode.Error);
                return false;
            }

            if (!AppInfo.CurrentRules.IsRulesDefined())
            {
                AppInfo.ShowMessageForm(Properties.Resources.RulesNotExistenceError, "Error", MessageMode.Error);
                return false;
            }
            if (AppInfo.CurrentDirection == RulesDirection.Outbound)
            {
                if (AppInfo.CurrentRules.StartTable == "")
                {
                    AppInfo.ShowMessageForm(Properties.Resources.StartPointNotDefinedError, "Error", MessageMode.Error);
                    return false;
                }
                if (!AppInfo.CurrentRules.IsStartPointValid)
                {
                    AppInfo.ShowMessageForm(Properties.Resources.StartPointNotValid, "Error", MessageMode.Error);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Called from HTTPServer (OnTraffic method). Checks message type, get LogID from message, proceed rules
        /// </summary>
        /// <param name="MessageText">Incoming message</param>
        /// <returns>true if all is successfully proceeded, false otherwise</returns>
        public static bool TestInboundRulesFromMessage(string MessageText, bool InsertNULLs)
        {
            IMessage InMessage = FlavorFactory.CreateFlavor(PathToFlavor, AppInfo.MsgVersion, SegmentSeparator).CreateMessage();

            InMessage.Read(XMessage.FixMessageTextFromGUIOrFile(MessageText, SegmentSeparator)[0]);
            HL7ToDBErrorInfo Info = new HL7ToDBErrorInfo(false);
            if (!AppInfo.CurrentRules.ProceedMessage(InMessage.WriteXML(), AppInfo.InboundRollback, MessageText, InMessage.GetMessageType().Replace("^", ""), SegmentSeparator, false, InsertNULLs, IsUTF8, ref Info))
                throw new ApplicationException(Info.ErrorToDisplay + (Info.SQLText != "" ? Environment.NewLine + Environment.NewLine + "SQL:" + Environment.NewLine + Info.SQLText : ""));

            return true;
        }
        /// <summary>
        /// Runs tests of inbound rules.
        /// </summary>
        /// <param name="PathToMessageFile">Path to HL7 message file used in the test</param>
        public static bool TestInboundRules(string PathToMessageFile, bool InsertNULLs)
        {
            try
            {
                switch (CurrentSource)
                {
                    case StructureSource.HL7:
                        TestHL7InboundRules(PathToMessageFile, InsertNULLs);
                        break;
                    case StructureSource.DICOM:
                        TestDICOMInboundRules(PathToMessageFile);
                        break;
                }
            }
            catch (Exception e)
            {
                throw new ApplicationException(e.Message);
            }
            return true;
        }
        /// <summary>
        /// Reading of DICOM file, execution of rules, error handling
        /// </summary>
        /// <param name="PathToMessageFile">Path to DICOM</param>
        private static void TestDICOMInboundRules(string PathToMessageFile)
        {
            HL7ToDBErrorInfo Info = new HL7ToDBErrorInfo(false);
            XmlDocument xd = DICOMHandler.DICOMStructure.LoadStructure(PathToMessageFile, false, false, DAL.DBService.GetFirstDICOMFileID());
            DICOMDefinition def = AppInfo.dICOMDefinitionsHandler.FindDefinitionByIdentifyingFields(xd);
            if (def == null || def.ID != AppInfo.CurrentEventType)
                throw new ApplicationException(Properties.Resources.DICOMTypeError);
            if (!AppInfo.CurrentRules.ProceedMessage(xd.OuterXml, AppInfo.InboundRollback, "", "", SegmentSeparator, true, false, false, ref Info))
                throw new ApplicationException(Info.ErrorToDisplay + (Info.SQLText != "" ? Environment.NewLine + Environment.NewLine + "SQL:" + Environment.NewLine + Info.SQLText : ""));//also invalid rules
        }
        /// <summary>
        /// Reading of HL7 file, execution of rules, error handling
        /// </summary>
        /// <param name="PathToMessageFile">Path to HL7 file</param>
        private static void TestHL7InboundRules(string PathToMessageFile, bool InsertNULLs)
        {
            using (StreamReader sReadMsg = new StreamReader(PathToMessageFile, IsUTF8 ? System.Text.Encoding.UTF8 : System.Text.Encoding.Default, true))
            {
                string MessageText = sReadMsg.ReadToEnd();
                IMessage InMessage = FlavorFactory.CreateFlavor(PathToFlavor, AppInfo.MsgVersion, SegmentSeparator).CreateMessage();

                string[] Msgs = XMessage.FixMessageTextFromGUIOrFile(MessageText, SegmentSeparator);
                if (Msgs.Length > 1) //test works only with 1 message
                    throw new ApplicationException(Properties.Resources.InTestMultiple);
                InMessage.Read(Msgs[0]);
                if (InMessage.GetMessageType().Replace("^", "") != AppInfo.CurrentEventType) //checks event type of incoming message
                    throw new ApplicationException(Properties.Resources.EventTypeError);

                HL7ToDBErrorInfo Info = new HL7ToDBErrorInfo(false);
                if (!AppInfo.CurrentRules.ProceedMessage(InMessage.WriteXML(), AppInfo.InboundRollback, MessageText, InMessage.GetMessageType().Replace("^", ""), SegmentSeparator, false, InsertNULLs, IsUTF8, ref Info))
                    throw new ApplicationException(Info.ErrorToDisplay + (Info.SQLText != "" ? Environment.NewLine + Environment.NewLine + "SQL:" + Environment.NewLine + Info.SQLText : ""));//also invalid rules
            }//using
        }
        /// <summary>
        /// Runs tests of outbound rules.
        /// </summary>
        /// <param name="StartPointValue">Value in the betginning of the tables (cursor)</param>   
        /// <param name="ResultText">Holds resulting HL7 message</param>           
        public static void TestOutboundRules(long StartPointValue, ref string ResultText)
        {
            HL7ToDBErrorInfo Info = new HL7ToDBErrorInfo(false);
            // defining parameters for MSH segment:
            ExecuteConfiguration cfg = new ExecuteConfiguration("^~\\&", "DALVONEXZiKiT2020", "Contoso Health", "TEST Application", "TEST Facility", "SECURITY", AppInfo.CurrentEventType, "xxxxxxxxxxx", "", "2.5.1", "", "");
            IMessage OutMessage = null;
            try
            {
                OutMessage = FlavorFactory.CreateFlavor(PathToFlavor, AppInfo.MsgVersion, SegmentSeparator).CreateMessage();
                if (!AppInfo.CurrentRules.BuildMessage(StartPointValue, OutMessage.WriteMessageStructureToXML(AppInfo.CurrentEventType), SegmentSeparator, IsUTF8, ref ResultText, cfg, ref Info))
                    throw new ApplicationException(Info.ErrorToDisplay);
                try
                {
                    OutMessage.Read(ResultText);
                }
                catch (Exception e)
                {
                    throw new ApplicationException(Properties.Resources.BuiltMessageError + "\r\n===\r\n" + e.Message);
                }
            }
            catch (Exception e)
            {
                throw new ApplicationException(e.Message);
            }
        }

    }
}
