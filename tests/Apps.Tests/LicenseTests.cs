using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RZ.LicenseLib;
using Xunit;

// License reads and writes HL7KitPro.Lic next to the running assembly (the test output folder):
// each test starts without it and removes it afterwards.
public class LicenseTests : IDisposable
{
    static readonly string LicencePath = AppDomain.CurrentDomain.BaseDirectory + "HL7KitPro.Lic";

    public LicenseTests() { File.Delete(LicencePath); }
    public void Dispose() { File.Delete(LicencePath); }

    // A licence file as EncodeCSV writes it, for the hardware given, with an activation code line.
    static void WriteLicence(string hardDisk, string exp, string activationCode)
    {
        string regCode = string.Concat(Encoding.ASCII.GetBytes(
            $"PRODUCT=ZiKiT2020,HDSN={hardDisk},NIC=MACAddress,CPUID=0F0F0F0F00000000,{exp}MSVERIFY=Contoso").Select(b => b.ToString("X2")));
        File.WriteAllLines(LicencePath, new[] { "SN=SN-1,EMAIL=user@example.com,REGCODE=" + regCode, activationCode });
    }

    [Fact]
    public void NoLicenceFile_CheckIsFalse()
    {
        var license = new License();
        Assert.False(license.LicenseFileExists);
        Assert.False(license.Check());
    }

    [Fact]
    public void LicenceForAnotherMachine_CheckIsFalseAndHashesDiffer()
    {
        WriteLicence("0000AAAA", "", "0123456789AB");
        var license = new License();
        Assert.True(license.LicenseFileExists);
        Assert.False(license.Check());
        // The programs' "Hardware Data is not valid" condition.
        Assert.Equal("0123456789AB", license._LicHash);
        Assert.Matches("^[0-9A-F]{12}$", license._PCHash);
        Assert.NotEqual(license._LicHash, license._PCHash);
    }

    [Fact]
    public void EncodeCSV_WritesTheFileCheckReadsBack()
    {
        string csv = new License().EncodeCSV("SN-1", "user@example.com");
        var license = new License();
        Assert.True(license.LicenseFileExists);
        Assert.Equal(csv, license.RegistrationCode);
        Assert.Equal("SN-1", license.SerialNo);
        Assert.Equal("user@example.com", license.EMailAddress);
        Assert.Null(license.ActivationCode);
        Assert.False(license.Check());
    }

    [Fact]
    public void Register_ActivateAndEvaluate_AreRefusedByTheStandIn()
    {
        string message = null, activateStatus = null, evaluateStatus = null;
        bool activated = true, evaluated = true;
        // The window runs on the window thread, to which the service's answers come back; the
        // service listens on a free port that the client's appSettings key names.
        string prefix = "http://127.0.0.1:" + DicomTests.FreePort() + "/";
        var config = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
            new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile },
            System.Configuration.ConfigurationUserLevel.None);
        config.AppSettings.Settings.Remove("ActivationWS.ActivationService");
        config.AppSettings.Settings.Add("ActivationWS.ActivationService", prefix + "ActivationService.asmx");
        config.Save();
        System.Configuration.ConfigurationManager.RefreshSection("appSettings");
        var service = ActivationService.Program.Start(prefix);
        try
        {
            WindowThread.Run(() =>
            {
                var form = new Register(new License(), "Your evaluation period has expired.");
                form.Show();
                T Find<T>(string name) where T : Control => (T)form.Controls.Find(name, true)[0];
                string Click(string button)
                {
                    Find<Button>(button).PerformClick();
                    for (int i = 0; i < 600 && !Find<Button>("btnActivate").Enabled; i++) { Application.DoEvents(); Thread.Sleep(50); }
                    return Find<Label>("lblStatus").Text;
                }
                message = Find<Label>("lblMessage").Text;
                Find<TextBox>("txtSerial").Text = "SN-1";
                Find<TextBox>("txtEmail").Text = "user@example.com";
                activateStatus = Click("btnActivate");
                evaluateStatus = Click("btnEvaluate");
                activated = form.WasActivated;
                evaluated = form.WasEvaluated;
                form.Close();
            });
        }
        finally { service.Stop(); }
        Assert.Equal("Your evaluation period has expired.", message);
        Assert.StartsWith("The activation service refused the activation: Activate refused", activateStatus);
        Assert.StartsWith("The activation service refused the activation: ActivateEvaluationLicense refused", evaluateStatus);
        Assert.False(activated);
        Assert.False(evaluated);
        Assert.False(new License().Check());
    }

    // The check's rules beyond a missing file and another machine's code: an expiry date, in the
    // activation code or in the registration code, is read but passes nothing, and a wrong
    // activation code is refused and not saved.
    [Theory]
    [InlineData(-30, false)]
    [InlineData(30, true)]
    public void ExpiryDate_IsReadButPassesNothing(int days, bool inRegistrationCode)
    {
        DateTime expiry = DateTime.Today.AddDays(days);
        if (inRegistrationCode)
            WriteLicence("0000AAAA", $"EXP={expiry:yyyy-MM-dd},", "0123456789AB");
        else
            WriteLicence("0000AAAA", "", "0123456789AB:" + expiry.ToBinary());
        var license = new License();
        Assert.False(license.Check());
        Assert.Equal(expiry, license.ExpirationDate);
    }

    [Fact]
    public void Activate_WithAWrongCode_IsRefusedAndNotSaved()
    {
        var license = new License();
        license.EncodeCSV("SN-1", "user@example.com");
        Assert.Equal(ACTIVATION_ERROR_CODES.INVALID_SERIAL, license.Activate("0123456789ab"));
        Assert.False(license.Check());
        Assert.Null(new License().ActivationCode);
    }
}
