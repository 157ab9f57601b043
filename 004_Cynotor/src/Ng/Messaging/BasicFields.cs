/*
 * Fixed-layout value wrappers that write themselves into a byte array and read themselves back
 * from it at a moving position. They cover bytes, 32- and 64-bit signed and unsigned integers,
 * booleans, scaled decimals and IPv4 or IPv6 addresses. Encode and Decode return false when too
 * few bytes remain past the position; otherwise they advance the position by exactly what they
 * wrote or read, so a caller can chain several fields through one buffer and one shared position.
 * Multi-byte integers are big-endian, implicit conversions let a field stand in for its plain
 * value, and Clear resets the value so the field can be reused.
 */
using System;

namespace Cynotor.Ng.Messaging
{
    /// <summary>
    /// Implements a 8 bit unsigned field.
    /// </summary>
    public class CByteField : IField, IClearable
    {
        /// <summary>
        /// Wraps a plain byte in a new field, so a byte can be assigned wherever a CByteField is
        /// expected.
        /// </summary>
        public static implicit operator CByteField(byte value)
        {
            CByteField pReturn = new CByteField();
            pReturn.Value = value;
            return (pReturn);
        }
        /// <summary>
        /// Reads Value straight back out; converting a null field reference throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator byte(CByteField value)
        {
            return (value.Value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public void Clear()
        {
            Value = 0;
        }

        /// <summary>
        /// Writes Value as one byte at iBufferPos and advances the position by one. When the
        /// position is already at or past the end of the buffer, it returns false and leaves both
        /// the buffer and the position as they were.
        /// </summary>
        public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 1)
                return (false);

            Buffer.SetByte(aBuffer, iBufferPos++, Value);

            return (true);
        }

        public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 1)
                return (false);

