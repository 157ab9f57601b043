using System;
using System.Collections.Generic;

namespace Cynotor.Ng
{
    /// <summary>
    /// Class PriorityQueue.
    /// Implements the <see cref="System.Collections.Generic.IComparer{System.Int32}" />
    /// </summary>
    /// <typeparam name="T">Anytype</typeparam>
    /// <seealso cref="System.Collections.Generic.IComparer{System.Int32}" />
    public class PriorityQueue<T> : IComparer<int>
    {
        /// <summary>
        /// The queues
        /// </summary>
        private readonly SortedDictionary<int, Queue<T>> Queues;
        /// <summary>
        /// Gets the number of items in the queue
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PriorityQueue{T}"/> class.
        /// </summary>
        public PriorityQueue()
        {
            // The queue is its own key comparer, so the dictionary iterates from the highest
            // priority down.
            Queues = new SortedDictionary<int, Queue<T>>(this);
        }

        /// <summary>
        /// Removes everything from the queue
        /// </summary>
        public void Clear()
        {
            // Every member locks on the instance itself, so outside code that locks it takes part
            // in the same lock.
            lock (this)
            {
                foreach(KeyValuePair<int, Queue<T>> kvp in Queues)
                {
                    kvp.Value.Clear();
                }
                Queues.Clear();
                Count = 0;
            }
        }

        /// <summary>
        /// Determines whether the specified item is contained.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><c>true</c> if the specified item is contained; otherwise, <c>false</c>.</returns>
        public bool Contains(T item)
        {
            lock(this)
            {
                foreach (KeyValuePair<int, Queue<T>> kvp in Queues)
                {
                    if (kvp.Value.Contains(item)) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Dequeues the item with the highest priority
        /// If there are multiple items with the same priority, the one
        /// that was first enqueued gets first out
        /// </summary>
        /// <returns>The item with the highest priority</returns>
        /// <exception cref="System.InvalidOperationException">The queue is empty</exception>
        public T Dequeue()
        {
            lock (this)
            {
                // Emptied buckets stay in the dictionary and are skipped here, so scans grow with
                // the number of distinct priorities used.
                foreach (KeyValuePair<int, Queue<T>> kvp in Queues)
                {
                    if (kvp.Value.Count > 0)
                    {
                        // Items of the same priority leave in the order they were enqueued.
                        Count--;
                        return kvp.Value.Dequeue();
                    }
                }
                throw new InvalidOperationException("The queue is empty");
            }
        }
        
        /// <summary>
        /// Enqueues the specified priority.
        /// </summary>
        /// <param name="Priority">The priority.</param>
        /// <param name="item">The item.</param>
        public void Enqueue(int Priority, T item)
        {
            lock (this)
            {
                Queue<T> Peek;
                if (!Queues.TryGetValue(Priority, out Peek))
                {
                    Peek = new Queue<T>();
                    Queues.Add(Priority, Peek);
                }
                Peek.Enqueue(item);
                Count++;
            }
        }

        /// <summary>
        /// Gets the item with the highest priority
        /// </summary>
        /// <returns>The item with the highest priority</returns>
        /// <exception cref="System.InvalidOperationException">The queue is empty</exception>
        public T Peek()
        {
            lock (this)
            {
                foreach (KeyValuePair<int, Queue<T>> kvp in Queues)
                {
                    if (kvp.Value.Count > 0)
                    {
                        return kvp.Value.Peek();
                    }
                }
                throw new InvalidOperationException("The queue is empty");
            }
        }

        /// <summary>
        /// Compares the specified x.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns>System.Int32.</returns>
        int IComparer<int>.Compare(int x, int y)
        {
            // This reverses int order. The subtraction can overflow for priorities far apart, such
            // as int.MinValue against a positive value.
            return y - x;
        }
    }
}
