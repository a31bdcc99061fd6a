/*
 * Runs the frame-driven job queue and per-frame listeners of JobProcessor. Once a frame, Process
 * advances the clock, applies queued listener changes, calls each listener with the elapsed
 * seconds, then collects every job whose due time has passed from the future tree into the
 * head/tail list and runs it. Job.bucket ties a job to the list node it sits in, so cancel only
 * clears that link and runDueJobs skips nodes whose job no longer points back. lastStart caches
 * the earliest due time so a frame with nothing due skips the collection step.
 */
using System;
using App.Trees;
using Application;

namespace Callbacks
{
    /// <summary>
    /// The running half of the frame job queue: the jobs wait in <c>future</c>, ordered by due time
    /// (then by creation), on the clock <c>GameTime.GetTime(inUnityMain)</c> (real time for UpdateLoop,
    /// scaled pausable time for LateUpdateLoop). Each frame <see cref="Process"/> moves the jobs that are
    /// due into the head/tail list and runs them; a job scheduled while they run waits for the next frame.
    /// </summary>
    public partial class JobProcessor
    {
        /// <summary>
        /// Runs once a frame (Game2.Tick): updates the clock, calls the per-frame listeners with the
        /// elapsed seconds, and runs every job that is due.
        /// </summary>
        public void Process()
        {
            float time = GameTime.GetTime(inUnityMain);
            // Elapsed is measured against the time saved on the previous call, so it is the length
            // of the frame in the clock's own seconds.
            float elapsed = time - timeFromStart;
            timeFromStart = time;

            // Listener adds and removes held in directorQueue take effect before this frame's
            // listener calls.
            applyListenerChanges();
            for (int i = 0; i < listeners.Count; i++)
            {
                // A listener that throws is passed to scheduler, and the listeners after it still
                // run this frame.
                try
                {
                    listeners[i](elapsed);
                }
                catch (Exception e)
                {
                    scheduler(e);
                }
            }

            // The same time the listeners saw, in milliseconds; jobs due at or before it run this
            // frame.
            long now = toMillis(timeFromStart);
            // lastStart holds the earliest due time in future, so a frame before it skips walking
            // the tree; cancel lowers it when a requeued job becomes due sooner.
            if (now >= lastStart)
            {
                collectDueJobs(now);
            }

            // Runs outside the check above so that jobs already in the list this frame are still
            // run.
            runDueJobs();
        }

        #region scheduling forms used by callers

