/*
 * Routes selection, loading and version changes between a message text view and two structure
 * views through one mediator object. The mediator holds the text view, a message structure view
 * and an event-type structure view as settable properties. It also holds an optional MessageView
 * that it reports validity, edit state and rule resets to. Loading a message first pushes
 * definitions to each view that is set, then parses the text, then rebuilds the event-type tree
 * from the event types the message structure view found. Selections are forwarded between views,
 * and the message structure view's selected path drives the event-type tree.
 */
using HL7MAPPING;
using System;
using System.Collections.Generic;
using System.Linq;


namespace CommonControls
{
    #region Method delegates

    public delegate void OnOpenMessageFileHandler(string newPath, bool isUTF8);
    public delegate void SelectRulesInTheListHandler(MsgRule rule, SelectionSource ByWhat);
    /// <summary>
    /// Structure starts at 1, so DB is 2, Rules is 3 and DBRight is 4; no value is 0, which is the
    /// default of an unset SelectionSource field.
    /// </summary>
    public enum SelectionSource { Structure = 1, DB, Rules, DBRight }
    /// <summary>
    /// switches page to Mapping Rules table
    /// </summary>
    public delegate void SwitchToOutboundResponseHandler(string SourceEvType);
    public delegate void SetEditedSavedValuesHandler(bool AddAsterisk);
    public delegate void BeforeSelectEventTypeHandler(string NewType);
    public delegate void SelectEventTypeHandler(string EventType);
    public delegate void ExecuteInboundTestHandler(String MessageText, bool InsertNULLs);
    public delegate void ClearRulesHandler();
    /// <summary>
    /// Returns a bool; RebuildOutputMessage defaults to false, so callers that omit it pass false.
    /// </summary>
    public delegate bool AddRuleHandler(MsgRule rule, bool ReloadList, bool AddToList, bool SelectAdded, bool RebuildOutputMessage = false);
    public delegate bool UpdateRuleHandler(MsgRule OldRule, MsgRule NewRule, bool ReloadList);
    public delegate void DeleteRuleHandler(MsgRule rule, bool ReloadList, bool RebuildOutputMessage = false);
    public delegate void DeleteAllRulesByTableHandler(MsgRule rule);
    public delegate List<OpenedMessageFile> GetOpenedFilesByEventTypeHandler(string EvType);


    public delegate List<OpenedMessageFile> LoadRulesForEventTypeHandler(List<MsgRule> rules, bool FromSourceSwitch, bool RebuildOutputMessage = false);
    /// <summary>
    /// Returns a string for position Idx and hands back two flags through out parameters, which
    /// every implementation must assign before returning.
    /// </summary>
    public delegate string GetItemValues(int Idx, out bool IsInUse, out bool IsEnabled);
    #endregion
    
    /// <summary>
    /// communication between Message View and Structure View is organized through this mediator
    /// </summary>
	public class vmMediator
	{ 
        /// <summary>
        /// Null when the parameterless constructor is used; IsVisible, ResetRules, LoadTree and
        /// SetEdited dereference it without a check, so they need the view-taking constructor.
        /// </summary>
        private MessageView _messageView;
        public vmMediator(MessageView fromMessageView)
        {
            _messageView = fromMessageView;
        }
        public vmMediator()
        {

        }
        public bool IsVisible
        {
            get { return _messageView.Visible; } 
        }
       

        /// <summary>
        /// Read straight from MessageStructureView, so that view must be assigned before this is
        /// used.
        /// </summary>
        public string CurrentEventType //needed by inbound - rules in the outbound table switch is possible only when currency is inbound type
        {
            get { return MessageStructureView.CurrentEventType; }
        }
        #region shared objects
        /// <summary>
        /// The three views are assigned from outside after construction; the mediator keeps only
        /// references to them and routes calls between them.
        /// </summary>
        public vmMessageText TextView { get; set; }
        public vmMessageStructure MessageStructureView { get; set; }

