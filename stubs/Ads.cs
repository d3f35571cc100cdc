// Stand-ins for the ad networks (Chartboost, Unity Ads, AdMob, AdColony): no ad is ever shown, and
// no reward is raised by them; only a test's own call raises one.
using System;

namespace ChartboostSDK
{
    public enum CBLocation
    {
        HomeScreen,
        GameOver,
    }

    public static class Chartboost
    {
        public static void cacheInterstitial(CBLocation location) { }
        public static void cacheRewardedVideo(CBLocation location) { }
        public static bool isAnyViewVisible() { return false; }
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished,
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static void Initialize(string gameId, bool testMode) { }
    }
}

public static class AdmobHandler
{
    public static void Initialize() { }
}

public static class AdColonyHandler
{
    /// <summary>A rewarded video's result: success, currency and amount.</summary>
    public static Action<bool, string, int> v4vcResult;
}
