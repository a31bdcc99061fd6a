/*
 * Event carrying an object's old and new layer numbers; LayerComponent fires it when
 * SetLayerNumber receives a different value.
 */
using ni.events;
using ni.game.based;

namespace EditorEvents
{
    public class LayerChangedEvent : AbstractEvent
    {
        public int PreviousLayer;
        public int NewLayer;
        public BaseObject Entity;

        public LayerChangedEvent(BaseObject entity, int previousLayer, int newLayer)
        {
            Entity = entity;
            PreviousLayer = previousLayer;
            NewLayer = newLayer;
        }
    }
}
