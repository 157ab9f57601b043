namespace Cynotor.Ng.Connections.Udp
{
    /// <summary>
    /// Callbacks of a UDP endpoint started with Udp.Start.
    /// </summary>
    public interface IUdp
    {
        void Up(object systemReference, object clientReference);
        void Down(object systemReference, object clientReference, string reason);
        /// <summary>
        /// One datagram: data[0..count) is valid only during the call.
        /// </summary>
        void Data(object systemReference, object clientReference, byte[] data, int count);
    }

    /// <summary>
    /// UDP to one host and port, reached as cynotor.ng.connections.udp. The system reference is
    /// the UdpInstance behind it.
    /// </summary>
    public class Udp
    {
        internal static readonly Udp Instance = new Udp();

        private Udp() { }

        public void Start(IUdp interfaceUdp, object clientReference, out object systemReference, string host, int port)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Udp, this))
            {
                UdpInstance udpInstance = new UdpInstance();
                systemReference = udpInstance;
                udpInstance.Start(host, port, interfaceUdp, clientReference);
            }
        }

        public void Send(object systemReference, byte[] data, int count)
        {
            ((UdpInstance)systemReference).Send(data, count);
        }

        public void Cancel(object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Udp, this))
            {
                ((UdpInstance)systemReference).Cancel();
            }
        }

        /// <summary>
        /// Nulls the caller's reference so it cannot be cancelled twice.
        /// </summary>
        public void Cancel(ref object systemReference)
        {
            Cancel(systemReference);
            systemReference = null;
        }
    }
}
