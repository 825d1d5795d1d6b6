/*
 * Settings for bulk USB updates, holding the reboot awaiter that reboot stages use. A null awaiter
 * is rejected at construction.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb
{
    public class BulkUsbConfiguration
    {
        public DeviceRebootAwaiter RebootAwaiter { get; }
        public BulkUsbConfiguration(DeviceRebootAwaiter rebootAwaiter)
        {
            RebootAwaiter = rebootAwaiter ?? throw new ArgumentNullException(nameof(rebootAwaiter));
        }
    }
}
