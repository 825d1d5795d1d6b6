/*
 * Wraps a numeric language id in a class whose equality, == and hash code compare only the number,
 * so separately created instances with equal values are equal.
 */
using System;

namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    public class LanguageId : IEquatable<LanguageId>
    {
        public static readonly LanguageId EnglishUS = new LanguageId(0x0409);

        public LanguageId(int value)
        {
            Value = value;
        }

        public int Value { get; }

        /// <summary>
        /// Two nulls are equal and null never equals an instance; a.Equals(b) handles a null b.
        /// </summary>
        public static bool operator ==(LanguageId a, LanguageId b)
        {
            if (a is object)
            {
                return a.Equals(b);
            }

            return b is null;
        }

        public static bool operator !=(LanguageId a, LanguageId b)
        {
            return !(a == b);
        }

        public override bool Equals(object other) => Equals(other as LanguageId);

        /// <summary>
        /// other != null goes through the operators and Equals(null), which ends at null == null
        /// and returns true, so this check does not loop.
        /// </summary>
        public bool Equals(LanguageId other) => other != null && other.Value == Value;

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString();
    }
}
