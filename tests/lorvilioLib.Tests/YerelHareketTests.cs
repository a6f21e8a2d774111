/*
 * Checks the local posting routines against tables built fresh for each test. CeCariHareketOlustur
 * turns an invoice-shaped row into account movements in ACTTRANS and updates the running totals on
 * ACT. CeStokHareketOlustur turns invoice lines into STOCKTRANS rows and moves the STOCK and
 * STOCKDEPOTREM balances. Kur gives each test a new local database with period 2 and one
 * zero-balance account 10, and Fatura supplies the header row that the account routine reads.
 * Expected values are compared as joined strings, so a change in number formatting also fails a
 * test.
 */
using System;
using System.Data;
using Xunit;

// Local postings on the handheld
public class YerelHareketTests
{
    /// <summary>
    /// Only the columns the tested routines are expected to fill are created, so a routine that
    /// starts writing another column fails here. Cperiodid is 2, the same CPERIODID the stock test
    /// seeds into INVOICE.
    /// </summary>
    static lorvilioLib Kur()
    {
        lorvilioLib lib = Yardimci.YerelLib();
        lib.Cperiodid = 2;
        lib.CeRunCommand("CREATE TABLE ACT (COMPANYID INT, ACTID INT, DEBIT FLOAT, CREDIT FLOAT, REMTOTAL FLOAT, REMTYPE INT, REMTYPENAME NVARCHAR(1))", null);
        lib.CeRunCommand("CREATE TABLE ACTTRANS (COMPANYID INT, CPERIODID INT, ACTID INT, TRANSDATE DATETIME, ITEMNO INT, DESCRIPTION NVARCHAR(50), ROOT INT, ROOTID INT, TRANSCODE NVARCHAR(20), ROOTRECEIPTNO NVARCHAR(20), ROOTRECEIPTITEMNO INT, DEBIT FLOAT, CREDIT FLOAT)", null);
        lib.CeRunCommand("INSERT INTO ACT (COMPANYID, ACTID, DEBIT, CREDIT, REMTOTAL, REMTYPE) VALUES (1, 10, 0, 0, 0, 0)", null);
        return lib;
    }

    /// <summary>
    /// Builds a one-row table whose columns are all strings, filled in column order. ACTID "10"
    /// points at the account Kur seeds, TRANSTYPE is 101 and RECEIPTNO becomes "F" plus the id,
    /// e.g. F1.
    /// </summary>
    static DataRow Fatura(int receiptId, string paymentType)
    {
        DataTable t = new DataTable();
        foreach (string c in new[] { "STATUS", "ACTID", "DESCRIPTION", "EMPLOYEEID", "DEPOTID", "TRANSTYPE", "RECEIPTID", "RECEIPTNO", "PAYMENTTYPE", "BANKID" })
            t.Columns.Add(c);
        return t.Rows.Add("2", "10", "Satış", "3", "1", "101", receiptId.ToString(), "F" + receiptId, paymentType, "0");
    }

