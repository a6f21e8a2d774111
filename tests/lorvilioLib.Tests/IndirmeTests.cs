using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Xunit;

// The server's data onto the handheld, and the lookups that read the local copy (prices, barcodes, local checks)
[Collection("Sunucu")]
public class IndirmeTests
{
    static readonly string[] Veri =
    {
        "INSERT INTO UPSYSPARAM (UPSYSPARAMID, COMPANYID, CPERIODID, PARAMNAME, PARAMVALUE) VALUES (71, 1, 2, 'DOVIZKURU', '9501')",
        "INSERT INTO UPSYSPARAM (UPSYSPARAMID, COMPANYID, CPERIODID, PARAMNAME, PARAMVALUE) VALUES (80, 1, 2, 'YESNO_NITELIKHAR', '20')",
        "INSERT INTO EMPLOYEE (COMPANYID, EMPLOYEEID, USERID, EMPLOYEENO, EMPLOYEENAME) VALUES (1, 3, 4, 'P3', 'Ayşe')",
        "INSERT INTO DEPOT (COMPANYID, DEPOTID, DEPOTNO, DEPOTNAME) VALUES (1, 1, 'D1', 'Merkez Depo')",
        "INSERT INTO STOCK (COMPANYID, STOCKID, STOCKNO, STOCKNAME, STATUS, MATRIX, SPECCODE9, VATSALES, EDITDATE) VALUES (1, 10, 'S10', 'Çay 1 kg', 2, 0, '', 8, '01.03.2024')",
        "INSERT INTO STOCK (COMPANYID, STOCKID, STOCKNO, STOCKNAME, STATUS, MATRIX, SPECCODE9, VATSALES) VALUES (1, 11, 'S11', 'Peynir', 2, 0, '', 1)",
        "INSERT INTO STOCK (COMPANYID, STOCKID, STOCKNO, STOCKNAME, STATUS, MATRIX) VALUES (1, 12, 'S12', 'Satıştan kalktı', 1, 0)",
        "INSERT INTO STOCKBARCODES (COMPANYID, STOCKID, ITEMNO, BARCODE, QUANTITY) VALUES (1, 10, 1, '8690000000017', 1)",
        "INSERT INTO STOCKBARCODES (COMPANYID, STOCKID, ITEMNO, BARCODE, QUANTITY) VALUES (1, 11, 1, '2700011', 1)",
        "INSERT INTO STOCKPRICE (COMPANYID, STOCKID, STOCKPRICETYPEID, GRADEID, PRICE) VALUES (1, 10, 1, 0, 45.5)",
        "INSERT INTO STOCKPRICELOG (COMPANYID, STOCKID, STOCKPRICETYPEID, ITEMNO, PRICE) VALUES (1, 501, 1, 1, 119.9), (1, 501, 1, 2, 125), (1, 501, 1, 3, 129.9), (1, 502, 1, 1, 70), (1, 502, 1, 2, 74.25)",
        "INSERT INTO ACT (COMPANYID, ACTID, ACTNO, ACTNAME, STATUS, DEBIT, CREDIT, REMTYPENAME) VALUES (1, 20, 'C20', 'Bakkal Ali', 2, 100, 40, 'Borçlu')",
        "INSERT INTO DOCUMENTTYPE (COMPANYID, DOCUMENTTYPEID, ROOT, DOCUMENTTYPE, RECEIPTNO) VALUES (1, 5, 101, 'Satış Faturası', 'A0001')",
        "INSERT INTO GLBCURRTRANS (CURRDATE, CURRCODE, CURRBUY, CURRSELL) VALUES ('01.03.2024', 'USD', 31.5, 32.0)",
        "INSERT INTO GLBCURRTRANS (CURRDATE, CURRCODE, CURRBUY, CURRSELL) VALUES ('05.03.2024', 'USD', 31.9, 32.4)",
        "INSERT INTO STOCKTRANS (COMPANYID, CPERIODID, STOCKID, DEPOTID, TRANSDATE, ITEMNO, QENTRY, QEXIT, PRICE, TOTAL) VALUES (1, 2, 10, 1, '01.01.2020', 1, 10, 3, 5, 50)",
        "INSERT INTO ACTTRANS (COMPANYID, CPERIODID, ACTID, TRANSDATE, ITEMNO, DEBIT, CREDIT) VALUES (1, 2, 20, '01.01.2020', 1, 100, 40)",
        "INSERT INTO SUBECARDS (COMPANYID, SUBEID, ROOT, CARDID) VALUES (1, 3, 1, 20)",
        "INSERT INTO AUTACCESS (COMPANYID, USERID, FORMID, BUTTONID) VALUES (1, 4, 105, 7)",
    };

