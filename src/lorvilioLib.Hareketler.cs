/*
 * Turns saved receipts into ledger movement rows for accounts, stock, bank, cash and EXPREV cards.
 * Each public creator stops at once when Online is false (the string overload of
 * CariHareketOlustur does so through its DataRow overload). A creator loads or receives the source
 * row and calls SetTransTypeDebitCredit to choose the movement type and whether the amount goes to
 * debit or credit. It then numbers the new row one past the current highest ITEMNO for the same
 * card and date, and fills a trans object that a private Add method maps to named parameters and
 * inserts. The shared dsTemp field is overwritten by each query, and every lookup and insert is
 * scoped by Companyid and Cperiodid.
 */
using System;
using System.Collections;
using System.Data; 
using System.Windows.Forms; 
using System.Web.Services;
using System.Web.Services.Protocols;

using System.Data.SqlClient;
public partial class lorvilioLib
{
    /// <summary>
    /// Posts one bank movement from a receipt row the caller has already loaded, unlike the cash
    /// and expense versions, which query by id. Nothing is written when Total is zero or the row's
    /// STATUS is "4". Nothing is written either when SetTransTypeDebitCredit returns false for the
    /// "BANK" card; outside its special cases, that method reads the type and side from the
    /// BANKTRANSTYPE and BANKBA columns of ISLEMLER.
    /// </summary>
    public void BankaHareketOlustur(DataRow dr, int VRoot, double Total)
    {
        if (Online == false) return;
        if (Total == 0) return;
        if (dr["STATUS"].ToString() == "4") return;
        BankTrans BankTrans_ = new BankTrans();
        if (SetTransTypeDebitCredit(VRoot, "BANK", ref BankTrans_.TransType, ref BankTrans_.Debit, ref BankTrans_.Credit, Total) == false) return;
        BankTrans_.BankId = FieldToInt(dr["BANKID"]);
        BankTrans_.TransDate = StrToDateTime(dr["TRANSDATE"].ToString());
        BankTrans_.ActId = FieldToInt(dr["ACTID"]);

        // The new ITEMNO is one past the highest one already stored for this company, period, bank
        // and transaction date, so numbering restarts per bank per day; for example, existing rows
        // 1 to 3 give 4.
        ArrayList paramList = new ArrayList(); 
        AddParams_(paramList, "COMPANYID", Companyid);
        AddParams_(paramList, "CPERIODID", Cperiodid);
        AddParams_(paramList, "BANKID", BankTrans_.BankId);
        AddParams_(paramList, "TRANSDATE", BankTrans_.TransDate);
        dsTemp = GetDataTableForParams_("SELECT MAX(ITEMNO) ITEMNO " + " FROM BANKTRANS" + " WHERE COMPANYID = @COMPANYID " + " AND CPERIODID = @CPERIODID " + " AND BANKID = @BANKID" + " AND TRANSDATE = @TRANSDATE", paramList);
        BankTrans_.ItemNo = FieldToInt(dsTemp.Rows[0]["ITEMNO"]) + 1;


        // Root and RootId point back to the source receipt, and RootReceiptItemNo is fixed at 1
        // because one movement covers the whole receipt.
        BankTrans_.Root = VRoot;
        BankTrans_.RootId = FieldToInt(dr["RECEIPTID"]);
        BankTrans_.RootReceiptNo = dr["RECEIPTNO"].ToString();
        BankTrans_.RootReceiptItemNo = 1;
        BankTrans_.Description = dr["DESCRIPTION"].ToString();
        BankTrans_.CurrCode = dr["CURRCODE"].ToString();
        // The transaction currency is copied from the receipt currency, and the currency debit and
        // credit below repeat the local amounts unchanged.
        BankTrans_.CurrCodeTrans = BankTrans_.CurrCode;
        BankTrans_.CurrDate = StrToDateTime(dr["CURRDATE"].ToString());
        BankTrans_.CurrExc = StrToInt(dr["CURREXC"].ToString());
        BankTrans_.CurrDebit = BankTrans_.Debit;
        BankTrans_.CurrCredit = BankTrans_.Credit;
        AddBankTrans(BankTrans_);
    }

