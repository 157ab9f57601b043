using System;
using System.Buffers.Binary;

namespace Cynotor.Ng.Connections.Vtp.Private
{
	/// <summary>
	/// IPv4 addresses packed in a uint the way new IPAddress(uint) reads them: the first octet in
	/// the low byte, so "10.1.2.3" is 0x0302010A.
	/// </summary>
	public static class IpAddress
	{
		public static string IntToString(uint address)
		{
			return string.Format("{0}.{1}.{2}.{3}", address & 0xFF, (address >> 8) & 0xFF, (address >> 16) & 0xFF, (address >> 24) & 0xFF);
		}

		/// <summary>
		/// Text that is not a dotted IPv4 address gives 0, which the callers' checks reject.
		/// </summary>
		public static uint StringToInt(string address)
		{
			string[] parts = (address ?? "").Trim().Split('.');

			if (parts.Length != 4)
			{
				return 0;
			}

			uint result = 0;

			for (int i = 0; i < 4; i++)
			{
				byte octet;

				if (!byte.TryParse(parts[i], out octet))
				{
					return 0;
				}

				result |= (uint)octet << (8 * i);
			}

			return result;
		}

		/// <summary>
		/// Turns a big-endian value read with BitConverter into the number it stands for.
		/// </summary>
		public static uint ReverseEndiannessIfNeccessary(uint value)
		{
			return BitConverter.IsLittleEndian ? BinaryPrimitives.ReverseEndianness(value) : value;
		}
	}
}
