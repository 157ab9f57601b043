// Stand-in connection server (Server.cs): its own portal sessions, the client settings server
// and the error server.
using System;
using Messages;

namespace ConnectionServer
{
    /// <summary>
    /// Portal sessions the connection server answers itself or relays to the servers behind it:
    /// the connection test, the relay test to the user server, the client settings server and the
    /// error server's usage reports.
    /// </summary>
    static class ConnectionServerRequests
    {
        [Request("Portal.Test")]
        static PortalAnswer Test(PortalSession session, ConnectionServerMessage request)
        {
            return new PortalAnswer(true, "Connection server reached from " + session.Link.RemoteAddress);
        }

        [Request("Portal.RelayToUserServer")]
        static PortalAnswer RelayToUserServer(PortalSession session, ConnectionServerMessage request)
        {
            return new PortalAnswer(true, "User server reached, " + session.Link.Server.Data.Users.Count + " users");
        }

        /// <summary>
        /// The client's start information is answered with the settings, for a signed-in user.
        /// </summary>
        [Request("Portal.CLIENT_SETTINGS_SERVER")]
        static PortalAnswer ClientSettings(PortalSession session, ConnectionServerMessage request)
        {
            var start = new ClientSettingsServerMessage();
            if (!request.iePayload.Present || !start.Decode(request.iePayload.Data))
                return new PortalAnswer(false, "No client start information");
            var reply = new ClientSettingsServerMessage();
            reply.ieMessageType.Present = true;
            reply.ieMessageType.eMessageType = start.ieMessageType.eMessageType.Value;
            reply.ieResult.Present = true;
            reply.ieResult.bSuccess = session.Link.User != null && string.Equals(session.Link.User.Name, start.ieUserInformation.sUsername.Value, StringComparison.OrdinalIgnoreCase);
            if (reply.ieResult.bSuccess)
                foreach (Setting setting in session.Link.Server.Data.ClientSettings)
                    reply.ieaSettings.Add(new ClientSettingsServerMessage.Setting { Present = true, eType = setting.Type, sKey = setting.Key, sValue = setting.Value });
            return new PortalAnswer(true, "", reply);
        }

        /// <summary>
        /// A usage report: which of the error texts the client showed.
        /// </summary>
        [Request("Portal.ErrorServerMessage")]
        static PortalAnswer Usage(PortalSession session, ConnectionServerMessage request)
        {
            var report = new ErrorServerMessage();
            if (!request.iePayload.Present || !report.Decode(request.iePayload.Data) || !report.ieUsedInfo.Present)
                return new PortalAnswer(false, "No usage information");
            ErrorServerMessage.UsedInfo used = report.ieUsedInfo;
            session.Link.Server.Record($"Usage {report.ieStatisticsInfo.sUsername.Value} header={used.bHeaderUsed.Value} short={used.bShortTextUsed.Value} medium={used.bMediumTextUsed.Value} long={used.bLongTextUsed.Value}");
            var reply = new ErrorServerMessage();
            reply.ieMessageType.Present = true;
            reply.ieMessageType.eType = ErrorServerMessage.MessageType.EMessageType.ERRORSERVER_MODULE_REQUEST;
            return new PortalAnswer(true, "", reply);
        }
    }
}
