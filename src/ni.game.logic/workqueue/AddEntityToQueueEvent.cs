/*
 * Events for a work queue that pairs worker entities with entities that need work.
 * AddEntityToQueueEvent is a work request. It holds the actor roles, the required count and the
 * actor data for each role, either taken from an ActorWorkFeature or passed in for other features.
 * It also records which workers are assigned to each role. The other events report steps on a work
 * item, a parked worker and a check-mark change. Each comparable class keeps its own static
 * counter, so CompareTo orders one class's instances by creation and treats events for the same
 * entity, or the same pair, as equal.
 */
using System;
using System.Collections.Generic;
using ni.utils.str;
using ni.game.logic.features;
using ni.events;
using Behaviours;
using EditorEvents;
using Game;

namespace ni.game.logic.workqueue
{
    public class AddEntityToQueueEvent : AbstractEvent, IComparable
    {
        /// <summary>
        /// Shared by all instances of this class; each constructor takes the next value, so the
        /// first request gets 0 and the next gets 1.
        /// </summary>
        static int __system_indexer = 0;
        public readonly int __system_index;

        /// <summary>
        /// Assigned workers by role; a role gets an entry only on its first addWorker call.
        /// </summary>
        private readonly Dictionary<Str, List<GameEntity>> myWorkers = new Dictionary<Str, List<GameEntity>>();
        public readonly FeatureBase myFeatureBase;
        public bool myIsActorWorkFeature;

        private int myTotalActorsCount;
        private List<Str> myActorRoles;
        private Dictionary<Str, int> myActorCounts;
        private Dictionary<Str, List<ActorData>> myActorsData;

        public readonly GameEntity myEntity;
        /// <summary>
        /// Valid for requests built with the ActorWorkFeature constructor; throws
        /// InvalidCastException if another FeatureBase type was passed to the second constructor.
        /// </summary>
        public ActorWorkFeature myActorWorkFeature
        {
            get
            {
                return (ActorWorkFeature)myFeatureBase;
            }
        }

        public int myWorkersAtWorkPlace;

        /// <summary>
        /// Конструктор для ActorWorkFeature (конструктор по умолчанию).
        /// </summary>
        /// <param name="feature">Feature.</param>
        /// <param name="entity">Entity.</param>
        public AddEntityToQueueEvent(ActorWorkFeature feature, GameEntity entity)
        {
            __system_index = __system_indexer++;
            myFeatureBase = feature;

            myIsActorWorkFeature = true;

            myTotalActorsCount = feature.getTotalActorsCount();
            myActorRoles = feature.getActorRoles();
            myActorCounts = feature.getActorCounts();
            myActorsData = feature.getActorsData();

            myEntity = entity;
        }

        /// <summary>
        /// Конструктор для других (кастомных) фич.
        /// </summary>
        /// <param name="totalActorCount"></param>
        /// <param name="actorRoles"></param>
        /// <param name="actorCounts"></param>
        /// <param name="actorsData"></param>
        /// <param name="feature"></param>
        /// <param name="entity"></param>
        public AddEntityToQueueEvent(int totalActorCount, List<Str> actorRoles, Dictionary<Str, int> actorCounts, 
            Dictionary<Str, List<ActorData>> actorsData, FeatureBase feature, GameEntity entity)
        {
            __system_index = __system_indexer++;
            myFeatureBase = feature;

            myIsActorWorkFeature = false;

            // The caller's collections are kept by reference, so later changes to them show
            // through the FeatureBase region getters.
            myTotalActorsCount = totalActorCount;
            myActorRoles = actorRoles;
            myActorCounts = actorCounts;
            myActorsData = actorsData;

            myEntity = entity;
        }

        public List<GameEntity> getWorkers(Str role)
        {
            // Returns null, not an empty list, for a role that has no assigned worker yet.
            if (myWorkers.ContainsKey(role))
            {
                return myWorkers[role];
            }

            return null;
        }

        public int getAssignedWorkersCount(Str workerRole)
        {
            if (myWorkers.ContainsKey(workerRole))
            {
                return myWorkers[workerRole].Count;
            }

            return 0;
        }

        public void addWorker(Str workerRole, GameEntity entity)
        {
            // There is no duplicate check, so adding the same entity twice stores it twice and
            // raises getAssignedWorkersCount by two.
            if (!myWorkers.ContainsKey(workerRole))
            {
                myWorkers.Add(workerRole, new List<GameEntity>());
            }

            myWorkers[workerRole].Add(entity);
        }

        public void cancelWork()
        {
            // For every assigned worker in all roles, sets IsQueued to true on its
            // WorkQueueComponent. It then clears the map, so getWorkers returns null and counts
            // return 0 for every role.
            var enumerator = myWorkers.GetEnumerator();
            while (enumerator.MoveNext())
            {
                List<GameEntity> workers = enumerator.Current.Value;

                for (int i = 0; i < workers.Count; ++i)
                {
                    workers[i].a<WorkQueueComponent>(WorkQueueComponent.WorkQueueComponentTypeId).IsQueued = true;
                }
            }

            myWorkers.Clear();
        }