    /// <summary>
    /// Loads the receipt from VTableName, filtered by company scope, TRANSTYPE = VRoot and
    /// RECEIPTID = VRootId, and reads only the first returned row.
    /// </summary>
    public void KasaHareketOlustur(string VTableName, int VRoot, int VRootId)
    {
        if (Online == false) return;
        double Total = 0;
        dsTemp = GetDataTable_("SELECT * FROM " + VTableName + " WHERE " + CompanyWhere() + " AND TRANSTYPE = " + VRoot + " AND RECEIPTID = " + VRootId);
        DataRow drTemp = dsTemp.Rows[0];
        if (drTemp["STATUS"].ToString() == "4") return;
        Total = FieldToFloat(drTemp["TOTAL"]);
        // When the table has a CASHTOTAL column, the amount is cash net of returns instead of
        // TOTAL; for example, CASHTOTAL 100 and CASHRETURNTOTAL 15 post 85. A net of zero makes
        // SetTransTypeDebitCredit return false, so nothing is written.
        if (dsTemp.Columns.IndexOf("CASHTOTAL") > -1)
            Total = FieldToFloat(drTemp["CASHTOTAL"]) - FieldToFloat(drTemp["CASHRETURNTOTAL"]);

        CashTrans CashTrans_ = new CashTrans();
        // For MusteriCekGiris_503 and MusteriSenetGiris_511, the "CASH" card is debited with the
        // full amount without reading ISLEMLER. Other roots take their type and side from the
        // CASHTRANSTYPE and CASHBA columns.
        if (SetTransTypeDebitCredit(VRoot, "CASH", ref CashTrans_.TransType, ref CashTrans_.Debit, ref CashTrans_.Credit, Total) == false) return;
        CashTrans_.CashId = StrToInt(drTemp["CASHID"].ToString());
        CashTrans_.TransDate = StrToDateTime(drTemp["TRANSDATE"].ToString());
        CashTrans_.ActId = StrToInt(drTemp["ACTID"].ToString());

        // The next ITEMNO is counted per cash box and transaction date, in the same way as for
        // bank movements.
        ArrayList paramList = new ArrayList(); 
        AddParams_(paramList, "COMPANYID", Companyid);
        AddParams_(paramList, "CPERIODID", Cperiodid);
        AddParams_(paramList, "CASHID", CashTrans_.CashId);
        AddParams_(paramList, "TRANSDATE", CashTrans_.TransDate);
        dsTemp = GetDataTableForParams_("SELECT MAX(ITEMNO) ITEMNO " + " FROM CASHTRANS" + " WHERE COMPANYID = @COMPANYID " + " AND CPERIODID = @CPERIODID " + " AND CASHID = @CASHID" + " AND TRANSDATE = @TRANSDATE", paramList);
        CashTrans_.ItemNo = StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1;

        CashTrans_.Root = VRoot;
        CashTrans_.RootId = VRootId;
        CashTrans_.RootReceiptNo = drTemp["RECEIPTNO"].ToString();
        CashTrans_.RootReceiptItemNo = 1;
        CashTrans_.Description = drTemp["DESCRIPTION"].ToString();
        CashTrans_.CurrCode = drTemp["CURRCODE"].ToString();
        CashTrans_.CurrCodeTrans = CashTrans_.CurrCode;
        CashTrans_.CurrDate = StrToDateTime(drTemp["CURRDATE"].ToString());
        CashTrans_.CurrExc = StrToInt(drTemp["CURREXC"].ToString());
        CashTrans_.CurrDebit = CashTrans_.Debit;
        CashTrans_.CurrCredit = CashTrans_.Credit;
        AddCashTrans(CashTrans_);


    }

    /// <summary>
    /// Joins the header table with its companion table named VTableName + "ITEM" on company, period
    /// and receipt, because EXPREVID is read from the item side. Only the first joined row is used,
    /// so one movement is posted per receipt, with the header TOTAL and the EXPREVID of that first
    /// row.
    /// </summary>
    public void GiderHareketOlustur(string VTableName, int VRoot, int VRootId)
    {
        if (Online == false) return;
        double Total = 0;

        dsTemp = GetDataTable_(
            "SELECT A.*, " +
            "       B.EXPREVID " +
            " FROM      " + VTableName + " A, " +
            "           " + VTableName + "ITEM B " +
            "WHERE   A.COMPANYID = B.COMPANYID " +
            "    AND A.CPERIODID = B.CPERIODID " +
            "    AND A.RECEIPTID = B.RECEIPTID " +
            "    AND A.COMPANYID = " + Companyid +
            "    AND A.CPERIODID = " + Cperiodid +
            "    AND A.TRANSTYPE = " + VRoot + 
            "    AND A.RECEIPTID = " + VRootId
        );


        DataRow drTemp = dsTemp.Rows[0];
        if (drTemp["STATUS"].ToString() == "4") return;
        Total = FieldToFloat(drTemp["TOTAL"]);

        ExprevTrans ExprevTrans_ = new ExprevTrans();
        if (SetTransTypeDebitCredit(VRoot, "EXPREV", ref ExprevTrans_.TransType, ref ExprevTrans_.Debit, ref ExprevTrans_.Credit, Total) == false) return;
        ExprevTrans_.ExprevId = StrToInt(drTemp["EXPREVID"].ToString());
        ExprevTrans_.TransDate = StrToDateTime(drTemp["TRANSDATE"].ToString());
        ExprevTrans_.ActId = StrToInt(drTemp["ACTID"].ToString());


        // The next ITEMNO is counted per EXPREVID and transaction date.
        ArrayList paramList = new ArrayList(); 
        AddParams_(paramList, "COMPANYID", Companyid);
        AddParams_(paramList, "CPERIODID", Cperiodid);
        AddParams_(paramList, "EXPREVID", ExprevTrans_.ExprevId);
        AddParams_(paramList, "TRANSDATE", ExprevTrans_.TransDate);
        dsTemp = GetDataTableForParams_("SELECT MAX(ITEMNO) ITEMNO " + " FROM EXPREVTRANS" + " WHERE COMPANYID = @COMPANYID " + " AND CPERIODID = @CPERIODID " + " AND EXPREVID = @EXPREVID" + " AND TRANSDATE = @TRANSDATE", paramList);
        ExprevTrans_.ItemNo = StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1;
        ExprevTrans_.Root = VRoot;
        ExprevTrans_.RootId = VRootId;
        ExprevTrans_.RootReceiptNo = drTemp["RECEIPTNO"].ToString();
        ExprevTrans_.RootReceiptItemNo = 1;
        ExprevTrans_.Description = drTemp["DESCRIPTION"].ToString();
        ExprevTrans_.CurrCode = drTemp["CURRCODE"].ToString();
        ExprevTrans_.CurrCodeTrans = ExprevTrans_.CurrCode;
        ExprevTrans_.CurrDate = StrToDateTime(drTemp["CURRDATE"].ToString());
        ExprevTrans_.CurrExc = StrToInt(drTemp["CURREXC"].ToString());
        ExprevTrans_.CurrDebit = ExprevTrans_.Debit;
        ExprevTrans_.CurrCredit = ExprevTrans_.Credit;
        AddExprevTrans(ExprevTrans_);


    }

