using Cynotor.Ng.Encryption.Md5.Private;

namespace Cynotor.Ng.Encryption
{
  /// <summary>
  /// General interface type to all encryption. At the time being only md5 encryption is implemented.
  /// </summary>
  public class Encryption
  {
    public static Encryption Instance = new Encryption();

    /// <summary>
    /// Md5 encryption instance. The actual md5 encryption is performed by an underlying .net library.
    /// </summary>
    public Cynotor.Ng.Encryption.Md5.Md5 md5
    {
      // Every call returns the same shared Md5Implementation singleton.
      get { return Md5Implementation.Instance; }
    }
  }
}
