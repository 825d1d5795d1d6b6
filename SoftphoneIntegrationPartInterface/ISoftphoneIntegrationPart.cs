namespace SoftphoneIntegrationPartInterface
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// The generic signature for an event handling function that is fired when a value of type <typeparamref name="T"/> has changed.
    /// </summary>
    /// <typeparam name="T">The type of the value that has changed.</typeparam>
    /// <param name="sender">Contains the <see cref="ISoftphoneIntegrationPart"/> that changed as sender.</param>
    /// <param name="t">Contains the value that changed.</param>
    public delegate void ChangedHandler<T>(ISoftphoneIntegrationPart sender, T t);

    /// <summary>
    /// Changes to these properties are reported through PropertyChanged.
    /// </summary>
    public interface ISoftphoneIntegrationPart : INotifyPropertyChanged
    {
        /// <summary>
        /// Identifies this part.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Returns the version.
        /// </summary>
        Version Version { get; }

        /// <summary>
        /// The name of this <see cref="ISoftphoneIntegrationPart"/>.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The name of the softphone integrated with by this <see cref="ISoftphoneIntegrationPart"/>.
        /// </summary>
        string SoftphoneName { get; }

        /// <summary>
        /// Returns True if <see cref="SoftphoneName"/> is installed.
        /// </summary>
        bool IsSoftphoneInstalled { get; }

        /// <summary>
        /// Returns True if this <see cref="ISoftphoneIntegrationPart"/> is integrating the Lync client.
        /// </summary>
        bool IsLyncSoftphone { get; }

        /// <summary>
        /// Returns True if this <see cref="ISoftphoneIntegrationPart"/> is interating with an SDK.
        /// </summary>
        bool IsSdkSoftphone { get; }

        /// <summary>
        /// Returns the preferred softphone ID that corresponds to this <see cref="ISoftphoneIntegrationPart"/>.
        /// </summary>
        int GnpPreferredSoftphoneId { get; }

        /// <summary>
        /// Replaced as a whole immutable IntegrationState, so readers on other threads always see
        /// Connected and Information from the same update.
        /// </summary>
        IntegrationState CurrentIntegrationState { get; }

        /// <summary>
        /// Only meaningful where IsSetPresenceSupported is true.
        /// </summary>
        bool SetPresenceEnabled { get; set; }

        bool IsSetPresenceSupported { get; }

        bool IsStarted { get; }

        bool IsCallControlDeviceSupported { get; }

        /// <summary>
        /// Only meaningful where IsCallControlDeviceSupported is true; the audio device names pair
        /// with their own Is...Supported flags in the same way.
        /// </summary>
        string CallControlDevice { get; }

        Guid SoftphoneInFocus { get; set; }

        bool IsAudioInputDeviceSupported { get; }

        string AudioInputDevice { get; }

        bool IsAudioOutputDeviceSupported { get; }

        string AudioOutputDevice { get; }

        /// <summary>
        /// Run the necessary connection and startup procedures.
        /// </summary>
        void Start();

        /// <summary>
        /// Shut down the necessary connection.
        /// </summary>
        void Stop();

        /// <summary>
        /// Receives the paths of USB devices that were just attached; the same list shape is given
        /// to DeviceRemoved on detach.
        /// </summary>
        void DeviceAdded(List<string> usbDevicePaths);

        void DeviceRemoved(List<string> usbDevicePaths);

        /// <summary>
        /// Raised for exceptions caught on a background thread, which the host would not otherwise
        /// see; the sender is the part that failed.
        /// </summary>
        event ChangedHandler<Exception> ExceptionFromWorkerThread;
    }
}
