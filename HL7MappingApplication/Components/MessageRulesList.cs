/*
 * Shows the rules of the current event type as a scrolling stack of OneRulePresentation rows under
 * a caption bar, with an outbound-only strip above for the start point and the response. Init
 * hands over the main form and the select, delete and update handlers, and must run before rows
 * are added, because AddRule, the row events and the Map response button all call into them. A row
 * raises its own clicks, edits and deletions through SelectRow, UpdateRow, DeleteRow and
 * CommentEdited, and the list passes them on to those handlers. Row positions come only from the
 * order of _rows, so every removal ends by stacking the rows again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonControls;
using DAL;
using HL7MAPPING;
using HL7MappingApplication.BL;

namespace HL7MappingApplication.Components
{
    /// <summary>
    /// The rules of the event type shown, one OneRulePresentation row each, in the order they were
    /// added. For outbound rules it also holds the start point (dropped from a table column) and the
    /// response event type, whose inbound rules the Map response button opens.
    /// </summary>
    public class MessageRulesList : UserControl
    {
        /// <summary>
        /// Row i sits at i * RowHeight within the scrolled content, so the list index alone sets a
        /// row's place.
        /// </summary>
        private const int RowHeight = 24;

        private MainFrm _parent;
        private SelectRulesInTheListHandler _selectRulesInTheList;
        private DeleteRuleHandler _deleteRule;
        private UpdateRuleHandler _updateRule;
        /// <summary>
        /// Kept in display order; RemoveRows and ResizeAll re-stack the rows from this list.
        /// </summary>
        private List<OneRulePresentation> _rows = new List<OneRulePresentation>();
        /// <summary>
        /// Set while code writes txtResponse, so txtResponse_TextChanged can tell a load apart from
        /// a user edit and does not mark the mapping as edited.
        /// </summary>
        private bool _settingResponse;

        private Panel pnlOutbound;
        private TextBox txtStartPoint;
        private TextBox txtResponse;
        private Button btnMapResponse;
        private Panel pnlCaptions;
        private Label[] lblCaptions;
        private Panel pnlRows;

        public MessageRulesList()
        {
            Label lblStart = new Label { Text = "Start point:", Location = new Point(0, 6), AutoSize = true };
            txtStartPoint = new TextBox { Name = "txtStartPoint", ReadOnly = true, AllowDrop = true, Location = new Point(75, 3), Width = 220, BackColor = Color.White };
            txtStartPoint.DragEnter += txtStartPoint_DragEnter;
            txtStartPoint.DragDrop += txtStartPoint_DragDrop;
            Label lblResponse = new Label { Text = "Response:", Location = new Point(310, 6), AutoSize = true };
            txtResponse = new TextBox { Name = "txtResponse", Location = new Point(375, 3), Width = 90 };
            txtResponse.TextChanged += txtResponse_TextChanged;
            btnMapResponse = new Button { Name = "btnMapResponse", Text = "Map response", Location = new Point(470, 2), Width = 100 };
            // Hands the response as typed, not as saved, together with the current event type to
            // the main form.
            btnMapResponse.Click += (s, e) => _parent.SwitchToInboundResponse(txtResponse.Text, AppInfo.CurrentEventType);
            // Hidden until RestructureMessageControls or LoadStartPoint finds the direction is
            // outbound.
            pnlOutbound = new Panel { Name = "pnlOutbound", Dock = DockStyle.Top, Height = 28, Visible = false };
            pnlOutbound.Controls.AddRange(new Control[] { lblStart, txtStartPoint, lblResponse, txtResponse, btnMapResponse });
            lblCaptions = new[] { "Message field", "Rep.", "Table", "Column / constant", "Comment" }
                .Select(t => new Label { Text = t, AutoSize = false, Height = 18, Font = new Font("Arial", 8.25F, FontStyle.Bold) }).ToArray();
            pnlCaptions = new Panel { Name = "pnlCaptions", Dock = DockStyle.Top, Height = 18 };
            pnlCaptions.Controls.AddRange(lblCaptions);
            pnlRows = new Panel { Name = "pnlRows", Dock = DockStyle.Fill, AutoScroll = true };
            // WinForms docks the last-added control first, so pnlOutbound takes the top edge,
            // pnlCaptions goes under it, and pnlRows, added first, fills what is left.
            Controls.Add(pnlRows);
            Controls.Add(pnlCaptions);
            Controls.Add(pnlOutbound);
        }

        /// <summary>
        /// Stores the parent and the three handlers; ClearAll also empties the start point and the
        /// response before the captions and rows are fitted to the current source and direction.
        /// </summary>
        public void Init(MainFrm Parent, bool ClearAll, SelectRulesInTheListHandler SelectRulesInTheList, DeleteRuleHandler DeleteRule, UpdateRuleHandler UpdateRule)
        {
            _parent = Parent;
            _selectRulesInTheList = SelectRulesInTheList;
            _deleteRule = DeleteRule;
            _updateRule = UpdateRule;
            if (ClearAll)
                ClearRules(true);
            RestructureMessageControls();
        }

        #region Rows
        /// <summary>
        /// The rows fill the list beside its scroll bar, and are 200 wide at the least.
        /// </summary>
        private int RowWidth
        {
            // For example, a 600-wide pnlRows with a 17-pixel scroll bar gives rows 600 - 17 - 4 =
            // 579 wide.
            get { return Math.Max(pnlRows.Width - SystemInformation.VerticalScrollBarWidth - 4, 200); }
        }

        public OneRulePresentation AddRule(MsgRule rule, bool Select)
        {
            OneRulePresentation row = new OneRulePresentation(rule, this);
            // AutoScrollPosition.Y is zero or negative, so adding it keeps the row at its logical
            // place when the panel is scrolled: with 3 rows and 30 pixels scrolled, the new row
            // goes to 72 - 30 = 42.
            row.SetBounds(0, _rows.Count * RowHeight + pnlRows.AutoScrollPosition.Y, RowWidth, RowHeight);
            row.ShowRepetition(MessageHandling.CurrentSource == StructureSource.HL7);
            _rows.Add(row);
            pnlRows.Controls.Add(row);
            if (Select)
                SelectRow(row);
            // Only the first row redraws the event list; RemoveRows redraws it again when the list
            // becomes empty.
            if (_rows.Count == 1)
                _parent.RedrawEventList();
            return row;
        }

        private void RemoveRows(Func<OneRulePresentation, bool> which)
        {
            // The matches are copied with ToList first, because _rows changes inside the loop.
            List<OneRulePresentation> removed = _rows.Where(which).ToList();
            foreach (OneRulePresentation row in removed)
            {
                _rows.Remove(row);
                pnlRows.Controls.Remove(row);
                row.Dispose();
            }
            // Re-stacks the remaining rows so that no gaps are left where rows were removed.
            ResizeAll(Width);
            // Redraws only when this call emptied a list that had rows, not when it was already
            // empty.
            if (removed.Count > 0 && _rows.Count == 0)
                _parent.RedrawEventList();
        }

        public void DeleteRule(MsgRule rule)
        {
            // Removes every row matching by SameRule, duplicates included.
            RemoveRows(r => SameRule(r.Rule, rule));
        }

        public void DeleteAllRulesByTable(MsgRule rule)
        {
            // Matches the table name only, case-insensitively, so a constant rule passed here
            // removes every row whose table is the constant marker.
            RemoveRows(r => string.Equals(r.Rule.TableName, rule.TableName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Empties the list; All also empties the start point and response.
        /// </summary>
        public void ClearRules(bool All)
        {
            RemoveRows(r => true);
            if (All)
            {
                txtStartPoint.Text = "";
                txtStartPoint.BackColor = Color.White;
                SetResponseText("");
            }
        }

        public bool AllIsValid()
        {
            // True for an empty list.
            return _rows.All(r => r.DBValid && r.MsgValid);
        }

        /// <summary>
        /// Stacks the rows and fits them to the list's width.
        /// </summary>
        public void ResizeAll(int NewWidth)
        {
            int width = RowWidth;
            for (int i = 0; i < _rows.Count; i++)
                _rows[i].SetBounds(0, i * RowHeight + pnlRows.AutoScrollPosition.Y, width, RowHeight);
            // The captions use the same PartBounds as the rows, so each caption stays above its
            // column of boxes.
            Rectangle[] parts = OneRulePresentation.PartBounds(width);
            for (int i = 0; i < lblCaptions.Length; i++)
                lblCaptions[i].SetBounds(parts[i].X, 0, parts[i].Width, 18);
        }

        /// <summary>
        /// Fits the captions and rows to the source and direction: DICOM rules have no repetition,
        /// outbound rules a start point and a response.
        /// </summary>
        public void RestructureMessageControls()
        {
            bool hl7 = MessageHandling.CurrentSource == StructureSource.HL7;
            pnlOutbound.Visible = AppInfo.CurrentDirection == RulesDirection.Outbound;
            lblCaptions[0].Text = hl7 ? "Message field" : "DICOM tag";
            // The repetition caption is hidden, but its slot in PartBounds is kept, so the other
            // captions do not shift.
            lblCaptions[1].Visible = hl7;
            foreach (OneRulePresentation row in _rows)
                row.ShowRepetition(hl7);
            ResizeAll(Width);
        }

        public void SelectRulesInTheList(MsgRule rule, SelectionSource ByWhat)
        {
            OneRulePresentation first = null;
            foreach (OneRulePresentation row in _rows)
            {
                // A null rule clears every selection; otherwise every row matching by SameRule is
                // selected, and the panel scrolls to the first one.
                row.Selected = rule != null && SameRule(row.Rule, rule);
                if (row.Selected && first == null)
                    first = row;
            }
            if (first != null)
                pnlRows.ScrollControlIntoView(first);
        }

        /// <summary>
        /// Reports the click to the outer handler first; if that handler has not selected the row
        /// by calling back into SelectRulesInTheList, the row is selected here.
        /// </summary>
        internal void SelectRow(OneRulePresentation row)
        {
            _selectRulesInTheList?.Invoke(row.Rule, SelectionSource.Rules);
            if (!row.Selected)
                SelectRulesInTheList(row.Rule, SelectionSource.Rules);
        }

        internal void DeleteRow(OneRulePresentation row)
        {
            // Only the handler is called; no row is removed in this method.
            _deleteRule?.Invoke(row.Rule, true, AppInfo.CurrentDirection == RulesDirection.Outbound);
        }

        /// <summary>
        /// A row's repetition or constant was edited: the rule is replaced in every pane.
        /// </summary>
        internal void UpdateRow(OneRulePresentation row, MsgRule NewRule)
        {
            // The handler's result marks both validity flags at once and colors all of the row's
            // boxes: white when valid, light coral when not.
            bool valid = _updateRule(row.Rule, NewRule, false);
            row.Rule = NewRule;
            row.DBValid = row.MsgValid = valid;
            row.SetTextBoxesColor(valid ? Color.White : Color.LightCoral);
            _parent.CheckTestMenu();
        }

        internal void CommentEdited()
        {
            // Only marks the mapping as edited; the text reaches the rules in
            // UpdateRulesFromTextBoxes.
            _parent.SetEditedSavedValues(true);
        }

        /// <summary>
        /// Copies the comments typed in the rows into the rules.
        /// </summary>
        public void UpdateRulesFromTextBoxes()
        {
            foreach (OneRulePresentation row in _rows)
            {
                row.Rule.Comment = row.CommentText;
                // The row's rule may be a different object from the one in AppInfo.CurrentRules,
                // so every equal rule there gets the comment too.
                foreach (MsgRule rule in AppInfo.CurrentRules.Rules.Where(r => SameRule(r, row.Rule)))
                    rule.Comment = row.CommentText;
            }
        }

        internal static bool SameRule(MsgRule a, MsgRule b)
        {
            // Compares position and target: alias, segment, sequence, component, repetition and
            // subcomponent exactly, table and column ignoring case; message field, event type and
            // comment are not compared.
            return a.Alias == b.Alias && a.Segment == b.Segment && a.SequenceNum == b.SequenceNum && a.Component == b.Component
                && a.Repetition == b.Repetition && a.SubComponent == b.SubComponent
                && string.Equals(a.TableName, b.TableName, StringComparison.OrdinalIgnoreCase) && string.Equals(a.TableField, b.TableField, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region Start point and response
        /// <summary>
        /// The outbound start point; MessTypeField is the start table's column that the rules write
        /// into MSH-9 (the message type), or "". False when no start point is set.
        /// </summary>
        public bool GetStartPoint(ref string StartTable, ref string StartField, ref string MessTypeField)
        {
            StartTable = AppInfo.CurrentRules.StartTable;
            StartField = AppInfo.CurrentRules.StartField;
            // A ref parameter cannot be used inside a lambda, so the table is copied to a local
            // first.
            string table = StartTable;
            // The first rule with segment "MSH", SequenceNum 8 and the start table (ignoring case)
            // supplies MessTypeField.
            MsgRule typeRule = AppInfo.CurrentRules.Rules.FirstOrDefault(r => r.Segment == "MSH" && r.SequenceNum == 8 && string.Equals(r.TableName, table, StringComparison.OrdinalIgnoreCase));
            MessTypeField = typeRule == null ? "" : typeRule.TableField;
            return StartTable != "" && StartField != "";
        }

        public void LoadStartPoint()
        {
            HL7Rules rules = AppInfo.CurrentRules;
            // Shown as "Table.Field", or empty when no start table is set.
            txtStartPoint.Text = rules.StartTable == "" ? "" : rules.StartTable + "." + rules.StartField;
            txtStartPoint.BackColor = rules.IsStartPointValid ? Color.White : Color.LightCoral;
            pnlOutbound.Visible = AppInfo.CurrentDirection == RulesDirection.Outbound;
        }

        private void txtStartPoint_DragEnter(object sender, DragEventArgs e)
        {
            // Accepts only dragged MessageNodeInfo data, and only for outbound rules.
            e.Effect = e.Data.GetDataPresent(typeof(MessageNodeInfo)) && AppInfo.CurrentDirection == RulesDirection.Outbound ? DragDropEffects.Move : DragDropEffects.None;
        }

        /// <summary>
        /// A column dropped here becomes the start point: a message is built for each of its rows.
        /// The queue trigger of the old start point is dropped when the mapping is saved.
        /// </summary>
        private void txtStartPoint_DragDrop(object sender, DragEventArgs e)
        {
            // The as cast gives null for any other payload, and the drop is then ignored.
            MessageNodeInfo ni = e.Data.GetData(typeof(MessageNodeInfo)) as MessageNodeInfo;
            if (ni == null)
                return;
            HL7Rules rules = AppInfo.CurrentRules;
            // Read before LoadStartPoint overwrites the box, so the main form gets both the old
            // and the new text.
            string oldStart = txtStartPoint.Text;
            // The previous start point's trigger name is queued only if a start point was set.
            if (rules.StartTable != "")
                AppInfo.ListOfTriggersToDelete.Add(AppInfo.BuildTriggerName(rules.StartTable, rules.StartField));
            rules.StartTable = ni.RuleInfo.TableName;
            rules.StartField = ni.RuleInfo.TableField;
            // LoadStartPoint colors the box light coral when this check fails.
            rules.IsStartPointValid = DBService.IsStartPointValid(rules.StartTable, rules.StartField);
            LoadStartPoint();
            _parent.SynchronizeOutputStartData(oldStart, txtStartPoint.Text);
            _parent.SetEditedSavedValues(true);
        }

        public void SetResponseInfo()
        {
            SetResponseText(AppInfo.CurrentRules.Response);
        }

        private void SetResponseText(string Response)
        {
            _settingResponse = true;
            // A null response is shown as an empty box.
            txtResponse.Text = Response ?? "";
            _settingResponse = false;
        }

        private void txtResponse_TextChanged(object sender, EventArgs e)
        {
            // Skips changes made through SetResponseText, and edits made while no rules are
            // loaded.
            if (_settingResponse || AppInfo.CurrentRules == null)
                return;
            AppInfo.CurrentRules.Response = txtResponse.Text;
            _parent.SetEditedSavedValues(true);
        }
        #endregion

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Rows and captions follow every resize of the list.
            ResizeAll(Width);
        }
    }

    /// <summary>
    /// One rule in the list: its message field (or DICOM tag), repetition, table and column (or the
    /// constant it writes) and comment, red when the message or the database has no place for it.
    /// The repetition and a constant can be edited, which replaces the rule; the comment is copied
    /// into the rule when the mapping is saved.
    /// </summary>
    public class OneRulePresentation : UserControl
    {
        /// <summary>
        /// The owning list; every click, edit and deletion is passed to it.
        /// </summary>
        private MessageRulesList _list;
        private MsgRule _rule;
        private bool _selected;
        private TextBox txtMessage, txtRepetition, txtTable, txtField, txtComment;
        private Button btnDelete;

        public bool DBValid { get; set; }
        public bool MsgValid { get; set; }

        public OneRulePresentation(MsgRule Rule, MessageRulesList List)
        {
            _list = List;
            // A new row counts as valid until UpdateRow says otherwise.
            DBValid = MsgValid = true;
            Padding = new Padding(2);
            txtMessage = Box("txtMessage", true);
            txtRepetition = Box("txtRepetition", false);
            txtTable = Box("txtTable", true);
            txtField = Box("txtField", true);
            txtComment = Box("txtComment", false);
            btnDelete = new Button { Name = "btnDelete", Text = "x", FlatStyle = FlatStyle.Flat, Size = new Size(22, 20) };
            btnDelete.FlatAppearance.BorderSize = 0;
            btnDelete.Click += (s, e) => _list.DeleteRow(this);
            Controls.Add(btnDelete);
            // Validated fires once focus leaves a box that passed validation, so EditRule runs
            // once per edit, not once per keystroke.
            txtRepetition.Validated += (s, e) => EditRule();
            txtField.Validated += (s, e) => EditRule();
            // Only typing in the focused box counts; the setter of Rule writes the comment while
            // the box is not focused.
            txtComment.TextChanged += (s, e) => { if (txtComment.Focused) _list.CommentEdited(); };
            // Set last, because the setter fills the boxes created above.
            this.Rule = Rule;
        }

        private TextBox Box(string Name, bool ReadOnly)
        {
            TextBox box = new TextBox { Name = Name, ReadOnly = ReadOnly, BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            // A click in any box, read-only ones included, selects the whole row.
            box.Click += (s, e) => _list.SelectRow(this);
            Controls.Add(box);
            return box;
        }

        public MsgRule Rule
        {
            get { return _rule; }
            set
            {
                _rule = value;
                // Rules with the "**CONSTANT**" table write a constant held in TableField: the
                // table box shows "Constant", and the column box can be edited only for them.
                bool constant = value.TableName == "**CONSTANT**";
                MessageNodeInfo ni = new MessageNodeInfo(value.SequenceNum, 0, 0, "", "", value.MessageField, value.Alias, value.Segment, value.TableName,
                    value.TableField, value.Comment, value.SequenceNum, value.Component, value.Repetition, value.SubComponent, value.EventType, "");
                // Outside whole-message rules the text is the alias with "/", the text from
                // GetRuleTextForTable, ".component" and ".subcomponent" when above 0, then a space
                // and the message field; alias "A", component 2 and subcomponent 0 give "A/" +
                // text + ".2 " + field.
                txtMessage.Text = value.IsEntireMessageRule() ? value.MessageField : (value.Alias != "" ? value.Alias + "/" : "") + MessageHandling.GetRuleTextForTable(ni)
                    + (value.Component > 0 ? "." + value.Component : "") + (value.SubComponent > 0 ? "." + value.SubComponent : "") + " " + value.MessageField;
                // Repetition 0 is shown as an empty box.
                txtRepetition.Text = value.Repetition > 0 ? value.Repetition.ToString() : "";
                txtTable.Text = constant ? "Constant" : value.TableName;
                txtField.Text = value.TableField;
                txtField.ReadOnly = !constant;
                txtComment.Text = value.Comment;
            }
        }

        public string CommentText
        {
            get { return txtComment.Text; }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                BackColor = value ? HL7UIDefinitions.SelectedColor : Color.White;
            }
        }

        public void SetTextBoxesColor(Color clr)
        {
            // Read-only boxes are recolored as well, so the whole row shows the state.
            foreach (TextBox box in Controls.OfType<TextBox>())
                box.BackColor = clr;
        }

        public void ShowRepetition(bool Show)
        {
            txtRepetition.Visible = Show;
        }

        /// <summary>
        /// A new repetition (a number, empty for all) or constant replaces the rule.
        /// </summary>
        private void EditRule()
        {
            int rep = 0;
            // Anything that is not a whole number of 0 or more, such as "x" or "-1", restores the
            // previous repetition and changes nothing; an empty box means repetition 0.
            if (txtRepetition.Text.Trim() != "" && (!int.TryParse(txtRepetition.Text.Trim(), out rep) || rep < 0))
            {
                txtRepetition.Text = _rule.Repetition > 0 ? _rule.Repetition.ToString() : "";
                return;
            }
            // Leaving a box without changing its value keeps the current rule and does not call
            // UpdateRow.
            if (rep == _rule.Repetition && txtField.Text == _rule.TableField)
                return;
            // The replacement keeps every other part of the rule and takes the comment as
            // currently typed.
            _list.UpdateRow(this, new MsgRule(_rule.Alias, _rule.Segment, _rule.MessageField, _rule.SequenceNum, _rule.Component, rep,
                _rule.SubComponent, _rule.TableName, txtField.Text, _rule.EventType, txtComment.Text));
        }

        /// <summary>
        /// Where the message, repetition, table, column and comment boxes of a row this wide go.
        /// </summary>
        internal static Rectangle[] PartBounds(int RowWidth)
        {
            // 30 pixels are kept for the delete button, with the rest at least 300 wide; a
            // 530-wide row gives w = 500 and slots of 150, 40, 100, 100 and 500 - 40 - 350 = 110.
            int w = Math.Max(RowWidth - 30, 300), x = 2;
            int[] widths = { w * 30 / 100, 40, w * 20 / 100, w * 20 / 100, w - 40 - w * 70 / 100 };
            Rectangle[] parts = new Rectangle[widths.Length];
            for (int i = 0; i < widths.Length; i++)
            {
                // Each box is 2 pixels narrower than its slot, which leaves a gap before the next
                // box; in the 530 example the boxes start at x = 2, 152, 192, 292 and 392.
                parts[i] = new Rectangle(x, 2, widths[i] - 2, 20);
                x += widths[i];
            }
            return parts;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // A hidden repetition box keeps its slot, so the boxes stay in line with the captions.
            Rectangle[] parts = PartBounds(Width);
            TextBox[] boxes = { txtMessage, txtRepetition, txtTable, txtField, txtComment };
            for (int i = 0; i < boxes.Length; i++)
                boxes[i].Bounds = parts[i];
            // In the 530 example the button goes at x = 502 and ends at 524, inside the row.
            btnDelete.Location = new Point(parts[4].Right + 2, 2);
        }
    }
}
