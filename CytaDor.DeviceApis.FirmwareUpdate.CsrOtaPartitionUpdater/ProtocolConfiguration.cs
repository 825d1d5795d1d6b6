/*
 * Holds the timeouts, batch size, chunk size and CRC layout flag that Partition reads, starting
 * from fixed defaults. Each With method changes this same instance and returns it so calls can be
 * chained, which means every holder of the object sees the change. No value is checked here; a
 * chunk size of zero or less is rejected only when the chunk iterator is created.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater
{
    public class ProtocolConfiguration
    {
        private static readonly TimeSpan DefaultFlashErasedEventTimeout = TimeSpan.FromSeconds(90);
        private static readonly TimeSpan DefaultPreloadEventTimeout = TimeSpan.FromSeconds(15);
        private static readonly TimeSpan DefaultTransferVerifiedEventTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Number of chunks sent per batch before waiting for an acknowledgment.
        /// </summary>
        private const int DefaultPreloadCount = 100;
        /// <summary>
        /// Data bytes per chunk; with the four-byte FileChunk header, each serialized chunk is 56
        /// bytes.
        /// </summary>
        private const int DefaultTransferChunkSize = 52;

        public TimeSpan FlashEraseEventTimeout { get; private set; }
        public TimeSpan PreloadEventTimeout { get; private set; }
        public TimeSpan TransferVerifiedEventTimeout { get; private set; }
        public int PreloadCount { get; private set; }
        public int TransferChunkSize { get; private set; }
        public bool ExtendedChunkNumbers { get; private set; }

        /// <summary>
        /// The defaults are 90 s for erase, 15 s per acknowledgment and 30 s for verify, with 100
        /// chunks per batch, 52 bytes per chunk, and the 8-byte CRC layout, whose chunk total is
        /// two bytes wide.
        /// </summary>
        public ProtocolConfiguration()
            : this(
                flashEraseEventTimeout: DefaultFlashErasedEventTimeout,
                preloadEventTimeout: DefaultPreloadEventTimeout,
                transferVerifiedEventTimeout: DefaultTransferVerifiedEventTimeout,
                preloadCount: DefaultPreloadCount,
                transferChunkSize: DefaultTransferChunkSize,
                extendedChunkNumbers: false)
        {
        }

        /// <summary>
        /// Being private, this leaves callers to start from the defaults and change values through
        /// the With methods.
        /// </summary>
        private ProtocolConfiguration(TimeSpan flashEraseEventTimeout, TimeSpan preloadEventTimeout, TimeSpan transferVerifiedEventTimeout, int preloadCount, int transferChunkSize, bool extendedChunkNumbers)
        {
            FlashEraseEventTimeout = flashEraseEventTimeout;
            PreloadEventTimeout = preloadEventTimeout;
            TransferVerifiedEventTimeout = transferVerifiedEventTimeout;
            PreloadCount = preloadCount;
            TransferChunkSize = transferChunkSize;
            ExtendedChunkNumbers = extendedChunkNumbers;
        }

        public ProtocolConfiguration WithPreloadCount(int preloadCount)
        {
            PreloadCount = preloadCount;
            return this;
        }

        public ProtocolConfiguration WithTransferChunkSize(int transferChunkSize)
        {
            TransferChunkSize = transferChunkSize;
            return this;
        }

        public ProtocolConfiguration WithFlashEraseEventTimeout(TimeSpan flashEraseEventTimeout)
        {
            FlashEraseEventTimeout = flashEraseEventTimeout;
            return this;
        }

        public ProtocolConfiguration WithPreloadEventTimeout(TimeSpan preloadEventTimeout)
        {
            PreloadEventTimeout = preloadEventTimeout;
            return this;
        }

        public ProtocolConfiguration WithTransferVerifiedEventTimeout(TimeSpan transferVerifiedEventTimeout)
        {
            TransferVerifiedEventTimeout = transferVerifiedEventTimeout;
            return this;
        }

        public ProtocolConfiguration WithExtendedChunkNumbers(bool extendedChunkNumbers)
        {
            ExtendedChunkNumbers = extendedChunkNumbers;
            return this;
        }
    }
}
