/*
 * Checks the registry wrapper's bounded reads and string values against a per-test key under
 * HKEY_CURRENT_USER, and checks that one operation-log menu entry is written as a single file in a
 * fresh folder.
 */
using System;
using System.IO;
using ASM970.Lib.OperationLog;
using ASM970.Lib.RegistryAccess;
using Microsoft.Win32;
using Xunit;

public class RegAccessTests : IDisposable
{
    /// <summary>
    /// A GUID suffix gives each test instance its own key, so tests never see each other's values.
    /// </summary>
    private readonly string key = "SOFTWARE\\Lorvolin\\ASM970\\Test_" + Guid.NewGuid().ToString("N");
    private readonly ClsRegAccess reg = new ClsRegAccess();

    public void Dispose()
    {
        // false stops an exception when a test never created the key.
        Registry.CurrentUser.DeleteSubKeyTree(key, false);
    }

    [Fact]
    public void GetRegData_StoredValueInsideBoundsComesBack()
    {
        reg.setRegData(key, "Value", 7);
        // The arguments after the name are default, minimum and maximum; 7 lies within 1..10 and
        // is returned.
        Assert.Equal(7, reg.getRegData(key, "Value", 1, 1, 10));
    }

    [Fact]
    public void GetRegData_MissingOrOutsideBoundsGivesDefaultUnclamped()
    {
        // FrmMonitor reads with default 0 below min 1 and relies on getting 0 back.
        Assert.Equal(0, reg.getRegData(key, "Missing", 0, 1, 10));
        reg.setRegData(key, "TooBig", 11);
        // 11 is above the maximum 10, and the default 0 comes back rather than 10.
        Assert.Equal(0, reg.getRegData(key, "TooBig", 0, 1, 10));
    }

    [Fact]
    public void SetRegistString_IsReadBackByStringForm()
    {
        reg.setRegistString(key, "LogDir", "/tmp/log");
        // The overload that takes a string default reads the value back as text.
        Assert.Equal("/tmp/log", reg.getRegData(key, "LogDir", "none"));
    }
}

public class MonOpeLogTests
{
    [Fact]
    public void MenuWrite_AddsLineNamingOperationToLogFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "opelog_" + Guid.NewGuid().ToString("N"));
        try
        {
            clsMonOpeLog.Init("user", "pc", "a", "b", "c");
            clsMonOpeLog.SetOpeLogFolderPath(dir);
            clsMonOpeLog.Mon.Menu.Write(clsMonOpeLog.Mon.Menu.OpeType.DIVIDED, false, "4A");

            // The folder did not exist before Write and must now hold exactly one log file.
            string[] files = Directory.GetFiles(dir);
            Assert.Single(files);
            string text = File.ReadAllText(files[0]);
            Assert.Contains("DIVIDED", text);
            Assert.Contains("4A", text);
        }
        finally
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