    /// <summary>
    /// Loads a receipt by id and forwards it with a computed total to the DataRow overload, which
    /// does the posting. Rows for root 852 are looked up without the TRANSTYPE filter.
    /// </summary>
    public void CariHareketOlustur(string VTableName, int VRoot, int VRootId)
    {
       

        if (VRoot == 852) // CARI
            dsTemp = GetDataTable_("SELECT * FROM " + VTableName + " WHERE " + CompanyWhere() + " AND RECEIPTID = " + VRootId);
        else
            dsTemp = GetDataTable_("SELECT * FROM " + VTableName + " WHERE " + CompanyWhere() + " AND TRANSTYPE = " + VRoot + " AND RECEIPTID = " + VRootId);

        // An empty result ends the call before Rows[0] is read, so a missing receipt posts
        // nothing.
        if (KayıtVarmi(dsTemp) == false) return;
        DataRow drTemp = dsTemp.Rows[0];
        double Total = 0;
        // For 852 the amount is CREDIT + DEBIT of the row; for example, DEBIT 0 and CREDIT 250
        // give 250. The side is chosen later by SetTransTypeDebitCredit, which always credits 852,
        // not by which column was filled.
        if (VRoot == 852) // CARI
            Total = StrToFloat(drTemp["CREDIT"].ToString()) + StrToFloat(drTemp["DEBIT"].ToString());
        else
            Total = StrToFloat(drTemp["TOTAL"].ToString());
        CariHareketOlustur(drTemp, VRoot, Total);

    }



    /// <summary>
    /// Chooses the movement type for a source root VRoot and card name KartName, and puts Total on
    /// one side, writing the results through the ref parameters. The return value tells the caller
    /// whether to post. Cases are tried in order. A zero Total or zero VRoot returns false and
    /// leaves the outputs untouched. A stock transfer returns true, also untouched, because
    /// StokHareketOlustur assigns transfer types itself. Root 852 and the two customer check or
    /// note entries are fixed. Everything else is read from ISLEMLER.
    /// </summary>
    public bool SetTransTypeDebitCredit(int VRoot, string KartName, ref int VTransType, ref double VDebit, ref double VCredit, double Total)
    {
        if (Total == 0 || VRoot == 0) return false;
        else if(VRoot==RL.StokTransfer_304)// STOKTRANSFER
            return true;
        else if (VRoot == 852) // CARIISLEMLERI
        {
            // Root 852 always credits Total with type 3562, whatever card name is passed.
            VTransType = 3562;
            VDebit = 0;
            VCredit = Total;
            return true;
        }
        else if ((VRoot == RL.MusteriCekGiris_503 || VRoot == RL.MusteriSenetGiris_511) && (KartName == "ACT" || KartName == "CASH"))
        {
            // MusteriCekGiris_503 gets type 3514 and MusteriSenetGiris_511 gets 3533. The "ACT"
            // card is credited and the "CASH" card is debited with the same Total.
            if (VRoot == RL.MusteriCekGiris_503)
                VTransType = 3514;
            else
                VTransType = 3533;
            if (KartName == "ACT")
            {
                VDebit = 0;
                VCredit = Total;
            }
            else
            {
                VDebit = Total;
                VCredit = 0;
            }
            return true;
        }
        else
        {
            // Column names are built from KartName; "STOCK", for example, reads STOCKTRANSTYPE and
            // STOCKBA from the ISLEMLER row whose KAYNAK equals VRoot. The code reads Rows[0], so
            // such a row must exist.
            DataTable dtTemp = GetDataTable_("SELECT " + KartName + "TRANSTYPE, " + KartName + "BA FROM ISLEMLER WHERE KAYNAK = " + VRoot);
            VTransType = FieldToInt(dtTemp.Rows[0][KartName + "TRANSTYPE"]);
            VDebit = 0;
            VCredit = 0;
            // A BA value of "A" puts Total on credit; any other value puts it on debit, and the
            // other side is set to 0.
            if (dtTemp.Rows[0][KartName + "BA"].ToString() == "A")
                VCredit = Total;
            else
                VDebit = Total;
            // A blank BA value still leaves Debit set but returns false, so callers stop before
            // posting. Any non-blank value lets them continue.
            return dtTemp.Rows[0][KartName + "BA"].ToString() != "";
        }

    }

    /// <summary>
    /// Posts an account movement whose type comes only from SetTransTypeDebitCredit, since 0 means
    /// no override.
    /// </summary>
    public void CariHareketOlustur(DataRow dr, int VRoot, double Total)
    {
        CariHareketOlustur(dr, VRoot, Total, 0);
    }


