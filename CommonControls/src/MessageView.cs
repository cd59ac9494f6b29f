using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using HL7MAPPING;
using HL7MSG;

namespace CommonControls
{
    /// <summary>
    /// The HL7 message editor: the text (vmMessageText), the parsed message (vmMessageStructure)
    /// and its event type's definition (vmEventTypeStructure), joined by a vmMediator so that a
    /// selection in one shows in the others. The Sender edits and sends messages with it. In the
    /// mapper (Mapper view mode) it is the inbound structure view: an event type is chosen above,
    /// its definition tree carries the rules and its nodes are dragged onto table columns, and a
    /// sample message can be opened and tested.
    /// </summary>
    public class MessageView : UserControl, IStructureView
    {
        private vmMediator _mediator;
        private vmMessageText txtMessage;
        private vmMessageStructure tvMessage;
        private vmEventTypeStructure tvEventType;
        private SplitContainer scMain, scTrees;
        private Label lblMessageTree, lblEventTree, lblStatus;
        private Panel pnlMapping;
        private HL7ComboBox cbEventTypes;
        private Button btnOpenMessage, btnTest, btnResponse;
        private TextBox txtResponse;
        private OpenFileDialog ofdMessage;

        private string _pathToFlavor;
        private string _msgVersion = "", _segmentSeparator = "\r";
        private bool _insertNULLs, _isUTF8, _settingResponse;
        private MessageViewType _viewMode = MessageViewType.Sender;
        private List<string> _msgNames = new List<string>();
        private List<string> _eventsInUse = new List<string>();
        private List<OpenedMessageFile> _openedFiles;
        private string _currentEventType = "";

        private SelectRulesInTheListHandler _selectRulesInTheList;
        private BeforeSelectEventTypeHandler _beforeSelectEventType;
        private SetEditedSavedValuesHandler _setEditedSavedValues;
        private SwitchToOutboundResponseHandler _switchToOutboundResponse;
        private SelectEventTypeHandler _selectEventType;
        private OnOpenMessageFileHandler _openMessageFile;
        private ExecuteInboundTestHandler _executeInboundTest;

        public MessageView()
        {
            _mediator = new vmMediator(this);
            txtMessage = new vmMessageText(_mediator) { Name = "txtMessage", Dock = DockStyle.Fill };
            tvMessage = new vmMessageStructure(_mediator) { Name = "tvMessage", Dock = DockStyle.Fill };
            tvEventType = new vmEventTypeStructure(_mediator) { Name = "tvEventType", Dock = DockStyle.Fill };
            _mediator.TextView = txtMessage;
            _mediator.MessageStructureView = tvMessage;
            _mediator.EventTypeStructureView = tvEventType;
            txtMessage.ReparseAfterEdit += () => Reparse(txtMessage.CurrentText);
            tvEventType.RuleSelected += rule => _selectRulesInTheList?.Invoke(rule, SelectionSource.Structure);

            lblMessageTree = new Label { Text = "Message", Dock = DockStyle.Top, Height = 16 };
            lblEventTree = new Label { Text = "Event type", Dock = DockStyle.Top, Height = 16 };
            scTrees = new SplitContainer { Name = "scTrees", Dock = DockStyle.Fill };
            scTrees.Panel1.Controls.AddRange(new Control[] { tvMessage, lblMessageTree });
            scTrees.Panel2.Controls.AddRange(new Control[] { tvEventType, lblEventTree });
            scMain = new SplitContainer { Name = "scMain", Dock = DockStyle.Fill };
            scMain.Panel1.Controls.Add(txtMessage);
            scMain.Panel2.Controls.Add(scTrees);
            lblStatus = new Label { Name = "lblStatus", Dock = DockStyle.Bottom, Height = 18 };

            cbEventTypes = new HL7ComboBox { Name = "cbEventTypes", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(2, 3), Width = 110 };
            cbEventTypes.GetItemValuesHandler = EventTypeItemValues;
            cbEventTypes.SelectionChangeCommitted += (s, e) => SelectEventType(cbEventTypes.SelectedItem as string ?? "", false);
            btnOpenMessage = new Button { Name = "btnOpenMessage", Text = "Open...", Location = new Point(116, 2), Width = 60 };
            btnOpenMessage.Click += (s, e) =>
            {
                if (ofdMessage.ShowDialog() == DialogResult.OK)
                    _openMessageFile?.Invoke(ofdMessage.FileName, _isUTF8);
            };
            btnTest = new Button { Name = "btnTest", Text = "Test", Location = new Point(180, 2), Width = 50 };
            btnTest.Click += (s, e) => _executeInboundTest?.Invoke(txtMessage.CurrentText, _insertNULLs);
            txtResponse = new TextBox { Name = "txtResponse", Location = new Point(236, 3), Width = 70 };
            txtResponse.TextChanged += (s, e) =>
            {
                if (!_settingResponse)
                    _setEditedSavedValues?.Invoke(true);
            };
            btnResponse = new Button { Name = "btnResponse", Text = "Map response", Location = new Point(310, 2), Width = 90 };
            btnResponse.Click += (s, e) => _switchToOutboundResponse?.Invoke(txtResponse.Text);
            pnlMapping = new Panel { Name = "pnlMapping", Dock = DockStyle.Top, Height = 28, Visible = false };
            pnlMapping.Controls.AddRange(new Control[] { cbEventTypes, btnOpenMessage, btnTest, txtResponse, btnResponse });
            ofdMessage = new OpenFileDialog { Filter = "HL7 messages|*.hl7;*.txt|All files|*.*" };

            Controls.AddRange(new Control[] { scMain, pnlMapping, lblStatus });
            Size = new Size(600, 250);
        }

