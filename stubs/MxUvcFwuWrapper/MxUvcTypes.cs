// Stand-in for MxUvcFwuWrapper.dll (the MX UVC camera firmware update library's wrapper): the
// statuses it reports to the progress handler, the image kinds it writes, and the handler delegate.
namespace MxUvcFwuWrapper
{
    public enum Status
    {
        Idle,
        ConnectingDevice,
        Uploading,
        ResettingDevice,
        Complete,
        Failed,
        FatalError,
        Cancelled,
    }

    public enum FirmwareImageType
    {
        MainImage,
        BootloaderImage,
    }

    public delegate void ProgressHandler(Status status, int percent);
}
