/*
 * Declares an event type with no fields, only its event class.
 */
using ni.events;

namespace taltedex
{
	public class HouseBuildReadyEvent : AbstractEvent
	{
	}
}
