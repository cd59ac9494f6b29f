/*
 * Handles the studies search tab, configuration backup and restore, opening the user manual, and
 * importing worklist entries from CSV files. LoadStudiesList copies the filter controls into the
 * shared _StudySearchParemeters object, fetches _AllStudiesEntries from _Browser_DAL, and then
 * SetStudiesPaging and ShowCurrentStudiesPage cut that list into grid-sized pages that are bound
 * to dgvStudies. For an import, btnImportCsv_Click calls ImportFromCVS, which reads the header
 * line into normalized column names and passes each later line to SaveMWLEntry. SaveMWLEntry
 * splits the line, maps its fields to worklist values, parses the dates and numbers, and inserts
 * one MWLEntry; any insert failure throws and stops the import. After the import the worklist
 * filters are cleared and the list is reloaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using CommonControls;
using rzdcxLib;

namespace ModalityWorklistViewer
{
    public partial class MainForm : Form
    {
        // Return the selected patient or null if none is selected
        private PatientEntry GetPatientSelectedEntry()
        {
            if ((dgvPatients.DataSource != null) && (dgvPatients.SelectedRows != null) && (dgvPatients.SelectedRows.Count > 0))
            {
                // The selected row's index is used directly as an index into the bound list, so
                // the grid's row order is taken to match the list order.
                int index = dgvPatients.SelectedRows[0].Index;
                return ((dgvPatients.DataSource as List<PatientEntry>)[index]);
            }
            return null;
        }

        private void CalculateStudiesPageSize()
        {
            // Integer division gives the number of rows per page, for example a 500 pixel grid
            // gives (500 - 60) / 22 = 20 rows.
            _PageStudiesSize = (dgvStudies.Height - 60) / 22;
        }

        private void lblAdvancedCaptionStudies_Click(object sender, EventArgs e)
        {
            // Each click flips the state: expanded shows the panel at 160 pixels and collapsed
            // shrinks it to 5 pixels, and the caption icon changes to match.
            _AdvancedStudiesExpanded = !_AdvancedStudiesExpanded;

            if (_AdvancedStudiesExpanded == true)
            {
                lblAdvancedCaptionStudies.Image = Properties.Resources.Collapse;
                this.pnlAdvancedStudies.Height = 160;
            }
            else
            {
                lblAdvancedCaptionStudies.Image = Properties.Resources.Expand;
                this.pnlAdvancedStudies.Height = 5;
            }

        }

        private void btnClearStudiesQuery_Click(object sender, EventArgs e)
        {
            // Every study filter is reset, with both combos set to their first item and every date
            // checkbox cleared, and then the query is rerun so the grid reflects the cleared
            // filters.
            txtStudiesPatName.Text = string.Empty;
            txtStudiesPatId.Text = string.Empty;
            cbStudiesPatSex.SelectedIndex = 0;
            chbStudiesPatBD.Checked = false;
            dateStudiesPatBD.Value = DateTime.Now;

            txtStudiesAccNum.Text = string.Empty;
            comboBoxStudiesModality.SelectedIndex = 0;
            chbStudiesDateFrom.Checked = false;
            chbStudiesDateTo.Checked = false;
            dateStudiesStartDate.Value = DateTime.Now;
            dateStudiesEndDate.Value = DateTime.Now;

            LoadStudiesList();
        }

        private void btnRunStudiesQuery_Click(object sender, EventArgs e)
        {
            LoadStudiesList();
        }

        private void btnStudiesPrevPage_Click(object sender, EventArgs e)
        {
            // Only the page number changes here; ShowCurrentStudiesPage disables the previous
            // button on page 1 and the next button on the last page, so the buttons keep the
            // number between 1 and the page count.
            _CurrentStudiesPageNumber--;
            ShowCurrentStudiesPage();
        }

        private void btnStudiesNextPage_Click(object sender, EventArgs e)
        {
            _CurrentStudiesPageNumber++;
            ShowCurrentStudiesPage();
        }

        private void btnDeleteStudy_Click(object sender, EventArgs e)
        {
            MessageBox.Show(@"TBD ? Do we need it ?");
        }

        private void LoadStudiesList()
        {
            // _StudySearchParemeters is a field reused by every query, so the three date flags are
            // cleared first; otherwise a date box that was unchecked since the last query would
            // still filter by its old date.
            _StudySearchParemeters.IsPatientBirthDate = false;
            _StudySearchParemeters.IsFromDate = false;
            _StudySearchParemeters.IsToDate = false;

            _StudySearchParemeters.PatientId = txtStudiesPatId.Text.Trim();
            _StudySearchParemeters.PatientName = txtStudiesPatName.Text.Trim();
            _StudySearchParemeters.AccessionNumber = txtStudiesAccNum.Text.Trim();
            _StudySearchParemeters.PatientSex = "";
            if ((cbStudiesPatSex.SelectedItem != null) && (cbStudiesPatSex.SelectedItem.ToString() != ""))
            {
                // Only the first letter of the selected item is sent, so an item such as "Male"
                // becomes "M"; an empty item leaves the sex filter as an empty string.
                _StudySearchParemeters.PatientSex = cbStudiesPatSex.SelectedItem.ToString().Substring(0, 1);
            }
            if (chbStudiesPatBD.Checked == true)
            {
                _StudySearchParemeters.IsPatientBirthDate = true;
                _StudySearchParemeters.PatientBirthDate = dateStudiesPatBD.Value;
            }

            // SelectedValue is used rather than the displayed item, so the filter gets the combo's
            // value member; with no value the modality filter is empty.
            if (comboBoxStudiesModality.SelectedValue != null)
            {
                _StudySearchParemeters.Modality = comboBoxStudiesModality.SelectedValue.ToString();
            }
            else
            {
                _StudySearchParemeters.Modality = "";
            }

            if (chbStudiesDateFrom.Checked == true)
            {
                _StudySearchParemeters.IsFromDate = true;
                _StudySearchParemeters.FromDate = dateStudiesStartDate.Value;
            }
            if (chbStudiesDateTo.Checked == true)
            {
                _StudySearchParemeters.IsToDate = true;
                _StudySearchParemeters.ToDate = dateStudiesEndDate.Value;
            }

            try
            {
                // If the query throws, the message is shown and _AllStudiesEntries keeps the list
                // from the previous query, which is then paged again below.
                _AllStudiesEntries = _Browser_DAL.GetStudiesList(_StudySearchParemeters).StudiesEntries;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // The page is reset to 1 before paging is recalculated so that a new result set always
            // opens on its first page.
            _CurrentStudiesPageNumber = 1;
            SetStudiesPaging();
            ShowCurrentStudiesPage();
        }
        private void SetStudiesPaging()
        {
            // A null list means no query has returned a list yet, so all paging controls are
            // hidden and nothing is shown.
            if (_AllStudiesEntries == null)
            {
                btnStudiesPrevPage.Visible = false;
                btnStudiesNextPage.Visible = false;
                lblStudiesPages.Visible = false;

                return;
            }

            CalculateStudiesPageSize();

            // Decimal division and Math.Ceiling count a partial last page as a full page, for
            // example 45 entries at 20 per page give 2.25, which becomes 3 pages; an empty list
            // gives 0 pages.
            _TotalStudiesPageCount = (int)Math.Ceiling((decimal)_AllStudiesEntries.Count / _PageStudiesSize);

            // The paging controls are shown only when there is more than one page.
            bool vis = (_TotalStudiesPageCount > 1);

            btnStudiesPrevPage.Visible = vis;
            btnStudiesNextPage.Visible = vis;
            lblStudiesPages.Visible = vis;

            _CurrentStudiesPageNumber = 1;

            ShowCurrentStudiesPage();
        }
        private void ShowCurrentStudiesPage()
        {
            if (_AllStudiesEntries == null)
            {
                return;
            }

            _CurrentPageStudiesEntries = new List<StudyEntry>();

            // The loop covers the index range of the current page, for example page 2 at 20 per
            // page covers indexes 20 to 39; the break stops early on a last page that is only
            // partly filled.
            for (int ind = ((_CurrentStudiesPageNumber - 1) * _PageStudiesSize); ind < _CurrentStudiesPageNumber * _PageStudiesSize; ind++)
            {
                if (ind >= _AllStudiesEntries.Count)
                {
                    break;
                }

                _CurrentPageStudiesEntries.Add(_AllStudiesEntries[ind]);
            }
            // The grid is unbound first and bound to a new list for every page, as the procedures
            // grid is.
            dgvStudies.DataSource = null;
            dgvStudies.AutoGenerateColumns = false;
            // An empty page leaves DataSource null, so GetStudySelectedEntry returns null while
            // nothing is listed.
            if (_CurrentPageStudiesEntries.Count > 0)
            {
                dgvStudies.DataSource = _CurrentPageStudiesEntries;
            }

            // The label text is updated on every page change, but the label itself stays hidden
            // when there is only one page.
            lblStudiesPages.Text = "Page " + _CurrentStudiesPageNumber.ToString() + " of " + _TotalStudiesPageCount.ToString();

            btnStudiesPrevPage.Enabled = (_CurrentStudiesPageNumber > 1);
            btnStudiesNextPage.Enabled = (_CurrentStudiesPageNumber < _TotalStudiesPageCount);

        }

        // Return the selected study or null if none is selected
        private StudyEntry GetStudySelectedEntry()
        {
            if ((dgvStudies.DataSource != null) && (dgvStudies.SelectedRows != null) && (dgvStudies.SelectedRows.Count > 0))
            {
                // As with the patients grid, the row index is read as a position in the bound page
                // list, not in _AllStudiesEntries.
                int index = dgvStudies.SelectedRows[0].Index;
                return ((dgvStudies.DataSource as List<StudyEntry>)[index]);
            }

            return null;
        }

        private void btnSaveConfiguration_Click(object sender, EventArgs e)
        {
            if (sfdZip.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The configuration and definition files under the application base directory
                    // are zipped into the chosen file, with StorageType.MWL choosing the Modality
                    // Worklist Viewer set; any error is shown in a dialog.
                    ConfigStorageHandler.ZipConfigsAndDefinitions(AppDomain.CurrentDomain.BaseDirectory, sfdZip.FileName, StorageType.MWL);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Save Modality Worklist Viewer configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }
        }

        private void hL7IconButton1_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(@"https://activation.example/");
        }

        private void btnUserManual_Click(object sender, EventArgs e)
        {

            try
            {
                // Process.Start opens the manual with its associated program and can return null
                // when no new process is started, which is why Refresh is called only on a
                // non-null result.
                Process P = Process.Start(HL7UIDefinitions.UserManualFileName);
                if (P != null)
                {
                    P.Refresh();
                }
            }
            catch (Exception ex)
            {
                // The manual path is added to the error text so that a missing or unopenable file
                // can be identified from the message.
                MessageBox.Show(ex.Message+"\r\n"+ HL7UIDefinitions.UserManualFileName);

            }

        }

        private void btnRestoreConfiguration_Click(object sender, EventArgs e)
        {
            if (ofdZip.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The application restarts only when the restore reports success, so that the
                    // restored configuration is loaded on start.
                    if (ConfigStorageHandler.RestoreConfigsAndDefinitions(AppDomain.CurrentDomain.BaseDirectory, ofdZip.FileName, StorageType.MWL))
                    {
                        Application.Restart();
                    }
                }
                catch (Exception ex)
                {
                       MessageBox.Show(ex.Message, "Restore Modality Worklist Viewer configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }
        }

        private void btnImportCsv_Click(object sender, EventArgs e)
        {
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                string ErrorMess = "";
                int ImportedRowsAmount = 0;
                // On failure the error is shown first and the row count afterwards; rows before
                // the failing line have already been inserted, because each row is saved as soon
                // as it is read.
                if (!ImportFromCVS(ofd.FileName, ref ErrorMess, ref ImportedRowsAmount))
                {
                    MessageBox.Show(ErrorMess);
                }
                MessageBox.Show(ImportedRowsAmount.ToString() + " rows were imported");
                // After an import every worklist filter is cleared and LoadList reloads the list,
                // so the newly imported entries can be seen.
                AccNoEdit.Text = string.Empty;
                PatIDEdit.Text = string.Empty;
                PatNameEdit.Text = string.Empty;
                StationNameEdit.Text = string.Empty;

                comboBoxModality.SelectedIndex = 0;
                cbPeriod.SelectedIndex = (int)SearchPeriod.None;

                checkDateFrom.Checked = false;
                checkDateTo.Checked = false;

                dateStartDate.Value = DateTime.Now;
                dateEndDate.Value = DateTime.Now;

                LoadList();
            }
        }

        private bool ImportFromCVS(string FileName, ref string ErrorMess, ref int ImportedRowsAmount)
        {
            {
                // Returns true only if every line was handled without an exception; the reason for
                // a failure comes back in ErrorMess and the count of lines after the header in
                // ImportedRowsAmount.
                bool ret = true;
                ErrorMess = "";

                List<string> columns = new List<string>();

                // The reader is opened before the try block, so an error while opening the file
                // goes to the caller instead of being stored in ErrorMess; once open, the reader
                // is closed in the finally block.
                System.IO.StreamReader sr = System.IO.File.OpenText(FileName);
                string row;
                int i = 0;
                try
                {
                    do
                    {
                        row = sr.ReadLine();
                        if (row == null)
                        {
                            break;
                        }
                        if (i == 0)
                        {
                            // The header is split with empty entries removed, and each caption is
                            // lowercased with its spaces removed, so "Patient ID" becomes
                            // "patientid" to match the cases in SaveMWLEntry.
                            string[] sep = row.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
                            if (sep.Length == 0)
                            {
                                ErrorMess = "Invalid file structure (no captions)";
                                // The finally block still runs after this return, and since i is 0
                                // the row count becomes Math.Max(0, -1) = 0.
                                return false;
                            }
                            foreach (string str in sep)
                            {
                                columns.Add(str.ToLower().Replace(" ",""));
                            }
                        }
                        else
                        {
                            // SaveMWLEntry throws for a line it cannot handle, which ends the loop
                            // and is caught below as a failed import.
                            SaveMWLEntry(columns, row);
                        }
                        // i counts every line read, including the header and blank lines, so a
                        // header followed by 3 lines leaves i at 4 and reports 3 rows.
                        i++;
                    } while (row != null);

                }
                catch (Exception ex)
                {
                    ret = false;
                    ErrorMess = ex.Message;
                }
                finally
                {
                    // The count is taken from the lines read after the header line, and it is set
                    // even when the import stopped on an error.
                    ImportedRowsAmount = Math.Max(0, i - 1);
                    sr.Close();
                }

                return ret;
            }
        }

        private String[] ParseStringWithQuotes(string row)
        {
            // Commas inside double-quoted spans are replaced with "~~~" and the quote marks are
            // removed, then the text is split on commas and the marker is turned back into commas.
            // For example a,"b,c",d becomes a,b~~~c,d and then the fields a, "b,c" and d.
            int i1 = row.IndexOf(@"""");
            int i2;

            string val;
            string valWithoutQuotes = row;
            string valTotal = "";
            while (i1 >= 0)
            {
                if (i1 > 0)
                {
                    // The unquoted text before the opening quote is copied unchanged.
                    valTotal += valWithoutQuotes.Substring(0, i1);
                }
                valWithoutQuotes = valWithoutQuotes.Substring(i1 + 1);

                i2 = valWithoutQuotes.IndexOf(@"""");
                // With no closing quote the loop stops, and the rest of the line after the opening
                // quote is appended as it stands.
                if (i2 < 0)
                {
                    break;
                }

                val = valWithoutQuotes.Substring(0, i2);
                valTotal += val.Replace(",", "~~~");
                valWithoutQuotes = valWithoutQuotes.Substring(i2 + 1);

                i1 = valWithoutQuotes.IndexOf(@"""");

            }
            // Whatever follows the last closing quote is appended without changes.
            valTotal += valWithoutQuotes;

            // StringSplitOptions.None keeps empty fields, so field positions still line up with
            // the header columns.
            string[] sep = valTotal.Split(new string[] { "," }, System.StringSplitOptions.None);
            for (int i = 0; i < sep.Length; i++)
            {
                sep[i] = sep[i].Replace("~~~", ",");
            }
            return sep;
        }

        // One generator for every row: generators made within the same few milliseconds share
        // their time seed and repeat the same accession numbers.
        private static readonly Random _AccNoRandom = new Random();

        private void SaveMWLEntry(List<string> columns, string row)
        {
            string[] sep = null;
            // The quote-aware parser is used only when the line contains a double quote; other
            // lines are split on every comma.
            if (row.Contains(@""""))
            {
                sep = ParseStringWithQuotes(row);
            }
            else
            {
                sep = row.Split(new string[] { "," }, System.StringSplitOptions.None);
            }

            // A line whose fields are all blank, such as ",,,", is skipped without an error,
            // although ImportFromCVS still counts it as a row.
            bool valFound = false;
            for (int j = 0; j < sep.Length; j++)
            {
                if (sep[j].Trim() != "")
                {
                    valFound = true;
                    break;
                }
            }
            if (!valFound)
            {
                return;
            }
            // Each data line must have exactly as many fields as the header has captions;
            // otherwise the exception stops the whole import.
            if (sep.Length != columns.Count)
            {
                throw new Exception("Invalid file structure (columns amount) in row\r\n"+ row);
            }

            DCXUID rzdcx_UID_Create = new DCXUID();

            // Every imported row gets a new study instance UID created by the DCXUID object.
            string StudyInstanceUID = rzdcx_UID_Create.CreateUID(UID_TYPE.UID_TYPE_STUDY);
            // Two random numbers are joined as text: the first has 7 to 9 digits and the second
            // has 6 digits, because the upper bound is exclusive. For example 1234567 and 654321
            // give "1234567654321".
            string AccNo = _AccNoRandom.Next(1000000, 999999999).ToString() + _AccNoRandom.Next(100000, 999999).ToString();

            string FirstName = "";
            string LastName = "";
            string PatientName = "";
            string ConsultData = "";
            string ConsultTime = "";

            string TelNo = "";
            string Address = "";
            string PatientID = "";
            string BirthDate = "";
            string Gender = "";

            string RequestingService = "";
            string ReferringPhysicianName = "";
            string RequestingPhysician = "";

            string ProcedureDescription = "";

            string Modality = "";
            string ScheduledStationAETitle = "";

            string PerformingPhysician = "";
            string StepDescription = "";

            string wt = "";
            string sz = "";

            for (int i = 0; i < columns.Count; i++)
            {
                // The captions are already lowercased, and captions that match no case are
                // ignored. If a caption appears twice, the later column wins.
                switch(columns[i].ToLower())
                {
                    case "lastname":
                    case "patientname":
                        case "patientsname":
                        // Patient name captions fill the same variable as last name;
                        // buildPatientName adds the first name later, if one is given.
                        LastName = sep[i];
                        break;
                    case "firstname":
                        FirstName = sep[i];
                        break;
                    case "patientid":
                        PatientID = sep[i];
                        break;
                    case "patientbirthdate":
                    case "patientsbirthdate":
                    case "birthdate":
                        BirthDate = sep[i];
                        break;
                    case "patientsex":
                    case "patientssex":
                        case "gender":
                        if (sep[i].Length > 0)
                        {
                            // Only the first character is kept, so "Female" becomes "F"; an empty
                            // field leaves the gender empty.
                            Gender = sep[i].Substring(0, 1);
                        }
                        break;
                    case "requestedproceduredescription":
                        ProcedureDescription = sep[i];
                        break;
                    case "modality":
                        Modality = sep[i];
                        break;
                    case "scheduledprocedurestepstartdate":
                    case "startdate":
                        ConsultData = sep[i];
                        break;
                    case "scheduledprocedurestepstarttime":
                    case "time":
                        ConsultTime = sep[i];
                        break;
                    case "patientweight":
                    case "patientsweight":
                        case "weight":
                        wt = sep[i];
                        break;
                    case "patientsize":
                    case "patientssize":
                        case "height":
                        sz = sep[i];
                        break;
                    case "patienttelephonenumbers":
                    case "patientstelephonenumbers":
                        TelNo = sep[i];
                        break;
                    case "patientaddress":
                    case "patientsaddress":
                        Address = sep[i];
                        break;
                    case "requestingservice":
                        RequestingService = sep[i];
                        break;
                    case "referringphysicianname":
                    case "referringphysiciansname":
                        ReferringPhysicianName = sep[i];
                        break;
                    case "requestingphysicianname":
                    case "requestingphysiciansname":
                        RequestingPhysician = sep[i];
                        break;
                    case "scheduledstationaetitle":
                        ScheduledStationAETitle = sep[i];
                        break;
                    case "performingphysicianname":
                    case "performingphysiciansname":
                        PerformingPhysician = sep[i];
                        break;
                    case "scheduledprocedurestepdescription":
                        StepDescription = sep[i];
                        break;
                    default:
                        break;
                }

            }

            // The scheduled date and time default to now. Each value is parsed with the current
            // culture first and then with the invariant culture; if both fail, the value stays at
            // now. A time with no date is joined to today's date, and if that fails to parse, the
            // outer catch keeps now.
            DateTime consultDateTime = DateTime.Now;
            try
            {
                if ((ConsultData != "") || (ConsultTime != ""))
                {
                    if ((ConsultData != "") && (ConsultTime != ""))
                    {
                        try
                        {
                            consultDateTime = Convert.ToDateTime(ConsultData + " " + ConsultTime);
                        }
                        catch (Exception) 
                        { 
                            try
                            {
                                consultDateTime = Convert.ToDateTime(ConsultData + " " + ConsultTime, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        if (ConsultData != "")
                        {
                            try
                            {
                                consultDateTime = Convert.ToDateTime(ConsultData);
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    consultDateTime = Convert.ToDateTime(ConsultData, System.Globalization.CultureInfo.InvariantCulture);
                                }
                                catch { }
                            }
                        }
                        else
                        {
                            consultDateTime = Convert.ToDateTime(DateTime.Now.Date.ToShortDateString() + " " + ConsultTime);
                        }
                    }
                }
            }
            catch { }

            // A missing birth date, or one that neither culture can parse, is stored as the
            // current date and time.
            DateTime birthDateTime = DateTime.Now;
            if (BirthDate != "")
            {
                try
                {
                    birthDateTime = Convert.ToDateTime(BirthDate);
                }
                catch (Exception)
                {
                    try
                    {
                        birthDateTime = Convert.ToDateTime(BirthDate, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch { }
                }
            }

            // Weight and size stay at -1 when the field is empty or does not parse as a number in
            // the current culture.
            double weight = -1;
            if (wt != "")
            {
                try
                {
                    weight = Convert.ToDouble(wt);
                }
                catch { }
            }

            double size = -1;
            if (sz != "")
            {
                try
                {
                    size = Convert.ToDouble(sz);
                }
                catch { }
            }

            string ErrMess=string.Empty;

            MWLEntry mwlEntry = new MWLEntry( buildPatientName(FirstName, LastName), PatientID, TelNo, Address, AccNo, birthDateTime, Gender,
                                              RequestingService, ReferringPhysicianName, RequestingPhysician, StudyInstanceUID, ProcedureDescription,
                                              Modality, ScheduledStationAETitle, consultDateTime, PerformingPhysician, StepDescription, weight, size);

            // A failed insert is turned into an exception carrying the data layer's message, which
            // ImportFromCVS catches and reports.
            if (!_Browser_DAL.InsertNewMWLRows(mwlEntry, false, ref ErrMess))
            {
                throw new Exception(ErrMess);
            }

        }

        private string buildPatientName(string FirstName, string LastName)
        {
            // The caret joins the family and given name parts in the way DICOM person names do,
            // for example "Smith" and "John" give "Smith^John"; without a first name only the last
            // name is returned.
            string ret;
            if (FirstName.Length > 0)
            {
                ret = LastName + "^" + FirstName;
            }
            else
            {
                ret = LastName;
            }

            return ret;
        }

        protected override void Dispose(bool disposing)
        {
            // The designer's components container is disposed only during an explicit dispose,
            // before the base form releases its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
