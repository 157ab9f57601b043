using System;
using System.Text;

namespace Cynotor.Ng.Encryption.Md5
{
  /// <summary>
  /// Represents the result of a md5 encryption.
  /// </summary>
  public sealed class Result
  {
    private long? _sHash1;
    private long? _sHash2;

    private ulong? _uHash1;
    private ulong? _uHash2;
    private string _Hash;
    private byte[] _ComputedHash;

    /// <summary>
    /// Gets computed hash as a signed 64 bit integer
    /// </summary>
    public long Hash1
    {
      get
      {
        if (!_sHash1.HasValue)
        {
          if (BitConverter.IsLittleEndian)
          {
            Array.Reverse(_ComputedHash, 0, 8);
          }
          _sHash1 = BitConverter.ToInt64(_ComputedHash, 0);
          if (BitConverter.IsLittleEndian)
          {
            Array.Reverse(_ComputedHash, 0, 8);
          }
        }
        return _sHash1.Value;
      }
    }

    /// <summary>
    /// Gets second part of computed hash as a signed 64 bit integer
    /// </summary>
    public long Hash2
    {
      get
      {
        if (!_sHash2.HasValue)
        {
          if (BitConverter.IsLittleEndian)
          {
            Array.Reverse(_ComputedHash, 8, 8);
          }
          _sHash2 = BitConverter.ToInt64(_ComputedHash, 8);
          if (BitConverter.IsLittleEndian)
          {
            Array.Reverse(_ComputedHash, 8, 8);
          }
        }
        return _sHash2.Value;
      }
    }

    /// <summary>
    /// Gets computed hash as a unsigend 64 bit integer
    /// </summary>
    public ulong UHash1
    {
      get
      {
        if (!_uHash1.HasValue)
        {
          if (BitConverter.IsLittleEndian)
          {
            Array.Reverse(_ComputedHash, 0, 8);
          }
          _uHash1 = BitConverter.ToUInt64(_ComputedHash, 0);
          if (BitConverter.IsLittleEndian)
          {
            Array.Reverse(_ComputedHash, 0, 8);
          }
        }
        return _uHash1.Value;
      }
    }

    /// <summary>
    /// Gets second part of computed hash as a unsigend 64 bit integer
    /// </summary>
    public ulong UHash2
    {
      get
      {
        if (!_uHash2.HasValue)
        {
          if (BitConverter.IsLittleEndian)
          {
            Array.Reverse(_ComputedHash, 8, 8);
          }
          _uHash2 = BitConverter.ToUInt64(_ComputedHash, 8);
          if (BitConverter.IsLittleEndian)
          {
            Array.Reverse(_ComputedHash, 8, 8);
          }
        }
        return _uHash2.Value;
      }
    }

    /// <summary>
    /// Gets computed hash as hexadecimal string
    /// </summary>
    public string Hash
    {
      get
      {
        // An empty string marks "not yet built". The constructor sets it so the first read
        // produces two lowercase hex characters per byte, for example 32 characters for a 16-byte
        // digest.
        if (_Hash.Length == 0)
        {
          StringBuilder sb = new StringBuilder();
          for (int i = 0; i < _ComputedHash.Length; i++)
          {
            sb.Append(_ComputedHash[i].ToString("x2"));
          }
          _Hash = sb.ToString();
        }

        return _Hash;
      }
    }

    /// <summary>
    /// Gets computed hash as byte array
    /// </summary>
    public byte[] HashBytes
    {
      // Returns the internal array itself, so a caller that writes to it alters every
      // representation not yet cached.
      get { return _ComputedHash; }
    }

    internal Result(byte[] computedHash)
    {
      this._ComputedHash = computedHash;
      this._Hash = string.Empty;
    }

  }
}
