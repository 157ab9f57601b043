/*
 * Sends dates and times as ticks through a shared helper, DateTimeTicks, which writes and reads
 * them as a 64-bit field and rejects decoded ticks that DateTime cannot hold. CDateTimeField keeps
 * a fixed kind chosen at construction and stamps it on every cleared or decoded value. CDateField
 * drops the time of day both when encoding and when decoding.
 */
using System;

namespace Cynotor.Ng.Messaging
{
    /// <summary>
    /// Implements a date and time, sent as its ticks in a 64 bit signed big-endian integer. The
    /// kind is not sent: a decoded value gets the kind this field was made with.
    /// </summary>
    public class CDateTimeField : IField, IClearable
    {
        /// <summary>
        /// Set once by the constructor. The wire carries no kind, so this is the only source of it
        /// after Decode or Clear.
        /// </summary>
        private DateTimeKind m_eKind;

        public static implicit operator CDateTimeField(DateTime value)
        {
            // The new field takes the value's kind, so a Utc value makes a field that later
            // decodes as Utc.
            CDateTimeField pReturn = new CDateTimeField(value.Kind);
            pReturn.Value = value;
            return (pReturn);
        }
        public static implicit operator DateTime(CDateTimeField value)
        {
            return (value.Value);
        }

        public CDateTimeField() : this(DateTimeKind.Unspecified)
        {
        }

        public CDateTimeField(DateTimeKind kind)
        {
            m_eKind = kind;
            Clear();
        }

        public override string ToString()
        {
            return Value.ToString("o");
        }

        public void Clear()
        {
            // Tick 0 is the earliest DateTime, labelled with the field's kind.
            Value = new DateTime(0, m_eKind);
        }

        public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            // A Local and a Utc value with equal ticks encode to the same bytes.
            return (DateTimeTicks.Encode(Value.Ticks, ref aBuffer, ref iBufferPos));
        }

        public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
        {
            long i64Ticks;
            if (!DateTimeTicks.Decode(ref aBuffer, ref iBufferPos, out i64Ticks))
                return (false);

            // No conversion happens: the received ticks are only relabelled with m_eKind.
            Value = new DateTime(i64Ticks, m_eKind);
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

        public DateTime Value { get; set; }
    }

    /// <summary>
    /// Implements a date without its time of day, sent as the ticks of the date like
    /// CDateTimeField.
    /// </summary>
    public class CDateField : IField, IClearable
    {
        public static implicit operator CDateField(DateTime value)
        {
            CDateField pReturn = new CDateField();
            pReturn.Value = value;
            return (pReturn);
        }
        public static implicit operator DateTime(CDateField value)
        {
            return (value.Value);
        }

        public override string ToString()
        {
            return Value.ToString("yyyy-MM-dd");
        }

        public void Clear()
        {
            Value = DateTime.MinValue;
        }

        public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            // Value.Date keeps midnight of the day, so any time on one day encodes to the same
            // ticks.
            return (DateTimeTicks.Encode(Value.Date.Ticks, ref aBuffer, ref iBufferPos));
        }

        public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
        {
            long i64Ticks;
            if (!DateTimeTicks.Decode(ref aBuffer, ref iBufferPos, out i64Ticks))
                return (false);

            // The result's kind is Unspecified, and Date also truncates ticks from a sender that
            // included a time.
            Value = new DateTime(i64Ticks).Date;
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

        public DateTime Value { get; set; }
    }

    /// <summary>
    /// The ticks go on the wire as a CInt64Field.
    /// </summary>
    internal static class DateTimeTicks
    {
        internal static bool Encode(long i64Ticks, ref byte[] aBuffer, ref int iBufferPos)
        {
            CInt64Field cTicks = i64Ticks;
            return (cTicks.Encode(ref aBuffer, ref iBufferPos));
        }

        /// <summary>
        /// Fails on ticks outside the range of DateTime.
        /// </summary>
        internal static bool Decode(ref byte[] aBuffer, ref int iBufferPos, out long i64Ticks)
        {
            CInt64Field cTicks = new CInt64Field();
            // Reading through a copy of the position lets an out-of-range value fail without
            // moving the caller's iBufferPos.
            int iPos = iBufferPos;
            i64Ticks = 0;
            // The range check is needed because new DateTime(ticks) throws for negative ticks or
            // ticks beyond DateTime.MaxValue.
            if (!cTicks.Decode(ref aBuffer, ref iPos) || cTicks.Value < DateTime.MinValue.Ticks || cTicks.Value > DateTime.MaxValue.Ticks)
                return (false);

            iBufferPos = iPos;
            i64Ticks = cTicks.Value;
            return (true);
        }
    }
}
