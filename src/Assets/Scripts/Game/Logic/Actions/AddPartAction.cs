/*
 * Attaches a mesh part, created from a named resource, to an entity's mesh animator. The position
 * comes from a named dot plus fixed offsets. process adds the part only when conditions pass and
 * no part of that name is already attached. It starts the part on the configured sequence or on
 * the part's default one. When isDestroyed is set, it registers a callback with the entity's
 * FeatureCallbackRegistry under the current feature. That callback detaches the part and destroys
 * it on a zero-delay late-update timer. getPartPosition derives the local position from the dot,
 * an optional flip correction and the offsets.
 */
using UnityEngine;
using ni.animation.mesh;
using ni.serialization;
using ni.animation;
using ni.utils.str;
using ni.game.based;
using ni.game.logic.features;
using Application;
using Behaviours;
using Callbacks;
using EditorEvents;
using Gameplay;

namespace ni.game.logic.actions
{
    public class AddPartAction : ActionBase
    {
        private Str myPartName;
        private Str mySequence;
        private Str myDot;
        private float myXOffset;
        private float myYOffset;
        private float myZOffset;
        private bool ignoreFlipForDotPosition;
        /// <summary>
        /// Defaults to true in loadFromJson, so added parts get a removal callback unless the JSON
        /// sets "isDestroyed" to false.
        /// </summary>
        private bool isDestroyed;

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);

            myPartName = json.getStr("partName");
            mySequence = json.getStr("sequence");
            myDot = json.getStr("dot");
            myXOffset = json.getFloat("xOffset", 0);
            myYOffset = json.getFloat("yOffset", 0);
            myZOffset = json.getFloat("zOffset", 0);
            ignoreFlipForDotPosition = json.getBool("ignoreFlipForDotPosition", false);
            isDestroyed = json.getBool("isDestroyed", true);
        }

        public override ActionBase createInstance()
        {
            // Returns a bare instance; every field is filled by loadFromJson.
            return new AddPartAction();
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete)
        {
            base.process(feature, entity, complete);

            if (checkAllConditions(entity))
            {
                var entityMesh = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator;
                var timerManager = entity.getComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
                
                // An empty part name, or a part of that name already on the mesh, skips
                // everything, so repeating the action never attaches a second copy.
                if (!Str.isNullOrEmpty(myPartName) && entityMesh.getPart(myPartName) == null)
                {
                    var part = AnimatorRegistry.createFromResource<MeshAnimator>(myPartName, true);

                    if (!Str.isNullOrEmpty(mySequence))
                        part.setSequence(mySequence, SequenceSwitchType.Normal);
                    else
                        part.setSequence(part.getDefaultSequence(), SequenceSwitchType.Normal);

                    entityMesh.addPart(myPartName, part, getPartPosition(entity), ni.game.based.PartTypeEnum.normal);
                    if (isDestroyed)
                    {
                        // The removal is tied to this feature in the entity's
                        // FeatureCallbackRegistry. The part is detached right away and destroyed
                        // on the next late-update pass.
                        timerManager.Register(feature, () =>
                        {
                            entityMesh.removePart(part);
                            Game2.LateUpdateLoop.createPreciseTimer(0, () =>
                            {
                                // The liveness check keeps the delayed destroy from acting on a
                                // part that has already been destroyed.
                                if (part.isAlive()) part.destroy();
                            }, "destroy part(AddPartAction)");
                        });
                    }
                }
            }

            complete();
        }

        Vector3 getPartPosition(GameEntity entity)
        {
            var flipComponent = entity.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
            var dotsComponent = entity.getComponent<DotManager>(DotManager.TypeId);
            Vector3 newPos = Vector3.zero;

            // If no dot carries this data, the position stays at the origin and only the offsets
            // apply.
            var dot = dotsComponent.FindFirstByData(myDot);
            if(dot != null)
            {
                newPos = dot.myPosition;
            }

            // With the flag set, each axis whose scale is negative is mirrored. For example, dot
            // (2, 1, 0) with scaleX -1 becomes (-2, 1, 0).
            if (ignoreFlipForDotPosition)
            {
                if (flipComponent.GetScaleX() < 0) newPos.x = -newPos.x;

                if (flipComponent.GetScaleY() < 0) newPos.y = -newPos.y;
            }

            // Offsets are added after the flip correction, so they are never mirrored. Continuing
            // the example, an xOffset of 0.5 gives (-1.5, 1, 0).
            newPos = new Vector3(newPos.x + myXOffset, newPos.y + myYOffset, newPos.z + myZOffset);
            return newPos;
        }
    }
}
