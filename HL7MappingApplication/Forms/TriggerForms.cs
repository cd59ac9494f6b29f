using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DAL;
using HL7MappingApplication.BL;

namespace HL7MappingApplication
{
    /// <summary>
    /// Creates the queue trigger of the outbound start point: after each insert into the start table
    /// (of a row whose message type column, when one is chosen, holds the event type) a queue entry
    /// asks for the event's message built from the row.
    /// </summary>
    public class CreateTriggerForm : Form
    {
        private string _tableName, _fieldName, _triggerName;
        private ComboBox cbMessTypeField;
        private TextBox txtSQL;

        public CreateTriggerForm(string TableName, string FieldName, string MessTypeField)
        {
            _tableName = TableName;
            _fieldName = FieldName;
            _triggerName = AppInfo.BuildTriggerName(TableName, FieldName);
            Text = "Create trigger";
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(520, 360);
            Font = new Font("Arial", 9F);

            Label lblInfo = new Label
            {
                Name = "lblInfo", Location = new Point(12, 10), Size = new Size(496, 34),
                Text = "Trigger " + _triggerName + ": each row inserted into " + TableName + " queues an " + AppInfo.CurrentEventType + " message built from its " + FieldName + "."
            };
            Label lblType = new Label { Text = "Message type column (optional):", Location = new Point(12, 52), AutoSize = true };
            cbMessTypeField = new ComboBox { Name = "cbMessTypeField", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(210, 48), Width = 200 };
            cbMessTypeField.Items.Add("");
            TableEntry te = DBService.FindTable(TableName);
            if (te != null)
                cbMessTypeField.Items.AddRange(te.ColumnsList.Select(c => (object)c.ColumnName).ToArray());
            txtSQL = new TextBox
            {
                Name = "txtSQL", Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font("Courier New", 8.25F),
                Location = new Point(12, 80), Size = new Size(496, 232), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            cbMessTypeField.SelectedIndexChanged += (s, e) =>
                txtSQL.Text = DBService.GetCreateTriggerText(_triggerName, AppInfo.CurrentEventType, _tableName, _fieldName, cbMessTypeField.SelectedItem.ToString()).Replace("\r\n", "\n").Replace("\n", "\r\n");
            cbMessTypeField.SelectedIndex = Math.Max(0, cbMessTypeField.Items.IndexOf(MessTypeField ?? ""));
            Button btnCreate = new Button { Name = "btnCreate", Text = "Create", Location = new Point(342, 322), Width = 80, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            btnCreate.Click += btnCreate_Click;
            Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(428, 322), Width = 80, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            Controls.AddRange(new Control[] { lblInfo, lblType, cbMessTypeField, txtSQL, btnCreate, btnCancel });
            CancelButton = btnCancel;
        }

        /// <summary>
        /// The trigger writes into the queue table, which is made first when it is missing or not valid.
        /// </summary>
        private void btnCreate_Click(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    AppInfo.CheckQueueTable(AppInfo.connStr, AppInfo.provName);
                }
                catch (ApplicationException ex)
                {
                    if (AppInfo.ShowMessageForm(ex.Message + "\r\nDo you want to create it?", "Queue table", MessageMode.Question, true, false) != DialogResult.Yes)
                        return;
                    DBService.RepairQueueTable(AppInfo.connStr, AppInfo.provName, AppInfo.config.AppSettings.Settings["QueueTableName"].Value);
                }
                DBService.CreateTrigger(_tableName, _triggerName, txtSQL.Text);
                AppInfo.ShowMessageForm("Trigger " + _triggerName + " was created.", "Create trigger", MessageMode.OK);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error);
            }
        }
    }

    /// <summary>
    /// The triggers of a table: in edit mode a trigger's text is changed and the trigger made again,
    /// else the chosen trigger is deleted.
    /// </summary>
    public class EditTriggerForm : Form
    {
        private string _tableName;
        private List<Trigger> _triggers;
        private ListBox lbTriggers;
        private TextBox txtSQL;

        public EditTriggerForm(string TableName, List<Trigger> Triggers, bool EditMode)
        {
            _tableName = TableName;
            _triggers = Triggers;
            Text = (EditMode ? "Edit" : "Delete") + " triggers of " + TableName;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(620, 340);
            Font = new Font("Arial", 9F);

            lbTriggers = new ListBox { Name = "lbTriggers", Location = new Point(12, 12), Size = new Size(180, 280), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left };
            txtSQL = new TextBox
            {
                Name = "txtSQL", Multiline = true, ReadOnly = !EditMode, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font("Courier New", 8.25F),
                Location = new Point(200, 12), Size = new Size(408, 280), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            lbTriggers.SelectedIndexChanged += (s, e) =>
                txtSQL.Text = lbTriggers.SelectedIndex < 0 ? "" : _triggers[lbTriggers.SelectedIndex].TriggerText.Replace("\r\n", "\n").Replace("\n", "\r\n");
            Button btnAction = new Button { Name = EditMode ? "btnSave" : "btnDelete", Text = EditMode ? "Save" : "Delete", Location = new Point(442, 302), Width = 80, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            btnAction.Click += (s, e) => { if (lbTriggers.SelectedIndex >= 0) { if (EditMode) SaveTrigger(); else DeleteTrigger(); } };
            Button btnClose = new Button { Name = "btnClose", Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(528, 302), Width = 80, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            Controls.AddRange(new Control[] { lbTriggers, txtSQL, btnAction, btnClose });
            CancelButton = btnClose;
            FillList(0);
        }

        private void FillList(int Selected)
        {
            lbTriggers.Items.Clear();
            lbTriggers.Items.AddRange(_triggers.Select(t => (object)t.TriggerName).ToArray());
            lbTriggers.SelectedIndex = Math.Min(Selected, lbTriggers.Items.Count - 1);
        }

        /// <summary>
        /// The trigger is dropped and made again from the edited text.
        /// </summary>
        private void SaveTrigger()
        {
            int index = lbTriggers.SelectedIndex;
            string name = _triggers[index].TriggerName;
            try
            {
                DBService.DropTrigger(_tableName, name);
                DBService.CreateTrigger(_tableName, name, txtSQL.Text);
                AppInfo.ShowMessageForm("Trigger " + name + " was saved.", "Edit trigger", MessageMode.OK);
            }
            catch (Exception ex)
            {
                AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error);
            }
            // the table's list holds the trigger made again at its end
            int saved = _triggers.FindIndex(t => t.TriggerName == name);
            FillList(saved >= 0 ? saved : index);
        }

        private void DeleteTrigger()
        {
            string name = _triggers[lbTriggers.SelectedIndex].TriggerName;
            if (AppInfo.ShowMessageForm("Delete trigger " + name + "?", "Delete trigger", MessageMode.Question, true, false) != DialogResult.Yes)
                return;
            try
            {
                DBService.DropTrigger(_tableName, name);
            }
            catch (Exception ex)
            {
                AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error);
            }
            FillList(0);
            if (_triggers.Count == 0)
                DialogResult = DialogResult.OK;
        }
    }
}
