using Application;
using ni.ui.controls;

namespace Editor.Panels
{
  public class ObjectContextMenu : ContextMenuControl
  {
    protected override void onUpdateEvent()
    {
      base.onUpdateEvent();
      if (this.isMouseHoveredDeeply() || !Game2.Windows.isAnyClicked())
        return;
      Game2.UpdateLoop.A(0, new Callbacks.VoidCallback(this.setInactive), "context menu", false, 0);
    }

    private void setInactive()
    {
      this.setActive(false);
    }
  }
}
