using System;
using System.IO;
using Xunit;

// WinForms under Mono keeps one UI state for the process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A library as a caller sets it up: a fresh ProgramPath with SYSTEM.XML in it.</summary>
public static class Yardimci
{
    public static lorvilioLib YeniLib()
    {
        // Ends in "/" because file names are appended directly to ProgramPath.
        string path = Path.Combine(Path.GetTempPath(), "lorvilio-" + Guid.NewGuid().ToString("N")) + "/";
        Directory.CreateDirectory(path);
        lorvilioLib lib = new lorvilioLib();
        lib.ProgramPath = path;
        lib.XmlDegerYaz("SYSTEM.XML", "COMPANYID", "1");
        lib.GetSystemIni();
        return lib;
    }

    public static lorvilioLib YerelLib()
    {
        lorvilioLib lib = YeniLib();
        // Fails with the log text, so the reason the local database did not open shows in the test
        // output.
        if (!lib.CeConnectdb()) throw new InvalidOperationException(Log(lib));
        return lib;
    }

    public static string Log(lorvilioLib lib)
    {
        string file = lib.ProgramPath + "LogFile.ini";
        // No log file yet reads as empty.
        return File.Exists(file) ? File.ReadAllText(file) : "";
    }
}
