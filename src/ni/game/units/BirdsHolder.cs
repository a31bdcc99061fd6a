/*
 * Flying birds are spawned across the scene on a repeating timer. setup stores the parameters and
 * creates a parked container object, so it must run before the first spawn. activate schedules a
 * late-update job that picks an idle bird (or creates one) and gives it a waypoint on one edge of
 * a rectangle and a start position on the opposite edge. The job then calls activate again, which
 * schedules the next spawn. deactivate cancels the pending job, hides every live bird and empties
 * the pool. A bird counts as free for reuse once its transform target is inactive, which the
 * at-place callback does on arrival.
 */
using ni.ai.b3;
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic;
using ni.utils.str;
using ni.utils.math;
using UnityEngine;
using EditorEvents;
using Application;
using Behaviours;
using Gameplay;
using Callbacks;

namespace ni.game.units
{
    public class BirdsHolder
    {
        private Str myBirdAnimator;
        private Str myBirdSequence;
        private int myLayer;
        /// <summary>
        /// Lower and upper bounds passed to NIMathUtils.randomNormal for the delay before each
        /// spawn.
        /// </summary>
        private int myMinTimeAppearance;
        private int myMaxTimeAppearance;
        /// <summary>
        /// Returned by the Curve delegate of each new bird's CurveSampler; the lambda reads this
        /// field at call time, so a later setup changes it for existing birds too.
        /// </summary>
        private float mySpeed;
        /// <summary>
        /// Range for each new bird's uniform scale, computed as (max - min) * rndFloat() + min.
        /// </summary>
        private float myMinScale;
        private float myMaxScale;

        /// <summary>
        /// Container created in setup; the animator of every newly created bird is added as its
        /// child.
        /// </summary>
        private BaseObject myPark;

        /// <summary>
        /// Pending spawn job; activate and deactivate both remove it before going on, so at most
        /// one timer chain runs.
        /// </summary>
        private Job myJob;

        /// <summary>
        /// Pool of every bird created since the last deactivate, reused by getBird.
        /// </summary>
        private System.Collections.Generic.List<GameEntity> myBirds = new System.Collections.Generic.List<GameEntity>();

        public void setup(Str birdAnimator, Str birdSequence, int layer, int minTimeAppearance, int maxTimeAppearance, float speed, float minScale, float maxScale)
        {
            myBirdAnimator = birdAnimator;
            myBirdSequence = birdSequence;
            myLayer = layer;
            myMinTimeAppearance = minTimeAppearance;
            myMaxTimeAppearance = maxTimeAppearance;
            mySpeed = speed;
            myMinScale = minScale;
            myMaxScale = maxScale;

            myPark = BaseObject.createObject<BaseObject>(null, true);
            myPark.name = "BirdsHolder";
            Game2.ParkObject(myPark);
        }

        public void deactivate()
        {
            // Cancelling first stops a spawn from firing after the birds have been hidden.
            if (myJob != null)
            {
                Game2.LateUpdateLoop.removeJob(myJob);
                myJob = null;
            }
            for (int i = 0; i < myBirds.Count; i++)
            {
                GameEntity bird = myBirds[i];
                // Dead entities are skipped because their components are no longer touched.
                if (bird.isAlive())
                    bird.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId).Target.setActive(false);
            }
            // Forgetting the pool means the next spawns create new entities rather than reusing
            // the hidden ones.
            myBirds.Clear();
        }

        public void activate()
        {
            // Removing an earlier job keeps a single chain even if activate is called twice in a
            // row.
            if (myJob != null)
            {
                Game2.LateUpdateLoop.removeJob(myJob);
                myJob = null;
            }
            // The callback ends by calling activate, which replaces myJob with a fresh job, so
            // spawns repeat with a new random delay until deactivate clears it.
            myJob = Game2.LateUpdateLoop.addJob(NIMathUtils.randomNormal(myMinTimeAppearance, myMaxTimeAppearance),
                new VoidCallback(() =>
                {
                    GameEntity bird = getBird();
                    SpotPath md = bird.getComponent<SpotPath>(SpotPath.SpotPathTypeId);
                    // Clears the previous path before the new waypoint is added.
                    md.ResetSpotState();

                    md.IsActive = true;

                    // Chooses the edge for the waypoint; e.g. point 1 puts the waypoint on the top
                    // edge (y = 8), then point becomes 3 so the bird starts on the bottom edge (y
                    // = -8) and crosses vertically.
                    int point = NIMathUtils.rndInt() % 4;
                    md.waypoints.Add(getRandomPoint(point));
                    // Adding 2 and wrapping past 3 maps each edge to the opposite one: 0↔2 and
                    // 1↔3.
                    point += 2;
                    if (point > 3)
                    {
                        point -= 4;
                    }

                    MeshAnimator animator = bird.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator;
                    animator.setActive(true);
                    animator.setSequence(myBirdSequence, SequenceSwitchType.Normal);

                    TransformComponent v = bird.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
                    // The start position is set on the opposite edge after the waypoint, then
                    // applied so the bird appears there at once.
                    v.SetPosition(getRandomPoint(point));
                    v.ApplyTransform();

                    activate();
                }), "bird fly", false, 0);
        }

