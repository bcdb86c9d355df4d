/*
 * Runs queued work strictly one item after another on the thread pool. Each new item is chained as
 * a continuation of the most recently queued task, so items finish in the order they were queued.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace QuaraRia.Services
{
    public class BackgroundQueue
    {
        private object key = new object();
        private Task previousTask = Task.FromResult(true);
        public Task QueueTask(Action action)
        {
            lock (key)
            {
                // Continuations run whatever the prior task's outcome, so one failing item does
                // not block later ones; the lock keeps chain order equal to call order.
                previousTask = previousTask.ContinueWith(t => action(), CancellationToken.None,
                    TaskContinuationOptions.None, TaskScheduler.Default);
                return previousTask;
            }
        }
        public Task<T> QueueTask<T>(Func<T> work)
        {
            lock (key)
            {
                var newTask = previousTask.ContinueWith(t => work(),
                    CancellationToken.None,
                    TaskContinuationOptions.None,
                    TaskScheduler.Default);
                previousTask = newTask;
                return newTask;
            }
        }
    }
}
