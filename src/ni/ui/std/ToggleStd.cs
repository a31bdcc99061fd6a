/*
 * Makes a uGUI Toggle usable as a debug-panel control. _init only sets a top-left pivot. The
 * caller builds its background and checkmark as child controls through addChild, then assigns them
 * as the Toggle's graphics. The layout methods forward to UIHelper with the cached RectTransform.
 */
using Application;
using UnityEngine;
using UnityEngine.UI;

namespace ni.ui.std
{
/// <summary>
/// A uGUI Toggle as a debug-panel control (UIHelper.createToggle); its background and checkmark graphics are added by the caller (targetGraphic, graphic).
/// </summary>
public class ToggleStd : Toggle, IControlStd
{
    public void _init()
    {
        // Pivot (0,1) makes setRectTransform place the toggle's top left corner.
        setPivot(new Vector2(0, 1));
    }

    RectTransform myRectTransform;
    /// <summary>
    /// Looks up the RectTransform once and reuses it for every later layout call.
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

    public void addChild(IControlStd control)
    {
        // Parents the control's object under the toggle, which is how the background and checkmark
        // graphics get into it.
        TransformUtils.addChild(gameObject, control.getGameObject());
    }

    public GameObject getGameObject()
    {
        return gameObject;
    }
}
}
