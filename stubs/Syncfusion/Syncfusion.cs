// Stand-in for the Syncfusion Essential Studio WinForms controls (a paid suite that can't be had
// here): MetroForm and DateTimePickerAdv with the members MelviVan.MetroForm1 sets, handing on to
// the plain WinForms Form and DateTimePicker.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms
{
    /// <summary>A Form in the metro style: a flat window with a coloured caption border.</summary>
    public class MetroForm : Form
    {
        public MetroForm()
        {
            BackColor = Color.White;
        }
    }
}

namespace Syncfusion.Windows.Forms.Tools
{
    /// <summary>A DateTimePicker with the look properties of Syncfusion's DateTimePickerAdv.</summary>
    public class DateTimePickerAdv : DateTimePicker, ISupportInitialize
    {
        DateTime minValue = DateTimePicker.MinimumDateTime;

        public Color BorderColor { get; set; }
        public Size CalendarSize { get; set; }
        public Image DropDownImage { get; set; }
        public Color MetroColor
        {
            get { return CalendarTitleBackColor; }
            set { CalendarTitleBackColor = value; }
        }

        /// <summary>The earliest date; dates before what WinForms can show are kept and not applied.</summary>
        public DateTime MinValue
        {
            get { return minValue; }
            set
            {
                minValue = value;
                MinDate = value < DateTimePicker.MinimumDateTime ? DateTimePicker.MinimumDateTime : value;
            }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
