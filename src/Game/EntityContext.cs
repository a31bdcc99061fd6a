using Application;
using EditorEvents;

namespace Game
{
    /// <summary>
    /// The level entity under the mouse. A level object's hover delegates post the entity they entered into
    /// ourSelectedEntity and the one they left into ourPreviouslySelectedEntity; update() (once a frame, from the boot
    /// manager) takes both in and, when the hovered entity changes, fires EntityHoverLeaveEvent for the old one and
    /// EntityHoverEnterEvent for the new one (their listeners show and hide the hover selector, the entity's tooltip).
    /// </summary>
    public static class EntityContext
    {
        public static GameEntity ourSelectedEntity;
        public static GameEntity ourPreviouslySelectedEntity;

        public static GameEntity HoveredEntity { get; private set; }

        public static void update()
        {
            GameEntity hovered = HoveredEntity;
            if (ourSelectedEntity != null)
            {
                hovered = ourSelectedEntity;
                ourSelectedEntity = null;
            }
            if (ourPreviouslySelectedEntity != null)
            {
                if (hovered == ourPreviouslySelectedEntity)
                {
                    hovered = null;
                }
                ourPreviouslySelectedEntity = null;
            }
            if (hovered == HoveredEntity)
            {
                return;
            }
            hideTooltip();
            HoveredEntity = hovered;
            if (hovered != null)
            {
                Game2.Events.fireEvent<EntityHoverEnterEvent>(new EntityHoverEnterEvent(hovered));
            }
        }

        /// <summary>Stops hovering the hovered entity (its hover selector goes) until the mouse enters an entity again.</summary>
        public static void hideTooltip()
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
