/*
 * Runs GnProtocolBase over a single GATT characteristic. Outgoing packets are written to it
 * without response. Incoming notifications pass through a GattNotificationPacketStream, using a
 * RawPacketDataReader, and are forwarded to the base's OnPacketReceived. The constructor attaches
 * the forwarding handler and starts the stream. Dispose reverses this and also disposes the
 * service it was given.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.Bluetooth.Le;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace CytaDor.DeviceApis.LanvaRen.Bluetooth.Le.Uwp
{
    public class GnProtocolOverBluetoothLe : GnProtocolBase
    {
        /// <summary>
        /// Owned by this object: disposed in Dispose, after the packet stream has been torn down.
        /// </summary>
        private readonly GattDeviceService service;
        private readonly GattCharacteristic gnpCharacteristic;

        private readonly GattNotificationPacketStream incomingPackets;

        public GnProtocolOverBluetoothLe(GattDeviceService service, GattCharacteristic gnpCharacteristic)
        {
            this.service = service;
            this.gnpCharacteristic = gnpCharacteristic;

            incomingPackets = new GattNotificationPacketStream(gnpCharacteristic, new RawPacketDataReader());
            incomingPackets.PacketReceived += IncomingPackets_PacketReceived;
            // Start is called only after the forwarding handler is attached.
            incomingPackets.Start();
        }

        private void IncomingPackets_PacketReceived(object sender, GnProtocolPacketInputEventArgs e)
        {
            OnPacketReceived(e.Packet);
        }

        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first, and only then are the stream handler and the GATT
            // resources released.
            base.Dispose(disposing);
            incomingPackets.PacketReceived -= IncomingPackets_PacketReceived;
            incomingPackets.Dispose();
            service.Dispose();
        }

        protected override async Task DoSendAsync(GnpPacket packet, CancellationToken cancellationToken)
        {
            // The cancellation token is passed through AsTask. With WriteWithoutResponse the
            // status covers only the local write, not any reply from the device, and any status
            // other than Success is turned into a GattCommunicationException.
            var result = await gnpCharacteristic!.WriteValueAsync(packet.GetBytes().AsBuffer(), GattWriteOption.WriteWithoutResponse).AsTask(cancellationToken);
            if (result != GattCommunicationStatus.Success)
                throw new GattCommunicationException($"The GNP packet could not be send to the device: {result}");
        }
    }
}
