using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

// Grids, progress and messages, form helpers, the ExcelToOrders screens
public class EkranTests
{
    static DataTable FisDetay()
    {
        DataTable dt = new DataTable("Table");
        dt.Columns.Add("BARCODE");
        dt.Columns.Add("DESCRIPTION");
        dt.Columns.Add("QUANTITY", typeof(double));
        dt.Columns.Add("PRICE", typeof(double));
        dt.Columns.Add("TOTAL", typeof(double));
        dt.Columns.Add("SECIM", typeof(bool));
        dt.Columns.Add("ONAY", typeof(bool));
        dt.Rows.Add("8690000000017", "Çay", 2, 45.5, 91, true, true);
        dt.Rows.Add("2700011", "Peynir", 1.25, 120, 150, false, false);
        return dt;
    }

    [Fact]
    public void SetDataGrid_KolonlariBicimleriyleKurar()
    {
        lorvilioLib lib = Yardimci.YeniLib();
        Form form = new Form();
        DataGrid dg = new DataGrid();
        dg.Name = "dgFisDetay";
        dg.Width = 240;
        form.Controls.Add(dg);
        form.Show();

        // Only the display columns get styles, in table order, and the bool columns SECIM and ONAY
        // get none. Header and width follow the column name: BARCODE gives Barkod at 130, and
        // TOTAL gives Tutar at 90, right aligned. Prices use ###,##0.00, and the first row ends up
        // current.
        lib.SetDataGrid(dg, FisDetay());

        GridColumnStylesCollection k = dg.TableStyles[0].GridColumnStyles;
        Assert.Equal("BARCODE,DESCRIPTION,QUANTITY,PRICE,TOTAL", string.Join(",", new[] { k[0].MappingName, k[1].MappingName, k[2].MappingName, k[3].MappingName, k[4].MappingName }));
        Assert.Equal("Barkod|130|Tutar|90|Right", k[0].HeaderText + "|" + k[0].Width + "|" + k[4].HeaderText + "|" + k[4].Width + "|" + k[4].Alignment);
        Assert.Equal("###,##0.00", ((TrxControls.trxDataGridTextBoxColumn)k[3]).Format);
        Assert.Equal(2, ((DataView)dg.DataSource).Count);
        Assert.Equal(0, dg.CurrentRowIndex);

        k[0].Width = 77;
        // Widths saved by WriteGridColumnView are restored by SetGridColumnView and override any
        // changes made in between.
        lib.WriteGridColumnView(dg);
        k[0].Width = 10;
        lib.SetGridColumnView(dg);
        Assert.Equal(77, k[0].Width);

        lib.GridRowSelect(dg, 1);
        Assert.Equal(1, dg.CurrentRowIndex);
        // GridSonSatiraGit moves to the given row, and the selection back colour ends up red.
        lib.GridSonSatiraGit(dg, 0, Color.White, Color.Black);
        Assert.Equal(0, dg.CurrentRowIndex);
        Assert.Equal(Color.Red, dg.SelectionBackColor);
        form.Close();
    }

    [Fact]
    public void OzelKolonlar_OnayKutusuVeDuzenlemeKontrolu()
    {
        lorvilioLib lib = Yardimci.YeniLib();
        Form form = new Form();
        DataGrid dg = new DataGrid();
        dg.Name = "dgSecim";
        form.Controls.Add(dg);
        DataGridTableStyle ts = new DataGridTableStyle();
        ts.MappingName = "Table";
        // The check box column is two-state and centred, and it shows -Boş- for null.
        lib.CheckBoxKolonOlustur(dg, ts, "SECIM", 40, "Seç");
        lib.KolonOlusturCheckBox(dg, ts, "ONAY", 40, "Onay");
        lib.KolonOlustur(ts, "DESCRIPTION", 100, "Stok");
        dg.TableStyles.Add(ts);
        DataTable dt = FisDetay();
        dg.DataSource = new DataView(dt);
        form.Show();

        TrxControls.trxDataGridCheckBoxColumn secim = (TrxControls.trxDataGridCheckBoxColumn)ts.GridColumnStyles[0];
        Assert.False(secim.ThreeState);
        Assert.Equal("Seç|40|Center|-Boş-", secim.HeaderText + "|" + secim.Width + "|" + secim.Alignment + "|" + secim.NullText);
        Assert.IsType<TrxControls.trxDataGridCheckBoxColumn>(ts.GridColumnStyles[1]);
        Assert.IsType<DataGridTextBoxColumn>(ts.GridColumnStyles[2]);
        DataGridTableStyle ts2 = new DataGridTableStyle();
        // An INSERTDATE column gets the dd.MM.yyyy HH:mm format, and the alignment argument is
        // applied.
        lib.KolonOlustur(ts2, "INSERTDATE", 90, "Tarih", HorizontalAlignment.Right);
        DataGridTextBoxColumn tarih = (DataGridTextBoxColumn)ts2.GridColumnStyles[0];
        Assert.Equal("dd.MM.yyyy HH:mm|Right", tarih.Format + "|" + tarih.Alignment);

        // Entering the SECIM cell shows the hosted CheckBox with the row's value. Leaving the cell
        // writes the box state back into the row.
        dg.CurrentCell = new DataGridCell(1, 0);
        Application.DoEvents();
        CheckBox kutu = (CheckBox)secim.HostedControl;
        Assert.True(kutu.Visible);
        Assert.False(kutu.Checked);
        kutu.Checked = true;
        dg.CurrentCell = new DataGridCell(0, 2);
        Application.DoEvents();
        Assert.Equal(true, dt.Rows[1]["SECIM"]);

        dg.CurrentCell = new DataGridCell(1, 0);
        Application.DoEvents();
        // The hosted editor is hidden even while its cell is still current.
        lib.SetDataGridEditControlHide(dg);
        Assert.False(kutu.Visible);
        form.Close();
    }

