// Part of the Windows Runtime stand-in: the Windows device objects (association endpoints, audio
// interfaces) and Bluetooth LE devices that the simulator's Bluetooth headsets make. Transport
// "ble" is a Bluetooth LE headset, "bt" a Bluetooth Classic one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using HeadsetSimulation;
using Windows.Devices.Enumeration;

namespace Windows.Simulation
{
    /// <summary>
    /// An object that device enumeration reports: its id, kind and every property it has.
    /// </summary>
    internal sealed class DeviceObject
    {
        public DeviceObject(string id, string name, DeviceInformationKind kind, IReadOnlyDictionary<string, object> properties)
        {
            Id = id;
            Name = name;
            Kind = kind;
            Properties = properties;
        }

        public string Id { get; }
        public string Name { get; }
        public DeviceInformationKind Kind { get; }
        public IReadOnlyDictionary<string, object> Properties { get; }
    }

    internal sealed class SimulatedBluetoothDevice
    {
        /// <summary>
        /// The address of the PC's own (simulated) radio, part of every endpoint id.
        /// </summary>
        public const string RadioAddress = "00:1a:7d:da:71:0a";

        public static readonly Guid BluetoothClassicProtocol = new Guid("e0cbf06c-cd8b-4647-bb8a-263b43f0f974");
        public static readonly Guid BluetoothLeProtocol = new Guid("bb7bb05e-5972-42b5-94fc-76eaa7084d49");
        public static readonly Guid AudioCaptureInterfaceClass = new Guid("2eef81be-33fa-4800-9670-1cd474972c3f");

        /// <summary>
        /// System.Devices.DevObjectType values.
        /// </summary>
        private const uint DeviceInterfaceObject = 1;
        private const uint AssociationEndpointObject = 5;

        public SimulatedBluetoothDevice(SimulatedDevice device)
        {
            Device = device;
            IsLowEnergy = device.Transport == "ble";
            // A locally administered address made from the same 24-bit hash of the serial number
            // that the native shim uses for its ids.
            Address = 0x020000000000UL | Hash(device.SerialNumber);
            ContainerId = NameGuid("container/" + device.SerialNumber);
            EndpointId = (IsLowEnergy ? "BluetoothLE#BluetoothLE" : "Bluetooth#Bluetooth") + RadioAddress + "-" + AddressText;
        }

        public SimulatedDevice Device { get; }

        public bool IsLowEnergy { get; }

        public ulong Address { get; }

        /// <summary>
        /// As System.Devices.Aep.DeviceAddress gives it: aa:bb:cc:dd:ee:ff.
        /// </summary>
        public string AddressText =>
            string.Join(":", Enumerable.Range(0, 6).Reverse().Select(i => ((byte)(Address >> (8 * i))).ToString("x2", CultureInfo.InvariantCulture)));

        public Guid ContainerId { get; }

        /// <summary>
        /// The id of the association endpoint, which BluetoothLEDevice.FromIdAsync takes.
        /// </summary>
        public string EndpointId { get; }

        /// <summary>
        /// The Bluetooth headsets the simulator has now.
        /// </summary>
        public static IReadOnlyList<SimulatedBluetoothDevice> All() =>
            HeadsetSimulatorClient.List()
                .Where(d => d.Transport == "ble" || d.Transport == "bt")
                .Select(d => new SimulatedBluetoothDevice(d))
                .ToList();

        /// <summary>
        /// The headset's association endpoint and the audio capture interface of its microphone,
        /// both in the headset's container.
        /// </summary>
        public IEnumerable<DeviceObject> DeviceObjects()
        {
            var endpoint = new Dictionary<string, object>
            {
                ["System.ItemNameDisplay"] = Device.Name,
                ["System.Devices.DevObjectType"] = AssociationEndpointObject,
                ["System.Devices.Aep.ProtocolId"] = IsLowEnergy ? BluetoothLeProtocol : BluetoothClassicProtocol,
                ["System.Devices.Aep.DeviceAddress"] = AddressText,
                ["System.Devices.Aep.IsConnected"] = true,
                ["System.Devices.Aep.IsPaired"] = true,
                ["System.Devices.Aep.ContainerId"] = ContainerId,
            };
            if (!IsLowEnergy)
            {
                // The device id record of a Classic device.
                endpoint["System.DeviceInterface.Bluetooth.VendorId"] = (ushort)Device.VendorId;
                endpoint["System.DeviceInterface.Bluetooth.ProductId"] = (ushort)Device.ProductId;
            }

            yield return new DeviceObject(EndpointId, Device.Name, DeviceInformationKind.AssociationEndpoint, endpoint);

            var captureEndpoint = NameGuid("capture/" + Device.SerialNumber);
            var microphoneName = $"Headset Microphone ({Device.Name})";
            yield return new DeviceObject(
                $@"\\?\SWD#MMDEVAPI#{{0.0.1.00000000}}.{captureEndpoint:B}#{AudioCaptureInterfaceClass:B}",
                microphoneName,
                DeviceInformationKind.DeviceInterface,
                new Dictionary<string, object>
                {
                    ["System.ItemNameDisplay"] = microphoneName,
                    ["System.Devices.DevObjectType"] = DeviceInterfaceObject,
                    ["System.Devices.InterfaceClassGuid"] = AudioCaptureInterfaceClass,
                    ["System.Devices.InterfaceEnabled"] = true,
                    ["System.Devices.ContainerId"] = ContainerId,
                });
        }

        /// <summary>
        /// FNV-1a folded to 24 bits, never 0: sim_hash of stubs/win32.
        /// </summary>
        private static uint Hash(string serial)
        {
            var hash = 2166136261u;
            foreach (var b in Encoding.UTF8.GetBytes(serial))
            {
                hash ^= b;
                hash *= 16777619u;
            }

            hash = (hash ^ (hash >> 24)) & 0xFFFFFF;
            return hash != 0 ? hash : 1;
        }

        private static Guid NameGuid(string name)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
            }
        }
    }
}
