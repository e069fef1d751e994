// Stands in for Android's main looper: one thread with a message queue and a SynchronizationContext on it.
// All app code runs there; posts, timers and the animation ticker queue their work to it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Android.Headless
{
    public sealed class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<(Action action, bool look)> queue = new BlockingCollection<(Action, bool)>();
        readonly HashSet<Timer> timers = new HashSet<Timer>();
        readonly Thread thread;
        int outside;
        volatile bool running;
        long lastActivity = Stopwatch.GetTimestamp();

        MainThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        }

        /// <summary>The running main thread (the last one started).</summary>
        public static MainThread Current { get; private set; }

        /// <summary>Raised on the main thread each time its queue runs empty.</summary>
        public event Action Idle;

        /// <summary>Stops the previous main thread, if any, and starts a new one with an empty queue.</summary>
        public static MainThread Start()
        {
            Current?.Stop();
            Current = new MainThread();
            // A new process: the thread starts with nothing flowed from its starter (culture among it).
            using (ExecutionContext.SuppressFlow())
                Current.thread.Start();
            return Current;
        }

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        public void Post(Action action)
        {
            Touch();
            try
            {
                queue.Add((action, false));
            }
            catch (InvalidOperationException)
            {
                // stopped: the process is gone
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the function on the main thread and waits for its result, without counting as the app's activity (a look at the screen).</summary>
        public T Look<T>(Func<T> func)
        {
            if (IsCurrentThread)
                return func();
            var result = new TaskCompletionSource<T>();
            try
            {
                queue.Add((() =>
                {
                    try { result.SetResult(func()); }
                    catch (Exception e) { result.SetException(e); }
                }, true));
            }
            catch (InvalidOperationException)
            {
                return default;
            }
            return result.Task.GetAwaiter().GetResult();
        }

        /// <summary>Runs the function on the main thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrentThread)
                return func();
            var result = new TaskCompletionSource<T>();
            Post(() =>
            {
                try { result.SetResult(func()); }
                catch (Exception e) { result.SetException(e); }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        /// <summary>Calls back on the main thread after the interval, again each time the callback answers true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    lock (timers) { timers.Remove(timer); timer.Dispose(); }
            }));
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Work away from the main thread that will post back (requests, intent services).</summary>
        public void BeginOutsideWork() { Interlocked.Increment(ref outside); Touch(); }

        public void EndOutsideWork() { Interlocked.Decrement(ref outside); Touch(); }

        /// <summary>
        /// Waits until nothing has run or been posted for the quiet time, with no request or service work in
        /// flight. False when the timeout comes first.
        /// </summary>
        public bool WaitIdle(TimeSpan quiet, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < timeout)
            {
                if (queue.Count == 0 && !running && Volatile.Read(ref outside) <= 0 &&
                    Stopwatch.GetTimestamp() - Interlocked.Read(ref lastActivity) >= quiet.TotalSeconds * Stopwatch.Frequency)
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        public void Stop()
        {
            queue.CompleteAdding();
            lock (timers)
            {
                foreach (var timer in timers)
                    timer.Dispose();
                timers.Clear();
            }
        }

        void Touch() => Interlocked.Exchange(ref lastActivity, Stopwatch.GetTimestamp());

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (action, look) in queue.GetConsumingEnumerable())
            {
                running = true;
                try { action(); }
                catch (Exception e) { AndroidSystem.Crash(e); }
                if (queue.Count == 0 && !queue.IsAddingCompleted)
                {
                    try { Idle?.Invoke(); }
                    catch (Exception e) { AndroidSystem.Crash(e); }
                }
                running = false;
                if (!look)
                    Touch();
            }
        }
    }
}
