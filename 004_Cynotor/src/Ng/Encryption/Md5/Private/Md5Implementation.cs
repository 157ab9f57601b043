using System;
using System.Security.Cryptography;

namespace Cynotor.Ng.Encryption.Md5.Private
{
  /// <summary>
  /// Singleton; each hash is taken with the thread-safe static MD5.HashData.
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
      return Get(stringToEncrypt).Hash;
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
      if (offset < 0 || offset > bytes.Length)
      {
        throw new ArgumentOutOfRangeException("offset");
      }
      if (length < 0 || offset + length > bytes.Length)
      {
        throw new ArgumentOutOfRangeException("length");
      }

      byte[] b = MD5.HashData(new ReadOnlySpan<byte>(bytes, offset, length));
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

    /// <summary>
    /// Md5 of a string, encoded as ComputeHash(string) encodes it.
    /// </summary>
    public Result Get(string stringToEncrypt)
    {
      return Get(System.Text.ASCIIEncoding.ASCII.GetBytes(stringToEncrypt));
    }

    public Result Get(byte[] bytes)
    {
      return ComputeHash(bytes);
    }
  }
}
