/*
 * Keeps per-role pools of worker entities, a per-role priority queue of pending jobs, and the
 * checkmarks shown on entities that have been queued for work. Jobs arrive as
 * AddEntityToQueueEvent through the event bus, and _tryAddToQueue inserts each one into the queue
 * of every actor role it needs; for actor-work features, addCheckMark also spends the cost and
 * places a checkmark. A worker calls acceptWork to try the top entry of its role's queue. Once a
 * path is found, the worker is assigned, marked busy and moved from the at-base set to the
 * out-of-base set; parkWorkerAtBase reverses that when the worker returns, pays out carried
 * results and carries out pending removals. Cancelling a job refunds its cost and takes it out of
 * every role queue, and clearQueue runs on level unload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Trees;
using Application;
using Behaviours;
using EditorEvents;
using Game;
using Gameplay;
using ni.algo.graph;
using ni.ai.b3;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.spots;
using ni.game.units;
using ni.utils;
using ni.utils.calc;
using ni.utils.str;

namespace ni.game.logic.workqueue
{
    public static class UnitWorkQueue
    {
        /// <summary>
        /// isEntityMarked and getMarkersCount read only this map, so its entries are what the rest
        /// of the game sees as marked targets.
        /// </summary>
        private static readonly KeyValueMap<GameEntity, GameEntity> mapCheckMarks = new KeyValueMap<GameEntity, GameEntity>(); // workTarget, checkMark
        /// <summary>
        /// While a target has an entry here, _tryAddToQueue returns true early, so a repeated
        /// request for the same target is not queued a second time.
        /// </summary>
        private static readonly KeyValueMap<GameEntity, AddEntityToQueueEvent> mapJobs = new KeyValueMap<GameEntity, AddEntityToQueueEvent>(); // targetEntity, jobEvent

        /// <summary>
        /// Worker bases are registered per role through registerWorkerRole; acceptActorWork and
        /// registerWorkersAmount use only the first base in the list.
        /// </summary>
        private static readonly KeyValueMap<ni.utils.str.Str, List<WorkerBaseFeature>> myWorkerAcceptors = new KeyValueMap<ni.utils.str.Str, List<WorkerBaseFeature>>();
        /// <summary>
        /// One sorted tree per role, ordered by QueueEntryComparer; a job that needs several roles
        /// is inserted into the tree of each of them.
        /// </summary>
        private static readonly KeyValueMap<ni.utils.str.Str, SortedObjectTree> myWorkQueue = new KeyValueMap<ni.utils.str.Str, SortedObjectTree>();
        /// <summary>
        /// Pending removals per role. unRegisterWorkersAmount adds here when no worker is at base,
        /// and parkWorkerAtBase removes returning workers while the value is above zero.
        /// </summary>
        private static readonly KeyValueMap<ni.utils.str.Str, int> myWorkersRemove = new KeyValueMap<ni.utils.str.Str, int>();

        /// <summary>
        /// incWorker and decWorker move a worker between the at-base and out-of-base sets. The two
        /// free sets mark which of those workers can take a job, and busyWorker drops a worker from
        /// both free sets.
        /// </summary>
        private static readonly KeyValueMap<ni.utils.str.Str, HashSet<GameEntity>> myWorkersAtBase = new KeyValueMap<ni.utils.str.Str, HashSet<GameEntity>>();
        private static readonly KeyValueMap<ni.utils.str.Str, HashSet<GameEntity>> myWorkersOutOfBase = new KeyValueMap<ni.utils.str.Str, HashSet<GameEntity>>();
        private static readonly KeyValueMap<ni.utils.str.Str, HashSet<GameEntity>> myFreeWorkersAtBase = new KeyValueMap<ni.utils.str.Str, HashSet<GameEntity>>();
        private static readonly KeyValueMap<ni.utils.str.Str, HashSet<GameEntity>> myFreeWorkersOutOfBase = new KeyValueMap<ni.utils.str.Str, HashSet<GameEntity>>();
        /// <summary>
        /// Changed only by lockWorkers and unlockWorkers, and read back only through
        /// getWorkersLockedCount in this class.
        /// </summary>
        private static readonly KeyValueMap<ni.utils.str.Str, int> myWorkersLockedCount = new KeyValueMap<ni.utils.str.Str, int>();

        /// <summary>
        /// Scratch list shared by every call to cancelWorkOnItem, so dot lookups do not allocate a
        /// new list each time.
        /// </summary>
        private static readonly IndexedList<Dot> myDotsResult = new IndexedList<Dot>(8);

        /// <summary>
        /// Listeners are registered once, when the class is first touched, so every queue operation
        /// below is driven by the shared event bus.
        /// </summary>
        static UnitWorkQueue()
        {
            Game2.Events.registerListener<TriggerCompletedEvent>(delegate { myWorkersRemove.A(); });
            Game2.Events.registerListener<LevelUnLoadedEvent>(evt => clearQueue());
            Game2.Events.registerListener<AddEntityToQueueEvent>(tryAddToQueue);
            Game2.Events.registerListener<CancelWorkOnItemEvent>(tryCancelWorkOnItem);
            Game2.Events.registerListener<CheckMarkEvent>(checkmarkEventListenerHolder);
        }

        /// <summary>
        /// The body is empty; calling it still triggers the static constructor, which registers the
        /// listeners before any event is fired.
        /// </summary>
        public static void init()
        {
        }

        #region SetGet

        /// <summary>
        /// The four set getters share one pattern: a null result from the map creates a new empty
        /// set, which is passed back to the map under the role and returned, so callers never
        /// receive null.
        /// </summary>
        static HashSet<GameEntity> getFreeWorkersAtBaseSet(ni.utils.str.Str role)
        {
            HashSet<GameEntity> freeWorkers = myFreeWorkersAtBase.B(role);
            if (freeWorkers == null)
            {
                freeWorkers = new HashSet<GameEntity>();
                myFreeWorkersAtBase.A(role, freeWorkers);
            }

            return freeWorkers;
        }
        
        static HashSet<GameEntity> getFreeWorkersOutOfBaseSet(ni.utils.str.Str role)
        {
            HashSet<GameEntity> freeWorkers = myFreeWorkersOutOfBase.B(role);
            if (freeWorkers == null)
            {
                freeWorkers = new HashSet<GameEntity>();
                myFreeWorkersOutOfBase.A(role, freeWorkers);
            }

            return freeWorkers;
        }

        static HashSet<GameEntity> getWorkersAtBaseSet(ni.utils.str.Str role)
        {
            HashSet<GameEntity> workers = myWorkersAtBase.B(role);
            if (workers == null)
            {
                workers = new HashSet<GameEntity>();
                myWorkersAtBase.A(role, workers);
            }

            return workers;
        }

        public static HashSet<GameEntity> getWorkersOutOfBaseSet(ni.utils.str.Str role)
        {
            HashSet<GameEntity> workers = myWorkersOutOfBase.B(role);
            if (workers == null)
            {
                workers = new HashSet<GameEntity>();
                myWorkersOutOfBase.A(role, workers);
            }

            return workers;
        }

        #endregion

        /// <summary>
        /// A worker already out of base may always take more work. A worker at base may take work
        /// only when no out-of-base worker of the role is free; for example, with two free
        /// out-of-base workers an at-base worker gets false.
        /// </summary>
        public static bool canGetWork(ni.utils.str.Str role, GameEntity worker)
        {
            HashSet<GameEntity> outOfBaseSet = getWorkersOutOfBaseSet(role);
            if (outOfBaseSet.Contains(worker))
            {
                return true;
            }

            return getFreeWorkersOutOfBaseSet(role).Count == 0;
        }

        #region Workers
        
        /// <summary>
        /// Creates up to count workers and stops at the first entity that cannot be created. Each
        /// worker is placed at the dot of the first registered base, parked, and given the idle
        /// behaviour tree.
        /// </summary>
        public static void registerWorkersAmount(ni.utils.str.Str role, int count)
        {
            for (int i = 0; i < count; i++)
            {
                GameEntity worker = Game2.Descriptors.createAndBindEntity(role);
                if (worker == null)
                {
                    break;
                }

                TransformComponent posComp = worker.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
                // The worker's target is deactivated here, before it is placed and parked.
                posComp.Target().setActive(false);
                
                List<WorkerBaseFeature> workerBases = getWorkerBases(role);
                if (workerBases != null && workerBases.Count > 0)
                {
                    WorkerBaseFeature workerBaseFeature = workerBases[0];
                    UnitsManager.placeEntityAtDot(worker, ni.utils.str.Str.create(workerBaseFeature.myDot), workerBaseFeature.myWorkerBaseEntity);
                    posComp.ApplyTransform();
                }
                
                // Parking records the worker's pose and counts it at base as a free worker. If
                // removals are pending for the role, the new worker is removed immediately
                // instead.
                parkWorkerAtBase(worker);
                
                BlackboardComponent btreeComponent = worker.a<BlackboardComponent>(BlackboardComponent.BlackboardTypeId);
                btreeComponent.Blackboard.setRootTask(AIEngine.getBTree(SystemStrings.str_idle));
            }
        }

        /// <summary>
        /// The three values written here are what parkWorkerAtBase later reads back to restore the
        /// worker's facing, position and animation sequence on each return.
        /// </summary>
        public static void storeInitialCameraAndPosition(WorkStateComponent blackboardComponent, int cameraIndex, Vector3 position, int sequenceIndex)
        {
            blackboardComponent.Vars.A(SystemStrings.str_workerParkedCamera, cameraIndex);
            blackboardComponent.Vars.A(SystemStrings.str_workerParkedPosition, position);
            blackboardComponent.Vars.A(SystemStrings.str_workerParkedSequence, sequenceIndex);
        }

        /// <summary>
        /// Called when a worker is first created and each time it returns to base. It marks the
        /// worker as parked, restores or records its pose, pays out any carried result, then either
        /// removes the worker for a pending removal or counts it as free at base.
        /// </summary>
        public static void parkWorkerAtBase(GameEntity worker)
        {
            WorkQueueComponent userActionComp = worker.a<WorkQueueComponent>(WorkQueueComponent.WorkQueueComponentTypeId);
            WorkStateComponent blackboardComponent = worker.a<WorkStateComponent>(WorkStateComponent.TypeId);
            blackboardComponent.Vars.A(SystemStrings.str_worker_parked, true);
            
            SteeringHeading unitRandomizerComponent = worker.a<SteeringHeading>(SteeringHeading.SteeringHeadingTypeId);
            TransformComponent posComp = worker.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            FeatureCallbackRegistry roleComponent = worker.a<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);

            // Without a role registry only the parked flag is set; the worker is not counted in
            // any set and no event is fired.
            if (roleComponent == null)
            {
                return;
            }

            ni.utils.str.Str role = roleComponent.descriptor.getRole();
            MeshAnimator meshAnimator = worker.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator();

            // The first park captures the current camera sector, position and sequence. Every
            // later park restores that captured pose, so the worker reappears at the same spot.
            if (blackboardComponent.Vars.a(SystemStrings.str_workerParkedCamera))
            {
                unitRandomizerComponent.SetHeadingFromIndex((int)blackboardComponent.Vars.B(SystemStrings.str_workerParkedCamera), meshAnimator.getCamerasCount());
                var position = (Vector3)blackboardComponent.Vars.B(SystemStrings.str_workerParkedPosition);
                posComp.PosX = position.x;
                posComp.PosY = position.y;
                posComp.PosZ = position.z;
                meshAnimator.setSequence((int)blackboardComponent.Vars.B(SystemStrings.str_workerParkedSequence), SequenceSwitchType.Normal);
            }
            else
            {
                storeInitialCameraAndPosition(blackboardComponent, unitRandomizerComponent.GetSectorIndex(meshAnimator.getCamerasCount()), posComp.GetPosition(), meshAnimator.getCurrentSequenceIndex());
            }
            
            if (userActionComp != null)
            {
                // The payout runs only when the worker's job is no longer queued and this role's
                // result is the bag result.
                if (userActionComp.AddEntityEvent != null && !userActionComp.IsQueued && userActionComp.AddEntityEvent.getActorData(role).myResult == SystemStrings.str_bagResult)
                {
                    FeatureBase bagBaseFeature = blackboardComponent.Vars.B(SystemStrings.str_returnedToBase) as FeatureBase;
                    if (bagBaseFeature != null)
                    {

                        // The feature stored under returnedToBase runs its actions on the worker,
                        // and its change-variables action supplies the resource list that is
                        // announced.
                        bagBaseFeature.doActions(worker);

                        ChangeVariablesAction changeVariablesAction = bagBaseFeature.getActionByType(SystemStrings.str_changeVariables) as ChangeVariablesAction;
                        if (changeVariablesAction != null)
                        {
                            List<CalcVarBase> changes = changeVariablesAction.myVariables;
                            if (changes.Count > 0)
                            {
                                // The event is positioned at the worker base entity rather than at
                                // the worker itself.
                                Game2.Events.fireEvent(new ResourcesAddedEvent(changes, userActionComp.WorkerFeature.myWorkerBaseEntity.a<TransformComponent>(TransformComponent.TransformComponentTypeId).GetPosition()));
                            }
                        }
                        // The returnedToBase var is cleared once handled, so the same feature does
                        // not pay out again on the next park.
                        blackboardComponent.Vars.b(SystemStrings.str_returnedToBase);
                    }
                }
                // The work queue is cleared on every park that has a WorkQueueComponent, whether
                // or not a payout happened.
                userActionComp.ClearWorkQueue();
            }

            roleComponent = worker.a<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
            role = roleComponent.descriptor.getRole();
            
            // A pending removal takes this worker out of both out-of-base sets, removes the entity
            // and lowers the counter by one. No WorkerParkedEvent is fired in that case.
            int countToRemove = getWorkersToRemove(role);
            if (countToRemove > 0)
            {
                getWorkersOutOfBaseSet(role).Remove(worker);
                getFreeWorkersOutOfBaseSet(role).Remove(worker);
                removeWorker(worker);
                setWorkersToRemove(role, countToRemove - 1);
                return;
            }
            else
            {
                incWorker(roleComponent.descriptor.getRole(), worker);
            }

            var workerBaseFeature = roleComponent.descriptor.getFeature(SystemStrings.str_workerBase) as WorkerBaseFeature;
            // The mesh stays visible only for a self-based worker base that is not flagged
            // invisible at base; a missing worker-base feature also hides it.
            if (workerBaseFeature == null || !workerBaseFeature.mySelfBased || workerBaseFeature.myInvisibleAtBase)
            {
                meshAnimator.setActive(false);
            }
            
            Game2.Events.fireEvent(new WorkerParkedEvent(role));
        }

        /// <summary>
        /// The free set is chosen by the worker's current location: a member of the out-of-base set
        /// becomes free out of base, and any other worker becomes free at base.
        /// </summary>
        public static void freeWorker(ni.utils.str.Str role, GameEntity worker)
        {
            HashSet<GameEntity> workersOutOfBase = getWorkersOutOfBaseSet(role);
            if (workersOutOfBase.Contains(worker))
            {
                getFreeWorkersOutOfBaseSet(role).Add(worker);
            }
            else
            {
                getFreeWorkersAtBaseSet(role).Add(worker);
            }
            
            Game2.Events.fireEvent(new WorkerFreeEvent(role, worker));
        }

        /// <summary>
        /// The worker is removed from both free sets, so the caller does not need to know where it
        /// is.
        /// </summary>
        public static void busyWorker(ni.utils.str.Str role, GameEntity worker)
        {
            HashSet<GameEntity> freeWorkersAtBase = getFreeWorkersAtBaseSet(role);
            freeWorkersAtBase.Remove(worker);
            
            HashSet<GameEntity> freeWorkersOutOfBase = getFreeWorkersOutOfBaseSet(role);
            freeWorkersOutOfBase.Remove(worker);

            Game2.Events.fireEvent(new WorkerBusyEvent(role));
        }

        /// <summary>
        /// The role's counter is read, shifted by count and written back; unlockWorkers does the
        /// reverse. No bound is applied to the result here.
        /// </summary>
        public static void lockWorkers(ni.utils.str.Str role, int count = 1)
        {
            int lockedCount = myWorkersLockedCount.B(role) + count;
            myWorkersLockedCount.A(role, lockedCount);
        }

        public static void unlockWorkers(ni.utils.str.Str role, int count = 1)
        {
            int lockedCount = myWorkersLockedCount.B(role) - count;
            myWorkersLockedCount.A(role, lockedCount);
        }
        
        /// <summary>
        /// The sum of both free sets, at base and out of base; busy workers are not counted.
        /// </summary>
        public static int getFreeWorkersCount(ni.utils.str.Str role)
        {
            return getFreeWorkersAtBaseSet(role).Count + getFreeWorkersOutOfBaseSet(role).Count;
        }

        public static int getTotalWorkersCount(ni.utils.str.Str role)
        {
            return getWorkersAtBaseCount(role) + getWorkersOutOfBaseCount(role);
        }

        /// <summary>
        /// The out-of-base removal must come before freeWorker, because freeWorker picks the free
        /// set by checking out-of-base membership. In the other order, a returning worker would
        /// land in the out-of-base free set.
        /// </summary>
        public static void incWorker(ni.utils.str.Str workerRole, GameEntity worker)
        {
            getWorkersAtBaseSet(workerRole).Add(worker);
            getWorkersOutOfBaseSet(workerRole).Remove(worker);
            freeWorker(workerRole, worker);
            
            Game2.Events.fireEvent(new WorkersAmountAtBaseChangedEvent(workerRole, getWorkersAtBaseCount(workerRole)));
        }

        /// <summary>
        /// The worker is moved to the out-of-base set only while its parked flag is set, and the
        /// flag is cleared here. A call for an unparked worker changes no set but still fires the
        /// count event.
        /// </summary>
        public static void decWorker(ni.utils.str.Str workerRole, GameEntity worker)
        {
            WorkStateComponent blackboardComponent = worker.a<WorkStateComponent>(WorkStateComponent.TypeId);
            if (blackboardComponent.Vars.a(SystemStrings.str_worker_parked))
            {
                getWorkersAtBaseSet(workerRole).Remove(worker);
                getWorkersOutOfBaseSet(workerRole).Add(worker);
                
                blackboardComponent.Vars.b(SystemStrings.str_worker_parked);
            }

            Game2.Events.fireEvent(new WorkersAmountAtBaseChangedEvent(workerRole, getWorkersAtBaseCount(workerRole)));
        }

        public static int getWorkersAtBaseCount(ni.utils.str.Str role)
        {
            return getWorkersAtBaseSet(role).Count;
        }

        public static int getWorkersOutOfBaseCount(ni.utils.str.Str role)
        {
            return getWorkersOutOfBaseSet(role).Count;
        }
        
        public static int getWorkersLockedCount(ni.utils.str.Str role)
        {
            return myWorkersLockedCount.B(role);
        }
        
        public static int getWorkersToRemove(ni.utils.str.Str role)
        {
            return myWorkersRemove.B(role);
        }

        public static void setWorkersToRemove(ni.utils.str.Str role, int counter)
        {
            myWorkersRemove.A(role, counter);
        }
        
        /// <summary>
        /// Removes one at-base worker per call and recurses with count minus one. The loop breaks
        /// right after removing because a HashSet cannot keep enumerating after it is modified.
        /// Whatever part of count cannot be met at base is added to the pending removals; for
        /// example, count 3 with one worker at base removes that one, then recurses with 2, finds
        /// the set empty and adds 2.
        /// </summary>
        public static void unRegisterWorkersAmount(ni.utils.str.Str role, int count)
        {
            HashSet<GameEntity> workersAtBase = getWorkersAtBaseSet(role);
            if (workersAtBase.Count > 0)
            {
                foreach (GameEntity worker in workersAtBase)
                {
                    workersAtBase.Remove(worker);
                    getFreeWorkersAtBaseSet(role).Remove(worker);
                    removeWorker(worker);
                    break;
                }

                if (count > 1)
                {
                    unRegisterWorkersAmount(role, count - 1);
                }
                return;
            }

            KeyValueMap<ni.utils.str.Str, int> map = myWorkersRemove;
            ni.utils.str.Str key = role;
            int count2 = map.B(key);
            map.A(key, count2 + count);
        }
        
        public static void removeWorker(GameEntity entity)
        {
            // Only entities that are still alive are passed on.
            if (entity.isAlive())
            {
                Game2.Tweener.a(entity);
            }
        }

        #endregion

        #region WorkQueue

        public static bool isThereWork(ni.utils.str.Str role)
        {
            SortedObjectTree queue = getQueue(role);
            return queue.Count() > 0;
        }

        /// <summary>
        /// The check refuses the job unless enough workers are free to complete its crew. For
        /// example, with 3 required, 1 assigned and 1 free, the test is 2 &gt; 1, so the job is
        /// refused. A null path to the interaction dot also refuses it, and in both cases the job
        /// stays queued.
        /// </summary>
        static bool acceptActorWork(ni.utils.str.Str role, GameEntity worker, SortedObjectTree queue, List<WorkerBaseFeature> list, TreeNode min, AddEntityToQueueEvent evt)
        {
            if (evt.getRequiredWorkersCount(role) - evt.getAssignedWorkersCount(role) > getFreeWorkersCount(role))
            {
                return false;
            }

            WorkerBaseFeature workerBaseFeature = list[0];
            
            EntityHandle targetEntity = evt.myEntity;
            List<Node<SpotNode>> path = WorkerBaseFeature.findPath(worker, targetEntity, evt.getActorData(role).myInteractionDot);
            if (path == null)
            {
                return false;
            }

            evt.addWorker(role, worker);
            // The entry leaves this role's queue only once the crew for the role is full, so later
            // workers can still join a partly staffed job.
            if (evt.getAssignedWorkersCount(role) == evt.getRequiredWorkersCount(role))
            {
                queue.Remove(min);
            }

            workerBaseFeature.processWorkRequest(evt, path, worker);

            // busyWorker takes the worker out of the free sets, and decWorker then moves it out of
            // base if it was parked.
            busyWorker(role, worker);
            decWorker(role, worker);

            return true;
        }

        
        /// <summary>
        /// Only the top entry of the queue is tried. If that entry cannot be accepted, the result
        /// is false even when a lower entry could be taken.
        /// </summary>
        public static bool acceptWork(ni.utils.str.Str role, GameEntity worker)
        {
            SortedObjectTree queue = getQueue(role);
            if (queue == null || queue.Count() == 0)
            {
                return false;
            }
            
            List<WorkerBaseFeature> workerBaseFeatures = myWorkerAcceptors.B(role);
            if (workerBaseFeatures != null && workerBaseFeatures.Count > 0)
            {
                // MaxNode is used, so the entry that CompareTo ranks highest is served first.
                TreeNode min = queue.MaxNode();
                var evt = (AddEntityToQueueEvent) min.Value();
                return acceptActorWork(role, worker, queue, workerBaseFeatures, min, evt);
            }

            return false;
        }

        /// <summary>
        /// Removes the job from this role's queue only; queues of other roles in the same job keep
        /// their entries.
        /// </summary>
        public static void rejectWork(ni.utils.str.Str role, AddEntityToQueueEvent work)
        {
            SortedObjectTree queue = getQueue(role);
            queue.RemoveKey(work);
        }
        
        public static List<WorkerBaseFeature> getWorkerBases(ni.utils.str.Str role)
        {
            return myWorkerAcceptors.B(role);
        }

        /// <summary>
        /// List.Add does not check for duplicates, and unRegisterWorkerRole removes only the first
        /// matching entry.
        /// </summary>
        public static void registerWorkerRole(ni.utils.str.Str role, WorkerBaseFeature workerBaseFeature)
        {
            List<WorkerBaseFeature> listnat = myWorkerAcceptors.B(role);
            if (listnat == null)
            {
                listnat = new List<WorkerBaseFeature>();
                myWorkerAcceptors.A(role, listnat);
            }
            listnat.Add(workerBaseFeature);
        }

        public static void unRegisterWorkerRole(ni.utils.str.Str role, WorkerBaseFeature workerBaseFeature)
        {
            List<WorkerBaseFeature> listnat = myWorkerAcceptors.B(role);
            if (listnat != null)
            {
                listnat.Remove(workerBaseFeature);
            }
        }

        #endregion

        #region CheckMark

        static void addJobTarget(AddEntityToQueueEvent evt)
        {
            mapJobs.a(evt.myEntity, evt);
        }

        static void removeJobTarget(GameEntity entity)
        {
            mapJobs.b(entity);
        }

        /// <summary>
        /// removeJobTarget runs even when no checkmark is found. CheckMarkEvent is fired only when
        /// a checkmark existed, and it carries workCancel so listeners can tell a cancellation from
        /// a normal finish.
        /// </summary>
        public static void removeCheckMark(GameEntity entity, bool workCancel = false)
        {
            removeJobTarget(entity);
            GameEntity checkMark = mapCheckMarks.B(entity);
            if (checkMark != null)
            {
                mapCheckMarks.b(entity);
                EntityUtils.destroyCheckmark(entity, checkMark);
                Game2.Events.fireEvent(new CheckMarkEvent(entity, false, workCancel));
            }
        }

        /// <summary>
        /// Runs the target's checkmarkAdded or checkmarkRemoved feature actions. Invalid targets
        /// and targets without a role registry are ignored.
        /// </summary>
        public static void checkmarkEventListenerHolder(CheckMarkEvent evt) {
            if (EntityUtils.isEntityValid(evt.targetEntity)) {
                FeatureCallbackRegistry roleComponent = evt.targetEntity.a<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
                if (roleComponent != null) {
                    if (evt.isAdded) {
                        FeatureBase addedFeature = roleComponent.descriptor.getFeature(SystemStrings.str_checkmarkAdded);
                        if (addedFeature != null) {
                            addedFeature.doActions(evt.targetEntity);
                        }
                    } else {
                        FeatureBase removedFeature = roleComponent.descriptor.getFeature(SystemStrings.str_checkmarkRemoved);
                        if (removedFeature != null) {
                            removedFeature.doActions(evt.targetEntity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A job that already has workers at its work place cannot be cancelled. With no job, only
        /// the checkmark is removed, with workCancel false.
        /// </summary>
        public static void cancelWorkOnItem(GameEntity entity, AddEntityToQueueEvent acceptedJob)
        {
            if (acceptedJob != null && acceptedJob.myWorkersAtWorkPlace != 0) {
                return;
            }
            
            removeCheckMark(entity, acceptedJob != null);

            if (acceptedJob != null)
            {
                acceptedJob.cancelWork();
                // For each actor role, the job leaves that role's queue. The dots matching the
                // role's interaction dot are collected into the shared list, and each one's id is
                // removed from the target's DotManager.
                for (int i = 0; i < acceptedJob.getActorRoles().Count; i++)
                {
                    SortedObjectTree queue = getQueue(acceptedJob.getActorRoles()[i]);
                    queue.RemoveKey(acceptedJob);
                    
                    myDotsResult.b();
                    DotManager patrolTriggerTypeComponent = entity.a<DotManager>(DotManager.TypeId);
                    patrolTriggerTypeComponent.CollectByData(acceptedJob.getActorData(acceptedJob.getActorRoles()[i]).myInteractionDot, myDotsResult);
                    for (int j = 0; j < myDotsResult.A(); j++)
                    {
                        patrolTriggerTypeComponent.RemoveId(myDotsResult.b(j).myId);
                    }
                }
                removeJobTarget(entity);

                FeatureBase queueFeature = acceptedJob.myFeatureBase;
                if (queueFeature != null)
                {
                    // After the refund, the same cost list is announced both as resources added at
                    // the target's position and as a refund.
                    queueFeature.refundCost();
                    if (queueFeature.getCost().Count > 0)
                    {
                        Game2.Events.fireEvent(new ResourcesAddedEvent(queueFeature.getCost(), entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId).Target().transform.position));
                        Game2.Events.fireEvent(new RefundCostEvent(queueFeature.getCost()));
                    }
                }

                WorkStateComponent blackboardComponent = entity.a<WorkStateComponent>(WorkStateComponent.TypeId);
                // This undoes the acceptedForWork marker that addCheckMark set on the target.
                blackboardComponent.Vars.A(SystemStrings.str_acceptedForWork, null);
            }
        }
        
        #endregion

        /// <summary>
        /// Created on first use with QueueEntryComparer, so every role has a queue even before any
        /// job arrives.
        /// </summary>
        static SortedObjectTree getQueue(ni.utils.str.Str role)
        {
            SortedObjectTree queue = myWorkQueue.B(role);
            if (queue == null)
            {
                queue = new SortedObjectTree(new QueueEntryComparer());
                myWorkQueue.A(role, queue);
            }

            return queue;
        }

        static void tryAddToQueue(AddEntityToQueueEvent evt)
        {
            bool markChanged;
            bool added = _tryAddToQueue(evt, out markChanged);
            // The fallback actions run only for actor-work jobs that were rejected. A job already
            // held for the target returns true, so it does not count as rejected.
            if (evt.myIsActorWorkFeature && !markChanged && !added)
            {
                ActorWorkFeature workFeature = EntityUtils.getActorWorkFeature(evt.myEntity);
                if (workFeature != null)
                {
                    workFeature.doActionsWhenCannotQueueForFork(evt.myEntity);
                }
            }
        }

        static void tryCancelWorkOnItem(CancelWorkOnItemEvent evt)
        {
            // The handle is cast to GameEntity through object.
            tryCancelWorkOnItem((GameEntity)(object) evt.myEntity);
        }

        public static void tryCancelWorkOnItem(GameEntity entity)
        {
            AddEntityToQueueEvent addEntityToQueueEvent = mapJobs.B(entity);
            cancelWorkOnItem(entity, addEntityToQueueEvent);
        }

        /// <summary>
        /// Rejects dead targets and targets under construction. It also rejects a feature that no
        /// longer matches the descriptor's feature of the same name, unless the target has a
        /// features menu.
        /// </summary>
        static bool _tryAddToQueue(AddEntityToQueueEvent evt, out bool markChanged)
        {
            markChanged = false;
            if (!evt.myEntity.isAlive())
            {
                return false;
            }

            if (EntityUtils.isUnderConstruction(evt.myEntity))
            {
                return false;
            }

            FeatureCallbackRegistry roleComponent = evt.myEntity.a<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
            if (roleComponent != null && roleComponent.descriptor.getFeature(evt.myFeatureBase.getName()) != evt.myFeatureBase &&
                roleComponent.descriptor.getFeature(SystemStrings.str_featuresMenu) == null)
            {
                return false;
            }

            // A target that already has an accepted job reports success without being queued
            // again, and markChanged stays false.
            if (mapJobs.B(evt.myEntity) != null)
            {
                return true;
            }

            List<ni.utils.str.Str> actorRoles = evt.getActorRoles();
            for (int i = 0; i < actorRoles.Count; i++)
            {
                SortedObjectTree queue = getQueue(actorRoles[i]);
                queue.Add(evt);
            }

            if (evt.myIsActorWorkFeature)
            {
                addCheckMark(evt.myFeatureBase, evt);
            }

            // markChanged is set even for jobs that are not actor work, which only means the job
            // was newly queued.
            markChanged = true;
            return true;
        }
        
        /// <summary>
        /// Spends the feature's cost and announces it at the target's position when the cost is
        /// non-empty. It then attaches the checkmark, records the job, marks the target as accepted
        /// for work and fires one TagEvent per actor role before the CheckMarkEvent.
        /// </summary>
        static void addCheckMark(FeatureBase queueForWork, AddEntityToQueueEvent evt)
        {
            TransformComponent posComp = evt.myEntity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            queueForWork.canDoActionsAndSpend();
            List<CalcVarBase> cost = queueForWork.getCost();
            if (cost.Count > 0)
            {
                Game2.Events.fireEvent(new ResourcesRemovedEvent(cost, posComp.Target().transform.position));
            }

            mapCheckMarks.A(evt.myEntity, EntityUtils.addCheckmark(evt.myEntity));
            addJobTarget(evt);

            WorkStateComponent blackboardComponent = evt.myEntity.a<WorkStateComponent>(WorkStateComponent.TypeId);
            blackboardComponent.Vars.A(SystemStrings.str_acceptedForWork, SystemStrings.str_acceptedForWork);

            List<ni.utils.str.Str> actorRoles = evt.getActorRoles();
            for (int i = 0; i < actorRoles.Count; i++)
            {
                Game2.Events.fireEvent(new TagEvent(actorRoles[i]));
            }

            Game2.Events.fireEvent(new CheckMarkEvent(evt.myEntity, true, false));
        }

        /// <summary>
        /// Both arguments are cast to AddEntityToQueueEvent, so only that type can be stored in
        /// these trees.
        /// </summary>
        private class QueueEntryComparer : IComparer
        {
            public int Compare(object x1, object y1)
            {
                var x = (AddEntityToQueueEvent) x1;
                var y = (AddEntityToQueueEvent) y1;
                return x.CompareTo(y);
            }
        }
        
        
        public static int getMarkersCount()
        {
            return mapCheckMarks.Count;
        }

        public static bool isEntityMarked(GameEntity entity)
        {
            return mapCheckMarks.B(entity) != null;
        }

        /// <summary>
        /// myWorkerAcceptors is not touched here, so registered worker bases remain across a level
        /// unload.
        /// </summary>
        public static void clearQueue()
        {
            myWorkersRemove.A();
            myWorkersAtBase.A();
            myWorkersOutOfBase.A();
            myFreeWorkersAtBase.A();
            myFreeWorkersOutOfBase.A();
            myWorkersLockedCount.A();
            mapCheckMarks.A();
            mapJobs.A();
            myWorkQueue.A();
        }

        public delegate void WorkerAcceptor();

        /// <summary>
        /// Free out-of-base workers are preferred over free ones at base. Within a set, the one
        /// returned depends on HashSet enumeration order, which is not specified. Returns null when
        /// no worker of the role is free.
        /// </summary>
        public static GameEntity getFreeWorker(ni.utils.str.Str role)
        {
            HashSet<GameEntity>.Enumerator outIterator = getFreeWorkersOutOfBaseSet(role).GetEnumerator();
            if (outIterator.MoveNext())
            {
                return outIterator.Current;
            }
            
            HashSet<GameEntity>.Enumerator intIterator = getFreeWorkersAtBaseSet(role).GetEnumerator();
            if (intIterator.MoveNext())
            {
                return intIterator.Current;
            }
            
            return null;
        }
    }
    
    /// <summary>
    /// Fired by freeWorker with the role and the worker that became free.
    /// </summary>
    public class WorkerFreeEvent : AbstractEvent
    {
        public readonly ni.utils.str.Str ROLE;
        public readonly GameEntity myWorker;

        public WorkerFreeEvent(ni.utils.str.Str role, GameEntity worker)
        {
            ROLE = role;
            myWorker = worker;
        }
    }

    /// <summary>
    /// Fired by busyWorker; it carries only the role, not the worker.
    /// </summary>
    public class WorkerBusyEvent : AbstractEvent
    {
        public ni.utils.str.Str ROLE;

        public WorkerBusyEvent(ni.utils.str.Str role)
        {
            ROLE = role;
        }
    }

    /// <summary>
    /// Fired by incWorker and decWorker with the role's at-base count after the change.
    /// </summary>
    public class WorkersAmountAtBaseChangedEvent : AbstractEvent
    {
        public ni.utils.str.Str ROLE;
        public int AMOUNT;

        public WorkersAmountAtBaseChangedEvent(ni.utils.str.Str role, int amount)
        {
            ROLE = role;
            AMOUNT = amount;
        }
    }

    /// <summary>
    /// Fired by cancelWorkOnItem right after the matching ResourcesAddedEvent, with the same cost
    /// list.
    /// </summary>
    public class RefundCostEvent : AbstractEvent
    {
        public readonly List<CalcVarBase> RESOURCES;

        public RefundCostEvent(List<CalcVarBase> resources)
        {
            RESOURCES = resources;
        }
    }

    /// <summary>
    /// Raised on a bag payout at the worker base's position, and on a refund at the target's
    /// position.
    /// </summary>
    public class ResourcesAddedEvent : AbstractEvent
    {
        public List<CalcVarBase> RESOURCES;
        public Vector3 POSITION;

        public ResourcesAddedEvent(List<CalcVarBase> resources, Vector3 position)
        {
            RESOURCES = resources;
            POSITION = position;
        }
    }

    /// <summary>
    /// Raised by addCheckMark when queuing a job spends a non-empty cost.
    /// </summary>
    public class ResourcesRemovedEvent : AbstractEvent
    {
        public List<CalcVarBase> RESOURCES;
        public Vector3 POSITION;

        public ResourcesRemovedEvent(List<CalcVarBase> resources, Vector3 position)
        {
            RESOURCES = resources;
            POSITION = position;
        }
    }

    /// <summary>
    /// The constructor takes the worker first and the target second.
    /// </summary>
    public class WorkerArrivedEvent : AbstractEvent
    {
        public readonly GameEntity myTarget;
        public readonly GameEntity myWorker;

        public WorkerArrivedEvent(GameEntity worker, GameEntity target)
        {
            myTarget = target;
            myWorker = worker;
        }
    }

    /// <summary>
    /// Carries the queued job whose actions could not be done.
    /// </summary>
    public class CantDoActionsEvent : AbstractEvent
    {
        public AddEntityToQueueEvent myAddEntityToQueueEvent;

        public CantDoActionsEvent(AddEntityToQueueEvent addEvent)
        {
            myAddEntityToQueueEvent = addEvent;
        }
    }

    /// <summary>
    /// The constructor order is actor, role, target, and the actor is stored as myWorker.
    /// </summary>
    public class WorkerRunningToEntity : AbstractEvent
    {
        public ni.utils.str.Str myActorRole;
        public EntityHandle myTarget;
        public EntityHandle myWorker;

        public WorkerRunningToEntity(EntityHandle actor, ni.utils.str.Str actorRole, EntityHandle target)
        {
            myWorker = actor;
            myActorRole = actorRole;
            myTarget = target;
        }
    }

    /// <summary>
    /// Carries a single worker base feature.
    /// </summary>
    public class WorkerBaseFeatureEvent : AbstractEvent
    {
        public readonly WorkerBaseFeature myWorkerBaseFeature;

        public WorkerBaseFeatureEvent(WorkerBaseFeature workerBaseFeature)
        {
            myWorkerBaseFeature = workerBaseFeature;
        }
    }
}
