/*
 * Plays a one-off sequence on an entity's mesh animator, then returns to the previous sequence
 * before calling complete. With a positive idleTime, the switch back waits that long on the
 * late-update loop and then for the animation component to finish. Otherwise it waits until the
 * sequence has ended playTimes times, counted through the animator's end hook. An invalid entity,
 * a missing animator or failed conditions complete at once.
 */
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.gameresources.events;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using Gameplay;
using UnityEngine;

namespace ni.game.logic.actions
{
    public class PlayIdleAnimationAction : ActionBase
    {

        private Str mySequence;
        /// <summary>
        /// Sequence to return to. When not configured, it is filled from the animator's current
        /// sequence on the first process call and stored on this instance, so later calls reuse
        /// that value.
        /// </summary>
        private Str myOldSequence;
        private int idleTime;
        private int playTimes;



        public override ActionBase createInstance() => new PlayIdleAnimationAction();

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            mySequence = actionJson.getStr("sequence");
            myOldSequence = actionJson.getStr("oldSequence");
            idleTime = actionJson.getInt("idleTime", 0);
            playTimes = actionJson.getInt("playTimes", 1);
        }

        public override void process(FeatureBase feature, EditorEvents.GameEntity entity, Callbacks.Callback complete)
        {
            base.process(feature, entity, complete);
            if (!EntityUtils.isEntityValid(entity))
            {
                complete();

                return;
            }
            if (checkAllConditions(entity))
            {
                Gameplay.MeshAnimatorComponent myMeshAnimatorComponent = entity.GetComponent<Gameplay.MeshAnimatorComponent>(Gameplay.MeshAnimatorComponent.TypeId);

                if (myMeshAnimatorComponent != null && myMeshAnimatorComponent.MeshAnimator() != null)
                {
                    if (Str.isNullOrEmpty(myOldSequence))
                    {
                        myOldSequence = myMeshAnimatorComponent.MeshAnimator().getCurrentSequenceName();
                    }
                    myMeshAnimatorComponent.MeshAnimator().setSequence(mySequence, SequenceSwitchType.Normal);
                    if (idleTime > 0)
                    {
                        var deltaTimeUpdaterComponent = entity.GetComponent<Gameplay.AnimationComponent>(Gameplay.AnimationComponent.TypeId);
                        Application.Game2.LateUpdateLoop.Schedule(idleTime, delegate
                        {
                            // The old sequence is restored and the component marked ready inside
                            // Finish's callback. complete runs last.
                            deltaTimeUpdaterComponent.Finish(delegate
                            {
                                myMeshAnimatorComponent.MeshAnimator().setSequence(myOldSequence, SequenceSwitchType.Normal);
                                deltaTimeUpdaterComponent.MarkReady();
                                complete();
                            }, SequenceSwitchType.Normal);
                        }, "cancelIdleAnimation");
                    }
                    else
                    {
                        // Countdown captured by the hook, one per call. With playTimes 2, the
                        // sequence switches back on the second end. A playTimes of 0 or less still
                        // waits for one end, because the count is checked after it is decremented.
                        int playsLeft = playTimes;
                        myMeshAnimatorComponent.MeshAnimator().setEndAnimationHook(delegate
                        {
                            playsLeft--;
                            if (playsLeft <= 0)
                            {
                                // The hook is removed before switching back, and this switch uses
                                // Force instead of Normal.
                                myMeshAnimatorComponent.MeshAnimator().setEndAnimationHook(null);
                                myMeshAnimatorComponent.MeshAnimator().setSequence(myOldSequence, SequenceSwitchType.Force);
                                complete();
                            }
                        });
                    }
                }
                else
                {
                    complete();
                }
            }
            else
            {
                complete();
            }
        }
    }
}
