/*
 * Runs the upload path end to end against a server database from the shared SunucuFixture. Server
 * reference rows are seeded first. Local handheld documents are then inserted, with new records
 * under negative ids. EntegrasyonSendRecordToServer is expected to copy them to the server with
 * fresh ids and to write the account, cash, bank, expense, cheque, stock and order postings each
 * document type implies. Satir reads server rows and Yerel1 reads local rows into the same
 * "a,b|c,d|" form, so both sides compare as strings. The single test then checks what the handheld
 * keeps after a send, that a second send adds nothing, that label history is moved and cleared,
 * and that refused records stay local.
 */
using System;
using System.Data;
using Xunit;

// Handheld documents sent to the server, with the postings they trigger
[Collection("Sunucu")]
public class YuklemeTests
{
    /// <summary>
    /// Server seed: account 20 and stock 10 with one barcode, and ISLEMLER rows that give each
    /// source type its transaction types and side letters. It also adds TRANSROOT tables for roots
    /// 102 and 803, a CSNO_502 parameter of 7, open order 70 for three of stock 10, and invoice 40,
    /// after which the uploaded invoice is expected as 41.
    /// </summary>
    static readonly string[] Sunucu =
    {
        "INSERT INTO ACT (COMPANYID, ACTID, ACTNO, ACTNAME, STATUS) VALUES (1, 20, 'C20', 'Bakkal Ali', 2)",
        "INSERT INTO STOCK (COMPANYID, STOCKID, STOCKNO, STOCKNAME, STATUS, MATRIX, SPECCODE9) VALUES (1, 10, 'S10', 'Çay', 2, 0, '')",
        "INSERT INTO STOCKBARCODES (COMPANYID, STOCKID, ITEMNO, BARCODE) VALUES (1, 10, 1, '8690000000017')",
        "INSERT INTO ISLEMLER (KAYNAK, GIRISMI, ACTTRANSTYPE, ACTBA) VALUES (104, 1, 3524, 'A')",
        "INSERT INTO ISLEMLER (KAYNAK, GIRISMI, ACTTRANSTYPE, ACTBA, CASHTRANSTYPE, CASHBA) VALUES (406, 0, 3519, 'A', 3519, 'B')",
        "INSERT INTO ISLEMLER (KAYNAK, GIRISMI, ACTTRANSTYPE, ACTBA, STOCKTRANSTYPE, STOCKBA) VALUES (102, 0, 3522, 'B', 3550, 'A')",
        "INSERT INTO ISLEMLER (KAYNAK, ACTTRANSTYPE, ACTBA, BANKTRANSTYPE, BANKBA) VALUES (602, 3511, 'A', 3511, 'B')",
        "INSERT INTO ISLEMLER (KAYNAK, CASHTRANSTYPE, CASHBA, EXPREVTRANSTYPE, EXPREVBA) VALUES (803, 3540, 'A', 3540, 'B')",
        "INSERT INTO TRANSROOT (ROOT, MASTERTABLE) VALUES (102, 'DELIVERY')",
        "INSERT INTO TRANSROOT (ROOT, MASTERTABLE) VALUES (803, 'EXPREVRECEIPT')",
        "INSERT INTO UPSYSPARAM (UPSYSPARAMID, COMPANYID, CPERIODID, GROUPTYPE, PARAMNAME, PARAMVALUE) VALUES (90, 1, 2, 100, 'CSNO_502', '7')",
        "INSERT INTO ORDERS (COMPANYID, CPERIODID, RECEIPTID, TRANSTYPE, ACTID, STATUS) VALUES (1, 2, 70, 103, 20, 2)",
        "INSERT INTO ORDERSITEM (COMPANYID, CPERIODID, RECEIPTID, ITEMNO, STOCKID, QUANTITY, STATUS) VALUES (1, 2, 70, 1, 10, 3, 2)",
        "INSERT INTO INVOICE (COMPANYID, CPERIODID, RECEIPTID, TRANSTYPE) VALUES (1, 2, 40, 101)",
    };

