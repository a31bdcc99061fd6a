/*
 * Event that carries a component's label text as its name.
 */
using ni.events;

namespace EditorEvents
{
	public class ComponentNameEvent : AbstractEvent
	{
		public string Name;

		public ComponentNameEvent(string labelText)
		{
			Name = labelText;
		}
	}
}
