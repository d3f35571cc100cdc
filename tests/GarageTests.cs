/*
 * Drives the garage screen through Host commands, each test from a fresh Game.Start, then checks
 * the GuiInGarage widgets, the GlobalData values and the PlayerPrefs file the host wrote. Prefs
 * are given as space-separated key=value pairs that Game.Start writes one per line, so each test's
 * starting cash decides which buys and upgrades it can afford. Host.Do returns only what its own
 * commands printed, which is how sounds and car state lines are checked.
 */
using UnityEngine;
using Xunit;

public class GarageTests
{
    [Fact]
    public void BrowsingShowsEachCarsStateAndWrapsRound()
    {
        // The expected colours pair the 1000 Speed price under the 1500 cash with one tint and,
        // after the move right, the 5000 CV6 price over it with a red buy button.
        Host host = Game.Start("cash=1500");
        GuiInGarage g = host.garage;
        Assert.Equal("G6", Game.Car().name);
        Assert.Equal("1500", g.CashValue.text);
        Assert.True(g.Speed.gameObject.activeInHierarchy);
        Assert.Equal("1000", g.SpeedUpgradeValue.text);
        Assert.Equal((Color)new Color32(157, 255, 0, 192), g.Speed.color);
        Assert.Equal(Color.black, g.nextButtonLabel.color);
        Assert.False(g.carBuyPanel.gameObject.activeSelf);
        Assert.Equal(60, g.SpeedBar.width);
        Assert.Equal(-40f, g.SpeedCurrent.transform.localPosition.x, 3);

        // Moving right selects CV6, which is not owned: the stat buttons hide, the buy panel shows
        // its price and the next button's label turns grey.
        host.Do("click CarRightButton");
        Assert.Equal("CV6", Game.Car().name);
        Assert.False(g.Speed.gameObject.activeSelf);
        Assert.True(g.carBuyPanel.gameObject.activeSelf);
        Assert.Equal("5000", g.CarBuyPrice.text);
        Assert.Equal((Color)new Color32(255, 0, 0, 192), g.CarBuyButton.color);
        Assert.Equal((Color)new Color32(128, 128, 128, 255), g.nextButtonLabel.color);
        Assert.Equal(70, g.SpeedBar.width);

        // The first left press returns to G6 and the second lands on V, so browsing left from G6
        // wraps round.
        host.Do("click CarLeftButton", "click CarLeftButton");
        Assert.Equal("V", Game.Car().name);
    }

    [Fact]
    public void BuyingALockedCarTakesItsPriceAndSaves()
    {
        // 6000 cash covers the 5000 CV6 price and leaves the 1000 asserted below.
        Host host = Game.Start("cash=6000");
        host.Do("click CarRightButton", "click CarBuyButton");
        Assert.True(host.garage.upgradePopup.activeSelf);
        Assert.Equal("Buy", host.garage.upgradePopupTitle.text);
        string printed = host.Do("click upgradePopupOkButton");
        Assert.Contains("[sound] buySound plays", printed);
        Assert.Contains("car: CV6, owned", printed);
        Assert.Equal(1000, GlobalData.GetCash());
        // Key 6 holds the owned cars joined by '|', here the starter G6 and then CV6.
        Assert.Contains("6=G6|CV6", Game.Prefs());
        Assert.Contains("cash=1000", Game.Prefs());
    }

    [Fact]
    public void BuyingIsRefusedOrCancelledWithoutCharge()
    {
        Host host = Game.Start("cash=6000");
        // The buy is dropped once through the popup's cancel button and once through Escape, and
        // neither may charge or unlock CV6.
        host.Do("click CarRightButton", "click CarBuyButton", "click upgradePopupCancelButton");
        host.Do("click CarBuyButton", "key Escape");
        Assert.False(host.garage.upgradePopup.activeSelf);
        Assert.Equal(6000, GlobalData.GetCash());
        Assert.DoesNotContain("CV6", GlobalData.GetUnlockedCars());

        // Three more right presses from CV6 reach L, where a buy click opens no popup even with
        // 6000 cash unspent.
        host.Do("click CarRightButton", "click CarRightButton", "click CarRightButton");
        Assert.Equal("L", Game.Car().name);
        host.Do("click CarBuyButton");
        Assert.False(host.garage.upgradePopup.activeSelf);
    }

