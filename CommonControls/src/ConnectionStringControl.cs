/*
 * Builds the pair of connection strings that the DICOM and HL7 sides use for one of three database
 * types, and tests them. initView loads a saved provider and both strings into the controls. The
 * database-type handler then switches between three views: the SQLite path panel, the ODBC DSN
 * combo, and the manual text boxes. Each view writes into txtDicomStr and txtHl7Str, which callers
 * read along with ResolveSQLProvider. Setting a checkbox, selection or path fires handlers that
 * rewrite the strings or toggle other controls, so the order of assignments matters. DSN names
 * come from the registry. The DICOM string is tested through a native library and the HL7 string
 * through the DAL services.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;


using System.Data.SqlClient;
using CommonControls;
using System.IO;
using DAL;
using Microsoft.Win32;

namespace CommonControls
{
    public partial class ConnectionStringControl : UserControl
    {
        public ConnectionStringControl()
        {
            InitializeComponent();
            // Index 0 is "SQLite", and setting it fires cmbDbType_SelectedIndexChanged, so the
            // control opens on the SQLite panel with both strings built from the path.
            cmbDbType.SelectedIndex = 0;
            dlgBrowseSQLite.InitialDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            // The designer leaves cbBuiltInDB enabled, so Browse starts disabled.
            btnBrowse.Enabled = !cbBuiltInDB.Enabled;
        }

        /// <summary>
        /// Returns 0 when the string or SQLite path connects; on failure it may write an ANSI
        /// reason into the buffer at lpMessage.
        /// </summary>
        [DllImport("DSRSVCP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int CheckConnectionStr([MarshalAs(UnmanagedType.LPStr)] string lpString, [MarshalAs(UnmanagedType.LPStr)] string lpPath, [MarshalAs(UnmanagedType.SysInt)] IntPtr lpMessage);



        /// <summary>
        /// Expects non-null arguments and a provider such as "MSSQL_odbc", "MSSQL_client" or
        /// "SQLite", as produced by ResolveSQLProvider. Setting Provider fires the type handler,
        /// which may reset the strings to "dsn="; the saved strings are written back at the end.
        /// </summary>
        public void initView(string provider, string dicomStr, string hl7Str)
        {
            LoadDSNList();
            foreach (string dbType in cmbDbType.Items)
            {
                if (provider.StartsWith(dbType))
                {
                    Provider = dbType;
                    break;
                }
            }

            // Example: "MSSQL_client" selects MSSQL and turns on manual mode with the client
            // checkbox, and the saved strings then fill the visible text boxes.
            if (provider.EndsWith("client"))
            {
                cbAdvanced.Checked = true;
                cbClient.Checked = true;
            }
            else if (provider.EndsWith("odbc"))
            {
                cbClient.Checked = false;
                if (dicomStr.Contains("dsn=") && hl7Str.Contains("dsn="))
                {
                    cbAdvanced.Checked = false;
                    // "dsn=Foo;" becomes "Foo". A name not in the list gives index -1, which
                    // leaves no DSN selected.
                    cmbDSN.SelectedIndex = cmbDSN.Items.IndexOf(dicomStr.Replace("dsn=", "").Replace(";", "").Trim());
                }
                else
                {
                    cbAdvanced.Checked = true;
                }
            }
            else //provider is SQLite
            {
                // Setting the path fires txtSQLitePath_TextChanged, which regenerates both strings
                // from it.
                txtSQLitePath.Text = ExtractDbFileName(hl7Str);
                if (txtSQLitePath.Text == null || txtSQLitePath.Text == "")
                {
                    // The designer starts this box checked, so it is unchecked first to make the
                    // second assignment fire CheckedChanged and load the built-in path.
                    cbBuiltInDB.Checked = false;
                    cbBuiltInDB.Checked = true;
                }
                else
                {
                    cbBuiltInDB.Checked = false;
                }
                // Returning here keeps the strings derived from the path instead of the saved
                // ones.
                return;
            }
            txtDicomStr.Text = dicomStr;
            txtHl7Str.Text = hl7Str;
        }



        /// <summary>
        /// Returns the first piece containing ".DB" in any case, splitting on '=' and ';'. For
        /// example, "Data Source=C:\x\My.db; Version=3;" yields "C:\x\My.db". A string starting
        /// with "#", or one with no such piece, yields "".
        /// </summary>
        static string ExtractDbFileName(string sqliteStr)
        {
            if (!sqliteStr.StartsWith("#"))
            {
                var options = sqliteStr.Split(new char[] { '=', ';' });
                foreach (string opt in options)
                {
                    if (opt.ToUpper().Contains(".DB"))
                    {
                        return opt;
                    }
                }
            }
            return "";
        }


        /// <summary>
        /// The getter needs a selected item; the setter takes one of the item texts "SQLite",
        /// "MSSQL" or "MySQL".
        /// </summary>
        public string Provider
        {
            get { return cmbDbType.SelectedItem.ToString(); }
            set { cmbDbType.SelectedIndex = cmbDbType.Items.IndexOf(value); }
        }

        bool isSQLite
        {
            get
            {
                return Provider == "SQLite";
            }
        }

        /// <summary>
        /// Adds names not yet listed and never removes any. A missing registry key gives a null
        /// array, which throws inside the loop and lands in the catch.
        /// </summary>
        void LoadDSNList()
        {
            //get list of DSNs
            try
            {
                string[] dsnList = GetOdbcDataSourceNames();

                foreach (string item in dsnList)
                {
                    if (!cmbDSN.Items.Contains(item))
                    {
                        cmbDSN.Items.Add(item);
                    }
                }
                noDSN = false;
            }
            catch (Exception ex)
            {
                // The box appears only when manual mode is already on and the previous load
                // succeeded, so repeated failures do not show it again.
                if (cbAdvanced.Checked && !noDSN)
                {
                    MessageBox.Show("Use manual Connection string or Install DSN.", "Could not find DSN source", MessageBoxButtons.OK);
                }
                noDSN = true;
                // Checking this fires cbMSadvanced_CheckedChanged, which shows the manual string
                // boxes in place of the DSN list.
                cbAdvanced.Checked = true;
            }
        }


        string BuiltInDbPath
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "DicomServer.db");
            }
        }

        public string DefaultSQLiteStr
        {
            get
            {
                return "Data Source=" + BuiltInDbPath + "; Version=3;";
            }
        }

        /// <summary>
        /// Falls back to the built-in database whenever the typed path names no existing file,
        /// including an empty path.
        /// </summary>
        string SQLiteConnStr
        {
            get
            {
                if (File.Exists(txtSQLitePath.Text))
                {
                    return "Data Source=" + txtSQLitePath.Text + "; Version=3;";
                }
                else
                {
                    return DefaultSQLiteStr;
                }
            }
        }

        public bool noDSN { get; private set; }


        /// <summary>
        /// Reads the value names under the 32-bit ODBC data source key, from HKEY_LOCAL_MACHINE by
        /// default or HKEY_CURRENT_USER when userDSN is true. Returns null if the key is absent.
        /// </summary>
        static string[] GetOdbcDataSourceNames(bool userDSN = false)
        {
            string[] dsnNames = null;

            using (RegistryKey localKey = userDSN? Registry.CurrentUser : Registry.LocalMachine)
            {
                using (RegistryKey dataSourcesKey = localKey.OpenSubKey(@"SOFTWARE\WOW6432Node\ODBC\ODBC.INI\ODBC Data Sources"))
                {
                    if (dataSourcesKey != null)
                    {
                        dsnNames = dataSourcesKey.GetValueNames();
                    }
                }
            }
            return dsnNames;
        }



        public string ResolveSQLProvider()
        {
            // For example, MSSQL with the client box checked gives "MSSQL_client", MySQL gives
            // "MySQL_odbc" because its client box is hidden and so unchecked, and SQLite gives
            // "SQLite".
            return Provider + (Provider == "SQLite" ? "" : (cbClient.Checked ? "_client" : "_odbc"));
        }



        public bool TestDicomConnection(string ConnStr, string sqlitePath, out string message)
        {
            // The native check writes a failure's reason into this buffer of 1024 bytes.
            IntPtr p = Marshal.AllocHGlobal(1024);
            try
            {
                // A zero first byte makes the message read as empty if the native call writes
                // nothing.
                Marshal.WriteByte(p, 0);
                int res = CheckConnectionStr(ConnStr, sqlitePath, p);
                message = Marshal.PtrToStringAnsi(p);
                return res == 0;
            }
            catch (Exception ex)
            {
                // Covers failures of the call itself, such as the native library failing to load.
                message = ex.Message;
                return false ;
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        /// <summary>
        /// Maps the resolved provider to a DAL service built from txtHl7Str. An unmatched provider
        /// returns false without connecting. Only DbException is caught here; other exceptions
        /// reach TestConnections.
        /// </summary>
        bool TestHl7Connection(string fullProvider, out string dbName)
        {
            try
            {
                IDBService db = null;
                string connStr = txtHl7Str.Text;
                switch (fullProvider)
                {
                    case "SQLite":
                        db = new SQLiteDBService(connStr);
                        break;
                    case "MSSQL_odbc":
                        db = new MSSQLOdbcService(connStr);
                        break;
                    case "MSSQL_client":
                        db = new MSSQLDbClient(connStr);
                        break;
                    case "MySQL_odbc":
                        db = new MySQLODBCService(connStr);
                        break;
                    default:
                        dbName = "";
                        return false;
                }
                // Opens and then closes a connection; the database name is read afterwards.
                db.GetGenericConnection();
                db.CloseConnection();
                dbName = db.DataBaseName;
                return true;
            }
            catch (DbException e)
            {
                MessageBox.Show(e.Message, "ZiKiT could not connect to DB!");
                dbName = "";
                return false;
            }



        }

        #region Events

        private void cmbDbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (cmbDbType.SelectedItem.ToString())
            {
                case "MSSQL":
                    pnlSQLite.Visible = false;
                    pnlSQLite.SendToBack();
                    // In DSN mode both strings restart as "dsn=" until a DSN is chosen, and the
                    // list is refreshed.
                    cmbDSN.Visible = !cbAdvanced.Checked;
                    lblMSDSN.Visible = !cbAdvanced.Checked;
                    if (!cbAdvanced.Checked)
                    {
                        txtDicomStr.Text = "dsn=";
                        txtHl7Str.Text = "dsn=";
                        LoadDSNList();
                    }
                    cbAdvanced.Visible = true;
                    cbClient.Text = "Use  SqlData Client";
                    break;
                case "MySQL":
                    pnlSQLite.Visible = false;
                    pnlSQLite.SendToBack();
                    cmbDSN.Visible = !cbAdvanced.Checked;
                    lblMSDSN.Visible = !cbAdvanced.Checked;
                    if (!cbAdvanced.Checked)
                    {
                        txtDicomStr.Text = "dsn=";
                        txtHl7Str.Text = "dsn=";
                        LoadDSNList();
                    }
                    // Hiding the client box fires cbClient_VisibleChanged, which unchecks it, so
                    // MySQL always resolves to the ODBC provider.
                    cbAdvanced.Visible = false;
                    cbClient.Visible = false;
                    break;
                case "SQLite":
                default:
                    // Unchecking fires cbMSadvanced_CheckedChanged, which shows the DSN combo and
                    // its label, so these are hidden after it.
                    cbAdvanced.Checked = false;
                    cbAdvanced.Visible = false;
                    cbClient.Checked = false;
                    cmbDSN.Visible = false;
                    lblMSDSN.Visible = false;
                    txtDicomStr.Text = SQLiteConnStr;
                    txtHl7Str.Text = SQLiteConnStr;
                    // The panel occupies the area of the manual-string rows, so it is raised above
                    // them.
                    pnlSQLite.BringToFront();
                    pnlSQLite.Visible = true;
                    break;
            }
        }

        private void cbMSadvanced_CheckedChanged(object sender, EventArgs e)
        {
            if (cbAdvanced.Checked)
            {
                lblPrimary.Text = "DICOM";
                lblPrimary.Visible = true;
                // Showing or hiding the string boxes fires their VisibleChanged handlers, which
                // show or hide the matching test buttons.
                txtDicomStr.Visible = true;
                lblSecondary.Visible = true;
                txtHl7Str.Visible = true;
                lblMSDSN.Visible = false;
                cmbDSN.Visible = false;

                cbClient.Visible = true;
            }
            else
            {
                lblPrimary.Visible = false;
                txtDicomStr.Visible = false;
                lblSecondary.Visible = false;
                txtHl7Str.Visible = false;
                lblMSDSN.Visible = true;
                cmbDSN.Visible = true;
                cbClient.Visible = false;

                if (!isSQLite)
                {
                    LoadDSNList();
                }
            }
        }

        private void cmbDSN_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Both services use the same data source; with none selected (index -1) the strings stay.
            if (cmbDSN.SelectedItem == null)
                return;
            txtDicomStr.Text = "dsn=" + cmbDSN.SelectedItem.ToString();
            txtHl7Str.Text = "dsn=" + cmbDSN.SelectedItem.ToString();
        }

        private void TestConnections(bool checkDicom = true, bool checkHl7 = true)
        {
            try
            {
                string dbName = "";
                if (isSQLite)
                {
                    // A missing or zero-length file stops both tests before either runs.
                    if (!File.Exists(txtSQLitePath.Text) || File.ReadAllBytes(txtSQLitePath.Text).Length == 0)
                    {
                        MessageBox.Show("Chosen SQLite DB file is empty or does not exist!", "Connection Test Failed");
                        return;
                    }
                }

                if (checkHl7)
                {
                    // HL7 is tested first, then DICOM, each reporting its own result.
                    if (TestHl7Connection(ResolveSQLProvider(), out dbName))
                    {
                        MessageBox.Show(string.Format("ZiKiT Service has successfuly connected to Databas named: {0}", dbName), "Connection Test Passed!");
                    }
                    else
                    {
                        MessageBox.Show("ZiKiT Service could not connect to the Database", "Connection Test Failed!");
                    }
                }
                if (checkDicom)
                {
                    // For SQLite the native check gets an empty string and the file path;
                    // otherwise it gets the DICOM string and an empty path.
                    if (TestDicomConnection(isSQLite ? "" : txtDicomStr.Text, isSQLite ? txtSQLitePath.Text : "", out string reason))
                    {
                        MessageBox.Show("DicomServer has successfuly connected to the Database", "Connection Test Passed!");
                    }
                    else
                    {
                        MessageBox.Show("DicomServer could not connect to the Database:\n" + reason, "Connection Test Failed!");
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything the tests throw, such as file read errors or non-database
                // errors from the HL7 test.
                MessageBox.Show(ex.Message, "Connectiion Test failed!");
            }
        }

        private void btnTestDSN_Click(object sender, EventArgs e)
        {
            TestConnections();
        }

        #endregion

        private void btnTestDicom_Click(object sender, EventArgs e)
        {
            // Tests only the DICOM string.
            TestConnections(checkHl7: false);
        }

        private void btnTestHl7_Click(object sender, EventArgs e)
        {
            // Tests only the HL7 string.
            TestConnections(checkDicom: false);
        }

        private void txtDicomStr_VisibleChanged(object sender, EventArgs e)
        {
            btnTestDicom.Visible = txtDicomStr.Visible;
        }

        private void txtHl7Str_VisibleChanged(object sender, EventArgs e)
        {
            btnTestHl7.Visible = txtHl7Str.Visible;
        }



        private void cbClient_VisibleChanged(object sender, EventArgs e)
        {
            if (!cbClient.Visible)
            {
                // A hidden client box is kept unchecked, so ResolveSQLProvider yields "_odbc"
                // whenever it is hidden.
                cbClient.Checked = false;
            }
        }

        private void cbClient_CheckedChanged(object sender, EventArgs e)
        {
            if (cbClient.Checked)
            {
                if (Provider == "MSSQL")
                {
                    ttConnectionTool.SetToolTip(txtHl7Str, "a dotNet Data.SqlClient Connection string");
                }
                else if (Provider == "MySQL")
                {
                    ttConnectionTool.SetToolTip(txtHl7Str, "a dotNet MySQL Client Data Service Connection string");
                }
            }
            else
            {
                ttConnectionTool.SetToolTip(txtHl7Str, "a dotNet ODBC Connection string");
            }
        }

        private void btnCpyPath_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(txtSQLitePath.Text);
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            if (dlgBrowseSQLite.ShowDialog() == DialogResult.OK)
            {
                txtSQLitePath.Text = dlgBrowseSQLite.FileName;
            }
        }

        private void cbBuiltInDB_CheckedChanged(object sender, EventArgs e)
        {
            if (cbBuiltInDB.Checked)
            {
                // Setting the path fires txtSQLitePath_TextChanged, which rebuilds both strings;
                // unchecking keeps the current path and only enables Browse.
                txtSQLitePath.Text = BuiltInDbPath;
                btnBrowse.Enabled = false;
            }
            else
            {
                btnBrowse.Enabled = true;
            }
        }

        private void txtSQLitePath_TextChanged(object sender, EventArgs e)
        {
            // Both sides share one SQLite string, falling back to the built-in database when the
            // path names no existing file.
            txtHl7Str.Text = SQLiteConnStr;
            txtDicomStr.Text = SQLiteConnStr;
        }

    }
}
