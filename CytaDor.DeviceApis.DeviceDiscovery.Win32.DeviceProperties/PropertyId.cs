/*
 * Identifies a device property by a category Guid and a numeric id, and wraps the native key
 * struct passed to cfgmgr32. Two identifiers are equal when both parts match, so they work as
 * dictionary keys in PropertySet. The nested static classes hold ready-made identifiers grouped by
 * category, so callers need not build keys by hand.
 */
using System;
using static CytaDor.DeviceApis.DeviceDiscovery.Win32.NativeMethods.Properties;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32.DeviceProperties
{
    public sealed class PropertyId : IEquatable<PropertyId>
    {
        /// <summary>
        /// The public constructor builds the native key from its parts, while the internal one
        /// wraps a key returned by the native enumeration as it is.
        /// </summary>
        public PropertyId(Guid categoryId, uint id)
            : this(new DEVPROPKEY {fmtid = categoryId, pid = id})
        {
        }

        internal PropertyId(DEVPROPKEY propKey)
        {
            DevPropKey = propKey;
        }

        internal DEVPROPKEY DevPropKey { get; }

        public Guid CategoryId => DevPropKey.fmtid;

        public uint Id => DevPropKey.pid;

        /// <summary>
        /// Compares values, not references, and returns false for null.
        /// </summary>
        public bool Equals(PropertyId other) =>
            other != null && other.CategoryId == CategoryId && other.Id == Id;

        public override bool Equals(object obj) => Equals(obj as PropertyId);

        /// <summary>
        /// Mixes both parts with a multiply-and-add scheme; unchecked lets the products wrap
        /// instead of throwing when the build uses checked arithmetic.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                const int primeA = -1212098396;
                const int primeB = -1521134295;

                var code = primeA;
                code = (code * primeB) + CategoryId.GetHashCode();
                code = (code * primeB) + Id.GetHashCode();
                return code;
            }
        }

        /// <summary>
        /// Prints the category Guid, a colon and the id inside braces, so a key with id 14 ends in
        /// ": 14}".
        /// </summary>
        public override string ToString() => $"{{{CategoryId}: {Id}}}";

        /// <summary>
        /// Identifiers in one class share the category Guid and differ only by the numeric id,
        /// which need not follow declaration order.
        /// </summary>
        public static class Bluetooth
        {
            private static readonly Guid categoryId = new Guid("2BD67D8B-8BEB-48D5-87E0-6CDA3428040A");

            public static readonly PropertyId Address = new PropertyId(categoryId, 1);
            public static readonly PropertyId ServiceGuid = new PropertyId(categoryId, 2);
            public static readonly PropertyId VendorId = new PropertyId(categoryId, 7);
            public static readonly PropertyId ProductId = new PropertyId(categoryId, 8);
            public static readonly PropertyId Manufacturer = new PropertyId(categoryId, 4);
        }

        public static class BluetoothRadio
        {
            private static readonly Guid categoryId = new Guid("A92F26CA-EDA7-4B1D-9DB2-27B68AA5A2EB");

            public static readonly PropertyId LmpVersion = new PropertyId(categoryId, 4);
        }

        public static class Device
        {
            private static readonly Guid setupApiCategory = new Guid("A45C254E-DF1C-4EFD-8020-67D146A850E0");
            /// <summary>
            /// This Guid is the same as Devices' category, so InstanceId and the Devices connected
            /// and paired flags differ only by id.
            /// </summary>
            private static readonly Guid instanceCategory = new Guid("78C34FC8-104A-4ACA-9EA4-524D52996E57");

            public static readonly PropertyId HardwareIds = new PropertyId(setupApiCategory, 3);
            public static readonly PropertyId FriendlyName = new PropertyId(setupApiCategory, 14);
            /// <summary>
            /// The inline Guid here is Devices' status category; id 4 selects this description,
            /// while id 5 there selects IsPresent.
            /// </summary>
            public static readonly PropertyId BusReportedDeviceDesc = new PropertyId(new Guid("540B947E-8B40-45BC-A8A2-6A0B894CBDA2"), 4);
            public static readonly PropertyId InstanceId = new PropertyId(instanceCategory, 256);
            public static readonly PropertyId ContainerId = new PropertyId(new Guid("8C7ED206-3F8A-4827-B3AB-AE9E1FAEFC6C"), 2);
        }

        public static class Devices
        {
            private static readonly Guid categoryId = new Guid("78C34FC8-104A-4ACA-9EA4-524D52996E57");
            private static readonly Guid status = new Guid("540B947E-8B40-45BC-A8A2-6A0B894CBDA2");

            public static readonly PropertyId IsConnected = new PropertyId(categoryId, 55);
            public static readonly PropertyId IsPaired = new PropertyId(categoryId, 56);
            public static readonly PropertyId IsPresent = new PropertyId(status, 5);
            /// <summary>
            /// The connected, present and paired flags here sit under their own category, so each
            /// is unequal to the Devices identifier of the same name.
            /// </summary>
            public static class Aep
            {
                private static readonly Guid aep = new Guid("A35996AB-11CF-4935-8B61-A6761081ECDF");

                public static readonly PropertyId IsConnected = new PropertyId(aep, 7);
                public static readonly PropertyId IsPresent = new PropertyId(aep, 9);
                public static readonly PropertyId IsPaired = new PropertyId(aep, 16);
            }
        }
    }
}
