using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DAL;

namespace HL7MAPPING
{
    /// <summary>
    /// The mapping rules of one event type and direction, read from and written to a loaded rules
    /// file (*.HL7KIT), and run against the current database (DAL.DBService must be loaded):
    /// &lt;HL7KIT&gt;&lt;Inbound|Outbound&gt;&lt;Event Type="ADTA01" Response="" StartTable="" StartField=""&gt;
    /// &lt;Rule Alias Segment MessageField SequenceNum Component Repetition SubComponent TableName TableField Comment/&gt;
    /// &lt;ACKRule .../&gt; &lt;OpenedFile Path Active/&gt;&lt;/Event&gt;... A missing attribute is "" or 0.
    /// </summary>
    public class HL7Rules
    {
        private static readonly string[] RuleAttributes = { "Alias", "Segment", "MessageField", "SequenceNum", "Component",
            "Repetition", "SubComponent", "TableName", "TableField", "Comment" };
        private string _connStr;
        private XmlDocument _doc;

        public List<MsgRule> Rules = new List<MsgRule>();
        public List<MsgRule> ACKMappingRules = new List<MsgRule>();
        public List<TableEntry> UsedTables = new List<TableEntry>();
        public List<OpenedMessageFile> OpenedFiles = new List<OpenedMessageFile>();
        /// <summary>
        /// The event types of the loaded file, both directions, in file order
        /// </summary>
        public List<string> Events = new List<string>();
        /// <summary>
        /// The event type of the response to the current event
        /// </summary>
        public string Response = "";
        /// <summary>
        /// Outbound: the table and its numeric key field that a message is built from
        /// </summary>
        public string StartTable = "";
        public string StartField = "";
        public bool IsStartPointValid = true;
        public string PathToXMLs { get; private set; }

        public List<string> UsedTablesNames
        {
            get { return UsedTables.Select(t => t.TableName).ToList(); }
        }

        public HL7Rules(string connStr)
        {
            _connStr = connStr;
            ResetXMLPath();
        }

        /// <summary>
        /// Adds the database's table to UsedTables once; throws when the database has no such table
        /// </summary>
        public void AddTable(string TableName)
        {
            if (FindTableByName(TableName) != null)
                return;
            TableEntry te = DBService.FindTable(TableName);
            if (te == null)
                throw new ApplicationException("Table '" + TableName + "' doesn't exist in the database");
            UsedTables.Add(te);
        }

        public TableEntry FindTableByName(string TableName)
        {
            return UsedTables.FirstOrDefault(t => Same(t.TableName, TableName));
        }

        /// <summary>
        /// The rules of one message field, in repetition, component and subcomponent order
        /// </summary>
        public List<MsgRule> FindAllRulesByMessageInfo(string Alias, string Segment, int SequenceNum)
        {
            return Rules.Where(r => r.Alias == Alias && r.Segment == Segment && r.SequenceNum == SequenceNum)
                .OrderBy(r => r.Repetition).ThenBy(r => r.Component).ThenBy(r => r.SubComponent).ToList();
        }

        public List<MsgRule> FindAllRulesByTableField(string TableName, string TableField)
        {
            return Rules.Where(r => Same(r.TableName, TableName) && Same(r.TableField, TableField)).ToList();
        }

        public void DeleteRule(MsgRule rule)
        {
            Rules.RemoveAll(r => SameRule(r, rule));
        }

        public void DeleteACKRule(MsgRule rule)
        {
            ACKMappingRules.RemoveAll(r => SameRule(r, rule));
        }

        public void DeleteAllRulesByTable(MsgRule rule)
        {
            Rules.RemoveAll(r => Same(r.TableName, rule.TableName));
        }

        public void DeleteAllACKRulesByTable(MsgRule rule)
        {
            ACKMappingRules.RemoveAll(r => Same(r.TableName, rule.TableName));
        }

        public bool IsRulesDefined()
        {
            return Rules.Count > 0;
        }

        /// <summary>
        /// Empties the rules, tables, opened files, response and start point of the current event
        /// </summary>
        public void ResetRules()
        {
            Rules.Clear();
            ACKMappingRules.Clear();
            UsedTables.Clear();
            OpenedFiles.Clear();
            Response = StartTable = StartField = "";
            IsStartPointValid = true;
        }

