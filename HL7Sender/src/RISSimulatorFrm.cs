using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace HL7Sender
{
    /// <summary>
    /// A value the simulator places into the template: segment (line, from 0) and field of the
    /// message text.
    /// </summary>
    public class RISSimulatorInfo
    {
        public int SegmentNum { get; set; }
        public int ComponentNum { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The values of the last simulated order; MainForm keeps one list for every opening.
    /// </summary>
    public class RISSimulatorInfoList
    {
        public List<RISSimulatorInfo> Items = new List<RISSimulatorInfo>();
    }

    /// <summary>
    /// CPOE/RIS simulator: the user picks an order message type (a "&lt;type&gt;_Template.hl7"
    /// beside the configuration) and fills the order's values. OK sets AccessibleDescription to
    /// the type and the list to the values; Cancel leaves AccessibleDescription null.
    /// </summary>
    public class RISSimulatorFrm : Form
    {
        /// <summary>
        /// The values the user fills and where they go in ORMO01_Template.hl7.
        /// </summary>
        static readonly object[][] Fields =
        {
            new object[] { "txtPatientID", "Patient ID", 1, 3 },
            new object[] { "txtPatientName", "Patient name (last^first)", 1, 5 },
            new object[] { "txtBirthDate", "Birth date (YYYYMMDD)", 1, 7 },
            new object[] { "cbSex", "Sex", 1, 8 },
            new object[] { "txtOrderNumber", "Order number", 3, 2 },
            new object[] { "txtProcedure", "Procedure (code^text)", 4, 4 },
            new object[] { "cbDepartment", "Department", 4, 24 },
        };

        private readonly RISSimulatorInfoList _list;
        private readonly ComboBox cbMessageType = new ComboBox { Name = "cbMessageType", DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        private readonly List<Control> _inputs = new List<Control>();

        public RISSimulatorFrm(Configuration config, RISSimulatorInfoList list)
        {
            _list = list;
            Text = "CPOE/RIS Simulator";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            foreach (string template in Directory.GetFiles(Path.GetDirectoryName(config.FilePath), "*_Template.hl7"))
            {
                cbMessageType.Items.Add(Path.GetFileName(template).Replace("_Template.hl7", ""));
            }
            if (cbMessageType.Items.Count > 0)
            {
                cbMessageType.SelectedIndex = 0;
            }
            AddRow(table, "Message type", cbMessageType);

            foreach (object[] field in Fields)
            {
                Control input = new TextBox();
                if (field[0].ToString().StartsWith("cb"))
                {
                    ComboBox choice = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                    choice.Items.AddRange(field[1].ToString() == "Sex" ? new string[] { "", "F", "M", "O", "U" } : config.AppSettings.Settings["Departments"].Value.Split(','));
                    input = choice;
                }
                input.Name = (string)field[0];
                input.Width = 220;
                input.Tag = field;
                input.Text = LastValue((int)field[2], (int)field[3]);
                _inputs.Add(input);
                AddRow(table, (string)field[1], input);
            }

            Button btnOK = new Button { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right };
            buttons.Controls.AddRange(new Control[] { btnOK, btnCancel });
            table.Controls.Add(buttons, 1, table.RowCount);
            Controls.Add(table);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            btnOK.Click += btnOK_Click;
        }

        private static void AddRow(TableLayoutPanel table, string label, Control input)
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, table.RowCount);
            table.Controls.Add(input, 1, table.RowCount);
            table.RowCount++;
        }

        private string LastValue(int segment, int component)
        {
            RISSimulatorInfo last = _list.Items.Find(i => i.SegmentNum == segment && i.ComponentNum == component);
            return last != null ? last.Value : "";
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (cbMessageType.SelectedItem == null)
            {
                return;
            }
            _list.Items.Clear();
            foreach (Control input in _inputs)
            {
                object[] field = (object[])input.Tag;
                _list.Items.Add(new RISSimulatorInfo { SegmentNum = (int)field[2], ComponentNum = (int)field[3], Value = input.Text.Trim() });
            }
            // The order's placer number is also the request's (OBR-2); the message gets the time of
            // the order, and the study UID in the template its unique "YYYYMMDD.HHMMSS.TTT" part.
            DateTime now = DateTime.Now;
            _list.Items.Add(new RISSimulatorInfo { SegmentNum = 4, ComponentNum = 2, Value = _inputs[4].Text.Trim() });
            _list.Items.Add(new RISSimulatorInfo { SegmentNum = 0, ComponentNum = 6, Value = now.ToString("yyyyMMddHHmmss") });
            _list.Items.Add(new RISSimulatorInfo { SegmentNum = 6, ComponentNum = 1, Value = now.ToString("yyyyMMdd.HHmmss.fff") });
            AccessibleDescription = cbMessageType.SelectedItem.ToString();
        }
    }
}
