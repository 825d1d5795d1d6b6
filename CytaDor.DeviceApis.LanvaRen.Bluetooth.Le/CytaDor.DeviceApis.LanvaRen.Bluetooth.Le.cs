/*
 * Connects a device's Veldazo GATT service to the LanvaRen packet layer. The factory finds the
 * service, opens it, finds the Veldazo characteristic and subscribes to it, then builds a
 * LanvaRenOverBluetoothLe. Incoming notification values pass through GattNotificationPacketStream,
 * whose data reader turns them into packets that are raised again through OnPacketReceived.
 * Outgoing packets are written as bytes to that same characteristic, so one characteristic carries
 * traffic both ways. Disposing the transport detaches its handler and disposes the stream and the
 * service.
 */
namespace CytaDor.DeviceApis.LanvaRen.Bluetooth.Le
{
    /// <summary>
    /// Adapts a characteristic's ValueChanged events to the base PacketStream: each notified value
    /// is handed to OnDataReceived, where the supplied data reader builds packets. The subscription
    /// is made in the constructor and lasts until Dispose removes it.
    /// </summary>
    internal sealed class GattNotificationPacketStream : PacketStream, System.IDisposable
    {
        private readonly CytaDor.DeviceApis.Bluetooth.Le.IGattCharacteristic veldazoCharacteristic;

        public GattNotificationPacketStream(CytaDor.DeviceApis.Bluetooth.Le.IGattCharacteristic veldazoCharacteristic, CytaDor.DeviceApis.LanvaRen.IPacketDataReader dataReader) : base(dataReader)
        {
            this.veldazoCharacteristic = veldazoCharacteristic;
            veldazoCharacteristic.ValueChanged += VeldazoCharacteristic_ValueChanged;
        }

        public void Dispose()
        {
            // Removing the handler stops values from reaching this stream; without it, the
            // characteristic's event would keep a reference to this object and keep feeding it
            // after disposal.
            veldazoCharacteristic.ValueChanged -= VeldazoCharacteristic_ValueChanged;
        }

        private void VeldazoCharacteristic_ValueChanged(object sender, CytaDor.DeviceApis.Bluetooth.Le.GattCharacteristicValueChangedEventArgs args)
        {
            OnDataReceived(args.Value);
        }
    }
    public class LanvaRenOverBluetoothLe : CytaDor.DeviceApis.LanvaRen.MutexBasedLanvaRenBase
    {
        private readonly CytaDor.DeviceApis.Bluetooth.Le.IGattService service;
        private readonly CytaDor.DeviceApis.Bluetooth.Le.IGattCharacteristic veldazoCharacteristic;
        private readonly GattNotificationPacketStream incomingPackets;

        public LanvaRenOverBluetoothLe(CytaDor.DeviceApis.Bluetooth.Le.IGattService service, CytaDor.DeviceApis.Bluetooth.Le.IGattCharacteristic veldazoCharacteristic, CytaDor.DeviceApis.LanvaRen.VeldazoMutexOptions mutexOptions) : base(mutexOptions)
        {
            this.service = service;
            this.veldazoCharacteristic = veldazoCharacteristic;
            // The stream hooks ValueChanged in its own constructor. Start is called only after
            // PacketReceived is attached, so any packet raised once the stream starts reaches
            // IncomingPackets_PacketReceived.
            incomingPackets = new GattNotificationPacketStream(veldazoCharacteristic, new CytaDor.DeviceApis.LanvaRen.RawPacketDataReader());
            incomingPackets.PacketReceived += IncomingPackets_PacketReceived;
            incomingPackets.Start();
        }

        private void IncomingPackets_PacketReceived(object sender, CytaDor.DeviceApis.LanvaRen.LanvaRenPacketInputEventArgs e)
        {
            OnPacketReceived(e.Packet);
        }

        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first. The handler is detached and the stream and service
            // are released only when disposing is true; the characteristic itself is not disposed
            // here.
            base.Dispose(disposing);
            if (disposing)
            {
                incomingPackets.PacketReceived -= IncomingPackets_PacketReceived;
                incomingPackets.Dispose();
                service.Dispose();
            }
        }

