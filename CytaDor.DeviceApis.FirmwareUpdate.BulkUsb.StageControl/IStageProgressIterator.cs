namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.StageControl
{
    /// <summary>
    /// Steps through stage progress definitions; check the return of NextStage before reading.
    /// </summary>
    internal interface IStageProgressIterator : IStageProgressInfoReader
    {
        /// <summary>
        /// Switches to next stage. Returns true if next progress information is available.
        /// </summary>
        bool NextStage();
    }
}
