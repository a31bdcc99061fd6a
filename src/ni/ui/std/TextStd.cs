/*
 * Makes a uGUI Text usable as a debug-panel control. _init only sets a top-left pivot, and the
 * text settings remain the Text's own. The layout methods pass the cached RectTransform to
 * UIHelper, including offset insets, so that a text can fill a parent such as a button.
 */
using Application;
using UnityEngine;
using UnityEngine.UI;

namespace ni.ui.std
{
/// <summary>
/// A uGUI Text as a debug-panel control (UIHelper.createText); text, font, size, colour and alignment are the Text's own.
/// </summary>
public class TextStd : Text, IControlStd
{
    public void _init()
    {
        // Pivot (0,1) makes setRectTransform position the text's top left corner.
        setPivot(new Vector2(0, 1));
    }

    RectTransform myRectTransform;
    /// <summary>
    /// Caches the RectTransform on first call, so later layout calls skip GetComponent.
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

    public void setRectTransformOffsets(Vector2 offsetMin, Vector2 offsetMax)
    {
        // Both vectors are positive inward distances; UIHelper negates offsetMax itself.
        UIHelper.setRectTransformOffsets(getRectTransform(), offsetMin, offsetMax);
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
