/*
 * Exercises the local database layer against a real file on disk: connecting creates it, and
 * CeAddParams lists feed inserts, updates and parameterised queries. Transactions, error handling
 * and the accepted SQL dialect are checked on a STOCK table. StokTablolu gives each test a
 * connected library with that table. Ekle adds one fully populated row and returns the status
 * string, "ok;" followed by the affected row count. Values read back are compared by type as well
 * as value, so they also check how floats, dates and bits round-trip.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using Xunit;

// The local handheld database (SQL Server Compact stand-in)
public class YerelVeritabaniTests
{
    static lorvilioLib StokTablolu()
    {
        lorvilioLib lib = Yardimci.YerelLib();
        lib.CeRunCommand("CREATE TABLE STOCK (COMPANYID INT, STOCKID INT, STOCKNAME NVARCHAR(50), PRICE FLOAT, EDITDATE DATETIME, MATRIX BIT)", null);
        return lib;
    }

    /// <summary>
    /// Supplies one value each of int, string, double, DateTime and bool, so reading the row back
    /// checks every type's round trip.
    /// </summary>
    static string Ekle(lorvilioLib lib, int id, string ad)
    {
        ArrayList p = new ArrayList();
        lib.CeAddParams(p, "COMPANYID", 1);
        lib.CeAddParams(p, "STOCKID", id);
        lib.CeAddParams(p, "STOCKNAME", ad);
        lib.CeAddParams(p, "PRICE", 12.5);
        lib.CeAddParams(p, "EDITDATE", new DateTime(2024, 5, 6, 7, 8, 9));
        lib.CeAddParams(p, "MATRIX", true);
        return lib.CeInsertTable("STOCK", p);
    }

    [Fact]
    public void CeConnectdb_VeritabaniniKurarVeKayitlariTutar()
    {
        lorvilioLib lib = Yardimci.YeniLib();
        Assert.True(lib.CeConnectdb());
        // The database file goes under ProgramPath as data\LorvilioCe.sdf, with a backslash
        // separator.
        Assert.True(File.Exists(lib.ProgramPath + "data\\LorvilioCe.sdf"));
        lib.CeRunCommand("CREATE TABLE STOCK (COMPANYID INT, STOCKID INT, STOCKNAME NVARCHAR(50), PRICE FLOAT, EDITDATE DATETIME, MATRIX BIT)", null);

        Assert.Equal("ok;1", Ekle(lib, 1, "Çay"));
        ArrayList u = new ArrayList();
        lib.CeAddParams(u, "STOCKNAME", "Kahve");
        Assert.Equal("ok;1", lib.CeUpdateTable("STOCK", u, "STOCKID = 1"));

        // The filter uses 'kahve' in lower case yet must match 'Kahve', so string comparison is
        // expected to ignore case.
        DataTable dt = lib.CeGetDataTable("SELECT * FROM STOCK WHERE STOCKNAME = 'kahve'");
        Assert.Single(dt.Rows);
        Assert.Equal("Kahve", dt.Rows[0]["STOCKNAME"]);
        Assert.Equal(12.5, dt.Rows[0]["PRICE"]);
        Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), dt.Rows[0]["EDITDATE"]);
        Assert.Equal(true, dt.Rows[0]["MATRIX"]);

        ArrayList k = new ArrayList();
        lib.CeAddParams(k, "STOCKID", 1);
        // The placeholder is @ plus the name given to CeAddParams.
        Assert.Single(lib.CeGetDataTableForParams("SELECT STOCKID FROM STOCK WHERE STOCKID = @STOCKID", k).Rows);

        Assert.True(lib.CeTabloVarmi("STOCK"));
        Assert.False(lib.CeTabloVarmi("ACT"));
        Assert.True(lib.CeAlanVarmi("STOCK", "PRICE"));
        Assert.False(lib.CeAlanVarmi("STOCK", "BARCODE"));

        // Closing and reconnecting shows the row was stored in the file and not held only by the
        // open connection.
        lib.CeClosedb();
        Assert.True(lib.CeConnectdb());
        Assert.Single(lib.CeGetDataTable("SELECT * FROM STOCK").Rows);
    }

    [Fact]
    public void CeTransaction_GeriAlinincaKayitKalmaz()
    {
        lorvilioLib lib = StokTablolu();

        lib.CeBeginTransaction();
        Ekle(lib, 1, "A");
        // The rolled-back row 1 is gone and a second transaction then commits normally, so a
        // rollback leaves the connection usable.
        lib.CeRollBackTransaction();
        Assert.Empty(lib.CeGetDataTable("SELECT * FROM STOCK").Rows);

        lib.CeBeginTransaction();
        Ekle(lib, 2, "B");
        lib.CeCommitTransaction();
        Assert.Single(lib.CeGetDataTable("SELECT * FROM STOCK").Rows);
    }

    [Fact]
    public void HataliSorgu_NullDonerVeLogaYazar()
    {
        lorvilioLib lib = StokTablolu();

        // Failures surface differently by call. CeGetDataTable returns null and logs the
        // provider's message. CeRunCommand throws a plain Exception and logs its own name together
        // with the SQL text.
        Assert.Null(lib.CeGetDataTable("SELECT BARCODE FROM STOCK"));
        Assert.Contains("The column name is not valid", Yardimci.Log(lib));

        Assert.Throws<Exception>(() => lib.CeRunCommand("INSERT INTO YOKTABLO (A) VALUES (1)", null));
        Assert.Contains("CeRunCommandSql", Yardimci.Log(lib));
        Assert.Contains("YOKTABLO", Yardimci.Log(lib));
    }

    [Fact]
    public void CeLehcesi_SqlCeYazimiAnlasilir()
    {
        lorvilioLib lib = StokTablolu();
        Ekle(lib, 1, "A");
        Ekle(lib, 2, "B");
        Ekle(lib, 3, "C");

        // DELETE without FROM is accepted and reports one row.
        Assert.Equal("ok;1", lib.CeRunCommand("DELETE STOCK WHERE STOCKID = 2", null));
        DataTable top = lib.CeGetDataTable("SELECT TOP (1) STOCKID FROM STOCK ORDER BY STOCKID DESC");
        Assert.Single(top.Rows);
        Assert.Equal(3L, Convert.ToInt64(top.Rows[0]["STOCKID"]));
        // Row 1 passes every part: LEN('A') is 1, the dd.MM.yyyy literal 01.01.2024 is read as a
        // date, GETDATE() - 1 subtracts a day, and EDITDATE 2024-05-06 lies between them. Row 3 is
        // excluded only by STOCKID.
        Assert.Single(lib.CeGetDataTable("SELECT STOCKID FROM STOCK WHERE LEN(STOCKNAME) = 1 AND EDITDATE BETWEEN '01.01.2024' AND GETDATE() - 1 AND STOCKID = 1").Rows);

        lib.CeRunCommand("CREATE TABLE SAYAC (ID INT IDENTITY (1,1), AD NVARCHAR(10))", null);
        lib.CeRunCommand("INSERT INTO SAYAC (AD) VALUES ('X')", null);
        lib.CeRunCommand("INSERT INTO SAYAC (AD) VALUES ('Y')", null);
        // IDENTITY (1,1) numbers X as 1 and Y as 2, so the maximum is 2.
        Assert.Equal("2", lib.CeGetDataTable("SELECT MAX(ID) ID FROM SAYAC").Rows[0]["ID"].ToString());

        lib.CeRunCommand("CREATE UNIQUE INDEX UQ_STOCK ON STOCK (STOCKID)", null);
        // Once STOCKID is unique, inserting id 1 again throws, and the message names the unique
        // index.
        Exception ex = Assert.Throws<Exception>(() => Ekle(lib, 1, "D"));
        Assert.Contains("unique index", ex.Message);

        // INFORMATION_SCHEMA reports the type as 'NVARCHAR' with its length 50. Altering that
        // length affects no rows and returns ok;0.
        DataTable kolon = lib.CeGetDataTable("select COLUMN_NAME, CHARACTER_MAXIMUM_LENGTH from INFORMATION_SCHEMA.columns WHERE TABLE_NAME = 'STOCK' AND DATA_TYPE = 'NVARCHAR'");
        Assert.Equal("STOCKNAME", kolon.Rows[0]["COLUMN_NAME"]);
        Assert.Equal("50", kolon.Rows[0]["CHARACTER_MAXIMUM_LENGTH"].ToString());
        Assert.Equal("ok;0", lib.CeRunCommand("ALTER TABLE STOCK ALTER COLUMN STOCKNAME NVARCHAR(80)", null));
    }

    [Fact]
    public void InsertTableAllRecord_TabloyaHepsiniYazar()
    {
        lorvilioLib lib = StokTablolu();
        // WHERE 0 = 1 returns no rows but all of STOCK's columns, giving an empty source with the
        // same schema. Rows are added in that column order, so row 3 has PRICE 3 × 1.5 = 4.5.
        DataTable kaynak = lib.CeGetDataTable("SELECT * FROM STOCK WHERE 0 = 1");
        for (int i = 1; i <= 3; i++)
            kaynak.Rows.Add(1, i, "S" + i, i * 1.5, DateTime.Today, false);

        lib.InsertTableAllRecord("STOCK", kaynak);

        DataTable dt = lib.CeGetDataTable("SELECT * FROM STOCK ORDER BY STOCKID");
        Assert.Equal(3, dt.Rows.Count);
        Assert.Equal(4.5, dt.Rows[2]["PRICE"]);
    }

    [Fact]
    public void SQLSDFREPAIR_SaglamVeritabaniniKorur()
    {
        lorvilioLib lib = StokTablolu();
        Ekle(lib, 1, "A");
        // The repair runs on the closed file, and the row must still be readable after
        // reconnecting.
        lib.CeClosedb();

        lib.SQLSDFREPAIR();

        Assert.True(lib.CeConnectdb());
        Assert.Single(lib.CeGetDataTable("SELECT * FROM STOCK").Rows);
    }
}
