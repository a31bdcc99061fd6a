using ni.events;

namespace EditorEvents
{
    /// <summary>Fired when the mouse stops hovering an entity.</summary>
    public class EntityHoverLeaveEvent : AbstractEvent
    {
        public readonly GameEntity entity;

        public EntityHoverLeaveEvent(GameEntity entity)
        {
            this.entity = entity;
        }
    }
}
