/*
 * Receives the VtpConnectionSelector result and answers whether a data connection is available.
 */
namespace Cynotor.Vccb
{
    public interface IVtpConnectionSelector
    {
        void IConnectionSelectorResult(object systemReference, object clientReference, VtpConnectionSelector.eResult result);

        bool IConnectionsIsDataConnectionAvailable();
    }
}
