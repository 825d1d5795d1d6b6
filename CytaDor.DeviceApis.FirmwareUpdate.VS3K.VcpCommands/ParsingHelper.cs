/*
 * Splits command output into non-empty lines, space-separated tokens or colon-separated parts;
 * empty entries are dropped, so repeated separators collapse.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    public static class ParsingHelper
    {
        public static string[] SplitLines(string text)
        {
            return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string[] SplitSpaces(string text)
        {
            return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Every colon splits, so "a:b:c" yields three parts.
        /// </summary>
        public static string[] SplitColon(string text)
        {
            return text.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
        }

    }
}
