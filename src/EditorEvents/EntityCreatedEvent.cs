using ni.events;

namespace EditorEvents
{
    /// <summary>
    /// Fired by gameplay code when it has made an entity (a product, a created object); Creator is the
    /// entity that made it, or null.
    /// </summary>
    public class EntityCreatedEvent : AbstractEvent
    {
        public readonly GameEntity Entity;

        public readonly GameEntity Creator;

        public EntityCreatedEvent(GameEntity entity, GameEntity creator)
        {
            Entity = entity;
            Creator = creator;
        }
    }
}
