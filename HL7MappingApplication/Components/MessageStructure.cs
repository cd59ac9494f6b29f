using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CommonControls;
using HL7MAPPING;
using HL7MappingApplication.BL;

namespace HL7MappingApplication.Components
{
    /// <summary>
    /// The structure pane of outbound HL7 rules and of DICOM rules: an event type (or DICOM
    /// definition) is chosen above and its structure (MessageHandling.LoadMessageStructure) shown as a
    /// tree whose mapped nodes are marked. Outbound, a table column dropped on a field makes a rule, a
    /// constant can be set on the selected field, and the message built for a start value is shown
    /// beside the tree. DICOM, the tree's elements are dragged onto table columns.
    /// </summary>
    public class MessageStructure : UserControl, IStructureView
    {
        private MainFrm _parent;
        private bool _isACKMapping;
        private string _currentEventType = "";
        private StructureSource? _listSource;
        private List<string> _eventsInUse = new List<string>();

        private Panel pnlTop, pnlOutbound;
        private Label lblDirection;
        private HL7ComboBox cbEventTypes;
        private TextBox txtConstant, txtStartValue, txtOutput, txtErrors;
        private Button btnConstant, btnLoadData;
        private SplitContainer scMain, scSecond;
        private StructureTree tvStructure;

        public ClearRulesHandler ClearRulesParent { get; set; }
        public LoadRulesForEventTypeHandler LoadRulesForEventTypeParent { get; set; }

        /// <summary>
        /// The caption before the event types: the direction, or DICOM.
        /// </summary>
        public string DirectionText
        {
            get { return lblDirection.Text; }
            set { lblDirection.Text = value; }
        }

