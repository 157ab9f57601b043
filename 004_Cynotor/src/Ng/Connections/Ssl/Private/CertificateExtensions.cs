using System.Security.Cryptography.X509Certificates;

namespace Cynotor.Ng.Connections.Ssl.Private
{
    internal static class CertificateExtensions
    {
        /// <summary>
        /// The subject's simple name (usually the common name), as shown under "Issued to".
        /// </summary>
        internal static string IssuedTo(this X509Certificate2 certificate)
        {
            return certificate.GetNameInfo(X509NameType.SimpleName, false);
        }
    }
}
