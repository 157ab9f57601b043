/*
 * Lets a playout component report that its thread has stopped.
 */
namespace Cynotor.Vccb
{
    public interface IPlayout
    {
        void ThreadStopped();
    }
}
