/*
 * Converts between a Bluetooth address, service UUID and port and the 30-byte SocketAddress layout
 * a socket uses when connecting. Serialize writes the family header, then the address bytes
 * reversed at offsets 2 to 7, the service Guid at 10 to 25 and the port at 26 to 29. Create reads
 * the same offsets back, so Create(Serialize()) gives back the same address, service and port.
 */
using System;
using System.Net;
using System.Net.Sockets;

#pragma warning disable CA1054 // Uri parameters should not be strings

namespace CytaDor.DeviceApis.Bluetooth.Classic
{
    // ReSharper disable once InconsistentNaming
    public sealed class BluetoothEndPoint : EndPoint
    {
        private const AddressFamily addressFamily = (AddressFamily)32;

        internal BluetoothEndPoint(BluetoothAddress address, Guid serviceId, int port = 0)
        {
            Address = address;
            ServiceId = serviceId;
            Port = port;
        }

        public override AddressFamily AddressFamily => addressFamily;

        public BluetoothAddress Address { get; }

        public Guid ServiceId { get; }

        public int Port { get; }

        public override EndPoint Create(SocketAddress socketAddress)
        {
            if (socketAddress == null)
            {
                throw new ArgumentNullException(nameof(socketAddress));
            }

            if (socketAddress.Family == AddressFamily)
            {
                var sockAddrBuffer = socketAddress.ToByteArray();

                var serviceId = GetServiceId(socketAddress);
                // The port is read in the machine's byte order, matching BitConverter.GetBytes in
                // Serialize.
                var port = BitConverter.ToInt32(sockAddrBuffer, 26);
                var macAddr = new byte[6];
                // The address bytes are copied in buffer order and then reversed, undoing the
                // reversal Serialize applies, so a round trip reproduces the same byte order.
                Array.Copy(sockAddrBuffer, 2, macAddr, 0, macAddr.Length);
                Array.Reverse(macAddr);

                return new BluetoothEndPoint(new BluetoothAddress(macAddr), serviceId, port);
            }

            return base.Create(socketAddress);
        }

        private static Guid GetServiceId(SocketAddress socketAddress)
        {
            var id = new byte[16];
            for (var i = 0; i < 16; i++)
            {
                id[i] = socketAddress[i + 10];
            }

            return new Guid(id);
        }

        public override SocketAddress Serialize()
        {
            // Size 30 covers the 2-byte family, 6 address bytes, 2 unused bytes, 16 service bytes
            // and a 4-byte port.
            var address = new SocketAddress(AddressFamily, 30);

            for (var i = 0; i < 6; i++)
            {
                // This copy is reversed: with Address.Bytes [b0..b5], offset 2 receives b5 and
                // offset 7 receives b0.
                address[i + 2] = Address.Bytes[5 - i];
            }

            // When no service is set, the service bytes are left as the SocketAddress constructor
            // created them.
            if (ServiceId != Guid.Empty)
            {
                var serviceId = ServiceId.ToByteArray();
                for (var i = 0; i < 16; i++)
                {
                    address[i + 10] = serviceId[i];
                }
            }

            var portBytes = BitConverter.GetBytes(Port);
            for (var i = 0; i < portBytes.Length; i++)
            {
                address[26 + i] = portBytes[i];
            }

            return address;
        }

        public override string ToString() => $"{Address}:{ServiceId:D} ({Port})";
    }
}
