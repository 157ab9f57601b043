/*
 * Outcome of validating a code: success, or failure with a ValidateCode error and a description,
 * without a result code.
 */
using static Messages.VerificationServerMessage.Result;

namespace Cynotor.Vccb.Portal.ConnectionServer.UserServer.VerificationServer;

public interface IValidateCode
{
    void
        IValidateCodeSuccess(object systemReference, object clientReference);

    void
        IValidateCodeFailed(object systemReference, object clientReference, ValidateCode.EError eError,
            string description);
}
