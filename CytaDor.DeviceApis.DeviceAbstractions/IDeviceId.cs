namespace CytaDor.DeviceApis.DeviceAbstractions
{
    /// <summary>
    /// Marks a type that identifies a device within one kind of device hub; each kind brings its
    /// own equality.
    /// </summary>
    public interface IDeviceId
    {
    }
}
