/*
 * A settings dialog built entirely in code: each box and check box is filled from AppInfo.config,
 * either from its app settings or from the "HL7ConnectionString" connection string. On OK every
 * value is compared with the stored one and written back. The configuration is saved only when
 * something changed, and the dialog then closes with OK; if nothing changed it closes with Cancel.
 * If saving fails, an error is shown and the dialog stays open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonControls;
using HL7MappingApplication.BL;

namespace HL7MappingApplication
{
    /// <summary>
    /// The mapper's settings: the database connection, the folder and version of the HL7
    /// definitions, the queue table, and how mappings are opened and tested. OK saves the
    /// configuration and answers DialogResult.OK when something changed, so the panes are loaded
    /// again.
    /// </summary>
    public class ConfigurationForm : Form
    {
        private ConnectionStringControl connectionStringControl;
        private TextBox txtRulesPath, txtQueueTableName;
        private ComboBox cbMsgConfigVersion;
        private CheckBox chbUseLast, chbRollbackInboundTest, chbInsertNULLs, chbIsUTF8;

        public ConfigurationForm()
        {
            Text = "Configuration";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(620, 400);
            Font = new Font("Arial", 9F);

            System.Configuration.Configuration config = AppInfo.config;
            System.Configuration.ConnectionStringSettings conn = config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"];
            connectionStringControl = new ConnectionStringControl { Name = "connectionStringControl", Location = new Point(6, 6), Width = 608 };
            Controls.Add(connectionStringControl);
            connectionStringControl.initView(conn.ProviderName, conn.ConnectionString, conn.ConnectionString);

            // top is the running y position; AddTextBox and AddCheckBox advance it through ref, so
            // the order of the calls is the order of the rows on screen.
            int top = connectionStringControl.Bottom + 10;
            txtRulesPath = AddTextBox("txtRulesPath", "HL7 definitions folder (empty: the program's):", Setting("RulesPath"), ref top);
            Button btnBrowse = new Button { Name = "btnBrowse", Text = "...", Location = new Point(txtRulesPath.Right + 4, txtRulesPath.Top - 1), Width = 30 };
            btnBrowse.Click += (s, e) =>
            {
                // The browser opens at the current path; only OK replaces the box's text.
                using (FolderBrowserDialog fbd = new FolderBrowserDialog { SelectedPath = txtRulesPath.Text })
                    if (fbd.ShowDialog() == DialogResult.OK)
                        txtRulesPath.Text = fbd.SelectedPath;
            };
            Controls.Add(btnBrowse);
            Controls.Add(new Label { Text = "HL7 definitions version:", Location = new Point(12, top + 3), AutoSize = true });
            cbMsgConfigVersion = new ComboBox { Name = "cbMsgConfigVersion", Location = new Point(280, top), Width = 100, Text = Setting("MsgConfigVersion") };
            string folder = MessageHandling.PathToFlavor ?? "";
            // The offered versions are the extensions of the files named msgRules.* in that
            // folder, with their dot: a file "msgRules.v25" would give ".v25". The combo box keeps
            // its default editable style, so a version that is not in the list can be typed.
            if (Directory.Exists(folder))
                cbMsgConfigVersion.Items.AddRange(Directory.GetFiles(folder, "msgRules.*").Select(f => (object)Path.GetExtension(f)).ToArray());
            Controls.Add(cbMsgConfigVersion);
            // The combo box is laid out by hand, so top is advanced here as AddTextBox would do
            // it.
            top += 28;
            txtQueueTableName = AddTextBox("txtQueueTableName", "Queue table of the outbound triggers:", Setting("QueueTableName"), ref top);
            chbUseLast = AddCheckBox("chbUseLast", "Open the last mapping, direction and event type at start", "UseLast", ref top);
            chbRollbackInboundTest = AddCheckBox("chbRollbackInboundTest", "Roll back the rows of inbound tests", "RollbackInboundTest", ref top);
            chbInsertNULLs = AddCheckBox("chbInsertNULLs", "Insert NULL for empty message fields", "InsertNULLs", ref top);
            chbIsUTF8 = AddCheckBox("chbIsUTF8", "Messages are UTF-8", "IsUTF8", ref top);

            Button btnOK = new Button { Name = "btnOK", Text = "OK", Location = new Point(448, top + 8), Width = 80 };
            btnOK.Click += btnOK_Click;
            Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(534, top + 8), Width = 80 };
            Controls.AddRange(new Control[] { btnOK, btnCancel });
            CancelButton = btnCancel;
            // The dialog is shrunk or grown to end 12 pixels below the buttons.
            ClientSize = new Size(620, btnOK.Bottom + 12);
        }

        /// <summary>
        /// A key missing from the app settings reads as "".
        /// </summary>
        private static string Setting(string Key)
        {
            System.Configuration.KeyValueConfigurationElement setting = AppInfo.config.AppSettings.Settings[Key];
            return setting == null ? "" : setting.Value;
        }

        private TextBox AddTextBox(string Name, string Caption, string Value, ref int Top)
        {
            Controls.Add(new Label { Text = Caption, Location = new Point(12, Top + 3), AutoSize = true });
            TextBox box = new TextBox { Name = Name, Text = Value, Location = new Point(280, Top), Width = 290 };
            Controls.Add(box);
            Top += 28;
            return box;
        }

        private CheckBox AddCheckBox(string Name, string Caption, string Key, ref int Top)
        {
            // Checked only when the stored value is "true" in any case; a missing key or any other
            // value leaves the box unchecked.
            CheckBox box = new CheckBox { Name = Name, Text = Caption, Location = new Point(12, Top), AutoSize = true, Checked = Setting(Key).ToLower() == "true" };
            Controls.Add(box);
            Top += 24;
            return box;
        }

        /// <summary>
        /// Writes the settings that changed and saves the configuration.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            System.Configuration.Configuration config = AppInfo.config;
            System.Configuration.ConnectionStringSettings conn = config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"];
            string provider = connectionStringControl.ResolveSQLProvider();
            // A new provider counts as a change even when the connection text is the same.
            bool changed = conn.ConnectionString != connectionStringControl.txtHl7Str.Text || conn.ProviderName != provider;
            conn.ConnectionString = connectionStringControl.txtHl7Str.Text;
            conn.ProviderName = provider;
            foreach (var setting in new[] { new { Key = "RulesPath", Value = txtRulesPath.Text }, new { Key = "MsgConfigVersion", Value = cbMsgConfigVersion.Text },
                new { Key = "QueueTableName", Value = txtQueueTableName.Text }, new { Key = "UseLast", Value = Bool(chbUseLast) },
                new { Key = "RollbackInboundTest", Value = Bool(chbRollbackInboundTest) }, new { Key = "InsertNULLs", Value = Bool(chbInsertNULLs) },
                new { Key = "IsUTF8", Value = Bool(chbIsUTF8) } })
            {
                // Each value is compared with Setting before ResetOneSettingValue is called for
                // its key, and every value is passed on, changed or not.
                changed |= Setting(setting.Key) != setting.Value;
                AppInfo.ResetOneSettingValue(setting.Key, setting.Value);
            }
            if (!changed)
            {
                // Setting DialogResult on a modal form closes it, so an unchanged configuration
                // closes with Cancel and is not saved.
                DialogResult = DialogResult.Cancel;
                return;
            }
            try
            {
                // Modified writes only the sections whose values changed.
                config.Save(System.Configuration.ConfigurationSaveMode.Modified);
            }
            catch (Exception ex)
            {
                AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error);
                // DialogResult stays unset here, so the dialog stays open after the error.
                return;
            }
            DialogResult = DialogResult.OK;
        }

        private static string Bool(CheckBox box)
        {
            // Written in lower case, the form AddCheckBox compares against.
            return box.Checked ? "true" : "false";
        }
    }
}
