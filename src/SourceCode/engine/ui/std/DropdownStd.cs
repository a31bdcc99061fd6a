/*
 * Builds a complete Unity Dropdown hierarchy in code: a caption label, an arrow image, and an
 * inactive scroll-view template holding a masked viewport, a content area with one toggle item
 * (background, checkmark, label) and a vertical scrollbar. When opened, the Dropdown base clones
 * that template, fills a copy of the item per option through itemText, and writes the selected
 * option into captionText. template, itemText and captionText are assigned only in _init, so _init
 * must run before the dropdown is shown. The layout helpers forward to UIHelper through a cached
 * RectTransform, and setCaptionText writes straight to the label.
 */
using Application;
using EditorEvents;
using UnityEngine;
using UnityEngine.UI;
using ni.utils.str;

namespace ni.ui.std
{
public class DropdownStd : Dropdown, IControlStd
{
    /// <summary>
    /// Resource paths are created once per class and resolved through Game2.Profile inside _init.
    /// </summary>
    private static readonly Str str_arrow = Str.create("Textures/ui/std/DropdownArrow");
    private static readonly Str str_check = Str.create("Textures/ui/std/CheckMark");

    /// <summary>
    /// Caption control; its Text component also becomes captionText, so the base Dropdown and
    /// setCaptionText change the same visible text.
    /// </summary>
    public TextStd label;

