// Stand-in for the Android UI thread and its message loop (Looper/Handler) on which Xamarin.Forms runs the app:
// a single-threaded SynchronizationContext. Whoever pumps it (the text screen) is the main thread; awaits in the app
// continue on it and Device.BeginInvokeOnMainThread posts to it. It counts the app's running async void methods
// (OperationStarted/OperationCompleted), so the text screen can tell when the app has settled.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Xamarin.Forms.Platform
{
    public sealed class UiLoop : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback callback, object state)> queue = new Queue<(SendOrPostCallback, object)>();
        int operations;

        /// <summary>Async void methods started on this loop that have not finished yet.</summary>
        public int PendingOperations => Volatile.Read(ref operations);

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
            {
                queue.Enqueue((d, state));
                Monitor.Pulse(queue);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Current == this) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
            done.Wait();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        /// <summary>Runs the next queued item on the calling thread (with this loop as its context), waiting for one
        /// up to <paramref name="timeoutMs"/>; false when none came. Exceptions of the item reach the caller.</summary>
        public bool RunOne(int timeoutMs)
        {
            (SendOrPostCallback callback, object state) item;
            lock (queue)
            {
                if (queue.Count == 0 && timeoutMs > 0) Monitor.Wait(queue, timeoutMs);
                if (queue.Count == 0) return false;
                item = queue.Dequeue();
            }
            var old = Current;
            SetSynchronizationContext(this);
            try { item.callback(item.state); }
            finally { SetSynchronizationContext(old); }
            return true;
        }
    }
}
