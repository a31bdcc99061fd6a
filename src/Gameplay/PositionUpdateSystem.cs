/*
 * Calls ApplyTransform on each enabled TransformComponent every tick. An exception from one entity
 * is registered and logged with the entity's name instead of stopping the other entities.
 */
using System;
using Application;
using Behaviours;
using EditorEvents;
using Game;
using ni.utils;

namespace Gameplay
{
    public class PositionUpdateSystem : DynamicSystem
    {

        public PositionUpdateSystem() : base(Game2.Tweener.All(typeof(TransformComponent)).get(), 0)
        {
        }

        protected override void Tick(EntityHandle entity, float deltaTime)
        {
            var position = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
                
            if (position.IsEnabled)
            {
                try
                {
                    position.ApplyTransform();
                    
                }
                catch(Exception e) {
                    Game2.Errors.registerException(e, "");
                    Game2.GetErrorLogger(null)?.log("Error in positionComponent._system_setUpdateTransform() with entity " + EntityUtils.getEntityNameForLog(entity) + ": " + e);
                }
            }
        }
    }
}
