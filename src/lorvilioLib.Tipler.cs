/*
 * Declares plain data records, enums and a settings object nested in lorvilioLib, with no methods
 * or logic of their own. The transaction classes repeat the same group of Root, RootId,
 * RootReceiptNo and RootReceiptItemNo fields beside their amount, currency and date fields. Other
 * code fills and reads these records. EntegrasyonParamInfo holds bool switches and a
 * HareketZamanlari choice, and SYSTEMTIME splits a date and time into 16-bit parts.
 */
using System;
using System.Windows.Forms;

public partial class lorvilioLib
{

    /// <summary>
    /// Public fields and no constructor, as in every class here: until set, ints read 0, DateTime
    /// fields read DateTime.MinValue and strings read null. Unlike BankTrans, CashTrans and
    /// ExprevTrans, it has one Total and no Debit/Credit pair.
    /// </summary>
    public class CSTrans
    {
        public int ActId;
        public int CashId;
        public int CSId;
        public int ItemNo;
        public int Root;
        public int RootId;
        public int RootReceiptItemNo;
        public int LastPos;
        public DateTime TransDate;
        public DateTime CurrDate;
        public double CurrTotal;
        public double CurrExc;
        public double Total;
        public string CurrCode;
        public string CurrCodeTrans;
        public string RootReceiptNo;
    }

    /// <summary>
    /// Debit/Credit and CurrDebit/CurrCredit are separate doubles, and nothing here ties them to
    /// CurrPrice, CurrTotal or CurrExc, so whoever fills the record must set each one.
    /// </summary>
    public class BankTrans
    {
        public int ActId;
        public int BankId;
        public int ItemNo;
        public int TransType;
        public int Root;
        public int RootId;
        public int RootReceiptItemNo;
        public DateTime TransDate;
        public DateTime CurrDate;
        public double Debit;//Borç
        public double Credit;//Alacak
        public double CurrDebit;
        public double CurrCredit;
        public double CurrPrice;
        public double CurrTotal;
        public double CurrExc;
        public string Description;
        public string CurrCode;
        public string CurrCodeTrans;
        public string RootReceiptNo;
    }

    /// <summary>
    /// Has the same fields as BankTrans plus CashId, so one record can carry both a bank id and a
    /// cash id.
    /// </summary>
    public class CashTrans
    {
        public int ActId;
        public int BankId;
        public int CashId;
        public int ItemNo;
        public int TransType;
        public int Root;
        public int RootId;
        public int RootReceiptItemNo;
        public DateTime TransDate;
        public DateTime CurrDate;
        public double Debit;//Borç
        public double Credit;//Alacak
        public double CurrDebit;
        public double CurrCredit;
        public double CurrPrice;
        public double CurrTotal;
        public double CurrExc;
        public string Description;
        public string CurrCode;
        public string CurrCodeTrans;
        public string RootReceiptNo;
    }

    /// <summary>
    /// Matches CashTrans field for field, except that ExprevId stands where BankId is.
    /// </summary>
    public class ExprevTrans
    {
        public int ActId;
        public int ExprevId;
        public int CashId;
        public int ItemNo;
        public int TransType;
        public int Root;
        public int RootId;
        public int RootReceiptItemNo;
        public DateTime TransDate;
        public DateTime CurrDate;
        public double Debit;//Borç
        public double Credit;//Alacak
        public double CurrDebit;
        public double CurrCredit;
        public double CurrPrice;
        public double CurrTotal;
        public double CurrExc;
        public string Description;
        public string CurrCode;
        public string CurrCodeTrans;
        public string RootReceiptNo;
    }

    /// <summary>
    /// Holds three quantities and no money fields. RootReceiptItemNo is a string here but an int in
    /// the other transaction classes, so moving the value between them needs a conversion.
    /// </summary>
    public class OrdersTrans
    {
        public int ReceiptId;
        public int ItemNo;
        public int TransItemNo;
        public int Root;
        public int RootId;
        public DateTime TransDate;
        public double Quantity;
        public double Quantity2;
        public double Quantity3;
        public string RootReceiptNo;
        public string RootReceiptItemNo;
    }

