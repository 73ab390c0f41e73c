/*
 * Turns a byte array into an uppercase hex string with no separators, e.g. {0x0A, 0xFF} becomes
 * "0AFF"; a null array gives an empty string.
 */
using System;

namespace Rendatix.AppDevKit.Query2.Communication.Command.PhoenixCommand.Utility
{
    public static class PhoenixCommandUtils
    {
        /// <summary>
        /// convert byte to string
        /// </summary>
        public static string ConvertByteToString(byte[] data)
        {
            if (data != null)
            {
                return BitConverter.ToString(data).Replace("-", "");
            }
            return string.Empty;
        }
    }
}
