/*
 * Container for the gateway-provided VTP configuration: normal and emergency proxy lists, client
 * options, DNS records and per-proxy statistics. The constructor creates every collection empty,
 * so a fresh instance can be filled without null checks. Proxy converts to and from text: toString
 * writes the Address[...] ServiceName[...] form, and the string constructor splits that form back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Vtp.Private;

namespace Cynotor.Ng.Connections.Vtp.proxy
{
    public class VtpSettings
    {

        public VtpSettings()
        {
            //statistics lists
            this.lStatistics = new List<Statistics>();


            //setting lists
            this.lEmergencyProxies = new List<Proxy>();
            this.lNormalProxies = new List<Proxy>();
            this.lOptions = new Dictionary<string, string>();
            this.lDns = new List<Dns>();
        }

        public List<Statistics> lStatistics;


        //Setting lists
        public List<Proxy> lEmergencyProxies;
        /// <summary>
        /// Order matters: ProxySelection walks this list by index in groups and compares lists
        /// position by position.
        /// </summary>
        public List<Proxy> lNormalProxies;
        /// <summary>
        /// Option name to value; ProxySelection reads Proxy_GroupSize, Proxy_SlowDownTimeSeconds
        /// and Proxy_ResetSearchPositionTimeoutSeconds from it.
        /// </summary>
        public Dictionary<string, string> lOptions;
        public List<Dns> lDns;

        public class Proxy
        {
            public Proxy()
            {
            }

            public Proxy(uint address, string serviceName, bool emergency)
            {
                Address = address;
                ServiceName = serviceName;
                Emergency = emergency;
            }

            public Proxy(string proxy, bool emergency)
            {
                string[] addrServiceSplit = { "Address[", "] ServiceName[", "]" };

                string[] s = proxy.Split(addrServiceSplit, StringSplitOptions.RemoveEmptyEntries);

                Address = IpAddress.StringToInt(s[0]);
                ServiceName = s[1];
                Emergency = emergency;
            }
            public bool Emergency { get; set; }
            public uint Address { get; set; }
            public string ServiceName { get; set; }

            /// <summary>
            /// Named toString, so it does not override object.ToString and has to be called by this
            /// name.
            /// </summary>
            public string toString()
            {
                using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
                {
                    StringBuilder b = new StringBuilder();
                    b.Append("Address[");
                    b.Append(IpAddress.IntToString(Address));
                    b.Append("] ServiceName[");
                    b.Append(ServiceName);
                    b.Append("]");
                    return b.ToString();
                }
            }
        }

        /// <summary>
        /// A name with exactly one endpoint; several addresses for one name are kept as several Dns
        /// objects.
        /// </summary>
        public class Dns
        {
            public Dns(string name, EndPoint endpoint)
            {
                Name = name;
                Endpoint = endpoint;
            }

            public class EndPoint
            {
                public EndPoint(uint address, uint port)
                {
                    Address = address;
                    Port = port;
                }
                public uint Address { get; private set; }

                public uint Port { get; private set; }
            }

            public EndPoint Endpoint { get; private set; }
            public string Name { get; private set; }
        }

        public class Statistics
        {
            //IMPORTANT! Reset function should be updated whenever a new member is added.

            public bool inUse; //denote last connection successful proxy
            public uint address;
            public string serviceName;
            public int status;
            public string additionalInfo;
            public int socketError;
            public int appliedMaxRoundtripThresholdMs;
            public int appliedMaxDelayThresholdMs;
            public int appliedNrOfProbePackets;
            public int appliedPayloadSizeBytes;
            public int measuredRoundtripMs;
            public int measuredDelayMs;


            /// <summary>
            /// Sets the flag, status and socket error back to false, 0 and an empty string, and
            /// every applied and measured value to -1; address and serviceName keep their values.
            /// </summary>
            public void reset()
            {
                inUse = false;
                status = 0;
                additionalInfo = "";
                socketError = 0;
                appliedMaxRoundtripThresholdMs = -1;
                appliedMaxDelayThresholdMs = -1;
                appliedNrOfProbePackets = -1;
                appliedPayloadSizeBytes = -1;
                measuredRoundtripMs = -1;
                measuredDelayMs = -1;
            }
        }
    }
}