    [Fact]
    public void CeCariHareketOlustur_CariyeBorcYazar()
    {
        lorvilioLib lib = Kur();

        lib.CeCariHareketOlustur(Fatura(1, "0"), 101, 100);
        lib.CeCariHareketOlustur(Fatura(2, "5001"), 101, 40);

        DataTable hareket = lib.CeGetDataTable("SELECT * FROM ACTTRANS ORDER BY ITEMNO");
        // Payment type "0" gives one debit line of 100. The non-zero payment type on the second
        // call gives a debit of 40 plus an offsetting credit of 40, which is why three rows are
        // expected.
        Assert.Equal(3, hareket.Rows.Count);
        // ITEMNO keeps counting across calls for the account (1, 2, 3), and TRANSDATE must equal
        // lib.GetDate().
        Assert.Equal("1|100|0|F1", hareket.Rows[0]["ITEMNO"] + "|" + hareket.Rows[0]["DEBIT"] + "|" + hareket.Rows[0]["CREDIT"] + "|" + hareket.Rows[0]["ROOTRECEIPTNO"]);
        Assert.Equal("2|40|0", hareket.Rows[1]["ITEMNO"] + "|" + hareket.Rows[1]["DEBIT"] + "|" + hareket.Rows[1]["CREDIT"]);
        Assert.Equal("3|0|40", hareket.Rows[2]["ITEMNO"] + "|" + hareket.Rows[2]["DEBIT"] + "|" + hareket.Rows[2]["CREDIT"]);
        Assert.Equal(lib.GetDate(), hareket.Rows[0]["TRANSDATE"]);

        DataTable cari = lib.CeGetDataTable("SELECT * FROM ACT WHERE ACTID = 10");
        // Totals accumulate: DEBIT 100 + 40 = 140, CREDIT 40, REMTOTAL 140 - 40 = 100. With debit
        // ahead, the account gets REMTYPE 552 and REMTYPENAME B.
        Assert.Equal("140|40|100|552|B", cari.Rows[0]["DEBIT"] + "|" + cari.Rows[0]["CREDIT"] + "|" + cari.Rows[0]["REMTOTAL"] + "|" + cari.Rows[0]["REMTYPE"] + "|" + cari.Rows[0]["REMTYPENAME"]);
    }

    [Fact]
    public void CeCariHareketOlustur_IptalVeTutarsizFisleriAtlar()
    {
        lorvilioLib lib = Kur();
        DataRow iptal = Fatura(1, "0");
        // Each of three calls writes nothing on its own: a STATUS 4 row, a zero amount, and type
        // 102 passed with this row.
        iptal["STATUS"] = "4";

        lib.CeCariHareketOlustur(iptal, 101, 100);
        lib.CeCariHareketOlustur(Fatura(2, "0"), 101, 0);
        lib.CeCariHareketOlustur(Fatura(3, "0"), 102, 50);

        Assert.Empty(lib.CeGetDataTable("SELECT * FROM ACTTRANS").Rows);
    }

    [Fact]
    public void CeCariHareketOlustur_TahsilatAlacakYazar()
    {
        lorvilioLib lib = Kur();

        // Passing 406 instead of 101 puts 30 in CREDIT. REMTOTAL is the size of the balance, 30,
        // and the credit-side account gets REMTYPE 551 and name A.
        lib.CeCariHareketOlustur(Fatura(1, "0"), 406, 30);

        DataRow hareket = lib.CeGetDataTable("SELECT DEBIT, CREDIT FROM ACTTRANS").Rows[0];
        Assert.Equal("0|30", hareket[0] + "|" + hareket[1]);
        DataTable cari = lib.CeGetDataTable("SELECT REMTOTAL, REMTYPE, REMTYPENAME FROM ACT WHERE ACTID = 10");
        Assert.Equal("30|551|A", cari.Rows[0][0] + "|" + cari.Rows[0][1] + "|" + cari.Rows[0][2]);
    }

