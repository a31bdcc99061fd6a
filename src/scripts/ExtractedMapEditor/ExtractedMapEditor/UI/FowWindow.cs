/*
 * A folding-stack window that shows a fog-of-war panel for the single selected entity. Its x and y
 * are restored from config on creation. The fallback is two window widths right of the camera's
 * left-top point and half a window height below it. Dragging moves it freely inside the camera
 * view, and each move is saved under the window's own keys. Reset shows the panel only when it can
 * bind to the selection.
 */
using UnityEngine;
using ni.camera;
using Application;
using Editor.Panels;
using Game;
using Gameplay;

namespace EditorWindows
{
  public class FowWindow : FoldingStackWindow
  {
    private FogOfWarPanel fowObject;

    protected override void onCreated()
    {
      base.onCreated();

      float posX = LevelEditorConfig.GetFloat(ADDITIONAL_WINDOW_POSITIONX,
                                              CameraUtils.getLeftTopPoint().x + getWindowSize().x * 2);

      float posY = LevelEditorConfig.GetFloat(ADDITIONAL_WINDOW_POSITIONY,
                                              CameraUtils.getLeftTopPoint().y - getWindowSize().y / 2);

      transform.position = new Vector3(posX, posY, transform.position.z);

      // The resolved position is written back at once. Each SetFloat saves, so the file is written
      // twice here.
      LevelEditorConfig.SetFloat(ADDITIONAL_WINDOW_POSITIONX, posX);
      LevelEditorConfig.SetFloat(ADDITIONAL_WINDOW_POSITIONY, posY);

      fowObject = createObject<FogOfWarPanel>();
      addChild(fowObject);
      fowObject.setActive(false);
    }

    public override void ClearAll()
    {
      base.ClearAll();

      // Every stacked panel is hidden and items is emptied, so Reset always rebuilds from an empty
      // stack.
      foreach (FoldablePanel element in items)
      {
        element.setActive(false);
      }
      items.Clear();
    }

    public override void Reset()
    {
      ClearAll();
      // stackOffset is set after ClearAll, so the single panel is placed from 2.5.
      stackOffset = 2.5f;

      EntityHandle selectedObject = SelectionManager.GetSingle();

      if (selectedObject != null)
      {
        // When BindData returns false, the window stays empty for that entity.
        if (fowObject.BindData(selectedObject))
        {
          AddItem(fowObject);
        }
      }
    }

    protected override void onDrag(Vector3 delta, Vector3 screenPos)
    {
      float newX = Game2.GameCamera().ScreenToWorldPoint(screenPos).x;

      // x is clamped between the camera's left and right edges, and y below between its bottom and
      // top, so the whole pointer position stays on screen.
      if (newX > CameraUtils.getRightTopPoint().x)
      {
        newX = CameraUtils.getRightTopPoint().x;
      }
      else if (newX < CameraUtils.getLeftTopPoint().x)
      {
        newX = CameraUtils.getLeftTopPoint().x;
      }

      float newY = Game2.GameCamera().ScreenToWorldPoint(screenPos).y;

      if (newY > CameraUtils.getRightTopPoint().y)
      {
        newY = CameraUtils.getRightTopPoint().y;
      }
      else if (newY < CameraUtils.getLeftBottomPoint().y)
      {
        newY = CameraUtils.getLeftBottomPoint().y;
      }

      transform.position = new Vector3(newX, newY, transform.position.z);

      LevelEditorConfig.SetFloat(ADDITIONAL_WINDOW_POSITIONX, newX);
      LevelEditorConfig.SetFloat(ADDITIONAL_WINDOW_POSITIONY, newY);
    }

    /// <summary>
    /// Uses the same fallback position as onCreated and overwrites whatever position was saved.
    /// </summary>
    public void ResetPosition()
    {
      float posX = CameraUtils.getLeftTopPoint().x + getWindowSize().x * 2;
      float posY = CameraUtils.getLeftTopPoint().y - getWindowSize().y / 2;

      transform.position = new Vector3(posX, posY, transform.position.z);

      LevelEditorConfig.SetFloat(ADDITIONAL_WINDOW_POSITIONX, posX);
      LevelEditorConfig.SetFloat(ADDITIONAL_WINDOW_POSITIONY, posY);
    }

    /// <summary>
    /// These keys differ from AdditionalWindow's "AdditionalWindowPositionX", so the two windows
    /// remember their positions separately.
    /// </summary>
    private string ADDITIONAL_WINDOW_POSITIONX = "FOWWindowPositionX";
    private string ADDITIONAL_WINDOW_POSITIONY = "FOWWindowPositionY";
  }
}
