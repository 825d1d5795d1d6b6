/*
 * Represents an amount of data as a whole number of bits, with byte conversion, addition, scaling,
 * ordering and equality by bit count. Text output shows sizes under one byte in bits and larger
 * sizes in whole bytes, rounded up.
 */
using System;

namespace CytaDor.DeviceApis.UsbHidDevices {
    public sealed class DataSize : IFormattable, IEquatable<DataSize> {
        public static readonly DataSize Zero = new DataSize(0);
        public static readonly DataSize OneBit = new DataSize(1);
        public static readonly DataSize OneByte = new DataSize(8);

        public DataSize(int bits) {
            Bits = bits;
        }

        public static DataSize FromBytes(int bytes) {
            return new DataSize(bytes * 8);
        }

        public int Bits { get; }

        /// <summary>
        /// Partial bytes round up: 12 bits gives 12/8 = 1.5, which becomes 2 bytes, while 16 bits
        /// gives exactly 2.
        /// </summary>
        public int TotalBytes => (int) Math.Ceiling(Bits/8d);

        public static DataSize operator +(DataSize a, DataSize b) {
            return new DataSize(a.Bits + b.Bits);
        }

        public static DataSize operator *(int scale, DataSize size) {
            return new DataSize(scale*size.Bits);
        }

        public override string ToString() {
            // Sizes below one byte print as bits, so 3 bits shows as "3b".
            if (Bits < 8) {
                return $"{Bits}b";
            }
            return Format("B");
        }

        public string ToString(string format, IFormatProvider formatProvider) {
            return Format(format);
        }

        /// <summary>
        /// Any unit other than "B" falls back to ToString, which only calls back here with "B", so
        /// the two methods cannot recurse endlessly.
        /// </summary>
        private string Format(string unit) {
            string stringFormat;
            switch (unit) {
                case "B":
                    stringFormat = $"{TotalBytes}B";
                    break;
                default:
                    stringFormat = ToString();
                    break;
            }
            return stringFormat;
        }

        /// <summary>
        /// Two nulls are equal, and a null left operand never equals a non-null one; otherwise
        /// Equals compares bit counts.
        /// </summary>
        public static bool operator ==(DataSize a, DataSize b) {
            if (ReferenceEquals(a, null)) {
                return ReferenceEquals(b, null);
            }
            return a.Equals(b);
        }

        public static bool operator !=(DataSize a, DataSize b) {
            return !(a == b);
        }

        public static bool operator >(DataSize a, DataSize b) {
            return a.Bits > b.Bits;
        }

        public static bool operator <(DataSize a, DataSize b) {
            return a.Bits < b.Bits;
        }


        public bool Equals(DataSize other) {
            return !ReferenceEquals(other, null) && Bits == other.Bits;
        }

        public override bool Equals(object obj) {
            return Equals(obj as DataSize);
        }

        public override int GetHashCode() {
            return Bits.GetHashCode();
        }
    }
}
