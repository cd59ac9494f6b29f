/*
 * Loads one patient into a dialog and saves it through Browser_DAL. _Row decides both the loading
 * and the save path. With a row, the fields come from its columns, and Save calls UpdatePatient
 * with the entry's PatId. Without one, the fields come from the entry (if there is one), and Save
 * calls InsertNewPatient with PatId -1. The form closes with OK only when the save succeeds;
 * otherwise it shows the DAL's message and stays open.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace ModalityWorklistViewer
{
    /// <summary>
    /// Edits one patient of N_PATIENT, read through GetPatientById. A new patient, or one that
    /// N_PATIENT does not hold (a patient of the DICOM files), is saved through InsertNewPatient,
    /// an existing one through UpdatePatient. DialogResult is OK once it is saved.
    /// </summary>
    public class PatientForm : Form
    {
        private Browser_DAL _Browser_DAL;
        private PatientEntry _Entry;
        // The patient's N_PATIENT row; null when the patient is inserted.
        private DataRow _Row;

        private TextBox txtPatientName, txtPatientID, txtWeight, txtHeight, txtPhoneNo, txtAddress, txtSSN;
        private DateTimePicker dateBirthDate;
        private ComboBox cbSex;
        private Button btnSave, btnCancel;

        public PatientForm(Browser_DAL dal, PatientEntry entry)
        {
            _Browser_DAL = dal;
            _Entry = entry;
            InitializeComponent();
            Text = "New patient";
            // A null entry skips the lookup. An entry whose PatId has no row also leaves _Row
            // null, so that patient is saved as a new insert.
            _Row = entry == null ? null : dal.GetPatientById(entry.PatId);
            if (_Row != null)
            {
                Text = "Edit patient";
                txtPatientName.Text = _Row["patient_name"].ToString();
                txtPatientID.Text = _Row["patient_id"].ToString();
                cbSex.Text = _Row["sex"].ToString();
                // Only a DateTime value is assigned; a DBNull birth date leaves the picker at its
                // default.
                if (_Row["birth_date"] is DateTime)
                    dateBirthDate.Value = (DateTime)_Row["birth_date"];
                txtWeight.Text = _Row["patient_weight"].ToString();
                txtHeight.Text = _Row["patient_height"].ToString();
                txtPhoneNo.Text = _Row["phone_number"].ToString();
                txtAddress.Text = _Row["address"].ToString();
                txtSSN.Text = _Row["ssn"].ToString();
            }
            else if (entry != null)
            {
                txtPatientName.Text = entry.PatientName;
                txtPatientID.Text = entry.PatientID;
                cbSex.Text = entry.PatientSex;
                // Only a date above the picker's MinDate is assigned, so an unset MinValue date is
                // skipped instead of throwing.
                if (entry.PatientBirthDateDT > dateBirthDate.MinDate)
                    dateBirthDate.Value = entry.PatientBirthDateDT;
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            string ErrMess = string.Empty;
            // An empty or unreadable weight or height goes in as -1.
            PatientEntry patient = new PatientEntry(_Row != null ? _Entry.PatId : -1, txtPatientName.Text.Trim(), txtPatientID.Text.Trim(),
                dateBirthDate.Value.Date, cbSex.Text, EditForm.GetNumber(txtWeight), EditForm.GetNumber(txtHeight), "N_PATIENT");
            AdditionalPatientData addData = new AdditionalPatientData(txtPhoneNo.Text.Trim(), txtAddress.Text.Trim(), txtSSN.Text.Trim());
            bool saved = _Row != null ? _Browser_DAL.UpdatePatient(patient, addData, ref ErrMess) : _Browser_DAL.InsertNewPatient(patient, addData, ref ErrMess);
            if (saved)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else
                MessageBox.Show("Save failed.\r\n" + ErrMess);
        }

        private void InitializeComponent()
        {
            txtPatientName = new TextBox(); txtPatientID = new TextBox(); txtWeight = new TextBox(); txtHeight = new TextBox();
            txtPhoneNo = new TextBox(); txtAddress = new TextBox(); txtSSN = new TextBox();
            dateBirthDate = new DateTimePicker { Format = DateTimePickerFormat.Short };
            cbSex = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            cbSex.Items.AddRange(new object[] { "", "F", "M", "O" });
            Control[] fields = { txtPatientName, txtPatientID, dateBirthDate, cbSex, txtWeight, txtHeight, txtPhoneNo, txtAddress, txtSSN };
            string[] captions = { "Patient name", "Patient ID", "Birth date", "Sex", "Weight (kg)", "Height (m)", "Phone", "Address", "SSN" };
            for (int i = 0; i < fields.Length; i++)
            {
                Controls.Add(new Label { Text = captions[i], Location = new Point(10, 13 + i * 28), Size = new Size(110, 18) });
                fields[i].Location = new Point(120, 10 + i * 28);
                fields[i].Width = 240;
                Controls.Add(fields[i]);
            }
            btnSave = new Button { Text = "Save", Location = new Point(170, 270), Size = new Size(90, 28) };
            btnSave.Click += new EventHandler(btnSave_Click);
            btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(270, 270), Size = new Size(90, 28) };
            Controls.Add(btnSave);
            Controls.Add(btnCancel);
            CancelButton = btnCancel;
            ClientSize = new Size(375, 310);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
        }
    }
}
