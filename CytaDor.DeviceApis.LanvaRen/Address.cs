/*
 * Models device addresses on the protocol link as named ids built on the shared enumeration base.
 * They are looked up by id when a packet header is parsed and converted to a byte when one is
 * written. Identity is the numeric id alone: equality, the operators and the hash all ignore the
 * name.
 */
using System;

namespace CytaDor.DeviceApis.LanvaRen
{
    public sealed class Address : ModelBase.Enumeration, IEquatable<Address>
    {
        private Address(int id, string name) : base(id, name)
        {
        }

        /// <summary>
        /// Ids with no named instance get a new "Unknown" instance on every call instead of
        /// failing. It still equals any other Address with that id, since Equals compares Id only.
        /// </summary>
        public static Address Get(int id) => Find<Address>(id).SomeOr(() => new Address(id, "Unknown"));

        /// <summary>
        /// Keeps only the low eight bits of Id; every named id here is 255 or less, so each fits. A
        /// null address throws here because its Id is read.
        /// </summary>
        public static implicit operator byte(Address address) => (byte) address.Id;

        public static readonly Address PC = new Address(0, "PC");
        public static readonly Address BASE = new Address(1, "BASE");
        public static readonly Address SECONDARY = new Address(2, "SECONDARY");
        public static readonly Address DESKSTAND = new Address(3, "DESKSTAND");
        public static readonly Address HS1 = new Address(4, "HS1");
        public static readonly Address HS2 = new Address(5, "HS2");
        public static readonly Address HS3 = new Address(6, "HS3");
        public static readonly Address HS4 = new Address(7, "HS4");
        public static readonly Address HS_BT_USB = new Address(8, "HS_BT_USB");
        /// <summary>
        /// Shares id 8 with HS_BT_USB, so the two compare equal, hash alike and write the same
        /// byte; only Name tells them apart.
        /// </summary>
        public static readonly Address HS_VIA_USB = new Address(8, "HS_VIA_USB");
        public static readonly Address MOBILE = new Address(9, "MOBILE");
        public static readonly Address HS_CRADLE = new Address(10, "HS_CRADLE");
        public static readonly Address MOBILE_IAP = new Address(11, "MOBILE_IAP");
        public static readonly Address HS_CRADLE_SEC = new Address(12, "HS_CRADLE_SEC");
        public static readonly Address BLE0 = new Address(13, "BLE0");
        public static readonly Address BLE1 = new Address(14, "BLE1");
        public static readonly Address BLE2 = new Address(15, "BLE2");
        public static readonly Address BLE3 = new Address(16, "BLE3");
        public static readonly Address BLE4 = new Address(17, "BLE4");
        public static readonly Address BLE5 = new Address(18, "BLE5");
        public static readonly Address BLE6 = new Address(19, "BLE6");
        public static readonly Address BLE7 = new Address(20, "BLE7");
        public static readonly Address CRADLE = new Address(21, "CRADLE");
        public static readonly Address PROD_TEST = new Address(22, "PROD_TEST");
        public static readonly Address PROD_TEST2 = new Address(23, "PROD_TEST2");
        public static readonly Address BT_APP = new Address(24, "BT_APP");
        public static readonly Address DESK_HUB = new Address(48, "DESK_HUB");
        public static readonly Address SECONDARY_PC = new Address(49, "SECONDARY_PC");
        public static readonly Address EXT_CHIP = new Address(50, "EXT_CHIP");
        public static readonly Address EXT_CHIP2 = new Address(51, "EXT_CHIP2");
        public static readonly Address GN_NO = new Address(255, "GN_NO");

        /// <summary>
        /// Casting to object avoids recursing into this operator. Two nulls are equal, and a null
        /// never equals a non-null address.
        /// </summary>
        public static bool operator ==(Address a, Address b)
        {
            if ((object)a != null)
            {
                return a.Equals(b);
            }
            return (object)b == null;
        }

        public static bool operator !=(Address a, Address b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Address);
        }

        public bool Equals(Address other)
        {
            return (object)other != null && Id == other.Id;
        }

        /// <summary>
        /// Depends on Id only, in step with Equals, so equal addresses hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return unchecked(1460282102 * -1521134295) + Id.GetHashCode();
        }
    }
}
