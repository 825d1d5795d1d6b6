/*
 * Chooses a telephony device implementation for a USB HID device by its product id. Listed ids get
 * dedicated classes or the base class with false, and any other id gets the base class with true.
 * Devices that support neither hook state nor QD connection state are disposed and rejected, so
 * callers get null for them and for any exception thrown here.
 */
using System;
using CytaDor.DeviceApis.UsbHidDevices;

namespace UsbHidTelephonyDevice
{
  public static class TelephonyDeviceFactory
  {
    public static ITelephonyDevice CreateInstance( IUsbHidDevice usbHidDevice )
    {
      TelephonyDevice telephonyDevice = null;

      try
      {
        switch( usbHidDevice.ProductId.Value )
        {
          case 0x2100:
            telephonyDevice = new ZALVALIX( usbHidDevice );
            break;

          case 0x8120:
            telephonyDevice = new GN8120( usbHidDevice );
            break;

          case 0x9330:
          case 0x9350:
            telephonyDevice = new GN93X0( usbHidDevice );
            break;

          // These GN models currently do not require a GN specific class.
          case 0x245D:
          case 0x245E:
          case 0x24AE:
          case 0x24C7:
          case 0x24C8:
          case 0x24C9:
          case 0x24CA:
          case 0xA345:
          case 0xA346:
            // These ids pass false as the second argument, while every unlisted id passes true in
            // the default case below.
            telephonyDevice = new TelephonyDevice( usbHidDevice, false );
            break;

          default:
            telephonyDevice = new TelephonyDevice( usbHidDevice, true );
            break;
        }

        // Rejects devices that support neither hook state nor QD connection state, so returned
        // devices support at least one of the two.
        if( telephonyDevice.IsHookStateSupported == false &&
            telephonyDevice.IsQDConnectionStateSupported == false )
        {
          // Disposed before the reference is dropped, because the caller never receives this
          // instance.
          telephonyDevice.Dispose();
          telephonyDevice = null;
        }
      }
      catch( Exception )
      {
      }

      // Null when a device was rejected or when anything in the try block threw, so callers must
      // check for it.
      return telephonyDevice;
    }
  }
}
