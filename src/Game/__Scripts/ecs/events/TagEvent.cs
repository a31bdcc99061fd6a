/*
 * Event that carries a single Str tag to its listeners.
 */
using ni.events;
using ni.utils.str;

namespace EditorEvents
{
    public class TagEvent : AbstractEvent
    {
        public Str Tag;

        public TagEvent(Str tag)
        {
            Tag = tag;
        }
    }

}
