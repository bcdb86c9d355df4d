// Stand-in for Xamarin.Forms (Xamarin.Forms.Core, namespace Xamarin.Forms.Internals): name scopes, and the one main
// thread of the phone: a queue with a SynchronizationContext that the host (the program playing Android) pumps.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope));

        private readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        public object FindByName(string name) => _names.TryGetValue(name, out var element) ? element : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name))
            {
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            }
            _names[name] = scopedElement;
        }

        public void UnregisterName(string name) => _names.Remove(name);

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);

        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);
    }

    /// <summary>
    /// The main thread, for the host: Attach makes the calling thread the main thread (with this queue as its
    /// SynchronizationContext, so awaits come back to it); RunPending runs what is queued until the queue is empty;
    /// Pump keeps doing so for a while, running work as it arrives (timers, finished awaits).
    /// </summary>
    public static class MainThreadQueue
    {
        private static readonly Queue<Action> Pending = new Queue<Action>();
        private static readonly SynchronizationContext Context = new QueueContext();
        private static int _mainThreadId = -1;

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == _mainThreadId;

        /// <summary>
        /// Runs work for the views at once, or posts it when called on another thread once a main thread exists.
        /// </summary>
        internal static void RunOrPost(Action action)
        {
            if (_mainThreadId != -1 && !IsMainThread)
            {
                Post(action);
            }
            else
            {
                action();
            }
        }

        public static void Attach()
        {
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        public static void Post(Action action)
        {
            lock (Pending)
            {
                Pending.Enqueue(action);
                Monitor.PulseAll(Pending);
            }
        }

        /// <summary>
        /// Runs queued work, including work queued meanwhile, until none is left; returns how many items ran.
        /// </summary>
        public static int RunPending()
        {
            Attach();
            var count = 0;
            while (true)
            {
                Action action;
                lock (Pending)
                {
                    if (Pending.Count == 0)
                    {
                        return count;
                    }
                    action = Pending.Dequeue();
                }
                action();
                count++;
            }
        }

        /// <summary>
        /// Runs work as it arrives for the given time.
        /// </summary>
        public static void Pump(TimeSpan duration)
        {
            var deadline = DateTime.UtcNow + duration;
            while (true)
            {
                RunPending();
                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                {
                    return;
                }
                lock (Pending)
                {
                    if (Pending.Count == 0)
                    {
                        Monitor.Wait(Pending, left);
                    }
                }
            }
        }

        private sealed class QueueContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThreadQueue.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    MainThreadQueue.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