        public int CompareTo(object obj)
        {
            // Throws InvalidCastException if obj is of another type.
            AddEntityToQueueEvent other = (AddEntityToQueueEvent)obj;

            // Requests for the same entity compare as equal whatever their age, so a sorted
            // collection such as SortedSet keeps only one of them. Other requests order by
            // creation: indices 3 and 7 give -4, which puts the older first.
            if (ReferenceEquals(myEntity, other.myEntity))
            {
                return 0;
            }

            return (__system_index - other.__system_index);
        }

        #region FeatureBase

        public List<Str> getActorRoles()
        {
            return myActorRoles;
        }

        public ActorData getActorData(Str actorRole, int actorNumber = 0)
        {
            // Throws KeyNotFoundException for an unknown role, and ArgumentOutOfRangeException
            // when actorNumber is outside that role's list.
            return myActorsData[actorRole][actorNumber];
        }

        public int getRequiredWorkersCount(Str role)
        {
            // An unknown role throws KeyNotFoundException.
            return myActorCounts[role];
        }

        public int getTotalActorsAmount()
        {
            return myTotalActorsCount;
        }

        #endregion

    }

    public class BeforeWorkOnItemEvent : AbstractEvent, IComparable
    {
        static int __system_indexer = 0;
        public readonly int __system_index;

        public readonly EntityHandle myEntity;

        public BeforeWorkOnItemEvent(EntityHandle entity)
        {
            __system_index = __system_indexer++;
            myEntity = entity;
        }

        public int CompareTo(object obj)
        {
            BeforeWorkOnItemEvent other = (BeforeWorkOnItemEvent)obj;

            // Same rule as the work request: the same entity means equal, otherwise order follows
            // this class's own counter.
            if (ReferenceEquals(myEntity, other.myEntity))
            {
                return 0;
            }

            return (__system_index - other.__system_index);
        }
    }

    public class CancelWorkOnItemEvent : AbstractEvent, IComparable
    {
        static int __system_indexer = 0;
        public readonly int __system_index;

        public readonly EntityHandle myEntity;
        public AddEntityToQueueEvent myWorkRequest;

        public CancelWorkOnItemEvent(EntityHandle entity, AddEntityToQueueEvent workRequest)
        {
            __system_index = __system_indexer++;
            myEntity = entity;
            myWorkRequest = workRequest;
        }

        public int CompareTo(object obj)
        {
            CancelWorkOnItemEvent other = (CancelWorkOnItemEvent)obj;

            if (ReferenceEquals(myEntity, other.myEntity))
            {
                return 0;
            }

            return (__system_index - other.__system_index);
        }
    }

    public class FinishWorkOnItemEvent : AbstractEvent, IComparable
    {
        static int __system_indexer = 0;
        public readonly int __system_index;

        public readonly EntityHandle myWorker;
        public readonly EntityHandle myEntity;

        public FinishWorkOnItemEvent(EntityHandle worker, EntityHandle entity)
        {
            __system_index = __system_indexer++;
            myEntity = entity;
            myWorker = worker;
        }

        public int CompareTo(object obj)
        {
            FinishWorkOnItemEvent other = (FinishWorkOnItemEvent)obj;

            // Equal only when both the worker and the entity match by reference, so the same
            // entity with two workers gives two distinct events.
            if (ReferenceEquals(myWorker, other.myWorker) && ReferenceEquals(myEntity, other.myEntity))
            {
                return 0;
            }

            return (__system_index - other.__system_index);
        }
    }

    public class StartWorkOnItemEvent : AbstractEvent, IComparable
    {
        static int __system_indexer = 0;
        public readonly int __system_index;

        public readonly EntityHandle myEntity;
        public readonly EntityHandle myWorker;

        public StartWorkOnItemEvent(EntityHandle entity, GameEntity worker)
        {
            __system_index = __system_indexer++;
            myEntity = entity;
            myWorker = worker;
        }

        public int CompareTo(object obj)
        {
            StartWorkOnItemEvent other = (StartWorkOnItemEvent)obj;

            // As with finishing, both the entity and the worker must match for two starts to
            // compare as equal.
            if (ReferenceEquals(myEntity, other.myEntity) && ReferenceEquals(myWorker, other.myWorker))
            {
                return 0;
            }

            return (__system_index - other.__system_index);
        }
    }

    public class WorkerParkedEvent : AbstractEvent
    {
        public Str myWorkerRole;

        public WorkerParkedEvent(Str workerRole)
        {
            myWorkerRole = workerRole;
        }
    }

    public class CheckMarkEvent : AbstractEvent
    {
        public readonly GameEntity targetEntity;
        public readonly bool isAdded;
        /// <summary>
        /// Defaults to false when the caller passes only the entity and isAdded.
        /// </summary>
        public readonly bool isCanceled;

        public CheckMarkEvent(GameEntity targetEntity, bool isAdded, bool isCanceled = false)
        {
            this.isAdded = isAdded;
            this.targetEntity = targetEntity;
            this.isCanceled = isCanceled;
        }
    }
}
