using System.Collections.Generic;
using System.Threading;

namespace AssemblyCSharp
{
    /// <summary>
    /// Queue shared between threads. With a positive maximum size it drops the oldest item when
    /// full; Stop releases every waiting thread.
    /// </summary>
    public class BlockingQueue<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();
        /// <summary>
        /// Volatile so the check before taking the lock sees Stop without locking; it is checked
        /// again inside the lock.
        /// </summary>
        private volatile bool _stopRequested;
        private int _maxQueueSize;

        public BlockingQueue(int MaxQueueSize = 0)
        {
            _maxQueueSize = MaxQueueSize;
            TakeTimeout = Timeout.Infinite;
        }

        /// <summary>
        /// Timeout in milliseconds that TryTake waits for an item.
        /// </summary>
        /// <value>The take timeout.</value>
        public int TakeTimeout
        {
            get;
            set;
        }

        /// <summary>
        /// Puts the specified item in the queue.
        /// </summary>
        /// <param name="item">Item.</param>
        public bool Put(T item)
        {
            if (_stopRequested)
            {
                return false;
            }

            lock (_queue)
            {
                if (_stopRequested)
                {
                    return false;
                }
                if (_maxQueueSize > 0)
                {
                    // With a positive limit, the oldest item is dropped so Put never blocks; 0 or
                    // less means no limit.
                    if (_queue.Count == _maxQueueSize)
                    {
                        _queue.Dequeue();
                    }
                }

                _queue.Enqueue(item);
                Monitor.Pulse(_queue);
            }
            return true;
        }

        /// <summary>
        /// Takes the an item from the queue. May block until an item is available.
        /// </summary>
        public T Take()
        {

            if (_stopRequested)
            {
                return default(T);
            }

            lock (_queue)
            {

                if (_stopRequested)
                {
                    return default(T);
                }

                // A loop rather than a single check, since another taker may dequeue the item
                // between the Pulse and this wake-up.
                while (_queue.Count == 0)
                {
                    Monitor.Wait(_queue, Timeout.Infinite);

                    if (_stopRequested)
                    {
                        return default(T);
                    }
                }

                return _queue.Dequeue();
            }
        }

        /// <summary>
        /// Attempts to take an item from the queue, timing out after the set period.
        /// </summary>
        /// <returns><c>true</c> if an item is taken from the queue, <c>false</c> if it timed out.</returns>
        /// <param name="value">Value.</param>
        public bool TryTake(out T value)
        {

            if (_stopRequested)
            {
                value = default(T);
                return false;
            }

            lock (_queue)
            {

                if (_stopRequested)
                {
                    value = default(T);
                    return false;
                }

                while (_queue.Count == 0)
                {
                    // A timeout below -1 returns false at once; Monitor.Wait returns false when
                    // the time runs out.
                    if (_stopRequested || TakeTimeout < -1 || !Monitor.Wait(_queue, TakeTimeout))
                    {
                        value = default(T);
                        return false;
                    }
                }

                value = _queue.Dequeue();
                return true;
            }
        }

        /// <summary>
        /// Gets the size of the queue. Calls lock to avoid race conditions.
        /// </summary>
        /// <returns>The size.</returns>
        public int Size()
        {
            lock (_queue)
            {
                return _queue.Count;
            }
        }

        /// <summary>
        /// Stop this instance and unblock queue.
        /// </summary>
        public void Stop()
        {
            lock (_queue)
            {
                _stopRequested = true;
                Monitor.PulseAll(_queue);
            }
        }
    }
}