    /// <summary>
    /// Builds and inserts one ACTTRANS row for a receipt row. SetTransTypeDebitCredit chooses the
    /// debit or credit side first. A VTransType above 0 then replaces only the type it chose, not
    /// the side.
    /// </summary>
    public void CariHareketOlustur(DataRow dr, int VRoot, double Total, int VTransType)
    {
        if (Online == false) return;
        // STATUS is checked only when the row has that column, so rows from tables without it
        // always post.
        if (dr.Table.Columns.IndexOf("STATUS") > -1)
            if (dr["STATUS"].ToString() == "4") return;
        ActTrans ActTrans_ = new ActTrans();
        if (SetTransTypeDebitCredit(VRoot, "ACT", ref ActTrans_.TransType, ref ActTrans_.Debit, ref ActTrans_.Credit, Total) == false) return;

        if (VTransType > 0) ActTrans_.TransType = VTransType;
        // Root 852 rows name the account in CARDID; all others use ACTID.
        if (VRoot == 852) // CARI
            ActTrans_.ActId = StrToInt(dr["CARDID"].ToString());
        else
            ActTrans_.ActId = StrToInt(dr["ACTID"].ToString());

        ActTrans_.TransDate = FieldToDateTime(dr["TRANSDATE"]);

        // The next ITEMNO is counted per account and transaction date.
        ArrayList paramList = new ArrayList();
        AddParams_(paramList, "COMPANYID", Companyid);
        AddParams_(paramList, "CPERIODID", Cperiodid);
        AddParams_(paramList, "ACTID", ActTrans_.ActId);
        AddParams_(paramList, "TRANSDATE", ActTrans_.TransDate);
        dsTemp = GetDataTableForParams_("SELECT MAX(ITEMNO) ITEMNO " +
                                        " FROM ACTTRANS" +
                                        " WHERE COMPANYID = @COMPANYID " +
                                        " AND CPERIODID = @CPERIODID " +
                                        " AND ACTID = @ACTID" +
                                        " AND TRANSDATE = @TRANSDATE",
                                        paramList);
        ActTrans_.ItemNo = StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1;

        ActTrans_.Description = dr["DESCRIPTION"].ToString();
        ActTrans_.EmployeeId = EmployeeId;
        // Account movements are always recorded in SystemDoviz at rate 1, dated with GetDate.
        // Their currency debit and credit therefore equal the local amounts, whatever the
        // receipt's currency.
        ActTrans_.CurrCode = SystemDoviz;
        ActTrans_.CurrDate = GetDate();
        ActTrans_.CurrExc = 1;

        ActTrans_.DepotId = 0;
        if (dr.Table.Columns.IndexOf("DEPOTID") > -1)
            ActTrans_.DepotId = FieldToInt(dr["DEPOTID"]);

        ActTrans_.CurrDebit = ActTrans_.Debit;
        ActTrans_.CurrCredit = ActTrans_.Credit;

        // Root comes from the row's own TRANSTYPE column rather than from VRoot, except for 852,
        // where VRoot is kept. The row must therefore have a TRANSTYPE column.
        ActTrans_.Root = FieldToInt(dr["TRANSTYPE"]);
        if (VRoot == 852) // CARI
            ActTrans_.Root = VRoot;
        ActTrans_.RootId = FieldToInt(dr["RECEIPTID"]);
        ActTrans_.RootReceiptItemNo = 1;
        // The source receipt number falls back from RECEIPTNO to DOCUMENTNO to RECEIPTID,
        // depending on which column the row has.
        if (dr.Table.Columns.IndexOf("RECEIPTNO") > -1)
            ActTrans_.RootReceiptNo = dr["RECEIPTNO"].ToString();
        else if (dr.Table.Columns.IndexOf("DOCUMENTNO") > -1)
            ActTrans_.RootReceiptNo = dr["DOCUMENTNO"].ToString();
        else
            ActTrans_.RootReceiptNo = dr["RECEIPTID"].ToString();
        AddActTrans(ActTrans_);
    }

