/*
 * DataGrid column styles that draw their own cells and, while a cell is edited, lay a hosted
 * control over it. The abstract base owns painting, Edit, Commit and Abort. Subclasses only
 * convert values: GetText for display, SetHostedValue when editing starts and GetHostedValue at
 * commit. The editRow field links an Edit to the Commit for the same row. Setting Owner makes the
 * hosted control a child of the grid so it can appear over the cell.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TrxControls
{
    /// <summary>
    /// Hücreyi kendisi çizen, düzenlemede HostedControl'ü hücrenin üstüne yerleştiren DataGrid sütunu.
    /// </summary>
    public abstract class trxDataGridCustomColumnBase : DataGridColumnStyle
    {
        /// <summary>
        /// Created by the subclass constructor and kept hidden except while an editable, visible
        /// cell is being edited.
        /// </summary>
        public Control HostedControl;
        public Color AlternatingBackColor = Color.White;
        /// <summary>
        /// -1 means no edit is in progress. Commit writes back only when this equals the row it is
        /// given.
        /// </summary>
        int editRow = -1;
        DataGrid owner;

        protected trxDataGridCustomColumnBase(Control hosted)
        {
            HostedControl = hosted;
            HostedControl.Visible = false;
        }

        public DataGrid Owner
        {
            get { return owner; }
            set
            {
                owner = value;
                // The control is added once. Setting Owner to null leaves it in the previous grid.
                if (owner != null && HostedControl.Parent != owner) owner.Controls.Add(HostedControl);
            }
        }

        protected abstract string GetText(object value);
        protected abstract void SetHostedValue(object value);
        protected abstract object GetHostedValue();

        protected virtual void PaintValue(Graphics g, Rectangle bounds, object value, Brush fore)
        {
            StringFormat sf = new StringFormat();
            sf.Alignment = Alignment == HorizontalAlignment.Right ? StringAlignment.Far : Alignment == HorizontalAlignment.Center ? StringAlignment.Center : StringAlignment.Near;
            sf.LineAlignment = StringAlignment.Center;
            // Falls back to Control.DefaultFont when the column is not yet attached to a table
            // style with a grid.
            g.DrawString(GetText(value), DataGridTableStyle != null && DataGridTableStyle.DataGrid != null ? DataGridTableStyle.DataGrid.Font : Control.DefaultFont, fore, bounds, sf);
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum)
        {
            Paint(g, bounds, source, rowNum, false);
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, bool alignToRight)
        {
            // Rows 1, 3, 5… get AlternatingBackColor, and rows 0, 2, 4… get the owner's back
            // color, or white without an owner. Text is always painted black.
            Paint(g, bounds, source, rowNum, new SolidBrush(rowNum % 2 == 1 ? AlternatingBackColor : (owner != null ? owner.BackColor : Color.White)), Brushes.Black, alignToRight);
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            g.FillRectangle(backBrush, bounds);
            object value = GetColumnValueAtRow(source, rowNum);
            // DBNull and null are merged into null, so subclasses test one case and the text
            // column shows NullText for both.
            PaintValue(g, bounds, value is DBNull || value == null ? null : value, foreBrush);
        }

        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string displayText, bool cellIsVisible)
        {
            editRow = rowNum;
            object value = GetColumnValueAtRow(source, rowNum);
            // The hosted control is filled even when it stays hidden, so a Commit on a hidden
            // control has consistent state to discard.
            SetHostedValue(value is DBNull ? null : value);
            // Both the grid's per-call readOnly flag and the column's own ReadOnly property must
            // be false for the control to appear.
            if (cellIsVisible && !readOnly && !ReadOnly)
            {
                HostedControl.Bounds = bounds;
                HostedControl.Show();
                HostedControl.BringToFront();
                HostedControl.Focus();
            }
            else
                HostedControl.Hide();
        }

        protected override bool Commit(CurrencyManager dataSource, int rowNum)
        {
            // A value is written only when Edit ran for this same row and showed the control.
            // Otherwise Commit just hides the control and reports success.
            if (editRow == rowNum && HostedControl.Visible)
            {
                try
                {
                    // A null result is turned into DBNull. A conversion failure, e.g. "abc" into
                    // an Int32 column, lands in the catch: the edit is aborted and false is
                    // returned.
                    SetColumnValueAtRow(dataSource, rowNum, GetHostedValue() ?? DBNull.Value);
                }
                catch (Exception)
                {
                    Abort(rowNum);
                    return false;
                }
            }
            HostedControl.Hide();
            editRow = -1;
            return true;
        }

        protected override void Abort(int rowNum)
        {
            HostedControl.Hide();
            editRow = -1;
        }

        /// <summary>
        /// Row height follows the hosted control's preferred height, e.g. the TextBox's single-line
        /// height.
        /// </summary>
        protected override int GetMinimumHeight() { return HostedControl.PreferredSize.Height; }
        protected override int GetPreferredHeight(Graphics g, object value) { return GetMinimumHeight(); }
        protected override Size GetPreferredSize(Graphics g, object value) { return new Size(Width, GetMinimumHeight()); }
    }

    /// <summary>Biçimli (Format) metin sütunu, düzenlemesi TextBox ile.</summary>
    public class trxDataGridTextBoxColumn : trxDataGridCustomColumnBase
    {
        /// <summary>
        /// Passed to IFormattable.ToString with the current culture. An empty value means plain
        /// ToString, e.g. decimal 45.5 with "N2" shows 45.50.
        /// </summary>
        public string Format = "";

        public trxDataGridTextBoxColumn() : base(new TextBox()) { HostedControl.TabStop = false; }

        protected override string GetText(object value)
        {
            if (value == null) return NullText;
            IFormattable f = value as IFormattable;
            return f != null && !string.IsNullOrEmpty(Format) ? f.ToString(Format, null) : value.ToString();
        }

        /// <summary>
        /// The TextBox starts with the same formatted text the cell shows, so a Format must
        /// round-trip through Convert.ChangeType to commit cleanly.
        /// </summary>
        protected override void SetHostedValue(object value) { HostedControl.Text = value == null ? "" : GetText(value); }

        /// <summary>
        /// Empty text becomes DBNull. Other text is converted to the bound property's type, e.g.
        /// "12" into an Int32 column gives 12, and an unbound column keeps the string.
        /// </summary>
        protected override object GetHostedValue()
        {
            string text = HostedControl.Text;
            if (text == "") return DBNull.Value;
            Type t = PropertyDescriptor != null ? PropertyDescriptor.PropertyType : typeof(string);
            return t == typeof(string) ? text : Convert.ChangeType(text, t);
        }
    }

    /// <summary>Onay kutusu sütunu; ThreeState ise boş (DBNull) değer de gösterilir.</summary>
    public class trxDataGridCheckBoxColumn : trxDataGridCustomColumnBase
    {
        public trxDataGridCheckBoxColumn() : base(new CheckBox()) { }

        public bool ThreeState
        {
            get { return ((CheckBox)HostedControl).ThreeState; }
            set { ((CheckBox)HostedControl).ThreeState = value; }
        }

        /// <summary>
        /// True for bool true or for text "1" or "true" in any case. So int 1 counts as checked,
        /// int 2 does not, and null is unchecked.
        /// </summary>
        static bool Checked(object value)
        {
            if (value == null) return false;
            if (value is bool) return (bool)value;
            string s = value.ToString();
            return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The text form is "1" or "0", or NullText for a missing value.
        /// </summary>
        protected override string GetText(object value) { return value == null ? NullText : (Checked(value) ? "1" : "0"); }

        protected override void PaintValue(Graphics g, Rectangle bounds, object value, Brush fore)
        {
            // The box is at most 13 px and shrinks for small cells, centred in the cell. For a
            // 100×20 cell the size is 13 at X+43, Y+3; for a 20×10 cell it is 8.
            int size = Math.Min(13, Math.Min(bounds.Width, bounds.Height) - 2);
            Rectangle box = new Rectangle(bounds.X + (bounds.Width - size) / 2, bounds.Y + (bounds.Height - size) / 2, size, size);
            // A missing value is drawn as Inactive only when ThreeState is on. Otherwise it falls
            // through Checked(null) and is drawn unchecked.
            ButtonState state = value == null && ThreeState ? ButtonState.Inactive : (Checked(value) ? ButtonState.Checked : ButtonState.Normal);
            ControlPaint.DrawCheckBox(g, box, state | ButtonState.Flat);
        }

        protected override void SetHostedValue(object value)
        {
            CheckBox cb = (CheckBox)HostedControl;
            cb.CheckState = value == null && ThreeState ? CheckState.Indeterminate : (Checked(value) ? CheckState.Checked : CheckState.Unchecked);
        }

        protected override object GetHostedValue()
        {
            CheckBox cb = (CheckBox)HostedControl;
            // Indeterminate maps back to DBNull. A bool column gets Checked. Any other bound type
            // gets 1 or 0 converted to that type, e.g. Int16 1 or string "1".
            if (cb.CheckState == CheckState.Indeterminate) return DBNull.Value;
            Type t = PropertyDescriptor != null ? PropertyDescriptor.PropertyType : typeof(bool);
            return t == typeof(bool) ? (object)cb.Checked : Convert.ChangeType(cb.Checked ? 1 : 0, t);
        }
    }
}