        #region Sender and mapper
        /// <summary>
        /// Set when the user edits the text; the programs clear it after loading or saving.
        /// </summary>
        public bool Edited { get; set; }

        public ClearRulesHandler ClearRulesParent { get; set; }

        public LoadRulesForEventTypeHandler LoadRulesForEventTypeParent { get; set; }

        /// <summary>
        /// Sender: the event type tree follows the message. Mapper: the event type is chosen in the
        /// bar above, rules are shown on its tree and its nodes can be dragged.
        /// </summary>
        public void SetViewMode(MessageViewType mode)
        {
            _viewMode = mode;
            bool mapper = mode == MessageViewType.Mapper;
            pnlMapping.Visible = mapper;
            tvEventType.IsIndependent = mapper;
            tvEventType.AllowNodeDrag = tvMessage.AllowNodeDrag = mapper;
        }

        public void MessageViewInit(string PathToFlavor, string MsgVersion, string SegmentSeparator, bool InsertNULLs, bool isUTF8)
        {
            _pathToFlavor = PathToFlavor;
            _insertNULLs = InsertNULLs;
            SetVersion(MsgVersion, SegmentSeparator, isUTF8);
            _mediator.InitDefinitions(PathToFlavor, MsgVersion, SegmentSeparator, isUTF8);
        }

        private void SetVersion(string MsgVersion, string SegmentSeparator, bool isUTF8)
        {
            _msgVersion = MsgVersion;
            _segmentSeparator = SegmentSeparator;
            _isUTF8 = isUTF8;
        }

        public void LoadMessage(string MessageText, string PathToFlavor, string MsgVersion, string SegmentSeparator, bool isUTF8, bool ReloadStructure = true, bool FromSelection = false)
        {
            _pathToFlavor = PathToFlavor;
            SetVersion(MsgVersion, SegmentSeparator, isUTF8);
            _mediator.LoadMessage(MessageText, PathToFlavor, MsgVersion, SegmentSeparator, isUTF8, ReloadStructure, FromSelection);
        }

        /// <summary>
        /// KeepText true parses the text again (e.g. after another encoding is chosen); false
        /// empties the text and the message tree, and the rules' marks.
        /// </summary>
        public void Reset(bool KeepText)
        {
            tvMessage.Reset(KeepText);
            tvEventType.Reset(KeepText);
            lblStatus.Text = "";
            if (!KeepText)
                txtMessage.StartNewMessage();
            else
                Reparse(txtMessage.CurrentText);
        }

