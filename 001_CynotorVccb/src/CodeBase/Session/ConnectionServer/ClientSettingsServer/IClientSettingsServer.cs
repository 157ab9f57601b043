/*
 * Callback contract for a client-settings server connection: failure text, an incoming message, or
 * a stop carrying a message.
 */
using Messages;

namespace Cynotor.Vccb.CodeBase.Session.ConnectionServer.ClientSettingsServer
{
    interface IClientSettingsServer
    {
        void IFailed(object systemReference, object clientReference, string description);
        void IMessage(object systemReference, object clientReference, ClientSettingsServerMessage message);
        void IStopped(object systemReference, object clientReference, ClientSettingsServerMessage message);
    }
}
