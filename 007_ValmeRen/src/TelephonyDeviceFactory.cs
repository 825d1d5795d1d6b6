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

  }
}