    static lorvilioLib indirilen;
    readonly SunucuFixture sunucu;
    public IndirmeTests(SunucuFixture sunucu) { this.sunucu = sunucu; }

    static lorvilioLib.EntegrasyonParamInfo Secenekler()
    {
        lorvilioLib.EntegrasyonParamInfo p = new lorvilioLib.EntegrasyonParamInfo();
        p.VStokBakiye = p.VCariBakiye = p.VStokHareket = p.VCariHareket = p.VGenelTanimlar = true;
        p.hz = lorvilioLib.HareketZamanlari.BirAy;
        p.ShowProgress = true;
        p.prnt = new System.Windows.Forms.Form();
        return p;
    }

    lorvilioLib Indir(bool rda)
    {
        lorvilioLib lib = SunucuYardimci.Lib(sunucu, "INDIRME");
        if (lib.GetDataTable_("SELECT * FROM STOCK").Rows.Count == 0)
            foreach (string s in Veri) lib.RunCommand_(s, null);
        if (rda) lib.XmlDegerYaz("SYSTEM.XML", "ISS", "Checked");
        Assert.True(lib.CeConnectdb());
        Assert.True(lib.EntegrasyonGetServerInfo(Secenekler()), Yardimci.Log(lib));
        Assert.Equal("İşleminiz Yapılıyor|False|True", lib.FRMProgress.Text + "|" + lib.FRMProgress.Visible + "|" + (lib.FRMProgress.Parent is System.Windows.Forms.Form));
        return lib;
    }

    lorvilioLib Indirilen()
    {
        if (indirilen == null) indirilen = Indir(false);
        return indirilen;
    }

    static string Satir(DataTable dt, string kolonlar)
    {
        string s = "";
        foreach (DataRow r in dt.Rows)
            foreach (string k in kolonlar.Split(','))
                s += r[k] + "|";
        return s;
    }

    // The rows every way of downloading leaves in the local database.
    static void YerelKayitlar(lorvilioLib lib)
    {
        Assert.Equal("10|Çay 1 kg|8|11|Peynir|1|", Satir(lib.CeGetDataTable("SELECT * FROM STOCK ORDER BY STOCKID"), "STOCKID,STOCKNAME,VATSALES"));
        Assert.Equal("8690000000017|2700011|", Satir(lib.CeGetDataTable("SELECT * FROM STOCKBARCODES ORDER BY STOCKID"), "BARCODE"));
        Assert.Equal("C20|Bakkal Ali|B|", Satir(lib.CeGetDataTable("SELECT * FROM ACT"), "ACTNO,ACTNAME,REMTYPENAME"));
        Assert.Equal("DEVİR|10|3|", Satir(lib.CeGetDataTable("SELECT * FROM STOCKTRANS"), "DESCRIPTION,QENTRY,QEXIT"));
    }

