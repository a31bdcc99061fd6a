using System;
using System.Threading;
using App.Trees;
using Application;

namespace Callbacks
{
    /// <summary>
    /// The running half of the background job queue: its own thread takes the jobs that are due
    /// (wall clock, milliseconds) out of <c>future</c> into the head/tail list and runs them one by one,
    /// and sleeps until the next one is due or a job is scheduled.
    /// </summary>
    public partial class AsyncProcessor
    {
        /// <summary>Longest sleep of the idle worker, so that Stop() is seen soon.</summary>
        private const int MaxIdleWait = 100;

        /// <summary>Starts the worker thread (once).</summary>
        public void initialize()
        {
            // Start only runs while the thread is unstarted, so later calls do nothing.
            if ((threadRef.ThreadState & ThreadState.Unstarted) != 0)
            {
                Start();
            }
        }

        public Job A(long delay, VoidCallback callback, string name, bool repeatable = false, int priority = 0)
        {
            return ScheduleJob(delay, callback, name, repeatable, priority);
        }

        private static long currentTime()
        {
            // Wall-clock milliseconds, unlike the frame queue's game clock.
            return (long) GameTime.MillisecondsSinceEpoch();
        }

        /// <summary>
        /// Takes the job out of the queue (or out of the list of due jobs).
        /// remove = true cancels it; remove = false puts it back, due <c>queuedAt</c> ms from now,
        /// and wakes the worker.
        /// </summary>
        private void cancel(Job job, bool remove)
        {
            try
            {
                localing.Enter();

                // still in the due list: the worker skips a node whose job no longer points to it
                job.bucket = null;

                // The job also leaves future, whether it is cancelled or re-queued.
                TreeNode node = future.FindNode(job);
                if (node != null)
                {
                    future.Remove(node);
                }

                if (remove)
                {
                    job.isRemoved = true;
                    job.runsImmediately = true;
                    return;
                }

                long now = currentTime();
                job.isRemoved = false;
                job.runsImmediately = false;
                job.startTime = now;
                // Example: queuedAt 500 at now 10,000 gives dueTime 10,500.
                job.dueTime = now + job.queuedAt;
                future.Add(job);
            }
            finally
            {
                localing.Exit();
            }

            // Only a re-queue reaches here. The pulse wakes a sleeping worker so it recomputes its
            // wait for the new due time.
            try
            {
                triggerMonitor.Enter();
                triggerMonitor.PulseAll();
            }
            finally
            {
                triggerMonitor.Exit();
            }
        }

        /// <summary>
        /// One step of the worker: moves the jobs that are due into the due list, then runs the first
        /// of that list; with nothing to run, sleeps until the next due time or a new job.
        /// </summary>
        private void processNext()
        {
            try
            {
                long now = currentTime();
                try
                {
                    localing.Enter();

                    // Every job due at now is moved under one hold of localing.
                    Job due = nextTask(now);
                    while (due != null)
                    {
                        append(due);
                        due = nextTask(now);
                    }
                }
                finally
                {
                    localing.Exit();
                }

                // At most one job runs per step, so jobs that become due meanwhile are collected
                // before the next one runs.
                Job task = takeFirst();
                if (task != null)
                {
                    task.Run();
                    return;
                }

                try
                {
                    triggerMonitor.Enter();

                    // A job waiting in the due list, or free being set, skips the sleep.
                    if (head != null || free)
                    {
                        return;
                    }

                    long wait = MaxIdleWait;
                    try
                    {
                        localing.Enter();

                        TreeNode first = future.MaxNode();
                        if (first != null)
                        {
                            // The sleep is at most MaxIdleWait. A job due in 30 ms gives a 30 ms
                            // wait, and an overdue one gives zero or less and no wait.
                            wait = Math.Min(wait, ((Job) first.Value()).dueTime - currentTime());
                        }
                    }
                    finally
                    {
                        localing.Exit();
                    }

                    if (wait > 0)
                    {
                        triggerMonitor.WaitFor((int) wait);
                    }
                }
                finally
                {
                    triggerMonitor.Exit();
                }
            }
            catch (Exception e)
            {
                // Any exception, including one thrown by a job, goes to scheduler instead of
                // leaving the step.
                scheduler(e);
            }
        }

        private void append(Job job)
        {
            try
            {
                triggerMonitor.Enter();

                // Nodes are reused from nodesMemory before new ones are made.
                Node<Job> node = nodesMemory.Count > 0 ? nodesMemory.Pop() : new Node<Job>();
                node.value = job;
                node.next = null;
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
            }
            finally
            {
                triggerMonitor.Exit();
            }
        }

        private Job takeFirst()
        {
            try
            {
                triggerMonitor.Enter();

                while (head != null)
                {
                    Node<Job> node = head;
                    head = node.next;
                    if (head == null)
                    {
                        tail = null;
                    }

                    Job job = node.value;
                    node.value = null;
                    node.next = null;
                    returnToMemory(node);

                    // A node whose job no longer points to it was cancelled or re-queued, and is
                    // dropped.
                    if (job.bucket == node)
                    {
                        job.bucket = null;
                        // A job without an interval gets runsImmediately, as a cancelled one does.
                        if (job.interval == 0)
                        {
                            job.runsImmediately = true;
                        }

                        return job;
                    }
                }

                return null;
            }
            finally
            {
                triggerMonitor.Exit();
            }
        }
    }
}
