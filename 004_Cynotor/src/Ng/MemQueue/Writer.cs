/*
 * Singleton write side: Write appends at the tail of the typed queue behind the handle and throws
 * after Stop, while Count reports how many elements are queued.
 */
using Cynotor.Ng.MemQueue.Private;

namespace Cynotor.Ng.MemQueue
{
    public class Writer
    {
        private static readonly Writer _instance = new Writer();
        public static Writer Instance { get { return _instance; } }

        public int Count<T>(object SystemReference)
        {
            MemQueue<T> cMemQueue = (SystemReference as MemQueue<T>);
            return cMemQueue.Count;
        }

        public void Write<T>(object SystemReference, T Element)
        {
            MemQueue<T> cMemQueue = (SystemReference as MemQueue<T>);
            cMemQueue.AddTail(Element);
        }
    }
}
