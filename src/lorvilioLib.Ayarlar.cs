/*
 * Adds helpers to the shared lorvilioLib class: a key/value settings store kept in XML files under
 * ProgramPath, plus currency, permission, barcode, rounding, autocomplete and wait-message helpers
 * built on it and on the class's data access. Saved grid column widths and receipt counters are
 * stored through XmlDegerYaz and read back through XmlDegerAl, so both sides must use the same
 * file names and key formats. Lookups read the local CE database through CeGetDataTable, or the
 * server through GetDataTable_ when Online is set. The wait-message methods share the FRMSplash
 * instance and recreate it once it has been disposed.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.Security.Cryptography;
using System.Drawing.Printing;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Xml.XPath;
using MelviVan;

using System.Drawing.Imaging;
using System.Net.NetworkInformation;

using System.Drawing.Drawing2D;

public partial class lorvilioLib
{
    

    public TextBox ActiveControl;
    Ping op;
    PingReply pr;

    StreamReader file;
    public StreamWriter WriteIniFile;
    private Font printFont;
    public DataView myDataView;
    public string GostergeTipi;
    public string BarcodeActChar;

    /// <summary>
    /// Windows API call that sets the system clock from a SYSTEMTIME structure; SetLastError lets a
    /// caller read the Win32 error after a false return.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "SetSystemTime", SetLastError = true)]
    public static extern bool SetSystemTime([In] ref SYSTEMTIME st);

    /// <summary>
    /// The power-status imports bind to coredll, the Windows CE system library, so they resolve
    /// only on a CE device.
    /// </summary>
    [DllImport("coredll", EntryPoint = "GetSystemPowerStatusEx")]
    private static extern uint GetSystemPowerStatusEx(SYSTEM_POWER_STATUS_EX lpSystemPowerStatus, bool fUpdate);

    [DllImport("coredll", EntryPoint = "GetSystemPowerStatusEx2")]
    private static extern uint GetSystemPowerStatusEx2(SYSTEM_POWER_STATUS_EX2 lpSystemPowerStatus, uint dwLen, bool fUpdate);


    public string TerminalPass;
    public string CihazAciklama;


    public string SqlConnectionString;
    public string ServerName;
    public string AlertServerName;
    public string Deviceid;
    public string DatabaseName;
    public string Sqluser;
    public string Sqlpass;

    public string PoskonPath;
    public string kasanumaralari;
    public string PosGenelPath;
    public int etiketRef;

    public string LogoSQLServerName;
    public string LogoSQLDatabase;
    public string LogoSQLUser;
    public string LogoSQLpass;
    public string LogoSQLSirket;
    public string LogoSQLDonem;

    public string BagliEvrak;
    public string OflinePath;

    public string LokasyonCihalari;


    public DataTable dtPStopCause;
    public DataTable dtShift;
    public DataTable dsTemp;
    public DataTable dsInvPayBankail;
    public DataTable dsInvPayBank;



    /// <summary>
    /// Inputs for CTL_CODE when building device I/O control codes.
    /// </summary>
    public const uint FILE_DEVICE_HAL = 0x00000101;
    public const uint METHOD_BUFFERED = 0;
    public const uint FILE_ANY_ACCESS = 0;

    

    #region BE Transaction Table Path

    

    public string BETransTable;

    #endregion

    /// <summary>
    /// Packs the fields into one control code: device type in bits 16 and up, access in bits 14-15,
    /// function in bits 2-13 and method in bits 0-1. For example, FILE_DEVICE_HAL (0x101) with
    /// function 21, METHOD_BUFFERED and FILE_ANY_ACCESS gives 0x01010000 | 0x54 = 0x01010054.
    /// </summary>
    public uint CTL_CODE(uint DeviceType, uint Function, uint Method, uint Access)
    {
        return ((DeviceType) << 16) | ((Access) << 14) | ((Function) << 2) | (Method);
    }



    /// <summary>
    /// Stores each column width under the key "gridName_MappingName" in GRIDCOLUMNS.XML. Each
    /// column rereads and rewrites the whole file through XmlDegerYaz.
    /// </summary>
    public void WriteGridColumnView(DataGrid dg)
    {
        for (int g1 = 0; g1 < dg.TableStyles.Count; g1++)
        {
            for (int h1 = 0; h1 < dg.TableStyles[g1].GridColumnStyles.Count; h1++)
            {
                XmlDegerYaz("GRIDCOLUMNS.XML", dg.Name + "_" + dg.TableStyles[g1].GridColumnStyles[h1].MappingName, dg.TableStyles[g1].GridColumnStyles[h1].Width.ToString());
            }
        }
    }



    /// <summary>
    /// Chooses the quantity divisor for a weighed barcode. If MiktarBolen holds one value, that
    /// value is used for every prefix. Otherwise the divisor sits at the same position that
    /// MiktarBasla has in the MikBarBas list. For example, MikBarBas "27,28", MiktarBolen
    /// "1000,100" and prefix "28" give 100.
    /// </summary>
    public double GetBarkodBoleni(string MiktarBasla, string MiktarBolen)
    {
        ArrayList arMikBarBas = new ArrayList();
        ArrayList arMikBarBol = new ArrayList();

        arMikBarBas.AddRange(MikBarBas.Split(','));
        arMikBarBol.AddRange(MiktarBolen.Split(','));

        if (arMikBarBol.Count == 0) return StrToFloat("1000");
        else if (arMikBarBol.Count == 1) return StrToFloat(arMikBarBol[0].ToString());
        else return StrToFloat(arMikBarBol[arMikBarBas.IndexOf(MiktarBasla)].ToString());
    }

    /// <summary>
    /// Restores widths saved by WriteGridColumnView, using the same key format. A stored value that
    /// StrToInt turns into 0, including a missing key, leaves that column unchanged.
    /// </summary>
    public void SetGridColumnView(DataGrid dg)
    {
        if (!File.Exists(ProgramPath + "\"GRIDCOLUMNS.XML"))
        {
            for (int g1 = 0; g1 < dg.TableStyles.Count; g1++)
            {
                for (int h1 = 0; h1 < dg.TableStyles[g1].GridColumnStyles.Count; h1++)
                {
                    if (StrToInt(XmlDegerAl("GRIDCOLUMNS.XML", dg.Name + "_" + dg.TableStyles[g1].GridColumnStyles[h1].MappingName)) != 0)
                        dg.TableStyles[g1].GridColumnStyles[dg.TableStyles[g1].GridColumnStyles[h1].MappingName].Width = StrToInt(XmlDegerAl("GRIDCOLUMNS.XML", dg.Name + "_" + dg.TableStyles[g1].GridColumnStyles[h1].MappingName));
                }
            }
        }
    }


    public void GetGunlukDoviz()
    {
        CeLib.GetGunlukDoviz();
    }



    /// <summary>
    /// Returns the selling rate of a currency from the last day of GLBCURRTRANS. The system
    /// currency always gives 1. If no rate is found, the user may download rates through
    /// GetGunlukDoviz; when a row then exists, the method calls itself again to read it. A declined
    /// prompt, missing rates or any exception all return 1.
    /// </summary>
    public double GetCurrExc(string VCurrCode)
    {
        if (this.SystemDoviz == VCurrCode)
            return 1;

        try
        {
            // Single quotes are doubled so a currency code containing a quote cannot end the SQL
            // literal.
            using (DataTable dcurr = CeGetDataTable("SELECT * FROM GLBCURRTRANS WHERE CURRCODE = '" + (VCurrCode ?? "").Replace("'", "''") + @"' AND CURRDATE BETWEEN GETDATE() - 1 AND GETDATE()"))
            {
                if (KayıtVarmi(dcurr))
                    return StrToFloat(dcurr.Rows[0]["CURRSELL"].ToString());
                else
                {
                    if (MsgSor("Bugünün Kurları YOK.\nAna Makineden Kurlar Alınsın mı?"))
                    {
                        GetGunlukDoviz();
                        using (DataTable dcurr1 = CeGetDataTable("SELECT * FROM GLBCURRTRANS WHERE CURRCODE = '" + (VCurrCode ?? "").Replace("'", "''") + @"' AND CURRDATE BETWEEN GETDATE() - 1 AND GETDATE()"))
                        {
                            if (!KayıtVarmi(dcurr1))
                                MsgUyar("Döviz Kurları Ana Makinede Güncellenmemiş");
                            else
                                return GetCurrExc(VCurrCode);
                        }
                    }
                }

            }

        }
        catch
        {
        }
        return 1;
    }




    /// <summary>
    /// Turns a SQL server name into an address. Only the part before the first comma and then
    /// before the first backslash is used, so "SRV01\INST,1433" becomes "SRV01". A name with a dot
    /// after its first character is returned as is. Otherwise DNS is queried and the last dotted
    /// address found wins. Any failure returns "".
    /// </summary>
    public string GetServerIP(string hostname)
    {
        try
        {
            string ServerIP = hostname;
            string[] sIP = ServerIP.Split(',');

            sIP = sIP[0].Split('\\');
            if (sIP[0].IndexOf('.') > 0)
                ServerIP = sIP[0];
            else
            {
                IPAddress[] ServerIPs = Dns.GetHostByName(sIP[0]).AddressList;
                foreach (IPAddress sIP1 in ServerIPs)
                    if (sIP1.ToString().IndexOf('.') > 0)
                        ServerIP = sIP1.ToString();
            }

            return ServerIP;
        }
        catch
        {
            return "";
        }

    }

    /// <summary>
    /// Returns the counter stored for TransType in FisNo.XML, passed through KarakterTamamla with
    /// "0" and 6. When Identity is true, the stored value is advanced by one, so the next call
    /// returns the following number; the current call still returns the value it read.
    /// </summary>
    public string GetFisNoXml(string TransType, bool Identity)
    {

        int lastrf = StrToInt(XmlDegerAl("FisNo.XML", TransType));

        if (Identity) XmlDegerYaz("FisNo.XML", TransType, (lastrf + 1).ToString());
        string ReceiptNo = KarakterTamamla(lastrf.ToString(), "0", 6, false);

        // Every type except "101" gets a "T." prefix and the device id, so numbers from different
        // devices stay apart.
        if (TransType != "101")
        {
            
            ReceiptNo = "T." + this.Deviceid + ReceiptNo;
        }
        return ReceiptNo;
    }


    /// <summary>
    /// Replaces the target table's rows with copies of the source rows, mapped field by field
    /// through KarsilikliAlanYaz. AcceptChanges marks the copies as Unchanged, so they do not
    /// appear as new rows to later change tracking.
    /// </summary>
    public void LoadTemp(DataTable dtKaynak, DataTable dtHedef)
    {
        dtHedef.Rows.Clear();
        DataRow rKaynak, rHedef;

        for (int i = 0; i < dtKaynak.Rows.Count; i++)
        {
            rKaynak = dtKaynak.Rows[i];
            rHedef = dtHedef.NewRow();
            KarsilikliAlanYaz(rKaynak, rHedef);
            dtHedef.Rows.Add(rHedef);
        }

        dtHedef.AcceptChanges();
    }


    /// <summary>
    /// Returns the barcode check digit for the digits before the last one, or -1 for a length other
    /// than 7, 8, 12 or 13 or for a non-digit. Seven- and eight-digit codes weight even indexes 0-6
    /// by 3; twelve- and thirteen-digit codes weight odd indexes 0-11 by 3. For example,
    /// "4006381333931": the odd-index digits sum to 23 and give 69, the even-index digits sum to
    /// 20, the total is 89 and the result is 10-9 = 1.
    /// </summary>
    public int CheckSum(string data)
    {
        if ((data.Length != 7) && (data.Length != 8) && (data.Length != 12) && (data.Length != 13)) return -1;

        for (int i = 0; i < data.Length; i++)
        {
            if ((data[i] < '0') || (data[i] > '9')) return -1;
        }
        int sum = 0;
        int start = 6; // 0=> barkodun sonundaki checksumdan bir önceki karakter.
        if ((data.Length == 12) || (data.Length == 13)) start = 11;
        if (start == 6)
        {
            for (int i = start; i >= 0; i--)
            {
                int number = data[i] - '0';
                if ((i & 1) == 1) sum = sum + number;
                else sum = sum + number * 3;
            }
        }
        if (start == 11)
        {
            for (int i = start; i >= 0; i--)
            {
                int number = data[i] - '0';
                if ((i & 1) == 1) sum = sum + number * 3;
                else sum = sum + number;
            }
        }
        int modulo = sum % 10; //checksum
        if (modulo == 0) return 0;
        return 10 - modulo;

    }

    /// <summary>
    /// Loads the CompleteField column of a local-database query into the textbox's suggestion list.
    /// The variant below is the same but queries through GetDataTable_.
    /// </summary>
    public void AutoCompleteText(TextBox edttext, string sql, string CompleteField)
    {

        AutoCompleteStringCollection DataCollection = new AutoCompleteStringCollection();
        DataTable dt = CeGetDataTable(sql);

        for (int i = 0; i < dt.Rows.Count; i++)
        {
            DataCollection.Add(dt.Rows[i][CompleteField].ToString());
        }

        edttext.AutoCompleteSource = AutoCompleteSource.CustomSource;
        edttext.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
        edttext.AutoCompleteCustomSource = DataCollection;
    }



    public void AutoCompleteText_(TextBox edttext, string sql, string CompleteField)
    {

        AutoCompleteStringCollection DataCollection = new AutoCompleteStringCollection();
        DataTable dt = GetDataTable_(sql);

        for (int i = 0; i < dt.Rows.Count; i++)
        {
            DataCollection.Add(dt.Rows[i][CompleteField].ToString());
        }

        edttext.AutoCompleteSource = AutoCompleteSource.CustomSource;
        edttext.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
        edttext.AutoCompleteCustomSource = DataCollection;
    }



    /// <summary>
    /// Suggests the names of the printers installed on this machine.
    /// </summary>
    public void AutoCompletePrinter(TextBox edttext)
    {

        AutoCompleteStringCollection DataCollection = new AutoCompleteStringCollection();

        foreach (string sPrinters in PrinterSettings.InstalledPrinters)
        {
            DataCollection.Add(sPrinters);
        }

        edttext.AutoCompleteSource = AutoCompleteSource.CustomSource;
        edttext.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
        edttext.AutoCompleteCustomSource = DataCollection;
    }



    /// <summary>
    /// Reads Key from a Settings table of Key/Value rows. If the file is missing, an empty table is
    /// built in memory, so the result is "". A value is returned only when exactly one row matches.
    /// </summary>
    public string XmlDegerAl(string xmlfile, string Key)
    {
        string Value = string.Empty;
        using (DataSet ds = new DataSet())
        {
            if (File.Exists(ProgramPath + "\\" + xmlfile))
            {
                ds.ReadXml(new StringReader(File.ReadAllText(ProgramPath + "\\" + xmlfile)));
            }
            else
            {
                ds.Tables.Add("Settings");
                ds.Tables[0].Columns.Add("Key", typeof(string));
                ds.Tables[0].Columns.Add("Value", typeof(string));
            }

            DataRow[] dr = ds.Tables["Settings"].Select("Key = '" + Key + "'");

            if (dr.Length == 1)
                Value = dr[0]["Value"].ToString();

            return Value;
        }
    }

    /// <summary>
    /// Same upsert as XmlDegerYaz, but xmlFile is used as a full path instead of a name under
    /// ProgramPath.
    /// </summary>
    public void XmlDegerYaz_(string xmlFile, string Key, string Value)
    {
        using (DataSet ds = new DataSet())
        {
            if (File.Exists(xmlFile))
            {
                ds.ReadXml(xmlFile);
            }
            else
            {
                ds.Tables.Add("Settings");
                ds.Tables[0].Columns.Add("Key", typeof(string));
                ds.Tables[0].Columns.Add("Value", typeof(string));

            }

            DataRow[] dr = ds.Tables[0].Select("Key = '" + Key + "'");
            if (dr.Length == 1)
            {
                dr[0]["Value"] = Value;
            }
            else
            {
                DataRow r = ds.Tables["Settings"].NewRow();
                r["Key"] = Key;
                r["Value"] = Value;
                ds.Tables["Settings"].Rows.Add(r);
            }
            ds.WriteXml(xmlFile);
            ds.Dispose();
        }

    }





    /// <summary>
    /// Upserts Key into the Settings table and rewrites the whole file. If the key is absent, or
    /// present more than once, a new row is appended, so duplicates can grow and will then make
    /// XmlDegerAl return "".
    /// </summary>
    public void XmlDegerYaz(string xmlFile, string Key, string Value)
    {
        using (DataSet ds = new DataSet())
        {
            if (File.Exists(ProgramPath + "\\" + xmlFile))
            {
                ds.ReadXml(new StringReader(File.ReadAllText(ProgramPath + "\\" + xmlFile)));
            }
            else
            {
                ds.Tables.Add("Settings");
                ds.Tables[0].Columns.Add("Key", typeof(string));
                ds.Tables[0].Columns.Add("Value", typeof(string));

            }

            DataRow[] dr = ds.Tables[0].Select("Key = '" + Key + "'");
            if (dr.Length == 1)
            {
                dr[0]["Value"] = Value;
            }
            else
            {
                DataRow r = ds.Tables["Settings"].NewRow();
                r["Key"] = Key;
                r["Value"] = Value;
                ds.Tables["Settings"].Rows.Add(r);
            }
            ds.WriteXml(ProgramPath + "\\" + xmlFile);
            ds.Dispose();
        }

    }

    public bool CeGetYetkisiVar(int TagNo, bool ShowMesaj)
    {
        return CeLib.GetYetkisiVar(TagNo, ShowMesaj);

    }


    /// <summary>
    /// A returned true means the user may act. If the local database file is missing, access is
    /// allowed. A matching AUTACCESS row for form 105 and this button means denied: the method
    /// returns false and, when ShowMesaj is true, warns the user. An exception is logged and also
    /// allows access.
    /// </summary>
    public bool GetYetkisiVar(int TagNo, bool ShowMesaj)
    {

        string sSql;
        try
        {
            if (!File.Exists(ProgramPath + "data\\LorvilioCe.sdf"))
                return true;

            sSql = "SELECT FORMID FROM AUTACCESS WHERE COMPANYID = " + this.Companyid + " AND USERID = " + UserId + " AND FORMID = 105  AND BUTTONID = " + TagNo;
            if (Online)
                this.dsTemp = GetDataTable_(sSql);
            else
                this.dsTemp = CeGetDataTable(sSql);

            if (ShowMesaj)
                if (dsTemp.Rows.Count > 0)
                    MsgUyar("YETKİNİZ YOK !");

            return dsTemp.Rows.Count == 0;
        }
        catch (Exception exp)
        {
            
            WriteLog("GetYetkisiVar : " + exp.Message);
        }
        return true;
    }

    #region Math

    /// <summary>
    /// Fractional part, keeping the sign of value: -2.75 gives -0.75.
    /// </summary>
    public double Frac(double value)
    {
        return value - (long)value;
    }

    public double Power(double value1, double value2)
    {
        return Math.Pow(value1, value2);
    }

    public double RoundTo(double value, int digit)
    {
        return Math.Round(value, digit);
    }

    internal double MyRound(double Total)
    {
        return MyRound(Total, "-1");
    }

    /// <summary>
    /// Using the default "-1" rounds to two decimals. A value whose scaled fraction is at least
    /// 0.49999 is rounded up, which absorbs binary error: 2.345 becomes 234.5 or just below, then
    /// 235, then 2.35. Smaller fractions, and negative values (whose Frac is negative), go through
    /// Convert.ToInt32 instead. Other YuvarlaSekli values leave the amount unrounded.
    /// </summary>
    internal double MyRound(double Total, string YuvarlaSekli)
    {
        double TotalSrt = Total;
        string Total1;
        try
        {
            TotalSrt = Convert.ToDouble(TotalSrt.ToString());
            Total1 = TotalSrt.ToString();
        }
        catch (Exception)
        {
            Total1 = "0";
        }

        if (YuvarlaSekli == "-1")
        {
            TotalSrt *= 100;
            if (Frac(TotalSrt) >= 0.49999)
                TotalSrt = TotalSrt - Frac(TotalSrt) + 1;
            else
                TotalSrt = Convert.ToInt32(TotalSrt);

            TotalSrt /= 100;
            Total1 = TotalSrt.ToString();
            YuvarlaSekli = "2";
        }

        if (YuvarlaSekli == "") YuvarlaSekli = "2";

        if (Total1.IndexOf(DecimalSeperator()) > -1)
            return TotalSrt;
        else
            return Convert.ToDouble(Total1);
    }

    /// <summary>
    /// Rounds to Hane decimals by looking at the scaled fraction rounded to one digit. For example,
    /// 1.234 with Hane 2 scales to 123.4 and gives 1.23, while 1.236 scales to 123.6 and gives
    /// 1.24.
    /// </summary>
    internal double CutRound(double Total, int Hane)
    {
        double val1 = Total * Power(10, Hane);
        if (RoundTo(Frac(val1), 1) < 0.5)
            val1 -= Frac(val1);
        else
            val1 = val1 - Frac(val1) + 1;

        val1 /= Power(10, Hane);
        return val1;
    }

    /// <summary>
    /// Applies discount percentages in sequence, each to the amount left after the earlier ones,
    /// and returns the total discount. For example, 100 with {10, 5} gives 10 + 90×5% = 14.5.
    /// </summary>
    internal double IskontoBul(double Value, double[] Args)
    {
        int i;
        double topdeger = 0;

        for (i = 0; i < Args.Length; i++)
        {
            topdeger += (Value - topdeger) * Args[i] / 100;
        }
        topdeger = MyRound(topdeger);
        return topdeger;
    }

    /// <summary>
    /// Compares with a relative tolerance of 1e-7. When Y is 0, X must also be exactly 0, because
    /// otherwise Y/X is 0 and the difference from 1 is 1.
    /// </summary>
    internal bool FloatsEqual(double X, double Y)
    {
        bool result = false;
        try
        {
            if (Y == 0)
                result = (X == Y) || (Math.Abs(1 - (Y / X)) <= 0.0000001);
            else
                result = (X == Y) || (Math.Abs(1 - (X / Y)) <= 0.0000001);
        }
        catch (Exception)
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Removes an included percentage: 118 with rate 18 gives 118 / 1.18 = 100. A rate of 0 or less
    /// returns the value unchanged.
    /// </summary>
    internal double NetBulValue(double Value, double Oran)
    {
        double val1;
        if (Oran > 0)
            val1 = (Value / ((100 + Oran) / 100));
        else
            val1 = Value;

        return val1;
    }

    /// <summary>
    /// Percentage of a value: 100 at 18 gives 18. A value or rate of 0 or less gives 0.
    /// </summary>
    internal double OranBulValue(double Value, double Oran)
    {
        double val1;
        if (Value > 0 && Oran > 0)
            val1 = Value * Oran / 100;
        else
            val1 = 0;
        return val1;
    }

    internal double OranBul(object Field, double Oran)
    {
        return OranBulValue(StrToFloat(Field.ToString()), Oran);
    }

    #endregion


    #region ShowMesaj-HideMesaj

    public void ShowMesaj(Control prnt, string Msj, Color Renk)
    {
        ShowMesaj(prnt, Msj, Renk, false);
    }

    /// <summary>
    /// Shows the shared splash with a message and color on top of prnt, creating and scaling a new
    /// one if the old one was disposed. An empty message becomes the default wait text. Errors
    /// while showing are ignored. With Hide set, the splash is removed again through HideMesaj
    /// after its delay.
    /// </summary>
    public void ShowMesaj(Control prnt, string Msj, Color Renk, bool Hide)
    {
        try
        {

            if (FRMSplash.IsDisposed)
            {
                FRMSplash = new TrxControls.trxSplash();
                ScaleControl(FRMSplash);
            }

            FRMSplash.BackColor = Renk;
            if (Msj == "")
                Msj = "İşleminiz Yapılıyor. Lütfen Bekleyiniz...";
            FRMSplash.Text = Msj;
            if (!FRMSplash.IsDisposed)
            {
                FRMSplash.Parent = prnt;
                FRMSplash.BringToFront();
                FRMSplash.Show();
                FRMSplash.Refresh();
                prnt.Refresh();
            }
        }
        catch { }
        prnt.Refresh();
        if (Hide)
            HideMesaj(prnt);
    }

    /// <summary>
    /// Unless NoSleep is set, waits 750 ms so the message stays readable, then hides the splash and
    /// resets its text for reuse.
    /// </summary>
    public void HideMesaj(Control prnt, bool NoSleep)
    {
        if (!NoSleep)
            System.Threading.Thread.Sleep(750);
        FRMSplash.Hide();
        FRMSplash.Text = "İşleminiz Yapılıyor";
    }




    public void HideMesaj(Control prnt)
    {
        HideMesaj(prnt, false);
    }
    #endregion
}
