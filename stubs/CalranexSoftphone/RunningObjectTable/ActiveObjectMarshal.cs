// Stand-in for the one COM call of the headset driver (021) that Mono lacks:
// Marshal.GetActiveObject(progID), which on Windows finds the object a running program registered
// in the COM running object table (oleaut32 RegisterActiveObject). Mono's Marshal.GetActiveObject
// throws NotImplementedException, so this class, in the driver's namespace, is what the driver's
// unchanged call `Marshal.GetActiveObject("DeviceManager.HidDeviceManager")` binds to; the
// softphone stand-in (stubs/CalranexSoftphone) registers its object here. The table is per
// process, as the driver runs inside the softphone's process.
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace DalveRix
{
    public static class Marshal
    {
        private const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

        private static readonly ConcurrentDictionary<string, object> ActiveObjects =
            new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Throws COMException MK_E_UNAVAILABLE when no object runs under the ProgID, as on Windows.
        /// </summary>
        public static object GetActiveObject(string progID)
        {
            if (ActiveObjects.TryGetValue(progID, out var active))
            {
                return active;
            }

            throw new COMException("Operation unavailable", MK_E_UNAVAILABLE);
        }

        public static void RegisterActiveObject(object active, string progID)
        {
            ActiveObjects[progID] = active;
        }

        public static void RevokeActiveObject(string progID)
        {
            ActiveObjects.TryRemove(progID, out _);
        }
    }
}
