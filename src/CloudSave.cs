using System.Collections.Generic;
using 꿼;

/// <summary>
/// The saved game on the Play Games service: cash and owned cars, as the text "cash;car|car|…"
/// written through 꿞 like the settings.
/// </summary>
public static class CloudSave
{
    public static int cash;
    public static int carCount;
    public static List<string> cars = new List<string>();

    public static void Read(string data)
    {
        string[] parts = data.Split(new[] { ';' }, 2);
        cash = 꿞.꿼(parts[0], 0);
        cars = 꿞.꿲(parts.Length > 1 ? parts[1] : "");
        carCount = cars.Count;
    }

    public static string LocalData()
    {
        return 꿞.꿼(GlobalData.GetCash()) + ";" + 꿞.꿼(GlobalData.GetUnlockedCars());
    }

    /// <summary>Replaces the local cash and owned cars with the loaded saved game's, and saves.</summary>
    public static void Apply()
    {
        GlobalData.SetCash(cash);
        List<string> owned = GlobalData.GetUnlockedCars();
        owned.Clear();
        owned.AddRange(cars);
        GlobalData.SaveState();
    }
}
