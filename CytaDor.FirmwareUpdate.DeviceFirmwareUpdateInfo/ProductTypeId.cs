/*
 * Wraps a numeric product type with value equality; None holds -1 and marks an absent type.
 */
namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    public class ProductTypeId
    {
        public static readonly ProductTypeId None = new ProductTypeId(-1);

        public ProductTypeId(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public static bool operator ==(ProductTypeId a, ProductTypeId b)
        {
            // Two nulls are equal; a null on only one side is unequal.
            return !(a is null) ? a.Equals(b) : b is null;
        }

        public static bool operator !=(ProductTypeId a, ProductTypeId b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return Equals(other as ProductTypeId);
        }

        public bool Equals(ProductTypeId other)
        {
            // The != null check goes through the overloaded operators, which end in an is-null
            // test, so it does not recurse.
            return other != null && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}
