// Console start of the stand-in connection server (Server.cs says what it stands in for).
using System;
using System.IO;
using System.Threading;

namespace ConnectionServer
{
    static class Program
    {
        /// <summary>
        /// ConnectionServer [tcp port] [tls port] [data file]; 0 picks a free port. Runs until
        /// stopped (Ctrl+C).
        /// </summary>
        static void Main(string[] args)
        {
            cynotor.ng.Init("ConnectionServer", "1", 1, 0, 0);
            string data = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "data.json");
            using (var server = new Server(data, args.Length > 0 ? int.Parse(args[0]) : 0, args.Length > 1 ? int.Parse(args[1]) : 0))
            using (var probe = new UdpEcho(UdpEcho.ProbePort))
            {
                server.Arrived += Console.WriteLine;
                server.Start();
                Console.WriteLine($"listening on 127.0.0.1, tcp {server.TcpPort}, tls {server.TlsPort}, rtp probe echo udp {probe.Port}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
