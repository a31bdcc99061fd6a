/*
 * Runs a JobChain as a sequence of callbacks. The chain's body runs first, then its ordinary steps
 * run one per continuation, while filter steps run only after an error, to decide whether to clear
 * it. JobChainRunner drives this through next, invoke and the handle delegates, keeping the
 * current value and error across steps. A step that returns a JobChain suspends the current chain:
 * the new chain is pushed, its context gets the current context as parent, and its body runs
 * before the outer chain resumes. At the end, onSuccess or onError receives the value or the error
 * together with the root context.
 */
using System;
using System.Collections.Generic;
using Application;
using Game;

namespace Callbacks
{
    #region JobProcessors

    internal class ChainStep
    {
        private readonly StepFunc task;
        private readonly bool catchesExceptions;

        public ChainStep(StepFunc task, bool catchesExceptions)
        {
            this.task = task;
            this.catchesExceptions = catchesExceptions;
        }

        public bool CatchesExceptions()
        {
            return catchesExceptions;
        }

        public object Execute(object target, JobContext data)
        {
            // A filter that throws counts as returning false, so the next filter is tried.
            if (catchesExceptions)
                try
                {
                    return task(target, data);
                }
                catch (Exception)
                {
                    return false;
                }

            return task(target, data);
        }
    }

    public class JobStub
    {
    }

    public class JobException : Exception
    {
        public JobException(string message, Exception cause) : base(message, cause)
        {
        }
    }

    /// <summary>
    /// A key-value store with a parent link; GetValue reads only this level, and a missing key
    /// throws KeyNotFoundException from the dictionary.
    /// </summary>
    public class JobContext
    {
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();
        private JobContext incomingScope;

        public object GetValue(string key)
        {
            return data[key];
        }

        public void SetValue(string key, object value)
        {
            data[key] = value;
        }

        public object GetParent()
        {
            return incomingScope;
        }

        public void SetParent(JobContext scope)
        {
            incomingScope = scope;
        }
    }

    public class JobChain
    {
        internal readonly ChainBody body;
        internal readonly JobContext context = new JobContext();
        private readonly List<ChainStep> chain = new List<ChainStep>();
        private readonly PerfTimer watcher = new PerfTimer("SlowStep");
        private readonly string title;
        /// <summary>
        /// Index of the next step to consider; it survives between Execute calls, so each call
        /// resumes where the previous one stopped.
        /// </summary>
        private int next;

        public JobChain(ChainBody body, string title)
        {
            this.title = title;
            this.body = body;
        }

        public JobContext GetContext()
        {
            return context;
        }

        /// <summary>
        /// Each call does one unit of work and reports it through one callback. With an error set
        /// (to non-null), it scans forward for a filter that returns true and calls
        /// recoveredCallback. Without an error, it runs the next ordinary step on from and calls
        /// successCallback or errorCallback. Once the list is exhausted, it calls finishCallback.
        /// </summary>
        public void Execute(object from, object to, StepCallback recoveredCallback, StepCallback errorCallback,
            StepCallback successCallback, StepCallback finishCallback)
        {
            if (to != null)
            {
                int l = chain.Count;

                while (next < l)
                {
                    ChainStep check = chain[next];

                    // The filter's result is cast to bool, so a filter must return a bool;
                    // ordinary steps met during this scan are skipped for good.
                    if (check.CatchesExceptions() && (bool) check.Execute(to, context))
                    {
                        next++;

                        recoveredCallback(null);
                        return;
                    }

                    next++;
                }
            }
            else
            {
                int length = chain.Count;

                while (next < length)
                {
                    ChainStep check = chain[next];

                    if (!check.CatchesExceptions())
                    {
                        next++;

                        watcher.Start();

                        try
                        {
                            object result = check.Execute(from, context);

                            // successCallback runs inside the try, so an exception thrown during
                            // the continuation it starts is also passed to errorCallback.
                            successCallback(result);
                        }
                        catch (Exception e)
                        {
                            errorCallback(e);
                        }

                        if (watcher.Stop() > 0.1)
                        {
                            watcher.Lap(title);
                        }

                        return;
                    }

                    next++;
                }
            }

            finishCallback(null);
        }

        public JobChain AddFilter(StepFunc task)
        {
            ChainStep descriptor = new ChainStep(task, true);
            chain.Add(descriptor);
            return this;
        }

