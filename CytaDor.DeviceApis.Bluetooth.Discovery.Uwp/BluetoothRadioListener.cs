/*
 * Finds the system's Bluetooth radio once and turns its StateChanged events into RadioOn and
 * RadioOff events. StartAsync must run before IsRadioOn can return true or any event can fire. If
 * no radio is found, nothing is subscribed and no event is ever raised. Dispose detaches the state
 * handler.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;

namespace CytaDor.DeviceApis.Bluetooth.Discovery.Uwp
{
    public sealed class BluetoothRadioListener : IBluetoothRadioListener
    {
        private readonly ILogger logger;
        private readonly IBluetoothRadioProvider radioProvider;
        private Radio radio;

        public BluetoothRadioListener(ILogger logger, IBluetoothRadioProvider radioProvider = null)
        {
            this.logger = logger ?? NullLogger.Instance;
            this.radioProvider = radioProvider ?? new BluetoothRadioProvider(this.logger);
        }


        /// <summary>
        /// Only logs when no radio exists; the listener then stays inert.
        /// </summary>
        public async Task StartAsync()
        {
            (await this.radioProvider.GetDefaultBluetoothRadioAsync())
                .When(OnRadioFound,
                    () => this.logger.LogInformation("No Bluetooth radio detected."));
        }

        public event EventHandler RadioOn;
        public event EventHandler RadioOff;

        private void Radio_StateChanged(Radio sender, object args)
        {
            try
            {
                // Any state other than On, for example Off or Disabled, is reported as RadioOff.
                if (sender.State == RadioState.On)
                {
                    this.logger.LogDebug("Bluetooth radio is on.");
                    RadioOn?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    this.logger.LogDebug("Bluetooth radio is off.");
                    RadioOff?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                // Exceptions from subscribers are logged instead of propagating into the radio's
                // callback.
                this.logger.LogError(e, "Error handling Bluetooth radio state change.");
            }
        }

        /// <summary>
        /// A null radio compares unequal to On, so this returns false before a radio is found.
        /// </summary>
        public bool IsRadioOn() =>
            this.radio?.State == RadioState.On;

        private void OnRadioFound(Radio r)
        {
            this.radio = r;
            this.radio.StateChanged += Radio_StateChanged;
        }

        /// <summary>
        /// Stops listening; no event is raised afterwards.
        /// </summary>
        public void Dispose()
        {
            if (this.radio != null)
            {
                this.radio.StateChanged -= Radio_StateChanged;
            }
        }
    }
}
