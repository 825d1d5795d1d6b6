// Stand-in for Windows.Devices.Enumeration.DeviceInformationUpdate (Windows Runtime).
namespace Windows.Devices.Enumeration
{
    /// <summary>
    /// Carries only Id; Windows' update also has Kind and Properties.
    /// </summary>
    public sealed class DeviceInformationUpdate
    {
        internal DeviceInformationUpdate(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}
