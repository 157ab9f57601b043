/*
 * Remembers, for each endpoint, whether identification is supported, in one process-wide instance
 * reached through Instance. Set adds a new entry or overwrites an existing one, and Get returns
 * Unknown for any endpoint that was never set.
 */
using System.Collections.Generic;
using System.Net;

namespace Cynotor.Ng.Connections.Private
{
    public class IdentifcationSupportedEndpointList
    {
        public enum SupportedEnum
        {
            Unknown,
            NotSupported,
            Supported
        }
        public static readonly IdentifcationSupportedEndpointList Instance = new IdentifcationSupportedEndpointList();

        private IdentifcationSupportedEndpointList()
        {
        }

        public void Set(EndPoint endpoint, SupportedEnum supported)
        {
            // Entries are keyed by the endpoint's text form, so two EndPoint objects that print
            // the same share one entry.
            string sEndpoint = endpoint.ToString();
            if (_List.ContainsKey(sEndpoint))
                _List[sEndpoint] = supported;
            else
                _List.Add(sEndpoint, supported);
        }
        public SupportedEnum Get(EndPoint endpoint)
        {
            string sEndpoint = endpoint.ToString();
            if (_List.ContainsKey(sEndpoint) == false)
            {
                return SupportedEnum.Unknown;
            }
            return _List[sEndpoint];
        }

        Dictionary<string, SupportedEnum> _List = new Dictionary<string, SupportedEnum>();
    }
}
