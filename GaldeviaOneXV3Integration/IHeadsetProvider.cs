using System;
using System.Collections.Generic;

namespace GaldeviaOneXV3Integration
{
    /// <summary>
    /// Headset provider interface
    /// </summary>
    public interface IHeadsetProvider : IDisposable
    {
        #region Properties

        /// <summary>
        /// Call manager functionality
        /// </summary>
        ICallManager CallManager { get; }

        /// <summary>
        /// Is in focus
        /// </summary>
        bool IsInFocus { get; set; }

        #endregion Properties
        #region Methods

        /// <summary>
        /// Device added
        /// </summary>
        /// <param name="usbDevicePaths">Device paths to connected devices</param>
        void DeviceAdded(List<string> usbDevicePaths);

        /// <summary>
        /// Device removed
        /// </summary>
        /// <param name="usbDevicePaths">Device paths to connected devices</param>
        void DeviceRemoved(List<string> usbDevicePaths);

        /// <summary>
        /// Dispose extended for COM
        /// </summary>
        /// <param name="disposing">Is disposing</param>
        void Dispose(bool disposing);

        /// <summary>
        /// Start the headsetprovider
        /// </summary>
        void Start();

        /// <summary>
        /// Stop the headsetprovider
        /// </summary>
        void Stop();

        #endregion Methods
    }
}
