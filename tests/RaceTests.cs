/*
 * Walks the garage's screens from car selection into a race, single player and online, then checks
 * the opponent's car as sync, move and opponent commands drive it. OnlineRace gives the common
 * start: a signed-in fresh run taken through multiplayer to quick match, with 2.5 s for the room
 * to connect and the race to load. Loading, room replies and animations advance only across 'wait'
 * commands, so the waits set what each assert can see.
 */
using System;
using PlayGames;
using UnityEngine;
using Xunit;

public class RaceTests
{
    private static Host OnlineRace()
    {
        Host host = Game.Start();
        host.Do("click nextButton", "click multiplayerButton", "click nextButton", "click nextButton", "wait 2.5");
        return host;
    }

    [Fact]
    public void ASinglePlayerRaceLoadsRoad1()
    {
        Host host = Game.Start("cash=0");
        GuiInGarage g = host.garage;
        // Next on the unowned CV6 leaves the title at CAR SELECTION; back on G6 it moves on to
        // mode selection, where the car arrows hide and back shows.
        host.Do("click CarRightButton", "click nextButton");
        Assert.Equal("CAR SELECTION", g.titleLabel.text);
        host.Do("click CarLeftButton", "click nextButton");
        Assert.Equal("GAME MODE SELECTION", g.titleLabel.text);
        Assert.True(g.backButton.gameObject.activeSelf);
        Assert.False(g.CarLeftButton.gameObject.activeSelf);
        host.Do("click nextButton");
        Assert.True(g.loadingScreen.activeSelf);
        Assert.False(g.signInButton.gameObject.activeSelf);
        // The loading bar must widen during the 0.3 s wait, and within another second road1 has
        // loaded and the garage is gone.
        int width = g.loadingBar.width;
        host.Do("wait 0.3");
        Assert.True(g.loadingBar.width > width);
        Assert.Contains("== race on road1, SinglePlayer ==", host.Do("wait 1"));
        Assert.Null(host.garage);
        // The raced car is saved under key 8.
        Assert.Contains("8=G6", Game.Prefs());
    }

    [Fact]
    public void AnOnlineRaceStartsWhenTheRoomConnects()
    {
        Host host = Game.Start();
        GuiInGarage g = host.garage;
        host.Do("click nextButton", "click multiplayerButton", "click nextButton");
        Assert.Equal("MULTIPLAYER", g.titleLabel.text);
        // Quick match is the default online choice, printed as variant 1; while searching the back
        // button reads CANCEL and the spinner turns on each wait.
        string searching = host.Do("click nextButton");
        Assert.Contains("quick match, variant 1", searching);
        Assert.Equal("CANCEL", g.backButtonLabel.text);
        Assert.Equal("Searching for an opponent...", g.waitingLabel.text);
        float angle = g.waitingSpinner.transform.localEulerAngles.z;
        host.Do("wait 0.5");
        Assert.NotEqual(angle, g.waitingSpinner.transform.localEulerAngles.z);
        Assert.Contains("== race on road1, Multiplayer ==", host.Do("wait 2"));
        Assert.NotNull(host.opponent);

        // After 'garage' returns to a new screen, picking inviteFriendButton before next waits for
        // a friend rather than searching.
        host.Do("garage", "click nextButton", "click multiplayerButton", "click nextButton", "click inviteFriendButton", "click nextButton");
        Assert.Equal("Waiting for your friend to accept...", host.garage.waitingLabel.text);
    }

    [Fact]
    public void OnlineNeedsASignIn()
    {
        // Signed out, the third next stays on GAME MODE SELECTION and shows a warning instead.
        Host host = Game.Start("firstRun=0");
        host.Do("click nextButton", "click multiplayerButton", "click nextButton");
        Assert.Equal("Warning", host.garage.errorPopupTitle.text);
        Assert.True(host.garage.errorPopup.activeSelf);
        Assert.Equal("GAME MODE SELECTION", host.garage.titleLabel.text);
    }

