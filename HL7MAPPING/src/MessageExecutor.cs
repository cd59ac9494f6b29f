using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using DAL;
using System.Data;

namespace HL7MAPPING
{
    /// <summary>
    /// This class executes translation of the hl7 message to database entries and construct hl7 message from database.
    /// Class stores one single table from db in proceedTable list if some fields of message are saved in this table.
    /// Proceed table row in the list represents one row in db table.
    /// Real db saving is made only through DAL
    /// </summary>
    public class MessageExecutor
    {
        private string _connectionString;
        protected HL7Rules _msgRules;
        private List<ProceedTable> _ProceedTables;
        private bool _DayBeforeMonth;
        private bool _IsUTF8;

        /// <summary>
        /// Indicates if configuration is filled incorrectly
        /// </summary>
        public bool IsValid { get; set; }

        //Needed to replace because any problem with multiple lines messages parsing.        
        private string _SegmentSeparator = "\r";

        /// <summary>
        /// IsValid is false when the rules or their used tables are missing, or when a used table
        /// entry is null.
        /// </summary>
        public MessageExecutor(string ConnectionString, HL7Rules Rules, bool FromOutbound, string SegmentSeparator, bool isUTF8)
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // This flag records whether the current culture writes the day before the month. For
            // example, "dd/MM/yyyy" becomes "DD/MM/YYYY" in upper case and matches, giving true.
            // "M/d/yyyy" gives false. It is passed to every SetFieldValue call for date
            // conversion.
            _DayBeforeMonth = culture.DateTimeFormat.ShortDatePattern.ToUpper().Contains("DD/MM");
            _IsUTF8 = isUTF8;
            _connectionString = ConnectionString;
            _msgRules = Rules;
            _SegmentSeparator = SegmentSeparator;
            _ProceedTables = new List<ProceedTable>();
            IsValid = LoadTablesToProceed(FromOutbound);
        }

