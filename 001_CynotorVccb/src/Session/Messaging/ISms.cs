/*
 * SMS send outcome: result value in both cases, description only on failure.
 */
namespace Cynotor.Vccb.Session.Messaging
{
    public interface ISms
    {
        void Failed(object clientReference, string description, Sms.SmsResultEnum smsResult);

        void Success(object clientReference, Sms.SmsResultEnum smsResult);
    }
}