        public vmEventTypeStructure EventTypeStructureView { get; set; }
        #endregion
        /// <summary>
        /// TextView is called unconditionally, so it must be set; the two structure views are
        /// skipped when null, so a mediator can run with the text view alone.
        /// </summary>
        public void InitDefinitions(string PathToFlavor, string MsgVersion, string SegmentSeparator, bool isUTF8) 
        {
            TextView.InitDefinitions(PathToFlavor, MsgVersion, SegmentSeparator, isUTF8);
            if (MessageStructureView != null)
                MessageStructureView.InitDefinitions(PathToFlavor, MsgVersion, SegmentSeparator, isUTF8);
            if (EventTypeStructureView != null)
                EventTypeStructureView.InitDefinitions(PathToFlavor, MsgVersion, SegmentSeparator, isUTF8);
        }
        /// <summary>
        /// Unlike InitDefinitions this has no null checks, so all three views must be assigned
        /// before it is called.
        /// </summary>
        public void SetCurrentMsgVersion(string MsgVersion, string SegmentSeparator, bool isUTF8)
        {
            TextView.SetCurrentMsgVersion(MsgVersion, SegmentSeparator, isUTF8);
            MessageStructureView.SetCurrentMsgVersion(MsgVersion, SegmentSeparator, isUTF8);
            EventTypeStructureView.SetCurrentMsgVersion(MsgVersion, SegmentSeparator, isUTF8);
        }
        
        public void ResetSelection()
        {
           TextView.ResetTextSelection();
        }
        public void ResetRules()
        {
            _messageView.ResetRules();
        }
        /// <summary>
        /// Definitions go first so every view has the given flavor path, version and separator
        /// before the text reaches it; the event-type tree comes last because it is built from the
        /// EventTypes the structure view found.
        /// </summary>
        public void LoadMessage(string MessageText, string PathToFlavor, string MsgVersion, string SegmentSeparator, bool isUTF8, bool ReloadStructure = true, bool FromSelection = false)
        {
            InitDefinitions(PathToFlavor, MsgVersion, SegmentSeparator, isUTF8);
            TextView.LoadMessage(MessageText);
            if (MessageStructureView != null)
            {
                string NewEventType = MessageStructureView.LoadMessage(MessageText);
                // The string "Same message" from the structure view ends the load here, leaving
                // the event-type tree and the validity display untouched.
                if(NewEventType == "Same message")
                    return;
                // An independent event-type view keeps its own structure, so a new message does
                // not replace it; without an event-type view there is none to reload.
                if(ReloadStructure && EventTypeStructureView != null && !EventTypeStructureView.IsIndependent)
                    EventTypeStructureView.LoadEventStructure(MessageStructureView.EventTypes);
                // Only the first detected event type is reported: with two types in the list the
                // first is used, and an empty list gives an empty string.
                string CurrEventType = MessageStructureView.EventTypes.Count > 0? MessageStructureView.EventTypes[0] : "";
                if (_messageView != null)
                    _messageView.ShowMessageValidity(NewEventType, CurrEventType, FromSelection);
            }
        }
        /// <summary>
        /// Wraps the single type in a one-item list because LoadEventStructure takes a list, and
        /// passes its bool result back.
        /// </summary>
        public bool LoadEventType(string EventType)
        {
            List<string> EventTypes = new List<string>();
            EventTypes.Add(EventType);
            return EventTypeStructureView.LoadEventStructure(EventTypes);
        }
        /// <summary>
        /// Re-parses whatever the text view currently holds, rebuilds the event-type tree without
        /// the IsIndependent check that LoadMessage makes, and reports validity with an empty
        /// current event type.
        /// </summary>
        public void LoadTree()
        {
            string EventType = MessageStructureView.LoadMessage(TextView.CurrentText);
            EventTypeStructureView.LoadEventStructure(MessageStructureView.EventTypes);
            _messageView.ShowMessageValidity(EventType, "", false);
        }
        public void SelectRulesInTheList(MsgRule rule)
        {
            // Both structure views receive the same rule so their highlighted rules stay in step.
            MessageStructureView.SelectRulesInTheList(rule);
            EventTypeStructureView.SelectRulesInTheList(rule);
        }
        /// <summary>
        /// The message structure view is selected first because the event-type view is then moved
        /// to the path that selection produced.
        /// </summary>
        public void ReceiveSelectionRequestFromTextView()
        {
            if (MessageStructureView != null)
                MessageStructureView.SelectByNumbers(TextView.SelectedSegmentNumber, TextView.SelectedComponentNumber);
            if (EventTypeStructureView != null)
                EventTypeStructureView.SelectByPath(MessageStructureView.SelectedEventStructurePath);
        }
        public void ReceiveSelectionRequestFromMessageStructureView(SelectionType type, bool UpdateInEventTree)
        {
            // When requested, the event-type tree follows the path already selected in the message
            // structure view before the text is highlighted.
            if (UpdateInEventTree)
                EventTypeStructureView.SelectByPath(MessageStructureView.SelectedEventStructurePath);

            switch (type)
            {
                case SelectionType.FieldSeparator:
                    TextView.SelectFieldSeparator();
                    break;
                case SelectionType.Field:
                    TextView.FindComponentInTextBox(MessageStructureView.SelectedSegmentNumber, MessageStructureView.SelectedComponentNumber);
                    break;
                case SelectionType.Segment:
                    // Here SelectedSegmentsInAlias is treated as one number, so "3" becomes 3;
                    // Convert.ToInt32 returns 0 for null and throws FormatException for
                    // non-numeric text.
                    TextView.FindSegmentInTextBox(Convert.ToInt32(MessageStructureView.SelectedSegmentsInAlias));
                    break;
                // EntireMessage falls through to Alias: both pass the comma-separated segment
                // list, so "1,2,5" is split into three strings.
                case SelectionType.EntireMessage:
                case SelectionType.Alias:
                    TextView.FindAliasInTextBox(MessageStructureView.SelectedSegmentsInAlias.Split(new char[]{','}));
                    break;
            }
        }
        public void ReceiveSelectionRequestFromEventTypeStructureView()
        {
            // Only the message structure view follows this selection; the text view is not updated
            // from here.
            MessageStructureView.SelectByPath(EventTypeStructureView.SelectedEventStructurePath);
        }
        public void SetEdited(bool IsEdited)
        {
            _messageView.Edited = IsEdited;
        }
        public void SetMessageText(string NewText)
        {
            // Only the text view receives the new text; the structure views keep their trees until
            // LoadTree or LoadMessage runs.
            TextView.SetMessageText(NewText);
        }
        public void StartNewMessage()
        {
            // Clears the text view and then resets both structure views with false; all three
            // views must be assigned.
            TextView.StartNewMessage();
            MessageStructureView.Reset(false);
            EventTypeStructureView.Reset(false);
        }
    }
    /// <summary>
    /// StructureViewType - Message & Structure or Structure Only
    /// </summary>
    public enum StructureViewType { MessageAndStructureView, StructureOnlyView };
    
