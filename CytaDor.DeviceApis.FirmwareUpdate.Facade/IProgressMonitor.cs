namespace CytaDor.DeviceApis.FirmwareUpdate.Facade
{
    public enum ProgressState
    {
        Starting,
        Updating,
        Error,
        Complete,
        AlreadyUpToDate,

        // Names used by the update process, as aliases of the states above.
        Started = Starting,
        Running = Updating,
        Completed = Complete,
        Failed = Error
    }

    public interface IProgressMonitor
    {
        void ProgressChanged(int percentage, ProgressState state);
    }
}
