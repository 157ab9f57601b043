/*
 * Timing source giving millisecond intervals and whether it is running.
 */
namespace Cynotor.Vccb
{
    public interface ITime
    {
        int GetMilliSecondsSinceLastCall();

        int GetElapsedMilliSecondsSinceStart();

        bool IsRunning();
    }
}