    /// <summary>
    /// Posts stock movements for item line VRootItemNo of receipt VRootId. Giris matters only for
    /// stock transfers. For every other root it is overwritten from ISLEMLER.GIRISMI, so the
    /// caller's value is ignored. A transfer call posts one direction: entry into DEPOTIDENTRY when
    /// Giris is true, and exit from DEPOTIDEXIT when it is false.
    /// </summary>
    public void StokHareketOlustur(int VRoot, int VRootId, int VRootItemNo, Boolean Giris)
    {
        if (Online == false) return;
        if (VRoot == RL.SatisSiparis_103 || VRoot == RL.SatinalmaSip_203) return; // Orders create no stock movement
        if (VRoot != RL.StokTransfer_304)
        {
          
            DataTable dtTemp = GetDataTable_("SELECT GIRISMI FROM ISLEMLER WHERE KAYNAK = " + VRoot);
            Giris = FieldToBoolean(dtTemp.Rows[0]["GIRISMI"]);
        }

        string aditionalItemFields = "";
        string masterTableName = "";
        string itemsTableName = "";

        // The header table name comes from the TRANSROOT row for this root, and the item table is
        // that name with "ITEM" appended; for example, a master table X pairs with XITEM.
        dsTemp = GetDataTable_("SELECT MASTERTABLE FROM TRANSROOT WHERE ROOT = " + VRoot);
        masterTableName = dsTemp.Rows[0]["MASTERTABLE"].ToString();
        itemsTableName = masterTableName + "ITEM";
        // Transfer lines carry entry and exit depots, and other lines carry VAT, one DEPOTID and
        // NETPRICE. The column reads further down follow the same split, so the two must be kept
        // in step.
        if (VRoot == RL.StokTransfer_304)
            aditionalItemFields = ", B.DEPOTIDENTRY, B.DEPOTIDEXIT";
        else
            aditionalItemFields = ", B.VAT, B.VATTOTAL, B.DEPOTID, B.NETPRICE";

        dsTemp = GetDataTable_("SELECT A.TRANSDATE, A.RECEIPTID, A.RECEIPTNO, A.ACTID, " +
                                    "            B.STOCKID, B.QUANTITY, B.TOTAL, B.DESCRIPTION, A.EMPLOYEEID, B.PRICE, A.STATUS " + aditionalItemFields +
                                    " FROM " + masterTableName + " A, " + itemsTableName + " B " +
                                    "  WHERE A.COMPANYID = B.COMPANYID " +
                                    "  AND A.CPERIODID = B.CPERIODID " +
                                    "  AND A.RECEIPTID = B.RECEIPTID " +
                                    "  AND A.COMPANYID = " + Companyid +
                                    " AND A.CPERIODID = " + Cperiodid +
                                    " AND A.TRANSTYPE = " + VRoot +
                                    " AND A.RECEIPTID = " + VRootId +
                                    " AND B.ITEMNO = " + VRootItemNo);
        StockTrans StockTrans_ = new StockTrans();
        // Total is passed as -1 only so the zero-total guard does not fire. The debit and credit
        // it writes are cleared below, so only TransType and the result are used. For transfers
        // TransType stays unset here and is assigned in the entry and exit branch.
        if (SetTransTypeDebitCredit(VRoot, "STOCK", ref StockTrans_.TransType, ref StockTrans_.Debit, ref StockTrans_.Credit, -1) == false) return;

        for (int a = 0; a < dsTemp.Rows.Count; a++)
        {
            // A STATUS of "4" on the receipt ends the whole call rather than skipping one row.
            if (dsTemp.Rows[a]["STATUS"].ToString() == "4") return;
            DataRow drTemp = dsTemp.Rows[a];
            StockTrans_.StockId = StrToInt(drTemp["STOCKID"].ToString());
            StockTrans_.ActId = StrToInt(drTemp["ACTID"].ToString());
            StockTrans_.TransDate = FieldToDateTime(drTemp["TRANSDATE"].ToString());

            ArrayList paramList = new ArrayList();
            AddParams_(paramList, "COMPANYID", Companyid);
            AddParams_(paramList, "CPERIODID", Cperiodid);
            AddParams_(paramList, "STOCKID", StockTrans_.StockId);
            AddParams_(paramList, "TRANSDATE", StockTrans_.TransDate);
            // The next ITEMNO is counted per stock and transaction date. Lot rows below take
            // consecutive numbers starting from it.
            dsTemp = GetDataTableForParams_("SELECT MAX(ITEMNO) ITEMNO " + " FROM STOCKTRANS" + " WHERE COMPANYID = @COMPANYID " + " AND CPERIODID = @CPERIODID " + " AND STOCKID = @STOCKID" + " AND TRANSDATE = @TRANSDATE", paramList);
            StockTrans_.ItemNo = StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1;

            StockTrans_.Debit = 0;
            StockTrans_.Credit = 0;
            StockTrans_.QEntry = 0;
            StockTrans_.QExit = 0;
            StockTrans_.Description = drTemp["DESCRIPTION"].ToString();
            StockTrans_.EmployeeId = StrToInt(drTemp["EMPLOYEEID"].ToString());
            StockTrans_.Root = VRoot;
            StockTrans_.RootId = StrToInt(drTemp["RECEIPTID"].ToString());
            StockTrans_.RootReceiptNo = drTemp["RECEIPTNO"].ToString();
            StockTrans_.RootReceiptItemNo = VRootItemNo;
            // The transfer direction chooses both the depot and the type: entry uses DEPOTIDENTRY
            // with type 3549, and exit uses DEPOTIDEXIT with type 3550.
            if(VRoot == RL.StokTransfer_304 & Giris)
            {
                StockTrans_.DepotId = StrToInt(drTemp["DEPOTIDENTRY"].ToString());
                StockTrans_.TransType = 3549;
            }
            else if(VRoot == RL.StokTransfer_304 & !Giris)
            {
                StockTrans_.DepotId = StrToInt(drTemp["DEPOTIDEXIT"].ToString());
                StockTrans_.TransType = 3550;
            }
            else
                StockTrans_.DepotId = StrToInt(drTemp["DEPOTID"].ToString());
            // Transfers are valued at PRICE and other lines at NETPRICE. Total is price times line
            // quantity; for example, NETPRICE 12.5 times QUANTITY 4 gives 50.
            if (VRoot == RL.StokTransfer_304)
                StockTrans_.Price = StrToFloat(drTemp["PRICE"].ToString());
            else
                StockTrans_.Price = StrToFloat(drTemp["NETPRICE"].ToString());
            StockTrans_.Total = StockTrans_.Price * StrToFloat(drTemp["QUANTITY"].ToString());
            StockTrans_.CurrPrice = StockTrans_.Price;
            StockTrans_.CurrCode = SystemDoviz;
            StockTrans_.CurrExc = 1;
            StockTrans_.CurrDate = GetDate();
            StockTrans_.Vat = 0;
            StockTrans_.VatTotal = 0;
            // The VAT columns exist only in the non-transfer select, so transfers post VAT and
            // VATTOTAL as 0.
            if (drTemp.Table.Columns.IndexOf("VAT") > -1)
                StockTrans_.Vat = FieldToFloat(drTemp["VAT"]);
            if (drTemp.Table.Columns.IndexOf("VATTOTAL") > -1)
                StockTrans_.VatTotal = FieldToFloat(drTemp["VATTOTAL"]);

            StockTrans_.CurrDate = GetDate();
           

            // Both sides are cleared so that only the direction chosen below has a value: QEntry
            // and Debit on entry, QExit and Credit on exit. CurrTotal, as Debit + Credit, then
            // equals that one side.
            StockTrans_.StockLotsId = 0;
            StockTrans_.QEntry = 0;
            StockTrans_.Debit = 0;
            StockTrans_.QExit = 0;
            StockTrans_.Credit = 0;

            if (Giris)
            {
                StockTrans_.QEntry = StrToFloat(drTemp["QUANTITY"].ToString());
                StockTrans_.Debit = StockTrans_.QEntry * StockTrans_.Price;
            }
            else
            {
                StockTrans_.QExit = StrToFloat(drTemp["QUANTITY"].ToString());
                StockTrans_.Credit = StockTrans_.QExit * StockTrans_.Price;
            }

            StockTrans_.CurrTotal = StockTrans_.Debit + StockTrans_.Credit;

            // Lot records are matched on the same ROOT and ROOTID and on UNITIDTRANS equal to the
            // stock id.
            ArrayList lotParamList = new ArrayList();
            AddParams_(lotParamList, "UNITIDTRANS", StockTrans_.StockId);
            DataTable stktrDT = GetDataTableForParams_("SELECT STOCKLOTSID, QUANTITY FROM STOCKLOTSTRANS WHERE " + CompanyWhere()
                                        + " AND ROOT = " + VRoot
                                        + " AND ROOTID = " + VRootId
                                        + " AND UNITIDTRANS = @UNITIDTRANS", lotParamList);
            // Each lot row produces its own STOCKTRANS row, with the lot's quantity and
            // StockLotsId, and ItemNo rises after each insert. For example, lots of 3 and 2 on a
            // 5-unit entry at price 10 post QEntry 3 with Debit 30 as row n, and QEntry 2 with
            // Debit 20 as row n+1. Total keeps the whole line's value in each row.
            for (int i = 0; i < stktrDT.Rows.Count; i++)
            {
                drTemp = stktrDT.Rows[i];
                StockTrans_.StockLotsId = StrToInt(drTemp["STOCKLOTSID"].ToString());
                
                if (Giris)
                {
                    StockTrans_.QEntry = StrToFloat(drTemp["QUANTITY"].ToString());
                    StockTrans_.Debit = StockTrans_.QEntry * StockTrans_.Price;
                }
                else
                {
                    StockTrans_.QExit = StrToFloat(drTemp["QUANTITY"].ToString());
                    StockTrans_.Credit = StockTrans_.QExit * StockTrans_.Price;
                }

                StockTrans_.CurrTotal = StockTrans_.Debit + StockTrans_.Credit;
                AddStockTrans(StockTrans_);
                StockTrans_.ItemNo = StockTrans_.ItemNo + 1;
            }

            // Without lot rows, a single movement is inserted with the full line quantity and
            // StockLotsId 0.
            if (stktrDT.Rows.Count == 0)
                AddStockTrans(StockTrans_);

        }


       
    }

