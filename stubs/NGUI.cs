// Stand-in for NGUI, the UI toolkit: widgets hold what they show; nothing is drawn. A press reaches
// a button as NGUI delivers it, the message OnPress(bool isDown) sent to the pressed object.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int width = 100;
    public int height = 100;
}

public class UISprite : UIWidget
{
    public string spriteName;
}

public class UILabel : UIWidget
{
    public string text = "";
}

public static class NGUITools
{
    public static Vector2 screenSize { get { return new Vector2(Screen.width, Screen.height); } }
}
