/*
 * Event carrying the name of a component whose fold state changed.
 */
using ni.events;

namespace EditorEvents
{
	public class ComponentFoldedEvent : AbstractEvent
	{
		public string Name;
		public ComponentFoldedEvent(string id)
		{
			Name = id;
		}
	}
}