        public MessageStructure()
        {
            lblDirection = new Label { Name = "lblDirection", Location = new Point(2, 7), Width = 62, Font = new Font("Arial", 9F, FontStyle.Bold) };
            cbEventTypes = new HL7ComboBox { Name = "cbEventTypes", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(66, 3), Width = 120 };
            cbEventTypes.GetItemValuesHandler = EventTypeItemValues;
            cbEventTypes.SelectionChangeCommitted += (s, e) => SelectEventType(cbEventTypes.SelectedItem as string ?? "");
            txtConstant = new TextBox { Name = "txtConstant", Location = new Point(2, 3), Width = 80 };
            btnConstant = new Button { Name = "btnConstant", Text = "Set constant", Location = new Point(86, 2), Width = 85 };
            btnConstant.Click += btnConstant_Click;
            Label lblStart = new Label { Text = "Start value:", Location = new Point(180, 6), AutoSize = true };
            txtStartValue = new TextBox { Name = "txtStartValue", Location = new Point(250, 3), Width = 60 };
            btnLoadData = new Button { Name = "btnLoadData", Text = "Build", Location = new Point(314, 2), Width = 55 };
            btnLoadData.Click += btnLoadData_Click;
            pnlOutbound = new Panel { Name = "pnlOutbound", Dock = DockStyle.Top, Height = 28 };
            pnlOutbound.Controls.AddRange(new Control[] { txtConstant, btnConstant, lblStart, txtStartValue, btnLoadData });
            pnlTop = new Panel { Dock = DockStyle.Top, Height = 28 };
            pnlTop.Controls.AddRange(new Control[] { lblDirection, cbEventTypes });

            tvStructure = new StructureTree { Name = "tvStructure", Dock = DockStyle.Fill, AllowDrop = true };
            tvStructure.NodeRuleSelected += rule => _parent.SelectRulesInTheList(rule, SelectionSource.Structure);
            tvStructure.DragOver += tvStructure_DragOver;
            tvStructure.DragDrop += tvStructure_DragDrop;
            txtOutput = new TextBox { Name = "txtOutput", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, BackColor = Color.White, Font = new Font("Courier New", 8.25F) };
            txtErrors = new TextBox { Name = "txtErrors", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, BackColor = Color.White, ForeColor = Color.DarkRed };
            scSecond = new SplitContainer { Name = "scSecond", Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            scSecond.Panel1.Controls.Add(txtOutput);
            scSecond.Panel2.Controls.Add(txtErrors);
            scMain = new SplitContainer { Name = "scMain", Dock = DockStyle.Fill };
            scMain.Panel1.Controls.Add(tvStructure);
            scMain.Panel2.Controls.Add(scSecond);
            Controls.Add(scMain);
            Controls.Add(pnlOutbound);
            Controls.Add(pnlTop);
        }

        public void MessageStructureInit(MainFrm Parent, LoadRulesForEventTypeHandler LoadRulesForEventType, ClearRulesHandler ClearRules, bool ACKMapping)
        {
            _parent = Parent;
            LoadRulesForEventTypeParent = LoadRulesForEventType;
            ClearRulesParent = ClearRules;
            _isACKMapping = ACKMapping;
            tvStructure.InitDefinitions(MessageHandling.PathToFlavor, AppInfo.MsgVersion, MessageHandling.SegmentSeparator, MessageHandling.IsUTF8);
            FillEventTypes();
            SetCaptionLayout();
        }

        #region Event types
        /// <summary>
        /// HL7 event types from the definitions, or the IDs of the DICOM definitions whose templates
        /// are in the DICOMTemplates folder.
        /// </summary>
        private void FillEventTypes()
        {
            _listSource = MessageHandling.CurrentSource;
            cbEventTypes.Items.Clear();
            string templates = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DICOMTemplates");
            if (MessageHandling.CurrentSource == StructureSource.DICOM && Directory.Exists(templates))
                cbEventTypes.Items.AddRange(Directory.GetFiles(templates).Select(f => AppInfo.dICOMDefinitionsHandler.FindIDByPath(f))
                    .Where(id => id != "").Distinct().OrderBy(id => id).ToArray());
            else if (MessageHandling.CurrentSource == StructureSource.HL7 && AppInfo.eveTypesParser != null)
                cbEventTypes.Items.AddRange(AppInfo.eveTypesParser.MsgNames.ToArray());
        }

        /// <summary>
        /// An event type is in use when the mapping has rules for it.
        /// </summary>
        private string EventTypeItemValues(int Idx, out bool IsInUse, out bool IsEnabled)
        {
            string name = cbEventTypes.Items[Idx].ToString();
            IsInUse = _eventsInUse.Contains(name) || (name == _currentEventType && AppInfo.CurrentRules != null && AppInfo.CurrentRules.IsRulesDefined());
            IsEnabled = true;
            return name;
        }

        public void UpdateEventTypesList(List<string> Events)
        {
            _eventsInUse = Events ?? new List<string>();
            cbEventTypes.Invalidate();
        }

        public void RedrawEventList()
        {
            cbEventTypes.Invalidate();
        }

        /// <summary>
        /// The rules of the event type shown are kept in the mapping, then the chosen one's are shown.
        /// </summary>
        private void SelectEventType(string EventType)
        {
            if (EventType == _currentEventType)
                return;
            _parent.BeforeLoadEventType(EventType);
            if (MessageHandling.CurrentSource == StructureSource.HL7)
                AppInfo.SetCurrentTypes();
            LoadStructure(EventType, null, false, false);
        }

        /// <summary>
        /// Called before MessageHandling.CurrentSource changes: the other source's event types and
        /// structures are shown from now on.
        /// </summary>
        public void SwitchSource()
        {
            _currentEventType = "";
            _listSource = null;
            tvStructure.Reset(false);
            txtOutput.Text = txtErrors.Text = "";
        }

        public void SetCaptionLayout()
        {
            bool dicom = MessageHandling.CurrentSource == StructureSource.DICOM;
            DirectionText = dicom ? "DICOM" : AppInfo.CurrentDirection.ToString();
            pnlOutbound.Visible = !dicom && AppInfo.CurrentDirection == RulesDirection.Outbound;
            tvStructure.AllowNodeDrag = dicom || _isACKMapping;
            scMain.Panel2Collapsed = dicom;
        }
        #endregion

        #region IStructureView
        /// <summary>
        /// The event type to show when a mapping is loaded: the one given when it has rules, else the
        /// first one of this source that has rules in the file, which is then selected.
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
            if (_listSource != CurrentSource)
                FillEventTypes();
            string first = CurrentSource == StructureSource.HL7 ? rules.FindFirstEventTypeInLoadedXML(CurrentDirection)
                : rules.Events.FirstOrDefault(ev => cbEventTypes.Items.Contains(ev)) ?? "";
            if (first == "")
                return CurrentEventType;
            SelectEventType(first);
            RulesFound = true;
            return first;
        }