        /// <summary>
        /// Starts a new, empty rules file with no path
        /// </summary>
        public void ResetXMLPath()
        {
            PathToXMLs = "";
            _doc = new XmlDocument();
            _doc.AppendChild(_doc.CreateElement("HL7KIT"));
            ReloadEvents();
        }

        public void ReloadEvents()
        {
            Events = _doc.DocumentElement.SelectNodes("*/Event").Cast<XmlElement>().Select(e => e.GetAttribute("Type")).Distinct().ToList();
        }

        /// <summary>
        /// Loads a rules file (an empty path gives an empty one); a file that cannot be read leaves an
        /// empty one and its error in err
        /// </summary>
        public void ReloadRulesFromXML(string path, ref string err)
        {
            ResetXMLPath();
            PathToXMLs = path;
            if (path != "")
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);
                    if (doc.DocumentElement.Name != "HL7KIT")
                        throw new ApplicationException("'" + path + "' is not a mapping rules file");
                    _doc = doc;
                }
                catch (Exception ex)
                {
                    err = ex.Message;
                }
            ReloadEvents();
        }

        /// <summary>
        /// Makes the event's rules of the loaded file current; throws, after loading them, when a
        /// table or column they name is not in the database
        /// </summary>
        public void ReadRulesFromLoadedXML(RulesDirection dir, string ev)
        {
            ResetRules();
            XmlElement evEl = FindEvent(dir, ev);
            if (evEl == null)
                return;
            Response = evEl.GetAttribute("Response");
            StartTable = evEl.GetAttribute("StartTable");
            StartField = evEl.GetAttribute("StartField");
            foreach (XmlElement el in evEl.ChildNodes.OfType<XmlElement>())
            {
                if (el.Name == "OpenedFile")
                    OpenedFiles.Add(new OpenedMessageFile(el.GetAttribute("Path"), el.GetAttribute("Active") == "true"));
                else
                    (el.Name == "Rule" ? Rules : ACKMappingRules).Add(new MsgRule(el.GetAttribute("Alias"), el.GetAttribute("Segment"),
                        el.GetAttribute("MessageField"), Number(el, "SequenceNum"), Number(el, "Component"), Number(el, "Repetition"),
                        Number(el, "SubComponent"), el.GetAttribute("TableName"), el.GetAttribute("TableField"), ev, el.GetAttribute("Comment")));
            }
            List<string> missing = new List<string>();
            foreach (MsgRule r in Rules.Where(r => r.TableName != "**CONSTANT**"))
            {
                if (DBService.IsStartPointValid(r.TableName, r.TableField))
                    AddTable(r.TableName);
                else
                    missing.Add(r.TableName + "." + r.TableField);
            }
            if (StartTable != "")
            {
                IsStartPointValid = DBService.IsStartPointValid(StartTable, StartField);
                if (IsStartPointValid)
                    AddTable(StartTable);
            }
            if (missing.Count > 0)
                throw new ApplicationException("The database has no column " + string.Join(", ", missing.Distinct()));
        }

        /// <summary>
        /// Writes the current rules, response, start point and opened files into the loaded file as
        /// the event's; with DropIfEmpty an event without rules is taken out instead
        /// </summary>
        public void SaveRulesToLoadedXML(RulesDirection dir, string ev, bool DropIfEmpty)
        {
            XmlElement old = FindEvent(dir, ev);
            if (old != null)
                old.ParentNode.RemoveChild(old);
            if (DropIfEmpty && Rules.Count == 0 && ACKMappingRules.Count == 0)
                return;
            XmlElement dirEl = (XmlElement)_doc.DocumentElement.SelectSingleNode(dir.ToString())
                ?? (XmlElement)_doc.DocumentElement.AppendChild(_doc.CreateElement(dir.ToString()));
            XmlElement evEl = (XmlElement)dirEl.AppendChild(_doc.CreateElement("Event"));
            evEl.SetAttribute("Type", ev);
            evEl.SetAttribute("Response", Response);
            evEl.SetAttribute("StartTable", StartTable);
            evEl.SetAttribute("StartField", StartField);
            foreach (var r in Rules.Select(r => new { r, tag = "Rule" }).Concat(ACKMappingRules.Select(r => new { r, tag = "ACKRule" })))
            {
                XmlElement el = (XmlElement)evEl.AppendChild(_doc.CreateElement(r.tag));
                object[] values = { r.r.Alias, r.r.Segment, r.r.MessageField, r.r.SequenceNum, r.r.Component, r.r.Repetition,
                    r.r.SubComponent, r.r.TableName, r.r.TableField, r.r.Comment };
                for (int i = 0; i < values.Length; i++)
                    el.SetAttribute(RuleAttributes[i], Convert.ToString(values[i]));
            }
            foreach (OpenedMessageFile f in OpenedFiles)
            {
                XmlElement el = (XmlElement)evEl.AppendChild(_doc.CreateElement("OpenedFile"));
                el.SetAttribute("Path", f.PathToFile);
                el.SetAttribute("Active", f.IsActive ? "true" : "false");
            }
        }

        /// <summary>
        /// Writes the loaded file to its path; throws when there is no path or the write fails
        /// </summary>
        public void SaveToFile()
        {
            if (PathToXMLs == "")
                throw new ApplicationException("The mapping has no file name yet");
            _doc.Save(PathToXMLs);
        }

        public void SaveToFile(string path)
        {
            PathToXMLs = path;
            SaveToFile();
        }

        /// <summary>
        /// The first event type of the direction that has rules, or ""
        /// </summary>
        public string FindFirstEventTypeInLoadedXML(RulesDirection dir)
        {
            XmlElement ev = (XmlElement)_doc.DocumentElement.SelectSingleNode(dir + "/Event[Rule]");
            return ev == null ? String.Empty : ev.GetAttribute("Type");
        }

        /// <summary>
        /// Maps a message (HL7 as HL7Message.WriteXML gives it, or DICOM as DICOMStructure does) into
        /// rows of the current rules' tables; TestMode rolls the rows back
        /// </summary>
        public bool ProceedMessage(string MsgXML, bool TestMode, string messText, string EvType, string SegmentSeparator,
            bool isDICOM, bool InsertNULLs, bool isUTF8, ref HL7ToDBErrorInfo ErrInfo)
        {
            MessageExecutor executor = isDICOM ? new DICOMMessageExecutor(_connStr, this, MsgXML, SegmentSeparator, isUTF8)
                : new HL7MessageExecutor(_connStr, this, false, SegmentSeparator, isUTF8);
            return executor.ProceedMessage(MsgXML, TestMode, messText, EvType, InsertNULLs, ref ErrInfo);
        }

        /// <summary>
        /// Builds a message from the StartTable row whose StartField is StartPointValue, through the
        /// current (outbound) rules; MsgStructXML is the event's structure (WriteMessageStructureToXML)
        /// </summary>
        public bool BuildMessage(long StartPointValue, string MsgStructXML, string SegmentSeparator, bool isUTF8,
            ref string ResultText, ExecuteConfiguration conf, ref HL7ToDBErrorInfo ErrInfo)
        {
            return new HL7MessageExecutor(_connStr, this, true, SegmentSeparator, isUTF8)
                .BuildMessage(StartTable, StartField, StartPointValue, MsgStructXML, ref ResultText, conf, ref ErrInfo);
        }

        private XmlElement FindEvent(RulesDirection dir, string ev)
        {
            return _doc.DocumentElement.SelectNodes(dir + "/Event").Cast<XmlElement>().FirstOrDefault(e => e.GetAttribute("Type") == ev);
        }

        private static int Number(XmlElement el, string name)
        {
            return el.HasAttribute(name) ? Convert.ToInt32(el.GetAttribute(name)) : 0;
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static bool SameRule(MsgRule a, MsgRule b)
        {
            return a.Alias == b.Alias && a.Segment == b.Segment && a.MessageField == b.MessageField && a.SequenceNum == b.SequenceNum
                && a.Component == b.Component && a.Repetition == b.Repetition && a.SubComponent == b.SubComponent
                && Same(a.TableName, b.TableName) && Same(a.TableField, b.TableField);
        }
    }
}
