using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using HL7MAPPING;

namespace CommonControls
{
    /// <summary>
    /// The definition of the message's event types (msgRules/segDefs) as a tree, with the
    /// components of composite fields. It follows the message unless IsIndependent, as in the
    /// mapper, where it shows the chosen event type and marks the fields that have rules.
    /// </summary>
    public class vmEventTypeStructure : vmStructureTree
    {
        public vmEventTypeStructure(vmMediator mediator) : base(mediator)
        {
            ShowNodeToolTips = true;
        }

        public bool IsIndependent { get; set; }

        /// <summary>
        /// Raised when a node with rules is selected by the user or by the message tree.
        /// </summary>
        public event Action<MsgRule> RuleSelected;

        /// <summary>
        /// Shows the definitions of the event types; false when one is not defined.
        /// </summary>
        public bool LoadEventStructure(List<string> EventTypes)
        {
            bool allFound = true;
            BeginUpdate();
            try
            {
                base.Reset(false);
                foreach (string eventType in EventTypes.Distinct())
                {
                    XmlDocument xml = new XmlDocument();
                    try
                    {
                        xml.LoadXml(Flavor.CreateMessage().WriteMessageStructureToXML(eventType));
                    }
                    catch (Exception)
                    {
                        allFound = false;
                        continue;
                    }
                    vmTreeNode root = AddRoot(eventType, eventType);
                    AddEntities(root, xml.DocumentElement, "", null);
                    root.Expand();
                }
            }
            finally { EndUpdate(); }
            return allFound;
        }

        public override void Reset(bool KeepText)
        {
            if (!IsIndependent)
                base.Reset(KeepText);
            ClearMarks();
        }

        public void SelectByPath(string Path)
        {
            vmTreeNode node = FindByPath(Path);
            SelectFromOutside(node);
            if (node != null && node.Rules.Count > 0 && RuleSelected != null)
                RuleSelected(node.Rules[0]);
        }

        #region Rules
        /// <summary>
        /// Marks the rule's node in the in-use colour with the rule in its tooltip; null when the
        /// structure has no node for it.
        /// </summary>
        public vmTreeNode MarkRule(MsgRule rule)
        {
            vmTreeNode node = FindByRule(rule);
            if (node != null)
            {
                node.Rules.Add(rule);
                ShowMarks(node);
            }
            return node;
        }

        public void UnmarkRule(MsgRule rule)
        {
            foreach (vmTreeNode node in AllNodes().Where(n => n.Rules.Any(r => SameRule(r, rule))).ToList())
            {
                node.Rules.RemoveAll(r => SameRule(r, rule));
                ShowMarks(node);
            }
        }

        /// <summary>
        /// Rules are compared by value: the table columns keep copies of them.
        /// </summary>
        private static bool SameRule(MsgRule a, MsgRule b)
        {
            return a.Alias == b.Alias && a.Segment == b.Segment && a.SequenceNum == b.SequenceNum && a.Component == b.Component
                && a.Repetition == b.Repetition && a.SubComponent == b.SubComponent && a.TableName == b.TableName && a.TableField == b.TableField;
        }

        public void ClearMarks()
        {
            foreach (vmTreeNode node in AllNodes().Where(n => n.Rules.Count > 0).ToList())
            {
                node.Rules.Clear();
                ShowMarks(node);
            }
        }

        private void ShowMarks(vmTreeNode node)
        {
            node.BackColor = node.Rules.Count > 0 ? HL7UIDefinitions.InUseColor : Color.Empty;
            node.ToolTipText = string.Join("\r\n", node.Rules.Select(r => new MessageNodeInfo(0, 0, 0, "", "", r.MessageField, r.Alias, r.Segment,
                r.TableName, r.TableField, r.Comment, r.SequenceNum, r.Component, r.Repetition, r.SubComponent, r.EventType, "")
                .BuildToolTipText(false, RulesDirection.Inbound)));
        }
        #endregion

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (_selectingFromOutside)
                return;
            _mediator.ReceiveSelectionRequestFromEventTypeStructureView();
            vmTreeNode node = e.Node as vmTreeNode;
            if (node != null && node.Rules.Count > 0 && RuleSelected != null)
                RuleSelected(node.Rules[0]);
        }
    }
}