        public JobChain AddStep(StepFunc task)
        {
            ChainStep descriptor = new ChainStep(task, false);

            chain.Add(descriptor);
            return this;
        }

        public void Run(StepFunc onSuccess, StepFunc onError, float maxTime = float.PositiveInfinity)
        {
            JobChainRunner watcher = new JobChainRunner(onSuccess, onError, maxTime);
            watcher.Start(this);
        }
    }

    internal class JobChainRunner
    {
        private object error;
        private object value;
        private JobChain job;
        private JobContext properties;
        private readonly StepFunc onSuccess;
        private readonly StepFunc onError;
        private int depth;
        private readonly float maxTime;

        private readonly Stack<JobChain> queue = new Stack<JobChain>();
        /// <summary>
        /// True when the next invoke must run the current chain's body through launch rather than a
        /// step; newTask sets it and launch clears it.
        /// </summary>
        private bool initLocked = true;
        private readonly PerfTimer watcher = new PerfTimer("JobTimeWatcher");

        public JobChainRunner(StepFunc onSuccess, StepFunc onError, float maxTime = float.PositiveInfinity)
        {
            this.onSuccess = onSuccess;
            this.onError = onError;
            this.maxTime = maxTime;
        }

        #region needed as delegates

        private void setError(object parameter)
        {
            error = parameter;
        }

        private void clearError()
        {
            error = null;
        }

        private void handleSuccess(object parameter)
        {
            value = parameter;
            next();
        }

        private void sendError(object parameter)
        {
            setError(parameter);
            next();
        }

        private object onBodySuccess(object target, JobContext data)
        {
            handleSuccess(target);
            return null;
        }

        private object onBodyError(object target, JobContext data)
        {
            sendError(target);
            return null;
        }

        #endregion

        private void launch()
        {
            try
            {
                initLocked = false;

                job.body(onBodySuccess, onBodyError);
            }
            catch (Exception e)
            {
                sendError(e);
            }
        }

        private void handleRecovered(object parameter = null)
        {
            clearError();
            next();
        }

        private void handleError(object parameter)
        {
            setError(parameter);
            next();
        }

        private void handleResult(object parameter)
        {
            // Only the exact JobChain type starts a nested chain; any other result, null included,
            // replaces value.
            if (parameter != null && parameter.GetType() == typeof(JobChain))
            {
                newTask((JobChain) parameter);
            }
            else
            {
                value = parameter;
            }

            next();
        }

        private void handleDone(object parameter)
        {
            // Because newTask pushes the chain it makes current, the first pop after a chain
            // finishes returns that same chain. Re-executing it reaches the end of its steps at
            // once and reports done again. The next pop then yields the enclosing chain, or null,
            // which ends the run.
            process();

            if (job != null)
            {
                next();
                return;
            }

            // An error that no filter cleared goes to onError; when onError is not set, nothing is
            // called.
            if (error != null && onError != null)
            {
                onError(error, properties);
                return;
            }

            if (error == null && onSuccess != null)
            {
                onSuccess(value, properties);
            }
        }

        private void resolveTask()
        {
            job.Execute(value, error, handleRecovered, handleError, handleResult, handleDone);
        }

        private void newTask(JobChain job)
        {
            if (this.job == null)
            {
                job.GetContext().SetParent(properties);
            }
            else
            {
                job.GetContext().SetParent(this.job.GetContext());
            }

            queue.Push(job);
            this.job = job;
            initLocked = true;
        }

        private void process()
        {
            if (queue.Count > 0)
            {
                job = queue.Pop();
                return;
            }

            job = null;
        }

        private void invoke()
        {
            if (initLocked)
            {
                launch();
                return;
            }

            resolveTask();
        }

        private void next()
        {
            if (depth == 0)
            {
                watcher.Start();
            }

            depth++;
            // Callbacks recurse through next. Once the time since the outermost next exceeds
            // maxTime, or nesting passes 100 levels, invoke is scheduled on Game2.UpdateLoop with
            // delay 0 instead, which lets the stack unwind. With the default infinite maxTime,
            // only the depth limit applies.
            if (watcher.Stop() > maxTime || depth > 100)
            {
                Game2.UpdateLoop.ScheduleJob(0, new VoidCallback(invoke), "JobChainIteration", false, 0);
            }
            else
            {
                invoke();
            }

            depth--;
        }

        public void Start(JobChain job)
        {
            properties = job.context;

            newTask(job);
            next();
        }
    }

    #endregion
}
