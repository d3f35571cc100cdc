/*
 * Checks the options popup, plate naming, the order in which Escape closes layers, the quit popup
 * and F1 screenshots, each from its own Game.Start. Keyboard text is sent with 'type', and opened
 * URLs, the quit and screenshots are read back from what the host prints.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class ScreenTests
{
    [Fact]
    public void OptionsToggleAndOkSavesThem()
    {
        Host host = Game.Start("firstRun=0");
        // Each button flips its option once from the defaults: quality on, sound off with the
        // listener at 0, and automatic control.
        host.Do("click optionsButton", "click qualityButton", "click soundButton", "click controlButton");
        Assert.Equal("On", host.garage.qualityLabel.text);
        Assert.Equal("Off", host.garage.soundLabel.text);
        Assert.Equal("Auto", host.garage.controlLabel.text);
        Assert.Equal(0f, AudioListener.volume);
        // Only OK writes the three options to the prefs file.
        host.Do("click optionsPopupOkButton");
        Assert.False(host.garage.optionsPopup.activeSelf);
        Assert.Contains("soundVolume=0", Game.Prefs());
        Assert.Contains("highQuality=1", Game.Prefs());
        Assert.Contains("autoControl=1", Game.Prefs());
    }

    [Fact]
    public void OptionsClosedWithBackStayForThisRunUnsaved()
    {
        Host host = Game.Start("firstRun=0");
        // Escape closes the popup with the sound change kept in GlobalData but not written to the
        // file.
        host.Do("click optionsButton", "click soundButton", "key Escape");
        Assert.False(host.garage.optionsPopup.activeSelf);
        Assert.Equal(0f, GlobalData.GetSoundVolume());
        Assert.DoesNotContain("soundVolume", Game.Prefs());
    }

    [Fact]
    public void APlateNameIsTypedAfterFiveOnlineWins()
    {
        Host host = Game.Start("onlineWins=5");
        Assert.Contains("keyboard open: \"Player\"", host.Do("click nicknameButton"));
        // The text has spaces round it and an extra word, and the name kept is 'Speedy Gonzales',
        // trimmed and cut short.
        host.Do("type   Speedy Gonzales Jr  ");
        Assert.Equal("Speedy Gonzales", host.garage.nicknameLabel.text);
        Assert.Equal("Speedy Gonzales", Game.Car().plate.text);
        // Empty typed text is stored as an empty name, not replaced by 'Player'.
        host.Do("click nicknameButton", "type");
        Assert.Equal("", GlobalData.GetPlayerName());
    }

    [Fact]
    public void ThePlateNeedsFiveOnlineWins()
    {
        Host host = Game.Start("onlineWins=4");
        // Four wins are one short, so an error popup explains and no keyboard opens.
        host.Do("click nicknameButton");
        Assert.Equal("License Plate", host.garage.errorPopupTitle.text);
        Assert.True(host.garage.errorPopup.activeSelf);
        Assert.Null(TouchScreenKeyboard.current);
    }

    [Fact]
    public void BackClosesOneLayerAPressInOrder()
    {
        Host host = Game.Start("firstRun=0 cash=5000");
        GuiInGarage g = host.garage;
        // The first Escape closes the plate error popup though options opened after it, the second
        // closes options, and neither reaches the quit popup.
        host.Do("click nicknameButton", "click optionsButton", "key Escape");
        Assert.False(g.errorPopup.activeSelf);
        Assert.True(g.optionsPopup.activeSelf);
        host.Do("key Escape");
        Assert.False(g.optionsPopup.activeSelf);
        Assert.False(g.quitPopup.activeSelf);

        // With 5000 cash the Speed popup opens; Escape then closes the colour panel first, undoing
        // the red preview, and only the next one closes the upgrade popup.
        host.Do("click Speed");
        host.Do("click colorsButton", "click red", "key Escape");
        Assert.False(g.colors.activeSelf);
        Assert.Equal(Color.white, Game.Car().body.materials[0].color);
        host.Do("key Escape");
        Assert.False(g.upgradePopup.activeSelf);
        Assert.False(g.quitPopup.activeSelf);

        // In the menu steps, back goes from game mode selection to car selection.
        host.Do("click nextButton");
        Assert.Equal("GAME MODE SELECTION", g.titleLabel.text);
        host.Do("click backButton");
        Assert.Equal("CAR SELECTION", g.titleLabel.text);
    }

    [Fact]
    public void BackOnTheGarageOpensTheQuitPopup()
    {
        Host host = Game.Start();
        host.Do("key Escape");
        Assert.True(host.garage.quitPopup.activeSelf);
        host.Do("click quitPopupNoButton");
        Assert.False(host.garage.quitPopup.activeSelf);
        // Rate opens the store page and closes the popup; Yes prints the quit line and sets
        // Application.quit.
        string rated = host.Do("key Escape", "click quitPopupRateButton");
        Assert.Contains("URL opened: market://details?id=", rated);
        Assert.False(host.garage.quitPopup.activeSelf);
        Assert.Contains("[app] quit", host.Do("key Escape", "click quitPopupYesButton"));
        Assert.True(Application.quit);
    }

    [Fact]
    public void F1TakesAScreenshotNamedByTheTime()
    {
        Host host = Game.Start();
        // The file name is the local time to the second, and up to 5 s between shot and check is
        // allowed; after two next presses F1 takes no screenshot.
        Match shot = Regex.Match(host.Do("key F1"), @"screenshot (\d{4}-\d\d-\d\d-\d\d-\d\d-\d\d)\.png");
        Assert.True(shot.Success);
        DateTime taken = DateTime.ParseExact(shot.Groups[1].Value, "yyyy-MM-dd-HH-mm-ss", null);
        Assert.InRange((DateTime.Now - taken).TotalSeconds, 0, 5);
        host.Do("click nextButton", "click nextButton");
        Assert.DoesNotContain("screenshot", host.Do("key F1"));
    }
}
