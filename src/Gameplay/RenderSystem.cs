using Application;
using EditorEvents;
using Game;

namespace Gameplay
{
    /// <summary>
    /// Plays the animations: once per world update it advances every entity's animator (the mesh, spine or spline
    /// animator its AnimationComponent drives) by the update's delta time, and by the gameplay (scaled) delta time
    /// for animators suspended with the gameplay.
    /// </summary>
    public class RenderSystem : DynamicSystem
    {
        public RenderSystem() : base(Game2.Tweener.All(typeof(AnimationComponent)).get(), 0)
        {
        }

        protected override void Tick(EntityHandle entity, float deltaTime)
        {
            AnimationComponent animation = entity.get<AnimationComponent>(AnimationComponent.TypeId);
            if (animation != null && animation.Animation != null)
            {
                animation.update(deltaTime, GameTime.ScaledDeltaTime());
            }
        }
    }
}
