using Application;
using EditorEvents;
using Game;

namespace Gameplay
{
    /// <summary>
    /// Ticks the behaviour tree of every entity that has a brain (BlackboardComponent, given by
    /// UnitsManager.insertBrain or PatrolFeature) once per world update.
    /// </summary>
    public class BlackboardSystem : DynamicSystem
    {
        public BlackboardSystem() : base(Game2.Tweener.All(typeof(BlackboardComponent)).get(), 0)
        {
        }

        protected override void Tick(EntityHandle entity, float deltaTime)
        {
            BlackboardComponent brain = entity.get<BlackboardComponent>(BlackboardComponent.BlackboardTypeId);
            if (brain != null && brain.Blackboard != null)
            {
                brain.Blackboard.update();
            }
        }
    }
}
