using UnityEngine;

/// <summary>
/// A car in the garage: its price, its stats as fractions 0..1 (current = base + bought upgrades),
/// its painted body and its licence plate.
/// </summary>
public class GarageCar : MonoBehaviour
{
    public int buyPrice;
    public float speedBaseValue;
    public float handlingBaseValue;
    public float brakingBaseValue;
    public float nitroBaseValue;
    public Renderer body;
    public UILabel plate;

    public float speedValue { get { return Current(speedBaseValue, UpgradeManager.EnUpgradeType.Speed); } }
    public float handlingValue { get { return Current(handlingBaseValue, UpgradeManager.EnUpgradeType.Handling); } }
    public float brakingValue { get { return Current(brakingBaseValue, UpgradeManager.EnUpgradeType.Braking); } }
    public float nitroValue { get { return Current(nitroBaseValue, UpgradeManager.EnUpgradeType.Nitro); } }

    public void SetColor(Color color)
    {
        body.materials[0].color = color;
    }

    public void SetNickname(string text)
    {
        plate.text = text;
    }

    private float Current(float baseValue, UpgradeManager.EnUpgradeType type)
    {
        return baseValue + UpgradeManager.Instance().GetStatBonus(name, type);
    }
}
