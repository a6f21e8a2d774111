/*
 * Computes the totals of a document from its header row and detail table, and provides the
 * WinForms helpers used around it: control positioning and proportional resizing, a shared
 * progress splash, panel switching, server upload and creation of cheque and bank movements.
 * BaslikHesapla works in stages. It totals the gross amount and line discounts, chains the header
 * discounts, and spreads them over the lines with special tax and VAT per line. It then reconciles
 * cent-level rounding between line figures and header totals before writing the header sums. The
 * progress helpers share the FRMProgress splash: SetProgresBar sets the range, ProgresBarStep
 * advances it, and SetHiderBar closes the run, which is the order EvrakSendServer follows.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using TrxControls;
using System.Runtime.InteropServices;


    public partial class lorvilioLib
    {

        /// <summary>
        /// Ücret ve döviz hesaplamaları baslikhesapla olarak bu fonksiyonda yapılıyor.
        /// Örnek kullanım ; baslikhesapla(ref dRBaslik, ref dtFisDetay)
        /// </summary>
        /// <param name="drBaslik">System.Data.DataRow türünde bir DATA</param>
        /// <param name="dtFisDetay">System.Data.DataTable türünde bir DATA</param>
        public void BaslikHesapla(ref DataRow drBaslik, ref DataTable dtFisDetay)
        {
            // Document-wide accumulators. ProductTotal and DiscountTotal are also reused as
            // scratch values inside each loop and phase, so their meaning changes from one stage
            // to the next.
            Double ProductTotal = 0, DiscountTotal = 0, FirstDiscountTotal = 0, DiscountRate = 0, VatTotal = 0, TaxPrivate = 0,
            CurrTotal = 0, BreakTotal = 0, GenelTotal = 0, GenelVatTotal = 0, GenelDiscountTotal = 0, GenelTaxPrivateTotal = 0,
            VatInOutTotal = 0, LineDiscountTotal = 0, CurrBakTotal = 0;

            Double TakeUpSum = 0, GenelTakeUpSum = 0;
            // Four parallel slots, one per distinct VAT rate. ToplamKdv holds the rate and
            // ToplamAra the base summed as net price times quantity plus special tax. ToplamAraKdv
            // holds the base summed from rounded NETTOTAL, ToplamHesapKdv the sum of rounded line
            // VAT, and KdvOran the VAT of the whole base. Only four rates can be tracked; a fifth
            // finds no empty slot and its lines join no group.
            double[] ToplamAra = new double[] { 0,
                                                0,
                                                0,
                                                0 };
            double[] ToplamKdv = new double[] { 0,
                                                0,
                                                0,
                                                0 };
            double[] ToplamAraKdv = new double[] { 0,
                                                0,
                                                0,
                                                0 };
            double[] ToplamHesapKdv = new double[] { 0,
                                                0,
                                                0,
                                                0 };
            double[] KdvOran = new double[]{    0,
                                                   0,
                                                   0,
                                                   0 };

            try
            {
                //Toplam ürün tutarı
                ProductTotal = 0;
                //Indirim 
                DiscountTotal = 0;
                FirstDiscountTotal = 0;
                // yüze hesabı icin
                DiscountRate = 0;
                TaxPrivate = 0;
                //Kdv Toplamı
                VatTotal = 0;
                //Cari Hesap Isleminin Doviz karşılığı
                CurrTotal = 0;
                BreakTotal = 0;
                TakeUpSum = 0;
                // Toplamlar
                GenelTotal = 0;
                GenelVatTotal = 0;
                //Iskonto Toplamı
                GenelDiscountTotal = 0;
                //Ek vergi
                GenelTaxPrivateTotal = 0;
                GenelTakeUpSum = 0;
                CurrBakTotal = 0;
                for (int i = 0; i < 4; i++)
                {
                    ToplamKdv[i] = 0;
                    ToplamAraKdv[i] = 0;
                    ToplamAra[i] = 0;
                    ToplamHesapKdv[i] = 0;
                    KdvOran[i] = 0;
                }


                int takeupv = 0;
                string amountfield;
                bool vatManual = false;
                // True when the header currency is the system currency. It decides whether line
                // CURRTOTAL values are rounded and summed, and how the header CURRTOTAL is derived
                // at the end.
                bool sistemDovizi = SystemDoviz == drBaslik["CURRCODE"].ToString();

                // First pass: it only gathers the gross sum and the line-discount sum and
                // registers VAT rates. No row is changed here.
                for (int i = 0; i < dtFisDetay.Rows.Count; i++)
                {
                    DataRow dr = dtFisDetay.Rows[i];
                    bool kdvcont = false;
                    DiscountTotal = 0;
                    ProductTotal = 0;
                    //Önce Ara Toplam Bulanıyor
                    ProductTotal = StrToFloat(dr["TOTAL"].ToString());

                    GenelTotal = GenelTotal + ProductTotal;
                    // The six cascaded line discounts go to IskontoBul. Its result is used as an
                    // amount, since the second pass subtracts it from TOTAL.
                    double[] iskontolar = new double[] { FieldToFloat(dr["DISCOUNT1"]), FieldToFloat(dr["DISCOUNT2"]), FieldToFloat(dr["DISCOUNT3"]), FieldToFloat(dr["DISCOUNT4"]), FieldToFloat(dr["DISCOUNT5"]), FieldToFloat(dr["DISCOUNT6"]) };
                    DiscountTotal = IskontoBul(ProductTotal, iskontolar);


                    FirstDiscountTotal = FirstDiscountTotal + DiscountTotal;


                    //Bu Satır KDV Listesinde
                    for (int j = 0; j < 4; j++)
                    {
                        // A slot value of 0 marks an empty slot, so a 0% rate matches any empty
                        // slot and is never stored as a rate of its own.
                        if (ToplamKdv[j] == FieldToFloat(dr["VAT"]))
                        {
                            kdvcont = true;
                            break;
                        }
                    }
                    if (!kdvcont)
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            if (ToplamKdv[j] == 0)
                            {
                                ToplamKdv[j] = FieldToFloat(dr["VAT"]);
                                break;
                            }
                        }
                    }
                }
                // PRODUCTSUM is the gross total before any discount.
                drBaslik["PRODUCTSUM"] = GenelTotal;

                if (takeupv > 0)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        if ((ToplamKdv[j] == 0 && TakeUpSum > 0) || ToplamKdv[j] == takeupv)
                        {
                            ToplamKdv[j] = takeupv;
                            break;
                        }
                    }
                }
                //Toplamlar hesaplandı
                //Iskontolar hesaplandı


                double nBakTotal = 0;
                // Header discounts are chained in the order amount 1, percent 1, percent 2, amount
                // 2, each percent taken on what remains. Example: gross 1000, line discounts 50,
                // DISCOUNTTOTAL1 20, DISCOUNT1 10, DISCOUNT2 5, DISCOUNTTOTAL2 10. The remainder
                // goes 930, then 837, then 785.15, and the discount total is 50+20+93+41.85+10 =
                // 214.85.
                ProductTotal = 0;

                FirstDiscountTotal = MyRound(FirstDiscountTotal);

                // DiscountTotal keeps only the rounded sum of line discounts; the second pass uses
                // it as the denominator when spreading DISCOUNTTOTAL1.
                DiscountTotal = FirstDiscountTotal;

                nBakTotal = GenelTotal - FirstDiscountTotal - FieldToFloat(drBaslik["DISCOUNTTOTAL1"]);

                FirstDiscountTotal = MyRound(FirstDiscountTotal + FieldToFloat(drBaslik["DISCOUNTTOTAL1"]));

                //1. Hesaplanan Iskonto Yüzdeleri Uygulanıyor
                ProductTotal = MyRound(nBakTotal * FieldToFloat(drBaslik["DISCOUNT1"]) / 100);

                nBakTotal = nBakTotal - ProductTotal;

                FirstDiscountTotal = FirstDiscountTotal + ProductTotal;
                //2. hesaplanan Iskonto Yüzdeleri Uygulanıyor
                ProductTotal = MyRound(nBakTotal * FieldToFloat(drBaslik["DISCOUNT2"]) / 100);

                nBakTotal = nBakTotal - ProductTotal - FieldToFloat(drBaslik["DISCOUNTTOTAL2"]);
                FirstDiscountTotal = FirstDiscountTotal + ProductTotal + FieldToFloat(drBaslik["DISCOUNTTOTAL2"]);
                // This DISCOUNTSUM is provisional. It is overwritten after the second pass by the
                // sum of the discounts actually spread over the lines.
                drBaslik["DISCOUNTSUM"] = MyRound(FirstDiscountTotal);

                VatInOutTotal = 0;
                LineDiscountTotal = 0;

                //Satırlar hesaplanıyor
                double iskTutar = 0;
                double dskBase = 0;

                // Second pass: spreads header discounts over each line, then derives net price,
                // net total, special tax and VAT, and collects per-rate sums for the later
                // rounding correction.
                for (int i = 0; i < dtFisDetay.Rows.Count; i++)
                {
                    DataRow dr = dtFisDetay.Rows[i];
                    ProductTotal = FieldToFloat(dr["TOTAL"]);

                    double[] iskontolar = new double[] { FieldToFloat(dr["DISCOUNT1"]), FieldToFloat(dr["DISCOUNT2"]), FieldToFloat(dr["DISCOUNT3"]), FieldToFloat(dr["DISCOUNT4"]), FieldToFloat(dr["DISCOUNT5"]), FieldToFloat(dr["DISCOUNT6"]) };
                    iskTutar = IskontoBul(ProductTotal, iskontolar);
                    ProductTotal = ProductTotal - iskTutar;
                    // NETTOTAL here only holds the amount after line discounts; it is overwritten
                    // further down.
                    dr["NETTOTAL"] = ProductTotal;

                    // The line's share of DISCOUNTTOTAL1 is proportional to its net over the
                    // document net after line discounts. Example: line net 465, document net 950,
                    // DISCOUNTTOTAL1 20 gives about 9.79. When discounts reach the gross, only a
                    // single-row document still takes a share, and only if its gross and line
                    // discount differ, so the divisor is not zero.
                    if (FieldToFloat(drBaslik["PRODUCTSUM"]) - FirstDiscountTotal > 0)
                        iskTutar = iskTutar + ProductTotal * FieldToFloat(drBaslik["DISCOUNTTOTAL1"].ToString()) / (FieldToFloat(drBaslik["PRODUCTSUM"]) - DiscountTotal);
                    else if (dtFisDetay.Rows.Count == 1 && !FloatsEqual(FieldToFloat(drBaslik["PRODUCTSUM"]), DiscountTotal))
                        iskTutar = iskTutar + ProductTotal * FieldToFloat(drBaslik["DISCOUNTTOTAL1"]) / (FieldToFloat(drBaslik["PRODUCTSUM"]) - DiscountTotal);

                    // Percent discounts 1 and 2 are applied to the line amount left after the
                    // previous steps, mirroring the header chain.
                    ProductTotal = FieldToFloat(dr["TOTAL"]) - iskTutar;
                    iskTutar = iskTutar + ProductTotal * FieldToFloat(drBaslik["DISCOUNT1"]) / 100;
                    ProductTotal = FieldToFloat(dr["TOTAL"]) - iskTutar;
                    iskTutar = iskTutar + ProductTotal * FieldToFloat(drBaslik["DISCOUNT2"]) / 100;
                    ProductTotal = FieldToFloat(dr["TOTAL"]) - iskTutar;

                    // DISCOUNTTOTAL2 becomes a rate over the amount left before it. In the earlier
                    // example that is 10 / (1000 - 204.85) = 10 / 795.15. When discounts reach or
                    // exceed the gross, the rate is 1 and the line's whole remaining amount is
                    // discounted.
                    DiscountRate = 0;
                    if (FieldToFloat(drBaslik["PRODUCTSUM"]) - FirstDiscountTotal > 0)
                    {
                        DiscountRate = FieldToFloat(drBaslik["DISCOUNTTOTAL2"]) / (FieldToFloat(drBaslik["PRODUCTSUM"]) - (FirstDiscountTotal - FieldToFloat(drBaslik["DISCOUNTTOTAL2"])));
                    }
                    else if (FieldToFloat(drBaslik["PRODUCTSUM"]) - FirstDiscountTotal <= 0)
                    {
                        DiscountRate = 1;
                    }
                    if (DiscountRate > 0)
                    {
                        // tüm iskontoyu tutara basıyoruz.
                        iskTutar = iskTutar + ProductTotal * DiscountRate;
                    }

                    //Kdv ve ek vergiler şimdi hesaplanıyor
                    dskBase = FieldToFloat(dr["TOTAL"]) - iskTutar;
                    // With a positive quantity, NETTOTAL is rebuilt as rounded unit net price
                    // times quantity, so it matches NETPRICE. For VATINOUT rows the amount goes
                    // through NetBulValue with the VAT rate. The VAT computed for those rows is
                    // later taken back out of the header total via VatInOutTotal.
                    if (FieldToFloat(dr["QUANTITY"]) > 0)
                    {
                        if (FieldToBoolean(dr["VATINOUT"]))
                        {
                            dr["NETPRICE"] = NetBulValue(dskBase / FieldToFloat(dr["QUANTITY"]), FieldToFloat(dr["VAT"]));
                        }
                        else
                            dr["NETPRICE"] = Bolme(dskBase, FieldToFloat(dr["QUANTITY"]));

                        dr["NETTOTAL"] = MyRound(FieldToFloat(dr["NETPRICE"]) * FieldToFloat(dr["QUANTITY"]));

                        TaxPrivate = MyRound(OranBul(dr["NETTOTAL"], FieldToFloat(dr["TAXPRIVATE"])));

                        // The test compares base times rate, not base times rate / 100, with 0.5.
                        // For example, base 0.04 at rate 10 gives 0.4, so this line gets no VAT.
                        if (((FieldToFloat(dr["NETPRICE"]) * FieldToFloat(dr["QUANTITY"])) + TaxPrivate) * FieldToFloat(dr["VAT"]) < 0.5)
                        {
                            VatTotal = 0;

                        }
                        else
                        {
                            VatTotal = MyRound(((FieldToFloat(dr["NETTOTAL"]) + TaxPrivate) * FieldToFloat(dr["VAT"])) / 100);

                        }
                    }
                    else
                    {
                        // With zero or negative quantity no unit price is written; NETTOTAL is
                        // taken from the discounted amount directly.
                        if (FieldToBoolean(dr["VATINOUT"]))
                        {
                            dr["NETTOTAL"] = NetBulValue(dskBase, FieldToFloat(dr["VAT"]));
                        }
                        else
                            dr["NETTOTAL"] = dskBase;

                        TaxPrivate = MyRound(OranBul(dr["NETTOTAL"], FieldToFloat(dr["TAXPRIVATE"])));

                        VatTotal = MyRound(((FieldToFloat(dr["NETTOTAL"]) + TaxPrivate) * FieldToFloat(dr["VAT"])) / 100);
                    }

                    dr["TAXPRIVATETOTAL"] = TaxPrivate;


                    // When vatManual is set, the VAT already stored on the row is kept instead of
                    // the computed one.
                    if (vatManual)
                    {
                        VatTotal = FieldToFloat(dr["VATTOTAL"]);
                    }
                    else
                        dr["VATTOTAL"] = MyRound(VatTotal);

                    dr["DISCOUNTTOTAL"] = MyRound(iskTutar);

                    // GenelDiscountTotal sums the rounded row discounts, while LineDiscountTotal
                    // sums the unrounded ones. Their difference drives the correction after this
                    // loop.
                    GenelDiscountTotal = GenelDiscountTotal + FieldToFloat(dr["DISCOUNTTOTAL"]);
                    // DISCOUNTCURRTOTAL is only written when the exchange rate is positive, so
                    // there is no division by zero.
                    if (FieldToFloat(dr["CURREXC"]) > 0)
                        dr["DISCOUNTCURRTOTAL"] = FieldToFloat(dr["DISCOUNTTOTAL"]) / FieldToFloat(dr["CURREXC"]);

                    LineDiscountTotal = LineDiscountTotal + iskTutar;

                    // A row with an empty due date inherits the header due date.
                    if (FieldToDateTime(dr["DUEDATE"]) == TarihBos())
                    {
                        dr["DUEDATE"] = FieldToDateTime(drBaslik["DUEDATE"]);
                    }
                    else
                    {
                        BreakTotal = BreakTotal + (FieldToDateTime(dr["DUEDATE"]) - FieldToDateTime(drBaslik["TRANSDATE"])).TotalDays * FieldToFloat(dr["TOTAL"]);
                    }
                    // In the system currency each line currency total is rounded and summed into
                    // CurrTotal, which is used at the end of the method.
                    if (sistemDovizi)
                    {
                        dr["CURRTOTAL"] = MyRound(FieldToFloat(dr["CURRTOTAL"]));

                        CurrTotal = CurrTotal + FieldToFloat(dr["CURRTOTAL"]);
                    }


                    if (FieldToBoolean(dr["VATINOUT"]))
                        VatInOutTotal = VatInOutTotal + VatTotal;

                    GenelTaxPrivateTotal = GenelTaxPrivateTotal + TaxPrivate;


                    // The row is added to the slot holding its rate. ToplamAra uses unrounded
                    // price times quantity and ToplamAraKdv uses rounded NETTOTAL; the gap between
                    // them is corrected later. ToplamHesapKdv is rounded after every addition.
                    for (int j = 0; j < 4; j++)
                    {
                        if (ToplamKdv[j] == FieldToFloat(dr["VAT"]))
                        {
                            if (FieldToFloat(dr["QUANTITY"]) > 0)
                                ToplamAra[j] = ToplamAra[j] + FieldToFloat(dr["NETPRICE"]) * FieldToFloat(dr["QUANTITY"]) + TaxPrivate;
                            else
                                ToplamAra[j] = ToplamAra[j] + FieldToFloat(dr["NETTOTAL"]) + TaxPrivate;

                            ToplamAraKdv[j] = ToplamAraKdv[j] + FieldToFloat(dr["NETTOTAL"]) + TaxPrivate;
                            ToplamHesapKdv[j] = MyRound(ToplamHesapKdv[j] + FieldToFloat(dr["VATTOTAL"]));

                        }
                    }
                    if (vatManual)
                    {
                        GenelVatTotal = GenelVatTotal + FieldToFloat(dr["VATTOTAL"]);
                    }


                    // The quantity column is chosen by the QTYSELECT suffix. When a PRICE column
                    // exists and that quantity is positive, quantity times price feeds the
                    // currency base; otherwise the line TOTAL does.
                    amountfield = "QUANTITY" + dr["QTYSELECT"].ToString();
                    if (dtFisDetay.Columns.IndexOf("PRICE") < 0)
                    {
                        CurrBakTotal = CurrBakTotal + FieldToFloat(dr["TOTAL"]);
                    }
                    else
                        if (FieldToFloat(dr[amountfield]) > 0)
                        {
                            CurrBakTotal = CurrBakTotal + FieldToFloat(dr[amountfield]) * FieldToFloat(dr["PRICE"]);
                        }
                        else
                        {
                            CurrBakTotal = CurrBakTotal + FieldToFloat(dr["TOTAL"]);
                        }

                }

                // DISCOUNTSUM becomes the rounded sum of the unrounded line discounts.
                drBaslik["DISCOUNTSUM"] = MyRound(LineDiscountTotal);
                // Rounding residue is pushed entirely onto the first row with a positive discount.
                // After that, GenelDiscountTotal equals the header value, so no other row changes.
                // For example, rounded rows summing to 214.84 against a header of 214.85 add 0.01
                // to that row.
                if (GenelDiscountTotal != FieldToFloat(drBaslik["DISCOUNTSUM"]))
                {
                    for (int i = 0; i < dtFisDetay.Rows.Count; i++)
                    {
                        DataRow dr = dtFisDetay.Rows[i];
                        if (FieldToFloat(dr["DISCOUNTTOTAL"]) > 0 && GenelDiscountTotal != FieldToFloat(drBaslik["DISCOUNTSUM"]))
                        {//indirim varsa 
                            dr["DISCOUNTTOTAL"] = FieldToFloat(dr["DISCOUNTTOTAL"]) + (FieldToFloat(drBaslik["DISCOUNTSUM"]) - GenelDiscountTotal);
                            GenelDiscountTotal = FieldToFloat(drBaslik["DISCOUNTSUM"]);
                        }
                    }
                }
                drBaslik["PRODUCTSUM"] = GenelTotal;
                // VAT is computed once per rate on the whole base and rounded; the sum becomes
                // VATSUM. Rounding each line and then adding can give a different figure than one
                // rounding of the sum, hence the correction below.
                if (!vatManual)
                {
                    GenelVatTotal = 0;
                    bool takeUpEklendi = false;
                    for (int j = 0; j < 4; j++)
                    {
                        if (!takeUpEklendi)
                        {
                            if (ToplamKdv[j] == takeupv && TakeUpSum > 0)
                            {
                                takeUpEklendi = true;
                                ToplamAra[j] = ToplamAra[j] + TakeUpSum;
                                ToplamAraKdv[j] = ToplamAraKdv[j] + TakeUpSum;
                                ToplamHesapKdv[j] = MyRound(ToplamHesapKdv[j] + TakeUpSum * takeupv, "2");
                            }
                        }
                        GenelVatTotal = GenelVatTotal + MyRound(ToplamAra[j] * ToplamKdv[j] / 100);
                        KdvOran[j] = MyRound(ToplamAra[j] * ToplamKdv[j] / 100);
                    }
                }
                if (!vatManual)
                {
                    // Two passes move row VATTOTAL by 0.01 toward KdvOran, at most one cent per
                    // row per pass. The first pass skips rows that have no VAT and are not
                    // VATINOUT; the second pass includes them. VATINOUT rows also move
                    // VatInOutTotal so the header total stays consistent. The inner loop stops as
                    // soon as the per-rate sums agree.
                    for (int forj = 1; forj < 3; forj++)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            if (ToplamKdv[i] != 0)
                            {
                                for (int j = 0; j < dtFisDetay.Rows.Count; j++)
                                {
                                    DataRow dr = dtFisDetay.Rows[j];
                                    if (!(FieldToFloat(dr["VATTOTAL"]) <= 0 && forj == 1 && !FieldToBoolean(dr["VATINOUT"])))
                                    {
                                        if (!(MyRound(KdvOran[i]) == MyRound(ToplamHesapKdv[i])))
                                        {
                                            if (ToplamKdv[i] == FieldToFloat(dr["VAT"]))
                                            {
                                                if (KdvOran[i] != 0)
                                                {
                                                    if (ToplamHesapKdv[i] > KdvOran[i])
                                                    {
                                                        dr["VATTOTAL"] = FieldToFloat(dr["VATTOTAL"]) - 0.01;
                                                        ToplamHesapKdv[i] = ToplamHesapKdv[i] - 0.01;
                                                        if (FieldToBoolean(dr["VATINOUT"]))
                                                            VatInOutTotal = VatInOutTotal - 0.01;
                                                    }
                                                    else
                                                    {
                                                        dr["VATTOTAL"] = FieldToFloat(dr["VATTOTAL"]) + 0.01;
                                                        ToplamHesapKdv[i] = ToplamHesapKdv[i] + 0.01;
                                                        if (FieldToBoolean(dr["VATINOUT"]))
                                                            VatInOutTotal = VatInOutTotal + 0.01;
                                                    }
                                                }
                                            }
                                            if (MyRound(KdvOran[i]) == MyRound(ToplamHesapKdv[i]))
                                                break;
                                        }
                                    }
                                }
                            }
                        };
                    }
                }
                // The same correction is applied to NETTOTAL. Rows are walked from last to first,
                // one cent per row, until the rounded NETTOTAL sum equals the price-times-quantity
                // base for that rate; rates whose VAT sum is zero are skipped.
                for (int i = 0; i < 4; i++)
                {
                    if (ToplamKdv[i] != 0)
                    {
                        for (int j = dtFisDetay.Rows.Count - 1; j > -1; j--)
                        {
                            DataRow dr = dtFisDetay.Rows[j];
                            if (MyRound(ToplamAraKdv[i]) != MyRound(ToplamAra[i]))
                            {
                                if (ToplamKdv[i] == FieldToFloat(dr["VAT"]))
                                {
                                    if (KdvOran[i] != 0)
                                    {
                                        if (ToplamAraKdv[i] > ToplamAra[i])
                                        {
                                            dr["NETTOTAL"] = FieldToFloat(dr["NETTOTAL"]) - 0.01;
                                            ToplamAraKdv[i] = ToplamAraKdv[i] - 0.01;
                                        }
                                        else
                                        {
                                            dr["NETTOTAL"] = FieldToFloat(dr["NETTOTAL"]) + 0.01;
                                            ToplamAraKdv[i] = ToplamAraKdv[i] + 0.01;
                                        }
                                    }
                                }

                            }
                        }
                    }

                }

                drBaslik["VATSUM"] = GenelVatTotal;
                // BREAKTOTAL is the header target: gross minus all discounts.
                drBaslik["BREAKTOTAL"] = FieldToFloat(drBaslik["PRODUCTSUM"]) - FieldToFloat(drBaslik["DISCOUNTSUM"]);

                BreakTotal = 0;

                // Recomputes the line sum to compare with BREAKTOTAL, adding VAT only for VATINOUT
                // rows.
                for (int i = 0; i < dtFisDetay.Rows.Count; i++)
                {
                    DataRow dr = dtFisDetay.Rows[i];
                    if (FieldToBoolean(dr["VATINOUT"]))
                        BreakTotal = BreakTotal + FieldToFloat(dr["NETTOTAL"]) + FieldToFloat(dr["VATTOTAL"]);
                    else
                        BreakTotal = BreakTotal + FieldToFloat(dr["NETTOTAL"]);
                }

                // Any remaining difference is spread one cent per row, starting from the first row
                // and only on rows with positive NETTOTAL. This is a single walk, so a gap of more
                // cents than there are rows is not fully closed.
                int iSatir = 0;
                while (!FloatsEqual(BreakTotal, FieldToFloat(drBaslik["BREAKTOTAL"])) && iSatir < dtFisDetay.Rows.Count)
                {
                    DataRow dr = dtFisDetay.Rows[iSatir];
                    iSatir = iSatir + 1;
                    if (FieldToFloat(dr["NETTOTAL"]) > 0)
                    {
                        double fark;
                        if (BreakTotal > FieldToFloat(drBaslik["BREAKTOTAL"]))
                            fark = -0.01;
                        else
                            fark = 0.01;
                        BreakTotal = BreakTotal + fark;
                        dr["NETTOTAL"] = FieldToFloat(dr["NETTOTAL"]) + fark;
                    }
                }

                drBaslik["TAXPRIVATESUM"] = GenelTaxPrivateTotal;


                // The take-up tax is VATSUM times TAKEUPMULT / TAKEUPDIV when both VAT and the
                // divisor are positive. For example, VAT 180 with 5/10 gives 90.
                if (GenelVatTotal > 0 && FieldToFloat(drBaslik["TAKEUPDIV"]) > 0)
                    drBaslik["TAKEUPTAXSUM"] = GenelTakeUpSum + MyRound(GenelVatTotal * (FieldToFloat(drBaslik["TAKEUPMULT"]) / FieldToFloat(drBaslik["TAKEUPDIV"])));
                else
                    drBaslik["TAKEUPTAXSUM"] = GenelTakeUpSum;


                // Stopaj is a percentage of the gross before discounts, so 1000 at rate 20 gives
                // 200.
                if (FieldToFloat(drBaslik["STOPAJRATE"]) > 0)
                    drBaslik["STOPAJ"] = MyRound((GenelTotal * FieldToFloat(drBaslik["STOPAJRATE"])) / 100);
                else
                    drBaslik["STOPAJ"] = 0;


                // TOTAL = gross - discounts - VAT inside VAT-included lines + VATSUM + special tax
                // - take-up tax - stopaj + ROTATETOTAL. For example, 1000 - 200 + 144 with nothing
                // else gives 944.
                drBaslik["TOTAL"] = FieldToFloat(drBaslik["PRODUCTSUM"]) - FieldToFloat(drBaslik["DISCOUNTSUM"]) - VatInOutTotal + FieldToFloat(drBaslik["VATSUM"])
                    + FieldToFloat(drBaslik["TAXPRIVATESUM"]) - (FieldToFloat(drBaslik["TAKEUPTAXSUM"]) + FieldToFloat(drBaslik["STOPAJ"])) + FieldToFloat(drBaslik["ROTATETOTAL"]) + TakeUpSum;
                // In the system currency the currency base is rebuilt from the summed line
                // currency totals times the header rate. It is only read by the foreign-currency
                // branch below.
                if (sistemDovizi)
                    CurrBakTotal = CurrTotal * FieldToFloat(drBaslik["CURREXC"]);
                CurrBakTotal = CurrBakTotal - FieldToFloat(drBaslik["DISCOUNTSUM"]) - VatInOutTotal + FieldToFloat(drBaslik["VATSUM"])
                    + FieldToFloat(drBaslik["TAXPRIVATESUM"]) - (FieldToFloat(drBaslik["TAKEUPTAXSUM"]) + FieldToFloat(drBaslik["STOPAJ"])) + TakeUpSum;
                drBaslik["TOTAL"] = CutRound(FieldToFloat(drBaslik["TOTAL"]), 2);
                // In the system currency CURRTOTAL simply equals TOTAL. Otherwise it is the
                // currency base divided by the rate, and it is left untouched when the rate is not
                // positive.
                if (drBaslik["CURRCODE"].ToString() == SystemDoviz)
                {
                    drBaslik["CURRTOTAL"] = FieldToFloat(drBaslik["TOTAL"]);
                }
                else
                {
                    if (FieldToFloat(drBaslik["CURREXC"]) > 0)
                        drBaslik["CURRTOTAL"] = CutRound(CurrBakTotal, 2) / FieldToFloat(drBaslik["CURREXC"]);
                }

            }
            finally
            {
            }
        }









        /// <summary>
        /// Adds each parent's location until a Form is reached. The form's own location is not
        /// added, so the result is in form client coordinates. The control must sit inside a Form,
        /// or the walk reaches a null parent and fails.
        /// </summary>
        public Point GetPositionInForm(Control ctrl)
        {
            Point p = ctrl.Location;
            Control c = ctrl.Parent;
            while (!(c is Form))
            {
                p.Offset(c.Location.X, c.Location.Y);
                c = c.Parent;
            }
            return p;
        }
        /// <summary>
        /// Selects the given row, makes it current and highlights the selection in red with white
        /// text.
        /// </summary>
        public void GridSonSatiraGit(DataGrid dg, int sonSatir, System.Drawing.Color zeminrenk, System.Drawing.Color yazirenk)
        {
            dg.Select(sonSatir);
            dg.SelectionBackColor = System.Drawing.Color.Red;
            dg.SelectionForeColor = System.Drawing.Color.White;
            dg.CurrentRowIndex = sonSatir;
        }
        /// <summary>
        /// Short overload that passes no on-screen keyboard position.
        /// </summary>
        public void SetTusTakimi(Form VSahip, object sender)
        {
            SetTusTakimi(VSahip, sender, false, 0, 0);
        }
        public void SetActiveKontrol(object ac)
        {
            // The cast fails for an object that is not a Control.
            MainBSN._ActiveControl = ((System.Windows.Forms.Control)(ac));
        }
        /// <summary>
        /// InTusTakimi stops a nested call while one is running. Each completed call toggles
        /// VKlavye's Enabled state, and the flag is cleared in finally even if the toggle throws.
        /// </summary>
        public void SetTusTakimi(Form VSahip, object sender, bool ShowKlavye, int X, int Y)
        {
            if (InTusTakimi)
                return;

            InTusTakimi = true;
            try
            {
                if (VKlavye != null) VKlavye.Enabled = !VKlavye.Enabled;
            }
            finally
            {
                InTusTakimi = false;
            }
        }

        /// <summary>
        /// The values passed down are size differences in pixels, not ratios. For example, resizing
        /// width 240 to 480 passes dx = 240.
        /// </summary>
        public void ScaleAll(Control cnt, System.Drawing.Size newSize)
        {
            int wscale = newSize.Width - cnt.Width;
            int hscale = newSize.Height - cnt.Height;


            ScaleManuelAll(cnt, wscale, hscale, true);
        }

        /// <summary>
        /// Each child's left and right edges are moved by their proportional distance from the
        /// parent's right edge. Example: parent 0..100, dx 100, child from 20 to 60. Left becomes
        /// 200 - 200×0.8 = 40 and right becomes 200 - 200×0.4 = 120, so the width grows from 40 to
        /// 80.
        /// </summary>
        void ScaleManuelAll(Control ParentCnt, float dx, float dy, bool mainControl)
        {

            foreach (Control cnt in ParentCnt.Controls)
            {
                int beforeLeft = cnt.Left;
                int beforeRight = cnt.Right;
                int beforeTop = cnt.Top;
                int beforeBottom = cnt.Bottom;
                int beforeWith = cnt.Width;
                int beforeHeight = cnt.Height;

                int parentLeft = ParentCnt.Left;
                int parentRight = ParentCnt.Right;
                int parentTop = ParentCnt.Top;
                int parentBottom = ParentCnt.Bottom;
                int parentWith = ParentCnt.Width;
                int parentHeight = ParentCnt.Height;
                // Nested children use coordinates relative to their parent, so the parent's own
                // box is taken as starting at 0,0.
                if ( !mainControl )
                {
                    parentLeft = 0;
                    parentTop = 0;
                    parentRight = parentWith;
                    parentBottom = parentHeight;
                }


                double orantt = (double)(parentRight - beforeLeft) / (double)(parentRight - parentLeft);
                double orantt2 = (double)(parentBottom - beforeTop) / (double)(parentBottom - parentTop);
                cnt.Left = (int)(parentRight + dx - (parentRight - parentLeft + dx) * orantt);
                cnt.Top = (int)(parentBottom + dy - (parentBottom - parentTop + dy) * orantt2);


                orantt = (double)(parentRight - beforeRight) / (double)(parentRight - parentLeft);
                orantt2 = (double)(parentBottom - beforeBottom) / (double)(parentBottom - parentTop);
                int wscale = (int)(parentRight + dx - (parentRight - parentLeft + dx) * orantt - cnt.Left);
                int hscale = (int)(parentBottom + dy - (parentBottom - parentTop + dy) * orantt2 - cnt.Top);



                // Children are rescaled by this child's size change before the child itself is
                // resized. The font is then scaled by the smaller of the width and height ratios
                // and truncated to a whole point size; cnt.Width and Height still hold the old
                // size at that moment.
                ScaleManuelAll(cnt, (float)wscale - beforeWith, (float)hscale - beforeHeight, false);
                cnt.Font = new System.Drawing.Font(cnt.Font.Name,(float)( (int)(Math.Min((double)wscale / (double)cnt.Width, (double)hscale / (double)cnt.Height) * cnt.Font.Size)),cnt.Font.Style );
                cnt.Width = wscale;
                cnt.Height = hscale;

            }

            // Only the top-level control is resized here; nested ones are resized by their
            // parent's loop.
            if (mainControl)
            {
                ParentCnt.Width = ParentCnt.Width + (int)dx;
                ParentCnt.Height = ParentCnt.Height + (int)dy;
            }



        }
        /// <summary>
        /// P/Invoke of ShowWindow from coredll, the Windows CE system library; ShowWindow_ exposes
        /// it publicly.
        /// </summary>
        [DllImport("coredll")]
        extern static IntPtr ShowWindow(IntPtr hWnd, int visible);
        public IntPtr ShowWindow_(IntPtr hWnd, int visible)
        {
            return ShowWindow(hWnd, visible);
        }
        public int GetPowerStatus()
        {
            return 0;
        }

        /// <summary>
        /// Recreates the splash if it was disposed. Maximum is set one above MaxValue: after
        /// SetProgresBar(0, 3), four steps reach the end.
        /// </summary>
        public void SetProgresBar(int MinValue, int MaxValue)
        {
            if (FRMProgress.IsDisposed) FRMProgress = new TrxControls.trxSplash();
            ScaleControl(FRMProgress);
            FRMProgress.pBar.Minimum = MinValue;
            FRMProgress.pBar.Maximum = MaxValue + 1;
            FRMProgress.pBar.Value = 0;
            FRMProgress.BackColor = Color.Red;
            FRMProgress.lblKayitBilgisi.Text = "";
            FRMProgress.lblKayitBilgisi.Visible = true;
            FRMProgress.BringToFront();
            FRMProgress.Refresh();
        }

        /// <summary>
        /// With IslemSon set, the success message is shown first through ProgresBarStep, which
        /// pauses for a second.
        /// </summary>
        public void SetHiderBar(bool IslemSon)
        {
            if (IslemSon) ProgresBarStep("İŞLEM BAŞARI İLE TAMAMLANDI.");
            if (FRMProgress.IsDisposed) FRMProgress = new TrxControls.trxSplash();
            ScaleControl(FRMProgress);
            FRMProgress.Text = "İşleminiz Yapılıyor";
            FRMProgress.lblKayitBilgisi.Visible = false;
            FRMProgress.Refresh();
        }

        /// <summary>
        /// Both panels are sized to the primary screen. Only controls whose exact type is Panel and
        /// that sit directly in pnlMain are hidden before pnl is docked in their place. The parent
        /// or grandparent is widened only when its base type is named Form, meaning a form
        /// subclass. Errors are logged and shown instead of being thrown.
        /// </summary>
        public void PanelGoster(Panel pnl, Panel pnlMain)
        {
            pnl.Width = Screen.PrimaryScreen.Bounds.Width;
            pnl.Height = Screen.PrimaryScreen.Bounds.Height;
            pnlMain.Width = Screen.PrimaryScreen.Bounds.Width;
            pnlMain.Height = Screen.PrimaryScreen.Bounds.Height;

            try
            {
                foreach (Control ctrl in pnlMain.Controls)
                {
                    if (ctrl.GetType() == typeof(Panel))
                        if (((Panel)ctrl).Parent == pnlMain) ((Panel)ctrl).Visible = false;
                }
                pnl.Parent = pnlMain;
                pnl.Dock = DockStyle.Fill;
                pnl.Visible = true;
                if (pnl.Parent.Parent != null)
                    if (pnl.Parent.Parent.GetType().BaseType.Name == "Form")
                        pnl.Parent.Parent.Width = pnl.Width;
                if (pnl.Parent.GetType().BaseType.Name == "Form")
                    pnl.Parent.Width = pnl.Width;
            }
            catch (Exception ex)
            {
                WriteLog("PanelGoster" + ex.Message);
                MsgUyar(ex.Message);
            }
        }

        /// <summary>
        /// Only runs the upload when ServerBaglantisiVar reports a connection. Notes, accounts and
        /// stock are sent before the master table, whose key column is STOCKCOUNTID for STOCKCOUNT
        /// and RECEIPTID otherwise. LABELPRINTHISTORY takes its own path. The return is true only
        /// when every send finished without an exception. The closing splash steps run whether or
        /// not a connection existed.
        /// </summary>
        public bool EvrakSendServer(Control prnt, string MasterTableName, string lblIslemBilgisi)
        {
            bool rVal = false;
            if (ServerBaglantisiVar())
            {
                try
                {
                    if (FRMProgress.IsDisposed) FRMProgress = new TrxControls.trxSplash();
                    FRMProgress.Parent = prnt;
                    FRMProgress.BringToFront();
                    ScaleControl(FRMProgress);
                    FRMProgress.ShowMe();
                    Application.DoEvents();

                    if (MasterTableName == "LABELPRINTHISTORY")
                    {
                        SetProgresBar(0, 1);
                        ProgresBarStep(lblIslemBilgisi + " (Tümü) Aktarılıyor.");
                        SendLabelPrintHistory("LABELPRINTHISTORY");
                    }
                    else
                    {
                        SetProgresBar(0, 3);
                        ProgresBarStep("Yeni Notlar Aktarılıyor");
                        SendDosya("NOTES", "NOTESID");
                        ProgresBarStep("Yeni Cariler Aktarılıyor");
                        SendDosya("ACT", "ACTID");
                        ProgresBarStep("Yeni Stoklar Aktarılıyor");
                        SendDosya("STOCK", "STOCKID");
                        ProgresBarStep(lblIslemBilgisi + " (Tümü) Aktarılıyor.");
                        if(MasterTableName=="STOCKCOUNT")
                            SendDosya(MasterTableName, "STOCKCOUNTID");
                        else
                            SendDosya(MasterTableName, "RECEIPTID");
                    }
                    rVal = true;
                }
                catch (Exception ex)
                {
                    MsgUyar("Hata : " + ex.Message);
                    rVal = false;
                }
            }
            SetHiderBar(true);
            FRMProgress.Hide();
            return rVal;

        }

        // Progress bar’ın 1 artmasını sağlayan ve label’e yazıyı yazan step çeşidi
        public void ProgresBarStep(string VCaption)
        {
            FRMProgress.Text = VCaption;
            // The success text turns the splash lime, blocks the UI thread for a second, then sets
            // yellow. Any other caption advances the bar by one, never past Maximum.
            if (VCaption.IndexOf("İŞLEM BAŞARI İLE TAMAMLANDI") > -1)
            {
                FRMProgress.lblKayitBilgisi.Visible = false;
                FRMProgress.ForeColor = Color.Lime;
                FRMProgress.Refresh();
                System.Threading.Thread.Sleep(1000);
                FRMProgress.ForeColor = Color.Yellow;
            }
            else
            {
                if (FRMProgress.pBar.Maximum > FRMProgress.pBar.Value) FRMProgress.pBar.Value = FRMProgress.pBar.Value + 1;
                FRMProgress.Refresh();
            }
            // Lets queued window messages run so the splash repaints during long synchronous work.
            Application.DoEvents();

        }
        //Progress bar’ın 1 artmasını sağlayan ve kayıt bilgisini label’e yazan step çeşidi       
        public void ProgresBarStepRecord(string VKayitBilgisi)
        {
            FRMProgress.lblKayitBilgisi.Text = VKayitBilgisi;
            if (FRMProgress.pBar.Maximum > FRMProgress.pBar.Value) FRMProgress.pBar.Value = FRMProgress.pBar.Value + 1;
            FRMProgress.Refresh();
            Application.DoEvents();
        }

        /// <summary>
        /// Sets the bar value directly, without the Maximum check the other overload uses; a value
        /// outside the bar's range makes WinForms throw.
        /// </summary>
        public void ProgresBarStepRecord(string VKayitBilgisi, int KayitSayisi)
        {
            FRMProgress.lblKayitBilgisi.Text = VKayitBilgisi;
            FRMProgress.pBar.Value = KayitSayisi;
            FRMProgress.Refresh();
            Application.DoEvents();
        }
        //Alan kontrolü
        public bool TableAlanAra(DataTable TData, string fieldName)
        {
            // The column name comparison is exact and case-sensitive; a table with no columns
            // returns false.
            bool rval = false;
            for (int i = 0; i < TData.Columns.Count; i++)
            {
                rval = TData.Columns[i].ColumnName == fieldName;
                if (rval) break;
            }
            return rval;
        }
        public void CekHareketOlustur(string VTableName, int VRoot, int VRootId)
        {
            // Does nothing when not online. Only the first header row and the first item row are
            // used; indexing Rows[0] fails when either query returns no rows.
            if (!Online) return;

            dsTemp = GetDataTable_("SELECT * FROM " + VTableName + " WHERE " + CompanyWhere() + " AND TRANSTYPE = " + VRoot + " AND RECEIPTID = " + VRootId);
            DataRow dr = dsTemp.Rows[0];

            DataTable dtItem = GetDataTable_("SELECT * FROM " + VTableName + "ITEM WHERE " + CompanyWhere() + " AND RECEIPTID = " + VRootId);
            DataRow drItem = dtItem.Rows[0];

            CSTrans csTrans = new CSTrans();
            csTrans.CashId = StrToInt(dr["CASHID"].ToString());
            csTrans.TransDate = StrToDateTime(dr["TRANSDATE"].ToString());
            csTrans.ActId = StrToInt(dr["ACTID"].ToString());
            csTrans.CSId = StrToInt(drItem["CSID"].ToString());
            csTrans.ItemNo = 1;

            System.Collections.ArrayList prms = new System.Collections.ArrayList();
            AddParams_(prms, "COMPANYID", Companyid);
            AddParams_(prms, "CPERIODID", Cperiodid);
            AddParams_(prms, "CSID", csTrans.CSId);
            AddParams_(prms, "TRANSDATE", csTrans.TransDate);

            dsTemp = GetDataTableForParams_("SELECT MAX(ITEMNO) ITEMNO FROM CSTRANS WHERE COMPANYID = @COMPANYID  AND CSID = @CSID AND TRANSDATE = @TRANSDATE", prms);

            // The new movement's item number is one above the highest existing ITEMNO for the same
            // cheque and transaction date.
            csTrans.ItemNo = StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1;

            csTrans.Root = VRoot;
            csTrans.RootId = VRootId;
            csTrans.Total = StrToFloat(dr["TOTAL"].ToString());
            csTrans.CurrTotal = StrToFloat(dr["CURRTOTAL"].ToString());
            csTrans.RootReceiptNo = dr["RECEIPTNO"].ToString();
            csTrans.RootReceiptItemNo = 1;
            csTrans.CurrCode = dr["CURRCODE"].ToString();
            csTrans.CurrCodeTrans = csTrans.CurrCode;
            csTrans.CurrDate = StrToDateTime(dr["CURRDATE"].ToString());
            csTrans.CurrExc = StrToFloat(dr["CURREXC"].ToString());
            // LastPos is copied unchanged to the CS record below.
            csTrans.LastPos = 1500;
            AddCSTrans(csTrans);

            CS cs = new CS();

            cs.CashId = csTrans.CashId;
            cs.ActId = csTrans.ActId;
            cs.CSId = csTrans.CSId;
            cs.CSNo = drItem["CSNO"].ToString();
            cs.BankCheckno = drItem["BANKCHEQUENO"].ToString();
            cs.BankName = drItem["BANKNAME"].ToString();
            cs.CurrCode = csTrans.CurrCode;
            cs.CurrCodeTrans = csTrans.CurrCodeTrans;
            cs.CurrDate = csTrans.CurrDate;
            cs.CurrExc = csTrans.CurrExc;
            cs.CurrTotal = csTrans.CurrTotal;
            cs.Total = csTrans.Total;
            cs.DueDate = StrToDateTime(drItem["DUEDATE"].ToString());
            cs.DueDay = StrToInt(drItem["DUEDAY"].ToString());
            cs.DueopsDate = StrToDateTime(drItem["DUEDATE"].ToString());
            cs.LastPos = csTrans.LastPos;
            cs.Revrisk = 1900;
            cs.Root = VRoot;
            cs.RootId = VRootId;
            cs.RootReceiptNo = csTrans.RootReceiptNo;
            cs.RootReceiptItemNo = csTrans.RootReceiptItemNo;
            cs.TransDate = csTrans.TransDate;
            // Cstype is only set for the customer cheque and customer note roots; any other root
            // leaves it at its default.
            if (VRoot == RL.MusteriCekGiris_503) cs.Cstype = 502; else if (VRoot == RL.MusteriSenetGiris_511) cs.Cstype = 510;
            AddCS(cs);
        }

        /// <summary>
        /// The bank amount is TOTAL, or BANKTOTAL when that column exists in the result. The header
        /// row is then passed to the overload that builds the movement.
        /// </summary>
        public void BankaHareketOlustur(string VTableName, int VRoot, int VRootId)
        {
            dsTemp = GetDataTable_("SELECT * FROM " + VTableName + " WHERE " + CompanyWhere() + " AND TRANSTYPE = " + VRoot + " AND RECEIPTID = " + VRootId);
            DataRow dr = dsTemp.Rows[0];
            double bBakTotal = FieldToFloat(dr["TOTAL"]);
            if (dsTemp.Columns.IndexOf("BANKTOTAL") > -1)
                bBakTotal = FieldToFloat(dr["BANKTOTAL"]);
            BankaHareketOlustur(dr, VRoot, bBakTotal);
        }

    }
