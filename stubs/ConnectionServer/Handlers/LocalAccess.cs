// Stand-in connection server (Server.cs): the local access server and the GSM proxy.
using System.Linq;
using Cynotor.Ng.Misc;
using Messages;

namespace ConnectionServer
{
    /// <summary>
    /// The local access server (is a number allowed through local access: only in the user's own
    /// country), asked through a portal session or relayed, and the GSM proxy's geo numbers: a
    /// number in the caller's country that reaches the target.
    /// </summary>
    static class LocalAccess
    {
        /// <summary>
        /// The country of a number written in full or as dialled in the given country (ISO
        /// number), by the project's number plan; cUnknown when it knows none.
        /// </summary>
        internal static NumberPlan.ECountry CountryOf(string number, int country)
        {
            NumberPlan.ApplyNumberPlan(ref number, (NumberPlan.ECountry)country, false);
            NumberPlan.PhoneNumber2Country(number, out NumberPlan.ECountry found);
            return found;
        }

        [Request("Portal.LocalAccessMessage")]
        static PortalAnswer CheckAllowed(PortalSession session, ConnectionServerMessage request)
        {
            return Check(session, request);
        }

        /// <summary>
        /// A local access message relayed by the connection server is answered as one sent to
        /// the local access server.
        /// </summary>
        [Request("Portal.RELAY")]
        static PortalAnswer Relay(PortalSession session, ConnectionServerMessage request)
        {
            return Check(session, request);
        }

        static PortalAnswer Check(PortalSession session, ConnectionServerMessage request)
        {
            var check = new LocalAccessMessage();
            if (!request.iePayload.Present || !check.Decode(request.iePayload.Data) || !check.iePhoneNumber.Present || !check.ieIsoCountryCode.Present)
                return new PortalAnswer(false, "No local access request");
            if (session.Link.User == null)
                return new PortalAnswer(false, "Not signed in");
            var reply = new LocalAccessMessage();
            reply.ieMessageType.Present = true;
            reply.ieMessageType.m_eMessageType = check.ieMessageType.m_eMessageType.Value;
            reply.ieResult.Present = true;
            reply.ieResult.Success = true;
            reply.ieLocalAccessAllowed.Present = true;
            reply.ieLocalAccessAllowed.Allowed = CountryOf(check.iePhoneNumber.Value.Value, (int)check.ieIsoCountryCode.Value.Value) == (NumberPlan.ECountry)session.Link.User.Country;
            return new PortalAnswer(true, "", reply);
        }

        /// <summary>
        /// A geo number for the target: in the caller's country, the country code then 85 and
        /// the target's last seven digits. Refused for a caller not signed in, a target the
        /// number plan can't place and a country without a country code.
        /// </summary>
        [Request("GsmProxy.GEO_REQUEST")]
        static void Geo(Link link, VoipClientAndConnectionServerMessage request)
        {
            GsmProxyMessage geo = request.ieLocalAccessMessage.Message.Value;
            int country = geo.ieGeoRequestIsoCountryInfo.m_iIsoCountryCode.Value;
            string target = geo.ieGeoRequestInfo.m_sTargetDestinationNumber.Value;
            string idp = "", ndp = "", cc = "";
            NumberPlan.GetIDP_NDP_CC((NumberPlan.ECountry)country, ref idp, ref ndp, ref cc);
            var reply = new GsmProxyMessage();
            reply.ieMessageType.Present = true;
            reply.ieMessageType.m_eMessageType = GsmProxyMessage.MessageType.EMessageType.GEO_RESPONSE;
            GsmProxyMessage.ResponseError.EResponseError? error =
                link.User == null ? GsmProxyMessage.ResponseError.EResponseError.LOGIN_FAIL
                : CountryOf(target, country) == NumberPlan.ECountry.cUnknown ? GsmProxyMessage.ResponseError.EResponseError.INVALID_TARGET_NUMBER_FORMAT
                : cc == "" ? GsmProxyMessage.ResponseError.EResponseError.COUNTRY_CODE_NOT_SUPPORTED
                : null;
            if (error != null)
            {
                reply.ieResponseError.Present = true;
                reply.ieResponseError.m_eResponseError = error.Value;
            }
            else
            {
                string digits = new string(target.Where(char.IsDigit).ToArray());
                reply.ieGeoResponseInfo.Present = true;
                reply.ieGeoResponseInfo.m_sGeoNumberToUse = "+" + cc + "85" + digits.Substring(System.Math.Max(0, digits.Length - 7));
            }
            var envelope = new VoipClientAndConnectionServerMessage();
            envelope.ieLocalAccessMessage.Present = true;
            envelope.ieLocalAccessMessage.Message = reply;
            link.Send(envelope);
        }
    }
}
