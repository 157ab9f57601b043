// Starts the stand-in VTP proxy and proxy access server (Proxy.cs) on 127.0.0.1:443 with the
// end points its address records give: dotnet run --project stubs/VtpProxy --
// <connectionserver ip:port> <vtpwebgateway ip:port>
using System;
using System.Net;
using System.Threading;

namespace VtpProxy
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: VtpProxy <connectionserver ip:port> <vtpwebgateway ip:port>");
                return 2;
            }

            cynotor.ng.Init("VtpProxy", "1", 1, 0, 0);
            var proxy = new Proxy(IPEndPoint.Parse(args[0]), IPEndPoint.Parse(args[1]));
            proxy.Start();
            Console.WriteLine("VTP proxy and PAS on 127.0.0.1:{0}", Proxy.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
