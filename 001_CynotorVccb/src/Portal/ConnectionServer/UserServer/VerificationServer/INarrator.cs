/*
 * Outcome of a narrator request: success, or failure with a verification result code and a
 * description.
 */
using static Messages.VerificationServerMessage.Result;

namespace Cynotor.Vccb.Portal.ConnectionServer.UserServer.VerificationServer;

public interface INarrator
{
    void
        INarratorSuccess(object systemReference, object clientReference);

    void
        INarratorFailed(object systemReference, object clientReference, EResultCode eResultCode, string description);
}