        public void LoadSelectedType(bool FromSourceSwitch, bool ReloadStructure = true, bool FromSelection = false)
        {
            LoadStructure(_currentEventType, null, false, FromSourceSwitch, ReloadStructure, FromSelection);
        }

        /// <summary>
        /// Shows the event type's structure and loads its rules through the main form (the given ones
        /// in place of the current ones, or those of the loaded mapping when null).
        /// </summary>
        public void LoadStructure(string EvType, List<MsgRule> rules, bool SetToSaved, bool FromSourceSwitch, bool ReloadStructure = true, bool FromSelection = false)
        {
            if (_listSource != MessageHandling.CurrentSource)
                FillEventTypes();
            if (ReloadStructure || EvType != _currentEventType)
                ShowStructure(EvType);
            else
                tvStructure.ClearMarks();
            LoadRulesForEventTypeParent?.Invoke(rules, FromSourceSwitch);
            if (SetToSaved)
                _parent.SetEditedSavedValues(false);
            ReloadOutput(AppInfo.CurrentInteractiveEvType != _currentEventType);
        }

        private void ShowStructure(string EvType)
        {
            _currentEventType = EvType ?? "";
            cbEventTypes.SelectedItem = cbEventTypes.Items.Contains(_currentEventType) ? _currentEventType : null;
            txtErrors.Text = "";
            XmlDocument structure = null;
            if (_currentEventType != "")
                try
                {
                    structure = MessageHandling.LoadMessageStructure(_currentEventType, false);
                }
                catch (Exception ex)
                {
                    txtErrors.Text = ex.Message;
                }
            tvStructure.LoadStructure(structure, _currentEventType, MessageHandling.CurrentSource == StructureSource.DICOM);
            SetCaptionLayout();
        }

        /// <summary>
        /// Marks the rule's node; null when the structure has no such node.
        /// </summary>
        public MessageNodeInfo AddRule(MsgRule rule, bool RebuildOutputMessage = false)
        {
            vmTreeNode node = tvStructure.MarkRule(rule);
            if (node == null)
                return null;
            if (RebuildOutputMessage)
                ReloadOutput(false);
            return new MessageNodeInfo(node.Info.FielldIndex, node.Info.TotalFielldIndex, 0, "", "", rule.MessageField, rule.Alias, rule.Segment,
                rule.TableName, rule.TableField, rule.Comment, rule.SequenceNum, rule.Component, rule.Repetition, rule.SubComponent, rule.EventType, node.IndexPath);
        }

        public void DeleteRule(MsgRule rule, bool RebuildOutputMessage = false)
        {
            tvStructure.UnmarkRule(rule);
            if (RebuildOutputMessage)
                ReloadOutput(false);
        }

        public void DeleteAllRulesByTable(MsgRule rule, List<MsgRule> AllRules)
        {
            tvStructure.ClearMarks();
            foreach (MsgRule other in AllRules.Where(r => !string.Equals(r.TableName, rule.TableName, StringComparison.OrdinalIgnoreCase)))
                tvStructure.MarkRule(other);
            ReloadOutput(false);
        }

