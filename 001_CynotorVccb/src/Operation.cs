/*
 * Handle for a running operation that can be cancelled.
 */
namespace Cynotor.Vccb
{
    public interface Operation
    {
        void Cancel();
    }
}
