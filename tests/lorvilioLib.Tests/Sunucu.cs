/*
 * Starts one SQL server process per test run and connects libraries to it. SunucuFixture picks a
 * free loopback port, launches SqlServer.exe under mono with a temporary data folder, and kills it
 * on dispose. SunucuCollection shares that fixture across every class marked Collection("Sunucu").
 * SunucuYardimci.Lib writes connection settings, connects, and loads the schema into a database
 * the first time it is used.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The stand-in SQL Server, started once for the tests that need it, on a free port of 127.0.0.1.</summary>
public class SunucuFixture : IDisposable
{
    public readonly int Port;
    readonly Process process;

    public SunucuFixture()
    {
        // Binding to port 0 lets the operating system choose a free port; the listener is stopped
        // at once so the server can bind that same port.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        Port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        // A new folder name for each run keeps data from an earlier run from being picked up.
        string data = Path.Combine(Path.GetTempPath(), "lorvilio-sunucu-" + Guid.NewGuid().ToString("N"));
        process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "SqlServer.exe") + "\" " + Port + " \"" + data + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        });
        // Blocks until the server writes its first line of output, so the constructor does not
        // return before the process has produced output.
        process.StandardOutput.ReadLine();
    }

    public void Dispose()
    {
        if (!process.HasExited) process.Kill();
    }
}

[CollectionDefinition("Sunucu")]
public class SunucuCollection : ICollectionFixture<SunucuFixture> { }

public static class SunucuYardimci
{
    /// <summary>A library pointed at database 'veritabani' of the stand-in; the schema of src/sql is created on first use.</summary>
    public static lorvilioLib Lib(SunucuFixture sunucu, string veritabani)
    {
        lorvilioLib lib = Yardimci.YeniLib();
        // The settings are written before GetSystemIni, which runs before Connectdb; a failing
        // connect shows the library log as the assert message.
        lib.XmlDegerYaz("SYSTEM.XML", "SERVERNAME", "127.0.0.1," + sunucu.Port);
        lib.XmlDegerYaz("SYSTEM.XML", "DATABASE", veritabani);
        lib.XmlDegerYaz("SYSTEM.XML", "SQLUSERNAME", "sa");
        lib.XmlDegerYaz("SYSTEM.XML", "SQLUSERPASS", "x");
        lib.GetSystemIni();
        Assert.True(lib.Connectdb(), Yardimci.Log(lib));
        if (!lib.TabloVarmi("COMPANY"))
        {
            string sema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lorvilio.sql"));
            // GO is a batch separator rather than SQL, so the script is split on lines holding
            // only GO, and each nonblank batch runs on its own.
            foreach (string batch in Regex.Split(sema, @"^GO\s*$", RegexOptions.Multiline))
                if (batch.Trim() != "") lib.RunCommand_(batch, null);
            lib.RunCommand_("INSERT INTO COMPANY (COMPANYID, PARENTID, CURRCODE) VALUES (1, 0, 'TL')", null);
            lib.RunCommand_("INSERT INTO COMPANY (COMPANYID, PARENTID, CURRCODE) VALUES (2, 1, 'TL')", null);
            // Two companies are seeded, company 2 under company 1 and both in TL, then the period
            // is reset to 0 before SetServerPeriodID is called.
            lib.Cperiodid = 0;
            lib.SetServerPeriodID();
        }
        return lib;
    }
}
