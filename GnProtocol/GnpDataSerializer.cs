/*
 * Turns byte ranges inside packet data into strings, read either through a leading length byte or
 * from the start index onward. Both methods share the same guard: null input, a start index at or
 * past the end, a zero length or a length larger than the bytes left all yield an empty string
 * instead of throwing.
 */
using System;
using System.Text;

namespace GnProtocol
{
    public static class GnpDataSerializer
    {
        public static string DeserializeAsciiString(byte[] data, int dataStartIndex, bool firstByteIsLength)
        {
            var str = string.Empty;
            if (data != null && data.Length > dataStartIndex)
            {
                int stringLength;
                if (firstByteIsLength)
                {
                    stringLength = data[dataStartIndex];
                }
                else
                {
                    stringLength = 0;
                    // Without a length byte, the ASCII string ends at the first zero byte or the
                    // end of the array, so {0x41,0x42,0x00,0x43} read from index 0 gives length 2.
                    for (var i = dataStartIndex; i < data.Length; i++)
                    {
                        if (data[i] != 0)
                        {
                            stringLength++;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // The length byte is not counted as body, so {3,0x61,0x62,0x63} passes (3 <=
                // 4-0-1), while a length byte of 4 fails and returns empty.
                if ((stringLength > 0) && (stringLength <= data.Length - dataStartIndex - (firstByteIsLength ? 1 : 0)))
                {
                    // Handle no or invalid length code and/or NULL terminated body
                    var strData = new byte[stringLength];
                    if (firstByteIsLength)
                    {
                        // Move past the length byte so the copy starts at the first body byte.
                        dataStartIndex++;
                    }

                    Array.Copy(data, dataStartIndex, strData, 0, stringLength);

                    str = Encoding.ASCII.GetString(strData);
                }
            }
            return str;
        }

        public static string DeserializeUtf8String(byte[] data, int dataStartIndex, bool firstByteIsLength)
        {
            var str = string.Empty;
            if (data != null && data.Length > dataStartIndex)
            {
                int stringLength;
                if (firstByteIsLength)
                {
                    stringLength = data[dataStartIndex];
                }
                else
                {
                    // Unlike the ASCII reader, this seeks no zero terminator: every remaining
                    // byte, zeros included, becomes UTF-8 text.
                    stringLength = data.Length - dataStartIndex;
                }

                if ((stringLength > 0) && (stringLength <= data.Length - dataStartIndex - (firstByteIsLength ? 1 : 0)))
                {
                    // Handle no or invalid length code and/or NULL terminated body
                    var strData = new byte[stringLength];
                    if (firstByteIsLength)
                    {
                        dataStartIndex++;
                    }

                    Array.Copy(data, dataStartIndex, strData, 0, stringLength);

                    str = Encoding.UTF8.GetString(strData);
                }
            }
            return str;
        }
    }
}
