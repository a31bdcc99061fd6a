/*
 * Stacks foldable panels downward. Each added panel is placed at the running offset, and the
 * offset then drops by that panel's height.
 */
using System.Collections.Generic;
using Gameplay;
using ni.game.based.ui;
using ni.ui;

namespace EditorWindows
{
  public class FoldingStackWindow : UIWindowBase
  {
    protected readonly List<FoldablePanel> items = new List<FoldablePanel>();
    protected float stackOffset;

    public virtual void Reset()
    {
      this.ClearAll();
    }

    public virtual void ClearAll()
    {
      foreach (FoldablePanel child in this.items)
      {
        child.reset();
        child.setActive(false);
      }
      this.items.Clear();
    }

    public void AddItem(FoldablePanel child)
    {
      // z rises by 0.01 per earlier item; for example, the third item (Count 2) sits at z = -0.08.
      child.transform.localPosition = new UnityEngine.Vector3(0.0f, this.stackOffset, -0.1f + this.items.Count * 0.01f);
      this.items.Add(child);
      child.setActive(true);
      // The height is read after activation, so a folded panel advances the stack by its folded
      // height.
      this.stackOffset -= child.GetHeight();
    }

    public virtual void SetItemsVisible(bool fold = true)
    {
      foreach (FoldablePanel child in this.items)
        child.OnVisibilityChanged(fold);
    }
  }
}