        /// <summary>
        /// Parses a text with the definitions in use and shows it; false before any are set.
        /// </summary>
        private bool Reparse(string text)
        {
            if (_pathToFlavor == null)
                return false;
            _mediator.LoadMessage(text, _pathToFlavor, _msgVersion, _segmentSeparator, _isUTF8, true, false);
            return true;
        }

        public int GetSpitterPosition()
        {
            return scMain.SplitterDistance;
        }

        public void SetSpitterPosition(int Position)
        {
            if (Position > 0 && Position < scMain.Width - scMain.Panel2MinSize)
                scMain.SplitterDistance = Position;
        }

        /// <summary>
        /// Shows in the status line whether the messages parsed; in the mapper, a message of
        /// another event type brings that event type and its rules, unless it was loaded for
        /// the event type chosen.
        /// </summary>
        public void ShowMessageValidity(string NewType, string CurrType, bool FromSelection)
        {
            if (NewType == "Same message")
                return;
            bool valid = tvMessage.ValidityText == "";
            lblStatus.ForeColor = valid ? Color.DarkGreen : Color.Red;
            lblStatus.Text = tvMessage.Nodes.Count == 0 ? "" : valid
                ? string.Join(", ", tvMessage.Nodes.Cast<TreeNode>().Select(n => n.Text)) + ": valid"
                : tvMessage.ValidityText;
            if (_viewMode == MessageViewType.Mapper && !FromSelection && NewType != "" && NewType != _currentEventType && _msgNames.Contains(NewType))
                SelectEventType(NewType, true);
        }

        public void ResetRules()
        {
            ClearRulesParent?.Invoke();
        }
        #endregion

        #region Sender
        /// <summary>
        /// The messages of the text, each with uniform segment ends; null when the text is empty.
        /// </summary>
        public string[] GetAllMessagesText()
        {
            string text = txtMessage.CurrentText;
            return text.Trim() == "" ? null : XMessage.FixMessageTextFromGUIOrFile(text, _segmentSeparator);
        }

        /// <summary>
        /// A field's text; segments are counted by line from 0, fields as vmMessageText does.
        /// </summary>
        public string GetComponentText(int SegmentNum, int ComponentNum)
        {
            return txtMessage.GetFieldText(SegmentNum, ComponentNum);
        }

        /// <summary>
        /// Puts a text into a field, adding separators when the segment is shorter; an edit.
        /// </summary>
        public void PlaceTextToMessageBySegmentComponent(int SegmentNum, int ComponentNum, string Text)
        {
            string text = txtMessage.TextWithField(SegmentNum, ComponentNum, Text);
            if (text == null)
                return;
            if (!Reparse(text))
                _mediator.SetMessageText(text);
            _mediator.SetEdited(true);
        }

        /// <summary>
        /// Whether a screen point lies on the editor, given the editor's screen location.
        /// </summary>
        public bool IfPointIsWithinEditor(Point EditorLocation, int X, int Y)
        {
            return new Rectangle(EditorLocation, Size).Contains(X, Y);
        }

        public void ResetSelection()
        {
            _mediator.ResetSelection();
        }

        public void ResetStatus()
        {
            lblStatus.Text = "";
        }

        /// <summary>
        /// Parses the text again with the current version (e.g. after another one is chosen).
        /// </summary>
        public void UpdateMessage()
        {
            if (_pathToFlavor != null)
                _mediator.LoadTree();
        }

        public void SetCurrentMsgVersion(string MsgVersion, string SegmentSeparator, bool InsertNULLs, bool isUTF8)
        {
            _insertNULLs = InsertNULLs;
            SetVersion(MsgVersion, SegmentSeparator, isUTF8);
            _mediator.SetCurrentMsgVersion(MsgVersion, SegmentSeparator, isUTF8);
        }

        public void StartNewMessage(string MsgVersion, string SegmentSeparator, bool isUTF8)
        {
            SetVersion(MsgVersion, SegmentSeparator, isUTF8);
            _mediator.SetCurrentMsgVersion(MsgVersion, SegmentSeparator, isUTF8);
            _mediator.StartNewMessage();
            lblStatus.Text = "";
        }

