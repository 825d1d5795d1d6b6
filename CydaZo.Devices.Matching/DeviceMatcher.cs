/*
 * Resolves a device query to connected devices by building one predicate per supplied identifier
 * and testing each available device from the repository against all of them. A device that
 * satisfies every predicate is accepted. One that satisfies only some is kept only if it is
 * recoverable, and such partial matches raise an error when no device was accepted.
 * GetMatchingDeviceAsync narrows the result to exactly one device, while
 * GetAllMatchingDevicesAsync returns the whole list.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using CytaDor.DeviceApis.FirmwareUpdate.Preconditions;

namespace CydaZo.Devices.Matching
{
    public class DeviceMatcher : IDeviceMatcher
    {
        private readonly ILogger logger;
        private readonly IMatchingDeviceRepository repository;

        public DeviceMatcher(ILogger logger, IMatchingDeviceRepository repository)
        {
            this.logger = logger;
            this.repository = repository;
        }

        /// <summary>
        /// Throws when the query matches no device or more than one; otherwise it logs the single
        /// match, with its PID as four hex digits such as 0x00AB.
        /// </summary>
        public async Task<MatchingDevice> GetMatchingDeviceAsync(DeviceQuery query)
        {
            var matches = await GetAllMatchingDevicesAsync(query);

            if (matches.Count == 0)
            {
                throw new NoMatchingDeviceException();
            }

            if (matches.Count > 1)
            {
                throw new AmbiguousDeviceIdentificationException();
            }
            
            var match = matches.Single();
            string message = $"Matched {match.GetType().Name} '{await match.GetNameAsync()}' " +
                                 $"with VID={match.VendorId} and PID=0x{match.ProductId.Value:X4}";

            logger.LogDebug(message);

            return match;
        }

        public async Task<IReadOnlyList<MatchingDevice>> GetAllMatchingDevicesAsync(DeviceQuery query)
        {
            List<MatchingDevice> matchingDevices = new List<MatchingDevice>();
            var availableDevices = await repository.GetAvailableDevicesAsync();
            var matchers = GetMatchers(query);

            bool partialMatch = false;

            foreach (MatchingDevice device in availableDevices)
            {
                // Results are held in a list, so the All and Any checks below reuse them instead
                // of running the predicates again.
                IEnumerable<bool> matches = FindMatches(matchers, device);

                // With no identifiers given there are no predicates, and All over an empty
                // sequence is true, so every available device is accepted.
                if (matches.All(isMatch => isMatch))
                {
                    matchingDevices.Add(device);
                }
                else if (matches.Any(isMatch => isMatch))
                {
                    // This is a partial match, for example when the PID matches but the serial
                    // number does not. Only recoverable devices are still kept, but the flag is
                    // set in either case.
                    if (device is RecoverableMatchingDevice)
                    {
                        matchingDevices.Add(device);
                    }

                    partialMatch = true;
                }
            }

            bool allMatches = matchingDevices.Any();

            // A conflict is reported only when partial matches occurred and no device was
            // accepted. Once at least one device is accepted, partial matches on other devices are
            // ignored.
            if (!allMatches && partialMatch)
            {
                string message = "The provided device identification parameters are in conflict with each other.";
                throw new DeviceMatchingException(message);
            }

            return matchingDevices;
        }

        private static IReadOnlyList<bool> FindMatches(List<Func<MatchingDevice, bool>> matchers, MatchingDevice device)
        {
            var matches = new List<bool>();
            foreach (var matcher in matchers)
            {
                matches.Add(matcher(device));
            }
            return matches;
        }

        /// <summary>
        /// Adds predicates only for identifiers present in the query; absent or empty identifiers
        /// add none.
        /// </summary>
        private static List<Func<MatchingDevice, bool>> GetMatchers(DeviceQuery query)
        {
            var settings = query.GetIdentifier();
            var matchers = new List<Func<MatchingDevice, bool>>();

            settings.SerialNumber.WhenSome(serialNumber =>
            {
                // The invalid serial number value adds no predicate, so it places no restriction
                // on matching.
                if (serialNumber != SerialNumber.Invalid)
                {
                    // The queried serial number must begin with the device's serial number, so a
                    // device reporting ABC matches a query of ABC123.
                    Func<MatchingDevice, bool> matchesSerialNumber = device => serialNumber.StartsWith(device.SerialNumber);
                    matchers.Add(matchesSerialNumber);
                }
            });

            if (settings.ProductIds.Any())
            {
                // A device passes if it matches any one of the listed PIDs; the same any-of rule
                // applies to the firmware update mode PIDs below.
                bool matchesPid(MatchingDevice device)
                {
                    return settings.ProductIds.Any(pid => device.Matches(pid));
                }

                matchers.Add(matchesPid);
            }

            settings.DeviceInstanceId.WhenSome(instanceId => matchers.Add(device => device.Matches(instanceId)));

            if (settings.DfuProductIds.Any())
            {
                bool matchesDfuPid(MatchingDevice device)
                {
                    return settings.DfuProductIds.Any(dfuPid => device.MatchesDfuPid(dfuPid));
                }

                matchers.Add(matchesDfuPid);
            }

            return matchers;
        }
    }
}
