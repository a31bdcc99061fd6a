/*
 * Keeps scheduled jobs for the game loop without taking any locks. ScheduleJob validates its
 * arguments, builds a Job and passes it through schedule to cancel. Pending jobs live in the
 * sorted tree future, alongside head and tail node links and a pool of spare nodes. Listener
 * registrations are queued in directorQueue as ListenerChange entries instead of being applied to
 * listeners at once. Job carries the timing fields and orders by dueTime, then by Id.
 */
using System;
using System.Collections.Generic;
using App.Trees;
using Application;
using Game;
using ni.utils.math;
using UnityEngine;

namespace Callbacks
{
    public partial class JobProcessor
    {
        /// <summary>
        /// A pending add (IsAdd true) or removal, recorded by AddListener or RemoveListener.
        /// </summary>
        private class ListenerChange
        {
            public bool IsAdd;
            public EditorHookHandler listener;

            public ListenerChange(bool isAdd, EditorHookHandler listener)
            {
                IsAdd = isAdd;
                this.listener = listener;
            }
        }

        private static readonly PerfTimer threadDispatcherWatcher = new PerfTimer("JobProcessorWatcher");
        private readonly SortedObjectTree future = new SortedObjectTree();
        /// <summary>
        /// Starts at positive infinity; the constructor and Clear copy it into lastStart.
        /// </summary>
        private float futureBasement = float.PositiveInfinity;

        private Node<Job> head;
        private Node<Job> tail;
        private float timeFromStart;

        private readonly Stack<Node<Job>> nodesMemory = new Stack<Node<Job>>(100);
        private readonly List<EditorHookHandler> listeners = new List<EditorHookHandler>();
        private readonly List<ListenerChange> directorQueue = new List<ListenerChange>();

        private float lastStart;
        private bool inUnityMain;

        private ExceptionHandler scheduler;
        private readonly HashSet<int> schedulerSet = new HashSet<int>();

        #region settings

        public JobProcessor(bool inUnityMain = false, ExceptionHandler scheduler = null)
        {
            this.inUnityMain = inUnityMain;
            // The time base is read from GameTime, with inUnityMain passed through.
            timeFromStart = GameTime.GetTime(this.inUnityMain);
            lastStart = futureBasement;

            Game2.GetCoreLogger(LogCategories.Core)?.append("blue", "JobProcessor is up");

            if (scheduler != null)
            {
                this.scheduler = scheduler;
                return;
            }

            this.scheduler = e =>
            {
                Game2.GetWindowLogger(LogCategories.Core)?.append("red", "Exception = " + e.Message + "\n");
                Game2.GetWindowLogger(LogCategories.Core)?.append("red", "stackTrace = " + e.StackTrace + "\n");
                Game2.GetWindowLogger(LogCategories.Core)?.append("red", "type = " + e.GetType() + "\n");
            };
        }

        #endregion

        public Job ScheduleJob(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("jobName", "Please, specify job name");
            }

            // Repeatable jobs take the delay as their interval, so a delay of 0 is refused.
            if (repeatable && delay == 0)
            {
                throw new ValidationException("repeatable job cannot exectute each 0 milliseconds");
            }

            // As in AsyncProcessor, priority is passed in the position of Job's repeatCount.
            Job job = new Job(runnable, name, repeatable ? delay : 0, priority);
            return schedule((long) delay, job);
        }

        public Job ScheduleRandomJob(int min, int max, VoidCallback r, string name)
        {
            // The delay is drawn from NIMathUtils.randomNormal between min and max; the job never
            // repeats and has priority 0.
            return ScheduleJob(NIMathUtils.randomNormal(min, max), r, name, false, 0);
        }

        public void Enqueue(Job job)
        {
            if (job == null)
            {
                return;
            }

            cancel(job, true);
        }

        public void SetScheduler(ExceptionHandler scheduler)
        {
            if (scheduler != null)
            {
                this.scheduler = scheduler;
            }
        }

        public void Clear()
        {
            // Resets lastStart to futureBasement, as the constructor does.
            head = null;
            tail = null;
            future.Clear();
            lastStart = futureBasement;
        }

