/*
 * Provides two standalone helpers. IPAddressRange tests whether an address lies between two
 * inclusive bounds by comparing address bytes from most to least significant. Async runs an action
 * on a pool task while holding the synchronization lock, with trace entries on both the calling
 * side and the running side.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;
using Cynotor.Ng.LogTrace;
using System.Threading.Tasks;

namespace Cynotor.Ng
{
    public class IPAddressRange
    {
        /// <summary>
        /// Taken from the lower bound only; addresses of any other family are rejected.
        /// </summary>
        private AddressFamily addressFamily;
        private byte[] lowerBytes;
        private byte[] upperBytes;

        public        IPAddressRange(IPAddress lower, IPAddress upper) {
            addressFamily = lower.AddressFamily;
            lowerBytes    = lower.GetAddressBytes();
            upperBytes    = upper.GetAddressBytes();
        }

        public bool IsInRange(IPAddress address) {
            if (address.AddressFamily != addressFamily) {
                return false;
            }

            byte[] addressBytes = address.GetAddressBytes();

            bool lowerBoundary = true, upperBoundary = true;

            for (int i = 0; i < lowerBytes.Length &&
                        (lowerBoundary || upperBoundary); i++) {
                if ((lowerBoundary && addressBytes[i] < lowerBytes[i]) ||
                    (upperBoundary && addressBytes[i] > upperBytes[i])) {
                    return false;
                }

                lowerBoundary &= (addressBytes[i] == lowerBytes[i]);
                upperBoundary &= (addressBytes[i] == upperBytes[i]);
            }

            return true;
        }

    }

    public class Async {
        static List<string> _AllRunningTasks = new List<string>();

        public static void Start(string name, Action a) {
           using (CLogTrace.FwFunctionEntry(LogTrace.Activity.AsyncResult, name)) {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.AsyncResult, "Name", name);
 
                Task.Run(() =>
                {
                    // The lock is held for the whole action, so these actions run one at a time
                    // with respect to any other code taking the same lock.
                    lock (cynotor.ng.synchronization)
                    {
                        using (CLogTrace.FwFunctionEntry(LogTrace.Activity.AsyncResult, name))
                        {
                            cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.AsyncResult, "Name", name);

                            a.Invoke();
                        }
                    }
                });
            }
        }
    }
}