            // Any byte value 0 to 255 is accepted, so decoding fails only when the buffer is
            // exhausted.
            Value = aBuffer[iBufferPos++];
            return (true);
        }

        public void EncodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }

        public void DecodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }
        public byte Value { get; set; }
    }

    /// <summary>
    /// Implements a 32 bit signed integer field.
    /// </summary>
    public class CIntField : IField, IClearable
    {
        public static implicit operator CIntField(int value)
        {
            CIntField pReturn = new CIntField();
            pReturn.Value = value;
            return (pReturn);
        }
        /// <summary>
        /// A 16-bit value widens to int and keeps its sign, so (short)-5 becomes Value -5.
        /// </summary>
        public static implicit operator CIntField(Int16 value)
        {
            CIntField pReturn = new CIntField();
            pReturn.Value = value;
            return (pReturn);
        }
        public static implicit operator int(CIntField value)
        {
            return (value.Value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public void Clear()
        {
            Value = 0;
        }

        /// <summary>
        /// Implemented explicitly, so Encode and Decode are reachable only through an IField
        /// reference and not on a variable typed CIntField.
        /// </summary>
        bool IField.Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 4)
                return (false);

            // Big-endian, most significant byte first: 0x01020304 becomes 01 02 03 04. Because the
            // byte cast keeps only the low eight bits of each shift, -1 becomes FF FF FF FF.
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 3)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 2)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 1)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 0)));

            return (true);
        }

        bool IField.Decode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 4)
                return (false);
            // Each byte is promoted to int before shifting, so a top byte of 0x80 or more sets the
            // sign bit. FF FF FF FF therefore reads back as -1, restoring whatever Encode wrote.
            Value = aBuffer[iBufferPos++] << (8 * 3)
                  | aBuffer[iBufferPos++] << (8 * 2)
                  | aBuffer[iBufferPos++] << (8 * 1)
                  | aBuffer[iBufferPos++] << (8 * 0);

            return (true);
        }
        public void EncodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }
        public void DecodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }
        public int Value { get; set; }
    }

    /// <summary>
    /// Implements an IP V4 or IP V6 address, preceded by one byte holding its address family. 
    /// </summary>
    public class CIPv64AddressField : IField, IBackwardsCompatibleField, IClearable
    {
        public System.Net.IPAddress Value { get; set; }

        public CIPv64AddressField()
        {
            Clear();
        }

        public void Clear()
        {
            Value = System.Net.IPAddress.Any;
        }

        public override string ToString()
        {
            // Value is null only when it has been set to null directly, since Clear and both
            // constructors assign an address.
            return Value == null ? string.Empty : Value.ToString();
        }

        public static implicit operator CIPv64AddressField(System.Net.IPAddress value)
		{
            CIPv64AddressField pReturn = new CIPv64AddressField();
            pReturn.Value = value;
            return (pReturn);
		}

        /// <summary>
        /// Takes the address reference from the four-byte field type unchanged.
        /// </summary>
        public static implicit operator CIPv64AddressField(Messaging.CIpAddressField value)
        {
            CIPv64AddressField pReturn = new CIPv64AddressField();
            pReturn.Value = value.Value;
            return (pReturn);
        }

        /// <summary>
        /// Returns a new IPAddress built from the address bytes rather than the stored instance;
        /// Value must not be null here.
        /// </summary>
        public static implicit operator System.Net.IPAddress(CIPv64AddressField value)
		{           
            return (new System.Net.IPAddress(value.Value.GetAddressBytes()));
		}
       
        public bool Encode(ref byte[] Buffer, ref int BufferPos)
        {
            if (Buffer.Length < BufferPos + 1)
                return (false);

            // A null Value is replaced by IPAddress.Any, so null goes out as the IPv4 zero
            // address.
            if (Value == null)
            {
                Clear();
            }
        
            switch (Value.AddressFamily)
            {
                case System.Net.Sockets.AddressFamily.InterNetwork:
                    Buffer[BufferPos++] = (byte)System.Net.Sockets.AddressFamily.InterNetwork;
                    break;
                case System.Net.Sockets.AddressFamily.InterNetworkV6:
                    Buffer[BufferPos++] = (byte)System.Net.Sockets.AddressFamily.InterNetworkV6;
                    break;
                // Any family other than IPv4 or IPv6 fails here, after the one-byte check and
                // before anything is written.
                default:
                    return (false);
            }

            // The family byte has already been written and the position advanced when this length
            // check runs, so a false result here leaves the position one byte further on.
            byte[] aData = Value.GetAddressBytes();

            //Check free length
            if (Buffer.Length < BufferPos + aData.Length)
			{
				return false;
			}

            System.Buffer.BlockCopy(aData, 0, Buffer, BufferPos, aData.Length);

            BufferPos += aData.Length;

            return (true);
        }
        
        /// <summary>
        /// Reads the family byte, maps it to 4 or 16 address bytes and builds Value from them. The
        /// family byte is consumed even when the family is unknown or the address bytes are
        /// missing.
        /// </summary>
        public bool Decode(ref byte[] Buffer, ref int BufferPos)
        {
            if (Buffer.Length < BufferPos + 1)
				return (false);

            int iLength = 0;

            switch (Buffer[BufferPos++])
            {
                case (byte)System.Net.Sockets.AddressFamily.InterNetwork:
                    iLength = 4;
                    break;
                case (byte)System.Net.Sockets.AddressFamily.InterNetworkV6:
                    iLength = 16;
                    break;
                default:
                    //Address family not supported.
                    return (false);
            }

            if (iLength > 0)
            {
                if (Buffer.Length < BufferPos + iLength)
                    return (false);

                byte[] aData = new byte[iLength];
                System.Buffer.BlockCopy(Buffer, BufferPos, aData, 0, iLength);
                Value = new System.Net.IPAddress(aData);
                BufferPos += iLength;
                return (true);
            }

            return (false);
        }

        public void EncodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }

        public void DecodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Older four-byte layout with no family byte. An IPv4 address is written as its four
        /// bytes, and any other family is written as 00 00 00 00.
        /// </summary>
        public bool EncodeBackwardsCompatible(ref byte[] Buffer, ref int BufferPos)
        {
            if (Buffer.Length < BufferPos + 4)
                return (false);

            if (Value == null)
            {
                Clear();
            }

            if (Value.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                byte[] aData = Value.GetAddressBytes();
                System.Buffer.BlockCopy(aData, 0, Buffer, BufferPos, 4);
                BufferPos += 4;
            }
            else
            {
                Buffer[BufferPos++] = 0;
                Buffer[BufferPos++] = 0;
                Buffer[BufferPos++] = 0;
                Buffer[BufferPos++] = 0;
            }

            return (true);
        }

        public bool DecodeBackwardsCompatible(ref byte[] Buffer, ref int BufferPos)
        {
            if (Buffer.Length < BufferPos + 4)
                return (false);

            byte[] aData = new byte[4];
            System.Buffer.BlockCopy(Buffer, BufferPos, aData, 0, 4);
            BufferPos += 4;
            Value = new System.Net.IPAddress(aData);
            return (true);
        }
    }

    /// <summary>
    /// Implements a 4 byte IP address. 
    /// </summary>
    public class CIpAddressField : IField, IClearable
    {
        /// <summary>
        /// Stores the given address reference without checking its family.
        /// </summary>
        public static implicit operator CIpAddressField(System.Net.IPAddress value)
        {
            CIpAddressField pReturn = new CIpAddressField();
            pReturn.Value = value;
            return (pReturn);
        }
        /// <summary>
        /// Returns a fresh IPAddress copied from the stored address bytes; Value must not be null.
        /// </summary>
        public static implicit operator System.Net.IPAddress(CIpAddressField value)
        {
            return (new System.Net.IPAddress(value.Value.GetAddressBytes()));
        }
        /// <summary>
        /// Copies the address reference as it is, without checking whether it is IPv4.
        /// </summary>
        public static implicit operator CIpAddressField(CIPv64AddressField value)
        {
            var pReturn = new CIpAddressField
                {
                    Value = value.Value
                };
            return (pReturn);

        }
        public CIpAddressField()
        {
            Clear();
        }

        public override string ToString()
        {
            return Value == null ? string.Empty : Value.ToString();
        }

        public void Clear()
        {
            Value = System.Net.IPAddress.Parse("0.0.0.0");
        }

        /// <summary>
        /// Always writes exactly four bytes with no family prefix. The space check runs before a
        /// null Value is replaced by 0.0.0.0.
        /// </summary>
        public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 4)
                return (false);

            if (Value == null)
            {
                Clear();
            }

            byte[] aData = Value.GetAddressBytes();

            System.Buffer.BlockCopy(aData, 0, aBuffer, iBufferPos, 4);
            iBufferPos += 4;

            return (true);
        }

        /// <summary>
        /// Always yields an IPv4 address from the next four bytes and advances the position by
        /// four.
        /// </summary>
        public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 4)
                return (false);

            byte[] aData = new byte[4];
            System.Buffer.BlockCopy(aBuffer, iBufferPos, aData, 0, 4);
            iBufferPos += 4;
            Value = new System.Net.IPAddress(aData);
            return (true);
        }

        public void EncodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }

        public void DecodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }

        public System.Net.IPAddress Value { get; set; }
    }

    /// <summary>
    /// Implements a double value as a 12 byte long integer field.
    /// </summary>
    public class CDecimalField : IField, IClearable
    {
        /// <summary>
        /// Scaled integer mantissa: the value is _i64Factor divided by 10 to the power _uiScale.
        /// Both start at 0, so a new field reads as 0.
        /// </summary>
        private Int64 _i64Factor;
        /// <summary>
        /// Number of decimal places. The setter always uses 6, but Decode takes whatever scale the
        /// wire carries.
        /// </summary>
        private UInt32 _uiScale;

        public static implicit operator CDecimalField(double value)
        {
            CDecimalField pReturn = new CDecimalField();
            // Convert.ToDecimal throws OverflowException for NaN, infinity or any value outside
            // the decimal range.
            pReturn.Value = Convert.ToDecimal(value);
            return (pReturn);
        }
        public static implicit operator CDecimalField(decimal value)
        {
            CDecimalField pReturn = new CDecimalField();
            pReturn.Value = value;
            return (pReturn);
        }
        public static implicit operator decimal(CDecimalField value)
        {
            return (value.Value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public void Clear()
        {
            Value = decimal.Zero;
        }

        /// <summary>
        /// Writes 12 bytes big-endian: eight for _i64Factor, then four for _uiScale. For example,
        /// 1.5 set through Value goes out as 00 00 00 00 00 16 E3 60 followed by 00 00 00 06.
        /// </summary>
        public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 12)
                return (false);

            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_i64Factor >> (8 * 7)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_i64Factor >> (8 * 6)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_i64Factor >> (8 * 5)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_i64Factor >> (8 * 4)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_i64Factor >> (8 * 3)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_i64Factor >> (8 * 2)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_i64Factor >> (8 * 1)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_i64Factor >> (8 * 0)));

            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_uiScale >> (8 * 3)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_uiScale >> (8 * 2)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_uiScale >> (8 * 1)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_uiScale >> (8 * 0)));

            return (true);
        }
        
        public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 12)
                return (false);

            // Each byte is widened to UInt64 before shifting, because an int shift uses only the
            // low five bits of its count and would drop the top bytes into the wrong place. The
            // final cast reinterprets the bits, so negative factors come back intact.
            _i64Factor = (Int64)((UInt64)aBuffer[iBufferPos++] << (8 * 7)
                       | (UInt64)aBuffer[iBufferPos++] << (8 * 6)
                       | (UInt64)aBuffer[iBufferPos++] << (8 * 5)
                       | (UInt64)aBuffer[iBufferPos++] << (8 * 4)
                       | (UInt64)aBuffer[iBufferPos++] << (8 * 3)
                       | (UInt64)aBuffer[iBufferPos++] << (8 * 2)
                       | (UInt64)aBuffer[iBufferPos++] << (8 * 1)
                       | (UInt64)aBuffer[iBufferPos++] << (8 * 0));

            // The shifts run in int and the UInt32 cast keeps the same bits, so a top byte of 0x80
            // or more still yields the large unsigned scale.
            _uiScale = (UInt32)(aBuffer[iBufferPos++] << (8 * 3)
                               | aBuffer[iBufferPos++] << (8 * 2)
                               | aBuffer[iBufferPos++] << (8 * 1)
                               | aBuffer[iBufferPos++] << (8 * 0));

            return (true);
        }
        public void EncodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }
        public void DecodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }

        public decimal Value
        {
            get
            {
                // Builds 10 to the power _uiScale by repeated multiplication. The loop stops once
                // the factor overflows to infinity, so a huge decoded scale gives 0 instead of
                // looping up to four billion times.
                double dFactor = 1;
                for (int i = 0; i < _uiScale && !double.IsInfinity(dFactor); i++)
                    dFactor *= 10;

                // The division runs in double, so the result carries double precision rather than
                // full decimal precision. For example, factor 1234568 with scale 6 gives 1.234568.
                return (Convert.ToDecimal(_i64Factor / dFactor));
            }
            set
            {
                double dValue = decimal.ToDouble(value);
                _uiScale = 6;				// High resolution (one millionth)
                // Rounds half away from zero to six places before the cast truncates. For example,
                // 1.2345678 gives 1234567.8 + 0.5, which truncates to 1234568, and -0.0000015
                // gives -1.5 - 0.5 = -2. Zero takes the else branch, where -0.5 truncates to 0.
                if (value > decimal.Zero)
                {
                    _i64Factor = (Int64)(dValue * 1000000 + 0.5);
                }
                else
                {
                    _i64Factor = (Int64)(dValue * 1000000 - 0.5);
                }
            }
        }
    }

    /// <summary>
    /// Implements a 32 bit unsigned integer field.
    /// </summary>
    public class CUIntField : IField, IClearable
    {
        public static implicit operator CUIntField(UInt32 value)
        {
            CUIntField pReturn = new CUIntField();
            pReturn.Value = value;
            return (pReturn);
        }
        public static implicit operator UInt32(CUIntField value)
        {
            return (value.Value);
        }

        public CUIntField()
        {
        }

        /// <summary>
        /// Sets Value at construction; the parameterless constructor leaves it at 0.
        /// </summary>
        public CUIntField(UInt32 value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public void Clear()
        {
            Value = 0;
        }

        public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 4)
                return (false);

            // Big-endian, most significant byte first: 4000000000 goes out as EE 6B 28 00.
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 3)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 2)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 1)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 0)));

            return (true);
        }
        
        public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 4)
                return (false);

            // The byte shifts are done in int, so a top byte of 0x80 gives a negative int. The
            // UInt32 cast keeps the same bits, so 80 00 00 00 reads as 2147483648.
            Value = (UInt32)(aBuffer[iBufferPos++] << (8 * 3)
                            | aBuffer[iBufferPos++] << (8 * 2)
                            | aBuffer[iBufferPos++] << (8 * 1)
                            | aBuffer[iBufferPos++] << (8 * 0));
            return (true);
        }
        public void EncodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }
        public void DecodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }

        public UInt32 Value { get; set; }
    }

    /// <summary>
    /// Implements a 64 bit signed integer field.
    /// </summary>
    public class CInt64Field : IField, IClearable
    {
        public static implicit operator CInt64Field(Int64 value)
        {
            CInt64Field pReturn = new CInt64Field();
            pReturn.Value = value;
            return (pReturn);
        }
        public static implicit operator Int64(CInt64Field value)
        {
            return (value.Value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public void Clear()
        {
            Value = 0;
        }
       
        public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 8)
                return (false);

            // Eight bytes, most significant first. For example, -2 writes FF FF FF FF FF FF FF FE,
            // because the arithmetic shift fills with sign bits and the byte cast keeps the low
            // eight.
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 7)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 6)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 5)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 4)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 3)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 2)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 1)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 0)));

            return (true);
        }
               
        public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 8)
                return (false);

            // Assembled as UInt64 so that shifts of 32 to 56 bits place each byte correctly, then
            // reinterpreted as Int64, which restores negative values from their bit pattern.
            Value = (Int64)((UInt64)aBuffer[iBufferPos++] << (8 * 7)
                  | (UInt64)aBuffer[iBufferPos++] << (8 * 6)
                  | (UInt64)aBuffer[iBufferPos++] << (8 * 5)
                  | (UInt64)aBuffer[iBufferPos++] << (8 * 4)
                  | (UInt64)aBuffer[iBufferPos++] << (8 * 3)
                  | (UInt64)aBuffer[iBufferPos++] << (8 * 2)
                  | (UInt64)aBuffer[iBufferPos++] << (8 * 1)
                  | (UInt64)aBuffer[iBufferPos++] << (8 * 0));
            return (true);
        }
        public void EncodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }
        public void DecodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }

        public Int64 Value { get; set; }
    }

    /// <summary>
    /// Implements a 64 bit unsigned integer field.
    /// </summary>
    public class CUInt64Field : IField, IClearable
    {
        public static implicit operator CUInt64Field(UInt64 value)
        {
            CUInt64Field pReturn = new CUInt64Field();
            pReturn.Value = value;
            return (pReturn);
        }
        public static implicit operator UInt64(CUInt64Field value)
        {
            return (value.Value);
        }

        public CUInt64Field()
        {
        }

        public CUInt64Field(UInt64 value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public void Clear()
        {
            Value = 0;
        }

        /// <summary>
        /// Same eight-byte big-endian layout as the signed 64-bit field, with no sign handling.
        /// </summary>
        public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 8)
                return (false);

            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 7)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 6)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 5)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 4)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 3)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 2)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 1)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> (8 * 0)));

            return (true);
        }
                
        public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 8)
                return (false);

            // The eight bytes form the value directly, so FF FF FF FF FF FF FF FF reads as
            // 18446744073709551615.
            Value = (UInt64)aBuffer[iBufferPos++] << (8 * 7)
                  | (UInt64)aBuffer[iBufferPos++] << (8 * 6)
                  | (UInt64)aBuffer[iBufferPos++] << (8 * 5)
                  | (UInt64)aBuffer[iBufferPos++] << (8 * 4)
                  | (UInt64)aBuffer[iBufferPos++] << (8 * 3)
                  | (UInt64)aBuffer[iBufferPos++] << (8 * 2)
                  | (UInt64)aBuffer[iBufferPos++] << (8 * 1)
                  | (UInt64)aBuffer[iBufferPos++] << (8 * 0);
            return (true);
        }
        public void EncodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }
        public void DecodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }

        public UInt64 Value { get; set; }
    }

    /// <summary>
    /// Implements a bool encoded as a 8 bit unsigned integer. False = 0.
    /// </summary>
    public class CBoolField : IField, IClearable
    {
        public static implicit operator CBoolField(bool value)
        {
            CBoolField pReturn = new CBoolField();
            pReturn.Value = value;
            return (pReturn);
        }
        public static implicit operator bool(CBoolField value)
        {
            return (value.Value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public void Clear()
        {
            Value = false;
        }

        public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 1)
                return (false);

            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value ? 1 : 0));

            return (true);
        }

        public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 1)
                return (false);

            // Any nonzero byte reads as true, so 0x02 decodes to true and re-encodes as 0x01.
            Value = aBuffer[iBufferPos++] != 0;
            return (true);
        }

        public void EncodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }

        public void DecodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }
        public bool Value { get; set; }
    }
}
