namespace SoftphoneIntegrationPartInterface
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Presence states that a softphone can be set to. The explicit values fix each member's
    /// number, so reordering or inserting members does not change the integer an existing state
    /// converts to.
    /// </summary>
    public enum PresenceMode
    {
        /// <summary>
        /// Zero is the default for the enum, so a PresenceMode field that was never assigned reads
        /// as Available.
        /// </summary>
        Available = 0,
        Busy = 1,
        Away = 2,
    }

    /// <summary>
    /// Generic callback for plugin notifications. The sender is the plugin that raised the event,
    /// so a host subscribed to several plugins can tell them apart. changedObject carries the new
    /// value, for example the Exception that ExceptionFromWorkerThread passes when the worker
    /// thread fails and the plugin goes offline. Handlers run on whichever thread raises the event,
    /// which need not be the host's UI thread.
    /// </summary>
    public delegate void ChangedHandler<T>(ISoftphoneIntegrationPart sender, T changedObject);

    /// <summary>
    /// The interface exposed by a Softphone Integration plugin.<para/>
    /// A Softphone Integration plugin is a plugin the replaces the ContactOpenness integration with a softphone.
    /// </summary>
    public interface ISoftphoneIntegrationPart
    {
        /// <summary>
        /// Occurs when an Exception on the worker thread has been thrown and the plugin goes offline 
        /// </summary>
        event ChangedHandler<Exception> ExceptionFromWorkerThread;

        /// <summary>
        /// Gets the plugin version
        /// </summary>
        Version Version { get; }

        /// <summary>
        /// Gets a value indicating whether this is a Skype for Business softphone integration plugin.
        /// </summary>
        /// <value><c>true</c> if this integration is Skype for Business; otherwise, <c>false</c>.</value>
        bool IsLyncSoftphone { get; }

        /// <summary>
        /// Gets a value indicating whether this is a SDK softphone integration plugin.
        /// </summary>
        /// <value><c>true</c> if this integration is SDK; otherwise, <c>false</c>.</value>
        bool IsSdkSoftphone { get; }

        /// <summary>
        /// Gets the GNP ID as preferred by this Softphone Integration plugin.<para/>
        /// Reference: SoftphoneIntegration/GnPManager/Managers/GnPSoftphoneManager GetGnpSoftphoneSettings
        /// </summary>
        int GnpPreferredSoftphoneId { get; }

        /// <summary>
        /// Gets the integration id. On the ContactOpenness, this id can be compared length as GUID
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the name of the integration module - readable for humans
        /// No special characters allowed in the name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the tooltip of the integration module - readable for humans
        /// </summary>
        string SoftphoneName { get; }

        /// <summary>
        /// Gets value indicating if the Softphone the integration is contolling
        /// is supporting setting presence 
        /// </summary>
        bool IsSetPresenceSupported { get; }

        /// <summary>
        /// Gets value indicating if the intergration module is started
        /// </summary>
        bool IsStarted { get; }

        /// <summary>
        /// Gets value indicating if the Softphone the integration is contolling
        /// is supporting setting call control device 
        /// </summary>
        bool IsCallControlDeviceSupported { get; }

        /// <summary>
        /// Gets value indicating the audio device to use for call controls
        /// </summary>
        string CallControlDevice { get; }

        /// <summary>
        /// Gets value indicating if the Softphone the integration is contolling
        /// is supporting audio input device selection
        /// </summary>
        bool IsAudioInputDeviceSupported { get; }

        /// <summary>
        /// Gets value indicating the audio device to use for input
        /// </summary>
        string AudioInputDevice { get; }

        /// <summary>
        /// Gets value indicating if the Softphone the integration is contolling
        /// is supporting audio outout device selection 
        /// </summary>
        bool IsAudioOutputDeviceSupported { get; }

        /// <summary>
        /// Gets value indicating the audio device to use for output
        /// </summary>
        string AudioOutputDevice { get; }

        /// <summary>
        /// Gets or sets the id of the integration that currently is in focus. The integration in focus should take over control.
        /// </summary>
        Guid SoftphoneInFocus { get; set; }

        /// <summary>
        /// Gets the current state of the integration module 
        /// </summary>
        IntegrationState CurrentIntegrationState { get; }

        /// <summary>
        /// Gets a value indicating whether a conforming softphone is installed
        /// </summary>
        bool IsSoftphoneInstalled { get; }

        /// <summary>
        /// Gets a value indicating whether presence is enabled in options
        /// </summary>
        bool SetPresenceEnabled { get; }

        /// <summary>
        /// Start the softphone integration
        /// </summary>
        void Start();

        /// <summary>
        /// Stop the softphone integration
        /// </summary>
        void Stop();

        /// <summary>
        /// Handles the registration of a usb device on the ContactOpenness.
        /// The usbDevicePaths is a list of USB devices that are beneath the registered device in the tree.
        /// </summary>
        /// <param name="usbDevicePaths">A list of DevicePaths that are located beneat the registered device in the tree</param>
        void DeviceAdded(List<string> usbDevicePaths);

        /// <summary>
        /// Handles the un-registration of a usb device on the ContactOpenness.
        /// The usbDevicePaths is a list of USB devices that are beneath the un-registered device in the tree.
        /// The DevicePath of the removed device is the last in the list usbDevicePaths.
        /// </summary>
        /// <param name="usbDevicePaths">A list of DevicePaths that are located beneath the registered device in the tree</param>
        void DeviceRemoved(List<string> usbDevicePaths);
    }
}
