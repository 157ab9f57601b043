using System.Security.Cryptography;
using Cynotor.Ng.Encryption.Md5.Private;

namespace Cynotor.Ng.Encryption.Md5
{
  /// <summary>
  /// Definition of general interface to a md5 encryption.
  /// </summary>
  public interface Md5
  {
    /// <summary>
    /// Perfoms in place md5 encryption algorith on given param. This changes the actual string and no
    /// string is returned.
    /// </summary>
    /// <param name="stringToEncrypt">The string to encrypt and the uppon which the actual encrytion
    /// is perfomed.</param>
    /// <returns> return size of the string when returned a negative value shows an error</returns>
    int Encrypt(ref string stringToEncrypt);

    /// <summary>
    /// Creates the md5 hash of the speciefied string. Hash value is returned.
    /// </summary>
    /// <param name="stringToEncrypt">The string from which the hash is to be computed</param>
    /// <returns>md5 hash of the string in hex value format</returns>
    string ComputeHash(string stringToEncrypt);

    /// <summary>
    /// Creates the md5 hash directly from given byte array.
    /// </summary>
    /// <param name="bytes"> the bytes to compute hash upon</param>
    /// <param name="offset">the offset to start encryption</param>
    /// <param name="length">the length of the array to encrypt</param>
    /// <returns>
    /// Returns a Result object containing various representqations of the md5 hash
    /// </returns>
    Result ComputeHash(byte[] bytes, int offset, int length);

    /// <summary>
    /// Creates the md5 hash directly from given byte array.
    /// </summary>
    /// <param name="biggerHash"> the bytes to compute hash from</param>
    /// <returns>
    /// Returns a Result object containing various representqations of the md5 hash
    /// </returns>
    Result ComputeHash(byte[] biggerHash);

    /// <summary>
    /// Creates the md5 hash of a string (ASCII, as ComputeHash(string)) or of a byte array.
    /// </summary>
    Result Get(string stringToEncrypt);

    Result Get(byte[] bytes);
  }
}
