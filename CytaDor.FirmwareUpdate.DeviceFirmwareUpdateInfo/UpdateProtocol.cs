/*
 * A closed set of firmware update protocols, each keyed by the numeric ID used in device info XML.
 * The static fields are the only instances, so Parse hands back shared objects and protocols can
 * be compared by reference. The IDs have gaps, so lookup scans Values instead of indexing by ID.
 */
using System.Linq;

namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    public class UpdateProtocol
    {
        public static readonly UpdateProtocol CsrDfu = new UpdateProtocol(1);
        public static readonly UpdateProtocol SitelHid = new UpdateProtocol(4);
        public static readonly UpdateProtocol ConexantHid = new UpdateProtocol(5);
        public static readonly UpdateProtocol CsrStmHid = new UpdateProtocol(6);
        public static readonly UpdateProtocol CsrOta = new UpdateProtocol(7);
        public static readonly UpdateProtocol QcsHid = new UpdateProtocol(10);
        public static readonly UpdateProtocol Uvc = new UpdateProtocol(11);
        public static readonly UpdateProtocol SitelHidOta = new UpdateProtocol(12);
        public static readonly UpdateProtocol GnpFile = new UpdateProtocol(13);
        public static readonly UpdateProtocol DualPassOta = new UpdateProtocol(14);
        public static readonly UpdateProtocol CsrOtaExtChunkNumbers = new UpdateProtocol(16);
        public static readonly UpdateProtocol CsrOtaSplitImage = new UpdateProtocol(17);
        public static readonly UpdateProtocol GnBulkUsb = new UpdateProtocol(18);

        /// <summary>
        /// Parse searches only this array, so a new protocol field must also be listed here or its
        /// ID is rejected; the array must follow the fields, which initialize in textual order.
        /// </summary>
        public static readonly UpdateProtocol[] Values =
        {
            CsrDfu,
            SitelHid,
            ConexantHid,
            CsrStmHid,
            CsrOta,
            QcsHid,
            Uvc,
            SitelHidOta,
            GnpFile,
            DualPassOta,
            CsrOtaExtChunkNumbers,
            CsrOtaSplitImage,
            GnBulkUsb
        };

        private UpdateProtocol(int id)
        {
            Id = id;
        }

        public int Id { get; }

        /// <summary>
        /// Internal, so raw IDs are turned into protocols only within this assembly.
        /// </summary>
        internal static UpdateProtocol Parse(int value)
        {
            // Linear scan over thirteen distinct IDs; for example, 7 returns CsrOta and 8 finds
            // nothing and throws.
            var protocol = Values.FirstOrDefault(candidate => candidate.Id == value);
            if (protocol == null)
            {
                throw new DeviceInfoFormatException($"Unknown update protocol ID: {value}");
            }

            return protocol;
        }
    }
}
