/*
 * Sets the registry log level to INFO, then writes one ERROR line and one DEBUG line through the
 * log for monitor 37, and checks that only the ERROR line reaches its Monitor37_ file in the tool
 * log folder.
 */
using System;
using System.IO;
using ASM970.Lib.WriteLog;
using ASM970.monitor.WriteLog;
using Microsoft.Win32;
using Xunit;

public class OutputLogTests
{
    [Fact]
    public void LinesBelowConfiguredLevelAreLeftOut()
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Lorvolin\\ASM970\\System"))
        {
            key.SetValue("LogLevel", (int)LogLevel.INFO, RegistryValueKind.DWord);
        }
        var log = new ClsOutputLog(37);
        // GUIDs keep both lines distinct from any text already in the file.
        string kept = "kept " + Guid.NewGuid();
        string dropped = "dropped " + Guid.NewGuid();
        log.OutputLog(kept, LogLevel.ERROR);
        log.OutputLog(dropped, LogLevel.DEBUG);

        string[] files = Directory.GetFiles(log.getToolLogDir(), "Monitor37_*.log");
        Assert.Single(files);
        string text = File.ReadAllText(files[0]);
        Assert.Contains(kept, text);
        Assert.DoesNotContain(dropped, text);
    }
}
