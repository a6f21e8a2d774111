/*
 * Pins value conversions, text and duration formatting, DataTable helpers and password coding,
 * then log rotation, SQL CE error logging and device helpers. Bad or empty input is expected to
 * fall back to a default (0, empty text or 1900-01-01) rather than throw.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Ports;
using Xunit;

// Value conversion and formatting; passwords
public class DonusumTests
{
    [Fact]
    public void Donusumler_BosVeHataliDegerdeVarsayilaniVerir()
    {
        lorvilioLib lib = new lorvilioLib();
        Assert.Equal(12, lib.StrToInt("12"));
        Assert.Equal(0, lib.StrToInt("abc"));
        Assert.Equal(0, lib.StrToInt(""));
        Assert.Equal(2.5, lib.StrToFloat(" 2.5 "));
        Assert.Equal(0, lib.StrToFloat("-"));
        Assert.Equal(0, lib.StrToFloat(null));
        Assert.Equal(2.5, lib.StrToFloatWithDesSep("2,5"));
        Assert.Equal(new DateTime(1900, 1, 1), lib.StrToDateTime(""));
        Assert.Equal(new DateTime(1900, 1, 1), lib.StrToDateTime("yarın"));
        Assert.True(lib.StrToBoolean("1"));
        // Only "1" reads as true; "True" gives false.
        Assert.False(lib.StrToBoolean("True"));
        Assert.Equal("1", lib.BooleanToStr(true));
        Assert.Equal(0, lib.FieldToInt(DBNull.Value));
        // 2.6 gives 3, so fields are rounded, not truncated.
        Assert.Equal(3, lib.FieldToInt(2.6));
        Assert.Equal(0, lib.FieldToFloat("x"));
        Assert.True(lib.FieldToBoolean(true));
        Assert.False(lib.FieldToBoolean(DBNull.Value));
        Assert.Equal(new DateTime(1900, 1, 1), lib.FieldToDateTime(DBNull.Value));
        Assert.True(lorvilioLib.IsNumeric("3.5"));
        Assert.False(lorvilioLib.IsNumeric(DateTime.Now));
        Assert.Equal(0, lib.Bolme(5, 0));
        Assert.Equal(2.5, lib.Bolme(5, 2));
        Assert.Equal(DateTime.Today, lib.GetDate());
        // GetDateTime drops the milliseconds.
        Assert.Equal(0, lib.GetDateTime().Millisecond);
    }

    [Fact]
    public void Bicimlendirme_MetinVeSureleriDuzenler()
    {
        lorvilioLib lib = new lorvilioLib();
        lib.Companyid = 3;
        lib.Cperiodid = 4;
        Assert.Equal("SIGUCOsiguco", lib.TurkceWinToWin("ŞİĞÜÇÖşığüçö"));
        // The last argument picks the side: false pads on the left, true on the right.
        Assert.Equal("0007", lib.KarakterTamamla("7", "0", 4, false));
        Assert.Equal("7   ", lib.KarakterTamamla("7", " ", 4, true));
        // 90061 seconds is 86400 (1 day) + 3600 (1 hour) + 60 + 1. The Dk form reads the same
        // seconds and drops the last unit.
        Assert.Equal("1 g 1 sa 1 dk 1 sn", lib.GetTarihFormatliSn("90061"));
        Assert.Equal("1 g 1 sa 1 dk", lib.GetTarihFormatliDk("90061"));
        Assert.Equal("", lib.GetTarihFormatliSn(""));
        Assert.Equal(" COMPANYID = 3 AND CPERIODID = 4", lib.CompPeriodWhere());
    }

    [Fact]
    public void TabloYardimcilari_SatirVeAlanlariBulur()
    {
        lorvilioLib lib = new lorvilioLib();
        DataTable kaynak = new DataTable();
        kaynak.Columns.Add("ID", typeof(int));
        kaynak.Columns.Add("AD", typeof(string));
        kaynak.Columns.Add("FIYAT", typeof(double));
        kaynak.Rows.Add(4, "Çay", 2.5);
        kaynak.Rows.Add(9, "Kahve", DBNull.Value);

        // Locate gives the zero-based row index, or -1 when no row matches.
        Assert.Equal(1, lib.Locate(kaynak, "AD", "Kahve"));
        Assert.Equal(-1, lib.Locate(kaynak, "AD", "Su"));
        Assert.Equal(9, lib.MaxFieldForDataTable(kaynak, "ID"));
        Assert.True(lib.TableAlanAra(kaynak, "FIYAT"));
        Assert.False(lib.TableAlanAra(kaynak, "KDV"));
        Assert.Equal(SqlDbTypeOf(lib, typeof(double)), System.Data.SqlDbType.Float);
        Assert.Equal(SqlDbTypeOf(lib, typeof(Guid)), System.Data.SqlDbType.Xml);

        // Clone copies the columns but no rows, so the two rows in hedef come only from LoadTemp.
        DataTable hedef = kaynak.Clone();
        lib.LoadTemp(kaynak, hedef);
        Assert.Equal(2, hedef.Rows.Count);
        Assert.Equal("Kahve", hedef.Rows[1]["AD"]);
        Assert.Equal(2.5, hedef.Rows[0]["FIYAT"]);

        // SetNullFields turns the DBNull price of the second row into 0.0 in place, through the
        // ref.
        lib.SetNullFields(ref kaynak);
        Assert.Equal(0.0, kaynak.Rows[1]["FIYAT"]);
    }

    static System.Data.SqlDbType SqlDbTypeOf(lorvilioLib lib, Type t)
    {
        return lib.GetSqlType(new DataColumn("X", t));
    }

    [Fact]
    public void GetSifre_SifreleyipCozer()
    {
        lorvilioLib lib = new lorvilioLib();
        // Coding shifts characters by 128, as the first one shows ('A' becomes 'A' + 128). D
        // undoes E, and empty text stays empty.
        string sifreli = lib.GetSifre("Abc123", "E");
        Assert.NotEqual("Abc123", sifreli);
        Assert.Equal((char)('A' + 128), sifreli[0]);
        Assert.Equal("Abc123", lib.GetSifre(sifreli, "D"));
        Assert.Equal("", lib.GetSifre("", "E"));
    }
}

// Log files; device helpers as written
public class LogVeCihazTests
{
    [Fact]
    public void WriteLog_LogDosyasinaYazarVeArsivler()
    {
        lorvilioLib lib = Yardimci.YeniLib();
        // Each WriteLog call appends one line that starts with the date as dd.MM.yyyy.
        lib.WriteLog("birinci satır");
        lib.WriteLog("ikinci satır");
        string[] satirlar = File.ReadAllLines(lib.ProgramPath + "LogFile.ini");
        Assert.Equal(2, satirlar.Length);
        Assert.EndsWith(" birinci satır", satirlar[0]);
        Assert.Equal(DateTime.Now.ToString("dd.MM.yyyy"), satirlar[0].Substring(0, 10));

        Assert.Equal("LogFiles1.ini", lib.LogDosyasiAl("ini"));
        // Rotating moves LogFile.ini into LogFiles as LogFile1.ini and pushes an older LogFile1 to
        // LogFile2, so the newest archive is number 1.
        lib.LogDosyalariniDuzenle("ini");
        Assert.False(File.Exists(lib.ProgramPath + "LogFile.ini"));
        Assert.Contains("ikinci satır", File.ReadAllText(lib.ProgramPath + "LogFiles\\LogFile1.ini"));
        lib.WriteLog("üçüncü");
        lib.LogDosyalariniDuzenle("ini");
        Assert.Contains("ikinci satır", File.ReadAllText(lib.ProgramPath + "LogFiles\\LogFile2.ini"));
        Assert.Contains("üçüncü", File.ReadAllText(lib.ProgramPath + "LogFiles\\LogFile1.ini"));

        File.WriteAllText(lib.ProgramPath + "LogFile.txt", "a");
        lib.LogDosyalariniDuzenle("txt");
        File.WriteAllText(lib.ProgramPath + "LogFile.txt", "b");
        lib.LogDosyalariniDuzenle("txt");
        Assert.Equal("a|b", File.ReadAllText(lib.ProgramPath + "LogFiles\\LogFile2.txt") + "|" + File.ReadAllText(lib.ProgramPath + "LogFiles\\LogFile1.txt"));

        // twenty numbered logs: the oldest goes, the rest shift up (on Windows both names below are one file)
        for (int i = 1; i <= 20; i++)
        {
            File.WriteAllText(Path.Combine(lib.ProgramPath + "LogFiles", "LogFiles" + i + ".log"), "");
            File.WriteAllText(lib.ProgramPath + "LogFiles\\LogFiles" + i + ".log", i.ToString());
        }
        // Each file's content moves up one number: LogFiles20 now holds 19 and LogFiles1 no longer
        // exists.
        Assert.Equal("LogFiles1.log", lib.LogDosyasiAl("log"));
        Assert.Equal("19", File.ReadAllText(lib.ProgramPath + "LogFiles\\LogFiles20.log"));
        Assert.False(File.Exists(lib.ProgramPath + "LogFiles\\LogFiles1.log"));
    }

    [Fact]
    public void GetErrors_SqlCeHatasiniAyrintilar()
    {
        lorvilioLib lib = Yardimci.YerelLib();
        // A missing table gives null instead of throwing, and the log carries the error code and a
        // SQL CE style message naming the table.
        Assert.Null(lib.CeGetDataTable("SELECT * FROM YOKTABLO"));
        string log = Yardimci.Log(lib);
        Assert.Contains("Error Code: 80004005", log);
        Assert.Contains("Message   : The specified table does not exist. [ YOKTABLO ]", log);
    }

    [Fact]
    public void CihazYardimcilari_LinuxtaKendiYollarindanDoner()
    {
        lorvilioLib lib = Yardimci.YeniLib();
        // A 2009 date is refused, while the current time returns true and logs Saat Güncellenmedi.
        Assert.False(lib.MySetTime(new DateTime(2009, 1, 1)));
        Assert.True(lib.MySetTime(DateTime.Now));
        Assert.Contains("Saat Güncellenmedi", Yardimci.Log(lib));

        SerialPort port = new SerialPort("COM9");
        // PortAc is expected to return without an exception and leave the port closed.
        lib.PortAc(port);
        Assert.False(port.IsOpen);

        lib.SetStartupProsess();
        lib.HafizaTemizle();
        Assert.Equal(0, lib.GetPowerStatus());
    }
}