    [Fact]
    public void IlerlemeEkrani_BaslikCubukVeKayitBilgisiniGosterir()
    {
        lorvilioLib lib = Yardimci.YeniLib();
        Form form = new Form();
        form.Show();
        lib.FRMProgress.Parent = form;
        lib.FRMProgress.ShowMe();

        // The bar maximum is one more than the count, so 3 gives 4. The record label is shown on a
        // red background.
        lib.SetProgresBar(0, 3);
        Assert.Equal("0|4|0|True|Red", lib.FRMProgress.pBar.Minimum + "|" + lib.FRMProgress.pBar.Maximum + "|" + lib.FRMProgress.pBar.Value + "|" + lib.FRMProgress.lblKayitBilgisi.Visible + "|" + lib.FRMProgress.BackColor.Name);
        // Each step moves the bar by one, so two steps reach 2. Passing 20, which is past the
        // maximum, leaves the bar full at 4.
        lib.ProgresBarStep("Stok Kartları Alınıyor.");
        lib.ProgresBarStepRecord("1 / 20");
        Assert.Equal("Stok Kartları Alınıyor.|1 / 20|2", lib.FRMProgress.Text + "|" + lib.FRMProgress.lblKayitBilgisi.Text + "|" + lib.FRMProgress.pBar.Value);
        lib.ProgresBarStepRecord("20 / 20", 20);
        Assert.Equal(4, lib.FRMProgress.pBar.Value);
        // SetHiderBar(true) resets the title to İşleminiz Yapılıyor, hides the record label and
        // uses yellow text.
        lib.SetHiderBar(true);
        Assert.Equal("İşleminiz Yapılıyor|False|Yellow", lib.FRMProgress.Text + "|" + lib.FRMProgress.lblKayitBilgisi.Visible + "|" + lib.FRMProgress.ForeColor.Name);

        // ShowMesaj parents the splash to the given form. HideMesaj restores the default title and
        // hides it, and the same splash is reused for a second form after the first one closes.
        lib.ShowMesaj(form, "Kaydediliyor", Color.Blue);
        Assert.Equal("Kaydediliyor|Blue|True", lib.FRMSplash.Text + "|" + lib.FRMSplash.BackColor.Name + "|" + (lib.FRMSplash.Visible && lib.FRMSplash.Parent == form));
        lib.HideMesaj(form, true);
        Assert.Equal("İşleminiz Yapılıyor|False", lib.FRMSplash.Text + "|" + lib.FRMSplash.Visible);
        form.Close();

        Form form2 = new Form();
        form2.Show();
        lib.ShowMesaj(form2, "Gönderiliyor", Color.Blue);
        Assert.Equal("Gönderiliyor|True", lib.FRMSplash.Text + "|" + (lib.FRMSplash.Visible && lib.FRMSplash.Parent == form2));
        form2.Close();
    }