    [Fact]
    public void EntegrasyonGetServerInfo_SunucuKayitlariniYereleAlir()
    {
        lorvilioLib lib = Indir(false);

        YerelKayitlar(lib);
        Assert.Equal("45.5|", Satir(lib.CeGetDataTable("SELECT * FROM STOCKPRICE"), "PRICE"));
        Assert.Equal("501|1|125|502|1|70|", Satir(lib.CeGetDataTable("SELECT * FROM STOCKPRICELOG ORDER BY STOCKID"), "STOCKID,STOCKPRICETYPEID,PRICE"));
        Assert.Equal("Ayşe|", Satir(lib.CeGetDataTable("SELECT * FROM EMPLOYEE"), "EMPLOYEENAME"));
        Assert.Equal("2|", Satir(lib.CeGetDataTable("SELECT * FROM COMPANY WHERE PARENTID = 1"), "COMPANYID"));
        Assert.Equal("A0001|", Satir(lib.CeGetDataTable("SELECT * FROM DOCUMENTTYPE"), "RECEIPTNO"));
        DataTable kur = lib.CeGetDataTable("SELECT * FROM GLBCURRTRANS");
        Assert.Single(kur.Rows);
        Assert.Equal(new DateTime(2024, 3, 5), kur.Rows[0]["CURRDATE"]);
        Assert.Equal("DEVİR|100|40|", Satir(lib.CeGetDataTable("SELECT * FROM ACTTRANS"), "DESCRIPTION,DEBIT,CREDIT"));

        lib.RunCommand_("UPDATE STOCK SET STOCKNAME = 'Çay 2 kg', EDITDATE = GETDATE() WHERE STOCKID = 10", null);
        Assert.True(lib.EntegrasyonGetServerInfo(Secenekler()));
        Assert.Equal("Çay 2 kg|Peynir|", Satir(lib.CeGetDataTable("SELECT * FROM STOCK ORDER BY STOCKID"), "STOCKNAME"));
        lib.RunCommand_("UPDATE STOCK SET STOCKNAME = 'Çay 1 kg' WHERE STOCKID = 10", null);
    }

    [Fact]
    public void EntegrasyonGetServerInfo_RdaIleAyniKayitlariAlir()
    {
        lorvilioLib lib = Indir(true);
        YerelKayitlar(lib);

        // a pull that the server refuses is reported as the table not taken
        Directory.CreateDirectory(lib.ProgramPath + "\\SQL\\");
        File.WriteAllText(lib.ProgramPath + "\\SQL\\ACT.SQL", " AND YOKALAN = 1");
        Assert.True(lib.EntegrasyonGetServerInfo(Secenekler()));
        Assert.Contains("GetServerRecord3 : Invalid column name 'YOKALAN'", Yardimci.Log(lib));
        Assert.DoesNotContain("Object reference", Yardimci.Log(lib));
    }

    [Fact]
    public void DovizKurlari_YereldenOkunur()
    {
        lorvilioLib lib = Indirilen();
        Assert.Equal(31.9, lib.DovizKur(new DateTime(2024, 3, 9), "USD"));
        Assert.Equal(1, lib.DovizKur(new DateTime(2024, 3, 3), "USD"));
        Assert.Equal(1, lib.DovizKur(new DateTime(2024, 3, 3), "GBP"));
        Assert.Equal(1, lib.GetCurrExc("TL"));

        ArrayList p = new ArrayList();
        lib.AddParams_(p, "CURRDATE", DateTime.Today);
        lib.RunCommand_("INSERT INTO GLBCURRTRANS (CURRDATE, CURRCODE, CURRBUY, CURRSELL) VALUES (@CURRDATE, 'EUR', 35.1, 35.6)", p);
        Assert.Equal(35.6, lib.GetCurrExc("EUR"));
        Assert.Single(lib.CeGetDataTable("SELECT * FROM GLBCURRTRANS WHERE CURRCODE = 'EUR'").Rows);
    }

