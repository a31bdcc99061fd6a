/*
 * When the entity is valid, every condition passes and a part name is set, the action looks up
 * that part on the entity's mesh animator, detaches it and leaves its destruction to a zero-delay
 * timer on the late update loop. On each path this method calls complete once and at once, so the
 * action never waits for the destruction.
 */
using Application;
using Callbacks;
using EditorEvents;
using Gameplay;
using ni.game.based;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.utils.str;

namespace ni.game.logic.actions
{
    /// <summary>
    /// "removePart": takes the part "partName" (added by addPart) off the entity's mesh animator and destroys it.
    /// </summary>
    public class RemovePartAction : ActionBase
    {
        private Str myPartName;

        public override ActionBase createInstance()
        {
            return new RemovePartAction();
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            myPartName = json.getStr("partName");
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete)
        {
            base.process(feature, entity, complete);
            if (!EntityUtils.isEntityValid(entity))
            {
                complete();
                return;
            }
            if (checkAllConditions(entity) && !Str.isNullOrEmpty(myPartName))
            {
                // A missing component or animator leaves the part null, and nothing is removed.
                MeshAnimatorComponent meshAnimatorComponent = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
                var entityMesh = meshAnimatorComponent == null ? null : meshAnimatorComponent.MeshAnimator;
                BaseObject part = entityMesh == null ? null : entityMesh.getPart(myPartName);
                if (part != null)
                {
                    entityMesh.removePart(part);
                    // The part may already be destroyed when the timer fires, so its isAlive check
                    // comes first.
                    Game2.LateUpdateLoop.createPreciseTimer(0, () =>
                    {
                        if (part.isAlive()) part.destroy();
                    }, "destroy part(RemovePartAction)");
                }
            }
            complete();
        }
    }
}
