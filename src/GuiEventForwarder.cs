using UnityEngine;

/// <summary>
/// Sits on every button and hands NGUI's press of it to the listeners the screen added.
/// </summary>
public class GuiEventForwarder : MonoBehaviour
{
    public delegate void ClickHandler(bool isDown);

    private static GuiEventForwarder active;

    private ClickHandler listeners;

    /// <summary>The forwarder whose press is being handled, so that one handler can serve many buttons.</summary>
    public static GuiEventForwarder GetActive()
    {
        return active;
    }

    public void AddClickListener(ClickHandler handler)
    {
        listeners += handler;
    }

    // NGUI sends this to the pressed object, with true on press and false on release.
    private void OnPress(bool isDown)
    {
        GuiEventForwarder previous = active;
        active = this;
        if (listeners != null)
        {
            listeners(isDown);
        }
        active = previous;
    }
}

/// <summary>A colour button: it carries the colour it stands for.</summary>
public class ColorUIButton : GuiEventForwarder
{
    private CarColor colorDetail;

    public void BindColorDetail(CarColor color)
    {
        colorDetail = color;
    }

    public CarColor GetColorDetail()
    {
        return colorDetail;
    }

    public void OnClicked(ClickHandler handler)
    {
        AddClickListener(handler);
    }
}
