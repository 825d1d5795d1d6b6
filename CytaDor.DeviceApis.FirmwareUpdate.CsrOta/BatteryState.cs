/*
 * Reads a battery status packet: bit 0 of byte 0 gives the charging flag, byte 1 gives the local
 * level, and a cradle level is found by matching Address.CRADLE in one of two address slots whose
 * levels sit two bytes after each address.
 */
using CytaDor.DeviceApis.LanvaRen;
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOta
{
    class BatteryState
    {
        public int LocalLevel { get; }

        /// <summary>
        /// Null when the packet is too short for either slot or neither slot names the cradle.
        /// </summary>
        public int? CradleLevel { get; }

        public bool IsCharging { get; }

        const int CHARGING_FLAGS_INDEX = 0;
        const int LOCAL_LEVEL_INDEX = 1;
        const int ADDRESS_1_INDEX = 5;
        const int ADDRESS_1_LEVEL_INDEX = 7;
        const int ADDRESS_2_INDEX = 8;
        const int ADDRESS_2_LEVEL_INDEX = 10;

        public BatteryState(PacketData data)
        {
            if (data is null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            // At least two bytes are needed so index 1 is readable.
            if (data.Length <= 1)
            {
                throw new ArgumentException("GNP_STATUS_HS_BATTERY data is invalid");
            }

            IsCharging = (data[CHARGING_FLAGS_INDEX] & 1) != 0;
            LocalLevel = data[LOCAL_LEVEL_INDEX];
            CradleLevel = TryGetLevel(data, Address.CRADLE, out var cradleLevel) ? cradleLevel : default(int?);
        }

        private static bool TryGetLevel(PacketData data, Address address, out int? level)
        {
            level = 0;

            // Slot one needs a length of at least 8 to read index 7.
            if (data.Length <= ADDRESS_1_LEVEL_INDEX)
            {
                return false;
            }

            if (data[ADDRESS_1_INDEX] == (byte)address)
            {
                level = data[ADDRESS_1_LEVEL_INDEX];
                return true;
            }

            // Slot two is tried only when slot one doesn't match, and needs a length of at least
            // 11.
            if (data.Length <= ADDRESS_2_LEVEL_INDEX)
            {
                return false;
            }

            if (data[ADDRESS_2_INDEX] == (byte)address)
            {
                level = data[ADDRESS_2_LEVEL_INDEX];
                return true;
            }

            return false;
        }

    }
}
