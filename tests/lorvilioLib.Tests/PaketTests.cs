/*
 * Exercises the package flow against the shared SQL server process. Kur seeds one order with two
 * lines into a per-test database, Paketle packs those lines, and Sevket ships a package inside a
 * transaction. The invoice test then turns shipped or unshipped packages into a delivery note or
 * an invoice. Assertions read tables back through Sorgu, so each expected string lists column
 * values joined by commas, with a bar after every row. Numbers such as P0010 or SV002 are one step
 * past the values seeded in DOCUMENTTYPE.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Xunit;

// Packages, their shipment (with the LOGO balance), delivery note and invoice
[Collection("Sunucu")]
public class PaketTests
{
    static readonly string[] Veri =
    {
        "INSERT INTO STOCK (COMPANYID, STOCKID, STOCKNO, STOCKNAME) VALUES (1, 10, 'S10', 'Çay')",
        "INSERT INTO STOCK (COMPANYID, STOCKID, STOCKNO, STOCKNAME) VALUES (1, 11, 'S11', 'Peynir')",
        "INSERT INTO DOCUMENTTYPE (COMPANYID, DOCUMENTTYPEID, ROOT, RECEIPTNO, DEFAULTDOCUMENTTYPE) VALUES (1, 8, 337, 'P0009', 0)",
        "INSERT INTO DOCUMENTTYPE (COMPANYID, DOCUMENTTYPEID, ROOT, RECEIPTNO, DEFAULTDOCUMENTTYPE) VALUES (1, 9, 338, 'SV001', 1)",
        "INSERT INTO DOCUMENTTYPE (COMPANYID, DOCUMENTTYPEID, ROOT, RECEIPTNO, DEFAULTDOCUMENTTYPE) VALUES (1, 10, 102, 'IR001', 1)",
        "INSERT INTO DOCUMENTTYPE (COMPANYID, DOCUMENTTYPEID, ROOT, RECEIPTNO, DEFAULTDOCUMENTTYPE) VALUES (1, 11, 101, 'FT001', 1)",
        "INSERT INTO ORDERS (COMPANYID, CPERIODID, RECEIPTID, TRANSTYPE, ACTID, STATUS, DUEDAY, DUEDATE) VALUES (1, 2, 70, 103, 20, 2, 30, '01.02.2027')",
        "INSERT INTO ORDERSITEM (COMPANYID, CPERIODID, RECEIPTID, ITEMNO, STOCKID, QUANTITY, CURRPRICE, VAT, VATINOUT, DISCOUNTTOTAL, STATUS) VALUES (1, 2, 70, 1, 10, 3, 10, 18, 0, 0, 2)",
        "INSERT INTO ORDERSITEM (COMPANYID, CPERIODID, RECEIPTID, ITEMNO, STOCKID, QUANTITY, CURRPRICE, VAT, VATINOUT, DISCOUNTTOTAL, STATUS) VALUES (1, 2, 70, 2, 11, 3, 20, 8, 0, 0, 2)",
    };

    readonly SunucuFixture sunucu;
    public PaketTests(SunucuFixture sunucu) { this.sunucu = sunucu; }

    lorvilioLib Kur(string veritabani)
    {
        // Each test passes its own database name, so seeded keys such as order 70 do not collide
        // between tests.
        lorvilioLib lib = SunucuYardimci.Lib(sunucu, veritabani);
        foreach (string s in Veri) lib.RunCommand_(s, null);
        return lib;
    }

    static DataTable Satirlar(params object[][] satirlar)
    {
        DataTable t = new DataTable();
        // The columns are untyped and filled by position, so every row array must follow this
        // order: account, stock, quantity, order, order line, lot, then PJOBENTRYID and
        // STOCKSERIESID.
        foreach (string c in "ACTID STOCKID QUANTITY SIPID ITEMNO STOCKLOTSID PJOBENTRYID STOCKSERIESID".Split(' ')) t.Columns.Add(c);
        foreach (object[] s in satirlar) t.Rows.Add(s);
        return t;
    }

    /// <summary>
    /// Returns one package row tied to order 70 and account 20; tests add more rows to ship several
    /// packages together.
    /// </summary>
    static DataTable Paketler(int paket)
    {
        DataTable t = new DataTable();
        t.Columns.Add("PPACKAGEID");
        t.Columns.Add("ORDERSID");
        t.Columns.Add("ACTID");
        t.Rows.Add(paket, 70, 20);
        return t;
    }

    /// <summary>
    /// Returned empty; the invoice and delivery-note calls receive it without any selected order
    /// lines.
    /// </summary>
    static DataTable SeciliSiparis()
    {
        DataTable t = new DataTable();
        t.Columns.Add("STOCKID");
        t.Columns.Add("CHECKCOL", typeof(bool));
        t.Columns.Add("RECEIPTID");
        t.Columns.Add("ITEMNO");
        return t;
    }

    static string Sorgu(lorvilioLib lib, string sql)
    {
        string s = "";
        // GetDataTable_ yields null for a failing query, so .Rows throws here and the test fails
        // instead of comparing a string.
        foreach (DataRow r in lib.GetDataTable_(sql).Rows) s += string.Join(",", r.ItemArray) + "|";
        return s;
    }

    static int Paketle(lorvilioLib lib, ref string no)
    {
        return lib.PaketOlustur(Satirlar(new object[] { 20, 10, 3, 70, 1, 0, 0, 0 }, new object[] { 20, 11, 2, 70, 2, 5, 0, 0 }), ref no, 338, 1, 2, 8, true);
    }

    static int Sevket(lorvilioLib lib, int paket)
    {
        lib.BeginTransaction();
        int sevk = lib.PaketSevkiyatOlustur(Paketler(paket), 1, "1", 20, 15076);
        // A result of 0 or less counts as failure and is rolled back, which the balance test
        // relies on to leave no delivery behind.
        if (sevk > 0) lib.CommitTransaction(); else lib.RollBackTransaction();
        return sevk;
    }

    [Fact]
    public void PaketOlustur_SiparisSatirlariniPaketlerVeStokHareketiYazar()
    {
        lorvilioLib lib = Kur("PAKET");
        string no = "";

        int paket = Paketle(lib, ref no);

        Assert.Equal("P0010", no);
        // Package 1 gets status 2 and the depots 1 and 2 that were passed in; P0010 is one past
        // P0009 of document type 8.
        Assert.Equal("1,P0010,2,1,2|", Sorgu(lib, "SELECT PPACKAGEID, PPACKAGENO, STATUS, DEPOTIDEXIT, DEPOTIDENTRY FROM PPACKAGE"));
        Assert.Equal("1,10,3,70,1,0,2|2,11,2,70,2,5,2|", Sorgu(lib, "SELECT ITEMNO, STOCKID, QUANTITY, ORDERSID, ORDERSITEMNO, STOCKLOTSID, STATUS FROM PPACKAGEITEM ORDER BY ITEMNO"));
        // Each stock gets an exit from depot 1 and an entry into depot 2 for the packed quantity,
        // both carrying the package number in DESCRIPTION.
        Assert.Equal("10,1,3539,0,3,paketleme no P0010|10,2,3539,3,0,paketleme no P0010|11,1,3539,0,2,paketleme no P0010|11,2,3539,2,0,paketleme no P0010|",
            Sorgu(lib, "SELECT STOCKID, DEPOTID, TRANSTYPE, QENTRY, QEXIT, DESCRIPTION FROM STOCKTRANS ORDER BY STOCKID, DEPOTID"));

        // QUANTITY2 and QUANTITY3 are added as zero columns so the row carries them alongside the
        // package line's own values.
        DataTable lot = lib.GetDataTable_("SELECT STOCKID, QUANTITY, 0 AS QUANTITY2, 0 AS QUANTITY3, STOCKLOTSID FROM PPACKAGEITEM WHERE ITEMNO = 2");
        Assert.True(lib.PaketStokLotsHareketOlusturur(lot.Rows[0], 338, paket, no, 2, 1, 2));
        Assert.Equal("5,338,1,2,2|", Sorgu(lib, "SELECT STOCKLOTSID, ROOT, ROOTID, ENTRYEXIT, QUANTITY FROM STOCKLOTSTRANS"));
    }

    [Fact]
    public void PaketSevkiyatOlustur_PaketiSevkederVeTekrarSevktenOnceEskisiniSiler()
    {
        lorvilioLib lib = Kur("SEVKIYAT");
        string no = "";
        int paket = Paketle(lib, ref no);

        Assert.Equal(1, Sevket(lib, paket));
        // Delivery 1 takes SV002 from document type 9 and stores the status argument 15076 and
        // exit depot 1.
        Assert.Equal("1,SV002,15076,1|", Sorgu(lib, "SELECT PDELIVERYID, PDELIVERYNO, DELIVERYSTATUS, DEPOTIDEXIT FROM PDELIVERY"));
        Assert.Equal("1,1|", Sorgu(lib, "SELECT PDELIVERYID, PPACKAGEID FROM PDELIVERYPACK"));
        // Besides the copied package lines, the expected values put order id 70 in GLBALERTID, the
        // order line number in EDITUSERID and the lot in INSERTUSERID.
        Assert.Equal("1,10,3,70,1,0|2,11,2,70,2,5|", Sorgu(lib, "SELECT ITEMNO, STOCKID, QUANTITY, GLBALERTID, EDITUSERID, INSERTUSERID FROM PDELIVERYITEM ORDER BY ITEMNO"));
        // Shipping moves the package from status 2 to 3.
        Assert.Equal("3|", Sorgu(lib, "SELECT STATUS FROM PPACKAGE"));
        // Stock 10 shows its shipped 3 for "1" and nothing for "2".
        Assert.Equal(3, lib.GetSevkiyatHazirMiktar("10", "1"));
        Assert.Equal(0, lib.GetSevkiyatHazirMiktar("10", "2"));

        // Shipping the same package again keeps delivery id 1 but draws a new number, SV003. The
        // item count stays 2, so the earlier lines are removed before being written again.
        Assert.Equal(1, Sevket(lib, paket));
        Assert.Equal("1,SV003|", Sorgu(lib, "SELECT PDELIVERYID, PDELIVERYNO FROM PDELIVERY"));
        Assert.Equal("1,2|", Sorgu(lib, "SELECT PDELIVERYID, COUNT(*) FROM PDELIVERYITEM GROUP BY PDELIVERYID"));

        // one delivery with two packages; the second reshipped alone leaves the first one's items in it
        int paket2 = lib.PaketOlustur(Satirlar(new object[] { 20, 11, 1, 70, 2, 0, 0, 0 }), ref no, 338, 1, 2, 8, true);
        DataTable ikisi = Paketler(paket);
        ikisi.Rows.Add(paket2, 70, 20);
        lib.BeginTransaction();
        // Both packages go into a single delivery, whose id is again 1.
        Assert.Equal(1, lib.PaketSevkiyatOlustur(ikisi, 1, "1", 20, 15076));
        lib.CommitTransaction();
        // Reshipping package 2 alone creates delivery 2 and moves its link there, while delivery 1
        // keeps package 1 and its two lines.
        Assert.Equal(2, Sevket(lib, paket2));
        Assert.Equal("1,1|2,2|", Sorgu(lib, "SELECT PDELIVERYID, PPACKAGEID FROM PDELIVERYPACK ORDER BY PDELIVERYID, PPACKAGEID"));
        Assert.Equal("1,10,3|1,11,2|2,11,1|", Sorgu(lib, "SELECT PDELIVERYID, STOCKID, QUANTITY FROM PDELIVERYITEM ORDER BY PDELIVERYID, STOCKID"));
    }

    [Fact]
    public void LogoBakiyesi_YeterliyseSevkederYetmezseGeriAlir()
    {
        lorvilioLib lib = Kur("LOGOSEVK");
        // Builds the external stock tables on the same server. STLINE links source index 1 to each
        // item, ITEMS maps item refs to the codes S10 and S11, and GNTOTST holds on-hand amounts
        // of 4 and 9 in warehouse 1.
        using (SqlConnection logo = new SqlConnection("Data Source=127.0.0.1," + sunucu.Port + ";Initial Catalog=LOGO;User Id=sa;Password=x"))
        {
            logo.Open();
            foreach (string s in new[] {
                "CREATE TABLE LG_001_01_STLINE (SOURCEINDEX INT, STOCKREF INT)", "CREATE TABLE LG_001_ITEMS (LOGICALREF INT, CODE NVARCHAR(25))",
                "CREATE TABLE LV_001_01_GNTOTST (STOCKREF INT, INVENNO INT, ONHAND FLOAT)",
                "INSERT INTO LG_001_01_STLINE VALUES (1, 501)", "INSERT INTO LG_001_ITEMS VALUES (501, 'S10')", "INSERT INTO LV_001_01_GNTOTST VALUES (501, 1, 4)",
                "INSERT INTO LG_001_01_STLINE VALUES (1, 502)", "INSERT INTO LG_001_ITEMS VALUES (502, 'S11')", "INSERT INTO LV_001_01_GNTOTST VALUES (502, 1, 9)" })
                new SqlCommand(s, logo).ExecuteNonQuery();
        }
        lib.LogoSQLServerName = "127.0.0.1," + sunucu.Port;
        lib.LogoSQLDatabase = "LOGO";
        lib.LogoSQLUser = "sa";
        lib.LogoSQLpass = "x";
        // Company 001 and period 01 match the names of the tables built above, LG_001_01_STLINE,
        // LG_001_ITEMS and LV_001_01_GNTOTST.
        lib.LogoSQLSirket = "001";
        lib.LogoSQLDonem = "01";

        double bakiye = 0;
        Assert.True(lib.GetLogoBakiye("S10", "1", ref bakiye));
        Assert.Equal(4, bakiye);
        // A warehouse without a row, or an unknown code, returns false.
        Assert.False(lib.GetLogoBakiye("S10", "2", ref bakiye));
        Assert.False(lib.GetLogoBakiye("S99", "1", ref bakiye));

        // Turns on the balance check for shipments. The 3 of S10 fit within the 4 on hand and the
        // 2 of S11 within 9, so the first shipment succeeds.
        lib.isLogoBakiye = "1";
        string no = "";
        Assert.Equal(1, Sevket(lib, Paketle(lib, ref no)));
        using (SqlConnection logo = new SqlConnection("Data Source=127.0.0.1," + sunucu.Port + ";Initial Catalog=LOGO;User Id=sa;Password=x"))
        {
            logo.Open();
            new SqlCommand("UPDATE LV_001_01_GNTOTST SET ONHAND = 2 WHERE STOCKREF = 501", logo).ExecuteNonQuery();
        }
        // With on-hand cut to 2, three units no longer fit. The shipment returns 0 and Sevket
        // rolls it back, so only delivery 1 exists and the second package stays at status 2.
        Assert.Equal(0, Sevket(lib, Paketle(lib, ref no)));
        Assert.Equal("1|", Sorgu(lib, "SELECT PDELIVERYID FROM PDELIVERY"));
        Assert.Equal("3|2|", Sorgu(lib, "SELECT STATUS FROM PPACKAGE ORDER BY PPACKAGEID"));
    }

    [Fact]
    public void PaketIrsaliyeVeFatura_SevkedilenPaketlerdenOlusur()
    {
        lorvilioLib lib = Kur("IRSALIYE");
        lib.RunCommand_("UPDATE ORDERSITEM SET DISCOUNTTOTAL = 3 WHERE ITEMNO = 1", null);
        string no = "";
        int sevk = Sevket(lib, Paketle(lib, ref no));

        int irsaliye = lib.PaketIrsaliyeOlustur(Paketler(1), sevk, 20, 0, 1, SeciliSiparis());

        Assert.Equal(1, irsaliye);
        Assert.Equal("IR002,102,20,70,8.06,75.06|", Sorgu(lib, "SELECT RECEIPTNO, TRANSTYPE, ACTID, PRODUCTSUM, VATSUM, TOTAL FROM DELIVERY"));
        Assert.Equal("1,10,3,30,3,27,9,4.86,70,1|2,11,2,40,0,40,20,3.2,70,2|", Sorgu(lib, "SELECT ITEMNO, STOCKID, QUANTITY, TOTAL, DISCOUNTTOTAL, NETTOTAL, NETPRICE, VATTOTAL, GLBALERTID, EDITUSERID FROM DELIVERYITEM ORDER BY ITEMNO"));
        Assert.Equal("1,3,3|2,2,2|", Sorgu(lib, "SELECT ITEMNO, STATUS, DQUANTITY FROM ORDERSITEM ORDER BY ITEMNO"));
        Assert.Equal("2|", Sorgu(lib, "SELECT STATUS FROM ORDERS"));
        Assert.Equal("1,1,102,3|2,2,102,2|", Sorgu(lib, "SELECT ITEMNO, TRANSITEMNO, ROOT, QUANTITY FROM PDELIVERYTRANS ORDER BY ITEMNO"));
        Assert.Equal("1,102,3|2,102,2|", Sorgu(lib, "SELECT ITEMNO, ROOT, QUANTITY FROM ORDERSTRANS ORDER BY ITEMNO"));
        Assert.Equal("10,3521,3,irsaliye no IR002|11,3521,2,irsaliye no IR002|", Sorgu(lib, "SELECT STOCKID, TRANSTYPE, QEXIT, DESCRIPTION FROM STOCKTRANS WHERE ROOT = 102 ORDER BY STOCKID"));
        Assert.Equal("5,2,2|", Sorgu(lib, "SELECT STOCKLOTSID, ENTRYEXIT, QUANTITY FROM STOCKLOTSTRANS WHERE ROOT = 102"));

        int paket2 = lib.PaketOlustur(Satirlar(new object[] { 20, 11, 1, 70, 2, 0, 0, 0 }), ref no, 338, 1, -1, 8, false);
        int fatura = lib.PaketFaturaOlustur(Paketler(paket2), 0, 1, "G1", 0, SeciliSiparis(), 20);

        Assert.Equal(1, fatura);
        // One unit at 20 with 8% VAT gives 1.6 and 21.6, and DUEDAY 30 is taken from order 70.
        Assert.Equal("FT002,101,20,20,1.6,21.6,30|", Sorgu(lib, "SELECT RECEIPTNO, TRANSTYPE, ACTID, PRODUCTSUM, VATSUM, TOTAL, DUEDAY FROM INVOICE"));
        Assert.Equal("11,1,20,1.6|", Sorgu(lib, "SELECT STOCKID, QUANTITY, TOTAL, VATTOTAL FROM INVOICEITEM"));
        Assert.Equal("3|3|", Sorgu(lib, "SELECT STATUS FROM ORDERSITEM WHERE ITEMNO = 2 UNION ALL SELECT STATUS FROM ORDERS"));

        // a package line whose order line is not in ORDERSITEM is invoiced without the order's price
        int paket3 = lib.PaketOlustur(Satirlar(new object[] { 20, 11, 1, 70, 9, 0, 0, 0 }), ref no, 338, 1, -1, 8, false);
        Assert.Equal(2, lib.PaketFaturaOlustur(Paketler(paket3), 0, 1, "G1", 0, SeciliSiparis(), 20));
        Assert.Equal("11,1,,9,70|", Sorgu(lib, "SELECT STOCKID, QUANTITY, PRICE, EDITUSERID, INSERTUSERID FROM INVOICEITEM WHERE RECEIPTID = 2"));

        // delivery trans numbers follow the delivery's own trans, whatever the order lines are
        int paket4 = lib.PaketOlustur(Satirlar(new object[] { 20, 11, 1, 70, 2, 0, 0, 0 }, new object[] { 20, 10, 1, 70, 1, 0, 0, 0 }), ref no, 338, 1, 2, 8, true);
        int sevk4 = Sevket(lib, paket4);
        Assert.Equal(2, lib.PaketIrsaliyeOlustur(Paketler(paket4), sevk4, 20, 0, 1, SeciliSiparis()));
        Assert.Equal("2,1|1,2|", Sorgu(lib, "SELECT ITEMNO, TRANSITEMNO FROM PDELIVERYTRANS WHERE RECEIPTID = " + sevk4 + " ORDER BY TRANSITEMNO"));
    }
}
