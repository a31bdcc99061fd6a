/*
 * Behaviour-tree node that runs one worker's part of a job on the entity named by its work queue
 * event. Actor work features run as a per-tick state machine: each worker claims an actor slot and
 * animation on its first tick. The last worker to arrive starts the shared job, and all of them
 * wait while timed progress stored on the item runs out. Each worker then passes through stopping
 * and stopped in its own WorkStateComponent, and the last arriver completes the item. Other events
 * only announce arrival. Progress bars are kept in the item's state and in a static set released
 * when a level ends.
 */
using System;
using System.Collections.Generic;
using App.Trees;
using Application;
using Behaviours;
using Gameplay;
using ni.ai.b3;
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.ui;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace EditorEvents
{

    public class UnitWorkNode : Node
    {
        /// <summary>
        /// Scratch list reused while collecting an item's interaction dots, cleared before each
        /// role so completion allocates no list; as an instance field it is shared by every unit
        /// running this node instance.
        /// </summary>
        private readonly IndexedList<Dot> interactionTargetsTMP = new IndexedList<Dot>(8);
        
        public UnitWorkNode() : base("UnitWorkNode") {}

        /// <summary>
        /// Returns Running until this worker's share is over; shared job state sits on the event
        /// and on the item's WorkStateComponent, while the worker's own stage sits in its
        /// WorkStateComponent under workingProcess.
        /// </summary>
        private NodeResult doActorWorkFeatureJob(GameEntity unit, Blackboard bb,
            NodeResult resultCode = NodeResult.Running)
        {
            Blackboard.StackEntry currentNodeInfo = bb.getCurrentNode();

            var workerState = unit.get<WorkStateComponent>(WorkStateComponent.TypeId);
            
            var wqc = unit.get<WorkQueueComponent>(WorkQueueComponent.WorkQueueComponentTypeId);

            var workerEvent = wqc.AddEntityEvent;
            GameEntity itemWorkOn = workerEvent.myEntity;

            // A dead target ends the node with Success after logging, so the tree moves on instead
            // of waiting.
            if (!itemWorkOn.isAlive())
            {
                Debug.LogError("itemWorkOn not alive");
                return NodeResult.Success;
            }

            ActorWorkFeature actorAbsWorkFeature = workerEvent.myActorWorkFeature;
            List<Str> actorsRoles = actorAbsWorkFeature.getActorRoles();
            
            var itemState = itemWorkOn.get<WorkStateComponent>(WorkStateComponent.TypeId);
            
            var animator = unit.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator;

            var behaviourComponent = unit.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
            var role = behaviourComponent.descriptor.getRole();

            var itemBehaviourComponent = itemWorkOn.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
            workerState.Vars.add(SystemStrings.str_lastWorkedItem, itemBehaviourComponent.descriptor.getRole());
            
            // The configured work time is in milliseconds and is converted to seconds.
            float timeToWork = actorAbsWorkFeature.getWorkTime() / 1000f;

            // With no configured time, the duration is the work sequence plus its In variant minus
            // 0.05 s; for example 1.2 s and 0.3 s give 1.45 s.
            if (timeToWork == 0)
            {
                timeToWork =
                        animator.getSequenceDuration(actorAbsWorkFeature.getActorData(role, 0).myActorSequence) +
                        animator.getSequenceDuration(Str.create(actorAbsWorkFeature.getActorData(role, 0).myActorSequence +
                                                                "In")) - 0.05f;
            }

            // Example: 2 s with a boot coefficient of 1.5 and a curve value of 1 gives 3 s; it is
            // recomputed every tick, so a changing curve changes the remaining time.
            float workTimeMod = timeToWork * Game2.GetBootManager().getWorkTimeCoeff(itemWorkOn) * wqc.ProgressCurve.Invoke();

            // myInt on this node's blackboard entry is 0 only on the worker's first tick here; it
            // then holds the worker's 1-based arrival order, which later checks compare with the
            // actor total.
            if (currentNodeInfo.myInt == 0)
            {
                // The item counts, per role, how many workers of that role took an actor slot; the
                // value before the increment is this worker's slot, so a role's second worker gets
                // actor data index 1.
                if (itemState.Vars.get(role) == null)
                {
                    itemState.Vars.set(role, 0);
                }

                var actorData = actorAbsWorkFeature.getActorData(role, (int) itemState.Vars.get(role));


                itemState.Vars.set(role, (int) itemState.Vars.get(role) + 1);

                // The arrival counter lives on the event; with three actors the arrivals get 1, 2
                // and 3.
                currentNodeInfo.myInt = ++workerEvent.myWorkersAtWorkPlace;
                // Only the first arriver removes the check mark and flags the item as under
                // construction.
                if (currentNodeInfo.myInt == 1)
                {
                    UnitWorkQueue.removeCheckMark(itemWorkOn, false);
                    EntityUtils.setUnderConstruction(itemWorkOn, true);
                }
                // Only the arrival that completes the team starts the job, so the snapshot,
                // events, pre-work actions for every worker of every role, unbinding and the bar
                // happen once.
                if (currentNodeInfo.myInt == workerEvent.getTotalActorsAmount())
                {

                    // Progress starts at 0 here; the timing branch measures elapsed time from this
                    // snapshot.
                    itemState.Vars.set(LAST_TIME_SNAPSHOT, GameTime.GetTime(true));
                    itemState.Vars.set(SystemStrings.str_workPercentage, 0f);

                    Game2.Events.fireEvent(new BeforeWorkOnItemEvent(itemWorkOn));

                    for (int j = 0; j < actorsRoles.Count; j++)
                    {
                        List<GameEntity> workers = workerEvent.getWorkers(actorsRoles[j]);
                        if (workers != null)
                        {
                            for (int i = 0; i < workers.Count; i++)
                            {
                                actorAbsWorkFeature.doActionsBeforeWorkWorker(workers[i], actorsRoles[j]);
                            }
                        }
                    }

                    if (!actorAbsWorkFeature.isUnbindBlocked())
                    {
                        itemBehaviourComponent.descriptor.unbind(itemWorkOn);
                    }
                    
                    actorAbsWorkFeature.doActionsBeforeWorkTarget(itemWorkOn, null); // If it's the last worker arriving on work place, do actions before work
                    
                    // A bar is made only for a positive work time; over the target it sits at zero
                    // height on the item, otherwise above this last-arriving worker, and either
                    // way it is stored in the item's state.
                    if (workTimeMod > 0f && actorAbsWorkFeature.isProgressBarVisible())
                    {
                        if (actorAbsWorkFeature.isProgressBarOverTarget())
                        {
                            refreshWorkProgressBar(itemWorkOn, itemState, actorAbsWorkFeature.getProgressBarResourceName(),
                                false);
                        }
                        else
                        {
                            refreshWorkProgressBar(unit, itemState, actorAbsWorkFeature.getProgressBarResourceName());
                        }
                    }

                    Game2.Events.fireEvent(new StartWorkOnItemEvent(itemWorkOn, unit));
                }

                // From here every arriving worker, not only the last, sets up its own animation,
                // rotation, blackboard values and sound.
                animator.setSequence(actorData.myActorSequence, SequenceSwitchType.Normal);
                workerState.Vars.set(SystemStrings.str_actorSequenceOnWork, actorData.myActorSequence);

                workerState.Vars.set(SystemStrings.str_actorSequenceOnFinish, actorData.myActorSequenceOnFinish);

                float originalWorkFPS = animator.getCurrentSequenceFPS();
                // The animation is slowed by the curve value that lengthens the work time: 24 fps
                // with a curve of 2 plays at 12, and the int cast turns 25 into 12.
                animator.setCurrentSequenceFPS((int) (originalWorkFPS / wqc.ProgressCurve.Invoke()));
                
                // Clearing workingProcess sends this worker into the timing branch; a stopping or
                // stopped value left from earlier would skip it.
                workerState.Vars.removeVarIfExists(SystemStrings.str_workingProcess);
                workerState.Vars.set(originalWorkFPSStr, originalWorkFPS);
                EntityUtils.processRotation(unit, itemWorkOn, actorData.myOrientationCamera, actorData.myRotateTargetToActor,
                    actorData.myRotateActorToTargetDot, actorData.myRotateTargetToActorDot);

                bb.setStringVar(SystemStrings.str_actorSequenceOnFinish, actorData.myActorSequenceOnFinish.String);
                bb.setBoolVar(SystemStrings.str_actorBagOnFinish, (object) actorData.myResult == (object) SystemStrings.str_bagResult);

                // A sound kept during the action starts with count 0 and is stopped when the time
                // runs out; otherwise it plays mySoundCount times.
                if (!String.IsNullOrEmpty(actorAbsWorkFeature.soundPath))
                {
                    if(actorAbsWorkFeature.mySoundDuringAction)
                    {
                        PlaySoundAction.processAudioSource(unit, actorAbsWorkFeature.soundPath, 0, actorAbsWorkFeature.mySoundDelayBetweenSounds, actorAbsWorkFeature.mySoundLabel, -1);
                    }
                    else
                    {
                        PlaySoundAction.processAudioSource(unit, actorAbsWorkFeature.soundPath, actorAbsWorkFeature.mySoundCount, actorAbsWorkFeature.mySoundDelayBetweenSounds, actorAbsWorkFeature.mySoundLabel, -1);
                    }
                }
            }

            // Every worker returns Running here until all actors of the feature have arrived.
            if (workerEvent.myWorkersAtWorkPlace != actorAbsWorkFeature.getTotalActorsCount())
            {
                return NodeResult.Running;
            }

            // workingProcess is null while working, stopping after the time runs out, and stopped
            // once the finish animation is done.
            Str workingProcess = (Str) workerState.Vars.get(SystemStrings.str_workingProcess);

            if ((object) workingProcess == (object) SystemStrings.str_stopping)
            {
                // If the animator has left the work sequence (compared by reference), the Finish
                // callback's restore is done here and the worker moves to stopped without waiting
                // for it.
                if ((object) animator.getCurrentSequenceName(true) != workerState.Vars.get(SystemStrings.str_actorSequenceOnWork))
                {
                    Game2.GetWindowLogger(null)?.log("worker" + animator.getName() + " was working in sequence " + animator.getCurrentSequenceName(true) + " expected sequence: " + workerState.Vars.get(SystemStrings.str_actorSequenceOnWork));

                    if (workerState.Vars.exists(originalWorkFPSStr))
                    {
                        itemState.Vars.set(role, null);
                        animator.setCurrentSequenceFPS(
                            TypeConvert.asInt(workerState.Vars.get(originalWorkFPSStr)));
                        workerState.Vars.removeVarIfExists(originalWorkFPSStr);
                    }

                    workerState.Vars.set(SystemStrings.str_workingProcess, SystemStrings.str_stopped);
                }
                return NodeResult.Running;
            }

            if ((object) workingProcess == (object) SystemStrings.str_stopped)
            {
                // Only the last arriver completes the item; every other worker succeeds as soon as
                // it is stopped.
                if (currentNodeInfo.myInt != actorAbsWorkFeature.getTotalActorsCount())
                {
                    return NodeResult.Success;
                }
                itemState.Vars.removeVarIfExists(SystemStrings.str_acceptedForWork);

                resetProgressBar(itemState);
                
                // The feature's own completion feature wins, the item descriptor's is the
                // fallback, and with neither no completion actions or particles run.
                FeatureBase workCompleted = actorAbsWorkFeature.getWorkCompletedFeature() ?? itemBehaviourComponent.descriptor.getFeature(SystemStrings.str_workCompleted);

                // For each role, dots matching that role's first actor data interaction dot are
                // collected and removed from the item.
                for (int i = 0; i < actorAbsWorkFeature.getActorRoles().Count; i++)
                {
                    interactionTargetsTMP.clearFastList();
                    
                    var dotManager = itemWorkOn.get<DotManager>(DotManager.TypeId);
                    dotManager.CollectByData(actorAbsWorkFeature.getActorData(actorAbsWorkFeature.getActorRoles()[i], 0).myInteractionDot, interactionTargetsTMP);
                    for (int l = 0; l < interactionTargetsTMP.size(); l++)
                    {
                        dotManager.RemoveId(interactionTargetsTMP.getByIndex(l).myId);
                    }
                }
                
                EntityUtils.setUnderConstruction(itemWorkOn, false);

                if (workCompleted != null)
                {
                    // After the completion actions, a cached effect is restarted or a new upward
                    // spray is played, placed at the item with z lowered by 300; items without a
                    // ParticlesCache get none.
                    workCompleted.doActions(itemWorkOn, () =>
                    {
                        var itemTransform = itemWorkOn.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
                        var particlesCache = itemWorkOn.get<ParticlesCache>(ParticlesCache.ParticlesCacheTypeId);
                        if (particlesCache != null)
                        {
                            ParticlesObject particles = particlesCache.GetParticle(SystemStrings.str_workCompleted);
                            if (particles == null)
                            {
                                particles = ParticlesEffects.upwardSpray(Game2.GetBootManager().particleTexture, Game2.GetBootManager().particleSequence);
                                particles.play();
                            }
                            else
                            {
                                particles.stop();
                                particles.play();
                            }
                            Vector3 itemPosition = itemTransform.Target.transform.position;
                            particles.transform.position = new Vector3(itemPosition.x, itemPosition.y, itemPosition.z - 300f);
                        }
                    });
                }

                // The return-to-base feature is stored on this worker's state rather than run
                // here.
                FeatureBase returnedToBase = actorAbsWorkFeature.getReturnedToBaseFeature() ?? itemBehaviourComponent.descriptor.getFeature(SystemStrings.str_returnedToBase);
                if (returnedToBase != null)
                {
                    workerState.Vars.add(SystemStrings.str_returnedToBase, returnedToBase);
                }

                workerState.Vars.removeVarIfExists(SystemStrings.str_workPercentage);

                Game2.Events.fireEvent(new FinishWorkOnItemEvent(unit, itemWorkOn));

                return NodeResult.Success;
            }
            
            // Progress and snapshot are read from the item, so all workers on it share one
            // timeline.
            var percentageTMP = itemState.Vars.get(SystemStrings.str_workPercentage);
            var lastTimeSnapshotTMP = itemState.Vars.get(LAST_TIME_SNAPSHOT);
            
            float progress = percentageTMP == null ? 0f : (float) percentageTMP;
            
            float worldTime = GameTime.GetTime(true);

            // This is the time still left: for a 4 s job at 0.25 progress with the snapshot 0.5 s
            // ago, 4 × 0.75 − 0.5 = 2.5 s remain, giving a percentage of 1 − 2.5/4 = 0.375.
            float elapsedWorkTimeMod = workTimeMod * (1f - progress) - (worldTime - (float) lastTimeSnapshotTMP);
            
            if (elapsedWorkTimeMod > 0f)
            {
                // Other workers only read the shared percentage and snapshot; the last arriver
                // alone writes them and the bar.
                if (currentNodeInfo.myInt == actorAbsWorkFeature.getTotalActorsCount()) //as we want to be done only when all actors arrived
                {
                    float workPercentage = 1f - (elapsedWorkTimeMod / (workTimeMod));
                    
                    itemState.Vars.set(SystemStrings.str_workPercentage, workPercentage);
                    itemState.Vars.set(LAST_TIME_SNAPSHOT, worldTime);
                    
                    refreshWorkProgressBar(itemState, workPercentage);
                }

                return NodeResult.Running;
            }

            // Time is up: the worker enters stopping, and the Finish callback, not this tick,
            // moves it on.
            workerState.Vars.set(SystemStrings.str_workingProcess, SystemStrings.str_stopping);

            if (actorAbsWorkFeature.mySoundDuringAction)
            {
                PlaySoundAction.stopAudioSource(unit, actorAbsWorkFeature.mySoundLabel);
            }
            
            var sequencer = unit.get<Gameplay.AnimationComponent>(Gameplay.AnimationComponent.TypeId);
            // When the finish sequence ends, the callback restores the original fps, clears the
            // item's slot counter for this role, marks the sequencer ready and sets stopped for
            // the next tick.
            sequencer.Finish(() =>
            {
                if (workerState.Vars.exists(originalWorkFPSStr))
                {
                    itemState.Vars.set(role, null);
                    animator.setCurrentSequenceFPS(TypeConvert.asInt(workerState.Vars.get(originalWorkFPSStr)));
                    workerState.Vars.removeVarIfExists(originalWorkFPSStr);
                }
                sequencer.MarkReady();
                workerState.Vars.set(SystemStrings.str_workingProcess, SystemStrings.str_stopped);
            }, SequenceSwitchType.Normal);
            
            return NodeResult.Running;
        }

        /// <summary>
        /// For events that are not actor work features: fires WorkerArrivedEvent once, guarded by
        /// workingProcess being arrived, then returns Running until IsQueued, clearing
        /// workingProcess when it succeeds.
        /// </summary>
        private NodeResult doJob_ex(GameEntity unit)
        {
            var workerState = unit.get<WorkStateComponent>(WorkStateComponent.TypeId);
            var wqc = unit.get<WorkQueueComponent>(WorkQueueComponent.WorkQueueComponentTypeId);

            GameEntity itemWorkOn = wqc.AddEntityEvent.myEntity;

            if ((object) (Str) workerState.Vars.get(SystemStrings.str_workingProcess) != (object) SystemStrings.str_arrived)
            {
                Game2.Events.fireEvent(new WorkerArrivedEvent(unit, itemWorkOn));
                workerState.Vars.set(SystemStrings.str_workingProcess, SystemStrings.str_arrived);
            }

            if (wqc.IsQueued)
            {
                workerState.Vars.removeVarIfExists(SystemStrings.str_workingProcess);
                return NodeResult.Success;
            }

            return NodeResult.Running;
        }

        public override NodeResult doJob(GameEntity unit, Blackboard bb, NodeResult resultCode = NodeResult.Running)
        {
            if (unit.get<WorkQueueComponent>(WorkQueueComponent.WorkQueueComponentTypeId).AddEntityEvent.myIsActorWorkFeature)
            {
                return doActorWorkFeatureJob(unit, bb, resultCode);
            }
            return doJob_ex(unit);
        }

        #region PROGRESS_BAR
        /// <summary>
        /// Created with the static fields; its constructor registers the handlers that release
        /// every tracked bar.
        /// </summary>
        private static LevelEventListener levelEventListener = new LevelEventListener();

        /// <summary>
        /// Bars currently shown by this node, kept so all can go back to ProgressBarControl's pool
        /// when a level ends; resetProgressBar untracks a bar before pooling it.
        /// </summary>
        private static readonly HashSet<ProgressBarControl> progressBarPool = new HashSet<ProgressBarControl>();

        private static readonly Str originalWorkFPSStr = Str.create("originalWorkFPS");
        private static readonly Str progressBarStr = Str.create("workProgressBar");
        private static readonly Str LAST_TIME_SNAPSHOT = Str.create("lastTimeSnapshot");

        /// <summary>
        /// Null when no bar is stored or the stored value is of another type.
        /// </summary>
        public static ProgressBarControl GetProgressBar(WorkStateComponent wqc)
        {
            return wqc.Vars.get(progressBarStr) as ProgressBarControl;
        }
        
        /// <summary>
        /// Untracks, hides and pools one item's bar and drops its key; does nothing when no bar is
        /// stored.
        /// </summary>
        private static void resetProgressBar(WorkStateComponent wqc)
        {
            var progressBar = wqc.Vars.get(progressBarStr) as ProgressBarControl;
            if (progressBar != null)
            {
                progressBarPool.Remove(progressBar);
                progressBar.setActive(false);
                ProgressBarControl.pushToPool(progressBar);
                
                wqc.Vars.removeVarIfExists(progressBarStr);
            }
        }

        private static void refreshWorkProgressBar(WorkStateComponent wqc, float value)
        {
            ProgressBarControl progressBar = GetProgressBar(wqc);
            if (progressBar != null)
            {
                progressBar.setValue(value, false);
            }
        }
        
        /// <summary>
        /// Takes a pooled bar, tracks and shows it, stores it in wqc and attaches it as a child of
        /// the given entity, which is the item itself when overWorker is false.
        /// </summary>
        private static void refreshWorkProgressBar(GameEntity worker, WorkStateComponent wqc, Str progressBarResourceName, bool overWorker = true)
        {
            var animatorComponent = worker.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);

            ProgressBarControl progressBarControl = ProgressBarControl.getFromPool(progressBarResourceName);
            
            progressBarPool.Add(progressBarControl);
            
            progressBarControl.setActive(true);
            wqc.Vars.set(progressBarStr, progressBarControl);

            var sceneObject = worker.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
            
            float heightOffset;
            if(overWorker) {
                heightOffset = animatorComponent.MeshAnimator.getBoundsMaxY(sceneObject) + 0.08f; // hack to lift this thing up to make work process visible
            }else {
                heightOffset = 0;
            }
            sceneObject.Target.addChild(progressBarControl, new Vector3(0f, heightOffset, ProgressBarControl.PROGRESSBAR_Z - sceneObject.PosZ), false);
        }
        
        private class LevelEventListener
        {
            public LevelEventListener()
            {
                Game2.Events.registerListener<TriggerCompletedEvent>(releaseProgressBars);
                Game2.Events.registerListener<LevelUnLoadedEvent>(releaseProgressBars);
            }
            
            /// <summary>
            /// Hides and pools every tracked bar, then empties the set.
            /// </summary>
            private void releaseProgressBars()
            {
                var iterator = progressBarPool.GetEnumerator();
                     
                while (iterator.MoveNext())
                {
                    iterator.Current.setActive(false);
                    ProgressBarControl.pushToPool(iterator.Current);
                }

                progressBarPool.Clear();
            }


            /// <summary>
            /// Only the levelCompleted trigger action releases the bars; other completed triggers
            /// are ignored.
            /// </summary>
            private void releaseProgressBars(TriggerCompletedEvent trigger)
            {
                var triggerUUID = trigger.TRIGGER_ACTION;
                if (triggerUUID == "levelCompleted")
                {
                    this.releaseProgressBars();
                }
            }

            private void releaseProgressBars(LevelUnLoadedEvent trigger)
            {
                this.releaseProgressBars();
            }
        }
        #endregion
    }
}
