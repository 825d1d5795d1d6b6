// Stand-in for Windows.Storage.Streams.IBuffer (Windows Runtime), with the byte array behind it.
using System;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Capacity { get; }

        uint Length { get; set; }
    }

    internal sealed class ByteBuffer : IBuffer
    {
        private uint length;

        public ByteBuffer(byte[] data, int length)
        {
            Data = data;
            this.length = (uint)length;
        }

        public byte[] Data { get; }

        public uint Capacity => (uint)Data.Length;

        public uint Length
        {
            get => length;
            set => length = value <= Capacity ? value : throw new ArgumentOutOfRangeException(nameof(value));
        }

        /// <summary>
        /// Buffers here are all made by this assembly.
        /// </summary>
        public static ByteBuffer From(IBuffer buffer) =>
            buffer as ByteBuffer ?? throw new ArgumentException("The buffer was not made by the Windows Runtime stand-in.", nameof(buffer));

        public static ByteBuffer Copy(byte[] data) => new ByteBuffer((byte[])data.Clone(), data.Length);
    }
}
