/*
 * Outcome of a verification SMS request: success, or failure with an Sms error, a result code and
 * a description.
 */
using static Messages.VerificationServerMessage.Result;

namespace Cynotor.Vccb.Portal.ConnectionServer.UserServer.VerificationServer;

public interface ISms
{
    void
        ISmsSuccess(object systemReference, object clientReference);

    void
        ISmsFailed(object systemReference, object clientReference, Sms.EError eError, EResultCode eResultCode,
            string description);
}
