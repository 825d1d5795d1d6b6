namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
    /// <summary>
    /// Represents information about a single firmware bank from DATA1 command
    /// </summary>
    public class BankInfo
    {
        /// <summary>
        /// Bank index number
        /// </summary>
        public byte BankIndex { get; set; }

        /// <summary>
        /// Type of bank (UNKNOWN, UPT, or FIRMWARE)
        /// </summary>
        public BankType BankType { get; set; }

        /// <summary>
        /// Firmware version information
        /// </summary>
        public FirmwareVersion? FirmwareVersion { get; set; }

        /// <summary>
        /// Raw bank data from the response
        /// </summary>
        public byte[] RawData { get; set; }

        /// <summary>
        /// Gets the total size of the raw data
        /// </summary>
        public int Size => RawData.Length;

        public override string ToString()
        {
            // Any BankType value other than Firmware or UPT prints as "Unknown", including values
            // cast from unexpected bytes.
            string typeStr = this.BankType switch
            {
                CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults.BankType.Firmware => "FW",
                CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults.BankType.UPT => "UPT",
                _ => "Unknown"
            };

            // The version prints as Major.Minor.Patch. A null FirmwareVersion leaves the version
            // text empty.
            return $"Bank {this.BankIndex} ({typeStr}): Version {this.FirmwareVersion}";
        }
    }
}
