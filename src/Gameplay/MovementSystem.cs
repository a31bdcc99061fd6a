using Application;
using Behaviours;
using EditorEvents;
using Game;

namespace Gameplay
{
    /// <summary>
    /// The movement stage of the world update, between PositionUpdateSystem and PathFollowSystem, over the entities
    /// that can walk (a SpotPath and a transform). This tree has no velocity component: walkers are moved by
    /// PathFollowSystem and everything else by tweens, and facing is set by whoever moves them (PathFollowSystem,
    /// ForceMoveToDot's "changeOrientation", the rotate actions), so there is nothing left for this stage to do.
    /// </summary>
    public class MovementSystem : DynamicSystem
    {
        public MovementSystem() : base(Game2.Tweener.All(typeof(SpotPath), typeof(TransformComponent)).get(), 0)
        {
        }

        protected override void Tick(EntityHandle entity, float deltaTime)
        {
        }
    }
}
