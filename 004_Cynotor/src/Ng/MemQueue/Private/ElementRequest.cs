/*
 * One pending callback read: the reader interface and client reference to pass back, plus a
 * Cancelled flag that the delivery thread checks before calling back.
 */
namespace Cynotor.Ng.MemQueue.Private
{
    class ElementRequest<T>
    {
        public ElementRequest(IMemQueueReader<T> itf, object ClientReference)
        {
            Itf = itf;
            this.ClientReference = ClientReference;
            Cancelled = false;
        }

        public IMemQueueReader<T> Itf { get; set; }

        public bool Cancelled { get; set; }

        public object ClientReference { get; set; }
    }
}
