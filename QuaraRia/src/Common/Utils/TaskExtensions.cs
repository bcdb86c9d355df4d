using System;
using System.Threading.Tasks;

namespace QuaraRia.Common.Utils
{
    /// <summary>
    /// Waiting for a task with a time limit.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>The task's result, or a <see cref="TimeoutException"/> when it has not finished within the timeout.</summary>
        public static async Task<T> TimeoutAfter<T>(this Task<T> task, TimeSpan timeout)
        {
            // On timeout the task is not cancelled. It keeps running, and a later fault goes
            // unobserved.
            if (await Task.WhenAny(task, Task.Delay(timeout)) != task)
            {
                throw new TimeoutException();
            }
            // Awaiting rethrows the task's own exception rather than an AggregateException.
            return await task;
        }
    }
}