        /// <summary>
        /// Every form in this region passes its arguments unchanged to ScheduleJob or, with a min
        /// and max, to ScheduleRandomJob; they differ only in name.
        /// </summary>
        public Job A(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job Schedule(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job schedule(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job Schedule(int min, int max, VoidCallback runnable, string name)
        {
            return ScheduleRandomJob(min, max, runnable, name);
        }

        public Job schedule(int min, int max, VoidCallback runnable, string name)
        {
            return ScheduleRandomJob(min, max, runnable, name);
        }

        public Job AddJob(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job addJob(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job AddTask(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job addTask(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job add(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job addCommand(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job addJobByTime(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job addTimerByKey(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job addDeluxeDelayCall(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job setTimeout(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job run(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job executeWithDelay(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job every(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job delayedAction(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job CallDelayed(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job callAfter(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job startWaiting(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job createPreciseTimer(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        public Job tween(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, runnable, name, repeatable, priority);
        }

        /// <summary>Puts a removed job back, due after its delay counted from now.</summary>
        public void Add(Job job)
        {
            Requeue(job);
        }

        #endregion

        #region cancelling forms used by callers (all accept null)

        /// <summary>
        /// Every form in this region passes the job unchanged to Enqueue.
        /// </summary>
        public void A(Job job)
        {
            Enqueue(job);
        }

        public void Cancel(Job job)
        {
            Enqueue(job);
        }

        public void cancel(Job job)
        {
            Enqueue(job);
        }

        public void CancelJob(Job job)
        {
            Enqueue(job);
        }

        public void cancelJob(Job job)
        {
            Enqueue(job);
        }

        public void Remove(Job job)
        {
            Enqueue(job);
        }

        public void remove(Job job)
        {
            Enqueue(job);
        }

        public void RemoveJob(Job job)
        {
            Enqueue(job);
        }

        public void removeJob(Job job)
        {
            Enqueue(job);
        }

        public void RemoveTask(Job job)
        {
            Enqueue(job);
        }

        public void stop(Job job)
        {
            Enqueue(job);
        }

        public void stopJob(Job job)
        {
            Enqueue(job);
        }

        public void abortJob(Job job)
        {
            Enqueue(job);
        }

        public void destroyTask(Job job)
        {
            Enqueue(job);
        }

        /// <summary>Drops every waiting job (level or window unload).</summary>
        public void removeGameplayExecutors()
        {
            Clear();
        }

        #endregion

        #region per-frame listeners

        public void addOnUpdate(EditorHookHandler listener)
        {
            AddListener(listener);
        }

        public void removeOnUpdate(EditorHookHandler listener)
        {
            RemoveListener(listener);
        }

        private void applyListenerChanges()
        {
            // Changes are applied in the order they were queued, so adding and then removing the
            // same listener in one frame leaves it removed.
            for (int i = 0; i < directorQueue.Count; i++)
            {
                ListenerChange change = directorQueue[i];
                if (change.IsAdd)
                {
                    // Adding a listener that is already present does nothing, so it is never
                    // called twice in a frame.
                    if (!listeners.Contains(change.listener))
                    {
                        listeners.Add(change.listener);
                    }
                }
                else
                {
                    listeners.Remove(change.listener);
                }
            }

            directorQueue.Clear();
        }

        #endregion

        /// <summary>
        /// Takes the job out of the queue (or out of the list of jobs due this frame).
        /// remove = true cancels it; remove = false puts it back, due <c>queuedAt</c> ms from now.
        /// </summary>
        private void cancel(Job job, bool remove)
        {
            // A job with a bucket has already left the tree for the due list; clearing the link is
            // enough, because runDueJobs drops any node whose job's bucket is not that node.
            if (job.bucket != null)
            {
                // still in this frame's list: Process skips a node whose job no longer points to it
                job.bucket = null;
            }
            else
            {
                TreeNode node = future.FindNode(job);
                if (node != null)
                {
                    future.Remove(node);
                }
            }

            if (remove)
            {
                job.isRemoved = true;
                // Set together with isRemoved, as runDueJobs does for a job that will not run
                // again.
                job.runsImmediately = true;
                return;
            }

            // The delay is counted from the clock now, not from the start of the frame; for
            // example queuedAt 500 at time 2.0 s gives dueTime 2500.
            long now = toMillis(GameTime.GetTime(inUnityMain));
            job.isRemoved = false;
            job.runsImmediately = false;
            job.startTime = now;
            job.dueTime = now + job.queuedAt;
            future.Add(job);

            // Without this a job requeued to come due before the cached earliest time would wait
            // until that older time passed the check in Process.
            if (job.dueTime < lastStart)
            {
                lastStart = job.dueTime;
            }
        }

        private void collectDueJobs(long now)
        {
            // The node MaxNode returns is taken as the soonest job; the loop stops at the first
            // job not yet due, so later nodes are not visited.
            TreeNode first = future.MaxNode();
            while (first != null)
            {
                Job job = (Job) first.Value();
                if (job.dueTime > now)
                {
                    break;
                }

                future.Remove(first);

                // Nodes are reused from nodesMemory when there are any, and a new one is made only
                // when it is empty.
                Node<Job> node = nodesMemory.Count > 0 ? nodesMemory.Pop() : new Node<Job>();
                node.value = job;
                node.next = null;
                // This link is what lets cancel and runDueJobs tell whether the job still belongs
                // to this node.
                job.bucket = node;

                if (tail == null)
                {
                    head = node;
                }
                else
                {
                    tail.next = node;
                }

                tail = node;
                first = future.MaxNode();
            }

            // With the tree empty, lastStart becomes futureBasement; otherwise it is the due time
            // of the next job left waiting.
            lastStart = first == null ? futureBasement : ((Job) first.Value()).dueTime;
        }

        private void runDueJobs()
        {
            while (head != null)
            {
                Node<Job> node = head;
                // The node is unlinked and returned to nodesMemory before the job runs, so a job
                // that schedules or cancels jobs while running does not touch the node being
                // processed.
                head = node.next;
                if (head == null)
                {
                    tail = null;
                }

                Job job = node.value;
                node.value = null;
                node.next = null;
                returnToMemory(node);

                // A job cancelled or requeued after it was collected has its bucket cleared or
                // moved, so its old node is skipped here.
                if (job.bucket != node)
                {
                    // cancelled or re-queued after it became due
                    continue;
                }

                job.bucket = null;

                // interval 0 means the job runs once; with an interval, repeatCount 0 repeats
                // without end, and otherwise the count limits the runs: repeatCount 3 is
                // decremented to 2 and 1 with a requeue each time, and at 0 the third run is the
                // last.
                if (job.interval != 0 && job.repeatCount == 0)
                {
                    // The next occurrence is queued before the job runs, counted from the current
                    // time.
                    schedule(job.interval, job);
                }
                else if (job.interval != 0 && --job.repeatCount > 0)
                {
                    schedule(job.interval, job);
                }
                else
                {
                    job.runsImmediately = true;
                }

                // Each run is timed; when Stop reports more than 0.1 the job's name is recorded
                // through Lap.
                threadDispatcherWatcher.Start();
                try
                {
                    // An exception from the job goes to scheduler so the remaining due jobs still
                    // run this frame.
                    job.Run();
                }
                catch (Exception e)
                {
                    scheduler(e);
                }

                if (threadDispatcherWatcher.Stop() > 0.1f)
                {
                    threadDispatcherWatcher.Lap(job.GetName());
                }
            }
        }

        private static long toMillis(float seconds)
        {
            // Convert.ToInt64 rounds to the nearest whole millisecond rather than truncating, for
            // example 0.9996 s becomes 1000, not 999.
            return System.Convert.ToInt64(seconds * 1000);
        }
    }
}