        /// <summary>
        /// The response of outbound rules is edited in the rules list; DICOM files have none.
        /// </summary>
        public void SetResponseInfo(string RespForEvent)
        {
        }

        public string UpdateResponseInfo(string CurrResponse)
        {
            return CurrResponse;
        }

        public void SelectRulesInTheList(MsgRule rule)
        {
            tvStructure.SelectRulesInTheList(rule);
        }

        /// <summary>
        /// A new start point makes the start value meaningless.
        /// </summary>
        public void SynchronizeOutputStartData(string OldStart, string NewStart)
        {
            if (OldStart != NewStart)
                LoadData(-1);
        }

        /// <summary>
        /// Builds the message of the start row with this value and shows the rows it is built from;
        /// a negative value empties both.
        /// </summary>
        public void LoadData(long StartValue)
        {
            AppInfo.CurrentInteractiveStartValue = StartValue;
            AppInfo.CurrentInteractiveEvType = _currentEventType;
            txtStartValue.Text = StartValue < 0 ? "" : StartValue.ToString();
            ReloadOutput(false);
            _parent.LoadDBValues(StartValue);
        }
        #endregion

        #region Outbound
        /// <summary>
        /// Builds the outbound message of the start value again (after the rules changed); ResetStart
        /// forgets the start value first.
        /// </summary>
        public void ReloadOutput(bool ResetStart)
        {
            if (ResetStart)
            {
                AppInfo.CurrentInteractiveStartValue = -1;
                txtStartValue.Text = "";
            }
            txtOutput.Text = "";
            HL7Rules rules = AppInfo.CurrentRules;
            if (MessageHandling.CurrentSource != StructureSource.HL7 || AppInfo.CurrentDirection != RulesDirection.Outbound || rules == null
                || AppInfo.CurrentInteractiveStartValue < 0 || !rules.IsRulesDefined() || rules.StartTable == "" || !rules.IsStartPointValid)
                return;
            txtErrors.Text = "";
            string result = "";
            try
            {
                MessageHandling.TestOutboundRules(AppInfo.CurrentInteractiveStartValue, ref result);
                txtOutput.Text = result.Replace(MessageHandling.SegmentSeparator, "\r\n");
            }
            catch (Exception ex)
            {
                txtErrors.Text = ex.Message;
            }
        }

        private void btnLoadData_Click(object sender, EventArgs e)
        {
            long start;
            if (long.TryParse(txtStartValue.Text.Trim(), out start))
                LoadData(start);
            else
                txtErrors.Text = "The start value must be a number.";
        }

        private void btnConstant_Click(object sender, EventArgs e)
        {
            vmTreeNode node = tvStructure.SelectedNode as vmTreeNode;
            if (node == null || node.Kind != SelectionType.Field)
                return;
            MsgRule field = node.Info.RuleInfo;
            _parent.AddConstantRule(new MsgRule(field.Alias, field.Segment, field.MessageField, field.SequenceNum, field.Component, 0,
                field.SubComponent, "**CONSTANT**", txtConstant.Text, _currentEventType, ""));
        }

        private vmTreeNode DropTarget(DragEventArgs e)
        {
            if (AppInfo.CurrentDirection != RulesDirection.Outbound || _isACKMapping || !e.Data.GetDataPresent(typeof(MessageNodeInfo)))
                return null;
            vmTreeNode node = tvStructure.GetNodeAt(tvStructure.PointToClient(new Point(e.X, e.Y))) as vmTreeNode;
            return node != null && node.Kind == SelectionType.Field ? node : null;
        }

        private void tvStructure_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DropTarget(e) != null ? DragDropEffects.Move : DragDropEffects.None;
        }

