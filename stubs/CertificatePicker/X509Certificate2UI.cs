// Stand-in for Windows' certificate picker (System.Security's X509Certificate2UI), which Mono
// does not implement: a plain list dialog over the certificates it is given.
using System.Drawing;
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    /// <summary>
    /// Shows the given certificates in a modal list with subject, issuer and expiry columns. It
    /// returns the rows selected when OK is pressed or a row is double-clicked, and an empty
    /// collection on Cancel; only MultiSelection allows several rows.
    /// </summary>
    public enum X509SelectionFlag
    {
        SingleSelection = 0,
        MultiSelection = 1
    }

    public static class X509Certificate2UI
    {
        /// <summary>
        /// Lists the certificates by subject, issuer and expiry; returns the chosen ones, or an
        /// empty collection when the dialog is cancelled.
        /// </summary>
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            X509Certificate2Collection selected = new X509Certificate2Collection();
            using (Form dlg = new Form())
            {
                dlg.Text = title;
                dlg.ClientSize = new Size(560, 320);
                dlg.StartPosition = FormStartPosition.CenterParent;
                Label lbl = new Label { Text = message, Dock = DockStyle.Top, Height = 24 };
                ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = selectionFlag == X509SelectionFlag.MultiSelection };
                list.Columns.Add("Subject", 260);
                list.Columns.Add("Issuer", 180);
                list.Columns.Add("Expires", 100);
                foreach (X509Certificate2 cert in certificates)
                {
                    ListViewItem item = new ListViewItem(new string[] { cert.Subject, cert.Issuer, cert.NotAfter.ToShortDateString() });
                    item.Tag = cert;
                    list.Items.Add(item);
                }
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                dlg.Controls.Add(list);
                dlg.Controls.Add(lbl);
                dlg.Controls.Add(buttons);
                dlg.AcceptButton = ok;
                dlg.CancelButton = cancel;
                list.DoubleClick += (s, e) => dlg.DialogResult = DialogResult.OK;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    foreach (ListViewItem item in list.SelectedItems)
                        selected.Add((X509Certificate2)item.Tag);
                }
            }
            return selected;
        }
    }
}
