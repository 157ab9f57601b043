namespace Cynotor.Ng
{
    /// <summary>
    /// Result of a queue read: eOk, eShutdown and eTimeout for the blocking CynotorQueue,
    /// ElementRead, NoElements and Stopped for MemQueue.
    /// </summary>
    public enum EReadResult
    {
        eOk,
        eShutdown,
        eTimeout,
        ElementRead,
        NoElements,
        Stopped
    }
}
