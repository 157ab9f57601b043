/*
 * Sink for voip client contacts: clear, add one, mark last received.
 */
using static Messages.UserAccountMessage;

namespace Cynotor.Vccb;

public interface IContacts
{
    void ClearVoipClientContacts();

    void AddContact(VoipClientContact voipclientcontact);

    void LastContactReceived();
}
