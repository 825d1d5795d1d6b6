/*
 * Adapts a HID top level collection for GN Protocol use by forwarding its input reports, opening
 * it, and sending output as GnData reports. Open attaches the forwarding handler and Dispose
 * detaches it. OwnedTlc also disposes the USB HID device it was given, while NotOwnedTlc releases
 * nothing beyond that handler.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices;

using System;

namespace CytaDor.DeviceApis.LanvaRen.UsbHid
{
    internal abstract class GnpTopLevelCollection : IDisposable
    {
        protected GnpTopLevelCollection(ITopLevelCollection tlc)
        {
            this.tlc = tlc ?? throw new ArgumentNullException(nameof(tlc));
        }

        public event EventHandler<InputDataEventArgs> DataInputReceived;

        public void Open()
        {
            // Each call adds the handler again, so calling Open twice forwards every report twice.
            this.tlc.DataInputReceived += Tlc_DataInputReceived;

            // A collection that is already open is not reopened.
            if (!this.tlc.IsOpen)
            {
                this.tlc.Open();
            }
        }

        private void Tlc_DataInputReceived(object sender, InputDataEventArgs e)
        {
            // Re-raises the report with this wrapper as sender; does nothing when there are no
            // subscribers.
            this.DataInputReceived?.Invoke(this, e);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the forwarding handler is removed; the collection itself is neither closed
                // nor disposed here.
                this.tlc.DataInputReceived -= Tlc_DataInputReceived;
            }
        }

        internal void SetOutputDataAsync(byte[] packetData)
        {
            // Every packet is written under the GnData usage.
            this.tlc.SetOutputDataAsync(Usage.GnProtocol.GnData, packetData);
        }

        private readonly ITopLevelCollection tlc;
    }

    internal class NotOwnedTlc : GnpTopLevelCollection
    {
        public NotOwnedTlc(ITopLevelCollection tlc)
            : base(tlc)
        {
        }
    }

    internal class OwnedTlc : GnpTopLevelCollection
    {
        public OwnedTlc(UsbHidDevice hidDevice, ITopLevelCollection tlc)
            : base(tlc)
        {
            this.hidDevice = hidDevice;
        }

        protected override void Dispose(bool disposing)
        {
            // The device is disposed even when disposing is false, before the base removes the
            // handler.
            this.hidDevice.Dispose();
            base.Dispose(disposing);
        }

        private readonly UsbHidDevice hidDevice;
    }

}
