using System;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceScanning;
using Microsoft.Extensions.DependencyInjection;

namespace ValmeRen
{
  public static class TelephonyDeviceFactory
  {
    /// <summary>
    /// Returns null when the device cannot be opened or has neither hook-state nor QD-connection
    /// support. Otherwise the caller owns the result and must dispose it.
    /// </summary>
    public static ITelephonyDevice CreateInstance(CytaDor.DeviceApis.UsbDeviceInformation.UsbHidDeviceInfo usbHidDeviceInfo)
    {
      var device = new TelephonyDevice(usbHidDeviceInfo);

      // An empty or null Name is the only signal that the internal device could not be created.
      if (string.IsNullOrEmpty(device.Name))
      {
        // Failed to create instance
        device.Dispose();
        return null;
      }

      // A device qualifies if it reports at least one of the two.
      if ((device.IsHookStateSupported == false) && (device.IsQDConnectionStateSupported == false))
      {
        // Device doesn't support off-hook state
        device.Dispose();
        device = null;
      }

      return device;
    }

    /// <summary>
    /// The attached headset that has a HID interface at this device path, as the USB scanner (026,
    /// registered as 015 registers it) reports it; null when none has.
    /// </summary>
    public static ITelephonyDevice CreateInstance(string usbDevicePath)
    {
      using (var services = new ServiceCollection().AddUsbDeviceScanner().BuildServiceProvider())
      {
        var deviceInfo = services.GetRequiredService<IUsbHidDeviceInfoService>().GetAttachedHidDevices()
          .FirstOrDefault(d => d.TopLevelCollections.Any(c => string.Equals(c.DevicePath.Value, usbDevicePath, StringComparison.OrdinalIgnoreCase)));
        return deviceInfo == null ? null : CreateInstance(deviceInfo);
      }
    }
  }
}
