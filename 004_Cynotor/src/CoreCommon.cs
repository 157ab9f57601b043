using System;
using System.Runtime.InteropServices;

namespace Cynotor
{
  /// <summary>
  /// A basic interface for handling unhandled exceptions. All keyvalue components should inherit this interface
  /// so they can handle exceptions in a uniform way. Client components should instead use IUnhandledException which
  /// inherits this interface.
  /// </summary>
  public interface ICynotor
  {
    /// <summary>
    /// Called when a keyvalue component have an unhandled exception
    /// </summary>
    /// <param name="exception">The direct parent to ICynotorUnhandledException in a client component</param>
    void ICynotorUnhandledException( Exception exception );
  }

  /// <summary>
  /// Sequential layout, so the four fields form one contiguous 16-byte block, in the order A, B, C,
  /// D.
  /// </summary>
  [StructLayout( LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode )]
  internal struct ABCDStruct
  {
    /// <summary>
    /// Contains the first 4 bytes of a 16 bytes long key. Byte order is natural to the system, ie might
    /// be misinterpreted between different platforms. If wanting a common natural interpretation, please
    /// use ABCD property instead.
    /// </summary>
    public UInt32 A;

    /// <summary>
    /// Contains the second 4 bytes of a 16 bytes long key. Byte order is natural to the system, ie might
    /// be misinterpreted between different platforms. If wanting a common natural interpretation, please
    /// use ABCD property instead.
    /// </summary>
    public UInt32 B;

    /// <summary>
    /// Contains the third 4 bytes of a 16 bytes long key. Byte order is natural to the system, ie might
    /// be misinterpreted between different platforms. If wanting a common natural interpretation, please
    /// use ABCD property instead.
    /// </summary>
    public UInt32 C;

    /// <summary>
    /// Contains the fourth 4 bytes of a 16 bytes long key. Byte order is natural to the system, ie might
    /// be misinterpreted between different platforms. If wanting a common natural interpretation, please
    /// use ABCD property instead.
    /// </summary>
    public UInt32 D;
  } // internal struct ABCD
}
