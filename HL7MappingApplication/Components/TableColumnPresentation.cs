/*
 * A WinForms user control that draws one database table column as a 277-pixel row: a column-name
 * label, a rule label, a value label and a hidden marker label. The rules mapped onto the column
 * live as lines of the rule label's tooltip. AddRule appends a line, DeleteRule cuts one out, and
 * both route through SetRuleColorAndText to set the label and the in-use flag. Mouse, click and
 * drop handlers first clear the selection in every table through the parent, then call
 * ToggleSelection, which reports the column's rule through the parent's delegate. Drops and drags
 * exchange MessageNodeInfo objects, and the parent's delegates turn them into added or deleted
 * rules.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using CommonControls;
using DAL;
using HL7MAPPING;
using HL7MappingApplication.BL;


namespace HL7MappingApplication.Components
{
    public class TableColumnPresentation : UserControl
    {
        /// <summary>
        /// Column metadata (name, type, length, identity, nullability) read for labels, tooltips
        /// and the drop and drag guards.
        /// </summary>
        private TableColumn _TC;
        /// <summary>
        /// Set only by SetRuleColorAndText; decides whether deselect and mouse leave restore the
        /// in-use colour or white.
        /// </summary>
        private bool ColumnInUse;
        /// <summary>
        /// Owner that supplies the selection, add and delete callbacks and the ACK-mapping flag;
        /// drop and mouse handlers call it.
        /// </summary>
        private DBStructure _parent;
        private string _tblName;
        /// <summary>
        /// Most recent rule added, or null once DeleteRule empties the tooltip; the full rule list
        /// is only in the tooltip text.
        /// </summary>
        private MessageNodeInfo _msgNodeInfo;
        private bool _selected;

        private IContainer components;
        private ToolTip ttColumns;
        private Label _PKPnl;
        private Label ColLbl;
        private Label _RulePnl;
        private Label lblValue;
        private Panel pnlLeft;
        private Panel pnlRight;
        private Panel pnlBottom;
        private Panel pnl1;
        private Panel pnl2;

        public string ColumnName
        {
            get { return _TC.ColumnName; }
        }
        public MessageNodeInfo NodeInfo
        {
            get { return _msgNodeInfo; }
        }
        public bool Selected
        {
            get { return _selected; }
        }
        public bool IsChildFK
        {
            // The ">" text set through SetFKColorAndText marks a child foreign key column.
            get { return _PKPnl.Text == ">"; }
        }
        /// <summary>
        /// Label text restored when one rule remains, built as segment plus field index, e.g.
        /// segment "PID" and index 3 give "PID 3".
        /// </summary>
        private string FirstRule = "";
        public TableColumnPresentation(TableColumn TCol, Color PKClr, DBStructure ParentControl, string TableName)
        {
            // Must run before BuildTableColumnRepresentation, which writes to ColLbl and ttColumns
            // that are created here.
            InitializeComponent();
            _parent = ParentControl;
            _TC = TCol;
            _tblName = TableName;
            _selected = false;
            _msgNodeInfo = null;
            BuildTableColumnRepresentation(PKClr);
        }

        #region Public
        /// <summary>
        /// Highlights the column when its rule matches on table name and field only. It never
        /// clears a selection or notifies the parent, so the caller must deselect other columns
        /// first.
        /// </summary>
        public void SelectRulesInTheList(MsgRule rule)
        {
            if (_msgNodeInfo != null)
            {
                if (rule != null)
                {
                    if ((_msgNodeInfo.RuleInfo.TableName == rule.TableName) && (_msgNodeInfo.RuleInfo.TableField == rule.TableField))
                    {
                        _selected = true;
                        this.BackColor = HL7UIDefinitions.SelectedColor;
                    }
                }
            }
        }
        #endregion

        #region Private
        public void ToggleSelection(bool FromRightButton = false)
        {
            if (_selected)
            {
                // Deselecting returns to the in-use colour when a rule is assigned, otherwise to
                // white.
                this.BackColor = ColumnInUse ? HL7UIDefinitions.InUseColor : Color.White;
            }
            else
            {
                this.BackColor = HL7UIDefinitions.SelectedColor;
                // The parent is told only when the column becomes selected and holds a rule.
                if (_msgNodeInfo != null)
                    if (_parent.SelectRulesInTheListParent != null)
                        _parent.SelectRulesInTheListParent.Invoke(_msgNodeInfo.RuleInfo, FromRightButton ? SelectionSource.DBRight : SelectionSource.DB);
            }
            // The flag flips after the colour change, so the branch above acts on the state before
            // the toggle.
            _selected = !_selected;
        }

        public void DeleteRule(MsgRule rule)
        {
            // Rebuilds the removed rule's tooltip line with the same builder AddRule used, so it
            // can be cut out of the combined tooltip by exact text match.
            string ruleLine = new MessageNodeInfo(0, 0, 0, "", "", rule.MessageField, rule.Alias, rule.Segment, 
                rule.TableName, rule.TableField, rule.Comment, rule.SequenceNum, 
                rule.Component, rule.Repetition,rule.SubComponent,
                rule.EventType, "").BuildToolTipText(_parent.IsACKMapping, AppInfo.CurrentDirection);

            // The tooltip is the combined list of rule lines, one per rule, joined by CRLF.
            string txt = ttColumns.GetToolTip(_RulePnl);
            txt = txt.Replace(ruleLine, "");
            // Removing a line leaves a stray or doubled CRLF, e.g. "A\r\nB\r\nC" minus B gives
            // "A\r\n\r\nC", collapsed to "A\r\nC".
            if (txt.IndexOf("\r\n") == 0)
                txt = txt.Substring(2);
            else if (txt.LastIndexOf("\r\n") == (txt.Length-2))
                txt = txt.Substring(0, txt.Length - 2);
            txt = txt.Replace("\r\n\r\n", "\r\n");

            // Once no line is left, the rule, the label text and FirstRule are all reset, so the
            // next AddRule starts fresh.
            if (txt.Trim() == "")
            {
                _msgNodeInfo = null;
                SetRuleColorAndText(Color.White, "", "");
                FirstRule = "";
            }
            else
            {
                string MessageField = "Many";
                // With one line left the label returns to FirstRule; with more it stays "Many".
                if (txt.IndexOf("\r\n") < 0)
                    MessageField = FirstRule;
                SetRuleColorAndText(HL7UIDefinitions.InUseColor, MessageField, txt);
            }
        }

        /// <summary>
        /// A null row blanks the value; a DBNull cell also yields an empty string through ToString.
        /// The row must contain a column with this name, or the indexer throws.
        /// </summary>
        public void SetValue(DataRow dr)
        {
            string txt = "";
            if (dr != null)
            {
                txt = dr[ColumnName].ToString();
            }
            // Values over 16 characters are cut to 13 plus "...", giving 16 characters; the
            // tooltip keeps the full text.
            if (txt.Length > 16)
                lblValue.Text = txt.Substring(0, 13) + "...";
            else
                lblValue.Text = txt;
            ttColumns.SetToolTip(lblValue, txt);
        }

        public void SetLayout(bool ShowValues)
        {
            // Only hides or shows the value label; the control keeps its size.
            lblValue.Visible = ShowValues;
        }

        public void AddRule(MessageNodeInfo nodInfo)
        {
            // In the In direction a column holds at most one rule, so a second rule is ignored
            // while one is assigned.
            if (AppInfo.CurrentDirection == RulesDirection.Inbound && _msgNodeInfo != null)
                return;

            // Outside the In direction each new rule replaces the stored one, so _msgNodeInfo
            // follows the last added rule.
            _msgNodeInfo = nodInfo;

            string txt = _msgNodeInfo.BuildToolTipText(_parent.IsACKMapping, AppInfo.CurrentDirection);
            string toolTip = ttColumns.GetToolTip(_RulePnl);
            string ruleText = MessageHandling.GetRuleTextForTable(_msgNodeInfo);
            // The first rule shows its message field when it maps the whole message, otherwise the
            // text from GetRuleTextForTable. Any later rule shows "Many".
            string MessageField = toolTip != "" ? "Many" : (_msgNodeInfo.RuleInfo.IsEntireMessageRule() ? _msgNodeInfo.RuleInfo.MessageField : ruleText);

            // Each rule adds one tooltip line, and a second rule switches the label to "Many".
            toolTip = toolTip + (toolTip != "" ? "\r\n" : "") + txt;
            SetRuleColorAndText(HL7UIDefinitions.InUseColor, MessageField, toolTip);
            // FirstRule is set only by the first rule added and is cleared only when every rule is
            // removed.
            if (FirstRule == "")
                FirstRule = _msgNodeInfo.RuleInfo.Segment + " " + _msgNodeInfo.FielldIndex.ToString();
        }
        #endregion


        private void BuildTableColumnRepresentation(Color PKClr)
        {
            // Identity columns get a "++ " prefix and no DragDrop handler on ColLbl, so dropping
            // on their name does nothing.
            ColLbl.Text = _TC.ColumnName;
            if (_TC.IsIdentity)
                ColLbl.Text = "++ " + ColLbl.Text;
            else
            {
                ColLbl.DragDrop += TableColumnPresentation_DragDrop;
                ColLbl.DragEnter += TableColumnPresentation_DragEnter;
            }

            // Builds the type tooltip, e.g. a varchar column "Code" of length 20 that is not
            // nullable gives "Code (varchar 20, NOT NULL)".
            string txtColIfo = _TC.ColumnName + " (" + _TC.ColumnType;
            int nColLen = _TC.ColumnLength;
            if (nColLen > 0 && nColLen < int.MaxValue)
            {
                // An MSSQL nvarchar length is treated as a byte count and halved, e.g. 100 shows
                // as 50. Zero or int.MaxValue shows as MAX on MSSQL.
                if (DBService.IsMSSQL && _TC.ColumnType == "nvarchar")
                {
                    nColLen = _TC.ColumnLength / 2;
                }
                txtColIfo = txtColIfo + " " + nColLen.ToString();
            }
            else
                if (DBService.IsMSSQL)
                txtColIfo += " MAX";

            txtColIfo += _TC.IsNullable ? ", NULL)" : ", NOT NULL)";
            ttColumns.SetToolTip(ColLbl, txtColIfo);

        }
        public void SetRuleColorAndText(Color clr, string txt, string ttText)
        {
            // Any colour other than white marks the column in use, which decides the colour
            // restored on deselect and mouse leave.
            ColumnInUse = clr != Color.White;
            // Overwrites the background even while the column is selected, so a rule change can
            // hide the selection colour.
            this.BackColor = clr;
            _RulePnl.Text = txt;
            ttColumns.SetToolTip(_RulePnl, ttText);
        }
        public void SetFKColorAndText(Color clrToSet, string TextToSet)
        {
            // This text is read back as state: ">" drives IsChildFK, and it blocks drops and
            // inbound drags.
            _PKPnl.Text = TextToSet;
        }

        private void SelectColumn(object sender, System.EventArgs e)
        {
            // All columns in all tables are deselected first, so at most one column is selected at
            // a time.
            if (!_selected)
            {
                if (_parent != null)
                    _parent.DeselectAllColumnsInAllTables();
                ToggleSelection();
            }
        }

        /// <summary>
        /// Bound to the marker and rule labels, and to the name label for non-identity columns.
        /// </summary>
        private void TableColumnPresentation_DragDrop(object sender, DragEventArgs e)
        {
            // Drops are accepted in the In direction, and in the Out direction only for ACK
            // mappings. Identity, child-FK and "mapping_state" columns never take rules.
            if (AppInfo.CurrentDirection == RulesDirection.Outbound && !_parent.IsACKMapping)
                return;

            if (_TC.IsIdentity)
                return;
            if (_PKPnl.Text == ">")
                return;
            if (_TC.ColumnName == "mapping_state")
                return;

            MessageNodeInfo nodeInfo = null;
            // Data that holds no TreeNode returns null from GetData and ends the drop.
            TreeNode node = (TreeNode)e.Data.GetData(typeof(System.Windows.Forms.TreeNode));
            if (node == null)
                return;
            if (node.Tag != null)
            {
                nodeInfo = node.Tag as MessageNodeInfo;

                // With a DICOM source, a node whose message field is "DICOM" cannot be dropped.
                if (MessageHandling.CurrentSource == StructureSource.DICOM)
                    if (nodeInfo != null && nodeInfo.RuleInfo.MessageField == "DICOM")
                        return;
            }

            if (_msgNodeInfo != null)
            {
                if (nodeInfo != null)
                {
                    // Dropping the field that is already assigned changes nothing.
                    if (_msgNodeInfo.TotalFielldIndex == nodeInfo.TotalFielldIndex)
                        return;
                }
                // We cannot drop two different nodefinfo in the same field - must delete first
                DialogResult dlgRes = AppInfo.ShowMessageForm(Properties.Resources.InboundRuleExistenceWarning.Replace("*", _msgNodeInfo.RuleInfo.TableName + "|" + _msgNodeInfo.RuleInfo.TableField), "Replace rule", MessageMode.Question, true, false);
                // An existing rule is deleted through the parent before the new one is added;
                // declining keeps the old rule and cancels the drop.
                if (dlgRes == DialogResult.Yes)
                {
                    if (_parent != null)
                        if (_parent.DeleteRuleParent != null)
                            _parent.DeleteRuleParent(_msgNodeInfo.RuleInfo, true, false);
                }
                else
                    return;
            }
            // The new rule pairs the dragged node's message side with this control's table and
            // column. The parent's delegate, not this method, records it.
            if (nodeInfo != null)
                if (_parent.AddRuleParent != null)
                    _parent.AddRuleParent(new MsgRule(nodeInfo.RuleInfo.Alias, nodeInfo.RuleInfo.Segment, nodeInfo.RuleInfo.MessageField, nodeInfo.RuleInfo.SequenceNum, nodeInfo.RuleInfo.Component, nodeInfo.RuleInfo.Repetition, nodeInfo.RuleInfo.SubComponent, _tblName, _TC.ColumnName, nodeInfo.RuleInfo.EventType, nodeInfo.RuleInfo.Comment), true, true, true, false);

            // After a drop the target column becomes the only selected one, even if the rule was
            // not added.
            if (!_selected)
            {
                if (_parent != null)
                    _parent.DeselectAllColumnsInAllTables();
                ToggleSelection();
            }
        }

        private void TableColumnPresentation_DragEnter(object sender, DragEventArgs e)
        {
            // Every drag shows the Move cursor; whether a rule may be dropped is decided only in
            // DragDrop.
            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Clicking an already selected column does not deselect it. It reports the rule to the
        /// parent again, so the rule list can be re-synced.
        /// </summary>
        private void MouseDownPrc(object sender, MouseEventArgs e)
        {
            if (!_selected)
            {
                if (_parent != null)
                    _parent.DeselectAllColumnsInAllTables();
                ToggleSelection(e.Button == MouseButtons.Right);
            }
            else
                if (_msgNodeInfo != null)
                if (_parent.SelectRulesInTheListParent != null)
                    _parent.SelectRulesInTheListParent.Invoke(_msgNodeInfo.RuleInfo, e.Button == MouseButtons.Right?SelectionSource.DBRight:SelectionSource.DB);

            // Any other button starts a drag of this column's rule, or of a placeholder, toward
            // the message tree.
            if (e.Button != MouseButtons.Right) //not for right button because it's select the column only
            {
                if ((AppInfo.CurrentDirection == RulesDirection.Inbound && !_TC.IsIdentity && _PKPnl.Text != ">") || (AppInfo.CurrentDirection == RulesDirection.Outbound))
                {
                    MessageNodeInfo ni = _msgNodeInfo;
                    // A column without a rule drags a placeholder carrying only the table and
                    // column; identity columns are marked with -1.
                    if (ni == null)
                        ni = new MessageNodeInfo(_TC.IsIdentity ? -1 : 0, 0, 0, "", "", "", "", "", _tblName, _TC.ColumnName, "", -1, -1, -1, -1, "", "");
                    // DoDragDrop does not return until the drag operation finishes.
                    DoDragDrop(ni, DragDropEffects.Move);
                }
            }
        }

        /// <summary>
        /// Also wired to MouseHover of the rule and value labels, so those parts highlight only
        /// after the pointer rests on them.
        /// </summary>
        private void ColLbl_MouseEnter(object sender, EventArgs e)
        {
            // Hover highlighting is skipped for selected columns so the selection colour stays.
            if (_TC.IsIdentity || Selected)
                return;

            this.BackColor = HL7UIDefinitions.SelectedColor;
            this.Cursor = Cursors.Hand;
        }

        private void ColLbl_MouseLeave(object sender, EventArgs e)
        {
            if (_TC.IsIdentity || Selected)
                return;
            this.BackColor = ColumnInUse ? HL7UIDefinitions.InUseColor : Color.White;
            this.Cursor = Cursors.Default;
        }


        /// <summary>
        /// Disposing the container also disposes the tooltip component created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Uses fixed pixel positions: name label from 0 to 113, divider at 109, rule label from
        /// 110 to 170, divider at 169, value label from 170 to 275, with 1-pixel grey borders
        /// docked left, right and bottom. The value label has no drop handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ttColumns = new System.Windows.Forms.ToolTip(this.components);
            this._PKPnl = new System.Windows.Forms.Label();
            this.ColLbl = new System.Windows.Forms.Label();
            this._RulePnl = new System.Windows.Forms.Label();
            this.lblValue = new System.Windows.Forms.Label();
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.pnl1 = new System.Windows.Forms.Panel();
            this.pnl2 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // ttColumns
            // 
            this.ttColumns.AutoPopDelay = 5000;
            this.ttColumns.InitialDelay = 500;
            this.ttColumns.ReshowDelay = 100;
            this.ttColumns.ShowAlways = true;
            // 
            // _PKPnl
            // 
            this._PKPnl.AllowDrop = true;
            this._PKPnl.Font = new System.Drawing.Font("Arial", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._PKPnl.Location = new System.Drawing.Point(0, 0);
            this._PKPnl.Margin = new System.Windows.Forms.Padding(0);
            this._PKPnl.Name = "_PKPnl";
            this._PKPnl.Size = new System.Drawing.Size(11, 19);
            this._PKPnl.TabIndex = 0;
            this._PKPnl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._PKPnl.Visible = false;
            this._PKPnl.DragDrop += new System.Windows.Forms.DragEventHandler(this.TableColumnPresentation_DragDrop);
            this._PKPnl.DragEnter += new System.Windows.Forms.DragEventHandler(this.TableColumnPresentation_DragEnter);
            this._PKPnl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDownPrc);
            this._PKPnl.MouseEnter += new System.EventHandler(this.ColLbl_MouseEnter);
            this._PKPnl.MouseLeave += new System.EventHandler(this.ColLbl_MouseLeave);
            // 
            // ColLbl
            // 
            this.ColLbl.AllowDrop = true;
            this.ColLbl.BackColor = System.Drawing.Color.Transparent;
            this.ColLbl.Font = new System.Drawing.Font("Arial", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ColLbl.Location = new System.Drawing.Point(0, 0);
            this.ColLbl.Margin = new System.Windows.Forms.Padding(0);
            this.ColLbl.Name = "ColLbl";
            this.ColLbl.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.ColLbl.Size = new System.Drawing.Size(113, 22);
            this.ColLbl.TabIndex = 1;
            this.ColLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.ColLbl.DragEnter += new System.Windows.Forms.DragEventHandler(this.TableColumnPresentation_DragEnter);
            this.ColLbl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDownPrc);
            this.ColLbl.MouseEnter += new System.EventHandler(this.ColLbl_MouseEnter);
            this.ColLbl.MouseLeave += new System.EventHandler(this.ColLbl_MouseLeave);
            // 
            // _RulePnl
            // 
            this._RulePnl.AllowDrop = true;
            this._RulePnl.BackColor = System.Drawing.Color.Transparent;
            this._RulePnl.Font = new System.Drawing.Font("Arial", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._RulePnl.Location = new System.Drawing.Point(110, 0);
            this._RulePnl.Margin = new System.Windows.Forms.Padding(0);
            this._RulePnl.Name = "_RulePnl";
            this._RulePnl.Size = new System.Drawing.Size(60, 22);
            this._RulePnl.TabIndex = 2;
            this._RulePnl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._RulePnl.DragDrop += new System.Windows.Forms.DragEventHandler(this.TableColumnPresentation_DragDrop);
            this._RulePnl.DragEnter += new System.Windows.Forms.DragEventHandler(this.TableColumnPresentation_DragEnter);
            this._RulePnl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDownPrc);
            this._RulePnl.MouseLeave += new System.EventHandler(this.ColLbl_MouseLeave);
            this._RulePnl.MouseHover += new System.EventHandler(this.ColLbl_MouseEnter);
            // 
            // lblValue
            // 
            this.lblValue.AllowDrop = true;
            this.lblValue.BackColor = System.Drawing.Color.Transparent;
            this.lblValue.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblValue.Location = new System.Drawing.Point(170, 0);
            this.lblValue.Margin = new System.Windows.Forms.Padding(0);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(105, 22);
            this.lblValue.TabIndex = 3;
            this.lblValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblValue.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDownPrc);
            this.lblValue.MouseLeave += new System.EventHandler(this.ColLbl_MouseLeave);
            this.lblValue.MouseHover += new System.EventHandler(this.ColLbl_MouseEnter);
            // 
            // pnlLeft
            // 
            this.pnlLeft.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(136)))), ((int)(((byte)(136)))), ((int)(((byte)(136)))));
            this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(1, 22);
            this.pnlLeft.TabIndex = 28;
            // 
            // pnlRight
            // 
            this.pnlRight.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(136)))), ((int)(((byte)(136)))), ((int)(((byte)(136)))));
            this.pnlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlRight.Location = new System.Drawing.Point(276, 0);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(1, 22);
            this.pnlRight.TabIndex = 29;
            // 
            // pnlBottom
            // 
            this.pnlBottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(136)))), ((int)(((byte)(136)))), ((int)(((byte)(136)))));
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(1, 21);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(275, 1);
            this.pnlBottom.TabIndex = 30;
            // 
            // pnl1
            // 
            this.pnl1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(136)))), ((int)(((byte)(136)))), ((int)(((byte)(136)))));
            this.pnl1.Location = new System.Drawing.Point(109, 0);
            this.pnl1.Name = "pnl1";
            this.pnl1.Size = new System.Drawing.Size(1, 24);
            this.pnl1.TabIndex = 31;
            // 
            // pnl2
            // 
            this.pnl2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(136)))), ((int)(((byte)(136)))), ((int)(((byte)(136)))));
            this.pnl2.Location = new System.Drawing.Point(169, 0);
            this.pnl2.Name = "pnl2";
            this.pnl2.Size = new System.Drawing.Size(1, 24);
            this.pnl2.TabIndex = 32;
            // 
            // TableColumnPresentation
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnl2);
            this.Controls.Add(this.pnl1);
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.pnlRight);
            this.Controls.Add(this.pnlLeft);
            this.Controls.Add(this._RulePnl);
            this.Controls.Add(this.ColLbl);
            this.Controls.Add(this.lblValue);
            this.Controls.Add(this._PKPnl);
            this.ForeColor = System.Drawing.Color.Black;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "TableColumnPresentation";
            this.Size = new System.Drawing.Size(277, 22);
            this.ttColumns.SetToolTip(this, "gjghjh");
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.TableColumnPresentation_DragEnter);
            this.ResumeLayout(false);
        }
    }
}
