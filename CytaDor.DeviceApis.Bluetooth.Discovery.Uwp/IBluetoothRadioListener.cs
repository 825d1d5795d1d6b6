/*
 * Declares a disposable listener for the Bluetooth radio state, with on and off events, a state
 * query and an asynchronous start.
 */
using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.Bluetooth.Discovery.Uwp
{
    public interface IBluetoothRadioListener : IDisposable
    {
        Task StartAsync();

        event EventHandler RadioOn;

        event EventHandler RadioOff;

        bool IsRadioOn();
    }
}
