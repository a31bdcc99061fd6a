/*
 * Carries whether the selection gained entities (true) or lost them (false).
 */
using ni.events;

namespace EditorEvents
{
  public class SelectionChangedEvent : AbstractEvent
  {
    public bool IsSelected;

    public SelectionChangedEvent(bool isSelected)
    {
      this.IsSelected = isSelected;
    }
  }
}
