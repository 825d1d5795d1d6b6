using Microsoft.Extensions.Logging;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices;
using System;
using System.Linq;

namespace CytaDor.DeviceApis.LanvaRen.UsbHid
{
    /// <summary>
    /// Provides a method to create <see cref="GnProtocolOverUsbHid"/>.
    /// </summary>
    public class GnProtocolOverUsbHidFactory : IGnProtocolOverUsbHidFactory
    {
        /// <summary>
        /// Initializes new instance of <see cref="GnProtocolOverUsbHidFactory"/>.
        /// </summary>
        /// <param name="logger">Logger to use.</param>
        /// <param name="dataReader">Packet data reader.</param>
        public GnProtocolOverUsbHidFactory(ILogger logger, IPacketDataReader dataReader)
        {
            this.logger = logger;
            this.dataReader = dataReader;
        }

        /// <summary>
        /// Determines whether specified device is supported by current USB HID factory.
        /// </summary>
        /// <param name="deviceInfo">Device information.</param>
        public bool IsSupported(UsbHidDeviceInfo deviceInfo) => deviceInfo.TopLevelCollections
            .Any(x => x.MainUsagePage == UsagePage.GnProtocol);

        /// <summary>
        /// Creates a new instance of <see cref="GnProtocolOverUsbHid"/>.
        /// </summary>
        /// <param name="device">USB HID device information.</param>
        /// <param name="options">Mutex options.</param>
        public GnProtocolOverUsbHid Create(
            UsbHidDeviceInfo device, GnpMutexOptions options = null)
        {
            // A null options argument falls back to default mutex options, the same as the public
            // constructors use.
            if (options == null) options = new GnpMutexOptions();

            // The factory opens this device itself, so the returned protocol object owns it, and
            // the device is disposed when the protocol object is disposed.
            UsbHidDevice usbhid = new UsbHidDevice(logger, device);
            ITopLevelCollection tlc = GetGnpTlc(usbhid);
            OwnedTlc ownedTlc = new OwnedTlc(usbhid, tlc);
            return new GnProtocolOverUsbHid(logger, ownedTlc, dataReader, options);
        }

        /// <summary>
        /// Creates a new instance of <see cref="GnProtocolOverUsbHid"/>.
        /// </summary>
        /// <param name="device">USB HID device.</param>
        /// <param name="options">Mutex options.</param>
        public GnProtocolOverUsbHid Create(
            UsbHidDevice device, GnpMutexOptions options = null)
        {
            ITopLevelCollection tlc = GetGnpTlc(device);
            // The caller supplied the device, so the collection is wrapped as not owned, and
            // disposing the protocol object leaves the device open.
            return Create(tlc, options);
        }

        /// <summary>
        /// Creates a new instance of <see cref="GnProtocolOverUsbHid"/>.
        /// </summary>
        /// <param name="tlc">USB HID device top level collection.</param>
        /// <param name="options">Mutex options.</param>
        public GnProtocolOverUsbHid Create(
            ITopLevelCollection tlc, GnpMutexOptions options = null)
        {
            // Checked here so that the error names this parameter instead of a later one inside
            // the constructor chain.
            if (tlc == null) throw new ArgumentNullException(nameof(tlc));
            if (options == null) options = new GnpMutexOptions();

            return new GnProtocolOverUsbHid(logger, tlc, dataReader, options);
        }

        /// <summary>
        /// Selects the first collection whose main usage page is GN Protocol; a device without one
        /// throws GnpNotSupportedException rather than returning null.
        /// </summary>
        private static ITopLevelCollection GetGnpTlc(UsbHidDevice device) => device.TopLevelCollections
            .FirstOrDefault(x => x.MainUsagePage == UsagePage.GnProtocol) ?? throw new GnpNotSupportedException();

        private ILogger logger;
        private IPacketDataReader dataReader;
    }
}