    /// <summary>
    /// Local seed: account -1 and stock -5 are new records with STATUS 5, and stock -5 repeats the
    /// barcode stock 10 already has on the server and adds a second one. Each document type has one
    /// STATUS 2 receipt. The delivery line names ORDERS and order 70 in REZERVE6 and GLBALERTID.
    /// STOCKRECEIPTITEM gains a YEREL column that the server rejects.
    /// </summary>
    static readonly string[] Yerel =
    {
        "INSERT INTO ACT (COMPANYID, ACTID, ACTNO, ACTNAME, STATUS) VALUES (1, -1, 'Y1', 'Yeni', 5)",
        "INSERT INTO STOCK (COMPANYID, STOCKID, STOCKNO, STOCKNAME, STATUS) VALUES (1, -5, 'Y5', 'Yeni Stok', 5)",
        "INSERT INTO STOCKBARCODES (COMPANYID, STOCKID, ITEMNO, BARCODE) VALUES (1, -5, 1, '8690000000017')",
        "INSERT INTO STOCKBARCODES (COMPANYID, STOCKID, ITEMNO, BARCODE) VALUES (1, -5, 2, '8690000000099')",
        "INSERT INTO INVOICE (COMPANYID, CPERIODID, RECEIPTID, TRANSTYPE, STATUS, ACTID, RECEIPTNO, TOTAL, TRANSDATE) VALUES (1, 2, 1, 101, 2, -1, 'F1', 118, @BUGUN)",
        "INSERT INTO INVOICEITEM (COMPANYID, CPERIODID, RECEIPTID, ITEMNO, STOCKID, BARCODE, QUANTITY, PRICE, TOTAL, VAT) VALUES (1, 2, 1, 1, 10, '8690000000017', 2, 50, 100, 18)",
        "INSERT INTO INVOICEITEM (COMPANYID, CPERIODID, RECEIPTID, ITEMNO, STOCKID, BARCODE, QUANTITY, PRICE, TOTAL, VAT) VALUES (1, 2, 1, 2, 10, 'YOK1', 1, 0, 0, 18)",
        "INSERT INTO INVOICEPAYMENTBANK (COMPANYID, CPERIODID, RECEIPTID, ITEMNO, BANKID, TOTAL) VALUES (1, 2, 1, 1, 1, 118)",
        "INSERT INTO CASHRECEIPT (COMPANYID, CPERIODID, RECEIPTID, TRANSTYPE, STATUS, ACTID, CASHID, RECEIPTNO, TOTAL, TRANSDATE) VALUES (1, 2, 1, 406, 2, 20, 1, 'K1', 30, @BUGUN)",
        "INSERT INTO CSRECEIPT (COMPANYID, CPERIODID, RECEIPTID, TRANSTYPE, STATUS, ACTID, CASHID, RECEIPTNO, TOTAL, CURRTOTAL, CURREXC, TRANSDATE) VALUES (1, 2, 1, 503, 2, 20, 1, 'C1', 500, 500, 1.5, @BUGUN)",
        "INSERT INTO CSRECEIPTITEM (COMPANYID, CPERIODID, RECEIPTID, ITEMNO, CSNO, BANKCHEQUENO, DUEDATE, DUEDAY, TOTAL) VALUES (1, 2, 1, 1, '', '123', '01.02.2027', 30, 500)",
        "INSERT INTO DELIVERY (COMPANYID, CPERIODID, RECEIPTID, TRANSTYPE, STATUS, ACTID, RECEIPTNO, TOTAL, TRANSDATE) VALUES (1, 2, 1, 102, 2, 20, 'I1', 90, @BUGUN)",
        "INSERT INTO DELIVERYITEM (COMPANYID, CPERIODID, RECEIPTID, ITEMNO, STOCKID, QUANTITY, NETPRICE, TOTAL, DEPOTID, REZERVE6, GLBALERTID, EDITUSERID) VALUES (1, 2, 1, 1, 10, 3, 30, 90, 1, 'ORDERS', 70, 1)",
        "INSERT INTO BANKRECEIPT (COMPANYID, CPERIODID, RECEIPTID, TRANSTYPE, STATUS, ACTID, BANKID, RECEIPTNO, TOTAL, TRANSDATE) VALUES (1, 2, 1, 602, 2, 20, 2, 'H1', 70, @BUGUN)",
        "INSERT INTO EXPREVRECEIPT (COMPANYID, CPERIODID, RECEIPTID, TRANSTYPE, STATUS, CASHID, RECEIPTNO, TOTAL, TRANSDATE) VALUES (1, 2, 1, 803, 2, 1, 'E1', 15, @BUGUN)",
        "INSERT INTO EXPREVRECEIPTITEM (COMPANYID, CPERIODID, RECEIPTID, ITEMNO, EXPREVID, TOTAL) VALUES (1, 2, 1, 1, 5, 15)",
        "INSERT INTO STOCKRECEIPT (COMPANYID, CPERIODID, RECEIPTID, TRANSTYPE, STATUS, RECEIPTNO) VALUES (1, 2, 1, 302, 2, 'G1')",
        "ALTER TABLE STOCKRECEIPTITEM ADD YEREL INT",
        "INSERT INTO STOCKRECEIPTITEM (COMPANYID, CPERIODID, RECEIPTID, ITEMNO, STOCKID, QUANTITY, YEREL) VALUES (1, 2, 1, 1, 10, 5, 1)",
    };

