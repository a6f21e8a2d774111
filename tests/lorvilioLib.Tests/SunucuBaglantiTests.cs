/*
 * Tests the library against the shared SQL server process. It covers connecting and reading
 * period, currency and server time, and a failed connection. It also covers insert, update, query
 * and adapter round trips, value types, error handling, transactions and document numbers. Most
 * tests open a database of their own by name, while two share ERISIM.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using Xunit;

// Connection, data access and document numbers on the central server
[Collection("Sunucu")]
public class SunucuBaglantiTests
{
    readonly SunucuFixture sunucu;
    public SunucuBaglantiTests(SunucuFixture sunucu) { this.sunucu = sunucu; }

    [Fact]
    public void Connectdb_SunucuyaBaglanirVeDonemiAlir()
    {
        // The first call creates the schema and seed rows. The second connects to a database that
        // already has COMPANY, so the assertions cover a plain reconnect.
        SunucuYardimci.Lib(sunucu, "BAGLANTI");
        lorvilioLib lib = SunucuYardimci.Lib(sunucu, "BAGLANTI");

        Assert.True(lib.Online);
        Assert.True(lib.ServerConnect);
        // Period 2 and currency TL are read back after the seeding done in SunucuYardimci.Lib.
        Assert.Equal(2, lib.Cperiodid);
        Assert.Equal("TL", lib.SystemDoviz);
        Assert.True(lib.ServerBaglantisiVar());
        Assert.Equal("127.0.0.1", lib.GetServerIP(lib.ServerName));
        // A host name with an instance suffix still resolves to the loopback address.
        Assert.Equal("127.0.0.1", lib.GetServerIP("localhost\\SQLEXPRESS"));
        Assert.True(lib.Ping("127.0.0.1"));
        Assert.True(lib.TabloVarmi("COMPANY"));
        Assert.False(lib.TabloVarmi("YOKTABLO"));

        lib.SetServerSnFarki();
        Assert.True(lib.ServerZamanAldi);
        // Allows 60 seconds of drift between the server clock and the local UTC clock.
        Assert.True(Math.Abs((lib.ServerZaman - DateTime.UtcNow).TotalSeconds) < 60);
    }

    [Fact]
    public void Connectdb_SunucuYoksaFalseDonerVeLogaYazar()
    {
        lorvilioLib lib = Yardimci.YeniLib();
        // Takes a free port and releases it, so nothing listens there when Connectdb tries it.
        System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        int bosPort = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        lib.XmlDegerYaz("SYSTEM.XML", "SERVERNAME", "127.0.0.1," + bosPort);
        lib.XmlDegerYaz("SYSTEM.XML", "DATABASE", "BAGLANTI");
        lib.GetSystemIni();

        Assert.False(lib.Connectdb());
        Assert.False(lib.Online);
        // The failure is written to the library log, and Connectdb returns false rather than
        // throwing.
        Assert.Contains("Connection Hata", Yardimci.Log(lib));
        Assert.False(lib.ServerBaglantisiVar());
    }

    [Fact]
    public void SunucuVeriErisimi_EklerGuncellerOkur()
    {
        lorvilioLib lib = SunucuYardimci.Lib(sunucu, "ERISIM");
        // ERISIM is shared with the error test, so DEPOT is emptied to make the counts below start
        // from zero.
        lib.RunCommand_("DELETE DEPOT", null);
        ArrayList p = new ArrayList();
        lib.AddParams_(p, "COMPANYID", 1);
        lib.AddParams_(p, "DEPOTID", 7);
        lib.AddParams_(p, "DEPOTNO", "D07");
        lib.AddParams_(p, "DEPOTNAME", "Merkez Depo");
        lib.AddParams_(p, "EDITDATE", new DateTime(2024, 3, 4, 5, 6, 7));
        // "ok;1" reports success with one affected row.
        Assert.Equal("ok;1", lib.InsertTable_("DEPOT", p));
        ArrayList u = new ArrayList();
        lib.AddParams_(u, "DEPOTNAME", "Şube Depo");
        Assert.Equal("ok;1", lib.UpdateTable_("DEPOT", u, "DEPOTID = 7"));

        // The lower-case 'şube depo' must match 'Şube Depo', so comparisons on the server are
        // expected to ignore case, Turkish letters included.
        DataTable dt = lib.GetDataTable_("SELECT * FROM DEPOT WHERE DEPOTNAME = 'şube depo'");
        Assert.Single(dt.Rows);
        Assert.Equal(7, dt.Rows[0]["DEPOTID"]);
        Assert.Equal("Şube Depo", dt.Rows[0]["DEPOTNAME"]);
        Assert.Equal(new DateTime(2024, 3, 4, 5, 6, 7), dt.Rows[0]["EDITDATE"]);
        ArrayList k = new ArrayList();
        lib.AddParams_(k, "DEPOTNO", "D07");
        // The parameter named DEPOTNO binds to @DEPOTNO in the query.
        Assert.Single(lib.GetDataTableForParams_("SELECT DEPOTID FROM DEPOT WHERE DEPOTNO = @DEPOTNO", k).Rows);
        Assert.Equal(1, Convert.ToInt32(lib.GetScalarValue("SELECT COUNT(*) FROM DEPOT")));
        Assert.Equal("ok;1", lib.RunCommand_("UPDATE DEPOT SET DEPOTNO = 'D7' WHERE DEPOTID = 7", null));

        System.Data.SqlClient.SqlDataAdapter da = lib.CreateDataAdaptor(new System.Data.SqlClient.SqlDataAdapter(), "SELECT COMPANYID, DEPOTID, DEPOTNAME FROM DEPOT");
        DataTable yeni = new DataTable();
        da.Fill(yeni);
        yeni.Rows.Add(1, 8, "Yedek");
        // The adapter from CreateDataAdaptor writes the added row back, inserting one row and
        // raising the count to 2.
        Assert.Equal(1, da.Update(yeni));
        Assert.Equal(2, Convert.ToInt32(lib.GetScalarValue("SELECT COUNT(*) FROM DEPOT")));

        ComboBox cb = new ComboBox();
        new Form().Controls.Add(cb);
        lib.ComboDoldur_(cb, "SELECT DEPOTID, DEPOTNAME FROM DEPOT", "DEPOTNAME", "DEPOTID");
        Assert.Equal(2, cb.Items.Count);
        Assert.Equal("Şube Depo", cb.GetItemText(cb.Items[0]));
        TextBox kutu = new TextBox();
        lib.AutoCompleteText_(kutu, "SELECT DEPOTNAME FROM DEPOT ORDER BY DEPOTID", "DEPOTNAME");
        // The autocomplete source holds the names in DEPOTID order.
        Assert.Equal("Şube Depo|Yedek", kutu.AutoCompleteCustomSource[0] + "|" + kutu.AutoCompleteCustomSource[1]);
    }

    [Fact]
    public void SunucuVeriErisimi_DegerTurleriniKorur()
    {
        lorvilioLib lib = SunucuYardimci.Lib(sunucu, "TURLER");
        // One column per value type, to check that each value survives an insert and a read.
        lib.RunCommand_("CREATE TABLE TURLER (D DECIMAL(18,2), B BIT, R VARBINARY(MAX), N NVARCHAR(10), T NVARCHAR(MAX), G DATETIME)", null);
        ArrayList p = new ArrayList();
        lib.AddParams_(p, "D", 12.34m);
        lib.AddParams_(p, "B", true);
        lib.AddParams_(p, "R", new byte[] { 1, 2, 3 });
        lib.AddParams_(p, "N", DBNull.Value);
        // 5000 characters is past the 4000-character limit of a bounded nvarchar, so this checks
        // that long text arrives whole.
        lib.AddParams_(p, "T", new string('ş', 5000));
        lib.AddParams_(p, "G", new DateTime(2024, 2, 29, 23, 59, 58));
        lib.InsertTable_("TURLER", p);

        DataRow r = lib.GetDataTable_("SELECT * FROM TURLER").Rows[0];
        // 12.34 here is a double, so the DECIMAL column is expected back as a double rather than a
        // decimal.
        Assert.Equal(12.34, r["D"]);
        Assert.Equal(true, r["B"]);
        Assert.Equal(new byte[] { 1, 2, 3 }, r["R"]);
        Assert.Equal(DBNull.Value, r["N"]);
        Assert.Equal(5000, r["T"].ToString().Length);
        Assert.Equal(new DateTime(2024, 2, 29, 23, 59, 58), r["G"]);
        // p still holds all six parameters, while the query uses only @G and @B.
        Assert.Single(lib.GetDataTableForParams_("SELECT * FROM TURLER WHERE G = @G AND B = @B", p).Rows);
    }

    [Fact]
    public void SunucuHatasi_MesajlaFirlatirVeLogaYazar()
    {
        lorvilioLib lib = SunucuYardimci.Lib(sunucu, "ERISIM");
        // RunCommand_ throws a plain Exception carrying the server message and logs it under
        // RunCommandSql.
        Exception ex = Assert.Throws<Exception>(() => lib.RunCommand_("UPDATE DEPOT SET YOKALAN = 1", null));
        Assert.Contains("Invalid column name 'YOKALAN'", ex.Message);
        Assert.Contains("RunCommandSql", Yardimci.Log(lib));
        // GetDataTable_ returns null instead of throwing and writes the server message to the log.
        Assert.Null(lib.GetDataTable_("SELECT * FROM YOKTABLO"));
        Assert.Contains("Invalid object name 'YOKTABLO'", Yardimci.Log(lib));
    }

    [Fact]
    public void SunucuTransaction_GeriAlVeOnayla()
    {
        lorvilioLib lib = SunucuYardimci.Lib(sunucu, "TRANSACTION");
        // A second library on its own connection shows whether the committed row is visible
        // outside the transaction.
        lorvilioLib diger = SunucuYardimci.Lib(sunucu, "TRANSACTION");
        ArrayList p = new ArrayList();
        lib.AddParams_(p, "COMPANYID", 1);
        lib.AddParams_(p, "CASHID", 3);

        lib.BeginTransaction();
        lib.InsertTable_("CASH", p);
        lib.RollBackTransaction();
        // After the rollback the inserted row is gone.
        Assert.Empty(lib.GetDataTable_("SELECT * FROM CASH WHERE CASHID = 3").Rows);

        lib.BeginTransaction();
        lib.InsertTable_("CASH", p);
        lib.CommitTransaction();
        Assert.Single(diger.GetDataTable_("SELECT * FROM CASH WHERE CASHID = 3").Rows);
    }

    [Fact]
    public void SunucuNumaralari_SonrakiNumarayiVerir()
    {
        lorvilioLib lib = SunucuYardimci.Lib(sunucu, "NUMARA");
        // An empty table yields 1, and after a row with 41 it yields the maximum plus one.
        Assert.Equal(1, lib.GetTableMaxValue_("INVOICE", "RECEIPTID"));
        lib.RunCommand_("INSERT INTO INVOICE (COMPANYID, RECEIPTID) VALUES (1, 41)", null);
        Assert.Equal(42, lib.GetTableMaxValue_("INVOICE", "RECEIPTID"));

        lib.RunCommand_("INSERT INTO DOCUMENTTYPE (COMPANYID, DOCUMENTTYPEID, ROOT, RECEIPTNO) VALUES (1, 5, 101, 'A0009')", null);
        lib.RunCommand_("INSERT INTO DOCUMENTTYPE (COMPANYID, DOCUMENTTYPEID, ROOT, RECEIPTNO) VALUES (1, 6, 406, '')", null);
        lib.RunCommand_("INSERT INTO UPSYSPARAM (COMPANYID, CPERIODID, PARAMNAME, PARAMVALUE) VALUES (1, 2, 'RECEIPTNO_406', 'K199')", null);
        // The new number is stored back into DOCUMENTTYPE, as the next query shows.
        Assert.Equal("A0010", lib.GetLastEvrakFisNo_(101, 5));
        Assert.Equal("A0010", lib.GetScalarValue("SELECT RECEIPTNO FROM DOCUMENTTYPE WHERE DOCUMENTTYPEID = 5"));
        // Type 6 has no number, so K199 from the parameter RECEIPTNO_406 is advanced to K200 and
        // written back to that parameter row.
        Assert.Equal("K200", lib.GetLastEvrakFisNo_(406, 6));
        Assert.Equal("K200", lib.GetScalarValue("SELECT PARAMVALUE FROM UPSYSPARAM WHERE PARAMNAME = 'RECEIPTNO_406'"));
    }
}
