/*
 * Voip entry points: init, UI attach and detach, outgoing call start and end.
 */
namespace VoipCommonCodeBase.Extendable;

public interface Voip
{
    void Init();

    void ConnectUi();

    void DisconnectUi();

    void StartOutgoingCall( string name, string number );
    
    void EndOutgoingCall();
}