    [Fact]
    public void GetStockData_BarkodStokNoVeTeraziBarkoduylaBulur()
    {
        lorvilioLib lib = Indirilen();
        lib.MikBarBas = "27,28";
        Assert.Equal("10|S10|", Satir(lib.GetStockData("8690000000017", ""), "STOCKID,STOCKNO"));
        Assert.Equal("11||", Satir(lib.GetStockData("S11", ""), "STOCKID,BARCODE"));
        Assert.Equal("11|2700011|", Satir(lib.GetStockData("2700011012505", ""), "STOCKID,BARCODE"));
        Assert.Empty(lib.GetStockData("S12", "").Rows);
        Assert.Empty(lib.GetStockData("270001", "").Rows);
        Assert.Equal("Çay 1 kg|8690000000017|", Satir(lib.GetStockForStockId("10", ""), "STOCKNAME,BARCODE"));
        Assert.Null(lib.GetStockForStockId("", ""));
    }

    [Fact]
    public void YerelAramalar_KayitYetkiVeSubeyiBulur()
    {
        lorvilioLib lib = Indirilen();
        lib.UserId = 4;
        Assert.Equal("Merkez Depo", lib.GetDepotName(1));
        Assert.True(lib.GetKayitVarmi("ACT", "ACTNO", "C20"));
        Assert.False(lib.GetKayitVarmi("ACT", "ACTNO", "C'99"));
        lib.SubeId = 3;
        Assert.Equal("AND A.ACTID IN (SELECT CARDID FROM SUBECARDS WHERE  COMPANYID = 1 AND SUBEID=3 AND ROOT=1)", lib.GetSubeVarmiSQLEkle(1, "ACTID", "A"));
        lib.SubeId = 4;
        Assert.Equal("", lib.GetSubeVarmiSQLEkle(1, "ACTID", "A"));
        Assert.False(lib.CeGetYetkisiVar(7, false));
        Assert.True(lib.CeGetYetkisiVar(8, false));
        Assert.False(lib.GetYetkisiVar(7, false));
        Assert.True(lib.GetServerParamValue("YESNO_NITELIKHAR"));
        Assert.False(lib.GetServerParamValue_("YESNO_NITELIKHAR"));
        Assert.Equal("[D1]", lib.SetPivotSqlIn("DEPOT", "DEPOTNO"));

        int adet = 0;
        string toplam = "";
        Assert.False(lib.AktarilmamisDataVarmi("INVOICE", ref adet, ref toplam));
        lib.CeRunCommand("INSERT INTO INVOICE (COMPANYID, RECEIPTID, TOTAL) VALUES (1, 1, 12.5)", null);
        Assert.True(lib.AktarilmamisDataVarmi("INVOICE", ref adet, ref toplam));
        Assert.Equal("1|12.5", adet + "|" + toplam);
        lib.CeRunCommand("UPDATE INVOICE SET COMPANYID = -1", null);
        Assert.False(lib.AktarilmamisDataVarmi("INVOICE", ref adet, ref toplam));
        lib.CeRunCommand("DELETE INVOICE", null);

        lib.dtShift = new DataTable();
        lib.dtShift.Columns.Add("SHIFT");
        lib.dtShift.Columns.Add("STARTTIME");
        lib.dtShift.Columns.Add("FINISHTIME");
        lib.dtShift.Rows.Add("Gece", DateTime.Now.AddHours(-30).ToString(), DateTime.Now.AddHours(-20).ToString());
        lib.dtShift.Rows.Add("Gündüz", DateTime.Now.AddHours(-1).ToString(), DateTime.Now.AddHours(1).ToString());
        Assert.Equal("Gündüz", lib.GetSimdikiVardiya());

        DataTable lotlar = new DataTable();
        lotlar.Columns.Add("STOCKID");
        lotlar.Rows.Add("10");
        lotlar.Rows.Add("11");
        lotlar.Rows.Add("10");
        lib.StokLotlariSilinsin(lotlar, 10);
        Assert.Equal("11|", Satir(lotlar, "STOCKID"));

        ComboBox cb = new ComboBox();
        new Form().Controls.Add(cb);
        lib.CeComboDoldur(cb, "SELECT DEPOTID, DEPOTNAME FROM DEPOT", "DEPOTNAME", "DEPOTID");
        Assert.Equal("Merkez Depo", cb.GetItemText(cb.Items[0]));
    }
}