    [Fact]
    public void FormYardimcilari_KontrolleriBulurOlceklerVeTamamlar()
    {
        lorvilioLib lib = Yardimci.YerelLib();
        lib.CeRunCommand("CREATE TABLE ACT (ACTNAME NVARCHAR(50))", null);
        lib.CeRunCommand("INSERT INTO ACT VALUES ('Bakkal Ali')", null);
        Form form = new Form();
        Panel ana = new Panel();
        Panel sayfa = new Panel();
        TextBox kutu = new TextBox();
        kutu.Name = "edtCari";
        kutu.Location = new Point(5, 7);
        sayfa.Location = new Point(10, 20);
        sayfa.Controls.Add(kutu);
        ana.Controls.Add(sayfa);
        form.Controls.Add(ana);
        form.Show();

        Assert.Same(kutu, lib.FindControlByName(sayfa, "edtCari"));
        Assert.Null(lib.FindControlByName(sayfa, "yok"));
        // The position adds up offsets through the parents: page (10,20) + box (5,7) = (15,27).
        Assert.Equal(new Point(15, 27), lib.GetPositionInForm(kutu));
        lib.AutoCompleteText(kutu, "SELECT ACTNAME FROM ACT", "ACTNAME");
        // Entries are upper-cased with a plain I, not the Turkish dotted İ.
        Assert.Equal("BAKKAL ALI", kutu.AutoCompleteCustomSource[0]);
        lib.AutoCompletePrinter(kutu);
        Assert.Equal(AutoCompleteSource.CustomSource, kutu.AutoCompleteSource);

        lib.PanelGoster(sayfa, ana);
        Assert.True(sayfa.Visible);
        Assert.Equal(DockStyle.Fill, sayfa.Dock);

        Button buyuk = new Button();
        buyuk.Size = new Size(40, 20);
        // 480x640 doubles sizes (40x20 becomes 80x40), and only once, because a second call leaves
        // the size unchanged.
        lib.ScaleControl(buyuk, 480, 640);
        Assert.Equal(new Size(80, 40), buyuk.Size);
        lib.ScaleControl(buyuk, 480, 640);
        Assert.Equal(new Size(80, 40), buyuk.Size);

        Panel kap = new Panel();
        kap.Bounds = new Rectangle(0, 0, 100, 100);
        Button dugme = new Button();
        dugme.Bounds = new Rectangle(10, 10, 20, 20);
        kap.Controls.Add(dugme);
        // ScaleAll scales children by the ratio of new to old size. Going from 100 to 200 turns
        // (10,10,20,20) into (20,20,40,40), and the container takes the new size.
        lib.ScaleAll(kap, new Size(200, 200));
        Assert.Equal(new Rectangle(20, 20, 40, 40), dugme.Bounds);
        Assert.Equal(new Size(200, 200), kap.Size);
        Panel ic = new Panel();
        ic.Bounds = new Rectangle(0, 0, 50, 50);
        Button icDugme = new Button();
        icDugme.Bounds = new Rectangle(5, 5, 10, 10);
        ic.Controls.Add(icDugme);
        // Scaling a container also scales the controls inside it.
        lib.ScaleControl(ic, 480, 640);
        Assert.Equal(new Rectangle(10, 10, 20, 20), icDugme.Bounds);

        lib.SetActiveKontrol(kutu);
        Assert.Same(kutu, lib.MainBSN._ActiveControl);
        lib.VKlavye = new Button();
        // SetTusTakimi disables VKlavye for this text box.
        lib.SetTusTakimi(form, kutu);
        Assert.False(lib.VKlavye.Enabled);
        lib.LoadFont();
        form.Close();
    }

    [Fact]
    public void ExcelToOrders_GrupluTabloAyarlarVeTarihPenceresi()
    {
        Form form = new Form();
        ExcelToOrders.GroupByGrid grid = new ExcelToOrders.GroupByGrid();
        form.Controls.Add(grid);
        grid.Columns.Add("SIPARIS", "Sipariş");
        grid.Columns.Add("STOK", "Stok");
        grid.Rows.Add("S-1", "Çay");
        grid.Rows.Add("S-1", "Peynir");
        grid.Rows.Add("S-2", "Süt");
        form.Show();
        // The grid blanks a first-column cell that repeats the value above it, while other columns
        // show their values unchanged.
        Assert.Equal("S-1||S-2|Peynir", grid.Rows[0].Cells[0].FormattedValue + "|" + grid.Rows[1].Cells[0].FormattedValue + "|" + grid.Rows[2].Cells[0].FormattedValue + "|" + grid.Rows[1].Cells[1].FormattedValue);

        ExcelToOrders.AppSettings ayar = new ExcelToOrders.AppSettings();
        PropertyGrid pg = new PropertyGrid();
        form.Controls.Add(pg);
        pg.SelectedObject = ayar;
        GridItem kok = pg.SelectedGridItem;
        while (kok.Parent != null) kok = kok.Parent;
        string kategoriler = "";
        foreach (GridItem k in kok.GridItems) kategoriler += k.Label + "|";
        Assert.Contains("Excel Şablon Ayarları|", kategoriler);
        // AppSettings shows three categories. StokNo is displayed as Stok No and can be set
        // through its property descriptor.
        Assert.Equal(3, kok.GridItems.Count);
        System.ComponentModel.PropertyDescriptor stokNo = System.ComponentModel.TypeDescriptor.GetProperties(ayar)["StokNo"];
        Assert.Equal("Stok No", stokNo.DisplayName);
        stokNo.SetValue(ayar, 4);
        pg.Refresh();
        Assert.Equal(4, ayar.StokNo);

        MelviVan.MetroForm1 metro = new MelviVan.MetroForm1();
        metro.Show();
        Syncfusion.Windows.Forms.Tools.DateTimePickerAdv tarih = (Syncfusion.Windows.Forms.Tools.DateTimePickerAdv)metro.Controls["dateTimePickerAdv1"];
        Assert.Equal(new DateTime(2018, 3, 12), tarih.Value.Date);
        Assert.Equal("MetroForm1", metro.Text);
        metro.Close();
        form.Close();
    }
}
