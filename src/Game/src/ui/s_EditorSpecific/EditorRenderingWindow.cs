/*
 * Runs the rendering side window, a folding stack that shows the renderer and hue panels for the
 * single selected entity. Its position is kept in LevelEditorConfig under two keys. The position
 * is read on creation and written back at once, then saved again on every drag and every
 * ResetPosition call.
 */
using Application;
using Game;
using Editor.Panels;
using ni.ui;
using ni.utils;
using ni.camera;
using UnityEngine;
using ni.game.based;

namespace EditorWindows
{
public class RenderingWindow : FoldingStackWindow
{
    private string positionXKey = "RenderingWindowPositionX";
    private string positionYKey = "RenderingWindowPositionY";
    private RendererPanel rendererPanel;
    private HueChangePanel hueChangePanel;

    protected override void onCreated()
    {
        base.onCreated();

        // The default position is two window widths right of the camera's left-top x and half a
        // window height below its top. With left-top (-10, 5) and size (3, 4) that gives (-4, 3).
        float aR = LevelEditorConfig.GetFloat(positionXKey, CameraUtils.getLeftTopPoint().x + getWindowSize().x * 2);
        float aS = LevelEditorConfig.GetFloat(positionYKey, CameraUtils.getLeftTopPoint().y - getWindowSize().y / 2);
        transform.position = new Vector3(aR, aS, transform.position.z);
        LevelEditorConfig.SetFloat(positionXKey, aR, true);
        LevelEditorConfig.SetFloat(positionYKey, aS, true);

        rendererPanel = ni.game.based.BaseObject.createObject<RendererPanel>();
        addChild(rendererPanel);
        rendererPanel.setActive(false);

        hueChangePanel = ni.game.based.BaseObject.createObject<HueChangePanel>();
        addChild(hueChangePanel);
        hueChangePanel.setActive(false);
    }

    public override void ClearAll()
    {
        base.ClearAll();
            
        foreach (var wndObj in items)
        {
            wndObj.setActive(false);
        }
        items.Clear();
    }

    public override void Reset()
    {
        ClearAll();

        // The rebuild starts from stackOffset 5.15. Panels are added only when they load data from
        // the entity, the renderer panel first.
        stackOffset = 5.15f;

        EntityHandle entity = SelectionManager.GetSingle();
        if (entity != null)
        {
            if (rendererPanel.LoadFromContext(entity))
            {
                AddItem(rendererPanel);
            }
            if (hueChangePanel.HandleObjectSelected(entity))
            {
                AddItem(hueChangePanel);
            }
        }
    }

    /// <summary>
    /// Moves the window to the mouse's world point, clamped to the camera view: x between the
    /// left-top and right-top x, and y between the left-bottom and right-top y. With an x range of
    /// -10 to 10, a point at 12 becomes 10. The clamped position is saved so it is restored on the
    /// next creation.
    /// </summary>
    protected override void onDrag(Vector3 dragStartMousePosition, Vector3 mousePosition)
    {
        float x = Game2.GameCamera().ScreenToWorldPoint(mousePosition).x;
        if (x > CameraUtils.getRightTopPoint().x)
        {
            x = CameraUtils.getRightTopPoint().x;
        }
        else if (x < CameraUtils.getLeftTopPoint().x)
        {
            x = CameraUtils.getLeftTopPoint().x;
        }

        float y = Game2.GameCamera().ScreenToWorldPoint(mousePosition).y;
        if (y > CameraUtils.getRightTopPoint().y)
        {
            y = CameraUtils.getRightTopPoint().y;
        }
        else if (y < CameraUtils.getLeftBottomPoint().y)
        {
            y = CameraUtils.getLeftBottomPoint().y;
        }

        transform.position = new Vector3(x, y, transform.position.z);
        LevelEditorConfig.SetFloat(positionXKey, x, true);
        LevelEditorConfig.SetFloat(positionYKey, y, true);
    }

    public void ResetPosition()
    {
        float aR = CameraUtils.getLeftTopPoint().x + getWindowSize().x * 2;
        float aS = CameraUtils.getLeftTopPoint().y - getWindowSize().y / 2;
        transform.position = new Vector3(aR, aS, transform.position.z);
        LevelEditorConfig.SetFloat(positionXKey, aR, true);
        LevelEditorConfig.SetFloat(positionYKey, aS, true);
    }
}
}
