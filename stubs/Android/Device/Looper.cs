// The stand-in device's main thread: one thread running the messages posted to it in order, which
// is also its SynchronizationContext (so continuations on TaskScheduler.FromCurrentSynchronizationContext()
// come back to it). An exception that escapes a message goes to the device.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace AndroidDevice
{
    internal sealed class Looper : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;
        private readonly Action<Exception> uncaught;
        private int pending;

        internal Looper(Action<Exception> uncaught)
        {
            this.uncaught = uncaught;
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        internal bool OnThread => Thread.CurrentThread == thread;

        internal bool Idle => Volatile.Read(ref pending) == 0;

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var message in queue.GetConsumingEnumerable())
            {
                try
                {
                    message();
                }
                catch (Exception e)
                {
                    uncaught(e);
                }
                finally
                {
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        internal void Post(Action message)
        {
            Interlocked.Increment(ref pending);
            try
            {
                queue.Add(message);
            }
            catch (InvalidOperationException)
            {
                Interlocked.Decrement(ref pending); // the device was switched off
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        internal void Quit() => queue.CompleteAdding();
    }
}
