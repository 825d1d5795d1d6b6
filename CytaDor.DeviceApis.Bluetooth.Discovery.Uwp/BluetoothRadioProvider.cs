/*
 * Picks the first radio of kind Bluetooth from the system's radio list and returns None when there
 * is none.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using CytaDor.DeviceApis.ModelBase;
using Windows.Devices.Radios;

namespace CytaDor.DeviceApis.Bluetooth.Discovery.Uwp
{
    class BluetoothRadioProvider : IBluetoothRadioProvider
    {
        private ILogger logger;

        public BluetoothRadioProvider(ILogger logger)
        {
            this.logger = logger;
        }

        public async Task<Option<Radio>> GetDefaultBluetoothRadioAsync()
        {
            try
            {
                var radios = (await Radio.GetRadiosAsync())
                    .Where(r => r.Kind == RadioKind.Bluetooth)
                    .ToArray();

                if (radios.Length == 0)
                {
                    return Option<Radio>.None();
                }

                // With several Bluetooth radios, the first in the returned order is used after
                // logging a warning.
                if (radios.Length > 1)
                {
                    this.logger.LogWarning("More than one Bluetooth radio found.");
                }

                return Option.From(radios[0]);
            }
            catch (Exception ex)
            {
                // Failures such as GetRadiosAsync throwing are logged and turned into None, so
                // callers treat them as having no radio.
                this.logger.LogWarning(ex, "Could not get Bluetooth radio.");
                return Option<Radio>.None();
            }
        }
    }
}
