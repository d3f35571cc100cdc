using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using GameCore;
using UnityEngine;
using 꿼;

/// <summary>
/// Plays the engine's part: builds the garage and race scenes as the editor would, runs frames,
/// carries out typed commands and prints what the screen shows. It holds no game logic.
/// </summary>
public class Host
{
    /// <summary>
    /// Seconds per simulated frame; "wait 0.12" runs ceil(0.12 / 0.05) = ceil(2.4) = 3 frames.
    /// </summary>
    public const float FrameTime = 0.05f;

    // Fields of each popup whose names begin with the popup's name sit under it.
    private static readonly string[] popups = { "upgradePopup", "errorPopup", "quitPopup", "promoBonusPopup", "promoPopup", "optionsPopup", "cloudPopup", "confirmPopup" };

    // The other panels and the fields under them.
    private static readonly Dictionary<string, string> panels = new Dictionary<string, string>
    {
        { "optionsPopup", "qualityButton qualityLabel soundButton soundLabel controlButton controlLabel" },
        { "cloudPopup", "localCashLabel localCarsLabel cloudCashLabel cloudCarsLabel" },
        { "gameModes", "singlePlayerButton multiplayerButton" },
        { "trackSelection", "track1Button track2Button" },
        { "settingSelection", "setting1Button setting2Button setting3Button" },
        { "multiplayerModes", "quickMatchButton inviteFriendButton" },
        { "carStatsPanel", "Speed Handling Braking Nitro" },
        { "Speed", "SpeedUpgradeValue" },
        { "Handling", "HandlingUpgradeValue" },
        { "Braking", "BrakingUpgradeValue" },
        { "Nitro", "NitroUpgradeValue" },
        { "nextButton", "nextButtonLabel" },
        { "backButton", "backButtonLabel backButtonIcon" },
        { "menuButtons", "optionsButton savedGamesButton leaderboardButton achievementsButton" },
        { "carBuyPanel", "CarBuyButton CarBuyPrice" },
        { "colors", "colorButtonTemplate OkColorButton CancelColorButton" },
        { "waitingPanel", "waitingLabel connectionFailedMessage waitingSpinner" },
    };

    /// <summary>
    /// Listed popups and panels start inactive, and because they are deactivated after parenting,
    /// every child under them also reads as inactive in hierarchy.
    /// </summary>
    private static readonly string[] hidden = popups.Concat(new[] { "colors", "promoButton", "promoBonusButton", "loadingScreen", "connectionFailedMessage" }).ToArray();
    /// <summary>
    /// Each name must match GuiInGarage fields for itself and for its Bar, Current and UpgradeValue
    /// objects, or a dictionary lookup in LoadGarage throws; these four also get a click forwarder
    /// though they do not end in "Button".
    /// </summary>
    private static readonly string[] stats = { "Speed", "Handling", "Braking", "Nitro" };

    /// <summary>
    /// Handed to every public string field of the garage.
    /// </summary>
    private readonly string remoteVariablesUrl;
    /// <summary>
    /// Field name to the object made for it; rebuilt by each LoadGarage and left as it is by
    /// LoadRace.
    /// </summary>
    private Dictionary<string, GameObject> objects;

    /// <summary>The garage screen while the garage is loaded, else null.</summary>
    public GuiInGarage garage;

    /// <summary>The opponent's car in an online race, else null.</summary>
    public RemoteCar opponent;

    /// <summary>
    /// Race heading text, set by LoadRace.
    /// </summary>
    private string race;

    public Host(string remoteVariablesUrl)
    {
        this.remoteVariablesUrl = remoteVariablesUrl;
    }

