/*
 * Shared application state plus helper methods for pricing, stock balances, form scaling, log
 * rotation and table checks. The public fields hold session context (company, period, user, depot,
 * flags), and the query helpers read Companyid and Cperiodid directly, so those fields must be set
 * before the helpers are called. GetFiyat finds a price through a chain of lookups, each able to
 * replace what the previous step found. The balance methods return -1 when no row with a non-zero
 * balance comes back. ScaleControl resizes forms designed at ProjeEkranWidth x ProjeEkranHeight to
 * the real screen. The Ce-prefixed methods pass their arguments to a lorvilioLibCe instance.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using Microsoft.Win32;
    public partial class lorvilioLib
    {
   

        /// <summary>
        /// Numeric codes for document kinds; each field name ends in its own value. They are
        /// instance fields rather than constants, so callers read them through an instance such as
        /// RL. The literals 302, 303 and 325 in the lot balance queries match StokGiris_302,
        /// StokCikis_303 and StokSayim_325.
        /// </summary>
        public class RootList
        {
            public int SatisFatura_101 = 101;
            public int SatisIrsaliye_102 = 102;
            public int SatisSiparis_103 = 103;
            public int SatisIadeFat_104 = 104;
            public int SatisIadeIrs_120 = 120;
            public int SatinalmaFatura_201 = 201;
            public int SatinalmaIrs_202 = 202;
            public int SatinalmaSip_203 = 203;
            public int SatinalmaIadeFat_204 = 204;
            public int StokKarti_301 = 301;
            public int StokGiris_302 = 302;
            public int StokCikis_303 = 303;
            public int StokTransfer_304 = 304;
            public int StokSayim_325 = 325;
            public int StokTalep_315 = 315;
            public int NakitOdeme_403 = 403;
            public int CariGidenHavale_404 = 404;
            public int NakitTahsilat_406 = 406;
            public int CariGelenHavale_407 = 407;
            public int CariVirman_408 = 408;
            public int BankaGelenHavale_602 = 602;
            public int BankaGidenHavale_603 = 603;
            public int BankaVirman_604 = 604;
            public int KrediKartiTahsilat_605 = 605;
            public int KrediKartiOdeme_606 = 606;
            public int BankaGider_611 = 611;
            public int Bankagelir_613 = 613;
            public int KasaNakitOdeme_703 = 703;
            public int KasaNakitTahsilat_707 = 707;
            public int GelirFisi_802 = 802;
            public int GiderFisi_803 = 803;
            public int MusteriCekGiris_503 = 503;
            public int MusteriCekHareket_504 = 504;
            public int FirmaCekGiris_507 = 507;
            public int FirmaCekHareket_508 = 508;
            public int MusteriSenetGiris_511 = 511;
            public int MusteriSenetHareket_512 = 512;
            public int FirmaSenetGiris_515 = 515;
            public int KasaOdemeBanka_704 = 704;
            public int FirmaSenetHareket_516 = 516;
            public RootList() { }
        }

        /// <summary>
        /// Field names and order follow the Windows CE SYSTEM_POWER_STATUS_EX2 power-status
        /// structure. It is the EX layout plus voltage, current, consumption, temperature and
        /// chemistry fields.
        /// </summary>
        public class SYSTEM_POWER_STATUS_EX2
        {
            public System.Byte ACLineStatus;
            public System.Byte BatteryFlag;
            public System.Byte BatteryLifePercent;
            public System.Byte Reserved1;
            public System.UInt32 BatteryLifeTime;
            public System.UInt32 BatteryFullLifeTime;
            public System.Byte Reserved2;
            public System.Byte BackupBatteryFlag;
            public System.Byte BackupBatteryLifePercent;
            public System.Byte Reserved3;
            public System.UInt32 BackupBatteryLifeTime;
            public System.UInt32 BackupBatteryFullLifeTime;
            public System.UInt32 BatteryVoltage;
            public System.UInt32 BatteryCurrent;
            public System.UInt32 BatteryAverageCurrent;
            public System.UInt32 BatteryAverageInterval;
            public System.UInt32 BatterymAHourConsumed;
            public System.UInt32 BatteryTemperature;
            public System.UInt32 BackupBatteryVoltage;
            public System.Byte BatteryChemistry;
        }

        /// <summary>
        /// The shorter power-status layout: the same leading fields as SYSTEM_POWER_STATUS_EX2,
        /// without the voltage and current block.
        /// </summary>
        public class SYSTEM_POWER_STATUS_EX
        {
            public System.Byte ACLineStatus;
            public System.Byte BatteryFlag;
            public System.Byte BatteryLifePercent;
            public System.Byte Reserved1;
            public System.UInt32 BatteryLifeTime;
            public System.UInt32 BatteryFullLifeTime;
            public System.Byte Reserved2;
            public System.Byte BackupBatteryFlag;
            public System.Byte BackupBatteryLifePercent;
            public System.Byte Reserved3;
            public System.UInt32 BackupBatteryLifeTime;
            public System.UInt32 BackupBatteryFullLifeTime;
        }

        /// <summary>
        /// Plain field holder with no behavior. Its DateTime fields start as DateTime.MinValue and
        /// its string fields as null until a caller sets them.
        /// </summary>
        public class CS
        {
            public int ActId;
            public int CashId;
            public int CSId;
            public int Root;
            public int RootId;
            public int RootReceiptItemNo;
            public int DueDay;
            public DateTime TransDate;
            public DateTime CurrDate;
            public DateTime DueDate;
            public DateTime DueopsDate;
            public double CurrTotal;
            public double CurrExc;
            public double Total;
            public string CurrCode;
            public string CurrCodeTrans;
            public string RootReceiptNo;
            public string BankCheckno;
            public string BankName;
            public string CSNo;
            public int LastPos;
            public int Selfendorse;
            public int Revrisk;
            public int Cstype;
        }

        #region Form Controller
        public SqlConnection dbGlobal = null; //Uygulamanın global ConnectionStinginde çalışmasını sağlar!
        public SqlConnection dbConnectCont = null;

        /// <summary>
        /// The single lorvilioLibCe instance used by CeCariHareketOlustur, CeStokHareketOlustur and
        /// UpdateAct.
        /// </summary>
        lorvilioLibCe CeLib = new lorvilioLibCe();

        public int ProjeEkranWidth = 240; //ceFormlarda kullanılacak width
        /// <summary>
        /// Design height paired with ProjeEkranWidth. ScaleControl divides the real height by it to
        /// get the vertical factor, so it must not be zero.
        /// </summary>
        public int ProjeEkranHeight = 320;

        public bool KantinUygulamasi = false;
        public bool DegisenAl = false;

        public string ReportPath = "";
        public string ProgramPath = "";


        System.IO.StreamReader Rsysini = null;

        #region PrivateFont
        public System.Drawing.Text.PrivateFontCollection private_fonts = new System.Drawing.Text.PrivateFontCollection();
        #endregion PrivateFont
        #endregion

        //Splash Ekranları
        public TrxControls.trxSplash FRMSplash = new TrxControls.trxSplash(); //Uygulama Acılırken Gösteriler Splash Ekranıdır.

        public TrxControls.trxSplash FRMProgress = new TrxControls.trxSplash(); //progressbarlı Splash Ekranı
        public TrxControls.trxButtonSetNumber MainBSN = new TrxControls.trxButtonSetNumber();
        public System.Windows.Forms.Button VKlavye = null;

        /// <summary>
        /// GetFiyat compares a contract's CURRCODE against this value. Any other currency is
        /// converted with DovizKur.
        /// </summary>
        public string SystemDoviz = "TL";

        public double ServerSnFarki = 0;

        public int ImalatMaliyetTipi = 0;

        public int EmployeeId = 0;
        public int UserId = 0;
        public int SubeId = 0;
        public int StockGradeUpdate = 0;
        public int RootDay = 0;
        public int SatisFiyatTipRef = 0;
        public int UserDepotId = 0;

        public string SubeNo = "";
        public string SubeAdi = "";
        public string EmployeeName = "";

        public bool OtoVeriGonder = false;
        public bool HideHataMessage = false; //baglanti Hatalarını Gösterip göstermemek için Online Baglantı hatalarında messageBox yerine log tutar

        public bool RDACalis = false;
        public bool InTusTakimi = false;
        public bool LotluIslem = false;
        public bool GoodyearSystem = false;
        public bool Online = false;

        /// <summary>
        /// Used directly in the balance, price and shipment queries, so it must be set before those
        /// methods run.
        /// </summary>
        public int Companyid = 0;
        public int Vcashid = 0;
        public int Vbankidpos = 0;
        public int Vdepotid = 0;
        /// <summary>
        /// Filters GetFiyat's last-delivery lookup and GetSevkiyatHazirMiktar to the current
        /// period.
        /// </summary>
        public int Cperiodid = 0;
        public string yaziciPortNo = "COM9";

        public int DefaultStockPriceTypeId = 0;
        public int RooteSetAct = 0;
        public int RooteSetDay = 0;

        public bool ServerConnect = false;
        public bool Demo = false;

        public bool isACTNOFromBarkod = false;
        public string isLogoBakiye = "0";

        public string GetRota = "UnChecked";
        public string TamEkranWinMobile = "UnChecked";
        public string PingKullan = "UnChecked";
        public string UrunGruplariniKaldir = "UnChecked";
        public string MikBarBolen = "";
        public string isOnlineSayim = "0";
        public string isFaturaButonGoster = "1";
        public string isPaketSilButonGoster = "1";
        public string MikBarBas = "";
        public string HelpFilePath = "";
     
        public DateTime LastTime = System.DateTime.Now;
        public DateTime VardiyaBaslangic = System.DateTime.Now;
        public DateTime VardiyaBitis = System.DateTime.Now;


        public DateTime ServerZaman = System.DateTime.Now;
        public bool TeraziliSatis = false;
        public bool ServerZamanAldi = false;
        /// <summary>
        /// When false, GetFiyat first tries the latest delivery line's price and returns it before
        /// any price-type logic runs.
        /// </summary>
        public bool FiyatTipiKullan = false;

        DataTable panelBaslikDosya = null;
        DataTable panelDetayDosya = null;
        /// <summary>
        /// Instance of the document-kind codes, used by GetFiyat to recognise the purchase roots
        /// 201, 202 and 203.
        /// </summary>
        RootList RL = new RootList();
        int ss = 0;
        public bool HasTrans_ = false;
        public SqlTransaction VTransaction = null;

        public EntegrasyonParamInfo EntParamInfo = new EntegrasyonParamInfo();



        #region Fonksiyonlar
        /// <summary>
        /// Returns a unit price for an account and stock, and fills Isk1 to Isk6 with discount
        /// rates as strings. Steps run in order and each may overwrite earlier results: last
        /// delivery price, price type from the document or a parameter, group discounts, account
        /// discounts, contract or group contract, and finally STOCKPRICE. The shared dsTemp table
        /// is reassigned at every step. Any exception is logged and 0 is returned.
        /// </summary>
        public double GetFiyat(int ActId, int StockId, int Root, int ReceiptType, ref string Isk1, ref string Isk2, ref string Isk3, ref string Isk4, ref string Isk5, ref string Isk6)
        {
            try
            {
                int PTypeId = 0;
                double DPrice = 0;

                #region (0) Fiyat tipi kullanılmıyorsa faturalar içinde en son girilmiş fiyat
                // The shortcut picks the newest delivery line (highest RECEIPTID) for this
                // transaction type and stock. Isk5 and Isk6 keep whatever values the caller passed
                // in. A PRICE that double.Parse rejects, such as an empty value, lands in the
                // catch and the method returns 0.
                if (FiyatTipiKullan == false)
                {
                    dsTemp = GetDataTable_("SELECT B.PRICE, B.DISCOUNT1, B.DISCOUNT2, B.DISCOUNT3, B.DISCOUNT4 " +
                                           " FROM DELIVERY A, DELIVERYITEM B " +
                                           " WHERE A.COMPANYID = B.COMPANYID AND A.CPERIODID = B.CPERIODID AND " +
                                           "       A.RECEIPTID = B.RECEIPTID " +
                                           " AND A.COMPANYID = " + Companyid + " AND A.CPERIODID = " + Cperiodid +
                                           " AND A.TRANSTYPE = " + Root + " AND B.STOCKID = " + StockId + " ORDER BY A.RECEIPTID DESC");
                    if (KayıtVarmi(dsTemp))
                    {
                        DPrice = double.Parse(dsTemp.Rows[0]["PRICE"].ToString());
                        Isk1 = dsTemp.Rows[0]["DISCOUNT1"].ToString();
                        Isk2 = dsTemp.Rows[0]["DISCOUNT2"].ToString();
                        Isk3 = dsTemp.Rows[0]["DISCOUNT3"].ToString();
                        Isk4 = dsTemp.Rows[0]["DISCOUNT4"].ToString();
                        return DPrice;
                    }
                }
                #endregion

                #region (1) Kasiyer Evrağından stok fiyat tipini buluyoruz
                dsTemp = GetDataTable_("SELECT STOCKPRICETYPE FROM DOCUMENTTYPE WHERE " + CompanyWhere() + " AND DOCUMENTTYPEID = " + ReceiptType);
                // A price type is taken from the document type only when it is positive. Zero or a
                // negative value falls through to the system parameter.
                if (KayıtVarmi(dsTemp)) if (StrToInt(dsTemp.Rows[0]["STOCKPRICETYPE"].ToString()) > 0) PTypeId = StrToInt(dsTemp.Rows[0]["STOCKPRICETYPE"].ToString());
                if (PTypeId == 0)
                {
                    // The parameter name is built from the root. For example, Root 101 looks up
                    // PARAMNAME 'STOCKPRICETYPE_101'.
                    dsTemp = GetDataTable_("SELECT PARAMVALUE FROM UPSYSPARAM WHERE " + CompanyWhere() + " AND PARAMNAME = 'STOCKPRICETYPE_" + Root + "'");
                    if (KayıtVarmi(dsTemp)) PTypeId = StrToInt(dsTemp.Rows[0]["PARAMVALUE"].ToString());
                }
                #endregion

                // All six discounts are reset here so that the "0" tests in step 3 can tell which
                // slots are still empty. This only happens when the step 0 shortcut did not
                // return.
                Isk1 = "0"; Isk2 = "0"; Isk3 = "0"; Isk4 = "0"; Isk5 = "0"; Isk6 = "0";

                #region (2) Stok Grup ve Cari grubundan iskonto buluyoruz
                dsTemp = GetDataTable_("SELECT DISCOUNT1, DISCOUNT2, DISCOUNT3 FROM GROUPCODEDISCOUNT WHERE " +
                   CompanyWhere() + " AND STOCKGROUPCODE IN (" +
                   "SELECT GROUPCODE FROM STOCK WHERE " + CompanyWhere() + " AND STOCKID = " + StockId + ") " +
                   "AND ACTGROUPCODE IN (SELECT GROUPCODE FROM ACT WHERE " + CompanyWhere() + " AND ACTID = " + ActId + ")");
                // Only one row is read, and it matches on both the stock's group code and the
                // account's group code. Discounts 4 to 6 stay "0".
                if (KayıtVarmi(dsTemp))
                {
                    Isk1 = dsTemp.Rows[0]["DISCOUNT1"].ToString();
                    Isk2 = dsTemp.Rows[0]["DISCOUNT2"].ToString();
                    Isk3 = dsTemp.Rows[0]["DISCOUNT3"].ToString();
                }
                #endregion

                #region (3) Act Kayıtasından gelen iskonto
                dsTemp = GetDataTable_("SELECT INVOICEITEMDISCRATE1, INVOICEITEMDISCRATE2, INVOICEITEMDISCRATE3 FROM ACT WHERE " + CompanyWhere() + " AND ACTID = " + ActId);
                if (KayıtVarmi(dsTemp))
                {
                    // The account's rates fill only slots still exactly "0" as text. For example,
                    // if the group gave Isk1 "5" and Isk2 "0", only Isk2 takes the account's
                    // second rate. A value such as "0.00" counts as filled.
                    if (Isk1 == "0") Isk1 = dsTemp.Rows[0]["INVOICEITEMDISCRATE1"].ToString();
                    if (Isk2 == "0") Isk2 = dsTemp.Rows[0]["INVOICEITEMDISCRATE2"].ToString();
                    if (Isk3 == "0") Isk3 = dsTemp.Rows[0]["INVOICEITEMDISCRATE3"].ToString();
                }
                #endregion

                #region (4) Cari - stok anlaşmasından fiyat ve iskonto
                System.Collections.ArrayList Cp = new ArrayList();
                AddParams_(Cp, "COMPANYID", Companyid);
                AddParams_(Cp, "TARIH", GetDate());
                AddParams_(Cp, "TARIH1", GetDate());
                AddParams_(Cp, "STOCKID", StockId);
                AddParams_(Cp, "GRADEID", 0);
                AddParams_(Cp, "ACTID", ActId);
                // A contract applies when its start date is null or not after today and its finish
                // date is null or not before today. Only grade 0 is matched. The newest start date
                // comes first, and only that row is used. A found contract overwrites all six
                // discounts, including those from steps 2 and 3.
                dsTemp = GetDataTableForParams_("SELECT * FROM ACTSTOCKCONT WITH (INDEX(PK_ACTSTOCKCONT)) WHERE COMPANYID = @COMPANYID " +
                                              " AND CASE WHEN CONTSTARTDATE IS NULL THEN 1 ELSE " +
                                              "  CASE WHEN @TARIH >= CONTSTARTDATE THEN 1 ELSE 0 END END = 1" +
                                              " AND CASE WHEN CONTFINISHDATE IS NULL THEN 1 ELSE " +
                                              "  CASE WHEN @TARIH1 <= CONTFINISHDATE THEN 1 ELSE 0 END END = 1" +
                                              " AND STOCKID = @STOCKID " +
                                              " AND GRADEID = @GRADEID " +
                                              " AND ACTID = @ACTID " +
                                              " ORDER BY CONTSTARTDATE DESC", Cp);
                if (KayıtVarmi(dsTemp))
                {
                    Isk1 = dsTemp.Rows[0]["DISCOUNT1"].ToString();
                    Isk2 = dsTemp.Rows[0]["DISCOUNT2"].ToString();
                    Isk3 = dsTemp.Rows[0]["DISCOUNT3"].ToString();
                    Isk4 = dsTemp.Rows[0]["DISCOUNT4"].ToString();
                    Isk5 = dsTemp.Rows[0]["DISCOUNT5"].ToString();
                    Isk6 = dsTemp.Rows[0]["DISCOUNT6"].ToString();
                    // The non-short-circuit | evaluates both tests. Either a positive type or a
                    // positive price adopts both values. For example, type 0 with price 12.5 sets
                    // PTypeId 0, skips step 5 and returns 12.5. Type 3 with price 12.5 lets step 5
                    // replace the price if STOCKPRICE holds a positive one.
                    if (StrToInt(dsTemp.Rows[0]["STOCKPRICETYPEID"].ToString()) > 0 |
                        StrToFloat(dsTemp.Rows[0]["PRICE"].ToString()) > 0)
                    {
                        PTypeId = StrToInt(dsTemp.Rows[0]["STOCKPRICETYPEID"].ToString());
                        DPrice = StrToFloat(dsTemp.Rows[0]["PRICE"].ToString());
                        // A foreign-currency price is multiplied by the DovizKur result for the
                        // current date. For example, a rate of 30 and a price of 2 give 60.
                        if (dsTemp.Rows[0]["CURRCODE"].ToString() != SystemDoviz)
                            DPrice = DovizKur(GetDateTime(), dsTemp.Rows[0]["CURRCODE"].ToString()) * DPrice;
                    }
                }
                else
                {
                    //Kategori bazında girilmiş iskontoları Stok Kartının grubuna göre buluyoruz
                    dsTemp = GetDataTable_("SELECT A.* FROM ACTSTOCKCONTGP A, STOCK B " +
                                            " WHERE A.COMPANYID = B.COMPANYID " +
                                            " AND A.STOCKGROUP = B.GROUPCODE " +
                                            " AND A.COMPANYID=" + Companyid + " AND A.ACTID = " + ActId + " AND B.STOCKID = " + StockId);
                    // This fallback is matched on the stock's group code, with no date filter and
                    // no currency conversion. It applies only when no item-level contract row
                    // exists.
                    if (KayıtVarmi(dsTemp))
                    {
                        Isk1 = dsTemp.Rows[0]["DISCOUNT1"].ToString();
                        Isk2 = dsTemp.Rows[0]["DISCOUNT2"].ToString();
                        Isk3 = dsTemp.Rows[0]["DISCOUNT3"].ToString();
                        Isk4 = dsTemp.Rows[0]["DISCOUNT4"].ToString();
                        Isk5 = dsTemp.Rows[0]["DISCOUNT5"].ToString();
                        Isk6 = dsTemp.Rows[0]["DISCOUNT6"].ToString();
                        if (StrToInt(dsTemp.Rows[0]["STOCKPRICETYPEID"].ToString()) > 0 |
                            StrToFloat(dsTemp.Rows[0]["PRICE"].ToString()) > 0)
                        {
                            PTypeId = StrToInt(dsTemp.Rows[0]["STOCKPRICETYPEID"].ToString());
                            DPrice = StrToFloat(dsTemp.Rows[0]["PRICE"].ToString());
                        }
                    }
                    else
                    {
                        string QStock = "";
                        // For purchase roots, PSTOCKPRICETYPEID is aliased to STOCKPRICETYPEID so
                        // the same column name can be read below.
                        if (Root == RL.SatinalmaFatura_201 | Root == RL.SatinalmaIrs_202 | Root == RL.SatinalmaSip_203)
                            QStock = "SELECT PSTOCKPRICETYPEID AS STOCKPRICETYPEID";
                        else
                            QStock = "SELECT STOCKPRICETYPEID ";
                        QStock = QStock + " FROM ACT WHERE " + CompanyWhere() + " AND ACTID = " + ActId;

                        dsTemp = GetDataTable_(QStock);
                        // The else pairs with the inner if. The stock card is therefore consulted
                        // only when the ACT row exists and its price type is not positive. When no
                        // ACT row exists, PTypeId is left unchanged.
                        if (KayıtVarmi(dsTemp)) if (StrToInt(dsTemp.Rows[0]["STOCKPRICETYPEID"].ToString()) > 0) PTypeId = StrToInt(dsTemp.Rows[0]["STOCKPRICETYPEID"].ToString());
                        else
                        {
                            dsTemp = CeGetDataTable("SELECT STOCKPRICETYPEID, PSTOCKPRICETYPEID FROM STOCK WHERE " + CompanyWhere() + " AND STOCKID = " + StockId);
                            // Purchase roots read the stock's purchase price type, and all other
                            // roots read its sales price type. Only positive values are taken.
                            if (Root == RL.SatinalmaFatura_201 | Root == RL.SatinalmaIrs_202 | Root == RL.SatinalmaSip_203)
                            {
                                if (KayıtVarmi(dsTemp)) if (StrToInt(dsTemp.Rows[0]["PSTOCKPRICETYPEID"].ToString()) > 0) PTypeId = StrToInt(dsTemp.Rows[0]["PSTOCKPRICETYPEID"].ToString());
                            }
                            else
                            {
                                if (KayıtVarmi(dsTemp)) if (StrToInt(dsTemp.Rows[0]["STOCKPRICETYPEID"].ToString()) > 0) PTypeId = StrToInt(dsTemp.Rows[0]["STOCKPRICETYPEID"].ToString());
                            }
                        }
                    }
                }
                #endregion

                #region (5) Stok Tipi Id den gelen nihai fiyatı buluyoruz!
                // The final lookup uses grade 0 and replaces DPrice only with a positive price.
                // Otherwise DPrice keeps the contract price or 0.
                if (PTypeId > 0)
                {
                    dsTemp = GetDataTable_("SELECT PRICE FROM STOCKPRICE WHERE " + CompanyWhere() + " AND STOCKID = " + StockId +
                        " AND GRADEID = 0 " +
                        " AND STOCKPRICETYPEID = " + PTypeId);
                    if (KayıtVarmi(dsTemp))
                        if (StrToFloat(dsTemp.Rows[0]["PRICE"].ToString()) > 0) DPrice = StrToFloat(dsTemp.Rows[0]["PRICE"].ToString());
                }
                #endregion

                // Returns 0 when no step produced a price.
                return DPrice;
            }
            catch (Exception e)
            {
                WriteLog("GetFiyat" + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Returns the main-unit balance of one lot in one depot and grade, and writes the second-
        /// and third-unit balances to Bakiye2 and Bakiye3. Returns -1 when no row comes back.
        /// Because HAVING drops lots whose entries minus exits are zero, a fully used lot also
        /// gives -1, and Bakiye2 and Bakiye3 stay unchanged.
        /// </summary>
        public double GetStokLotBakiyeNitelik(int stockID, int GradeID, int depotID, int lotsID, ref double Bakiye2, ref double Bakiye3)
        {
            double Bakiye = -1;

            // QREM2 and QREM3 add QUANTITY2 or QUANTITY3 for rows counted as entries (QENTRY > 0,
            // root 302, or the listed count transaction type) and subtract them for rows counted
            // as exits. They are not derived from QENTRY and QEXIT.
            DataTable dt = GetDataTable_("SELECT 0 AS CPERIODID, T.STOCKLOTSID, L.DESCRIPTION, T.DEPOTID, SUM(isNull(T.QENTRY,0)) ENTRYSUM, SUM(ISNULL(T.QEXIT,0)) EXITSUM, SUM(ISNULL(T.QENTRY,0)) - SUM(ISNULL(T.QEXIT,0)) QREM, " +
                                        " SUM(CASE WHEN T.QENTRY > 0 OR T.ROOT = 302 OR (T.TRANSTYPE = 3547 AND T.ROOT = 325) THEN T.QUANTITY2 ELSE 0 END) - SUM(CASE WHEN T.QEXIT > 0 OR T.ROOT = 303 OR (T.TRANSTYPE = 3548 AND T.ROOT = 325) THEN T.QUANTITY2 ELSE 0 END) AS QREM2, " +
                                        " SUM(CASE WHEN T.QENTRY > 0 OR T.ROOT = 302 OR (T.TRANSTYPE = 3547 AND T.ROOT = 325) THEN T.QUANTITY3 ELSE 0 END) - SUM(CASE WHEN T.QEXIT > 0 OR T.ROOT = 303 OR (T.TRANSTYPE = 3548 AND T.ROOT = 325) THEN T.QUANTITY3 ELSE 0 END) AS QREM3 FROM STOCKTRANS T, VE_STOCKLOTS L " +
                                        " WHERE T.STOCKLOTSID = L.STOCKLOTSID " +
                                        " AND L.STOCKID = " + stockID.ToString() +
                                        " AND T.DEPOTID = " + depotID.ToString() +
                                        " AND T.STOCKLOTSID = " + lotsID.ToString() +
                                        " AND T.GRADEID = " + GradeID.ToString() +
                                        " AND L.COMPANYID =" + Companyid + " AND T.COMPANYID = L.COMPANYID AND T.STOCKID = L.STOCKID GROUP BY T.STOCKLOTSID, L.DESCRIPTION, T.DEPOTID, L.LOTNO, L.OPPLOTNO, L.BATCHNO," +
                                        " L.ACTID,L.ACTNO,L.ACTNAME,L.ROOTPORDERSID,L.GRADEID, L.GRADENAME,QUALITYDOCNO, OPPQUALITYDOCNO HAVING ISNULL(SUM(ISNULL(T.QENTRY,0)) - Sum(ISNULL(T.QEXIT,0)),0) <> 0");
            // Only the first row is read, even if the grouping returns more than one.
            if (dt.Rows.Count > 0)
            {
                Bakiye = StrToFloat(dt.Rows[0]["QREM"].ToString());
                Bakiye2 = StrToFloat(dt.Rows[0]["QREM2"].ToString());
                Bakiye3 = StrToFloat(dt.Rows[0]["QREM3"].ToString());
            }

            return Bakiye;
        }

        /// <summary>
        /// Same lot balance as GetStokLotBakiyeNitelik but over every grade and main unit only.
        /// Returns -1 when no lot row has a non-zero balance.
        /// </summary>
        public double GetStokLotBakiye(int stockID, int depotID, int lotsID)
        {
            double Bakiye = -1;
            DataTable dt = GetDataTable_("SELECT 0 AS CPERIODID, T.STOCKLOTSID, L.DESCRIPTION, T.DEPOTID, SUM(isNull(T.QENTRY,0)) ENTRYSUM, SUM(IsNull(T.QEXIT,0)) EXITSUM, SUM(isNull(T.QENTRY,0)) - Sum(IsNull(T.QEXIT,0)) QREM " +
                                        " FROM STOCKTRANS T, VE_STOCKLOTS L WHERE T.STOCKLOTSID = L.STOCKLOTSID " +
                                        " AND L.STOCKID = " + stockID.ToString() +
                                        " AND T.DEPOTID = " + depotID.ToString() +
                                        " AND T.STOCKLOTSID = " + lotsID.ToString() +
                                        " AND L.COMPANYID =" + Companyid + " AND T.COMPANYID = L.COMPANYID AND T.STOCKID = L.STOCKID GROUP BY T.STOCKLOTSID, L.DESCRIPTION, T.DEPOTID,  L.LOTNO, L.OPPLOTNO, L.BATCHNO," +
                                        " L.ACTID,L.ACTNO,L.ACTNAME,L.ROOTPORDERSID,L.GRADEID, L.GRADENAME,QUALITYDOCNO, OPPQUALITYDOCNO HAVING ISNULL(SUM(isNull(T.QENTRY,0)) - Sum(IsNull(T.QEXIT,0)),0) <> 0");
            if (dt.Rows.Count > 0) Bakiye = StrToFloat(dt.Rows[0]["QREM"].ToString());
            return Bakiye;
        }

        /// <summary>
        /// Sums entries minus exits for one stock in one depot, counting only rows with a null or 0
        /// grade. Returns -1 when the stock has no movements there. A zero balance returns 0
        /// because this query has no HAVING filter.
        /// </summary>
        public double GetStockBakiye(int stockID, int depotID)
        {
            double bakiye = -1;
            DataTable dt = GetDataTable_("SELECT 0 AS CPERIODID,  ISNULL(S.DEPOTID, 0) AS DPOTID, D.DEPOTNO, D.DEPOTNAME, SUM(S.QENTRY) AS QENTRY, " +
                  "SUM(S.QEXIT) AS QEXIT, SUM(S.QENTRY)-SUM(S.QEXIT) AS QREM " +
                  "FROM STOCKTRANS AS S LEFT OUTER JOIN " +
                  "DEPOT AS D ON S.COMPANYID = D.COMPANYID AND S.DEPOTID = D.DEPOTID WHERE " +
                  "S.STOCKID = " + stockID.ToString() + " AND S.COMPANYID =" + Companyid +
                  " AND S.DEPOTID = " + depotID.ToString() + " AND ISNULL(GRADEID, 0) = 0 GROUP BY ISNULL(S.DEPOTID, 0), " +
                  " D.DEPOTNO, D.DEPOTNAME");
            if (dt.Rows.Count > 0) bakiye = StrToFloat(dt.Rows[0]["QREM"].ToString());
            return bakiye;
        }

        public void ScaleForm(Form vFORM)
        {
        }

        /// <summary>
        /// Calls ScaleForm when the control's type, or its base type, is named "Form". It then
        /// scales using the values of ScreenWidth() and ScreenHeight().
        /// </summary>
        public void ScaleControl(Control VControl)
        {
            if (VControl.GetType().BaseType.Name == "Form")
                ScaleForm((Form)VControl);

            if (VControl.GetType().Name == "Form")
                ScaleForm((Form)VControl);

            VControl.Refresh();

            ScaleControl(VControl, ScreenWidth(), ScreenHeight());
        }

        public void SetSplashForm(Control VSahip)
        {
            foreach (Control control in VSahip.Controls)
            {
                if (control.Controls.Count > 0)
                    SetSplashForm(control);
            }
        }

        /// <summary>
        /// Scales a control from the design size to SWidth x SHeight. A Tag of "99" marks a control
        /// as already scaled.
        /// </summary>
        public void ScaleControl(Control VControl, int SWidth, int SHeight)
        {
            // Controls whose base type is Form are stretched to the primary screen. This runs
            // before the Tag test, so an already-scaled form is still resized.
            if (VControl.GetType().BaseType.Name == "Form")
            {
                ((Form)VControl).AutoScroll = false;
                VControl.Left = 0;
                VControl.Top = 0;
                VControl.Width = Screen.PrimaryScreen.Bounds.Width;
                VControl.Height = Screen.PrimaryScreen.Bounds.Height;
            }
            SetSplashForm(VControl);
            System.Drawing.SizeF Ls = new System.Drawing.SizeF();
            // Returning here stops a control from being scaled twice when ScaleControl reaches it
            // again.
            if (VControl.Tag != null) if (VControl.Tag.ToString() == "99") return;

            // The factor is the target size divided by the design size. For example, a 480 x 640
            // screen against 240 x 320 gives 2.0 on both axes.
            float NewSWidth = (float)SWidth / (float)ProjeEkranWidth;
            float NewSHeight = (float)SHeight / (float)ProjeEkranHeight;


            Ls.Width = NewSWidth;
            Ls.Height = NewSHeight;

            VControl.Scale(Ls);
            VControl.Refresh();
            // Any existing Tag value is replaced by the "99" marker.
            VControl.Tag = "99";

            // Scale above has scaled the children too: they are only walked, at factor 1
            for (int i = 0; i < VControl.Controls.Count; i++)
            {
                // Panels are visited first. Each one gets tagged "99", so the second loop returns
                // immediately when it reaches them.
                if (VControl.Controls[i].GetType() == typeof(Panel))
                    ScaleControl(VControl.Controls[i], ProjeEkranWidth, ProjeEkranHeight);
            }

            for (int i = 0; i < VControl.Controls.Count; i++)
                ScaleControl(VControl.Controls[i], ProjeEkranWidth, ProjeEkranHeight);
        }

        /// <summary>
        /// Writes a Launch120 value under HKLM\Init pointing at lorvilioCEStart.exe in ProgramPath.
        /// A missing key is skipped, and any exception is swallowed.
        /// </summary>
        public void SetStartupProsess()
        {
            try
            {
                RegistryKey rkey = Registry.LocalMachine.OpenSubKey("Init", true);
                // ProgramPath is concatenated as is, so it needs a trailing separator.
                string Path = ProgramPath + "lorvilioCEStart.exe";
                if (rkey != null) rkey.SetValue("Launch120", Path);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the on-hand quantity for a stock code and depot from the database named by the
        /// LogoSQL* fields and writes it to Bakiye. Returns false, leaving Bakiye unchanged, when
        /// no line matches or a SqlException occurs.
        /// </summary>
        public bool GetLogoBakiye(string LogoStockNo, string LogoDepoNo, ref double Bakiye)
        {
            //LG_S_DONEMNO_STLINE  Üzerinden Dönemine Göre Çekiyorum
            //STOCKREF  Logo Stok Kimliği Codei ITEMS Tablosu Üzerinden  LOGICALREF= ITEMREF
            //SOURCEINDEX Depoyu tutuyor.
            try
            {
               //STOK BILGILERI LOGO SQL DEN ALINIYOR
               string QSQL =   " SELECT TOP 1 SOURCEINDEX AS LOGODEPOTNO,STOCKREF AS LOGOSTOCKNO "+
                               " FROM LG_" + LogoSQLSirket + "_" + LogoSQLDonem + "_STLINE L "+
                               " INNER JOIN LG_" + LogoSQLSirket + "_ITEMS  I "+
                               " ON I.LOGICALREF = L.STOCKREF  WHERE CODE  = @STOKNO AND SOURCEINDEX= @DEPONO";

                // Connection Timeout=3 limits only the wait to open the connection. Each command
                // may run for up to 500 seconds. This formatted string is what Open uses.
                string connectionString = string.Format("Data Source={0};Initial Catalog={1};User Id={2};Password={3};Connection Timeout=3;", LogoSQLServerName, LogoSQLDatabase, LogoSQLUser, LogoSQLpass);
                using (SqlConnection mssqlCon = new SqlConnection(SqlConnectionString))
                {
                    mssqlCon.ConnectionString = connectionString;
                    mssqlCon.Open();
                    using (SqlCommand mssqlCom = new SqlCommand())
                    {
                        mssqlCom.CommandTimeout = 500;
                        mssqlCom.CommandType = CommandType.Text;
                        mssqlCom.Connection = mssqlCon;
                        mssqlCom.CommandText = QSQL;
                        mssqlCom.Parameters.Add("@STOKNO", SqlDbType.VarChar, 50).Value = LogoStockNo ?? "";
                        mssqlCom.Parameters.Add("@DEPONO", SqlDbType.VarChar, 3).Value = LogoDepoNo ?? "";

                        // ExecuteScalar is used only to test whether a matching line exists. The
                        // same command is then run again as a reader to get both columns.
                        if (mssqlCom.ExecuteScalar() != null)
                        {
                            SqlDataReader mssqlReader = mssqlCom.ExecuteReader(System.Data.CommandBehavior.Default);
                            mssqlReader.Read();
                            // Column 0 is SOURCEINDEX (the depot reference) and column 1 is
                            // STOCKREF, following the SELECT order.
                            string LogoDepoRef = mssqlReader.GetValue(0).ToString();
                            string LogoStockRef = mssqlReader.GetValue(1).ToString();
                            //STOK BAKIYESI ALINIYOR
                            mssqlCom.CommandText = " SELECT ONHAND FROM LV_" + LogoSQLSirket + "_" + LogoSQLDonem + "_GNTOTST WHERE STOCKREF=@STOCKREF AND INVENNO =@INVENNO";
                            // The command is reused for the second query. The first query's
                            // parameters are cleared, and the first reader is closed before the
                            // next ExecuteReader, since a connection without MARS allows only one
                            // open reader.
                            mssqlCom.Parameters.Clear();
                            mssqlCom.Parameters.Add("@STOCKREF", SqlDbType.VarChar, 50).Value = LogoStockRef;
                            mssqlCom.Parameters.Add("@INVENNO", SqlDbType.VarChar, 50).Value = LogoDepoRef;
                            mssqlReader.Close();
                            mssqlReader = mssqlCom.ExecuteReader(System.Data.CommandBehavior.Default);
                            mssqlReader.Read();
                            Bakiye = StrToFloat(mssqlReader.GetValue(0).ToString());
                            mssqlReader.Close();
                        }
                        else
                        {
                            // A missing match is reported to the user through MsgUyar, while SQL
                            // errors are only logged.
                            MsgUyar("LOGO tarafında stok veya depo eşleşmiyor, Logo bakiyesi alınamadı!");
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (SqlException msg)
            {
                WriteLog("LOGO Connection Hatası : " + msg.Message);
                return false;
            }
        }

        /// <summary>
        /// Sums item quantities on delivery records with status 15076 for one stock and exit depot
        /// in the current company and period. Returns 0 when no record matches. Null ids are passed
        /// as empty strings.
        /// </summary>
        public double GetSevkiyatHazirMiktar(string stockID, string depotID)
        {
            System.Collections.ArrayList Cp = new ArrayList();
            AddParams_(Cp, "STOCKID", stockID ?? "");
            AddParams_(Cp, "DEPOTID", depotID ?? "");
            using (DataTable dt = GetDataTableForParams_("SELECT DI.STOCKID,SUM(DI.QUANTITY)AS QSUM FROM VE_PDELIVERY D,PDELIVERYITEM DI " +
                                                   " WHERE D.COMPANYID = DI.COMPANYID AND D.CPERIODID = DI.CPERIODID AND D.PDELIVERYID = DI.PDELIVERYID" +
                                                   " AND  D.DELIVERYSTATUS = 15076 AND DI.STOCKID = @STOCKID AND D.DEPOTIDEXIT= @DEPOTID AND D.COMPANYID=" + Companyid + " AND D.CPERIODID=" + Cperiodid + " GROUP BY D.DEPOTIDEXIT,DI.STOCKID", Cp))
            {
                if (dt.Rows.Count > 0) return StrToFloat(dt.Rows[0]["QSUM"].ToString());
                return 0;
            }
        }

        /// <summary>
        /// Splits a 16-character barcode by fixed positions: characters 0 to 3 go to ROOT, 4 to 9
        /// to ROOTID, and 10 to 15 to ITEMNOLOTREF, each parsed by StrToInt. Characters after
        /// position 15 are ignored.
        /// </summary>
        public bool Get16HaneBarkodIcerik(string barkod, ref int ROOT, ref int ROOTID, ref int ITEMNOLOTREF)
        {
            try
            {
                // A null or shorter barcode throws inside the try and returns false. Ref values
                // assigned before the failing Substring keep their new values.
                ROOT = StrToInt(barkod.Substring(0, 4));
                ROOTID = StrToInt(barkod.Substring(4, 6));
                ITEMNOLOTREF = StrToInt(barkod.Substring(10, 6));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Searches only the direct children of frm, not nested containers, and returns the first
        /// name match or null.
        /// </summary>
        public Control FindControlByName(Control frm, string ControlName)
        {
            for (int i = 0; i < frm.Controls.Count; i++)
                if (frm.Controls[i].Name == ControlName) return frm.Controls[i];
            return null;
        }

        /// <summary>
        /// CeCariHareketOlustur, CeStokHareketOlustur and UpdateAct pass their arguments to the
        /// matching method on CeLib.
        /// </summary>
        public void CeCariHareketOlustur(DataRow dr, int VRoot, double Total)
        {
            CeLib.CariHareketOlustur(dr, VRoot, Total);
        }

        public void CeStokHareketOlustur(int VRoot, int VRootId, int VRootItemNo, bool Giris)
        {
            CeLib.StokHareketOlustur(VRoot, VRootId, VRootItemNo, Giris);
        }

        public void UpdateAct(ActTrans ActTrans_)
        {
            CeLib.UpdateAct(ActTrans_);
        }

        /// <param name="filetype">txt,log.ini</param>
        public string LogDosyasiAl(string filetype)
        {
            // Returns only a file name, not a path, so the caller must prepend the LogFiles
            // folder. The number comes from how many files with the extension exist. For example,
            // 5 .txt files give "LogFiles6.txt".
            if (!Directory.Exists(ProgramPath + "LogFiles")) Directory.CreateDirectory(ProgramPath + "LogFiles");
            String[] str = Directory.GetFiles(ProgramPath + "LogFiles", "*." + filetype);
            if (str.Length == 0) return "LogFiles1." + filetype;
            else
            {
                FileInfo fileInfo;
                // Once there are 19 or more files, slot 20 is deleted and slots 19 down to 0 each
                // move up by one, freeing slot 1.
                if (str.Length < 19) { return "LogFiles" + (str.Length + 1).ToString() + "." + filetype; }
                else
                {
                    fileInfo = new FileInfo(ProgramPath + "LogFiles\\LogFiles20." + filetype);
                    if (fileInfo.Exists) fileInfo.Delete();
                    // Moving from the highest slot down means each target is already free. Going
                    // upward would make MoveTo hit an existing file.
                    for (int i = 19; i > -1; i--)
                    {
                        fileInfo = new FileInfo(ProgramPath + "LogFiles\\LogFiles" + i.ToString() + "." + filetype);
                        if (fileInfo.Exists)
                        {
                            fileInfo.MoveTo(ProgramPath + "LogFiles\\LogFiles" + (i + 1).ToString() + "." + filetype);
                        }
                    }
                    return "LogFiles1." + filetype;
                }
            }
        }

        /// <param name="filetype">txt,log.ini</param>
        public void LogDosyalariniDuzenle(string filetype)
        {
            // Rotates the LogFile series: slot 20 is deleted, slots 19 to 1 move up by one, and
            // ProgramPath\LogFile.<type> moves into LogFiles\LogFile1. The descending order leaves
            // slot 1 empty by the time i reaches 0.
            if (!Directory.Exists(ProgramPath + "LogFiles")) Directory.CreateDirectory(ProgramPath + "LogFiles");
            FileInfo fileInfo = new FileInfo(ProgramPath + "LogFiles\\LogFile20." + filetype);
            if (fileInfo.Exists) fileInfo.Delete();
            for (int i = 19; i > -1; i--)
            {
                if (i == 0)
                {
                    fileInfo = new FileInfo(ProgramPath + "LogFile." + filetype);
                    if (fileInfo.Exists) fileInfo.MoveTo(ProgramPath + "LogFiles\\LogFile1." + filetype);
                }
                else
                {
                    fileInfo = new FileInfo(ProgramPath + "LogFiles\\LogFile" + i + "." + filetype);
                    if (fileInfo.Exists) fileInfo.MoveTo(ProgramPath + "LogFiles\\LogFile" + (i + 1).ToString() + "." + filetype);
                }
            }
        }

        /// <summary>
        /// Looks up the name in INFORMATION_SCHEMA.TABLES of the current database, which also lists
        /// views, in any schema. Returns false when the helper returns null or no row matches.
        /// </summary>
        public bool TabloVarmi(string TableName)
        {
            System.Collections.ArrayList Cp = new ArrayList();
            AddParams_(Cp, "TABLENAME", TableName ?? "");
            using (DataTable dt = GetDataTableForParams_("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @TABLENAME", Cp))
            {
                if (dt == null) return false;
                return (dt.Rows.Count > 0);
            }
        }

        
        #endregion

    }