    /// <summary>
    /// Keeps quantities (QEntry, QExit) and money (Debit, Credit, Total, Vat, VatTotal) as
    /// independent doubles, so filling one does not update the others.
    /// </summary>
    public class StockTrans
    {
        public int StockId;
        public int ActId;
        public int TransType;
        public int ItemNo;
        public int EmployeeId;
        public int Root;
        public int RootId;
        public int RootReceiptItemNo;
        public int DepotId;
        public int StockLotsId;
        public DateTime TransDate;
        public DateTime CurrDate;
        public double QEntry;
        public double Debit;
        public double QExit;
        public double Credit;
        public double Price;
        public double Total;
        public double CurrPrice;
        public double CurrTotal;
        public double CurrExc;
        public double Vat;
        public double VatTotal;
        public string Description;
        public string CurrCode;
        public string RootReceiptNo;
    }

    public class StockLotTrans
    {
        public int Root;
        public int RootId;
        public int RootReceiptItemNo;
        public int DepotId;
        public int StockLotsId;
        /// <summary>
        /// A plain int, and no enum in this file limits its values.
        /// </summary>
        public int entryexit;
        public DateTime TransDate;
        public double Quantity;
        public double Quantity2;
        public double Quantity3;
        public string RootReceiptNo;
    }

    /// <summary>
    /// Shares StockId and DepotId with StockTrans but has no quantity fields.
    /// </summary>
    public class ActTrans
    {
        public int StockId;
        public int ActId;
        public int TransType;
        public int ItemNo;
        public int EmployeeId;
        public int Root;
        public int RootId;
        public int RootReceiptItemNo;
        public int DepotId;
        public DateTime TransDate;
        public DateTime CurrDate;
        public double Debit;
        public double Credit;
        public double CurrDebit;
        public double CurrCredit;
        public double CurrPrice;
        public double CurrTotal;
        public double CurrExc;
        public string Description;
        public string CurrCode;
        public string RootReceiptNo;
    }

    public class EntegrasyonParamInfo
    {
        /// <summary>
        /// prnt starts null and every bool starts false, so a new instance has all switches off
        /// until they are set.
        /// </summary>
        public Control prnt = null;
        public bool IslemSon = false;
        public bool VStokBakiye = false;
        public bool VCariBakiye = false;
        public bool VDepoBakiye = false;
        public bool VStokHareket = false;
        public bool VKabulOlmamisTransfer = false;
        public bool VCariHareket = false;
        public bool VGenelTanimlar = false;
        /// <summary>
        /// Devir is the first HareketZamanlari member (0), so this initializer gives the same value
        /// as the enum's default.
        /// </summary>
        public HareketZamanlari hz = HareketZamanlari.Devir;
        public bool ShowProgress = false;
        public bool RunThread = false;
    }

    /// <summary>
    /// These members have explicit numbers, so their stored or compared values stay the same if
    /// members are added or moved.
    /// </summary>
    public enum lorvilioEnumStatus
    {
        STATUS_WAITING = 2,
    }

    public enum lorvilioEnumStokHareketKaynak
    {
        PaketCikis = 3539,
    }

    public enum KartTipi
    {
        FifoMaliyet = 1,
    }

    /// <summary>
    /// No explicit values are given, so the members are 0 through 5 in declared order, and
    /// inserting or moving one changes the numbers of the members after it.
    /// </summary>
    public enum HareketZamanlari
    {
        Devir,
        BirHafta,
        BirAy,
        Ikiay,
        UcAy,
        Tumu,
    }

    /// <summary>
    /// Eight shorts, 16 bytes in total, in the same order and widths as the Windows SYSTEMTIME
    /// structure. A struct's default sequential layout keeps this order, so reordering or widening
    /// a field changes the layout.
    /// </summary>
    public struct SYSTEMTIME
    {
        public short wYear;
        public short wMonth;
        public short wDayOfWeek;
        public short wDay;
        public short wHour;
        public short wMinute;
        public short wSecond;
        public short wMilliseconds;
    }

}
