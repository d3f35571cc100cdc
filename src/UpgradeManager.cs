using System.Collections.Generic;
using UnityEngine;

public class CarColor
{
    public string Name;
    public Color MainColor;

    public CarColor(string name, Color mainColor)
    {
        Name = name;
        MainColor = mainColor;
    }
}

/// <summary>
/// The car colours and the stat upgrades. Every stat has the same levels: an upgrade's id is the
/// stat and its level, such as "Speed2", and a car buys the levels in order.
/// </summary>
public class UpgradeManager
{
    public enum EnUpgradeType
    {
        Speed = 0,
        Handling = 1,
        Braking = 2,
        Nitro = 3,
    }

    // Price and stat step of each level, level 1 first.
    private static readonly int[] levelPrices = { 1000, 2500, 5000 };
    private static readonly float[] levelSteps = { 0.05f, 0.1f, 0.15f };

    private static UpgradeManager instance;

    /// <summary>One per colour name that BookSetting's skin table uses.</summary>
    public List<CarColor> colors = new List<CarColor>
    {
        new CarColor("white", Color.white),
        new CarColor("blue", new Color32(30, 70, 200, 255)),
        new CarColor("blue2", new Color32(90, 170, 255, 255)),
        new CarColor("red", new Color32(210, 20, 20, 255)),
        new CarColor("yellow", new Color32(250, 210, 0, 255)),
        new CarColor("black", Color.black),
    };

    public static UpgradeManager Instance()
    {
        if (instance == null)
        {
            instance = new UpgradeManager();
        }
        return instance;
    }

    /// <summary>The colour of that name; white for an unknown name.</summary>
    public Color GetColor(string colorName)
    {
        CarColor color = colors.Find(c => c.Name == colorName);
        return color == null ? Color.white : color.MainColor;
    }

    /// <summary>The next level of that stat that the car has not bought; false when none is left.</summary>
    public bool TryGetUpgrade(string car, EnUpgradeType type, ref string id)
    {
        for (int level = 1; level <= levelPrices.Length; level++)
        {
            if (!GlobalData.HasUpgrade(car, type.ToString() + level))
            {
                id = type.ToString() + level;
                return true;
            }
        }
        return false;
    }

    public int GetUpgradePrice(string id)
    {
        return levelPrices[Level(id) - 1];
    }

    /// <summary>With enough cash, takes the price and records the upgrade, which raises the car's stat.</summary>
    public bool Upgrade(string id, GarageCar car)
    {
        int price = GetUpgradePrice(id);
        if (GlobalData.GetCash() < price)
        {
            return false;
        }
        GlobalData.SetCash(GlobalData.GetCash() - price);
        GlobalData.AddUpgrade(car.name, id);
        return true;
    }

    /// <summary>What the car's bought levels of that stat add to its base value.</summary>
    public float GetStatBonus(string car, EnUpgradeType type)
    {
        float bonus = 0f;
        for (int level = 1; level <= levelSteps.Length; level++)
        {
            if (GlobalData.HasUpgrade(car, type.ToString() + level))
            {
                bonus += levelSteps[level - 1];
            }
        }
        return bonus;
    }

    private static int Level(string id)
    {
        return id[id.Length - 1] - '0';
    }
}
