/*
 * Checks the library's settings readers and writers. Values written to SYSTEM.XML come back
 * through GetSystemIni into the connection and company fields, and receipt numbers are counted per
 * document code. A write by full path replaces an earlier value, and an INI key is read by name.
 */
using System.IO;
using Xunit;

// Settings files
public class AyarTests
{
    [Fact]
    public void GetSystemIni_SystemXmlDegerleriniAlir()
    {
        lorvilioLib lib = Yardimci.YeniLib();
        // Writing SERVERNAME twice checks that the second value replaces the first instead of
        // adding a second entry.
        lib.XmlDegerYaz("SYSTEM.XML", "SERVERNAME", "eski");
        lib.XmlDegerYaz("SYSTEM.XML", "SERVERNAME", "127.0.0.1,14330");
        lib.XmlDegerYaz("SYSTEM.XML", "DATABASE", "MERKEZ");
        lib.XmlDegerYaz("SYSTEM.XML", "SQLUSERNAME", "sa");
        lib.XmlDegerYaz("SYSTEM.XML", "SQLUSERPASS", "gizli");
        lib.XmlDegerYaz("SYSTEM.XML", "COMPANYID", "7");
        lib.XmlDegerYaz("SYSTEM.XML", "SATISFIYATREF", "3");
        lib.XmlDegerYaz("SYSTEM.XML", "KASANOLAR", "1,2");

        Assert.True(lib.GetSystemIni());

        Assert.Equal("127.0.0.1,14330", lib.ServerName);
        Assert.Equal("MERKEZ", lib.DatabaseName);
        Assert.Equal("sa", lib.Sqluser);
        Assert.Equal("gizli", lib.Sqlpass);
        Assert.Equal(7, lib.Companyid);
        Assert.Equal(3, lib.SatisFiyatTipRef);
        Assert.Equal("1,2", lib.kasanumaralari);
        // A key never written and a file that does not exist both give an empty string.
        Assert.Equal("", lib.XmlDegerAl("SYSTEM.XML", "POSGENEL"));
        Assert.Equal("", lib.XmlDegerAl("YOK.XML", "SERVERNAME"));
    }

    [Fact]
    public void GetFisNoXml_SayarakArtar()
    {
        lorvilioLib lib = Yardimci.YeniLib();
        lib.Deviceid = "5";

        // Passing true reads the current number, while false advances it first: 101 goes 000000,
        // 000001, 000001, 000002. Code 406 keeps its own count, prefixed with T. and the device id
        // 5.
        Assert.Equal("000000", lib.GetFisNoXml("101", true));
        Assert.Equal("000001", lib.GetFisNoXml("101", false));
        Assert.Equal("000001", lib.GetFisNoXml("101", true));
        Assert.Equal("T.5000000", lib.GetFisNoXml("406", true));
        Assert.Equal("000002", lib.GetFisNoXml("101", false));
    }

    [Fact]
    public void XmlDegerYaz_KendiDosyaYolunaYazar()
    {
        lorvilioLib lib = Yardimci.YeniLib();
        string dosya = Path.Combine(lib.ProgramPath, "AYAR.XML");

        lib.XmlDegerYaz_(dosya, "PORT", "COM1");
        lib.XmlDegerYaz_(dosya, "PORT", "COM2");

        Assert.Contains("COM2", File.ReadAllText(dosya));
        Assert.DoesNotContain("COM1", File.ReadAllText(dosya));
    }

    [Fact]
    public void GetSystemSatirValue_BaslikDegeriniDondurur()
    {
        lorvilioLib lib = Yardimci.YeniLib();
        File.WriteAllText(lib.ProgramPath + "SYSTEM.INI", "[GENEL]\nSERVER=MERKEZ\nPORT=1433\n");

        Assert.Equal("1433", lib.GetSystemSatirValue("SYSTEM.INI", "PORT"));
        Assert.Equal("", lib.GetSystemSatirValue("SYSTEM.INI", "YOK"));
    }
}
