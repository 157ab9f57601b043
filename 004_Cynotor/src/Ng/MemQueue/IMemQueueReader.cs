namespace Cynotor.Ng.MemQueue
{
    /// <summary>
    /// Callbacks of a read started with Reader.StartRead: one element, or the end of the queue.
    /// </summary>
    public interface IMemQueueReader<T>
    {
        void Data(object SystemReference, object ClientReference, T Element);
        void Stopped(object SystemReference, object ClientReference);
    }
}
