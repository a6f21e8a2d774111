using System;
using System.Data;
using Xunit;

// Prices, costs and stock balances on the server; mixed boxes priced by FIFO cost
[Collection("Sunucu")]
public class FiyatTests
{
    static readonly string[] Hareketler =
    {
        "INSERT INTO STOCKLOTS (COMPANYID, STOCKLOTSID, STOCKID, LOTNO, DESCRIPTION) VALUES (1, 5, 10, 'L5', 'Parti 5')",
        "INSERT INTO STOCKTRANS (COMPANYID, CPERIODID, STOCKID, DEPOTID, TRANSDATE, ITEMNO, ROOT, QENTRY, QEXIT, PRICE, INSERTDATE, GRADEID, STOCKLOTSID, QUANTITY2, QUANTITY3) VALUES (1, 2, 10, 1, '01.03.2024', 1, 201, 10, 0, 5, '01.03.2024', 0, 5, 20, 1)",
        "INSERT INTO STOCKTRANS (COMPANYID, CPERIODID, STOCKID, DEPOTID, TRANSDATE, ITEMNO, ROOT, QENTRY, QEXIT, PRICE, INSERTDATE, GRADEID, STOCKLOTSID, QUANTITY2, QUANTITY3) VALUES (1, 2, 10, 1, '02.03.2024', 1, 201, 10, 0, 7, '02.03.2024', 0, 0, 0, 0)",
        "INSERT INTO STOCKTRANS (COMPANYID, CPERIODID, STOCKID, DEPOTID, TRANSDATE, ITEMNO, ROOT, QENTRY, QEXIT, PRICE, INSERTDATE, GRADEID, STOCKLOTSID, QUANTITY2, QUANTITY3) VALUES (1, 2, 10, 1, '05.03.2024', 1, 101, 0, 15, 9, '05.03.2024', 0, 5, 4, 0)",
    };

    readonly SunucuFixture sunucu;
    public FiyatTests(SunucuFixture sunucu) { this.sunucu = sunucu; }

    lorvilioLib Kur(string veritabani, string[] veri)
    {
        lorvilioLib lib = SunucuYardimci.Lib(sunucu, veritabani);
        foreach (string s in veri) lib.RunCommand_(s, null);
        return lib;
    }

    static string Fiyat(lorvilioLib lib, int act, int root, int belgeTipi)
    {
        string i1 = "", i2 = "", i3 = "", i4 = "", i5 = "", i6 = "";
        double fiyat = lib.GetFiyat(act, 10, root, belgeTipi, ref i1, ref i2, ref i3, ref i4, ref i5, ref i6);
        return fiyat + "|" + i1 + "|" + i2 + "|" + i3;
    }

