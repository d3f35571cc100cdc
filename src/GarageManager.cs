using System.Collections.Generic;
using UnityEngine;
using 꿼;

/// <summary>
/// The garage's cars, one per skin of BookSetting's table, each painted with its saved colour and
/// plated with the player's name. Only the selected car is shown.
/// </summary>
public class GarageManager : MonoBehaviour
{
    // Skin, buy price, and base speed, handling, braking and nitro of each car; "G6" is the starter.
    private static readonly (string skin, int price, float speed, float handling, float braking, float nitro)[] carTable =
    {
        ("G6", 0, 0.30f, 0.35f, 0.30f, 0.25f),
        ("CV6", 5000, 0.35f, 0.40f, 0.35f, 0.30f),
        ("BRZ", 8000, 0.40f, 0.45f, 0.35f, 0.30f),
        ("STI", 12000, 0.45f, 0.50f, 0.40f, 0.35f),
        ("L", 16000, 0.45f, 0.45f, 0.45f, 0.40f),
        ("MUSCLE", 20000, 0.55f, 0.35f, 0.40f, 0.45f),
        ("MGT", 25000, 0.50f, 0.50f, 0.45f, 0.45f),
        ("m3", 30000, 0.55f, 0.55f, 0.50f, 0.45f),
        ("R", 40000, 0.60f, 0.55f, 0.55f, 0.50f),
        ("P", 50000, 0.65f, 0.60f, 0.55f, 0.55f),
        ("V", 60000, 0.70f, 0.60f, 0.60f, 0.60f),
    };

    private static GarageManager instance;
    private static bool inGarage = true;

    private List<GarageCar> cars = new List<GarageCar>();
    private int selected;

    public static GarageManager Instance()
    {
        return instance;
    }

    /// <summary>True on the game's first entry to the garage, until SetInGarage(false).</summary>
    public static bool InGarage()
    {
        return inGarage;
    }

    public static void SetInGarage(bool value)
    {
        inGarage = value;
    }

    private void Awake()
    {
        instance = this;
        foreach (var row in carTable)
        {
            GarageCar car = new GameObject(row.skin).AddComponent<GarageCar>();
            car.transform.parent = transform;
            car.buyPrice = row.price;
            car.speedBaseValue = row.speed;
            car.handlingBaseValue = row.handling;
            car.brakingBaseValue = row.braking;
            car.nitroBaseValue = row.nitro;
            car.body = car.gameObject.AddComponent<Renderer>();
            car.body.materials = new[] { new Material() };
            car.plate = new GameObject("plate").AddComponent<UILabel>();
            car.plate.transform.parent = car.transform;
            car.SetColor(UpgradeManager.Instance().GetColor(GlobalData.GetCarColor(row.skin)));
            car.SetNickname(GlobalData.GetPlayerName());
            cars.Add(car);
        }
    }

    /// <summary>Selects the chosen car, or the first one when the chosen skin is unknown.</summary>
    private void Start()
    {
        Select(System.Math.Max(0, cars.FindIndex(c => c.name == BookSetting.MyCarSkin)));
    }

    public GarageCar GetSelectedCar()
    {
        return cars[selected];
    }

    public void SelectNextCar()
    {
        Select((selected + 1) % cars.Count);
    }

    public void SelectPreviousCar()
    {
        Select((selected + cars.Count - 1) % cars.Count);
    }

    private void Select(int index)
    {
        selected = index;
        for (int i = 0; i < cars.Count; i++)
        {
            cars[i].gameObject.SetActive(i == index);
        }
    }
}
