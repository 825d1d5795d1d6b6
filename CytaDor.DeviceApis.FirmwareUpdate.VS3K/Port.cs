/*
 * Plain data record for one port listed by GetPortsAsync.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K
{
    public class Port
    {
        public string PortId { get; set; }
        /// <summary>
        /// The scanner searches this text for the vid/pid pattern.
        /// </summary>
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
