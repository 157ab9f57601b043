namespace Cynotor.Ng.Timers
{
    /// <summary>
    /// Called when a timer started with CTimers.StartTimer expires.
    /// </summary>
    public interface ITimers
    {
        void ITimersExpiry(object ClientReference);
    }
}