    /// <summary>
    /// entities, produced by application
    /// depending on the application, some storage types or some enum values can be used
    /// </summary>
    public enum StorageType { AllConfigurations, Sender, Receiver, HL7Service, HL7Mapper, DICOMMapper, DSRSVC, DataBase, MWL, Hl7ServiceAndDICOMMapper };
    public enum MessageViewType {Sender, Mapper};

    public enum StructureSource {HL7, DICOM};

    /// <summary>
    /// Switched on in ReceiveSelectionRequestFromMessageStructureView to pick how the text view
    /// highlights; EntireMessage and Alias share one branch there.
    /// </summary>
    public enum SelectionType { EntireMessage, Alias, Segment, Field, FieldSeparator };

    public interface IStructureView//this interface is used for 3 structure presentation modes: grouped message structure, event type structure and outbound event mode structure
    {
        /// <summary>
        /// Returns a string and also sets the out flag RulesFound, which every implementation must
        /// assign on each return path.
        /// </summary>
        string LoadFirstRuleFromFile(HL7Rules rules, string CurrentEventType, RulesDirection CurrentDirection, StructureSource CurrentSource, out bool RulesFound);
        void LoadSelectedType(bool FromSourceSwitch, bool ReloadStructure = true, bool FromSelection = false);
        /// <summary>
        /// called from Form1.SwitchStructureSourceByDB, button click, message open
        /// </summary>
        /// <param name="EvType"></param>
        /// <param name="SetToSaved"></param>
        /// <param name="FromSourceSwitch"></param>
        void LoadStructure(string EvType, List<MsgRule> rules, bool SetToSaved, bool FromSourceSwitch, bool ReloadStructure = true, bool FromSelection=false);
        /// <summary>
        /// Unlike DeleteRule this returns a MessageNodeInfo; RebuildOutputMessage defaults to false
        /// on both.
        /// </summary>
        MessageNodeInfo AddRule(MsgRule rule, bool RebuildOutputMessage = false);
        void DeleteRule(MsgRule rule, bool RebuildOutputMessage = false);
        /// <summary>
        /// Receives the full rule list as well as the single rule.
        /// </summary>
        void DeleteAllRulesByTable(MsgRule rule, List<MsgRule> AllRules);
        void SetResponseInfo(string RespForEvent);
        string UpdateResponseInfo(string CurrResponse);
        void SelectRulesInTheList(MsgRule rule);
        void RedrawEventList();
        void SetCaptionLayout();
        /// <summary>
        /// synchronize data start on Outbound tab with newly added rule
        /// </summary>
        /// <param name="OldStart"></param>
        /// <param name="NewStart"></param>
        void SynchronizeOutputStartData(string OldStart, string NewStart);
        void LoadData(long StartValue);//used in Outbound rules structure loading from DB
    }
}
