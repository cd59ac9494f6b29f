/*
 * Lays out the database tables the rules use, as bordered panels in _tables, which holds the shown
 * tables in left-to-right order. Each panel's Name is the table name, used for case-insensitive
 * lookups, and its Tag is the TableEntry whose foreign keys drive colouring, line drawing and
 * value joins. Any change of tables, width or scroll calls ResetLeftPositions or only invalidates
 * the container, whose Paint handler redraws every foreign key line from the current positions.
 * DBStructureInit must run before the add button is used, since it supplies the main form and the
 * rule handlers.
 */
using System;
using System.Collections.Generic;
using System.Data;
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
    /// The database pane: the tables the rules use, side by side, each a box of
    /// TableColumnPresentation rows (a column, its rules and, in outbound, its value), with lines from
    /// each foreign key to the table it points at. A table is added from the list above and closed
    /// with its box's button, which deletes its rules.
    /// </summary>
    public class DBStructure : UserControl
    {
        /// <summary>
        /// Height of each table's title bar, and so the top of its first column.
        /// </summary>
        private const int HeaderHeight = 22;
        /// <summary>
        /// Horizontal space between neighbouring table boxes.
        /// </summary>
        private const int TableGap = 20;

        private MainFrm _parent;
        private DeleteAllRulesByTableHandler _deleteAllRulesByTable;
        private List<Panel> _tables = new List<Panel>();
        /// <summary>
        /// Changed only by SetLayout, and it chooses between the two widths in ResetLeftPositions.
        /// </summary>
        private bool _showValues;

        private Panel pnlTop;
        private ComboBox cbTables;
        private Button btnAddTable;
        private CheckBox chbShowValues;
        private Panel pnlContainer;

        public SelectRulesInTheListHandler SelectRulesInTheListParent { get; set; }
        public AddRuleHandler AddRuleParent { get; set; }
        public DeleteRuleHandler DeleteRuleParent { get; set; }
        /// <summary>
        /// Outbound ACK rules map the response into the tables, so columns take drops as inbound.
        /// </summary>
        public bool IsACKMapping { get; private set; }

        public DBStructure()
        {
            cbTables = new ComboBox { Name = "cbTables", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(4, 4), Width = 170 };
            btnAddTable = new Button { Name = "btnAddTable", Text = "Add table", Location = new Point(178, 3), Width = 75 };
            btnAddTable.Click += btnAddTable_Click;
            chbShowValues = new CheckBox { Name = "chbShowValues", Text = "Show values", Location = new Point(262, 5), Width = 100, Enabled = false };
            chbShowValues.CheckedChanged += chbShowValues_CheckedChanged;
            pnlTop = new Panel { Dock = DockStyle.Top, Height = 30 };
            pnlTop.Controls.AddRange(new Control[] { cbTables, btnAddTable, chbShowValues });
            pnlContainer = new DoubleBufferedPanel { Name = "pnlContainer", Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.White };
            pnlContainer.Paint += pnlContainer_Paint;
            // Scrolling moves the boxes, so the lines drawn between them must be repainted.
            pnlContainer.Scroll += (s, e) => ResetAllDBConnectionsPositions();
            // The fill panel is added before the top bar. Docking then gives the top bar its strip
            // first, and the fill panel takes the rest below it.
            Controls.Add(pnlContainer);
            Controls.Add(pnlTop);
        }

        public void DBStructureInit(MainFrm Parent, AddRuleHandler AddRule, SelectRulesInTheListHandler SelectRulesInTheList,
            DeleteAllRulesByTableHandler DeleteAllRulesByTable, DeleteRuleHandler DeleteRule, bool ACKMapping)
        {
            _parent = Parent;
            AddRuleParent = AddRule;
            SelectRulesInTheListParent = SelectRulesInTheList;
            _deleteAllRulesByTable = DeleteAllRulesByTable;
            DeleteRuleParent = DeleteRule;
            IsACKMapping = ACKMapping;
            // Clearing first keeps a repeated init from listing names twice. DBService.Tables
            // being null leaves the list empty.
            cbTables.Items.Clear();
            if (DBService.Tables != null)
                cbTables.Items.AddRange(DBService.Tables.Select(t => t.TableName).OrderBy(n => n).ToArray());
            SetEnabledCheckBox();
        }

        #region Tables
        public bool TableExists(string TableName)
        {
            return FindTableBox(TableName) != null;
        }

        /// <summary>
        /// Adds the table's box and makes the table one of the rules' tables; false when the database
        /// has no such table.
        /// </summary>
        public bool AddTableToContainer(string TableName)
        {
            // Callers check TableExists first, since a second call for the same table would add a
            // second box.
            TableEntry te = DBService.Tables == null ? null : DBService.FindTable(TableName);
            if (te == null)
                return false;
            // The table joins the current rules' tables before its box is built.
            AppInfo.CurrentRules.AddTable(te.TableName);

            Panel box = new Panel { Name = te.TableName, Tag = te, BorderStyle = BorderStyle.FixedSingle, BackColor = Color.White };
            Label lblName = new Label
            {
                Text = te.TableName, Dock = DockStyle.Top, Height = HeaderHeight, TextAlign = ContentAlignment.MiddleLeft,
                BackColor = Color.FromArgb(9, 40, 68), ForeColor = Color.White, Font = new Font("Arial", 8.25F, FontStyle.Bold)
            };
            // Docked right inside the title label, so it sits at the end of the bar.
            Button btnClose = new Button { Name = "btnClose", Text = "x", FlatStyle = FlatStyle.Flat, ForeColor = Color.White, Size = new Size(20, 20), Dock = DockStyle.Right };
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.Click += (s, e) => CloseTable(te.TableName);
            lblName.Controls.Add(btnClose);
            // Columns stack under the title bar, each placed at the running top. SetLayout runs
            // before the height is read, because the height depends on whether values show.
            int top = HeaderHeight;
            foreach (TableColumn tc in te.ColumnsList)
            {
                TableColumnPresentation col = new TableColumnPresentation(tc, Color.White, this, te.TableName);
                col.Top = top;
                col.SetLayout(_showValues);
                box.Controls.Add(col);
                top += col.Height;
            }
            // The label is added after the columns and docked to the top, so it covers the first
            // HeaderHeight pixels the loop left free.
            box.Controls.Add(lblName);
            // The extra 2 pixels make room for the single border. Five 20-pixel columns give 22 +
            // 100 + 2 = 124.
            box.Height = top + 2;
            _tables.Add(box);
            pnlContainer.Controls.Add(box);
            // Recomputing positions puts the new box at the right end of the row.
            ResetLeftPositions();
            return true;
        }

        private Panel FindTableBox(string TableName)
        {
            return _tables.FirstOrDefault(t => string.Equals(t.Name, TableName, StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<TableColumnPresentation> Columns(Panel box)
        {
            return box.Controls.OfType<TableColumnPresentation>();
        }

        private IEnumerable<TableColumnPresentation> AllColumns()
        {
            return _tables.SelectMany(Columns);
        }

        private TableColumnPresentation FindColumn(string TableName, string ColumnName)
        {
            Panel box = FindTableBox(TableName);
            return box == null ? null : Columns(box).FirstOrDefault(c => string.Equals(c.ColumnName, ColumnName, StringComparison.OrdinalIgnoreCase));
        }

        private void btnAddTable_Click(object sender, EventArgs e)
        {
            string name = cbTables.SelectedItem as string;
            // Without a chosen table or current rules there is nothing to add.
            if (name == null || AppInfo.CurrentRules == null)
                return;
            if (!TableExists(name))
            {
                AddTableToContainer(name);
                // A new table can be the parent of shown foreign keys, or a child of shown tables,
                // so every column's marking is redone.
                SetAllForeignKeysColor();
                _parent.UpdateOutputAfterAddDeleteTable(name, false);
                // Values are reloaded for all shown tables, so the new table's row joins the
                // others.
                if (AppInfo.CurrentDirection == RulesDirection.Outbound && AppInfo.InteractiveOutbound)
                    LoadValues(AppInfo.CurrentInteractiveStartValue);
            }
            // The scroll also runs when the table was already shown, so picking it again brings it
            // into view.
            ScrollToNew(FindTableBox(name));
        }

        /// <summary>
        /// Deletes the table's rules through the main form, then its box.
        /// </summary>
        private void CloseTable(string TableName)
        {
            Panel box = FindTableBox(TableName);
            // The question is asked only when some column of the table has a rule. Answering
            // anything but Yes keeps the table.
            if (Columns(box).Any(c => c.NodeInfo != null))
            {
                if (AppInfo.ShowMessageForm("Delete the rules of the table " + TableName + "?", "Close table", MessageMode.Question, true, false) != DialogResult.Yes)
                    return;
                // Only the table name and event type are set in this rule; the other fields are
                // empty or zero.
                _deleteAllRulesByTable?.Invoke(new MsgRule("", "", "", 0, 0, 0, 0, TableName, "", AppInfo.CurrentEventType, ""));
            }
            _tables.Remove(box);
            pnlContainer.Controls.Remove(box);
            box.Dispose();
            // The table leaves the rules' used tables by a lookup on its name.
            AppInfo.CurrentRules.UsedTables.Remove(AppInfo.CurrentRules.FindTableByName(TableName));
            ResetLeftPositions();
            SetAllForeignKeysColor();
            _parent.SetEditedSavedValues(true);
            _parent.UpdateOutputAfterAddDeleteTable(TableName, true);
        }

        public void ResetDbStructure()
        {
            MemoryCleanup();
            SetEnabledCheckBox();
        }

        /// <summary>
        /// Disposes every table box.
        /// </summary>
        public void MemoryCleanup()
        {
            // Disposing a box also disposes its columns. The rules' used tables are left as they
            // are.
            foreach (Panel box in _tables)
            {
                pnlContainer.Controls.Remove(box);
                box.Dispose();
            }
            _tables.Clear();
            pnlContainer.Invalidate();
        }

        /// <summary>
        /// Puts the boxes side by side, as wide as their columns with or without values.
        /// </summary>
        public void ResetLeftPositions()
        {
            // Boxes are 2 pixels wider than their columns to fit the border.
            int width = _showValues ? AppInfo.InteractiveWidth : AppInfo.NonInteractiveWidth;
            Point scroll = pnlContainer.AutoScrollPosition;
            for (int i = 0; i < _tables.Count; i++)
            {
                // AutoScrollPosition is negative while scrolled, so adding it keeps positions
                // relative to the content. With width 200 and no scroll, the third box (i = 2)
                // starts at 10 + 2 * 222 = 454.
                _tables[i].SetBounds(10 + i * (width + 2 + TableGap) + scroll.X, 10 + scroll.Y, width + 2, _tables[i].Height);
                foreach (TableColumnPresentation col in Columns(_tables[i]))
                    col.Width = width;
            }
            ResetAllDBConnectionsPositions();
        }

        public void ScrollToNew()
        {
            ScrollToNew(_tables.LastOrDefault());
        }

        private void ScrollToNew(Control box)
        {
            if (box != null)
                pnlContainer.ScrollControlIntoView(box);
        }

        public void SetPaneVisibility(bool Visible)
        {
            pnlContainer.Visible = Visible;
        }
        #endregion

        #region Rules
        /// <summary>
        /// Shows the rule on its column; false when the pane has no such table or column.
        /// </summary>
        public bool AddRule(MessageNodeInfo nodeInfo)
        {
            // The column is found by the rule's table and field, ignoring case. false tells the
            // caller the pane cannot show the rule.
            TableColumnPresentation col = FindColumn(nodeInfo.RuleInfo.TableName, nodeInfo.RuleInfo.TableField);
            if (col == null)
                return false;
            col.AddRule(nodeInfo);
            return true;
        }

        public void DeleteRule(MsgRule rule)
        {
            TableColumnPresentation col = FindColumn(rule.TableName, rule.TableField);
            if (col != null)
                col.DeleteRule(rule);
        }

        public void SelectRulesInTheList(MsgRule rule)
        {
            // Clearing every selection first leaves only the columns that match this rule
            // selected. Each selected column is scrolled into view in turn, so the last one stays
            // visible.
            DeselectAllColumnsInAllTables();
            foreach (TableColumnPresentation col in AllColumns())
            {
                col.SelectRulesInTheList(rule);
                if (col.Selected)
                    pnlContainer.ScrollControlIntoView(col);
            }
        }

        public void DeselectAllColumnsInAllTables()
        {
            // ToggleSelection on a selected column deselects it.
            foreach (TableColumnPresentation col in AllColumns().Where(c => c.Selected))
                col.ToggleSelection();
        }
        #endregion

        #region Foreign keys
        /// <summary>
        /// Marks each foreign key column whose parent table is shown; such columns take their value
        /// from the parent row and no rule.
        /// </summary>
        public void SetAllForeignKeysColor()
        {
            foreach (Panel box in _tables)
            {
                TableEntry te = (TableEntry)box.Tag;
                foreach (TableColumnPresentation col in Columns(box))
                {
                    // A column counts as a child only when its table has a foreign key on it and
                    // that key's parent table is shown. Such columns turn gray and show a >.
                    bool child = te.FKList.Any(fk => string.Equals(fk.FK_field, col.ColumnName, StringComparison.OrdinalIgnoreCase) && TableExists(fk.ParentTableName));
                    col.SetFKColorAndText(child ? Color.Gray : Color.White, child ? ">" : "");
                }
            }
            ResetAllDBConnectionsPositions();
        }

        public void ResetAllDBConnectionsPositions()
        {
            // Invalidating is enough, because Paint works out every line from the controls'
            // current positions.
            pnlContainer.Invalidate();
        }

        /// <summary>
        /// A line from each shown foreign key column to its parent's key column.
        /// </summary>
        private void pnlContainer_Paint(object sender, PaintEventArgs e)
        {
            using (Pen pen = new Pen(Color.FromArgb(9, 40, 68), 1.5F))
                foreach (Panel box in _tables)
                    foreach (ForeignKey fk in ((TableEntry)box.Tag).FKList)
                    {
                        TableColumnPresentation child = FindColumn(box.Name, fk.FK_field);
                        TableColumnPresentation parent = FindColumn(fk.ParentTableName, fk.PK_field);
                        // Keys whose table or column is not shown get no line.
                        if (child == null || parent == null)
                            continue;
                        // Going through screen coordinates maps a column inside its box to the
                        // container's own coordinates.
                        Rectangle c = pnlContainer.RectangleToClient(child.RectangleToScreen(child.ClientRectangle));
                        Rectangle p = pnlContainer.RectangleToClient(parent.RectangleToScreen(parent.ClientRectangle));
                        // The line leaves the child on the side facing the parent and enters the
                        // parent on the side facing the child.
                        bool parentLeft = p.Left < c.Left;
                        Point from = new Point(parentLeft ? c.Left : c.Right, c.Top + c.Height / 2);
                        Point to = new Point(parentLeft ? p.Right : p.Left, p.Top + p.Height / 2);
                        // Short 6-pixel horizontal stubs at both ends keep the line's ends level
                        // with the rows, and a straight segment joins them.
                        e.Graphics.DrawLines(pen, new[] { from, new Point(from.X + (parentLeft ? -6 : 6), from.Y), new Point(to.X + (parentLeft ? 6 : -6), to.Y), to });
                    }
        }
        #endregion

        #region Outbound values
        /// <summary>
        /// The show-values box is for outbound rules only.
        /// </summary>
        public void SetEnabledCheckBox()
        {
            chbShowValues.Enabled = AppInfo.CurrentDirection == RulesDirection.Outbound;
            // Setting Checked raises CheckedChanged, but the handler returns at once because the
            // value already equals InteractiveOutbound.
            chbShowValues.Checked = AppInfo.InteractiveOutbound;
        }

        private void chbShowValues_CheckedChanged(object sender, EventArgs e)
        {
            // This guard stops the sync in SetEnabledCheckBox from triggering a second re-layout.
            if (AppInfo.InteractiveOutbound == chbShowValues.Checked)
                return;
            AppInfo.InteractiveOutbound = chbShowValues.Checked;
            _parent.ResetDBLayout();
        }

        public void SetLayout(bool ShowValues)
        {
            // Every column switches layout before the boxes are resized to the new width.
            _showValues = ShowValues;
            foreach (TableColumnPresentation col in AllColumns())
                col.SetLayout(ShowValues);
            ResetLeftPositions();
        }

        /// <summary>
        /// Shows the start table's row whose start field holds StartValue and the rows joined to it
        /// through the foreign keys of the shown tables; a negative value empties them.
        /// </summary>
        public void LoadValues(long StartValue)
        {
            // Holds one row per table, keyed by table name ignoring case.
            Dictionary<string, DataRow> rows = new Dictionary<string, DataRow>(StringComparer.OrdinalIgnoreCase);
            // A negative value, or a start table that is not shown, leaves this empty, and every
            // column is then cleared below.
            if (StartValue >= 0 && TableExists(AppInfo.CurrentRules.StartTable))
            {
                DataRow start = DBService.GetOneDataRow(AppInfo.CurrentRules.StartTable, AppInfo.CurrentRules.StartField, StartValue.ToString());
                if (start != null)
                    rows[AppInfo.CurrentRules.StartTable] = start;
                bool found = start != null;
                // Each pass joins tables that have no row yet to tables that have one, in either
                // direction. It ends when a pass adds nothing, so there are at most as many passes
                // as tables, and each table keeps the first row found.
                while (found)
                {
                    found = false;
                    foreach (Panel box in _tables)
                        foreach (ForeignKey fk in ((TableEntry)box.Tag).FKList.Where(f => TableExists(f.ParentTableName)))
                        {
                            DataRow row;
                            // The first branch finds the child row whose foreign key equals the
                            // parent's key. The second finds the parent row from the child's
                            // foreign key. A DBNull key ends that path.
                            if (!rows.ContainsKey(box.Name) && rows.TryGetValue(fk.ParentTableName, out row) && !(row[fk.PK_field] is DBNull))
                                found |= Join(rows, box.Name, fk.FK_field, row[fk.PK_field]);
                            else if (!rows.ContainsKey(fk.ParentTableName) && rows.TryGetValue(box.Name, out row) && !(row[fk.FK_field] is DBNull))
                                found |= Join(rows, fk.ParentTableName, fk.PK_field, row[fk.FK_field]);
                        }
                }
            }
            foreach (Panel box in _tables)
            {
                DataRow row;
                // Tables the joins never reached get a null row, which their columns receive.
                rows.TryGetValue(box.Name, out row);
                foreach (TableColumnPresentation col in Columns(box))
                    col.SetValue(row);
            }
        }

        private static bool Join(Dictionary<string, DataRow> rows, string TableName, string Field, object Key)
        {
            // The key must be integral: Convert.ToInt64 throws on text that is not a number. A
            // missing row returns false, so the pass does not count it as progress.
            DataRow row = DBService.GetOneDataRow(TableName, Field, Convert.ToInt64(Key).ToString());
            if (row == null)
                return false;
            rows[TableName] = row;
            return true;
        }
        #endregion

        /// <summary>
        /// Paints the foreign key lines without flicker.
        /// </summary>
        private class DoubleBufferedPanel : Panel
        {
            public DoubleBufferedPanel()
            {
                // DoubleBuffered is protected, so the container needs this subclass to turn it on.
                DoubleBuffered = true;
            }
        }
    }
}
