/*
 * Checks the Play Games buttons, the cloud save popups and the removal of the garage's listeners,
 * through Host commands and the lines the service prints. A prefs line of 'firstRun=0' starts a
 * test signed out, while a fresh start signs in, and 'wait' commands let the service's replies
 * arrive. Game.Start clears every static, so PlayGamesService.failing set in one test does not
 * carry into the next.
 */
using PlayGames;
using Xunit;

public class PlayGamesTests
{
    [Fact]
    public void TheSignInButtonSignsInAndOut()
    {
        Host host = Game.Start("firstRun=0");
        Assert.Contains("silent sign-in: not signed in", Game.output.ToString());
        // The sign-in reply needs the 0.5 s wait, after which the button sprite swaps between
        // SignIn and SignOut.
        Assert.Contains("sign-in: signed in", host.Do("click signInButton", "wait 0.5"));
        Assert.Equal("SignOut", host.garage.signInButton.spriteName);
        Assert.Contains("signed out", host.Do("click signInButton", "wait 0.5"));
        Assert.Equal("SignIn", host.garage.signInButton.spriteName);
    }

    [Fact]
    public void LeaderboardAndAchievementsShowWhenSignedIn()
    {
        Host host = Game.Start();
        Assert.Contains("leaderboard shown", host.Do("click leaderboardButton"));
        Assert.Contains("achievements shown", host.Do("click achievementsButton"));
    }

    [Fact]
    public void SignedOutTheMenuButtonsStartASignIn()
    {
        // Each button gets its own Game.Start, so every pass begins signed out; the click must
        // start a sign-in rather than show its screen or an error popup.
        foreach (string button in new[] { "leaderboardButton", "achievementsButton", "savedGamesButton" })
        {
            Host host = Game.Start("firstRun=0");
            string printed = host.Do("click " + button);
            Assert.Contains("sign-in: signed in", printed);
            Assert.DoesNotContain("shown", printed);
            Assert.False(host.garage.errorPopup.activeSelf);
        }
    }

    [Fact]
    public void ASaveIsFoundByALoadInALaterRun()
    {
        // Local data is 5000 cash and two owned cars, while the cloud starts empty, which the two
        // zero labels show.
        Host host = Game.Start("cash=5000 6=G6|CV6");
        GuiInGarage g = host.garage;
        host.Do("click savedGamesButton");
        Assert.Equal("Checking cloud, please wait...", g.errorPopupText.text);
        host.Do("wait 0.5");
        Assert.False(g.errorPopup.activeSelf);
        Assert.Equal(new[] { "0", "0", "5000", "2" }, new[] { g.cloudCashLabel.text, g.cloudCarsLabel.text, g.localCashLabel.text, g.localCarsLabel.text });
        host.Do("click cloudPopupSaveButton");
        Assert.Equal("Cloud data will be overwritten. Continue?", g.confirmPopupText.text);
        host.Do("click confirmPopupYesButton", "wait 0.5");
        Assert.Equal("Saved to cloud successfully!", g.errorPopupText.text);

        // keepFolder reuses the first run's folder so the save made above can be found; lowering
        // local cash and cars makes the load's restore of 5000 and both cars visible.
        host = Game.Start(keepFolder: true);
        GlobalData.SetCash(10);
        GlobalData.GetUnlockedCars().Remove("CV6");
        host.Do("click savedGamesButton", "wait 0.5", "click cloudPopupLoadButton");
        Assert.Equal("Local data will be overwritten. Continue?", host.garage.confirmPopupText.text);
        host.Do("click confirmPopupYesButton");
        Assert.Equal("Loaded from cloud successfully!", host.garage.errorPopupText.text);
        Assert.Equal("5000", host.garage.CashValue.text);
        Assert.Equal(new[] { "G6", "CV6" }, GlobalData.GetUnlockedCars());
        Assert.Contains("cash=5000", Game.Prefs());
    }

    [Fact]
    public void NoCancelAndBackChangeNothing()
    {
        Host host = Game.Start("cash=5000");
        host.Do("click savedGamesButton", "wait 0.5", "click cloudPopupCancelButton");
        host.Do("click savedGamesButton", "wait 0.5", "key Escape");
        host.Do("click savedGamesButton", "wait 0.5", "click cloudPopupLoadButton", "click confirmPopupNoButton");
        // Escape on the overwrite confirmation, even with a 1 s wait after it, must let no cloud
        // save through.
        host.Do("click savedGamesButton", "wait 0.5", "click cloudPopupSaveButton", "key Escape", "wait 1");
        Assert.False(host.garage.cloudPopup.activeSelf || host.garage.confirmPopup.activeSelf);
        Assert.Equal(5000, GlobalData.GetCash());
        Assert.DoesNotContain("cloud save", Game.output.ToString());
    }

    [Fact]
    public void ACloudFailureClosesBothPopups()
    {
        Host host = Game.Start();
        // Set after Start, since Start clears the statics.
        PlayGamesService.failing = true;
        host.Do("click savedGamesButton", "wait 0.5");
        Assert.False(host.garage.errorPopup.activeSelf);
        Assert.False(host.garage.cloudPopup.activeSelf);
    }

    [Fact]
    public void TheListenersAreRemovedWhenTheGarageIsLeft()
    {
        Host host = Game.Start();
        GuiInGarage left = host.garage;
        // 'garage' builds a new screen; a cloud result delivered afterwards may reach only the new
        // GuiInGarage, and an ad reward must be paid once, giving 5 from 0 cash.
        host.Do("garage");
        PlayServices.GetClient().LoadCloudData();
        host.Do("wait 0.5");
        Assert.False(left.cloudPopup.activeSelf);
        Assert.True(host.garage.cloudPopup.activeSelf);
        AdColonyHandler.v4vcResult(true, "cash", 5);
        Assert.Equal(5, GlobalData.GetCash());
    }
}
