/*
 * Singleton read side of the queue API. Each method casts the untyped handle from MemQueue.Create
 * back to MemQueue<T> and forwards the call, so T must match the created queue.
 */
using Cynotor.Ng.MemQueue.Private;

namespace Cynotor.Ng.MemQueue
{
    public class Reader
    {
        private static readonly Reader _instance = new Reader();
        public static Reader Instance { get { return _instance; } }

        /// <summary>
        /// Takes from the head and returns NoElements at once instead of blocking.
        /// </summary>
        public EReadResult Read<T>(object SystemReference, out T Element)
        {
            MemQueue<T> cMemQueue = (SystemReference as MemQueue<T>);
            return cMemQueue.ReadHead(out Element);
        }
        /// <summary>
        /// Puts an element back at the head so that the next Read returns it. It throws once the
        /// queue is stopped.
        /// </summary>
        public void UnRead<T>(object SystemReference, T Element)
        {
            MemQueue<T> cMemQueue = (SystemReference as MemQueue<T>);
            cMemQueue.AddHead(Element);
        }

        public int Count<T>(object SystemReference)
        {
            MemQueue<T> cMemQueue = (SystemReference as MemQueue<T>);
            return cMemQueue.Count;
        }

        /// <summary>
        /// Callback alternative to Read: Itf later receives Data for one element, or Stopped.
        /// </summary>
        public void StartRead<T>(object SystemReference, IMemQueueReader<T> Itf, object ClientReference, out object SystemReadReference)
        {
            MemQueue<T> cMemQueue = (SystemReference as MemQueue<T>);
            cMemQueue.StartRead(Itf, ClientReference, out SystemReadReference);
        }

        public void CancelRead<T>(object SystemReference, object SystemReadReference)
        {
            MemQueue<T> cMemQueue = (SystemReference as MemQueue<T>);
            cMemQueue.CancelRead(SystemReadReference);
        }
    }
}
