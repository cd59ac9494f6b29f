using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using HL7Library;
using HL7MAPPING;
using IHL7;

namespace CommonControls
{
    /// <summary>
    /// A node of the editor's trees. Tag holds the MessageNodeInfo that a drop on a table column
    /// reads; the rest ties the node to the text (Segment: its line, Field: its field number,
    /// Lines: the lines of a group or message) and to the event definition (EventType, IndexPath).
    /// </summary>
    public class vmTreeNode : TreeNode
    {
        public SelectionType Kind;
        public string EventType = "";
        public string IndexPath = "";
        public int Segment = -1;
        public int Field = -1;
        public List<int> Lines = new List<int>();
        /// <summary>
        /// The mapping rules shown on this node.
        /// </summary>
        public List<MsgRule> Rules = new List<MsgRule>();

        public vmTreeNode(string text, SelectionType kind) : base(text)
        {
            Kind = kind;
        }

        /// <summary>
        /// Event type and index path, e.g. "ADTA01:3.5"; the same field has the same one in both trees.
        /// </summary>
        public string EventPath
        {
            get { return IndexPath == "" ? "" : EventType + ":" + IndexPath; }
        }

        public MessageNodeInfo Info
        {
            get { return Tag as MessageNodeInfo; }
        }
    }

    /// <summary>
    /// What the message tree and the event type tree share: the flavor, building nodes from a
    /// structure's XML (HL7Library's WriteXML / WriteMessageStructureToXML), finding nodes by path
    /// or rule, selecting without echo, and dragging a node onto a table column.
    /// </summary>
    public class vmStructureTree : TreeView
    {
        protected vmMediator _mediator;
        /// <summary>
        /// True while a selection comes from another view, so it is not sent back.
        /// </summary>
        protected bool _selectingFromOutside;
        private string _pathToFlavor, _msgVersion, _segmentSeparator, _flavorKey;
        private IFlavor _flavor;
        private Dictionary<string, string[]> _types;
        private int _totalIndex;

        public vmStructureTree(vmMediator mediator)
        {
            _mediator = mediator;
            HideSelection = false;
        }

        /// <summary>
        /// Lets the nodes be dragged onto the mapper's table columns.
        /// </summary>
        public bool AllowNodeDrag { get; set; }

        public void InitDefinitions(string PathToFlavor, string MsgVersion, string SegmentSeparator, bool isUTF8)
        {
            _pathToFlavor = PathToFlavor;
            SetCurrentMsgVersion(MsgVersion, SegmentSeparator, isUTF8);
        }

        public virtual void SetCurrentMsgVersion(string MsgVersion, string SegmentSeparator, bool isUTF8)
        {
            _msgVersion = MsgVersion;
            _segmentSeparator = SegmentSeparator;
        }

        /// <summary>
        /// The flavor of the current folder, version and separator, loaded again when one changes.
        /// </summary>
        public IFlavor Flavor
        {
            get
            {
                LoadDefinitions();
                return _flavor;
            }
        }

        /// <summary>
        /// The data types' components (hl7types.xml) beside the flavor, loaded with it.
        /// </summary>
        private Dictionary<string, string[]> Types
        {
            get
            {
                LoadDefinitions();
                return _types;
            }
        }

