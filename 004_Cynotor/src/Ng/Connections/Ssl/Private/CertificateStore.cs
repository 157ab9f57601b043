/*
 * Collects the certificates that have a private key from the current user's and the local
 * machine's personal stores, drops those whose expiry string parses to a past time, and picks one
 * by name for use as a client certificate. FindByName rebuilds the whole list through Enumerate on
 * every call. It then matches on FriendlyName first and on IssuedTo() second, both ignoring case.
 * The current user store is scanned first, so its certificates come earlier in the list and win a
 * name match over those from the local machine.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Net.Sockets;
using System.Security.Cryptography;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Ssl.Private
{
    class CertificateStore
    {
        /// <summary>
        /// Enumerate all (suitable) certificates in the certificate store
        /// </summary>
        /// <returns></returns>
        internal static List<X509Certificate2> Enumerate()
        {
            // Filled in store order, and returned as it stands even when an exception stops the
            // scan part way, so the list can be partial.
            List<X509Certificate2> list = new List<X509Certificate2>();

            try
            {
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                cynotor.ng.logtrace.Log("Found {0} certificate(s) in location currentuser", store.Certificates.Count);

                foreach (var cert in store.Certificates)
                {
                    // Certificates without a private key are skipped.
                    if (cert.HasPrivateKey)
                    {
                        cynotor.ng.logtrace.Log("Found certificate with privatekey:{0}", cert.IssuedTo());
                        String sExpire = cert.GetExpirationDateString();
                        DateTime dtExpire;

                        // The expiry string is parsed with the exact pattern dd-M-yyyy H:mm:ss and
                        // read as UTC. A string that does not fit this pattern goes to the else
                        // branch, where the certificate is kept without any expiry check.
                        if(DateTime.TryParseExact(cert.GetExpirationDateString(), new string[] { "dd-M-yyyy H:mm:ss" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out dtExpire))
                        {
                            if (dtExpire > DateTime.UtcNow)
                            {
                                list.Add(cert);
                            }
                            else
                            {
                                cynotor.ng.logtrace.Log("WARNING!!!! Certificate:{0} is expired!", cert.FriendlyName);
                            }
                        }
                        else
                        {
                            list.Add(cert);
                        }
                    }
                }

                store.Close();
                // Same filter for the local machine store; these entries follow the current user
                // ones in the list.
                store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                cynotor.ng.logtrace.Log("Found {0} certificate(s) in location localmachine", store.Certificates.Count);

                foreach (var cert in store.Certificates)
                {
                    if (!cert.HasPrivateKey) continue;
                    cynotor.ng.logtrace.Log("Found certificate with privatekey:{0}", cert.IssuedTo());
                    String sExpire = cert.GetExpirationDateString();
                    DateTime dtExpire;

                    if (DateTime.TryParseExact(cert.GetExpirationDateString(), new string[] { "dd-M-yyyy H:mm:ss" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out dtExpire))
                    {
                        if (dtExpire > DateTime.UtcNow)
                        {
                            list.Add(cert);
                        }
                        else
                        {
                            cynotor.ng.logtrace.Log("WARNING!!!! Certificate:{0} is expired!", cert.FriendlyName);
                        }
                    }
                    else
                    {
                        list.Add(cert);
                    }
                }

                store.Close();

                if (list.Count == 0)
                {
                    cynotor.ng.logtrace.Log("No valid certificates found!");
                }
            }
            catch (Exception ex)
            {
                // A failure while opening or reading either store is only logged, and the
                // certificates gathered so far are still returned.
                cynotor.ng.logtrace.Log("FindSuitableCertificate error:{0}", (ex.InnerException ?? ex).Message);
            }

            return list;
        }

        /// <summary>
        /// Returns the first certificate whose FriendlyName equals sName ignoring case, otherwise
        /// the first whose IssuedTo() does, otherwise null.
        /// </summary>
        internal static X509Certificate2 FindByName(string sName)
        {
            List<X509Certificate2> certificates = Enumerate();
            X509Certificate2 cert;

            try {
                // First throws InvalidOperationException when nothing matches, and that is how
                // control falls through to the second lookup and finally to null.
                return certificates.First(x => string.Compare(x.FriendlyName, sName, true) == 0);
            }catch(InvalidOperationException ex) {
                try
                {
                    return certificates.First(x => string.Compare(x.IssuedTo(), sName, true) == 0);
                }
                catch (InvalidOperationException ex1) { }
            }

            return null;
        }
    }
}
