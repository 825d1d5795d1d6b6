namespace CytaDor.DeviceApis.FirmwareUpdate.Dfu
{
    /// <summary>
    /// Reads the identity of a single CSR DFU file: vendor and product id and the firmware version
    /// in its comment.
    /// </summary>
    public interface IDfuFirmwareFileReader
    {
        DfuFirmwareFile LoadFrom(string path);
    }
}
