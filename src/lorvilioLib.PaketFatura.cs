/*
 * Builds one sales invoice from a set of packed packages and posts everything that follows from
 * it. It reads due terms, tax data and discounts from the order of the first package and inserts
 * an INVOICE header. For each package it then writes INVOICEITEM rows priced from the matching
 * order lines (one per package item, or per summed stock and order line when merging is on), and
 * records movements for serial-numbered units. After all lines exist it re-reads them to total the
 * header, debits the customer account and advances delivered quantities and statuses on order
 * lines and orders. It also creates stock movements through PaketStokHareketOlustur and logs the
 * delivery against the invoice. The new RECEIPTID links all these rows and is returned, or 0 with
 * a log entry if any step throws.
 */
using System;
using System.Data;
using System.Collections;

public partial class lorvilioLib
{
    /// <summary>
    /// Paket Faturası Oluştur
    /// </summary>
    /// <param name="dspaketList">Faturalanacak Paketler</param>
    /// <returns>Oluşturulan faturanın RECEIPTID değeri, hata olursa 0</returns>
    public int PaketFaturaOlustur(DataTable dspaketList, int ReceiptType, int DepotID, string GrupKod, int deliveryID, DataTable dsSeciliSiparisListe, int nACTID)
    {
        // The outer try covers the reads and the INVOICE, INVOICEITEM and serial writes; an
        // exception there is logged with the "PaketFaturaOlustur" prefix and the method returns 0.
        try
        {
            // When this server parameter is on, identical stock from the same order line within
            // one package is summed into a single invoice line by the alternative query chosen
            // below.
            bool mergeOrder = GetServerParamValue("YESNO_MERGESAMESTOCKORD_102");
            int anReceiptType = 0;
            ArrayList sqlParams = new ArrayList();
            // Picks the company's default document type under root 101; anReceiptType stays 0 when
            // none is defined, and it is used both as RECEIPTTYPE and to draw the next receipt
            // number.
            using (DataTable dsTemp = GetDataTable_("SELECT DOCUMENTTYPEID FROM DOCUMENTTYPE WHERE ROOT=101 AND DEFAULTDOCUMENTTYPE=1 AND COMPANYID=" + Companyid.ToString()))
            {
                if (dsTemp.Rows.Count > 0)
                    anReceiptType = StrToInt(dsTemp.Rows[0]["DOCUMENTTYPEID"].ToString());
            }
            // Fallbacks used when the source order row is missing: due day 0 and a due date of
            // 01.01.2000, which is later parsed into DUEDATE.
            string vadegunu = "0", tarih = "01.01.2000";
            double vat, productSum, discountSum, breaktotal, currTotal, total, discountTotal1, discountTotal2, discount1, discount2;
            vat = productSum = discountSum = breaktotal = currTotal = total = discountTotal1 = discountTotal2 = discount1 = discount2 = 0;
            string sTaxOffice = "", sTaxNo = "", sTaxCity = "";
            sqlParams.Clear();
            // Only the first package's ORDERSID is consulted, so due terms, tax data and order
            // discounts come from that one order even if other packages belong to different
            // orders; an empty dspaketList makes Rows[0] throw and the method returns 0.
            AddParams_(sqlParams, "ORDERSID", dspaketList.Rows[0]["ORDERSID"]);
            AddParams_(sqlParams, "COMPANYID", Companyid);
            using (DataTable dsTemp = GetDataTableForParams_("SELECT DUEDATE,DUEDAY,VATSUM, PRODUCTSUM, DISCOUNTSUM, BREAKTOTAL, CURRTOTAL, TOTAL, DISCOUNTTOTAL1, DISCOUNTTOTAL2,DISCOUNT1,DISCOUNT2,TAXOFFICE,TAXNO,TAXCITY FROM ORDERS WHERE RECEIPTID=@ORDERSID AND COMPANYID=@COMPANYID", sqlParams))
            {
                if (dsTemp.Rows.Count > 0)
                {
                    vadegunu = dsTemp.Rows[0]["DUEDAY"].ToString();
                    tarih = dsTemp.Rows[0]["DUEDATE"].ToString();
                    vat = StrToFloat(dsTemp.Rows[0]["VATSUM"].ToString());
                    productSum = StrToFloat(dsTemp.Rows[0]["PRODUCTSUM"].ToString());
                    discountSum = StrToFloat(dsTemp.Rows[0]["DISCOUNTSUM"].ToString());
                    breaktotal = StrToFloat(dsTemp.Rows[0]["BREAKTOTAL"].ToString());
                    currTotal = StrToFloat(dsTemp.Rows[0]["CURRTOTAL"].ToString());
                    total = StrToFloat(dsTemp.Rows[0]["TOTAL"].ToString());
                    discountTotal1 = StrToFloat(dsTemp.Rows[0]["DISCOUNTTOTAL1"].ToString());
                    discountTotal2 = StrToFloat(dsTemp.Rows[0]["DISCOUNTTOTAL2"].ToString());
                    discount1 = StrToFloat(dsTemp.Rows[0]["DISCOUNT1"].ToString());
                    discount2 = StrToFloat(dsTemp.Rows[0]["DISCOUNT2"].ToString());
                    // The tax office, number and city are copied onto the invoice header so it
                    // carries the same tax identity as the order.
                    sTaxOffice = dsTemp.Rows[0]["TAXOFFICE"].ToString();
                    sTaxNo = dsTemp.Rows[0]["TAXNO"].ToString();
                    sTaxCity = dsTemp.Rows[0]["TAXCITY"].ToString();
                }
            }
            // Invoice tablosuna Kayıt Yapılıyor

            ArrayList arraylist = new ArrayList();
            AddParams_(arraylist, "COMPANYID", Companyid);
            AddParams_(arraylist, "CPERIODID", Cperiodid);
            AddParams_(arraylist, "ACTID", nACTID);
            // nROOTID becomes the new invoice's RECEIPTID and is reused as the key for its lines,
            // serial transactions, account and order transactions, delivery transactions and as
            // the return value.
            int nROOTID = GetTableMaxValue_("INVOICE", "RECEIPTID");
            AddParams_(arraylist, "RECEIPTID", nROOTID);
            // ROOTRECEIPTNO is the visible receipt number, copied onto serial, account and order
            // transactions as their root receipt number.
            string ROOTRECEIPTNO = GetLastEvrakFisNo_(RL.SatisFatura_101, anReceiptType);
            AddParams_(arraylist, "RECEIPTNO", ROOTRECEIPTNO);
            AddParams_(arraylist, "TRANSDATE", GetDate());
            AddParams_(arraylist, "TRANSTYPE", RL.SatisFatura_101);
            AddParams_(arraylist, "INSERTDATE", System.DateTime.Now);
            AddParams_(arraylist, "STATUS", 2);
            AddParams_(arraylist, "CURRCODE", SystemDoviz);
            AddParams_(arraylist, "CURREXC", 1);
            // time is captured once so the header date, serial transaction dates, warranty start
            // and delivery transaction dates all share the same moment.
            DateTime time = GetDate();
            AddParams_(arraylist, "TRANSDATE", time);
            AddParams_(arraylist, "CURRDATE", GetDate());
            AddParams_(arraylist, "DEPOTID", DepotID);
            AddParams_(arraylist, "RECEIPTTYPE", anReceiptType);
            AddParams_(arraylist, "PAYMENTTYPE", 5000);
            AddParams_(arraylist, "DUEDAY", 1);
            AddParams_(arraylist, "DUEDATE", time.AddDays(1));
            AddParams_(arraylist, "DESCRIPTION", Deviceid + " Nolu Term.");
            AddParams_(arraylist, "GROUPCODE", GrupKod);
            AddParams_(arraylist, "DUEDAY", StrToInt(vadegunu));
            AddParams_(arraylist, "DUEDATE", System.DateTime.Parse(tarih));
            AddParams_(arraylist, "TAXOFFICE", sTaxOffice);
            AddParams_(arraylist, "TAXNO", sTaxNo);
            AddParams_(arraylist, "TAXCITY", sTaxCity);

            // The header is inserted without amounts; VATSUM, PRODUCTSUM and the other totals are
            // filled in by the UPDATE that runs after every line has been stored.
            InsertTable_("INVOICE", arraylist);
            // Invoice item Tablosuna Kayıt Yapılıyor
           
            int nItemNoSequence = 0;
            for (int i = 0; i < dspaketList.Rows.Count; i++)
            {
                DataRow dspackageRow = dspaketList.Rows[i];
                nItemNoSequence++;
                sqlParams.Clear();
                // Only the package id is bound here; CompPeriodWhere supplies the company and
                // period filter of the unmerged query.
                AddParams_(sqlParams, "PPACKAGEID", dspackageRow["PPACKAGEID"]);
                string prodsql = "SELECT ITEMNO,STOCKID,STOCKNO,STOCKNAME,QUANTITY,ORDERSID,ORDERSITEMNO,STOCKLOTSID FROM VE_PPACKAGEITEM WHERE " + CompPeriodWhere() +
                " AND PPACKAGEID=@PPACKAGEID";
                if (mergeOrder) // paket icinde ayni stoktan birden fazla var ise toplusu bir kere onaycak faturaya
                {
                    // The merged query sums QUANTITY per stock and source order line and filters
                    // company and period inline; it returns no ITEMNO or STOCKLOTSID, which the
                    // loop below does not read.
                    prodsql = "SELECT STOCKID,STOCKNO,STOCKNAME,SUM(QUANTITY) AS QUANTITY,ORDERSID,ORDERSITEMNO FROM VE_PPACKAGEITEM "+
                        " WHERE COMPANYID=" + Companyid + " AND CPERIODID=" + Cperiodid + " AND PPACKAGEID=@PPACKAGEID" +
                        " GROUP BY STOCKID,STOCKNO,STOCKNAME,ORDERSID,ORDERSITEMNO ";
                }
                using (DataTable dsProduct = GetDataTableForParams_(prodsql, sqlParams))
                {
                    for (int j = 0; j < dsProduct.Rows.Count; j++)
                    {
                        // ORDERSID and ORDERSITEMNO link the package line to the order line whose
                        // price, VAT and currency are copied onto the invoice line.
                        string nAnaRecNo = dsProduct.Rows[j]["ORDERSID"].ToString();
                        string nAnaItemNo = dsProduct.Rows[j]["ORDERSITEMNO"].ToString();
                        // When the package line has no order link ("0"), the first checked row in
                        // dsSeciliSiparisListe with the same STOCKID supplies RECEIPTID and
                        // ITEMNO; with no match both stay "0" and the order-line lookup below
                        // finds nothing.
                        if (nAnaRecNo == "0" || nAnaItemNo == "0")
                        {
                            DataRow[] rows = dsSeciliSiparisListe.Select("(STOCKID = " + dsProduct.Rows[j]["STOCKID"].ToString() + ") AND CHECKCOL=True");
                            if (rows.Length > 0)
                            {
                                nAnaRecNo = rows[0]["RECEIPTID"].ToString();
                                nAnaItemNo = rows[0]["ITEMNO"].ToString();
                            }
                        }
                        sqlParams.Clear();
                        AddParams_(sqlParams, "RECEIPTID", StrToInt(nAnaRecNo));
                        AddParams_(sqlParams, "ITEMNO", StrToInt(nAnaItemNo));
                        AddParams_(sqlParams, "STOCKID", dsProduct.Rows[j]["STOCKID"]);
                        // The order line must also match STOCKID, so a link pointing at a line for
                        // a different stock yields no row.
                        using (DataTable asubDt = GetDataTableForParams_("SELECT * FROM ORDERSITEM WHERE COMPANYID = " + Companyid + " AND CPERIODID =" +
                        Cperiodid + " AND RECEIPTID=@RECEIPTID AND ITEMNO=@ITEMNO AND STOCKID=@STOCKID", sqlParams))
                        {
                            // Without a matching order line drItem stays null and the invoice line
                            // gets only stock, description, depot and quantity, with no price, VAT
                            // or currency columns.
                            DataRow drItem = null;
                            if (asubDt.Rows.Count > 0) drItem = asubDt.Rows[0];
                            double amount = 0;
                            double amount2 = 0;
                            // With merging on this is the summed quantity of the stock and order
                            // line within the package.
                            amount = StrToFloat(dsProduct.Rows[j]["QUANTITY"].ToString());
                            arraylist.Clear();
                            AddParams_(arraylist, "COMPANYID", Companyid);
                            AddParams_(arraylist, "CPERIODID", Cperiodid);
                            AddParams_(arraylist, "RECEIPTID", nROOTID);
                            AddParams_(arraylist, "ITEMNO", nItemNoSequence);
                            AddParams_(arraylist, "STOCKID", dsProduct.Rows[j]["STOCKID"]);
                            AddParams_(arraylist, "DESCRIPTION", dsProduct.Rows[j]["STOCKNAME"]);
                            AddParams_(arraylist, "DEPOTID", DepotID);
                            AddParams_(arraylist, "QUANTITY", amount);
                            // amount2 is never changed from 0, so QUANTITY2 is always written as
                            // 0.
                            AddParams_(arraylist, "QUANTITY2", amount2);
                            if (drItem != null)
                            {
                                AddParams_(arraylist, "PRICE", drItem["CURRPRICE"]);
                                AddParams_(arraylist, "TOTAL", amount * StrToFloat(drItem["CURRPRICE"].ToString()));
                                AddParams_(arraylist, "VAT", drItem["VAT"]);
                                AddParams_(arraylist, "VATINOUT", drItem["VATINOUT"]);
                                AddParams_(arraylist, "CURRCODE", drItem["CURRCODE"]);
                                AddParams_(arraylist, "CURREXC", drItem["CURREXC"]);
                                AddParams_(arraylist, "CURRDATE", drItem["CURRDATE"]);
                                AddParams_(arraylist, "CURRPRICE", drItem["CURRPRICE"]);
                                AddParams_(arraylist, "CURRTOTAL", amount * StrToFloat(drItem["CURRPRICE"].ToString()));
                                // The discount is prorated: the order line's DISCOUNTTOTAL divided
                                // by its ordered QUANTITY, times the invoiced amount. Example:
                                // CURRPRICE 10, order DISCOUNTTOTAL 6 over QUANTITY 3 and amount 2
                                // give TOTAL 20 and DISCOUNTTOTAL 4.
                                AddParams_(arraylist, "DISCOUNTTOTAL", StrToFloat(drItem["DISCOUNTTOTAL"].ToString()) / StrToFloat(drItem["QUANTITY"].ToString()) * amount);
                                // Continuing the example: NETTOTAL = 2 × (10 − 2) = 16, NETPRICE =
                                // 16 / 2 = 8, and with VAT 18 the VATTOTAL below is 16 × 18 / 100
                                // = 2.88.
                                double toplam = amount * (StrToFloat(drItem["CURRPRICE"].ToString()) - StrToFloat(drItem["DISCOUNTTOTAL"].ToString()) / StrToFloat(drItem["QUANTITY"].ToString()));
                                AddParams_(arraylist, "NETTOTAL", toplam);
                                AddParams_(arraylist, "NETPRICE", (amount * (StrToFloat(drItem["CURRPRICE"].ToString()) - (StrToFloat(drItem["DISCOUNTTOTAL"].ToString()) / StrToFloat(drItem["QUANTITY"].ToString())))) / amount);
                                AddParams_(arraylist, "VATTOTAL", amount * (StrToFloat(drItem["CURRPRICE"].ToString()) - (StrToFloat(drItem["DISCOUNTTOTAL"].ToString()) / StrToFloat(drItem["QUANTITY"].ToString()))) * StrToFloat(drItem["VAT"].ToString()) / 100);
                                AddParams_(arraylist, "DISCOUNT1", drItem["DISCOUNT1"]);
                                AddParams_(arraylist, "DISCOUNT2", drItem["DISCOUNT2"]);
                                AddParams_(arraylist, "DISCOUNT3", drItem["DISCOUNT3"]);
                                AddParams_(arraylist, "DISCOUNT4", drItem["DISCOUNT4"]);
                                AddParams_(arraylist, "DISCOUNT5", drItem["DISCOUNT5"]);
                                AddParams_(arraylist, "UNITID", drItem["UNITID"]);
                            }

                            AddParams_(arraylist, "INSERTDATE", System.DateTime.Now);
                            // GLBALERTID takes the ACTID of the package row this line came from.
                            AddParams_(arraylist, "GLBALERTID", dspackageRow["ACTID"]);
                            // EDITUSERID and INSERTUSERID hold the source order ITEMNO and
                            // RECEIPTID; the order-transaction loop further down reads them back
                            // from INVOICEITEM to find which order line each invoice line fulfils,
                            // so changing what goes into these columns breaks that link.
                            AddParams_(arraylist, "EDITUSERID", StrToInt(nAnaItemNo));
                            AddParams_(arraylist, "INSERTUSERID", StrToInt(nAnaRecNo));
                            InsertTable_("INVOICEITEM", arraylist);
                            nItemNoSequence++;
                        }
                    }
                }
                sqlParams.Clear();
                AddParams_(sqlParams, "PPACKAGEID", dspackageRow["PPACKAGEID"]);
                // A second pass over the same package reads every item unmerged, including
                // STOCKSERIESID, so each serial-numbered unit is recorded on its own.
                prodsql = "SELECT ITEMNO,STOCKID,STOCKNO,STOCKNAME,QUANTITY,ORDERSID,ORDERSITEMNO,STOCKLOTSID,STOCKSERIESID FROM VE_PPACKAGEITEM WHERE " + CompPeriodWhere() +
                    " AND PPACKAGEID=@PPACKAGEID";
                using (DataTable dsProduct = GetDataTableForParams_(prodsql, sqlParams))
                {
                    for (int j = 0; j < dsProduct.Rows.Count; j++)
                    {
                        // Rows whose STOCKSERIESID is "0" carry no serial number and are skipped.
                        if (dsProduct.Rows[j]["STOCKSERIESID"].ToString() != "0")
                        {
                            arraylist.Clear();
                            AddParams_(arraylist, "COMPANYID", Companyid);
                            AddParams_(arraylist, "CPERIODID", Cperiodid);
                            AddParams_(arraylist, "STOCKID", dsProduct.Rows[j]["STOCKID"]);
                            AddParams_(arraylist, "STOCKSERIESID", dsProduct.Rows[j]["STOCKSERIESID"]);
                            AddParams_(arraylist, "TRANSDATE", time);
                            AddParams_(arraylist, "DEPOTID", DepotID);
                            AddParams_(arraylist, "ACTID", nACTID);
                            AddParams_(arraylist, "ROOT", "101");
                            AddParams_(arraylist, "ROOTID", nROOTID);
                            AddParams_(arraylist, "ROOTRECEIPTNO", ROOTRECEIPTNO);
                            AddParams_(arraylist, "ENTRYEXIT", 2);
                            AddParams_(arraylist, "INSERTDATE", System.DateTime.Now);

                            // The warranty of each serial unit starts on the invoice time captured
                            // above.
                            AddParams_(arraylist, "WARRANTYSTART", time);
                            sqlParams.Clear();
                            AddParams_(sqlParams, "STOCKID", dsProduct.Rows[j]["STOCKID"]);
                            using (DataTable dsTemp = GetDataTableForParams_("SELECT WARRANTY,WARRANTYTYPE FROM STOCK WHERE COMPANYID=" + Companyid + " AND STOCKID=@STOCKID", sqlParams))
                            {
                                if (dsTemp.Rows.Count > 0)
                                {
                                    // If the stock has no warranty length or type (empty or 0),
                                    // WARRANTYEND defaults to two years after time; if the STOCK
                                    // row is missing, no WARRANTYEND is added at all.
                                    if ((dsTemp.Rows[0]["WARRANTY"].ToString() == "" || dsTemp.Rows[0]["WARRANTY"].ToString() == "0") || (dsTemp.Rows[0]["WARRANTYTYPE"].ToString() == "" || dsTemp.Rows[0]["WARRANTYTYPE"].ToString() == "0"))
                                        AddParams_(arraylist, "WARRANTYEND", time.AddYears(2));
                                    else
                                    {
                                        int nWarrantyType = StrToInt(dsTemp.Rows[0]["WARRANTYTYPE"].ToString());
                                        int nWarranty = StrToInt(dsTemp.Rows[0]["WARRANTY"].ToString());
                                        // Type 1300 counts WARRANTY in days, 1301 in months and
                                        // 1302 in years; for example WARRANTY 6 with type 1301
                                        // ends six months after time. Any other type leaves
                                        // WARRANTYEND unset.
                                        if (nWarrantyType == 1300)
                                            AddParams_(arraylist, "WARRANTYEND", time.AddDays(nWarranty));
                                        else if (nWarrantyType == 1301)
                                            AddParams_(arraylist, "WARRANTYEND", time.AddMonths(nWarranty));
                                        else if (nWarrantyType == 1302)
                                            AddParams_(arraylist, "WARRANTYEND", time.AddYears(nWarranty));
                                    }
                                }
                            }
                            InsertTable_("STOCKSERIESTRANS", arraylist);
                            sqlParams.Clear();
                            AddParams_(sqlParams, "STOCKSERIESID", dsProduct.Rows[j]["STOCKSERIESID"]);
                            // After its transaction is written, the serial record's STATUS is set
                            // to 3.
                            RunCommand_("UPDATE STOCKSERIES SET STATUS = 3 WHERE COMPANYID = " + Companyid + " AND STOCKSERIESID=@STOCKSERIESID", sqlParams);
                        }
                    }
                }
            }

            // Satır Totali
            DataTable dss = GetDataTable_("SELECT * FROM INVOICEITEM WHERE " + CompPeriodWhere() + " AND RECEIPTID=" + nROOTID.ToString());
            // Başlık güncelleme
            arraylist.Clear();
            // Failures from here on (header totals, account, order, stock and delivery posting)
            // are logged with the "BaslikHesapla" prefix and return 0 instead of the invoice id.
            try
            {
                double tutar = 0, vatTutar = 0, isktoplami = 0, anToplam = 0;
                DataRow dr = null;
                // dss holds every line just stored for this invoice, so header totals are rebuilt
                // from those lines rather than taken from the order.
                for (int i = 0; i < dss.Rows.Count; i++)
                {
                    dr = dss.Rows[i];
                    tutar += StrToFloat(dr["TOTAL"].ToString());
                    // VAT is summed only for lines whose VATINOUT reads "False"; lines with any
                    // other value, such as "True" or empty, add nothing to vatTutar.
                    if (dr["VATINOUT"].ToString() == "False")
                        vatTutar += StrToFloat(dr["VATTOTAL"].ToString());
                    isktoplami += StrToFloat(dr["DISCOUNTTOTAL"].ToString());
                    anToplam += StrToFloat(dr["CURRTOTAL"].ToString());
                }
                arraylist.Clear();
                AddParams_(arraylist, "VATSUM", vatTutar);
                AddParams_(arraylist, "PRODUCTSUM", tutar);
                AddParams_(arraylist, "DISCOUNTSUM", isktoplami);
                // Example with line totals 20, VAT 2.88 and discount 4: BREAKTOTAL becomes 16, and
                // CURRTOTAL and TOTAL both become 18.88.
                AddParams_(arraylist, "BREAKTOTAL", tutar - isktoplami);
                AddParams_(arraylist, "CURRTOTAL", tutar + vatTutar - isktoplami);
                AddParams_(arraylist, "TOTAL", tutar + vatTutar - isktoplami);
                // The order-level discount figures read from the first package's order are copied
                // as they are, not recomputed from the lines.
                AddParams_(arraylist, "DISCOUNTTOTAL1", discountTotal1);
                AddParams_(arraylist, "DISCOUNTTOTAL2", discountTotal2);
                AddParams_(arraylist, "DISCOUNT1", discount1);
                AddParams_(arraylist, "DISCOUNT2", discount2);
                RunCommand_("UPDATE INVOICE SET VATSUM=@VATSUM,PRODUCTSUM=@PRODUCTSUM,DISCOUNTSUM=@DISCOUNTSUM,BREAKTOTAL=@BREAKTOTAL,CURRTOTAL=@CURRTOTAL,TOTAL=@TOTAL,DISCOUNTTOTAL1=@DISCOUNTTOTAL1,DISCOUNTTOTAL2=@DISCOUNTTOTAL2,DISCOUNT1=@DISCOUNT1,DISCOUNT2=@DISCOUNT2 WHERE " + CompPeriodWhere() + " AND RECEIPTID=" + nROOTID.ToString(), arraylist);
                // Cari Hesap Hareket Kaydı
                ActTrans anactTrans = new ActTrans();
                // The account to debit is taken from the first package's ACTID, not from the
                // nACTID written on the invoice header.
                anactTrans.ActId = StrToInt(dspaketList.Rows[0]["ACTID"].ToString());
                anactTrans.TransDate = GetDate();
                anactTrans.TransType = 0;
                anactTrans.Debit = 0;
                anactTrans.Credit = 0;
                anactTrans.TransType = 3522;
                // The debit equals the header TOTAL, so the account is charged the net amount
                // including VAT.
                anactTrans.Debit = tutar + vatTutar - isktoplami;
                arraylist.Clear();
                AddParams_(arraylist, "COMPANYID", Companyid);
                AddParams_(arraylist, "CPERIODID", Cperiodid);
                AddParams_(arraylist, "ACTID", anactTrans.ActId);
                AddParams_(arraylist, "TRANSDATE", anactTrans.TransDate);
                // The new account transaction's ItemNo is one past the highest ItemNo already
                // present for the same company, period, account and transaction date.
                dsTemp = GetDataTableForParams_("SELECT MAX(ITEMNO) ITEMNO FROM ACTTRANS WHERE COMPANYID = @COMPANYID " +
                " AND CPERIODID = @CPERIODID " +
                " AND ACTID = @ACTID" +
                " AND TRANSDATE = @TRANSDATE", arraylist);
                anactTrans.ItemNo = StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1;
                anactTrans.Description = Deviceid + " Nolu Term.den Fatura";
                anactTrans.EmployeeId = 0;
                anactTrans.CurrCode = SystemDoviz;
                anactTrans.CurrDate = GetDate();
                anactTrans.CurrExc = 1;
                anactTrans.DepotId = DepotID;
                anactTrans.CurrDebit = anactTrans.Debit;
                anactTrans.CurrCredit = anactTrans.Credit;
                anactTrans.Root = RL.SatisFatura_101;
                anactTrans.RootId = nROOTID;
                anactTrans.RootReceiptItemNo = 1;
                anactTrans.RootReceiptNo = ROOTRECEIPTNO;
                AddActTrans(anactTrans);
                // Each stored invoice line is traced back to its order line through INSERTUSERID
                // (order RECEIPTID) and EDITUSERID (order ITEMNO).
                for (int j = 0; j < dss.Rows.Count; j++)
                {
                    arraylist.Clear();
                    AddParams_(arraylist, "RECEIPTID", dss.Rows[j]["INSERTUSERID"]);
                    // TransItemNo is one past the highest TRANSITEMNO already recorded for that
                    // order.
                    dsTemp = GetDataTableForParams_("SELECT MAX(TRANSITEMNO) ITEMNO FROM ORDERSTRANS WHERE " + CompPeriodWhere() + " AND RECEIPTID = @RECEIPTID", arraylist);
                    OrdersTrans tmpordersTrans = new OrdersTrans();
                    tmpordersTrans.ReceiptId = StrToInt(dss.Rows[j]["INSERTUSERID"].ToString());
                    tmpordersTrans.ItemNo = StrToInt(dss.Rows[j]["EDITUSERID"].ToString());
                    tmpordersTrans.Root = RL.SatisFatura_101;
                    tmpordersTrans.RootId = nROOTID;
                    tmpordersTrans.TransItemNo = StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1;
                    tmpordersTrans.RootReceiptNo = ROOTRECEIPTNO;
                    // The invoice line's ITEMNO is passed as text to identify which invoice line
                    // fulfilled the order line.
                    tmpordersTrans.RootReceiptItemNo = dss.Rows[j]["ITEMNO"].ToString();
                    tmpordersTrans.Quantity = StrToFloat(dss.Rows[j]["QUANTITY"].ToString());
                    tmpordersTrans.Quantity2 = StrToFloat(dss.Rows[j]["QUANTITY2"].ToString());
                    tmpordersTrans.Quantity3 = StrToFloat(dss.Rows[j]["QUANTITY3"].ToString());
                    tmpordersTrans.TransDate = GetDate();
                    AddOrdersTrans(tmpordersTrans, "ORDERS");
                    dsTemp = GetDataTable_("SELECT QUANTITY,ISNULL(DQUANTITY,0) AS DQUANTITY FROM ORDERSITEM WHERE " + CompPeriodWhere() + " AND RECEIPTID = " + tmpordersTrans.ReceiptId + " AND ITEMNO=" + tmpordersTrans.ItemNo);
                    if (dsTemp.Rows.Count > 0)
                    {
                        arraylist.Clear();
                        // Remaining = ordered − already delivered − this invoice's quantity.
                        // Ordered 10, delivered 7 and invoiced 3 gives 0, so the line is closed
                        // with STATUS 3 and DQUANTITY becomes 10; invoiced 2 leaves 1, so only
                        // DQUANTITY rises to 9.
                        if (((StrToFloat(dsTemp.Rows[0]["QUANTITY"].ToString())) - StrToFloat(dsTemp.Rows[0]["DQUANTITY"].ToString()) - tmpordersTrans.Quantity) <= 0)
                        {
                            AddParams_(arraylist, "COMPANYID", Companyid);
                            AddParams_(arraylist, "CPERIODID", Cperiodid);
                            AddParams_(arraylist, "RECEIPTID", tmpordersTrans.ReceiptId);
                            AddParams_(arraylist, "ITEMNO", tmpordersTrans.ItemNo);
                            AddParams_(arraylist, "DQUANTITY", tmpordersTrans.Quantity);
                            RunCommand_("UPDATE ORDERSITEM SET STATUS = 3, DQUANTITY=ISNULL(DQUANTITY,0)+@DQUANTITY "
                            + " WHERE COMPANYID=@COMPANYID AND CPERIODID=@CPERIODID AND RECEIPTID=@RECEIPTID AND ITEMNO=@ITEMNO", arraylist);
                        }
                        else
                        {
                            AddParams_(arraylist, "COMPANYID", Companyid);
                            AddParams_(arraylist, "CPERIODID", Cperiodid);
                            AddParams_(arraylist, "RECEIPTID", tmpordersTrans.ReceiptId);
                            AddParams_(arraylist, "ITEMNO", tmpordersTrans.ItemNo);
                            AddParams_(arraylist, "DQUANTITY", tmpordersTrans.Quantity);
                            RunCommand_("UPDATE ORDERSITEM SET DQUANTITY=ISNULL(DQUANTITY,0)+@DQUANTITY WHERE COMPANYID=@COMPANYID AND CPERIODID=@CPERIODID AND RECEIPTID=@RECEIPTID AND ITEMNO=@ITEMNO", arraylist);
                        }
                    }
                    // The order header is set to STATUS 3 only once none of its lines is still at
                    // STATUS 2.
                    dsTemp = GetDataTable_("SELECT STATUS FROM ORDERSITEM WHERE " + CompPeriodWhere() + " AND RECEIPTID = " + tmpordersTrans.ReceiptId + " AND STATUS=2");
                    if (dsTemp.Rows.Count == 0)
                        RunCommand_("UPDATE ORDERS SET STATUS = 3 WHERE " + CompPeriodWhere() + " AND RECEIPTID=" + tmpordersTrans.ReceiptId, null);
                    // Each invoice line also gets a stock movement through
                    // PaketStokHareketOlustur, numbered j + 1 and charged to the first package's
                    // account, and UPDATESTOCKALL is then executed for that line's stock.
                    PaketStokHareketOlustur(dss.Rows[j], RL.SatisFatura_101, nROOTID, ROOTRECEIPTNO, j + 1, StrToInt(dspaketList.Rows[0]["ACTID"].ToString()), DepotID, 3521, false);
                    sqlParams.Clear();
                    AddParams_(sqlParams, "STOCKID", dss.Rows[j]["STOCKID"]);
                    RunCommand_("EXEC UPDATESTOCKALL " + Companyid + ", @STOCKID, 0", sqlParams);
                }
                // Every item of the delivery given by deliveryID gets a PDELIVERYTRANS row
                // pointing at this invoice; if the delivery has no items, nothing is written.
                DataTable dsDeliveryItems = GetDataTable_("SELECT * FROM PDELIVERYITEM WHERE " + CompPeriodWhere() + " AND PDELIVERYID=" + deliveryID.ToString());
                for (int k = 0; k < dsDeliveryItems.Rows.Count; k++)
                {
                    arraylist.Clear();
                    AddParams_(arraylist, "RECEIPTID", deliveryID);
                    AddParams_(arraylist, "TRANSDATE", time);
                    // The new delivery transaction's ITEMNO is one past the highest already
                    // present for this delivery on the same date.
                    dsTemp = GetDataTableForParams_("SELECT MAX(ITEMNO) ITEMNO FROM PDELIVERYTRANS WHERE " + CompPeriodWhere() + " AND TRANSDATE = @TRANSDATE AND RECEIPTID = @RECEIPTID", arraylist);
                    arraylist.Clear();
                    AddParams_(arraylist, "COMPANYID", Companyid);
                    AddParams_(arraylist, "CPERIODID", Cperiodid);
                    AddParams_(arraylist, "RECEIPTID", deliveryID);
                    AddParams_(arraylist, "ROOT", RL.SatisFatura_101);
                    AddParams_(arraylist, "ROOTID", nROOTID);
                    // Here ROOTRECEIPTNO holds the invoice's RECEIPTID as text, not the receipt
                    // number stored in ROOTRECEIPTNO elsewhere.
                    AddParams_(arraylist, "ROOTRECEIPTNO", nROOTID.ToString());
                    AddParams_(arraylist, "ROOTRECEIPTITEMNO", dsDeliveryItems.Rows[k]["ITEMNO"]);
                    AddParams_(arraylist, "ITEMNO", StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1);
                    AddParams_(arraylist, "TRANSITEMNO", 1);
                    AddParams_(arraylist, "TRANSDATE", time);
                    AddParams_(arraylist, "QUANTITY", dsDeliveryItems.Rows[k]["QUANTITY"]);
                    AddParams_(arraylist, "QUANTITYTRANS", 0);
                    InsertTable_("PDELIVERYTRANS", arraylist);
                }
            }
            catch (Exception ifex)
            {
                WriteLog("BaslikHesapla" + ifex.Message);
                return 0;
            }
            // The invoice RECEIPTID is returned only after every posting step has run without an
            // exception.
            return nROOTID;
        }
        catch (Exception ex)
        {
            WriteLog("PaketFaturaOlustur" + ex.Message);
            return 0;
        }
    }
}
