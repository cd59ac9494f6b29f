/*
 * AppInfo holds process-wide static state for the mapping application: the loaded configuration,
 * connection details, rule parsers, the current rules direction and event type, and the edit and
 * save flags. config must be assigned before InitAppInfo runs, because every initializer reads app
 * settings and connection strings from it. InitAppInfo resets the edit flags and reads the
 * connection string. It then calls InitMsgVersionAndFlavorDefinitions to resolve the rules folder
 * and message options, and builds the event-type and segment parsers from that folder plus the
 * version suffix. The other helpers write settings back into config, check the queue table, show
 * message dialogs, and name and drop database triggers.
 */
using System;
using System.Collections.Generic;
using HL7MAPPING;
using System.Windows.Forms;
using System.Configuration;
using HL7MSG;
using HL7Library;
using MessagesListHandler;
using DAL;
using System.Data;
using DicomMappingConfig;

namespace HL7MappingApplication.BL
{
   public static class AppInfo
    {
       public static int InteractiveWidth = 321;
       public static int NonInteractiveWidth = 198;

       public static long CurrentInteractiveStartValue = -1;
       public static string CurrentInteractiveEvType = "";
       public static System.Configuration.Configuration config = null;


       public static bool UseLastSaved = true;
       public static bool InboundRollback = true;
      
       public static bool Edited = false;
       public static bool Saved = true;
       public static int QueueTableStatus = 0; //0- Valid, 1-Doesn't exist, 2-Not valid

       /// <summary>
       /// Names of triggers that DeleteOldTriggers drops; that method reads the list but never
       /// clears it.
       /// </summary>
       public static List<string> ListOfTriggersToDelete = new List<string>();
       public static string InitMsgVersionAndFlavorDefinitions(string AppPath)
       {
           // The version gets a leading dot so it can be appended straight onto file names, e.g.
           // "2.5" becomes ".2.5", while an empty value stays empty.
           MsgVersion = config.AppSettings.Settings["MsgConfigVersion"].Value;
           if (MsgVersion.Length > 0 && MsgVersion.Substring(0, 1)!=".")
               MsgVersion = "." + MsgVersion;
           string RulesPath = "";
           RulesPath = config.AppSettings.Settings["RulesPath"].Value;
           // An empty RulesPath setting falls back to the application path.
           if (RulesPath == "")
           {
               RulesPath = AppPath;
           }
           // Ensures a trailing separator so file names can be concatenated, e.g. "C:\Rules"
           // becomes "C:\Rules\".
           if (RulesPath[RulesPath.Length - 1] != '/' && RulesPath[RulesPath.Length - 1] != '\\')
               RulesPath += "\\";
           MessageHandling.PathToFlavor = RulesPath;
           // A missing key or any parsing failure falls back to a carriage return, the standard
           // HL7 segment terminator.
           try
           {
               MessageHandling.SegmentSeparator = ConfigurationHandler.GetSegmentSeparator(config.AppSettings.Settings["SegmentSeparator"].Value);
           }
           catch (Exception Exc)
           {
               MessageHandling.SegmentSeparator = "\r";
           }
           try
           {
               // Only a case-insensitive "true" turns UTF-8 on; a missing key or any other failure
               // leaves it off.
               MessageHandling.IsUTF8 = config.AppSettings.Settings["IsUTF8"].Value.ToString().ToLower() == "true";
           }
           catch (Exception Exc)
           {
               MessageHandling.IsUTF8 = false;
           }
           return RulesPath;
       }

       public static void InitAppInfo(string AppPath)
       {
           Edited = false;
           Saved = true;
           connStr = config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString;
           provName = config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName;
           // Must run before the parsers are built, since it sets MsgVersion and returns the
           // folder they are loaded from.
           string RulesPath = InitMsgVersionAndFlavorDefinitions(AppPath);
           UseLastSaved = config.AppSettings.Settings["UseLast"].Value.ToLower() == "true";
           // If RollbackInboundTest is missing, the exception is swallowed and the previous value
           // is kept.
           try { InboundRollback = config.AppSettings.Settings["RollbackInboundTest"].Value.ToLower() == "true"; }
           catch (Exception Exc) { }

           // E.g. folder "C:\Rules\" with version ".2.5" gives the file "C:\Rules\msgRules.2.5".
           eveTypesParser = new MessagesListParser(RulesPath + "msgRules" + MsgVersion);
           segParser = new SegmentsListParser(RulesPath + "segDefs" + MsgVersion);
           CurrentEventType = "";
           CurrentInbound = "";
           CurrentOutbound = "";
           dICOMDefinitionsHandler = new DICOMDefinitionsHandler();
           // DICOM definitions load from AppPath, not from the resolved rules folder.
           dICOMDefinitionsHandler.LoadData(AppPath);
           InteractiveOutbound = true;
       }

