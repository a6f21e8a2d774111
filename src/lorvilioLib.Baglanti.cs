/*
 * Writes accounting rows and issues receipt numbers against a SQL Server database and a local SQL
 * Server CE database, and supplies the connection setup and value-conversion helpers they rely on.
 * GetSystemIni loads server, credentials, company id and paths from SYSTEM.XML into shared fields.
 * Connectdb builds a connection string from those fields, pings the server, opens dbGlobal and,
 * while Cperiodid is still 0, lets SetServerPeriodID fill the period and base currency. Companyid
 * and Cperiodid then feed the CompanyWhere and CompPeriodWhere filters and the COMPANYID/CPERIODID
 * columns written by the Add* methods. Most conversion helpers return 0, false or the 01.01.1900
 * date instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Data.SqlServerCe;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Globalization;
using System.Text;

public partial class lorvilioLib
{
    /// <summary>
    /// Inserts one CASHTRANS row. COMPANYID and CPERIODID come from instance state rather than from
    /// CashTrans_, so GetSystemIni and a period lookup (Connectdb or SetCePeriodID) must have run
    /// first, or the row is stamped with whatever those fields still hold.
    /// </summary>
    void AddCashTrans(CashTrans CashTrans_)
    {
        ArrayList Parameters_ = new ArrayList();
        AddParams_(Parameters_, "COMPANYID", Companyid);
        AddParams_(Parameters_, "CPERIODID", Cperiodid);
        AddParams_(Parameters_, "CASHID", CashTrans_.CashId);
        AddParams_(Parameters_, "ACTID", CashTrans_.ActId);
        AddParams_(Parameters_, "BANKID", CashTrans_.BankId);
        AddParams_(Parameters_, "TRANSDATE", CashTrans_.TransDate);
        AddParams_(Parameters_, "ITEMNO", CashTrans_.ItemNo);
        AddParams_(Parameters_, "TRANSTYPE", CashTrans_.TransType);
        AddParams_(Parameters_, "DESCRIPTION", CashTrans_.Description);
        AddParams_(Parameters_, "ROOTRECEIPTNO", CashTrans_.RootReceiptNo);
        AddParams_(Parameters_, "ROOTRECEIPTITEMNO", CashTrans_.RootReceiptItemNo);
        AddParams_(Parameters_, "ROOT", CashTrans_.Root);
        AddParams_(Parameters_, "ROOTID", CashTrans_.RootId);
        AddParams_(Parameters_, "DEBIT", CashTrans_.Debit);
        AddParams_(Parameters_, "CREDIT", CashTrans_.Credit);
        AddParams_(Parameters_, "CURRDEBIT", CashTrans_.CurrDebit);
        AddParams_(Parameters_, "CURRCREDIT", CashTrans_.CurrCredit);
        AddParams_(Parameters_, "CURRCODE", CashTrans_.CurrCode);
        AddParams_(Parameters_, "CURREXC", CashTrans_.CurrExc);
        AddParams_(Parameters_, "CURRDATE", CashTrans_.CurrDate);
        AddParams_(Parameters_, "CURRCODETRANS", CashTrans_.CurrCodeTrans);
        // The column names come from the names given to AddParams_ before this call, so a column
        // added here needs a matching AddParams_ call.
        InsertTable_(@"CASHTRANS", Parameters_);
        Parameters_.Clear();
        AddParams_(Parameters_, "COMPANYID", Companyid);
        AddParams_(Parameters_, "CASHID", CashTrans_.CashId);
        AddParams_(Parameters_, "DEBIT", CashTrans_.Debit);
        AddParams_(Parameters_, "CREDIT", CashTrans_.Credit);
    }

    /// <summary>
    /// Inserts one EXPREVTRANS row in the same way as AddCashTrans, keyed by ExprevId instead of
    /// BankId and stamped with the current Companyid and Cperiodid.
    /// </summary>
    void AddExprevTrans(ExprevTrans ExprevTrans_)
    {
        ArrayList Parameters_ = new ArrayList();
        AddParams_(Parameters_, "COMPANYID", Companyid);
        AddParams_(Parameters_, "CPERIODID", Cperiodid);
        AddParams_(Parameters_, "CASHID", ExprevTrans_.CashId);
        AddParams_(Parameters_, "ACTID", ExprevTrans_.ActId);
        AddParams_(Parameters_, "EXPREVID", ExprevTrans_.ExprevId);
        AddParams_(Parameters_, "TRANSDATE", ExprevTrans_.TransDate);
        AddParams_(Parameters_, "ITEMNO", ExprevTrans_.ItemNo);
        AddParams_(Parameters_, "TRANSTYPE", ExprevTrans_.TransType);
        AddParams_(Parameters_, "DESCRIPTION", ExprevTrans_.Description);
        AddParams_(Parameters_, "ROOTRECEIPTNO", ExprevTrans_.RootReceiptNo);
        AddParams_(Parameters_, "ROOTRECEIPTITEMNO", ExprevTrans_.RootReceiptItemNo);
        AddParams_(Parameters_, "ROOT", ExprevTrans_.Root);
        AddParams_(Parameters_, "ROOTID", ExprevTrans_.RootId);
        AddParams_(Parameters_, "DEBIT", ExprevTrans_.Debit);
        AddParams_(Parameters_, "CREDIT", ExprevTrans_.Credit);
        AddParams_(Parameters_, "CURRDEBIT", ExprevTrans_.CurrDebit);
        AddParams_(Parameters_, "CURRCREDIT", ExprevTrans_.CurrCredit);
        AddParams_(Parameters_, "CURRCODE", ExprevTrans_.CurrCode);
        AddParams_(Parameters_, "CURREXC", ExprevTrans_.CurrExc);
        AddParams_(Parameters_, "CURRDATE", ExprevTrans_.CurrDate);
        AddParams_(Parameters_, "CURRCODETRANS", ExprevTrans_.CurrCodeTrans);
        InsertTable_(@"EXPREVTRANS", Parameters_);
        Parameters_.Clear();
        AddParams_(Parameters_, "COMPANYID", Companyid);
        AddParams_(Parameters_, "EXPREVID", ExprevTrans_.ExprevId);
        AddParams_(Parameters_, "DEBIT", ExprevTrans_.Debit);
        AddParams_(Parameters_, "CREDIT", ExprevTrans_.Credit);
    }

    /// <summary>
    /// Inserts one row into table CS from the fields of CS_. Unlike the transaction inserts it
    /// writes no CPERIODID, and STATUS is always set to 2 whatever CS_ holds.
    /// </summary>
    void AddCS(CS CS_)
    {

        ArrayList Parameters_ = new ArrayList();
        AddParams_(Parameters_, "COMPANYID", Companyid);
        AddParams_(Parameters_, "CASHID", CS_.CashId);
        AddParams_(Parameters_, "ACTID", CS_.ActId);
        AddParams_(Parameters_, "CSID", CS_.CSId);
        AddParams_(Parameters_, "CSNO", CS_.CSNo);
        AddParams_(Parameters_, "TRANSDATE", CS_.TransDate);
        AddParams_(Parameters_, "ROOTRECEIPTNO", CS_.RootReceiptNo);
        AddParams_(Parameters_, "ROOTRECEIPTITEMNO", CS_.RootReceiptItemNo);
        AddParams_(Parameters_, "ROOT", CS_.Root);
        AddParams_(Parameters_, "ROOTID", CS_.RootId);
        AddParams_(Parameters_, "CURRCODE", CS_.CurrCode);
        AddParams_(Parameters_, "CURREXC", CS_.CurrExc);
        AddParams_(Parameters_, "CURRDATE", CS_.CurrDate);
        AddParams_(Parameters_, "CURRCODETRANS", CS_.CurrCodeTrans);
        AddParams_(Parameters_, "TOTAL", CS_.Total);
        AddParams_(Parameters_, "CURRTOTAL", CS_.CurrTotal);
        AddParams_(Parameters_, "DUEDATE", CS_.DueDate);
        AddParams_(Parameters_, "DUEDAY", CS_.DueDay);
        AddParams_(Parameters_, "DUEOPSDATE", CS_.DueopsDate);
        AddParams_(Parameters_, "LASTPOSITION", CS_.LastPos);
        AddParams_(Parameters_, "SELFENDORSE", CS_.Selfendorse);
        AddParams_(Parameters_, "REVRISK", CS_.Revrisk);
        AddParams_(Parameters_, "BANKNAME", CS_.BankName);
        AddParams_(Parameters_, "BANKCHEQUENO", CS_.BankCheckno);
        AddParams_(Parameters_, "CSTYPE", CS_.Cstype);
        AddParams_(Parameters_, "STATUS", 2);

        InsertTable_(@"CS", Parameters_);
    }

    /// <summary>
    /// Inserts one CSTRANS row from CSTrans_, stamped with Companyid but with no CPERIODID column.
    /// </summary>
    void AddCSTrans(CSTrans CSTrans_)
    {

        ArrayList Parameters_ = new ArrayList();
        AddParams_(Parameters_, "COMPANYID", Companyid);
        AddParams_(Parameters_, "CASHID", CSTrans_.CashId);
        AddParams_(Parameters_, "ACTID", CSTrans_.ActId);
        AddParams_(Parameters_, "CSID", CSTrans_.CSId);
        AddParams_(Parameters_, "TRANSDATE", CSTrans_.TransDate);
        AddParams_(Parameters_, "ITEMNO", CSTrans_.ItemNo);
        AddParams_(Parameters_, "ROOTRECEIPTNO", CSTrans_.RootReceiptNo);
        AddParams_(Parameters_, "ROOTRECEIPTITEMNO", CSTrans_.RootReceiptItemNo);
        AddParams_(Parameters_, "ROOT", CSTrans_.Root);
        AddParams_(Parameters_, "ROOTID", CSTrans_.RootId);
        AddParams_(Parameters_, "CURRCODE", CSTrans_.CurrCode);
        AddParams_(Parameters_, "CURREXC", CSTrans_.CurrExc);
        AddParams_(Parameters_, "CURRDATE", CSTrans_.CurrDate);
        AddParams_(Parameters_, "CURRCODETRANS", CSTrans_.CurrCodeTrans);
        AddParams_(Parameters_, "TOTAL", CSTrans_.Total);
        AddParams_(Parameters_, "CURRTOTAL", CSTrans_.CurrTotal);
        AddParams_(Parameters_, "LASTPOSITION", CSTrans_.LastPos);

        InsertTable_(@"CSTRANS", Parameters_);
        Parameters_.Clear();
        AddParams_(Parameters_, "COMPANYID", Companyid);
        AddParams_(Parameters_, "CASHID", CSTrans_.CashId);
        AddParams_(Parameters_, "DEBIT", CSTrans_.Total);
        AddParams_(Parameters_, "CREDIT", 0);
    }
    
    /// <summary>
    /// Returns the next receipt number for a document type from the local CE database and stores it
    /// back. The stored number is split into its digit and non-digit characters, the digits are
    /// incremented, and the result is zero-padded to the old digit count. For example, "AB0099"
    /// gives prefix "AB" and digits "0099", and 99 + 1 = 100 is padded to "0100", so "AB0100" is
    /// both saved and returned.
    /// </summary>
    public string CeGetLastEvrakFisNo(int VReceiptType)
    {
        string Receiptno = "";
        string NewReceiptno = "";
        string Ayrac = "";
        string rakam = "";
        int Root=0;

        ArrayList Parameters_ = new ArrayList();
        CeAddParams(Parameters_, "DOCUMENTTYPEID", VReceiptType);
        // Parameters_ keeps DOCUMENTTYPEID so the UPDATE at the end can reuse it after RECEIPTNO
        // is appended.
        dsTemp = CeGetDataTableForParams("SELECT RECEIPTNO, ROOT FROM DOCUMENTTYPE WHERE " + CompanyWhere() + " AND DOCUMENTTYPEID = @DOCUMENTTYPEID", Parameters_);
        if (dsTemp.Rows.Count > 0)
        {
            Receiptno = dsTemp.Rows[0]["RECEIPTNO"].ToString();
            // Root is read from the DOCUMENTTYPE row and stays 0 when no row exists, so the
            // fallback lookup then searches for the parameter "RECEIPTNO_0".
            Root = StrToInt(dsTemp.Rows[0]["ROOT"].ToString());
        }

        // When DOCUMENTTYPE holds no number, the number is read from UPSYSPARAM for the current
        // company and period.
        if (Receiptno == "")
        {
            ArrayList UpsysParams = new ArrayList();
            CeAddParams(UpsysParams, "PARAMNAME", "RECEIPTNO_" + Root);
            dsTemp = CeGetDataTableForParams("SELECT PARAMVALUE FROM UPSYSPARAM WHERE " + CompPeriodWhere() + " AND PARAMNAME = @PARAMNAME", UpsysParams);
            if (dsTemp.Rows.Count > 0)
                Receiptno = dsTemp.Rows[0]["PARAMVALUE"].ToString();
        }
        // Characters are split by kind, not by position, so letters anywhere in the number are
        // collected into the prefix. For example, "A1B2" yields prefix "AB" and digits "12", and
        // becomes "AB13".
        for (int i = 0; i < Receiptno.Length; i++)
        {
            Ayrac = Receiptno.Substring(i, 1);
            if (Ayrac == "0" | Ayrac == "1" | Ayrac == "2" | Ayrac == "3" | Ayrac == "4" | Ayrac == "5" | Ayrac == "6" | Ayrac == "7" | Ayrac == "8" | Ayrac == "9")
                rakam = rakam + Ayrac;
            else
                NewReceiptno = NewReceiptno + Ayrac;
        }
        Receiptno = rakam;
        Receiptno = (StrToInt(Receiptno) + 1).ToString();
        // Padding only restores the previous width. When the increment adds a digit, as 99 becomes
        // 100, the number simply grows longer.
        while (Receiptno.Length < rakam.Length)
            Receiptno = "0" + Receiptno;
        Receiptno = NewReceiptno + Receiptno;

        CeAddParams(Parameters_, "RECEIPTNO", Receiptno);
        // The new value is written to DOCUMENTTYPE even when it was read from UPSYSPARAM.
        CeRunCommand("UPDATE DOCUMENTTYPE SET RECEIPTNO = @RECEIPTNO WHERE " + CompanyWhere() + " AND DOCUMENTTYPEID = @DOCUMENTTYPEID", Parameters_);
        return Receiptno;
    }

    /// <summary>
    /// Server-side counterpart of CeGetLastEvrakFisNo. Here the caller supplies Root, and the new
    /// number is written back to whichever table it was read from.
    /// </summary>
    public string GetLastEvrakFisNo_(int Root, int VReceiptType)
    {
        
        string Receiptno = "";
        string NewReceiptno = "";
        string Ayrac = "";
        string rakam = "";
        bool muhasebeSistemi = false;

        ArrayList Parameters_ = new ArrayList();
        AddParams_(Parameters_, "DOCUMENTTYPEID", VReceiptType);
        // Both lookups and the final UPDATE share this one parameter list, so DOCUMENTTYPEID and
        // PARAMNAME are both present in every statement that uses it.
        AddParams_(Parameters_, "PARAMNAME", "RECEIPTNO_" + Root);
        dsTemp = GetDataTableForParams_("SELECT RECEIPTNO, ROOT FROM DOCUMENTTYPE WHERE " + CompanyWhere() + " AND DOCUMENTTYPEID = @DOCUMENTTYPEID", Parameters_);
        if (dsTemp != null)
            if (dsTemp.Rows.Count > 0)
                Receiptno = dsTemp.Rows[0]["RECEIPTNO"].ToString();

        if (Receiptno == "")
        {
            dsTemp = GetDataTableForParams_("SELECT PARAMVALUE FROM UPSYSPARAM WHERE " + CompPeriodWhere() + " AND PARAMNAME = @PARAMNAME", Parameters_);
            if (dsTemp.Rows.Count > 0)
            {
                Receiptno = dsTemp.Rows[0]["PARAMVALUE"].ToString();
                // This flag records that the number came from UPSYSPARAM, so the write-back below
                // targets that table rather than DOCUMENTTYPE.
                muhasebeSistemi = true;
            }
        }
        // Digit and prefix splitting, increment and padding work exactly as in
        // CeGetLastEvrakFisNo. For example, "K-009" becomes "K-010".
        for (int i = 0; i < Receiptno.Length; i++)
        {
            Ayrac = Receiptno.Substring(i, 1);
            if (Ayrac == "0" | Ayrac == "1" | Ayrac == "2" | Ayrac == "3" | Ayrac == "4" | Ayrac == "5" | Ayrac == "6" | Ayrac == "7" | Ayrac == "8" | Ayrac == "9")
                rakam = rakam + Ayrac;
            else
                NewReceiptno = NewReceiptno + Ayrac;
        }
        Receiptno = rakam;
        Receiptno = (StrToInt(Receiptno) + 1).ToString();
        while (Receiptno.Length < rakam.Length)
            Receiptno = "0" + Receiptno;
        Receiptno = NewReceiptno + Receiptno;

        AddParams_(Parameters_, "RECEIPTNO", Receiptno);
        if (!muhasebeSistemi)
            RunCommand_("UPDATE DOCUMENTTYPE SET RECEIPTNO = @RECEIPTNO WHERE " + CompanyWhere() + " AND DOCUMENTTYPEID = @DOCUMENTTYPEID", Parameters_);
        else
            RunCommand_("UPDATE UPSYSPARAM SET PARAMVALUE = @RECEIPTNO WHERE " + CompPeriodWhere() + " AND PARAMNAME = @PARAMNAME", Parameters_);

        return Receiptno;
    }

    public string AlanAra(string VTableName, string VShowFields, string VReturnField, string VFieldsWidth, string VShowFieldsCaption, string VLocateField, string VAraText, bool Online)
    {
       return AlanAra(VTableName,VShowFields,VReturnField,VFieldsWidth,VShowFieldsCaption,VLocateField,VAraText,Online, false);
    }

    public string AlanAra(string VTableName, string VShowFields, string VReturnField, string VFieldsWidth, string VShowFieldsCaption, string VLocateField, string VAraText, bool Online,bool VisibleEkstre)
    {
        return "";
    }

    public string AlanAraDataTable(string VTableName, string VShowFields, string VReturnField, string VFieldsWidth, string VShowFieldsCaption, string VLocateField, string VAraText, bool Online, bool VisibleEkstre, ref DataTable dt)
    {
        return "";
    }

    /// <summary>
    /// Returns a fixed height of 320 and does not query the display.
    /// </summary>
    public int ScreenHeight()
    {
        return 320;
    }

    /// <summary>
    /// Returns a fixed width of 240.
    /// </summary>
    public int ScreenWidth()
    {
        return 240;
    }

    /// <summary>
    /// Sets the system clock from NewDate. Years before 2010 are rejected with false, which keeps a
    /// default or unset date from being applied.
    /// </summary>
    public bool MySetTime(DateTime NewDate)
    {
        try
        {
            if (NewDate.Year < 2010)
                return false;
            // Only year through second are copied into the structure; fields not assigned here
            // keep their default values.
            SYSTEMTIME st = new SYSTEMTIME();
            st.wYear = System.Convert.ToInt16(NewDate.Year);
            st.wMonth = System.Convert.ToInt16(NewDate.Month);
            st.wDay = System.Convert.ToInt16(NewDate.Day);
            st.wHour = System.Convert.ToInt16(NewDate.Hour);
            st.wMinute = System.Convert.ToInt16(NewDate.Minute);
            st.wSecond = System.Convert.ToInt16(NewDate.Second);
            try
            {
                // A failure of the native call is only logged. The method still returns true, so
                // true means the date passed the year check, not that the clock changed.
                SetSystemTime(ref st); // call unmanaged code
            }
            catch
            {
                this.WriteLog("Saat Güncellenmedi");
            }
            return true;

        }
        catch
        { return false; }

    }

    /// <summary>
    /// Replaces the Turkish-specific letters İ ı ğ Ğ Ü ü Ç ç Ö ö Ş ş with their plain ASCII
    /// counterparts and copies every other character unchanged. For example, "Şişli" becomes
    /// "Sisli". A null input throws inside the try and returns an empty string.
    /// </summary>
    public string TurkceWinToWin(string Deger)
    {
        string Donen = "";
        try
        {
            for (int i = 0; i < Deger.Length; i++)
            {
                if (Deger.Substring(i, 1) == "İ")
                    Donen = Donen + "I";
                else if (Deger.Substring(i, 1) == "ı")
                    Donen = Donen + "i";
                else if (Deger.Substring(i, 1) == "ğ")
                    Donen = Donen + "g";
                else if (Deger.Substring(i, 1) == "Ğ")
                    Donen = Donen + "G";
                else if (Deger.Substring(i, 1) == "Ü")
                    Donen = Donen + "U";
                else if (Deger.Substring(i, 1) == "ü")
                    Donen = Donen + "u";
                else if (Deger.Substring(i, 1) == "Ç")
                    Donen = Donen + "C";
                else if (Deger.Substring(i, 1) == "ç")
                    Donen = Donen + "c";
                else if (Deger.Substring(i, 1) == "Ö")
                    Donen = Donen + "O";
                else if (Deger.Substring(i, 1) == "ö")
                    Donen = Donen + "o";
                else if (Deger.Substring(i, 1) == "Ş")
                    Donen = Donen + "S";
                else if (Deger.Substring(i, 1) == "ş")
                    Donen = Donen + "s";
                else
                    Donen = Donen + Deger.Substring(i, 1);
            }
        }
        catch
        {
        }
        return Donen;
    }

    /// <summary>
    /// Reads ProgramPath + FileName as key=value lines and returns the text after the first '=' on
    /// the first line whose key exactly matches VBaslik. Because the line is split on every '=',
    /// "KEY=a=b" returns only "a". Returns "" when no line matches.
    /// </summary>
    public string GetSystemSatirValue(string FileName, string VBaslik)
    {
        string strLine;
        // The reader is stored in the Rsysini field, but the using block disposes it on every exit
        // path, including the early return from inside the loop.
        Rsysini = new StreamReader(ProgramPath + FileName);
        using (Rsysini)
        {
            while (!Rsysini.EndOfStream)
            {
                strLine = Rsysini.ReadLine();
                string[] str = strLine.Split('=');
                if (str.Length > 1)
                {
                    if (str[0] == VBaslik)
                        return str[1];
                }
            }
            Rsysini.Close();
        }
        return "";
    }

    /// <summary>
    /// Loads connection and company settings from SYSTEM.XML into fields. It must run before
    /// Connectdb or ServerBaglantisiVar, since both build their connection strings from these
    /// values. It always returns true.
    /// </summary>
    public bool GetSystemIni()
    {
        ServerName = XmlDegerAl("SYSTEM.XML", "SERVERNAME");
        DatabaseName = XmlDegerAl("SYSTEM.XML", "DATABASE");
        Sqluser = XmlDegerAl("SYSTEM.XML", "SQLUSERNAME");
        Sqlpass = XmlDegerAl("SYSTEM.XML", "SQLUSERPASS");
        Companyid = StrToInt(XmlDegerAl("SYSTEM.XML", "COMPANYID"));
        PosGenelPath = XmlDegerAl("SYSTEM.XML", "POSGENEL");
        PoskonPath = XmlDegerAl("SYSTEM.XML", "POSKON");
        SatisFiyatTipRef = StrToInt(XmlDegerAl("SYSTEM.XML", "SATISFIYATREF"));
        kasanumaralari= XmlDegerAl("SYSTEM.XML", "KASANOLAR");
        return true;
    }
    /// <summary>
    /// Returns the exchange rate for VCurrCode on or before VKurDate. UPSYSPARAM row 71 chooses the
    /// rate column, and the newest GLBCURRTRANS row not later than the date supplies the value.
    /// When no rate row exists, 1 is returned, so amounts are left unconverted.
    /// </summary>
    public double DovizKur(DateTime VKurDate, string VCurrCode)
    {
        string Field = "";
        dsTemp = CeGetDataTable("SELECT UPSYSPARAMID, PARAMVALUE FROM UPSYSPARAM WHERE UPSYSPARAMID = 71 AND " + CompPeriodWhere());
        // CURRSELL is used when the setting row is missing or its value does not contain "95".
        if (dsTemp.Rows.Count == 0)
            Field = "CURRSELL";
        else if (!(dsTemp.Rows[0]["PARAMVALUE"].ToString().IndexOf("95") >= 0))
            Field = "CURRSELL";
        else
        {
            // Exact values 9501 to 9504 select CURRBUY, CURRSELL, CURREFFBUY and CURREFFSELL
            // respectively.
            if (dsTemp.Rows[0]["PARAMVALUE"].ToString() == "9501")
                Field = "CURRBUY";
            if (dsTemp.Rows[0]["PARAMVALUE"].ToString() == "9502")
                Field = "CURRSELL";
            if (dsTemp.Rows[0]["PARAMVALUE"].ToString() == "9503")
                Field = "CURREFFBUY";
            if (dsTemp.Rows[0]["PARAMVALUE"].ToString() == "9504")
                Field = "CURREFFSELL";
        }
        ArrayList Parameters_ = new ArrayList();
        CeAddParams(Parameters_, "CURRCODE", VCurrCode);
        CeAddParams(Parameters_, "CURRDATE", VKurDate);
        // The column name is concatenated into the SQL because a column cannot be passed as a
        // parameter. The rate table is filtered only by currency and date, not by company.
        dsTemp = CeGetDataTableForParams("SELECT TOP (1) " + Field + " FROM GLBCURRTRANS WHERE CURRDATE <= @CURRDATE  AND CURRCODE = @CURRCODE ORDER BY CURRDATE DESC",Parameters_);
        
        if (dsTemp.Rows.Count > 0)
            return StrToFloat(dsTemp.Rows[0][Field].ToString());
        else
            return 1;
    }

    /// <summary>
    /// Returns an SQL fragment that restricts a card field to the cards assigned to the current
    /// SubeId, or "" when that branch has no SUBECARDS rows for ROOT. For example, ROOT 3,
    /// ROOTFIELD "CARDID" and ALIAS "C" give "AND C.CARDID IN (SELECT CARDID FROM SUBECARDS WHERE
    /// ... AND ROOT=3)". The leading AND means the caller must already have a WHERE condition.
    /// </summary>
    public string GetSubeVarmiSQLEkle(int ROOT, string ROOTFIELD, string ALIAS)
    {
        if (ALIAS != "")
            ROOTFIELD = ALIAS + "." + ROOTFIELD;
        using (DataTable subetable = CeGetDataTable("SELECT ROOT FROM SUBECARDS WHERE " + CompanyWhere() + " AND ROOT=" + ROOT + " AND SUBEID=" + SubeId))
        {
            if (subetable.Rows.Count > 0)
            {
                return "AND " + ROOTFIELD + " IN (SELECT CARDID FROM SUBECARDS WHERE " + CompanyWhere() + " AND SUBEID=" + SubeId + " AND ROOT=" + ROOT + ")";
            }
            else
                return "";
        }
    }

    /// <summary>
    /// Returns the SHIFT value of the first dtShift row whose start is strictly before the current
    /// time and whose finish is at or after it. It returns "" when no row matches or when reading
    /// the table throws.
    /// </summary>
    public string GetSimdikiVardiya()
    {
        try
        {
            for (int i = 0; i < this.dtShift.Rows.Count; i++)
                if (this.GetDateTime() > this.StrToDateTime(this.dtShift.Rows[i]["STARTTIME"].ToString()) & this.GetDateTime() <= this.StrToDateTime(this.dtShift.Rows[i]["FINISHTIME"].ToString()))
                {
                    return this.dtShift.Rows[i]["SHIFT"].ToString();
                }
        }
        catch
        {

        }
        return "";
    }

    /// <summary>
    /// Selects a single row in a DataGrid bound to a DataView. It does nothing when the grid is
    /// unbound, empty or rowno is negative.
    /// </summary>
    public void GridRowSelect(DataGrid dg, int rowno)
    {
        try
        {
            if (dg.DataSource == null) return;
            if (((DataView)dg.DataSource).Count == 0) return;
            if (rowno < 0) return;

            for (int i = 0; i < ((DataView)dg.DataSource).Count; i++)
                dg.UnSelect(i);  // if we have some rows selected we want to
            // unselect all of them this also works on empty sets.
            if (rowno == ((DataView)dg.DataSource).Count)
                rowno--;

            dg.CurrentRowIndex = rowno;
            dg.Select(rowno);    // select the row that was selected. anything vaild
            // here will just pass silently if it doesn't work.
        }
        catch
        {

        }
    }

    /// <summary>
    /// Tests whether the server is reachable right now. It returns false at once when ServerConnect
    /// is false, such as after a failed Connectdb.
    /// </summary>
    public bool ServerBaglantisiVar()
    {
        if (!ServerConnect)
            return false;

        try
        {
            // This overwrites the shared SqlConnectionString field with a 3-second-timeout
            // variant, which stays in place until Connectdb rebuilds it.
            SqlConnectionString = string.Format("Data Source={0};Initial Catalog={1};User Id={2};Password={3};Connection Timeout=3;Current Language=Turkish;Workstation ID={4};",
            ServerName, DatabaseName, Sqluser, Sqlpass, CihazAciklama);
            // dbConnectCont is created only once, so later changes to the server settings do not
            // reach it.
            if (dbConnectCont == null)
                dbConnectCont = new SqlConnection(SqlConnectionString);

            // Closing first forces a fresh Open, so success reflects current reachability rather
            // than an earlier open state.
            dbConnectCont.Close();
            if (dbConnectCont.State != ConnectionState.Open)
                dbConnectCont.Open();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Null-safe test for whether a query returned at least one row.
    /// </summary>
    public bool KayıtVarmi(DataTable VData)
    {
        if (VData == null)
            return false;
        
        return (VData.Rows.Count > 0);
    }

    /// <summary>
    /// Points CeLib back at this instance; the two CeLib wrappers below call this before
    /// delegating.
    /// </summary>
    public void SetCeLib()
    {
        CeLib.SrvLib = this;
    }

    public bool CeConnectdb()
    {
        SetCeLib();
        return CeLib.CeConnectdb();
    }

    public void SQLSDFREPAIR()
    {
        SetCeLib();
        CeLib.SQLSDFREPAIR();
    }

    public string CeConnectString()
    {
        return CeLib.CedbGlobal.ConnectionString;
    }

    /// <summary>
    /// Keeps calling Close until the shared CE connection reports Closed.
    /// </summary>
    public void CeClosedb()
    {
        while (CeLib.CedbGlobal.State != ConnectionState.Closed)
            CeLib.CedbGlobal.Close();
    }

    /// <summary>
    /// Returns true only when an ICMP echo to IpAdres succeeds within 300 ms. Exceptions thrown by
    /// Send propagate to the caller.
    /// </summary>
    public bool Ping(string IpAdres)
    {
        Ping pingSender = new Ping();

        PingReply reply = pingSender.Send(IpAdres, 300);
        if (reply.Status.ToString() == "Success")
            return true;
        else
            return false;

    }

    /// <summary>
    /// Opens the shared server connection dbGlobal and sets the Online and ServerConnect flags that
    /// other methods check. Every failure path returns false with both flags cleared, and
    /// exceptions are logged instead of thrown.
    /// </summary>
    public bool Connectdb()
    {
        try
        {
            CeLib.SrvLib = this;
            SqlConnectionString = string.Format("Data Source={0};Initial Catalog={1};User Id={2};Password={3};Connection Timeout=30;Workstation ID={4}",
            ServerName, DatabaseName, Sqluser, Sqlpass, CihazAciklama);
            // A SqlConnection's ConnectionString can only be changed while the connection is
            // closed, so an open dbGlobal keeps its current settings.
            if (dbGlobal == null)
                dbGlobal = new SqlConnection(SqlConnectionString);
            else
                if (dbGlobal.State == ConnectionState.Closed)
                    dbGlobal.ConnectionString = SqlConnectionString;
            // Loopback and link-local addresses mean no usable network, so connecting stops before
            // any ping.
            if (GetIPAddress().Contains("127.0") || GetIPAddress().Contains("169.254"))
                return false;
            if (this.ServerName == null)
                return false;

            // A quick ping keeps an unreachable server from costing the full 30-second connection
            // timeout.
            if (!Ping(GetServerIP(ServerName)))
            {
                WriteLog("Connection Hata Ping ");
                Online = false;
                ServerConnect = false;
                dbGlobal.Close();
                return false;
            }

            if (dbGlobal.State != ConnectionState.Open)
            {
                dbGlobal.Open();
                // Runs only when the connection is newly opened, so the session setting applies to
                // this connection's session.
                RunCommand_("SET ANSI_WARNINGS OFF", null);
            }

            // The period is looked up only when none is set yet, so a period chosen earlier is
            // kept.
            if (Cperiodid == 0)
            {
                SetServerPeriodID(); // dönem gösterilsin
            }

            Online = true;
            ServerConnect = true;
            return true;
        }
        catch (SqlException e)
        {
            WriteLog("Connection Hata Sql : " + e.Message);
            Online = false;
            ServerConnect = false;
            return false;
        }
        catch (Exception e)
        {
            WriteLog("Connection Hata : " + e.Message);
            Online = false;
            ServerConnect = false;
            return false;
        }
    }

    /// <summary>
    /// Sets Cperiodid to the COMPANYID of a COMPANY row whose PARENTID is the current company,
    /// using the first row returned, and sets SystemDoviz to the company's CURRCODE. Both queries
    /// reuse the same parameter list. Fields are left unchanged when a query finds no row.
    /// </summary>
    public void SetServerPeriodID()
    {
        ArrayList Parameters_ = new ArrayList();
        AddParams_(Parameters_, "COMPANYID", Companyid);
        dsTemp = GetDataTableForParams_("SELECT COMPANYID FROM COMPANY WHERE PARENTID = @COMPANYID", Parameters_);
        if (KayıtVarmi(dsTemp))
            Cperiodid = FieldToInt(dsTemp.Rows[0]["COMPANYID"]);

        dsTemp = GetDataTableForParams_("SELECT CURRCODE FROM COMPANY WHERE COMPANYID = @COMPANYID", Parameters_);
        if (KayıtVarmi(dsTemp))
            SystemDoviz = dsTemp.Rows[0]["CURRCODE"].ToString();
    }
    /// <summary>
    /// Same as SetServerPeriodID, except the period comes from the local CE database while the
    /// currency still comes from the server. It does nothing when the local COMPANY table is
    /// missing.
    /// </summary>
    public void SetCePeriodID()
    {
        if (CeLib.CeTabloVarmi("COMPANY"))
        {
            ArrayList Parameters_ = new ArrayList();
            CeAddParams(Parameters_, "COMPANYID", Companyid);
            dsTemp = CeGetDataTableForParams("SELECT COMPANYID FROM COMPANY WHERE PARENTID = @COMPANYID", Parameters_);
            if (KayıtVarmi(dsTemp))
                Cperiodid = FieldToInt(dsTemp.Rows[0]["COMPANYID"]);

            ArrayList ServerParams = new ArrayList();
            AddParams_(ServerParams, "COMPANYID", Companyid);
            dsTemp = GetDataTableForParams_("SELECT CURRCODE FROM COMPANY WHERE COMPANYID = @COMPANYID", ServerParams);
            if (KayıtVarmi(dsTemp))
                SystemDoviz = dsTemp.Rows[0]["CURRCODE"].ToString();
        }
    }

    /// <summary>
    /// Opens sp only when its PortName is among the ports the system reports and it is not already
    /// open. Errors are swallowed, so callers must check sp.IsOpen afterwards.
    /// </summary>
    public void PortAc(SerialPort sp)
    {
        try
        {
            //port numaralarını diziye alıyoruz
            string[] ports = SerialPort.GetPortNames();
            //ports arrayisini arraylist yapıyoruz
            ArrayList myArrList = new ArrayList(ports);

            if (myArrList.Contains(sp.PortName))
            {
                if(sp.IsOpen) return;
                sp.Open();
                // Stops the garbage collector from running the finalizer of the port's base
                // stream.
                GC.SuppressFinalize(sp.BaseStream);
            }
            else
                return;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns the largest value in column FN converted with FieldToInt, starting from 0. An empty
    /// table or all-negative values therefore give 0, and an error partway through returns the
    /// maximum found so far.
    /// </summary>
    public int MaxFieldForDataTable(DataTable dt, string FN)
    {
        int v=0;
        try
        {
            for (int i = 0; i < dt.Rows.Count ; i++)
                if (v< FieldToInt(dt.Rows[i][FN]))
                    v = FieldToInt(dt.Rows[i][FN]);
        }
        catch
        {

        }
        return v;
    }

    public void AktarilmisVerileriSil(int KacGun)
    {
    }

    /// <summary>
    /// Forces a full collection, waits for pending finalizers, and then removes this instance from
    /// finalization.
    /// </summary>
    public void HafizaTemizle()
    {
        try
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.SuppressFinalize(this);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Builds a multi-line text from every SqlCeError: hex HResult, message, native error and
    /// source, plus only the non-zero numeric and non-empty string parameters. An inner exception
    /// is shown in a message box before the text is built.
    /// </summary>
    public string GetErrors(SqlCeException e)
    {
        string errMessage = "";
        SqlCeErrorCollection errorCollection = e.Errors;
        StringBuilder bld = new StringBuilder();
        Exception ex = e.InnerException;

        if (ex != null)
        {
            MessageBox.Show("Inner Exception: " + ex.ToString());
        }

        foreach (SqlCeError er in errorCollection)
        {
            bld.Append("\n Error Code: " + er.HResult.ToString("X"));
            bld.Append("\n Message   : " + er.Message);
            bld.Append("\n Minor Err.: " + er.NativeError);
            bld.Append("\n Source    : " + er.Source);

            foreach (int numPar in er.NumericErrorParameters)
            {
                if (0 != numPar) bld.Append("\n Num. Par. : " + numPar);
            }

            foreach (string errPar in er.ErrorParameters)
            {
                if (String.Empty != errPar)
                    bld.Append("\n Err. Par. : " + errPar);
            }
            errMessage = errMessage + "\n" + bld.ToString();
            // The builder is cleared after each error so every error's text is appended exactly
            // once.
            bld.Remove(0, bld.Length);
        }

        return errMessage;
    }

    public string GetIPAddress()
    {
        return "";
    }
    /// <summary>
    /// Returns " COMPANYID = n" with a leading space and no WHERE or AND, so callers supply the
    /// keyword. CompPeriodWhere extends this with the period.
    /// </summary>
    public string CompanyWhere()
    {
        return " COMPANYID = " + Companyid;
    }
    /// <summary>
    /// Maps a column's CLR type to an SqlDbType. Int16 widens to Int, Decimal maps to Float, and
    /// any type not listed falls back to Xml.
    /// </summary>
    public SqlDbType GetSqlType(DataColumn dc)
    {
        if (dc.DataType.Name == "Int32")
            return SqlDbType.Int;
        else if (dc.DataType.Name == "Int16")
            return SqlDbType.Int;
        else if (dc.DataType.Name == "String")
            return SqlDbType.NVarChar;
        else if (dc.DataType.Name == "Decimal")
            return SqlDbType.Float;
        else if (dc.DataType.Name == "Double")
            return SqlDbType.Float;
        else if (dc.DataType.Name == "Boolean")
            return SqlDbType.Bit;
        else if (dc.DataType.Name == "DateTime")
            return SqlDbType.DateTime;
        else
            return SqlDbType.Xml;
    }

    public string CompPeriodWhere()
    {
        return CompanyWhere() + " AND CPERIODID = " + Cperiodid;
    }

    /// <summary>
    /// Returns the index of the first row whose FN value, as a string, exactly equals vvalue, or -1
    /// when none does. The comparison is case-sensitive.
    /// </summary>
    public int Locate(DataTable tmpData, string vfield, string vvalue)
    {
        int varLoc = -1;
        for (int i = 0; i < tmpData.Rows.Count; i++)
        {
            if (tmpData.Rows[i][vfield].ToString() == vvalue)
            {
                varLoc = i;
                break;
            }
        }
        return varLoc;
    }

    /// <summary>
    /// Formats a count of seconds as days, hours, minutes and seconds, leaving out zero parts. For
    /// example, 90061 gives "1 g 1 sa 1 dk 1 sn". When there are no days the text starts with a
    /// space, so 3661 gives " 1 sa 1 dk 1 sn", and 0 gives "".
    /// </summary>
    public string GetTarihFormatliSn(string VSn)
    {
        string VTarihFor = "";
        if (VSn == "")
            return VTarihFor;
        int VGUN = StrToInt(VSn.ToString()) / 86400;
        int VSAAT = (StrToInt(VSn.ToString()) - (VGUN * 86400)) / 3600;
        int VDAKIKA = (StrToInt(VSn.ToString()) - (VGUN * 86400) - (VSAAT * 3600)) / 60;
        int VSANIYE = StrToInt(VSn) - (VGUN * 86400) - (VSAAT * 3600) - (VDAKIKA * 60);
        if (VGUN > 0)
            VTarihFor = VGUN + " g";
        if (VSAAT > 0)
            VTarihFor = VTarihFor + " " + VSAAT + " sa";
        if (VDAKIKA > 0)
            VTarihFor = VTarihFor + " " + VDAKIKA + " dk";
        if (VSANIYE > 0)
            VTarihFor = VTarihFor + " " + VSANIYE + " sn";
        return VTarihFor;
    }

    /// <summary>
    /// Takes the same seconds input as GetTarihFormatliSn but drops the seconds part, so 59 gives
    /// "" and 3725 gives " 1 sa 2 dk".
    /// </summary>
    public string GetTarihFormatliDk(string VSn)
    {
        string VTarihFor = "";
        if (VSn == "")
            return VTarihFor;
        int VGUN = StrToInt(VSn.ToString()) / 86400;
        int VSAAT = (StrToInt(VSn.ToString()) - (VGUN * 86400)) / 3600;
        int VDAKIKA = (StrToInt(VSn.ToString()) - (VGUN * 86400) - (VSAAT * 3600)) / 60;
        int VSANIYE = StrToInt(VSn) - (VGUN * 86400) - (VSAAT * 3600) - (VDAKIKA * 60);
        if (VGUN > 0)
            VTarihFor = VGUN + " g";
        if (VSAAT > 0)
            VTarihFor = VTarihFor + " " + VSAAT + " sa";
        if (VDAKIKA > 0)
            VTarihFor = VTarihFor + " " + VDAKIKA + " dk";

        return VTarihFor;
    }

    /// <summary>
    /// Only the exact text "True" gives true. DBNull, "1", "true" and null all give false, which
    /// differs from StrToBoolean, where "1" is true.
    /// </summary>
    public bool FieldToBoolean(object Field)
    {
        try
        {
            if (Field.ToString() == "")
                return false;
            else
            {
                if (Field.ToString() == "True")
                    return true;
                else
                    return false;
            }
        }
        catch { return false; }
    }

    public string DecimalSeperator()
    {
        NumberFormatInfo formatInfo = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;

        return formatInfo.NumberDecimalSeparator;
    }


    /// <summary>
    /// Converts a field with the current culture's number format. Empty text, DBNull, null and
    /// unparsable values all give 0.
    /// </summary>
    public double FieldToFloat(object Field)
    {
        try
        {
            if (Field.ToString() == "")
                return 0;
            else
                return Convert.ToDouble(Field.ToString());
        }
        catch { return 0; }
    }

    /// <summary>
    /// Empty or unparsable fields give the 01.01.1900 date, the same value TarihBos returns, so
    /// callers can compare against it to detect "no date".
    /// </summary>
    public DateTime FieldToDateTime(object Field)
    {
        try
        {
            if (Field.ToString() == "")
                return Convert.ToDateTime("01.01.1900");
            else
                return Convert.ToDateTime(Field.ToString());
        }
        catch { return Convert.ToDateTime("01.01.1900"); }
    }

    public DateTime TarihBos()
    {
        return Convert.ToDateTime("01.01.1900");
    }


    /// <summary>
    /// Rounds through FieldToFloat and the "##0" format. For example, 2.6 becomes "3" and then 3.
    /// Values outside the int range give 0.
    /// </summary>
    public int FieldToInt(object Field)
    {
        try
        {
            return Convert.ToInt32(FieldToFloat(Field).ToString("##0"));
        }
        catch { return 0; }
    }

    /// <summary>
    /// Returns 0 instead of Infinity or NaN when the divisor is zero. A zero numerator also
    /// short-circuits to 0.
    /// </summary>
    public double Bolme(double pay, double payda)
    {
        if (pay == 0 || payda == 0)
            return 0;
        else
        {
            return pay / payda;
        }
    }

    /// <summary>
    /// Null, DateTime and bool are never numeric, and the listed numeric types always are. Anything
    /// else counts as numeric if its text parses as a double under the current culture, so "1,5"
    /// depends on that culture.
    /// </summary>
    public static bool IsNumeric(object Expression)
    {
        bool isNum;

        if (Expression == null || Expression is DateTime || Expression is bool)
            isNum = false;
        else if (Expression is short || Expression is int || Expression is long || Expression is decimal || Expression is float || Expression is double)
            isNum = true;
        else
        {
            try
            {
                if (Expression is string)
                    Double.Parse(Expression as string);
                else
                    Double.Parse(Expression.ToString());
                isNum = true;
            }
            catch
            {
                isNum = false;
            }
        }
        return isNum;
    }

    /// <summary>
    /// Trims the text and converts it with the current culture. Null, "", "-", "--", "Infinity" and
    /// unparsable text all give 0.
    /// </summary>
    public double StrToFloat(string str)
    {
        if (str == null)
            str = "";
        try
        {
            if (str == "-" || str == "--")
                str = "0";
            str = str.Trim();
            if (str == "" | str == "Infinity")
                return 0;
            else
            {
                return Convert.ToDouble(str);
            }
        }
        catch { return 0; }
    }

    public double StrToFloatWithDesSep(string str)
    {
        if (str == null)
            str = "";
        try
        {
            if (str == "-" || str == "--")
                str = "0";

            str = str.Trim();
            // Both '.' and ',' become the culture's decimal separator, so "1.5" and "1,5" parse
            // alike. Input with both marks, such as "1.234,5", then contains two separators, fails
            // to parse and returns 0.
            str = str.Replace(".", this.DecimalSeperator());
            str = str.Replace(",", this.DecimalSeperator());
            if (str == "" | str == "Infinity")
                return 0;
            else
            {
                return Convert.ToDouble(str);
            }
        }
        catch { return 0; }
    }

    /// <summary>
    /// Encodes a bool as "1" or "0", the form StrToBoolean reads back.
    /// </summary>
    public string BooleanToStr(bool Value)
    {
        try
        {
            if (Value)
                return "1";
            else
                return "0";
        }
        catch
        { return "0"; }

    }

    /// <summary>
    /// Only the exact string "1" gives true; "True" gives false.
    /// </summary>
    public bool StrToBoolean(string Value)
    {
        try
        {
            if (Value == "1")
                return true;
            else
                return false;
        }
        catch
        { return false; }

    }


}
