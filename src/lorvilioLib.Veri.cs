/*
 * Binds ADO.NET data to WinForms grids and combo boxes and wraps SQL queries, numbering, clock and
 * package-writing helpers for the rest of lorvilioLib. SetDataGrid builds a DataGridTableStyle on
 * a grid's first bind, choosing columns by the grid's Name and scaling widths from a 240-pixel
 * base, then binds a fresh DataView kept in the shared myDataView field. Queries follow two paths:
 * Ce-prefixed methods hand off to CeLib, while underscore-suffixed ones build a SqlCommand with
 * CreateCommand against dbGlobal. Most helpers log through WriteLog and return null, -1, 0 or ""
 * instead of throwing, so callers must check results. The numbering helpers produce next IDs and
 * next document numbers, and the time helpers strip milliseconds and measure the server clock
 * offset.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.IO;
using System.Drawing.Text;

using Syncfusion.Windows.Forms.Tools;

using System.Net.Mail;
using System.Net.Mime;
using TrxControls;

public partial class lorvilioLib
{

    /// <summary>
    /// Configures the grid only while it has no table style, so columns are laid out and
    /// dataGridCurrentCellChanged is attached on the first call for each grid. Later calls just
    /// hide the hosted edit controls and rebind. Any exception is logged and swallowed, so the
    /// caller gets no signal of failure.
    /// </summary>
    public void SetDataGrid(DataGrid dgGrid, DataTable dtData)
    {

        try
        {
            // Returning before touching the grid leaves its current DataSource and selection as
            // they were.
            if (dtData == null) return;
            // myDataView is a shared field overwritten on every call, so it always holds the view
            // of the grid bound most recently.
            myDataView = new DataView(dtData);

            if (dgGrid.TableStyles.Count == 0)           // Tablosal Stilleri Yoksa
            {
                dgGrid.CurrentCellChanged += new EventHandler(dataGridCurrentCellChanged);
                DataGridTableStyle ts = new DataGridTableStyle();
                // A DataGridTableStyle applies only when its MappingName matches the bound list's
                // table name. "Table" is the default name that DataAdapter.Fill gives the first
                // table of a DataSet, which is what GetDataTableForParams_ returns.
                ts.MappingName = "Table";
                dgGrid.TableStyles.Clear();

                if (dgGrid.Name == "dgStokFiyat")
                {
                    // Widths are written for a 240-pixel grid and scaled by fKatsayi, then
                    // truncated by the int cast. A 480-pixel grid gives fKatsayi 2, so 150 becomes
                    // 300; a 200-pixel grid gives about 0.833, so 150 becomes 125.
                    float fKatsayi = dgGrid.Width / 240f; //240

                    KolonOlustur(ts, "STOCKPRICETYPENAME", (int)(150 * fKatsayi), "Fiyat Tipi");
                    // PRICE is added only when the query returned that column, so the same grid
                    // serves result sets with and without prices.
                    if (dtData.Columns.IndexOf("PRICE") > -1)
                        KolonOlustur(ts, "PRICE", (int)(150 * fKatsayi), "Fiyat");
                }
                else if (dgGrid.Name == "dgStokBazindaSatis")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240

                    KolonOlustur(ts, "STOCKNAME", (int)(250 * fKatsayi), "Stok Adı");
                    // "###,##0.00" always shows at least one integer digit and two decimals, with
                    // group separators from the current culture, so 1234.5 shows as 1,234.50 under
                    // an English culture.
                    KolonOlusturNumeric(dgGrid, ts, "IADE", (int)(60 * fKatsayi), "İade", "###,##0.00");
                    KolonOlusturNumeric(dgGrid, ts, "SATIS", (int)(60 * fKatsayi), "Satış", "###,##0.00");
                }
                else if (dgGrid.Name == "dgKdv")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240

                    // Unlike the other branches, these two widths are fixed pixels and do not
                    // follow the grid's width.
                    KolonOlustur(ts, "Kdv", 40, "Kdv");
                    KolonOlusturNumeric(dgGrid, ts, "Tutar", 60, "Tutar", "###,##0.00");
                }
                else if (dgGrid.Name == "dgCariEkstre")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240

                    // Date columns go through KolonOlusturTarih rather than the plain or numeric
                    // column builders.
                    KolonOlusturTarih(dgGrid, ts, "TRANSDATE", (int)(70 * fKatsayi), "Tarih");
                    KolonOlustur(ts, "KAYNAK", (int)(60 * fKatsayi), "Kaynak");
                    KolonOlustur(ts, "ROOTRECEIPTNO", (int)(60 * fKatsayi), "Fiş No");
                    KolonOlusturNumeric(dgGrid, ts, "DEBIT", (int)(70 * fKatsayi), "Borç", "###,##0.00");
                    KolonOlusturNumeric(dgGrid, ts, "CREDIT", (int)(70 * fKatsayi), "Alacak", "###,##0.00");
                    KolonOlusturNumeric(dgGrid, ts, "BAKIYE", (int)(70 * fKatsayi), "Bakiye", "###,##0.00");
                    KolonOlustur(ts, "BAKIYEADI", (int)(40 * fKatsayi), "");
                }
                else if (dgGrid.Name == "dgStokHareket")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240
                    KolonOlustur(ts, "STOCKNAME", (int)(100 * fKatsayi), "Stok Adı");
                    // "###,##0.##" shows up to two decimals and drops trailing zeros, so 12.50
                    // shows as 12.5 and 3 shows as 3.
                    KolonOlusturNumeric(dgGrid, ts, "QENTRY", (int)(40 * fKatsayi), "G.Mik.", "###,##0.##");
                    KolonOlusturNumeric(dgGrid, ts, "QEXIT", (int)(40 * fKatsayi), "Ç.Mik.", "###,##0.##");
                    KolonOlusturNumeric(dgGrid, ts, "PRICE", (int)(40 * fKatsayi), "Fiyat", "###,##0.##");
                }
                else if (dgGrid.Name == "dgStokEkstre")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240
                    KolonOlusturTarih(dgGrid, ts, "TRANSDATE", (int)(70 * fKatsayi), "Tarih");
                    KolonOlustur(ts, "ACTNAME", (int)(60 * fKatsayi), "Cari");
                    KolonOlustur(ts, "KAYNAK", (int)(60 * fKatsayi), "Kaynak");
                    KolonOlustur(ts, "ROOTRECEIPTNO", (int)(60 * fKatsayi), "Fiş No");
                    KolonOlusturNumeric(dgGrid, ts, "QENTRY", (int)(40 * fKatsayi), "G.Mik.", "###,##0.##");
                    KolonOlusturNumeric(dgGrid, ts, "QEXIT", (int)(40 * fKatsayi), "Ç.Mik.", "###,##0.##");
                    KolonOlustur(ts, "DEPOTNO", (int)(60 * fKatsayi), "Depo");
                    KolonOlusturNumeric(dgGrid, ts, "PRICE", (int)(50 * fKatsayi), "Fiyat", "###,##0.00");
                    KolonOlusturNumeric(dgGrid, ts, "TOTAL", (int)(50 * fKatsayi), "Toplam", "###,##0.00");
                    KolonOlusturNumeric(dgGrid, ts, "BAKIYE", (int)(50 * fKatsayi), "Bakiye", "###,##0.00");
                }
                else if (dgGrid.Name == "dgKartSatislari")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240
                    KolonOlustur(ts, "BANKNAME", (int)(300 * fKatsayi), "Bankası");
                    KolonOlusturNumeric(dgGrid, ts, "SATIS", (int)(100 * fKatsayi), "Tutar", "###,##0.00");
                }
                else if (dgGrid.Name == "dggiderdetay")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240
                    KolonOlustur(ts, "EXPREVNAME", (int)(300 * fKatsayi), "Gider");
                    KolonOlusturNumeric(dgGrid, ts, "TOTAL", (int)(100 * fKatsayi), "Tutar", "###,##0.00");
                }
                else if (dgGrid.Name == "dgSatisFisBaslik")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240
                    KolonOlustur(ts, "DURUM", (int)(40 * fKatsayi), "Durum");
                    KolonOlustur(ts, "RECEIPTNO", (int)(30 * fKatsayi), "Fiş No");
                    KolonOlustur(ts, "INSERTDATE", (int)(80 * fKatsayi), "Tarih");
                    KolonOlustur(ts, "ACTNAME", (int)(150 * fKatsayi), "Cari");
                    KolonOlustur(ts, "EMPLOYEENAME", (int)(120 * fKatsayi), "Personel");

                    // "###,###.#####" has no zero placeholder, so a quantity of 0 shows as an
                    // empty cell, 0.5 shows as .5 and 2.125 shows as 2.125.
                    KolonOlusturNumeric(dgGrid, ts, "QUANTITY", (int)(40 * fKatsayi), "Mik.", "###,###.#####");
                    KolonOlusturNumeric(dgGrid, ts, "CASHTOTAL", (int)(40 * fKatsayi), "Nakit", "###,##0.00");
                    KolonOlusturNumeric(dgGrid, ts, "BANKTOTAL", (int)(40 * fKatsayi), "Kart", "###,##0.00");
                    KolonOlusturNumeric(dgGrid, ts, "TOTAL", (int)(40 * fKatsayi), "Toplam", "###,##0.00");
                    KolonOlusturNumeric(dgGrid, ts, "DISCOUNTTOTAL1", (int)(40 * fKatsayi), "İndirim", "###,##0.00");


                }
                else if (dgGrid.Name == "dgSatisFisDetay")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240
                    KolonOlustur(ts, "DURUM", (int)(40 * fKatsayi), "Durum");
                    KolonOlustur(ts, "RECEIPTNO", (int)(30 * fKatsayi), "Fiş No");
                    KolonOlustur(ts, "ITEMNO", (int)(25 * fKatsayi), "Sıra No");
                    KolonOlustur(ts, "TRANSDATE", (int)(50 * fKatsayi), "Tarih");
                    KolonOlustur(ts, "ACTNAME", (int)(150 * fKatsayi), "Cari");
                    KolonOlustur(ts, "EMPLOYEENAME", (int)(80 * fKatsayi), "Personel");
                    KolonOlustur(ts, "STOCKNAME", (int)(100 * fKatsayi), "Stok");

                    // QUANTITY is built with the plain builder here, so it gets no numeric format.
                    KolonOlustur(ts, "QUANTITY", (int)(40 * fKatsayi), "Mik.");
                    KolonOlusturNumeric(dgGrid, ts, "PRICE", (int)(40 * fKatsayi), "Fiyat", "###,##0.00");
                    KolonOlusturNumeric(dgGrid, ts, "TOTAL", (int)(40 * fKatsayi), "Tutar", "###,##0.00");


                }
                else if (dgGrid.Name == "grdStokHarFisDetay")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240
                    KolonOlustur(ts, "DESCRIPTION", (int)(95 * fKatsayi), "Stok Adı");
                    KolonOlustur(ts, "QUANTITY", (int)(40 * fKatsayi), "Mik.");
                    KolonOlustur(ts, "PRICE", (int)(40 * fKatsayi), "Fiyat");
                    KolonOlustur(ts, "TOTAL", (int)(45 * fKatsayi), "Tutar");


                }
                else if (dgGrid.Name == "dgSecimList")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240
                    // Columns are taken by position, so dtData must have at least three columns.
                    // With fewer, the exception reaches the catch before the style is added or the
                    // grid is rebound.
                    KolonOlustur(ts, dtData.Columns[0].ColumnName, (int)(80 * fKatsayi), dtData.Columns[0].Caption);
                    KolonOlustur(ts, dtData.Columns[1].ColumnName, (int)(200 * fKatsayi), dtData.Columns[1].Caption);
                    KolonOlustur(ts, dtData.Columns[2].ColumnName, (int)(120 * fKatsayi), dtData.Columns[2].Caption);
                }
                else if (dgGrid.Name == "dgFisDetay")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240
                    KolonOlustur(ts, "BARCODE", (int)(130 * fKatsayi), "Barkod");
                    KolonOlustur(ts, "DESCRIPTION", (int)(250 * fKatsayi), "Stok Adı");
                    KolonOlusturNumeric(dgGrid, ts, "QUANTITY", (int)(50 * fKatsayi), "Mik.", "###,###.#####");
                    KolonOlusturNumeric(dgGrid, ts, "PRICE", (int)(60 * fKatsayi), "Fiyat", "###,##0.00");
                    KolonOlusturNumeric(dgGrid, ts, "TOTAL", (int)(90 * fKatsayi), "Tutar", "###,##0.00");
                }
                else if (dgGrid.Name == "grdDepodakiLotlar" | dgGrid.Name == "grdSecilenLotlar")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240
                    KolonOlustur(ts, "LOTNO", (int)(165 * fKatsayi), "Lot No");
                    KolonOlusturNumeric(dgGrid, ts, "QUANTITY", (int)(55 * fKatsayi), "Miktar", "###,###.#####");
                }
                else if (dgGrid.Name == "grdEtiket")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240
                    KolonOlustur(ts, "BARCODE", (int)(70 * fKatsayi), "Barkod");
                    KolonOlustur(ts, "STOCKNAME", (int)(155 * fKatsayi), "Ürün Adı");
                    KolonOlusturNumeric(dgGrid, ts, "PRICE", (int)(40 * fKatsayi), "Fiyat", "###,##0.00");
                }

                else if(dgGrid.Name == "grdSayimFisleri")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240
                    KolonOlustur(ts, "STOCKCOUNTID", (int)(50 * fKatsayi), "Fiş Ref.");
                    KolonOlustur(ts, "TRANSDATE", (int)(100 * fKatsayi), "Tarih");
                    KolonOlustur(ts, "DESCRIPTION", (int)(150 * fKatsayi), "Açıklama");
                }
                else if (dgGrid.Name == "grdTalepFisleri")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240
                    KolonOlustur(ts, "RECEIPTID", (int)(50 * fKatsayi), "Fiş Ref.");
                    KolonOlustur(ts, "TRANSDATE", (int)(80 * fKatsayi), "Tarih");
                    KolonOlustur(ts, "DESCRIPTION", (int)(150 * fKatsayi), "Açıklama");
                }
                else if (dgGrid.Name == "grdSayim")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240
                    KolonOlustur(ts, "STOCKNAME", (int)(180 * fKatsayi), "Ürün");
                    // Only the product column scales here; the quantity column stays 100 pixels
                    // wide.
                    KolonOlusturNumeric(dgGrid, ts, "QUANTITYCOUNT", 100, "Miktar", "###,###.#####");
                }
                else if (dgGrid.Name == "grdTalep")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240
                    KolonOlustur(ts, "STOCKNAME", (int)(180 * fKatsayi), "Ürün");
                    KolonOlusturNumeric(dgGrid, ts, "QUANTITY", (int)(50 * fKatsayi), "Miktar", "###,###.#####");
                }
                else if (dgGrid.Name == "grdSayimOnline")
                {
                    float fKatsayi = dgGrid.Width / 240f; //240
                    KolonOlustur(ts, "STOCKNAME", (int)(190 * fKatsayi), "Ürün");
                    // The "#" format shows the lot reference as a whole number and leaves the cell
                    // empty when it is 0.
                    KolonOlusturNumeric(dgGrid, ts, "STOCKLOTSID", (int)(140 * fKatsayi), "LotRef", "#");
                    KolonOlusturNumeric(dgGrid, ts, "QUANTITYCOUNT", (int)(100 * fKatsayi), "Miktar", "###,###.#####");
                }
                    else if (dgGrid.Name == "dgArama")
                    {
                        float fKatsayi = dgGrid.Width / 240f; //240
                        KolonOlustur(ts, "ACTNAME", (int)(150 * fKatsayi), "Cari Adı");
                    }
                    else if (dgGrid.Name == "gdTransFisler")
                    {
                        float fKatsayi = dgGrid.Width / 240f; //240
                        KolonOlustur(ts, "RECEIPTID", (int)(150 * fKatsayi), "Fiş Ref.");
                        KolonOlustur(ts, "TRANSDATE", (int)(180 * fKatsayi), "Tarih");
                        // These base widths total far more than 240, so on a 240-pixel grid the
                        // description column alone is 1355 pixels wide and the grid must scroll
                        // horizontally.
                        KolonOlustur(ts, "DESCRIPTION", (int)(1355 * fKatsayi), "Açıklama");
                    }
                    else if (dgGrid.Name == "gdTransFisDetay")
                    {
                        float fKatsayi = dgGrid.Width / 240f; //240
                        KolonOlustur(ts, "STOCKNAME", (int)(150 * fKatsayi), "Stok Adı");
                        KolonOlustur(ts, "QUANTITY", (int)(50 * fKatsayi), "Mik.");
                        KolonOlusturNumeric(dgGrid, ts, "PRICE", (int)(50 * fKatsayi), "Fiyat", "###,##0.00");
                        KolonOlusturNumeric(dgGrid, ts, "TOTAL", (int)(70 * fKatsayi), "Tutar", "###,##0.00");
                    }
                    else if (dgGrid.Name == "gdTransFisDetay_")
                    {
                        float fKatsayi = dgGrid.Width / 240f; //240
                        // The SEND column has an empty header text.
                        KolonOlustur(ts, "SEND", (int)(110 * fKatsayi), "");
                        KolonOlustur(ts, "STOCKNAME", (int)(1100 * fKatsayi), "Stok Adı");
                        KolonOlusturNumeric(dgGrid, ts, "QUANTITY", (int)(50 * fKatsayi), "Mik.", "###,###.#####");
                        KolonOlusturNumeric(dgGrid, ts, "PRICE", (int)(50 * fKatsayi), "Fiyat", "###,##0.00");
                        KolonOlusturNumeric(dgGrid, ts, "TOTAL", (int)(70 * fKatsayi), "Tutar", "###,##0.00");
                    }
                    else if (dgGrid.Name == "grdSecilenTemp")
                    {
                        float fKatsayi = dgGrid.Width / 240f; //240
                        KolonOlustur(ts, "STOCKNO", (int)(80 * fKatsayi), "Stok No");
                        KolonOlustur(ts, "STOCKNAME", (int)(100 * fKatsayi), "Stok Adı");
                        KolonOlusturNumeric(dgGrid, ts, "QUANTITY", (int)(40 * fKatsayi), "Mik.", "###,###.#####");
                    }
                    else if (dgGrid.Name == "grdUrunList")
                    {
                        float fKatsayi = dgGrid.Width / 240f; //240
                        KolonOlustur(ts, "STOCKNO", (int)(140 * fKatsayi), "Stok No");
                        KolonOlustur(ts, "STOCKNAME", (int)(300 * fKatsayi), "Stok Adı");
                        KolonOlusturNumeric(dgGrid, ts, "PRICE", (int)(170 * fKatsayi), "Fiyat", "###,##0.00");
                        KolonOlustur(ts, "UNITNAME", (int)(170 * fKatsayi), "Birim");
                        KolonOlustur(ts, "BARCODE", (int)(150 * fKatsayi), "BarkodNo");
                    }


                    // The style is added only after all its columns exist, and before DataSource
                    // is set, so the grid applies it during the bind.
                    dgGrid.TableStyles.Add(ts);
                }
            else
                SetDataGridEditControlHide(dgGrid);

            // Rebinding happens on every call, including calls that skipped the style setup.
            dgGrid.DataSource = myDataView;

            // A CurrentRowIndex of -1 means no current row, so the first row is selected.
            // Otherwise the existing position is selected again through GridRowSelect.
            if (dgGrid.CurrentRowIndex == -1)
                GridRowSelect(dgGrid, 0);
            else
                GridRowSelect(dgGrid, dgGrid.CurrentRowIndex);
        }
        catch (Exception e)
        {
            WriteLog("SetDataGrid Hata : " + e.Message);
        }
    }

    /// <summary>
    /// Only the first table style is inspected, and only column styles derived from
    /// trxDataGridCustomColumnBase have a hosted control to hide. Any exception is ignored, so a
    /// failure here never stops SetDataGrid.
    /// </summary>
    public void SetDataGridEditControlHide(DataGrid dgGrid)
    {
        try
        {
            if (dgGrid.TableStyles.Count == 0) return;

            for (int i = 0; i < dgGrid.TableStyles[0].GridColumnStyles.Count; i++)
                if (dgGrid.TableStyles[0].GridColumnStyles[i] is TrxControls.trxDataGridCustomColumnBase)
                    (dgGrid.TableStyles[0].GridColumnStyles[i] as TrxControls.trxDataGridCustomColumnBase).HostedControl.Hide();

        }
        catch { }
    }
    /// <summary>
    /// DataSource is cleared before Items.Clear because a ComboBox rejects changes to Items while
    /// it is data-bound. DisplayMember and ValueMember are set before the new source so the first
    /// bind already uses them.
    /// </summary>
    public void CeComboDoldur(ComboBox cbCombo, string VSql, string DisplayMember, string ValueMember)
    {
        cbCombo.DataSource = null;
        cbCombo.Items.Clear();

        DataTable dt = CeGetDataTable(VSql);
        cbCombo.DisplayMember = DisplayMember;
        cbCombo.ValueMember = ValueMember;
        cbCombo.DataSource = dt;

    }

    /// <summary>
    /// Unlike CeComboDoldur, this version binds straight away without clearing first. A failed
    /// query from GetDataTable_ yields null, which leaves the combo unbound.
    /// </summary>
    public void ComboDoldur_(ComboBox cbCombo, string VSql, string DisplayMember, string ValueMember)
    {
        DataTable dt = GetDataTable_(VSql);
        cbCombo.DisplayMember = DisplayMember;
        cbCombo.ValueMember = ValueMember;
        cbCombo.DataSource = dt;

    }

    /// <summary>
    /// Reads the whole file into one array sized from FileInfo.Length. The length is cast to int,
    /// so the file must fit in a single byte array.
    /// </summary>
    private byte[] ReadFile(string sPath)
    {
        byte[] data = null;
        FileInfo fInfo = new FileInfo(sPath);
        long numBytes = fInfo.Length;
        FileStream fStream = new FileStream(sPath, FileMode.Open, FileAccess.Read);
        BinaryReader br = new BinaryReader(fStream);
        data = br.ReadBytes((int)numBytes);
        fStream.Close();
        br.Close();
        fStream.Dispose();
        return data;
    }

    /// <summary>
    /// The collection is replaced only when it holds no font families, and any exception is
    /// swallowed.
    /// </summary>
    public void LoadFont()
    {
        try
        {
            if (private_fonts.Families.Length == 0)
            {
                private_fonts = new PrivateFontCollection();
            }

        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Passes the query and parameter list straight to CeLib.
    /// </summary>
    public DataTable CeGetDataTableForParams(string sqlCommand, ArrayList SqlParams)
    {
        return CeLib.CeGetDataTableForParams(sqlCommand, SqlParams);
    }

    /// <summary>
    /// Fills through dbGlobal only when its state is not Closed; otherwise it returns null without
    /// running the query. SQL errors, invalid operations and any other exception are logged with
    /// the SQL text and turned into null. A statement that yields no result set makes Tables[0]
    /// throw, which also ends in null. The command, adapter and DataSet are disposed by the using
    /// blocks.
    /// </summary>
    public DataTable GetDataTableForParams_(string sqlCommand, ArrayList SqlParams)
    {
        using (DataSet ds = new DataSet())
        {
            using (SqlDataAdapter adap = new SqlDataAdapter())
            {
                using (SqlCommand comm = CreateCommand(sqlCommand, SqlParams))
                {
                    try
                    {
                        adap.SelectCommand = comm;
                        // The test is "not Closed" rather than "Open", so Connecting or Broken
                        // states still attempt the fill and rely on the catches.
                        if (dbGlobal.State != System.Data.ConnectionState.Closed)
                        {
                            adap.Fill(ds);
                            return ds.Tables[0];
                        }
                        else
                            return null;

                    }
                    catch (SqlException e)
                    {
                        WriteLog("DataTable getirmede hata Sql : " + sqlCommand + " = " + e.Message);
                        return null;
                    }
                    catch (InvalidOperationException e)
                    {
                        WriteLog("Dataset getirmede hata IOE : " + sqlCommand + " = " + e.Message);
                        return null;
                    }
                    catch (Exception e)
                    {
                        WriteLog("Dataset getirmede hata : " + sqlCommand + " = " + e.Message);
                        return null;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Produces a bracketed, comma-separated list of every value in Column, which can be used as a
    /// PIVOT IN list. Values A, B and C give "[A],[B],[C]"; an empty table gives "". Values appear
    /// in the order the unsorted query returns them.
    /// </summary>
    public string SetPivotSqlIn(string tablename, string Column)
    {
        string sqlIn = "";
        DataTable dtSqlIn = CeGetDataTable("SELECT  " + Column + " FROM " + tablename);
        for (int i = 0; i < dtSqlIn.Rows.Count; i++)
        {
            sqlIn += "[" + dtSqlIn.Rows[i][Column].ToString() + "]";
            // A separator goes after every item except the last, so the list has no trailing
            // comma.
            if (i != dtSqlIn.Rows.Count - 1)
                sqlIn += ",";
        }
        return sqlIn;
    }
    /// <summary>
    /// Rewrites a bare ",EKLE" select item into an empty-string column aliased EKLE, so "SELECT
    /// ID,EKLE FROM T" runs as "SELECT ID,'' EKLE FROM T". The match is case-sensitive and needs no
    /// space after the comma.
    /// </summary>
    public DataTable CeGetDataTable(string sqlCommand)
    {
        sqlCommand = sqlCommand.Replace(",EKLE", ",'' EKLE");
        return CeGetDataTableForParams(sqlCommand, null);
    }
    public DataTable GetDataTable_(string sqlCommand)
    {
        return GetDataTableForParams_(sqlCommand, null);
    }

    /// <summary>
    /// Has no catch, so connection or SQL errors reach the caller. ExecuteScalar returns the first
    /// column of the first row, null when there are no rows, and DBNull when that value is SQL
    /// NULL.
    /// </summary>
    public object GetScalarValue(string sqlString)
    {
        SqlCommand comm = CreateCommand(sqlString, null);
        return comm.ExecuteScalar();
    }


    /// <summary>
    /// True only when dbGlobal exists and is Open; any other state, including Connecting, counts as
    /// no connection.
    /// </summary>
    private bool hasActiveConnection()
    {
        if (dbGlobal != null && dbGlobal.State == System.Data.ConnectionState.Open)
        {
            return true;
        }
        return false;
    }

    public void AddParameterValue(string p)
    {
        throw new Exception("The method or operation is not implemented.");
    }

    /// <summary>
    /// Returns the column's maximum plus one, so a maximum of 41 gives 42. Any failure is logged
    /// and gives -1.
    /// </summary>
    public int CeGetTableMaxValue(string tblname, string fieldname)
    {
        try
        {
            int iMax = 0;
            DataTable dtMax = CeGetDataTable("SELECT MAX(" + fieldname + ") MAXVALUE FROM " + tblname);
            // A MAX without GROUP BY always returns one row, even on an empty table. The empty
            // case therefore arrives as a NULL MAXVALUE passed to StrToInt, not through this
            // branch.
            if (dtMax.Rows.Count == 0)
                iMax = 1;
            else
                iMax = StrToInt(dtMax.Rows[0]["MAXVALUE"].ToString()) + 1;

            return iMax;
        }
        catch (SqlException ex)
        {
            WriteLog("GetTableMaxValue Sql : " + ex.Message);
        }
        catch (Exception ex)
        {
            WriteLog("GetTableMaxValue: " + ex.Message);
        }
        return -1;
    }

    public int GetTableMaxValue_(string tblname, string fieldname)
    {
        try
        {
            // Calls the stored procedure GETTABLEMAXVALUE with an OUTPUT parameter and selects it
            // back as column ID. Its value is returned unchanged, with no +1 applied here.
            string strQ = "DECLARE @ID INT \n EXEC DBO.GETTABLEMAXVALUE '" + tblname + "', '" + fieldname + "', @ID OUTPUT \n SELECT @ID ID ";
            // GetDataTable_ returns null on failure; dereferencing that throws, and the general
            // catch turns it into -1.
            using (DataTable dtId = GetDataTable_(strQ))
            {
                return StrToInt(dtId.Rows[0]["ID"].ToString());
            }
        }
        catch (SqlException ex)
        {
            WriteLog("GetTableMaxValue Sql : " + ex.Message);
        }
        catch (Exception ex)
        {
            WriteLog("GetTableMaxValue: " + ex.Message);
        }
        return -1;
    }

    /// <summary>
    /// Increments the run of digits at the end of a document number and keeps the prefix. The run
    /// includes zeros only in the last position, so an inner zero ends it. "FT0099" splits into
    /// "FT00" and "99", gives "100", drops one prefix zero for the carry and returns "FT0100".
    /// "A100" gives "A101", "A9" grows to "A10", and a value with no trailing digits, or "", comes
    /// back unchanged.
    /// </summary>
    public string GetNextNo(string tmpNo)
    {
        string Tmp_No;
        string Tmp_Hane = "";
        string Tmp_Sonuc = "";
        int i = tmpNo.Length;
        for (; i > 0; i--)
        {

            // Accepts 1 to 9 anywhere in the run but 0 only as the final character. This keeps
            // zero padding in the prefix, where a carry can consume it.
            if (tmpNo[i - 1].ToString() == "1" || tmpNo[i - 1].ToString() == "2" || tmpNo[i - 1].ToString() == "3" || tmpNo[i - 1].ToString() == "4" || tmpNo[i - 1].ToString() == "5" || tmpNo[i - 1].ToString() == "6" || tmpNo[i - 1].ToString() == "7" || tmpNo[i - 1].ToString() == "8" || tmpNo[i - 1].ToString() == "9" || (tmpNo.Length == i && tmpNo[i - 1].ToString() == "0"))
            {
                Tmp_Hane = tmpNo[i - 1].ToString() + Tmp_Hane;
            }
            else
            {
                break;
            }
        }
        // After the loop, i marks where the digit run starts, so everything before it is kept as
        // the prefix.
        Tmp_No = tmpNo.Substring(0, i);
        if (Tmp_Hane != "")
            Tmp_Sonuc = Convert.ToString(StrToInt(Tmp_Hane) + 1);
        if (Tmp_No != "")
        {
            // When the increment adds a digit (99 to 100) and the prefix ends in a padding zero,
            // that zero is removed so the total length stays the same.
            if (Tmp_Sonuc.Length > Tmp_Hane.Length)
                if (Tmp_No[Tmp_No.Length - 1] == Convert.ToChar("0"))
                    Tmp_No = Tmp_No.Substring(0, Tmp_No.Length - 1);
        }
        return Tmp_No + Tmp_Sonuc;

    }

    /// <summary>
    /// Restricts MAX to values of the greatest length because string MAX would rank "FT9" above
    /// "FT10". The winning value then goes through GetNextNo. WhereString is applied to both the
    /// outer query and the length subquery, and the NOLOCK hints read without waiting on locks.
    /// </summary>
    public string GetTableMaxNo(string tblname, string fieldname, string WhereString)
    {
        try
        {

            string Tmp_Hane = "";
            string SQL = "";
            if (WhereString == "")
            {
                SQL = "SELECT MAX(" + fieldname + ") MAXFIELD  FROM " + tblname + " (NOLOCK) ";
                SQL = SQL + " WHERE LEN(" + fieldname + ") = (SELECT MAX(LEN(" + fieldname + ")) FROM " + tblname + " (NOLOCK) )";
            }
            else
            {
                SQL = "SELECT MAX(" + fieldname + ") MAXFIELD  FROM " + tblname + " (NOLOCK) WHERE " + WhereString;
                SQL = SQL + " AND LEN(" + fieldname + ") = (SELECT MAX(LEN(" + fieldname + ")) FROM " + tblname + " (NOLOCK) WHERE " + WhereString + ")";
            }
            DataTable dtTmp = CeGetDataTable(SQL);
            // On an empty table MAX still returns one row holding NULL. Its ToString is "",
            // GetNextNo returns "", and the default "00000001" below takes over.
            if (dtTmp.Rows.Count > 0)
                Tmp_Hane = GetNextNo(dtTmp.Rows[0]["MAXFIELD"].ToString());
            else
                Tmp_Hane = "";
            if (Tmp_Hane == "")
            {
                Tmp_Hane = "00000001";
            }
            return Tmp_Hane;
        }
        catch (SqlException ex)
        {
            WriteLog("GetTableMaxNo Sql : " + ex.Message);
        }
        catch (Exception ex)
        {
            WriteLog("GetTableMaxNo: " + ex.Message);
        }
        return "";
    }
    /// <summary>
    /// Drops the time of day by formatting the date with ToShortDateString and parsing it back with
    /// StrToDateTime, so both steps must use the same culture. If parsing fails, the
    /// millisecond-stripped full time is returned instead.
    /// </summary>
    public DateTime GetDate()
    {
        DateTime dt = GetDateTime();
        try
        {
            dt = StrToDateTime(dt.ToShortDateString());
        }
        catch { }
        return dt;
    }
    /// <summary>
    /// Subtracts the Millisecond component, so 10:15:30.456 becomes 10:15:30. Ticks below one
    /// millisecond are left in place.
    /// </summary>
    public DateTime GetDateTime()
    {
        DateTime dtNow = DateTime.Now;
        return dtNow.AddMilliseconds(-1 * dtNow.Millisecond);
    }

    /// <summary>
    /// Does nothing when ServerBaglantisiVar reports no server connection. Otherwise it rebuilds
    /// the server's UTC time from its parts and stores ServerSnFarki as server minus local UTC in
    /// seconds. A server at 12:00:05 against a local 12:00:00 gives +5. The server side has whole
    /// seconds only, so the offset carries up to a second of error.
    /// </summary>
    public void SetServerSnFarki()
    {
        if(!ServerBaglantisiVar())
            return;
        try
        {
            DataTable dtSaat = GetDataTable_("SELECT DATEPART(YEAR, GETUTCDATE()) YIL, DATEPART(MONTH, GETUTCDATE()) AY, DATEPART(DAY, GETUTCDATE()) GUN, DATEPART(HOUR, GETUTCDATE()) SAAT, DATEPART(MINUTE, GETUTCDATE()) DK, DATEPART(SECOND, GETUTCDATE()) SN");
            DateTime dtSaatDate = new DateTime(StrToInt(dtSaat.Rows[0]["YIL"].ToString()), StrToInt(dtSaat.Rows[0]["AY"].ToString()), StrToInt(dtSaat.Rows[0]["GUN"].ToString()), StrToInt(dtSaat.Rows[0]["SAAT"].ToString()), StrToInt(dtSaat.Rows[0]["DK"].ToString()), StrToInt(dtSaat.Rows[0]["SN"].ToString()));
            // A year of 2009 or earlier is treated as no usable server time. In that case
            // ServerSnFarki and ServerZaman keep their previous values and only the flag is
            // cleared.
            if (dtSaatDate.Year > 2009)
            {
                 ServerSnFarki = (dtSaatDate - DateTime.UtcNow).TotalSeconds;
                 ServerZaman = dtSaatDate;
                 ServerZamanAldi = true;
            }
            else
                ServerZamanAldi = false;

        }
        catch
        {
            ServerZamanAldi = false;
            ServerSnFarki = 0;
            ServerZaman = DateTime.Now;
        }


    }

    /// <summary>
    /// Counts and sums the given table's rows that match CompanyWhere(). For ACTRECEIPT it also
    /// adds INVOICE rows with PAYMENTTYPE 5001 and CASHID above 0. Three receipts totaling 150 plus
    /// two invoices totaling 40 give Adet 5, toplam "190" and true. With no rows anywhere, Adet
    /// stays 0 and toplam stays "0".
    /// </summary>
    public bool AktarilmamisDataVarmi(string TabloAdi, ref int Adet, ref string toplam)
    {
        Adet = 0;
        toplam = "0";
        bool Aktarilmamis = false;
        using (DataTable dt = CeGetDataTable("SELECT COUNT(*) AS SAYI,SUM(TOTAL) TOTAL FROM " + TabloAdi + " WHERE " + CompanyWhere()))
        {
            if (StrToInt(dt.Rows[0]["SAYI"].ToString()) > 0)
            {
                Aktarilmamis = true;
                Adet = StrToInt(dt.Rows[0]["SAYI"].ToString());
                toplam = dt.Rows[0]["TOTAL"].ToString();
            }
        }
        if (TabloAdi == "ACTRECEIPT")
        {
            using (DataTable dt = CeGetDataTable("SELECT COUNT(*) AS SAYI,SUM(TOTAL) TOTAL FROM  INVOICE WHERE " + CompanyWhere() + " AND PAYMENTTYPE=5001 AND CASHID>0"))
            {
                if (StrToInt(dt.Rows[0]["SAYI"].ToString()) > 0)
                {
                    Aktarilmamis = true;
                    Adet += StrToInt(dt.Rows[0]["SAYI"].ToString());
                    // The total is carried as a string, so it is converted through StrToFloat to
                    // add the invoice sum and then converted back.
                    toplam = (StrToFloat(toplam) + StrToFloat(dt.Rows[0]["TOTAL"].ToString())).ToString();
                }
            }
        }
        return Aktarilmamis;
    }

    /// <summary>
    /// Compares Type.Name, so only Int16, Int32, Int64, Double and Decimal columns match. A float
    /// column's Type.Name is Single and does not match, and neither does Byte.
    /// </summary>
    public bool IsNumberField(DataColumn dc)
    {
        return (dc.DataType.Name == "Int32" || dc.DataType.Name == "Int16" || dc.DataType.Name == "short" || dc.DataType.Name == "int" || dc.DataType.Name == "Int64" || dc.DataType.Name == "float" || dc.DataType.Name == "Double" || dc.DataType.Name == "Decimal");

    }
    /// <summary>
    /// First resets every numeric Dest column to 0 and every string column to "". Columns of other
    /// types, such as DateTime or Boolean, keep their values. It then copies each Source column
    /// whose name exactly and case-sensitively matches a Dest column, so Dest columns with no
    /// counterpart end up 0 or "" rather than DBNull.
    /// </summary>
    public void KarsilikliAlanYaz(DataRow Source, DataRow Dest)
    {
        int i, j;
        for (j = 0; j < Dest.Table.Columns.Count; j++)
        {
            string df = Dest.Table.Columns[j].ColumnName;
            if (Dest.Table.Columns[j].DataType.Name == "Int32") Dest[df] = 0;
            if (Dest.Table.Columns[j].DataType.Name == "Int16") Dest[df] = 0;
            if (Dest.Table.Columns[j].DataType.Name == "short") Dest[df] = 0;
            if (Dest.Table.Columns[j].DataType.Name == "int") Dest[df] = 0;
            if (Dest.Table.Columns[j].DataType.Name == "Int64") Dest[df] = 0;
            if (Dest.Table.Columns[j].DataType.Name == "float") Dest[df] = 0;
            if (Dest.Table.Columns[j].DataType.Name == "Double") Dest[df] = 0;
            if (Dest.Table.Columns[j].DataType.Name == "Decimal") Dest[df] = 0;
            if (Dest.Table.Columns[j].DataType.Name == "String") Dest[df] = "";
        }

        for (i = 0; i < Source.Table.Columns.Count; i++)
        {
            string sf = Source.Table.Columns[i].ColumnName;
            for (j = 0; j < Dest.Table.Columns.Count; j++)
                if (Dest.Table.Columns[j].ColumnName == sf) Dest[sf] = Source[sf];
        }
    }
    /// <summary>
    /// Passes the table and field name straight to CeLib.
    /// </summary>
    public bool CeAlanVarmi(string TableName, string FieldName)
    {
        return CeLib.CeAlanVarmi(TableName, FieldName);
    }
    /// <summary>
    /// Inserts a PPACKAGE header, then one PPACKAGEITEM per row numbered from 1, and returns the
    /// new package ID. ACTID is read from the first row, so an empty table throws and the method
    /// returns 0. When doPaketStokhareket is set, each item also gets stock movements for the exit
    /// and entry depots, and a depot ID of -1 skips that side.
    /// </summary>
    public int PaketOlustur(DataTable dspaketDetay, ref string paketNo, int VRoot, int cDepotID, int gDepotID, int receiptTypeID, bool doPaketStokhareket)
    {
        try
        {
            ArrayList SqlParams = new ArrayList();
            AddParams_(SqlParams, "COMPANYID", Companyid);
            AddParams_(SqlParams, "CPERIODID", Cperiodid);
            AddParams_(SqlParams, "ACTID", dspaketDetay.Rows[0]["ACTID"]);
            // The next ID and its document number come from GetTableMaxValue_ and
            // GetLastEvrakFisNo_ before anything is inserted; the number is derived from that ID.
            int pNo = GetTableMaxValue_("PPACKAGE", "PPACKAGEID");
            AddParams_(SqlParams, "PPACKAGEID", pNo);
            string PPACKAGENO = GetLastEvrakFisNo_(pNo, receiptTypeID);
            AddParams_(SqlParams, "PPACKAGENO", PPACKAGENO);
            AddParams_(SqlParams, "TRANSDATE", GetDate());
            AddParams_(SqlParams, "INSERTDATE", DateTime.Now);
            AddParams_(SqlParams, "STATUS", lorvilioEnumStatus.STATUS_WAITING);
            AddParams_(SqlParams, "DEPOTIDEXIT", cDepotID);
            AddParams_(SqlParams, "DEPOTIDENTRY", gDepotID);
            InsertTable_("PPACKAGE", SqlParams);

            int iTmp = 1;
            foreach (DataRow dr in dspaketDetay.Rows)
            {
                // One parameter list is reused, so it is cleared for every row before the item's
                // values are added.
                SqlParams.Clear();
                AddParams_(SqlParams, "COMPANYID", Companyid);
                AddParams_(SqlParams, "CPERIODID", Cperiodid);
                AddParams_(SqlParams, "PPACKAGEID", pNo);
                AddParams_(SqlParams, "ITEMNO", iTmp);
                AddParams_(SqlParams, "STOCKID", dr["STOCKID"]);
                AddParams_(SqlParams, "QUANTITY", dr["QUANTITY"]);
                AddParams_(SqlParams, "ORDERSID", dr["SIPID"]);
                AddParams_(SqlParams, "ORDERSITEMNO", dr["ITEMNO"]);
                AddParams_(SqlParams, "INSERTDATE", DateTime.Now);
                AddParams_(SqlParams, "STATUS", lorvilioEnumStatus.STATUS_WAITING);
                AddParams_(SqlParams, "STOCKLOTSID", dr["STOCKLOTSID"]);
                AddParams_(SqlParams, "PJOBENTRYID", dr["PJOBENTRYID"]);
                // PPACKAGEIDSOURCE is the only optional input column. STOCKID, QUANTITY, SIPID,
                // ITEMNO, STOCKLOTSID, PJOBENTRYID and STOCKSERIESID must exist, or indexing
                // throws and the method returns 0 with earlier inserts already written.
                if (dr.Table.Columns["PPACKAGEIDSOURCE"] != null)
                    AddParams_(SqlParams, "PPACKAGEIDSOURCE", dr["PPACKAGEIDSOURCE"]);
                AddParams_(SqlParams, "STOCKSERIESID", dr["STOCKSERIESID"]);

                InsertTable_("PPACKAGEITEM", SqlParams);

                iTmp++;
                if (doPaketStokhareket)
                {
                    if (cDepotID != -1)
                        PaketStokHareketOlustur(dr, VRoot, pNo, PPACKAGENO, iTmp, StrToInt(dspaketDetay.Rows[0]["ACTID"].ToString()), cDepotID, (int)lorvilioEnumStokHareketKaynak.PaketCikis, false);
                    if (gDepotID != -1) 
                        PaketStokHareketOlustur(dr, VRoot, pNo, PPACKAGENO, iTmp, StrToInt(dspaketDetay.Rows[0]["ACTID"].ToString()), gDepotID, (int)lorvilioEnumStokHareketKaynak.PaketCikis, true);
                }
            }
            // paketNo is assigned only on success, so after a failure the caller's variable is
            // left unchanged.
            paketNo = PPACKAGENO;
            return pNo;
        }
        catch (Exception ex)
        {
            WriteLog("PaketOlustur" + ex.Message);
            return 0;
        }

    }


}
