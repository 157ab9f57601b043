/*
 * Receives the yes or no answer of an allowed check.
 */
using Cynotor.Ng.Messaging;

namespace Cynotor.Vccb.Portal.ConnectionServer.LocalAccessServer
{
    public interface ICheckAllowed
    {
        void IResult(bool Allowed);
    }
}
