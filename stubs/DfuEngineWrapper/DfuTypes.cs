// Stand-in for DfuEngineWrapper.dll (CSR's DFU engine wrapper): the states, result codes and
// operations that the engine reports to its started, progress and completed callbacks.
namespace DfuEngineWrapper
{
    /// <summary>
    /// The device's state as the USB DFU class names it.
    /// </summary>
    public enum DfuState
    {
        AppIdle,
        AppDetach,
        DfuIdle,
        DfuDownloadSync,
        DfuDownloadBusy,
        DfuDownloadIdle,
        DfuManifestSync,
        DfuManifest,
        DfuManifestWaitReset,
        DfuError,
    }

    public enum DfuResultCode
    {
        Success,
        NoDevice,
        DeviceRemoved,
        FileOpenFailed,
        InvalidFile,
        FileNotForDevice,
        Busy,
    }

    public enum DfuOperation
    {
        None,
        Reconfigure,
        Download,
        VerifyImage,
        Manifest,
    }

    public delegate void DfuStartedDelegate(DfuState state, DfuResultCode result, DfuOperation operation);

    public delegate void DfuProgressDelegate(DfuState state, DfuResultCode result, DfuOperation operation, int bytesDone, int bytesTotal, int percent);

    public delegate void DfuCompletedDelegate(DfuState state, DfuResultCode result, DfuOperation operation);
}
