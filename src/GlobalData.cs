/*
 * Static fields mirror PlayerPrefs keys of the same names: the static constructor reads each once
 * with a fallback, and SaveState writes all eight back, so setter changes live only in memory
 * until SaveState runs. Car, colour, chosen-car and name accessors pass straight through to
 * BookSetting, whose own Save ends SaveState.
 */
using System.Collections.Generic;
using UnityEngine;
using 꿼;

/// <summary>
/// The player's saved state. Owned cars, their colours, the chosen car and the name are
/// BookSetting's; cash, sound, quality, control, online wins, the promotion, the first-run flag and
/// the bought upgrades are kept here, read from PlayerPrefs at first use and written by SaveState.
/// </summary>
public static class GlobalData
{
    private static int cash;
    private static float soundVolume;
    private static bool highQuality;
    private static bool autoControl;
    private static int onlineWins;
    private static bool promoDone;
    private static bool firstRun;
    // Entries are "car:upgrade", such as "G6:Speed1".
    private static List<string> upgrades;

    static GlobalData()
    {
        // Fallbacks are 0 cash, volume 1 and false flags except firstRun, which starts true, so an
        // empty prefs file reads as a first run at full volume; a flag is true only when it reads
        // as exactly 1.
        cash = 꿞.꿼(PlayerPrefs.GetString("cash"), 0);
        soundVolume = 꿞.꿼(PlayerPrefs.GetString("soundVolume"), 1f);
        highQuality = 꿞.꿼(PlayerPrefs.GetString("highQuality"), 0) == 1;
        autoControl = 꿞.꿼(PlayerPrefs.GetString("autoControl"), 0) == 1;
        onlineWins = 꿞.꿼(PlayerPrefs.GetString("onlineWins"), 0);
        promoDone = 꿞.꿼(PlayerPrefs.GetString("promoDone"), 0) == 1;
        firstRun = 꿞.꿼(PlayerPrefs.GetString("firstRun"), 1) == 1;
        upgrades = 꿞.꿲(PlayerPrefs.GetString("upgrades"));
    }

    public static void SaveState()
    {
        PlayerPrefs.SetString("cash", 꿞.꿼(cash));
        PlayerPrefs.SetString("soundVolume", 꿞.꿼(soundVolume));
        PlayerPrefs.SetString("highQuality", 꿞.꿼(highQuality ? 1 : 0));
        PlayerPrefs.SetString("autoControl", 꿞.꿼(autoControl ? 1 : 0));
        PlayerPrefs.SetString("onlineWins", 꿞.꿼(onlineWins));
        PlayerPrefs.SetString("promoDone", 꿞.꿼(promoDone ? 1 : 0));
        PlayerPrefs.SetString("firstRun", 꿞.꿼(firstRun ? 1 : 0));
        PlayerPrefs.SetString("upgrades", 꿞.꿼(upgrades));
        // BookSetting is saved in the same call, so owned cars, colours and the name persist
        // together with the values above.
        BookSetting.Save();
    }

    public static int GetCash() { return cash; }
    public static void SetCash(int value) { cash = value; }
    public static float GetSoundVolume() { return soundVolume; }
    public static void SetSoundVolume(float value) { soundVolume = value; }
    public static bool IsHighQuality() { return highQuality; }
    public static void SetHighQuality(bool value) { highQuality = value; }
    public static bool IsAutoControl() { return autoControl; }
    public static void SetAutoControl(bool value) { autoControl = value; }
    public static int GetOnlineWins() { return onlineWins; }
    public static bool IsPromoDone() { return promoDone; }
    public static void SetPromoDone(bool value) { promoDone = value; }
    public static bool IsFirstRun() { return firstRun; }
    public static void SetFirstRun(bool value) { firstRun = value; }

    /// <summary>The owned cars; the starter "G6" is always among them.</summary>
    public static List<string> GetUnlockedCars()
    {
        // G6 is added whenever it is missing, so even after CloudSave.Apply clears the returned
        // list and refills it without G6, the next call puts the starter back.
        if (!BookSetting.BoughtCarSkins.Contains("G6"))
        {
            BookSetting.BoughtCarSkins.Add("G6");
        }
        return BookSetting.BoughtCarSkins;
    }

    public static string GetCarColor(string car) { return BookSetting.GetCarSkinColor(car); }
    public static void SetCarColor(string car, string color) { BookSetting.AddToDictionary(car, color); }
    public static void SetChosenCar(string car) { BookSetting.MyCarSkin = car; }
    public static string GetPlayerName() { return BookSetting.MyPlayerName; }
    public static void SetPlayerName(string name) { BookSetting.MyPlayerName = name; }

    /// <summary>
    /// Entries are matched as "car:upgrade"; AddUpgrade does not check for an existing entry, and
    /// UpgradeManager only offers levels the car does not yet hold.
    /// </summary>
    public static bool HasUpgrade(string car, string upgrade) { return upgrades.Contains(car + ":" + upgrade); }
    public static void AddUpgrade(string car, string upgrade) { upgrades.Add(car + ":" + upgrade); }
}
