namespace Cynotor.Ng.ThreadPool
{
    /// <summary>
    /// A pooled thread: runs one worker at a time until stopped.
    /// </summary>
    internal interface IThread
    {
        void Start(string Name, ThreadPool.Priority Priority, ThreadPool.ThreadFunction Worker);
        void Stop();
    }
}
