namespace CytaDor.DeviceApis.FirmwareUpdate.Facade
{
    public enum ProgressState
    {
        Starting,
        Updating,
        Error,
        Complete,
        AlreadyUpToDate
    }

    public interface IProgressMonitor
    {
        void ProgressChanged(int percentage, ProgressState state);
    }
}
