/*
 * Bluetooth Classic hub built on the generic BluetoothDeviceHub, which fixes the protocol to
 * Bluetooth Classic and falls back to the local factory when none is injected.
 */
using CytaDor.DeviceApis.Bluetooth.Discovery.Uwp;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.ModelBase;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.Bluetooth.Classic.Discovery.Uwp
{
    public class BluetoothClassicDeviceHub
        : BluetoothDeviceHub<BluetoothDevice, DeviceId>
        , IBluetoothDeviceHub
    {
        public BluetoothClassicDeviceHub(
            ILogger? logger,
            IDeviceFilter deviceFilter,
            IBluetoothClassicDeviceFactory? deviceFactory = default,
            IBluetoothRadioListener? radioListener = default)
            : base(AepProtocol.BluetoothClassic, deviceFactory ?? new BluetoothClassicDeviceFactory(), deviceFilter, logger, radioListener)
        {
        }

        /// <summary>
        /// The single null argument binds to the filter-only overload, so the hub gets both a null
        /// filter and a null logger.
        /// </summary>
        public BluetoothClassicDeviceHub()
            : this(null)
        {
        }

        public BluetoothClassicDeviceHub(IDeviceFilter deviceFilter)
            : this(null, deviceFilter)
        {
        }

        /// <summary>
        /// The raw id string is wrapped as is, without any checks.
        /// </summary>
        protected override DeviceId ParseId(string value)
        {
            return new DeviceId(value);
        }
    }
}
