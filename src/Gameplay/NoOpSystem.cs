/*
 * System matched to every entity with a NameComponent whose per-entity Tick does nothing.
 */
using Application;
using EditorEvents;
using Game;

namespace Gameplay
{
    public class NoOpSystem : DynamicSystem
    {

        public NoOpSystem() : base(Game2.Tweener.All(typeof(NameComponent)).get(), 0)
        {
        }

        protected override void Tick(EntityHandle entity, float deltaTime)
        {
        }
    }
}
