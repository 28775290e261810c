/*
 * Calls an action once or repeatedly after a delay in seconds, starting as soon as it is built.
 * A repeating timer is armed again only after the callback returned, so callbacks never overlap.
 * Dispose stops it; a callback that already started still runs to its end, since waiting for it
 * could deadlock a caller that disposes the timer from inside its own callback.
 */
using System;
using System.Threading;

namespace SOLNOTEC.Support
{
    public class SOLNOTECTimer : IDisposable
    {
        private readonly Action callback;
        private readonly int period;
        private readonly bool repeat;
        private readonly object sync = new object();
        private Timer timer;
        private volatile bool disposed;

        /// <summary>
        /// lowPriority is only a hint: the callback runs on a pool thread, whose priority is left
        /// as is.
        /// </summary>
        public SOLNOTECTimer(Action callback, double seconds, bool repeat, bool lowPriority = false)
        {
            this.callback = callback;
            this.repeat = repeat;
            period = (int)Math.Max(0, Math.Min(int.MaxValue - 1, seconds * 1000.0));
            lock (sync)
            {
                // Created unarmed and armed afterwards, so a zero delay cannot fire before the
                // field is set.
                timer = new Timer(tick, null, Timeout.Infinite, Timeout.Infinite);
                timer.Change(period, Timeout.Infinite);
            }
        }

        private void tick(object state)
        {
            if (disposed) return;
            try
            {
                callback?.Invoke();
            }
            catch (Exception)
            {
                // An exception escaping a pool thread would end the process; the callback owns
                // its error handling.
            }
            lock (sync)
            {
                if (repeat && !disposed) timer.Change(period, Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                if (disposed) return;
                disposed = true;
                timer.Dispose();
            }
        }
    }
}
