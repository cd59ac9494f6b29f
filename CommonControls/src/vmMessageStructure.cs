using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using IHL7;

namespace CommonControls
{
    /// <summary>
    /// The parsed message as a tree: a root a message of the text (a message starts at each MSH
    /// line), its groups, segments and fields with their values. A text that does not parse shows
    /// its lines and fields unnamed, and ValidityText tells why.
    /// </summary>
    public class vmMessageStructure : vmStructureTree
    {
        private string _lastText;

        public vmMessageStructure(vmMediator mediator) : base(mediator)
        {
        }

        /// <summary>
        /// The event types (e.g. "ADTA01") of the messages in the text, in order.
        /// </summary>
        public List<string> EventTypes = new List<string>();

        /// <summary>
        /// "" when every message parsed, else the first message's error.
        /// </summary>
        public string ValidityText = "";

        public string CurrentEventType
        {
            get { return EventTypes.Count > 0 ? EventTypes[0] : ""; }
        }

        public override void SetCurrentMsgVersion(string MsgVersion, string SegmentSeparator, bool isUTF8)
        {
            string before = DefinitionsKey;
            base.SetCurrentMsgVersion(MsgVersion, SegmentSeparator, isUTF8);
            // the same text reads anew under other definitions
            if (DefinitionsKey != before)
                _lastText = null;
        }

        public override void Reset(bool KeepText)
        {
            base.Reset(KeepText);
            EventTypes.Clear();
            ValidityText = "";
            _lastText = null;
        }

        /// <summary>
        /// Parses the text into the tree; returns the first message's event type, or "Same message"
        /// when the text is the one shown.
        /// </summary>
        public string LoadMessage(string MessageText)
        {
            if (MessageText == _lastText)
                return "Same message";
            Reset(false);
            _lastText = MessageText;
            string[] lines = MessageText.Split('\r');
            for (int start = 0; start < lines.Length; )
            {
                int end = start + 1;
                while (end < lines.Length && !lines[end].StartsWith("MSH"))
                    end++;
                LoadOneMessage(lines, start, end);
                start = end;
            }
            BeginUpdate();
            foreach (TreeNode root in Nodes)
                root.Expand();
            EndUpdate();
            return CurrentEventType;
        }

        private void LoadOneMessage(string[] lines, int start, int end)
        {
            List<int> used = new List<int>();
            for (int i = start; i < end; i++)
                if (lines[i].Trim().Length > 3)
                    used.Add(i);
            if (used.Count == 0)
                return;
            string text = string.Join("\r", used.Select(i => lines[i]).ToArray()) + "\r";
            vmTreeNode root;
            try
            {
                IMessage message = Flavor.CreateMessage();
                message.Read(text);
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(message.WriteXML());
                string eventType = message.MyEventType.Replace(text.Substring(4, 1), "");
                EventTypes.Add(eventType);
                root = AddRoot(message.MyEventType, eventType);
                AddEntities(root, xml.DocumentElement, "", new Queue<int>(used));
            }
            catch (Exception ex)
            {
                if (ValidityText == "")
                    ValidityText = ex.Message;
                root = AddRoot("Message (not valid)", "");
                foreach (int line in used)
                {
                    string[] fields = lines[line].Split(lines[line].StartsWith("MSH") ? lines[line][3] : '|');
                    vmTreeNode segment = new vmTreeNode(fields[0], SelectionType.Segment) { Segment = line };
                    segment.Lines.Add(line);
                    for (int f = 1; f < fields.Length; f++)
                        segment.Nodes.Add(new vmTreeNode(fields[0] + "-" + (fields[0] == "MSH" ? f + 1 : f) + " = " + fields[f], SelectionType.Field) { Segment = line, Field = f });
                    root.Nodes.Add(segment);
                }
            }
            root.Lines.AddRange(used);
        }

        #region Selection
        public int SelectedSegmentNumber
        {
            get { return SelectedNode is vmTreeNode ? ((vmTreeNode)SelectedNode).Segment : -1; }
        }

        public int SelectedComponentNumber
        {
            get { return SelectedNode is vmTreeNode ? ((vmTreeNode)SelectedNode).Field : -1; }
        }

        /// <summary>
        /// The lines of the selected segment, group or message, e.g. "1,2,5".
        /// </summary>
        public string SelectedSegmentsInAlias
        {
            get { return SelectedNode is vmTreeNode ? string.Join(",", ((vmTreeNode)SelectedNode).Lines) : ""; }
        }

        /// <summary>
        /// Selects the field at a text position, or its segment when the position is on the
        /// segment's name or past its fields.
        /// </summary>
        public void SelectByNumbers(int Segment, int Component)
        {
            vmTreeNode node = AllNodes().FirstOrDefault(n => n.Kind == SelectionType.Field && n.Segment == Segment && n.Field == Component)
                ?? AllNodes().FirstOrDefault(n => n.Kind == SelectionType.Segment && n.Segment == Segment);
            SelectFromOutside(node);
        }

        /// <summary>
        /// Selects the node of an event structure path (from the event type tree) and its text.
        /// </summary>
        public void SelectByPath(string Path)
        {
            vmTreeNode node = FindByPath(Path);
            if (node == null)
                return;
            SelectFromOutside(node);
            _mediator.ReceiveSelectionRequestFromMessageStructureView(node.Kind, false);
        }
        #endregion

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (!_selectingFromOutside && e.Node is vmTreeNode)
                _mediator.ReceiveSelectionRequestFromMessageStructureView(((vmTreeNode)e.Node).Kind, true);
        }
    }
}