        /// <summary>
        /// The HL7 text of a message file in the HL7 V2.XML encoding (one message, or several
        /// under HL7MessagesSet, as the Sender saves them): "NotXML" when the file is not XML,
        /// "" when it cannot be read or holds no HL7 V2.XML message.
        /// </summary>
        public string TryToOpenXML(string PathToFile)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(PathToFile);
            }
            catch (XmlException)
            {
                return "NotXML";
            }
            catch (Exception)
            {
                return "";
            }
            XmlElement root = doc.DocumentElement;
            List<XmlElement> messages = root.LocalName == "HL7MessagesSet" ? root.ChildNodes.OfType<XmlElement>().ToList() : new List<XmlElement> { root };
            StringBuilder text = new StringBuilder();
            foreach (XmlElement message in messages)
            {
                XmlElement msh = message.ChildNodes.OfType<XmlElement>().FirstOrDefault();
                // HL7 V2.XML names MSH's fields MSH.n; other XML forms (HL7Library's) hold no such message
                if (msh == null || msh.LocalName != "MSH" || !msh.ChildNodes.OfType<XmlElement>().All(e => e.LocalName.StartsWith("MSH.")))
                    return "";
                string fieldSep = FieldElementText(msh, 1, "|"), encoding = FieldElementText(msh, 2, "^~\\&") + "^~\\&";
                foreach (XmlElement segment in message.ChildNodes.OfType<XmlElement>())
                {
                    SortedDictionary<int, List<string>> fields = new SortedDictionary<int, List<string>>();
                    foreach (XmlElement field in segment.ChildNodes.OfType<XmlElement>())
                    {
                        int number = ElementNumber(field);
                        if (!fields.ContainsKey(number))
                            fields[number] = new List<string>();
                        fields[number].Add(Composite(field, encoding[0], encoding[3]));
                    }
                    text.Append(segment.LocalName);
                    int first = segment.LocalName == "MSH" ? 3 : 1;
                    if (first == 3)
                        text.Append(fieldSep).Append(FieldElementText(msh, 2, "^~\\&"));
                    int last = fields.Count > 0 ? fields.Keys.Max() : 0;
                    for (int f = first; f <= last; f++)
                        text.Append(fieldSep).Append(fields.ContainsKey(f) ? string.Join(encoding[1].ToString(), fields[f]) : "");
                    text.Append('\r');
                }
            }
            return text.ToString();
        }

        private static string FieldElementText(XmlElement segment, int number, string otherwise)
        {
            XmlElement field = segment.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => ElementNumber(e) == number);
            return field != null ? field.InnerText : otherwise;
        }

        /// <summary>
        /// n of an element named "PID.n" or "XPN.n".
        /// </summary>
        private static int ElementNumber(XmlElement element)
        {
            return Convert.ToInt32(element.LocalName.Substring(element.LocalName.LastIndexOf('.') + 1));
        }

        /// <summary>
        /// A field's or component's text from its component (or subcomponent) elements.
        /// </summary>
        private static string Composite(XmlElement element, char separator, char subSeparator)
        {
            List<XmlElement> parts = element.ChildNodes.OfType<XmlElement>().ToList();
            if (parts.Count == 0)
                return element.InnerText;
            string[] texts = new string[parts.Max(p => ElementNumber(p))];
            foreach (XmlElement part in parts)
                texts[ElementNumber(part) - 1] = Composite(part, subSeparator, subSeparator);
            return string.Join(separator.ToString(), texts.Select(t => t ?? ""));
        }
        #endregion

        #region Mapper
        public void InitForMapping(LoadRulesForEventTypeHandler LoadRulesForEventType, ClearRulesHandler ClearRules,
            SelectRulesInTheListHandler SelectRulesInTheList, BeforeSelectEventTypeHandler BeforeSelectEventType,
            SetEditedSavedValuesHandler SetEditedSavedValues, SwitchToOutboundResponseHandler SwitchToOutboundResponse,
            SelectEventTypeHandler SelectEventType, OnOpenMessageFileHandler OpenMessageFile,
            ExecuteInboundTestHandler ExecuteInboundTest, List<string> MsgNames)
        {
            LoadRulesForEventTypeParent = LoadRulesForEventType;
            ClearRulesParent = ClearRules;
            _selectRulesInTheList = SelectRulesInTheList;
            _beforeSelectEventType = BeforeSelectEventType;
            _setEditedSavedValues = SetEditedSavedValues;
            _switchToOutboundResponse = SwitchToOutboundResponse;
            _selectEventType = SelectEventType;
            _openMessageFile = OpenMessageFile;
            _executeInboundTest = ExecuteInboundTest;
            _msgNames = MsgNames ?? new List<string>();
            cbEventTypes.Items.Clear();
            cbEventTypes.Items.AddRange(_msgNames.ToArray());
        }

        /// <summary>
        /// An event type in the list: in use when the mapping has rules for it, not enabled when
        /// its definition has errors.
        /// </summary>
        private string EventTypeItemValues(int Idx, out bool IsInUse, out bool IsEnabled)
        {
            string name = _msgNames[Idx];
            IsInUse = _eventsInUse.Contains(name);
            IsEnabled = true;
            try
            {
                HL7Library.HL7Structure flavor = tvEventType.Flavor as HL7Library.HL7Structure;
                IsEnabled = flavor == null || flavor.FindMessageErrorByEventType(name) == "";
            }
            catch (Exception) { }
            return name;
        }

        /// <summary>
        /// The event types that have rules in the mapping, shown in use in the list.
        /// </summary>
        public void UpdateEventTypesList(List<string> Events)
        {
            _eventsInUse = Events ?? new List<string>();
            cbEventTypes.Invalidate();
        }

        /// <summary>
        /// Marks the fields of the rules, reading them through the mapper's rule loading when it
        /// is set (which also fills the rules list and the tables).
        /// </summary>
        public void LoadCurrentRules(HL7Rules Rules)
        {
            tvEventType.ClearMarks();
            if (LoadRulesForEventTypeParent != null)
                _openedFiles = LoadRulesForEventTypeParent(null, false);
            else if (Rules != null)
                foreach (MsgRule rule in Rules.Rules)
                    tvEventType.MarkRule(rule);
        }

        /// <summary>
        /// Chosen in the list, or brought by a message: the mapper keeps the rules of the event
        /// type shown and reads those of the new one, then the tree and the rules are shown.
        /// </summary>
        private void SelectEventType(string EventType, bool FromSelection)
        {
            _beforeSelectEventType?.Invoke(EventType);
            ShowEventType(EventType);
            if (_selectEventType != null)
                _selectEventType(EventType);
            else
                LoadCurrentRules(null);
            ShowMessageOfEventType(EventType, FromSelection);
        }

        private void ShowEventType(string EventType)
        {
            _currentEventType = EventType ?? "";
            cbEventTypes.SelectedItem = _currentEventType != "" && cbEventTypes.Items.Contains(_currentEventType) ? _currentEventType : null;
            if (_currentEventType == "")
                tvEventType.Nodes.Clear();
            else
                _mediator.LoadEventType(_currentEventType);
            SetCaptionLayout();
        }

        /// <summary>
        /// Unless a message brought the event type, its active message file is shown, or the
        /// text is emptied when it holds a message of another event type.
        /// </summary>
        private void ShowMessageOfEventType(string EventType, bool FromSelection)
        {
            if (FromSelection)
                return;
            OpenedMessageFile file = _openedFiles?.FirstOrDefault(f => f.IsActive && File.Exists(f.PathToFile));
            if (file != null)
                LoadMessage(File.ReadAllText(file.PathToFile, _isUTF8 ? Encoding.UTF8 : Encoding.Default), _pathToFlavor, _msgVersion, _segmentSeparator, _isUTF8, true, true);
            else if (tvMessage.CurrentEventType != EventType)
            {
                txtMessage.StartNewMessage();
                tvMessage.Reset(false);
                lblStatus.Text = "";
            }
        }

        public int GetSecondSpitterPosition()
        {
            return scTrees.SplitterDistance;
        }

        public void SetSecondSpitterPosition(int Position)
        {
            if (Position > 0 && Position < scTrees.Width - scTrees.Panel2MinSize)
                scTrees.SplitterDistance = Position;
        }
        #endregion

        #region IStructureView
        /// <summary>
        /// The event type to show when a mapping is loaded: the one given when it has rules, else
        /// the first event type of the direction that has rules in the file, which is then
        /// selected. RulesFound tells whether rules were found.
        /// </summary>
        public string LoadFirstRuleFromFile(HL7Rules rules, string CurrentEventType, RulesDirection CurrentDirection, StructureSource CurrentSource, out bool RulesFound)
        {
            RulesFound = false;
            if (rules == null)
                return CurrentEventType;
            if (CurrentEventType != "" && rules.IsRulesDefined())
            {
                RulesFound = true;
                return CurrentEventType;
            }
            string first = rules.FindFirstEventTypeInLoadedXML(CurrentDirection);
            if (first == "")
                return CurrentEventType;
            SelectEventType(first, false);
            RulesFound = true;
            return first;
        }

        public void LoadSelectedType(bool FromSourceSwitch, bool ReloadStructure = true, bool FromSelection = false)
        {
            _beforeSelectEventType?.Invoke(_currentEventType);
            LoadStructure(_currentEventType, null, false, FromSourceSwitch, ReloadStructure, FromSelection);
        }

        /// <summary>
        /// Shows an event type's definition and loads its rules through the mapper (the given
        /// ones in place of the current ones, or those of the loaded mapping when null).
        /// </summary>
        public void LoadStructure(string EvType, List<MsgRule> rules, bool SetToSaved, bool FromSourceSwitch, bool ReloadStructure = true, bool FromSelection = false)
        {
            if (ReloadStructure || EvType != _currentEventType)
                ShowEventType(EvType);
            else
                tvEventType.ClearMarks();
            _openedFiles = LoadRulesForEventTypeParent?.Invoke(rules, FromSourceSwitch);
            if (SetToSaved)
                _setEditedSavedValues?.Invoke(false);
            ShowMessageOfEventType(_currentEventType, FromSelection);
        }

        /// <summary>
        /// Marks the rule's field; null when the event type has no such field.
        /// </summary>
        public MessageNodeInfo AddRule(MsgRule rule, bool RebuildOutputMessage = false)
        {
            vmTreeNode node = tvEventType.MarkRule(rule);
            if (node == null)
                return null;
            return new MessageNodeInfo(node.Info.FielldIndex, node.Info.TotalFielldIndex, 0, "", "", rule.MessageField, rule.Alias, rule.Segment,
                rule.TableName, rule.TableField, rule.Comment, rule.SequenceNum, rule.Component, rule.Repetition, rule.SubComponent, rule.EventType, node.IndexPath);
        }

        public void DeleteRule(MsgRule rule, bool RebuildOutputMessage = false)
        {
            tvEventType.UnmarkRule(rule);
        }

        public void DeleteAllRulesByTable(MsgRule rule, List<MsgRule> AllRules)
        {
            tvEventType.ClearMarks();
            foreach (MsgRule other in AllRules.Where(r => r.TableName != rule.TableName))
                tvEventType.MarkRule(other);
        }

        /// <summary>
        /// The response event type (e.g. ACK) of the inbound event type shown.
        /// </summary>
        public void SetResponseInfo(string RespForEvent)
        {
            _settingResponse = true;
            txtResponse.Text = RespForEvent ?? "";
            _settingResponse = false;
        }

        public string UpdateResponseInfo(string CurrResponse)
        {
            return txtResponse.Text;
        }

        public void SelectRulesInTheList(MsgRule rule)
        {
            _mediator.SelectRulesInTheList(rule);
        }

        public void RedrawEventList()
        {
            cbEventTypes.Invalidate();
        }

        public void SetCaptionLayout()
        {
            lblEventTree.Text = _currentEventType == "" ? "Event type" : "Event type " + _currentEventType;
        }

        /// <summary>
        /// Outbound start data has no place in the inbound message view.
        /// </summary>
        public void SynchronizeOutputStartData(string OldStart, string NewStart)
        {
        }

        /// <summary>
        /// Outbound data from the database has no place in the inbound message view.
        /// </summary>
        public void LoadData(long StartValue)
        {
        }
        #endregion
    }
}
