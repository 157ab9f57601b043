/*
 * Declares the callback contract for a connection, which receives data as a slice of a buffer plus
 * a stop notice with an abnormal flag and reason. Also declares an internal interface for
 * per-message protocol processing and DataProtocol, the framing kinds numbered 0 to 4.
 */
using System;

namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// callback interface for connection
    /// </summary>
    public interface IConnection
    {
        void Data(Object systemReference, Object clientReference, byte[] data, int offset, int count);
        void Stopped(Object systemReference, Object clientReference, bool bAbnormal, string abnormalReason);
    }

    /// <summary>
    /// interface for protocol data processing
    /// </summary>
    interface IDataProcessor
    {
        void Error(String description);
        void Data(DataProtocolHeader.EMessageType messageType, byte[] Data, int Offset, int Count);
    }

    public enum DataProtocol : int
    {
        Cynotor = 0,
        Tpkt,
        Raw,
        TwoByteLength,
        ThreeByteLength
    }
}
