// Stand-in for PsKeyApi of BluecorePsKeyApi.dll (access to the persistent store keys of a CSR
// BlueCore chip in DFU mode), acting on the headset simulator: the chip is the one device the
// simulator lists in DFU mode, and its PS_KEY_ID_SERIAL_NUMBER key is its serial number.
using System.Linq;
using HeadsetSimulation;

namespace BluecorePsKeyApi
{
    public class PsKeyApi
    {
        /// <summary>
        /// The longest serial number the key holds (the simulator's limit).
        /// </summary>
        private const int MaxSerialNumberLength = 63;

        /// <summary>
        /// Appends the text to the USB serial number of the BlueCore device in DFU mode.
        /// </summary>
        public ReturnCode UpdateSerialNumber(string serialNumberAppendix)
        {
            var inDfuMode = HeadsetSimulatorClient.List().Where(d => d.InFirmwareUpdateMode).ToList();
            if (inDfuMode.Count != 1)
            {
                return ReturnCode.OPEN_FAILED;
            }

            var device = inDfuMode[0];
            var serialNumber = device.SerialNumber + serialNumberAppendix;
            if (serialNumber.Length > MaxSerialNumberLength)
            {
                return ReturnCode.MAX_LENGTH_EXCEEDED;
            }

            return HeadsetSimulatorClient.Set(device.SerialNumber, "serial", serialNumber) ? ReturnCode.OK : ReturnCode.WRITE_FAILED;
        }
    }
}