        /// <summary>
        /// Stored in the bird's work-state vars under actionsAtPlace; hiding the transform target
        /// on arrival is what lets getBird reuse the bird.
        /// </summary>
        private Callback birdAtPlace(GameEntity character)
        {
            return new Callback(() =>
            {
                character.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId).Target.setActive(false);
                character.getComponent<SpotPath>(SpotPath.SpotPathTypeId).ResetSpotState();
            });
        }

        /// <summary>
        /// Random point on one edge of a 30 by 16 rectangle centred at the origin, at depth
        /// myLayer: 0 left, 2 right, 1 top, 3 bottom. E.g. case 0 with rndFloat 0.25 gives (-15, 8
        /// - 4 = 4, myLayer).
        /// </summary>
        private Vector3 getRandomPoint(int r)
        {
            switch (r)
            {
                case 0:
                    return new Vector3(-15f, 8f - NIMathUtils.rndFloat() * 16f, myLayer);
                case 2:
                    return new Vector3(15f, 8f - NIMathUtils.rndFloat() * 16f, myLayer);
                case 1:
                    return new Vector3(15f - NIMathUtils.rndFloat() * 30f, 8f, myLayer);
                case 3:
                    return new Vector3(15f - NIMathUtils.rndFloat() * 30f, -8f, myLayer);
                default:
                    return Vector3.zero;
            }
        }

        /// <summary>
        /// Returns the first pooled bird whose transform target is inactive, or creates, configures
        /// and pools a new one.
        /// </summary>
        private GameEntity getBird()
        {
            GameEntity result = null;
            for (int i = 0; i < myBirds.Count; i++)
            {
                GameEntity bird = myBirds[i];
                if (!bird.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId).Target.isActive())
                {
                    result = bird;
                    break;
                }
            }

            if (result == null)
            {
                result = EELevelObject.createEntityForAnimator(myBirdAnimator, myBirdSequence, null, SequenceSwitchType.Normal);
                myBirds.Add(result);

                MeshAnimator animator = result.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator;
                LayerComponent z = result.getComponent<LayerComponent>(Game2.Tweener.getComponentKey<LayerComponent>());
                z.owner = animator;
                // New birds are drawn on the configured layer.
                z.SetLayerNumber(myLayer);

                // E.g. minScale 0.5, maxScale 1.5, rndFloat 0.5 gives 1.0 * 0.5 + 0.5 = 1.0.
                float scale = (myMaxScale - myMinScale) * NIMathUtils.rndFloat() + myMinScale;
                animator.TransformDataComponent.SetScale(scale, scale);
                BaseObject shadow = animator.getShadow();
                if (shadow != null)
                {
                    shadow.setActive(false);
                }
                // The container's z is matched to the ground layer each time a bird is created,
                // before the animator is attached beneath it.
                myPark.TransformDataComponent.PosZ = ((EELevelObject)LevelObject.getLevelObject()).GridgroundLayer.transform.position.z;
                myPark.TransformDataComponent.ApplyTransform();
                myPark.addChild(animator, new Vector3(), false);

                // Falls back to the key registered with Game2.Tweener when the type id lookup
                // gives null.
                CurveSampler md = result.getComponent<CurveSampler>(CurveSampler.CurveSamplerTypeId);
                if (md == null)
                    md = result.getComponent<CurveSampler>(Game2.Tweener.getComponentKey<CurveSampler>());

                // New birds get a path-following brain inserted; reused birds only have that tree
                // set as their task again.
                UnitsManager.insertBrain(result, AIEngine.getBTree(SystemStrings.str_pathFollowing));
                md.Curve = () =>
                {
                    return mySpeed;
                };
            }
            else
            {
                UnitsManager.setTaskToBrain(result, AIEngine.getBTree(SystemStrings.str_pathFollowing));
            }

            // Set on every call so the callback captures this particular bird.
            result.getComponent<WorkStateComponent>(WorkStateComponent.TypeId).Vars.set(SystemStrings.str_actionsAtPlace, birdAtPlace(result));
            return result;
        }
    }
}