    public void LoadGarage()
    {
        // Clearing opponent makes the sync, opponent and move commands fall through to "unknown
        // command" while in the garage.
        PlayerLoop.Unload();
        opponent = null;
        objects = new Dictionary<string, GameObject>();
        garage = new GameObject("GuiInGarage").AddComponent<GuiInGarage>();
        // String fields get the URL and AudioClip fields a clip named after the field; neither
        // gets an entry in objects. Every other field gets a GameObject named after it, and the
        // field receives the UISprite or UILabel added to it when the field has that type, else
        // the GameObject itself.
        foreach (FieldInfo field in typeof(GuiInGarage).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (field.FieldType == typeof(string))
            {
                field.SetValue(garage, remoteVariablesUrl);
                continue;
            }
            if (field.FieldType == typeof(AudioClip))
            {
                field.SetValue(garage, new AudioClip { name = field.Name });
                continue;
            }
            GameObject go = objects[field.Name] = new GameObject(field.Name);
            object value = go;
            if (field.FieldType == typeof(UISprite))
            {
                value = go.AddComponent<UISprite>();
            }
            else if (field.FieldType == typeof(UILabel))
            {
                value = go.AddComponent<UILabel>();
            }
            // ColorUIButton derives from GuiEventForwarder, so the template counts as a button
            // too; fields ending in "Button" and the four stat names get a plain forwarder, which
            // is what Click and the printed button list look for.
            if (field.Name == "colorButtonTemplate")
            {
                go.AddComponent<ColorUIButton>();
            }
            else if (field.Name.EndsWith("Button") || stats.Contains(field.Name))
            {
                go.AddComponent<GuiEventForwarder>();
            }
            field.SetValue(garage, value);
        }
        // Only the colour panel gets a widget, 600 wide.
        objects["colors"].AddComponent<UIWidget>().width = 600;
        foreach (string name in objects.Keys)
        {
            // A field goes under a popup when its name starts with that popup's name and is
            // longer, so upgradePopup followed by any suffix sits under upgradePopup; a popup
            // never becomes its own child.
            string popup = popups.FirstOrDefault(p => name.StartsWith(p) && name != p);
            if (popup != null)
            {
                objects[name].transform.parent = objects[popup].transform;
            }
        }
        // Runs after the popup pass, so a name in both ends up under its panel; the entries nest,
        // e.g. SpeedUpgradeValue under Speed under carStatsPanel.
        foreach (KeyValuePair<string, string> panel in panels)
        {
            foreach (string name in panel.Value.Split(' '))
            {
                objects[name].transform.parent = objects[panel.Key].transform;
            }
        }
        foreach (string stat in stats)
        {
            // Each frame is 200 wide, the scale PrintGarage reports bar widths against ("/200").
            UISprite frame = new GameObject(stat + "Frame").AddComponent<UISprite>();
            frame.width = 200;
            frame.transform.parent = objects["carStatsPanel"].transform;
            objects[stat + "Bar"].transform.parent = frame.transform;
            objects[stat + "Current"].transform.parent = frame.transform;
        }
        foreach (string name in hidden)
        {
            objects[name].SetActive(false);
        }
        // GarageManager is added only once every field is filled, and one frame runs so the new
        // components have started before the first Print reads the selected car.
        new GameObject("GarageManager").AddComponent<GarageManager>();
        Frames(1);
    }

    /// <summary>
    /// Called from Frames when a frame reports a loaded scene; garage becomes null so Print shows
    /// the race and Click refuses, while objects stays as it was.
    /// </summary>
    private void LoadRace(string track)
    {
        PlayerLoop.Unload();
        garage = null;
        // Track "road1" in single player gives "road1, SinglePlayer".
        race = track + ", " + GameManager.GetGameType();
        if (GameManager.GetGameType() != GameManager.GameType.Multiplayer)
        {
            return;
        }
        // The opponent's parts are children of one car object; rotatePart starts at height 1,
        // which PrintOpponent shows as "1.00", and material 0 ("main") carries the brake intensity
        // while material 1 ("paint") carries the paint, matching the two index fields.
        GameObject car = new GameObject("RemoteCar");
        car.AddComponent<RtmPlayerSync>();
        opponent = car.AddComponent<RemoteCar>();
        opponent.left = Part(car, "left").transform;
        opponent.right = Part(car, "right").transform;
        opponent.tireLeft = Part(car, "tireLeft").transform;
        opponent.tireRight = Part(car, "tireRight").transform;
        opponent.rotatePart = Part(car, "rotatePart").transform;
        opponent.rotatePart.localPosition = new Vector3(0f, 1f, 0f);
        opponent.renderCamera = Part(car, "renderCamera").AddComponent<Camera>();
        opponent.bodyRender = car.AddComponent<Renderer>();
        opponent.bodyRender.materials = new[] { new Material { name = "main" }, new Material { name = "paint" } };
        opponent.mainMaterialIndex = 0;
        opponent.paintMaterialIndex = 1;
        opponent.nameLabel = Part(car, "nameLabel").AddComponent<UILabel>();
        opponent.nameLabel_rush = Part(car, "nameLabel_rush").AddComponent<UILabel>();
        opponent.shockWarn = Part(car, "shockWarn").AddComponent<AudioSource>();
        opponent.shockTarget = Part(car, "shockTarget");
        Frames(1);
    }

    private static GameObject Part(GameObject car, string name)
    {
        GameObject part = new GameObject(name);
        part.transform.parent = car.transform;
        return part;
    }