    [Fact]
    public void UpgradingAStatTakesItsPriceAndWidensItsBar()
    {
        // Speed1 costs 1000: cash goes from 10000 to 9000, the bar grows from 60 to 70 and the
        // next price shown is 2500.
        Host host = Game.Start("cash=10000");
        host.Do("click Speed");
        Assert.Equal("Upgrade", host.garage.upgradePopupTitle.text);
        string printed = host.Do("click upgradePopupOkButton");
        Assert.Contains("[sound] buySound plays", printed);
        Assert.Equal(9000, GlobalData.GetCash());
        Assert.Equal(70, host.garage.SpeedBar.width);
        Assert.Equal("2500", host.garage.SpeedUpgradeValue.text);
        // Upgrades are saved under 'upgrades' as the car name, a colon and the upgrade id.
        Assert.Contains("upgrades=G6:Speed1", Game.Prefs());
    }

    [Fact]
    public void NoUpgradeIsOfferedAfterAStatsLastOne()
    {
        Host host = Game.Start("cash=100000");
        // Three Nitro upgrades in a row cost 8500 together; after the third none is left, so the
        // button hides and TryGetUpgrade finds nothing.
        host.Do("click Nitro", "click upgradePopupOkButton", "click Nitro", "click upgradePopupOkButton", "click Nitro", "click upgradePopupOkButton");
        Assert.Equal(100000 - 8500, GlobalData.GetCash());
        Assert.False(host.garage.Nitro.gameObject.activeSelf);
        string id = null;
        Assert.False(UpgradeManager.Instance().TryGetUpgrade("G6", UpgradeManager.EnUpgradeType.Nitro, ref id));
        Assert.Equal(0.55f, Game.Car().nitroValue, 3);
    }

    [Fact]
    public void AnUpgradeWithTooLittleCashChangesNothing()
    {
        // 900 cash is under the 1000 Speed1 price, so neither the button nor a direct Upgrade call
        // may take cash or raise speedValue from 0.3.
        Host host = Game.Start("cash=900");
        host.Do("click Speed");
        Assert.False(host.garage.upgradePopup.activeSelf);
        Assert.False(UpgradeManager.Instance().Upgrade("Speed1", Game.Car()));
        Assert.Equal(900, GlobalData.GetCash());
        Assert.Equal(0.3f, Game.Car().speedValue, 3);
    }

    [Fact]
    public void RecolouringChargesOnlyForANewColourItCanPay()
    {
        // Cash goes from 7000 to 1000, so red costs 6000 here; clicking a colour only previews it
        // on the body's first material until OK charges and saves it.
        Host host = Game.Start("cash=7000");
        host.Do("click colorsButton", "click red");
        Assert.Equal(UpgradeManager.Instance().GetColor("red"), Game.Car().body.materials[0].color);
        host.Do("click OkColorButton");
        Assert.False(host.garage.colors.activeSelf);
        Assert.Equal(1000, GlobalData.GetCash());
        Assert.Contains("G6=red", Game.Prefs());

        // Red again is the current colour and costs nothing; blue cannot be paid from 1000, so OK
        // leaves the panel open and cash unchanged, and Cancel brings red back.
        host.Do("click colorsButton", "click red", "click OkColorButton");
        host.Do("click blue", "click OkColorButton");
        Assert.True(host.garage.colors.activeSelf);
        Assert.Equal(1000, GlobalData.GetCash());
        host.Do("click CancelColorButton");
        Assert.Equal(UpgradeManager.Instance().GetColor("red"), Game.Car().body.materials[0].color);
    }

    [Fact]
    public void AnUnknownColourNamePaintsWhite()
    {
        // Key 16 stores skin=colour pairs; 'purple' names no known colour, and the body falls back
        // to white.
        Game.Start("16=G6=purple");
        Assert.Equal(Color.white, Game.Car().body.materials[0].color);
    }
}
