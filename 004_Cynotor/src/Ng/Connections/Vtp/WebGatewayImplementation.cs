/*
 * Exposes the WebGateway interface as a singleton that runs each web request as an HttpSession.
 * Start builds the session from the VtpPrivate passed in as an opaque system reference. It returns
 * the session as a new opaque reference only when createVtpSession succeeds. Cancel and both Send
 * overloads cast that reference back and act on the session.
 */
namespace Cynotor.Ng.Connections.Vtp {
    using Cynotor.Ng.LogTrace;
    using Cynotor.Ng.Connections.Vtp.Private;
    using Cynotor.Ng.Connections.Vtp.Sessions;

    /// <summary>
    /// Gateway to request web pages via VTP
    /// </summary>
    internal class WebGatewayImplementation : WebGateway{
        /// <summary>
        /// The constructor is private, so the static Instance is the only object.
        /// </summary>
        private WebGatewayImplementation(){}

        /// <summary>
        /// Instance of the WebGateway
        /// </summary>
        internal static readonly WebGatewayImplementation Instance = new WebGatewayImplementation();

        bool WebGateway.Start(object systemReferenceVtpClient, IWebGateway interFace, object clientReferenceWebGateway, out object systemReferenceWebGateway, string url){
            using(CLogTrace.FwFunctionEntry(Activity.Vtp, this)){
                // Set first, so the out reference is null whenever Start returns false.
                systemReferenceWebGateway = null;

                // Because of the as cast, a reference of any other type gives a null vtpPrivate.
                VtpPrivate vtpPrivate = systemReferenceVtpClient as VtpPrivate;

                // No request parameters are passed; only the URL goes into the request.
                VtpSession session = new HttpSession(vtpPrivate, null, url, null , interFace,clientReferenceWebGateway);

                if (session.createVtpSession(null, null))
                {
                    systemReferenceWebGateway = session;
                    return true;
                }

                return false;
            }
        }

        void WebGateway.Cancel(ref object systemReference){
            using(CLogTrace.FwFunctionEntry(Activity.Vtp, this)){
                VtpSession session = systemReference as VtpSession;

                // The reference must be the one Start returned. A null reference, or one of
                // another type, makes this call throw a NullReferenceException.
                session.cancelVtpSession();

                // Clears the caller's variable through ref.
                systemReference = null;
            }
        }

        void WebGateway.Send(object systemReference, byte[] data)
        {
            using(CLogTrace.FwFunctionEntry(Activity.Vtp, this)){
                VtpSession session = systemReference as VtpSession;

                // Sends the whole array, from offset 0 to its length.
                session.sendData(data, 0, data.Length);
            }
        }

        void WebGateway.Send(object systemReference, byte[] data, int offset, int count)
        {
            using(CLogTrace.FwFunctionEntry(Activity.Vtp, this)){
                VtpSession session = systemReference as VtpSession;

                session.sendData(data, offset, count);
            }
        }
    }
}