    readonly SunucuFixture sunucu;
    /// <summary>
    /// xUnit passes in the fixture shared by the Sunucu collection, so the test works against that
    /// collection's server.
    /// </summary>
    public YuklemeTests(SunucuFixture sunucu) { this.sunucu = sunucu; }

    /// <summary>
    /// Runs the query on the server and ends each row with "|", with DBNull fields shown as empty.
    /// No rows give "".
    /// </summary>
    static string Satir(lorvilioLib lib, string sql)
    {
        string s = "";
        foreach (DataRow r in lib.GetDataTable_(sql).Rows) s += string.Join(",", r.ItemArray) + "|";
        return s;
    }

    [Fact]
    public void EntegrasyonSendRecordToServer_EvraklariGonderirVeIsler()
    {
        lorvilioLib lib = SunucuYardimci.Lib(sunucu, "YUKLEME");
        // Server rows go in through RunCommand_ and local rows through CeRunCommand. The local
        // tables are not created in this test; they must exist once CeConnectdb and
        // EntegrasyonGetServerInfo have both succeeded.
        foreach (string s in Sunucu) lib.RunCommand_(s, null);
        Assert.True(lib.CeConnectdb());
        lorvilioLib.EntegrasyonParamInfo p = new lorvilioLib.EntegrasyonParamInfo();
        Assert.True(lib.EntegrasyonGetServerInfo(p), Yardimci.Log(lib));
        // @BUGUN becomes today's date quoted in dd.MM.yyyy form.
        string bugun = "'" + DateTime.Today.ToString("dd.MM.yyyy") + "'";
        foreach (string s in Yerel) lib.CeRunCommand(s.Replace("@BUGUN", bugun), null);
        bool gonderiliyor = false;

        // One call uploads every seeded document type; the same call is repeated later to show
        // nothing is sent twice.
        lib.EntegrasyonSendRecordToServer(ref gonderiliyor, false, true);

        // New account -1 takes id 21, one past account 20, and its STATUS goes from 5 to 2. F1 is
        // stored as receipt 41, with its account remapped from -1 to 21.
        Assert.Equal("21,Y1,2|", Satir(lib, "SELECT ACTID, ACTNO, STATUS FROM ACT WHERE ACTNO = 'Y1'"));
        Assert.Equal("41,21,F1|", Satir(lib, "SELECT RECEIPTID, ACTID, RECEIPTNO FROM INVOICE WHERE RECEIPTNO = 'F1'"));
        // Both lines keep stock 10, including the line whose barcode YOK1 is not in STOCKBARCODES.
        Assert.Equal("41,10,2|41,10,1|", Satir(lib, "SELECT RECEIPTID, STOCKID, QUANTITY FROM INVOICEITEM ORDER BY ITEMNO"));
        // Stock -5 becomes 11. Only its second barcode is added for it, and the barcode stock 10
        // already holds stays with 10.
        Assert.Equal("10,8690000000017|11,8690000000099|", Satir(lib, "SELECT STOCKID, BARCODE FROM STOCKBARCODES ORDER BY STOCKID"));
        Assert.Equal("41,118|", Satir(lib, "SELECT RECEIPTID, TOTAL FROM INVOICEPAYMENTBANK"));
        // Account 20 postings are numbered in the order written: delivery 102, bank 602, cash 406,
        // cheque 503. Side letter B from ISLEMLER lands in DEBIT (delivery 90) and A in CREDIT
        // (bank 70, cash 30). The cheque receipt has no ISLEMLER row and posts a credit of 500 as
        // type 3514.
        Assert.Equal("102,3522,90,0,1|602,3511,0,70,2|406,3519,0,30,3|503,3514,0,500,4|", Satir(lib, "SELECT ROOT, TRANSTYPE, DEBIT, CREDIT, ITEMNO FROM ACTTRANS WHERE ACTID = 20 ORDER BY ITEMNO") );
        // 406 with CASHBA B debits the cash 30, 803 with CASHBA A credits it 15, and cheque
        // receipt 503 debits 500.
        Assert.Equal("406,30,0,1|503,500,0,2|803,0,15,3|", Satir(lib, "SELECT ROOT, DEBIT, CREDIT, ITEMNO FROM CASHTRANS ORDER BY ITEMNO"));
        Assert.Equal("2,3511,70,0|", Satir(lib, "SELECT BANKID, TRANSTYPE, DEBIT, CREDIT FROM BANKTRANS"));
        Assert.Equal("5,3540,15,0|", Satir(lib, "SELECT EXPREVID, TRANSTYPE, DEBIT, CREDIT FROM EXPREVTRANS"));
        // The empty local CSNO comes back as 008, one past the CSNO_502 value 7. The cheque gets
        // CSTYPE 502, and CSTRANS keeps the exchange rate 1.5.
        Assert.Equal("1,008,123,502,500|", Satir(lib, "SELECT CSID, CSNO, BANKCHEQUENO, CSTYPE, TOTAL FROM CS"));
        Assert.Equal("1,503,500,1.5|", Satir(lib, "SELECT CSID, ROOT, TOTAL, CURREXC FROM CSTRANS"));
        // The delivery line under STOCKBA A is a stock exit: QEXIT 3, total 90, depot 1.
        Assert.Equal("3550,0,3,90,1|", Satir(lib, "SELECT TRANSTYPE, QENTRY, QEXIT, TOTAL, DEPOTID FROM STOCKTRANS WHERE ROOT = 102"));
        // The line's reference to order 70 yields an ORDERSTRANS row for 3 units. With 3 delivered
        // against 3 ordered, the header and the line both move from STATUS 2 to 3.
        Assert.Equal("70,1,102,3|", Satir(lib, "SELECT RECEIPTID, ITEMNO, ROOT, QUANTITY FROM ORDERSTRANS"));
        Assert.Equal("3|3|", Satir(lib, "SELECT A.STATUS FROM ORDERS A UNION ALL SELECT B.STATUS FROM ORDERSITEM B"));

        // On the handheld, the account now carries server id 21 and the invoice points at it. Sent
        // receipts are marked with COMPANYID -1, so AktarilmamisDataVarmi finds no unsent INVOICE.
        Assert.Equal("21|", string.Join("|", Yerel1(lib, "SELECT ACTID FROM ACT WHERE ACTNO = 'Y1'")));
        Assert.Equal("-1,21|", string.Join("|", Yerel1(lib, "SELECT COMPANYID, ACTID FROM INVOICE")));
        Assert.Equal("-1|-1|-1|", string.Join("|", Yerel1(lib, "SELECT COMPANYID FROM CASHRECEIPT UNION ALL SELECT COMPANYID FROM CSRECEIPT UNION ALL SELECT COMPANYID FROM DELIVERY")));
        int adet = 0;
        string toplam = "";
        Assert.False(lib.AktarilmamisDataVarmi("INVOICE", ref adet, ref toplam));

        // STOCKRECEIPT never reaches the server: the YEREL column is refused and the error is
        // logged. The local receipt keeps COMPANYID 1, so it still counts as unsent.
        Assert.Equal("", Satir(lib, "SELECT * FROM STOCKRECEIPT"));
        Assert.Contains("Invalid column name 'YEREL'", Yardimci.Log(lib));
        Assert.Equal("1|", string.Join("|", Yerel1(lib, "SELECT COMPANYID FROM STOCKRECEIPT")));
        Assert.True(lib.AktarilmamisDataVarmi("STOCKRECEIPT", ref adet, ref toplam));

        // After a second send the server still holds two invoices, 40 and 41.
        lib.EntegrasyonSendRecordToServer(ref gonderiliyor, false, true);
        Assert.Equal("2|", Satir(lib, "SELECT COUNT(*) FROM INVOICE"));

        // EvrakSendServer numbers the label rows 1 and 2 as RECEIPTID on the server. The local IDs
        // 9 and 10 are not carried over, the missing barcode stays empty, and the local table is
        // emptied. The account 20 count stays at 4, so labels post nothing.
        lib.CeRunCommand("INSERT INTO LABELPRINTHISTORY (ID, COMPANYID, STOCKID, BARCODE, QUANTITY) VALUES (9, 1, 10, '8690000000017', 4)", null);
        lib.CeRunCommand("INSERT INTO LABELPRINTHISTORY (ID, COMPANYID, STOCKID, QUANTITY) VALUES (10, 1, 11, 2)", null);
        Assert.True(lib.EvrakSendServer(new System.Windows.Forms.Form(), "LABELPRINTHISTORY", "Etiket"));
        Assert.Equal("1,10,4,,8690000000017|2,11,2,,|", Satir(lib, "SELECT RECEIPTID, STOCKID, QUANTITY, ID, BARCODE FROM LABELPRINTHISTORY ORDER BY RECEIPTID"));
        Assert.Empty(lib.CeGetDataTable("SELECT * FROM LABELPRINTHISTORY").Rows);
        Assert.Equal("4|", Satir(lib, "SELECT COUNT(*) FROM ACTTRANS WHERE ACTID = 20"));

        // a retail invoice first does not make the invoices after it retail
        lib.CeRunCommand("INSERT INTO INVOICE (COMPANYID, CPERIODID, RECEIPTID, TRANSTYPE, STATUS, ACTID, RECEIPTNO, TOTAL, TRANSDATE) VALUES (1, 2, 5, 101, 4, 21, 'P5', 10, " + bugun + ")", null);
        // P5 has STATUS 4 and type 101, and R6 has type 104. Only R6 posts to account 21: a credit
        // of 25 with type 3524, from the ISLEMLER row for 104 whose side letter is A.
        lib.CeRunCommand("INSERT INTO INVOICE (COMPANYID, CPERIODID, RECEIPTID, TRANSTYPE, STATUS, ACTID, RECEIPTNO, TOTAL, TRANSDATE) VALUES (1, 2, 6, 104, 2, 21, 'R6', 25, " + bugun + ")", null);
        Assert.True(lib.SendDosya("INVOICE", "RECEIPTID"));
        Assert.Equal("104,3524,0,25|", Satir(lib, "SELECT ROOT, TRANSTYPE, DEBIT, CREDIT FROM ACTTRANS WHERE ACTID = 21"));

        // a note the server refuses leaves the local note and its account as they were
        lib.CeRunCommand("ALTER TABLE NOTES ADD YEREL INT", null);
        // The extra local YEREL column repeats the STOCKRECEIPT refusal. The account's NOTEID is
        // pointed at the unsent note -3, so the test can see that neither id is replaced.
        lib.CeRunCommand("INSERT INTO NOTES (COMPANYID, NOTESID, DESCRIPTION, YEREL) VALUES (1, -3, 'Not', 1)", null);
        lib.CeRunCommand("UPDATE ACT SET NOTEID = -3 WHERE ACTNO = 'Y1'", null);
        lib.HideHataMessage = true;
        // SendDosya reports the refusal by returning false.
        Assert.False(lib.SendDosya("NOTES", "NOTESID"));
        Assert.Equal("-3|-3|", string.Join("|", Yerel1(lib, "SELECT NOTESID FROM NOTES UNION ALL SELECT NOTEID FROM ACT WHERE ACTNO = 'Y1'")));
    }

    /// <summary>
    /// Joins each local row with commas and adds an empty last entry. string.Join with "|" then
    /// ends in "|" like Satir's output, and no rows give "".
    /// </summary>
    static string[] Yerel1(lorvilioLib lib, string sql)
    {
        DataTable dt = lib.CeGetDataTable(sql);
        string[] satirlar = new string[dt.Rows.Count + 1];
        for (int i = 0; i < dt.Rows.Count; i++) satirlar[i] = string.Join(",", dt.Rows[i].ItemArray);
        satirlar[dt.Rows.Count] = "";
        return satirlar;
    }
}
