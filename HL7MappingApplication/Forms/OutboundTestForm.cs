using System;
using System.Drawing;
using System.Windows.Forms;
using HL7MappingApplication.BL;

namespace HL7MappingApplication
{
    /// <summary>
    /// The outbound test: builds the message of the start table's row whose start field holds the
    /// value given, through the outbound rules, and shows it (or why it failed).
    /// </summary>
    public class OutboundTestForm : Form
    {
        private TextBox txtStartValue, txtResult;

        public OutboundTestForm()
        {
            Text = "Outbound test - " + AppInfo.CurrentEventType;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(620, 360);
            Font = new Font("Arial", 9F);

            Label lblStart = new Label { Text = AppInfo.CurrentRules.StartTable + "." + AppInfo.CurrentRules.StartField + " =", Location = new Point(12, 15), AutoSize = true };
            txtStartValue = new TextBox
            {
                Name = "txtStartValue", Location = new Point(240, 12), Width = 100,
                Text = AppInfo.CurrentInteractiveStartValue >= 0 ? AppInfo.CurrentInteractiveStartValue.ToString() : ""
            };
            Button btnBuild = new Button { Name = "btnBuild", Text = "Build message", Location = new Point(350, 10), Width = 110 };
            btnBuild.Click += btnBuild_Click;
            txtResult = new TextBox
            {
                Name = "txtResult", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, BackColor = Color.White,
                Font = new Font("Courier New", 8.25F), Location = new Point(12, 44), Size = new Size(596, 270),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            Button btnClose = new Button { Name = "btnClose", Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(528, 324), Width = 80, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            Controls.AddRange(new Control[] { lblStart, txtStartValue, btnBuild, txtResult, btnClose });
            AcceptButton = btnBuild;
            CancelButton = btnClose;
        }

        private void btnBuild_Click(object sender, EventArgs e)
        {
            long start;
            string result = "";
            txtResult.ForeColor = Color.DarkRed;
            if (!long.TryParse(txtStartValue.Text.Trim(), out start))
            {
                txtResult.Text = "The start value must be a number.";
                return;
            }
            try
            {
                MessageHandling.TestOutboundRules(start, ref result);
                txtResult.ForeColor = Color.Black;
                txtResult.Text = result.Replace(MessageHandling.SegmentSeparator, "\r\n");
            }
            catch (Exception ex)
            {
                txtResult.Text = ex.Message;
            }
        }
    }
}
