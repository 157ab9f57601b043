using System.Collections.Generic;
using System.Net;

namespace Cynotor.Ng.Dns
{
    /// <summary>
    /// Ends every look-up: addresses of a host, names or texts of a record, or a failure.
    /// </summary>
    public interface IDns
    {
        void HostResolved(List<IPAddress> Addresses, object UserRef);
        void Results(List<string> Results, object UserRef);
        void Failed(object UserRef);
    }
}
