using ni.events;

namespace EditorEvents
{
    /// <summary>
    /// Fired by the world (Game2.Tweener) when an entity is removed from it, after it has left its families
    /// and before its components are released.
    /// </summary>
    public class EntityChangedEvent : AbstractEvent
    {
        public readonly GameEntity Entity;

        public EntityChangedEvent(GameEntity entity)
        {
            Entity = entity;
        }

        /// <summary>The removed entity (other name of Entity).</summary>
        public GameEntity entity
        {
            get { return Entity; }
        }

        /// <summary>The removed entity (other name of Entity).</summary>
        public GameEntity myClickedEntity
        {
            get { return Entity; }
        }
    }
}
