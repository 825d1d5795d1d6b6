using System;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// This represents a parsed version of the product_id associated with a usb device.
    /// 
    /// It will generally appear as 0xABCD where A,B,C and D represent hex digits. 
    /// </summary>
    public class ProductId
        : IEquatable<ProductId>
    {
        /// <summary>
        /// These two are written in decimal: 4193 is 0x1061 and 4194 is 0x1062.
        /// </summary>
        public static readonly ProductId MotionOffice = new ProductId(4193);
        public static readonly ProductId MotionOfficeMs = new ProductId(4194);
        public static class Dfu
        {
            public static readonly ProductId Link950 = new ProductId(0x4041);
            /// <summary>
            /// The DFU id 0x1060 is one less than MotionOffice at 0x1061.
            /// </summary>
            public static readonly ProductId MotionOffice = new ProductId(0x1060);
        }

        public int Value { get; }

        public ProductId(int value)
        {
            Value = value;
        }

        // parse decimal or hex representation of the product ID.
        public static Option<ProductId> Parse(string input)
        {
            return IdParser.Parse(input)
                .Map(id => new ProductId(id));
        }

        // parse specifically hex representation of the product ID, without a "0x" prefix.
        public static Option<ProductId> ParseHex(string input)
        {
            return IdParser.ParseHex(input)
                .Map(id => new ProductId(id));
        }

        public static bool operator ==(ProductId a, ProductId b)
        {
            return a?.Equals(b) ?? b is null;
        }
        public static bool operator !=(ProductId a, ProductId b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return Equals(other as ProductId);
        }

        public bool Equals(ProductId other)
        {
            return !(other is null) && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            // Prints both forms, so 4193 appears as "0x1061 (4193)"; X4 pads to at least four hex
            // digits.
            return $"0x{Value:X4} ({Value})";
        }
    }
}
