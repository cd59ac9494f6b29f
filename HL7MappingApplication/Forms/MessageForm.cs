using System.Drawing;
using System.Windows.Forms;

namespace HL7MappingApplication
{
    /// <summary>
    /// The kind of a MessageForm: its icon, and for Question its Yes and No buttons.
    /// </summary>
    public enum MessageMode { OK, Error, Warning, Question }

    /// <summary>
    /// The mapper's message box: a caption, a text that may be long (errors with their SQL), and OK,
    /// or Yes and No when a question is asked, with Cancel when asked for.
    /// </summary>
    public class MessageForm : Form
    {
        public MessageForm(string Caption, string Message, MessageMode Mode, bool IsQuestion, bool HasCancel)
        {
            Text = Caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(440, 180);
            Font = new Font("Arial", 9F);

            Icon icon = Mode == MessageMode.Error ? SystemIcons.Error : Mode == MessageMode.Warning ? SystemIcons.Warning
                : Mode == MessageMode.Question ? SystemIcons.Question : SystemIcons.Information;
            PictureBox pbIcon = new PictureBox { Name = "pbIcon", Image = icon.ToBitmap(), Location = new Point(12, 12), Size = new Size(32, 32) };
            TextBox txtMessage = new TextBox
            {
                Name = "txtMessage", Text = (Message ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n"), Multiline = true, ReadOnly = true,
                BorderStyle = BorderStyle.None, BackColor = BackColor, ScrollBars = ScrollBars.Vertical,
                Location = new Point(56, 12), Size = new Size(372, 120), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            Controls.Add(pbIcon);
            Controls.Add(txtMessage);

            // buttons from the right: Cancel, then No, then Yes (or OK)
            int right = ClientSize.Width - 12;
            if (HasCancel)
                right = AddButton("btnCancel", "Cancel", DialogResult.Cancel, right);
            if (IsQuestion)
            {
                right = AddButton("btnNo", "No", DialogResult.No, right);
                AddButton("btnYes", "Yes", DialogResult.Yes, right);
            }
            else
            {
                AddButton("btnOK", "OK", DialogResult.OK, right);
                AcceptButton = (Button)Controls["btnOK"];
            }
            if (HasCancel)
                CancelButton = (Button)Controls["btnCancel"];
        }

        private int AddButton(string Name, string Caption, DialogResult Result, int Right)
        {
            Button btn = new Button { Name = Name, Text = Caption, DialogResult = Result, Size = new Size(80, 26) };
            btn.Location = new Point(Right - btn.Width, ClientSize.Height - btn.Height - 12);
            btn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Controls.Add(btn);
            return btn.Left - 8;
        }
    }
}
