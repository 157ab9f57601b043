using System;
using System.Security.Cryptography;

namespace Cynotor.Ng.Encryption.Md5.Private
{
  /// <summary>
  /// Singleton that shares one MD5 instance across callers.
  /// </summary>
  sealed class Md5Implementation : Md5
  {
    #region Singleton

    static Md5Implementation _Instance = new Md5Implementation();

    internal static Md5Implementation Instance
    {
      get { return _Instance; }
    }

    #endregion

    /// <summary>
    /// One HashAlgorithm instance is reused for every call.
    /// </summary>
    private MD5 _MD5 = MD5.Create();

    private Md5Implementation()
    {
    }

    /// <summary>
    /// Performs an in place md5 encryption
    /// </summary>
    /// <param name="stringToEncrypt"></param>
    /// <returns> return size of the string when returned a negative value shows an error</returns>
    public int Encrypt(ref string stringToEncrypt)
    {
      // Null or empty input returns -2 and leaves the argument unchanged. Otherwise the argument
      // is replaced with its hex hash, and the return value is that hash's length.
      if (stringToEncrypt == null || stringToEncrypt.Length == 0)
      {
        return -2;
      }

      string sHashString = this.ComputeHash(stringToEncrypt);
      stringToEncrypt = sHashString;
      return sHashString.Length;
    }

    /// <summary>
    /// Computes md5 from given string
    /// </summary>
    /// <param name="stringToEncrypt">The string from which the hash is to be computed</param>
    /// <returns>md5 hash of the string in hex value format</returns>
    public string ComputeHash(string stringToEncrypt)
    {
      // Characters outside ASCII are encoded as '?', so distinct non-ASCII strings can produce the
      // same hash.
      return this.ComputeHash(System.Text.ASCIIEncoding.ASCII.GetBytes(stringToEncrypt), 0,
          System.Text.ASCIIEncoding.ASCII.GetByteCount(stringToEncrypt)).Hash;
    }

    /// <summary>
    /// Computes md5 from given byte array at specified offset using a number of bytes from
    /// offset specified.
    /// </summary>
    /// <param name="bytes">An array of bytes from which the md5 hash is to be computed</param>
    /// <param name="offset">The offset in the array at which to start computing md5 hash</param>
    /// <param name="length">The number of bytes to include into the hash computation from the offset start</param>
    /// <returns> Result object containing md5 representatios</returns>
    public Result ComputeHash(byte[] bytes, int offset, int length)
    {
      if (bytes == null)
      {
        throw new ArgumentNullException("bytes");
      }
      // An empty array always fails this check because offset 0 is not below length 0, so the
      // one-argument overload throws for empty input.
      if (offset < 0 || offset >= bytes.Length)
      {
        throw new ArgumentOutOfRangeException("offset");
      }
      // This only checks that length is at least offset. It does not check offset plus length
      // against the array size; the underlying ComputeHash raises that error.
      if (length - offset < 0)
      {
        throw new ArgumentOutOfRangeException("length");
      }

      byte[] b = _MD5.ComputeHash(bytes, offset, length);
      Result _MD5Result = new Result(b);

      return _MD5Result;
    }

    /// <summary>
    /// Computes md5 from given byte array from start of the bye array
    /// </summary>
    /// <param name="bytes">The bytes to include into the hash computation</param>
    /// <returns>Result object containing md5 representations</returns>
    public Result ComputeHash(byte[] bytes)
    {
      return ComputeHash(bytes, 0, bytes.Length);
    }
  }
}
