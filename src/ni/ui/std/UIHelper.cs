using Application;
using UnityEngine;
using UnityEngine.UI;

namespace ni.ui.std
{
/// <summary>
/// Factories and layout helpers of the uGUI debug controls (the *Std classes), and the shared screen-space
/// canvas they are shown on. Each factory makes a new object with a RectTransform, adds the control and calls
/// its _init. Layout: positions and sizes are canvas pixels, anchors come from AlignmentStd presets.
/// </summary>
public static class UIHelper
{
    private static GameObject myCanvas;

    public static TextStd createText(string name)
    {
        TextStd text = createObject(name).AddComponent<TextStd>();
        text._init();
        return text;
    }

    public static ImageStd createImage(string name)
    {
        ImageStd image = createObject(name).AddComponent<ImageStd>();
        image._init();
        return image;
    }

    public static EmptyStd createEmpty(string name)
    {
        EmptyStd empty = new EmptyStd();
        empty._init(name);
        return empty;
    }

    public static ScrollRectStd createScrollRect(string name)
    {
        ScrollRectStd scrollRect = createObject(name).AddComponent<ScrollRectStd>();
        scrollRect._init();
        return scrollRect;
    }

    public static ScrollViewStd createScrollView(string name)
    {
        ScrollViewStd scrollView = createObject(name).AddComponent<ScrollViewStd>();
        scrollView._init();
        return scrollView;
    }

    public static ScrollbarStd createScrollbar(string name)
    {
        ScrollbarStd scrollbar = createObject(name).AddComponent<ScrollbarStd>();
        scrollbar._init();
        return scrollbar;
    }

    public static ToggleStd createToggle(string name)
    {
        ToggleStd toggle = createObject(name).AddComponent<ToggleStd>();
        toggle._init();
        return toggle;
    }

    /// <summary>A button with a plain background of the given colour.</summary>
    public static ButtonStd createSimpleButton(string name, Color color)
    {
        ButtonStd button = createObject(name).AddComponent<ButtonStd>();
        button._init(name, color);
        return button;
    }

    public static void setRectTransform(RectTransform rectTransform, Vector2 position, Vector2 size)
    {
        rectTransform.anchoredPosition = position;
        rectTransform.sizeDelta = size;
    }

    /// <summary>
    /// Insets from the anchor rectangle, both given as positive distances inwards:
    /// offsetMin (left, bottom) = min, offsetMax (right, top) = -max.
    /// </summary>
    public static void setRectTransformOffsets(RectTransform rectTransform, Vector2 offsetMin, Vector2 offsetMax)
    {
        rectTransform.offsetMin = offsetMin;
        rectTransform.offsetMax = new Vector2(-offsetMax.x, -offsetMax.y);
    }

    /// <summary>Sets the anchors of the preset (the anchored position is kept).</summary>
    public static void setAlignment(RectTransform rectTransform, AlignmentStd alignment)
    {
        int index = (int)alignment;
        int vertical = index / 4;   // Top, Middle, Bottom, Stretch
        int horizontal = index % 4; // Left, Center, Right, Stretch

        float minX;
        float maxX;
        switch (horizontal)
        {
            case 0: minX = 0f; maxX = 0f; break;
            case 1: minX = 0.5f; maxX = 0.5f; break;
            case 2: minX = 1f; maxX = 1f; break;
            default: minX = 0f; maxX = 1f; break;
        }

        float minY;
        float maxY;
        switch (vertical)
        {
            case 0: minY = 1f; maxY = 1f; break;
            case 1: minY = 0.5f; maxY = 0.5f; break;
            case 2: minY = 0f; maxY = 0f; break;
            default: minY = 0f; maxY = 1f; break;
        }

        rectTransform.anchorMin = new Vector2(minX, minY);
        rectTransform.anchorMax = new Vector2(maxX, maxY);
    }

    public static void setPivot(RectTransform rectTransform, Vector2 pivot)
    {
        rectTransform.pivot = pivot;
    }

    /// <summary>
    /// The screen-space overlay canvas the debug panels and uGUI prefabs are put on; made on first use
    /// (and again after a scene change destroyed it).
    /// </summary>
    public static GameObject getOrCreateCanvas()
    {
        if (myCanvas == null)
        {
            myCanvas = new GameObject("UICanvas");
            myCanvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            myCanvas.AddComponent<CanvasScaler>();
            myCanvas.AddComponent<GraphicRaycaster>();
        }
        return myCanvas;
    }

    /// <summary>
    /// Closes the window behind the screen shading: the screen fades to the shade, the window is destroyed,
    /// then the shade fades out (the reverse of WindowManager.openWindowWithShadingTween).
    /// </summary>
    public static void destroyWindowWithShadingTween(UIWindowBaseObject window)
    {
        Game2.Levels.createShadingTween(() =>
        {
            if (window != null)
            {
                window.destroy();
            }
            Game2.Levels.createUnshadingTween(0.5f);
        });
    }

    private static GameObject createObject(string name)
    {
        return new GameObject(name, typeof(RectTransform));
    }
}
}
