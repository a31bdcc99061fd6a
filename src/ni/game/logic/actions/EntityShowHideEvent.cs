using Game;
using ni.events;

namespace ni.game.logic.actions
{
    /// <summary>
    /// Fired by ShowHideAction when it shows or hides an entity.
    /// </summary>
    public class EntityShowHideEvent : AbstractEvent
    {
        public readonly bool myIsShow;

        public readonly EntityHandle myEntity;

        public EntityShowHideEvent(EntityHandle entity, bool isShow)
        {
            myEntity = entity;
            myIsShow = isShow;
        }
    }
}
