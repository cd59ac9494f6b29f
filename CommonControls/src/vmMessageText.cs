using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CommonControls
{
    /// <summary>
    /// The text pane of the message editor: the message's segments one a line. Segments are
    /// numbered by their line from 0, fields by the field separators before them in the line
    /// (0 is the segment name; in MSH, 1 is MSH-2, the encoding characters). A caret move asks the
    /// trees to follow; a user's edit marks the editor edited and reparses the text after a pause.
    /// </summary>
    public class vmMessageText : RichTextBox
    {
        private vmMediator _mediator;
        private bool _settingText;
        private Timer _reparse = new Timer { Interval = 600 };

        public vmMessageText(vmMediator mediator)
        {
            _mediator = mediator;
            HideSelection = false;
            WordWrap = false;
            DetectUrls = false;
            Font = new Font(FontFamily.GenericMonospace, 9f);
            _reparse.Tick += (s, e) => { _reparse.Stop(); ReparseAfterEdit?.Invoke(); };
        }

        /// <summary>
        /// Raised a moment after the user's last edit.
        /// </summary>
        public event Action ReparseAfterEdit;

        /// <summary>
        /// The mediator hands the definitions to every view; the text needs none of them.
        /// </summary>
        public void InitDefinitions(string PathToFlavor, string MsgVersion, string SegmentSeparator, bool isUTF8)
        {
        }

        public void SetCurrentMsgVersion(string MsgVersion, string SegmentSeparator, bool isUTF8)
        {
        }

        /// <summary>
        /// The text with "\r" ending each line, the segment end the parser reads.
        /// </summary>
        public string CurrentText
        {
            get { return Text.Replace("\r\n", "\n").Replace('\n', '\r'); }
        }

        public void LoadMessage(string MessageText)
        {
            SetMessageText(MessageText);
        }

        /// <summary>
        /// Shows a text without marking it edited; the caret stays when the text is the same.
        /// </summary>
        public void SetMessageText(string NewText)
        {
            string text = (NewText ?? "").Replace("\r\n", "\n").Replace('\r', '\n').TrimEnd('\n');
            if (text == Text.Replace("\r\n", "\n").TrimEnd('\n'))
                return;
            _settingText = true;
            try { Text = text; }
            finally { _settingText = false; }
        }

        public void StartNewMessage()
        {
            SetMessageText("");
        }

        public void ResetTextSelection()
        {
            Select(SelectionStart, 0);
        }

        #region Positions
        public int SelectedSegmentNumber
        {
            get { return PositionOf(SelectionStart)[0]; }
        }

        public int SelectedComponentNumber
        {
            get { return PositionOf(SelectionStart)[1]; }
        }

        /// <summary>
        /// The segment (line) and field at a text position.
        /// </summary>
        public int[] PositionOf(int position)
        {
            string text = Text;
            int lineStart = 0, segment = 0;
            for (int i = 0; i < position && i < text.Length; i++)
                if (text[i] == '\n')
                {
                    segment++;
                    lineStart = i + 1;
                }
            string before = text.Substring(lineStart, Math.Min(position, text.Length) - lineStart);
            char sep = FieldSeparatorFor(segment);
            int field = 0;
            foreach (char c in before)
                if (c == sep)
                    field++;
            return new int[] { segment, field };
        }

        /// <summary>
        /// Start and length of a segment's line without its end, or null past the text.
        /// </summary>
        public int[] SegmentRange(int segment)
        {
            string text = Text;
            int start = 0;
            for (int s = 0; s < segment; s++)
            {
                start = text.IndexOf('\n', start) + 1;
                if (start == 0)
                    return null;
            }
            int end = text.IndexOf('\n', start);
            if (end < 0)
                end = text.Length;
            if (end > start && text[end - 1] == '\r')
                end--;
            return new int[] { start, end - start };
        }

        /// <summary>
        /// Start and length of field number field of a segment; the line's end when the segment
        /// has fewer fields; null past the text.
        /// </summary>
        public int[] FieldRange(int segment, int field)
        {
            int[] line = SegmentRange(segment);
            if (line == null)
                return null;
            string text = Text.Substring(line[0], line[1]);
            char sep = FieldSeparatorFor(segment);
            int start = 0;
            for (int f = 0; f < field; f++)
            {
                int next = text.IndexOf(sep, start);
                if (next < 0)
                    return new int[] { line[0] + line[1], 0 };
                start = next + 1;
            }
            int end = text.IndexOf(sep, start);
            if (end < 0)
                end = text.Length;
            return new int[] { line[0] + start, end - start };
        }

        /// <summary>
        /// The field separator of the message a segment belongs to: the 4th character of the
        /// nearest MSH line at or above it, "|" when there is none.
        /// </summary>
        private char FieldSeparatorFor(int segment)
        {
            for (int s = segment; s >= 0; s--)
            {
                int[] line = SegmentRange(s);
                if (line != null && line[1] > 3 && Text.Substring(line[0], 3) == "MSH")
                    return Text[line[0] + 3];
            }
            return '|';
        }
        #endregion

        /// <summary>
        /// The fields of a segment's line split at its separator, or null past the text.
        /// </summary>
        private string[] Fields(int segment)
        {
            int[] line = SegmentRange(segment);
            return line == null ? null : Text.Substring(line[0], line[1]).Split(FieldSeparatorFor(segment));
        }

        public string GetFieldText(int segment, int field)
        {
            string[] fields = Fields(segment);
            return fields != null && field < fields.Length ? fields[field] : "";
        }

        /// <summary>
        /// The text with a field's value replaced, the line padded with separators when it is
        /// shorter; null when the segment is past the text.
        /// </summary>
        public string TextWithField(int segment, int field, string value)
        {
            string[] fields = Fields(segment);
            if (fields == null || field < 1)
                return null;
            List<string> all = new List<string>(fields);
            while (all.Count <= field)
                all.Add("");
            all[field] = value;
            int[] line = SegmentRange(segment);
            string text = Text;
            return (text.Substring(0, line[0]) + string.Join(FieldSeparatorFor(segment).ToString(), all) + text.Substring(line[0] + line[1]))
                .Replace("\r\n", "\n").Replace('\n', '\r');
        }

        #region Selection from the trees
        public void FindComponentInTextBox(int segment, int component)
        {
            SelectRange(FieldRange(segment, component));
        }

        public void FindSegmentInTextBox(int segment)
        {
            SelectRange(SegmentRange(segment));
        }

        public void FindAliasInTextBox(string[] segments)
        {
            List<int> numbers = new List<int>();
            foreach (string s in segments)
                if (s.Trim() != "")
                    numbers.Add(Convert.ToInt32(s));
            if (numbers.Count == 0)
                return;
            int[] first = SegmentRange(numbers[0]);
            int[] last = SegmentRange(numbers[numbers.Count - 1]);
            if (first != null && last != null)
                SelectRange(new int[] { first[0], last[0] + last[1] - first[0] });
        }

        /// <summary>
        /// Selects MSH-1, the character after "MSH" in the segment the message tree shows selected.
        /// </summary>
        public void SelectFieldSeparator()
        {
            int[] line = SegmentRange(_mediator.MessageStructureView.SelectedSegmentNumber);
            if (line != null && line[1] > 3)
                SelectRange(new int[] { line[0] + 3, 1 });
        }

        private void SelectRange(int[] range)
        {
            if (range == null)
                return;
            _settingText = true;
            try
            {
                Select(range[0], range[1]);
                ScrollToCaret();
            }
            finally { _settingText = false; }
        }
        #endregion

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (_settingText)
                return;
            _mediator.SetEdited(true);
            _reparse.Stop();
            _reparse.Start();
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            _mediator.ReceiveSelectionRequestFromTextView();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.KeyCode >= Keys.PageUp && e.KeyCode <= Keys.Down)
                _mediator.ReceiveSelectionRequestFromTextView();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _reparse.Dispose();
            base.Dispose(disposing);
        }
    }
}
