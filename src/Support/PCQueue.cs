/*
 * A bounded producer/consumer queue with its own named background worker thread, which hands
 * the items to onDequeued one at a time in the order they were queued. An exception thrown by
 * onDequeued is dropped and the worker goes on with the next item.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SOLNOTEC.Support
{
    public class PCQueue<T>
    {
        public Action<T> onDequeued;
        private readonly Queue<T> items = new Queue<T>();
        private readonly int capacity;
        private readonly Thread worker;
        private bool stopped;
        /// <summary>
        /// Set by Stop(true): the worker finishes the queued items before it ends.
        /// </summary>
        private bool drain;

        public PCQueue(string name, ThreadPriority priority, int capacity)
        {
            this.capacity = capacity;
            worker = new Thread(work) { Name = name, IsBackground = true, Priority = priority };
            worker.Start();
        }

        /// <summary>
        /// False when capacity items are already waiting, or after Stop.
        /// </summary>
        public bool TryEnqueue(T item)
        {
            lock (items)
            {
                if (stopped || items.Count >= capacity) return false;
                items.Enqueue(item);
                Monitor.Pulse(items);
                return true;
            }
        }

        /// <summary>
        /// Without wait the waiting items are dropped and the worker ends after its current item;
        /// with wait it first works off the queue and Stop joins it (unless called from the worker
        /// itself).
        /// </summary>
        public void Stop(bool wait)
        {
            lock (items)
            {
                stopped = true;
                drain = wait;
                if (!wait) items.Clear();
                Monitor.PulseAll(items);
            }
            if (wait && Thread.CurrentThread != worker) worker.Join();
        }

        private void work()
        {
            while (true)
            {
                T item;
                lock (items)
                {
                    while (items.Count == 0 && !stopped) Monitor.Wait(items);
                    if (items.Count == 0 || (stopped && !drain)) return;
                    item = items.Dequeue();
                }
                try
                {
                    onDequeued?.Invoke(item);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
