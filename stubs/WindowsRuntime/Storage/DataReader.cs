// Stand-in for Windows.Storage.Streams.DataReader (Windows Runtime): reading a buffer.
using System;

namespace Windows.Storage.Streams
{
    public sealed class DataReader : IDisposable
    {
        private readonly ByteBuffer buffer;
        private uint position;

        private DataReader(ByteBuffer buffer)
        {
            this.buffer = buffer;
        }

        public static DataReader FromBuffer(IBuffer buffer) => new DataReader(ByteBuffer.From(buffer));

        private uint UnconsumedBufferLength => buffer.Length - position;

        /// <summary>
        /// Fills the whole array from the buffer; fewer bytes left than that is an error.
        /// </summary>
        public void ReadBytes(byte[] value)
        {
            if (value.Length > UnconsumedBufferLength)
            {
                throw new InvalidOperationException("The buffer holds fewer bytes than requested.");
            }

            Array.Copy(buffer.Data, position, value, 0, value.Length);
            position += (uint)value.Length;
        }

        public void Dispose()
        {
        }
    }
}
