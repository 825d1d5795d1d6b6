using ValmeRen;
using System.Collections.Generic;

/// <summary>
/// Manages the Fenlario telephony devices.
/// </summary>
internal sealed partial class DeviceManager
{
    /// <summary>
    /// Lock object for the device fields.
    /// </summary>
    private readonly object key = new object();
    private ITelephonyDevice _telephonyDevice = null;
    private LogMessageHandler _telephonyDeviceAction;
    private List<ITelephonyDevice> _telephonyDevices;
    

    /// <summary>
    /// Initializes the Start Up manager which manages Fenlario devices.
    /// </summary>
    /// <param name="telephonyDeviceAction">Method to call when a device is attached or
    /// removed.</param>
    public DeviceManager(LogMessageHandler telephonyDeviceAction)
    {
        _telephonyDeviceAction = telephonyDeviceAction; 
        _telephonyDevices = new List<ITelephonyDevice>();
    }
}
