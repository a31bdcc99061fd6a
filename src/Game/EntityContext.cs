using Application;
using EditorEvents;
using ni.game.based;

namespace Game
{
    /// <summary>
    /// The level entity under the mouse. A level object's hover delegates post the entity they entered into
    /// ourSelectedEntity and the one they left into ourPreviouslySelectedEntity; update() (once a frame, from the boot
    /// manager) takes both in and, when the hovered entity changes, fires EntityHoverLeaveEvent for the old one and
    /// EntityHoverEnterEvent for the new one (their listeners show and hide the hover selector, the entity's tooltip).
    /// An entity whose view has left the active tree (put back into the mesh pool) is not hovered while it is out, though
    /// its view's hover has not ended: nothing updates a view out of the tree.
    /// </summary>
    public static class EntityContext
    {
        public static GameEntity ourSelectedEntity;
        public static GameEntity ourPreviouslySelectedEntity;

        private static GameEntity ourPointedEntity;

        public static GameEntity HoveredEntity { get; private set; }

        public static void update()
        {
            if (ourSelectedEntity != null)
            {
                ourPointedEntity = ourSelectedEntity;
                ourSelectedEntity = null;
            }
            if (ourPreviouslySelectedEntity != null)
            {
                if (ourPointedEntity == ourPreviouslySelectedEntity)
                {
                    ourPointedEntity = null;
                }
                ourPreviouslySelectedEntity = null;
            }
            BaseObject view = ourPointedEntity != null ? ourPointedEntity.getBaseObject() : null;
            GameEntity hovered = view != null && view.isActiveDeeply() ? ourPointedEntity : null;
            if (hovered == HoveredEntity)
            {
                return;
            }
            leave();
            HoveredEntity = hovered;
            if (hovered != null)
            {
                Game2.Events.fireEvent<EntityHoverEnterEvent>(new EntityHoverEnterEvent(hovered));
            }
        }

        /// <summary>Stops hovering the hovered entity (its hover selector goes) until the mouse enters an entity again.</summary>
        public static void hideTooltip()
        {
            ourPointedEntity = null;
            leave();
        }

        private static void leave()
        {
            if (HoveredEntity == null)
            {
                return;
            }
            GameEntity left = HoveredEntity;
            HoveredEntity = null;
            Game2.Events.fireEvent<EntityHoverLeaveEvent>(new EntityHoverLeaveEvent(left));
        }
    }
}
