using System.Drawing;
using System.Windows.Forms;

namespace CommonControls
{
    /// <summary>
    /// Colours and files shared by the suite's windows.
    /// </summary>
    public static class HL7UIDefinitions
    {
        /// <summary>
        /// Background of a text box whose value was changed and is not saved yet.
        /// </summary>
        public static Color ChangedBackground = Color.FromArgb(255, 250, 205);
        /// <summary>
        /// Background of an item that is in use, e.g. a mapped field or column.
        /// </summary>
        public static Color InUseColor = Color.FromArgb(204, 236, 204);
        public static Color SelectedColor = Color.FromArgb(166, 202, 240);
        /// <summary>
        /// The user manual, opened with its associated program from the programs' folder.
        /// </summary>
        public static string UserManualFileName = "UserManual.pdf";
        /// <summary>
        /// The suite's dark menu and header colour.
        /// </summary>
        internal static Color DarkBackground = Color.FromArgb(9, 40, 68);
    }

    /// <summary>
    /// A flat button, usually showing an icon.
    /// </summary>
    public class HL7IconButton : Button
    {
        public HL7IconButton()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
        }
    }

    /// <summary>
    /// The main menu in the suite's dark flat look.
    /// </summary>
    public class HL7MainMenu : MenuStrip
    {
        public HL7MainMenu()
        {
            BackColor = HL7UIDefinitions.DarkBackground;
            ForeColor = Color.White;
        }
    }

    /// <summary>
    /// A grid with flat borders and dark column headers.
    /// </summary>
    public class HL7Grid : DataGridView
    {
        public HL7Grid()
        {
            BackgroundColor = Color.White;
            BorderStyle = BorderStyle.None;
            EnableHeadersVisualStyles = false;
            ColumnHeadersDefaultCellStyle.BackColor = HL7UIDefinitions.DarkBackground;
            ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            DefaultCellStyle.SelectionBackColor = HL7UIDefinitions.SelectedColor;
            DefaultCellStyle.SelectionForeColor = Color.Black;
        }
    }

    /// <summary>
    /// An owner-drawn combo box. With GetItemValuesHandler set, each item shows the handler's text,
    /// greyed when the item is not enabled and bold on the in-use colour when it is in use;
    /// without it, the item's own text.
    /// </summary>
    public class HL7ComboBox : ComboBox
    {
        public HL7ComboBox()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        public GetItemValues GetItemValuesHandler { get; set; }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            Color back = (e.State & DrawItemState.Selected) != 0 ? HL7UIDefinitions.SelectedColor : Color.White;
            if (e.Index >= 0 && e.Index < Items.Count)
            {
                bool inUse = false, enabled = true;
                string text = GetItemValuesHandler != null ? GetItemValuesHandler(e.Index, out inUse, out enabled) : GetItemText(Items[e.Index]);
                if (inUse && back == Color.White)
                    back = HL7UIDefinitions.InUseColor;
                using (SolidBrush brush = new SolidBrush(back))
                    e.Graphics.FillRectangle(brush, e.Bounds);
                using (Font font = new Font(Font, inUse ? FontStyle.Bold : FontStyle.Regular))
                    TextRenderer.DrawText(e.Graphics, text, font, e.Bounds, enabled ? Color.Black : SystemColors.GrayText,
                        TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
            }
            else
                using (SolidBrush brush = new SolidBrush(back))
                    e.Graphics.FillRectangle(brush, e.Bounds);
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }
}
