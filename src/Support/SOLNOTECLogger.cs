/*
 * Queues log messages while started and delivers them in order to displayMessage on its own
 * worker, so callers never wait on the output. Messages logged while stopped are dropped, as are
 * messages beyond the queue's bound.
 */
using System;
using System.Threading;

namespace SOLNOTEC.Support
{
    public class SOLNOTECLogger
    {
        public Action<string> displayMessage;
        private readonly object sync = new object();
        private PCQueue<string> queue;

        public SOLNOTECLogger()
        {
        }

        public void Start()
        {
            lock (sync)
            {
                if (queue != null) return;
                queue = new PCQueue<string>("SOLNOTECLogger", ThreadPriority.BelowNormal, 1000);
                queue.onDequeued = m => displayMessage?.Invoke(m);
            }
        }

        /// <summary>
        /// Delivers what is already queued, then ends the worker.
        /// </summary>
        public void Stop()
        {
            PCQueue<string> q;
            lock (sync)
            {
                q = queue;
                queue = null;
            }
            q?.Stop(true);
        }

        public void Log(string message)
        {
            queue?.TryEnqueue(message);
        }
    }
}
