/*
 * Checks what entering the garage does: showing saved options, the first-run sign-in and quality
 * choice, reading remote settings once, promotions and ad rewards. Remote settings come from a
 * temporary file handed to Host as a file URI and holding two semicolon-separated numbers; Remote
 * reads the private static fields of GuiInGarage they end up in.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Passing the Type makes Private read a static field.
    /// </summary>
    private static float Remote(string name)
    {
        return Game.Private<float>(typeof(GuiInGarage), name);
    }

    private static string RemoteFile(string text)
    {
        // Each text gets its own temp file, so no two runs read the same remote data.
        string file = Path.Combine(Path.GetTempPath(), "garage-remote-" + Guid.NewGuid().ToString("N"));
        File.WriteAllText(file, text);
        return new Uri(file).AbsoluteUri;
    }

    [Fact]
    public void StartShowsTheSavedStateAndLaysOutTheColours()
    {
        // Key 9 holds the plate name shown on nicknameLabel.
        Host host = Game.Start("firstRun=0 soundVolume=0.4 highQuality=1 autoControl=1 9=Zed");
        GuiInGarage g = host.garage;
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal(new[] { "On", "Off", "Auto", "Zed" }, new[] { g.qualityLabel.text, g.soundLabel.text, g.controlLabel.text, g.nicknameLabel.text });
        Assert.False(g.loadingIndicator.gameObject.activeSelf || g.loadingBar.gameObject.activeSelf);
        Assert.Equal("0", g.CashValue.text);
        // Six colour buttons lie in two rows at y 73 and -77, and the fifth lines up under the
        // first at x -180.
        Vector3[] places = UnityEngine.Object.FindObjectsOfType<ColorUIButton>().Select(b => b.transform.localPosition).ToArray();
        Assert.Equal(6, places.Length);
        Assert.Equal(new[] { 73f, -77f }, places.Select(p => p.y).Distinct());
        Assert.Equal(-180f, places[0].x);
        Assert.Equal(places[0].x, places[4].x);
        Assert.Contains("silent sign-in", Game.output.ToString());
    }

    [Fact]
    public void TheFirstRunSignsInAndChoosesTheQualityOnce()
    {
        // The first run signs in, saves firstRun=0 and picks low quality here; a later first-run
        // entry with a 1080 screen height picks high quality and saves it.
        Host host = Game.Start();
        Assert.Contains("[play games] sign-in: signed in", Game.output.ToString());
        Assert.False(GlobalData.IsHighQuality());
        Assert.Contains("firstRun=0", Game.Prefs());
        GlobalData.SetFirstRun(true);
        Screen.height = 1080;
        host.Do("garage");
        Assert.True(GlobalData.IsHighQuality());
        Assert.Contains("highQuality=1", Game.Prefs());
        // That entry leaves firstRun off again, so the next one signs in silently.
        Assert.Contains("silent sign-in", host.Do("garage"));
    }

    [Fact]
    public void TheFirstEntryReadsTheRemoteSettings()
    {
        // One short wait is enough for 0.3 and 0.5 to land in remoteSetting and promoBonusChance.
        Host host = Game.Start(remote: RemoteFile("0.3;0.5\n"));
        host.Do("wait 0.05");
        Assert.Equal(0.3f, Remote("remoteSetting"));
        Assert.Equal(0.5f, Remote("promoBonusChance"));
    }

    [Fact]
    public void BadRemoteFieldsLeaveTheirValuesAndLaterEntriesDoNotFetch()
    {
        // The defaults are 0.1 and 0; a bad or missing field keeps its default while the other
        // field is still read.
        foreach (string text in new[] { "x;0.25", "0.7;", " ;abc", "" })
        {
            Game.Start(remote: RemoteFile(text)).Do("wait 0.05");
            Assert.Equal(text == "0.7;" ? 0.7f : 0.1f, Remote("remoteSetting"));
            Assert.Equal(text == "x;0.25" ? 0.25f : 0f, Remote("promoBonusChance"));
        }
        // A second Host in the same process, without Game.Start, fetches nothing, so
        // promoBonusChance stays 0.
        Host later = new Host(RemoteFile("0.6;0.6"));
        later.LoadGarage();
        later.Do("wait 0.05");
        Assert.Equal(0f, Remote("promoBonusChance"));
    }

    [Fact]
    public void TheBonusPromotionPaysOnAReturnToTheGarage()
    {
        // Chance 1 offers the bonus promotion, but not on the first entry, only after a return.
        Host host = Game.Start("cash=5000", RemoteFile("0.1;1"));
        Assert.False(host.garage.promoBonusButton.activeSelf);
        host.Do("garage", "click promoBonusButton");
        Assert.True(host.garage.promoBonusPopup.activeSelf);
        Assert.Contains("URL opened: market://", host.Do("click promoBonusPopupOkButton"));
        // OK opens the store page and pays 3000, taking 5000 to 8000; once done, neither promotion
        // shows again.
        Assert.Equal(8000, GlobalData.GetCash());
        Assert.False(host.garage.promoBonusButton.activeSelf);
        Assert.Contains("promoDone=1", Game.Prefs());
        host.Do("garage");
        Assert.False(host.garage.promoBonusButton.activeSelf || host.garage.promoButton.activeSelf);
    }

    [Fact]
    public void ThePlainPromotionShowsWithAChanceOfZero()
    {
        // With the default chance 0 the plain promotion shows instead, also only after a return,
        // and pays nothing.
        Host host = Game.Start("cash=5000");
        Assert.False(host.garage.promoButton.activeSelf);
        host.Do("garage", "click promoButton", "click promoPopupCancelButton");
        Assert.False(host.garage.promoPopup.activeSelf);
        Assert.Contains("URL opened", host.Do("click promoButton", "click promoPopupOkButton"));
        Assert.Equal(5000, GlobalData.GetCash());
        Assert.False(host.garage.promoButton.activeSelf);
        Assert.Contains("promoDone=1", Game.Prefs());

        // With 4999 cash no promotion shows, while 5000 was enough.
        host = Game.Start("cash=4999");
        host.Do("garage");
        Assert.False(host.garage.promoButton.activeSelf);
    }

    [Fact]
    public void AdRewardsAddCashAndSave()
    {
        Host host = Game.Start("cash=100");
        // A failed reward changes nothing; a successful one adds 250, shows a message and saves.
        AdColonyHandler.v4vcResult(false, "cash", 250);
        Assert.Equal(100, GlobalData.GetCash());
        AdColonyHandler.v4vcResult(true, "cash", 250);
        Assert.Equal("You have won 250 cash!", host.garage.errorPopupText.text);
        Assert.Contains("cash=350", Game.Prefs());
        // The adOptions callback pays only for Finished, adding 400 to go from 350 to 750.
        ShowOptions ads = Game.Private<ShowOptions>(host.garage, "adOptions");
        ads.resultCallback(ShowResult.Skipped);
        ads.resultCallback(ShowResult.Finished);
        Assert.Equal(750, GlobalData.GetCash());
    }
}