       public static string ConfPath;
       public static string connStr;
       public static string provName;
       public static MessagesListParser eveTypesParser;
       public static SegmentsListParser segParser;
       public static string MsgVersion;

       public static HL7Rules CurrentRules;
       public static RulesDirection CurrentDirection;
       public static bool InteractiveOutbound;
       public static string CurrentEventType;

       public static string CurrentInbound;
       public static string CurrentOutbound;

       public static DICOMDefinitionsHandler dICOMDefinitionsHandler;    

       /// <summary>
       /// Stores the current event type in the slot for the current direction, so inbound and
       /// outbound selections are kept separately.
       /// </summary>
       public static void SetCurrentTypes()
       {
           if(CurrentDirection == RulesDirection.Inbound) CurrentInbound = CurrentEventType;
           else CurrentOutbound = CurrentEventType;
       }

       /// <summary>
       /// Replaces a setting only when its value differs. For a missing key the indexer returns
       /// null, so the Value access throws and the catch adds the key.
       /// </summary>
       public static void ResetOneSettingValue(string keyName, string newValue)
       {
           try
           {
               if (config.AppSettings.Settings[keyName].Value != newValue)
               {
                   config.AppSettings.Settings.Remove(keyName);
                   config.AppSettings.Settings.Add(keyName, newValue);
               }
           }
           catch (Exception)
           {
               config.AppSettings.Settings.Add(keyName, newValue);// first time, when no settings
           }
       }



       /// <summary>
       /// Skipped when no event type is selected; the save uses the event type from
       /// MessageHandling, not CurrentEventType.
       /// </summary>
       public static void UpdateCurrentRulesInXML()
       {
           if (CurrentEventType != "")
           {
               AppInfo.CurrentRules.SaveRulesToLoadedXML(CurrentDirection, MessageHandling.GetEventType(), true);
           }
       }

       /// <summary>
       /// An empty ConnStr falls back to the loaded connection string. QueueTableStatus is set
       /// before each throw so callers can see why: 1 for a null existence result, 2 for a failed
       /// structure check, 0 when both pass.
       /// </summary>
       public static void CheckQueueTable(string ConnStr, string ProvName)
       {
           if (ConnStr == "")
               ConnStr = connStr;

           string QueueTableName = config.AppSettings.Settings["QueueTableName"].Value;
           DataTable Dt = DBService.IfQueueTableExists(ConnStr, ProvName, QueueTableName);
           if (Dt == null)
           {
               QueueTableStatus = 1;
               throw (new ApplicationException(QueueTableName + " table doesn't exist!"));
           }
           if (!DBService.IsQueueTableValid(Dt))
           {              
               QueueTableStatus = 2;                        
               throw (new ApplicationException(QueueTableName + " table structure is not valid!"));
           }
           QueueTableStatus = 0;
       }

       public static System.Windows.Forms.DialogResult ShowMessageForm(string Mssage, string Caption, MessageMode MesMode, bool IsQuest = false, bool IsCancel = false)
       {
           MessageForm Msf = new MessageForm(Caption, Mssage, MesMode, IsQuest, IsCancel);
           // Shown modally; the dialog's result is returned to the caller.
           return Msf.ShowDialog();
       }


       public static string BuildTriggerName(string TblName, string FldName)
       {
           // E.g. event "A01", table "PAT" and field "NAME" give "RZ_A01_PAT_NAME"; the result
           // depends on CurrentEventType at call time.
           return "RZ_" + CurrentEventType + "_" + TblName + "_" + FldName;
       }

       /// <summary>
       /// For each queued name, drops the first matching trigger in each table and removes it from
       /// that table's list. The break leaves the inner foreach right after Remove, because
       /// continuing to enumerate a modified list would throw.
       /// </summary>
       public static void DeleteOldTriggers()
       {
           foreach (string TrigName in ListOfTriggersToDelete)
           {
               foreach (TableEntry Te in DBService.Tables)
               {
                   foreach (Trigger Tr in Te.Triggers)
                   {
                       if (Tr.TriggerName == TrigName)
                       {
                           DBService.DropTrigger("", TrigName);
                           Te.Triggers.Remove(Tr);
                           break;
                       }
                   }
               }
           }
       }
    }
}
