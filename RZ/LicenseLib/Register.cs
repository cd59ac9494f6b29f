using System;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using HL7MappingApplication.ActivationWS;

namespace RZ.LicenseLib
{
    /// <summary>
    /// Registration dialog of the licensed programs. It shows the licence message, takes the serial
    /// number and e-mail address (License.EncodeCSV writes the registration code to the licence
    /// file), then activates online through the activation service, or offline with an activation
    /// code, or asks the service for an evaluation licence.
    /// </summary>
    public partial class Register : Form
    {
        private License _license;
        private ActivationService _service = new ActivationService();

        /// <summary>True when an activation code was accepted.</summary>
        public bool WasActivated { get; private set; }

        /// <summary>True when an evaluation licence was accepted.</summary>
        public bool WasEvaluated { get; private set; }

        /// <param name="message">Licence message to show; "NotRelevant" shows none.</param>
        public Register(License license, string message)
        {
            InitializeComponent();
            _license = license;
            lblMessage.Text = message == "NotRelevant" ? "" : message;
            txtSerial.Text = license.SerialNo;
            txtEmail.Text = license.EMailAddress;
            txtRegistrationCode.Text = license.RegistrationCode;
            _service.ActivateCompleted += (sender, e) => Finish(e.Error == null ? e.Result : null, e.Error, false);
            _service.ActivateEvaluationLicenseCompleted += (sender, e) => Finish(e.Error == null ? e.Result : null, e.Error, true);
        }

        private void btnActivate_Click(object sender, EventArgs e)
        {
            txtRegistrationCode.Text = _license.EncodeCSV(txtSerial.Text.Trim(), txtEmail.Text.Trim());
            if (txtActivationCode.Text.Trim() != "")
                Finish(txtActivationCode.Text.Trim(), null, false);
            else
            {
                SetBusy();
                _service.ActivateAsync(txtRegistrationCode.Text);
            }
        }

        private void btnEvaluate_Click(object sender, EventArgs e)
        {
            txtRegistrationCode.Text = _license.EncodeCSV(txtSerial.Text.Trim(), txtEmail.Text.Trim());
            SetBusy();
            _service.ActivateEvaluationLicenseAsync(txtRegistrationCode.Text);
        }

        private void SetBusy()
        {
            btnActivate.Enabled = btnEvaluate.Enabled = false;
            lblStatus.Text = "Contacting the activation service...";
        }

        /// <summary>Checks the activation code given or returned by the service and tells the user.</summary>
        private void Finish(string activationCode, Exception error, bool evaluation)
        {
            btnActivate.Enabled = btnEvaluate.Enabled = true;
            ACTIVATION_ERROR_CODES result = error is SoapException ? ACTIVATION_ERROR_CODES.REFUSED
                : error != null ? ACTIVATION_ERROR_CODES.SERVICE_UNAVAILABLE
                : _license.Activate(activationCode ?? "");
            switch (result)
            {
                case ACTIVATION_ERROR_CODES.ACTIVATED:
                    WasActivated = !evaluation;
                    WasEvaluated = evaluation;
                    DialogResult = DialogResult.OK;
                    Close();
                    return;
                case ACTIVATION_ERROR_CODES.INVALID_SERIAL:
                    lblStatus.Text = "The activation code is not valid for this serial number and computer.";
                    break;
                case ACTIVATION_ERROR_CODES.REFUSED:
                    lblStatus.Text = "The activation service refused the activation: " + error.Message;
                    break;
                default:
                    lblStatus.Text = "The activation service could not be reached: " + error.Message;
                    break;
            }
        }
    }
}
