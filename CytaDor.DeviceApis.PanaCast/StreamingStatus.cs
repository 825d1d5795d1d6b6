/*
 * Immutable snapshot of whether the camera is streaming and its people count, stamped with the
 * local time of the reading.
 */
using System;

namespace CytaDor.DeviceApis.PanaCast
{
    public class StreamingStatus
    {
        public StreamingStatus(int peopleCount, bool isStreaming, DateTimeOffset statusTime)
        {
            PeopleCount = peopleCount;
            IsStreaming = isStreaming;
            StatusTime = statusTime;
        }

        public int PeopleCount { get; }
        public bool IsStreaming { get; }
        public DateTimeOffset StatusTime { get; }
    }
}