    /// <summary>
    /// Records that a receipt item row fulfils an order line, and then updates order statuses. The
    /// row's GLBALERTID is used as the order receipt id and EDITUSERID as the order item number.
    /// Nothing happens unless both are non-zero.
    /// </summary>
    public void DeliveryOrderTransOlustur(DataRow fisrow, int VRoot, int VRootId, string masterTransTableName)
    {
        if (Online == false) return;
        if (StrToInt(fisrow["GLBALERTID"].ToString()) != 0 && StrToInt(fisrow["EDITUSERID"].ToString()) != 0)
        {
            OrdersTrans OrdersTrans_ = new OrdersTrans();
            OrdersTrans_.ReceiptId = StrToInt(fisrow["GLBALERTID"].ToString());
            OrdersTrans_.ItemNo = StrToInt(fisrow["EDITUSERID"].ToString());
            OrdersTrans_.Root = VRoot;
            OrdersTrans_.RootId = VRootId;
            OrdersTrans_.TransItemNo = StrToInt(fisrow["ITEMNO"].ToString());
            // RootReceiptNo takes the row's RECEIPTID and RootReceiptItemNo its ITEMNO, both as
            // text. TransDate comes from the row's INSERTDATE.
            OrdersTrans_.RootReceiptNo = fisrow["RECEIPTID"].ToString();
            OrdersTrans_.RootReceiptItemNo = fisrow["ITEMNO"].ToString();
            OrdersTrans_.Quantity = StrToFloat(fisrow["QUANTITY"].ToString());
            OrdersTrans_.Quantity2 = StrToFloat(fisrow["QUANTITY2"].ToString());
            OrdersTrans_.Quantity3 = StrToFloat(fisrow["QUANTITY3"].ToString());
            OrdersTrans_.TransDate = StrToDateTime(fisrow["INSERTDATE"].ToString());
            AddOrdersTrans(OrdersTrans_, masterTransTableName);
          
            int orderReceiptId = OrdersTrans_.ReceiptId;
            // For "ORDERS", every item of the order with the row's STOCKID is set to STATUS 3. The
            // header is set to 3 only when no item with STATUS 2 remains; for example, of two
            // items at 2, delivering the first leaves the header unchanged, and delivering the
            // second closes it. Any other table name sets its header STATUS to 3 directly.
            if (masterTransTableName == "ORDERS")
            {
                int orderStockId = StrToInt(fisrow["STOCKID"].ToString());
                RunCommand_("UPDATE " + masterTransTableName + "ITEM SET STATUS = 3 " +
                    " WHERE COMPANYID=" + Companyid + " AND CPERIODID=" + Cperiodid + " AND RECEIPTID=" + orderReceiptId +
                    " AND STOCKID=" + orderStockId, null);


                ArrayList closedParamList = new ArrayList();
                AddParams_(closedParamList, "COMPANYID", Companyid);
                AddParams_(closedParamList, "CPERIODID", Cperiodid);
                AddParams_(closedParamList, "RECEIPTID", orderReceiptId);
                DataTable closedDT = GetDataTableForParams_("SELECT STATUS FROM " + masterTransTableName + "ITEM WHERE STATUS=2 AND " +
                    " COMPANYID = @COMPANYID AND CPERIODID = @CPERIODID AND RECEIPTID = @RECEIPTID", closedParamList);
                if (closedDT.Rows.Count == 0)
                    RunCommand_("UPDATE " + masterTransTableName + " SET STATUS=3 WHERE COMPANYID=" + Companyid + 
                        " AND CPERIODID=" + Cperiodid + " AND RECEIPTID=" + orderReceiptId, null);

            }
            else
                RunCommand_("UPDATE " + masterTransTableName + " SET STATUS=3 WHERE COMPANYID=" + Companyid + " AND CPERIODID=" + Cperiodid + " AND RECEIPTID=" + orderReceiptId, null);

        }
    }