        public static string ConvertFromXMLFormat(string ToConvert)
        {
            // "&amp;" is replaced after "&lt;" and "&gt;", so "&amp;lt;" decodes only one level,
            // to "&lt;", and not to "<".
            return ToConvert.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&quot;", "\"").Replace("&apos;", "'");
        }

        /// <summary>
        /// You can override to do some your additional calculations with saved XML from message (eg.: Time of prescription)
        /// </summary>
        /// <param name="msgXML"></param>
        protected virtual void InsertAdditionalValues(XmlDocument msgXML)
        {
            //You need to overload this method to do additional insert into DB
        }

        /// <summary>
        /// Split message into proceed tables structure and insert records into db. If method finished with error only part of message is saved in DB.
        /// </summary>
        /// <param name="MsgXMLStr">Message(in XML format) to proceed</param>
        /// <param name="TestMode">Test Mode means changes not to be save into db</param>
        /// <param name="messText">Hl7Message</param>
        /// <param name="ErrInfo">Error may be loaded from DB</param>
        /// <returns>
        /// TRUE if everything is OK
        /// false if some error is occured. ErrMessage for this error
        /// </returns>
        public bool ProceedMessage(string MsgXMLStr, bool TestMode, string messText, string EvType, bool InsertNULLs, ref HL7ToDBErrorInfo ErrInfo)
        {
            // The root element name is replaced with the event type, so "<HL7>" and "</HL7>"
            // become for example "<ADT_A01>" and "</ADT_A01>". Rules are matched against that
            // name.
            MsgXMLStr = MsgXMLStr.Replace("HL7>", EvType + ">");
            XmlDocument msgXML = null;
            ErrInfo.SQLText = "";
            try
            {
                msgXML = LoadMsgXML(MsgXMLStr, ref ErrInfo);
                if (msgXML == null)
                    return false;
            }
            catch (Exception ex)
            {
                ErrInfo.FullErrorText = ex.Message;
                ErrInfo.ErrorToDisplay = ex.Message;
                return false;
            }

            if (!FillValuesToDBSaving(msgXML, messText, EvType, ref ErrInfo)) return false;

            InsertAdditionalValues(msgXML);

            bool result = true;
            string SQLText = "";
            try
            {
                DBService.StartTransaction();
                ProceedTable parentTable = null;
                string IDFromParent = "";
                int parentRowNum = 0;

                // _ProceedTables was built by LoadTablesToProceed so that every parent comes
                // before its children, but for tables keyed to each other or to themselves. A
                // child is therefore inserted only after its parent row has
                // received its identity, and the FK resolution above depends on that order.
                foreach (ProceedTable te in _ProceedTables)
                {
                    if (te.ToProceed)
                    {
                        if (te.ToProceed && te.ProceededRows.Count == 0)
                        {
                            TableEntry tableEntry = _msgRules.FindTableByName(te.TableInfo.TableName);
                            te.ProceededRows.Add(new ProceedTableRow(tableEntry.ColumnsList));
                            if (te.TableInfo.FKList.Count > 0)
                            {
                                foreach (ForeignKey FK in te.TableInfo.FKList)
                                {
                                    // The value "*0" is a placeholder and not a key. A leading '*'
                                    // marks the number after it as an index into the parent
                                    // table's ProceededRows. The FK loop below replaces it with
                                    // that parent row's real key before the insert.
                                    te.ProceededRows[te.ProceededRows.Count - 1].SetFieldValue(FK.FK_field, @"*0");
                                }
                            }
                        }
                        foreach (ProceedTableRow tr in te.ProceededRows)
                        {
                            bool FKValid = te.TableInfo.FKList.Count > 0 ? false : true;
                            foreach (ForeignKey FK in te.TableInfo.FKList)
                            {
                                parentTable = FindTableInProceedList(FK.ParentTableName);
                                if (parentTable != null)
                                {
                                    // Removing the '*' leaves the parent row index. For example,
                                    // "*2" selects the third row of the parent table, and that
                                    // row's PK value is copied into this row's FK field.
                                    string stNum = tr.GetFieldValue(FK.FK_field).Replace("*", "");
                                    if (stNum != "" && parentTable.ProceededRows.Count > (parentRowNum = Convert.ToInt32(stNum)))
                                    {
                                        IDFromParent = parentTable.ProceededRows[parentRowNum].GetFieldValue(FK.PK_field);
                                        tr.SetFieldValue(FK.FK_field, IDFromParent);
                                        FKValid = true;
                                    }
                                    else
                                    {
                                        SQLText = "";
                                        throw new ApplicationException("Foreign key field '" + FK.FK_field + "' in the table '" +
                                          te.TableInfo.TableName + "' can not be filled from the message!!!" + "\r\n" +
                                          "No inserting into parent table " + parentTable.TableInfo.TableName);
                                    }
                                }
                                else
                                {
                                    // The parent table is not in the rules here, so the value
                                    // cannot be resolved from a row. A literal value from the
                                    // message is kept and counts as a valid FK. An empty value, or
                                    // a leftover '*' placeholder, is cleared instead.
                                    string val = tr.GetFieldValue(FK.FK_field);
                                    if (val != "" && !val.Contains("*"))
                                    {
                                        tr.SetFieldValue(FK.FK_field, val);
                                        FKValid = true;
                                    }
                                    else
                                        tr.SetFieldValue(FK.FK_field, "");
                                }
                            }
                            if (!FKValid)
                                AddErrorAboutMissingParent(te.TableInfo.TableName, ref ErrInfo, ref result);
                            else
                            {
                                Object Identity = tr.InsertRow(te.TableInfo.TableName, InsertNULLs, _IsUTF8, ref SQLText);
                                ErrInfo.SQLText = SQLText;
                                // The new identity is stored back into the row, so child tables
                                // inserted later read the key the database generated rather than
                                // an empty or placeholder value.
                                if (tr.HasIdentity)
                                    tr.SetNewIdentity(Identity.ToString());
                            }
                        }
                    }
                }
                // In test mode every insert still runs inside the transaction, so SQL and NULL
                // errors are reported just as in a real run. The rollback then discards all of
                // them.
                if (TestMode)
                {
                    try
                    {
                        DBService.RollbackTransaction();
                    }
                    catch (Exception ex)
                    {
                        ErrInfo.ErrorToDisplay += Environment.NewLine + ex.GetType()?.ToString();
                        ErrInfo.FullErrorText += Environment.NewLine + ex.GetType()?.ToString();
                        result = false;
                    }
                }
                else
                {
                    try
                    {
                        DBService.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        ErrInfo.ErrorToDisplay += Environment.NewLine + ex.Message;
                        ErrInfo.FullErrorText += Environment.NewLine + ex.Message;
                        result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrInfo.FullErrorText += Environment.NewLine + ex.Message;
                if (ex is HL7DBNULLException)
                {
                    HL7DBNULLException exNULL = ex as HL7DBNULLException;
                    // The failing table and column are mapped back to the message rule that feeds
                    // them, compared case-insensitively with the column trimmed. Only the first
                    // matching rule is reported, for example "PID-5(PatientName) must have a
                    // value".
                    foreach (MsgRule rul in _msgRules.Rules)
                        if (rul.TableName.ToLower() == exNULL.FailedTable.ToLower() && rul.TableField.ToLower() ==
                                                                  exNULL.FailedColumn.Trim().ToLower())
                        {
                            ErrInfo.ErrorToDisplay +=
                                Environment.NewLine + rul.Segment + "-" + rul.SequenceNum.ToString() + "(" + rul.MessageField +
                                ") must have a value";
                            break;
                        }
                    // When the error goes into an ACK, the database table and column names are
                    // left out. Only the message-level text remains.
                    if (!ErrInfo.ForACK)
                        ErrInfo.ErrorToDisplay += Environment.NewLine + exNULL.FailedTable + "." + exNULL.FailedColumn + " can not be NULL";
                }
                else if (ex is HL7InboudSQLException)
                    ErrInfo.ErrorToDisplay += Environment.NewLine + "Error on insert message into Data Base";
                else
                    ErrInfo.ErrorToDisplay += Environment.NewLine + ex.Message;
                ErrInfo.SQLText = SQLText;
                result = false;
                // Any failure during the inserts rolls back the whole message. A rollback error is
                // added to the texts rather than thrown, so the method still returns false.
                try
                {
                    DBService.RollbackTransaction();
                }
                catch (Exception exRoll)
                {
                    ErrInfo.ErrorToDisplay += Environment.NewLine + exRoll.Message;
                    ErrInfo.FullErrorText += Environment.NewLine + exRoll.Message;
                }
            }
            return result;
        }

        /// <summary>
        /// Method is calling to report about required table
        /// </summary>
        /// <param name="TableName">Name of the table which related to the row(eg. no entry row about patient for this consultation)</param>
        /// <param name="ErrMess">Error message variable to fill</param>
        /// <param name="result">Flag about error. Error could not terminate whole process</param>
        protected virtual void AddErrorAboutMissingParent(string TableName, ref HL7ToDBErrorInfo ErrMess, ref bool result)
        {
            //You need to overload this method to do additional handling
        }

        /// <summary>
        /// Builds HL7 message text from DB taking start value
        /// </summary>
        /// <param name="StartTable">Table where we start. Only this table should have sequential numeric not 0 PK</param>
        /// <param name="StartField">PK field (starting value)</param>
        /// <param name="StartPointValue">Starting point value</param>
        /// <param name="MsgStructXMLStr">Message structure for process. It can be any version - we don't use any fields of structure</param>
        /// <param name="ResultText">Resulted message text</param>
        /// <param name="conf">Outgoing message configuration</param>
        /// <param name="ErrInfo">Error Info</param>
        /// <returns></returns>
        public bool BuildMessage(string StartTable, string StartField, long StartPointValue, string MsgStructXMLStr, ref string ResultText, ExecuteConfiguration conf, ref HL7ToDBErrorInfo ErrInfo)
        {
            // The list holds the names of every node type that forms a segment line: MSH plus each
            // segment that appears in a rule. Every other node name is treated as an alias.
            List<string> NodesUsed = new List<string>();         // Used nodes: segments and MSH
            NodesUsed.Add("MSH");
            foreach (MsgRule rul in _msgRules.Rules)
            {
                if (!NodesUsed.Contains(rul.Segment))
                    NodesUsed.Add(rul.Segment);
            }

            XmlDocument msgXML = null;
            try
            {
                msgXML = LoadMsgXML(MsgStructXMLStr, ref ErrInfo);
                if (msgXML == null)
                    return false;
            }
            catch (Exception ex)
            {
                ErrInfo.ErrorToDisplay = " LoadMsgXML method failed: " + ex.Message;
                ErrInfo.FullErrorText = ex.Message;
                return false;
            }

            try
            {
                if (!FillValuesFromDB(StartTable, StartField, StartPointValue, ref ErrInfo))
                    return false;
            }
            catch (Exception ex)
            {
                ErrInfo.ErrorToDisplay = " FillValuesFromDB method failed: " + ex.Message;
                ErrInfo.FullErrorText = ex.Message;
                return false;
            }
            try
            {
                DeleteUnusedNodes(msgXML, NodesUsed);
            }
            catch (Exception ex)
            {
                ErrInfo.ErrorToDisplay = " DeleteUnusedNodes method failed: " + ex.Message;
                ErrInfo.FullErrorText = ex.Message;
                return false;
            }

            // MSH is filled after unused nodes are removed and before database values are loaded,
            // so rules that map MSH fields still overwrite these configured values.
            FillMSHSegmentFromConfig(msgXML, conf);

            try
            {
                if (!LoadDBValuesToMessageXML(msgXML, NodesUsed, ref ErrInfo))
                    return false;
            }
            catch (Exception ex)
            {
                ErrInfo.ErrorToDisplay = " LoadDBValuesToMessageXML method failed: " + ex.Message;
                ErrInfo.FullErrorText = ex.Message;
                return false;
            }
            // Constants are written after the database values, so a constant overrides any value
            // loaded into the same field.
            FillConstantValues(msgXML);

            msgXML = RestructureXML(MsgStructXMLStr, msgXML, NodesUsed);
            try
            {
                // An empty message text counts as failure.
                if ((ResultText = BuildTextMessageFromXML(msgXML, NodesUsed, ref ErrInfo)) == "")
                    return false;
            }
            catch (Exception ex)
            {
                ErrInfo.ErrorToDisplay = " BuildTextMessageFromXML method failed: " + ex.Message;
                ErrInfo.FullErrorText = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Restructure XML according to message XML structure
        /// </summary>
        /// <param name="MsgStructXMLStr"></param>
        /// <param name="msgXML"></param>
        /// <param name="segNames"></param>
        /// <returns></returns>
        private XmlDocument RestructureXML(string MsgStructXMLStr, XmlDocument msgXML, List<string> segNames)
        {
            XmlDocument result = new XmlDocument();
            result.LoadXml(@"<HL7></HL7>");
            XmlNode Root = result.DocumentElement;
            if (msgXML.DocumentElement != null)
            {
                XmlNode sourceRoot = msgXML.DocumentElement;
                HL7ToDBErrorInfo ErrInfo = new HL7ToDBErrorInfo(false);
                XmlNode struc = LoadMsgXML(MsgStructXMLStr, ref ErrInfo).DocumentElement;
                // The result follows the order of the top-level entries of the message structure,
                // not the order in which the nodes were created. Each entry collects every
                // matching node from the filled document.
                foreach (XmlNode structNode in struc.ChildNodes)
                {

                    // Segment nodes are moved as they are. Any other name is an alias and is
                    // rebuilt with RestructureAlias, keeping only children linked to it.
                    if (segNames.Contains(structNode.Name))   //segment name
                    {
                        List<XmlNode> lst = new List<XmlNode>();
                        for (int i = 0; i < sourceRoot.ChildNodes.Count; i++)
                            lst.Add(sourceRoot.ChildNodes[i]);
                        LoadNodesFromSource(Root, lst, result, structNode, false, "", sourceRoot, segNames);
                    }
                    else
                    {
                        XmlNodeList lst = sourceRoot.SelectNodes(structNode.Name);
                        List<XmlNode> newLst = new List<XmlNode>();
                        for (int i = 0; i < lst.Count; i++)
                            newLst.Add(lst[i]);
                        LoadNodesFromSource(Root, newLst, result, structNode, true, "", sourceRoot, segNames);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Find all nodes until alias encountered or nodes with required parent
        /// </summary>
        /// <param name="toAdd">Node to add</param>
        /// <param name="nds">Nodes list source</param>
        /// <param name="res">Result doc</param>
        /// <param name="structNode">Source structure node</param>
        /// <param name="IsAlias">True if structNode is an alias</param>
        /// <param name="ParentAlias">Parent alias (if last is aliase - this params should not be empty)</param>
        /// <param name="sourceRoot">Source XML structure</param>
        private void LoadNodesFromSource(XmlNode toAdd, List<XmlNode> nds, XmlDocument res, XmlNode structNode, bool IsAlias, string ParentAlias, XmlNode sourceRoot, List<string> segNames)
        {
            for (int i = 0; i < nds.Count; i++)
            {
                XmlNode nod = nds[i];
                if (nod.Name == structNode.Name)
                {
                    XmlNode newResNode;
                    if (IsAlias)
                    {

                        newResNode = RestructureAlias(res, nds[i], ParentAlias + (ParentAlias != "" ? "/" : "") + nds[i].Name, sourceRoot, segNames, structNode);
                        if (newResNode == null)
                            continue;
                    }
                    else
                    {
                        newResNode = res.ImportNode(nod, true);
                        // The copied node is removed from the source, so a later structure entry
                        // with the same name cannot copy it a second time.
                        nod.ParentNode.RemoveChild(nod);
                    }
                    toAdd.AppendChild(newResNode);
                    continue;
                }
            }
        }

        /// <summary>
        /// Find Attributre Parent
        /// </summary>
        /// <param name="nd">Parent node</param>
        /// <returns>Attribute value</returns>
        private string FindParentAttribute(XmlNode nd)
        {
            foreach (XmlAttribute attr in nd.Attributes)
            {
                if (attr.Name.Contains("Parent"))
                    return attr.Value;
            }
            return "";
        }

        /// <summary>
        /// Checks if node has required parents
        /// </summary>
        /// <param name="nd">Node to check</param>
        /// <param name="parentNames">List of tables which should be parents for node</param>
        /// <param name="parentValues">List of parent values</param>
        /// <returns></returns>
        private bool IsChild(XmlNode nd, List<string> parentNames, List<string> parentValues)
        {
            bool result = false;
            //find child structure
            foreach (XmlAttribute attr in nd.Attributes)
            {
                for (int i = 0; i < parentNames.Count; i++)
                {
                    // Replacing "Child" with "Parent" lets a Child_X_Y attribute on a segment
                    // match a Parent_X_Y key read from its alias.
                    if (attr.Name.Replace("Child", "Parent") == ("Parent_" + parentNames[i]) && attr.Value == parentValues[i])
                        return true;
                }
            }
            foreach (XmlAttribute attr in nd.Attributes)
            {
                // A bare "Child" attribute holds the GUID of the alias node. It matches when the
                // alias itself carried a bare "Parent" attribute, which keeps the name "Parent"
                // after the prefix removal in RestructureAlias.
                if (attr.Name == "Child")
                {
                    for (int i = 0; i < parentNames.Count; i++)
                    {
                        if (parentNames[i] == "Parent" && attr.Value == parentValues[i])
                            return true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Special method to restructure structure nodes where alias is in path
        /// </summary>
        /// <param name="res"></param>
        /// <param name="AliasNode"></param>
        /// <param name="ParentAlias"></param>
        /// <param name="sourceRoot"></param>
        private XmlNode RestructureAlias(XmlDocument res, XmlNode AliasNode, string ParentAlias, XmlNode sourceRoot, List<string> segNames, XmlNode structNode)
        {
            // An alias node without children produces nothing, so empty groups are not copied into
            // the result.
            if (AliasNode.ChildNodes.Count == 0)
                return null;
            XmlNode toAdd = res.ImportNode(AliasNode, false);
            List<string> parentNames = new List<string>();
            List<string> parentValues = new List<string>();
            foreach (XmlAttribute attr in AliasNode.Attributes)
            {
                if (attr.Name.Contains("Parent"))
                {
                    // Only the "Parent_" prefix is removed. A bare "Parent" attribute stays
                    // "Parent", and IsChild matches it against the segment's bare "Child"
                    // attribute.
                    parentNames.Add(attr.Name.Replace("Parent_", ""));
                    parentValues.Add(attr.Value);
                }
            }
            foreach (XmlNode childNode in structNode.ChildNodes)
            {
                XmlNodeList toRes = sourceRoot.SelectNodes(ParentAlias + "/" + childNode.Name);
                List<XmlNode> newLst = new List<XmlNode>();
                for (int i = 0; i < toRes.Count; i++)
                {
                    if (parentNames.Count > 0)
                    {
                        if (IsChild(toRes[i], parentNames, parentValues))
                            newLst.Add(toRes[i]);
                    }
                    else
                        newLst.Add(toRes[i]);
                }

                if (segNames.Contains(childNode.Name))   //segment name
                    LoadNodesFromSource(toAdd, newLst, res, childNode, false, ParentAlias + (ParentAlias != "" ? "/" : "") + childNode.Name, sourceRoot, segNames);
                else
                {

                    foreach (XmlNode nd in newLst)
                    {
                        XmlNode newChildNode = RestructureAlias(res, nd, ParentAlias + (ParentAlias != "" ? "/" : "") + nd.Name, sourceRoot, segNames, childNode);
                        if (newChildNode != null)
                            toAdd.AppendChild(newChildNode);
                    }
                }
            }
            return toAdd;
        }

        /// <summary>
        /// Find data tables which really in use to proceed
        /// </summary>
        /// <returns>TRUE if there is some data to proceed</returns>
        private bool LoadTablesToProceed(bool FromOutbound)
        {
            //Proceed tables are used to find on XML proceed tables start from upper parent but if we use message from db - we should save data in reverse order
            if (_ProceedTables == null || _msgRules == null || _msgRules.UsedTables == null)
                return false;
            bool allParentsAreIn = false;
            // This works as a topological sort. On each pass, a table is added only when every
            // parent that also appears in UsedTables is already in the list. Parents that are not
            // in the rules, and a table's key to itself, are ignored. A pass that adds no table
            // meets tables whose keys point at each other: the next pass then adds the first of
            // them as if its parents were in. The loop ends when every used table has been added once.
            int lastCount = -1;
            while (_ProceedTables.Count != _msgRules.UsedTables.Count)
            {
                bool noneAdded = lastCount == _ProceedTables.Count;
                lastCount = _ProceedTables.Count;
                foreach (TableEntry te in _msgRules.UsedTables)
                {
                    if (te == null)
                        return false;
                    allParentsAreIn = true;
                    if (te.FKList.Count > 0)
                        foreach (ForeignKey fk in te.FKList)
                            if (_msgRules.FindTableByName(fk.ParentTableName) != null && FindTableInProceedList(fk.ParentTableName) == null
                                && fk.ParentTableName.ToUpper() != te.TableName.ToUpper())
                                allParentsAreIn = false;
                    if ((allParentsAreIn || noneAdded) && FindTableInProceedList(te.TableName) == null)
                    {
                        noneAdded = false;
                        _ProceedTables.Add(new ProceedTable(te, FromOutbound));
                        // The break stops the pass as soon as the last table is added, so the
                        // while condition ends the loop without scanning the remaining entries.
                        if (_ProceedTables.Count == _msgRules.UsedTables.Count)
                            break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Find proceed table by its name
        /// </summary>
        /// <param name="TblName"></param>
        /// <returns></returns>
        protected ProceedTable FindTableInProceedList(string TblName)
        {
            if (_ProceedTables != null)
                foreach (ProceedTable te in _ProceedTables)
                    if (te.TableInfo.TableName.ToUpper() == TblName.ToUpper())
                        return te;
            return null;
        }

        /// <summary>
        /// Get Value og the field: find a row in message rules, find proceeded table for this rull, find proceeded row in table and set value of field as message value
        /// </summary>
        /// <param name="nod">Node with message value</param>
        /// <param name="prTbl">Prceeded table where data could be saved</param>
        /// <param name="rulEntry">Rule contained data</param>
        /// <param name="messText">Loaded from outbound m.s.network message</param>
        /// <param name="EvType">Event type</param>
        private void GetValueFromFieldNode(XmlNode nod, ProceedTable prTbl,
            MsgRule rulEntry, string messText, string EvType)
        {
            //Note! Not clone
            List<MsgRule> lstentry = _msgRules.FindAllRulesByMessageInfo(rulEntry.Alias, rulEntry.Segment, rulEntry.SequenceNum);

            // Repetition support
            string text = nod.InnerXml.Replace("&amp;", "&");
            // Repetitions are split on '~', and components on '^' for the whole field. Rule
            // indices are 1-based, and values below 1 mean "not set". For example, with "X^Y&Z",
            // Component 2 and SubComponent 2 select "Z".
            string[] rep = text.Split('~');
            string[] comp = text.Split('^');
            ProceedTable newPrTbl = prTbl;
            foreach (MsgRule ent in lstentry)
            {
                newPrTbl = FindTableInProceedList(ent.TableName);
                if (newPrTbl == null)
                    continue;
                AddRowToProceedTableIfNeed(newPrTbl, ent);
                // When no component, repetition or subcomponent is set, the whole field is stored.
                // An entire-message rule stores the raw message text instead of the node value.
                if (ent.Component < 1 && ent.Repetition < 1 && ent.SubComponent < 1)
                {
                    if (ent.IsEntireMessageRule())
                        newPrTbl.ProceededRows[newPrTbl.ProceededRows.Count - 1].SetFieldValue(ent.TableField, messText, RulesDirection.Inbound, _DayBeforeMonth, false);
                    else
                        newPrTbl.ProceededRows[newPrTbl.ProceededRows.Count - 1].SetFieldValue(ent.TableField, text, RulesDirection.Inbound, _DayBeforeMonth, true);
                }
                else if (ent.Repetition >= 1)
                {
                    if (ent.Component < 1)
                    {
                        if (rep.Length >= ent.Repetition)
                            newPrTbl.ProceededRows[newPrTbl.ProceededRows.Count - 1].SetFieldValue(ent.TableField, rep[ent.Repetition - 1], RulesDirection.Inbound, _DayBeforeMonth, true);
                    }
                    else
                    {
                        if (rep.Length >= ent.Repetition)
                        {
                            string[] repComp = rep[ent.Repetition - 1].Split('^');
                            if (repComp.Length >= ent.Component)
                            {
                                if (ent.SubComponent < 1)

                                    newPrTbl.ProceededRows[newPrTbl.ProceededRows.Count - 1].SetFieldValue(ent.TableField,
                                        repComp[ent.Component - 1], RulesDirection.Inbound, _DayBeforeMonth, true);
                                else
                                {
                                    string[] subComp = repComp[ent.Component - 1].Split('&');
                                    if (subComp.Length >= ent.SubComponent)
                                        newPrTbl.ProceededRows[newPrTbl.ProceededRows.Count - 1].SetFieldValue(ent.TableField,
                                            subComp[ent.SubComponent - 1], RulesDirection.Inbound, _DayBeforeMonth, true);
                                }
                            }
                        }
                    }
                }
                else if (ent.Component >= 1)
                {
                    if (comp.Length >= ent.Component)
                    {
                        if (ent.SubComponent < 1)
                            newPrTbl.ProceededRows[newPrTbl.ProceededRows.Count - 1].SetFieldValue(ent.TableField, comp[ent.Component - 1], RulesDirection.Inbound, _DayBeforeMonth, true);
                        else
                        {
                            string[] subComp = comp[ent.Component - 1].Split('&');
                            if (subComp.Length >= ent.SubComponent)
                                newPrTbl.ProceededRows[newPrTbl.ProceededRows.Count - 1].SetFieldValue(ent.TableField, subComp[ent.SubComponent - 1], RulesDirection.Inbound, _DayBeforeMonth, true);
                        }
                    }
                }
                // The table is marked for insertion even when the requested repetition or
                // component is absent and no value was set, so its row is still inserted with the
                // values it has.
                newPrTbl.ToProceed = true;
            }
        }

        /// <summary>
        /// CHeck if a new row should be added to proceed table (if value is not empty and row exists)
        /// </summary>
        /// <param name="prTbl">Proceed table</param>
        /// <param name="rulEntry">Message rule which contains table field</param>
        private void AddRowToProceedTableIfNeed(ProceedTable prTbl, MsgRule rulEntry)
        {
            // A new row is started when the table has no rows yet ("new" is only a sentinel) or
            // when the last row already has a value for this field. A repeated segment therefore
            // opens a second row once the same column would be overwritten. An empty value or "''"
            // counts as unfilled, and the current row is reused.
            string FieldVal = "new";
            if (prTbl.ProceededRows.Count > 0)
                FieldVal = prTbl.ProceededRows[prTbl.ProceededRows.Count - 1].GetFieldValue(rulEntry.TableField);
            if (FieldVal != "" && FieldVal != "''")
            {
                TableEntry tableEntry = _msgRules.FindTableByName(rulEntry.TableName);
                prTbl.ProceededRows.Add(new ProceedTableRow(tableEntry.ColumnsList));
                if (prTbl.TableInfo.FKList.Count > 0)
                {
                    ProceedTable parentTable = null;
                    int parentRowNum = 0;
                    foreach (ForeignKey FK in prTbl.TableInfo.FKList)
                    {
                        parentTable = FindTableInProceedList(FK.ParentTableName);
                        if (parentTable != null)
                        {
                            parentTable.ToProceed = true;
                            if (parentTable.ProceededRows.Count > 0)
                                parentRowNum = parentTable.ProceededRows.Count - 1;
                            else
                                parentRowNum = 0;
                            // The FK field gets "*" plus the index of the parent's last row. For
                            // example, if the parent holds 3 rows the FK becomes "*2".
                            // ProceedMessage later turns this into the parent's real key. The
                            // parent is marked ToProceed so it is inserted even if none of its own
                            // fields came from the message.
                            prTbl.ProceededRows[prTbl.ProceededRows.Count - 1].
                                SetFieldValue(FK.FK_field, "*" + parentRowNum);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method to recursively find all valud from XML message
        /// </summary>
        /// <param name="nod">Message node to proceed</param>
        /// <param name="messText">Loaded from outbound m.s.network message</param>
        /// <param name="EvType">Event type</param>
        private bool FillNestedValues(string DocElName, string XPath, XmlNode nod, string messText, string EvType, ref HL7ToDBErrorInfo ErrInfo)
        {
            try
            {
                foreach (XmlNode child in nod.ChildNodes)
                    if (!ExecuteNodeFromMessageXML(DocElName, XPath, child, null, messText, EvType, ref ErrInfo))
                        return false;
            }
            catch (Exception ex)
            {
                ErrInfo.FullErrorText += Environment.NewLine + ex.Message;
                ErrInfo.ErrorToDisplay += Environment.NewLine + ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calculates Index of node as position in XML list
        /// </summary>
        /// <param name="nod">Node to calculate index</param>
        /// <returns></returns>
        private int CalculateNodeIndex(XmlNode nod)
        {
            // The index is 1-based among all child nodes of the parent, matching the numbering of
            // HL7 fields. -1 is returned only if the node is not found under its own parent.
            for (int i = 0; i < nod.ParentNode.ChildNodes.Count; i++)
                if (nod.ParentNode.ChildNodes[i] == nod)
                    return i + 1;
            return -1;
        }

        /// <summary>
        /// Execute message XML node: Defines node name it is an alias, segment or field
        /// </summary>
        /// <param name="nod">XML message node</param>
        /// <param name="prTbl">Table which processed</param>
        /// <param name="messText">Loaded from outbound m.s.network message</param>
        /// <param name="EvType">Event type</param>
        private bool ExecuteNodeFromMessageXML(string DocElName, string XPath, XmlNode nod, ProceedTable prTbl, string messText, string EvType, ref HL7ToDBErrorInfo ErrInfo)
        {
            MsgRule rule = null;
            string LastNodeName = "";
            int FldIdx = 0;
            if (nod.ParentNode != null && !(nod.ParentNode is XmlDocument))
            {
                // Under the document element the segment name is left empty, so top-level nodes
                // are classified without a segment.
                LastNodeName = nod.ParentNode.Name != DocElName ? nod.ParentNode.Name : "";
                FldIdx = CalculateNodeIndex(nod);
            }

            NodeType nType = WhatIsNodeName(XPath, LastNodeName, nod.Name, FldIdx, ref rule);
            if (nType == NodeType.Field)
                GetValueFromFieldNode(nod, prTbl, rule, messText, EvType);
            else
            {
                // The document element itself is not processed here. FillValuesToDBSaving walks
                // its children separately.
                if (nod.ParentNode is XmlDocument)
                    return true;
                else if (nType == NodeType.Segment) //It is segment
                {
                    ProceedTable segmentTable = FindTableInProceedList(rule.TableName);
                    foreach (XmlNode child in nod.ChildNodes)
                    {
                        if (!ExecuteNodeFromMessageXML(DocElName, XPath, child, segmentTable, messText, EvType, ref ErrInfo))
                            return false;
                    }
                }
                else if (nType == NodeType.Undefined)  //It is some alias
                {
                    // Nested aliases build a '/'-joined path, for example "ORDER/OBSERVATION",
                    // which WhatIsNodeName receives as the alias to check.
                    XPath = XPath + (XPath != "" ? "/" : "") + nod.Name;
                    if (!FillNestedValues(DocElName, XPath, nod, messText, EvType, ref ErrInfo))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Determines node name according to segment, alias or field
        /// </summary>
        /// <param name="AliasToCheck">Alias to check</param>
        /// <param name="SegmentToCheck">Segment to check</param>
        /// <param name="FieldToCheck">Field to check</param>
        /// <param name="FldIdx"></param>
        /// <param name="rulEntry">Output direct rule</param>
        /// <returns></returns>
        protected virtual NodeType WhatIsNodeName(string AliasToCheck, string SegmentToCheck, string FieldToCheck, int FldIdx, ref MsgRule rulEntry)
        {
            // The base class recognizes no node, so every node is skipped. A derived class must
            // override this to map nodes to rules.
            return NodeType.None;
        }

        /// <summary>
        /// Fill all values to save in DB
        /// </summary>
        /// <param name="msgXML"></param>
        /// <param name="messText">Loaded from outbound m.s.network message</param>
        /// <param name="EvType">Event type</param>
        /// <returns></returns>
        private bool FillValuesToDBSaving(XmlDocument msgXML, string messText, string EvType, ref HL7ToDBErrorInfo ErrInfo)
        {
            try
            {
                //The MSH node is present and will be treated first: 
                ExecuteNodeFromMessageXML(msgXML.DocumentElement.Name, "", msgXML.DocumentElement, null, messText, EvType, ref ErrInfo);
                //The rest of the nodes are treated in a recursive process: 
                foreach (XmlNode nod in msgXML.DocumentElement.ChildNodes)
                    if (!ExecuteNodeFromMessageXML(msgXML.DocumentElement.Name, "", nod, null, messText, EvType, ref ErrInfo))
                        return false;
            }
            catch (Exception ex)
            {
                ErrInfo.FullErrorText = ex.Message;
                ErrInfo.ErrorToDisplay = ex.Message;

                return false;

            }
            return true;
        }

        /// <summary>
        /// Method to proceed values loaded from DB. Create proceed table for each starting couples
        /// </summary>
        /// <param name="StartTable"></param>
        /// <param name="StartField"></param>
        /// <param name="StartPointValue"></param>
        /// <param name="ErrInfo"></param>
        /// <returns></returns>
        private bool FillValuesFromDB(string StartTable, string StartField, long StartPointValue, ref HL7ToDBErrorInfo ErrInfo)
        {
            ProceedTable startTbl = FindTableInProceedList(StartTable);
            if (startTbl == null)
                return false;
            //Fill start Table
            if (!FillProceedTableValuesFromDataRow(startTbl, StartTable, StartField, StartPointValue.ToString(), ref ErrInfo))
                return false;

            ProceedTable parTe = null;
            //Fill parent table
            foreach (ForeignKey fk in startTbl.TableInfo.FKList)
            {
                parTe = FindTableInProceedList(fk.ParentTableName);
                if (parTe != null)
                {
                    // The parent row is found through the FK value held in the last row of the
                    // start table.
                    if (!FillProceedTableValuesFromDataRow(parTe, fk.ParentTableName, fk.PK_field,
                        startTbl.ProceededRows[startTbl.ProceededRows.Count - 1].GetFieldValue(fk.FK_field), ref ErrInfo))
                        return false;
                    if (!FillAllLinkedTables(parTe, StartTable, ref ErrInfo))
                        return false;
                }
            }
            //Fill children 
            
            if (!FillAllLinkedTables(startTbl, StartTable, ref ErrInfo))
                return false;
            return true;



        }

        /// <summary>
        /// Recursive method for filling parent tables
        /// </summary>
        /// <param name="parTe"></param>
        /// <param name="StartTable"></param>
        /// <param name="ErrInfo"></param>
        /// <returns></returns>
        private bool FillAllLinkedTables(ProceedTable parTe, string StartTable, ref HL7ToDBErrorInfo ErrInfo)
        {
            foreach (ProceedTable te in _ProceedTables)
            {
                // The start table is skipped because its rows were already loaded by
                // FillValuesFromDB. Loading it again through an FK link would duplicate its rows.
                if (te.TableInfo.TableName.ToUpper() == StartTable.ToUpper())
                    continue;
                foreach (ForeignKey fk in te.TableInfo.FKList)
                {
                    if (fk.ParentTableName.ToUpper() == parTe.TableInfo.TableName.ToUpper())
                    {
                        foreach (ProceedTableRow tr in parTe.ProceededRows)
                            if (!FillProceedTableValuesFromDataRowsSet(te, te.TableInfo.TableName, fk.FK_field, tr.GetFieldValue(fk.PK_field), ref ErrInfo))
                                return false;
                        // The recursion follows the FK chain downward, so grandchildren are loaded
                        // after their own parent rows have been filled.
                        if (!FillAllLinkedTables(te, StartTable, ref ErrInfo))
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Method to auto fill ProceedTable by some DB values (based on parameters)
        /// </summary>
        /// <param name="te">Proceed table to proceed</param>
        /// <param name="TblName"></param>
        /// <param name="WhereField"></param>
        /// <param name="WhereValue"></param>
        /// <param name="ErrInfo"></param>
        /// <returns></returns>
        private bool FillProceedTableValuesFromDataRow(ProceedTable te, string TblName, string WhereField, string WhereValue,
            ref HL7ToDBErrorInfo ErrInfo)
        {
            DataRow row = DBService.GetOneDataRow(TblName, WhereField, WhereValue);
            if (row == null)
            {
                ErrInfo.ErrorToDisplay += " Output data was not found in DB:" + Environment.NewLine
                    + " From ";
                ErrInfo.ErrorToDisplay += TblName + " where " + WhereField + "=" + WhereValue;
                return false;
            }
            ProceedTableRow tr = te.ProceededRows[te.ProceededRows.Count - 1];
            foreach (ProceedTableColumn tc in tr.ProceededColumns)
            {
                // Binary columns keep their raw byte[] value here. All other columns are converted
                // to trimmed text in the outbound direction.
                if (tc.ColumnInfo.ColumnType.Contains("binary"))
                    tr.SetFieldValue(tc.ColumnInfo.ColumnName, (byte[])row[tc.ColumnInfo.ColumnName]);
                else
                    tr.SetFieldValue(tc.ColumnInfo.ColumnName, row[tc.ColumnInfo.ColumnName].ToString().Trim(), RulesDirection.Outbound, _DayBeforeMonth, true);
            }
            return true;
        }

        private bool FillProceedTableValuesFromDataRowsSet(ProceedTable te, string TblName, string WhereField, string WhereValue, ref HL7ToDBErrorInfo ErrInfo)
        {
            string errMess = "";
            // errMess receives the text that is reported when no row set is returned.
            DataRowCollection rSet = DBService.GetDataRowsSet(TblName, WhereField, WhereValue, ref errMess);
            if (rSet == null)
            {
                ErrInfo.ErrorToDisplay += errMess + " From " + TblName + " where " + WhereField + "=" + WhereValue;
                return false;
            }
            ProceedTableRow tr = null;

            foreach (DataRow row in rSet)
            {
                tr = te.ProceededRows[te.ProceededRows.Count - 1];
                foreach (ProceedTableColumn tc in tr.ProceededColumns)
                {
                    string Curval = te.ProceededRows[te.ProceededRows.Count - 1].GetFieldValue(tc.ColumnInfo.ColumnName);
                    // an empty row is created, values are to be taken from DB
                    if (Curval != "" && Curval != "''" && !Curval.Contains("*"))
                    {
                        string identityValue = "";
                        int identityIdx = -1;
                        for (int i = 0; i < tr.ProceededColumns.Count; i++)
                        {
                            if (tr.ProceededColumns[i].ColumnInfo.IsIdentity)
                            {
                                identityIdx = i;
                                break;
                            }
                        }
                        bool rowExists = false;
                        if (identityIdx != -1)
                        {
                            // row[identityIdx] reads the data row by ordinal position. This relies on
                            // the query returning columns in the same order as the ColumnsList
                            // used to build ProceededColumns.
                            identityValue = row[identityIdx].ToString();
                            foreach (ProceedTableRow ptr in te.ProceededRows)
                            {
                                if (ptr.ProceededColumns[identityIdx].ColumnValue == identityValue)
                                {
                                    rowExists = true;
                                    tr = ptr;
                                    break;
                                }
                            }
                        }

                        if (!rowExists)
                        {
                            te.ProceededRows.Add(new ProceedTableRow(te.TableInfo.ColumnsList));
                            tr = te.ProceededRows[te.ProceededRows.Count - 1];
                        }
                    }

                    string valueToLoad = row[tc.ColumnInfo.ColumnName].ToString().Trim();
                    //Special processing of the binary type: 
                    if (tc.ColumnInfo.ColumnType.Contains("binary"))
                    {
                        try
                        {
                            // Binary columns are sent as Base64 text. If that conversion throws,
                            // the bytes are decoded with the default ANSI code page instead.
                            valueToLoad = Convert.ToBase64String(row[tc.ColumnInfo.ColumnName] as byte[]);
                        }
                        catch (Exception)
                        {
                            valueToLoad = ASCIIEncoding.Default.GetString(row[tc.ColumnInfo.ColumnName] as byte[]);
                        }
                    }
                    tr.SetFieldValue(tc.ColumnInfo.ColumnName, valueToLoad,
                        RulesDirection.Outbound, _DayBeforeMonth, true);
                }
            }
            return true;
        }

        private void DeleteUnusedNodes(XmlDocument msgXML, List<string> segNames)
        {
            XmlElement root = msgXML.DocumentElement;
            if (msgXML.DocumentElement == null)
                return;


            XmlNodeList nodes = null;
            //Add used attribute to all nodes
            nodes = root.SelectNodes(@"MSH");
            if (nodes!=null && nodes.Count > 0)
                AddAttribute(msgXML, "used", @"true", nodes[0]);

            foreach (MsgRule rul in _msgRules.Rules)
            {
                // The path is absolute, root/alias/segment, so only segments at the exact alias
                // path of a rule are marked as used.
                nodes = root.SelectNodes(@"/" + root.Name + @"/" + rul.Alias + @"/" + rul.Segment);
                if (nodes != null && nodes.Count > 0)
                    foreach (XmlNode nod in nodes)
                        if (nod.Attributes["used"] == null)
                        {
                            AddAttribute(msgXML, "used", @"true", nod);
                            // Ancestors are marked up to the first one already marked, or up to a
                            // non-element node, so that RemoveUnusedChildren keeps the whole path
                            // to a used segment.
                            SetUsedAttributeToParentChain(msgXML, nod);
                        }
            }
            //Remove unused child nodes from MSH and Segment nodes
            RemoveUnusedChildren(root, segNames);
        }

        /// <summary>
        /// Add used attribute to all parents of the node
        /// </summary>
        /// <param name="msgXML"></param>
        /// <param name="node">Children node</param>
        private void SetUsedAttributeToParentChain(XmlDocument msgXML, XmlNode node)
        {
            XmlNode ancestor = node.ParentNode;
            while (ancestor != null)
            {
                if (ancestor.NodeType != XmlNodeType.Element || ancestor.Attributes["used"] != null)
                    break;
                AddAttribute(msgXML, "used", @"true", ancestor);
                ancestor = ancestor.ParentNode;
            }
        }

        /// <summary>
        /// Delete all child nodes which are not marked used
        /// </summary>
        /// <param name="ParNode">Root parent node</param>
        /// <param name="segNames">list of all segment names</param>
        private void RemoveUnusedChildren(XmlNode ParNode, List<string> segNames)
        {
            // The loop runs backwards because RemoveChild shifts the indexes of later siblings.
            // Segment nodes are not descended into, so all their field nodes are kept.
            for (int i = ParNode.ChildNodes.Count - 1; i >= 0; i--)
                if (ParNode.ChildNodes[i].Attributes["used"] == null)
                    ParNode.RemoveChild(ParNode.ChildNodes[i]);
                else if (!segNames.Contains(ParNode.ChildNodes[i].Name))
                    RemoveUnusedChildren(ParNode.ChildNodes[i], segNames);
        }

        /// <summary>
        /// Add custom attribute
        /// </summary>
        /// <param name="msgXML">Message</param>
        /// <param name="AttrName">Attribute name</param>
        /// <param name="AttrValue">New Value</param>
        /// <param name="parNode">Parent node</param>
        /// <returns></returns>
        private void AddAttribute(XmlDocument msgXML, string AttrName, string AttrValue, XmlNode parNode)
        {
            // The attribute is created without a namespace, so indexers such as Attributes["used"]
            // find it by its plain name.
            XmlNode nod = msgXML.CreateNode(XmlNodeType.Attribute, AttrName, "");
            nod.Value = AttrValue;
            parNode.Attributes.SetNamedItem(nod);
        }

        /// <summary>
        /// This method to fill message MSH segment field from static configuration
        /// </summary>
        /// <param name="msgXML"></param>
        /// <param name="config">Standard config</param>
        private void FillMSHSegmentFromConfig(XmlDocument msgXML, ExecuteConfiguration config)
        {
            XmlNodeList nodes = msgXML.DocumentElement.SelectNodes(@"MSH");
            if (nodes != null && nodes.Count > 0)
            {
                // MSH field nodes are addressed by position, so the structure's MSH needs at least
                // 13 children. Position 0 holds the encoding characters because the field
                // separator itself is written by AddSegmentToMessage.
                nodes[0].ChildNodes[0].InnerText = config.EncodingCharacters;
                nodes[0].ChildNodes[1].InnerText = config.SendingApplication;
                nodes[0].ChildNodes[2].InnerText = config.SendingFacility;
                nodes[0].ChildNodes[3].InnerText = config.ReceivingApplication;
                nodes[0].ChildNodes[4].InnerText = config.ReceivingFacility;
                // The timestamp has the form yyyyMMddHHmmss.fff, for example 20240131142500.123,
                // in local time.
                nodes[0].ChildNodes[5].InnerText = DateTime.Now.ToString("yyyyMMddHHmmss.fff");
                nodes[0].ChildNodes[6].InnerText = config.Security;
                if (!config.EventType.Contains("^"))
                {
                    // An event type without '^' is split after three characters. For example,
                    // "ADTA01" becomes "ADT^A01".
                    nodes[0].ChildNodes[7].InnerText = config.EventType.Substring(0, 3) + "^" + config.EventType.Substring(3);
                }
                else
                    nodes[0].ChildNodes[7].InnerText = config.EventType;
                nodes[0].ChildNodes[8].InnerText = config.MessageControlID;
                nodes[0].ChildNodes[9].InnerText = config.ProcessingID;
                // Dots are removed from the version, so "2.5" becomes "25".
                nodes[0].ChildNodes[10].InnerText = config.VersionID.Replace(".", "");
                nodes[0].ChildNodes[11].InnerText = config.SequenceNumber;
                nodes[0].ChildNodes[12].InnerText = config.ContinuationPointer;
            }
        }

        /// <summary>
        /// Fill const values defined in rules
        /// </summary>
        /// <param name="msgXML"></param>
        private void FillConstantValues(XmlDocument msgXML)
        {
            XmlElement root = msgXML.DocumentElement;
            if (msgXML.DocumentElement == null)
                return;

            foreach (MsgRule rul in _msgRules.Rules)
            {
                // For a constant rule, TableField holds the literal text to write, not a column
                // name.
                if (rul.TableName == "**CONSTANT**")
                {
                    XmlNodeList nodes = root.SelectNodes(@"/" + root.Name + @"/" + rul.Alias + @"/" + rul.Segment + @"/" + rul.MessageField);
                    if (nodes != null)
                        foreach (XmlNode nod in nodes)
                            nod.InnerText = rul.TableField;
                }
            }
        }

        /// <summary>
        /// Load parsed db values to message XML structure
        /// </summary>
        /// <param name="msgXML"></param>
        /// <returns></returns>
        private bool LoadDBValuesToMessageXML(XmlDocument msgXML, List<string> segNames, ref HL7ToDBErrorInfo ErrInfo)
        {
            List<MsgRule> TableEntries = null;
            List<MsgRule> MsgTableEntries = null;
            XmlElement root = msgXML.DocumentElement;

            List<ForeignKey> ChildKeys = new List<ForeignKey>();
            foreach (ProceedTable te in _ProceedTables)
            {
                // ChildKeys collects the FKs of other tables that point to this table. They are
                // written onto segment nodes as Child_ attributes, so child segments can later be
                // matched to this row.
                ChildKeys.Clear();
                foreach (ProceedTable te2 in _ProceedTables)
                    foreach (ForeignKey fk in te2.TableInfo.FKList)
                        if (fk.ParentTableName.ToUpper() == te.TableInfo.TableName.ToUpper())
                            ChildKeys.Add(fk);

                foreach (ProceedTableRow tr in te.ProceededRows)
                {
                    foreach (ProceedTableColumn pc in tr.ProceededColumns)
                    {
                        // Columns already written as part of a composed field are skipped, so a
                        // composed field is not built again for each of its other columns.
                        if (pc.Handled)
                            continue;
                        TableEntries = _msgRules.FindAllRulesByTableField(te.TableInfo.TableName, pc.ColumnInfo.ColumnName);
                        if (TableEntries == null || TableEntries.Count <= 0)
                            continue;
                        foreach (MsgRule rul in TableEntries)
                        {
                            //Check whole field
                            MsgTableEntries = _msgRules.FindAllRulesByMessageInfo(rul.Alias, rul.Segment, rul.SequenceNum);
                            // A single rule for the message field means the column fills the whole
                            // field. Several rules mean the field is composed from several
                            // columns, using components, repetitions or subcomponents.
                            if (MsgTableEntries.Count == 1)
                            {
                                LoadEntireFieldToMessageXML(root, MsgTableEntries[0], pc.ColumnValue,
                                                            te.TableInfo.TableName, ChildKeys,
                                                            te.TableInfo.FKList, tr, segNames);
                                pc.Handled = true;
                            }
                            else
                            {
                                LoadComposedFieldToMessageXML(root, MsgTableEntries, tr,
                                                              te.TableInfo.TableName, ChildKeys, te.TableInfo.FKList);
                                continue;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Load field which composed by several table fields to XML Message
        /// </summary>
        /// <param name="root">Root node for XML</param>
        /// <param name="rules">List of rules for composed message field</param>
        /// <param name="tr">Table Row</param>
        /// <param name="ParentKeys">FKs of other tables to the row's table</param>
        /// <param name="FKKeys">FKs of the row's table</param>
        private void LoadComposedFieldToMessageXML(XmlElement root, List<MsgRule> rules, ProceedTableRow tr
    , string ProceededTableName, List<ForeignKey> ParentKeys, List<ForeignKey> FKKeys)
        {
            // AllLines[0] holds the components of a field without repetitions. AllLines[n] holds
            // the components of repetition n, so index 0 is not used for repeated fields.
            List<List<String>> AllLines = new List<List<String>>();
            AllLines.Add(new List<String>());
            ProceedTableColumn cln = null;
            string Val = "";
            //this variable is used to determine if one '^' must be added or two
            int tot;
            int Repetition = -1;
            int Component = -1;

            foreach (MsgRule rul in rules)
            {
                // Recall:  5.4.2.3.3.3 repetition separator = "~"
                if (Repetition != rul.Repetition)
                {
                    Repetition = rul.Repetition;
                    Component = rul.Component;
                    Val = "";
                }
                // Val is reset when the repetition or the component changes. Rules that share both
                // are subcomponents, and their values are joined into the same Val.
                if (Component != rul.Component)
                {
                    Component = rul.Component;
                    Val = "";
                }
                //Each column value must be saved in isolation separated by '&', thus respecting the hierarchy
                cln = tr.FindColumnByName(rul.TableField);
                if (cln != null)
                {
                    cln.Handled = true;
                    if (Val == "")
                    {
                        // Subcomponent k is preceded by k-1 separators. For example, SubComponent
                        // 3 gives "&amp;&amp;value".
                        if (rul.SubComponent > 1)
                        {
                            for (int i = 1; i < rul.SubComponent; i++)
                                Val = Val + "&amp;";
                        }
                        Val = Val + cln.ColumnValue;
                    }
                    else
                        Val = Val + "&amp;" + cln.ColumnValue;
                }
                else
                    Val = "";
                //Check if all necessary fields are presented
                if (rul.Repetition > 0)
                {
                    if (AllLines.Count - 1 < rul.Repetition)
                    {
                        tot = AllLines.Count;
                        for (int i = 1; i <= rul.Repetition - tot + 1; i++)
                            AllLines.Add(new List<string>());
                    }
                    AllLines[rul.Repetition].Add("");   //For all previous fields - nothing
                    if (rul.Component > 0)
                    {
                        if (AllLines[rul.Repetition].Count < rul.Component)
                        {
                            tot = AllLines[rul.Repetition].Count;
                            for (int i = 1; i <= rul.Component - tot; i++) //except when they are missing
                                AllLines[rul.Repetition].Add("");
                        }
                        AllLines[rul.Repetition][rul.Component - 1] = Val;
                    }
                    else
                        AllLines[rul.Repetition][0] = Val;
                }
                else
                {
                    if (AllLines[0].Count < rul.Component)
                    {
                        tot = AllLines[0].Count;
                        for (int i = 1; i <= rul.Component - tot; i++)
                            AllLines[0].Add("");
                    }
                    AllLines[0][rul.Component - 1] = Val;
                }
            }

            string ResultValue = "";
            // Plain components take priority and are joined with '^'. Otherwise the repetitions
            // are joined with '~'. For example, AllLines[1]=["A","B"] and AllLines[2]=["C"] give
            // "A^B~C".
            if (AllLines[0].Count > 0)
            {
                for (int i = 0; i < AllLines[0].Count; i++)
                {
                    if (i > 0)
                        ResultValue = ResultValue + "^";
                    ResultValue = ResultValue + AllLines[0][i];
                }
            }
            else
                for (int i = 1; i < AllLines.Count; i++)
                {
                    if (i > 1)
                        ResultValue = ResultValue + "~";
                    for (int j = 0; j < AllLines[i].Count; j++)
                    {
                        if (j > 0)
                            ResultValue = ResultValue + "^";
                        ResultValue = ResultValue + AllLines[i][j];
                    }
                }
            LoadEntireFieldToMessageXML(root, rules[0], ResultValue, ProceededTableName, ParentKeys, FKKeys, tr);
        }

        /// <summary>
        /// Compare Foreign keys of node and tabe rows is equal
        /// </summary>
        /// <param name="parNode">Node to check FKs</param>
        /// <param name="ParentKeys">Parent FKs of table row</param>
        /// <param name="FKKeys">Children FK of table row</param>
        /// <returns>FKs of node and table row is equal</returns>
        private bool IsFKTheSame(XmlNode parNode, List<ForeignKey> ParentKeys, List<ForeignKey> FKKeys,
            ProceedTableRow tr = null)
        {
            List<string> ParentNames = new List<string>();
            List<string> ParentValues = new List<string>();
            foreach (ForeignKey fk in ParentKeys)
                foreach (ProceedTableColumn ptc in tr.ProceededColumns)
                    if (ptc.ColumnInfo.ColumnName == fk.PK_field)
                    {
                        if (ptc.ColumnValue == "")
                            break;
                        ParentNames.Add("Parent_" + fk.FK_TableName + "_" + fk.PK_field);
                        ParentValues.Add(ptc.ColumnValue);
                        break;
                    }
            foreach (ForeignKey fk in FKKeys)
                foreach (ProceedTableColumn ptc in tr.ProceededColumns)
                    if (ptc.ColumnInfo.ColumnName == fk.FK_field)
                    {
                        if (ptc.ColumnValue == "")
                            break;
                        ParentNames.Add("Child_" + fk.FK_TableName + "_" + fk.FK_field);
                        ParentValues.Add(ptc.ColumnValue);
                        break;
                    }

            for (int i = 0; i < ParentNames.Count; i++)
            {
                bool haveFKAttr = false;
                foreach (XmlAttribute attr in parNode.Attributes)
                    if (attr.Name == ParentNames[i])
                    {
                        haveFKAttr = true;
                        if (attr.Value == ParentValues[i])
                            break;
                        else
                            return false;
                    }
                if (!haveFKAttr)
                    return false;
            }
            return true;
        }

        /// <summary>
        ///  Load XML Node from proceeded table value
        /// </summary>
        /// <param name="root">XML mesage document element</param>
        /// <param name="rule">Rule which is description of field</param>
        /// <param name="TextToLoad">Values from DB. Could be a part of interelated fields</param>
        /// <param name="ProceededTableName">Table name of rule destination</param>
        /// <param name="ParentKeys">FKs of parent of current processed table row (if it is a row)</param>
        /// <param name="FKKeys">FKs of current processed table row (if it is a row)</param>
        /// <param name="tr">Table Row</param>
        /// <param name="segNames">List of segment names (MSH | segNames)</param>
        private void LoadEntireFieldToMessageXML(XmlElement root, MsgRule rule, string TextToLoad, string ProceededTableName
            , List<ForeignKey> ParentKeys = null, List<ForeignKey> FKKeys = null, ProceedTableRow tr = null,
            List<string> segNames = null)
        {
            // The value always goes into the last occurrence of the segment under the alias path.
            // SequenceNum is 1-based, so field n is ChildNodes[n - 1].
            XmlNodeList nodes = root.SelectNodes(@"/" + root.Name + @"/" + rule.Alias + @"/" + rule.Segment);
            //Send empty node if segment is not empty
            if (nodes != null && nodes.Count > 0 && nodes[nodes.Count - 1].ChildNodes.Count >= rule.SequenceNum)
            {
                // The first occurrence of the segment keeps its original contents. Its field text
                // serves as the default when a loaded value is empty.
                XmlNode templateNode = nodes[0];                               //New node structure template. We should clone template for first segment and aliases
                XmlNode newNode = nodes[nodes.Count - 1]
                                                    .ChildNodes[rule.SequenceNum - 1];  //Node for new value to save
                bool hasNotFKAtr = true;
                // If the target field already holds a value (MSH excluded), this value belongs to
                // another row, so a copy of the segment is appended. Otherwise the field is filled
                // in place.
                if (newNode.InnerText != "" && rule.Segment != "MSH")
                {
                    XmlNode newParent = nodes[nodes.Count - 1].ParentNode;
                    if (nodes[nodes.Count - 1].ParentNode.Name != "HL7")
                    {
                        // The alias node that owns the segment is reused only if its
                        // Parent_/Child_ attributes match this row's keys. Otherwise another alias
                        // occurrence with matching keys is searched for.
                        hasNotFKAtr = !IsFKTheSame(newParent, ParentKeys, FKKeys, tr);
                        if (hasNotFKAtr)
                        {
                            // Find all other parents for Alias
                            foreach (XmlNode par in root.SelectNodes(@"/" + root.Name + @"/" + rule.Alias))
                            {
                                if (IsFKTheSame(par, ParentKeys, FKKeys, tr))
                                {
                                    newParent = par;
                                    hasNotFKAtr = false;
                                    break;
                                }
                            }
                        }
                        if (hasNotFKAtr)
                        {
                            // There are no apropriate parent, add new parent
                            XmlNode parClone = nodes[nodes.Count - 1].ParentNode.Clone();
                            // RemoveAll drops both the children and the attributes, so the new
                            // alias node starts empty and receives fresh link attributes below.
                            parClone.RemoveAll();
                            newParent = parClone;
                            if (rule.Alias.Contains("/"))
                            {
                                if (IsFKTheSame(nodes[nodes.Count - 1].ParentNode.ParentNode, ParentKeys, FKKeys, tr))
                                {
                                    AddAttribute(root.OwnerDocument, "Child",
                                  nodes[nodes.Count - 1].ParentNode.ParentNode.Attributes["Parent"].Value, parClone);
                                    nodes[nodes.Count - 1].ParentNode.ParentNode.AppendChild(parClone);
                                }
                                else
                                {
                                    foreach (XmlNode par in root.SelectNodes(
                              @"/" + root.Name + @"/" + rule.Alias.Substring(0, rule.Alias.LastIndexOf("/"))))
                                    {
                                        if (IsFKTheSame(par, ParentKeys, FKKeys, tr))
                                        {
                                            AddAttribute(root.OwnerDocument, "Child",
                                  par.Attributes["Parent"].Value, parClone);
                                            par.AppendChild(parClone);
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                                nodes[nodes.Count - 1].ParentNode.ParentNode.AppendChild(parClone);
                        }
                    }

                    // In the copy of the segment, fields are cleared except those mapped to a
                    // different table. Values that came from other tables stay shared between the
                    // copies.
                    XmlNode newSegClone = nodes[nodes.Count - 1].Clone();            //New templte for segment
                    foreach (XmlNode inNod in newSegClone.ChildNodes)
                    {
                        bool nodeValid = true;
                        foreach (MsgRule ent in _msgRules.Rules)
                        {
                            if (ent.TableName != "**CONSTANT**" && newSegClone.Name == ent.Segment
                                                                        && inNod.Name == ent.MessageField &&
                                                                        ProceededTableName != ent.TableName)
                                nodeValid = false;
                        }
                        if (nodeValid)
                            inNod.InnerText = "";
                    }

                    newParent.AppendChild(newSegClone);
                    string ParAtr = FindParentAttribute(newParent);
                    if (ParAtr == "")
                    {
                        // A new GUID links the alias node (Parent attribute) to its segment (Child
                        // attribute). IsChild and RestructureAlias later match on these attributes
                        // to group segments under the right alias.
                        string guid = Guid.NewGuid().ToString();
                        AddAttribute(root.OwnerDocument, "Parent", guid, newParent);
                        AddAttribute(root.OwnerDocument, "Child", guid, newSegClone);
                    }
                    else
                        AddAttribute(root.OwnerDocument, "Child", ParAtr, newSegClone);
                    if (rule.Segment != "MSH" && ParentKeys != null && ParentKeys.Count > 0)
                    {
                        AddFKAttributes(true, ParentKeys, root.OwnerDocument, newSegClone, tr, false);
                        if (hasNotFKAtr)
                        {
                            AddFKAttributes(false, ParentKeys, root.OwnerDocument, newParent, tr, true);
                            AddFKAttributes(true, ParentKeys, root.OwnerDocument, newParent, tr, false);
                        }
                    }
                    if (FKKeys != null && FKKeys.Count > 0)
                    {
                        AddFKAttributes(false, FKKeys, root.OwnerDocument, newSegClone, tr, false);
                        if (newParent.Name != "HL7")
                        {
                            if (hasNotFKAtr)
                                AddFKAttributes(false, FKKeys, root.OwnerDocument, newParent, tr, false);
                        }
                    }
                    newNode = newSegClone.ChildNodes[rule.SequenceNum - 1];
                    if (newNode != null)
                    {
                        // An apostrophe is stored as the literal text "&apos;".
                        // ConvertFromXMLFormat decodes it when the segment text is built.
                        newNode.InnerText = TextToLoad.Replace("'", @"&apos;");
                        // An empty loaded value falls back to the default text of the template
                        // segment, if the structure provides one.
                        if (newNode.InnerText == "")    //No data in the field
                            newNode.InnerText = templateNode.ChildNodes[rule.SequenceNum - 1].InnerText;    //Replace by default
                    }
                }
                else
                {     //Changes for existing nodes
                    if (newNode.ParentNode.ParentNode.Name != "HL7")
                    {
                        string parentGuid = FindParentAttribute(newNode.ParentNode.ParentNode);
                        if (parentGuid == "")
                        {
                            string guid = Guid.NewGuid().ToString();
                            AddAttribute(root.OwnerDocument, "Parent", guid, newNode.ParentNode.ParentNode);
                            AddAttribute(root.OwnerDocument, "Child", guid, newNode.ParentNode);
                            if (rule.Alias.Contains("/"))
                                AddAttribute(root.OwnerDocument, "Child", newNode.ParentNode.ParentNode.ParentNode.Attributes["Parent"].Value, newNode.ParentNode.ParentNode);
                        }
                        else
                            AddAttribute(root.OwnerDocument, "Child", parentGuid, newNode.ParentNode);
                    }
                    if (rule.Segment != "MSH" && ParentKeys != null && ParentKeys.Count > 0)
                    {

                        // FK attributes are added only while the parent key attribute is still
                        // missing or empty, which happens for the first row of the table.
                        if (newNode.ParentNode.ParentNode.Attributes["Parent_" + ParentKeys[0].FK_TableName
                            + "_" + ParentKeys[0].PK_field] == null ||
                            newNode.ParentNode.ParentNode.Attributes["Parent_" + ParentKeys[0].FK_TableName
                            + "_" + ParentKeys[0].PK_field].Value == "") //First row in Proceeded Table
                        {
                            AddFKAttributes(false, ParentKeys, root.OwnerDocument, newNode.ParentNode, tr, true);
                            if (newNode.ParentNode.ParentNode.Name != "HL7")
                            {
                                AddFKAttributes(false, ParentKeys, root.OwnerDocument, newNode.ParentNode.ParentNode, tr, true);
                                AddFKAttributes(true, ParentKeys, root.OwnerDocument, newNode.ParentNode.ParentNode, tr, false);
                            }
                        }
                    }
                    if (FKKeys != null && FKKeys.Count > 0)
                    {
                        if (newNode.ParentNode.Attributes[
                            "Child_" + FKKeys[0].FK_TableName + "_" + FKKeys[0].FK_field] == null ||
                            newNode.ParentNode.Attributes[
                             "Child_" + FKKeys[0].FK_TableName + "_" + FKKeys[0].FK_field].Value == "")
                        {
                            AddFKAttributes(false, FKKeys, root.OwnerDocument, newNode.ParentNode, tr,
                                true);
                            if (newNode.ParentNode.ParentNode.Name != "HL7")
                            {
                                AddFKAttributes(false, FKKeys, root.OwnerDocument,
                                                    newNode.ParentNode.ParentNode, tr, true);
                            }
                        }
                    }
                    //Ok. Reinitialize all
                    newNode.InnerText = TextToLoad.Replace("'", @"&apos;");
                    if (newNode.InnerText == "")    //No data in the field
                        newNode.InnerText = templateNode.ChildNodes[rule.SequenceNum - 1].InnerText;    //Replace by default
                }
            }
        }

        /// <summary>
        /// Add all Foreign Kaeys Attributes to a node
        /// </summary>
        /// <param name="IsParent">TRUE if it is parent keys</param>
        /// <param name="FKeys">Keys to parent or to current row</param>
        /// <param name="doc">XML Message</param>
        /// <param name="toNode">Node to set attribute to</param>
        /// <param name="tr">Table Row</param>
        private void AddFKAttributes(bool IsParent, List<ForeignKey> FKeys, XmlDocument doc, XmlNode toNode, ProceedTableRow tr, bool AddParentAsChild = false)
        {
            string newParAttr = "";
            foreach (ForeignKey fk in FKeys)
            {
                foreach (ProceedTableColumn ptc in tr.ProceededColumns)
                {
                    // && binds tighter than ||, so this matches the PK field for parent keys and
                    // the FK field for child keys.
                    if (IsParent && ptc.ColumnInfo.ColumnName == fk.PK_field || !IsParent && ptc.ColumnInfo.ColumnName == fk.FK_field)
                    {
                        newParAttr = ptc.ColumnValue;
                        break;
                    }
                }
                //If mandatory child FK is empty then parent value is set
                if (newParAttr == "" && !IsParent && AddParentAsChild)
                    foreach (ProceedTableColumn ptc in tr.ProceededColumns)
                    {
                        if (ptc.ColumnInfo.ColumnName == fk.PK_field)
                        {
                            newParAttr = ptc.ColumnValue;
                            break;
                        }
                    }
                // Attribute names follow the pattern Parent_{table}_{PK field} or
                // Child_{table}_{FK field}. IsFKTheSame and IsChild compare against these names.
                AddAttribute(doc, IsParent ? "Parent_" + fk.FK_TableName + "_" + fk.PK_field : "Child_" + fk.FK_TableName + "_" + fk.FK_field, newParAttr, toNode);
            }
        }

        /// <summary>
        /// Build text message from filled in structure
        /// </summary>
        /// <param name="msgXML"></param>
        /// <param name="segNames">List of segments merged from MSH + Segments from rulses</param>
        /// <param name="ErrInfo"></param>
        /// <returns></returns>
        private string BuildTextMessageFromXML(XmlDocument msgXML, List<string> segNames, ref HL7ToDBErrorInfo ErrInfo)
        {
            StringBuilder build = new StringBuilder();
            if (msgXML.DocumentElement != null && msgXML.DocumentElement.ChildNodes != null)
                foreach (XmlNode node in msgXML.DocumentElement.ChildNodes)

                    AddSegmentToMessage(node, segNames, build);
            return build.ToString();
        }

        /// <summary>
        /// Work with one node recursively and in case of segment/MSH add to message
        /// </summary>
        /// <param name="node">Message XML nodes</param>
        /// <param name="segNames">list of segment names / "MSH"</param>
        /// <param name="build">String builder for result</param>
        private void AddSegmentToMessage(XmlNode node, List<string> segNames, StringBuilder build)
        {
            if (segNames.Contains(node.Name))   //segment name
            {
                // Each field is followed by '|', so a segment line ends with "|" before the
                // segment separator.
                build.Append(node.Name + "|"); //Segment is separated by | symbol
                foreach (XmlNode fld in node.ChildNodes)
                {

                    // Escaped characters are decoded to plain text before formatting, so "&amp;"
                    // separators and "&apos;" values reach the output as '&' and '\''.
                    string valueToCheck = ConvertFromXMLFormat(fld.InnerText);
                    // Every field node must carry "type" and "length" attributes. A missing
                    // attribute throws, and BuildMessage reports that as a failure.
                    string typeToCheck = fld.Attributes["type"].Value;
                    int lengthToCheck = Convert.ToInt32(fld.Attributes["length"].Value);
                    build.Append(HL7Formatter.FormatValueByHL7Definitions(valueToCheck, typeToCheck, lengthToCheck) + "|");
                }
                //Needed to replace because any problem with multiple lines messages parsing.
                build.Append(_SegmentSeparator);


            }
            else
                foreach (XmlNode nod in node.ChildNodes)    //not a segment name - recursively call next child
                    AddSegmentToMessage(nod, segNames, build);
        }

        /// <summary>
        /// Load XML Message to XML Document
        /// </summary>
        /// <param name="MsgXML"></param>
        /// <param name="ErrInfo"></param>
        /// <returns></returns>
        private XmlDocument LoadMsgXML(string MsgXML, ref HL7ToDBErrorInfo ErrInfo)
        {
            // Invalid XML does not throw. The error is added to ErrInfo and null is returned,
            // which callers treat as failure.
            try
            {
                XmlDocument msgXML = new XmlDocument();
                msgXML.LoadXml(MsgXML);
                return msgXML;
            }
            catch (Exception ex)
            {
                ErrInfo.FullErrorText += Environment.NewLine + ex.Message;
                ErrInfo.ErrorToDisplay += Environment.NewLine + @"Message XML is not valid: " + ex.Message;
                return null;
            }
        }
    }
}
