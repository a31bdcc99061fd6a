/*
 * Keeps at most one job per name on one JobProcessor, picked in the constructor:
 * Game2.LateUpdateLoop when the flag is true, Game2.UpdateLoop otherwise. Scheduling under a name
 * first cancels any job stored under it, then records the new one. Cancelling drops the name and
 * passes the job to the processor's Enqueue.
 */
using System.Collections.Generic;
using Application;

namespace Callbacks
{
    public class NamedJobRegistry
    {
        private readonly Dictionary<string, Job> selfRescheduled = new Dictionary<string, Job>();

        private readonly JobProcessor threadDispatcher;

        public NamedJobRegistry(bool globalDispatcher)
        {
            if (globalDispatcher)
                threadDispatcher = Game2.LateUpdateLoop;
            else
                threadDispatcher = Game2.UpdateLoop;
        }

        public Job Schedule(int delay, VoidCallback runnable, string name, bool repeatable = false, int priority = 0)
        {
            // Clearing the name first means the old job goes to Enqueue before its slot is
            // overwritten.
            Cancel(name);
            
            Job selfRescheduled = threadDispatcher.ScheduleJob(delay, runnable, name, repeatable, priority);
            this.selfRescheduled[name] = selfRescheduled;

            return selfRescheduled;
        }

        public bool Contains(string name)
        {
            return selfRescheduled.ContainsKey(name);
        }

        public void Cancel(string name)
        {
            Job old;

            selfRescheduled.TryGetValue(name, out old);

            if (old != null)
            {
                selfRescheduled.Remove(name);
                threadDispatcher.Enqueue(old);
            }
        }

        public void CancelAll()
        {
            // The keys are copied because Cancel removes entries, and removing from a Dictionary
            // while enumerating its Keys would throw.
            List<string> allNames = new List<string>(selfRescheduled.Keys);

            for (int i = 0; i < allNames.Count; i += 1)
            {
                Cancel(allNames[i]);
            }
        }
    }
}
