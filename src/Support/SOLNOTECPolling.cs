/*
 * Calls onTimedout every given number of seconds until disposed. An exception thrown by
 * onTimedout goes to onException and does not stop the polling.
 */
using System;

namespace SOLNOTEC.Support
{
    public class SOLNOTECPolling : IDisposable
    {
        public Action<string, Exception> onException;
        public Action onTimedout;
        public bool lowPriority;
        private SOLNOTECTimer timer;

        public SOLNOTECPolling()
        {
        }

        /// <summary>
        /// Restarts the polling when called again.
        /// </summary>
        public void Start(int seconds)
        {
            timer?.Dispose();
            timer = new SOLNOTECTimer(tick, seconds, true, lowPriority);
        }

        private void tick()
        {
            try
            {
                onTimedout?.Invoke();
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECPolling", e);
            }
        }

        public void Dispose()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
