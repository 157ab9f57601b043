using System;
using System.Numerics;

namespace Cynotor.Ng
{
    /// <summary>
    /// Class Range.
    /// </summary>
    /// <typeparam name="T">Anytype</typeparam>
    public class Range<T>
    {
        /// <summary>
        /// The start
        /// </summary>
        public readonly BigInteger Start;
        /// <summary>
        /// The end
        /// </summary>
        public readonly BigInteger End;
        /// <summary>
        /// The size
        /// </summary>
        public readonly BigInteger Size;
        /// <summary>
        /// The value
        /// </summary>
        public readonly T Value;

        /// <summary>
        /// Initializes a new instance of the <see cref="Range{T}"/> class.
        /// </summary>
        /// <param name="Start">The start.</param>
        /// <param name="End">The end.</param>
        /// <param name="Value">The value.</param>
        /// <exception cref="System.ArgumentException">End must be equal to or larger than Start</exception>
        public Range(BigInteger Start, BigInteger End, T Value)
        {
            // End equal to Start is allowed and gives Size 1; such ranges are the leaves of the
            // tree.
            if (End < Start) throw new ArgumentException("End must be equal to or larger than Start", nameof(End));
            this.Start = Start;
            this.End = End;
            // Both ends are inclusive. Example: Start 3 and End 5 give Size 3.
            this.Size = End - Start + 1;
            this.Value = Value;
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString()
        {
            return string.Format("Range{{{0}, {1}}} {2}", Start, End, Value);
        }
    }
}
