using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace CommonControls
{
    /// <summary>
    /// The About box of the running program: its name, version and copyright.
    /// </summary>
    public class About : Form
    {
        public About()
        {
            // GetEntryAssembly is null when no managed entry point started the process, and then
            // the code falls back to this library's own assembly.
            Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            AssemblyName name = program.GetName();
            AssemblyProductAttribute product = program.GetCustomAttribute<AssemblyProductAttribute>();
            AssemblyCopyrightAttribute copyright = program.GetCustomAttribute<AssemblyCopyrightAttribute>();
            // A missing or empty product attribute falls back to the assembly's simple name, so
            // the title and the bold label are never left without a name.
            string programName = product != null && product.Product != "" ? product.Product : name.Name;

            Text = "About " + programName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(320, 130);
            Label lblName = new Label { Name = "lblName", Text = programName, Font = new Font(Font.FontFamily, 12f, FontStyle.Bold), Location = new Point(16, 16), AutoSize = true };
            Label lblVersion = new Label { Name = "lblVersion", Text = "Version " + name.Version, Location = new Point(16, 48), AutoSize = true };
            Label lblCopyright = new Label { Name = "lblCopyright", Text = copyright != null ? copyright.Copyright : "", Location = new Point(16, 70), AutoSize = true };
            Button btnOK = new Button { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(228, 94) };
            Controls.AddRange(new Control[] { lblName, lblVersion, lblCopyright, btnOK });
            // Setting one button as both accept and cancel makes Enter and Escape close the dialog
            // with DialogResult.OK.
            AcceptButton = CancelButton = btnOK;
        }
    }
}
