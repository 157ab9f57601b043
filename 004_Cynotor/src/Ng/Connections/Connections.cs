/*
 * Gathers the transport singletons (TCP, TLS, UDP, HTTP, VTP) into one object that can be reached
 * only through Instance, because the constructor is private.
 */
namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// The framework's transports, reached as cynotor.ng.connections.
    /// </summary>
    public class Connections
    {
        internal static readonly Connections Instance = new Connections();

        public Tcp.Private.Tcp tcp = Tcp.Private.Tcp.Instance;
        public Ssl.Private.Ssl ssl = Ssl.Private.Ssl.Instance;
        public Udp.Udp udp = Udp.Udp.Instance;
        public Http.Http http = Http.Private.HttpImplementation.Instance;
        public Vtp.Private.Vtp vtp = Vtp.Private.Vtp.Instance;

        private Connections() { }

        /// <summary>
        /// Init has no work and always returns true; Exit is empty.
        /// </summary>
        internal bool Init()
        {
            return true;
        }

        internal void Exit()
        {
        }
    }
}