        protected override async System.Threading.Tasks.Task DoSendAsync(CytaDor.DeviceApis.LanvaRen.VeldazoPacket packet, System.Threading.CancellationToken cancellationToken)
        {
            // Writes the packet's full byte form to the same characteristic that delivers
            // notifications, and passes cancellation straight to WriteAsync.
            await veldazoCharacteristic.WriteAsync(packet.GetBytes(), cancellationToken);
        }
    }
    public class LanvaRenOverBluetoothLeFactory : ILanvaRenOverBluetoothLeFactory
    {
        public LanvaRenOverBluetoothLeFactory() { }

        public async System.Threading.Tasks.Task<CytaDor.DeviceApis.LanvaRen.Bluetooth.Le.LanvaRenOverBluetoothLe> Create(CytaDor.DeviceApis.Bluetooth.Le.BluetoothLeDevice device, CytaDor.DeviceApis.LanvaRen.VeldazoMutexOptions options)
        {
            CytaDor.DeviceApis.Bluetooth.Le.IGattService veldazoService = await GetVeldazoService(device);
            // Order matters: the service is opened before its characteristic is looked up, and
            // SubscribeAsync runs before the transport is built, so the subscription is in place
            // when the stream attaches its handler.
            await CytaDor.DeviceApis.Bluetooth.Le.GattServiceExtensions.OpenSharedAsync(veldazoService);
            CytaDor.DeviceApis.Bluetooth.Le.IGattCharacteristic veldazoCharacteristic = await GetVeldazoCharacteristic(veldazoService);
            await CytaDor.DeviceApis.Bluetooth.Le.GattCharacteristicExtensions.SubscribeAsync(veldazoCharacteristic);
            return new LanvaRenOverBluetoothLe(veldazoService, veldazoCharacteristic, options);
        }

        private static async System.Threading.Tasks.Task<CytaDor.DeviceApis.Bluetooth.Le.IGattService> GetVeldazoService(CytaDor.DeviceApis.Bluetooth.Le.BluetoothLeDevice device)
        {
            // A missing service surfaces from the lookup as KeyNotFoundException and is rethrown
            // as VeldazoNotSupportedException, so callers catch one exception type for an
            // unsupported device.
            try
            {
                return await device.GetGattServiceAsync(CytaDor.DeviceApis.Bluetooth.Le.GattServiceId.Veldazo);
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                throw new CytaDor.DeviceApis.LanvaRen.VeldazoNotSupportedException("The VELDAZO GATT service was not found on the device");
            }
        }

        private static async System.Threading.Tasks.Task<CytaDor.DeviceApis.Bluetooth.Le.IGattCharacteristic> GetVeldazoCharacteristic(CytaDor.DeviceApis.Bluetooth.Le.IGattService veldazoService)
        {
            // The characteristic lookup is handled the same way: a KeyNotFoundException becomes
            // VeldazoNotSupportedException with its own message.
            try
            {
                return await CytaDor.DeviceApis.Bluetooth.Le.GattServiceExtensions.GetCharacteristicAsync(veldazoService, CytaDor.DeviceApis.Bluetooth.Le.GattCharacteristicId.Veldazo);
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                throw new CytaDor.DeviceApis.LanvaRen.VeldazoNotSupportedException("The VELDAZO GATT characteristic was not found on the device");
            }
        }
    }
    public static class ILanvaRenOverBluetoothLeFactoryExtensions
    {
        public static System.Threading.Tasks.Task<CytaDor.DeviceApis.LanvaRen.Bluetooth.Le.LanvaRenOverBluetoothLe> Create(this ILanvaRenOverBluetoothLeFactory factory, CytaDor.DeviceApis.Bluetooth.Le.BluetoothLeDevice device)
        {
            // Supplies a default-constructed VeldazoMutexOptions when the caller passes no
            // options.
            return factory.Create(device, new CytaDor.DeviceApis.LanvaRen.VeldazoMutexOptions());
        }
    }
    public interface ILanvaRenOverBluetoothLeFactory
    {
        System.Threading.Tasks.Task<CytaDor.DeviceApis.LanvaRen.Bluetooth.Le.LanvaRenOverBluetoothLe> Create(CytaDor.DeviceApis.Bluetooth.Le.BluetoothLeDevice device, CytaDor.DeviceApis.LanvaRen.VeldazoMutexOptions options);
    }
}
