/*
 * Host platform services: connection type with description, device and OS identifiers, tile
 * updates on logon and logoff, languages through out parameters, the platform value, and starting
 * a native phone call.
 */
using Cynotor.Ng.Messaging;
using Cynotor.Enums;
using static Messages.UserAccountMessage;

namespace Cynotor.Vccb
{
    public interface IMisc
    {
        ConnectionType.EConnectionType GetConnectionType(out string Description);

        string GetDeviceId();

        string GetDeviceManufacturer();

        string GetDeviceModel();

        string GetOsVersion();

        void UpdateTileLogon();

        void UpdateTileLogoff();

        void GetLanguages( out Language.ELanguageType LanguageType, out string AppLanguage, out string DeviceLanguage );

        EPlatform Platform { get; }

        void StartPhoneCallTask( string displayname, string number );
    }
}
