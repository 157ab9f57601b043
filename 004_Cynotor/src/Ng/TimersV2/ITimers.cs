namespace Cynotor.Ng.TimersV2
{
    /// <summary>
    /// Called when a timer started with CTimers.Start expires.
    /// </summary>
    public interface ITimers
    {
        void Expired(object SystemReference, object ClientReference);
    }
}
