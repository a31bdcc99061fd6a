/*
 * Abstract effect whose subclasses act on a GameEntity through apply.
 */
namespace Game
{
    public abstract class EntityEffect
    {
        public abstract void apply(EditorEvents.GameEntity entity);
    }
}
