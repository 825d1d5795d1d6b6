/*
 * Wraps a numeric region id in a class whose equality and hash code compare the number. It works
 * as a dictionary key, and new RegionId(2) equals RegionId.Na.
 */
using System;

namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    public class RegionId : IEquatable<RegionId>
    {
        /// <summary>
        /// Shared named instances; because equality is by value, ids built from parsed numbers
        /// still match them.
        /// </summary>
        public static readonly RegionId EmeaAuNz = new RegionId(1);
        public static readonly RegionId Na = new RegionId(2);
        public static readonly RegionId NaJapan = new RegionId(3);
        public static readonly RegionId UkApac = new RegionId(4);
        public static readonly RegionId Korea = new RegionId(5);
        public static readonly RegionId EaOceania = new RegionId(6);
        public static readonly RegionId Global = new RegionId(7);
        public static readonly RegionId Japan = new RegionId(8);

        public RegionId(int value)
        {
            Value = value;
        }

        public int Value { get; }

        /// <summary>
        /// Null equals only null; otherwise Equals compares the values.
        /// </summary>
        public static bool operator ==(RegionId a, RegionId b)
        {
            if (a is object)
            {
                return a.Equals(b);
            }

            return b is null;
        }

        public static bool operator !=(RegionId a, RegionId b)
        {
            return !(a == b);
        }

        public override bool Equals(object other) => Equals(other as RegionId);

        /// <summary>
        /// other != null ends through Equals(null) at null == null, so the check terminates.
        /// </summary>
        public bool Equals(RegionId other) => other != null && other.Value == Value;

        public override int GetHashCode() => Value.GetHashCode();

        /// <summary>
        /// Gives the bare number, such as "7" for Global.
        /// </summary>
        public override string ToString() => Value.ToString();
    }
}
