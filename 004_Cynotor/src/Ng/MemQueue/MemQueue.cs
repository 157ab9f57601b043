/*
 * Singleton facade that creates typed queues as untyped handles and stops them. Its Writer and
 * Reader fields run the add and read calls, and both cast the same handle back to the typed queue.
 */
using Cynotor.Ng.MemQueue.Private;

namespace Cynotor.Ng.MemQueue
{
    public class MemQueue
    {
        private static readonly MemQueue instance = new MemQueue();

        internal static MemQueue Instance { get { return instance; } }

        public Writer writer = Writer.Instance;
        public Reader reader = Reader.Instance;

        public void Create<T>(out object SystemReference)
        {
            SystemReference = new MemQueue<T>();
        }

        public void Stop<T>(object SystemReference, object ClientReference = null)
        {
            // T must be the type given to Create; otherwise the cast yields null and the call
            // throws.
            MemQueue<T> cMemQueue = (SystemReference as MemQueue<T>);
            cMemQueue.Stop(ClientReference);
        }
    }
}
