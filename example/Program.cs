// A handheld application's first steps with lorvilioLib: settings, the central server, the local
// database filled from the server, and a barcode looked up in it.
//   mono Example.exe PORT path/to/src/sql/lorvilio.sql
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;

public static class Program
{
    /// <summary>
    /// Sample rows that are inserted only while seeding. Stock 10 links STOCK, STOCKBARCODES and
    /// STOCKPRICE, and its barcode is the one Main looks up at the end.
    /// </summary>
    static readonly string[] OrnekVeri =
    {
        "INSERT INTO COMPANY (COMPANYID, PARENTID, CURRCODE, COMPANYNAME) VALUES (1, 0, 'TL', 'Lorvilio Market')",
        "INSERT INTO COMPANY (COMPANYID, PARENTID, CURRCODE, COMPANYNAME) VALUES (2, 1, 'TL', '2024')",
        "INSERT INTO DEPOT (COMPANYID, DEPOTID, DEPOTNO, DEPOTNAME) VALUES (1, 1, 'D1', 'Merkez Depo')",
        "INSERT INTO STOCK (COMPANYID, STOCKID, STOCKNO, STOCKNAME, STATUS, MATRIX, SPECCODE9, VATSALES) VALUES (1, 10, 'S10', 'Çay 1 kg', 2, 0, '', 8)",
        "INSERT INTO STOCKBARCODES (COMPANYID, STOCKID, ITEMNO, BARCODE, QUANTITY) VALUES (1, 10, 1, '8690000000017', 1)",
        "INSERT INTO STOCKPRICE (COMPANYID, STOCKID, STOCKPRICETYPEID, GRADEID, PRICE) VALUES (1, 10, 1, 0, 45.5)",
    };

    public static int Main(string[] args)
    {
        lorvilioLib lib = new lorvilioLib();
        // Each run gets a GUID-named folder, so settings written by earlier runs are never picked
        // up. The trailing slash is needed because the library appends file names directly, as
        // with LogFile.ini below.
        lib.ProgramPath = Path.Combine(Path.GetTempPath(), "lorvilio-ornek-" + Guid.NewGuid().ToString("N")) + "/";
        Directory.CreateDirectory(lib.ProgramPath);
        lib.XmlDegerYaz("SYSTEM.XML", "SERVERNAME", "127.0.0.1," + args[0]);
        lib.XmlDegerYaz("SYSTEM.XML", "DATABASE", "ORNEK");
        lib.XmlDegerYaz("SYSTEM.XML", "SQLUSERNAME", "sa");
        lib.XmlDegerYaz("SYSTEM.XML", "SQLUSERPASS", "sa");
        lib.XmlDegerYaz("SYSTEM.XML", "COMPANYID", "1");
        lib.GetSystemIni();

        if (!lib.Connectdb())
        {
            Console.WriteLine("Sunucuya bağlanılamadı, bkz. " + lib.ProgramPath + "LogFile.ini");
            return 1;
        }
        if (!lib.TabloVarmi("COMPANY"))
        {
            // GO separates batches only in client tools, so the script is cut at lines holding
            // just GO. Multiline lets ^ and $ match at every line, and blank pieces are skipped.
            foreach (string batch in Regex.Split(File.ReadAllText(args[1]), @"^GO\s*$", RegexOptions.Multiline))
                if (batch.Trim() != "") lib.RunCommand_(batch, null);
            foreach (string s in OrnekVeri) lib.RunCommand_(s, null);
            lib.Cperiodid = 0;
            lib.SetServerPeriodID();
        }
        Console.WriteLine("Sunucu: " + lib.ServerName + " / " + lib.DatabaseName + ", dönem " + lib.Cperiodid);

        lib.CeConnectdb();
        lorvilioLib.EntegrasyonParamInfo indir = new lorvilioLib.EntegrasyonParamInfo();
        indir.VGenelTanimlar = true;
        Console.WriteLine("Veri alındı: " + lib.EntegrasyonGetServerInfo(indir));

        DataTable stok = lib.GetStockData("8690000000017", "");
        if (stok == null || stok.Rows.Count == 0)
        {
            Console.WriteLine("Barkod bulunamadı");
            return 1;
        }
        DataRow r = stok.Rows[0];
        Console.WriteLine("Barkod " + r["BARCODE"] + ": " + r["STOCKNO"] + " " + r["STOCKNAME"] + ", KDV %" + r["VATSALES"]);
        return 0;
    }
}
