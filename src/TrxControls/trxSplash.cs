/*
 * Three WinForms helpers: a hidden progress panel that is placed inside a parent control and
 * centred by ShowMe, a progress bar whose Value is clamped to its range, and a 4×3 number pad that
 * types into whichever control is stored in _ActiveControl.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TrxControls
{
    /// <summary>
    /// Mesaj ve ilerleme ekranı: Text başlıkta, pBar ilerlemede, lblKayitBilgisi kayıt bilgisinde gösterilir.
    /// Form değil, bir kontrolün içine (Parent) yerleşir.
    /// </summary>
    public class trxSplash : Control
    {
        /// <summary>
        /// The labels and the bar are public, so callers set the bar's range and the record text
        /// directly.
        /// </summary>
        public Label lblBaslik = new Label();
        public trxProgressBar pBar = new trxProgressBar();
        public Label lblKayitBilgisi = new Label();

        public trxSplash()
        {
            Size = new Size(240, 100);
            BackColor = Color.Navy;
            ForeColor = Color.Yellow;
            Text = "İşleminiz Yapılıyor";
            lblBaslik.Dock = DockStyle.Top;
            lblBaslik.Height = 40;
            lblBaslik.TextAlign = ContentAlignment.MiddleCenter;
            pBar.Dock = DockStyle.Top;
            lblKayitBilgisi.Dock = DockStyle.Fill;
            lblKayitBilgisi.TextAlign = ContentAlignment.MiddleCenter;
            // Docking is laid out from the last-added control back to the first, so the title
            // takes the very top, the bar goes under it and the info label fills the rest.
            // Reversing these adds would let the Fill label cover the others.
            Controls.Add(lblKayitBilgisi);
            Controls.Add(pBar);
            Controls.Add(lblBaslik);
            // Stays hidden until ShowMe is called.
            Visible = false;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Setting Text on the panel updates the heading. This also runs for the Text set in
            // the constructor.
            lblBaslik.Text = Text;
            base.OnTextChanged(e);
        }

        public void ShowMe()
        {
            // Centres in the parent's client area, clamped at 0 when the panel is larger. A
            // 320×240 parent gives (40, 70). Without a parent the location is kept.
            if (Parent != null)
                Location = new Point(Math.Max(0, (Parent.ClientSize.Width - Width) / 2), Math.Max(0, (Parent.ClientSize.Height - Height) / 2));
            Show();
            BringToFront();
            // Refresh redraws at once, so the panel becomes visible even while the UI thread is
            // busy with the work it reports on.
            Refresh();
        }
    }

    /// <summary>Değeri Minimum ile Maximum arasında tutan ilerleme çubuğu.</summary>
    public class trxProgressBar : ProgressBar
    {
        public new int Value
        {
            get { return base.Value; }
            // Out-of-range values are clamped instead of making ProgressBar throw, e.g. 150 with
            // Maximum 100 gives 100. Because the property hides rather than overrides, a call
            // through a ProgressBar reference skips the clamp.
            set { base.Value = Math.Max(Minimum, Math.Min(Maximum, value)); }
        }
    }

    /// <summary>Ekran klavyesi tuş takımı: basılan tuşlar aktif kontrole gönderilir.</summary>
    public class trxButtonSetNumber : Panel
    {
        public Control _ActiveControl;

        public trxButtonSetNumber()
        {
            string[] tuslar = { "7", "8", "9", "4", "5", "6", "1", "2", "3", "0", ",", "<" };
            Size = new Size(120, 160);
            for (int i = 0; i < tuslar.Length; i++)
            {
                Button b = new Button();
                b.Text = tuslar[i];
                // Three 40 px keys per row, in keypad order. Index 9 ("0") lands at (0,120) and
                // index 11 ("<") at (80,120).
                b.Bounds = new Rectangle((i % 3) * 40, (i / 3) * 40, 40, 40);
                b.Click += new EventHandler(Tus_Click);
                Controls.Add(b);
            }
        }

        void Tus_Click(object sender, EventArgs e)
        {
            // With no target control set, key presses do nothing.
            if (_ActiveControl == null) return;
            string tus = ((Button)sender).Text;
            if (tus == "<")
            {
                // "<" removes the last character and leaves empty text unchanged.
                if (_ActiveControl.Text.Length > 0) _ActiveControl.Text = _ActiveControl.Text.Substring(0, _ActiveControl.Text.Length - 1);
            }
            else
                _ActiveControl.Text += tus;
            // Focus returns to the target, because clicking the key button took it away.
            _ActiveControl.Focus();
        }
    }
}
