// Stand-in for System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions
// (System.Runtime.WindowsRuntime.dll): byte arrays as Windows.Storage.Streams.IBuffer and back.
using System;
using Windows.Storage.Streams;

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        /// <summary>
        /// A buffer over the array itself, not a copy.
        /// </summary>
        public static IBuffer AsBuffer(this byte[] source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return new ByteBuffer(source, source.Length);
        }

        /// <summary>
        /// A copy of the buffer's Length bytes.
        /// </summary>
        public static byte[] ToArray(this IBuffer source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var result = new byte[source.Length];
            Array.Copy(ByteBuffer.From(source).Data, result, result.Length);
            return result;
        }
    }
}
