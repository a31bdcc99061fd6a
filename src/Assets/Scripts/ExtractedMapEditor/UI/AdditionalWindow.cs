/*
 * A folding-stack editor window whose buttons switch the level editor to the properties, globals
 * or layers submenu, and whose copy button puts the window's title text on the system clipboard.
 * Each button is looked up by child name and wired only if that child exists. Dragging moves the
 * window along x only, clamped to the camera's visible width, and stores the new x in the editor
 * config.
 */
using UnityEngine;
using ni.camera;
using ni.game.based.text;
using ni.game.based.ui;
using Application;
using Game;
using Gameplay;

namespace EditorWindows
{
  public class AdditionalWindow : FoldingStackWindow
  {
    protected override void onCreated()
    {
      base.onCreated();

      // A missing child leaves that button unwired rather than failing, so a window layout may
      // omit any of these four buttons.
      NIButton propertiesButton = getChildByName<NIButton>("PropertiesButton");
      if (propertiesButton != null)
      {
        propertiesButton.addListener((button) =>
        {
          LevelEditor.EditorWindow.openSubMenu(WindowKind.PROPERTIES);
          // Each button calls update right after openSubMenu, so the editor window redraws for the
          // submenu just chosen.
          LevelEditor.EditorWindow.update();
        });
      }

      NIButton globalsButton = getChildByName<NIButton>("GlobalsButton");
      if (globalsButton != null)
      {
        globalsButton.addListener((button) =>
        {
          LevelEditor.EditorWindow.openSubMenu(WindowKind.GLOBALS);
          LevelEditor.EditorWindow.update();
        });
      }
      NIButton layersButton = getChildByName<NIButton>("LayersButton");
      if (layersButton != null)
      {
        layersButton.addListener((button) =>
        {
          LevelEditor.EditorWindow.openSubMenu(WindowKind.LAYERS);
          LevelEditor.EditorWindow.update();
        });
      }

      NIButton copyToClipboardButton = getChildByName<NIButton>("CopyToClipboardButton");
      if (copyToClipboardButton != null)
      {
        copyToClipboardButton.addListener(copyToClipboard);
      }
    }

    // Fills the window again for the current selection (ObjectsEditorWindow.ShowAdditionalWindowIfOpen).
    public void Refresh()
    {
      Reset();
    }

    protected override void onDrag(Vector3 delta, Vector3 screenPos)
    {
      // Only the x of the pointer's world position is used, so the window slides horizontally and
      // keeps its current y and z.
      float newX = Game2.GameCamera().ScreenToWorldPoint(screenPos).x;

      // Clamps x to the span between the camera's left-top and right-top points, so the window
      // cannot be dragged off screen.
      if (newX > CameraUtils.getRightTopPoint().x)
      {
        newX = CameraUtils.getRightTopPoint().x;
      }
      else if (newX < CameraUtils.getLeftTopPoint().x)
      {
        newX = CameraUtils.getLeftTopPoint().x;
      }

      transform.position = TransformUtils.WithX(transform.position, newX);

      // SetFloat saves by default, so the config file is rewritten on every drag step.
      LevelEditorConfig.SetFloat("AdditionalWindowPositionX", newX);
    }

    private void copyToClipboard(NIButtonBase button)
    {
      TextObjectTMP titleText = getChildByName<TextObjectTMP>("TitleText");

      if (titleText != null)
      {
        // Nothing is copied when the window has no TitleText child.
        GUIUtility.systemCopyBuffer = titleText.getText();
      }
    }
  }
}
