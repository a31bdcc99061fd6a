/*
 * Event with no data, fired by MeshAnimatorPanel after a sequence change.
 */
using ni.events;

namespace EditorEvents
{
    public class MeshAnimatorChangedEvent : AbstractEvent
    {
    }
}