    [Fact]
    public void CeStokHareketOlustur_StokVeDepoBakiyesiniDusurur()
    {
        lorvilioLib lib = Kur();
        // The expected ROOTRECEIPTNO F5 exists only in INVOICE, which TRANSROOT names for root
        // 101.
        lib.CeRunCommand("CREATE TABLE TRANSROOT (ROOT INT, MASTERTABLE NVARCHAR(30))", null);
        lib.CeRunCommand("CREATE TABLE INVOICE (COMPANYID INT, CPERIODID INT, RECEIPTID INT, RECEIPTNO NVARCHAR(20), ACTID INT, EMPLOYEEID INT, STATUS INT, TRANSTYPE INT)", null);
        lib.CeRunCommand("CREATE TABLE INVOICEITEM (COMPANYID INT, CPERIODID INT, RECEIPTID INT, ITEMNO INT, STOCKID INT, QUANTITY FLOAT, TOTAL FLOAT, DESCRIPTION NVARCHAR(50), PRICE FLOAT, DEPOTID INT, NETPRICE FLOAT)", null);
        lib.CeRunCommand("CREATE TABLE STOCKLOTSTRANS (COMPANYID INT, ROOT INT, ROOTID INT, UNITIDTRANS INT, STOCKLOTSID INT, QUANTITY FLOAT)", null);
        lib.CeRunCommand("CREATE TABLE STOCKTRANS (COMPANYID INT, CPERIODID INT, STOCKID INT, TRANSDATE DATETIME, ITEMNO INT, DESCRIPTION NVARCHAR(50), ROOT INT, ROOTID INT, TRANSCODE NVARCHAR(20), ROOTRECEIPTNO NVARCHAR(20), ROOTRECEIPTITEMNO INT, DEPOTID INT, QEXIT FLOAT, QENTRY FLOAT, PRICE FLOAT, TOTAL FLOAT)", null);
        lib.CeRunCommand("CREATE TABLE STOCK (COMPANYID INT, STOCKID INT, QENTRY FLOAT, QEXIT FLOAT, QREM FLOAT)", null);
        lib.CeRunCommand("CREATE TABLE STOCKDEPOTREM (COMPANYID INT, STOCKID INT, DEPOTID INT, BAKIYE FLOAT)", null);
        lib.CeRunCommand("INSERT INTO TRANSROOT VALUES (101, 'INVOICE')", null);
        lib.CeRunCommand("INSERT INTO INVOICE VALUES (1, 2, 5, 'F5', 10, 3, 2, 101)", null);
        // Two lines for stock 7 in depot 4, with quantities 3 and 2, PRICE 10 but NETPRICE 9.
        lib.CeRunCommand("INSERT INTO INVOICEITEM VALUES (1, 2, 5, 1, 7, 3, 30, 'Çay', 10, 4, 9)", null);
        lib.CeRunCommand("INSERT INTO INVOICEITEM VALUES (1, 2, 5, 2, 7, 2, 20, 'Çay', 10, 4, 9)", null);
        lib.CeRunCommand("INSERT INTO STOCK VALUES (1, 7, 10, 0, 10)", null);

        // Each call posts the one line chosen by ITEMNO under root 101 and receipt 5.
        lib.CeStokHareketOlustur(101, 5, 1, true);
        lib.CeStokHareketOlustur(101, 5, 2, true);

        DataTable hareket = lib.CeGetDataTable("SELECT * FROM STOCKTRANS ORDER BY ITEMNO");
        Assert.Equal(2, hareket.Rows.Count);
        // TOTAL is QUANTITY times NETPRICE, 3 × 9 = 27, not the line TOTAL 30 and not 3 × PRICE.
        // The sale shows as QEXIT with the line's DEPOTID and the header's receipt number.
        Assert.Equal("1|3|0|27|4|F5", hareket.Rows[0]["ITEMNO"] + "|" + hareket.Rows[0]["QEXIT"] + "|" + hareket.Rows[0]["QENTRY"] + "|" + hareket.Rows[0]["TOTAL"] + "|" + hareket.Rows[0]["DEPOTID"] + "|" + hareket.Rows[0]["ROOTRECEIPTNO"]);
        Assert.Equal("2", hareket.Rows[1]["ITEMNO"].ToString());
        DataTable stok = lib.CeGetDataTable("SELECT QEXIT, QREM FROM STOCK WHERE STOCKID = 7");
        // STOCK starts at QENTRY 10 and QREM 10. The two exits give QEXIT 3 + 2 = 5 and QREM 10 -
        // 5 = 5.
        Assert.Equal("5|5", stok.Rows[0]["QEXIT"] + "|" + stok.Rows[0]["QREM"]);
        DataTable depo = lib.CeGetDataTable("SELECT * FROM STOCKDEPOTREM");
        // STOCKDEPOTREM starts empty and ends with a single row for stock 7 in depot 4 rather than
        // one row per call, holding 0 - 3 - 2 = -5.
        Assert.Single(depo.Rows);
        Assert.Equal("-5", depo.Rows[0]["BAKIYE"].ToString());
    }
}
