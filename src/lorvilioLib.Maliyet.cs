/*
 * Copies detail rows tied to a header key into their target tables, creates stock movements for
 * mixed-package sales, and prices stock by last purchase or by a FIFO walk run as one SQL batch.
 * InsertDetayDosya reads rows through CeLib, cleans them with SetNullFields, maps stock ids
 * through barcodes, and inserts each row with the header's new id before calling
 * StokHareketOlustur and DeliveryOrderTransOlustur. KarmaKoliEntegrasyon reads invoice lines and
 * writes exits for each component and one entry for the package, priced by GetStokFifoPrice or
 * GetStokSonAlis as ImalatMaliyetTipi selects. dsTemp and BETransTable are class fields that these
 * methods overwrite as they go. The remaining members are padding and character-shift helpers,
 * plus thin wrappers that forward to CeLib or SendDosyaWithParam.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Security.Cryptography;


public partial class lorvilioLib
{
    /// <summary>
    /// For each detail row under PanelDosyaBaslikRef, builds a parameter list from its non-empty
    /// columns, rewrites STOCKID where needed, skips rows whose barcode already exists, and inserts
    /// the row under VRootId. It may then create stock movements or delivery-order lines for that
    /// row.
    /// </summary>
    private void InsertDetayDosya(DataRow drBaslik, string VDetayTableName, int PanelDosyaBaslikRef, int VRoot, int VRootId, string Keyfield, bool PerakendeSatisProcCalistir)
    {
        ArrayList SqlParam = new ArrayList();
        // STOCKLOTSTRANS rows are filtered by CompanyWhere() and by ROOT. Every other table is
        // filtered by COMPANYID only.
        if(VDetayTableName=="STOCKLOTSTRANS")
        panelDetayDosya = CeLib.CeGetDataTable("SELECT * FROM " + VDetayTableName + " WHERE " + CompanyWhere() + " AND ROOT = " + VRoot + " AND " + Keyfield + " = " + PanelDosyaBaslikRef);
        else
        panelDetayDosya = CeLib.CeGetDataTable("SELECT * FROM " + VDetayTableName + " WHERE COMPANYID = " + Companyid + " AND " + Keyfield + " = " + PanelDosyaBaslikRef );


        // Empty numeric cells become 0 here, so they pass the non-empty test below and are sent as
        // 0 instead of being left out of the insert.
        SetNullFields(ref panelDetayDosya);
        for (int i = 0; i < panelDetayDosya.Rows.Count; i++)
        {
            // SqlParam and the duplicate flag belong to one row, so both are reset before each
            // row's columns are read.
            SqlParam.Clear();
            Boolean BarcodeTekrarVar = false;
            for (int s = 0; s < panelDetayDosya.Columns.Count; s++)
            {

                //CSRECEIPTITEM DE CSNO ALANI KENDIMIZ VERIYORUZ
                if (VDetayTableName == "CSRECEIPTITEM" && panelDetayDosya.Columns[s].ColumnName == "CSNO" )
                {
                    //CSIDLERI SON KULLANILANA GÖRE ALIYORUZ YUKARIDA ALINAN YANLIS OLDUGU ICIN BURAYA GELDIK

                    dsTemp = GetDataTable_("SELECT PARAMVALUE FROM UPSYSPARAM WHERE GROUPTYPE=100 AND PARAMNAME='CSNO_502' AND COMPANYID=" + Companyid + " AND CPERIODID=" + Cperiodid+"");

                    if (dsTemp != null)
                        if (dsTemp.Rows.Count > 0)
                    {
                        // The next number is the stored value plus one, padded to at least three
                        // digits: "7" gives "008", and "1234" gives "1235" with no truncation.
                        string mNo = string.Format("{0:000}", (StrToInt(dsTemp.Rows[0]["PARAMVALUE"].ToString()) + 1));

                        AddParams_(SqlParam, "CSNO", mNo);
                    }

                    // CSID comes from GetTableMaxValue_ on the target table and is added next to
                    // CSNO, before the column's own value.
                    AddParams_(SqlParam, "CSID", GetTableMaxValue_(VDetayTableName, "CSID"));

                }
                // DBNull and empty strings both print as "", so such columns are left out of the
                // insert.
                if (panelDetayDosya.Rows[i][panelDetayDosya.Columns[s].ColumnName].ToString() != "")
                {
                    // Barcode and price rows belong to the stock card saved as the header, so
                    // their STOCKID is replaced with that card's new id VRootId.
                    if (VDetayTableName == "STOCKBARCODES" || VDetayTableName == "STOCKPRICE")
                    {
                        if (panelDetayDosya.Columns[s].ColumnName == "STOCKID")
                            panelDetayDosya.Rows[i]["STOCKID"] = VRootId;
                    }
                    else
                    {
                        // Other tables, apart from STOCKREQITEM, have their STOCKID resolved again
                        // by matching the barcodes stored for that stock.
                        if (panelDetayDosya.Columns[s].ColumnName == "STOCKID" && VDetayTableName!="STOCKREQITEM")
                        {

                            // Reads the BARCODE column of the detail table itself for every row
                            // that has the same STOCKID.
                            dsTemp = CeLib.CeGetDataTable("SELECT BARCODE FROM " + VDetayTableName + " WHERE COMPANYID = " + Companyid + " AND STOCKID = " + panelDetayDosya.Rows[i]["STOCKID"].ToString());
                            if (dsTemp.Rows.Count > 0)
                            {
                                
                                // "'-1'" marks that nothing has been collected yet. Barkodlar
                                // holds quoted literals for the DELETE, and BarkodParamlari holds
                                // placeholders for the lookups. With barcodes A and B in rows 0
                                // and 1, these become "'A','B'" and "'-1',@BARCODE0,@BARCODE1".
                                String Barkodlar = "'-1'";
                                String BarkodParamlari = "'-1'";
                                String Barkod = "";
                                String RefStok= panelDetayDosya.Rows[i]["STOCKID"].ToString();
                                ArrayList BarkodParam = new ArrayList();
                               
                                for (int p = 0; p < dsTemp.Rows.Count; p++)
                                    if (dsTemp.Rows[p]["BARCODE"].ToString() != "")
                                    {
                                        Barkod = dsTemp.Rows[p]["BARCODE"].ToString();
                                        // The first barcode replaces the marker instead of being
                                        // appended after it, so the literal list never contains
                                        // '-1'.
                                        Barkodlar = (Barkodlar == "'-1'" ? "" : Barkodlar + ",") + "'" + TirnakKacir(Barkod) + "'";
                                        // The placeholder suffix is the row index p, so rows with
                                        // empty barcodes leave gaps in the numbering.
                                        BarkodParamlari += ",@BARCODE" + p;
                                        AddParams_(BarkodParam, "BARCODE" + p, Barkod);
                                    }

                               
                                // The lookup runs only when at least one non-empty barcode was
                                // collected.
                                if (Barkodlar!="'-1'")
                                {
                                    dsTemp = GetDataTableForParams_("SELECT STOCKID FROM STOCKBARCODES WHERE COMPANYID = " + Companyid + " AND BARCODE IN (" + BarkodParamlari + ")", BarkodParam);
                                    if (dsTemp.Rows.Count == 0)
                                    {
                                        dsTemp = GetDataTableForParams_("SELECT STOCKID FROM STOCK WHERE COMPANYID = " + Companyid + " AND STOCKNO IN (" + BarkodParamlari + ")", BarkodParam);
                                    }

                                    // The first match wins. With no match, the old barcodes are
                                    // deleted through CeLib and the row is kept with STOCKID 0 and
                                    // an explanatory DESCRIPTION.
                                    if (dsTemp.Rows.Count > 0)
                                        panelDetayDosya.Rows[i]["STOCKID"] = dsTemp.Rows[0]["STOCKID"].ToString();
                                    else
                                    {
                                        CeLib.CeRunCommand(" DELETE STOCKBARCODES WHERE COMPANYID = " + Companyid + " AND STOCKID = " + panelDetayDosya.Rows[i]["STOCKID"].ToString() + " AND BARCODE IN (" + Barkodlar + ")", null);
                                        panelDetayDosya.Rows[i]["STOCKID"] = "0";//stockid bulunmadığından(sunucuda barkod değişmiştir) sıfır yaptık

                                        //Barkod kaydedilirken description alanına Barkodlarda tapmadı yazıyorum
                                        if(panelDetayDosya.Columns.IndexOf("DESCRIPTION")>-1)
                                        panelDetayDosya.Rows[i]["DESCRIPTION"] = Barkodlar+" : Barkod sistemde bulunamadı!";
                                        dsTemp = CeLib.CeGetDataTable("SELECT BARCODE FROM STOCKBARCODES WHERE COMPANYID = " + Companyid + " AND STOCKID = " + panelDetayDosya.Rows[i]["STOCKID"].ToString());
                                    }
                                }
                            }
                        }
                    }

                    if (VDetayTableName == "STOCKBARCODES")
                        if (panelDetayDosya.Columns[s].ColumnName == "BARCODE")
                        {
                            ArrayList BarcodeParam = new ArrayList();
                            AddParams_(BarcodeParam, "BARCODE", panelDetayDosya.Rows[i]["BARCODE"].ToString());
                            dsTemp = GetDataTableForParams_("SELECT BARCODE FROM STOCKBARCODES WHERE COMPANYID = " + Companyid + " AND BARCODE = @BARCODE", BarcodeParam);
                            if (dsTemp.Rows.Count > 0)
                            {
                                BarcodeTekrarVar = true;
                                break;
                            }

                        }

                    // Adds the column's raw value. DateTime values are then added a second time
                    // under the same name, after the range check.
                    AddParams_(SqlParam, panelDetayDosya.Columns[s].ColumnName, panelDetayDosya.Rows[i][panelDetayDosya.Columns[s].ColumnName]);

                    //nerden geliyor burasi bilmiyorum boş tarih geliyor gönderilmiyor
                    if (panelDetayDosya.Rows[i][panelDetayDosya.Columns[s].ColumnName].GetType().Name == "DateTime")
                    {

                        DateTime td = StrToDateTime(panelDetayDosya.Rows[i][panelDetayDosya.Columns[s].ColumnName].ToString());
                        // A date is kept only if its year lies strictly within five years of
                        // GetDate()'s year, so years Y-4 to Y+4 pass. Anything else, such as a
                        // default year-1 value, is replaced with GetDateTime().
                        if(td.Year>GetDate().Year-5 && td.Year<GetDate().Year+5)
                        AddParams_(SqlParam, panelDetayDosya.Columns[s].ColumnName, td);
                        else
                            AddParams_(SqlParam, panelDetayDosya.Columns[s].ColumnName, GetDateTime());
                    }
                }
            }
            if (BarcodeTekrarVar)
                continue;

            // The key column is set after the loop, so it points the row at the new header id
            // VRootId.
            AddParams_(SqlParam, Keyfield, VRootId);

            // This query returns no rows and is used only to read the table's columns. It checks
            // whether ITEMNO exists.
            dsTemp = GetDataTable_("SELECT * FROM " + VDetayTableName + " WHERE 0 = 1");
            //Barkod Tablosunun kendi içinde Itemne kolonu yok
            if (dsTemp.Columns.IndexOf("ITEMNO") != -1)
            AddParams_(SqlParam, "ITEMNO", i + 1);

            InsertTable_(VDetayTableName, SqlParam);

            // Stock movements are not created for the listed roots, for root 0, for the stock
            // card, for lot or public receipt tables, or when PerakendeSatisProcCalistir is true.
            if (VRoot != RL.BankaGelenHavale_602 && VRoot != RL.MusteriSenetGiris_511 && VRoot != RL.MusteriCekGiris_503 &&
                VRoot != RL.KrediKartiTahsilat_605 && VRoot != RL.NakitTahsilat_406 && VRoot != RL.KasaOdemeBanka_704 && VRoot != RL.StokSayim_325 &&
                 VRoot != 0 && VRoot != RL.StokKarti_301 && VDetayTableName != "STOCKLOTSTRANS" && VDetayTableName != "PUBLICRECEIPTITEM" && !PerakendeSatisProcCalistir)
            {


                // A transfer gets two movements from the same line, one with false and then one
                // with true. Root SatisFatura_101 gets none here.
                if (VRoot == RL.StokTransfer_304)
                {
                    StokHareketOlustur(VRoot, VRootId, i + 1, false);
                    StokHareketOlustur(VRoot, VRootId, i + 1, true);
                }
                else if(VRoot!=RL.SatisFatura_101)
                    StokHareketOlustur(VRoot, VRootId, i + 1, false);

            }

            // For sales waybills and invoices that have a REZERVE6 column, its value is stored in
            // the shared BETransTable field and passed with the row to DeliveryOrderTransOlustur.
            if (VRoot == RL.SatisIrsaliye_102 || VRoot == RL.SatisFatura_101)
                if (panelDetayDosya.Columns.IndexOf("REZERVE6") >-1)
                {
                    BETransTable = panelDetayDosya.Rows[i]["REZERVE6"].ToString();
                    DeliveryOrderTransOlustur(panelDetayDosya.Rows[i], VRoot, VRootId, BETransTable);
                }



        }
    }

    /// <summary>
    /// Not: Paketin içindeki ürünleri stok hareketine kaydediyor.
    /// </summary>
    /// <param name="VRoot"></param>
    /// <param name="VRootId"></param>
    public void KarmaKoliEntegrasyon(int VRoot, int VRootId)
    {
        // Does nothing unless the YESNO_SATISTAOTOURETIM server parameter is on.
        if (!GetServerParamValue("YESNO_SATISTAOTOURETIM")) return;

        double SatirToplam;
        int StockIdMain = 0;

        // Reads every line of invoice VRootId with header fields. Each line's stock is then looked
        // up as a package in STOCKMIXEDPACKAGE.
        using (DataTable dt = GetDataTable_(@"SELECT A.ACTID, A.TRANSDATE, A.RECEIPTNO, B.STOCKID, B.ITEMNO, A.DESCRIPTION, A.EMPLOYEEID, B.QUANTITY, B.TOTAL, B.STOCKNAME, B.DEPOTID FROM INVOICE A, VE_INVOICEITEM B  WHERE A.COMPANYID = B.COMPANYID AND A.CPERIODID = B.CPERIODID AND A.RECEIPTID = B.RECEIPTID AND A.COMPANYID = " + Companyid + " AND A.CPERIODID = " + Cperiodid + " AND A.RECEIPTID = " + VRootId))
        {
            try
            {
                // One StockTrans object serves every movement. The package entry reuses fields set
                // for the last component that are not reassigned, such as ActId, TransDate,
                // DepotId, CurrCode, CurrExc and StockLotsId.
                StockTrans ST = new StockTrans();

                ArrayList SqlParam = new ArrayList();

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    bool InsertStock = false;
                    StockIdMain = FieldToInt(dt.Rows[i]["STOCKID"]);
                    using (DataTable dt1 = GetDataTable_(@"SELECT A.STOCKIDOTHER, A.QUANTITY, B.STOCKNAME, B.DEPOTID, B.QREM  FROM STOCKMIXEDPACKAGE A LEFT OUTER JOIN STOCK B ON A.COMPANYID = B.COMPANYID AND A.STOCKIDOTHER = B.STOCKID  WHERE A.COMPANYID = " + Companyid + " AND A.STOCKID = " + StockIdMain))
                    {
                        // Holds the total cost of all components of one invoice line. Example:
                        // line quantity 2 with component X (3 per package at price 5) and Y (1 per
                        // package at 10) gives exits of 6 and 2, costs 30 and 20, so SatirToplam
                        // is 50.
                        SatirToplam = 0;
                        for (int j = 0; j < dt1.Rows.Count; j++)
                        {
                            InsertStock = true;
                            DataRow dr = dt1.Rows[j];

                            ST.StockId = StrToInt(dr["STOCKIDOTHER"].ToString());
                            ST.ActId = FieldToInt(dt.Rows[i]["ACTID"]);
                            ST.TransDate = FieldToDateTime(dt.Rows[i]["TRANSDATE"]);

                            AddParams_(SqlParam, "COMPANYID", Companyid);
                            AddParams_(SqlParam, "CPERIODID", Cperiodid);
                            AddParams_(SqlParam, "STOCKID", ST.StockId);
                            AddParams_(SqlParam, "TRANSDATE", ST.TransDate);

                            dsTemp = GetDataTableForParams_(@"SELECT MAX(ITEMNO) ITEMNO FROM STOCKTRANS WHERE COMPANYID = @COMPANYID 
                                                                                        AND CPERIODID = @CPERIODID 
                                                                                        AND STOCKID = @STOCKID
                                                                                        AND TRANSDATE = @TRANSDATE", SqlParam);
                            // The item number is one above the highest ITEMNO already stored for
                            // the same company, period, stock and date.
                            ST.ItemNo = StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1;
                            ST.Debit = 0;
                            ST.Credit = 0;
                            ST.QEntry = 0;
                            ST.QExit = 0;
                            ST.Description = dt1.Rows[j]["STOCKNAME"].ToString();
                            ST.EmployeeId = FieldToInt(dt.Rows[i]["EMPLOYEEID"]);
                            ST.Root = VRoot;
                            ST.RootId = VRootId;
                            ST.RootReceiptNo = dt.Rows[i]["RECEIPTNO"].ToString();
                            ST.RootReceiptItemNo = FieldToInt(dt.Rows[i]["ITEMNO"]);
                            ST.DepotId = FieldToInt(dt.Rows[i]["DEPOTID"]);
                            // Component exit quantity is its quantity per package multiplied by
                            // the number of packages sold.
                            ST.QExit = FieldToFloat(dr["QUANTITY"]) * FieldToFloat(dt.Rows[i]["QUANTITY"]);

                            switch (ImalatMaliyetTipi)
                            {
                                case (int)KartTipi.FifoMaliyet:
                                    // FIFO pricing passes 0 for Gradeid and DepotId, the line's
                                    // date, and the current time as the insert-date cutoff.
                                    ST.Price = GetStokFifoPrice(ST.StockId, 0, 0, ST.TransDate, GetDateTime());
                                    break;
                                default:
                                    ST.Price = GetStokSonAlis(ST.StockId, ST.DepotId);
                                    break;
                            }

                            // Total, Credit and CurrTotal all come to QExit × Price, since Debit
                            // stays 0.
                            ST.Total = ST.Price * ST.QExit;


                            SatirToplam += ST.Total;

                            ST.CurrPrice = ST.Price;
                            ST.CurrCode = SystemDoviz;
                            ST.CurrExc = 1;
                            ST.CurrDate = GetDate();
                            ST.StockLotsId = 0;
                            // Component exits are written with type 3540 and the package entry
                            // with type 3546.
                            ST.TransType = 3540;
                            ST.Credit = ST.QExit * ST.Price;
                            ST.CurrTotal = ST.Debit + ST.Credit;
                            AddStockTrans(ST);

                        }
                    }
                    // The package entry is written only when at least one component row was found.
                    if (InsertStock)
                    {
                        ST.StockId = StockIdMain;
                        AddParams_(SqlParam, "COMPANYID", Companyid);
                        AddParams_(SqlParam, "CPERIODID", Cperiodid);
                        AddParams_(SqlParam, "STOCKID", ST.StockId);
                        AddParams_(SqlParam, "TRANSDATE", ST.TransDate);

                        dsTemp = GetDataTableForParams_(@"SELECT MAX(ITEMNO) ITEMNO FROM STOCKTRANS WHERE COMPANYID = @COMPANYID 
                                                                                        AND CPERIODID = @CPERIODID 
                                                                                        AND STOCKID = @STOCKID
                                                                                        AND TRANSDATE = @TRANSDATE", SqlParam);
                        ST.ItemNo = StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1;

                        ST.Description = dt.Rows[i]["STOCKNAME"].ToString();
                        ST.QEntry = FieldToFloat(dt.Rows[i]["QUANTITY"]);
                        ST.QExit = 0;
                        //Eğer Stok Kartı altındaki bileşen sekmeleri doldurulmamışsa, peket satılırsa 0 olarak kaydediyordu. Buyüzden mecburen böyle bir işlem yaptık.
                        if (SatirToplam == 0)
                            SatirToplam = FieldToFloat(dt.Rows[i]["TOTAL"]);
                        ST.Total = SatirToplam;
                        // In the example above, QEntry 2 and total 50 give a price of 25 and a
                        // Debit of 50. A quantity of 0 gives a price of 0 instead of dividing.
                        if (ST.QEntry > 0)
                            ST.Price = SatirToplam / ST.QEntry;
                        else
                            ST.Price = 0;
                        ST.CurrPrice = ST.Price;
                        ST.Debit = ST.QEntry * ST.Price;
                        ST.Credit = 0;
                        ST.CurrTotal = ST.Debit + ST.Credit;
                        ST.TransType = 3546;
                        AddStockTrans(ST);
                    }
                }
            }
            finally
            {
                if (dt != null) dt.Dispose();
            }

        }
    }
    /// <summary>
    /// Stoğun son alış fiyatını bulur.
    /// </summary>
    /// <param name="StockId"></param>
    /// <param name="Depo"></param>
    /// <returns></returns>
    public double GetStokSonAlis(int StockId, int Depo)
    {
        // Returns the price of the newest STOCKTRANS row with positive QENTRY and ROOT 201 or 301
        // for this stock, depot and company, ordered by TRANSDATE. With no such row it returns 0.
        using (DataTable dt = GetDataTable_("SELECT TOP 1 PRICE FROM STOCKTRANS WITH (NOLOCK) WHERE STOCKID=" + StockId + "AND DEPOTID=" + Depo + " AND COMPANYID=" + Companyid + @" 
                                            AND ROOT IN(201,301)  AND QENTRY >0 ORDER BY TRANSDATE DESC"))
        {
            if (KayıtVarmi(dt))
                return FieldToFloat(dt.Rows[0]["PRICE"]);
        }
        return 0;


    }

    /// <summary>
    /// Fifo hareketine göre stockid ye yaptığı ilk girişi gösterir.
    /// </summary>
    /// <param name="StockId"></param>
    /// <param name="Gradeid"></param>
    /// <param name="TransDate"></param>
    /// <param name="DepotId"></param>
    /// <param name="InsertDate"></param>
    /// <returns></returns>
    public double GetStokFifoPrice(int StockId, int Gradeid, int DepotId, DateTime TransDate, DateTime InsertDate)
    {
        // The batch copies the company's movements for the stock into #FIFO, up to TransDate and
        // InsertDate, leaving out ROOT 304. Dates are sent as dd.MM.yyyy and read back with style
        // 104. Each exit, in date order, uses up the remaining quantity of earlier entries in
        // ROWNO order. Each step takes the smaller of what the exit still needs and what the entry
        // has left, and adds that amount times the entry price to the exit's COST. Example:
        // entries 10@5 and 10@7 with an exit of 15 give 50+35=85, and 85/15 ≈ 5.67.
        using (DataTable dt = GetDataTable_(@" DECLARE @STOCKID    int,
            @TRANSDATE   smalldatetime,
            @ITEMNO      smallint,
            @QEXIT float,
            @PRICE float,
            @CIKILAN     FLOAT,
@KALAN FLOAT,
@COST  NUMERIC(18,5),
@COSTLIFO NUMERIC(18,5),
@SATIRCIKILAN NUMERIC(18,5),
@SENDERINSERTDATE DATETIME,
@SENDERSTOCKID INTEGER,
@SENDERTRANSDATE DATETIME,
@SENDERCOMPANYID INTEGER 
         
SELECT @SENDERCOMPANYID = " + Companyid + @",
       @SENDERSTOCKID = " + StockId + @",
       @SENDERTRANSDATE = CONVERT(DATETIME, '" + TransDate.ToString("dd.MM.yyyy") + @"', 104),
       @SENDERINSERTDATE = CONVERT(DATETIME, '" + InsertDate.ToString("dd.MM.yyyy") + @"', 104) 

SELECT ROW_NUMBER() OVER (ORDER BY TRANSDATE, INSERTDATE) ROWNO,
       STOCKID, TRANSDATE, ITEMNO, QENTRY ,QEXIT,PRICE,INSERTDATE,
       CAST(0 AS FLOAT) AS CIKILAN,
       CAST(0 AS FLOAT) AS KALAN,
       CAST(0 AS DECIMAL(18,2)) AS COST

 INTO #FIFO
 FROM STOCKTRANS WITH (NOLOCK) 
 WHERE COMPANYID = @SENDERCOMPANYID
 AND STOCKID  =  @SENDERSTOCKID
 AND TRANSDATE <= @SENDERTRANSDATE
AND INSERTDATE <= @SENDERINSERTDATE
AND ROOT <> 304
ORDER BY TRANSDATE, INSERTDATE


DECLARE @ESTOCKID int,
            @ETRANSDATE  smalldatetime,
            @EITEMNO smallint,
            @EQENTRY float,
            @EPRICE      float,
            @ECIKILAN    FLOAT,
@EKALAN      NUMERIC(18,2),
@ECOST NUMERIC(18,2),
@COSTTOTAL NUMERIC(18,2)
             


 DECLARE CurrLIFO SCROLL CURSOR FOR
 SELECT STOCKID, TRANSDATE, ITEMNO, QEXIT, CIKILAN, KALAN, COST
 FROM #FIFO
WHERE QEXIT > 0 
 ORDER BY TRANSDATE, INSERTDATE
 OPEN CurrLIFO

 FETCH FIRST FROM CurrLIFO INTO @STOCKID, @TRANSDATE, @ITEMNO, @QEXIT, @CIKILAN, @KALAN, @COST

 WHILE @@FETCH_STATUS = 0
 BEGIN
  DECLARE CurrELIFO SCROLL CURSOR FOR
     SELECT STOCKID, TRANSDATE, ITEMNO, QENTRY, PRICE, CIKILAN, KALAN, COST
     FROM #FIFO
     WHERE QENTRY > 0 AND CIKILAN < QENTRY AND TRANSDATE <= @TRANSDATE
     ORDER BY ROWNO

  OPEN CurrELIFO

  FETCH FIRST FROM CurrELIFO INTO @ESTOCKID, @ETRANSDATE, @EITEMNO, @EQENTRY, @EPRICE, @ECIKILAN,@EKALAN, @ECOST

   WHILE @@FETCH_STATUS = 0 AND  @CIKILAN <> @QEXIT
  BEGIN
    if (@QEXIT - @CIKILAN) > (@EQENTRY - @ECIKILAN)
     begin
      SELECT @SATIRCIKILAN = (@EQENTRY - @ECIKILAN)
      SELECT @ECIKILAN = @ECIKILAN + @SATIRCIKILAN
      SELECT @CIKILAN = @CIKILAN + @SATIRCIKILAN
     end
    else
    begin
      SELECT @SATIRCIKILAN = (@QEXIT-@CIKILAN)
      SELECT @ECIKILAN = @ECIKILAN + @SATIRCIKILAN
      SELECT @CIKILAN = @CIKILAN + @SATIRCIKILAN
    end
     

    UPDATE #FIFO
       SET CIKILAN = @ECIKILAN,
           KALAN   = QENTRY - @ECIKILAN
     WHERE STOCKID = @ESTOCKID
     AND TRANSDATE = @ETRANSDATE
     AND ITEMNO = @EITEMNO
    
     
    UPDATE #FIFO
       SET CIKILAN =  @CIKILAN,
           KALAN = QEXIT - @CIKILAN,
           COST = COST + @SATIRCIKILAN * @EPRICE
     WHERE STOCKID = @STOCKID
     AND TRANSDATE = @TRANSDATE
     AND ITEMNO = @ITEMNO
    

    FETCH NEXT FROM CurrELIFO INTO @ESTOCKID, @ETRANSDATE,@EITEMNO, @EQENTRY, @EPRICE, @ECIKILAN,@EKALAN, @ECOST
  END
  CLOSE CurrELIFO
  DEALLOCATE CurrELIFO
  
  FETCH NEXT FROM CurrLIFO INTO @STOCKID, @TRANSDATE,@ITEMNO, @QEXIT, @CIKILAN,@KALAN, @COST
END

UPDATE #FIFO
 SET KALAN = QENTRY - CIKILAN WHERE QENTRY > 0

CLOSE CurrLIFO
DEALLOCATE CurrLIFO

SELECT TOP 1 CASE WHEN CIKILAN = 0 THEN 0 ELSE COST / CIKILAN END PRICE FROM #FIFO ORDER BY ROWNO DESC

DROP TABLE #FIFO"))
        {
            // The price is COST/CIKILAN of the last #FIFO row by ROWNO. It is 0 when nothing was
            // consumed, when the last row is an entry (whose COST stays 0), or when no row exists.
            if (KayıtVarmi(dt))
                return FieldToFloat(dt.Rows[0]["PRICE"]);
        }
        return 0;
    }
    /// <summary>
    /// Repeats chr (kactane − STR.Length) times and adds it before STR, or after STR when
    /// SonunaEkle is true. Example: ("7", "0", 3, false) gives "007". A string already at least
    /// kactane long is returned unchanged.
    /// </summary>
    public string KarakterTamamla(string STR, string chr, int kactane, bool SonunaEkle)
    {
        string Karakterler = "";
        string son = "";

        for (int i = 0; i < kactane - STR.Length; i++)
        {
            Karakterler += chr;
        }

        if (!SonunaEkle)
        {
            Karakterler += STR;
            son = Karakterler;
        }
        else
        {
            STR += Karakterler;
            son = STR;
        }
        return son;
    }

    /// <summary>
    /// An empty input returns "". Otherwise, "E" adds 128 to each character code and any other
    /// value subtracts 128, so applying "E" then "D" restores the input. Example: 'A' (65) becomes
    /// 193.
    /// </summary>
    public string GetSifre(string PassWord, string Islem)
    {
        //Islem E : Encrypt
        //    D : Decrypt


        if (PassWord == "")
            return "";
        else
        {
            string Sonuc = "";
            for (int i = 0; i < PassWord.Length; i++)
            {
                if (Islem == "E")
                    Sonuc += (char)(PassWord[i] + 128);
                else
                    Sonuc += (char)(PassWord[i] - 128);
            }
            return Sonuc;
        }
    }

    /// <summary>
    /// Only columns that IsNumberField accepts are changed. Cells that print as "" (including
    /// DBNull) are set to 0, and other columns are left as they are.
    /// </summary>
    public void SetNullFields(ref DataTable dt)
    {
        //GetServerRecord metodu binary fieldlerını null doldurduğundan dataTable a gönderirken NullExceptionfield alıyoruz
        for (int i = 0; i < dt.Rows.Count; i++)
        {
            for (int s = 0; s < dt.Columns.Count; s++)
            {
                if (IsNumberField(dt.Columns[s]))
                    if (dt.Rows[i][dt.Columns[s].ColumnName].ToString() == "")
                        dt.Rows[i][dt.Columns[s].ColumnName] = 0;
            }
        }
    }
    /// <summary>
    /// Forwards to CeLib.GetLastRefreshDate for the given table.
    /// </summary>
    public DateTime CeGetLastRefreshDate(string VTableName)
    {

        return CeLib.GetLastRefreshDate(VTableName);

    }

    /// <summary>
    /// Forwards every argument to CeLib.GetServerRecord and adds HareketZamanlari.Tumu as the last
    /// argument.
    /// </summary>
    public string GetServerRecord(string TableName, string[] KeyField, string[] ValueField, bool DeleteRecord, string ServerTableWhere, ArrayList VSqlParam)
    {
        return CeLib.GetServerRecord(TableName, KeyField, ValueField, DeleteRecord, ServerTableWhere, VSqlParam,HareketZamanlari.Tumu);
    }
    /// <summary>
    /// SendDosya and SendDosyaRunProcedure both call SendDosyaWithParam and differ only in the
    /// final flag: false here and true in the method below.
    /// </summary>
    public bool SendDosya(string VTableName, string Keyfield)
    {
        return SendDosyaWithParam(VTableName, Keyfield, false);
    }

    public bool SendDosyaRunProcedure(string VTableName, string Keyfield)
    {
        return SendDosyaWithParam(VTableName, Keyfield, true);
    }



}
