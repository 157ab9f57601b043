/*
 * Runs DNS lookups off the caller's thread and reports results through the IDns callback supplied
 * with each request. The Resolve methods build a DnsRequest under the synchronization lock and
 * write it to a work queue. The queue's dequeue handler performs the blocking lookup without the
 * lock, then takes the lock to deliver the result or a failure. Init must run before any Resolve
 * call, because it creates the queue. A request whose Interface was cleared by DnsRequest.Cancel
 * gets no further callbacks.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Cynotor.Ng.LogTrace;
using Cynotor.Queues;
using DnsClient;

namespace Cynotor.Ng.Dns
{
    public class Dns
    {
        private CynotorQueue<DnsRequest> _WorkQueue;

        /// <summary>
        /// The values equal the standard DNS record type codes for A, PTR, MX and TXT. IPAddress
        /// uses the system resolver rather than a plain A query, so IPv6 addresses can be returned
        /// too.
        /// </summary>
        internal enum EQueryType : byte
        {
            IPAddress      = 1,
            PTR            = 12,
            MX             = 15,
            TXT            = 16
        }

        /// <summary>
        /// Singleton static reference
        /// </summary>
        public static Dns Instance
        {
            get { return _instance; }
        }
        internal static Dns _instance = new Dns();
        internal Dns() { }

        /// <summary>
        /// Init the class
        /// </summary>
        /// <returns>true/false</returns>
        internal bool Init() 
        {
            // The Dequeued handler is attached before auto-dequeue starts, so no item leaves the
            // queue without being handled.
            _WorkQueue = new CynotorQueue<DnsRequest>(2);
            _WorkQueue.Dequeued += new CynotorQueue<DnsRequest>.DequeuedCallback(_WorkQueue_Dequeued);
            _WorkQueue.StartAutoDequeue();
            return true; 
        }
        
        /// <summary>
        /// Stop and close the work queue
        /// </summary>
        internal void Exit() 
        {
            // Called from CNg.Exit, and from Step1's unwinding when a later subsystem fails to
            // start.
            _WorkQueue.SignalEnd();
            _WorkQueue.Clear();
            _WorkQueue.Close();
        }

        private void _WorkQueue_Dequeued(DnsRequest item)
        {
            // A cancelled request skips the lookup entirely. The check is repeated under the lock
            // after the lookup, because Cancel may have run in the meantime.
            if (item.Interface != null)
            {
                try
                {
                    switch (item.Type)
                    {
                        case EQueryType.IPAddress:
                            var ipResults = System.Net.Dns.GetHostAddresses(item.Domain);
                            // Cancel clears Interface under the same lock, so once Cancel returns,
                            // no callback for that request can begin.
                            lock (cynotor.ng.synchronization)
                            {
                                if (item.Interface != null)
                                    using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Dns))
                                    {
                                        item.Interface.HostResolved(ipResults.ToList(), item.ClientReference);
                                    }
                            }

                            break;

                        case EQueryType.TXT:
                            // All strings of every TXT record are flattened into one list, in
                            // answer order.
                            var txtResults = new LookupClient().Query(item.Domain, QueryType.TXT).Answers.TxtRecords().SelectMany(r => r.Text);
                            lock (cynotor.ng.synchronization)
                            {
                                if (item.Interface != null)
                                    using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Dns))
                                    {
                                        item.Interface.Results(txtResults.ToList(), item.ClientReference);
                                    }
                            }
                            break;

                        case EQueryType.MX:
                            // Exchanges are sorted by preference, lowest first, and the trailing
                            // root dot is removed, so "mail.example.org." becomes
                            // "mail.example.org".
                            var mxResults = new LookupClient().Query(item.Domain, QueryType.MX).Answers.MxRecords().OrderBy(r => r.Preference).Select(r => r.Exchange.Value.TrimEnd('.'));
                            lock (cynotor.ng.synchronization)
                            {
                                if (item.Interface != null)
                                    using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Dns))
                                    {
                                        item.Interface.Results(mxResults.ToList(), item.ClientReference);
                                    }
                            }
                            break;

                        case EQueryType.PTR:
                            // The lookup uses the stored Address rather than the reverse name in
                            // Domain; Domain appears only in the error trace.
                            var ptrResults = new[] { System.Net.Dns.GetHostEntry(item.Address).HostName };
                            lock (cynotor.ng.synchronization)
                            {
                                if (item.Interface != null)
                                    using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Dns))
                                    {
                                        item.Interface.Results(ptrResults.ToList(), item.ClientReference);
                                    }
                            }
                            break;

                    }
                }
                catch (Exception exc)
                {
                    // Exceptions from the lookup or from a callback end here; each is traced and
                    // reported as Failed only if the request is still live.
                    lock (cynotor.ng.synchronization)
                    {
                        if (item.Interface != null)
                        {
                            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Dns))
                            {
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Dns, "Error executing DNS {0}/{1} query: {2}", item.Type, item.Domain, exc.ToString());
                                item.Interface.Failed(item.ClientReference);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolve using callback 
        /// </summary>
        public void ResolveMxRecords(string sHostToResolve, object UserRef, IDns Itf, out DnsRequest Request)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Dns))
                {
                    // The caller holds the request before any callback can run, because delivering
                    // a result needs the lock held here, so it can always be cancelled.
                    Request = new DnsRequest
                    {
                        ClientReference = UserRef,
                        Interface = Itf,
                        Domain = sHostToResolve,
                        Type = EQueryType.MX
                    };
                    _WorkQueue.Write(Request);
                }
            }
        }

        /// <summary>
        /// Resolve using callback 
        /// </summary>
        public void ResolveHost(string sHostToResolve, object UserRef, IDns Itf, out DnsRequest Request)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Dns))
                {
                    Request = new DnsRequest
                    {
                        ClientReference = UserRef,
                        Interface = Itf,
                        Domain = sHostToResolve,
                        Type = EQueryType.IPAddress
                    };
                    _WorkQueue.Write(Request);
                }
            }
        }

        /// <summary>
        /// Resolve PTR using callback 
        /// </summary>
        public void ResolveIpToHost(IPAddress cIp, object UserRef, IDns Itf, out DnsRequest Request)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Dns))
                {
                    // Stays null for address families other than IPv4 and IPv6.
                    string sDomain = null;

                    byte[] bytes = cIp.GetAddressBytes();
                    switch (cIp.AddressFamily)
                    {
                        case AddressFamily.InterNetwork:
                            sDomain = $"{bytes[3]}.{bytes[2]}.{bytes[1]}.{bytes[0]}.in-addr.arpa.";
                            break;

                        case AddressFamily.InterNetworkV6:
                            StringBuilder sb = new StringBuilder();
                            // Bytes are walked from last to first and each is written low hex
                            // digit first, so a final byte 0x4b contributes "b.4." at the start of
                            // the name.
                            for (int i = bytes.Length - 1; i >= 0; i--)
                            {
                                string b4 = bytes[i].ToString("x2");
                                sb.Append($"{b4[1]}.{b4[0]}.");
                            }

                            sb.Append("ip6.arpa.");
                            sDomain = sb.ToString();
                            break;

                    }

                    Request = new DnsRequest
                    {
                        ClientReference = UserRef,
                        Interface = Itf,
                        Domain = sDomain,
                        Address = cIp,
                        Type = EQueryType.PTR
                    };

                    _WorkQueue.Write(Request);
                }
            }
        }

        public void ResolveTxt(string sHostToResolve, object UserRef, IDns Itf)
        {
            // The request is discarded, so lookups started through this overload cannot be
            // cancelled.
            ResolveTxt(sHostToResolve, UserRef, Itf, out var _);
        }

        /// <summary>
        /// Resolve using callback 
        /// </summary>
        public void ResolveTxt(string sHostToResolve, object UserRef, IDns Itf, out DnsRequest Request)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Dns))
                {
                    Request = new DnsRequest
                    {
                        ClientReference = UserRef,
                        Interface = Itf,
                        Domain = sHostToResolve,
                        Type = EQueryType.TXT
                    };
                    _WorkQueue.Write(Request);
                }
            }
        }

    }

    public class DnsRequest
    {
        /// <summary>
        /// Only Dns creates requests; callers receive them through the out parameter.
        /// </summary>
        internal DnsRequest()
        {
        }

        /// <summary>
        /// Suppresses any future callback but does not stop a lookup that is already running.
        /// </summary>
        public void Cancel()
        {
            lock (cynotor.ng.synchronization)
                Interface = null;
        }

        internal Dns.EQueryType Type { get; set; }

        internal string Domain { get; set; }

        internal IPAddress Address { get; set; }

        internal object ClientReference { get; set; }

        internal IDns Interface { get; set; }
    }
}
