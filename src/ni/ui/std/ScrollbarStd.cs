/*
 * Makes a uGUI Scrollbar usable as a debug-panel control. _init gives it a top-left pivot and adds
 * a grey ImageStd as its target graphic. The layout methods forward to UIHelper with the cached
 * RectTransform, so positions and sizes follow the same rules as the other Std controls.
 */
using Application;
using UnityEngine;
using UnityEngine.UI;

namespace ni.ui.std
{
/// <summary>
/// A uGUI Scrollbar as a debug-panel control (UIHelper.createScrollbar), with a grey background image as its target graphic.
/// </summary>
public class ScrollbarStd : Scrollbar, IControlStd
{
    public void _init()
    {
        // With pivot (0,1) the anchoredPosition given to setRectTransform places the bar's top
        // left corner.
        setPivot(new Vector2(0, 1));

        ImageStd background = gameObject.AddComponent<ImageStd>();
        background.color = new Color(0.75f, 0.75f, 0.75f, 1);
        // The Scrollbar tints this graphic for its highlight and press states.
        targetGraphic = background;
    }

    RectTransform myRectTransform;
    /// <summary>
    /// Looks up the component on first use and keeps it for later calls.
    /// </summary>
    public RectTransform getRectTransform()
    {
        if (myRectTransform == null)
        {
            myRectTransform = GetComponent<RectTransform>();
        }

        return myRectTransform;
    }

    public void setRectTransform(Vector2 position, Vector2 size)
    {
        UIHelper.setRectTransform(getRectTransform(), position, size);
    }

    public void setAlignment(AlignmentStd alignment)
    {
        UIHelper.setAlignment(getRectTransform(), alignment);
    }

    public void setPivot(Vector2 pivot)
    {
        UIHelper.setPivot(getRectTransform(), pivot);
    }

    public GameObject getGameObject()
    {
        return gameObject;
    }
}
}
