using Application;
using ni.ui.controls;

namespace Editor.Panels
{
  public class ObjectContextMenu : ContextMenuControl
  {
    // shown since the frame before: the right click that opens the menu is no click outside it (as DebugContextMenu)
    private bool isShown;

    protected override void onSetActive(bool active)
    {
      base.onSetActive(active);
      Game2.UpdateLoop.Schedule(0, delegate { this.isShown = active; }, "isActive");
    }

    protected override void onUpdateEvent()
    {
      base.onUpdateEvent();
      // Closes on a click anywhere outside the menu and its children; a click inside leaves it
      // open.
      if (!this.isShown || this.isMouseHoveredDeeply() || !Game2.Windows.isAnyClicked())
        return;
      // Closing goes through the update loop instead of happening inside this update.
      Game2.UpdateLoop.A(0, new Callbacks.VoidCallback(this.setInactive), "context menu", false, 0);
    }

    private void setInactive()
    {
      this.setActive(false);
    }
  }
}
