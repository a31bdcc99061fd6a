/*
 * Base class for editor panels that can collapse into a FoldedComponent. The fold state is stored
 * in LevelEditorConfig under componentName + "_Folded". Subclasses must assign windowPanel, and
 * normally componentName, before calling base.onCreated.
 */
using Application;
using EditorEvents;
using EditorWindows;
using Game;
using ni.game.based;
using ni.game.based.ui;
using UnityEngine;

namespace Gameplay
{
  public class FoldablePanel : BaseObject
  {
    protected ni.ui.UIWindowBaseObject windowPanel;
    protected FoldedComponent foldedPanel;
    protected string componentName = string.Empty;
    /// <summary>
    /// Set to false when the layout has no FoldingButton, in which case foldedPanel is never
    /// created.
    /// </summary>
    protected bool isFoldable = true;

    protected override void onCreated()
    {
      NIButton child = this.getChildByName<NIButton>("FoldingButton");
      if ((UnityEngine.Object) child != (UnityEngine.Object) null)
        child.addListener(new NIButtonBase.onButtonPressed(this.OnUnfoldButtonClick));
      else
        this.isFoldable = false;
      if (this.isFoldable)
      {
        this.foldedPanel = FoldedComponent.Create(this.componentName, this.GetWidth());
        this.addChild((BaseObject) this.foldedPanel);
      }
      this.windowPanel.clearHoverCollider();
    }

    public float GetWidth()
    {
      return this.windowPanel.getWindowSize().x;
    }

    public float GetHeight()
    {
      // When the stored flag says folded, this reports the folded component's height instead of
      // the window's height.
      return !LevelEditorConfig.GetBool(this.componentName + "_Folded", false) ? this.windowPanel.getWindowSize().y : this.foldedPanel.GetFoldedHeight();
    }

    /// <summary>
    /// Returns the stored fold flag, and swaps which of the two panels is active only when the
    /// panel is foldable.
    /// </summary>
    protected bool UpdateFolded()
    {
      bool folded = LevelEditorConfig.GetBool(this.componentName + "_Folded", false);
      if (this.isFoldable)
      {
        this.foldedPanel.setActive(folded);
        this.windowPanel.setActive(!folded);
      }
      return folded;
    }

    public virtual void OnVisibilityChanged(bool fold)
    {
    }

    public virtual void apply()
    {
    }

    private void OnUnfoldButtonClick(NIButtonBase button)
    {
      // The third argument is passed as true, along with setting the flag. The ComponentNameEvent
      // then announces which component was folded.
      LevelEditorConfig.SetBool(this.componentName + "_Folded", true, true);
      Game2.Events.fireEvent<ComponentNameEvent>(new ComponentNameEvent(this.componentName));
    }
  }
}
