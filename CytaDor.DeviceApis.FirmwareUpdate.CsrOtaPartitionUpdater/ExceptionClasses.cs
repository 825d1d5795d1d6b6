/*
 * Exceptions for partition update failures, each with a fixed message. The erase, CRC write and
 * partition select exceptions wrap an inner exception; the timeout, verification and device
 * removal ones take none.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater
{
    public class DeviceRemovedException : Exception
    {
        public DeviceRemovedException() : base("Device removed during partition update")
        {
            
        }
    }

    public class FirmwareVerificationException : Exception
    {
        public FirmwareVerificationException() : base("Firmware verification failed")
        {
            
        }
    }

    /// <summary>
    /// Being its own type, a missing verification event can be caught apart from a failed
    /// verification.
    /// </summary>
    public class FirmwareVerificationEventTimeoutException : Exception
    {
        public FirmwareVerificationEventTimeoutException() : base("Firmware verification event timeout")
        {
            
        }
    }

    /// <summary>
    /// Keeps the underlying failure as the inner exception, so its details stay next to the fixed
    /// message.
    /// </summary>
    public class CrcWriteException : Exception
    {
        public CrcWriteException(Exception innerException) : base("Unable to write crc", innerException)
        {
            
        }
    }

    public class FlashEraseException : Exception
    {
        public FlashEraseException(Exception innerException) : base("Unable to erase flash", innerException)
        {
        }
    }

    public class FlashEraseEventTimeoutException : Exception
    {
        public FlashEraseEventTimeoutException() : base("Flash erase timeout")
        {
        }
    }

    public class SelectPartitionException : Exception
    {
        public SelectPartitionException(Exception innerException) : base("Unable to select partition", innerException)
        {
        }
    }

    public class PreloadEventTimeoutException : Exception
    {
        public PreloadEventTimeoutException() : base("Preload event timeout")
        {
        }
    }
}
