/*
 * Sends pending records from the local SQL Server CE tables to the second database reached through
 * the underscore-suffixed helpers (GetDataTable_, InsertTable_, RunCommand_, GetTableMaxValue_),
 * and builds DataGrid column styles for display. SendDosyaWithParam selects a table's pending
 * header rows and inserts each one remotely under a newly allocated key. It rewrites local
 * references to that key, copies detail rows and runs posting routines chosen by the record's
 * type. It then marks the local row as sent. Each row runs inside its own remote and local
 * transaction, and an exception rolls both back and restores the local row.
 * EntegrasyonSendRecordToServer calls SendDosya over a fixed table order, guarded by a
 * caller-owned reentrancy flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using TrxControls;


public partial class lorvilioLib
{
    /// <summary>
    /// Returns true once every selected row has been handled. It returns false when the local table
    /// is missing, or when an exception is swallowed because HideHataMessage is set. Otherwise it
    /// rethrows the error as a plain Exception that carries only the message.
    /// PerakendeSatisProcCalistir switches the posting routines off and selects the retail
    /// stored-procedure path.
    /// </summary>
    public bool SendDosyaWithParam(string VTableName, string Keyfield, bool PerakendeSatisProcCalistir)
    {
        // Declared outside the try so both catch blocks can hand the local key of the row that
        // failed to CeTablodaIslemiGeriAl. It stays 0 if the failure happens before the first row
        // is reached.
        int eskiKeyfield = 0;
        string ayrintidosya;
        // A missing local table ends the call at once, before any transaction is opened or any
        // progress bar is set.
        if (!CeLib.CeTabloVarmi(VTableName))
            return false;
        ayrintidosya = VTableName + "ITEM";
        try
        {
            ArrayList ParamList = new ArrayList();
            Online = true;
            if (VTableName == "STOCK")
            {
                // Each table has its own filter for pending rows. STOCK and ACT take rows with
                // STATUS 5, NOTES takes negative ids and INVOICE takes any STATUS except 5.
                // EMPLOYEELOGINOUT takes only sessions whose ENDDATE is set, and every other table
                // takes all rows of the company. Rows marked sent get COMPANYID -1, so they fall
                // out of the COMPANYID filter on the next run.
                panelBaslikDosya = CeLib.CeGetDataTable("SELECT * FROM " + VTableName + " WHERE COMPANYID = " + Companyid + " AND STATUS = 5");
                ayrintidosya = "STOCKBARCODES";
            }
            else if (VTableName == "ACT")
            {
                // The balance columns are selected as literal zeros, so the inserted account
                // starts with zero debit, credit and remaining totals instead of the local
                // figures. Only the listed columns become insert parameters.
                panelBaslikDosya = CeLib.CeGetDataTable("SELECT 0 DEBIT,0 CREDIT,0 REMTOTAL,0 CURRDEBIT,0 CURRCREDIT,0 CURRREMTOTAL,COMPANYID,STATUS,CURRCODE,ACTTYPE,CONTACTNAME,CITY,TOWN,ACTID,ACTNO,ACTNAME,ADDRESS1,ADDRESS2,TAXOFFICE,TAXNO,PHONE1,PHONE2,GSM,NOTEID FROM " + VTableName + " WHERE COMPANYID = " + Companyid + " AND STATUS = 5");
                ayrintidosya = "";
            }
            else if (VTableName == "NOTES")
            {
                panelBaslikDosya = CeLib.CeGetDataTable("SELECT * FROM " + VTableName + " WHERE COMPANYID = " + Companyid + " AND NOTESID < 0");
                ayrintidosya = "";
            }
            else if (VTableName == "INVOICE")
            {
                panelBaslikDosya = CeLib.CeGetDataTable("SELECT * FROM " + VTableName + " WHERE COMPANYID = " + Companyid + " AND STATUS <> 5");
            }
            else if (VTableName == "EMPLOYEELOGINOUT")
                panelBaslikDosya = CeLib.CeGetDataTable("SELECT * FROM " + VTableName + " WHERE COMPANYID = " + Companyid + " AND ENDDATE IS NOT NULL");
            else
                panelBaslikDosya = CeLib.CeGetDataTable("SELECT * FROM " + VTableName + " WHERE COMPANYID = " + Companyid);
            SetProgresBar(0, panelBaslikDosya.Rows.Count);
            int VRootType = 0;
            int yenikayit = 0;
            bool PerakendeSatisParam = PerakendeSatisProcCalistir;
            SetNullFields(ref panelBaslikDosya);
            if (panelBaslikDosya.Rows.Count > 0)
                WriteLog("Kayıt Sayısı :" + panelBaslikDosya.Rows.Count.ToString() + " | SELECT * FROM " + VTableName + " WHERE COMPANYID = " + Companyid);
            for (int p = 0; p < panelBaslikDosya.Rows.Count; p++)
            {
                // A log line is written only for tables with more than two columns. Each field is
                // appended only when that column exists, with no separator between fields: row 3
                // with RECEIPTID 17 and TOTAL 250 logs "3|RID:17TOTAL:250".
                if (panelBaslikDosya.Columns.Count > 2)
                {
                    string ss = "";
                    if (TableAlanAra(panelBaslikDosya, "RECEIPTID"))
                        ss += "RID:" + panelBaslikDosya.Rows[p]["RECEIPTID"].ToString();
                    if (TableAlanAra(panelBaslikDosya, "ACTID"))
                        ss += "ACTID:" + panelBaslikDosya.Rows[p]["ACTID"].ToString();
                    if (TableAlanAra(panelBaslikDosya, "TOTAL"))
                        ss += "TOTAL:" + panelBaslikDosya.Rows[p]["TOTAL"].ToString();
                    if (TableAlanAra(panelBaslikDosya, "DESCRIPTION"))
                        ss += "DESCRIPTION:" + panelBaslikDosya.Rows[p]["DESCRIPTION"].ToString();
                    WriteLog(p + "|" + ss);
                }
                ProgresBarStepRecord((p + 1) + " / " + panelBaslikDosya.Rows.Count);
                // DoEvents keeps the form responsive during a long loop. It also lets UI events
                // run between rows, which is why the caller's reentrancy flag matters.
                Application.DoEvents();
                // The retail flag is worked out again for every invoice row, from the caller's
                // value kept in PerakendeSatisParam or a STATUS of "4". A single status-4 row
                // therefore does not carry retail mode over to the rows after it.
                if (VTableName == "INVOICE")
                    PerakendeSatisProcCalistir = PerakendeSatisParam || panelBaslikDosya.Rows[p]["STATUS"].ToString() == "4";//Perakende Satış
                if (VTableName == "STOCK")
                {
                    // A stock whose STOCKNO already exists as a remote barcode is skipped before
                    // any transaction is opened. It is neither inserted nor marked, so it keeps
                    // STATUS 5 and is checked again on every run. Single quotes are doubled to
                    // keep the SQL literal intact.
                    dsTemp = GetDataTable_("SELECT STOCKID FROM STOCKBARCODES  WHERE COMPANYID = " + Companyid + " AND BARCODE = '" + panelBaslikDosya.Rows[p]["STOCKNO"].ToString().Replace("'", "''") + "'");
                    if (dsTemp.Rows.Count > 0)
                        continue;
                }
                // The remote transaction covers this one row and is committed at the end of the
                // iteration. A failure on row 5 therefore leaves rows 0–4 sent.
                BeginTransaction();
                // The local key is captured before it is remapped. Later steps use it to find
                // detail rows, promotion rows and the local row to mark.
                eskiKeyfield = StrToInt(panelBaslikDosya.Rows[p][Keyfield].ToString());
                bool kayitAtla = false;
                // kayitAtla skips only the remote insert; the local marking after this block still
                // runs. If GLBALERTID is "1" and NOTENT reads "False", the row is logged and
                // skipped. Otherwise a non-empty EDITDATE skips the row, and when NOTENT is also
                // "False" the remote NOTENT is first set to 0. Only rows with an empty EDITDATE
                // are inserted.
                if (VTableName == "STOCKTRANSREC")
                {
                    if (panelBaslikDosya.Rows[p]["GLBALERTID"].ToString() == "1")
                    {
                        dsTemp = CeGetDataTable("SELECT NOTENT FROM STOCKTRANSREC WHERE COMPANYID = " + Companyid + " AND CPERIODID = " + Cperiodid + " AND RECEIPTID = " + panelBaslikDosya.Rows[p]["RECEIPTID"].ToString());
                        if (dsTemp.Rows.Count > 0)
                            if (dsTemp.Rows[0]["NOTENT"].ToString() == "False")
                            {
                                WriteLog(panelBaslikDosya.Rows[p]["RECEIPTID"].ToString() + " Nolu Fiş Ref. Transfer Kabul Yapılmış. Sizdeki Değişiklikler İptal Oldu");
                                kayitAtla = true;
                            }
                    }
                    // The single & binds tighter than &&, so the test reads !kayitAtla &&
                    // (EDITDATE is set & NOTENT is "False").
                    if (!kayitAtla && panelBaslikDosya.Rows[p]["EDITDATE"].ToString() != "" & panelBaslikDosya.Rows[p]["NOTENT"].ToString() == "False")
                    {
                        RunCommand_("UPDATE STOCKTRANSREC SET NOTENT = 0 WHERE COMPANYID = " + Companyid + " AND CPERIODID = " + Cperiodid + " AND RECEIPTID = " + panelBaslikDosya.Rows[p]["RECEIPTID"].ToString(), null);
                        kayitAtla = true;
                    }
                    else if (!kayitAtla && panelBaslikDosya.Rows[p]["EDITDATE"].ToString() != "")
                        kayitAtla = true;
                }
                if (!kayitAtla)
                {
                    // ParamList is shared by every row, so it must be cleared before each row's
                    // parameters are built.
                    ParamList.Clear();
                    // Every selected column becomes a parameter, except UNITNAME for STOCK and
                    // REMTYPENAME for ACT. For STOCK and ACT, a second STATUS entry with value 2
                    // is appended right after the row's own STATUS.
                    for (int q = 0; q < panelBaslikDosya.Columns.Count; q++)
                    {
                        if (VTableName == "STOCK" && panelBaslikDosya.Columns[q].ColumnName == "UNITNAME")
                            continue;
                        if (VTableName == "ACT" && panelBaslikDosya.Columns[q].ColumnName == "REMTYPENAME")
                            continue;
                        AddParams_(ParamList, panelBaslikDosya.Columns[q].ColumnName, panelBaslikDosya.Rows[p][panelBaslikDosya.Columns[q].ColumnName]);
                        if (VTableName == "STOCK" || VTableName == "ACT")
                        {
                            if (panelBaslikDosya.Columns[q].ColumnName == "STATUS")
                                AddParams_(ParamList, "STATUS", 2);
                        }
                    }
                    yenikayit = GetTableMaxValue_(VTableName, Keyfield);
                    CeBeginTransaction();
                    // Local references are rewritten to the new key so that records sent later
                    // carry the remote id. For example, ACT 12 becoming 5001 makes a local INVOICE
                    // with ACTID 12 go out with 5001. This is why EntegrasyonSendRecordToServer
                    // sends NOTES, then ACT, then the documents.
                    if (VTableName == "NOTES")
                    {
                        CeRunCommand("UPDATE ACT SET NOTEID = " + yenikayit + " WHERE NOTEID = " + eskiKeyfield, null);
                        CeRunCommand("UPDATE NOTES SET NOTESID = " + yenikayit + " WHERE NOTESID = " + eskiKeyfield, null);
                    }
                    else if (VTableName == "ACT")
                    {
                        CeRunCommand("UPDATE ACT SET ACTID = " + yenikayit + ", STATUS = 2 WHERE " + CompanyWhere() + " AND ACTID = " + eskiKeyfield, null);
                        CeRunCommand("UPDATE ACTTRANS SET ACTID = " + yenikayit + " WHERE " + CompanyWhere() + " AND ACTID = " + eskiKeyfield, null);
                        CeRunCommand("UPDATE INVOICE SET ACTID = " + yenikayit + " WHERE " + CompanyWhere() + " AND ACTID = " + eskiKeyfield, null);
                        CeRunCommand("UPDATE ACTRECEIPT SET ACTID = " + yenikayit + " WHERE " + CompanyWhere() + " AND ACTID = " + eskiKeyfield, null);
                        CeRunCommand("UPDATE ORDERS SET ACTID = " + yenikayit + " WHERE " + CompanyWhere() + " AND ACTID = " + eskiKeyfield, null);
                        CeRunCommand("UPDATE DELIVERY SET ACTID = " + yenikayit + " WHERE " + CompanyWhere() + " AND ACTID = " + eskiKeyfield, null);
                        CeRunCommand("UPDATE STOCKRECEIPT SET ACTID = " + yenikayit + " WHERE " + CompanyWhere() + " AND ACTID = " + eskiKeyfield, null);
                    }
                    // The new key is added after the column parameters, so ParamList holds the
                    // row's old key entry and then the new one.
                    AddParams_(ParamList, Keyfield, yenikayit);
                    if (VTableName == "STOCKTRANSREC")
                    {
                        AddParams_(ParamList, "EDITUSERID", UserId);
                        AddParams_(ParamList, "EDITDATE", GetDate());
                    }
                    // The root type is fixed for STOCKCOUNT, STOCK, PUBLICRECEIPT, ACT,
                    // EMPLOYEELOGINOUT and ACTEVENTS. Other tables take it from their TRANSTYPE
                    // column, or 0 when that column is absent. The root type drives every later
                    // branch.
                    if (VTableName == "STOCKCOUNT")
                        VRootType = RL.StokSayim_325;//Stok Sayım Fişi
                    else if (VTableName == "STOCK")
                        VRootType = RL.StokKarti_301;
                    else if (VTableName == "PUBLICRECEIPT")
                        VRootType = 852;//Adisyon Fişi
                    else if (VTableName == "ACT")
                        VRootType = 401;//CariBilgi
                    else if (VTableName == "EMPLOYEELOGINOUT" || VTableName=="ACTEVENTS")
                        VRootType = 24;
                    else if (panelBaslikDosya.Columns.IndexOf("TRANSTYPE") > -1)
                        VRootType = FieldToInt(panelBaslikDosya.Rows[p]["TRANSTYPE"]);
                    // Tables keyed by RECEIPTID get RECEIPTNO added again as a string parameter.
                    if (Keyfield == "RECEIPTID")
                    {
                        AddParams_(ParamList, "RECEIPTNO", panelBaslikDosya.Rows[p]["RECEIPTNO"].ToString());
                    }
                    InsertTable_(VTableName, ParamList);
                    // Post-insert work depends on the root type. Type 852 copies PUBLICRECEIPTITEM
                    // and builds an account movement, while 401 and NOTES need nothing more. Type
                    // 24 marks the local row at once, and every other type goes through detail
                    // copying and posting.
                    if (VRootType == 852)//Adisyon
                    {
                        InsertDetayDosya(panelBaslikDosya.Rows[p], "PUBLICRECEIPTITEM", eskiKeyfield, VRootType, yenikayit, "RECEIPTID", PerakendeSatisProcCalistir);
                        CariHareketOlustur("PUBLICRECEIPTITEM", VRootType, yenikayit);
                    }
                    else if (VRootType == 401 || VTableName == "NOTES")
                    {
                        //Hiçbirşey yapma Sadece alındı
                    }
                    else if (VRootType == 24)
                    {
                        CeLib.CeRunCommand("UPDATE " + VTableName + " SET COMPANYID = -1 WHERE " + Keyfield + "=" + eskiKeyfield, null);
                    }
                    else
                    {
                        // Stock transfers also copy their lot rows from STOCKLOTSTRANS, linked by
                        // ROOTID instead of the key field.
                        if (VRootType == RL.StokTransfer_304)//Stok Transfer
                        {
                            //Lotlu ise Gönder
                            InsertDetayDosya(panelBaslikDosya.Rows[p], "STOCKLOTSTRANS", eskiKeyfield, VRootType, yenikayit, "ROOTID", PerakendeSatisProcCalistir);
                        }
                        // A stock's details are its barcodes and prices, keyed by STOCKID. Every
                        // other table uses the detail table named after it with "ITEM" appended.
                        if (VTableName == "STOCK")
                        {
                            InsertDetayDosya(panelBaslikDosya.Rows[p], "STOCKBARCODES", eskiKeyfield, VRootType, yenikayit, Keyfield, PerakendeSatisProcCalistir);
                            InsertDetayDosya(panelBaslikDosya.Rows[p], "STOCKPRICE", eskiKeyfield, VRootType, yenikayit, Keyfield, PerakendeSatisProcCalistir);
                        }
                        else
                            InsertDetayDosya(panelBaslikDosya.Rows[p], VTableName + "ITEM", eskiKeyfield, VRootType, yenikayit, Keyfield, PerakendeSatisProcCalistir);
                        // Sales invoices also copy their bank payment rows and their
                        // point-promotion rows.
                        if (VRootType == RL.SatisFatura_101)
                        {
                            InsertDetayDosya(panelBaslikDosya.Rows[p], "INVOICEPAYMENTBANK", eskiKeyfield, VRootType, yenikayit, "RECEIPTID", PerakendeSatisProcCalistir);
                            InsertPuanPromosyon(panelBaslikDosya.Rows[p], yenikayit);
                        }
                        // Posting routines run only outside retail mode. An account movement is
                        // built for any non-zero type except the five listed. Cash movements go to
                        // 406, 503, 511, 803 and 704, bank movements to 605, 602 and 704, cheque
                        // movements to 503 and 511, and expense movements to 803. Type 704, for
                        // example, gets cash and bank movements but no account movement.
                        if (!PerakendeSatisProcCalistir)
                        {
                            if (VRootType == RL.StokSayim_325 ||
                                VRootType == RL.KasaOdemeBanka_704 ||
                                VRootType == RL.StokKarti_301 ||
                                VRootType == RL.SatisFatura_101 ||
                                VRootType == RL.StokTransfer_304)
                            { 
                                //Stokla İlgili Hareketler Yapılmaz.
                            }
                            else if (VRootType != 0)
                                CariHareketOlustur(VTableName, VRootType, yenikayit);
                            if (VRootType == RL.NakitTahsilat_406 ||
                                VRootType == RL.MusteriCekGiris_503 ||
                                VRootType == RL.MusteriSenetGiris_511 ||
                                VRootType == RL.GiderFisi_803 ||
                                VRootType == RL.KasaOdemeBanka_704)//KasaOdemeBanka_704 Aynı Zamanda Banka Hareketide Yapıyor
                                KasaHareketOlustur(VTableName, VRootType, yenikayit);
                            if (VRootType == RL.KrediKartiTahsilat_605 ||
                                VRootType == RL.BankaGelenHavale_602 ||
                                VRootType == RL.KasaOdemeBanka_704)//KasaOdemeBanka_704 Aynı Zamanda Banka Hareketide Yapıyor
                                BankaHareketOlustur(VTableName, VRootType, yenikayit);
                            if (VRootType == RL.MusteriCekGiris_503 ||
                                VRootType == RL.MusteriSenetGiris_511)
                                CekHareketOlustur(VTableName, VRootType, yenikayit);
                            if (VRootType == RL.GiderFisi_803)
                                GiderHareketOlustur(VTableName, VRootType, yenikayit);
                        }
                        // A sales invoice whose STATUS is not "4" runs PERAKENDEFISIKAYDET. It
                        // passes the company, the period, the new key and fixed numeric arguments,
                        // then calls KarmaKoliEntegrasyon.
                        if (VRootType == RL.SatisFatura_101)
                        {
                            if (panelBaslikDosya.Rows[p]["STATUS"].ToString() != "4")
                            {

                                dsTemp = GetDataTable_("SELECT * FROM INVOICE WHERE " + CompanyWhere() + "  AND TRANSTYPE = " + VRootType + " AND RECEIPTID = " + yenikayit);
                                RunCommand_("EXEC dbo.PERAKENDEFISIKAYDET " + Companyid + ", " + Cperiodid + ", " + yenikayit + ", 3553, 3519, 3519, 3551, 3553, 0", null);
                                if (VRootType == RL.SatisFatura_101)
                                    KarmaKoliEntegrasyon(VRootType, yenikayit);
                            }
                        }
                        else if (VRootType == RL.SatinalmaFatura_201 && !PerakendeSatisProcCalistir)
                        {
                            // A purchase invoice gets one bank movement per INVOICEPAYMENTBANK
                            // row, and KBTotal sums those rows plus BANKTOTAL. NTotal is CASHTOTAL
                            // minus CASHRETURNTOTAL. A positive KBTotal wins: bank rows of 100 and
                            // 50 post 150 with code 3551. With no bank amounts, a CASHTOTAL of 200
                            // and a CASHRETURNTOTAL of 30 post 170.
                            double KBTotal = 0;
                            double NTotal = 0;
                            KasaHareketOlustur(VTableName, VRootType, yenikayit);
                            BankaHareketOlustur(VTableName, VRootType, yenikayit);
                            dsInvPayBank = GetDataTable_("SELECT A.COMPANYID, A.TRANSDATE, A.ACTID, A.CPERIODID, A.RECEIPTID, A.RECEIPTNO, A.DESCRIPTION, A.CURRCODE, A.CURREXC, A.CURRDATE, B.BANKID, B.TOTAL FROM INVOICE A, INVOICEPAYMENTBANK B WHERE A.COMPANYID = B.COMPANYID AND A.CPERIODID = B.CPERIODID AND A.RECEIPTID = B.RECEIPTID AND A.COMPANYID = " + Companyid + " AND A.TRANSTYPE = " + VRootType + " AND A.RECEIPTID = " + yenikayit);
                            for (int i = 0; i < dsInvPayBank.Rows.Count; i++)
                            {
                                BankaHareketOlustur(dsInvPayBank.Rows[i], VRootType, FieldToFloat(dsInvPayBank.Rows[i]["TOTAL"]));
                                KBTotal += FieldToFloat(dsInvPayBank.Rows[i]["TOTAL"]);
                            }
                            dsTemp = GetDataTable_("SELECT * FROM INVOICE WHERE " + CompanyWhere() + " AND TRANSTYPE = " + VRootType + " AND RECEIPTID = " + yenikayit);
                            // Rows[0] requires the invoice just inserted to be readable. If it is
                            // not, the exception goes to the catch blocks and the row is rolled
                            // back.
                            KBTotal += FieldToFloat(dsTemp.Rows[0]["BANKTOTAL"]);
                            NTotal = FieldToFloat(dsTemp.Rows[0]["CASHTOTAL"]) - FieldToFloat(dsTemp.Rows[0]["CASHRETURNTOTAL"]);
                            if (KBTotal > 0)
                                CariHareketOlustur(dsTemp.Rows[0], VRootType, KBTotal, 3551/*K. Kartı Blokaj*/);
                            else if (NTotal > 0)
                                CariHareketOlustur(dsTemp.Rows[0], VRootType, NTotal/*Nakit, Sodexo*/);
                        }
                        else if (VRootType == RL.SatisIadeFat_104 & PerakendeSatisProcCalistir)
                        {
                            // A sales return in retail mode runs the same stored procedure with a
                            // different set of fixed arguments.
                            dsTemp = GetDataTable_("SELECT * FROM INVOICE WHERE " + CompanyWhere() + "  AND TRANSTYPE = " + VRootType + " AND RECEIPTID = " + yenikayit);
                            RunCommand_("EXEC dbo.PERAKENDEFISIKAYDET " + Companyid + ", " + Cperiodid + ", " + yenikayit + ", 3524, 3518, 3518, 3551, 3524, 0", null);
                        }
                        HafizaTemizle();
                        CeBeginTransaction();
                        // The local stock row gets STATUS 2 so it leaves the STATUS 5 selection.
                        // Its STOCKID was never rewritten locally, so the row's own value still
                        // matches.
                        if (VTableName == "STOCK")
                            CeLib.CeRunCommand("UPDATE STOCK SET STATUS = 2 WHERE COMPANYID = " + Companyid + " AND STOCKID = " + panelBaslikDosya.Rows[p]["STOCKID"].ToString(), null);
                        HafizaTemizle();
                    }
                }

                // The local row is marked sent by setting COMPANYID to -1, which also applies to
                // STOCKTRANSREC rows skipped above. CeRunCommand returns text. If that text
                // contains "unique index", the header and its ITEM rows with the old key are
                // deleted instead. Otherwise the ITEM rows are marked too, when that table exists.
                CeBeginTransaction();
                if (VTableName != "STOCK" && VTableName != "ACT" && VTableName != "NOTES" && VTableName != "EMPLOYEELOGINOUT")
                {
                    int uniqueIndexHatasi=CeLib.CeRunCommand("UPDATE " + VTableName + " SET COMPANYID = -1 WHERE " + Keyfield + "=" + eskiKeyfield, null).IndexOf("unique index");
                    if (uniqueIndexHatasi > -1)
                    {
                        CeLib.CeRunCommand("DELETE " + VTableName + " WHERE " + Keyfield + "=" + eskiKeyfield, null);
                        CeLib.CeRunCommand("DELETE " + VTableName + "ITEM WHERE " + Keyfield + "=" + eskiKeyfield, null);
                    }
                    else
                    {
                        if (CeLib.CeTabloVarmi(VTableName + "ITEM"))
                            CeLib.CeRunCommand("UPDATE " + VTableName + "ITEM SET COMPANYID = -1 WHERE " + Keyfield + "=" + eskiKeyfield, null);
                    }
                }
                    CeCommitTransaction();
                // The local commit comes before the remote one, and both close this row's work
                // before the next row begins.
                CommitTransaction();
                HafizaTemizle();
            }
            return true;
        }
        catch (System.Data.SqlClient.SqlException ex)
        {
            // Both transactions are rolled back and the failing row's COMPANYID is restored. The
            // error is rethrown unless HideHataMessage is set, in which case the method falls
            // through to return false. The SqlException branch behaves the same as the general
            // one.
            RollBackTransaction();
            CeRollBackTransaction();
            CeTablodaIslemiGeriAl(VTableName, Keyfield, eskiKeyfield);
            if (!HideHataMessage)
                throw new Exception(ex.Message);
        }
        catch (Exception ex)
        {
            RollBackTransaction();
            CeRollBackTransaction();
            CeTablodaIslemiGeriAl(VTableName, Keyfield, eskiKeyfield);
            if (!HideHataMessage)
                throw new Exception(ex.Message);
        }
        return false;
    }

    /// <summary>
    /// Copies the local point-promotion rows of a sales invoice (ROOT 101, ROOTID equal to the
    /// local RECEIPTID) to the remote table with ROOTID replaced by the new key. It then deletes
    /// those local rows. drBaslik must be the local header row, because its RECEIPTID is the old
    /// key.
    /// </summary>
    private void InsertPuanPromosyon(DataRow drBaslik, int VRootId)
    {
        using (DataTable dttrans = CeGetDataTable("SELECT * FROM PUANPROMOSYONTRANS WHERE " + CompPeriodWhere() + " AND ROOT = 101 AND ROOTID = " + drBaslik["RECEIPTID"].ToString()))
        {
            ArrayList ParamList = new ArrayList();
            for (int p = 0; p < dttrans.Rows.Count; p++)
            {
                for (int q = 0; q < dttrans.Columns.Count; q++)
                    AddParams_(ParamList, dttrans.Columns[q].ColumnName, dttrans.Rows[p][dttrans.Columns[q].ColumnName]);
                AddParams_(ParamList, "ROOTID", VRootId);
                InsertTable_("PUANPROMOSYONTRANS", ParamList);
            }
            CeRunCommand("DELETE PUANPROMOSYONTRANS WHERE " + CompPeriodWhere() + " AND ROOT = 101 AND ROOTID = " + drBaslik["RECEIPTID"].ToString(), null);
        }
    }

    private void CeTablodaIslemiGeriAl(string VTableName, string Keyfield, int PanelDosyaBaslikRef)
    {
        try
        {
            if (VTableName != "STOCK" && VTableName != "ACT" && VTableName != "NOTES" && VTableName != "EMPLOYEELOGINOUT")
            {
                CeLib.CeRunCommand("UPDATE " + VTableName + " SET COMPANYID = " + Companyid + " WHERE " + Keyfield + "=" + PanelDosyaBaslikRef, null);
                if (CeLib.CeTabloVarmi(VTableName + "ITEM"))
                    CeLib.CeRunCommand("UPDATE " + VTableName + "ITEM SET COMPANYID = " + Companyid + " WHERE " + Keyfield + "=" + PanelDosyaBaslikRef, null);
            }
        }
        catch { }
    }

    /// <summary>
    /// The flag is passed by ref so the caller's own field is set. A second call made while the
    /// first is running, for example through DoEvents, returns at once, and the finally block
    /// always clears the flag.
    /// </summary>
    public void EntegrasyonSendRecordToServer(ref bool InEntegrasyonSendRecord, bool IslemSon, bool tryhata)
    {
        // Returns before the try, so an early exit never resets a flag that the running call still
        // owns.
        if (InEntegrasyonSendRecord)
            return;
        try
        {
            try
            {
                InEntegrasyonSendRecord = true;
                SetProgresBar(0, 9);
                ProgresBarStep("Yeni Notlar Aktarılıyor");
                SendDosya("NOTES", "NOTESID");
                ProgresBarStep("Yeni Cariler Aktarılıyor");
                SendDosya("ACT", "ACTID");
                ProgresBarStep("Yeni Stoklar Aktarılıyor");
                SendDosya("STOCK", "STOCKID");
                ProgresBarStep("Siparişler Aktarılıyor");
                SendDosya("ORDERS", "RECEIPTID");
                ProgresBarStep("İrsaliyeler Aktarılıyor");
                SendDosya("DELIVERY", "RECEIPTID");
                ProgresBarStep("Ziyaret Bilgileri Aktarılıyor..");
                SendDosya("ACTEVENTS", "ACTEVENTSID");
                // After the first ACTEVENTS pass, local events marked -1 are deleted and every
                // ACTVISIT status is reset. ACTEVENTS is sent a second time near the end of the
                // sequence.
                CeRunCommand("DELETE FROM ACTEVENTS WHERE COMPANYID=-1", null);
                CeRunCommand("UPDATE ACTVISIT SET STATUS=0", null);
                ProgresBarStep("Cari İşlem Fişleri Aktarılıyor");
                SendDosya("ACTRECEIPT", "RECEIPTID");
                ProgresBarStep("Banka İşlem Fişleri Aktarılıyor");
                SendDosya("BANKRECEIPT", "RECEIPTID");
                SendDosya("CASHRECEIPT", "RECEIPTID");
                ProgresBarStep("Çek-Senet İşlem Fişleri Aktarılıyor");
                SendDosya("CSRECEIPT", "RECEIPTID");
                ProgresBarStep("Faturalar Aktarılıyor");
                SendDosya("PUBLICRECEIPT", "RECEIPTID");
                SendDosya("INVOICE", "RECEIPTID");
                ProgresBarStep("Gider Fişleri Aktarılıyor");
                SendDosya("EXPREVRECEIPT", "RECEIPTID");
                ProgresBarStep("Stok (G/Ç) Fişleri Aktarılıyor");
                SendDosya("STOCKRECEIPT", "RECEIPTID");
                ProgresBarStep("Transfer Fişleri Aktarılıyor");
                SendDosya("STOCKTRANSREC", "RECEIPTID");
                ProgresBarStep("Sayım Fişleri Aktarılıyor");
                SendDosya("STOCKCOUNT", "STOCKCOUNTID");
                ProgresBarStep("Talep Fişleri Aktarılıyor");
                SendDosya("STOCKREQ", "RECEIPTID");
                ProgresBarStep("Etiket Bilgileri Aktarılıyor");
                SendLabelPrintHistory("LABELPRINTHISTORY");
                ProgresBarStep("Kullanıcı Hareketleri Aktarılıyor");
                SendDosya("EMPLOYEELOGINOUT", "LOGID");
                ProgresBarStep("Cari Olayları Aktarılıyor");
                SendDosya("ACTEVENTS", "ACTEVENTSID");
                SetHiderBar(IslemSon);
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining steps. Its message is passed to MsgUyar only
                // when tryhata is set; otherwise it is dropped silently.
                if (tryhata)
                    MsgUyar("Hata : " + ex.Message);
            }
        }
        finally
        {
            InEntegrasyonSendRecord = false;
        }
    }
    /// <summary>
    /// Adds a two-state, centred check-box column with white alternating rows. Errors are logged
    /// and not thrown, so a failure just leaves the column out. KolonOlusturCheckBox builds the
    /// same column.
    /// </summary>
    public void CheckBoxKolonOlustur(DataGrid grid, DataGridTableStyle ts1, string KolonAdi, int Genislik, string Baslik)
    {
        try
        {
            trxDataGridCheckBoxColumn tsColumn = new trxDataGridCheckBoxColumn();
            tsColumn.Owner = grid;
            tsColumn.MappingName = KolonAdi;//Alanın Tabloda bulunaan Adı
            tsColumn.Width = Genislik;//Sütunun Grid üzerindeki Eni
            tsColumn.NullText = "-Boş-";//Sutunda boş değer bulununca gösterilen değer.
            tsColumn.HeaderText = Baslik;//Sütunun Grid üzerindeki Adı
            tsColumn.AlternatingBackColor = Color.White;//Grid üzerinde Kayıtlar Satır Satır Gruplaşıyor Bunun Arkaplan Rengi
            tsColumn.Alignment = HorizontalAlignment.Center;
            tsColumn.ThreeState = false;
            ts1.GridColumnStyles.Add(tsColumn);
        }
        catch (Exception ex)
        {
            WriteLog("KolonOlustur Hata : " + ex.Message);
        }
    }
    /// <summary>
    /// Left-aligned shortcut for the overload below.
    /// </summary>
    public void KolonOlustur(DataGridTableStyle ts1, string KolonAdi, int Genislik, string Baslik)
    {
        KolonOlustur(ts1, KolonAdi, Genislik, Baslik, HorizontalAlignment.Left);
    }
    /// <summary>
    /// Picks a display format from substrings of the column name, checked in order so that later
    /// matches overwrite earlier ones. "REMTOTAL" matches REMTOTAL and then TOTAL, so it ends up
    /// with "##0.000". "UNITPRICE" gets "##0.00". The matching is case-sensitive.
    /// </summary>
    public void KolonOlustur(DataGridTableStyle ts1, string KolonAdi, int Genislik, string Baslik,HorizontalAlignment Align)
    {
        try
        {
            DataGridTextBoxColumn tsColumn = new DataGridTextBoxColumn();
            tsColumn.MappingName = KolonAdi;//Alanın Tabloda bulunaan Adı
            tsColumn.Width = Genislik;//Sütunun Grid üzerindeki Eni
            tsColumn.NullText = "";//Sutunda boş değer bulununca gösterilen değer.
            tsColumn.HeaderText = Baslik;//Sütunun Grid üzerindeki Adı
            tsColumn.Alignment = Align;
			    if(KolonAdi.IndexOf("INSERTDATE")>-1)
                tsColumn.Format = "dd.MM.yyyy HH:mm";
            if(KolonAdi.IndexOf("QUANTITY")>-1)
                tsColumn.Format = "##0.000";
            if(KolonAdi.IndexOf("REMTOTAL")>-1)
                tsColumn.Format = "##0.00";
            if(KolonAdi.IndexOf("TOTAL")>-1)
                tsColumn.Format = "##0.000";
            if(KolonAdi.IndexOf("QREM")>-1)
                tsColumn.Format = "##0.000";
            if(KolonAdi.IndexOf("PRICE")>-1)
                tsColumn.Format = "##0.00";
            ts1.GridColumnStyles.Add(tsColumn);
        }
        catch (Exception ex)
        {
            WriteLog("KolonOlustur Hata : " + ex.Message);
        }
    }
    /// <summary>
    /// Always returns true without showing anything, so a caller asking for confirmation proceeds
    /// as if it were given.
    /// </summary>
    public bool MsgSor(string Msj)
    {
        return MsgSor(Msj,false);
    }
    public bool MsgSor(string Msj,bool guvenlicikis)
    {
        return true;
    }
    /// <summary>
    /// Returns an empty string whatever the choices are.
    /// </summary>
    public string MsgSecim(string Msj, string secimMsg1, string secimMsg2)
    {
        return "";
    }
    /// <summary>
    /// Neither MsgUyar overload shows or stores anything.
    /// </summary>
    public void MsgUyar(string Msj)
    {
    }
    public void MsgUyar(string Msj,bool bInformation)
    {
    }
    /// <summary>
    /// Date columns show day.month.year, left-aligned.
    /// </summary>
    public void KolonOlusturTarih(DataGrid grid, DataGridTableStyle ts1, string KolonAdi, int Genislik, string Baslik)
    {
        KolonOlusturTextBox(grid, ts1, KolonAdi, Genislik, Baslik, HorizontalAlignment.Left, "dd.MM.yyyy");
    }
    /// <summary>
    /// Numeric columns are right-aligned and use the format the caller passes.
    /// </summary>
    public void KolonOlusturNumeric(DataGrid grid, DataGridTableStyle ts1, string KolonAdi, int Genislik, string Baslik, string Format)
    {
        KolonOlusturTextBox(grid, ts1, KolonAdi, Genislik, Baslik, HorizontalAlignment.Right,Format);
    }
    public void KolonOlusturText(DataGrid grid, DataGridTableStyle ts1, string KolonAdi, int Genislik, string Baslik)
    {
        KolonOlusturTextBox(grid, ts1, KolonAdi, Genislik, Baslik, HorizontalAlignment.Left,"");
    }
    /// <summary>
    /// Shared builder for the text, date and numeric columns. The alternating row colour is set to
    /// the grid's own BackColor, and errors are logged instead of thrown.
    /// </summary>
    public void KolonOlusturTextBox(DataGrid grid, DataGridTableStyle ts1, string KolonAdi, int Genislik, string Baslik, HorizontalAlignment VAlignment, string VFormat)
    {
        try
        {
            trxDataGridTextBoxColumn tsColumn = new trxDataGridTextBoxColumn();
            tsColumn.Owner = grid;
            tsColumn.MappingName = KolonAdi;//Alanın Tabloda bulunaan Adı
            tsColumn.Width = Genislik;//Sütunun Grid üzerindeki Eni
            tsColumn.NullText = "";//Sutunda boş değer bulununca gösterilen değer.
            tsColumn.HeaderText = Baslik;//Sütunun Grid üzerindeki Adı
            tsColumn.Format = VFormat;
            tsColumn.AlternatingBackColor = grid.BackColor;//Grid üzerinde Kayıtlar Satır Satır Gruplaşıyor Bunun Arkaplan Rengi
            tsColumn.Alignment = VAlignment;
            ts1.GridColumnStyles.Add(tsColumn);
        }
        catch (Exception ex)
        {
            WriteLog("KolonOlustur Hata : " + ex.Message);
        }
    }
    /// <summary>
    /// Builds the same two-state, centred check-box column as CheckBoxKolonOlustur.
    /// </summary>
    public void KolonOlusturCheckBox(DataGrid grid, DataGridTableStyle ts1, string KolonAdi, int Genislik, string Baslik)
    {
        try
        {
            trxDataGridCheckBoxColumn tsColumn = new trxDataGridCheckBoxColumn();
            tsColumn.Owner = grid;
            tsColumn.MappingName = KolonAdi;                        //Alanın Tabloda bulunaan Adı
            tsColumn.Width = Genislik;                              //Sütunun Grid üzerindeki Eni
            tsColumn.NullText = "-Boş-";                            //Sutunda boş değer bulununca gösterilen değer.
            tsColumn.HeaderText = Baslik;                           //Sütunun Grid üzerindeki Adı
            tsColumn.AlternatingBackColor = Color.White;            //Grid üzerinde Kayıtlar Satır Satır Gruplaşıyor Bunun Arkaplan Rengi
            tsColumn.Alignment = HorizontalAlignment.Center;
            tsColumn.ThreeState = false;
            ts1.GridColumnStyles.Add(tsColumn);
        }
        catch (Exception ex)
        {
            WriteLog("KolonOlustur Hata : " + ex.Message);
        }
    }
    /// <summary>
    /// Selects the whole current row whenever the current cell changes. sender must be a DataGrid,
    /// otherwise the cast throws.
    /// </summary>
    private void dataGridCurrentCellChanged(object sender, EventArgs e)
    {
        ((DataGrid)sender).Select(((DataGrid)sender).CurrentRowIndex);
    }
}
