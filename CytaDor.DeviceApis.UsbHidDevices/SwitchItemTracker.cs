using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.UsbHidDevices.Descriptors;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// Allows simple checking and tracking of INPUT_BUTTONS from an <see cref="IInputReport"/>,
    /// allowing to report exactly which buttons are pressed or released.
    /// Forwards button on-events if they cannot be turned off.
    /// </summary>
    internal class SwitchItemTracker
    {
        /// <summary>
        /// The lock is static, so all tracker instances serialize against each other, not just
        /// calls on one device.
        /// </summary>
        private static readonly object TheLock = new object();

        private readonly IReadOnlyCollection<Capability> _inputSwitches;

        /// <summary>
        /// Key is reportId, value is a list of usages for this reportId, null for all buttons.
        /// </summary>
        private readonly Dictionary<ReportId, List<Usage>> currentOnAbsoluteItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="SwitchItemTracker"/> class.
        /// </summary>
        /// <param name="inputSwitches">
        ///     All input switch <see cref="Capability"/>s from the device.
        /// </param>
        public SwitchItemTracker(IReadOnlyCollection<Capability> inputSwitches)
        {
            _inputSwitches = inputSwitches;

            // Every report id with a switch starts as null, meaning all of its absolute switches
            // count as previously on. So the first report reports every absolute switch that is
            // off as turned off, and every switch that is on as turned on.
            currentOnAbsoluteItem = _inputSwitches
                .GroupBy(c => c.ReportId)
                .ToDictionary(g => g.Key, g => (List<Usage>)null);
        }

        /// <summary>
        /// Sets an absolute item to on. Used to set turned on switches that cannot be read because of absolution.
        /// </summary>
        internal void SetItemToOn(ReportId reportId, Usage usage)
        {
            lock (TheLock)
            {
                var item = FindCapability(reportId, usage);
                // Non-absolute switches are not tracked: they yield an on-event for every report
                // that has them on and never an off-event.
                if (item == null || !item.IsAbsolute)
                {
                    return;
                }

                if (currentOnAbsoluteItem.TryGetValue(reportId, out List<Usage> trackedUsages))
                {
                    if (trackedUsages == null)
                    {
                        // Replacing null with a one-item list drops the "all on" meaning;
                        // afterwards only this usage counts as previously on.
                        currentOnAbsoluteItem[reportId] = new List<Usage> { usage };
                    }
                    else if (!trackedUsages.Contains(usage))
                    {
                        trackedUsages.Add(usage);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a collection structure telling which buttons changed state when calling this function.
        /// </summary>
        internal SwitchItemTransitions TrackSwitchTransitions(IInputReport report)
        {
            lock (TheLock)
            {
                IReadOnlyList<Usage> currentOnList = report.GetSwitchesThatAreOn();
                // ToArray forces the lazy iterators to compare against the previous state before
                // UpdateCurrentSwitches replaces it. Deferred enumeration after the update would
                // report no transitions.
                Usage[] itemsTurnedOn = GetItemsThatTurnedOn(report.ReportId, currentOnList).ToArray();
                Usage[] itemsTurnedOff = GetItemsThatTurnedOff(report.ReportId, currentOnList).ToArray();

                UpdateCurrentSwitches(report.ReportId, currentOnList);

                return new SwitchItemTransitions(itemsTurnedOn, itemsTurnedOff);
            }
        }

        private IEnumerable<Usage> GetItemsThatTurnedOn(ReportId reportId,
            IReadOnlyList<Usage> currentButtonsOnList)
        {
            foreach (var usage in currentButtonsOnList)
            {
                if (usage.IsDefined())
                {
                    var item = FindCapability(reportId, usage);
                    if (item != null && (!item.IsAbsolute || !WasOnBefore(item)))
                    {
                        yield return usage;
                    }
                }
            }
        }

        private IEnumerable<Usage> GetItemsThatTurnedOff(ReportId reportId,
            IReadOnlyList<Usage> currentButtonsOnList)
        {
            if (!currentOnAbsoluteItem.TryGetValue(reportId, out List<Usage> trackedUsages))
            {
                yield break;
            }

            if (trackedUsages == null)
            {
                trackedUsages =
                    _inputSwitches
                        .Where(bu => bu.ReportId == reportId && bu.IsAbsolute)
                        .Select(bu => bu.Usage)
                        .ToList();
            }

            foreach (var usage in trackedUsages)
            {
                var item = FindCapability(reportId, usage);

                if (item != null && item.IsAbsolute && !currentButtonsOnList.Contains(usage))
                {
                    yield return usage;
                }
            }
        }

        private bool WasOnBefore(Capability itemInfo)
        {
            // The indexer cannot miss: itemInfo comes from _inputSwitches, and the dictionary keys
            // were built from the same collection.
            var trackedButtons = currentOnAbsoluteItem[itemInfo.ReportId];
            return trackedButtons != null && trackedButtons.Contains(itemInfo.Usage);
        }

        private void UpdateCurrentSwitches(ReportId reportId, IReadOnlyList<Usage> currentSwitchOnList)
        {
            if (!currentOnAbsoluteItem.ContainsKey(reportId))
            {
                return;
            }

            // The whole on list is stored, non-absolute usages included; GetItemsThatTurnedOff
            // filters them out again.
            currentOnAbsoluteItem[reportId] = currentSwitchOnList
                .Where(usage => usage.IsDefined())
                .ToList();
        }

        private Capability FindCapability(ReportId reportId, Usage usage)
        {
            // Returns null when the report has no switch capability for this usage. Callers then
            // skip the usage.
            return _inputSwitches.FirstOrDefault(bu => bu.ReportId == reportId && bu.Usage == usage);
        }
    }
}