    public void _init()
    {
        setPivot(new Vector2(0, 1));

        label = UIHelper.createText("Label");
        TransformUtils.addChild(gameObject, label.gameObject);
        label.setAlignment(AlignmentStd.StretchStretch);
        // The 25 on the right matches the arrow's extent: centred 15 units left of the right edge
        // and 20 wide, the arrow reaches 25 units in from that edge.
        label.setRectTransformOffsets(new Vector2(10, 6), new Vector2(25, 7));
        label.color = new Color(0.25f, 0.25f, 0.25f, 1);
        label.font = FontStyleData.LoadFont(Str.create("Arial"));
        // captionText must be the Text component itself, because the base Dropdown writes the
        // selected option's text through it.
        captionText = label.gameObject.GetComponent<Text>();

        // Adds the dropdown's own background graphic on its GameObject.
        image = (Image)gameObject.AddComponent<ImageStd>();

        ImageStd arrow = UIHelper.createImage("Arrow");
        TransformUtils.addChild(gameObject, arrow.gameObject);
        arrow.setPivot(new Vector2(0.5f, 0.5f));
        arrow.setAlignment(AlignmentStd.MiddleRight);
        arrow.setRectTransform(new Vector2(-15, 0), new Vector2(20, 20));
        arrow.sprite = Game2.Profile.getResource<Sprite>(str_arrow).getValue();
        image = arrow;

        // The template stays inactive; the Dropdown clones and activates a copy on open, and it
        // needs a Toggle somewhere under the template to use as the item prototype.
        ScrollRectStd template = UIHelper.createScrollRect("Template");
        template.scrollSensitivity = 15;
        TransformUtils.addChild(gameObject, template.gameObject);
        template.setPivot(new Vector2(0.5f, 1));
        template.setAlignment(AlignmentStd.BottomStretch);
        // With a top-centre pivot and bottom-stretch anchors, the 150-high list hangs from the
        // dropdown's bottom edge at full width.
        template.setRectTransform(new Vector2(0, 2), new Vector2(0, 150));
        template.gameObject.SetActive(false);
        template.horizontal = false;
        template.movementType = ScrollRect.MovementType.Clamped;
        // The scrollbar hides itself and the viewport widens whenever all items fit inside the
        // 150-unit height.
        template.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;

        ImageStd viewport = UIHelper.createImage("Viewport");
        template.addChild(viewport);
        viewport.setAlignment(AlignmentStd.StretchStretch);
        // The 18 on the right reserves the strip used by the 20-wide scrollbar; under
        // AutoHideAndExpandViewport the ScrollRect sizes the viewport itself while the bar is
        // hidden.
        viewport.setRectTransformOffsets(new Vector2(0, 0), new Vector2(18, 0));
        // The Mask clips the items to the viewport rectangle, using the viewport's ImageStd as its
        // graphic.
        Mask mask = viewport.gameObject.AddComponent<Mask>();
        template.viewport = viewport.getRectTransform();
        template.verticalScrollbarSpacing = -3;

        EmptyStd content = UIHelper.createEmpty("Content");
        viewport.addChild(content);
        content.setPivot(new Vector2(0.5f, 1));
        content.setAlignment(AlignmentStd.TopStretch);
        // The content starts 28 high; it is anchored to the top so it grows downward from the
        // viewport's top edge.
        content.setRectTransform(new Vector2(0, 0), new Vector2(0, 28));
        template.content = content.getRectTransform();

        // This single item is the prototype copied once per option; its Toggle marks which option
        // is the current value.
        ToggleStd item = UIHelper.createToggle("Item");
        content.addChild(item);
        item.setPivot(new Vector2(0.5f, 0.5f));
        item.setAlignment(AlignmentStd.MiddleStretch);
        item.setRectTransform(new Vector2(0, 0), new Vector2(0, 20));

        ImageStd itemBackground = UIHelper.createImage("Item Background");
        item.addChild(itemBackground);
        itemBackground.setPivot(new Vector2(0.5f, 0.5f));
        itemBackground.setAlignment(AlignmentStd.StretchStretch);
        itemBackground.setRectTransformOffsets(new Vector2(0, 0), new Vector2(0, 0));
        item.targetGraphic = itemBackground;
        item.isOn = true;

        ImageStd itemCheckmark = UIHelper.createImage("Item Checkmark");
        item.addChild(itemCheckmark);
        itemCheckmark.setPivot(new Vector2(0.5f, 0.5f));
        itemCheckmark.setAlignment(AlignmentStd.MiddleLeft);
        itemCheckmark.setRectTransform(new Vector2(10, 0), new Vector2(20, 20));
        itemCheckmark.sprite = Game2.Profile.getSharedResource<Sprite>(str_check).getValue();
        // The checkmark is the Toggle's graphic, so it shows only on the item whose toggle is on.
        item.graphic = (Graphic)itemCheckmark;

        TextStd itemLabel = UIHelper.createText("Item Label");
        itemLabel.color = new Color(0.25f, 0.25f, 0.25f, 1);
        itemLabel.font = FontStyleData.LoadFont(Str.create("Arial"));
        // Each cloned item gets its option's text written into itemText, replacing this string.
        itemLabel.text = "Option A";
        item.addChild(itemLabel);
        itemLabel.setPivot(new Vector2(0.5f, 0.5f));
        itemLabel.setAlignment(AlignmentStd.StretchStretch);
        // A left offset of 20 clears the checkmark, which is centred 10 units from the left and 20
        // wide, so it spans 0 to 20.
        itemLabel.setRectTransformOffsets(new Vector2(20, 1), new Vector2(10, 2));

        ScrollbarStd scrollbar = UIHelper.createScrollbar("Scrollbar");
        template.addChild(scrollbar);
        scrollbar.setPivot(new Vector2(1, 1));
        scrollbar.setAlignment(AlignmentStd.StretchRight);
        scrollbar.setRectTransform(new Vector2(0, 0), new Vector2(20, 0));
        // The scrollbar starts inactive; because it is the template's verticalScrollbar, the
        // ScrollRect decides when to show it.
        scrollbar.gameObject.SetActive(false);
        template.verticalScrollbar = scrollbar;

        // These two assignments connect the built hierarchy to the Dropdown base; without them it
        // has no list to clone and no item text to fill.
        this.template = template.getRectTransform();
        this.itemText = itemLabel;
    }

    /// <summary>
    /// Only sets the label; a later value change in the base Dropdown replaces it with the selected
    /// option's text.
    /// </summary>
    public void setCaptionText(string captionText)
    {
        label.text = captionText;
    }

    RectTransform myRectTransform;
    /// <summary>
    /// Lazily cached, like the other controls' RectTransform lookups.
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

    public void addChild(IControlStd control)
    {
        TransformUtils.addChild(gameObject, control.getGameObject());
    }

    public GameObject getGameObject()
    {
        return gameObject;
    }
}
}
