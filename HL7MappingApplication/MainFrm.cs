/*
 * Edits a mapping between message structures (HL7, or DICOM after a source switch) and database
 * tables. The rules, direction and event type live in the static AppInfo and MessageHandling
 * state, which every pane reads. Start-up runs in a fixed order: the constructor records the start
 * file and evaluation text, Load opens the configuration, LoadMainForm connects to the database,
 * wires the panes and loads a mapping, and LoadGUI restores the window layout. Rule changes that
 * reach the form come through AddRule, AddConstantRule, DeleteRule, DeleteAllRulesByTable or
 * UpdateRule, which update MessageHandling, the rules list, the active structure view and the DB
 * pane in turn. Direction, event-type and source switches and closing first confirm or save
 * unsaved work; closing also stores the last file, direction and event type in the configuration
 * and the layout in a file in the user's Personal folder.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Configuration;
using System.Collections.Generic;
using DAL;
using HL7MAPPING;
using HL7MappingApplication.Components;
using HL7MappingApplication.BL;
using CommonControls;
using RZ.LicenseLib;

namespace HL7MappingApplication
{
	/// <summary>
	/// Main window. It hosts two message structure views with one visible at a time, the DB
	/// structure and the rules list, and links them through the handlers passed in LoadMainForm.
	/// </summary>
	public class MainFrm : System.Windows.Forms.Form
	{
		#region Base components

		/// <summary>
		/// Mapping file to open at start-up; an empty string means none was given. LoadMainForm
		/// lets a non-empty value override the last saved path.
		/// </summary>
		private string _LoadInitFile;
		/// <summary>
		/// Whichever of messageStructure or fromMessageStructure is visible. It is assigned only in
		/// SetStructureViewType, and every rule, selection and structure call made by this form
		/// goes through it.
		/// </summary>
		private IStructureView _CurrentStructureView;
		/// <summary>
		/// Evaluation text given by the caller. MainFrm_Load uses it to set the Register item and
		/// the expiration label.
		/// </summary>
		private string _EvalMessage;
				
		#endregion

		/// <summary>
		/// Designer container. It owns the tooltip and is disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Structure-only view, shown for outbound mapping and for DICOM.
		/// </summary>
		private HL7MappingApplication.Components.MessageStructure messageStructure;
		/// <summary>
		/// Its width anchors the direction arrow and label placed by DisplayCurrentDirection.
		/// </summary>
		private CommonControls.HL7MainMenu mnuMain;
		private System.Windows.Forms.ToolStripMenuItem configurationToolStripMenuItem;
		/// <summary>
		/// Horizontal split: the top panel holds spSecondLevel, and the bottom panel holds the
		/// rules list. Its distance is saved and restored as the sixth layout line.
		/// </summary>
		private System.Windows.Forms.SplitContainer spFirstlevel;
		/// <summary>
		/// Vertical split inside the top panel: the structure views are on the left and the DB pane
		/// on the right. Its distance is the seventh layout line.
		/// </summary>
		private System.Windows.Forms.SplitContainer spSecondLevel;		
		private System.Windows.Forms.ToolTip ttMain;
		/// <summary>
		/// Rules list; AllIsValid on it gates saving, testing and direction switches.
		/// </summary>
		private HL7MappingApplication.Components.MessageRulesList messageRulesList;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem loadToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem mappingToolStripMenuItem;
		/// <summary>
		/// DB pane. It gets a table for each rule's table and draws connections that are
		/// repositioned when either splitter moves.
		/// </summary>
		private HL7MappingApplication.Components.DBStructure DBStructure;
		/// <summary>
		/// Picks the message file for an inbound test.
		/// </summary>
		private System.Windows.Forms.OpenFileDialog ofd;
		private System.Windows.Forms.ToolStripMenuItem changeDirectionToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem testToolStripMenuItem;
		/// <summary>
		/// Picks the mapping file for LoadFile.
		/// </summary>
		private System.Windows.Forms.OpenFileDialog openXMLDialog;
		/// <summary>
		/// Picks the target file for SaveAsExecute.
		/// </summary>
		private System.Windows.Forms.SaveFileDialog saveXMLDialog;
		private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem createTriggerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteTriggerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem aboutHL7ToolStripMenuItem;		
		private System.Windows.Forms.ToolStripMenuItem registerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem switchSourceStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        /// <summary>
        /// Message and structure view, shown for inbound HL7 mapping; it receives the most handlers
        /// in LoadMainForm.
        /// </summary>
        private MessageView fromMessageStructure;
        /// <summary>
        /// Direction arrow image, swapped between inbound and outbound pictures.
        /// </summary>
        private System.Windows.Forms.PictureBox pbInbound;
        /// <summary>
        /// Direction text next to the arrow; its alignment and position change with the direction.
        /// </summary>
        private System.Windows.Forms.Label lblInbound;
        private System.Windows.Forms.Panel pnlLeft;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Shows the evaluation text; it is cleared once a licence check passes.
        /// </summary>
        private System.Windows.Forms.Label lblExpirationDays;

        // Old positions of splitters - to use with switching between mapping source (HL7 and Dicom) and mapping direction
        private int fromMessageStructureSpitterPosition = -1;
        /// <summary>
        /// -1 means no position is known yet; SetStructureViewType and LoadGUI fill it.
        /// </summary>
        private int fromMessageStructureSecondSpitterPosition = -1;

        /// <summary>
        /// -1 means unknown, so SetStructureViewType neither captures nor reapplies the
        /// messageStructure positions until LoadGUI or a capture sets it.
        /// </summary>
        private int messageStructureSpitterPosition = -1;
        /// <summary>
        /// Second splitter position for messageStructure, written as the eleventh layout line.
        /// </summary>
        private int messageStructureSecondSpitterPosition = 1;
        private System.Windows.Forms.ToolStripMenuItem saveMyConfigurationToolStripMenuItem;
        private System.Windows.Forms.FolderBrowserDialog fbd;

        /// <summary>
        /// Path of the message file last read by OpenMessageFile. BeforeLoadEventType consumes it
        /// and resets it to empty.
        /// </summary>
        private string NewOpenedFile = "";
        // The program's folder with its separator, where the definitions are
        private static readonly string AppFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
        private System.Windows.Forms.ToolStripMenuItem userManualToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem supportPortalToolStripMenuItem;
        /// <summary>
        /// Target for the configuration archive written by the save-configuration item.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog sfdZip;
        private System.Windows.Forms.ToolStripMenuItem restoreMyConfigurationToolStripMenuItem;
        /// <summary>
        /// Source archive for the restore-configuration item.
        /// </summary>
        private System.Windows.Forms.OpenFileDialog ofdZip;

        #region Initialization And Closing

		/// <summary>
		/// Double buffering and painting only in WM_PAINT are set before the controls are built, to
		/// reduce flicker.
		/// </summary>
		public MainFrm(string EvalMessage)
		{
            // Styles are set before InitializeComponent creates the child controls.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

			// Required for Windows Form Designer support
			InitializeComponent();

			// An empty string makes LoadMainForm fall back to the last saved or kept path.
			_LoadInitFile = "";
            _EvalMessage = EvalMessage;
        }

		/// <summary>
		/// InitMappingPath is loaded at start-up in place of the last saved file.
		/// </summary>
		public MainFrm(string InitMappingPath, string EvalMessage)
		{
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

			// Required for Windows Form Designer support
			InitializeComponent();

			// LoadMainForm gives a non-empty path precedence over LastXMLPath.
			_LoadInitFile = InitMappingPath;
            _EvalMessage = EvalMessage;
        }

        /// <summary>
        /// Runs once when the form first shows, after the constructor. The order is licence and
        /// configuration, then LoadMainForm, then the layout.
        /// </summary>
        private void MainFrm_Load(object sender, System.EventArgs e)
        {
            try
            {
                // An exception from the licence check or the configuration lines below lands in
                // the catch. The configuration is then not opened here, but the view setup after
                // the try still runs.
                if (Program._license.Check())
                {
                    registerToolStripMenuItem.Visible = false;
                }
                // The final visibility of the Register item is decided here by _EvalMessage: empty
                // hides it, any other text shows it.
                if (_EvalMessage == "")
                {
                    registerToolStripMenuItem.Visible = false;
                }
                else
                {
                    registerToolStripMenuItem.Visible = true;
                }
                // "NotRelevant" means there is nothing to show. Any other text, including an empty
                // string, goes into the expiration label.
                if (_EvalMessage != "NotRelevant")
                {
                    lblExpirationDays.Text = _EvalMessage;
                }

                // ConfPath becomes the executable's directory with its trailing backslash, e.g.
                // "C:\App\Mapper.exe" gives "C:\App\". The configuration is then opened for
                // ObtaTorMapper.exe in that directory.
                AppInfo.ConfPath = Environment.GetCommandLineArgs()[0];
                // With no backslash in the path, LastIndexOf returns -1 and Remove(0) leaves an
                // empty ConfPath, so Combine yields the executable name alone.
                AppInfo.ConfPath = AppInfo.ConfPath.Remove(AppInfo.ConfPath.LastIndexOf(@"\") + 1);
                // OpenExeConfiguration loads the settings file that belongs to that executable.
                // Its AppSettings provide InsertNULLs, LastDirection, LastXMLPath and LastType,
                // and its connection strings provide HL7ConnectionString.
                AppInfo.config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.IO.Path.Combine(AppInfo.ConfPath, "ObtaTorMapper.exe"));
            }
            catch (Exception ex)
            {
                // The error is reported and loading continues, so the form still opens.
                AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
            }
            // The inbound view is put in source mode before LoadMainForm initializes it for
            // mapping.
            fromMessageStructure.SetViewMode(MessageViewType.Mapper);
            // Start-up mode: connection failures open the configuration form instead of only
            // disabling the controls. The returned path is not needed here.
            LoadMainForm(true);
            // Rule rows are sized once loading has filled the list.
            messageRulesList.ResizeAll(messageRulesList.Width);

            // Both views fill the same panel and overlap; only their Visible flags decide which
            // one is seen.
            this.messageStructure.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fromMessageStructure.Dock = System.Windows.Forms.DockStyle.Fill;
            // The layout is restored last, so saved splitter positions land on the view chosen by
            // LoadMainForm.
            this.LoadGUI();
        }

        /// <summary>
        /// Forwards to whichever structure view is active.
        /// </summary>
        public void RedrawEventList()
        {
            _CurrentStructureView.RedrawEventList();
        }

        /// <summary>
        /// Covers the menu items and panes that need a working database. Configuration, Help and
        /// the source switch are not affected.
        /// </summary>
        public void SetAllControlsEnabledState(bool Enable)
        {
            // Test, Open, New, Save, Save As and Change Direction all depend on a database
            // connection, so they follow the flag together.
            testToolStripMenuItem.Enabled = Enable;
            loadToolStripMenuItem.Enabled = Enable;
            newToolStripMenuItem.Enabled = Enable;
            saveToolStripMenuItem.Enabled = Enable;
            saveAsToolStripMenuItem.Enabled = Enable;
            changeDirectionToolStripMenuItem.Enabled = Enable;

            // The four panes follow the same flag as the menu items.
            this.messageStructure.Enabled = Enable;
            this.fromMessageStructure.Enabled = Enable;
            this.DBStructure.Enabled = Enable;
            this.messageRulesList.Enabled = Enable;
        }

		/// <summary>
		/// Builds the form state from configuration. CheckConf is true at start-up: a failed
		/// connection opens the configuration form, and the last file, direction and event type are
		/// restored when UseLastSaved is set. With CheckConf false, after a configuration change,
		/// failures disable the editing controls instead. The open mapping path is then kept and
		/// returned, because InitAppInfo and the new HL7Rules below replace AppInfo.CurrentRules.
		/// Errors in the final loading stage are caught and not shown.
		/// </summary>
		private string LoadMainForm(bool CheckConf)
		{
            // Empty on start-up; after a configuration change it holds the open mapping's path,
            // which is returned at the end.
            string XMLPath = "";
            // Read before AppInfo.CurrentRules is replaced below.
            if (!CheckConf)
                XMLPath = AppInfo.CurrentRules.PathToXMLs;

            // Failures in InitAppInfo or MessageViewInit reach the outer catch; connection
            // failures are handled by the inner one.
            try
            {
                // Reads the message definitions from the program folder before any view is
                // initialized with them.
                AppInfo.InitAppInfo(AppFolder);
                
                bool insNulls = false;
                // A missing InsertNULLs key throws on .Value and counts as false. Only the exact
                // text "true" turns it on.
                try { insNulls = AppInfo.config.AppSettings.Settings["InsertNULLs"].Value == "true"; }
                catch { }
                // The message view is initialized before the database is tried, so it works even
                // when the connection fails.
                this.fromMessageStructure.MessageViewInit(MessageHandling.PathToFlavor, AppInfo.MsgVersion, MessageHandling.SegmentSeparator, insNulls, MessageHandling.IsUTF8);

                try
                {
                    // Both the service and the new rules object are set up before CheckConnection
                    // fills DBName by reference.
                    DBService.LoadCurrentDBService(AppInfo.connStr, AppInfo.provName, true);
                    AppInfo.CurrentRules = new HL7Rules(AppInfo.connStr);
                    string DBName = "";
                    DBService.CheckConnection(AppInfo.connStr, AppInfo.provName, ref DBName);
                    // A connection string that yields no catalog name is handled like a failed
                    // connection.
                    if (DBName == "")
                        throw new Exception("Empty initial catalog");                    
                }
                catch (Exception ex)
                {
                    
                    // At start-up the user is sent to the configuration form; after a
                    // configuration change the editing controls are disabled instead.
                    if (CheckConf)
                    {
                        AppInfo.ShowMessageForm(ex.Message + Properties.Resources.ConnStringDefineWarning, "Warning", MessageMode.Warning, false, false);
                        // At start-up the saved direction is applied before the configuration form
                        // opens.
                        AppInfo.CurrentDirection = (RulesDirection)Convert.ToInt32(AppInfo.config.AppSettings.Settings["LastDirection"].Value);
                        // SetCofiguration(true) may reconnect and replace AppInfo.CurrentRules
                        // before the rest of this method runs.
                        SetCofiguration(true);
                    }
                    else
                    {
                        AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
                        SetAllControlsEnabledState(false);
                    }
                }            
            }
            catch (Exception ex)
            {
                // Reached when definitions or the message view fail. It follows the same split
                // between start-up and a later configuration change.
                if (CheckConf)
                {
                    AppInfo.ShowMessageForm("Error: " + ex.Message + Properties.Resources.CheckConfigurationAlert, "Error", MessageMode.Error, false, false);
                    SetCofiguration(true);
                }
                else
                {
                    AppInfo.ShowMessageForm("Error: " + ex.Message, "Error", MessageMode.Error, false, false);
                    SetAllControlsEnabledState(false);                          
                }
            }

            // Inbound is the default. The saved direction replaces it only when last-saved state
            // is restored or the configuration has just changed.
            AppInfo.CurrentDirection = RulesDirection.Inbound;

            // The direction was just reset to Inbound, so both trigger items are hidden here;
            // DisplayCurrentDirection sets them again later.
            this.createTriggerToolStripMenuItem.Visible = AppInfo.CurrentDirection == RulesDirection.Outbound;
            this.deleteTriggerToolStripMenuItem.Visible = this.createTriggerToolStripMenuItem.Visible;

            // Stays empty unless last-saved state is restored, a configuration change kept a path,
            // or a start file was given.
            string FileToLoad = "";
            if ((AppInfo.UseLastSaved) || (!CheckConf))
            {
                try
                {
                    // The stored integer is cast back to RulesDirection, matching
                    // SaveLastSettings, which writes the enum's integer value. A missing or
                    // non-numeric value leaves the direction as Inbound.
                    AppInfo.CurrentDirection = (RulesDirection)Convert.ToInt32(AppInfo.config.AppSettings.Settings["LastDirection"].Value);
                }
                catch (Exception)
                {
                }

                // On start-up the stored path is used; after a configuration change, the path read
                // at the top of the method is used.
                if (AppInfo.config.AppSettings.Settings["LastXMLPath"].Value != null)
                    if (CheckConf)
                        FileToLoad = AppInfo.config.AppSettings.Settings["LastXMLPath"].Value;
                    else
                        FileToLoad = XMLPath;
                try
                {
                    // The stored event type is restored whether or not the mapping file loads.
                    // SetCurrentTypes runs only in HL7 mode.
                    if (AppInfo.config.AppSettings.Settings["LastType"].Value != null)
                    {
                        AppInfo.CurrentEventType = AppInfo.config.AppSettings.Settings["LastType"].Value;
                        if (MessageHandling.CurrentSource == StructureSource.HL7)
                        {
                            AppInfo.SetCurrentTypes();
                        }
                    }
                }
                catch
                {
                }
            }

            // A mapping path passed to the constructor takes precedence over the last saved one.
            if (_LoadInitFile != "")
                FileToLoad = _LoadInitFile;

		    try
            {
                // The item text is the direction's enum name followed by " test".
                this.testToolStripMenuItem.Text = AppInfo.CurrentDirection.ToString() + " test";

                // The structure-only view gets just the load and clear handlers.
                messageStructure.MessageStructureInit(this, 
                    new LoadRulesForEventTypeHandler(this.LoadRulesForEventType), 
                    new ClearRulesHandler(this.ClearRules),
                    false);

                // The DB pane reports adds, selections and deletions back through these handlers.
                DBStructure.DBStructureInit(this,
                    new AddRuleHandler(this.AddRule),
                    new SelectRulesInTheListHandler(this.SelectRulesInTheList),
                    new DeleteAllRulesByTableHandler(this.DeleteAllRulesByTable),
                    new DeleteRuleHandler(this.DeleteRule),
                    false);

                // CheckConf is passed on so the rules list knows whether this is start-up.
                messageRulesList.Init(this,
                    CheckConf,
                    new SelectRulesInTheListHandler(this.SelectRulesInTheList),
                    new DeleteRuleHandler(this.DeleteRule),
                    new UpdateRuleHandler(this.UpdateRule));

                // The inbound view gets the full set of handlers, including event-type changes,
                // message file opening and inbound tests run from an opened message.
                fromMessageStructure.InitForMapping(new LoadRulesForEventTypeHandler(this.LoadRulesForEventType),
                    new ClearRulesHandler(this.ClearRules),
                    new SelectRulesInTheListHandler(this.SelectRulesInTheList),
                    new BeforeSelectEventTypeHandler(this.BeforeLoadEventType),
                    new SetEditedSavedValuesHandler(this.SetEditedSavedValues),                    
                    new SwitchToOutboundResponseHandler(this.SwitchToOutboundResponse),
                    new SelectEventTypeHandler(this.LoadEventTypeRules),
                    new OnOpenMessageFileHandler(this.OpenMessageFile),
                    new ExecuteInboundTestHandler(this.ExecuteInboundTestFromOpenedMessage),
                    AppInfo.eveTypesParser.MsgNames);
                
                // The view is chosen before LoadFile, because LoadFile loads the structure into
                // _CurrentStructureView.
                if (AppInfo.CurrentDirection == RulesDirection.Outbound)		
                    SetStructureViewType(StructureViewType.StructureOnlyView);
                else
                    SetStructureViewType(StructureViewType.MessageAndStructureView);

                // With an empty path, LoadFile still clears the rules and rebuilds the structure
                // view.
                LoadFile(FileToLoad, false);
                // If the file has no rules for the restored direction but has some for the other
                // one, the direction follows the file.
                if (FileToLoad != String.Empty)
                    SetCurrentDirectionByRuleExistenceInTheFile();
                // Runs after the direction may have been changed to match the file, so the arrow,
                // label and menu texts show the final direction.
                DisplayCurrentDirection();

                bool fromSourceSwitch = false;
                // The view returns the event type it actually loaded, which becomes current. The
                // source-switch flag is not used here.
                AppInfo.CurrentEventType = _CurrentStructureView.LoadFirstRuleFromFile(AppInfo.CurrentRules, AppInfo.CurrentEventType, AppInfo.CurrentDirection, MessageHandling.CurrentSource, out fromSourceSwitch);
                // The interactive layout applies only to outbound mapping with InteractiveOutbound
                // set.
                DBStructure.SetLayout(AppInfo.CurrentDirection == RulesDirection.Outbound && AppInfo.InteractiveOutbound);
            }
		    catch (Exception ex)
		    {
		        // The message is only stored in a local, so the form opens with whatever state was
		        // reached.
		        string msg = ex.Message;
		    }
            // The caller, SetCofiguration, passes this path on to ResetUpperValuesFromTemp.
            return XMLPath;
		}

        /// <summary>
        /// A read error is shown, and the view keeps the rules it had.
        /// </summary>
        private void LoadEventTypeRules(string EvType)
        {
            // Handler given to fromMessageStructure for a change of event type. The type is stored
            // before the rules are read, because the read uses AppInfo.CurrentEventType.
            AppInfo.CurrentEventType = EvType;
            if (MessageHandling.CurrentSource == StructureSource.HL7)
            {
                AppInfo.SetCurrentTypes();
            }
            try
            {
                // Reads the rules for the current direction and type from the mapping XML that is
                // already loaded.
                AppInfo.CurrentRules.ReadRulesFromLoadedXML(AppInfo.CurrentDirection, AppInfo.CurrentEventType);
            }
            catch (Exception ex)
            {
                MessageForm mf = new MessageForm("Error on reading rules from XML", ex.Message, MessageMode.Error, false, false);
                mf.ShowDialog();
                // Returning here skips LoadCurrentRules, so the inbound view keeps its previous
                // rules.
                return;
            }
            // Only the inbound view is refreshed, since this handler belongs to it.
            fromMessageStructure.LoadCurrentRules(AppInfo.CurrentRules);
        }

        /// <summary>
        /// Flips the direction only when the current direction has no event type in the loaded XML
        /// and the other direction has at least one. When both are empty, nothing changes.
        /// </summary>
        private void SetCurrentDirectionByRuleExistenceInTheFile()
        {
            if (AppInfo.CurrentRules.FindFirstEventTypeInLoadedXML(AppInfo.CurrentDirection) == String.Empty)
            {
                // Picks the other direction. For example, an outbound mapping whose file has
                // inbound rules only is switched to Inbound.
                RulesDirection newDir = (AppInfo.CurrentDirection != RulesDirection.Inbound) ? RulesDirection.Inbound : RulesDirection.Outbound;
                if (AppInfo.CurrentRules.FindFirstEventTypeInLoadedXML(newDir) != String.Empty)
                    AppInfo.CurrentDirection = newDir;
            }
        }

        /// <summary>
        /// Places the direction arrow and label against the right side of the menu. With a menu
        /// 1012 wide, outbound puts the arrow at 912 and the label at 912 + 24 = 936. Inbound puts
        /// the label at 912 and the arrow at 912 + 62 = 974.
        /// </summary>
        private void DisplayCurrentDirection()
        {
            if (AppInfo.CurrentDirection == RulesDirection.Outbound)
            {
                // The menu text names the direction the switch would lead to, not the current one.
                this.changeDirectionToolStripMenuItem.Text = @"Switch to Inbound mapping";
                this.createTriggerToolStripMenuItem.Visible = true;
                this.deleteTriggerToolStripMenuItem.Visible = true;
                lblInbound.Text = "Outbound";
                lblInbound.TextAlign = ContentAlignment.MiddleLeft;
                pbInbound.Image = HL7MappingApplication.Properties.Resources.OutboundArrow;
                // Outbound puts the arrow first and the left-aligned label after it.
                pbInbound.Left = this.mnuMain.Width - 100;
                lblInbound.Left = pbInbound.Left + pbInbound.Width;
            }
            else
            {
                this.changeDirectionToolStripMenuItem.Text = @"Switch to Outbound mapping";
                this.createTriggerToolStripMenuItem.Visible = false;
                this.deleteTriggerToolStripMenuItem.Visible = false;
                lblInbound.Text = "Inbound";
                pbInbound.Image = HL7MappingApplication.Properties.Resources.InboundArrow;
                lblInbound.TextAlign = ContentAlignment.MiddleRight;
                // Inbound puts the right-aligned label first and the arrow after it, mirroring the
                // outbound order.
                lblInbound.Left = this.mnuMain.Width - 100;
                pbInbound.Left = lblInbound.Left + lblInbound.Width;
            }
            // Keeps the Test item text in step with the direction set above.
            this.testToolStripMenuItem.Text = AppInfo.CurrentDirection.ToString() + " test";
        }

        #endregion

        /// <summary>
        /// Adds one rule to the panes. AddToList also registers it with MessageHandling, and
        /// ReloadList adds a row to the rules list. Returns false when the structure view has no
        /// node for the rule or the DB structure rejects it. In that case the row, if one was
        /// added, is coloured and flagged with which side failed. Constant rules, marked by the
        /// table name "**CONSTANT**", have no table and skip the DB structure.
        /// </summary>
        public bool AddRule(MsgRule rule, bool ReloadList, bool AddToList, bool SelectAdded, bool RebuildOutputMessage = false)
        {
            bool result = true;
            bool MsgOK = true;
            OneRulePresentation newRule = null;
            // AddToList is false when the rule already sits in AppInfo.CurrentRules, as in
            // LoadRulesForEventType.
            if (AddToList)
                MessageHandling.AddRule(rule);
            // The row is kept so it can be coloured if validation fails below.
            if (ReloadList)
                newRule = messageRulesList.AddRule(rule, SelectAdded);
            // The view returns null when it has no node for the rule; that is what marks the
            // message side as invalid.
            MessageNodeInfo nodeInfo = _CurrentStructureView.AddRule(rule, RebuildOutputMessage);
            if (nodeInfo == null)
            {
                MsgOK = false;
            }
            else
            {
                // Only non-constant rules are checked against the DB pane, using the node
                // information the view returned.
                if (rule.TableName != "**CONSTANT**")
                    if (!this.DBStructure.AddRule(nodeInfo))
                        result = false;
            }
            if (!MsgOK || !result)
            {
                // Without a list row, as when ReloadList is false, the failure shows only in the
                // return value.
                if (newRule != null)
                {
                    newRule.SetTextBoxesColor(Color.LightCoral);
                    // DBValid and MsgValid are stored separately so the row can tell which side
                    // failed.
                    newRule.DBValid = result;
                    newRule.MsgValid = MsgOK;
                }
            }
            // Selecting the added rule counts as an edit and marks the title.
            if (SelectAdded)
                SetEditedSavedValues(true);
            // True only when both the message side and the DB side accepted the rule.
            return (MsgOK && result);
        }

        /// <summary>
        /// Constant rules go straight into the panes without the validity checks of AddRule.
        /// </summary>
        public void AddConstantRule(MsgRule rule)
        {
            // Same order as AddRule: MessageHandling, then the list with the row selected, then
            // the view with its output rebuilt.
            MessageHandling.AddRule(rule);
            messageRulesList.AddRule(rule, true);
            _CurrentStructureView.AddRule(rule, true);
            // Adding a constant always marks the mapping as edited.
            SetEditedSavedValues(true);
        }

        /// <summary>
        /// Resets the event type, the rules and the edit flag, and empties every pane. Callers that
        /// need the event type afterwards must keep it and restore it.
        /// </summary>
        public void ClearRules()
		{
            // Cleared first so no pane reloads rules for the old type while being emptied.
            AppInfo.CurrentEventType = "";
			// CurrentRules can be null before a database connection has created it.
			if (AppInfo.CurrentRules != null)
				AppInfo.CurrentRules.ResetRules();
			
			// Only the Edited flag is reset here; Saved is left unchanged.
			AppInfo.Edited = false;
			this.DBStructure.ResetDbStructure();

			// The argument passed here is true, while LoadRulesForEventType clears the list with
			// false.
			messageRulesList.ClearRules(true);
            messageStructure.Reset();
            // Reset(false) is the same call OpenMessageFile uses before reading a new message.
            fromMessageStructure.Reset(false);
        }

        /// <summary>
        /// Removes the rule from MessageHandling, the list (when ReloadList is set), the structure
        /// view and the DB structure, then checks again whether testing can be enabled.
        /// </summary>
        public void DeleteRule(MsgRule rule, bool ReloadList, bool RebuildOutputMessage = false)
        {
            // Removed from MessageHandling first, then from each pane in turn.
            MessageHandling.DeleteRule(rule);
            if (ReloadList)
                this.messageRulesList.DeleteRule(rule);
            // RebuildOutputMessage is passed on to the view; UpdateRule uses the default false, so
            // only the add that follows rebuilds the output.
            _CurrentStructureView.DeleteRule(rule, RebuildOutputMessage);
            this.DBStructure.DeleteRule(rule);
            SetEditedSavedValues(true);
            // Deleting an invalid rule can leave all remaining rules valid, which re-enables Test.
            CheckTestMenu();
        }

        /// <summary>
        /// MessageHandling.DeleteAllRulesByTable runs last, after the structure view has been given
        /// AppInfo.CurrentRules.Rules.
        /// </summary>
        public void DeleteAllRulesByTable(MsgRule rule)
        {
            // The list, view and DB pane are updated before MessageHandling drops the table's
            // rules.
            this.messageRulesList.DeleteAllRulesByTable(rule);
            // The view receives the current rules list so it can redraw what remains.
            _CurrentStructureView.DeleteAllRulesByTable(rule, AppInfo.CurrentRules.Rules);
            this.DBStructure.DeleteRule(rule);
            MessageHandling.DeleteAllRulesByTable(rule);
            SetEditedSavedValues(true);
            CheckTestMenu();
        }

        /// <summary>
        /// Only HL7 outbound output is rebuilt. The flag is true when the deleted table was the
        /// start table.
        /// </summary>
        public void UpdateOutputAfterAddDeleteTable(string TableName, bool Deleted)
        {
            // Both checks must pass; DICOM or inbound mapping leaves the output untouched.
            if (MessageHandling.CurrentSource == StructureSource.HL7)
                if (AppInfo.CurrentDirection == RulesDirection.Outbound)
                    messageStructure.ReloadOutput(Deleted && AppInfo.CurrentRules.StartTable == TableName);
        }

        /// <summary>
        /// An update is a delete followed by an add. The add rebuilds the output message, and its
        /// validity is the result.
        /// </summary>
        public bool UpdateRule(MsgRule OldRule, MsgRule NewRule, bool ReloadList)
        {
            // The old rule goes with its list row (when ReloadList is set) before the new rule is
            // added.
            DeleteRule(OldRule, ReloadList);
            SetEditedSavedValues(true);
            // AddToList is true so the new rule is registered with MessageHandling, and
            // SelectAdded is false so the new row is not selected.
            return AddRule(NewRule, ReloadList, true, false, true);
        }

       
        /// <summary>
        /// Forwards a change of outbound start data to the active view.
        /// </summary>
        public void SynchronizeOutputStartData(string OldStart, string NewStart)
        {
            // Only the active structure view is told; the hidden one is not updated here.
            _CurrentStructureView.SynchronizeOutputStartData(OldStart, NewStart);
        }

        /// <summary>
        /// While there are unsaved edits, the title keeps a single trailing asterisk. The
        /// last-character check needs a non-empty title; the shown code always sets one that starts
        /// with the application name.
        /// </summary>
        public void SetEditedSavedValues(bool AddAsterisk)
        {
            if (AddAsterisk)
            {
                // Edited and Saved are always set together, in opposite states.
                AppInfo.Edited = true;
                AppInfo.Saved = false;
                // For example, a title "Mapping - a.xml" becomes "Mapping - a.xml*", and a second
                // call leaves it unchanged.
                if (this.Text.Substring(this.Text.Length - 1) != "*")
                    this.Text = this.Text + "*";
            }
            else
            {
                AppInfo.Edited = false;
                AppInfo.Saved = true;
                // Replace removes every asterisk from the title, not just the trailing one.
                this.Text = this.Text.Replace("*", "");
            }
        }

        /// <summary>
        /// Routes a selection to the panes other than its source. Message structure selections
        /// reach the structure view only in inbound direction.
        /// </summary>
        public void SelectRulesInTheList(MsgRule rule, SelectionSource ByWhat)
        {
            // For example, a selection from the DB pane reaches the list and the structure view,
            // but a DBRight selection reaches only the structure view.
            if (ByWhat == SelectionSource.Rules || ByWhat == SelectionSource.Structure || ByWhat == SelectionSource.DB)
                messageRulesList.SelectRulesInTheList(rule, ByWhat);

            // Only a selection from the rules list is shown in the DB pane.
            if (ByWhat == SelectionSource.Rules)
                DBStructure.SelectRulesInTheList(rule);

            // In outbound direction, structure selections do not go back to the structure view.
            if ((ByWhat == SelectionSource.Structure && AppInfo.CurrentDirection == RulesDirection.Inbound) ||
                ByWhat == SelectionSource.DBRight || ByWhat == SelectionSource.DB)
                _CurrentStructureView.SelectRulesInTheList(rule);
        }

        /// <summary>
        /// Runs before another event type is shown. The current type's rules are written into the
        /// loaded XML and, if unsaved, to disk. Then the new type's rules are read, the message
        /// file recorded by OpenMessageFile becomes the active one, and the result is written back.
        /// For the new type, the disk write happens only when it has rules and its name does not
        /// contain "ACK".
        /// </summary>
        public void BeforeLoadEventType(string NewType)
        {
            // An empty current type means nothing is on screen that needs saving.
            if (AppInfo.CurrentEventType != "")
            {
                // Lets MessageHandling bring the event type up to date before the rules are
                // written.
                MessageHandling.UpdateEventTypeIfNeed();
                // The rules go into the in-memory XML first; the disk write follows only when
                // there are unsaved changes.
                AppInfo.CurrentRules.SaveRulesToLoadedXML(AppInfo.CurrentDirection, AppInfo.CurrentEventType, true);
                if (!AppInfo.Saved)
                {
                    try
                    {                        
                        AppInfo.CurrentRules.SaveToFile();
                        SetEditedSavedValues(false);
                    }
                    catch (Exception ex)
                    {
                        // Answering Yes opens Save As; any other answer goes on without saving.
                        if (AppInfo.ShowMessageForm(ex.Message + "\r\nDo you want to save mapping as new file?", "Error", MessageMode.Error, true, false) == System.Windows.Forms.DialogResult.Yes)
                            SaveAsExecute();
                    }
                }
            }
            // A blank new type, or the type already shown, skips the loading half.
            if (NewType != "" && AppInfo.CurrentEventType != NewType)
            {
                if (AppInfo.CurrentEventType != NewType)
                {
                    AppInfo.CurrentEventType = NewType;
                    // The type is set before the read, which uses AppInfo.CurrentEventType.
                    AppInfo.CurrentRules.ReadRulesFromLoadedXML(AppInfo.CurrentDirection, AppInfo.CurrentEventType);
                    bool dropIfEmpty = true;
                    // NewOpenedFile is consumed here and reset, so it is attached to one event
                    // type only.
                    if (NewOpenedFile != "")
                    {
                        bool exists = false;
                        // Exactly one entry becomes active when the path is already listed; every
                        // other entry is marked inactive.
                        foreach (OpenedMessageFile file in AppInfo.CurrentRules.OpenedFiles)
                        {
                            if (file.PathToFile == NewOpenedFile)
                            {
                                file.IsActive = true;
                                exists = true;
                            }
                            else
                                file.IsActive = false;
                        }
                        if (!exists)
                        {
                            // A new file entry is added as the active one.
                            AppInfo.CurrentRules.OpenedFiles.Add(new OpenedMessageFile(NewOpenedFile, true));
                            // dropIfEmpty is false only when the path has just been added to the
                            // opened files.
                            dropIfEmpty = false;
                        }
                        NewOpenedFile = "";
                    }
                    // Writes the new type's rules, and any change to the opened files, back into
                    // the loaded XML.
                    AppInfo.CurrentRules.SaveRulesToLoadedXML(AppInfo.CurrentDirection, AppInfo.CurrentEventType, dropIfEmpty);
                    try
                    {
                        // For example, a type with three rules named "ADT_A01" is saved, while one
                        // with "ACK" in its name or with no rules is not.
                        if (AppInfo.CurrentRules.Rules.Count > 0 && !AppInfo.CurrentEventType.Contains("ACK"))
                            AppInfo.CurrentRules.SaveToFile();
                    }
                    catch (Exception ex)
                    {
                        if (AppInfo.ShowMessageForm(ex.Message + "\r\nDo you want to save mapping as new file?", "Error", MessageMode.Error, true, false) == System.Windows.Forms.DialogResult.Yes)
                            SaveAsExecute();
                    }
                }
            }
        }

        /// <summary>
        /// Passes an interactive start value to the DB pane.
        /// </summary>
        public void LoadDBValues(long StartValue)
        {
            DBStructure.LoadValues(StartValue);
        }

        public void ResetDBLayout()
        {
            // The layout follows InteractiveOutbound alone here, while the other calls also
            // require outbound direction.
            DBStructure.SetLayout(AppInfo.InteractiveOutbound);
            // Moves the DB tables back to their starting left positions.
            DBStructure.ResetLeftPositions();
        }

        /// <summary>
        /// The reader honours a byte order mark over the chosen encoding. NewOpenedFile is set
        /// before parsing, so BeforeLoadEventType attaches the file to the event type the message
        /// brings; a file that cannot be read is reported and not attached.
        /// </summary>
        public void OpenMessageFile(string newPath, bool isUTF8)
        {
            // The view is cleared before the read, so a failed read leaves it empty.
            fromMessageStructure.Reset(false);
            StreamReader sr = null;
            try
            {
                // The third argument turns on byte order mark detection, so a marked file is read
                // in its own encoding whatever isUTF8 says.
                sr = new StreamReader(newPath, isUTF8 ? Encoding.UTF8 : Encoding.Default, true);
                // Set before parsing so the path is recorded even if LoadMessage triggers an
                // event-type change.
                NewOpenedFile = newPath;
                // The parser receives MessageHandling.IsUTF8; the isUTF8 argument only chooses the
                // reader's encoding.
                fromMessageStructure.LoadMessage(sr.ReadToEnd(), MessageHandling.PathToFlavor, AppInfo.MsgVersion, MessageHandling.SegmentSeparator, MessageHandling.IsUTF8, true, false);
            }
            catch (Exception ex)
            {
                MessageForm mf = new MessageForm("Open file", ex.Message, MessageMode.Error, false, false);
                // Cleared before the dialog so the failed path is never attached to an event type.
                NewOpenedFile = "";
                mf.ShowDialog();
            }
            finally
            {                
                // The reader is null when the constructor failed, so it is closed only when it was
                // opened.
                if (sr != null)
                    sr.Close();
            }
        }

        private List<OpenedMessageFile> GetOpenedFilesByEventType(string EvType)
        {
            return null;
        }

        /// <summary>
        /// A null rules argument means the current event type's rules are read from the loaded XML;
        /// otherwise the given rules replace the current ones (after a configuration change the file's
        /// rules are loaded first, and the kept rules would stand twice). Each table is added to the
        /// DB structure once. Each rule is then added with AddToList false, since it is already in
        /// AppInfo.CurrentRules. Returns the rules set's opened message files.
        /// </summary>
        public List<OpenedMessageFile> LoadRulesForEventType(List<MsgRule> rules, bool FromSourceSwitch, bool RebuildOutputMessage = false)
		{
            // Null comes from the views' own loading path; a list comes from SetCofiguration with
            // the rules kept across the dialog.
            if (rules == null)
            {
                try
                {
                    AppInfo.CurrentRules.ReadRulesFromLoadedXML(AppInfo.CurrentDirection, AppInfo.CurrentEventType);
                }
                catch (Exception ex)
                {
                    // A failed read is reported, and the loop below works on whatever rules are
                    // left in AppInfo.CurrentRules.
                    MessageForm mf = new MessageForm("Selected DB is not compatible with the mapping rules", ex.Message, MessageMode.Error, false, false);
                    mf.ShowDialog();
                }
            }
            else
            {
                // The existing list is emptied and refilled in place rather than replaced.
                AppInfo.CurrentRules.Rules.Clear();
                AppInfo.CurrentRules.Rules.AddRange(rules);
            }
            // Updates the DB pane's check box before the tables are added.
            DBStructure.SetEnabledCheckBox();
		    bool DBIsOk = true;
		    bool MsgIsOk = true;
		    // The DB pane is hidden while tables and rules are added and shown again afterwards.
		    DBStructure.SetPaneVisibility(false);
		    string msg = "";
			// Rows are cleared but the rules themselves stay in AppInfo.CurrentRules for the loop
			// below.
			messageRulesList.ClearRules(false);
            // Outbound response details live in the rules list; inbound ones live in the structure
            // view.
            if (AppInfo.CurrentDirection == RulesDirection.Outbound)
                messageRulesList.SetResponseInfo();
            else
                _CurrentStructureView.SetResponseInfo(AppInfo.CurrentRules.Response);
			// A table used by several rules is added once, because TableExists sees it after the
			// first add.
			foreach (MsgRule rule in AppInfo.CurrentRules.Rules)
			{
			    if (rule.TableName != "**CONSTANT**")
                    if (!DBStructure.TableExists(rule.TableName))
                        if (!this.DBStructure.AddTableToContainer(rule.TableName))
                            DBIsOk = false;
				// Foreign key colours are refreshed after each possible table add, so links
				// between tables added so far are drawn.
				this.DBStructure.SetAllForeignKeysColor();
				// ReloadList is true so each rule gets a row, and SelectAdded is false so the
				// title is not marked as edited.
				if (!this.AddRule(rule, true, false, false, RebuildOutputMessage))
					MsgIsOk = false;
			}
			DBStructure.SetPaneVisibility(true);
			// Scrolls the DB pane to the tables just added.
			DBStructure.ScrollToNew();
            DBStructure.SetLayout(AppInfo.CurrentDirection == RulesDirection.Outbound && AppInfo.InteractiveOutbound);
			messageRulesList.LoadStartPoint();
            // After a source switch the row controls are rebuilt; otherwise they are only resized.
            if (FromSourceSwitch)
                messageRulesList.RestructureMessageControls();
            else
            {
                messageRulesList.ResizeAll(messageRulesList.Width);
            }
		    // A missing table together with a bad outbound start point gives the DB, start point
		    // and general rule messages, each on its own line.
		    if (!DBIsOk || !MsgIsOk || AppInfo.CurrentDirection == RulesDirection.Outbound && !AppInfo.CurrentRules.IsStartPointValid)
			{
                // When only the message side failed, msg starts with a line break, because the DB
                // text is absent.
                if (!DBIsOk)
                    msg = Properties.Resources.DBStructureNotValid;
		        if (!MsgIsOk)
		        {
                    if (AppInfo.CurrentDirection == RulesDirection.Outbound)
                        msg += "\r\n" + Properties.Resources.MsgStructureNotValid;
                    else
                        msg += "\r\n" + Properties.Resources.MsgStructureNotValidInbound;
		        }
                if (AppInfo.CurrentDirection == RulesDirection.Outbound && !AppInfo.CurrentRules.IsStartPointValid)
                    msg += "\r\n" + Properties.Resources.StartPointNotValid;
                // The general invalid-rules line is always last.
                msg += "\r\n" + Properties.Resources.RulesNotValid;
                AppInfo.ShowMessageForm(msg, "Error", MessageMode.Error, false, false);
			}
            // Test stays disabled until CheckTestMenu finds every rule valid.
            testToolStripMenuItem.Enabled = (DBIsOk && MsgIsOk);
            // The caller gets the opened message files stored with these rules.
            return AppInfo.CurrentRules.OpenedFiles;
		}

        /// <summary>
        /// Only ever enables the Test item. LoadRulesForEventType is where it gets disabled.
        /// </summary>
        public void CheckTestMenu()
        {
            // Enabling happens only through this check; a disabled item stays disabled while any
            // rule is invalid.
            if (!testToolStripMenuItem.Enabled)
            {
                if (messageRulesList.AllIsValid())
                    testToolStripMenuItem.Enabled = true;
            }
        }
		
        #region Menu Items Handling

        private void loadToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // If the dialog is cancelled, LoadFile returns early and the lines below still run on
            // the mapping already loaded.
            LoadFile("", true);
            // The direction may follow the newly loaded file before it is shown.
            SetCurrentDirectionByRuleExistenceInTheFile();
            DisplayCurrentDirection();
            bool fromSourceSwitch = false;
            // The view loads the file's first rule set and returns its event type, which becomes
            // current.
            AppInfo.CurrentEventType = _CurrentStructureView.LoadFirstRuleFromFile(AppInfo.CurrentRules, AppInfo.CurrentEventType, AppInfo.CurrentDirection, MessageHandling.CurrentSource, out fromSourceSwitch);
        }

        /// <summary>
        /// The result of SaveToXML is not needed by the menu.
        /// </summary>
        private void saveToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            SaveToXML();
        }
        /// <summary>
        /// Outbound mappings that have rules need a start table that the database still accepts.
        /// Inbound or empty mappings always pass.
        /// </summary>
        private bool CheckStartPoint()
        {
            // Only outbound mappings with at least one rule are checked.
            if (AppInfo.CurrentDirection == RulesDirection.Outbound)
                if (AppInfo.CurrentRules.Rules.Count > 0)
                {
                    // An empty start table means no start point was chosen; this is reported
                    // before validity is checked.
                    if (AppInfo.CurrentRules.StartTable == "")
                    {
                        AppInfo.ShowMessageForm(Properties.Resources.StartPointNotDefinedError, "Error", MessageMode.Error, false, false);
                        return false;
                    }
                    // IsStartPointValid is a stored flag on the rules, set on load or by
                    // ResetUpperValuesFromTemp.
                    if (!AppInfo.CurrentRules.IsStartPointValid)
                    {
                        AppInfo.ShowMessageForm(Properties.Resources.StartPointNotValid, "Error", MessageMode.Error, false, false);
                        return false;
                    }
                }
            return true;
        }

        /// <summary>
        /// Returns false only for invalid rules or a bad start point. Without a path yet, Save As
        /// takes over and true is returned.
        /// </summary>
        private bool SaveToXML()
        {            
            // Invalid rules stop the save before any path or start point check.
            if (!messageRulesList.AllIsValid())
            {
                AppInfo.ShowMessageForm(Properties.Resources.InvalidFileAlert, "Error", MessageMode.Error, false, false);
                return false;
            }
            if (AppInfo.CurrentRules.PathToXMLs == "")
            {
                // The Save As result is not checked, so true is returned even if that dialog is
                // cancelled.
                SaveAsExecute();
            }
            else
            {
                // The start point is checked only on this branch; SaveAsExecute runs the same
                // check itself.
                if (!CheckStartPoint())
                    return false;
                try
                {
                    // Edits in the text boxes are copied into the rules before the rules are
                    // written to the XML.
                    messageRulesList.UpdateRulesFromTextBoxes();
                    // The active view returns the response text as it is now, which replaces the
                    // stored one.
                    AppInfo.CurrentRules.Response = _CurrentStructureView.UpdateResponseInfo(AppInfo.CurrentRules.Response);
                    // The current rules are written into the in-memory XML before the file write
                    // below.
                    AppInfo.UpdateCurrentRulesInXML();
                    // Old triggers are handled before the file is written.
                    AppInfo.DeleteOldTriggers();
                    try
                    {
                        // On success the asterisk is removed and Saved becomes true.
                        AppInfo.CurrentRules.SaveToFile();
                        SetEditedSavedValues(false);
                    }
                    catch (Exception ex)
                    {
                        // A write failure offers Save As; the event lists are still rebuilt after
                        // either answer.
                        if (AppInfo.ShowMessageForm(ex.Message + "\r\nDo you want to save mapping as new file?", "Error", MessageMode.Error, true, false) == System.Windows.Forms.DialogResult.Yes)
                            SaveAsExecute();
                    }
                    // Event lists are rebuilt, so newly saved event types appear in both views.
                    AppInfo.CurrentRules.ReloadEvents();
                    messageStructure.UpdateEventTypesList(AppInfo.CurrentRules.Events);
                    fromMessageStructure.UpdateEventTypesList(AppInfo.CurrentRules.Events);
                }
                catch (Exception ex)
                {
                    // Failures in the steps before the file write are reported here, and the
                    // method still returns true.
                    AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
                }
            }
            return true;
        }
		
		private void exitToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// Close raises FormClosing, where unsaved work is offered for saving.
			this.Close();
		}

		/// <summary>
		/// Inbound tests run against a message file chosen by the user, while outbound tests open
		/// their own form. InsertNULLs is read again each time, so a configuration change applies
		/// without a restart.
		/// </summary>
		private void testToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// MessageHandling decides whether the rules can be tested at all; if not, nothing
			// opens.
			if (!MessageHandling.CheckBeforeTest())
				return;

		    try
		    {
                // The direction chooses the kind of test.
                if (AppInfo.CurrentDirection == RulesDirection.Inbound)
                {
                    // Cancelling the file dialog ends the test quietly.
                    if (ofd.ShowDialog() == DialogResult.OK)
                    {
                        bool insNulls = false;
                        try { insNulls = AppInfo.config.AppSettings.Settings["InsertNULLs"].Value == "true"; }
                        catch { }
                        // A success message is shown only when the test reports success; failures
                        // are handled inside the test or by the catch.
                        if (MessageHandling.TestInboundRules(ofd.FileName, insNulls))       
                            AppInfo.ShowMessageForm(Properties.Resources.TestSuccessAlert, "Inbound test", MessageMode.OK, false, false);
                    }
                }
                else
                {
                    // Outbound testing runs in its own modal form.
                    OutboundTestForm otf = new OutboundTestForm();
                    otf.ShowDialog();
                }
		    }
		    catch (Exception ex)
		    {
		        AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
		    }
		}

        /// <summary>
        /// Handler given to fromMessageStructure; the message text and InsertNULLs come from that
        /// view rather than a file and the configuration.
        /// </summary>
        private void ExecuteInboundTestFromOpenedMessage(string MessageText, bool InsertNULLs)
        {
            // Same precondition as the menu-driven test.
            if (!MessageHandling.CheckBeforeTest())
                return;

            try
            {
                // A true result shows the success message; an exception shows its text.
                if (MessageHandling.TestInboundRulesFromMessage(MessageText, InsertNULLs))
                    AppInfo.ShowMessageForm(Properties.Resources.TestSuccessAlert, "Inbound test", MessageMode.OK, false, false);
            }
            catch (Exception ex)
            {
                AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
            }
        }

        /// <summary>
        /// Direction switch from the menu; every check is in SwitchDirection.
        /// </summary>
        private void changeDirectionToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            SwitchDirection();
        }

        /// <summary>
        /// Remembers the interactive start value and event type, so outbound data can be reloaded
        /// when the switch lands on the same event type. In HL7 mode, each direction returns to its
        /// last event type (CurrentInbound or CurrentOutbound) when one is known.
        /// </summary>
        private void SwitchDirection()
        {
            // The switch stops here when the user answers Yes to the warning about problems.
            if (!BeforeDirectionSwitch())
                return;
            // The direction flips before any view is loaded.
            if (AppInfo.CurrentDirection == RulesDirection.Inbound)
            {
                AppInfo.CurrentDirection = RulesDirection.Outbound;
                // The outbound view starts with an empty response.
                messageStructure.SetResponseInfo("");
                SetStructureViewType(StructureViewType.StructureOnlyView);
            }
            else
            {
                AppInfo.CurrentDirection = RulesDirection.Inbound;
                SetStructureViewType(StructureViewType.MessageAndStructureView);
            }
            // Refreshes the arrow, label and menu texts for the new direction.
            DisplayCurrentDirection();
            // Remembered here, before the view reloads below, for the LoadData call at the end.
            long saveStart = AppInfo.CurrentInteractiveStartValue;
            string saveType = AppInfo.CurrentInteractiveEvType;
            if (MessageHandling.CurrentSource == StructureSource.HL7)
            {
                // Each direction returns to its remembered event type, unless none is known.
                if (AppInfo.CurrentDirection == RulesDirection.Inbound && AppInfo.CurrentInbound != "")
                    AppInfo.CurrentEventType = AppInfo.CurrentInbound;
                if (AppInfo.CurrentDirection == RulesDirection.Outbound && AppInfo.CurrentOutbound != "")
                    AppInfo.CurrentEventType = AppInfo.CurrentOutbound;
            }
            
            // Loads the structure of the current type into the view just made active.
            _CurrentStructureView.LoadStructure(AppInfo.CurrentEventType, null, true, false, true, false);
            // With no rules for this event type, the first rule set in the file is loaded instead.
            // The DB pane is cleared unless that load reports a source switch.
            if (!AppInfo.CurrentRules.IsRulesDefined())
            {
                bool fromSourceSwitch = false;
                if (MessageHandling.CurrentSource == StructureSource.HL7)
                {
                    AppInfo.CurrentEventType = _CurrentStructureView.LoadFirstRuleFromFile(AppInfo.CurrentRules, AppInfo.CurrentEventType, AppInfo.CurrentDirection, MessageHandling.CurrentSource, out fromSourceSwitch);
                    AppInfo.SetCurrentTypes();
                }
                if (!fromSourceSwitch)
                {
                    // The DB pane is cleared only when the load did not report a source switch.
                    DBStructure.ResetDbStructure();
                }
            }
            // For example, switching back to outbound on the same event type reloads data from the
            // remembered start value.
            if (AppInfo.CurrentDirection == RulesDirection.Outbound && AppInfo.CurrentEventType == saveType)
                _CurrentStructureView.LoadData(saveStart);
            // The caption layout is refreshed for the view that is now active.
            _CurrentStructureView.SetCaptionLayout();
            // The interactive DB layout is used only for outbound with InteractiveOutbound set.
            DBStructure.SetLayout(AppInfo.CurrentDirection == RulesDirection.Outbound && AppInfo.InteractiveOutbound);
        }

        /// <summary>
        /// Returns false only when problems were found and the user answers Yes to the warning.
        /// With no problems and unsaved edits, the mapping is written to disk first. When problems
        /// exist and the user goes on, nothing is saved.
        /// </summary>
        private bool BeforeDirectionSwitch()
        {
            // Collects each problem as a line of text; an empty result means the mapping is clean.
            string msg = String.Empty;
            // For example, invalid rules alone give the invalid-rules text, a line break, then the
            // direction-change warning.
            if (!messageRulesList.AllIsValid())
                msg = Properties.Resources.InvalidRules + "\r\n";
            // Start point checks apply only to outbound mappings that have rules, as in
            // CheckStartPoint.
            if (AppInfo.CurrentDirection == RulesDirection.Outbound)
                if (AppInfo.CurrentRules.Rules.Count > 0)
                {
                    if (AppInfo.CurrentRules.StartTable == "")
                        msg += Properties.Resources.StartPointNotDefinedError;
                    else if (!AppInfo.CurrentRules.IsStartPointValid)
                        msg += Properties.Resources.StartPointNotValid;
                }

            if (msg != String.Empty)
            {
                msg += "\r\n" + Properties.Resources.DirectionChangeWarning;
                // Yes cancels the switch; any other answer goes ahead with the problems left as
                // they are.
                if (AppInfo.ShowMessageForm(msg, "Error", MessageMode.Error, true, false) == DialogResult.Yes)
                    return false;
            }
            // A clean mapping with unsaved edits is written to disk before the switch.
            if (msg == String.Empty)
                if (!AppInfo.Saved)
                {
                    // Same preparation steps as SaveToXML, without its event-list refresh.
                    messageRulesList.UpdateRulesFromTextBoxes();
                    AppInfo.CurrentRules.Response = _CurrentStructureView.UpdateResponseInfo(AppInfo.CurrentRules.Response);
                    AppInfo.UpdateCurrentRulesInXML();
                    AppInfo.DeleteOldTriggers();
                    try
                    {
                        // Saved and the title asterisk are not changed after this write.
                        AppInfo.CurrentRules.SaveToFile();
                    }
                    catch (Exception ex)
                    {
                        // A write failure offers Save As, and the switch goes ahead either way.
                        if (AppInfo.ShowMessageForm(ex.Message + "\r\nDo you want to save mapping as new file?", "Error", MessageMode.Error, true, false) == System.Windows.Forms.DialogResult.Yes)
                            SaveAsExecute();
                    }
                }
            return true;
        }

        /// <summary>
        /// Shows the inbound response type for an outbound source type, after the same checks as a
        /// direction switch.
        /// </summary>
        public void SwitchToInboundResponse(string ResponseEvType, string SourceEvType)
        {
            if (!BeforeDirectionSwitch())
                return;

            // Sets Inbound directly instead of flipping the current direction.
            AppInfo.CurrentDirection = RulesDirection.Inbound;
            DisplayCurrentDirection();
            AppInfo.CurrentEventType = ResponseEvType;
            // Recorded so a later SwitchDirection to inbound returns to this response type.
            AppInfo.CurrentInbound = AppInfo.CurrentEventType;
            // The inbound view becomes active before its structure is loaded.
            SetStructureViewType(StructureViewType.MessageAndStructureView);
            _CurrentStructureView.LoadStructure(AppInfo.CurrentEventType, null, true, false, true, false);
            // The inbound view shows which outbound type this response belongs to.
            _CurrentStructureView.SetResponseInfo(SourceEvType);
        }

        /// <summary>
        /// Handler given to fromMessageStructure to jump from an inbound type to an outbound source
        /// type.
        /// </summary>
        public void SwitchToOutboundResponse(string SourceEvType)
        {
            if (!BeforeDirectionSwitch())
                return;

            AppInfo.CurrentDirection = RulesDirection.Outbound;
            // CurrentOutbound takes the event type shown before SourceEvType replaces it.
            AppInfo.CurrentOutbound = AppInfo.CurrentEventType;
            DisplayCurrentDirection();
            AppInfo.CurrentEventType = SourceEvType;
            // messageStructure becomes active, so the two calls below address the current view.
            SetStructureViewType(StructureViewType.StructureOnlyView);

            // Loads the source type's structure into the outbound view.
            messageStructure.LoadStructure(AppInfo.CurrentEventType, null, true, false, true, false);
            // The outbound view starts with an empty response.
            messageStructure.SetResponseInfo("");
        }

        /// <summary>
        /// Closing with unsaved edits asks to save. Answering Yes and then failing validation keeps
        /// the form open. Layout and last settings are stored before the DB structure releases its
        /// memory.
        /// </summary>
        private void MainFrm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {            
            // A mapping that is already saved skips the prompt.
            if (!AppInfo.Saved)
                if (AppInfo.ShowMessageForm(Properties.Resources.ClosingWarning, "Application closing", MessageMode.Question, true, false) == DialogResult.Yes)
                    if (!SaveToXML())
                    {
                        // Setting Cancel keeps the form open, so the user can correct the
                        // problems.
                        e.Cancel = true;
                        return;
                    }
            // Runs only when closing goes ahead, after any save above.
            SaveLastSettings();
            SaveGUI();
            // The DB pane releases its memory last, after the layout has been read from the
            // controls.
            this.DBStructure.MemoryCleanup();
        }
        #endregion

        private void saveAsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // The same routine that Save uses when there is no path yet.
            SaveAsExecute();
        }

        /// <summary>
        /// SelectFile shows the open dialog; cancelling changes nothing. ClearRules empties the
        /// current event type, so it is kept here and restored after the reload.
        /// </summary>
        private void LoadFile(string PathToLoad, bool SelectFile)
        {
            if (SelectFile)
            {
                // Cancelling leaves everything as it was, since the clear below has not run.
                if (openXMLDialog.ShowDialog() == DialogResult.OK)
                    PathToLoad = openXMLDialog.FileName;
                else
                    return;
            }
            
            string CurEvType = AppInfo.CurrentEventType;
            // Empties the panes and the current type before the new file is read.
            ClearRules();
            string errorMess = "";
            // With no rules object, as after a failed connection, nothing is read and the view
            // still reloads.
            if (AppInfo.CurrentRules != null)            
                AppInfo.CurrentRules.ReloadRulesFromXML(PathToLoad, ref errorMess);
            
            // The title becomes the application name, then " - " and the path; an empty path
            // leaves the name alone.
            this.Text = "ZiKiT Mapping " + (PathToLoad == "" ? "" : " - " + PathToLoad);
            // A read error adds an error marker to the title and is shown, but the views are still
            // refreshed.
            if (errorMess != "")
            {
                this.Text += " - ERROR !!!";
                AppInfo.ShowMessageForm(errorMess, "Error", MessageMode.Error, false, false);
            }

            // Both views get the event list of the file just read.
            messageStructure.UpdateEventTypesList(AppInfo.CurrentRules.Events);
            fromMessageStructure.UpdateEventTypesList(AppInfo.CurrentRules.Events);
            
            // Restores the type kept before ClearRules, so the same structure is shown for the new
            // file.
            AppInfo.CurrentEventType = CurEvType;
            if (MessageHandling.CurrentSource == StructureSource.HL7)
            {
                AppInfo.SetCurrentTypes();
            }
            // The view reloads the structure for that type and the rules the file has for it.
            _CurrentStructureView.LoadStructure(AppInfo.CurrentEventType,
                null, true, false, true, false);
        }

        /// <summary>
        /// Keeps the event type across ClearRules, so the same structure is shown with an empty
        /// mapping and no file path.
        /// </summary>
        private void NewFile()
		{
            string EvType = AppInfo.CurrentEventType;
			// The title drops the path and any asterisk.
			this.Text = @"ZiKiT Mapping";
            ClearRules();
			// ResetXMLPath is called on the rules object after they are cleared.
			AppInfo.CurrentRules.ResetXMLPath();

            AppInfo.CurrentEventType = EvType;
            // Rebuilds the view for the kept type, now with no rules.
            _CurrentStructureView.LoadStructure(AppInfo.CurrentEventType, null, true, false, true, false);
		}

        /// <summary>
        /// The checks run and text boxes are copied into the rules before the dialog opens, so
        /// cancelling still leaves the in-memory XML updated.
        /// </summary>
        public void SaveAsExecute()
        {
            // The start point is checked before rule validity, the reverse of SaveToXML's order.
            if (!CheckStartPoint())
                return;
            if (!messageRulesList.AllIsValid())
            {
                AppInfo.ShowMessageForm(Properties.Resources.InvalidFileAlert, "Error", MessageMode.Error, false, false);
                return;
            }
            // The text boxes, response and in-memory XML are updated before the dialog opens.
            messageRulesList.UpdateRulesFromTextBoxes();
            AppInfo.CurrentRules.Response = _CurrentStructureView.UpdateResponseInfo(AppInfo.CurrentRules.Response);
            AppInfo.UpdateCurrentRulesInXML();
            // Cancelling returns here, with the in-memory XML updated but nothing written.
            if (saveXMLDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Old triggers are handled only when a target file was chosen.
                    AppInfo.DeleteOldTriggers();
                    // Writes to the chosen path; SaveToFile without a path writes to the stored
                    // one.
                    AppInfo.CurrentRules.SaveToFile(saveXMLDialog.FileName);
                    SetEditedSavedValues(false);
                    // The title follows the same pattern as LoadFile, using the new path.
                    this.Text = "ZiKiT Mapping " + (saveXMLDialog.FileName == "" ? "" : " - " + saveXMLDialog.FileName);
                }
                catch (Exception ex)
                {
                    // A write failure is reported, and the title and Saved flag stay as they were.
                    AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
                }
            }
            else
                return;
        }

        private void configurationToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Normal mode: the current mapping is carried across the dialog.
            SetCofiguration(false);
        }        

        /// <summary>
        /// FromFormLoad is true when start-up could not connect. The response, start point, file
        /// path, rules and used tables are copied before the dialog opens, because
        /// LoadMainForm(false) replaces AppInfo.CurrentRules. They are put back after the reload.
        /// Rules are not carried over on the start-up path.
        /// </summary>
        private void SetCofiguration(bool FromFormLoad)
        {
            // Kept so the same event type can be shown after the reload.
            string CurEvType = AppInfo.CurrentEventType;
            string tmpResponse = "";
            string tmpStartTable = "";
            string tmpStartField = "";
            string tmpPathToXml = "";
            // CurrentRules can be null at start-up, when the connection was never made.
            if (AppInfo.CurrentRules != null)
            {
                tmpResponse = AppInfo.CurrentRules.Response;
                tmpStartTable = AppInfo.CurrentRules.StartTable;
                tmpStartField = AppInfo.CurrentRules.StartField;
                tmpPathToXml = AppInfo.CurrentRules.PathToXMLs;
            }

            // Copies are taken, since LoadMainForm replaces AppInfo.CurrentRules.
            List<MsgRule> rules = new List<MsgRule>();
            List<string> usedTables = new List<string>();
            if (!FromFormLoad)
            {
                try
                {
                    // Any failure while copying leaves the lists empty or partly filled, and the
                    // dialog still opens.
                    usedTables.AddRange(AppInfo.CurrentRules.UsedTablesNames);
                    rules.AddRange(AppInfo.CurrentRules.Rules);
                }
                catch (Exception)
                {
                }
            }
            
            ConfigurationForm cf = new ConfigurationForm();
            // Accepting the dialog reloads; cancelling only matters on the start-up path.
            if (cf.ShowDialog() == DialogResult.OK)
            {
                if (FromFormLoad)
                {
                    try
                    {
                        // Start-up path: definitions are read again with the settings just
                        // entered.
                        AppInfo.InitAppInfo(AppFolder);
                        // The rules list is initialized here, because LoadMainForm reaches its own
                        // Init only after this form returns.
                        messageRulesList.Init(this, false, new SelectRulesInTheListHandler(this.SelectRulesInTheList), new DeleteRuleHandler(this.DeleteRule),
                                              new UpdateRuleHandler(this.UpdateRule));
                        try
                        {
                            // A successful connection enables the editing controls; a failure
                            // disables them.
                            DBService.LoadCurrentDBService(AppInfo.connStr, AppInfo.provName, true);
                            AppInfo.CurrentRules = new HL7Rules(AppInfo.connStr);
                            SetAllControlsEnabledState(true);                            
                        }
                        catch (Exception ex)
                        {
                            AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
                            SetAllControlsEnabledState(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error before the connection still initializes the rules list, so the
                        // form can show.
                        AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
                        messageRulesList.Init(this, false, new SelectRulesInTheListHandler(this.SelectRulesInTheList), new DeleteRuleHandler(this.DeleteRule),
                                              new UpdateRuleHandler(this.UpdateRule));
                        SetAllControlsEnabledState(false);
                    }
                }
                else
                    try
                    {
                        // Unsaved work is written to the current file before the database can
                        // change.
                        if (!AppInfo.Saved)
                            SaveToXML();
                        // Marked saved even if the save above failed or was sent to Save As.
                        AppInfo.Saved = true;
                        AppInfo.Edited = false;     
                    
                        // The mapping reloads only when the new connection names a catalog.
                        // Otherwise every event type is cleared and editing is disabled.
                        if (!DAL.DBService.IsInitialCatalogEmpty(AppInfo.config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString,
                            AppInfo.config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName))
                        {
                            // In DICOM mode the reload goes through a source switch to HL7.
                            if (MessageHandling.CurrentSource == StructureSource.DICOM)
                            {
                                // Switching from DICOM to HL7 reloads the mapping through
                                // SwitchMappingSource; the kept rules are not restored on that
                                // path.
                                SwitchMappingSource();
                            }
                            else
                            {
                                // Enabled first, so LoadMainForm can disable the controls again if
                                // the new connection fails.
                                SetAllControlsEnabledState(true);
                                // LoadMainForm(false) returns the path it kept, which replaces the
                                // one read before the dialog.
                                tmpPathToXml = LoadMainForm(false);
                                AppInfo.CurrentEventType = CurEvType;
                                // The view is given the kept rules, so it loads them instead of
                                // reading them from the file.
                                _CurrentStructureView.LoadStructure(AppInfo.CurrentEventType, rules, false, false, true, false);

                                // Restores the response, start point and file path on the new
                                // rules object.
                                ResetUpperValuesFromTemp(tmpResponse, tmpStartTable, tmpStartField, tmpPathToXml);
                                // Each table used before the change is added back to the new rules
                                // object.
                                foreach (string TableName in usedTables)
                                {
                                    AppInfo.CurrentRules.AddTable(TableName);
                                }
                            }
                        }
                        else
                        {
                            // The event types are cleared and an empty structure is loaded, so
                            // nothing from the old database stays on screen.
                            AppInfo.ShowMessageForm(Properties.Resources.EmptyInitCatalogError, "Error", MessageMode.Error, false, false);
                            AppInfo.CurrentEventType = "";
                            AppInfo.CurrentInbound = "";
                            AppInfo.CurrentOutbound = "";
                            _CurrentStructureView.LoadStructure("", null, false, false, true, false);
                            SetAllControlsEnabledState(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors in the save, the catalog check or the reload are reported, and
                        // the licence check below still runs.
                        AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
                    }

                // The license object is recreated and checked after every accepted configuration.
                Program._license = new RZ.LicenseLib.License();
                // A passing check hides Register and clears the expiration text; a failing one
                // shows Register and leaves the text.
                if (Program._license.Check())
                {
                    registerToolStripMenuItem.Visible = false;
                    lblExpirationDays.Text = "";
                }
                else
                {
                    registerToolStripMenuItem.Visible = true;
                }
            }
            else
            {
                // Cancelling at start-up leaves no database, so only the list and the definitions
                // are set up and editing stays disabled.
                if (FromFormLoad)
                {
                    messageRulesList.Init(this, false, new SelectRulesInTheListHandler(this.SelectRulesInTheList), new DeleteRuleHandler(this.DeleteRule),
                                          new UpdateRuleHandler(this.UpdateRule));
                    // Loads the message version and flavor definitions from the program folder.
                    AppInfo.InitMsgVersionAndFlavorDefinitions(AppFolder);
                    SetAllControlsEnabledState(false);
                }
            }
            // The message view is reinitialized every time the dialog closes, accepted or not, so
            // flavor, version, separator and encoding settings take effect.
            bool insNulls = false;
            // A missing key counts as false, as in LoadMainForm.
            try { insNulls = AppInfo.config.AppSettings.Settings["InsertNULLs"].Value == "true"; }
            catch { }
            this.fromMessageStructure.MessageViewInit(MessageHandling.PathToFlavor, AppInfo.MsgVersion, MessageHandling.SegmentSeparator, insNulls, MessageHandling.IsUTF8);
        }

        /// <summary>
        /// Restores the rules header after a configuration reload. For outbound, start point
        /// validity is checked again against the new database. A missing start table or field
        /// counts as valid, so an unset start point does not block.
        /// </summary>
        public void ResetUpperValuesFromTemp(string tmpResponse, string tmpStartTable, 
            string tmpStartField, string tmpPathToXml)
        {
            // The response is set before the rules are read again from the given path.
            AppInfo.CurrentRules.Response = tmpResponse;
            string errorMsg = "";
            // The read error text is collected in errorMsg and not shown here.
            AppInfo.CurrentRules.ReloadRulesFromXML(tmpPathToXml, ref errorMsg);
            if (AppInfo.CurrentDirection == RulesDirection.Outbound)
            {
                AppInfo.CurrentRules.StartTable = tmpStartTable;
                AppInfo.CurrentRules.StartField = tmpStartField;
                // For example, a start table with an empty field counts as valid, while a table
                // and field both given are checked against the database.
                if (tmpStartTable != "" && tmpStartField != "")
                    AppInfo.CurrentRules.IsStartPointValid = DAL.DBService.IsStartPointValid(tmpStartTable, tmpStartField);
                else
                    AppInfo.CurrentRules.IsStartPointValid = true;
                // The outbound list and output are refreshed to show the restored start point.
                messageRulesList.SetResponseInfo();
                messageRulesList.LoadStartPoint();
                messageStructure.ReloadOutput(false);
            }
            else
                fromMessageStructure.SetResponseInfo(AppInfo.CurrentRules.Response);
        }

        private void newToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // The prompt appears only with unsaved changes; the save result is not checked.
            if (!AppInfo.Saved)
                if (AppInfo.ShowMessageForm(Properties.Resources.ClosingWarning, "New mapping", MessageMode.Question, true, false) == DialogResult.Yes)
                    SaveToXML();
            // A new mapping starts whether the user answered Yes or No.
            NewFile();
        }
        /// <summary>
        /// Rule rows are resized to the list's width on every form resize.
        /// </summary>
        private void MainFrm_Resize(object sender, System.EventArgs e)
        {
            messageRulesList.ResizeAll(messageRulesList.Width);
        }

        /// <summary>
        /// The start point must be defined and valid first. When its table already has triggers,
        /// Yes edits them and No creates another.
        /// </summary>
        private void createTriggerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string StartTable = "";
            string StartField = "";
            string MessTypeField = "";
            // GetStartPoint fills the table, field and message type field by reference and returns
            // false when no start point is set.
            if (!messageRulesList.GetStartPoint(ref StartTable, ref StartField, ref MessTypeField))
            {
                AppInfo.ShowMessageForm(Properties.Resources.StartPointNotDefinedError, "Error", MessageMode.Error, false, false);
                return;
            }
            // The start point is checked against the database directly, not through the stored
            // IsStartPointValid flag.
            if (!DBService.IsStartPointValid(StartTable, StartField))
            {
                AppInfo.ShowMessageForm(Properties.Resources.StartPointNotValid, "Error", MessageMode.Error, false, false);
                return;
            }
            try
            {
                bool CreateNew = true;
                // Looks up the triggers already on the start table.
                List<DAL.Trigger> TriggList = DAL.DBService.FindTriggersByTable(StartTable);
                // Without existing triggers, no question is asked and a new one is created.
                if (TriggList != null && TriggList.Count > 0)
                    if (AppInfo.ShowMessageForm("One or more triggers are already defined for the table " + StartTable + ".\r\nDo you want to edit existing trigger?",
                        "Create trigger", MessageMode.Question, true, false) == DialogResult.Yes)
                        CreateNew = false;
                if (CreateNew)
                {
                    // The creation form receives the start point and the message type field.
                    CreateTriggerForm frm = new CreateTriggerForm(StartTable, StartField, MessTypeField);
                    frm.ShowDialog();
                }
                else
                {
                    // The edit form is opened with the flag set to true from this menu item.
                    EditTriggerForm frm = new EditTriggerForm(StartTable, TriggList, true);
                    frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Errors from the trigger lookup or the forms are reported here.
                AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
            }
        }

        /// <summary>
        /// Opens the same trigger form as creation with the flag set to false, or reports that the
        /// start table has no trigger.
        /// </summary>
        private void deleteTriggerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string StartTable = "";
            string StartField = "";
            string DummyStr = "";
            // The message type field is not used when deleting.
            if (!messageRulesList.GetStartPoint(ref StartTable, ref StartField, ref DummyStr))
            {
                AppInfo.ShowMessageForm(Properties.Resources.StartPointNotDefinedError, "Error", MessageMode.Error, false, false);
                return;
            }
            if (!DBService.IsStartPointValid(StartTable, StartField))
            {
                AppInfo.ShowMessageForm(Properties.Resources.StartPointNotValid, "Error", MessageMode.Error, false, false);
                return;
            }
            try
            {
                List<DAL.Trigger> TriggList = DAL.DBService.FindTriggersByTable(StartTable);
                // A null or empty list only shows a notice.
                if (TriggList == null || TriggList.Count == 0)
                {
                    AppInfo.ShowMessageForm("No trigger was defined for the table " + StartTable, "Delete queue trigger", MessageMode.OK, false, false);
                }
                else
                {
                    EditTriggerForm frm = new EditTriggerForm(StartTable, TriggList, false);
                    frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
            }
        }

        /// <summary>
        /// The expiration text, or "NotRelevant" when it is empty, goes to the Register form. After
        /// activation, a new license object decides whether the item stays visible.
        /// </summary>
        private void registerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The current licence object and the label text are passed to the Register form.
            Register reg = new Register(Program._license, lblExpirationDays.Text != "" ? lblExpirationDays.Text : "NotRelevant");
            reg.ShowDialog();
            // Without activation, the menu and label are left unchanged.
            if (reg.WasActivated)
            {
                // A new licence object is created, and its check decides the menu state.
                Program._license = new RZ.LicenseLib.License();
                if (Program._license.Check())
                {
                    registerToolStripMenuItem.Visible = false;
                    lblExpirationDays.Text = "";
                }
                else
                {
                    registerToolStripMenuItem.Visible = true;
                }
            }
        }

        private void aboutHL7ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the About form modally.
            About frm = new About();
            frm.ShowDialog();
        }

        /// <summary>
        /// Swaps which structure control is shown and points _CurrentStructureView at it. The
        /// splitter positions of the view being hidden are captured, and those of the view being
        /// shown are reapplied, but only once a position other than -1 is known. LoadGUI supplies
        /// that position from the layout file.
        /// </summary>
        private void SetStructureViewType(StructureViewType viewType)
        {
            if (viewType == StructureViewType.StructureOnlyView)
            {
                // The hidden view's positions are captured only once a known value exists, so the
                // -1 marker is not overwritten before LoadGUI runs.
                if (fromMessageStructureSpitterPosition != -1)
                {
                    fromMessageStructureSpitterPosition = fromMessageStructure.GetSpitterPosition();
                    fromMessageStructureSecondSpitterPosition = fromMessageStructure.GetSecondSpitterPosition();
                }
                messageStructure.Visible = true;
                fromMessageStructure.Visible = false;
                // Everything routed through _CurrentStructureView now reaches messageStructure.
                _CurrentStructureView = this.messageStructure;
                // Positions are reapplied only when LoadGUI or an earlier capture supplied them.
                if (messageStructureSpitterPosition != -1)
                {
                    messageStructure.SetSpitterPosition(messageStructureSpitterPosition);
                    messageStructure.SetSecondSpitterPosition(messageStructureSecondSpitterPosition);
                }
            }
            else
            {
                if (messageStructureSpitterPosition != -1)
                {
                    messageStructureSpitterPosition = messageStructure.GetSpitterPosition();
                    messageStructureSecondSpitterPosition = messageStructure.GetSecondSpitterPosition();
                }
                messageStructure.Visible = false;
                fromMessageStructure.Visible = true;
                // Everything routed through _CurrentStructureView now reaches
                // fromMessageStructure.
                _CurrentStructureView = fromMessageStructure;
                if (fromMessageStructureSpitterPosition != -1)
                {
                    fromMessageStructure.SetSpitterPosition(fromMessageStructureSpitterPosition);
                    fromMessageStructure.SetSecondSpitterPosition(fromMessageStructureSecondSpitterPosition);
                }
            }
        }

        /// <summary>
        /// Aborted under the same conditions as a direction switch. The mapping is cleared and
        /// marked saved. Going to DICOM turns an outbound mapping inbound once the source is DICOM
        /// (so no HL7 event type or rules come back), then disables direction changes and shows
        /// messageStructure. Going back to HL7
        /// re-enables direction changes and shows fromMessageStructure before the source value
        /// changes.
        /// </summary>
        private void SwitchMappingSource()
        {
            if (!BeforeDirectionSwitch())
                return;

            // The mapping is emptied, and the following call removes the asterisk and sets Saved.
            ClearRules();
            SetEditedSavedValues(false);
            // messageStructure switches its own source before CurrentSource changes, in both
            // directions.
            messageStructure.SwitchSource();
            if (MessageHandling.CurrentSource == StructureSource.HL7)
            {
                switchSourceStripMenuItem.Text = "HL7 Mapping";
                // The source changes to DICOM before the nested SwitchDirection runs, so that call
                // sees DICOM mode.
                MessageHandling.CurrentSource = StructureSource.DICOM;
                if (AppInfo.CurrentDirection == RulesDirection.Outbound)
                    SwitchDirection();
                // Direction changes stay disabled while DICOM is the source.
                changeDirectionToolStripMenuItem.Enabled = false;                
                SetStructureViewType(StructureViewType.StructureOnlyView);
            }
            else
            {
                switchSourceStripMenuItem.Text = "DICOM Mapping";
                changeDirectionToolStripMenuItem.Enabled = true;
                SetStructureViewType(StructureViewType.MessageAndStructureView);                
                // The source becomes HL7 after the inbound view is shown.
                MessageHandling.CurrentSource = StructureSource.HL7;
            }
            // The active view reloads the selected type for the new source.
            _CurrentStructureView.LoadSelectedType(true, true, false);
            if (!AppInfo.CurrentRules.IsRulesDefined())
            {
                bool fromSourceSwitch = false;
                if (MessageHandling.CurrentSource == StructureSource.HL7)
                {
                    AppInfo.SetCurrentTypes();
                }
                // An event type that is kept is treated like a source switch, so the DB pane is
                // not reset.
                if (AppInfo.CurrentEventType == "")
                {
                    // With no current type, the view loads the first rule set from the file and
                    // returns its type.
                    AppInfo.CurrentEventType = _CurrentStructureView.LoadFirstRuleFromFile(AppInfo.CurrentRules, AppInfo.CurrentEventType, AppInfo.CurrentDirection, MessageHandling.CurrentSource, out fromSourceSwitch);
                    if (MessageHandling.CurrentSource == StructureSource.HL7)
                        AppInfo.SetCurrentTypes();
                }
                else
                    fromSourceSwitch = true;
                if (!fromSourceSwitch)
                {
                    DBStructure.ResetDbStructure();
                }
            }
            // DICOM with no event type rebuilds and resizes the rule rows.
            if (MessageHandling.CurrentSource == StructureSource.DICOM && AppInfo.CurrentEventType == "")
            {                
                messageRulesList.RestructureMessageControls();
                messageRulesList.ResizeAll(messageRulesList.Width);
            }
            // The caption layout is refreshed for whichever view is now active.
            _CurrentStructureView.SetCaptionLayout();
        }

        private void switchSourceStripMenuItem_Click(object sender, EventArgs e)
        {
            // The same routine is also reached from SetCofiguration when the source is DICOM.
            SwitchMappingSource();
        }

        /// <summary>
        /// Writes the eleven layout lines that LoadGUI reads back, in the same order. Nothing is
        /// written while the form is minimized, so the previous file is kept. When the form is
        /// maximized, position and size are written as "-1", so LoadGUI keeps the designer bounds
        /// and only restores the maximized state.
        /// </summary>
        private void SaveGUI()
        {
            if (WindowState == FormWindowState.Minimized)
                return;
            try
            {
                // CreateText replaces any existing file of that name in the user's Personal
                // folder.
                StreamWriter writer = System.IO.File.CreateText(System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "ZiKiTMapper.ttd"));
                try
                {
                    try
                    {
                        // The window state is read once, so every line uses the same choice.
                        bool Maximized = WindowState == FormWindowState.Maximized;
                        writer.WriteLine((Maximized ? "true" : "false"));
                        writer.WriteLine((Maximized ? "-1" : this.Top.ToString()));
                        writer.WriteLine((Maximized ? "-1" : this.Left.ToString()));
                        writer.WriteLine((Maximized ? "-1" : this.Width.ToString()));
                        writer.WriteLine((Maximized ? "-1" : this.Height.ToString()));
                        // The two main splitter distances are written whatever the window state.
                        writer.WriteLine(this.spFirstlevel.SplitterDistance.ToString());
                        writer.WriteLine(this.spSecondLevel.SplitterDistance.ToString());

                        // A hidden view's splitters are not live, so the positions remembered by
                        // SetStructureViewType are written instead; these may still be -1.
                        if (fromMessageStructure.Visible)
                        {
                            // Live values are read from the visible view.
                            writer.WriteLine(fromMessageStructure.GetSpitterPosition().ToString());
                            writer.WriteLine(fromMessageStructure.GetSecondSpitterPosition().ToString());
                        }
                        else
                        {
                            writer.WriteLine(fromMessageStructureSpitterPosition.ToString());
                            writer.WriteLine(fromMessageStructureSecondSpitterPosition.ToString());
                        }

                        if (messageStructure.Visible)
                        {
                            writer.WriteLine(messageStructure.GetSpitterPosition().ToString());
                            writer.WriteLine(messageStructure.GetSecondSpitterPosition().ToString());
                        }
                        else
                        {
                            writer.WriteLine(messageStructureSpitterPosition.ToString());
                            writer.WriteLine(messageStructureSecondSpitterPosition.ToString());
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                finally
                {
                    // The writer is closed even when a write fails, leaving the lines written so
                    // far.
                    writer.Close();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Reads the layout file written by SaveGUI. The line index i picks the field, so these
        /// cases must keep the write order used there: maximized flag, top, left, width, height,
        /// the two main splitter distances, two positions for fromMessageStructure, then two for
        /// messageStructure. A value of "-1" leaves the designer default. A missing or unreadable
        /// file leaves the whole layout at its defaults. A line that fails to convert stops the
        /// reading at that point, and values read before it stay applied.
        /// </summary>
        private void LoadGUI()
        {
            try
            {
                // A missing file throws here, and the outer catch leaves the layout as designed.
                StreamReader reader = System.IO.File.OpenText(System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "ZiKiTMapper.ttd"));
                string line;
                try
                {
                    try
                    {
                        // i counts only the lines read, and selects the field for each one.
                        int i = 0;
                        do
                        {
                            line = reader.ReadLine();
                            if (line != null)
                            {
                                switch (i)
                                {
                                    case 0:
                                        // Any text other than "true" leaves the window state
                                        // unchanged.
                                        if (line == "true")
                                            this.WindowState = FormWindowState.Maximized;
                                        break;
                                    case 1:
                                        // "-32000" is replaced by 100 for top, as it is for left
                                        // below.
                                        if (line != "-1")
                                            if (line == "-32000")
                                                this.Top = 100;
                                            else
                                                this.Top = Convert.ToInt32(line);
                                        break;
                                    case 2:
                                        if (line != "-1")
                                            if (line == "-32000")
                                                this.Left = 100;
                                            else
                                                this.Left = Convert.ToInt32(line);
                                        break;
                                    case 3:
                                        // Width and height have no special value other than "-1".
                                        if (line != "-1")
                                            this.Width = Convert.ToInt32(line);
                                        break;
                                    case 4:
                                        if (line != "-1")
                                            this.Height = Convert.ToInt32(line);
                                        break;
                                    case 5:
                                        // The designer distances are 481 and 455; a stored value
                                        // replaces them.
                                        if (line != "-1")
                                            spFirstlevel.SplitterDistance = Convert.ToInt32(line);
                                        break;
                                    case 6:
                                        if (line != "-1")
                                            spSecondLevel.SplitterDistance = Convert.ToInt32(line);
                                        break;
                                    case 7:
                                        if (line != "-1")
                                        {
                                            fromMessageStructureSpitterPosition = Convert.ToInt32(line);
                                            // Only the visible view gets its splitter at once. The
                                            // hidden view picks up the stored value when
                                            // SetStructureViewType shows it.
                                            if (fromMessageStructure.Visible)
                                                fromMessageStructure.SetSpitterPosition(fromMessageStructureSpitterPosition);
                                        }
                                        break;
                                    case 8:
                                        if (line != "-1")
                                        {
                                            fromMessageStructureSecondSpitterPosition = Convert.ToInt32(line);
                                            if (fromMessageStructure.Visible)
                                                fromMessageStructure.SetSecondSpitterPosition(fromMessageStructureSecondSpitterPosition);
                                        }
                                        break;
                                    case 9:
                                        if (line != "-1")
                                        {
                                            messageStructureSpitterPosition = Convert.ToInt32(line);
                                            if (messageStructure.Visible)
                                                messageStructure.SetSpitterPosition(messageStructureSpitterPosition);
                                        }
                                        break;
                                    case 10:
                                        if (line != "-1")
                                        {
                                            messageStructureSecondSpitterPosition = Convert.ToInt32(line);
                                            if (messageStructure.Visible)
                                                messageStructure.SetSecondSpitterPosition(messageStructureSecondSpitterPosition);
                                        }
                                        break;
                                }
                                // Lines after the eleventh still advance i but match no case.
                                i++;
                            }
                        } while (line != null);
                    }
                    catch (Exception)
                    {
                    }
                }
                finally
                {
                    // The reader is closed even when a conversion fails.
                    reader.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Connection lines in the DB pane are repositioned whenever either splitter moves.
        /// </summary>
        private void spSecondLevel_SplitterMoved(object sender, SplitterEventArgs e)
        {
            DBStructure.ResetAllDBConnectionsPositions();
        }

        private void spFirstlevel_SplitterMoved(object sender, SplitterEventArgs e)
        {
            DBStructure.ResetAllDBConnectionsPositions();
        }

        /// <summary>
        /// Last settings are written first, so the archive holds the current file, direction and
        /// event type.
        /// </summary>
        private void saveMyConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Cancelling the dialog writes nothing.
            if (sfdZip.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The last settings are written first, so the archive holds the current file,
                    // direction and event type.
                    SaveLastSettings();
                    // Packs the configuration and definitions from the program folder into the
                    // chosen file.
                    ConfigStorageHandler.ZipConfigsAndDefinitions(System.AppDomain.CurrentDomain.BaseDirectory, sfdZip.FileName, StorageType.HL7Mapper);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Save ZiKiT Mapper configuration", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// LastType is stored only in HL7 mode. All failures are ignored, so a configuration that
        /// cannot be written never blocks closing.
        /// </summary>
        private void SaveLastSettings()
        {
            try
            {
                // The mapping path, direction and event type are written back under the keys
                // LoadMainForm reads.
                AppInfo.ResetOneSettingValue("LastXMLPath", AppInfo.CurrentRules.PathToXMLs);
                // The direction is stored as the enum's integer value, which LoadMainForm casts
                // back.
                AppInfo.ResetOneSettingValue("LastDirection", ((int)AppInfo.CurrentDirection).ToString());
                if (MessageHandling.CurrentSource == StructureSource.HL7)
                {
                    AppInfo.ResetOneSettingValue("LastType", AppInfo.CurrentEventType);
                }
                // Full: Mono's Modified mode writes an unchanged configuration without its sections
                AppInfo.config.Save(ConfigurationSaveMode.Full);
            }
            catch
            {
            }
        }

        private void supportPortalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The address is handed to Process.Start, which leaves it to the system's default
            // handler.
            System.Diagnostics.Process.Start("https://support-portal.example/");
        }

        private void userManualToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the manual file through Process.Start; the process can be null when no new
                // one is started.
                System.Diagnostics.Process p = System.Diagnostics.Process.Start(HL7UIDefinitions.UserManualFileName);
                if (p != null)
                    p.Refresh();
            }
            catch (Exception ex)
            {
                // The error text is shown with the manual's file name.
                MessageBox.Show(ex.Message + "\r\n" + HL7UIDefinitions.UserManualFileName);
            }
        }

        /// <summary>
        /// Settings are saved first. The application restarts only when the restore reports
        /// success.
        /// </summary>
        private void restoreMyConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ofdZip.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The current settings are written before the restore, which may replace them.
                    SaveLastSettings();
                    // Configuration and definitions are restored into the program folder, and the
                    // reload and restart follow only on success.
                    if (ConfigStorageHandler.RestoreConfigsAndDefinitions(System.AppDomain.CurrentDomain.BaseDirectory, ofdZip.FileName, StorageType.HL7Mapper))
                    {
                        // Restart closes this form, whose last settings then go onto the restored file
                        AppInfo.config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.IO.Path.Combine(AppInfo.ConfPath, "ObtaTorMapper.exe"));
                        Application.Restart();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Restore ZiKiT Mapper configuration",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			// Only managed resources in the container are disposed on the disposing path.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout: the menu strip with the evaluation label, arrow and direction label
		/// drawn over its right side, and spFirstlevel filling the rest. Both structure views sit
		/// in the left panel of spSecondLevel, and DBStructure fills its right panel beside the
		/// one-pixel black pnlLeft. The rules list fills the lower panel of spFirstlevel with a
		/// 10-pixel padding. It also wires the Load, FormClosing, Resize and splitter-moved
		/// handlers and sets a minimum size of 970 by 580.
		/// </summary>
		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainFrm));
            this.mnuMain = new CommonControls.HL7MainMenu();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mappingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.changeDirectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.testToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.createTriggerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteTriggerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.switchSourceStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutHL7ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.userManualToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.supportPortalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.registerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveMyConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restoreMyConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ttMain = new System.Windows.Forms.ToolTip(this.components);
            this.ofd = new System.Windows.Forms.OpenFileDialog();
            this.openXMLDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveXMLDialog = new System.Windows.Forms.SaveFileDialog();
            this.pbInbound = new System.Windows.Forms.PictureBox();
            this.lblInbound = new System.Windows.Forms.Label();
            this.spFirstlevel = new System.Windows.Forms.SplitContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.spSecondLevel = new System.Windows.Forms.SplitContainer();
            this.fromMessageStructure = new CommonControls.MessageView();
            this.messageStructure = new HL7MappingApplication.Components.MessageStructure();
            this.DBStructure = new HL7MappingApplication.Components.DBStructure();
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.messageRulesList = new HL7MappingApplication.Components.MessageRulesList();
            this.lblExpirationDays = new System.Windows.Forms.Label();
            this.fbd = new System.Windows.Forms.FolderBrowserDialog();
            this.sfdZip = new System.Windows.Forms.SaveFileDialog();
            this.ofdZip = new System.Windows.Forms.OpenFileDialog();
            this.mnuMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbInbound)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spFirstlevel)).BeginInit();
            this.spFirstlevel.Panel1.SuspendLayout();
            this.spFirstlevel.Panel2.SuspendLayout();
            this.spFirstlevel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spSecondLevel)).BeginInit();
            this.spSecondLevel.Panel1.SuspendLayout();
            this.spSecondLevel.Panel2.SuspendLayout();
            this.spSecondLevel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.AutoSize = false;
            this.mnuMain.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(9)))), ((int)(((byte)(40)))), ((int)(((byte)(68)))));
            this.mnuMain.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.mnuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.mappingToolStripMenuItem,
            this.configurationToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.mnuMain.Location = new System.Drawing.Point(0, 0);
            this.mnuMain.Name = "mnuMain";
            this.mnuMain.Padding = new System.Windows.Forms.Padding(6, 6, 0, 6);
            this.mnuMain.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.mnuMain.Size = new System.Drawing.Size(1012, 33);
            this.mnuMain.TabIndex = 23;
            this.mnuMain.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.loadToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.toolStripMenuItem2,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.ForeColor = System.Drawing.Color.White;
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(43, 21);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.AutoSize = false;
            this.newToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.newToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.N | System.Windows.Forms.Keys.Control)));
            this.newToolStripMenuItem.Size = new System.Drawing.Size(153, 26);
            this.newToolStripMenuItem.Text = "New ";
            this.newToolStripMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            // 
            // loadToolStripMenuItem
            // 
            this.loadToolStripMenuItem.AutoSize = false;
            this.loadToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.loadToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
            this.loadToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.O | System.Windows.Forms.Keys.Control)));
            this.loadToolStripMenuItem.Size = new System.Drawing.Size(153, 26);
            this.loadToolStripMenuItem.Text = "Open";
            this.loadToolStripMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.loadToolStripMenuItem.Click += new System.EventHandler(this.loadToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.AutoSize = false;
            this.saveToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.saveToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Control)));
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(153, 26);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.AutoSize = false;
            this.saveAsToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.saveAsToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(153, 26);
            this.saveAsToolStripMenuItem.Text = "Save As";
            this.saveAsToolStripMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(150, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.AutoSize = false;
            this.exitToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.exitToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(153, 26);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // mappingToolStripMenuItem
            // 
            this.mappingToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.mappingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.changeDirectionToolStripMenuItem,
            this.testToolStripMenuItem,
            this.createTriggerToolStripMenuItem,
            this.deleteTriggerToolStripMenuItem,
            this.toolStripMenuItem1,
            this.switchSourceStripMenuItem});
            this.mappingToolStripMenuItem.ForeColor = System.Drawing.Color.White;
            this.mappingToolStripMenuItem.Name = "mappingToolStripMenuItem";
            this.mappingToolStripMenuItem.Size = new System.Drawing.Size(74, 21);
            this.mappingToolStripMenuItem.Text = "Mapping";
            // 
            // changeDirectionToolStripMenuItem
            // 
            this.changeDirectionToolStripMenuItem.AutoSize = false;
            this.changeDirectionToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.changeDirectionToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.changeDirectionToolStripMenuItem.Name = "changeDirectionToolStripMenuItem";
            this.changeDirectionToolStripMenuItem.Size = new System.Drawing.Size(220, 26);
            this.changeDirectionToolStripMenuItem.Text = "Change direction";
            this.changeDirectionToolStripMenuItem.Click += new System.EventHandler(this.changeDirectionToolStripMenuItem_Click);
            // 
            // testToolStripMenuItem
            // 
            this.testToolStripMenuItem.AutoSize = false;
            this.testToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.testToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.testToolStripMenuItem.Name = "testToolStripMenuItem";
            this.testToolStripMenuItem.Size = new System.Drawing.Size(220, 26);
            this.testToolStripMenuItem.Text = "Test";
            this.testToolStripMenuItem.Click += new System.EventHandler(this.testToolStripMenuItem_Click);
            // 
            // createTriggerToolStripMenuItem
            // 
            this.createTriggerToolStripMenuItem.AutoSize = false;
            this.createTriggerToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.createTriggerToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.createTriggerToolStripMenuItem.Name = "createTriggerToolStripMenuItem";
            this.createTriggerToolStripMenuItem.Size = new System.Drawing.Size(220, 26);
            this.createTriggerToolStripMenuItem.Text = "Create Trigger";
            this.createTriggerToolStripMenuItem.ToolTipText = "Clcik to create DB trigger that will add new QUEUE entry after each insert to this" +
                " table";
            this.createTriggerToolStripMenuItem.Click += new System.EventHandler(this.createTriggerToolStripMenuItem_Click);
            // 
            // deleteTriggerToolStripMenuItem
            // 
            this.deleteTriggerToolStripMenuItem.AutoSize = false;
            this.deleteTriggerToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.deleteTriggerToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.deleteTriggerToolStripMenuItem.Name = "deleteTriggerToolStripMenuItem";
            this.deleteTriggerToolStripMenuItem.Size = new System.Drawing.Size(200, 26);
            this.deleteTriggerToolStripMenuItem.Text = "Delete Trigger";
            this.deleteTriggerToolStripMenuItem.ToolTipText = "Clcik to remove DB trigger that will add new QUEUE entry after each insert to this" +
                " table (if exists)";
            this.deleteTriggerToolStripMenuItem.Click += new System.EventHandler(this.deleteTriggerToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(170, 6);
            // 
            // switchSourceStripMenuItem
            // 
            this.switchSourceStripMenuItem.AutoSize = false;
            this.switchSourceStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.switchSourceStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.switchSourceStripMenuItem.Name = "switchSourceStripMenuItem";
            this.switchSourceStripMenuItem.Size = new System.Drawing.Size(200, 26);
            this.switchSourceStripMenuItem.Text = "DICOM mapping";
            this.switchSourceStripMenuItem.Click += new System.EventHandler(this.switchSourceStripMenuItem_Click);
            // 
            // configurationToolStripMenuItem
            // 
            this.configurationToolStripMenuItem.ForeColor = System.Drawing.Color.White;
            this.configurationToolStripMenuItem.Name = "configurationToolStripMenuItem";
            this.configurationToolStripMenuItem.Size = new System.Drawing.Size(106, 21);
            this.configurationToolStripMenuItem.Text = "Configuration";
            this.configurationToolStripMenuItem.Click += new System.EventHandler(this.configurationToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutHL7ToolStripMenuItem,
            this.userManualToolStripMenuItem,
            this.supportPortalToolStripMenuItem,
            this.registerToolStripMenuItem,
            this.saveMyConfigurationToolStripMenuItem,
            this.restoreMyConfigurationToolStripMenuItem});
            this.helpToolStripMenuItem.ForeColor = System.Drawing.Color.White;
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(49, 21);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutHL7ToolStripMenuItem
            // 
            this.aboutHL7ToolStripMenuItem.AutoSize = false;
            this.aboutHL7ToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.aboutHL7ToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.aboutHL7ToolStripMenuItem.Name = "aboutHL7ToolStripMenuItem";
            this.aboutHL7ToolStripMenuItem.Size = new System.Drawing.Size(274, 26);
            this.aboutHL7ToolStripMenuItem.Text = "About ZiKiT Mapping application";
            this.aboutHL7ToolStripMenuItem.Click += new System.EventHandler(this.aboutHL7ToolStripMenuItem_Click);
            // 
            // userManualToolStripMenuItem
            // 
            this.userManualToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.userManualToolStripMenuItem.Name = "userManualToolStripMenuItem";
            this.userManualToolStripMenuItem.Size = new System.Drawing.Size(256, 22);
            this.userManualToolStripMenuItem.Text = "User manual";
            this.userManualToolStripMenuItem.Click += new System.EventHandler(this.userManualToolStripMenuItem_Click);
            // 
            // supportPortalToolStripMenuItem
            // 
            this.supportPortalToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.supportPortalToolStripMenuItem.Name = "supportPortalToolStripMenuItem";
            this.supportPortalToolStripMenuItem.Size = new System.Drawing.Size(256, 22);
            this.supportPortalToolStripMenuItem.Text = "Support portal";
            this.supportPortalToolStripMenuItem.Click += new System.EventHandler(this.supportPortalToolStripMenuItem_Click);
            // 
            // registerToolStripMenuItem
            // 
            this.registerToolStripMenuItem.AutoSize = false;
            this.registerToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.registerToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.registerToolStripMenuItem.Name = "registerToolStripMenuItem";
            this.registerToolStripMenuItem.Size = new System.Drawing.Size(274, 26);
            this.registerToolStripMenuItem.Text = "Register";
            this.registerToolStripMenuItem.Click += new System.EventHandler(this.registerToolStripMenuItem_Click);
            // 
            // saveMyConfigurationToolStripMenuItem
            // 
            this.saveMyConfigurationToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.saveMyConfigurationToolStripMenuItem.Name = "saveMyConfigurationToolStripMenuItem";
            this.saveMyConfigurationToolStripMenuItem.Size = new System.Drawing.Size(256, 22);
            this.saveMyConfigurationToolStripMenuItem.Text = "Save my configuration";
            this.saveMyConfigurationToolStripMenuItem.Click += new System.EventHandler(this.saveMyConfigurationToolStripMenuItem_Click);
            // 
            // restoreMyConfigurationToolStripMenuItem
            // 
            this.restoreMyConfigurationToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.restoreMyConfigurationToolStripMenuItem.Name = "restoreMyConfigurationToolStripMenuItem";
            this.restoreMyConfigurationToolStripMenuItem.Size = new System.Drawing.Size(256, 22);
            this.restoreMyConfigurationToolStripMenuItem.Text = "Restore my configuration";
            this.restoreMyConfigurationToolStripMenuItem.Click += new System.EventHandler(this.restoreMyConfigurationToolStripMenuItem_Click);
            // 
            // ttMain
            // 
            this.ttMain.ShowAlways = true;
            // 
            // ofd
            // 
            this.ofd.Filter = "HL7 files (*.hl7)|*.hl7|Text files (*.txt)|*.txt|All files (*.*)|*.*";
            this.ofd.Title = "Select HL7 message file to test";
            // 
            // openXMLDialog
            // 
            this.openXMLDialog.Filter = "DALVONEX ZiKiT 2020 mapping files (*.hl7kit)|*.hl7kit";
            this.openXMLDialog.Title = "Select mapping XML file";
            // 
            // saveXMLDialog
            // 
            this.saveXMLDialog.Filter = "DALVONEX ZiKiT 2020 mapping files (*.hl7kit)|*.hl7kit";
            this.saveXMLDialog.Title = "Select / create XML file to save mapping";
            // 
            // pbInbound
            // 
            this.pbInbound.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pbInbound.Image = global::HL7MappingApplication.Properties.Resources.InboundArrow;
            this.pbInbound.Location = new System.Drawing.Point(971, 3);
            this.pbInbound.Margin = new System.Windows.Forms.Padding(0);
            this.pbInbound.Name = "pbInbound";
            this.pbInbound.Size = new System.Drawing.Size(24, 24);
            this.pbInbound.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbInbound.TabIndex = 28;
            this.pbInbound.TabStop = false;
            // 
            // lblInbound
            // 
            this.lblInbound.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblInbound.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(9)))), ((int)(((byte)(40)))), ((int)(((byte)(68)))));
            this.lblInbound.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblInbound.ForeColor = System.Drawing.Color.White;
            this.lblInbound.Location = new System.Drawing.Point(912, 5);
            this.lblInbound.Margin = new System.Windows.Forms.Padding(0);
            this.lblInbound.Name = "lblInbound";
            this.lblInbound.Size = new System.Drawing.Size(62, 19);
            this.lblInbound.TabIndex = 29;
            this.lblInbound.Text = "Inbound";
            this.lblInbound.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // spFirstlevel
            // 
            this.spFirstlevel.BackColor = System.Drawing.Color.White;
            this.spFirstlevel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spFirstlevel.Location = new System.Drawing.Point(0, 33);
            this.spFirstlevel.Margin = new System.Windows.Forms.Padding(0);
            this.spFirstlevel.Name = "spFirstlevel";
            this.spFirstlevel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spFirstlevel.Panel1
            // 
            this.spFirstlevel.Panel1.BackColor = System.Drawing.Color.White;
            this.spFirstlevel.Panel1.Controls.Add(this.panel1);
            this.spFirstlevel.Panel1.Controls.Add(this.spSecondLevel);
            // 
            // spFirstlevel.Panel2
            // 
            this.spFirstlevel.Panel2.BackColor = System.Drawing.Color.White;
            this.spFirstlevel.Panel2.Controls.Add(this.messageRulesList);
            this.spFirstlevel.Panel2.Padding = new System.Windows.Forms.Padding(10, 10, 10, 0);
            this.spFirstlevel.Size = new System.Drawing.Size(1012, 685);
            this.spFirstlevel.SplitterDistance = 481;
            this.spFirstlevel.SplitterWidth = 3;
            this.spFirstlevel.TabIndex = 24;
            this.spFirstlevel.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.spFirstlevel_SplitterMoved);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Black;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 480);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1012, 1);
            this.panel1.TabIndex = 24;
            // 
            // spSecondLevel
            // 
            this.spSecondLevel.BackColor = System.Drawing.Color.White;
            this.spSecondLevel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spSecondLevel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.spSecondLevel.Location = new System.Drawing.Point(0, 0);
            this.spSecondLevel.Margin = new System.Windows.Forms.Padding(0);
            this.spSecondLevel.Name = "spSecondLevel";
            // 
            // spSecondLevel.Panel1
            // 
            this.spSecondLevel.Panel1.BackColor = System.Drawing.Color.White;
            this.spSecondLevel.Panel1.Controls.Add(this.fromMessageStructure);
            this.spSecondLevel.Panel1.Controls.Add(this.messageStructure);
            // 
            // spSecondLevel.Panel2
            // 
            this.spSecondLevel.Panel2.BackColor = System.Drawing.Color.White;
            this.spSecondLevel.Panel2.Controls.Add(this.DBStructure);
            this.spSecondLevel.Panel2.Controls.Add(this.pnlLeft);
            this.spSecondLevel.Size = new System.Drawing.Size(1012, 481);
            this.spSecondLevel.SplitterDistance = 455;
            this.spSecondLevel.SplitterWidth = 3;
            this.spSecondLevel.TabIndex = 0;
            this.spSecondLevel.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.spSecondLevel_SplitterMoved);
            // 
            // fromMessageStructure
            // 
            this.fromMessageStructure.BackColor = System.Drawing.Color.White;
            this.fromMessageStructure.ClearRulesParent = null;
            this.fromMessageStructure.Edited = false;
            this.fromMessageStructure.LoadRulesForEventTypeParent = null;
            this.fromMessageStructure.Location = new System.Drawing.Point(9, 237);
            this.fromMessageStructure.Margin = new System.Windows.Forms.Padding(0);
            this.fromMessageStructure.Name = "fromMessageStructure";
            this.fromMessageStructure.Size = new System.Drawing.Size(443, 219);
            this.fromMessageStructure.TabIndex = 22;
            // 
            // messageStructure
            // 
            this.messageStructure.BackColor = System.Drawing.Color.White;
            this.messageStructure.ClearRulesParent = null;
            this.messageStructure.DirectionText = "";
            this.messageStructure.LoadRulesForEventTypeParent = null;
            this.messageStructure.Location = new System.Drawing.Point(0, 0);
            this.messageStructure.Margin = new System.Windows.Forms.Padding(0);
            this.messageStructure.Name = "messageStructure";
            this.messageStructure.Size = new System.Drawing.Size(455, 237);
            this.messageStructure.TabIndex = 21;
            // 
            // DBStructure
            // 
            this.DBStructure.AllowDrop = true;
            this.DBStructure.BackColor = System.Drawing.Color.White;
            this.DBStructure.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DBStructure.Location = new System.Drawing.Point(1, 0);
            this.DBStructure.Margin = new System.Windows.Forms.Padding(0);
            this.DBStructure.Name = "DBStructure";
            this.DBStructure.Size = new System.Drawing.Size(553, 481);
            this.DBStructure.TabIndex = 22;
            // 
            // pnlLeft
            // 
            this.pnlLeft.BackColor = System.Drawing.Color.Black;
            this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(1, 481);
            this.pnlLeft.TabIndex = 24;
            // 
            // messageRulesList
            // 
            this.messageRulesList.AllowDrop = true;
            this.messageRulesList.AutoScroll = true;
            this.messageRulesList.BackColor = System.Drawing.Color.White;
            this.messageRulesList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.messageRulesList.Location = new System.Drawing.Point(10, 10);
            this.messageRulesList.Margin = new System.Windows.Forms.Padding(0);
            this.messageRulesList.Name = "messageRulesList";
            this.messageRulesList.Size = new System.Drawing.Size(992, 191);
            this.messageRulesList.TabIndex = 0;
            // 
            // lblExpirationDays
            // 
            this.lblExpirationDays.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(9)))), ((int)(((byte)(40)))), ((int)(((byte)(68)))));
            this.lblExpirationDays.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblExpirationDays.ForeColor = System.Drawing.Color.Red;
            this.lblExpirationDays.Location = new System.Drawing.Point(289, 4);
            this.lblExpirationDays.Name = "lblExpirationDays";
            this.lblExpirationDays.Size = new System.Drawing.Size(374, 22);
            this.lblExpirationDays.TabIndex = 47;
            this.lblExpirationDays.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // sfdZip
            // 
            this.sfdZip.Filter = "ZIP files (*.zip)|*.zip";
            // 
            // ofdZip
            // 
            this.ofdZip.Filter = "Zip files (*.zip)|*.zip";
            this.ofdZip.Title = "Select configuration ZIP file";
            // 
            // MainFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.Gainsboro;
            this.ClientSize = new System.Drawing.Size(1012, 718);
            this.Controls.Add(this.lblExpirationDays);
            this.Controls.Add(this.pbInbound);
            this.Controls.Add(this.lblInbound);
            this.Controls.Add(this.spFirstlevel);
            this.Controls.Add(this.mnuMain);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.mnuMain;
            this.MinimumSize = new System.Drawing.Size(970, 580);
            this.Name = "MainFrm";
            this.Text = "ZiKiT Mapping";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFrm_FormClosing);
            this.Load += new System.EventHandler(this.MainFrm_Load);
            this.Resize += new System.EventHandler(this.MainFrm_Resize);
            this.mnuMain.ResumeLayout(false);
            this.mnuMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbInbound)).EndInit();
            this.spFirstlevel.Panel1.ResumeLayout(false);
            this.spFirstlevel.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spFirstlevel)).EndInit();
            this.spFirstlevel.ResumeLayout(false);
            this.spSecondLevel.Panel1.ResumeLayout(false);
            this.spSecondLevel.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spSecondLevel)).EndInit();
            this.spSecondLevel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

    }
}
