/*
 * Fills one dialog from a worklist entry or a patient and, on Save, writes it back through
 * Browser_DAL. The constructor picks the save path through two fields. With _Entry set (editing),
 * Save calls SetValues on that object and then UpdateNewMWLRows. With _Entry null, Save builds a
 * new MWLEntry and calls InsertNewMWLRows, flagged as being for an existing patient only when
 * _PatId is set. The form closes with OK only when the DAL reports success.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using rzdcxLib;

namespace ModalityWorklistViewer
{
    /// <summary>
    /// Edits one worklist entry: the patient, the service request, the requested procedure and the
    /// scheduled step. A new entry, a duplicate of an entry (same patient) or a new procedure for a
    /// patient is inserted through InsertNewMWLRows with a new study instance UID; an existing
    /// entry is saved through UpdateNewMWLRows. DialogResult is OK once it is saved.
    /// </summary>
    public class EditForm : Form
    {
        private Browser_DAL _Browser_DAL;
        // The entry saved by UpdateNewMWLRows; null when a new entry is inserted.
        private MWLEntry _Entry;
        // The existing patient the new entry is for (a duplicate or a patient's new procedure).
        private string _PatId;

        private TextBox txtPatientName, txtPatientID, txtPhoneNo, txtAddress, txtWeight, txtHeight;
        private DateTimePicker dateBirthDate, dateStart;
        private ComboBox cbSex, cbReqProcDesc, cbModality;
        private TextBox txtAccessionNumber, txtRequestingService, txtReferringPhysician, txtRequestingPhysician;
        private TextBox txtStudyInstanceUid, txtStationAETitle, txtPerformingPhysician, txtStepDescription;
        private Button btnSave, btnCancel;

        /// <summary>
        /// Entry null: a new entry with a new patient. IsDuplicate: a new entry for the entry's
        /// patient, starting from the entry's values. Else the entry itself is edited.
        /// </summary>
        public EditForm(Browser_DAL dal, MWLEntry entry, bool IsDuplicate)
        {
            // This must come before InitializeComponent, which fills the procedure list from this
            // DAL; in the other order it throws a NullReferenceException.
            _Browser_DAL = dal;
            InitializeComponent();
            // Neither _Entry nor _PatId is set on this path, so Save inserts the entry together
            // with a new patient.
            if (entry == null)
            {
                Text = "New worklist entry";
                txtStudyInstanceUid.Text = NewStudyUID();
                return;
            }
            txtPatientName.Text = entry.PatientName;
            txtPatientID.Text = entry.PatientId;
            txtPhoneNo.Text = entry.PhoneNo;
            txtAddress.Text = entry.Address;
            // A MinValue birth date counts as not set, so the text form is parsed instead; if that
            // parse fails as well, birthDate is MinValue again and SetDate leaves the picker
            // unchanged.
            DateTime birthDate = entry.PatientBirthDateDT;
            if (birthDate == DateTime.MinValue)
                DateTime.TryParse(entry.PatientBirthDate, out birthDate);
            SetDate(dateBirthDate, birthDate);
            cbSex.Text = entry.PatientSex;
            SetNumber(txtWeight, entry.PatientWeight);
            SetNumber(txtHeight, entry.PatientHeight);
            txtAccessionNumber.Text = entry.AccessionNumber;
            txtRequestingService.Text = entry.RequestingService;
            txtReferringPhysician.Text = entry.ReferringPhysician;
            txtRequestingPhysician.Text = entry.RequestingPhysician;
            cbReqProcDesc.Text = entry.ReqProcDesc;
            cbModality.Text = entry.Modality;
            txtStationAETitle.Text = entry.ScheduledStationAETitle;
            SetDate(dateStart, entry.StartDateDT);
            txtPerformingPhysician.Text = entry.PerformingPhysician;
            txtStepDescription.Text = entry.StepDescription;
            // _Entry stays null here, so Save inserts a new entry instead of overwriting this one,
            // and the new entry gets its own study UID.
            if (IsDuplicate)
            {
                Text = "Duplicate worklist entry";
                _PatId = entry.PatId;
                txtStudyInstanceUid.Text = NewStudyUID();
                LockPatient();
            }
            else
            {
                Text = "Edit worklist entry";
                // Save writes the edited values into this same object and then hands it to
                // UpdateNewMWLRows; the read-only UID box keeps the entry's study UID.
                _Entry = entry;
                txtStudyInstanceUid.Text = entry.StudyInstanceUid;
            }
        }

        /// <summary>
        /// A new procedure for an existing patient (of N_PATIENT): its data comes from the patient.
        /// </summary>
        public EditForm(Browser_DAL dal, PatientEntry patient)
        {
            _Browser_DAL = dal;
            InitializeComponent();
            Text = "New procedure for " + patient.PatientName;
            _PatId = patient.PatId.ToString();
            txtPatientName.Text = patient.PatientName;
            txtPatientID.Text = patient.PatientID;
            SetDate(dateBirthDate, patient.PatientBirthDateDT);
            cbSex.Text = patient.PatientSex;
            // With no row, phone, address, weight and height stay empty. With a row, each column
            // is shown as its text, where a DBNull gives an empty box and a stored 0 shows as "0"
            // (SetNumber would have left it empty).
            DataRow row = dal.GetPatientById(patient.PatId);
            if (row != null)
            {
                txtPhoneNo.Text = row["phone_number"].ToString();
                txtAddress.Text = row["address"].ToString();
                txtWeight.Text = row["patient_weight"].ToString();
                txtHeight.Text = row["patient_height"].ToString();
            }
            txtStudyInstanceUid.Text = NewStudyUID();
            LockPatient();
        }

        private static string NewStudyUID()
        {
            return new DCXUID().CreateUID(UID_TYPE.UID_TYPE_STUDY);
        }

        /// <summary>
        /// A date outside MinDate..MaxDate, such as DateTime.MinValue, is skipped and the picker
        /// keeps its value, because assigning it would throw ArgumentOutOfRangeException.
        /// </summary>
        private static void SetDate(DateTimePicker picker, DateTime value)
        {
            if (value >= picker.MinDate && value <= picker.MaxDate)
                picker.Value = value;
        }

        /// <summary>
        /// Zero or less, for example -1, gives an empty box; a positive value is formatted with the
        /// current culture, so 1.75 shows as "1,75" where the comma is the decimal sign.
        /// </summary>
        private static void SetNumber(TextBox box, double value)
        {
            box.Text = value > 0 ? value.ToString() : "";
        }

        // An empty or unreadable weight or height is -1, "not given", which the data layers leave out.
        internal static double GetNumber(TextBox box)
        {
            double value;
            // Parsing uses the current culture after trimming: " 72 " gives 72, and "0" gives 0
            // rather than -1. PatientForm calls this too.
            return double.TryParse(box.Text.Trim(), out value) ? value : -1d;
        }

        // The patient of a duplicate or of a patient's new procedure is not changed.
        private void LockPatient()
        {
            // Disabled controls still hold their values, and Save reads them all the same, so the
            // patient data goes into the new entry unchanged.
            foreach (Control c in new Control[] { txtPatientName, txtPatientID, txtPhoneNo, txtAddress, dateBirthDate, cbSex, txtWeight, txtHeight })
                c.Enabled = false;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            string ErrMess = string.Empty;
            bool saved;
            if (_Entry != null)
            {
                // .Date cuts the birth date to midnight, while the scheduled start keeps its time
                // of day; the UID is taken untrimmed.
                _Entry.SetValues(txtPatientName.Text.Trim(), txtPatientID.Text.Trim(), txtPhoneNo.Text.Trim(), txtAddress.Text.Trim(),
                    txtAccessionNumber.Text.Trim(), dateBirthDate.Value.Date, cbSex.Text, txtRequestingService.Text.Trim(),
                    txtReferringPhysician.Text.Trim(), txtRequestingPhysician.Text.Trim(), txtStudyInstanceUid.Text,
                    cbReqProcDesc.Text.Trim(), cbModality.Text.Trim(), txtStationAETitle.Text.Trim(), dateStart.Value,
                    txtPerformingPhysician.Text.Trim(), txtStepDescription.Text.Trim(), GetNumber(txtWeight), GetNumber(txtHeight));
                saved = _Browser_DAL.UpdateNewMWLRows(_Entry, ref ErrMess);
            }
            else
            {
                MWLEntry newEntry = new MWLEntry(txtPatientName.Text.Trim(), txtPatientID.Text.Trim(), txtPhoneNo.Text.Trim(), txtAddress.Text.Trim(),
                    txtAccessionNumber.Text.Trim(), dateBirthDate.Value.Date, cbSex.Text, txtRequestingService.Text.Trim(),
                    txtReferringPhysician.Text.Trim(), txtRequestingPhysician.Text.Trim(), txtStudyInstanceUid.Text,
                    cbReqProcDesc.Text.Trim(), cbModality.Text.Trim(), txtStationAETitle.Text.Trim(), dateStart.Value,
                    txtPerformingPhysician.Text.Trim(), txtStepDescription.Text.Trim(), GetNumber(txtWeight), GetNumber(txtHeight));
                // PatId stays null for a brand-new patient, and the flag is true only for a
                // duplicate or for a patient's new procedure.
                newEntry.PatId = _PatId;
                saved = _Browser_DAL.InsertNewMWLRows(newEntry, _PatId != null, ref ErrMess);
            }
            // On failure the form stays open with every value kept, so the user can correct the
            // values and save again.
            if (saved)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else
                MessageBox.Show("Save failed.\r\n" + ErrMess);
        }

        /// <summary>
        /// Each control array pairs with its caption array by index, so the two must keep the same
        /// length and order. Patient fields go in the column at x 10 and order fields at x 390, one
        /// row every 28 pixels. Save has no DialogResult, so only its handler closes the form.
        /// </summary>
        private void InitializeComponent()
        {
            txtPatientName = new TextBox(); txtPatientID = new TextBox(); txtPhoneNo = new TextBox(); txtAddress = new TextBox();
            txtWeight = new TextBox(); txtHeight = new TextBox();
            dateBirthDate = new DateTimePicker { Format = DateTimePickerFormat.Short };
            dateStart = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm" };
            cbSex = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            cbSex.Items.AddRange(new object[] { "", "F", "M", "O" });
            cbReqProcDesc = new ComboBox();
            cbReqProcDesc.Items.AddRange(_Browser_DAL.GetProcedureDescriptions().ToArray());
            cbModality = new ComboBox();
            foreach (ModalityCodeEntry code in new ModalityCodes("ModalityCodes.txt").ModalityCodeEntries)
                cbModality.Items.Add(code.Code);
            txtAccessionNumber = new TextBox(); txtRequestingService = new TextBox(); txtReferringPhysician = new TextBox();
            txtRequestingPhysician = new TextBox(); txtStudyInstanceUid = new TextBox { ReadOnly = true };
            txtStationAETitle = new TextBox(); txtPerformingPhysician = new TextBox(); txtStepDescription = new TextBox();

            Control[] patient = { txtPatientName, txtPatientID, dateBirthDate, cbSex, txtWeight, txtHeight, txtPhoneNo, txtAddress };
            string[] patientCaptions = { "Patient name", "Patient ID", "Birth date", "Sex", "Weight (kg)", "Height (m)", "Phone", "Address" };
            Control[] order = { txtAccessionNumber, txtRequestingService, txtReferringPhysician, txtRequestingPhysician, txtStudyInstanceUid,
                cbReqProcDesc, cbModality, txtStationAETitle, dateStart, txtPerformingPhysician, txtStepDescription };
            string[] orderCaptions = { "Accession No.", "Requesting service", "Referring physician", "Requesting physician", "Study instance UID",
                "Procedure", "Modality", "Station AE title", "Scheduled start", "Performing physician", "Step description" };
            for (int i = 0; i < patient.Length; i++)
                AddRow(patientCaptions[i], patient[i], 10, 10 + i * 28);
            for (int i = 0; i < order.Length; i++)
                AddRow(orderCaptions[i], order[i], 390, 10 + i * 28);

            btnSave = new Button { Text = "Save", Location = new Point(560, 330), Size = new Size(90, 28) };
            btnSave.Click += new EventHandler(btnSave_Click);
            btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(660, 330), Size = new Size(90, 28) };
            Controls.Add(btnSave);
            Controls.Add(btnCancel);
            CancelButton = btnCancel;
            ClientSize = new Size(770, 370);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// The label sits 3 pixels lower so that its text lines up with the control. For example,
        /// order row i = 3 has y = 10 + 3*28 = 94, so its label goes at (390, 97) and its control
        /// at (520, 94), 220 pixels wide.
        /// </summary>
        private void AddRow(string caption, Control control, int x, int y)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(x, y + 3), Size = new Size(130, 18) });
            control.Location = new Point(x + 130, y);
            control.Width = 220;
            Controls.Add(control);
        }
    }
}