        public void Requeue(Job job)
        {
            if (job == null)
            {
                return;
            }

            // Unlike schedule, Requeue leaves timesScheduled and queuedAt as they are and only
            // clears runsImmediately before calling cancel.
            job.runsImmediately = false;
            cancel(job, false);
        }

        public int GetCount()
        {
            return future.Count();
        }

        public void AddListener(EditorHookHandler listener)
        {
            // Duplicates are checked against registered listeners and pending adds. RemoveListener
            // queues with no check, and GetListenerCount counts only applied listeners, not queued
            // ones.
            if (listeners.Contains(listener))
            {
                throw new ValidationException("Such listener already registered");
            }

            for (int i = 0; i < directorQueue.Count; i++)
            {
                ListenerChange change = directorQueue[i];
                if (change.IsAdd && change.listener == listener)
                {
                    throw new ValidationException("Such listener already queued to add");
                }
            }

            directorQueue.Add(new ListenerChange(true, listener));
        }

        public void RemoveListener(EditorHookHandler listener)
        {
            directorQueue.Add(new ListenerChange(false, listener));
        }

        public int GetListenerCount()
        {
            return listeners.Count;
        }

        public List<Job> GetJobs()
        {
            List<Job> list = new List<Job>();
            // Walks from MaxNode through NextNode, so the list follows the tree's order.
            TreeNode current = future.MaxNode();

            while (current != null)
            {
                list.Add((Job) current.Value());
                current = future.NextNode(current);
            }

            return list;
        }

        public long GetTime()
        {
            // Scales to thousandths, rounds to the nearest integer with Convert, then integer
            // division drops the fraction: 2.9996 gives 2999.6, then 3000, then 3.
            return System.Convert.ToInt64(timeFromStart * 1000) / 1000;
        }

        private Job schedule(long delay, Job job)
        {
            job.timesScheduled++;
            job.queuedAt = delay;
            cancel(job, false);

            return job;
        }

        private void returnToMemory(Node<Job> node)
        {
            nodesMemory.Push(node);
        }
    }

    public class Job : IComparable
    {
        private static int generatedTaskId;

        private VoidCallback runnable;
        internal string name;
        internal long interval;
        internal int repeatCount;
        internal int timesScheduled;
        internal long startTime;
        internal long queuedAt;
        internal long dueTime;
        internal long ticks;
        internal bool isRemoved;
        internal bool runsImmediately;
        internal Node<Job> bucket;
        /// <summary>
        /// Taken from a static counter, so each new Job gets the next number, and ties in CompareTo
        /// resolve by creation order.
        /// </summary>
        public int Id = generatedTaskId++;

        public Job(VoidCallback runnable, string name, long interval = 0, int repeatCount = 0)
        {
            this.runnable = runnable;
            this.name = name;
            this.interval = interval;
            this.repeatCount = repeatCount;
        }

        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// Exceptions from the callback are reported to Game2.Errors and not rethrown, so callers
        /// of Run carry on.
        /// </summary>
        public void Run()
        {
            try
            {
                runnable();
            }
            catch (Exception e)
            {
                Game2.Errors.registerException(e, "");
            }
        }

        public int CompareTo(object other)
        {
            if (this == other)
            {
                return 0;
            }

            Job o = (Job) other;

            int response;

            // An earlier dueTime sorts first, and an equal dueTime falls back to Id, so two jobs
            // compare as 0 only when they share an Id. Passing an object that is not a Job throws
            // InvalidCastException.
            if (dueTime < o.dueTime)
            {
                response = -1;
            }
            else
            {
                if (dueTime == o.dueTime)
                {
                    response = Id.CompareTo(o.Id);
                }
                else
                {
                    response = 1;
                }
            }

            return response;
        }

        public float GetProgress(long now)
        {
            // Returns 1 when the job runs immediately, has no time span, or is due; otherwise it
            // returns elapsed time over the total span. For example, startTime 1000, dueTime 3000
            // and now 1500 give 500/2000 = 0.25.
            if (runsImmediately || dueTime <= startTime || dueTime <= now) return 1;

            return Mathf.Clamp((now - startTime) / (float) (dueTime - startTime), 0, 1);
        }
    }
}
