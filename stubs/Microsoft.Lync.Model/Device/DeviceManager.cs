// Stand-in for the Lync 2013 SDK's DeviceManager and the audio device it reports (assembly
// Microsoft.Lync.Model, namespace Microsoft.Lync.Model.Device).
namespace Microsoft.Lync.Model.Device
{
    public class DeviceManager
    {
        internal DeviceManager()
        {
            ActiveAudioDevice = new AudioDevice(string.Empty);
        }

        /// <summary>
        /// The audio device the client uses for calls.
        /// </summary>
        public AudioDevice ActiveAudioDevice { get; internal set; }
    }

    public class AudioDevice
    {
        internal AudioDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
