/*
 * Abstract system base whose update runs the base update and then calls processEntities(false).
 */
using EditorEvents;
using Game;

namespace Gameplay
{
    public abstract class UpdatingSystem : DynamicSystem
    {

        protected UpdatingSystem(Family f, int priority = 0) : base(f, priority)
        {
        }

        public override void update(float deltaTime)
        {
            base.update(deltaTime);
            processEntities(false);
        }
    }
}
