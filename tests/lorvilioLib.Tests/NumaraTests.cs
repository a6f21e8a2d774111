/*
 * Checks document numbering against the local database from Yardimci.YerelLib: each test builds
 * its tables with Kur, seeds rows, then compares the numbers it gets back with expected strings.
 * GetNextNo needs no database, so its test uses a bare lorvilioLib.
 */
using Xunit;

// Document numbers on the handheld
public class NumaraTests
{
    static lorvilioLib Kur()
    {
        lorvilioLib lib = Yardimci.YerelLib();
        // Period 2 matches the CPERIODID of the UPSYSPARAM rows that the tests insert.
        lib.Cperiodid = 2;
        lib.CeRunCommand("CREATE TABLE DOCUMENTTYPE (COMPANYID INT, DOCUMENTTYPEID INT, ROOT INT, RECEIPTNO NVARCHAR(20))", null);
        lib.CeRunCommand("CREATE TABLE UPSYSPARAM (COMPANYID INT, CPERIODID INT, PARAMNAME NVARCHAR(50), PARAMVALUE NVARCHAR(50))", null);
        lib.CeRunCommand("CREATE TABLE INVOICE (COMPANYID INT, RECEIPTID INT, RECEIPTNO NVARCHAR(20))", null);
        return lib;
    }

    [Fact]
    public void CeGetLastEvrakFisNo_BelgeTipiNumarasiniArtirir()
    {
        lorvilioLib lib = Kur();
        lib.CeRunCommand("INSERT INTO DOCUMENTTYPE VALUES (1, 5, 101, 'A0009')", null);
        // Document type 6 has an empty number, so the expected T100 comes from the UPSYSPARAM row
        // RECEIPTNO_406, which is named after its ROOT 406.
        lib.CeRunCommand("INSERT INTO DOCUMENTTYPE VALUES (1, 6, 406, '')", null);
        lib.CeRunCommand("INSERT INTO UPSYSPARAM VALUES (1, 2, 'RECEIPTNO_406', 'T099')", null);

        Assert.Equal("A0010", lib.CeGetLastEvrakFisNo(5));
        Assert.Equal("A0011", lib.CeGetLastEvrakFisNo(5));
        Assert.Equal("T100", lib.CeGetLastEvrakFisNo(6));
        // The second call returned A0011 and the table now holds A0011, so each call stores the
        // number it hands out.
        Assert.Equal("A0011", lib.CeGetDataTable("SELECT RECEIPTNO FROM DOCUMENTTYPE WHERE DOCUMENTTYPEID = 5").Rows[0][0]);
    }

    [Fact]
    public void CeGetTableMaxValue_EnBuyuguBirArtirir()
    {
        lorvilioLib lib = Kur();
        // An empty table yields 1, a table whose largest value is 41 yields 42, and a missing
        // table yields -1.
        Assert.Equal(1, lib.CeGetTableMaxValue("INVOICE", "RECEIPTID"));
        lib.CeRunCommand("INSERT INTO INVOICE VALUES (1, 41, 'X')", null);
        Assert.Equal(42, lib.CeGetTableMaxValue("INVOICE", "RECEIPTID"));
        Assert.Equal(-1, lib.CeGetTableMaxValue("YOKTABLO", "ID"));
    }

    [Fact]
    public void GetTableMaxNo_EnUzunNumaradanSonrakiniVerir()
    {
        lorvilioLib lib = Kur();
        Assert.Equal("00000001", lib.GetTableMaxNo("INVOICE", "RECEIPTNO", ""));
        lib.CeRunCommand("INSERT INTO INVOICE VALUES (1, 1, 'F99')", null);
        lib.CeRunCommand("INSERT INTO INVOICE VALUES (1, 2, 'F100')", null);
        lib.CeRunCommand("INSERT INTO INVOICE VALUES (2, 3, 'F0500')", null);

        Assert.Equal("F0501", lib.GetTableMaxNo("INVOICE", "RECEIPTNO", ""));
        // With the filter only F99 and F100 count. F100 wins although F99 sorts higher as text, so
        // the longest number is taken, and F101 keeps its width.
        Assert.Equal("F101", lib.GetTableMaxNo("INVOICE", "RECEIPTNO", "COMPANYID = 1"));

        lib.CeRunCommand("CREATE TABLE SHIPMENT (DOCUMENTNO NVARCHAR(20))", null);
        lib.CeRunCommand("INSERT INTO SHIPMENT VALUES ('D-0009')", null);
        Assert.Equal("D-0010", lib.GetTableMaxNo("SHIPMENT", "DOCUMENTNO", ""));
    }

    [Fact]
    public void GetNextNo_SondakiSayiyiArtirir()
    {
        lorvilioLib lib = new lorvilioLib();
        Assert.Equal("A0010", lib.GetNextNo("A0009"));
        Assert.Equal("X100", lib.GetNextNo("X99"));
        // A value with no trailing digits comes back unchanged, and X99 widens to X100 instead of
        // wrapping.
        Assert.Equal("ABC", lib.GetNextNo("ABC"));
        Assert.Equal("1", lib.GetNextNo("0"));
    }
}