    /// <summary>
    /// Maps each ActTrans field to a named parameter and inserts one ACTTRANS row through
    /// InsertTable_. INSERTDATE uses GetDateTime here, whereas the stock and lot inserts use
    /// GetDate.
    /// </summary>
    private void AddActTrans(ActTrans ActTrans_)
    {
        ArrayList paramList = new ArrayList();

        AddParams_(paramList, "COMPANYID", Companyid);
        AddParams_(paramList, "CPERIODID", Cperiodid);
        AddParams_(paramList, "ACTID", ActTrans_.ActId);
        AddParams_(paramList, "TRANSDATE", ActTrans_.TransDate);
        AddParams_(paramList, "ITEMNO", ActTrans_.ItemNo);
        AddParams_(paramList, "TRANSTYPE", ActTrans_.TransType);
        AddParams_(paramList, "DESCRIPTION", ActTrans_.Description);
        AddParams_(paramList, "EMPLOYEEID", ActTrans_.EmployeeId);
        AddParams_(paramList, "ROOT", ActTrans_.Root);
        AddParams_(paramList, "ROOTID", ActTrans_.RootId);
        AddParams_(paramList, "ROOTRECEIPTNO", ActTrans_.RootReceiptNo);
        AddParams_(paramList, "ROOTRECEIPTITEMNO", ActTrans_.RootReceiptItemNo);
        AddParams_(paramList, "DEBIT", ActTrans_.Debit);
        AddParams_(paramList, "CREDIT", ActTrans_.Credit);
        AddParams_(paramList, "CURRDEBIT", ActTrans_.CurrDebit);
        AddParams_(paramList, "CURRCREDIT", ActTrans_.CurrCredit);
        AddParams_(paramList, "CURRCODE", ActTrans_.CurrCode);
        AddParams_(paramList, "CURREXC", ActTrans_.CurrExc);
        AddParams_(paramList, "CURRDATE", ActTrans_.CurrDate);
        AddParams_(paramList, "INSERTDATE", GetDateTime());
        InsertTable_("ACTTRANS", paramList);

        paramList.Clear();
        AddParams_(paramList, "COMPANYID", Companyid);
        AddParams_(paramList, "ACTID", ActTrans_.ActId);
        AddParams_(paramList, "DEBIT", ActTrans_.Debit);
        AddParams_(paramList, "CREDIT", ActTrans_.Credit);
    }

    /// <summary>
    /// Inserts one STOCKTRANS row from the values the object holds at call time. This is why
    /// StokHareketOlustur can change the same instance and call again for the next lot. GRADEID is
    /// always 0.
    /// </summary>
    private void AddStockTrans(StockTrans StockTrans_)
    {
        ArrayList paramList = new ArrayList();

        AddParams_(paramList, "COMPANYID", Companyid);
        AddParams_(paramList, "CPERIODID", Cperiodid);
        AddParams_(paramList, "STOCKID", StockTrans_.StockId);
        AddParams_(paramList, "ACTID", StockTrans_.ActId);
        AddParams_(paramList, "TRANSDATE", StockTrans_.TransDate);
        AddParams_(paramList, "ITEMNO", StockTrans_.ItemNo);
        AddParams_(paramList, "TRANSTYPE", StockTrans_.TransType);
        // Descriptions longer than 50 characters are cut to their first 50 before insert.
        if (StockTrans_.Description.Length > 50)
            AddParams_(paramList, "DESCRIPTION", StockTrans_.Description.Substring(0, 50));
        else
            AddParams_(paramList, "DESCRIPTION", StockTrans_.Description);
        AddParams_(paramList, "EMPLOYEEID", StockTrans_.EmployeeId);
        AddParams_(paramList, "ROOT", StockTrans_.Root);
        AddParams_(paramList, "ROOTID", StockTrans_.RootId);
        AddParams_(paramList, "GRADEID", 0);
        AddParams_(paramList, "STOCKLOTSID", StockTrans_.StockLotsId);
        AddParams_(paramList, "ROOTRECEIPTNO", StockTrans_.RootReceiptNo);
        AddParams_(paramList, "ROOTRECEIPTITEMNO", StockTrans_.RootReceiptItemNo);
        AddParams_(paramList, "DEPOTID", StockTrans_.DepotId);
        AddParams_(paramList, "QEXIT", StockTrans_.QExit);
        AddParams_(paramList, "QENTRY", StockTrans_.QEntry);
        AddParams_(paramList, "PRICE", StockTrans_.Price);
        AddParams_(paramList, "TOTAL", StockTrans_.Total);
        AddParams_(paramList, "VAT", StockTrans_.Vat);
        AddParams_(paramList, "VATTOTAL", StockTrans_.VatTotal);
        AddParams_(paramList, "CURRPRICE", StockTrans_.CurrPrice);
        AddParams_(paramList, "CURRTOTAL", StockTrans_.CurrTotal);
        AddParams_(paramList, "CURRCODE", StockTrans_.CurrCode);
        AddParams_(paramList, "CURREXC", StockTrans_.CurrExc);
        AddParams_(paramList, "CURRDATE", StockTrans_.CurrDate);
        AddParams_(paramList, "INSERTDATE", GetDate());
        InsertTable_("STOCKTRANS", paramList);
        paramList.Clear();
        AddParams_(paramList, "COMPANYID", Companyid);
        AddParams_(paramList, "STOCKID", StockTrans_.StockId);
        AddParams_(paramList, "DEPOTID", StockTrans_.DepotId);
        AddParams_(paramList, "QENTRY", StockTrans_.QEntry);
        AddParams_(paramList, "QEXIT", StockTrans_.QExit);
        AddParams_(paramList, "DEBIT", StockTrans_.Debit);
        AddParams_(paramList, "CREDIT", StockTrans_.Credit);
        AddParams_(paramList, "QDEPOT", StockTrans_.QEntry - StockTrans_.QExit);
    }
    /// <summary>
    /// Inserts one STOCKLOTSTRANS row, with the ENTRYEXIT flag from the object's entryexit field
    /// and three quantity columns.
    /// </summary>
    private void AddStockLotTrans(StockLotTrans StockLotsTrans_)
    {
        ArrayList paramList = new ArrayList();

        AddParams_(paramList, "COMPANYID", Companyid);
        AddParams_(paramList, "CPERIODID", Cperiodid);
        AddParams_(paramList, "TRANSDATE", StockLotsTrans_.TransDate);
        AddParams_(paramList, "ROOT", StockLotsTrans_.Root);
        AddParams_(paramList, "ROOTID", StockLotsTrans_.RootId);
        AddParams_(paramList, "STOCKLOTSID", StockLotsTrans_.StockLotsId);
        AddParams_(paramList, "ROOTRECEIPTNO", StockLotsTrans_.RootReceiptNo);
        AddParams_(paramList, "ROOTRECEIPTITEMNO", StockLotsTrans_.RootReceiptItemNo);
        AddParams_(paramList, "DEPOTID", StockLotsTrans_.DepotId);
        AddParams_(paramList, "ENTRYEXIT", StockLotsTrans_.entryexit);
        AddParams_(paramList, "QUANTITY", StockLotsTrans_.Quantity);
        AddParams_(paramList, "QUANTITY2", StockLotsTrans_.Quantity2);
        AddParams_(paramList, "QUANTITY3", StockLotsTrans_.Quantity3);
        AddParams_(paramList, "INSERTDATE", GetDate());
        InsertTable_("STOCKLOTSTRANS", paramList);

        paramList.Clear();
    }

    
    /// <summary>
    /// The target table is the given name plus "TRANS"; for example, "ORDERS" writes to
    /// ORDERSTRANS.
    /// </summary>
    private void AddOrdersTrans( OrdersTrans OrdersTrans_, string masterTransTableName)
    {
        ArrayList paramList = new ArrayList();

        AddParams_(paramList, "COMPANYID", Companyid);
        AddParams_(paramList, "CPERIODID", Cperiodid);
        AddParams_(paramList, "RECEIPTID", OrdersTrans_.ReceiptId);
        AddParams_(paramList, "TRANSDATE", OrdersTrans_.TransDate);
        AddParams_(paramList, "ITEMNO", OrdersTrans_.ItemNo);
        AddParams_(paramList, "ROOTRECEIPTNO", OrdersTrans_.RootReceiptNo);
        AddParams_(paramList, "ROOTRECEIPTITEMNO", OrdersTrans_.RootReceiptItemNo);
        AddParams_(paramList, "ROOT", OrdersTrans_.Root);
        AddParams_(paramList, "ROOTID", OrdersTrans_.RootId);
        AddParams_(paramList, "TRANSITEMNO", OrdersTrans_.TransItemNo);
        AddParams_(paramList, "QUANTITY", OrdersTrans_.Quantity);
        AddParams_(paramList, "QUANTITY2", OrdersTrans_.Quantity2);
        AddParams_(paramList, "QUANTITY3", OrdersTrans_.Quantity3);
        InsertTable_(masterTransTableName+"TRANS", paramList);

    }
    