    [Fact]
    public void GetFiyat_HerKaynaktanFiyatVeIskontoVerir()
    {
        lorvilioLib lib = Kur("FIYAT", new[]
        {
            "INSERT INTO STOCK (COMPANYID, STOCKID, STOCKNO, GROUPCODE) VALUES (1, 10, 'S10', 'G1')",
            "INSERT INTO STOCKPRICE (COMPANYID, STOCKID, STOCKPRICETYPEID, GRADEID, PRICE) VALUES (1, 10, 1, 0, 11)",
            "INSERT INTO STOCKPRICE (COMPANYID, STOCKID, STOCKPRICETYPEID, GRADEID, PRICE) VALUES (1, 10, 2, 0, 12)",
            "INSERT INTO STOCKPRICE (COMPANYID, STOCKID, STOCKPRICETYPEID, GRADEID, PRICE) VALUES (1, 10, 3, 0, 13)",
            "INSERT INTO ACT (COMPANYID, ACTID, GROUPCODE, INVOICEITEMDISCRATE1, INVOICEITEMDISCRATE2, INVOICEITEMDISCRATE3, STOCKPRICETYPEID, PSTOCKPRICETYPEID) VALUES (1, 20, '', 0, 0, 0, 1, 2)",
            "INSERT INTO ACT (COMPANYID, ACTID, GROUPCODE, INVOICEITEMDISCRATE1, INVOICEITEMDISCRATE2, INVOICEITEMDISCRATE3, STOCKPRICETYPEID) VALUES (1, 21, 'A1', 9, 3, 0, 0)",
            "INSERT INTO ACT (COMPANYID, ACTID, GROUPCODE, INVOICEITEMDISCRATE1, INVOICEITEMDISCRATE2, INVOICEITEMDISCRATE3, STOCKPRICETYPEID) VALUES (1, 22, '', 0, 0, 0, 0)",
            "INSERT INTO ACT (COMPANYID, ACTID, GROUPCODE, INVOICEITEMDISCRATE1, INVOICEITEMDISCRATE2, INVOICEITEMDISCRATE3, STOCKPRICETYPEID) VALUES (1, 23, '', 0, 0, 0, 0)",
            "INSERT INTO GROUPCODEDISCOUNT (COMPANYID, ACTGROUPCODE, STOCKGROUPCODE, DISCOUNT1, DISCOUNT2, DISCOUNT3) VALUES (1, 'A1', 'G1', 5, 0, 0)",
            "INSERT INTO DOCUMENTTYPE (COMPANYID, DOCUMENTTYPEID, ROOT, STOCKPRICETYPE) VALUES (1, 5, 101, 3)",
            "INSERT INTO ACTSTOCKCONT (COMPANYID, ACTID, STOCKID, GRADEID, CONTSTARTDATE, CONTFINISHDATE, PRICE, CURRCODE, STOCKPRICETYPEID, DISCOUNT1) VALUES (1, 22, 10, 0, '01.01.2020', '01.01.2099', 2, 'USD', 0, 7)",
            "INSERT INTO ACTSTOCKCONT (COMPANYID, ACTID, STOCKID, GRADEID, CONTSTARTDATE, CONTFINISHDATE, PRICE, CURRCODE, STOCKPRICETYPEID, DISCOUNT1) VALUES (1, 23, 10, 0, '01.01.2020', '01.01.2021', 99, 'TL', 0, 1)",
            "INSERT INTO ACTSTOCKCONTGP (COMPANYID, ACTID, STOCKGROUP, STOCKPRICETYPEID, PRICE, DISCOUNT1) VALUES (1, 23, 'G1', 1, 0, 8)",
            "INSERT INTO DELIVERY (COMPANYID, CPERIODID, RECEIPTID, TRANSTYPE) VALUES (1, 2, 1, 102)",
            "INSERT INTO DELIVERY (COMPANYID, CPERIODID, RECEIPTID, TRANSTYPE) VALUES (1, 2, 2, 102)",
            "INSERT INTO DELIVERYITEM (COMPANYID, CPERIODID, RECEIPTID, STOCKID, PRICE, DISCOUNT1) VALUES (1, 2, 1, 10, 14, 1)",
            "INSERT INTO DELIVERYITEM (COMPANYID, CPERIODID, RECEIPTID, STOCKID, PRICE, DISCOUNT1) VALUES (1, 2, 2, 10, 15, 2)",
        });
        Assert.True(lib.CeConnectdb());
        lib.CeRunCommand("CREATE TABLE UPSYSPARAM (COMPANYID INT, CPERIODID INT, UPSYSPARAMID INT, PARAMVALUE NVARCHAR(20))", null);
        lib.CeRunCommand("CREATE TABLE GLBCURRTRANS (CURRDATE DATETIME, CURRCODE NVARCHAR(10), CURRSELL FLOAT)", null);
        lib.CeRunCommand("INSERT INTO GLBCURRTRANS VALUES ('01.01.2024', 'USD', 30)", null);
        lib.CeRunCommand("CREATE TABLE STOCK (COMPANYID INT, STOCKID INT, STOCKPRICETYPEID INT, PSTOCKPRICETYPEID INT)", null);
        lib.CeRunCommand("INSERT INTO STOCK VALUES (1, 10, 2, 0)", null);

        Assert.Equal("15|2||", Fiyat(lib, 20, 102, 0));
        lib.FiyatTipiKullan = true;
        Assert.Equal("11|0|0|0", Fiyat(lib, 20, 101, 5));
        Assert.Equal("12|0|0|0", Fiyat(lib, 20, 201, 5));
        Assert.Equal("13|0|0|0", Fiyat(lib, 99, 101, 5));
        Assert.Equal("12|5|3|0", Fiyat(lib, 21, 101, 5));
        Assert.Equal("60|7||", Fiyat(lib, 22, 101, 5));
        Assert.Equal("11|8||", Fiyat(lib, 23, 101, 5));
    }

