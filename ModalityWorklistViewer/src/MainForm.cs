/*
 * Provides the main window of a modality worklist browser, with tabs for scheduled procedures,
 * patients, studies and an about page. The constructor reads a connection string from a
 * configuration file beside the executable and builds a data layer; every query, edit and delete
 * then goes through that object, which is also handed to the edit dialogs. Each list tab follows
 * the same flow: a Load method copies the filter controls into a reused search-parameter object
 * and fetches the full result list. A paging method then sizes pages from the grid height and
 * resets to page 1, and a show method binds one page slice to the grid. The patients and studies
 * tabs are loaded lazily the first time they are selected; the procedures list loads once the form
 * is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

using ModalityWorklistViewer.Properties;
using CommonControls;


using System.Drawing;


namespace ModalityWorklistViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Each flag records whether one advanced filter panel is expanded; all start true in the
        /// constructor, and each caption click toggles its flag and sets the panel height and icon
        /// to match.
        /// </summary>
        private bool _AdvancedExpanded;
        private bool _AdvancedPatientsExpanded;
        private bool _AdvancedStudiesExpanded;

        /// <summary>
        /// Kept so that the load-time error message can show the string that failed.
        /// </summary>
        private string _ConnStr;
        /// <summary>
        /// Built by the factory from the connection string and provider name; every query and edit
        /// on every tab goes through this one instance.
        /// </summary>
        private Browser_DAL _Browser_DAL;
        /// <summary>
        /// Filled in MainForm_Load with a blank entry at index 0; the same list is the data source
        /// of both modality combo boxes.
        /// </summary>
        private ModalityCodes _ModalityCodes;

        /// <summary>
        /// Holds the full result of the last successful procedures query and stays null until one
        /// succeeds; _CurrentPageEntries is only the slice bound to the grid.
        /// </summary>
        private List<MWLEntry> _AllEntries;
        private List<MWLEntry> _CurrentPageEntries;
        /// <summary>
        /// Created once and overwritten field by field on each LoadList, so any field not reset
        /// there keeps its value from the previous search.
        /// </summary>
        private MWLSearchParemeters _MWLSearchParemeters;

        /// <summary>
        /// Studies results and filters, paged in the same full-list and page-slice way as the
        /// procedures.
        /// </summary>
        private List<StudyEntry> _AllStudiesEntries;
        private List<StudyEntry> _CurrentPageStudiesEntries;
        private StudySearchParemeters _StudySearchParemeters;

        /// <summary>
        /// Patients results and filters; LoadPatientsList fills the full list and
        /// ShowCurrentPatientsPage builds the slice.
        /// </summary>
        private List<PatientEntry> _AllPatientsEntries;
        private List<PatientEntry> _CurrentPagePatientsEntries;
        private PatientSearchParemeters _PatientSearchParemeters;

        private IContainer components;

        private Panel pnlMWLPages;
        private HL7IconButton btnDelete;
        private HL7IconButton btnInsert;
        private Panel pnlAdvanced;
        private Label lblAdvancedCaption;
        private Panel pnlAdvOptions;
        private TextBox AccNoEdit;
        private TextBox PatNameEdit;
        private TextBox StationNameEdit;
        private HL7ComboBox comboBoxModality;
        private Label label8;
        private Label label5;
        private Label label4;
        private HL7IconButton btnClearQuery;
        private HL7IconButton btnRunQuery;
        private Label label7;
        private Label label2;
        private HL7Grid dgvMain;
        private Label lblPages;
        private HL7IconButton btnNextPage;
        private HL7IconButton btnPrevPage;
        private ComboBox cbRPDescriptions;
        private Label label9;
        private CheckBox checkDateFrom;
        private CheckBox checkDateTo;
        private DateTimePicker dateEndDate;
        private DateTimePicker dateStartDate;
        private Label label10;
        private Label label6;
        private Label label1;
        private HL7ComboBox cbPeriod;
        private HL7IconButton btnDuplicate;
        private Label label3;
        private HL7ComboBox cbStatus;

        private DataGridViewTextBoxColumn clmPatId;
        private DataGridViewTextBoxColumn clmServReqId;
        private DataGridViewTextBoxColumn clmReqProcId;
        private DataGridViewTextBoxColumn clmShedStepId;
        private DataGridViewTextBoxColumn clmPatientName;
        private DataGridViewTextBoxColumn clmPatientId;
        private DataGridViewTextBoxColumn clmPatientBirthDate;
        private DataGridViewTextBoxColumn clmPatientSex;
        private DataGridViewTextBoxColumn clmAccessionNumber;
        private DataGridViewTextBoxColumn clmRequestingService;
        private DataGridViewTextBoxColumn clmReferringPhysician;
        private DataGridViewTextBoxColumn clmRequestingPhysician;
        private DataGridViewTextBoxColumn clmStudyInstanceUid;
        private DataGridViewTextBoxColumn clmReqProcDesc;
        private DataGridViewTextBoxColumn clmRequiredProcedureId;
        private DataGridViewTextBoxColumn clmModality;
        private DataGridViewTextBoxColumn clmScheduledStationAETitle;
        private DataGridViewTextBoxColumn clmStartDate;
        private DataGridViewTextBoxColumn clmPerformingPhysician;
        private DataGridViewTextBoxColumn clmStepDescription;
        private DataGridViewTextBoxColumn clmStepId;
        private DataGridViewTextBoxColumn pps_status;
        private DataGridViewTextBoxColumn pps_desc;
        private DataGridViewTextBoxColumn pps_start_date_timeDT;
        private DataGridViewTextBoxColumn pps_end_date_timeDT;
        private TextBox PatIDEdit;
        private TabControl tcMain;
        private TabPage tpProcedures;
        private TabPage tpPatients;
        private TabPage tpAbout;
        private TabPage tpStudies;
        private Label label11;
        private PictureBox pbAboutText;
        private Panel panel1;
        private LinkLabel linkLabel1;
        private Label label12;
        private PictureBox pbLogo;
        private Label label13;
        private ToolTip tt;
        private Panel pnlAbout;
        private HL7Grid dgvPatients;
        private Panel pnlPatientsPages;
        private HL7IconButton btnNewProcForPatient;
        private Label lblPatientsPages;
        private HL7IconButton btnPatientsNextPage;
        private HL7IconButton btnPatientsPrevPage;
        private HL7IconButton btnDeletePatient;
        private HL7IconButton btnCreatePatient;
        private Panel pnlAdvancedPatients;
        private Panel pnlAdvOptionsPatients;
        private TextBox txtPatientsPatId;
        private TextBox txtPatientsPatName;
        private Label label21;
        private Label label22;
        private HL7IconButton btnClearPatientsQuery;
        private HL7IconButton btnRunPatientsQuery;
        private Label lblAdvancedCaptionPatients;
        private HL7Grid dgvStudies;
        private Panel pnlStudiesPages;
        private Label lblStudiesPages;
        private HL7IconButton btnStudiesNextPage;
        private HL7IconButton btnStudiesPrevPage;
        private Panel pnlAdvancedStudies;
        private Panel pnlAdvOptionsStudies;
        private HL7ComboBox cbStudiesPatSex;
        private Label label28;
        private CheckBox chbStudiesPatBD;
        private CheckBox chbStudiesDateTo;
        private DateTimePicker dateStudiesEndDate;
        private DateTimePicker dateStudiesPatBD;
        private Label label29;
        private Label label30;
        private TextBox txtStudiesPatId;
        private TextBox txtStudiesPatName;
        private HL7ComboBox comboBoxStudiesModality;
        private Label label32;
        private Label label33;
        private Label label34;
        private HL7IconButton btnClearStudiesQuery;
        private HL7IconButton btnRunStudiesQuery;
        private Label label35;
        private Label lblAdvancedCaptionStudies;
        private HL7ComboBox cbPatientsPatSex;
        private Label label16;
        private CheckBox chbPatientsPatBD;
        private DateTimePicker datePatientsPatBD;
        private Label label17;
        private TextBox txtStudiesAccNum;
        private Label label15;
        private CheckBox chbStudiesDateFrom;
        private DateTimePicker dateStudiesStartDate;

        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn30;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn31;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn32;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn33;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn43;
        private DataGridViewTextBoxColumn clmStudyTime;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn34;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn38;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn41;
        private DataGridViewTextBoxColumn clmNumberOfSeries;
        private DataGridViewTextBoxColumn clmNumberOfImages;
        private DataGridViewTextBoxColumn clmPatientOrigin;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn7;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn8;

        private HL7ComboBox cbPatientOrigin;
        private Label label14;
        private HL7IconButton btnUserManual;
        private HL7IconButton hL7IconButton1;
        private HL7IconButton btnSaveConfiguration;
        private FolderBrowserDialog fbd;
        private Panel panel2;
        private SaveFileDialog sfdZip;
        private HL7IconButton btnRestoreConfiguration;
        private OpenFileDialog ofdZip;
        private HL7IconButton btnImportCsv;
        private OpenFileDialog ofd;

        /// <summary>
        /// Cleared after the first load of each tab, so later tab switches keep the grid as it was
        /// instead of querying again.
        /// </summary>
        private bool _PatientsFirstTime = true;
        private bool _StudiesFirstTime = true;

        /// <summary>
        /// Procedures paging state: page numbers are 1-based, and _PageSize is recomputed from the
        /// grid height each time SetPaging runs.
        /// </summary>
        private int _TotalPageCount = 1;
        private int _PageSize = 1;
        private int _CurrentPageNumber = 1;

        /// <summary>
        /// Patients paging state, handled the same way as the procedures paging fields.
        /// </summary>
        private int _TotalPatientsPageCount = 1;
        private int _PagePatientsSize = 1;
        private int _CurrentPatientsPageNumber = 1;



        /// <summary>
        /// Studies paging state, starting at page 1 of 1 until the studies list is first loaded.
        /// </summary>
        private int _TotalStudiesPageCount = 1;
        private int _PageStudiesSize = 1;
        private int _CurrentStudiesPageNumber = 1;


        /// <summary>
        /// Builds the controls, reads the connection settings and creates the data layer and empty
        /// search objects; no query runs here, so the grid is filled only after MainForm_Shown.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            _AdvancedExpanded = true;
            _AdvancedPatientsExpanded = true;
            _AdvancedStudiesExpanded = true;

            // The first command-line argument is the path of the running program, used to find its
            // folder.
            string sExePath = Environment.GetCommandLineArgs()[0];
            // The connection settings are read from this program's configuration file in its
            // folder. Everything after the last backslash of the running path is cut off and the
            // file name is appended, e.g. "C:\App\Viewer.exe" becomes "C:\App\" plus that name.
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(Path.Combine((sExePath.Remove(sExePath.LastIndexOf("\\") + 1)), "ObtaTorWorklistManager.exe"));

            // If the named connection string is absent, the collection indexer returns null and
            // this line throws, so the form cannot be created.
            _ConnStr = config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString;
            string sProvider = config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName;

            // The provider name is passed with the string so the factory can choose the matching
            // data-layer class; LoadList later tests for the MSSQL class.
            _Browser_DAL = Browser_DAL_FACTORY.createDataLayer(_ConnStr, sProvider);

            // Only the page lists are created here; the full-result lists stay null so the paging
            // methods can tell that nothing has loaded yet.
            _CurrentPageEntries = new List<MWLEntry>();
            _MWLSearchParemeters = new MWLSearchParemeters();

            _CurrentPageStudiesEntries = new List<StudyEntry>();
            _StudySearchParemeters = new StudySearchParemeters();

            _CurrentPagePatientsEntries = new List<PatientEntry>();
            _PatientSearchParemeters = new PatientSearchParemeters();
        }

        /// <summary>
        /// Sets up the version tooltip, the modality and description lists and the default filters,
        /// and disables the editing controls when the connection is invalid.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            String sVerInfo = "n/a";

            // The version text comes from the informational-version attribute of the assembly
            // holding the About type, with "n/a" kept when that attribute is missing.
            System.Reflection.AssemblyInformationalVersionAttribute
                 info = Attribute.GetCustomAttribute
                    (System.Reflection.Assembly.GetAssembly(typeof(About)),
                    typeof(System.Reflection.AssemblyInformationalVersionAttribute)) as System.Reflection.AssemblyInformationalVersionAttribute;
            if (info != null)
            {
                sVerInfo = info.InformationalVersion;
            }

            // Centers the about panel once before any resize event fires.
            MainForm_Resize(null, null);

            tt.SetToolTip(pbLogo, sVerInfo);

            // With an invalid connection the message includes the connection string, and the
            // editing and paging controls are turned off; MainForm_Shown checks the same flag and
            // skips the first load.
            if (!_Browser_DAL.ConnectionValid)
            {
                MessageBox.Show("Connection string is not valid!!!\r\n" +
                    _ConnStr
                    );

                lblAdvancedCaption.Enabled = false;

                btnDelete.Enabled = false;
                btnInsert.Enabled = false;

                btnNextPage.Visible = false;
                btnPrevPage.Visible = false;
                lblPages.Visible = false;
            }

            _ModalityCodes = new ModalityCodes("ModalityCodes.txt");

            // The blank entry gives an item meaning no modality filter; because both combos share
            // this list, one insert serves both, and btnClearQuery_Click selects it by index 0.
            ModalityCodeEntry oEmptyRec = new ModalityCodeEntry();
            _ModalityCodes.ModalityCodeEntries.Insert(0, oEmptyRec);

            comboBoxModality.DataSource = _ModalityCodes.ModalityCodeEntries;
            comboBoxModality.ValueMember = "Code";
            comboBoxModality.DisplayMember = "Description";

            comboBoxStudiesModality.DataSource = _ModalityCodes.ModalityCodeEntries;
            comboBoxStudiesModality.ValueMember = "Code";
            comboBoxStudiesModality.DisplayMember = "Description";

            // The HL7ComboBox asks these handlers for each item's display text by index.
            comboBoxModality.GetItemValuesHandler = comboBoxModalityGetItemValues;

            comboBoxStudiesModality.GetItemValuesHandler = comboBoxModalityStudiesGetItemValues;


            // The procedure-description combo is filled directly from the database through the
            // data layer.
            cbRPDescriptions.DataSource = _Browser_DAL.GetProcedureDescriptions();

            // Combo indexes are cast to and from SearchPeriod, so the order of the period items
            // must match the enum order; status index 1 is the default status filter.
            cbPeriod.SelectedIndex = (int)SearchPeriod.Today;
            cbStatus.SelectedIndex = 1;
        }

        /// <summary>
        /// The first procedures load runs here, after the form is shown, and only when the
        /// connection was found valid.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            if (_Browser_DAL.ConnectionValid == true)
            {
                LoadList();
            }
        }

        /// <summary>
        /// Centers the about panel in its tab page with integer halves, e.g. a 800-wide tab and a
        /// 400-wide panel give Left = 200; paging is not recalculated here.
        /// </summary>
        private void MainForm_Resize(object sender, EventArgs e)
        {
            pnlAbout.Top = (tpAbout.Height - pnlAbout.Height) / 2;
            pnlAbout.Left = (tpAbout.Width - pnlAbout.Width) / 2;
        }

        private void btnAbout_Click(object sender, EventArgs e)
        {
            About oAbout = new About();
            oAbout.ShowDialog();
        }


        /// <summary>
        /// Returns the Description of the procedures-tab combo item at Idx and reports every item
        /// as enabled and not in use; it returns an empty string while no codes are loaded.
        /// </summary>
        private string comboBoxModalityGetItemValues(int Idx, out bool IsInUse, out bool IsEnabled)
        {
            IsInUse = false;
            IsEnabled = true;

            if (_ModalityCodes != null && _ModalityCodes.ModalityCodeEntries.Count > 0)
                return (comboBoxModality.Items[Idx] as ModalityCodeEntry).Description;
            else return "";
        }

        /// <summary>
        /// Same lookup as comboBoxModalityGetItemValues, but reading items from the studies-tab
        /// modality combo.
        /// </summary>
        private string comboBoxModalityStudiesGetItemValues(int Idx, out bool IsInUse, out bool IsEnabled)
        {
            IsInUse = false;
            IsEnabled = true;

            if (_ModalityCodes != null && _ModalityCodes.ModalityCodeEntries.Count > 0)
                return (comboBoxStudiesModality.Items[Idx] as ModalityCodeEntry).Description;
            else return "";
        }

        /// <summary>
        /// Opens the edit dialog with no entry and the flag false; the list is reloaded only when
        /// the dialog returns OK.
        /// </summary>
        private void btnInsert_Click(object sender, EventArgs e)
        {
            EditForm oEditForm = new EditForm(_Browser_DAL, null, false );
            if (oEditForm.ShowDialog() == DialogResult.OK)
            {
                LoadList();
            }
        }

        /// <summary>
        /// Toggles the procedures filter panel between 160 and 5 pixels high; the Collapse icon
        /// shows while it is open, and since the flag starts true, the first click collapses it.
        /// </summary>
        private void lblAdvancedCaption_Click(object sender, EventArgs e)
        {
            _AdvancedExpanded = !_AdvancedExpanded;
            if (_AdvancedExpanded)
            {
                lblAdvancedCaption.Image = Resources.Collapse;
                pnlAdvanced.Height = 160;


            }
            else
            {
                lblAdvancedCaption.Image = Resources.Expand;
                pnlAdvanced.Height = 5;
            }
        }

        /// <summary>
        /// Opens the selected procedure for editing; nothing happens when no row is selected or the
        /// grid is unbound.
        /// </summary>
        private void dgvMain_DoubleClick(object sender, EventArgs e)
        {
            MWLEntry oMWLEntry = GetSelectedEntry();
            if (oMWLEntry != null)
            {
                EditForm oEditForm = new EditForm(_Browser_DAL, oMWLEntry, false);
                if (oEditForm.ShowDialog() == DialogResult.OK)
                {
                    LoadList();
                }
            }
        }

        /// <summary>
        /// Deletes only after a Yes answer; the data layer reports failure through its return value
        /// and the ref message, which is then shown to the user.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            MWLEntry oEntry = GetSelectedEntry();
            if (oEntry != null)
            {
                if (MessageBox.Show("Are you sure?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    string sExceptionMessage = string.Empty;
                    if (_Browser_DAL.DeleteMWLEntry(oEntry, ref sExceptionMessage))
                    {
                        LoadList();
                    }
                    else
                    {
                        MessageBox.Show("Delete failed. \r\n"+ sExceptionMessage);
                    }
                }
            }
        }

        /// <summary>
        /// No bound check here: ShowCurrentPage disables Next on the last page and Prev on page 1,
        /// which keeps the page number in range.
        /// </summary>
        private void btnNextPage_Click(object sender, EventArgs e)
        {
            _CurrentPageNumber++;
            ShowCurrentPage();
        }

        private void btnPrevPage_Click(object sender, EventArgs e)
        {
            _CurrentPageNumber--;
            ShowCurrentPage();
        }

        /// <summary>
        /// Resets the text, modality, period and date filters and runs the query again; the
        /// description and status combos keep their values.
        /// </summary>
        private void btnClearQuery_Click(object sender, EventArgs e)
        {
            AccNoEdit.Text = string.Empty;
            PatIDEdit.Text = string.Empty;
            PatNameEdit.Text = string.Empty;
            StationNameEdit.Text = string.Empty;
            comboBoxModality.SelectedIndex = 0;
            cbPeriod.SelectedIndex = (int)SearchPeriod.Today;
            checkDateFrom.Checked = false;
            checkDateTo.Checked = false;
            dateStartDate.Value = DateTime.Now;
            dateEndDate.Value = DateTime.Now;
            LoadList();
        }

        private void btnRunQuery_Click(object sender, EventArgs e)
        {
            LoadList();
        }

        /// <summary>
        /// Passes the selected entry with the flag true, unlike the edit path, and reloads on OK.
        /// </summary>
        private void btnDuplicate_Click(object sender, EventArgs e)
        {
            MWLEntry oMWLEntry = GetSelectedEntry();
            if (oMWLEntry != null)
            {
                EditForm oEditForm = new EditForm(_Browser_DAL, oMWLEntry, true );
                if (oEditForm.ShowDialog() == DialogResult.OK)
                {
                    LoadList();
                }
            }
        }

        /// <summary>
        /// Loads the patients or studies tab only the first time it is selected, after setting that
        /// tab's default filters.
        /// </summary>
        private void tcMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tcMain.SelectedTab == tpPatients )
            {
                if (_PatientsFirstTime)
                {
                    // The origin must be set before loading, because LoadPatientsList reads this
                    // index and casts it to Origin.
                    cbPatientOrigin.SelectedIndex = (int)Origin.DICOM_FILES;
                    LoadPatientsList();
                    _PatientsFirstTime = false;
                }
                return;
            }


            if (tcMain.SelectedTab == tpStudies)
            {
                if (_StudiesFirstTime)
                {
                    // The first studies search spans from one day back to whatever date the end
                    // picker holds.
                    chbStudiesDateFrom.Checked = true;
                    dateStudiesStartDate.Value = DateTime.Now.AddDays(-1);

                    chbStudiesDateTo.Checked = true;

                    LoadStudiesList();
                    _StudiesFirstTime = false;
                }
                return;
            }
        }

        /// <summary>
        /// Copies the procedures filters into the reused parameter object, fetches all matching
        /// entries, then shows page 1.
        /// </summary>
        private void LoadList()
        {
            // Both date flags are cleared first because the parameter object is reused, so an
            // unchecked box must not keep the previous search's date.
            _MWLSearchParemeters.IsFromDate = false;
            _MWLSearchParemeters.IsToDate = false;
            _MWLSearchParemeters.AccessionNumber = AccNoEdit.Text.Trim();
            _MWLSearchParemeters.PatientId = PatIDEdit.Text.Trim();
            _MWLSearchParemeters.PatientName = PatNameEdit.Text.Trim();
            _MWLSearchParemeters.ScheduledStationAETitle = StationNameEdit.Text.Trim();
            _MWLSearchParemeters.RequestedProcedureDescription = cbRPDescriptions.Text.Trim();
            // The status text is trimmed and upper-cased before it is sent.
            _MWLSearchParemeters.status = cbStatus.Text.Trim().ToUpper();

             

            // SelectedValue is the Code of the chosen modality entry; when nothing is selected the
            // filter is an empty string.
            if (comboBoxModality.SelectedValue != null)
                _MWLSearchParemeters.Modality = comboBoxModality.SelectedValue.ToString();
            else
                _MWLSearchParemeters.Modality = string.Empty;

            if (checkDateFrom.Checked == true)
            {
                _MWLSearchParemeters.IsFromDate = true;
                _MWLSearchParemeters.FromDate = dateStartDate.Value;
            }

            if (checkDateTo.Checked == true)
            {
                _MWLSearchParemeters.IsToDate = true;
                _MWLSearchParemeters.ToDate = dateEndDate.Value;
            }

            // The period applies only when neither date box is checked; otherwise the combo is set
            // to None and the Period field keeps its earlier value.
            if (checkDateFrom.Checked == false && checkDateTo.Checked == false)
            {
                _MWLSearchParemeters.Period = (SearchPeriod)cbPeriod.SelectedIndex;
            }
            else
            {
                cbPeriod.SelectedIndex = (int)SearchPeriod.None;
            }

            try
            {
                // If the fetch throws, _AllEntries keeps the result of the previous load, so the
                // grid shows the last successful list.
                _AllEntries = _Browser_DAL.GetMWLList(_MWLSearchParemeters).MWLEntries;
            }
            catch (Exception oExp)
            {
                // For the MSSQL data layer, an error text containing "WORKLIST_VIEW" opens the
                // database update dialog, and the query is retried once afterwards; other errors
                // are only shown.
                if ((_Browser_DAL is Browser_MSSQL_DAL ) && oExp.Message.Contains("WORKLIST_VIEW"))
                {
                    UpdateDBForm  oUpdateDBForm = new UpdateDBForm(_Browser_DAL);
                    oUpdateDBForm.ShowDialog();
                    try
                    {
                        _AllEntries = _Browser_DAL.GetMWLList(_MWLSearchParemeters).MWLEntries;
                    }
                    catch (Exception oExp2)
                    {
                        MessageBox.Show(oExp2.Message);
                    }
                } else
                    MessageBox.Show(oExp.Message);
            }

            // Every new query starts again at page 1.
            _CurrentPageNumber = 1;
            SetPaging();
            ShowCurrentPage();
        }

        /// <summary>
        /// The selected row's index points into the current page list bound to the grid, not into
        /// _AllEntries; it returns null when the grid is unbound or nothing is selected.
        /// </summary>
        private MWLEntry GetSelectedEntry()
        {
            if (dgvMain.DataSource != null)
            {
                if (dgvMain.SelectedRows != null && dgvMain.SelectedRows.Count > 0)
                {
                    int iIndex = dgvMain.SelectedRows[0].Index;
                    return (dgvMain.DataSource as List<MWLEntry>)[iIndex];
                }
            }
            return null;
        }

        /// <summary>
        /// Page size is the number of 22-pixel rows that fit after 60 pixels are set aside, e.g.
        /// height 500 gives 440 / 22 = 20; a grid under 82 pixels high still gets 1.
        /// </summary>
        private void CalculatePageSize()
        {
            _PageSize = Math.Max(1, (dgvMain.Height - 60) / 22);
        }

        /// <summary>
        /// Hides the paging controls when no list has loaded; otherwise it recalculates the page
        /// size and page count and shows page 1.
        /// </summary>
        private void SetPaging()
        {
            if (_AllEntries == null)
            {
                btnPrevPage.Visible = false;
                btnNextPage.Visible = false;
                lblPages.Visible = false;
            }
            else
            {
                CalculatePageSize();
                // Rounds up, e.g. 45 entries at 20 per page give 2.25, so 3 pages; an empty list
                // gives 0 pages, and the paging controls stay hidden.
                _TotalPageCount = (int)Math.Ceiling(((decimal)_AllEntries.Count / _PageSize));

                if (_TotalPageCount <= 1)
                {
                    btnPrevPage.Visible = false;
                    btnNextPage.Visible = false;
                    lblPages.Visible = false;
                }
                else
                {
                    btnPrevPage.Visible = true;
                    btnNextPage.Visible = true;
                    lblPages.Visible = true;
                }
                _CurrentPageNumber = 1;
                ShowCurrentPage();
            }
        }

        /// <summary>
        /// Copies the entries of the current page into a new list, e.g. page 3 at size 20 reads
        /// indexes 40 to 59 and stops early at the end of a 45-entry list, leaving 5.
        /// </summary>
        private void ShowCurrentPage()
        {
            if (_AllEntries != null)
            {
                _CurrentPageEntries = new List<MWLEntry>();
                for (int i = (_CurrentPageNumber - 1) * _PageSize; i < _CurrentPageNumber * _PageSize; i++)
                {
                    if (i >= _AllEntries.Count)
                        break;
                    _CurrentPageEntries.Add(_AllEntries[i]);
                }

                // A new list is filled on every page change: Mono's grid keeps the current row of
                // a list bound again, past the end of a shorter one. DataSource is set to null first.
                dgvMain.DataSource = null;
                dgvMain.AutoGenerateColumns = false;
                // An empty page leaves the grid unbound, so GetSelectedEntry returns null and
                // edit, duplicate and delete do nothing.
                if(_CurrentPageEntries.Count >0)
                {
                    dgvMain.DataSource = _CurrentPageEntries;
                }

                // Shows text such as "Page 2 of 3"; the two Enabled settings are what keep the
                // Prev and Next handlers inside 1 to _TotalPageCount.
                lblPages.Text = "Page " + _CurrentPageNumber.ToString() + " of " + _TotalPageCount.ToString();
                btnPrevPage.Enabled = (_CurrentPageNumber > 1);
                btnNextPage.Enabled = (_CurrentPageNumber < _TotalPageCount);
            }
        }

        /// <summary>
        /// Toggles the patients filter panel between 75 and 5 pixels high, with the same icon rule
        /// as the procedures panel.
        /// </summary>
        private void lblAdvancedCaptionPatients_Click(object sender, EventArgs e)
        {
            _AdvancedPatientsExpanded = !_AdvancedPatientsExpanded;
            if (_AdvancedPatientsExpanded)
            {
                lblAdvancedCaptionPatients.Image = Resources.Collapse;
                pnlAdvancedPatients.Height = 75;
            }
            else
            {
                lblAdvancedCaptionPatients.Image = Resources.Expand;
                pnlAdvancedPatients.Height = 5;
            }
        }

        /// <summary>
        /// Clears the patient filters back to their empty values and reloads the list.
        /// </summary>
        private void btnClearPatientsQuery_Click(object sender, EventArgs e)
        {
            txtPatientsPatName.Text = string.Empty;
            txtPatientsPatId.Text = string.Empty;
            cbPatientsPatSex.SelectedIndex = 0;
            chbPatientsPatBD.Checked = false;
            datePatientsPatBD.Value = DateTime.Now;
            LoadPatientsList();
        }

        private void btnRunPatientsQuery_Click(object sender, EventArgs e)
        {
            LoadPatientsList();
        }

        /// <summary>
        /// Shows the new-procedure button only while a patient entry is selected; -1 stands for no
        /// selection.
        /// </summary>
        private void dgvPatients_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            int iPatId = -1;
            PatientEntry oPatientEntry = GetPatientSelectedEntry();
            if (oPatientEntry != null)
            {
                iPatId = oPatientEntry.PatId;
            }
            btnNewProcForPatient.Visible = (iPatId != -1);
        }

        /// <summary>
        /// Opens the selected patient in the patient dialog and reloads the patients list on OK.
        /// </summary>
        private void dgvPatients_DoubleClick(object sender, EventArgs e)
        {
            PatientEntry oPatientEntry = GetPatientSelectedEntry();
            if (oPatientEntry != null)
            {
                PatientForm oPatientForm = new PatientForm(_Browser_DAL, oPatientEntry);
                if (oPatientForm.ShowDialog() == DialogResult.OK)
                {
                    LoadPatientsList();
                }
            }
        }

        /// <summary>
        /// Relies on ShowCurrentPatientsPage having disabled this button on page 1.
        /// </summary>
        private void btnPatientsPrevPage_Click(object sender, EventArgs e)
        {
            _CurrentPatientsPageNumber--;
            ShowCurrentPatientsPage();
        }

        private void btnPatientsNextPage_Click(object sender, EventArgs e)
        {
            _CurrentPatientsPageNumber++;
            ShowCurrentPatientsPage();
        }

        /// <summary>
        /// Creates a procedure for the selected patient through the patient overload of EditForm;
        /// on OK it reloads the procedures list, not the patients list.
        /// </summary>
        private void btnNewProcForPatient_Click(object sender, EventArgs e)
        {
            PatientEntry oPatientEntry = GetPatientSelectedEntry();
            if (oPatientEntry != null)
            {
                EditForm oEditForm = new EditForm(_Browser_DAL, oPatientEntry);
                if (oEditForm.ShowDialog() == DialogResult.OK)
                {
                    LoadList();
                }
            }
        }

        private void btnDeletePatient_Click(object sender, EventArgs e)
        {
            MessageBox.Show("TBD ? Do we need it ?");
        }

        /// <summary>
        /// Opens an empty patient dialog and reloads the patients list on OK.
        /// </summary>
        private void btnCreatePatient_Click(object sender, EventArgs e)
        {
            PatientForm oPatientForm = new PatientForm(_Browser_DAL, null);
            if (oPatientForm.ShowDialog() == DialogResult.OK)
            {
                LoadPatientsList();
            }
        }

        /// <summary>
        /// Uses the same row arithmetic as CalculatePageSize, applied to the patients grid.
        /// </summary>
        private void CalculatePatientsPageSize()
        {
            _PagePatientsSize = Math.Max(1, (dgvPatients.Height - 60) / 22);
        }

        /// <summary>
        /// Fetches patients for the current filters and shows page 1, then clears the selection and
        /// hides the selection-dependent buttons until a cell is clicked.
        /// </summary>
        private void LoadPatientsList()
        {
            _PatientSearchParemeters.IsPatientBirthDate = false;
            _PatientSearchParemeters.PatientId = txtPatientsPatId.Text.Trim();
            _PatientSearchParemeters.PatientName = txtPatientsPatName.Text.Trim();
            _PatientSearchParemeters.PatientSex = "";
            // The combo index is cast to Origin, so the items must follow the enum order.
            _PatientSearchParemeters.PatientOrigin = (Origin)cbPatientOrigin.SelectedIndex;

            try
            {
                // On failure the message is shown and _AllPatientsEntries keeps its previous
                // value.
                _AllPatientsEntries = _Browser_DAL.GetPatientsList(_PatientSearchParemeters).PatientsEntries;
            }
            catch (Exception oExp)
            {
                MessageBox.Show(oExp.Message);
            }

            _CurrentPatientsPageNumber = 1;
            SetPatientsPaging();
            ShowCurrentPatientsPage();

            dgvPatients.ClearSelection();
            btnNewProcForPatient.Visible = false;
            btnDeletePatient.Visible = false;
        }

        /// <summary>
        /// Follows the same rules as SetPaging: paging is hidden when nothing has loaded or
        /// everything fits on one page, and it always returns to page 1.
        /// </summary>
        private void SetPatientsPaging()
        {
            if (_AllPatientsEntries == null)
            {
                btnPatientsPrevPage.Visible = false;
                btnPatientsNextPage.Visible = false;
                lblPatientsPages.Visible = false;
            }
            else
            {
                CalculatePatientsPageSize();
                _TotalPatientsPageCount = (int)Math.Ceiling(((decimal)_AllPatientsEntries.Count / _PagePatientsSize));

                bool bShowPaging = _TotalPatientsPageCount > 1;
                btnPatientsPrevPage.Visible = bShowPaging;
                btnPatientsNextPage.Visible = bShowPaging;
                lblPatientsPages.Visible = bShowPaging;

                _CurrentPatientsPageNumber = 1;
                ShowCurrentPatientsPage();
            }
        }

        /// <summary>
        /// Builds and binds the current page slice, with the same index arithmetic as
        /// ShowCurrentPage.
        /// </summary>
        private void ShowCurrentPatientsPage()
        {
            if (_AllPatientsEntries != null)
            {
                _CurrentPagePatientsEntries = new List<PatientEntry>();
                for (int i = (_CurrentPatientsPageNumber - 1) * _PagePatientsSize; i < _CurrentPatientsPageNumber * _PagePatientsSize; i++)
                {
                    if (i >= _AllPatientsEntries.Count)
                        break;
                    _CurrentPagePatientsEntries.Add(_AllPatientsEntries[i]);
                }

                // The patients grid is rebound in the same way as the procedures grid, to a new
                // page list.
                dgvPatients.DataSource = null;
                dgvPatients.AutoGenerateColumns = false;
                if (_CurrentPagePatientsEntries.Count > 0)
                {
                    dgvPatients.DataSource = _CurrentPagePatientsEntries;
                }

                // The Enabled settings keep the patients Prev and Next handlers within the valid
                // page range.
                lblPatientsPages.Text = "Page " + _CurrentPatientsPageNumber.ToString() + " of " + _TotalPatientsPageCount.ToString();
                btnPatientsPrevPage.Enabled = (_CurrentPatientsPageNumber > 1);
                btnPatientsNextPage.Enabled = (_CurrentPatientsPageNumber < _TotalPatientsPageCount);
            }
        }
    }
}
