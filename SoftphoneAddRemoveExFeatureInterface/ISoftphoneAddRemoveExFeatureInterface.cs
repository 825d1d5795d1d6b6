namespace SoftphoneAddRemoveExFeatureInterface
{
    using CytaDor.DeviceApis.UsbDeviceInformation;

    /// <summary>
    /// Implemented by parts that take attached and removed headsets as the USB scanner reports
    /// them, beside the device path lists of ISoftphoneIntegrationPart.
    /// </summary>
    public interface ISoftphoneAddRemoveExFeatureInterface
    {
        void DeviceAdded(UsbHidDeviceInfo deviceinfo);

        void DeviceRemoved(UsbHidDeviceInfo deviceinfo);
    }
}