        /// <summary>
        /// A table column dropped on a field: the field is written from the column.
        /// </summary>
        private void tvStructure_DragDrop(object sender, DragEventArgs e)
        {
            vmTreeNode node = DropTarget(e);
            if (node == null)
                return;
            MsgRule column = ((MessageNodeInfo)e.Data.GetData(typeof(MessageNodeInfo))).RuleInfo;
            MsgRule field = node.Info.RuleInfo;
            _parent.AddRule(new MsgRule(field.Alias, field.Segment, field.MessageField, field.SequenceNum, field.Component, 0, field.SubComponent,
                column.TableName, column.TableField, _currentEventType, ""), true, true, true, true);
        }
        #endregion

        public void Reset()
        {
            tvStructure.ClearMarks();
            txtOutput.Text = txtErrors.Text = "";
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

        public int GetSecondSpitterPosition()
        {
            return scSecond.SplitterDistance;
        }

        public void SetSecondSpitterPosition(int Position)
        {
            if (Position > 0 && Position < scSecond.Height - scSecond.Panel2MinSize)
                scSecond.SplitterDistance = Position;
        }

        /// <summary>
        /// The structure tree: an HL7 event type as the message editor's event type tree shows it, or
        /// a DICOM definition's template, each element a node with its tag (-1001 for the file id)
        /// and its sequences as groups. Nothing joins it to a message text.
        /// </summary>
        private class StructureTree : vmEventTypeStructure
        {
            private int _dicomIndex;

            public StructureTree() : base(new vmMediator())
            {
            }

            public event Action<MsgRule> NodeRuleSelected;

            public void LoadStructure(XmlDocument Structure, string EventType, bool IsDICOM)
            {
                BeginUpdate();
                try
                {
                    Reset(false);
                    if (Structure == null || Structure.DocumentElement == null)
                        return;
                    vmTreeNode root;
                    if (IsDICOM)
                    {
                        _dicomIndex = 0;
                        root = new vmTreeNode(EventType, SelectionType.EntireMessage) { EventType = EventType };
                        root.Tag = new MessageNodeInfo(0, _dicomIndex++, 0, "", "", "DICOM", "", "", "", "", "", 0, 0, 0, 0, EventType, "");
                        Nodes.Add(root);
                        AddDICOMElements(root, Structure.DocumentElement, "");
                    }
                    else
                    {
                        root = AddRoot(EventType, EventType);
                        AddEntities(root, Structure.DocumentElement, "", null);
                    }
                    root.Expand();
                }
                finally { EndUpdate(); }
            }

            /// <summary>
            /// A sequence is a group ("DICOM": it takes no rule) of its items' elements.
            /// </summary>
            private void AddDICOMElements(vmTreeNode parent, XmlElement element, string alias)
            {
                foreach (XmlElement el in element.ChildNodes.OfType<XmlElement>())
                {
                    int tag = Convert.ToInt32(el.GetAttribute("tag"));
                    bool sequence = !el.HasAttribute("type");
                    string text = (tag == -1001 ? "File ID " : "(" + tag.ToString("X8").Insert(4, ",") + ") ") + el.Name + (sequence ? "" : " [" + el.GetAttribute("type") + "]");
                    vmTreeNode node = new vmTreeNode(text, sequence ? SelectionType.Alias : SelectionType.Field) { EventType = parent.EventType, IndexPath = alias + ":" + tag };
                    node.Tag = new MessageNodeInfo(tag, _dicomIndex++, 0, el.GetAttribute("type"), "", sequence ? "DICOM" : el.Name, alias, "", "", "", "",
                        tag, 0, 0, 0, parent.EventType, "");
                    parent.Nodes.Add(node);
                    if (sequence)
                        AddDICOMElements(node, el, alias + (alias != "" ? "/" : "") + el.Name);
                }
            }

            protected override void OnAfterSelect(TreeViewEventArgs e)
            {
                vmTreeNode node = e.Node as vmTreeNode;
                if (!_selectingFromOutside && node != null && node.Rules.Count > 0 && NodeRuleSelected != null)
                    NodeRuleSelected(node.Rules[0]);
            }
        }
    }
}
