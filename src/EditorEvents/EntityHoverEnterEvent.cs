using ni.events;

namespace EditorEvents
{
    /// <summary>Fired when the mouse starts hovering an entity (SpotManager; LevelUIBase and LevelInfoPopup listen).</summary>
    public class EntityHoverEnterEvent : AbstractEvent
    {
        public readonly GameEntity entity;

        public EntityHoverEnterEvent(GameEntity entity)
        {
            this.entity = entity;
        }
    }
}
