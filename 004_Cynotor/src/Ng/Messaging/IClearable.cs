/*
 * Resets a field or a list to its empty value.
 */
namespace Cynotor.Ng.Messaging
{
    public interface IClearable
    {
        void Clear();
    }
}