    [Fact]
    public void MaliyetVeBakiyeler_HareketlerdenHesaplanir()
    {
        lorvilioLib lib = Kur("MALIYET", Hareketler);
        lib.RunCommand_("INSERT INTO DEPOT (COMPANYID, DEPOTID, DEPOTNO, DEPOTNAME) VALUES (1, 1, 'D1', 'Merkez')", null);

        Assert.Equal(7, lib.GetStokSonAlis(10, 1));
        Assert.Equal(0, lib.GetStokSonAlis(10, 2));
        Assert.Equal(85.0 / 15, lib.GetStokFifoPrice(10, 0, 0, new DateTime(2024, 3, 10), DateTime.Now), 6);
        Assert.Equal(0, lib.GetStokFifoPrice(10, 0, 0, new DateTime(2024, 3, 4), DateTime.Now));

        Assert.Equal(5, lib.GetStockBakiye(10, 1));
        Assert.Equal(-1, lib.GetStockBakiye(11, 1));
        Assert.Equal(-5, lib.GetStokLotBakiye(10, 1, 5));
        Assert.Equal(-1, lib.GetStokLotBakiye(10, 1, 6));
        double ikinci = 0, ucuncu = 0;
        Assert.Equal(-5, lib.GetStokLotBakiyeNitelik(10, 0, 1, 5, ref ikinci, ref ucuncu));
        Assert.Equal("16|1", ikinci + "|" + ucuncu);
    }

    [Fact]
    public void KarmaKoliEntegrasyon_BilesenleriFifoMaliyetiyleCikar()
    {
        lorvilioLib lib = Kur("KARMAKOLI", Hareketler);
        foreach (string s in new[]
        {
            "INSERT INTO UPSYSPARAM (COMPANYID, CPERIODID, PARAMNAME, PARAMVALUE) VALUES (1, 2, 'YESNO_SATISTAOTOURETIM', '20')",
            "INSERT INTO STOCK (COMPANYID, STOCKID, STOCKNAME) VALUES (1, 10, 'Çay')",
            "INSERT INTO STOCKMIXEDPACKAGE (COMPANYID, STOCKID, STOCKIDOTHER, QUANTITY) VALUES (1, 30, 10, 2)",
            "INSERT INTO INVOICE (COMPANYID, CPERIODID, RECEIPTID, TRANSTYPE, ACTID, TRANSDATE, RECEIPTNO) VALUES (1, 2, 9, 101, 20, '10.03.2024', 'F9')",
            "INSERT INTO INVOICEITEM (COMPANYID, CPERIODID, RECEIPTID, ITEMNO, STOCKID, STOCKNAME, QUANTITY, TOTAL, DEPOTID) VALUES (1, 2, 9, 1, 30, 'Çay kolisi', 3, 90, 1)",
        }) lib.RunCommand_(s, null);
        lib.ImalatMaliyetTipi = (int)lorvilioLib.KartTipi.FifoMaliyet;

        lib.KarmaKoliEntegrasyon(101, 9);

        DataTable dt = lib.GetDataTable_("SELECT STOCKID, TRANSTYPE, QENTRY, QEXIT, PRICE, TOTAL, CURRPRICE, CURRTOTAL, DESCRIPTION FROM STOCKTRANS WHERE ROOT = 101 AND ROOTID = 9 ORDER BY TRANSTYPE");
        Assert.Equal(2, dt.Rows.Count);
        Assert.Equal("10|3540|0|6|Çay", dt.Rows[0]["STOCKID"] + "|" + dt.Rows[0]["TRANSTYPE"] + "|" + dt.Rows[0]["QENTRY"] + "|" + dt.Rows[0]["QEXIT"] + "|" + dt.Rows[0]["DESCRIPTION"]);
        Assert.Equal(85.0 / 15, (double)dt.Rows[0]["PRICE"], 6);
        Assert.Equal("30|3546|3|0|Çay kolisi", dt.Rows[1]["STOCKID"] + "|" + dt.Rows[1]["TRANSTYPE"] + "|" + dt.Rows[1]["QENTRY"] + "|" + dt.Rows[1]["QEXIT"] + "|" + dt.Rows[1]["DESCRIPTION"]);
        Assert.Equal(85.0 / 15 * 6, (double)dt.Rows[1]["TOTAL"], 6);
        Assert.Equal(85.0 / 15 * 2, (double)dt.Rows[1]["CURRPRICE"], 6);
        Assert.Equal(85.0 / 15 * 6, (double)dt.Rows[1]["CURRTOTAL"], 6);
    }
}
