/*
 * Holds a single Storage object with no members, reachable through the internal Instance field.
 */
namespace Cynotor.Ng.Storage
{
    public class Storage
    {
        internal static readonly Storage Instance = new Storage();
    }
}