    /// <summary>Carries out one typed command, then prints the screen.</summary>
    public void Run(string line)
    {
        // Empty entries are dropped, so "click   okButton" leaves rest as "okButton"; a blank line
        // switches on "" and reaches the default case.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = string.Join(" ", words.Skip(1));
        switch (words.FirstOrDefault(""))
        {
            case "click":
                Click(rest);
                break;
            case "key":
                // KeyCode is parsed ignoring case, so "key escape" works; an unknown name throws
                // ArgumentException, which Program catches and reports.
                Input.Press(Enum.Parse<KeyCode>(rest, true));
                Frames(2);
                break;
            case "type":
                TouchScreenKeyboard keyboard = TouchScreenKeyboard.current;
                if (keyboard == null || keyboard.done)
                {
                    Console.WriteLine("no keyboard is open");
                    return;
                }
                // Cuts the left-trimmed line after "type " rather than using rest, so inner
                // spacing survives: "type  a" gives " a", and "type" alone gives "".
                keyboard.text = line.TrimStart().Length > 5 ? line.TrimStart().Substring(5) : "";
                keyboard.done = true;
                Frames(1);
                break;
            case "wait":
                Frames((int)Math.Ceiling(Number(rest) / FrameTime));
                break;
            case "garage":
                LoadGarage();
                break;
            case "sync" when opponent != null:
                // Every word between the command and the last is a flag name ORed in, and the last
                // word is the number; "sync 30" sends no flags, while a bare "sync" makes the last
                // word "sync" and throws FormatException.
                RtmPlayerSync.ft flags = 0;
                foreach (string flag in words.Skip(1).Take(words.Length - 2))
                {
                    flags |= Enum.Parse<RtmPlayerSync.ft>(flag);
                }
                opponent.GetComponent<RtmPlayerSync>().Deliver(flags, Number(words.Last()));
                Frames(1);
                break;
            case "opponent" when opponent != null:
                // A bare "opponent" has no words[1] and throws IndexOutOfRangeException, caught in
                // Program.
                꿈.Deliver(words[1], string.Join(" ", words.Skip(2)));
                Frames(1);
                break;
            case "move" when opponent != null:
                Vector3 position = opponent.transform.position;
                // DX moves along x and DZ along z; height is kept.
                opponent.transform.position = new Vector3(position.x + Number(words[1]), position.y, position.z + Number(words[2]));
                Frames(1);
                break;
            // Also reached by sync, opponent and move when no opponent exists; it returns without
            // printing.
            default:
                Console.WriteLine("unknown command: " + line);
                return;
        }
        Print();
    }

