/*
 * Defines a Syncfusion Metro-styled form that holds a single date picker, set up in designer
 * fashion: the constructor runs InitializeComponent, and Dispose frees the components container
 * when one exists.
 */
using System;
using Syncfusion.Windows.Forms;
using System.Windows.Forms;
using System.Drawing;
using System.Data.SqlServerCe;


namespace MelviVan
{
    public class MetroForm1 : MetroForm
    {
        private Syncfusion.Windows.Forms.Tools.DateTimePickerAdv dateTimePickerAdv1;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public MetroForm1()
        {
            this.InitializeComponent();
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// BeginInit/EndInit and SuspendLayout/ResumeLayout bracket the setup, so the picker and
        /// form apply their properties as one batch instead of laying out again after each
        /// assignment.
        /// </summary>
        private void InitializeComponent()
        {
            this.dateTimePickerAdv1 = new Syncfusion.Windows.Forms.Tools.DateTimePickerAdv();
            ((System.ComponentModel.ISupportInitialize)(this.dateTimePickerAdv1)).BeginInit();
            this.SuspendLayout();
            // 
            // dateTimePickerAdv1
            // 
            this.dateTimePickerAdv1.BorderColor = System.Drawing.Color.Empty;
            this.dateTimePickerAdv1.CalendarSize = new System.Drawing.Size(189, 176);
            this.dateTimePickerAdv1.DropDownImage = null;
            this.dateTimePickerAdv1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.dateTimePickerAdv1.Location = new System.Drawing.Point(164, 116);
            this.dateTimePickerAdv1.MetroColor = System.Drawing.Color.FromArgb(((int)(((byte)(22)))), ((int)(((byte)(165)))), ((int)(((byte)(220)))));
            this.dateTimePickerAdv1.MinValue = new System.DateTime(((long)(0)));
            this.dateTimePickerAdv1.Name = "dateTimePickerAdv1";
            this.dateTimePickerAdv1.Size = new System.Drawing.Size(232, 20);
            this.dateTimePickerAdv1.TabIndex = 0;
            this.dateTimePickerAdv1.Value = new System.DateTime(2018, 3, 12, 15, 28, 0, 54);
            // 
            // MetroForm1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(460, 383);
            this.Controls.Add(this.dateTimePickerAdv1);
            this.Name = "MetroForm1";
            this.Text = "MetroForm1";
            ((System.ComponentModel.ISupportInitialize)(this.dateTimePickerAdv1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
