/*
 * Switches a GNP dongle into and out of FUOTA mode. Entry asks for permission and throws unless
 * granted, and exit writes an end command. Both methods cast the device to IGnpDevice and address
 * its primary GNP address.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.UsbHid;

namespace CytaDor.DeviceApis.FirmwareUpdate.Sitel
{
    public static class FuotaHelper
    {
        private const int FUOTA_MODE_ENABLED = 1;
        public static async Task EnterFuotaModeAsync(IDevice fuotaDongle)
        {
            var oneSec = TimeSpan.FromSeconds(1);
            var fifteenSec = TimeSpan.FromSeconds(15);
            // Blocks the calling thread for one second before the permission read.
            Task.Delay(oneSec).Wait();
            
            // The cast throws InvalidCastException if the device does not implement IGnpDevice.
            var gnpDongle = (IGnpDevice)fuotaDongle;
            var result = await gnpDongle.ReadAsync(
                gnpDongle.PrimaryGnpAddress, DEVICESubcommand.GET_FUOTA_MODE_PERMISSION, PacketData.Empty, fifteenSec);

            // Only the reply's first byte is checked, and any value other than 1 rejects entry.
            if (result[0] != FUOTA_MODE_ENABLED)
                throw new Exception("FUOTA mode permission request was rejected");
        }
        
        public static async Task ExitFuotaModeAsync(IDevice fuotaDongle)
        {
            var tenSec = TimeSpan.FromMilliseconds(10000);
            var gnpDongle = (IGnpDevice)fuotaDongle;
            await gnpDongle.WriteAsync(
                gnpDongle.PrimaryGnpAddress, DEVICESubcommand.END_FUOTA_MODE, PacketData.Empty, tenSec);
        }
    }
}
