using System;
using System.Diagnostics;
using System.Threading;
using Callbacks;
using Xunit;

namespace Tests.Basics
{
    public class AsyncProcessorTests : IDisposable
    {
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(5);

        private readonly AsyncProcessor processor;
        private Exception unhandled;

        public AsyncProcessorTests()
        {
            // as Game2 makes its Scheduler and a boot loading job starts it
            processor = new AsyncProcessor(e => unhandled = e);
            processor.initialize();
        }

        public void Dispose()
        {
            // Stopped after each test, so the worker does not outlive it.
            processor.Stop();
        }

        [Fact]
        public void ScheduledJobRunsOnTheWorkerAfterItsDelay()
        {
            int testThread = Thread.CurrentThread.ManagedThreadId;
            int jobThread = -1;
            long ranAt = -1;
            var done = new ManualResetEventSlim();
            Stopwatch clock = Stopwatch.StartNew();

            processor.ScheduleJob(30L, () =>
            {
                ranAt = clock.ElapsedMilliseconds;
                jobThread = Thread.CurrentThread.ManagedThreadId;
                done.Set();
            }, "TestWorkerJob");

            Assert.True(done.Wait(Bound));
            Assert.NotEqual(testThread, jobThread);
            // A few milliseconds of slack under the 30 ms delay, for clock rounding.
            Assert.True(ranAt >= 25, "ran after " + ranAt + " ms");

            // a job that throws does not stop the worker
            var after = new ManualResetEventSlim();
            processor.ScheduleJob(0L, () => { throw new InvalidOperationException("job failure"); }, "TestThrowingJob");
            // This job running shows the throwing job did not stop the worker.
            processor.ScheduleJob(5L, () => after.Set(), "TestJobAfterFailure");
            Assert.True(after.Wait(Bound));
            Assert.Null(unhandled);
        }

        [Fact]
        public void CancelledJobDoesNotRun()
        {
            int cancelledRuns = 0;
            Job cancelled = processor.ScheduleJob(40L, () => Interlocked.Increment(ref cancelledRuns), "TestCancelledJob");
            // Enqueue of a scheduled job cancels it (it never runs, asserted below); Enqueue(null)
            // must not throw.
            processor.Enqueue(cancelled);
            processor.Enqueue(null);

            // a repeating job (like Game2's "logs writing") runs again until it is cancelled
            int repeats = 0;
            var repeatedTwice = new ManualResetEventSlim();
            Job repeating = processor.ScheduleJob(10L, () =>
            {
                if (Interlocked.Increment(ref repeats) == 2)
                {
                    repeatedTwice.Set();
                }
            }, "TestRepeatingJob", true);
            Assert.True(repeatedTwice.Wait(Bound));
            // The repeating job is cancelled; one run already under way may still finish.
            processor.Enqueue(repeating);
            int repeatsWhenCancelled = Volatile.Read(ref repeats);

            // a job cancelled after it fell due, by a job run before it in the same batch, does not run
            int victimRuns = 0;
            Job victim = null;
            var gate = new ManualResetEventSlim();
            // Holds the worker until the gate opens, so the cancelling job (5 ms) and the victim
            // (10 ms) both fall due in the same batch.
            processor.ScheduleJob(0L, () => gate.Wait(Bound), "TestBlockingJob");
            processor.ScheduleJob(5L, () => processor.Enqueue(victim), "TestCancellingJob");
            victim = processor.ScheduleJob(10L, () => Interlocked.Increment(ref victimRuns), "TestVictimJob");
            // 30 ms: past both due times before the gate opens.
            Thread.Sleep(30);
            gate.Set();

            // a later job shows the worker went past the cancelled ones' due times
            var marker = new ManualResetEventSlim();
            // 80 ms: later than every cancelled job's due time.
            processor.ScheduleJob(80L, () => marker.Set(), "TestMarkerJob");
            Assert.True(marker.Wait(Bound));

            Assert.Equal(0, Volatile.Read(ref cancelledRuns));
            Assert.Equal(0, Volatile.Read(ref victimRuns));
            // at most the run already under way when it was cancelled
            Assert.InRange(Volatile.Read(ref repeats), repeatsWhenCancelled, repeatsWhenCancelled + 1);
            // No job is left queued once all are cancelled.
            Assert.Equal(0, processor.GetCount());
        }
    }
}