    [Fact]
    public void AFailedRoomShowsOnlyWhileWaiting()
    {
        Host host = Game.Start();
        GuiInGarage g = host.garage;
        // With the service failing the room fails, the failure message shows and the spinner
        // stops.
        PlayGamesService.failing = true;
        host.Do("click nextButton", "click multiplayerButton", "click nextButton", "click nextButton", "wait 1.5");
        Assert.True(g.connectionFailedMessage.activeInHierarchy);
        Assert.False(g.waitingSpinner.activeSelf);

        PlayGamesService.failing = false;
        // With the service working again, back then next starts a new search, and back while it
        // waits cancels it: the room is left, the late failure reply is printed, yet the screen
        // stays on MULTIPLAYER with no failure message.
        host.Do("click backButton", "click nextButton");
        string cancelled = host.Do("click backButton", "wait 1.5");
        Assert.Contains("left the room", cancelled);
        Assert.Contains("room failed", cancelled);
        Assert.Equal("MULTIPLAYER", g.titleLabel.text);
        Assert.False(g.connectionFailedMessage.activeSelf);
        Assert.NotNull(host.garage);
    }

    [Fact]
    public void TheOpponentsCarFollowsTheSyncedState()
    {
        Host host = OnlineRace();
        RemoteCar car = host.opponent;
        Assert.False(car.renderCamera.gameObject.activeSelf);
        // Two different sync payloads set _Intensity on the first body material to 3 and then 0,
        // the second also showing the shock target.
        host.Do("sync 꿲 0");
        Assert.Equal(3f, car.bodyRender.materials[0].GetFloat("_Intensity"));
        host.Do("sync 뀀 0");
        Assert.Equal(0f, car.bodyRender.materials[0].GetFloat("_Intensity"));
        Assert.True(car.shockTarget.activeSelf);

        // The first details set the second body material to red and nameLabel to Bob; the second
        // set appears only on nameLabel_rush after a further 3 s.
        host.Do("opponent red Bob", "wait 3", "opponent blue Ann");
        Assert.Equal(UpgradeManager.Instance().GetColor("red"), car.bodyRender.materials[1].color);
        Assert.Equal("Bob", car.nameLabel.text);
        host.Do("wait 3");
        Assert.Equal("Ann", car.nameLabel_rush.text);

        // Moving 0.1 forward rolls the wheel parts 20 degrees about x, and moving 0.1 back returns
        // them to 0.
        host.Do("move 0 0.1");
        Assert.Equal(20f, car.left.localEulerAngles.x, 2);
        Assert.Equal(20f, car.tireRight.localEulerAngles.x, 2);
        host.Do("move 0 -0.1");
        Assert.Equal(0f, car.tireLeft.localEulerAngles.x, 2);

        // A steering value of 30 is reached over time: just after the sync the front part is
        // partly turned, and 2 s later it sits at 30.
        host.Do("sync 30");
        float turned = car.left.localEulerAngles.y;
        Assert.InRange(turned, 0.1f, 29f);
        host.Do("wait 2");
        Assert.Equal(30f, car.right.localEulerAngles.y, 0);
        host.Do("move 0 0.1", "move 0 0.1", "move 0 0.1", "move 0 0.1", "move 0 0.1", "move 0 0.1");
        Assert.Equal(60f, car.tireLeft.localEulerAngles.x, 2);

        // With the car turned 90 degrees, rotatePart bobs between about 0.5 and 1.5 in local y
        // over 2.5 s while its world rotation stays zero.
        car.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
        float low = 9f, high = -9f;
        for (int i = 0; i < 50; i++)
        {
            host.Do("wait 0.05");
            low = Math.Min(low, car.rotatePart.localPosition.y);
            high = Math.Max(high, car.rotatePart.localPosition.y);
            Assert.Equal(Vector3.zero, car.rotatePart.eulerAngles);
        }
        Assert.InRange(low, 0.5f, 0.55f);
        Assert.InRange(high, 1.45f, 1.5f);
    }

    [Fact]
    public void TheShockWarningSoundsOnRisingEdgesOnly()
    {
        Host host = OnlineRace();
        // The first payload twice, a sync of only 0, then a sync holding it again: two sounds are
        // expected, one for each time it appears after being absent.
        string printed = host.Do("sync 꿺 0", "sync 꿺 0", "wait 1", "sync 0", "sync 꿺 꿲 0");
        Assert.Equal(2, printed.Split("[sound] shockWarn plays").Length - 1);
    }
}