    /// <summary>
    /// Inserts one BANKTRANS row. It also stores CURRCODETRANS, which BankaHareketOlustur sets
    /// equal to CURRCODE.
    /// </summary>
    private void AddBankTrans(BankTrans BankTrans_)
    {
        ArrayList paramList = new ArrayList();

        AddParams_(paramList, "COMPANYID", Companyid);
        AddParams_(paramList, "CPERIODID", Cperiodid);
        AddParams_(paramList, "BANKID", BankTrans_.BankId);
        AddParams_(paramList, "ACTID", BankTrans_.ActId);
        AddParams_(paramList, "BANKID", BankTrans_.BankId);
        AddParams_(paramList, "TRANSDATE", BankTrans_.TransDate);
        AddParams_(paramList, "ITEMNO", BankTrans_.ItemNo);
        AddParams_(paramList, "TRANSTYPE", BankTrans_.TransType);
        AddParams_(paramList, "DESCRIPTION", BankTrans_.Description);
        AddParams_(paramList, "ROOTRECEIPTNO", BankTrans_.RootReceiptNo);
        AddParams_(paramList, "ROOTRECEIPTITEMNO", BankTrans_.RootReceiptItemNo);
        AddParams_(paramList, "ROOT", BankTrans_.Root);
        AddParams_(paramList, "ROOTID", BankTrans_.RootId);
        AddParams_(paramList, "DEBIT", BankTrans_.Debit);
        AddParams_(paramList, "CREDIT", BankTrans_.Credit);
        AddParams_(paramList, "CURRDEBIT", BankTrans_.CurrDebit);
        AddParams_(paramList, "CURRCREDIT", BankTrans_.CurrCredit);
        AddParams_(paramList, "CURRCODE", BankTrans_.CurrCode);
        AddParams_(paramList, "CURREXC", BankTrans_.CurrExc);
        AddParams_(paramList, "CURRDATE", BankTrans_.CurrDate);
        AddParams_(paramList, "CURRCODETRANS", BankTrans_.CurrCodeTrans);
        InsertTable_("BANKTRANS", paramList);
        paramList.Clear();
        AddParams_(paramList, "COMPANYID", Companyid);
        AddParams_(paramList, "BANKID", BankTrans_.BankId);
        AddParams_(paramList, "DEBIT", BankTrans_.Debit);
        AddParams_(paramList, "CREDIT", BankTrans_.Credit);
    }
}