        private void LoadDefinitions()
        {
            string key = DefinitionsKey;
            if (_flavor == null || key != _flavorKey)
            {
                _flavor = FlavorFactory.CreateFlavor(_pathToFlavor, _msgVersion, _segmentSeparator);
                _flavorKey = key;
                string typesPath = _pathToFlavor + "hl7types.xml";
                _types = new Dictionary<string, string[]>();
                if (File.Exists(typesPath))
                {
                    XmlDocument types = new XmlDocument();
                    types.Load(typesPath);
                    foreach (XmlElement type in types.DocumentElement.SelectNodes("Type"))
                        _types[type.GetAttribute("name")] = type.InnerText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
        }

        /// <summary>
        /// Folder, version and separator of the definitions in use.
        /// </summary>
        protected string DefinitionsKey
        {
            get { return _pathToFlavor + "|" + _msgVersion + "|" + _segmentSeparator; }
        }

        public virtual void Reset(bool KeepText)
        {
            Nodes.Clear();
            _totalIndex = 0;
        }

        #region Building
        /// <summary>
        /// A message's or event's root node; it stands for the entire-message rule.
        /// </summary>
        protected vmTreeNode AddRoot(string text, string eventType)
        {
            vmTreeNode root = new vmTreeNode(text, SelectionType.EntireMessage) { EventType = eventType };
            root.Tag = new MessageNodeInfo(0, _totalIndex++, 0, "", "", "HL7Message", "", "", "", "", "", 0, 0, 0, 0, eventType, "");
            Nodes.Add(root);
            return root;
        }

        /// <summary>
        /// Adds the segments and groups under element to parent. With lines, each segment takes the
        /// next of them in order (a parsed message); without, the fields' components come from
        /// hl7types.xml (an event definition).
        /// </summary>
        protected void AddEntities(vmTreeNode parent, XmlElement element, string alias, Queue<int> lines)
        {
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                XmlElement first = child.ChildNodes.OfType<XmlElement>().FirstOrDefault();
                bool isSegment = first == null || first.HasAttribute("type");
                vmTreeNode node = new vmTreeNode(child.Name, isSegment ? SelectionType.Segment : SelectionType.Alias)
                {
                    EventType = parent.EventType,
                    IndexPath = child.GetAttribute("path")
                };
                parent.Nodes.Add(node);
                if (!isSegment)
                {
                    AddEntities(node, child, alias + (alias != "" ? "/" : "") + child.Name, lines);
                    node.Lines.AddRange(node.Nodes.Cast<vmTreeNode>().SelectMany(n => n.Lines));
                    continue;
                }
                if (lines != null && lines.Count > 0)
                {
                    node.Segment = lines.Dequeue();
                    node.Lines.Add(node.Segment);
                }
                if (child.Name == "MSH" && lines != null)
                    node.Nodes.Add(new vmTreeNode("MSH-1 FieldSeparator", SelectionType.FieldSeparator) { EventType = parent.EventType, Segment = node.Segment, Field = 0 });
                int k = 0;
                foreach (XmlElement field in child.ChildNodes.OfType<XmlElement>())
                {
                    k++;
                    string type = field.GetAttribute("type");
                    string text = child.Name + "-" + (child.Name == "MSH" ? k + 1 : k) + " " + field.Name
                        + (lines != null ? " = " + field.InnerText : " (" + type + ")");
                    vmTreeNode fieldNode = FieldNode(text, node, alias, field, k, 0);
                    node.Nodes.Add(fieldNode);
                    string[] components;
                    if (lines == null && Types.TryGetValue(type, out components))
                        for (int c = 1; c <= components.Length; c++)
                            fieldNode.Nodes.Add(FieldNode(type + "." + c + " (" + components[c - 1] + ")", node, alias, field, k, c));
                }
            }
        }

        private vmTreeNode FieldNode(string text, vmTreeNode segment, string alias, XmlElement field, int k, int component)
        {
            string path = field.GetAttribute("path") + (component > 0 ? "." + component : "");
            vmTreeNode node = new vmTreeNode(text, SelectionType.Field)
            {
                EventType = segment.EventType,
                IndexPath = path,
                Segment = segment.Segment,
                Field = k
            };
            node.Tag = new MessageNodeInfo(k, _totalIndex++, segment.Segment, field.GetAttribute("type"), field.GetAttribute("length"),
                field.Name, alias, segment.Text, "", "", "", k, component, 0, 0, segment.EventType, path);
            return node;
        }
        #endregion

        #region Finding and selecting
        public IEnumerable<vmTreeNode> AllNodes()
        {
            Stack<TreeNode> stack = new Stack<TreeNode>(Nodes.Cast<TreeNode>().Reverse());
            while (stack.Count > 0)
            {
                TreeNode node = stack.Pop();
                foreach (TreeNode child in node.Nodes.Cast<TreeNode>().Reverse())
                    stack.Push(child);
                if (node is vmTreeNode)
                    yield return (vmTreeNode)node;
            }
        }

        public vmTreeNode FindByPath(string eventPath)
        {
            return eventPath == "" ? null : AllNodes().FirstOrDefault(n => n.EventPath == eventPath);
        }

        /// <summary>
        /// The node a rule stands on: the root for the entire-message rule, else the field (or its
        /// component, when the rule names one that the tree shows) at the rule's group path, segment
        /// and position.
        /// </summary>
        public vmTreeNode FindByRule(MsgRule rule)
        {
            if (rule == null)
                return null;
            if (rule.IsEntireMessageRule())
                return Nodes.Count > 0 ? (vmTreeNode)Nodes[0] : null;
            vmTreeNode field = AllNodes().FirstOrDefault(n => n.Info != null && n.Info.RuleInfo.Component < 1
                && n.Info.RuleInfo.Alias == rule.Alias && n.Info.RuleInfo.Segment == rule.Segment && n.Info.RuleInfo.SequenceNum == rule.SequenceNum);
            if (field == null || rule.Component < 1)
                return field;
            return field.Nodes.Cast<vmTreeNode>().FirstOrDefault(n => n.Info.RuleInfo.Component == rule.Component) ?? field;
        }

        protected void SelectFromOutside(TreeNode node)
        {
            if (node == null)
                return;
            _selectingFromOutside = true;
            try
            {
                SelectedNode = node;
                node.EnsureVisible();
            }
            finally { _selectingFromOutside = false; }
        }

        public string SelectedEventStructurePath
        {
            get { return SelectedNode is vmTreeNode ? ((vmTreeNode)SelectedNode).EventPath : ""; }
        }

        /// <summary>
        /// Selects the rule's node, unless the selected node stands at the same place (e.g. a
        /// repeated segment's field).
        /// </summary>
        public virtual void SelectRulesInTheList(MsgRule rule)
        {
            vmTreeNode node = FindByRule(rule);
            if (node != null && SelectedEventStructurePath != node.EventPath)
                SelectFromOutside(node);
        }
        #endregion

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            vmTreeNode node = e.Item as vmTreeNode;
            if (AllowNodeDrag && node != null && node.Info != null)
                DoDragDrop(new DataObject(typeof(TreeNode).FullName, node), DragDropEffects.Move);
        }
    }
}
