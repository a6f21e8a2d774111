/*
 * Turns a package delivery into a sales delivery note. It reads the delivery's package lines and
 * inserts one DELIVERY header and its DELIVERYITEM lines, priced from the matching order lines. It
 * then records serial-number movements and recomputes the header totals from the inserted lines.
 * For each line it posts delivery and order transactions, advances the order line's delivered
 * quantity and status, and creates stock and lot movements. The new DELIVERY RECEIPTID is
 * returned, or 0 when there is nothing to deliver or any step throws.
 */
using System;
using System.Data;
using System.Collections;

    public partial class lorvilioLib
    {
        #region fonksiyonlar
        /// <summary>
        /// dspaketList supplies only the order id of its first row, which is used for the header.
        /// dsSeciliSiparisListe is searched by STOCKID and CHECKCOL to find an order line when a
        /// package line has none. ReceiptType is the document type used for numbering unless a
        /// company default replaces it. Returns the new delivery id, or 0 on empty input or any
        /// exception.
        /// </summary>
        public int PaketIrsaliyeOlustur(DataTable dspaketList, int pdeliveryID, int actID, int ReceiptType, int DepotID, DataTable dsSeciliSiparisListe)
        {
            try
            {
                // When this parameter is on, package lines are merged per stock and order line
                // before insertion (see the grouped query below).
                bool isUseonlyOneItemLine = GetServerParamValue("YESNO_MERGESAMESTOCKORD_102");

                // These package delivery item rows act as an emptiness check. Later, their
                // INSERTUSERID is read by the same index as the inserted item lines.
                DataTable dspaketList2 = GetDataTable_("SELECT PDELIVERYID,ITEMNO,STOCKID,STOCKNAME,QUANTITY,GLBALERTID,EDITUSERID,INSERTUSERID FROM VE_PDELIVERYITEM WHERE " + CompPeriodWhere() +
                                            " AND PDELIVERYID=" + pdeliveryID);

                // With no package delivery items, nothing is written and 0 is returned.
                if (dspaketList2.Rows.Count == 0)
                    return 0;

                // If the company has a default document type under root 102, it overrides the
                // ReceiptType argument before the receipt number is drawn.
                using (DataTable dtemp = GetDataTable_("SELECT DOCUMENTTYPEID FROM DOCUMENTTYPE WHERE ROOT=102 AND DEFAULTDOCUMENTTYPE=1 AND COMPANYID=" + Companyid))
                {
                    if (dtemp != null)
                        if (dtemp.Rows.Count > 0)
                            ReceiptType = StrToInt(dtemp.Rows[0]["DOCUMENTTYPEID"].ToString());
                }

                string sqlcls;
                ArrayList p = new ArrayList();
                ArrayList sp = new ArrayList();
                #region delivery başlık
                AddParams_(p, "COMPANYID", Companyid);
                AddParams_(p, "CPERIODID", Cperiodid);
                AddParams_(p, "ACTID", actID);
                // deliveryid becomes the DELIVERY key and is reused below as the DELIVERYITEM
                // RECEIPTID, as ROOTID on series and transaction rows, and as the return value.
                int deliveryid = GetTableMaxValue_("DELIVERY", "RECEIPTID");
                AddParams_(p, "RECEIPTID", deliveryid);
                // The receipt number depends on the document type chosen above. It is stored on
                // the header and repeated on every series and transaction row as ROOTRECEIPTNO.
                string fisno = GetLastEvrakFisNo_(RL.SatisIrsaliye_102, ReceiptType);
                AddParams_(p, "RECEIPTNO", fisno);
                AddParams_(p, "TRANSDATE", GetDate());
                AddParams_(p, "TRANSTYPE", RL.SatisIrsaliye_102);
                AddParams_(p, "INSERTDATE", DateTime.Now);
                AddParams_(p, "STATUS", 2);
                AddParams_(p, "CURRCODE", SystemDoviz);
                AddParams_(p, "CURREXC", 1);
                // transdate is captured once so that the header, series rows, warranty dates and
                // delivery transactions share the same date.
                DateTime transdate = GetDate();
                AddParams_(p, "TRANSDATE", transdate);
                AddParams_(p, "CURRDATE", GetDate());
                AddParams_(p, "DEPOTID", DepotID);
                AddParams_(p, "PAYMENTTYPE", 5000);
                string duedate = "0", duedatestri = "01.01.2000";
                // These start at zero and are filled from the first order's header. Only the four
                // discount values are written back later; the sums are recomputed from the lines.
                double vatsum = 0, productsum = 0, discountsum = 0, breaktotal = 0, currtotal = 0, total = 0, discounttotal1 = 0, discounttotal2 = 0, discount1 = 0, discount2 = 0;

                sp.Clear();
                // Only the first row of dspaketList is read. An empty table throws here, and the
                // outer catch returns 0.
                AddParams_(sp, "ORDERSID", dspaketList.Rows[0]["ORDERSID"]);
                using (DataTable dtemp = GetDataTableForParams_("SELECT DUEDATE,DUEDAY,VATSUM, PRODUCTSUM, DISCOUNTSUM, BREAKTOTAL, CURRTOTAL, TOTAL, DISCOUNTTOTAL1, DISCOUNTTOTAL2,DISCOUNT1,DISCOUNT2,DESCRIPTION,DESCRIPTION1,DESCRIPTION2,SPECCODE1,SPECCODE2 FROM ORDERS WHERE RECEIPTID=@ORDERSID AND COMPANYID=" + Companyid, sp))
                {
                    // If the order is not found, the header is inserted without descriptions or
                    // special codes and the discounts stay 0.
                    if (dtemp.Rows.Count > 0)
                    {
                        duedate = dtemp.Rows[0]["DUEDAY"].ToString();
                        duedatestri = dtemp.Rows[0]["DUEDATE"].ToString();
                        vatsum = StrToFloat(dtemp.Rows[0]["VATSUM"].ToString());
                        productsum = StrToFloat(dtemp.Rows[0]["PRODUCTSUM"].ToString());
                        discountsum = StrToFloat(dtemp.Rows[0]["DISCOUNTSUM"].ToString());
                        breaktotal = StrToFloat(dtemp.Rows[0]["BREAKTOTAL"].ToString());
                        currtotal = StrToFloat(dtemp.Rows[0]["CURRTOTAL"].ToString());
                        total = StrToFloat(dtemp.Rows[0]["TOTAL"].ToString());
                        discounttotal1 = StrToFloat(dtemp.Rows[0]["DISCOUNTTOTAL1"].ToString());
                        discounttotal2 = StrToFloat(dtemp.Rows[0]["DISCOUNTTOTAL2"].ToString());
                        discount1 = StrToFloat(dtemp.Rows[0]["DISCOUNT1"].ToString());
                        discount2 = StrToFloat(dtemp.Rows[0]["DISCOUNT2"].ToString());

                        AddParams_(p, "DESCRIPTION", dtemp.Rows[0]["DESCRIPTION"].ToString());
                        AddParams_(p, "DESCRIPTION1", dtemp.Rows[0]["DESCRIPTION1"].ToString());
                        AddParams_(p, "DESCRIPTION2", dtemp.Rows[0]["DESCRIPTION2"].ToString());
                        AddParams_(p, "SPECCODE1", dtemp.Rows[0]["SPECCODE1"].ToString());
                        AddParams_(p, "SPECCODE2", dtemp.Rows[0]["SPECCODE2"].ToString());
                    }
                }

                // The header is inserted before its lines, with totals to be filled in by the
                // UPDATE further down.
                InsertTable_("DELIVERY", p);
                #endregion
                #region delivery item ekle

                // Line numbers start at 1 and rise only after a successful insert, so they stay
                // contiguous.
                int itemno = 1;

                // The default query returns one row per package item on every package linked to
                // this package delivery through PDELIVERYPACK.
                sqlcls = "SELECT PP.ITEMNO, " +
                                            "PP.STOCKID, " +
                                            "PP.STOCKNO, " +
                                            "PP.STOCKNAME, " +
                                            "PP.QUANTITY, " +
                                            "PP.ORDERSID, " +
                                            "PP.ORDERSITEMNO " +
                                            "FROM VE_PPACKAGEITEM PP INNER JOIN PDELIVERYPACK PD ON PP.COMPANYID = PD.COMPANYID AND PP.PPACKAGEID = PD.PPACKAGEID " +
                                    "WHERE PP.COMPANYID=" + Companyid + " AND PP.CPERIODID=" + Cperiodid + " AND PD.PDELIVERYID=" + pdeliveryID;

                
                // In merge mode, rows are grouped by stock and order line with QUANTITY summed.
                // For example, two packages each holding 3 of the same stock for the same order
                // line give one row of 6. The package ITEMNO is dropped.
                if (isUseonlyOneItemLine)
                {
                    sqlcls = "SELECT PP.STOCKID, " +
                                            "PP.STOCKNO, " +
                                            "PP.STOCKNAME, " +
                                            "SUM(PP.QUANTITY) AS QUANTITY, " +
                                            "PP.ORDERSID, " +
                                            "PP.ORDERSITEMNO " +
                                            "FROM  VE_PPACKAGEITEM PP INNER JOIN PDELIVERYPACK PD ON PP.COMPANYID = PD.COMPANYID AND  PP.PPACKAGEID = PD.PPACKAGEID " +
                                    "WHERE PP.COMPANYID=" + Companyid + " AND PP.CPERIODID=" + Cperiodid + " AND PD.PDELIVERYID=" + pdeliveryID +
                                    " GROUP BY\tPP.STOCKID, PP.STOCKNO, PP.STOCKNAME, PP.ORDERSID, PP.ORDERSITEMNO";
                }
                String siparisId = "0";
                String siparisItemNo = "0";
                using (DataTable dtemp = GetDataTable_(sqlcls))
                {
                    for (int a = 0; a < dtemp.Rows.Count; a++)
                    {
                        siparisId = dtemp.Rows[a]["ORDERSID"].ToString();
                        siparisItemNo = dtemp.Rows[a]["ORDERSITEMNO"].ToString();
                        // A package line without an order reference takes the first checked row of
                        // the selected order list with the same STOCKID. If none matches, the "0"
                        // values are kept.
                        if (siparisId == "0" || siparisItemNo == "0")
                        {
                            // The STOCKID value is inserted directly into the DataTable filter
                            // expression.
                            DataRow[] rows = dsSeciliSiparisListe.Select("(STOCKID = " + dtemp.Rows[a]["STOCKID"].ToString() + ") AND CHECKCOL=True");
                            if (rows.Length > 0)
                            {
                                siparisId = rows[0]["RECEIPTID"].ToString();
                                siparisItemNo = rows[0]["ITEMNO"].ToString();
                            }
                        }

                        sp.Clear();
                        AddParams_(sp, "RECEIPTID", siparisId);
                        AddParams_(sp, "ITEMNO", siparisItemNo);
                        AddParams_(sp, "STOCKID", dtemp.Rows[a]["STOCKID"]);
                        // The order line must match receipt, item number and stock. If it does
                        // not, drOrders stays null and the line is inserted with quantities only,
                        // without price, VAT or discount fields.
                        using (DataTable dtemp2 = GetDataTableForParams_("SELECT * FROM ORDERSITEM WHERE COMPANYID = " + Companyid + " AND CPERIODID =" + Cperiodid + " AND RECEIPTID=@RECEIPTID AND ITEMNO=@ITEMNO AND STOCKID=@STOCKID", sp))
                        {
                            DataRow drOrders = null;
                            if (dtemp2.Rows.Count > 0)
                                drOrders = dtemp2.Rows[0];

                            double quantity = 0;
                            double quantity2 = 0;
                            quantity = StrToFloat(dtemp.Rows[a]["QUANTITY"].ToString());
                            
                            #region deliveryItem için
                            p.Clear();
                            AddParams_(p, "COMPANYID", Companyid);
                            AddParams_(p, "CPERIODID", Cperiodid);
                            AddParams_(p, "RECEIPTID", deliveryid);
                            AddParams_(p, "ITEMNO", itemno);
                            AddParams_(p, "STOCKID", dtemp.Rows[a]["STOCKID"]);
                            AddParams_(p, "DESCRIPTION", dtemp.Rows[a]["STOCKNAME"]);//siparişten gelen aciklamayida burda set ediyor
                            AddParams_(p, "DEPOTID", DepotID);
                            AddParams_(p, "QUANTITY", quantity);
                            AddParams_(p, "QUANTITY2", quantity2);
                            if (drOrders != null)
                            {
                                AddParams_(p, "PRICE", drOrders["CURRPRICE"]);
                                AddParams_(p, "TOTAL", quantity * StrToFloat(drOrders["CURRPRICE"].ToString()));
                                AddParams_(p, "VAT", drOrders["VAT"]);
                                AddParams_(p, "VATINOUT", drOrders["VATINOUT"]);
                                AddParams_(p, "CURRCODE", drOrders["CURRCODE"]);
                                AddParams_(p, "CURREXC", drOrders["CURREXC"]);
                                AddParams_(p, "CURRDATE", drOrders["CURRDATE"]);
                                AddParams_(p, "CURRPRICE", drOrders["CURRPRICE"]);
                                AddParams_(p, "CURRTOTAL", quantity * StrToFloat(drOrders["CURRPRICE"].ToString()));
                                // The order line's discount is spread per unit and scaled to the
                                // shipped quantity. For example, order QUANTITY 3 with
                                // DISCOUNTTOTAL 6 gives 2 per unit, so shipping 2 gives
                                // DISCOUNTTOTAL 4.
                                AddParams_(p, "DISCOUNTTOTAL", StrToFloat(drOrders["DISCOUNTTOTAL"].ToString()) / StrToFloat(drOrders["QUANTITY"].ToString()) * quantity);
                                // NETTOTAL is quantity times the price less the per-unit discount.
                                // With CURRPRICE 10, a per-unit discount of 2 and quantity 2, this
                                // gives 16.
                                AddParams_(p, "NETTOTAL", quantity * (StrToFloat(drOrders["CURRPRICE"].ToString()) - (StrToFloat(drOrders["DISCOUNTTOTAL"].ToString()) / StrToFloat(drOrders["QUANTITY"].ToString()))));
                                // A zero quantity sets NETPRICE to 0 rather than dividing by zero.
                                // Otherwise NETPRICE works out to the price less the per-unit
                                // discount, 8 in the example.
                                if (quantity == 0)
                                    AddParams_(p, "NETPRICE", 0);
                                else
                                    AddParams_(p, "NETPRICE", (quantity * (StrToFloat(drOrders["CURRPRICE"].ToString()) - (StrToFloat(drOrders["DISCOUNTTOTAL"].ToString()) / StrToFloat(drOrders["QUANTITY"].ToString())))) / quantity);
                                // VATTOTAL is NETTOTAL times VAT over 100. For example, 16 at VAT
                                // 18 gives 2.88.
                                AddParams_(p, "VATTOTAL", quantity * (StrToFloat(drOrders["CURRPRICE"].ToString()) - (StrToFloat(drOrders["DISCOUNTTOTAL"].ToString()) / StrToFloat(drOrders["QUANTITY"].ToString()))) * StrToFloat(drOrders["VAT"].ToString()) / 100);
                                AddParams_(p, "DISCOUNT1", drOrders["DISCOUNT1"]);
                                AddParams_(p, "DISCOUNT2", drOrders["DISCOUNT2"]);
                                AddParams_(p, "DISCOUNT3", drOrders["DISCOUNT3"]);
                                AddParams_(p, "DISCOUNT4", drOrders["DISCOUNT4"]);
                                AddParams_(p, "DISCOUNT5", drOrders["DISCOUNT5"]);
                                AddParams_(p, "UNITID", drOrders["UNITID"]);
                                AddParams_(p, "DESCRIPTION", drOrders["DESCRIPTION"]);
                                AddParams_(p, "SPECCODE1", drOrders["SPECCODE1"]);
                                AddParams_(p, "SPECCODE2", drOrders["SPECCODE2"]);
                                AddParams_(p, "REZERVE1", drOrders["REZERVE1"]);
                                AddParams_(p, "REZERVE2", drOrders["REZERVE2"]);
                            }
                            AddParams_(p, "INSERTDATE", DateTime.Now);
                            // The order receipt id is stored in GLBALERTID and the order item
                            // number in EDITUSERID. The transaction pass below reads them back
                            // from these columns to find the order line.
                            AddParams_(p, "GLBALERTID", siparisId);
                            AddParams_(p, "EDITUSERID", siparisItemNo);
                            // INSERTUSERID is taken from the package delivery item row with the
                            // same index. A non-"0" value later triggers the lot movement for this
                            // line.
                            AddParams_(p, "INSERTUSERID", dspaketList2.Rows[a]["INSERTUSERID"]);
                            #endregion
                            InsertTable_("DELIVERYITEM", p);
                            itemno = itemno + 1;
                        }
                    }
                }
                #endregion

                #region seri numaralı lotlu ürünler için
                // This second pass uses the ungrouped query whatever the merge setting, so each
                // package line with a serial id is handled on its own.
                sqlcls = "SELECT PP.ITEMNO, PP.STOCKID, PP.STOCKNO, PP.STOCKNAME, PP.QUANTITY, PP.ORDERSID, PP.ORDERSITEMNO, PP.STOCKSERIESID " +
                                    "FROM VE_PPACKAGEITEM PP INNER JOIN PDELIVERYPACK PD ON PP.COMPANYID = PD.COMPANYID AND PP.PPACKAGEID = PD.PPACKAGEID " +
                                    "WHERE PP.COMPANYID=" + Companyid + " AND PP.CPERIODID=" + Cperiodid + " AND PD.PDELIVERYID=" + pdeliveryID;
                using (DataTable dtemp = GetDataTable_(sqlcls))
                {
                    for (int a = 0; a < dtemp.Rows.Count; a++)
                    {
                        // Lines whose STOCKSERIESID is "0" carry no serial and are skipped.
                        if (dtemp.Rows[a]["STOCKSERIESID"].ToString() != "0")
                        {
                            p.Clear();

                            AddParams_(p, "COMPANYID", Companyid);
                            AddParams_(p, "CPERIODID", Cperiodid);
                            AddParams_(p, "STOCKID", dtemp.Rows[a]["STOCKID"]);
                            AddParams_(p, "STOCKSERIESID", dtemp.Rows[a]["STOCKSERIESID"]);
                            AddParams_(p, "TRANSDATE", transdate);
                            AddParams_(p, "DEPOTID", DepotID);
                            AddParams_(p, "ACTID", actID);
                            AddParams_(p, "ROOT", "102");
                            AddParams_(p, "ROOTID", deliveryid);
                            AddParams_(p, "ROOTRECEIPTNO", fisno);
                            // ENTRYEXIT 2 marks this series transaction as an exit for the
                            // delivery.
                            AddParams_(p, "ENTRYEXIT", 2);
                            AddParams_(p, "INSERTDATE", DateTime.Now);
                            AddParams_(p, "WARRANTYSTART", transdate);

                            sp.Clear();
                            AddParams_(sp, "STOCKID", dtemp.Rows[a]["STOCKID"]);
                            using (DataTable dtemp2 = GetDataTableForParams_("SELECT WARRANTY,WARRANTYTYPE FROM STOCK WHERE COMPANYID=" + Companyid + " AND STOCKID=@STOCKID", sp))
                            {
                                if (dtemp2.Rows.Count > 0)
                                {
                                    // If either the warranty length or its type is empty or zero,
                                    // the warranty ends two years after transdate.
                                    if (dtemp2.Rows[0]["WARRANTY"].ToString() == "" || dtemp2.Rows[0]["WARRANTY"].ToString() == "0" || dtemp2.Rows[0]["WARRANTYTYPE"].ToString() == "" || dtemp2.Rows[0]["WARRANTYTYPE"].ToString() == "0")
                                        AddParams_(p, "WARRANTYEND", transdate.AddYears(2));
                                    else
                                    {
                                        int warrantytype = StrToInt(dtemp2.Rows[0]["WARRANTYTYPE"].ToString());
                                        int warranty = StrToInt(dtemp2.Rows[0]["WARRANTY"].ToString());
                                        // The type selects the unit: 1300 adds days, 1301 adds
                                        // months and 1302 adds years. For example, 1301 with a
                                        // length of 6 ends six months after transdate. Any other
                                        // type adds no WARRANTYEND.
                                        if (warrantytype == 1300)
                                            AddParams_(p, "WARRANTYEND", transdate.AddDays(warranty));
                                        else if (warrantytype == 1301)
                                            AddParams_(p, "WARRANTYEND", transdate.AddMonths(warranty));
                                        else if (warrantytype == 1302)
                                            AddParams_(p, "WARRANTYEND", transdate.AddYears(warranty));
                                    }


                                }
                            }

                            // One series transaction row is written per serial line, and the
                            // serial record's STATUS is then set to 3.
                            InsertTable_("STOCKSERIESTRANS", p);

                            sp.Clear();
                            AddParams_(sp, "STOCKSERIESID", dtemp.Rows[a]["STOCKSERIESID"]);
                            RunCommand_("UPDATE  STOCKSERIES SET STATUS=3 WHERE COMPANYID=" + Companyid + " AND STOCKSERIESID=@STOCKSERIESID", sp);
                            
                        }
                    }
                }
                #endregion

                #region başlıktaki paket toplamları
                // Totals are rebuilt from the DELIVERYITEM rows just inserted, so they match the
                // shipped quantities rather than the order.
                DataTable dtItems = GetDataTable_("SELECT * FROM DELIVERYITEM WHERE " + CompPeriodWhere() + " AND RECEIPTID=" + deliveryid); 

                p.Clear();
                // From here on, any exception is logged under a separate prefix and also returns
                // 0.
                try
                {
                    double ttotal = 0, tvattol = 0, tdistot = 0, tcurrtot = 0;

                    for (int a = 0; a < dtItems.Rows.Count; a++)
                    {
                        DataRow dr = dtItems.Rows[a];
                        ttotal = ttotal + StrToFloat(dr["TOTAL"].ToString());
                        // VAT is added only when VATINOUT reads "False". Lines with VAT included
                        // in the price add nothing to VATSUM.
                        if (dr["VATINOUT"].ToString() == "False")
                            tvattol = tvattol + StrToFloat(dr["VATTOTAL"].ToString());
                        tdistot = tdistot + StrToFloat(dr["DISCOUNTTOTAL"].ToString());
                        tcurrtot = tcurrtot + StrToFloat(dr["CURRTOTAL"].ToString());

                    }
                    p.Clear();
                    AddParams_(p, "VATSUM", tvattol);
                    AddParams_(p, "PRODUCTSUM", ttotal);
                    AddParams_(p, "DISCOUNTSUM", tdistot);
                    // For example, TOTAL 20, DISCOUNTTOTAL 4 and VATTOTAL 2.88 on an exclusive
                    // line give BREAKTOTAL 16 and TOTAL 18.88. CURRTOTAL is set to the same value
                    // as TOTAL.
                    AddParams_(p, "BREAKTOTAL", ttotal - tdistot);
                    AddParams_(p, "CURRTOTAL", ttotal + tvattol - tdistot);
                    AddParams_(p, "TOTAL", ttotal + tvattol - tdistot);
                    AddParams_(p, "DISCOUNTTOTAL1", discounttotal1);
                    AddParams_(p, "DISCOUNTTOTAL2", discounttotal2);
                    AddParams_(p, "DISCOUNT1", discount1);
                    AddParams_(p, "DISCOUNT2", discount2);
                    
                    RunCommand_("UPDATE DELIVERY SET VATSUM=@VATSUM,PRODUCTSUM=@PRODUCTSUM,DISCOUNTSUM=@DISCOUNTSUM,BREAKTOTAL=@BREAKTOTAL,CURRTOTAL=@CURRTOTAL,TOTAL=@TOTAL," +
                        "DISCOUNTTOTAL1=@DISCOUNTTOTAL1,DISCOUNTTOTAL2=@DISCOUNTTOTAL2,DISCOUNT1=@DISCOUNT1,DISCOUNT2=@DISCOUNT2 WHERE " + CompPeriodWhere() + 
                        " AND RECEIPTID=" + deliveryid, p);

                    #region ORDERSTRANS,QUANTITY,DEPOTTRANS, PDELIVERYTRANS kayıt döküm
                    // Each inserted line is processed in turn: a delivery transaction, an order
                    // transaction, delivered-quantity and status updates on the order, stock and
                    // lot movements, and a stock refresh.
                    for (int a = 0; a < dtItems.Rows.Count; a++)
                    {
                        p.Clear();
                        AddParams_(p, "RECEIPTID", pdeliveryID);
                        AddParams_(p, "TRANSDATE", transdate);
                        // dsTemp is a class member reused for every lookup in this loop. Each use
                        // overwrites the previous result.
                        dsTemp = GetDataTableForParams_("SELECT MAX(TRANSITEMNO) MAXTRANSITEMNO FROM PDELIVERYTRANS WHERE " + CompPeriodWhere() +
                                              " AND TRANSDATE = @TRANSDATE AND RECEIPTID = @RECEIPTID", p);

                        //--pdelivery trans
                        p.Clear();
                        AddParams_(p, "COMPANYID", Companyid);
                        AddParams_(p, "CPERIODID", Cperiodid);
                        AddParams_(p, "RECEIPTID", pdeliveryID);
                        AddParams_(p, "ROOT", RL.SatisIrsaliye_102);
                        AddParams_(p, "ROOTID", deliveryid);
                        AddParams_(p, "ROOTRECEIPTNO", fisno);
                        AddParams_(p, "ROOTRECEIPTITEMNO", dtItems.Rows[a]["ITEMNO"]);
                        // The order item number stored earlier in EDITUSERID becomes ITEMNO here.
                        AddParams_(p, "ITEMNO", StrToInt(dtItems.Rows[a]["EDITUSERID"].ToString()));
                        // TRANSITEMNO is one past the current maximum for this package delivery
                        // and transdate, so lines inserted earlier in this loop raise the next
                        // number.
                        AddParams_(p, "TRANSITEMNO", StrToInt(dsTemp.Rows[0]["MAXTRANSITEMNO"].ToString()) + 1);
                        AddParams_(p, "TRANSDATE", transdate);
                        AddParams_(p, "QUANTITY", dtItems.Rows[a]["QUANTITY"]);
                        AddParams_(p, "QUANTITYTRANS", 0);
                        InsertTable_("PDELIVERYTRANS", p);

                        //siparis trans
                        p.Clear();
                        AddParams_(p, "RECEIPTID", dtItems.Rows[a]["GLBALERTID"]);

                        // The next ORDERSTRANS number is computed per order receipt, independent
                        // of the date.
                        dsTemp = GetDataTableForParams_("SELECT MAX(TRANSITEMNO) MAXTRANSITEMNO FROM ORDERSTRANS WHERE " + CompPeriodWhere() + 
                                                        " AND RECEIPTID = @RECEIPTID", p);
                        OrdersTrans ot = new OrdersTrans();
                        ot.ReceiptId = StrToInt(dtItems.Rows[a]["GLBALERTID"].ToString());
                        ot.ItemNo = StrToInt(dtItems.Rows[a]["EDITUSERID"].ToString());
                        ot.Root = RL.SatisIrsaliye_102;
                        ot.RootId = deliveryid;
                        ot.TransItemNo = StrToInt(dsTemp.Rows[0]["MAXTRANSITEMNO"].ToString()) + 1;
                        ot.RootReceiptNo = fisno;
                        ot.RootReceiptItemNo = dtItems.Rows[a]["ITEMNO"].ToString();
                        ot.Quantity = StrToFloat(dtItems.Rows[a]["QUANTITY"].ToString());
                        ot.Quantity2 = StrToFloat(dtItems.Rows[a]["QUANTITY2"].ToString());
                        ot.Quantity3 = StrToFloat(dtItems.Rows[a]["QUANTITY3"].ToString());
                        // Unlike the other rows, the order transaction takes a fresh GetDate()
                        // rather than transdate.
                        ot.TransDate = GetDate();
                        // AddOrdersTrans receives the order line, the delivery reference and all
                        // three quantities, with "ORDERS" as its target.
                        AddOrdersTrans(ot, "ORDERS");

                        //siparissten dquantite tamamını aldık mı kontrol
                        dsTemp = GetDataTable_("SELECT QUANTITY,ISNULL(DQUANTITY,0) AS DQUANTITY FROM ORDERSITEM WHERE " + CompPeriodWhere() + 
                                                         " AND RECEIPTID = " + ot.ReceiptId + " AND ITEMNO=" + ot.ItemNo);

                        if (dsTemp.Rows.Count > 0)
                        {
                            p.Clear();
                            // The remaining open quantity is ordered minus already delivered minus
                            // this shipment. For example, 10 − 6 − 4 = 0 closes the line with
                            // STATUS 3. A result of 1 or more only increases DQUANTITY.
                            if (StrToFloat(dsTemp.Rows[0]["QUANTITY"].ToString()) - StrToFloat(dsTemp.Rows[0]["DQUANTITY"].ToString()) - ot.Quantity <= 0)
                            {
                                AddParams_(p, "COMPANYID", Companyid);
                                AddParams_(p, "CPERIODID", Cperiodid);
                                AddParams_(p, "RECEIPTID", ot.ReceiptId);
                                AddParams_(p, "ITEMNO", ot.ItemNo);
                                AddParams_(p, "DQUANTITY", ot.Quantity);
                                // ISNULL lets the first delivery on a line add to an empty
                                // DQUANTITY.
                                RunCommand_("UPDATE ORDERSITEM SET STATUS = 3, DQUANTITY=ISNULL(DQUANTITY,0)+@DQUANTITY  WHERE COMPANYID=@COMPANYID AND CPERIODID=@CPERIODID AND RECEIPTID=@RECEIPTID AND ITEMNO=@ITEMNO", p);
                            }
                            else
                            {
                                AddParams_(p, "COMPANYID", Companyid);
                                AddParams_(p, "CPERIODID", Cperiodid);
                                AddParams_(p, "RECEIPTID", ot.ReceiptId);
                                AddParams_(p, "ITEMNO", ot.ItemNo);
                                AddParams_(p, "DQUANTITY", ot.Quantity);
                                RunCommand_("UPDATE ORDERSITEM SET DQUANTITY=ISNULL(DQUANTITY,0)+@DQUANTITY WHERE COMPANYID=@COMPANYID AND CPERIODID=@CPERIODID AND RECEIPTID=@RECEIPTID AND ITEMNO=@ITEMNO", p);
                            }
                        }

                        //siparişte hiç durumu 2 olan kayıt kalmadı ise sipariş durumunu 3 yap
                        dsTemp = GetDataTable_("SELECT STATUS FROM ORDERSITEM WHERE " + CompPeriodWhere() + " AND RECEIPTID = " + ot.ReceiptId + " AND STATUS=2");
                        // The order header is closed with STATUS 3 only when none of its lines
                        // still has STATUS 2. This check runs after every delivered line.
                        if (dsTemp.Rows.Count == 0)
                            RunCommand_("UPDATE ORDERS SET STATUS = 3 WHERE " + CompPeriodWhere() + " AND RECEIPTID=" + ot.ReceiptId, null);

                        // The stock movement numbers its lines a + 1, following DELIVERYITEM
                        // order, with entry/exit code 2 on the lot movement below.
                        PaketStokHareketOlustur(dtItems.Rows[a], RL.SatisIrsaliye_102, deliveryid, fisno, a + 1, actID, DepotID, 3521, false);

                        // Only lines whose INSERTUSERID, copied from the package delivery item, is
                        // not "0" get a lot movement.
                        if (dtItems.Rows[a]["INSERTUSERID"].ToString() != "0")
                            PaketStokLotsHareketOlusturur(dtItems.Rows[a], RL.SatisIrsaliye_102, deliveryid, fisno, a + 1, DepotID, 2);

                        sp.Clear();
                        AddParams_(sp, "STOCKID", dtItems.Rows[a]["STOCKID"]);
                        // The stored procedure is run for each line's stock after its movements
                        // are written.
                        RunCommand_("EXEC UPDATESTOCKALL " + Companyid + ", @STOCKID, 0", sp);

                    }
                    #endregion
                }
                catch(Exception ex)
                {
                    WriteLog("İrsaliyeBaslikHesapla" + ex.Message);
                    return 0;
                }
                #endregion

                // Reached only when every step succeeded. The caller gets the new DELIVERY
                // RECEIPTID.
                return deliveryid;
            }
            catch (Exception ex)
            {
                // The outer catch covers the header and item inserts, serial handling and the
                // empty-input case above.
                WriteLog("PaketİrsaliyeOlustur" + ex.Message);
                return 0;
            }
        }
        #endregion
    }
