/*
 * Runs jobs on a background thread of its own: Start launches run, which calls processNext again
 * and again until Stop sets the volatile free flag. Pending jobs sit in the sorted tree future,
 * guarded by localing. nextTask takes the node returned by MaxNode, removes it once its dueTime
 * has passed and reschedules repeating jobs before returning it. Clear resets the head and tail
 * links under triggerMonitor and empties the tree under localing. Three small wrappers over
 * Monitor follow.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using App.Trees;
using Application;

namespace Callbacks
{
    public partial class AsyncProcessor
    {
        private readonly Thread threadRef;
        private Node<Job> head;
        private Node<Job> tail;
        private ExceptionHandler scheduler;
        /// <summary>
        /// Volatile so that the write made by Stop on another thread is seen by the run loop.
        /// </summary>
        private volatile bool free;
        private readonly SortedObjectTree future = new SortedObjectTree();
        private readonly MonitorLock localing = new MonitorLock();

        private readonly Stack<Node<Job>> nodesMemory = new Stack<Node<Job>>(100);
        private readonly MonitorLock triggerMonitor = new MonitorLock();
        private HashSet<int> schedulerSet = new HashSet<int>();

        public AsyncProcessor(ExceptionHandler scheduler = null)
        {
            threadRef = new Thread(run);
            // A background thread does not keep the process alive, and this one only starts when
            // Start is called.
            threadRef.IsBackground = true;

            Game2.GetCoreLogger(LogCategories.Core)?.append("blue", "AsyncProcessor is up");

            if (scheduler != null)
            {
                this.scheduler = scheduler;
                return;
            }

            // This default handler is used when none is passed; it writes the exception's message,
            // stack trace and type to the window logger.
            this.scheduler = e =>
            {
                Game2.GetWindowLogger(null)?.append("red", "Exception = " + e.Message + "\n");
                Game2.GetWindowLogger(null)?.append("red", "stackTrace = " + e.StackTrace + "\n");
                Game2.GetWindowLogger(null)?.append("red", "type = " + e.GetType() + "\n");
            };
        }

        public void Start()
        {
            threadRef.Start();
        }

        public void Stop()
        {
            free = true;
        }

        public Job ScheduleJob(long delay, VoidCallback callback, string name,
            bool repeatable = false, int priority = 0)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("jobName", "Please, specify job name");
            }

            // The interval equals the delay only for repeatable jobs: delay 500 gives interval 500
            // when repeating and 0 otherwise. The priority argument lands in Job's repeatCount
            // parameter, which nextTask uses as a run limit.
            Job job = new Job(callback, name, repeatable ? delay : 0, priority);
            return schedule(delay, job);
        }

        public void Enqueue(Job job)
        {
            if (job == null)
            {
                return;
            }

            // Passes true to cancel, whereas schedule passes false for the same job.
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
            // The two locks are taken one after the other and never nested, so Clear never holds
            // both at once.
            try
            {
                triggerMonitor.Enter();

                head = null;
                tail = null;
            }
            finally
            {
                triggerMonitor.Exit();
            }

            try
            {
                localing.Enter();

                future.Clear();
            }
            finally
            {
                localing.Exit();
            }
        }

        public int GetCount() { return future.Count(); }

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

        private void run()
        {
            // Stop only ends the loop between iterations; a processNext call that is already
            // running finishes first.
            while (threadRef.IsAlive && !free)
            {
                processNext();
            }
        }

        private Job nextTask(long now)
        {
            try
            {
                localing.Enter();

                TreeNode poll = future.MaxNode();
                if (poll != null)
                {
                    Job task = (Job) poll.Value();
                    if (task.dueTime <= now)
                    {
                        future.Remove(poll);

                        // Worked case: repeatCount 3 is decremented to 2 and then 1, with a
                        // reschedule each time, then to 0 with none, so the job is returned three
                        // times. repeatCount 0 reschedules every time with no limit, and interval
                        // 0 never reschedules.
                        if (task.interval != 0)
                        {
                            if (task.repeatCount == 0)
                            {
                                schedule(task.interval, task);
                            }
                            else
                            {
                                task.repeatCount--;
                                if (task.repeatCount > 0)
                                {
                                    schedule(task.interval, task);
                                }
                            }
                        }

                        return task;
                    }
                }
            }
            finally
            {
                localing.Exit();
            }

            return null;
        }
    }

    public static class LockHelper
    {
        public static void Enter(object target)
        {
            Monitor.Enter(target);
        }

        public static void Exit(object target)
        {
            Monitor.Exit(target);
        }
    }

    public class OrderedLock : IDisposable
    {
        private object first;
        private object second;

        public OrderedLock(object left, object right)
        {
            // Ordering by hash code makes two threads that lock the same pair take the monitors in
            // the same order. With equal hash codes the order follows the arguments, right first.
            if (left.GetHashCode() < right.GetHashCode())
            {
                first = left;
                second = right;
            }
            else
            {
                second = left;
                first = right;
            }

            Monitor.Enter(first);
            Monitor.Enter(second);
        }

        public void Dispose()
        {
            // Released in reverse order of entry; wrap the instance in using so that Dispose runs.
            Monitor.Exit(second);
            Monitor.Exit(first);
        }
    }

    /// <summary>
    /// Locks on the instance itself; Wait, WaitFor and PulseAll must be called between Enter and
    /// Exit, or Monitor throws SynchronizationLockException.
    /// </summary>
    public class MonitorLock
    {
        public void Enter()
        {
            Monitor.Enter(this);
        }

        public void Exit()
        {
            Monitor.Exit(this);
        }

        public void PulseAll()
        {
            Monitor.PulseAll(this);
        }

        public void Wait()
        {
            Monitor.Wait(this);
        }

        public void WaitFor(int milliseconds)
        {
            Monitor.Wait(this, milliseconds);
        }
    }
}
