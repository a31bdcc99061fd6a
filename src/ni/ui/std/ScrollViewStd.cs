using UnityEngine;
using UnityEngine.UI;

namespace ni.ui.std
{
/// <summary>
/// A scroll view (UIHelper.createScrollView): a ScrollRect with a masked "Viewport" filling it and a "Content"
/// anchored at the viewport's top left. addContent puts a control into the content and grows the content
/// so that the control fits, which is the area the ScrollRect scrolls over.
/// </summary>
public class ScrollViewStd : ScrollRectStd
{
    private EmptyStd myContent;

    public new void _init()
    {
        base._init();

        ImageStd background = gameObject.AddComponent<ImageStd>();
        background.color = new Color(0.3f, 0.3f, 0.3f, 1);

        ImageStd viewportImage = UIHelper.createImage("Viewport");
        addChild(viewportImage);
        viewportImage.setAlignment(AlignmentStd.StretchStretch);
        viewportImage.setRectTransformOffsets(new Vector2(0, 0), new Vector2(0, 0));
        viewportImage.gameObject.AddComponent<Mask>();
        viewport = viewportImage.getRectTransform();

        myContent = UIHelper.createEmpty("Content");
        viewportImage.addChild(myContent);
        myContent.setAlignment(AlignmentStd.TopLeft);
        myContent.setRectTransform(new Vector2(0, 0), new Vector2(0, 0));
        content = myContent.getRectTransform();
    }

    public void addContent(IControlStd control)
    {
        myContent.addChild(control);

        // the control's right and bottom edges, measured from the content's top left corner
        RectTransform rt = control.getRectTransform();
        Rect rect = rt.rect;
        Vector2 position = rt.anchoredPosition;
        float right = position.x + (1 - rt.pivot.x) * rect.width;
        float bottom = -position.y + rt.pivot.y * rect.height;

        RectTransform contentRect = myContent.getRectTransform();
        Vector2 size = contentRect.sizeDelta;
        contentRect.sizeDelta = new Vector2(Mathf.Max(size.x, right), Mathf.Max(size.y, bottom));
    }
}
}