    private static float Number(string text)
    {
        // Invariant culture makes "0.5" parse the same on any locale; "0,5" throws
        // FormatException.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>Presses and releases a shown button, by field name or by colour name, as NGUI does.</summary>
    private void Click(string name)
    {
        GameObject button = null;
        if (garage != null)
        {
            // A field name is tried first, then the name of a colour bound to a ColorUIButton,
            // such as "red"; colour buttons without a bound colour never match.
            button = objects.ContainsKey(name) ? objects[name] : UnityEngine.Object.FindObjectsOfType<ColorUIButton>()
                .FirstOrDefault(b => b.GetColorDetail() != null && b.GetColorDetail().Name == name)?.gameObject;
        }
        // A label, an unknown name or a button inside a hidden popup is refused, as is every click
        // outside the garage, where button stays null.
        if (button == null || button.GetComponent<GuiEventForwarder>() == null || !button.activeInHierarchy)
        {
            Console.WriteLine("refused: no button \"" + name + "\" is shown");
            return;
        }
        // Press and release are both delivered before the frame runs, as OnPress(true) then
        // OnPress(false).
        button.SendMessage("OnPress", true);
        button.SendMessage("OnPress", false);
        Frames(1);
    }

    private void Frames(int count)
    {
        // Stops early once the game quits; a reported scene loads at once and the remaining frames
        // run in that scene.
        for (int i = 0; i < count && !Application.quit; i++)
        {
            string loaded = PlayerLoop.Frame(FrameTime);
            if (loaded != null)
            {
                LoadRace(loaded);
            }
        }
    }

    /// <summary>Prints what the screen shows.</summary>
    public void Print()
    {
        if (garage != null)
        {
            PrintGarage();
        }
        else
        {
            Console.WriteLine("== race on " + race + " ==");
            if (opponent != null)
            {
                PrintOpponent();
            }
        }
    }

    private void PrintGarage()
    {
        Func<GameObject, bool> isButton = o => o.GetComponent<GuiEventForwarder>() != null;
        List<GameObject> shown = objects.Values.Where(o => o.activeInHierarchy).ToList();
        Console.WriteLine("== " + garage.titleLabel.text + " ==  cash " + GlobalData.GetCash() + ", sound volume " + AudioListener.volume);
        Console.WriteLine("labels: " + string.Join(", ", shown.Select(o => o.GetComponent<UILabel>())
            .Where(l => l != null && l.text != "").Select(l => l.name + " \"" + l.text + "\"")));
        // "open" lists shown objects that are not buttons and whose field is typed GameObject, so
        // panels and popups, not sprites or labels; the spinner also shows its z rotation to whole
        // degrees.
        Console.WriteLine("open: " + string.Join(", ", shown.Where(o => !isButton(o) && typeof(GuiInGarage).GetField(o.name).FieldType == typeof(GameObject))
            .Select(o => o.name == "waitingSpinner" ? o.name + " at " + o.transform.localEulerAngles.z.ToString("0") + "°" : o.name)));
        Console.WriteLine("buttons: " + string.Join(", ", shown.Where(isButton).Select(o => o.name + Look(o.GetComponent<UISprite>()))));
        if (objects["colors"].activeInHierarchy)
        {
            Console.WriteLine("colour buttons: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<ColorUIButton>()
                .Where(b => b.GetColorDetail() != null).Select(b => b.GetColorDetail().Name)));
        }
        if (objects["loadingScreen"].activeInHierarchy)
        {
            Console.WriteLine("loading bar " + garage.loadingBar.width + " of 1280");
        }
        GarageCar car = GarageManager.Instance().GetSelectedCar();
        // An unowned car shows its buy price; the colour is named through Describe.
        Console.WriteLine("car: " + car.name + ", " + (GlobalData.GetUnlockedCars().Contains(car.name) ? "owned" : "locked, " + car.buyPrice)
            + ", colour " + Describe(car.body.materials[0].color) + ", plate \"" + car.plate.text + "\"");
        if (objects["carStatsPanel"].activeInHierarchy)
        {
            // Bar width is measured against its 200-wide frame, and Current's x position is
            // rounded to a whole number.
            Console.WriteLine("bars: " + string.Join(", ", stats.Select(s => s + " " + objects[s + "Bar"].GetComponent<UISprite>().width
                + "/200 base at " + objects[s + "Current"].transform.localPosition.x.ToString("0", CultureInfo.InvariantCulture))));
        }
        if (TouchScreenKeyboard.current != null && !TouchScreenKeyboard.current.done)
        {
            Console.WriteLine("keyboard open: \"" + TouchScreenKeyboard.current.text + "\"");
        }
    }

    private void PrintOpponent()
    {
        // Wheel and tyre angles are the x of each local rotation to one decimal; steering is the
        // left wheel's y rotation.
        Func<Vector3, string> angle = v => v.x.ToString("0.#", CultureInfo.InvariantCulture) + "°";
        Console.WriteLine("opponent: wheels " + angle(opponent.left.localEulerAngles) + " " + angle(opponent.right.localEulerAngles)
            + " steering " + opponent.left.localEulerAngles.y.ToString("0.#", CultureInfo.InvariantCulture) + "°"
            + ", tyres " + angle(opponent.tireLeft.localEulerAngles) + " " + angle(opponent.tireRight.localEulerAngles)
            + ", brake intensity " + opponent.bodyRender.materials[0].GetFloat("_Intensity")
            + ", paint " + Describe(opponent.bodyRender.materials[1].color)
            + ", labels \"" + opponent.nameLabel.text + "\" \"" + opponent.nameLabel_rush.text + "\""
            + ", shock target " + (opponent.shockTarget.activeSelf ? "shown" : "hidden")
            + ", camera " + (opponent.renderCamera.gameObject.activeSelf ? "on" : "off")
            + ", rotating part at height " + opponent.rotatePart.localPosition.y.ToString("0.00", CultureInfo.InvariantCulture));
    }

    private static string Look(UIWidget widget)
    {
        if (widget == null)
        {
            return "";
        }
        string sprite = (widget as UISprite).spriteName;
        // Gives "" for no sprite; otherwise a colour only when not white and the sprite name in
        // brackets when set, e.g. " red [icon]".
        return (widget.color == Color.white ? "" : " " + Describe(widget.color)) + (sprite == null ? "" : " [" + sprite + "]");
    }

    private static string Describe(Color color)
    {
        CarColor named = UpgradeManager.Instance().colors.FirstOrDefault(c => c.MainColor == color);
        // An exact match in the colour list gives its name, Color.green (not in the list) gives
        // "green", and anything else falls back to Color's own text.
        return named != null ? named.Name : color == Color.green ? "green" : color.ToString();
    }
}
