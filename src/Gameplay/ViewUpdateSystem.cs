/*
 * Each tick calls _update on the object held by an entity's ObjectReferenceComponent, but only
 * when it is attached and isActiveDeeply returns true.
 */
using Application;
using Behaviours;
using EditorEvents;
using Game;

namespace Gameplay
{
    public class ViewUpdateSystem : DynamicSystem
    {

        public ViewUpdateSystem() : base(Game2.Tweener.All(typeof(ObjectReferenceComponent)).get(), 0)
        {
        }

        protected override void Tick(EntityHandle entity, float deltaTime)
        {
            var renderComponent = entity.get<ObjectReferenceComponent>(ObjectReferenceComponent.ObjectReferenceTypeId);
            if (renderComponent.IsAttached && renderComponent.Reference.isActiveDeeply())
            {
                
                renderComponent.Reference._update();
            }
        }
    }
}
