using Cynotor.Ng.Messaging;

namespace Cynotor.Vccb.Portal;

/// <summary>
/// Session callbacks carry raw message data as a CBinaryField.
/// </summary>
public interface ISession
{
    /// <summary>
    /// ISessionFailed
    /// </summary>
    /// <param name="systemReference"></param>
    /// <param name="clientReference"></param>
    /// <param name="description"></param>
    void ISessionFailed(object systemReference, object clientReference, string description);

    /// <summary>
    /// ISessionMessage
    /// </summary>
    /// <param name="systemReference"></param>
    /// <param name="clientReference"></param>
    /// <param name="data"></param>
    void ISessionMessage(object systemReference, object clientReference, CBinaryField data);

    /// <summary>
    /// ISessionStopped
    /// </summary>
    /// <param name="systemReference"></param>
    /// <param name="clientReference"></param>
    /// <param name="data"></param>
    void ISessionStopped(object systemReference, object clientReference, CBinaryField data);
}
