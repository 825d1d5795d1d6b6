namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
    /// <summary>
    /// Represents link status information from a getlinkstatus command
    /// </summary>
    public class LinkStatusResult
    {
        /// <summary>
        /// VCP result code (8-character hex string)
        /// </summary>
        public string? VcpCode { get; set; }

        /// <summary>
        /// Human-readable status message
        /// </summary>
        public string? StatusMessage { get; set; }

        /// <summary>
        /// Link state value ("01" = up)
        /// </summary>
        public string? Value { get; set; }

        /// <summary>
        /// Indicates whether the VCP command succeeded
        /// </summary>
        public bool IsSuccess => this.VcpCode == "00000000";

        /// <summary>
        /// Gets whether the link is up (true when Value is "01")
        /// </summary>
        public bool IsLinkUp => this.Value == "01";
    }
}
