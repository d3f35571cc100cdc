/*
 * Checks what the game saves and loads, by running the built host twice as a separate process and
 * by reading GlobalData right after Game.Start. RunHost starts 'dotnet Example.dll' with a prefs
 * path, sends the commands one per line and returns everything it printed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;
using 꿼;

public class SettingsTests
{
    private static string RunHost(string prefs, params string[] commands)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "Example.dll --prefs " + prefs)
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using (Process host = Process.Start(start))
        {
            // Closing stdin lets the host reach its end; ReadToEnd then collects all output before
            // WaitForExit.
            host.StandardInput.Write(string.Join("\n", commands) + "\n");
            host.StandardInput.Close();
            string printed = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            return printed;
        }
    }

    [Fact]
    public void ASecondRunOfTheHostShowsWhatTheFirstSaved()
    {
        string prefs = Path.Combine(Path.GetTempPath(), "garage-tests", Guid.NewGuid().ToString("N"), "PlayerPrefs.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(prefs));
        // From 20000, the CV6 buy at 5000 and red at 6000 leave the 9000 the second run shows.
        File.WriteAllText(prefs, "cash=20000\n");
        RunHost(prefs, "click CarRightButton", "click CarBuyButton", "click upgradePopupOkButton", "click colorsButton", "click red",
            "click OkColorButton", "click optionsButton", "click controlButton", "click optionsPopupOkButton");
        string second = RunHost(prefs, "click CarRightButton", "click optionsButton");
        Assert.Contains("silent sign-in: signed in", second);
        Assert.Contains("cash 9000", second);
        Assert.Contains("car: CV6, owned, colour red", second);
        Assert.Contains("controlLabel \"Auto\"", second);
        // Pointing Game.folder at the process's file lets keepFolder load the same prefs in this
        // process.
        Game.folder = Path.GetDirectoryName(prefs);
        Game.Start(keepFolder: true);
        Assert.True(BookSetting.SoundOn);
    }

    [Fact]
    public void AFreshInstallStartsFromTheDefaults()
    {
        // A fresh install signs in and starts with only G6 owned, the name Player, no cash, full
        // volume and no promotion done.
        Game.Start();
        Assert.Contains("] sign-in: signed in", Game.output.ToString());
        Assert.Equal(new List<string> { "G6" }, GlobalData.GetUnlockedCars());
        Assert.Equal("G6", BookSetting.MyCarSkin);
        Assert.Equal("Player", GlobalData.GetPlayerName());
        Assert.Equal("blue2", GlobalData.GetCarColor("STI"));
        Assert.Equal(0, GlobalData.GetCash());
        Assert.Equal(1f, GlobalData.GetSoundVolume());
        Assert.False(GlobalData.IsPromoDone());
    }

    [Fact]
    public void StoredColoursReplaceTheBuiltInOnesBySkin()
    {
        // 'broken' has no '=' and 'G6=' an empty colour; the stored CV6 colour replaces its
        // built-in one, BRZ keeps its own and G6 gives white.
        Game.Start("16=CV6=red|broken|G6=");
        Assert.Equal("red", GlobalData.GetCarColor("CV6"));
        Assert.Equal("blue", GlobalData.GetCarColor("BRZ"));
        Assert.Equal("white", GlobalData.GetCarColor("G6"));
    }

    [Fact]
    public void TheStarterCarIsOwnedWhenTheStoredListLacksIt()
    {
        // G6 is appended after the stored cars when the list lacks it.
        Game.Start("6=CV6|BRZ");
        Assert.Equal(new List<string> { "CV6", "BRZ", "G6" }, GlobalData.GetUnlockedCars());
    }

    [Fact]
    public void ConversionsReadBackWhatTheyWroteAndFallBack()
    {
        // The test expects each value passed through 꿞.꿼 and back to come out equal, and the
        // second argument to come back for empty or unparsable text.
        Assert.Equal(-7, 꿞.꿼(꿞.꿼(-7), 0));
        Assert.Equal(0.1f, 꿞.꿼(꿞.꿼(0.1f), 1f));
        Assert.Equal("Zed Z", 꿞.꿼(꿞.꿼("Zed Z"), "Player"));
        Assert.Equal(new List<string> { "G6=white", "m3" }, 꿞.꿲(꿞.꿼(new List<string> { "G6=white", "m3" })));
        Assert.Equal(41, 꿞.꿼("", 41));
        Assert.Equal(41, 꿞.꿼("4x", 41));
        Assert.Equal(1f, 꿞.꿼("one", 1f));
        Assert.Equal("Player", 꿞.꿼("", "Player"));
        Assert.Empty(꿞.꿲(""));
    }
}
