/*
 * Builds stock and lot movement records for packaged goods, and turns a list of packages into one
 * shipment record (PDELIVERY) with its package links and item rows. PaketSevkiyatOlustur first
 * clears any shipment links the packages already have, then writes the header, one PDELIVERYPACK
 * row per package and one PDELIVERYITEM row per package item, and sets each package's STATUS to 3.
 * The two server parameter helpers read a value from UPSYSPARAM for the current company and period
 * and compare it with a fixed string.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

public partial class lorvilioLib
{
    /// <summary>
    /// Fills a StockTrans from one package item row and saves it with AddStockTrans; the shown code
    /// returns true on every path that does not throw. Giris decides whether QUANTITY goes into
    /// QEntry or QExit, and the other side is set to 0.
    /// </summary>
    public bool PaketStokHareketOlustur(DataRow dRow, int VRoot, int VRootId, string VRootReceiptNo, int VRootItemNo, int actID, int depotID, int ttype, bool Giris)
    {
        StockTrans st = new StockTrans();
        st.ActId = actID;
        st.DepotId = depotID;
        if (Giris)
        {
            st.QEntry = StrToFloat(dRow["QUANTITY"].ToString());
            st.QExit = 0;
        }
        else
        {
            st.QExit = StrToFloat(dRow["QUANTITY"].ToString());
            st.QEntry = 0;
        }

        st.Root = VRoot;
        st.RootId = VRootId;
        st.RootReceiptNo = VRootReceiptNo;
        st.RootReceiptItemNo = VRootItemNo;
        st.StockId = StrToInt(dRow["STOCKID"].ToString());

        // Rows without a STOCKLOTSID column take the lot id from INSERTUSERID, the column in which
        // PaketSevkiyatOlustur stores the lot id on PDELIVERYITEM rows.
        if (dRow.Table.Columns["STOCKLOTSID"] != null)
            st.StockLotsId = StrToInt(dRow["STOCKLOTSID"].ToString());
        else
            st.StockLotsId = StrToInt(dRow["INSERTUSERID"].ToString());

        st.TransDate = GetDate();
        st.TransType = ttype;

        // The description depends on ttype: package exit gets a packing prefix, 3521 gets a
        // dispatch-note or invoice prefix chosen by VRoot, and any other type gets the bare
        // receipt number. With ttype 3521 and any other VRoot, Description is left unset.
        if (ttype == (int)lorvilioEnumStokHareketKaynak.PaketCikis)
            st.Description = "paketleme no " + VRootReceiptNo;
        else if (ttype == 3521)
        {
            if (VRoot == RL.SatisIrsaliye_102)
                st.Description = "irsaliye no " + VRootReceiptNo;
            else if (VRoot == RL.SatisFatura_101)
                st.Description = "fatura no " + VRootReceiptNo;
        }
        else
            st.Description = VRootReceiptNo;

        st.CurrCode = SystemDoviz;
        st.CurrDate = GetDate();
        ArrayList ParamList = new ArrayList();
        AddParams_(ParamList, "STOCKID", dRow["STOCKID"]);
        AddParams_(ParamList, "TRANSDATE", st.TransDate);
        // dsTemp is a shared field, so this overwrites whatever another method last left in it.
        dsTemp = GetDataTableForParams_("SELECT MAX(ITEMNO) ITEMNO FROM STOCKTRANS WHERE " + CompPeriodWhere() + " AND STOCKID = @STOCKID " +
                                        " AND TRANSDATE = @TRANSDATE", ParamList);

        // Item numbers count up per stock and date: if the highest ITEMNO already stored for this
        // stock on this date is 4, the new row gets 5.
        st.ItemNo = StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1;

        AddStockTrans(st);
        return true;       
    }

    /// <summary>
    /// Lot-level counterpart of PaketStokHareketOlustur: it copies the three quantity columns and
    /// passes entryexit through unchanged rather than choosing between entry and exit fields. It
    /// returns true once AddStockLotTrans has been called.
    /// </summary>
    public bool PaketStokLotsHareketOlusturur(DataRow dRow, int VRoot, int VRootId, string VRootReceiptNo, int VRootItemNo, int depotID, int entryexit)
    {
        StockLotTrans st = new StockLotTrans();
        st.DepotId = depotID;
        st.Quantity = StrToFloat(dRow["QUANTITY"].ToString());
        st.Quantity2 = StrToFloat(dRow["QUANTITY2"].ToString());
        st.Quantity3 = StrToFloat(dRow["QUANTITY3"].ToString());
        st.entryexit = entryexit;

        st.Root = VRoot;
        st.RootId = VRootId;
        st.RootReceiptNo = VRootReceiptNo;
        st.RootReceiptItemNo = VRootItemNo;

        if (dRow.Table.Columns["STOCKLOTSID"] != null)
            st.StockLotsId = StrToInt(dRow["STOCKLOTSID"].ToString());
        else
            st.StockLotsId = StrToInt(dRow["INSERTUSERID"].ToString());

        st.TransDate = GetDate();
        
        AddStockLotTrans(st);
        return true;
    }

    /// <summary>
    /// Returns the new PDELIVERYID, or 0 when a balance check fails or any exception occurs.
    /// dspaketList must have a PPACKAGEID column, and each package's items are read from
    /// VE_PPACKAGEITEM.
    /// </summary>
    public int PaketSevkiyatOlustur(DataTable dspaketList, int DepotID, string DepotNo, int nACTID , int SEVKDURUM)
    {
        try
        {

            // First pass: a package that is already linked to a shipment is detached so it can be
            // shipped again. Only the first link row found is used.
            foreach (DataRow dr in dspaketList.Rows)
            {
                ArrayList SqlParams = new ArrayList();
                AddParams_(SqlParams, "COMPANYID", Companyid);
                AddParams_(SqlParams, "CPERIODID", Cperiodid);
                AddParams_(SqlParams, "PPACKAGEID", dr["PPACKAGEID"]);
                DataTable dsSevkDel = GetDataTableForParams_("SELECT * FROM VE_PDELIVERYPACK WHERE COMPANYID=@COMPANYID" +
                    " AND CPERIODID=@CPERIODID AND PPACKAGEID=@PPACKAGEID", SqlParams);
                if (dsSevkDel != null)
                {
                    if (dsSevkDel.Rows.Count > 0)
                    {
                        // Deletes only the shipment items that match this package's items on
                        // stock, quantity, order id (GLBALERTID), order item no (EDITUSERID) and
                        // lot id (INSERTUSERID). Missing lot ids on both sides count as 0, so they
                        // still match.
                        RunCommand_("DELETE PDELIVERYITEM WHERE COMPANYID=" + Companyid + " AND CPERIODID=" + Cperiodid +
                            " AND PDELIVERYID=" + dsSevkDel.Rows[0]["PDELIVERYID"].ToString() +
                            " AND EXISTS (SELECT 1 FROM PPACKAGEITEM P WHERE P.COMPANYID=PDELIVERYITEM.COMPANYID AND P.CPERIODID=PDELIVERYITEM.CPERIODID" +
                            " AND P.PPACKAGEID=" + dr["PPACKAGEID"].ToString() + " AND P.STOCKID=PDELIVERYITEM.STOCKID AND P.QUANTITY=PDELIVERYITEM.QUANTITY" +
                            " AND P.ORDERSID=PDELIVERYITEM.GLBALERTID AND P.ORDERSITEMNO=PDELIVERYITEM.EDITUSERID" +
                            " AND ISNULL(P.STOCKLOTSID,0)=ISNULL(PDELIVERYITEM.INSERTUSERID,0))", null);

                        RunCommand_("DELETE PDELIVERYPACK WHERE COMPANYID=" + Companyid + " AND CPERIODID=" + Cperiodid +
                            " AND PPACKAGEID=" + dr["PPACKAGEID"].ToString() + "", null);

                        // PDELIVERYID is appended to the same parameter list, so the batch below
                        // can use the company, period and delivery id together.
                        AddParams_(SqlParams, "PDELIVERYID", dsSevkDel.Rows[0]["PDELIVERYID"]);
                        // Removes the old shipment header only when no package links remain on it,
                        // so a shipment still holding other packages is kept.
                        RunCommand_("DECLARE @ITEMCOUNT INT " +
                         " SELECT @ITEMCOUNT = COUNT(*) FROM PDELIVERYPACK WHERE PDELIVERYID=@PDELIVERYID" +  
                         " AND COMPANYID=@COMPANYID AND CPERIODID=@CPERIODID" +
                         " IF @ITEMCOUNT=0 " +
                         " BEGIN " +
                         " DELETE PDELIVERY WHERE PDELIVERYID=@PDELIVERYID" +
                         " AND COMPANYID=@COMPANYID AND CPERIODID=@CPERIODID END",
                         SqlParams);
                    }
                }                
            }
            

            // Uses the default document type for root 338 to draw the next shipment number; if
            // there is none, ndtypeid stays 0.
            int ndtypeid = 0;
            DataTable dsDocType = GetDataTable_("SELECT DOCUMENTTYPEID FROM DOCUMENTTYPE WHERE ROOT=" + 338 +
                " AND DEFAULTDOCUMENTTYPE=1" + " AND COMPANYID=" + Companyid + "");
            if (dsDocType.Rows.Count > 0)
                ndtypeid = StrToInt(dsDocType.Rows[0]["DOCUMENTTYPEID"].ToString());
            dsDocType.Dispose(); dsDocType = null;

            ArrayList ParamList = new ArrayList();
            AddParams_(ParamList, "COMPANYID", Companyid);
            AddParams_(ParamList, "CPERIODID", Cperiodid);
            AddParams_(ParamList, "ACTID", nACTID);
            // The new id is used for the header and for every child row written below.
            int deliveryid = GetTableMaxValue_("PDELIVERY", "PDELIVERYID");
            AddParams_(ParamList, "PDELIVERYID", deliveryid);
            string deliveryno = GetLastEvrakFisNo_(338, ndtypeid);
            AddParams_(ParamList, "PDELIVERYNO", deliveryno);
            AddParams_(ParamList, "TRANSDATE", GetDate());
            AddParams_(ParamList, "INSERTDATE", DateTime.Now);
            AddParams_(ParamList, "DELIVERYSTATUS", SEVKDURUM);

            AddParams_(ParamList, "DEPOTIDEXIT", DepotID);
            InsertTable_("PDELIVERY", ParamList);
            // itemno is not reset per package, so numbering runs across the whole shipment:
            // packages with 2 and 3 items produce items 1 to 5.
            int itemno = 1;
            foreach (DataRow dr in dspaketList.Rows)
            {
                ParamList.Clear();
                AddParams_(ParamList, "COMPANYID", Companyid);
                AddParams_(ParamList, "CPERIODID", Cperiodid);
                AddParams_(ParamList, "PDELIVERYID", deliveryid);
                AddParams_(ParamList, "PPACKAGEID", dr["PPACKAGEID"]);
                AddParams_(ParamList, "STOCKREF", 0);
                AddParams_(ParamList, "INSERTDATE", DateTime.Now);
                InsertTable_("PDELIVERYPACK", ParamList);

                // The query reads PPACKAGEID from the parameters just used for the PDELIVERYPACK
                // insert.
                DataTable dsitem = GetDataTableForParams_("SELECT ITEMNO,STOCKID,STOCKNO,QUANTITY,ORDERSID,ORDERSITEMNO,STOCKLOTSID FROM VE_PPACKAGEITEM WHERE " + CompPeriodWhere() +
                    " AND PPACKAGEID=@PPACKAGEID", ParamList);
                if (dsitem.Rows.Count > 0)
                {
                    for (int i = 0; i < dsitem.Rows.Count; i++)
                    {
                        // The balance check runs only when isLogoBakiye is "1". It takes the stock
                        // balance from GetLogoBakiye for the stock and depot, subtracts the
                        // quantity GetSevkiyatHazirMiktar reports, and rejects a negative result.
                        // For example, a balance of 10 with 12 already reported gives -2, which
                        // aborts.
                        if (isLogoBakiye == "1")
                        {
                            double nBak = 0;
                            if (!GetLogoBakiye(dsitem.Rows[i]["STOCKNO"].ToString(), DepotNo, ref nBak))
                            {
                                // Each failure path calls RollBackTransaction, shows a message and
                                // returns 0 before any further rows are written.
                                RollBackTransaction();
                                MsgUyar("LOGO Sorgulamasında hata oluştu!\n" + "Logo bağlantı Bilgilerinizi Kontrol Ediniz");
                                return 0;
                            }

                            nBak = nBak - GetSevkiyatHazirMiktar(dsitem.Rows[i]["STOCKID"].ToString(), DepotID.ToString());

                            if (nBak < 0)
                            {
                                RollBackTransaction();
                                MsgUyar(dsitem.Rows[i]["STOCKNO"].ToString() + "\nnolu stoğun\n" + DepotNo + "\n nolu Depo da \nLOGO da bakiye miktarı bulunamadı.");
                                return 0;
                            }
                        }

                        // The list is rebuilt for every item row. The stock lot id travels in
                        // INSERTUSERID, the order id in GLBALERTID and the order item no in
                        // EDITUSERID.
                        ParamList.Clear();
                        AddParams_(ParamList, "COMPANYID", Companyid);
                        AddParams_(ParamList, "CPERIODID", Cperiodid);
                        AddParams_(ParamList, "PDELIVERYID", deliveryid);
                        AddParams_(ParamList, "ITEMNO", itemno);                        
                        AddParams_(ParamList, "STOCKID", dsitem.Rows[i]["STOCKID"]);
                        AddParams_(ParamList, "QUANTITY", dsitem.Rows[i]["QUANTITY"]);                       
                        AddParams_(ParamList, "INSERTDATE", DateTime.Now);
                        AddParams_(ParamList, "GLBALERTID", dsitem.Rows[i]["ORDERSID"]);
                        AddParams_(ParamList, "EDITUSERID", dsitem.Rows[i]["ORDERSITEMNO"]);
                        AddParams_(ParamList, "INSERTUSERID", dsitem.Rows[i]["STOCKLOTSID"]);
                        InsertTable_("PDELIVERYITEM", ParamList);
                        itemno += 1;
                    }
                }

                AddParams_(ParamList, "PPACKAGEID", dr["PPACKAGEID"]);
                // Each package is set to STATUS 3 after its items are written, inside the
                // per-package loop.
                RunCommand_("UPDATE PPACKAGE SET STATUS=3 WHERE " + CompPeriodWhere() +                    
                    " AND PPACKAGEID=@PPACKAGEID", ParamList);
            }

            return deliveryid;

        }
        catch (Exception ex)
        {
            // The message is logged with the method name in front, and 0 is returned, the same
            // value as a failed balance check.
            WriteLog("PaketSevkiyatOlustur" + ex.Message);
            return 0;
        }
    }

    /// <summary>
    /// Returns true only when the first PARAMVALUE stored for VParamName in the current company and
    /// period is exactly "921". It returns false when the value differs or no row exists.
    /// </summary>
    public bool GetServerParamValue_(string VParamName)
    {
        ArrayList ParamList = new ArrayList();
        AddParams_(ParamList, "PARAMNAME", VParamName);
        using (DataTable dsParam = GetDataTableForParams_("SELECT PARAMVALUE FROM UPSYSPARAM WHERE " + CompPeriodWhere() +
            " AND PARAMNAME = @PARAMNAME", ParamList))
        {
            if (KayıtVarmi(dsParam))
            {
                if (dsParam.Rows[0]["PARAMVALUE"].ToString() == "921")
                    return true;
                else
                    return false;
            }
        }
        return false;
    }
    /// <summary>
    /// Same lookup as GetServerParamValue_, but the match value is "20".
    /// </summary>
    public bool GetServerParamValue(string VParamName)
    {
        ArrayList ParamList = new ArrayList();
        AddParams_(ParamList, "PARAMNAME", VParamName);
        using (DataTable dsParam = GetDataTableForParams_("SELECT PARAMVALUE FROM UPSYSPARAM WHERE " + CompPeriodWhere() +
            " AND PARAMNAME = @PARAMNAME", ParamList))
        {
            if (KayıtVarmi(dsParam))
            {
                if (dsParam.Rows[0]["PARAMVALUE"].ToString() == "20")
                    return true;
                else
                    return false;
            }
        }
        return false;
    }
}
